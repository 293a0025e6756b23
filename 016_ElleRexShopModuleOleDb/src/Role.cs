/*
 * Reads and writes rows of the four-column O1758_7 table through the inherited Command and
 * DataReader, mapping every name through MapColumn, MapTable and MapType. Rows are keyed by the
 * Guid in P1758_7_115 or the int in P1758_7_116. P1758_7_119 carries a pipe-delimited language
 * list that Add seeds, Modify extends, and List and GetRecordCount filter on. Operator.List joins
 * this table on P1758_7_115 to show P1758_7_118 and P1758_7_117 beside each operator row.
 */
using System;
using System.Text;
using System.Data;

namespace ElleRex.ShopModule.OleDb
{
	public class Role:CalbeRio.OleDbBase,ElleRex.ShopModule.Dal.IRole,CalbeRio.IDalBase
	{
		/// <summary>
		/// Returns 0 when no row has this Guid, since ExecuteScalar gives null for an empty result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_7_115",MapType("P1758_7_115")).Value=guid;	
			Command.CommandText="SELECT "+MapColumn("P1758_7_116")+" FROM "+MapTable("O1758_7")+" WHERE "+MapColumn("P1758_7_115")+"=?";
			object obj=Command.ExecuteScalar();
			if(obj==null) return 0;
			return (int)obj;
		}
		/// <summary>
		/// Returns Guid.Empty when no row has this int key.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_7_116",MapType("P1758_7_116")).Value=id;	
			Command.CommandText="SELECT "+MapColumn("P1758_7_115")+" FROM "+MapTable("O1758_7")+" WHERE "+MapColumn("P1758_7_116")+"=?";
			object obj=Command.ExecuteScalar();
			if(obj==null) return Guid.Empty;
			return (Guid)obj;
		}
		public System.Collections.Generic.Dictionary<string,object> Get(object id)
		{
			System.Collections.Generic.Dictionary<string,object> item=new System.Collections.Generic.Dictionary<string,object>();
			StringBuilder sql=new StringBuilder("SELECT TOP 1");
			sql.Append(" "+MapColumn("P1758_7_115"));
			sql.Append(","+MapColumn("P1758_7_116"));
			sql.Append(","+MapColumn("P1758_7_117"));
			sql.Append(","+MapColumn("P1758_7_118"));
			sql.Append(" FROM "+MapTable("O1758_7"));
			// A Guid id is matched against P1758_7_115, and any other value against P1758_7_116.
			if(id is Guid)
			{
				sql.Append(" WHERE "+MapColumn("P1758_7_115")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_7_115",MapType("P1758_7_115")).Value=id;	
			}
			else
			{
				sql.Append(" WHERE "+MapColumn("P1758_7_116")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_7_116",MapType("P1758_7_116")).Value=id;	
			}
			Command.CommandText=sql.ToString();
			DataReader=Command.ExecuteReader();
			// Returns null for a missing row, closing the shared reader first so the command can
			// run again.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			// Ordinals follow the SELECT order above, so both lists must change together.
			int n=0;
			item["P1758_7_115"]=DataReader[n++];
			item["P1758_7_116"]=DataReader[n++];
			item["P1758_7_117"]=DataReader[n++];
			item["P1758_7_118"]=DataReader[n++];
			DataReader.Close();
			return item;
		}
		public void Add(System.Collections.Generic.Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			// Adds the marker to the caller's dictionary, so a preset P1758_7_119 key makes
			// Dictionary.Add throw.
			item.Add("P1758_7_119","|"+Lang+"|");
			StringBuilder names=new StringBuilder();
			StringBuilder values=new StringBuilder();
			Command.Parameters.Clear();
			PrepareParameters(names,values,item);
			Command.CommandText="INSERT INTO "+MapTable("O1758_7")+"("+names+") VALUES("+values+")";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// If the stored list lacks the current Lang, it is extended: '|zh|' becomes '|zh|en|' for
		/// Lang 'en'.
		/// </summary>
		public void Modify(int id,System.Collections.Generic.Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_7_116",MapType("P1758_7_116")).Value=id;	
			Command.CommandText="SELECT "+MapColumn("P1758_7_119")+" FROM "+MapTable("O1758_7")+" WHERE "+MapColumn("P1758_7_116")+"=?";
			string tmp=Command.ExecuteScalar().ToString();
			if(!tmp.Contains("|"+Lang+"|"))
				changes.Add("P1758_7_119",tmp+Lang+"|");

			StringBuilder sql=new StringBuilder("UPDATE "+MapTable("O1758_7")+" SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql,changes);
			// Added last so that, under positional binding, the id fills the WHERE '?' that
			// follows the SET placeholders.
			Command.Parameters.Add("@P1758_7_116",MapType("P1758_7_116")).Value=id;
			sql.Append(" WHERE "+MapColumn("P1758_7_116")+"=?");
			Command.CommandText=sql.ToString();
			Command.ExecuteNonQuery();
		}
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_7_116",MapType("P1758_7_116")).Value=id;	
			Command.CommandText="DELETE FROM "+MapTable("O1758_7")+" WHERE "+MapColumn("P1758_7_116")+"=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Returns one page from O1758_7 alone, with no joins, so the columns are unqualified and
		/// ParseCondition and ParseSort get an empty alias.
		/// </summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			DataTable items=new DataTable();
			items.Columns.Add("P1758_7_115",MapCSType("P1758_7_115"));
			items.Columns.Add("P1758_7_116",MapCSType("P1758_7_116"));
			items.Columns.Add("P1758_7_117",MapCSType("P1758_7_117"));
			items.Columns.Add("P1758_7_118",MapCSType("P1758_7_118"));
			Command.Parameters.Clear();
			//设置查询
			StringBuilder cond=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				// Parentheses keep the caller's condition inside the language filter.
				cond.Append(" WHERE P1758_7_119 LIKE '%|"+Lang+"|%' AND ");
				cond.Append("("+condition+")");
				ParseCondition(cond,"");
			}
			else
				cond.Append(" WHERE "+MapColumn("P1758_7_119")+" LIKE '%|"+Lang+"|%'");
			//设置排序
			if(!string.IsNullOrEmpty(sort)) sort =" ORDER BY "+ParseSort(sort,"");
			else sort = " ORDER BY "+MapColumn("P1758_7_116")+" DESC";
			StringBuilder sql=new StringBuilder("SELECT");
			// Fetches page*pageSize rows and skips the first (page-1)*pageSize in the loop; for
			// page 2 and pageSize 5, TOP 10 is written, 5 rows are skipped and 5 are kept. A
			// pageSize of -1 writes no TOP and keeps every row.
			if(page>0&&pageSize>0) sql.Append(" TOP "+page*pageSize);
			sql.Append(" "+MapColumn("P1758_7_115"));
			sql.Append(","+MapColumn("P1758_7_116"));
			sql.Append(","+MapColumn("P1758_7_117"));
			sql.Append(","+MapColumn("P1758_7_118"));
			sql.Append(" FROM "+MapTable("O1758_7"));
			sql.Append(cond+sort);
			Command.CommandText=sql.ToString();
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
				int n=0;
				row["P1758_7_115"]=DataReader[n++];
				row["P1758_7_116"]=DataReader[n++];
				row["P1758_7_117"]=DataReader[n++];
				row["P1758_7_118"]=DataReader[n++];
				items.Rows.Add(row);
				j++;
			}
			DataReader.Close();
			return items;
		}
		/// <summary>
		/// Counts rows under the same language filter as List, converting the scalar with
		/// Convert.ToInt32.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			//设置查询
			StringBuilder cond=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				cond.Append(" WHERE P1758_7_119 LIKE '%|"+Lang+"|%' AND ");
				cond.Append("("+condition+")");
				ParseCondition(cond,"");
			}
			else
				cond.Append(" WHERE "+MapColumn("P1758_7_119")+" LIKE '%|"+Lang+"|%'");
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1758_7")+cond;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
