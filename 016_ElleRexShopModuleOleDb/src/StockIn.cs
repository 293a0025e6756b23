/*
 * Reads and writes rows of the table mapped from O1758_2 through the Command and DataReader
 * inherited from OleDbBase, with P1758_2_22 as the integer key and P1758_2_21 as the Guid key.
 * Each method clears the shared Command's parameters, builds SQL text from MapTable and MapColumn,
 * binds values to "?" placeholders and runs one statement, so calls on one instance must not
 * overlap. Rows carry a pipe-delimited language list in P1758_2_33: Add seeds it with the current
 * Lang, Modify appends Lang when it is absent, and List and GetRecordCount only see rows whose
 * list holds Lang. Get and List key their results by the unmapped names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalbeRio;
using System.Data;
using System.Data.OleDb;
using ElleRex.ShopModule;
using ElleRex.ShopModule.Dal;

namespace ElleRex.ShopModule.OleDb
{
	/// <summary>
	/// StockIn data access class with OleDb.
	/// </summary>
	public partial class StockIn : OleDbBase, IStockIn
	{
		/// <summary>
        /// Get a entity ID from its Guid ID. Just only used in WebSite. 
        /// In back end, full Guid ID should be used. This method is only for the url with Guid string 
        /// that need a short innner ID of current exist language.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // OleDb binds parameters by position, not by name, so this single parameter fills the
            // single "?" in the WHERE clause.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_2_21", MapType("P1758_2_21")).Value = guid;

            Command.CommandText = @"SELECT " + MapColumn("P1758_2_22") + @" FROM " + MapTable("O1758_2") + @" WHERE " + MapColumn("P1758_2_21") + @"=?";
            // ExecuteScalar yields null when no row matches, which becomes 0; a matching value is
            // cast straight to int.
            object objRtn = Command.ExecuteScalar();
            if (objRtn == null) return 0; else return (int)objRtn;
        }

        /// <summary>
        /// Get a entity Guid ID from its inner ID.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_2_22", MapType("P1758_2_22")).Value = id;

            Command.CommandText = @"SELECT " + MapColumn("P1758_2_21") + @" FROM " + MapTable("O1758_2") + @" WHERE " + MapColumn("P1758_2_22") + @"=?";
            object objRtn = Command.ExecuteScalar();
            // No match gives Guid.Empty rather than null, so callers test against Guid.Empty.
            if (objRtn == null) return Guid.Empty; else return (Guid)objRtn;
        }

		/// <summary>
		/// Get a piece of data.
		/// </summary>
		/// <param name="id">PKColumn Value</param>
		/// <returns>NameValue Dictionary</returns>
		public Dictionary<string, object> Get(object id)
		{
			// The columns appended below are read back further down by ordinal i in this same
			// order, so adding, removing or reordering a column needs the same change in both
			// places.
			Dictionary<string, object> entity = new Dictionary<string, object>();
			StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
			sb.Append(@" " + MapColumn("P1758_2_21"));
			sb.Append(@"," + MapColumn("P1758_2_22"));
			sb.Append(@"," + MapColumn("P1758_2_48"));
			sb.Append(@"," + MapColumn("P1758_2_23"));
			sb.Append(@"," + MapColumn("P1758_2_24"));
			sb.Append(@"," + MapColumn("P1758_2_79"));
			sb.Append(@"," + MapColumn("P1758_2_26"));
			sb.Append(@"," + MapColumn("P1758_2_27"));
			sb.Append(@"," + MapColumn("P1758_2_28"));
			sb.Append(@"," + MapColumn("P1758_2_29"));
			sb.Append(@"," + MapColumn("P1758_2_30"));
			sb.Append(@"," + MapColumn("P1758_2_31"));
			sb.Append(@"," + MapColumn("P1758_2_32"));
			sb.Append(@" FROM " + MapTable("O1758_2"));

			// A Guid argument selects the row by P1758_2_21, and any other value selects it by
			// P1758_2_22; for example, the int 5 filters on P1758_2_22 = 5.
			if (id is Guid)
			{
				sb.Append(@" WHERE " + MapColumn("P1758_2_21") + @"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_2_21", MapType("P1758_2_21")).Value = id;
			}
			else
			{
				sb.Append(@" WHERE " + MapColumn("P1758_2_22") + @"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1758_2_22", MapType("P1758_2_22")).Value = id;
			}

			Command.CommandText = sb.ToString();

			DataReader = Command.ExecuteReader();
			// When no row matches, the reader is closed and null is returned instead of an empty
			// dictionary.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			int i = 0;
			entity["P1758_2_21"] = DataReader[i++];
			entity["P1758_2_22"] = DataReader[i++];
			entity["P1758_2_48"] = DataReader[i++];
			entity["P1758_2_23"] = DataReader[i++];
			// DBNull in P1758_2_24, P1758_2_27 and P1758_2_30 becomes Guid.Empty, while the other
			// columns keep whatever was read. Here i is advanced in its own statement because the
			// conditional reads DataReader[i] twice.
			entity["P1758_2_24"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
			entity["P1758_2_79"] = DataReader[i++];
			entity["P1758_2_26"] = DataReader[i++];
			entity["P1758_2_27"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
			entity["P1758_2_28"] = DataReader[i++];
			entity["P1758_2_29"] = DataReader[i++];
			entity["P1758_2_30"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
			entity["P1758_2_31"] = DataReader[i++];
			entity["P1758_2_32"] = DataReader[i++];
			// DataReader is a shared member, so it is closed before returning to leave it free for
			// the next call on this instance.
			DataReader.Close();
			return entity;
		}

		/// <summary>
		/// Add new data.
		/// </summary>
		/// <param name="item">NameValue Dictionary</param>
		public void Add(Dictionary<string, object> item)
		{
			// P1758_2_33 is added to the caller's own dictionary, so item still holds it after the
			// call. If item already has that key, Dictionary.Add throws before the INSERT runs.
			Command.Parameters.Clear();

			//To add the current language.
			item.Add("P1758_2_33", "|" + Lang + "|");

			StringBuilder sbKeys = new StringBuilder();
			StringBuilder sbValues = new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters fills sbKeys and sbValues from item, and they are spliced into the
			// INSERT text as its column list and VALUES list.
			PrepareParameters(sbKeys, sbValues, item);
			Command.CommandText = @"INSERT INTO " + MapTable("O1758_2") + @"(" + sbKeys + @") VALUES(" + sbValues + @")";

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Modify the data.
		/// </summary>
		/// <param name="id">PKColumn Value</param>
		/// <param name="changes">NameValue Dictionary</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// Reads the row's current language list first. A row with this id must exist:
			// ExecuteScalar returns null for no match, and ToString on null throws.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1758_2_22", MapType("P1758_2_22")).Value = id;
			Command.CommandText = @"SELECT " + MapColumn("P1758_2_33") + @" FROM " + MapTable("O1758_2") + @" WHERE " + MapColumn("P1758_2_22") + @"=?";
			string strLangs = Command.ExecuteScalar().ToString();
			// Only Lang and a closing pipe are appended, because the stored list already ends with
			// "|"; for example, "|A|" with Lang B becomes "|A|B|". As in Add, the key goes into
			// the caller's changes dictionary.
			if (!strLangs.Contains("|" + Lang + "|"))
			{
				//To add the current language.
				changes.Add("P1758_2_33", (string)(strLangs + Lang + "|"));
			}

			StringBuilder sb = new StringBuilder(@"UPDATE " + MapTable("O1758_2") + @" SET ");
			// Parameters are cleared again so the SELECT's id parameter does not sit ahead of the
			// UPDATE's parameters.
			Command.Parameters.Clear();
			PrepareParameters(sb, changes);

			// The id parameter is added after PrepareParameters because its "?" is the last one in
			// the text, and OleDb matches parameters to placeholders by order.
			Command.Parameters.Add("@P1758_2_22", MapType("P1758_2_22")).Value = id;
			sb.Append(@" WHERE " + MapColumn("P1758_2_22") + @"=?");
			Command.CommandText = sb.ToString();
			
			Command.ExecuteNonQuery();
		}

        /// <summary>
        /// Delete data.
        /// </summary>
        /// <param name="id">PKColumn Value</param>
        public void Delete(int id)
        {
            // Deletes by P1758_2_22 with no language filter, so the row is removed for every
            // language in its list.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1758_2_22", MapType("P1758_2_22")).Value = id;
            Command.CommandText = @"DELETE FROM " + MapTable("O1758_2") + @" WHERE " + MapColumn("P1758_2_22") + @"=?";
            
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
			// Column types come from MapCSType, and the column names are the unmapped keys, as in
			// Get.
			DataTable dt = new DataTable();
			dt.Columns.Add("P1758_2_21", MapCSType("P1758_2_21"));
			dt.Columns.Add("P1758_2_22", MapCSType("P1758_2_22"));
			dt.Columns.Add("P1758_2_48", MapCSType("P1758_2_48"));
			dt.Columns.Add("P1758_2_23", MapCSType("P1758_2_23"));
			dt.Columns.Add("P1758_2_24", MapCSType("P1758_2_24"));
			dt.Columns.Add("P1758_2_79", MapCSType("P1758_2_79"));
			dt.Columns.Add("P1758_2_26", MapCSType("P1758_2_26"));
			dt.Columns.Add("P1758_2_27", MapCSType("P1758_2_27"));
			dt.Columns.Add("P1758_2_28", MapCSType("P1758_2_28"));
			dt.Columns.Add("P1758_2_29", MapCSType("P1758_2_29"));
			dt.Columns.Add("P1758_2_30", MapCSType("P1758_2_30"));
			dt.Columns.Add("P1758_2_31", MapCSType("P1758_2_31"));
			dt.Columns.Add("P1758_2_32", MapCSType("P1758_2_32"));

			Command.Parameters.Clear();

			//To parse data condition
			StringBuilder sbCon = new StringBuilder();

			//Parse custom condition, with language condition.
			if (!string.IsNullOrEmpty(condition))
			{
				// With a custom condition, the language filter is ANDed with the parenthesised
				// condition, and ParseCondition then runs over the whole clause. The pipes around
				// Lang keep one language from matching inside another.
				sbCon.Append(@" WHERE P1758_2_33 LIKE '%|" + Lang + @"|%' AND ");
				sbCon.Append(@"(" + condition + @")");
				ParseCondition(sbCon, "");
			}
			else
			{
				//To add language condition.
				sbCon.Append(@" WHERE " + MapColumn("P1758_2_33") + @" LIKE '%|" + Lang + @"|%'");
			}

			//Parse sort
			if (!string.IsNullOrEmpty(sort))
				sort = @" ORDER BY " + ParseSort(sort, "");
			else
				sort = @" ORDER BY " + MapColumn("P1758_2_22") + @" DESC";

			// Without a sort argument, rows come back with the highest P1758_2_22 first.
			StringBuilder sb = new StringBuilder(@"SELECT");
			// TOP fetches only the rows up to the end of the requested page; for example, page 3
			// with pageSize 10 gives TOP 30, and the loop then skips the first 20. If page or
			// pageSize is not positive, no TOP is added and every matching row is fetched.
			if (page > 0 && pageSize > 0)
				sb.Append(@" TOP " + (page * pageSize));
			sb.Append(@" " + MapColumn("P1758_2_21"));
			sb.Append(@"," + MapColumn("P1758_2_22"));
			sb.Append(@"," + MapColumn("P1758_2_48"));
			sb.Append(@"," + MapColumn("P1758_2_23"));
			sb.Append(@"," + MapColumn("P1758_2_24"));
			sb.Append(@"," + MapColumn("P1758_2_79"));
			sb.Append(@"," + MapColumn("P1758_2_26"));
			sb.Append(@"," + MapColumn("P1758_2_27"));
			sb.Append(@"," + MapColumn("P1758_2_28"));
			sb.Append(@"," + MapColumn("P1758_2_29"));
			sb.Append(@"," + MapColumn("P1758_2_30"));
			sb.Append(@"," + MapColumn("P1758_2_31"));
			sb.Append(@"," + MapColumn("P1758_2_32"));
			sb.Append(@" FROM " + MapTable("O1758_2"));
			sb.Append(sbCon + sort);

			Command.CommandText = sb.ToString();

			int RowNo = 0;
			int HitCount = 0;
			// startNo is the number of rows to skip. Page 0 makes it negative, so nothing is
			// skipped and the first pageSize rows are returned.
			int startNo = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and the page limit, so every matching
				// row is copied. Otherwise the HitCount check runs before a row is copied, so the
				// loop stops on the first read after the page is full.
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
				dr["P1758_2_21"] = DataReader[i++];
				dr["P1758_2_22"] = DataReader[i++];
				dr["P1758_2_48"] = DataReader[i++];
				dr["P1758_2_23"] = DataReader[i++];
				// Here P1758_2_24 is copied as read, so DBNull stays DBNull in the row; only
				// P1758_2_27 and P1758_2_30 become Guid.Empty.
				dr["P1758_2_24"] = DataReader[i++];
				dr["P1758_2_79"] = DataReader[i++];
				dr["P1758_2_26"] = DataReader[i++];
				dr["P1758_2_27"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
				dr["P1758_2_28"] = DataReader[i++];
				dr["P1758_2_29"] = DataReader[i++];
				dr["P1758_2_30"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
				dr["P1758_2_31"] = DataReader[i++];
				dr["P1758_2_32"] = DataReader[i++];

				dt.Rows.Add(dr);
			    ++HitCount;
			}

			// Closing the reader frees the shared DataReader before the table is returned.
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
			// Builds the same language and condition clause as List, without sort or paging, so
			// the count covers every row List can return across all pages.
			Command.Parameters.Clear();

			//To parse data condition
			StringBuilder sbCon = new StringBuilder();

			//Parse custom condition, with language condition.
			if (!string.IsNullOrEmpty(condition))
			{
				sbCon.Append(@" WHERE P1758_2_33 LIKE '%|" + Lang + @"|%' AND ");
				sbCon.Append(@"(" + condition + @")");
				ParseCondition(sbCon, "");
			}
			else
			{
				//To add language condition.
				sbCon.Append(@" WHERE " + MapColumn("P1758_2_33") + @" LIKE '%|" + Lang + @"|%'");
			}

			Command.CommandText = @"SELECT COUNT(*) FROM " + MapTable("O1758_2") + @"" + sbCon;
			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// For init.
		/// </summary>
		public StockIn()
		{
		}
	}
}
