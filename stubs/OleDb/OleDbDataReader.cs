// Stands in for the Jet OLE DB provider: OleDbDataReader. Reads the whole SQLite result at once (so a reader left
// open never blocks the next command) and types the values as Jet gives them, by the column's declared type:
// Guid, Int32, Boolean, DateTime, Decimal (CURRENCY/DECIMAL), Double, String; DBNull for null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        readonly List<object[]> rows = new List<object[]>();
        string[] names = new string[0];
        Type[] types = new Type[0];
        string[] declTypes = new string[0];
        int index = -1;
        bool closed;
        int recordsAffected = -1;
        readonly OleDbConnection closeConnection;

        internal OleDbDataReader(SqliteDataReader r, OleDbConnection closeConnection, JetSchema.Hints hints)
        {
            this.closeConnection = closeConnection;
            int n = r.FieldCount;
            names = new string[n];
            types = new Type[n];
            declTypes = new string[n];
            for (int i = 0; i < n; i++) {
                names[i] = r.GetName(i);
                if (hints != null) names[i] = hints.Name(i, names[i]);
                string decl = null;
                try { decl = r.GetDataTypeName(i); } catch { }
                if (String.IsNullOrEmpty(decl) && hints != null) decl = hints.DeclType(i, names[i]);
                declTypes[i] = decl ?? "";
                types[i] = JetSchema.ClrType(decl);
            }
            while (r.Read()) {
                object[] row = new object[n];
                for (int i = 0; i < n; i++) {
                    object raw;
                    try { raw = r.GetValue(i); }
                    catch (Exception) {
                        // a value the declared type does not fit (Mono.Data.Sqlite converts by declared type)
                        try { raw = r.GetString(i); } catch (Exception) { raw = DBNull.Value; }
                    }
                    row[i] = JetSchema.FromStorage(raw, types[i]);
                }
                rows.Add(row);
            }
            recordsAffected = r.RecordsAffected;
            for (int i = 0; i < n; i++) {
                if (types[i] != null) continue;
                // expression column: type from its values (integers as Int32, Double if any value is not integral)
                Type t = null;
                foreach (object[] row in rows) {
                    object v = row[i];
                    if (v is DBNull) continue;
                    Type vt = v.GetType();
                    if (t == null) t = vt;
                    else if (t != vt) t = (t == typeof(int) || t == typeof(long) || t == typeof(double)) && (vt == typeof(int) || vt == typeof(long) || vt == typeof(double)) ? typeof(double) : typeof(string);
                }
                if (t == null) t = typeof(string);
                if (t == typeof(string)) t = JetSchema.TextType(rows, i);
                types[i] = t;
                foreach (object[] row in rows) {
                    if (!(row[i] is DBNull) && row[i].GetType() != t) row[i] = t == typeof(string) ? JetFunctions.Str(row[i]) : JetSchema.FromStorage(row[i], t);
                }
            }
        }

        internal OleDbDataReader(int recordsAffected, OleDbConnection closeConnection)
        {
            this.recordsAffected = recordsAffected;
            this.closeConnection = closeConnection;
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return names.Length; } }
        public override bool HasRows { get { return rows.Count > 0; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return recordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override void Close()
        {
            if (closed) return;
            closed = true;
            if (closeConnection != null) closeConnection.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override bool NextResult() { index = rows.Count; return false; }

        public override bool Read()
        {
            if (closed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            if (index < rows.Count) index++;
            return index < rows.Count;
        }

        object[] Current
        {
            get {
                if (closed) throw new InvalidOperationException("Invalid attempt to read when reader is closed.");
                if (index < 0 || index >= rows.Count) throw new InvalidOperationException("No data exists for the row/column.");
                return rows[index];
            }
        }

        public override string GetName(int ordinal) { return names[ordinal]; }
        /// <summary>
        /// This gives the name of an OleDbType member, while the real reader gives the OLE DB type
        /// name, such as DBTYPE_I4.
        /// </summary>
        public override string GetDataTypeName(int ordinal) { return JetSchema.OleDbTypeOf(declTypes[ordinal], types[ordinal]).ToString(); }
        public override Type GetFieldType(int ordinal) { return types[ordinal]; }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] == name) return i;
            for (int i = 0; i < names.Length; i++) if (String.Equals(names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        public override object GetValue(int ordinal) { return Current[ordinal]; }

        public override int GetValues(object[] values)
        {
            object[] row = Current;
            int n = Math.Min(values.Length, row.Length);
            Array.Copy(row, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) { return Current[ordinal] is DBNull; }
        /// <summary>
        /// The typed getters go through Convert, so a value of another type is converted, while the
        /// real reader throws InvalidCastException unless the column already has that type. For
        /// example, a Double 2.5 read by GetInt32 gives 2 here.
        /// </summary>
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }

        public override Guid GetGuid(int ordinal)
        {
            object v = GetValue(ordinal);
            // A value that is not a Guid is parsed from its text here, while the real reader
            // throws for a column that is not a Guid.
            return v is Guid ? (Guid)v : new Guid(v.ToString());
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])GetValue(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override DataTable GetSchemaTable()
        {
            DataTable t = new DataTable("SchemaTable");
            t.Columns.Add("ColumnName", typeof(string));
            t.Columns.Add("ColumnOrdinal", typeof(int));
            t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("NumericPrecision", typeof(short));
            t.Columns.Add("NumericScale", typeof(short));
            t.Columns.Add("DataType", typeof(Type));
            t.Columns.Add("ProviderType", typeof(int));
            t.Columns.Add("IsLong", typeof(bool));
            t.Columns.Add("AllowDBNull", typeof(bool));
            t.Columns.Add("IsReadOnly", typeof(bool));
            t.Columns.Add("IsRowVersion", typeof(bool));
            t.Columns.Add("IsUnique", typeof(bool));
            t.Columns.Add("IsKey", typeof(bool));
            t.Columns.Add("IsAutoIncrement", typeof(bool));
            t.Columns.Add("BaseSchemaName", typeof(string));
            t.Columns.Add("BaseCatalogName", typeof(string));
            t.Columns.Add("BaseTableName", typeof(string));
            t.Columns.Add("BaseColumnName", typeof(string));
            for (int i = 0; i < names.Length; i++) {
                OleDbType ot = JetSchema.OleDbTypeOf(declTypes[i], types[i]);
                // Column sizes are fixed by kind: 1073741823 for long text and 255 otherwise.
                // Every column is reported as nullable, not a key, not unique and not
                // auto-increment, with null precision, scale and base table. The real reader
                // reports the provider's column metadata instead.
                t.Rows.Add(names[i], i, ot == OleDbType.LongVarWChar ? 1073741823 : 255, DBNull.Value, DBNull.Value, types[i], (int)ot,
                    ot == OleDbType.LongVarWChar, true, false, false, false, false, false, DBNull.Value, DBNull.Value, DBNull.Value, names[i]);
            }
            return t;
        }
    }
}
