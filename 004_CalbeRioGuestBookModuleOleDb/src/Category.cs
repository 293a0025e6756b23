/*
 * Reads and writes category rows over OLE DB. Each method builds SQL for the table mapped from
 * "O2080_3" with MapTable, MapColumn and MapType, binds positional "?" parameters on the shared
 * Command and runs it. Rows form a tree: P2080_3_25 holds the parent's P2080_3_23 Guid (DBNull at
 * the top) and P2080_3_28 holds a path of "0" followed by ".id" for each ancestor. Add, Modify and
 * Move rebuild that path by walking up the parent chain, and Modify, Delete and Move match it with
 * LIKE to reach descendants. Because Command and DataReader are shared, each reader is closed
 * before the next command runs, and parameters are cleared before new ones are bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using CalbeRio.GuestBookModule.Dal;

namespace CalbeRio.GuestBookModule.OleDb
{
    /// <summary>
    /// Command, DataReader, Lang and the mapping and parsing helpers are inherited from OleDbBase.
    /// The class implements ICategory for data access and IDalBase for configuration.
    /// </summary>
    public class Category : OleDbBase, ICategory, IDalBase
    {
        #region ICategory 成员

        /// <summary>
        /// Looks up the integer id by the Guid key. It returns 0 when no row matches, because
        /// ExecuteScalar gives null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2080_3_24") + " FROM " + MapTable("O2080_3") + " WHERE " +
                                  MapColumn("P2080_3_23") + "=?";
            object val = Command.ExecuteScalar();
            if (val == null)
            {
                return 0;
            }
            // The cast assumes the mapped column comes back as a boxed Int32.
            return (int) val;
        }

        /// <summary>
        /// This is the reverse of GetInnerIDFromGuid. It returns Guid.Empty when no row has the
        /// given id.
        /// </summary>
        public Guid GetGuidFromInnerID(Object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_3_23") + " FROM " + MapTable("O2080_3") + " WHERE " +
                                  MapColumn("P2080_3_24") + "=?";
            object val = Command.ExecuteScalar();
            if (val == null)
            {
                return Guid.Empty;
            }
            return (Guid) val;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped names, or null when nothing
        /// matches. A Guid argument is matched against P2080_3_23, and any other value against
        /// P2080_3_24.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2080_3_23"));
            sql.Append("," + MapColumn("P2080_3_24"));
            sql.Append("," + MapColumn("P2080_3_25"));
            // P2080_3_26 is read from its Lang-specific mapped column but is stored under the
            // plain key.
            sql.Append("," + MapColumn("P2080_3_26", Lang));
            sql.Append("," + MapColumn("P2080_3_27"));
            sql.Append("," + MapColumn("P2080_3_28"));
            sql.Append(" FROM " + MapTable("O2080_3"));
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P2080_3_23") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P2080_3_24") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = id;
            }
            Command.CommandText = sql.ToString();
            int i;
            // The ordinals read below depend on the order of the SELECT list above, so the two
            // must change together.
            DataReader = Command.ExecuteReader();
            if (DataReader.HasRows)
            {
                DataReader.Read();
                i = 0;
                item["P2080_3_23"] = DataReader[i++];
                item["P2080_3_24"] = DataReader[i++];
                // A top-level row has a DBNull parent, which is handed back as Guid.Empty so that
                // callers get a Guid in every case.
                item["P2080_3_25"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                item["P2080_3_26"] = DataReader[i++];
                item["P2080_3_27"] = DataReader[i++];
                item["P2080_3_28"] = DataReader[i++];
                DataReader.Close();
            }
            else
            {
                DataReader.Close();
                return null;
            }
            return item;
        }

        /// <summary>
        /// Fills in the derived columns on the caller's dictionary and then inserts it. The
        /// dictionary is changed in place. It must not already contain P2080_3_29, or a P2080_3_27
        /// that is absent only in the ContainsKey sense, because Dictionary.Add throws on duplicate
        /// keys.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            if (!item.ContainsKey("P2080_3_27"))
            {
                // The next number is MAX + 1. For example, if the highest P2080_3_27 is 7, the new
                // row gets 8. On an empty table MAX yields NULL, which arrives as DBNull, so the
                // first row gets 1.
                Command.CommandText = "SELECT MAX(" + MapColumn("P2080_3_27") + ") + 1 FROM " + MapTable("O2080_3");
                object number = Command.ExecuteScalar();
                if (number == DBNull.Value)
                {
                    item.Add("P2080_3_27", 1);
                }
                else
                {
                    item.Add("P2080_3_27", number);
                }
            }
            // Marks the row as present in the current language. For example, Lang "en" gives
            // "|en|", which List and GetRecordCount match with LIKE.
            item.Add("P2080_3_29", "|" + Lang + "|");
            if (item.ContainsKey("P2080_3_25"))
            {
                // An explicit DBNull parent makes the row top-level, with path "0".
                if (item["P2080_3_25"] == DBNull.Value)
                {
                    item["P2080_3_28"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23"));
                    String indexs = "";
                    object obj = item["P2080_3_25"];
                    // Walks up from the parent. Each step reads the current row's own parent Guid
                    // and its int id, and puts ".id" in front. For example, if the parent is id 5
                    // and its parent is top-level id 2, the steps give ".5" and then ".2.5", and
                    // the path becomes "0.2.5". The path holds ancestors only, never the row
                    // itself. If a Guid in the chain has no row, the walk stops with what it has.
                    while (!Convert.IsDBNull(obj))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_25") + "," +
                                              MapColumn("P2080_3_24") + " FROM " + MapTable("O2080_3") + " WHERE " +
                                              MapColumn("P2080_3_23") + "=?";
                        Command.Parameters["@P2080_3_23"].Value = obj;
                        DataReader = Command.ExecuteReader();
                        if (DataReader.HasRows)
                        {
                            DataReader.Read();
                            obj = DataReader[0];
                            object intNum = DataReader[1];
                            DataReader.Close();
                            indexs = "." + intNum + indexs;
                        }
                        else
                        {
                            DataReader.Close();
                            break;
                        }
                    }
                    item["P2080_3_28"] = "0" + indexs;
                }
            }
            else
            {
                // When no parent key is given, the row is stored as top-level with a DBNull
                // parent.
                item["P2080_3_25"] = DBNull.Value;
                item["P2080_3_28"] = "0";
            }
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Clearing here keeps the walk's Guid parameter from staying bound ahead of the
            // INSERT's positional placeholders.
            Command.Parameters.Clear();
            PrepareParameters(names, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2080_3") + "(" + names + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row with integer id in several steps. First it handles an
        /// optional language-specific text update in O2080_1. Then it drops a parent change that
        /// would create a cycle, records the current language, and recomputes the path for the row
        /// and its descendants. Finally it writes the remaining changes.
        /// </summary>
        public void Modify(Int32 id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string filters = null;
            // The key carries the language as a suffix, for example "P2080_3_26en" when Lang is
            // "en". Its value goes to P2080_1_34 in O2080_1.
            if (changes.ContainsKey("P2080_3_26" + Lang))
            {
                Command.Parameters.Add("@P2080_1_34", MapType("P2080_1_34")).Value = changes["P2080_3_26" + Lang];
                filters = MapColumn("P2080_1_34") + "=?";
            }
            if (filters != null)
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_23") + " FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=" + id;
                // The row's Guid is read and bound as the second parameter. This matches the
                // UPDATE's order of SET ? first and WHERE ? second, since OLE DB binds by position
                // rather than by name.
                Command.Parameters.Add("@P2080_1_33", MapType("P2080_1_33")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2080_1") + " SET " + filters +
                                                           " WHERE " + MapColumn("P2080_1_33") + "=?";
                Command.ExecuteNonQuery();
            }
            #region Update String
            if(changes.ContainsKey("P2080_3_25") && !Convert.IsDBNull(changes["P2080_3_25"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2080_3") +
                                                           " WHERE " + MapColumn("P2080_3_23") + "=? AND (" + 
                                                           MapColumn("P2080_3_24") + "=" + id +
                                                           " OR " + MapColumn("P2080_3_28") + " LIKE '%." + id + "'" +
                                                           " OR " + MapColumn("P2080_3_28") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23")).Value = changes["P2080_3_25"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P2080_3_25");
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_3_29") + " FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=?";
            // Adds the current language to the marker list if it is missing. For example, "|zh|"
            // becomes "|zh|en|". This uses changes.Add, so the caller must not pass P2080_3_29 in
            // that case.
            string summaryStr = Command.ExecuteScalar().ToString();
            if (!summaryStr.Contains("|" + Lang + "|"))
            {
                changes.Add("P2080_3_29", summaryStr + Lang + "|");
            }
            if (changes.ContainsKey("P2080_3_25"))
            {
                // The @P2080_3_24 parameter bound just above is still present, so this reads the
                // row's path before the move.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_28") + " FROM " + MapTable("O2080_3") +
                                       " WHERE " + MapColumn("P2080_3_24") + "=?";
                object oldParentIndexs = Command.ExecuteScalar();
                if (changes["P2080_3_25"] == DBNull.Value)
                {
                    changes["P2080_3_28"] = "0";
                }
                else
                {
                    // This rebuilds the path from the new parent with the same upward walk as Add.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23"));
                    String indexs = "";
                    object obj = changes["P2080_3_25"];
                    while (!Convert.IsDBNull(obj))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_25") + "," + 
                                               MapColumn("P2080_3_24") + " FROM " + MapTable("O2080_3") + " WHERE " + 
                                               MapColumn("P2080_3_23") + "=?";
                        Command.Parameters["@P2080_3_23"].Value = obj;
                        DataReader = Command.ExecuteReader();
                        if (DataReader.HasRows)
                        {
                            DataReader.Read();
                            obj = DataReader[0];
                            object intNum = DataReader[1];
                            DataReader.Close();
                            indexs = "." + intNum + indexs;
                        }
                        else
                        {
                            DataReader.Close();
                            break;
                        }
                    }
                    changes["P2080_3_28"] = "0" + indexs;
                }

                String oldIndexStr = oldParentIndexs + "." + id;
                String newIndexStr = changes["P2080_3_28"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O2080_3") +
                                           " SET " + MapColumn("P2080_3_28") + "='" + newIndexStr + "' + Right(" + MapColumn("P2080_3_28") + ",Len(" + MapColumn("P2080_3_28") + ") - " + oldIndexStr.Length + ") WHERE " + MapColumn("P2080_3_28") + " LIKE '" + oldIndexStr + "%'";
                Command.ExecuteNonQuery();
            }

            // The id parameter is added after PrepareParameters so that it lines up with the
            // trailing WHERE ?, which comes after every SET placeholder.
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2080_3") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2080_3_24") + "=?";
            Command.ExecuteNonQuery();
            #endregion
        }

        public void Delete(Int32 id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=? OR " + MapColumn("P2080_3_28") + " LIKE '%." + id + "'" + " OR " + MapColumn("P2080_3_28") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from so that it takes row to's parent and P2080_3_27 number. Nothing happens
        /// when both ids are equal, or when to is from's descendant, which would create a cycle.
        /// Both rows are assumed to exist, since Read is called without checking its result.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24"));
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=? AND (" + MapColumn("P2080_3_28") + " LIKE '%." + from + "' OR " + MapColumn("P2080_3_28") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P2080_3_24"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }
            // The parameter still holds to, so this reads the target's parent Guid and number.
            Command.CommandText = "SELECT " + MapColumn("P2080_3_25") + "," + MapColumn("P2080_3_27") + " FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object oldFatherID = DataReader[0];
            int oldNum = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // The same bound parameter is switched to from, and from's id and number are read.
            Command.CommandText = "SELECT " + MapColumn("P2080_3_24") + "," + MapColumn("P2080_3_27") + " FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_24") + "=?";
            Command.Parameters["@P2080_3_24"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object currentID = DataReader[0];
            int currentNum = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_28") + " FROM " + MapTable("O2080_3") +
                                   " WHERE " + MapColumn("P2080_3_24") + "=?";
            // With from still bound, this reads from's current path before anything changes.
            object currentParentIndexs = Command.ExecuteScalar();

            #region  Path
            string newFatherIndexs;
            // The new path comes from the target's parent: "0" when that parent is top-level,
            // otherwise the same upward walk used in Add.
            if (oldFatherID == DBNull.Value)
            {
                newFatherIndexs = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_3_23", MapType("P2080_3_23"));
                String indexs = "";
                object obj = oldFatherID;
                while (!Convert.IsDBNull(obj))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_3_25") + "," + MapColumn("P2080_3_24") +
                                           " FROM " + MapTable("O2080_3") + " WHERE " + MapColumn("P2080_3_23") + "=?";
                    Command.Parameters["@P2080_3_23"].Value = obj;
                    DataReader = Command.ExecuteReader();
                    if(DataReader.HasRows)
                    {
                        DataReader.Read();
                        obj = DataReader[0];
                        object intNum = DataReader[1];
                        DataReader.Close();
                        indexs = "." + intNum + indexs;
                    }
                    else
                    {
                        DataReader.Close();
                        break;
                    }
                }
                newFatherIndexs = "0" + indexs;
            }

            // First the prefix of every descendant path is rewritten, as in Modify. Then from
            // itself gets the target's parent and that parent's path. The descendants are matched
            // by from's old path, which is why that path was read before the update.
            string oldCurrentIndexStr = currentParentIndexs + "." + currentID;
            string newCurrentIndexStr = newFatherIndexs + "." + currentID;

            Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_28") + "='" + newCurrentIndexStr + "' + Right(" + MapColumn("P2080_3_28") + ",Len(" + MapColumn("P2080_3_28") + ") - " + oldCurrentIndexStr.Length + ") WHERE " + MapColumn("P2080_3_28") + " LIKE '" + oldCurrentIndexStr + "%'";
            Command.ExecuteNonQuery();
            Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_25") + "=?," + MapColumn("P2080_3_28") + "='" + newFatherIndexs + "' WHERE " + MapColumn("P2080_3_24") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_3_25", MapType("P2080_3_25")).Value = oldFatherID;
            Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = from;
            Command.ExecuteNonQuery();
            #endregion

            #region Update Num
            // Renumbers the rows between the two positions. If from came after to, for example to
            // = 3 and from = 6, rows numbered 3 to 5 shift up to 4 to 6 and from takes 3.
            // Otherwise, for example from = 2 and to = 5, rows numbered 3 to 5 shift down to 2 to
            // 4 and from takes 5. The ranges cover the whole table, not only siblings.
            if (currentNum > oldNum)
            {
                Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_27") + "=" + MapColumn("P2080_3_27") + "+1 WHERE " + MapColumn("P2080_3_27") + ">=" + oldNum + " AND " + MapColumn("P2080_3_27") + " < " + currentNum + "";
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_27") + "=" + oldNum + " WHERE " + MapColumn("P2080_3_24") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = from;
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_27") + "=" + MapColumn("P2080_3_27") + "-1 WHERE " + MapColumn("P2080_3_27") + "<=" + oldNum + " AND " + MapColumn("P2080_3_27") + " > " + currentNum + "";
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2080_3") + " SET " + MapColumn("P2080_3_27") + "=" + oldNum + " WHERE " + MapColumn("P2080_3_24") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_3_24", MapType("P2080_3_24")).Value = from;
                Command.ExecuteNonQuery();
            }
            #endregion
        }

        /// <summary>
        /// Returns one page of rows in the current language, or all of them. When page and pageSize
        /// are both positive, TOP fetches page * pageSize rows and the first (page - 1) * pageSize
        /// are skipped here. For example, page 3 with size 10 fetches 30, skips 20 and keeps 10. A
        /// pageSize of -1 turns off both TOP and skipping.
        /// </summary>
        public DataTable List(int page, int pageSize, String condition, String sort)
        {
            DataTable content = new DataTable();
            content.Columns.Add("P2080_3_23", MapCSType("P2080_3_23"));
            content.Columns.Add("P2080_3_24", MapCSType("P2080_3_24"));
            content.Columns.Add("P2080_3_25", MapCSType("P2080_3_25"));
            content.Columns.Add("P2080_3_26", MapCSType("P2080_3_26"));
            content.Columns.Add("P2080_3_27", MapCSType("P2080_3_27"));
            content.Columns.Add("P2080_3_28", MapCSType("P2080_3_28"));
            Command.Parameters.Clear();
            StringBuilder filters = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses and joined with AND to the
                // language filter, and ParseCondition is then applied to the whole filter text.
                filters.Append(" WHERE P2080_3_29 LIKE '%|" + Lang + "|%' AND ");
                filters.Append("(" + condition + ")");
                ParseCondition(filters, "");
            }
            else
            {
                filters.Append(" WHERE " + MapColumn("P2080_3_29") + " LIKE '%|" + Lang + "|%'");
            }
            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // With no sort given, rows come in ascending P2080_3_27 order, the same numbering
                // that Add assigns and Move maintains.
                sort = " ORDER BY " + MapColumn("P2080_3_27") + " ASC";
            }
            StringBuilder sql = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + MapColumn("P2080_3_23"));
            sql.Append("," + MapColumn("P2080_3_24"));
            sql.Append("," + MapColumn("P2080_3_25"));
            sql.Append("," + MapColumn("P2080_3_26", Lang));
            sql.Append("," + MapColumn("P2080_3_27"));
            sql.Append("," + MapColumn("P2080_3_28"));
            sql.Append(" FROM " + MapTable("O2080_3"));
            sql.Append(filters + sort);
            Command.CommandText = sql.ToString();
            int index = 0, count = 0;
            // With page 0 and pageSize 10, no TOP is added and beginIndex is -10, so nothing is
            // skipped and the first 10 rows are returned. With pageSize 0, the loop stops at once,
            // and the table comes back empty.
            int beginIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (index < beginIndex)
                    {
                        index++;
                        continue;
                    }

                    if (count == pageSize)
                    {
                        break;
                    }
                }
                DataRow item = content.NewRow();
                int i = 0;
                item["P2080_3_23"] = DataReader[i++];
                item["P2080_3_24"] = DataReader[i++];
                // A DBNull parent becomes Guid.Empty, as in Get, so the parent column in the table
                // always holds a Guid.
                item["P2080_3_25"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                item["P2080_3_26"] = DataReader[i++];
                item["P2080_3_27"] = DataReader[i++];
                item["P2080_3_28"] = DataReader[i++];
                content.Rows.Add(item);
                count++;
            }
            DataReader.Close();
            return content;
        }

        /// <summary>
        /// Counts rows with the same language filter and condition handling as List, so the total
        /// matches what List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder filters = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                filters.Append(" WHERE P2080_3_29 LIKE '%|" + Lang + "|%' AND ");
                filters.Append("(" + condition + ")");
                ParseCondition(filters, "");
            }
            else
            {
                filters.Append(" WHERE " + MapColumn("P2080_3_29") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2080_3") + filters;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase 成员

        /// <summary>
        /// These explicit IDalBase members only forward to the inherited Manager, Lang and
        /// CheckRight. Setting Lang here changes which language columns, markers and filters every
        /// query above uses.
        /// </summary>
        IManager IDalBase.Manager
        {
            get
            {
                return Manager;
            }
            set
            {
                Manager = value;
            }
        }

        string IDalBase.Lang
        {
            get
            {
                return Lang;
            }
            set
            {
                Lang = value;
            }
        }

        bool IDalBase.CheckRight
        {
            get
            {
                return CheckRight;
            }
            set
            {
                CheckRight = value;
            }
        }

        #endregion
    }
}
