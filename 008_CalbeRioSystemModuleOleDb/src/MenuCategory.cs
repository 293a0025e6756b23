/*
 * Stores and maintains a tree of menu categories in one OleDb table, each row holding a Guid key,
 * an integer id, a parent Guid, a per-language name, an ordering number, a language list and a
 * dot-separated ancestor path. All methods share the inherited Command and DataReader: each clears
 * the parameters before binding its own and closes each reader before running the next statement.
 * Add, Modify and Move rebuild the path by walking parent Guids up to the root. Modify and Move
 * also rewrite the path prefix of every row under a moved node, and Delete uses the same path to
 * remove a node with its descendants. The List and GetRecordCount overloads keep only rows whose
 * language list contains Lang, and List pages by fetching TOP page*pageSize rows and skipping rows
 * while reading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using CalbeRio;
using System.Data;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.OleDb
{
    /// <summary>
    /// 系统模块 菜单分类数据操作接口_OleDb数据库实现
    /// </summary>       
    public class MenuCategory : OleDbBase, Dal.IMenuCategory
    {
        /// <summary>
        /// 根据GUID获取数据库中的ID
        /// </summary>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_25_275") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_274") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row has this Guid, so 0 stands for "not found".
            if (id == null) return 0;
            else return (int)id;
        }

        /// <summary>
        /// Inverse of GetInnerIDFromGuid over the same two columns.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_25_274") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
            object guid = Command.ExecuteScalar();
            // Guid.Empty signals that no row has this id.
            if (guid == null) return Guid.Empty;
            else return (Guid)guid;
        }

        /// <summary>
        /// <para>获取记录</para>
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // TOP 1 keeps a single row even if the key matches several. The column order here
            // fixes the reader indexes used below.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1810_25_274"));
            sb.Append("," + MapColumn("P1810_25_275"));
            sb.Append("," + MapColumn("P1810_25_277", Lang));
            sb.Append("," + MapColumn("P1810_25_276"));
            sb.Append(" FROM " + MapTable("O1810_25"));
            // A Guid argument looks up by the Guid column. Any other value is bound to the integer
            // id column.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1810_25_274") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1810_25_275") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // Returns null, not an empty dictionary, when nothing matches.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            dic["P1810_25_274"] = DataReader[i++]; //菜单GUID
            dic["P1810_25_275"] = DataReader[i++]; //菜单ID
            dic["P1810_25_277"] = DataReader[i++]; //菜单类别名称
            // A NULL parent is reported as Guid.Empty, the same convention List uses and accepts
            // in its conditions.
            dic["P1810_25_276"] = DataReader[i] == DBNull.Value? Guid.Empty : DataReader[i]; //父菜单GUID
            DataReader.Close();
            return dic;
        }
        /// <summary>
        /// <para>添加记录</para>
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            object c;
            // The new row goes to the end of the ordering: MAX + 1, or 1 when the table is empty
            // and MAX yields DBNull.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1810_25_278") + ") + 1 FROM " + MapTable("O1810_25");
            c = Command.ExecuteScalar();
            if (c == DBNull.Value)
            {
                item.Add("P1810_25_278", 1);
            }
            else
            {
                item.Add("P1810_25_278", c);
            }
            // The language list starts with only the current language, pipe-delimited so List can
            // match it with LIKE '%|Lang|%'.
            item.Add("P1810_25_280", "|" + Lang + "|");
            // A root row is one whose parent is DBNull or absent. Both cases get path "0", and the
            // absent case also stores an explicit NULL parent.
            if (item.ContainsKey("P1810_25_276"))
            {
                if (item["P1810_25_276"] == DBNull.Value)
                {
                    item["P1810_25_279"] = "0";
                }
                else
                {
                    // Walks from the parent up to the root, prepending each ancestor's id. For
                    // example, parent id 7 under root row 3 gives "0.3.7". The row's own id is not
                    // part of its path.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274"));
                    string path = "";
                    c = item["P1810_25_276"];
                    while (!Convert.IsDBNull(c))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_25_276") + "," + MapColumn("P1810_25_275") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_274") + "=?";
                        Command.Parameters["@P1810_25_274"].Value = c;
                        DataReader = Command.ExecuteReader();
                        // An unknown Guid ends the walk early, leaving only the ids collected so
                        // far.
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        c = DataReader[0];
                        object ii = DataReader[1];
                        DataReader.Close();
                        path = "." + ii + path;
                    }
                    item["P1810_25_279"] = "0" + path;
                }
            }
            else
            {
                item["P1810_25_276"] = DBNull.Value;
                item["P1810_25_279"] = "0";
            }
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters receives the column and value builders and the item, whose entries
            // now include the order, language list and path set above.
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_25") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// <para>根据主键修改记录</para>
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            string languages, parent;
            // Before re-parenting, checks whether the new parent is this row itself or lies in its
            // subtree (path ends with .id or contains .id.). If so, the parent change is dropped
            // so the tree cannot form a loop.
            if (changes.ContainsKey("P1810_25_276") && !Convert.IsDBNull(changes["P1810_25_276"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_274") + "=? AND (" +
                    MapColumn("P1810_25_275") + "=" + id + " OR " + MapColumn("P1810_25_279") + " LIKE '%." + id + "' OR " + 
                    MapColumn("P1810_25_279") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = changes["P1810_25_276"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1810_25_276");
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_25_280") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
            // Appends the current language to the row's language list when it is missing. For
            // example, "|a|" with Lang b becomes "|a|b|".
            languages = Command.ExecuteScalar().ToString();
            if (!languages.Contains("|" + Lang + "|")) changes.Add("P1810_25_280", languages + Lang + "|");
            if (changes.ContainsKey("P1810_25_276"))
            {
                // Reads the row's current path while @P1810_25_275 from above is still bound to
                // id, so this must come before the Parameters.Clear below.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_25_279") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
                object pp = Command.ExecuteScalar();
                if (changes["P1810_25_276"] == DBNull.Value)
                {
                    changes["P1810_25_279"] = "0";
                }
                else
                {
                    // Same upward walk as in Add, producing the new path for this row.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274"));
                    parent = "";
                    object c = changes["P1810_25_276"];
                    while (!Convert.IsDBNull(c))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_25_276") + "," + MapColumn("P1810_25_275") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_274") + "=?";
                        Command.Parameters["@P1810_25_274"].Value = c;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        c = DataReader[0];
                        object ii = DataReader[1];
                        DataReader.Close();
                        parent = "." + ii + parent;
                    }
                    changes["P1810_25_279"] = "0" + parent;
                }
                string oldPath = pp + "." + id;
                string newPath = changes["P1810_25_279"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_279") + "='" + newPath + "' + Right(" +
                    MapColumn("P1810_25_279") + ",Len(" + MapColumn("P1810_25_279") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1810_25_279") + " LIKE '" + oldPath + "%'";
                Command.ExecuteNonQuery();
            }
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1810_25") + " SET ");
            Command.Parameters.Clear();
            // OleDb binds ? placeholders by position, so the id parameter is added after those for
            // the SET list to match the trailing WHERE ?.
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1810_25_275") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// <para>根据主键删除记录</para>
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=? OR " +
                MapColumn("P1810_25_279") + " LIKE '%." + id + "' OR " + MapColumn("P1810_25_279") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            Command.ExecuteNonQuery();
        }

        public void Move(int from, int to)
        {
            // Makes from a sibling of to, placed next to it in the ordering. Nothing happens if
            // the two are the same or if to lies inside from's subtree.
            if (from == to) return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275"));
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=? AND (" + MapColumn("P1810_25_279") + " LIKE '%." + from + "' OR " + MapColumn("P1810_25_279") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1810_25_275"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }
            // Both lookups reuse the single @P1810_25_275 parameter, first holding to and then
            // from.
            Command.CommandText = "SELECT " + MapColumn("P1810_25_276") + "," + MapColumn("P1810_25_278") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object toParent = DataReader[0];
            int toOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            Command.CommandText = "SELECT " + MapColumn("P1810_25_275") + "," + MapColumn("P1810_25_278") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
            Command.Parameters["@P1810_25_275"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object fromID = DataReader[0];
            int fromOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // The parameter still holds from, so this reads from's current path.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_25_279") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_275") + "=?";
            object fromPath = Command.ExecuteScalar();
            string parent;
            // The walk over to's parent chain yields the path that to itself has, so from ends up
            // under to's parent.
            if (toParent == DBNull.Value)
            {
                parent = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274"));
                parent = "";
                object c = toParent;
                while (!Convert.IsDBNull(c))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_25_276") + "," + MapColumn("P1810_25_275") + " FROM " + MapTable("O1810_25") + " WHERE " + MapColumn("P1810_25_274") + "=?";
                    Command.Parameters["@P1810_25_274"].Value = c;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    c = DataReader[0];
                    object ii = DataReader[1];
                    DataReader.Close();
                    parent = "." + ii + parent;
                }
                parent = "0" + parent;
            }
            // Same prefix rewrite as in Modify, moving from's descendants under the new path.
            string oldPath = fromPath + "." + fromID;
            string newPath = parent + "." + fromID;
            Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_279") + "='" + newPath + "' + Right(" +
                MapColumn("P1810_25_279") + ",Len(" + MapColumn("P1810_25_279") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1810_25_279") + " LIKE '" + oldPath + "%'";
            Command.ExecuteNonQuery();
            Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_276") + "=?," + MapColumn("P1810_25_279") + "='" + parent + "' WHERE " + MapColumn("P1810_25_275") + "=?";
            Command.Parameters.Clear();
            // Parameters are added in the order of the ? marks: parent first, then id.
            Command.Parameters.Add("@P1810_25_276", MapType("P1810_25_276")).Value = toParent;
            Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = from;
            Command.ExecuteNonQuery();
            // The ordering number is shifted over the whole table, not per parent. Moving up, e.g.
            // from 5 to 2: rows 2–4 become 3–5 and from takes 2, so from lands just before to.
            if (fromOrder > toOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_278") + "=" + MapColumn("P1810_25_278") + "+1 WHERE " +
                    MapColumn("P1810_25_278") + ">=" + toOrder + " AND " + MapColumn("P1810_25_278") + " < " + fromOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_278") + "=" + toOrder + " WHERE " + MapColumn("P1810_25_275") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (fromOrder == toOrder)
            {
                // With equal numbers, every row from toOrder on is incremented, both from and to
                // included.
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_278") + "=" + MapColumn("P1810_25_278") + "+1 WHERE " +
                    MapColumn("P1810_25_278") + ">=" + toOrder;
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down, e.g. from 2 to 5: rows 3–5 become 2–4 and from takes 5, so from
                // lands just after to.
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_278") + "=" + MapColumn("P1810_25_278") + "-1 WHERE " +
                    MapColumn("P1810_25_278") + "<=" + toOrder + " AND " + MapColumn("P1810_25_278") + " > " + fromOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_25") + " SET " + MapColumn("P1810_25_278") + "=" + toOrder + " WHERE " + MapColumn("P1810_25_275") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// <para>根据条件分页读取记录</para>
        /// </summary>
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1810_25_274", MapCSType("P1810_25_274")); //菜单GUID
            dt.Columns.Add("P1810_25_275", MapCSType("P1810_25_275")); //菜单ID
            dt.Columns.Add("P1810_25_276", MapCSType("P1810_25_276")); //父菜单GUID
            dt.Columns.Add("P1810_25_277", MapCSType("P1810_25_277")); //菜单类别名称
            Command.Parameters.Clear();
            // Only rows whose pipe-delimited language list contains Lang are returned.
            string where = " WHERE " + MapColumn("P1810_25_280") + " LIKE '%|" + Lang + "|%'";
            if (condition != null)
            {
                if (condition.ContainsKey("P1810_25_274"))
                {
                    where += " AND " + MapColumn("P1810_25_274") + "=?";
                    // Parameters are added in the same order as their ? marks are appended to the
                    // WHERE clause.
                    Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = condition["P1810_25_274"];
                }
                if (condition.ContainsKey("P1810_25_276"))
                {
                    // A Guid.Empty parent condition selects root rows through IS NULL, mirroring
                    // how NULL parents are returned.
                    if (Object.Equals(condition["P1810_25_276"], Guid.Empty))
                    {
                        where += " AND " + MapColumn("P1810_25_276") + " IS NULL";
                    }
                    else
                    {
                        where += " AND " + MapColumn("P1810_25_276") + "=?";
                        Command.Parameters.Add("@P1810_25_276", MapType("P1810_25_276")).Value = condition["P1810_25_276"];
                    }
                }
            }
            string o = " ORDER BY " + MapColumn("P1810_25_278") + " ASC";
            StringBuilder sb = new StringBuilder("SELECT");
            // Fetches TOP page*pageSize rows and skips earlier pages while reading. For example,
            // page 3 with size 10 reads 30 rows, skips 20 and keeps 10. A non-positive page or
            // size drops TOP.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1810_25_274"));
            sb.Append("," + MapColumn("P1810_25_275"));
            sb.Append("," + MapColumn("P1810_25_276"));
            sb.Append("," + MapColumn("P1810_25_277", Lang));
            sb.Append(" FROM " + MapTable("O1810_25"));
            sb.Append(where + o);
            Command.CommandText = sb.ToString();
            int begin = 0;
            int count = 0;
            int query = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns off both skipping and the count limit, returning every
                // matching row.
                if (pageSize != -1)
                {
                    if (begin < query)
                    {
                        begin++;
                        continue;
                    }
                    else if (count == pageSize) break;
                }
                DataRow dr = dt.NewRow();
                dr["P1810_25_274"] = DataReader[0]; //菜单GUID
                dr["P1810_25_275"] = DataReader[1]; //菜单ID
                // NULL parents become Guid.Empty in the returned table.
                dr["P1810_25_276"] = DataReader[2] == DBNull.Value ? Guid.Empty : DataReader[2]; //父菜单GUID
                dr["P1810_25_277"] = DataReader[3]; //菜单类别名称
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// <para>根据条件读取记录的个数</para>
        /// </summary>
        public int GetRecordCount(Dictionary<string, object> condition)
        {
            Command.Parameters.Clear();
            // Uses the same language filter and condition keys as the dictionary overload of List,
            // so the count matches its rows.
            string where = " WHERE " + MapColumn("P1810_25_280") + " LIKE '%|" + Lang + "|%'";
            if (condition != null)
            {
                if (condition.ContainsKey("P1810_25_274"))
                {
                    where += " AND " + MapColumn("P1810_25_274") + "=?";
                    Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = condition["P1810_25_274"];
                }
                if (condition.ContainsKey("P1810_25_276"))
                {
                    if (Object.Equals(condition["P1810_25_276"], Guid.Empty))
                    {
                        where += " AND " + MapColumn("P1810_25_276") + " IS NULL";
                    }
                    else
                    {
                        where += " AND " + MapColumn("P1810_25_276") + "=?";
                        Command.Parameters.Add("@P1810_25_276", MapType("P1810_25_276")).Value = condition["P1810_25_276"];
                    }
                }
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_25") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// <para>根据条件分页读取记录</para>
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1810_25_274", MapCSType("P1810_25_274")); //菜单GUID
            dt.Columns.Add("P1810_25_275", MapCSType("P1810_25_275")); //菜单ID
            dt.Columns.Add("P1810_25_276", MapCSType("P1810_25_276")); //父菜单GUID
            dt.Columns.Add("P1810_25_277", MapCSType("P1810_25_277")); //菜单类别名称
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();

            /* 解析限制性条件 */
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses after the language filter, and
                // the whole clause, including the unmapped column name, goes through
                // ParseCondition before use.
                sb.Append(" WHERE P1810_25_280 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1810_25_280") + " LIKE '%|" + Lang + "|%'");
            
            /* 解析排序条件 */
            if (!String.IsNullOrEmpty(sort))
            {
                // A caller sort goes through ParseSort; otherwise rows follow the ordering column
                // ascending.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1810_25_278") + " ASC";
            }
            StringBuilder query = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                query.Append(" TOP " + (page * pageSize));
            }
            query.Append(" " + MapColumn("P1810_25_274"));
            query.Append("," + MapColumn("P1810_25_275"));
            query.Append("," + MapColumn("P1810_25_276"));
            query.Append("," + MapColumn("P1810_25_277", Lang));
            query.Append(" FROM " + MapTable("O1810_25"));
            query.Append(sb + sort);
            Command.CommandText = query.ToString();
            int begin = 0;
            int count = 0;
            // Same paging while reading as in the other List overload.
            int encode = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (begin < encode)
                    {
                        begin++;
                        continue;
                    }
                    else if (count == pageSize) break;
                }
                DataRow dr = dt.NewRow();
                dr["P1810_25_274"] = DataReader[0]; //菜单GUID
                dr["P1810_25_275"] = DataReader[1]; //菜单ID
                dr["P1810_25_276"] = DataReader[2] == DBNull.Value ? Guid.Empty : DataReader[2]; //父菜单GUID
                dr["P1810_25_277"] = DataReader[3]; //菜单类别名称
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// <para>根据条件读取记录的个数</para>
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();

            /* 解析限制性条件 */
            if (!String.IsNullOrEmpty(condition))
            {
                // Builds the same WHERE clause as the string overload of List.
                sb.Append(" WHERE P1810_25_280 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1810_25_280") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_25") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
