/*
 * Reads and writes rows of table O1856_38 through the inherited OleDb Command, with names passed
 * through MapTable and MapColumn. Each row is keyed both by the Guid column P1856_38_339 and by
 * the integer column P1856_38_340. Every method clears the shared command's parameters before
 * binding its own, because OleDb matches "?" placeholders by position. The bar-delimited
 * P1856_38_475 column ties rows to Lang values: Add sets it, Modify extends it, and List and
 * GetRecordCount filter on it.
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
		public partial class Delivery
		{
			public class Detail : OleDbBase, ElleRex.GoodsModule.Dal.Order.Delivery.IDetail
			{
				/// <summary>
				/// Returns 0 when no row has this Guid, because ExecuteScalar then yields null.
				/// </summary>
				public int GetInnerIDFromGuid(Guid guid)
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_38_339", MapType("P1856_38_339")).Value = guid;

					Command.CommandText = "SELECT " + MapColumn("P1856_38_340") + " FROM " + MapTable("O1856_38") + " WHERE " + MapColumn("P1856_38_339") + "=?";
					object val = Command.ExecuteScalar();
					if (val == null)
						return 0;
					return (int)val;
				}

				/// <summary>
				/// Returns Guid.Empty when no row has this P1856_38_340 value.
				/// </summary>
				public Guid GetGuidFromInnerID(object id)
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_38_340", MapType("P1856_38_340")).Value = id;

					Command.CommandText = "SELECT " + MapColumn("P1856_38_339") + " FROM " + MapTable("O1856_38") + " WHERE " + MapColumn("P1856_38_340") + "=?";
					object val = Command.ExecuteScalar();
					if (val == null)
						return Guid.Empty;
					return (Guid)val;
				}

				/// <summary>
				/// A Guid id matches on P1856_38_339, and any other value matches on P1856_38_340.
				/// Returns null when no row is found, after closing the reader.
				/// </summary>
				public Dictionary<string, object> Get(object id)
				{
					Dictionary<string, object> item = new Dictionary<string, object>();
					StringBuilder sql = new StringBuilder("SELECT TOP 1");

					sql.Append(" " + MapColumn("P1856_38_339"));
					sql.Append("," + MapColumn("P1856_38_340"));
					sql.Append("," + MapColumn("P1856_38_341"));
					sql.Append("," + MapColumn("P1856_38_342"));
					sql.Append("," + MapColumn("P1856_38_343"));
					sql.Append(" FROM " + MapTable("O1856_38"));

					if (id is Guid)
					{
						sql.Append(" WHERE " + MapColumn("P1856_38_339") + "=?");
						Command.Parameters.Clear();
						Command.Parameters.Add("@P1856_38_339", MapType("P1856_38_339")).Value = id;
					}
					else
					{
						sql.Append(" WHERE " + MapColumn("P1856_38_340") + "=?");
						Command.Parameters.Clear();
						Command.Parameters.Add("@P1856_38_340", MapType("P1856_38_340")).Value = id;
					}

					Command.CommandText = sql.ToString();
					DataReader = Command.ExecuteReader();
					if (!DataReader.HasRows)
					{
						DataReader.Close();
						return null;
					}
					DataReader.Read();

					// Reads by index, so the order here must match the five columns in the SELECT
					// above.
					int i=0;
					item["P1856_38_339"] = DataReader[i++];
					item["P1856_38_340"] = DataReader[i++];
					item["P1856_38_341"] = DataReader[i++];
					item["P1856_38_342"] = DataReader[i++];
					item["P1856_38_343"] = DataReader[i++];

					DataReader.Close();
					return item;
				}

				/// <summary>
				/// Sets P1856_38_475 to the current Lang wrapped in bars, overwriting any value in
				/// the caller's dictionary, then inserts every entry of item.
				/// </summary>
				public void Add(Dictionary<string, object> item)
				{
					Command.Parameters.Clear();
					item["P1856_38_475"] = "|" + Lang + "|";
					StringBuilder cols = new StringBuilder();
					StringBuilder vals = new StringBuilder();
					PrepareParameters(cols, vals, item);
					Command.CommandText = "INSERT INTO " + MapTable("O1856_38") + "(" + cols + ") VALUES(" + vals + ")";
					Command.ExecuteNonQuery();
				}

				/// <summary>
				/// Before updating, reads the row's language list and adds Lang if it is absent;
				/// for example, "|A|" with Lang "B" is written back as "|A|B|".
				/// </summary>
				public void Modify(int id, Dictionary<string, object> changes)
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_38_340", MapType("P1856_38_340")).Value = id;
					Command.CommandText = "SELECT " + MapColumn("P1856_38_475") + " FROM " + MapTable("O1856_38") + " WHERE " + MapColumn("P1856_38_340") + "=?";
					string langs = Command.ExecuteScalar().ToString();
					if (!langs.Contains("|" + Lang + "|"))
						changes["P1856_38_475"] = langs + Lang + "|";

					StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1856_38") + " SET ");

					// Parameters are cleared between the lookup and the update so the id ends up
					// last, matching the WHERE placeholder added after the SET list.
					Command.Parameters.Clear();
					PrepareParameters(sql, changes);

					Command.Parameters.Add("@P1856_38_340", MapType("P1856_38_340")).Value = id;
					sql.Append(" WHERE " + MapColumn("P1856_38_340") + "=?");

					Command.CommandText = sql.ToString();
					Command.ExecuteNonQuery();
				}

				/// <summary>
				/// Deletes by the integer key only; a Guid must first be converted with
				/// GetInnerIDFromGuid.
				/// </summary>
				public void Delete(int id)
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_38_340", MapType("P1856_38_340")).Value = id;

					StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1856_38") + " WHERE " + MapColumn("P1856_38_340") + "=?");

					Command.CommandText = sql.ToString();
					Command.ExecuteNonQuery();
				}

				/// <summary>
				/// Pages rows into a typed DataTable. When page and pageSize are both positive, TOP
				/// page*pageSize limits the fetch, and then (page-1)*pageSize rows are skipped. For
				/// example, page 2 with pageSize 5 fetches 10 rows and keeps rows 6 to 10. A
				/// pageSize of -1 keeps every row.
				/// </summary>
				public DataTable List(int page, int pageSize, string condition, string sort)
				{
					DataTable dt = new DataTable();

					dt.Columns.Add("P1856_38_339", MapCSType("P1856_38_339"));
					dt.Columns.Add("P1856_38_340", MapCSType("P1856_38_340"));
					dt.Columns.Add("P1856_38_341", MapCSType("P1856_38_341"));
					dt.Columns.Add("P1856_38_342", MapCSType("P1856_38_342"));
					dt.Columns.Add("P1856_38_343", MapCSType("P1856_38_343"));

					Command.Parameters.Clear();

					StringBuilder where = new StringBuilder();
					// Only rows whose P1856_38_475 contains Lang between bars are listed; a caller
					// condition is added in parentheses and the builder is passed to
					// ParseCondition.
					if (!string.IsNullOrEmpty(condition))
					{
						where.Append(" WHERE P1856_38_475 LIKE '%|" + Lang + "|%' AND ");
						where.Append("(" + condition + ")");
						ParseCondition(where, "");
					}
					else
						where.Append(" WHERE " + MapColumn("P1856_38_475") + " LIKE '%|" + Lang + "|%'");
					if (!string.IsNullOrEmpty(sort))
						sort = " ORDER BY " + ParseSort(sort, "");
					else
						sort = " ORDER BY " + MapColumn("P1856_38_340") + " DESC";

					StringBuilder sql = new StringBuilder("SELECT");
					if (page > 0 && pageSize > 0)
						sql.Append(" TOP " + page * pageSize);

					sql.Append(" " + MapColumn("P1856_38_339"));
					sql.Append("," + MapColumn("P1856_38_340"));
					sql.Append("," + MapColumn("P1856_38_341"));
					sql.Append("," + MapColumn("P1856_38_342"));
					sql.Append("," + MapColumn("P1856_38_343"));
					sql.Append(" FROM " + MapTable("O1856_38"));
					sql.Append(where + sort);

					Command.CommandText = sql.ToString();

					int k = 0;
					int i = 0;
					int start = (page - 1) * pageSize;

					DataReader = Command.ExecuteReader();
					while (DataReader.Read())
					{
						// k counts the skipped rows until it reaches start, and i counts the kept
						// rows until it reaches pageSize.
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

						// The order must match the SELECT list, because values are copied by
						// index.
						int j = 0;
						row["P1856_38_339"] = DataReader[j++];
						row["P1856_38_340"] = DataReader[j++];
						row["P1856_38_341"] = DataReader[j++];
						row["P1856_38_342"] = DataReader[j++];
						row["P1856_38_343"] = DataReader[j++];

						dt.Rows.Add(row);

						i++;
					}

					DataReader.Close();
					return dt;
				}

				/// <summary>
				/// Applies the same language filter and condition handling as List, so the count
				/// covers the same rows.
				/// </summary>
				public int GetRecordCount(string condition)
				{
					Command.Parameters.Clear();
					StringBuilder where = new StringBuilder();
					if (!string.IsNullOrEmpty(condition))
					{
						where.Append(" WHERE P1856_38_475 LIKE '%|" + Lang + "|%' AND ");
						where.Append("(" + condition + ")");
						ParseCondition(where, "");
					}
					else
						where.Append(" WHERE " + MapColumn("P1856_38_475") + " LIKE '%|" + Lang + "|%'");
					Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_38") + where;
					return Convert.ToInt32(Command.ExecuteScalar());
				}
			}
		}
	}
}
