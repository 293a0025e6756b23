/*
 * Reads and writes rows of table O1856_37 over OleDb, with all table and column names passed
 * through MapTable and MapColumn. Rows have two keys: the Guid column P1856_37_324 and the integer
 * column P1856_37_325. Each method works through the inherited Command, so it clears that
 * command's parameters before binding its own, and any reader it opens is closed before it
 * returns. The P1856_37_474 column holds a bar-delimited list of Lang values. Add starts that list
 * with the current Lang, Modify appends Lang when it is missing, and List and GetRecordCount only
 * see rows whose list contains Lang.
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
		public partial class Delivery : OleDbBase, ElleRex.GoodsModule.Dal.Order.IDelivery
		{
			/// <summary>
			/// Finds the P1856_37_325 value of the row whose P1856_37_324 equals guid.
			/// ExecuteScalar returns null when no row matches, and that is reported as 0, so
			/// callers must read 0 as "not found".
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				// Command is shared by every method here, so parameters left over from the
				// previous call are cleared before the new one is bound.
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_37_324", MapType("P1856_37_324")).Value = guid;

				// OleDb fills "?" placeholders by position and ignores the "@" name, so the one
				// parameter added above binds to this single placeholder.
				Command.CommandText = "SELECT " + MapColumn("P1856_37_325") + " FROM " + MapTable("O1856_37") + " WHERE " + MapColumn("P1856_37_324") + "=?";
				object val = Command.ExecuteScalar();
				if (val == null)
					return 0;
				return (int)val;
			}

			/// <summary>
			/// Reverse of GetInnerIDFromGuid: returns Guid.Empty when no row has the given
			/// P1856_37_325 value.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_37_325", MapType("P1856_37_325")).Value = id;

				Command.CommandText = "SELECT " + MapColumn("P1856_37_324") + " FROM " + MapTable("O1856_37") + " WHERE " + MapColumn("P1856_37_325") + "=?";
				object val = Command.ExecuteScalar();
				if (val == null)
					return Guid.Empty;
				return (Guid)val;
			}

			/// <summary>
			/// Loads one row into a dictionary keyed by the unmapped column names, or returns null
			/// if no row matches. The runtime type of id picks the key: a Guid is compared with
			/// P1856_37_324, and any other value, such as an int, is compared with P1856_37_325.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				StringBuilder sql = new StringBuilder("SELECT TOP 1");

				sql.Append(" " + MapColumn("P1856_37_324"));
				sql.Append("," + MapColumn("P1856_37_325"));
				sql.Append("," + MapColumn("P1856_37_326"));
				sql.Append("," + MapColumn("P1856_37_327"));
				sql.Append("," + MapColumn("P1856_37_328"));
				sql.Append("," + MapColumn("P1856_37_329"));
				sql.Append("," + MapColumn("P1856_37_330"));
				sql.Append("," + MapColumn("P1856_37_331"));
				sql.Append("," + MapColumn("P1856_37_332"));
				sql.Append("," + MapColumn("P1856_37_333"));
				sql.Append("," + MapColumn("P1856_37_334"));
				sql.Append("," + MapColumn("P1856_37_335"));
				sql.Append("," + MapColumn("P1856_37_336"));
				sql.Append("," + MapColumn("P1856_37_337"));
				sql.Append(" FROM " + MapTable("O1856_37"));

				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1856_37_324") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_37_324", MapType("P1856_37_324")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1856_37_325") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_37_325", MapType("P1856_37_325")).Value = id;
				}

				Command.CommandText = sql.ToString();
				// The reader is stored in the inherited DataReader and closed on both return
				// paths.
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();

				// Values are read by index, so this sequence must stay in the same order as the
				// SELECT list above; adding a column means editing both places.
				int i=0;
				item["P1856_37_324"] = DataReader[i++];
				item["P1856_37_325"] = DataReader[i++];
				item["P1856_37_326"] = DataReader[i++];
				item["P1856_37_327"] = DataReader[i++];
				item["P1856_37_328"] = DataReader[i++];
				item["P1856_37_329"] = DataReader[i++];
				item["P1856_37_330"] = DataReader[i++];
				item["P1856_37_331"] = DataReader[i++];
				item["P1856_37_332"] = DataReader[i++];
				item["P1856_37_333"] = DataReader[i++];
				item["P1856_37_334"] = DataReader[i++];
				item["P1856_37_335"] = DataReader[i++];
				item["P1856_37_336"] = DataReader[i++];
				item["P1856_37_337"] = DataReader[i++];

				DataReader.Close();
				return item;
			}

			/// <summary>
			/// Inserts a row built from item. The P1856_37_474 entry is first set to the current
			/// Lang wrapped in bars, overwriting any value the caller gave; for example, Lang "B"
			/// gives "|B|". The caller's dictionary is changed too, because it gains that key.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				Command.Parameters.Clear();
				item["P1856_37_474"] = "|" + Lang + "|";
				StringBuilder cols = new StringBuilder();
				StringBuilder vals = new StringBuilder();
				PrepareParameters(cols, vals, item);
				Command.CommandText = "INSERT INTO " + MapTable("O1856_37") + "(" + cols + ") VALUES(" + vals + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates the row with integer key id from the entries in changes. First it reads the
			/// row's P1856_37_474 list and, if Lang is not in it, adds the extended list to
			/// changes. For example, a stored "|A|" with Lang "B" becomes "|A|B|", so List then
			/// also shows the row for "B".
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_37_325", MapType("P1856_37_325")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1856_37_474") + " FROM " + MapTable("O1856_37") + " WHERE " + MapColumn("P1856_37_325") + "=?";
				string langs = Command.ExecuteScalar().ToString();
				if (!langs.Contains("|" + Lang + "|"))
					changes["P1856_37_474"] = langs + Lang + "|";

				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_37") + " SET ");

				// Cleared again so the id parameter from the lookup does not sit ahead of the SET
				// parameters in positional order.
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);

				// The id is added after PrepareParameters because the WHERE placeholder is the
				// last "?" in the statement.
				Command.Parameters.Add("@P1856_37_325", MapType("P1856_37_325")).Value = id;
				sql.Append(" WHERE " + MapColumn("P1856_37_325") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes by the integer key; if no row matches, ExecuteNonQuery simply affects zero
			/// rows.
			/// </summary>
			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_37_325", MapType("P1856_37_325")).Value = id;

				StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_37") + " WHERE " + MapColumn("P1856_37_325") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Returns one page of rows as a DataTable whose column types come from MapCSType. A
			/// pageSize of -1 returns every row. Otherwise the first (page-1)*pageSize rows are
			/// skipped and at most pageSize rows are kept.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();

				dt.Columns.Add("P1856_37_324", MapCSType("P1856_37_324"));
				dt.Columns.Add("P1856_37_325", MapCSType("P1856_37_325"));
				dt.Columns.Add("P1856_37_326", MapCSType("P1856_37_326"));
				dt.Columns.Add("P1856_37_327", MapCSType("P1856_37_327"));
				dt.Columns.Add("P1856_37_328", MapCSType("P1856_37_328"));
				dt.Columns.Add("P1856_37_329", MapCSType("P1856_37_329"));
				dt.Columns.Add("P1856_37_330", MapCSType("P1856_37_330"));
				dt.Columns.Add("P1856_37_331", MapCSType("P1856_37_331"));
				dt.Columns.Add("P1856_37_332", MapCSType("P1856_37_332"));
				dt.Columns.Add("P1856_37_333", MapCSType("P1856_37_333"));
				dt.Columns.Add("P1856_37_334", MapCSType("P1856_37_334"));
				dt.Columns.Add("P1856_37_335", MapCSType("P1856_37_335"));
				dt.Columns.Add("P1856_37_336", MapCSType("P1856_37_336"));
				dt.Columns.Add("P1856_37_337", MapCSType("P1856_37_337"));

				Command.Parameters.Clear();

				StringBuilder where = new StringBuilder();
				// A caller condition is ANDed, in parentheses, with the language filter, and the
				// finished builder is then handed to ParseCondition.
				if (!string.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE P1856_37_474 LIKE '%|" + Lang + "|%' AND ");
					where.Append("(" + condition + ")");
					ParseCondition(where, "");
				}
				else
					where.Append(" WHERE " + MapColumn("P1856_37_474") + " LIKE '%|" + Lang + "|%'");
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "");
				else
					sort = " ORDER BY " + MapColumn("P1856_37_325") + " DESC";

				StringBuilder sql = new StringBuilder("SELECT");
				// For example, page 3 with pageSize 10 gives TOP 30, which is the last row that
				// page needs, so rows beyond it are never fetched.
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + page * pageSize);

				sql.Append(" " + MapColumn("P1856_37_324"));
				sql.Append("," + MapColumn("P1856_37_325"));
				sql.Append("," + MapColumn("P1856_37_326"));
				sql.Append("," + MapColumn("P1856_37_327"));
				sql.Append("," + MapColumn("P1856_37_328"));
				sql.Append("," + MapColumn("P1856_37_329"));
				sql.Append("," + MapColumn("P1856_37_330"));
				sql.Append("," + MapColumn("P1856_37_331"));
				sql.Append("," + MapColumn("P1856_37_332"));
				sql.Append("," + MapColumn("P1856_37_333"));
				sql.Append("," + MapColumn("P1856_37_334"));
				sql.Append("," + MapColumn("P1856_37_335"));
				sql.Append("," + MapColumn("P1856_37_336"));
				sql.Append("," + MapColumn("P1856_37_337"));
				sql.Append(" FROM " + MapTable("O1856_37"));
				sql.Append(where + sort);

				Command.CommandText = sql.ToString();

				int k = 0;
				int i = 0;
				int start = (page - 1) * pageSize;

				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// Continuing the example, start is 20: the first 20 rows only advance k, rows
					// 21 to 30 are copied, and when i reaches 10 the loop stops.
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
					row["P1856_37_324"] = DataReader[j++];
					row["P1856_37_325"] = DataReader[j++];
					row["P1856_37_326"] = DataReader[j++];
					row["P1856_37_327"] = DataReader[j++];
					row["P1856_37_328"] = DataReader[j++];
					row["P1856_37_329"] = DataReader[j++];
					row["P1856_37_330"] = DataReader[j++];
					row["P1856_37_331"] = DataReader[j++];
					row["P1856_37_332"] = DataReader[j++];
					row["P1856_37_333"] = DataReader[j++];
					row["P1856_37_334"] = DataReader[j++];
					row["P1856_37_335"] = DataReader[j++];
					row["P1856_37_336"] = DataReader[j++];
					row["P1856_37_337"] = DataReader[j++];

					dt.Rows.Add(row);

					i++;
				}

				DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts rows using the same language filter and condition handling as List, so the
			/// total matches the rows List pages through.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE P1856_37_474 LIKE '%|" + Lang + "|%' AND ");
					where.Append("(" + condition + ")");
					ParseCondition(where, "");
				}
				else
					where.Append(" WHERE " + MapColumn("P1856_37_474") + " LIKE '%|" + Lang + "|%'");
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_37") + where;
				// Convert.ToInt32 accepts whatever numeric type the provider boxes the COUNT
				// result into.
				return Convert.ToInt32(Command.ExecuteScalar());
			}
		}
	}
}
