/*
 * Reads and writes rows of table O1856_30 through the inherited OleDb Command, with names passed
 * through MapTable and MapColumn. Rows can be found by the Guid column P1856_30_209 or by the
 * integer column P1856_30_210. Delete can also remove rows that match a pair of Guids in
 * P1856_30_211 and P1856_30_213. Each method clears the shared command's parameters before binding
 * its own and closes any reader it opens. The bar-delimited P1856_30_473 column links a row to
 * Lang values: Add sets it, Modify adds the current Lang when it is missing, and List and
 * GetRecordCount only return rows that carry it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Order
	{
		public class Detail : OleDbBase, ElleRex.GoodsModule.Dal.Order.IDetail
		{
			/// <summary>
			/// Maps a Guid in P1856_30_209 to its integer P1856_30_210. The result is 0 when no row
			/// matches, because ExecuteScalar returns null.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_30_209", MapType("P1856_30_209")).Value = guid;

				Command.CommandText = "SELECT " + MapColumn("P1856_30_210") + " FROM " + MapTable("O1856_30") + " WHERE " + MapColumn("P1856_30_209") + "=?";
				object val = Command.ExecuteScalar();
				if (val == null)
					return 0;
				return (int)val;
			}

			/// <summary>
			/// Maps an integer key back to its Guid, and returns Guid.Empty when no row matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_30_210", MapType("P1856_30_210")).Value = id;

				Command.CommandText = "SELECT " + MapColumn("P1856_30_209") + " FROM " + MapTable("O1856_30") + " WHERE " + MapColumn("P1856_30_210") + "=?";
				object val = Command.ExecuteScalar();
				if (val == null)
					return Guid.Empty;
				return (Guid)val;
			}

			/// <summary>
			/// Returns the row as a dictionary keyed by the unmapped column names, or null when
			/// nothing matches. A Guid id matches on P1856_30_209, and any other value matches on
			/// P1856_30_210.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				StringBuilder sql = new StringBuilder("SELECT TOP 1");

				// The select list is not in numeric order (218 comes before 215, and 313 comes
				// before 216). The index reads below copy this exact sequence, so the two lists
				// must be changed together.
				sql.Append(" " + MapColumn("P1856_30_209"));
				sql.Append("," + MapColumn("P1856_30_210"));
				sql.Append("," + MapColumn("P1856_30_211"));
				sql.Append("," + MapColumn("P1856_30_213"));
				sql.Append("," + MapColumn("P1856_30_214"));
				sql.Append("," + MapColumn("P1856_30_218"));
				sql.Append("," + MapColumn("P1856_30_215"));
				sql.Append("," + MapColumn("P1856_30_313"));
				sql.Append("," + MapColumn("P1856_30_216"));
				sql.Append("," + MapColumn("P1856_30_217"));
				sql.Append("," + MapColumn("P1856_30_349"));
				sql.Append("," + MapColumn("P1856_30_350"));
				sql.Append("," + MapColumn("P1856_30_351"));
				sql.Append("," + MapColumn("P1856_30_352"));
				sql.Append("," + MapColumn("P1856_30_225"));
				sql.Append("," + MapColumn("P1856_30_227"));
				sql.Append("," + MapColumn("P1856_30_265"));
				sql.Append(" FROM " + MapTable("O1856_30"));

				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1856_30_209") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_30_209", MapType("P1856_30_209")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1856_30_210") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_30_210", MapType("P1856_30_210")).Value = id;
				}

				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();

				// Each value is taken by position, so item["P1856_30_218"] holds the sixth
				// selected column; reordering either list would silently swap values.
				int i=0;
				item["P1856_30_209"] = DataReader[i++];
				item["P1856_30_210"] = DataReader[i++];
				item["P1856_30_211"] = DataReader[i++];
				item["P1856_30_213"] = DataReader[i++];
				item["P1856_30_214"] = DataReader[i++];
				item["P1856_30_218"] = DataReader[i++];
				item["P1856_30_215"] = DataReader[i++];
				item["P1856_30_313"] = DataReader[i++];
				item["P1856_30_216"] = DataReader[i++];
				item["P1856_30_217"] = DataReader[i++];
				item["P1856_30_349"] = DataReader[i++];
				item["P1856_30_350"] = DataReader[i++];
				item["P1856_30_351"] = DataReader[i++];
				item["P1856_30_352"] = DataReader[i++];
				item["P1856_30_225"] = DataReader[i++];
				item["P1856_30_227"] = DataReader[i++];
				item["P1856_30_265"] = DataReader[i++];

				DataReader.Close();
				return item;
			}

			/// <summary>
			/// Before inserting, writes the current Lang between bars into P1856_30_473, for
			/// example "|B|", replacing any value the caller put in item.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				Command.Parameters.Clear();
				item["P1856_30_473"] = "|" + Lang + "|";
				StringBuilder cols = new StringBuilder();
				StringBuilder vals = new StringBuilder();
				PrepareParameters(cols, vals, item);
				Command.CommandText = "INSERT INTO " + MapTable("O1856_30") + "(" + cols + ") VALUES(" + vals + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates the row with integer key id. The current language list is read first, and
			/// Lang is appended when missing, for example "|A|" becomes "|A|B|". This keeps the row
			/// visible to List for Lang.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_30_210", MapType("P1856_30_210")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1856_30_473") + " FROM " + MapTable("O1856_30") + " WHERE " + MapColumn("P1856_30_210") + "=?";
				string langs = Command.ExecuteScalar().ToString();
				if (!langs.Contains("|" + Lang + "|"))
					changes["P1856_30_473"] = langs + Lang + "|";

				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_30") + " SET ");

				// Clearing here removes the lookup's parameter, so the SET parameters from
				// PrepareParameters come first and the id added after them binds to the final
				// WHERE "?".
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);

				Command.Parameters.Add("@P1856_30_210", MapType("P1856_30_210")).Value = id;
				sql.Append(" WHERE " + MapColumn("P1856_30_210") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes the single row with this integer key; a key that does not exist deletes
			/// nothing.
			/// </summary>
			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_30_210", MapType("P1856_30_210")).Value = id;

				StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_30") + " WHERE " + MapColumn("P1856_30_210") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes every row where P1856_30_211 equals orderID and P1856_30_213 equals goodsID,
			/// which may be several rows or none.
			/// </summary>
			public void Delete(Guid orderID, Guid goodsID)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_30_211", MapType("P1856_30_211")).Value = orderID;
				// Parameters are added in the same order as the two placeholders in the statement,
				// because OleDb binds them by position.
				Command.Parameters.Add("@P1856_30_213", MapType("P1856_30_213")).Value = goodsID;

				StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_30") + " WHERE " + MapColumn("P1856_30_211") + "=? AND " + MapColumn("P1856_30_213") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Returns one page of rows as a DataTable typed through MapCSType. A pageSize of -1
			/// returns every row that matches. Otherwise rows up to page*pageSize are fetched with
			/// TOP and the first (page-1)*pageSize are dropped.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();

				dt.Columns.Add("P1856_30_209", MapCSType("P1856_30_209"));
				dt.Columns.Add("P1856_30_210", MapCSType("P1856_30_210"));
				dt.Columns.Add("P1856_30_211", MapCSType("P1856_30_211"));
				dt.Columns.Add("P1856_30_213", MapCSType("P1856_30_213"));
				dt.Columns.Add("P1856_30_214", MapCSType("P1856_30_214"));
				dt.Columns.Add("P1856_30_218", MapCSType("P1856_30_218"));
				dt.Columns.Add("P1856_30_215", MapCSType("P1856_30_215"));
				dt.Columns.Add("P1856_30_313", MapCSType("P1856_30_313"));
				dt.Columns.Add("P1856_30_216", MapCSType("P1856_30_216"));
				dt.Columns.Add("P1856_30_217", MapCSType("P1856_30_217"));
				dt.Columns.Add("P1856_30_349", MapCSType("P1856_30_349"));
				dt.Columns.Add("P1856_30_350", MapCSType("P1856_30_350"));
				dt.Columns.Add("P1856_30_351", MapCSType("P1856_30_351"));
				dt.Columns.Add("P1856_30_352", MapCSType("P1856_30_352"));
				dt.Columns.Add("P1856_30_225", MapCSType("P1856_30_225"));
				dt.Columns.Add("P1856_30_227", MapCSType("P1856_30_227"));
				dt.Columns.Add("P1856_30_265", MapCSType("P1856_30_265"));

				Command.Parameters.Clear();

				StringBuilder where = new StringBuilder();
				// Restricts rows to those tagged with the current Lang; any caller condition is
				// ANDed in parentheses, and the whole builder is then passed to ParseCondition.
				if (!string.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE P1856_30_473 LIKE '%|" + Lang + "|%' AND ");
					where.Append("(" + condition + ")");
					ParseCondition(where, "");
				}
				else
					where.Append(" WHERE " + MapColumn("P1856_30_473") + " LIKE '%|" + Lang + "|%'");
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "");
				else
					sort = " ORDER BY " + MapColumn("P1856_30_210") + " DESC";

				StringBuilder sql = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + page * pageSize);

				sql.Append(" " + MapColumn("P1856_30_209"));
				sql.Append("," + MapColumn("P1856_30_210"));
				sql.Append("," + MapColumn("P1856_30_211"));
				sql.Append("," + MapColumn("P1856_30_213"));
				sql.Append("," + MapColumn("P1856_30_214"));
				sql.Append("," + MapColumn("P1856_30_218"));
				sql.Append("," + MapColumn("P1856_30_215"));
				sql.Append("," + MapColumn("P1856_30_313"));
				sql.Append("," + MapColumn("P1856_30_216"));
				sql.Append("," + MapColumn("P1856_30_217"));
				sql.Append("," + MapColumn("P1856_30_349"));
				sql.Append("," + MapColumn("P1856_30_350"));
				sql.Append("," + MapColumn("P1856_30_351"));
				sql.Append("," + MapColumn("P1856_30_352"));
				sql.Append("," + MapColumn("P1856_30_225"));
				sql.Append("," + MapColumn("P1856_30_227"));
				sql.Append("," + MapColumn("P1856_30_265"));
				sql.Append(" FROM " + MapTable("O1856_30"));
				sql.Append(where + sort);

				Command.CommandText = sql.ToString();

				int k = 0;
				int i = 0;
				// For example, page 4 with pageSize 25 gives start 75, so the first 75 rows are
				// skipped and rows 76 to 100 are kept.
				int start = (page - 1) * pageSize;

				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// When pageSize is -1 the skipping and stopping are bypassed, so every row
					// read is copied.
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

					// Values are copied by index, so this order must match the SELECT list above,
					// including its out-of-order columns.
					int j = 0;
					row["P1856_30_209"] = DataReader[j++];
					row["P1856_30_210"] = DataReader[j++];
					row["P1856_30_211"] = DataReader[j++];
					row["P1856_30_213"] = DataReader[j++];
					row["P1856_30_214"] = DataReader[j++];
					row["P1856_30_218"] = DataReader[j++];
					row["P1856_30_215"] = DataReader[j++];
					row["P1856_30_313"] = DataReader[j++];
					row["P1856_30_216"] = DataReader[j++];
					row["P1856_30_217"] = DataReader[j++];
					row["P1856_30_349"] = DataReader[j++];
					row["P1856_30_350"] = DataReader[j++];
					row["P1856_30_351"] = DataReader[j++];
					row["P1856_30_352"] = DataReader[j++];
					row["P1856_30_225"] = DataReader[j++];
					row["P1856_30_227"] = DataReader[j++];
					row["P1856_30_265"] = DataReader[j++];

					dt.Rows.Add(row);

					i++;
				}

				DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the rows List would page through, using the same language filter and
			/// condition handling, and converts the scalar result with Convert.ToInt32.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE P1856_30_473 LIKE '%|" + Lang + "|%' AND ");
					where.Append("(" + condition + ")");
					ParseCondition(where, "");
				}
				else
					where.Append(" WHERE " + MapColumn("P1856_30_473") + " LIKE '%|" + Lang + "|%'");
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_30") + where;
				return Convert.ToInt32(Command.ExecuteScalar());
			}
		}
	}
}
