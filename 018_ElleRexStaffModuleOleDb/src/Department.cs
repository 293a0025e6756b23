/*
 * Reads and writes one OleDb table of departments whose rows carry a GUID, an integer inner ID, a
 * pipe-delimited language list and an integer ordering column. It follows the same pattern as the
 * purchase data class: every method shares the base Command and DataReader, clears parameters
 * before binding its own, and passes records as dictionaries keyed by the unmapped column names.
 * Add gives a new row the next ordering value when none is supplied, Move reorders rows by
 * shifting that column, and List sorts by it ascending by default.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using CalbeRio;

namespace ElleRex.StaffModule.OleDb
{

    /// <summary>部门</summary>
    public class Department : OleDbBase, ElleRex.StaffModule.Dal.IDepartment
    {
        #region IDepartment 成员

        /// <summary>
        /// 根据GUID取得内部编号
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because the Command is shared with every other method
            // on this instance.
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1848_4_17", this.MapType("P1848_4_17")).Value = guid;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1848_4_18") + " FROM " +
                this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_17") + "=?";
            object obj = this.Command.ExecuteScalar();
            // No matching row gives a null scalar, reported as inner ID 0.
            if (obj == null) return 0;
            return (int)obj;
        }

        /// <summary>
        /// 根据内部编号取得GUID
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1848_4_17") + " FROM " +
                this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
            object obj = this.Command.ExecuteScalar();
            // No matching row gives Guid.Empty.
            if (obj == null) return Guid.Empty;
            return (Guid)obj;
        }

        /// <summary>
        /// 取得指定部门
        /// </summary>
        /// <param name="id">編号或GUID</param>
        /// <returns>部门</returns>
        public Dictionary<string, object> Get(Object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 with the five columns in the order the reads below expect; the two lists must
            // stay aligned.
            StringBuilder statement = new StringBuilder("SELECT TOP 1");
            statement.Append(" " + this.MapColumn("P1848_4_17"));
            statement.Append("," + this.MapColumn("P1848_4_18"));
            statement.Append("," + this.MapColumn("P1848_4_19"));
            statement.Append("," + this.MapColumn("P1848_4_20"));
            statement.Append("," + this.MapColumn("P1848_4_21"));
            statement.Append(" FROM " + this.MapTable("O1848_4"));
            // A Guid matches on the GUID column; any other value is bound against the inner-ID
            // column.
            if (id is Guid)
            {
                statement.Append(" WHERE " + this.MapColumn("P1848_4_17") + "=?");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1848_4_17", this.MapType("P1848_4_17")).Value = id;
            }
            else
            {
                statement.Append(" WHERE " + this.MapColumn("P1848_4_18") + "=?");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18")).Value = id;
            }
            this.Command.CommandText = statement.ToString();
            this.DataReader = this.Command.ExecuteReader();
            // The reader is closed before returning null so the shared Command can be reused.
            if (!this.DataReader.HasRows)
            {
                this.DataReader.Close();
                return null;
            }
            this.DataReader.Read();
            // Unlike the purchase records, no column here replaces NULL with Guid.Empty; NULLs
            // come back as DBNull.Value.
            int i = 0;
            item["P1848_4_17"] = this.DataReader[i++];
            item["P1848_4_18"] = this.DataReader[i++];
            item["P1848_4_19"] = this.DataReader[i++];
            item["P1848_4_20"] = this.DataReader[i++];
            item["P1848_4_21"] = this.DataReader[i++];
            this.DataReader.Close();
            return item;
        }

        /// <summary>
        /// 添加部门
        /// </summary>
        /// <param name="item">部门</param>
        public void Add(Dictionary<string, object> item)
        {
            this.Command.Parameters.Clear();
            // An ordering value from the caller is kept; otherwise the row goes after the current
            // maximum.
            if (!item.ContainsKey("P1848_4_21"))
            {
                // With the highest current value at 7 this yields 8.
                this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1848_4_21") + ") + 1 FROM " + this.MapTable("O1848_4");
                object sortOrder = this.Command.ExecuteScalar();
                // An empty table makes MAX return NULL, read as DBNull, so the first department
                // gets 1.
                if (sortOrder == DBNull.Value) item.Add("P1848_4_21", 1);
                else item.Add("P1848_4_21", sortOrder);
            }
            // Stamps the current language as "|lang|"; item must not already hold this key because
            // Dictionary.Add throws on duplicates.
            item.Add("P1848_4_22", "|" + this.Lang + "|");
            StringBuilder statement = new StringBuilder();
            StringBuilder value = new StringBuilder();
            this.Command.Parameters.Clear();
            // Parameters are cleared again after the MAX query; PrepareParameters then fills the
            // column and value lists used in the INSERT.
            this.PrepareParameters(statement, value, item);
            this.Command.CommandText = "INSERT INTO " +
                this.MapTable("O1848_4") + "(" +
                statement + ") VALUES(" + value + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 更改部门
        /// </summary>
        /// <param name="id">編號</param>
        /// <param name="changes">部门</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Reads the row's language list first so the update can add the current Lang to it.
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1848_4_22") + " FROM " + this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
            // The row must exist, since a null scalar would make ToString throw.
            string languages = this.Command.ExecuteScalar().ToString();
            // "|en|" with Lang "fr" becomes "|en|fr|"; a language already listed is left alone.
            if (!languages.Contains("|" + this.Lang + "|")) changes.Add("P1848_4_22", languages + this.Lang + "|");
            StringBuilder statement = new StringBuilder("UPDATE " + this.MapTable("O1848_4") + " SET ");
            this.Command.Parameters.Clear();
            this.PrepareParameters(statement, changes);
            // Added after the SET parameters because OleDb binds "?" by position and the WHERE
            // placeholder comes last.
            this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18")).Value = id;
            statement.Append(" WHERE " + this.MapColumn("P1848_4_18") + "=?");
            this.Command.CommandText = statement.ToString();
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 刪除部门
        /// </summary>
        /// <param name="id">編號</param>
        public void Delete(int id)
        {
            // Deletes by inner ID; no other row's ordering value is shifted to close the gap.
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18")).Value = id;
            this.Command.CommandText = "DELETE FROM " + this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移動順序
        /// </summary>
        /// <param name="from">指定順序</param>
        /// <param name="to">移動到指定順序</param>
        public void Move(int from, int to)
        {
            // from and to are inner IDs, not ordering values; the ordering values are looked up
            // below.
            if (from == to) return;
            int greater;
            int less;
            this.Command.Parameters.Clear();
            // One parameter is added once and its value swapped before each statement that uses
            // it.
            this.Command.Parameters.Add("@P1848_4_18", this.MapType("P1848_4_18"));
            this.Command.CommandText = "SELECT " + this.MapColumn("P1848_4_21") + " FROM " + this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
            this.Command.Parameters["@P1848_4_18"].Value = to;
            // greater holds the ordering value of the target row, whose position the moved row
            // takes.
            greater = Convert.ToInt32(this.Command.ExecuteScalar());
            this.Command.CommandText = "SELECT " + this.MapColumn("P1848_4_21") + " FROM " + this.MapTable("O1848_4") + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
            this.Command.Parameters["@P1848_4_18"].Value = from;
            // less holds the ordering value of the row being moved.
            less = Convert.ToInt32(this.Command.ExecuteScalar());
            // Moving down: rows after the moved one, up to and including the target, each move up
            // by one. Example: from at 2, to at 5 makes rows 3, 4, 5 become 2, 3, 4, then the
            // moved row takes 5.
            if (less <= greater)
            {
                // The range excludes less, so the moved row itself is not shifted; shifting first
                // and assigning after keeps it from being caught in the shift.
                this.Command.CommandText = "UPDATE " + this.MapTable("O1848_4") + " SET " +
                this.MapColumn("P1848_4_21") + "=" + this.MapColumn("P1848_4_21") +
                    "-1 WHERE " + this.MapColumn("P1848_4_21") + "<=" + greater + " AND " +
                    this.MapColumn("P1848_4_21") + " > " + less;
                this.Command.ExecuteNonQuery();
                this.Command.CommandText = "UPDATE " + this.MapTable("O1848_4") + " SET " +
                    this.MapColumn("P1848_4_21") + "=" + greater + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
                this.Command.Parameters["@P1848_4_18"].Value = from;
                this.Command.ExecuteNonQuery();
            }
            else
            {
                // Moving up: rows from the target up to just before the moved one each move down
                // by one. Example: from at 5, to at 2 makes rows 2, 3, 4 become 3, 4, 5, then the
                // moved row takes 2.
                this.Command.CommandText = "UPDATE " + this.MapTable("O1848_4") + " SET " +
                this.MapColumn("P1848_4_21") + "=" + this.MapColumn("P1848_4_21") +
                    "+1 WHERE " + this.MapColumn("P1848_4_21") + ">=" + greater + " AND " +
                    this.MapColumn("P1848_4_21") + " < " + less;
                this.Command.ExecuteNonQuery();
                // The moved row is set last, once the value it takes has been freed by the shift.
                this.Command.CommandText = "UPDATE " + this.MapTable("O1848_4") + " SET " +
                    this.MapColumn("P1848_4_21") + "=" + greater + " WHERE " + this.MapColumn("P1848_4_18") + "=?";
                this.Command.Parameters["@P1848_4_18"].Value = from;
                this.Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 取得分页部门的数据信息
        /// </summary>
        /// <param name="page">页码</param>
        /// <param name="pageSize">页记录数</param>
        /// <param name="condition">條件</param>
        /// <param name="sort">排序</param>
        /// <returns>部门的数据信息</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Same paging and language filter as the purchase List, but with the five department
            // columns.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1848_4_17", this.MapCSType("P1848_4_17"));
            dataTable.Columns.Add("P1848_4_18", this.MapCSType("P1848_4_18"));
            dataTable.Columns.Add("P1848_4_19", this.MapCSType("P1848_4_19"));
            dataTable.Columns.Add("P1848_4_20", this.MapCSType("P1848_4_20"));
            dataTable.Columns.Add("P1848_4_21", this.MapCSType("P1848_4_21"));
            this.Command.Parameters.Clear();
            StringBuilder filter = new StringBuilder();
            // The language clause always applies; the caller's condition is ANDed in parentheses
            // so it cannot widen past the current language.
            if (!string.IsNullOrEmpty(condition))
            {
                filter.Append(" WHERE P1848_4_22 LIKE '%|" + this.Lang + "|%' AND ");
                filter.Append("(" + condition + ")");
                this.ParseCondition(filter, "");
            }
            else filter.Append(" WHERE " + this.MapColumn("P1848_4_22") + " LIKE '%|" + this.Lang + "|%'");
            // Without a sort, departments come back in ascending ordering value, the order Move
            // maintains.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "");
            else sort = " ORDER BY " + this.MapColumn("P1848_4_21") + " ASC";
            StringBuilder statement = new StringBuilder("SELECT");
            // TOP covers every row up to the end of the page; earlier rows are skipped in the
            // loop. Page 2 of size 5 gives TOP 10.
            if (page > 0 && pageSize > 0) statement.Append(" TOP " + (page * pageSize));
            statement.Append(" " + this.MapColumn("P1848_4_17"));
            statement.Append("," + this.MapColumn("P1848_4_18"));
            statement.Append("," + this.MapColumn("P1848_4_19"));
            statement.Append("," + this.MapColumn("P1848_4_20"));
            statement.Append("," + this.MapColumn("P1848_4_21"));
            statement.Append(" FROM " + this.MapTable("O1848_4"));
            statement.Append(filter + sort);
            this.Command.CommandText = statement.ToString();
            int skip = 0;
            int take = 0;
            // offset is the number of rows to skip: page 2 of size 5 skips 5 and keeps rows 6 to
            // 10.
            int offset = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                // pageSize -1 turns paging off and every row read is kept.
                if (pageSize != -1)
                {
                    if (skip < offset)
                    {
                        skip++;
                        continue;
                    }
                    if (take == pageSize) break;
                }
                DataRow dataRow = dataTable.NewRow();
                int i = 0;
                dataRow["P1848_4_17"] = this.DataReader[i++];
                dataRow["P1848_4_18"] = this.DataReader[i++];
                dataRow["P1848_4_19"] = this.DataReader[i++];
                dataRow["P1848_4_20"] = this.DataReader[i++];
                dataRow["P1848_4_21"] = this.DataReader[i++];
                dataTable.Rows.Add(dataRow);
                take++;
            }
            this.DataReader.Close();
            return dataTable;
        }

        /// <summary>
        /// 取得部门的记录数
        /// </summary>
        /// <param name="condition">條件</param>
        /// <returns>部门的记录数</returns>
        public int GetRecordCount(string condition)
        {
            // Uses the same language filter and condition handling as List so counts agree with
            // the pages it returns.
            this.Command.Parameters.Clear();
            StringBuilder filter = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                filter.Append(" WHERE P1848_4_22 LIKE '%|" + this.Lang + "|%' AND ");
                filter.Append("(" + condition + ")");
                this.ParseCondition(filter, "");
            }
            else filter.Append(" WHERE " + this.MapColumn("P1848_4_22") + " LIKE '%|" + this.Lang + "|%'");
            // Convert.ToInt32 handles whatever numeric type the provider returns for COUNT(*).
            this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1848_4") + filter;
            return Convert.ToInt32(this.Command.ExecuteScalar());
        }

        #endregion
    }
}
