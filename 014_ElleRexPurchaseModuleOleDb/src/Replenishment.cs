/*
 * Reads and writes replenishment-order records and their detail lines in an OLE DB database, one
 * table per class, using SQL built at run time. Table names, column names and parameter types pass
 * through MapTable, MapColumn and MapType, so the SQL text carries whatever those mappings return.
 * Each row has a marker column holding pipe-delimited language codes: Add stamps the current Lang,
 * Modify appends Lang when it is missing, and List and GetRecordCount return only rows whose
 * marker contains Lang. Every method uses the Command and DataReader inherited from the base
 * class, clearing its parameters and replacing its text each time, so calls must run one after
 * another. List pages by asking for the first page*pageSize rows and skipping the earlier ones as
 * it reads.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.PurchaseModule.OleDb
{
    /// <summary>
    /// 补货单
    /// </summary>
    public class Replenishment : OleDbBase, ElleRex.PurchaseModule.Dal.IReplenishment, IDalBase
    {
        #region IDal 成员

        /// <summary>
        /// 通过GUID获取实体内部ID
        /// </summary>
        /// <param name="guid">要获取内部ID的实体GUID</param>
        /// <returns>自然ID，如果不存在则返回0</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first so one left over from an earlier call on the shared
            // Command is not bound to this query's single "?" placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_6_52", MapType("P2175_6_52")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2175_6_53") + " FROM " +
                MapTable("O2175_6") + " WHERE " +
                MapColumn("P2175_6_52") + "=?";
            // ExecuteScalar gives null when no row matches, which becomes 0. A found value is
            // unboxed straight to int, so the id column must come back from the provider as a
            // 32-bit integer.
            object id = Command.ExecuteScalar();
            if (id == null)
                return 0;
            return (int)id;
        }
        /// <summary>
        /// 通过内部ID获取实体GUID
        /// </summary>
        /// <param name="id">实体内部自然ID</param>
        /// <returns>实体GUID，如果不存在则返回<see cref="System.Guid.Empty"/></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Reverse of GetInnerIDFromGuid: the id column is the filter and the GUID column is
            // the result.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_6_53", MapType("P2175_6_53")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_6_52") + " FROM " +
                MapTable("O2175_6") + " WHERE " +
                MapColumn("P2175_6_53") + "=?";
            // No matching row gives null from ExecuteScalar, reported as Guid.Empty; a found value
            // is unboxed as Guid.
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }
        /// <summary>
        /// 读取实体属性
        /// </summary>
        /// <param name="id">自然ID或GUID（为Guid类型即判定参数为GUID）</param>
        /// <returns>属性字段集合</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The dictionary keys are the logical column names, not the names MapColumn produces.
            Dictionary<string, object> item = new Dictionary<string, object>();

            // The order of this column list fixes the reader ordinals used below, so a column
            // added or moved here must be added or moved there too.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2175_6_52"));
            sb.Append("," + MapColumn("P2175_6_53"));
            sb.Append("," + MapColumn("P2175_6_287"));
            sb.Append("," + MapColumn("P2175_6_54"));
            sb.Append("," + MapColumn("P2175_6_55"));
            sb.Append("," + MapColumn("P2175_6_56"));
            sb.Append("," + MapColumn("P2175_6_57"));
            sb.Append("," + MapColumn("P2175_6_58"));
            sb.Append("," + MapColumn("P2175_6_59"));
            sb.Append("," + MapColumn("P2175_6_60"));
            sb.Append("," + MapColumn("P2175_6_61"));
            sb.Append("," + MapColumn("P2175_6_62"));
            sb.Append("," + MapColumn("P2175_6_63"));
            sb.Append("," + MapColumn("P2175_6_64"));
            sb.Append("," + MapColumn("P2175_6_65"));
            sb.Append(" FROM " + MapTable("O2175_6"));

            // The runtime type picks the key. A boxed Guid is matched against column 52. Anything
            // else, such as the int 15, is bound as the value of id column 53.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P2175_6_52") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_6_52", MapType("P2175_6_52")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P2175_6_53") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_6_53", MapType("P2175_6_53")).Value = id;
            }

            Command.CommandText = sb.ToString();
            // The reader is stored in the shared DataReader field and closed on both return paths
            // below.
            DataReader = Command.ExecuteReader();
            // A missing record returns null, not an empty dictionary, so callers must check for
            // null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            // Only one row is read, matching the TOP 1 above.
            DataReader.Read();
            // n walks the ordinals in SELECT order: 0 is column 52, 1 is column 53, and so on.
            int n = 0;
            item["P2175_6_52"] = DataReader[n++];
            item["P2175_6_53"] = DataReader[n++];
            item["P2175_6_287"] = DataReader[n++];
            item["P2175_6_54"] = DataReader[n++];
            item["P2175_6_55"] = DataReader[n++];
            item["P2175_6_56"] = DataReader[n++];
            item["P2175_6_57"] = DataReader[n++];
            item["P2175_6_58"] = DataReader[n++];
            item["P2175_6_59"] = DataReader[n++];
            // A database null in column 60 becomes Guid.Empty, while every other column keeps
            // DBNull.Value. n is advanced on its own line because the expression reads the same
            // ordinal twice.
            item["P2175_6_60"] = DataReader[n] == DBNull.Value ? Guid.Empty : DataReader[n];
            n++;
            item["P2175_6_61"] = DataReader[n++];
            item["P2175_6_62"] = DataReader[n++];
            // Column 63 gets the same null-to-Guid.Empty treatment as column 60.
            item["P2175_6_63"] = DataReader[n] == DBNull.Value ? Guid.Empty : DataReader[n];
            n++;
            item["P2175_6_64"] = DataReader[n++];
            item["P2175_6_65"] = DataReader[n++];
            DataReader.Close();
            return item;
        }
        /// <summary>
        /// 添加实体
        /// </summary>
        /// <param name="item">属性字段集合</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // Stamps the language marker; for example, Lang "en" gives "|en|". This changes the
            // caller's dictionary, and Dictionary.Add throws ArgumentException if the caller
            // already put a P2175_6_66 entry in it.
            item.Add("P2175_6_66", "|" + Lang + "|");

            StringBuilder a1 = new StringBuilder(), a2 = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills a1 and a2, which become the column list and the VALUES list
            // of the INSERT.
            PrepareParameters(a1, a2, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2175_6") + "(" + a1 + ") VALUES(" + a2 + ")";

            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 修改实体属性
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="changes">要修改的属性</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Reads the row's current language marker before the update, so the current Lang can
            // be added to it.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_6_53", MapType("P2175_6_53")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2175_6_66") + " FROM " + MapTable("O2175_6") + " WHERE " + MapColumn("P2175_6_53") + "=?";
            // The id must exist. ExecuteScalar returns null for a missing row, and calling
            // ToString on it throws NullReferenceException. A database null becomes an empty
            // string.
            string lans = Command.ExecuteScalar().ToString();
            // Example: stored "|en|" with Lang "fr" is not matched, so the marker becomes
            // "|en|fr|". Lang "en" leaves it unchanged. Matching with the surrounding pipes keeps
            // a code such as "e" from matching inside "|en|".
            if (!lans.Contains("|" + Lang + "|"))
                changes.Add("P2175_6_66", lans + Lang + "|");

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2175_6") + " SET ");
            // Cleared again because the id parameter from the SELECT would otherwise sit first and
            // bind to the first SET placeholder.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // OLE DB binds "?" placeholders by position, not by name, so the id parameter must be
            // added after every SET parameter to line up with the trailing WHERE placeholder.
            Command.Parameters.Add("@P2175_6_53", MapType("P2175_6_53")).Value = id;
            sb.Append(" WHERE " + MapColumn("P2175_6_53") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Delete(int id)
        {
            // Deletes by id column 53. An id with no row affects nothing and raises no error,
            // since the affected-row count from ExecuteNonQuery is ignored.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2175_6_53", MapType("P2175_6_53")).Value = id;
            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O2175_6") + " WHERE " + MapColumn("P2175_6_53") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 读取实体列表
        /// </summary>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="condition">限定条件</param>
        /// <param name="sort">排序</param>
        /// <returns>实体列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Result columns use the logical names as keys and take their CLR types from
            // MapCSType, in the same order as the SELECT below.
            DataTable tb = new DataTable();
            tb.Columns.Add("P2175_6_52", MapCSType("P2175_6_52"));
            tb.Columns.Add("P2175_6_53", MapCSType("P2175_6_53"));
            tb.Columns.Add("P2175_6_287", MapCSType("P2175_6_287"));
            tb.Columns.Add("P2175_6_54", MapCSType("P2175_6_54"));
            tb.Columns.Add("P2175_6_55", MapCSType("P2175_6_55"));
            tb.Columns.Add("P2175_6_56", MapCSType("P2175_6_56"));
            tb.Columns.Add("P2175_6_57", MapCSType("P2175_6_57"));
            tb.Columns.Add("P2175_6_58", MapCSType("P2175_6_58"));
            tb.Columns.Add("P2175_6_59", MapCSType("P2175_6_59"));
            tb.Columns.Add("P2175_6_60", MapCSType("P2175_6_60"));
            tb.Columns.Add("P2175_6_61", MapCSType("P2175_6_61"));
            tb.Columns.Add("P2175_6_62", MapCSType("P2175_6_62"));
            tb.Columns.Add("P2175_6_63", MapCSType("P2175_6_63"));
            tb.Columns.Add("P2175_6_64", MapCSType("P2175_6_64"));
            tb.Columns.Add("P2175_6_65", MapCSType("P2175_6_65"));

            Command.Parameters.Clear();
            StringBuilder cmdCondition = new StringBuilder();
            // The language filter always applies. The caller's condition is wrapped in parentheses
            // so that an OR inside it cannot bypass the AND with the language test. ParseCondition
            // then runs over the whole assembled clause.
            if (!String.IsNullOrEmpty(condition))
            {
                cmdCondition.Append(" WHERE P2175_6_66 LIKE '%|" + Lang + "|%' AND ");
                cmdCondition.Append("(" + condition + ")");
                ParseCondition(cmdCondition, "");
            }
            else
                cmdCondition.Append(" WHERE " + MapColumn("P2175_6_66") + " LIKE '%|" + Lang + "|%'");

            // With no sort given, rows come back by id column 53, highest first.
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P2175_6_53") + " DESC";
            StringBuilder sb = new StringBuilder("SELECT");
            // Example: page 3 with pageSize 10 asks for TOP 30, and the loop skips 20 and keeps
            // 10. If page or pageSize is 0 or less, no TOP is added and every matching row is
            // streamed.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" " + MapColumn("P2175_6_52"));
            sb.Append("," + MapColumn("P2175_6_53"));
            sb.Append("," + MapColumn("P2175_6_287"));
            sb.Append("," + MapColumn("P2175_6_54"));
            sb.Append("," + MapColumn("P2175_6_55"));
            sb.Append("," + MapColumn("P2175_6_56"));
            sb.Append("," + MapColumn("P2175_6_57"));
            sb.Append("," + MapColumn("P2175_6_58"));
            sb.Append("," + MapColumn("P2175_6_59"));
            sb.Append("," + MapColumn("P2175_6_60"));
            sb.Append("," + MapColumn("P2175_6_61"));
            sb.Append("," + MapColumn("P2175_6_62"));
            sb.Append("," + MapColumn("P2175_6_63"));
            sb.Append("," + MapColumn("P2175_6_64"));
            sb.Append("," + MapColumn("P2175_6_65"));
            sb.Append(" FROM " + MapTable("O2175_6"));
            sb.Append(cmdCondition + sort);

            Command.CommandText = sb.ToString();

            int record = 0;
            int readed = 0;
            // Rows to skip before the page begins: page 1 gives 0, and page 3 with size 10 gives
            // 20.
            int startIndex = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off, and every row is kept. With page 0 and pageSize
                // 10, startIndex is -10, so nothing is skipped and the first 10 rows are kept.
                if (pageSize != -1)
                {
                    if (record < startIndex)
                    {
                        record++;
                        continue;
                    }
                    else
                    {
                        // Stops once a full page is collected; rows still pending in the reader
                        // are dropped when it is closed.
                        if (readed == pageSize)
                            break;
                    }
                }

                // Fills the row by ordinal in the same order as Get, so the SELECT list and these
                // assignments must stay aligned.
                DataRow row = tb.NewRow();
                int n = 0;
                row["P2175_6_52"] = DataReader[n++];
                row["P2175_6_53"] = DataReader[n++];
                row["P2175_6_287"] = DataReader[n++];
                row["P2175_6_54"] = DataReader[n++];
                row["P2175_6_55"] = DataReader[n++];
                row["P2175_6_56"] = DataReader[n++];
                row["P2175_6_57"] = DataReader[n++];
                row["P2175_6_58"] = DataReader[n++];
                row["P2175_6_59"] = DataReader[n++];
                // Nulls in columns 60 and 63 become Guid.Empty here too, so List and Get report
                // these fields the same way.
                row["P2175_6_60"] = DataReader[n] == DBNull.Value ? Guid.Empty : DataReader[n];
                n++;
                row["P2175_6_61"] = DataReader[n++];
                row["P2175_6_62"] = DataReader[n++];
                row["P2175_6_63"] = DataReader[n] == DBNull.Value ? Guid.Empty : DataReader[n];
                n++;
                row["P2175_6_64"] = DataReader[n++];
                row["P2175_6_65"] = DataReader[n++];
                tb.Rows.Add(row);
                readed++;
            }
            DataReader.Close();
            return tb;
        }

        /// <summary>
        /// 获取符合条件的记录数量
        /// </summary>
        /// <param name="condition">限定条件</param>
        /// <returns>记录数量</returns>
        public int GetRecordCount(string condition)
        {
            // Builds the same WHERE clause as List, so the count agrees with the rows List can
            // page through.
            Command.Parameters.Clear();

            StringBuilder cmdCondition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cmdCondition.Append(" WHERE P2175_6_66 LIKE '%|" + Lang + "|%' AND ");
                cmdCondition.Append("(" + condition + ")");
                ParseCondition(cmdCondition, "");
            }
            else
                cmdCondition.Append(" WHERE " + MapColumn("P2175_6_66") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_6") + cmdCondition;
            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        #region IDalBase 成员
        /// <summary>
        /// These explicit interface members forward to the inherited Manager, Lang and CheckRight.
        /// Setting Lang through IDalBase therefore changes the marker that every query here stamps
        /// and filters on.
        /// </summary>
        IManager IDalBase.Manager { get { return Manager; } set { Manager = value; } }
        string IDalBase.Lang { get { return Lang; } set { Lang = value; } }
        bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }
        #endregion
        /// <summary>
        /// 补货单明细
        /// </summary>
        public class Detail : OleDbBase, ElleRex.PurchaseModule.Dal.Replenishment.IDetail, IDalBase
        {
            #region IDal 成员

            /// <summary>
            /// 通过GUID获取实体内部ID
            /// </summary>
            /// <param name="guid">要获取内部ID的实体GUID</param>
            /// <returns>自然ID，如果不存在则返回0</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Same lookup pattern as the order class, on table O2175_7, where column 67 holds
                // the GUID and column 68 the id.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_7_67", MapType("P2175_7_67")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2175_7_68") + " FROM " +
                    MapTable("O2175_7") + " WHERE " +
                    MapColumn("P2175_7_67") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                return (int)id;
            }
            /// <summary>
            /// 通过内部ID获取实体GUID
            /// </summary>
            /// <param name="id">实体内部自然ID</param>
            /// <returns>实体GUID，如果不存在则返回<see cref="System.Guid.Empty"/></returns>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_7_68", MapType("P2175_7_68")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2175_7_67") + " FROM " +
                    MapTable("O2175_7") + " WHERE " +
                    MapColumn("P2175_7_68") + "=?";
                // No row gives Guid.Empty; a found value is unboxed as Guid.
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                return (Guid)guid;
            }
            /// <summary>
            /// 读取实体属性
            /// </summary>
            /// <param name="id">自然ID或GUID（为Guid类型即判定参数为GUID）</param>
            /// <returns>属性字段集合</returns>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // Nine columns are read by position. Unlike the order class, no column has nulls
                // replaced, so DBNull.Value passes through.
                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P2175_7_67"));
                sb.Append("," + MapColumn("P2175_7_68"));
                sb.Append("," + MapColumn("P2175_7_69"));
                sb.Append("," + MapColumn("P2175_7_70"));
                sb.Append("," + MapColumn("P2175_7_71"));
                sb.Append("," + MapColumn("P2175_7_72"));
                sb.Append("," + MapColumn("P2175_7_73"));
                sb.Append("," + MapColumn("P2175_7_74"));
                sb.Append("," + MapColumn("P2175_7_75"));
                sb.Append(" FROM " + MapTable("O2175_7"));

                // A boxed Guid is matched on column 67; any other value is bound as the id in
                // column 68.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P2175_7_67") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_7_67", MapType("P2175_7_67")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P2175_7_68") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2175_7_68", MapType("P2175_7_68")).Value = id;
                }

                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                // No match closes the reader and returns null.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int n = 0;
                item["P2175_7_67"] = DataReader[n++];
                item["P2175_7_68"] = DataReader[n++];
                item["P2175_7_69"] = DataReader[n++];
                item["P2175_7_70"] = DataReader[n++];
                item["P2175_7_71"] = DataReader[n++];
                item["P2175_7_72"] = DataReader[n++];
                item["P2175_7_73"] = DataReader[n++];
                item["P2175_7_74"] = DataReader[n++];
                item["P2175_7_75"] = DataReader[n++];
                DataReader.Close();
                return item;
            }
            /// <summary>
            /// 添加实体
            /// </summary>
            /// <param name="item">属性字段集合</param>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();

                // The detail table keeps its language marker in column 76, stamped as "|" + Lang +
                // "|". Add throws if the caller already supplied that key.
                item.Add("P2175_7_76", "|" + Lang + "|");

                StringBuilder a1 = new StringBuilder(), a2 = new StringBuilder();
                PrepareParameters(a1, a2, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2175_7") + "(" + a1 + ") VALUES(" + a2 + ")";

                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// 修改实体属性
            /// </summary>
            /// <param name="id">实体ID</param>
            /// <param name="changes">要修改的属性</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_7_68", MapType("P2175_7_68")).Value = id;
                // Reads the detail row's marker; the row must exist, or ToString on the null
                // scalar throws.
                Command.CommandText = "SELECT " + MapColumn("P2175_7_76") + " FROM " + MapTable("O2175_7") + " WHERE " + MapColumn("P2175_7_68") + "=?";
                string lans = Command.ExecuteScalar().ToString();
                // Same marker extension as the order Modify: for example, "|en|" becomes "|en|fr|"
                // when Lang is "fr".
                if (!lans.Contains("|" + Lang + "|"))
                    changes.Add("P2175_7_76", lans + Lang + "|");

                StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2175_7") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sb, changes);
                // The id is added after the SET parameters because OLE DB matches "?" placeholders
                // by position.
                Command.Parameters.Add("@P2175_7_68", MapType("P2175_7_68")).Value = id;
                sb.Append(" WHERE " + MapColumn("P2175_7_68") + "=?");
                Command.CommandText = sb.ToString();

                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// 删除实体
            /// </summary>
            /// <param name="id">实体ID</param>
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2175_7_68", MapType("P2175_7_68")).Value = id;
                // Deletes by id column 68; a missing id changes nothing.
                StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O2175_7") + " WHERE " + MapColumn("P2175_7_68") + "=?");
                Command.CommandText = sb.ToString();

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 读取实体列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数量</param>
            /// <param name="condition">限定条件</param>
            /// <param name="sort">排序</param>
            /// <returns>实体列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {

                DataTable tb = new DataTable();
                tb.Columns.Add("P2175_7_67", MapCSType("P2175_7_67"));
                tb.Columns.Add("P2175_7_68", MapCSType("P2175_7_68"));
                tb.Columns.Add("P2175_7_69", MapCSType("P2175_7_69"));
                tb.Columns.Add("P2175_7_70", MapCSType("P2175_7_70"));
                tb.Columns.Add("P2175_7_71", MapCSType("P2175_7_71"));
                tb.Columns.Add("P2175_7_72", MapCSType("P2175_7_72"));
                tb.Columns.Add("P2175_7_73", MapCSType("P2175_7_73"));
                tb.Columns.Add("P2175_7_74", MapCSType("P2175_7_74"));
                tb.Columns.Add("P2175_7_75", MapCSType("P2175_7_75"));

                Command.Parameters.Clear();
                StringBuilder cmdCondition = new StringBuilder();
                // The language filter on column 76 is combined with the parenthesised caller
                // condition, as in the order List.
                if (!String.IsNullOrEmpty(condition))
                {
                    cmdCondition.Append(" WHERE P2175_7_76 LIKE '%|" + Lang + "|%' AND ");
                    cmdCondition.Append("(" + condition + ")");
                    ParseCondition(cmdCondition, "");
                }
                else
                    cmdCondition.Append(" WHERE " + MapColumn("P2175_7_76") + " LIKE '%|" + Lang + "|%'");

                // The default order is id column 68, highest first.
                if (!String.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P2175_7_68") + " DESC";
                StringBuilder sb = new StringBuilder("SELECT");
                // Same paging scheme: TOP page*pageSize, then skip (page-1)*pageSize rows while
                // reading.
                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));
                sb.Append(" " + MapColumn("P2175_7_67"));
                sb.Append("," + MapColumn("P2175_7_68"));
                sb.Append("," + MapColumn("P2175_7_69"));
                sb.Append("," + MapColumn("P2175_7_70"));
                sb.Append("," + MapColumn("P2175_7_71"));
                sb.Append("," + MapColumn("P2175_7_72"));
                sb.Append("," + MapColumn("P2175_7_73"));
                sb.Append("," + MapColumn("P2175_7_74"));
                sb.Append("," + MapColumn("P2175_7_75"));
                sb.Append(" FROM " + MapTable("O2175_7"));
                sb.Append(cmdCondition + sort);

                Command.CommandText = sb.ToString();

                int record = 0;
                int readed = 0;
                int startIndex = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // pageSize -1 keeps every row; otherwise rows before startIndex are skipped
                    // and reading stops after pageSize rows.
                    if (pageSize != -1)
                    {
                        if (record < startIndex)
                        {
                            record++;
                            continue;
                        }
                        else
                        {
                            if (readed == pageSize)
                                break;
                        }
                    }

                    // Ordinals follow the nine-column SELECT order above.
                    DataRow row = tb.NewRow();
                    int n = 0;
                    row["P2175_7_67"] = DataReader[n++];
                    row["P2175_7_68"] = DataReader[n++];
                    row["P2175_7_69"] = DataReader[n++];
                    row["P2175_7_70"] = DataReader[n++];
                    row["P2175_7_71"] = DataReader[n++];
                    row["P2175_7_72"] = DataReader[n++];
                    row["P2175_7_73"] = DataReader[n++];
                    row["P2175_7_74"] = DataReader[n++];
                    row["P2175_7_75"] = DataReader[n++];
                    tb.Rows.Add(row);
                    readed++;
                }
                DataReader.Close();
                return tb;
            }

            /// <summary>
            /// 获取符合条件的记录数量
            /// </summary>
            /// <param name="condition">限定条件</param>
            /// <returns>记录数量</returns>
            public int GetRecordCount(string condition)
            {
                // The filter matches the detail List, so the count lines up with its pages.
                Command.Parameters.Clear();

                StringBuilder cmdCondition = new StringBuilder();
                if (!String.IsNullOrEmpty(condition))
                {
                    cmdCondition.Append(" WHERE P2175_7_76 LIKE '%|" + Lang + "|%' AND ");
                    cmdCondition.Append("(" + condition + ")");
                    ParseCondition(cmdCondition, "");
                }
                else
                    cmdCondition.Append(" WHERE " + MapColumn("P2175_7_76") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_7") + cmdCondition;
                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            #region IDalBase 成员
            /// <summary>
            /// Forwards to the inherited members, so Lang set here drives the detail table's
            /// marker.
            /// </summary>
            IManager IDalBase.Manager { get { return Manager; } set { Manager = value; } }
            string IDalBase.Lang { get { return Lang; } set { Lang = value; } }
            bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }
            #endregion
        }
    }
}
