/*
 * Business layer for permission records: ExecuteService reads the Operation query value and form
 * fields, copies the named fields onto P1810_31_3xx dictionary keys and dispatches to Add, Modify,
 * Delete, GetInnerIDFromGuid or List. Each public member delegates to the data-access object
 * obtained by casting the inherited DalBase, and first calls ValidateRight when CheckRight is set.
 * Add and Modify convert string values into Guid or DBNull.Value before storage. Every write calls
 * Dal.EndWork and then Manager.UpdatePermissions in that order, so both run only after the
 * data-layer call returns without throwing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// Permission.
    /// </summary>
    public class Permission : CalbeRio.DbObjectBase, CalbeRio.SystemModule.Bll.IPermission, IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Permission(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Execute service.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Operation names are matched case-sensitively with ==, so "add" or a missing
            // Operation falls through to the final else and throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp1 = null;
                // Add fields are copied even when absent, so a missing InstanceID, ObjectID or
                // OperationID is stored as null and Add then throws while converting it to a Guid.
                // Only RecordID and RoleID are left out when absent. The 310 key is never set
                // here, so Add always generates a new Guid for this path.
                item["P1810_31_312"] = context.Request.Form["InstanceID"];
                item["P1810_31_316"] = context.Request.Form["Lang"];
                item["P1810_31_313"] = context.Request.Form["ObjectID"];
                item["P1810_31_314"] = context.Request.Form["OperationID"];
                item["P1810_31_319"] = context.Request.Form["ObjectName"];
                item["P1810_31_320"] = context.Request.Form["OperationName"];
                item["P1810_31_318"] = context.Request.Form["IsAllowed"];
                temp1 = context.Request.Form["RecordID"];
                if (temp1 != null)
                    item["P1810_31_317"] = temp1;
                temp1 = context.Request.Form["RoleID"];
                if (temp1 != null)
                    item["P1810_31_315"] = temp1;
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on text
                // that is not an integer.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp1 = null;
                // Only fields present in the form become keys, so absent fields are left out of
                // the update. A present but empty RecordID or RoleID becomes DBNull.Value inside
                // Modify.
                temp1 = context.Request.Form["InstanceID"];
                if (temp1 != null)
                    changes["P1810_31_312"] = temp1;
                temp1 = context.Request.Form["Lang"];
                if (temp1 != null)
                    changes["P1810_31_316"] = temp1;
                temp1 = context.Request.Form["ObjectID"];
                if (temp1 != null)
                    changes["P1810_31_313"] = temp1;
                temp1 = context.Request.Form["OperationID"];
                if (temp1 != null)
                    changes["P1810_31_314"] = temp1;
                temp1 = context.Request.Form["ObjectName"];
                if (temp1 != null)
                    changes["P1810_31_319"] = temp1;
                temp1 = context.Request.Form["OperationName"];
                if (temp1 != null)
                    changes["P1810_31_320"] = temp1;
                temp1 = context.Request.Form["IsAllowed"];
                if (temp1 != null)
                    changes["P1810_31_318"] = temp1;
                temp1 = context.Request.Form["RecordID"];
                if (temp1 != null)
                    changes["P1810_31_317"] = temp1;
                temp1 = context.Request.Form["RoleID"];
                if (temp1 != null)
                    changes["P1810_31_315"] = temp1;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID; for example, "12"
                // gives a FormatException.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "List")
            {
                string temp = null;
                // Page and PageSize default to -1 when absent and are passed unchanged to
                // Dal.List.
                int pageIndex = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                    pageIndex = Convert.ToInt32(temp);

                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                    pageSize = Convert.ToInt32(temp);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(pageIndex, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            // Modify and Delete leave result null, so the caller receives null for them.
            return result;
        }

        /// <summary>
        /// Get inner ID from guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Get guid from inner ID.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Get.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (base.CheckRight)
            {
                // ValidateRight takes a Guid, so the integer id is first resolved to its Guid
                // through the data layer.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Add.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (base.CheckRight)
            {
                // Add and List check rights against Guid.Empty because no single existing record
                // is involved.
                base.ValidateRight("Add", Guid.Empty);
            }

            // The dictionary is changed in place, so the caller sees the converted values
            // afterwards. The 310 key holds the record's Guid: if it is absent or empty, a new one
            // is generated; a string is parsed, and a Guid is kept as it is. Past this block it is
            // a Guid, so the final cast succeeds. For example, "" gives Guid.NewGuid(), and "abc"
            // throws FormatException.
            if (!item.ContainsKey("P1810_31_310")
                || item["P1810_31_310"].ToString() == String.Empty)
                item["P1810_31_310"] = Guid.NewGuid();
            else if (!(item["P1810_31_310"] is Guid))
                item["P1810_31_310"] = new Guid(item["P1810_31_310"].ToString());

            // The 312, 313 and 314 keys are required: a missing key throws KeyNotFoundException,
            // and a null or malformed value throws before anything reaches the data layer.
            if (!(item["P1810_31_312"] is Guid))
                item["P1810_31_312"] = new Guid(item["P1810_31_312"].ToString());

            if (!(item["P1810_31_313"] is Guid))
                item["P1810_31_313"] = new Guid(item["P1810_31_313"].ToString());

            if (!(item["P1810_31_314"] is Guid))
                item["P1810_31_314"] = new Guid(item["P1810_31_314"].ToString());

            // For the optional 317 and 315 keys, a null or empty value becomes DBNull.Value rather
            // than a Guid; any other text must parse as a Guid or the call throws.
            if (item.ContainsKey("P1810_31_317"))
            {
                string temp = Convert.ToString(item["P1810_31_317"]);
                if (String.IsNullOrEmpty(temp))
                    item["P1810_31_317"] = DBNull.Value;
                else
                    item["P1810_31_317"] = new Guid(temp);
            }

            if (item.ContainsKey("P1810_31_315"))
            {
                string temp = Convert.ToString(item["P1810_31_315"]);
                if (String.IsNullOrEmpty(temp))
                    item["P1810_31_315"] = DBNull.Value;
                else
                    item["P1810_31_315"] = new Guid(temp);
            }

            this.Dal.Add(item);
            // EndWork follows each Dal write, here and in Modify and Delete, before
            // UpdatePermissions is called.
            this.Dal.EndWork();

            base.Manager.UpdatePermissions();

            return (Guid)item["P1810_31_310"];
        }

        /// <summary>
        /// Modify.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (base.CheckRight)
            {
                // As in Get, the right is checked against the record's Guid, and this happens
                // before any change is converted or written.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Modify", guid);
            }

            // Unlike in Add, these keys are optional here: only keys that are present get
            // converted, and values that are already Guids pass through untouched.
            if (changes.ContainsKey("P1810_31_312")
                && !(changes["P1810_31_312"] is Guid))
                changes["P1810_31_312"] = new Guid(changes["P1810_31_312"].ToString());

            if (changes.ContainsKey("P1810_31_313")
                && !(changes["P1810_31_313"] is Guid))
                changes["P1810_31_313"] = new Guid(changes["P1810_31_313"].ToString());

            if (changes.ContainsKey("P1810_31_314")
                && !(changes["P1810_31_314"] is Guid))
                changes["P1810_31_314"] = new Guid(changes["P1810_31_314"].ToString());

            if (changes.ContainsKey("P1810_31_317"))
            {
                string temp = Convert.ToString(changes["P1810_31_317"]);
                if (String.IsNullOrEmpty(temp))
                    changes["P1810_31_317"] = DBNull.Value;
                else
                    changes["P1810_31_317"] = new Guid(temp);
            }

            if (changes.ContainsKey("P1810_31_315"))
            {
                string temp = Convert.ToString(changes["P1810_31_315"]);
                if (String.IsNullOrEmpty(temp))
                    changes["P1810_31_315"] = DBNull.Value;
                else
                    changes["P1810_31_315"] = new Guid(temp);
            }

            this.Dal.Modify(id, changes);
            this.Dal.EndWork();

            base.Manager.UpdatePermissions();
        }

        /// <summary>
        /// Delete.
        /// </summary>
        public void Delete(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
            this.Dal.EndWork();

            base.Manager.UpdatePermissions();
        }

        /// <summary>
        /// List.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (base.CheckRight)
            {
                base.ValidateRight("List", Guid.Empty);
            }

            // page, pageSize, condition and sort reach the data layer unchanged.
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Get record count.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            // Forwards the condition unchanged to the data layer; it takes the same kind of filter
            // string as List.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Get dal.
        /// </summary>
        private CalbeRio.SystemModule.Dal.IPermission Dal
        {
            get
            {
                // The cast requires DalBase to implement the data-layer IPermission interface;
                // otherwise every use of Dal throws InvalidCastException.
                return (CalbeRio.SystemModule.Dal.IPermission)base.DalBase;
            }
        }

        /// <summary>
        /// Manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            // The explicit IObject.Manager implementation forwards to base.Manager, the same
            // object whose UpdatePermissions runs after each write.
            get
            {
                return base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }
    }
}
