/*
 * Exposes operations on one kind of record over HTTP. Query-string and form fields become
 * dictionaries keyed by column codes, which are handed to a data-layer object. ExecuteService
 * dispatches on the Operation query value to Add, Modify, Recycle, Recover, Delete, List or
 * GetInnerIDFromGuid. Most of these call ValidateRight first when CheckRight is set, normalize
 * values, and forward to the data layer through the Dal property. Records are addressed either by
 * an integer inner ID or by a Guid. Recycle and Recover set one flag through Dal.Modify instead of
 * removing rows.
 */
using System;
using System.Collections.Generic;
using CalbeRio.AdModule.Dal;
using System.Data;

namespace CalbeRio.AdModule.Bll
{    
    public class SubInstance : DbObjectBase, ISubInstance
    {

        /// <summary>
        /// All arguments go to the base class, which supplies Lang, CheckRight and DalBase used
        /// below.
        /// </summary>
        public SubInstance(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Only Add, List and GetInnerIDFromGuid set result, so Modify, Recycle, Recover and Delete
        /// return null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object result = null;
            string operatorStr = context.Request.QueryString["Operation"];
            if (operatorStr == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // Only form fields that were actually posted are copied, so absent fields never
                // appear as keys. The Name key gets Lang appended, so Lang "en" yields
                // "P1330_9_90en". Values stay strings here and Add converts them.
                string val = null;val = context.Request.Form["Name"];if (val != null) { item["P1330_9_90" + Lang] = val;}val = context.Request.Form["UserID"];if (val != null) { item["P1330_9_91"] = val;}val = context.Request.Form["UserName"];if (val != null) { item["P1330_9_92"] = val;}val = context.Request.Form["CreatorID"];if (val != null) { item["P1330_9_93"] = val;}val = context.Request.Form["Creator"];if (val != null) { item["P1330_9_94"] = val;}val = context.Request.Form["CreateTime"];if (val != null) { item["P1330_9_95"] = val;}val = context.Request.Form["IsDeleted"];if (val != null) { item["P1330_9_96"] = val;}
                result = Add(item);
            }
            else if (operatorStr == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                // Same mapping as the Add branch, so only the fields the client posted are passed
                // to Modify.
                string val = null;val = context.Request.Form["Name"];if (val != null) { item["P1330_9_90" + Lang] = val;}val = context.Request.Form["UserID"];if (val != null) { item["P1330_9_91"] = val;}val = context.Request.Form["UserName"];if (val != null) { item["P1330_9_92"] = val;}val = context.Request.Form["CreatorID"];if (val != null) { item["P1330_9_93"] = val;}val = context.Request.Form["Creator"];if (val != null) { item["P1330_9_94"] = val;}val = context.Request.Form["CreateTime"];if (val != null) { item["P1330_9_95"] = val;}val = context.Request.Form["IsDeleted"];if (val != null) { item["P1330_9_96"] = val;}
                Modify(id, item);
            }
            else if (operatorStr == "Recycle")
            {
                string id = context.Request.QueryString["ID"];
                // Several IDs can be sent joined by '|'. For "3|7|" the split gives "3", "7" and
                // "", and the empty piece is skipped, so only 3 and 7 are processed.
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recycle(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operatorStr == "Recover")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recover(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operatorStr == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operatorStr == "List")
            {
                string val = null;
                // When Page or PageSize is absent, -1 is passed through to List.
                int page = -1;
                val = context.Request.QueryString["Page"];
                if (val != null)
                {
                    page = Convert.ToInt32(val);
                }
                int pageSize = -1;
                val = context.Request.QueryString["PageSize"];
                if (val != null)
                {
                    pageSize = Convert.ToInt32(val);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operatorStr == "GetInnerIDFromGuid")
            {
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                // Any missing or unrecognized Operation value ends here with this message key.
                throw new Exception("lang_header_param");
            }
            return result;
        }
		
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// The Guid is resolved only for the rights check. Dal.Get still receives the original id,
        /// which may be an int or a Guid.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid;
                if (id is Guid)
                {
                    guid = (Guid)id;
                }
                else
                {
                    guid = Dal.GetGuidFromInnerID(id);
                }
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1330_9_88 gets a fresh Guid. A string value is parsed into a
            // Guid so the cast on return succeeds.
            if (!item.ContainsKey("P1330_9_88") || item["P1330_9_88"].ToString() == string.Empty)
            {
                item["P1330_9_88"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P1330_9_88"] is Guid))
                {
                    item["P1330_9_88"] = new Guid(item["P1330_9_88"].ToString());
                }
            }

            // P1330_9_91 must be present; a missing key throws before anything is stored. A string
            // such as a posted UserID is parsed into a Guid.
            if (!(item["P1330_9_91"] is Guid))
            {
                item["P1330_9_91"] = new Guid(item["P1330_9_91"].ToString());
            }

            // When a current user exists, its Name and ID overwrite any creator values the caller
            // supplied.
            Dictionary<string, string> currentUser = Manager.User;
            if (currentUser != null)
            {
                item["P1330_9_94"] = currentUser["Name"];
                item["P1330_9_93"] = new Guid(currentUser["ID"]);
            }
            // A supplied CreateTime is converted to DateTime; otherwise the current local time is
            // used.
            if (item.ContainsKey("P1330_9_95"))
            {
                item["P1330_9_95"] = Convert.ToDateTime(item["P1330_9_95"]);
            }
            else
            {
                item["P1330_9_95"] = DateTime.Now;
            }
            Dal.Add(item);
            // Returns the Guid chosen or parsed above, not anything produced by Dal.Add.
            return(Guid)item["P1330_9_88"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Unlike Add, P1330_9_91 is optional here and is converted only when present.
            if (changes.ContainsKey("P1330_9_91") && !(changes["P1330_9_91"] is Guid))
            {
                 changes["P1330_9_91"] = new Guid(changes["P1330_9_91"].ToString());
            }

            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Recycle writes true and Recover writes false to the same key that the IsDeleted form
            // field maps to; the row itself stays.
            changes["P1330_9_96"] = true;
            Dal.Modify(id, changes);
        }


        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1330_9_96"] = false;
            Dal.Modify(id, changes);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Forwards straight to the data layer without calling ValidateRight.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the base class's DalBase to the data-layer interface; the full namespace is needed
        /// because this class also implements an interface named ISubInstance. A DalBase of another
        /// type throws InvalidCastException on every access.
        /// </summary>
        private CalbeRio.AdModule.Dal.ISubInstance Dal
        {
            get
            {
                return (CalbeRio.AdModule.Dal.ISubInstance)DalBase;
            }
        }
    }
}
