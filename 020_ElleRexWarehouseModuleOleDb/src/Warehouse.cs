/*
 * Reads and writes rows of the table mapped from O2295_1 through the inherited, shared Command and
 * DataReader, building SQL text from mapped column and table names and binding values as
 * positional OleDb parameters. A row is addressed either by the Guid column P2295_1_2 or by the
 * column P2295_1_3, and the first two methods translate one into the other. Column P2295_1_11
 * holds a pipe-delimited list of language codes: Add stamps the current Lang, Modify appends it
 * when absent, and List and GetRecordCount only see rows whose list contains it. Because every
 * method reuses the one Command, each clears its parameters before binding new ones, and Get and
 * List close the reader before returning.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Text;

namespace ElleRex.WarehouseModule.OleDb
{
	///<summary>
	///仓库
	///</summary>
	public class Warehouse : CalbeRio.OleDbBase, ElleRex.WarehouseModule.Dal.IWarehouse, CalbeRio.IDalBase
	{
		///<summary>
		///获取与指定ID匹配的内部ID
		///</summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2295_1_2", this.MapType("P2295_1_2")).Value = guid;

			Command.CommandText = "SELECT " + this.MapColumn("P2295_1_3") + " FROM " + this.MapTable("O2295_1") + " WHERE " + this.MapColumn("P2295_1_2") + "=?";
			var result = Command.ExecuteScalar();
			// A query that matches no row gives a null scalar, so a 0 result means no row has this
			// guid.
			if (result == null) return 0;

			return (int)result;
		}

		///<summary>
		///获取与指定代码匹配的GUID
		///</summary>
		public System.Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2295_1_3", this.MapType("P2295_1_3")).Value = id;

			Command.CommandText = "SELECT " + this.MapColumn("P2295_1_2") + " FROM " + this.MapTable("O2295_1") + " WHERE " + this.MapColumn("P2295_1_3") + "=?";
			var result = Command.ExecuteScalar();
			// An id with no matching row returns Guid.Empty instead of throwing.
			if (result == null) return Guid.Empty;

			return (System.Guid)result;
		}

		///<summary>
		///获得指定的仓库
		///</summary>
		public System.Collections.Generic.Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			// TOP 1 keeps only the first match if the key column holds duplicates.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + this.MapColumn("P2295_1_2"));
			sql.Append("," + this.MapColumn("P2295_1_3"));
			sql.Append("," + this.MapColumn("P2295_1_20"));
			sql.Append("," + this.MapColumn("P2295_1_4"));
			sql.Append("," + this.MapColumn("P2295_1_5"));
			sql.Append("," + this.MapColumn("P2295_1_6"));
			sql.Append("," + this.MapColumn("P2295_1_7"));
			sql.Append("," + this.MapColumn("P2295_1_8"));
			sql.Append("," + this.MapColumn("P2295_1_9"));
			sql.Append("," + this.MapColumn("P2295_1_19"));
			sql.Append("," + this.MapColumn("P2295_1_10"));
			sql.Append("," + this.MapColumn("P2295_1_12"));
			sql.Append("," + this.MapColumn("P2295_1_14"));
			sql.Append("," + this.MapColumn("P2295_1_16"));
			sql.Append("," + this.MapColumn("P2295_1_13"));
			sql.Append("," + this.MapColumn("P2295_1_15"));
			sql.Append("," + this.MapColumn("P2295_1_17"));
			sql.Append("," + this.MapColumn("P2295_1_18"));
			sql.Append(" FROM " + this.MapTable("O2295_1"));

			// A Guid id selects by P2295_1_2; any other type, such as a boxed int 42, is bound to
			// P2295_1_3, so a Guid passed as a string also goes down the second branch.
			if (id is System.Guid)
			{
				sql.Append(" WHERE " + this.MapColumn("P2295_1_2") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_1_2", this.MapType("P2295_1_2")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + this.MapColumn("P2295_1_3") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_1_3", this.MapType("P2295_1_3")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			// An unmatched id returns null instead of a dictionary, and the reader is closed first
			// so the shared Command can run again.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null; //没有数据返回null
			}

			DataReader.Read();
			// The index i walks the columns in the exact order of the SELECT above, so adding or
			// reordering a column means changing both lists together.
			int i = 0;
			item["P2295_1_2"] = DataReader[i++]; //datatype:Guid/db:P2295_1_2/desc:唯一标识
			item["P2295_1_3"] = DataReader[i++]; //datatype:Int32/db:P2295_1_3/desc:代码
			item["P2295_1_20"] = DataReader[i++]; //datatype:String/db:P2295_1_20/desc:简称
			item["P2295_1_4"] = DataReader[i++]; //datatype:String/db:P2295_1_4/desc:名称
			item["P2295_1_5"] = DataReader[i++]; //datatype:String/db:P2295_1_5/desc:类型
			item["P2295_1_6"] = DataReader[i++]; //datatype:String/db:P2295_1_6/desc:状态
			// The Guid columns P2295_1_7, P2295_1_14 and P2295_1_15 turn DBNull into Guid.Empty,
			// while every other column passes DBNull through unchanged.
			item["P2295_1_7"] = DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]; i++; //datatype:Guid/db:P2295_1_7/desc:用户（负责人）
			item["P2295_1_8"] = DataReader[i++]; //datatype:String/db:P2295_1_8/desc:地区
			item["P2295_1_9"] = DataReader[i++]; //datatype:String/db:P2295_1_9/desc:地址
			item["P2295_1_19"] = DataReader[i++]; //datatype:String/db:P2295_1_19/desc:邮编
			item["P2295_1_10"] = DataReader[i++]; //datatype:String/db:P2295_1_10/desc:电话
			item["P2295_1_12"] = DataReader[i++]; //datatype:String/db:P2295_1_12/desc:传真
			item["P2295_1_14"] = DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]; i++; //datatype:Guid/db:P2295_1_14/desc:Email用户
			item["P2295_1_16"] = DataReader[i++]; //datatype:DateTime/db:P2295_1_16/desc:创建时间
			item["P2295_1_13"] = DataReader[i++]; //datatype:DateTime/db:P2295_1_13/desc:备案时间
			item["P2295_1_15"] = DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]; i++; //datatype:Guid/db:P2295_1_15/desc:边界
			item["P2295_1_17"] = DataReader[i++]; //datatype:Boolean/db:P2295_1_17/desc:删除标志
			item["P2295_1_18"] = DataReader[i++]; //datatype:DateTime/db:P2295_1_18/desc:上次修改时间
			DataReader.Close();

			return item;
		}

		///<summary>
		///添加新的仓库
		///</summary>
		public void Add(System.Collections.Generic.Dictionary<string, object> item)
		{
			// The insert stamps P2295_1_11 with the current language wrapped in pipes, so Lang
			// "en" gives "|en|"; this writes into the caller's dictionary, and Dictionary.Add
			// throws if it already holds that key.
			Command.Parameters.Clear();

			//设置此次登陆的语言
			item.Add("P2295_1_11", "|" + this.Lang + "|");

			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters fills the two builders that form the column list and VALUES list
			// of the INSERT below, and it runs right after the clear, so no parameters from
			// earlier calls remain on the command.
			this.PrepareParameters(fields, values, item);

			Command.CommandText = "INSERT INTO " + this.MapTable("O2295_1") + "(" + fields.ToString() + ") VALUES(" + values.ToString() + ")";

			Command.ExecuteNonQuery();
		}

		///<summary>
		///修改仓库
		///</summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The stored language list is read first so the update can extend it.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_1_3", this.MapType("P2295_1_3")).Value = id;
			Command.CommandText =
				"SELECT " + this.MapColumn("P2295_1_11") + " FROM " + this.MapTable("O2295_1") + " WHERE " + this.MapColumn("P2295_1_3") + "=?";
			string value = this.Command.ExecuteScalar().ToString();
			// The stored list ends in a pipe, so appending Lang plus one pipe keeps the format:
			// "|zh|" with Lang "en" becomes "|zh|en|"; when the tag is already present nothing is
			// added.
			if (!value.Contains("|" + this.Lang + "|"))
				changes.Add("P2295_1_11", value + this.Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + this.MapTable("O2295_1") + " SET ");
			// Parameters are cleared again because the SELECT above left its id bound.
			Command.Parameters.Clear();
			this.PrepareParameters(sql, changes);

			// OleDb binds ? marks by position, not by name, so the id must be added after the SET
			// parameters to line up with the trailing WHERE placeholder.
			Command.Parameters.Add("@P2295_1_3", this.MapType("P2295_1_3")).Value = id;
			sql.Append(" WHERE " + this.MapColumn("P2295_1_3") + "=?");
			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		///<summary>
		///删除仓库
		///</summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2295_1_3", this.MapType("P2295_1_3")).Value = id;
			// Removes the row matching P2295_1_3; when no row matches, zero rows are affected and
			// no error is raised.
			Command.CommandText = "DELETE FROM " + this.MapTable("O2295_1") + " WHERE " + this.MapColumn("P2295_1_3") + "=?";
			Command.ExecuteNonQuery();
		}

		///<summary>
		///获取仓库列表
		///</summary>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			// Columns are added by name and each row below is filled by name, so the order here
			// need not match the SELECT order.
			DataTable dt = new DataTable();
			dt.Columns.Add("P2295_1_2", this.MapCSType("P2295_1_2")); //唯一标识
			dt.Columns.Add("P2295_1_3", this.MapCSType("P2295_1_3")); //代码
			dt.Columns.Add("P2295_1_20", this.MapCSType("P2295_1_20")); //简称
			dt.Columns.Add("P2295_1_4", this.MapCSType("P2295_1_4")); //名称
			dt.Columns.Add("P2295_1_5", this.MapCSType("P2295_1_5")); //类型
			dt.Columns.Add("P2295_1_6", this.MapCSType("P2295_1_6")); //状态
			dt.Columns.Add("P2295_1_7", this.MapCSType("P2295_1_7")); //用户（负责人）
			dt.Columns.Add("P2295_1_8", this.MapCSType("P2295_1_8")); //地区
			dt.Columns.Add("P2295_1_19", this.MapCSType("P2295_1_19")); //邮编
			dt.Columns.Add("P2295_1_9", this.MapCSType("P2295_1_9")); //地址
			dt.Columns.Add("P2295_1_10", this.MapCSType("P2295_1_10")); //电话
			dt.Columns.Add("P2295_1_12", this.MapCSType("P2295_1_12")); //传真
			dt.Columns.Add("P2295_1_14", this.MapCSType("P2295_1_14")); //Email用户
			dt.Columns.Add("P2295_1_16", this.MapCSType("P2295_1_16")); //创建时间
			dt.Columns.Add("P2295_1_13", this.MapCSType("P2295_1_13")); //备案时间
			dt.Columns.Add("P2295_1_15", this.MapCSType("P2295_1_15")); //边界
			dt.Columns.Add("P2295_1_17", this.MapCSType("P2295_1_17")); //删除标志
			dt.Columns.Add("P2295_1_18", this.MapCSType("P2295_1_18")); //上次修改时间

			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// Rows are limited to those whose P2295_1_11 contains the pipe-wrapped current
			// language; a caller condition is wrapped in parentheses, ANDed on, and the whole
			// WHERE text is then passed to ParseCondition.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P2295_1_11 LIKE '%|" + this.Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + this.MapColumn("P2295_1_11") + " LIKE '%|" + this.Lang + "|%'");

			// Without a sort string, rows are ordered by P2295_1_3 descending.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + this.MapColumn("P2295_1_3") + " DESC";

			//生成查询SQL语句
			StringBuilder sql = new StringBuilder("SELECT");
			// TOP fetches every row up to the end of the requested page, and the loop then trims
			// the leading rows; page 3 with pageSize 10 asks for 30 rows. With page or pageSize at
			// zero or below, no TOP is added.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" " + this.MapColumn("P2295_1_2"));
			sql.Append("," + this.MapColumn("P2295_1_3"));
			sql.Append("," + this.MapColumn("P2295_1_20"));
			sql.Append("," + this.MapColumn("P2295_1_4"));
			sql.Append("," + this.MapColumn("P2295_1_5"));
			sql.Append("," + this.MapColumn("P2295_1_6"));
			sql.Append("," + this.MapColumn("P2295_1_7"));
			sql.Append("," + this.MapColumn("P2295_1_8"));
			sql.Append("," + this.MapColumn("P2295_1_9"));
			sql.Append("," + this.MapColumn("P2295_1_19"));
			sql.Append("," + this.MapColumn("P2295_1_10"));
			sql.Append("," + this.MapColumn("P2295_1_12"));
			sql.Append("," + this.MapColumn("P2295_1_14"));
			sql.Append("," + this.MapColumn("P2295_1_16"));
			sql.Append("," + this.MapColumn("P2295_1_13"));
			sql.Append("," + this.MapColumn("P2295_1_15"));
			sql.Append("," + this.MapColumn("P2295_1_17"));
			sql.Append("," + this.MapColumn("P2295_1_18"));
			sql.Append(" FROM " + this.MapTable("O2295_1"));

			sql.Append(where + sort);
			Command.CommandText = sql.ToString();

			int i = 0;
			int j = 0;
			// start is the number of leading rows to skip: page 3 with pageSize 10 gives 20, so
			// rows 21 to 30 are kept.
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and limiting, so every fetched row is
				// returned; a pageSize of 0 breaks on the first row, leaving the table empty.
				if (pageSize != -1)
				{
					if (i < start)
					{
						i++;
						continue;
					}
					else if (j == pageSize)
						break;
				}

				DataRow dr = dt.NewRow();
				// k follows the SELECT column order, where P2295_1_9 comes before P2295_1_19 even
				// though the DataTable lists them the other way round.
				int k = 0;
				dr["P2295_1_2"] = DataReader[k++]; //datatype:Guid/db:P2295_1_2/desc:唯一标识
				dr["P2295_1_3"] = DataReader[k++]; //datatype:Int32/db:P2295_1_3/desc:代码
				dr["P2295_1_20"] = DataReader[k++]; //datatype:String/db:P2295_1_20/desc:简称
				dr["P2295_1_4"] = DataReader[k++]; //datatype:String/db:P2295_1_4/desc:名称
				dr["P2295_1_5"] = DataReader[k++]; //datatype:String/db:P2295_1_5/desc:类型
				dr["P2295_1_6"] = DataReader[k++]; //datatype:String/db:P2295_1_6/desc:状态
				dr["P2295_1_7"] = DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]; k++; //datatype:Guid/db:P2295_1_7/desc:用户（负责人）
				dr["P2295_1_8"] = DataReader[k++]; //datatype:String/db:P2295_1_8/desc:地区
				dr["P2295_1_9"] = DataReader[k++]; //datatype:String/db:P2295_1_9/desc:地址
				dr["P2295_1_19"] = DataReader[k++]; //datatype:String/db:P2295_1_19/desc:邮编
				dr["P2295_1_10"] = DataReader[k++]; //datatype:String/db:P2295_1_10/desc:电话
				dr["P2295_1_12"] = DataReader[k++]; //datatype:String/db:P2295_1_12/desc:传真
				dr["P2295_1_14"] = DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]; k++; //datatype:Guid/db:P2295_1_14/desc:Email用户
				dr["P2295_1_16"] = DataReader[k++]; //datatype:DateTime/db:P2295_1_16/desc:创建时间
				dr["P2295_1_13"] = DataReader[k++]; //datatype:DateTime/db:P2295_1_13/desc:备案时间
				dr["P2295_1_15"] = DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]; k++; //datatype:Guid/db:P2295_1_15/desc:边界
				dr["P2295_1_17"] = DataReader[k++]; //datatype:Boolean/db:P2295_1_17/desc:删除标志
				dr["P2295_1_18"] = DataReader[k++]; //datatype:DateTime/db:P2295_1_18/desc:上次修改时间
				dt.Rows.Add(dr);
				// j counts the rows kept so far, so the loop stops once a full page has been
				// added.
				j++;
			}
			DataReader.Close();

			return dt;
		}

		///<summary>
		///获取仓库数目
		///</summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			// Uses the same language filter and condition handling as List, so the count matches
			// the rows List can page through.
			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P2295_1_11 LIKE '%|" + this.Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + this.MapColumn("P2295_1_11") + " LIKE '%|" + this.Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2295_1") + where;
			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
