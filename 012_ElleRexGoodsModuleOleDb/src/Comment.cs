/*
 * Provides Guid and inner-ID data access for table O1856_22, with P1856_22_376 as the Guid key,
 * P1856_22_377 as the integer inner ID and P1856_22_379 as the pipe-delimited language list. Get
 * and List select fifteen columns, none mapped with Lang, so column values do not vary by
 * language; only List and GetRecordCount filter rows by Lang. All statements run on the inherited
 * Command, whose parameter list each method clears before binding because positional '?' markers
 * would otherwise pick up stale values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
	public class Comment : OleDbBase, ElleRex.GoodsModule.Dal.IComment
	{
		/// <summary>
		/// 0 signals that no row has this Guid, since ExecuteScalar returns null in that case.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_22_376", MapType("P1856_22_376")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1856_22_377") + " FROM " + MapTable("O1856_22") + " WHERE " + MapColumn("P1856_22_376") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return 0;
			return (int)val;
		}

		/// <summary>
		/// Returns Guid.Empty for an inner ID with no row.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_22_377", MapType("P1856_22_377")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1856_22_376") + " FROM " + MapTable("O1856_22") + " WHERE " + MapColumn("P1856_22_377") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return Guid.Empty;
			return (Guid)val;
		}

		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			// Unlike List, this query has no language filter, so a row is found by key whichever
			// languages its P1856_22_379 list contains.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" " + MapColumn("P1856_22_376"));
			sql.Append("," + MapColumn("P1856_22_377"));
			sql.Append("," + MapColumn("P1856_22_378"));
			sql.Append("," + MapColumn("P1856_22_283"));
			sql.Append("," + MapColumn("P1856_22_284"));
			sql.Append("," + MapColumn("P1856_22_231"));
			sql.Append("," + MapColumn("P1856_22_380"));
			sql.Append("," + MapColumn("P1856_22_232"));
			sql.Append("," + MapColumn("P1856_22_269"));
			sql.Append("," + MapColumn("P1856_22_381"));
			sql.Append("," + MapColumn("P1856_22_382"));
			sql.Append("," + MapColumn("P1856_22_383"));
			sql.Append("," + MapColumn("P1856_22_384"));
			sql.Append("," + MapColumn("P1856_22_385"));
			sql.Append("," + MapColumn("P1856_22_386"));
			sql.Append(" FROM " + MapTable("O1856_22"));

			// The runtime type of id picks the key column: a Guid matches P1856_22_376, anything
			// else P1856_22_377.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1856_22_376") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_22_376", MapType("P1856_22_376")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1856_22_377") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_22_377", MapType("P1856_22_377")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Fifteen values read by position; this order has to match the fifteen columns
			// appended above.
			int i=0;
			item["P1856_22_376"] = DataReader[i++];
			item["P1856_22_377"] = DataReader[i++];
			item["P1856_22_378"] = DataReader[i++];
			item["P1856_22_283"] = DataReader[i++];
			item["P1856_22_284"] = DataReader[i++];
			item["P1856_22_231"] = DataReader[i++];
			item["P1856_22_380"] = DataReader[i++];
			item["P1856_22_232"] = DataReader[i++];
			item["P1856_22_269"] = DataReader[i++];
			item["P1856_22_381"] = DataReader[i++];
			item["P1856_22_382"] = DataReader[i++];
			item["P1856_22_383"] = DataReader[i++];
			item["P1856_22_384"] = DataReader[i++];
			item["P1856_22_385"] = DataReader[i++];
			item["P1856_22_386"] = DataReader[i++];

			DataReader.Close();
			return item;
		}

		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// The language list is overwritten on the caller's dictionary, so any P1856_22_379
			// value the caller put there is replaced.
			item["P1856_22_379"] = "|" + Lang + "|";
			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			// Column and value lists are built from item, so the dictionary keys decide which
			// columns the INSERT names.
			PrepareParameters(cols, vals, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_22") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_22_377", MapType("P1856_22_377")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_22_379") + " FROM " + MapTable("O1856_22") + " WHERE " + MapColumn("P1856_22_377") + "=?";
			// Reads the current language list first; an unknown id gives null here and the call
			// throws with nothing written.
			string langs = Command.ExecuteScalar().ToString();
			// The pipes on both sides prevent partial matches: with Lang 'en', a stored '|en-us|'
			// does not count and becomes '|en-us|en|'.
			if (!langs.Contains("|" + Lang + "|"))
				changes["P1856_22_379"] = langs + Lang + "|";

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_22") + " SET ");

			Command.Parameters.Clear();
			// PrepareParameters appends the SET part to sql from changes; the id parameter is
			// added after it to line up with the trailing WHERE placeholder.
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1856_22_377", MapType("P1856_22_377")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1856_22_377") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_22_377", MapType("P1856_22_377")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_22") + " WHERE " + MapColumn("P1856_22_377") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			// Result columns carry logical names and MapCSType types, so callers read List rows
			// with the same keys Get uses.
			dt.Columns.Add("P1856_22_376", MapCSType("P1856_22_376"));
			dt.Columns.Add("P1856_22_377", MapCSType("P1856_22_377"));
			dt.Columns.Add("P1856_22_378", MapCSType("P1856_22_378"));
			dt.Columns.Add("P1856_22_283", MapCSType("P1856_22_283"));
			dt.Columns.Add("P1856_22_284", MapCSType("P1856_22_284"));
			dt.Columns.Add("P1856_22_231", MapCSType("P1856_22_231"));
			dt.Columns.Add("P1856_22_380", MapCSType("P1856_22_380"));
			dt.Columns.Add("P1856_22_232", MapCSType("P1856_22_232"));
			dt.Columns.Add("P1856_22_269", MapCSType("P1856_22_269"));
			dt.Columns.Add("P1856_22_381", MapCSType("P1856_22_381"));
			dt.Columns.Add("P1856_22_382", MapCSType("P1856_22_382"));
			dt.Columns.Add("P1856_22_383", MapCSType("P1856_22_383"));
			dt.Columns.Add("P1856_22_384", MapCSType("P1856_22_384"));
			dt.Columns.Add("P1856_22_385", MapCSType("P1856_22_385"));
			dt.Columns.Add("P1856_22_386", MapCSType("P1856_22_386"));

			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_22_379 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				// ParseCondition receives the whole where builder, language clause included, with
				// the same empty second argument ParseSort gets below.
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_22_379") + " LIKE '%|" + Lang + "|%'");
			// Without a sort the default is highest inner ID first.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_22_377") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// With page 1 and pageSize 20 the query is TOP 20 and start is 0, so nothing is
			// skipped.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);

			sql.Append(" " + MapColumn("P1856_22_376"));
			sql.Append("," + MapColumn("P1856_22_377"));
			sql.Append("," + MapColumn("P1856_22_378"));
			sql.Append("," + MapColumn("P1856_22_283"));
			sql.Append("," + MapColumn("P1856_22_284"));
			sql.Append("," + MapColumn("P1856_22_231"));
			sql.Append("," + MapColumn("P1856_22_380"));
			sql.Append("," + MapColumn("P1856_22_232"));
			sql.Append("," + MapColumn("P1856_22_269"));
			sql.Append("," + MapColumn("P1856_22_381"));
			sql.Append("," + MapColumn("P1856_22_382"));
			sql.Append("," + MapColumn("P1856_22_383"));
			sql.Append("," + MapColumn("P1856_22_384"));
			sql.Append("," + MapColumn("P1856_22_385"));
			sql.Append("," + MapColumn("P1856_22_386"));
			sql.Append(" FROM " + MapTable("O1856_22"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();

			int k = 0;
			int i = 0;
			// page 0 with pageSize 20 gives no TOP clause and start -20, so k < start never holds
			// and the first 20 rows are kept.
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (k < start)
					{
						k++;
						continue;
					}
					// Stops once pageSize rows are in the table; without TOP this is what ends the
					// scan early.
					if (i == pageSize)
						break;
				}

				DataRow row = dt.NewRow();

				int j = 0;
				row["P1856_22_376"] = DataReader[j++];
				row["P1856_22_377"] = DataReader[j++];
				row["P1856_22_378"] = DataReader[j++];
				row["P1856_22_283"] = DataReader[j++];
				row["P1856_22_284"] = DataReader[j++];
				row["P1856_22_231"] = DataReader[j++];
				row["P1856_22_380"] = DataReader[j++];
				row["P1856_22_232"] = DataReader[j++];
				row["P1856_22_269"] = DataReader[j++];
				row["P1856_22_381"] = DataReader[j++];
				row["P1856_22_382"] = DataReader[j++];
				row["P1856_22_383"] = DataReader[j++];
				row["P1856_22_384"] = DataReader[j++];
				row["P1856_22_385"] = DataReader[j++];
				row["P1856_22_386"] = DataReader[j++];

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
				where.Append(" WHERE P1856_22_379 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_22_379") + " LIKE '%|" + Lang + "|%'");
			// Counts with the same WHERE as List; Convert.ToInt32 accepts whichever numeric type
			// the provider returns for COUNT(*).
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_22") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
