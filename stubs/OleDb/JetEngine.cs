// Stands in for the Jet OLE DB provider: runs translated Jet statements on SQLite (Mono.Data.Sqlite), emulates the
// Jet DDL SQLite lacks (ALTER TABLE ADD/DROP CONSTRAINT, per-table index names) and converts values both ways.
// Constraints added after CREATE TABLE are kept in the table MSysJetConstraints: a PRIMARY KEY or UNIQUE constraint
// becomes a unique index, a FOREIGN KEY with ON DELETE/UPDATE CASCADE becomes triggers; a FOREIGN KEY without
// cascade is recorded (for GetOleDbSchemaTable) but not enforced.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class JetColumn
    {
        public string Name;
        public string SqlType;
        public string Collate;
        public bool Identity;
        public bool NotNull;
        public string Default;
        public bool PrimaryKey;
        public bool Unique;
    }

    internal static class JetEngine
    {
        internal const string MetaTable = "MSysJetConstraints";
        static readonly object sync = new object();
        static bool registered;

        public static SqliteConnection OpenPhysical(string dataSource)
        {
            lock (sync) {
                if (!registered) {
                    JetFunctions.Register();
                    registered = true;
                }
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(dataSource));
            if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = dataSource;
            csb.Version = 3;
            csb["Enlist"] = "N";
            SqliteConnection con = new SqliteConnection(csb.ToString());
            con.Open();
            using (SqliteCommand cmd = con.CreateCommand()) {
                cmd.CommandText = "PRAGMA busy_timeout=30000";
                cmd.ExecuteNonQuery();
            }
            return con;
        }

        // ---------------------------------------------------------------- statements

        internal sealed class Prepared
        {
            public string Sql;
            public List<Tok> Tokens;
            public List<object> Args = new List<object>();
        }

        /// <summary>Translates a DML statement; returns null when the statement is DDL (then it was executed).</summary>
        public static Prepared Prepare(SqliteConnection con, string text, OleDbParameterCollection parameters, out int ddlResult)
        {
            ddlResult = 0;
            List<Tok> toks = JetSql.Nest(JetSql.Tokenize(text));
            while (toks.Count > 0 && toks[toks.Count - 1].IsSym(";")) toks.RemoveAt(toks.Count - 1);
            if (toks.Count > 0 && toks[0].Kind == TK.Word) {
                string first = toks[0].Upper;
                string second = toks.Count > 1 ? toks[1].Upper : "";
                if ((first == "CREATE" && (second == "TABLE" || second == "INDEX" || second == "UNIQUE"))
                    || (first == "ALTER" && second == "TABLE") || (first == "DROP" && (second == "TABLE" || second == "INDEX"))) {
                    Ddl(con, toks);
                    return null;
                }
            }
            Prepared p = new Prepared();
            List<Tok> order = new List<Tok>();
            p.Tokens = JetSql.Xlate(toks);
            JetSchema.Coerce(con, p.Tokens);
            p.Sql = JetSql.Emit(p.Tokens, order);
            int count = parameters == null ? 0 : parameters.Count;
            if (order.Count > count) throw new OleDbException("No value given for one or more required parameters.", null);
            for (int i = 0; i < order.Count; i++) p.Args.Add(ToStorage(parameters[i], order[i].ColumnType));
            return p;
        }

        public static SqliteCommand Command(SqliteConnection con, Prepared p)
        {
            SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = p.Sql;
            for (int i = 0; i < p.Args.Count; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, p.Args[i]));
            return cmd;
        }

        public static int Exec(SqliteConnection con, string sql)
        {
            using (SqliteCommand cmd = con.CreateCommand()) {
                cmd.CommandText = sql;
                return cmd.ExecuteNonQuery();
            }
        }

        static List<object[]> Query(SqliteConnection con, string sql, params object[] args)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand cmd = con.CreateCommand()) {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqliteParameter("@a" + i, args[i]));
                using (SqliteDataReader r = cmd.ExecuteReader()) {
                    while (r.Read()) {
                        object[] row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        // ---------------------------------------------------------------- DDL

        static string NameOf(Tok t)
        {
            if (t.Kind == TK.Name || t.Kind == TK.Word || t.Kind == TK.Str) return t.Text;
            throw new OleDbException("Syntax error in DDL near '" + t.Text + "'.", null);
        }

        static List<List<Tok>> SplitComma(List<Tok> items)
        {
            List<List<Tok>> parts = new List<List<Tok>> { new List<Tok>() };
            foreach (Tok t in items) {
                if (t.IsSym(",")) parts.Add(new List<Tok>());
                else parts[parts.Count - 1].Add(t);
            }
            if (parts[parts.Count - 1].Count == 0) parts.RemoveAt(parts.Count - 1);
            return parts;
        }

        static List<string> NameList(Tok group)
        {
            List<string> names = new List<string>();
            foreach (List<Tok> part in SplitComma(group.Items)) {
                if (part.Count > 0) names.Add(NameOf(part[0]));
            }
            return names;
        }

        static string QuoteList(IEnumerable<string> names)
        {
            List<string> q = new List<string>();
            foreach (string n in names) q.Add(JetSql.Quote(n));
            return String.Join(",", q.ToArray());
        }

        static void Ddl(SqliteConnection con, List<Tok> toks)
        {
            string first = toks[0].Upper;
            if (first == "CREATE") {
                if (toks[1].Is("TABLE")) CreateTable(con, toks);
                else CreateIndex(con, toks);
            }
            else if (first == "DROP") {
                if (toks[1].Is("TABLE")) DropTable(con, NameOf(toks[2]));
                else {
                    // DROP INDEX name ON table
                    string index = NameOf(toks[2]);
                    string table = toks.Count > 4 ? NameOf(toks[4]) : null;
                    DropIndex(con, table, index);
                }
            }
            else {
                AlterTable(con, toks);
            }
            JetSchema.Invalidate(con);
        }

        static void CreateTable(SqliteConnection con, List<Tok> toks)
        {
            string table = NameOf(toks[2]);
            Tok body = toks.Count > 3 ? toks[3] : null;
            if (body == null || body.Kind != TK.Group) throw new OleDbException("Syntax error in CREATE TABLE statement.", null);
            List<JetColumn> cols = new List<JetColumn>();
            List<List<Tok>> constraints = new List<List<Tok>>();
            foreach (List<Tok> def in SplitComma(body.Items)) {
                if (def.Count == 0) continue;
                if (def[0].Is("CONSTRAINT") || def[0].Is("PRIMARY") || def[0].Is("UNIQUE") || def[0].Is("FOREIGN")) constraints.Add(def);
                else cols.Add(ParseColumn(def, 0));
            }
            bool hasPk = false;
            // An IDENTITY or COUNTER column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT
            // whenever no other primary key is declared, so it is unique and indexed here. Jet
            // gives a COUNTER column declared without PRIMARY KEY no index.
            foreach (JetColumn c in cols) if (c.PrimaryKey && !c.Identity) hasPk = true;
            foreach (List<Tok> def in constraints) foreach (Tok t in def) if (t.Is("PRIMARY")) hasPk = true;
            StringBuilder sb = new StringBuilder("CREATE TABLE " + JetSql.Quote(table) + " (");
            for (int i = 0; i < cols.Count; i++) {
                if (i > 0) sb.Append(", ");
                sb.Append(ColumnSql(cols[i], !hasPk, false));
            }
            sb.Append(")");
            Exec(con, sb.ToString());
            foreach (JetColumn c in cols) {
                if (c.PrimaryKey && !(c.Identity && !hasPk)) AddConstraint(con, table, "pk_" + c.Name, "PRIMARY KEY", new List<string> { c.Name }, null, null, null, null);
                else if (c.Unique) AddConstraint(con, table, "uq_" + c.Name, "UNIQUE", new List<string> { c.Name }, null, null, null, null);
            }
            foreach (List<Tok> def in constraints) TableConstraint(con, table, def);
        }

        /// <summary>Parses "name type [(size)] [IDENTITY(1,1)|COUNTER] [NOT] NULL [DEFAULT x] [PRIMARY KEY|UNIQUE]".</summary>
        static JetColumn ParseColumn(List<Tok> def, int start)
        {
            JetColumn c = new JetColumn();
            c.Name = NameOf(def[start]);
            int i = start + 1;
            string type = "";
            Tok size = null;
            if (i < def.Count && def[i].Kind == TK.Word && !IsColumnAttr(def[i].Upper)) {
                type = def[i].Upper;
                i++;
                if (i < def.Count && def[i].Kind == TK.Word && (def[i].Is("PRECISION") || def[i].Is("VARYING") || def[i].Is("BINARY"))) i++;
                if (i < def.Count && def[i].Kind == TK.Group) { size = def[i]; i++; }
            }
            MapType(type, size, c);
            while (i < def.Count) {
                Tok t = def[i];
                string u = t.Kind == TK.Word ? t.Upper : t.Text;
                if (u == "IDENTITY" || u == "COUNTER" || u == "AUTOINCREMENT") {
                    c.Identity = true;
                    c.SqlType = "INTEGER";
                    i++;
                    // A seed and increment written as IDENTITY(seed, increment) or COUNTER(seed,
                    // increment) are skipped and never applied. Jet starts numbering at the seed
                    // and steps by the increment.
                    if (i < def.Count && def[i].Kind == TK.Group) i++;
                }
                else if (u == "NOT" && i + 1 < def.Count && def[i + 1].Is("NULL")) { c.NotNull = true; i += 2; }
                else if (u == "NULL") { i++; }
                else if (u == "DEFAULT") {
                    i++;
                    List<Tok> expr = new List<Tok>();
                    while (i < def.Count && !(def[i].Kind == TK.Word && IsColumnAttr(def[i].Upper) && !def[i].Is("NULL"))) {
                        if (def[i].Is("NULL") && expr.Count > 0) break;
                        if (def[i].Is("NOT") ) break;
                        expr.Add(def[i]);
                        i++;
                    }
                    c.Default = JetSql.DefaultExpr(expr, c.SqlType);
                }
                else if (u == "PRIMARY") { c.PrimaryKey = true; i += 2; }
                else if (u == "UNIQUE") { c.Unique = true; i++; }
                else if (u == "WITH") { i += 2; }
                else { i++; }
            }
            return c;
        }

        static bool IsColumnAttr(string u)
        {
            return u == "IDENTITY" || u == "COUNTER" || u == "AUTOINCREMENT" || u == "NOT" || u == "NULL" || u == "DEFAULT"
                || u == "PRIMARY" || u == "UNIQUE" || u == "CONSTRAINT" || u == "REFERENCES" || u == "WITH";
        }

        static void MapType(string type, Tok size, JetColumn c)
        {
            string args = size == null ? "" : JetSql.Emit(size.Items, null).Replace(" ", "");
            switch (type) {
                case "TEXT": case "VARCHAR": case "CHAR": case "NVARCHAR": case "NCHAR": case "STRING": case "ALPHANUMERIC":
                case "CHARACTER": case "VARCHAR2": case "NVARCHAR2":
                    // SQLite ignores the declared length, so a string longer than the size is
                    // stored whole. Jet rejects a value too long for a TEXT(n) field.
                    c.SqlType = "TEXT(" + (args == "" ? "255" : args) + ")";
                    // SQLite's NOCASE folds only ASCII letters, so non-ASCII letters compare
                    // case-sensitively here, unlike Jet's case-insensitive text comparison.
                    c.Collate = "NOCASE";
                    break;
                case "MEMO": case "LONGTEXT": case "LONGCHAR": case "NOTE": case "NTEXT":
                    c.SqlType = "MEMOTEXT";
                    c.Collate = "NOCASE";
                    break;
                case "INTEGER": case "INT": case "LONG": case "INTEGER4":
                    c.SqlType = "INTEGER";
                    break;
                case "SMALLINT": case "SHORT": case "INTEGER2":
                    c.SqlType = "SMALLINT";
                    break;
                case "BYTE": case "TINYINT": case "INTEGER1":
                    c.SqlType = "TINYINT";
                    break;
                case "COUNTER": case "AUTOINCREMENT": case "IDENTITY":
                    c.SqlType = "INTEGER";
                    c.Identity = true;
                    break;
                case "BIT": case "YESNO": case "LOGICAL": case "LOGICAL1": case "BOOLEAN":
                    c.SqlType = "YESNO";
                    break;
                case "DATETIME": case "DATE": case "TIME": case "TIMESTAMP": case "SMALLDATETIME":
                    c.SqlType = "DATETIMETEXT";
                    break;
                case "CURRENCY": case "MONEY": case "SMALLMONEY":
                    c.SqlType = "CURRENCYNUM";
                    break;
                case "DECIMAL": case "NUMERIC": case "DEC":
                    c.SqlType = "DECIMALNUM(" + (args == "" ? "18,0" : args) + ")";
                    break;
                case "DOUBLE": case "FLOAT": case "FLOAT8": case "NUMBER":
                    c.SqlType = "DOUBLE";
                    break;
                case "REAL": case "SINGLE": case "FLOAT4": case "IEEESINGLE":
                    c.SqlType = "SINGLEFLOAT";
                    break;
                case "GUID": case "UNIQUEIDENTIFIER":
                    c.SqlType = "GUIDTEXT";
                    c.Collate = "NOCASE";
                    break;
                case "BINARY": case "VARBINARY": case "LONGBINARY": case "IMAGE": case "OLEOBJECT": case "GENERAL":
                    c.SqlType = "BLOB";
                    break;
                case "":
                    c.SqlType = "";
                    break;
                default:
                    c.SqlType = type + (args == "" ? "" : "(" + args + ")");
                    break;
            }
        }

        static string ColumnSql(JetColumn c, bool identityIsKey, bool forAlter)
        {
            StringBuilder sb = new StringBuilder(JetSql.Quote(c.Name) + (c.SqlType == "" ? "" : " " + c.SqlType));
            if (c.Identity && identityIsKey && !forAlter) sb.Append(" PRIMARY KEY AUTOINCREMENT");
            // For ALTER TABLE ADD COLUMN, NOT NULL without a DEFAULT is left out because SQLite
            // will not add such a column. The new column therefore accepts nulls on later inserts,
            // which Jet would refuse.
            if (c.NotNull && !(forAlter && c.Default == null)) sb.Append(" NOT NULL");
            if (c.Default != null) sb.Append(" DEFAULT " + c.Default);
            if (c.Collate != null) sb.Append(" COLLATE " + c.Collate);
            return sb.ToString();
        }

        /// <summary>[CONSTRAINT name] PRIMARY KEY (cols) | UNIQUE (cols) | FOREIGN KEY (cols) REFERENCES t [(cols)] [ON DELETE/UPDATE CASCADE]</summary>
        static void TableConstraint(SqliteConnection con, string table, List<Tok> def)
        {
            int i = 0;
            string name = null;
            if (def[0].Is("CONSTRAINT")) { name = NameOf(def[1]); i = 2; }
            string kind = def[i].Upper;
            if (kind == "PRIMARY" || kind == "FOREIGN") i += 2; else i += 1;
            List<string> cols = NameList(def[i]);
            i++;
            if (kind == "PRIMARY") { AddConstraint(con, table, name ?? "pk_" + table, "PRIMARY KEY", cols, null, null, null, null); return; }
            if (kind == "UNIQUE") { AddConstraint(con, table, name ?? "uq_" + table + "_" + cols[0], "UNIQUE", cols, null, null, null, null); return; }
            if (kind != "FOREIGN") throw new OleDbException("Unsupported constraint: " + kind, null);
            // REFERENCES
            i++;
            string refTable = NameOf(def[i]);
            i++;
            List<string> refCols = null;
            if (i < def.Count && def[i].Kind == TK.Group) { refCols = NameList(def[i]); i++; }
            if (refCols == null) refCols = PrimaryKeyColumns(con, refTable);
            string upd = "NO ACTION", del = "NO ACTION";
            while (i + 2 < def.Count + 1 && i < def.Count) {
                if (def[i].Is("ON") && i + 2 < def.Count) {
                    string rule = def[i + 2].Upper;
                    int used = 3;
                    if (rule == "SET" && i + 3 < def.Count) { rule = "SET " + def[i + 3].Upper; used = 4; }
                    if (rule == "NO" && i + 3 < def.Count) { rule = "NO ACTION"; used = 4; }
                    if (def[i + 1].Is("DELETE")) del = rule; else upd = rule;
                    i += used;
                }
                else i++;
            }
            AddConstraint(con, table, name ?? "fk_" + table + "_" + refTable, "FOREIGN KEY", cols, refTable, refCols, upd, del);
        }

        static List<string> PrimaryKeyColumns(SqliteConnection con, string table)
        {
            EnsureMeta(con);
            foreach (object[] row in Query(con, "SELECT cols FROM " + MetaTable + " WHERE tbl=@a0 COLLATE NOCASE AND kind='PRIMARY KEY'", table)) {
                return new List<string>(row[0].ToString().Split(','));
            }
            List<string> pk = new List<string>();
            foreach (object[] row in Query(con, "SELECT name FROM pragma_table_info(@a0) WHERE pk>0 ORDER BY pk", table)) pk.Add(row[0].ToString());
            return pk;
        }

        static void EnsureMeta(SqliteConnection con)
        {
            Exec(con, "CREATE TABLE IF NOT EXISTS " + MetaTable + " (name TEXT COLLATE NOCASE, tbl TEXT COLLATE NOCASE, kind TEXT, cols TEXT, reftbl TEXT COLLATE NOCASE, refcols TEXT, updrule TEXT, delrule TEXT)");
        }

        static string IndexName(string table, string name) { return table + "$" + name; }

        static void AddConstraint(SqliteConnection con, string table, string name, string kind, List<string> cols,
            string refTable, List<string> refCols, string upd, string del)
        {
            EnsureMeta(con);
            if (kind == "PRIMARY KEY" || kind == "UNIQUE") {
                Exec(con, "CREATE UNIQUE INDEX " + JetSql.Quote(IndexName(table, name)) + " ON " + JetSql.Quote(table) + " (" + QuoteList(cols) + ")");
            }
            else {
                string fkName = "fk$" + table + "$" + name;
                // Only cascading delete and update actions are emulated by triggers. Inserting or
                // updating a child row whose key has no parent row is not rejected, as an enforced
                // Jet relationship would do.
                if (del == "CASCADE" || del == "SET NULL") {
                    StringBuilder sb = new StringBuilder("CREATE TRIGGER " + JetSql.Quote(fkName + "$del") + " AFTER DELETE ON " + JetSql.Quote(refTable) + " FOR EACH ROW BEGIN ");
                    if (del == "CASCADE") sb.Append("DELETE FROM " + JetSql.Quote(table));
                    else sb.Append("UPDATE " + JetSql.Quote(table) + " SET " + Pairs(cols, null, "NULL", ", "));
                    sb.Append(" WHERE " + Pairs(cols, refCols, "OLD.", " AND ") + "; END");
                    Exec(con, sb.ToString());
                }
                if (upd == "CASCADE" || upd == "SET NULL") {
                    StringBuilder sb = new StringBuilder("CREATE TRIGGER " + JetSql.Quote(fkName + "$upd") + " AFTER UPDATE OF " + QuoteList(refCols) + " ON " + JetSql.Quote(refTable) + " FOR EACH ROW BEGIN ");
                    sb.Append("UPDATE " + JetSql.Quote(table) + " SET " + (upd == "CASCADE" ? Pairs(cols, refCols, "NEW.", ", ") : Pairs(cols, null, "NULL", ", ")));
                    sb.Append(" WHERE " + Pairs(cols, refCols, "OLD.", " AND ") + "; END");
                    Exec(con, sb.ToString());
                }
            }
            using (SqliteCommand cmd = con.CreateCommand()) {
                cmd.CommandText = "INSERT INTO " + MetaTable + " (name, tbl, kind, cols, reftbl, refcols, updrule, delrule) VALUES (@a0,@a1,@a2,@a3,@a4,@a5,@a6,@a7)";
                object[] vals = { name, table, kind, String.Join(",", cols.ToArray()), (object)refTable ?? DBNull.Value,
                    refCols == null ? (object)DBNull.Value : String.Join(",", refCols.ToArray()), (object)upd ?? DBNull.Value, (object)del ?? DBNull.Value };
                for (int i = 0; i < vals.Length; i++) cmd.Parameters.Add(new SqliteParameter("@a" + i, vals[i]));
                cmd.ExecuteNonQuery();
            }
        }

        static string Pairs(List<string> cols, List<string> refCols, string prefix, string sep)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < cols.Count; i++) {
                if (refCols == null) parts.Add(JetSql.Quote(cols[i]) + "=" + prefix);
                else parts.Add(JetSql.Quote(cols[i]) + "=" + prefix + JetSql.Quote(refCols[i]));
            }
            return String.Join(sep, parts.ToArray());
        }

        static bool DropConstraint(SqliteConnection con, string table, string name)
        {
            EnsureMeta(con);
            List<object[]> rows = Query(con, "SELECT name, tbl, kind FROM " + MetaTable + " WHERE tbl=@a0 AND name=@a1", table, name);
            if (rows.Count == 0) return false;
            foreach (object[] row in rows) {
                string t = row[1].ToString(), n = row[0].ToString();
                if (row[2].ToString() == "FOREIGN KEY") {
                    Exec(con, "DROP TRIGGER IF EXISTS " + JetSql.Quote("fk$" + t + "$" + n + "$del"));
                    Exec(con, "DROP TRIGGER IF EXISTS " + JetSql.Quote("fk$" + t + "$" + n + "$upd"));
                }
                else {
                    Exec(con, "DROP INDEX IF EXISTS " + JetSql.Quote(IndexName(t, n)));
                }
            }
            Query(con, "DELETE FROM " + MetaTable + " WHERE tbl=@a0 AND name=@a1", table, name);
            return true;
        }

        static void CreateIndex(SqliteConnection con, List<Tok> toks)
        {
            int i = 1;
            bool unique = false;
            if (toks[i].Is("UNIQUE")) { unique = true; i++; }
            i++; // INDEX
            string name = NameOf(toks[i++]);
            i++; // ON
            string table = NameOf(toks[i++]);
            Tok cols = toks[i++];
            bool primary = false;
            // Of Jet's index options only WITH PRIMARY has an effect. WITH DISALLOW NULL and WITH
            // IGNORE NULL are read past and change nothing.
            for (; i < toks.Count; i++) if (toks[i].Is("PRIMARY")) primary = true;
            if (primary) {
                List<string> names = NameList(cols);
                AddConstraint(con, table, name, "PRIMARY KEY", names, null, null, null, null);
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (List<Tok> part in SplitComma(cols.Items)) {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(JetSql.Quote(NameOf(part[0])));
                if (part.Count > 1 && (part[1].Is("ASC") || part[1].Is("DESC"))) sb.Append(" " + part[1].Upper);
            }
            Exec(con, "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + JetSql.Quote(IndexName(table, name)) + " ON " + JetSql.Quote(table) + " (" + sb + ")");
        }

        static void DropIndex(SqliteConnection con, string table, string index)
        {
            if (table != null && DropConstraint(con, table, index)) return;
            if (table != null) Exec(con, "DROP INDEX " + JetSql.Quote(IndexName(table, index)));
            else Exec(con, "DROP INDEX " + JetSql.Quote(index));
        }

        static void DropTable(SqliteConnection con, string table)
        {
            EnsureMeta(con);
            foreach (object[] row in Query(con, "SELECT tbl, name FROM " + MetaTable + " WHERE reftbl=@a0 OR tbl=@a0", table)) {
                DropConstraint(con, row[0].ToString(), row[1].ToString());
            }
            Exec(con, "DROP TABLE " + JetSql.Quote(table));
        }

        static void AlterTable(SqliteConnection con, List<Tok> toks)
        {
            string table = NameOf(toks[2]);
            Tok action = toks[3];
            int i = 4;
            if (action.Is("ADD")) {
                if (toks[i].Is("CONSTRAINT") || toks[i].Is("PRIMARY") || toks[i].Is("UNIQUE") || toks[i].Is("FOREIGN")) {
                    TableConstraint(con, table, toks.GetRange(i, toks.Count - i));
                    return;
                }
                if (toks[i].Is("COLUMN")) i++;
                foreach (List<Tok> def in SplitComma(toks.GetRange(i, toks.Count - i))) {
                    JetColumn c = ParseColumn(def, 0);
                    string dflt = null;
                    if (c.Default != null && c.Default.StartsWith("(")) {
                        // SQLite adds no column with a non-constant default: new rows get it from a trigger
                        dflt = c.Default;
                        c.Default = null;
                    }
                    Exec(con, "ALTER TABLE " + JetSql.Quote(table) + " ADD COLUMN " + ColumnSql(c, false, true));
                    if (dflt != null) {
                        // The trigger fills the column whenever the inserted value is NULL, so an
                        // explicit NULL also receives the default. Jet applies a default only when
                        // the column is omitted from the insert.
                        Exec(con, "CREATE TRIGGER " + JetSql.Quote("dflt$" + table + "$" + c.Name) + " AFTER INSERT ON " + JetSql.Quote(table)
                            + " FOR EACH ROW WHEN NEW." + JetSql.Quote(c.Name) + " IS NULL BEGIN UPDATE " + JetSql.Quote(table) + " SET "
                            + JetSql.Quote(c.Name) + "=" + dflt + " WHERE rowid=NEW.rowid; END");
                    }
                    if (c.PrimaryKey) AddConstraint(con, table, "pk_" + c.Name, "PRIMARY KEY", new List<string> { c.Name }, null, null, null, null);
                    else if (c.Unique) AddConstraint(con, table, "uq_" + c.Name, "UNIQUE", new List<string> { c.Name }, null, null, null, null);
                }
            }
            else if (action.Is("DROP")) {
                if (toks[i].Is("CONSTRAINT")) {
                    string name = NameOf(toks[i + 1]);
                    if (!DropConstraint(con, table, name)) {
                        Exec(con, "DROP INDEX IF EXISTS " + JetSql.Quote(IndexName(table, name)));
                    }
                    return;
                }
                if (toks[i].Is("COLUMN")) i++;
                foreach (List<Tok> part in SplitComma(toks.GetRange(i, toks.Count - i))) {
                    DropColumn(con, table, NameOf(part[0]));
                }
            }
            else if (action.Is("ALTER")) {
                if (toks[i].Is("COLUMN")) i++;
                AlterColumn(con, table, ParseColumn(toks, i));
            }
            else {
                throw new OleDbException("Syntax error in ALTER TABLE statement.", null);
            }
        }

        static void DropColumn(SqliteConnection con, string table, string column)
        {
            EnsureMeta(con);
            foreach (object[] row in Query(con, "SELECT tbl, name, cols, reftbl, refcols FROM " + MetaTable + " WHERE tbl=@a0 OR reftbl=@a0", table)) {
                bool hit = (String.Equals(row[0].ToString(), table, StringComparison.OrdinalIgnoreCase) && Array.IndexOf(row[2].ToString().ToUpperInvariant().Split(','), column.ToUpperInvariant()) >= 0)
                    || (String.Equals(Convert.ToString(row[3]), table, StringComparison.OrdinalIgnoreCase) && Array.IndexOf(Convert.ToString(row[4]).ToUpperInvariant().Split(','), column.ToUpperInvariant()) >= 0);
                if (hit) DropConstraint(con, row[0].ToString(), row[1].ToString());
            }
            foreach (object[] idx in Query(con, "SELECT name FROM pragma_index_list(@a0) WHERE origin='c'", table)) {
                foreach (object[] ic in Query(con, "SELECT name FROM pragma_index_info(@a0)", idx[0].ToString())) {
                    if (String.Equals(Convert.ToString(ic[0]), column, StringComparison.OrdinalIgnoreCase)) {
                        Exec(con, "DROP INDEX " + JetSql.Quote(idx[0].ToString()));
                        break;
                    }
                }
            }
            Exec(con, "DROP TRIGGER IF EXISTS " + JetSql.Quote("dflt$" + table + "$" + column));
            Exec(con, "ALTER TABLE " + JetSql.Quote(table) + " DROP COLUMN " + JetSql.Quote(column));
        }

        /// <summary>ALTER TABLE t ALTER COLUMN c type: SQLite keeps any value in any column, so only the declared type is rewritten.</summary>
        static void AlterColumn(SqliteConnection con, string table, JetColumn c)
        {
            string tmp = "__alter_" + Guid.NewGuid().ToString("N");
            Exec(con, "ALTER TABLE " + JetSql.Quote(table) + " ADD COLUMN " + JetSql.Quote(tmp) + " " + c.SqlType + (c.Collate != null ? " COLLATE " + c.Collate : ""));
            Exec(con, "UPDATE " + JetSql.Quote(table) + " SET " + JetSql.Quote(tmp) + "=" + JetSql.Quote(c.Name));
            DropColumn(con, table, c.Name);
            Exec(con, "ALTER TABLE " + JetSql.Quote(table) + " RENAME COLUMN " + JetSql.Quote(tmp) + " TO " + JetSql.Quote(c.Name));
        }

        // ---------------------------------------------------------------- values

        /// <summary>The parameter's value in storage form, converted to its OleDbType; a text (or untyped) value
        /// compared with or stored in a typed column is converted to the column's type, as Jet does.</summary>
        internal static object ToStorage(OleDbParameter p, string columnType)
        {
            object v = p.Value;
            if (v == null || v is DBNull) return DBNull.Value;
            OleDbType type = p.TypeSet ? p.OleDbType : TypeOf(v);
            if (columnType != null && v is string && IsText(type) && type != OleDbType.Binary && type != OleDbType.VarBinary && type != OleDbType.LongVarBinary) {
                OleDbType ct = JetSchema.OleDbTypeOf(columnType, null);
                if (ct != OleDbType.WChar && ct != OleDbType.LongVarWChar && ct != OleDbType.LongVarBinary) {
                    try { return ToStorage(v, ct); } catch (Exception) { }
                }
            }
            try {
                return ToStorage(v, type);
            }
            catch (FormatException e) {
                throw new OleDbException("Data type mismatch in criteria expression.", e);
            }
            catch (InvalidCastException e) {
                throw new OleDbException("Data type mismatch in criteria expression.", e);
            }
        }

        internal static OleDbType TypeOf(object v)
        {
            if (v is Guid) return OleDbType.Guid;
            if (v is bool) return OleDbType.Boolean;
            if (v is DateTime) return OleDbType.Date;
            if (v is decimal) return OleDbType.Currency;
            if (v is double) return OleDbType.Double;
            if (v is float) return OleDbType.Single;
            if (v is int || v is short || v is byte || v is sbyte || v is ushort) return OleDbType.Integer;
            if (v is long || v is uint || v is ulong) return OleDbType.BigInt;
            if (v is byte[]) return OleDbType.VarBinary;
            return OleDbType.VarWChar;
        }

        internal static object ToStorage(object v, OleDbType type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            string s = v as string;
            if (s != null && s.Length == 0 && !IsText(type)) return DBNull.Value;
            switch (type) {
                case OleDbType.Guid:
                    if (v is Guid) return ((Guid)v).ToString("D");
                    if (v is byte[]) return new Guid((byte[])v).ToString("D");
                    return new Guid(v.ToString().Trim()).ToString("D");
                case OleDbType.Boolean:
                    // True is stored as 1 here, while Jet stores a true Yes/No value as -1. A bool
                    // sent to an integer-typed parameter still becomes -1 below.
                    return ToBool(v) ? 1L : 0L;
                case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp: case OleDbType.DBTime: case OleDbType.Filetime:
                    // Jet keeps a date as a double day count; here it is stored as text in
                    // JetSql.DateFormat.
                    return ToDate(v).ToString(JetSql.DateFormat, inv);
                case OleDbType.Integer: case OleDbType.SmallInt: case OleDbType.TinyInt: case OleDbType.UnsignedTinyInt:
                case OleDbType.UnsignedSmallInt: case OleDbType.UnsignedInt: case OleDbType.BigInt: case OleDbType.UnsignedBigInt:
                    if (v is bool) return (bool)v ? -1L : 0L;
                    if (v is Enum) return Convert.ToInt64(v);
                    if (s != null) {
                        double d = Double.Parse(s.Trim(), NumberStyles.Float, inv);
                        return (long)Math.Round(d, MidpointRounding.ToEven);
                    }
                    if (v is double || v is float || v is decimal) return (long)Math.Round(Convert.ToDouble(v, inv), MidpointRounding.ToEven);
                    return Convert.ToInt64(v, inv);
                // Currency and Decimal values become doubles here, so digits beyond a double's
                // precision are lost. Jet stores Currency as a scaled integer with four decimals
                // and keeps Decimal exact.
                case OleDbType.Currency: case OleDbType.Decimal: case OleDbType.Numeric: case OleDbType.VarNumeric:
                case OleDbType.Double: case OleDbType.Single:
                    if (v is bool) return (bool)v ? -1.0 : 0.0;
                    if (s != null) return Double.Parse(s.Trim(), NumberStyles.Float, inv);
                    return Convert.ToDouble(v, inv);
                case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary:
                    if (v is byte[]) return v;
                    if (v is Guid) return ((Guid)v).ToByteArray();
                    return Encoding.Unicode.GetBytes(v.ToString());
                default:
                    if (v is DateTime) return ((DateTime)v).ToString(JetSql.DateFormat, inv);
                    if (v is Guid) return ((Guid)v).ToString("D");
                    if (v is bool) return (bool)v ? "True" : "False";
                    if (v is byte[]) return Encoding.Unicode.GetString((byte[])v);
                    return Convert.ToString(v, inv);
            }
        }

        static bool IsText(OleDbType t)
        {
            return t == OleDbType.Char || t == OleDbType.VarChar || t == OleDbType.WChar || t == OleDbType.VarWChar
                || t == OleDbType.LongVarChar || t == OleDbType.LongVarWChar || t == OleDbType.BSTR || t == OleDbType.Variant
                || t == OleDbType.Binary || t == OleDbType.VarBinary || t == OleDbType.LongVarBinary;
        }

        internal static bool ToBool(object v)
        {
            if (v is bool) return (bool)v;
            string s = v as string;
            if (s != null) {
                s = s.Trim();
                if (String.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || String.Equals(s, "yes", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(s, "on", StringComparison.OrdinalIgnoreCase)) return true;
                if (String.Equals(s, "false", StringComparison.OrdinalIgnoreCase) || String.Equals(s, "no", StringComparison.OrdinalIgnoreCase)
                    || String.Equals(s, "off", StringComparison.OrdinalIgnoreCase)) return false;
                return Double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) != 0;
            }
            return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
        }

        internal static DateTime ToDate(object v)
        {
            if (v is DateTime) return (DateTime)v;
            if (v is DateTimeOffset) return ((DateTimeOffset)v).DateTime;
            string s = v as string;
            if (s != null) {
                DateTime d;
                if (JetSql.TryParseDate(s, out d)) return d;
                throw new FormatException("Not a date: " + s);
            }
            return DateTime.FromOADate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
        }
    }
}
