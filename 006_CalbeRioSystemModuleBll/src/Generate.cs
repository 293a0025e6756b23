/*
 * Keeps a table of page records to regenerate and runs a background pass that regenerates,
 * deletes, records or uncaches the static pages those records point to. Web requests come in
 * through ExecuteService, which maps form fields to record keys and calls Add, Modify, Delete or
 * List; these check rights and then call the Dal object cast from the base class. Add skips a
 * record when an identical one already exists; otherwise it stores the record and calls
 * StartExecute. StartExecute either queues Run on a pool thread or, if the static _running flag
 * shows a pass is already running, schedules a one-time Task to call StartExecute again. Run reads
 * the static _manager that StartExecute stored, lists and clears the records, then walks the
 * matching channels and pages, and it clears _running when it ends.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Web;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// Business object over Dal.IGenerate. When CheckRight is set, Get, Add, Modify, Delete, List,
    /// Clear and StartExecute call ValidateRight first; GetInnerIDFromGuid, GetGuidFromInnerID,
    /// GetRecordCount, IsRunning and Run do not.
    /// </summary>
    public class Generate : DbObjectBase, IGenerate
    {
        /// <summary>
        /// Shared by every Generate instance in the process. StartExecute sets it just before it
        /// queues Run, and Run uses it instead of the instance's own Manager, so each launch
        /// overwrites the value for the pass it starts.
        /// </summary>
        private static IManager _manager;

        /// <summary>
        /// Passes all settings straight to DbObjectBase.
        /// </summary>
        public Generate(Int32 instanceID, String lang, Boolean checkRight, String database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Picks the action from the Operation query value. Add returns the new Guid, or Guid.Empty
        /// for a duplicate. List returns a DataTable. Modify and Delete return null. Any other
        /// value, including a missing Operation, throws an Exception with the message
        /// "lang_header_param".
        /// </summary>
        public override Object ExecuteService(HttpContext context)
        {
            Object result = null;
            String operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only fields that are present in the form are copied, so a field that was not
                // posted is left out of the dictionary and Add's duplicate check does not compare
                // it. An empty string is kept here, and Add turns it into DBNull.
                Dictionary<String, Object> item = new Dictionary<String, Object>();
                String v = null;

                v = context.Request.Form["InstanceID"];
                if (v != null) item["P1810_52_432"] = v;
                v = context.Request.Form["Object"];
                if (v != null) item["P1810_52_433"] = v;
                v = context.Request.Form["Lang"];
                if (v != null) item["P1810_52_434"] = v;
                v = context.Request.Form["PageGenerate"];
                if (v != null) item["P1810_52_435"] = v;
                v = context.Request.Form["PageTemplate"];
                if (v != null) item["P1810_52_436"] = v;
                v = context.Request.Form["PageID"];
                if (v != null) item["P1810_52_437"] = v;
                v = context.Request.Form["PageExtension"];
                if (v != null) item["P1810_52_438"] = v;

                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID (null) into 0 and throws FormatException on
                // text that is not a number.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only posted fields go into changes, so Modify is never passed a key for a field
                // the client did not send.
                Dictionary<String, Object> changes = new Dictionary<String, Object>();
                String v = null;

                v = context.Request.Form["InstanceID"];
                if (v != null) changes["P1810_52_432"] = v;
                v = context.Request.Form["Object"];
                if (v != null) changes["P1810_52_433"] = v;
                v = context.Request.Form["Lang"];
                if (v != null) changes["P1810_52_434"] = v;
                v = context.Request.Form["PageGenerate"];
                if (v != null) changes["P1810_52_435"] = v;
                v = context.Request.Form["PageTemplate"];
                if (v != null) changes["P1810_52_436"] = v;
                v = context.Request.Form["PageID"];
                if (v != null) changes["P1810_52_437"] = v;
                v = context.Request.Form["PageExtension"];
                if (v != null) changes["P1810_52_438"] = v;

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds a list split on '|'. For example, "3|7||9" deletes 3, 7 and 9, and the
                // empty segment is skipped. If ID is missing, Split is called on null and throws
                // NullReferenceException.
                String[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Each id gets its own right check and delete, so an exception part way
                        // through leaves the ids before it already deleted.
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                String v = null;
                // Page and PageSize default to -1 when absent, the same values StartExecute and
                // Run pass when they list.
                Int32 page = -1;
                v = context.Request.QueryString["Page"];
                if (v != null) page = Convert.ToInt32(v);
                Int32 pageSize = -1;
                v = context.Request.QueryString["PageSize"];
                if (v != null) pageSize = Convert.ToInt32(v);
                // Condition and Sort are passed to List exactly as received.
                String condition = context.Request.QueryString["Condition"];
                String sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                // Reached for any Operation other than the four names above, including a missing
                // one.
                throw new Exception("lang_header_param");
            }
            // Stays null for Modify and Delete.
            return result;
        }

        /// <summary>
        /// Casts the base DalBase on every access. This throws InvalidCastException if the base
        /// holds a data object of another type.
        /// </summary>
        private Dal.IGenerate Dal
        {
            get
            {
                return (Dal.IGenerate)this.DalBase;
            }
        }

        /// <summary>
        /// Lookup only, with no right check.
        /// </summary>
        public Int32 GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Lookup only, with no right check.
        /// </summary>
        public Guid GetGuidFromInnerID(Object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Resolves the record's Guid first so that ValidateRight checks the right on this record
        /// rather than on the table.
        /// </summary>
        public Dictionary<String, Object> Get(Object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Checks the right against Guid.Empty because no record exists yet. Next it turns empty
        /// optional fields into DBNull and rejects a duplicate by returning Guid.Empty. Otherwise
        /// it gives the record a Guid key, inserts it and calls StartExecute so that a generation
        /// pass picks the record up.
        /// </summary>
        public Guid Add(Dictionary<String, Object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // These four optional keys are normalised so an empty string is stored as null and the
            // condition below matches it with IS NULL. Keys P1810_52_432 to P1810_52_434 are not
            // normalised, because they are required.
            if (item.ContainsKey("P1810_52_435"))
            {
                String s = Convert.ToString(item["P1810_52_435"]);
                if (String.IsNullOrEmpty(s)) item["P1810_52_435"] = DBNull.Value;
            }

            if (item.ContainsKey("P1810_52_436"))
            {
                String s = Convert.ToString(item["P1810_52_436"]);
                if (String.IsNullOrEmpty(s)) item["P1810_52_436"] = DBNull.Value;
            }

            if (item.ContainsKey("P1810_52_437"))
            {
                String s = Convert.ToString(item["P1810_52_437"]);
                if (String.IsNullOrEmpty(s)) item["P1810_52_437"] = DBNull.Value;
            }

            if (item.ContainsKey("P1810_52_438"))
            {
                String s = Convert.ToString(item["P1810_52_438"]);
                if (String.IsNullOrEmpty(s)) item["P1810_52_438"] = DBNull.Value;
            }

            // P1810_52_432 to P1810_52_434 must be present, or the indexer throws
            // KeyNotFoundException, and P1810_52_432 must convert to Int32. For example,
            // InstanceID "2", Object "News", Lang "en" and PageID "15" build: P1810_52_432=2 AND
            // P1810_52_433='News' AND P1810_52_434='en' AND P1810_52_437='15'. Single quotes in
            // values are doubled.
            StringBuilder condition = new StringBuilder();
            condition.Append("P1810_52_432=" + Convert.ToInt32(item["P1810_52_432"]));
            condition.Append(" AND P1810_52_433='" + Convert.ToString(item["P1810_52_433"]).Replace("'", "''") + "'");
            condition.Append(" AND P1810_52_434='" + Convert.ToString(item["P1810_52_434"]).Replace("'", "''") + "'");
            // An optional key adds a clause only when it is present in item. When it is absent,
            // that column does not limit the match, so an item without PageID matches an existing
            // row with any PageID.
            if (item.ContainsKey("P1810_52_435"))
            {
                if (Convert.IsDBNull(item["P1810_52_435"]))
                {
                    condition.Append(" AND P1810_52_435 IS NULL");
                }
                else
                {
                    condition.Append(" AND P1810_52_435='" + Convert.ToString(item["P1810_52_435"]).Replace("'", "''") + "'");
                }
            }
            if (item.ContainsKey("P1810_52_436"))
            {
                if (Convert.IsDBNull(item["P1810_52_436"]))
                {
                    condition.Append(" AND P1810_52_436 IS NULL");
                }
                else
                {
                    condition.Append(" AND P1810_52_436='" + Convert.ToString(item["P1810_52_436"]).Replace("'", "''") + "'");
                }
            }
            if (item.ContainsKey("P1810_52_437"))
            {
                if (Convert.IsDBNull(item["P1810_52_437"]))
                {
                    condition.Append(" AND P1810_52_437 IS NULL");
                }
                else
                {
                    condition.Append(" AND P1810_52_437='" + Convert.ToString(item["P1810_52_437"]).Replace("'", "''") + "'");
                }
            }
            if (item.ContainsKey("P1810_52_438"))
            {
                if (Convert.IsDBNull(item["P1810_52_438"]))
                {
                    condition.Append(" AND P1810_52_438 IS NULL");
                }
                else
                {
                    condition.Append(" AND P1810_52_438='" + Convert.ToString(item["P1810_52_438"]).Replace("'", "''") + "'");
                }
            }
            // Asks for page 1 with a page size of 1, because this check only needs to know whether
            // any matching row exists.
            DataTable dt = this.Dal.List(1, 1, condition.ToString(), null);
            if (dt.Rows.Count > 0)
            {
                // Guid.Empty tells the caller that nothing was inserted. StartExecute is not
                // called on this path.
                return Guid.Empty;
            }

            // P1810_52_430 holds the record's Guid. A new Guid is made when the key is missing or
            // empty, and a string is parsed, which throws FormatException if it is malformed. The
            // value is then cast back and returned at the end.
            if (!item.ContainsKey("P1810_52_430") || item["P1810_52_430"].ToString() == String.Empty)
            {
                item["P1810_52_430"] = Guid.NewGuid();
            }
            else if (!(item["P1810_52_430"] is Guid))
            {
                item["P1810_52_430"] = new Guid(item["P1810_52_430"].ToString());
            }
            this.Dal.Add(item);
            // Runs after the insert, and it does its own "StartExecute" right check, so an
            // exception here comes after the record is already stored.
            this.StartExecute();
            return (Guid)item["P1810_52_430"];
        }

        /// <summary>
        /// Applies the same empty-to-DBNull rule as Add. Unlike Add, it has no duplicate check and
        /// does not call StartExecute.
        /// </summary>
        public void Modify(Int32 id, Dictionary<String, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1810_52_435"))
            {
                String s = Convert.ToString(changes["P1810_52_435"]);
                if (String.IsNullOrEmpty(s)) changes["P1810_52_435"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1810_52_436"))
            {
                String s = Convert.ToString(changes["P1810_52_436"]);
                if (String.IsNullOrEmpty(s)) changes["P1810_52_436"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1810_52_437"))
            {
                String s = Convert.ToString(changes["P1810_52_437"]);
                if (String.IsNullOrEmpty(s)) changes["P1810_52_437"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1810_52_438"))
            {
                String s = Convert.ToString(changes["P1810_52_438"]);
                if (String.IsNullOrEmpty(s)) changes["P1810_52_438"] = DBNull.Value;
            }

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Resolves the Guid before deleting so the right is checked against the existing record.
        /// </summary>
        public void Delete(Int32 id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Checks the right on the table as a whole, then forwards the call unchanged.
        /// </summary>
        public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts without any right check.
        /// </summary>
        public Int32 GetRecordCount(String condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Run calls this with checkRight off, passing the first listed row's P1810_52_431 value.
        /// </summary>
        public void Clear(Int32 maxID)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Clear", Guid.Empty);
            }
            this.Dal.Clear(maxID);
        }

        /// <summary>
        /// Only one Run pass is active at a time in the process. A call made during a pass
        /// schedules a one-time Task for about a minute later, so records added meanwhile are still
        /// handled. A call made when no pass is active starts a pass at once.
        /// </summary>
        public void StartExecute()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("StartExecute", Guid.Empty);
            }

            if (this.IsRunning())
            {
                // The Task object is made with checkRight false, so listing and adding tasks here
                // skip right checks. The using block disposes it before UpdateTask.
                using (ITask task = (ITask)this.Manager.CreateObject("Task", 0, this.Lang, false))
                {
                    // Finds this instance's row by P1810_3_56. If there is no such row, [0] throws
                    // IndexOutOfRangeException. That row's P1810_3_55 value is put into the filter
                    // inside braces.
                    DataRow row = this.Manager.Instances.Select("P1810_3_56=" + this.InstanceID)[0];
                    StringBuilder condition = new StringBuilder();
                    condition.Append("P1810_50_424={" + row["P1810_3_55"] + "}");
                    condition.Append(" AND P1810_50_425='Generate'");
                    condition.Append(" AND P1810_50_427='StartExecute'");
                    // Looks for a task of this instance that already names Generate and
                    // StartExecute.
                    DataTable tasks = task.List(-1, -1, condition.ToString(), null);
                    if (tasks.Rows.Count > 0)
                    {
                        // A matching task already exists, so no second one is added. Returning
                        // inside the using block still disposes the task, but UpdateTask is
                        // skipped.
                        return;
                    }

                    // The task names "Generate" and "StartExecute", runs "Once", and is due one
                    // minute from now. The StartExecute(DataRow) overload below ignores its row
                    // and calls this method again.
                    Dictionary<String, Object> item = new Dictionary<String, Object>();
                    item["P1810_50_423"] = "Generate";
                    item["P1810_50_424"] = row["P1810_3_55"];
                    item["P1810_50_425"] = "Generate";
                    item["P1810_50_426"] = this.Lang;
                    item["P1810_50_427"] = "StartExecute";
                    item["P1810_50_428"] = "Once";
                    item["P1810_50_429"] = DateTime.Now.AddMinutes(1);
                    task.Add(item);
                }
                // Reached only after a new task has been added.
                this.Manager.UpdateTask();
            }
            else
            {
                // _manager is stored before the work item is queued so Run finds it set. _running
                // is set here rather than in Run, so a second call that arrives before Run starts
                // already sees a pass in progress. Run's finally block is the only place that
                // clears it.
                _manager = this.Manager;
                _running = true;
                // Run executes on a thread-pool thread, and StartExecute returns without waiting
                // for it.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Run), null);
            }
        }

        /// <summary>
        /// Ignores the task row and runs the same logic as the parameterless overload.
        /// </summary>
        public void StartExecute(DataRow task)
        {
            StartExecute();
        }

        /// <summary>
        /// Reads the static flag, so it answers for all Generate instances in the process, not just
        /// this one.
        /// </summary>
        public Boolean IsRunning()
        {
            return _running;
        }

        /// <summary>
        /// Set by StartExecute and cleared only in Run's finally block.
        /// </summary>
        private static Boolean _running = false;

        /// <summary>
        /// Explicit IObject implementation that reads and writes the base Manager.
        /// </summary>
        IManager IObject.Manager
        {
            set
            {
                base.Manager = value;
            }
            get
            {
                return base.Manager;
            }
        }

        /// <summary>
        /// Works in two phases. The first handles each listed record against its matching channels
        /// and pages. The second handles channel pages whose P1810_12_170 is empty. Each page gets
        /// one of four actions: write its URL to the [Update] table, delete its static files,
        /// request it through calberio.aspx, or remove it from the output cache. A failure on one
        /// page is logged and the pass moves on to the next page.
        /// </summary>
        public void Run(Object state)
        {
            try
            {
                DataTable pages = null;
                // A separate Generate object with checkRight false lists and clears the records,
                // so the pass does not depend on the caller's rights.
                using (IGenerate generate = (IGenerate)_manager.CreateObject("Generate", 0, this.Lang, false))
                {
                    // With no records there is nothing to do. The finally block would also reset
                    // _running here.
                    pages = generate.List(-1, -1, null, null);
                    if (pages.Rows.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    // The records are already loaded into pages, so the rest of the pass works on
                    // that snapshot. The (Int32) cast unboxes, so it throws InvalidCastException
                    // unless the column holds an Int32.
                    generate.Clear((Int32)pages.Rows[0]["P1810_52_431"]);
                }

                // lang ends up as the P1810_52_434 value shared by every record, or String.Empty
                // when they differ. For example, "en","en" gives "en", while "en","fr" gives ""
                // and it stays "" from then on. The second phase uses it to limit channels; when
                // it is empty there is no language filter.
                String lang = null;
                DataRow[] rightChannels = null;
                // Created on first use and reused for every page in both phases. The connection
                // string is set and the connection opened and closed again for each page.
                System.Data.OleDb.OleDbConnection conn = null;
                System.Data.OleDb.OleDbCommand cmd = null;
                foreach (DataRow pageRow in pages.Rows)
                {
                    if (lang != String.Empty)
                    {
                        if (lang == null)
                            lang = pageRow["P1810_52_434"].ToString();
                        else if (!lang.Equals(pageRow["P1810_52_434"]))
                            lang = String.Empty;
                    }

                    // rightChannels
                    rightChannels = _manager.Channels.Select("P1810_11_418=false"
                        + " AND P1810_9_143 IS NOT NULL"
                        + " AND P1810_9_145='" + Convert.ToString(pageRow["P1810_52_434"]).Replace("'", "''") + "'"
                        + " AND (P1810_3_55 IS NULL"
                        + " OR P1810_3_56=" + Convert.ToInt32(pageRow["P1810_52_432"]) + ")");
                    // The channels kept are those with P1810_11_418 false and P1810_9_143 set,
                    // whose P1810_9_145 equals the record's P1810_52_434, and whose P1810_3_55 is
                    // null or whose P1810_3_56 equals the record's P1810_52_432. Quotes in the
                    // language value are doubled.
                    foreach (DataRow rightChannel in rightChannels)
                    {
                        // Takes pages whose P1810_12_165 is the channel's P1810_9_143 and whose
                        // P1810_12_170 is the record's P1810_52_433. When the record's
                        // P1810_52_436 is not null, P1810_12_166 must also equal it.
                        DataRow[] leftPages = _manager.Pages.Select("P1810_12_165='" + rightChannel["P1810_9_143"]
                            + "' AND P1810_12_170='" + Convert.ToString(pageRow["P1810_52_433"]).Replace("'", "''") + "'"
                            + (Convert.IsDBNull(pageRow["P1810_52_436"]) ? "" : " AND P1810_12_166='" + Convert.ToString(pageRow["P1810_52_436"]).Replace("'", "''") + "'"));
                        foreach (DataRow leftPage in leftPages)
                        {
                            // The try block wraps a single page, so an exception skips only the
                            // rest of that page's work.
                            try
                            {
                                // A page with P1810_12_171 set is handled only when
                                // GetExtraInstance returns a row whose P1810_3_56 equals the
                                // record's P1810_52_432. Object.Equals compares the boxed values.
                                if (!String.IsNullOrEmpty(Convert.ToString(leftPage["P1810_12_171"])))
                                {
                                    DataRow extraInstance = _manager.GetExtraInstance(rightChannel, leftPage["P1810_12_171"].ToString());
                                    if (extraInstance == null || !Object.Equals(extraInstance["P1810_3_56"], pageRow["P1810_52_432"]))
                                        continue;
                                }

                                // The page path is P1810_12_167, or else P1810_12_166 with ".dwt"
                                // removed and then a trailing ".e" removed. For example,
                                // "list.e.dwt" becomes "list.e" and then "list".
                                String pageExt = leftPage["P1810_12_167"].ToString();
                                if (pageExt == String.Empty)
                                {
                                    pageExt = leftPage["P1810_12_166"].ToString().Replace(".dwt", "");
                                    if (pageExt.EndsWith(".e"))
                                    {
                                        pageExt = pageExt.Remove(pageExt.Length - 2);
                                    }
                                }
                                // Worked example: P1810_12_167 "show_{ID}{Page}{Ext}", channel
                                // P1810_9_146 "/news/", record PageID "15", record extension null
                                // and channel P1810_9_381 ".html" give "/news/show_15{Page}.html".
                                // A null PageID prints as "", so "{ID}" is removed.
                                pageExt = rightChannel["P1810_9_146"] + pageExt;
                                pageExt = pageExt.Replace("{ID}", pageRow["P1810_52_437"].ToString());
                                // The record's own extension takes precedence, and the channel's
                                // P1810_9_381 is used only when the record's value is null.
                                if (Convert.IsDBNull(pageRow["P1810_52_438"]))
                                {
                                    pageExt = pageExt.Replace("{Ext}", rightChannel["P1810_9_381"].ToString());
                                }
                                else
                                {
                                    pageExt = pageExt.Replace("{Ext}", pageRow["P1810_52_438"].ToString());
                                }

                                // 更新
                                String generateMode = leftPage["P1810_12_388"].ToString();
                                // When the site has a P1810_1_372 value, it is used as an OLE DB
                                // connection string. The page's URL is then written to the
                                // [Update] table in place of any generation, deletion or cache
                                // removal.
                                if (!String.IsNullOrEmpty(_manager.Site["P1810_1_372"]))
                                {
                                    String webPath = _manager.Site["P1810_1_24"];
                                    // The URL is the site's P1810_1_24 value without trailing '/',
                                    // followed by pageExt with {Page} turned into "(_\d+)?". Each
                                    // "{name:body}" whose closing brace is not escaped becomes its
                                    // body, and "\}" becomes "}". For example, "/site/" and
                                    // "/news/show_15{Page}.html" give
                                    // "/site/news/show_15(_\d+)?.html".
                                    String url = webPath.TrimEnd('/') + pageExt.Replace("{Page}", "(_\\d+)?");
                                    url = System.Text.RegularExpressions.Regex.Replace(url, @"\{\w+:(.*?)(?<!\\)\}", "$1").Replace(@"\}", "}");
                                    // Measured on pageExt before the substitutions, so any
                                    // placeholder left in it, {Page} included, marks the stored
                                    // URL as a pattern.
                                    Boolean isRegex = pageExt.IndexOf('{') != -1;

                                    if (conn == null)
                                    {
                                        conn = new System.Data.OleDb.OleDbConnection();
                                    }
                                    if (cmd == null)
                                    {
                                        cmd = new System.Data.OleDb.OleDbCommand();
                                    }
                                    conn.ConnectionString = _manager.Site["P1810_1_372"];
                                    conn.Open();
                                    cmd.Connection = conn;
                                    // The delete comes before the insert so each URL appears only
                                    // once. OLE DB binds '?' parameters by position, so the order
                                    // in which parameters are added has to follow the SQL.
                                    cmd.CommandText = "DELETE FROM [Update] WHERE [Url]=?";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add("@Url", System.Data.OleDb.OleDbType.VarWChar).Value = url;
                                    cmd.ExecuteNonQuery();
                                    cmd.CommandText = "INSERT INTO [Update]([Url], [IsRegex]) VALUES(?, ?)";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add("@Url", System.Data.OleDb.OleDbType.VarWChar).Value = url;
                                    cmd.Parameters.Add("@IsRegex", System.Data.OleDb.OleDbType.Boolean).Value = isRegex;
                                    cmd.ExecuteNonQuery();
                                    conn.Close();
                                    // With the [Update] table in use, the page gets no other
                                    // action.
                                    continue;
                                }

                                // "Generate" mode always generates. Otherwise the record's
                                // P1810_52_435 decides when it is not null; since it came from the
                                // form as a string, Convert.ToBoolean accepts "True" or "False"
                                // and throws FormatException on anything else. Failing that, the
                                // channel's P1810_9_155 decides.
                                Boolean generatePage = false;
                                if (generateMode == "Generate")
                                {
                                    generatePage = true;
                                }
                                else if (!Convert.IsDBNull(pageRow["P1810_52_435"]))
                                {
                                    generatePage = Convert.ToBoolean(pageRow["P1810_52_435"]);
                                }
                                else
                                {
                                    generatePage = Convert.ToBoolean(rightChannel["P1810_9_155"]);
                                }

                                if (generatePage)
                                {
                                    // A .ascx page in "Execute" mode is skipped entirely: it is
                                    // neither generated nor removed from the cache.
                                    if (pageExt.EndsWith(".ascx") && generateMode == "Execute")
                                        continue;

                                    // When the site's P1810_1_386 is true, existing static files
                                    // are deleted instead of being requested again.
                                    if (Convert.ToBoolean(_manager.Site["P1810_1_386"]))
                                    {
                                        // A placeholder other than {Page} means no single file
                                        // name is known. The files are instead found with a
                                        // wildcard search and checked against a regular
                                        // expression.
                                        if (pageExt.Replace("{Page}", "").IndexOf('{') != -1)
                                        {
                                            // Each "{...}" in the file name becomes "*", and a
                                            // final "*" is added so that .gzip copies also match.
                                            // For example, "list_{Date:\d+}{Page}.html" gives
                                            // "list_**.html*".
                                            String pattern = System.Text.RegularExpressions.Regex.Replace(
                                                System.IO.Path.GetFileName(pageExt), @"\{.*?\}", "*") + "*";
                                            // When the channel path has a placeholder, the search
                                            // root is cut back to the last '/' before it, and the
                                            // cut part starts the expression. For example,
                                            // "/news/{Y:\d+}/" leaves the root "/news" and starts
                                            // sb with "/{Y:\d+}/".
                                            String path = rightChannel["P1810_9_146"].ToString();
                                            StringBuilder sb = new StringBuilder();
                                            Int32 index = path.IndexOf('{');
                                            if (index != -1)
                                            {
                                                Int32 index2 = path.LastIndexOf('/', index);
                                                sb.Append(path.Substring(index2));
                                                path = path.Substring(0, index2);
                                            }

                                            // For the part after the channel path, dots are
                                            // escaped, "{name:body}" becomes its body and "\}"
                                            // becomes "}". For example,
                                            // "list_{Date:\d+}{Page}.html" gives
                                            // "list_\d+{Page}\.html", and the replacements below
                                            // turn it into "list_\d+(_\d+)?\.html(\.gzip)?".
                                            sb.Append(System.Text.RegularExpressions.Regex.Replace(
                                                pageExt.Substring(rightChannel["P1810_9_146"].ToString().Length).Replace(@".", @"\."),
                                                @"\{\w+:(.*?)(?<!\\)\}", "$1").Replace(@"\}", "}"));
                                            sb.Replace(@"{ID}", @"\d+");
                                            sb.Replace(@"{Page}", @"(_\d+)?");
                                            sb.Append(@"(\.gzip)?");
                                            path = _manager.MapPath(path);
                                            if (System.IO.Directory.Exists(path))
                                            {
                                                // Searches all subfolders and compares the path
                                                // relative to the mapped root, with forward slashes
                                                // and ignoring case, so the expression's '/'
                                                // separators line up.
                                                String[] files = System.IO.Directory.GetFiles(path, pattern, System.IO.SearchOption.AllDirectories);
                                                foreach (String file in files)
                                                {
                                                    String target = file.Substring(path.Length).Replace('\\', '/');
                                                    if (System.Text.RegularExpressions.Regex.IsMatch(target, sb.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                                    {
                                                        System.IO.File.Delete(file);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With only {Page} left, numbered files _1, _2 and so
                                            // on are deleted until the first gap, then their .gzip
                                            // copies in a separate run, then the base file and its
                                            // .gzip. Without {Page}, the first check finds the
                                            // base file itself and the loop deletes it.
                                            String localPath = _manager.MapPath(pageExt);
                                            Int32 num = 1;
                                            while (System.IO.File.Exists(localPath.Replace("{Page}", "_" + num))) System.IO.File.Delete(localPath.Replace("{Page}", "_" + num++));
                                            num = 1;
                                            while (System.IO.File.Exists(localPath.Replace("{Page}", "_" + num) + ".gzip")) System.IO.File.Delete(localPath.Replace("{Page}", "_" + num++) + ".gzip");
                                            localPath = localPath.Replace("{Page}", String.Empty);
                                            if (System.IO.File.Exists(localPath))
                                            {
                                                System.IO.File.Delete(localPath);
                                            }
                                            if (System.IO.File.Exists(localPath + ".gzip"))
                                            {
                                                System.IO.File.Delete(localPath + ".gzip");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A page with other placeholders has no concrete address
                                        // to request, so it is skipped.
                                        if (pageExt.Replace("{Page}", "").IndexOf('{') != -1)
                                            continue;

                                        System.Net.HttpWebRequest httpRequest = null;
                                        Int32 count = 0;
                                        String webPath = _manager.Site["P1810_1_24"];
                                        // Generation goes through calberio.aspx with
                                        // Action=Generate and the page path, under the site's
                                        // P1810_1_24 value and GetWebPath.
                                        String virtualPath = System.IO.Path.Combine(webPath, _manager.GetWebPath().TrimStart('/')
                                            + "calberio.aspx?Action=Generate&Path=" + pageExt);
                                        // A paged address first asks for GetPageCount=1 and reads
                                        // the body. Only a body that is all digits sets count;
                                        // anything else leaves it at 0.
                                        if (pageExt.IndexOf("{Page}") != -1)
                                        {
                                            httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(virtualPath.Replace("{Page}", "") + "&GetPageCount=1");
                                            httpRequest.Timeout = 300000;
                                            System.Net.WebResponse httpResponse = httpRequest.GetResponse();
                                            System.IO.StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream());
                                            String str = sr.ReadToEnd();
                                            sr.Close();
                                            sr = null;
                                            httpRequest = null;
                                            httpResponse = null;
                                            if (System.Text.RegularExpressions.Regex.IsMatch(str, @"^\d+$"))
                                                count = Convert.ToInt32(str);
                                        }
                                        // Requests the base page (i = 0) and then _1 up to _count,
                                        // waiting P1810_1_389 seconds before each. When count is 0
                                        // or 1 only the base page is requested; for example, count
                                        // 3 gives the base page, _1, _2 and _3. A failing
                                        // GetResponse jumps to the catch block and skips the
                                        // remaining numbers.
                                        for (Int32 i = 0; i <= count; i++)
                                        {
                                            System.Threading.Thread.Sleep(Convert.ToInt32(_manager.Site["P1810_1_389"]) * 1000);
                                            httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(i == 0 ? virtualPath.Replace("{Page}", "") : virtualPath.Replace("{Page}", "_" + i));
                                            httpRequest.Timeout = 300000;
                                            httpRequest.GetResponse();
                                            if (count <= 1)
                                                break;
                                        }
                                    }
                                }

                                // 取消输出缓存
                                else
                                {
                                    // When the page is not generated, its cached output is removed
                                    // for the address without {Page}. For a paged address, the
                                    // numbered addresses _1 to _10 are removed too.
                                    HttpResponse.RemoveOutputCacheItem(pageExt.Replace("{Page}", String.Empty));
                                    if (pageExt.Contains("{Page}"))
                                    {
                                        for (Int32 i = 1; i <= 10; i++)
                                            HttpResponse.RemoveOutputCacheItem(pageExt.Replace("{Page}", "_" + i));
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // The log object is made with checkRight false and stores the
                                // exception text and the time. If logging itself throws, control
                                // leaves both loops and reaches the outer catch.
                                using (ILog log = (ILog)_manager.CreateObject("Log", 0, this.Lang, false))
                                {
                                    Dictionary<String, Object> item = new Dictionary<String, Object>();
                                    item["P1810_32_326"] = exc.ToString();
                                    item["P1810_32_325"] = DateTime.Now;
                                    log.Add(item);
                                }
                            }
                        }
                    }
                }

                // assistChannels
                rightChannels = _manager.Channels.Select("P1810_11_418=false" +
                    " AND P1810_9_143 IS NOT NULL" + (String.IsNullOrEmpty(lang) ? "" : " AND P1810_9_145='" + lang.Replace("'", "''") + "'"));
                // The second phase keeps channels with P1810_11_418 false and P1810_9_143 set.
                // When every record shared one language it also requires P1810_9_145 to match it;
                // otherwise every such channel is used.
                foreach (DataRow rightChannel in rightChannels)
                {
                    // Pages with an empty P1810_12_170 are tied to no record, so they are handled
                    // once per pass instead of once per record.
                    DataRow[] assistPages = _manager.Pages.Select("P1810_12_165='" + rightChannel["P1810_9_143"]
                    + "' AND P1810_12_170=''");
                    foreach (DataRow assistPage in assistPages)
                    {
                        // As in the first phase, the try block covers a single page, so one
                        // failure is logged and the loop continues.
                        try
                        {
                            // The page path is derived the same way as in the first phase, but
                            // {ID} is not replaced and {Ext} always comes from the channel.
                            String pageExt = assistPage["P1810_12_167"].ToString();
                            if (pageExt == String.Empty)
                            {
                                pageExt = assistPage["P1810_12_166"].ToString().Replace(".dwt", "");
                                if (pageExt.EndsWith(".e"))
                                {
                                    pageExt = pageExt.Remove(pageExt.Length - 2);
                                }
                            }
                            pageExt = rightChannel["P1810_9_146"] + pageExt;
                            pageExt = pageExt.Replace("{Ext}", rightChannel["P1810_9_381"].ToString());

                            // 更新
                            String generateMode = assistPage["P1810_12_388"].ToString();
                            // The same [Update] table path as in the first phase, which skips
                            // every other action for the page.
                            if (!String.IsNullOrEmpty(_manager.Site["P1810_1_372"]))
                            {
                                String webPath = _manager.Site["P1810_1_24"];
                                String url = webPath.TrimEnd('/') + pageExt.Replace("{Page}", "(_\\d+)?");
                                url = System.Text.RegularExpressions.Regex.Replace(url, @"\{\w+:(.*?)(?<!\\)\}", "$1").Replace(@"\}", "}");
                                Boolean isRegex = pageExt.IndexOf('{') != -1;

                                if (conn == null)
                                {
                                    conn = new System.Data.OleDb.OleDbConnection();
                                }
                                if (cmd == null)
                                {
                                    cmd = new System.Data.OleDb.OleDbCommand();
                                }
                                conn.ConnectionString = _manager.Site["P1810_1_372"];
                                conn.Open();
                                cmd.Connection = conn;
                                cmd.CommandText = "DELETE FROM [Update] WHERE [Url]=?";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add("@Url", System.Data.OleDb.OleDbType.VarWChar).Value = url;
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "INSERT INTO [Update]([Url], [IsRegex]) VALUES(?, ?)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add("@Url", System.Data.OleDb.OleDbType.VarWChar).Value = url;
                                cmd.Parameters.Add("@IsRegex", System.Data.OleDb.OleDbType.Boolean).Value = isRegex;
                                cmd.ExecuteNonQuery();
                                conn.Close();
                                continue;
                            }

                            // With no record involved, only the page's own mode or the channel's
                            // P1810_9_155 can turn generation on.
                            Boolean generatePage = false;
                            if (generateMode == "Generate")
                            {
                                generatePage = true;
                            }
                            else
                            {
                                generatePage = Convert.ToBoolean(rightChannel["P1810_9_155"]);
                            }

                            if (generatePage)
                            {
                                // A .ascx page in "Execute" mode is skipped entirely here too.
                                if (pageExt.EndsWith(".ascx") && generateMode == "Execute")
                                    continue;

                                if (Convert.ToBoolean(_manager.Site["P1810_1_386"]))
                                {
                                    // The same wildcard-and-expression deletion as in the first
                                    // phase, used when placeholders other than {Page} remain.
                                    if (pageExt.Replace("{Page}", "").IndexOf('{') != -1)
                                    {
                                        String pattern = System.Text.RegularExpressions.Regex.Replace(
                                            System.IO.Path.GetFileName(pageExt), @"\{.*?\}", "*") + "*";
                                        String path = rightChannel["P1810_9_146"].ToString();
                                        StringBuilder sb = new StringBuilder();
                                        Int32 index = path.IndexOf('{');
                                        if (index != -1)
                                        {
                                            Int32 index2 = path.LastIndexOf('/', index);
                                            sb.Append(path.Substring(index2));
                                            path = path.Substring(0, index2);
                                        }

                                        sb.Append(System.Text.RegularExpressions.Regex.Replace(
                                            pageExt.Substring(rightChannel["P1810_9_146"].ToString().Length).Replace(@".", @"\."),
                                            @"\{\w+:(.*?)(?<!\\)\}", "$1").Replace(@"\}", "}"));
                                        sb.Replace(@"{ID}", @"\d+");
                                        sb.Replace(@"{Page}", @"(_\d+)?");
                                        sb.Append(@"(\.gzip)?");
                                        path = _manager.MapPath(path);
                                        if (System.IO.Directory.Exists(path))
                                        {
                                            String[] files = System.IO.Directory.GetFiles(path, pattern, System.IO.SearchOption.AllDirectories);
                                            foreach (String file in files)
                                            {
                                                String target = file.Substring(path.Length).Replace('\\', '/');
                                                if (System.Text.RegularExpressions.Regex.IsMatch(target, sb.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                                {
                                                    System.IO.File.Delete(file);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Here the numbered-file loops run only when the path
                                        // still has {Page}; the base file and its .gzip copy are
                                        // always checked.
                                        String localPath = _manager.MapPath(pageExt);
                                        if (localPath.Contains("{Page}"))
                                        {
                                            Int32 num = 1;
                                            while (System.IO.File.Exists(localPath.Replace("{Page}", "_" + num))) System.IO.File.Delete(localPath.Replace("{Page}", "_" + num++));
                                            num = 1;
                                            while (System.IO.File.Exists(localPath.Replace("{Page}", "_" + num) + ".gzip")) System.IO.File.Delete(localPath.Replace("{Page}", "_" + num++) + ".gzip");
                                        }
                                        localPath = localPath.Replace("{Page}", String.Empty);
                                        if (System.IO.File.Exists(localPath))
                                        {
                                            System.IO.File.Delete(localPath);
                                        }
                                        if (System.IO.File.Exists(localPath + ".gzip"))
                                        {
                                            System.IO.File.Delete(localPath + ".gzip");
                                        }
                                        // 检查更新主页
                                        if (rightChannel["P1810_9_146"].ToString() == _manager.GetWebPath()
                                            && pageExt == rightChannel["P1810_9_146"].ToString() + rightChannel["P1810_9_156"].ToString() + rightChannel["P1810_9_381"])
                                        {
                                            String webPath = _manager.Site["P1810_1_24"];
                                            String virtualPath = System.IO.Path.Combine(webPath, _manager.GetWebPath().TrimStart('/')
                                                + "calberio.aspx?Action=Generate&Path=" + pageExt);
                                            System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(virtualPath);
                                            httpRequest.Timeout = 300000;
                                            httpRequest.GetResponse();
                                        }
                                    }
                                }
                                else
                                {
                                    // A page with other placeholders cannot be requested, so it is
                                    // skipped.
                                    if (pageExt.Replace("{Page}", "").IndexOf('{') != -1)
                                        continue;

                                    System.Net.HttpWebRequest httpRequest = null;
                                    Int32 count = 0;
                                    String webPath = _manager.Site["P1810_1_24"];
                                    String virtualPath = System.IO.Path.Combine(webPath, _manager.GetWebPath().TrimStart('/')
                                        + "calberio.aspx?Action=Generate&Path=" + pageExt);
                                    // The same page-count request as in the first phase; count
                                    // stays 0 unless the reply is all digits.
                                    if (pageExt.IndexOf("{Page}") != -1)
                                    {
                                        httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(virtualPath.Replace("{Page}", "") + "&GetPageCount=1");
                                        httpRequest.Timeout = 300000;
                                        System.Net.WebResponse httpResponse = httpRequest.GetResponse();
                                        System.IO.StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream());
                                        String str = sr.ReadToEnd();
                                        sr.Close();
                                        sr = null;
                                        httpRequest = null;
                                        httpResponse = null;
                                        if (System.Text.RegularExpressions.Regex.IsMatch(str, @"^\d+$"))
                                            count = Convert.ToInt32(str);
                                    }
                                    // Requests the base page and then _1 to _count, with the same
                                    // wait and the same early stop when count is 0 or 1.
                                    for (Int32 i = 0; i <= count; i++)
                                    {
                                        System.Threading.Thread.Sleep(Convert.ToInt32(_manager.Site["P1810_1_389"]) * 1000);
                                        httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(i == 0 ? virtualPath.Replace("{Page}", "") : virtualPath.Replace("{Page}", "_" + i));
                                        httpRequest.Timeout = 300000;
                                        httpRequest.GetResponse();
                                        if (count <= 1)
                                            break;
                                    }
                                }
                            }

                            // 取消输出缓存
                            else
                            {
                                // Unlike the first phase, a page with placeholders other than
                                // {Page} is skipped before its cached output would be removed.
                                if (pageExt.Replace("{Page}", "").IndexOf('{') != -1)
                                    continue;
                                HttpResponse.RemoveOutputCacheItem(pageExt.Replace("{Page}", String.Empty));
                                if (pageExt.Contains("{Page}"))
                                {
                                    // Only the numbered addresses _1 to _10 are removed from the
                                    // cache.
                                    for (Int32 i = 1; i <= 10; i++)
                                        HttpResponse.RemoveOutputCacheItem(pageExt.Replace("{Page}", "_" + i));
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Same logging as in the first phase. An exception from the logging
                            // leaves the loops.
                            using (ILog log = (ILog)_manager.CreateObject("Log", 0, this.Lang, false))
                            {
                                Dictionary<String, Object> item = new Dictionary<String, Object>();
                                item["P1810_32_326"] = exc.ToString();
                                item["P1810_32_325"] = DateTime.Now;
                                log.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Catches failures outside the per-page blocks, such as listing, Clear, the
                // channel selects or a failed log write. The rest of the pass is dropped.
                using (ILog log = (ILog)_manager.CreateObject("Log", 0, this.Lang, false))
                {
                    Dictionary<String, Object> item = new Dictionary<String, Object>();
                    item["P1810_32_326"] = exc.ToString();
                    item["P1810_32_325"] = DateTime.Now;
                    log.Add(item);
                }
            }
            finally
            {
                // Runs on every exit, including the early return for an empty table, so the next
                // StartExecute call starts a new pass instead of scheduling a task.
                _running = false;
            }
        }
    }
}
