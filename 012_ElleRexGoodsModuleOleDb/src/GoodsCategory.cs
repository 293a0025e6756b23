/*
 * Reads and writes a tree of goods categories stored in one OLE DB table. Each row has a Guid key,
 * an integer inner id, a parent Guid, a dot-separated path of ancestor inner ids beginning with
 * "0", a global sort order and two optional ranking columns. Every method rebuilds the inherited
 * Command, clearing its parameters and mapping logical names through MapTable, MapColumn and
 * MapType before executing. OLE DB binds "?" placeholders by position, so the order of
 * Parameters.Add calls must match the order of "?" in the text. Add, Modify and Move keep the path
 * column consistent by walking parent links upward, and Delete and the move checks use that path
 * to find descendants. When CheckRight is set, queries are narrowed to sub-instance Guids read
 * from Manager.User.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using CalbeRio;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.OleDb
{
	/// <summary>
	/// All methods share the inherited Command and DataReader members. Each method closes any
	/// reader it opens before returning normally, so the next call can open a new one on the same
	/// Command.
	/// </summary>
	public class GoodsCategory:OleDbBase,IGoodsCategory,IDalBase
	{
				
		#region IGoodsCategory 成员

		/// <summary>
		/// ExecuteScalar yields null when no row has this Guid, so an unknown Guid gives 0. The
		/// cast expects the column to come back as an int.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111")).Value=guid;
			Command.CommandText="SELECT " + MapColumn("P1856_6_112") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_111") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return 0; else return (int)obj;
		}

		/// <summary>
		/// An unknown inner id gives Guid.Empty rather than null. The id is bound as whatever
		/// object is passed, typed by MapType.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=id;
			Command.CommandText="SELECT " + MapColumn("P1856_6_111") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return Guid.Empty; else return (Guid)obj;
		}

        /// <summary>
        /// Returns one row as a dictionary keyed by logical column names, or null. A string id is
        /// tried first against P1856_6_428. A Guid is matched on P1856_6_111, and anything else is
        /// matched on P1856_6_112. Columns 114, 115, 118 and 119 are read in the current Lang.
        /// </summary>
        public Dictionary<string, object> Get(object id)
		{
			Dictionary<string,object> item=new Dictionary<string,object>(); 
			// The reads at the end consume columns by index in exactly this order, so adding or
			// moving a column needs the same change in both places.
			StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
			cmdText.Append(" " + MapColumn("P1856_6_111"));
			cmdText.Append("," + MapColumn("P1856_6_112"));
			cmdText.Append("," + MapColumn("P1856_6_424"));
			cmdText.Append("," + MapColumn("P1856_6_113"));
			cmdText.Append("," + MapColumn("P1856_6_114",Lang));
			cmdText.Append("," + MapColumn("P1856_6_115",Lang));
			cmdText.Append("," + MapColumn("P1856_6_118",Lang));
			cmdText.Append("," + MapColumn("P1856_6_119",Lang));
			cmdText.Append("," + MapColumn("P1856_6_116"));
			cmdText.Append("," + MapColumn("P1856_6_117"));
			cmdText.Append("," + MapColumn("P1856_6_430"));
			cmdText.Append("," + MapColumn("P1856_6_426"));
			cmdText.Append("," + MapColumn("P1856_6_427"));
			cmdText.Append("," + MapColumn("P1856_6_428"));
			cmdText.Append("," + MapColumn("P1856_6_429"));
			cmdText.Append("," + MapColumn("P1856_6_121"));
			cmdText.Append("," + MapColumn("P1856_6_120"));
			cmdText.Append("," + MapColumn("P1856_6_244"));
			cmdText.Append(" FROM " + MapTable("O1856_6"));

			bool found=false;
			// On a hit against P1856_6_428, the reader is left open and is consumed below. The
			// Guid/number query and its rights filter are then not applied.
			if(id is string)
			{
				Command.CommandText=cmdText + " WHERE " + MapColumn("P1856_6_428") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_6_428",MapType("P1856_6_428")).Value=id;
				DataReader=Command.ExecuteReader();
				if(DataReader.HasRows)
					found=true;
				else
				{
					DataReader.Close();
					// On a miss, a string matching the Guid pattern becomes a Guid, so the next
					// block queries P1856_6_111. A string with no digit at all returns null. Any
					// other string falls through unchanged and is compared with P1856_6_112.
					if(Regex.IsMatch(id.ToString(),@"\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?"))id=new Guid(id.ToString());
					else if(!Regex.IsMatch(id.ToString(),"\\d+"))return null;
				}
			}

			if(!found)
			{
				if(id is Guid)
				{
					cmdText.Append(" WHERE " + MapColumn("P1856_6_111") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111")).Value=id;
				}
				else
				{
					cmdText.Append(" WHERE " + MapColumn("P1856_6_112") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=id;
				}

				// Users whose namespace is "CalbeRio.SystemModule" get no extra condition.
				// Otherwise, if the current instance row's P1810_3_452 flag is true, the query is
				// limited to the sub-instances listed for this instance.
				if(CheckRight)
				{
					Dictionary<string,string> m=(Dictionary<string,string>)Manager.User;
					if(m!=null)
					{
						if(m["Namespace"]=="CalbeRio.SystemModule")
						{
							if(Convert.ToBoolean(m["HasSelfLimitation"]))
							{
							}
						}
						else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							cmdText.Append(" AND (");
							// The list holds ';'-separated entries whose first '|' field is a
							// Guid. For example, "g1|a;g2|b" appends " AND (P1856_6_244=? OR
							// P1856_6_244=?)" and binds g1 then g2 after the id parameter,
							// matching placeholder order.
							string[] subInstanceIDs=m["SubInstancesOf" + InstanceID].Split(';');
							for(int i=0;i<subInstanceIDs.Length;i++)
							{
								string subInstanceID=subInstanceIDs[i];
								string[] arrSubIns=subInstanceID.Split('|');
								if(i>0)cmdText.Append(" OR ");
								cmdText.Append(MapColumn("P1856_6_244") + "=?");
								Command.Parameters.Add("@P1856_6_244",MapType("P1856_6_244")).Value=new Guid(arrSubIns[0]);
							}
							cmdText.Append(")");
						}
					}
				}

				Command.CommandText=cmdText.ToString();
				DataReader = Command.ExecuteReader();
				if(!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}

			// The reader now holds rows from one of the two queries. TOP 1 means only the first
			// row is read.
			DataReader.Read();
			int index = 0;
			item["P1856_6_111"]=DataReader[index++];
			item["P1856_6_112"]=DataReader[index++];
			// The three Guid reference columns 424, 113 and 244 turn DBNull into Guid.Empty. The
			// other columns keep DBNull as is.
			item["P1856_6_424"]=DataReader[index]==DBNull.Value?Guid.Empty:DataReader[index];index++;
			item["P1856_6_113"]=DataReader[index]==DBNull.Value?Guid.Empty:DataReader[index];index++;
			item["P1856_6_114"]=DataReader[index++];
			item["P1856_6_115"]=DataReader[index++];
			item["P1856_6_118"]=DataReader[index++];
			item["P1856_6_119"]=DataReader[index++];
			item["P1856_6_116"]=DataReader[index++];
			item["P1856_6_117"]=DataReader[index++];
			item["P1856_6_430"]=DataReader[index++];
			item["P1856_6_426"]=DataReader[index++];
			item["P1856_6_427"]=DataReader[index++];
			item["P1856_6_428"]=DataReader[index++];
			item["P1856_6_429"]=DataReader[index++];
			item["P1856_6_121"]=DataReader[index++];
			item["P1856_6_120"]=DataReader[index++];
			item["P1856_6_244"]=DataReader[index]==DBNull.Value?Guid.Empty:DataReader[index];index++;
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// Inserts one category and mutates the caller's dictionary. It fills defaults and derived
		/// columns, removes the two flag keys, then inserts every remaining entry as a column.
		/// </summary>
		public void Add(Dictionary<string,object> item)
		{
			Command.Parameters.Clear();

			// Without an explicit order, the new row goes last: MAX+1, or 1 when the table is
			// empty and MAX returns DBNull.
			if(!item.ContainsKey("P1856_6_120"))
			{
				Command.CommandText="SELECT MAX(" + MapColumn("P1856_6_120") + ") + 1 FROM " + MapTable("O1856_6");
				object val=Command.ExecuteScalar();
				if(val==DBNull.Value)item.Add("P1856_6_120",1);
				else item.Add("P1856_6_120",val);
			}

			// Dictionary.Add throws if the caller already supplied P1856_6_122. The value records
			// the row's languages as "|lang|", which List and GetRecordCount match with LIKE.
			item.Add("P1856_6_122","|" + Lang + "|");

			if(item.ContainsKey("P1856_6_113"))
			{
				if(item["P1856_6_113"]==DBNull.Value)
				{
					item["P1856_6_121"]="0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111"));
					string s="";
					object val=item["P1856_6_113"];
					// Each pass reads the current ancestor's parent Guid and inner id, then
					// prepends ".id". It stops at a root (DBNull parent) or at a Guid with no row.
					// Example: a parent with id 7, whose own parent id 3 is a root, gives s ".7"
					// then ".3.7", so the path is "0.3.7". The path lists ancestors only, not the
					// row's own id.
					while(!Convert.IsDBNull(val))
					{
						Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_113") + "," + MapColumn("P1856_6_112") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_111") + "=?";
						Command.Parameters["@P1856_6_111"].Value=val;
						DataReader=Command.ExecuteReader();
						if(!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						val=DataReader[0];
						object code=DataReader[1];
						DataReader.Close();
						s="." + code + s;
					}
					item["P1856_6_121"]="0" + s;
				}
			}
			else
			{
				// No parent given means a root row with path "0".
				item["P1856_6_113"]=DBNull.Value;
				item["P1856_6_121"]="0";
			}

			// P1856_6_123 is a flag, not a column. True gives the row the next recommend order
			// (MAX+1, or 1 on an empty column), false sets 0. The key is then removed so it is not
			// inserted.
			if(item.ContainsKey("P1856_6_123"))
			{
				if(Convert.ToBoolean(item["P1856_6_123"]))
				{
					Command.CommandText="SELECT MAX(" + MapColumn("P1856_6_116") + ") + 1 FROM " + MapTable("O1856_6");
					object val=Command.ExecuteScalar();
					if(val==DBNull.Value)item["P1856_6_116"]=1;
					else item["P1856_6_116"]=val;
				}
				else
				{
					item["P1856_6_116"]=0;
				}

				item.Remove("P1856_6_123");
			}

			// Same handling for P1856_6_124, which sets P1856_6_117.
			if(item.ContainsKey("P1856_6_124"))
			{
				if(Convert.ToBoolean(item["P1856_6_124"]))
				{
					Command.CommandText="SELECT MAX(" + MapColumn("P1856_6_117") + ") + 1 FROM " + MapTable("O1856_6");
					object val=Command.ExecuteScalar();
					if(val==DBNull.Value)item["P1856_6_117"]=1;
					else item["P1856_6_117"]=val;
				}
				else
				{
					item["P1856_6_117"]=0;
				}

				item.Remove("P1856_6_124");
			}

			StringBuilder key=new StringBuilder();
			StringBuilder val2=new StringBuilder();
			// Parameters are cleared because the path walk above left one bound. PrepareParameters
			// then fills the column list, placeholder list and parameters from the dictionary, and
			// these must stay in the same order.
			Command.Parameters.Clear();
			PrepareParameters(key,val2,item);
			Command.CommandText="INSERT INTO " + MapTable("O1856_6") + "(" + key + ") VALUES(" + val2 + ")";
			Command.ExecuteNonQuery();
		}

        /// <summary>
        /// Updates row id from a dictionary of changed logical columns, and changes that dictionary
        /// in place. Some values are first mirrored into table O1856_2, and a parent change
        /// rewrites the paths of the row's subtree. The flag keys become order values, and one
        /// final UPDATE writes the dictionary, subject to the rights filter.
        /// </summary>
        public void Modify(int id,Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();

			string type=null;
			// The name key is "P1856_6_114" followed by Lang, unlike the other keys. It and keys
			// 426 to 429 are copied to matching P1856_2 columns. type collects "col=?" pairs,
			// joined by commas in the same order as the parameters added.
			if(changes.ContainsKey("P1856_6_114" + Lang))
			{
				Command.Parameters.Add("@P1856_2_70",MapType("P1856_2_70")).Value=changes["P1856_6_114" + Lang];
				type=MapColumn("P1856_2_70",Lang) + "=?";
			}
			
			if(changes.ContainsKey("P1856_6_426"))
			{
				Command.Parameters.Add("@P1856_2_439",MapType("P1856_2_439")).Value=changes["P1856_6_426"];
				if(type!=null)type+=",";
				type+=MapColumn("P1856_2_439") + "=?";
			}
			
			if(changes.ContainsKey("P1856_6_427"))
			{
				Command.Parameters.Add("@P1856_2_418",MapType("P1856_2_418")).Value=changes["P1856_6_427"];
				if(type!=null)type+=",";
				type+=MapColumn("P1856_2_418") + "=?";
			}
			
			if(changes.ContainsKey("P1856_6_428"))
			{
				Command.Parameters.Add("@P1856_2_417",MapType("P1856_2_417")).Value=changes["P1856_6_428"];
				if(type!=null)type+=",";
				type+=MapColumn("P1856_2_417") + "=?";
			}
			
			if(changes.ContainsKey("P1856_6_429"))
			{
				Command.Parameters.Add("@P1856_2_419",MapType("P1856_2_419")).Value=changes["P1856_6_429"];
				if(type!=null)type+=",";
				type+=MapColumn("P1856_2_419") + "=?";
			}

			if(type!=null)
			{
				// The row's Guid is fetched and bound last, because its "?" comes last in the
				// UPDATE on O1856_2, which matches P1856_2_27 against that Guid.
				Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_111") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=" + id;
				Command.Parameters.Add("@P1856_2_27",MapType("P1856_2_27")).Value=Command.ExecuteScalar();
				Command.CommandText="UPDATE " + MapTable("O1856_2") + " SET " + type + " WHERE " + MapColumn("P1856_2_27") + "=?";
				Command.ExecuteNonQuery();
			}

			// A new parent that is the row itself or one of its descendants is dropped from
			// changes, and the rest of the update runs without changing the parent. Descendants
			// are found by a path ending in ".id" or containing ".id.".
			if(changes.ContainsKey("P1856_6_113") && !Convert.IsDBNull(changes["P1856_6_113"]))
			{
				Command.Parameters.Clear();
				Command.CommandText="SELECT COUNT(*) FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_111") + "=? AND (" + MapColumn("P1856_6_112") + "=" + id + " OR " + MapColumn("P1856_6_121") + " LIKE '%." + id + "' OR " + MapColumn("P1856_6_121") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111")).Value=changes["P1856_6_113"];
				if(Convert.ToInt32(Command.ExecuteScalar())>0)changes.Remove("P1856_6_113");
			}
			
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=id;
			// Adds the current language to the row's language list if missing. For example, "|en|"
			// becomes "|en|fr|" for Lang "fr".
			Command.CommandText="SELECT " + MapColumn("P1856_6_122") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			string lang=Command.ExecuteScalar().ToString();
			if(!lang.Contains("|" + Lang + "|"))changes.Add("P1856_6_122",lang + Lang + "|");

			if(changes.ContainsKey("P1856_6_113"))
			{
				// The id parameter bound above is still present, so this reads the row's current
				// path before it changes.
				Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_121") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
				object prefix=Command.ExecuteScalar();

				if(changes["P1856_6_113"]==DBNull.Value)
				{
					changes["P1856_6_121"]="0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111"));
					string s="";
					object val=changes["P1856_6_113"];
					while(!Convert.IsDBNull(val))
					{
						Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_113") + "," + MapColumn("P1856_6_112") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_111") + "=?";
						Command.Parameters["@P1856_6_111"].Value=val;
						DataReader=Command.ExecuteReader();
						if(!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						val=DataReader[0];
						object code=DataReader[1];
						DataReader.Close();
						s="." + code + s;
					}
					changes["P1856_6_121"]="0" + s;
				}

				string oldPath=prefix + "." + id;
				string newPath=changes["P1856_6_121"] + "." + id;
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_121") + "='" + newPath + "' + Right(" + MapColumn("P1856_6_121") + ",Len(" + MapColumn("P1856_6_121") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1856_6_121") + " LIKE '" + oldPath + "%'";
				Command.ExecuteNonQuery();
			}

			// Same flag handling as in Add.
			if(changes.ContainsKey("P1856_6_123"))
			{
				if(Convert.ToBoolean(changes["P1856_6_123"]))
				{
					Command.CommandText="SELECT MAX(" + MapColumn("P1856_6_116") + ") + 1 FROM " + MapTable("O1856_6");
					object val=Command.ExecuteScalar();
					if(val==DBNull.Value)changes["P1856_6_116"]=1;
					else changes["P1856_6_116"]=val;
				}
				else
				{
					changes["P1856_6_116"]=0;
				}

				changes.Remove("P1856_6_123");
			}

			if(changes.ContainsKey("P1856_6_124"))
			{
				if(Convert.ToBoolean(changes["P1856_6_124"]))
				{
					Command.CommandText="SELECT MAX(" + MapColumn("P1856_6_117") + ") + 1 FROM " + MapTable("O1856_6");
					object val=Command.ExecuteScalar();
					if(val==DBNull.Value)changes["P1856_6_117"]=1;
					else changes["P1856_6_117"]=val;
				}
				else
				{
					changes["P1856_6_117"]=0;
				}

				changes.Remove("P1856_6_124");
			}

			StringBuilder cmdText=new StringBuilder("UPDATE " + MapTable("O1856_6") + " SET ");
			Command.Parameters.Clear();
			// PrepareParameters appends the SET list and binds its parameters first, so the id
			// parameter for WHERE must come after them.
			PrepareParameters(cmdText,changes);

			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=id;
			cmdText.Append(" WHERE " + MapColumn("P1856_6_112") + "=?");

			// Same rights filter as Get, appended after the id condition so its Guid parameters
			// follow the id in placeholder order.
			if(CheckRight)
			{
				Dictionary<string,string> m=(Dictionary<string,string>)Manager.User;
				if(m!=null)
				{
					if(m["Namespace"]=="CalbeRio.SystemModule")
					{
						if(Convert.ToBoolean(m["HasSelfLimitation"]))
						{
						}
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						cmdText.Append(" AND (");
						string[] subInstanceIDs=m["SubInstancesOf" + InstanceID].Split(';');
						for(int i=0;i<subInstanceIDs.Length;i++)
						{
							string subInstanceID=subInstanceIDs[i];
							string[] arrSubIns=subInstanceID.Split('|');
							if(i>0)cmdText.Append(" OR ");
							cmdText.Append(MapColumn("P1856_6_244") + "=?");
							Command.Parameters.Add("@P1856_6_244",MapType("P1856_6_244")).Value=new Guid(arrSubIns[0]);
						}
						cmdText.Append(")");
					}
				}
			}

			Command.CommandText=cmdText.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the row and every row whose path names its inner id as an ancestor. Under the
		/// rights filter, only rows of the user's default sub-instance are removed.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=id;
			StringBuilder cmdText=new StringBuilder("DELETE FROM " + MapTable("O1856_6") + " WHERE (" + MapColumn("P1856_6_112") + "=? OR " + MapColumn("P1856_6_121") + " LIKE '%." + id + "' OR " + MapColumn("P1856_6_121") + " LIKE '%." + id + ".%')");

			if(CheckRight)
			{
				Dictionary<string,string> m=(Dictionary<string,string>)Manager.User;
				if(m!=null)
				{
					if(m["Namespace"]=="CalbeRio.SystemModule")
					{
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						cmdText.Append(" AND (" + MapColumn("P1856_6_244") + "=?)");
						Command.Parameters.Add("@P1856_6_244",MapType("P1856_6_244")).Value=new Guid(m["DefaultSubInstanceIDOf" + InstanceID]);
					}
				}
			}

			Command.CommandText=cmdText.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Makes row `from` take the place of row `to` among its siblings. It returns early when
		/// the two are the same or when `to` lies inside `from`'s subtree. Otherwise it gives
		/// `from` the parent of `to`, rewrites the paths of `from`'s descendants, and moves `from`
		/// to `to`'s sort order, shifting other rows.
		/// </summary>
		public void Move(int from,int to)
		{
			if(from==to)return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112"));
			// The parameter holds `to` here. A COUNT above 0 means `to` is a descendant of `from`,
			// and nothing is moved.
			Command.CommandText="SELECT COUNT(*) FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=? AND (" + MapColumn("P1856_6_121") + " LIKE '%." + from + "' OR " + MapColumn("P1856_6_121") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1856_6_112"].Value=to;
			if(Convert.ToInt32(Command.ExecuteScalar())>0)return;
			// The parameter still holds `to`, so fromParent and fromOrder receive the parent Guid
			// and order of row `to`.
			Command.CommandText="SELECT " + MapColumn("P1856_6_113") + "," + MapColumn("P1856_6_120") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			DataReader=Command.ExecuteReader();
			DataReader.Read();
			object fromParent=DataReader[0];
			int fromOrder=Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// Now bound to `from`: toParent receives `from`'s own inner id and toOrder its order.
			// The path read next is also `from`'s, since the parameter is unchanged.
			Command.CommandText="SELECT " + MapColumn("P1856_6_112") + "," + MapColumn("P1856_6_120") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters["@P1856_6_112"].Value=from;
			DataReader=Command.ExecuteReader();
			DataReader.Read();
			object toParent=DataReader[0];
			int toOrder=Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_121") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			object oldPath=Command.ExecuteScalar();
			string newParentPath;
			// `from`'s new path is built from `to`'s parent with the same upward walk as Add: "0"
			// for a root, else "0" plus the ancestor ids.
			if(fromParent==DBNull.Value)
			{
				newParentPath="0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_6_111",MapType("P1856_6_111"));
				string s="";
				object val=fromParent;
				while(!Convert.IsDBNull(val))
				{
					Command.CommandText="SELECT TOP 1 " + MapColumn("P1856_6_113") + "," + MapColumn("P1856_6_112") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_111") + "=?";
					Command.Parameters["@P1856_6_111"].Value=val;
					DataReader=Command.ExecuteReader();
					if(!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					val=DataReader[0];
					object code=DataReader[1];
					DataReader.Close();
					s="." + code + s;
				}
				newParentPath="0" + s;
			}
			
			// Descendants of `from` carry the prefix "old path.from id", and that prefix is
			// replaced as in Modify.
			string oldRealPath=oldPath + "." + toParent;
			string newRealPath=newParentPath + "." + toParent;
			Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_121") + "='" + newRealPath + "' + Right(" + MapColumn("P1856_6_121") + ",Len(" + MapColumn("P1856_6_121") + ") - " + oldRealPath.Length + ") WHERE " + MapColumn("P1856_6_121") + " LIKE '" + oldRealPath + "%'";
			Command.ExecuteNonQuery();

			// Parameters are added in the order of the two "?" markers: the new parent first, then
			// `from`.
			Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_113") + "=?," + MapColumn("P1856_6_121") + "='" + newParentPath + "' WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_113",MapType("P1856_6_113")).Value=fromParent;
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=from;
			Command.ExecuteNonQuery();
			
			// If `from` sorts at or after `to`, every row at or above `to`'s order moves up one
			// and `from` takes `to`'s old order, landing just before it. Otherwise rows between
			// them move down one and `from` takes `to`'s order. Example: `to`=4, `from`=2 turns
			// rows 3 and 4 into 2 and 3, and `from` becomes 4.
			if(toOrder>=fromOrder)
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_120") + "=" + MapColumn("P1856_6_120") + "+1 WHERE " + MapColumn("P1856_6_120") + ">=" + fromOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_120") + "=" + fromOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=from;
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_120") + "=" + MapColumn("P1856_6_120") + "-1 WHERE " + MapColumn("P1856_6_120") + "<=" + fromOrder + " AND " + MapColumn("P1856_6_120") + " > " + toOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_120") + "=" + fromOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112")).Value=from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reorders the P1856_6_116 column so that `from` takes `to`'s value. The final UPDATEs
		/// reuse the parameter still bound to `from`.
		/// </summary>
		public void MoveRecommend(int from,int to)
		{
			if(from==to)return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112"));
			Command.CommandText="SELECT " + MapColumn("P1856_6_116") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters["@P1856_6_112"].Value=to;
			int miscOrder=Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText="SELECT " + MapColumn("P1856_6_116") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters["@P1856_6_112"].Value=from;
			int origOrder=Convert.ToInt32(Command.ExecuteScalar());
			// Moving earlier shifts values in [miscOrder, origOrder) up one. For example, to=2 and
			// from=5 make 2, 3, 4 into 3, 4, 5, and from becomes 2. Equal values raise every value
			// at or above, including both rows. Moving later shifts values in (origOrder,
			// miscOrder] down one.
			if(origOrder>miscOrder)
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_116") + "=" + MapColumn("P1856_6_116") + "+1 WHERE " + MapColumn("P1856_6_116") + ">=" + miscOrder + " AND " + MapColumn("P1856_6_116") + " < " + origOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_116") + "=" + miscOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.ExecuteNonQuery();
			}
			else if(miscOrder==origOrder)
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_116") + "=" + MapColumn("P1856_6_116") + "+1 WHERE " + MapColumn("P1856_6_116") + ">=" + miscOrder;
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_116") + "=" + MapColumn("P1856_6_116") + "-1 WHERE " + MapColumn("P1856_6_116") + "<=" + miscOrder + " AND " + MapColumn("P1856_6_116") + " > " + origOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_116") + "=" + miscOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same algorithm as MoveRecommend, applied to P1856_6_117.
		/// </summary>
		public void MoveHold(int from,int to)
		{
			if(from==to)return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_6_112",MapType("P1856_6_112"));
			Command.CommandText="SELECT " + MapColumn("P1856_6_117") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters["@P1856_6_112"].Value=to;
			int miscOrder=Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText="SELECT " + MapColumn("P1856_6_117") + " FROM " + MapTable("O1856_6") + " WHERE " + MapColumn("P1856_6_112") + "=?";
			Command.Parameters["@P1856_6_112"].Value=from;
			int origOrder=Convert.ToInt32(Command.ExecuteScalar());

			if(origOrder>miscOrder)
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_117") + "=" + MapColumn("P1856_6_117") + "+1 WHERE " + MapColumn("P1856_6_117") + ">=" + miscOrder + " AND " + MapColumn("P1856_6_117") + " < " + origOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_117") + "=" + miscOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.ExecuteNonQuery();
			}
			else if(miscOrder==origOrder)
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_117") + "=" + MapColumn("P1856_6_117") + "+1 WHERE " + MapColumn("P1856_6_117") + ">=" + miscOrder;
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_117") + "=" + MapColumn("P1856_6_117") + "-1 WHERE " + MapColumn("P1856_6_117") + "<=" + miscOrder + " AND " + MapColumn("P1856_6_117") + " > " + origOrder;
				Command.ExecuteNonQuery();
				Command.CommandText="UPDATE " + MapTable("O1856_6") + " SET " + MapColumn("P1856_6_117") + "=" + miscOrder + " WHERE " + MapColumn("P1856_6_112") + "=?";
				Command.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Returns one page of rows in the current language as a DataTable whose columns use
        /// logical names and mapped CLR types.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable item=new DataTable();
			item.Columns.Add("P1856_6_111",MapCSType("P1856_6_111"));
			item.Columns.Add("P1856_6_112",MapCSType("P1856_6_112"));
			item.Columns.Add("P1856_6_424",MapCSType("P1856_6_424"));
			item.Columns.Add("P1856_6_113",MapCSType("P1856_6_113"));
			item.Columns.Add("P1856_6_114",MapCSType("P1856_6_114"));
			item.Columns.Add("P1856_6_115",MapCSType("P1856_6_115"));
			item.Columns.Add("P1856_6_116",MapCSType("P1856_6_116"));
			item.Columns.Add("P1856_6_117",MapCSType("P1856_6_117"));
			item.Columns.Add("P1856_6_430",MapCSType("P1856_6_430"));
			item.Columns.Add("P1856_6_426",MapCSType("P1856_6_426"));
			item.Columns.Add("P1856_6_427",MapCSType("P1856_6_427"));
			item.Columns.Add("P1856_6_428",MapCSType("P1856_6_428"));
			item.Columns.Add("P1856_6_429",MapCSType("P1856_6_429"));
			item.Columns.Add("P1856_6_118",MapCSType("P1856_6_118"));
			item.Columns.Add("P1856_6_119",MapCSType("P1856_6_119"));
			item.Columns.Add("P1856_6_121",MapCSType("P1856_6_121"));
			item.Columns.Add("P1856_6_120",MapCSType("P1856_6_120"));
			item.Columns.Add("P1856_6_244",MapCSType("P1856_6_244"));
            Command.Parameters.Clear();
			StringBuilder whereclause=new StringBuilder();
			// With a condition, rows must have Lang in their language list and satisfy the
			// caller's condition in parentheses. Raw logical names are written here, and the whole
			// clause then goes through ParseCondition.
			if(!string.IsNullOrEmpty(condition))
			{
				Match mp=null;
				whereclause.Append(" WHERE P1856_6_122 LIKE '%|" + Lang + "|%' AND ");
				whereclause.Append("(" + condition + ")");

				// Flag pseudo-columns become tests on real order columns. "P1856_6_123=true" or
				// "=0" becomes "P1856_6_116>0", while "=false" or "=1" becomes "P1856_6_116=0".
				// Only the first standalone match is rewritten: it must follow start, whitespace
				// or "(" and precede whitespace, ")" or end.
				mp=Regex.Match(whereclause.ToString(),@"(?<=(^|\s|\())P1856_6_123\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if(mp.Success)
				{
					whereclause.Remove(mp.Index,mp.Length);
					if(mp.Groups["v"].Value.ToLower()=="true" || mp.Groups["v"].Value=="0")whereclause.Insert(mp.Index,"P1856_6_116>0");
					else whereclause.Insert(mp.Index,"P1856_6_116=0");
				}
				mp=Regex.Match(whereclause.ToString(),@"(?<=(^|\s|\())P1856_6_124\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if(mp.Success)
				{
					whereclause.Remove(mp.Index,mp.Length);
					if(mp.Groups["v"].Value.ToLower()=="true" || mp.Groups["v"].Value=="0")whereclause.Insert(mp.Index,"P1856_6_117>0");
					else whereclause.Insert(mp.Index,"P1856_6_117=0");
				}

				ParseCondition(whereclause,"");
			}
			else
			{
				whereclause.Append(" WHERE " + MapColumn("P1856_6_122") + " LIKE '%|" + Lang + "|%'");
			}
			
			// Here the filter binds only the user's single default sub-instance Guid, not the list
			// used in Get and Modify.
			if(CheckRight)
			{
				Dictionary<string,string> m=(Dictionary<string,string>)Manager.User;
				if(m!=null)
				{
					if(m["Namespace"]=="CalbeRio.SystemModule")
					{
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						if(whereclause.Length>0)whereclause.Append(" AND ");
						whereclause.Append(MapColumn("P1856_6_244") + "=?");
						Command.Parameters.Add("@P1856_6_244",MapType("P1856_6_244")).Value=new Guid(m["DefaultSubInstanceIDOf" + InstanceID]);
					}
				}
			}

			if(!string.IsNullOrEmpty(sort))sort=" ORDER BY " + ParseSort(sort,"");
			else sort=" ORDER BY " + MapColumn("P1856_6_120") + " ASC";
			StringBuilder cmdText=new StringBuilder("SELECT");
			// TOP fetches every row up to the end of the requested page, and earlier rows are
			// skipped while reading. Example: page 3, pageSize 10 gives TOP 30 and end 20, so rows
			// 21 to 30 are kept.
			if(page>0 && pageSize>0)cmdText.Append(" TOP " + (page*pageSize));
			cmdText.Append(" " + MapColumn("P1856_6_111"));
			cmdText.Append("," + MapColumn("P1856_6_112"));
			cmdText.Append("," + MapColumn("P1856_6_424"));
			cmdText.Append("," + MapColumn("P1856_6_113"));
			cmdText.Append("," + MapColumn("P1856_6_114",Lang));
			cmdText.Append("," + MapColumn("P1856_6_115",Lang));
			cmdText.Append("," + MapColumn("P1856_6_116"));
			cmdText.Append("," + MapColumn("P1856_6_117"));
			cmdText.Append("," + MapColumn("P1856_6_430"));
			cmdText.Append("," + MapColumn("P1856_6_426"));
			cmdText.Append("," + MapColumn("P1856_6_427"));
			cmdText.Append("," + MapColumn("P1856_6_428"));
			cmdText.Append("," + MapColumn("P1856_6_429"));
			cmdText.Append("," + MapColumn("P1856_6_118",Lang));
			cmdText.Append("," + MapColumn("P1856_6_119",Lang));
			cmdText.Append("," + MapColumn("P1856_6_121"));
			cmdText.Append("," + MapColumn("P1856_6_120"));
			cmdText.Append("," + MapColumn("P1856_6_244"));
			cmdText.Append(" FROM " + MapTable("O1856_6"));
			cmdText.Append(whereclause + sort);
			Command.CommandText=cmdText.ToString();
			int index=0,count=0,end=(page-1)*pageSize;
			DataReader = Command.ExecuteReader();
			while(DataReader.Read())
			{
				// pageSize -1 adds no TOP and keeps every row. Page 0 with pageSize 10 has no TOP
				// and end -10, so the first 10 rows are returned. pageSize 0 returns an empty
				// table.
				if(pageSize!=-1)
				{
					if(index<end)
					{
						++index;
						continue;
					}
					if(count==pageSize)break;
				}
				DataRow dr = item.NewRow();
				int i=0;
				dr["P1856_6_111"]=DataReader[i++];
				dr["P1856_6_112"]=DataReader[i++];
				// Read order matches this method's SELECT list, which differs from Get's. Guid
				// columns turn DBNull into Guid.Empty.
				dr["P1856_6_424"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				dr["P1856_6_113"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				dr["P1856_6_114"]=DataReader[i++];
				dr["P1856_6_115"]=DataReader[i++];
				dr["P1856_6_116"]=DataReader[i++];
				dr["P1856_6_117"]=DataReader[i++];
				dr["P1856_6_430"]=DataReader[i++];
				dr["P1856_6_426"]=DataReader[i++];
				dr["P1856_6_427"]=DataReader[i++];
				dr["P1856_6_428"]=DataReader[i++];
				dr["P1856_6_429"]=DataReader[i++];
				dr["P1856_6_118"]=DataReader[i++];
				dr["P1856_6_119"]=DataReader[i++];
				dr["P1856_6_121"]=DataReader[i++];
				dr["P1856_6_120"]=DataReader[i++];
				dr["P1856_6_244"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				item.Rows.Add(dr);
				++count;
			}
			
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// Counts the rows List would return across all pages, using the same WHERE clause, flag
		/// rewriting and rights filter.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder whereclause=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match mp=null;
				whereclause.Append(" WHERE P1856_6_122 LIKE '%|" + Lang + "|%' AND ");
				whereclause.Append("(" + condition + ")");

				mp=Regex.Match(whereclause.ToString(),@"(?<=(^|\s|\())P1856_6_123\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if(mp.Success)
				{
					whereclause.Remove(mp.Index,mp.Length);
					if(mp.Groups["v"].Value.ToLower()=="true" || mp.Groups["v"].Value=="0")whereclause.Insert(mp.Index,"P1856_6_116>0");
					else whereclause.Insert(mp.Index,"P1856_6_116=0");
				}
				mp=Regex.Match(whereclause.ToString(),@"(?<=(^|\s|\())P1856_6_124\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if(mp.Success)
				{
					whereclause.Remove(mp.Index,mp.Length);
					if(mp.Groups["v"].Value.ToLower()=="true" || mp.Groups["v"].Value=="0")whereclause.Insert(mp.Index,"P1856_6_117>0");
					else whereclause.Insert(mp.Index,"P1856_6_117=0");
				}

				ParseCondition(whereclause,"");
			}
			else
			{
				whereclause.Append(" WHERE " + MapColumn("P1856_6_122") + " LIKE '%|" + Lang + "|%'");
			}
			
			if(CheckRight)
			{
				Dictionary<string,string> m=(Dictionary<string,string>)Manager.User;
				if(m!=null)
				{
					if(m["Namespace"]=="CalbeRio.SystemModule")
					{
					}
					else if(Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						if(whereclause.Length>0)whereclause.Append(" AND ");
						whereclause.Append(MapColumn("P1856_6_244") + "=?");
						Command.Parameters.Add("@P1856_6_244",MapType("P1856_6_244")).Value=new Guid(m["DefaultSubInstanceIDOf" + InstanceID]);
					}
				}
			}

			Command.CommandText="SELECT COUNT(*) FROM " + MapTable("O1856_6") + whereclause;

			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion

		#region IDalBase 成员

		/// <summary>
		/// These explicit IDalBase members only forward to the OleDbBase properties. Setting them
		/// through the interface changes the same Manager and Lang the queries above read.
		/// </summary>
		CalbeRio.IManager IDalBase.Manager
		{
			get
			{
				return base.Manager;
			}
			set
			{
				base.Manager = value;
			}
		}

		string IDalBase.Lang
		{
			get
			{
				return base.Lang;
			}
			set
			{
				base.Lang = value;
			}
		}

		#endregion

		#region IDalBase 成员


		/// <summary>
		/// Forwards to the base CheckRight, which decides whether the sub-instance filters above
		/// are appended.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get
			{
				return base.CheckRight;
			}
			set
			{
				base.CheckRight = value;
			}
		}

		#endregion
	}
}
