/*
 * Provides OleDb access to table O1810_35 for the IPlayer contract, with a GUID identifier
 * (P1810_35_327) and an integer identifier (P1810_35_328). It reads single rows, inserts, updates,
 * deletes, lists by page and counts, using the inherited Command, DataReader and mapping helpers.
 * P1810_35_474 holds an ordering value: Add gives each new record one more than the current
 * maximum, List sorts by it ascending by default, and Move shifts the values between two records.
 * P1810_35_335 holds a pipe-delimited language list: Add starts it with the current Lang, Modify
 * appends Lang when it is missing, and List and GetRecordCount only return records whose list
 * contains Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;


namespace CalbeRio.SystemModule.OleDb
{
	/// <summary>
	/// 播放器 数据提供器
	/// </summary>
	public class Player : CalbeRio.OleDbBase, CalbeRio.SystemModule.Dal.IPlayer
	{
        /// <summary>
        /// 从一个GUID获取贯标ID
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>贯标ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_35_327", MapType("P1810_35_327")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_35_328") + " FROM " + MapTable("O1810_35") + @" WHERE " + MapColumn("P1810_35_327") + "=?";
            // The GUID is matched against P1810_35_327, and the matching P1810_35_328 value is
            // unboxed to int.
            return (int)Command.ExecuteScalar();
        }

        /// <summary>
        /// 从一个贯标ID获取GUID
        /// </summary>
        /// <param name="id">贯标ID</param>
        /// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_35_327") + " FROM " + MapTable("O1810_35") + @" WHERE " + MapColumn("P1810_35_328") + "=?";
            return (Guid)Command.ExecuteScalar();
        }

		/// <summary>
		/// 获得记录内容
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <returns>如果记录不存在返回null</returns>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1810_35_327"));
			sql.Append("," + MapColumn("P1810_35_328"));
            // P1810_35_329 and P1810_35_334 are mapped with Lang, unlike the other columns, but
            // their values are stored below under the plain keys P1810_35_329 and P1810_35_334.
            sql.Append("," + MapColumn("P1810_35_329", Lang));
			sql.Append("," + MapColumn("P1810_35_330"));
			sql.Append("," + MapColumn("P1810_35_331"));
			sql.Append("," + MapColumn("P1810_35_332"));
            sql.Append("," + MapColumn("P1810_35_333"));
            sql.Append("," + MapColumn("P1810_35_439"));
			sql.Append("," + MapColumn("P1810_35_334", Lang));
			sql.Append("," + MapColumn("P1810_35_473"));
			sql.Append("," + MapColumn("P1810_35_474"));
			sql.Append(" FROM " + MapTable("O1810_35"));
            // A Guid id is matched against P1810_35_327 and any other value against P1810_35_328.
            // The WHERE text is added when CommandText is assigned, so sql itself never holds it.
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1810_35_327") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_35_327", MapType("P1810_35_327")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1810_35_328") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328")).Value = id;
            }
			DataReader = Command.ExecuteReader();

			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			// The eleven columns are read by index in SELECT order, so the SELECT list and these
			// assignments must be changed together.
			int j = 0;
			row["P1810_35_327"] = DataReader[j++];
			row["P1810_35_328"] = DataReader[j++];
			row["P1810_35_329"] = DataReader[j++];
			row["P1810_35_330"] = DataReader[j++];
			row["P1810_35_331"] = DataReader[j++];
			row["P1810_35_332"] = DataReader[j++];
			row["P1810_35_333"] = DataReader[j++];
            row["P1810_35_439"] = DataReader[j++];
			row["P1810_35_334"] = DataReader[j++];
			row["P1810_35_473"] = DataReader[j++];
			row["P1810_35_474"] = DataReader[j++];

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
            // A new record takes the next P1810_35_474 value after the current maximum; for
            // example, a maximum of 5 gives 6. On an empty table MAX is NULL, so NULL + 1 comes
            // back as DBNull and 1 is used instead.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1810_35_474") + ") + 1 FROM " + MapTable("O1810_35");
            object o = Command.ExecuteScalar();
            if (o == DBNull.Value)
                item.Add("P1810_35_474", 1);
            else
                item.Add("P1810_35_474", o);

            // The record is stamped with the current Lang between pipes. This key and P1810_35_474
            // are both added to the caller's dictionary, and Dictionary.Add throws if either key
            // is already there.
            item.Add("P1810_35_335", "|" + Lang + "|");

			StringBuilder head = new StringBuilder();
			StringBuilder tail = new StringBuilder();

            PrepareParameters(head, tail, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1810_35") + "(" + head + ") VALUES(" + tail + ")";
			Command.ExecuteNonQuery();
		}	


		/// <summary>
		/// 修改记录
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <param name="changes">变更内容</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The record's current P1810_35_335 language list is read first, so a record edited
			// under a new Lang also becomes visible to List and GetRecordCount for that Lang.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_35_335") + " FROM " + MapTable("O1810_35") + @" WHERE " + MapColumn("P1810_35_328") + "=?";
			string s = Command.ExecuteScalar().ToString();
			// Checking with the surrounding pipes avoids partial matches. A missing Lang is
			// appended after the trailing pipe; for example, "|A|" with Lang B becomes "|A|B|".
			if (!s.Contains("|" + Lang + "|"))
			{
				changes.Add("P1810_35_335", s + Lang + "|");
			}


			// 修改
			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1810_35") + " SET ");

            // Parameters are cleared after the SELECT so that only the SET values remain, followed
            // by the id. The id goes last because OleDb binds each ? by position, and the WHERE
            // placeholder comes after all SET placeholders.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);

            Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328")).Value = id;
			Command.CommandText = sql + " WHERE " + MapColumn("P1810_35_328") + "=?";
			Command.ExecuteNonQuery();
		}
        

		/// <summary>
		/// 删除一个记录
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Delete(int id)
		{
            Command.CommandText = "DELETE FROM " + MapTable("O1810_35") + " WHERE " + MapColumn("P1810_35_328") + "=?";

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328")).Value = id;

			Command.ExecuteNonQuery();
		}

        /// <summary>
        /// 移动记录
        /// </summary>
        /// <param name="from">待移动记录顺序</param>
        /// <param name="to">目标顺序</param>
        public void Move(int from, int to)
        {
            // from and to are P1810_35_328 values. Their P1810_35_474 positions are looked up, and
            // the records lying between those positions are then shifted.
            if (from == to)
                return;
            
            Command.Parameters.Clear();
            // One parameter serves both look-ups and the final UPDATE; only its Value changes
            // between them.
            Command.Parameters.Add("@P1810_35_328", MapType("P1810_35_328"));
            Command.CommandText = @"SELECT " + MapColumn("P1810_35_474") + @" FROM " + MapTable("O1810_35") + @" WHERE " + MapColumn("P1810_35_328") + @"=?";

            Command.Parameters["@P1810_35_328"].Value = to;
            int position1 = Convert.ToInt32(Command.ExecuteScalar());

            Command.Parameters["@P1810_35_328"].Value = from;
            int position2 = Convert.ToInt32(Command.ExecuteScalar());

            // position2 is the moved record's current position and position1 is its target. When
            // moving to a smaller position, rows from position1 up to just below position2 each
            // gain 1, and then the moved row takes position1. For example, moving from 5 to 2
            // turns rows 2, 3 and 4 into 3, 4 and 5, and the moved row becomes 2.
            if (position2 > position1)
            {
                // 目标位置向下移动
                Command.CommandText = "UPDATE " + MapTable("O1810_35") + " SET " + MapColumn("P1810_35_474") + "=" + MapColumn("P1810_35_474") + @"+1 WHERE " + MapColumn("P1810_35_474") + @">=" + position1 + @" AND " + MapColumn("P1810_35_474") + @" < " + position2;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1810_35") + " SET " + MapColumn("P1810_35_474") + @"=" + position1 + @" WHERE " + MapColumn("P1810_35_328") + @"=?";
                Command.Parameters["@P1810_35_328"].Value = from;
                Command.ExecuteNonQuery();
            }
            else if (position2 == position1)
            {
                // When both records share a position, every row from position1 upward gains 1,
                // both records included, and no single row is reassigned.
                Command.CommandText = "UPDATE " + MapTable("O1810_35") + " SET " + MapColumn("P1810_35_474") + "=" + MapColumn("P1810_35_474") + @"+1 WHERE " + MapColumn("P1810_35_474") + @">=" + position1;
                Command.ExecuteNonQuery();
            }
            else
            {
                // 目标位置向上移动
                Command.CommandText = "UPDATE " + MapTable("O1810_35") + " SET " + MapColumn("P1810_35_474") + "=" + MapColumn("P1810_35_474") + @"-1 WHERE " + MapColumn("P1810_35_474") + @"<=" + position1 + @" AND " + MapColumn("P1810_35_474") + @" > " + position2;
                // When moving to a larger position, rows above position2 up to position1 each lose
                // 1, and then the moved row takes position1. For example, moving from 2 to 5 turns
                // rows 3, 4 and 5 into 2, 3 and 4, and the moved row becomes 5.
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1810_35") + " SET " + MapColumn("P1810_35_474") + @"=" + position1 + @" WHERE " + MapColumn("P1810_35_328") + @"=?";
                Command.Parameters["@P1810_35_328"].Value = from;
                Command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// 列出播放器
        /// </summary>
        /// <param name="page">页</param>
        /// <param name="pageSize">页尺寸</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>返回结果</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			dt.Columns.Add("P1810_35_327", MapCSType("P1810_35_327"));
			dt.Columns.Add("P1810_35_328", MapCSType("P1810_35_328"));
			// Columns use the plain names, including P1810_35_329 and P1810_35_334, even though
			// the SELECT fetches those two through the Lang-specific mapping.
			dt.Columns.Add("P1810_35_329", MapCSType("P1810_35_329"));
			dt.Columns.Add("P1810_35_330", MapCSType("P1810_35_330"));
			dt.Columns.Add("P1810_35_331", MapCSType("P1810_35_331"));
			dt.Columns.Add("P1810_35_332", MapCSType("P1810_35_332"));
			dt.Columns.Add("P1810_35_333", MapCSType("P1810_35_333"));
            dt.Columns.Add("P1810_35_439", MapCSType("P1810_35_439"));
			dt.Columns.Add("P1810_35_334", MapCSType("P1810_35_334"));
			dt.Columns.Add("P1810_35_473", MapCSType("P1810_35_473"));
			dt.Columns.Add("P1810_35_474", MapCSType("P1810_35_474"));

			// 条件不能省略，至少需要判断内容语言
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
            // The language scoping matches GetRecordCount: the caller's condition is parenthesised
            // and ANDed with a LIKE on P1810_35_335.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1810_35_335 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1810_35_335") + " LIKE '%|" + Lang + "|%'");

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // By default, rows are sorted ascending by P1810_35_474, the position that Add
                // assigns and Move rearranges.
                sort = " ORDER BY " + MapColumn("P1810_35_474") + " ASC";
            }
            
            StringBuilder sql;
            sql = new StringBuilder("SELECT");

            // Paging combines TOP page*pageSize with skipping in the loop. Page 2 with pageSize 5
            // gives TOP 10 and pos 5, so rows 6 to 10 are returned. A pageSize of -1 adds no TOP,
            // and the loop then returns every row.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));

			sql.Append(" " + MapColumn("P1810_35_327"));
			sql.Append("," + MapColumn("P1810_35_328"));
            sql.Append("," + MapColumn("P1810_35_329", Lang));
			sql.Append("," + MapColumn("P1810_35_330"));
			sql.Append("," + MapColumn("P1810_35_331"));
			sql.Append("," + MapColumn("P1810_35_332"));
            sql.Append("," + MapColumn("P1810_35_333"));
            sql.Append("," + MapColumn("P1810_35_439"));
			sql.Append("," + MapColumn("P1810_35_334", Lang));
			sql.Append("," + MapColumn("P1810_35_473"));
			sql.Append("," + MapColumn("P1810_35_474"));
			sql.Append(" FROM " + MapTable("O1810_35"));

            sql.Append(where + sort);
            Command.CommandText = sql.ToString();

            int current = 0, count = 0, pos = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
                if (pageSize != -1)
                {
                    if (current < pos)
                    {
                        current++;
                        continue;
                    }
                    else
                    {
                        // Once a full page has been collected, the loop stops without reading any
                        // further rows.
                        if (count == pageSize)
                            break;
                    }
                }

                DataRow row = dt.NewRow();

				// Cells are filled by index j in SELECT order and stored under the plain column
				// names declared above.
				int j = 0;
				row["P1810_35_327"] = DataReader[j++];
				row["P1810_35_328"] = DataReader[j++];
				row["P1810_35_329"] = DataReader[j++];
				row["P1810_35_330"] = DataReader[j++];
				row["P1810_35_331"] = DataReader[j++];
				row["P1810_35_332"] = DataReader[j++];
				row["P1810_35_333"] = DataReader[j++];
                row["P1810_35_439"] = DataReader[j++];
				row["P1810_35_334"] = DataReader[j++];
				row["P1810_35_473"] = DataReader[j++];
				row["P1810_35_474"] = DataReader[j++];

                dt.Rows.Add(row);

                count++;
			}

			DataReader.Close();
			return dt;
		}


        /// <summary>
        /// 获取播放器数量
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>返回结果</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            // The count uses the same language filter as List, so for a given condition it matches
            // the total that List pages through.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1810_35_335 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1810_35_335") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_35") + where.ToString();
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
