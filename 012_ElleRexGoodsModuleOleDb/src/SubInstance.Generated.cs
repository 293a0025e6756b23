/*
 * Reads and writes rows of one mapped table through the OLE DB command inherited from the base
 * class, turning logical keys into SQL names and types through MapTable, MapColumn and MapType.
 * Two lookups convert between the Guid key column and the integer key column, Get returns one row
 * as a dictionary, and List and GetRecordCount build the same WHERE clause so a page and its total
 * agree. A marker column lists the languages a row was written in; Add starts it and Modify
 * extends it. When CheckRight is on, Get, Modify, Delete, List and GetRecordCount add a filter on
 * the current user's ID. Every method clears Command.Parameters before adding its own, because the
 * command and DataReader are reused between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
    public class SubInstance : CalbeRio.OleDbBase, ElleRex.GoodsModule.Dal.ISubInstance, CalbeRio.IDalBase
    {

        /// <summary>
        /// Looks up the integer key for a row by its Guid column and returns 0 when no row matches,
        /// since ExecuteScalar yields null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add( "@" + "P1856_32_230", MapType( "P1856_32_230")).Value = guid;
            this.Command.CommandText = "SELECT " + MapColumn("P1856_32_233") + " FROM " + MapTable("O1856_32") + " WHERE " + MapColumn("P1856_32_230") + "=?";
            object innerID = this.Command.ExecuteScalar();
            if (innerID == null) return 0;
            return (int)innerID;
        }
        /// <summary>
        /// Works the other way from GetInnerIDFromGuid and returns Guid.Empty when no row has the
        /// given integer key.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add( "@" + "P1856_32_233", MapType( "P1856_32_233")).Value = id;
            this.Command.CommandText = "SELECT " + MapColumn("P1856_32_230") + " FROM " + MapTable("O1856_32") + " WHERE " + MapColumn("P1856_32_233") + "=?";
            object guidID = this.Command.ExecuteScalar();
            if (guidID == null) return Guid.Empty;
            return (Guid)guidID;
        }
        /// <summary>
        /// Returns one row as a dictionary keyed by the logical column names, or null when nothing
        /// matches the key and the rights filter. A Guid argument is matched against the Guid
        /// column and any other value against the integer key column, so callers may pass either
        /// kind of id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder builder = new StringBuilder("SELECT TOP 1");
            builder.Append(" " + MapColumn("P1856_32_230"));
            builder.Append("," + MapColumn("P1856_32_233"));
            // This column alone is mapped with Lang as an extra argument; the select list in List
            // does the same, and the two must stay in step.
            builder.Append("," + MapColumn("P1856_32_234", Lang));
            builder.Append("," + MapColumn("P1856_32_235"));
            builder.Append("," + MapColumn("P1856_32_236"));
            builder.Append("," + MapColumn("P1856_32_237"));
            builder.Append("," + MapColumn("P1856_32_238"));
            builder.Append("," + MapColumn("P1856_32_239"));
            builder.Append("," + MapColumn("P1856_32_240"));

            builder.Append(" FROM " + MapTable("O1856_32"));
            // OLE DB binds ? placeholders by position, not by name, so each parameter is added in
            // the order its ? appears in the text; the rights filter below appends its ? and
            // parameter after the key.
            if (id is Guid)
            {
                builder.Append(" WHERE " + MapColumn("P1856_32_230") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add( "@" + "P1856_32_230", MapType( "P1856_32_230")).Value = id;
            }
            else
            {
                builder.Append(" WHERE " + MapColumn("P1856_32_233") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add( "@" + "P1856_32_233", MapType( "P1856_32_233")).Value = id;
            }

	        Dictionary<string, string> user = Manager.User;
            if (CheckRight)
            {
                // With self-limitation, only a row whose P1856_32_237 value equals the user's ID
                // is returned; user["ID"] must parse as a Guid or the Guid constructor throws.
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    builder.Append(" AND " + MapColumn("P1856_32_237") + "=?");
                    Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                }
            }
            Command.CommandText = builder.ToString();

            DataReader = Command.ExecuteReader();
            // The reader is closed on both paths so the next command on the shared connection can
            // run.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by ordinal in the exact order of the select list above, so adding or
            // reordering a column means changing both places.
            int i = 0;
            item[ "P1856_32_230"] = DataReader[i++];
            item[ "P1856_32_233"] = DataReader[i++];
            item[ "P1856_32_234"] = DataReader[i++];
            item[ "P1856_32_235"] = DataReader[i++];
            item[ "P1856_32_236"] = DataReader[i++];
            // A database null in this column becomes Guid.Empty, so callers reading it never see
            // DBNull here.
            item[ "P1856_32_237"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item[ "P1856_32_238"] = DataReader[i++];
            item[ "P1856_32_239"] = DataReader[i++];
            item[ "P1856_32_240"] = DataReader[i++];
            DataReader.Close();
            return item;

        }
        /// <summary>
        /// Inserts a row built from the caller's dictionary after adding the language marker, for
        /// example "|en|" when Lang is "en". The marker goes into the caller's own dictionary, so
        /// Dictionary.Add throws if it already holds that key, and the same dictionary cannot be
        /// passed twice.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            item.Add("P1856_32_241", "|" + Lang + "|");
            StringBuilder fieldSection = new StringBuilder();
            StringBuilder valueSection = new StringBuilder();

            Command.Parameters.Clear();
            // PrepareParameters receives both builders and the item; the INSERT text is assembled
            // only after it has filled them.
            PrepareParameters(fieldSection, valueSection, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1856_32") + "(" + fieldSection + ") VALUES(" + valueSection + ")";
            Command.ExecuteNonQuery();
            

        }
        /// <summary>
        /// Updates the row with the given integer key. It first reads the language marker and, when
        /// the current Lang is missing, adds the extended marker to changes: "|en|" with Lang "fr"
        /// becomes "|en|fr|". The row must exist, because the marker read calls ToString on the
        /// scalar result.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {

            Command.Parameters.Clear();
            Command.Parameters.Add( "@" + "P1856_32_233", MapType( "P1856_32_233")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1856_32_241") + " FROM " + MapTable("O1856_32") + " WHERE " + MapColumn("P1856_32_233") + "=?";
            string innerLang = Command.ExecuteScalar().ToString();
            if(!innerLang.Contains("|" + Lang + "|"))
                changes.Add("P1856_32_241", innerLang + Lang + "|");

            StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O1856_32") + " SET ");
            // The marker SELECT used its own parameter, so the list is cleared again; the SET
            // parameters are added first, then the key, then any rights parameter, matching the
            // order of ? in the final text.
            Command.Parameters.Clear();
            PrepareParameters(builder, changes);
            Command.Parameters.Add( "@" + "P1856_32_233", MapType( "P1856_32_233")).Value = id;
            builder.Append(" WHERE " + MapColumn("P1856_32_233") + "=?");

            if (CheckRight)
            {
		        Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    // Users from the system-module namespace are filtered on P1856_32_237 only
                    // when self-limited; any other user is restricted to rows whose P1856_32_235
                    // equals their ID.
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                            builder.Append(" AND " + MapColumn("P1856_32_237") + "=?");
                            Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                        }
                    }
                    else
                    {
                        builder.Append(
                            " AND " + MapColumn("P1856_32_235") + "=?");
                        Command.Parameters.Add("@" + "P1856_32_235", MapType("P1856_32_235")).Value = new Guid(user["ID"]);
                    }
                }
            }
            Command.CommandText = builder.ToString();
            Command.ExecuteNonQuery();

        }
        /// <summary>
        /// Deletes by integer key under the same rights rules as Modify; when the filter excludes
        /// the row, ExecuteNonQuery simply affects no rows and nothing signals it.
        /// </summary>
        public void Delete(int id)
        {

            Command.Parameters.Clear();
            Command.Parameters.Add( "@" + "P1856_32_233", MapType( "P1856_32_233")).Value = id;

            StringBuilder builder = new StringBuilder("DELETE FROM " + MapTable("O1856_32") + " WHERE " + MapColumn("P1856_32_233") + "=?");
            if (CheckRight)
            {
		        Dictionary<string, string> user = Manager.User;
                if(user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                            builder.Append(" AND " + MapColumn("P1856_32_237") + "=?");
                            Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                        }
                    }
                    else
                    {
                        builder.Append(" AND " + MapColumn("P1856_32_235") + "=?");
                        Command.Parameters.Add( "@" + "P1856_32_235", MapType( "P1856_32_235")).Value = new Guid(user["ID"]);
                    }
                }
            }
            Command.CommandText = builder.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows, or all rows when pageSize is -1. The table columns are typed
        /// with MapCSType and filled in select-list order.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1856_32_230", MapCSType("P1856_32_230"));
            dataTable.Columns.Add("P1856_32_233", MapCSType("P1856_32_233"));
            dataTable.Columns.Add("P1856_32_234", MapCSType("P1856_32_234"));
            dataTable.Columns.Add("P1856_32_235", MapCSType("P1856_32_235"));
            dataTable.Columns.Add("P1856_32_236", MapCSType("P1856_32_236"));
            dataTable.Columns.Add("P1856_32_237", MapCSType("P1856_32_237"));
            dataTable.Columns.Add("P1856_32_238", MapCSType("P1856_32_238"));
            dataTable.Columns.Add("P1856_32_239", MapCSType("P1856_32_239"));
            dataTable.Columns.Add("P1856_32_240", MapCSType("P1856_32_240"));


            Command.Parameters.Clear();

            StringBuilder conditionBuilder = new StringBuilder();
            // Every list is limited to rows whose language marker contains the current Lang
            // between pipes; a caller condition is wrapped in parentheses so its OR terms cannot
            // widen that limit, then passed through ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                conditionBuilder.Append(" WHERE P1856_32_241 LIKE '%|" + Lang + "|%' AND ");
                conditionBuilder.Append("(" + condition + ")");
                ParseCondition(conditionBuilder, "");
            }
            else
                 conditionBuilder.Append(" WHERE " + MapColumn("P1856_32_241") + " LIKE '%|" + Lang + "|%'");


            if (CheckRight)
            {
	            Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    // Here both branches add the same P1856_32_237 filter: self-limited
                    // system-module users and all users from other namespaces are restricted to
                    // their own ID.
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                            if (conditionBuilder.Length > 0) conditionBuilder.Append(" AND ");
                            conditionBuilder.Append(MapColumn("P1856_32_237") + "=?");
                            Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                        }
                    }
                    else
                    {
                        if (conditionBuilder.Length > 0) conditionBuilder.Append(" AND ");
                        conditionBuilder.Append(MapColumn("P1856_32_237") + "=?");
                        Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                    }
                }
            }


            // Without a sort argument, rows come in descending integer-key order.
            if(!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, ""); else sort = " ORDER BY " + MapColumn("P1856_32_233") + " DESC";
            StringBuilder builder = new StringBuilder("SELECT");
            // The database returns only the first page*pageSize rows and earlier pages are skipped
            // in the loop below: page 3 with pageSize 10 gives TOP 30 and startRecord 20, so rows
            // 21 to 30 are kept.
            if (page > 0 && pageSize > 0)
                builder.Append(" TOP " + (page * pageSize));

            builder.Append(" " + MapColumn("P1856_32_230"));
            builder.Append("," + MapColumn("P1856_32_233"));
            builder.Append("," + MapColumn("P1856_32_234", Lang));
            builder.Append("," + MapColumn("P1856_32_235"));
            builder.Append("," + MapColumn("P1856_32_236"));
            builder.Append("," + MapColumn("P1856_32_237"));
            builder.Append("," + MapColumn("P1856_32_238"));
            builder.Append("," + MapColumn("P1856_32_239"));
            builder.Append("," + MapColumn("P1856_32_240"));

            builder.Append(" FROM " + MapTable("O1856_32"));
            builder.Append(conditionBuilder + sort);
            Command.CommandText = builder.ToString();

            int fc = 0;
            int rc = 0;
            int startRecord = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            // With page or pageSize 0 no TOP is added; page 0 and pageSize 10 give startRecord
            // -10, so nothing is skipped and the first 10 rows are returned. A pageSize of -1
            // bypasses both the skip and the row limit.
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (fc < startRecord)
                    {
                        fc++;
                        continue;
                    }
                    if (rc == pageSize)
                        break;
                }

                // Ordinals follow the select list, as in Get.
                DataRow row = dataTable.NewRow();
                int i = 0;
                row["P1856_32_230"] = DataReader[i++];
                row["P1856_32_233"] = DataReader[i++];
                row["P1856_32_234"] = DataReader[i++];
                row["P1856_32_235"] = DataReader[i++];
                row["P1856_32_236"] = DataReader[i++];
                row["P1856_32_237"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1856_32_238"] = DataReader[i++];
                row["P1856_32_239"] = DataReader[i++];
                row["P1856_32_240"] = DataReader[i++];
                dataTable.Rows.Add(row);

                rc++;
            }
            DataReader.Close();
            return dataTable;

        }

        /// <summary>
        /// Counts rows under the same language and rights filters as List, so the total matches the
        /// unpaged list for the same condition.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            StringBuilder conditionBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                conditionBuilder.Append(" WHERE P1856_32_241 LIKE '%|" + Lang + "|%' AND ");
                conditionBuilder.Append("(" + condition + ")");
                ParseCondition(conditionBuilder, "");
            }
            else
                conditionBuilder.Append(" WHERE " + MapColumn("P1856_32_241") + " LIKE '%|" + Lang + "|%'");


            if (CheckRight)
            {
	            Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                            if (conditionBuilder.Length > 0) conditionBuilder.Append(" AND ");
                            conditionBuilder.Append(MapColumn("P1856_32_237") + "=?");
                            Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                        }
                    }
                    else
                    {
                        if (conditionBuilder.Length > 0) conditionBuilder.Append(" AND ");
                        conditionBuilder.Append(MapColumn("P1856_32_237") + "=?");
                        Command.Parameters.Add( "@" + "P1856_32_237", MapType( "P1856_32_237")).Value = new Guid(user["ID"]);
                    }
                }
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_32") + conditionBuilder;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());

        }
/// <summary>
/// These explicit IDalBase members forward to the base class properties, so setting them through
/// the interface changes the same Manager, Lang and CheckRight that the queries here read.
/// </summary>
IManager IDalBase.Manager { get { return base.Manager; } set { base.Manager = value; } }
string IDalBase.Lang { get { return base.Lang; } set { base.Lang = value; } }
bool IDalBase.CheckRight { get { return base.CheckRight; } set { base.CheckRight = value; } }
    }
}
