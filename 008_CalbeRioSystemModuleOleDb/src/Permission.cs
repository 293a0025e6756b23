/*
 * Reads and writes rows of the table mapped from "O1810_31" through the OleDb Command and
 * DataReader inherited from OleDbBase, turning each logical key into a physical name with MapTable
 * and MapColumn. Each method resets the shared Command's parameters and then binds values in the
 * order of the ? placeholders, because OleDb matches them by position, not by name. Get and List
 * read the reader by ordinal, so the SELECT column order and the index order must stay in step. A
 * record is addressed either by its P1810_31_310 Guid or by its P1810_31_311 number, and the two
 * lookup methods convert between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using CalbeRio;

namespace CalbeRio.SystemModule.OleDb {
	public class Permission: OleDbBase, CalbeRio.SystemModule.Dal.IPermission {
		/// <summary>
		/// 根据Guid获得数据对应的编号 在数据量不大的情况下可以用于从Guid和内编号的转化。
		/// </summary>
		/// <returns>自编号编号</returns>
		public int GetInnerIDFromGuid(Guid guid) {
			// Command is shared by every method of this object, so parameters left over from an
			// earlier call are cleared first.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_31_310", this.MapType("P1810_31_310")).Value = guid;
			this.Command.CommandText = "SELECT "+this.MapColumn("P1810_31_311")+" FROM "+this.MapTable("O1810_31")+" WHERE "+this.MapColumn("P1810_31_310")+"=?";
			// ExecuteScalar yields null when no row matches, which this method turns into 0.
			object result=this.Command.ExecuteScalar();
			if(result==null) {
				return 0;
			} else {
				// The scalar is unboxed straight to int, so the mapped column must hold an int
				// value.
				return (int)result;
			}
		}

		/// <summary>
		/// 根据一个数据的编号获得Guid
		/// </summary>
		/// <returns>此数据的Guid</returns>
		public Guid GetGuidFromInnerID(object id) {
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_31_311", this.MapType("P1810_31_311")).Value = id;
			this.Command.CommandText = "SELECT "+this.MapColumn("P1810_31_310")+" FROM "+this.MapTable("O1810_31")+" WHERE "+this.MapColumn("P1810_31_311")+"=?";
			object result=this.Command.ExecuteScalar();
			// No matching row gives null here, returned as Guid.Empty.
			if(result==null) {
				return Guid.Empty;
			} else {
				return (Guid)result;
			}
		}

		/// <summary>
		/// 查询
		/// </summary>
		public Dictionary<string, object> Get(object id) {
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 limits the read to a single row even if the filter matches several.
			StringBuilder commandText=new StringBuilder("SELECT TOP 1");
			commandText.Append(" "+this.MapColumn("P1810_31_310"));
			commandText.Append(","+this.MapColumn("P1810_31_311"));
			commandText.Append(","+this.MapColumn("P1810_31_312"));
			commandText.Append(","+this.MapColumn("P1810_31_316"));
			commandText.Append(","+this.MapColumn("P1810_31_313"));
			commandText.Append(","+this.MapColumn("P1810_31_314"));
			commandText.Append(","+this.MapColumn("P1810_31_319"));
			commandText.Append(","+this.MapColumn("P1810_31_320"));
			commandText.Append(","+this.MapColumn("P1810_31_318"));
			commandText.Append(","+this.MapColumn("P1810_31_317"));
			commandText.Append(","+this.MapColumn("P1810_31_315"));
			commandText.Append(" FROM "+this.MapTable("O1810_31"));
			// A Guid id filters on P1810_31_310; any other value, such as an int, filters on
			// P1810_31_311.
			if(id is Guid) {
				commandText.Append(" WHERE "+this.MapColumn("P1810_31_310")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_31_310", this.MapType("P1810_31_310")).Value = id;
			} else {
				commandText.Append(" WHERE "+this.MapColumn("P1810_31_311")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_31_311", this.MapType("P1810_31_311")).Value = id;
			}
			this.Command.CommandText=commandText.ToString();
			this.DataReader=this.Command.ExecuteReader();
			// With no match the reader is closed before returning null, so the shared DataReader
			// is not left open.
			if(!this.DataReader.HasRows) {
				this.DataReader.Close();
				return null;
			}
			this.DataReader.Read();
			// Ordinals follow the SELECT order above: index 0 is P1810_31_310, index 3 is
			// P1810_31_316, index 10 is P1810_31_315.
			int index=0;
			item["P1810_31_310"]=this.DataReader[index++]; // P1810_31_310
			item["P1810_31_311"]=this.DataReader[index++]; // P1810_31_311
			item["P1810_31_312"]=this.DataReader[index++]; // P1810_31_312
			item["P1810_31_316"]=this.DataReader[index++]; // P1810_31_316
			item["P1810_31_313"]=this.DataReader[index++]; // P1810_31_313
			item["P1810_31_314"]=this.DataReader[index++]; // P1810_31_314
			item["P1810_31_319"]=this.DataReader[index++]; // P1810_31_319
			item["P1810_31_320"]=this.DataReader[index++]; // P1810_31_320
			item["P1810_31_318"]=this.DataReader[index++]; // P1810_31_318
			// DBNull in P1810_31_317 and P1810_31_315 becomes Guid.Empty, so callers get a Guid
			// instead of DBNull for these two keys.
			item["P1810_31_317"]=this.DataReader[index]==DBNull.Value?Guid.Empty:this.DataReader[index]; index++;// P1810_31_317
			item["P1810_31_315"]=this.DataReader[index]==DBNull.Value?Guid.Empty:this.DataReader[index]; index++;// P1810_31_315
			this.DataReader.Close();
			return item;
		}

		/// <summary>
		/// 添加
		/// </summary>
		public void Add(Dictionary<string, object> item) {
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			this.Command.Parameters.Clear();
			// PrepareParameters is given both builders and the item; their contents become the
			// column list and the VALUES list of the INSERT below.
			this.PrepareParameters(columns, values, item);
			this.Command.CommandText="INSERT INTO "+this.MapTable("O1810_31")+"("+columns+") VALUES("+values+")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 更改
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes) {
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_31_311", this.MapType("P1810_31_311")).Value = id;
			StringBuilder commandText=new StringBuilder("UPDATE "+this.MapTable("O1810_31")+" SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(commandText, changes);
			// The id is bound after the SET values because its ? is the last placeholder, in the
			// WHERE clause.
			this.Command.Parameters.Add("@P1810_31_311", this.MapType("P1810_31_311")).Value = id;
			this.Command.CommandText=commandText+" WHERE "+this.MapColumn("P1810_31_311")+"=?";
			this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// 删除
		/// </summary>
		public void Delete(int id) {
			// Setting the text before binding is harmless; both are in place before
			// ExecuteNonQuery runs.
			this.Command.CommandText="DELETE FROM "+this.MapTable("O1810_31")+" WHERE "+this.MapColumn("P1810_31_311")+"=?";
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_31_311", this.MapType("P1810_31_311")).Value = id;
			this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// 列出符合条件的记录
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort) {
			// Result columns are typed with MapCSType and filled by key name, while reader values
			// come by ordinal.
			DataTable result = new DataTable();
			result.Columns.Add("P1810_31_310", this.MapCSType("P1810_31_310"));
			result.Columns.Add("P1810_31_311", this.MapCSType("P1810_31_311"));
			result.Columns.Add("P1810_31_312", this.MapCSType("P1810_31_312"));
			result.Columns.Add("P1810_31_316", this.MapCSType("P1810_31_316"));
			result.Columns.Add("P1810_31_313", this.MapCSType("P1810_31_313"));
			result.Columns.Add("P1810_31_314", this.MapCSType("P1810_31_314"));
			result.Columns.Add("P1810_31_319", this.MapCSType("P1810_31_319"));
			result.Columns.Add("P1810_31_320", this.MapCSType("P1810_31_320"));
			result.Columns.Add("P1810_31_318", this.MapCSType("P1810_31_318"));
			result.Columns.Add("P1810_31_317", this.MapCSType("P1810_31_317"));
			result.Columns.Add("P1810_31_315", this.MapCSType("P1810_31_315"));
			// Parameters are cleared before the condition is handled, so the command carries none
			// from an earlier call.
			this.Command.Parameters.Clear();
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) {
				cmdText.Append(" WHERE "+condition);
				// ParseCondition gets the builder that already holds the WHERE text; that builder
				// is spliced into the query below.
				this.ParseCondition(cmdText, "");
			}
			if(!string.IsNullOrEmpty(sort)) {
				sort=" ORDER BY "+this.ParseSort(sort, "");
			} else {
				// Without a sort, rows come newest first by P1810_31_311 descending.
				sort=" ORDER BY "+this.MapColumn("P1810_31_311")+" DESC";
			}
			StringBuilder commandText=new StringBuilder();
			commandText.Append("SELECT");
			// TOP fetches every row up to the end of the requested page: page 3 with pageSize 10
			// asks for 30 rows.
			if(page>0 && pageSize>0) {
				commandText.Append(" TOP "+(page*pageSize));
			}
			commandText.Append(" "+this.MapColumn("P1810_31_310"));
			commandText.Append(","+this.MapColumn("P1810_31_311"));
			commandText.Append(","+this.MapColumn("P1810_31_312"));
			commandText.Append(","+this.MapColumn("P1810_31_316"));
			commandText.Append(","+this.MapColumn("P1810_31_313"));
			commandText.Append(","+this.MapColumn("P1810_31_314"));
			commandText.Append(","+this.MapColumn("P1810_31_319"));
			commandText.Append(","+this.MapColumn("P1810_31_320"));
			commandText.Append(","+this.MapColumn("P1810_31_318"));
			commandText.Append(","+this.MapColumn("P1810_31_317"));
			commandText.Append(","+this.MapColumn("P1810_31_315"));
			commandText.Append(" FROM "+this.MapTable("O1810_31"));
			commandText.Append(cmdText+sort);
			this.Command.CommandText=commandText.ToString();
			int rowCount=0;
			int rowAffected=0;
			// Rows before the page are skipped: page 3, pageSize 10 gives offset 20, so rows 21 to
			// 30 are kept.
			int rowOffset=(page-1)*pageSize;
			this.DataReader=this.Command.ExecuteReader();
			while(this.DataReader.Read()) {
				// pageSize -1 turns off both skipping and the stop, so every fetched row is
				// copied; pageSize 0 with page above 0 stops at the first row and returns an empty
				// table.
				if(pageSize!=-1) {
					if(rowCount<rowOffset) {
						rowCount++;
						continue;
					} else if(rowAffected==pageSize) {
						break;
					}
				}
				int index=0;
				DataRow row=result.NewRow();
				row["P1810_31_310"]=this.DataReader[index++]; // P1810_31_310
				row["P1810_31_311"]=this.DataReader[index++]; // P1810_31_311
				row["P1810_31_312"]=this.DataReader[index++]; // P1810_31_312
				row["P1810_31_316"]=this.DataReader[index++]; // P1810_31_316
				row["P1810_31_313"]=this.DataReader[index++]; // P1810_31_313
				row["P1810_31_314"]=this.DataReader[index++]; // P1810_31_314
				row["P1810_31_319"]=this.DataReader[index++]; // P1810_31_319
				row["P1810_31_320"]=this.DataReader[index++]; // P1810_31_320
				row["P1810_31_318"]=this.DataReader[index++]; // P1810_31_318
				// As in Get, DBNull in the two Guid keys becomes Guid.Empty.
				row["P1810_31_317"]=this.DataReader[index]==DBNull.Value?Guid.Empty:this.DataReader[index]; index++; // P1810_31_317
				row["P1810_31_315"]=this.DataReader[index]==DBNull.Value?Guid.Empty:this.DataReader[index]; index++; // P1810_31_315
				result.Rows.Add(row);
				rowAffected++;
			}
			this.DataReader.Close();

			return result;
		}

		/// <summary>
		/// 获得特定条件下的记录总数
		/// </summary>
		public int GetRecordCount(string condition) {
			this.Command.Parameters.Clear();
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) {
				cmdText.Append(" WHERE "+condition);
				this.ParseCondition(cmdText, "");
			}
			// With no condition cmdText is empty and every row in the table is counted.
			this.Command.CommandText="SELECT COUNT(*) FROM "+this.MapTable("O1810_31")+cmdText;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}


    /// <summary>
    /// These explicit IDalBase members forward to the OleDbBase properties, so callers through the
    /// interface share the base object's state.
    /// </summary>
    CalbeRio.IManager CalbeRio.IDalBase.Manager {
      get {
        return base.Manager;
      }
      set {
        base.Manager = value;
      }
    }
    string CalbeRio.IDalBase.Lang {
      get {
        return base.Lang;
      }
      set {
        base.Lang = value;
      }
    }
    bool CalbeRio.IDalBase.CheckRight {
      get {
        return base.CheckRight;
      }
      set {
        base.CheckRight = value;
      }
    }
	}
}
