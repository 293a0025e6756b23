/*
 * Reads and writes rows of the table mapped from O1580_3, following the same pattern as App. It
 * builds SQL text from MapTable/MapColumn, binds positional ? parameters after clearing the shared
 * Command's collection, and closes the DataReader field before each return. P1580_3_52 holds the
 * Guid key and P1580_3_53 the int key. Add and Modify keep a pipe-delimited language list in
 * P1580_3_56, which List and GetRecordCount filter on. When Add or Modify sets the flag
 * P1580_3_206 to true, they clear it on every other row, and a null Lang drops both the language
 * filter and the P1580_3_55 column from List.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.OleDb
{
    public class Role : OleDbBase, IRole
    {
        #region IRole 成员

        /// <summary>
        /// Returns 0 when no row has the Guid, since ExecuteScalar gives null then.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_3_52", MapType("P1580_3_52")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1580_3_53") + " FROM " + MapTable("O1580_3") + " WHERE " + MapColumn("P1580_3_52") + "=?";
            object id = Command.ExecuteScalar();
            return id == null ? 0 : (int)id;
        }

        /// <summary>
        /// Returns Guid.Empty when no row has the given int key.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_3_52") + " FROM " + MapTable("O1580_3") + " WHERE " + MapColumn("P1580_3_53") + "=?";
            object o = Command.ExecuteScalar();
            return o == null ? Guid.Empty : (Guid)o;
        }

        /// <summary>
        /// Returns null when no row matches, and otherwise a dictionary keyed by the unmapped
        /// column names.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1580_3_52"));
            sb.Append("," + MapColumn("P1580_3_53"));
            sb.Append("," + MapColumn("P1580_3_54"));
            sb.Append("," + MapColumn("P1580_3_55", Lang));
            sb.Append("," + MapColumn("P1580_3_206"));
            sb.Append(" FROM " + MapTable("O1580_3"));
            // A Guid argument selects on P1580_3_52, and any other value selects on the int key
            // P1580_3_53.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1580_3_52") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_3_52", MapType("P1580_3_52")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1580_3_53") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
            }

            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position in SELECT order, so both lists must change together.
            int i = 0;
            item["P1580_3_52"] = DataReader[i++];
            item["P1580_3_53"] = DataReader[i++];
            item["P1580_3_54"] = DataReader[i++];
            item["P1580_3_55"] = DataReader[i++];
            item["P1580_3_206"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item and, if it sets the flag, clears the flag on all other rows. The caller's
        /// item is changed, and Dictionary.Add throws if P1580_3_56 is already in it.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // A new row lists only the current language, e.g. "|en|".
            item.Add("P1580_3_56", "|" + Lang + "|");

            #region 创建Command

            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(sbColumn, sbValue, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1580_3") + "(" + sbColumn + ") VALUES(" + sbValue + ")";
            #endregion

            Command.ExecuteNonQuery();
            //如果设置为默认类别，重设所有默认
            if (item.ContainsKey("P1580_3_206") && Convert.ToBoolean(item["P1580_3_206"]) == true)
            {
                // Convert.ToBoolean accepts bools, numbers and "True"/"False" strings. The UPDATE
                // below reads item["P1580_3_52"], so an item that sets the flag must also carry
                // its Guid, or the indexer throws KeyNotFoundException.
                Command.Parameters.Clear();
                // Parameters are added in the order of the ? marks: first the value false, then
                // the Guid to exclude, so rows with a different Guid lose the flag.
                Command.Parameters.Add("@P1580_3_206", MapType("P1580_3_206")).Value = false;
                Command.Parameters.Add("@P1580_3_52", MapType("P1580_3_52")).Value = item["P1580_3_52"];
                Command.CommandText = "UPDATE " + MapTable("O1580_3") + " SET " + MapColumn("P1580_3_206") + " = ? WHERE " + MapColumn("P1580_3_52") + " <> ?";
                Command.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Updates the row with int key id. The language list is extended first, and if changes
        /// sets the flag to true, every other row's flag is cleared afterwards.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
            //取已有语言
            Command.CommandText = "SELECT " + MapColumn("P1580_3_56") + " FROM " + MapTable("O1580_3") + " WHERE " + MapColumn("P1580_3_53") + "=?";
            // Reads the row's current language list before the UPDATE parameters are built.
            string laHave = Command.ExecuteScalar().ToString();
            //如果不包含，添加
            if (!laHave.Contains("|" + Lang + "|"))
            {
                // For example, "|en|" with Lang "fr" becomes "|en|fr|". It is added to the
                // caller's changes so that PrepareParameters writes it with the rest.
                changes.Add("P1580_3_56", laHave + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1580_3") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // Added after the SET parameters because its ? comes last in the statement.
            Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
            sb.Append(" WHERE " + MapColumn("P1580_3_53") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
            //如果设置为默认类别，重设所有默认
            if (changes.ContainsKey("P1580_3_206") && Convert.ToBoolean(changes["P1580_3_206"]) == true)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_3_206", MapType("P1580_3_206")).Value = false;
                // Here the exclusion uses the int key id, since changes need not contain the Guid.
                Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
                Command.CommandText = "UPDATE " + MapTable("O1580_3") + " SET " + MapColumn("P1580_3_206") + " = ? WHERE " + MapColumn("P1580_3_53") + " <> ?";
                Command.ExecuteNonQuery();

            }
        }

        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_3_53", MapType("P1580_3_53")).Value = id;
            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1580_3") + " WHERE " + MapColumn("P1580_3_53") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Works like App.List, but a null Lang leaves out both the language filter and the
        /// P1580_3_55 column.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_3_52", MapCSType("P1580_3_52"));
            dt.Columns.Add("P1580_3_53", MapCSType("P1580_3_53"));
            dt.Columns.Add("P1580_3_54", MapCSType("P1580_3_54"));
            dt.Columns.Add("P1580_3_55", MapCSType("P1580_3_55"));
            dt.Columns.Add("P1580_3_206", MapCSType("P1580_3_206"));

            Command.Parameters.Clear();
            string tablePre = string.Empty, tableLate = string.Empty;
            StringBuilder additional = new StringBuilder();
            //生成条件语句
            if (!string.IsNullOrEmpty(condition))
            {
                // The condition is parenthesised after the language filter so that its own ORs
                // stay inside; with a null Lang the condition is the whole WHERE clause.
                if (Lang != null)
                {
                    additional.Append(" WHERE P1580_3_56 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                }
                else additional.Append(" WHERE ");
                additional.Append("(" + condition + ")");
                ParseCondition(additional, "");
            }
            else if (Lang != null)
            {
                //先加上Language
                additional.Append(" WHERE " + MapColumn("P1580_3_56") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");
            }
            //排序语句
            if (!string.IsNullOrEmpty(sort))
            {
                // Without a sort argument, rows come in descending int-key order.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else sort = " ORDER BY " + MapColumn("P1580_3_53") + " DESC";

            //加入所需字段
            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                // Fetches only up to the end of the requested page: page 2 with pageSize 25 asks
                // for TOP 50, and the loop skips the first 25.
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1580_3_52"));
            sb.Append("," + MapColumn("P1580_3_53"));
            sb.Append("," + MapColumn("P1580_3_54"));
            // The column is selected only when Lang is set. The reading loop skips the same index,
            // so the two checks must stay in step.
            if (Lang != null)
            {
                sb.Append("," + MapColumn("P1580_3_55", Lang));
            }
            sb.Append("," + MapColumn("P1580_3_206"));

            //主表
            sb.Append(" FROM " + tablePre + MapTable("O1580_3"));
            //附加语句
            sb.Append(tableLate + additional + sort);

            Command.CommandText = sb.ToString();
            int rpage = 0, pagerecords = 0;
            // Rows to skip before copying. The value is negative when page is 0, and then nothing
            // is skipped.
            int startRecord = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // A pageSize of -1 means no paging: every returned row is copied.
                if (pageSize != -1)
                {
                    if (rpage < startRecord)
                    {
                        rpage++;
                        continue;
                    }
                    if (pagerecords == pageSize)
                        break;
                }

                DataRow dr = dt.NewRow();
                int n = 0;
                dr["P1580_3_52"] = DataReader[n++];
                dr["P1580_3_53"] = DataReader[n++];
                dr["P1580_3_54"] = DataReader[n++];
                // Mirrors the conditional SELECT column: without Lang, index 3 is already
                // P1580_3_206.
                if (Lang != null)
                {
                    dr["P1580_3_55"] = DataReader[n++];
                }

                dr["P1580_3_206"] = DataReader[n++];
                dt.Rows.Add(dr);

                pagerecords++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts matching rows using the same WHERE construction as List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string tablePre = string.Empty, tableLate = string.Empty;
            StringBuilder

 additional = new StringBuilder();
            //生成条件语句
            if (!string.IsNullOrEmpty(condition))
            {
                // Unlike List, which tests only for null, this also drops the language filter when
                // Lang is empty.
                if (!string.IsNullOrEmpty(Lang))
                {
                    additional.Append(" WHERE P1580_3_56 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                }
                else additional.Append(" WHERE ");
                additional.Append("(" + condition + ")");
                ParseCondition(additional, "");
            }
            else if (!string.IsNullOrEmpty(Lang))
            {
                //先加上Language
                additional.Append(" WHERE " + MapColumn("P1580_3_56") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");
            }

            // tablePre and tableLate stay empty, so the count runs over the mapped table alone.
            Command.CommandText = "SELECT COUNT(*) FROM " + tablePre + MapTable("O1580_3") + tableLate + additional;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion
    }
}
