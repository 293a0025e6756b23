/*
 * Reads and writes two tables over OleDb: a product table handled by Product, and a per-product,
 * per-level price table handled by the nested AgentPrice. Both classes build their SQL text from
 * logical keys that MapTable and MapColumn turn into real table and column names, with ?
 * placeholders bound through the inherited Command. Each row can be located by a Guid or by an
 * integer inner id, and GetInnerIDFromGuid and GetGuidFromInnerID convert between the two. Get
 * returns one row as a dictionary keyed by the logical column keys; List returns one page as a
 * DataTable, and GetRecordCount counts rows under the same filter. Product also keeps, per row, a
 * list of the languages it has been written in, and narrows reads to the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using CalbeRio;
using CalbeRio.SystemModule.Dal;
using CalbeRio.UserModule.Dal;
using CalbeRio.UserModule.Dal.Product;
namespace CalbeRio.UserModule.OleDb
{
    /// <summary>
    /// Every method reuses the inherited Command and DataReader, so each one clears
    /// Command.Parameters first; leftover parameters from an earlier call would otherwise be bound
    /// to this call's placeholders, because OleDb binds ? by position, not by name.
    /// </summary>
    public class Product
        : OleDbBase
        , IProduct
        , IDalBase
    {
        /// <summary>
        /// Works on the O1580_14 table, whose rows are keyed both by a Guid and an inner id and are
        /// also addressed by the pair of a product Guid and a level Guid.
        /// </summary>
        public class AgentPrice
            : OleDbBase
            , IAgentPrice
            , IDalBase
        {
            /// <summary>
            /// Looks up the inner id for a Guid; ExecuteScalar gives null when no row matches,
            /// which becomes 0 here.
            /// </summary>
            public int GetInnerIDFromGuid(System.Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_14_91", MapType("P1580_14_91")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1580_14_92") +
                    " FROM " + MapTable("O1580_14") +
                    " WHERE " + MapColumn("P1580_14_91") + "=?";
                object r = Command.ExecuteScalar();
                if (r == null)
                    return 0;
                else
                    return (int)r;
            }
            /// <summary>
            /// Reverse lookup of GetInnerIDFromGuid; no matching row yields Guid.Empty.
            /// </summary>
            public System.Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_14_92", MapType("P1580_14_92")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1580_14_91") +
                    " FROM " + MapTable("O1580_14") +
                    " WHERE " + MapColumn("P1580_14_92") + "=?";
                object r = Command.ExecuteScalar();
                if (r == null)
                    return System.Guid.Empty;
                else
                    return (System.Guid)r;
            }
            /// <summary>
            /// The runtime type of id picks the key column: a Guid matches the Guid column, and any
            /// other value (for example an int 42) is matched against the inner id column.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder buf = new StringBuilder("SELECT TOP 1");

                buf.Append(" " + MapColumn("P1580_14_91"));
                buf.Append("," + MapColumn("P1580_14_92"));
                buf.Append("," + MapColumn("P1580_14_93"));
                buf.Append("," + MapColumn("P1580_14_94"));
                buf.Append("," + MapColumn("P1580_14_95"));
                buf.Append(" FROM " + MapTable("O1580_14"));

                if (id is System.Guid)
                {
                    buf.Append(" WHERE " + MapColumn("P1580_14_91") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1580_14_91", MapType("P1580_14_91")).Value = id;
                }
                else
                {
                    buf.Append(" WHERE " + MapColumn("P1580_14_92") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1580_14_92", MapType("P1580_14_92")).Value = id;
                }

                Command.CommandText = buf.ToString();
                DataReader = Command.ExecuteReader();
                // An empty result closes the reader and returns null rather than an empty
                // dictionary, so callers can test for null.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                //read the row

                DataReader.Read();
                int currentColumn = 0;
                // Values are read by position, so this order has to stay the same as the column
                // order in the SELECT above; adding or moving a column means changing both places.
                item["P1580_14_91"] = DataReader[currentColumn++];
                item["P1580_14_92"] = DataReader[currentColumn++];
                item["P1580_14_93"] = DataReader[currentColumn++];
                item["P1580_14_94"] = DataReader[currentColumn++];
                item["P1580_14_95"] = DataReader[currentColumn++];
                DataReader.Close();

                return item;
            }
            /// <summary>
            /// Add
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder colBuf = new StringBuilder();
                StringBuilder parBuf = new StringBuilder();
                // PrepareParameters fills the column list and the placeholder list from the
                // dictionary keys, and it also binds the values, which is why the parameter
                // collection is cleared before it runs.
                PrepareParameters(colBuf, parBuf, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1580_14") +
                    "(" + colBuf + ") VALUES(" + parBuf + ")";
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Modify
            /// </summary>
            public void Modify(System.Guid ProductID, System.Guid levelID, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                StringBuilder buf = new StringBuilder("UPDATE " + MapTable("O1580_14") + " SET ");

                // The SET part and its parameters come first; the two key parameters are added
                // afterwards because their placeholders sit at the end of the text and OleDb
                // matches parameters to ? in order.
                PrepareParameters(buf, changes);

                Command.Parameters.Add("@P1580_14_93", MapType("P1580_14_93")).Value = ProductID;
                Command.Parameters.Add("@P1580_14_94", MapType("P1580_14_94")).Value = levelID;
                buf.Append(" WHERE " + MapColumn("P1580_14_93") + "=? and " + MapColumn("P1580_14_94") + "=?");

                Command.CommandText = buf.ToString();
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Delete
            /// </summary>
            public void Delete(int id)
            {
                // Removes one price row by inner id.
                Command.CommandText = "DELETE FROM " + MapTable("O1580_14") +
                    " WHERE " + MapColumn("P1580_14_92") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_14_92", MapType("P1580_14_92")).Value = id;
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Delete
            /// </summary>
            public void Delete(System.Guid ProductID, System.Guid levelID)
            {
                // Removes every row for the product and level pair, the same key Modify uses.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_14_93", MapType("P1580_14_93")).Value = ProductID;
                Command.Parameters.Add("@P1580_14_94", MapType("P1580_14_94")).Value = levelID;
                Command.CommandText = "DELETE FROM " + MapTable("O1580_14") +
                    " WHERE " + MapColumn("P1580_14_93") + "=? AND " + MapColumn("P1580_14_94") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Builds a page of rows. The query asks for TOP page*pageSize rows, and the reader
            /// then skips the rows of earlier pages; for example page 3 with pageSize 10 fetches 30
            /// rows, skips 20 and keeps rows 21 to 30.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1580_14_92", MapCSType("P1580_14_92"));
                dt.Columns.Add("P1580_14_93", MapCSType("P1580_14_93"));
                dt.Columns.Add("P1580_14_94", MapCSType("P1580_14_94"));
                dt.Columns.Add("P1580_14_95", MapCSType("P1580_14_95"));

                Command.Parameters.Clear();
                StringBuilder conditionBuf = new StringBuilder();

                //condition

                if (!string.IsNullOrEmpty(condition))
                {
                    // The caller's condition is appended as is, and the whole buffer is then
                    // handed to ParseCondition.
                    conditionBuf.Append(" WHERE " + condition);
                    ParseCondition(conditionBuf, "");
                }

                //sort

                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P1580_14_92") + " DESC";

                //query

                StringBuilder buf = new StringBuilder("SELECT");

                // TOP is added only when both values are positive; with pageSize -1 the query
                // returns every row.
                if (page > 0 && pageSize > 0)
                    buf.Append(" TOP " + (page * pageSize));

                buf.Append(" " + MapColumn("P1580_14_92"));
                buf.Append("," + MapColumn("P1580_14_93"));
                buf.Append("," + MapColumn("P1580_14_94"));
                buf.Append("," + MapColumn("P1580_14_95"));
                buf.Append(" FROM " + MapTable("O1580_14"));
                buf.Append(conditionBuf + sort);

                Command.CommandText = buf.ToString();

                // itemIndex is the number of rows to skip. With pageSize -1 nothing is skipped and
                // no cap applies, and with page 0 or below itemIndex is not positive, so the first
                // pageSize rows are returned.
                int count = 0, availableCount = 0,
                    itemIndex = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // Rows before itemIndex are only counted, and the loop ends after pageSize
                    // rows have been added.
                    if (pageSize != -1)
                    {
                        if (count < itemIndex)
                        {
                            count++;
                            continue;
                        }
                        else if (availableCount == pageSize)
                            break;
                    }

                    DataRow r = dt.NewRow();
                    int currentColumn = 0;
                    r["P1580_14_92"] = DataReader[currentColumn++];
                    r["P1580_14_93"] = DataReader[currentColumn++];
                    r["P1580_14_94"] = DataReader[currentColumn++];
                    r["P1580_14_95"] = DataReader[currentColumn++];
                    dt.Rows.Add(r);
                    availableCount++;
                }
                DataReader.Close();

                return dt;
            }
            /// <summary>
            /// Counts rows under the same condition text that List uses, so the total matches the
            /// pages.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                StringBuilder buf = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    buf.Append(" WHERE " + condition);
                    ParseCondition(buf, "");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_14") + buf;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// The explicit IDalBase members forward to the inherited Manager, Lang and CheckRight,
            /// so setting them through the interface changes what the methods above see.
            /// </summary>
            IManager IDalBase.Manager
            {
                get { return Manager; }
                set { Manager = value; }
            }
            string IDalBase.Lang
            {
                get { return Lang; }
                set { Lang = value; }
            }
            bool IDalBase.CheckRight
            {
                get { return CheckRight; }
                set { CheckRight = value; }
            }
        }

        /// <summary>
        /// Guid to inner id lookup on the O1580_7 table; no row gives 0.
        /// </summary>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_7_75", MapType("P1580_7_75")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1580_7_76") +
                " FROM " + MapTable("O1580_7") +
                " WHERE " + MapColumn("P1580_7_75") + "=?";
            object r = Command.ExecuteScalar();
            if (r == null)
                return 0;
            else
                return (int)r;
        }
        /// <summary>
        /// Inner id to Guid lookup; no row gives Guid.Empty.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_7_76", MapType("P1580_7_76")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_7_75") +
                " FROM " + MapTable("O1580_7") +
                " WHERE " + MapColumn("P1580_7_76") + "=?";
            object r = Command.ExecuteScalar();
            if (r == null)
                return System.Guid.Empty;
            else
                return (System.Guid)r;
        }
        /// <summary>
        /// As in AgentPrice.Get, a Guid id is matched on the Guid column and any other value on the
        /// inner id column.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder buf = new StringBuilder("SELECT TOP 1");

            buf.Append(" " + MapColumn("P1580_7_75"));
            buf.Append("," + MapColumn("P1580_7_76"));
            buf.Append("," + MapColumn("P1580_7_77"));
            // Two columns are mapped with Lang, which picks the column for the current language.
            buf.Append("," + MapColumn("P1580_7_85", Lang));
            buf.Append("," + MapColumn("P1580_7_264"));
            buf.Append("," + MapColumn("P1580_7_86"));
            buf.Append("," + MapColumn("P1580_7_87"));
            buf.Append("," + MapColumn("P1580_7_197"));
            buf.Append("," + MapColumn("P1580_7_265"));
            buf.Append("," + MapColumn("P1580_7_88", Lang));
            buf.Append("," + MapColumn("P1580_7_89"));
            buf.Append(" FROM " + MapTable("O1580_7"));

            if (id is System.Guid)
            {
                buf.Append(" WHERE " + MapColumn("P1580_7_75") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_7_75", MapType("P1580_7_75")).Value = id;
            }
            else
            {
                buf.Append(" WHERE " + MapColumn("P1580_7_76") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1580_7_76", MapType("P1580_7_76")).Value = id;
            }

            Command.CommandText = buf.ToString();
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            //read the row

            DataReader.Read();
            int currentColumn = 0;
            item["P1580_7_75"] = DataReader[currentColumn++];
            item["P1580_7_76"] = DataReader[currentColumn++];
            item["P1580_7_77"] = DataReader[currentColumn++];
            item["P1580_7_85"] = DataReader[currentColumn++];
            item["P1580_7_264"] = DataReader[currentColumn++];
            item["P1580_7_86"] = DataReader[currentColumn++];
            item["P1580_7_87"] = DataReader[currentColumn++];
            // A database null in this column is returned as Guid.Empty, so callers get a Guid in
            // every case.
            item["P1580_7_197"] = (DataReader[currentColumn] == DBNull.Value) ? (object)Guid.Empty : DataReader[currentColumn]; currentColumn++;
            item["P1580_7_265"] = DataReader[currentColumn++];
            item["P1580_7_88"] = DataReader[currentColumn++];
            item["P1580_7_89"] = DataReader[currentColumn++];
            DataReader.Close();

            return item;
        }
        /// <summary>
        /// Add
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // Stores the language list as the current language wrapped in bars, for example
            // "|en|". The entry is added to the caller's dictionary, and Dictionary.Add throws
            // ArgumentException if that key is already there.
            item.Add("P1580_7_90", "|" + Lang + "|");
            StringBuilder colBuf = new StringBuilder();
            StringBuilder parBuf = new StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(colBuf, parBuf, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1580_7") +
                "(" + colBuf + ") VALUES(" + parBuf + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Modify
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Reads the row's stored language list before updating.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_7_76", MapType("P1580_7_76")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1580_7_90") +
                " FROM " + MapTable("O1580_7") +
                " WHERE " + MapColumn("P1580_7_76") + "=?";

            string langLst = Command.ExecuteScalar().ToString();
            // The language is appended only when it is missing, so repeated edits add it once; for
            // example "|en|" with Lang "fr" becomes "|en|fr|".
            if (!langLst.Contains("|" + Lang + "|"))
                changes.Add("P1580_7_90", langLst + Lang + "|");

            StringBuilder buf = new StringBuilder("UPDATE " + MapTable("O1580_7") + " SET ");
            Command.Parameters.Clear();

            // The SET parameters go in first and the id parameter last, in the order their ? marks
            // appear in the text.
            PrepareParameters(buf, changes);

            Command.Parameters.Add("@P1580_7_76", MapType("P1580_7_76")).Value = id;
            buf.Append(" WHERE " + MapColumn("P1580_7_76") + "=?");

            Command.CommandText = buf.ToString();
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Delete
        /// </summary>
        public void Delete(int id)
        {
            // Removes the product row with the given inner id.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1580_7_76", MapType("P1580_7_76")).Value = id;
            StringBuilder buf = new StringBuilder("DELETE FROM " + MapTable("O1580_7") +
                " WHERE " + MapColumn("P1580_7_76") + "=?");
            Command.CommandText = buf.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same paging as AgentPrice.List; when Lang is null, the two language-dependent columns
        /// are left out of the table, the SELECT and the reads.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1580_7_75", MapCSType("P1580_7_75"));
            dt.Columns.Add("P1580_7_76", MapCSType("P1580_7_76"));
            dt.Columns.Add("P1580_7_77", MapCSType("P1580_7_77"));
            if (Lang != null)
                dt.Columns.Add("P1580_7_85", MapCSType("P1580_7_85"));
            dt.Columns.Add("P1580_7_264", MapCSType("P1580_7_264"));
            dt.Columns.Add("P1580_7_86", MapCSType("P1580_7_86"));
            dt.Columns.Add("P1580_7_87", MapCSType("P1580_7_87"));
            dt.Columns.Add("P1580_7_197", MapCSType("P1580_7_197"));
            dt.Columns.Add("P1580_7_265", MapCSType("P1580_7_265"));
            if (Lang != null)
                dt.Columns.Add("P1580_7_88", MapCSType("P1580_7_88"));
            dt.Columns.Add("P1580_7_89", MapCSType("P1580_7_89"));

            Command.Parameters.Clear();
            StringBuilder conditionBuf = new StringBuilder();

            //condition

            if (!string.IsNullOrEmpty(condition))
            {
                // With a language set, only rows whose language list holds "|Lang|" are returned,
                // with single quotes doubled inside the literal.
                if (Lang != null)
                    conditionBuf.Append(" WHERE P1580_7_90 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                else
                    conditionBuf.Append(" WHERE ");

                // Parentheses keep an OR inside the caller's condition from getting around the
                // language filter joined by AND.
                conditionBuf.Append("(" + condition + ")");
                ParseCondition(conditionBuf, "");
            }
            else if (Lang != null)
                conditionBuf.Append(" WHERE " + MapColumn("P1580_7_90") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");

            //sort

            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1580_7_76") + " DESC";

            //query

            StringBuilder buf = new StringBuilder("SELECT");

            // TOP page*pageSize applies only when both are positive; earlier pages are skipped in
            // the loop below.
            if (page > 0 && pageSize > 0)
                buf.Append(" TOP " + (page * pageSize));

            buf.Append(" " + MapColumn("P1580_7_75"));
            buf.Append("," + MapColumn("P1580_7_76"));
            buf.Append("," + MapColumn("P1580_7_77"));
            if (Lang != null)
                buf.Append("," + MapColumn("P1580_7_85", Lang));
            buf.Append("," + MapColumn("P1580_7_264"));
            buf.Append("," + MapColumn("P1580_7_86"));
            buf.Append("," + MapColumn("P1580_7_87"));
            buf.Append("," + MapColumn("P1580_7_197"));
            buf.Append("," + MapColumn("P1580_7_265"));
            if (Lang != null)
                buf.Append("," + MapColumn("P1580_7_88", Lang));
            buf.Append("," + MapColumn("P1580_7_89"));
            buf.Append(" FROM " + MapTable("O1580_7"));
            buf.Append(conditionBuf + sort);

            Command.CommandText = buf.ToString();

            int count = 0, availableCount = 0,
                itemIndex = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (count < itemIndex)
                    {
                        count++;
                        continue;
                    }
                    else if (availableCount == pageSize)
                        break;
                }

                DataRow r = dt.NewRow();
                int currentColumn = 0;
                r["P1580_7_75"] = DataReader[currentColumn++];
                r["P1580_7_76"] = DataReader[currentColumn++];
                r["P1580_7_77"] = DataReader[currentColumn++];
                // currentColumn moves forward only for the columns that were selected, so the
                // positions still line up when Lang is null.
                if (Lang != null)
                    r["P1580_7_85"] = DataReader[currentColumn++];
                r["P1580_7_264"] = DataReader[currentColumn++];
                r["P1580_7_86"] = DataReader[currentColumn++];
                r["P1580_7_87"] = DataReader[currentColumn++];
                // A database null in this column becomes Guid.Empty, as in Get.
                r["P1580_7_197"] = (DataReader[currentColumn] == DBNull.Value) ? (object)Guid.Empty : DataReader[currentColumn]; currentColumn++;
                r["P1580_7_265"] = DataReader[currentColumn++];
                if (Lang != null)
                    r["P1580_7_88"] = DataReader[currentColumn++];
                r["P1580_7_89"] = DataReader[currentColumn++];
                dt.Rows.Add(r);
                availableCount++;
            }
            DataReader.Close();

            return dt;
        }
        /// <summary>
        /// Uses the same language and condition filter as List, so this count describes the rows
        /// List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder buf = new StringBuilder();

            //condition

            if (!string.IsNullOrEmpty(condition))
            {
                if (Lang != null)
                    buf.Append(" WHERE P1580_7_90 LIKE '%|" + Lang.Replace("'", "''") + "|%' AND ");
                else
                    buf.Append(" WHERE ");

                buf.Append("(" + condition + ")");
                ParseCondition(buf, "");
            }
            else if (Lang != null)
                buf.Append(" WHERE " + MapColumn("P1580_7_90") + " LIKE '%|" + Lang.Replace("'", "''") + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1580_7") + buf;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Forwards the IDalBase members to the inherited properties that the methods above read.
        /// </summary>
        IManager IDalBase.Manager
        {
            get { return Manager; }
            set { Manager = value; }
        }
        string IDalBase.Lang
        {
            get { return Lang; }
            set { Lang = value; }
        }
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
    }
}
