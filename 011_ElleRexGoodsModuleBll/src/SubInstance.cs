/*
 * Business-layer object for sub-instance records that maps HTTP service calls onto a data-access
 * object. ExecuteService picks an action from the Operation query value. It either copies form
 * fields that are present into dictionaries or splits '|'-separated inner IDs, then calls the
 * public methods. When CheckRight is set, each public method calls ValidateRight first, then
 * converts identifier values to Guid where needed and forwards to Dal. Recycle and Recover only
 * set P1856_32_240 through Dal.Modify, while Delete calls Dal.Delete.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

using CalbeRio;
using CalbeRio.SystemModule;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.Bll
{
    public class SubInstance : DbObjectBase, ISubInstance
    {
        public SubInstance(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Explicit IObject.Manager implementation that reads and writes base.Manager, so both
        /// views share one manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Only Add, List and GetInnerIDFromGuid set result; the batch actions and Modify
            // return null, and an unknown or missing Operation throws "lang_header_param".
            string action = context.Request.QueryString["Operation"];

            if (action == "Add")
            {
                // Only fields present in the form are copied. The Name key gets Lang appended, and
                // CreatorID and Creator may be replaced in Add when a user is known.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) item["P1856_32_234" + Lang] = value;
                value = context.Request.Form["UserID"];
                if (value != null) item["P1856_32_235"] = value;
                value = context.Request.Form["UserName"];
                if (value != null) item["P1856_32_236"] = value;
                value = context.Request.Form["CreatorID"];
                if (value != null) item["P1856_32_237"] = value;
                value = context.Request.Form["Creator"];
                if (value != null) item["P1856_32_238"] = value;
                value = context.Request.Form["CreateTime"];
                if (value != null) item["P1856_32_239"] = value;
                value = context.Request.Form["IsDeleted"];
                if (value != null) item["P1856_32_240"] = value;
                result = Add(item);
            }
            else if (action == "Modify")
            {
                // A missing ID converts to 0 rather than throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) changes["P1856_32_234" + Lang] = value;
                value = context.Request.Form["UserID"];
                if (value != null) changes["P1856_32_235"] = value;
                value = context.Request.Form["UserName"];
                if (value != null) changes["P1856_32_236"] = value;
                value = context.Request.Form["CreatorID"];
                if (value != null) changes["P1856_32_237"] = value;
                value = context.Request.Form["Creator"];
                if (value != null) changes["P1856_32_238"] = value;
                value = context.Request.Form["CreateTime"];
                if (value != null) changes["P1856_32_239"] = value;
                value = context.Request.Form["IsDeleted"];
                if (value != null) changes["P1856_32_240"] = value;
                Modify(id, changes);
            }
            else if (action == "Recycle")
            {
                // ID is required and holds inner IDs joined by '|'; for "3|7|" Recycle runs for 3
                // and then 7, and the trailing empty piece is skipped. Each ID is handled on its
                // own, so an error partway leaves earlier IDs already changed.
                string value = context.Request.QueryString["ID"];
                string[] ids = value.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (String.IsNullOrEmpty(ids[i])) continue;
                    Recycle(Convert.ToInt32(ids[i]));
                }
            }
            else if (action == "Recover")
            {
                // Same '|'-separated form as Recycle; each ID gets P1856_32_240 set back to false.
                string value = context.Request.QueryString["ID"];
                string[] ids = value.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (String.IsNullOrEmpty(ids[i])) continue;
                    Recover(Convert.ToInt32(ids[i]));
                }
            }
            else if (action == "Delete")
            {
                // Same '|'-separated form, but each ID goes through Delete rather than the
                // P1856_32_240 flag.
                string value = context.Request.QueryString["ID"];
                string[] ids = value.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (String.IsNullOrEmpty(ids[i])) continue;
                    Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (action == "List")
            {
                string value = null;
                // Missing Page or PageSize stays -1 and is passed to Dal.List unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = Convert.ToInt32(value);
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = Convert.ToInt32(value);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (action == "GetInnerIDFromGuid")
            {
                // A missing or badly formed Guid string throws before the lookup.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else throw new Exception("lang_header_param");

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

        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                // ValidateRight needs a Guid, so an inner ID is converted first; Dal.Get still
                // receives id as given.
                Guid id2;
                if (id is Guid) id2 = (Guid)id; else id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", id2);
            }
            return Dal.Get(id);
        }

        public Guid Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // An absent or empty key gets a new Guid and a string is parsed; this is the value Add
            // returns.
            if (!item.ContainsKey("P1856_32_230") || item["P1856_32_230"].ToString() == String.Empty)
                item["P1856_32_230"] = Guid.NewGuid();
            else if (!(item["P1856_32_230"] is Guid))
                item["P1856_32_230"] = new Guid(item["P1856_32_230"].ToString());

            // Key P1856_32_235 must be present, because the indexer throws KeyNotFoundException
            // otherwise. A null value makes ToString throw, and non-Guid text throws
            // FormatException.
            if (!(item["P1856_32_235"] is Guid))
                item["P1856_32_235"] = new Guid(item["P1856_32_235"].ToString());

            // With a user present, Name and ID from the user overwrite P1856_32_238 and
            // P1856_32_237, so form values for those keys only survive when Manager.User is null.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P1856_32_238"] = user["Name"];
                item["P1856_32_237"] = new Guid(user["ID"]);
            }

            // A supplied time is converted with Convert.ToDateTime, which uses the current culture
            // for strings; otherwise the local DateTime.Now is stored.
            if (item.ContainsKey("P1856_32_239"))
                item["P1856_32_239"] = Convert.ToDateTime(item["P1856_32_239"]);
            else item["P1856_32_239"] = DateTime.Now;

            Dal.Add(item);
            return (Guid)item["P1856_32_230"];
        }

        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", id2);
            }

            // Only P1856_32_235 is converted, and only when present and not already a Guid; other
            // values reach Dal.Modify as the strings that were passed in.
            if (changes.ContainsKey("P1856_32_235") && !(changes["P1856_32_235"] is Guid))
                changes["P1856_32_235"] = new Guid(changes["P1856_32_235"].ToString());

            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", id2);
            }
            Dal.Delete(id);
        }

        /// <summary>
        /// Soft removal: sets P1856_32_240 to true, checked under the "Recycle" right, and Recover
        /// reverses it.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", id2);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_32_240"] = true;
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// Sets P1856_32_240 to false under the "Recover" right, undoing Recycle.
        /// </summary>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", id2);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_32_240"] = false;
            Dal.Modify(id, changes);
        }

        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Casts DalBase to the sub-instance data-access interface; any other type throws
        /// InvalidCastException on use.
        /// </summary>
        private ElleRex.GoodsModule.Dal.ISubInstance Dal
        {
            get { return (ElleRex.GoodsModule.Dal.ISubInstance)DalBase; }
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
    }
}
