/*
 * Reads and writes rows of the table mapped from O1810_52 through the Command and DataReader
 * inherited from OleDbBase. It builds SQL text from mapped table and column names and binds values
 * to positional ? placeholders. A row is identified either by a Guid held in P1810_52_430 or by an
 * inner ID held in P1810_52_431, and the two lookup methods translate between them. Each query
 * method clears Command.Parameters before adding its own, so two calls on one instance must not
 * interleave. Get and List copy reader columns by position, so their SELECT lists and copy order
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.OleDb
{
	public class Generate : OleDbBase, Dal.IGenerate, CalbeRio.IDalBase
	{
        #region IGenerate members
        /// <summary>
        /// When no row matches, ExecuteScalar yields null and the unboxing cast to int throws; the
        /// cast also throws if the provider returns the value as any type other than int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // 清除参数
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_52_430", MapType("P1810_52_430")).Value = guid;

            // 设置查询指令
            Command.CommandText = "SELECT " + MapColumn("P1810_52_431") + " FROM " + MapTable("O1810_52") + " WHERE " + MapColumn("P1810_52_430") + "=?";

            // 执行查询
            return (int)Command.ExecuteScalar();
        }

        /// <summary>
        /// This reverses GetInnerIDFromGuid. The id is typed object, so any value the P1810_52_431
        /// parameter accepts can be passed, and a missing row makes the Guid cast throw.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            // 清除参数
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_52_431", MapType("P1810_52_431")).Value = id;

            // 设置查询指令
            Command.CommandText = "SELECT " + MapColumn("P1810_52_430") + " FROM " + MapTable("O1810_52") + " WHERE " + MapColumn("P1810_52_431") + "=?";

            // 执行查询
            return (Guid)Command.ExecuteScalar();
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 keeps the result to at most one row even if the matched column holds
            // duplicates.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("SELECT TOP 1");

            sb.Append(" " + MapColumn("P1810_52_430"));
            sb.Append("," + MapColumn("P1810_52_431"));
            sb.Append("," + MapColumn("P1810_52_432"));
            sb.Append("," + MapColumn("P1810_52_433"));
            sb.Append("," + MapColumn("P1810_52_434"));
            sb.Append("," + MapColumn("P1810_52_435"));
            sb.Append("," + MapColumn("P1810_52_436"));
            sb.Append("," + MapColumn("P1810_52_437"));
            sb.Append("," + MapColumn("P1810_52_438"));

            sb.Append(" FROM " + MapTable("O1810_52"));

            // A Guid argument is matched against P1810_52_430; any other value, such as an int 5,
            // is matched against P1810_52_431.
            if ( id is System.Guid )
            {
                sb.Append(" WHERE " + MapColumn("P1810_52_430") + "=?");

                Command.Parameters.Clear();

                Command.Parameters.Add("@P1810_52_430", MapType("P1810_52_430")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1810_52_431") + "=?");

                Command.Parameters.Clear();

                Command.Parameters.Add("@P1810_52_431", MapType("P1810_52_431")).Value = id;
            }

            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();

            // No match returns null rather than an empty dictionary. The reader is closed on both
            // paths so the shared DataReader field is not left open when the next command runs.
            if (!DataReader.HasRows)
            {
                DataReader.Close();

                return null;
            }
            else
            {
                DataReader.Read();

                // Positional reads run from idx 0 for P1810_52_430 to idx 8 for P1810_52_438,
                // following the SELECT order above. A column added to one list must be added at
                // the same place in the other.
                int idx = 0;
                
                item["P1810_52_430"] = DataReader[ idx++ ];
                item["P1810_52_431"] = DataReader[ idx++ ];
                item["P1810_52_432"] = DataReader[ idx++ ];
                item["P1810_52_433"] = DataReader[ idx++ ];
                item["P1810_52_434"] = DataReader[ idx++ ];
                item["P1810_52_435"] = DataReader[ idx++ ];
                item["P1810_52_436"] = DataReader[ idx++ ];
                item["P1810_52_437"] = DataReader[ idx++ ];
                item["P1810_52_438"] = DataReader[ idx++ ];

                DataReader.Close();

                return item;
            }
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();

            // PrepareParameters receives both builders and item, so the column list and value
            // placeholders in the INSERT depend on the contents of item.
            PrepareParameters(columns, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1810_52") + "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Only the columns named in changes are written, on the row whose inner ID in P1810_52_431
        /// equals id.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("UPDATE " + MapTable("O1810_52") + " SET ");

            Command.Parameters.Clear();

            PrepareParameters(sb, changes);

            // This parameter is added after PrepareParameters runs, which makes it the last one
            // and lines it up with the ? that ends the WHERE clause, since ? placeholders bind in
            // the order parameters are added.
            Command.Parameters.Add("@P1810_52_431", MapType("P1810_52_431")).Value = id;

            Command.CommandText = sb + " WHERE " + MapColumn("P1810_52_431") + "=?";

            Command.ExecuteNonQuery();

        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_52") + " WHERE " + MapColumn("P1810_52_431") + "=?";

            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_52_431", MapType("P1810_52_431")).Value = id;

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Removes every row whose inner ID is less than or equal to maxID. With maxID 100 that
        /// covers IDs 1 through 100 and any zero or negative IDs.
        /// </summary>
        public void Clear(int maxID)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_52") + " WHERE " + MapColumn("P1810_52_431") + "<=?";

            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_52_431", MapType("P1810_52_431")).Value = maxID;

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns one page of rows as a DataTable whose column types come from MapCSType. The page
        /// number starts at 1, and a pageSize of -1 returns every row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable schema = new DataTable();

            schema.Columns.Add("P1810_52_430", MapCSType("P1810_52_430"));
            schema.Columns.Add("P1810_52_431", MapCSType("P1810_52_431"));
            schema.Columns.Add("P1810_52_432", MapCSType("P1810_52_432"));
            schema.Columns.Add("P1810_52_433", MapCSType("P1810_52_433"));
            schema.Columns.Add("P1810_52_434", MapCSType("P1810_52_434"));
            schema.Columns.Add("P1810_52_435", MapCSType("P1810_52_435"));
            schema.Columns.Add("P1810_52_436", MapCSType("P1810_52_436"));
            schema.Columns.Add("P1810_52_437", MapCSType("P1810_52_437"));
            schema.Columns.Add("P1810_52_438", MapCSType("P1810_52_438"));

            // 清除参数
            Command.Parameters.Clear();

            // 组合查询条件
            System.Text.StringBuilder conds = new System.Text.StringBuilder();

            if (!String.IsNullOrEmpty(condition))
            {
                conds.Append(" WHERE " + condition);

                // The raw condition is placed after WHERE, and the builder is then handed to
                // ParseCondition with an empty second argument; GetRecordCount treats the
                // condition the same way.
                ParseCondition(conds, "");
            }

            // 组合排序条件
            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // Without a sort argument, rows come back with the highest inner ID first.
                sort = " ORDER BY " + MapColumn("P1810_52_431") + " DESC";
            }

            // 准备SQL语句
            System.Text.StringBuilder sb = new System.Text.StringBuilder("SELECT");

            // TOP asks only for rows up to the end of the requested page, so page 3 with pageSize
            // 10 fetches 30 rows. The earlier pages among them are dropped in the loop below.
            if ((page > 0) && (pageSize > 0))
                sb.Append(" TOP " + (page * pageSize));

            sb.Append(" " + MapColumn("P1810_52_430"));
            sb.Append("," + MapColumn("P1810_52_431"));
            sb.Append("," + MapColumn("P1810_52_432"));
            sb.Append("," + MapColumn("P1810_52_433"));
            sb.Append("," + MapColumn("P1810_52_434"));
            sb.Append("," + MapColumn("P1810_52_435"));
            sb.Append("," + MapColumn("P1810_52_436"));
            sb.Append("," + MapColumn("P1810_52_437"));
            sb.Append("," + MapColumn("P1810_52_438"));

            sb.Append(" FROM " + MapTable("O1810_52"));
            sb.Append(conds + sort);

            Command.CommandText = sb.ToString();

            // 实际返回数据
            int row = 0;
            int cnt = 0;
            // With page 3 and pageSize 10, firstRow is 20, so rows 0 to 19 are read and skipped
            // and rows 20 to 29 are kept. With page 0 and pageSize 10, no TOP is added and
            // firstRow is -10, so nothing is skipped and the first 10 rows are returned.
            int firstRow = ((page - 1) * pageSize);
            DataReader = Command.ExecuteReader();

            // 检测数据是否为空
            while (DataReader.Read())
            {
                // 如果非全部记录,则跳过指定行
                if (pageSize != -1)
                {
                    if (row < firstRow)
                    {
                        row++;
                        continue;
                    }

                    // 如果已到达指定记录数,则退出
                    if (cnt == pageSize)
                        break;
                }

                // 添加数据列
                DataRow dr = schema.NewRow();
                // This uses the same positional copy as Get, so the SELECT list above must keep
                // this column order.
                int idx = 0 ;

                dr["P1810_52_430"] = DataReader[ idx++ ];
                dr["P1810_52_431"] = DataReader[ idx++ ];
                dr["P1810_52_432"] = DataReader[ idx++ ];
                dr["P1810_52_433"] = DataReader[ idx++ ];
                dr["P1810_52_434"] = DataReader[ idx++ ];
                dr["P1810_52_435"] = DataReader[ idx++ ];
                dr["P1810_52_436"] = DataReader[ idx++ ];
                dr["P1810_52_437"] = DataReader[ idx++ ];
                dr["P1810_52_438"] = DataReader[ idx++ ];

                schema.Rows.Add(dr);

                cnt++;
            }

            // 关闭当前记录集
            DataReader.Close();

            return schema;
        }

        /// <summary>
        /// Counts the rows matching condition, or all rows when condition is null or empty.
        /// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            System.Text.StringBuilder conds = new System.Text.StringBuilder();

            if (!String.IsNullOrEmpty(condition))
            {
                conds.Append(" WHERE " + condition);

                ParseCondition(conds, "");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_52") + conds;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// The explicit IDalBase members only forward to the inherited properties, so a value set
        /// through the interface is the same state the base class holds.
        /// </summary>
        IManager CalbeRio.IDalBase.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        string CalbeRio.IDalBase.Lang
        {
            get { return base.Lang; }
            set { base.Lang = value; }
        }

        bool CalbeRio.IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
	}
}
