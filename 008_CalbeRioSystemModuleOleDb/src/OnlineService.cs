/*
 * Reads and writes rows of the table mapped from O1810_53 through the Command and DataReader
 * inherited from OleDbBase, with names and types resolved by MapTable, MapColumn and MapType. Each
 * method clears and rebuilds the shared Command's parameters before it runs. OleDb binds "?"
 * placeholders by position, so parameters must be added in the order their placeholders appear in
 * the SQL. Rows carry a bar-separated language list in P1810_53_447 and an order number in
 * P1810_53_446. Add places new rows last, Move renumbers, and List and GetRecordCount see only
 * rows whose list holds the current Lang.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using CalbeRio;

namespace CalbeRio.SystemModule.OleDb
{
	public class OnlineService : OleDbBase, CalbeRio.SystemModule.Dal.IOnlineService
	{
		#region IOnlineService 成员
		/// <summary>
		/// 根据GUID获取内部ID
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_53_441", this.MapType("P1810_53_441")).Value = guid;
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_53_442") + " FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_441") + "=?";
			object result = this.Command.ExecuteScalar();
			// Returns 0 when no row matches; the cast assumes the selected column comes back as a
			// 32-bit integer.
			if (result == null)
			{
				return 0;
			}
			else
			{
				return (int)result;
			}
		}

		/// <summary>
		/// 根据内部ID获取GUID
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_53_441") + " FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
			object result = this.Command.ExecuteScalar();
			// Guid.Empty stands for no matching row.
			if (result == null)
			{
				return Guid.Empty;
			}
			else
			{
				return (Guid)result;
			}
		}

		/// <summary>
		/// 获取
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			StringBuilder sqlItem = new StringBuilder("SELECT TOP 1");
			sqlItem.Append(" " + this.MapColumn("P1810_53_441"));
			sqlItem.Append("," + this.MapColumn("P1810_53_442"));
			sqlItem.Append("," + this.MapColumn("P1810_53_443"));
			sqlItem.Append("," + this.MapColumn("P1810_53_444", this.Lang));
			sqlItem.Append("," + this.MapColumn("P1810_53_445"));
			sqlItem.Append(" FROM " + this.MapTable("O1810_53"));
			// A Guid id is matched against P1810_53_441 and any other value against P1810_53_442,
			// so one method serves both kinds of key.
			if (id is Guid)
			{
				sqlItem.Append(" WHERE " + this.MapColumn("P1810_53_441") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_53_441", this.MapType("P1810_53_441")).Value = id;
			}
			else
			{
				sqlItem.Append(" WHERE " + this.MapColumn("P1810_53_442") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442")).Value = id;
			}
			this.Command.CommandText = sqlItem.ToString();
			// The reader lives in the shared DataReader field and is closed on both exit paths
			// below so the Command can be reused.
			this.DataReader = this.Command.ExecuteReader();
			//判断是否存在符合条件的项目
			if (!this.DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}
			this.DataReader.Read();
			//获取结果
			int c = 0;
			// Values are read by position, so this order must follow the SELECT list above.
			result["P1810_53_441"] = this.DataReader[ c++];
			result["P1810_53_442"] = this.DataReader[ c++];
			result["P1810_53_443"] = this.DataReader[ c++];
			result["P1810_53_444"] = this.DataReader[ c++];
			result["P1810_53_445"] = this.DataReader[ c++];
			this.DataReader.Close();
			return result;
		}

		/// <summary>
		/// 增加
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			//从数据库获取该项目的最大排序ID
			this.Command.Parameters.Clear();
			// On an empty table MAX yields NULL and NULL + 1 stays NULL, which arrives as DBNull
			// and becomes 1. Otherwise a current maximum of 7 gives 8, placing the new row last.
			this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1810_53_446") + ") + 1 FROM " + this.MapTable("O1810_53");
			object result = this.Command.ExecuteScalar();
			if (result == DBNull.Value)
			{
				item.Add("P1810_53_446", 1);
			}
			else
			{
				item.Add("P1810_53_446", result);
			}
			// The new row starts with only the current language in its list, e.g. "|en|" when Lang
			// is en. These Add calls change the caller's dictionary and throw if it already holds
			// either key.
			item.Add("P1810_53_447", "|" + this.Lang + "|");
			//构造和执行SQL插入
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			this.Command.Parameters.Clear();
			// PrepareParameters fills the column list, the placeholder list and the Command's
			// parameters together, keeping them in the same order.
			this.PrepareParameters(fields, values, item);
			this.Command.CommandText = "INSERT INTO " + this.MapTable("O1810_53") + "(" + fields + ") VALUES(" + values + ")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 修改
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			//查询当前语言是否存在
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_53_447") + " FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
			// If no row has this id, ExecuteScalar returns null and ToString throws before any
			// update runs.
			string langs = this.Command.ExecuteScalar().ToString();
			if (!langs.Contains("|" + this.Lang + "|"))
			{
				// Appends the current language once: with langs "|zh|" and Lang en the stored
				// value becomes "|zh|en|".
				changes.Add("P1810_53_447", langs + this.Lang + "|");
			}
			//构造和执行SQL修改
			StringBuilder fields = new StringBuilder("UPDATE " + this.MapTable("O1810_53") + " SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(fields, changes);
			// The id parameter is added after those for the changes because its placeholder is the
			// last one in the statement.
			this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442")).Value = id;
			fields.Append(" WHERE " + this.MapColumn("P1810_53_442") + "=?");
			this.Command.CommandText = fields.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves the row keyed by from to the order position held by the row keyed by to, shifting
		/// the rows between them by one.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
			{
				return;
			}
			//获得数据项当前的排序值和原来的排序值
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442"));
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_53_446") + " FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
			// One parameter is reused: it holds to for this query, then from, and keeps from for
			// the final UPDATE in each branch, which is why that UPDATE targets the moved row.
			this.Command.Parameters["@P1810_53_442"].Value = to;
			int n1 = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_53_446") + " FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
			this.Command.Parameters["@P1810_53_442"].Value = from;
			int n2 = Convert.ToInt32(this.Command.ExecuteScalar());
			//根据当前值和原来的值比较进行移动操作
			if (n2 > n1)
			{
				// Moving to a smaller order value: with from at 5 and to at 2, rows at 2, 3 and 4
				// become 3, 4 and 5, and the moved row then takes 2.
				this.Command.CommandText = "UPDATE " + this.MapTable("O1810_53") + " SET " + this.MapColumn("P1810_53_446") + "=" + this.MapColumn("P1810_53_446") + "+1 WHERE " + this.MapColumn("P1810_53_446") + ">=" + n1 + " AND " + this.MapColumn("P1810_53_446") + " < " + n2;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O1810_53") + " SET " + this.MapColumn("P1810_53_446") + "=" + n1 + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
				this.Command.ExecuteNonQuery();
			}
			else if (n2 == n1)
			{
				//如果原来和后来的排序值一样，说明刚刚插入
				//需要将该值后面的所有值加1
				this.Command.CommandText = "UPDATE " + this.MapTable("O1810_53") + " SET " + this.MapColumn("P1810_53_446") + "=" + this.MapColumn("P1810_53_446") + "+1 WHERE " + this.MapColumn("P1810_53_446") + ">=" + n1;
				this.Command.ExecuteNonQuery();
			}
			else
			{
				// Moving to a larger order value: with from at 2 and to at 5, rows at 3, 4 and 5
				// become 2, 3 and 4, and the moved row then takes 5.
				this.Command.CommandText = "UPDATE " + this.MapTable("O1810_53") + " SET " + this.MapColumn("P1810_53_446") + "=" + this.MapColumn("P1810_53_446") + "-1 WHERE " + this.MapColumn("P1810_53_446") + "<=" + n1 + " AND " + this.MapColumn("P1810_53_446") + " > " + n2;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O1810_53") + " SET " + this.MapColumn("P1810_53_446") + "=" + n1 + " WHERE " + this.MapColumn("P1810_53_442") + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 删除
		/// </summary>
		public void Delete(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_53_442", this.MapType("P1810_53_442")).Value = id;
			StringBuilder sql = new StringBuilder("DELETE FROM " + this.MapTable("O1810_53") + " WHERE " + this.MapColumn("P1810_53_442") + "=?");
			this.Command.CommandText = sql.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 分页查询
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			//构建返回的数据结构
			DataTable result = new DataTable();
			// Column types come from MapCSType so the rows built from the reader fit the table.
			result.Columns.Add("P1810_53_441", this.MapCSType("P1810_53_441"));
			result.Columns.Add("P1810_53_442", this.MapCSType("P1810_53_442"));
			result.Columns.Add("P1810_53_443", this.MapCSType("P1810_53_443"));
			result.Columns.Add("P1810_53_444", this.MapCSType("P1810_53_444"));
			result.Columns.Add("P1810_53_445", this.MapCSType("P1810_53_445"));
			//准备条件语句
			this.Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			// Rows are kept only if their language list contains the current Lang between bars; a
			// caller's condition is joined with AND and passed to ParseCondition with alias a.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1810_53_447 LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
				this.ParseCondition(where, "a");
			}
			else
			{
				where.Append(" WHERE a." + this.MapColumn("P1810_53_447") + " LIKE '%|" + this.Lang + "|%'");
			}
			//准备排序语句
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + this.ParseSort(sort, "a");
			}
			else
			{
				sort = " ORDER BY " + "a." + this.MapColumn("P1810_53_446") + " ASC";
			}
			//生成SQL语句
			StringBuilder sqlItem = new StringBuilder("SELECT");
				// TOP fetches every row up to the end of the requested page: page 3 of size 10
				// fetches 30 rows, and the loop below skips the first 20. With page or pageSize
				// not above zero no TOP is added.
				if (page > 0 && pageSize > 0)
				{
					//根据比例获得需要显示的行数
					sqlItem.Append(" TOP " + (page * pageSize));
				}
			sqlItem.Append( " a." + this.MapColumn("P1810_53_441"));
			sqlItem.Append(",a." + this.MapColumn("P1810_53_442"));
			sqlItem.Append(",a." + this.MapColumn("P1810_53_443"));
			sqlItem.Append(",a." + this.MapColumn("P1810_53_444", this.Lang));
			sqlItem.Append(",a." + this.MapColumn("P1810_53_445"));
			sqlItem.Append(" FROM " + this.MapTable("O1810_53") + " AS a");
			sqlItem.Append(where + sort);
			this.Command.CommandText = sqlItem.ToString();
			//循环读取结果集生成结果，这种方式效率上会比较高，而且省去了把数据库数据加载到内存中然后删除的过程
			int i = 0;
			int k = 0;
			int l = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// A pageSize of -1 turns off skipping and the stop, returning all matching rows; a
				// pageSize of 0 breaks at the first row, giving an empty table.
				if (pageSize != -1)
				{
					//跳过记录
					if (i < l)
					{
						i++;
						continue;
					}
					//提取指定数量的记录后退出
					if (k == pageSize)
					{
						break;
					}
				}
				//生成记录
				DataRow row = result.NewRow();
				int c = 0;
				// Positional reads again, so they must follow the SELECT list order.
				row["P1810_53_441"] = this.DataReader[ c++];
				row["P1810_53_442"] = this.DataReader[ c++];
				row["P1810_53_443"] = this.DataReader[ c++];
				row["P1810_53_444"] = this.DataReader[ c++];
				row["P1810_53_445"] = this.DataReader[ c++];
				result.Rows.Add(row);
				k++;
			}
			this.DataReader.Close();
			return result;
		}

		/// <summary>
		/// 获得记录数
		/// </summary>
		public int GetRecordCount(string condition)
		{
			//准备条件语句
			this.Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1810_53_447 LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
				this.ParseCondition(where, "a");
			}
			else
			{
				where.Append(" WHERE a." + this.MapColumn("P1810_53_447") + " LIKE '%|" + this.Lang + "|%'");
			}
			//生成SQL语句
			this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1810_53") + " AS a" + where;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}
		#endregion
	}
}
