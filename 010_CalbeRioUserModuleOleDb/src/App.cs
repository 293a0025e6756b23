/*
 * Reads and writes rows of the table mapped from O1580_8. It uses the Command and DataReader
 * inherited from OleDbBase, builds SQL text from MapTable/MapColumn names and binds values as
 * positional ? parameters. Every method clears the shared parameter collection first, because
 * OleDb binds by position and leftovers from an earlier call would shift every value. Rows have
 * two keys: P1580_8_61 holds a Guid and P1580_8_62 an int, and GetInnerIDFromGuid and
 * GetGuidFromInnerID translate between them. Add and Modify keep a pipe-delimited language list in
 * P1580_8_74, and List and GetRecordCount return only rows whose list contains |Lang|.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.OleDb
{
    public class App : OleDbBase, IApp
    {
        #region IApp 成员

        /// <summary>
        /// Looks up the int key for a Guid. ExecuteScalar yields null when no row matches, and that
        /// is returned as 0, so callers see 0 for an unknown Guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_8_61", MapType("P1580_8_61")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1580_8_62") + " FROM " + MapTable("O1580_8") + " WHERE " + MapColumn("P1580_8_61") + "=?";
            object id = Command.ExecuteScalar();
            return id == null ? 0 : (int)id;
        }

        /// <summary>
        /// The reverse of GetInnerIDFromGuid: a missing row gives Guid.Empty. The id is bound with
        /// the int key column's mapped type, whatever object is passed.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_8_62", MapType("P1580_8_62")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_8_61") + " FROM " + MapTable("O1580_8") + " WHERE " + MapColumn("P1580_8_62") + "=?";
            object o = Command.ExecuteScalar();
            return o == null ? Guid.Empty : (Guid)o;
        }

        /// <summary>
        /// Fetches one row as a dictionary keyed by the unmapped column names, or returns null when
        /// nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1580_8_61"));
            sb.Append("," + MapColumn("P1580_8_62"));
            sb.Append("," + MapColumn("P1580_8_65", Lang));
            sb.Append("," + MapColumn("P1580_8_210"));
            sb.Append("," + MapColumn("P1580_8_67"));
            sb.Append("," + MapColumn("P1580_8_221"));
            sb.Append("," + MapColumn("P1580_8_68", Lang));
            sb.Append("," + MapColumn("P1580_8_69"));
            sb.Append("," + MapColumn("P1580_8_70"));
            sb.Append("," + MapColumn("P1580_8_71"));
            sb.Append("," + MapColumn("P1580_8_72"));
            sb.Append("," + MapColumn("P1580_8_73"));
            sb.Append(" FROM " + MapTable("O1580_8"));
            // A Guid argument is matched against P1580_8_61 and any other value against the int
            // key P1580_8_62, so the same row can be reached by either key.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1580_8_61") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_8_61", MapType("P1580_8_61")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1580_8_62") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_8_62", MapType("P1580_8_62")).Value = id;
            }

            Command.CommandText = sb.ToString();

            // DataReader is a field of the base class. It is closed on both return paths, so the
            // next call on the shared Command starts with no open reader.
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position, so this order must stay identical to the SELECT list
            // above; adding a column means changing both.
            int i = 0;
            item["P1580_8_61"] = DataReader[i++];
            item["P1580_8_62"] = DataReader[i++];
            item["P1580_8_65"] = DataReader[i++];
            item["P1580_8_210"] = DataReader[i++];
            item["P1580_8_67"] = DataReader[i++];
            item["P1580_8_221"] = DataReader[i++];
            item["P1580_8_68"] = DataReader[i++];
            item["P1580_8_69"] = DataReader[i++];
            item["P1580_8_70"] = DataReader[i++];
            // A database NULL in this column becomes Guid.Empty, so callers get a Guid instead of
            // DBNull.
            item["P1580_8_71"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i];
            i++;
            item["P1580_8_72"] = DataReader[i++];
            item["P1580_8_73"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a new row from the column/value pairs in item. The caller's dictionary is
        /// changed: the language list is added to it, and Dictionary.Add throws if item already
        /// holds P1580_8_74.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // The new row lists only the current language between pipes, e.g. Lang "en" gives
            // "|en|".
            item.Add("P1580_8_74", "|" + Lang + "|");

            #region 创建Command

            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills the column and value lists and adds the parameters, which is
            // why the collection is cleared just before it.
            PrepareParameters(sbColumn, sbValue, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1580_8") + "(" + sbColumn + ") VALUES(" + sbValue + ")";
            #endregion

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with int key id from changes, first making sure that row's language list
        /// includes the current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_8_62", MapType("P1580_8_62")).Value = id;
            //取已有语言
            Command.CommandText = "SELECT " + MapColumn("P1580_8_74") + " FROM " + MapTable("O1580_8") + " WHERE " + MapColumn("P1580_8_62") + "=?";
            // Reads the row's current language list before the parameters are cleared for the
            // UPDATE.
            string laHave = Command.ExecuteScalar().ToString();
            //如果不包含，添加
            if (!laHave.Contains("|" + Lang + "|"))
            {
                // Appends Lang and a closing pipe, e.g. "|en|" with Lang "fr" becomes "|en|fr|".
                // The key goes into the caller's changes, and Dictionary.Add throws if it is
                // already there.
                changes.Add("P1580_8_74", laHave + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1580_8") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The key parameter is added after PrepareParameters because its ? comes last in the
            // statement, after every SET placeholder; OleDb matches parameters by order, not by
            // name.
            Command.Parameters.Add("@P1580_8_62", MapType("P1580_8_62")).Value = id;
            sb.Append(" WHERE " + MapColumn("P1580_8_62") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by the int key; the number of affected rows is not checked.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_8_62", MapType("P1580_8_62")).Value = id;
            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1580_8") + " WHERE " + MapColumn("P1580_8_62") + "=?");
            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows as a DataTable whose columns carry the unmapped names and the
        /// types from MapCSType. page counts from 1, and a pageSize of -1 turns off both row
        /// skipping and the page limit.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_8_61", MapCSType("P1580_8_61"));
            dt.Columns.Add("P1580_8_62", MapCSType("P1580_8_62"));
            dt.Columns.Add("P1580_8_65", MapCSType("P1580_8_65"));
            dt.Columns.Add("P1580_8_210", MapCSType("P1580_8_210"));
            dt.Columns.Add("P1580_8_67", MapCSType("P1580_8_67"));
            dt.Columns.Add("P1580_8_221", MapCSType("P1580_8_221"));
            dt.Columns.Add("P1580_8_68", MapCSType("P1580_8_68"));
            dt.Columns.Add("P1580_8_69", MapCSType("P1580_8_69"));
            dt.Columns.Add("P1580_8_70", MapCSType("P1580_8_70"));
            dt.Columns.Add("P1580_8_71", MapCSType("P1580_8_71"));
            dt.Columns.Add("P1580_8_72", MapCSType("P1580_8_72"));
            dt.Columns.Add("P1580_8_73", MapCSType("P1580_8_73"));


            Command.Parameters.Clear();
            string tablePre = string.Empty, tableLate = string.Empty;
            StringBuilder

 additional = new StringBuilder();
            //生成条件语句
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is ANDed after the language filter and wrapped in
                // parentheses, so an OR inside it stays within the filter. Lang's single quotes
                // are doubled because it is inlined as a string literal; a null Lang gives the
                // pattern '%||%'.
                additional.Append(" WHERE P1580_8_74 LIKE '%|" + (Lang ?? string.Empty).Replace("'", "''") + "|%' AND ");
                additional.Append("(" + condition + ")");
                ParseCondition(additional, "");
            }
            else
            {
                //先加上Language
                additional.Append(" WHERE " + MapColumn("P1580_8_74") + " LIKE '%|" + (Lang ?? string.Empty).Replace("'", "''") + "|%'");
            }
            //排序语句
            if (!string.IsNullOrEmpty(sort))
            {
                // Without a sort argument, rows come in descending int-key order, and that order
                // also decides which rows fall on each page.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else sort = " ORDER BY " + MapColumn("P1580_8_62") + " DESC";

            //加入所需字段
            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                // Fetches only as many rows as reach the end of the requested page, e.g. page 3
                // with pageSize 10 gives TOP 30; the earlier rows are skipped in the loop below.
                // If page or pageSize is 0 or less, no TOP is added.
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1580_8_61"));
            sb.Append("," + MapColumn("P1580_8_62"));
            sb.Append("," + MapColumn("P1580_8_65", Lang));
            sb.Append("," + MapColumn("P1580_8_210"));
            sb.Append("," + MapColumn("P1580_8_67"));
            sb.Append("," + MapColumn("P1580_8_221"));
            sb.Append("," + MapColumn("P1580_8_68", Lang));
            sb.Append("," + MapColumn("P1580_8_69"));
            sb.Append("," + MapColumn("P1580_8_70"));
            sb.Append("," + MapColumn("P1580_8_71"));
            sb.Append("," + MapColumn("P1580_8_72"));
            sb.Append("," + MapColumn("P1580_8_73"));

            //主表
            sb.Append(" FROM " + tablePre + MapTable("O1580_8"));
            //附加语句
            sb.Append(tableLate + additional + sort);

            Command.CommandText = sb.ToString();
            int rpage = 0, pagerecords = 0;
            // Number of rows to skip: page 3 with pageSize 10 gives 20, so rows 21 to 30 are
            // copied. With page 0 the value is negative, so nothing is skipped.
            int startRecord = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // A pageSize of -1 copies every row returned. A pageSize of 0 breaks on the first
                // row and returns an empty table.
                if (pageSize != -1)
                {
                    if (rpage < startRecord)
                    {
                        rpage++;
                        continue;
                    }
                    if (pagerecords == pageSize)
                        break;
                }

                DataRow dr = dt.NewRow();
                int n = 0;
                // Same positional order as the SELECT list, and the Guid column again maps NULL to
                // Guid.Empty.
                dr["P1580_8_61"] = DataReader[n++];
                dr["P1580_8_62"] = DataReader[n++];
                dr["P1580_8_65"] = DataReader[n++];
                dr["P1580_8_210"] = DataReader[n++];
                dr["P1580_8_67"] = DataReader[n++];
                dr["P1580_8_221"] = DataReader[n++];
                dr["P1580_8_68"] = DataReader[n++];
                dr["P1580_8_69"] = DataReader[n++];
                dr["P1580_8_70"] = DataReader[n++];
                dr["P1580_8_71"] = DataReader[n] == DBNull.Value ? (object)Guid.Empty : DataReader[n];
                n++;
                dr["P1580_8_72"] = DataReader[n++];
                dr["P1580_8_73"] = DataReader[n++];
                dt.Rows.Add(dr);

                pagerecords++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts the rows that List would see for the same condition, building the WHERE text the
        /// same way.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string

 tablePre = string.Empty, tableLate = string.Empty;
            StringBuilder

 additional = new StringBuilder();
            //生成条件语句
            if (!string.IsNullOrEmpty(condition))
            {
                additional.Append(" WHERE P1580_8_74 LIKE '%|" + (Lang ?? string.Empty).Replace("'", "''") + "|%' AND ");
                additional.Append("(" + condition + ")");
                ParseCondition(additional, "");
            }
            else
            {
                //先加上Language
                additional.Append(" WHERE " + MapColumn("P1580_8_74") + " LIKE '%|" + (Lang ?? string.Empty).Replace("'", "''") + "|%'");
            }

            // tablePre and tableLate are both empty, so this is a plain count over the mapped
            // table with the language filter.
            Command.CommandText = "SELECT COUNT(*) FROM " + tablePre + MapTable("O1580_8") + tableLate + additional;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion
    }
}
