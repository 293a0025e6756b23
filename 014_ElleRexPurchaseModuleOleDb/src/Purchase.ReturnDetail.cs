/*
 * Reads and writes the rows of one OleDb table. Each row is addressed by a Guid column
 * (P2175_10_149) or an integer inner-ID column (P2175_10_150), and is tagged with the language
 * codes it has been written under (P2175_10_154). Add writes "|Lang|", Modify appends Lang when
 * absent, and List and GetRecordCount only see rows whose tag contains Lang. Every method rebuilds
 * the shared Command's parameters and text before executing, and reader-based methods close
 * DataReader before returning.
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
        /// Implements the module's IReturnDetail contract plus IDalBase. The latter's members
        /// forward to the base class.
        /// </summary>
        public class ReturnDetail : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.Purchase.IReturnDetail, CalbeRio.IDalBase
        {
            /// <summary>
            /// Inner-ID lookup by Guid. It returns 0 when ExecuteScalar finds no row and gives
            /// null. Binding is by position of the ? placeholder.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_10_149", MapType("P2175_10_149")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_10_150") + " FROM " + MapTable("O2175_10") + " WHERE " + MapColumn("P2175_10_149") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                return (int)id;
            }

            /// <summary>
            /// Guid lookup by inner ID. It returns Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_10_150", MapType("P2175_10_150")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_10_149") + " FROM " + MapTable("O2175_10") + " WHERE " + MapColumn("P2175_10_150") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// One row as a dictionary keyed by unmapped column names, or null when no row matches.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
                str.Append(" " + MapColumn("P2175_10_149"));
                str.Append("," + MapColumn("P2175_10_150"));
                str.Append("," + MapColumn("P2175_10_151"));
                str.Append("," + MapColumn("P2175_10_152"));
                str.Append("," + MapColumn("P2175_10_153"));
                str.Append(" FROM " + MapTable("O2175_10"));
                // The type of id decides the key column: Guid selects by P2175_10_149, and
                // anything else selects by P2175_10_150.
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P2175_10_149") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_10_149", MapType("P2175_10_149")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P2175_10_150") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_10_150", MapType("P2175_10_150")).Value = id;
                }
                Command.CommandText = str.ToString();

                // An empty result closes the reader and returns null before Read is attempted.
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // col must match the SELECT order. Columns 151 and 152 turn DBNull into
                // Guid.Empty, while 153 keeps DBNull.
                int col = 0;
                item["P2175_10_149"] = DataReader[col++];
                item["P2175_10_150"] = DataReader[col++];
                item["P2175_10_151"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                item["P2175_10_152"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                item["P2175_10_153"] = DataReader[col++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// Stamps the language tag, "|en|" for Lang "en", into the caller's dictionary and
            /// inserts the row. A tag key already present in item makes Dictionary.Add throw.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                item.Add("P2175_10_154", "|" + Lang + "|");
                System.Text.StringBuilder fields = new System.Text.StringBuilder();
                System.Text.StringBuilder values = new System.Text.StringBuilder();
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_10") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates by inner ID. If the stored tag lacks the current Lang, the tag is extended,
            /// for example "|en|" with Lang "it" becomes "|en|it|".
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_10_150", MapType("P2175_10_150")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_10_154") + " FROM " + MapTable("O2175_10") + " WHERE " + MapColumn("P2175_10_150") + "=?";
                // The target row must exist, as the scalar result is used directly.
                string oldLang = Command.ExecuteScalar().ToString();
                if (!oldLang.Contains("|" + Lang + "|"))
                    changes.Add("P2175_10_154", oldLang + Lang + "|");
                System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_10") + " SET ");
                // Parameters are rebuilt so the SET values come first and the id is last, matching
                // the order of the ? placeholders in the final UPDATE text.
                Command.Parameters.Clear();
                PrepareParameters(str, changes);
                Command.Parameters.Add("@P2175_10_150", MapType("P2175_10_150")).Value = id;
                str.Append(" WHERE " + MapColumn("P2175_10_150") + "=?");
                Command.CommandText = str.ToString();
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Deletes by inner ID. When no row matches, nothing is removed.
            /// </summary>
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_10_150", MapType("P2175_10_150")).Value = id;
                Command.CommandText = "DELETE FROM " + MapTable("O2175_10") + " WHERE " + MapColumn("P2175_10_150") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns a page of tag-filtered rows in a DataTable typed by MapCSType. TOP fetches
            /// through the end of the page, and the loop skips the earlier rows.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P2175_10_149", MapCSType("P2175_10_149"));
                dt.Columns.Add("P2175_10_150", MapCSType("P2175_10_150"));
                dt.Columns.Add("P2175_10_151", MapCSType("P2175_10_151"));
                dt.Columns.Add("P2175_10_152", MapCSType("P2175_10_152"));
                dt.Columns.Add("P2175_10_153", MapCSType("P2175_10_153"));

                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                // The caller's condition goes in parentheses after the tag filter, so it can only
                // narrow the result. ParseCondition then processes the whole clause.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_10_154 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_10_154") + " LIKE '%|" + Lang + "|%'");
                // The default order is inner ID descending.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_10_150") + " DESC";

                System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
                // Example: page 4 with pageSize 5 gives TOP 20. TOP is omitted unless both values
                // are positive.
                if (page > 0 && pageSize > 0)
                    str.Append(" TOP " + page * pageSize);
                str.Append(" " + MapColumn("P2175_10_149"));
                str.Append("," + MapColumn("P2175_10_150"));
                str.Append("," + MapColumn("P2175_10_151"));
                str.Append("," + MapColumn("P2175_10_152"));
                str.Append("," + MapColumn("P2175_10_153"));
                str.Append(" FROM " + MapTable("O2175_10"));
                str.Append(condition_str + sort);
                Command.CommandText = str.ToString();

                // For page 4 with pageSize 5, start is 15, so rows 16 to 20 are returned. pageSize
                // -1 returns every row.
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
                        // Checked before adding, so no more than pageSize rows are kept.
                        if (cnt == pageSize)
                            break;
                    }
                    DataRow row = dt.NewRow();
                    int col = 0;
                    row["P2175_10_149"] = DataReader[col++];
                    row["P2175_10_150"] = DataReader[col++];
                    // Same DBNull-to-Guid.Empty handling for columns 151 and 152 as in Get.
                    row["P2175_10_151"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                    col++;
                    row["P2175_10_152"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                    col++;
                    row["P2175_10_153"] = DataReader[col++];
                    dt.Rows.Add(row);
                    cnt++;
                }
                DataReader.Close();

                return dt;
            }

            /// <summary>
            /// Counts rows under the same tag and condition filter as List, so the total matches
            /// what List can page through.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition_str.Append(" WHERE P2175_10_154 LIKE '%|" + Lang + "|%' AND ");
                    condition_str.Append("(" + condition + ")");
                    ParseCondition(condition_str, "");
                }
                else
                    condition_str.Append(" WHERE " + MapColumn("P2175_10_154") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_10") + condition_str;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit IDalBase members forwarding to the base class. The Lang set here drives
            /// every tag filter above.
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
