/*
 * OLE DB data access for order detail rows in the table mapped from O1580_12. Each query method
 * clears and refills the shared Command's parameters, builds SQL from logical names passed through
 * MapColumn, MapTable and MapType, and runs it. OLE DB binds ? placeholders by position, not by
 * parameter name, so parameters must be added in the order their placeholders appear. A row is
 * found either by its Guid column P1580_12_135 or by its inner ID column P1580_12_136.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using CalbeRio;

namespace CalbeRio.UserModule.OleDb
{
	public partial class Order
	{
		public class Detail : OleDbBase, CalbeRio.UserModule.Dal.Order.IDetail, IDalBase
		{
			/// <summary>
			/// Returns the P1580_12_136 value of the row whose P1580_12_135 equals guid.
			/// ExecuteScalar yields null when no row matches, and that becomes 0.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_12_135", MapType("P1580_12_135")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1580_12_136") + " FROM " + MapTable("O1580_12")
					+ " WHERE " + MapColumn("P1580_12_135") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return 0;
				return (int)value;
			}

			/// <summary>
			/// Reverse of GetInnerIDFromGuid: looks up P1580_12_135 by P1580_12_136 and returns
			/// Guid.Empty when no row matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_12_136", MapType("P1580_12_136")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1580_12_135") + " FROM " + MapTable("O1580_12")
					+ " WHERE " + MapColumn("P1580_12_136") + "=?";

				object value = Command.ExecuteScalar();
				if (value == null)
					return Guid.Empty;
				return (Guid)value;
			}

			/// <summary>
			/// Returns one row as a map keyed by logical column name, or null when nothing matches.
			/// A Guid id is matched against P1580_12_135; any other value, such as an int, is
			/// matched against P1580_12_136.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> map = new Dictionary<string, object>();

				StringBuilder sql = new StringBuilder("SELECT TOP 1");
				sql.Append(" " + MapColumn("P1580_12_135"));
				sql.Append("," + MapColumn("P1580_12_136"));
				sql.Append("," + MapColumn("P1580_12_137"));
				sql.Append("," + MapColumn("P1580_12_139"));
				sql.Append("," + MapColumn("P1580_12_140"));
				sql.Append("," + MapColumn("P1580_12_141"));
				sql.Append("," + MapColumn("P1580_12_199"));
				sql.Append("," + MapColumn("P1580_12_224"));
				sql.Append("," + MapColumn("P1580_12_225"));
				sql.Append("," + MapColumn("P1580_12_242"));
				sql.Append("," + MapColumn("P1580_12_266"));
				sql.Append(" FROM " + MapTable("O1580_12"));
				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1580_12_135") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_12_135", MapType("P1580_12_135")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1580_12_136") + "=?");

					Command.Parameters.Clear();
					Command.Parameters.Add("@P1580_12_136", MapType("P1580_12_136")).Value = id;
				}

				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();
				// HasRows is tested before Read, so an empty result closes the shared reader and
				// returns null rather than an empty map.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();

				// Values are taken by ordinal, so the key order here must follow the order the
				// columns were appended to the SELECT. Adding a column to only one list shifts
				// every later value.
				int i = 0;
				map["P1580_12_135"] = DataReader[i++];
				map["P1580_12_136"] = DataReader[i++];
				map["P1580_12_137"] = DataReader[i++];
				map["P1580_12_139"] = DataReader[i++];
				map["P1580_12_140"] = DataReader[i++];
				map["P1580_12_141"] = DataReader[i++];
				map["P1580_12_199"] = DataReader[i++];
				map["P1580_12_224"] = DataReader[i++];
				map["P1580_12_225"] = DataReader[i++];
				map["P1580_12_242"] = DataReader[i++];
				map["P1580_12_266"] = DataReader[i++];

				DataReader.Close();
				return map;
			}

			/// <summary>
			/// PrepareParameters gets the empty column and placeholder builders together with item.
			/// Their contents become the two lists of the INSERT.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				StringBuilder fields = new StringBuilder();
				StringBuilder vals = new StringBuilder();
				Command.Parameters.Clear();
				PrepareParameters(fields, vals, item);

				Command.CommandText = "INSERT INTO " + MapTable("O1580_12") + "(" + fields + ") VALUES(" + vals + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// SET parameters from PrepareParameters are added first and the ID parameter last.
			/// This matches the positions of the ? placeholders: the SET list, then the WHERE
			/// clause.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_12") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);

				Command.Parameters.Add("@P1580_12_136", MapType("P1580_12_136")).Value = id;
				sql.Append(" WHERE " + MapColumn("P1580_12_136") + "=?");

				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_12_136", MapType("P1580_12_136")).Value = id;

				Command.CommandText = "DELETE FROM " + MapTable("O1580_12") + " WHERE " + MapColumn("P1580_12_136") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates every row whose P1580_12_137 equals orderID and P1580_12_224 equals
			/// productID. The two WHERE parameters follow the SET parameters in placeholder order.
			/// </summary>
			public void Modify(Guid orderID, Guid productID, Dictionary<string, object> changes)
			{
				StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1580_12") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(sql, changes);
			
				Command.Parameters.Add("@P1580_12_137", MapType("P1580_12_137")).Value = orderID;
				Command.Parameters.Add("@P1580_12_224", MapType("P1580_12_224")).Value = productID;
				sql.Append(" WHERE " + MapColumn("P1580_12_137") + "=? AND " + MapColumn("P1580_12_224") + "=?");
			
				Command.CommandText = sql.ToString();
				Command.ExecuteNonQuery();
			}
			
			/// <summary>
			/// Deletes every row matching both values, with parameters added as orderID then
			/// productID to line up with the two placeholders.
			/// </summary>
			public void Delete(Guid orderID, Guid productID)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1580_12_137", MapType("P1580_12_137")).Value = orderID;
				Command.Parameters.Add("@P1580_12_224", MapType("P1580_12_224")).Value = productID;
				Command.CommandText = "DELETE FROM " + MapTable("O1580_12") + " WHERE " + MapColumn("P1580_12_137") + "=? AND " + MapColumn("P1580_12_224") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Returns one page as a DataTable whose columns carry the logical names and the types
			/// given by MapCSType. A non-empty condition is wrapped in parentheses into a WHERE
			/// clause and handed to ParseCondition. An empty sort orders rows by P1580_12_136
			/// descending.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable table = new DataTable();
				table.Columns.Add("P1580_12_135", MapCSType("P1580_12_135"));
				table.Columns.Add("P1580_12_136", MapCSType("P1580_12_136"));
				table.Columns.Add("P1580_12_137", MapCSType("P1580_12_137"));
				table.Columns.Add("P1580_12_139", MapCSType("P1580_12_139"));
				table.Columns.Add("P1580_12_140", MapCSType("P1580_12_140"));
				table.Columns.Add("P1580_12_141", MapCSType("P1580_12_141"));
				table.Columns.Add("P1580_12_199", MapCSType("P1580_12_199"));
				table.Columns.Add("P1580_12_224", MapCSType("P1580_12_224"));
				table.Columns.Add("P1580_12_225", MapCSType("P1580_12_225"));
				table.Columns.Add("P1580_12_242", MapCSType("P1580_12_242"));
				table.Columns.Add("P1580_12_266", MapCSType("P1580_12_266"));

				Command.Parameters.Clear();
				StringBuilder where = new StringBuilder();
				if (!String.IsNullOrEmpty(condition))
				{
					where.Append(" WHERE (" + condition + ")");
					ParseCondition(where, "");
				}

				if (!String.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "");
				else
					sort = " ORDER BY " + "" + MapColumn("P1580_12_136") + " DESC";

				StringBuilder sql = new StringBuilder("SELECT");
				// For a positive page and pageSize, only the first page*pageSize rows are fetched,
				// and the loop skips the earlier pages. Example: page 3 and pageSize 10 give TOP
				// 30 and from = 20, so rows 21 to 30 are kept.
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + page * pageSize);
				sql.Append(" " + MapColumn("P1580_12_135"));
				sql.Append("," + MapColumn("P1580_12_136"));
				sql.Append("," + MapColumn("P1580_12_137"));
				sql.Append("," + MapColumn("P1580_12_139"));
				sql.Append("," + MapColumn("P1580_12_140"));
				sql.Append("," + MapColumn("P1580_12_141"));
				sql.Append("," + MapColumn("P1580_12_199"));
				sql.Append("," + MapColumn("P1580_12_224"));
				sql.Append("," + MapColumn("P1580_12_225"));
				sql.Append("," + MapColumn("P1580_12_242"));
				sql.Append("," + MapColumn("P1580_12_266"));
				sql.Append(" FROM " + MapTable("O1580_12"));
				sql.Append(where + sort);

				Command.CommandText = sql.ToString();
				int r = 0, n = 0;
				int from = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// A pageSize of -1 turns off both skipping and the limit and returns every
					// row; no TOP is added either. With pageSize 0, the first row hits n ==
					// pageSize and the table stays empty.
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
					row["P1580_12_135"] = DataReader[i++];
					row["P1580_12_136"] = DataReader[i++];
					row["P1580_12_137"] = DataReader[i++];
					row["P1580_12_139"] = DataReader[i++];
					row["P1580_12_140"] = DataReader[i++];
					row["P1580_12_141"] = DataReader[i++];
					row["P1580_12_199"] = DataReader[i++];
					row["P1580_12_224"] = DataReader[i++];
					row["P1580_12_225"] = DataReader[i++];
					row["P1580_12_242"] = DataReader[i++];
					row["P1580_12_266"] = DataReader[i++];
					table.Rows.Add(row);
					n++;
				}
				DataReader.Close();

				return table;
			}

			/// <summary>
			/// Builds the same WHERE as List, so for the same condition it counts the rows behind
			/// List's pages.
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

				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_12") + where;
				return Convert.ToInt32(Command.ExecuteScalar());
			}

			/// <summary>
			/// Explicit IDalBase members forward to the inherited Manager, Lang and CheckRight, so
			/// interface callers share the same values.
			/// </summary>
			IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
			string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
			bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }
		}
	}
}
