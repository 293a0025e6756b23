/*
 * Reads and writes rows of the O2175_3 table through one shared OleDb Command, with mapped table
 * and column names and positional ? parameters. A row can be found by its Guid in P2175_3_21 or
 * its int in P2175_3_22, and the first two methods convert between the two keys. Writes record the
 * current Lang in the pipe-delimited list in P2175_3_29, and List and GetRecordCount only see rows
 * whose list holds it. When a row newly gets the P2175_3_28 flag, the flag is first cleared on the
 * other rows sharing its P2175_3_23 value. Every column value is returned exactly as the reader
 * gives it, DBNull included.
 */
using System;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Supplier
    {
        /// <summary>
        /// All methods reuse the base Command and DataReader. Each one therefore starts by clearing
        /// the parameter list, and Get and List close the reader before returning.
        /// </summary>
        public class Payment : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.Supplier.IPayment, CalbeRio.IDalBase
        {
            /// <summary>
            /// Looks up P2175_3_22 by P2175_3_21 and returns 0 when ExecuteScalar finds no row and
            /// yields null.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_3_21", MapType("P2175_3_21")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_3_22") + " FROM " + MapTable("O2175_3") + " WHERE " + MapColumn("P2175_3_21") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                return (int)id;
            }

            /// <summary>
            /// Looks up P2175_3_21 by P2175_3_22 and returns Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_3_22", MapType("P2175_3_22")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_3_21") + " FROM " + MapTable("O2175_3") + " WHERE " + MapColumn("P2175_3_22") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Returns the matching row as a dictionary keyed by the unmapped column names, or null
            /// when there is none. A Guid id is matched on P2175_3_21 and anything else on
            /// P2175_3_22.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The reader is indexed in this SELECT order further down, so both lists must
                // change together.
                StringBuilder str = new StringBuilder("SELECT TOP 1");
                str.Append(" " + MapColumn("P2175_3_21"));
                str.Append("," + MapColumn("P2175_3_22"));
                str.Append("," + MapColumn("P2175_3_23"));
                str.Append("," + MapColumn("P2175_3_24"));
                str.Append("," + MapColumn("P2175_3_25"));
                str.Append("," + MapColumn("P2175_3_26"));
                str.Append("," + MapColumn("P2175_3_27"));
                str.Append("," + MapColumn("P2175_3_28"));
                str.Append(" FROM " + MapTable("O2175_3"));
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P2175_3_21") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_3_21", MapType("P2175_3_21")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P2175_3_22") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_3_22", MapType("P2175_3_22")).Value = id;
                }
                Command.CommandText = str.ToString();

                // The shared DataReader is closed on the empty path too. The next command on the
                // same connection needs the reader closed first.
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // Unlike the other Get methods of Supplier, no column here is turned from DBNull
                // into Guid.Empty. A null column stays DBNull in the dictionary.
                int col = 0;
                item["P2175_3_21"] = DataReader[col++];
                item["P2175_3_22"] = DataReader[col++];
                item["P2175_3_23"] = DataReader[col++];
                item["P2175_3_24"] = DataReader[col++];
                item["P2175_3_25"] = DataReader[col++];
                item["P2175_3_26"] = DataReader[col++];
                item["P2175_3_27"] = DataReader[col++];
                item["P2175_3_28"] = DataReader[col++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// Inserts item as a new row after adding P2175_3_29 = '|Lang|' to the caller's
            /// dictionary. Dictionary.Add throws if that key is already present.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                // For a row inserted with P2175_3_28 true, the flag is first set to false on all
                // rows with the same P2175_3_23. This requires item to contain P2175_3_23.
                if (item.ContainsKey("P2175_3_28") && Convert.ToBoolean(item["P2175_3_28"]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_3_23", MapType("P2175_3_23")).Value = item["P2175_3_23"];
                    Command.CommandText = "UPDATE " + MapTable("O2175_3") + " SET " + MapColumn("P2175_3_28") + "=false WHERE " + MapColumn("P2175_3_23") + "=?";
                    Command.ExecuteNonQuery();
                }
                // The clear discards the UPDATE's parameter, so the INSERT's placeholders line up
                // by position with a fresh parameter list.
                Command.Parameters.Clear();
                item.Add("P2175_3_29", "|" + Lang + "|");
                StringBuilder fields = new StringBuilder();
                StringBuilder values = new StringBuilder();
                // fields and values become the column list and VALUES list of the INSERT, built
                // from item with its added language entry.
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_3") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates the row whose P2175_3_22 equals id with the entries in changes. The caller's
            /// dictionary may gain a P2175_3_29 entry.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Only a transition from unflagged to flagged clears other rows. The clearing uses
                // the P2175_3_23 value currently stored, as read by Get, so a new P2175_3_23 in
                // changes does not take part.
                if (changes.ContainsKey("P2175_3_28") && Convert.ToBoolean(changes["P2175_3_28"]))
                {
                    Dictionary<string, object> item = Get(id);
                    if (!Convert.ToBoolean(item["P2175_3_28"]))
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P2175_3_23", MapType("P2175_3_23")).Value = item["P2175_3_23"];
                        Command.CommandText = "UPDATE " + MapTable("O2175_3") + " SET " + MapColumn("P2175_3_28") + "=false WHERE " + MapColumn("P2175_3_23") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                // Fetches the row's language list and appends Lang only when '|Lang|' is missing.
                // For example, '|de|' with Lang 'en' becomes '|de|en|'; with Lang 'de' the list is
                // not written.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_3_22", MapType("P2175_3_22")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_3_29") + " FROM " + MapTable("O2175_3") + " WHERE " + MapColumn("P2175_3_22") + "=?";
                string oldLang = Command.ExecuteScalar().ToString();
                if (!oldLang.Contains("|" + Lang + "|"))
                    changes.Add("P2175_3_29", oldLang + Lang + "|");
                StringBuilder str = new StringBuilder("UPDATE " + MapTable("O2175_3") + " SET ");
                Command.Parameters.Clear();
                // The id parameter must follow whatever PrepareParameters produced from changes,
                // because the WHERE placeholder is last and OleDb binds ? placeholders by
                // position.
                PrepareParameters(str, changes);
                Command.Parameters.Add("@P2175_3_22", MapType("P2175_3_22")).Value = id;
                str.Append(" WHERE " + MapColumn("P2175_3_22") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes the row whose P2175_3_22 equals id. Nothing happens when no row matches.
            /// </summary>
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_3_22", MapType("P2175_3_22")).Value = id;
                StringBuilder str = new StringBuilder("DELETE FROM " + MapTable("O2175_3") + " WHERE " + MapColumn("P2175_3_22") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Fills a DataTable with one page of current-language rows, in the same column order
            /// as Get. It fetches the first page * pageSize rows and drops those of earlier pages
            /// while reading.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                // MapCSType supplies each column's .NET type, so values copied from the reader fit
                // the table.
                dt.Columns.Add("P2175_3_21", MapCSType("P2175_3_21"));
                dt.Columns.Add("P2175_3_22", MapCSType("P2175_3_22"));
                dt.Columns.Add("P2175_3_23", MapCSType("P2175_3_23"));
                dt.Columns.Add("P2175_3_24", MapCSType("P2175_3_24"));
                dt.Columns.Add("P2175_3_25", MapCSType("P2175_3_25"));
                dt.Columns.Add("P2175_3_26", MapCSType("P2175_3_26"));
                dt.Columns.Add("P2175_3_27", MapCSType("P2175_3_27"));
                dt.Columns.Add("P2175_3_28", MapCSType("P2175_3_28"));

                Command.Parameters.Clear();
                StringBuilder condition_str = new StringBuilder();
                // The language filter always leads the WHERE clause. A caller condition is
                // parenthesized after AND, so an OR inside it cannot escape the filter, and
                // ParseCondition then processes the whole clause.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_3_29 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_3_29") + " LIKE '%|" + Lang + "|%'");
                // The default order is descending P2175_3_22.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_3_22") + " DESC";

                StringBuilder str = new StringBuilder("SELECT");
                // With page 2 and pageSize 10 the query asks for TOP 20, the first two pages
                // together. A non-positive page or pageSize adds no TOP.
                if (page > 0 && pageSize > 0)
                    str.Append(" TOP " + page * pageSize);
                str.Append(" " + MapColumn("P2175_3_21"));
                str.Append("," + MapColumn("P2175_3_22"));
                str.Append("," + MapColumn("P2175_3_23"));
                str.Append("," + MapColumn("P2175_3_24"));
                str.Append("," + MapColumn("P2175_3_25"));
                str.Append("," + MapColumn("P2175_3_26"));
                str.Append("," + MapColumn("P2175_3_27"));
                str.Append("," + MapColumn("P2175_3_28"));
                str.Append(" FROM " + MapTable("O2175_3"));
                str.Append(condition_str + sort);
                Command.CommandText = str.ToString();

                // For page 2 and pageSize 10, start is 10: rows 0 to 9 are skipped and rows 10 to
                // 19 are kept. pageSize -1 bypasses skipping and the size limit, so all rows come
                // back. Page 0 makes start negative, so the first pageSize rows are kept.
                int i = 0, cnt = 0, start = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (i < start)
                        {
                            i++;
                            continue;
                        }
                        // This stop is only reached when no TOP limited the reader, for example
                        // when page is 0.
                        if (cnt == pageSize)
                            break;
                    }
                    DataRow row = dt.NewRow();
                    int col = 0;
                    row["P2175_3_21"] = DataReader[col++];
                    row["P2175_3_22"] = DataReader[col++];
                    row["P2175_3_23"] = DataReader[col++];
                    row["P2175_3_24"] = DataReader[col++];
                    row["P2175_3_25"] = DataReader[col++];
                    row["P2175_3_26"] = DataReader[col++];
                    row["P2175_3_27"] = DataReader[col++];
                    row["P2175_3_28"] = DataReader[col++];
                    dt.Rows.Add(row);
                    cnt++;
                }
                DataReader.Close();

                return dt;
            }

            /// <summary>
            /// Returns the total number of rows List can page through for condition, under the same
            /// language filter.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                StringBuilder condition_str = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_3_29 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_3_29") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_3") + condition_str;
                // COUNT(*) may come back as any numeric type, and Convert.ToInt32 normalizes it.
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// The explicit IDalBase properties pass through to OleDbBase, so Manager, Lang and
            /// CheckRight set through the interface are the ones these queries read.
            /// </summary>
            CalbeRio.IManager CalbeRio.IDalBase.Manager
            {
                get { return base.Manager; }
                set { base.Manager = value; }
            }

            string CalbeRio.IDalBase.Lang
            {
                get { return base.Lang; }
                set { base.Lang = value; }
            }

            bool CalbeRio.IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }
    }
}
