/*
 * Stores and loads rows of table O1856_27 through the Command and DataReader inherited from
 * OleDbBase, converting logical P1856_27 keys to database names with MapTable, MapColumn and
 * MapType. A row is addressed either by its Guid (P1856_27_460) or by its integer inner ID
 * (P1856_27_461); Modify and Delete take only the inner ID. P1856_27_471 holds a pipe-delimited
 * list of languages: Add starts it, Modify extends it, and List and GetRecordCount return only
 * rows whose list contains the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
	public class Brand : OleDbBase, ElleRex.GoodsModule.Dal.IBrand
	{
		/// <summary>
		/// Returns 0 when no row has this Guid, because ExecuteScalar then yields null; a found
		/// value must come back as a boxed int for the cast to succeed.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_27_460", MapType("P1856_27_460")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1856_27_461") + " FROM " + MapTable("O1856_27") + " WHERE " + MapColumn("P1856_27_460") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return 0;
			return (int)val;
		}

		/// <summary>
		/// Reverse lookup that returns Guid.Empty when nothing matches; id is bound unchanged, so
		/// its runtime type has to suit the type MapType gives the inner-ID column.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_27_461", MapType("P1856_27_461")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1856_27_460") + " FROM " + MapTable("O1856_27") + " WHERE " + MapColumn("P1856_27_461") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return Guid.Empty;
			return (Guid)val;
		}

		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" " + MapColumn("P1856_27_460"));
			sql.Append("," + MapColumn("P1856_27_461"));
			// P1856_27_462 and P1856_27_465 are mapped with Lang, so the physical column read
			// depends on the current language, while the dictionary key below stays the plain
			// logical name.
			sql.Append("," + MapColumn("P1856_27_462", Lang));
			sql.Append("," + MapColumn("P1856_27_463"));
			sql.Append("," + MapColumn("P1856_27_464"));
			sql.Append("," + MapColumn("P1856_27_465", Lang));
			sql.Append("," + MapColumn("P1856_27_466"));
			sql.Append("," + MapColumn("P1856_27_467"));
			sql.Append("," + MapColumn("P1856_27_468"));
			sql.Append("," + MapColumn("P1856_27_469"));
			sql.Append("," + MapColumn("P1856_27_470"));
			sql.Append(" FROM " + MapTable("O1856_27"));

			// A Guid argument matches the Guid column; any other value, such as a boxed int, is
			// taken as an inner ID.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1856_27_460") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_27_460", MapType("P1856_27_460")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1856_27_461") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_27_461", MapType("P1856_27_461")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				// Closing the shared reader before returning null keeps it from staying open into
				// the next command on the same connection.
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Values are read by ordinal, so this order must match the SELECT list exactly; adding
			// a column to only one of the two lists shifts every later value into the wrong key.
			int i=0;
			item["P1856_27_460"] = DataReader[i++];
			item["P1856_27_461"] = DataReader[i++];
			item["P1856_27_462"] = DataReader[i++];
			item["P1856_27_463"] = DataReader[i++];
			item["P1856_27_464"] = DataReader[i++];
			item["P1856_27_465"] = DataReader[i++];
			item["P1856_27_466"] = DataReader[i++];
			item["P1856_27_467"] = DataReader[i++];
			item["P1856_27_468"] = DataReader[i++];
			item["P1856_27_469"] = DataReader[i++];
			item["P1856_27_470"] = DataReader[i++];

			DataReader.Close();
			return item;
		}

		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// Mutates the caller's dictionary so the new row starts listed in the current language
			// alone, for example '|en|' when Lang is 'en'.
			item["P1856_27_471"] = "|" + Lang + "|";
			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			PrepareParameters(cols, vals, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_27") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_27_461", MapType("P1856_27_461")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_27_471") + " FROM " + MapTable("O1856_27") + " WHERE " + MapColumn("P1856_27_461") + "=?";
			// If no row has this id, ExecuteScalar returns null and this line throws before any
			// UPDATE runs.
			string langs = Command.ExecuteScalar().ToString();
			// Example: stored '|zh|' with Lang 'en' becomes '|zh|en|'; when the language is
			// already listed, the column is left out of the changes.
			if (!langs.Contains("|" + Lang + "|"))
				changes["P1856_27_471"] = langs + Lang + "|";

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_27") + " SET ");

			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// The id is added after PrepareParameters because its '?' is the last placeholder in
			// the statement, and OleDb assigns parameters by position, not by name.
			Command.Parameters.Add("@P1856_27_461", MapType("P1856_27_461")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1856_27_461") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.Parameters.Clear();
			// No existence check: an unknown id simply deletes nothing.
			Command.Parameters.Add("@P1856_27_461", MapType("P1856_27_461")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_27") + " WHERE " + MapColumn("P1856_27_461") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			dt.Columns.Add("P1856_27_460", MapCSType("P1856_27_460"));
			dt.Columns.Add("P1856_27_461", MapCSType("P1856_27_461"));
			dt.Columns.Add("P1856_27_462", MapCSType("P1856_27_462"));
			dt.Columns.Add("P1856_27_463", MapCSType("P1856_27_463"));
			dt.Columns.Add("P1856_27_464", MapCSType("P1856_27_464"));
			dt.Columns.Add("P1856_27_465", MapCSType("P1856_27_465"));
			dt.Columns.Add("P1856_27_466", MapCSType("P1856_27_466"));
			dt.Columns.Add("P1856_27_467", MapCSType("P1856_27_467"));
			dt.Columns.Add("P1856_27_468", MapCSType("P1856_27_468"));
			dt.Columns.Add("P1856_27_469", MapCSType("P1856_27_469"));
			dt.Columns.Add("P1856_27_470", MapCSType("P1856_27_470"));

			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// Here the language column is written by logical name and the whole clause, caller's
			// condition included, goes through ParseCondition; without a condition the column is
			// mapped directly instead.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_27_471 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_27_471") + " LIKE '%|" + Lang + "|%'");
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_27_461") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// TOP covers everything up to the end of the requested page and the loop drops earlier
			// pages: page 3 with pageSize 10 reads TOP 30, skips 20 rows and keeps 10.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);

			sql.Append(" " + MapColumn("P1856_27_460"));
			sql.Append("," + MapColumn("P1856_27_461"));
			sql.Append("," + MapColumn("P1856_27_462", Lang));
			sql.Append("," + MapColumn("P1856_27_463"));
			sql.Append("," + MapColumn("P1856_27_464"));
			sql.Append("," + MapColumn("P1856_27_465", Lang));
			sql.Append("," + MapColumn("P1856_27_466"));
			sql.Append("," + MapColumn("P1856_27_467"));
			sql.Append("," + MapColumn("P1856_27_468"));
			sql.Append("," + MapColumn("P1856_27_469"));
			sql.Append("," + MapColumn("P1856_27_470"));
			sql.Append(" FROM " + MapTable("O1856_27"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();

			int k = 0;
			int i = 0;
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// pageSize -1 also skips the TOP clause above, so every matching row is returned.
				if (pageSize != -1)
				{
					if (k < start)
					{
						k++;
						continue;
					}
					if (i == pageSize)
						break;
				}

				DataRow row = dt.NewRow();

				int j = 0;
				row["P1856_27_460"] = DataReader[j++];
				row["P1856_27_461"] = DataReader[j++];
				row["P1856_27_462"] = DataReader[j++];
				row["P1856_27_463"] = DataReader[j++];
				row["P1856_27_464"] = DataReader[j++];
				row["P1856_27_465"] = DataReader[j++];
				row["P1856_27_466"] = DataReader[j++];
				row["P1856_27_467"] = DataReader[j++];
				row["P1856_27_468"] = DataReader[j++];
				row["P1856_27_469"] = DataReader[j++];
				row["P1856_27_470"] = DataReader[j++];

				dt.Rows.Add(row);

				i++;
			}

			DataReader.Close();
			return dt;
		}

		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_27_471 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_27_471") + " LIKE '%|" + Lang + "|%'");
			// Built with the same language filter and condition handling as List, so the count
			// matches the rows List pages through.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_27") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
