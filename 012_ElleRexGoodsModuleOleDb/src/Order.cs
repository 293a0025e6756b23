/*
 * Handles table O1856_13 with the same access pattern as the other OleDb data classes, but over
 * forty selected columns. P1856_13_155 is the Guid key, P1856_13_156 the integer inner ID that
 * Modify, Delete and the default sort use, and P1856_13_472 the pipe-delimited language list,
 * which Add and Modify write and List and GetRecordCount filter on but which is not among the
 * forty columns Get and List return. Every method rebuilds CommandText and parameters on the
 * shared Command, and Get and List close the shared DataReader before returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Order : OleDbBase, ElleRex.GoodsModule.Dal.IOrder
	{
		/// <summary>
		/// Finds the inner ID for a Guid; 0 means ExecuteScalar found no row and returned null.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// Only one '?' appears in the statement, so this single parameter fills it whatever
			// name is given here.
			Command.Parameters.Add("@P1856_13_155", MapType("P1856_13_155")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1856_13_156") + " FROM " + MapTable("O1856_13") + " WHERE " + MapColumn("P1856_13_155") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return 0;
			return (int)val;
		}

		/// <summary>
		/// Returns Guid.Empty when the inner ID has no row; a non-null result is unboxed straight
		/// to Guid, so the column must come back as a Guid.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_13_156", MapType("P1856_13_156")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1856_13_155") + " FROM " + MapTable("O1856_13") + " WHERE " + MapColumn("P1856_13_156") + "=?";
			object val = Command.ExecuteScalar();
			if (val == null)
				return Guid.Empty;
			return (Guid)val;
		}

		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 caps the result at one row.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			// Forty columns follow; none is mapped with Lang, so the language affects only which
			// rows List and GetRecordCount see, not which column values Get reads.
			sql.Append(" " + MapColumn("P1856_13_155"));
			sql.Append("," + MapColumn("P1856_13_156"));
			sql.Append("," + MapColumn("P1856_13_157"));
			sql.Append("," + MapColumn("P1856_13_435"));
			sql.Append("," + MapColumn("P1856_13_158"));
			sql.Append("," + MapColumn("P1856_13_159"));
			sql.Append("," + MapColumn("P1856_13_168"));
			sql.Append("," + MapColumn("P1856_13_169"));
			sql.Append("," + MapColumn("P1856_13_172"));
			sql.Append("," + MapColumn("P1856_13_173"));
			sql.Append("," + MapColumn("P1856_13_185"));
			sql.Append("," + MapColumn("P1856_13_187"));
			sql.Append("," + MapColumn("P1856_13_188"));
			sql.Append("," + MapColumn("P1856_13_189"));
			sql.Append("," + MapColumn("P1856_13_190"));
			sql.Append("," + MapColumn("P1856_13_191"));
			sql.Append("," + MapColumn("P1856_13_192"));
			sql.Append("," + MapColumn("P1856_13_193"));
			sql.Append("," + MapColumn("P1856_13_194"));
			sql.Append("," + MapColumn("P1856_13_196"));
			sql.Append("," + MapColumn("P1856_13_197"));
			sql.Append("," + MapColumn("P1856_13_198"));
			sql.Append("," + MapColumn("P1856_13_199"));
			sql.Append("," + MapColumn("P1856_13_203"));
			sql.Append("," + MapColumn("P1856_13_206"));
			sql.Append("," + MapColumn("P1856_13_207"));
			sql.Append("," + MapColumn("P1856_13_208"));
			sql.Append("," + MapColumn("P1856_13_264"));
			sql.Append("," + MapColumn("P1856_13_310"));
			sql.Append("," + MapColumn("P1856_13_436"));
			sql.Append("," + MapColumn("P1856_13_437"));
			sql.Append("," + MapColumn("P1856_13_438"));
			sql.Append("," + MapColumn("P1856_13_448"));
			sql.Append("," + MapColumn("P1856_13_449"));
			sql.Append("," + MapColumn("P1856_13_450"));
			sql.Append("," + MapColumn("P1856_13_451"));
			sql.Append("," + MapColumn("P1856_13_454"));
			sql.Append("," + MapColumn("P1856_13_455"));
			sql.Append("," + MapColumn("P1856_13_456"));
			sql.Append("," + MapColumn("P1856_13_457"));
			// No language filter applies here, so Get returns a row even if the current Lang is
			// not in its P1856_13_472 list.
			sql.Append(" FROM " + MapTable("O1856_13"));

			// A Guid id matches P1856_13_155; an int or any other value is compared to
			// P1856_13_156.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1856_13_155") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_13_155", MapType("P1856_13_155")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1856_13_156") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_13_156", MapType("P1856_13_156")).Value = id;
			}

			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			// With no match the reader is closed and null returned; callers tell 'not found' by
			// null, not by an empty dictionary.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			// Read is called once, as TOP 1 allows at most one row.
			DataReader.Read();

			// The index i walks the forty values in SELECT order; this key list must stay in the
			// same order as the appended columns, or values land under the wrong keys.
			int i=0;
			item["P1856_13_155"] = DataReader[i++];
			item["P1856_13_156"] = DataReader[i++];
			item["P1856_13_157"] = DataReader[i++];
			item["P1856_13_435"] = DataReader[i++];
			item["P1856_13_158"] = DataReader[i++];
			item["P1856_13_159"] = DataReader[i++];
			item["P1856_13_168"] = DataReader[i++];
			item["P1856_13_169"] = DataReader[i++];
			item["P1856_13_172"] = DataReader[i++];
			item["P1856_13_173"] = DataReader[i++];
			item["P1856_13_185"] = DataReader[i++];
			item["P1856_13_187"] = DataReader[i++];
			item["P1856_13_188"] = DataReader[i++];
			item["P1856_13_189"] = DataReader[i++];
			item["P1856_13_190"] = DataReader[i++];
			item["P1856_13_191"] = DataReader[i++];
			item["P1856_13_192"] = DataReader[i++];
			item["P1856_13_193"] = DataReader[i++];
			item["P1856_13_194"] = DataReader[i++];
			item["P1856_13_196"] = DataReader[i++];
			item["P1856_13_197"] = DataReader[i++];
			item["P1856_13_198"] = DataReader[i++];
			item["P1856_13_199"] = DataReader[i++];
			item["P1856_13_203"] = DataReader[i++];
			item["P1856_13_206"] = DataReader[i++];
			item["P1856_13_207"] = DataReader[i++];
			item["P1856_13_208"] = DataReader[i++];
			item["P1856_13_264"] = DataReader[i++];
			item["P1856_13_310"] = DataReader[i++];
			item["P1856_13_436"] = DataReader[i++];
			item["P1856_13_437"] = DataReader[i++];
			item["P1856_13_438"] = DataReader[i++];
			item["P1856_13_448"] = DataReader[i++];
			item["P1856_13_449"] = DataReader[i++];
			item["P1856_13_450"] = DataReader[i++];
			item["P1856_13_451"] = DataReader[i++];
			item["P1856_13_454"] = DataReader[i++];
			item["P1856_13_455"] = DataReader[i++];
			item["P1856_13_456"] = DataReader[i++];
			item["P1856_13_457"] = DataReader[i++];

			DataReader.Close();
			return item;
		}

		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// Overwrites P1856_13_472 in the caller's dictionary with just the current language,
			// e.g. '|en|'; a value supplied by the caller for it is discarded.
			item["P1856_13_472"] = "|" + Lang + "|";
			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			// The INSERT's column and value lists come from item, so item's keys determine which
			// columns are written.
			PrepareParameters(cols, vals, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_13") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_13_156", MapType("P1856_13_156")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_13_472") + " FROM " + MapTable("O1856_13") + " WHERE " + MapColumn("P1856_13_156") + "=?";
			// For an id with no row, ExecuteScalar returns null, the ToString call throws and no
			// UPDATE is attempted.
			string langs = Command.ExecuteScalar().ToString();
			// Both delimiters are part of the search, so Lang 'en' is not found inside
			// '|en-gb|fr|', which becomes '|en-gb|fr|en|'; the addition goes into changes and is
			// written by the same UPDATE as the caller's fields.
			if (!langs.Contains("|" + Lang + "|"))
				changes["P1856_13_472"] = langs + Lang + "|";

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_13") + " SET ");

			// Cleared again because the earlier SELECT left its id parameter in the list, where it
			// would bind to the first SET placeholder.
			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// Bound last to match the WHERE placeholder that follows the SET list.
			Command.Parameters.Add("@P1856_13_156", MapType("P1856_13_156")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1856_13_156") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes by inner ID only; an id with no row affects nothing and raises no error.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_13_156", MapType("P1856_13_156")).Value = id;

			StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_13") + " WHERE " + MapColumn("P1856_13_156") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			// Table columns use logical names and MapCSType types, matching the keys Get puts in
			// its dictionary.
			dt.Columns.Add("P1856_13_155", MapCSType("P1856_13_155"));
			dt.Columns.Add("P1856_13_156", MapCSType("P1856_13_156"));
			dt.Columns.Add("P1856_13_157", MapCSType("P1856_13_157"));
			dt.Columns.Add("P1856_13_435", MapCSType("P1856_13_435"));
			dt.Columns.Add("P1856_13_158", MapCSType("P1856_13_158"));
			dt.Columns.Add("P1856_13_159", MapCSType("P1856_13_159"));
			dt.Columns.Add("P1856_13_168", MapCSType("P1856_13_168"));
			dt.Columns.Add("P1856_13_169", MapCSType("P1856_13_169"));
			dt.Columns.Add("P1856_13_172", MapCSType("P1856_13_172"));
			dt.Columns.Add("P1856_13_173", MapCSType("P1856_13_173"));
			dt.Columns.Add("P1856_13_185", MapCSType("P1856_13_185"));
			dt.Columns.Add("P1856_13_187", MapCSType("P1856_13_187"));
			dt.Columns.Add("P1856_13_188", MapCSType("P1856_13_188"));
			dt.Columns.Add("P1856_13_189", MapCSType("P1856_13_189"));
			dt.Columns.Add("P1856_13_190", MapCSType("P1856_13_190"));
			dt.Columns.Add("P1856_13_191", MapCSType("P1856_13_191"));
			dt.Columns.Add("P1856_13_192", MapCSType("P1856_13_192"));
			dt.Columns.Add("P1856_13_193", MapCSType("P1856_13_193"));
			dt.Columns.Add("P1856_13_194", MapCSType("P1856_13_194"));
			dt.Columns.Add("P1856_13_196", MapCSType("P1856_13_196"));
			dt.Columns.Add("P1856_13_197", MapCSType("P1856_13_197"));
			dt.Columns.Add("P1856_13_198", MapCSType("P1856_13_198"));
			dt.Columns.Add("P1856_13_199", MapCSType("P1856_13_199"));
			dt.Columns.Add("P1856_13_203", MapCSType("P1856_13_203"));
			dt.Columns.Add("P1856_13_206", MapCSType("P1856_13_206"));
			dt.Columns.Add("P1856_13_207", MapCSType("P1856_13_207"));
			dt.Columns.Add("P1856_13_208", MapCSType("P1856_13_208"));
			dt.Columns.Add("P1856_13_264", MapCSType("P1856_13_264"));
			dt.Columns.Add("P1856_13_310", MapCSType("P1856_13_310"));
			dt.Columns.Add("P1856_13_436", MapCSType("P1856_13_436"));
			dt.Columns.Add("P1856_13_437", MapCSType("P1856_13_437"));
			dt.Columns.Add("P1856_13_438", MapCSType("P1856_13_438"));
			dt.Columns.Add("P1856_13_448", MapCSType("P1856_13_448"));
			dt.Columns.Add("P1856_13_449", MapCSType("P1856_13_449"));
			dt.Columns.Add("P1856_13_450", MapCSType("P1856_13_450"));
			dt.Columns.Add("P1856_13_451", MapCSType("P1856_13_451"));
			dt.Columns.Add("P1856_13_454", MapCSType("P1856_13_454"));
			dt.Columns.Add("P1856_13_455", MapCSType("P1856_13_455"));
			dt.Columns.Add("P1856_13_456", MapCSType("P1856_13_456"));
			dt.Columns.Add("P1856_13_457", MapCSType("P1856_13_457"));

			// Cleared before the WHERE is built so parameters from an earlier call on the shared
			// Command do not bind to placeholders here.
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// A caller condition is joined with AND inside parentheses, so an OR in it cannot
			// escape the language filter.
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1856_13_472 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				// ParseCondition receives the full builder, including the unmapped P1856_13_472
				// name written two lines up; the no-condition branch maps that column itself with
				// MapColumn.
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_13_472") + " LIKE '%|" + Lang + "|%'");
			// A given sort goes through ParseSort; otherwise rows come by inner ID, highest first.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_13_156") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// When either page or pageSize is not positive, no TOP is added and the whole filtered
			// set is read.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);

			sql.Append(" " + MapColumn("P1856_13_155"));
			sql.Append("," + MapColumn("P1856_13_156"));
			sql.Append("," + MapColumn("P1856_13_157"));
			sql.Append("," + MapColumn("P1856_13_435"));
			sql.Append("," + MapColumn("P1856_13_158"));
			sql.Append("," + MapColumn("P1856_13_159"));
			sql.Append("," + MapColumn("P1856_13_168"));
			sql.Append("," + MapColumn("P1856_13_169"));
			sql.Append("," + MapColumn("P1856_13_172"));
			sql.Append("," + MapColumn("P1856_13_173"));
			sql.Append("," + MapColumn("P1856_13_185"));
			sql.Append("," + MapColumn("P1856_13_187"));
			sql.Append("," + MapColumn("P1856_13_188"));
			sql.Append("," + MapColumn("P1856_13_189"));
			sql.Append("," + MapColumn("P1856_13_190"));
			sql.Append("," + MapColumn("P1856_13_191"));
			sql.Append("," + MapColumn("P1856_13_192"));
			sql.Append("," + MapColumn("P1856_13_193"));
			sql.Append("," + MapColumn("P1856_13_194"));
			sql.Append("," + MapColumn("P1856_13_196"));
			sql.Append("," + MapColumn("P1856_13_197"));
			sql.Append("," + MapColumn("P1856_13_198"));
			sql.Append("," + MapColumn("P1856_13_199"));
			sql.Append("," + MapColumn("P1856_13_203"));
			sql.Append("," + MapColumn("P1856_13_206"));
			sql.Append("," + MapColumn("P1856_13_207"));
			sql.Append("," + MapColumn("P1856_13_208"));
			sql.Append("," + MapColumn("P1856_13_264"));
			sql.Append("," + MapColumn("P1856_13_310"));
			sql.Append("," + MapColumn("P1856_13_436"));
			sql.Append("," + MapColumn("P1856_13_437"));
			sql.Append("," + MapColumn("P1856_13_438"));
			sql.Append("," + MapColumn("P1856_13_448"));
			sql.Append("," + MapColumn("P1856_13_449"));
			sql.Append("," + MapColumn("P1856_13_450"));
			sql.Append("," + MapColumn("P1856_13_451"));
			sql.Append("," + MapColumn("P1856_13_454"));
			sql.Append("," + MapColumn("P1856_13_455"));
			sql.Append("," + MapColumn("P1856_13_456"));
			sql.Append("," + MapColumn("P1856_13_457"));
			sql.Append(" FROM " + MapTable("O1856_13"));
			// where and sort are joined as plain strings, so sort must start with its own ' ORDER
			// BY', which both branches above provide.
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();

			int k = 0;
			int i = 0;
			// start counts the rows of earlier pages: page 4 with pageSize 25 gives TOP 100 and
			// start 75, leaving rows 76 to 100.
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// pageSize -1 returns all rows: no TOP, no skipping and no early stop.
				if (pageSize != -1)
				{
					if (k < start)
					{
						k++;
						continue;
					}
					// Checked after skipping, so the loop ends on the first row beyond a full
					// page; with TOP the reader usually runs out at that point anyway.
					if (i == pageSize)
						break;
				}

				DataRow row = dt.NewRow();

				// j restarts at zero for each row and follows the same column order as the SELECT
				// list.
				int j = 0;
				row["P1856_13_155"] = DataReader[j++];
				row["P1856_13_156"] = DataReader[j++];
				row["P1856_13_157"] = DataReader[j++];
				row["P1856_13_435"] = DataReader[j++];
				row["P1856_13_158"] = DataReader[j++];
				row["P1856_13_159"] = DataReader[j++];
				row["P1856_13_168"] = DataReader[j++];
				row["P1856_13_169"] = DataReader[j++];
				row["P1856_13_172"] = DataReader[j++];
				row["P1856_13_173"] = DataReader[j++];
				row["P1856_13_185"] = DataReader[j++];
				row["P1856_13_187"] = DataReader[j++];
				row["P1856_13_188"] = DataReader[j++];
				row["P1856_13_189"] = DataReader[j++];
				row["P1856_13_190"] = DataReader[j++];
				row["P1856_13_191"] = DataReader[j++];
				row["P1856_13_192"] = DataReader[j++];
				row["P1856_13_193"] = DataReader[j++];
				row["P1856_13_194"] = DataReader[j++];
				row["P1856_13_196"] = DataReader[j++];
				row["P1856_13_197"] = DataReader[j++];
				row["P1856_13_198"] = DataReader[j++];
				row["P1856_13_199"] = DataReader[j++];
				row["P1856_13_203"] = DataReader[j++];
				row["P1856_13_206"] = DataReader[j++];
				row["P1856_13_207"] = DataReader[j++];
				row["P1856_13_208"] = DataReader[j++];
				row["P1856_13_264"] = DataReader[j++];
				row["P1856_13_310"] = DataReader[j++];
				row["P1856_13_436"] = DataReader[j++];
				row["P1856_13_437"] = DataReader[j++];
				row["P1856_13_438"] = DataReader[j++];
				row["P1856_13_448"] = DataReader[j++];
				row["P1856_13_449"] = DataReader[j++];
				row["P1856_13_450"] = DataReader[j++];
				row["P1856_13_451"] = DataReader[j++];
				row["P1856_13_454"] = DataReader[j++];
				row["P1856_13_455"] = DataReader[j++];
				row["P1856_13_456"] = DataReader[j++];
				row["P1856_13_457"] = DataReader[j++];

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
				where.Append(" WHERE P1856_13_472 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
				where.Append(" WHERE " + MapColumn("P1856_13_472") + " LIKE '%|" + Lang + "|%'");
			// Uses the same WHERE rules as List, so page counts computed from it agree with what
			// List returns; COUNT(*) ignores sorting and paging.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_13") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
