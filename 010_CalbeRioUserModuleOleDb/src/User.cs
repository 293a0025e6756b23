/*
 * Data access for the table mapped from O1580_2 through the inherited OleDb Command, in the outer
 * part of the partial User class that also nests Money and Role. Rows are keyed by a P1580_2_5
 * Guid and an integer P1580_2_6 value, and two lookups convert between them. Get, List, Add,
 * Modify and Delete follow the same pattern of clearing parameters, building mapped SQL and
 * binding values by position. P1580_2_22 and P1580_2_254 are mapped with the current Lang value
 * but keep their plain names as keys. Login finds the inner key of a matching row and reuses Get
 * to load it.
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
	public partial class User : OleDbBase, IUser, IDalBase
	{
		/// <summary>
		/// Returns the P1580_2_6 value for the row whose P1580_2_5 equals guid, or 0 when no row
		/// matches; the unboxing cast needs an Int32 result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// With OleDb only the position of a parameter counts; this one fills the single ? in
			// the WHERE clause.
			Command.Parameters.Add("@P1580_2_5", MapType("P1580_2_5")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1580_2_6") + " FROM " + MapTable("O1580_2")
				+ " WHERE " + MapColumn("P1580_2_5") + "=?";

			object value = Command.ExecuteScalar();
			if (value == null)
				return 0;
			return (int)value;
		}

		/// <summary>
		/// Returns the P1580_2_5 Guid for a P1580_2_6 value, or Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_2_6", MapType("P1580_2_6")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1580_2_5") + " FROM " + MapTable("O1580_2")
				+ " WHERE " + MapColumn("P1580_2_6") + "=?";

			object value = Command.ExecuteScalar();
			if (value == null)
				return Guid.Empty;
			return (Guid)value;
		}

		/// <summary>
		/// Loads one row as a dictionary keyed by the unmapped names, or returns null when nothing
		/// matches.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> map = new Dictionary<string, object>();

			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1580_2_5"));
			sql.Append("," + MapColumn("P1580_2_6"));
			sql.Append("," + MapColumn("P1580_2_8"));
			sql.Append("," + MapColumn("P1580_2_9"));
			sql.Append("," + MapColumn("P1580_2_10"));
			sql.Append("," + MapColumn("P1580_2_11"));
			sql.Append("," + MapColumn("P1580_2_13"));
			sql.Append("," + MapColumn("P1580_2_14"));
			sql.Append("," + MapColumn("P1580_2_15"));
			sql.Append("," + MapColumn("P1580_2_21"));
			// MapColumn also receives Lang for this column and for P1580_2_254; the dictionary key
			// written below stays the plain name either way.
			sql.Append("," + MapColumn("P1580_2_22", Lang));
			sql.Append("," + MapColumn("P1580_2_23"));
			sql.Append("," + MapColumn("P1580_2_24"));
			sql.Append("," + MapColumn("P1580_2_25"));
			sql.Append("," + MapColumn("P1580_2_26"));
			sql.Append("," + MapColumn("P1580_2_27"));
			sql.Append("," + MapColumn("P1580_2_28"));
			sql.Append("," + MapColumn("P1580_2_29"));
			sql.Append("," + MapColumn("P1580_2_30"));
			sql.Append("," + MapColumn("P1580_2_31"));
			sql.Append("," + MapColumn("P1580_2_207"));
			sql.Append("," + MapColumn("P1580_2_244"));
			sql.Append("," + MapColumn("P1580_2_254", Lang));
			sql.Append("," + MapColumn("P1580_2_255"));
			sql.Append("," + MapColumn("P1580_2_256"));
			sql.Append("," + MapColumn("P1580_2_257"));
			sql.Append("," + MapColumn("P1580_2_258"));
			sql.Append("," + MapColumn("P1580_2_259"));
			sql.Append("," + MapColumn("P1580_2_260"));
			sql.Append(" FROM " + MapTable("O1580_2"));
			// A Guid id matches P1580_2_5, and any other id, such as the int that Login passes,
			// matches P1580_2_6.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1580_2_5") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_2_5", MapType("P1580_2_5")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1580_2_6") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_2_6", MapType("P1580_2_6")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			// An empty result closes the reader and returns null.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Reads go by ordinal, so this list must mirror the SELECT list entry for entry;
			// adding a column means changing both places.
			int i = 0;
			map["P1580_2_5"] = DataReader[i++];
			map["P1580_2_6"] = DataReader[i++];
			map["P1580_2_8"] = DataReader[i++];
			map["P1580_2_9"] = DataReader[i++];
			map["P1580_2_10"] = DataReader[i++];
			map["P1580_2_11"] = DataReader[i++];
			map["P1580_2_13"] = DataReader[i++];
			map["P1580_2_14"] = DataReader[i++];
			map["P1580_2_15"] = DataReader[i++];
			map["P1580_2_21"] = DataReader[i++];
			map["P1580_2_22"] = DataReader[i++];
			map["P1580_2_23"] = DataReader[i++];
			map["P1580_2_24"] = DataReader[i++];
			map["P1580_2_25"] = DataReader[i++];
			map["P1580_2_26"] = DataReader[i++];
			map["P1580_2_27"] = DataReader[i++];
			map["P1580_2_28"] = DataReader[i++];
			map["P1580_2_29"] = DataReader[i++];
			map["P1580_2_30"] = DataReader[i++];
			map["P1580_2_31"] = DataReader[i++];
			map["P1580_2_207"] = DataReader[i++];
			map["P1580_2_244"] = DataReader[i++];
			map["P1580_2_254"] = DataReader[i++];
			map["P1580_2_255"] = DataReader[i++];
			map["P1580_2_256"] = DataReader[i++];
			map["P1580_2_257"] = DataReader[i++];
			map["P1580_2_258"] = DataReader[i++];
			map["P1580_2_259"] = DataReader[i++];
			map["P1580_2_260"] = DataReader[i++];

			DataReader.Close();
			return map;
		}

		/// <summary>
		/// The builders filled by PrepareParameters become the INSERT column and value lists, and
		/// parameters are cleared first because the Command is shared.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			StringBuilder fields = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(fields, vals, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1580_2") + "(" + fields + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Parameters for the SET list are added first and the id last, matching the order of ? in
		/// the final text, which OleDb binding requires.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_2") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1580_2_6", MapType("P1580_2_6")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1580_2_6") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the row whose P1580_2_6 equals id; when none matches, no row is affected.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_2_6", MapType("P1580_2_6")).Value = id;

			Command.CommandText = "DELETE FROM " + MapTable("O1580_2") + " WHERE " + MapColumn("P1580_2_6") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Looks up P1580_2_6 for the row whose P1580_2_8 equals name, whose P1580_2_9 equals
		/// password and whose P1580_2_30 is false. It then returns Get for that key, or null when
		/// no row matches.
		/// </summary>
		public Dictionary<string, object> Login(string name, string password)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_2_8", MapType("P1580_2_8")).Value = name;
			Command.Parameters.Add("@P1580_2_9", MapType("P1580_2_9")).Value = password;
			// Only rows with P1580_2_30 equal to false qualify; a NULL there does not compare
			// equal, so such rows are not found.
			Command.Parameters.Add("@P1580_2_30", MapType("P1580_2_30")).Value = false;
			Command.CommandText = "SELECT " + MapColumn("P1580_2_6") + " FROM " + MapTable("O1580_2")
				+ " WHERE " + MapColumn("P1580_2_8") + "=? AND " + MapColumn("P1580_2_9") + "=? AND " + MapColumn("P1580_2_30") + "=?";
		
			// If several rows match, ExecuteScalar takes the first column of the first row.
			object value = Command.ExecuteScalar();
			if (value == null)
				return null;
			// The boxed int sends Get down its P1580_2_6 branch, and Get clears and replaces the
			// parameters set above.
			return Get((int)value);
		}

		/// <summary>
		/// Returns a page of rows: page 2 with pageSize 20 requests TOP 40, skips 20 rows and keeps
		/// at most 20, while pageSize -1 returns all rows.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// DataTable columns use the unmapped names, with types taken from MapCSType.
			DataTable table = new DataTable();
			table.Columns.Add("P1580_2_5", MapCSType("P1580_2_5"));
			table.Columns.Add("P1580_2_6", MapCSType("P1580_2_6"));
			table.Columns.Add("P1580_2_8", MapCSType("P1580_2_8"));
			table.Columns.Add("P1580_2_9", MapCSType("P1580_2_9"));
			table.Columns.Add("P1580_2_10", MapCSType("P1580_2_10"));
			table.Columns.Add("P1580_2_11", MapCSType("P1580_2_11"));
			table.Columns.Add("P1580_2_13", MapCSType("P1580_2_13"));
			table.Columns.Add("P1580_2_14", MapCSType("P1580_2_14"));
			table.Columns.Add("P1580_2_15", MapCSType("P1580_2_15"));
			table.Columns.Add("P1580_2_21", MapCSType("P1580_2_21"));
			table.Columns.Add("P1580_2_22", MapCSType("P1580_2_22"));
			table.Columns.Add("P1580_2_23", MapCSType("P1580_2_23"));
			table.Columns.Add("P1580_2_24", MapCSType("P1580_2_24"));
			table.Columns.Add("P1580_2_25", MapCSType("P1580_2_25"));
			table.Columns.Add("P1580_2_26", MapCSType("P1580_2_26"));
			table.Columns.Add("P1580_2_27", MapCSType("P1580_2_27"));
			table.Columns.Add("P1580_2_28", MapCSType("P1580_2_28"));
			table.Columns.Add("P1580_2_29", MapCSType("P1580_2_29"));
			table.Columns.Add("P1580_2_30", MapCSType("P1580_2_30"));
			table.Columns.Add("P1580_2_31", MapCSType("P1580_2_31"));
			table.Columns.Add("P1580_2_207", MapCSType("P1580_2_207"));
			table.Columns.Add("P1580_2_244", MapCSType("P1580_2_244"));
			table.Columns.Add("P1580_2_254", MapCSType("P1580_2_254"));
			table.Columns.Add("P1580_2_255", MapCSType("P1580_2_255"));
			table.Columns.Add("P1580_2_256", MapCSType("P1580_2_256"));
			table.Columns.Add("P1580_2_257", MapCSType("P1580_2_257"));
			table.Columns.Add("P1580_2_258", MapCSType("P1580_2_258"));
			table.Columns.Add("P1580_2_259", MapCSType("P1580_2_259"));
			table.Columns.Add("P1580_2_260", MapCSType("P1580_2_260"));

			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			// A null or empty condition leaves the WHERE clause out entirely.
			if (!String.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE (" + condition + ")");
				ParseCondition(where, "");
			}

			// The default order is P1580_2_6 descending.
			if (!String.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + "" + MapColumn("P1580_2_6") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// TOP is emitted only when both page and pageSize are positive.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
			sql.Append(" " + MapColumn("P1580_2_5"));
			sql.Append("," + MapColumn("P1580_2_6"));
			sql.Append("," + MapColumn("P1580_2_8"));
			sql.Append("," + MapColumn("P1580_2_9"));
			sql.Append("," + MapColumn("P1580_2_10"));
			sql.Append("," + MapColumn("P1580_2_11"));
			sql.Append("," + MapColumn("P1580_2_13"));
			sql.Append("," + MapColumn("P1580_2_14"));
			sql.Append("," + MapColumn("P1580_2_15"));
			sql.Append("," + MapColumn("P1580_2_21"));
			// Selected with Lang, but stored below under the plain key.
			sql.Append("," + MapColumn("P1580_2_22", Lang));
			sql.Append("," + MapColumn("P1580_2_23"));
			sql.Append("," + MapColumn("P1580_2_24"));
			sql.Append("," + MapColumn("P1580_2_25"));
			sql.Append("," + MapColumn("P1580_2_26"));
			sql.Append("," + MapColumn("P1580_2_27"));
			sql.Append("," + MapColumn("P1580_2_28"));
			sql.Append("," + MapColumn("P1580_2_29"));
			sql.Append("," + MapColumn("P1580_2_30"));
			sql.Append("," + MapColumn("P1580_2_31"));
			sql.Append("," + MapColumn("P1580_2_207"));
			sql.Append("," + MapColumn("P1580_2_244"));
			sql.Append("," + MapColumn("P1580_2_254", Lang));
			sql.Append("," + MapColumn("P1580_2_255"));
			sql.Append("," + MapColumn("P1580_2_256"));
			sql.Append("," + MapColumn("P1580_2_257"));
			sql.Append("," + MapColumn("P1580_2_258"));
			sql.Append("," + MapColumn("P1580_2_259"));
			sql.Append("," + MapColumn("P1580_2_260"));
			sql.Append(" FROM " + MapTable("O1580_2"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();
			int r = 0, n = 0;
			// Rows before this index are read and discarded; page 1 gives 0, so nothing is
			// skipped.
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
					// The loop stops once pageSize rows are kept, leaving any remaining rows
					// unread before Close.
					if (n == pageSize)
						break;
				}

				// Each kept record becomes a new row whose values are copied by ordinal in SELECT
				// order.
				DataRow row = table.NewRow();
				int i = 0;
				row["P1580_2_5"] = DataReader[i++];
				row["P1580_2_6"] = DataReader[i++];
				row["P1580_2_8"] = DataReader[i++];
				row["P1580_2_9"] = DataReader[i++];
				row["P1580_2_10"] = DataReader[i++];
				row["P1580_2_11"] = DataReader[i++];
				row["P1580_2_13"] = DataReader[i++];
				row["P1580_2_14"] = DataReader[i++];
				row["P1580_2_15"] = DataReader[i++];
				row["P1580_2_21"] = DataReader[i++];
				row["P1580_2_22"] = DataReader[i++];
				row["P1580_2_23"] = DataReader[i++];
				row["P1580_2_24"] = DataReader[i++];
				row["P1580_2_25"] = DataReader[i++];
				row["P1580_2_26"] = DataReader[i++];
				row["P1580_2_27"] = DataReader[i++];
				row["P1580_2_28"] = DataReader[i++];
				row["P1580_2_29"] = DataReader[i++];
				row["P1580_2_30"] = DataReader[i++];
				row["P1580_2_31"] = DataReader[i++];
				row["P1580_2_207"] = DataReader[i++];
				row["P1580_2_244"] = DataReader[i++];
				row["P1580_2_254"] = DataReader[i++];
				row["P1580_2_255"] = DataReader[i++];
				row["P1580_2_256"] = DataReader[i++];
				row["P1580_2_257"] = DataReader[i++];
				row["P1580_2_258"] = DataReader[i++];
				row["P1580_2_259"] = DataReader[i++];
				row["P1580_2_260"] = DataReader[i++];
				table.Rows.Add(row);
				n++;
			}
			DataReader.Close();

			return table;
		}

		/// <summary>
		/// Counts rows matching condition, using the same wrapping and parsing as List.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE (" + condition + ")");
				ParseCondition(where, "");
			}

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_2") + where;
			// COUNT(*) yields one row, which Convert.ToInt32 turns into an int from the provider's
			// numeric value.
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// These explicit IDalBase members forward to the same-named members of this object.
		/// </summary>
		IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
		string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
		bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }
	}
}
