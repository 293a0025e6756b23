/*
 * Manages the records of the O1810_3 table and the per-record sets of tables behind them, using
 * the inherited Command and DataReader, with MapColumn, MapTable and MapType turning column keys
 * into physical names and types. Add inserts a record, stores P1810_3_61 encrypted and, when
 * P1810_3_57 is set, resolves a namespace and calls CreateInstance. CreateInstance reads object
 * and property metadata, creates "_<id>_" tables, loads seed rows from init.config, then adds
 * keys, unique indexes and foreign keys. Delete drops those tables before removing the record. Get
 * and List return P1810_3_61 decrypted by Decrypt, which splits apart the key, IV and data that
 * Encrypt joins together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace CalbeRio.SystemModule.OleDb {
    /// <summary>
    /// OleDb Data Access Layer for HL1810_3 果实
    /// </summary>
    public class Instance : OleDbBase, Dal.IInstance {
        /// <summary>
        /// 通过Guid获取ID
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            // Command is shared by every method here, so leftover parameters from an earlier call
            // are cleared first. OleDb binds the single ? marker to this one parameter by
            // position.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_3_55", MapType("P1810_3_55")).Value = guid;
            Command.CommandText = String.Concat("SELECT ", MapColumn("P1810_3_56"),
                " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_55"), "=?");
            // When no row matches, ExecuteScalar returns null and the unboxing cast throws, so a
            // missing Guid ends in an exception rather than a sentinel value.
            return (int)Command.ExecuteScalar();
        }

        /// <summary>
        /// 通过ID获取Guid
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56")).Value = id;
            Command.CommandText = String.Concat("SELECT ", MapColumn("P1810_3_55"),
                " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_56"), "=?");
            // As in GetInnerIDFromGuid, an unknown id makes ExecuteScalar return null and the Guid
            // cast throw.
            return (Guid)Command.ExecuteScalar();
        }

        /// <summary>
        /// 根据ID获取一条果实记录
        /// </summary>
        public Dictionary<String, Object> Get(Object id) {
            // Returns null when nothing matches; otherwise a dictionary keyed by the same column
            // keys that appear in the SELECT list.
            Dictionary<String, Object> dicItem = new Dictionary<String, Object>();

            StringBuilder sb = new StringBuilder("SELECT TOP 1");

            sb.Append(" " + this.MapColumn("P1810_3_55"));
            sb.Append("," + this.MapColumn("P1810_3_56"));
            // Only this column is mapped together with Lang, so the value read depends on the
            // current language while the dictionary key stays the plain "P1810_3_58".
            sb.Append("," + MapColumn("P1810_3_58", Lang));
            sb.Append("," + this.MapColumn("P1810_3_57"));
            sb.Append("," + this.MapColumn("P1810_3_60"));
            sb.Append("," + this.MapColumn("P1810_3_61"));
            sb.Append("," + this.MapColumn("P1810_3_452"));

            sb.Append(" FROM " + this.MapTable("O1810_3"));

            //根据id类型构建不同的语句
            if (id is System.Guid) {
                // A Guid id is matched against P1810_3_55; any other type is taken as a P1810_3_56
                // value, with the matching parameter type from MapType.
                sb.Append(" WHERE " + this.MapColumn("P1810_3_55") + "=?");

                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_3_55", MapType("P1810_3_55")).Value = id;
            }
            else {
                sb.Append(" WHERE " + this.MapColumn("P1810_3_56") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56")).Value = id;
            }
            Command.CommandText = sb.ToString();

            // The reader is kept in the inherited DataReader field and must be closed on every
            // path before Command is used again.
            DataReader = Command.ExecuteReader();
            // An empty result closes the reader before returning null, so the next call on Command
            // does not find an open reader.
            if (!DataReader.HasRows) {
                DataReader.Close();
                return null;
            }
            DataReader.Read();

            // Reader ordinals follow the SELECT order above; adding or moving a column there means
            // changing this sequence in step.
            int i = 0;

            dicItem["P1810_3_55"] = DataReader[i++];
            dicItem["P1810_3_56"] = DataReader[i++];
            dicItem["P1810_3_58"] = DataReader[i++];
            // A NULL P1810_3_57 is returned as Guid.Empty, so callers test for Guid.Empty and
            // never see DBNull for this key.
            dicItem["P1810_3_57"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dicItem["P1810_3_60"] = DataReader[i++];

            // A NULL P1810_3_61 is passed through as DBNull; only stored text is decrypted.
            if (Convert.IsDBNull(DataReader[i])) {
                dicItem["P1810_3_61"] = DataReader[i++];
            }
            else {
                // Decrypt yields String.Empty for text that is not in the Encrypt format, so a
                // malformed value comes back empty rather than throwing.
                dicItem["P1810_3_61"] = Decrypt(DataReader[i++].ToString());
            }

            dicItem["P1810_3_452"] = DataReader[i++];

            DataReader.Close();

            return dicItem;
        }

        /// <summary>
        /// Inserts one record and, when it carries a P1810_3_57 value, creates that record's tables
        /// through CreateInstance. The item dictionary is changed in place: P1810_3_59 and
        /// P1810_3_62 are added and P1810_3_61 is replaced by its encrypted form.
        /// </summary>
        public void Add(Dictionary<String, Object> item) {
            String connectionString = String.Empty;

            // The language entry on the next line and the one for P1810_3_62 use Dictionary.Add,
            // which throws if the caller already supplied either key.
            this.Command.Parameters.Clear();

            //添加语言
            item.Add("P1810_3_59", "|" + Lang + "|");

            //索引
            this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1810_3_62") + ") + 1 FROM " + MapTable("O1810_3");
            // The next index is MAX+1 of P1810_3_62; with indexes 0, 1 and 2 present this returns
            // 3. On an empty table MAX is NULL, NULL+1 stays NULL and arrives as DBNull, so the
            // first record gets 0.
            Object count = this.Command.ExecuteScalar();
            if (count == DBNull.Value) {
                item.Add("P1810_3_62", 0);
            }
            else {
                item.Add("P1810_3_62", count);
            }

            // A non-empty P1810_3_61 is used as the connection string for the new tables;
            // otherwise the connection string for id 0 is used.
            if (item.ContainsKey("P1810_3_61") && !String.IsNullOrEmpty(item["P1810_3_61"].ToString())) {
                connectionString = item["P1810_3_61"].ToString();
                // The stored value is encrypted before the placeholders are replaced, so the
                // database keeps {#WebPath#} and {#DataPath#} and only the local copy gets real
                // paths.
                item["P1810_3_61"] = this.Encrypt(connectionString);

                // Each placeholder becomes the physical path that Manager.MapPath returns for the
                // web path or the data path, ready for CreateInstance to open.
                connectionString = connectionString
                    .Replace("{#WebPath#}", Manager.MapPath(Manager.GetWebPath()))
                    .Replace("{#DataPath#}", Manager.MapPath(Manager.GetDataPath(null, null)));
            }
            else {
                // With no P1810_3_61 given, nothing is encrypted and the value that
                // Manager.GetConnectionString returns for id 0 is used as it stands.
                connectionString = Manager.GetConnectionString(0, null);
            }

            StringBuilder sbFields = new StringBuilder();
            StringBuilder sbParameters = new StringBuilder();

            // Both builders and the item, now including the added language, index and encrypted
            // entries, are passed to PrepareParameters, whose output fills the field and VALUES
            // lists of the INSERT below.
            PrepareParameters(sbFields, sbParameters, item);

            Command.CommandText = String.Concat("INSERT INTO ", MapTable("O1810_3"), "(", sbFields, ") VALUES(", sbParameters, ")");
            Command.ExecuteNonQuery();

            // Looking up P1810_3_57 throws KeyNotFoundException if the caller left it out; a
            // DBNull value ends the method with the record inserted and no tables created.
            if (item["P1810_3_57"] == DBNull.Value) return;

            //根据创建（，初始化）单例模块对象信息
            String ns = String.Empty;
            // The module object comes from Manager.CreateObject and is disposed by the using block
            // once the namespace is read.
            using (IModule module = (IModule)Manager.CreateObject("Module", 0, Lang, false)) {
                Dictionary<String, Object> dic = new Dictionary<String, Object>();
                dic["P1810_5_110"] = item["P1810_3_57"];
                // Asks for page 1 with page size 1, filtered on P1810_5_110 equal to this record's
                // P1810_3_57.
                DataTable dtModule = module.List(1, 1, dic, null);

                // Rows[0] throws if no row matches that P1810_3_57, after the INSERT has already
                // run, so the record then exists without tables.
                ns = dtModule.Rows[0]["P1810_5_116"].ToString();
            }

            // The new record's P1810_3_56 is read back through its P1810_3_55, so the item must
            // contain P1810_3_55 as inserted.
            Command.Parameters.Clear();
            Command.CommandText = String.Concat("SELECT TOP 1 ", MapColumn("P1810_3_56"),
                " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_55"), "=?");
            Command.Parameters.Add("@P1810_3_55", MapType("P1810_3_55")).Value = item["P1810_3_55"];
            int instanceID = Convert.ToInt32(Command.ExecuteScalar());

            // Receives the connection string with placeholders already replaced.
            this.CreateInstance(ns, instanceID, connectionString);
        }

        /// <summary>
        /// Updates one record by P1810_3_56 and, as a side effect, adds the current language to its
        /// P1810_3_59 list if missing.
        /// </summary>
        public void Modify(int id, Dictionary<String, Object> changes) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56")).Value = id;
            Command.CommandText = String.Concat("SELECT ", MapColumn("P1810_3_59"), " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_56"), "=?");
            // ExecuteScalar returns null for an unknown id, so ToString throws before any update
            // is attempted.
            String lang = Command.ExecuteScalar().ToString();
            // Languages are kept as "|a|b|"; a stored "|en|" with Lang "fr" becomes "|en|fr|".
            // Dictionary.Add throws if the caller already put P1810_3_59 into changes.
            if (!lang.Contains("|" + Lang + "|")) changes.Add("P1810_3_59", lang + Lang + "|");
            // Unlike Add, there is no empty check here, so an empty string is encrypted as well
            // and stored in encrypted form.
            if (changes.ContainsKey("P1810_3_61")) changes["P1810_3_61"] = this.Encrypt(changes["P1810_3_61"].ToString());
            StringBuilder sb = new StringBuilder("UPDATE " + this.MapTable("O1810_3") + " SET ");
            // The parameter from the language query above is removed so that only the SET values
            // and the id are bound.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id parameter is added after those from PrepareParameters because OleDb binds ?
            // markers by position and the WHERE marker comes last in the text.
            Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56")).Value = id;
            Command.CommandText = String.Concat(sb, " WHERE ", MapColumn("P1810_3_56"), "=?");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops every table of this record whose name starts with "_&lt;id&gt;_", then deletes the
        /// record itself.
        /// </summary>
        public void Delete(int id) {
            // Throws for an unknown id, because GetGuidFromInnerID cannot cast a null result.
            Guid guid = this.GetGuidFromInnerID(id);
            // An empty Guid and this one fixed Guid are left alone: no tables are dropped and the
            // record stays.
            if (guid == Guid.Empty || guid == new Guid("60E576FB-24BF-4CFA-8756-F69D4C13FE46")) return;

            OleDbConnection con = null;
            OleDbCommand cmd = null;
            try {
                // Opens a separate connection from the connection string for this id, apart from
                // the inherited Command.
                con = new OleDbConnection(Manager.GetConnectionString(id, null));
                con.Open();

                cmd = new OleDbCommand();
                cmd.Connection = con;

                // With id 12 the prefix is "_12_", the same form that CreateInstance uses when it
                // names tables.
                String ins = "_" + id + "_";

                // Foreign keys whose primary-key table carries the prefix are dropped first, since
                // tables referenced by a constraint cannot be dropped.
                DataTable schemaFK = con.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, null);
                foreach (DataRow row in schemaFK.Rows) {
                    if (row["PK_TABLE_NAME"].ToString().StartsWith(ins)) {
                        cmd.CommandText = String.Concat("ALTER TABLE ", row["FK_TABLE_NAME"], " DROP CONSTRAINT ", row["FK_NAME"]);
                        cmd.ExecuteNonQuery();
                    }
                }

                // The fourth restriction limits the schema rows to TABLE entries, leaving views
                // and system tables out.
                DataTable schemaT = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new String[] { null, null, null, "TABLE" });
                foreach (DataRow row in schemaT.Rows) {
                    if (row["TABLE_NAME"].ToString().StartsWith(ins)) {
                        cmd.CommandText = String.Concat("DROP TABLE ", row["TABLE_NAME"]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            finally {
                // Closes the separate connection even if a DROP fails, but does not catch the
                // exception, so a failure skips the record delete below.
                if (con != null) {
                    if (con.State != ConnectionState.Closed) {
                        con.Close();
                    }
                    con = null;
                }
                cmd = null;
            }

            // Runs only after every matching table was dropped without error.
            Command.CommandText = String.Concat("DELETE FROM ", this.MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_56"), "=?");
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56")).Value = id;

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves the record with P1810_3_56 equal to from into the P1810_3_62 position held by the
        /// record with id to, shifting the records in between.
        /// </summary>
        public void Move(int from, int to) {
            if (from == to) return;

            int idxFromRow = 0;
            int idxToRow = 0;

            Command.Parameters.Clear();
            // One parameter is added once and its value reset before each statement that uses the
            // ? marker.
            Command.Parameters.Add("@P1810_3_56", MapType("P1810_3_56"));
            Command.CommandText = String.Concat("SELECT ", MapColumn("P1810_3_62"), " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_56"), "=?");
            Command.Parameters["@P1810_3_56"].Value = to;
            // Convert.ToInt32 turns a null result for an unknown id into 0, so a missing record
            // counts as position 0.
            idxToRow = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = String.Concat("SELECT ", MapColumn("P1810_3_62"), " FROM ", MapTable("O1810_3"), " WHERE ", MapColumn("P1810_3_56"), "=?");
            Command.Parameters["@P1810_3_56"].Value = from;
            idxFromRow = Convert.ToInt32(Command.ExecuteScalar());

            //向下移动  
            if (idxFromRow > idxToRow) {
                // Moving toward a smaller index: rows in [to, from) move up by one. With from at 5
                // and to at 2, rows 2, 3 and 4 become 3, 4 and 5, and the moved row is then set to
                // 2. The index values are written into the SQL text; only the id is a parameter.
                Command.CommandText = String.Concat("UPDATE ", MapTable("O1810_3"), " SET ", MapColumn("P1810_3_62"), "=",
                    MapColumn("P1810_3_62"), "+1 WHERE " , MapColumn("P1810_3_62"), ">=", idxToRow, " AND " , MapColumn("P1810_3_62"), " < ", idxFromRow);
                Command.ExecuteNonQuery();

                // The moved row is found by its id, because its old index is now also held by the
                // row shifted into it.
                Command.CommandText = String.Concat("UPDATE ", this.MapTable("O1810_3"), " SET ", MapColumn("P1810_3_62"), "=",
                    idxToRow, " WHERE ", MapColumn("P1810_3_56"), "=?");
                Command.Parameters["@P1810_3_56"].Value = from;
                Command.ExecuteNonQuery();
            }
                //相同的目标则下移
            else if (idxFromRow == idxToRow) {
                // When both rows have the same index, every row at that index or above, both of
                // these included, moves up by one, and the moved row is not given a separate
                // value.
                Command.CommandText = String.Concat("UPDATE ", MapTable("O1810_3"), " SET ", MapColumn("P1810_3_62"), "=",
                    MapColumn("P1810_3_62"), "+1 WHERE " , MapColumn("P1810_3_62"), ">=", idxToRow);
                Command.ExecuteNonQuery();
            }
                //向上移动
            else {
                // Moving toward a larger index: rows in (from, to] move down by one. With from at
                // 2 and to at 5, rows 3, 4 and 5 become 2, 3 and 4, and the moved row is then set
                // to 5.
                Command.CommandText = String.Concat("UPDATE ", MapTable("O1810_3"), " SET ", MapColumn("P1810_3_62"), "=",
                    MapColumn("P1810_3_62"), "-1 WHERE " , MapColumn("P1810_3_62"), "<=", idxToRow, " AND " , MapColumn("P1810_3_62"), " > ", idxFromRow);
                Command.ExecuteNonQuery();

                Command.CommandText = String.Concat("UPDATE ", this.MapTable("O1810_3"), " SET ", MapColumn("P1810_3_62"), "=",
                    idxToRow, " WHERE ", MapColumn("P1810_3_56"), "=?");
                Command.Parameters["@P1810_3_56"].Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 获取果实列表
        /// </summary>
        public DataTable List(int page, int pageSize, String condition, string sort) {
            // The result table is built by hand so its columns line up with the reader ordinals
            // used in the loop further down.
            DataTable dtbl = new DataTable();

            dtbl.Columns.Add("P1810_3_55", MapCSType("P1810_3_55"));
            dtbl.Columns.Add("P1810_3_56", MapCSType("P1810_3_56"));
            dtbl.Columns.Add("P1810_3_57", MapCSType("P1810_3_57"));
            dtbl.Columns.Add("P1810_3_60", MapCSType("P1810_3_60"));
            dtbl.Columns.Add("P1810_3_61", MapCSType("P1810_3_61"));
            dtbl.Columns.Add("P1810_3_452", MapCSType("P1810_3_452"));
            dtbl.Columns.Add("P1810_3_62", MapCSType("P1810_3_62"));

            // An empty Lang adds one P1810_3_58 column per language, named with the language code
            // from P1810_4_65, plus P1810_3_59; a null Lang adds no language column; any other
            // Lang adds a single P1810_3_58.
            if (Lang == String.Empty) {
                foreach (DataRow row in Manager.Languages.Rows) {
                    dtbl.Columns.Add(String.Concat("P1810_3_58", row["P1810_4_65"]), MapCSType("P1810_3_58"));
                }
                dtbl.Columns.Add("P1810_3_59", MapCSType("P1810_3_59"));
            }
            else if (Lang != null) {
                dtbl.Columns.Add("P1810_3_58", MapCSType("P1810_3_58"));
            }

            Command.Parameters.Clear();

            StringBuilder sbCondition = new StringBuilder();

            // The caller's condition is wrapped in parentheses so that the language filter joined
            // with AND applies to all of it, and the builder then goes to ParseCondition.
            if (!String.IsNullOrEmpty(condition)) {
                sbCondition.Append(" WHERE ");
                if (!String.IsNullOrEmpty(Lang)) {
                    sbCondition.Append("P1810_3_59 LIKE '%|" + Lang + "|%' AND ");
                }
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else {
                if (!String.IsNullOrEmpty(Lang)) {
                    sbCondition.Append(" WHERE " + MapColumn("P1810_3_59") + " LIKE '%|" + Lang + "|%'");
                }
            }

            // Without a sort the records come back in P1810_3_62 order, the order that Add appends
            // to and Move rearranges.
            if (!String.IsNullOrEmpty(sort)) {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else {
                sort = " ORDER BY " + MapColumn("P1810_3_62") + " ASC";
            }

            StringBuilder sb = new StringBuilder("SELECT");
            // TOP covers every row up to the end of the requested page; page 3 with a page size of
            // 10 gives TOP 30, and the first 20 rows are skipped below. A page or page size of 0
            // or less adds no TOP.
            if (page > 0 && pageSize > 0) {
                sb.Append(" TOP " + (page * pageSize));
            }

            sb.Append(" " + this.MapColumn("P1810_3_55"));
            sb.Append("," + this.MapColumn("P1810_3_56"));
            sb.Append("," + this.MapColumn("P1810_3_57"));
            sb.Append("," + this.MapColumn("P1810_3_60"));
            sb.Append("," + this.MapColumn("P1810_3_61"));
            sb.Append("," + this.MapColumn("P1810_3_452"));
            sb.Append("," + this.MapColumn("P1810_3_62"));

            if (Lang == String.Empty) {
                foreach (DataRow row in Manager.Languages.Rows) {
                    sb.Append("," + this.MapColumn("P1810_3_58", row["P1810_4_65"].ToString()));
                }
                sb.Append("," + this.MapColumn("P1810_3_59"));
            }
            else if (Lang != null) {
                sb.Append("," + this.MapColumn("P1810_3_58", Lang));
            }

            sb.Append(" FROM " + this.MapTable("O1810_3"));

            sb.Append(sbCondition + sort);

            Command.CommandText = sb.ToString();
            // The index of the first row to keep on the page is (page - 1) * pageSize: 20 for page
            // 3 with a page size of 10.
            int i, cnt = 0, idx = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read()) {
                // A page size of -1 returns every row, with no skipping and no early stop.
                if (pageSize != -1) {
                    // Skipped rows still raise the count; on page 1 nothing is skipped and the
                    // loop stops when the count reaches pageSize, while on later pages the TOP
                    // limit ends the reader.
                    if (cnt < idx) {
                        cnt++;
                        continue;
                    }
                    else if (cnt == pageSize) break;
                }

                // Ordinals follow the SELECT list built above, with the language columns last, so
                // the two must change together.
                i = 0;
                DataRow row = dtbl.NewRow();

                row["P1810_3_55"] = DataReader[i++];
                row["P1810_3_56"] = DataReader[i++];
                // A NULL P1810_3_57 becomes Guid.Empty, the same as in Get.
                row["P1810_3_57"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1810_3_60"] = DataReader[i++];

                // NULL P1810_3_61 values are copied as they are; stored text is decrypted, and
                // text that Decrypt cannot read becomes an empty string.
                if (Convert.IsDBNull(DataReader[i])) {
                    row["P1810_3_61"] = DataReader[i++];
                }
                else {
                    row["P1810_3_61"] = this.Decrypt(DataReader[i++].ToString());
                }

                row["P1810_3_452"] = DataReader[i++];
                row["P1810_3_62"] = DataReader[i++];

                // The order here must match the Languages loop that built the SELECT, since both
                // walk Manager.Languages.Rows in the same sequence.
                if (Lang == String.Empty) {
                    foreach (DataRow lang in Manager.Languages.Rows) {
                        row[String.Concat("P1810_3_58", lang["P1810_4_65"])] = DataReader[i++];
                    }
                    row["P1810_3_59"] = DataReader[i++];
                }
                else if (Lang != null) {
                    row["P1810_3_58"] = DataReader[i++];
                }

                dtbl.Rows.Add(row);
                cnt++;
            }
            DataReader.Close();

            return dtbl;
        }

        /// <summary>
        /// 取指定条件下总记录数
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public int GetRecordCount(String condition) {
            // Builds the same WHERE clause as List, so the count matches the rows that List can
            // page through.
            Command.Parameters.Clear();

            StringBuilder sb = new StringBuilder();

            if (!String.IsNullOrEmpty(condition)) {
                sb.Append(" WHERE ");
                if (!String.IsNullOrEmpty(Lang)) {
                    sb.Append("P1810_3_59 LIKE '%|" + Lang + "|%' AND ");
                }
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else {
                if (!String.IsNullOrEmpty(Lang)) {
                    sb.Append(" WHERE " + MapColumn("P1810_3_59") + " LIKE '%|" + Lang + "|%'");
                }
            }

            Command.CommandText = String.Concat("SELECT COUNT(*) FROM ", MapTable("O1810_3"), sb);

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Builds the tables for one record on connectionString: CREATE TABLE per module object,
        /// seed rows from init.config, then keys, unique indexes and foreign keys. That order
        /// matters: rows need tables, and a foreign key needs the key it points at to exist.
        /// </summary>
        public void CreateInstance(String ns, int instanceID, String connectionString) {
            OleDbConnection con = null;
            OleDbCommand cmd = null;
            try {
                DataTable dtblModuleObjectInfo = null;
                // Page -1 with page size -1 asks for every object whose P1810_6_105 equals ns; the
                // management object is disposed before the tables are built.
                using (Module.IObject objObjectManagement = (Module.IObject)Manager.CreateObject("Module.Object", 0, Lang, false)) {
                    Dictionary<String, Object> dic = new Dictionary<String, Object>();
                    dic["P1810_6_105"] = ns;
                    dtblModuleObjectInfo = objObjectManagement.List(-1, -1, dic, null);
                }

                // With no objects the method returns before opening a connection; the finally
                // block then has nothing to close.
                if (dtblModuleObjectInfo.Rows.Count == 0) return;

                DataTable dtblAllProperty = null;
                using (Module.Object.IProperty objPropertyManagement = (Module.Object.IProperty)Manager.CreateObject("Module.Object.Property", 0, Lang, false)) {
                    Dictionary<String, Object> dic = new Dictionary<String, Object>();
                    dic["P1810_7_76"] = ns;
                    dtblAllProperty = objPropertyManagement.List(-1, -1, dic, null);
                    // RealTableName is filled for each property as its table is created, and the
                    // seed, index and foreign key steps use it to find the table that holds the
                    // column.
                    dtblAllProperty.Columns.Add("RealTableName", typeof(String));
                }

                bool ios = false;
                String dataSource = String.Empty;

                // Each part is split at '=', and the Provider check only looks at the value once
                // the key matches, so parts without '=' are passed over. The Jet provider switches
                // the DDL below to its own type names.
                foreach (String item in connectionString.Split(';')) {
                    String[] kvp = item.Split('=');
                    if (String.Equals(kvp[0], "Provider", StringComparison.InvariantCultureIgnoreCase) && kvp[1].Contains("Microsoft.Jet.OLEDB")) {
                        ios = true;
                    }

                    if (String.Equals(kvp[0], "Data Source", StringComparison.InvariantCultureIgnoreCase)) {
                        dataSource = kvp[1];
                    }
                }

                // The file named by Data Source is checked only for the Jet provider.
                if (ios && !File.Exists(dataSource)) {
                    throw new Exception(dataSource + "不存在！");
                }

                con = new OleDbConnection(connectionString);
                con.Open();

                cmd = new OleDbCommand();
                cmd.Connection = con;

                StringBuilder sb = new StringBuilder();

                //创建表
                foreach (DataRow instance in dtblModuleObjectInfo.Rows) {
                    // Objects with an empty P1810_6_107 get no table.
                    if (instance["P1810_6_107"].ToString() == "") continue;
                    Guid moduleObjectGuid = (Guid)instance["P1810_6_102"];

                    // With instanceID 7 and P1810_6_107 "X" the table is "_7_X"; Delete finds
                    // tables by this prefix.
                    String tableName = "_" + instanceID + "_" + instance["P1810_6_107"];

                    // The builder is emptied for each table, and an empty builder marks the first
                    // column, which opens the CREATE TABLE.
                    sb.Remove(0, sb.Length);

                    // Only properties of this object with a non-empty P1810_7_74 become columns,
                    // in P1810_7_72 order.
                    DataRow[] moduleObjectPropertyInfoRows =
                        dtblAllProperty.Select("P1810_7_73='" + moduleObjectGuid + "' and P1810_7_74<>''", "P1810_7_72 ASC");

                    foreach (DataRow property in moduleObjectPropertyInfoRows) {
                        String col = property["P1810_7_74"].ToString();
                        OleDbType type = (OleDbType)Convert.ToByte(property["P1810_7_82"]);
                        bool lang = (bool)property["P1810_7_87"];
                        int character = (int)property["P1810_7_83"];
                        bool identity = (bool)property["P1810_7_86"];
                        bool nullout = (bool)property["P1810_7_78"];
                        byte scale = Convert.ToByte(property["P1810_7_85"]);
                        int precision = (int)property["P1810_7_84"];
                        String defaultValue = property["P1810_7_80"].ToString();

                        //防止Access中的varchar报错
                        if (type == OleDbType.Char || type == OleDbType.VarChar) {
                            type = OleDbType.VarWChar;
                        }

                        // A language property gets one column per language, named with the code
                        // from P1810_4_65 appended; any other property breaks out after the first
                        // pass, giving one column.
                        foreach (DataRow l in Manager.Languages.Rows) {
                            String clName = col;
                            if (lang) {
                                clName += l["P1810_4_65"];
                            }

                            if (sb.Length == 0) {
                                sb.Append("CREATE TABLE [" + tableName + "](");
                                sb.Append(" [" + clName + "]");
                            }
                            else {
                                sb.Append(",[" + clName + "]");
                            }

                            // A type missing from the switch appends no type text after the column
                            // name.
                            if (ios) {
                                switch (type) {
                                    case OleDbType.Integer:
                                        sb.Append(" INTEGER");
                                        break;
                                    case OleDbType.Boolean:
                                        sb.Append(" BIT");
                                        break;
                                    case OleDbType.Date:
                                        sb.Append(" DATETIME");
                                        break;
                                    case OleDbType.Currency:
                                        sb.Append(" CURRENCY");
                                        break;
                                    case OleDbType.WChar:
                                        sb.Append(" TEXT" + "(" + character + ")");
                                        break;
                                    case OleDbType.VarChar:
                                        sb.Append(" TEXT" + "(" + character + ")");
                                        break;
                                    case OleDbType.VarWChar:
                                        sb.Append(" TEXT" + "(" + character + ")");
                                        break;
                                    case OleDbType.LongVarWChar:
                                        sb.Append(" MEMO");
                                        break;
                                    case OleDbType.Numeric:
                                        sb.Append(" DECIMAL" + "(" + precision + "," + scale + ")");
                                        break;
                                    case OleDbType.Guid:
                                        sb.Append(" GUID");
                                        break;
                                }
                            }
                            else {
                                switch (type) {
                                    case OleDbType.Integer:
                                        sb.Append(" int");
                                        break;
                                    case OleDbType.Boolean:
                                        sb.Append(" bit");
                                        break;
                                    case OleDbType.Date:
                                        sb.Append(" datetime");
                                        break;
                                    case OleDbType.Currency:
                                        sb.Append(" money");
                                        break;
                                    case OleDbType.Single:
                                        sb.Append(" real");
                                        break;
                                    case OleDbType.WChar:
                                        // WChar with a length of 0 becomes ntext; any other length
                                        // becomes nvarchar of that length.
                                        if (character == 0) {
                                            sb.Append(" ntext");
                                        }
                                        else {
                                            sb.Append(" nvarchar" + "(" + character + ")");
                                        }
                                        break;
                                    case OleDbType.VarWChar:
                                        sb.Append(" nvarchar" + "(" + character + ")");
                                        break;
                                    case OleDbType.VarChar:
                                        sb.Append(" varchar" + "(" + character + ")");
                                        break;
                                    case OleDbType.LongVarWChar:
                                        sb.Append(" ntext");
                                        break;
                                    case OleDbType.Decimal:
                                        sb.Append(" decimal" + "(" + precision + "," + scale + ")");
                                        break;
                                    case OleDbType.Numeric:
                                        sb.Append(" numeric" + "(" + precision + "," + scale + ")");
                                        break;
                                    case OleDbType.Guid:
                                        sb.Append(" uniqueidentifier");
                                        break;
                                }
                            }

                            // The identity clause is appended for both provider branches.
                            if (identity) {
                                sb.Append(" IDENTITY (1,1)");
                            }

                            if (nullout) {
                                sb.Append(" NULL");
                            }
                            else {
                                sb.Append(" NOT NULL");
                            }

                            // For Jet the default is appended exactly as stored; for other
                            // providers it is rewritten first.
                            if (!String.IsNullOrEmpty(defaultValue)) {
                                if (ios) {
                                    sb.Append(" DEFAULT " + defaultValue);
                                }
                                else {
                                    // "now()", "true" and "false" become getdate(), 1 and 0; a
                                    // date wrapped in # has the # marks removed and is quoted
                                    // instead.
                                    if (defaultValue == "now()") {
                                        defaultValue = " getdate()";
                                    }
                                    else if (defaultValue == "true") {
                                        defaultValue = " 1";
                                    }
                                    else if (defaultValue == "false") {
                                        defaultValue = " 0";
                                    }
                                    else if (type == OleDbType.Date) {
                                        if (defaultValue.StartsWith("#") && defaultValue.EndsWith("#")) {
                                            defaultValue = " '" + defaultValue.Substring(1, defaultValue.Length - 2) + "'";
                                        }
                                        else {
                                            defaultValue = " '" + defaultValue + "'";
                                        }
                                    }
                                    else if (type == OleDbType.VarChar || type == OleDbType.VarWChar || type == OleDbType.WChar) {
                                        // For text types one pair of surrounding parentheses is
                                        // removed, then double quotes become single quotes, or
                                        // single quotes are added: "(abc)" becomes 'abc', and
                                        // "abc" in double quotes becomes 'abc' too.
                                        if (defaultValue.StartsWith("(") && defaultValue.EndsWith(")")) {
                                            defaultValue = defaultValue.Substring(1, defaultValue.Length - 2);
                                        }

                                        if (defaultValue.StartsWith("\"") && defaultValue.EndsWith("\"")) {
                                            defaultValue = "'" + defaultValue.Substring(1, defaultValue.Length - 2) + "'";
                                        }
                                        else if (!defaultValue.StartsWith("'")) {
                                            defaultValue = "'" + defaultValue + "'";
                                        }
                                    }

                                    // Any double quotes left are turned into single quotes before
                                    // the default is wrapped in DEFAULT( ).
                                    defaultValue = defaultValue.Replace("\"", "'");
                                    sb.Append(" DEFAULT(" + defaultValue + ")");
                                }
                            }

                            if (!lang) break;
                        }

                        // Set once per property, after all its language columns, so later steps
                        // know which table holds it.
                        property["RealTableName"] = tableName;
                    }

                    //表后
                    sb.Append(")");

                    //执行
                    cmd.CommandText = sb.ToString();
                    // One CREATE TABLE runs per object on the separate connection.
                    cmd.ExecuteNonQuery();
                }

                // The seed file sits in the module folder as init.config; without it no rows are
                // inserted.
                String initConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "init.config");
                if (File.Exists(initConfigPath)) {
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, external resources named in the XML are not fetched while
                    // it loads.
                    xmldoc.XmlResolver = null;
                    xmldoc.Load(initConfigPath);

                    StringBuilder sbField = new StringBuilder();
                    StringBuilder sbParameter = new StringBuilder();

                    // Each child of the root element names an object by its P1810_6_107; elements
                    // with no such object, or whose object has no columns, are skipped.
                    foreach (XmlNode table in xmldoc.DocumentElement.ChildNodes) {
                        DataRow[] rows = dtblModuleObjectInfo.Select("P1810_6_107='" + table.Name + "'");
                        if (rows.Length == 0) continue;
                        DataRow[] properties = dtblAllProperty.Select("P1810_7_73='" + rows[0]["P1810_6_102"] + "' and P1810_7_74<>''", "P1810_7_72 ASC");
                        if (properties.Length == 0) continue;

                        // Each Record child becomes one INSERT into that object's table.
                        XmlNodeList records = table.SelectNodes("Record");
                        foreach (XmlNode tableRow in records) {
                            // The fields, parameters and markers are reset for each record so
                            // nothing carries over from the one before.
                            cmd.Parameters.Clear();
                            sbField.Remove(0, sbField.Length);
                            sbParameter.Remove(0, sbParameter.Length);

                            foreach (DataRow rc in properties) {
                                // Properties with no matching child element in the record are left
                                // out of the INSERT.
                                XmlNode col = tableRow.SelectSingleNode(rc["P1810_7_74"].ToString());
                                if (col != null) {
                                    // A language property gets one value per language, read from a
                                    // child named with the code from P1810_4_65 or, when that is
                                    // absent, from its Default child.
                                    if (Convert.ToBoolean(rc["P1810_7_87"])) {
                                        XmlNode def = col.SelectSingleNode("Default");
                                        foreach (DataRow lang in Manager.Languages.Rows) {
                                            XmlNode langres = col.SelectSingleNode(lang["P1810_4_65"].ToString());
                                            if (langres == null) {
                                                langres = def;
                                            }

                                            // The field and the marker are appended in the same
                                            // pass as the parameter, so all three lists stay in
                                            // the same order.
                                            cmd.Parameters.Add("@" + rc["P1810_7_94"] + lang["P1810_4_65"].ToString(), (OleDbType)rc["P1810_7_82"]).Value = langres.InnerText;

                                            if (sbField.Length == 0) {
                                                sbField.Append("[" + col.Name + lang["P1810_4_65"].ToString() + "]");
                                            }
                                            else {
                                                sbField.Append(",[" + col.Name + lang["P1810_4_65"].ToString() + "]");
                                            }

                                            if (sbParameter.Length == 0) {
                                                sbParameter.Append("@" + rc["P1810_7_94"] + lang["P1810_4_65"].ToString());
                                            }
                                            else {
                                                sbParameter.Append(",@" + rc["P1810_7_94"] + lang["P1810_4_65"].ToString());
                                            }
                                        }
                                    }
                                    else {
                                        // A RowLang column ignores the XML text and gets every
                                        // P1810_4_64 code in the form "|a|b|".
                                        if (col.Name == "RowLang") {
                                            StringBuilder sbLang = new StringBuilder();
                                            foreach (DataRow lang in Manager.Languages.Rows) {
                                                sbLang.Append(lang["P1810_4_64"] + "|");
                                            }

                                            cmd.Parameters.Add("@" + rc["P1810_7_94"], (OleDbType)rc["P1810_7_82"]).Value = "|" + sbLang;

                                            if (sbField.Length == 0) {
                                                sbField.Append("[" + col.Name + "]");
                                            }
                                            else {
                                                sbField.Append(",[" + col.Name + "]");
                                            }

                                            if (sbParameter.Length == 0) {
                                                sbParameter.Append("@" + rc["P1810_7_94"]);
                                            }
                                            else {
                                                sbParameter.Append(",@" + rc["P1810_7_94"]);
                                            }
                                        }
                                        else if (!String.IsNullOrEmpty(col.InnerText) || !Convert.ToBoolean(rc["P1810_7_78"])) {
                                            // Guid columns need a Guid value, so the text is
                                            // parsed with the Guid constructor.
                                            if ((OleDbType)rc["P1810_7_82"] == OleDbType.Guid) {
                                                cmd.Parameters.Add("@" + rc["P1810_7_94"], (OleDbType)rc["P1810_7_82"]).Value = new Guid(col.InnerText);
                                            }
                                            else {
                                                cmd.Parameters.Add("@" + rc["P1810_7_94"], (OleDbType)rc["P1810_7_82"]).Value = col.InnerText;
                                            }

                                            if (sbField.Length == 0) {
                                                sbField.Append("[" + col.Name + "]");
                                            }
                                            else {
                                                sbField.Append(",[" + col.Name + "]");
                                            }

                                            if (sbParameter.Length == 0) {
                                                sbParameter.Append("@" + rc["P1810_7_94"]);
                                            }
                                            else {
                                                sbParameter.Append(",@" + rc["P1810_7_94"]);
                                            }
                                        }
                                    }
                                }
                            }

                            // All properties of one object share a table, so the first one's
                            // RealTableName names it.
                            cmd.CommandText = String.Concat("INSERT INTO ", properties[0]["RealTableName"],
                                "(" , sbField, ") VALUES(", sbParameter, ")");
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                //建索引
                foreach (DataRow row in dtblAllProperty.Rows) {
                    String actualTableName = row["RealTableName"].ToString();
                    if (actualTableName == "") continue;
                    String actualFieldName = row["P1810_7_74"].ToString();
                    if (actualFieldName == "") continue;

                    bool isPK = (bool)row["P1810_7_88"];
                    bool isUnique = (bool)row["P1810_7_89"];
                    if (!isPK && !isUnique) continue;

                    String propertyEn = row["P1810_7_94"].ToString();
                    bool lang = (bool)row["P1810_7_87"];

                    foreach (DataRow l in Manager.Languages.Rows) {
                        // With instanceID 7 and P1810_7_94 "X" the index is idx_7_X, with the
                        // language code added for language columns; a primary key gets a "pk_"
                        // prefix on that name.
                        String indexName = "idx_" + instanceID + "_" + propertyEn;
                        String actualName = actualFieldName;
                        if (lang) {
                            indexName += l["P1810_4_65"];
                            actualName += l["P1810_4_65"];
                        }

                        if (isPK) {
                            cmd.CommandText = "ALTER TABLE [" + actualTableName + "] ADD CONSTRAINT [pk_" + indexName + "] Primary Key ([" + actualName + "])";
                        }
                        else if (isUnique) {
                            cmd.CommandText = "CREATE UNIQUE INDEX [" + indexName + "] ON [" + actualTableName + "]([" + actualName + "])";
                        }
                        cmd.ExecuteNonQuery();

                        // Language properties get one index per language column; others stop after
                        // the first.
                        if (!lang) break;
                    }
                }

                //建外键
                foreach (DataRow row in dtblAllProperty.Rows) {
                    String actualTableName = row["RealTableName"].ToString();
                    if (actualTableName == "") continue;
                    String actualFieldName = row["P1810_7_74"].ToString();
                    if (actualFieldName == "") continue;
                    Guid rodb2ModuleObjectGuid = (Guid)row["P1810_7_90"];
                    Guid rodb2PropertyGuid = (Guid)row["P1810_7_91"];
                    // Properties with an empty P1810_7_90 or P1810_7_91 have no reference and are
                    // skipped.
                    if (rodb2ModuleObjectGuid == Guid.Empty || rodb2PropertyGuid == Guid.Empty) continue;

                    // The referenced column is found among the same properties by object Guid and
                    // P1810_7_71.
                    DataRow[] dr = dtblAllProperty.Select("P1810_7_73='" + rodb2ModuleObjectGuid + "' and P1810_7_71='" + rodb2PropertyGuid + "'");
                    if (dr.Length == 0) continue;
                    String referTableName = dr[0]["RealTableName"].ToString();
                    String referFieldName = dr[0]["P1810_7_74"].ToString();

                    String name = "fk_" + instanceID + "_" + row["P1810_7_94"];

                    // Each cascade flag adds its clause only when set; with neither set, no
                    // cascade clause is appended.
                    String del = Convert.ToBoolean(row["P1810_7_93"]) ? " ON DELETE CASCADE" : "";
                    String upd = Convert.ToBoolean(row["P1810_7_92"]) ? " ON UPDATE CASCADE" : "";

                    cmd.CommandText = "ALTER TABLE [" + actualTableName + "] ADD CONSTRAINT [" + name + "] FOREIGN KEY ([" + actualFieldName +
                        "]) REFERENCES [" + referTableName + "]([" + referFieldName + "])" + del + upd;
                    cmd.ExecuteNonQuery();
                }
            }
            finally {
                // The separate connection is closed whatever happened, but exceptions still reach
                // the caller, leaving behind any tables already created.
                if (con != null) {
                    if (con.State != ConnectionState.Closed) {
                        con.Close();
                    }
                    con = null;
                }
                cmd = null;
            }
        }

        /// <summary>
        /// A new provider makes a random key and IV on each call, so encrypting the same text twice
        /// gives different output; both go into the result for Decrypt to use.
        /// </summary>
        public String Encrypt(String src) {
            DESCryptoServiceProvider cp = new DESCryptoServiceProvider();

            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, cp.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs, System.Text.Encoding.UTF8);

            sw.Write(src);
            // Closing the writer also closes the crypto stream, which writes the final padded
            // block into the memory stream before its bytes are read.
            sw.Close();

            // A DES key or IV is 8 bytes, which is 12 Base64 characters ending in one '='.
            // Replacing that '=' with '$' and '@' gives two separators, since Base64 never uses
            // those characters: key$, then IV@, then the ciphertext.
            String result = Convert.ToBase64String(cp.Key).Replace('=', '$') + Convert.ToBase64String(cp.IV).Replace('=', '@') + Convert.ToBase64String(ms.ToArray());

            cs.Close();
            ms.Close();
            cp.Clear();

            return result;
        }

        /// <summary>
        /// Any failure, such as a missing '$' or '@', bad Base64 or a wrong key, ends in the empty
        /// catch, so the caller gets String.Empty instead of an exception.
        /// </summary>
        public String Decrypt(String src) {
            String result = String.Empty;
            try {
                DESCryptoServiceProvider cp = new DESCryptoServiceProvider();

                int k = src.IndexOf('$');
                // Adding '=' back undoes the swap made in Encrypt and restores the key's Base64
                // padding.
                byte[] keyByte = Convert.FromBase64String(src.Substring(0, k) + '=');
                // The search starts after '$', so the IV is the text between the two separators.
                int v = src.IndexOf('@', k + 1);
                byte[] ivByte = Convert.FromBase64String(src.Substring(k + 1, v - k - 1) + '=');
                // All text after '@' is the Base64 ciphertext.
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(src.Substring(v + 1)));

                CryptoStream cs = new CryptoStream(ms, cp.CreateDecryptor(keyByte, ivByte), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8);

                // The plaintext is read back as UTF-8, the encoding Encrypt wrote it in.
                result = sr.ReadToEnd();

                sr.Close();
                cs.Close();
                ms.Close();
                cp.Clear();
            }
            catch {
            }

            return result;
        }
    }
}
