/*
 * Stores and queries rows of the table mapped from O1810_46 through the OleDb Command and
 * DataReader inherited from the base class. Values are exchanged in dictionaries or a DataTable
 * keyed by the unmapped column names. Every method clears the shared parameters and overwrites
 * CommandText before each statement, so two calls on one instance must not run at the same time.
 * P1810_46_399 keeps a running order that Add appends to and Move shifts. P1810_46_398 keeps a
 * pipe-delimited list of the Lang values a row was saved under, and List and GetRecordCount filter
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.OleDb
{
    /// <summary>
    /// Implements ILink on top of OleDbBase. MapTable, MapColumn, MapType and MapCSType turn the
    /// logical names used here into the store's actual table names, column names and types.
    /// </summary>
    public class Link : CalbeRio.OleDbBase, CalbeRio.SystemModule.Dal.ILink, CalbeRio.IDalBase
    {
        /// <summary>
        /// Looks up the P1810_46_390 value of the row whose P1810_46_389 equals the given Guid, and
        /// returns 0 when no row matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_46_389", MapType("P1810_46_389")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_46_390") + " FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_389") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar returns null when the query yields no row, so this branch covers an
            // unknown Guid.
            if (id == null)
                return 0;
            else
                return (int)id;

        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: finds the row by P1810_46_390 and returns its
        /// P1810_46_389, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_46_389") + " FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_390") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            else
                return (Guid)guid;
        }

        /// <summary>
        /// Loads one row as a dictionary keyed by logical column names. The key column is chosen by
        /// the runtime type of id, and the method returns null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1810_46_389"));
            sql.Append("," + MapColumn("P1810_46_390"));
            sql.Append("," + MapColumn("P1810_46_391"));
            sql.Append("," + MapColumn("P1810_46_400"));
            sql.Append("," + MapColumn("P1810_46_365"));
            sql.Append("," + MapColumn("P1810_46_392"));
            sql.Append("," + MapColumn("P1810_46_393"));
            sql.Append("," + MapColumn("P1810_46_394"));
            sql.Append("," + MapColumn("P1810_46_395"));
            sql.Append("," + MapColumn("P1810_46_396"));
            sql.Append("," + MapColumn("P1810_46_397"));
            sql.Append("," + MapColumn("P1810_46_402"));
            sql.Append(" FROM " + MapTable("O1810_46"));

            // A Guid argument is matched against P1810_46_389. Any other value, such as a boxed
            // int, is matched against P1810_46_390.
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1810_46_389") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_46_389", MapType("P1810_46_389")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1810_46_390") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390")).Value = id;
            }
            DataReader = Command.ExecuteReader();

            // The reader is closed before the early return so the shared Command can run its next
            // statement.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();

            // Values are read by position, so this order must stay the same as the column order in
            // the SELECT above.
            int i = 0;
            item["P1810_46_389"] = DataReader[i++];
            item["P1810_46_390"] = DataReader[i++];
            item["P1810_46_391"] = DataReader[i++];
            item["P1810_46_400"] = DataReader[i++];
            // A NULL P1810_46_365 is stored as Guid.Empty, so callers never see DBNull for this
            // key.
            item["P1810_46_365"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1810_46_392"] = DataReader[i++];
            item["P1810_46_393"] = DataReader[i++];
            item["P1810_46_394"] = DataReader[i++];
            item["P1810_46_395"] = DataReader[i++];
            item["P1810_46_396"] = DataReader[i++];
            item["P1810_46_397"] = DataReader[i++];
            item["P1810_46_402"] = DataReader[i++];
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Inserts a new row at the end of the running order and tags it with the current Lang.
        /// Because item is filled with Dictionary.Add, it must not already hold P1810_46_399 or
        /// P1810_46_398, or Add throws.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // Takes the next order value. With an existing maximum of 7, the new row gets 8.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1810_46_399") + ") + 1 FROM " + MapTable("O1810_46");
            object sortBy = Command.ExecuteScalar();
            // On an empty table MAX is NULL, which comes back as DBNull, so the first row starts
            // at 1.
            if (sortBy == DBNull.Value)
                item.Add("P1810_46_399", 1);
            else
                item.Add("P1810_46_399", sortBy);

            //-------Begin Multilingual--------
            item.Add("P1810_46_398", "|" + Lang + "|");
            //-------End Multilingual----------

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Parameters are cleared so that only the ones added by PrepareParameters for this
            // INSERT are bound.
            Command.Parameters.Clear();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_46") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with P1810_46_390 equal to id from the given changes, and adds the
        /// current Lang to the row's language list if it is not there yet.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_46_398") + " FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_390") + "=?";
            string oLangs = Command.ExecuteScalar().ToString();
            // The list is read as a string. For example, "|en|" with Lang "de" becomes "|en|de|",
            // while "|en|de|" stays unchanged. The changes dictionary must not already hold
            // P1810_46_398 when this Add runs.
            if (!oLangs.Contains("|" + Lang + "|"))
                changes.Add("P1810_46_398", oLangs + Lang + "|");

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1810_46") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);

            // The id parameter is added after the SET parameters because OleDb binds ?
            // placeholders by position, and the WHERE placeholder comes last in the statement.
            Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1810_46_390") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row with the given P1810_46_390. The order values of the remaining rows are
        /// left as they are.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_390") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from to the order position currently held by row to, shifting the rows in
        /// between by one. Both arguments are P1810_46_390 values, and the work is done on their
        /// P1810_46_399 values.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
                return;

            Command.Parameters.Clear();
            // A single parameter is created once and its value is swapped between statements, so
            // both lookups below share it.
            Command.Parameters.Add("@P1810_46_390", MapType("P1810_46_390"));
            Command.CommandText = "SELECT " + MapColumn("P1810_46_399") + " FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_390") + "=?";
            Command.Parameters["@P1810_46_390"].Value = to;
            int _to = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1810_46_399") + " FROM " + MapTable("O1810_46") + " WHERE " + MapColumn("P1810_46_390") + "=?";
            Command.Parameters["@P1810_46_390"].Value = from;
            int _from = Convert.ToInt32(Command.ExecuteScalar());

            // Moving up, for example _from 5 and _to 2: rows at 2, 3 and 4 become 3, 4 and 5, then
            // the moved row is set to 2.
            if (_from > _to)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_46") + " SET " + MapColumn("P1810_46_399") + "=" + MapColumn("P1810_46_399") + "+1 WHERE " + MapColumn("P1810_46_399") + ">=" + _to + " AND " + MapColumn("P1810_46_399") + " < " + _from;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_46") + " SET " + MapColumn("P1810_46_399") + "=" + _to + " WHERE " + MapColumn("P1810_46_390") + "=?";
                Command.Parameters["@P1810_46_390"].Value = from;
                Command.ExecuteNonQuery();
            }
            else if (_from == _to)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_46") + " SET " + MapColumn("P1810_46_399") + "=" + MapColumn("P1810_46_399") + "+1 WHERE " + MapColumn("P1810_46_399") + ">=" + _to;
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down, for example _from 2 and _to 5: rows at 3, 4 and 5 become 2, 3 and
                // 4, then the moved row is set to 5.
                Command.CommandText = "UPDATE " + MapTable("O1810_46") + " SET " + MapColumn("P1810_46_399") + "=" + MapColumn("P1810_46_399") + "-1 WHERE " + MapColumn("P1810_46_399") + "<=" + _to + " AND " + MapColumn("P1810_46_399") + " > " + _from;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_46") + " SET " + MapColumn("P1810_46_399") + "=" + _to + " WHERE " + MapColumn("P1810_46_390") + "=?";
                Command.Parameters["@P1810_46_390"].Value = from;
                Command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Returns one page of rows that carry the current Lang in P1810_46_398 and match the
        /// optional condition. Rows come in the order given by sort, or by ascending P1810_46_399
        /// when sort is empty.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1810_46_389", MapCSType("P1810_46_389"));
            dt.Columns.Add("P1810_46_390", MapCSType("P1810_46_390"));
            dt.Columns.Add("P1810_46_391", MapCSType("P1810_46_391"));
            dt.Columns.Add("P1810_46_400", MapCSType("P1810_46_400"));
            dt.Columns.Add("P1810_46_365", MapCSType("P1810_46_365"));
            dt.Columns.Add("P1810_46_392", MapCSType("P1810_46_392"));
            dt.Columns.Add("P1810_46_393", MapCSType("P1810_46_393"));
            dt.Columns.Add("P1810_46_394", MapCSType("P1810_46_394"));
            dt.Columns.Add("P1810_46_395", MapCSType("P1810_46_395"));
            dt.Columns.Add("P1810_46_396", MapCSType("P1810_46_396"));
            dt.Columns.Add("P1810_46_397", MapCSType("P1810_46_397"));
            dt.Columns.Add("P1810_46_402", MapCSType("P1810_46_402"));

            Command.Parameters.Clear();
            string subsql = string.Empty;
            string join = string.Empty;

            StringBuilder parameters = new StringBuilder();
            //---------------------condition----------------------------
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                // The caller's condition is wrapped in parentheses and combined with the language
                // filter before ParseCondition is applied to the builder with alias "l".
                parameters.Append(" WHERE P1810_46_398 LIKE '%|" + Lang + "|%' AND ");
                parameters.Append("(" + condition + ")");
                ParseCondition(parameters, "l");
                // Finds the first term of the form P1810_46_368 = value, where the value is either
                // digits or a Guid with or without braces and dashes. The term must be preceded by
                // the start, whitespace or "(" and followed by whitespace, ")" or the end.
                m = Regex.Match(parameters.ToString(), @"(?<=(^|\s|\())P1810_46_368\s?=\s?((?<InnerID>\d+)|(?<Guid>\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    parameters.Remove(m.Index, m.Length);
                    object vId = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        // The digit string is kept as text and is spliced straight into the
                        // replacement expression below.
                        vId = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string vGuid = m.Groups["Guid"].Value;
                        // A Guid without braces is wrapped, and its P1810_49_355 is then looked up
                        // in O1810_49 through P1810_49_354.
                        if (!vGuid.StartsWith("{"))
                            vGuid = "{" + vGuid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=" + vGuid;
                        vId = Command.ExecuteScalar();
                    }

                    // subsql opens a parenthesis that the ")" at the end of join closes, so the
                    // FROM clause reads "(table AS l INNER JOIN table AS c ON ...)".
                    subsql += "(";
                    join += " INNER JOIN " + MapTable("O1810_49") + " AS c ON c." + MapColumn("P1810_49_354") + "=l." + MapColumn("P1810_46_365") + ")";
                    // Replaces the removed term in place. A row matches when its joined O1810_49
                    // row has P1810_49_355 equal to the id, or a P1810_49_366 containing ".id" as
                    // its last or an inner dot-delimited segment. For id 7, "1.7" and "1.7.9"
                    // match but "1.17" does not.
                    parameters.Insert(m.Index, "(c." + MapColumn("P1810_49_355") + "=" + vId + " OR c." + MapColumn("P1810_49_366") + " LIKE '%." + vId + "' OR c." + MapColumn("P1810_49_366") + " LIKE '%." + vId + ".%')");
                }
            }
            else
                parameters.Append(" WHERE l." + MapColumn("P1810_46_398") + " LIKE '%|" + Lang + "|%'");
            //------------------------sort------------------------------
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "l");
            else
                sort = " ORDER BY l." + MapColumn("P1810_46_399") + " ASC";

            StringBuilder sql = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page. For page 3 and pageSize
            // 10 that is 30 rows, of which the loop below skips the first 20. When page or
            // pageSize is zero or negative, no TOP is added.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));
            sql.Append(" l." + MapColumn("P1810_46_389"));
            sql.Append(",l." + MapColumn("P1810_46_390"));
            sql.Append(",l." + MapColumn("P1810_46_391"));
            sql.Append(",l." + MapColumn("P1810_46_400"));
            sql.Append(",l." + MapColumn("P1810_46_365"));
            sql.Append(",l." + MapColumn("P1810_46_392"));
            sql.Append(",l." + MapColumn("P1810_46_393"));
            sql.Append(",l." + MapColumn("P1810_46_394"));
            sql.Append(",l." + MapColumn("P1810_46_395"));
            sql.Append(",l." + MapColumn("P1810_46_396"));
            sql.Append(",l." + MapColumn("P1810_46_397"));
            sql.Append(",l." + MapColumn("P1810_46_402"));
            sql.Append(" FROM " + subsql + MapTable("O1810_46") + " AS l");
            sql.Append(join + parameters + sort);

            Command.CommandText = sql.ToString();

            int i = 0;
            int j = 0;
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // With pageSize -1, every fetched row is returned. With pageSize 0, the loop stops
                // on the first row and the table comes back empty.
                if (pageSize != -1)
                {
                    // Skips rows on earlier pages. When page is 0 or less, start is zero or
                    // negative, so nothing is skipped.
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    if (j == pageSize)
                        break;
                }

                DataRow dr = dt.NewRow();
                int k = 0;
                dr["P1810_46_389"] = DataReader[k++];
                dr["P1810_46_390"] = DataReader[k++];
                dr["P1810_46_391"] = DataReader[k++];
                dr["P1810_46_400"] = DataReader[k++];
                // As in Get, a NULL P1810_46_365 becomes Guid.Empty, and reading stays positional
                // in SELECT order.
                dr["P1810_46_365"] = DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]; ;
                k++;
                dr["P1810_46_392"] = DataReader[k++];
                dr["P1810_46_393"] = DataReader[k++];
                dr["P1810_46_394"] = DataReader[k++];
                dr["P1810_46_395"] = DataReader[k++];
                dr["P1810_46_396"] = DataReader[k++];
                dr["P1810_46_397"] = DataReader[k++];
                dr["P1810_46_402"] = DataReader[k++];
                dt.Rows.Add(dr);
                j++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts the rows that List would return without paging. It builds the same language
        /// filter, condition and P1810_46_368 join, but adds no ORDER BY.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string subsql = string.Empty;
            string join = string.Empty;

            StringBuilder parameters = new StringBuilder();
            //---------------------condition----------------------------
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                parameters.Append(" WHERE P1810_46_398 LIKE '%|" + Lang + "|%' AND ");
                parameters.Append("(" + condition + ")");
                ParseCondition(parameters, "l");
                m = Regex.Match(parameters.ToString(), @"(?<=(^|\s|\())P1810_46_368\s?=\s?((?<InnerID>\d+)|(?<Guid>\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    parameters.Remove(m.Index, m.Length);
                    object vId = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        vId = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string vGuid = m.Groups["Guid"].Value;
                        if (!vGuid.StartsWith("{"))
                            vGuid = "{" + vGuid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=" + vGuid;
                        vId = Command.ExecuteScalar();
                    }

                    // As in List, the parenthesis opened here is closed by the ")" at the end of
                    // join.
                    subsql += "(";
                    join += " INNER JOIN " + MapTable("O1810_49") + " AS c ON c." + MapColumn("P1810_49_354") + "=l." + MapColumn("P1810_46_365") + ")";
                    parameters.Insert(m.Index, "(c." + MapColumn("P1810_49_355") + "=" + vId + " OR c." + MapColumn("P1810_49_366") + " LIKE '%." + vId + "' OR c." + MapColumn("P1810_49_366") + " LIKE '%." + vId + ".%')");
                }
            }
            else
                parameters.Append(" WHERE l." + MapColumn("P1810_46_398") + " LIKE '%|" + Lang + "|%'");
            //----------------------sql----------------------------------

            Command.CommandText = "SELECT COUNT(*) FROM " + subsql + MapTable("O1810_46") + " AS l" + join + parameters;
            return Convert.ToInt32(Command.ExecuteScalar());
        }


        /// <summary>
        /// The explicit IDalBase members forward straight to the base class's own properties.
        /// </summary>
        IManager IDalBase.Manager { get { return base.Manager; } set { base.Manager = value; } }

        string IDalBase.Lang { get { return base.Lang; } set { base.Lang = value; } }

        bool IDalBase.CheckRight { get { return base.CheckRight; } set { base.CheckRight = value; } }
    }
}
