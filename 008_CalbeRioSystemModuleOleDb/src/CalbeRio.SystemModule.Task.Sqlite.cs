/*
 * Reads and writes rows of the table mapped from O1810_50 using the Command and DataReader
 * inherited from OleDbBase. It assembles SQL text from mapped names and passes values through
 * positional ? placeholders. A row can be found by a Guid in P1810_50_421 or by an inner ID in
 * P1810_50_422, and two methods convert one into the other. Each query method clears
 * Command.Parameters before adding its own, so calls on one instance must not interleave. Get and
 * List copy reader columns by index, so their select lists and copy order have to match.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.OleDb
{
	public class Task : OleDbBase, Dal.ITask, CalbeRio.IDalBase
	{
        #region ITask members
        /// <summary>
        /// ExecuteScalar gives null when no row matches, and the cast to int then throws; the cast
        /// also throws if the value arrives as a type other than int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // 清除参数
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_50_421", MapType("P1810_50_421")).Value = guid;

            // 设置查询指令
            Command.CommandText = "SELECT " + MapColumn("P1810_50_422") + " FROM " + MapTable("O1810_50") + " WHERE " + MapColumn("P1810_50_421") + "=?";

            // 执行查询
            return (int)Command.ExecuteScalar();
        }

        /// <summary>
        /// The id parameter is typed object, so any value the P1810_50_422 parameter accepts can be
        /// passed; if no row matches, the Guid cast throws.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            // 清除参数
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_50_422", MapType("P1810_50_422")).Value = id;

            // 设置查询指令
            Command.CommandText = "SELECT " + MapColumn("P1810_50_421") + " FROM " + MapTable("O1810_50") + " WHERE " + MapColumn("P1810_50_422") + "=?";

            // 执行查询
            return (Guid)Command.ExecuteScalar();
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 returns at most one row even if the key column has duplicates.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("SELECT TOP 1");

            sb.Append(" " + MapColumn("P1810_50_421"));
            sb.Append("," + MapColumn("P1810_50_422"));
            sb.Append("," + MapColumn("P1810_50_423"));
            sb.Append("," + MapColumn("P1810_50_424"));
            sb.Append("," + MapColumn("P1810_50_425"));
            sb.Append("," + MapColumn("P1810_50_426"));
            sb.Append("," + MapColumn("P1810_50_427"));
            // P1810_50_440 sits between 427 and 428 here, and the copy into item and the List
            // schema use the same position.
            sb.Append("," + MapColumn("P1810_50_440"));
            sb.Append("," + MapColumn("P1810_50_428"));
            sb.Append("," + MapColumn("P1810_50_429"));

            sb.Append(" FROM " + MapTable("O1810_50"));

            // A Guid is looked up in P1810_50_421; any other value, for example the int 7, is
            // looked up in P1810_50_422.
            if ( id is System.Guid )
            {
                sb.Append(" WHERE " + MapColumn("P1810_50_421") + "=?");

                Command.Parameters.Clear();

                Command.Parameters.Add("@P1810_50_421", MapType("P1810_50_421")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1810_50_422") + "=?");

                Command.Parameters.Clear();

                Command.Parameters.Add("@P1810_50_422", MapType("P1810_50_422")).Value = id;
            }

            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();

            // An empty result returns null rather than an empty dictionary. The reader is closed
            // on either path so the shared DataReader field is free for the next command.
            if (!DataReader.HasRows)
            {
                DataReader.Close();

                return null;
            }
            else
            {
                DataReader.Read();

                // Values are read by index from 0 to 9 in the SELECT order above, so inserting a
                // column means changing both lists at the same spot.
                int idx = 0;
                
                item["P1810_50_421"] = DataReader[ idx++ ];
                item["P1810_50_422"] = DataReader[ idx++ ];
                item["P1810_50_423"] = DataReader[ idx++ ];
                item["P1810_50_424"] = DataReader[ idx++ ];
                item["P1810_50_425"] = DataReader[ idx++ ];
                item["P1810_50_426"] = DataReader[ idx++ ];
                item["P1810_50_427"] = DataReader[ idx++ ];
                item["P1810_50_440"] = DataReader[ idx++ ];
                item["P1810_50_428"] = DataReader[ idx++ ];
                item["P1810_50_429"] = DataReader[ idx++ ];

                DataReader.Close();

                return item;
            }
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();

            // The INSERT's column names and placeholders are produced by PrepareParameters from
            // the keys and values in item.
            PrepareParameters(columns, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1810_50") + "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();

        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("UPDATE " + MapTable("O1810_50") + " SET ");

            Command.Parameters.Clear();

            PrepareParameters(sb, changes);

            // This parameter goes in after those for the SET clause so that it binds to the final
            // ? in WHERE, because ? placeholders are matched by the order parameters are added.
            Command.Parameters.Add("@P1810_50_422", MapType("P1810_50_422")).Value = id;

            Command.CommandText = sb + " WHERE " + MapColumn("P1810_50_422") + "=?";

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Deletes the single row whose inner ID in P1810_50_422 equals id.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_50") + " WHERE " + MapColumn("P1810_50_422") + "=?";

            Command.Parameters.Clear();

            Command.Parameters.Add("@P1810_50_422", MapType("P1810_50_422")).Value = id;

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns one page of rows in a DataTable typed through MapCSType. The page number starts
        /// at 1, and a pageSize of -1 returns all rows.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable schema = new DataTable();

            schema.Columns.Add("P1810_50_421", MapCSType("P1810_50_421"));
            schema.Columns.Add("P1810_50_422", MapCSType("P1810_50_422"));
            schema.Columns.Add("P1810_50_423", MapCSType("P1810_50_423"));
            schema.Columns.Add("P1810_50_424", MapCSType("P1810_50_424"));
            schema.Columns.Add("P1810_50_425", MapCSType("P1810_50_425"));
            schema.Columns.Add("P1810_50_426", MapCSType("P1810_50_426"));
            schema.Columns.Add("P1810_50_427", MapCSType("P1810_50_427"));
            schema.Columns.Add("P1810_50_440", MapCSType("P1810_50_440"));
            schema.Columns.Add("P1810_50_428", MapCSType("P1810_50_428"));
            schema.Columns.Add("P1810_50_429", MapCSType("P1810_50_429"));

            // 清除参数
            Command.Parameters.Clear();

            // 组合查询条件
            System.Text.StringBuilder conds = new System.Text.StringBuilder();

            if (!String.IsNullOrEmpty(condition))
            {
                conds.Append(" WHERE " + condition);

                // The condition text follows WHERE, and the builder is then passed to
                // ParseCondition with an empty second argument, the same handling GetRecordCount
                // uses.
                ParseCondition(conds, "");
            }

            // 组合排序条件
            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // With no sort given, the highest inner IDs come first.
                sort = " ORDER BY " + MapColumn("P1810_50_422") + " DESC";
            }

            // 准备SQL语句
            System.Text.StringBuilder sb = new System.Text.StringBuilder("SELECT");

            // TOP fetches only as many rows as reach the end of the requested page; for example,
            // page 2 with pageSize 25 fetches 50 rows.
            if ((page > 0) && (pageSize > 0))
                sb.Append(" TOP " + (page * pageSize));

            sb.Append(" " + MapColumn("P1810_50_421"));
            sb.Append("," + MapColumn("P1810_50_422"));
            sb.Append("," + MapColumn("P1810_50_423"));
            sb.Append("," + MapColumn("P1810_50_424"));
            sb.Append("," + MapColumn("P1810_50_425"));
            sb.Append("," + MapColumn("P1810_50_426"));
            sb.Append("," + MapColumn("P1810_50_427"));
            sb.Append("," + MapColumn("P1810_50_440"));
            sb.Append("," + MapColumn("P1810_50_428"));
            sb.Append("," + MapColumn("P1810_50_429"));

            sb.Append(" FROM " + MapTable("O1810_50"));
            sb.Append(conds + sort);

            Command.CommandText = sb.ToString();

            // 实际返回数据
            int row = 0;
            int cnt = 0;
            // With page 2 and pageSize 25, firstRow is 25, so rows 0 to 24 are skipped and rows 25
            // to 49 are returned. If page is 0, no TOP is added and firstRow is negative, so the
            // first pageSize rows are returned.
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
                // The index order matches the SELECT list, including P1810_50_440 in the eighth
                // position.
                int idx = 0 ;

                dr["P1810_50_421"] = DataReader[ idx++ ];
                dr["P1810_50_422"] = DataReader[ idx++ ];
                dr["P1810_50_423"] = DataReader[ idx++ ];
                dr["P1810_50_424"] = DataReader[ idx++ ];
                dr["P1810_50_425"] = DataReader[ idx++ ];
                dr["P1810_50_426"] = DataReader[ idx++ ];
                dr["P1810_50_427"] = DataReader[ idx++ ];
                dr["P1810_50_440"] = DataReader[ idx++ ];
                dr["P1810_50_428"] = DataReader[ idx++ ];
                dr["P1810_50_429"] = DataReader[ idx++ ];

                schema.Rows.Add(dr);

                cnt++;
            }

            // 关闭当前记录集
            DataReader.Close();

            return schema;
        }

        /// <summary>
        /// Counts the rows matching condition, or the whole table when condition is null or empty.
        /// Convert.ToInt32 copes with whichever numeric type COUNT(*) comes back as.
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

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_50") + conds;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// These explicit interface members forward to the inherited properties, so callers using
        /// an IDalBase reference share the base class state.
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
