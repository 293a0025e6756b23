/*
 * Reads and writes rows of table O1848_2 over OleDb; each row is found either by its Guid column
 * P1848_2_7 or by its integer column P1848_2_8. Every method reuses the Command and DataReader
 * inherited from OleDbBase, so calls on one instance must run one after another. Each method
 * clears the parameters, builds SQL through MapColumn and MapTable, then executes. P1848_2_10
 * holds a row's position: Add appends at the end and Move shifts the rows in between. P1848_2_11
 * is a pipe-delimited language list that Add and Modify extend, and List and GetRecordCount filter
 * on it.
 */
#pragma warning disable 1591

namespace ElleRex.StaffModule.OleDb
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Collections.Generic;
	using System.Text;
	using CalbeRio;

	/// <summary>部门</summary>
	public class Party : OleDbBase, Dal.IParty, IDalBase
	{
		/// <summary>根据 GUID 获取 ID</summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1848_2_7", MapType("P1848_2_7")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1848_2_8") + " FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_7") + "=?";
			object result = Command.ExecuteScalar();
			// When no row matches, ExecuteScalar returns null, so callers get 0 rather than an
			// exception.
			if (result == null) return default(int);
			else return (int)result;
		}

		/// <summary>根据 ID 获取 GUID</summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1848_2_7") + " FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_8") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null) return Guid.Empty;
			else return (Guid)result;
		}

		/// <summary>获取部门</summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			// TOP 1 returns only the first match, even if the key column is not unique.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1848_2_7"));
			sql.Append("," + MapColumn("P1848_2_8"));
			sql.Append("," + MapColumn("P1848_2_9", Lang));
			sql.Append("," + MapColumn("P1848_2_10"));
			sql.Append(" FROM " + MapTable("O1848_2"));
			// A Guid argument is matched against P1848_2_7; any other type is matched against
			// P1848_2_8.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1848_2_7") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1848_2_7", MapType("P1848_2_7")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1848_2_8") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8")).Value = id;
			}
			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			// The shared reader is closed before returning null, so the next command on this
			// connection can execute.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			
			// The reads go by position, so they must stay in the same order as the SELECT list
			// above.
			int i = 0;
			dictionary["P1848_2_7"] = DataReader[i++];
			dictionary["P1848_2_8"] = DataReader[i++];
			dictionary["P1848_2_9"] = DataReader[i++];
			dictionary["P1848_2_10"] = DataReader[i++];
			DataReader.Close();
			return dictionary;
		}

		/// <summary>添加部门</summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// With no position supplied, the row goes after the current maximum: a maximum of 4
			// gives 5, and an empty table (MAX is DBNull) gives 1.
			if (!item.ContainsKey("P1848_2_10"))
			{
				Command.CommandText = "SELECT MAX(" + MapColumn("P1848_2_10") + ") + 1 FROM " + MapTable("O1848_2");
				object all = Command.ExecuteScalar();
				if (all == DBNull.Value) item.Add("P1848_2_10", 1);
				else item.Add("P1848_2_10", all);
			}

			// The caller's dictionary is changed in place, and the language list starts as only
			// the current language, e.g. "|en|". Dictionary.Add throws if the caller already
			// supplied this key.
			item.Add("P1848_2_11", "|" + Lang + "|");

			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(fields, values, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1848_2") + "(" + fields + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>修改部门</summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8")).Value = id;
			
			Command.CommandText = "SELECT " + MapColumn("P1848_2_11") + " FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_8") + "=?";
			// If the row's list lacks the current language, it is appended to the changes, e.g.
			// "|en|" with Lang "zh" becomes "|en|zh|".
			var languages = Command.ExecuteScalar().ToString();
			if (!languages.Contains("|" + Lang + "|")) changes.Add("P1848_2_11", languages + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1848_2") + " SET ");

			// OleDb binds "?" by position, so the SET parameters go first and the id parameter is
			// added afterward to match the trailing WHERE "?".
			Command.Parameters.Clear();
			
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1848_2_8") + "=?");
			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>删除部门</summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8")).Value = id;

			Command.CommandText = "DELETE FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_8") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>移动部门</summary>
		public void Move(int from, int to)
		{
			// Moving a row onto itself changes nothing.
			if (from == to) return;

			Command.Parameters.Clear();
			// One parameter is reused for both lookups and the final update; only its value
			// changes.
			Command.Parameters.Add("@P1848_2_8", MapType("P1848_2_8"));

			Command.CommandText = "SELECT " + MapColumn("P1848_2_10") + " FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_8") + "=?";
			Command.Parameters["@P1848_2_8"].Value = to;
			int wzTo = Convert.ToInt32(Command.ExecuteScalar());

			Command.CommandText = "SELECT " + MapColumn("P1848_2_10") + " FROM " + MapTable("O1848_2") + " WHERE " + MapColumn("P1848_2_8") + "=?";
			Command.Parameters["@P1848_2_8"].Value = from;
			int wzFrom = Convert.ToInt32(Command.ExecuteScalar());

			// Moving up: rows from wzTo up to just below wzFrom shift down one place, then the
			// moved row takes wzTo. For from at 5 and to at 2, positions 2, 3 and 4 become 3, 4
			// and 5, and the row at 5 becomes 2.
			if (wzFrom > wzTo)
			{
				Command.CommandText = "UPDATE " + MapTable("O1848_2") + " SET " + MapColumn("P1848_2_10") + "=" + MapColumn("P1848_2_10") + "+1 WHERE " + MapColumn("P1848_2_10") + ">=" + wzTo + " AND " + MapColumn("P1848_2_10") + " < " + wzFrom;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1848_2") + " SET " + MapColumn("P1848_2_10") + "=" + wzTo + " WHERE " + MapColumn("P1848_2_8") + "=?";
				Command.Parameters["@P1848_2_8"].Value = from;
				Command.ExecuteNonQuery();
			}
			else
			{
				// Moving down: rows above wzFrom up to wzTo shift up one place. For from at 2 and
				// to at 5, positions 3, 4 and 5 become 2, 3 and 4, and the moved row takes 5.
				Command.CommandText = "UPDATE " + MapTable("O1848_2") + " SET " + MapColumn("P1848_2_10") + "=" + MapColumn("P1848_2_10") + "-1 WHERE " + MapColumn("P1848_2_10") + "<=" + wzTo + " AND " + MapColumn("P1848_2_10") + " > " + wzFrom;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1848_2") + " SET " + MapColumn("P1848_2_10") + "=" + wzTo + " WHERE " + MapColumn("P1848_2_8") + "=?";
				Command.Parameters["@P1848_2_8"].Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>获取部门列表</summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dataSource = new DataTable();

			dataSource.Columns.Add("P1848_2_7", MapCSType("P1848_2_7"));
			dataSource.Columns.Add("P1848_2_8", MapCSType("P1848_2_8"));
			dataSource.Columns.Add("P1848_2_9", MapCSType("P1848_2_9"));
			dataSource.Columns.Add("P1848_2_10", MapCSType("P1848_2_10"));
			
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1848_2_11 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else where.Append(" WHERE " + MapColumn("P1848_2_11") + " LIKE '%|" + Lang + "|%'");

			// With no sort given, rows come back in ascending order of P1848_2_10.
			if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
			else sort = " ORDER BY " + MapColumn("P1848_2_10") + " ASC";
			StringBuilder sql = new StringBuilder("SELECT");
			// TOP fetches every row up to the end of the requested page, and earlier rows are
			// skipped below. For page 3 with size 10, TOP 30 is read, 20 rows are skipped and 10
			// are kept.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" " + MapColumn("P1848_2_7"));
			sql.Append("," + MapColumn("P1848_2_8"));
			sql.Append("," + MapColumn("P1848_2_9", Lang));
			sql.Append("," + MapColumn("P1848_2_10"));
			sql.Append(" FROM " + MapTable("O1848_2"));
			sql.Append(where + sort);
			Command.CommandText = sql.ToString();

			int i = 0;
			int j = 0;
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 disables paging, so every row read is kept.
				if (pageSize != -1)
				{
					if (i < start) { i++; continue; }
					// j counts the rows kept, and the loop stops once the page is full.
					if (j == pageSize) break;
				}

				DataRow dataRow = dataSource.NewRow();

				int k = 0;
				dataRow["P1848_2_7"] = DataReader[k++];
				dataRow["P1848_2_8"] = DataReader[k++];
				dataRow["P1848_2_9"] = DataReader[k++];
				dataRow["P1848_2_10"] = DataReader[k++];

				dataSource.Rows.Add(dataRow);

				j++;
			}
			// Closing the shared reader frees the connection for the next command.
			DataReader.Close();

			return dataSource;
		}

		/// <summary>获取记录数</summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1848_2_11 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else where.Append(" WHERE " + MapColumn("P1848_2_11") + " LIKE '%|" + Lang + "|%'");

			// Uses the same filter as List, so the count matches the total of rows List can page
			// through.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1848_2") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
