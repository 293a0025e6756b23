/*
 * Reads and writes rows of table O1810_27 through the Command and DataReader it inherits from
 * OleDbBase. Table and column names in the SQL it builds go through MapTable and MapColumn, and
 * parameter types come from MapType. Each method clears the shared Command's parameters, writes
 * SQL with positional ? placeholders and adds the values in the order those placeholders appear.
 * Get, List and Login copy reader values by ordinal, so each SELECT column order must match the
 * order the values are read. Modify limits what some users can update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
namespace CalbeRio.SystemModule.OleDb
{
	public class Admin: OleDbBase, Dal.IAdmin
	{
		/// <summary>
		/// Returns the P1810_27_282 value of the row whose P1810_27_281 equals guid. ExecuteScalar
		/// returns null when no row matches, so that case yields 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_27_281", MapType("P1810_27_281")).Value=guid;
			Command.CommandText="SELECT " + MapColumn("P1810_27_282") + " FROM " + MapTable("O1810_27") + " WHERE " + MapColumn("P1810_27_281") + "=?";
			object count=Command.ExecuteScalar();
			if(count==null)
				return 0;
			else
				return (int)count;
		}
		
		/// <summary>
		/// Does the reverse lookup: returns the P1810_27_281 value of the row whose P1810_27_282
		/// equals id, or Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_27_282", MapType("P1810_27_282")).Value=id;
			Command.CommandText="SELECT " + MapColumn("P1810_27_281") + " FROM " + MapTable("O1810_27") + " WHERE " + MapColumn("P1810_27_282") + "=?";
			object count=Command.ExecuteScalar();
			if(count==null)
				return Guid.Empty;
			else
				return (Guid)count;
		}
		
		/// <summary>
		/// Returns one row as a dictionary keyed by the unmapped column names, or null when nothing
		/// matches. Column P1810_27_284 is neither selected nor returned.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> item=new Dictionary<string,object>();
			StringBuilder buf = new StringBuilder("SELECT TOP 1");
			buf.Append(" " + MapColumn("P1810_27_281"));
			buf.Append("," + MapColumn("P1810_27_282"));
			buf.Append("," + MapColumn("P1810_27_283"));
			buf.Append("," + MapColumn("P1810_27_285"));
			buf.Append("," + MapColumn("P1810_27_286"));
			buf.Append("," + MapColumn("P1810_27_287"));
			buf.Append("," + MapColumn("P1810_27_288"));
			buf.Append("," + MapColumn("P1810_27_289"));
			buf.Append("," + MapColumn("P1810_27_294"));
			buf.Append("," + MapColumn("P1810_27_293"));
			buf.Append(" FROM " + MapTable("O1810_27"));
			// A Guid id is matched against P1810_27_281, and any other value is matched against
			// P1810_27_282.
			if(id is Guid)
			{
				buf.Append(" WHERE " + MapColumn("P1810_27_281") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1810_27_281", MapType("P1810_27_281")).Value=id;
			}
			else
			{
				buf.Append(" WHERE " + MapColumn("P1810_27_282") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1810_27_282", MapType("P1810_27_282")).Value=id;
			}
			Command.CommandText=buf.ToString();
			DataReader=Command.ExecuteReader();
			if(DataReader.HasRows==false)
			{
				DataReader.Close();
				return null;
			}
			// Values are taken by ordinal, so these keys must stay in the same order as the SELECT
			// columns above.
			DataReader.Read();
			int i=0;
			item["P1810_27_281"]=DataReader[i]; ++i;
			item["P1810_27_282"]=DataReader[i]; ++i;
			item["P1810_27_283"]=DataReader[i]; ++i;
			item["P1810_27_285"]=DataReader[i]; ++i;
			item["P1810_27_286"]=DataReader[i]; ++i;
			item["P1810_27_287"]=DataReader[i]; ++i;
			item["P1810_27_288"]=DataReader[i]; ++i;
			item["P1810_27_289"]=DataReader[i]; ++i;
			item["P1810_27_294"]=DataReader[i]; ++i;
			item["P1810_27_293"]=DataReader[i]; ++i;
			DataReader.Close();
			return item;
		}
		
		/// <summary>
		/// PrepareParameters works from item to produce buf, which becomes the INSERT column list,
		/// and buf2, which becomes the VALUES list. Parameters are cleared first so only the values
		/// it adds are bound.
		/// </summary>
		public void Add(Dictionary<string,object> item)
		{
			StringBuilder buf=new StringBuilder();
			StringBuilder buf2=new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(buf, buf2, item);
			Command.CommandText="INSERT INTO " + MapTable("O1810_27") + "(" + buf + ") VALUES(" + buf2 + ")";
			Command.ExecuteNonQuery();
		}
		
		public void Modify(int id,Dictionary<string,object> changes)
		{
			// User must contain the HasSelfLimitation and ID keys, or the Dictionary indexer
			// throws KeyNotFoundException.
			Dictionary<string,string> user=Manager.User;
			// add is true when the user has HasSelfLimitation set or lacks the Admin Add right.
			// Such a user cannot change P1810_27_294 and may update only a row whose P1810_27_281
			// equals their own ID.
			bool add=Convert.ToBoolean(user["HasSelfLimitation"]) || !Manager.HasRight(null, InstanceID, Lang, "Admin", "Add", Guid.Empty);
			if(add)
				changes.Remove("P1810_27_294");
			StringBuilder buf = new StringBuilder("UPDATE " + MapTable("O1810_27") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(buf, changes);
			// OLE DB binds ? placeholders by position, not by name. The key values must therefore
			// be added after the SET values and in the same order as their placeholders in the
			// WHERE clause.
			Command.Parameters.Add("@P1810_27_282", MapType("P1810_27_282")).Value=id;
			buf.Append(" WHERE " + MapColumn("P1810_27_282") + "=?");
			if(add)
			{
				buf.Append(" AND " + MapColumn("P1810_27_281") + "=?");
				Command.Parameters.Add("@P1810_27_281", MapType("P1810_27_281")).Value=new Guid(user["ID"]);
			}
			Command.CommandText=buf.ToString();
			Command.ExecuteNonQuery();
		}
		
		public void Delete(int id)
		{
			Command.CommandText="DELETE FROM " + MapTable("O1810_27") + " WHERE " + MapColumn("P1810_27_282") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_27_282", MapType("P1810_27_282")).Value=id;
			Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Returns one page of rows. page counts from 1, and a pageSize of -1 returns every row.
		/// For example, page 3 with pageSize 10 reads the first 30 rows, skips 20 and keeps 10.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable xtable=new DataTable();
			xtable.Columns.Add("P1810_27_281", MapCSType("P1810_27_281"));
			xtable.Columns.Add("P1810_27_282", MapCSType("P1810_27_282"));
			xtable.Columns.Add("P1810_27_283", MapCSType("P1810_27_283"));
			xtable.Columns.Add("P1810_27_288", MapCSType("P1810_27_288"));
			xtable.Columns.Add("P1810_27_285", MapCSType("P1810_27_285"));
			xtable.Columns.Add("P1810_27_286", MapCSType("P1810_27_286"));
			xtable.Columns.Add("P1810_27_287", MapCSType("P1810_27_287"));
			xtable.Columns.Add("P1810_27_294", MapCSType("P1810_27_294"));
			xtable.Columns.Add("P1810_27_293", MapCSType("P1810_27_293"));
			Command.Parameters.Clear();
			StringBuilder buf = new StringBuilder();
			if(string.IsNullOrEmpty(condition)==false)
			{
				// The condition text is appended as given, and ParseCondition is then run over the
				// whole clause in buf.
				buf.Append(" WHERE " + condition);
				ParseCondition(buf, "");
			}
			if(string.IsNullOrEmpty(sort)==false)
			{
				sort=" ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// With no sort given, rows come back in descending P1810_27_282 order.
				sort=" ORDER BY " + MapColumn("P1810_27_282") + " DESC";
			}
			StringBuilder buf2=new StringBuilder("SELECT");
			if(page>0 && pageSize>0)
			{
				// TOP page*pageSize stops the read at the end of the requested page. For page 3
				// and pageSize 10 that is TOP 30.
				buf2.Append(" TOP " + (page*pageSize));
			}
			buf2.Append(" " + MapColumn("P1810_27_281"));
			buf2.Append("," + MapColumn("P1810_27_282"));
			buf2.Append("," + MapColumn("P1810_27_283"));
			buf2.Append("," + MapColumn("P1810_27_288"));
			buf2.Append("," + MapColumn("P1810_27_285"));
			buf2.Append("," + MapColumn("P1810_27_286"));
			buf2.Append("," + MapColumn("P1810_27_287"));
			buf2.Append("," + MapColumn("P1810_27_294"));
			buf2.Append("," + MapColumn("P1810_27_293"));
			buf2.Append(" FROM " + MapTable("O1810_27"));
			buf2.Append(buf + sort);
			Command.CommandText=buf2.ToString();
			int n=0;
			int j=0;
			// max is the number of leading rows to skip. With page 0 it is negative, so nothing is
			// skipped and the first pageSize rows are returned.
			int max=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				// A pageSize of -1 adds no TOP, since -1 is not greater than 0, and skips this
				// block, so every row is kept.
				if(pageSize!=-1)
				{
					if(n<max)
					{
						++n;
						continue;
					}
					if(j==pageSize)
						break;
				}
				DataRow row=xtable.NewRow();
				int i=0;
				// These ordinals follow this method's SELECT, which puts P1810_27_288 right after
				// P1810_27_283, unlike Get.
				row["P1810_27_281"]=DataReader[i]; ++i;
				row["P1810_27_282"]=DataReader[i]; ++i;
				row["P1810_27_283"]=DataReader[i]; ++i;
				row["P1810_27_288"]=DataReader[i]; ++i;
				row["P1810_27_285"]=DataReader[i]; ++i;
				row["P1810_27_286"]=DataReader[i]; ++i;
				row["P1810_27_287"]=DataReader[i]; ++i;
				row["P1810_27_294"]=DataReader[i]; ++i;
				row["P1810_27_293"]=DataReader[i]; ++i;
				xtable.Rows.Add(row);
				++j;
			}
			DataReader.Close();
			return xtable;
		}
		
		/// <summary>
		/// Counts rows using the same condition handling as List.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder buf = new StringBuilder();
			if(string.IsNullOrEmpty(condition)==false)
			{
				buf.Append(" WHERE " + condition);
				ParseCondition(buf, "");
			}
			Command.CommandText="SELECT COUNT(*) FROM " + MapTable("O1810_27") + buf;
			// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		
		/// <summary>
		/// Returns the first row whose P1810_27_283 equals name and whose P1810_27_284 equals
		/// password, or null if none. The P1810_27_284 value is not included in the result.
		/// </summary>
		public Dictionary<string, object> Login(string name, string password)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			Command.Parameters.Clear();
			// These are added in the same order as the two ? placeholders in the WHERE clause.
			Command.Parameters.Add("@P1810_27_283", MapType("P1810_27_283")).Value=name;
			Command.Parameters.Add("@P1810_27_284", MapType("P1810_27_284")).Value=password;
			
			StringBuilder buf = new StringBuilder("SELECT TOP 1");
			buf.Append(" " + MapColumn("P1810_27_281"));
			buf.Append("," + MapColumn("P1810_27_282"));
			buf.Append("," + MapColumn("P1810_27_283"));
			buf.Append("," + MapColumn("P1810_27_285"));
			buf.Append("," + MapColumn("P1810_27_286"));
			buf.Append("," + MapColumn("P1810_27_287"));
			buf.Append("," + MapColumn("P1810_27_288"));
			buf.Append("," + MapColumn("P1810_27_289"));
			buf.Append("," + MapColumn("P1810_27_294"));
			buf.Append("," + MapColumn("P1810_27_293"));
			buf.Append(" FROM " + MapTable("O1810_27") + " WHERE " + MapColumn("P1810_27_283") + "=? AND " + MapColumn("P1810_27_284") + "=?");
			Command.CommandText=buf.ToString();
			DataReader=Command.ExecuteReader();
			if(DataReader.HasRows==false)
			{
				DataReader.Close();
				return null;
			}
			else
			{
				DataReader.Read();
				int i=0;
				item["P1810_27_281"]=DataReader[i]; ++i;
				item["P1810_27_282"]=DataReader[i]; ++i;
				item["P1810_27_283"]=DataReader[i]; ++i;
				item["P1810_27_285"]=DataReader[i]; ++i;
				item["P1810_27_286"]=DataReader[i]; ++i;
				item["P1810_27_287"]=DataReader[i]; ++i;
				item["P1810_27_288"]=DataReader[i]; ++i;
				item["P1810_27_289"]=DataReader[i]; ++i;
				item["P1810_27_294"]=DataReader[i]; ++i;
				item["P1810_27_293"]=DataReader[i]; ++i;
				DataReader.Close();
				return item;
			}
		}
	}
}
