/*
 * Reads and writes rows of the table mapped from O1580_20 in the same way as Privilege: a shared
 * Command with cleared, positional ? parameters, and a shared DataReader closed before each method
 * returns. Rows are keyed by the P1580_20_232 Guid or the P1580_20_233 key. The P1580_20_238
 * column holds a pipe-delimited list of languages such as |en|fr|. Add writes the current Lang
 * into that list, Modify appends Lang when it is missing, and List and GetRecordCount keep only
 * rows whose list contains Lang when Lang is set.
 */
using CalbeRio.UserModule.Dal;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace CalbeRio.UserModule.OleDb
{
    public class SubUser : OleDbBase, ISubUser
    {
        #region ISubUser 成员

        /// <summary>
        /// Finds P1580_20_233 for the row with this P1580_20_232 Guid. No match gives 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_20_232", MapType("P1580_20_232")).Value = guid; Command.CommandText = "SELECT " + MapColumn("P1580_20_233") + " FROM " + MapTable("O1580_20") + " WHERE " + MapColumn("P1580_20_232") + "=?";
            var result = Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// The reverse lookup by P1580_20_233. No match gives Guid.Empty.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_20_233", MapType("P1580_20_233")).Value = id; Command.CommandText = "SELECT " + MapColumn("P1580_20_232") + " FROM " + MapTable("O1580_20") + " WHERE " + MapColumn("P1580_20_233") + "=?";
            var result = Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// Pages exactly like Privilege.List, with a language filter added: page 2 and pageSize 20
        /// asks for TOP 40, skips 20 rows and copies up to 20.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_20_232", MapCSType("P1580_20_232"));
            dt.Columns.Add("P1580_20_233", MapCSType("P1580_20_233"));
            dt.Columns.Add("P1580_20_234", MapCSType("P1580_20_234"));
            dt.Columns.Add("P1580_20_235", MapCSType("P1580_20_235"));
            dt.Columns.Add("P1580_20_236", MapCSType("P1580_20_236"));

            Command.Parameters.Clear();

            StringBuilder sql_condition = new StringBuilder();
            // A given condition is wrapped in parentheses after the language test. For example,
            // a=1 OR b=2 becomes WHERE P1580_20_238 LIKE '%|en|%' AND (a=1 OR b=2), so the OR
            // cannot bypass the language test. Lang has its single quotes doubled because it goes
            // into the SQL text as a literal: o'x becomes 'o''x'.
            if (string.IsNullOrEmpty(condition) == false)
            {
                // 限定只包含语言
                if (Lang != null)
                    sql_condition.Append(" WHERE P1580_20_238 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                else
                    sql_condition.Append(" WHERE ");

                sql_condition.Append("(" + condition + ")");
                ParseCondition(sql_condition, "");
            }
            else if (Lang != null)
            {
                // 限定只包含语言
                sql_condition.Append(" WHERE " + MapColumn("P1580_20_238") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");
            }

            // With no sort given, rows are ordered by P1580_20_233 descending.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1580_20_233") + " DESC";

            StringBuilder sql_column = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sql_column.Append(" TOP " + (page * pageSize));
            sql_column.Append(" " + MapColumn("P1580_20_232"));
            sql_column.Append("," + MapColumn("P1580_20_233"));
            sql_column.Append("," + MapColumn("P1580_20_234"));
            sql_column.Append("," + MapColumn("P1580_20_235"));
            sql_column.Append("," + MapColumn("P1580_20_236"));
            sql_column.Append(" FROM " + MapTable("O1580_20"));
            sql_column.Append(sql_condition + sort);

            Command.CommandText = sql_column.ToString();

            int top = 0, count = 0;

            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // With pageSize -1, every row is copied. Otherwise rows before skip are passed
                // over, and reading stops at pageSize copied rows.
                if (pageSize != -1)
                {
                    if (top < skip) { top++; continue; }
                    if (count == pageSize) break;
                }

                DataRow dr = dt.NewRow();
                int i = 0;
                // These reads are by ordinal and must follow the SELECT list order.
                dr["P1580_20_232"] = DataReader[i++];
                dr["P1580_20_233"] = DataReader[i++];
                dr["P1580_20_234"] = DataReader[i++];
                dr["P1580_20_235"] = DataReader[i++];
                dr["P1580_20_236"] = DataReader[i++];
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;

        }

        /// <summary>
        /// A Guid id matches on P1580_20_232, and any other value matches on P1580_20_233. Returns
        /// null when no row is found, and applies no language filter.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder sql_column = new StringBuilder("SELECT TOP 1");
            sql_column.Append(" " + MapColumn("P1580_20_232"));
            sql_column.Append("," + MapColumn("P1580_20_233"));
            sql_column.Append("," + MapColumn("P1580_20_234"));
            sql_column.Append("," + MapColumn("P1580_20_235"));
            sql_column.Append("," + MapColumn("P1580_20_236"));
            sql_column.Append(" FROM " + MapTable("O1580_20"));
            if (id is Guid)
            {
                sql_column.Append(" WHERE " + MapColumn("P1580_20_232") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_20_232", MapType("P1580_20_232")).Value = id;
            }
            else
            {
                sql_column.Append(" WHERE " + MapColumn("P1580_20_233") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_20_233", MapType("P1580_20_233")).Value = id;
            }

            Command.CommandText = sql_column.ToString();
            DataReader = Command.ExecuteReader();

            // The reader is closed before returning null, so the shared DataReader is free for the
            // next command.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            int i = 0;
            item["P1580_20_232"] = DataReader[i++];
            item["P1580_20_233"] = DataReader[i++];
            item["P1580_20_234"] = DataReader[i++];
            item["P1580_20_235"] = DataReader[i++];
            item["P1580_20_236"] = DataReader[i++];

            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Adds P1580_20_238 as |Lang| (for Lang en, |en|) to the caller's dictionary before the
        /// INSERT is built. Dictionary.Add is used, so an item that already has that key throws.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // 添加语言
            item.Add("P1580_20_238", "|" + Lang + "|");

            StringBuilder sql_key = new StringBuilder();
            StringBuilder sql_value = new StringBuilder();

            Command.Parameters.Clear();

            PrepareParameters(sql_key, sql_value, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1580_20") + "(" + sql_key + ") VALUES(" + sql_value + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// First reads the row's current language list, then appends Lang if it is absent: |en|
        /// with Lang fr becomes |en|fr|. The row must exist, because a null scalar makes the
        /// ToString call throw. The changes dictionary must not already hold P1580_20_238, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_20_233", MapType("P1580_20_233")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_20_238") + " FROM " + MapTable("O1580_20") + " WHERE " + MapColumn("P1580_20_233") + "=?";
            string value = Command.ExecuteScalar().ToString();
            // The test includes both pipes, so Lang en does not match inside an entry such as
            // |ens|.
            if (!value.Contains("|" + Lang + "|"))
            {
                changes.Add("P1580_20_238", value + Lang + "|");
            }

            StringBuilder sql_set = new StringBuilder("UPDATE " + MapTable("O1580_20") + " SET ");
            Command.Parameters.Clear();

            PrepareParameters(sql_set, changes);
            // The id is bound after the SET parameters because the positional WHERE marker is the
            // last ? in the statement.
            Command.Parameters.Add("@P1580_20_233", MapType("P1580_20_233")).Value = id;

            Command.CommandText = sql_set + " WHERE " + MapColumn("P1580_20_233") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row by P1580_20_233 only. Its language list is not consulted.
        /// </summary>
        public void Delete(int id)
        {
            // 直接删除用户信息
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_20_233", MapType("P1580_20_233")).Value = id;
            // 直接删除用户
            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1580_20") + " WHERE " + MapColumn("P1580_20_233") + "=?");

            Command.CommandText = sb.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Builds the same language and condition filter as List, then counts the matching rows.
        /// Here a null or empty Lang adds no language test.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            StringBuilder sql_condition = new StringBuilder();
            if (string.IsNullOrEmpty(condition) == false)
            {
                // 限定只包含语言
                if (!string.IsNullOrEmpty(Lang))
                    sql_condition.Append(" WHERE P1580_20_238 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                else
                    sql_condition.Append(" WHERE ");

                sql_condition.Append("(" + condition + ")");
                ParseCondition(sql_condition, "");
            }
            else if (!string.IsNullOrEmpty(Lang))
            {
                // 限定只包含语言
                sql_condition.Append(" WHERE " + MapColumn("P1580_20_238") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_20") + sql_condition;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion
    }
}
