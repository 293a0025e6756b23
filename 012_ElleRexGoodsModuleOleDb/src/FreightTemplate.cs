/*
 * Reads and writes rows of the table mapped from "O1856_36" over OLE DB, finding a row by its Guid
 * column P1856_36_314 or by its integer column P1856_36_315. All methods share the inherited
 * Command and DataReader, clearing parameters and resetting the text on each call. Add stamps a
 * pipe-delimited tag in P1856_36_323 with the current base.Lang, and Modify appends it when it is
 * missing. Counting and listing are limited to rows carrying that tag. Column P1856_36_316 is
 * selected through the MapColumn overload that takes base.Lang, and only Get also returns
 * P1856_36_347.
 */
namespace ElleRex.GoodsModule.OleDb
{
    using CalbeRio;
    using ElleRex.GoodsModule.Dal;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;

    public class FreightTemplate : OleDbBase, IFreightTemplate, IDalBase
    {
        /// <summary>
        /// Returns the integer key for a Guid, or 0 when ExecuteScalar finds no row. The cast needs
        /// the value to come back as a boxed Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1856_36_314", base.MapType("P1856_36_314")).Value = guid;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1856_36_315") + " FROM " + base.MapTable("O1856_36") + " WHERE " + base.MapColumn("P1856_36_314") + "=?";
            object obj2 = base.Command.ExecuteScalar();
            if (obj2 == null)
            {
                return 0;
            }
            return (int) obj2;
        }

