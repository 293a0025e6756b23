/*
 * Stores and edits a tree of link categories in an OLE DB table mapped from O1810_49. Each row has
 * a Guid in P1810_49_354, an inner integer id in P1810_49_355, its parent's Guid in P1810_49_356,
 * and a dotted path of ancestor inner ids rooted at "0" in P1810_49_366. Add, Modify and Move
 * rebuild a record's path by walking parent links upward one query at a time. Modify and Move also
 * rewrite the paths of the record's descendants by prefix replacement, which keeps the subtree
 * tests in Delete, Modify and Move working. P1810_49_367 holds the general order, and P1810_49_359
 * and P1810_49_360 hold the recommend and hold orders, which callers set through the boolean keys
 * P1810_49_363 and P1810_49_364. All methods share one inherited Command and DataReader, so
 * parameters must be added in the order of their "?" placeholders, because OLE DB binds them by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.OleDb
{
    /// <summary>
    /// Command, DataReader, Lang and the MapTable, MapColumn, MapType and MapCSType helpers are
    /// inherited, not declared here, and no method here opens a connection or begins a transaction.
    /// </summary>
    public class LinkCategory : OleDbBase, Dal.ILinkCategory, IDalBase
    {
        /// <summary>
        /// 按全局编号获取内部编号
        /// </summary>
        /// <param name="guid">全局编号</param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because the shared Command may still hold parameters
            // from an earlier statement, and this query has exactly one placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_354", MapType("P1810_49_354")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=?";
            object obj = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, which is returned as 0; a found value
            // is unboxed straight to int.
            return obj == null ? 0 : (int)obj;
        }
        /// <summary>
        /// 按内部编号获取全局编号
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_49_354") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            object obj = Command.ExecuteScalar();
            // No matching row gives Guid.Empty.
            return obj == null ? Guid.Empty : (Guid)obj;
        }
        /// <summary>
        /// 按内部编号读取记录信息
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // TOP 1 keeps at most one row even if several match the filter below.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1810_49_354"));
            sql.Append("," + MapColumn("P1810_49_355"));
            // Columns 357 and 358 are mapped with Lang as a second argument, so the column chosen
            // can depend on the current culture.
            sql.Append("," + MapColumn("P1810_49_357", Lang));
            sql.Append("," + MapColumn("P1810_49_356"));
            sql.Append("," + MapColumn("P1810_49_358", Lang));
            sql.Append("," + MapColumn("P1810_49_359"));
            sql.Append("," + MapColumn("P1810_49_360"));
            sql.Append("," + MapColumn("P1810_49_361"));
            sql.Append(" FROM " + MapTable("O1810_49"));
            // A Guid argument filters on the column mapped from P1810_25_274, and any other value,
            // such as an int, filters on P1810_25_275; each branch binds a single parameter for
            // the one placeholder.
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1810_25_274") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_274", MapType("P1810_25_274")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1810_25_275") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_25_275", MapType("P1810_25_275")).Value = id;
            }
            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            // No row returns null rather than an empty dictionary, and the reader is closed first
            // so the shared Command can run its next statement.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position, so this order must follow the SELECT list above, where
            // 357 comes before 356.
            var index = 0;
            values["P1810_49_354"] = DataReader[index++];
            values["P1810_49_355"] = DataReader[index++];
            values["P1810_49_357"] = DataReader[index++];
            // A root record has a NULL parent, which is returned as Guid.Empty so callers always
            // get a Guid in this slot.
            values["P1810_49_356"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            values["P1810_49_358"] = DataReader[index++];
            values["P1810_49_359"] = DataReader[index++];
            values["P1810_49_360"] = DataReader[index++];
            values["P1810_49_361"] = DataReader[index++];
            DataReader.Close();
            return values;
        }
        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="item">各字段的值</param>
        public void Add(Dictionary<string, object> item)
        {
            // The new order value is one more than the current maximum; MAX over an empty table
            // yields NULL, which arrives as DBNull, so the first record gets 1. Dictionary.Add
            // throws if the caller already put P1810_49_367 in item.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1810_49_367") + ") + 1 FROM " + MapTable("O1810_49");
            object obj = Command.ExecuteScalar();
            if (obj == DBNull.Value)
            {
                item.Add("P1810_49_367", 1);
            }
            else
            {
                item.Add("P1810_49_367", obj);
            }
            // A new record is marked for the current culture only, e.g. Lang "en" gives "|en|",
            // and Modify appends further cultures; this Add also throws if item already holds the
            // key.
            item.Add("P1810_49_362", "|" + Lang + "|");
            // No parent key makes a root with a NULL parent and path "0". An explicit DBNull
            // parent also gives "0". Any other parent gets its path from the parent chain.
            if (item.ContainsKey("P1810_49_356"))
            {
                if (item["P1810_49_356"] == DBNull.Value)
                {
                    item["P1810_49_366"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // The parameter is added once without a value, and each loop pass only
                    // reassigns its Value.
                    Command.Parameters.Add("@P1810_49_354", MapType("P1810_49_354"));
                    string path = "";
                    object parent = item["P1810_49_356"];
                    // Each pass looks up the current parent by Guid, takes its own parent Guid and
                    // inner id, and prepends ".id". Example: parent 7 under root 3 yields ".7",
                    // then ".3.7", and the walk stops on 3's NULL parent, giving "0.3.7". A Guid
                    // with no row ends the walk early with what has been built.
                    while (!Convert.IsDBNull(parent))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_49_356") + "," + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=?";
                        Command.Parameters["@P1810_49_354"].Value = parent;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parent = DataReader[0];
                        object id = DataReader[1];
                        // The reader must be closed before the next ExecuteReader on the shared
                        // Command.
                        DataReader.Close();
                        path = "." + id + path;
                    }
                    // The leading "0" stands for the root level, so each path built here starts
                    // with "0".
                    item["P1810_49_366"] = "0" + path;
                }
            }
            else
            {
                item["P1810_49_356"] = DBNull.Value;
                item["P1810_49_366"] = "0";
            }
            // P1810_49_363 is a flag, not a stored column. True places the record after the
            // highest P1810_49_359 value (MAX+1, or 1 on an empty table), and false sets 0. The
            // key is then removed so it is not inserted.
            if (item.ContainsKey("P1810_49_363"))
            {
                if (Convert.ToBoolean(item["P1810_49_363"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1810_49_359") + ") + 1 FROM " + MapTable("O1810_49");
                    object recommend = Command.ExecuteScalar();
                    if (recommend == DBNull.Value)
                    {
                        item["P1810_49_359"] = 1;
                    }
                    else
                    {
                        item["P1810_49_359"] = recommend;
                    }
                }
                else
                {
                    item["P1810_49_359"] = 0;
                }
                item.Remove("P1810_49_363");
            }
            // P1810_49_364 is handled the same way, feeding P1810_49_360.
            if (item.ContainsKey("P1810_49_364"))
            {
                if (Convert.ToBoolean(item["P1810_49_364"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1810_49_360") + ") + 1 FROM " + MapTable("O1810_49");
                    object hold = Command.ExecuteScalar();
                    if (hold == DBNull.Value)
                    {
                        item["P1810_49_360"] = 1;
                    }
                    else
                    {
                        item["P1810_49_360"] = hold;
                    }
                }
                else
                {
                    item["P1810_49_360"] = 0;
                }
                item.Remove("P1810_49_364");
            }
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Old parameters from the path walk are cleared, so only what PrepareParameters adds
            // for item is bound to the INSERT.
            Command.Parameters.Clear();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_49") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <param name="changes">各字段发生变化的值</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // 父记录的编号改变
            if (changes.ContainsKey("P1810_49_356") && !Convert.IsDBNull(changes["P1810_49_356"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=? AND (" + MapColumn("P1810_49_355") + "=" + id + " OR " + MapColumn("P1810_49_366") + " LIKE '%." + id + "' OR " + MapColumn("P1810_49_366") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1810_49_354", MapType("P1810_49_354")).Value = changes["P1810_49_356"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1810_49_356");
                }
            }
            //构造查询与修改参数
            Command.Parameters.Clear();
            // This id parameter serves both the culture lookup and the old-path lookup below,
            // which both run before the parameters are replaced.
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = id;
            // 修改批量修改标记
            Command.CommandText = "SELECT " + MapColumn("P1810_49_362") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            // The current culture is appended when missing, e.g. "|zh|" with Lang "en" becomes
            // "|zh|en|".
            string cultures = Command.ExecuteScalar().ToString();
            if (!cultures.Contains("|" + Lang + "|"))
            {
                changes.Add("P1810_49_362", cultures + Lang + "|");
            }

            // 父记录改变时更改path字段值
            if (changes.ContainsKey("P1810_49_356"))
            {
                // The old path is read before any update because it is the prefix to replace in
                // the descendants.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_49_366") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
                object path = Command.ExecuteScalar();
                // A DBNull parent makes the record a root with path "0"; otherwise the path is
                // rebuilt by the same upward walk as in Add.
                if (changes["P1810_49_356"] == DBNull.Value)
                {
                    changes["P1810_49_366"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1810_49_354", MapType("P1810_49_354"));
                    string newpath = "";
                    object parent = changes["P1810_49_356"];
                    while (!Convert.IsDBNull(parent))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_49_356") + "," + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=?";
                        Command.Parameters["@P1810_49_354"].Value = parent;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parent = DataReader[0];
                        object newid = DataReader[1];
                        DataReader.Close();
                        newpath = "." + newid + newpath;
                    }
                    changes["P1810_49_366"] = "0" + newpath;
                }
                // 修改列的父编号
                string holdpath = path + "." + id;
                string newholdpath = changes["P1810_49_366"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_366") + "='" + newholdpath + "' + Right(" + MapColumn("P1810_49_366") + ",Len(" + MapColumn("P1810_49_366") + ") - " + holdpath.Length + ") WHERE " + MapColumn("P1810_49_366") + " LIKE '" + holdpath + "%'";
                Command.ExecuteNonQuery();
            }

            // 修改推荐字段的值
            if (changes.ContainsKey("P1810_49_363"))
            {
                // This is the same flag handling as in Add: true takes MAX+1 of P1810_49_359,
                // false sets 0, and the key is removed before the UPDATE is built.
                if (Convert.ToBoolean(changes["P1810_49_363"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1810_49_359") + ") + 1 FROM " + MapTable("O1810_49");
                    object recommend = Command.ExecuteScalar();
                    if (recommend == DBNull.Value)
                    {
                        changes["P1810_49_359"] = 1;
                    }
                    else
                    {
                        changes["P1810_49_359"] = recommend;
                    }
                }
                else
                {
                    changes["P1810_49_359"] = 0;
                }
                changes.Remove("P1810_49_363");
            }
            // 修改保持状态字段的值
            if (changes.ContainsKey("P1810_49_364"))
            {
                // The same handling applies to P1810_49_364, feeding P1810_49_360.
                if (Convert.ToBoolean(changes["P1810_49_364"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1810_49_360") + ") + 1 FROM " + MapTable("O1810_49");
                    object hold = Command.ExecuteScalar();
                    if (hold == DBNull.Value)
                    {
                        changes["P1810_49_360"] = 1;
                    }
                    else
                    {
                        changes["P1810_49_360"] = hold;
                    }
                }
                else
                {
                    changes["P1810_49_360"] = 0;
                }
                changes.Remove("P1810_49_364");
            }

            // 依次修改各个字段的值
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1810_49") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id parameter is added after the SET parameters because the WHERE placeholder
            // comes last in the statement and OLE DB binds by position.
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">内部编号</param>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=? OR " + MapColumn("P1810_49_366") + " LIKE " + "'%." + id + "'" + " OR " + MapColumn("P1810_49_366") + " LIKE " + "'%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 根据编号上下移动
        /// </summary>
        /// <param name="from">要移动的对象编号</param>
        /// <param name="to">目标对象的编号</param>
        public void Move(int from, int to)
        {
            // Moving a record onto itself changes nothing.
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355"));
            //验证要移动的对象不是目标对象的子孙对象
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=? AND (" + MapColumn("P1810_49_366") + " LIKE '%." + from + "' OR " + MapColumn("P1810_49_366") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1810_49_355"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }

            // fp and fi receive the target's parent Guid and order value, since the parameter is
            // still bound to "to". The row is read without a HasRows check, so the target must
            // exist.
            Command.CommandText = "SELECT " + MapColumn("P1810_49_356") + "," + MapColumn("P1810_49_367") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object fp = DataReader[0];
            int fi = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // tp and ti receive the moved record's own inner id and order value.
            Command.CommandText = "SELECT " + MapColumn("P1810_49_355") + "," + MapColumn("P1810_49_367") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters["@P1810_49_355"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object tp = DataReader[0];
            int ti = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // With the parameter still bound to from, this reads the moved record's current path,
            // which is the prefix its descendants share.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_49_366") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            object oldpath = Command.ExecuteScalar();
            // 构造要移动节点的新path值
            string newpath;
            // The moved record takes the target's parent. Its new path is "0" when that parent is
            // NULL; otherwise it is built by the same upward walk as in Add.
            if (fp == DBNull.Value)
            {
                newpath = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_49_354", MapType("P1810_49_354"));
                string str = "";
                object parent = fp;
                while (!Convert.IsDBNull(parent))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1810_49_356") + "," + MapColumn("P1810_49_355") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_354") + "=?";
                    Command.Parameters["@P1810_49_354"].Value = parent;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    parent = DataReader[0];
                    object pid = DataReader[1];
                    DataReader.Close();
                    str = "." + pid + str;
                }
                newpath = "0" + str;
            }
            //修正下级子对象的path值
            string holdpath = oldpath + "." + tp;
            string newholdpath = newpath + "." + tp;
            Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_366") + "='" + newholdpath + "' + Right(" + MapColumn("P1810_49_366") + ",Len(" + MapColumn("P1810_49_366") + ") - " + holdpath.Length + ") WHERE " + MapColumn("P1810_49_366") + " LIKE '" + holdpath + "%'";
            Command.ExecuteNonQuery();
            //将要移动的对象移到目标对象的父对象下
            Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_356") + "=?," + MapColumn("P1810_49_366") + "='" + newpath + "' WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_356", MapType("P1810_49_356")).Value = fp;
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = from;
            Command.ExecuteNonQuery();
            // Order values shift across the whole table, not within one parent. If the moved
            // record sorts after the target, rows from fi up to just below ti move up one, and the
            // moved record takes fi, landing just before the target. Example: fi 3 and ti 6 turn
            // 3,4,5 into 4,5,6, and the moved record becomes 3.
            if (ti > fi)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_367") + "=" + MapColumn("P1810_49_367") + "+1 WHERE " + MapColumn("P1810_49_367") + ">=" + fi + " AND " + MapColumn("P1810_49_367") + " < " + ti;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_367") + "=" + fi + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (ti == fi)
            {
                // With equal values, every row at or above that value, both records included,
                // moves up one, and the moved record gets no separate value.
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_367") + "=" + MapColumn("P1810_49_367") + "+1 WHERE " + MapColumn("P1810_49_367") + ">=" + fi;
                Command.ExecuteNonQuery();
            }
            else
            {
                // If the moved record sorts before the target, rows above ti up to fi move down
                // one, and the moved record takes fi, landing just after the target. Example: ti 2
                // and fi 5 turn 3,4,5 into 2,3,4, and the moved record becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_367") + "=" + MapColumn("P1810_49_367") + "-1 WHERE " + MapColumn("P1810_49_367") + "<=" + fi + " AND " + MapColumn("P1810_49_367") + " > " + ti;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_367") + "=" + fi + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355")).Value = from;
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 推荐字段上下移动
        /// </summary>
        /// <param name="from">要移动的对象编号</param>
        /// <param name="to">目标对象的编号</param>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            //构造修改参数
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355"));
            // fstatus reads the target's recommend value and tstatus the moved record's. Both
            // reads reuse one id parameter, which stays bound to from for the final UPDATEs.
            Command.CommandText = "SELECT " + MapColumn("P1810_49_359") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters["@P1810_49_355"].Value = to;
            int fstatus = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1810_49_359") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters["@P1810_49_355"].Value = from;
            int tstatus = Convert.ToInt32(Command.ExecuteScalar());

            //依次修改各个字段的值
            if (tstatus > fstatus)
            {
                // The shifting is the same as the order logic in Move, applied to P1810_49_359
                // over all rows. Example: fstatus 2 and tstatus 4 turn 2,3 into 3,4, and the moved
                // record becomes 2.
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_359") + "=" + MapColumn("P1810_49_359") + "+1 WHERE " + MapColumn("P1810_49_359") + ">=" + fstatus + " AND " + MapColumn("P1810_49_359") + " < " + tstatus;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_359") + "=" + fstatus + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (tstatus == fstatus)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_359") + "=" + MapColumn("P1810_49_359") + "+1 WHERE " + MapColumn("P1810_49_359") + ">=" + fstatus;
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_359") + "=" + MapColumn("P1810_49_359") + "-1 WHERE " + MapColumn("P1810_49_359") + "<=" + fstatus + " AND " + MapColumn("P1810_49_359") + " > " + tstatus;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_359") + "=" + fstatus + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 保持状态上下移动
        /// </summary>
        /// <param name="from">要移动的对象编号</param>
        /// <param name="to">目标对象的编号</param>
        public void MoveHold(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            //构造修改参数
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_49_355", MapType("P1810_49_355"));
            // This mirrors MoveRecommend on P1810_49_360, with the same meaning of fstatus and
            // tstatus and the same three shift cases.
            Command.CommandText = "SELECT " + MapColumn("P1810_49_360") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters["@P1810_49_355"].Value = to;
            int fstatus = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1810_49_360") + " FROM " + MapTable("O1810_49") + " WHERE " + MapColumn("P1810_49_355") + "=?";
            Command.Parameters["@P1810_49_355"].Value = from;
            int tstatus = Convert.ToInt32(Command.ExecuteScalar());

            //依次修改各个字段的值
            if (tstatus > fstatus)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_360") + "=" + MapColumn("P1810_49_360") + "+1 WHERE " + MapColumn("P1810_49_360") + ">=" + fstatus + " AND " + MapColumn("P1810_49_360") + " < " + tstatus;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_360") + "=" + fstatus + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (tstatus == fstatus)
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_360") + "=" + MapColumn("P1810_49_360") + "+1 WHERE " + MapColumn("P1810_49_360") + ">=" + fstatus;
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_360") + "=" + MapColumn("P1810_49_360") + "-1 WHERE " + MapColumn("P1810_49_360") + "<=" + fstatus + " AND " + MapColumn("P1810_49_360") + " > " + tstatus;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1810_49") + " SET " + MapColumn("P1810_49_360") + "=" + fstatus + " WHERE " + MapColumn("P1810_49_355") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 获取用户自定义的数据列表
        /// </summary>
        /// <param name="page">页号</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">过滤条件</param>
        /// <param name="sort">排序方式</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Each column of the returned table is typed by MapCSType for the field it is filled
            // from.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1810_49_354", MapCSType("P1810_49_354"));
            dataTable.Columns.Add("P1810_49_355", MapCSType("P1810_49_355"));
            dataTable.Columns.Add("P1810_49_356", MapCSType("P1810_49_356"));
            dataTable.Columns.Add("P1810_49_357", MapCSType("P1810_49_357"));
            dataTable.Columns.Add("P1810_49_358", MapCSType("P1810_49_358"));
            dataTable.Columns.Add("P1810_49_359", MapCSType("P1810_49_359"));
            dataTable.Columns.Add("P1810_49_360", MapCSType("P1810_49_360"));
            dataTable.Columns.Add("P1810_49_361", MapCSType("P1810_49_361"));

            //构造查询参数
            Command.Parameters.Clear();
            //构造过滤条件
            StringBuilder where = new StringBuilder();
            // The caller's condition is wrapped in parentheses and ANDed with the culture filter,
            // so an OR inside it cannot widen the result beyond the current culture.
            if (!string.IsNullOrEmpty(condition))
            {
                // 将布尔字段转换为数字比较
                Match m = null;
                where.Append(" WHERE P1810_49_362 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // This finds the first test of the P1810_49_363 flag written as a whole token,
                // such as "(P1810_49_363 = true)", and swaps it for a comparison on P1810_49_359,
                // since the flag is not stored. The matched value picks ">0" or "=0", and only the
                // first occurrence is rewritten.
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1810_49_363\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "0")
                    {
                        where.Insert(m.Index, "P1810_49_359>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1810_49_359=0");
                    }
                }
                // The same rewrite maps the P1810_49_364 flag onto P1810_49_360.
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1810_49_364\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "0")
                    {
                        where.Insert(m.Index, "P1810_49_360>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1810_49_360=0");
                    }
                }
                // ParseCondition runs over the whole clause, including the culture filter written
                // above with the raw code P1810_49_362.
                ParseCondition(where, "");// 字段名转换为已有字段名
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1810_49_362") + " LIKE '%|" + Lang + "|%'");
            }

            // Without a sort, the list follows P1810_49_367 ascending, the order that Add and Move
            // maintain.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1810_49_367") + " ASC";
            }
            // 构造查询参数
            StringBuilder sql = new StringBuilder("SELECT");
            // TOP fetches rows only up to the end of the requested page, and earlier pages are
            // skipped in the reader loop. Example: page 3 and pageSize 10 fetch TOP 30, skip t =
            // 20 rows and keep rows 21 to 30.
            if (page > 0 && pageSize > 0)
            {
                sql.Append(" TOP " + page * pageSize);
            }
            sql.Append(" " + MapColumn("P1810_49_354"));
            sql.Append("," + MapColumn("P1810_49_355"));
            sql.Append("," + MapColumn("P1810_49_356"));
            sql.Append("," + MapColumn("P1810_49_357", Lang));
            sql.Append("," + MapColumn("P1810_49_358", Lang));
            sql.Append("," + MapColumn("P1810_49_359"));
            sql.Append("," + MapColumn("P1810_49_360"));
            sql.Append("," + MapColumn("P1810_49_361"));
            sql.Append(" FROM " + MapTable("O1810_49"));
            sql.Append(where + sort);

            Command.CommandText = sql.ToString();
            int i = 0, j = 0, t = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 returns every row: no TOP is added and nothing is skipped or
                // cut off.
                if (pageSize != -1)
                {
                    if (i < t)
                    {
                        i++;
                        continue;
                    }
                    if (j == pageSize)
                    {
                        break;
                    }
                }
                DataRow values = dataTable.NewRow();
                var index = 0;
                values["P1810_49_354"] = DataReader[index++];
                values["P1810_49_355"] = DataReader[index++];
                // The read order follows this SELECT list, where 356 comes third, unlike in Get; a
                // NULL parent is stored as Guid.Empty.
                values["P1810_49_356"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
                index++;
                values["P1810_49_357"] = DataReader[index++];
                values["P1810_49_358"] = DataReader[index++];
                values["P1810_49_359"] = DataReader[index++];
                values["P1810_49_360"] = DataReader[index++];
                values["P1810_49_361"] = DataReader[index++];
                dataTable.Rows.Add(values);
                j++;
            }
            DataReader.Close();
            return dataTable;
        }
        /// <summary>
        /// 获取总记录数
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
            // The filter is built the same way as in List, with the same culture restriction and
            // flag rewrites, so the count covers the same rows List pages through.
            Command.Parameters.Clear();
            //构造过滤条件
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                where.Append(" WHERE P1810_49_362 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // 将布尔字段转换为数字比较
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1810_49_363\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "0")
                    {
                        where.Insert(m.Index, "P1810_49_359>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1810_49_359=0");
                    }
                }
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1810_49_364\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "0")
                    {
                        where.Insert(m.Index, "P1810_49_360>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1810_49_360=0");
                    }
                }
                ParseCondition(where, "");// 字段名转换为已有字段名
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1810_49_362") + " LIKE '%|" + Lang + "|%'");
            }

            // A count needs neither ORDER BY nor TOP.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_49") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
