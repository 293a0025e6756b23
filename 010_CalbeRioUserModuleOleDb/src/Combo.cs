/*
 * Provides OleDb data access for a main table and its two child tables: Combo works on O1580_15,
 * and its nested AgentPrice and Product classes work on O1580_16 and O1580_17. Every class
 * inherits a shared Command and DataReader from OleDbBase, so each method clears the parameters,
 * builds SQL text through MapTable and MapColumn, binds values and then executes. OleDb binds "?"
 * placeholders by position, not by name, so parameters must be added in the same order as their
 * placeholders appear in the SQL. Listing uses SELECT TOP page*pageSize and skips the earlier
 * pages on the client. Combo also tracks which languages a row has been edited in, using a
 * "|lang|" marks column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.OleDb
{
    /// <summary>
    /// Keys in the dictionaries and DataTables returned here are the unmapped logical names such as
    /// "P1580_15_162", while SQL text uses the mapped column names.
    /// </summary>
    public class Combo : OleDbBase, ICombo
    {
        #region Get
        /// <summary>
        /// Looks up a row by its Guid key and returns its integer inner ID. ExecuteScalar returns
        /// null when no row matches, so 0 means "not found". The cast expects the mapped column to
        /// come back as an int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1580_15_162", MapType("P1580_15_162")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1580_15_163") + " FROM " + MapTable("O1580_15") + " WHERE " + MapColumn("P1580_15_162") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }


        /// <summary>
        /// Does the reverse of GetInnerIDFromGuid. If no row matches, it returns Guid.Empty.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1580_15_163", MapType("P1580_15_163")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_15_162") + " FROM " + MapTable("O1580_15") + " WHERE " + MapColumn("P1580_15_163") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }
        /// <summary>
        /// Reads one row into a dictionary keyed by logical column name, or returns null if nothing
        /// matches. The id may be a Guid or an inner ID.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1580_15_162"));
            sb.Append("," + MapColumn("P1580_15_163"));
            sb.Append("," + MapColumn("P1580_15_164"));
            // Lang is passed to MapColumn for P1580_15_166 and P1580_15_169 only, so these two
            // columns are read in the current language's form.
            sb.Append("," + MapColumn("P1580_15_166", Lang));
            sb.Append("," + MapColumn("P1580_15_222"));
            sb.Append("," + MapColumn("P1580_15_167"));
            sb.Append("," + MapColumn("P1580_15_168"));
            sb.Append("," + MapColumn("P1580_15_169", Lang));
            sb.Append("," + MapColumn("P1580_15_170"));
            sb.Append(" FROM " + MapTable("O1580_15"));
            // A Guid argument is matched against the Guid column. Any other type, such as an int,
            // is treated as the inner ID.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1580_15_162") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_15_162", MapType("P1580_15_162")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1580_15_163") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_15_163", MapType("P1580_15_163")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // Closing the reader before returning null keeps the shared DataReader free for the
            // next call on this object.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Reader positions follow the SELECT order above, so adding, removing or reordering a
            // column in the SELECT means updating these reads to match.
            int index = 0;
            info["P1580_15_162"] = DataReader[index++];
            info["P1580_15_163"] = DataReader[index++];
            info["P1580_15_164"] = DataReader[index++];
            info["P1580_15_166"] = DataReader[index++];
            // A database NULL here becomes Guid.Empty, so callers never receive DBNull for this
            // key. Every other value is stored as returned, which may be DBNull.Value.
            info["P1580_15_222"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
            info["P1580_15_167"] = DataReader[index++];
            info["P1580_15_168"] = DataReader[index++];
            info["P1580_15_169"] = DataReader[index++];
            info["P1580_15_170"] = DataReader[index++];
            DataReader.Close();

            return info;
        }

        #endregion
        #region Add
        /// <summary>
        /// Inserts one row from the given column/value dictionary, which the method changes by
        /// adding the edit-marks entry.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            #region EditMarks
            // The new row starts as edited in the current language only. For example, Lang "en"
            // gives "|en|". Dictionary.Add throws if the caller already supplied this key.
            item.Add("P1580_15_171", "|" + Lang + "|");
            #endregion
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills the column list, the placeholder list and Command.Parameters
            // from item, which is why the parameters are cleared first.
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO "+MapTable("O1580_15")+"(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }
        #endregion
        #region Modify
        /// <summary>
        /// Updates the row with the given inner ID, first adding the current language to its edit
        /// marks if it is missing.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            #region EditMarks
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1580_15_163", MapType("P1580_15_163")).Value = id;
            // Reads the current marks. If no row has this id, ExecuteScalar returns null and the
            // ToString call throws before any update runs.
            Command.CommandText = "SELECT " + MapColumn("P1580_15_171") + " FROM " + MapTable("O1580_15") + " WHERE " + MapColumn("P1580_15_163") + "=?";
            string marks = Command.ExecuteScalar().ToString();
            // The surrounding pipes make the check match whole language codes only. For example,
            // marks "|en|" with Lang "fr" becomes "|en|fr|", while Lang "en" leaves the marks
            // unchanged. The Add call throws if changes already holds this key.
            if (!marks.Contains("|" + Lang + "|"))
                changes.Add("P1580_15_171", marks + Lang + "|");
            #endregion
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1580_15") + " SET ");
            // The earlier SELECT's parameter is removed here so it does not get bound to the
            // UPDATE.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id parameter is added after the SET parameters because its "?" comes last, in
            // the WHERE clause appended next.
            Command.Parameters.Add("@" + "P1580_15_163", MapType("P1580_15_163")).Value = id;
            sb.Append(" WHERE " + MapColumn("P1580_15_163") + "=?");
            Command.CommandText = sb.ToString();
            Command.ExecuteNonQuery();
        }
        #endregion
        #region Delete
        /// <summary>
        /// Deletes by inner ID. It runs without error even when no row matches.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1580_15_163", MapType("P1580_15_163")).Value = id;
            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1580_15") + " WHERE " + MapColumn("P1580_15_163") + "=?");
            Command.CommandText = sb.ToString();
            Command.ExecuteNonQuery();
        }
        #endregion
        #region List
        /// <summary>
        /// Returns one page of rows, optionally filtered and sorted, as a DataTable whose columns
        /// mirror those that Get reads. When Lang is null, the two language columns are left out of
        /// the table, the SELECT and the reads.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_15_162", MapCSType("P1580_15_162"));
            dt.Columns.Add("P1580_15_163", MapCSType("P1580_15_163"));
            dt.Columns.Add("P1580_15_164", MapCSType("P1580_15_164"));
            if (Lang != null)
                dt.Columns.Add("P1580_15_166", MapCSType("P1580_15_166"));
            dt.Columns.Add("P1580_15_222", MapCSType("P1580_15_222"));
            dt.Columns.Add("P1580_15_167", MapCSType("P1580_15_167"));
            dt.Columns.Add("P1580_15_168", MapCSType("P1580_15_168"));
            if (Lang != null)
                dt.Columns.Add("P1580_15_169", MapCSType("P1580_15_169"));
            dt.Columns.Add("P1580_15_170", MapCSType("P1580_15_170"));
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            // With a condition, rows are limited to those whose edit marks contain the current
            // language, and the caller's condition is bracketed so that any OR inside it cannot
            // escape that filter. ParseCondition then rewrites the built clause.
            if (!string.IsNullOrEmpty(condition))
            {
                if (Lang != null)
                    sbCondition.Append(" WHERE " + "P1580_15_171" + " LIKE '%|" + Lang + "|%' AND ");
                else
                    sbCondition.Append(" WHERE ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition);
            }
            else if (Lang != null)
            {
                sbCondition.Append(" WHERE " + MapColumn("P1580_15_171") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
                sort = " ORDER BY " + MapColumn("P1580_15_163") + " DESC";
            StringBuilder sb = new StringBuilder("SELECT");
            // The database is asked for every row up to the end of the requested page. For
            // example, page 3 with pageSize 10 gives TOP 30, and the loop below skips the first 20
            // rows. When page or pageSize is not positive, no TOP is added.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" " + MapColumn("P1580_15_162"));
            sb.Append("," + MapColumn("P1580_15_163"));
            sb.Append("," + MapColumn("P1580_15_164"));
            if (Lang != null)
                sb.Append("," + MapColumn("P1580_15_166", Lang));
            sb.Append("," + MapColumn("P1580_15_222"));
            sb.Append("," + MapColumn("P1580_15_167"));
            sb.Append("," + MapColumn("P1580_15_168"));
            if (Lang != null)
                sb.Append("," + MapColumn("P1580_15_169", Lang));
            sb.Append("," + MapColumn("P1580_15_170"));
            sb.Append(" FROM " + MapTable("O1580_15"));
            sb.Append(sbCondition + sort);
            Command.CommandText = sb.ToString();
            int currentCount = 0;
            int currentReturn = 0;
            // With page 0 and pageSize 10, start is -10, so nothing is skipped and the first 10
            // rows are returned.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the page limit, so every row the
                // query returns is copied.
                if (pageSize != -1)
                {
                    if (currentCount < start)
                    {
                        currentCount++;
                        continue;
                    }
                    if (currentReturn == pageSize)
                        break;
                }
                DataRow dr = dt.NewRow();
                int index = 0;
                dr["P1580_15_162"] = DataReader[index++];
                dr["P1580_15_163"] = DataReader[index++];
                dr["P1580_15_164"] = DataReader[index++];
                // The index only advances for the language columns when they were selected,
                // keeping later reads aligned with the SELECT.
                if (Lang != null)
                    dr["P1580_15_166"] = DataReader[index++];
                // As in Get, a database NULL in this column is stored as Guid.Empty.
                dr["P1580_15_222"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
                dr["P1580_15_167"] = DataReader[index++];
                dr["P1580_15_168"] = DataReader[index++];
                if (Lang != null)
                    dr["P1580_15_169"] = DataReader[index++];
                dr["P1580_15_170"] = DataReader[index++];
                dt.Rows.Add(dr);
                currentReturn++;
            }
            DataReader.Close();
            return dt;
        }
        #endregion
        #region GetRecordCount
        /// <summary>
        /// Counts rows using the same WHERE logic as List, so the count matches the rows List pages
        /// through for the same condition and Lang.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                if (Lang != null)
                    sbCondition.Append(" WHERE " + "P1580_15_171" + " LIKE '%|" + Lang + "|%' AND ");
                else
                    sbCondition.Append(" WHERE ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition);
            }
            else if (Lang != null)
            {
                sbCondition.Append(" WHERE " + MapColumn("P1580_15_171") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_15") + sbCondition;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        #region Inner

        /// <summary>
        /// Data access for O1580_16, whose rows link two Guids, P1580_16_178 and P1580_16_179, each
        /// with a value column. Unlike the outer class, it uses no language columns or edit marks.
        /// </summary>
        public class AgentPrice : OleDbBase, CalbeRio.UserModule.Dal.Combo.IAgentPrice
        {
            #region Get
            /// <summary>
            /// Returns the inner ID for a Guid, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_16_176", MapType("P1580_16_176")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1580_16_177") + " FROM " + MapTable("O1580_16") + " WHERE " + MapColumn("P1580_16_176") + "=?";
                object result = Command.ExecuteScalar();
                if (result == null)
                    return 0;
                return (int)result;
            }


            /// <summary>
            /// Returns the Guid for an inner ID, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_16_177", MapType("P1580_16_177")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1580_16_176") + " FROM " + MapTable("O1580_16") + " WHERE " + MapColumn("P1580_16_177") + "=?";
                object result = Command.ExecuteScalar();
                if (result == null)
                    return Guid.Empty;
                return (Guid)result;
            }
            /// <summary>
            /// Reads one row by Guid or by inner ID, or returns null if no row matches. Values are
            /// read in SELECT order.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> info = new Dictionary<string, object>();
                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1580_16_176"));
                sb.Append("," + MapColumn("P1580_16_177"));
                sb.Append("," + MapColumn("P1580_16_178"));
                sb.Append("," + MapColumn("P1580_16_179"));
                sb.Append("," + MapColumn("P1580_16_180"));
                sb.Append(" FROM " + MapTable("O1580_16"));
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1580_16_176") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@" + "P1580_16_176", MapType("P1580_16_176")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1580_16_177") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@" + "P1580_16_177", MapType("P1580_16_177")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                int index = 0;
                info["P1580_16_176"] = DataReader[index++];
                info["P1580_16_177"] = DataReader[index++];
                info["P1580_16_178"] = DataReader[index++];
                info["P1580_16_179"] = DataReader[index++];
                info["P1580_16_180"] = DataReader[index++];
                DataReader.Close();

                return info;
            }

            #endregion
            #region Add
            /// <summary>
            /// Inserts one row from item. PrepareParameters supplies the column list, the
            /// placeholders and the bound parameters.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO "+MapTable("O1580_16")+"(" + columns + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }
            #endregion
            #region Modify
            /// <summary>
            /// Updates the row or rows matching the given pair of Guids instead of an inner ID. The
            /// SET parameters come first, then ComboID, then levelID, matching the order of the "?"
            /// placeholders in the final SQL.
            /// </summary>
            public void Modify(Guid ComboID, Guid levelID, Dictionary<string, object> changes)
            {

                Command.Parameters.Clear();
                StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1580_16") + " SET ");
                PrepareParameters(sb, changes);
                Command.Parameters.Add("@" + "P1580_16_178", MapType("P1580_16_178")).Value = ComboID;
                Command.Parameters.Add("@" + "P1580_16_179", MapType("P1580_16_179")).Value = levelID;
                sb.Append(" WHERE " + MapColumn("P1580_16_178") + "=? and " + MapColumn("P1580_16_179") + "=?");
                Command.CommandText = sb.ToString();
                Command.ExecuteNonQuery();
            }
            #endregion
            #region Delete
            /// <summary>
            /// CommandText is set before the parameters are cleared, which is harmless because
            /// nothing runs until ExecuteNonQuery.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1580_16") + " WHERE " + MapColumn("P1580_16_177") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_16_177", MapType("P1580_16_177")).Value = id;
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Deletes every row that has this pair of Guids.
            /// </summary>
            public void Delete(Guid ComboID, Guid levelID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_16_178", MapType("P1580_16_178")).Value = ComboID;
                Command.Parameters.Add("@" + "P1580_16_179", MapType("P1580_16_179")).Value = levelID;
                Command.CommandText = "DELETE FROM " + MapTable("O1580_16") + " WHERE " + MapColumn("P1580_16_178") + "=? AND " + MapColumn("P1580_16_179") + "=?";
                Command.ExecuteNonQuery();
            }
            #endregion
            #region List
            /// <summary>
            /// Pages through rows the same way as the outer List does: TOP page*pageSize, skip the
            /// first (page-1)*pageSize, and no limit when pageSize is -1. The Guid key column is
            /// not selected, so the table holds four columns.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1580_16_177", MapCSType("P1580_16_177"));
                dt.Columns.Add("P1580_16_178", MapCSType("P1580_16_178"));
                dt.Columns.Add("P1580_16_179", MapCSType("P1580_16_179"));
                dt.Columns.Add("P1580_16_180", MapCSType("P1580_16_180"));
                Command.Parameters.Clear();
                StringBuilder sbCondition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    // The condition is appended without brackets, because no other filter is
                    // combined with it here.
                    sbCondition.Append(" WHERE " + condition);
                    ParseCondition(sbCondition);
                }
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort);
                else
                    sort = " ORDER BY " + MapColumn("P1580_16_177") + " DESC";
                StringBuilder sb = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));
                sb.Append(" " + MapColumn("P1580_16_177"));
                sb.Append("," + MapColumn("P1580_16_178"));
                sb.Append("," + MapColumn("P1580_16_179"));
                sb.Append("," + MapColumn("P1580_16_180"));
                sb.Append(" FROM " + MapTable("O1580_16"));
                sb.Append(sbCondition + sort);
                Command.CommandText = sb.ToString();
                int currentCount = 0;
                int currentReturn = 0;
                int start = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (currentCount < start)
                        {
                            currentCount++;
                            continue;
                        }
                        if (currentReturn == pageSize)
                            break;
                    }
                    DataRow dr = dt.NewRow();
                    int index = 0;
                    dr["P1580_16_177"] = DataReader[index++];
                    dr["P1580_16_178"] = DataReader[index++];
                    dr["P1580_16_179"] = DataReader[index++];
                    dr["P1580_16_180"] = DataReader[index++];
                    dt.Rows.Add(dr);
                    currentReturn++;
                }
                DataReader.Close();
                return dt;
            }
            #endregion
            #region GetRecordCount
            /// <summary>
            /// Counts rows under the same condition handling as List.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                StringBuilder sbCondition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbCondition.Append(" WHERE " + condition);
                    ParseCondition(sbCondition);
                }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_16") + sbCondition;
                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion
        }

        /// <summary>
        /// Data access for O1580_17, whose rows link two Guids, P1580_17_183 and P1580_17_184. This
        /// class has no Modify; rows are only added or deleted.
        /// </summary>
        public class Product : OleDbBase, CalbeRio.UserModule.Dal.Combo.IProduct
        {
            #region Get
            /// <summary>
            /// Returns the inner ID for a Guid, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_17_181", MapType("P1580_17_181")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1580_17_182") + " FROM " + MapTable("O1580_17") + " WHERE " + MapColumn("P1580_17_181") + "=?";
                object result = Command.ExecuteScalar();
                if (result == null)
                    return 0;
                return (int)result;
            }


            /// <summary>
            /// Returns the Guid for an inner ID, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_17_182", MapType("P1580_17_182")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1580_17_181") + " FROM " + MapTable("O1580_17") + " WHERE " + MapColumn("P1580_17_182") + "=?";
                object result = Command.ExecuteScalar();
                if (result == null)
                    return Guid.Empty;
                return (Guid)result;
            }
            /// <summary>
            /// Reads one row of O1580_17 alone, by Guid or inner ID, without the joined columns
            /// that List adds. It returns null when no row matches.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> info = new Dictionary<string, object>();
                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1580_17_181"));
                sb.Append("," + MapColumn("P1580_17_182"));
                sb.Append("," + MapColumn("P1580_17_183"));
                sb.Append("," + MapColumn("P1580_17_184"));
                sb.Append("," + MapColumn("P1580_17_267"));
                sb.Append("," + MapColumn("P1580_17_196"));
                sb.Append("," + MapColumn("P1580_17_268"));
                sb.Append(" FROM " + MapTable("O1580_17"));
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1580_17_181") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@" + "P1580_17_181", MapType("P1580_17_181")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1580_17_182") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@" + "P1580_17_182", MapType("P1580_17_182")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                int index = 0;
                info["P1580_17_181"] = DataReader[index++];
                info["P1580_17_182"] = DataReader[index++];
                info["P1580_17_183"] = DataReader[index++];
                info["P1580_17_184"] = DataReader[index++];
                info["P1580_17_267"] = DataReader[index++];
                info["P1580_17_196"] = DataReader[index++];
                info["P1580_17_268"] = DataReader[index++];
                DataReader.Close();

                return info;
            }

            #endregion
            #region Add
            /// <summary>
            /// Inserts one row from item, with columns, placeholders and parameters built by
            /// PrepareParameters.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1580_17") + "("+columns+") VALUES(" + values+ ")";
                Command.ExecuteNonQuery();
            }
            #endregion
            #region Delete
            /// <summary>
            /// Deletes by inner ID, setting the SQL before binding, which is harmless since nothing
            /// runs until the execute call.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1580_17") + " WHERE " + MapColumn("P1580_17_182") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_17_182", MapType("P1580_17_182")).Value = id;
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Deletes every row that has this pair of Guids.
            /// </summary>
            public void Delete(Guid ComboID, Guid ProductID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1580_17_183", MapType("P1580_17_183")).Value = ComboID;
                Command.Parameters.Add("@" + "P1580_17_184", MapType("P1580_17_184")).Value = ProductID;
                Command.CommandText = "DELETE FROM " + MapTable("O1580_17") + " WHERE " + MapColumn("P1580_17_183") + "=? AND " + MapColumn("P1580_17_184") + "=?";
                Command.ExecuteNonQuery();
            }
            #endregion
            #region List
            /// <summary>
            /// Pages through rows and adds four columns from O1580_7, joined where its P1580_7_75
            /// equals this table's P1580_17_184. Because it is an inner join, rows with no match in
            /// O1580_7 are left out.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1580_17_182", MapCSType("P1580_17_182"));
                dt.Columns.Add("P1580_17_183", MapCSType("P1580_17_183"));
                dt.Columns.Add("P1580_17_184", MapCSType("P1580_17_184"));
                dt.Columns.Add("P1580_17_267", MapCSType("P1580_17_267"));
                dt.Columns.Add("P1580_17_196", MapCSType("P1580_17_196"));
                dt.Columns.Add("P1580_17_268", MapCSType("P1580_17_268"));
                // The last four DataTable columns use this table's logical names but are filled
                // from the joined O1580_7 columns selected below, in the same order.
                dt.Columns.Add("P1580_17_200", MapCSType("P1580_17_200"));
                dt.Columns.Add("P1580_17_201", MapCSType("P1580_17_201"));
                dt.Columns.Add("P1580_17_211", MapCSType("P1580_17_211"));
                dt.Columns.Add("P1580_17_228", MapCSType("P1580_17_228"));
                Command.Parameters.Clear();
                string tablejoin = " INNER JOIN " + MapTable("O1580_7") + " AS t ON t." + MapColumn("P1580_7_75") + "=mt." + MapColumn("P1580_17_184");
                StringBuilder sbCondition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbCondition.Append(" WHERE " + condition);
                    // The alias "mt" is passed to ParseCondition and ParseSort because both tables
                    // appear in the query, and the default sort below is qualified the same way.
                    ParseCondition(sbCondition, "mt");
                }
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else
                    sort = " ORDER BY " + "mt." + MapColumn("P1580_17_182") + " DESC";
                StringBuilder sb = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));
                sb.Append(" mt."+MapColumn("P1580_17_182"));
                sb.Append(",mt." + MapColumn("P1580_17_183"));
                sb.Append(",mt." + MapColumn("P1580_17_184"));
                sb.Append(",mt." + MapColumn("P1580_17_267"));
                sb.Append(",mt." + MapColumn("P1580_17_196"));
                sb.Append(",mt." + MapColumn("P1580_17_268"));

                sb.Append(",t." + MapColumn("P1580_7_77"));
                // Only P1580_7_85 is mapped with Lang, so it is read in the current language's
                // form.
                sb.Append(",t." + MapColumn("P1580_7_85", Lang));
                sb.Append(",t." + MapColumn("P1580_7_87"));
                sb.Append(",t." + MapColumn("P1580_7_197"));
                sb.Append(" FROM " + MapTable("O1580_17") + " AS mt");
                sb.Append(tablejoin + sbCondition + sort);
                Command.CommandText = sb.ToString();
                int currentCount = 0;
                int currentReturn = 0;
                int start = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                // The skip-and-limit logic is the same as in the outer List, so page 2 with
                // pageSize 5 gives TOP 10, skips 5 rows and returns at most 5.
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (currentCount < start)
                        {
                            currentCount++;
                            continue;
                        }
                        if (currentReturn == pageSize)
                            break;
                    }
                    DataRow dr = dt.NewRow();
                    int index = 0;
                    dr["P1580_17_182"] = DataReader[index++];
                    dr["P1580_17_183"] = DataReader[index++];
                    dr["P1580_17_184"] = DataReader[index++];
                    dr["P1580_17_267"] = DataReader[index++];
                    dr["P1580_17_196"] = DataReader[index++];
                    dr["P1580_17_268"] = DataReader[index++];
                    dr["P1580_17_200"] = DataReader[index++];
                    dr["P1580_17_201"] = DataReader[index++];
                    dr["P1580_17_211"] = DataReader[index++];
                    // The last joined value becomes Guid.Empty when it is NULL in the database.
                    dr["P1580_17_228"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
                    dt.Rows.Add(dr);
                    currentReturn++;
                }
                DataReader.Close();
                return dt;
            }
            #endregion
            #region GetRecordCount
            /// <summary>
            /// Counts rows of O1580_17 alone, without the join or the "mt" alias that List uses, so
            /// for the same condition it can count rows that List's inner join leaves out.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                StringBuilder sbCondition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbCondition.Append(" WHERE " + condition);
                    ParseCondition(sbCondition);
                }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_17") + sbCondition;
                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion
        }
        #endregion
    }
}
