/*
 * Reads and writes rows of table O2295_8 through the Command and DataReader inherited from
 * OleDbBase. Each method builds its SQL text from MapTable and MapColumn and binds values as
 * positional '?' parameters typed by MapType. Single rows are exchanged as dictionaries keyed by
 * the unmapped property names. Listings come back as a DataTable whose rows also carry two columns
 * of O2295_7 and one of O2295_1, found by join. Each row keeps a '|'-delimited language list in
 * P2295_8_129: Add starts it with the current Lang, Modify appends Lang when it is absent, and
 * List and GetRecordCount only see rows whose list contains Lang.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using CalbeRio;
using ElleRex.WarehouseModule.Dal;

namespace ElleRex.WarehouseModule.OleDb
{

    /// <summary>
    /// Operator operator provider for OLE DB.
    /// </summary>
    public class Operator : OleDbBase, IOperator
    {

        #region IOperatorProvider Members

        /// <summary>
        /// 根据GUID获取11位数字ID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared by every method of the class, so parameters left from an earlier
            // call must be removed before this query's single '?' is bound.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_8_120", MapType("P2295_8_120")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2295_8_121") + " FROM " + MapTable("O2295_8") + " WHERE " + MapColumn("P2295_8_120") + "=?";
            // ExecuteScalar returns null when no row has this GUID, and that case is reported as
            // 0; a found value is unboxed directly to int, so the mapped column must come back as
            // a 32-bit integer.
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return 0;
            return (int)obj;
        }

        /// <summary>
        /// 根据11位数字ID获取GUID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_8_121", MapType("P2295_8_121")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2295_8_120") + " FROM " + MapTable("O2295_8") + " WHERE " + MapColumn("P2295_8_121") + "=?";
            // When the id matches nothing, ExecuteScalar yields null and the method returns
            // Guid.Empty, so callers detect a missing row by comparing the result with Guid.Empty.
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return Guid.Empty;
            return (Guid)obj;
        }

        /// <summary>
        /// Get all entity properties by given id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            // Returns every stored column of one row except the language list P2295_8_129, or null
            // when no row matches.
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2295_8_120"));
            sb.Append("," + MapColumn("P2295_8_121"));
            sb.Append("," + MapColumn("P2295_8_122"));
            sb.Append("," + MapColumn("P2295_8_123"));
            sb.Append("," + MapColumn("P2295_8_124"));
            sb.Append("," + MapColumn("P2295_8_125"));
            sb.Append("," + MapColumn("P2295_8_126"));
            sb.Append("," + MapColumn("P2295_8_127"));
            sb.Append("," + MapColumn("P2295_8_128"));
            sb.Append(" FROM " + MapTable("O2295_8"));
            // The key column follows the runtime type of id: a Guid is matched against
            // P2295_8_120, and any other value, such as a boxed int, against P2295_8_121, with the
            // parameter typed for that column.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P2295_8_120") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_8_120", MapType("P2295_8_120")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P2295_8_121") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_8_121", MapType("P2295_8_121")).Value = id;
            }
            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();
            // HasRows is tested before Read so that an unknown id closes the reader and yields
            // null rather than an empty dictionary; callers must check for null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();

            // Values are read by ordinal, so these assignments must stay in the same order as the
            // columns appended to the SELECT; adding a column means changing both lists.
            int n = 0;
            item["P2295_8_120"] = DataReader[n++];
            item["P2295_8_121"] = DataReader[n++];
            item["P2295_8_122"] = DataReader[n++];
            item["P2295_8_123"] = DataReader[n++];
            item["P2295_8_124"] = DataReader[n++];
            item["P2295_8_125"] = DataReader[n++];
            item["P2295_8_126"] = DataReader[n++];
            item["P2295_8_127"] = DataReader[n++];
            item["P2295_8_128"] = DataReader[n];

            // The reader is closed before returning so the shared Command is free for the next
            // call.
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Insert an entity into database.
        /// </summary>
        /// <param name="item">Entity item.</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The caller's dictionary is changed in place, and Dictionary.Add throws if item
            // already holds P2295_8_129. With Lang "en" the stored value is "|en|", with
            // delimiters on both sides so the LIKE '%|en|%' filters in List and GetRecordCount
            // match it.
            item.Add("P2295_8_129", '|' + Lang + '|');

            StringBuilder columns = new StringBuilder();
            StringBuilder vals = new StringBuilder();

            Command.Parameters.Clear();
            // PrepareParameters is given item together with the two empty builders, which are then
            // spliced into the INSERT; the second Clear leaves only what that call adds.
            PrepareParameters(columns, vals, item);

            Command.CommandText = "INSERT INTO " + MapTable("O2295_8") + "(" + columns + ") VALUES(" + vals + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Update the values of properties that inclued in the specfied dictionary in the database.
        /// </summary>
        /// <param name="id">Entity id.</param>
        /// <param name="changes">Key-value pairs of all proerties need to update.</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_8_121", MapType("P2295_8_121")).Value = id;
            // The stored language list is read first so that Lang is appended only when it is
            // missing: "|en|" with Lang "fr" becomes "|en|fr|", while Lang "en" leaves changes
            // untouched.
            Command.CommandText = "SELECT " + MapColumn("P2295_8_129") + " FROM " + MapTable("O2295_8") + " WHERE " + MapColumn("P2295_8_121") + "=?";
            string langs = Command.ExecuteScalar().ToString();
            if (!langs.Contains('|' + Lang + '|'))
                changes.Add("P2295_8_129", langs + Lang + '|');

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2295_8") + " SET ");

            // This Clear drops the id parameter bound for the SELECT above, so the SET values are
            // bound first.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);

            // The id is added after PrepareParameters because OLE DB binds parameters by position,
            // and the id must fill the last '?', which sits in the WHERE clause.
            Command.Parameters.Add("@P2295_8_121", MapType("P2295_8_121")).Value = id;
            sb.Append(" WHERE " + MapColumn("P2295_8_121") + "=?");

            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Delete data item from database.
        /// </summary>
        /// <param name="id">Entity id.</param>
        public void Delete(int id)
        {
            // Removes the row whose P2295_8_121 equals id; if no row matches, ExecuteNonQuery
            // simply affects zero rows.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_8_121", MapType("P2295_8_121")).Value = id;

            Command.CommandText = "DELETE FROM " + MapTable("O2295_8") + " WHERE " + MapColumn("P2295_8_121") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Get the array of entities in the specified page.
        /// </summary>
        /// <param name="page">The index of query page. first page=1.</param>
        /// <param name="pageSize">The maxum number of records per page.</param>
        /// <param name="condition">The query condition (WHERE clause). Not include the 'Where' word.</param>
        /// <param name="sort">The sort over retrieved records.</param>
        /// <returns>The array of entities.</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Columns are named by property key and typed by MapCSType; P2295_8_130, P2295_8_131
            // and P2295_8_132 are filled from the joined tables, not from O2295_8.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P2295_8_120", MapCSType("P2295_8_120"));
            dataTable.Columns.Add("P2295_8_121", MapCSType("P2295_8_121"));
            dataTable.Columns.Add("P2295_8_122", MapCSType("P2295_8_122"));
            dataTable.Columns.Add("P2295_8_123", MapCSType("P2295_8_123"));
            dataTable.Columns.Add("P2295_8_124", MapCSType("P2295_8_124"));
            dataTable.Columns.Add("P2295_8_125", MapCSType("P2295_8_125"));
            dataTable.Columns.Add("P2295_8_126", MapCSType("P2295_8_126"));
            dataTable.Columns.Add("P2295_8_127", MapCSType("P2295_8_127"));
            dataTable.Columns.Add("P2295_8_130", MapCSType("P2295_8_130"));
            dataTable.Columns.Add("P2295_8_131", MapCSType("P2295_8_131"));
            dataTable.Columns.Add("P2295_8_128", MapCSType("P2295_8_128"));
            dataTable.Columns.Add("P2295_8_132", MapCSType("P2295_8_132")); //操作员姓名


            Command.Parameters.Clear();

            // tSql closes one parenthesis after each join, matching the two that joinString opens
            // before O2295_8, so the FROM clause reads ((O2295_8 AS o INNER JOIN … r …) INNER JOIN
            // … w …).
            string tSql = " INNER JOIN " + MapTable("O2295_7") + " AS r ON r."
                            + MapColumn("P2295_7_115")
                            + "=o." + MapColumn("P2295_8_127") + ") INNER JOIN "
                            + MapTable("O2295_1") + " AS w ON w." + MapColumn("P2295_1_2") + "=o." + MapColumn("P2295_8_128") + ")";
            string joinString = "((";

            StringBuilder whereString = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses after the language test, so an
                // OR inside it cannot widen the result past the current Lang.
                whereString.Append(" WHERE P2295_8_129 LIKE '%|" + Lang + "|%' AND ");
                whereString.Append("(" + condition + ")");
                ParseCondition(whereString, "o");
            }
            else
                whereString.Append(" WHERE o." + MapColumn("P2295_8_129") + " LIKE '%|" + Lang + "|%'");


            // Without a caller sort, rows come in descending o.P2295_8_121 order.
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "o");
            else
                sort = " ORDER BY o." + MapColumn("P2295_8_121") + " DESC";

            // construct SQL statement (to support paging).
            StringBuilder sb = new StringBuilder("SELECT");
            // TOP page*pageSize fetches every row up to the end of the requested page, and the
            // loop below skips the earlier pages. With page 3 and pageSize 10, TOP 30 is
            // requested, start is 20, rows 1–20 are skipped and rows 21–30 are kept. No TOP is
            // added when page or pageSize is not positive.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" o." + MapColumn("P2295_8_120"));
            sb.Append(",o." + MapColumn("P2295_8_121"));
            sb.Append(",o." + MapColumn("P2295_8_122"));
            sb.Append(",o." + MapColumn("P2295_8_123"));
            sb.Append(",o." + MapColumn("P2295_8_124"));
            sb.Append(",o." + MapColumn("P2295_8_125"));
            sb.Append(",o." + MapColumn("P2295_8_126"));
            sb.Append(",o." + MapColumn("P2295_8_127"));
            sb.Append(",r." + MapColumn("P2295_7_118"));    //通路名称
            sb.Append(",r." + MapColumn("P2295_7_117"));    //通路简称
            sb.Append(",o." + MapColumn("P2295_8_128"));    //操作员工号
            sb.Append(",w." + MapColumn("P2295_1_4"));      //员工姓名
            sb.Append(" FROM " + joinString + MapTable("O2295_8") + " AS o");       //操作员
            sb.Append(tSql + whereString + sort);
            Command.CommandText = sb.ToString();

            int index = 0, count = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off, because it also suppresses TOP, so every matching
                // row is copied.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    // Stops once a full page is copied, leaving the rest of the result unread.
                    if (count == pageSize)
                        break;
                }
                DataRow dataRow = dataTable.NewRow();
                // Ordinals follow the SELECT list. The two r columns land in P2295_8_130 and
                // P2295_8_131, o's P2295_8_128 comes next, and w's column fills P2295_8_132.
                int n = 0;
                dataRow["P2295_8_120"] = DataReader[n++];
                dataRow["P2295_8_121"] = DataReader[n++];
                dataRow["P2295_8_122"] = DataReader[n++];
                dataRow["P2295_8_123"] = DataReader[n++];
                dataRow["P2295_8_124"] = DataReader[n++];
                dataRow["P2295_8_125"] = DataReader[n++];
                dataRow["P2295_8_126"] = DataReader[n++];
                dataRow["P2295_8_127"] = DataReader[n++];
                dataRow["P2295_8_130"] = DataReader[n++];
                dataRow["P2295_8_131"] = DataReader[n++];
                dataRow["P2295_8_128"] = DataReader[n++];
                dataRow["P2295_8_132"] = DataReader[n++];
                dataTable.Rows.Add(dataRow);
                count++;
            }
            DataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// Gets the record count by the specified query condition.
        /// </summary>
        /// <param name="condition">The query condition (WHERE clause). Not include the 'Where' word.</param>
        /// <returns>Number of records.</returns>
        public int GetRecordCount(string condition)
        {
            // Counts only rows of O2295_8 whose language list contains Lang, using the same filter
            // as List but with no joins. For that reason, ParseCondition is given an empty alias
            // here.
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P2295_8_129 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P2295_8_129") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_8") + sb;

            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*),
            // where a direct cast would need the exact boxed type.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion
    }
}
