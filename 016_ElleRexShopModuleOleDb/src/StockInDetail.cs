/*
 * Applies the same data access pattern as StockIn to the table mapped from O1758_3, as a nested
 * class with its own OleDbBase state: P1758_3_35 is the integer key, P1758_3_34 the Guid key and
 * P1758_3_44 the pipe-delimited language list. Each method clears and refills the shared Command's
 * parameters in the order of its "?" placeholders, runs one statement, and closes DataReader
 * wherever one is opened. Add and Modify keep the current Lang in the language list, and List and
 * GetRecordCount filter on it. Get, the two ID lookups and Delete ignore language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalbeRio;
using System.Data;
using System.Data.OleDb;
using ElleRex.ShopModule;
using ElleRex.ShopModule.Dal.StockIn;

namespace ElleRex.ShopModule.OleDb
{
	public partial class StockIn
	{
		/// <summary>
		/// StockInDetail data access class with OleDb.
		/// </summary>
		public class Detail : OleDbBase, IDetail
		{
			/// <summary>
	        /// Get a entity ID from its Guid ID. Just only used in WebSite. 
	        /// In back end, full Guid ID should be used. This method is only for the url with Guid string 
	        /// that need a short innner ID of current exist language.
	        /// </summary>
	        public int GetInnerIDFromGuid(Guid guid)
	        {
	            // OleDb binds by position, so this one parameter fills the one "?" in the WHERE
	            // clause.
	            Command.Parameters.Clear();
	            Command.Parameters.Add("@P1758_3_34", MapType("P1758_3_34")).Value = guid;

	            Command.CommandText = @"SELECT " + MapColumn("P1758_3_35") + @" FROM " + MapTable("O1758_3") + @" WHERE " + MapColumn("P1758_3_34") + @"=?";
	            object objRtn = Command.ExecuteScalar();
	            // A null from ExecuteScalar, meaning no matching row, becomes 0; a found value is
	            // cast directly to int.
	            if (objRtn == null) return 0; else return (int)objRtn;
	        }

	        /// <summary>
	        /// Get a entity Guid ID from its inner ID.
	        /// </summary>
	        public Guid GetGuidFromInnerID(object id)
	        {
	            Command.Parameters.Clear();
	            Command.Parameters.Add("@P1758_3_35", MapType("P1758_3_35")).Value = id;

	            Command.CommandText = @"SELECT " + MapColumn("P1758_3_34") + @" FROM " + MapTable("O1758_3") + @" WHERE " + MapColumn("P1758_3_35") + @"=?";
	            object objRtn = Command.ExecuteScalar();
	            // No match returns Guid.Empty, never null.
	            if (objRtn == null) return Guid.Empty; else return (Guid)objRtn;
	        }

			/// <summary>
			/// Get a piece of data.
			/// </summary>
			/// <param name="id">PKColumn Value</param>
			/// <returns>NameValue Dictionary</returns>
			public Dictionary<string, object> Get(object id)
			{
				// The column order appended here must match the ordinal reads below, which advance
				// i one column at a time.
				Dictionary<string, object> entity = new Dictionary<string, object>();
				StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
				sb.Append(@" " + MapColumn("P1758_3_34"));
				sb.Append(@"," + MapColumn("P1758_3_35"));
				sb.Append(@"," + MapColumn("P1758_3_36"));
				sb.Append(@"," + MapColumn("P1758_3_37"));
				sb.Append(@"," + MapColumn("P1758_3_38"));
				sb.Append(@"," + MapColumn("P1758_3_39"));
				sb.Append(@"," + MapColumn("P1758_3_40"));
				sb.Append(@"," + MapColumn("P1758_3_41"));
				sb.Append(@"," + MapColumn("P1758_3_42"));
				sb.Append(@"," + MapColumn("P1758_3_43"));
				sb.Append(@" FROM " + MapTable("O1758_3"));

				// A Guid argument matches P1758_3_34, and anything else matches P1758_3_35; for
				// example, passing 7 filters on P1758_3_35 = 7.
				if (id is Guid)
				{
					sb.Append(@" WHERE " + MapColumn("P1758_3_34") + @"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1758_3_34", MapType("P1758_3_34")).Value = id;
				}
				else
				{
					sb.Append(@" WHERE " + MapColumn("P1758_3_35") + @"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1758_3_35", MapType("P1758_3_35")).Value = id;
				}

				Command.CommandText = sb.ToString();

				DataReader = Command.ExecuteReader();
				// No row closes the reader and returns null, not an empty dictionary.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}

				DataReader.Read();
				int i = 0;
				// Unlike StockIn.Get, no column has DBNull replaced, so null columns come back as
				// DBNull.Value.
				entity["P1758_3_34"] = DataReader[i++];
				entity["P1758_3_35"] = DataReader[i++];
				entity["P1758_3_36"] = DataReader[i++];
				entity["P1758_3_37"] = DataReader[i++];
				entity["P1758_3_38"] = DataReader[i++];
				entity["P1758_3_39"] = DataReader[i++];
				entity["P1758_3_40"] = DataReader[i++];
				entity["P1758_3_41"] = DataReader[i++];
				entity["P1758_3_42"] = DataReader[i++];
				entity["P1758_3_43"] = DataReader[i++];
				// The shared DataReader is closed so the next call on this instance can open its
				// own.
				DataReader.Close();
				return entity;
			}

			/// <summary>
			/// Add new data.
			/// </summary>
			/// <param name="item">NameValue Dictionary</param>
			public void Add(Dictionary<string, object> item)
			{
				// P1758_3_44 is written into the caller's item, so item keeps it after the call.
				// If item already holds that key, Dictionary.Add throws and nothing is inserted.
				Command.Parameters.Clear();

				//To add the current language.
				item.Add("P1758_3_44", "|" + Lang + "|");

				StringBuilder sbKeys = new StringBuilder();
				StringBuilder sbValues = new StringBuilder();
				// sbKeys and sbValues are filled by PrepareParameters from item and then become
				// the INSERT's column list and VALUES list.
				PrepareParameters(sbKeys, sbValues, item);
				Command.CommandText = @"INSERT INTO " + MapTable("O1758_3") + @"(" + sbKeys + @") VALUES(" + sbValues + @")";

				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Modify the data.
			/// </summary>
			/// <param name="id">PKColumn Value</param>
			/// <param name="changes">NameValue Dictionary</param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				Command.Parameters.Clear();
				// Fetches the current language list, so a row with this id must exist; otherwise
				// ExecuteScalar returns null and ToString throws.
				Command.Parameters.Add("@P1758_3_35", MapType("P1758_3_35")).Value = id;
				Command.CommandText = @"SELECT " + MapColumn("P1758_3_44") + @" FROM " + MapTable("O1758_3") + @" WHERE " + MapColumn("P1758_3_35") + @"=?";
				string strLangs = Command.ExecuteScalar().ToString();
				// The stored list already ends with a pipe, so only Lang and one more pipe are
				// appended; for example, "|A|" with Lang B becomes "|A|B|". The entry is added to
				// the caller's changes dictionary.
				if (!strLangs.Contains("|" + Lang + "|"))
				{
					//To add the current language.
					changes.Add("P1758_3_44", (string)(strLangs + Lang + "|"));
				}

				StringBuilder sb = new StringBuilder(@"UPDATE " + MapTable("O1758_3") + @" SET ");
				// Clearing here drops the SELECT's parameter so the UPDATE's parameters start from
				// the first placeholder.
				Command.Parameters.Clear();
				PrepareParameters(sb, changes);

				// The id is bound last because its "?" follows all the SET placeholders, and OleDb
				// pairs parameters with placeholders by order.
				Command.Parameters.Add("@P1758_3_35", MapType("P1758_3_35")).Value = id;
				sb.Append(@" WHERE " + MapColumn("P1758_3_35") + @"=?");
				Command.CommandText = sb.ToString();
				
				Command.ExecuteNonQuery();
			}

			/// <summary>
	        /// Delete data from all language site.
	        /// </summary>
	        /// <param name="id">PKColumn Value</param>
	        public void Delete(int id)
	        {
	            // Matches on P1758_3_35 alone, so the row is removed whatever languages its list
	            // holds.
	            Command.Parameters.Clear();
	            Command.Parameters.Add("@P1758_3_35", MapType("P1758_3_35")).Value = id;

	            StringBuilder sb = new StringBuilder(@"DELETE FROM " + MapTable("O1758_3") + @" WHERE " + MapColumn("P1758_3_35") + @"=?");
	            Command.CommandText = sb.ToString();
	            
	            Command.ExecuteNonQuery();
	        }

			/// <summary>
			/// Gets the list data, without multi languages table.
			/// </summary>
			/// <param name="page">page</param>
			/// <param name="pageSize">pagesize</param>
			/// <param name="condition">CustomerCondition</param>
			/// <param name="sort">CustomerSort</param>
			/// <returns>List Data.</returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				// Columns are typed by MapCSType and named with the unmapped keys, matching the
				// dictionary keys from Get.
				DataTable dt = new DataTable();
				dt.Columns.Add("P1758_3_34", MapCSType("P1758_3_34"));
				dt.Columns.Add("P1758_3_35", MapCSType("P1758_3_35"));
				dt.Columns.Add("P1758_3_36", MapCSType("P1758_3_36"));
				dt.Columns.Add("P1758_3_37", MapCSType("P1758_3_37"));
				dt.Columns.Add("P1758_3_38", MapCSType("P1758_3_38"));
				dt.Columns.Add("P1758_3_39", MapCSType("P1758_3_39"));
				dt.Columns.Add("P1758_3_40", MapCSType("P1758_3_40"));
				dt.Columns.Add("P1758_3_41", MapCSType("P1758_3_41"));
				dt.Columns.Add("P1758_3_42", MapCSType("P1758_3_42"));
				dt.Columns.Add("P1758_3_43", MapCSType("P1758_3_43"));

				Command.Parameters.Clear();

				//To parse data condition
				StringBuilder sbCon = new StringBuilder();

				//Parse custom condition, with language condition.
				if (!string.IsNullOrEmpty(condition))
				{
					// A custom condition is ANDed in parentheses after the language filter, and
					// the whole clause goes through ParseCondition. Without a condition, only the
					// language filter applies.
					sbCon.Append(@" WHERE P1758_3_44 LIKE '%|" + Lang + @"|%' AND ");
					sbCon.Append(@"(" + condition + @")");
					ParseCondition(sbCon, "");
				}
				else
				{
					//To add language condition.
					sbCon.Append(@" WHERE " + MapColumn("P1758_3_44") + @" LIKE '%|" + Lang + @"|%'");
				}

				//Parse sort
				if (!string.IsNullOrEmpty(sort))
					sort = @" ORDER BY " + ParseSort(sort, "");
				else
					sort = @" ORDER BY " + MapColumn("P1758_3_35") + @" DESC";

				StringBuilder sb = new StringBuilder(@"SELECT");
				// TOP limits the fetch to the end of the requested page; for example, page 2 with
				// pageSize 25 asks for TOP 50, and the loop skips the first 25. If page or
				// pageSize is not positive, there is no TOP.
				if (page > 0 && pageSize > 0)
					sb.Append(@" TOP " + (page * pageSize));
				sb.Append(@" " + MapColumn("P1758_3_34"));
				sb.Append(@"," + MapColumn("P1758_3_35"));
				sb.Append(@"," + MapColumn("P1758_3_36"));
				sb.Append(@"," + MapColumn("P1758_3_37"));
				sb.Append(@"," + MapColumn("P1758_3_38"));
				sb.Append(@"," + MapColumn("P1758_3_39"));
				sb.Append(@"," + MapColumn("P1758_3_40"));
				sb.Append(@"," + MapColumn("P1758_3_41"));
				sb.Append(@"," + MapColumn("P1758_3_42"));
				sb.Append(@"," + MapColumn("P1758_3_43"));
				sb.Append(@" FROM " + MapTable("O1758_3"));
				sb.Append(sbCon + sort);

				Command.CommandText = sb.ToString();

				int RowNo = 0;
				int HitCount = 0;
				// For page 0, startNo is negative, so no rows are skipped and the first pageSize
				// rows come back.
				int startNo = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// When pageSize is -1, rows are neither skipped nor capped. Otherwise, the
					// loop exits on the first read after HitCount reaches pageSize.
					if (pageSize != -1)
					{
						if (RowNo < startNo)
						{
							RowNo++;
							continue;
						}
						else if (HitCount == pageSize)
							break;
					}
		
					DataRow dr = dt.NewRow();
					int i = 0;
					dr["P1758_3_34"] = DataReader[i++];
					dr["P1758_3_35"] = DataReader[i++];
					dr["P1758_3_36"] = DataReader[i++];
					dr["P1758_3_37"] = DataReader[i++];
					dr["P1758_3_38"] = DataReader[i++];
					dr["P1758_3_39"] = DataReader[i++];
					dr["P1758_3_40"] = DataReader[i++];
					dr["P1758_3_41"] = DataReader[i++];
					dr["P1758_3_42"] = DataReader[i++];
					dr["P1758_3_43"] = DataReader[i++];

					dt.Rows.Add(dr);
				    ++HitCount;
				}

				// The reader is closed before returning so the shared DataReader is free for the
				// next call.
				DataReader.Close();

				return dt;
			}

			/// <summary>
			/// Get record count.
			/// </summary>
			/// <param name="condition">CustomerCondition</param>
			/// <returns>Record Count</returns>
			public int GetRecordCount(string condition)
			{
				// Uses the same language and condition clause as List, without sort or TOP, so the
				// result is the total across all pages.
				Command.Parameters.Clear();

				//To parse data condition
				StringBuilder sbCon = new StringBuilder();

				//Parse custom condition, with language condition.
				if (!string.IsNullOrEmpty(condition))
				{
					sbCon.Append(@" WHERE P1758_3_44 LIKE '%|" + Lang + @"|%' AND ");
					sbCon.Append(@"(" + condition + @")");
					ParseCondition(sbCon, "");
				}
				else
				{
					//To add language condition.
					sbCon.Append(@" WHERE " + MapColumn("P1758_3_44") + @" LIKE '%|" + Lang + @"|%'");
				}

				Command.CommandText = @"SELECT COUNT(*) FROM " + MapTable("O1758_3") + @"" + sbCon;
				// Convert.ToInt32 turns whatever numeric type COUNT(*) returns into an int.
				return Convert.ToInt32(Command.ExecuteScalar());
			}

			/// <summary>
			/// For init.
			/// </summary>
			public Detail()
			{
			}
		}
	}
}
