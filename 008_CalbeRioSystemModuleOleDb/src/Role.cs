/*
 * Reads and writes rows of the O1810_29 table through the Command and DataReader inherited from
 * OleDbBase. Values are bound as positional ? parameters, and names are mapped with MapTable,
 * MapColumn and MapType. Add and Modify record the current Lang in P1810_29_300 as a
 * pipe-delimited list, and the listing and counting methods filter on that list. The dictionary
 * overloads of List and GetRecordCount build their WHERE clause from Lang and sort by P1810_29_296
 * descending. The string overloads also take SQL condition and sort text, and for an empty Lang
 * they return one P1810_29_297 column per row of Manager.Languages. Calls share one Command and
 * must not overlap.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace CalbeRio.SystemModule.OleDb
{
    public class Role : OleDbBase, CalbeRio.SystemModule.Dal.IRole
    {
        /// <summary>
        /// Returns the P1810_29_296 value for the row whose P1810_29_295 equals guid, or 0 when no
        /// row is found.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_29_295", MapType("P1810_29_295")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_29_296") + " FROM " + MapTable("O1810_29") + " WHERE " + MapColumn("P1810_29_295") +
                "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return 0;

            return (int)obj;
        }

        /// <summary>
        /// Maps a P1810_29_296 value back to its P1810_29_295 Guid, giving Guid.Empty when no row
        /// matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_29_296", MapType("P1810_29_296")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_29_295") + " FROM " + MapTable("O1810_29") + " WHERE " + MapColumn("P1810_29_296") +
                "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return Guid.Empty;

            return (Guid)obj;
        }

        /// <summary>
        /// Fetches a single row keyed by the unmapped column names, or null when nothing matches. A
        /// Guid id selects on P1810_29_295 and anything else on P1810_29_296.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {

            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder command = new StringBuilder("SELECT TOP 1");
            command.Append(" " + MapColumn("P1810_29_295"));
            command.Append("," + MapColumn("P1810_29_296"));
            // Both P1810_29_297 and P1810_29_298 go through MapColumn with Lang, so their values
            // follow the current Lang.
            command.Append("," + MapColumn("P1810_29_297", this.Lang));
            command.Append("," + MapColumn("P1810_29_298", this.Lang));
            command.Append("," + MapColumn("P1810_29_299"));
            

            command.Append(" FROM " + MapTable("O1810_29"));
            if (id is Guid)
            {
                command.Append(" WHERE " + MapColumn("P1810_29_295") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_29_295", MapType("P1810_29_295")).Value = id;
            }
            else
            {
                command.Append(" WHERE " + MapColumn("P1810_29_296") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_29_296", MapType("P1810_29_296")).Value = id;
            }
            Command.CommandText = command.ToString();
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // Values are read by position; keep these lines in the same order as the SELECT list.
            DataReader.Read();
            int i = 0;
            item["P1810_29_295"] = DataReader[i++];
            item["P1810_29_296"] = DataReader[i++];
            item["P1810_29_297"] = DataReader[i++];
            item["P1810_29_298"] = DataReader[i++];
            item["P1810_29_299"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item with P1810_29_300 set to |Lang|. The key is added to the caller's
        /// dictionary, so passing one that already holds it makes Dictionary.Add throw.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            item.Add("P1810_29_300", "|" + Lang + "|");
            StringBuilder sbc = new StringBuilder();
            StringBuilder sbv = new StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(sbc, sbv, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_29") + "(" + sbc + ") VALUES(" + sbv + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1810_29_296 is id. Before that, it appends Lang to the stored
        /// P1810_29_300 list when the list lacks it, so |x| with Lang y becomes |x|y|.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_29_296", MapType("P1810_29_296")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_29_300") + " FROM " + MapTable("O1810_29") + " WHERE " + MapColumn("P1810_29_296") +
                "=?";
            string lang = Command.ExecuteScalar().ToString();
            // Matching on |Lang| with both pipes tests for a whole entry, so y is not found inside
            // |yz|.
            if (!lang.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P1810_29_300", lang + this.Lang + "|");
            }

            StringBuilder command = new StringBuilder("UPDATE " + MapTable("O1810_29") + " SET ");
            // Clearing here drops the lookup's id parameter so the SET parameters come first.
            Command.Parameters.Clear();
            PrepareParameters(command, changes);


            // Added last because OleDb matches parameters to ? markers by position, and the WHERE
            // marker is the final one.
            Command.Parameters.Add("@P1810_29_296", MapType("P1810_29_296")).Value = id;
            Command.CommandText = command + " WHERE " + MapColumn("P1810_29_296") +
                "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_29") + " WHERE " + MapColumn("P1810_29_296") +
                "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_29_296", MapType("P1810_29_296")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page with the highest P1810_29_296 first. Page 2 of size 15 asks for TOP 30
        /// and drops the first 15 rows while reading, and pageSize -1 reads every row.
        /// </summary>
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1810_29_295", MapCSType("P1810_29_295"));
            dataTable.Columns.Add("P1810_29_296", MapCSType("P1810_29_296"));
            // P1810_29_297 appears only when Lang is not null; the SELECT and the read loop test
            // the same condition, so column positions stay aligned.
            if (this.Lang != null)
                dataTable.Columns.Add("P1810_29_297", MapCSType("P1810_29_297"));
            dataTable.Columns.Add("P1810_29_299", MapCSType("P1810_29_299"));



			Command.Parameters.Clear();
            string where = "";
            // Lang is embedded as a literal with single quotes doubled; the pipes match one whole
            // entry of the P1810_29_300 list.
            if (this.Lang != null)
                where = " WHERE " + MapColumn("P1810_29_300") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'";
				
			
			
			string orderby = " ORDER BY " + MapColumn("P1810_29_296") + " DESC";

			StringBuilder command = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				command.Append(" TOP " + (page * pageSize));
			command.Append(" " + MapColumn("P1810_29_295"));
            command.Append("," + MapColumn("P1810_29_296"));
            if (this.Lang != null)
			    command.Append("," + MapColumn("P1810_29_297", this.Lang));
            command.Append("," + MapColumn("P1810_29_299"));

			
			command.Append(" FROM " + MapTable("O1810_29"));
			command.Append(where + orderby);
			Command.CommandText = command.ToString();
			// start is the number of rows to skip on the client, (page - 1) * pageSize, since TOP
			// alone cannot offset; for page 1 nothing is skipped.
			int recordIndex = 0, j = 0, start = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (recordIndex < start)
					{
						recordIndex++;
						continue;
					}
					else if (j == pageSize)
						break;
				}

				int i = 0;
				DataRow dataRow = dataTable.NewRow();
                dataRow["P1810_29_295"] = DataReader[i++];
                dataRow["P1810_29_296"] = DataReader[i++];
                if (this.Lang != null)
				    dataRow["P1810_29_297"] = DataReader[i++];
                dataRow["P1810_29_299"] = DataReader[i++];
                dataTable.Rows.Add(dataRow);
				j++;
			}
			DataReader.Close();
			return dataTable;
        }

        /// <summary>
        /// Counts rows under the same Lang-based WHERE clause as the dictionary List overload.
        /// </summary>
        public int GetRecordCount(Dictionary<string, object> condition)
        {
            Command.Parameters.Clear();
            string where = "";
            if (this.Lang != null)
                where = " WHERE " + MapColumn("P1810_29_300") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'";
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_29") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }



		/// <summary>
		/// The condition is raw SQL that is placed in parentheses and passed through
		/// ParseCondition, and sort goes through ParseSort. Without a sort, the order is
		/// P1810_29_296 descending.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1810_29_295", MapCSType("P1810_29_295"));
            dataTable.Columns.Add("P1810_29_296", MapCSType("P1810_29_296"));
            dataTable.Columns.Add("P1810_29_299", MapCSType("P1810_29_299"));


            #region Add Language Source
            // With an empty Lang, each row of Manager.Languages adds a column named P1810_29_297
            // followed by that row's P1810_4_65 value. A null Lang omits P1810_29_297.
            if (this.Lang == string.Empty)
            {
                foreach (DataRow langRow in Manager.Languages.Rows)
                {
                    dataTable.Columns.Add("P1810_29_297" + langRow["P1810_4_65"],
                           MapCSType("P1810_29_297"));
                }
            }
            else if (this.Lang != null)
                dataTable.Columns.Add("P1810_29_297", MapCSType("P1810_29_297"));
            #endregion
            #region Build Criteria
            Command.Parameters.Clear();
            StringBuilder strfilter = new StringBuilder();
            // When both a condition and Lang are present, the language test is ANDed in front of
            // the parenthesised condition, so an OR inside it stays grouped and the language test
            // applies to every row.
            if (!string.IsNullOrEmpty(condition))
            {
                strfilter.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang))
                    strfilter.Append("P1810_29_300 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                strfilter.Append("(" + condition + ")");
                ParseCondition(strfilter);
            }
            else if (!string.IsNullOrEmpty(Lang))
                strfilter.Append(" WHERE " + MapColumn("P1810_29_300") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");

            #endregion
            #region Prepare Sorting
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
                sort = " ORDER BY " + MapColumn("P1810_29_296") + " DESC";
            #endregion
            #region Prepare Command
            StringBuilder command = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                command.Append(" TOP " + (page * pageSize));
            command.Append(" " + MapColumn("P1810_29_295"));
            command.Append("," + MapColumn("P1810_29_296"));
            // P1810_29_299 comes before the language columns here, and the read loop below follows
            // the same order.
            command.Append("," + MapColumn("P1810_29_299"));
            
            if (this.Lang == string.Empty)
            {
                // Manager.Languages is walked three times, for the columns, the SELECT and the
                // reading. Each walk must see the same rows in the same order for positions to
                // match.
                foreach (DataRow langRow in Manager.Languages.Rows)
                {
                    command.Append("," +
                        MapColumn("P1810_29_297", langRow["P1810_4_65"].ToString()));
                }
            }
            else if (this.Lang != null)
                command.Append("," + MapColumn("P1810_29_297", this.Lang));

            command.Append(" FROM " + MapTable("O1810_29"));
            command.Append(strfilter + sort);
            Command.CommandText = command.ToString();
            #endregion
            #region Execute And Prepare Data Table
            int recordIndex = 0, j = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // recordIndex counts skipped rows and j counts kept rows; reading stops once j
                // reaches pageSize.
                if (pageSize != -1)
                {
                    if (recordIndex < start)
                    {
                        recordIndex++;
                        continue;
                    }
                    else if (j == pageSize)
                        break;
                }

                int i = 0;
                DataRow dataRow = dataTable.NewRow();
                dataRow["P1810_29_295"] = DataReader[i++];
                dataRow["P1810_29_296"] = DataReader[i++];
                
                dataRow["P1810_29_299"] = DataReader[i++];
                
                if (this.Lang == string.Empty)
                {
                    foreach (DataRow langRow in Manager.Languages.Rows)
                    {
                        dataRow["P1810_29_297" + langRow["P1810_4_65"]] = DataReader[i++];
                    }
                }
                else if (this.Lang != null)
                    dataRow["P1810_29_297"] = DataReader[i++];

                dataTable.Rows.Add(dataRow);
                j++;
            }
			#endregion
			DataReader.Close();

			return dataTable;
		}

		/// <summary>
		/// Counts rows with the same filter the string List overload builds, so paging totals match
		/// its results.
		/// </summary>
		public int GetRecordCount(string condition)
		{
            Command.Parameters.Clear();
            StringBuilder strfilter = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                strfilter.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang))
                    strfilter.Append("P1810_29_300 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                strfilter.Append("(" + condition + ")");
                ParseCondition(strfilter);
            }
            else if (!string.IsNullOrEmpty(Lang))
                strfilter.Append(" WHERE " + MapColumn("P1810_29_300") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");




            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_29") + strfilter;
            return Convert.ToInt32(Command.ExecuteScalar());
		}
    }
}
