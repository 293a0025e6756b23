/*
 * Reads and writes rows of the table mapped from O1580_10 through the inherited Command, sending
 * each value as a positional ? parameter. Each method clears Command.Parameters before binding its
 * own, so calls can run one after another on the same Command. Result readers go into the
 * inherited DataReader, which each method closes before it returns. A record is found either by
 * its P1580_10_96 Guid or by its P1580_10_97 key, and the two lookup methods convert between them.
 * Get and List copy the same twelve columns in the same order, and List adds paging over an
 * optional condition and sort.
 */
using CalbeRio.UserModule.Dal;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace CalbeRio.UserModule.OleDb
{
    public class Privilege : OleDbBase, IPrivilege
    {
        #region IPrivilege 成员

        /// <summary>
        /// Looks up P1580_10_97 for the row whose P1580_10_96 equals guid. ExecuteScalar gives null
        /// when no row matches, and that becomes 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // The parameter name is only a label. The OleDb provider binds ? markers by position,
            // so this one parameter fills the single marker.
            Command.Parameters.Add("@P1580_10_96", MapType("P1580_10_96")).Value = guid; Command.CommandText = "SELECT " + MapColumn("P1580_10_97") + " FROM " + MapTable("O1580_10") + " WHERE " + MapColumn("P1580_10_96") + "=?";
            var result = Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// The reverse lookup: finds P1580_10_96 by P1580_10_97. No match gives Guid.Empty.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_10_97", MapType("P1580_10_97")).Value = id; Command.CommandText = "SELECT " + MapColumn("P1580_10_96") + " FROM " + MapTable("O1580_10") + " WHERE " + MapColumn("P1580_10_97") + "=?";
            var result = Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// The runtime type of id picks the key column: a Guid matches on P1580_10_96, and anything
        /// else (for example a boxed int 5) matches on P1580_10_97. Returns null when no row
        /// matches. Otherwise returns a dictionary keyed by the unmapped column names.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            // TOP 1 means at most one row comes back, even if the key value occurs more than once.
            StringBuilder sql_column = new StringBuilder("SELECT TOP 1");
            sql_column.Append(" " + MapColumn("P1580_10_96"));
            sql_column.Append("," + MapColumn("P1580_10_97"));
            sql_column.Append("," + MapColumn("P1580_10_98"));
            sql_column.Append("," + MapColumn("P1580_10_99"));
            sql_column.Append("," + MapColumn("P1580_10_100"));
            sql_column.Append("," + MapColumn("P1580_10_101"));
            sql_column.Append("," + MapColumn("P1580_10_102"));
            sql_column.Append("," + MapColumn("P1580_10_103"));
            sql_column.Append("," + MapColumn("P1580_10_104"));
            sql_column.Append("," + MapColumn("P1580_10_105"));
            sql_column.Append("," + MapColumn("P1580_10_106"));
            sql_column.Append("," + MapColumn("P1580_10_107"));
            sql_column.Append(" FROM " + MapTable("O1580_10"));
            if (id is Guid)
            {
                sql_column.Append(" WHERE " + MapColumn("P1580_10_96") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_10_96", MapType("P1580_10_96")).Value = id;
            }
            else
            {
                sql_column.Append(" WHERE " + MapColumn("P1580_10_97") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_10_97", MapType("P1580_10_97")).Value = id;
            }

            Command.CommandText = sql_column.ToString();
            DataReader = Command.ExecuteReader();

            // HasRows is tested before Read. The reader is closed on this early return so the
            // shared DataReader is not left open for the next command.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            // Values are read by ordinal, so this order must match the SELECT list above. Adding
            // or moving a column means changing both places.
            int i = 0;
            item["P1580_10_96"] = DataReader[i++];
            item["P1580_10_97"] = DataReader[i++];
            // Only P1580_10_98 and P1580_10_100 turn database NULL into Guid.Empty. The other
            // columns pass DBNull.Value through unchanged.
            item["P1580_10_98"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1580_10_99"] = DataReader[i++];
            item["P1580_10_100"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1580_10_101"] = DataReader[i++];
            item["P1580_10_102"] = DataReader[i++];
            item["P1580_10_103"] = DataReader[i++];
            item["P1580_10_104"] = DataReader[i++];
            item["P1580_10_105"] = DataReader[i++];
            item["P1580_10_106"] = DataReader[i++];
            item["P1580_10_107"] = DataReader[i++];

            DataReader.Close();
            return item;

        }

        /// <summary>
        /// Builds an INSERT from the dictionary. PrepareParameters gets the two empty builders and
        /// the item, and the builders then become the column list and the VALUES list.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {

            StringBuilder sql_key = new StringBuilder();
            StringBuilder sql_value = new StringBuilder();

            Command.Parameters.Clear();

            PrepareParameters(sql_key, sql_value, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1580_10") + "(" + sql_key + ") VALUES(" + sql_value + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_10_97", MapType("P1580_10_97")).Value = id;

            StringBuilder sql_set = new StringBuilder("UPDATE " + MapTable("O1580_10") + " SET ");

            Command.Parameters.Clear();

            PrepareParameters(sql_set, changes);
            // The id parameter is added after whatever PrepareParameters binds for the SET clause.
            // The ? markers are positional and the WHERE marker comes last, so id must be bound
            // last.
            Command.Parameters.Add("@P1580_10_97", MapType("P1580_10_97")).Value = id;

            Command.CommandText = sql_set + " WHERE " + MapColumn("P1580_10_97") + "=?";

            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {

            Command.CommandText = "DELETE FROM " + MapTable("O1580_10") + " WHERE " + MapColumn("P1580_10_97") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_10_97", MapType("P1580_10_97")).Value = id;

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns one page of rows as a DataTable whose columns carry the unmapped names and the
        /// types from MapCSType. With page 3 and pageSize 10, the query asks for TOP 30, the loop
        /// skips the first 20 rows and copies up to 10. A pageSize of -1 adds no TOP and turns off
        /// both skipping and the limit, so every matching row is returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_10_96", MapCSType("P1580_10_96"));
            dt.Columns.Add("P1580_10_97", MapCSType("P1580_10_97"));
            dt.Columns.Add("P1580_10_98", MapCSType("P1580_10_98"));
            dt.Columns.Add("P1580_10_99", MapCSType("P1580_10_99"));
            dt.Columns.Add("P1580_10_100", MapCSType("P1580_10_100"));
            dt.Columns.Add("P1580_10_101", MapCSType("P1580_10_101"));
            dt.Columns.Add("P1580_10_102", MapCSType("P1580_10_102"));
            dt.Columns.Add("P1580_10_103", MapCSType("P1580_10_103"));
            dt.Columns.Add("P1580_10_104", MapCSType("P1580_10_104"));
            dt.Columns.Add("P1580_10_105", MapCSType("P1580_10_105"));
            dt.Columns.Add("P1580_10_106", MapCSType("P1580_10_106"));
            dt.Columns.Add("P1580_10_107", MapCSType("P1580_10_107"));

            Command.Parameters.Clear();

            StringBuilder sql_condition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sql_condition.Append(" WHERE " + condition);
                ParseCondition(sql_condition, "");
            }

            // With no sort given, rows come newest-key first by P1580_10_97 descending, and paging
            // counts over that order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1580_10_97") + " DESC";

            StringBuilder sql_column = new StringBuilder("SELECT");
            // TOP is added only when both values are positive. For page 0 and pageSize 10 there is
            // no TOP, skip is -10 so nothing is skipped, and at most 10 rows are copied.
            if (page > 0 && pageSize > 0)
                sql_column.Append(" TOP " + (page * pageSize));
            sql_column.Append(" " + MapColumn("P1580_10_96"));
            sql_column.Append("," + MapColumn("P1580_10_97"));
            sql_column.Append("," + MapColumn("P1580_10_98"));
            sql_column.Append("," + MapColumn("P1580_10_99"));
            sql_column.Append("," + MapColumn("P1580_10_100"));
            sql_column.Append("," + MapColumn("P1580_10_101"));
            sql_column.Append("," + MapColumn("P1580_10_102"));
            sql_column.Append("," + MapColumn("P1580_10_103"));
            sql_column.Append("," + MapColumn("P1580_10_104"));
            sql_column.Append("," + MapColumn("P1580_10_105"));
            sql_column.Append("," + MapColumn("P1580_10_106"));
            sql_column.Append("," + MapColumn("P1580_10_107"));
            sql_column.Append(" FROM " + MapTable("O1580_10"));
            sql_column.Append(sql_condition + sort);

            Command.CommandText = sql_column.ToString();

            int top = 0, count = 0;

            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    // Paging is done while reading: the first skip rows are counted and passed
                    // over, and the loop stops once pageSize rows have been copied.
                    if (top < skip) { top++; continue; }
                    if (count == pageSize) break;
                }

                int i = 0;
                DataRow dr = dt.NewRow();
                dr["P1580_10_96"] = DataReader[i++];
                dr["P1580_10_97"] = DataReader[i++];
                // Applies the same NULL-to-Guid.Empty rule as Get, for the same two columns.
                dr["P1580_10_98"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                dr["P1580_10_99"] = DataReader[i++];
                dr["P1580_10_100"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                dr["P1580_10_101"] = DataReader[i++];
                dr["P1580_10_102"] = DataReader[i++];
                dr["P1580_10_103"] = DataReader[i++];
                dr["P1580_10_104"] = DataReader[i++];
                dr["P1580_10_105"] = DataReader[i++];
                dr["P1580_10_106"] = DataReader[i++];
                dr["P1580_10_107"] = DataReader[i++];

                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;

        }

        /// <summary>
        /// Uses the same WHERE handling as List, without sort or TOP, and converts the COUNT(*)
        /// scalar with Convert.ToInt32.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            StringBuilder sql_condition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sql_condition.Append(" WHERE " + condition);
                ParseCondition(sql_condition, "");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_10") + sql_condition;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion
    }
}
