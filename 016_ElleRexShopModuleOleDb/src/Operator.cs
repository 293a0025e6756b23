/*
 * Reads and writes rows of the O1758_8 table through the inherited Command and DataReader, passing
 * every column, table and parameter type name through MapColumn, MapTable and MapType before it
 * reaches the SQL. Rows can be keyed by the Guid in P1758_8_120 or by the int in P1758_8_121. Each
 * method clears Command.Parameters and adds values in the same order as the '?' placeholders it
 * writes. P1758_8_129 holds a pipe-delimited language list: Add and Modify put the current Lang
 * into it, and List and GetRecordCount only see rows whose list contains it.
 */
using System;
using System.Text;
using System.Data;

namespace ElleRex.ShopModule.OleDb
{
	public class Operator:CalbeRio.OleDbBase,ElleRex.ShopModule.Dal.IOperator,CalbeRio.IDalBase
	{
		/// <summary>
		/// Returns 0 when no row matches, because ExecuteScalar yields null for an empty result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// OLE DB binds '?' placeholders by position, so the parameter name only labels it;
			// this one parameter fills the one placeholder.
			Command.Parameters.Add("@P1758_8_120",MapType("P1758_8_120")).Value=guid;	
			Command.CommandText="SELECT "+MapColumn("P1758_8_121")+" FROM "+MapTable("O1758_8")+" WHERE "+MapColumn("P1758_8_120")+"=?";
			object obj=Command.ExecuteScalar();
			if(obj==null) return 0;
			return (int)obj;
		}
		/// <summary>
		/// Does the reverse of GetInnerIDFromGuid, looking up by the int key and returning
		/// Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_8_121",MapType("P1758_8_121")).Value=id;	
			Command.CommandText="SELECT "+MapColumn("P1758_8_120")+" FROM "+MapTable("O1758_8")+" WHERE "+MapColumn("P1758_8_121")+"=?";
			object obj=Command.ExecuteScalar();
			if(obj==null) return Guid.Empty;
			return (Guid)obj;
		}
		/// <summary>
		/// Loads one row as a dictionary keyed by the unmapped column names, or returns null when
		/// nothing matches.
		/// </summary>
		public System.Collections.Generic.Dictionary<string,object> Get(object id)
		{
			System.Collections.Generic.Dictionary<string,object> item=new System.Collections.Generic.Dictionary<string,object>();
			StringBuilder sql=new StringBuilder("SELECT TOP 1");
			sql.Append(" "+MapColumn("P1758_8_120"));
			sql.Append(","+MapColumn("P1758_8_121"));
			sql.Append(","+MapColumn("P1758_8_122"));
			sql.Append(","+MapColumn("P1758_8_123"));
			sql.Append(","+MapColumn("P1758_8_124"));
			sql.Append(","+MapColumn("P1758_8_125"));
			sql.Append(","+MapColumn("P1758_8_126"));
			sql.Append(","+MapColumn("P1758_8_127"));
			sql.Append(","+MapColumn("P1758_8_128"));
			sql.Append(" FROM "+MapTable("O1758_8"));
			// The key column comes from the runtime type of id: a Guid is matched against
			// P1758_8_120, and any other value against P1758_8_121.
			if(id is Guid)
			{
				sql.Append(" WHERE "+MapColumn("P1758_8_120")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_8_120",MapType("P1758_8_120")).Value=id;	
			}
			else
			{
				sql.Append(" WHERE "+MapColumn("P1758_8_121")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_8_121",MapType("P1758_8_121")).Value=id;	
			}
			Command.CommandText=sql.ToString();
			DataReader=Command.ExecuteReader();
			// The reader is closed on this early return too, because DataReader is shared state
			// and the command cannot run again while it is open.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			// Values are read by ordinal, so this order must match the order of the column Append
			// calls above.
			int n=0;
			item["P1758_8_120"]=DataReader[n++];
			item["P1758_8_121"]=DataReader[n++];
			item["P1758_8_122"]=DataReader[n++];
			item["P1758_8_123"]=DataReader[n++];
			item["P1758_8_124"]=DataReader[n++];
			item["P1758_8_125"]=DataReader[n++];
			item["P1758_8_126"]=DataReader[n++];
			item["P1758_8_127"]=DataReader[n++];
			item["P1758_8_128"]=DataReader[n];
			DataReader.Close();
			return item;
		}
		/// <summary>
		/// Changes the caller's dictionary by adding the language marker, so Dictionary.Add throws
		/// if the caller already set P1758_8_129; for Lang 'en' the stored value is '|en|'.
		/// </summary>
		public void Add(System.Collections.Generic.Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			item.Add("P1758_8_129","|"+Lang+"|");
			StringBuilder names=new StringBuilder();
			StringBuilder values=new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters receives both builders and the item, and the builders are then
			// spliced into the column list and the VALUES list.
			PrepareParameters(names,values,item);
			Command.CommandText="INSERT INTO "+MapTable("O1758_8")+"("+names+") VALUES("+values+")";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Extends the row's language list when the current Lang is missing, e.g. a stored '|zh|'
		/// becomes '|zh|en|' for Lang 'en'. A list that already holds '|en|' is not added to
		/// changes.
		/// </summary>
		public void Modify(int id,System.Collections.Generic.Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_8_121",MapType("P1758_8_121")).Value=id;	
			Command.CommandText="SELECT "+MapColumn("P1758_8_129")+" FROM "+MapTable("O1758_8")+" WHERE "+MapColumn("P1758_8_121")+"=?";
			string tmp=Command.ExecuteScalar().ToString();
			if(!tmp.Contains("|"+Lang+"|"))
				changes.Add("P1758_8_129",tmp+Lang+"|");

			StringBuilder sql=new StringBuilder("UPDATE "+MapTable("O1758_8")+" SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql,changes);
			// The key parameter is added after PrepareParameters, and the WHERE is appended last,
			// so positional binding pairs this value with the final '?'.
			Command.Parameters.Add("@P1758_8_121",MapType("P1758_8_121")).Value=id;
			sql.Append(" WHERE "+MapColumn("P1758_8_121")+"=?");
			Command.CommandText=sql.ToString();
			Command.ExecuteNonQuery();
		}
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_8_121",MapType("P1758_8_121")).Value=id;	
			Command.CommandText="DELETE FROM "+MapTable("O1758_8")+" WHERE "+MapColumn("P1758_8_121")+"=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Returns one page of rows; a pageSize of -1 returns all rows. The DataTable columns are
		/// typed through MapCSType.
		/// </summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			DataTable items=new DataTable();
			items.Columns.Add("P1758_8_120",MapCSType("P1758_8_120"));
			items.Columns.Add("P1758_8_121",MapCSType("P1758_8_121"));
			items.Columns.Add("P1758_8_122",MapCSType("P1758_8_122"));
			items.Columns.Add("P1758_8_123",MapCSType("P1758_8_123"));
			items.Columns.Add("P1758_8_124",MapCSType("P1758_8_124"));
			items.Columns.Add("P1758_8_125",MapCSType("P1758_8_125"));
			items.Columns.Add("P1758_8_126",MapCSType("P1758_8_126"));
			items.Columns.Add("P1758_8_127",MapCSType("P1758_8_127"));
			items.Columns.Add("P1758_8_130",MapCSType("P1758_8_130"));
			items.Columns.Add("P1758_8_131",MapCSType("P1758_8_131"));
			items.Columns.Add("P1758_8_128",MapCSType("P1758_8_128"));
			items.Columns.Add("P1758_8_132",MapCSType("P1758_8_132"));
			Command.Parameters.Clear();
			// The '((' in condselect pairs with the ')' after each join, giving the nested FROM
			// ((o JOIN r) JOIN w) form. r is matched on P1758_7_115 against o.P1758_8_127, and w
			// on P1758_1_2 against o.P1758_8_128.
			string tmselect=" INNER JOIN "+MapTable("O1758_7")+" AS r ON r."+MapColumn("P1758_7_115")+"=o."+MapColumn("P1758_8_127")
			              +") INNER JOIN "+MapTable("O1758_1")+" AS w ON w."+MapColumn("P1758_1_2")+"=o."+MapColumn("P1758_8_128")
			              +")";
			string condselect="((";
			//设置查询
			StringBuilder cond=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				// The caller's condition is wrapped in parentheses so an OR inside it cannot widen
				// the language filter; ParseCondition then works on the whole clause with alias o.
				cond.Append(" WHERE P1758_8_129 LIKE '%|"+Lang+"|%' AND ");
				cond.Append("("+condition+")");
				ParseCondition(cond,"o");
			}
			else
				cond.Append(" WHERE o."+MapColumn("P1758_8_129")+" LIKE '%|"+Lang+"|%'");
			//设置排序
			if(!string.IsNullOrEmpty(sort)) sort =" ORDER BY "+ParseSort(sort,"o");
			else sort=" ORDER BY o."+MapColumn("P1758_8_121")+" DESC";
			StringBuilder sql=new StringBuilder("SELECT");
			// TOP covers every row up to the end of the requested page, and the loop below skips
			// the earlier pages. For page 3 and pageSize 10, TOP 30 is written, 20 rows are
			// skipped and 10 are kept. With pageSize -1, no TOP is written and every row is kept.
			if(page>0&&pageSize>0) sql.Append(" TOP "+page*pageSize);
			sql.Append(" o."+MapColumn("P1758_8_120"));
			sql.Append(",o."+MapColumn("P1758_8_121"));
			sql.Append(",o."+MapColumn("P1758_8_122"));
			sql.Append(",o."+MapColumn("P1758_8_123"));
			sql.Append(",o."+MapColumn("P1758_8_124"));
			sql.Append(",o."+MapColumn("P1758_8_125"));
			sql.Append(",o."+MapColumn("P1758_8_126"));
			sql.Append(",o."+MapColumn("P1758_8_127"));
			sql.Append(",r."+MapColumn("P1758_7_118"));
			sql.Append(",r."+MapColumn("P1758_7_117"));
			sql.Append(",o."+MapColumn("P1758_8_128"));
			sql.Append(",w."+MapColumn("P1758_1_4"));
			sql.Append(" FROM "+condselect+MapTable("O1758_8")+" AS o");
			sql.Append(tmselect+cond+sort);
			Command.CommandText=sql.ToString();
			// i counts skipped rows, j counts kept rows, and psize is how many rows to skip.
			int i=0,j=0;
			int psize=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize!=-1)
				{
					if(i<psize)
					{
						i++;
						continue;
					}
					else
					{
						if(j==pageSize)
							break;
					}
				}
				DataRow row=items.NewRow();
				// Ordinals follow the SELECT order, so the two r columns land in P1758_8_130 and
				// P1758_8_131, then P1758_8_128 follows, and the w column goes to P1758_8_132.
				int n=0;
				row["P1758_8_120"]=DataReader[n++];
				row["P1758_8_121"]=DataReader[n++];
				row["P1758_8_122"]=DataReader[n++];
				row["P1758_8_123"]=DataReader[n++];
				row["P1758_8_124"]=DataReader[n++];
				row["P1758_8_125"]=DataReader[n++];
				row["P1758_8_126"]=DataReader[n++];
				row["P1758_8_127"]=DataReader[n++];
				row["P1758_8_130"]=DataReader[n++];
				row["P1758_8_131"]=DataReader[n++];
				row["P1758_8_128"]=DataReader[n++];
				row["P1758_8_132"]=DataReader[n++];
				items.Rows.Add(row);
				j++;
			}
			DataReader.Close();
			return items;
		}
		/// <summary>
		/// Applies the same language filter as List but without the joins, so the condition is
		/// parsed with an empty alias. Convert.ToInt32 accepts whatever numeric type the provider
		/// returns for COUNT(*).
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			//设置查询
			StringBuilder cond=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				cond.Append(" WHERE P1758_8_129 LIKE '%|"+Lang+"|%' AND ");
				cond.Append("("+condition+")");
				ParseCondition(cond,"");
			}
			else
				cond.Append(" WHERE "+MapColumn("P1758_8_129")+" LIKE '%|"+Lang+"|%'");
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1758_8")+cond;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
