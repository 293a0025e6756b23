/*
 * Data access for a second mapped table, shaped like the other OleDb classes: shared Command and
 * DataReader from OleDbBase, positional "?" parameters, and logical column keys mapped to real
 * names. Besides the language tag kept in P1330_9_97, reads and writes add per-user limits when
 * CheckRight is set and Manager.User is present. The user's "Namespace" and "HasSelfLimitation"
 * entries decide whether rows are limited to those whose P1330_9_93 or P1330_9_91 equals the
 * user's ID. Modify also adds the current language to a row's tag when it is missing.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;

namespace CalbeRio.AdModule.OleDb
{
    public class SubInstance : OleDbBase, CalbeRio.AdModule.Dal.ISubInstance
	{
        /// <summary>
        /// Maps the Guid column P1330_9_88 to the integer key P1330_9_89, returning 0 when no row
        /// matches; GetGuidFromInnerID is the reverse and returns Guid.Empty.
        /// </summary>
        public Int32 GetInnerIDFromGuid(System.Guid guid)
        {
            this.Command.Parameters.Clear();

			this.Command.Parameters.Add("@P1330_9_88", MapType("P1330_9_88")).Value = guid;
            this.Command.CommandText = "SELECT " + MapColumn("P1330_9_89") + " FROM " + MapTable("O1330_9") + " WHERE " + MapColumn("P1330_9_88") + "=?";
            
            object value = this.Command.ExecuteScalar();

            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }

        }

        public System.Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();

            this.Command.Parameters.Add("@P1330_9_89", MapType("P1330_9_89")).Value = id;
            this.Command.CommandText = "SELECT " + MapColumn("P1330_9_88") + " FROM " + MapTable("O1330_9") + " WHERE " + MapColumn("P1330_9_89") + "=?";
            
            object value = this.Command.ExecuteScalar();

            if (value == null)
            {
                return System.Guid.Empty;
            }
            else
            {
                return (System.Guid)value;
            }

        }

		/// <summary>
		/// Fetches one row by Guid or integer key, returning null when the row is missing or is
		/// hidden by the user limit below.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder strSql = new StringBuilder("SELECT TOP 1");


			strSql.Append(" "+MapColumn("P1330_9_88"));
			strSql.Append(("," +MapColumn("P1330_9_89")));
			// The current language is passed to MapColumn for this column, but the value is still
			// stored under the plain key "P1330_9_90".
			strSql.Append(("," +MapColumn("P1330_9_90", this.Lang)));
			strSql.Append(("," +MapColumn("P1330_9_91")));
			strSql.Append(("," +MapColumn("P1330_9_92")));
			strSql.Append(("," +MapColumn("P1330_9_93")));
			strSql.Append(("," +MapColumn("P1330_9_94")));
			strSql.Append(("," +MapColumn("P1330_9_95")));
			strSql.Append(("," +MapColumn("P1330_9_96")));

			strSql.Append(" FROM " + MapTable("O1330_9") );
			if (id is System.Guid)
			{
				strSql.Append(" WHERE "+MapColumn("P1330_9_88")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1330_9_88", MapType("P1330_9_88")).Value = id;
			}
			else
			{
				strSql.Append(" WHERE "+MapColumn("P1330_9_89")+"=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1330_9_89", MapType("P1330_9_89")).Value = id;
			}
			
			// Unlike Modify and Delete, this check ignores the user's Namespace. A self-limited
			// user sees the row only when P1330_9_93 holds their ID. The added parameter comes
			// after the key parameter, matching the order of the "?" markers.
			Dictionary<string, string> currentUser = this.Manager.User;
			if (this.CheckRight && currentUser!=null)
			{
				if (Convert.ToBoolean(currentUser["HasSelfLimitation"]))//自限制信息读取, 修改和删除
				{
					strSql.Append(" AND "+MapColumn("P1330_9_93")+"=?");
					this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
				}

			}
			this.Command.CommandText = strSql.ToString();
			this.DataReader = this.Command.ExecuteReader();
			if (!this.DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}

                this.DataReader.Read();
				int i = 0;

				item["P1330_9_88"] =  this.DataReader[i]; i++;
				item["P1330_9_89"] =  this.DataReader[i]; i++;
				item["P1330_9_90"] =  this.DataReader[i]; i++;
				item["P1330_9_91"] =  this.DataReader[i]; i++;
				item["P1330_9_92"] =  this.DataReader[i]; i++;
				// A NULL in P1330_9_93 is returned as Guid.Empty, so callers can treat the value
				// as a Guid.
				item["P1330_9_93"] =  this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]; i++;
				item["P1330_9_94"] =  this.DataReader[i]; i++;
				item["P1330_9_95"] =  this.DataReader[i]; i++;
				item["P1330_9_96"] =  this.DataReader[i]; i++;

			this.DataReader.Close();
			return item;
		}
		
		/// <summary>
		/// Inserts a row tagged with the current language. Adding P1330_9_97 throws if item already
		/// holds that key, and the tag stays in the caller's dictionary.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			StringBuilder columns = new StringBuilder();
			StringBuilder columnValues = new StringBuilder();

			item.Add("P1330_9_97", "|"+this.Lang+"|");
			
			this.Command.Parameters.Clear();
			this.PrepareParameters(columns, columnValues, item);
			
			this.Command.CommandText = "INSERT INTO " + MapTable("O1330_9") + "("+columns.ToString()+") VALUES("+columnValues.ToString()+")";


			this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Updates the row with integer key id from changes, first making sure the row's language
		/// tag includes the current language, then applying the user limit before running the
		/// UPDATE.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1330_9_89", MapType("P1330_9_89")).Value = id;
			this.Command.CommandText = "SELECT "+MapColumn("P1330_9_97")+" FROM "+MapTable("O1330_9")+" WHERE "+MapColumn("P1330_9_89")+"=?";
			// The row must exist and have a tag: with no row, ExecuteScalar returns null and
			// ToString throws. The tag already ends in "|", so "|zh|" with Lang "en" becomes
			// "|zh|en|"; a tag that already contains "|en|" is left alone.
			string langCode = this.Command.ExecuteScalar().ToString();
			if (!langCode.Contains("|"+this.Lang+"|"))
			{
				changes.Add("P1330_9_97", langCode + this.Lang + "|");
			}

			StringBuilder strSql = new StringBuilder("UPDATE " + MapTable("O1330_9") + " SET " );
			// Parameters are cleared again so the lookup's id parameter does not take the position
			// of the first SET marker.
			this.Command.Parameters.Clear();
			this.PrepareParameters(strSql, changes);
			
			// The id parameter is added after PrepareParameters has added the SET values, because
			// its "?" comes after them in the SQL.
			this.Command.Parameters.Add("@P1330_9_89", MapType("P1330_9_89")).Value = id;
			strSql.Append(" WHERE "+MapColumn("P1330_9_89")+"=?");
			
			// For users in "CalbeRio.SystemModule", only self-limited users are restricted to rows
			// where P1330_9_93 is their ID. Users in any other namespace are restricted to rows
			// where P1330_9_91 is their ID. If the limit excludes the row, the UPDATE changes
			// nothing and raises no error.
			Dictionary<string, string> currentUser = this.CheckRight ? this.Manager.User : null;
			if (this.CheckRight && currentUser!=null)
			{
				if (currentUser["Namespace"]=="CalbeRio.SystemModule")
				{
					if (Convert.ToBoolean(currentUser["HasSelfLimitation"])) //自限制用户推荐的的内容修改和删除
					{
						strSql.Append(" AND "+MapColumn("P1330_9_93")+"=?");
						this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
					}
				}
				else
				{
					strSql.Append(" AND "+MapColumn("P1330_9_91")+"=?");
					this.Command.Parameters.Add("@P1330_9_91", MapType("P1330_9_91")).Value = new Guid(currentUser["ID"]);
				}
			}
			this.Command.CommandText = strSql.ToString();

			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes by integer key under the same user limits as Modify, so a row outside the user's
		/// scope is silently left in place.
		/// </summary>
		public void Delete(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1330_9_89", MapType("P1330_9_89")).Value = id;

			StringBuilder strSql = new StringBuilder("DELETE FROM " + MapTable("O1330_9") + " WHERE " + MapColumn("P1330_9_89") + "=?");

			Dictionary<string, string> currentUser = this.CheckRight ? this.Manager.User : null;
			if (this.CheckRight && currentUser!=null)
			{
				if (currentUser["Namespace"]=="CalbeRio.SystemModule")
				{
					if (Convert.ToBoolean(currentUser["HasSelfLimitation"])) //自限制用户推荐的的内容修改和删除
					{
						strSql.Append(" AND "+MapColumn("P1330_9_93")+"=?");
						this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
					}
				}
				else
				{
					strSql.Append(" AND "+MapColumn("P1330_9_91")+"=?");
					this.Command.Parameters.Add("@P1330_9_91", MapType("P1330_9_91")).Value = new Guid(currentUser["ID"]);
				}
			}
			this.Command.CommandText = strSql.ToString();

			this.Command.ExecuteNonQuery();

		}

		/// <summary>
		/// Returns one page of rows for the current language, using the same TOP-and-skip paging as
		/// the other List methods. Example: page 2, pageSize 5 asks for TOP 10, skips 5 and keeps
		/// 5; pageSize -1 returns all rows.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable result = new DataTable();
			result.Columns.Add("P1330_9_88", MapCSType("P1330_9_88"));
			result.Columns.Add("P1330_9_89", MapCSType("P1330_9_89"));
			result.Columns.Add("P1330_9_90", MapCSType("P1330_9_90"));
			result.Columns.Add("P1330_9_91", MapCSType("P1330_9_91"));
			result.Columns.Add("P1330_9_92", MapCSType("P1330_9_92"));
			result.Columns.Add("P1330_9_93", MapCSType("P1330_9_93"));
			result.Columns.Add("P1330_9_94", MapCSType("P1330_9_94"));
			result.Columns.Add("P1330_9_95", MapCSType("P1330_9_95"));
			result.Columns.Add("P1330_9_96", MapCSType("P1330_9_96"));

			this.Command.Parameters.Clear();

			StringBuilder strWhere = new StringBuilder();

			

			
			if (!string.IsNullOrEmpty(condition))
			{
				strWhere.Append(" WHERE P1330_9_97 LIKE ? AND "); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_9_97", MapType("P1330_9_97")).Value = "%|"+this.Lang+"|%";
				strWhere.Append("("+condition+")");
				this.ParseCondition(strWhere, "");
			}
			else
			{
				strWhere.Append(" WHERE "+MapColumn("P1330_9_97")+" LIKE ?"); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_9_97", MapType("P1330_9_97")).Value = "%|"+this.Lang+"|%";
			}

			// Both language branches above have already written a WHERE clause, so the user filter
			// is joined with AND. Unlike Modify and Delete, users outside "CalbeRio.SystemModule"
			// are filtered on P1330_9_93 here, not P1330_9_91.
			Dictionary<string, string> currentUser = this.CheckRight ? this.Manager.User : null;
			if (this.CheckRight && currentUser!=null)
			{
				if (currentUser["Namespace"]=="CalbeRio.SystemModule")
				{
					if (Convert.ToBoolean(currentUser["HasSelfLimitation"])) //自限制用户推荐的的内容修改和删除
					{
						if (strWhere.Length>0)
						{
							strWhere.Append(" AND ");
						}
						strWhere.Append(MapColumn("P1330_9_93")+"=?");
						this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
					}
				}
				else //非后台用户都是自限制的
				{
					if (strWhere.Length>0)
					{
						strWhere.Append(" AND ");
					}
					strWhere.Append(MapColumn("P1330_9_93")+"=?");
					this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
				}

			}
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				sort = " ORDER BY " + MapColumn("P1330_9_89")+" DESC";
			}

			StringBuilder strSql = new StringBuilder("SELECT");

			if (page>0 && pageSize>0)
			{
				strSql.Append(" TOP "+(page*pageSize));
			}


			strSql.Append(" "+MapColumn("P1330_9_88"));
			strSql.Append(("," +MapColumn("P1330_9_89")));
			// The SELECT order must match the positional reads in the loop below.
			strSql.Append(("," +MapColumn("P1330_9_90", this.Lang)));
			strSql.Append(("," +MapColumn("P1330_9_91")));
			strSql.Append(("," +MapColumn("P1330_9_92")));
			strSql.Append(("," +MapColumn("P1330_9_93")));
			strSql.Append(("," +MapColumn("P1330_9_94")));
			strSql.Append(("," +MapColumn("P1330_9_95")));
			strSql.Append(("," +MapColumn("P1330_9_96")));

			strSql.Append(" FROM " + MapTable("O1330_9") );
			strSql.Append( strWhere + sort );
			this.Command.CommandText = strSql.ToString();
				
			int i=0;
			int j=0;
			// With page 0 and a positive pageSize, no TOP is added and the offset is negative, so
			// nothing is skipped and only the first pageSize rows are kept.
			int startOffset = (page - 1) * pageSize;;
		
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (i<startOffset) {i++;continue;}
					if (j == pageSize) {break;}
				}
				DataRow row = result.NewRow();
				int q=0;

				row["P1330_9_88"] =  this.DataReader[q]; q++;
				row["P1330_9_89"] =  this.DataReader[q]; q++;
				row["P1330_9_90"] =  this.DataReader[q]; q++;
				row["P1330_9_91"] =  this.DataReader[q]; q++;
				row["P1330_9_92"] =  this.DataReader[q]; q++;
				// As in Get, a NULL in P1330_9_93 becomes Guid.Empty in the table.
				row["P1330_9_93"] =  this.DataReader[q] == DBNull.Value ? Guid.Empty : this.DataReader[q]; q++;
				row["P1330_9_94"] =  this.DataReader[q]; q++;
				row["P1330_9_95"] =  this.DataReader[q]; q++;
				row["P1330_9_96"] =  this.DataReader[q]; q++;

				result.Rows.Add(row);
				
					j++;
			}
			this.DataReader.Close();
			
			return result;
		}
		
		/// <summary>
		/// Counts rows under the same language and user filters as List, so page counts derived
		/// from it match what List can return for the same user.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			this.Command.Parameters.Clear();

			StringBuilder strWhere = new StringBuilder();


			if (!string.IsNullOrEmpty(condition))
			{
				strWhere.Append(" WHERE P1330_9_97 LIKE ? AND "); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_9_97", MapType("P1330_9_97")).Value = "%|"+this.Lang+"|%";
				strWhere.Append("("+condition+")");
				this.ParseCondition(strWhere, "");
			}
			else
			{
				strWhere.Append(" WHERE "+MapColumn("P1330_9_97")+" LIKE ?"); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_9_97", MapType("P1330_9_97")).Value = "%|"+this.Lang+"|%";
			}
			
			Dictionary<string, string> currentUser = this.CheckRight ? this.Manager.User : null;
			if (this.CheckRight && currentUser!=null)
			{
				if (currentUser["Namespace"]=="CalbeRio.SystemModule")
				{
					if (Convert.ToBoolean(currentUser["HasSelfLimitation"])) //自限制用户推荐的的内容修改和删除
					{
						if (strWhere.Length>0)
						{
							strWhere.Append(" AND ");
						}
						strWhere.Append(MapColumn("P1330_9_93")+"=?");
						this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
					}
				}
				else //非后台用户都是自限制的
				{
					if (strWhere.Length>0)
					{
						strWhere.Append(" AND ");
					}
					strWhere.Append(MapColumn("P1330_9_93")+"=?");
					this.Command.Parameters.Add("@P1330_9_93", MapType("P1330_9_93")).Value = new Guid(currentUser["ID"]);
				}

			}

			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1330_9") + strWhere;

			return Convert.ToInt32( this.Command.ExecuteScalar() );
		}


	}
}
