/*
 * Reads and writes rows of one mapped table through the inherited shared Command and DataReader,
 * turning logical keys such as P1580_6_17 into real table and column names with MapTable and
 * MapColumn. Every method clears Command.Parameters first, then binds values in the same order as
 * the ? placeholders, because OleDb matches parameters by position rather than by name. Rows are
 * tagged with a pipe-delimited language list in P1580_6_20. Add and Modify keep that list current,
 * and List and GetRecordCount show only rows whose list contains the current Lang.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using CalbeRio;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.OleDb
{
	public class AgentLevel : OleDbBase, IAgentLevel, IDalBase
	{
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_6_16", MapType("P1580_6_16")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1580_6_17") + " FROM " + MapTable("O1580_6")
				+ " WHERE " + MapColumn("P1580_6_16") + "=?";

			object value = Command.ExecuteScalar();
			// ExecuteScalar returns null when no row matches, so an unknown Guid yields 0.
			if (value == null)
				return 0;
			return (int)value;
		}

		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_6_17", MapType("P1580_6_17")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1580_6_16") + " FROM " + MapTable("O1580_6")
				+ " WHERE " + MapColumn("P1580_6_17") + "=?";

			object value = Command.ExecuteScalar();
			// No matching row gives Guid.Empty instead of an exception.
			if (value == null)
				return Guid.Empty;
			return (Guid)value;
		}

		/// <summary>
		/// The runtime type of id picks the lookup column: a Guid searches P1580_6_16, and any
		/// other value searches P1580_6_17. Returns null when nothing matches.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> map = new Dictionary<string, object>();

			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1580_6_16"));
			sql.Append("," + MapColumn("P1580_6_17"));
			// Passing Lang to MapColumn selects the language-specific variant of the column.
			sql.Append("," + MapColumn("P1580_6_18", Lang));
			sql.Append("," + MapColumn("P1580_6_19", Lang));
			sql.Append(" FROM " + MapTable("O1580_6"));
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1580_6_16") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_6_16", MapType("P1580_6_16")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1580_6_17") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_6_17", MapType("P1580_6_17")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// The reads go by position, so they must follow the order of the SELECT list above.
			int i = 0;
			map["P1580_6_16"] = DataReader[i++];
			map["P1580_6_17"] = DataReader[i++];
			map["P1580_6_18"] = DataReader[i++];
			map["P1580_6_19"] = DataReader[i++];

			DataReader.Close();
			return map;
		}

		public void Add(Dictionary<string, object> item)
		{
			// Tags the new row with the current language, for example "|en|". This changes the
			// caller's dictionary, and Dictionary.Add throws if item already holds this key.
			item.Add("P1580_6_20", "|" + Lang + "|");

			StringBuilder fields = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(fields, vals, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1580_6") + "(" + fields + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_6_17", MapType("P1580_6_17")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1580_6_20") + " FROM " + MapTable("O1580_6")
				+ " WHERE " + MapColumn("P1580_6_17") + "=?";
			string langs = Command.ExecuteScalar().ToString();
			// Adds the current language to the stored list only when it is missing, for example
			// "|en|" becomes "|en|fr|" for Lang "fr". This keeps the row visible to List under
			// that language.
			if (!langs.Contains("|" + Lang + "|"))
				changes.Add("P1580_6_20", langs + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_6") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// The id parameter is added after the SET parameters because its ? comes last in the
			// statement.
			Command.Parameters.Add("@P1580_6_17", MapType("P1580_6_17")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1580_6_17") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_6_17", MapType("P1580_6_17")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1580_6")
				+ " WHERE " + MapColumn("P1580_6_17") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Pages on the client side: the query fetches the first page*pageSize rows, and the loop
		/// skips the rows before the page. For page 3 and pageSize 10 it fetches TOP 30, skips 20
		/// and keeps 10.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable table = new DataTable();
			table.Columns.Add("P1580_6_16", MapCSType("P1580_6_16"));
			table.Columns.Add("P1580_6_17", MapCSType("P1580_6_17"));
			table.Columns.Add("P1580_6_18", MapCSType("P1580_6_18"));
			table.Columns.Add("P1580_6_19", MapCSType("P1580_6_19"));

			Command.Parameters.Clear();
			string leftjoin = String.Empty, nolock = String.Empty;

			StringBuilder where = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1580_6_20 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1580_6_20") + " LIKE '%|" + Lang + "|%'");

			if (!String.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1580_6_17") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// With pageSize -1 no TOP is added, and the loop returns every row.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
			sql.Append(" " + MapColumn("P1580_6_16"));
			sql.Append("," + MapColumn("P1580_6_17"));
			sql.Append("," + MapColumn("P1580_6_18", Lang));
			sql.Append("," + MapColumn("P1580_6_19", Lang));
			sql.Append(" FROM " + leftjoin + MapTable("O1580_6"));
			sql.Append(nolock + where + sort);

			Command.CommandText = sql.ToString();
			int r = 0, n = 0;
			int from = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (r < from)
					{
						r++;
						continue;
					}
					else
					{
						// Stops reading once the page is full, so the rest of the result set is
						// never copied.
						if (n == pageSize)
							break;
					}
				}

				DataRow row = table.NewRow();
				int i = 0;
				row["P1580_6_16"] = DataReader[i++];
				row["P1580_6_17"] = DataReader[i++];
				row["P1580_6_18"] = DataReader[i++];
				row["P1580_6_19"] = DataReader[i++];

				table.Rows.Add(row);
				n++;
			}
			DataReader.Close();

			return table;
		}

		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			string tables = "", leftjoin = String.Empty, nolock = String.Empty;

			StringBuilder where = new StringBuilder();
			// Builds the same WHERE clause as List, so the count agrees with the rows List can
			// page through.
			if (!String.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1580_6_20 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1580_6_20") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + tables + MapTable("O1580_6") + nolock + where;
			// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}

        /// <summary>
        /// Explicit interface members that forward to the inherited Manager, Lang and CheckRight.
        /// </summary>
        IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
        string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
        bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }
	}
}
