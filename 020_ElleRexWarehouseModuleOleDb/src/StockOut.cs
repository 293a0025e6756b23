/*
 * Reads and writes the header rows of table O2295_4 through OleDb, keyed either by the Guid in
 * P2295_4_45 or by the int in P2295_4_46. The single-row and paged readers return dictionaries or
 * DataTables keyed by data-item names. Writes keep the pipe-wrapped language list in P2295_4_85 up
 * to date, and the listing and counting methods filter on the current Lang. Every method shares
 * the inherited Command and DataReader, clearing parameters first and closing the reader before
 * returning. Deliver chains Modify and Get on a header, reads its rows in O2295_5, and then
 * subtracts their amounts from P2295_6_112 in O2295_6.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ElleRex.WarehouseModule.OleDb
{
    ///
    /// 出库单数据操作类。
    ///
    public partial class StockOut : CalbeRio.OleDbBase, ElleRex.WarehouseModule.Dal.IStockOut, CalbeRio.IDalBase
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
            // Parameters are cleared first because OleDb binds each ? by position, so a parameter
            // left over from an earlier call on the shared Command would shift the bindings.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_4_45", MapType("P2295_4_45")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2295_4_46") + " FROM " + MapTable("O2295_4") + " WHERE " + MapColumn("P2295_4_45") + "=?";
            object result = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, so an unknown Guid yields 0; a found
            // value is unboxed straight to int, so the mapped column has to come back as a 32-bit
            // integer.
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
            Command.Parameters.Add("@P2295_4_46", MapType("P2295_4_46")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2295_4_45") + " FROM " + MapTable("O2295_4") + " WHERE " + MapColumn("P2295_4_46") + "=?";
            object result = Command.ExecuteScalar();
            // No match yields Guid.Empty, the same marker that Get and List put in place of null
            // Guid columns.
            if (result == null) return System.Guid.Empty;
            return (System.Guid)result;
        }

        ///
        /// 获得项目。
        ///
        /// 
        /// 获得对象的方法：可以通过参数值获得，可使用 唯一内容编号 或者使用 CalbeRio 框架的内部编号。
        /// 索引 P2295_4_45 是唯一内容编号，索引 P2295_4_46 是 CalbeRio 框架的内部编号。
        /// 
        /// 
        /// 表示获得项目的值，其中键是数据项名，值是真实的值。
        ///
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // TOP 1 keeps at most one row. The order of this SELECT list is the order the values
            // are read back by position below, so any column added, removed or moved here must
            // change both lists in step.
            System.Text.StringBuilder select = new System.Text.StringBuilder("SELECT TOP 1");
            select.Append(" " + MapColumn("P2295_4_45"));
            select.Append("," + MapColumn("P2295_4_46"));
            select.Append("," + MapColumn("P2295_4_47"));
            select.Append("," + MapColumn("P2295_4_49"));
            select.Append("," + MapColumn("P2295_4_50"));
            select.Append("," + MapColumn("P2295_4_51"));
            select.Append("," + MapColumn("P2295_4_52"));
            select.Append("," + MapColumn("P2295_4_53"));
            select.Append("," + MapColumn("P2295_4_54"));
            select.Append("," + MapColumn("P2295_4_55"));
            select.Append("," + MapColumn("P2295_4_56"));
            select.Append("," + MapColumn("P2295_4_57"));
            select.Append("," + MapColumn("P2295_4_58"));
            select.Append("," + MapColumn("P2295_4_59"));
            select.Append("," + MapColumn("P2295_4_60"));
            select.Append("," + MapColumn("P2295_4_61"));
            select.Append("," + MapColumn("P2295_4_62"));
            select.Append("," + MapColumn("P2295_4_63"));
            select.Append("," + MapColumn("P2295_4_64"));
            select.Append("," + MapColumn("P2295_4_65"));
            select.Append("," + MapColumn("P2295_4_66"));
            select.Append("," + MapColumn("P2295_4_67"));
            select.Append("," + MapColumn("P2295_4_68"));
            select.Append("," + MapColumn("P2295_4_69"));
            select.Append("," + MapColumn("P2295_4_70"));
            select.Append("," + MapColumn("P2295_4_71"));
            select.Append("," + MapColumn("P2295_4_72"));
            select.Append("," + MapColumn("P2295_4_73"));
            select.Append("," + MapColumn("P2295_4_74"));
            select.Append("," + MapColumn("P2295_4_75"));
            select.Append("," + MapColumn("P2295_4_76"));
            select.Append("," + MapColumn("P2295_4_77"));
            select.Append("," + MapColumn("P2295_4_78"));
            select.Append("," + MapColumn("P2295_4_79"));
            select.Append("," + MapColumn("P2295_4_80"));
            select.Append("," + MapColumn("P2295_4_81"));
            select.Append("," + MapColumn("P2295_4_82"));
            select.Append("," + MapColumn("P2295_4_83"));
            select.Append("," + MapColumn("P2295_4_84"));
            select.Append(" FROM " + MapTable("O2295_4"));
            // A Guid argument is matched against P2295_4_45; any other type, such as the int that
            // Deliver passes, is matched against P2295_4_46 and bound with that column's mapped
            // type.
            if (id is System.Guid)
            {
                select.Append(" WHERE " + MapColumn("P2295_4_45") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_4_45", MapType("P2295_4_45")).Value = id;
            }
            else
            {
                select.Append(" WHERE " + MapColumn("P2295_4_46") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_4_46", MapType("P2295_4_46")).Value = id;
            }
            Command.CommandText = select.ToString();
            DataReader = Command.ExecuteReader();
            // A missing row returns null rather than an empty dictionary, and the reader is closed
            // first so the shared Command can run again.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // i walks the reader's ordinals in SELECT order: 39 columns, from 0 for P2295_4_45 to
            // 38 for P2295_4_84.
            int i = 0;
            result["P2295_4_45"] = DataReader[i++];
            result["P2295_4_46"] = DataReader[i++];
            result["P2295_4_47"] = DataReader[i++];
            result["P2295_4_49"] = DataReader[i++];
            result["P2295_4_50"] = DataReader[i++];
            result["P2295_4_51"] = DataReader[i++];
            result["P2295_4_52"] = DataReader[i++];
            result["P2295_4_53"] = DataReader[i++];
            result["P2295_4_54"] = DataReader[i++];
            result["P2295_4_55"] = DataReader[i++];
            result["P2295_4_56"] = DataReader[i++];
            result["P2295_4_57"] = DataReader[i++];
            result["P2295_4_58"] = DataReader[i++];
            result["P2295_4_59"] = DataReader[i++];
            result["P2295_4_60"] = DataReader[i++];
            result["P2295_4_61"] = DataReader[i++];
            result["P2295_4_62"] = DataReader[i++];
            result["P2295_4_63"] = DataReader[i++];
            result["P2295_4_64"] = DataReader[i++];
            result["P2295_4_65"] = DataReader[i++];
            result["P2295_4_66"] = DataReader[i++];
            result["P2295_4_67"] = DataReader[i++];
            result["P2295_4_68"] = DataReader[i++];
            result["P2295_4_69"] = DataReader[i++];
            result["P2295_4_70"] = DataReader[i++];
            result["P2295_4_71"] = DataReader[i++];
            result["P2295_4_72"] = DataReader[i++];
            result["P2295_4_73"] = DataReader[i++];
            result["P2295_4_74"] = DataReader[i++];
            result["P2295_4_75"] = DataReader[i++];
            result["P2295_4_76"] = DataReader[i++];
            result["P2295_4_77"] = DataReader[i++];
            result["P2295_4_78"] = DataReader[i++];
            // Here only P2295_4_79 and P2295_4_82 turn a database null into Guid.Empty; every
            // other column keeps DBNull.Value in the dictionary.
            result["P2295_4_79"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
            result["P2295_4_80"] = DataReader[i++];
            result["P2295_4_81"] = DataReader[i++];
            result["P2295_4_82"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
            result["P2295_4_83"] = DataReader[i++];
            result["P2295_4_84"] = DataReader[i++];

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
            // The language tag is stored wrapped in pipes, so a Lang of "en" gives "|en|" and the
            // later LIKE '%|en|%' filters match whole entries only. The caller's dictionary is
            // changed in place, and Dictionary.Add throws if it already holds P2295_4_85.
            item.Add("P2295_4_85", "|" + Lang + "|");
            System.Text.StringBuilder names = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(names, values, item);
            // Column names and placeholders come from PrepareParameters over item and are spliced
            // into the INSERT, so only the keys present in item decide what is written.
            Command.CommandText = "INSERT INTO " + MapTable("O2295_4") + "(" + names + ") VALUES(" + values + ")";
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
            Command.Parameters.Add("@P2295_4_46", MapType("P2295_4_46")).Value = id;
            // The current language list is read first. If it lacks this Lang the tag is appended,
            // so "|zh|" with Lang "en" becomes "|zh|en|", while a row that already holds "|en|" is
            // left as is. The row must exist, because the scalar result is converted with
            // ToString.
            Command.CommandText = "SELECT " + MapColumn("P2295_4_85") + " FROM " + MapTable("O2295_4") + " WHERE " + MapColumn("P2295_4_46") + "=?";
            string lang = Command.ExecuteScalar().ToString();
            if (!lang.Contains("|" + Lang + "|")) changes.Add("P2295_4_85", lang + Lang + "|");

            System.Text.StringBuilder set = new System.Text.StringBuilder("UPDATE " + MapTable("O2295_4") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters adds the SET parameters first and the id parameter comes after,
            // because the WHERE ? is appended last and OleDb matches placeholders by position.
            PrepareParameters(set, changes);
            Command.Parameters.Add("@P2295_4_46", MapType("P2295_4_46")).Value = id;
            set.Append(" WHERE " + MapColumn("P2295_4_46") + "=?");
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
            Command.Parameters.Add("@P2295_4_46", MapType("P2295_4_46")).Value = id;
            // Deletes by internal id alone; an id with no row affects nothing and raises no error
            // here.
            Command.CommandText = "DELETE FROM " + MapTable("O2295_4") + " WHERE " + MapColumn("P2295_4_46") + "=?";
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
        /// 选择出库单的条件，为空表示选择所有项目，字段名必须使用 C# 名称。
        /// 
        /// 
        /// 选择出库单结果的排序方法，为空则默认按照 内部编号 字段降序排列，字段名必须使用 C# 名称。
        /// 
        /// 
        /// 表示列出的项目的 DataTable 表，其中的列的名称是数据项的名称，值是真实的值。
        ///
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            System.Data.DataTable result = new DataTable();
            // Columns are named by data item and typed with MapCSType, so each row uses the same
            // keys that Get puts in its dictionary.
            result.Columns.Add("P2295_4_45", MapCSType("P2295_4_45"));
            result.Columns.Add("P2295_4_46", MapCSType("P2295_4_46"));
            result.Columns.Add("P2295_4_47", MapCSType("P2295_4_47"));
            result.Columns.Add("P2295_4_49", MapCSType("P2295_4_49"));
            result.Columns.Add("P2295_4_50", MapCSType("P2295_4_50"));
            result.Columns.Add("P2295_4_51", MapCSType("P2295_4_51"));
            result.Columns.Add("P2295_4_52", MapCSType("P2295_4_52"));
            result.Columns.Add("P2295_4_53", MapCSType("P2295_4_53"));
            result.Columns.Add("P2295_4_54", MapCSType("P2295_4_54"));
            result.Columns.Add("P2295_4_55", MapCSType("P2295_4_55"));
            result.Columns.Add("P2295_4_56", MapCSType("P2295_4_56"));
            result.Columns.Add("P2295_4_57", MapCSType("P2295_4_57"));
            result.Columns.Add("P2295_4_58", MapCSType("P2295_4_58"));
            result.Columns.Add("P2295_4_59", MapCSType("P2295_4_59"));
            result.Columns.Add("P2295_4_60", MapCSType("P2295_4_60"));
            result.Columns.Add("P2295_4_61", MapCSType("P2295_4_61"));
            result.Columns.Add("P2295_4_62", MapCSType("P2295_4_62"));
            result.Columns.Add("P2295_4_63", MapCSType("P2295_4_63"));
            result.Columns.Add("P2295_4_64", MapCSType("P2295_4_64"));
            result.Columns.Add("P2295_4_65", MapCSType("P2295_4_65"));
            result.Columns.Add("P2295_4_66", MapCSType("P2295_4_66"));
            result.Columns.Add("P2295_4_67", MapCSType("P2295_4_67"));
            result.Columns.Add("P2295_4_68", MapCSType("P2295_4_68"));
            result.Columns.Add("P2295_4_69", MapCSType("P2295_4_69"));
            result.Columns.Add("P2295_4_70", MapCSType("P2295_4_70"));
            result.Columns.Add("P2295_4_71", MapCSType("P2295_4_71"));
            result.Columns.Add("P2295_4_72", MapCSType("P2295_4_72"));
            result.Columns.Add("P2295_4_73", MapCSType("P2295_4_73"));
            result.Columns.Add("P2295_4_74", MapCSType("P2295_4_74"));
            result.Columns.Add("P2295_4_75", MapCSType("P2295_4_75"));
            result.Columns.Add("P2295_4_76", MapCSType("P2295_4_76"));
            result.Columns.Add("P2295_4_77", MapCSType("P2295_4_77"));
            result.Columns.Add("P2295_4_78", MapCSType("P2295_4_78"));
            result.Columns.Add("P2295_4_79", MapCSType("P2295_4_79"));
            result.Columns.Add("P2295_4_80", MapCSType("P2295_4_80"));
            result.Columns.Add("P2295_4_81", MapCSType("P2295_4_81"));
            result.Columns.Add("P2295_4_82", MapCSType("P2295_4_82"));
            result.Columns.Add("P2295_4_83", MapCSType("P2295_4_83"));
            result.Columns.Add("P2295_4_84", MapCSType("P2295_4_84"));
            Command.Parameters.Clear();

            System.Text.StringBuilder where = new System.Text.StringBuilder();
            // The caller's condition is wrapped in parentheses so that an OR inside it stays under
            // the AND with the language filter, and ParseCondition then runs over the whole
            // builder. An empty condition leaves only the filter on this Lang.
            if (!String.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2295_4_85 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P2295_4_85") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, rows come back with the highest internal id first.
            if (!String.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P2295_4_46") + " DESC";
            System.Text.StringBuilder select = new System.Text.StringBuilder("SELECT");
            // Paging is done on the client: TOP page*pageSize rows are fetched and the earlier
            // pages are skipped in the loop. For page 3 and pageSize 10, TOP 30 is fetched, end is
            // 20, rows 0 to 19 are skipped and rows 20 to 29 are kept. Without a positive page and
            // pageSize, no TOP is added.
            if (page > 0 && pageSize > 0) select.Append(" TOP " + (page * pageSize));
            select.Append(" " + MapColumn("P2295_4_45"));
            select.Append("," + MapColumn("P2295_4_46"));
            select.Append("," + MapColumn("P2295_4_47"));
            select.Append("," + MapColumn("P2295_4_49"));
            select.Append("," + MapColumn("P2295_4_50"));
            select.Append("," + MapColumn("P2295_4_51"));
            select.Append("," + MapColumn("P2295_4_52"));
            select.Append("," + MapColumn("P2295_4_53"));
            select.Append("," + MapColumn("P2295_4_54"));
            select.Append("," + MapColumn("P2295_4_55"));
            select.Append("," + MapColumn("P2295_4_56"));
            select.Append("," + MapColumn("P2295_4_57"));
            select.Append("," + MapColumn("P2295_4_58"));
            select.Append("," + MapColumn("P2295_4_59"));
            select.Append("," + MapColumn("P2295_4_60"));
            select.Append("," + MapColumn("P2295_4_61"));
            select.Append("," + MapColumn("P2295_4_62"));
            select.Append("," + MapColumn("P2295_4_63"));
            select.Append("," + MapColumn("P2295_4_64"));
            select.Append("," + MapColumn("P2295_4_65"));
            select.Append("," + MapColumn("P2295_4_66"));
            select.Append("," + MapColumn("P2295_4_67"));
            select.Append("," + MapColumn("P2295_4_68"));
            select.Append("," + MapColumn("P2295_4_69"));
            select.Append("," + MapColumn("P2295_4_70"));
            select.Append("," + MapColumn("P2295_4_71"));
            select.Append("," + MapColumn("P2295_4_72"));
            select.Append("," + MapColumn("P2295_4_73"));
            select.Append("," + MapColumn("P2295_4_74"));
            select.Append("," + MapColumn("P2295_4_75"));
            select.Append("," + MapColumn("P2295_4_76"));
            select.Append("," + MapColumn("P2295_4_77"));
            select.Append("," + MapColumn("P2295_4_78"));
            select.Append("," + MapColumn("P2295_4_79"));
            select.Append("," + MapColumn("P2295_4_80"));
            select.Append("," + MapColumn("P2295_4_81"));
            select.Append("," + MapColumn("P2295_4_82"));
            select.Append("," + MapColumn("P2295_4_83"));
            select.Append("," + MapColumn("P2295_4_84"));
            select.Append(" FROM " + MapTable("O2295_4"));
            select.Append(where + sort);
            Command.CommandText = select.ToString();
            int index = 0, count = 0, end = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // With pageSize -1 every row is kept, whatever page is. With page -1 and pageSize
                // 10, end is -20, so nothing is skipped and the first 10 rows are returned.
                if (pageSize != -1)
                {
                    if (index < end)
                    {
                        index++;
                        continue;
                    }
                    // count is checked before a row is added, so the loop stops once pageSize rows
                    // are in the table.
                    if (count == pageSize) break;
                }
                DataRow row = result.NewRow();
                int i = 0;
                row["P2295_4_45"] = DataReader[i++];
                row["P2295_4_46"] = DataReader[i++];
                row["P2295_4_47"] = DataReader[i++];
                row["P2295_4_49"] = DataReader[i++];
                row["P2295_4_50"] = DataReader[i++];
                row["P2295_4_51"] = DataReader[i++];
                row["P2295_4_52"] = DataReader[i++];
                row["P2295_4_53"] = DataReader[i++];
                row["P2295_4_54"] = DataReader[i++];
                row["P2295_4_55"] = DataReader[i++];
                row["P2295_4_56"] = DataReader[i++];
                row["P2295_4_57"] = DataReader[i++];
                row["P2295_4_58"] = DataReader[i++];
                row["P2295_4_59"] = DataReader[i++];
                // In List, P2295_4_60, _64, _68, _74, _79 and _82 turn DBNull into Guid.Empty;
                // every other column stores DBNull in the row.
                row["P2295_4_60"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_61"] = DataReader[i++];
                row["P2295_4_62"] = DataReader[i++];
                row["P2295_4_63"] = DataReader[i++];
                row["P2295_4_64"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_65"] = DataReader[i++];
                row["P2295_4_66"] = DataReader[i++];
                row["P2295_4_67"] = DataReader[i++];
                row["P2295_4_68"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_69"] = DataReader[i++];
                row["P2295_4_70"] = DataReader[i++];
                row["P2295_4_71"] = DataReader[i++];
                row["P2295_4_72"] = DataReader[i++];
                row["P2295_4_73"] = DataReader[i++];
                row["P2295_4_74"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_75"] = DataReader[i++];
                row["P2295_4_76"] = DataReader[i++];
                row["P2295_4_77"] = DataReader[i++];
                row["P2295_4_78"] = DataReader[i++];
                row["P2295_4_79"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_80"] = DataReader[i++];
                row["P2295_4_81"] = DataReader[i++];
                row["P2295_4_82"] = (DataReader[i] == System.DBNull.Value) ? System.Guid.Empty : DataReader[i]; i++;
                row["P2295_4_83"] = DataReader[i++];
                row["P2295_4_84"] = DataReader[i++];

                result.Rows.Add(row);
                count++;
            }
            // The reader is closed before returning so that the shared Command can run the next
            // query.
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
            // The WHERE clause is built exactly as in List, so for the same condition and Lang the
            // count matches the rows List pages through.
            if (!String.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2295_4_85 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P2295_4_85") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_4") + where;
            // Convert.ToInt32 accepts whichever integer type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        
        /// 
        /// 已审核，通知配送
        /// 
        /// 
        /// 
        public void Deliver(int id, Dictionary<string, object> data)
        {
            // The header is updated with P2295_4_58 set to 2 along with the caller's changes (data
            // is changed in place), then read again by internal id to get its Guid P2295_4_45.
            data["P2295_4_58"] = 2;
            this.Modify(id, data);
            Dictionary<string, object> info = Get(id);

            Dictionary<string, int> branchinv=new Dictionary<string, int>();
            Command.Parameters.Clear();
            // The O2295_5 rows whose P2295_5_88 equals that Guid are read, and P2295_5_94 is
            // collected for each P2295_5_90; if two rows share a P2295_5_90 value, the later one
            // replaces the earlier.
            Command.Parameters.Add("@P2295_5_88", MapType("P2295_5_88")).Value = info["P2295_4_45"];
            Command.CommandText = "SELECT " + MapColumn("P2295_5_90") + "," + MapColumn("P2295_5_94") + " FROM " + MapTable("O2295_5") + " WHERE " + MapColumn("P2295_5_88") + "=?";
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                branchinv[DataReader[0].ToString()] = Convert.ToInt32(DataReader[1]);
            }
            // All rows are gathered and the reader is closed before any UPDATE, since the shared
            // Command cannot run another statement while its reader is open.
            DataReader.Close();
            foreach (KeyValuePair<string, int> kv in branchinv)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_5_90", MapType("P2295_5_90")).Value = kv.Key;
                // For each key, P2295_6_112 in the O2295_6 rows whose P2295_6_101 matches is
                // reduced by the collected amount, so 50 with an amount of 3 becomes 47. The
                // amount is an int written into the SQL text, while the key is bound as a
                // parameter.
                Command.CommandText = "UPDATE " + MapTable("O2295_6") + " SET " + MapColumn("P2295_6_112") + "=" + MapColumn("P2295_6_112") + "-" + kv.Value + " WHERE " + MapColumn("P2295_6_101") + "=?";
                Command.ExecuteNonQuery();
            }
        }
    }
}
