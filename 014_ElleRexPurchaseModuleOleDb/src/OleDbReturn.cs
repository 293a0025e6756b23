/*
 * Gives OleDb data access to two tables through Return and its nested Detail class, with the same
 * set of methods for each table. Each method reuses the inherited Command: it clears the
 * parameters, builds SQL text from mapped table and column keys, binds values to positional ?
 * placeholders, and runs the command. Reads go through the inherited DataReader, which is closed
 * on each normal return path. A pipe-delimited language list in one column is seeded by Add,
 * extended by Modify, and filtered on by List and GetRecordCount. Get and List read columns by
 * ordinal, so the order of their SELECT lists and the order of their reads must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CalbeRio;

using ElleRex.PurchaseModule.Dal;


namespace ElleRex.PurchaseModule.OleDb
{
	/// <summary>
	/// Works on table O2175_15, whose rows carry a Guid key in P2175_15_213, an int key in
	/// P2175_15_214 and the language list in P2175_15_236. All query state lives in the inherited
	/// Command and DataReader, so one instance runs one query at a time.
	/// </summary>
	public class Return: OleDbBase, IReturn
	{
		#region Table hash2175_15-Members
		/// <summary>
		/// Looks up the int key for a Guid. ExecuteScalar yields null when no row matches, and that
		/// null is returned as 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_15_213", MapType("P2175_15_213")).Value=guid;
			Command.CommandText="SELECT "+MapColumn("P2175_15_214")+" FROM "+MapTable("O2175_15")+" WHERE "+MapColumn("P2175_15_213")+"=?";
			object o=Command.ExecuteScalar();
			if(o==null) return 0;
			else return (int)o;
		}

		/// <summary>
		/// Does the reverse of GetInnerIDFromGuid: id is bound to the int key column, and a missing
		/// row gives Guid.Empty.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_15_214", MapType("P2175_15_214")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P2175_15_213")+" FROM "+MapTable("O2175_15")+" WHERE "+MapColumn("P2175_15_214")+"=?";
			object o=Command.ExecuteScalar();
			if(o==null) return Guid.Empty;
			else return (Guid)o;
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by the logical column keys, or null when nothing
		/// matches. A Guid id is matched against P2175_15_213; any other value, such as an int, is
		/// matched against P2175_15_214.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> fields=new Dictionary<string, object>();
			StringBuilder query=new StringBuilder("SELECT TOP 1");
			query.Append(" "+MapColumn("P2175_15_213"));
			query.Append(","+MapColumn("P2175_15_214"));
			query.Append(","+MapColumn("P2175_15_215"));
			query.Append(","+MapColumn("P2175_15_216"));
			query.Append(","+MapColumn("P2175_15_217"));
			query.Append(","+MapColumn("P2175_15_218"));
			query.Append(","+MapColumn("P2175_15_219"));
			query.Append(","+MapColumn("P2175_15_220"));
			query.Append(","+MapColumn("P2175_15_221"));
			query.Append(","+MapColumn("P2175_15_222"));
			query.Append(","+MapColumn("P2175_15_223"));
			query.Append(","+MapColumn("P2175_15_224"));
			query.Append(","+MapColumn("P2175_15_225"));
			query.Append(","+MapColumn("P2175_15_226"));
			query.Append(","+MapColumn("P2175_15_227"));
			query.Append(","+MapColumn("P2175_15_228"));
			query.Append(","+MapColumn("P2175_15_229"));
			query.Append(","+MapColumn("P2175_15_230"));
			query.Append(","+MapColumn("P2175_15_231"));
			query.Append(","+MapColumn("P2175_15_232"));
			query.Append(","+MapColumn("P2175_15_233"));
			query.Append(","+MapColumn("P2175_15_234"));
			query.Append(","+MapColumn("P2175_15_235"));
			query.Append(" FROM "+MapTable("O2175_15"));
			if(id is Guid)
			{
				query.Append(" WHERE "+MapColumn("P2175_15_213")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_15_213", MapType("P2175_15_213")).Value=id;
			}
			else
			{
				query.Append(" WHERE "+MapColumn("P2175_15_214")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_15_214", MapType("P2175_15_214")).Value=id;
			}
			Command.CommandText=query.ToString();
			DataReader=Command.ExecuteReader();
			// HasRows is checked before Read, so an empty result closes the reader and returns
			// null instead of reading from no row.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			int i=0;
			// Values are read by ordinal in the order the SELECT listed them. Adding or moving a
			// column needs the same change in both places.
			fields["P2175_15_213"]=DataReader[i++];
			fields["P2175_15_214"]=DataReader[i++];
			fields["P2175_15_215"]=DataReader[i++];
			fields["P2175_15_216"]=DataReader[i++];
			fields["P2175_15_217"]=DataReader[i++];
			fields["P2175_15_218"]=DataReader[i++];
			fields["P2175_15_219"]=DataReader[i++];
			fields["P2175_15_220"]=DataReader[i++];
			fields["P2175_15_221"]=DataReader[i++];
			// For this column and two more further on, a database null becomes Guid.Empty; every
			// other column keeps DBNull.Value as read.
			fields["P2175_15_222"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_15_223"]=DataReader[i++];
			fields["P2175_15_224"]=DataReader[i++];
			fields["P2175_15_225"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_15_226"]=DataReader[i++];
			fields["P2175_15_227"]=DataReader[i++];
			fields["P2175_15_228"]=DataReader[i++];
			fields["P2175_15_229"]=DataReader[i++];
			fields["P2175_15_230"]=DataReader[i++];
			fields["P2175_15_231"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_15_232"]=DataReader[i++];
			fields["P2175_15_233"]=DataReader[i++];
			fields["P2175_15_234"]=DataReader[i++];
			fields["P2175_15_235"]=DataReader[i++];
			DataReader.Close();
			return fields;
		}
		/// <summary>
		/// Inserts a row from item after adding the current language wrapped in pipes as
		/// P2175_15_236, e.g. |en| when Lang is en. The key is added to the caller's dictionary, so
		/// item must not already hold it, and a second Add with the same dictionary throws.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			item.Add("P2175_15_236","|"+Lang+"|");

			StringBuilder query=new StringBuilder();
			StringBuilder values=new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(query, values, item);
			// PrepareParameters fills the column list and the VALUES list from item, and these
			// become the two halves of the INSERT.
			Command.CommandText="INSERT INTO "+MapTable("O2175_15")+"("+query+") VALUES("+values+")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the row with int key id. It first reads that row's language list, and when Lang
		/// is not yet in it, adds the extended list to changes; e.g. |en| with Lang de becomes
		/// |en|de|.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_15_214", MapType("P2175_15_214")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P2175_15_236")+" FROM "+MapTable("O2175_15")+" WHERE "+MapColumn("P2175_15_214")+"=?";
			// The language list is read before the update so the new list can be built from it.
			string cLang=Command.ExecuteScalar().ToString();
			if(!cLang.Contains("|"+Lang+"|")) changes.Add("P2175_15_236", cLang+Lang+"|");

			StringBuilder query=new StringBuilder("UPDATE "+MapTable("O2175_15")+" SET ");
			Command.Parameters.Clear();
			PrepareParameters(query, changes);
			// The id parameter is added after the parameters from PrepareParameters because OleDb
			// binds ? placeholders by position, and the WHERE placeholder comes last in the text.
			Command.Parameters.Add("@P2175_15_214", MapType("P2175_15_214")).Value=id;
			query.Append(" WHERE "+MapColumn("P2175_15_214")+"=?");
			Command.CommandText=query.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes by the int key only; an id with no row affects no rows.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_15_214", MapType("P2175_15_214")).Value=id;
			Command.CommandText="DELETE FROM "+MapTable("O2175_15")+" WHERE "+MapColumn("P2175_15_214")+"=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Returns one page of the rows visible in the current language, as a DataTable whose
		/// columns are typed by MapCSType. The query reads up to page*pageSize rows with TOP, and
		/// the loop then skips the first (page-1)*pageSize. For example, page 3 with pageSize 10
		/// selects TOP 30, skips 20 rows and keeps rows 21 to 30.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt=new DataTable();
			dt.Columns.Add("P2175_15_213", MapCSType("P2175_15_213"));
			dt.Columns.Add("P2175_15_214", MapCSType("P2175_15_214"));
			dt.Columns.Add("P2175_15_215", MapCSType("P2175_15_215"));
			dt.Columns.Add("P2175_15_216", MapCSType("P2175_15_216"));
			dt.Columns.Add("P2175_15_217", MapCSType("P2175_15_217"));
			dt.Columns.Add("P2175_15_218", MapCSType("P2175_15_218"));
			dt.Columns.Add("P2175_15_219", MapCSType("P2175_15_219"));
			dt.Columns.Add("P2175_15_220", MapCSType("P2175_15_220"));
			dt.Columns.Add("P2175_15_221", MapCSType("P2175_15_221"));
			dt.Columns.Add("P2175_15_222", MapCSType("P2175_15_222"));
			dt.Columns.Add("P2175_15_223", MapCSType("P2175_15_223"));
			dt.Columns.Add("P2175_15_224", MapCSType("P2175_15_224"));
			dt.Columns.Add("P2175_15_225", MapCSType("P2175_15_225"));
			dt.Columns.Add("P2175_15_226", MapCSType("P2175_15_226"));
			dt.Columns.Add("P2175_15_227", MapCSType("P2175_15_227"));
			dt.Columns.Add("P2175_15_228", MapCSType("P2175_15_228"));
			dt.Columns.Add("P2175_15_229", MapCSType("P2175_15_229"));
			dt.Columns.Add("P2175_15_230", MapCSType("P2175_15_230"));
			dt.Columns.Add("P2175_15_231", MapCSType("P2175_15_231"));
			dt.Columns.Add("P2175_15_232", MapCSType("P2175_15_232"));
			dt.Columns.Add("P2175_15_233", MapCSType("P2175_15_233"));
			dt.Columns.Add("P2175_15_234", MapCSType("P2175_15_234"));
			dt.Columns.Add("P2175_15_235", MapCSType("P2175_15_235"));

			Command.Parameters.Clear();
			StringBuilder query=new StringBuilder();
			// When the caller gives a condition, the language key is written unmapped and
			// ParseCondition then runs over the whole clause. With no condition, the key goes
			// through MapColumn directly.
			if(!string.IsNullOrEmpty(condition))
			{
				query.Append(" WHERE P2175_15_236 LIKE '%|"+Lang+"|%' AND ");
				query.Append("("+condition+")");
				ParseCondition(query, "");
			}
			else
				query.Append(" WHERE "+MapColumn("P2175_15_236")+" LIKE '%|"+Lang+"|%'");
			// A sort string goes through ParseSort; with none, rows come highest int key first.
			if(!string.IsNullOrEmpty(sort))sort=" ORDER BY "+ParseSort(sort, "");
			else sort=" ORDER BY "+MapColumn("P2175_15_214")+" DESC";
			StringBuilder sql=new StringBuilder("SELECT");
			// TOP is added only when both page and pageSize are positive; otherwise every matching
			// row is read from the database.
			if(page > 0 && pageSize > 0)sql.Append(" TOP "+(page*pageSize));
			sql.Append(" "+MapColumn("P2175_15_213"));
			sql.Append(","+MapColumn("P2175_15_214"));
			sql.Append(","+MapColumn("P2175_15_215"));
			sql.Append(","+MapColumn("P2175_15_216"));
			sql.Append(","+MapColumn("P2175_15_217"));
			sql.Append(","+MapColumn("P2175_15_218"));
			sql.Append(","+MapColumn("P2175_15_219"));
			sql.Append(","+MapColumn("P2175_15_220"));
			sql.Append(","+MapColumn("P2175_15_221"));
			sql.Append(","+MapColumn("P2175_15_222"));
			sql.Append(","+MapColumn("P2175_15_223"));
			sql.Append(","+MapColumn("P2175_15_224"));
			sql.Append(","+MapColumn("P2175_15_225"));
			sql.Append(","+MapColumn("P2175_15_226"));
			sql.Append(","+MapColumn("P2175_15_227"));
			sql.Append(","+MapColumn("P2175_15_228"));
			sql.Append(","+MapColumn("P2175_15_229"));
			sql.Append(","+MapColumn("P2175_15_230"));
			sql.Append(","+MapColumn("P2175_15_231"));
			sql.Append(","+MapColumn("P2175_15_232"));
			sql.Append(","+MapColumn("P2175_15_233"));
			sql.Append(","+MapColumn("P2175_15_234"));
			sql.Append(","+MapColumn("P2175_15_235"));
			sql.Append(" FROM "+MapTable("O2175_15"));
			// query holds the WHERE clause and sort holds the ORDER BY, both appended after FROM.
			sql.Append(query+sort);
			Command.CommandText=sql.ToString();
			DataReader=Command.ExecuteReader();

			// Edge cases of the loop: pageSize -1 turns off both skipping and the limit, so every
			// row is kept. Page 0 with pageSize 10 gives iStart -10, so nothing is skipped and the
			// first 10 rows are kept. pageSize 0 stops before the first row and returns an empty
			// table.
			int rowIndex=0, rowCount=0, iStart=(page-1)*pageSize;
			while(DataReader.Read())
			{
				if(pageSize != -1)
				{
					if(rowIndex++ < iStart)continue;
					// This is checked before the row is built, so the loop ends once pageSize rows
					// are in the table.
					if(rowCount == pageSize)break;
				}
				DataRow row=dt.NewRow();
				int i=0;
				row["P2175_15_213"]=DataReader[i++];
				row["P2175_15_214"]=DataReader[i++];
				row["P2175_15_215"]=DataReader[i++];
				row["P2175_15_216"]=DataReader[i++];
				row["P2175_15_217"]=DataReader[i++];
				row["P2175_15_218"]=DataReader[i++];
				row["P2175_15_219"]=DataReader[i++];
				row["P2175_15_220"]=DataReader[i++];
				row["P2175_15_221"]=DataReader[i++];
				// The same DBNull-to-Guid.Empty rule as in Get applies to these three columns.
				row["P2175_15_222"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_15_223"]=DataReader[i++];
				row["P2175_15_224"]=DataReader[i++];
				row["P2175_15_225"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_15_226"]=DataReader[i++];
				row["P2175_15_227"]=DataReader[i++];
				row["P2175_15_228"]=DataReader[i++];
				row["P2175_15_229"]=DataReader[i++];
				row["P2175_15_230"]=DataReader[i++];
				row["P2175_15_231"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_15_232"]=DataReader[i++];
				row["P2175_15_233"]=DataReader[i++];
				row["P2175_15_234"]=DataReader[i++];
				row["P2175_15_235"]=DataReader[i++];
				dt.Rows.Add(row);
				// rowCount counts only the rows added to the table, while rowIndex counts every
				// row read.
				rowCount++;
			}
			DataReader.Close();
			return dt;
		}
		/// <summary>
		/// Counts rows under the same language and condition filter that List uses, so it gives the
		/// total that List pages over.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder query=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				query.Append(" WHERE P2175_15_236 LIKE '%|"+Lang+"|%' AND ");
				query.Append("("+condition+")");
				ParseCondition(query, "");
			}
			else
				query.Append(" WHERE "+MapColumn("P2175_15_236")+" LIKE '%|"+Lang+"|%'");
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O2175_15")+query;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
#endregion
		#region Detail ------------
	/// <summary>
	/// Nested class with the same methods for table O2175_16, which has a Guid key in P2175_16_237,
	/// an int key in P2175_16_238 and the language list in P2175_16_248.
	/// </summary>
	public class Detail: OleDbBase, ElleRex.PurchaseModule.Dal.Return.IDetail
	{
		#region Table hash2175_16-Members
		/// <summary>
		/// Returns the int key for a Guid, or 0 when no row matches.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_16_237", MapType("P2175_16_237")).Value=guid;
			Command.CommandText="SELECT "+MapColumn("P2175_16_238")+" FROM "+MapTable("O2175_16")+" WHERE "+MapColumn("P2175_16_237")+"=?";
			object o=Command.ExecuteScalar();
			if(o==null) return 0;
			else return (int)o;
		}

		/// <summary>
		/// Returns the Guid for an int key, or Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_16_238", MapType("P2175_16_238")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P2175_16_237")+" FROM "+MapTable("O2175_16")+" WHERE "+MapColumn("P2175_16_238")+"=?";
			object o=Command.ExecuteScalar();
			if(o==null) return Guid.Empty;
			else return (Guid)o;
		}

		/// <summary>
		/// Works the same way as Return.Get: a Guid id matches P2175_16_237, any other value
		/// matches P2175_16_238, and no match returns null.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> fields=new Dictionary<string, object>();
			StringBuilder query=new StringBuilder("SELECT TOP 1");
			query.Append(" "+MapColumn("P2175_16_237"));
			query.Append(","+MapColumn("P2175_16_238"));
			query.Append(","+MapColumn("P2175_16_239"));
			query.Append(","+MapColumn("P2175_16_240"));
			query.Append(","+MapColumn("P2175_16_241"));
			query.Append(","+MapColumn("P2175_16_242"));
			query.Append(","+MapColumn("P2175_16_243"));
			query.Append(","+MapColumn("P2175_16_244"));
			query.Append(","+MapColumn("P2175_16_245"));
			query.Append(","+MapColumn("P2175_16_246"));
			query.Append(","+MapColumn("P2175_16_247"));
			query.Append(" FROM "+MapTable("O2175_16"));
			if(id is Guid)
			{
				query.Append(" WHERE "+MapColumn("P2175_16_237")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_16_237", MapType("P2175_16_237")).Value=id;
			}
			else
			{
				query.Append(" WHERE "+MapColumn("P2175_16_238")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_16_238", MapType("P2175_16_238")).Value=id;
			}
			Command.CommandText=query.ToString();
			DataReader=Command.ExecuteReader();
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			int i=0;
			fields["P2175_16_237"]=DataReader[i++];
			fields["P2175_16_238"]=DataReader[i++];
			// Here the three columns after the two keys turn a database null into Guid.Empty; the
			// remaining columns keep DBNull.Value.
			fields["P2175_16_239"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_16_240"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_16_241"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
			fields["P2175_16_242"]=DataReader[i++];
			fields["P2175_16_243"]=DataReader[i++];
			fields["P2175_16_244"]=DataReader[i++];
			fields["P2175_16_245"]=DataReader[i++];
			fields["P2175_16_246"]=DataReader[i++];
			fields["P2175_16_247"]=DataReader[i++];
			DataReader.Close();
			return fields;
		}
		/// <summary>
		/// Adds |Lang| as P2175_16_248 to the caller's dictionary before the insert, so the
		/// dictionary must not already contain that key.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			item.Add("P2175_16_248","|"+Lang+"|");

			StringBuilder query=new StringBuilder();
			StringBuilder values=new StringBuilder();
			PrepareParameters(query, values, item);
			Command.CommandText="INSERT INTO "+MapTable("O2175_16")+"("+query+") VALUES("+values+")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Extends the row's language list when Lang is missing from it, then runs the update. The
		/// id parameter is added last to match the final ? in the WHERE clause.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_16_238", MapType("P2175_16_238")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P2175_16_248")+" FROM "+MapTable("O2175_16")+" WHERE "+MapColumn("P2175_16_238")+"=?";
			string cLang=Command.ExecuteScalar().ToString();
			if(!cLang.Contains("|"+Lang+"|")) changes.Add("P2175_16_248", cLang+Lang+"|");

			StringBuilder query=new StringBuilder("UPDATE "+MapTable("O2175_16")+" SET ");
			Command.Parameters.Clear();
			PrepareParameters(query, changes);
			Command.Parameters.Add("@P2175_16_238", MapType("P2175_16_238")).Value=id;
			query.Append(" WHERE "+MapColumn("P2175_16_238")+"=?");
			Command.CommandText=query.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the row with the given int key.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_16_238", MapType("P2175_16_238")).Value=id;
			StringBuilder sql=new StringBuilder("DELETE FROM "+MapTable("O2175_16")+" WHERE "+MapColumn("P2175_16_238")+"=?");
			Command.CommandText=sql.ToString();
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Uses the same paging as Return.List: TOP page*pageSize rows, the first (page-1)*pageSize
		/// skipped in the loop, and a default order of P2175_16_238 descending.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt=new DataTable();
			dt.Columns.Add("P2175_16_237", MapCSType("P2175_16_237"));
			dt.Columns.Add("P2175_16_238", MapCSType("P2175_16_238"));
			dt.Columns.Add("P2175_16_239", MapCSType("P2175_16_239"));
			dt.Columns.Add("P2175_16_240", MapCSType("P2175_16_240"));
			dt.Columns.Add("P2175_16_241", MapCSType("P2175_16_241"));
			dt.Columns.Add("P2175_16_242", MapCSType("P2175_16_242"));
			dt.Columns.Add("P2175_16_243", MapCSType("P2175_16_243"));
			dt.Columns.Add("P2175_16_244", MapCSType("P2175_16_244"));
			dt.Columns.Add("P2175_16_245", MapCSType("P2175_16_245"));
			dt.Columns.Add("P2175_16_246", MapCSType("P2175_16_246"));
			dt.Columns.Add("P2175_16_247", MapCSType("P2175_16_247"));

			Command.Parameters.Clear();
			StringBuilder query=new StringBuilder();
			// The caller's condition is combined with the language filter; the key is mapped
			// directly only in the branch with no condition.
			if(!string.IsNullOrEmpty(condition))
			{
				query.Append(" WHERE P2175_16_248 LIKE '%|"+Lang+"|%' AND ");
				query.Append("("+condition+")");
				ParseCondition(query, "");
			}
			else
				query.Append(" WHERE "+MapColumn("P2175_16_248")+" LIKE '%|"+Lang+"|%'");
			if(!string.IsNullOrEmpty(sort))sort=" ORDER BY "+ParseSort(sort, "");
			else sort=" ORDER BY "+MapColumn("P2175_16_238")+" DESC";
			StringBuilder sql=new StringBuilder("SELECT");
			if(page > 0 && pageSize > 0)sql.Append(" TOP "+(page*pageSize));
			sql.Append(" "+MapColumn("P2175_16_237"));
			sql.Append(","+MapColumn("P2175_16_238"));
			sql.Append(","+MapColumn("P2175_16_239"));
			sql.Append(","+MapColumn("P2175_16_240"));
			sql.Append(","+MapColumn("P2175_16_241"));
			sql.Append(","+MapColumn("P2175_16_242"));
			sql.Append(","+MapColumn("P2175_16_243"));
			sql.Append(","+MapColumn("P2175_16_244"));
			sql.Append(","+MapColumn("P2175_16_245"));
			sql.Append(","+MapColumn("P2175_16_246"));
			sql.Append(","+MapColumn("P2175_16_247"));
			sql.Append(" FROM "+MapTable("O2175_16"));
			sql.Append(query+sort);
			Command.CommandText=sql.ToString();
			DataReader=Command.ExecuteReader();

			// pageSize -1 keeps every row; otherwise rows before iStart are skipped and the loop
			// stops at pageSize rows.
			int rowIndex=0, rowCount=0, iStart=(page-1)*pageSize;
			while(DataReader.Read())
			{
				if(pageSize != -1)
				{
					if(rowIndex++ < iStart)continue;
					if(rowCount == pageSize)break;
				}
				DataRow row=dt.NewRow();
				int i=0;
				row["P2175_16_237"]=DataReader[i++];
				row["P2175_16_238"]=DataReader[i++];
				// DBNull in these three columns becomes Guid.Empty, matching Get.
				row["P2175_16_239"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_16_240"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_16_241"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i];i++;
				row["P2175_16_242"]=DataReader[i++];
				row["P2175_16_243"]=DataReader[i++];
				row["P2175_16_244"]=DataReader[i++];
				row["P2175_16_245"]=DataReader[i++];
				row["P2175_16_246"]=DataReader[i++];
				row["P2175_16_247"]=DataReader[i++];
				dt.Rows.Add(row);
				rowCount++;
			}
			DataReader.Close();
			return dt;
		}
		/// <summary>
		/// Counts the rows that List would page over under the same language and condition filter.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder query=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				query.Append(" WHERE P2175_16_248 LIKE '%|"+Lang+"|%' AND ");
				query.Append("("+condition+")");
				ParseCondition(query, "");
			}
			else
				query.Append(" WHERE "+MapColumn("P2175_16_248")+" LIKE '%|"+Lang+"|%'");
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O2175_16")+query;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
#endregion
		} // End of Table hash2175_16 ------------
		#endregion

}
}
