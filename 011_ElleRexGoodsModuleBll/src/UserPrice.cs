/*
 * Business-layer object for price records tied to a goods Guid and a role Guid, mapping HTTP
 * service calls onto a data-access object. ExecuteService reads the Operation query value, builds
 * dictionaries or parses Guid and decimal values from the request, then calls the public methods.
 * When CheckRight is set, each of those calls ValidateRight before forwarding to Dal. Records are
 * reached by integer inner ID, by Guid, or by the goods/role pair through Set and the second
 * Delete overload.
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
    public class UserPrice : DbObjectBase, IUserPrice
    {
        public UserPrice(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Explicit IObject.Manager implementation backed by base.Manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Only Add, List and GetInnerIDFromGuid set result; an unknown or missing Operation
            // throws "lang_header_param".
            string action = context.Request.QueryString["Operation"];

            if (action == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // GoodsID, RoleID and Price are stored even when absent, as null. Add then
                // requires GoodsID and RoleID, because calling ToString on a null value throws.
                // Price reaches Dal.Add as the raw form string.
                item["P1856_28_415"] = context.Request.Form["GoodsID"];
                item["P1856_28_417"] = context.Request.Form["RoleID"];
                item["P1856_28_418"] = context.Request.Form["Price"];
                string value = null;
                value = context.Request.Form["SubInstanceID"];
                if (value != null) item["P1856_28_270"] = value;
                result = Add(item);
            }
            else if (action == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                // Modify only sends Price, as the raw form string or null.
                changes["P1856_28_418"] = context.Request.Form["Price"];
                Modify(id, changes);
            }
            else if (action == "Set")
            {
                // Set needs both Guids in the form. Price is parsed by Convert.ToDecimal using the
                // current culture, so "12.50" versus "12,50" depends on the server's culture.
                Guid goodsID = new Guid(context.Request.Form["GoodsID"]);
                Guid roleID = new Guid(context.Request.Form["RoleID"]);
                decimal price = Convert.ToDecimal(context.Request.Form["Price"]);
                Set(goodsID, roleID, price);
            }
            else if (action == "Delete")
            {
                // With ID present, the value is split on '|', empty pieces are skipped and each
                // inner ID is deleted in turn. Without ID, GoodsID and RoleID must both be valid
                // Guids in the query string.
                string value = context.Request.QueryString["ID"];
                if (value != null)
                {
                    string[] ids = value.Split('|');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (String.IsNullOrEmpty(ids[i])) continue;
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
                else
                {
                    Guid goodsID = new Guid(context.Request.QueryString["GoodsID"]);
                    Guid roleID = new Guid(context.Request.QueryString["RoleID"]);
                    Delete(goodsID, roleID);
                }
            }
            else if (action == "List")
            {
                string value = null;
                int page = -1;
                // Missing Page or PageSize stays -1 and is passed to Dal.List unchanged.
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
                Guid id2;
                // A non-Guid id is converted to its Guid only for ValidateRight; Dal.Get receives
                // id unchanged.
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
            // An absent or empty key gets a new Guid and a string is parsed; this value is
            // returned after the insert.
            if (!item.ContainsKey("P1856_28_413") || item["P1856_28_413"].ToString() == String.Empty)
                item["P1856_28_413"] = Guid.NewGuid();
            else if (!(item["P1856_28_413"] is Guid))
                item["P1856_28_413"] = new Guid(item["P1856_28_413"].ToString());

            // Goods and role values are normalized to Guid; bad text throws FormatException before
            // anything is stored.
            if (!(item["P1856_28_415"] is Guid))
                item["P1856_28_415"] = new Guid(item["P1856_28_415"].ToString());

            if (!(item["P1856_28_417"] is Guid))
                item["P1856_28_417"] = new Guid(item["P1856_28_417"].ToString());

            // When the user is outside CalbeRio.SystemModule and the instance row matching
            // InstanceID has P1810_3_452 true, P1856_28_270 is replaced by the user's
            // "DefaultSubInstanceIDOf" entry for this instance. A missing entry throws
            // "lang_no_default_sub_instance" with the user name and InstanceID in Data.
            Dictionary<string, string> user = Manager.User;
            if (user != null && user["Namespace"] != "CalbeRio.SystemModule" &&
                Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
            {
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
                {
                    Exception ex = new Exception("lang_no_default_sub_instance");
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, InstanceID);
                    throw ex;
                }
                item["P1856_28_270"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
            }

            Dal.Add(item);
            return (Guid)item["P1856_28_413"];
        }

        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid id2 = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", id2);
            }
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// Takes the goods/role pair instead of a record ID, so ValidateRight gets Guid.Empty; what
        /// Dal.Set does for an existing or new pair is left to Dal.
        /// </summary>
        public void Set(Guid goodsID, Guid roleID, decimal price)
        {
            if (CheckRight)
            {
                ValidateRight("Set", Guid.Empty);
            }
            Dal.Set(goodsID, roleID, price);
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
        /// Removes by goods/role pair; the rights check is not tied to one record, so Guid.Empty is
        /// passed.
        /// </summary>
        public void Delete(Guid goodsID, Guid roleID)
        {
            if (CheckRight)
            {
                ValidateRight("Delete", Guid.Empty);
            }
            Dal.Delete(goodsID, roleID);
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
        /// Casts DalBase to the price data-access interface; any other type throws
        /// InvalidCastException on use.
        /// </summary>
        private ElleRex.GoodsModule.Dal.IUserPrice Dal
        {
            get { return (ElleRex.GoodsModule.Dal.IUserPrice)DalBase; }
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
    }
}
