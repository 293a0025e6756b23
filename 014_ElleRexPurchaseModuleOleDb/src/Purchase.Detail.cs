/*
 * Reads and writes the rows of one OleDb table. Each row is keyed by a Guid column (P2175_9_138)
 * and an integer inner-ID column (P2175_9_139), and carries a language tag column (P2175_9_147)
 * holding codes between pipes. Add writes the tag for the current Lang, Modify appends Lang to an
 * existing tag when missing, and List and GetRecordCount filter on that tag. Each method clears
 * the shared Command's parameters and sets new text before executing. Get and List close the
 * shared DataReader before returning.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Purchase
    {
        /// <summary>
        /// Implements the module's IDetail contract and IDalBase. The IDalBase members at the end
        /// only forward to the base class.
        /// </summary>
        public class Detail : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.Purchase.IDetail, CalbeRio.IDalBase
        {
            /// <summary>
            /// Single-column lookup from Guid to inner ID. It returns 0 when no row matches,
            /// because ExecuteScalar then yields null. The ? placeholder is positional, so the
            /// parameter name plays no part in binding.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_9_138", MapType("P2175_9_138")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_9_139") + " FROM " + MapTable("O2175_9") + " WHERE " + MapColumn("P2175_9_138") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                return (int)id;
            }

            /// <summary>
            /// Inner ID to Guid, with Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_9_139", MapType("P2175_9_139")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_9_138") + " FROM " + MapTable("O2175_9") + " WHERE " + MapColumn("P2175_9_139") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Loads one row into a dictionary keyed by unmapped column names, or returns null when
            /// there is no match.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
                str.Append(" " + MapColumn("P2175_9_138"));
                str.Append("," + MapColumn("P2175_9_139"));
                str.Append("," + MapColumn("P2175_9_140"));
                str.Append("," + MapColumn("P2175_9_141"));
                str.Append("," + MapColumn("P2175_9_142"));
                str.Append("," + MapColumn("P2175_9_143"));
                str.Append("," + MapColumn("P2175_9_144"));
                str.Append("," + MapColumn("P2175_9_145"));
                str.Append("," + MapColumn("P2175_9_146"));
                str.Append(" FROM " + MapTable("O2175_9"));
                // A Guid argument selects by the Guid column. Any other argument selects by the
                // inner-ID column.
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P2175_9_138") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_9_138", MapType("P2175_9_138")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P2175_9_139") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_9_139", MapType("P2175_9_139")).Value = id;
                }
                Command.CommandText = str.ToString();

                // Checking HasRows first lets a missing row return null. The reader is closed on
                // that path too.
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // col follows the SELECT list order. Only column 140 maps DBNull to Guid.Empty.
                // The others pass DBNull through unchanged.
                int col = 0;
                item["P2175_9_138"] = DataReader[col++];
                item["P2175_9_139"] = DataReader[col++];
                item["P2175_9_140"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                item["P2175_9_141"] = DataReader[col++];
                item["P2175_9_142"] = DataReader[col++];
                item["P2175_9_143"] = DataReader[col++];
                item["P2175_9_144"] = DataReader[col++];
                item["P2175_9_145"] = DataReader[col++];
                item["P2175_9_146"] = DataReader[col++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// Adds the language tag, for example "|en|" for Lang "en", to the caller's dictionary,
            /// then inserts the row. If item already contains P2175_9_147, Dictionary.Add throws
            /// before any SQL runs.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                item.Add("P2175_9_147", "|" + Lang + "|");
                System.Text.StringBuilder fields = new System.Text.StringBuilder();
                System.Text.StringBuilder values = new System.Text.StringBuilder();
                // PrepareParameters builds the column list, the placeholders and the bound
                // parameters together from item.
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_9") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates the given columns by inner ID. If the current Lang is not yet in the row's
            /// tag, it is appended: "|en|" becomes "|en|de|" for Lang "de".
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_9_139", MapType("P2175_9_139")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_9_147") + " FROM " + MapTable("O2175_9") + " WHERE " + MapColumn("P2175_9_139") + "=?";
                // The row must exist, since the scalar result has ToString called on it directly.
                string oldLang = Command.ExecuteScalar().ToString();
                if (!oldLang.Contains("|" + Lang + "|"))
                    changes.Add("P2175_9_147", oldLang + Lang + "|");
                System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_9") + " SET ");
                // The id parameter is added after the SET parameters so its position matches the ?
                // in the WHERE clause appended last.
                Command.Parameters.Clear();
                PrepareParameters(str, changes);
                Command.Parameters.Add("@P2175_9_139", MapType("P2175_9_139")).Value = id;
                str.Append(" WHERE " + MapColumn("P2175_9_139") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes the row with this inner ID. No matching row means nothing is deleted.
            /// </summary>
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_9_139", MapType("P2175_9_139")).Value = id;
                Command.CommandText = "DELETE FROM " + MapTable("O2175_9") + " WHERE " + MapColumn("P2175_9_139") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Builds a typed DataTable and fills it with one page of tag-filtered rows. TOP limits
            /// the fetch to the end of the page, and the loop drops the rows before it.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P2175_9_138", MapCSType("P2175_9_138"));
                dt.Columns.Add("P2175_9_139", MapCSType("P2175_9_139"));
                dt.Columns.Add("P2175_9_140", MapCSType("P2175_9_140"));
                dt.Columns.Add("P2175_9_141", MapCSType("P2175_9_141"));
                dt.Columns.Add("P2175_9_142", MapCSType("P2175_9_142"));
                dt.Columns.Add("P2175_9_143", MapCSType("P2175_9_143"));
                dt.Columns.Add("P2175_9_144", MapCSType("P2175_9_144"));
                dt.Columns.Add("P2175_9_145", MapCSType("P2175_9_145"));
                dt.Columns.Add("P2175_9_146", MapCSType("P2175_9_146"));

                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                // The caller's condition is parenthesised and joined to the language-tag filter
                // with AND, so it can narrow the result but not widen it past the tag.
                // ParseCondition then processes the built clause.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_9_147 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_9_147") + " LIKE '%|" + Lang + "|%'");
                // With no sort given, rows are ordered by inner ID descending.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_9_139") + " DESC";

                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
                // Example: page 2 with pageSize 25 gives TOP 50. A non-positive page or pageSize
                // omits TOP.
                if (page > 0 && pageSize > 0)
                    str.Append(" TOP " + page * pageSize);
                str.Append(" " + MapColumn("P2175_9_138"));
                str.Append("," + MapColumn("P2175_9_139"));
                str.Append("," + MapColumn("P2175_9_140"));
                str.Append("," + MapColumn("P2175_9_141"));
                str.Append("," + MapColumn("P2175_9_142"));
                str.Append("," + MapColumn("P2175_9_143"));
                str.Append("," + MapColumn("P2175_9_144"));
                str.Append("," + MapColumn("P2175_9_145"));
                str.Append("," + MapColumn("P2175_9_146"));
                str.Append(" FROM " + MapTable("O2175_9"));
                str.Append(condition_str + sort);
                Command.CommandText = str.ToString();

                // start is (page - 1) * pageSize. For page 2 with pageSize 25, the first 25 rows
                // are skipped and the next 25 kept. pageSize -1 disables both the skipping and the
                // limit.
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
                        // The count is checked before adding a row, so exactly pageSize rows at
                        // most end up in the table.
                        if (cnt == pageSize)
                            break;
                    }
                    DataRow row = dt.NewRow();
                    int col = 0;
                    row["P2175_9_138"] = DataReader[col++];
                    row["P2175_9_139"] = DataReader[col++];
                    // Same mapping as in Get: only column 140 turns DBNull into Guid.Empty.
                    row["P2175_9_140"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                    col++;
                    row["P2175_9_141"] = DataReader[col++];
                    row["P2175_9_142"] = DataReader[col++];
                    row["P2175_9_143"] = DataReader[col++];
                    row["P2175_9_144"] = DataReader[col++];
                    row["P2175_9_145"] = DataReader[col++];
                    row["P2175_9_146"] = DataReader[col++];
                    dt.Rows.Add(row);
                    cnt++;
                }
                DataReader.Close();

                return dt;
            }

            /// <summary>
            /// Returns the number of rows visible to List under the same language and condition
            /// filter, which gives the total used to compute page counts.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_9_147 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_9_147") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_9") + condition_str;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit IDalBase members forwarding to the base class. A Lang set here is the one
            /// all the queries above use.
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
