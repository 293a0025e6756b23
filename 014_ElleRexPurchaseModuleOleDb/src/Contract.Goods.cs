/*
 * Reads and writes rows of the O2175_5 table through the Command and DataReader inherited from
 * CalbeRio.OleDbBase, turning logical keys such as P2175_5_42 into real names with MapColumn and
 * MapTable. Each method clears the command's parameters, binds values to positional ?
 * placeholders, sets CommandText and executes, so calls on one instance must not overlap. A row is
 * addressed either by its Guid key P2175_5_41 or by its integer inner key P2175_5_42, and the
 * first two methods translate between them. Add and Modify keep a bar-delimited language list in
 * P2175_5_51, and List and GetRecordCount only see rows whose list holds the current Lang.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Contract
    {
        /// <summary>
        /// Implements IGoods and IDalBase on top of OleDbBase; the IDalBase members at the end
        /// forward to the base state that the Lang-dependent methods below read.
        /// </summary>
        public class Goods : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.Contract.IGoods, CalbeRio.IDalBase
        {
            public int GetInnerIDFromGuid(Guid guid)
            {
                // OleDb binds parameters by position, not by name, so this one parameter fills the
                // single ? in the WHERE clause; clearing first drops values left on the shared
                // Command by an earlier call.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_5_41", MapType("P2175_5_41")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_5_42") + " FROM " + MapTable("O2175_5") + " WHERE " + MapColumn("P2175_5_41") + "=?";
                object id = Command.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, so an unknown Guid maps to 0; a
                // found value is unboxed, which needs it to come back as an Int32.
                if (id == null)
                    return 0;
                return (int)id;
            }

            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_5_42", MapType("P2175_5_42")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_5_41") + " FROM " + MapTable("O2175_5") + " WHERE " + MapColumn("P2175_5_42") + "=?";
                object guid = Command.ExecuteScalar();
                // A missing row yields Guid.Empty rather than an exception.
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }

            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
                str.Append(" " + MapColumn("P2175_5_41"));
                str.Append("," + MapColumn("P2175_5_42"));
                str.Append("," + MapColumn("P2175_5_43"));
                str.Append("," + MapColumn("P2175_5_44"));
                str.Append("," + MapColumn("P2175_5_45"));
                str.Append("," + MapColumn("P2175_5_46"));
                str.Append("," + MapColumn("P2175_5_47"));
                str.Append("," + MapColumn("P2175_5_48"));
                str.Append("," + MapColumn("P2175_5_49"));
                str.Append("," + MapColumn("P2175_5_50"));
                str.Append(" FROM " + MapTable("O2175_5"));
                // The runtime type of id picks the key column: a Guid is matched against
                // P2175_5_41, anything else, such as an int 42, against P2175_5_42.
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P2175_5_41") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_5_41", MapType("P2175_5_41")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P2175_5_42") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_5_42", MapType("P2175_5_42")).Value = id;
                }
                Command.CommandText = str.ToString();

                DataReader = Command.ExecuteReader();
                // No match returns null rather than an empty dictionary, and the reader is closed
                // first so the shared DataReader can be opened again by the next call.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // col walks the reader in the order the SELECT list was built, so adding or moving
                // a column means changing both lists together.
                int col = 0;
                item["P2175_5_41"] = DataReader[col++];
                item["P2175_5_42"] = DataReader[col++];
                // A database null in P2175_5_43 becomes Guid.Empty; every other column keeps
                // DBNull.Value as read.
                item["P2175_5_43"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                item["P2175_5_44"] = DataReader[col++];
                item["P2175_5_45"] = DataReader[col++];
                item["P2175_5_46"] = DataReader[col++];
                item["P2175_5_47"] = DataReader[col++];
                item["P2175_5_48"] = DataReader[col++];
                item["P2175_5_49"] = DataReader[col++];
                item["P2175_5_50"] = DataReader[col++];
                DataReader.Close();
                return item;
            }

            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // Tags the new row with the current language, e.g. |en| when Lang is en. This
                // changes the caller's dictionary, and Dictionary.Add throws if the key is already
                // there, so an item must not be passed to Add twice.
                item.Add("P2175_5_51", "|" + Lang + "|");
                System.Text.StringBuilder fields = new System.Text.StringBuilder();
                System.Text.StringBuilder values = new System.Text.StringBuilder();
                // The two builders come back holding the column list and the value list that are
                // pasted into the INSERT below.
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_5") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_5_42", MapType("P2175_5_42")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_5_51") + " FROM " + MapTable("O2175_5") + " WHERE " + MapColumn("P2175_5_42") + "=?";
                // The row's current language list is read before the update; the row must exist,
                // since no match makes ExecuteScalar return null and ToString then throws.
                string oldLang = Command.ExecuteScalar().ToString();
                // Appends the current language only when it is absent, e.g. |en| with Lang fr
                // becomes |en|fr|, so repeated edits in one language do not grow the list.
                if (!oldLang.Contains("|" + Lang + "|"))
                    changes.Add("P2175_5_51", oldLang + Lang + "|");
                System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_5") + " SET ");
                Command.Parameters.Clear();
                // Any parameters added here for the SET clause come before the id parameter,
                // because OleDb fills ? placeholders in order and the WHERE ? is the last one.
                PrepareParameters(str, changes);
                Command.Parameters.Add("@P2175_5_42", MapType("P2175_5_42")).Value = id;
                str.Append(" WHERE " + MapColumn("P2175_5_42") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            public void Delete(int id)
            {
                Command.Parameters.Clear();
                // Deletes by inner integer key only; a key with no row affects nothing and raises
                // no error.
                Command.Parameters.Add("@P2175_5_42", MapType("P2175_5_42")).Value = id;
                Command.CommandText = "DELETE FROM " + MapTable("O2175_5") + " WHERE " + MapColumn("P2175_5_42") + "=?";
                Command.ExecuteNonQuery();
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Result columns are named by logical key and typed by MapCSType, so callers read
                // rows by key, not by real column name.
                DataTable dt = new DataTable();
                dt.Columns.Add("P2175_5_41", MapCSType("P2175_5_41"));
                dt.Columns.Add("P2175_5_42", MapCSType("P2175_5_42"));
                dt.Columns.Add("P2175_5_43", MapCSType("P2175_5_43"));
                dt.Columns.Add("P2175_5_44", MapCSType("P2175_5_44"));
                dt.Columns.Add("P2175_5_45", MapCSType("P2175_5_45"));
                dt.Columns.Add("P2175_5_46", MapCSType("P2175_5_46"));
                dt.Columns.Add("P2175_5_47", MapCSType("P2175_5_47"));
                dt.Columns.Add("P2175_5_48", MapCSType("P2175_5_48"));
                dt.Columns.Add("P2175_5_49", MapCSType("P2175_5_49"));
                dt.Columns.Add("P2175_5_50", MapCSType("P2175_5_50"));

                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                // Every listing is limited to rows tagged with the current Lang; a caller's
                // condition is ANDed in parentheses and the whole clause is then handed to
                // ParseCondition.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_5_51 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_5_51") + " LIKE '%|" + Lang + "|%'");
                // Without a sort, rows come newest inner key first.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_5_42") + " DESC";

                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
                // Paging happens in the loop: the query fetches the first page*pageSize rows and
                // the loop keeps only the last page of them. For page 3 and pageSize 10 it asks
                // for TOP 30, skips 20 and keeps 10.
                if (page > 0 && pageSize > 0)
                    str.Append(" TOP " + page * pageSize);
                str.Append(" " + MapColumn("P2175_5_41"));
                str.Append("," + MapColumn("P2175_5_42"));
                str.Append("," + MapColumn("P2175_5_43"));
                str.Append("," + MapColumn("P2175_5_44"));
                str.Append("," + MapColumn("P2175_5_45"));
                str.Append("," + MapColumn("P2175_5_46"));
                str.Append("," + MapColumn("P2175_5_47"));
                str.Append("," + MapColumn("P2175_5_48"));
                str.Append("," + MapColumn("P2175_5_49"));
                str.Append("," + MapColumn("P2175_5_50"));
                str.Append(" FROM " + MapTable("O2175_5"));
                str.Append(condition_str + sort);
                Command.CommandText = str.ToString();

                // With pageSize -1 no TOP is added and the skip and stop checks are bypassed, so
                // all matching rows come back. With pageSize 0 the first row meets cnt == pageSize
                // and the table stays empty; a page of 0 or less gives a negative start and so the
                // first pageSize rows.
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
                        if (cnt == pageSize)
                            break;
                    }
                    DataRow row = dt.NewRow();
                    int col = 0;
                    row["P2175_5_41"] = DataReader[col++];
                    row["P2175_5_42"] = DataReader[col++];
                    // Same DBNull-to-Guid.Empty rule as Get, so a row from List and one from Get
                    // agree on P2175_5_43.
                    row["P2175_5_43"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                    col++;
                    row["P2175_5_44"] = DataReader[col++];
                    row["P2175_5_45"] = DataReader[col++];
                    row["P2175_5_46"] = DataReader[col++];
                    row["P2175_5_47"] = DataReader[col++];
                    row["P2175_5_48"] = DataReader[col++];
                    row["P2175_5_49"] = DataReader[col++];
                    row["P2175_5_50"] = DataReader[col++];
                    dt.Rows.Add(row);
                    cnt++;
                }
                DataReader.Close();

                return dt;
            }

            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                // Uses the same language filter as List, so the count matches the rows List can
                // page through.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_5_51 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_5_51") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_5") + condition_str;
                // Convert.ToInt32 accepts whichever numeric type the provider returns for
                // COUNT(*), where a direct unbox would need exactly Int32.
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit IDalBase members forward to the base class, so setting Lang through the
            /// interface changes the value Add, Modify, List and GetRecordCount use.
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
