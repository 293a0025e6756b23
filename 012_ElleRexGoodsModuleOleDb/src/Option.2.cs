/*
 * Reads and writes the O1856_26 records, nested as Type.Spec.Option, through the Command and
 * DataReader inherited from OleDbBase. Each method clears Command.Parameters, builds SQL text with
 * MapTable and MapColumn, and binds values to '?' placeholders. OleDb matches these placeholders
 * by position, so parameters must be added in the order their placeholders appear. Each row has a
 * language marker column, P1856_26_395, holding text such as "|en|": Add sets it, Modify extends
 * it, and List and GetRecordCount filter on it. When CheckRight is set, every method except the
 * two key lookups and Add can also append an OR filter on P1856_26_263, built from the current
 * user's sub-instance list.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using CalbeRio;
using ElleRex.GoodsModule.Dal.Type.Spec;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Type
	{
	public partial class Spec
	{
	/// <summary>
	/// Holds no fields of its own. All working state is the inherited Command and DataReader, so
	/// two calls on one instance must not run at the same time.
	/// </summary>
	public class Option : OleDbBase, IOption
	{
	    
	    /// <summary>
	    /// Maps the Guid key P1856_26_391 to the integer key P1856_26_392 of the same row, without
	    /// any rights or language filter.
	    /// </summary>
	    public int GetInnerIDFromGuid(Guid guid)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_26_391", MapType("P1856_26_391")).Value = guid;
	        Command.CommandText = "SELECT " + MapColumn("P1856_26_392") + " FROM " + MapTable("O1856_26") + " WHERE " + MapColumn("P1856_26_391") + "=?";
            object id = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, so an unknown Guid yields 0.
            if (id == null) return 0;
            else return (int)id;
	    }
	    
	    /// <summary>
	    /// Does the reverse of GetInnerIDFromGuid: it takes an integer key and returns the Guid, or
	    /// Guid.Empty when no row matches.
	    /// </summary>
	    public Guid GetGuidFromInnerID(object id)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_26_392", MapType("P1856_26_392")).Value = id;
	        Command.CommandText = "SELECT " + MapColumn("P1856_26_391") + " FROM " + MapTable("O1856_26") + " WHERE " + MapColumn("P1856_26_392") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            else return (Guid)guid;
	    }
	    
		/// <summary>
		/// Returns one row as a dictionary keyed by the logical column names, or null when nothing
		/// matches, including a row that the rights filter excludes. A Guid argument selects on
		/// P1856_26_391; an argument of any other type is bound against the integer key
		/// P1856_26_392.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
		    Dictionary<string, object> retValue = new Dictionary<string, object>();
		    StringBuilder statment = new StringBuilder("SELECT TOP 1");
		    statment.Append(" " + MapColumn("P1856_26_391"));
		    statment.Append("," + MapColumn("P1856_26_392"));
		    // Only this column goes through the language-aware MapColumn overload, but its value
		    // is still stored under the plain key P1856_26_394.
		    statment.Append("," + MapColumn("P1856_26_394", Lang));
		    statment.Append("," + MapColumn("P1856_26_276"));
		    statment.Append("," + MapColumn("P1856_26_219"));
		    statment.Append(" FROM " + MapTable("O1856_26"));
		    
		    if(id is Guid)
		    {
		        statment.Append(" WHERE " + MapColumn("P1856_26_391") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_26_391", MapType("P1856_26_391")).Value = id;
		    }
		    else
		    {
    	        statment.Append(" WHERE " + MapColumn("P1856_26_392") + "=?");
		        Command.Parameters.Clear();
		        Command.Parameters.Add("@P1856_26_392", MapType("P1856_26_392")).Value = id;
		    }

			// The rights filter is added only when CheckRight is set, a user is present, the
			// user's namespace is not CalbeRio.SystemModule, and the instance row's P1810_3_452
			// value converts to true.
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
						// The user entry is a ';'-separated list. Each item is split on '|' and
						// only its first part, a Guid string, is used. With two items the text
						// becomes " AND (col=? OR col=?)". A missing dictionary key throws
						// KeyNotFoundException, and a first part that is not a Guid makes new Guid
						// throw FormatException.
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) statment.Append(" OR ");

					        statment.Append(MapColumn("P1856_26_263") + "=?");
					        // Each rights parameter is added after the key parameter, in the same
					        // order as its placeholder. Reusing the same parameter name is
					        // harmless because OleDb binds by position.
					        Command.Parameters.Add("@P1856_26_263", MapType("P1856_26_263")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			DataReader = Command.ExecuteReader();

			// Checking HasRows lets the method close the reader and return null before reading
			// from an empty result.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			// Values are read by position, so these reads must stay in the order the columns were
			// appended to the SELECT.
			int colPos = 0;
			retValue["P1856_26_391"] = DataReader[colPos++];
			retValue["P1856_26_392"] = DataReader[colPos++];
			retValue["P1856_26_394"] = DataReader[colPos++];
			retValue["P1856_26_276"] = DataReader[colPos++];
			retValue["P1856_26_219"] = DataReader[colPos++];

			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Inserts a row from the caller's dictionary and changes that dictionary in place. Any
		/// P1856_26_395 value in it is overwritten with a marker for the current language only.
		/// PrepareParameters fills the column-list and value-list builders used in the INSERT.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			item["P1856_26_395"] = "|" + Lang + "|";
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
	        Command.CommandText = "INSERT INTO " + MapTable("O1856_26") + "(" + columns + ") VALUES(" + values + ")";
	        
			Command.ExecuteNonQuery();
		}

	    /// <summary>
	    /// Updates the row whose integer key is id. It first reads the stored language marker, and
	    /// if Lang is absent it adds the extended marker to changes: "|en|" with Lang "fr" becomes
	    /// "|en|fr|". changes.Add throws if the caller already supplied that key. For an unknown
	    /// id, ExecuteScalar returns null and ToString throws before any update runs.
	    /// </summary>
	    public void Modify(int id, Dictionary<string, object> changes)
	    {
	        Command.Parameters.Clear();
	        Command.Parameters.Add("@P1856_26_392", MapType("P1856_26_392")).Value = id;

	        Command.CommandText = "SELECT " + MapColumn("P1856_26_395") + " FROM " + MapTable("O1856_26") + " WHERE " + MapColumn("P1856_26_392") + "=?";
	        string siteLanguages = Command.ExecuteScalar().ToString();
            if(!siteLanguages.Contains("|" + Lang + "|")) changes.Add("P1856_26_395", siteLanguages + Lang + "|");

            StringBuilder statment = new StringBuilder("UPDATE " + MapTable("O1856_26") + " SET ");
            // The lookup parameter is dropped here. PrepareParameters writes the SET part, then
            // the id parameter is added, which keeps the placeholder order: SET values, then id,
            // then any rights entries.
            Command.Parameters.Clear();
            PrepareParameters(statment, changes);
            Command.Parameters.Add("@P1856_26_392", MapType("P1856_26_392")).Value = id;
	        statment.Append(" WHERE " + MapColumn("P1856_26_392") + "=?");
	        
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

					        statment.Append(MapColumn("P1856_26_263") + "=?");
					        Command.Parameters.Add("@P1856_26_263", MapType("P1856_26_263")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
	    }

		/// <summary>
		/// Deletes by integer key, narrowed by the same rights filter as Modify. A row outside the
		/// user's sub-instances is left in place and no error is raised.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_26_392", MapType("P1856_26_392")).Value = id;
	        StringBuilder statment = new StringBuilder("DELETE FROM " + MapTable("O1856_26") + " WHERE " + MapColumn("P1856_26_392") + "=?");
	        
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

					        statment.Append(MapColumn("P1856_26_263") + "=?");
					        Command.Parameters.Add("@P1856_26_263", MapType("P1856_26_263")).Value = new Guid(subInstanceRightComps[0]);
						}
						statment.Append(")");
					}
				}
			}

			Command.CommandText = statment.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of rows as a DataTable whose column types come from MapCSType. Rows are
		/// ordered by ParseSort(sort), or by P1856_26_276 ascending when sort is empty.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable retValue = new DataTable();
			retValue.Columns.Add("P1856_26_391", MapCSType("P1856_26_391"));
			retValue.Columns.Add("P1856_26_392", MapCSType("P1856_26_392"));
			retValue.Columns.Add("P1856_26_394", MapCSType("P1856_26_394"));
			retValue.Columns.Add("P1856_26_276", MapCSType("P1856_26_276"));
			retValue.Columns.Add("P1856_26_219", MapCSType("P1856_26_219"));
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// Both branches keep only rows whose language marker contains "|Lang|". A non-empty
			// condition is wrapped in parentheses and ANDed on, and the whole builder, language
			// clause included, is then passed to ParseCondition.
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_26_395 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_26_395") + " LIKE '%|" + Lang + "|%'");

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
						// At this point where always holds the language clause, so the AND is
						// always appended.
						if(where.Length > 0) where.Append(" AND ");
				        where.Append("(");
						string[] subInstanceRights = user["SubInstancesOf"+InstanceID].Split(';');
						for(int i = 0; i < subInstanceRights.Length; i++)
						{
							string subInstanceRight = subInstanceRights[i];
							string[] subInstanceRightComps = subInstanceRight.Split('|');
							if(i > 0) where.Append(" OR ");

					        where.Append(MapColumn("P1856_26_263") + "=?");
					        Command.Parameters.Add("@P1856_26_263", MapType("P1856_26_263")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}

            if(!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1856_26_276") + " ASC";
			StringBuilder commandText = new StringBuilder("SELECT");
			// Paging asks for TOP page*pageSize rows and drops the leading ones in the loop. For
			// page 3 and pageSize 10, up to 30 rows come back, the first 20 are skipped and the
			// next 10 are kept. TOP is left out unless both values are positive.
			if(page > 0 && pageSize > 0) commandText.Append(" TOP " + (page * pageSize));
			commandText.Append(" " + MapColumn("P1856_26_391"));
			commandText.Append("," + MapColumn("P1856_26_392"));
			commandText.Append("," + MapColumn("P1856_26_394", Lang));
			commandText.Append("," + MapColumn("P1856_26_276"));
			commandText.Append("," + MapColumn("P1856_26_219"));
			commandText.Append(" FROM " + MapTable("O1856_26"));
			commandText.Append(where + sort);
			Command.CommandText = commandText.ToString();

			int pos = 0;
			int count = 0;
			// With pageSize -1 the skip-and-stop block is bypassed and every row is kept. With
			// page 0 and a positive pageSize, baseCount is negative, so nothing is skipped and the
			// first pageSize rows are kept.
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
					// Stops reading as soon as a full page has been collected, instead of draining
					// the reader.
					if(count == pageSize) break;
				}
				DataRow newRow = retValue.NewRow();
				int colPos = 0;
				newRow["P1856_26_391"] = DataReader[colPos++];
				newRow["P1856_26_392"] = DataReader[colPos++];
				newRow["P1856_26_394"] = DataReader[colPos++];
				newRow["P1856_26_276"] = DataReader[colPos++];
				newRow["P1856_26_219"] = DataReader[colPos++];
				retValue.Rows.Add(newRow);
				++count;
			}
			DataReader.Close();

			return retValue;
		}

		/// <summary>
		/// Counts rows under the same language, condition and rights filters as List, so the result
		/// is the total that List pages over. No sort or TOP applies.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder where = new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
			    where.Append(" WHERE P1856_26_395 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			    where.Append(" WHERE " + MapColumn("P1856_26_395") + " LIKE '%|" + Lang + "|%'");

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

					        where.Append(MapColumn("P1856_26_263") + "=?");
					        Command.Parameters.Add("@P1856_26_263", MapType("P1856_26_263")).Value = new Guid(subInstanceRightComps[0]);
						}
						where.Append(")");
					}
				}
			}
	        
	        Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_26") + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		
	}
	}
	}
}
