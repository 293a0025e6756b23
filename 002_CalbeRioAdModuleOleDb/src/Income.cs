/*
 * Reads and writes rows of one mapped table through the shared OleDb Command and DataReader
 * inherited from OleDbBase, translating logical keys such as "P1330_7_70" into real names with
 * MapColumn, MapTable and MapType. Each method resets the command's parameters, builds SQL with
 * positional "?" markers, runs it, and returns plain dictionaries or DataTables keyed by the
 * logical names. Rows are tagged with the current language as "|" + Lang + "|": Add writes the
 * tag, while List and GetRecordCount filter on it. Because Command and DataReader are shared,
 * calls on one instance must run one after another.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;

namespace CalbeRio.AdModule.OleDb
{
    public class Income : OleDbBase, CalbeRio.AdModule.Dal.IIncome
	{
        /// <summary>
        /// Looks up the integer key (P1330_7_71) of the row whose Guid column (P1330_7_70) equals
        /// the argument.
        /// </summary>
        public Int32 GetInnerIDFromGuid(System.Guid guid)
        {
            this.Command.Parameters.Clear();

			this.Command.Parameters.Add("@P1330_7_70", MapType("P1330_7_70")).Value = guid;
            // OleDb binds "?" markers by position, not by name, so the single parameter added
            // above fills the single marker here.
            this.Command.CommandText = "SELECT " + MapColumn("P1330_7_71") + " FROM " + MapTable("O1330_7") + " WHERE " + MapColumn("P1330_7_70") + "=?";
            
            object value = this.Command.ExecuteScalar();

            // ExecuteScalar gives null when no row matched, so 0 means "not found".
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }

        }

        /// <summary>
        /// Reverse lookup: given the integer key, returns the row's Guid, or Guid.Empty when no row
        /// matched.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();

            this.Command.Parameters.Add("@P1330_7_71", MapType("P1330_7_71")).Value = id;
            this.Command.CommandText = "SELECT " + MapColumn("P1330_7_70") + " FROM " + MapTable("O1330_7") + " WHERE " + MapColumn("P1330_7_71") + "=?";
            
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
		/// Returns one row as a dictionary keyed by logical column name, or null when nothing
		/// matches; id may be the Guid or the integer key.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder strSql = new StringBuilder("SELECT TOP 1");


			strSql.Append(" "+MapColumn("P1330_7_70"));
			strSql.Append(("," +MapColumn("P1330_7_71")));
			strSql.Append(("," +MapColumn("P1330_7_72")));
			strSql.Append(("," +MapColumn("P1330_7_73")));
			strSql.Append(("," +MapColumn("P1330_7_74")));
			strSql.Append(("," +MapColumn("P1330_7_75")));
			strSql.Append(("," +MapColumn("P1330_7_76")));
			strSql.Append(("," +MapColumn("P1330_7_77")));
			strSql.Append(("," +MapColumn("P1330_7_82")));
			strSql.Append(("," +MapColumn("P1330_7_83")));
			strSql.Append(("," +MapColumn("P1330_7_78")));
			strSql.Append(("," +MapColumn("P1330_7_84")));
			strSql.Append(("," +MapColumn("P1330_7_80")));
			strSql.Append(("," +MapColumn("P1330_7_79")));

			strSql.Append(" FROM " + MapTable("O1330_7") );
			// The runtime type of id picks the key column: a Guid matches P1330_7_70, anything
			// else is compared with P1330_7_71.
			if (id is System.Guid)
			{
				this.Command.CommandText = strSql.ToString() + " WHERE "+MapColumn("P1330_7_70")+"=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1330_7_70", MapType("P1330_7_70")).Value = id;
			}
			else
			{
				this.Command.CommandText = strSql.ToString() + " WHERE "+MapColumn("P1330_7_71")+"=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1330_7_71", MapType("P1330_7_71")).Value = id;
			}
			

			this.DataReader = this.Command.ExecuteReader();
			// The reader is closed on both exits so the shared DataReader is free for the next
			// command.
			if (!this.DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}

                this.DataReader.Read();
				int i = 0;

				// Values are read by position, so this order must match the column order appended
				// to the SELECT above; inserting a column in one list but not the other shifts
				// every later value.
				item["P1330_7_70"] =  this.DataReader[i]; i++;
				item["P1330_7_71"] =  this.DataReader[i]; i++;
				item["P1330_7_72"] =  this.DataReader[i]; i++;
				item["P1330_7_73"] =  this.DataReader[i]; i++;
				item["P1330_7_74"] =  this.DataReader[i]; i++;
				item["P1330_7_75"] =  this.DataReader[i]; i++;
				item["P1330_7_76"] =  this.DataReader[i]; i++;
				item["P1330_7_77"] =  this.DataReader[i]; i++;
				item["P1330_7_82"] =  this.DataReader[i]; i++;
				item["P1330_7_83"] =  this.DataReader[i]; i++;
				item["P1330_7_78"] =  this.DataReader[i]; i++;
				item["P1330_7_84"] =  this.DataReader[i]; i++;
				item["P1330_7_80"] =  this.DataReader[i]; i++;
				item["P1330_7_79"] =  this.DataReader[i]; i++;

			this.DataReader.Close();
			return item;
		}
		
		/// <summary>
		/// Inserts a row built from item; the column list and matching parameters come from
		/// PrepareParameters.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			this.Command.Parameters.Clear();
			StringBuilder columns = new StringBuilder();
			StringBuilder columnValues = new StringBuilder();

			// Stamps the row with the current language, e.g. Lang "en" stores "|en|".
			// Dictionary.Add throws if the caller already put P1330_7_81 in item, and the key
			// stays in the caller's dictionary afterwards.
			item.Add("P1330_7_81", "|"+this.Lang+"|");
			
			
			this.PrepareParameters(columns, columnValues, item);
			
			this.Command.CommandText = "INSERT INTO " + MapTable("O1330_7") + "("+columns.ToString()+") VALUES("+columnValues.ToString()+")";


			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes by integer key only, with no language or user check.
		/// </summary>
		public void Delete(int id)
		{
			this.Command.CommandText = "DELETE FROM " + MapTable("O1330_7") + " WHERE " + MapColumn("P1330_7_71") + "=?";

			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1330_7_71", MapType("P1330_7_71")).Value = id;

			this.Command.ExecuteNonQuery();

		}

		/// <summary>
		/// Returns one page of rows for the current language. page and pageSize are 1-based page
		/// number and rows per page; condition and sort are passed through ParseCondition and
		/// ParseSort.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable result = new DataTable();
			result.Columns.Add("P1330_7_70", MapCSType("P1330_7_70"));
			result.Columns.Add("P1330_7_71", MapCSType("P1330_7_71"));
			result.Columns.Add("P1330_7_72", MapCSType("P1330_7_72"));
			result.Columns.Add("P1330_7_73", MapCSType("P1330_7_73"));
			result.Columns.Add("P1330_7_74", MapCSType("P1330_7_74"));
			result.Columns.Add("P1330_7_75", MapCSType("P1330_7_75"));
			result.Columns.Add("P1330_7_76", MapCSType("P1330_7_76"));
			result.Columns.Add("P1330_7_77", MapCSType("P1330_7_77"));
			result.Columns.Add("P1330_7_82", MapCSType("P1330_7_82"));
			result.Columns.Add("P1330_7_83", MapCSType("P1330_7_83"));
			result.Columns.Add("P1330_7_78", MapCSType("P1330_7_78"));
			result.Columns.Add("P1330_7_84", MapCSType("P1330_7_84"));
			result.Columns.Add("P1330_7_80", MapCSType("P1330_7_80"));
			result.Columns.Add("P1330_7_79", MapCSType("P1330_7_79"));

			this.Command.Parameters.Clear();

			StringBuilder strWhere = new StringBuilder();

			

			
			// Every query keeps the language filter: LIKE "%|en|%" matches a stored tag such as
			// "|zh|en|". A caller's condition is wrapped in parentheses and ANDed after it.
			if (!string.IsNullOrEmpty(condition))
			{
				strWhere.Append(" WHERE P1330_7_81 LIKE ? AND "); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_7_81", MapType("P1330_7_81")).Value = "%|"+this.Lang+"|%";
				strWhere.Append("("+condition+")");
				this.ParseCondition(strWhere, "");
			}
			else
			{
				strWhere.Append(" WHERE "+MapColumn("P1330_7_81")+" LIKE ?"); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_7_81", MapType("P1330_7_81")).Value = "%|"+this.Lang+"|%";
			}
			
			
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// With no sort given, the newest integer keys come first.
				sort = " ORDER BY " + MapColumn("P1330_7_71")+" DESC";
			}

			StringBuilder strSql = new StringBuilder("SELECT");

			// The database returns only the rows up to the end of the requested page; the earlier
			// pages are skipped in the loop below. Example: page 3, pageSize 10 gives TOP 30.
			if (page>0 && pageSize>0)
			{
				strSql.Append(" TOP "+(page*pageSize));
			}


			strSql.Append(" "+MapColumn("P1330_7_70"));
			strSql.Append(("," +MapColumn("P1330_7_71")));
			strSql.Append(("," +MapColumn("P1330_7_72")));
			strSql.Append(("," +MapColumn("P1330_7_73")));
			strSql.Append(("," +MapColumn("P1330_7_74")));
			strSql.Append(("," +MapColumn("P1330_7_75")));
			strSql.Append(("," +MapColumn("P1330_7_76")));
			strSql.Append(("," +MapColumn("P1330_7_77")));
			strSql.Append(("," +MapColumn("P1330_7_82")));
			strSql.Append(("," +MapColumn("P1330_7_83")));
			strSql.Append(("," +MapColumn("P1330_7_78")));
			strSql.Append(("," +MapColumn("P1330_7_84")));
			strSql.Append(("," +MapColumn("P1330_7_80")));
			strSql.Append(("," +MapColumn("P1330_7_79")));

			strSql.Append(" FROM " + MapTable("O1330_7") );
			strSql.Append( strWhere + sort );
			this.Command.CommandText = strSql.ToString();
				
			int i=0;
			int j=0;
			// Rows before this offset are read and discarded. For page 3, pageSize 10 it is 20, so
			// rows 21 to 30 are kept and the loop stops once 10 have been added.
			int startOffset = (page - 1) * pageSize;;
		
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// pageSize -1 adds no TOP and skips nothing, so every matching row is returned.
				if (pageSize != -1)
				{
					if (i<startOffset) {i++;continue;}
					if (j == pageSize) {break;}
				}
				DataRow row = result.NewRow();
				int q=0;

				row["P1330_7_70"] =  this.DataReader[q]; q++;
				row["P1330_7_71"] =  this.DataReader[q]; q++;
				row["P1330_7_72"] =  this.DataReader[q]; q++;
				row["P1330_7_73"] =  this.DataReader[q]; q++;
				row["P1330_7_74"] =  this.DataReader[q]; q++;
				row["P1330_7_75"] =  this.DataReader[q]; q++;
				row["P1330_7_76"] =  this.DataReader[q]; q++;
				row["P1330_7_77"] =  this.DataReader[q]; q++;
				row["P1330_7_82"] =  this.DataReader[q]; q++;
				row["P1330_7_83"] =  this.DataReader[q]; q++;
				row["P1330_7_78"] =  this.DataReader[q]; q++;
				row["P1330_7_84"] =  this.DataReader[q]; q++;
				row["P1330_7_80"] =  this.DataReader[q]; q++;
				row["P1330_7_79"] =  this.DataReader[q]; q++;

				result.Rows.Add(row);
				
					j++;
			}
			this.DataReader.Close();
			
			return result;
		}
		
		/// <summary>
		/// Counts rows with the same language filter and condition handling as List, so the count
		/// agrees with the rows List pages through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			this.Command.Parameters.Clear();

			StringBuilder strWhere = new StringBuilder();


			if (!string.IsNullOrEmpty(condition))
			{
				strWhere.Append(" WHERE P1330_7_81 LIKE ? AND "); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_7_81", MapType("P1330_7_81")).Value = "%|"+this.Lang+"|%";
				strWhere.Append("("+condition+")");
				this.ParseCondition(strWhere, "");
			}
			else
			{
				strWhere.Append(" WHERE "+MapColumn("P1330_7_81")+" LIKE ?"); //读取当前语言的信息
				this.Command.Parameters.Add("@P1330_7_81", MapType("P1330_7_81")).Value = "%|"+this.Lang+"|%";
			}
			


			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1330_7") + strWhere;

			return Convert.ToInt32( this.Command.ExecuteScalar() );
		}

		
	}
}
