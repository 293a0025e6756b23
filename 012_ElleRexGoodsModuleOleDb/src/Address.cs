/*
 * Reads and writes rows of the O1856_34 table through the Command and DataReader inherited from
 * OleDbBase. SQL text is built from mapped table and column names, and values are bound as
 * positional OLE DB parameters. Each row has a Guid key, P1856_34_268, and an inner key,
 * P1856_34_287; the two lookup methods translate between them, and Get accepts either one. Add
 * starts a pipe-delimited Lang list in P1856_34_298, Modify extends it, and List and
 * GetRecordCount filter on it. Every method clears Command.Parameters before binding because the
 * command object is shared across calls.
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
	public class Address : OleDbBase, IAddress
	{
		/// <summary>
		/// ExecuteScalar gives null when no row matches, and that case is reported as 0; a matching
		/// value is unboxed straight to int.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_34_268", MapType("P1856_34_268")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1856_34_287") + " FROM " + MapTable("O1856_34") + " WHERE " + MapColumn("P1856_34_268") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return 0;
			return (int)val;
		}

		/// <summary>
		/// This is the inverse of GetInnerIDFromGuid, and a missing row gives Guid.Empty.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_34_287", MapType("P1856_34_287")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1856_34_268") + " FROM " + MapTable("O1856_34") + " WHERE " + MapColumn("P1856_34_287") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return Guid.Empty;
			return (Guid)val;
		}

		/// <summary>
		/// Returns null when no row matches; otherwise returns a dictionary keyed by the unmapped
		/// column names. The runtime type of id picks the key: a Guid is matched on P1856_34_268,
		/// and any other value on P1856_34_287.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			
			sql.Append(" " + MapColumn("P1856_34_268"));
			sql.Append("," + MapColumn("P1856_34_287"));
			sql.Append("," + MapColumn("P1856_34_288"));
			sql.Append("," + MapColumn("P1856_34_289"));
			sql.Append("," + MapColumn("P1856_34_290"));
			sql.Append("," + MapColumn("P1856_34_291"));
			sql.Append("," + MapColumn("P1856_34_292"));
			sql.Append("," + MapColumn("P1856_34_293"));
			sql.Append("," + MapColumn("P1856_34_294"));
			sql.Append("," + MapColumn("P1856_34_295"));
			sql.Append("," + MapColumn("P1856_34_296"));
			sql.Append("," + MapColumn("P1856_34_297"));
			sql.Append(" FROM " + MapTable("O1856_34"));

			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1856_34_268") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_34_268", MapType("P1856_34_268")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1856_34_287") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_34_287", MapType("P1856_34_287")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Values are read by ordinal, so these assignments must keep the same order as the
			// columns appended to the SELECT.
			int i=0;
			item["P1856_34_268"] = DataReader[i++];
			item["P1856_34_287"] = DataReader[i++];
			item["P1856_34_288"] = DataReader[i++];
			item["P1856_34_289"] = DataReader[i++];
			item["P1856_34_290"] = DataReader[i++];
			item["P1856_34_291"] = DataReader[i++];
			item["P1856_34_292"] = DataReader[i++];
			item["P1856_34_293"] = DataReader[i++];
			item["P1856_34_294"] = DataReader[i++];
			item["P1856_34_295"] = DataReader[i++];
			item["P1856_34_296"] = DataReader[i++];
			item["P1856_34_297"] = DataReader[i++];
			
			// Closing the reader before returning lets later calls reuse the shared Command; both
			// return paths here close it.
			DataReader.Close();
			return item;
		}


		public void Add(Dictionary<string, object> item)
		{
			// If the new row carries a true P1856_34_294, that flag is first cleared on every
			// existing row with the same P1856_34_295 value. After the insert, the new row is
			// therefore the only flagged row in that group.
			if(item.ContainsKey("P1856_34_294") && Convert.ToBoolean(item["P1856_34_294"]))
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_34_295", MapType("P1856_34_295")).Value = item["P1856_34_295"];
				Command.CommandText = "UPDATE " + MapTable("O1856_34") + " SET " + MapColumn("P1856_34_294") + "=false WHERE " + MapColumn("P1856_34_295") + "=?";
				Command.ExecuteNonQuery();
			}
			
			Command.Parameters.Clear();
			// The Lang list starts with only the current Lang, so Lang "x" gives "|x|". This entry
			// is written into the caller's dictionary, and it is what the LIKE filter in List and
			// GetRecordCount matches.
			item["P1856_34_298"] = "|" + Lang + "|";
			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			// Parameters were cleared just before this call, so only the values PrepareParameters
			// binds reach the INSERT.
			PrepareParameters(cols, vals, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_34") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();

		}


		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (changes.ContainsKey("P1856_34_294") && Convert.ToBoolean(changes["P1856_34_294"]))
			{
				// Get is called with an int, so it finds the row by P1856_34_287 and returns its
				// stored P1856_34_295 group, not any new value in changes. Get also overwrites the
				// shared parameters, which is why they are cleared again next. The flag is cleared
				// across the group here and set again on this row by the UPDATE below.
				Dictionary<string, object> item = Get(id);
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_34_295", MapType("P1856_34_295")).Value = item["P1856_34_295"];
				Command.CommandText = "UPDATE " + MapTable("O1856_34") + " SET " + MapColumn("P1856_34_294") + "=false WHERE " + MapColumn("P1856_34_295") + "=?";
				Command.ExecuteNonQuery();
			}

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_34_287", MapType("P1856_34_287")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_34_298") + " FROM " + MapTable("O1856_34") + " WHERE " + MapColumn("P1856_34_287") + "=?";
			// Appends the current Lang when it is missing from the stored list, so "|x|" with Lang
			// "y" becomes "|x|y|". The entry goes into the caller's changes dictionary, and
			// Dictionary.Add throws if changes already holds P1856_34_298.
			string langs = Command.ExecuteScalar().ToString();
			if (!langs.Contains("|" + Lang + "|"))
				changes.Add("P1856_34_298", langs + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_34") + " SET ");

			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// OLE DB binds "?" placeholders by position, not by name. The id parameter must
			// therefore be added after the SET parameters from PrepareParameters, so that it
			// matches the WHERE placeholder that follows them.
			Command.Parameters.Add("@P1856_34_287", MapType("P1856_34_287")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1856_34_287") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();


		}

		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_34_287", MapType("P1856_34_287")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_34") + " WHERE " + MapColumn("P1856_34_287") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		

		/// <summary>
		/// Returns one page of the rows visible in the current Lang, as a DataTable whose columns
		/// use the unmapped names.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			
			dt.Columns.Add("P1856_34_268", MapCSType("P1856_34_268"));
			dt.Columns.Add("P1856_34_287", MapCSType("P1856_34_287"));
			dt.Columns.Add("P1856_34_288", MapCSType("P1856_34_288"));
			dt.Columns.Add("P1856_34_289", MapCSType("P1856_34_289"));
			dt.Columns.Add("P1856_34_290", MapCSType("P1856_34_290"));
			dt.Columns.Add("P1856_34_291", MapCSType("P1856_34_291"));
			dt.Columns.Add("P1856_34_292", MapCSType("P1856_34_292"));
			dt.Columns.Add("P1856_34_293", MapCSType("P1856_34_293"));
			dt.Columns.Add("P1856_34_294", MapCSType("P1856_34_294"));
			dt.Columns.Add("P1856_34_295", MapCSType("P1856_34_295"));
			dt.Columns.Add("P1856_34_296", MapCSType("P1856_34_296"));
			dt.Columns.Add("P1856_34_297", MapCSType("P1856_34_297"));
	
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// A caller's condition is wrapped in parentheses and ANDed with the Lang filter, and
			// the whole clause then goes through ParseCondition. With no condition, only the Lang
			// filter applies.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_34_298 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_34_298") + " LIKE '%|" + Lang + "|%'");
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_34_287") + " DESC";
			
			StringBuilder sql = new StringBuilder("SELECT");
			// TOP fetches rows only up to the end of the wanted page, and the earlier pages are
			// skipped while reading. For example, page 3 with pageSize 10 fetches TOP 30, skips 20
			// and keeps 10.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
			
			sql.Append(" " + MapColumn("P1856_34_268"));
			sql.Append("," + MapColumn("P1856_34_287"));
			sql.Append("," + MapColumn("P1856_34_288"));
			sql.Append("," + MapColumn("P1856_34_289"));
			sql.Append("," + MapColumn("P1856_34_290"));
			sql.Append("," + MapColumn("P1856_34_291"));
			sql.Append("," + MapColumn("P1856_34_292"));
			sql.Append("," + MapColumn("P1856_34_293"));
			sql.Append("," + MapColumn("P1856_34_294"));
			sql.Append("," + MapColumn("P1856_34_295"));
			sql.Append("," + MapColumn("P1856_34_296"));
			sql.Append("," + MapColumn("P1856_34_297"));
			sql.Append(" FROM " + MapTable("O1856_34"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();

			int k = 0;
			int i = 0;
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 also fails the TOP test, so every matching row is returned with
				// no skipping. A pageSize of 0 returns an empty table because i == 0 stops at
				// once. Page 0 with pageSize 10 gives start -10, so nothing is skipped and the
				// first 10 rows come back.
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

				// The ordinal reads must follow the SELECT column order above.
				int j = 0;
				row["P1856_34_268"] = DataReader[j++];
				row["P1856_34_287"] = DataReader[j++];
				row["P1856_34_288"] = DataReader[j++];
				row["P1856_34_289"] = DataReader[j++];
				row["P1856_34_290"] = DataReader[j++];
				row["P1856_34_291"] = DataReader[j++];
				row["P1856_34_292"] = DataReader[j++];
				row["P1856_34_293"] = DataReader[j++];
				row["P1856_34_294"] = DataReader[j++];
				row["P1856_34_295"] = DataReader[j++];
				row["P1856_34_296"] = DataReader[j++];
				row["P1856_34_297"] = DataReader[j++];
				
				dt.Rows.Add(row);

				i++;
			}

			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Builds the same WHERE clause as List, so the count matches the rows List pages through
		/// for the same condition and Lang.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_34_298 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_34_298") + " LIKE '%|" + Lang + "|%'");
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_34") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}


	}
}
