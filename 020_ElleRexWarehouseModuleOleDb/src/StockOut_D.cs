/*
 * Reads and writes rows of table O2295_5 through OleDb, keyed by the Guid in P2295_5_86 or the int
 * in P2295_5_87, with the same lookup, single-row, insert, update, delete, paged-list and count
 * pattern used for O2295_4. Writes keep the pipe-wrapped language list in P2295_5_96, and List and
 * GetRecordCount filter on the current Lang. Each Detail instance uses its own inherited Command
 * and DataReader, apart from the enclosing StockOut's. Its P2295_5_88, P2295_5_90 and P2295_5_94
 * columns are the ones StockOut.Deliver reads to find a header's rows and their amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ElleRex.WarehouseModule.OleDb
{
    public partial class StockOut
    {
        ///
        /// 出库单（子）数据操作类。
        ///
        public class Detail : CalbeRio.OleDbBase, ElleRex.WarehouseModule.Dal.StockOut.IDetail, CalbeRio.IDalBase
        {

            ///
            /// 从唯一内容编号转换为 CalbeRio 框架使用的内部编号。
            ///
            ///
            /// 内容的唯一内容编号。
            /// 
            /// CalbeRio 框架使用的内部编号，如果不存在返回 0。
            ///
            public int GetInnerIDFromGuid(System.Guid guid)
            {
                // Clearing first keeps this Command's positional ? bindings free of parameters
                // left by an earlier call.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_5_86", MapType("P2295_5_86")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2295_5_87") + " FROM " + MapTable("O2295_5") + " WHERE " + MapColumn("P2295_5_86") + "=?";
                object result = Command.ExecuteScalar();
                // No matching row gives 0; a found value must unbox as int.
                if (result == null) return 0;
                return (int)result;
            }

            ///
            /// 从内部编号转换为唯一内容编号。
            ///
            ///
            /// CalbeRio 框架使用的内部编号。
            /// 
            /// 内容的唯一内容编号。
            ///
            public System.Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_5_87", MapType("P2295_5_87")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2295_5_86") + " FROM " + MapTable("O2295_5") + " WHERE " + MapColumn("P2295_5_87") + "=?";
                object result = Command.ExecuteScalar();
                // No matching row gives Guid.Empty.
                if (result == null) return System.Guid.Empty;
                return (System.Guid)result;
            }

            ///
            /// 获得项目。
            ///
            /// 
            /// 获得对象的方法：可以通过参数值获得，可使用 唯一内容编号 或者使用 CalbeRio 框架的内部编号。
            /// 索引 P2295_5_86 是唯一内容编号，索引 P2295_5_87 是 CalbeRio 框架的内部编号。
            /// 
            /// 
            /// 表示获得项目的值，其中键是数据项名，值是真实的值。
            ///
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                // The ten columns listed here are read back by ordinal, 0 for P2295_5_86 to 9 for
                // P2295_5_95, so the SELECT list and the reads below must stay in the same order.
                System.Text.StringBuilder select = new System.Text.StringBuilder("SELECT TOP 1");
                select.Append(" " + MapColumn("P2295_5_86"));
                select.Append("," + MapColumn("P2295_5_87"));
                select.Append("," + MapColumn("P2295_5_88"));
                select.Append("," + MapColumn("P2295_5_89"));
                select.Append("," + MapColumn("P2295_5_90"));
                select.Append("," + MapColumn("P2295_5_91"));
                select.Append("," + MapColumn("P2295_5_92"));
                select.Append("," + MapColumn("P2295_5_93"));
                select.Append("," + MapColumn("P2295_5_94"));
                select.Append("," + MapColumn("P2295_5_95"));
                select.Append(" FROM " + MapTable("O2295_5"));
                // A Guid is matched against P2295_5_86; any other value is matched against
                // P2295_5_87.
                if (id is System.Guid)
                {
                    select.Append(" WHERE " + MapColumn("P2295_5_86") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2295_5_86", MapType("P2295_5_86")).Value = id;
                }
                else
                {
                    select.Append(" WHERE " + MapColumn("P2295_5_87") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2295_5_87", MapType("P2295_5_87")).Value = id;
                }
                Command.CommandText = select.ToString();
                DataReader = Command.ExecuteReader();
                // An id with no row gives null, after closing the reader so the Command can be
                // reused.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                // No column here is converted from DBNull, so a database null reaches the caller
                // as DBNull.Value.
                result["P2295_5_86"] = DataReader[i++];
                result["P2295_5_87"] = DataReader[i++];
                result["P2295_5_88"] = DataReader[i++];
                result["P2295_5_89"] = DataReader[i++];
                result["P2295_5_90"] = DataReader[i++];
                result["P2295_5_91"] = DataReader[i++];
                result["P2295_5_92"] = DataReader[i++];
                result["P2295_5_93"] = DataReader[i++];
                result["P2295_5_94"] = DataReader[i++];
                result["P2295_5_95"] = DataReader[i++];

                DataReader.Close();
                return result;
            }

            ///
            /// 添加项目。
            ///
            ///
            /// 添加项目的数据，键是数据项名，值是真实的值。
            ///
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // The tag "|" + Lang + "|" is added to the caller's dictionary in place;
                // Dictionary.Add throws if P2295_5_96 is already present.
                item.Add("P2295_5_96", "|" + Lang + "|");
                System.Text.StringBuilder names = new System.Text.StringBuilder();
                System.Text.StringBuilder values = new System.Text.StringBuilder();
                PrepareParameters(names, values, item);
                // The column names and placeholders come from PrepareParameters, so only the keys
                // in item are inserted.
                Command.CommandText = "INSERT INTO " + MapTable("O2295_5") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            ///
            /// 更改项目。
            ///
            ///
            /// 要修改的项目的 CalbeRio 框架内部编号。
            /// 
            /// 
            /// 更改项目的数据，键是数据项名，值是真实的值。
            ///
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_5_87", MapType("P2295_5_87")).Value = id;
                // The stored language list is read first. A Lang it lacks is appended, so "|zh|"
                // becomes "|zh|en|" for Lang "en". The row must exist, because the result is
                // converted with ToString.
                Command.CommandText = "SELECT " + MapColumn("P2295_5_96") + " FROM " + MapTable("O2295_5") + " WHERE " + MapColumn("P2295_5_87") + "=?";
                string lang = Command.ExecuteScalar().ToString();
                if (!lang.Contains("|" + Lang + "|")) changes.Add("P2295_5_96", lang + Lang + "|");

                System.Text.StringBuilder set = new System.Text.StringBuilder("UPDATE " + MapTable("O2295_5") + " SET ");
                Command.Parameters.Clear();
                // The SET parameters are added before the id parameter because the WHERE ? comes
                // last in the text and OleDb binds placeholders by position.
                PrepareParameters(set, changes);
                Command.Parameters.Add("@P2295_5_87", MapType("P2295_5_87")).Value = id;
                set.Append(" WHERE " + MapColumn("P2295_5_87") + "=?");
                Command.CommandText = set.ToString();
                Command.ExecuteNonQuery();
            }

            ///
            /// 删除项目。
            ///
            ///
            /// 要删除的项目的 CalbeRio 框架内部编号。
            /// 
            public void Delete(int id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_5_87", MapType("P2295_5_87")).Value = id;
                // An id with no row affects nothing and raises no error here.
                System.Text.StringBuilder delete = new System.Text.StringBuilder("DELETE FROM " + MapTable("O2295_5") + " WHERE " + MapColumn("P2295_5_87") + "=?");
                Command.CommandText = delete.ToString();
                Command.ExecuteNonQuery();
            }

            ///
            /// 列出满足条件的项目。
            ///
            ///
            /// 要返回的项目列表的页码，-1 表示列出所有项目。
            /// 
            /// 
            /// 每页显示的项目数量，-1 表示显示所有项目。
            /// 
            /// 
            /// 
            /// 表示列出的项目的 DataTable 表，其中的列的名称是数据项的名称，值是真实的值。
            ///
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                System.Data.DataTable result = new DataTable();
                // The DataTable columns use data-item names and MapCSType types, matching the keys
                // that Get returns.
                result.Columns.Add("P2295_5_86", MapCSType("P2295_5_86"));
                result.Columns.Add("P2295_5_87", MapCSType("P2295_5_87"));
                result.Columns.Add("P2295_5_88", MapCSType("P2295_5_88"));
                result.Columns.Add("P2295_5_89", MapCSType("P2295_5_89"));
                result.Columns.Add("P2295_5_90", MapCSType("P2295_5_90"));
                result.Columns.Add("P2295_5_91", MapCSType("P2295_5_91"));
                result.Columns.Add("P2295_5_92", MapCSType("P2295_5_92"));
                result.Columns.Add("P2295_5_93", MapCSType("P2295_5_93"));
                result.Columns.Add("P2295_5_94", MapCSType("P2295_5_94"));
                result.Columns.Add("P2295_5_95", MapCSType("P2295_5_95"));
                Command.Parameters.Clear();

                System.Text.StringBuilder where = new System.Text.StringBuilder();
                // The condition is parenthesised so an OR inside it stays under the AND with the
                // Lang filter; ParseCondition then runs over the whole builder.
                if (!String.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE P2295_5_96 LIKE '%|" + Lang + "|%' AND ");
                    where.Append("(" + condition + ")");
                    ParseCondition(where, "");
                }
                else where.Append(" WHERE " + MapColumn("P2295_5_96") + " LIKE '%|" + Lang + "|%'");
                if (!String.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
                else sort = " ORDER BY " + MapColumn("P2295_5_87") + " DESC";
                System.Text.StringBuilder select = new System.Text.StringBuilder("SELECT");
                // TOP page*pageSize limits the fetch, and earlier pages are skipped in the loop:
                // page 2 with pageSize 5 fetches 10 rows, skips 5 and keeps 5.
                if (page > 0 && pageSize > 0) select.Append(" TOP " + (page * pageSize));
                select.Append(" " + MapColumn("P2295_5_86"));
                select.Append("," + MapColumn("P2295_5_87"));
                select.Append("," + MapColumn("P2295_5_88"));
                select.Append("," + MapColumn("P2295_5_89"));
                select.Append("," + MapColumn("P2295_5_90"));
                select.Append("," + MapColumn("P2295_5_91"));
                select.Append("," + MapColumn("P2295_5_92"));
                select.Append("," + MapColumn("P2295_5_93"));
                select.Append("," + MapColumn("P2295_5_94"));
                select.Append("," + MapColumn("P2295_5_95"));
                select.Append(" FROM " + MapTable("O2295_5"));
                select.Append(where + sort);
                Command.CommandText = select.ToString();
                int index = 0, count = 0, end = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // With pageSize -1 every row is kept; with page -1 and a positive pageSize,
                    // end is negative, so the first pageSize rows are kept.
                    if (pageSize != -1)
                    {
                        if (index < end)
                        {
                            index++;
                            continue;
                        }
                        // The check comes before the row is built, so exactly pageSize rows are
                        // kept once enough are available.
                        if (count == pageSize) break;
                    }
                    DataRow row = result.NewRow();
                    int i = 0;
                    row["P2295_5_86"] = DataReader[i++];
                    row["P2295_5_87"] = DataReader[i++];
                    row["P2295_5_88"] = DataReader[i++];
                    row["P2295_5_89"] = DataReader[i++];
                    row["P2295_5_90"] = DataReader[i++];
                    row["P2295_5_91"] = DataReader[i++];
                    row["P2295_5_92"] = DataReader[i++];
                    row["P2295_5_93"] = DataReader[i++];
                    row["P2295_5_94"] = DataReader[i++];
                    row["P2295_5_95"] = DataReader[i++];

                    result.Rows.Add(row);
                    count++;
                }
                // Closing the reader frees this instance's Command for its next query.
                DataReader.Close();
                return result;
            }

            ///
            /// 获得要列出的满足条件的项目的数量。
            ///
            ///
            /// 选择项目的条件，为空表示选择所有项目，字段名必须使用 C# 名称。
            /// 
            /// 
            /// 表示要列出的满足条件的项目的数量。
            ///
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                System.Text.StringBuilder where = new System.Text.StringBuilder();
                // The filter is built the same way as in List, so the count agrees with the rows
                // List pages through.
                if (!String.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE P2295_5_96 LIKE '%|" + Lang + "|%' AND ");
                    where.Append("(" + condition + ")");
                    ParseCondition(where, "");
                }
                else where.Append(" WHERE " + MapColumn("P2295_5_96") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_5") + where;
                // COUNT(*) is converted with Convert.ToInt32 whatever integer type the provider
                // returns.
                return Convert.ToInt32(Command.ExecuteScalar());
            }
        }
    }
}
