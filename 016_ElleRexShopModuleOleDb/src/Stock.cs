/*
 * Manages rows of the stock table in the same way as the store provider: SQL text built from
 * MapTable and MapColumn, values passed as positional ? parameters on the shared Command, and a
 * pipe-delimited language list in P1758_6_114 that List and GetRecordCount filter on. Add behaves
 * differently. It first looks for a row with the same P1758_6_101 value and, if one exists, merges
 * the incoming price, quantity and date into that row instead of inserting. Modify appends the
 * current Lang to the list when it is missing, and Delete removes a row by the integer key
 * P1758_6_98.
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
    /// <para>Description  : 库存数据提供者</para>
    /// <para>Create Date  : 2018-06-09</para>
    /// </summary>
    public class Stock: CalbeRio.OleDbBase, ElleRex.ShopModule.Dal.IStock
    {
        /// <summary>
        /// 返回编号
        /// </summary>
        /// <param name="guid">唯一编码</param>
        /// <returns>返回编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Maps a Guid in P1758_6_97 to the integer key P1758_6_98.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_6_97", MapType("P1758_6_97")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1758_6_98") + " FROM " + MapTable("O1758_6") + " WHERE " + MapColumn("P1758_6_97") + "=?";
            object o = Command.ExecuteScalar();
            // 0 means no row matched. A match is cast directly to int.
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
            // This is the reverse of GetInnerIDFromGuid.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1758_6_97") + " FROM " + MapTable("O1758_6") + " WHERE " + MapColumn("P1758_6_98") + "=?";
            object o = Command.ExecuteScalar();
            // Guid.Empty means no row has this key.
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
            // Fifteen columns are selected and read back by position, so this list and the
            // DataReader[j++] sequence must change together. The language list P1758_6_114 is not
            // selected.
            StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
            cmdText.Append(" " + MapColumn("P1758_6_97"));
            cmdText.Append("," + MapColumn("P1758_6_98"));
            cmdText.Append("," + MapColumn("P1758_6_99"));
            cmdText.Append("," + MapColumn("P1758_6_100"));
            cmdText.Append("," + MapColumn("P1758_6_101"));
            cmdText.Append("," + MapColumn("P1758_6_102"));
            cmdText.Append("," + MapColumn("P1758_6_103"));
            cmdText.Append("," + MapColumn("P1758_6_104"));
            cmdText.Append("," + MapColumn("P1758_6_105"));
            cmdText.Append("," + MapColumn("P1758_6_106"));
            cmdText.Append("," + MapColumn("P1758_6_107"));
            cmdText.Append("," + MapColumn("P1758_6_108"));
            cmdText.Append("," + MapColumn("P1758_6_111"));
            cmdText.Append("," + MapColumn("P1758_6_112"));
            cmdText.Append("," + MapColumn("P1758_6_113"));
            cmdText.Append(" FROM " + MapTable("O1758_6"));
            // A Guid is matched on P1758_6_97 and any other value on the integer key P1758_6_98.
            if (id is Guid)
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_6_97") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1758_6_97", MapType("P1758_6_97")).Value = id;
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_6_98") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
            }
            Command.CommandText = cmdText.ToString();

            DataReader = Command.ExecuteReader();
            // Returns null when nothing matches, closing the shared reader first.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            int j = 0;
            // Get stores DBNull.Value exactly as read for every column, whereas List turns NULL in
            // P1758_6_105 and P1758_6_107 into Guid.Empty.
            item["P1758_6_97"] = DataReader[j++];
            item["P1758_6_98"] = DataReader[j++];
            item["P1758_6_99"] = DataReader[j++];
            item["P1758_6_100"] = DataReader[j++];
            item["P1758_6_101"] = DataReader[j++];
            item["P1758_6_102"] = DataReader[j++];
            item["P1758_6_103"] = DataReader[j++];
            item["P1758_6_104"] = DataReader[j++];
            item["P1758_6_105"] = DataReader[j++];
            item["P1758_6_106"] = DataReader[j++];
            item["P1758_6_107"] = DataReader[j++];
            item["P1758_6_108"] = DataReader[j++];
            item["P1758_6_111"] = DataReader[j++];
            item["P1758_6_112"] = DataReader[j++];
            item["P1758_6_113"] = DataReader[j++];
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
            // item must always contain P1758_6_101, because it is the value that decides between
            // merging and inserting. The merge path also reads P1758_6_111, P1758_6_112 and
            // P1758_6_113 through the indexer, which throws on a missing key.
            Command.Parameters.Add("@P1758_6_101", MapType("P1758_6_101")).Value = item["P1758_6_101"];
            // Reader indexes 0–3 below are P1758_6_98, P1758_6_111, P1758_6_112 and P1758_6_113,
            // in that order. Because of TOP 1, only the first matching row is merged when several
            // rows share the value.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1758_6_98") + "," + MapColumn("P1758_6_111") + "," + MapColumn("P1758_6_112") + "," + MapColumn("P1758_6_113") + " FROM " + MapTable("O1758_6") + " WHERE " + MapColumn("P1758_6_101") + "=?";
            DataReader = Command.ExecuteReader();
            if (DataReader.HasRows)
            {
                DataReader.Read();
                var id = (int)DataReader[0];
                // The new price is the plain mean of the stored and incoming prices, not weighted
                // by quantity: stored 10 and incoming 20 give 15 whatever the counts. Quantities
                // are summed: 5 stored plus 3 incoming gives 8.
                var price = (Convert.ToDecimal(DataReader[1]) + Convert.ToDecimal(item["P1758_6_111"])) / 2;
                var count = Convert.ToInt32(DataReader[2]) + Convert.ToInt32(item["P1758_6_112"]);
                // The stored date becomes the earlier of the two values. If one side is NULL the
                // other side is kept, and if both are NULL the result stays DBNull.Value. When the
                // two dates are equal, the incoming one is used.
                object dt = DBNull.Value;
                if (!Convert.IsDBNull(DataReader[3]))
                {
                    if (Convert.IsDBNull(item["P1758_6_113"]))
                    {
                        dt = DataReader[3];
                    }
                    else if (Convert.ToDateTime(item["P1758_6_113"]) > Convert.ToDateTime(DataReader[3])) dt = DataReader[3];
                    else dt = item["P1758_6_113"];
                }
                else
                {
                    if (!Convert.IsDBNull(item["P1758_6_113"]))
                    {
                        dt = item["P1758_6_113"];
                    }
                }
                // The reader is closed before the same Command is given the UPDATE.
                DataReader.Close();
                Command.Parameters.Clear();
                // Parameters are added in the order of the ? markers in the UPDATE text: price,
                // quantity, date, then the key.
                Command.Parameters.Add("@P1758_6_111", MapType("P1758_6_111")).Value = price;
                Command.Parameters.Add("@P1758_6_112", MapType("P1758_6_112")).Value = count;
                Command.Parameters.Add("@P1758_6_113", MapType("P1758_6_113")).Value = dt;
                Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
                // Only these three columns change on a merge. The stored row's other columns and
                // its language list keep their values, and any other values in item are not
                // written.
                Command.CommandText = "UPDATE " + MapTable("O1758_6") + " SET " + MapColumn("P1758_6_111") + "=?," + MapColumn("P1758_6_112") + "=?," + MapColumn("P1758_6_113") + "=? WHERE " + MapColumn("P1758_6_98") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                DataReader.Close();
                Command.Parameters.Clear();
                // A new row gets the language list "|Lang|". Dictionary.Add throws if item already
                // holds P1758_6_114, and on success the key stays in the caller's dictionary.
                item.Add("P1758_6_114", "|" + Lang + "|");
                StringBuilder cmdFieldName = new StringBuilder();
                StringBuilder cmdFieldValue = new StringBuilder();
                Command.Parameters.Clear();
                // PrepareParameters receives both builders and the item, which now includes
                // P1758_6_114. The INSERT below wraps them as the column and VALUES lists.
                PrepareParameters(cmdFieldName, cmdFieldValue, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1758_6") + "(" + cmdFieldName + ") VALUES(" + cmdFieldValue + ")";
                Command.ExecuteNonQuery();
            }
            #endregion
        }
        /// <summary>
        /// 修改一条记录
        /// </summary>
        /// <param name="id">编号</param>
        /// <param name="changes">数据源</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
            // The language bookkeeping matches the store Modify: a stored "|A|" edited under Lang
            // B becomes "|A|B|". changes must not already contain P1758_6_114.
            Command.CommandText = "SELECT " + MapColumn("P1758_6_114") + " FROM " + MapTable("O1758_6") + " WHERE " + MapColumn("P1758_6_98") + "=?";
            string ctx = Command.ExecuteScalar().ToString();
            if(!ctx.Contains("|" + Lang + "|")) changes.Add("P1758_6_114", ( ctx + Lang + "|" ));
            StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O1758_6") + " SET ");
            // PrepareParameters adds the SET parameters first and the key is added last, matching
            // the order of the ? markers in the final text.
            Command.Parameters.Clear();
            PrepareParameters(cmdText, changes);
            Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
            cmdText.Append(" WHERE " + MapColumn("P1758_6_98") + "=?");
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
            Command.Parameters.Add("@P1758_6_98", MapType("P1758_6_98")).Value = id;
            // Deletes by integer key regardless of language. A key that matches nothing is not an
            // error.
            Command.CommandText = "DELETE FROM " + MapTable("O1758_6") + " WHERE " + MapColumn("P1758_6_98") + "=?";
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
            // Columns are named by logical keys, the same ones Get returns, and typed with
            // MapCSType.
            DataTable data = new DataTable();
            data.Columns.Add("P1758_6_97", MapCSType("P1758_6_97"));
            data.Columns.Add("P1758_6_98", MapCSType("P1758_6_98"));
            data.Columns.Add("P1758_6_99", MapCSType("P1758_6_99"));
            data.Columns.Add("P1758_6_100", MapCSType("P1758_6_100"));
            data.Columns.Add("P1758_6_101", MapCSType("P1758_6_101"));
            data.Columns.Add("P1758_6_102", MapCSType("P1758_6_102"));
            data.Columns.Add("P1758_6_103", MapCSType("P1758_6_103"));
            data.Columns.Add("P1758_6_104", MapCSType("P1758_6_104"));
            data.Columns.Add("P1758_6_105", MapCSType("P1758_6_105"));
            data.Columns.Add("P1758_6_106", MapCSType("P1758_6_106"));
            data.Columns.Add("P1758_6_107", MapCSType("P1758_6_107"));
            data.Columns.Add("P1758_6_108", MapCSType("P1758_6_108"));
            data.Columns.Add("P1758_6_111", MapCSType("P1758_6_111"));
            data.Columns.Add("P1758_6_112", MapCSType("P1758_6_112"));
            data.Columns.Add("P1758_6_113", MapCSType("P1758_6_113"));
            Command.Parameters.Clear();
            StringBuilder cmdText = new StringBuilder();
            #region 过滤条件
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is parenthesised and ANDed with the language filter, then
                // ParseCondition processes the whole clause in the builder.
                cmdText.Append(" WHERE P1758_6_114 LIKE '%|" + Lang + "|%' AND ");
                cmdText.Append("(" + condition + ")");
                ParseCondition(cmdText);
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_6_114") + " LIKE '%|" + Lang + "|%'");
            }
            #endregion
            #region 检索排序
            // Without a sort, rows come newest key first: descending P1758_6_98.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort); else sort = " ORDER BY " + MapColumn("P1758_6_98") + " DESC";
            #endregion
            StringBuilder cmd = new StringBuilder("SELECT");
            // Paging works as in the store List. For page 2 and pageSize 20, TOP 40 rows are
            // requested, rows 0–19 are skipped and rows 20–39 are returned. No TOP is added when
            // page or pageSize is zero or negative.
            if (page > 0 && pageSize > 0) cmd.Append(" TOP " + (page * pageSize));
            cmd.Append(" " + MapColumn("P1758_6_97"));
            cmd.Append("," + MapColumn("P1758_6_98"));
            cmd.Append("," + MapColumn("P1758_6_99"));
            cmd.Append("," + MapColumn("P1758_6_100"));
            cmd.Append("," + MapColumn("P1758_6_101"));
            cmd.Append("," + MapColumn("P1758_6_102"));
            cmd.Append("," + MapColumn("P1758_6_103"));
            cmd.Append("," + MapColumn("P1758_6_104"));
            cmd.Append("," + MapColumn("P1758_6_105"));
            cmd.Append("," + MapColumn("P1758_6_106"));
            cmd.Append("," + MapColumn("P1758_6_107"));
            cmd.Append("," + MapColumn("P1758_6_108"));
            cmd.Append("," + MapColumn("P1758_6_111"));
            cmd.Append("," + MapColumn("P1758_6_112"));
            cmd.Append("," + MapColumn("P1758_6_113"));
            cmd.Append(" FROM " + MapTable("O1758_6"));
            cmd.Append(cmdText + sort);
            Command.CommandText = cmd.ToString();

            int i = 0, j = 0;
            int startIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                #region 构建返回数据
                // A pageSize of -1 returns every row. Otherwise i counts skipped rows, j counts
                // kept rows, and the loop stops once j reaches pageSize.
                if (pageSize != -1)
                {
                    if (i < startIndex) { i++; continue; }
                    if (j == pageSize) break;
                }
                DataRow r = data.NewRow();
                int k = 0;
                r["P1758_6_97"] = DataReader[k++];
                r["P1758_6_98"] = DataReader[k++];
                r["P1758_6_99"] = DataReader[k++];
                r["P1758_6_100"] = DataReader[k++];
                r["P1758_6_101"] = DataReader[k++];
                r["P1758_6_102"] = DataReader[k++];
                r["P1758_6_103"] = DataReader[k++];
                r["P1758_6_104"] = DataReader[k++];
                // Only P1758_6_105 and P1758_6_107 have NULL replaced by Guid.Empty, and k must
                // follow the SELECT column order.
                r["P1758_6_105"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1758_6_106"] = DataReader[k++];
                r["P1758_6_107"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1758_6_108"] = DataReader[k++];
                r["P1758_6_111"] = DataReader[k++];
                r["P1758_6_112"] = DataReader[k++];
                r["P1758_6_113"] = DataReader[k++];
                data.Rows.Add(r);
                j++;
                #endregion
            }
            // The reader is closed so the shared Command is free for the next call.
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
                // Uses the same filter text as List, so the count matches the rows List pages
                // through.
                cmdText.Append(" WHERE P1758_6_114 LIKE '%|" + Lang + "|%' AND ");
                cmdText.Append("(" + condition + ")");
                ParseCondition(cmdText);
            }
            else
            {
                cmdText.Append(" WHERE " + MapColumn("P1758_6_114") + " LIKE '%|" + Lang + "|%'");
            }
            #endregion
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1758_6") + cmdText;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
