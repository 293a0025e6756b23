/*
 * Reads and writes rows of the table mapped from O2175_14 through the Command and DataReader
 * inherited from OleDbBase. Each method clears the command's parameters, sets its text and runs
 * it. Rows are addressed by the Guid in P2175_14_200 or the integer inner id in P2175_14_201. A
 * pipe-delimited language list in P2175_14_212 is set by Add, extended by Modify, and used by List
 * and GetRecordCount to return only rows that list the current Lang.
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
    /// WarehouseReturn: PurchaseModule数据读写访问类
    /// </summary>
    public class WarehouseReturn : OleDbBase, IWarehouseReturn
    {
        /// <summary>
        /// 由P2175_14_200获取内部ID
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The shared Command still holds parameters from the previous call, so they are
            // cleared before this one is added.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_14_200", MapType("P2175_14_200")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_14_201") + " FROM " + MapTable("O2175_14") + " WHERE " + MapColumn("P2175_14_200") + "=?";
            object result = Command.ExecuteScalar();
            // No row with this Guid makes ExecuteScalar return null, which is reported as 0.
            if (result == null) return 0;
            return (Int32)result;
        }

        /// <summary>
        /// 由内部ID获取P2175_14_200
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_14_201", MapType("P2175_14_201")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_14_200") + " FROM " + MapTable("O2175_14") + " WHERE " + MapColumn("P2175_14_201") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null) return Guid.Empty;
            // A missing inner id gives Guid.Empty; a found one is cast straight to Guid.
            return (Guid)result;
        }

        /// <summary>
        /// 获得一条记录
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            // The 12 columns P2175_14_200 through P2175_14_211 are selected in the same order in
            // which they are read back by index, so both lists must change together.
            Dictionary<string, object> _Result = new Dictionary<string, object>();
            StringBuilder _Sql = new StringBuilder("SELECT TOP 1");
            _Sql.Append(" " + MapColumn("P2175_14_200"));
            _Sql.Append("," + MapColumn("P2175_14_201"));
            _Sql.Append("," + MapColumn("P2175_14_202"));
            _Sql.Append("," + MapColumn("P2175_14_203"));
            _Sql.Append("," + MapColumn("P2175_14_204"));
            _Sql.Append("," + MapColumn("P2175_14_205"));
            _Sql.Append("," + MapColumn("P2175_14_206"));
            _Sql.Append("," + MapColumn("P2175_14_207"));
            _Sql.Append("," + MapColumn("P2175_14_208"));
            _Sql.Append("," + MapColumn("P2175_14_209"));
            _Sql.Append("," + MapColumn("P2175_14_210"));
            _Sql.Append("," + MapColumn("P2175_14_211"));
            _Sql.Append(" FROM " + MapTable("O2175_14"));
            // A Guid argument selects by P2175_14_200; any other value is taken as the inner id
            // P2175_14_201.
            if (id is Guid)
            {
                _Sql.Append(" WHERE " + MapColumn("P2175_14_200") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_14_200", MapType("P2175_14_200")).Value = id;
            }
            else
            {
                _Sql.Append(" WHERE " + MapColumn("P2175_14_201") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_14_201", MapType("P2175_14_201")).Value = id;
            }
            Command.CommandText = _Sql.ToString();
            DataReader = Command.ExecuteReader();
            // No matching row closes the reader and returns null rather than an empty dictionary.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int _index = 0;
            _Result["P2175_14_200"] = DataReader[_index++];
            _Result["P2175_14_201"] = DataReader[_index++];
            _Result["P2175_14_202"] = DataReader[_index++];
            _Result["P2175_14_203"] = DataReader[_index++];
            _Result["P2175_14_204"] = DataReader[_index++];
            _Result["P2175_14_205"] = DataReader[_index++];
            // NULL in P2175_14_206 and P2175_14_209 becomes Guid.Empty. The index is advanced on
            // its own line because it is read twice in the test.
            _Result["P2175_14_206"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
            _index++;
            _Result["P2175_14_207"] = DataReader[_index++];
            _Result["P2175_14_208"] = DataReader[_index++];
            _Result["P2175_14_209"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
            _index++;
            _Result["P2175_14_210"] = DataReader[_index++];
            _Result["P2175_14_211"] = DataReader[_index++];
            // The reader is closed before returning so the shared DataReader can be reused.
            DataReader.Close();
            return _Result;
        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The new row is tagged with the current language; Lang "en" stores "|en|". This
            // mutates the caller's dictionary, and Dictionary.Add throws if P2175_14_212 is
            // already present.
            item.Add("P2175_14_212", "|" + Lang + "|");
            StringBuilder _Fields = new StringBuilder();
            StringBuilder _Values = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills the field list, the value list and the parameters, which
            // then make up the INSERT.
            PrepareParameters(_Fields, _Values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_14") + "(" + _Fields + ") VALUES(" + _Values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改一条记录
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_14_201", MapType("P2175_14_201")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_14_212") + " FROM " + MapTable("O2175_14") + " WHERE " + MapColumn("P2175_14_201") + "=?";
            // The stored language list is read before the update so that the current Lang can be
            // appended to it rather than replacing it.
            string oldLang = Command.ExecuteScalar().ToString();
            // For example, "|en|" with Lang "fr" becomes "|en|fr|"; a list that already holds
            // "|fr|" is left untouched.
            if (!oldLang.Contains("|" + Lang + "|")) changes.Add("P2175_14_212", oldLang + Lang + "|");
            StringBuilder _Sql = new StringBuilder("UPDATE " + MapTable("O2175_14") + " SET ");
            // The SELECT's id parameter is removed so the SET parameters start at the first
            // position.
            Command.Parameters.Clear();
            PrepareParameters(_Sql, changes);
            // The id is added last to match the final WHERE ? placeholder, because OLE DB binds
            // parameters by position.
            Command.Parameters.Add("@P2175_14_201", MapType("P2175_14_201")).Value = id;
            _Sql.Append(" WHERE " + MapColumn("P2175_14_201") + "=?");
            Command.CommandText = _Sql.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除一条记录
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            // The row is removed by inner id, whatever languages its list holds.
            Command.Parameters.Add("@P2175_14_201", MapType("P2175_14_201")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2175_14") + " WHERE " + MapColumn("P2175_14_201") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 获得一个可绑定表
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Result columns reuse the unmapped keys with types from MapCSType, matching Get's
            // dictionary keys.
            DataTable _Result = new DataTable();
            _Result.Columns.Add("P2175_14_200", MapCSType("P2175_14_200"));
            _Result.Columns.Add("P2175_14_201", MapCSType("P2175_14_201"));
            _Result.Columns.Add("P2175_14_202", MapCSType("P2175_14_202"));
            _Result.Columns.Add("P2175_14_203", MapCSType("P2175_14_203"));
            _Result.Columns.Add("P2175_14_204", MapCSType("P2175_14_204"));
            _Result.Columns.Add("P2175_14_205", MapCSType("P2175_14_205"));
            _Result.Columns.Add("P2175_14_206", MapCSType("P2175_14_206"));
            _Result.Columns.Add("P2175_14_207", MapCSType("P2175_14_207"));
            _Result.Columns.Add("P2175_14_208", MapCSType("P2175_14_208"));
            _Result.Columns.Add("P2175_14_209", MapCSType("P2175_14_209"));
            _Result.Columns.Add("P2175_14_210", MapCSType("P2175_14_210"));
            _Result.Columns.Add("P2175_14_211", MapCSType("P2175_14_211"));

            Command.Parameters.Clear();
            StringBuilder _Condition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // A caller condition is parenthesised and ANDed after the language filter, so it
                // can only narrow the rows for the current Lang. ParseCondition then processes the
                // whole clause.
                _Condition.Append(" WHERE P2175_14_212 LIKE '%|" + Lang + "|%' AND ");
                _Condition.Append("(" + condition + ")");
                ParseCondition(_Condition, "");
            }
            else
            {
                _Condition.Append(" WHERE " + MapColumn("P2175_14_212") + " LIKE '%|" + Lang + "|%'");
            }

            // Without a sort, rows come highest inner id first.
            if (!String.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P2175_14_201") + " DESC";

            StringBuilder _Sql = new StringBuilder("SELECT");
            // TOP covers all pages up to the requested one. Page 2 with pageSize 25 gives TOP 50,
            // and the loop skips the first 25.
            if (page > 0 && pageSize > 0) _Sql.Append(" TOP " + (page * pageSize));
            _Sql.Append(" " + MapColumn("P2175_14_200"));
            _Sql.Append("," + MapColumn("P2175_14_201"));
            _Sql.Append("," + MapColumn("P2175_14_202"));
            _Sql.Append("," + MapColumn("P2175_14_203"));
            _Sql.Append("," + MapColumn("P2175_14_204"));
            _Sql.Append("," + MapColumn("P2175_14_205"));
            _Sql.Append("," + MapColumn("P2175_14_206"));
            _Sql.Append("," + MapColumn("P2175_14_207"));
            _Sql.Append("," + MapColumn("P2175_14_208"));
            _Sql.Append("," + MapColumn("P2175_14_209"));
            _Sql.Append("," + MapColumn("P2175_14_210"));
            _Sql.Append("," + MapColumn("P2175_14_211"));
            _Sql.Append(" FROM " + MapTable("O2175_14"));
            _Sql.Append(_Condition + sort);
            Command.CommandText = _Sql.ToString();
            int _currPos = 0;
            int _loadedCount = 0;
            // Rows to skip are (page - 1) * pageSize, so 25 in the example above. A pageSize of -1
            // bypasses both the skip and the cap below and loads every row.
            int from = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (_currPos < from)
                    {
                        _currPos++;
                        continue;
                    }
                    // Reading ends once pageSize rows are loaded.
                    if (_loadedCount == pageSize) break;
                }
                DataRow _drow = _Result.NewRow();
                int _index = 0;
                _drow["P2175_14_200"] = DataReader[_index++];
                _drow["P2175_14_201"] = DataReader[_index++];
                _drow["P2175_14_202"] = DataReader[_index++];
                _drow["P2175_14_203"] = DataReader[_index++];
                _drow["P2175_14_204"] = DataReader[_index++];
                _drow["P2175_14_205"] = DataReader[_index++];
                // Nullable Guid columns are mapped to Guid.Empty exactly as in Get.
                _drow["P2175_14_206"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_14_207"] = DataReader[_index++];
                _drow["P2175_14_208"] = DataReader[_index++];
                _drow["P2175_14_209"] = DataReader[_index] == System.DBNull.Value ? Guid.Empty : DataReader[_index];
                _index++;
                _drow["P2175_14_210"] = DataReader[_index++];
                _drow["P2175_14_211"] = DataReader[_index++];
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
            // This builds the same filter as List, so the total matches what List pages through.
            Command.Parameters.Clear();
            StringBuilder _Condition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                _Condition.Append(" WHERE P2175_14_212 LIKE '%|" + Lang + "|%' AND ");
                _Condition.Append("(" + condition + ")");
                ParseCondition(_Condition, "");
            }
            else
            {
                _Condition.Append(" WHERE " + MapColumn("P2175_14_212") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_14") + _Condition;
            // Convert.ToInt32 copes with whatever numeric type COUNT(*) comes back as.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
