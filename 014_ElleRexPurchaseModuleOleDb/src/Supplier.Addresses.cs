/*
 * Reads and writes rows of the O2175_2 table through one shared OleDb Command. Table and column
 * names go through MapTable and MapColumn, and values are sent as positional ? parameters. Rows
 * are keyed two ways: by the Guid in P2175_2_13 and by the int in P2175_2_14, and the first two
 * methods translate between them. Each written row keeps a pipe-delimited language list in
 * P2175_2_20, and List and GetRecordCount return only rows whose list holds the current Lang. When
 * a row newly gets the P2175_2_19 flag, Add and Modify first clear that flag on every row sharing
 * its P2175_2_15 value.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Supplier
    {
        /// <summary>
        /// Command and DataReader are shared members, so each method clears the parameter list
        /// before building its own query. Get and List close the reader they open before returning.
        /// </summary>
        public class Addresses : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.Supplier.IAddresses, CalbeRio.IDalBase
        {
            /// <summary>
            /// Returns the P2175_2_14 value of the row whose P2175_2_13 equals guid. It returns 0
            /// when no row matches, because ExecuteScalar yields null for an empty result.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_2_13", MapType("P2175_2_13")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_2_14") + " FROM " + MapTable("O2175_2") + " WHERE " + MapColumn("P2175_2_13") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                return (int)id;
            }

            /// <summary>
            /// Does the reverse of GetInnerIDFromGuid: it looks up P2175_2_13 by P2175_2_14 and
            /// returns Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_2_14", MapType("P2175_2_14")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_2_13") + " FROM " + MapTable("O2175_2") + " WHERE " + MapColumn("P2175_2_14") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Reads one row into a dictionary keyed by the unmapped column names, or returns null
            /// when nothing matches. A Guid argument is matched against P2175_2_13 and any other
            /// value against P2175_2_14, so the int id passed by Modify always takes the second
            /// branch.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The column order here is the order in which the reader is indexed below. Adding,
                // removing or moving a column means changing both lists together.
                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
                str.Append(" " + MapColumn("P2175_2_13"));
                str.Append("," + MapColumn("P2175_2_14"));
                str.Append("," + MapColumn("P2175_2_15"));
                str.Append("," + MapColumn("P2175_2_16"));
                str.Append("," + MapColumn("P2175_2_17"));
                str.Append("," + MapColumn("P2175_2_18"));
                str.Append("," + MapColumn("P2175_2_19"));
                str.Append(" FROM " + MapTable("O2175_2"));
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P2175_2_13") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_2_13", MapType("P2175_2_13")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P2175_2_14") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_2_14", MapType("P2175_2_14")).Value = id;
                }
                Command.CommandText = str.ToString();

                // The reader lives in the shared DataReader member, so it is closed on both exits
                // before the Command can run another query.
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // col walks the result columns in SELECT order, and each col++ moves to the next
                // one.
                int col = 0;
                item["P2175_2_13"] = DataReader[col++];
                item["P2175_2_14"] = DataReader[col++];
                item["P2175_2_15"] = DataReader[col++];
                // A database null in P2175_2_16 comes back as Guid.Empty rather than DBNull, so
                // callers can cast it to Guid. The other columns pass DBNull through unchanged.
                item["P2175_2_16"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                item["P2175_2_17"] = DataReader[col++];
                item["P2175_2_18"] = DataReader[col++];
                item["P2175_2_19"] = DataReader[col++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// Inserts item as a new row. It first adds P2175_2_20 to the caller's own dictionary
            /// as '|Lang|', for example '|en|' when Lang is 'en'. Dictionary.Add throws if item
            /// already holds P2175_2_20.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                // A new row flagged in P2175_2_19 first has the flag cleared on every existing row
                // with the same P2175_2_15 value, so the inserted row becomes the flagged one for
                // that value. In this case item must contain P2175_2_15, or the indexer throws.
                if (item.ContainsKey("P2175_2_19") && Convert.ToBoolean(item["P2175_2_19"]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_2_15", MapType("P2175_2_15")).Value = item["P2175_2_15"];
                    Command.CommandText = "UPDATE " + MapTable("O2175_2") + " SET " + MapColumn("P2175_2_19") + "=false WHERE " + MapColumn("P2175_2_15") + "=?";
                    Command.ExecuteNonQuery();
                }
                // This clear drops the parameter left over from the UPDATE above, so the INSERT's
                // parameter list starts empty and lines up by position.
                Command.Parameters.Clear();
                item.Add("P2175_2_20", "|" + Lang + "|");
                System.Text.StringBuilder str1 = new System.Text.StringBuilder();
                System.Text.StringBuilder str2 = new System.Text.StringBuilder();
                // After this call, str1 and str2 become the column list and the VALUES list of the
                // INSERT, built from item including the added P2175_2_20.
                PrepareParameters(str1, str2, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_2") + "(" + str1 + ") VALUES(" + str2 + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates the row whose P2175_2_14 equals id with the columns in changes. It may add
            /// P2175_2_20 to the caller's dictionary.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Setting the flag on a row that is not yet flagged first clears it on every row
                // sharing the row's stored P2175_2_15 value. That value is read through Get, not
                // taken from any new value in changes. If the row is already flagged, nothing is
                // cleared.
                if (changes.ContainsKey("P2175_2_19") && Convert.ToBoolean(changes["P2175_2_19"]))
                {
                    Dictionary<string, object> item = Get(id);
                    if (!Convert.ToBoolean(item["P2175_2_19"]))
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P2175_2_15", MapType("P2175_2_15")).Value = item["P2175_2_15"];
                        Command.CommandText = "UPDATE " + MapTable("O2175_2") + " SET " + MapColumn("P2175_2_19") + "=false WHERE " + MapColumn("P2175_2_15") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                // Reads the row's current language list so Lang can be appended when it is absent.
                // For example, '|en|' with Lang 'fr' becomes '|en|fr|', while '|en|fr|' with Lang
                // 'fr' is not rewritten.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_2_14", MapType("P2175_2_14")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_2_20") + " FROM " + MapTable("O2175_2") + " WHERE " + MapColumn("P2175_2_14") + "=?";
                string oldLang = Command.ExecuteScalar().ToString();
                if (!oldLang.Contains("|" + Lang + "|"))
                    changes.Add("P2175_2_20", oldLang + Lang + "|");
                System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_2") + " SET ");
                Command.Parameters.Clear();
                // The id parameter is added only after PrepareParameters has handled changes,
                // matching the WHERE placeholder appended last. OleDb binds ? placeholders by
                // position, not by name.
                PrepareParameters(str, changes);
                Command.Parameters.Add("@P2175_2_14", MapType("P2175_2_14")).Value = id;
                str.Append(" WHERE " + MapColumn("P2175_2_14") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Deletes the row whose P2175_2_14 equals id. A missing row is not an error, because
            /// ExecuteNonQuery simply affects nothing.
            /// </summary>
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_2_14", MapType("P2175_2_14")).Value = id;
                System.Text.StringBuilder str = new System.Text.StringBuilder("DELETE FROM " + MapTable("O2175_2") + " WHERE " + MapColumn("P2175_2_14") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns one page of rows in the current language as a DataTable, using the same
            /// column order and Guid.Empty substitution as Get. The query fetches up to page *
            /// pageSize rows, and the loop skips the earlier pages on the client side.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                // Column types come from MapCSType, so the table's .NET types follow the same
                // mapping as the database columns.
                dt.Columns.Add("P2175_2_13", MapCSType("P2175_2_13"));
                dt.Columns.Add("P2175_2_14", MapCSType("P2175_2_14"));
                dt.Columns.Add("P2175_2_15", MapCSType("P2175_2_15"));
                dt.Columns.Add("P2175_2_16", MapCSType("P2175_2_16"));
                dt.Columns.Add("P2175_2_17", MapCSType("P2175_2_17"));
                dt.Columns.Add("P2175_2_18", MapCSType("P2175_2_18"));
                dt.Columns.Add("P2175_2_19", MapCSType("P2175_2_19"));

                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                // Every query is limited to rows whose P2175_2_20 list contains '|Lang|'. A caller
                // condition is wrapped in parentheses and ANDed after that filter, and
                // ParseCondition is then applied to the whole clause built so far.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_2_20 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_2_20") + " LIKE '%|" + Lang + "|%'");
                // Without a sort, rows come newest first by descending P2175_2_14.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_2_14") + " DESC";

                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
                // TOP is added only when page and pageSize are both positive. Page 3 with pageSize
                // 20 gives TOP 60, just enough rows to reach the end of the third page.
                if (page > 0 && pageSize > 0)
                    str.Append(" TOP " + page * pageSize);
                str.Append(" " + MapColumn("P2175_2_13"));
                str.Append("," + MapColumn("P2175_2_14"));
                str.Append("," + MapColumn("P2175_2_15"));
                str.Append("," + MapColumn("P2175_2_16"));
                str.Append("," + MapColumn("P2175_2_17"));
                str.Append("," + MapColumn("P2175_2_18"));
                str.Append("," + MapColumn("P2175_2_19"));
                str.Append(" FROM " + MapTable("O2175_2"));
                str.Append(condition_str + sort);
                Command.CommandText = str.ToString();

                // start is the count of rows to skip. Page 3 with pageSize 20 gives 40, so rows 0
                // to 39 are skipped and rows 40 to 59 are kept. With pageSize -1 there is no TOP
                // and no skipping, so every matching row is returned. Page 0 with pageSize 20
                // gives start -20, so nothing is skipped and the first 20 rows are kept.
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
                        // When TOP was applied the reader already ends after the last wanted row,
                        // so this break takes effect only when page is not positive.
                        if (cnt == pageSize)
                            break;
                    }
                    DataRow row = dt.NewRow();
                    int col = 0;
                    row["P2175_2_13"] = DataReader[col++];
                    row["P2175_2_14"] = DataReader[col++];
                    row["P2175_2_15"] = DataReader[col++];
                    row["P2175_2_16"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                    col++;
                    row["P2175_2_17"] = DataReader[col++];
                    row["P2175_2_18"] = DataReader[col++];
                    row["P2175_2_19"] = DataReader[col++];
                    dt.Rows.Add(row);
                    cnt++;
                }
                DataReader.Close();

                return dt;
            }

            /// <summary>
            /// Counts the rows List would return across all pages for the same condition, using the
            /// identical language filter. Sorting and paging do not apply.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_2_20 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_2_20") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_2") + condition_str;
                // Convert.ToInt32 accepts whichever numeric type the provider returns for
                // COUNT(*).
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// These explicit IDalBase members forward to the OleDbBase members of the same names.
            /// Setting Lang through the interface therefore changes the language used by every
            /// query above.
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
