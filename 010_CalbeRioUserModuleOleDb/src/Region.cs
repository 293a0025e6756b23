/*
 * Stores and edits a tree of records in one OleDb table. Each row has a Guid key (P1580_21_247),
 * an integer key (P1580_21_248), a parent Guid (P1580_21_249), a sort number (P1580_21_251), a
 * dotted path of ancestor integer keys (P1580_21_252) and a language list (P1580_21_253). Every
 * method drives the one Command and DataReader inherited from OleDbBase, clearing parameters and
 * adding them again in the order the "?" placeholders appear. Add, Modify and Move build a path by
 * walking parent Guids up to a root. Modify, Move and Delete then use LIKE matches on paths to
 * reach a row's descendants. List and GetRecordCount share one filter that keeps only rows tagged
 * with the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.OleDb
{
    /// <summary>
    /// The result dictionaries and DataTable columns are keyed by the logical names passed to
    /// MapColumn, not by whatever column names those map to.
    /// </summary>
    public class Region : OleDbBase, IRegion, IDalBase
    {
        #region IRegion Members

        /// <summary>
        /// Returns the integer key for a Guid key, or 0 when no row matches, because ExecuteScalar
        /// yields null on an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1580_21_248") + " FROM " +
                MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_247") + "=?";
            object objRet = Command.ExecuteScalar();
            if (objRet == null) return 0;
            return (int)objRet;
        }

        /// <summary>
        /// Reverse lookup, returning Guid.Empty when no row matches; id is bound with the type
        /// MapType gives for P1580_21_248.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_21_247") + " FROM " +
                MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_248") + "=?";
            object objRet = Command.ExecuteScalar();
            if (objRet == null) return Guid.Empty;
            return (Guid)objRet;
        }

        /// <summary>
        /// Reads one row into a dictionary keyed by logical names, or returns null when nothing
        /// matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1580_21_247"));
            sql.Append("," + MapColumn("P1580_21_248"));
            sql.Append("," + MapColumn("P1580_21_249"));
            sql.Append("," + MapColumn("P1580_21_250", Lang));
            sql.Append("," + MapColumn("P1580_21_251"));
            sql.Append("," + MapColumn("P1580_21_252"));
            sql.Append(" FROM " + MapTable("O1580_21"));
            // A Guid argument is matched against P1580_21_247; any other value, such as an int, is
            // matched against P1580_21_248.
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1580_21_247") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1580_21_248") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = id;
            }
            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            // The reader is closed on this early return too, because the shared Command and
            // DataReader are reused by the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            // Columns are read by position, so this sequence must match the SELECT list above; a
            // null parent is returned as Guid.Empty, not DBNull.
            item["P1580_21_247"] = DataReader[i++];
            item["P1580_21_248"] = DataReader[i++];
            item["P1580_21_249"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : (object)DataReader[i]; i++;
            item["P1580_21_250"] = DataReader[i++];
            item["P1580_21_251"] = DataReader[i++];
            item["P1580_21_252"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row after filling its derived fields, editing item in place so the caller sees
        /// the added keys afterwards. P1580_21_253 is added with Dictionary.Add, which throws if
        /// item already holds that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            //如果item中不包含"P1580_21_251"的内容则自动生成
            if (!item.ContainsKey("P1580_21_251"))
            {
                Command.CommandText = "SELECT MAX(" + MapColumn("P1580_21_251") + ") + 1 FROM " + MapTable("O1580_21");
                object objRet = Command.ExecuteScalar();
                // MAX(...)+1 is DBNull on an empty table, so the first row gets 1; with sort
                // numbers 1 to 5 present, the new row gets 6.
                if (objRet == DBNull.Value) item.Add("P1580_21_251", 1);
                else item.Add("P1580_21_251", objRet);
            }

            //生成“P1580_21_253”的值
            item.Add("P1580_21_253", "|" + Lang + "|");

            //生成“P1580_21_252”的值
            if (item.ContainsKey("P1580_21_249"))
            {
                // An explicit DBNull parent marks a root, whose path is just "0".
                if (item["P1580_21_249"] == DBNull.Value) item["P1580_21_252"] = "0";
                else
                {
                    Command.Parameters.Clear();
                    // The Guid parameter is added once, and only its Value changes on each pass of
                    // the loop below.
                    Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247"));
                    string strPath = "";
                    object objParent = item["P1580_21_249"];
                    // Each pass loads a row by Guid, prepends its integer key and moves to its
                    // parent, stopping at a DBNull parent or a missing row. If parent B (key 7)
                    // has root parent A (key 3), the passes give ".7" then ".3.7", so the path is
                    // "0.3.7". The path lists ancestors only, never the row itself.
                    while (!Convert.IsDBNull(objParent))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1580_21_249") + "," +
                            MapColumn("P1580_21_248") + " FROM " + MapTable("O1580_21") + " WHERE " +
                            MapColumn("P1580_21_247") + "=?";
                        Command.Parameters["@P1580_21_247"].Value = objParent;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        objParent = DataReader[0];
                        object objSelf = DataReader[1];
                        DataReader.Close();
                        strPath = "." + objSelf + strPath;
                    }
                    item["P1580_21_252"] = "0" + strPath;
                }
            }
            else
            {
                // With no parent given, the row is stored as a root with a DBNull parent.
                item["P1580_21_249"] = DBNull.Value;
                item["P1580_21_252"] = "0";
            }

            StringBuilder keys = new StringBuilder();
            StringBuilder pars = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters builds the column list and the placeholder list and adds their
            // parameters from item, so the parameters are cleared just before it to keep the "?"
            // order aligned.
            PrepareParameters(keys, pars, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1580_21") + "(" + keys + ") VALUES(" + pars + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row whose integer key is id, keeping the P1580_21_252 paths of
        /// the row and its descendants in step with a parent change. changes is edited in place: a
        /// rejected parent is removed and derived keys are added.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            //如果要把自己移到自己的下层的话忽略该条
            if (changes.ContainsKey("P1580_21_249") && !Convert.IsDBNull(changes["P1580_21_249"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_21") + " WHERE " +
                    MapColumn("P1580_21_247") + "=? AND (" + MapColumn("P1580_21_248") + "=" + id + " OR " +
                    MapColumn("P1580_21_252") + " LIKE '%." + id + "' OR " + MapColumn("P1580_21_252") +
                    " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247")).Value = changes["P1580_21_249"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) changes.Remove("P1580_21_249");
            }

            //标记更新语言
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_21_253") + " FROM " + MapTable("O1580_21") + " WHERE " +
                MapColumn("P1580_21_248") + "=?";
            // The stored language list is extended when Lang is missing: with "|en|" stored and
            // Lang "fr", the new value is "|en|fr|".
            string strLang = Command.ExecuteScalar().ToString();
            if (!strLang.Contains("|" + Lang + "|")) changes.Add("P1580_21_253", strLang + Lang + "|");

            //生成“P1580_21_252”的值
            if (changes.ContainsKey("P1580_21_249"))
            {
                // This query still uses the @P1580_21_248 parameter holding id, so it reads the
                // row's path before it changes.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1580_21_252") + " FROM " + MapTable("O1580_21") +
                    " WHERE " + MapColumn("P1580_21_248") + "=?";
                object objOldPath = Command.ExecuteScalar();
                if (changes["P1580_21_249"] == DBNull.Value) changes["P1580_21_252"] = "0";
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247"));
                    string strPath = "";
                    object objParent = changes["P1580_21_249"];
                    while (!Convert.IsDBNull(objParent))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1580_21_249") + "," +
                            MapColumn("P1580_21_248") + " FROM " + MapTable("O1580_21") + " WHERE " +
                            MapColumn("P1580_21_247") + "=?";
                        Command.Parameters["@P1580_21_247"].Value = objParent;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        objParent = DataReader[0];
                        object objSelf = DataReader[1];
                        DataReader.Close();
                        strPath = "." + objSelf + strPath;
                    }
                    changes["P1580_21_252"] = "0" + strPath;
                }

                string strOldPath = objOldPath + "." + id;
                string strNewPath = changes["P1580_21_252"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1580_21") + " SET " + MapColumn("P1580_21_252") + "='" +
                    strNewPath + "' + Right(" + MapColumn("P1580_21_252") + ",Len(" + MapColumn("P1580_21_252") +
                    ") - " + strOldPath.Length + ") WHERE " + MapColumn("P1580_21_252") + " LIKE '" + strOldPath + "%'";
                Command.ExecuteNonQuery();
            }

            //生成更新语句
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_21") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters appends the SET list and its parameters from changes. The id
            // parameter is added after it because id fills the last "?", in the WHERE clause.
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1580_21_248") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row with integer key id and every row whose path ends in ".id" or contains
        /// ".id.". Because paths list ancestor keys, this covers all of its descendants.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_248") + "=? OR " +
                MapColumn("P1580_21_252") + " LIKE '%." + id + "' OR " + MapColumn("P1580_21_252") +
                " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from into the place of row to. from takes to's parent and to's sort number,
        /// the paths of from's descendants are rewritten, and the sort numbers between the two
        /// shift by one.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to) return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248"));

            //如果要把自己移到自己的下层的话忽略该条
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_248") +
                "=? AND (" + MapColumn("P1580_21_252") + " LIKE '%." + from + "' OR " +
                MapColumn("P1580_21_252") + " LIKE '%." + from + ".%')";
            // The move is dropped when to lies under from, that is, when to's path ends in ".from"
            // or contains ".from.".
            Command.Parameters["@P1580_21_248"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) return;

            //取三项数据—原下级，原顺序，原父的路径
            Command.CommandText = "SELECT " + MapColumn("P1580_21_249") + "," + MapColumn("P1580_21_251") +
                " FROM " + MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_248") + "=?";
            // The parameter still holds to, so oldParent and oldOrder are the parent and sort
            // number of the target row.
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object oldParent = DataReader[0];
            int oldOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT " + MapColumn("P1580_21_248") + "," + MapColumn("P1580_21_251") +
                " FROM " + MapTable("O1580_21") + " WHERE " + MapColumn("P1580_21_248") + "=?";
            // From here the parameter holds from: newParent receives from's own integer key,
            // newOrder its sort number, and the next query reads from's current path.
            Command.Parameters["@P1580_21_248"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object newParent = DataReader[0];
            int newOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1580_21_252") + " FROM " + MapTable("O1580_21") + " WHERE " +
                MapColumn("P1580_21_248") + "=?";
            object objOldPath = Command.ExecuteScalar();

            string strNewPath;
            // from's new path is built from to's parent chain, so from becomes a sibling of to; a
            // root target gives "0".
            if (oldParent == DBNull.Value) strNewPath = "0";
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_21_247", MapType("P1580_21_247"));
                string strPath = "";
                object objParent = oldParent;
                while (!Convert.IsDBNull(objParent))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1580_21_249") + "," +
                        MapColumn("P1580_21_248") + " FROM " + MapTable("O1580_21") + " WHERE " +
                        MapColumn("P1580_21_247") + "=?";
                    Command.Parameters["@P1580_21_247"].Value = objParent;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    objParent = DataReader[0];
                    object objSelf = DataReader[1];
                    DataReader.Close();
                    strPath = "." + objSelf + strPath;
                }
                strNewPath = "0" + strPath;
            }

            string strOldPath = objOldPath + "." + newParent;
            string strSufPath = strNewPath + "." + newParent;
            Command.CommandText = "UPDATE " + MapTable("O1580_21") + " SET " + MapColumn("P1580_21_252") + "='" +
                strSufPath + "' + Right(" + MapColumn("P1580_21_252") + ",Len(" + MapColumn("P1580_21_252") +
                ") - " + strOldPath.Length + ") WHERE " + MapColumn("P1580_21_252") + " LIKE '" + strOldPath + "%'";
            Command.ExecuteNonQuery();

            // The parent value fills the first "?" and from fills the second, matching the order
            // the parameters are added below.
            Command.CommandText = "UPDATE " + MapTable("O1580_21") + " SET " + MapColumn("P1580_21_249") + "=?," +
                MapColumn("P1580_21_252") + "='" + strNewPath + "' WHERE " + MapColumn("P1580_21_248") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_21_249", MapType("P1580_21_249")).Value = oldParent;
            Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = from;
            Command.ExecuteNonQuery();

            // When from sorts after to, rows in [oldOrder, newOrder) move down one place and from
            // takes oldOrder. With to at 2 and from at 5, sort numbers 2, 3, 4 become 3, 4, 5 and
            // from becomes 2. The filter uses only the sort number, so every row in that range
            // shifts whatever its parent.
            if (newOrder > oldOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1580_21") + " SET " + MapColumn("P1580_21_251") + "=" +
                    MapColumn("P1580_21_251") + "+1 WHERE " + MapColumn("P1580_21_251") + ">=" + oldOrder + " AND " +
                    MapColumn("P1580_21_251") + " < " + newOrder;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1580_21") + " SET " + MapColumn("P1580_21_251") + "=" +
                    oldOrder + " WHERE " + MapColumn("P1580_21_248") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = from;
                Command.ExecuteNonQuery();
            }
            else
            {
                // Otherwise rows in (newOrder, oldOrder] move up one place and from takes
                // oldOrder. With from at 2 and to at 5, sort numbers 3, 4, 5 become 2, 3, 4 and
                // from becomes 5; equal sort numbers leave the range empty.
                Command.CommandText = "UPDATE " + MapTable("O1580_21")  + " SET " + MapColumn("P1580_21_251") + "=" +
                    MapColumn("P1580_21_251") + "-1 WHERE " + MapColumn("P1580_21_251") + "<=" + oldOrder + " AND " +
                    MapColumn("P1580_21_251") + " > " + newOrder;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1580_21")  + " SET " + MapColumn("P1580_21_251") + "=" +
                    oldOrder + " WHERE " + MapColumn("P1580_21_248") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_21_248", MapType("P1580_21_248")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        #endregion

        #region IListBase 成员

        /// <summary>
        /// Returns one page of rows for the current Lang as a DataTable whose columns use the
        /// logical names and the types from MapCSType.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_21_247", MapCSType("P1580_21_247"));
            dt.Columns.Add("P1580_21_248", MapCSType("P1580_21_248"));
            dt.Columns.Add("P1580_21_249", MapCSType("P1580_21_249"));
            dt.Columns.Add("P1580_21_250", MapCSType("P1580_21_250"));
            dt.Columns.Add("P1580_21_251", MapCSType("P1580_21_251"));
            dt.Columns.Add("P1580_21_252", MapCSType("P1580_21_252"));

            Command.Parameters.Clear();
            StringBuilder strWhere = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses after the language filter, and
                // the whole clause is then passed to ParseCondition.
                strWhere.Append(" WHERE P1580_21_253 LIKE '%|" + Lang + "|%' AND ");
                strWhere.Append("(" + condition + ")");
                ParseCondition(strWhere, "");
            }
            else strWhere.Append(" WHERE " + MapColumn("P1580_21_253") + " LIKE '%|" + Lang + "|%'");

            // Without a sort argument, rows come in ascending P1580_21_251 order.
            if (!String.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1580_21_251") + " ASC";

            //sec:根据页数计算需要数取的行数
            StringBuilder sql = new StringBuilder("SELECT");
            // The database returns the first page * pageSize rows, and the loop below skips the
            // leading (page - 1) * pageSize. Page 3 of size 10 fetches 30 rows, skips 20 and keeps
            // 10.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + page * pageSize);
            sql.Append(" " + MapColumn("P1580_21_247"));
            sql.Append("," + MapColumn("P1580_21_248"));
            sql.Append("," + MapColumn("P1580_21_249"));
            sql.Append("," + MapColumn("P1580_21_250", Lang));
            sql.Append("," + MapColumn("P1580_21_251"));
            sql.Append("," + MapColumn("P1580_21_252"));
            sql.Append(" FROM " + MapTable("O1580_21"));
            sql.Append(strWhere + sort);

            Command.CommandText = sql.ToString();

            //sec:执行查询
            int nPage = 0;
            int nSize = 0;
            int nMin = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skipping and the row limit, so every
                // matching row is returned. With page 0 and a positive pageSize, nMin is negative,
                // so nothing is skipped and the first pageSize rows are kept.
                if (pageSize != -1)
                {
                    if (nPage < nMin)
                    {
                        nPage++;
                        continue;
                    }
                    else
                    {
                        if (nSize == pageSize) break;
                    }
                }
                DataRow row = dt.NewRow();
                int i = 0;
                row["P1580_21_247"] = DataReader[i++];
                row["P1580_21_248"] = DataReader[i++];
                // Same positional reading and Guid.Empty replacement for a null parent as in Get.
                row["P1580_21_249"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : (object)DataReader[i]; i++;
                row["P1580_21_250"] = DataReader[i++];
                row["P1580_21_251"] = DataReader[i++];
                row["P1580_21_252"] = DataReader[i++];
                dt.Rows.Add(row);
                nSize++;
            }
            DataReader.Close();
            return dt;
        }
        /// <summary>
        /// Counts the rows List would return across all pages, using the same language filter and
        /// condition handling.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder strWhere = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                strWhere.Append(" WHERE P1580_21_253 LIKE '%|" + Lang + "|%' AND ");
                strWhere.Append("(" + condition + ")");
                ParseCondition(strWhere, "");
            }
            else strWhere.Append(" WHERE " + MapColumn("P1580_21_253") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_21") + strWhere;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// These explicit IDalBase members only forward to the OleDbBase properties of the same
        /// names.
        /// </summary>
        IManager IDalBase.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        string IDalBase.Lang
        {
            get { return base.Lang; }
            set { base.Lang = value; }
        }

        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
