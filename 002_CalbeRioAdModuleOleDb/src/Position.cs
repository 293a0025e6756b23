/*
 * Reads and writes rows of table O1330_4 over OLE DB through the IPosition interface, building
 * each SQL statement as text from names returned by the inherited MapTable and MapColumn helpers
 * and passing values as ? parameters on the shared Command. A row is keyed either by a Guid in
 * P1330_4_10 or by an int in P1330_4_11, and the two lookup methods translate between these keys.
 * Language-dependent columns are picked through Lang, while P1330_4_24 holds a pipe-delimited list
 * of the languages a row has been written in. When CheckRight is set, Get, Modify, Delete, List
 * and GetRecordCount can append a filter that limits P1330_4_98 to Guids taken from the user's
 * SubInstancesOf entry. Every method clears and refills Command.Parameters itself, so each call
 * replaces the parameters and reader left by the previous one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio.AdModule.Dal;
using System.Data.OleDb;
using System.Text;

namespace CalbeRio.AdModule.OleDb
{
    /// <summary>
    /// Uses Command, DataReader, Lang, CheckRight, Manager and InstanceID from its base OleDbBase.
    /// OLE DB binds ? placeholders by position, not by parameter name, so in every method the order
    /// of Parameters.Add calls must match the order of ? in the finished SQL text.
    /// </summary>
    public class Position : OleDbBase, IPosition
    {
        #region IPosition 成员

        /// <summary>
        /// Returns P1330_4_11 of the row whose P1330_4_10 equals guid. ExecuteScalar yields null
        /// when no row matches, and that case returns 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1330_4_10", MapType("P1330_4_10")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1330_4_11") + " FROM " + MapTable("O1330_4") + " WHERE " + MapColumn("P1330_4_10") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns P1330_4_10 of the row whose P1330_4_11 equals id,
        /// or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1330_4_11", MapType("P1330_4_11")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1330_4_10") + " FROM " + MapTable("O1330_4") + " WHERE " + MapColumn("P1330_4_11") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the plain column names, without any language
        /// suffix. Returns null when no row matches the key or the rights filter.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The column order here must equal the read order further down, where values are taken
            // by position with index++. Adding a column therefore means changing both lists in
            // step.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1330_4_10"));
            sql.Append("," + MapColumn("P1330_4_11"));
            sql.Append("," + MapColumn("P1330_4_12"));
            // Columns mapped with Lang are the language-dependent ones, so the dictionary holds
            // the values for the current language only.
            sql.Append("," + MapColumn("P1330_4_13", Lang));
            sql.Append("," + MapColumn("P1330_4_14"));
            sql.Append("," + MapColumn("P1330_4_15"));
            sql.Append("," + MapColumn("P1330_4_16", Lang));
            sql.Append("," + MapColumn("P1330_4_17", Lang));
            sql.Append("," + MapColumn("P1330_4_18", Lang));
            sql.Append("," + MapColumn("P1330_4_19", Lang));
            sql.Append("," + MapColumn("P1330_4_20", Lang));
            sql.Append("," + MapColumn("P1330_4_25", Lang));
            sql.Append("," + MapColumn("P1330_4_26"));
            sql.Append("," + MapColumn("P1330_4_27", Lang));
            sql.Append("," + MapColumn("P1330_4_21", Lang));
            sql.Append("," + MapColumn("P1330_4_22"));
            sql.Append("," + MapColumn("P1330_4_23"));
            sql.Append("," + MapColumn("P1330_4_98"));
            sql.Append(" FROM " + MapTable("O1330_4"));

            // The runtime type of id picks the key column. For example, Get(someGuid) filters on
            // P1330_4_10, while Get(5) or any other non-Guid value filters on P1330_4_11.
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1330_4_10") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1330_4_10", MapType("P1330_4_10")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1330_4_11") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1330_4_11", MapType("P1330_4_11")).Value = id;
            }

            // The filter is applied only when a user is present, the user's Namespace is not the
            // system-module value, and P1810_3_452 is true on the Manager.Instances row whose
            // P1810_3_56 equals InstanceID. The [0] index throws when no such instance row exists.
            if (CheckRight)
            {
                Dictionary<string, string> super = Manager.User;
                if (super != null && super["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                {
                    sql.Append(" AND (");
                    // The entry is split on ';' and each part on '|', and only the first field of
                    // each part is used. An entry "g1|a;g2|b" gives " AND (P1330_4_98=? OR
                    // P1330_4_98=?)" with Guid parameters g1 and g2. new Guid throws
                    // FormatException for a field that is not a Guid, and that includes an empty
                    // entry.
                    string[] sis = super["SubInstancesOf" + InstanceID].Split(';');
                    for (int i = 0; i < sis.Length; i++)
                    {
                        string[] ss = sis[i].Split('|');
                        if (i > 0)
                            sql.Append(" OR ");
                        sql.Append(MapColumn("P1330_4_98") + "=?");
                        // These parameters are added after the key parameter, which matches the
                        // order of their ? marks after the WHERE key test.
                        Command.Parameters.Add("@P1330_4_98", MapType("P1330_4_98")).Value = new Guid(ss[0]);
                    }
                    sql.Append(")");
                }
            }

            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            // No matching row, or a row excluded by the rights filter: the reader is closed before
            // returning so the shared Command can run again.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int index = 0;
            item["P1330_4_10"] = DataReader[index++];
            item["P1330_4_11"] = DataReader[index++];
            item["P1330_4_12"] = DataReader[index++];
            item["P1330_4_13"] = DataReader[index++];
            item["P1330_4_14"] = DataReader[index++];
            item["P1330_4_15"] = DataReader[index++];
            item["P1330_4_16"] = DataReader[index++];
            item["P1330_4_17"] = DataReader[index++];
            item["P1330_4_18"] = DataReader[index++];
            item["P1330_4_19"] = DataReader[index++];
            item["P1330_4_20"] = DataReader[index++];
            item["P1330_4_25"] = DataReader[index++];
            item["P1330_4_26"] = DataReader[index++];
            item["P1330_4_27"] = DataReader[index++];
            item["P1330_4_21"] = DataReader[index++];
            item["P1330_4_22"] = DataReader[index++];
            item["P1330_4_23"] = DataReader[index++];
            // A DBNull in P1330_4_98 is turned into Guid.Empty, so callers always get a Guid for
            // this key.
            item["P1330_4_98"] = (DataReader[index] == DBNull.Value) ? Guid.Empty : DataReader[index];
            index++;
            // The reader must be closed here, because an OLE DB connection will not run another
            // command while a reader is open on it.
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Adds P1330_4_24 = "|" + Lang + "|" to the caller's dictionary, giving "|en|" for Lang
        /// "en", and then builds the INSERT from every entry. Dictionary.Add throws
        /// ArgumentException if the caller already supplied P1330_4_24.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1330_4_24", "|" + Lang + "|");
            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            // Fills sbColumns and sbValues, which become the column list and the VALUES list of
            // the INSERT below.
            PrepareParameters(sbColumns, sbValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1330_4") + "(" + sbColumns + ") VALUES(" + sbValues + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Reads the row's current language list first. If Lang is missing from it, Lang is
        /// appended: "|en|" with Lang "fr" becomes "|en|fr|". ExecuteScalar returns null for an
        /// unknown id, and the ToString call then throws. changes.Add also throws if the caller
        /// already included P1330_4_24.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1330_4_11", MapType("P1330_4_11")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1330_4_24") + " FROM " + MapTable("O1330_4") + " WHERE " + MapColumn("P1330_4_11") + "=?";
            string langs = Command.ExecuteScalar().ToString();
            if (!langs.Contains("|" + Lang + "|"))
                changes.Add("P1330_4_24", langs + Lang + "|");
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1330_4") + " SET ");
            // The id parameter from the lookup is cleared here. It is added again only after
            // PrepareParameters, so its ? falls after all the SET placeholders.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1330_4_11", MapType("P1330_4_11")).Value = id;
            sql.Append(" WHERE " + MapColumn("P1330_4_11") + "=?");

            // Users whose Namespace is the system-module value get no added filter. Other users
            // are limited exactly as in Get, once the instance's P1810_3_452 flag is true.
            if (CheckRight)
            {
                Dictionary<string, string> super = Manager.User;
                if (super != null)
                {
                    if (super["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(super["HasSelfLimitation"]))
                        {
                        }
                    }
                    else if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                    {
                        // Because the filter is ANDed onto the id test, a row outside the user's
                        // sub-instances is simply left unchanged. The affected-row count from
                        // ExecuteNonQuery is not checked.
                        sql.Append(" AND (");
                        string[] sis = super["SubInstancesOf" + InstanceID].Split(';');
                        for (int i = 0; i < sis.Length; i++)
                        {
                            string[] ss = sis[i].Split('|');
                            if (i > 0)
                                sql.Append(" OR ");
                            sql.Append(MapColumn("P1330_4_98") + "=?");
                            Command.Parameters.Add("@P1330_4_98", MapType("P1330_4_98")).Value = new Guid(ss[0]);
                        }
                        sql.Append(")");
                    }
                }
            }
            Command.CommandText = sql.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row with P1330_4_11 = id, applying the same rights filter as Modify. A row
        /// that does not match deletes nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1330_4_11", MapType("P1330_4_11")).Value = id;
            StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1330_4") + " WHERE " + MapColumn("P1330_4_11") + "=?");

            if (CheckRight)
            {
                Dictionary<string, string> super = Manager.User;
                if (super != null)
                {
                    if (super["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(super["HasSelfLimitation"]))
                        {
                        }
                    }
                    else if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                    {
                        sql.Append(" AND (");
                        string[] sis = super["SubInstancesOf" + InstanceID].Split(';');
                        for (int i = 0; i < sis.Length; i++)
                        {
                            string[] ss = sis[i].Split('|');
                            if (i > 0)
                                sql.Append(" OR ");
                            sql.Append(MapColumn("P1330_4_98") + "=?");
                            Command.Parameters.Add("@P1330_4_98", MapType("P1330_4_98")).Value = new Guid(ss[0]);
                        }
                        sql.Append(")");
                    }
                }
            }

            Command.CommandText = sql.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows as a DataTable. Paging happens on the client: TOP page*pageSize
        /// rows are fetched and the first (page-1)*pageSize are skipped. For page 3 and size 10,
        /// that means TOP 30, skip 20 and keep 10.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1330_4_10", MapCSType("P1330_4_10"));
            dt.Columns.Add("P1330_4_11", MapCSType("P1330_4_11"));
            dt.Columns.Add("P1330_4_12", MapCSType("P1330_4_12"));
            dt.Columns.Add("P1330_4_14", MapCSType("P1330_4_14"));
            dt.Columns.Add("P1330_4_15", MapCSType("P1330_4_15"));
            dt.Columns.Add("P1330_4_26", MapCSType("P1330_4_26"));
            dt.Columns.Add("P1330_4_22", MapCSType("P1330_4_22"));
            dt.Columns.Add("P1330_4_98", MapCSType("P1330_4_98"));
            // Lang "" adds one suffixed set of language columns for each row of Manager.Languages,
            // with the suffix taken from P1810_4_65. A non-empty Lang adds one unsuffixed set. A
            // null Lang adds no language columns at all.
            if (Lang == string.Empty)
            {
                foreach (DataRow dr in Manager.Languages.Rows)
                {
                    dt.Columns.Add("P1330_4_13" + dr["P1810_4_65"], MapCSType("P1330_4_13"));
                    dt.Columns.Add("P1330_4_25" + dr["P1810_4_65"], MapCSType("P1330_4_25"));
                    dt.Columns.Add("P1330_4_27" + dr["P1810_4_65"], MapCSType("P1330_4_27"));
                    dt.Columns.Add("P1330_4_16" + dr["P1810_4_65"], MapCSType("P1330_4_16"));
                    dt.Columns.Add("P1330_4_17" + dr["P1810_4_65"], MapCSType("P1330_4_17"));
                    dt.Columns.Add("P1330_4_18" + dr["P1810_4_65"], MapCSType("P1330_4_18"));
                    dt.Columns.Add("P1330_4_19" + dr["P1810_4_65"], MapCSType("P1330_4_19"));
                    dt.Columns.Add("P1330_4_20" + dr["P1810_4_65"], MapCSType("P1330_4_20"));
                    dt.Columns.Add("P1330_4_21" + dr["P1810_4_65"], MapCSType("P1330_4_21"));
                }
            }
            else if (Lang != null)
            {
                dt.Columns.Add("P1330_4_13", MapCSType("P1330_4_13"));
                dt.Columns.Add("P1330_4_25", MapCSType("P1330_4_25"));
                dt.Columns.Add("P1330_4_27", MapCSType("P1330_4_27"));
                dt.Columns.Add("P1330_4_16", MapCSType("P1330_4_16"));
                dt.Columns.Add("P1330_4_17", MapCSType("P1330_4_17"));
                dt.Columns.Add("P1330_4_18", MapCSType("P1330_4_18"));
                dt.Columns.Add("P1330_4_19", MapCSType("P1330_4_19"));
                dt.Columns.Add("P1330_4_20", MapCSType("P1330_4_20"));
                dt.Columns.Add("P1330_4_21", MapCSType("P1330_4_21"));
            }
            Command.Parameters.Clear();
            StringBuilder sql = new StringBuilder();
            // The caller's condition is wrapped in parentheses, put after the language filter, and
            // then handed with the builder to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                sql.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang))
                {
                    // Single quotes in Lang are doubled because the value is embedded in a string
                    // literal. For Lang "en", '%|en|%' matches a stored list such as "|de|en|".
                    sql.Append("P1330_4_24 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                }
                sql.Append("(" + condition + ")");
                ParseCondition(sql, "");
            }
            else if (!string.IsNullOrEmpty(Lang))
            {
                sql.Append(" WHERE " + MapColumn("P1330_4_24") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");
            }
            if (CheckRight)
            {
                Dictionary<string, string> super = Manager.User;
                if (super != null)
                {
                    if (super["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(super["HasSelfLimitation"]))
                        {
                        }
                    }
                    else if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                    {
                        // Chooses AND or WHERE depending on whether a language or condition clause
                        // was already written.
                        sql.Append(sql.Length > 0 ? " AND " : " WHERE ");
                        sql.Append("(");
                        string[] sis = super["SubInstancesOf" + InstanceID].Split(';');
                        for (int i = 0; i < sis.Length; i++)
                        {
                            string[] ss = sis[i].Split('|');
                            if (i > 0)
                                sql.Append(" OR ");
                            sql.Append(MapColumn("P1330_4_98") + "=?");
                            Command.Parameters.Add("@P1330_4_98", MapType("P1330_4_98")).Value = new Guid(ss[0]);
                        }
                        sql.Append(")");
                    }
                }
            }
            // With no sort given, rows come back newest key first, ordered by P1330_4_11
            // descending.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
            {
                sort = " ORDER BY " + MapColumn("P1330_4_11") + " DESC";
            }
            StringBuilder b = new StringBuilder("SELECT");
            // TOP is emitted only when both page and pageSize are positive. Otherwise the query
            // returns every matching row.
            if (page > 0 && pageSize > 0)
                b.Append(" TOP " + (page * pageSize));
            b.Append(" " + MapColumn("P1330_4_10"));
            b.Append("," + MapColumn("P1330_4_11"));
            b.Append("," + MapColumn("P1330_4_12"));
            b.Append("," + MapColumn("P1330_4_14"));
            b.Append("," + MapColumn("P1330_4_15"));
            b.Append("," + MapColumn("P1330_4_26"));
            b.Append("," + MapColumn("P1330_4_22"));
            b.Append("," + MapColumn("P1330_4_98"));
            if (Lang == string.Empty)
            {
                foreach (DataRow dr in Manager.Languages.Rows)
                {
                    b.Append("," + MapColumn("P1330_4_13", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_25", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_27", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_16", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_17", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_18", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_19", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_20", dr["P1810_4_65"].ToString()));
                    b.Append("," + MapColumn("P1330_4_21", dr["P1810_4_65"].ToString()));
                }
            }
            else if (Lang != null)
            {
                b.Append("," + MapColumn("P1330_4_13", Lang));
                b.Append("," + MapColumn("P1330_4_25", Lang));
                b.Append("," + MapColumn("P1330_4_27", Lang));
                b.Append("," + MapColumn("P1330_4_16", Lang));
                b.Append("," + MapColumn("P1330_4_17", Lang));
                b.Append("," + MapColumn("P1330_4_18", Lang));
                b.Append("," + MapColumn("P1330_4_19", Lang));
                b.Append("," + MapColumn("P1330_4_20", Lang));
                b.Append("," + MapColumn("P1330_4_21", Lang));
            }

            b.Append(" FROM " + MapTable("O1330_4"));
            b.Append(sql + sort);
            Command.CommandText = b.ToString();
            int index = 0;
            int count = 0;
            // With pageSize -1, nothing is skipped and all rows are kept. With page 0 and pageSize
            // 10, start is -10, so nothing is skipped and the first 10 rows are returned. With
            // pageSize 0, the first row meets count == pageSize and the table stays empty.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    if (count == pageSize)
                        break;
                }
                DataRow dr = dt.NewRow();
                int i = 0;
                dr["P1330_4_10"] = DataReader[i++];
                dr["P1330_4_11"] = DataReader[i++];
                dr["P1330_4_12"] = DataReader[i++];
                dr["P1330_4_14"] = DataReader[i++];
                dr["P1330_4_15"] = DataReader[i++];
                dr["P1330_4_26"] = DataReader[i++];
                dr["P1330_4_22"] = DataReader[i++];
                // DBNull becomes Guid.Empty, the same as in Get.
                dr["P1330_4_98"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
                i++;
                // Values are read by position, so Manager.Languages must list its rows in the same
                // order as when the columns and the SELECT list were built above.
                if (Lang == string.Empty)
                {
                    foreach (DataRow d in Manager.Languages.Rows)
                    {
                        dr["P1330_4_13" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_25" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_27" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_16" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_17" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_18" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_19" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_20" + d["P1810_4_65"]] = DataReader[i++];
                        dr["P1330_4_21" + d["P1810_4_65"]] = DataReader[i++];
                    }
                }
                else if (Lang != null)
                {
                    dr["P1330_4_13"] = DataReader[i++];
                    dr["P1330_4_25"] = DataReader[i++];
                    dr["P1330_4_27"] = DataReader[i++];
                    dr["P1330_4_16"] = DataReader[i++];
                    dr["P1330_4_17"] = DataReader[i++];
                    dr["P1330_4_18"] = DataReader[i++];
                    dr["P1330_4_19"] = DataReader[i++];
                    dr["P1330_4_20"] = DataReader[i++];
                    dr["P1330_4_21"] = DataReader[i++];
                }
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts matching rows with the same condition and rights filters as List. The language
        /// filter is always applied here, and a null Lang is treated as an empty string.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sql = new StringBuilder();
            string lang = (Lang ?? string.Empty).Replace("'", "''");
            if (!string.IsNullOrEmpty(condition))
            {
                sql.Append(" WHERE P1330_4_24 LIKE '%|" + lang + "|%' AND ");
                sql.Append("(" + condition + ")");
                ParseCondition(sql, "");
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1330_4_24") + " LIKE '%|" + lang + "|%'");
            }
            if (CheckRight)
            {
                Dictionary<string, string> super = Manager.User;
                if (super != null)
                {
                    if (super["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(super["HasSelfLimitation"]))
                        {
                        }
                    }
                    else if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                    {
                        // sql always holds a WHERE clause at this point, so the rights filter is
                        // joined with AND.
                        if (sql.Length > 0)
                            sql.Append(" AND ");
                        sql.Append("(");
                        string[] sis = super["SubInstancesOf" + InstanceID].Split(';');
                        for (int i = 0; i < sis.Length; i++)
                        {
                            string[] ss = sis[i].Split('|');
                            if (i > 0)
                                sql.Append(" OR ");
                            sql.Append(MapColumn("P1330_4_98") + "=?");
                            Command.Parameters.Add("@P1330_4_98", MapType("P1330_4_98")).Value = new Guid(ss[0]);
                        }
                        sql.Append(")");
                    }
                }
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1330_4") + sql;
            // COUNT(*) comes back as a provider-specific numeric type, so it is converted with
            // Convert.ToInt32 rather than cast.
            return Convert.ToInt32(Command.ExecuteScalar());
        }


        #endregion
    }
}
