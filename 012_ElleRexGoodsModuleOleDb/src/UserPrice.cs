/*
 * Reads and writes the rows of a per-user price table through one shared OleDb command, where each
 * row ties a goods Guid and a role Guid to a price. Rows are addressed by a Guid key or by an
 * integer inner ID, and two lookups convert one into the other. Set is an upsert: it finds the row
 * for a goods/role pair, then either inserts through Add or updates through Modify. Get, Modify,
 * Delete by ID, List and GetRecordCount may add the same rights clause, which limits rows to the
 * sub-instances listed on the current user. Because OleDb binds "?" placeholders by position, each
 * method adds its parameters in the order their placeholders appear in the SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
    /// <summary>
    /// OleDb data access for user prices; the Command, DataReader, Manager, CheckRight and
    /// InstanceID members it uses come from OleDbBase and are shared by every method.
    /// </summary>
    public class UserPrice : OleDbBase, Dal.IUserPrice
    {
        /// <summary>
        /// Returns the integer inner ID of the row whose Guid key matches, or 0 when no row
        /// matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_413", this.MapType("P1856_28_413")).Value = guid;

            Command.CommandText = "SELECT " + MapColumn("P1856_28_414") +
                " FROM " + MapTable("O1856_28") + " WHERE " + MapColumn("P1856_28_413") + "=?";

            // ExecuteScalar yields null when the query returns no row, which is mapped to 0 below.
            object id = Command.ExecuteScalar();
            if (id == null)
                return 0;
            return (int)id;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the Guid key for an inner ID, or Guid.Empty when
        /// no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_414", this.MapType("P1856_28_414")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1856_28_413") +
                " FROM " + MapTable("O1856_28") + " WHERE " + MapColumn("P1856_28_414") + "=?";

            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Loads one row as a dictionary keyed by logical column name, or returns null if no row
        /// matches. A Guid argument is matched against P1856_28_413, and any other value against
        /// the inner ID P1856_28_414.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // TOP 1 keeps only one row even if several match, for example when the rights clause
            // below widens the result.
            StringBuilder cmdText = new StringBuilder(@"SELECT TOP 1");

            cmdText.Append(" " + MapColumn("P1856_28_413"));
            cmdText.Append("," + MapColumn("P1856_28_414"));
            cmdText.Append("," + MapColumn("P1856_28_415"));
            cmdText.Append("," + MapColumn("P1856_28_417"));
            cmdText.Append("," + MapColumn("P1856_28_418"));
            cmdText.Append(" FROM " + MapTable("O1856_28"));

            if (id is Guid)
            {
                // The parameter list is cleared here so the key becomes the first positional "?",
                // ahead of any rights parameters added later.
                cmdText.Append(" WHERE " + MapColumn("P1856_28_413") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1856_28_413", this.MapType("P1856_28_413")).Value = id;
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1856_28_414") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1856_28_414", this.MapType("P1856_28_414")).Value = id;
            }

            // Rights filter: it applies only when CheckRight is set, a user is present and the
            // user's Namespace is not CalbeRio.SystemModule. The system-module branch adds no
            // condition to the query.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {

                        }
                    }
                    else
                    {
                        // The Manager.Instances row for this InstanceID decides whether rows are
                        // limited. If Select finds no such row, indexing [0] throws before the
                        // query runs.
                        if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                        {
                            cmdText.Append(" AND (");
                            // The user entry is a ';'-separated list whose items are
                            // '|'-separated, and only the text before the first '|' is used as a
                            // Guid. For example, "a|x;b|y" yields "AND (col=? OR col=?)" bound to
                            // the Guids a and b. Text that does not parse as a Guid makes the Guid
                            // constructor throw.
                            string[] limit = user["SubInstancesOf" + InstanceID].Split(';');
                            for (int i = 0; i < limit.Length; i++)
                            {
                                string[] ids = limit[i].Split('|');
                                if (i > 0)
                                    cmdText.Append(" OR ");
                                cmdText.Append(MapColumn("P1856_28_270") + "=?");
                                Command.Parameters.Add("@P1856_28_270", this.MapType("P1856_28_270")).Value = new Guid(ids[0]);
                            }
                            cmdText.Append(")");
                        }
                    }
                }
            }

            Command.CommandText = cmdText.ToString();

            // The reader is kept in the shared DataReader member, so it must be closed on every
            // exit before the command is used again.
            DataReader = this.Command.ExecuteReader();

            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            int index;

            // Values are read by position, so this order must match the column order in the SELECT
            // above.
            index = 0;
            fields["P1856_28_413"] = DataReader[index++];
            fields["P1856_28_414"] = DataReader[index++];
            fields["P1856_28_415"] = DataReader[index++];
            fields["P1856_28_417"] = DataReader[index++];
            fields["P1856_28_418"] = DataReader[index++];


            DataReader.Close();

            return fields;

        }

        /// <summary>
        /// Inserts one row. PrepareParameters fills the column-name list, the placeholder list and
        /// the command parameters from the dictionary, so the keys given are the only columns
        /// written.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();

            PrepareParameters(names, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1856_28") + "(" + names + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the given columns of the row with this inner ID, then applies the same rights
        /// filter as Get. The rights clause is joined with AND, so a row outside the user's
        /// sub-instances is left unchanged.
        /// </summary>
        public void Modify(int id,Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_414", this.MapType("P1856_28_414")).Value = id;

            StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O1856_28") + " SET ");
            // The parameters added just above are cleared here, so the SET values come first in
            // positional order.
            Command.Parameters.Clear();

            PrepareParameters(cmdText, changes);
            // The ID is added after the SET parameters because its "?" follows them in the WHERE
            // clause.
            Command.Parameters.Add("@P1856_28_414", this.MapType("P1856_28_414")).Value = id;

            cmdText.Append(" WHERE " + MapColumn("P1856_28_414") + "=?");

            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {

                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                        {
                            cmdText.Append(" AND (");
                            string[] limit = user["SubInstancesOf" + InstanceID].Split(';');
                            for (int i = 0; i < limit.Length; i++)
                            {
                                string[] ids = limit[i].Split('|');
                                if (i > 0)
                                    cmdText.Append(" OR ");
                                cmdText.Append(MapColumn("P1856_28_270") + "=?");
                                Command.Parameters.Add("@P1856_28_270", this.MapType("P1856_28_270")).Value = new Guid(ids[0]);
                            }
                            cmdText.Append(")");
                        }
                    }
                }
            }

            Command.CommandText = cmdText.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Upserts the price for a goods/role pair. The lookup returns the inner ID of any existing
        /// row for that pair. With no match, a new row is inserted with a fresh Guid key; otherwise
        /// only P1856_28_418 is changed through Modify.
        /// </summary>
        public void Set(Guid goodsID, Guid roleID, decimal price)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_415", this.MapType("P1856_28_415")).Value = goodsID;
            Command.Parameters.Add("@P1856_28_417", this.MapType("P1856_28_417")).Value = roleID;

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_28_414") + " FROM " + MapTable("O1856_28") + " WHERE " +
                MapColumn("P1856_28_415") + "=? AND " +
                MapColumn("P1856_28_417") + "=?";
            // ExecuteScalar returns null when no row exists for the pair, which selects the insert
            // branch.
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                // The new item has no P1856_28_414 entry, so the inner ID is not supplied by this
                // insert.
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["P1856_28_413"] = Guid.NewGuid();
                item["P1856_28_415"] = goodsID;
                item["P1856_28_417"] = roleID;
                item["P1856_28_418"] = price;
                Add(item);
            }
            else
            {
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1856_28_418"] = price;
                // Modify clears the command parameters itself, so the two lookup parameters above
                // do not carry over.
                Modify((int)result, changes);
            }
        }

        /// <summary>
        /// Deletes the row with this inner ID. The same rights clause as Modify is joined with AND,
        /// so a row the user may not touch is not deleted.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_414", this.MapType("P1856_28_414")).Value = id;

            StringBuilder cmdText = new StringBuilder("DELETE FROM " + MapTable("O1856_28") + " WHERE " + MapColumn("P1856_28_414") + "=?");

            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {

                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                        {
                            cmdText.Append(" AND (");
                            string[] limit = user["SubInstancesOf" + InstanceID].Split(';');
                            for (int i = 0; i < limit.Length; i++)
                            {
                                string[] ids = limit[i].Split('|');
                                if (i > 0)
                                    cmdText.Append(" OR ");
                                cmdText.Append(MapColumn("P1856_28_270") + "=?");
                                Command.Parameters.Add("@P1856_28_270", this.MapType("P1856_28_270")).Value = new Guid(ids[0]);
                            }
                            cmdText.Append(")");
                        }
                    }
                }
            }

            Command.CommandText = cmdText.ToString();

            Command.ExecuteNonQuery();            
        }

        /// <summary>
        /// Deletes every row for the goods/role pair. This overload adds no rights clause.
        /// </summary>
        public void Delete(Guid goodsID, Guid roleID)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1856_28_415", this.MapType("P1856_28_415")).Value = goodsID;
            Command.Parameters.Add("@P1856_28_417", this.MapType("P1856_28_417")).Value = roleID;

            Command.CommandText = "DELETE FROM " + MapTable("O1856_28") + " WHERE " +
                MapColumn("P1856_28_415") + "=? AND " + MapColumn("P1856_28_417") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows as a DataTable, filtered by an optional condition and the
        /// rights clause. The query fetches the first page*pageSize rows, and the reader then skips
        /// those before the requested page. For example, page 3 with pageSize 10 selects TOP 30,
        /// skips 20 rows and keeps the next 10.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable data = new DataTable();

            // The table's columns use types from MapCSType, so the values copied from the reader
            // below must fit those types.
            data.Columns.Add("P1856_28_413", MapCSType("P1856_28_413"));
            data.Columns.Add("P1856_28_414", MapCSType("P1856_28_414"));
            data.Columns.Add("P1856_28_415", MapCSType("P1856_28_415"));
            data.Columns.Add("P1856_28_417", MapCSType("P1856_28_417"));
            data.Columns.Add("P1856_28_418", MapCSType("P1856_28_418"));

            // The parameters are cleared before the WHERE clause is built, so the rights Guids are
            // the only positional parameters bound here.
            Command.Parameters.Clear();
            StringBuilder whereClause = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                whereClause.Append(" WHERE ");
                // The caller's condition is wrapped in parentheses so a condition with its own OR
                // cannot escape the AND added by the rights clause. ParseCondition then works on
                // the whole clause.
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "");
            }

            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                        {
                            // AND is only needed when a condition was already written; otherwise
                            // the rights group must start its own WHERE.
                            if (whereClause.Length > 0)
                                whereClause.Append(" AND ");
                            whereClause.Append("(");
                            string[] limit = user["SubInstancesOf" + InstanceID].Split(';');
                            for (int i = 0; i < limit.Length; i++)
                            {
                                string[] ids = limit[i].Split('|');
                                if (i > 0)
                                    whereClause.Append(" OR ");
                                whereClause.Append(MapColumn("P1856_28_270") + "=?");
                                Command.Parameters.Add("@P1856_28_270", this.MapType("P1856_28_270")).Value = new Guid(ids[0]);
                            }
                            whereClause.Append(")");
                        }
                    }
                }
            }

            // When no sort is given, rows are ordered by inner ID, newest first, so TOP and the
            // skip count act on a fixed order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1856_28_414") + " DESC";

            StringBuilder cmdText = new StringBuilder("SELECT");
            // Without a positive page and pageSize no TOP is added, and every matching row is
            // read.
            if (page > 0 && pageSize > 0)
                cmdText.Append(" TOP " + (page * pageSize));
            cmdText.Append(" " + MapColumn("P1856_28_413"));
            cmdText.Append("," + MapColumn("P1856_28_414"));
            cmdText.Append("," + MapColumn("P1856_28_415"));
            cmdText.Append("," + MapColumn("P1856_28_417"));
            cmdText.Append("," + MapColumn("P1856_28_418"));
            cmdText.Append(" FROM " + MapTable("O1856_28"));
            cmdText.Append(whereClause + sort);

            int index;

            Command.CommandText = cmdText.ToString();

            int recordIndex = 0;
            int pageIndex = 0;
            // For example, with page 0 and pageSize 10, from is -10, so nothing is skipped and the
            // first 10 rows are kept.
            int from = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the page limit, so every row read
                // goes into the table.
                if (pageSize != -1)
                {
                    if (recordIndex < from)
                    {
                        recordIndex++;
                        continue;
                    }
                    // Stops once pageSize rows have been kept, before the rest of the TOP result
                    // is read.
                    if (pageIndex == pageSize)
                        break;
                }

                DataRow row = data.NewRow();
                index = 0;
                row["P1856_28_413"] = DataReader[index++];
                row["P1856_28_414"] = DataReader[index++];
                row["P1856_28_415"] = DataReader[index++];
                row["P1856_28_417"] = DataReader[index++];
                row["P1856_28_418"] = DataReader[index++];


                data.Rows.Add(row);

                pageIndex++;
            }

            DataReader.Close();

            return data;
        }

        /// <summary>
        /// Counts rows with the same condition and rights clause that List builds, so the count
        /// agrees with the rows List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder whereClause = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                whereClause.Append(" WHERE ");
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "");
            }

            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    if (user["Namespace"] == "CalbeRio.SystemModule")
                    {
                        if (Convert.ToBoolean(user["HasSelfLimitation"]))
                        {
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                        {
                            if (whereClause.Length > 0)
                                whereClause.Append(" AND ");
                            whereClause.Append("(");
                            string[] limit = user["SubInstancesOf" + InstanceID].Split(';');
                            for (int i = 0; i < limit.Length; i++)
                            {
                                string[] ids = limit[i].Split('|');
                                if (i > 0)
                                    whereClause.Append(" OR ");
                                whereClause.Append(MapColumn("P1856_28_270") + "=?");
                                Command.Parameters.Add("@P1856_28_270", this.MapType("P1856_28_270")).Value = new Guid(ids[0]);
                            }
                            whereClause.Append(")");
                        }
                    }
                }
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_28") + whereClause;

            // Convert.ToInt32 turns the scalar result of COUNT(*) into an int.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

    }
}
