/*
 * Reads and writes rows of the store table for one language at a time. It builds OleDb SQL text
 * whose table, column and type names come from MapTable, MapColumn and MapType, and it passes
 * values as positional ? parameters. Each method clears and reuses the shared Command and
 * DataReader, so calls have to run one after another. Rows are tagged by language in P1758_1_11, a
 * pipe-delimited list such as "|A|B|". Add starts that list with the current Lang, Modify appends
 * Lang when it is absent, and List and GetRecordCount only see rows whose list contains Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace ElleRex.ShopModule.OleDb
{
    /// <summary>
    /// 数据提供者
    /// <para>Assembly     : ElleRex.ShopModule.OleDb</para>
    /// <para>Description  : 门店数据提供者</para>
    /// <para>Create Date  : 2018-03-09</para>
    /// </summary>
    public class Shop: CalbeRio.OleDbBase, ElleRex.ShopModule.Dal.IShop
    {
        /// <summary>
        /// 返回编号
        /// </summary>
        /// <param name="guid">唯一编码</param>
        /// <returns>返回编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared, so it is cleared first. Parameters left by an earlier call would
            // otherwise be bound, by position, to this query's single ? marker.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_1_2", MapType("P1758_1_2")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1758_1_3") + " FROM " + MapTable("O1758_1") + " WHERE " + MapColumn("P1758_1_2") + "=?";
            // ExecuteScalar gives null when no row matches, and that is reported as 0. A match is
            // cast straight to int, so the mapped key column must come back as a 32-bit integer.
            object o = Command.ExecuteScalar();
            if (o == null) return 0;
            return (int)o;
        }
        /// <summary>
        /// 返回唯一编码
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns>返回唯一编码</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // This is the reverse of GetInnerIDFromGuid: the id is matched against P1758_1_3 and
            // P1758_1_2 is returned.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_1_3", MapType("P1758_1_3")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1758_1_2") + " FROM " + MapTable("O1758_1") + " WHERE " + MapColumn("P1758_1_3") + "=?";
            object o = Command.ExecuteScalar();
            // Guid.Empty stands for "no row has this key".
            if (o == null) return Guid.Empty;
            return (Guid)o;
        }
        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns>返回数据源</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The order of the selected columns fixes the reader indexes used below. Adding,
            // removing or moving a column here needs the same change in the DataReader[j++]
            // sequence, or values land under the wrong keys. The language list P1758_1_11 is not
            // selected.
            StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
            cmdText.Append(" " + MapColumn("P1758_1_2"));
            cmdText.Append("," + MapColumn("P1758_1_3"));
            cmdText.Append("," + MapColumn("P1758_1_20"));
            cmdText.Append("," + MapColumn("P1758_1_4"));
            cmdText.Append("," + MapColumn("P1758_1_5"));
            cmdText.Append("," + MapColumn("P1758_1_6"));
            cmdText.Append("," + MapColumn("P1758_1_7"));
            cmdText.Append("," + MapColumn("P1758_1_8"));
            cmdText.Append("," + MapColumn("P1758_1_9"));
            cmdText.Append("," + MapColumn("P1758_1_19"));
            cmdText.Append("," + MapColumn("P1758_1_10"));
            cmdText.Append("," + MapColumn("P1758_1_12"));
            cmdText.Append("," + MapColumn("P1758_1_14"));
            cmdText.Append("," + MapColumn("P1758_1_16"));
            cmdText.Append("," + MapColumn("P1758_1_13"));
            cmdText.Append("," + MapColumn("P1758_1_15"));
            cmdText.Append("," + MapColumn("P1758_1_17"));
            cmdText.Append("," + MapColumn("P1758_1_18"));
            cmdText.Append(" FROM " + MapTable("O1758_1"));
            // A Guid argument is matched on P1758_1_2, and any other value, such as an int, is
            // matched on P1758_1_3. Either way, TOP 1 limits the result to one row at most.
            if (id is Guid)
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_1_2") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1758_1_2", MapType("P1758_1_2")).Value = id;
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_1_3") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1758_1_3", MapType("P1758_1_3")).Value = id;
            }
            Command.CommandText = cmdText.ToString();

            DataReader = Command.ExecuteReader();
            // When nothing matches, the method returns null rather than an empty dictionary, and
            // it closes the reader first so the shared Command can be reused.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            int j = 0;
            // Each read advances j by one, so key k-th gets the k-th selected column.
            item["P1758_1_2"] = DataReader[j++];
            item["P1758_1_3"] = DataReader[j++];
            item["P1758_1_20"] = DataReader[j++];
            item["P1758_1_4"] = DataReader[j++];
            item["P1758_1_5"] = DataReader[j++];
            item["P1758_1_6"] = DataReader[j++];
            // P1758_1_7, P1758_1_14 and P1758_1_15 have database NULL replaced by Guid.Empty,
            // while every other column keeps DBNull.Value as read. Here j is advanced on its own
            // statement because it is read twice in the condition.
            item["P1758_1_7"] = (DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]); j++;
            item["P1758_1_8"] = DataReader[j++];
            item["P1758_1_9"] = DataReader[j++];
            item["P1758_1_19"] = DataReader[j++];
            item["P1758_1_10"] = DataReader[j++];
            item["P1758_1_12"] = DataReader[j++];
            item["P1758_1_14"] = (DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]); j++;
            item["P1758_1_16"] = DataReader[j++];
            item["P1758_1_13"] = DataReader[j++];
            item["P1758_1_15"] = (DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]); j++;
            item["P1758_1_17"] = DataReader[j++];
            item["P1758_1_18"] = DataReader[j++];
            DataReader.Close();

            return item;
        }
        /// <summary>
        /// 增加一条记录
        /// </summary>
        /// <param name="item">数据源</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            #region item.Add(...)
            // Dictionary.Add throws if the caller already supplied P1758_1_11. It also changes the
            // caller's dictionary, so passing the same item to Add a second time throws. A new row
            // starts with only the current language, e.g. Lang A gives "|A|".
            item.Add("P1758_1_11", "|" + Lang + "|");
            #endregion
            StringBuilder cmdFieldName = new StringBuilder();
            StringBuilder cmdFieldValue = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters receives both builders and the item. The INSERT below wraps them
            // as the column list and the VALUES list.
            PrepareParameters(cmdFieldName, cmdFieldValue, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1758_1") + "(" + cmdFieldName + ") VALUES(" + cmdFieldValue + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 修改一条记录
        /// </summary>
        /// <param name="id">编号</param>
        /// <param name="changes">数据源</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_1_3", MapType("P1758_1_3")).Value = id;
            // The row's current language list is read first so that an edit made under another
            // language is recorded. A stored "|A|" edited under Lang B becomes "|A|B|"; under Lang
            // A nothing is added. changes must not already hold P1758_1_11, or Add throws.
            Command.CommandText = "SELECT " + MapColumn("P1758_1_11") + " FROM " + MapTable("O1758_1") + " WHERE " + MapColumn("P1758_1_3") + "=?";
            string ctx = Command.ExecuteScalar().ToString();
            if(!ctx.Contains("|" + Lang + "|")) changes.Add("P1758_1_11", ( ctx + Lang + "|" ));
            StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O1758_1") + " SET ");
            // Parameters are cleared again after the lookup. PrepareParameters adds the SET
            // values, and the id is added after them, because OleDb binds ? markers by position
            // and the WHERE marker comes last in the text.
            Command.Parameters.Clear();
            PrepareParameters(cmdText, changes);
            Command.Parameters.Add("@P1758_1_3", MapType("P1758_1_3")).Value = id;
            cmdText.Append(" WHERE " + MapColumn("P1758_1_3") + "=?");
            Command.CommandText = cmdText.ToString();
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 彻底删除一条记录
        /// </summary>
        /// <param name="id">编号</param>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_1_3", MapType("P1758_1_3")).Value = id;
            // The row is removed by its integer key whatever its language list holds. A key that
            // matches nothing is not an error.
            Command.CommandText = "DELETE FROM " + MapTable("O1758_1") + " WHERE " + MapColumn("P1758_1_3") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 返回一个数据列表
        /// </summary>
        /// <param name="page">起始页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="condition">检索条件</param>
        /// <param name="sort">排序方式</param>
        /// <returns>某一页的记录，以列表形式返回</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // DataTable columns carry the logical keys rather than the mapped column names, and
            // their types come from MapCSType, so callers see the same keys that Get returns.
            DataTable data = new DataTable();
            data.Columns.Add("P1758_1_2", MapCSType("P1758_1_2"));
            data.Columns.Add("P1758_1_3", MapCSType("P1758_1_3"));
            data.Columns.Add("P1758_1_20", MapCSType("P1758_1_20"));
            data.Columns.Add("P1758_1_4", MapCSType("P1758_1_4"));
            data.Columns.Add("P1758_1_5", MapCSType("P1758_1_5"));
            data.Columns.Add("P1758_1_6", MapCSType("P1758_1_6"));
            data.Columns.Add("P1758_1_7", MapCSType("P1758_1_7"));
            data.Columns.Add("P1758_1_8", MapCSType("P1758_1_8"));
            data.Columns.Add("P1758_1_9", MapCSType("P1758_1_9"));
            data.Columns.Add("P1758_1_19", MapCSType("P1758_1_19"));
            data.Columns.Add("P1758_1_10", MapCSType("P1758_1_10"));
            data.Columns.Add("P1758_1_12", MapCSType("P1758_1_12"));
            data.Columns.Add("P1758_1_14", MapCSType("P1758_1_14"));
            data.Columns.Add("P1758_1_16", MapCSType("P1758_1_16"));
            data.Columns.Add("P1758_1_13", MapCSType("P1758_1_13"));
            data.Columns.Add("P1758_1_15", MapCSType("P1758_1_15"));
            data.Columns.Add("P1758_1_17", MapCSType("P1758_1_17"));
            data.Columns.Add("P1758_1_18", MapCSType("P1758_1_18"));
            Command.Parameters.Clear();
            StringBuilder cmdText = new StringBuilder();
            #region 过滤条件
            if (!string.IsNullOrEmpty(condition))
            {
                // A non-empty condition is wrapped in parentheses and ANDed with the language
                // filter, so an OR inside it cannot widen the filter. ParseCondition then
                // processes the whole WHERE text in the builder.
                cmdText.Append(" WHERE P1758_1_11 LIKE '%|" + Lang + "|%' AND ");
                cmdText.Append("(" + condition + ")");
                ParseCondition(cmdText);
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_1_11") + " LIKE '%|" + Lang + "|%'");
            }
            #endregion
            #region 检索排序
            // Without a sort, rows come in descending P1758_1_3 order.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort); else sort = " ORDER BY " + MapColumn("P1758_1_3") + " DESC";
            #endregion
            StringBuilder cmd = new StringBuilder("SELECT");
            // Paging reads from the first row. The query fetches TOP page*pageSize rows and the
            // loop skips the first (page-1)*pageSize of them. For page 3 and pageSize 10, TOP 30
            // is requested, rows 0–19 are skipped and rows 20–29 are returned. A zero or negative
            // page or pageSize adds no TOP.
            if (page > 0 && pageSize > 0) cmd.Append(" TOP " + (page * pageSize));
            cmd.Append(" " + MapColumn("P1758_1_2"));
            cmd.Append("," + MapColumn("P1758_1_3"));
            cmd.Append("," + MapColumn("P1758_1_20"));
            cmd.Append("," + MapColumn("P1758_1_4"));
            cmd.Append("," + MapColumn("P1758_1_5"));
            cmd.Append("," + MapColumn("P1758_1_6"));
            cmd.Append("," + MapColumn("P1758_1_7"));
            cmd.Append("," + MapColumn("P1758_1_8"));
            cmd.Append("," + MapColumn("P1758_1_9"));
            cmd.Append("," + MapColumn("P1758_1_19"));
            cmd.Append("," + MapColumn("P1758_1_10"));
            cmd.Append("," + MapColumn("P1758_1_12"));
            cmd.Append("," + MapColumn("P1758_1_14"));
            cmd.Append("," + MapColumn("P1758_1_16"));
            cmd.Append("," + MapColumn("P1758_1_13"));
            cmd.Append("," + MapColumn("P1758_1_15"));
            cmd.Append("," + MapColumn("P1758_1_17"));
            cmd.Append("," + MapColumn("P1758_1_18"));
            cmd.Append(" FROM " + MapTable("O1758_1"));
            cmd.Append(cmdText + sort);
            Command.CommandText = cmd.ToString();

            int i = 0, j = 0;
            int startIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                #region 构建返回数据
                // A pageSize of -1 turns off both skipping and stopping, so every row is returned.
                // Otherwise i counts skipped rows and j counts kept rows. With page 0 and pageSize
                // 10, startIndex is -10, nothing is skipped, and the first 10 rows come back.
                if (pageSize != -1)
                {
                    if (i < startIndex) { i++; continue; }
                    if (j == pageSize) break;
                }
                DataRow r = data.NewRow();
                int k = 0;
                r["P1758_1_2"] = DataReader[k++];
                r["P1758_1_3"] = DataReader[k++];
                r["P1758_1_20"] = DataReader[k++];
                r["P1758_1_4"] = DataReader[k++];
                r["P1758_1_5"] = DataReader[k++];
                r["P1758_1_6"] = DataReader[k++];
                // As in Get, NULL in P1758_1_7, P1758_1_14 and P1758_1_15 becomes Guid.Empty, and
                // k must follow the SELECT column order.
                r["P1758_1_7"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1758_1_8"] = DataReader[k++];
                r["P1758_1_9"] = DataReader[k++];
                r["P1758_1_19"] = DataReader[k++];
                r["P1758_1_10"] = DataReader[k++];
                r["P1758_1_12"] = DataReader[k++];
                r["P1758_1_14"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1758_1_16"] = DataReader[k++];
                r["P1758_1_13"] = DataReader[k++];
                r["P1758_1_15"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1758_1_17"] = DataReader[k++];
                r["P1758_1_18"] = DataReader[k++];
                data.Rows.Add(r);
                j++;
                #endregion
            }
            // The reader is closed so the shared Command can serve the next call.
            DataReader.Close();
            return data;
        }
        /// <summary>
        /// 获取列表记录总数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>记录条数结果集</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cmdText = new StringBuilder();
            #region 过滤条件
            if (!string.IsNullOrEmpty(condition))
            {
                // The language filter and condition are built exactly as in List, so the count
                // equals the rows List pages through. Sorting and paging do not affect it.
                cmdText.Append(" WHERE P1758_1_11 LIKE '%|" + Lang + "|%' AND ");
                cmdText.Append("(" + condition + ")");
                ParseCondition(cmdText);
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_1_11") + " LIKE '%|" + Lang + "|%'");
            }
            #endregion
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1758_1") + cmdText;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
