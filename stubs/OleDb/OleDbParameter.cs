// Stands in for the Jet OLE DB provider: OleDbParameter and OleDbParameterCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbParameter : DbParameter, ICloneable
    {
        string name = "";
        OleDbType type = OleDbType.VarWChar;
        internal bool TypeSet;
        object value;
        int size;
        ParameterDirection direction = ParameterDirection.Input;
        bool isNullable;
        string sourceColumn = "";
        DataRowVersion sourceVersion = DataRowVersion.Current;
        bool sourceColumnNullMapping;

        public OleDbParameter() { }
        public OleDbParameter(string name, object value) { this.name = name ?? ""; this.value = value; }
        public OleDbParameter(string name, OleDbType dataType) { this.name = name ?? ""; OleDbType = dataType; }
        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType) { this.size = size; }
        public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn) : this(name, dataType, size) { sourceColumn = srcColumn ?? ""; }
        public OleDbParameter(string parameterName, OleDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision,
            byte scale, string srcColumn, DataRowVersion srcVersion, object value) : this(parameterName, dbType, size, srcColumn)
        {
            this.direction = direction;
            this.isNullable = isNullable;
            Precision = precision;
            Scale = scale;
            sourceVersion = srcVersion;
            this.value = value;
        }

        public override string ParameterName { get { return name; } set { name = value ?? ""; } }

        public OleDbType OleDbType
        {
            get { return TypeSet || value == null || value is DBNull ? type : JetEngine.TypeOf(value); }
            set { type = value; TypeSet = true; }
        }

        public override DbType DbType
        {
            get {
                // Types left unmapped here, such as UnsignedSmallInt, UnsignedInt, DBTime and
                // Variant, give DbType.String. System.Data.OleDb gives UInt16, UInt32, Time and
                // Object for them.
                switch (OleDbType) {
                    case OleDbType.Guid: return DbType.Guid;
                    case OleDbType.Integer: return DbType.Int32;
                    case OleDbType.SmallInt: return DbType.Int16;
                    case OleDbType.TinyInt: return DbType.SByte;
                    case OleDbType.UnsignedTinyInt: return DbType.Byte;
                    case OleDbType.BigInt: return DbType.Int64;
                    case OleDbType.Boolean: return DbType.Boolean;
                    case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp: return DbType.DateTime;
                    case OleDbType.Currency: return DbType.Currency;
                    case OleDbType.Decimal: case OleDbType.Numeric: case OleDbType.VarNumeric: return DbType.Decimal;
                    case OleDbType.Double: return DbType.Double;
                    case OleDbType.Single: return DbType.Single;
                    case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary: return DbType.Binary;
                    case OleDbType.Char: case OleDbType.VarChar: case OleDbType.LongVarChar: return DbType.AnsiString;
                    default: return DbType.String;
                }
            }
            set {
                // System.Data.OleDb keeps UInt16, SByte, UInt32 and UInt64 on their own unsigned
                // or tiny OleDbTypes, maps Date, DateTime and Time to DBDate, DBTimeStamp and
                // DBTime, and maps Object to Variant. This stub widens them to signed types, Date
                // and VarWChar.
                switch (value) {
                    case DbType.Guid: OleDbType = OleDbType.Guid; break;
                    case DbType.Int32: case DbType.UInt16: OleDbType = OleDbType.Integer; break;
                    case DbType.Int16: case DbType.SByte: OleDbType = OleDbType.SmallInt; break;
                    case DbType.Byte: OleDbType = OleDbType.UnsignedTinyInt; break;
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: OleDbType = OleDbType.BigInt; break;
                    case DbType.Boolean: OleDbType = OleDbType.Boolean; break;
                    case DbType.Date: case DbType.DateTime: case DbType.DateTime2: case DbType.DateTimeOffset: case DbType.Time: OleDbType = OleDbType.Date; break;
                    case DbType.Currency: OleDbType = OleDbType.Currency; break;
                    case DbType.Decimal: case DbType.VarNumeric: OleDbType = OleDbType.Decimal; break;
                    case DbType.Double: OleDbType = OleDbType.Double; break;
                    case DbType.Single: OleDbType = OleDbType.Single; break;
                    case DbType.Binary: OleDbType = OleDbType.VarBinary; break;
                    case DbType.AnsiString: case DbType.AnsiStringFixedLength: OleDbType = OleDbType.VarChar; break;
                    default: OleDbType = OleDbType.VarWChar; break;
                }
            }
        }

        public override void ResetDbType() { type = OleDbType.VarWChar; TypeSet = false; }
        public void ResetOleDbType() { ResetDbType(); }

        public override object Value { get { return value; } set { this.value = value; } }
        public override int Size { get { return size; } set { size = value; } }
        public override ParameterDirection Direction { get { return direction; } set { direction = value; } }
        public override bool IsNullable { get { return isNullable; } set { isNullable = value; } }
        public override string SourceColumn { get { return sourceColumn; } set { sourceColumn = value ?? ""; } }
        public override DataRowVersion SourceVersion { get { return sourceVersion; } set { sourceVersion = value; } }
        public override bool SourceColumnNullMapping { get { return sourceColumnNullMapping; } set { sourceColumnNullMapping = value; } }
        public new byte Precision { get; set; }
        public new byte Scale { get; set; }

        public override string ToString() { return name; }

        object ICloneable.Clone()
        {
            OleDbParameter p = (OleDbParameter)MemberwiseClone();
            return p;
        }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<OleDbParameter> items = new List<OleDbParameter>();
        readonly object syncRoot = new object();

        internal OleDbParameterCollection() { }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return syncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public new OleDbParameter this[int index] { get { return items[index]; } set { items[index] = value; } }

        public new OleDbParameter this[string parameterName]
        {
            get {
                int i = IndexOf(parameterName);
                if (i < 0) throw new IndexOutOfRangeException("An OleDbParameter with ParameterName '" + parameterName + "' is not contained by this OleDbParameterCollection.");
                return items[i];
            }
            set {
                int i = IndexOf(parameterName);
                if (i < 0) throw new IndexOutOfRangeException("An OleDbParameter with ParameterName '" + parameterName + "' is not contained by this OleDbParameterCollection.");
                items[i] = value;
            }
        }

        public OleDbParameter Add(OleDbParameter value)
        {
            if (value == null) throw new ArgumentNullException("value");
            // Unlike System.Data.OleDb, this stub does not reject a parameter that already belongs
            // to this or another collection.
            items.Add(value);
            return value;
        }

        public override int Add(object value) { Add((OleDbParameter)value); return items.Count - 1; }
        public OleDbParameter Add(string parameterName, object value) { return Add(new OleDbParameter(parameterName, value)); }
        public OleDbParameter Add(string parameterName, OleDbType oleDbType) { return Add(new OleDbParameter(parameterName, oleDbType)); }
        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size) { return Add(new OleDbParameter(parameterName, oleDbType, size)); }
        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size, string sourceColumn) { return Add(new OleDbParameter(parameterName, oleDbType, size, sourceColumn)); }
        public OleDbParameter AddWithValue(string parameterName, object value) { return Add(new OleDbParameter(parameterName, value)); }

        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public void AddRange(OleDbParameter[] values) { foreach (OleDbParameter v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as OleDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as OleDbParameter); }

        public override int IndexOf(string parameterName)
        {
            for (int i = 0; i < items.Count; i++) if (items[i].ParameterName == parameterName) return i;
            for (int i = 0; i < items.Count; i++) if (String.Equals(items[i].ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        /// <summary>
        /// Null is inserted here without the ArgumentNullException that System.Data.OleDb throws.
        /// </summary>
        public override void Insert(int index, object value) { items.Insert(index, (OleDbParameter)value); }
        /// <summary>
        /// A parameter that is not in the list is ignored here, where System.Data.OleDb throws
        /// ArgumentException.
        /// </summary>
        public override void Remove(object value) { items.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        /// <summary>
        /// An unknown name makes IndexOf return -1, so List.RemoveAt throws
        /// ArgumentOutOfRangeException instead of the IndexOutOfRangeException that
        /// System.Data.OleDb throws.
        /// </summary>
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }

        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (OleDbParameter)value; }
    }
}
