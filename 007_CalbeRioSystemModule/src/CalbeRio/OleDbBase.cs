/*
 * Base for data access classes. BeginWork opens an OLE DB connection for an instance and creates
 * the single Command that helpers add parameters to, and EndWork closes the reader, command and
 * connection. Object and property codes are mapped to bracketed table and column names through
 * rows in Manager.Objects and Manager.Properties, found via a static per-table index. Condition
 * and sort text is rewritten by regex, replacing property codes with columns. The INSERT and
 * UPDATE helpers append each "?" and its parameter in the same loop iteration, which keeps clause
 * text and Command.Parameters in the positional order that OLE DB binds by.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CalbeRio
{
    #region CalbeRio.OleDbBase
    /// <summary>
    /// 数据访问类的基类：连接、命令，以及对象、属性编号到表名、列名的映射
    /// </summary>
    public abstract class OleDbBase : IDalBase
    {
        /// <summary>
        /// Matches a property code such as P1_2_3 that is not preceded by a word character, '.' or
        /// '[', so qualified or already bracketed names are left alone. Letters, digits and
        /// underscores that follow it are captured as a suffix, for example a language
        /// abbreviation.
        /// </summary>
        private static readonly Regex PropertyName = new Regex(@"(?<![\w.\[])(P\d+_\d+_\d+)([A-Za-z0-9_]*)");
        /// <summary>
        /// Matches a GUID that is not already surrounded by braces, quotes, word characters or
        /// hyphens, so ParseCondition wraps each one only once.
        /// </summary>
        private static readonly Regex BareGuid = new Regex(@"(?<![{'\w-])([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})(?![}'\w-])");

        private OleDbConnection _connection;
        private OleDbCommand _command;
        private int _instanceID;

        protected OleDbCommand Command
        {
            get { return _command; }
        }

        protected OleDbDataReader DataReader { get; set; }

        protected OleDbConnection Connection
        {
            get { return _connection; }
        }

        protected int InstanceID
        {
            get { return _instanceID; }
        }

        public virtual IManager Manager { get; set; }
        public virtual string Lang { get; set; }
        public virtual bool CheckRight { get; set; }

        /// <summary>
        /// 开始工作：打开实例的数据库连接
        /// </summary>
        public void BeginWork(int instanceID, string lang, bool checkRight, string database)
        {
            _instanceID = instanceID;
            Lang = lang;
            CheckRight = checkRight;
            // Manager must be set before this call; the connection string comes from it for this
            // instance and database.
            _connection = new OleDbConnection(Manager.GetConnectionString(instanceID, database));
            _connection.Open();
            _command = _connection.CreateCommand();
        }

        /// <summary>
        /// 结束工作：关闭读取器和连接，可重复调用
        /// </summary>
        public void EndWork()
        {
            // Each resource is checked and cleared, so EndWork can run again or run after a failed
            // BeginWork.
            if (DataReader != null && !DataReader.IsClosed)
            {
                DataReader.Close();
            }
            DataReader = null;
            if (_command != null)
            {
                _command.Dispose();
                _command = null;
            }
            if (_connection != null)
            {
                _connection.Close();
                _connection = null;
            }
        }

        // 数据访问类各自实现的成员；没有实现的不支持
        public virtual int GetInnerIDFromGuid(Guid guid) { throw new NotSupportedException(); }
        public virtual Guid GetGuidFromInnerID(object id) { throw new NotSupportedException(); }
        public virtual Dictionary<string, object> Get(object id) { throw new NotSupportedException(); }
        public virtual void Add(Dictionary<string, object> item) { throw new NotSupportedException(); }
        public virtual void Modify(int id, Dictionary<string, object> changes) { throw new NotSupportedException(); }
        public virtual void Delete(int id) { throw new NotSupportedException(); }
        public virtual DataTable List(int page, int pageSize, string condition, string sort) { throw new NotSupportedException(); }
        public virtual int GetRecordCount(string condition) { throw new NotSupportedException(); }

        /// <summary>
        /// 对象编号（如O1330_5）映射为本实例的表名
        /// </summary>
        protected string MapTable(string objectCode)
        {
            DataRow row = Find(Manager.Objects, "P1810_6_108", objectCode);
            if (row == null)
            {
                throw new Exception("lang_object_not_exist: " + objectCode);
            }
            // Instance 0 is treated as 1. Example: instance 5 and a table value of "Users" in the
            // found row give "[_5_Users]"; an unknown code throws.
            return "[_" + (_instanceID == 0 ? 1 : _instanceID) + "_" + row["P1810_6_107"] + "]";
        }

        protected string MapColumn(string propertyCode)
        {
            return MapColumn(propertyCode, null);
        }

        /// <summary>
        /// 属性编号映射为列名；多语言属性的列名后接语言缩写
        /// </summary>
        protected string MapColumn(string propertyCode, string lang)
        {
            DataRow property = GetProperty(propertyCode);
            string column = property["P1810_7_74"].ToString();
            // For a multilingual property the language is appended directly, e.g. column "Title"
            // with lang "en" gives "[Titleen]"; an empty lang falls back to DefaultLang. Other
            // properties ignore lang.
            if (Convert.ToBoolean(property["P1810_7_87"]))
            {
                column += String.IsNullOrEmpty(lang) ? DefaultLang : lang;
            }
            return "[" + column + "]";
        }

        protected OleDbType MapType(string propertyCode)
        {
            // The property row stores the column type as an integer that is cast straight to
            // OleDbType.
            return (OleDbType)Convert.ToInt32(GetProperty(propertyCode)["P1810_7_82"]);
        }

        protected System.Type MapCSType(string propertyCode)
        {
            switch (MapType(propertyCode))
            {
                case OleDbType.Guid: return typeof(Guid);
                case OleDbType.Integer: return typeof(int);
                case OleDbType.SmallInt: return typeof(short);
                case OleDbType.BigInt: return typeof(long);
                case OleDbType.Boolean: return typeof(bool);
                case OleDbType.Date:
                case OleDbType.DBDate:
                case OleDbType.DBTimeStamp: return typeof(DateTime);
                case OleDbType.Currency:
                case OleDbType.Numeric:
                case OleDbType.Decimal: return typeof(decimal);
                case OleDbType.Single: return typeof(float);
                case OleDbType.Double: return typeof(double);
                // Any type not listed, including text types, maps to string.
                default: return typeof(string);
            }
        }

        /// <summary>
        /// 为INSERT准备列、占位符和参数（参数按位置绑定）
        /// </summary>
        protected void PrepareParameters(StringBuilder fields, StringBuilder values, Dictionary<string, object> item)
        {
            foreach (KeyValuePair<string, object> pair in item)
            {
                // Keys that are not mapped to a column are skipped before either a placeholder or
                // a parameter is added, so the two stay aligned.
                string column = ColumnOf(pair.Key);
                if (column == null)
                {
                    continue;
                }
                if (fields.Length > 0)
                {
                    fields.Append(",");
                    values.Append(",");
                }
                fields.Append(column);
                values.Append("?");
                AddParameter(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// 为UPDATE准备“列=?”和参数
        /// </summary>
        protected void PrepareParameters(StringBuilder setClause, Dictionary<string, object> changes)
        {
            bool first = true;
            foreach (KeyValuePair<string, object> pair in changes)
            {
                string column = ColumnOf(pair.Key);
                if (column == null)
                {
                    continue;
                }
                // Example: changes {P1_2_3: 5, P1_2_4: "a"}, both mapped, give "[ColA]=?,[ColB]=?"
                // with two parameters in the same order.
                setClause.Append((first ? "" : ",") + column + "=?");
                first = false;
                AddParameter(pair.Key, pair.Value);
            }
        }

        protected void ParseCondition(StringBuilder sql)
        {
            ParseCondition(sql, "");
        }

        /// <summary>
        /// 把条件中的属性编号换成列名（带别名），不是列的属性编号保持不变；GUID写成{guid}
        /// </summary>
        protected void ParseCondition(StringBuilder sql, string alias)
        {
            // Property codes are replaced first; then bare GUIDs become {guid}, while GUIDs
            // already in quotes or braces are left as they are.
            string text = Parse(sql.ToString(), alias);
            text = BareGuid.Replace(text, "{$1}");
            sql.Remove(0, sql.Length).Append(text);
        }

        protected string ParseSort(string sort)
        {
            return ParseSort(sort, "");
        }

        protected string ParseSort(string sort, string alias)
        {
            return Parse(sort, alias);
        }

        private string Parse(string text, string alias)
        {
            return PropertyName.Replace(text, delegate(Match m)
            {
                // Codes that are unknown or have an empty column name stay in the text unchanged.
                DataRow property = FindProperty(m.Groups[1].Value);
                if (property == null || String.IsNullOrEmpty(property["P1810_7_74"].ToString()))
                {
                    return m.Value;
                }
                // Suffix rules: a multilingual property uses the captured suffix as its language,
                // or else Lang or DefaultLang. For other properties the suffix is moved outside
                // the bracket. Example with alias "t": multilingual "P1_2_3en" gives
                // "t.[Titleen]", and non-multilingual "P1_2_4x" gives "t.[Code]x".
                string suffix = m.Groups[2].Value;
                if (!Convert.ToBoolean(property["P1810_7_87"]))
                {
                    suffix = "";
                }
                else if (suffix == "")
                {
                    suffix = String.IsNullOrEmpty(Lang) ? DefaultLang : Lang;
                }
                return (String.IsNullOrEmpty(alias) ? "" : alias + ".") + "[" + property["P1810_7_74"] + suffix + "]" + (m.Groups[2].Value != "" && suffix == "" ? m.Groups[2].Value : "");
            });
        }

        private string ColumnOf(string key)
        {
            // The key is a property code followed by anything else, e.g. "P1_2_3en" gives code
            // "P1_2_3" and language "en". With no suffix the current Lang is used, and MapColumn
            // falls back to DefaultLang if that is empty.
            Match m = Regex.Match(key, @"^(P\d+_\d+_\d+)(.*)$");
            DataRow property = m.Success ? FindProperty(m.Groups[1].Value) : null;
            if (property == null || String.IsNullOrEmpty(property["P1810_7_74"].ToString()))
            {
                return null;
            }
            string lang = m.Groups[2].Value;
            return MapColumn(m.Groups[1].Value, lang == "" ? Lang : lang);
        }

        private void AddParameter(string key, object value)
        {
            // Only the code prefix picks the OleDbType, so a language-suffixed key gets the same
            // type as its base property.
            string code = Regex.Match(key, @"^P\d+_\d+_\d+").Value;
            // A null value is sent as DBNull.Value. OLE DB binds "?" placeholders by position, so
            // the "@" name serves only as a label.
            Command.Parameters.Add("@" + key, MapType(code)).Value = value ?? DBNull.Value;
        }

        private DataRow GetProperty(string propertyCode)
        {
            DataRow property = FindProperty(propertyCode);
            if (property == null)
            {
                throw new Exception("lang_property_not_exist: " + propertyCode);
            }
            return property;
        }

        private DataRow FindProperty(string propertyCode)
        {
            return Find(Manager.Properties, "P1810_7_94", propertyCode);
        }

        /// <summary>
        /// Indexes are keyed by DataTable reference and reflect the rows present when each table
        /// was first indexed.
        /// </summary>
        private static readonly Dictionary<DataTable, Dictionary<string, DataRow>> Indexes = new Dictionary<DataTable, Dictionary<string, DataRow>>();

        /// <summary>
        /// 按编号查找对象或属性的行（按表缓存索引）
        /// </summary>
        private static DataRow Find(DataTable table, string column, string code)
        {
            Dictionary<string, DataRow> index;
            lock (Indexes)
            {
                if (!Indexes.TryGetValue(table, out index))
                {
                    // When more than 16 tables are indexed, the whole cache is emptied before a
                    // new table is added.
                    if (Indexes.Count > 16)
                    {
                        Indexes.Clear();
                    }
                    index = new Dictionary<string, DataRow>();
                    foreach (DataRow row in table.Rows)
                    {
                        // Where several rows share a code, the last row wins.
                        index[row[column].ToString()] = row;
                    }
                    Indexes[table] = index;
                }
            }
            DataRow result;
            // The lookup runs outside the lock; each index is filled completely before it is
            // stored and is not changed afterwards.
            return index.TryGetValue(code, out result) ? result : null;
        }

        private string DefaultLang
        {
            // The default language is the value in the first row of Manager.Languages, or an empty
            // string when there are no languages.
            get { return Manager.Languages.Rows.Count == 0 ? "" : Manager.Languages.Rows[0]["P1810_4_65"].ToString(); }
        }
    }
    #endregion
}
