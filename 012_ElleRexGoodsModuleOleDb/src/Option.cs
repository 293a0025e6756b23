/*
 * Reads and writes the O1856_8 records, nested as Type.Property.Option, using the inherited
 * Command and DataReader from OleDbBase. Every method starts by clearing Command.Parameters and
 * binds its values to positional '?' placeholders, so the order of Add calls must follow the order
 * of placeholders in the text. The integer column P1856_8_141 holds a display order: Add gives new
 * rows the next value, Move shifts neighbouring rows, and List sorts on it by default. The
 * language marker P1856_8_142 is set by Add, extended by Modify and filtered on by List and
 * GetRecordCount. A per-user filter on P1856_8_247 is added under CheckRight.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using CalbeRio;
using ElleRex.GoodsModule.Dal.Type.Property;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Type
	{
	public partial class Property
	{
	/// <summary>
	/// Holds no fields of its own. Command and DataReader are shared by every method, so calls on
	/// one instance must run one at a time.
	/// </summary>
	public class Option : OleDbBase, IOption
	{
	    
	    /// <summary>
	    /// Maps the Guid key P1856_8_137 to the integer key P1856_8_138, with no rights or language
	    /// filter.
	    /// </summary>
	    public int GetInnerIDFromGuid(Guid guid)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_8_137", MapType("P1856_8_137")).Value = guid;
	        Command.CommandText = "SELECT " + MapColumn("P1856_8_138") + " FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_137") + "=?";
            object id = Command.ExecuteScalar();
            // A Guid with no matching row makes ExecuteScalar return null, so the result is 0.
            if (id == null) return 0;
            else return (int)id;
	    }
	    
	    /// <summary>
	    /// Maps the integer key back to the Guid, returning Guid.Empty when no row matches.
	    /// </summary>
	    public Guid GetGuidFromInnerID(object id)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138")).Value = id;
	        Command.CommandText = "SELECT " + MapColumn("P1856_8_137") + " FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_138") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            else return (Guid)guid;
	    }
	    
		/// <summary>
		/// Returns one row keyed by logical column names, or null when no row passes the key and
		/// rights filters. Passing a Guid selects by P1856_8_137; passing anything else binds the
		/// value to the integer key P1856_8_138.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
		    Dictionary<string, object> retValue = new Dictionary<string, object>();
		    StringBuilder statment = new StringBuilder("SELECT TOP 1");
		    statment.Append(" " + MapColumn("P1856_8_137"));
		    statment.Append("," + MapColumn("P1856_8_138"));
		    // The language-aware MapColumn overload picks the physical column for Lang, but the
		    // result is still stored under P1856_8_140.
		    statment.Append("," + MapColumn("P1856_8_140", Lang));
		    statment.Append(" FROM " + MapTable("O1856_8"));
		    
		    if(id is Guid)
		    {
		        statment.Append(" WHERE " + MapColumn("P1856_8_137") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_8_137", MapType("P1856_8_137")).Value = id;
		    }
		    else
		    {
    	        statment.Append(" WHERE " + MapColumn("P1856_8_138") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138")).Value = id;
		    }

			// A filter is appended only for a user outside CalbeRio.SystemModule whose instance
			// row has P1810_3_452 set to true; in every other case the key condition stands alone.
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
						// For the entry "g1|x;g2|y" the statement gains " AND (col=? OR col=?)"
						// with g1 and g2 bound in that order. Only the part before the first '|'
						// is used, and it must parse as a Guid.
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) statment.Append(" OR ");

					        statment.Append(MapColumn("P1856_8_247") + "=?");
					        // The key parameter was added first, so the rights parameters follow
					        // it in the same order as their placeholders.
					        Command.Parameters.Add("@P1856_8_247", MapType("P1856_8_247")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			DataReader = Command.ExecuteReader();

			// An empty result closes the reader and returns null, so callers must check for null.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			// The reads depend on column position and must match the order of the SELECT list.
			int colPos = 0;
			retValue["P1856_8_137"] = DataReader[colPos++];
			retValue["P1856_8_138"] = DataReader[colPos++];
			retValue["P1856_8_140"] = DataReader[colPos++];

			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Inserts a row and fills in two values in the caller's dictionary first. If no order
		/// value is given, the next one is taken from the table. The language marker is then
		/// overwritten with the current language alone.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			if(!item.ContainsKey("P1856_8_141"))
			{
				// MAX+1 gives the next order number: with a highest value of 7 the new row gets 8.
				// Two inserts running at once could read the same maximum.
				Command.CommandText = "SELECT MAX(" + MapColumn("P1856_8_141") + ") + 1 FROM " + MapTable("O1856_8");
				object sort = Command.ExecuteScalar();
				// On an empty table MAX yields DBNull, so the first row gets order 1.
				if (sort == DBNull.Value) item["P1856_8_141"] = 1;
				else item["P1856_8_141"] = sort;
			}
			item["P1856_8_142"] = "|" + Lang + "|";
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
	        Command.CommandText = "INSERT INTO " + MapTable("O1856_8") + "(" + columns + ") VALUES(" + values + ")";
	        
			Command.ExecuteNonQuery();
		}

	    /// <summary>
	    /// Before updating the row with integer key id, appends Lang to its stored marker when
	    /// absent: "|en|" becomes "|en|fr|" for Lang "fr". changes.Add throws if changes already
	    /// has that key. An unknown id makes ExecuteScalar return null, and ToString then throws.
	    /// </summary>
	    public void Modify(int id, Dictionary<string, object> changes)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138")).Value = id;

	        Command.CommandText = "SELECT " + MapColumn("P1856_8_142") + " FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_138") + "=?";
	        string siteLanguages = Command.ExecuteScalar().ToString();
            if(!siteLanguages.Contains("|" + Lang + "|")) changes.Add("P1856_8_142", siteLanguages + Lang + "|");

            StringBuilder statment = new StringBuilder("UPDATE " + MapTable("O1856_8") + " SET ");
            // Clearing after the marker lookup lets PrepareParameters put the SET parameters
            // first; the id parameter follows to match the order of the WHERE clause.
            Command.Parameters.Clear();
            PrepareParameters(statment, changes);
            Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138")).Value = id;
	        statment.Append(" WHERE " + MapColumn("P1856_8_138") + "=?");
	        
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

					        statment.Append(MapColumn("P1856_8_247") + "=?");
					        Command.Parameters.Add("@P1856_8_247", MapType("P1856_8_247")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
	    }

		/// <summary>
		/// Deletes by integer key under the same rights filter as Modify. A row the filter excludes
		/// is not deleted and nothing is reported.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138")).Value = id;
	        StringBuilder statment = new StringBuilder("DELETE FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_138") + "=?");
	        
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

					        statment.Append(MapColumn("P1856_8_247") + "=?");
					        Command.Parameters.Add("@P1856_8_247", MapType("P1856_8_247")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves the row with integer key from to the order position held by the row to, shifting
		/// the rows in between by one. Move applies no rights or language filter.
		/// </summary>
		public void Move(int from, int to)
		{
			// Equal keys mean there is nothing to move.
			if(from == to) return;
			
			Command.Parameters.Clear();
			// One parameter is reused for both lookups and the final update, with only its value
			// changed between queries.
			Command.Parameters.Add("@P1856_8_138", MapType("P1856_8_138"));

            Command.CommandText = "SELECT " + MapColumn("P1856_8_141") + " FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_138") + "=?";
			Command.Parameters["@P1856_8_138"].Value = to;
            // An id with no row yields null, which Convert.ToInt32 turns into 0.
            int toSort = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1856_8_141") + " FROM " + MapTable("O1856_8") + " WHERE " + MapColumn("P1856_8_138") + "=?";
			// from is read second so the parameter still holds it for the final UPDATE that places
			// the moved row.
			Command.Parameters["@P1856_8_138"].Value = from;
            int fromSort = Convert.ToInt32(Command.ExecuteScalar());

			// Moving down: with fromSort 2 and toSort 5, rows at 3, 4 and 5 drop to 2, 3 and 4,
			// and the moved row becomes 5. The moved row sits at fromSort, outside the shifted
			// range, so it is not shifted first. Equal sort values give an empty range and only
			// the final set runs.
			if(fromSort <= toSort)
			{
                Command.CommandText = "UPDATE " + MapTable("O1856_8") + " SET " + MapColumn("P1856_8_141") + "=" + MapColumn("P1856_8_141") + "-1 WHERE " + MapColumn("P1856_8_141") + "<=" + toSort + " AND " + MapColumn("P1856_8_141") + " > " + fromSort;
                Command.ExecuteNonQuery();
                
                Command.CommandText = "UPDATE " + MapTable("O1856_8") + " SET " + MapColumn("P1856_8_141") + "=" + toSort + " WHERE " + MapColumn("P1856_8_138") + "=?";
                Command.ExecuteNonQuery();
			}
			else
			{
                // Moving up: with fromSort 5 and toSort 2, rows at 2, 3 and 4 rise to 3, 4 and 5,
                // and the moved row becomes 2.
                Command.CommandText = "UPDATE " + MapTable("O1856_8") + " SET " + MapColumn("P1856_8_141") + "=" + MapColumn("P1856_8_141") + "+1 WHERE " + MapColumn("P1856_8_141") + ">=" + toSort + " AND " + MapColumn("P1856_8_141") + " < " + fromSort;
                Command.ExecuteNonQuery();
                
                Command.CommandText = "UPDATE " + MapTable("O1856_8") + " SET " + MapColumn("P1856_8_141") + "=" + toSort + " WHERE " + MapColumn("P1856_8_138") + "=?";
                Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns a page of rows as a DataTable. Its columns differ from Get: P1856_8_139 is
		/// included here, and only P1856_8_140 uses the language overload. Without a sort argument,
		/// rows are ordered by P1856_8_141 ascending.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable retValue = new DataTable();
			retValue.Columns.Add("P1856_8_137", MapCSType("P1856_8_137"));
			retValue.Columns.Add("P1856_8_138", MapCSType("P1856_8_138"));
			retValue.Columns.Add("P1856_8_139", MapCSType("P1856_8_139"));
			retValue.Columns.Add("P1856_8_140", MapCSType("P1856_8_140"));
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// Rows are always limited to those whose marker contains "|Lang|". A non-empty
			// condition is ANDed inside parentheses, and the combined builder is passed to
			// ParseCondition.
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_8_142 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_8_142") + " LIKE '%|" + Lang + "|%'");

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
						// where is never empty here because the language clause is always present.
						if(where.Length > 0) where.Append(" AND ");
				        where.Append("(");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) where.Append(" OR ");

					        where.Append(MapColumn("P1856_8_247") + "=?");
					        Command.Parameters.Add("@P1856_8_247", MapType("P1856_8_247")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}

            if(!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1856_8_141") + " ASC";
			StringBuilder commandText = new StringBuilder("SELECT");
			// Rows are fetched up to page*pageSize and the earlier pages are skipped below: page 2
			// with pageSize 25 reads at most 50 rows and keeps rows 26 to 50.
			if(page > 0 && pageSize > 0) commandText.Append(" TOP " + (page * pageSize));
			commandText.Append(" " + MapColumn("P1856_8_137"));
			commandText.Append("," + MapColumn("P1856_8_138"));
			commandText.Append("," + MapColumn("P1856_8_139"));
			commandText.Append("," + MapColumn("P1856_8_140", Lang));
			commandText.Append(" FROM " + MapTable("O1856_8"));
			commandText.Append(where + sort);
			Command.CommandText = commandText.ToString();

			int pos = 0;
			int count = 0;
			// With pageSize -1 all rows are returned because the paging block is skipped. With
			// page 0 and a positive size, baseCount is negative and the first pageSize rows are
			// kept.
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
					// Reading stops once count reaches pageSize.
					if(count == pageSize) break;
				}
				DataRow newRow = retValue.NewRow();
				int colPos = 0;
				newRow["P1856_8_137"] = DataReader[colPos++];
				newRow["P1856_8_138"] = DataReader[colPos++];
				newRow["P1856_8_139"] = DataReader[colPos++];
				newRow["P1856_8_140"] = DataReader[colPos++];
				retValue.Rows.Add(newRow);
				++count;
			}
			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Uses the same filters as List, so the result matches the number of rows List can page
		/// through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_8_142 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_8_142") + " LIKE '%|" + Lang + "|%'");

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

					        where.Append(MapColumn("P1856_8_247") + "=?");
					        Command.Parameters.Add("@P1856_8_247", MapType("P1856_8_247")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}
	        
	        Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_8") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		
	}
	}
	}
}
