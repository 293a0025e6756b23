/*
 * Performs for table O2295_7 the same operations that the Operator class performs for O2295_8,
 * using the inherited Command and DataReader and the names resolved by MapTable, MapColumn and
 * MapType. A row is addressed either by the GUID column P2295_7_115 or by P2295_7_116. Each row
 * carries a '|'-delimited language list in P2295_7_119, which Add seeds, Modify extends, and List
 * and GetRecordCount filter on. Unlike Operator.List, List here reads this one table, with no
 * joins and no alias.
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
    /// Role role provider for OLE DB.
    /// </summary>
    public class Role : OleDbBase, IRole
    {

        #region IRoleProvider Members

        /// <summary>
        /// 根据GUID获取11位数字ID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The parameters of whatever ran last on the shared Command are cleared before this
            // query's '?' is bound.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_7_115", MapType("P2295_7_115")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2295_7_116") + " FROM " + MapTable("O2295_7") + " WHERE " + MapColumn("P2295_7_115") + "=?";
            // A null from ExecuteScalar means no row has this GUID and is reported as 0; a found
            // value is unboxed straight to int.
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
            Command.Parameters.Add("@P2295_7_116", MapType("P2295_7_116")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2295_7_115") + " FROM " + MapTable("O2295_7") + " WHERE " + MapColumn("P2295_7_116") + "=?";
            // Guid.Empty stands for "not found", since ExecuteScalar yields null when the id
            // matches nothing.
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
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2295_7_115"));
            sb.Append("," + MapColumn("P2295_7_116"));
            sb.Append("," + MapColumn("P2295_7_117"));
            sb.Append("," + MapColumn("P2295_7_118"));
            sb.Append(" FROM " + MapTable("O2295_7"));
            // A Guid argument selects the row by P2295_7_115; any other type, for example a boxed
            // int, is compared with P2295_7_116.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P2295_7_115") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_7_115", MapType("P2295_7_115")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P2295_7_116") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_7_116", MapType("P2295_7_116")).Value = id;
            }
            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();
            // HasRows is checked before Read, so an unknown id still closes the reader and returns
            // null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();

            // The four reads use ordinals 0 to 3, which line up with the keys only while the
            // SELECT keeps its column order.
            int n = 0;
            item["P2295_7_115"] = DataReader[n++];
            item["P2295_7_116"] = DataReader[n++];
            item["P2295_7_117"] = DataReader[n++];
            item["P2295_7_118"] = DataReader[n++];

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
            // Seeds the language list with the current Lang alone, e.g. "|fr|" for "fr". The item
            // dictionary is modified in place, and a caller-supplied P2295_7_119 key makes
            // Dictionary.Add throw.
            item.Add("P2295_7_119", '|' + Lang + '|');

            StringBuilder columns = new StringBuilder();
            StringBuilder vals = new StringBuilder();

            Command.Parameters.Clear();
            PrepareParameters(columns, vals, item);

            Command.CommandText = "INSERT INTO " + MapTable("O2295_7") + "(" + columns + ") VALUES(" + vals + ")";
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
            Command.Parameters.Add("@P2295_7_116", MapType("P2295_7_116")).Value = id;
            // Fetches the stored language list so that Lang is appended only when it is absent:
            // "|en|" with Lang "de" becomes "|en|de|".
            Command.CommandText = "SELECT " + MapColumn("P2295_7_119") + " FROM " + MapTable("O2295_7") + " WHERE " + MapColumn("P2295_7_116") + "=?";
            string langs = Command.ExecuteScalar().ToString();
            if (!langs.Contains('|' + Lang + '|'))
                changes.Add("P2295_7_119", langs + Lang + '|');

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2295_7") + " SET ");

            // The second Clear removes the id parameter of the SELECT. The SET parameters then
            // come first, and the id is appended last to fill the trailing '?' of the WHERE
            // clause, because OLE DB binds by position.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);

            Command.Parameters.Add("@P2295_7_116", MapType("P2295_7_116")).Value = id;
            sb.Append(" WHERE " + MapColumn("P2295_7_116") + "=?");

            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Delete data item from database.
        /// </summary>
        /// <param name="id">Entity id.</param>
        public void Delete(int id)
        {
            // Deletes by P2295_7_116 only; an id that matches nothing affects zero rows and raises
            // no error.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_7_116", MapType("P2295_7_116")).Value = id;

            Command.CommandText = "DELETE FROM " + MapTable("O2295_7") + " WHERE " + MapColumn("P2295_7_116") + "=?";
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
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P2295_7_115", MapCSType("P2295_7_115"));
            dataTable.Columns.Add("P2295_7_116", MapCSType("P2295_7_116"));
            dataTable.Columns.Add("P2295_7_117", MapCSType("P2295_7_117"));
            dataTable.Columns.Add("P2295_7_118", MapCSType("P2295_7_118"));

            Command.Parameters.Clear();

            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses after the language test, so its
                // own OR operators stay inside it; ParseCondition gets an empty alias because this
                // query has no table alias.
                sb.Append(" WHERE P2295_7_119 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P2295_7_119") + " LIKE '%|" + Lang + "|%'");

            // Default order is descending P2295_7_116.
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P2295_7_116") + " DESC";

            // construct SQL statement (to support paging).
            StringBuilder cmdText = new StringBuilder("SELECT");
            // Requests only as many rows as reach the end of the requested page, e.g. TOP 20 for
            // page 2 of size 10, and the loop then drops the first 10.
            if (page > 0 && pageSize > 0)
                cmdText.Append(" TOP " + (page * pageSize));
            cmdText.Append(" " + MapColumn("P2295_7_115"));
            cmdText.Append("," + MapColumn("P2295_7_116"));
            cmdText.Append("," + MapColumn("P2295_7_117"));
            cmdText.Append("," + MapColumn("P2295_7_118"));
            
            cmdText.Append(" FROM " + MapTable("O2295_7"));
            cmdText.Append(sb + sort);

            Command.CommandText = cmdText.ToString();

            int index = 0, count = 0, start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // With pageSize -1, both skipping and the page limit are bypassed and every
                // matching row is returned. When page is 0 or less, start is not positive and
                // nothing is skipped.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    if (count == pageSize)
                        break;
                }
                DataRow dataRow = dataTable.NewRow();
                int n = 0;
                dataRow["P2295_7_115"] = DataReader[n++];
                dataRow["P2295_7_116"] = DataReader[n++];
                dataRow["P2295_7_117"] = DataReader[n++];
                dataRow["P2295_7_118"] = DataReader[n++];
                dataTable.Rows.Add(dataRow);
                count++;
            }
            // Closing the reader frees the shared Command for the next method call.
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
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P2295_7_119 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P2295_7_119") + " LIKE '%|" + Lang + "|%'");

            // Uses the same language filter as List, so the count agrees with the rows List can
            // return for the same condition.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_7") + sb;

            // Convert.ToInt32 copes with whichever numeric type COUNT(*) is returned as.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion
    }
}
