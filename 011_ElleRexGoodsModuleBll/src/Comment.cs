using System;
using System.Collections.Generic;
using System.Web.Compilation;
using System.Data;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// Business layer for records built from order, detail, goods, score, content, reply and
    /// sub-instance values; each public operation optionally calls ValidateRight and then hands off
    /// to the data layer reached through Dal.
    /// </summary>
    public class Comment : CalbeRio.DbObjectBase, IComment
    {
        public Comment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }
        /// <summary>
        /// Dispatches on the Operation query value; Add returns the new record's Guid and List
        /// returns a DataTable, while Reply and Delete leave the result null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object returnvalue = null;
            string oper = context.Request.QueryString["Operation"];
            if (oper == "Add")
            {
                Dictionary<string, object> vlist = new Dictionary<string, object>();
                string fv = null;
                // OrderID is copied even when it is absent, so the key is always present when Add
                // runs; the other form fields are added only when the form carries them.
                vlist["P1856_22_378"] = context.Request.Form["OrderID"];
                fv = context.Request.Form["DetailID"];
                if (fv != null) vlist["P1856_22_283"] = fv;
                fv = context.Request.Form["GoodsID"];
                if (fv != null) vlist["P1856_22_284"] = fv;
                fv = context.Request.Form["Score"];
                if (fv != null) vlist["P1856_22_231"] = fv;
                fv = context.Request.Form["Content"];
                if (fv != null) vlist["P1856_22_380"] = fv;
                fv = context.Request.Form["Reply"];
                if (fv != null) vlist["P1856_22_232"] = fv;
                fv = context.Request.Form["SubInstanceID"];
                if (fv != null) vlist["P1856_22_269"] = fv;

                returnvalue = Add(vlist);
            }
            else if (oper == "Reply")
            {
                // Convert.ToInt32 turns a missing ID into 0 rather than throwing.
                int Id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Reply(Id, context.Request.Form["Reply"]);
            }
            else if (oper == "Delete")
            {
                string Id = context.Request.QueryString["ID"];
                // ID holds several inner ids joined by '|', so "3|7|" deletes 3 and then 7 and
                // skips the empty trailing piece.
                string[] ItemList = Id.Split('|');
                for (int i = 0; i < ItemList.Length; i++)
                {
                    if (string.IsNullOrEmpty(ItemList[i])) continue;
                    // Items are deleted one at a time, so an exception on a later item leaves the
                    // earlier ones already deleted.
                    Delete(Convert.ToInt32(ItemList[i]));
                }
            }
            else if (oper == "List")
            {
                string fv = null;
                // Page and PageSize stay -1 when absent and are passed to List unchanged.
                int page = -1;
                fv = context.Request.QueryString["Page"];
                if (fv != null) page = Convert.ToInt32(fv);
                int pageSize = -1;
                fv = context.Request.QueryString["PageSize"];
                if (fv != null) pageSize = Convert.ToInt32(fv);
                string Condition = context.Request.QueryString["Condition"];
                string Sort = context.Request.QueryString["Sort"];
                returnvalue = List(page, pageSize, Condition, Sort);
            }
            else
            {
                // Any other Operation value, including a missing one, ends the request with this
                // exception.
                throw new Exception("lang_header_param");
            }
            return returnvalue;
        }
        public int GetInnerIDFromGuid(Guid guid)
        {
            return ((CalbeRio.IDalBase)Dal).GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return ((CalbeRio.IDalBase)Dal).GetGuidFromInnerID(id);
        }
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = Guid.Empty;
                // Get accepts either a Guid or an inner id; the rights check always needs a Guid,
                // but Dal.Get still receives the id as given.
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = ((CalbeRio.IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return ((CalbeRio.IDalBase)Dal).Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // No record exists yet, so the check is made against Guid.Empty instead of a
                // record guid.
                ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty key gets a fresh Guid, and text is parsed into one;
            // ExecuteService never sets this key, so requests through it always get a new Guid.
            if (!item.ContainsKey("P1856_22_376") || item["P1856_22_376"].ToString() == string.Empty)
                item["P1856_22_376"] = Guid.NewGuid();
            else
            {
                if (!(item["P1856_22_376"] is Guid))
                    item["P1856_22_376"] = new Guid(item["P1856_22_376"].ToString());
            }
            if (!(item["P1856_22_378"] is Guid))
                item["P1856_22_378"] = new Guid(item["P1856_22_378"].ToString());
            if (item.ContainsKey("P1856_22_283"))
            {
                string detailvalue = item["P1856_22_283"].ToString();
                // Each optional reference key normalises the same way: an empty string or the text
                // of Guid.Empty becomes DBNull, and any other text is parsed as a Guid.
                if (detailvalue == string.Empty || detailvalue == Guid.Empty.ToString())
                    item["P1856_22_283"] = System.DBNull.Value;
                else
                    item["P1856_22_283"] = new Guid(detailvalue);
            }
            if (item.ContainsKey("P1856_22_284"))
            {
                string Goodsvalue = item["P1856_22_284"].ToString();
                if (Goodsvalue == string.Empty || Goodsvalue == Guid.Empty.ToString())
                    item["P1856_22_284"] = System.DBNull.Value;
                else
                    item["P1856_22_284"] = new Guid(Goodsvalue);
            }
            Dictionary<string, string> user = base.Manager.User;
            // The author name, id and time are stamped only when a user is present; otherwise
            // these keys keep whatever the caller supplied.
            if (user != null)
            {
                item["P1856_22_381"] = user["Name"];
                item["P1856_22_382"] = new Guid(user["ID"]);
                item["P1856_22_383"] = DateTime.Now;
            }
            if (item.ContainsKey("P1856_22_269"))
            {
                string subvalue = item["P1856_22_269"].ToString();
                if (subvalue == string.Empty || subvalue == Guid.Empty.ToString())
                    item["P1856_22_269"] = System.DBNull.Value;
                else
                    item["P1856_22_269"] = new Guid(subvalue);
            }
            ((CalbeRio.IDalBase)Dal).Add(item);
            // The cast holds because the steps above always leave a Guid under this key.
            return (Guid)item["P1856_22_376"];
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            ((CalbeRio.IDalBase)Dal).Delete(id);
        }

        /// <summary>
        /// Sends Modify only the reply text plus the replier's name, id and time, so no other
        /// column is changed; these keys differ from the ones Add stamps.
        /// </summary>
        public void Reply(int id, string reply)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Reply", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_22_232"] = reply;
            Dictionary<string, string> user = base.Manager.User;
            // The user dictionary is read with no null check.
            changes["P1856_22_384"] = user["Name"];
            changes["P1856_22_385"] = new Guid(user["ID"]);
            changes["P1856_22_386"] = DateTime.Now;
            ((CalbeRio.IDalBase)Dal).Modify(id, changes);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return ((CalbeRio.IDalBase)Dal).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Passes the condition straight to the data layer, with no ValidateRight call.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return ((CalbeRio.IDalBase)Dal).GetRecordCount(condition);
        }
        /// <summary>
        /// Casts the base DalBase to the module's comment data interface; the methods above then
        /// cast it again to CalbeRio.IDalBase to reach the generic operations.
        /// </summary>
        private ElleRex.GoodsModule.Dal.IComment Dal
        {
            get
            {
                return (ElleRex.GoodsModule.Dal.IComment)base.DalBase;
            }
        }

        /// <summary>
        /// The explicit IObject.Manager reads and writes the base Manager, which is the object
        /// whose User Add and Reply read.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }
    }
}
