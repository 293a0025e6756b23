/*
 * Manages rows of the O1856_33 table using a shared Command and positional OLE DB parameters. Each
 * row has a Guid key, P1856_33_278, an inner key, P1856_33_279, and a pipe-delimited Lang list in
 * P1856_33_282 that Add starts and Modify extends. P1856_33_281 holds an integer position: Add
 * appends a new row after the current maximum, Move shifts the rows between two positions to
 * reorder them, and List sorts by this position ascending unless another sort is given.
 * P1856_33_280 is selected through MapColumn with Lang as a second argument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;
using ElleRex.GoodsModule.Dal;


namespace ElleRex.GoodsModule.OleDb
{
	public class Logistics : OleDbBase, ILogistics
	{
		/// <summary>
		/// A missing row makes ExecuteScalar return null, and that case is reported as 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_33_278", MapType("P1856_33_278")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1856_33_279") + " FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_278") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return 0;
			return (int)val;
		}

		/// <summary>
		/// A missing row gives Guid.Empty.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1856_33_278") + " FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_279") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return Guid.Empty;
			return (Guid)val;
		}

		/// <summary>
		/// A Guid id is matched on P1856_33_278, and any other value on P1856_33_279. Returns null
		/// when nothing matches; otherwise the values are read by ordinal in SELECT order.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			
			sql.Append(" " + MapColumn("P1856_33_278"));
			sql.Append("," + MapColumn("P1856_33_279"));
			sql.Append("," + MapColumn("P1856_33_280", Lang));
			sql.Append("," + MapColumn("P1856_33_281"));
			sql.Append(" FROM " + MapTable("O1856_33"));

			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1856_33_278") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_33_278", MapType("P1856_33_278")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1856_33_279") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			int i=0;
			item["P1856_33_278"] = DataReader[i++];
			item["P1856_33_279"] = DataReader[i++];
			item["P1856_33_280"] = DataReader[i++];
			item["P1856_33_281"] = DataReader[i++];
			
			DataReader.Close();
			return item;
		}


		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// Without an explicit position, the row goes after the last one, so MAX 7 gives 8. On
			// an empty table MAX is NULL, NULL + 1 stays NULL and arrives as DBNull, so the first
			// row gets 1. The chosen value is written back into the caller's dictionary.
			if (!item.ContainsKey("P1856_33_281"))
			{
				Command.CommandText = "SELECT MAX(" + MapColumn("P1856_33_281") + ") + 1 FROM " + MapTable("O1856_33");
				object val = Command.ExecuteScalar();
				if (val == DBNull.Value)
					item["P1856_33_281"] = 1;
				else
					item["P1856_33_281"] = val;
			}

			// Starts this row's Lang list, so Lang "x" gives "|x|".
			item["P1856_33_282"] = "|" + Lang + "|";


			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			PrepareParameters(cols, vals, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_33") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();

		}


		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_33_282") + " FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_279") + "=?";
			// Adds the current Lang when it is absent from the list, so "|x|" with Lang "y"
			// becomes "|x|y|". Dictionary.Add throws if changes already holds P1856_33_282.
			string langs = Command.ExecuteScalar().ToString();
			if (!langs.Contains("|" + Lang + "|"))
				changes.Add("P1856_33_282", langs + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_33") + " SET ");

			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// Placeholders bind by position, so this parameter must follow the SET parameters to
			// match the WHERE "?".
			Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1856_33_279") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();


		}

		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_279") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// from and to are inner keys (P1856_33_279), not positions. The from row takes over the
		/// position held by the to row, and every row in between shifts one step toward the gap.
		/// Equal keys return without touching the table.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
				return;

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_33_279", MapType("P1856_33_279"));
			Command.CommandText = "SELECT " + MapColumn("P1856_33_281") + " FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_279") + "=?";
			Command.Parameters["@P1856_33_279"].Value = to;
			int toTag = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1856_33_281") + " FROM " + MapTable("O1856_33") + " WHERE " + MapColumn("P1856_33_279") + "=?";
			// One parameter is reused: it is set to to, then to from. It still holds from when the
			// final UPDATEs run, so their "?" targets the moved row; reading to first is what
			// leaves that value in place.
			Command.Parameters["@P1856_33_279"].Value = from;
			int fromTag = Convert.ToInt32(Command.ExecuteScalar());

			// Moving up, with positions 1 to 5, from at 4 and to at 2: the rows at 2 and 3 become
			// 3 and 4, then the from row takes 2. The shift runs first and its range excludes
			// fromTag. If the moved row were set to toTag before the shift, it would be shifted as
			// well.
			if (fromTag > toTag)
			{
				Command.CommandText = "UPDATE " + MapTable("O1856_33") 
					+ " SET " + MapColumn("P1856_33_281") + "=" + MapColumn("P1856_33_281") + "+1 WHERE " 
					+ MapColumn("P1856_33_281") + ">=" + toTag + " AND " + MapColumn("P1856_33_281") + " < " + fromTag;
				Command.ExecuteNonQuery();

				

				Command.CommandText = "UPDATE " + MapTable("O1856_33") 
					+ " SET " + MapColumn("P1856_33_281") + "=" + toTag + " WHERE " + MapColumn("P1856_33_279") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				// Moving down, with from at 2 and to at 4: the rows at 3 and 4 drop to 2 and 3,
				// then the from row takes 4. The range excludes fromTag, so the moved row is not
				// shifted before it is set.
				Command.CommandText = "UPDATE " + MapTable("O1856_33") 
					+ " SET " + MapColumn("P1856_33_281") + "=" + MapColumn("P1856_33_281") + "-1 WHERE " 
					+ MapColumn("P1856_33_281") + "<=" + toTag + " AND " + MapColumn("P1856_33_281") + " > " + fromTag;
				Command.ExecuteNonQuery();


				Command.CommandText = "UPDATE " + MapTable("O1856_33") 
					+ " SET " + MapColumn("P1856_33_281") + "=" + toTag + " WHERE " + MapColumn("P1856_33_279") + "=?";
				Command.ExecuteNonQuery();
			}

		}


		/// <summary>
		/// Rows default to ascending P1856_33_281, the order Move maintains. Paging fetches TOP
		/// page*pageSize and skips (page-1)*pageSize rows while reading, and a pageSize of -1
		/// returns every match.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			
			dt.Columns.Add("P1856_33_278", MapCSType("P1856_33_278"));
			dt.Columns.Add("P1856_33_279", MapCSType("P1856_33_279"));
			dt.Columns.Add("P1856_33_280", MapCSType("P1856_33_280"));
			dt.Columns.Add("P1856_33_281", MapCSType("P1856_33_281"));
	
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// A caller's condition is ANDed with the Lang filter and passed through
			// ParseCondition; with no condition, only the Lang filter applies.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_33_282 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_33_282") + " LIKE '%|" + Lang + "|%'");
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_33_281") + " ASC";
			
			StringBuilder sql = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
			
			sql.Append(" " + MapColumn("P1856_33_278"));
			sql.Append("," + MapColumn("P1856_33_279"));
			sql.Append("," + MapColumn("P1856_33_280", Lang));
			sql.Append("," + MapColumn("P1856_33_281"));
			sql.Append(" FROM " + MapTable("O1856_33"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();

			int k = 0;
			int i = 0;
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
					if (i == pageSize)
						break;
				}

				DataRow row = dt.NewRow();

				// The ordinal reads must follow the SELECT column order.
				int j = 0;
				row["P1856_33_278"] = DataReader[j++];
				row["P1856_33_279"] = DataReader[j++];
				row["P1856_33_280"] = DataReader[j++];
				row["P1856_33_281"] = DataReader[j++];
				
				dt.Rows.Add(row);

				i++;
			}

			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Uses the same WHERE clause as List, so the count matches what List pages through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_33_282 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_33_282") + " LIKE '%|" + Lang + "|%'");
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_33") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}


	}
}
