/*
 * Reads and writes staff records in one table through the OleDb command and data reader inherited
 * from OleDbBase, turning logical keys into real names with MapTable, MapColumn and MapType. Each
 * record has two keys: a Guid in P1848_5_24 and an integer in P1848_5_25. The two lookup methods
 * convert one key into the other, and Get accepts either key. P1848_5_58 holds a pipe-delimited
 * list of Lang values. Add sets it, Modify appends the current Lang when it is missing, and List
 * and GetRecordCount return only rows whose list contains the current Lang. Every method clears
 * and refills the shared command's parameters and text, so each call must finish before the next
 * one starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CalbeRio;
using ElleRex.StaffModule.Dal;

namespace ElleRex.StaffModule.OleDb
{
	/// <summary>
	/// 数据类：Staff。
	/// </summary>
	public class Staff : OleDbBase, IStaff
	{
		#region IStaff 成员


		/// <summary>
		/// Parameters are bound by position, because OleDb matches the single ? in the WHERE clause
		/// to the first parameter and ignores its name.
		/// </summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
            this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1848_5_24", MapType("P1848_5_24")).Value = guid;
            this.Command.CommandText = "SELECT "+MapColumn("P1848_5_25")+" FROM "+MapTable("O1848_5")+" WHERE "+MapColumn("P1848_5_24")+"=?";

            object result = this.Command.ExecuteScalar();

            // ExecuteScalar returns null when no row matches, so 0 means "not found". Otherwise
            // the value is cast directly to int.
            if (result == null) return 0; return (int)result;
		}

		public System.Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1848_5_25", MapType("P1848_5_25")).Value = id;
			
            this.Command.CommandText = "SELECT "+MapColumn("P1848_5_24")+" FROM "+MapTable("O1848_5")+" WHERE "+MapColumn("P1848_5_25")+"=?";

            object result = this.Command.ExecuteScalar();

            // When no row has this integer key, Guid.Empty is returned. Otherwise the stored value
            // is cast to Guid.
            if (result == null) return Guid.Empty; return (Guid)result;
		}

		/// <summary>
		/// Returns one record as a dictionary keyed by logical column names, or null when no row
		/// matches. Either key type may be passed.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + this.MapColumn("P1848_5_24"));
			sb.Append("," + this.MapColumn("P1848_5_25"));
			sb.Append("," + this.MapColumn("P1848_5_26"));
			sb.Append("," + this.MapColumn("P1848_5_27"));
			sb.Append("," + this.MapColumn("P1848_5_59"));
			sb.Append("," + this.MapColumn("P1848_5_28"));
			sb.Append("," + this.MapColumn("P1848_5_29"));
			sb.Append("," + this.MapColumn("P1848_5_30"));
			sb.Append("," + this.MapColumn("P1848_5_31"));
			sb.Append("," + this.MapColumn("P1848_5_32"));
			sb.Append("," + this.MapColumn("P1848_5_33"));
			sb.Append("," + this.MapColumn("P1848_5_34"));
			sb.Append("," + this.MapColumn("P1848_5_35"));
			sb.Append("," + this.MapColumn("P1848_5_36"));
			sb.Append("," + this.MapColumn("P1848_5_37"));
			sb.Append("," + this.MapColumn("P1848_5_38"));
			sb.Append("," + this.MapColumn("P1848_5_39"));
			sb.Append("," + this.MapColumn("P1848_5_40"));
			sb.Append("," + this.MapColumn("P1848_5_41"));
			sb.Append("," + this.MapColumn("P1848_5_42"));
			sb.Append("," + this.MapColumn("P1848_5_43"));
			sb.Append("," + this.MapColumn("P1848_5_44"));
			sb.Append("," + this.MapColumn("P1848_5_45"));
			sb.Append("," + this.MapColumn("P1848_5_46"));
			sb.Append("," + this.MapColumn("P1848_5_47"));
			sb.Append("," + this.MapColumn("P1848_5_48"));
			sb.Append("," + this.MapColumn("P1848_5_49"));
			sb.Append("," + this.MapColumn("P1848_5_50"));
			sb.Append("," + this.MapColumn("P1848_5_51"));
			sb.Append("," + this.MapColumn("P1848_5_52"));
			sb.Append("," + this.MapColumn("P1848_5_53"));
			sb.Append("," + this.MapColumn("P1848_5_54"));
			sb.Append("," + this.MapColumn("P1848_5_55"));
			sb.Append("," + this.MapColumn("P1848_5_56"));
			sb.Append("," + this.MapColumn("P1848_5_57"));
			sb.Append(" FROM " + this.MapTable("O1848_5"));

			// A Guid argument is matched against P1848_5_24. Any other value, such as a boxed int,
			// is matched against the integer key P1848_5_25.
			if (id is Guid)
			{
				sb.Append(" WHERE " + this.MapColumn("P1848_5_24") + "=?");

				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1848_5_24", MapType("P1848_5_24")).Value = id;
			}
			else
			{
				sb.Append(" WHERE " + this.MapColumn("P1848_5_25") + "=?");

				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1848_5_25", MapType("P1848_5_25")).Value = id;
			}

			this.Command.CommandText = sb.ToString();
			// The reader is kept in the shared DataReader field, so it must be closed before this
			// command runs again. Both return paths below close it.
			this.DataReader = this.Command.ExecuteReader();

			// The reader is closed before returning null, so a later call on the same command is
			// not blocked by an open reader.
			if (!this.DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}

			this.DataReader.Read();

			// Values are read by ordinal, so i must follow the exact order of the SELECT list
			// above. P1848_5_59 comes right after P1848_5_27, not at the end. If a column is added
			// or moved, both lists must be changed together.
			int i = 0;

			item["P1848_5_24"] = this.DataReader[i++];
			item["P1848_5_25"] = this.DataReader[i++];
			// Only columns 26, 31, 34, 35, 50, 52 and 55 turn a database null into Guid.Empty.
			// Every other column keeps DBNull.Value in the dictionary.
			item["P1848_5_26"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_27"] = this.DataReader[i++];
			item["P1848_5_59"] = this.DataReader[i++];
			item["P1848_5_28"] = this.DataReader[i++];
			item["P1848_5_29"] = this.DataReader[i++];
			item["P1848_5_30"] = this.DataReader[i++];
			item["P1848_5_31"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_32"] = this.DataReader[i++];
			item["P1848_5_33"] = this.DataReader[i++];
			item["P1848_5_34"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_35"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_36"] = this.DataReader[i++];
			item["P1848_5_37"] = this.DataReader[i++];
			item["P1848_5_38"] = this.DataReader[i++];
			item["P1848_5_39"] = this.DataReader[i++];
			item["P1848_5_40"] = this.DataReader[i++];
			item["P1848_5_41"] = this.DataReader[i++];
			item["P1848_5_42"] = this.DataReader[i++];
			item["P1848_5_43"] = this.DataReader[i++];
			item["P1848_5_44"] = this.DataReader[i++];
			item["P1848_5_45"] = this.DataReader[i++];
			item["P1848_5_46"] = this.DataReader[i++];
			item["P1848_5_47"] = this.DataReader[i++];
			item["P1848_5_48"] = this.DataReader[i++];
			item["P1848_5_49"] = this.DataReader[i++];
			item["P1848_5_50"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_51"] = this.DataReader[i++];
			item["P1848_5_52"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_53"] = this.DataReader[i++];
			item["P1848_5_54"] = this.DataReader[i++];
			item["P1848_5_55"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
			i++;
			item["P1848_5_56"] = this.DataReader[i++];
			item["P1848_5_57"] = this.DataReader[i++];

			this.DataReader.Close();

			return item;
		}

		/// <summary>
		/// The caller's dictionary is changed: the language list entry is added to it. If item
		/// already contains P1848_5_58, Dictionary.Add throws before any SQL runs.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
            this.Command.Parameters.Clear();
            // The new row starts with only the current language. For example, Lang "zh" gives
            // "|zh|". The surrounding pipes let a LIKE '%|zh|%' match one whole entry.
            item.Add("P1848_5_58","|" + this.Lang + "|");
            StringBuilder outSql = new StringBuilder();
            StringBuilder values = new StringBuilder();
            this.Command.Parameters.Clear();
            // outSql and values start empty. They become the column list and the VALUES list of
            // the INSERT, and the parameters are added to the command in the same order as the
            // placeholders.
            this.PrepareParameters(outSql, values, item);

            this.Command.CommandText = "INSERT INTO " + MapTable("O1848_5") + "(" + outSql + ") VALUES(" + values + ")";

            this.Command.ExecuteNonQuery();

		}


        /// <summary>
        /// Runs two statements on the shared command. The first reads the row's language list, and
        /// the second runs the UPDATE built from changes.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1848_5_25", MapType("P1848_5_25")).Value = id;
            this.Command.CommandText = "SELECT " + MapColumn("P1848_5_58") + " FROM " + MapTable("O1848_5") + " WHERE " + MapColumn("P1848_5_25") + "=?";

            // The id must exist. With no matching row, ExecuteScalar returns null and the ToString
            // call throws before any update.
            string langs = this.Command.ExecuteScalar().ToString(); 
            // Appends the current language without a leading pipe, because the stored list already
            // ends in one. For example, "|zh|" with Lang "en" becomes "|zh|en|". If changes
            // already holds P1848_5_58 and the language is missing, Add throws.
            if(!langs.Contains("|"+this.Lang+"|")) changes.Add("P1848_5_58", langs + this.Lang + "|");

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1848_5") + " SET ");
            this.Command.Parameters.Clear();
            // The SET parameters are added first and the id parameter after them. This order
            // matches the placeholders, with the WHERE ? last, which positional OleDb binding
            // needs.
            this.PrepareParameters(sql, changes);
			this.Command.Parameters.Add("@P1848_5_25", MapType("P1848_5_25")).Value = id;
			sql.Append(" WHERE " + this.MapColumn("P1848_5_25") + "=?");

            this.Command.CommandText = sql.ToString();
            this.Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            this.Command.Parameters.Clear();
			// A single positional parameter matches the one ? in the DELETE's WHERE clause.
			this.Command.Parameters.Add("@P1848_5_25", MapType("P1848_5_25")).Value = id;

			this.Command.CommandText = "DELETE FROM " + this.MapTable("O1848_5") + " WHERE "
				+ this.MapColumn("P1848_5_25") + "=?";

			this.Command.ExecuteNonQuery();
        }


        /// <summary>
        /// Returns one page of records as a DataTable whose column names are the logical keys, not
        /// the mapped names. Column types come from MapCSType. page starts at 1.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();

			table.Columns.Add("P1848_5_24", this.MapCSType("P1848_5_24"));
			table.Columns.Add("P1848_5_25", this.MapCSType("P1848_5_25"));
			table.Columns.Add("P1848_5_26", this.MapCSType("P1848_5_26"));
			table.Columns.Add("P1848_5_27", this.MapCSType("P1848_5_27"));
			table.Columns.Add("P1848_5_59", this.MapCSType("P1848_5_59"));
			table.Columns.Add("P1848_5_28", this.MapCSType("P1848_5_28"));
			table.Columns.Add("P1848_5_29", this.MapCSType("P1848_5_29"));
			table.Columns.Add("P1848_5_30", this.MapCSType("P1848_5_30"));
			table.Columns.Add("P1848_5_31", this.MapCSType("P1848_5_31"));
			table.Columns.Add("P1848_5_32", this.MapCSType("P1848_5_32"));
			table.Columns.Add("P1848_5_33", this.MapCSType("P1848_5_33"));
			table.Columns.Add("P1848_5_34", this.MapCSType("P1848_5_34"));
			table.Columns.Add("P1848_5_35", this.MapCSType("P1848_5_35"));
			table.Columns.Add("P1848_5_36", this.MapCSType("P1848_5_36"));
			table.Columns.Add("P1848_5_37", this.MapCSType("P1848_5_37"));
			table.Columns.Add("P1848_5_38", this.MapCSType("P1848_5_38"));
			table.Columns.Add("P1848_5_39", this.MapCSType("P1848_5_39"));
			table.Columns.Add("P1848_5_40", this.MapCSType("P1848_5_40"));
			table.Columns.Add("P1848_5_41", this.MapCSType("P1848_5_41"));
			table.Columns.Add("P1848_5_42", this.MapCSType("P1848_5_42"));
			table.Columns.Add("P1848_5_43", this.MapCSType("P1848_5_43"));
			table.Columns.Add("P1848_5_44", this.MapCSType("P1848_5_44"));
			table.Columns.Add("P1848_5_45", this.MapCSType("P1848_5_45"));
			table.Columns.Add("P1848_5_46", this.MapCSType("P1848_5_46"));
			table.Columns.Add("P1848_5_47", this.MapCSType("P1848_5_47"));
			table.Columns.Add("P1848_5_48", this.MapCSType("P1848_5_48"));
			table.Columns.Add("P1848_5_49", this.MapCSType("P1848_5_49"));
			table.Columns.Add("P1848_5_50", this.MapCSType("P1848_5_50"));
			table.Columns.Add("P1848_5_51", this.MapCSType("P1848_5_51"));
			table.Columns.Add("P1848_5_52", this.MapCSType("P1848_5_52"));
			table.Columns.Add("P1848_5_53", this.MapCSType("P1848_5_53"));
			table.Columns.Add("P1848_5_54", this.MapCSType("P1848_5_54"));
			table.Columns.Add("P1848_5_55", this.MapCSType("P1848_5_55"));
			table.Columns.Add("P1848_5_56", this.MapCSType("P1848_5_56"));
			table.Columns.Add("P1848_5_57", this.MapCSType("P1848_5_57"));

			this.Command.Parameters.Clear();

			StringBuilder sb = new StringBuilder();

			// The caller's condition is joined to the language filter with AND inside parentheses,
			// and ParseCondition then runs over the whole WHERE text in sb. Lang is written
			// straight into the LIKE pattern instead of being bound as a parameter.
			if (!string.IsNullOrEmpty(condition))
			{
				sb.Append(" WHERE P1848_5_58 LIKE '%|"+this.Lang+"|%' AND ");
                sb.Append("(" + condition + ")");

                this.ParseCondition(sb, "");
			}else
            {
                sb.Append(" WHERE " + this.MapColumn("P1848_5_58") + " LIKE '%|" + this.Lang + "|%'");
            }

			// With no sort given, newest first by the integer key.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + this.ParseSort(sort, "");
			else
				sort = " ORDER BY " + this.MapColumn("P1848_5_25") + " DESC";

			StringBuilder sb1 = new StringBuilder("SELECT");

			// TOP fetches every row up to the end of the requested page. For example, page 3 with
			// pageSize 20 gives TOP 60, and the loop below skips the first 40 rows. If page or
			// pageSize is 0 or less, no TOP is added.
			if (page > 0 && pageSize > 0)
				sb1.Append(" TOP " + (page * pageSize));
			sb1.Append(" " + this.MapColumn("P1848_5_24"));
			sb1.Append("," + this.MapColumn("P1848_5_25"));
			sb1.Append("," + this.MapColumn("P1848_5_26"));
			sb1.Append("," + this.MapColumn("P1848_5_27"));
			sb1.Append("," + this.MapColumn("P1848_5_59"));
			sb1.Append("," + this.MapColumn("P1848_5_28"));
			sb1.Append("," + this.MapColumn("P1848_5_29"));
			sb1.Append("," + this.MapColumn("P1848_5_30"));
			sb1.Append("," + this.MapColumn("P1848_5_31"));
			sb1.Append("," + this.MapColumn("P1848_5_32"));
			sb1.Append("," + this.MapColumn("P1848_5_33"));
			sb1.Append("," + this.MapColumn("P1848_5_34"));
			sb1.Append("," + this.MapColumn("P1848_5_35"));
			sb1.Append("," + this.MapColumn("P1848_5_36"));
			sb1.Append("," + this.MapColumn("P1848_5_37"));
			sb1.Append("," + this.MapColumn("P1848_5_38"));
			sb1.Append("," + this.MapColumn("P1848_5_39"));
			sb1.Append("," + this.MapColumn("P1848_5_40"));
			sb1.Append("," + this.MapColumn("P1848_5_41"));
			sb1.Append("," + this.MapColumn("P1848_5_42"));
			sb1.Append("," + this.MapColumn("P1848_5_43"));
			sb1.Append("," + this.MapColumn("P1848_5_44"));
			sb1.Append("," + this.MapColumn("P1848_5_45"));
			sb1.Append("," + this.MapColumn("P1848_5_46"));
			sb1.Append("," + this.MapColumn("P1848_5_47"));
			sb1.Append("," + this.MapColumn("P1848_5_48"));
			sb1.Append("," + this.MapColumn("P1848_5_49"));
			sb1.Append("," + this.MapColumn("P1848_5_50"));
			sb1.Append("," + this.MapColumn("P1848_5_51"));
			sb1.Append("," + this.MapColumn("P1848_5_52"));
			sb1.Append("," + this.MapColumn("P1848_5_53"));
			sb1.Append("," + this.MapColumn("P1848_5_54"));
			sb1.Append("," + this.MapColumn("P1848_5_55"));
			sb1.Append("," + this.MapColumn("P1848_5_56"));
			sb1.Append("," + this.MapColumn("P1848_5_57"));
			sb1.Append(" FROM " + this.MapTable("O1848_5"));
			// sb holds the WHERE clause and sort holds the ORDER BY clause, so the statement is
			// SELECT list, FROM, WHERE, ORDER BY.
			sb1.Append(sb + sort);

			this.Command.CommandText = sb1.ToString();

			int count = 0;

			int records = 0;

			// Number of leading rows to skip. Page 3 with pageSize 20 gives 40.
			int start = (page - 1) * pageSize;

			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// A pageSize of -1 turns off skipping and stopping, so every row that matches the
				// filter goes into the table.
				if (pageSize != -1)
				{
					// Rows before start are skipped. Once pageSize rows have been added, the loop
					// stops. With page 0, start is negative, so nothing is skipped.
					if (count < start)
					{
						count++;
						continue;
					}
					else if (records == pageSize)
						break;
				}

				DataRow row = table.NewRow();

				// Uses the same ordinal order and null-to-Guid.Empty handling as Get. Both follow
				// the SELECT list built above.
				int i = 0;

				row["P1848_5_24"] = this.DataReader[i++];
				row["P1848_5_25"] = this.DataReader[i++];
				row["P1848_5_26"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_27"] = this.DataReader[i++];
				row["P1848_5_59"] = this.DataReader[i++];
				row["P1848_5_28"] = this.DataReader[i++];
				row["P1848_5_29"] = this.DataReader[i++];
				row["P1848_5_30"] = this.DataReader[i++];
				row["P1848_5_31"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_32"] = this.DataReader[i++];
				row["P1848_5_33"] = this.DataReader[i++];
				row["P1848_5_34"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_35"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_36"] = this.DataReader[i++];
				row["P1848_5_37"] = this.DataReader[i++];
				row["P1848_5_38"] = this.DataReader[i++];
				row["P1848_5_39"] = this.DataReader[i++];
				row["P1848_5_40"] = this.DataReader[i++];
				row["P1848_5_41"] = this.DataReader[i++];
				row["P1848_5_42"] = this.DataReader[i++];
				row["P1848_5_43"] = this.DataReader[i++];
				row["P1848_5_44"] = this.DataReader[i++];
				row["P1848_5_45"] = this.DataReader[i++];
				row["P1848_5_46"] = this.DataReader[i++];
				row["P1848_5_47"] = this.DataReader[i++];
				row["P1848_5_48"] = this.DataReader[i++];
				row["P1848_5_49"] = this.DataReader[i++];
				row["P1848_5_50"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_51"] = this.DataReader[i++];
				row["P1848_5_52"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_53"] = this.DataReader[i++];
				row["P1848_5_54"] = this.DataReader[i++];
				row["P1848_5_55"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
				i++;
				row["P1848_5_56"] = this.DataReader[i++];
				row["P1848_5_57"] = this.DataReader[i++];

				table.Rows.Add(row);

				records++;
			}

			// Closed so that the shared command can run again.
			this.DataReader.Close();

			return table;
        }


        /// <summary>
        /// Builds the same WHERE clause as List, including the language filter, so the count
        /// matches the rows List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();

			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(condition))
			{
				sb.Append(" WHERE P1848_5_58 LIKE '%|" + this.Lang + "|%' AND ");
				sb.Append("(" + condition + ")");

				this.ParseCondition(sb, "");
			}else
            {
                sb.Append(" WHERE " + this.MapColumn("P1848_5_58") + " LIKE '%|" + this.Lang + "|%'");
            }

			this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1848_5") + sb;

			// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(this.Command.ExecuteScalar());
        }
		#endregion
    }
}
