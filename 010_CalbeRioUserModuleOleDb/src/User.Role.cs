/*
 * Reads and writes rows of the table mapped from O1580_5, addressing each by its P1580_5_57 Guid
 * or its integer P1580_5_58 value. It follows the same clear, build, bind and run pattern on the
 * shared Command and DataReader as the other User data classes. Every statement adds its
 * parameters in the order of its ? placeholders, since OleDb binds by position. List aliases
 * O1580_5 as mt and left-joins O1580_3 as r, adding two joined columns to each row. Rows can also
 * be removed by the pair P1580_5_59 and P1580_5_60 instead of by the inner key.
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
		/// Nested in User; implements IRole and IDalBase over O1580_5.
		/// </summary>
		public class Role : OleDbBase, CalbeRio.UserModule.Dal.User.IRole, IDalBase
		{
			/// <summary>
			/// Returns P1580_5_58 for the row whose P1580_5_57 equals guid, or 0 when none matches;
			/// the unboxing cast requires an Int32 result.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_5_57", MapType("P1580_5_57")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1580_5_58") + " FROM " + MapTable("O1580_5")
					+ " WHERE " + MapColumn("P1580_5_57") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return 0;
				return (int)value;
			}

			/// <summary>
			/// Returns the P1580_5_57 Guid for a P1580_5_58 value, or Guid.Empty when none matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_5_58", MapType("P1580_5_58")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1580_5_57") + " FROM " + MapTable("O1580_5")
					+ " WHERE " + MapColumn("P1580_5_58") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return Guid.Empty;
				return (Guid)value;
			}

			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> map = new Dictionary<string, object>();

				StringBuilder sql = new StringBuilder("SELECT TOP 1");
				sql.Append(" " + MapColumn("P1580_5_57"));
				sql.Append("," + MapColumn("P1580_5_58"));
				sql.Append("," + MapColumn("P1580_5_59"));
				sql.Append("," + MapColumn("P1580_5_60"));
				sql.Append(" FROM " + MapTable("O1580_5"));
				// A Guid id selects by P1580_5_57; anything else selects by P1580_5_58.
				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1580_5_57") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_5_57", MapType("P1580_5_57")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1580_5_58") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_5_58", MapType("P1580_5_58")).Value = id;
				}

				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();
				// When nothing matches, the reader is closed and null is returned.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();

				// Ordinals must follow the four-column SELECT order above.
				int i = 0;
				map["P1580_5_57"] = DataReader[i++];
				map["P1580_5_58"] = DataReader[i++];
				map["P1580_5_59"] = DataReader[i++];
				map["P1580_5_60"] = DataReader[i++];

				DataReader.Close();
				return map;
			}

			public void Add(Dictionary<string, object> item)
			{
				StringBuilder fields = new StringBuilder();
				StringBuilder vals = new StringBuilder();
				Command.Parameters.Clear();
				PrepareParameters(fields, vals, item);

				Command.CommandText = "INSERT INTO " + MapTable("O1580_5") + "(" + fields + ") VALUES(" + vals + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// SET parameters from PrepareParameters come first and the id parameter last, matching
			/// the placeholder order in the finished text.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_5") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);

				Command.Parameters.Add("@P1580_5_58", MapType("P1580_5_58")).Value = id;
				sql.Append(" WHERE " + MapColumn("P1580_5_58") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_5_58", MapType("P1580_5_58")).Value = id;

				Command.CommandText = "DELETE FROM " + MapTable("O1580_5") + " WHERE " + MapColumn("P1580_5_58") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes every row whose P1580_5_59 and P1580_5_60 equal the two Guids, however many
			/// rows that is; parameters are added in the order of the two placeholders.
			/// </summary>
			public void Delete(Guid UserID, Guid RoleID)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_5_59", MapType("P1580_5_59")).Value = UserID;
				Command.Parameters.Add("@P1580_5_60", MapType("P1580_5_60")).Value = RoleID;
				Command.CommandText = "DELETE FROM " + MapTable("O1580_5") + " WHERE " + MapColumn("P1580_5_59") + "=? AND " + MapColumn("P1580_5_60") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Pages like the other List methods: page 2 with pageSize 5 requests TOP 10, skips 5
			/// rows and keeps up to 5, while pageSize -1 returns every row.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable table = new DataTable();
				table.Columns.Add("P1580_5_57", MapCSType("P1580_5_57"));
				table.Columns.Add("P1580_5_58", MapCSType("P1580_5_58"));
				table.Columns.Add("P1580_5_59", MapCSType("P1580_5_59"));
				table.Columns.Add("P1580_5_60", MapCSType("P1580_5_60"));
				// These two table columns receive the joined O1580_3 values P1580_3_54 and
				// P1580_3_239, not columns of O1580_5.
				table.Columns.Add("P1580_5_209", MapCSType("P1580_5_209"));
				table.Columns.Add("P1580_5_237", MapCSType("P1580_5_237"));

				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				if (!String.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE (" + condition + ")");
					// The mt prefix is passed so that the condition and the sort are parsed
					// against the aliased main table.
					ParseCondition(where, "mt");
				}

				if (!String.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "mt");
				else
					sort = " ORDER BY " + "mt." + MapColumn("P1580_5_58") + " DESC";

				StringBuilder sql = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + page * pageSize);
				sql.Append(" mt." + MapColumn("P1580_5_57"));
				sql.Append(",mt." + MapColumn("P1580_5_58"));
				sql.Append(",mt." + MapColumn("P1580_5_59"));
				sql.Append(",mt." + MapColumn("P1580_5_60"));
				sql.Append(",r." + MapColumn("P1580_3_54"));
				sql.Append(",r." + MapColumn("P1580_3_239"));
				sql.Append(" FROM " + MapTable("O1580_5") + " AS mt");
				// LEFT JOIN keeps rows of O1580_5 that have no matching O1580_3 row; their joined
				// columns come back as DBNull.
				sql.Append(" LEFT JOIN " + MapTable("O1580_3") + " AS r ON r." + MapColumn("P1580_3_52") + "=mt." + MapColumn("P1580_5_60"));
				sql.Append(where + sort);

				Command.CommandText = sql.ToString();
				int r = 0, n = 0;
				// Page 0 makes from negative, so no rows are skipped.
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
						if (n == pageSize)
							break;
					}

					DataRow row = table.NewRow();
					int i = 0;
					row["P1580_5_57"] = DataReader[i++];
					row["P1580_5_58"] = DataReader[i++];
					row["P1580_5_59"] = DataReader[i++];
					row["P1580_5_60"] = DataReader[i++];
					row["P1580_5_209"] = DataReader[i++];
					// A DBNull in the last joined column, as for an unmatched join, is stored as
					// Guid.Empty instead.
					row["P1580_5_237"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i]; i++;
					table.Rows.Add(row);
					n++;
				}
				DataReader.Close();

				return table;
			}

			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				if (!String.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE (" + condition + ")");
					ParseCondition(where, "mt");
				}

				// The count keeps the mt alias so a condition parsed with the mt prefix still
				// resolves; this query has no join.
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_5") + " AS mt" + where;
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
}
