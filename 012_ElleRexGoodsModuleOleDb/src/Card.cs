/*
 * Reads and writes rows of the O1856_12 table over OLE DB, using the Command, DataReader and
 * MapTable/MapColumn/MapType/MapCSType helpers inherited from OleDbBase. Every method reuses the
 * one shared Command, clearing and refilling its parameters before each statement, so calls on one
 * instance must not overlap. When CheckRight is on, single-row reads, updates, deletes, lists and
 * counts can be narrowed to rows whose P1856_12_267 matches one of the user's sub-instances. Add,
 * Modify and Delete end by recounting rows that share a P1856_12_257 and have a null P1856_12_260,
 * and storing that count in P1856_2_31 of the matching O1856_2 row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlTypes;

using CalbeRio;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.OleDb
{
	public class Card : OleDbBase, ICard, IDalBase
	{
		/// <summary>
		/// These explicit interface members forward to the base members, so callers holding an
		/// IDalBase set the same Manager, Lang and CheckRight that every query below reads.
		/// </summary>
		IManager IDalBase.Manager { get { return this.Manager; } set { this.Manager = value; } }
		string IDalBase.Lang { get { return this.Lang; } set { this.Lang = value; } }
		bool IDalBase.CheckRight { get { return this.CheckRight; } set { this.CheckRight = value; } }

		/// <summary>
		/// Returns 0 when no row matches, because ExecuteScalar then yields null; the cast assumes
		/// the driver returns P1856_12_256 as an Int32.
		/// </summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_255", MapType("P1856_12_255")).Value = guid;
			// OLE DB binds ? placeholders by position, not by parameter name, so in every
			// statement here the order of Parameters.Add calls must match the order of the ?
			// marks.
			this.Command.CommandText = "SELECT " + MapColumn("P1856_12_256") + " FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_255") + "=?";
			object innerID = this.Command.ExecuteScalar();
			if (innerID == null)
				return 0;
			return (int)innerID;
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid: Guid.Empty stands for "no row", so callers cannot tell a
		/// missing row from a stored empty guid.
		/// </summary>
		public System.Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P1856_12_255") + " FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_256") + "=?";
			object guid = this.Command.ExecuteScalar();
			if (guid == null)
				return System.Guid.Empty;
			return (System.Guid)guid;
		}

		/// <summary>
		/// The runtime type of id picks the key column: a Guid matches P1856_12_255, anything else
		/// P1856_12_256. Returns null when no row passes both the key and the rights filter.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> rv = new Dictionary<string, object>();

			StringBuilder sb = new StringBuilder("SELECT TOP 1");

			sb.Append(" " + MapColumn("P1856_12_255"));
			sb.Append("," + MapColumn("P1856_12_256"));
			sb.Append("," + MapColumn("P1856_12_257"));
			// These two columns take Lang, so MapColumn can resolve them to a language-specific
			// column.
			sb.Append("," + MapColumn("P1856_12_258", Lang));
			sb.Append("," + MapColumn("P1856_12_259", Lang));
			sb.Append("," + MapColumn("P1856_12_260"));
			sb.Append("," + MapColumn("P1856_12_267"));
			sb.Append(" FROM " + MapTable("O1856_12"));

			if (id is System.Guid)
			{
				sb.Append(" WHERE " + MapColumn("P1856_12_255") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1856_12_255", MapType("P1856_12_255")).Value = id;
			}
			else
			{
				sb.Append(" WHERE " + MapColumn("P1856_12_256") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			}
			// The rights filter is added only when CheckRight is set, a user is present, the
			// user's Namespace is not CalbeRio.SystemModule, and the first Instances row for this
			// InstanceID has P1810_3_452 true.
			if (this.CheckRight)
			{
				Dictionary<string, string> user = this.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							// Each ';'-separated entry is split on '|' and only its first part is
							// parsed as a Guid. Two entries give " AND (col=? OR col=?)" and two
							// parameters, added after the key parameter so positions line up. An
							// entry whose first part is not a valid guid makes the Guid
							// constructor throw.
							string[] subInstanceIDs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subInstanceIDs.Length; i++)
							{
								string subInstanceID = subInstanceIDs[i];
								string[] parts = subInstanceID.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1856_12_267") + "=?");
								this.Command.Parameters.Add("@P1856_12_267", MapType("P1856_12_267")).Value = new System.Guid(parts[0]);
							}
							sb.Append(")");
						}
				}
			}

			this.Command.CommandText = sb.ToString();
			this.DataReader = this.Command.ExecuteReader();

			// An empty result closes the reader here, because the shared DataReader must be closed
			// before the Command runs again.
			if (!this.DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}

			this.DataReader.Read();

			// Reads go by position, so index must follow the SELECT column order exactly;
			// reordering the SELECT means reordering these lines.
			int index = 0;
			rv["P1856_12_255"] = this.DataReader[index++];
			rv["P1856_12_256"] = this.DataReader[index++];
			rv["P1856_12_257"] = this.DataReader[index++];
			rv["P1856_12_258"] = this.DataReader[index++];
			rv["P1856_12_259"] = this.DataReader[index++];
			// Only P1856_12_260 and P1856_12_267 turn DBNull into Guid.Empty; the other columns
			// pass DBNull through unchanged.
			rv["P1856_12_260"] = this.DataReader[index] == DBNull.Value? System.Guid.Empty : this.DataReader[index];
			index++;
			rv["P1856_12_267"] = this.DataReader[index] == DBNull.Value? System.Guid.Empty : this.DataReader[index];
			index++;
			this.DataReader.Close();

			return rv;
		}

		/// <summary>
		/// Mutates the caller's dictionary: Dictionary.Add throws if item already holds
		/// P1856_12_261, which is set here to "|Lang|", e.g. "|en|".
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			this.Command.Parameters.Clear();

			item.Add("P1856_12_261", "|" + Lang + "|");

			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();

			// PrepareParameters receives both builders and the item, and is expected to fill the
			// column list, the placeholder list and the matching parameters in the same order.
			PrepareParameters(columns, values, item);

			this.Command.CommandText = "INSERT INTO " + MapTable("O1856_12") + "(" + columns + ") VALUES(" + values + ")";
			this.Command.ExecuteNonQuery();

			// The count uses the P1856_12_257 value from item, so item must contain that key or
			// the indexer throws.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_257", MapType("P1856_12_257")).Value = item["P1856_12_257"];
			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_257") + "=? AND " + MapColumn("P1856_12_260") + " IS NULL";
			object val = this.Command.ExecuteScalar();

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_2_31", MapType("P1856_2_31")).Value = val;
			this.Command.Parameters.Add("@P1856_2_24", MapType("P1856_2_24")).Value = item["P1856_12_257"];
			this.Command.CommandText = "UPDATE " + MapTable("O1856_2") + " SET " + MapColumn("P1856_2_31") + "=? WHERE " + MapColumn("P1856_2_24") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Modify adds Lang to the row's language list if it is missing: with stored "|en|" and
		/// Lang "fr", P1856_12_261 becomes "|en|fr|". If no row has this id, ExecuteScalar returns
		/// null and ToString throws before any update.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P1856_12_261") + " FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_256") + "=?";
			var modifiedLang = this.Command.ExecuteScalar().ToString();
			if(!modifiedLang.Contains("|" + this.Lang + "|"))
				changes.Add("P1856_12_261", modifiedLang + Lang + "|");

			StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1856_12") + " SET ");

			// Clearing after the language lookup lets the SET parameters come first, then the id,
			// then any sub-instance guids, matching the order of the ? marks.
			this.Command.Parameters.Clear();
			PrepareParameters(sb, changes);

			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			sb.Append(" WHERE " + MapColumn("P1856_12_256") + "=?");
			if (this.CheckRight)
			{
				Dictionary<string, string> user = this.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							string[] subInstanceIDs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subInstanceIDs.Length; i++)
							{
								string subInstanceID = subInstanceIDs[i];
								string[] parts = subInstanceID.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1856_12_267") + "=?");
								this.Command.Parameters.Add("@P1856_12_267", MapType("P1856_12_267")).Value = new System.Guid(parts[0]);
							}
							sb.Append(")");
						}
				}
			}

			this.Command.CommandText = sb.ToString();
			this.Command.ExecuteNonQuery();

			// P1856_12_257 is read after the update, so the count is stored for the group the row
			// belongs to now.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			this.Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_12_257") + " FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_256") + "=?";
			object id_P1856_2_24 = this.Command.ExecuteScalar();

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_257", MapType("P1856_12_257")).Value = id_P1856_2_24;
			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_260") + " IS NULL AND " + MapColumn("P1856_12_257") + "=?";
			object val = this.Command.ExecuteScalar();

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_2_31", MapType("P1856_2_31")).Value = val;
			this.Command.Parameters.Add("@P1856_2_24", MapType("P1856_2_24")).Value = id_P1856_2_24;
			this.Command.CommandText = "UPDATE " + MapTable("O1856_2") + " SET " + MapColumn("P1856_2_31") + "=? WHERE " + MapColumn("P1856_2_24") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// P1856_12_257 is read before the DELETE, because the row can no longer be queried once it
		/// is gone.
		/// </summary>
		public void Delete(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;

			this.Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_12_257") + " FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_256") + "=?";
			object id_P1856_2_24 = this.Command.ExecuteScalar();
			this.Command.Parameters.Clear();
			// Parameters are cleared and the id is added again so the DELETE's parameter positions
			// start fresh.
			this.Command.Parameters.Add("@P1856_12_256", MapType("P1856_12_256")).Value = id;
			StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_256") + "=?");
			if (this.CheckRight)
			{
				Dictionary<string, string> user = this.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							string[] subInstanceIDs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subInstanceIDs.Length; i++)
							{
								string subInstanceID = subInstanceIDs[i];
								string[] parts = subInstanceID.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1856_12_267") + "=?");
								this.Command.Parameters.Add("@P1856_12_267", MapType("P1856_12_267")).Value = new System.Guid(parts[0]);
							}
							sb.Append(")");
						}
				}
			}

			this.Command.CommandText = sb.ToString();
			this.Command.ExecuteNonQuery();

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_12_257", MapType("P1856_12_257")).Value = id_P1856_2_24;
			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_12") + " WHERE " + MapColumn("P1856_12_260") + " IS NULL AND " + MapColumn("P1856_12_257") + "=?";
			object val = this.Command.ExecuteScalar();

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1856_2_31", MapType("P1856_2_31")).Value = val;
			this.Command.Parameters.Add("@P1856_2_24", MapType("P1856_2_24")).Value = id_P1856_2_24;
			this.Command.CommandText = "UPDATE " + MapTable("O1856_2") + " SET " + MapColumn("P1856_2_31") + "=? WHERE " + MapColumn("P1856_2_24") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Paging is done in two steps: the query asks for TOP page*pageSize rows, and the reader
		/// loop skips the first (page-1)*pageSize. For page 3 and pageSize 20 that is TOP 60, skip
		/// 40, keep 20.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable rv = new DataTable();
			rv.Columns.Add("P1856_12_255", MapCSType("P1856_12_255"));
			rv.Columns.Add("P1856_12_256", MapCSType("P1856_12_256"));
			rv.Columns.Add("P1856_12_257", MapCSType("P1856_12_257"));
			rv.Columns.Add("P1856_12_258", MapCSType("P1856_12_258"));
			rv.Columns.Add("P1856_12_259", MapCSType("P1856_12_259"));
			rv.Columns.Add("P1856_12_260", MapCSType("P1856_12_260"));
			rv.Columns.Add("P1856_12_267", MapCSType("P1856_12_267"));

			this.Command.Parameters.Clear();

			StringBuilder condSb = new StringBuilder();

			if (!string.IsNullOrEmpty(condition))
			{
				// Only rows whose language list contains "|Lang|" are listed. The caller's
				// condition is wrapped in parentheses before ParseCondition processes the builder.
				condSb.Append(" WHERE P1856_12_261 LIKE '%|" + Lang + "|%' AND ");
				condSb.Append("(" + condition + ")");
				ParseCondition(condSb, "");
			}
			else
				condSb.Append(" WHERE " + MapColumn("P1856_12_261") + " LIKE '%|" + Lang + "|%'");

			if (this.CheckRight)
			{
				Dictionary<string, string> user = this.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							// condSb always holds a WHERE clause by this point, so the rights
							// filter is always joined with AND.
							if(condSb.Length > 0)
							condSb.Append(" AND ");
							condSb.Append("(");
							string[] subInstanceIDs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subInstanceIDs.Length; i++)
							{
								string subInstanceID = subInstanceIDs[i];
								string[] parts = subInstanceID.Split('|');
								if (i > 0)
									condSb.Append(" OR ");
								condSb.Append(MapColumn("P1856_12_267") + "=?");
								this.Command.Parameters.Add("@P1856_12_267", MapType("P1856_12_267")).Value = new System.Guid(parts[0]);
							}
							condSb.Append(")");
						}
				}
			}

			// Without a caller sort, newest-first by P1856_12_256 descending.
			if(!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1856_12_256") + " DESC";

			StringBuilder sb = new StringBuilder("SELECT");
			// When page or pageSize is zero or negative no TOP is added and the whole filtered set
			// is read.
			if (page > 0 && pageSize > 0)
				sb.Append(" TOP " + (page * pageSize));
			sb.Append(" " + MapColumn("P1856_12_255"));
			sb.Append("," + MapColumn("P1856_12_256"));
			sb.Append("," + MapColumn("P1856_12_257"));
			sb.Append("," + MapColumn("P1856_12_258", Lang));
			sb.Append("," + MapColumn("P1856_12_259", Lang));
			sb.Append("," + MapColumn("P1856_12_260"));
			sb.Append("," + MapColumn("P1856_12_267"));
			sb.Append(" FROM " + MapTable("O1856_12"));
			sb.Append(condSb + sort);

			this.Command.CommandText = sb.ToString();

			// With page 0 and pageSize 20, from is -20, so nothing is skipped and the first 20
			// rows are kept; pageSize -1 bypasses skip and stop, so every row is returned.
			int cur = 0, count = 0, from = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (cur < from)
					{
						cur++;
						continue;
					}
					else if (count == pageSize)
						break;
				}
				DataRow dr = rv.NewRow();
				int index = 0;
				dr["P1856_12_255"] = this.DataReader[index++];
				dr["P1856_12_256"] = this.DataReader[index++];
				dr["P1856_12_257"] = this.DataReader[index++];
				dr["P1856_12_258"] = this.DataReader[index++];
				dr["P1856_12_259"] = this.DataReader[index++];
				dr["P1856_12_260"] = this.DataReader[index] == DBNull.Value? System.Guid.Empty : this.DataReader[index];
				index++;
				dr["P1856_12_267"] = this.DataReader[index] == DBNull.Value? System.Guid.Empty : this.DataReader[index];
				index++;
				rv.Rows.Add(dr);
				count++;
			}
			this.DataReader.Close();

			return rv;
		}

		/// <summary>
		/// Builds the same language and rights filter as List, so the count matches the unpaged
		/// List result for the same condition.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			this.Command.Parameters.Clear();

			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(condition))
			{
				sb.Append(" WHERE P1856_12_261 LIKE '%|" + Lang + "|%' AND ");
				sb.Append("(" + condition + ")");
				ParseCondition(sb, "");
			}
			else
				sb.Append(" WHERE " + MapColumn("P1856_12_261") + " LIKE '%|" + Lang + "|%'");

			if (this.CheckRight)
			{
				Dictionary<string, string> user = this.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							if(sb.Length > 0)
							sb.Append(" AND ");
							sb.Append("(");
							string[] subInstanceIDs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subInstanceIDs.Length; i++)
							{
								string subInstanceID = subInstanceIDs[i];
								string[] parts = subInstanceID.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1856_12_267") + "=?");
								this.Command.Parameters.Add("@P1856_12_267", MapType("P1856_12_267")).Value = new System.Guid(parts[0]);
							}
							sb.Append(")");
						}
				}
			}

			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_12") + sb;
			// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}
	}
}
