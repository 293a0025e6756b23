/*
 * Stores scheduled tasks and runs them when due. ExecuteService maps request fields onto task
 * columns, calls Add, Modify, Delete or List, and calls Manager.UpdateTask after each change.
 * StartExecute() starts one process-wide timer that every 10 seconds lists tasks whose start time
 * has passed and hands each row to StartExecute(DataRow). That overload finds the task's instance,
 * creates the named object, and invokes the named parameterless method on it. It then moves the
 * start time forward by an hour, day, week or month, or deletes the task when no such frequency is
 * set.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
	public class Task : CalbeRio.DbObjectBase, ITask
	{
		public Task(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {

        }
		
		/// <summary>
		/// Returns the new Guid for Add and the DataTable for List, otherwise null. Modify acts on
		/// one inner ID, while Delete accepts a '|' list and skips empty pieces.
		/// </summary>
		public override object ExecuteService(HttpContext context)
        {
            object ret = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strVal = null;
                strVal = context.Request.Form["ID"];
                if (strVal != null)
                    item["P1810_50_421"] = strVal;
                strVal = context.Request.Form["Name"];
                if (strVal != null)
                    item["P1810_50_423"] = strVal;
                strVal = context.Request.Form["InstanceID"];
                if (strVal != null)
                    item["P1810_50_424"] = strVal;
                strVal = context.Request.Form["Object"];
                if (strVal != null)
                    item["P1810_50_425"] = strVal;
                strVal = context.Request.Form["Lang"];
                if (strVal != null)
                    item["P1810_50_426"] = strVal;
                // The Operation form field is a task column naming the method to run later; it is
                // separate from the query-string Operation that selects the action here.
                strVal = context.Request.Form["Operation"];
                if (strVal != null)
                    item["P1810_50_427"] = strVal;
                strVal = context.Request.Form["Record"];
                if (strVal != null)
                    item["P1810_50_440"] = strVal;
                strVal = context.Request.Form["Every"];
                if (strVal != null)
                    item["P1810_50_428"] = strVal;
                strVal = context.Request.Form["StartTime"];
                if (strVal != null)
                    item["P1810_50_429"] = strVal;
                ret = this.Add(item);
                // UpdateTask follows each change to the task set, including Modify and Delete
                // below.
                Manager.UpdateTask();
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strVal = null;
                strVal = context.Request.Form["ID"];
                if (strVal != null)
                    item["P1810_50_421"] = strVal;
                strVal = context.Request.Form["Name"];
                if (strVal != null)
                    item["P1810_50_423"] = strVal;
                strVal = context.Request.Form["InstanceID"];
                if (strVal != null)
                    item["P1810_50_424"] = strVal;
                strVal = context.Request.Form["Object"];
                if (strVal != null)
                    item["P1810_50_425"] = strVal;
                strVal = context.Request.Form["Lang"];
                if (strVal != null)
                    item["P1810_50_426"] = strVal;
                strVal = context.Request.Form["Operation"];
                if (strVal != null)
                    item["P1810_50_427"] = strVal;
                strVal = context.Request.Form["Record"];
                if (strVal != null)
                    item["P1810_50_440"] = strVal;
                strVal = context.Request.Form["Every"];
                if (strVal != null)
                    item["P1810_50_428"] = strVal;
                strVal = context.Request.Form["StartTime"];
                if (strVal != null)
                    item["P1810_50_429"] = strVal;
                this.Modify(id, item);
                Manager.UpdateTask();
            }
            else if (operation == "Delete")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.Delete(Convert.ToInt32(selectedIDs[i]));
                }
                Manager.UpdateTask();
            }
            else if (operation == "List")
            {
                string strVal = null;
                int page = -1;
                strVal = context.Request.QueryString["Page"];
                if (strVal != null)
                    page = Convert.ToInt32(strVal);
                int pageSize = -1;
                strVal = context.Request.QueryString["PageSize"];
                if (strVal != null)
                    pageSize = Convert.ToInt32(strVal);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                ret = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return ret;
        }

        #region ITask Members

        private CalbeRio.SystemModule.Dal.ITask Dal
        {
            get { return (CalbeRio.SystemModule.Dal.ITask)this.DalBase; }
        }

        /// <summary>
        /// Static, so one timer serves the whole process no matter which Task object starts it.
        /// </summary>
        private static System.Threading.Timer _timer;
        /// <summary>
        /// Set while a single task runs and read by IsRunning; the timer callback does not consult
        /// it.
        /// </summary>
        private static bool _running;

        /// <summary>
        /// 开始计划：每10秒执行到期的任务
        /// </summary>
        public void StartExecute()
        {
            // Locking on the Task type object makes the null check and the timer creation one
            // step, so concurrent callers create at most one timer.
            lock (typeof(Task))
            {
                if (_timer != null)
                {
                    return;
                }
                // The manager is captured now so later callbacks keep using it; each tick creates
                // its own object through CreateObject("Task", 0, null, false) and disposes it when
                // the pass ends.
                IManager manager = this.Manager;
                // Due time 0 fires the first pass at once, and the callback then repeats every
                // 10000 ms.
                _timer = new System.Threading.Timer(delegate(object state)
                {
                    using (ITask task = (ITask)manager.CreateObject("Task", 0, null, false))
                    {
                        // Due tasks have a start time at or before now, written as yyyy-MM-dd
                        // HH:mm:ss between '#' marks in the condition; -1, -1 and a null sort go
                        // to List for page, page size and order.
                        foreach (DataRow row in task.List(-1, -1, "P1810_50_429<=#" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#", null).Rows)
                        {
                            task.StartExecute(row);
                        }
                    }
                }, null, 0, 10000);
            }
        }

        /// <summary>
        /// 执行任务：在任务的实例上创建对象并调用操作；一次性的任务随后删除，其它按频率推后
        /// </summary>
        public void StartExecute(DataRow task)
        {
            // The finally block clears _running and reschedules or deletes the task even if the
            // invoked method throws.
            _running = true;
            try
            {
                // The task's instance column is matched against P1810_3_55 in Manager.Instances,
                // and the first match's P1810_3_56 becomes the int instance ID; with no match, [0]
                // throws IndexOutOfRangeException.
                DataRow instance = this.Manager.Instances.Select("P1810_3_55='" + task["P1810_50_424"] + "'")[0];
                using (CalbeRio.IObject obj = this.Manager.CreateObject(task["P1810_50_425"].ToString(), (int)instance["P1810_3_56"], task["P1810_50_426"].ToString(), false))
                {
                    // GetMethod looks for a public method with no parameters and the stored name;
                    // if none exists it returns null, and Invoke then throws
                    // NullReferenceException.
                    obj.GetType().GetMethod(task["P1810_50_427"].ToString(), System.Type.EmptyTypes).Invoke(obj, null);
                }
            }
            finally
            {
                _running = false;
                // The next start is counted from the stored start, not from now. A Day task stored
                // at 08:00 and run at 08:00:05 next starts at 08:00 the following day, and a task
                // several periods behind stays due on each 10-second pass until it catches up.
                DateTime start = Convert.ToDateTime(task["P1810_50_429"]);
                string every = task["P1810_50_428"].ToString();
                // The comparisons are case-sensitive, and any other Every value, including an
                // empty one, makes the task one-shot so it is deleted.
                if (every == "Hour" || every == "Day" || every == "Week" || every == "Month")
                {
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1810_50_429"] = every == "Hour" ? start.AddHours(1) : every == "Day" ? start.AddDays(1) : every == "Week" ? start.AddDays(7) : start.AddMonths(1);
                    // P1810_50_422 is read as the inner int ID for Modify and Delete, both of
                    // which still run their right checks when CheckRight is set.
                    this.Modify((int)task["P1810_50_422"], changes);
                }
                else
                {
                    this.Delete((int)task["P1810_50_422"]);
                }
            }
        }

        /// <summary>
        /// 是否正在执行任务
        /// </summary>
        public bool IsRunning()
        {
            // Reads the static flag, so it reports for the whole process rather than this object.
            return _running;
        }


        #endregion

        #region IDalProvider Members

        public int GetInnerIDFromGuid(System.Guid guid)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        public System.Guid GetGuidFromInnerID(object id)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
        }

        #endregion

        #region IDalBase members

        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get
            {
                return base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }

        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {

            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);  
            }

            return ((CalbeRio.IDalBase)this.Dal).Get(id);
        }

        public Guid Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);  
            }

            // A missing or empty ID becomes a new Guid, a string ID is parsed, and the dictionary
            // is changed in place so the returned Guid matches what was stored.
            if (!item.ContainsKey("P1810_50_421") || item["P1810_50_421"].ToString() == string.Empty)
            {
                item["P1810_50_421"] = System.Guid.NewGuid();
            }
            else if (!(item["P1810_50_421"] is System.Guid))
            {
                item["P1810_50_421"] = new Guid(item["P1810_50_421"].ToString());
            }
            // A supplied InstanceID must parse as a Guid; an empty string throws FormatException.
            if (item.ContainsKey("P1810_50_424") && !(item["P1810_50_424"] is System.Guid))
            {
                item["P1810_50_424"] = new Guid(item["P1810_50_424"].ToString());
            }
            // An empty Record value is stored as DBNull.
            if (item.ContainsKey("P1810_50_440") && item["P1810_50_440"].ToString() == string.Empty)
            {
                item["P1810_50_440"] = System.DBNull.Value;
            }
            ((CalbeRio.IDalBase)this.Dal).Add(item);
            return ((System.Guid)item["P1810_50_421"]);
        }

        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);  
            }
            // InstanceID and Record are converted as in Add, but the ID value is left as given.
            if (changes.ContainsKey("P1810_50_424") && !(changes["P1810_50_424"] is System.Guid))
            {
                changes["P1810_50_424"] = new Guid(changes["P1810_50_424"].ToString());
            }
            if (changes.ContainsKey("P1810_50_440") && changes["P1810_50_440"].ToString() == string.Empty)
            {
                changes["P1810_50_440"] = System.DBNull.Value;
            }
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
        }

        /// <summary>
        /// The record's Guid is resolved only for the right check; the delete itself uses the inner
        /// ID.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);  
            }

            ((CalbeRio.IDalBase)this.Dal).Delete(id);
        }

        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);  
            }
            return ((CalbeRio.IDalBase)this.Dal).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching rows through the data layer without the right check that List performs.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetRecordCount(condition);
        }

        #endregion

    }
}
