/*
 * Exposes rewrite-rule records over HTTP. ExecuteService maps the Operation query value to Add,
 * Modify, Delete or List and copies form fields into a dictionary keyed by P1810_45_* strings.
 * Add, Modify and Delete check rights when CheckRight is set, turn empty values into DBNull.Value
 * and the P1810_45_378 value into a Guid, write through the data layer, then call Dal.EndWork
 * before Manager.UpdateRewrite. Unlike the link service, these writes do not clear the manager's
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace CalbeRio.SystemModule.Bll
{
    public class Rewrite : DbObjectBase, IRewrite
    {
        public Rewrite(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Returns the new Guid for Add and a DataTable for List, and null for Modify and Delete;
        /// any other Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string temp = null;
                // LookFor is copied even when absent, so this key is always present, possibly
                // holding null; the other fields are copied only when posted.
                item["P1810_45_376"] = context.Request.Form["LookFor"];
                temp = context.Request.Form["SendTo"];
                if (temp != null)
                {
                    item["P1810_45_377"] = temp;
                }
                temp = context.Request.Form["Is301"];
                if (temp != null)
                {
                    item["P1810_45_353"] = temp;
                }
                temp = context.Request.Form["InstanceID"];
                if (temp != null)
                {
                    item["P1810_45_378"] = temp;
                }
                temp = context.Request.Form["ObjectFullName"];
                if (temp != null)
                {
                    item["P1810_45_379"] = temp;
                }
                // This posted Operation form field is stored as data under P1810_45_450; it is
                // separate from the Operation query value that chose this branch.
                temp = context.Request.Form["Operation"];
                if (temp != null)
                {
                    item["P1810_45_450"] = temp;
                }
                temp = context.Request.Form["Lang"];
                if (temp != null)
                {
                    item["P1810_45_451"] = temp;
                }

                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string temp = null;
                temp = context.Request.Form["LookFor"];
                if (temp != null)
                {
                    changes["P1810_45_376"] = temp;
                }
                temp = context.Request.Form["SendTo"];
                if (temp != null)
                {
                    changes["P1810_45_377"] = temp;
                }
                temp = context.Request.Form["Is301"];
                if (temp != null)
                {
                    changes["P1810_45_353"] = temp;
                }
                temp = context.Request.Form["InstanceID"];
                if (temp != null)
                {
                    changes["P1810_45_378"] = temp;
                }
                temp = context.Request.Form["ObjectFullName"];
                if (temp != null)
                {
                    changes["P1810_45_379"] = temp;
                }
                temp = context.Request.Form["Operation"];
                if (temp != null)
                {
                    changes["P1810_45_450"] = temp;
                }
                temp = context.Request.Form["Lang"];
                if (temp != null)
                {
                    changes["P1810_45_451"] = temp;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idlist = context.Request.QueryString["ID"];
                string[] idArray = idlist.Split('|');

                // Each Delete call ends the unit of work itself after its row, so, unlike the link
                // service, the loop does no restart of its own.
                for (int i = 0; i < idArray.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string temp = null;
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    page = Convert.ToInt32(temp);
                }
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }
        
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid insID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", insID);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1810_45_374 gets a new Guid; a string is parsed so the cast on
            // return succeeds.
            if (!item.ContainsKey("P1810_45_374") || item["P1810_45_374"].ToString() == string.Empty)
            {
                item["P1810_45_374"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P1810_45_374"] is Guid))
                {
                    item["P1810_45_374"] = new Guid(item["P1810_45_374"].ToString());
                }
            }

            if (item.ContainsKey("P1810_45_377") && string.IsNullOrEmpty(Convert.ToString(item["P1810_45_377"])))
            {
                item["P1810_45_377"] = DBNull.Value;
            }
            // An InstanceID that is already a Guid is left alone. An empty one becomes
            // DBNull.Value, and any other string is parsed, throwing FormatException if it is not
            // a Guid.
            if (item.ContainsKey("P1810_45_378") && !(item["P1810_45_378"] is Guid))
            {
                string val = Convert.ToString(item["P1810_45_378"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_45_378"] = DBNull.Value;
                }
                else
                {
                    item["P1810_45_378"] = new Guid(val);
                }
            }
            // LookFor (P1810_45_376) and Is301 (P1810_45_353) are not normalised, so a null
            // LookFor reaches Dal.Add as null rather than DBNull.Value.
            if (item.ContainsKey("P1810_45_379") && string.IsNullOrEmpty(Convert.ToString(item["P1810_45_379"])))
            {
                item["P1810_45_379"] = DBNull.Value;
            }
            if (item.ContainsKey("P1810_45_450") && string.IsNullOrEmpty(Convert.ToString(item["P1810_45_450"])))
            {
                item["P1810_45_450"] = DBNull.Value;
            }
            if (item.ContainsKey("P1810_45_451") && string.IsNullOrEmpty(Convert.ToString(item["P1810_45_451"])))
            {
                item["P1810_45_451"] = DBNull.Value;
            }

            this.Dal.Add(item);

            // The unit of work is ended right after the insert and before Manager.UpdateRewrite is
            // called. A throwing Dal.Add skips both steps.
            this.Dal.EndWork();

            Manager.UpdateRewrite();

            return (Guid)item["P1810_45_374"];
        }

        /// <summary>
        /// The right check uses the Guid of the existing record; only keys present in changes are
        /// normalised.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1810_45_377") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_45_377"])))
            {
                changes["P1810_45_377"] = DBNull.Value;
            }
            // The value is always round-tripped through Convert.ToString, so a Guid value is
            // rendered and reparsed, while an empty one becomes DBNull.Value.
            if (changes.ContainsKey("P1810_45_378"))
            {
                string val = Convert.ToString(changes["P1810_45_378"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_45_378"] = DBNull.Value;
                }
                else
                {
                    changes["P1810_45_378"] = new Guid(val);
                }
            }
            if (changes.ContainsKey("P1810_45_379") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_45_379"])))
            {
                changes["P1810_45_379"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1810_45_450") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_45_450"])))
            {
                changes["P1810_45_450"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1810_45_451") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_45_451"])))
            {
                changes["P1810_45_451"] = DBNull.Value;
            }

            // Same order as Add: write, end the unit of work, then call Manager.UpdateRewrite.
            this.Dal.Modify(id, changes);

            this.Dal.EndWork();

            Manager.UpdateRewrite();
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);

            this.Dal.EndWork();

            Manager.UpdateRewrite();
        }

        /// <summary>
        /// Read-only, so unlike the write methods it neither ends the unit of work nor calls
        /// UpdateRewrite.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        private CalbeRio.SystemModule.Dal.IRewrite Dal
        {
            get { return (CalbeRio.SystemModule.Dal.IRewrite)DalBase; }
        }

        #region IObject Members

        IManager IObject.Manager
        {
            get
            {
                return Manager;
            }
            set
            {
                Manager = value;
            }
        }

        #endregion
    }
}
