/*
 * Reads and writes rows of the table mapped from O2080_1 through the inherited OleDbBase helpers.
 * MapTable, MapColumn and MapType turn logical P2080_1_* names into SQL text and parameter types,
 * and all methods share one Command and DataReader. Records travel as dictionaries keyed by those
 * logical names, and List returns a DataTable with the same column names. Add and Modify keep
 * P2080_1_17 as a pipe-delimited list of languages that includes the current Lang, and List and
 * GetRecordCount filter on it, so a row shows up only under languages recorded in that list.
 * Parameters are bound to positional '?' markers, so the order in which they are added must match
 * their order in the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalbeRio.SystemModule;

namespace CalbeRio.GuestBookModule.OleDb
{
    public class GuestBook : OleDbBase, Dal.IGuestBook
    {
        /// <summary>
        /// Finds the P2080_1_2 value of the row whose P2080_1_1 equals the Guid. ExecuteScalar
        /// gives null when no row matches, which becomes 0; a matching value is cast straight to
        /// int, so the column must come back as an int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_1_1", MapType("P2080_1_1")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2080_1_2") + " FROM " + MapTable("O2080_1") + " WHERE " + MapColumn("P2080_1_1") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return 0;
            else
                return (int)obj;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: finds the P2080_1_1 Guid for a P2080_1_2 value and
        /// returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_1_1") + " FROM " + MapTable("O2080_1") + " WHERE " + MapColumn("P2080_1_2") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return Guid.Empty;
            else
                return (Guid)obj;
        }

        /// <summary>
        /// Loads one row as a dictionary keyed by logical names, or returns null when nothing
        /// matches. The runtime type of id picks the key column: a Guid is matched against
        /// P2080_1_1, and any other value, such as a boxed int 5, against P2080_1_2.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // Values are read back by ordinal position below, so this select list and the reads
            // after ExecuteReader must stay in the same order; inserting a column here without
            // adding its read there shifts every later value into the wrong key.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2080_1_1"));
            sql.Append("," + MapColumn("P2080_1_2"));
            sql.Append("," + MapColumn("P2080_1_15"));
            sql.Append("," + MapColumn("P2080_1_32"));
            sql.Append("," + MapColumn("P2080_1_33"));
            sql.Append("," + MapColumn("P2080_1_34"));
            sql.Append("," + MapColumn("P2080_1_35"));
            sql.Append("," + MapColumn("P2080_1_3"));
            sql.Append("," + MapColumn("P2080_1_4"));
            sql.Append("," + MapColumn("P2080_1_39"));
            sql.Append("," + MapColumn("P2080_1_5"));
            sql.Append("," + MapColumn("P2080_1_6"));
            sql.Append("," + MapColumn("P2080_1_43"));
            sql.Append("," + MapColumn("P2080_1_36"));
            sql.Append("," + MapColumn("P2080_1_7"));
            sql.Append("," + MapColumn("P2080_1_9"));
            sql.Append("," + MapColumn("P2080_1_40"));
            sql.Append("," + MapColumn("P2080_1_41"));
            sql.Append("," + MapColumn("P2080_1_8"));
            sql.Append("," + MapColumn("P2080_1_13"));
            sql.Append("," + MapColumn("P2080_1_14"));
            sql.Append("," + MapColumn("P2080_1_37"));
            sql.Append("," + MapColumn("P2080_1_10"));
            sql.Append("," + MapColumn("P2080_1_42"));
            sql.Append("," + MapColumn("P2080_1_11"));
            sql.Append("," + MapColumn("P2080_1_12"));
            sql.Append("," + MapColumn("P2080_1_16"));
            sql.Append(" FROM " + MapTable("O2080_1"));
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2080_1_1") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_1_1", MapType("P2080_1_1")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2080_1_2") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2")).Value = id;
            }

            DataReader = Command.ExecuteReader();
            // The reader is closed before returning null so that the shared DataReader is not left
            // open when the next command runs.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            item["P2080_1_1"] = DataReader[i++];
            item["P2080_1_2"] = DataReader[i++];
            // For P2080_1_15, P2080_1_33, P2080_1_35, P2080_1_40 and P2080_1_10 a database null
            // becomes Guid.Empty, while every other column keeps DBNull.Value. The ternary reads
            // the ordinal twice, so the index is advanced on its own line afterwards.
            item["P2080_1_15"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2080_1_32"] = DataReader[i++];
            item["P2080_1_33"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2080_1_34"] = DataReader[i++];
            item["P2080_1_35"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2080_1_3"] = DataReader[i++];
            item["P2080_1_4"] = DataReader[i++];
            item["P2080_1_39"] = DataReader[i++];
            item["P2080_1_5"] = DataReader[i++];
            item["P2080_1_6"] = DataReader[i++];
            item["P2080_1_43"] = DataReader[i++];
            item["P2080_1_36"] = DataReader[i++];
            item["P2080_1_7"] = DataReader[i++];
            item["P2080_1_9"] = DataReader[i++];
            item["P2080_1_40"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2080_1_41"] = DataReader[i++];
            item["P2080_1_8"] = DataReader[i++];
            item["P2080_1_13"] = DataReader[i++];
            item["P2080_1_14"] = DataReader[i++];
            item["P2080_1_37"] = DataReader[i++];
            item["P2080_1_10"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2080_1_42"] = DataReader[i++];
            item["P2080_1_11"] = DataReader[i++];
            item["P2080_1_12"] = DataReader[i++];
            item["P2080_1_16"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row tagged with the current language: P2080_1_17 is set to '|' + Lang + '|',
        /// for example '|en|' when Lang is 'en'. The caller's dictionary is changed by this, and
        /// Dictionary.Add throws if the caller already supplied P2080_1_17.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2080_1_17", "|" + Lang + "|");
            StringBuilder cols = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // PrepareParameters receives both builders and the item, and whatever it writes into
            // them becomes the column list and the VALUES list of the INSERT.
            PrepareParameters(cols, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2080_1") + "(" + cols + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P2080_1_2 equals id, first making sure its language list contains
        /// Lang. If the stored list is '|en|' and Lang is 'fr', P2080_1_17 is added to the changes
        /// as '|en|fr|'.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2080_1_17") + " FROM " + MapTable("O2080_1") + " WHERE " + MapColumn("P2080_1_2") + "=?";
            // A missing id makes ExecuteScalar return null, and ToString then throws before any
            // update is attempted.
            string langs = Command.ExecuteScalar().ToString();
            // Searching with the delimiters on both sides keeps 'en' from matching inside a longer
            // entry such as '|en-us|'.
            if (!langs.Contains("|" + Lang + "|"))
                changes.Add("P2080_1_17", langs + Lang + "|");
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2080_1") + " SET ");
            // The lookup parameter is cleared so that only the SET parameters precede the id
            // parameter that is added after PrepareParameters.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id is bound last because its '?' comes after all the markers of the SET clause.
            Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2080_1_2") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row by P2080_1_2 with no language check, so the row disappears for every
        /// language in its list.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2080_1") + " WHERE " + MapColumn("P2080_1_2") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows visible under the current Lang. When page and pageSize are both
        /// positive the query is limited to TOP page*pageSize, and the first (page-1)*pageSize rows
        /// are skipped while reading. Example: page 3 with pageSize 10 reads at most 30 rows, skips
        /// 20 and keeps 10. A pageSize of -1 adds no TOP and copies every matching row.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            System.Data.DataTable list = new System.Data.DataTable();
            // The result columns use the logical names and the CLR types MapCSType gives, in the
            // same order as the select list below.
            list.Columns.Add("P2080_1_1", MapCSType("P2080_1_1"));
            list.Columns.Add("P2080_1_2", MapCSType("P2080_1_2"));
            list.Columns.Add("P2080_1_15", MapCSType("P2080_1_15"));
            list.Columns.Add("P2080_1_32", MapCSType("P2080_1_32"));
            list.Columns.Add("P2080_1_33", MapCSType("P2080_1_33"));
            list.Columns.Add("P2080_1_34", MapCSType("P2080_1_34"));
            list.Columns.Add("P2080_1_35", MapCSType("P2080_1_35"));
            list.Columns.Add("P2080_1_3", MapCSType("P2080_1_3"));
            list.Columns.Add("P2080_1_4", MapCSType("P2080_1_4"));
            list.Columns.Add("P2080_1_39", MapCSType("P2080_1_39"));
            list.Columns.Add("P2080_1_5", MapCSType("P2080_1_5"));
            list.Columns.Add("P2080_1_6", MapCSType("P2080_1_6"));
            list.Columns.Add("P2080_1_43", MapCSType("P2080_1_43"));
            list.Columns.Add("P2080_1_36", MapCSType("P2080_1_36"));
            list.Columns.Add("P2080_1_7", MapCSType("P2080_1_7"));
            list.Columns.Add("P2080_1_9", MapCSType("P2080_1_9"));
            list.Columns.Add("P2080_1_40", MapCSType("P2080_1_40"));
            list.Columns.Add("P2080_1_41", MapCSType("P2080_1_41"));
            list.Columns.Add("P2080_1_8", MapCSType("P2080_1_8"));
            list.Columns.Add("P2080_1_13", MapCSType("P2080_1_13"));
            list.Columns.Add("P2080_1_14", MapCSType("P2080_1_14"));
            list.Columns.Add("P2080_1_37", MapCSType("P2080_1_37"));
            list.Columns.Add("P2080_1_10", MapCSType("P2080_1_10"));
            list.Columns.Add("P2080_1_42", MapCSType("P2080_1_42"));
            list.Columns.Add("P2080_1_11", MapCSType("P2080_1_11"));
            list.Columns.Add("P2080_1_12", MapCSType("P2080_1_12"));
            list.Columns.Add("P2080_1_16", MapCSType("P2080_1_16"));

            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses so that an OR inside it cannot
                // get around the language filter joined by AND. ParseCondition then works on the
                // whole builder, language clause included.
                cnd.Append(" WHERE P2080_1_17 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd);
            }
            else
            {
                // With no condition only the language filter applies; LIKE '%|en|%' matches any
                // row whose list holds 'en' between two delimiters.
                cnd.Append(" WHERE " + MapColumn("P2080_1_17") + " LIKE '%|" + Lang + "|%'");
            }

            // With no sort given, rows come in descending P2080_1_2 order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
            {
                sort = " ORDER BY " + MapColumn("P2080_1_2") + " DESC";
            }

            StringBuilder sql = new StringBuilder("SELECT");
            //分頁，SQLServer如此處理，其他資料庫需要改寫
            if (page > 0 && pageSize > 0)
            {
                //使用Top來優化Access、SQL Server分頁的效能
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + MapColumn("P2080_1_1"));
            sql.Append("," + MapColumn("P2080_1_2"));
            sql.Append("," + MapColumn("P2080_1_15"));
            sql.Append("," + MapColumn("P2080_1_32"));
            sql.Append("," + MapColumn("P2080_1_33"));
            sql.Append("," + MapColumn("P2080_1_34"));
            sql.Append("," + MapColumn("P2080_1_35"));
            sql.Append("," + MapColumn("P2080_1_3"));
            sql.Append("," + MapColumn("P2080_1_4"));
            sql.Append("," + MapColumn("P2080_1_39"));
            sql.Append("," + MapColumn("P2080_1_5"));
            sql.Append("," + MapColumn("P2080_1_6"));
            sql.Append("," + MapColumn("P2080_1_43"));
            sql.Append("," + MapColumn("P2080_1_36"));
            sql.Append("," + MapColumn("P2080_1_7"));
            sql.Append("," + MapColumn("P2080_1_9"));
            sql.Append("," + MapColumn("P2080_1_40"));
            sql.Append("," + MapColumn("P2080_1_41"));
            sql.Append("," + MapColumn("P2080_1_8"));
            sql.Append("," + MapColumn("P2080_1_13"));
            sql.Append("," + MapColumn("P2080_1_14"));
            sql.Append("," + MapColumn("P2080_1_37"));
            sql.Append("," + MapColumn("P2080_1_10"));
            sql.Append("," + MapColumn("P2080_1_42"));
            sql.Append("," + MapColumn("P2080_1_11"));
            sql.Append("," + MapColumn("P2080_1_12"));
            sql.Append("," + MapColumn("P2080_1_16"));
            sql.Append(" FROM " + MapTable("O2080_1"));
            sql.Append(cnd + sort);

            Command.CommandText = sql.ToString();
            // i counts rows skipped so far and c counts rows copied into the page.
            int i = 0, c = 0; ;
            //計算跳過幾筆
            int skipRecord = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            // Rows are read in query order. With pageSize -1 both the skip and the stop are
            // bypassed; with page 0 and a positive pageSize, skipRecord is negative, nothing is
            // skipped, and the first pageSize rows are returned.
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
                // Copies the row by ordinal in the same order as the select list, turning database
                // nulls into Guid.Empty for the same five columns as Get.
                System.Data.DataRow dataRow = list.NewRow();
                int j = 0;
                dataRow["P2080_1_1"] = DataReader[j++];
                dataRow["P2080_1_2"] = DataReader[j++];
                dataRow["P2080_1_15"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P2080_1_32"] = DataReader[j++];
                dataRow["P2080_1_33"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P2080_1_34"] = DataReader[j++];
                dataRow["P2080_1_35"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P2080_1_3"] = DataReader[j++];
                dataRow["P2080_1_4"] = DataReader[j++];
                dataRow["P2080_1_39"] = DataReader[j++];
                dataRow["P2080_1_5"] = DataReader[j++];
                dataRow["P2080_1_6"] = DataReader[j++];
                dataRow["P2080_1_43"] = DataReader[j++];
                dataRow["P2080_1_36"] = DataReader[j++];
                dataRow["P2080_1_7"] = DataReader[j++];
                dataRow["P2080_1_9"] = DataReader[j++];
                dataRow["P2080_1_40"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P2080_1_41"] = DataReader[j++];
                dataRow["P2080_1_8"] = DataReader[j++];
                dataRow["P2080_1_13"] = DataReader[j++];
                dataRow["P2080_1_14"] = DataReader[j++];
                dataRow["P2080_1_37"] = DataReader[j++];
                dataRow["P2080_1_10"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P2080_1_42"] = DataReader[j++];
                dataRow["P2080_1_11"] = DataReader[j++];
                dataRow["P2080_1_12"] = DataReader[j++];
                dataRow["P2080_1_16"] = DataReader[j++];
                list.Rows.Add(dataRow);
                c++;
            }
            DataReader.Close();
            return list;
        }

        /// <summary>
        /// Counts rows with the same WHERE clause that List builds, so the count agrees with the
        /// rows List pages through. Convert.ToInt32 accepts whatever integer type the provider
        /// returns for COUNT(*).
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P2080_1_17 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd);
            }
            else
            {
                cnd.Append(" WHERE " + MapColumn("P2080_1_17") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2080_1") + cnd;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// HTML-encodes P2080_1_9 in every row of the table, for all languages. All P2080_1_2 and
        /// P2080_1_9 pairs are first loaded into a DataTable, then one UPDATE with two prebound
        /// parameters runs once per row. Each call encodes again, so a second run turns '&amp;amp;'
        /// into '&amp;amp;amp;'.
        /// </summary>
        public void HtmlEncode()
        {
            System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter();
            da.SelectCommand = Command;
            System.Data.DataTable dt = new System.Data.DataTable();
            Command.CommandText = "SELECT " + MapColumn("P2080_1_2") + "," + MapColumn("P2080_1_9") + " FROM " + MapTable("O2080_1");
            da.Fill(dt);
            Command.Parameters.Clear();
            // The P2080_1_9 parameter is added before P2080_1_2 to match the SET marker coming
            // before the WHERE marker.
            Command.Parameters.Add("@P2080_1_9", MapType("P2080_1_9"));
            Command.Parameters.Add("@P2080_1_2", MapType("P2080_1_2"));
            Command.CommandText = "UPDATE " + MapTable("O2080_1") + " SET " + MapColumn("P2080_1_9") + "=? WHERE " + MapColumn("P2080_1_2") + "=?";
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // dr[1] is the P2080_1_9 value and dr[0] the key; a database null turns into an
                // empty string through ToString.
                Command.Parameters["@P2080_1_9"].Value = System.Web.HttpUtility.HtmlEncode(dr[1].ToString());
                Command.Parameters["@P2080_1_2"].Value = dr[0];
                Command.ExecuteNonQuery();
            }
        }

        #region IDalBase 成員
        /// <summary>
        /// The explicit IDalBase members forward to the inherited Manager, Lang and CheckRight, so
        /// a caller holding the interface sets the same Lang that the queries use.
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
