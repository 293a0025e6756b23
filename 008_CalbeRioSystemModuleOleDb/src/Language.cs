/*
 * Reads and writes rows of the O1810_4 table through the Command and DataReader inherited from
 * OleDbBase. SQL text is built with MapTable, MapColumn and MapType, and values are bound as
 * positional ? parameters. Add and Modify record the current Lang in P1810_4_68 as a
 * pipe-delimited list such as |x|y|, and List and GetRecordCount keep only rows whose list
 * contains |Lang|. Every method reuses the same Command and the single DataReader field, so calls
 * must not overlap, and each reader is closed before a normal return.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace CalbeRio.SystemModule.OleDb
{
    public class Language : OleDbBase, CalbeRio.SystemModule.Dal.ILanguage
    {
        /// <summary>
        /// Returns the P1810_4_64 value of the row whose P1810_4_63 equals guid, or 0 when
        /// ExecuteScalar finds no row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_4_63", MapType("P1810_4_63")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1810_4_64") + " FROM " + MapTable("O1810_4") + " WHERE " + MapColumn("P1810_4_63") +
                "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return 0;

            return (int)obj;
        }

        /// <summary>
        /// Does the reverse lookup of GetInnerIDFromGuid: it gives the P1810_4_63 Guid for the
        /// P1810_4_64 value id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_4_64", MapType("P1810_4_64")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_4_63") + " FROM " + MapTable("O1810_4") + " WHERE " + MapColumn("P1810_4_64") +
                "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) return Guid.Empty;

            return (Guid)obj;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped column names, or null when nothing
        /// matches. A Guid id is matched against P1810_4_63 and any other id against P1810_4_64.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {

            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder command = new StringBuilder("SELECT TOP 1");
            command.Append(" " + MapColumn("P1810_4_63"));
            command.Append("," + MapColumn("P1810_4_64"));
            // Only this column goes through MapColumn with Lang, so the value stored under
            // P1810_4_66 follows the current Lang.
            command.Append("," + MapColumn("P1810_4_66", Lang));
            command.Append("," + MapColumn("P1810_4_65"));
            command.Append("," + MapColumn("P1810_4_67"));
            command.Append("," + MapColumn("P1810_4_69"));
            command.Append("," + MapColumn("P1810_4_70"));
            

            command.Append(" FROM " + MapTable("O1810_4"));
            if (id is Guid)
            {
                command.Append(" WHERE " + MapColumn("P1810_4_63") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_4_63", MapType("P1810_4_63")).Value = id;
            }
            else
            {
                command.Append(" WHERE " + MapColumn("P1810_4_64") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1810_4_64", MapType("P1810_4_64")).Value = id;
            }
            Command.CommandText = command.ToString();
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // Values are read by position, so these assignments must stay in the same order as the
            // columns appended to the SELECT above.
            DataReader.Read();
            int i = 0;
            item["P1810_4_63"] = DataReader[i++];
            item["P1810_4_64"] = DataReader[i++];
            item["P1810_4_66"] = DataReader[i++];
            item["P1810_4_65"] = DataReader[i++];
            item["P1810_4_67"] = DataReader[i++];
            item["P1810_4_69"] = DataReader[i++];
            item["P1810_4_70"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item after tagging it with |Lang| under P1810_4_68. The key is added to the
        /// caller's dictionary, so Dictionary.Add throws if the caller already supplied it.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1810_4_68", "|" + Lang + "|");
            StringBuilder sbc = new StringBuilder();
            StringBuilder sbv = new StringBuilder();
            // PrepareParameters receives both builders and item; Parameters was cleared first so
            // that nothing from an earlier call stays on Command.
            PrepareParameters(sbc, sbv, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1810_4") + "(" + sbc + ") VALUES(" + sbv + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1810_4_64 is id. It first reads the stored P1810_4_68 list and,
        /// if |Lang| is absent, adds the extended list to changes, so a stored |x| with Lang y
        /// becomes |x|y|.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_4_64", MapType("P1810_4_64")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1810_4_68") + " FROM " + MapTable("O1810_4") + " WHERE " + MapColumn("P1810_4_64") +
                "=?";
            string lang = Command.ExecuteScalar().ToString();
            // The pipes on both sides make the test match a whole entry, so y is not found in
            // |yz|.
            if (!lang.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P1810_4_68", lang + this.Lang + "|");
            }

            StringBuilder command = new StringBuilder("UPDATE " + MapTable("O1810_4") + " SET ");
            // Cleared again so the lookup's id parameter does not sit ahead of the SET parameters.
            Command.Parameters.Clear();
            PrepareParameters(command, changes);


            // OleDb binds ? markers by position, so the id parameter is added after those from
            // PrepareParameters to line up with the last ? in the WHERE clause.
            Command.Parameters.Add("@P1810_4_64", MapType("P1810_4_64")).Value = id;
            Command.CommandText = command + " WHERE " + MapColumn("P1810_4_64") +
                "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1810_4") + " WHERE " + MapColumn("P1810_4_64") +
                "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1810_4_64", MapType("P1810_4_64")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page as a DataTable. With page 3 and pageSize 10 the query asks for TOP 30,
        /// and the loop skips the first 20 rows and keeps the next 10. A pageSize of -1 turns off
        /// both TOP and skipping, so every matching row is returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1810_4_63", MapCSType("P1810_4_63"));
            dataTable.Columns.Add("P1810_4_64", MapCSType("P1810_4_64"));
            dataTable.Columns.Add("P1810_4_65", MapCSType("P1810_4_65"));
            dataTable.Columns.Add("P1810_4_67", MapCSType("P1810_4_67"));
            
            
            dataTable.Columns.Add("P1810_4_69", MapCSType("P1810_4_69"));
            dataTable.Columns.Add("P1810_4_70", MapCSType("P1810_4_70"));


            List<string> languages = new List<string>();
            // An empty Lang means all languages: each P1810_4_65 value in the table becomes its
            // own column, named P1810_4_66 followed by that value. A null Lang leaves out
            // P1810_4_66 entirely.
            if (this.Lang == string.Empty)
            {
                Command.CommandText = "SELECT " + MapColumn("P1810_4_65") + " FROM " + MapTable("O1810_4");
                
                // This reader is drained and closed before the main query runs, because both use
                // the single DataReader field.
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                    languages.Add(DataReader[0].ToString());
                DataReader.Close();

                // The languages list fixes the order of the per-language columns; the SELECT and
                // the read loop below walk the same list so that positions match.
                foreach (string lang in languages)
                {
                    dataTable.Columns.Add("P1810_4_66" + lang, MapCSType("P1810_4_66"));
                }
            }
            else if (this.Lang != null)
                dataTable.Columns.Add("P1810_4_66", MapCSType("P1810_4_66"));



			Command.Parameters.Clear();
			StringBuilder strfilter = new StringBuilder();
			// A caller condition is wrapped in parentheses and, when Lang is set, ANDed after the
			// language test, so an OR inside the condition stays grouped. Single quotes in Lang
			// are doubled for the SQL literal.
			if (!string.IsNullOrEmpty(condition))
			{
				strfilter.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang))
                    strfilter.Append("P1810_4_68 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                strfilter.Append("(" + condition + ")");
				ParseCondition(strfilter);
			}
            else if (!string.IsNullOrEmpty(Lang))
                strfilter.Append(" WHERE " + MapColumn("P1810_4_68") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");

			
			// Without a sort, rows come in ascending P1810_4_64 order, which gives the client-side
			// skipping a fixed order.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort);
			else
                sort = " ORDER BY " + MapColumn("P1810_4_64") + " ASC";


			StringBuilder command = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				command.Append(" TOP " + (page * pageSize));
			command.Append(" " + MapColumn("P1810_4_63"));
			command.Append("," + MapColumn("P1810_4_64"));
			command.Append("," + MapColumn("P1810_4_65"));
			command.Append("," + MapColumn("P1810_4_67"));
			command.Append("," + MapColumn("P1810_4_69"));
			command.Append("," + MapColumn("P1810_4_70"));

			if (this.Lang == string.Empty)
			{
				foreach (string lang in languages)
				{
					command.Append("," + MapColumn("P1810_4_66", lang));
				}
			}
			else if (this.Lang != null)
				command.Append("," + MapColumn("P1810_4_66", this.Lang));

			command.Append(" FROM " + MapTable("O1810_4"));
			command.Append(strfilter + sort);
			Command.CommandText = command.ToString();
			int recordIndex = 0, j = 0, start = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// recordIndex counts skipped rows and j counts kept rows; once j reaches pageSize,
				// reading stops.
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
				dataRow["P1810_4_63"] = DataReader[i++];
				dataRow["P1810_4_64"] = DataReader[i++];
				dataRow["P1810_4_65"] = DataReader[i++];
				dataRow["P1810_4_67"] = DataReader[i++];
				dataRow["P1810_4_69"] = DataReader[i++];
				dataRow["P1810_4_70"] = DataReader[i++];

				

				if (this.Lang == string.Empty)
				{
					foreach (string lang in languages)
					{
						dataRow["P1810_4_66" + lang] = DataReader[i++];
					}
				}
				else if (this.Lang != null)
					dataRow["P1810_4_66"] = DataReader[i++];

				dataTable.Rows.Add(dataRow);
				j++;
			}
			DataReader.Close();
			return dataTable;
        }

        /// <summary>
        /// Counts rows under the same filter List builds, so the total matches what List returns
        /// across all pages.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder strfilter = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                strfilter.Append(" WHERE ");
                if (!string.IsNullOrEmpty(Lang))
                    strfilter.Append("P1810_4_68 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                strfilter.Append("(" + condition + ")");
                ParseCondition(strfilter);
            }
            else if (!string.IsNullOrEmpty(Lang))
                strfilter.Append(" WHERE " + MapColumn("P1810_4_68") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");




            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1810_4") + strfilter;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
