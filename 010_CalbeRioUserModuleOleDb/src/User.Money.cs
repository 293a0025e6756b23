/*
 * Reads and writes rows of the table mapped from O1580_4 through the inherited OleDb Command,
 * turning keyed dictionaries into parameterized statements and result rows back into dictionaries
 * or a DataTable. Each method clears the shared Command's parameters and builds SQL whose table
 * and column names come from MapTable and MapColumn. It then adds values typed by MapType in the
 * same order as the ? placeholders and runs the statement. Rows are addressed either by the
 * P1580_4_33 Guid or by the integer P1580_4_34 value, and two lookup methods convert between them.
 * Get and List hold their reader in the inherited DataReader and close it before returning.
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
	public partial class User
	{
		/// <summary>
		/// Nested in the partial User class; implements IMoney and IDalBase over O1580_4, reaching
		/// Command, DataReader and the Map and Parse helpers through its OleDbBase base.
		/// </summary>
		public class Money : OleDbBase, CalbeRio.UserModule.Dal.User.IMoney, IDalBase
		{
			/// <summary>
			/// Looks up P1580_4_34 for the row whose P1580_4_33 equals guid, and returns 0 when no
			/// row matches, because ExecuteScalar returns null on an empty result.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				// OleDb binds parameters by position, not by name, so the @ name is only a label
				// and this value fills the single ? below.
				Command.Parameters.Add("@P1580_4_33", MapType("P1580_4_33")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1580_4_34") + " FROM " + MapTable("O1580_4")
					+ " WHERE " + MapColumn("P1580_4_33") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return 0;
				// This is an unboxing cast, so the provider must return the value as Int32 or an
				// InvalidCastException is thrown.
				return (int)value;
			}

			/// <summary>
			/// Reverse of GetInnerIDFromGuid: returns the P1580_4_33 Guid for a P1580_4_34 value,
			/// or Guid.Empty when nothing matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_4_34", MapType("P1580_4_34")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1580_4_33") + " FROM " + MapTable("O1580_4")
					+ " WHERE " + MapColumn("P1580_4_34") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return Guid.Empty;
				return (Guid)value;
			}

			/// <summary>
			/// Returns one row as a dictionary keyed by the unmapped column names, or null when no
			/// row matches.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> map = new Dictionary<string, object>();

				// TOP 1 keeps the result to a single row even if the key matches several.
				StringBuilder sql = new StringBuilder("SELECT TOP 1");
				sql.Append(" " + MapColumn("P1580_4_33"));
				sql.Append("," + MapColumn("P1580_4_34"));
				sql.Append("," + MapColumn("P1580_4_35"));
				sql.Append("," + MapColumn("P1580_4_36"));
				sql.Append("," + MapColumn("P1580_4_37"));
				sql.Append("," + MapColumn("P1580_4_38"));
				sql.Append("," + MapColumn("P1580_4_39"));
				sql.Append("," + MapColumn("P1580_4_40"));
				sql.Append("," + MapColumn("P1580_4_41"));
				sql.Append("," + MapColumn("P1580_4_42"));
				sql.Append("," + MapColumn("P1580_4_43"));
				sql.Append("," + MapColumn("P1580_4_44"));
				sql.Append("," + MapColumn("P1580_4_45"));
				sql.Append("," + MapColumn("P1580_4_46"));
				sql.Append("," + MapColumn("P1580_4_47"));
				sql.Append("," + MapColumn("P1580_4_48"));
				sql.Append("," + MapColumn("P1580_4_49"));
				sql.Append("," + MapColumn("P1580_4_50"));
				sql.Append(" FROM " + MapTable("O1580_4"));
				// A Guid id is matched against P1580_4_33; any other value, such as a boxed int,
				// is matched against P1580_4_34.
				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1580_4_33") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_4_33", MapType("P1580_4_33")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1580_4_34") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_4_34", MapType("P1580_4_34")).Value = id;
				}

				Command.CommandText = sql.ToString();
				// The reader is stored in the inherited DataReader and is closed on both paths
				// below before the shared Command is used again.
				DataReader = Command.ExecuteReader();
				// With no rows the reader is closed and null is returned, so callers must test for
				// null rather than for an empty map.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();

				// Values are read by ordinal, so this sequence must follow the SELECT list above
				// exactly; reordering either side silently swaps values between keys.
				int i = 0;
				map["P1580_4_33"] = DataReader[i++];
				map["P1580_4_34"] = DataReader[i++];
				map["P1580_4_35"] = DataReader[i++];
				map["P1580_4_36"] = DataReader[i++];
				map["P1580_4_37"] = DataReader[i++];
				map["P1580_4_38"] = DataReader[i++];
				map["P1580_4_39"] = DataReader[i++];
				map["P1580_4_40"] = DataReader[i++];
				map["P1580_4_41"] = DataReader[i++];
				map["P1580_4_42"] = DataReader[i++];
				map["P1580_4_43"] = DataReader[i++];
				map["P1580_4_44"] = DataReader[i++];
				map["P1580_4_45"] = DataReader[i++];
				map["P1580_4_46"] = DataReader[i++];
				map["P1580_4_47"] = DataReader[i++];
				map["P1580_4_48"] = DataReader[i++];
				map["P1580_4_49"] = DataReader[i++];
				map["P1580_4_50"] = DataReader[i++];

				DataReader.Close();
				return map;
			}

			/// <summary>
			/// After PrepareParameters has filled both builders, fields becomes the INSERT column
			/// list and vals the value list.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				StringBuilder fields = new StringBuilder();
				StringBuilder vals = new StringBuilder();
				// Clearing comes first because the Command is shared by every method and still
				// holds the previous call's parameters.
				Command.Parameters.Clear();
				PrepareParameters(fields, vals, item);

				Command.CommandText = "INSERT INTO " + MapTable("O1580_4") + "(" + fields + ") VALUES(" + vals + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates the row whose P1580_4_34 equals id with the entries in changes.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_4") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);

				// The id parameter is added after the ones PrepareParameters added, because OleDb
				// binds by position and the WHERE placeholder comes last in the text.
				Command.Parameters.Add("@P1580_4_34", MapType("P1580_4_34")).Value = id;
				sql.Append(" WHERE " + MapColumn("P1580_4_34") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes rows whose P1580_4_34 equals id; when none match, ExecuteNonQuery just
			/// affects zero rows and its count is ignored.
			/// </summary>
			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_4_34", MapType("P1580_4_34")).Value = id;

				Command.CommandText = "DELETE FROM " + MapTable("O1580_4") + " WHERE " + MapColumn("P1580_4_34") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Sums P1580_4_37 over rows whose P1580_4_35 equals UserID and whose P1580_4_46 is
			/// false or null.
			/// </summary>
			public decimal GetBalance(Guid UserID)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_4_35", MapType("P1580_4_35")).Value = UserID;
				// Parameter order matches the two ? placeholders, and the IS NULL test needs no
				// parameter.
				Command.Parameters.Add("@P1580_4_46", MapType("P1580_4_46")).Value = false;
				Command.CommandText = "SELECT SUM(" + MapColumn("P1580_4_37") + ") FROM " + MapTable("O1580_4")
					+ " WHERE " + MapColumn("P1580_4_35") + "=? AND (" + MapColumn("P1580_4_46") + "=? OR " + MapColumn("P1580_4_46") + " IS NULL)";
			
				object value = Command.ExecuteScalar();
				// SUM over no matching rows yields NULL, which ExecuteScalar returns as
				// DBNull.Value, so that case and an empty result both give 0.
				if (value == null || value == DBNull.Value)
					return 0;
				return Convert.ToDecimal(value);
			}

			/// <summary>
			/// Returns one page of rows as a DataTable: with page 3 and pageSize 10 the SQL asks
			/// for TOP 30, the loop skips the first 20 rows and keeps the next 10.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				// Table columns are keyed by the unmapped names and typed by MapCSType,
				// independently of the mapped database names.
				DataTable table = new DataTable();
				table.Columns.Add("P1580_4_33", MapCSType("P1580_4_33"));
				table.Columns.Add("P1580_4_34", MapCSType("P1580_4_34"));
				table.Columns.Add("P1580_4_35", MapCSType("P1580_4_35"));
				table.Columns.Add("P1580_4_36", MapCSType("P1580_4_36"));
				table.Columns.Add("P1580_4_37", MapCSType("P1580_4_37"));
				table.Columns.Add("P1580_4_38", MapCSType("P1580_4_38"));
				table.Columns.Add("P1580_4_39", MapCSType("P1580_4_39"));
				table.Columns.Add("P1580_4_40", MapCSType("P1580_4_40"));
				table.Columns.Add("P1580_4_41", MapCSType("P1580_4_41"));
				table.Columns.Add("P1580_4_42", MapCSType("P1580_4_42"));
				table.Columns.Add("P1580_4_43", MapCSType("P1580_4_43"));
				table.Columns.Add("P1580_4_44", MapCSType("P1580_4_44"));
				table.Columns.Add("P1580_4_45", MapCSType("P1580_4_45"));
				table.Columns.Add("P1580_4_46", MapCSType("P1580_4_46"));
				table.Columns.Add("P1580_4_47", MapCSType("P1580_4_47"));
				table.Columns.Add("P1580_4_48", MapCSType("P1580_4_48"));
				table.Columns.Add("P1580_4_49", MapCSType("P1580_4_49"));
				table.Columns.Add("P1580_4_50", MapCSType("P1580_4_50"));

				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				// The caller's condition is wrapped in parentheses and passed to ParseCondition
				// with an empty prefix, since this query uses no table alias.
				if (!String.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE (" + condition + ")");
					ParseCondition(where, "");
				}

				// Without a sort, rows are ordered by P1580_4_34 descending.
				if (!String.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "");
				else
					sort = " ORDER BY " + "" + MapColumn("P1580_4_34") + " DESC";

				StringBuilder sql = new StringBuilder("SELECT");
				// TOP covers every row up to the end of the requested page; earlier pages are
				// skipped in the loop below, not in SQL.
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + page * pageSize);
				sql.Append(" " + MapColumn("P1580_4_33"));
				sql.Append("," + MapColumn("P1580_4_34"));
				sql.Append("," + MapColumn("P1580_4_35"));
				sql.Append("," + MapColumn("P1580_4_36"));
				sql.Append("," + MapColumn("P1580_4_37"));
				sql.Append("," + MapColumn("P1580_4_38"));
				sql.Append("," + MapColumn("P1580_4_39"));
				sql.Append("," + MapColumn("P1580_4_40"));
				sql.Append("," + MapColumn("P1580_4_41"));
				sql.Append("," + MapColumn("P1580_4_42"));
				sql.Append("," + MapColumn("P1580_4_43"));
				sql.Append("," + MapColumn("P1580_4_44"));
				sql.Append("," + MapColumn("P1580_4_45"));
				sql.Append("," + MapColumn("P1580_4_46"));
				sql.Append("," + MapColumn("P1580_4_47"));
				sql.Append("," + MapColumn("P1580_4_48"));
				sql.Append("," + MapColumn("P1580_4_49"));
				sql.Append("," + MapColumn("P1580_4_50"));
				sql.Append(" FROM " + MapTable("O1580_4"));
				sql.Append(where + sort);

				Command.CommandText = sql.ToString();
				int r = 0, n = 0;
				// This is the zero-based index of the first row to keep. Page 0 gives a negative
				// value, so nothing is skipped and the first pageSize rows are returned.
				int from = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// A pageSize of -1 also emits no TOP, and it bypasses both the skipping and
					// the stop check, so every row read is kept.
					if (pageSize != -1)
					{
						if (r < from)
						{
							r++;
							continue;
						}
						// Once a full page is collected the loop stops without reading further
						// rows.
						if (n == pageSize)
							break;
					}

					DataRow row = table.NewRow();
					int i = 0;
					row["P1580_4_33"] = DataReader[i++];
					row["P1580_4_34"] = DataReader[i++];
					row["P1580_4_35"] = DataReader[i++];
					row["P1580_4_36"] = DataReader[i++];
					row["P1580_4_37"] = DataReader[i++];
					row["P1580_4_38"] = DataReader[i++];
					row["P1580_4_39"] = DataReader[i++];
					row["P1580_4_40"] = DataReader[i++];
					row["P1580_4_41"] = DataReader[i++];
					row["P1580_4_42"] = DataReader[i++];
					row["P1580_4_43"] = DataReader[i++];
					row["P1580_4_44"] = DataReader[i++];
					row["P1580_4_45"] = DataReader[i++];
					row["P1580_4_46"] = DataReader[i++];
					row["P1580_4_47"] = DataReader[i++];
					row["P1580_4_48"] = DataReader[i++];
					row["P1580_4_49"] = DataReader[i++];
					row["P1580_4_50"] = DataReader[i++];
					table.Rows.Add(row);
					n++;
				}
				DataReader.Close();

				return table;
			}

			/// <summary>
			/// Counts rows using the same condition wrapping and parsing as List; an empty
			/// condition counts the whole table.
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

				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_4") + where;
				// COUNT(*) without grouping returns one row, and Convert.ToInt32 turns the
				// provider's numeric value into an int.
				return Convert.ToInt32(Command.ExecuteScalar());
			}

			/// <summary>
			/// These explicit IDalBase members forward to the Manager, Lang and CheckRight members
			/// reached through this.
			/// </summary>
			IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
			string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
			bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }
		}
	}
}
