/*
 * OLE DB data access for order rows in the table mapped from O1580_11; the nested Detail class
 * serves the detail table the same way. Each query method clears the shared Command's parameters,
 * builds SQL from logical names run through MapColumn, MapTable and MapType, and executes it. OLE
 * DB binds ? placeholders by position, so parameters must be added in placeholder order. A row is
 * addressed either by its Guid column P1580_11_108 or by its inner ID column P1580_11_109.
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
	public partial class Order : OleDbBase, IOrder, IDalBase
	{
		/// <summary>
		/// Maps a Guid to the row's P1580_11_109 value. ExecuteScalar returns null when no row has
		/// that Guid, and the method then returns 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_11_108", MapType("P1580_11_108")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1580_11_109") + " FROM " + MapTable("O1580_11")
				+ " WHERE " + MapColumn("P1580_11_108") + "=?";

			object value = Command.ExecuteScalar();
			if (value == null)
				return 0;
			return (int)value;
		}

		/// <summary>
		/// Inverse lookup: takes an inner ID and returns the row's P1580_11_108, or Guid.Empty when
		/// no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_11_109", MapType("P1580_11_109")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1580_11_108") + " FROM " + MapTable("O1580_11")
				+ " WHERE " + MapColumn("P1580_11_109") + "=?";

			object value = Command.ExecuteScalar();
			if (value == null)
				return Guid.Empty;
			return (Guid)value;
		}

		/// <summary>
		/// Fetches one order as a map keyed by logical column name, or null when no row matches.
		/// The map holds exactly the columns appended to the SELECT below.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> map = new Dictionary<string, object>();

			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1580_11_108"));
			sql.Append("," + MapColumn("P1580_11_109"));
			sql.Append("," + MapColumn("P1580_11_110"));
			sql.Append("," + MapColumn("P1580_11_111"));
			sql.Append("," + MapColumn("P1580_11_112"));
			sql.Append("," + MapColumn("P1580_11_113"));
			sql.Append("," + MapColumn("P1580_11_114"));
			sql.Append("," + MapColumn("P1580_11_115"));
			sql.Append("," + MapColumn("P1580_11_116"));
			sql.Append("," + MapColumn("P1580_11_117"));
			sql.Append("," + MapColumn("P1580_11_118"));
			sql.Append("," + MapColumn("P1580_11_119"));
			sql.Append("," + MapColumn("P1580_11_120"));
			sql.Append("," + MapColumn("P1580_11_121"));
			sql.Append("," + MapColumn("P1580_11_122"));
			sql.Append("," + MapColumn("P1580_11_123"));
			sql.Append("," + MapColumn("P1580_11_124"));
			sql.Append("," + MapColumn("P1580_11_125"));
			sql.Append("," + MapColumn("P1580_11_127"));
			sql.Append("," + MapColumn("P1580_11_128"));
			sql.Append("," + MapColumn("P1580_11_129"));
			sql.Append("," + MapColumn("P1580_11_130"));
			sql.Append("," + MapColumn("P1580_11_131"));
			sql.Append("," + MapColumn("P1580_11_132"));
			sql.Append("," + MapColumn("P1580_11_133"));
			sql.Append("," + MapColumn("P1580_11_159"));
			sql.Append("," + MapColumn("P1580_11_160"));
			sql.Append("," + MapColumn("P1580_11_161"));
			sql.Append("," + MapColumn("P1580_11_174"));
			sql.Append("," + MapColumn("P1580_11_175"));
			sql.Append("," + MapColumn("P1580_11_212"));
			sql.Append("," + MapColumn("P1580_11_213"));
			sql.Append("," + MapColumn("P1580_11_214"));
			sql.Append("," + MapColumn("P1580_11_215"));
			sql.Append("," + MapColumn("P1580_11_216"));
			sql.Append("," + MapColumn("P1580_11_217"));
			sql.Append("," + MapColumn("P1580_11_218"));
			sql.Append("," + MapColumn("P1580_11_219"));
			sql.Append("," + MapColumn("P1580_11_220"));
			sql.Append("," + MapColumn("P1580_11_226"));
			sql.Append("," + MapColumn("P1580_11_227"));
			sql.Append("," + MapColumn("P1580_11_243"));
			sql.Append("," + MapColumn("P1580_11_261"));
			sql.Append("," + MapColumn("P1580_11_262"));
			sql.Append("," + MapColumn("P1580_11_263"));
			sql.Append(" FROM " + MapTable("O1580_11"));
			// The runtime type of id picks the key column. A boxed Guid searches P1580_11_108,
			// while an int or any other value searches P1580_11_109. Example: Get(42) filters on
			// the inner ID, and Get(someGuid) filters on the Guid column.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1580_11_108") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_11_108", MapType("P1580_11_108")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1580_11_109") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_11_109", MapType("P1580_11_109")).Value = id;
			}

			Command.CommandText = sql.ToString();
			// DataReader is a shared member. Every path below closes it before returning, so the
			// shared Command can run the next query.
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Columns are read by position with i++, so this sequence must stay in the same order
			// as the SELECT list above. A mismatch silently stores values under the wrong keys.
			int i = 0;
			map["P1580_11_108"] = DataReader[i++];
			map["P1580_11_109"] = DataReader[i++];
			map["P1580_11_110"] = DataReader[i++];
			map["P1580_11_111"] = DataReader[i++];
			// A DBNull in P1580_11_112 is replaced by Guid.Empty, so callers can cast this entry
			// to Guid without a null check. DataReader[i] is read twice here, so i is advanced in
			// a separate statement rather than by i++.
			map["P1580_11_112"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i]; i++;
			map["P1580_11_113"] = DataReader[i++];
			map["P1580_11_114"] = DataReader[i++];
			map["P1580_11_115"] = DataReader[i++];
			map["P1580_11_116"] = DataReader[i++];
			map["P1580_11_117"] = DataReader[i++];
			map["P1580_11_118"] = DataReader[i++];
			map["P1580_11_119"] = DataReader[i++];
			map["P1580_11_120"] = DataReader[i++];
			map["P1580_11_121"] = DataReader[i++];
			map["P1580_11_122"] = DataReader[i++];
			map["P1580_11_123"] = DataReader[i++];
			map["P1580_11_124"] = DataReader[i++];
			map["P1580_11_125"] = DataReader[i++];
			map["P1580_11_127"] = DataReader[i++];
			map["P1580_11_128"] = DataReader[i++];
			map["P1580_11_129"] = DataReader[i++];
			map["P1580_11_130"] = DataReader[i++];
			map["P1580_11_131"] = DataReader[i++];
			map["P1580_11_132"] = DataReader[i++];
			map["P1580_11_133"] = DataReader[i++];
			map["P1580_11_159"] = DataReader[i++];
			map["P1580_11_160"] = DataReader[i++];
			map["P1580_11_161"] = DataReader[i++];
			map["P1580_11_174"] = DataReader[i++];
			map["P1580_11_175"] = DataReader[i++];
			map["P1580_11_212"] = DataReader[i++];
			map["P1580_11_213"] = DataReader[i++];
			map["P1580_11_214"] = DataReader[i++];
			map["P1580_11_215"] = DataReader[i++];
			map["P1580_11_216"] = DataReader[i++];
			map["P1580_11_217"] = DataReader[i++];
			map["P1580_11_218"] = DataReader[i++];
			map["P1580_11_219"] = DataReader[i++];
			map["P1580_11_220"] = DataReader[i++];
			map["P1580_11_226"] = DataReader[i++];
			map["P1580_11_227"] = DataReader[i++];
			map["P1580_11_243"] = DataReader[i++];
			map["P1580_11_261"] = DataReader[i++];
			map["P1580_11_262"] = DataReader[i++];
			map["P1580_11_263"] = DataReader[i++];

			DataReader.Close();
			return map;
		}

		/// <summary>
		/// Inserts one order. PrepareParameters receives the empty column and placeholder builders
		/// plus item, and their contents become the column and VALUES lists of the INSERT.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			StringBuilder fields = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(fields, vals, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1580_11") + "(" + fields + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the order with inner ID id. PrepareParameters adds the SET parameters first and
		/// the ID parameter is added afterwards, matching the order of the ? placeholders in SET
		/// and then WHERE. Appending WHERE before PrepareParameters ran would misalign them.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_11") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1580_11_109", MapType("P1580_11_109")).Value = id;
			sql.Append(" WHERE " + MapColumn("P1580_11_109") + "=?");

			Command.CommandText = sql.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes by inner ID; a non-matching id simply affects no rows.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1580_11_109", MapType("P1580_11_109")).Value = id;

			Command.CommandText = "DELETE FROM " + MapTable("O1580_11") + " WHERE " + MapColumn("P1580_11_109") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of orders as a DataTable. The table's columns use the logical names
		/// with types from MapCSType, so readers of the result never see the mapped physical column
		/// names.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable table = new DataTable();
			table.Columns.Add("P1580_11_108", MapCSType("P1580_11_108"));
			table.Columns.Add("P1580_11_109", MapCSType("P1580_11_109"));
			table.Columns.Add("P1580_11_110", MapCSType("P1580_11_110"));
			table.Columns.Add("P1580_11_111", MapCSType("P1580_11_111"));
			table.Columns.Add("P1580_11_112", MapCSType("P1580_11_112"));
			table.Columns.Add("P1580_11_113", MapCSType("P1580_11_113"));
			table.Columns.Add("P1580_11_114", MapCSType("P1580_11_114"));
			table.Columns.Add("P1580_11_115", MapCSType("P1580_11_115"));
			table.Columns.Add("P1580_11_116", MapCSType("P1580_11_116"));
			table.Columns.Add("P1580_11_117", MapCSType("P1580_11_117"));
			table.Columns.Add("P1580_11_118", MapCSType("P1580_11_118"));
			table.Columns.Add("P1580_11_119", MapCSType("P1580_11_119"));
			table.Columns.Add("P1580_11_120", MapCSType("P1580_11_120"));
			table.Columns.Add("P1580_11_121", MapCSType("P1580_11_121"));
			table.Columns.Add("P1580_11_122", MapCSType("P1580_11_122"));
			table.Columns.Add("P1580_11_123", MapCSType("P1580_11_123"));
			table.Columns.Add("P1580_11_124", MapCSType("P1580_11_124"));
			table.Columns.Add("P1580_11_125", MapCSType("P1580_11_125"));
			table.Columns.Add("P1580_11_127", MapCSType("P1580_11_127"));
			table.Columns.Add("P1580_11_128", MapCSType("P1580_11_128"));
			table.Columns.Add("P1580_11_129", MapCSType("P1580_11_129"));
			table.Columns.Add("P1580_11_130", MapCSType("P1580_11_130"));
			table.Columns.Add("P1580_11_131", MapCSType("P1580_11_131"));
			table.Columns.Add("P1580_11_132", MapCSType("P1580_11_132"));
			table.Columns.Add("P1580_11_133", MapCSType("P1580_11_133"));
			table.Columns.Add("P1580_11_159", MapCSType("P1580_11_159"));
			table.Columns.Add("P1580_11_160", MapCSType("P1580_11_160"));
			table.Columns.Add("P1580_11_161", MapCSType("P1580_11_161"));
			table.Columns.Add("P1580_11_174", MapCSType("P1580_11_174"));
			table.Columns.Add("P1580_11_175", MapCSType("P1580_11_175"));
			table.Columns.Add("P1580_11_212", MapCSType("P1580_11_212"));
			table.Columns.Add("P1580_11_213", MapCSType("P1580_11_213"));
			table.Columns.Add("P1580_11_214", MapCSType("P1580_11_214"));
			table.Columns.Add("P1580_11_215", MapCSType("P1580_11_215"));
			table.Columns.Add("P1580_11_216", MapCSType("P1580_11_216"));
			table.Columns.Add("P1580_11_217", MapCSType("P1580_11_217"));
			table.Columns.Add("P1580_11_218", MapCSType("P1580_11_218"));
			table.Columns.Add("P1580_11_219", MapCSType("P1580_11_219"));
			table.Columns.Add("P1580_11_220", MapCSType("P1580_11_220"));
			table.Columns.Add("P1580_11_226", MapCSType("P1580_11_226"));
			table.Columns.Add("P1580_11_227", MapCSType("P1580_11_227"));
			table.Columns.Add("P1580_11_243", MapCSType("P1580_11_243"));
			table.Columns.Add("P1580_11_261", MapCSType("P1580_11_261"));
			table.Columns.Add("P1580_11_262", MapCSType("P1580_11_262"));
			table.Columns.Add("P1580_11_263", MapCSType("P1580_11_263"));

			// Parameters are cleared before ParseCondition gets the WHERE text, so nothing from an
			// earlier call leaks into this query. A non-empty condition is wrapped in parentheses
			// before WHERE is prepended.
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE (" + condition + ")");
				ParseCondition(where, "");
			}

			// A caller's sort string is passed through ParseSort. Without one, the newest inner
			// IDs come first through P1580_11_109 descending, which keeps paging stable between
			// calls.
			if (!String.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + "" + MapColumn("P1580_11_109") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// TOP caps the fetch at the rows up to the end of the requested page. Example: page 2
			// and pageSize 5 give TOP 10. If either value is zero or negative, no TOP is added and
			// the reader walks the whole result.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
			sql.Append(" " + MapColumn("P1580_11_108"));
			sql.Append("," + MapColumn("P1580_11_109"));
			sql.Append("," + MapColumn("P1580_11_110"));
			sql.Append("," + MapColumn("P1580_11_111"));
			sql.Append("," + MapColumn("P1580_11_112"));
			sql.Append("," + MapColumn("P1580_11_113"));
			sql.Append("," + MapColumn("P1580_11_114"));
			sql.Append("," + MapColumn("P1580_11_115"));
			sql.Append("," + MapColumn("P1580_11_116"));
			sql.Append("," + MapColumn("P1580_11_117"));
			sql.Append("," + MapColumn("P1580_11_118"));
			sql.Append("," + MapColumn("P1580_11_119"));
			sql.Append("," + MapColumn("P1580_11_120"));
			sql.Append("," + MapColumn("P1580_11_121"));
			sql.Append("," + MapColumn("P1580_11_122"));
			sql.Append("," + MapColumn("P1580_11_123"));
			sql.Append("," + MapColumn("P1580_11_124"));
			sql.Append("," + MapColumn("P1580_11_125"));
			sql.Append("," + MapColumn("P1580_11_127"));
			sql.Append("," + MapColumn("P1580_11_128"));
			sql.Append("," + MapColumn("P1580_11_129"));
			sql.Append("," + MapColumn("P1580_11_130"));
			sql.Append("," + MapColumn("P1580_11_131"));
			sql.Append("," + MapColumn("P1580_11_132"));
			sql.Append("," + MapColumn("P1580_11_133"));
			sql.Append("," + MapColumn("P1580_11_159"));
			sql.Append("," + MapColumn("P1580_11_160"));
			sql.Append("," + MapColumn("P1580_11_161"));
			sql.Append("," + MapColumn("P1580_11_174"));
			sql.Append("," + MapColumn("P1580_11_175"));
			sql.Append("," + MapColumn("P1580_11_212"));
			sql.Append("," + MapColumn("P1580_11_213"));
			sql.Append("," + MapColumn("P1580_11_214"));
			sql.Append("," + MapColumn("P1580_11_215"));
			sql.Append("," + MapColumn("P1580_11_216"));
			sql.Append("," + MapColumn("P1580_11_217"));
			sql.Append("," + MapColumn("P1580_11_218"));
			sql.Append("," + MapColumn("P1580_11_219"));
			sql.Append("," + MapColumn("P1580_11_220"));
			sql.Append("," + MapColumn("P1580_11_226"));
			sql.Append("," + MapColumn("P1580_11_227"));
			sql.Append("," + MapColumn("P1580_11_243"));
			sql.Append("," + MapColumn("P1580_11_261"));
			sql.Append("," + MapColumn("P1580_11_262"));
			sql.Append("," + MapColumn("P1580_11_263"));
			sql.Append(" FROM " + MapTable("O1580_11"));
			sql.Append(where + sort);

			Command.CommandText = sql.ToString();
			// r counts skipped rows and n counts kept rows. from is the number of rows before the
			// page: page 2 and pageSize 5 give from = 5, so rows 6 to 10 are kept.
			int r = 0, n = 0;
			int from = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 bypasses skipping and the cap and returns every matching row.
				// Other values go through the checks below; with page 0 and pageSize 10, from is
				// -10, nothing is skipped and the first 10 rows are kept.
				if (pageSize != -1)
				{
					if (r < from)
					{
						r++;
						continue;
					}
					// Stops as soon as a full page has been collected. With pageSize 0, this fires
					// on the first row and an empty table is returned.
					if (n == pageSize)
						break;
				}

				DataRow row = table.NewRow();
				int i = 0;
				row["P1580_11_108"] = DataReader[i++];
				row["P1580_11_109"] = DataReader[i++];
				row["P1580_11_110"] = DataReader[i++];
				row["P1580_11_111"] = DataReader[i++];
				// Same substitution as in Get: a DBNull P1580_11_112 is stored as Guid.Empty, so
				// the column is never null in the returned table.
				row["P1580_11_112"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i]; i++;
				row["P1580_11_113"] = DataReader[i++];
				row["P1580_11_114"] = DataReader[i++];
				row["P1580_11_115"] = DataReader[i++];
				row["P1580_11_116"] = DataReader[i++];
				row["P1580_11_117"] = DataReader[i++];
				row["P1580_11_118"] = DataReader[i++];
				row["P1580_11_119"] = DataReader[i++];
				row["P1580_11_120"] = DataReader[i++];
				row["P1580_11_121"] = DataReader[i++];
				row["P1580_11_122"] = DataReader[i++];
				row["P1580_11_123"] = DataReader[i++];
				row["P1580_11_124"] = DataReader[i++];
				row["P1580_11_125"] = DataReader[i++];
				row["P1580_11_127"] = DataReader[i++];
				row["P1580_11_128"] = DataReader[i++];
				row["P1580_11_129"] = DataReader[i++];
				row["P1580_11_130"] = DataReader[i++];
				row["P1580_11_131"] = DataReader[i++];
				row["P1580_11_132"] = DataReader[i++];
				row["P1580_11_133"] = DataReader[i++];
				row["P1580_11_159"] = DataReader[i++];
				row["P1580_11_160"] = DataReader[i++];
				row["P1580_11_161"] = DataReader[i++];
				row["P1580_11_174"] = DataReader[i++];
				row["P1580_11_175"] = DataReader[i++];
				row["P1580_11_212"] = DataReader[i++];
				row["P1580_11_213"] = DataReader[i++];
				row["P1580_11_214"] = DataReader[i++];
				row["P1580_11_215"] = DataReader[i++];
				row["P1580_11_216"] = DataReader[i++];
				row["P1580_11_217"] = DataReader[i++];
				row["P1580_11_218"] = DataReader[i++];
				row["P1580_11_219"] = DataReader[i++];
				row["P1580_11_220"] = DataReader[i++];
				row["P1580_11_226"] = DataReader[i++];
				row["P1580_11_227"] = DataReader[i++];
				row["P1580_11_243"] = DataReader[i++];
				row["P1580_11_261"] = DataReader[i++];
				row["P1580_11_262"] = DataReader[i++];
				row["P1580_11_263"] = DataReader[i++];
				table.Rows.Add(row);
				n++;
			}
			// The reader is closed after the loop, including after the early break, so the shared
			// Command is free for the next call.
			DataReader.Close();

			return table;
		}

		/// <summary>
		/// Uses the same condition handling as List but without sort or paging. For any condition,
		/// the count matches the total rows List pages through. Convert.ToInt32 turns the scalar
		/// COUNT result into an int.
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

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_11") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// Explicit IDalBase implementations forward to the members inherited from OleDbBase, so
		/// code holding an IDalBase reference reads and sets the same Manager, Lang and CheckRight.
		/// </summary>
		IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
		string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
		bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }
	}
}
