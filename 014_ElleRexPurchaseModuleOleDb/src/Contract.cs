/*
 * Gives data access to the O2175_4 table over OleDb, using the Command and DataReader of
 * CalbeRio.OleDbBase with logical keys resolved by MapColumn, MapTable, MapType and MapCSType.
 * Each call rebuilds the shared command from scratch: clear the parameters, add them in the order
 * of the ? placeholders, set the SQL and execute. Rows are identified by the Guid key P2175_4_30
 * or the integer inner key P2175_4_31, and Get accepts either. The column P2175_4_40 holds a
 * bar-delimited list of languages the row was saved under; writes keep it up to date and reads
 * filter on the current Lang, so a row stays hidden in languages it was never saved in.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Contract : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.IContract, CalbeRio.IDalBase
    {
        /// <summary>
        /// Maps a Guid key to the integer inner key, binding the single positional parameter after
        /// clearing any left on the shared Command.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_4_30", MapType("P2175_4_30")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_4_31") + " FROM " + MapTable("O2175_4") + " WHERE " + MapColumn("P2175_4_30") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar yields null when nothing matches, so an unknown Guid returns 0; a
            // found value is unboxed and must be an Int32.
            if (id == null)
                return 0;
            return (int)id;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_4_31", MapType("P2175_4_31")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_4_30") + " FROM " + MapTable("O2175_4") + " WHERE " + MapColumn("P2175_4_31") + "=?";
            object guid = Command.ExecuteScalar();
            // No match returns Guid.Empty instead of throwing.
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 limits the read to one row even if a key value were repeated.
            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
            str.Append(" " + MapColumn("P2175_4_30"));
            str.Append("," + MapColumn("P2175_4_31"));
            str.Append("," + MapColumn("P2175_4_288"));
            str.Append("," + MapColumn("P2175_4_32"));
            str.Append("," + MapColumn("P2175_4_33"));
            str.Append("," + MapColumn("P2175_4_34"));
            str.Append("," + MapColumn("P2175_4_35"));
            str.Append("," + MapColumn("P2175_4_36"));
            str.Append("," + MapColumn("P2175_4_37"));
            str.Append("," + MapColumn("P2175_4_38"));
            str.Append("," + MapColumn("P2175_4_39"));
            str.Append("," + MapColumn("P2175_4_269"));
            str.Append("," + MapColumn("P2175_4_271"));
            str.Append("," + MapColumn("P2175_4_273"));
            str.Append("," + MapColumn("P2175_4_270"));
            str.Append("," + MapColumn("P2175_4_272"));
            str.Append("," + MapColumn("P2175_4_274"));
            str.Append(" FROM " + MapTable("O2175_4"));
            // A Guid id searches P2175_4_30; any other type, such as an int, searches P2175_4_31,
            // with the parameter type taken from MapType for that key.
            if (id is Guid)
            {
                str.Append(" WHERE " + MapColumn("P2175_4_30") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_4_30", MapType("P2175_4_30")).Value = id;
            }
            else
            {
                str.Append(" WHERE " + MapColumn("P2175_4_31") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_4_31", MapType("P2175_4_31")).Value = id;
            }
            Command.CommandText = str.ToString();

            DataReader = Command.ExecuteReader();
            // An empty result closes the shared reader and returns null, so callers must check for
            // null rather than for an empty dictionary.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // The reader is read by position, so the order here must match the SELECT list
            // exactly; note P2175_4_288 sits third, between the inner key and P2175_4_32.
            int col = 0;
            item["P2175_4_30"] = DataReader[col++];
            item["P2175_4_31"] = DataReader[col++];
            item["P2175_4_288"] = DataReader[col++];
            item["P2175_4_32"] = DataReader[col++];
            // Database nulls in P2175_4_33, P2175_4_271 and P2175_4_272 become Guid.Empty; every
            // other column keeps DBNull.Value, so callers test those for DBNull instead.
            item["P2175_4_33"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_4_34"] = DataReader[col++];
            item["P2175_4_35"] = DataReader[col++];
            item["P2175_4_36"] = DataReader[col++];
            item["P2175_4_37"] = DataReader[col++];
            item["P2175_4_38"] = DataReader[col++];
            item["P2175_4_39"] = DataReader[col++];
            item["P2175_4_269"] = DataReader[col++];
            item["P2175_4_271"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_4_273"] = DataReader[col++];
            item["P2175_4_270"] = DataReader[col++];
            item["P2175_4_272"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_4_274"] = DataReader[col++];
            DataReader.Close();
            return item;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The new row starts with only the current language in its list, e.g. |de| for Lang
            // de; adding the key to the caller's dictionary throws if it is already present.
            item.Add("P2175_4_40", "|" + Lang + "|");
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            // The builders come back holding the INSERT's column list and VALUES list.
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_4") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_4_31", MapType("P2175_4_31")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_4_40") + " FROM " + MapTable("O2175_4") + " WHERE " + MapColumn("P2175_4_31") + "=?";
            // Reads the stored language list first; the row must exist, because no match gives a
            // null scalar and the ToString call throws.
            string oldLang = Command.ExecuteScalar().ToString();
            // Only a language not yet listed is appended: |de| with Lang en becomes |de|en|. The
            // key is added to the caller's changes dictionary, so it must not already hold
            // P2175_4_40.
            if (!oldLang.Contains("|" + Lang + "|"))
                changes.Add("P2175_4_40", oldLang + Lang + "|");
            System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_4") + " SET ");
            Command.Parameters.Clear();
            // Parameters for the SET list are bound before the id because OleDb fills placeholders
            // by position and the WHERE ? follows the SET clause.
            PrepareParameters(str, changes);
            Command.Parameters.Add("@P2175_4_31", MapType("P2175_4_31")).Value = id;
            str.Append(" WHERE " + MapColumn("P2175_4_31") + "=?");
            Command.CommandText = str.ToString();
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.Parameters.Clear();
            // Deletion is by inner key only; an id with no row affects nothing.
            Command.Parameters.Add("@P2175_4_31", MapType("P2175_4_31")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2175_4") + " WHERE " + MapColumn("P2175_4_31") + "=?";
            Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Result columns use the logical keys and the .NET types from MapCSType, in the same
            // order as the SELECT below.
            DataTable dt = new DataTable();
            dt.Columns.Add("P2175_4_30", MapCSType("P2175_4_30"));
            dt.Columns.Add("P2175_4_31", MapCSType("P2175_4_31"));
            dt.Columns.Add("P2175_4_288", MapCSType("P2175_4_288"));
            dt.Columns.Add("P2175_4_32", MapCSType("P2175_4_32"));
            dt.Columns.Add("P2175_4_33", MapCSType("P2175_4_33"));
            dt.Columns.Add("P2175_4_34", MapCSType("P2175_4_34"));
            dt.Columns.Add("P2175_4_35", MapCSType("P2175_4_35"));
            dt.Columns.Add("P2175_4_36", MapCSType("P2175_4_36"));
            dt.Columns.Add("P2175_4_37", MapCSType("P2175_4_37"));
            dt.Columns.Add("P2175_4_38", MapCSType("P2175_4_38"));
            dt.Columns.Add("P2175_4_39", MapCSType("P2175_4_39"));
            dt.Columns.Add("P2175_4_269", MapCSType("P2175_4_269"));
            dt.Columns.Add("P2175_4_271", MapCSType("P2175_4_271"));
            dt.Columns.Add("P2175_4_273", MapCSType("P2175_4_273"));
            dt.Columns.Add("P2175_4_270", MapCSType("P2175_4_270"));
            dt.Columns.Add("P2175_4_272", MapCSType("P2175_4_272"));
            dt.Columns.Add("P2175_4_274", MapCSType("P2175_4_274"));

            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            // Every listing is restricted to rows tagged with the current Lang; a caller's
            // condition is wrapped in parentheses, ANDed on, and the whole clause goes through
            // ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_4_40 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_4_40") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, rows come newest inner key first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P2175_4_31") + " DESC";

            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
            // Only the top page*pageSize rows are fetched and the loop discards the earlier pages,
            // e.g. page 2 with pageSize 25 fetches 50, skips 25 and keeps 25. No TOP is added when
            // either value is 0 or below.
            if (page > 0 && pageSize > 0)
                str.Append(" TOP " + page * pageSize);
            str.Append(" " + MapColumn("P2175_4_30"));
            str.Append("," + MapColumn("P2175_4_31"));
            str.Append("," + MapColumn("P2175_4_288"));
            str.Append("," + MapColumn("P2175_4_32"));
            str.Append("," + MapColumn("P2175_4_33"));
            str.Append("," + MapColumn("P2175_4_34"));
            str.Append("," + MapColumn("P2175_4_35"));
            str.Append("," + MapColumn("P2175_4_36"));
            str.Append("," + MapColumn("P2175_4_37"));
            str.Append("," + MapColumn("P2175_4_38"));
            str.Append("," + MapColumn("P2175_4_39"));
            str.Append("," + MapColumn("P2175_4_269"));
            str.Append("," + MapColumn("P2175_4_271"));
            str.Append("," + MapColumn("P2175_4_273"));
            str.Append("," + MapColumn("P2175_4_270"));
            str.Append("," + MapColumn("P2175_4_272"));
            str.Append("," + MapColumn("P2175_4_274"));
            str.Append(" FROM " + MapTable("O2175_4"));
            str.Append(condition_str + sort);
            Command.CommandText = str.ToString();

            // start counts rows to skip. pageSize -1 turns off both skipping and the stop check
            // and returns every matching row; pageSize 0 stops at the first row and gives an empty
            // table; page 0 with pageSize 10 makes start -10, so the first 10 rows are kept.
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
                // Columns are copied by reader position, so this sequence must stay in step with
                // the SELECT list and the DataTable columns above.
                row["P2175_4_30"] = DataReader[col++];
                row["P2175_4_31"] = DataReader[col++];
                row["P2175_4_288"] = DataReader[col++];
                row["P2175_4_32"] = DataReader[col++];
                // The same three Guid columns as in Get turn DBNull into Guid.Empty, so List and
                // Get agree on them.
                row["P2175_4_33"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_4_34"] = DataReader[col++];
                row["P2175_4_35"] = DataReader[col++];
                row["P2175_4_36"] = DataReader[col++];
                row["P2175_4_37"] = DataReader[col++];
                row["P2175_4_38"] = DataReader[col++];
                row["P2175_4_39"] = DataReader[col++];
                row["P2175_4_269"] = DataReader[col++];
                row["P2175_4_271"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_4_273"] = DataReader[col++];
                row["P2175_4_270"] = DataReader[col++];
                row["P2175_4_272"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_4_274"] = DataReader[col++];
                dt.Rows.Add(row);
                cnt++;
            }
            // The shared reader is closed before returning so the next call on this instance can
            // open one.
            DataReader.Close();

            return dt;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            // Same language filter as List, so the count covers exactly the rows List can page
            // through.
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_4_40 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_4_40") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_4") + condition_str;
            // Convert.ToInt32 copes with whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// These explicit IDalBase members forward to the base class, so a Lang set through the
        /// interface is the one used by the filters and language tags above.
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
