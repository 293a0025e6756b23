/*
 * Reads and writes stock records in one table over OLE DB, with inner IDs and GUIDs as keys, and
 * scopes listings to the current language. Every method shares the inherited Command and
 * DataReader, so each one clears the parameters before binding its own. OLE DB binds "?"
 * placeholders by position, so parameters must be added in the same order as their placeholders
 * appear in the SQL. Rows are exchanged as dictionaries or DataTables whose keys are the logical
 * column names, while MapColumn and MapTable give the physical names used in the SQL text.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;
using System.Collections.Generic;

namespace ElleRex.WarehouseModule.OleDb
{
    /// <summary>
    /// Stateful per instance: a DataReader left open by one call would block the next command on
    /// the same connection, so every reading path closes it before returning.
    /// </summary>
    public class Stock : OleDbBase, CalbeRio.IDalBase, ElleRex.WarehouseModule.Dal.IStock
    {
		/// <summary>
		/// Returns 0 when no row has this GUID, so callers cannot tell "not found" from a real ID
		/// of 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_6_97", MapType("P2295_6_97")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P2295_6_98") + " FROM " + MapTable("O2295_6") + " WHERE " + MapColumn("P2295_6_97") + "=?";
			var result = Command.ExecuteScalar();
			if (result == null) return 0;
			else return (int)result;
		}
		
		/// <summary>
		/// Mirror of GetInnerIDFromGuid: returns Guid.Empty when no row has this inner ID.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2295_6_97") + " FROM " + MapTable("O2295_6") + " WHERE " + MapColumn("P2295_6_98") + "=?";
			var result = Command.ExecuteScalar();
			if (result == null) return Guid.Empty;
			else return (Guid)result;
		}

        /// <summary>
        /// Returns null when no row matches. Otherwise it returns the fifteen selected columns
        /// keyed by logical name; the language tag column P2295_6_114 is not included.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
            cmdText.Append(" " + MapColumn("P2295_6_97"));
			cmdText.Append("," + MapColumn("P2295_6_98"));
			cmdText.Append("," + MapColumn("P2295_6_99"));
			cmdText.Append("," + MapColumn("P2295_6_100"));
			cmdText.Append("," + MapColumn("P2295_6_101"));
			cmdText.Append("," + MapColumn("P2295_6_102"));
			cmdText.Append("," + MapColumn("P2295_6_103"));
			cmdText.Append("," + MapColumn("P2295_6_104"));
			cmdText.Append("," + MapColumn("P2295_6_105"));
			cmdText.Append("," + MapColumn("P2295_6_106"));
			cmdText.Append("," + MapColumn("P2295_6_107"));
			cmdText.Append("," + MapColumn("P2295_6_108"));
			cmdText.Append("," + MapColumn("P2295_6_111"));
			cmdText.Append("," + MapColumn("P2295_6_112"));
			cmdText.Append("," + MapColumn("P2295_6_113"));
			cmdText.Append(" FROM " + MapTable("O2295_6"));
			// The runtime type of id picks the key column: a Guid is matched against P2295_6_97,
			// and any other value (typically an int) is matched against P2295_6_98.
			if (id is Guid)
			{
				cmdText.Append(" WHERE " + MapColumn("P2295_6_97") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_6_97", MapType("P2295_6_97")).Value = id;
			}
			else
			{
				cmdText.Append(" WHERE " + MapColumn("P2295_6_98") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
			}
            Command.CommandText = cmdText.ToString();
            DataReader = Command.ExecuteReader();
            // The reader is closed before the early return so the shared Command can be reused by
            // the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
			// Values are read by ordinal, so this sequence must stay in exactly the same order as
			// the SELECT list built above.
			var i = 0;
			item["P2295_6_97"] = DataReader[i++];
			item["P2295_6_98"] = DataReader[i++];
			item["P2295_6_99"] = DataReader[i++];
			item["P2295_6_100"] = DataReader[i++];
			item["P2295_6_101"] = DataReader[i++];
			item["P2295_6_102"] = DataReader[i++];
			item["P2295_6_103"] = DataReader[i++];
			item["P2295_6_104"] = DataReader[i++];
			item["P2295_6_105"] = DataReader[i++];
			item["P2295_6_106"] = DataReader[i++];
			item["P2295_6_107"] = DataReader[i++];
			item["P2295_6_108"] = DataReader[i++];
			item["P2295_6_111"] = DataReader[i++];
			item["P2295_6_112"] = DataReader[i++];
			item["P2295_6_113"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Acts as an upsert keyed on P2295_6_101. If a row already has that value, the incoming
        /// stock is merged into it; otherwise a new row is inserted. The caller's item must contain
        /// P2295_6_101, P2295_6_111, P2295_6_112 and P2295_6_113, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_6_101", MapType("P2295_6_101")).Value = item["P2295_6_101"];
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2295_6_98") + "," + MapColumn("P2295_6_111") + "," + MapColumn("P2295_6_112") + "," + MapColumn("P2295_6_113") + " FROM " + MapTable("O2295_6") + " WHERE " + MapColumn("P2295_6_101") + "=?";
            DataReader = Command.ExecuteReader();
            if (DataReader.HasRows)
            {
                DataReader.Read();
                var id = (int)DataReader[0];
                // Plain mean of the stored and incoming cost, not weighted by quantity: stored 10
                // and incoming 14 give 12, whatever the two quantities are.
                var P2295_6_111 = (Convert.ToDecimal(DataReader[1]) + Convert.ToDecimal(item["P2295_6_111"])) / 2;       //成本(平均)
                // Quantities are added: stored 5 plus incoming 3 stores 8.
                var P2295_6_112 = Convert.ToInt32(DataReader[2]) + Convert.ToInt32(item["P2295_6_112"]);               //库存数量
                // The merged date keeps the later of the two non-null dates, whichever one is
                // non-null if only one is, and stays DBNull only when both are null.
                var P2295_6_113 = (object)DBNull.Value; //最近一次进货日期
                if (!Convert.IsDBNull(DataReader[3]))
                {
                    if (Convert.IsDBNull(item["P2295_6_113"]))
                    {
                        P2295_6_113 = DataReader[3];
                    }
                    else
                    {
                        if (Convert.ToDateTime(item["P2295_6_113"]) > Convert.ToDateTime(DataReader[3]))
                            P2295_6_113 = item["P2295_6_113"];
                        else
                            P2295_6_113 = DataReader[3];
                    }
                }
                else if (!Convert.IsDBNull(item["P2295_6_113"]))
                {
                    P2295_6_113 = item["P2295_6_113"];
                }
                // The reader must be closed before the same Command runs the UPDATE.
                DataReader.Close();
                //库存商品已存在则更新库存
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2295_6_111", MapType("P2295_6_111")).Value = P2295_6_111;
                Command.Parameters.Add("@P2295_6_112", MapType("P2295_6_112")).Value = P2295_6_112;
                Command.Parameters.Add("@P2295_6_113", MapType("P2295_6_113")).Value = P2295_6_113;
                // The key parameter is added last because its placeholder is the last "?" in the
                // UPDATE text.
                Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
                Command.CommandText = "UPDATE " + MapTable("O2295_6") + " SET " + MapColumn("P2295_6_111") + "=?," + MapColumn("P2295_6_112") + "=?," + MapColumn("P2295_6_113") + "=? WHERE " + MapColumn("P2295_6_98") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                DataReader.Close();
                Command.Parameters.Clear();
                // Stamps the new row with the current language as "|lang|". This mutates the
                // caller's dictionary, and Dictionary.Add throws ArgumentException if the item
                // already holds P2295_6_114.
                item.Add("P2295_6_114", "|" + Lang + "|");
                var columns = new StringBuilder();
                var values = new StringBuilder();
                Command.Parameters.Clear();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2295_6") + "(" + columns + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Before applying the changes, it appends the current language to the row's pipe-delimited
        /// language tag when that tag is missing. For example, "|en|" with Lang "fr" becomes
        /// "|en|fr|", so the row then shows up in List and GetRecordCount for both languages.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2295_6_114") + " FROM " + MapTable("O2295_6") + " WHERE " + MapColumn("P2295_6_98") + "=?";
            // If no row has this ID, ExecuteScalar returns null and ToString throws
            // NullReferenceException before any update runs.
            var oldLang = Command.ExecuteScalar().ToString();
            // Dictionary.Add throws if the caller's changes already contain P2295_6_114.
            if (!oldLang.Contains("|" + Lang + "|")) changes.Add("P2295_6_114", oldLang + Lang + "|");
            StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O2295_6") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(cmdText, changes);
            // The ID is bound after PrepareParameters has added the SET parameters, matching the
            // WHERE placeholder that comes last in the text.
            Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
            cmdText.Append(" WHERE " + MapColumn("P2295_6_98") + "=?");
            Command.CommandText = cmdText.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row by inner ID. Deleting an ID that does not exist affects no rows and
        /// raises no error.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2295_6_98", MapType("P2295_6_98")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2295_6") + " WHERE " + MapColumn("P2295_6_98") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows tagged with the current language. The server trims to the first
        /// page*pageSize rows with TOP, and the loop below skips the earlier pages on the client.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            result.Columns.Add("P2295_6_97", MapCSType("P2295_6_97"));
			result.Columns.Add("P2295_6_98", MapCSType("P2295_6_98"));
			result.Columns.Add("P2295_6_99", MapCSType("P2295_6_99"));
			result.Columns.Add("P2295_6_100", MapCSType("P2295_6_100"));
			result.Columns.Add("P2295_6_101", MapCSType("P2295_6_101"));
			result.Columns.Add("P2295_6_102", MapCSType("P2295_6_102"));
			result.Columns.Add("P2295_6_103", MapCSType("P2295_6_103"));
			result.Columns.Add("P2295_6_104", MapCSType("P2295_6_104"));
			result.Columns.Add("P2295_6_105", MapCSType("P2295_6_105"));
			result.Columns.Add("P2295_6_106", MapCSType("P2295_6_106"));
			result.Columns.Add("P2295_6_107", MapCSType("P2295_6_107"));
			result.Columns.Add("P2295_6_108", MapCSType("P2295_6_108"));
			result.Columns.Add("P2295_6_111", MapCSType("P2295_6_111"));
			result.Columns.Add("P2295_6_112", MapCSType("P2295_6_112"));
			result.Columns.Add("P2295_6_113", MapCSType("P2295_6_113"));
            Command.Parameters.Clear();
            var cmdCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses so that an OR inside it cannot
                // escape the language filter, then ParseCondition rewrites the combined text.
                cmdCondition.Append(" WHERE P2295_6_114 LIKE '%|" + Lang + "|%' AND ");
                cmdCondition.Append("(" + condition + ")");
                ParseCondition(cmdCondition);
            }
            else
            {
                cmdCondition.Append(" WHERE " + MapColumn("P2295_6_114") + " LIKE '%|" + Lang + "|%'");
            }
            // With no sort given, the newest inner IDs come first.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort);
            else sort = " ORDER BY " + MapColumn("P2295_6_98") + " DESC";
            StringBuilder cmdText = new StringBuilder("SELECT");
            // TOP is applied only when both page and pageSize are positive; otherwise every
            // matching row is fetched.
            if (page > 0 && pageSize > 0)
                cmdText.Append(" TOP " + (page * pageSize));
			cmdText.Append(" " + MapColumn("P2295_6_97"));
			cmdText.Append("," + MapColumn("P2295_6_98"));
			cmdText.Append("," + MapColumn("P2295_6_99"));
			cmdText.Append("," + MapColumn("P2295_6_100"));
			cmdText.Append("," + MapColumn("P2295_6_101"));
			cmdText.Append("," + MapColumn("P2295_6_102"));
			cmdText.Append("," + MapColumn("P2295_6_103"));
			cmdText.Append("," + MapColumn("P2295_6_104"));
			cmdText.Append("," + MapColumn("P2295_6_105"));
			cmdText.Append("," + MapColumn("P2295_6_106"));
			cmdText.Append("," + MapColumn("P2295_6_107"));
			cmdText.Append("," + MapColumn("P2295_6_108"));
			cmdText.Append("," + MapColumn("P2295_6_111"));
			cmdText.Append("," + MapColumn("P2295_6_112"));
			cmdText.Append("," + MapColumn("P2295_6_113"));
            cmdText.Append(" FROM " + MapTable("O2295_6"));
            cmdText.Append(cmdCondition + sort);
            Command.CommandText = cmdText.ToString();
            int dropped = 0, copied = 0;
            // Rows to skip before copying. For page 3 and pageSize 20, TOP 60 is fetched, start is
            // 40, and rows 41 to 60 are copied.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off skipping and limiting, so every fetched row is
                // copied. A pageSize of 0 with a positive page yields an empty table, because
                // copied already equals pageSize on the first row.
                if (pageSize != -1)
                {
                    if (dropped < start)
                    {
                        ++dropped;
                        continue;
                    }
                    if (copied == pageSize) break;
                }
                var row = result.NewRow();
                var i = 0;
                row["P2295_6_97"] = DataReader[i++];
                row["P2295_6_98"] = DataReader[i++];
                row["P2295_6_99"] = DataReader[i++];
                row["P2295_6_100"] = DataReader[i++];
                row["P2295_6_101"] = DataReader[i++];
                row["P2295_6_102"] = DataReader[i++];
                row["P2295_6_103"] = DataReader[i++];
                row["P2295_6_104"] = DataReader[i++];
				// DBNull in P2295_6_105 and P2295_6_107 is stored as Guid.Empty, so consumers of
				// the table see a GUID instead of a null.
				row["P2295_6_105"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2295_6_106"] = DataReader[i++];
				row["P2295_6_107"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2295_6_108"] = DataReader[i++];
                row["P2295_6_111"] = DataReader[i++];
                row["P2295_6_112"] = DataReader[i++];
                row["P2295_6_113"] = DataReader[i++];
                result.Rows.Add(row);
                ++copied;
            }
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// Applies the same language filter and condition rewriting as List, so the total it
        /// returns matches the rows List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cmdCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cmdCondition.Append(" WHERE P2295_6_114 LIKE '%|" + Lang + "|%' AND ");
                cmdCondition.Append("(" + condition + ")");
                ParseCondition(cmdCondition);
            }
            else
            {
                cmdCondition.Append(" WHERE " + MapColumn("P2295_6_114") + " LIKE '%|" + Lang + "|%'");
            }
            // Convert.ToInt32 is used because the COUNT(*) result type depends on the provider.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_6") + cmdCondition;
			return Convert.ToInt32(Command.ExecuteScalar());
        }
	}
}
