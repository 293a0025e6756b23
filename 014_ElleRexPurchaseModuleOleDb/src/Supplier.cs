/*
 * Reads and writes rows of the O2175_1 table through one shared OleDb Command, with mapped table
 * and column names and positional ? parameters. A row is identified by its Guid in P2175_1_2 or
 * its int in P2175_1_3, and GetInnerIDFromGuid and GetGuidFromInnerID convert between them. Add
 * and Modify record the current Lang in the pipe-delimited list in P2175_1_12, and List and
 * GetRecordCount return only rows whose list contains it. Get and List read the same columns in
 * the same order and turn nulls in P2175_1_278, P2175_1_291, P2175_1_263 and P2175_1_264 into
 * Guid.Empty. The nested Addresses and Payment classes follow the same pattern for their own
 * tables.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Supplier : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.ISupplier, CalbeRio.IDalBase
    {
        /// <summary>
        /// Returns the P2175_1_3 value for the row with P2175_1_2 equal to guid. It returns 0 when
        /// there is none, because ExecuteScalar yields null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_1_2", MapType("P2175_1_2")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_1_3") + " FROM " + MapTable("O2175_1") + " WHERE " + MapColumn("P2175_1_2") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null)
                return 0;
            return (int)id;
        }

        /// <summary>
        /// Returns the P2175_1_2 value for the row with P2175_1_3 equal to id, or Guid.Empty when
        /// no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_1_3", MapType("P2175_1_3")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_1_2") + " FROM " + MapTable("O2175_1") + " WHERE " + MapColumn("P2175_1_3") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Loads one row into a dictionary keyed by the unmapped column names, or returns null when
        /// nothing matches. Passing a Guid matches on P2175_1_2, and any other value, such as an
        /// int, matches on P2175_1_3.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The columns are not in numeric order (P2175_1_266, then 265, then 264), and the
            // reader below is indexed in exactly this order. Any change here must be mirrored in
            // the reads below and in List.
            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
            str.Append(" " + MapColumn("P2175_1_2"));
            str.Append("," + MapColumn("P2175_1_3"));
            str.Append("," + MapColumn("P2175_1_4"));
            str.Append("," + MapColumn("P2175_1_278"));
            str.Append("," + MapColumn("P2175_1_279"));
            str.Append("," + MapColumn("P2175_1_6"));
            str.Append("," + MapColumn("P2175_1_280"));
            str.Append("," + MapColumn("P2175_1_281"));
            str.Append("," + MapColumn("P2175_1_282"));
            str.Append("," + MapColumn("P2175_1_283"));
            str.Append("," + MapColumn("P2175_1_284"));
            str.Append("," + MapColumn("P2175_1_285"));
            str.Append("," + MapColumn("P2175_1_9"));
            str.Append("," + MapColumn("P2175_1_290"));
            str.Append("," + MapColumn("P2175_1_291"));
            str.Append("," + MapColumn("P2175_1_262"));
            str.Append("," + MapColumn("P2175_1_263"));
            str.Append("," + MapColumn("P2175_1_266"));
            str.Append("," + MapColumn("P2175_1_265"));
            str.Append("," + MapColumn("P2175_1_264"));
            str.Append("," + MapColumn("P2175_1_267"));
            str.Append("," + MapColumn("P2175_1_268"));
            str.Append(" FROM " + MapTable("O2175_1"));
            if (id is Guid)
            {
                str.Append(" WHERE " + MapColumn("P2175_1_2") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_1_2", MapType("P2175_1_2")).Value = id;
            }
            else
            {
                str.Append(" WHERE " + MapColumn("P2175_1_3") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_1_3", MapType("P2175_1_3")).Value = id;
            }
            Command.CommandText = str.ToString();

            // The reader is held in the shared DataReader member. It is closed on both the empty
            // and the filled path so the Command can run again.
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // col advances one column per read. The four Guid columns use col without incrementing
            // inside the test, so each needs the separate col++ that follows it.
            int col = 0;
            item["P2175_1_2"] = DataReader[col++];
            item["P2175_1_3"] = DataReader[col++];
            item["P2175_1_4"] = DataReader[col++];
            // A null in this column comes back as Guid.Empty instead of DBNull, and the same holds
            // for P2175_1_291, P2175_1_263 and P2175_1_264. Other nullable columns still return
            // DBNull.
            item["P2175_1_278"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_1_279"] = DataReader[col++];
            item["P2175_1_6"] = DataReader[col++];
            item["P2175_1_280"] = DataReader[col++];
            item["P2175_1_281"] = DataReader[col++];
            item["P2175_1_282"] = DataReader[col++];
            item["P2175_1_283"] = DataReader[col++];
            item["P2175_1_284"] = DataReader[col++];
            item["P2175_1_285"] = DataReader[col++];
            item["P2175_1_9"] = DataReader[col++];
            item["P2175_1_290"] = DataReader[col++];
            item["P2175_1_291"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_1_262"] = DataReader[col++];
            item["P2175_1_263"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_1_266"] = DataReader[col++];
            item["P2175_1_265"] = DataReader[col++];
            item["P2175_1_264"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_1_267"] = DataReader[col++];
            item["P2175_1_268"] = DataReader[col++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item as a new row. It first adds P2175_1_12 = '|Lang|' to the caller's
        /// dictionary, for example '|en|' for Lang 'en'. Dictionary.Add throws if item already
        /// holds P2175_1_12.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2175_1_12", "|" + Lang + "|");
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            Command.Parameters.Clear();
            // fields and values become the column list and VALUES list of the INSERT, built from
            // item including its language entry.
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_1") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P2175_1_3 equals id with the entries in changes. Before that, it
        /// makes sure the current language is in the row's P2175_1_12 list.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_1_3", MapType("P2175_1_3")).Value = id;
            // The stored list is read first so Lang is appended only when '|Lang|' is missing. For
            // example, '|en|' with Lang 'fr' is written back as '|en|fr|', while '|en|fr|' is not
            // rewritten. changes.Add throws if the caller already put P2175_1_12 in changes and
            // Lang is missing.
            Command.CommandText = "SELECT " + MapColumn("P2175_1_12") + " FROM " + MapTable("O2175_1") + " WHERE " + MapColumn("P2175_1_3") + "=?";
            string oldLang = Command.ExecuteScalar().ToString();
            if (!oldLang.Contains("|" + Lang + "|"))
                changes.Add("P2175_1_12", oldLang + Lang + "|");
            System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_1") + " SET ");
            // The parameter from the language lookup is cleared so only the update's own
            // parameters remain.
            Command.Parameters.Clear();
            PrepareParameters(str, changes);
            // The id parameter is added after PrepareParameters has handled changes because the
            // WHERE placeholder comes last in the text, and OleDb binds ? placeholders by
            // position.
            Command.Parameters.Add("@P2175_1_3", MapType("P2175_1_3")).Value = id;
            str.Append(" WHERE " + MapColumn("P2175_1_3") + "=?");
            Command.CommandText = str.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row whose P2175_1_3 equals id. A missing row simply affects nothing.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_1_3", MapType("P2175_1_3")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2175_1") + " WHERE " + MapColumn("P2175_1_3") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of current-language rows as a DataTable, with the same columns, order
        /// and Guid.Empty handling as Get. The query reads up to page * pageSize rows, and the loop
        /// discards the rows of earlier pages.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            // Each column's .NET type comes from MapCSType, so the Guid.Empty substitutions and
            // the other reader values fit the table.
            dt.Columns.Add("P2175_1_2", MapCSType("P2175_1_2"));
            dt.Columns.Add("P2175_1_3", MapCSType("P2175_1_3"));
            dt.Columns.Add("P2175_1_4", MapCSType("P2175_1_4"));
            dt.Columns.Add("P2175_1_278", MapCSType("P2175_1_278"));
            dt.Columns.Add("P2175_1_279", MapCSType("P2175_1_279"));
            dt.Columns.Add("P2175_1_6", MapCSType("P2175_1_6"));
            dt.Columns.Add("P2175_1_280", MapCSType("P2175_1_280"));
            dt.Columns.Add("P2175_1_281", MapCSType("P2175_1_281"));
            dt.Columns.Add("P2175_1_282", MapCSType("P2175_1_282"));
            dt.Columns.Add("P2175_1_283", MapCSType("P2175_1_283"));
            dt.Columns.Add("P2175_1_284", MapCSType("P2175_1_284"));
            dt.Columns.Add("P2175_1_285", MapCSType("P2175_1_285"));
            dt.Columns.Add("P2175_1_9", MapCSType("P2175_1_9"));
            dt.Columns.Add("P2175_1_290", MapCSType("P2175_1_290"));
            dt.Columns.Add("P2175_1_291", MapCSType("P2175_1_291"));
            dt.Columns.Add("P2175_1_262", MapCSType("P2175_1_262"));
            dt.Columns.Add("P2175_1_263", MapCSType("P2175_1_263"));
            dt.Columns.Add("P2175_1_266", MapCSType("P2175_1_266"));
            dt.Columns.Add("P2175_1_265", MapCSType("P2175_1_265"));
            dt.Columns.Add("P2175_1_264", MapCSType("P2175_1_264"));
            dt.Columns.Add("P2175_1_267", MapCSType("P2175_1_267"));
            dt.Columns.Add("P2175_1_268", MapCSType("P2175_1_268"));

            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            // The WHERE clause always starts with the filter on P2175_1_12 containing '|Lang|'. A
            // caller condition is put in parentheses after AND so its own OR terms stay inside,
            // and ParseCondition is then applied to the whole clause.
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_1_12 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_1_12") + " LIKE '%|" + Lang + "|%'");
            // Without a sort, rows come in descending P2175_1_3 order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P2175_1_3") + " DESC";

            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
            // TOP is only added when page and pageSize are both positive. Page 4 with pageSize 25
            // gives TOP 100, which ends exactly at the last row of page 4.
            if (page > 0 && pageSize > 0)
                str.Append(" TOP " + page * pageSize);
            str.Append(" " + MapColumn("P2175_1_2"));
            str.Append("," + MapColumn("P2175_1_3"));
            str.Append("," + MapColumn("P2175_1_4"));
            str.Append("," + MapColumn("P2175_1_278"));
            str.Append("," + MapColumn("P2175_1_279"));
            str.Append("," + MapColumn("P2175_1_6"));
            str.Append("," + MapColumn("P2175_1_280"));
            str.Append("," + MapColumn("P2175_1_281"));
            str.Append("," + MapColumn("P2175_1_282"));
            str.Append("," + MapColumn("P2175_1_283"));
            str.Append("," + MapColumn("P2175_1_284"));
            str.Append("," + MapColumn("P2175_1_285"));
            str.Append("," + MapColumn("P2175_1_9"));
            str.Append("," + MapColumn("P2175_1_290"));
            str.Append("," + MapColumn("P2175_1_291"));
            str.Append("," + MapColumn("P2175_1_262"));
            str.Append("," + MapColumn("P2175_1_263"));
            str.Append("," + MapColumn("P2175_1_266"));
            str.Append("," + MapColumn("P2175_1_265"));
            str.Append("," + MapColumn("P2175_1_264"));
            str.Append("," + MapColumn("P2175_1_267"));
            str.Append("," + MapColumn("P2175_1_268"));
            str.Append(" FROM " + MapTable("O2175_1"));
            str.Append(condition_str + sort);
            Command.CommandText = str.ToString();

            // start is the number of leading rows to skip. Page 4 with pageSize 25 gives 75, so
            // rows 0 to 74 are skipped and rows 75 to 99 are added. pageSize -1 turns off skipping
            // and the size limit, so every matching row is returned. Page 0 with pageSize 25 gives
            // start -25, so the first 25 rows are returned.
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
                    // With TOP in place the reader runs out at the page's last row. This break
                    // only stops reading when no TOP was added, as with page 0.
                    if (cnt == pageSize)
                        break;
                }
                DataRow row = dt.NewRow();
                int col = 0;
                row["P2175_1_2"] = DataReader[col++];
                row["P2175_1_3"] = DataReader[col++];
                row["P2175_1_4"] = DataReader[col++];
                // Same substitution as in Get: nulls in the four Guid columns become Guid.Empty,
                // and each is followed by its own col++.
                row["P2175_1_278"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_1_279"] = DataReader[col++];
                row["P2175_1_6"] = DataReader[col++];
                row["P2175_1_280"] = DataReader[col++];
                row["P2175_1_281"] = DataReader[col++];
                row["P2175_1_282"] = DataReader[col++];
                row["P2175_1_283"] = DataReader[col++];
                row["P2175_1_284"] = DataReader[col++];
                row["P2175_1_285"] = DataReader[col++];
                row["P2175_1_9"] = DataReader[col++];
                row["P2175_1_290"] = DataReader[col++];
                row["P2175_1_291"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_1_262"] = DataReader[col++];
                row["P2175_1_263"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_1_266"] = DataReader[col++];
                row["P2175_1_265"] = DataReader[col++];
                row["P2175_1_264"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_1_267"] = DataReader[col++];
                row["P2175_1_268"] = DataReader[col++];
                dt.Rows.Add(row);
                cnt++;
            }
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// Counts every row List could page through for condition, applying the same language
        /// filter without sorting or paging.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_1_12 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_1_12") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_1") + condition_str;
            // Convert.ToInt32 handles whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// These explicit IDalBase properties pass through to the OleDbBase members. Lang set here
        /// is the language every query and language list above uses.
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