        /// <summary>
        /// Returns the Guid for an integer key, or Guid.Empty when no row carries that P1856_36_315
        /// value.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1856_36_315", base.MapType("P1856_36_315")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1856_36_314") + " FROM " + base.MapTable("O1856_36") + " WHERE " + base.MapColumn("P1856_36_315") + "=?";
            object obj2 = base.Command.ExecuteScalar();
            if (obj2 == null)
            {
                return Guid.Empty;
            }
            return (Guid) obj2;
        }

        public void Add(Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            // Replaces whatever the caller set with "|" + base.Lang + "|", changing the caller's
            // dictionary. This is the tag the LIKE filters below search for.
            item["P1856_36_323"] = "|" + base.Lang + "|";
            StringBuilder key = new StringBuilder();
            StringBuilder builder2 = new StringBuilder();
            // Turns item into the column list and the value list that the INSERT text wraps.
            base.PrepareParameters(key, builder2, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1856_36") + "(" + key + ") VALUES(" + builder2 + ")";
            base.Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            base.Command.Parameters.Clear();
            // Clears first so only this id is bound to the single positional ? in the DELETE.
            base.Command.Parameters.Add("@P1856_36_315", base.MapType("P1856_36_315")).Value = id;
            StringBuilder builder = new StringBuilder("DELETE FROM " + base.MapTable("O1856_36") + " WHERE " + base.MapColumn("P1856_36_315") + "=?");
            base.Command.CommandText = builder.ToString();
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// A Guid id filters on P1856_36_314 and any other value on P1856_36_315. Returns null on
        /// no match, else ten values keyed by unmapped column names.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            StringBuilder builder = new StringBuilder("SELECT TOP 1");
            builder.Append(" " + base.MapColumn("P1856_36_314"));
            builder.Append("," + base.MapColumn("P1856_36_315"));
            builder.Append("," + base.MapColumn("P1856_36_316", base.Lang));
            builder.Append("," + base.MapColumn("P1856_36_347"));
            builder.Append("," + base.MapColumn("P1856_36_317"));
            builder.Append("," + base.MapColumn("P1856_36_318"));
            builder.Append("," + base.MapColumn("P1856_36_319"));
            builder.Append("," + base.MapColumn("P1856_36_320"));
            builder.Append("," + base.MapColumn("P1856_36_321"));
            builder.Append("," + base.MapColumn("P1856_36_322"));
            builder.Append(" FROM " + base.MapTable("O1856_36"));
            if (id is Guid)
            {
                builder.Append(" WHERE " + base.MapColumn("P1856_36_314") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1856_36_314", base.MapType("P1856_36_314")).Value = id;
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1856_36_315") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1856_36_315", base.MapType("P1856_36_315")).Value = id;
            }
            base.Command.CommandText = builder.ToString();
            base.DataReader = base.Command.ExecuteReader();
            // Returns null when nothing matches, closing the reader first so the shared DataReader
            // is not left open.
            if (!base.DataReader.HasRows)
            {
                base.DataReader.Close();
                return null;
            }
            base.DataReader.Read();
            // Values are taken by position in SELECT order, so P1856_36_347 is read fourth,
            // between P1856_36_316 and P1856_36_317. Reordering either list shifts every later
            // value into the wrong key.
            int num = 0;
            dictionary["P1856_36_314"] = base.DataReader[num++];
            dictionary["P1856_36_315"] = base.DataReader[num++];
            dictionary["P1856_36_316"] = base.DataReader[num++];
            dictionary["P1856_36_347"] = base.DataReader[num++];
            dictionary["P1856_36_317"] = base.DataReader[num++];
            dictionary["P1856_36_318"] = base.DataReader[num++];
            dictionary["P1856_36_319"] = base.DataReader[num++];
            dictionary["P1856_36_320"] = base.DataReader[num++];
            dictionary["P1856_36_321"] = base.DataReader[num++];
            dictionary["P1856_36_322"] = base.DataReader[num++];
            base.DataReader.Close();
            return dictionary;
        }

        /// <summary>
        /// Counts the rows whose P1856_36_323 tag contains the current base.Lang, ANDed with
        /// condition when one is given.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1856_36_323 LIKE '%|" + base.Lang + "|%' AND ");
                // Wrapping condition in parentheses keeps its own OR terms under the tag filter
                // before ParseCondition rewrites the text.
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1856_36_323") + " LIKE '%|" + base.Lang + "|%'");
            }
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1856_36") + builder;
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        /// <summary>
        /// Pages by asking for TOP page*pageSize rows and discarding the first (page-1)*pageSize,
        /// e.g. page 2 and pageSize 5 give TOP 10, skip 5 and keep rows 6 to 10. The DataTable has
        /// nine columns, so P1856_36_347 is neither selected nor returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataRow row;
            DataTable dt = new DataTable();
            dt.Columns.Add("P1856_36_314", base.MapCSType("P1856_36_314"));
            dt.Columns.Add("P1856_36_315", base.MapCSType("P1856_36_315"));
            dt.Columns.Add("P1856_36_316", base.MapCSType("P1856_36_316"));
            dt.Columns.Add("P1856_36_317", base.MapCSType("P1856_36_317"));
            dt.Columns.Add("P1856_36_318", base.MapCSType("P1856_36_318"));
            dt.Columns.Add("P1856_36_319", base.MapCSType("P1856_36_319"));
            dt.Columns.Add("P1856_36_320", base.MapCSType("P1856_36_320"));
            dt.Columns.Add("P1856_36_321", base.MapCSType("P1856_36_321"));
            dt.Columns.Add("P1856_36_322", base.MapCSType("P1856_36_322"));
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1856_36_323 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1856_36_323") + " LIKE '%|" + base.Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + base.ParseSort(sort, "");
            }
            else
            {
                // The default order is P1856_36_315 descending.
                sort = " ORDER BY " + base.MapColumn("P1856_36_315") + " DESC";
            }
            StringBuilder builder2 = new StringBuilder("SELECT");
            // Skips TOP when page or pageSize is zero or negative, so the full filtered set is
            // read.
            if ((page > 0) && (pageSize > 0))
            {
                builder2.Append(" TOP " + (page * pageSize));
            }
            builder2.Append(" " + base.MapColumn("P1856_36_314"));
            builder2.Append("," + base.MapColumn("P1856_36_315"));
            builder2.Append("," + base.MapColumn("P1856_36_316", base.Lang));
            builder2.Append("," + base.MapColumn("P1856_36_317"));
            builder2.Append("," + base.MapColumn("P1856_36_318"));
            builder2.Append("," + base.MapColumn("P1856_36_319"));
            builder2.Append("," + base.MapColumn("P1856_36_320"));
            builder2.Append("," + base.MapColumn("P1856_36_321"));
            builder2.Append("," + base.MapColumn("P1856_36_322"));
            builder2.Append(" FROM " + base.MapTable("O1856_36"));
            builder2.Append(builder + sort);
            base.Command.CommandText = builder2.ToString();
            int num = 0;
            int num2 = 0;
            int num3 = (page - 1) * pageSize;
            for (base.DataReader = base.Command.ExecuteReader(); base.DataReader.Read(); )
            {
                // When pageSize is -1, no rows are skipped and there is no stop, so all matches
                // are kept. Otherwise rows before num3 are skipped, and reading ends once num2
                // reaches pageSize.
                if (pageSize != -1)
                {
                    if (num < num3)
                    {
                        num++;
                        continue;
                    }
                    if (num2 == pageSize)
                    {
                        break;
                    }
                }
                row = dt.NewRow();
                int num4 = 0;
                // The nine reads follow the SELECT order above, one position per column.
                row["P1856_36_314"] = base.DataReader[num4++];
                row["P1856_36_315"] = base.DataReader[num4++];
                row["P1856_36_316"] = base.DataReader[num4++];
                row["P1856_36_317"] = base.DataReader[num4++];
                row["P1856_36_318"] = base.DataReader[num4++];
                row["P1856_36_319"] = base.DataReader[num4++];
                row["P1856_36_320"] = base.DataReader[num4++];
                row["P1856_36_321"] = base.DataReader[num4++];
                row["P1856_36_322"] = base.DataReader[num4++];
                dt.Rows.Add(row);
                num2++;
            }
            base.DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Applies changes to the row whose P1856_36_315 equals id, and adds the current base.Lang
        /// to its tag if it is missing.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1856_36_315", base.MapType("P1856_36_315")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1856_36_323") + " FROM " + base.MapTable("O1856_36") + " WHERE " + base.MapColumn("P1856_36_315") + "=?";
            string str = base.Command.ExecuteScalar().ToString();
            // Appends base.Lang plus a closing pipe to the stored tag, e.g. "|x|" becomes "|x|y|".
            // changes must not already contain P1856_36_323 here, since Dictionary.Add throws on a
            // duplicate key.
            if (!str.Contains("|" + base.Lang + "|"))
            {
                changes.Add("P1856_36_323", str + base.Lang + "|");
            }
            StringBuilder builder = new StringBuilder("UPDATE " + base.MapTable("O1856_36") + " SET ");
            // Clears the lookup parameter and adds the id only after the SET parameters, because
            // OLE DB binds ? by order and the WHERE placeholder comes last in the text.
            base.Command.Parameters.Clear();
            base.PrepareParameters(builder, changes);
            base.Command.Parameters.Add("@P1856_36_315", base.MapType("P1856_36_315")).Value = id;
            builder.Append(" WHERE " + base.MapColumn("P1856_36_315") + "=?");
            base.Command.CommandText = builder.ToString();
            base.Command.ExecuteNonQuery();
        }
    }
}
