/*
 * Reads and writes rows of table O1810_30 through the Command and DataReader it inherits from
 * OleDbBase. Each method clears the shared parameters, writes SQL with positional ? placeholders
 * through MapTable and MapColumn, and binds values in placeholder order. A row is identified
 * either by the Guid column P1810_30_301 or by the inner key P1810_30_302. Get and List copy
 * reader values by ordinal and replace a null P1810_30_303 with Guid.Empty. List pages in memory
 * over a result capped by TOP, and GetRecordCount uses the same condition handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
namespace CalbeRio.SystemModule.OleDb
{
	public class Privilege: OleDbBase, Dal.IPrivilege
	{
		/// <summary>
		/// Returns P1810_30_302 for the row whose P1810_30_301 equals guid, or 0 when ExecuteScalar
		/// finds no row.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_30_301", MapType("P1810_30_301")).Value=guid;
			Command.CommandText="SELECT " + MapColumn("P1810_30_302") + " FROM " + MapTable("O1810_30") + " WHERE " + MapColumn("P1810_30_301") + "=?";
			object count=Command.ExecuteScalar();
			if(count==null)
				return 0;
			else
				return (int)count;
		}
		
		/// <summary>
		/// Returns P1810_30_301 for the row whose P1810_30_302 equals id, or Guid.Empty when no row
		/// matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_30_302", MapType("P1810_30_302")).Value=id;
			Command.CommandText="SELECT " + MapColumn("P1810_30_301") + " FROM " + MapTable("O1810_30") + " WHERE " + MapColumn("P1810_30_302") + "=?";
			object count=Command.ExecuteScalar();
			if(count==null)
				return Guid.Empty;
			else
				return (Guid)count;
		}
		
		/// <summary>
		/// Returns one row keyed by unmapped column names, or null if none. A Guid id matches
		/// P1810_30_301, and any other value matches P1810_30_302.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> item=new Dictionary<string,object>();
			StringBuilder buf = new StringBuilder("SELECT TOP 1");
			buf.Append(" " + MapColumn("P1810_30_301"));
			buf.Append("," + MapColumn("P1810_30_302"));
			buf.Append("," + MapColumn("P1810_30_303"));
			buf.Append("," + MapColumn("P1810_30_304"));
			buf.Append("," + MapColumn("P1810_30_307"));
			buf.Append("," + MapColumn("P1810_30_305"));
			buf.Append("," + MapColumn("P1810_30_306"));
			buf.Append("," + MapColumn("P1810_30_308"));
			buf.Append("," + MapColumn("P1810_30_309"));
			buf.Append(" FROM " + MapTable("O1810_30"));
			if(id is Guid)
			{
				buf.Append(" WHERE " + MapColumn("P1810_30_301") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1810_30_301", MapType("P1810_30_301")).Value=id;
			}
			else
			{
				buf.Append(" WHERE " + MapColumn("P1810_30_302") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1810_30_302", MapType("P1810_30_302")).Value=id;
			}
			Command.CommandText=buf.ToString();
			DataReader=Command.ExecuteReader();
			if(DataReader.HasRows==false)
			{
				DataReader.Close();
				return null;
			}
			// Values are taken by ordinal, so these keys must follow the SELECT column order,
			// where P1810_30_307 comes before P1810_30_305.
			DataReader.Read();
			int i=0;
			item["P1810_30_301"]=DataReader[i]; ++i;
			item["P1810_30_302"]=DataReader[i]; ++i;
			// A database null in P1810_30_303 is returned as Guid.Empty, so callers get a Guid
			// instead of DBNull.
			item["P1810_30_303"]=DataReader[i]==DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
			item["P1810_30_304"]=DataReader[i]; ++i;
			item["P1810_30_307"]=DataReader[i]; ++i;
			item["P1810_30_305"]=DataReader[i]; ++i;
			item["P1810_30_306"]=DataReader[i]; ++i;
			item["P1810_30_308"]=DataReader[i]; ++i;
			item["P1810_30_309"]=DataReader[i]; ++i;
			DataReader.Close();
			return item;
		}
		
		/// <summary>
		/// buf becomes the INSERT column list and buf2 the VALUES list, both built by
		/// PrepareParameters from item.
		/// </summary>
		public void Add(Dictionary<string,object> item)
		{
			StringBuilder buf=new StringBuilder();
			StringBuilder buf2=new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(buf, buf2, item);
			Command.CommandText="INSERT INTO " + MapTable("O1810_30") + "(" + buf + ") VALUES(" + buf2 + ")";
			Command.ExecuteNonQuery();
		}
		
		public void Modify(int id,Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_30_302", MapType("P1810_30_302")).Value=id;
			StringBuilder buf = new StringBuilder("UPDATE " + MapTable("O1810_30") + " SET ");
			// Clearing again lets the SET values from PrepareParameters take the first positions.
			// The key added next then lines up with the trailing WHERE placeholder.
			Command.Parameters.Clear();
			PrepareParameters(buf, changes);
			Command.Parameters.Add("@P1810_30_302", MapType("P1810_30_302")).Value=id;
			// Only the row whose inner key equals id is updated, and no per-user restriction
			// applies here.
			Command.CommandText=buf + " WHERE " + MapColumn("P1810_30_302") + "=?";
			Command.ExecuteNonQuery();
		}
		
		public void Delete(int id)
		{
			// Deletes the row with inner key id. Nothing runs until ExecuteNonQuery, so setting
			// CommandText before the parameters has no effect on the result.
			Command.CommandText="DELETE FROM " + MapTable("O1810_30") + " WHERE " + MapColumn("P1810_30_302") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1810_30_302", MapType("P1810_30_302")).Value=id;
			Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Returns one page of rows, counting pages from 1. A pageSize of -1 returns all rows. For
		/// example, page 2 with pageSize 25 reads 50 rows, skips 25 and keeps 25.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable xtable=new DataTable();
			xtable.Columns.Add("P1810_30_301", MapCSType("P1810_30_301"));
			xtable.Columns.Add("P1810_30_302", MapCSType("P1810_30_302"));
			xtable.Columns.Add("P1810_30_303", MapCSType("P1810_30_303"));
			xtable.Columns.Add("P1810_30_304", MapCSType("P1810_30_304"));
			xtable.Columns.Add("P1810_30_307", MapCSType("P1810_30_307"));
			xtable.Columns.Add("P1810_30_305", MapCSType("P1810_30_305"));
			xtable.Columns.Add("P1810_30_306", MapCSType("P1810_30_306"));
			xtable.Columns.Add("P1810_30_308", MapCSType("P1810_30_308"));
			xtable.Columns.Add("P1810_30_309", MapCSType("P1810_30_309"));
			Command.Parameters.Clear();
			StringBuilder buf = new StringBuilder();
			if(string.IsNullOrEmpty(condition)==false)
			{
				buf.Append(" WHERE " + condition);
				// The condition is appended as given, and ParseCondition then processes the full
				// clause in buf.
				ParseCondition(buf, "");
			}
			if(string.IsNullOrEmpty(sort)==false)
			{
				sort=" ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// With no sort given, rows are ordered by descending P1810_30_302.
				sort=" ORDER BY " + MapColumn("P1810_30_302") + " DESC";
			}
			StringBuilder buf2=new StringBuilder("SELECT");
			if(page>0 && pageSize>0)
			{
				// TOP is added only when both page and pageSize are positive, so -1 reads every
				// row.
				buf2.Append(" TOP " + (page*pageSize));
			}
			buf2.Append(" " + MapColumn("P1810_30_301"));
			buf2.Append("," + MapColumn("P1810_30_302"));
			buf2.Append("," + MapColumn("P1810_30_303"));
			buf2.Append("," + MapColumn("P1810_30_304"));
			buf2.Append("," + MapColumn("P1810_30_307"));
			buf2.Append("," + MapColumn("P1810_30_305"));
			buf2.Append("," + MapColumn("P1810_30_306"));
			buf2.Append("," + MapColumn("P1810_30_308"));
			buf2.Append("," + MapColumn("P1810_30_309"));
			buf2.Append(" FROM " + MapTable("O1810_30"));
			buf2.Append(buf + sort);
			Command.CommandText=buf2.ToString();
			int n=0;
			int j=0;
			// max is the number of leading rows to skip. For page 0 it is negative, so the first
			// pageSize rows are returned.
			int max=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize!=-1)
				{
					if(n<max)
					{
						++n;
						continue;
					}
					// Leaves the loop once a full page has been collected.
					if(j==pageSize)
						break;
				}
				int i=0;
				DataRow row=xtable.NewRow();
				row["P1810_30_301"]=DataReader[i]; ++i;
				row["P1810_30_302"]=DataReader[i]; ++i;
				// A database null in P1810_30_303 becomes Guid.Empty, the same as in Get.
				row["P1810_30_303"]=DataReader[i]==DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
				row["P1810_30_304"]=DataReader[i]; ++i;
				row["P1810_30_307"]=DataReader[i]; ++i;
				row["P1810_30_305"]=DataReader[i]; ++i;
				row["P1810_30_306"]=DataReader[i]; ++i;
				row["P1810_30_308"]=DataReader[i]; ++i;
				row["P1810_30_309"]=DataReader[i]; ++i;
				xtable.Rows.Add(row);
				++j;
			}
			DataReader.Close();
			return xtable;
		}
		
		/// <summary>
		/// Counts rows with the same condition handling as List, and Convert.ToInt32 turns the
		/// COUNT(*) result into an int.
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
			Command.CommandText="SELECT COUNT(*) FROM " + MapTable("O1810_30") + buf;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
