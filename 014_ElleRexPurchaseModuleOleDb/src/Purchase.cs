/*
 * Reads and writes one OleDb table of purchase records whose rows carry a GUID column, an integer
 * inner-ID column and a pipe-delimited language list. Every method reuses the shared Command and
 * DataReader from the base class, clearing parameters before binding its own, so calls must not
 * overlap on one instance. Single records travel as dictionaries keyed by the unmapped column
 * names, while lists come back as a DataTable with those same names. Add and Modify stamp the
 * current Lang into the language list, and List and GetRecordCount filter on it, so a row is only
 * visible in languages it has been saved under.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace ElleRex.PurchaseModule.OleDb
{
    public partial class Purchase : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.IPurchase, CalbeRio.IDalBase
    {
        /// <summary>
        /// Looks up the integer inner ID for a GUID; the cast to int on the scalar means the
        /// inner-ID column must come back as an Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_8_77", MapType("P2175_8_77")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_8_78") + " FROM " + MapTable("O2175_8") + " WHERE " + MapColumn("P2175_8_77") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, which is reported as 0.
            if (id == null)
                return 0;
            return (int)id;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: takes an inner ID and returns the row's GUID, or
        /// Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_8_78", MapType("P2175_8_78")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_8_77") + " FROM " + MapTable("O2175_8") + " WHERE " + MapColumn("P2175_8_78") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Fetches one record by either key and returns it as a dictionary keyed by the unmapped
        /// column names, or null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The select list fixes the column order that the reads below rely on; a column added
            // or moved here must be added or moved at the same position in the read sequence, or
            // every later value lands under the wrong key.
            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT TOP 1");
            str.Append(" " + MapColumn("P2175_8_77"));
            str.Append("," + MapColumn("P2175_8_78"));
            str.Append("," + MapColumn("P2175_8_79"));
            str.Append("," + MapColumn("P2175_8_80"));
            str.Append("," + MapColumn("P2175_8_81"));
            str.Append("," + MapColumn("P2175_8_82"));
            str.Append("," + MapColumn("P2175_8_83"));
            str.Append("," + MapColumn("P2175_8_84"));
            str.Append("," + MapColumn("P2175_8_85"));
            str.Append("," + MapColumn("P2175_8_86"));
            str.Append("," + MapColumn("P2175_8_90"));
            str.Append("," + MapColumn("P2175_8_91"));
            str.Append("," + MapColumn("P2175_8_92"));
            str.Append("," + MapColumn("P2175_8_93"));
            str.Append("," + MapColumn("P2175_8_94"));
            str.Append("," + MapColumn("P2175_8_95"));
            str.Append("," + MapColumn("P2175_8_96"));
            str.Append("," + MapColumn("P2175_8_97"));
            str.Append("," + MapColumn("P2175_8_98"));
            str.Append("," + MapColumn("P2175_8_99"));
            str.Append("," + MapColumn("P2175_8_100"));
            str.Append("," + MapColumn("P2175_8_101"));
            str.Append("," + MapColumn("P2175_8_102"));
            str.Append("," + MapColumn("P2175_8_103"));
            str.Append("," + MapColumn("P2175_8_104"));
            str.Append("," + MapColumn("P2175_8_105"));
            str.Append("," + MapColumn("P2175_8_106"));
            str.Append("," + MapColumn("P2175_8_107"));
            str.Append("," + MapColumn("P2175_8_108"));
            str.Append("," + MapColumn("P2175_8_109"));
            str.Append("," + MapColumn("P2175_8_111"));
            str.Append("," + MapColumn("P2175_8_112"));
            str.Append("," + MapColumn("P2175_8_113"));
            str.Append("," + MapColumn("P2175_8_114"));
            str.Append("," + MapColumn("P2175_8_115"));
            str.Append("," + MapColumn("P2175_8_116"));
            str.Append("," + MapColumn("P2175_8_117"));
            str.Append("," + MapColumn("P2175_8_118"));
            str.Append("," + MapColumn("P2175_8_127"));
            str.Append("," + MapColumn("P2175_8_128"));
            str.Append("," + MapColumn("P2175_8_129"));
            str.Append("," + MapColumn("P2175_8_130"));
            str.Append("," + MapColumn("P2175_8_131"));
            str.Append("," + MapColumn("P2175_8_132"));
            str.Append("," + MapColumn("P2175_8_133"));
            str.Append("," + MapColumn("P2175_8_134"));
            str.Append("," + MapColumn("P2175_8_289"));
            str.Append("," + MapColumn("P2175_8_135"));
            str.Append("," + MapColumn("P2175_8_136"));
            str.Append(" FROM " + MapTable("O2175_8"));
            // A Guid argument matches on the GUID column; any other value, such as an int, is
            // bound against the inner-ID column.
            if (id is Guid)
            {
                str.Append(" WHERE " + MapColumn("P2175_8_77") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_8_77", MapType("P2175_8_77")).Value = id;
            }
            else
            {
                str.Append(" WHERE " + MapColumn("P2175_8_78") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_8_78", MapType("P2175_8_78")).Value = id;
            }
            Command.CommandText = str.ToString();

            DataReader = Command.ExecuteReader();
            // With no matching row the reader is closed before returning null, so the shared
            // DataReader is not left open for the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // Only the first row is read; TOP 1 already limits the result to one.
            DataReader.Read();
            // col advances by one per column, in the same order as the select list above.
            int col = 0;
            item["P2175_8_77"] = DataReader[col++];
            item["P2175_8_78"] = DataReader[col++];
            item["P2175_8_79"] = DataReader[col++];
            item["P2175_8_80"] = DataReader[col++];
            // Columns read this way turn a database NULL into Guid.Empty; the other columns keep
            // DBNull.Value as it is.
            item["P2175_8_81"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_82"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_83"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_84"] = DataReader[col++];
            item["P2175_8_85"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_86"] = DataReader[col++];
            item["P2175_8_90"] = DataReader[col++];
            item["P2175_8_91"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_92"] = DataReader[col++];
            item["P2175_8_93"] = DataReader[col++];
            item["P2175_8_94"] = DataReader[col++];
            item["P2175_8_95"] = DataReader[col++];
            item["P2175_8_96"] = DataReader[col++];
            item["P2175_8_97"] = DataReader[col++];
            item["P2175_8_98"] = DataReader[col++];
            item["P2175_8_99"] = DataReader[col++];
            item["P2175_8_100"] = DataReader[col++];
            item["P2175_8_101"] = DataReader[col++];
            item["P2175_8_102"] = DataReader[col++];
            item["P2175_8_103"] = DataReader[col++];
            item["P2175_8_104"] = DataReader[col++];
            item["P2175_8_105"] = DataReader[col++];
            item["P2175_8_106"] = DataReader[col++];
            item["P2175_8_107"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_108"] = DataReader[col++];
            item["P2175_8_109"] = DataReader[col++];
            item["P2175_8_111"] = DataReader[col++];
            item["P2175_8_112"] = DataReader[col++];
            item["P2175_8_113"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_114"] = DataReader[col++];
            item["P2175_8_115"] = DataReader[col++];
            item["P2175_8_116"] = DataReader[col++];
            item["P2175_8_117"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_118"] = DataReader[col++];
            item["P2175_8_127"] = DataReader[col++];
            item["P2175_8_128"] = DataReader[col++];
            item["P2175_8_129"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_130"] = DataReader[col++];
            item["P2175_8_131"] = DataReader[col++];
            item["P2175_8_132"] = DataReader[col++];
            item["P2175_8_133"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
            col++;
            item["P2175_8_134"] = DataReader[col++];
            item["P2175_8_289"] = DataReader[col++];
            item["P2175_8_135"] = DataReader[col++];
            item["P2175_8_136"] = DataReader[col++];
            // Closing here releases the shared reader so the Command can be reused by the next
            // method.
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a new record built from item; the caller's dictionary is changed in place
        /// because the language entry is added to it.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Dictionary.Add throws if the key is already present, so item must not carry the
            // language column and the same dictionary cannot be passed to Add twice. For Lang "en"
            // the stored value is "|en|".
            item.Add("P2175_8_137", "|" + Lang + "|");
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            // PrepareParameters fills the column list and value list from item; they are spliced
            // into the INSERT below.
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_8") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the record with the given inner ID and, if the current Lang is not yet in its
        /// language list, appends it as part of the same update.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_8_78", MapType("P2175_8_78")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_8_137") + " FROM " + MapTable("O2175_8") + " WHERE " + MapColumn("P2175_8_78") + "=?";
            // The row must exist: ExecuteScalar returns null when it does not, and ToString on
            // that would throw before any update runs.
            string oldLang = Command.ExecuteScalar().ToString();
            // Appends the language while keeping the pipe framing: old value "|en|" with Lang "fr"
            // becomes "|en|fr|". If changes already holds the language key, Add throws.
            if (!oldLang.Contains("|" + Lang + "|"))
                changes.Add("P2175_8_137", oldLang + Lang + "|");
            System.Text.StringBuilder str = new System.Text.StringBuilder("UPDATE " + MapTable("O2175_8") + " SET ");
            // The lookup's parameter is cleared so that only the SET parameters and the key remain
            // for the update.
            Command.Parameters.Clear();
            PrepareParameters(str, changes);
            // OleDb binds "?" markers by position, so the inner-ID parameter is added after the
            // SET parameters to match the WHERE placeholder that comes last in the text.
            Command.Parameters.Add("@P2175_8_78", MapType("P2175_8_78")).Value = id;
            str.Append(" WHERE " + MapColumn("P2175_8_78") + "=?");
            Command.CommandText = str.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by inner ID; a missing ID simply affects no rows.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_8_78", MapType("P2175_8_78")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2175_8") + " WHERE " + MapColumn("P2175_8_78") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of records in the current language as a DataTable whose columns use the
        /// unmapped names and the CLR types from MapCSType.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P2175_8_77", MapCSType("P2175_8_77"));
            dt.Columns.Add("P2175_8_78", MapCSType("P2175_8_78"));
            dt.Columns.Add("P2175_8_79", MapCSType("P2175_8_79"));
            dt.Columns.Add("P2175_8_80", MapCSType("P2175_8_80"));
            dt.Columns.Add("P2175_8_81", MapCSType("P2175_8_81"));
            dt.Columns.Add("P2175_8_82", MapCSType("P2175_8_82"));
            dt.Columns.Add("P2175_8_83", MapCSType("P2175_8_83"));
            dt.Columns.Add("P2175_8_84", MapCSType("P2175_8_84"));
            dt.Columns.Add("P2175_8_85", MapCSType("P2175_8_85"));
            dt.Columns.Add("P2175_8_86", MapCSType("P2175_8_86"));
            dt.Columns.Add("P2175_8_90", MapCSType("P2175_8_90"));
            dt.Columns.Add("P2175_8_91", MapCSType("P2175_8_91"));
            dt.Columns.Add("P2175_8_92", MapCSType("P2175_8_92"));
            dt.Columns.Add("P2175_8_93", MapCSType("P2175_8_93"));
            dt.Columns.Add("P2175_8_94", MapCSType("P2175_8_94"));
            dt.Columns.Add("P2175_8_95", MapCSType("P2175_8_95"));
            dt.Columns.Add("P2175_8_96", MapCSType("P2175_8_96"));
            dt.Columns.Add("P2175_8_97", MapCSType("P2175_8_97"));
            dt.Columns.Add("P2175_8_98", MapCSType("P2175_8_98"));
            dt.Columns.Add("P2175_8_99", MapCSType("P2175_8_99"));
            dt.Columns.Add("P2175_8_100", MapCSType("P2175_8_100"));
            dt.Columns.Add("P2175_8_101", MapCSType("P2175_8_101"));
            dt.Columns.Add("P2175_8_102", MapCSType("P2175_8_102"));
            dt.Columns.Add("P2175_8_103", MapCSType("P2175_8_103"));
            dt.Columns.Add("P2175_8_104", MapCSType("P2175_8_104"));
            dt.Columns.Add("P2175_8_105", MapCSType("P2175_8_105"));
            dt.Columns.Add("P2175_8_106", MapCSType("P2175_8_106"));
            dt.Columns.Add("P2175_8_107", MapCSType("P2175_8_107"));
            dt.Columns.Add("P2175_8_108", MapCSType("P2175_8_108"));
            dt.Columns.Add("P2175_8_109", MapCSType("P2175_8_109"));
            dt.Columns.Add("P2175_8_111", MapCSType("P2175_8_111"));
            dt.Columns.Add("P2175_8_112", MapCSType("P2175_8_112"));
            dt.Columns.Add("P2175_8_113", MapCSType("P2175_8_113"));
            dt.Columns.Add("P2175_8_114", MapCSType("P2175_8_114"));
            dt.Columns.Add("P2175_8_115", MapCSType("P2175_8_115"));
            dt.Columns.Add("P2175_8_116", MapCSType("P2175_8_116"));
            dt.Columns.Add("P2175_8_117", MapCSType("P2175_8_117"));
            dt.Columns.Add("P2175_8_118", MapCSType("P2175_8_118"));
            dt.Columns.Add("P2175_8_127", MapCSType("P2175_8_127"));
            dt.Columns.Add("P2175_8_128", MapCSType("P2175_8_128"));
            dt.Columns.Add("P2175_8_129", MapCSType("P2175_8_129"));
            dt.Columns.Add("P2175_8_130", MapCSType("P2175_8_130"));
            dt.Columns.Add("P2175_8_131", MapCSType("P2175_8_131"));
            dt.Columns.Add("P2175_8_132", MapCSType("P2175_8_132"));
            dt.Columns.Add("P2175_8_133", MapCSType("P2175_8_133"));
            dt.Columns.Add("P2175_8_134", MapCSType("P2175_8_134"));
            dt.Columns.Add("P2175_8_289", MapCSType("P2175_8_289"));
            dt.Columns.Add("P2175_8_135", MapCSType("P2175_8_135"));
            dt.Columns.Add("P2175_8_136", MapCSType("P2175_8_136"));

            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            // The language clause is always applied; a caller's condition is ANDed in parentheses
            // so an OR inside it cannot escape the language filter.
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_8_137 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                // ParseCondition is run over the whole filter text, including the language clause
                // placed in front of the caller's condition.
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_8_137") + " LIKE '%|" + Lang + "|%'");
            // Without a sort the newest inner IDs come first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P2175_8_78") + " DESC";

            System.Text.StringBuilder str = new System.Text.StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page; the earlier rows are
            // skipped in the loop below. Example: page 3, pageSize 10 gives TOP 30. With pageSize
            // -1 no TOP is added and all matching rows are read.
            if (page > 0 && pageSize > 0)
                str.Append(" TOP " + page * pageSize);
            str.Append(" " + MapColumn("P2175_8_77"));
            str.Append("," + MapColumn("P2175_8_78"));
            str.Append("," + MapColumn("P2175_8_79"));
            str.Append("," + MapColumn("P2175_8_80"));
            str.Append("," + MapColumn("P2175_8_81"));
            str.Append("," + MapColumn("P2175_8_82"));
            str.Append("," + MapColumn("P2175_8_83"));
            str.Append("," + MapColumn("P2175_8_84"));
            str.Append("," + MapColumn("P2175_8_85"));
            str.Append("," + MapColumn("P2175_8_86"));
            str.Append("," + MapColumn("P2175_8_90"));
            str.Append("," + MapColumn("P2175_8_91"));
            str.Append("," + MapColumn("P2175_8_92"));
            str.Append("," + MapColumn("P2175_8_93"));
            str.Append("," + MapColumn("P2175_8_94"));
            str.Append("," + MapColumn("P2175_8_95"));
            str.Append("," + MapColumn("P2175_8_96"));
            str.Append("," + MapColumn("P2175_8_97"));
            str.Append("," + MapColumn("P2175_8_98"));
            str.Append("," + MapColumn("P2175_8_99"));
            str.Append("," + MapColumn("P2175_8_100"));
            str.Append("," + MapColumn("P2175_8_101"));
            str.Append("," + MapColumn("P2175_8_102"));
            str.Append("," + MapColumn("P2175_8_103"));
            str.Append("," + MapColumn("P2175_8_104"));
            str.Append("," + MapColumn("P2175_8_105"));
            str.Append("," + MapColumn("P2175_8_106"));
            str.Append("," + MapColumn("P2175_8_107"));
            str.Append("," + MapColumn("P2175_8_108"));
            str.Append("," + MapColumn("P2175_8_109"));
            str.Append("," + MapColumn("P2175_8_111"));
            str.Append("," + MapColumn("P2175_8_112"));
            str.Append("," + MapColumn("P2175_8_113"));
            str.Append("," + MapColumn("P2175_8_114"));
            str.Append("," + MapColumn("P2175_8_115"));
            str.Append("," + MapColumn("P2175_8_116"));
            str.Append("," + MapColumn("P2175_8_117"));
            str.Append("," + MapColumn("P2175_8_118"));
            str.Append("," + MapColumn("P2175_8_127"));
            str.Append("," + MapColumn("P2175_8_128"));
            str.Append("," + MapColumn("P2175_8_129"));
            str.Append("," + MapColumn("P2175_8_130"));
            str.Append("," + MapColumn("P2175_8_131"));
            str.Append("," + MapColumn("P2175_8_132"));
            str.Append("," + MapColumn("P2175_8_133"));
            str.Append("," + MapColumn("P2175_8_134"));
            str.Append("," + MapColumn("P2175_8_289"));
            str.Append("," + MapColumn("P2175_8_135"));
            str.Append("," + MapColumn("P2175_8_136"));
            str.Append(" FROM " + MapTable("O2175_8"));
            str.Append(condition_str + sort);
            Command.CommandText = str.ToString();

            // start is the number of rows to skip; for page 3 and pageSize 10 it is 20, so rows 21
            // to 30 are kept. For page 0 with pageSize 10, start is -10, nothing is skipped and
            // the first 10 rows are returned.
            int i = 0, cnt = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off, and every row read is copied into the table.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    // Stops once a full page is collected instead of reading the remaining rows.
                    if (cnt == pageSize)
                        break;
                }
                DataRow row = dt.NewRow();
                int col = 0;
                // The read order must match the select list above, just as in Get.
                row["P2175_8_77"] = DataReader[col++];
                row["P2175_8_78"] = DataReader[col++];
                row["P2175_8_79"] = DataReader[col++];
                row["P2175_8_80"] = DataReader[col++];
                // Guid.Empty replaces NULL in the same columns as Get, so a single record and a
                // listed one hold the same values.
                row["P2175_8_81"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_82"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_83"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_84"] = DataReader[col++];
                row["P2175_8_85"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_86"] = DataReader[col++];
                row["P2175_8_90"] = DataReader[col++];
                row["P2175_8_91"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_92"] = DataReader[col++];
                row["P2175_8_93"] = DataReader[col++];
                row["P2175_8_94"] = DataReader[col++];
                row["P2175_8_95"] = DataReader[col++];
                row["P2175_8_96"] = DataReader[col++];
                row["P2175_8_97"] = DataReader[col++];
                row["P2175_8_98"] = DataReader[col++];
                row["P2175_8_99"] = DataReader[col++];
                row["P2175_8_100"] = DataReader[col++];
                row["P2175_8_101"] = DataReader[col++];
                row["P2175_8_102"] = DataReader[col++];
                row["P2175_8_103"] = DataReader[col++];
                row["P2175_8_104"] = DataReader[col++];
                row["P2175_8_105"] = DataReader[col++];
                row["P2175_8_106"] = DataReader[col++];
                row["P2175_8_107"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_108"] = DataReader[col++];
                row["P2175_8_109"] = DataReader[col++];
                row["P2175_8_111"] = DataReader[col++];
                row["P2175_8_112"] = DataReader[col++];
                row["P2175_8_113"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_114"] = DataReader[col++];
                row["P2175_8_115"] = DataReader[col++];
                row["P2175_8_116"] = DataReader[col++];
                row["P2175_8_117"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_118"] = DataReader[col++];
                row["P2175_8_127"] = DataReader[col++];
                row["P2175_8_128"] = DataReader[col++];
                row["P2175_8_129"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_130"] = DataReader[col++];
                row["P2175_8_131"] = DataReader[col++];
                row["P2175_8_132"] = DataReader[col++];
                row["P2175_8_133"] = DataReader[col] == DBNull.Value ? Guid.Empty : DataReader[col];
                col++;
                row["P2175_8_134"] = DataReader[col++];
                row["P2175_8_289"] = DataReader[col++];
                row["P2175_8_135"] = DataReader[col++];
                row["P2175_8_136"] = DataReader[col++];
                dt.Rows.Add(row);
                cnt++;
            }
            // The reader is closed whether the loop ends at the last row or at the break.
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// Counts records under the same language filter and condition as List, so a page count
        /// derived from it matches what List returns.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            System.Text.StringBuilder condition_str = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                condition_str.Append(" WHERE P2175_8_137 LIKE '%|" + Lang + "|%' AND ");
                condition_str.Append("(" + condition + ")");
                ParseCondition(condition_str, "");
            }
            else
                condition_str.Append(" WHERE " + MapColumn("P2175_8_137") + " LIKE '%|" + Lang + "|%'");
            // Convert.ToInt32 is used because the provider's type for COUNT(*) is not fixed to
            // Int32.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_8") + condition_str;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase members forward to the base-class properties, so setting them through
        /// the interface changes the same state the methods above read.
        /// </summary>
        CalbeRio.IManager CalbeRio.IDalBase.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        /// <summary>
        /// The Lang set here is the value Add, Modify, List and GetRecordCount use for the language
        /// list and its filter.
        /// </summary>
        string CalbeRio.IDalBase.Lang
        {
            get { return base.Lang; }
            set { base.Lang = value; }
        }

        /// <summary>
        /// Forwarded unchanged to the base class; none of the methods above read it.
        /// </summary>
        bool CalbeRio.IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
