/*
 * Reads and writes rows of table O1330_6 through OleDb, turning logical names into real tables,
 * columns and types with MapTable, MapColumn, MapType and MapCSType from OleDbBase. Every method
 * reuses the inherited Command, so each clears its parameters before binding its own positional
 * "?" values. The reading methods also share the inherited DataReader and close it before
 * returning. Rows are scoped by language: Add stamps P1330_6_61 with "|Lang|", and the list and
 * count queries keep only rows whose P1330_6_61 contains that token. List and ListCpc join O1330_6
 * (alias c) to O1330_5 (a) and O1330_4 (p), rewrite caller conditions on logical names into
 * predicates on the joined columns, and page in memory after a TOP clause.
 */
namespace CalbeRio.AdModule.OleDb
{
	using System;
	using System.Collections.Generic;
	using System.Security.Permissions;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Data;
	using System.Data.OleDb;
	using CalbeRio.AdModule.Dal;
	using CalbeRio.AdModule;

	///<summary>
	///This class is the Click implementation for OleDb.
	///</summary>
	public class Click : OleDbBase,IClick
	{
		///<summary>
		///Get a Integer From Guid
		///</summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// OleDb binds parameters by position to each "?", so the name given here is only a
			// label; this one parameter fills the one placeholder in the WHERE clause.
			Command.Parameters.Add("@P1330_6_53",MapType("P1330_6_53")).Value=guid;
			Command.CommandText="SELECT "+MapColumn("P1330_6_54")+" FROM "+MapTable("O1330_6")+" WHERE "+MapColumn("P1330_6_53")+"=?";
			object o=Command.ExecuteScalar();
			// ExecuteScalar yields null when no row matches, and that case is reported as 0.
			if(o==null) return 0;
			return (int)o;
		}
		///<summary>
		///Get a Guid From Integer
		///</summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1330_6_54",MapType("P1330_6_54")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P1330_6_53")+" FROM "+MapTable("O1330_6")+" WHERE "+MapColumn("P1330_6_54")+"=?";
			object o=Command.ExecuteScalar();
			// When no row matches, the result is Guid.Empty.
			if(o==null) return Guid.Empty;
			return (Guid)o;
		}
		///<summary>
		///Get the specific Click information
		///</summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> item=new Dictionary<string,object>();
			// TOP 1 limits the read to the first matching row. The eight columns are listed in the
			// same order in which the reads below consume them by index.
			StringBuilder cmdText=new StringBuilder("SELECT TOP 1");
			cmdText.Append(" "+MapColumn("P1330_6_53"));
			cmdText.Append(","+MapColumn("P1330_6_54"));
			cmdText.Append(","+MapColumn("P1330_6_55"));
			cmdText.Append(","+MapColumn("P1330_6_56"));
			cmdText.Append(","+MapColumn("P1330_6_57"));
			cmdText.Append(","+MapColumn("P1330_6_58"));
			cmdText.Append(","+MapColumn("P1330_6_59"));
			cmdText.Append(","+MapColumn("P1330_6_60"));
			cmdText.Append(" FROM "+MapTable("O1330_6"));
			// A Guid id is looked up on P1330_6_53 and any other value on P1330_6_54; for example,
			// Get(5) filters on P1330_6_54=5.
			if(id is Guid)
			{
				Command.CommandText=cmdText+" WHERE "+MapColumn("P1330_6_53")+"=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1330_6_53",MapType("P1330_6_53")).Value=id;
			}
			else
			{
				Command.CommandText=cmdText+" WHERE "+MapColumn("P1330_6_54")+"=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1330_6_54",MapType("P1330_6_54")).Value=id;
			}
			DataReader=Command.ExecuteReader();
			// No match returns null rather than an empty dictionary, and the reader is closed
			// first so the shared DataReader can be used by the next call.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			int i=0;
			// Keys reuse the logical names, and i walks 0 to 7 through the SELECT list, so adding
			// or reordering a column there needs the same change here.
			item["P1330_6_53"]=DataReader[i++];
			item["P1330_6_54"]=DataReader[i++];
			item["P1330_6_55"]=DataReader[i++];
			item["P1330_6_56"]=DataReader[i++];
			item["P1330_6_57"]=DataReader[i++];
			item["P1330_6_58"]=DataReader[i++];
			item["P1330_6_59"]=DataReader[i++];
			item["P1330_6_60"]=DataReader[i++];
			DataReader.Close();
			return item;
		}
		///<summary>
		///Add a new Click
		///</summary>
		public void Add(Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			// Dictionary.Add throws if the caller already set P1330_6_61, and the caller's
			// dictionary keeps the added entry. The pipes let the LIKE '%|Lang|%' filters in List
			// and the count methods match one whole language token; for example, Lang "en" is
			// stored as "|en|".
			item.Add("P1330_6_61","|"+Lang+"|");
			StringBuilder txt1=new StringBuilder();
			StringBuilder txt2=new StringBuilder();
			// txt1 and txt2 are passed in empty and become the column list and the value list of
			// the INSERT text built next, so this call has to come before that line.
			PrepareParameters(txt1,txt2,item);
			Command.CommandText="INSERT INTO "+MapTable("O1330_6")+"("+txt1+") VALUES("+txt2+")";
			Command.ExecuteNonQuery();
		}
		///<summary>
		///Delete the specific Click
		///</summary>
		public void Delete(int id)
		{
			// Deletes by P1330_6_54 only; if no row matches, ExecuteNonQuery simply affects zero
			// rows.
			Command.CommandText="DELETE FROM "+MapTable("O1330_6")+" WHERE "+MapColumn("P1330_6_54")+"=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1330_6_54",MapType("P1330_6_54")).Value=id;
			Command.ExecuteNonQuery();
		}
		///<summary>
		///Get a list of Click
		///</summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			// The output columns use logical names. P1330_6_66, _67, _63 and _62 are filled from
			// the joined tables, not from O1330_6.
			DataTable dt=new DataTable();
			dt.Columns.Add("P1330_6_53",MapCSType("P1330_6_53"));
			dt.Columns.Add("P1330_6_54",MapCSType("P1330_6_54"));
			dt.Columns.Add("P1330_6_66",MapCSType("P1330_6_66"));
			dt.Columns.Add("P1330_6_67",MapCSType("P1330_6_67"));
			dt.Columns.Add("P1330_6_63",MapCSType("P1330_6_63"));
			dt.Columns.Add("P1330_6_62",MapCSType("P1330_6_62"));
			dt.Columns.Add("P1330_6_56",MapCSType("P1330_6_56"));
			dt.Columns.Add("P1330_6_57",MapCSType("P1330_6_57"));
			dt.Columns.Add("P1330_6_58",MapCSType("P1330_6_58"));
			dt.Columns.Add("P1330_6_59",MapCSType("P1330_6_59"));
			dt.Columns.Add("P1330_6_60",MapCSType("P1330_6_60"));
			Command.Parameters.Clear();
			// The two "(" opened here are closed one at a time at the end of each join in joins,
			// which gives ((c JOIN a) JOIN p), the nested form Jet/Access SQL needs for more than
			// one join.
			string tables="((";
			string joins=" INNER JOIN "+MapTable("O1330_5")+" AS a ON a."+MapColumn("P1330_5_28")+"=c."+MapColumn("P1330_6_55")+") INNER JOIN "+MapTable("O1330_4")+" AS p ON p."+MapColumn("P1330_4_10")+"=a."+MapColumn("P1330_5_30")+")"; //Joins
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				// The language filter is always applied, and the caller's condition is wrapped in
				// parentheses so that an OR inside it cannot escape the AND.
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND ");
				cmdText.Append("("+condition+")");
				// ParseCondition runs first on the assembled text with alias c, and the regexes
				// below then look for logical names that are still present.
				ParseCondition(cmdText,"c");
				// Each pattern matches a logical name only at the start of the text, after
				// whitespace or after "(", followed by LIKE or = and a quoted value, and only the
				// first match is replaced. For example, "P1330_6_63 LIKE 'x%'" becomes "
				// (a.<mapped P1330_5_31> LIKE 'x%') ".
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+"='"+m.Groups["v"].Value+"') ");
				}
				// In this unquoted form the value is copied as written; for example,
				// "P1330_6_62=3" becomes " (a.<mapped P1330_5_29>=3) ".
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_62\s?=\s?(?<v>.*)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_29")+"="+m.Groups["v"].Value+") ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					// P1330_4_13 is mapped with Lang, which is the same localized column the
					// SELECT reads into P1330_6_66.
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_67\s?=\s?(?<v>.*)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_11")+"="+m.Groups["v"].Value+") ");
				}
			}
			else
			{
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%'");
			}
			// Without a sort, rows come in descending order of P1330_6_54.
			if(!string.IsNullOrEmpty(sort)) sort=" ORDER BY "+ParseSort(sort,"c");
			else sort=" ORDER BY c."+MapColumn("P1330_6_54")+" DESC";
			StringBuilder cmdText1=new StringBuilder("SELECT");
			// Paging fetches the first page*pageSize rows and skips the earlier pages in the loop.
			// For example, page 3 with pageSize 10 gives TOP 30 and firstRecord 20, and rows 21 to
			// 30 are kept.
			if(page>0 && pageSize>0) cmdText1.Append(" TOP "+(page*pageSize));
			cmdText1.Append(" c."+MapColumn("P1330_6_53"));
			cmdText1.Append(",c."+MapColumn("P1330_6_54"));
			cmdText1.Append(",p."+MapColumn("P1330_4_13",Lang));
			cmdText1.Append(",p."+MapColumn("P1330_4_11"));
			cmdText1.Append(",a."+MapColumn("P1330_5_31"));
			cmdText1.Append(",a."+MapColumn("P1330_5_29"));
			cmdText1.Append(",c."+MapColumn("P1330_6_56"));
			cmdText1.Append(",c."+MapColumn("P1330_6_57"));
			cmdText1.Append(",c."+MapColumn("P1330_6_58"));
			cmdText1.Append(",c."+MapColumn("P1330_6_59"));
			cmdText1.Append(",c."+MapColumn("P1330_6_60"));
			cmdText1.Append(" FROM "+tables+MapTable("O1330_6")+" c");
			// The pieces join as SELECT ... FROM ((c, then the joins that close both parentheses,
			// then WHERE and ORDER BY.
			Command.CommandText=cmdText1+joins+cmdText+sort;
			int j=0;
			int recordCounter=0;
			int firstRecord=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and limiting, and with no TOP every row
				// is returned. With page 0 and a positive pageSize, firstRecord is negative, so
				// nothing is skipped and the first pageSize rows are kept.
				if(pageSize!=-1)
				{
					if(j<firstRecord) { j++; continue; }
					if(recordCounter==pageSize) break;
				}
				DataRow dr=dt.NewRow();
				int i=0;
				// The index order must match the SELECT list above: c, c, p, p, a, a, then five c
				// columns.
				dr["P1330_6_53"]=DataReader[i++];
				dr["P1330_6_54"]=DataReader[i++];
				dr["P1330_6_66"]=DataReader[i++];
				dr["P1330_6_67"]=DataReader[i++];
				dr["P1330_6_63"]=DataReader[i++];
				dr["P1330_6_62"]=DataReader[i++];
				dr["P1330_6_56"]=DataReader[i++];
				dr["P1330_6_57"]=DataReader[i++];
				dr["P1330_6_58"]=DataReader[i++];
				dr["P1330_6_59"]=DataReader[i++];
				dr["P1330_6_60"]=DataReader[i++];
				dt.Rows.Add(dr);
				recordCounter++;
			}
			DataReader.Close();
			return dt;
		}
		///<summary>
		///Get the number of Click
		///</summary>
		public int GetRecordCount(string condition)
		{
			// Builds the same joins and WHERE text as List, without ordering or paging, so the
			// count matches what List would page through for the same condition.
			Command.Parameters.Clear();
			string tables="((";
			string joins=" INNER JOIN "+MapTable("O1330_5")+" AS a ON a."+MapColumn("P1330_5_28")+"=c."+MapColumn("P1330_6_55")+") INNER JOIN "+MapTable("O1330_4")+" AS p ON p."+MapColumn("P1330_4_10")+"=a."+MapColumn("P1330_5_30")+")"; //Joins
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND ");
				cmdText.Append("("+condition+")");
				ParseCondition(cmdText,"c");
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_67\s?=\s?(?<v>.*)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_11")+"="+m.Groups["v"].Value+") ");
				}
			}
			else
			{
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%'");
			}
			// Convert.ToInt32, rather than a cast, accepts whatever numeric type the provider
			// returns for COUNT(*).
			Command.CommandText="SELECT COUNT(*) FROM "+tables+MapTable("O1330_6")+" c"+joins+cmdText;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		/// <summary>
		/// Groups the matching O1330_6 rows by c.P1330_6_55 together with their a and p columns,
		/// counts each group, and keeps only the a rows whose P1330_5_43 equals true. Paging works
		/// the same way as in List.
		/// </summary>
		public DataTable ListCpc(int page,int pageSize,string condition,string sort)
		{
			DataTable dt=new DataTable();
			dt.Columns.Add("P1330_6_66",MapCSType("P1330_6_66"));
			dt.Columns.Add("P1330_6_67",MapCSType("P1330_6_67"));
			dt.Columns.Add("P1330_6_63",MapCSType("P1330_6_63"));
			dt.Columns.Add("P1330_6_62",MapCSType("P1330_6_62"));
			dt.Columns.Add("P1330_6_64",MapCSType("P1330_6_64"));
			dt.Columns.Add("P1330_6_65",MapCSType("P1330_6_65"));
			dt.Columns.Add("P1330_6_68",MapCSType("P1330_6_68"));
			Command.Parameters.Clear();
			// This true value fills the P1330_5_43 "?". That is the first placeholder in the WHERE
			// text, and it stays first in position because it is added right after Clear.
			Command.Parameters.Add("@P1330_5_43",MapType("P1330_5_43")).Value=true;
			string tables="((";
			string joins=" INNER JOIN "+MapTable("O1330_5")+" AS a ON a."+MapColumn("P1330_5_28")+"=c."+MapColumn("P1330_6_55")+") INNER JOIN "+MapTable("O1330_4")+" AS p ON p."+MapColumn("P1330_4_10")+"=a."+MapColumn("P1330_5_30")+")"; //Joins
			// Every non-aggregate SELECT column appears here, as GROUP BY needs, plus
			// c.P1330_6_55, which is grouped but not selected.
			string fields=" GROUP BY c."+MapColumn("P1330_6_55")+",a."+MapColumn("P1330_5_29")+",a."+MapColumn("P1330_5_31")+",a."+MapColumn("P1330_5_44")+",p."+MapColumn("P1330_4_13",Lang)+",p."+MapColumn("P1330_4_11")+",p."+MapColumn("P1330_4_27",Lang);
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND a."+MapColumn("P1330_5_43")+"=? AND ");
				cmdText.Append("("+condition+")");
				ParseCondition(cmdText,"c");
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+"='"+m.Groups["v"].Value+"') ");
				}
				// P1330_6_69 accepts only an unquoted GUID-shaped hex value, with or without
				// braces and hyphens.
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_69\s?=\s?((?<v>\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?))(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					string s=m.Groups["v"].Value;
					// Surrounding braces are stripped and the bare value is wrapped again, in
					// single quotes when the connection string names the SQLOLEDB provider and in
					// braces otherwise; for example, {0A1B...} on SQLOLEDB becomes '0A1B...'.
					if(s.StartsWith("{") || s.StartsWith("'")) s=s.Substring(1,s.Length-2);
					bool sqladp=Connection.ConnectionString.IndexOf("SQLOLEDB",StringComparison.InvariantCultureIgnoreCase)!=-1;
					if(sqladp) s="'"+s+"'";
					else s="{"+s+"}";
					cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_45")+"="+s+") ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_67\s?=\s?(?<v>.*)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_11")+"="+m.Groups["v"].Value+") ");
				}
			}
			else
			{
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND a."+MapColumn("P1330_5_43")+"=?");
			}
			// The sort argument is replaced, so groups are always ordered by a.P1330_5_29
			// descending.
			sort=" ORDER BY a."+MapColumn("P1330_5_29")+" DESC";
			StringBuilder cmdText1=new StringBuilder("SELECT");
			if(page>0 && pageSize>0) cmdText1.Append(" TOP "+(page*pageSize));
			cmdText1.Append(" p."+MapColumn("P1330_4_13",Lang));
			cmdText1.Append(",p."+MapColumn("P1330_4_11"));
			cmdText1.Append(",a."+MapColumn("P1330_5_31"));
			cmdText1.Append(",a."+MapColumn("P1330_5_29"));
			cmdText1.Append(",a."+MapColumn("P1330_5_44"));
			cmdText1.Append(",p."+MapColumn("P1330_4_27",Lang));
			// COUNT(*) is the size of each group and is read into P1330_6_68.
			cmdText1.Append(",COUNT(*)");
			cmdText1.Append(" FROM "+tables+MapTable("O1330_6")+" AS c");
			Command.CommandText=cmdText1+joins+cmdText+fields+sort;
			int j=0;
			int recordCounter=0;
			int firstRecord=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize!=-1)
				{
					if(j<firstRecord) { j++; continue; }
					if(recordCounter==pageSize) break;
				}
				DataRow dr=dt.NewRow();
				{
					int i=0;
					// The SELECT order is p, p, a, a, a, p, COUNT, so P1330_6_64 receives
					// a.P1330_5_44 and P1330_6_65 receives the localized p.P1330_4_27.
					dr["P1330_6_66"]=DataReader[i++];
					dr["P1330_6_67"]=DataReader[i++];
					dr["P1330_6_63"]=DataReader[i++];
					dr["P1330_6_62"]=DataReader[i++];
					dr["P1330_6_64"]=DataReader[i++];
					dr["P1330_6_65"]=DataReader[i++];
					dr["P1330_6_68"]=DataReader[i++];
				}
				dt.Rows.Add(dr);
				recordCounter++;
			}
			DataReader.Close();
			return dt;
		}
		/// <summary>
		/// Runs the ListCpc filter and grouping under COUNT(*), with the same positional true
		/// parameter, and returns a scalar.
		/// </summary>
		public int GetCpcRecordCount(string condition)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1330_5_43",MapType("P1330_5_43")).Value=true;
			string tables="((";
			string joins=" INNER JOIN "+MapTable("O1330_5")+" AS a ON a."+MapColumn("P1330_5_28")+"=c."+MapColumn("P1330_6_55")+") INNER JOIN "+MapTable("O1330_4")+" AS p ON p."+MapColumn("P1330_4_10")+"=a."+MapColumn("P1330_5_30")+")"; //Joins
			string fields=" GROUP BY c."+MapColumn("P1330_6_55")+",a."+MapColumn("P1330_5_29")+",a."+MapColumn("P1330_5_31")+",a."+MapColumn("P1330_5_44")+",p."+MapColumn("P1330_4_13",Lang)+",p."+MapColumn("P1330_4_11")+",p."+MapColumn("P1330_4_27",Lang);
			StringBuilder cmdText=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND a."+MapColumn("P1330_5_43")+"=? AND ");
				cmdText.Append("("+condition+")");
				ParseCondition(cmdText,"c");
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_31")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (a."+MapColumn("P1330_5_44")+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					if(m.Groups["a"].Success) cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+" LIKE '"+m.Groups["v"].Value+"') ");
					else cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_13",Lang)+"='"+m.Groups["v"].Value+"') ");
				}
				m=Regex.Match(cmdText.ToString(),@"(?<=(^|\s|\())P1330_6_67\s?=\s?(?<v>.*)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					cmdText.Remove(m.Index,m.Length);
					cmdText.Insert(m.Index," (p."+MapColumn("P1330_4_11")+"="+m.Groups["v"].Value+") ");
				}
			}
			else
			{
				cmdText.Append(" WHERE c."+MapColumn("P1330_6_61")+" LIKE '%|"+Lang+"|%' AND a."+MapColumn("P1330_5_43")+"=?");
			}
			// With GROUP BY the query returns one row per group, and ExecuteScalar reads the first
			// column of the first row.
			Command.CommandText="SELECT COUNT(*) FROM "+tables+MapTable("O1330_6")+" c"+joins+cmdText+fields;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
