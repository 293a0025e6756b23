/*
 * Reads and writes rows of the table mapped from O2175_13 through the Command and DataReader
 * inherited from OleDbBase. Each method clears the command's parameters, sets its text and runs
 * it, so one call's settings replace the last call's. P2175_13_176 holds a Guid key and
 * P2175_13_177 an integer inner id, and rows are addressed by one or the other. A pipe-delimited
 * language list in P2175_13_199 tags each row: Add starts it with the current Lang, Modify appends
 * Lang when it is missing, and List and GetRecordCount only return rows whose list contains Lang.
 */
namespace ElleRex.PurchaseModule.OleDb
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Data.OleDb;

    using CalbeRio;
    using ElleRex.PurchaseModule.Dal;

    /// <summary>
    /// ShopReturn: PurchaseModule数据读写访问类
    /// </summary>
    public class ShopReturn : OleDbBase, IShopReturn
    {
        /// <summary>
        /// 由P2175_13_176获取内部ID
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because the same Command object still holds whatever
            // the previous call added to it.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_13_176", MapType("P2175_13_176")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_13_177") + " FROM " + MapTable("O2175_13") + " WHERE " + MapColumn("P2175_13_176") + "=?";
            // ExecuteScalar yields the first column of the first row, or null when no row has this
            // Guid, and that null case is returned as 0.
            object result = Command.ExecuteScalar();
            if (result == null) return 0;
            // The cast expects the provider to return the mapped inner id column as an Int32.
            return (Int32)result;
        }

        /// <summary>
        /// 由内部ID获取P2175_13_176
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            // The id is taken as object and handed straight to a parameter typed by MapType for
            // P2175_13_177.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_13_177", MapType("P2175_13_177")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_13_176") + " FROM " + MapTable("O2175_13") + " WHERE " + MapColumn("P2175_13_177") + "=?";
            object result = Command.ExecuteScalar();
            // An inner id with no row gives Guid.Empty instead of an exception, so callers test
            // for Guid.Empty to detect a miss.
            if (result == null) return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// 获得一条记录
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            // The SELECT lists all 23 columns, P2175_13_176 through P2175_13_198, in fixed order.
            // The read-back below uses positional indexes, so a column added here must be read at
            // the same position there.
            Dictionary<string, object> _Result = new Dictionary<string, object>();
            StringBuilder _Sql = new StringBuilder("SELECT TOP 1");
            _Sql.Append(" " + MapColumn("P2175_13_176"));
            _Sql.Append("," + MapColumn("P2175_13_177"));
            _Sql.Append("," + MapColumn("P2175_13_178"));
            _Sql.Append("," + MapColumn("P2175_13_179"));
            _Sql.Append("," + MapColumn("P2175_13_180"));
            _Sql.Append("," + MapColumn("P2175_13_181"));
            _Sql.Append("," + MapColumn("P2175_13_182"));
            _Sql.Append("," + MapColumn("P2175_13_183"));
            _Sql.Append("," + MapColumn("P2175_13_184"));
            _Sql.Append("," + MapColumn("P2175_13_185"));
            _Sql.Append("," + MapColumn("P2175_13_186"));
            _Sql.Append("," + MapColumn("P2175_13_187"));
            _Sql.Append("," + MapColumn("P2175_13_188"));
            _Sql.Append("," + MapColumn("P2175_13_189"));
            _Sql.Append("," + MapColumn("P2175_13_190"));
            _Sql.Append("," + MapColumn("P2175_13_191"));
            _Sql.Append("," + MapColumn("P2175_13_192"));
            _Sql.Append("," + MapColumn("P2175_13_193"));
            _Sql.Append("," + MapColumn("P2175_13_194"));
            _Sql.Append("," + MapColumn("P2175_13_195"));
            _Sql.Append("," + MapColumn("P2175_13_196"));
            _Sql.Append("," + MapColumn("P2175_13_197"));
            _Sql.Append("," + MapColumn("P2175_13_198"));
            _Sql.Append(" FROM " + MapTable("O2175_13"));
            // A Guid argument is matched against P2175_13_176. Any other value, such as an int, is
            // matched against the inner id P2175_13_177.
            if (id is Guid)
            {
                _Sql.Append(" WHERE " + MapColumn("P2175_13_176") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_13_176", MapType("P2175_13_176")).Value = id;
            }
            else
            {
                _Sql.Append(" WHERE " + MapColumn("P2175_13_177") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_13_177", MapType("P2175_13_177")).Value = id;
            }
            Command.CommandText = _Sql.ToString();
            DataReader = Command.ExecuteReader();
            // An unknown id closes the reader and returns null, not an empty dictionary, so
            // callers must check for null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // One counter walks the columns in SELECT order. Where a column is tested for DBNull,
            // the index is read twice, so it is advanced on a separate line afterwards.
            DataReader.Read();
            int _index = 0;
            _Result["P2175_13_176"] = DataReader[_index++];
            _Result["P2175_13_177"] = DataReader[_index++];
            _Result["P2175_13_178"] = DataReader[_index++];
            _Result["P2175_13_179"] = DataReader[_index++];
            _Result["P2175_13_180"] = DataReader[_index++];
            _Result["P2175_13_181"] = DataReader[_index++];
            _Result["P2175_13_182"] = DataReader[_index++];
            _Result["P2175_13_183"] = DataReader[_index++];
            // A NULL in this column is stored as Guid.Empty instead of DBNull, so callers can cast
            // it straight to Guid. P2175_13_187 and P2175_13_191 below get the same treatment;
            // every other column keeps DBNull as read.
            _Result["P2175_13_184"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
            _index++;
            _Result["P2175_13_185"] = DataReader[_index++];
            _Result["P2175_13_186"] = DataReader[_index++];
            _Result["P2175_13_187"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
            _index++;
            _Result["P2175_13_188"] = DataReader[_index++];
            _Result["P2175_13_189"] = DataReader[_index++];
            _Result["P2175_13_190"] = DataReader[_index++];
            _Result["P2175_13_191"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
            _index++;
            _Result["P2175_13_192"] = DataReader[_index++];
            _Result["P2175_13_193"] = DataReader[_index++];
            _Result["P2175_13_194"] = DataReader[_index++];
            _Result["P2175_13_195"] = DataReader[_index++];
            _Result["P2175_13_196"] = DataReader[_index++];
            _Result["P2175_13_197"] = DataReader[_index++];
            _Result["P2175_13_198"] = DataReader[_index++];
            // The reader is closed before returning so the shared DataReader is free for the next
            // call.
            DataReader.Close();
            return _Result;
        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // The language list is written into the caller's own dictionary; for Lang "en" the
            // stored value is "|en|". Dictionary.Add throws if the caller already put P2175_13_199
            // in it.
            Command.Parameters.Clear();
            item.Add("P2175_13_199", "|" + Lang + "|");
            StringBuilder _Fields = new StringBuilder();
            StringBuilder _Values = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills the column list, the value list and the command's parameters
            // from the dictionary, and the INSERT text is built from the two lists.
            PrepareParameters(_Fields, _Values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_13") + "(" + _Fields + ") VALUES(" + _Values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改一条记录
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The row's current language list is read first so that it can be extended instead of
            // overwritten.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_13_177", MapType("P2175_13_177")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_13_199") + " FROM " + MapTable("O2175_13") + " WHERE " + MapColumn("P2175_13_177") + "=?";
            string oldLang = Command.ExecuteScalar().ToString();
            // Worked example: a stored "|en|" with Lang "fr" becomes "|en|fr|", because the stored
            // value already ends in a pipe. If Lang is "en", nothing is added and the changes stay
            // as given.
            if (!oldLang.Contains("|" + Lang + "|")) changes.Add("P2175_13_199", oldLang + Lang + "|");
            StringBuilder _Sql = new StringBuilder("UPDATE " + MapTable("O2175_13") + " SET ");
            // Clearing again drops the id parameter used by the SELECT above before the SET
            // parameters are built.
            Command.Parameters.Clear();
            PrepareParameters(_Sql, changes);
            // The id parameter is added after the ones from PrepareParameters because OLE DB binds
            // ? placeholders by position, and the WHERE ? comes last in the text.
            Command.Parameters.Add("@P2175_13_177", MapType("P2175_13_177")).Value = id;
            _Sql.Append(" WHERE " + MapColumn("P2175_13_177") + "=?");
            Command.CommandText = _Sql.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除一条记录
        /// </summary>
        public void Delete(int id)
        {
            // Deletes by inner id with no language check, so the row is removed for every language
            // in its list.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_13_177", MapType("P2175_13_177")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2175_13") + " WHERE " + MapColumn("P2175_13_177") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 获得一个可绑定表
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Columns are named with the unmapped keys and typed through MapCSType, so a bound
            // table uses the same names as the keys of Get's dictionary.
            DataTable _Result = new DataTable();
            _Result.Columns.Add("P2175_13_176", MapCSType("P2175_13_176"));
            _Result.Columns.Add("P2175_13_177", MapCSType("P2175_13_177"));
            _Result.Columns.Add("P2175_13_178", MapCSType("P2175_13_178"));
            _Result.Columns.Add("P2175_13_179", MapCSType("P2175_13_179"));
            _Result.Columns.Add("P2175_13_180", MapCSType("P2175_13_180"));
            _Result.Columns.Add("P2175_13_181", MapCSType("P2175_13_181"));
            _Result.Columns.Add("P2175_13_182", MapCSType("P2175_13_182"));
            _Result.Columns.Add("P2175_13_183", MapCSType("P2175_13_183"));
            _Result.Columns.Add("P2175_13_184", MapCSType("P2175_13_184"));
            _Result.Columns.Add("P2175_13_185", MapCSType("P2175_13_185"));
            _Result.Columns.Add("P2175_13_186", MapCSType("P2175_13_186"));
            _Result.Columns.Add("P2175_13_187", MapCSType("P2175_13_187"));
            _Result.Columns.Add("P2175_13_188", MapCSType("P2175_13_188"));
            _Result.Columns.Add("P2175_13_189", MapCSType("P2175_13_189"));
            _Result.Columns.Add("P2175_13_190", MapCSType("P2175_13_190"));
            _Result.Columns.Add("P2175_13_191", MapCSType("P2175_13_191"));
            _Result.Columns.Add("P2175_13_192", MapCSType("P2175_13_192"));
            _Result.Columns.Add("P2175_13_193", MapCSType("P2175_13_193"));
            _Result.Columns.Add("P2175_13_194", MapCSType("P2175_13_194"));
            _Result.Columns.Add("P2175_13_195", MapCSType("P2175_13_195"));
            _Result.Columns.Add("P2175_13_196", MapCSType("P2175_13_196"));
            _Result.Columns.Add("P2175_13_197", MapCSType("P2175_13_197"));
            _Result.Columns.Add("P2175_13_198", MapCSType("P2175_13_198"));

            Command.Parameters.Clear();
            StringBuilder _Condition = new StringBuilder();
            // With a caller condition, the language filter and the condition are joined by AND,
            // and the condition is wrapped in parentheses so an OR inside it stays under the
            // filter. ParseCondition is then applied to the whole clause.
            if (!String.IsNullOrEmpty(condition))
            {
                _Condition.Append(" WHERE P2175_13_199 LIKE '%|" + Lang + "|%' AND ");
                _Condition.Append("(" + condition + ")");
                ParseCondition(_Condition, "");
            }
            else
            {
                _Condition.Append(" WHERE " + MapColumn("P2175_13_199") + " LIKE '%|" + Lang + "|%'");
            }

            // Without a sort, rows come newest inner id first through P2175_13_177 DESC.
            if (!String.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P2175_13_177") + " DESC";

            StringBuilder _Sql = new StringBuilder("SELECT");
            // TOP asks for every row up to the end of the requested page, not just that page. For
            // example, page 3 with pageSize 10 gives TOP 30, and the loop below skips the first
            // 20.
            if (page > 0 && pageSize > 0) _Sql.Append(" TOP " + (page * pageSize));
            _Sql.Append(" " + MapColumn("P2175_13_176"));
            _Sql.Append("," + MapColumn("P2175_13_177"));
            _Sql.Append("," + MapColumn("P2175_13_178"));
            _Sql.Append("," + MapColumn("P2175_13_179"));
            _Sql.Append("," + MapColumn("P2175_13_180"));
            _Sql.Append("," + MapColumn("P2175_13_181"));
            _Sql.Append("," + MapColumn("P2175_13_182"));
            _Sql.Append("," + MapColumn("P2175_13_183"));
            _Sql.Append("," + MapColumn("P2175_13_184"));
            _Sql.Append("," + MapColumn("P2175_13_185"));
            _Sql.Append("," + MapColumn("P2175_13_186"));
            _Sql.Append("," + MapColumn("P2175_13_187"));
            _Sql.Append("," + MapColumn("P2175_13_188"));
            _Sql.Append("," + MapColumn("P2175_13_189"));
            _Sql.Append("," + MapColumn("P2175_13_190"));
            _Sql.Append("," + MapColumn("P2175_13_191"));
            _Sql.Append("," + MapColumn("P2175_13_192"));
            _Sql.Append("," + MapColumn("P2175_13_193"));
            _Sql.Append("," + MapColumn("P2175_13_194"));
            _Sql.Append("," + MapColumn("P2175_13_195"));
            _Sql.Append("," + MapColumn("P2175_13_196"));
            _Sql.Append("," + MapColumn("P2175_13_197"));
            _Sql.Append("," + MapColumn("P2175_13_198"));
            _Sql.Append(" FROM " + MapTable("O2175_13"));
            _Sql.Append(_Condition + sort);
            Command.CommandText = _Sql.ToString();
            int _currPos = 0;
            int _loadedCount = 0;
            // from is the number of rows to skip: (3 - 1) * 10 = 20 in the example above. With
            // page 0 and pageSize 10 it is -10, no TOP is added, nothing is skipped and the first
            // 10 rows load.
            int from = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns paging off. No TOP was added, rows are neither skipped
                // nor capped, and every matching row is loaded.
                if (pageSize != -1)
                {
                    if (_currPos < from)
                    {
                        _currPos++;
                        continue;
                    }
                    // Reading stops once a full page is loaded, and the rest of the TOP rows are
                    // left unread when the reader closes.
                    if (_loadedCount == pageSize) break;
                }
                DataRow _drow = _Result.NewRow();
                int _index = 0;
                _drow["P2175_13_176"] = DataReader[_index++];
                _drow["P2175_13_177"] = DataReader[_index++];
                _drow["P2175_13_178"] = DataReader[_index++];
                _drow["P2175_13_179"] = DataReader[_index++];
                _drow["P2175_13_180"] = DataReader[_index++];
                _drow["P2175_13_181"] = DataReader[_index++];
                _drow["P2175_13_182"] = DataReader[_index++];
                _drow["P2175_13_183"] = DataReader[_index++];
                // The same columns as in Get are mapped from DBNull to Guid.Empty, and so is
                // P2175_13_195 below.
                _drow["P2175_13_184"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_13_185"] = DataReader[_index++];
                _drow["P2175_13_186"] = DataReader[_index++];
                _drow["P2175_13_187"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_13_188"] = DataReader[_index++];
                _drow["P2175_13_189"] = DataReader[_index++];
                _drow["P2175_13_190"] = DataReader[_index++];
                _drow["P2175_13_191"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_13_192"] = DataReader[_index++];
                _drow["P2175_13_193"] = DataReader[_index++];
                _drow["P2175_13_194"] = DataReader[_index++];
                _drow["P2175_13_195"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_13_196"] = DataReader[_index++];
                _drow["P2175_13_197"] = DataReader[_index++];
                _drow["P2175_13_198"] = DataReader[_index++];
                _Result.Rows.Add(_drow);
                _loadedCount++;
            }
            DataReader.Close();
            return _Result;
        }

        /// <summary>
        /// 获得符合定条件的记录数
        /// </summary>
        public int GetRecordCount(string condition)
        {
            // The language filter and condition handling match List, so the count covers the same
            // rows that List pages through.
            Command.Parameters.Clear();
            StringBuilder _Condition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                _Condition.Append(" WHERE P2175_13_199 LIKE '%|" + Lang + "|%' AND ");
                _Condition.Append("(" + condition + ")");
                ParseCondition(_Condition, "");
            }
            else
            {
                _Condition.Append(" WHERE " + MapColumn("P2175_13_199") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_13") + _Condition;
            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*),
            // where a direct cast would need an exact Int32.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
