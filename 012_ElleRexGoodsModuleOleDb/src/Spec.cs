/*
 * Reads and writes the O1856_25 records as the Type.Spec part of the partial Type class, using the
 * Command and DataReader from OleDbBase. Queries are built as text from MapTable and MapColumn
 * names, with values bound to positional '?' placeholders whose Add order must follow the text.
 * P1856_25_443 holds a display order filled by Add, rearranged by Move and used as List's default
 * sort. P1856_25_399 holds the "|lang|" marker that Add sets, Modify extends and List and
 * GetRecordCount filter on. Under CheckRight, operations may be narrowed to the user's
 * sub-instances through P1856_25_262.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using CalbeRio;
using ElleRex.GoodsModule.Dal.Type;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Type
	{
	public partial class Spec : OleDbBase, ISpec
	{
	    
	    /// <summary>
	    /// Returns the integer key P1856_25_397 for a Guid in P1856_25_396, with no rights or
	    /// language filter.
	    /// </summary>
	    public int GetInnerIDFromGuid(Guid guid)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_25_396", MapType("P1856_25_396")).Value = guid;
	        Command.CommandText = "SELECT " + MapColumn("P1856_25_397") + " FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_396") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar returns null for a Guid with no row, giving 0.
            if (id == null) return 0;
            else return (int)id;
	    }
	    
	    /// <summary>
	    /// Returns the Guid for an integer key, or Guid.Empty when there is no such row.
	    /// </summary>
	    public Guid GetGuidFromInnerID(object id)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397")).Value = id;
	        Command.CommandText = "SELECT " + MapColumn("P1856_25_396") + " FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_397") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            else return (Guid)guid;
	    }
	    
		/// <summary>
		/// Reads one row into a dictionary of six values keyed by logical name, or returns null
		/// when no row passes. Guid arguments match P1856_25_396; all other values are bound to the
		/// integer key P1856_25_397.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
		    Dictionary<string, object> retValue = new Dictionary<string, object>();
		    StringBuilder statment = new StringBuilder("SELECT TOP 1");
		    statment.Append(" " + MapColumn("P1856_25_396"));
		    statment.Append("," + MapColumn("P1856_25_397"));
		    // Only P1856_25_398 is read through the language-aware overload, and it is stored
		    // under its plain key.
		    statment.Append("," + MapColumn("P1856_25_398", Lang));
		    statment.Append("," + MapColumn("P1856_25_441"));
		    statment.Append("," + MapColumn("P1856_25_442"));
		    statment.Append("," + MapColumn("P1856_25_443"));
		    statment.Append(" FROM " + MapTable("O1856_25"));
		    
		    if(id is Guid)
		    {
		        statment.Append(" WHERE " + MapColumn("P1856_25_396") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_25_396", MapType("P1856_25_396")).Value = id;
		    }
		    else
		    {
    	        statment.Append(" WHERE " + MapColumn("P1856_25_397") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397")).Value = id;
		    }

			// The rights filter applies only when CheckRight is true, a user exists, the user's
			// namespace differs from CalbeRio.SystemModule, and the instance's P1810_3_452 flag is
			// true.
			if(CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if(user != null)
				{
					if(user["Namespace"] == "CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(user["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
				        statment.Append(" AND (");
						// Each ';'-separated item contributes its text before '|' as a Guid,
						// joined with OR inside one AND group: "a|1;b|2" binds a then b. A missing
						// key throws KeyNotFoundException, and text that is not a Guid throws
						// FormatException.
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) statment.Append(" OR ");

					        statment.Append(MapColumn("P1856_25_262") + "=?");
					        // The key parameter is already first, and these follow in placeholder
					        // order. The repeated names do not matter to OleDb.
					        Command.Parameters.Add("@P1856_25_262", MapType("P1856_25_262")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			DataReader = Command.ExecuteReader();

			// An empty result returns null after closing the reader, which leaves it free for the
			// next call.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			// These reads go by ordinal and must follow the six-column SELECT order.
			int colPos = 0;
			retValue["P1856_25_396"] = DataReader[colPos++];
			retValue["P1856_25_397"] = DataReader[colPos++];
			retValue["P1856_25_398"] = DataReader[colPos++];
			retValue["P1856_25_441"] = DataReader[colPos++];
			retValue["P1856_25_442"] = DataReader[colPos++];
			retValue["P1856_25_443"] = DataReader[colPos++];

			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Inserts a row, filling in the order value when absent and adding the language marker.
		/// Here the marker is added with item.Add, so an item that already has P1856_25_399 causes
		/// ArgumentException before any SQL runs.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			if(!item.ContainsKey("P1856_25_443"))
			{
				// Takes the current maximum order plus one, e.g. 3 gives 4. It is read in a
				// separate statement before the insert.
				Command.CommandText = "SELECT MAX(" + MapColumn("P1856_25_443") + ") + 1 FROM " + MapTable("O1856_25");
				object sort = Command.ExecuteScalar();
				// DBNull from MAX means the table is empty, so the first row gets 1.
				if (sort == DBNull.Value) item["P1856_25_443"] = 1;
				else item["P1856_25_443"] = sort;
			}
			item.Add("P1856_25_399", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
	        Command.CommandText = "INSERT INTO " + MapTable("O1856_25") + "(" + columns + ") VALUES(" + values + ")";
	        
			Command.ExecuteNonQuery();
		}

	    /// <summary>
	    /// Extends the stored language marker with Lang when absent ("|en|" becomes "|en|it|" for
	    /// Lang "it") and then updates the row with integer key id. Adding the marker to changes
	    /// throws if the key is already there. A missing row makes the scalar null and ToString
	    /// throw.
	    /// </summary>
	    public void Modify(int id, Dictionary<string, object> changes)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397")).Value = id;

	        Command.CommandText = "SELECT " + MapColumn("P1856_25_399") + " FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_397") + "=?";
	        string siteLanguages = Command.ExecuteScalar().ToString();
            if(!siteLanguages.Contains("|" + Lang + "|")) changes.Add("P1856_25_399", siteLanguages + Lang + "|");

            StringBuilder statment = new StringBuilder("UPDATE " + MapTable("O1856_25") + " SET ");
            // Parameters are rebuilt so that the SET values come first, then the id, then any
            // rights Guids, which is the order of '?' in the finished statement.
            Command.Parameters.Clear();
            PrepareParameters(statment, changes);
            Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397")).Value = id;
	        statment.Append(" WHERE " + MapColumn("P1856_25_397") + "=?");
	        
			if(CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if(user != null)
				{
					if(user["Namespace"] == "CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(user["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
				        statment.Append(" AND (");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) statment.Append(" OR ");

					        statment.Append(MapColumn("P1856_25_262") + "=?");
					        Command.Parameters.Add("@P1856_25_262", MapType("P1856_25_262")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
	    }

		/// <summary>
		/// Deletes by integer key. The rights filter can make this match no row, in which case
		/// nothing happens.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397")).Value = id;
	        StringBuilder statment = new StringBuilder("DELETE FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_397") + "=?");
	        
			if(CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if(user != null)
				{
					if(user["Namespace"] == "CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(user["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
				        statment.Append(" AND (");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) statment.Append(" OR ");

					        statment.Append(MapColumn("P1856_25_262") + "=?");
					        Command.Parameters.Add("@P1856_25_262", MapType("P1856_25_262")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves the row with key from to the order position of the row with key to, shifting the
		/// rows in between by one. No rights or language filter is applied.
		/// </summary>
		public void Move(int from, int to)
		{
			// Identical keys return at once with no queries.
			if(from == to) return;
			
			Command.Parameters.Clear();
			// One positional parameter serves all three keyed statements; only its Value changes
			// between them.
			Command.Parameters.Add("@P1856_25_397", MapType("P1856_25_397"));

            Command.CommandText = "SELECT " + MapColumn("P1856_25_443") + " FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_397") + "=?";
			Command.Parameters["@P1856_25_397"].Value = to;
            // A key with no row returns null, and Convert.ToInt32(null) is 0.
            int toSort = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1856_25_443") + " FROM " + MapTable("O1856_25") + " WHERE " + MapColumn("P1856_25_397") + "=?";
			// Binding from last leaves it in place for the UPDATE that writes toSort to the moved
			// row.
			Command.Parameters["@P1856_25_397"].Value = from;
            int fromSort = Convert.ToInt32(Command.ExecuteScalar());

			// Down: fromSort 3 and toSort 6 shift rows at 4, 5 and 6 to 3, 4 and 5, then set the
			// moved row to 6. When the two sort values are equal the range is empty and only the
			// final set runs.
			if(fromSort <= toSort)
			{
                Command.CommandText = "UPDATE " + MapTable("O1856_25") + " SET " + MapColumn("P1856_25_443") + "=" + MapColumn("P1856_25_443") + "-1 WHERE " + MapColumn("P1856_25_443") + "<=" + toSort + " AND " + MapColumn("P1856_25_443") + " > " + fromSort;
                Command.ExecuteNonQuery();
                
                Command.CommandText = "UPDATE " + MapTable("O1856_25") + " SET " + MapColumn("P1856_25_443") + "=" + toSort + " WHERE " + MapColumn("P1856_25_397") + "=?";
                Command.ExecuteNonQuery();
			}
			else
			{
                // Up: fromSort 6 and toSort 3 shift rows at 3, 4 and 5 to 4, 5 and 6, then set the
                // moved row to 3. The row at fromSort is outside both ranges.
                Command.CommandText = "UPDATE " + MapTable("O1856_25") + " SET " + MapColumn("P1856_25_443") + "=" + MapColumn("P1856_25_443") + "+1 WHERE " + MapColumn("P1856_25_443") + ">=" + toSort + " AND " + MapColumn("P1856_25_443") + " < " + fromSort;
                Command.ExecuteNonQuery();
                
                Command.CommandText = "UPDATE " + MapTable("O1856_25") + " SET " + MapColumn("P1856_25_443") + "=" + toSort + " WHERE " + MapColumn("P1856_25_397") + "=?";
                Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns a page as a DataTable with the same six columns as Get. Rows are ordered by
		/// ParseSort(sort), or by P1856_25_443 ascending when sort is empty.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable retValue = new DataTable();
			retValue.Columns.Add("P1856_25_396", MapCSType("P1856_25_396"));
			retValue.Columns.Add("P1856_25_397", MapCSType("P1856_25_397"));
			retValue.Columns.Add("P1856_25_398", MapCSType("P1856_25_398"));
			retValue.Columns.Add("P1856_25_441", MapCSType("P1856_25_441"));
			retValue.Columns.Add("P1856_25_442", MapCSType("P1856_25_442"));
			retValue.Columns.Add("P1856_25_443", MapCSType("P1856_25_443"));
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// Rows always need a marker containing "|Lang|". A caller condition is parenthesised
			// and ANDed on, and the full builder is then passed to ParseCondition.
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_25_399 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_25_399") + " LIKE '%|" + Lang + "|%'");

			if(CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if(user != null)
				{
					if(user["Namespace"] == "CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(user["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						// The language clause is always in where, so this AND is always added.
						if(where.Length > 0) where.Append(" AND ");
				        where.Append("(");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) where.Append(" OR ");

					        where.Append(MapColumn("P1856_25_262") + "=?");
					        Command.Parameters.Add("@P1856_25_262", MapType("P1856_25_262")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}

            if(!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1856_25_443") + " ASC";
			StringBuilder commandText = new StringBuilder("SELECT");
			// Fetches up to page*pageSize rows and skips earlier pages in the loop: page 2 with
			// pageSize 8 reads at most 16 rows and keeps rows 9 to 16. TOP is only written when
			// both values are positive.
			if(page > 0 && pageSize > 0) commandText.Append(" TOP " + (page * pageSize));
			commandText.Append(" " + MapColumn("P1856_25_396"));
			commandText.Append("," + MapColumn("P1856_25_397"));
			commandText.Append("," + MapColumn("P1856_25_398", Lang));
			commandText.Append("," + MapColumn("P1856_25_441"));
			commandText.Append("," + MapColumn("P1856_25_442"));
			commandText.Append("," + MapColumn("P1856_25_443"));
			commandText.Append(" FROM " + MapTable("O1856_25"));
			commandText.Append(where + sort);
			Command.CommandText = commandText.ToString();

			int pos = 0;
			int count = 0;
			// For pageSize -1 the paging block is skipped and everything is returned. For page 0
			// with a positive size, baseCount is negative and the first pageSize rows are kept.
			int baseCount = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize != -1)
				{
					if(pos < baseCount)
					{
						++pos;
						continue;
					}
					// Collection stops when the page is full.
					if(count == pageSize) break;
				}
				DataRow newRow = retValue.NewRow();
				int colPos = 0;
				newRow["P1856_25_396"] = DataReader[colPos++];
				newRow["P1856_25_397"] = DataReader[colPos++];
				newRow["P1856_25_398"] = DataReader[colPos++];
				newRow["P1856_25_441"] = DataReader[colPos++];
				newRow["P1856_25_442"] = DataReader[colPos++];
				newRow["P1856_25_443"] = DataReader[colPos++];
				retValue.Rows.Add(newRow);
				++count;
			}
			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Applies List's language, condition and rights filters to a COUNT(*), so the result
		/// equals the number of rows List can page through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_25_399 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_25_399") + " LIKE '%|" + Lang + "|%'");

			if(CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if(user != null)
				{
					if(user["Namespace"] == "CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(user["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						if(where.Length > 0) where.Append(" AND ");
				        where.Append("(");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) where.Append(" OR ");

					        where.Append(MapColumn("P1856_25_262") + "=?");
					        Command.Parameters.Add("@P1856_25_262", MapType("P1856_25_262")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}
	        
	        Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_25") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		
	}
	}
}
