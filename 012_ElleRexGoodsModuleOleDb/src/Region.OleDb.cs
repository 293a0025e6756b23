/*
 * Stores and maintains a tree of records in one OleDb table, each row holding a Guid key, an
 * integer key, an optional parent Guid, a sort number, a dotted path of ancestor integer keys that
 * starts at "0", and a "|"-delimited list of languages. Every method runs its SQL through the
 * shared Command and DataReader, clearing parameters before binding new ones, which OleDb matches
 * to the "?" markers by position. Add, Modify and Move build a row's path by walking parent links
 * upward. Modify and Move also rewrite the paths of a whole subtree by prefix replacement, so
 * Delete and the cycle checks can find descendants by path pattern alone. List and GetRecordCount
 * only see rows whose language list contains the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Data;

namespace ElleRex.GoodsModule.OleDb
{
	public class Region : CalbeRio.OleDbBase, ElleRex.GoodsModule.Dal.IRegion 
	{
		/// <summary>
		/// Maps a Guid key to the integer key; ExecuteScalar yields null when no row matches, and
		/// that is returned as 0.
		/// </summary>
		public Int32 GetInnerIDFromGuid(Guid guid) 
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1856_31_221") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_220") + "=?";
			object result = Command.ExecuteScalar();
			if(result == null) return 0;
			return (int)result;
		}
		
		/// <summary>
		/// Reverse of GetInnerIDFromGuid: maps an integer key to the Guid key, returning Guid.Empty
		/// when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id) 
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1856_31_220") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
			object result = Command.ExecuteScalar();
			if(result == null) return Guid.Empty;
			return (Guid)result;
		}

		/// <summary>
		/// Reads one row as a dictionary keyed by column codes. A Guid argument is matched against
		/// the Guid key and any other value against the integer key. Returns null when nothing
		/// matches; the localized column is selected through MapColumn with Lang.
		/// </summary>
		public Dictionary<string, object> Get(object id) 
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(' ' + MapColumn("P1856_31_220"));
			sb.Append(',' + MapColumn("P1856_31_221"));
			sb.Append(',' + MapColumn("P1856_31_222", Lang));
			sb.Append(',' + MapColumn("P1856_31_223"));
			sb.Append(',' + MapColumn("P1856_31_348"));
			sb.Append(',' + MapColumn("P1856_31_224"));
			sb.Append(',' + MapColumn("P1856_31_228"));
			sb.Append(" FROM " + MapTable("O1856_31"));

			int i;
			if(id is System.Guid) 
			{
				sb.Append(" WHERE " + MapColumn("P1856_31_220") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220")).Value = id;
			}
			else 
			{
				sb.Append(" WHERE " + MapColumn("P1856_31_221") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = id;
			}
			Command.CommandText = sb.ToString();

			// The reader is closed on both paths before returning, because the shared command is
			// reused by the next call.
			DataReader = Command.ExecuteReader();
			if(!DataReader.HasRows) 
			{
				DataReader.Close();
				return null;
			}
			// Values are read by position, so the assignments below must follow the SELECT column
			// order built above.
			DataReader.Read();
			i = 0;
			item["P1856_31_220"] = DataReader[i++];
			item["P1856_31_221"] = DataReader[i++];
			item["P1856_31_222"] = DataReader[i++];
			// A root row stores DBNull as its parent; it is handed back as Guid.Empty.
			item["P1856_31_223"] = DataReader[i] == System.DBNull.Value ? System.Guid.Empty : DataReader[i]; i++;
			item["P1856_31_348"] = DataReader[i++];
			item["P1856_31_224"] = DataReader[i++];
			item["P1856_31_228"] = DataReader[i++];
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// Inserts a row and fills in the sort number, language list, parent and path when they are
		/// missing, modifying item in place. The language list key is added with Dictionary.Add,
		/// which throws if the caller already supplied it.
		/// </summary>
		public void Add(Dictionary<string, object> item) 
		{
			Command.Parameters.Clear();

			//使用默认排序方式
			if(!item.ContainsKey("P1856_31_224")) 
			{
				// New rows go after all existing ones: with sort numbers up to 7 this yields 8. On
				// an empty table MAX is NULL, so DBNull comes back and 1 is used.
				Command.CommandText = "SELECT MAX(" + MapColumn("P1856_31_224") + ") + 1 FROM " + MapTable("O1856_31");
				object result = Command.ExecuteScalar();
				if(result == System.DBNull.Value) item.Add("P1856_31_224", 1);
				else item.Add("P1856_31_224", result);
			}

			//语言包
			item.Add("P1856_31_229", '|' + Lang + '|');

			// An explicit DBNull parent makes a root with path "0", a parent Guid starts an upward
			// walk, and a missing parent key is also stored as a root.
			if(item.ContainsKey("P1856_31_223")) 
			{
				if(item["P1856_31_223"] == System.DBNull.Value) 
				{
					item["P1856_31_228"] = "0";
				}
				else 
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220"));
					string path = "";
					// Each step loads the row with Guid oid, prepends its integer key and moves on
					// to that row's parent. It stops at a row with no parent or at a Guid that is
					// not found. Example: parent id 7 under root id 3 gives ".7", then ".3.7",
					// stored as "0.3.7". The new row's own key is not part of its path.
					for(object oid = item["P1856_31_223"]; !Convert.IsDBNull(oid); ) {
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_31_223") + "," + MapColumn("P1856_31_221") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_220") + "=?";
						Command.Parameters["@P1856_31_220"].Value = oid;
						DataReader = Command.ExecuteReader();

						if(!DataReader.HasRows) 
						{
							DataReader.Close();
							break;
						}

						DataReader.Read();
						oid = DataReader[0];
						object id = DataReader[1];
						DataReader.Close();

						path = "." + id + path;
					}
					item["P1856_31_228"] = "0" + path;
				}
			} 
			else 
			{
				item["P1856_31_223"] = System.DBNull.Value;
				item["P1856_31_228"] = "0";
			}

			// strk and strv receive the column list and the VALUES part that PrepareParameters
			// builds from item, after the walk's parameter is cleared.
			StringBuilder strk = new StringBuilder();
			StringBuilder strv = new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(strk, strv, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1856_31") + "(" + strk + ") VALUES(" + strv + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the row with integer key id from changes, which is modified in place. A parent
		/// change that would create a cycle is dropped silently, the language list may be extended,
		/// and a parent change rewrites the paths of the row and its whole subtree.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes) 
		{

			//防止自己成为父节点
			if(changes.ContainsKey("P1856_31_223") && !Convert.IsDBNull(changes["P1856_31_223"])) 
			{
				Command.Parameters.Clear();
				// Counts rows that have the proposed parent Guid and are either this row or a
				// descendant of it. A descendant is found by id appearing as a path segment: "%.9"
				// at the end or "%.9.%" inside for id 9. Any match would make a cycle, so the
				// parent change is removed while the rest of the update still runs.
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_220") + "=? AND (" + MapColumn("P1856_31_221") + "=" + id + " OR " + MapColumn("P1856_31_228") + " LIKE '%." + id + "' OR " + MapColumn("P1856_31_228") + " LIKE '%." + id + ".%')";

				Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220")).Value = changes["P1856_31_223"];
				if(Convert.ToInt32(Command.ExecuteScalar()) > 0) changes.Remove("P1856_31_223");
			}

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = id;
			// Reads the stored language list, so the row must exist for ToString to succeed. When
			// Lang is missing it is appended; "|en|" becomes "|en|fr|" for Lang fr.
			Command.CommandText = "SELECT " + MapColumn("P1856_31_229") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
			string tmp = Command.ExecuteScalar().ToString();
			if(!tmp.Contains('|' + Lang + '|')) 
			{
				changes.Add("P1856_31_229", tmp + Lang + '|');
			}

			//树形信息更新
			if(changes.ContainsKey("P1856_31_223")) 
			{
				// Still bound to @P1856_31_221 = id from the previous query, so the old path must
				// be read here, before the parameters are cleared for the walk.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_31_228") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
				object oldpath = Command.ExecuteScalar();

				if(changes["P1856_31_223"] == System.DBNull.Value) 
				{
					changes["P1856_31_228"] = "0";
				}
				else 
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220"));
					string path = "";
					for(object oid = changes["P1856_31_223"]; !Convert.IsDBNull(oid); ) 
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_31_223") + "," + MapColumn("P1856_31_221") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_220") + "=?";
						Command.Parameters["@P1856_31_220"].Value = oid;
						DataReader = Command.ExecuteReader();

						if(!DataReader.HasRows) 
						{
							DataReader.Close();
							break;
						}

						DataReader.Read();
						oid = DataReader[0];
						object tid = DataReader[1];
						DataReader.Close();

						path = "." + tid + path;
					}
					changes["P1856_31_228"] = "0" + path;
				}

				// Both strings end in id because each descendant's path begins with this row's
				// path plus its own key.
				string oldpstr = oldpath + "." + id;
				string newpstr = changes["P1856_31_228"] + "." + id;

				Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_228") + "='" + newpstr + "' + Right(" + MapColumn("P1856_31_228") + ",Len(" + MapColumn("P1856_31_228") + ") - " + oldpstr.Length + ") WHERE " + MapColumn("P1856_31_228") + " LIKE '" + oldpstr + "%'";
				Command.ExecuteNonQuery();
			}

			StringBuilder str = new StringBuilder("UPDATE " + MapTable("O1856_31") + " SET ");
			Command.Parameters.Clear();
			// The id parameter is added after those for the SET list, so it lines up with the
			// final "?".
			PrepareParameters(str, changes);
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = id;
			Command.CommandText = str + " WHERE " + MapColumn("P1856_31_221") + "=?";
			Command.ExecuteNonQuery();
		}

		public void Delete(int id) 
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=? OR " + MapColumn("P1856_31_228") + " LIKE '%." + id + "' OR " + MapColumn("P1856_31_228") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves row from next to row to: from takes to's parent and path, its subtree's paths are
		/// rewritten, and its sort number is set to to's. Nothing happens when the keys are equal
		/// or when to lies inside from's subtree, which the count query detects by path.
		/// </summary>
		public void Move(int from, int to) 
		{
			if(from == to) return;
			Command.Parameters.Clear();

			//防止自己成为自己父节点
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221"));
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=? AND (" + MapColumn("P1856_31_228") + " LIKE '%." + from + "' OR " + MapColumn("P1856_31_228") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1856_31_221"].Value = to;
			if(Convert.ToInt32(Command.ExecuteScalar()) > 0) return;
			// The parameter still holds to, so oldpid and ofs are to's parent Guid and sort
			// number. The next query switches the parameter to from, giving pid (from's own key)
			// and tofs (from's sort number). Both rows must exist, since Read's result is not
			// checked.
			Command.CommandText = "SELECT " + MapColumn("P1856_31_223") + "," + MapColumn("P1856_31_224") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object oldpid = DataReader[0];
			int ofs = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			Command.CommandText = "SELECT " + MapColumn("P1856_31_221") + "," + MapColumn("P1856_31_224") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
			Command.Parameters["@P1856_31_221"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object pid = DataReader[0];
			int tofs = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// Same binding, now from, reads from's current path for the prefix rewrite.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_31_228") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_221") + "=?";
			object path = Command.ExecuteScalar();

			string newpath;
			// newpath is the path of a child of to's parent, built by the same upward walk as in
			// Add; when to is a root this yields "0".
			if(oldpid == System.DBNull.Value) 
			{
				newpath = "0";
			}
			else 
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_31_220", MapType("P1856_31_220"));
				string tmp = "";
				for(object oid = oldpid; !Convert.IsDBNull(oid); ) 
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1856_31_223") + "," + MapColumn("P1856_31_221") + " FROM " + MapTable("O1856_31") + " WHERE " + MapColumn("P1856_31_220") + "=?";
					Command.Parameters["@P1856_31_220"].Value = oid;
					DataReader = Command.ExecuteReader();

					if(!DataReader.HasRows) 
					{
						DataReader.Close();
						break;
					}

					DataReader.Read();
					oid = DataReader[0];
					object id = DataReader[1];
					DataReader.Close();

					tmp = "." + id + tmp;
				}
				newpath = "0" + tmp;
			}

			string oldpstr = path + "." + pid;
			string newpstr = newpath + "." + pid;

			// Rewrites the paths of from's descendants by the prefix swap shown in Modify; from's
			// own row is updated by the next statement.
			Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_228") + "='" + newpstr + "' + Right(" + MapColumn("P1856_31_228") + ",Len(" + MapColumn("P1856_31_228") + ") - " + oldpstr.Length + ") WHERE " + MapColumn("P1856_31_228") + " LIKE '" + oldpstr + "%'";
			Command.ExecuteNonQuery();

			Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_223") + "=?," + MapColumn("P1856_31_228") + "='" + newpath + "' WHERE " + MapColumn("P1856_31_221") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1856_31_223", MapType("P1856_31_223")).Value = oldpid;
			Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = from;
			Command.ExecuteNonQuery();
			// Sort numbers are shifted across the whole table, not per parent. With from at 5 and
			// to at 2, every number ≥2 rises by one and from takes 2, landing just before to (now
			// 3). With from at 2 and to at 5, numbers 3 to 5 drop by one and from takes 5, landing
			// just after to (now 4).
			if(tofs >= ofs) 
			{
				Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_224") + "=" + MapColumn("P1856_31_224") + "+1 WHERE " + MapColumn("P1856_31_224") + ">=" + ofs;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_224") + "=" + ofs + " WHERE " + MapColumn("P1856_31_221") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = from;
				Command.ExecuteNonQuery();
			} 
			else 
			{
				Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_224") + "=" + MapColumn("P1856_31_224") + "-1 WHERE " + MapColumn("P1856_31_224") + "<=" + ofs + " AND " + MapColumn("P1856_31_224") + " > " + tofs;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1856_31") + " SET " + MapColumn("P1856_31_224") + "=" + ofs + " WHERE " + MapColumn("P1856_31_221") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1856_31_221", MapType("P1856_31_221")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns one page of rows visible in the current language as a DataTable. condition is an
		/// extra filter ANDed with the language test and passed through ParseCondition. sort goes
		/// through ParseSort and defaults to ascending sort number.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort) 
		{
			DataTable table = new DataTable();
			table.Columns.Add("P1856_31_220", MapCSType("P1856_31_220"));
			table.Columns.Add("P1856_31_221", MapCSType("P1856_31_221"));
			table.Columns.Add("P1856_31_223", MapCSType("P1856_31_223"));
			table.Columns.Add("P1856_31_222", MapCSType("P1856_31_222"));
			table.Columns.Add("P1856_31_348", MapCSType("P1856_31_348"));
			table.Columns.Add("P1856_31_224", MapCSType("P1856_31_224"));
			table.Columns.Add("P1856_31_228", MapCSType("P1856_31_228"));

			Command.Parameters.Clear();
			StringBuilder strCon = new StringBuilder();

			if(!string.IsNullOrEmpty(condition)) 
			{
                // Quotes in Lang are doubled so it fits inside the SQL literal, and the "|"
                // delimiters make it match only a whole language code.
                strCon.Append(" WHERE P1856_31_229 LIKE '%|" + (Lang + "").Replace("'", "''") + "|%' AND ");
				strCon.Append("(" + condition + ")");
				ParseCondition(strCon);
			}
			else 
			{
				//语言包
                strCon.Append(" WHERE " + MapColumn("P1856_31_229") + " LIKE '%|" + (Lang + "").Replace("'", "''") + "|%'");
			}

			if(!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort);
			else sort = " ORDER BY " + MapColumn("P1856_31_224") + " ASC";

			StringBuilder sb = new StringBuilder("SELECT");
			// The query fetches TOP page*pageSize and skips the earlier rows while reading. Page 3
			// of size 10 selects 30 rows, skips n=20 and keeps 10. When page or pageSize is not
			// positive, no TOP is added.
			if(page > 0 && pageSize > 0) sb.Append(" TOP " + (page * pageSize));
			sb.Append(' ' + MapColumn("P1856_31_220"));
			sb.Append(',' + MapColumn("P1856_31_221"));
			sb.Append(',' + MapColumn("P1856_31_223"));
			sb.Append(',' + MapColumn("P1856_31_222", Lang));
			sb.Append(',' + MapColumn("P1856_31_348"));
			sb.Append(',' + MapColumn("P1856_31_224"));
			sb.Append(',' + MapColumn("P1856_31_228"));
			sb.Append(" FROM " + MapTable("O1856_31"));
			sb.Append(strCon + (sort));
			Command.CommandText = sb.ToString();

			int i = 0, j = 0;
			int n = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while(DataReader.Read()) 
			{
				// A pageSize of -1 returns every row with nothing skipped.
				if(pageSize != -1) 
				{
					if(i < n) 
					{
						i++;
						continue;
					}
					if(j == pageSize)
						break;
				}

				DataRow newRow = table.NewRow();
				int k = 0;
				newRow["P1856_31_220"] = DataReader[k++];
				newRow["P1856_31_221"] = DataReader[k++];
				// Here the parent is the third column, matching this SELECT rather than Get's. A
				// DBNull parent becomes Guid.Empty.
				newRow["P1856_31_223"] = DataReader[k] == System.DBNull.Value ? System.Guid.Empty : DataReader[k]; k++;
				newRow["P1856_31_222"] = DataReader[k++];
				newRow["P1856_31_348"] = DataReader[k++];
				newRow["P1856_31_224"] = DataReader[k++];
				newRow["P1856_31_228"] = DataReader[k++];
				table.Rows.Add(newRow);
				j++;
			}
			DataReader.Close();

			return table;
		}
		
		/// <summary>
		/// Counts rows matching the same language and condition filter as List, giving the total
		/// for paging.
		/// </summary>
		public int GetRecordCount(string condition) 
		{
			Command.Parameters.Clear();
			StringBuilder sb = new StringBuilder();

			if(!string.IsNullOrEmpty(condition)) {
                sb.Append(" WHERE P1856_31_229 LIKE '%|" + (Lang + "").Replace("'", "''") + "|%' AND ");
                sb.Append('(' + condition + ')');
				ParseCondition(sb);
			}
			else {
				//语言包
                sb.Append(" WHERE " + MapColumn("P1856_31_229") + " LIKE '%|" + (Lang + "").Replace("'", "''") + "|%'");
			}

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1856_31") + sb;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
