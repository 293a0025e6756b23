/*
 * Reads and writes rows of the table mapped from O2080_2, following the same pattern as the guest
 * book data class: it uses the shared Command and DataReader from OleDbBase, works with positional
 * '?' parameters, and keeps a pipe-delimited language list in P2080_2_21 that Add sets, Modify
 * extends, and List and GetRecordCount filter on. P2080_2_20 is selected through MapColumn with
 * Lang, and Get and List store it under the plain key P2080_2_20. Modify can also copy a changed
 * value into P2080_1_32 of O2080_1 rows whose P2080_1_15 holds this row's P2080_2_18.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalbeRio.SystemModule;

namespace CalbeRio.GuestBookModule.OleDb
{
    public class Type : OleDbBase, Dal.IType
    {
        /// <summary>
        /// Finds the P2080_2_19 value for a P2080_2_18 Guid and returns 0 when no row matches; a
        /// matching value is cast straight to int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_2_18", MapType("P2080_2_18")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2080_2_19") + " FROM " + MapTable("O2080_2") + " WHERE " + MapColumn("P2080_2_18") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return 0;
            else
                return (int)obj;
        }

        /// <summary>
        /// Finds the P2080_2_18 Guid for a P2080_2_19 value and returns Guid.Empty when no row
        /// matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_2_19", MapType("P2080_2_19")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_2_18") + " FROM " + MapTable("O2080_2") + " WHERE " + MapColumn("P2080_2_19") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return Guid.Empty;
            else
                return (Guid)obj;
        }

        /// <summary>
        /// Loads one row as a three-entry dictionary, or returns null when nothing matches. A Guid
        /// id is matched against P2080_2_18 and any other value against P2080_2_19. Unlike the
        /// guest book Get, database nulls are kept as DBNull.Value.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2080_2_18"));
            sql.Append("," + MapColumn("P2080_2_19"));
            // The column for P2080_2_20 is chosen by MapColumn with Lang, and the value is still
            // stored under the key without a language suffix.
            sql.Append("," + MapColumn("P2080_2_20", Lang));
            sql.Append(" FROM " + MapTable("O2080_2"));
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2080_2_18") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_2_18", MapType("P2080_2_18")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2080_2_19") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_2_19", MapType("P2080_2_19")).Value = id;
            }

            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            item["P2080_2_18"] = DataReader[i++];
            item["P2080_2_19"] = DataReader[i++];
            item["P2080_2_20"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row tagged with '|' + Lang + '|' in P2080_2_21; the caller's dictionary is
        /// changed, and Add throws if it already holds that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2080_2_21", "|" + Lang + "|");
            StringBuilder cols = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(cols, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2080_2") + "(" + cols + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Changes to P2080_2_20 arrive under a key with Lang appended, for example 'P2080_2_20en'.
        /// When that key is present, the value is first written to P2080_1_32 in O2080_1 rows whose
        /// P2080_1_15 equals this row's P2080_2_18. Then Lang is added to the language list if
        /// needed, and the O2080_2 row is updated.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string setM = null;
            if (changes.ContainsKey("P2080_2_20" + Lang))
            {
                Command.Parameters.Add("@P2080_1_32", MapType("P2080_1_32")).Value = changes["P2080_2_20" + Lang];
                setM = MapColumn("P2080_1_32") + "=?";
            }
            if (setM != null)
            {
                // The id is an int and is placed straight into the SQL text. The Guid this returns
                // becomes the second parameter, after the SET parameter, which matches the order
                // of the markers in the UPDATE.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2080_2_18") + " FROM " + MapTable("O2080_2") + " WHERE " + MapColumn("P2080_2_19") + "=" + id;
                Command.Parameters.Add("@P2080_1_15", MapType("P2080_1_15")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2080_1") + " SET " + setM + " WHERE " + MapColumn("P2080_1_15") + "=?";
                Command.ExecuteNonQuery();
            }

            // Parameters are cleared here so that the ones bound for O2080_1 do not carry over
            // into the language lookup.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_2_19", MapType("P2080_2_19")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_2_21") + " FROM " + MapTable("O2080_2") + " WHERE " + MapColumn("P2080_2_19") + "=?";
            // A missing id makes ExecuteScalar return null, and ToString then throws.
            string langs = Command.ExecuteScalar().ToString();
            // The delimiters keep a code from matching inside a longer one; '|en|' with Lang 'fr'
            // becomes '|en|fr|'.
            if (!langs.Contains("|" + Lang + "|"))
                changes.Add("P2080_2_21", langs + Lang + "|");
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2080_2") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id is bound after PrepareParameters because its '?' follows all the SET markers.
            Command.Parameters.Add("@P2080_2_19", MapType("P2080_2_19")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2080_2_19") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row by P2080_2_19 with no language check.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2080_2") + " WHERE " + MapColumn("P2080_2_19") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_2_19", MapType("P2080_2_19")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Pages the same way as the guest book List: TOP page*pageSize when both are positive,
        /// then (page-1)*pageSize rows skipped while reading, for example page 2 with pageSize 5
        /// reads up to 10 rows and keeps the last 5, while pageSize -1 returns every match.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            System.Data.DataTable list = new System.Data.DataTable();
            list.Columns.Add("P2080_2_18", MapCSType("P2080_2_18"));
            list.Columns.Add("P2080_2_19", MapCSType("P2080_2_19"));
            list.Columns.Add("P2080_2_20", MapCSType("P2080_2_20"));
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition goes in parentheses so that the language filter joined by
                // AND still applies, and ParseCondition then works on the whole clause.
                cnd.Append(" WHERE P2080_2_21 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd);
            }
            else
            {
                cnd.Append(" WHERE " + MapColumn("P2080_2_21") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
            {
                sort = " ORDER BY " + MapColumn("P2080_2_19") + " DESC";
            }

            StringBuilder sql = new StringBuilder("SELECT");
            //分頁，SQLServer如此處理，其他資料庫需要改寫
            if (page > 0 && pageSize > 0)
            {
                //使用Top來優化Access、SQL Server分頁的效能
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + MapColumn("P2080_2_18"));
            sql.Append("," + MapColumn("P2080_2_19"));
            // The column is again chosen by MapColumn with Lang, so the listed P2080_2_20 values
            // come from the current language.
            sql.Append("," + MapColumn("P2080_2_20", Lang));
            sql.Append(" FROM " + MapTable("O2080_2"));
            sql.Append(cnd + sort);

            Command.CommandText = sql.ToString();
            int i = 0, c = 0; ;
            //計算跳過幾筆
            int skipRecord = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                //不是全部數量的話，則利用跳過和計數來達到分頁的效果
                if (pageSize != -1)
                {
                    //如果還沒跳到第一筆則累加跳過筆數並略過以下動作                    
                    if (i < skipRecord)
                    {
                        i++;
                        continue;
                    }
                    //如果達到預定的量則退出                    
                    if (c == pageSize)
                        break;

                }
                // Values are copied by ordinal 0 to 2, matching the select order, with database
                // nulls left as DBNull.Value.
                System.Data.DataRow dataRow = list.NewRow();
                dataRow["P2080_2_18"] = DataReader[0];
                dataRow["P2080_2_19"] = DataReader[1];
                dataRow["P2080_2_20"] = DataReader[2];
                list.Rows.Add(dataRow);
                c++;
            }
            DataReader.Close();
            return list;
        }

        /// <summary>
        /// Uses the same WHERE clause as List, so the count agrees with the rows List pages
        /// through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P2080_2_21 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd);
            }
            else
            {
                cnd.Append(" WHERE " + MapColumn("P2080_2_21") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2080_2") + cnd;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #region IDalBase 成員
        /// <summary>
        /// The explicit IDalBase members forward to the inherited Manager, Lang and CheckRight, so
        /// Lang set through the interface drives the language filters and column mapping.
        /// </summary>
        IManager IDalBase.Manager
        {
            get { return Manager; }
            set { Manager = value; }
        }

        string IDalBase.Lang
        {
            get { return Lang; }
            set { Lang = value; }
        }

        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
        #endregion
    }
}
