/*
 * Reads and writes rows of the table mapped from "O1810_45" through the OleDb Command and
 * DataReader inherited from OleDbBase, naming tables and columns through MapTable and MapColumn.
 * Each method clears the shared Command's parameters and binds values in the order of the ?
 * placeholders, which OleDb matches by position. Get and List read columns by ordinal, so their
 * SELECT order must match the index order. Records are addressed by the P1810_45_374 Guid or the
 * P1810_45_375 number, and the lookup methods convert one into the other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using CalbeRio;

namespace CalbeRio.SystemModule.OleDb {
	public class Rewrite:OleDbBase, CalbeRio.SystemModule.Dal.IRewrite {
		/// <summary>
		/// 根据Guid获得数据对应的编号 在数据量不大的情况下可以用于从Guid和内编号的转化。
		/// </summary>
		/// <returns>自编号编号</returns>
		public int GetInnerIDFromGuid(Guid guid) {
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_45_374", this.MapType("P1810_45_374")).Value = guid;
			this.Command.CommandText = "SELECT "+this.MapColumn("P1810_45_375")+" FROM "+this.MapTable("O1810_45")+" WHERE "+this.MapColumn("P1810_45_374")+"=?";
			// The scalar is unboxed straight to int, with no fallback value when nothing matches.
			return (int)this.Command.ExecuteScalar();
		}

		/// <summary>
		/// 根据一个数据的编号获得Guid
		/// </summary>
		/// <returns>此数据的Guid</returns>
		public Guid GetGuidFromInnerID(object id) {
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_45_375", this.MapType("P1810_45_375")).Value = id;
			this.Command.CommandText = "SELECT "+this.MapColumn("P1810_45_374")+" FROM "+this.MapTable("O1810_45")+" WHERE "+this.MapColumn("P1810_45_375")+"=?";
			// The scalar is unboxed straight to Guid, with no fallback value when nothing matches.
			return (Guid)this.Command.ExecuteScalar();
		}

		/// <summary>
		/// 查询
		/// </summary>
		public Dictionary<string, object> Get(object id) {
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 limits the read to a single row even if the filter matches several.
			StringBuilder commandText=new StringBuilder("SELECT TOP 1");
			commandText.Append(" "+this.MapColumn("P1810_45_374"));
			commandText.Append(","+this.MapColumn("P1810_45_375"));
			commandText.Append(","+this.MapColumn("P1810_45_376"));
			commandText.Append(","+this.MapColumn("P1810_45_377"));
			commandText.Append(","+this.MapColumn("P1810_45_353"));
			commandText.Append(","+this.MapColumn("P1810_45_378"));
			commandText.Append(","+this.MapColumn("P1810_45_379"));
			commandText.Append(","+this.MapColumn("P1810_45_450"));
			commandText.Append(","+this.MapColumn("P1810_45_451"));
			commandText.Append(" FROM "+this.MapTable("O1810_45"));
			// A Guid id filters on P1810_45_374; any other value, such as an int, filters on
			// P1810_45_375.
			if(id is Guid) {
				commandText.Append(" WHERE "+this.MapColumn("P1810_45_374")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_45_374", this.MapType("P1810_45_374")).Value = id;
			} else {
				commandText.Append(" WHERE "+this.MapColumn("P1810_45_375")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_45_375", this.MapType("P1810_45_375")).Value = id;
			}
			this.Command.CommandText=commandText.ToString();
			this.DataReader=this.Command.ExecuteReader();
			// With no match the shared reader is closed before null is returned.
			if(!this.DataReader.HasRows) {
				this.DataReader.Close();
				return null;
			}
			this.DataReader.Read();
			// Ordinals follow the SELECT order: index 4 is P1810_45_353, index 5 is P1810_45_378.
			int index=0;
			item["P1810_45_374"]=this.DataReader[index++]; // P1810_45_374
			item["P1810_45_375"]=this.DataReader[index++]; // P1810_45_375
			item["P1810_45_376"]=this.DataReader[index++]; // P1810_45_376
			item["P1810_45_377"]=this.DataReader[index++]; // P1810_45_377
			item["P1810_45_353"]=this.DataReader[index++]; // P1810_45_353
			// Only P1810_45_378 turns DBNull into Guid.Empty; the other keys keep whatever the
			// reader returns.
			item["P1810_45_378"]=this.DataReader[index]==DBNull.Value?Guid.Empty:this.DataReader[index]; index++;// P1810_45_378
			item["P1810_45_379"]=this.DataReader[index++]; // P1810_45_379
			item["P1810_45_450"]=this.DataReader[index++]; // P1810_45_450
			item["P1810_45_451"]=this.DataReader[index++]; // P1810_45_451
			this.DataReader.Close();
			return item;
		}

		/// <summary>
		/// 添加
		/// </summary>
		public void Add(Dictionary<string, object> item) {
			this.Command.Parameters.Clear();
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// PrepareParameters receives both builders and the item; their contents become the
			// INSERT column and VALUES lists.
			this.PrepareParameters(columns, values, item);
			this.Command.CommandText="INSERT INTO "+this.MapTable("O1810_45")+"("+columns+") VALUES("+values+")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 更改
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes) {
			StringBuilder commandText=new StringBuilder("UPDATE "+this.MapTable("O1810_45")+" SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(commandText, changes);
			// The id is bound last because its ? comes after every placeholder of the SET clause.
			this.Command.Parameters.Add("@P1810_45_375", this.MapType("P1810_45_375")).Value = id;
			this.Command.CommandText=commandText+" WHERE "+this.MapColumn("P1810_45_375")+"=?";
			this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// 删除
		/// </summary>
		public void Delete(int id) {
			this.Command.CommandText="DELETE FROM "+this.MapTable("O1810_45")+" WHERE "+this.MapColumn("P1810_45_375")+"=?";
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_45_375", this.MapType("P1810_45_375")).Value = id;
			this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// 列出符合条件的记录
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort) {
			DataTable result = new DataTable();
			result.Columns.Add("P1810_45_374", this.MapCSType("P1810_45_374"));
			result.Columns.Add("P1810_45_375", this.MapCSType("P1810_45_375"));
			result.Columns.Add("P1810_45_376", this.MapCSType("P1810_45_376"));
			result.Columns.Add("P1810_45_377", this.MapCSType("P1810_45_377"));
			result.Columns.Add("P1810_45_353", this.MapCSType("P1810_45_353"));
			result.Columns.Add("P1810_45_378", this.MapCSType("P1810_45_378"));
			result.Columns.Add("P1810_45_379", this.MapCSType("P1810_45_379"));
			result.Columns.Add("P1810_45_450", this.MapCSType("P1810_45_450"));
			result.Columns.Add("P1810_45_451", this.MapCSType("P1810_45_451"));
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
				// Without a sort, rows come newest first by P1810_45_375 descending.
				sort=" ORDER BY "+this.MapColumn("P1810_45_375")+" DESC";
			}
			StringBuilder commandText=new StringBuilder("SELECT");
			// TOP fetches rows up to the end of the page: page 2 with pageSize 25 asks for 50
			// rows.
			if(page>0 && pageSize>0) {
				commandText.Append(" TOP "+(page*pageSize));
			}
			commandText.Append(" "+this.MapColumn("P1810_45_374"));
			commandText.Append(","+this.MapColumn("P1810_45_375"));
			commandText.Append(","+this.MapColumn("P1810_45_376"));
			commandText.Append(","+this.MapColumn("P1810_45_377"));
			commandText.Append(","+this.MapColumn("P1810_45_353"));
			commandText.Append(","+this.MapColumn("P1810_45_378"));
			commandText.Append(","+this.MapColumn("P1810_45_379"));
			commandText.Append(","+this.MapColumn("P1810_45_450"));
			commandText.Append(","+this.MapColumn("P1810_45_451"));
			commandText.Append(" FROM "+this.MapTable("O1810_45"));
			commandText.Append(cmdText+sort);
			this.Command.CommandText=commandText.ToString();
			int rowCount=0;
			int rowAffected=0;
			// Rows before the page are skipped: page 2, pageSize 25 gives offset 25, so rows 26 to
			// 50 are kept.
			int rowOffset=(page-1)*pageSize;
			this.DataReader=this.Command.ExecuteReader();
			while(this.DataReader.Read()) {
				// pageSize -1 disables skipping and the stop, so all fetched rows are copied.
				if(pageSize!=-1) {
					if(rowCount<rowOffset) {
						rowCount++;
						continue;
					} else if(rowAffected==pageSize) {
						break;
					}
				}
				DataRow row=result.NewRow();
				int index=0;
				row["P1810_45_374"]=this.DataReader[index++]; // P1810_45_374
				row["P1810_45_375"]=this.DataReader[index++]; // P1810_45_375
				row["P1810_45_376"]=this.DataReader[index++]; // P1810_45_376
				row["P1810_45_377"]=this.DataReader[index++]; // P1810_45_377
				row["P1810_45_353"]=this.DataReader[index++]; // P1810_45_353
				// Here P1810_45_378 is copied as read; DBNull is not replaced as it is in Get.
				row["P1810_45_378"]=this.DataReader[index++]; // P1810_45_378
				row["P1810_45_379"]=this.DataReader[index++]; // P1810_45_379
				row["P1810_45_450"]=this.DataReader[index++]; // P1810_45_450
				row["P1810_45_451"]=this.DataReader[index++]; // P1810_45_451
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
			// An empty cmdText counts every row in the table.
			this.Command.CommandText="SELECT COUNT(*) FROM "+this.MapTable("O1810_45")+cmdText;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}


    /// <summary>
    /// These explicit IDalBase members forward to the OleDbBase properties, so interface callers
    /// share the base object's state.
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
