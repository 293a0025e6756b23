/*
 * Business-layer object for region records that turns HTTP service calls into calls on a
 * data-access object and, after writes, queues entries on a "Generate" object for the record and
 * each of its ancestors. ExecuteService reads the Operation query value, builds key/value
 * dictionaries from form fields and calls the public methods. When CheckRight is set, each of
 * those calls ValidateRight first, then normalizes identifier values and forwards to the Dal
 * property. Add, Modify, Delete and Move then call SmartUpdate, which walks the parent chain
 * through P1856_31_223.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

using CalbeRio;
using CalbeRio.SystemModule;
using CalbeRio.UserModule;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.Bll
{
    public class Region : DbObjectBase, IRegion
    {
        public Region(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Explicit IObject.Manager implementation backed by base.Manager, so callers using that
        /// interface see the same manager as the rest of the class.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Only Add, List and GetInnerIDFromGuid set result, so Modify, Delete and Move return
            // null; any other or missing Operation throws "lang_header_param".
            string action = context.Request.QueryString["Operation"];

            if (action == "Add")
            {
                // Only fields present in the form are copied, so an absent field leaves its key
                // out. The Name key gets Lang appended, so names are stored under a per-language
                // key.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) item["P1856_31_222" + Lang] = value;
                value = context.Request.Form["ParentID"];
                if (value != null) item["P1856_31_223"] = value;
                value = context.Request.Form["IsCity"];
                if (value != null) item["P1856_31_348"] = value;
                // SubInstanceID is read only on Add, and Add may still overwrite it with the
                // user's default sub-instance.
                value = context.Request.Form["SubInstanceID"];
                if (value != null) item["P1856_31_271"] = value;
                result = Add(item);
            }
            else if (action == "Modify")
            {
                // Convert.ToInt32 of a missing ID returns 0, so the call targets inner ID 0
                // instead of failing here.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) changes["P1856_31_222" + Lang] = value;
                value = context.Request.Form["ParentID"];
                if (value != null) changes["P1856_31_223"] = value;
                value = context.Request.Form["IsCity"];
                if (value != null) changes["P1856_31_348"] = value;
                Modify(id, changes);
            }
            else if (action == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (action == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (action == "List")
            {
                string value = null;
                // Page and PageSize default to -1 when absent and go to Dal.List unchanged;
                // non-numeric text throws FormatException.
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
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else throw new Exception("lang_header_param");
            return result;
        }

        /// <summary>
        /// Queues one Generate entry for the record and one for each ancestor, each holding
        /// InstanceID, "Region", Lang and that record's P1856_31_221. It skips everything when site
        /// setting P1810_1_371 converts to true. Example: a record whose parent's own parent value
        /// is Guid.Empty gets two generate.Add calls.
        /// </summary>
        private void SmartUpdate(object id)
        {
            if (Convert.ToBoolean(Manager.Site["P1810_1_371"])) return;
            using (IGenerate generate = (IGenerate)Manager.CreateObject("Generate", 0, Lang, false))
            {
                // Set before the Dal.Get calls below and not restored within this method.
                Dal.CheckRight = false;
                Dictionary<string, object> item = Dal.Get(id);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1810_52_432"] = InstanceID;
                changes["P1810_52_433"] = "Region";
                changes["P1810_52_434"] = Lang;
                changes["P1810_52_437"] = item["P1856_31_221"];
                generate.Add(changes);

                // The walk stops only when the parent value equals Guid.Empty. The shared
                // dictionary is cleared and refilled on each step, so no key from the previous
                // record carries over.
                while (!Object.Equals(item["P1856_31_223"], Guid.Empty))
                {
                    // The parent value is cast to Guid, so ancestors are fetched by Guid even when
                    // the first record was fetched by inner ID.
                    item = Dal.Get((Guid)item["P1856_31_223"]);

                    changes.Clear();
                    changes["P1810_52_432"] = InstanceID;
                    changes["P1810_52_433"] = "Region";
                    changes["P1810_52_434"] = Lang;
                    changes["P1810_52_437"] = item["P1856_31_221"];
                    generate.Add(changes);
                }
            }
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
            // ValidateRight takes a Guid, so an inner ID is converted first. The final lookup
            // still uses id as given.
            if (CheckRight)
            {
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
            // An absent or empty key gets a new Guid, a string is parsed (FormatException on bad
            // text), and an existing Guid is kept; this value is what Add returns.
            if (!item.ContainsKey("P1856_31_220") || item["P1856_31_220"].ToString() == String.Empty)
                item["P1856_31_220"] = Guid.NewGuid();
            else if (!(item["P1856_31_220"] is Guid))
                item["P1856_31_220"] = new Guid(item["P1856_31_220"].ToString());

            // Empty text or Guid.Empty text becomes DBNull.Value, so a top-level record stores no
            // parent; anything else is parsed to a Guid.
            if (item.ContainsKey("P1856_31_223"))
            {
                string value = item["P1856_31_223"].ToString();
                if (value == String.Empty || value == Guid.Empty.ToString())
                    item["P1856_31_223"] = DBNull.Value;
                else item["P1856_31_223"] = new Guid(value);
            }

            // For a user outside CalbeRio.SystemModule, when the instance row has P1810_3_452
            // true, the sub-instance is forced from the user's entry. Example: InstanceID 5
            // filters on "P1810_3_56=5" and reads key "DefaultSubInstanceIDOf5". The row is looked
            // up only after both user checks pass, and [0] needs a matching row.
            Dictionary<string, string> user = Manager.User;
            if (user != null && user["Namespace"] != "CalbeRio.SystemModule" &&
                Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
            {
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
                {
                    // The exception carries the user name in Data[1] and InstanceID in Data[2].
                    Exception ex = new Exception("lang_no_default_sub_instance");
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, InstanceID);
                    throw ex;
                }
                item["P1856_31_271"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
            }

            // SmartUpdate runs after the insert because it reads the stored record back through
            // Dal.Get.
            Dal.Add(item);
            SmartUpdate(item["P1856_31_220"]);
            return (Guid)item["P1856_31_220"];
        }

        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", id2);
            }

            if (changes.ContainsKey("P1856_31_223"))
            {
                string value = changes["P1856_31_223"].ToString();
                if (value == String.Empty || value == Guid.Empty.ToString())
                    changes["P1856_31_223"] = DBNull.Value;
                else changes["P1856_31_223"] = new Guid(value);
            }

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", id2);
            }
            // SmartUpdate must run before Dal.Delete, while the record and its parent chain can
            // still be read.
            SmartUpdate(id);
            Dal.Delete(id);
        }

        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            Dal.Move(from, to);
            // Only the record at From is passed to SmartUpdate.
            SmartUpdate(from);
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
        /// Casts DalBase to the region data-access interface; a DalBase of another type throws
        /// InvalidCastException on first use.
        /// </summary>
        private ElleRex.GoodsModule.Dal.IRegion Dal
        {
            get { return (ElleRex.GoodsModule.Dal.IRegion)DalBase; }
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
    }
}
