/*
 * Provides OleDb access to table O1810_32 for the ILog contract: it looks up between the GUID
 * column P1810_32_321 and the integer column P1810_32_322, and it reads single rows, inserts,
 * deletes, lists by page and counts. Each method builds SQL from MapTable and MapColumn and runs
 * it on the inherited Command, resetting its text and usually clearing its parameters first, so
 * every call replaces the previous call's setup. Readers opened on the shared DataReader are
 * closed before a normal return. Add stamps P1810_32_323 with the current Lang between pipes. List
 * and GetRecordCount only see rows whose P1810_32_323 contains that pattern, while Get, Delete and
 * DeleteAll ignore it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;


namespace CalbeRio.SystemModule.OleDb
{
	/// <summary>
	/// 系统记录 数据提供器
	/// </summary>
	public class Log : CalbeRio.OleDbBase, CalbeRio.SystemModule.Dal.ILog
	{
        /// <summary>
        /// 从一个GUID获取贯标ID
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>贯标ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // OleDb binds parameters by position rather than by name, so the single parameter
            // added here fills the one ? in the WHERE clause.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_32_321", MapType("P1810_32_321")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_32_322") + " FROM " + MapTable("O1810_32") + @" WHERE " + MapColumn("P1810_32_321") + "=?";
            object o = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, and that case is reported as 0;
            // otherwise the P1810_32_322 value is unboxed straight to int.
            if (o == null)
                return 0;
            else
                return (int)o;
        }

        /// <summary>
        /// 从一个贯标ID获取GUID
        /// </summary>
        /// <param name="id">贯标ID</param>
        /// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_32_322", MapType("P1810_32_322")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_32_321") + " FROM " + MapTable("O1810_32") + @" WHERE " + MapColumn("P1810_32_322") + "=?";
            object o = Command.ExecuteScalar();
            // When no row matches, the method returns Guid.Empty rather than throwing, just as
            // GetInnerIDFromGuid returns 0.
            if (o == null)
                return Guid.Empty;
            else
                return (Guid)o;
        }

		/// <summary>
		/// 获得记录内容
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <returns>如果记录不存在返回null</returns>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			// TOP 1 limits the read to one row. The seven columns selected here are read back by
			// position below, so this list and the assignments must stay in the same order.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1810_32_321"));
			sql.Append("," + MapColumn("P1810_32_322"));
			sql.Append("," + MapColumn("P1810_32_324"));
			sql.Append("," + MapColumn("P1810_32_325"));
			sql.Append("," + MapColumn("P1810_32_326"));
            sql.Append("," + MapColumn("P1810_32_379"));
            sql.Append("," + MapColumn("P1810_32_380"));
			sql.Append(" FROM " + MapTable("O1810_32"));
            // A Guid argument is matched against P1810_32_321; any other value, such as a boxed
            // int, is matched against P1810_32_322.
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1810_32_321") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_32_321", MapType("P1810_32_321")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1810_32_322") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_32_322", MapType("P1810_32_322")).Value = id;
            }
			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();

			// When no row matches, the reader is closed before null is returned, so the shared
			// DataReader is not left open for the next command.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			// j walks the columns in SELECT order, from index 0 for P1810_32_321 to index 6 for
			// P1810_32_380.
			int j = 0;
			row["P1810_32_321"] = DataReader[j++];
			row["P1810_32_322"] = DataReader[j++];
			row["P1810_32_324"] = DataReader[j++];
			row["P1810_32_325"] = DataReader[j++];
			row["P1810_32_326"] = DataReader[j++];
            row["P1810_32_379"] = DataReader[j++];
            row["P1810_32_380"] = DataReader[j++];

			DataReader.Close();
			return row;
		}
        
        /// <summary>
		/// 增加一个新的记录
		/// </summary>
		/// <param name="item">Content的值</param>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
            // This writes into the caller's dictionary, and Dictionary.Add throws
            // ArgumentException if the dictionary already holds P1810_32_323. For example, a Lang
            // of "A" gives "|A|", the pattern that List and GetRecordCount search for.
            item.Add("P1810_32_323", "|" + Lang + "|");

			StringBuilder head = new StringBuilder();
			StringBuilder tail = new StringBuilder();

            // head and tail are filled by PrepareParameters from item and are spliced into the
            // INSERT as its column list and its VALUES list.
            PrepareParameters(head, tail, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1810_32") + "(" + head + ") VALUES(" + tail + ")";
			Command.ExecuteNonQuery();
		}	


        /// <summary>
        /// 修改记录（系统记录不支持修改）
        /// </summary>
        /// <param name="id">记录ID</param>
        /// <param name="changes">变更内容</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// 删除一个记录
        /// </summary>
        /// <param name="id">记录ID</param>
        public void Delete(int id)
        {
            // The row is deleted by P1810_32_322 alone, with no language filter, so it is removed
            // whatever its P1810_32_323 holds.
            Command.CommandText = "DELETE FROM " + MapTable("O1810_32") + " WHERE " + MapColumn("P1810_32_322") + "=?";

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_32_322", MapType("P1810_32_322")).Value = id;

            Command.ExecuteNonQuery();
        }


        /// <summary>
        /// 清空系统记录
        /// </summary>
        public void DeleteAll()
        {
            // There is no WHERE clause, so every row of the table is removed, across all
            // languages.
            Command.CommandText = "DELETE FROM " + MapTable("O1810_32");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 列出系统记录
        /// </summary>
        /// <param name="page">页</param>
        /// <param name="pageSize">页尺寸</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>返回结果</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			dt.Columns.Add("P1810_32_321", MapCSType("P1810_32_321"));
			dt.Columns.Add("P1810_32_322", MapCSType("P1810_32_322"));
			dt.Columns.Add("P1810_32_325", MapCSType("P1810_32_325"));
			dt.Columns.Add("P1810_32_324", MapCSType("P1810_32_324"));
			dt.Columns.Add("P1810_32_326", MapCSType("P1810_32_326"));
            dt.Columns.Add("P1810_32_379", MapCSType("P1810_32_379"));
            dt.Columns.Add("P1810_32_380", MapCSType("P1810_32_380"));

			// 条件不能省略，至少需要判断内容语言
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
            // The caller's condition is wrapped in parentheses and ANDed with the language filter,
            // so an OR inside it cannot widen the result beyond the current Lang. ParseCondition
            // then receives the whole WHERE text.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1810_32_323 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1810_32_323") + " LIKE '%|" + Lang + "|%'");

            // Without a sort argument, rows come back with the highest P1810_32_322 first.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1810_32_322") + " DESC";
            }
            
            StringBuilder sql;
            sql = new StringBuilder("SELECT");

            // Paging reads from the start of the result. TOP page*pageSize fetches every row up to
            // the end of the requested page, and the loop skips the earlier ones. For page 3 with
            // pageSize 10 this gives TOP 30 and pos 20, so rows 21 to 30 are kept.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));

			sql.Append(" " + MapColumn("P1810_32_321"));
			sql.Append("," + MapColumn("P1810_32_322"));
			sql.Append("," + MapColumn("P1810_32_325"));
			sql.Append("," + MapColumn("P1810_32_324"));
			sql.Append("," + MapColumn("P1810_32_326"));
            sql.Append("," + MapColumn("P1810_32_379"));
            sql.Append("," + MapColumn("P1810_32_380"));
			sql.Append(" FROM " + MapTable("O1810_32"));

            sql.Append(where + sort);
            Command.CommandText = sql.ToString();

            int current = 0, count = 0, pos = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
                // A pageSize of -1 gets no TOP clause and skips both the offset and the stop
                // check, so every matching row is returned.
                if (pageSize != -1)
                {
                    if (current < pos)
                    {
                        current++;
                        continue;
                    }
                    else
                    {
                        if (count == pageSize)
                            break;
                    }
                }

                DataRow row = dt.NewRow();

				int j = 0;
				row["P1810_32_321"] = DataReader[j++];
				row["P1810_32_322"] = DataReader[j++];
				row["P1810_32_325"] = DataReader[j++];
				row["P1810_32_324"] = DataReader[j++];
				row["P1810_32_326"] = DataReader[j++];
                row["P1810_32_379"] = DataReader[j++];
                // Any exception while reading P1810_32_380 is swallowed; that cell keeps its
                // default value and the row is still added.
                try
                {
                    row["P1810_32_380"] = DataReader[j++];
                }
                catch { }

                dt.Rows.Add(row);

                count++;
			}

			DataReader.Close();
			return dt;
		}


        /// <summary>
        /// 获取系统记录数量
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>返回结果</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1810_32_323 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1810_32_323") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_32") + where.ToString();
            // Convert.ToInt32 turns the COUNT(*) scalar into an int, whatever numeric type the
            // provider returns.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
