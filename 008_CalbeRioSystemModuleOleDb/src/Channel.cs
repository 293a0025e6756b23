/*
 * Reads and writes three related tables through OleDb: the outer class works on the hierarchical
 * table O1810_9, Menu on a second hierarchical table O1810_54, and ExtraInstance on O1810_10,
 * whose rows the outer Delete removes by the channel's GUID in P1810_10_138. Every method reuses
 * the Command and DataReader inherited from OleDbBase: it clears the parameter list, sets
 * CommandText, adds parameters in the order of the ? placeholders because OleDb binds them by
 * position, and closes the reader before the next statement. Table and column names go through
 * MapTable, MapColumn and MapType, while returned dictionaries and DataTable columns keep the
 * logical P1810_ names. Both hierarchical tables keep, per row, a dotted path of ancestor integer
 * IDs beginning with "0" and a sequence number used as the default list order, and add, modify,
 * move and delete all rely on that path.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Data;
using System;

using CalbeRio.SystemModule.Dal.Channel;

namespace CalbeRio.SystemModule.OleDb
{
    /// <summary>
    /// OleDb数据库访问操作类
    /// </summary>
    public class Channel : OleDbBase, CalbeRio.SystemModule.Dal.IChannel
    {
        #region Instances
        /// <summary>
        /// 栏目扩展实例
        /// </summary>
        public class ExtraInstance : OleDbBase, IExtraInstance
        {
            #region IDataOperation<Guid> 成员

            /// <summary>
            /// 以GUID转到ID
            /// </summary>
            /// <param name="guid">GUID</param>
            /// <returns>ID</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Parameters are cleared first because the shared Command may still hold values
                // from a previous call on this instance.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_10_134", MapType("P1810_10_134")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1810_10_135") + " FROM " + MapTable("O1810_10") + " WHERE " + MapColumn("P1810_10_134") + "=?";
                // ExecuteScalar yields null when no row has this GUID, so 0 stands for "not
                // found".
                object scalar = Command.ExecuteScalar();
                if (scalar == null) return 0;
                // The unboxing cast needs the provider to return the ID column as Int32; a value
                // of any other numeric type would throw InvalidCastException here.
                return (int)scalar;
            }

            /// <summary>
            /// 以ID换GUID
            /// </summary>
            /// <param name="id">ID</param>
            /// <returns>GUID</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // The id argument is bound as given, under the type MapType reports for the
                // integer ID column.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_10_135", MapType("P1810_10_135")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1810_10_134") + " FROM " + MapTable("O1810_10") + " WHERE " + MapColumn("P1810_10_135") + "=?";
                object scalar = Command.ExecuteScalar();
                // A missing row gives Guid.Empty instead of null, since the return type is a value
                // type.
                if (scalar == null) return Guid.Empty;
                return (Guid)scalar;
            }

            /// <summary>
            /// 获取数据项
            /// </summary>
            /// <param name="id">ID或GUID</param>
            /// <returns>数据项哈希表</returns>
            public Dictionary<string, object> Get(object id)
            {
                // Dictionary keys use the logical column names, not the mapped ones, so callers
                // read item["P1810_10_135"] whatever MapColumn returns.
                Dictionary<string, object> item = new Dictionary<string, object>();
                // TOP 1 limits the result to one row even if the key matched several.
                StringBuilder sbCommand = new StringBuilder("SELECT TOP 1");
                sbCommand.Append(" " + this.MapColumn("P1810_10_134"));
                sbCommand.Append("," + this.MapColumn("P1810_10_135"));
                sbCommand.Append("," + this.MapColumn("P1810_10_136"));
                sbCommand.Append("," + this.MapColumn("P1810_10_137"));
                sbCommand.Append("," + this.MapColumn("P1810_10_138"));
                sbCommand.Append("," + this.MapColumn("P1810_10_139"));
                sbCommand.Append(" FROM " + this.MapTable("O1810_10"));
                // A boxed Guid selects the GUID column as key; any other value, such as an int, is
                // matched against the integer ID column.
                if (id is Guid)
                {
                    sbCommand.Append(" WHERE " + this.MapColumn("P1810_10_134") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_10_134", MapType("P1810_10_134")).Value = id;
                }
                else
                {
                    sbCommand.Append(" WHERE " + this.MapColumn("P1810_10_135") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_10_135", MapType("P1810_10_135")).Value = id;
                }

                // The command text is assigned only after the WHERE clause is chosen, so it always
                // matches the single parameter added above.
                base.Command.CommandText = sbCommand.ToString();
                base.DataReader = base.Command.ExecuteReader();
                // No matching row: the reader is closed and null is returned, so callers must
                // check for null before indexing the dictionary.
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
                else
                {
                    // Values are read by ordinal in the order the SELECT listed them; adding or
                    // moving a column means changing both lists at the same position.
                    base.DataReader.Read();
                    Int32 Index = 0;
                    item["P1810_10_134"] = base.DataReader[Index++];
                    item["P1810_10_135"] = base.DataReader[Index++];
                    item["P1810_10_136"] = base.DataReader[Index++];
                    // P1810_10_137 and P1810_10_138 turn DBNull into Guid.Empty, while the other
                    // columns pass DBNull through unchanged.
                    item["P1810_10_137"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_10_138"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_10_139"] = base.DataReader[Index++];
                    // The reader is closed before returning so the shared Command can run the next
                    // statement.
                    base.DataReader.Close();
                }
                return item;
            }

            /// <summary>
            /// 添加项
            /// </summary>
            /// <param name="item">数据项</param>
            public void Add(Dictionary<string, object> item)
            {
                // Clearing before PrepareParameters leaves only the parameters built from item, in
                // the order their placeholders appear in sbValues.
                Command.Parameters.Clear();
                StringBuilder sbFields = new StringBuilder();
                StringBuilder sbValues = new StringBuilder();
                // PrepareParameters fills sbFields and sbValues, which become the column list and
                // the VALUES list of the INSERT below.
                PrepareParameters(sbFields, sbValues, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1810_10") + "(" + sbFields + ") VALUES(" + sbValues + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改项
            /// </summary>
            /// <param name="id">ID</param>
            /// <param name="changes">变更哈希表</param>
            public void Modify(Int32 id, Dictionary<string, object> changes)
            {
                // The SET list is appended by PrepareParameters, so its parameters are added
                // before the key parameter.
                StringBuilder sbCommand = new StringBuilder("UPDATE " + MapTable("O1810_10") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sbCommand, changes);

                // The ID parameter must come after all SET parameters because it binds to the last
                // ? in the WHERE clause; OleDb ignores the parameter names.
                Command.Parameters.Add("@P1810_10_135", MapType("P1810_10_135")).Value = id;
                Command.CommandText = sbCommand + " WHERE " + MapColumn("P1810_10_135") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除项
            /// </summary>
            /// <param name="id">ID</param>
            public void Delete(Int32 id)
            {
                // Setting the text before the parameters is harmless; nothing runs until
                // ExecuteNonQuery.
                Command.CommandText = "DELETE FROM " + MapTable("O1810_10") + " WHERE " + MapColumn("P1810_10_135") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_10_135", MapType("P1810_10_135")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 查询数据
            /// </summary>
            /// <param name="page">起始分页</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件</param>
            /// <param name="sort">排序条件</param>
            /// <returns>数据表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Column types come from MapCSType for each logical name; the rows below are
                // filled by reader ordinal, so this column list, the SELECT list and the fill
                // order must agree.
                DataTable list = new DataTable();
                list.Columns.Add("P1810_10_134", MapCSType("P1810_10_134"));
                list.Columns.Add("P1810_10_135", MapCSType("P1810_10_135"));
                list.Columns.Add("P1810_10_136", MapCSType("P1810_10_136"));
                list.Columns.Add("P1810_10_137", MapCSType("P1810_10_137"));
                list.Columns.Add("P1810_10_138", MapCSType("P1810_10_138"));
                list.Columns.Add("P1810_10_139", MapCSType("P1810_10_139"));
                this.Command.Parameters.Clear();

                StringBuilder sbWhereClause = new StringBuilder();
                // A null or empty condition leaves the table unfiltered.
                if (!string.IsNullOrEmpty(condition))
                {
                    sbWhereClause.Append(" WHERE " + condition);
                    // ParseCondition is given the whole clause, including the leading " WHERE ".
                    this.ParseCondition(sbWhereClause, "");
                }

                // A caller's sort text goes through ParseSort; otherwise the default puts the
                // highest integer ID first.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + this.ParseSort(sort, "");
                }
                else
                {
                    sort = " ORDER BY " + MapColumn("P1810_10_135") + " DESC";
                }

                StringBuilder sbCommand = new StringBuilder("SELECT");
                // Paging fetches the first page*pageSize rows and skips the earlier pages below,
                // e.g. page 3 with pageSize 10 selects TOP 30 and keeps rows 21 to 30.
                if (page > 0 && pageSize > 0)
                {
                    sbCommand.Append(" TOP " + page * pageSize);
                }

                sbCommand.Append(" " + this.MapColumn("P1810_10_134"));
                sbCommand.Append("," + this.MapColumn("P1810_10_135"));
                sbCommand.Append("," + this.MapColumn("P1810_10_136"));
                sbCommand.Append("," + this.MapColumn("P1810_10_137"));
                sbCommand.Append("," + this.MapColumn("P1810_10_138"));
                sbCommand.Append("," + this.MapColumn("P1810_10_139"));
                sbCommand.Append(" FROM " + this.MapTable("O1810_10"));
                sbCommand.Append(sbWhereClause + sort);
                this.Command.CommandText = sbCommand.ToString();



                int rowCounter = 0;
                int recordCounter = 0;
                // Rows before startRowIndex are skipped on the client. For page 0 with pageSize 10
                // the index is -10, so nothing is skipped and the first 10 rows come back;
                // pageSize 0 stops before the first row and returns an empty table.
                int startRowIndex = (page - 1) * pageSize;
                base.DataReader = this.Command.ExecuteReader();
                while (base.DataReader.Read())
                {
                    // pageSize -1 turns paging off: no TOP is added above and every row is copied.
                    if (pageSize != -1)
                    {
                        if (rowCounter < startRowIndex)
                        {
                            rowCounter++;
                            continue;
                        }
                        else
                        {
                            // Stops after pageSize copied rows; with TOP set the reader would end
                            // there anyway.
                            if (recordCounter == pageSize)
                            {
                                break;
                            }
                        }
                    }

                    DataRow newRow = list.NewRow();
                    newRow["P1810_10_134"] = base.DataReader[0];
                    newRow["P1810_10_135"] = base.DataReader[1];
                    newRow["P1810_10_136"] = base.DataReader[2];
                    // The two GUID-like columns get Guid.Empty for DBNull, as in Get, so List and
                    // Get report missing values the same way.
                    newRow["P1810_10_137"] = DBNull.Value == base.DataReader[3] ? Guid.Empty : base.DataReader[3];
                    newRow["P1810_10_138"] = DBNull.Value == base.DataReader[4] ? Guid.Empty : base.DataReader[4];
                    newRow["P1810_10_139"] = base.DataReader[5];
                    list.Rows.Add(newRow);
                    recordCounter++;
                }
                // Closing the reader frees the shared Command for the next call.
                base.DataReader.Close();

                return list;
            }

            /// <summary>
            /// 获取记录数量
            /// </summary>
            /// <param name="condition">查询条件</param>
            /// <returns>记录数量</returns>
            public int GetRecordCount(string condition)
            {
                // Builds the same WHERE clause as List, so the count matches the rows List can
                // page through.
                this.Command.Parameters.Clear();
                StringBuilder sbWhereClause = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbWhereClause.Append(" WHERE " + condition);
                    this.ParseCondition(sbWhereClause, "");
                }

                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1810_10") + sbWhereClause;

                // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
                return Convert.ToInt32(this.Command.ExecuteScalar());
            }
            #endregion
        }
        #endregion

        #region Menu
        /// <summary>
        /// 栏目目录
        /// </summary>
        public class Menu : OleDbBase, Dal.Channel.IMenu
        {
            #region IDataOperation<Guid> 成员

            /// <summary>
            /// 以GUID转到ID
            /// </summary>
            /// <param name="guid">GUID</param>
            /// <returns>ID</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Same lookup as the other GetInnerIDFromGuid methods, on O1810_54: GUID column
                // P1810_54_457 to integer ID P1810_54_458, with 0 when absent.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1810_54_458") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_457") + "=?";
                object scalar = Command.ExecuteScalar();
                if (scalar == null) return 0;
                // Requires the ID column to come back as Int32 for the unboxing cast.
                return (int)scalar;
            }

            /// <summary>
            /// 以ID换GUID
            /// </summary>
            /// <param name="id">ID</param>
            /// <returns>GUID</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // Reverse lookup on O1810_54; no row gives Guid.Empty.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1810_54_457") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=?";
                object scalar = Command.ExecuteScalar();
                if (scalar == null) return Guid.Empty;
                return (Guid)scalar;
            }

            /// <summary>
            /// 获取数据项
            /// </summary>
            /// <param name="id">ID或GUID</param>
            /// <returns>数据项哈希表</returns>
            public Dictionary<string, object> Get(object id)
            {
                // Returns one row of O1810_54 as a dictionary keyed by logical names, or null when
                // the key matches nothing.
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sbCommand = new StringBuilder("SELECT TOP 1");
                sbCommand.Append(" " + this.MapColumn("P1810_54_457"));
                sbCommand.Append("," + this.MapColumn("P1810_54_458"));
                sbCommand.Append("," + this.MapColumn("P1810_54_459"));
                sbCommand.Append("," + this.MapColumn("P1810_54_460"));
                // The two-argument MapColumn picks the variant of P1810_54_461 for the current
                // Lang, while the dictionary key stays the plain name.
                sbCommand.Append("," + this.MapColumn("P1810_54_461", Lang));
                sbCommand.Append("," + this.MapColumn("P1810_54_472"));
                sbCommand.Append("," + this.MapColumn("P1810_54_486"));
                sbCommand.Append("," + this.MapColumn("P1810_54_462"));
                sbCommand.Append("," + this.MapColumn("P1810_54_463"));
                sbCommand.Append("," + this.MapColumn("P1810_54_464"));
                sbCommand.Append("," + this.MapColumn("P1810_54_465"));
                sbCommand.Append("," + this.MapColumn("P1810_54_466"));
                sbCommand.Append("," + this.MapColumn("P1810_54_467"));
                sbCommand.Append("," + this.MapColumn("P1810_54_468"));
                sbCommand.Append("," + this.MapColumn("P1810_54_469"));
                sbCommand.Append(" FROM " + this.MapTable("O1810_54"));
                // A Guid key matches P1810_54_457; any other value matches the integer ID
                // P1810_54_458.
                if (id is Guid)
                {
                    sbCommand.Append(" WHERE " + this.MapColumn("P1810_54_457") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457")).Value = id;
                }
                else
                {
                    sbCommand.Append(" WHERE " + this.MapColumn("P1810_54_458") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = id;
                }

                base.Command.CommandText = sbCommand.ToString();
                base.DataReader = base.Command.ExecuteReader();
                // Null return when nothing matched; the reader is closed on both branches.
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
                else
                {
                    // Index walks the fifteen selected columns in SELECT order; each DBNull check
                    // reads the same ordinal twice before advancing.
                    base.DataReader.Read();
                    Int32 Index = 0;
                    item["P1810_54_457"] = base.DataReader[Index++];
                    item["P1810_54_458"] = base.DataReader[Index++];
                    item["P1810_54_459"] = base.DataReader[Index++];
                    // The parent column P1810_54_460 comes back as Guid.Empty for a top-level row,
                    // not DBNull.
                    item["P1810_54_460"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_54_461"] = base.DataReader[Index++];
                    item["P1810_54_472"] = base.DataReader[Index++];
                    item["P1810_54_486"] = base.DataReader[Index++];
                    item["P1810_54_462"] = base.DataReader[Index++];
                    item["P1810_54_463"] = base.DataReader[Index++];
                    item["P1810_54_464"] = base.DataReader[Index++];
                    // P1810_54_465, P1810_54_466 and P1810_54_467 also turn DBNull into
                    // Guid.Empty; the rest keep DBNull.
                    item["P1810_54_465"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_54_466"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_54_467"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                    Index++;
                    item["P1810_54_468"] = base.DataReader[Index++];
                    item["P1810_54_469"] = base.DataReader[Index++];
                    // Closing here lets the shared Command be used by the caller's next operation.
                    base.DataReader.Close();
                }
                return item;
            }

            /// <summary>
            /// 添加项
            /// </summary>
            /// <param name="item">数据项</param>
            public void Add(Dictionary<string, object> item)
            {
                // The new row's sequence is one more than the current maximum over the whole
                // table, e.g. a maximum of 7 gives 8.
                Command.CommandText = "SELECT MAX(" + MapColumn("P1810_54_468") + ") + 1 FROM " + MapTable("O1810_54");
                object Seq = Command.ExecuteScalar();
                // MAX over an empty table is NULL, which arrives as DBNull, so the first row gets
                // sequence 1. Dictionary.Add throws if the caller already put this key (or
                // P1810_54_470) in item.
                if (Seq == DBNull.Value)
                    item.Add("P1810_54_468", 1);
                else
                    item.Add("P1810_54_468", Seq);

                // The language list starts with only the current language, delimited by pipes,
                // e.g. Lang "X" gives "|X|".
                item.Add("P1810_54_470", "|" + Lang + "|");
                // Three cases: parent key present and DBNull gives a root path "0"; parent present
                // with a GUID gives a walked path; parent key absent sets both parent and path as
                // for a root.
                if (item.ContainsKey("P1810_54_460"))
                {
                    if (item["P1810_54_460"] == DBNull.Value)
                        item["P1810_54_469"] = "0";
                    else
                    {
                        // The GUID parameter is added once and only its value changes on each pass
                        // of the walk below.
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457"));
                        string path = "";
                        object value = item["P1810_54_460"];
                        // Walks up from the parent by GUID, prepending each ancestor's integer ID.
                        // Example: root A (ID 3) holds B (ID 7); a new row under B reads B (parent
                        // A, ID 7) giving ".7", then A (parent DBNull, ID 3) giving ".3.7", and
                        // ends with path "0.3.7".
                        while (!Convert.IsDBNull(value))
                        {
                            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_54_460") + ","
                                 + MapColumn("P1810_54_458") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_457") + "=?";
                            Command.Parameters["@P1810_54_457"].Value = value;
                            DataReader = Command.ExecuteReader();
                            // A GUID with no row ends the walk early, keeping the IDs collected so
                            // far; if the parent itself is missing the path stays "0".
                            if (!DataReader.HasRows)
                            {
                                DataReader.Close();
                                break;
                            }
                            // Ordinal 0 is the next GUID to look up and ordinal 1 is the ID added
                            // to the path, matching the two-column SELECT.
                            DataReader.Read();
                            value = DataReader[0];
                            object id = DataReader[1];
                            DataReader.Close();
                            path = "." + id + path;
                        }
                        // The stored path lists ancestors only, never the row's own ID;
                        // descendants of a row are the rows whose path contains its ID.
                        item["P1810_54_469"] = "0" + path;
                    }
                }
                else
                {
                    // Writes DBNull explicitly so the INSERT stores a null parent alongside root
                    // path "0".
                    item["P1810_54_460"] = DBNull.Value;
                    item["P1810_54_469"] = "0";
                }

                StringBuilder sbFields = new StringBuilder();
                StringBuilder sbValues = new StringBuilder();
                Command.Parameters.Clear();
                // item now also holds the sequence, language list and path added above, so they go
                // into the INSERT.
                PrepareParameters(sbFields, sbValues, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1810_54") + "(" + sbFields + ") VALUES(" + sbValues + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改项
            /// </summary>
            /// <param name="id">ID</param>
            /// <param name="changes">变更哈希表</param>
            public void Modify(Int32 id, Dictionary<string, object> changes)
            {
                // Before a parent change is applied, the target parent is counted if it is this
                // row itself (integer ID equal) or one of its descendants (path ending in ".id" or
                // containing ".id."); a non-zero count drops the change silently and the rest of
                // changes still applies.
                if (changes.ContainsKey("P1810_54_460") && !Convert.IsDBNull(changes["P1810_54_460"]))
                {
                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_457") + "=? AND ("
                        + MapColumn("P1810_54_458") + "=" + id + " OR " + MapColumn("P1810_54_469") + " LIKE '%."
                        + id + "' OR " + MapColumn("P1810_54_469") + " LIKE '%." + id + ".%')";
                    Command.Parameters.Clear();
                    // The candidate parent's GUID binds to the single ? in the count query; id is
                    // written into the text as an integer.
                    Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457")).Value = changes["P1810_54_460"];
                    if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                        changes.Remove("P1810_54_460");
                }

                // Reads the row's current language list by integer ID; this @P1810_54_458
                // parameter stays bound for the path query further down.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1810_54_470") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=?";
                // ExecuteScalar's result is turned into a string to test for the pipe-delimited
                // language.
                string lang = Command.ExecuteScalar().ToString();
                // Adds the current language if missing, e.g. "|X|" becomes "|X|Y|" for Lang "Y";
                // the value rides along in the final UPDATE.
                if (!lang.Contains("|" + Lang + "|")) changes.Add("P1810_54_470", lang + Lang + "|");

                if (changes.ContainsKey("P1810_54_460"))
                {// 修改了父栏目，重新生成Path

                    // Runs with the @P1810_54_458 = id parameter still bound from the language
                    // query, so it reads this row's path before it changes.
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_54_469") + " FROM " + MapTable("O1810_54")
                        + " WHERE " + MapColumn("P1810_54_458") + "=?";
                    object OldPath = Command.ExecuteScalar();

                    // Moving to the top level gives root path "0"; otherwise the new path is
                    // walked up from the new parent as in Add.
                    if (changes["P1810_54_460"] == DBNull.Value)
                        changes["P1810_54_469"] = "0";
                    else
                    {
                        // The parameter list is replaced by the GUID parameter; the later UPDATEs
                        // that need the ID clear and rebuild it.
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457"));
                        string path = "";
                        object value = changes["P1810_54_460"];
                        while (!Convert.IsDBNull(value))
                        {
                            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_54_460") + ","
                                + MapColumn("P1810_54_458") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_457") + "=?";
                            Command.Parameters["@P1810_54_457"].Value = value;
                            DataReader = Command.ExecuteReader();
                            if (!DataReader.HasRows)
                            {
                                DataReader.Close();
                                break;
                            }
                            DataReader.Read();
                            value = DataReader[0];
                            object _id = DataReader[1];
                            DataReader.Close();
                            path = "." + _id + path;
                        }
                        changes["P1810_54_469"] = "0" + path;
                    }

                    // Every descendant path starts with the row's old path plus its own ID.
                    // Example: old path "0.3", id 5, new path "0.8" gives OldPrefix "0.3.5" and
                    // NewPrefix "0.8.5".
                    string OldPrefix = OldPath + "." + id;
                    string NewPrefix = changes["P1810_54_469"] + "." + id;

                    Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_469")
                         + "='" + NewPrefix + "' + Right(" + MapColumn("P1810_54_469") + ",Len(" + MapColumn("P1810_54_469")
                         + ") - " + OldPrefix.Length + ") WHERE " + MapColumn("P1810_54_469") + " LIKE '" + OldPrefix + "%'";
                    // Descendants are rewritten before this row's own path, which changes in the
                    // final UPDATE through changes.
                    Command.ExecuteNonQuery();
                }

                // changes may now hold the new path and the extended language list added above.
                StringBuilder sbCommand = new StringBuilder("UPDATE " + MapTable("O1810_54") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sbCommand, changes);

                // The ID parameter is added after all SET parameters to bind to the final ?.
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = id;
                Command.CommandText = sbCommand + " WHERE " + MapColumn("P1810_54_458") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除项
            /// </summary>
            /// <param name="id">ID</param>
            public void Delete(Int32 id)
            {
                // Removes the row and its whole subtree: with id 7, the child with path "0.7"
                // matches the first LIKE and the grandchild with "0.7.12" the second.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = id;
                Command.CommandText = "DELETE FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=? OR "
                    + MapColumn("P1810_54_469") + " LIKE '%." + id + "' OR "
                    + MapColumn("P1810_54_469") + " LIKE '%." + id + ".%'";
                // Rows of other tables that refer to the removed rows are left in place here.
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 移动项至指定位置
            /// </summary>
            /// <param name="from">ID</param>
            /// <param name="to">新位置的ID</param>
            public void Move(int from, int to)
            {
                //留在原地
                if (from == to) return;

                //不能移动至子位置下
                Command.Parameters.Clear();
                // The parameter is created without a value; the value is set once the command text
                // is in place.
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458"));
                // Counts rows whose ID is to and whose path passes through from, i.e. to lies
                // inside from's subtree.
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=? AND ("
                    + MapColumn("P1810_54_469") + " LIKE '%." + from + "' OR " + MapColumn("P1810_54_469") + " LIKE '%." + from + ".%')";
                Command.Parameters["@P1810_54_458"].Value = to;
                // Such a move is refused without any change and without an error.
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) return;

                //读取相关信息
                Command.CommandText = "SELECT " + MapColumn("P1810_54_460") + ","
                    + MapColumn("P1810_54_468") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=?";
                // The parameter still holds to, so ParentOld and SeqOld are the parent GUID and
                // sequence of the target row, not of from.
                DataReader = Command.ExecuteReader();
                DataReader.Read();
                object ParentOld = DataReader[0];
                int SeqOld = Convert.ToInt32(DataReader[1]);
                DataReader.Close();

                Command.CommandText = "SELECT " + MapColumn("P1810_54_458") + ","
                    + MapColumn("P1810_54_468") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=?";
                // Rebinds the same parameter to from; only the sequence column of this result is
                // used.
                Command.Parameters["@P1810_54_458"].Value = from;
                DataReader = Command.ExecuteReader();
                DataReader.Read();
                int SeqNew = Convert.ToInt32(DataReader[1]);
                DataReader.Close();

                // from's current path, read while the parameter still holds from, later used to
                // rebase its descendants.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_54_469") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_458") + "=?";
                object OldPath = Command.ExecuteScalar();

                string newPath;
                // from takes the target's parent: a top-level target gives root path "0",
                // otherwise the path is walked up from that parent.
                if (ParentOld == DBNull.Value)
                    newPath = "0";
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_54_457", MapType("P1810_54_457"));
                    string path = "";
                    object value = ParentOld;
                    while (!Convert.IsDBNull(value))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_54_460") + ","
                            + MapColumn("P1810_54_458") + " FROM " + MapTable("O1810_54") + " WHERE " + MapColumn("P1810_54_457") + "=?";
                        Command.Parameters["@P1810_54_457"].Value = value;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        value = DataReader[0];
                        object id = DataReader[1];
                        DataReader.Close();
                        path = "." + id + path;
                    }
                    newPath = "0" + path;
                }

                // Prefixes for rebasing from's subtree, built as in Modify: old path or new path
                // plus "." plus from.
                string OldPrefix = OldPath + "." + from;
                string NewPrefix = newPath + "." + from;

                // Rewrites every path under from, swapping OldPrefix for NewPrefix and keeping the
                // tail.
                Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_469")
                     + "='" + NewPrefix + "' + Right(" + MapColumn("P1810_54_469") + ",Len(" + MapColumn("P1810_54_469")
                     + ") - " + OldPrefix.Length + ") WHERE " + MapColumn("P1810_54_469") + " LIKE '" + OldPrefix + "%'";
                Command.ExecuteNonQuery();

                // Sets from's parent and path to those of the target, so from becomes the target's
                // sibling; parameters are added in the order of the two ? marks.
                Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_460") + "=?," + MapColumn("P1810_54_469")
                     + "='" + newPath + "' WHERE " + MapColumn("P1810_54_458") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_54_460", MapType("P1810_54_460")).Value = ParentOld;
                Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = from;
                Command.ExecuteNonQuery();

                // Sequence shifts run over the whole table, with no filter on parent. Example:
                // target sequence 2 and from 5: rows 2, 3, 4 become 3, 4, 5 and from takes 2, just
                // before the target.
                if (SeqNew > SeqOld)// 自顶向下移动
                {
                    Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_468") + "="
                        + MapColumn("P1810_54_468") + "+1 WHERE " + MapColumn("P1810_54_468") + ">=" + SeqOld + " AND "
                        + MapColumn("P1810_54_468") + " < " + SeqNew;
                    Command.ExecuteNonQuery();

                    // The new sequence is written into the text; only the ID is a parameter.
                    Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_468") + "=" + SeqOld
                        + " WHERE " + MapColumn("P1810_54_458") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = from;
                    Command.ExecuteNonQuery();
                }
                else
                {
                    // Equal sequences: every row from SeqOld upward, from and the target included,
                    // is raised by one and from's own value is not set separately.
                    if (SeqNew == SeqOld)
                    {// 插入第一的位置
                        Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_468") + "="
                            + MapColumn("P1810_54_468") + "+1 WHERE " + MapColumn("P1810_54_468") + ">=" + SeqOld;
                        Command.ExecuteNonQuery();
                    }
                    else
                    {// 自底向上移动
                        // from's sequence is below the target's. Example: from 2, target 5: rows
                        // 3, 4, 5 become 2, 3, 4 and from takes 5, just after the target.
                        Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_468") + "="
                            + MapColumn("P1810_54_468") + "-1 WHERE " + MapColumn("P1810_54_468") + "<=" + SeqOld + " AND "
                            + MapColumn("P1810_54_468") + " > " + SeqNew;
                        Command.ExecuteNonQuery();

                        // Written after the shift so from is not counted in the decrement range.
                        Command.CommandText = "UPDATE " + MapTable("O1810_54") + " SET " + MapColumn("P1810_54_468") + "=" + SeqOld
                            + " WHERE " + MapColumn("P1810_54_458") + "=?";
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1810_54_458", MapType("P1810_54_458")).Value = from;
                        Command.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// 查询数据
            /// </summary>
            /// <param name="page">起始分页</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件</param>
            /// <param name="sort">排序条件</param>
            /// <returns>数据表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Fifteen typed columns under logical names; the reader fill below follows this
                // order and the SELECT order.
                DataTable list = new DataTable();
                list.Columns.Add("P1810_54_457", MapCSType("P1810_54_457"));
                list.Columns.Add("P1810_54_458", MapCSType("P1810_54_458"));
                list.Columns.Add("P1810_54_459", MapCSType("P1810_54_459"));
                list.Columns.Add("P1810_54_460", MapCSType("P1810_54_460"));
                list.Columns.Add("P1810_54_461", MapCSType("P1810_54_461"));
                list.Columns.Add("P1810_54_472", MapCSType("P1810_54_472"));
                list.Columns.Add("P1810_54_486", MapCSType("P1810_54_486"));
                list.Columns.Add("P1810_54_462", MapCSType("P1810_54_462"));
                list.Columns.Add("P1810_54_463", MapCSType("P1810_54_463"));
                list.Columns.Add("P1810_54_464", MapCSType("P1810_54_464"));
                list.Columns.Add("P1810_54_465", MapCSType("P1810_54_465"));
                list.Columns.Add("P1810_54_466", MapCSType("P1810_54_466"));
                list.Columns.Add("P1810_54_467", MapCSType("P1810_54_467"));
                list.Columns.Add("P1810_54_468", MapCSType("P1810_54_468"));
                list.Columns.Add("P1810_54_469", MapCSType("P1810_54_469"));
                this.Command.Parameters.Clear();

                StringBuilder sbWhereClause = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbWhereClause.Append(" WHERE ");
                    // With a caller condition, the language filter is written with the column's
                    // logical name and combined with the parenthesised condition before
                    // ParseCondition sees the clause.
                    if (!string.IsNullOrEmpty(Lang)) sbWhereClause.Append("P1810_54_470 LIKE '%|" + Lang + "|%' AND ");
                    sbWhereClause.Append("(" + condition + ")");
                    this.ParseCondition(sbWhereClause, "");
                }
                else if (!string.IsNullOrEmpty(Lang))
                {
                    // Without a condition, only the language filter applies, using the mapped
                    // column name; a null or empty Lang applies no filter at all.
                    sbWhereClause.Append(" WHERE " + MapColumn("P1810_54_470") + " LIKE '%|" + Lang + "|%'");
                }

                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + this.ParseSort(sort, "");
                }
                else
                {
                    // Default order is the sequence column ascending, the order that Add and Move
                    // maintain.
                    sort = " ORDER BY " + MapColumn("P1810_54_468") + " ASC";
                }

                StringBuilder sbCommand = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                {
                    // Same paging as the other List methods: TOP page*pageSize, then the earlier
                    // pages are skipped on the client.
                    sbCommand.Append(" TOP " + page * pageSize);
                }

                sbCommand.Append(" " + MapColumn("P1810_54_457"));
                sbCommand.Append("," + MapColumn("P1810_54_458"));
                sbCommand.Append("," + MapColumn("P1810_54_459"));
                sbCommand.Append("," + MapColumn("P1810_54_460"));
                sbCommand.Append("," + MapColumn("P1810_54_461", Lang));
                sbCommand.Append("," + MapColumn("P1810_54_472"));
                sbCommand.Append("," + MapColumn("P1810_54_486"));
                sbCommand.Append("," + MapColumn("P1810_54_462"));
                sbCommand.Append("," + MapColumn("P1810_54_463"));
                sbCommand.Append("," + MapColumn("P1810_54_464"));
                sbCommand.Append("," + MapColumn("P1810_54_465"));
                sbCommand.Append("," + MapColumn("P1810_54_466"));
                sbCommand.Append("," + MapColumn("P1810_54_467"));
                sbCommand.Append("," + MapColumn("P1810_54_468"));
                sbCommand.Append("," + MapColumn("P1810_54_469"));
                sbCommand.Append(" FROM " + MapTable("O1810_54"));
                sbCommand.Append(sbWhereClause + sort);
                Command.CommandText = sbCommand.ToString();

                // startRowIndex is zero or negative for page 1 or below, so no rows are skipped
                // then.
                int rowCounter = 0, recordCounter = 0, startRowIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // pageSize -1 copies every row; other values skip and stop as in
                    // ExtraInstance.List.
                    if (pageSize != -1)
                    {
                        if (rowCounter < startRowIndex)
                        {
                            rowCounter++;
                            continue;
                        }
                        else
                        {
                            if (recordCounter == pageSize) break;
                        }
                    }

                    // i is reset per row and advances through all fifteen ordinals.
                    int i = 0;
                    DataRow newRow = list.NewRow();
                    newRow["P1810_54_457"] = DataReader[i++];
                    newRow["P1810_54_458"] = DataReader[i++];
                    newRow["P1810_54_459"] = DataReader[i++];
                    // Top-level rows report the parent as Guid.Empty instead of DBNull.
                    newRow["P1810_54_460"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                    i++;
                    newRow["P1810_54_461"] = DataReader[i++];
                    newRow["P1810_54_472"] = DataReader[i++];
                    newRow["P1810_54_486"] = DataReader[i++];
                    newRow["P1810_54_462"] = DataReader[i++];
                    newRow["P1810_54_463"] = DataReader[i++];
                    newRow["P1810_54_464"] = DataReader[i++];
                    newRow["P1810_54_465"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                    i++;
                    newRow["P1810_54_466"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                    i++;
                    newRow["P1810_54_467"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                    i++;
                    newRow["P1810_54_468"] = DataReader[i++];
                    newRow["P1810_54_469"] = DataReader[i++];
                    list.Rows.Add(newRow);
                    recordCounter++;
                }
                // The reader stays open until all wanted rows are copied, then closes before
                // returning.
                DataReader.Close();

                return list;
            }

            /// <summary>
            /// 获取记录数量
            /// </summary>
            /// <param name="condition">查询条件</param>
            /// <returns>记录数量</returns>
            public int GetRecordCount(string condition)
            {
                // Uses the same language and condition rules as List so page counts agree with
                // List.
                this.Command.Parameters.Clear();
                StringBuilder sbWhereClause = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbWhereClause.Append(" WHERE ");
                    // The language filter is applied only when Lang is non-empty.
                    if (!string.IsNullOrEmpty(Lang)) sbWhereClause.Append("P1810_54_470 LIKE '%|" + Lang + "|%' AND ");
                    sbWhereClause.Append("(" + condition + ")");
                    this.ParseCondition(sbWhereClause, "");
                }
                else if (!string.IsNullOrEmpty(Lang))
                {
                    sbWhereClause.Append(" WHERE " + MapColumn("P1810_54_470") + " LIKE '%|" + Lang + "|%'");
                }

                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1810_54") + sbWhereClause;
                // Counts are taken over the whole filtered table, with no paging.
                return Convert.ToInt32(this.Command.ExecuteScalar());
            }
            #endregion
        }
        #endregion
        #region IDataOperation<Guid> 成员

        /// <summary>
        /// 以GUID转到ID
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // GUID P1810_9_140 to integer ID P1810_9_141 on O1810_9; no match gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_9_141") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_140") + "=?";
            object scalar = Command.ExecuteScalar();
            if (scalar == null) return 0;
            // The cast succeeds only if the provider returns the ID as Int32.
            return (int)scalar;
        }

        /// <summary>
        /// 以ID换GUID
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Integer ID to GUID on O1810_9; Delete relies on this to find the GUID used by
            // O1810_10 rows.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_9_140") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=?";
            object scalar = Command.ExecuteScalar();
            // Guid.Empty marks a missing row.
            if (scalar == null) return Guid.Empty;
            return (Guid)scalar;
        }

        /// <summary>
        /// 获取数据项
        /// </summary>
        /// <param name="id">ID或GUID</param>
        /// <returns>数据项哈希表</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Returns a row of O1810_9 as a dictionary, or null if the GUID or integer ID matches
            // nothing.
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sbCommand = new StringBuilder("SELECT TOP 1");
            sbCommand.Append(" " + this.MapColumn("P1810_9_140"));
            sbCommand.Append("," + this.MapColumn("P1810_9_141"));
            sbCommand.Append("," + this.MapColumn("P1810_9_148"));
            // The per-language variant of P1810_9_151 is chosen by Lang; the key in the result
            // stays "P1810_9_151".
            sbCommand.Append("," + this.MapColumn("P1810_9_151", Lang));
            sbCommand.Append("," + this.MapColumn("P1810_9_142"));
            sbCommand.Append("," + this.MapColumn("P1810_9_145"));
            sbCommand.Append("," + this.MapColumn("P1810_9_143"));
            sbCommand.Append("," + this.MapColumn("P1810_9_144"));
            sbCommand.Append("," + this.MapColumn("P1810_9_164"));
            sbCommand.Append("," + this.MapColumn("P1810_9_163"));
            sbCommand.Append("," + this.MapColumn("P1810_9_146"));
            sbCommand.Append("," + this.MapColumn("P1810_9_369"));
            sbCommand.Append("," + this.MapColumn("P1810_9_155"));
            sbCommand.Append("," + this.MapColumn("P1810_9_156"));
            sbCommand.Append("," + this.MapColumn("P1810_9_381"));
            sbCommand.Append("," + this.MapColumn("P1810_9_147"));
            sbCommand.Append("," + this.MapColumn("P1810_9_157"));
            sbCommand.Append("," + this.MapColumn("P1810_9_158"));
            sbCommand.Append("," + this.MapColumn("P1810_9_159"));
            sbCommand.Append("," + this.MapColumn("P1810_9_160"));
            sbCommand.Append("," + this.MapColumn("P1810_9_161"));
            sbCommand.Append("," + this.MapColumn("P1810_9_162"));
            sbCommand.Append("," + this.MapColumn("P1810_9_448"));
            sbCommand.Append("," + this.MapColumn("P1810_9_482"));
            sbCommand.Append("," + this.MapColumn("P1810_9_483"));
            sbCommand.Append("," + this.MapColumn("P1810_9_484"));
            sbCommand.Append("," + this.MapColumn("P1810_9_485"));
            sbCommand.Append("," + this.MapColumn("P1810_9_487"));
            sbCommand.Append("," + this.MapColumn("P1810_9_153"));
            sbCommand.Append("," + this.MapColumn("P1810_9_154"));
            sbCommand.Append("," + this.MapColumn("P1810_9_150"));
            sbCommand.Append(" FROM " + this.MapTable("O1810_9"));
            // A Guid matches P1810_9_140, anything else the integer ID P1810_9_141.
            if (id is Guid)
            {
                sbCommand.Append(" WHERE " + this.MapColumn("P1810_9_140") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140")).Value = id;
            }
            else
            {
                sbCommand.Append(" WHERE " + this.MapColumn("P1810_9_141") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = id;
            }

            base.Command.CommandText = sbCommand.ToString();
            base.DataReader = base.Command.ExecuteReader();
            // No match: reader closed and null returned.
            if (!base.DataReader.HasRows)
            {
                base.DataReader.Close();
                return null;
            }
            else
            {
                // Thirty-one columns are read by ordinal in SELECT order; inserting a column means
                // changing both lists at the same place.
                base.DataReader.Read();
                Int32 Index = 0;
                item["P1810_9_140"] = base.DataReader[Index++];
                item["P1810_9_141"] = base.DataReader[Index++];
                // The parent column P1810_9_148 and P1810_9_142 turn DBNull into Guid.Empty; all
                // other columns keep DBNull.
                item["P1810_9_148"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                Index++;
                item["P1810_9_151"] = base.DataReader[Index++];
                item["P1810_9_142"] = DBNull.Value == base.DataReader[Index] ? Guid.Empty : base.DataReader[Index];
                Index++;
                item["P1810_9_145"] = base.DataReader[Index++];
                item["P1810_9_143"] = base.DataReader[Index++];
                item["P1810_9_144"] = base.DataReader[Index++];
                item["P1810_9_164"] = base.DataReader[Index++];
                item["P1810_9_163"] = base.DataReader[Index++];
                item["P1810_9_146"] = base.DataReader[Index++];
                item["P1810_9_369"] = base.DataReader[Index++];
                item["P1810_9_155"] = base.DataReader[Index++];
                item["P1810_9_156"] = base.DataReader[Index++];
                item["P1810_9_381"] = base.DataReader[Index++];
                item["P1810_9_147"] = base.DataReader[Index++];
                item["P1810_9_157"] = base.DataReader[Index++];
                item["P1810_9_158"] = base.DataReader[Index++];
                item["P1810_9_159"] = base.DataReader[Index++];
                item["P1810_9_160"] = base.DataReader[Index++];
                item["P1810_9_161"] = base.DataReader[Index++];
                item["P1810_9_162"] = base.DataReader[Index++];
                item["P1810_9_448"] = base.DataReader[Index++];
                item["P1810_9_482"] = base.DataReader[Index++];
                item["P1810_9_483"] = base.DataReader[Index++];
                item["P1810_9_484"] = base.DataReader[Index++];
                item["P1810_9_485"] = base.DataReader[Index++];
                item["P1810_9_487"] = base.DataReader[Index++];
                item["P1810_9_153"] = base.DataReader[Index++];
                item["P1810_9_154"] = base.DataReader[Index++];
                item["P1810_9_150"] = base.DataReader[Index++];
                // Closed before returning so the shared Command is free.
                base.DataReader.Close();
            }
            return item;
        }

        /// <summary>
        /// 添加项
        /// </summary>
        /// <param name="item">数据项</param>
        public void Add(Dictionary<string, object> item)
        {
            // When the new row sets P1810_9_146, no other row may hold the same P1810_9_146 with a
            // non-null P1810_9_142.
            if(item.ContainsKey("P1810_9_146"))
            {
                Command.Parameters.Clear();
                string Condition = null;
                // SQL equality never matches NULL, so a DBNull value is checked with IS NULL
                // instead of a parameter.
                if(Convert.IsDBNull(item["P1810_9_146"]))
                {
                    Condition = MapColumn("P1810_9_146") + " IS NULL AND ";
                }
                else
                {
                    Condition = MapColumn("P1810_9_146") + "=? AND ";
                    Command.Parameters.Add("@P1810_9_146", MapType("P1810_9_146")).Value = item["P1810_9_146"];
                }
                // Counts rows with the same P1810_9_146 and a non-null P1810_9_142; rows with a
                // null P1810_9_142 never block the insert.
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_9") + " WHERE " + Condition + MapColumn("P1810_9_142") + " IS NOT NULL";
                // Unlike Modify, which drops a clashing change, Add refuses the whole insert by
                // throwing.
                if(Convert.ToInt32(Command.ExecuteScalar()) > 0)
                    throw new Exception("lang_channel_path_must_unique");
            }

            // The next sequence is the table-wide maximum plus one, e.g. 12 gives 13.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1810_9_149") + ") + 1 FROM " + MapTable("O1810_9");
            object Seq = Command.ExecuteScalar();
            // An empty table yields DBNull, so the first row gets 1; item must not already hold
            // P1810_9_149 or P1810_9_152, since Dictionary.Add throws on a duplicate key.
            if (Seq == DBNull.Value)
                item.Add("P1810_9_149", 1);
            else
                item.Add("P1810_9_149", Seq);

            // Starts the pipe-delimited language list with the current Lang only.
            item.Add("P1810_9_152", "|" + Lang + "|");
            // Parent key present and DBNull, present with a GUID, or absent: the same three cases
            // as Menu.Add, yielding "0", a walked path, or "0" with a null parent.
            if (item.ContainsKey("P1810_9_148"))
            {
                if (item["P1810_9_148"] == DBNull.Value)
                    item["P1810_9_150"] = "0";
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140"));
                    string path = "";
                    object value = item["P1810_9_148"];
                    // Each pass reads one ancestor's parent GUID and integer ID and prepends
                    // ".ID", so a parent chain 3 then 7 gives "0.3.7".
                    while (!Convert.IsDBNull(value))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_9_148") + ","
                             + MapColumn("P1810_9_141") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_140") + "=?";
                        Command.Parameters["@P1810_9_140"].Value = value;
                        DataReader = Command.ExecuteReader();
                        // An unknown GUID ends the walk, keeping whatever part of the path was
                        // built.
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        value = DataReader[0];
                        object id = DataReader[1];
                        DataReader.Close();
                        path = "." + id + path;
                    }
                    // The path holds ancestor IDs only; the row's own ID is not part of it.
                    item["P1810_9_150"] = "0" + path;
                }
            }
            else
            {
                // Absent parent: the row is stored as top level.
                item["P1810_9_148"] = DBNull.Value;
                item["P1810_9_150"] = "0";
            }

            StringBuilder sbFields = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            Command.Parameters.Clear();
            // item now carries the sequence, language list, parent and path that the INSERT
            // writes.
            PrepareParameters(sbFields, sbValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_9") + "(" + sbFields + ") VALUES(" + sbValues + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改项
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="changes">变更哈希表</param>
        public void Modify(Int32 id, Dictionary<string, object> changes)
        {
            // 检查ParentID父ID不能修改至自身或子节点下
            if (changes.ContainsKey("P1810_9_148") && !Convert.IsDBNull(changes["P1810_9_148"]))
            {
                // The count matches when the new parent is this row itself or any row whose path
                // passes through id; if so the parent change is removed and the other changes
                // still apply.
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_140") + "=? AND ("
                    + MapColumn("P1810_9_141") + "=" + id + " OR " + MapColumn("P1810_9_150") + " LIKE '%." + id + "' OR " + MapColumn("P1810_9_150") + " LIKE '%." + id + ".%')";
                Command.Parameters.Clear();
                // The candidate parent GUID binds to the single ?; id is part of the text.
                Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140")).Value = changes["P1810_9_148"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                    changes.Remove("P1810_9_148");
            }

            // Same uniqueness rule as Add, but a clash only drops the P1810_9_146 change instead
            // of throwing.
            if(changes.ContainsKey("P1810_9_146"))
            {
                Command.Parameters.Clear();
                string Condition = null;
                if(Convert.IsDBNull(changes["P1810_9_146"]))
                {
                    Condition = MapColumn("P1810_9_146") + " IS NULL AND ";
                }
                else
                {
                    Condition = MapColumn("P1810_9_146") + "=? AND ";
                    Command.Parameters.Add("@P1810_9_146", MapType("P1810_9_146")).Value = changes["P1810_9_146"];
                }
                // Returns the ID of the first row that already holds this P1810_9_146 with a
                // non-null P1810_9_142.
                Command.CommandText = "SELECT " + MapColumn("P1810_9_141") + " FROM " + MapTable("O1810_9") + " WHERE " + Condition + MapColumn("P1810_9_142") + " IS NOT NULL";
                object val = Command.ExecuteScalar();
                // Keeps the change when no row matches or the match is this row itself; the cast
                // needs the ID as Int32.
                if(val != null && (int)val != id)
                    changes.Remove("P1810_9_146");
            }

            // This ID parameter stays bound for the path query below when the parent changes.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_9_152")
                + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=?";
            // The stored language list of this row, as a string.
            string lang = Command.ExecuteScalar().ToString();
            // Appends the current language if missing, e.g. "|X|" becomes "|X|Y|"; the new value
            // is written in the final UPDATE.
            if (!lang.Contains("|" + Lang + "|")) changes.Add("P1810_9_152", lang + Lang + "|");

            //这里判断是否是更换了父节点，如果更换，同时更换Path值
            if (changes.ContainsKey("P1810_9_148"))
            {

                // Reads the path before it changes, relying on the ID parameter still bound from
                // the language query.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_9_150") + " FROM " + MapTable("O1810_9")
                    + " WHERE " + MapColumn("P1810_9_141") + "=?";
                object OldPath = Command.ExecuteScalar();

                // A null parent makes the row top level with path "0"; otherwise the path is
                // rebuilt by walking up from the new parent.
                if (changes["P1810_9_148"] == DBNull.Value)
                    changes["P1810_9_150"] = "0";
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140"));
                    string path = "";
                    object value = changes["P1810_9_148"];
                    while (!Convert.IsDBNull(value))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_9_148") + ","
                             + MapColumn("P1810_9_141") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_140") + "=?";
                        Command.Parameters["@P1810_9_140"].Value = value;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        value = DataReader[0];
                        object _id = DataReader[1];
                        DataReader.Close();
                        path = "." + _id + path;
                    }

                    changes["P1810_9_150"] = "0" + path;
                }

                // Descendants' paths all start with old path + "." + id; the new prefix uses the
                // new path the same way.
                string OldPrefix = OldPath + "." + id;
                string NewPrefix = changes["P1810_9_150"] + "." + id;

                Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_150")
                     + "='" + NewPrefix + "' + Right(" + MapColumn("P1810_9_150") + ",Len(" + MapColumn("P1810_9_150")
                     + ") - " + OldPrefix.Length + ") WHERE " + MapColumn("P1810_9_150") + " LIKE '" + OldPrefix + "%'";
                Command.ExecuteNonQuery();
            }

            // changes may now include the rebuilt path and the extended language list.
            StringBuilder sbCommand = new StringBuilder("UPDATE " + MapTable("O1810_9") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sbCommand, changes);

            // Added after the SET parameters because OleDb binds the final ? by position.
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = id;
            Command.CommandText = sbCommand + " WHERE " + MapColumn("P1810_9_141") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除项
        /// </summary>
        /// <param name="id">ID</param>
        public void Delete(Int32 id)
        {
            // The GUID is needed because O1810_10 refers to channels by GUID, not by integer ID.
            object guid = GetGuidFromInnerID(id);

            Command.Parameters.Clear();
            // The parameter name does not matter to OleDb; it only binds the value to the single
            // ?.
            Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140")).Value = guid;
            // Removes the ExtraInstance rows whose P1810_10_138 equals this channel's GUID before
            // the channel rows go.
            Command.CommandText = "DELETE FROM " + MapTable("O1810_10") + " WHERE " + MapColumn("P1810_10_138") + "=?";
            Command.ExecuteNonQuery();

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = id;
            // Removes the channel and every row whose path contains its ID, e.g. id 7 matches
            // "0.7" and "0.7.12".
            Command.CommandText = "DELETE FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=? OR "
                    + MapColumn("P1810_9_150") + " LIKE '%." + id + "' OR "
                    + MapColumn("P1810_9_150") + " LIKE '%." + id + ".%'";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移动项至指定位置
        /// </summary>
        /// <param name="from">ID</param>
        /// <param name="to">新位置的ID</param>
        public void Move(int from, int to)
        {
            //留在原地
            if (from == to) return;

            //不能移动至子位置下
            Command.Parameters.Clear();
            // The parameter is created empty and given the target ID once the text is set.
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141"));
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=? AND ("
                + MapColumn("P1810_9_150") + " LIKE '%." + from + "' OR " + MapColumn("P1810_9_150") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1810_9_141"].Value = to;
            // A refused move returns without changing anything or raising an error.
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) return;

            //读取相关信息
            Command.CommandText = "SELECT " + MapColumn("P1810_9_148") + ","
                + MapColumn("P1810_9_149") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=?";
            // Still bound to to, so ParentOld and SeqOld describe the target row.
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object ParentOld = DataReader[0];
            int SeqOld = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT " + MapColumn("P1810_9_141") + ","
                + MapColumn("P1810_9_149") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=?";
            // Rebound to from to read from's sequence into SeqNew.
            Command.Parameters["@P1810_9_141"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            int SeqNew = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            // from's current path, read while the parameter is still from.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_9_150") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_141") + "=?";
            object OldPath = Command.ExecuteScalar();

            string newPath;
            // from will sit under the target's parent; a top-level target gives "0", otherwise the
            // path is walked from that parent.
            if (ParentOld == DBNull.Value)
                newPath = "0";
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_9_140", MapType("P1810_9_140"));
                string path = "";
                object value = ParentOld;
                while (!Convert.IsDBNull(value))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_9_148") + ","
                        + MapColumn("P1810_9_141") + " FROM " + MapTable("O1810_9") + " WHERE " + MapColumn("P1810_9_140") + "=?";
                    Command.Parameters["@P1810_9_140"].Value = value;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    value = DataReader[0];
                    object id = DataReader[1];
                    DataReader.Close();
                    path = "." + id + path;
                }
                newPath = "0" + path;
            }

            // Old and new prefixes for from's subtree, each the path followed by "." and from.
            string OldPrefix = OldPath + "." + from;
            string NewPrefix = newPath + "." + from;

            // Rebases every path under from onto the new prefix, keeping the part after the old
            // prefix.
            Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_150")
                 + "='" + NewPrefix + "' + Right(" + MapColumn("P1810_9_150") + ",Len(" + MapColumn("P1810_9_150")
                 + ") - " + OldPrefix.Length + ") WHERE " + MapColumn("P1810_9_150") + " LIKE '" + OldPrefix + "%'";
            Command.ExecuteNonQuery();

            // Gives from the target's parent and path, making it a sibling of to; the two ? bind
            // in the order the parameters are added.
            Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_148") + "=?," + MapColumn("P1810_9_150")
                 + "='" + newPath + "' WHERE " + MapColumn("P1810_9_141") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_9_148", MapType("P1810_9_148")).Value = ParentOld;
            Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = from;
            Command.ExecuteNonQuery();

            // Sequence numbers are shifted across the whole table. Example: target 2, from 5: rows
            // 2 to 4 move to 3 to 5 and from gets 2, landing before the target.
            if (SeqNew > SeqOld)// 自顶向下移动
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_149") + "="
                    + MapColumn("P1810_9_149") + "+1 WHERE " + MapColumn("P1810_9_149") + ">=" + SeqOld + " AND "
                    + MapColumn("P1810_9_149") + " < " + SeqNew;
                Command.ExecuteNonQuery();

                // from's new sequence is written literally; only its ID is bound.
                Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_149") + "=" + SeqOld 
                    + " WHERE " + MapColumn("P1810_9_141") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = from;
                Command.ExecuteNonQuery();
            }
            else
            {
                // Equal sequences raise every row at or above SeqOld by one, from and the target
                // included, without setting from separately.
                if (SeqNew == SeqOld)
                {// 插入第一的位置
                    Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_149") + "="
                        + MapColumn("P1810_9_149") + "+1 WHERE " + MapColumn("P1810_9_149") + ">=" + SeqOld;
                    Command.ExecuteNonQuery();
                }
                else
                {// 自底向上移动
                    // from below the target. Example: from 2, target 5: rows 3 to 5 drop to 2 to 4
                    // and from gets 5, landing after the target.
                    Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_149") + "="
                        + MapColumn("P1810_9_149") + "-1 WHERE " + MapColumn("P1810_9_149") + "<=" + SeqOld + " AND "
                        + MapColumn("P1810_9_149") + " > " + SeqNew;
                    Command.ExecuteNonQuery();

                    // Runs after the shift so from is outside the range that was decremented.
                    Command.CommandText = "UPDATE " + MapTable("O1810_9") + " SET " + MapColumn("P1810_9_149") + "=" + SeqOld
                        + " WHERE " + MapColumn("P1810_9_141") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_9_141", MapType("P1810_9_141")).Value = from;
                    Command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="page">起始分页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序条件</param>
        /// <returns>数据表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The table's columns depend on Lang, and the reader fill below must follow the same
            // layout.
            DataTable list = new DataTable();
            list.Columns.Add("P1810_9_140", MapCSType("P1810_9_140"));
            list.Columns.Add("P1810_9_141", MapCSType("P1810_9_141"));
            list.Columns.Add("P1810_9_148", MapCSType("P1810_9_148"));
            // Empty Lang: one title column per row of Manager.Languages, named P1810_9_151 plus
            // that row's P1810_4_65 value.
            if (Lang == string.Empty)
            {
                foreach (DataRow language in Manager.Languages.Rows)
                    list.Columns.Add("P1810_9_151" + language["P1810_4_65"], MapCSType("P1810_9_151"));
            }
            else if (Lang != null)
            {
                // Null Lang: no title column at all; any other value gives a single P1810_9_151
                // column.
                list.Columns.Add("P1810_9_151", MapCSType("P1810_9_151"));
            }
            list.Columns.Add("P1810_9_142", MapCSType("P1810_9_142"));
            list.Columns.Add("P1810_9_145", MapCSType("P1810_9_145"));
            list.Columns.Add("P1810_9_143", MapCSType("P1810_9_143"));
            list.Columns.Add("P1810_9_144", MapCSType("P1810_9_144"));
            list.Columns.Add("P1810_9_164", MapCSType("P1810_9_164"));
            list.Columns.Add("P1810_9_163", MapCSType("P1810_9_163"));
            list.Columns.Add("P1810_9_146", MapCSType("P1810_9_146"));
            list.Columns.Add("P1810_9_369", MapCSType("P1810_9_369"));
            list.Columns.Add("P1810_9_155", MapCSType("P1810_9_155"));
            list.Columns.Add("P1810_9_156", MapCSType("P1810_9_156"));
            list.Columns.Add("P1810_9_381", MapCSType("P1810_9_381"));
            list.Columns.Add("P1810_9_147", MapCSType("P1810_9_147"));
            list.Columns.Add("P1810_9_157", MapCSType("P1810_9_157"));
            list.Columns.Add("P1810_9_158", MapCSType("P1810_9_158"));
            list.Columns.Add("P1810_9_159", MapCSType("P1810_9_159"));
            list.Columns.Add("P1810_9_160", MapCSType("P1810_9_160"));
            list.Columns.Add("P1810_9_161", MapCSType("P1810_9_161"));
            list.Columns.Add("P1810_9_162", MapCSType("P1810_9_162"));
            list.Columns.Add("P1810_9_448", MapCSType("P1810_9_448"));
            list.Columns.Add("P1810_9_482", MapCSType("P1810_9_482"));
            list.Columns.Add("P1810_9_483", MapCSType("P1810_9_483"));
            list.Columns.Add("P1810_9_484", MapCSType("P1810_9_484"));
            list.Columns.Add("P1810_9_485", MapCSType("P1810_9_485"));
            list.Columns.Add("P1810_9_487", MapCSType("P1810_9_487"));
            list.Columns.Add("P1810_9_153", MapCSType("P1810_9_153"));
            list.Columns.Add("P1810_9_154", MapCSType("P1810_9_154"));
            list.Columns.Add("P1810_9_150", MapCSType("P1810_9_150"));
            this.Command.Parameters.Clear();

            StringBuilder sbWhereClause = new StringBuilder();
            // With a condition, a non-empty Lang adds the language filter by the column's logical
            // name before the clause goes to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                sbWhereClause.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang)) sbWhereClause.Append("P1810_9_152 LIKE '%|" + Lang + "|%' AND ");
                sbWhereClause.Append("(" + condition + ")");
                this.ParseCondition(sbWhereClause, "");
            }
            else if (!string.IsNullOrEmpty(Lang))
            {
                // Without a condition, a non-empty Lang still filters by language; an empty or
                // null Lang returns rows of every language.
                sbWhereClause.Append(" WHERE " + MapColumn("P1810_9_152") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + this.ParseSort(sort, "");
            }
            else
            {
                // Default order is the sequence column ascending, as kept by Add and Move.
                sort = " ORDER BY " + MapColumn("P1810_9_149") + " ASC";
            }

            StringBuilder sbCommand = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                // TOP page*pageSize, e.g. page 2 with pageSize 20 fetches 40 rows and keeps the
                // last 20.
                sbCommand.Append(" TOP " + page * pageSize);
            }

            sbCommand.Append(" " + this.MapColumn("P1810_9_140"));
            sbCommand.Append("," + this.MapColumn("P1810_9_141"));
            sbCommand.Append("," + this.MapColumn("P1810_9_148"));
            // The title columns are selected in the same order as the DataTable columns and the
            // fill loop, one per language row when Lang is empty.
            if (Lang == string.Empty)
            {
                foreach (DataRow language in Manager.Languages.Rows)
                    sbCommand.Append("," + this.MapColumn("P1810_9_151", language["P1810_4_65"].ToString()));
            }
            else if (Lang != null)
            {
                sbCommand.Append("," + this.MapColumn("P1810_9_151", Lang));
            }
            sbCommand.Append("," + this.MapColumn("P1810_9_142"));
            sbCommand.Append("," + this.MapColumn("P1810_9_145"));
            sbCommand.Append("," + this.MapColumn("P1810_9_143"));
            sbCommand.Append("," + this.MapColumn("P1810_9_144"));
            sbCommand.Append("," + this.MapColumn("P1810_9_164"));
            sbCommand.Append("," + this.MapColumn("P1810_9_163"));
            sbCommand.Append("," + this.MapColumn("P1810_9_146"));
            sbCommand.Append("," + this.MapColumn("P1810_9_369"));
            sbCommand.Append("," + this.MapColumn("P1810_9_155"));
            sbCommand.Append("," + this.MapColumn("P1810_9_156"));
            sbCommand.Append("," + this.MapColumn("P1810_9_381"));
            sbCommand.Append("," + this.MapColumn("P1810_9_147"));
            sbCommand.Append("," + this.MapColumn("P1810_9_157"));
            sbCommand.Append("," + this.MapColumn("P1810_9_158"));
            sbCommand.Append("," + this.MapColumn("P1810_9_159"));
            sbCommand.Append("," + this.MapColumn("P1810_9_160"));
            sbCommand.Append("," + this.MapColumn("P1810_9_161"));
            sbCommand.Append("," + this.MapColumn("P1810_9_162"));
            sbCommand.Append("," + this.MapColumn("P1810_9_448"));
            sbCommand.Append("," + this.MapColumn("P1810_9_482"));
            sbCommand.Append("," + this.MapColumn("P1810_9_483"));
            sbCommand.Append("," + this.MapColumn("P1810_9_484"));
            sbCommand.Append("," + this.MapColumn("P1810_9_485"));
            sbCommand.Append("," + this.MapColumn("P1810_9_487"));
            sbCommand.Append("," + this.MapColumn("P1810_9_153"));
            sbCommand.Append("," + this.MapColumn("P1810_9_154"));
            sbCommand.Append("," + this.MapColumn("P1810_9_150"));
            sbCommand.Append(" FROM " + this.MapTable("O1810_9"));
            sbCommand.Append(sbWhereClause + sort);
            this.Command.CommandText = sbCommand.ToString();

            

            int rowCounter = 0;
            int recordCounter = 0;
            // Zero or negative for page 1 or below, so no rows are skipped then.
            int startRowIndex = (page - 1) * pageSize;
            DataReader = this.Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 copies every row; otherwise earlier pages are skipped and copying
                // stops after pageSize rows.
                if (pageSize != -1)
                {
                    if (rowCounter < startRowIndex)
                    {
                        rowCounter++;
                        continue;
                    }
                    else
                    {
                        if (recordCounter == pageSize)
                        {
                            break;
                        }
                    }
                }

                int i = 0;
                DataRow newRow = list.NewRow();
                newRow["P1810_9_140"] = DataReader[i++];
                newRow["P1810_9_141"] = DataReader[i++];
                newRow["P1810_9_148"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                i++;
                // Reads as many title ordinals as were selected, enumerating
                // Manager.Languages.Rows again in the same order.
                if (Lang == string.Empty)
                {
                    foreach (DataRow language in Manager.Languages.Rows)
                        newRow["P1810_9_151" + language["P1810_4_65"]] = DataReader[i++];
                }
                else if (Lang != null)
                {
                    newRow["P1810_9_151"] = DataReader[i++];
                }
                // P1810_9_142 gets Guid.Empty for DBNull, as in Get.
                newRow["P1810_9_142"] = DBNull.Value == DataReader[i] ? Guid.Empty : DataReader[i];
                i++;
                newRow["P1810_9_145"] = DataReader[i++];
                newRow["P1810_9_143"] = DataReader[i++];
                newRow["P1810_9_144"] = DataReader[i++];
                newRow["P1810_9_164"] = DataReader[i++];
                newRow["P1810_9_163"] = DataReader[i++];
                newRow["P1810_9_146"] = DataReader[i++];
                newRow["P1810_9_369"] = DataReader[i++];
                newRow["P1810_9_155"] = DataReader[i++];
                newRow["P1810_9_156"] = DataReader[i++];
                newRow["P1810_9_381"] = DataReader[i++];
                newRow["P1810_9_147"] = DataReader[i++];
                newRow["P1810_9_157"] = DataReader[i++];
                newRow["P1810_9_158"] = DataReader[i++];
                newRow["P1810_9_159"] = DataReader[i++];
                newRow["P1810_9_160"] = DataReader[i++];
                newRow["P1810_9_161"] = DataReader[i++];
                newRow["P1810_9_162"] = DataReader[i++];
                newRow["P1810_9_448"] = DataReader[i++];
                newRow["P1810_9_482"] = DataReader[i++];
                newRow["P1810_9_483"] = DataReader[i++];
                newRow["P1810_9_484"] = DataReader[i++];
                newRow["P1810_9_485"] = DataReader[i++];
                newRow["P1810_9_487"] = DataReader[i++];
                newRow["P1810_9_153"] = DataReader[i++];
                newRow["P1810_9_154"] = DataReader[i++];
                newRow["P1810_9_150"] = DataReader[i++];
                list.Rows.Add(newRow);
                recordCounter++;
            }
            // Reader closed once the wanted rows are copied.
            DataReader.Close();

            return list;
        }

        /// <summary>
        /// 获取记录数量
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>记录数量</returns>
        public int GetRecordCount(string condition)
        {
            // Same WHERE construction as List, so the count covers exactly the rows List can page
            // through.
            this.Command.Parameters.Clear();
            StringBuilder sbWhereClause = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbWhereClause.Append(" WHERE ");
                // The language filter is added only for a non-empty Lang.
                if (!string.IsNullOrEmpty(Lang)) sbWhereClause.Append("P1810_9_152 LIKE '%|" + Lang + "|%' AND ");
                sbWhereClause.Append("(" + condition + ")");
                this.ParseCondition(sbWhereClause, "");
            }
            else if (!string.IsNullOrEmpty(Lang))
            {
                sbWhereClause.Append(" WHERE " + MapColumn("P1810_9_152") + " LIKE '%|" + Lang + "|%'");
            }

            // COUNT(*) is converted with Convert.ToInt32, whatever numeric type the provider
            // returns.
            this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1810_9") + sbWhereClause;
            return Convert.ToInt32(this.Command.ExecuteScalar());
        }
        #endregion
    }
}
