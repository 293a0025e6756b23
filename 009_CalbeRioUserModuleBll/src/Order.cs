/*
 * Business layer for orders and their detail lines. ExecuteService reads an Operation name from
 * the query string, turns posted form fields into dictionaries keyed by storage column names, and
 * calls the matching method. Each method checks rights when CheckRight is set and then writes
 * through the Dal. Pay, Refund and Renew also post money entries through a User.Money object,
 * using titles and memos from Module.Dictionary. Deliver, Return, Finish and Renew compute service
 * end times, and DeliverInnerApp and ReturnInnerApp update sub-instance records found through
 * Manager metadata tables.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

using CalbeRio;
using CalbeRio.UserModule.Dal;
using CalbeRio.UserModule.User;
using CalbeRio.SystemModule.Module;

namespace CalbeRio.UserModule.Bll
{
    /// <summary>
    /// Implements IOrder on top of DbObjectBase. Get, Add, Modify, Delete, List and every lifecycle
    /// method call ValidateRight first when CheckRight is true, passing the record's Guid, or
    /// Guid.Empty for Add and List.
    /// </summary>
    public class Order : DbObjectBase, IOrder
    {
        #region 构造函数

        /// <summary>
        /// Passes all four values to DbObjectBase unchanged and adds no state of its own.
        /// </summary>
        public Order(int instanceID, string lang, bool checkRight,
            string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #endregion 构造函数

        #region DAL模块

        /// <summary>
        /// Typed view of the inherited DalBase. The cast throws InvalidCastException if the base
        /// holds a data layer that does not implement the DAL IOrder interface, so every method
        /// below depends on that pairing.
        /// </summary>
        private CalbeRio.UserModule.Dal.IOrder Dal
        {
            get { return (CalbeRio.UserModule.Dal.IOrder)this.DalBase; }
        }

        #endregion DAL模块

        #region IObject成员

        /// <summary>
        /// Explicit IObject implementation that forwards both get and set to the inherited Manager.
        /// Manager supplies the current user, CreateObject and the metadata tables used by the
        /// methods below.
        /// </summary>
        CalbeRio.IManager IObject.Manager
        {
            get { return this.Manager; }
            set { this.Manager = value; }
        }

        #endregion IObject成员

        #region IDbObject成员

        /// <summary>
        /// Dispatches on the Operation query value using exact, case-sensitive string matches. Any
        /// other value, including a missing one, throws an Exception whose message is the
        /// lang_header_param key. Only Add, List and GetInnerIDFromGuid set a return value; every
        /// other branch returns null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object returnValue = null;
            String operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Each posted form field that is present is copied as a string under its column
                // key. Absent fields leave the key out, so Add's defaults apply to them: a new ID,
                // a timestamp number, and the current user as creator. Type conversion happens in
                // Add, not here.
                Dictionary<string, object> item =
                    new Dictionary<string, object>();
                string value = null;
                // A posted ID becomes the record Guid. Add parses it and throws FormatException if
                // it is not Guid text.
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item["P1580_11_108"] = value;
                }
                value = context.Request.Form["No"];
                if (value != null)
                {
                    item["P1580_11_110"] = value;
                }
                value = context.Request.Form["Title"];
                if (value != null)
                {
                    item["P1580_11_111"] = value;
                }
                value = context.Request.Form["AgentID"];
                if (value != null)
                {
                    item["P1580_11_112"] = value;
                }
                value = context.Request.Form["AgentName"];
                if (value != null)
                {
                    item["P1580_11_113"] = value;
                }
                // UserID has no default. Add reads this key unconditionally, so an Add request
                // without it fails with KeyNotFoundException.
                value = context.Request.Form["UserID"];
                if (value != null)
                {
                    item["P1580_11_114"] = value;
                }
                value = context.Request.Form["UserName"];
                if (value != null)
                {
                    item["P1580_11_115"] = value;
                }
                value = context.Request.Form["CompanyID"];
                if (value != null)
                {
                    item["P1580_11_261"] = value;
                }
                value = context.Request.Form["CompanyName"];
                if (value != null)
                {
                    item["P1580_11_262"] = value;
                }
                value = context.Request.Form["AppID"];
                if (value != null)
                {
                    item["P1580_11_263"] = value;
                }
                value = context.Request.Form["ComboID"];
                if (value != null)
                {
                    item["P1580_11_174"] = value;
                }
                value = context.Request.Form["ComboNo"];
                if (value != null)
                {
                    item["P1580_11_175"] = value;
                }
                value = context.Request.Form["PriceAdjustment"];
                if (value != null)
                {
                    item["P1580_11_116"] = value;
                }
                value = context.Request.Form["UserMemo"];
                if (value != null)
                {
                    item["P1580_11_117"] = value;
                }
                value = context.Request.Form["AdminMemo"];
                if (value != null)
                {
                    item["P1580_11_212"] = value;
                }
                value = context.Request.Form["IsAgentPay"];
                if (value != null)
                {
                    item["P1580_11_118"] = value;
                }
                value = context.Request.Form["AgentPrice"];
                if (value != null)
                {
                    item["P1580_11_119"] = value;
                }
                value = context.Request.Form["Price"];
                if (value != null)
                {
                    item["P1580_11_120"] = value;
                }
                value = context.Request.Form["Sum"];
                if (value != null)
                {
                    item["P1580_11_121"] = value;
                }
                value = context.Request.Form["TimeUnit"];
                if (value != null)
                {
                    item["P1580_11_159"] = value;
                }
                value = context.Request.Form["TimeAmount"];
                if (value != null)
                {
                    item["P1580_11_243"] = value;
                }
                // Returns the new record's Guid, taken from the normalized dictionary inside Add.
                returnValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record is chosen by the integer inner ID in the query string, not by its
                // Guid. Convert.ToInt32 of a missing ID gives 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only fields present in the form are included, so omitted columns keep their
                // stored values. A No that is present but empty is replaced with a timestamp
                // inside Modify.
                Dictionary<string, object> changes =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    changes["P1580_11_108"] = value;
                }
                value = context.Request.Form["No"];
                if (value != null)
                {
                    changes["P1580_11_110"] = value;
                }
                value = context.Request.Form["Title"];
                if (value != null)
                {
                    changes["P1580_11_111"] = value;
                }
                value = context.Request.Form["AgentID"];
                if (value != null)
                {
                    changes["P1580_11_112"] = value;
                }
                value = context.Request.Form["AgentName"];
                if (value != null)
                {
                    changes["P1580_11_113"] = value;
                }
                value = context.Request.Form["UserID"];
                if (value != null)
                {
                    changes["P1580_11_114"] = value;
                }
                value = context.Request.Form["UserName"];
                if (value != null)
                {
                    changes["P1580_11_115"] = value;
                }
                value = context.Request.Form["CompanyID"];
                if (value != null)
                {
                    changes["P1580_11_261"] = value;
                }
                value = context.Request.Form["CompanyName"];
                if (value != null)
                {
                    changes["P1580_11_262"] = value;
                }
                value = context.Request.Form["AppID"];
                if (value != null)
                {
                    changes["P1580_11_263"] = value;
                }
                value = context.Request.Form["ComboID"];
                if (value != null)
                {
                    changes["P1580_11_174"] = value;
                }
                value = context.Request.Form["ComboNo"];
                if (value != null)
                {
                    changes["P1580_11_175"] = value;
                }
                value = context.Request.Form["PriceAdjustment"];
                if (value != null)
                {
                    changes["P1580_11_116"] = value;
                }
                value = context.Request.Form["UserMemo"];
                if (value != null)
                {
                    changes["P1580_11_117"] = value;
                }
                value = context.Request.Form["AdminMemo"];
                if (value != null)
                {
                    changes["P1580_11_212"] = value;
                }
                value = context.Request.Form["IsAgentPay"];
                if (value != null)
                {
                    changes["P1580_11_118"] = value;
                }
                value = context.Request.Form["AgentPrice"];
                if (value != null)
                {
                    changes["P1580_11_119"] = value;
                }
                value = context.Request.Form["Price"];
                if (value != null)
                {
                    changes["P1580_11_120"] = value;
                }
                value = context.Request.Form["Sum"];
                if (value != null)
                {
                    changes["P1580_11_121"] = value;
                }
                value = context.Request.Form["TimeUnit"];
                if (value != null)
                {
                    changes["P1580_11_159"] = value;
                }
                value = context.Request.Form["TimeAmount"];
                if (value != null)
                {
                    changes["P1580_11_243"] = value;
                }
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner IDs joined by '|', and empty pieces are skipped, so
                // "3|7|" deletes 3 and then 7. Each ID is deleted by a separate call, in list
                // order. A missing ID throws at Split.
                String id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // Page and PageSize default to -1 when not posted. Condition and Sort are passed
                // through unchanged, and are null when absent.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnValue = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // Parses the ID as a Guid, throwing FormatException on bad text, and returns the
                // matching inner integer ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnValue = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "Accept")
            {
                // Uses the same '|'-separated ID list as Delete; each order is marked accepted by
                // its own call.
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Accept(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Pay")
            {
                // Builds the payment data. Amount is optional; when it is absent, Pay charges the
                // whole outstanding balance. PayTime defaults to the server's current local time
                // and PayMemo to DBNull, so Pay can always read both keys.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Amount"];
                if (value != null)
                {
                    data["P1580_11_122"] = Convert.ToDecimal(value);
                }
                value = context.Request.Form["PayTime"];
                if (value != null)
                {
                    data["P1580_11_213"] = Convert.ToDateTime(value);
                }
                else
                {
                    data["P1580_11_213"] = DateTime.Now;
                }
                value = context.Request.Form["PayMemo"];
                if (value != null)
                {
                    data["P1580_11_214"] = value;
                }
                else
                {
                    data["P1580_11_214"] = DBNull.Value;
                }
                this.Pay(id, data);
            }
            else if (operation == "Refund")
            {
                // Mirrors the Pay branch: without Amount, the whole paid total is refunded.
                // RefundTime and the memo are always present in data, defaulting to now and
                // DBNull. The memo is read from the ReturnMemo form field, the same name the
                // Return branch reads.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Amount"];
                if (value != null)
                {
                    data["P1580_11_122"] = Convert.ToDecimal(value);
                }
                value = context.Request.Form["RefundTime"];
                if (value != null)
                {
                    data["P1580_11_215"] = Convert.ToDateTime(value);
                }
                else
                {
                    data["P1580_11_215"] = DateTime.Now;
                }
                value = context.Request.Form["ReturnMemo"];
                if (value != null)
                {
                    data["P1580_11_216"] = value;
                }
                else
                {
                    data["P1580_11_216"] = DBNull.Value;
                }
                this.Refund(id, data);
            }
            else if (operation == "Deliver")
            {
                // DeliverTime is always a DateTime here, which Deliver needs because it casts the
                // value directly. DeliverMemo defaults to DBNull.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["DeliverTime"];
                if (value != null)
                {
                    data["P1580_11_217"] = Convert.ToDateTime(value);
                }
                else
                {
                    data["P1580_11_217"] = DateTime.Now;
                }
                value = context.Request.Form["DeliverMemo"];
                if (value != null)
                {
                    data["P1580_11_218"] = value;
                }
                else
                {
                    data["P1580_11_218"] = DBNull.Value;
                }
                this.Deliver(id, data);
            }
            else if (operation == "Return")
            {
                // ReturnTime defaults to now and ReturnMemo to DBNull, and Return stores both as
                // given. The new end time is derived from stored order values, not from these.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ReturnTime"];
                if (value != null)
                {
                    data["P1580_11_219"] = Convert.ToDateTime(value);
                }
                else
                {
                    data["P1580_11_219"] = DateTime.Now;
                }
                value = context.Request.Form["ReturnMemo"];
                if (value != null)
                {
                    data["P1580_11_220"] = value;
                }
                else
                {
                    data["P1580_11_220"] = DBNull.Value;
                }
                this.Return(id, data);
            }
            else if (operation == "Finish")
            {
                // StartTime is optional and is shared by every ID in the list. When it is absent,
                // Finish leaves the service period columns as stored.
                String id = context.Request.QueryString["ID"];
                DateTime? startTime = null;
                if (!string.IsNullOrEmpty(context.Request.QueryString["StartTime"]))
                {
                    startTime = Convert.ToDateTime(context.Request.QueryString["StartTime"]);
                }
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Finish(Convert.ToInt32(ids[i]), startTime);
                    }
                }
            }
            else if (operation == "Cancel")
            {
                // Each listed order is cancelled separately. Cancel only writes one status column
                // and does no money or period handling.
                String id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Cancel(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Archive")
            {
                // Same list handling. Archive writes value 3 to the same column that Cancel sets
                // to 2 and Finish sets to 1.
                String id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Archive(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Renew")
            {
                // RenewTime defaults to now and is used both as the money entry time and as the
                // stored renewal time. RenewMemo defaults to DBNull.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data =
                    new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["RenewTime"];
                if (value != null)
                {
                    data["P1580_11_226"] = Convert.ToDateTime(value);
                }
                else
                {
                    data["P1580_11_226"] = DateTime.Now;
                }
                value = context.Request.Form["RenewMemo"];
                if (value != null)
                {
                    data["P1580_11_227"] = value;
                }
                else
                {
                    data["P1580_11_227"] = DBNull.Value;
                }
                this.Renew(id, data);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return returnValue;
        }

        #endregion IDbObject成员

        #region IRecordObject成员

        /// <summary>
        /// These lookups pass straight through to the Dal without a rights check. Get, Modify and
        /// Delete use GetGuidFromInnerID to turn an inner ID into the Guid that ValidateRight
        /// expects.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(Object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        //根据访问用户级别及限制条件进行验证
        public Dictionary<string, object> Get(Object id)
        {
            // Get accepts either the record Guid or its inner ID. For the rights check, a Guid is
            // used directly and anything else is looked up, while the Dal receives the id exactly
            // as passed.
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                {
                    guid = (Guid)id;
                }
                else
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                }
                ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        //根据访问用户级别及限制条件进行验证
        public Guid Add(Dictionary<string, object> item)
        {
            // No record exists yet, so the right is checked against Guid.Empty.
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            //处理ID
            if (!item.ContainsKey("P1580_11_108")
                || item["P1580_11_108"].ToString() == string.Empty)
            {
                // A missing or empty ID gets a fresh Guid, a string ID is parsed, and a value
                // already typed Guid is kept. Either way the key ends up holding a Guid, which the
                // cast in the return statement relies on.
                item["P1580_11_108"] = Guid.NewGuid();
            }
            else if (!(item["P1580_11_108"] is System.Guid))
            {
                item["P1580_11_108"] = new Guid(
                    item["P1580_11_108"].ToString());
            }
            //处理编号缺省值
            if (!item.ContainsKey("P1580_11_110")
                || Convert.ToString(item["P1580_11_110"]).Length == 0)
            {
                // The default order number comes from the local clock in yyyyMMddHHmmss form, a
                // 14-digit string ending in 140509 at 14:05:09. Two orders added within the same
                // second get the same number.
                item["P1580_11_110"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            //处理代理UUID
            if (item.ContainsKey("P1580_11_112"))
            {
                // For the agent ID, empty text or the text of Guid.Empty is stored as DBNull;
                // anything else must parse as a Guid. A value already typed Guid also passes,
                // because its ToString gives parseable text.
                var idvalue = item["P1580_11_112"].ToString();
                if (idvalue == string.Empty
                    || idvalue == Guid.Empty.ToString())
                {
                    item["P1580_11_112"] = DBNull.Value;
                }
                else
                {
                    item["P1580_11_112"] = new Guid(idvalue);
                }
            }
            if (item.ContainsKey("P1580_11_113"))
            {
                // An empty or null agent name is stored as DBNull rather than an empty string.
                var idvalue = Convert.ToString(item["P1580_11_113"]);
                if (string.IsNullOrEmpty(idvalue))
                {
                    item["P1580_11_113"] = DBNull.Value;
                }
            }

            //处理用户ID
            item["P1580_11_114"] = new Guid(
                item["P1580_11_114"].ToString());
            //ComboID
            if (item.ContainsKey("P1580_11_174"))
            {
                // ComboID follows the same rule as the agent ID: empty or Guid.Empty text becomes
                // DBNull, and anything else becomes a parsed Guid.
                var idvalue = item["P1580_11_174"].ToString();
                if (idvalue == string.Empty
                    || idvalue == Guid.Empty.ToString())
                {
                    item["P1580_11_174"] = DBNull.Value;
                }
                else
                {
                    item["P1580_11_174"] = new Guid(idvalue);
                }
            }
            //处理创建人
            if (item.ContainsKey("P1580_11_128")
                && !string.IsNullOrEmpty(
                Convert.ToString(item["P1580_11_128"])))
            {
                // An explicit, non-empty creator ID is parsed as a Guid. Otherwise the creator
                // name and ID come from the current user.
                item["P1580_11_128"] = new Guid(
                    item["P1580_11_128"].ToString());
            }
            else
            {
                // Manager.User is a string map, and its ID entry must be Guid text or new Guid
                // throws. With no logged-in user, neither creator column is set.
                Dictionary<String, String> user = this.Manager.User;
                if (user != null)
                {
                    item["P1580_11_129"] = user["Name"];
                    item["P1580_11_128"] = new Guid(user["ID"]);
                }
            }
            if (item.ContainsKey("P1580_11_130"))
            {
                // A supplied creation time is converted with Convert.ToDateTime; otherwise the
                // current local time is used.
                item["P1580_11_130"] = Convert.ToDateTime(item["P1580_11_130"]);
            }
            else
            {
                item["P1580_11_130"] = DateTime.Now;
            }

            if (item.ContainsKey("P1580_11_133"))
            {
                // The modification time gets the same treatment. Both defaults read DateTime.Now
                // separately, so they are not guaranteed to be identical.
                item["P1580_11_133"] = Convert.ToDateTime(item["P1580_11_133"]);
            }
            else
            {
                item["P1580_11_133"] = DateTime.Now;
            }

            // The Dal receives the normalized dictionary, and the Guid is then read back from it.
            // This is why the ID step must always leave a Guid under that key.
            this.Dal.Add(item);
            return (Guid)item["P1580_11_108"];
        }

        //根据访问用户级别及限制条件进行验证
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Rights are checked against the Guid of the target inner ID, looked up before any
            // change is normalized.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            //处理编号缺省值
            if (changes.ContainsKey("P1580_11_110")
                && Convert.ToString(changes["P1580_11_110"]).Length == 0)
            {
                // Unlike Add, a missing No is left alone; only an explicitly empty one is replaced
                // with the timestamp. A partial update therefore does not renumber the order.
                changes["P1580_11_110"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            //处理代理UUID
            if (changes.ContainsKey("P1580_11_112"))
            {
                // Agent ID, agent name, UserID and ComboID are normalized as in Add, with empty or
                // Guid.Empty text becoming DBNull. As in Add, the caller's dictionary is changed
                // in place.
                var idvalue = changes["P1580_11_112"].ToString();
                if (idvalue == string.Empty
                    || idvalue == Guid.Empty.ToString())
                {
                    changes["P1580_11_112"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_11_112"] = new Guid(idvalue);
                }
            }
            if (changes.ContainsKey("P1580_11_113"))
            {
                var idvalue = Convert.ToString(changes["P1580_11_113"]);
                if (string.IsNullOrEmpty(idvalue))
                {
                    changes["P1580_11_113"] = DBNull.Value;
                }
            }
            //UserID
            if (changes.ContainsKey("P1580_11_114"))
            {
                var idvalue = changes["P1580_11_114"].ToString();
                if (idvalue == string.Empty
                    || idvalue == Guid.Empty.ToString())
                {
                    changes["P1580_11_114"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_11_114"] = new Guid(idvalue);
                }
            }
            if (changes.ContainsKey("P1580_11_114"))
            {
                changes["P1580_11_114"] = new Guid(
                    changes["P1580_11_114"].ToString());
            }
            //ComboID
            if (changes.ContainsKey("P1580_11_174"))
            {
                var idvalue = changes["P1580_11_174"].ToString();
                if (idvalue == string.Empty
                    || idvalue == Guid.Empty.ToString())
                {
                    changes["P1580_11_174"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_11_174"] = new Guid(idvalue);
                }
            }
            //处理修改人
            if (changes.ContainsKey("P1580_11_131"))
            {
                // An explicit modifier ID is parsed as a Guid. Otherwise the current user is
                // recorded as modifier name and ID, and nothing is recorded when there is no user.
                changes["P1580_11_131"] = new Guid(
                    changes["P1580_11_131"].ToString());
            }
            else
            {
                Dictionary<String, String> user = this.Manager.User;
                if (user != null)
                {
                    changes["P1580_11_132"] = user["Name"];
                    changes["P1580_11_131"] = new Guid(user["ID"]);
                }
            }
            if (changes.ContainsKey("P1580_11_133"))
            {
                // The modification time is converted only when supplied; no default is added for
                // it here.
                changes["P1580_11_133"] = Convert.ToDateTime(
                    changes["P1580_11_133"]);
            }
            this.Dal.Modify(id, changes);
        }

        //根据访问用户级别及限制条件进行验证
        public void Delete(int id)
        {
            // Checks rights on the record's Guid, then deletes by inner ID. No detail lines or
            // money entries are touched here.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        //根据访问用户级别及限制条件进行验证
        public DataTable List(int page, int pageSize,
            string condition, string sort)
        {
            // List passes condition and sort straight to the Dal as strings, after a rights check
            // against Guid.Empty.
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion IRecordObject成员

        #region IOrder成员

        /// <summary>
        /// Sets only the accepted flag column to true; no status, money or time columns change.
        /// Deliver sets the same flag when it activates a fully paid order.
        /// </summary>
        public void Accept(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Accept", guid);
            }
            Dictionary<string, object> changes =
                new Dictionary<string, object>();
            changes["P1580_11_123"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Records a payment: charges the payer's account, credits an agent rebate when the order
        /// becomes fully paid, and saves the new paid total and status. For orders whose
        /// P1580_11_125 is 0, it then continues straight into Deliver. data must hold P1580_11_213
        /// and P1580_11_214, which ExecuteService always supplies.
        /// </summary>
        public void Pay(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Pay", guid);
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            Dictionary<String, String> user = this.Manager.User;
            // A logged-in user is required even when CheckRight is off, because the payer is
            // decided by comparing the user with the order's agent.
            if (user == null)
            {
                throw new Exception("lang_no_right");
            }
            // sum is the order total (the Sum field) and payment is the amount paid so far, both
            // read from the currently stored row.
            decimal sum = Convert.ToDecimal(
                order["P1580_11_121"]);
            decimal payment = Convert.ToDecimal(
                order["P1580_11_122"]);

            //处理支付金额
            decimal amount = sum - payment;
            // Without an explicit amount, the outstanding balance is charged. For example, sum 100
            // and payment 30 give amount 70 and a new payment of 100, while an explicit 20 gives a
            // new payment of 50. An explicit amount is not limited to the outstanding balance.
            if (data.ContainsKey("P1580_11_122"))
            {
                amount = Convert.ToDecimal(data["P1580_11_122"]);
            }
            payment += amount;
            //订单是否为代理订单
            bool isAgent = false;
            // The order counts as paid by the agent when the stored agent ID's text equals the
            // current user's ID string. Guid.ToString produces lowercase hyphenated text, so the
            // user ID must use that same form to match.
            if (order["P1580_11_112"].ToString() == user["ID"])
            {
                isAgent = true;
            }
            string memo = string.Empty;
            string memo2 = string.Empty;
            string rebateMemo = string.Empty;
            string rebateMemo2 = string.Empty;
            // Looks up four localized texts: charge title, charge memo, rebate title and rebate
            // memo. In each memo, {#1#} is replaced by the order Title and {#2#} by its No. The
            // Dictionary object is created with instance 0 and disposed at the end of the block.
            using (IDictionary dict = (IDictionary)
                this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                Dictionary<string, object> memo3 =
                    null;
                memo3 = dict.Get("CalbeRio.UserModule", "lang_pay_order_title");
                memo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_pay_order_memo");
                memo2 = memo3["P1810_40_339"].ToString();
                memo2 = memo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                memo2 = memo2.Replace("{#2#}",
                    order["P1580_11_110"].ToString());
                memo3 = dict.Get(
                    "CalbeRio.UserModule", "lang_pay_order_rebate_title");
                rebateMemo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_pay_order_rebate_memo");
                rebateMemo2 = memo3["P1810_40_339"].ToString();
                rebateMemo2 = rebateMemo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                rebateMemo2 = rebateMemo2.Replace("{#2#}",
                   order["P1580_11_110"].ToString());
            }
            // Money entries are written through a User.Money object for this instance. The account
            // charged is the agent's when isAgent is true, otherwise the ordering user's; both
            // casts require the stored value to be a Guid.
            using (IMoney money =
                (IMoney)this.Manager.CreateObject(
                "User.Money", this.InstanceID, this.Lang, false))
            {
                Guid accountID;
                if (isAgent)
                {
                    accountID = (Guid)order["P1580_11_112"];
                }
                else
                {
                    accountID = (Guid)order["P1580_11_114"];
                }
                decimal balance = money.GetBalance(accountID);
                // Refuses the payment when the account balance is below the amount, throwing
                // lang_user_money_not_enough with InstanceID attached in Exception.Data. Nothing
                // has been written at that point.
                if (amount > balance)
                {
                    Exception ex = new Exception("lang_user_money_not_enough");
                    ex.Data.Add("InstanceID", this.InstanceID);
                    throw ex;
                }
                // The charge is stored as a negative amount, for example -70, dated with the
                // payment time from data.
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["P1580_4_35"] = accountID;
                item["P1580_4_36"] = memo;
                item["P1580_4_37"] = -1 * amount;
                item["P1580_4_38"] = data["P1580_11_213"];
                item["P1580_4_47"] = memo2;
                money.Add(item);
                // A rebate goes to the agent only when the payer is not the agent, the stored
                // agent ID is not Guid.Empty, and this payment brought the paid total up to the
                // sum. Its value is Price minus AgentPrice, for example 120 - 100 = 20, credited
                // as a positive entry. Zero or negative differences add nothing.
                if (!isAgent
                    && !order["P1580_11_112"].Equals(Guid.Empty)
                    && sum == payment)
                {
                    decimal rebate = (decimal)order["P1580_11_120"]
                        - (decimal)order["P1580_11_119"];
                    if (rebate > 0)
                    {
                        // The same dictionary is cleared and reused for the rebate entry, after
                        // money.Add has already consumed the charge.
                        item.Clear();
                        item["P1580_4_35"] = order["P1580_11_112"];
                        item["P1580_4_36"] = rebateMemo;
                        item["P1580_4_37"] = rebate;
                        item["P1580_4_38"] = data["P1580_11_213"];
                        item["P1580_4_47"] = rebateMemo2;
                        money.Add(item);
                    }
                }
            }
            {
                // Saves payment time, memo, whether the agent paid, and the new paid total.
                // P1580_11_124 follows the total: 0 when nothing is paid, 2 when it equals the
                // sum, and 1 for a partial amount such as 50 of 100.
                Dictionary<string, object> changes =
                    new Dictionary<string, object>();
                changes["P1580_11_213"] = data["P1580_11_213"];
                changes["P1580_11_214"] = data["P1580_11_214"];
                changes["P1580_11_118"] = isAgent;
                changes["P1580_11_122"] = payment;
                if (payment == 0)
                {
                    changes["P1580_11_124"] = 0;
                }
                else if (payment == sum)
                {
                    changes["P1580_11_124"] = 2;
                }
                else
                {
                    changes["P1580_11_124"] = 1;
                }
                // When an order whose P1580_11_125 is 1 becomes fully paid while P1580_11_127 is
                // still 0, P1580_11_127 is set to 1 in the same write.
                if (payment == sum
                    && Convert.ToInt32(order["P1580_11_125"]) == 1
                    && Convert.ToInt32(order["P1580_11_127"]) == 0)
                {
                    changes["P1580_11_127"] = 1;
                }
                // This write must come before Deliver below. Deliver re-reads the order and only
                // activates it when it sees P1580_11_124 equal to 2, which this write has just
                // stored.
                this.Dal.Modify(id, changes);
                // Orders whose P1580_11_125 is 0 are delivered as soon as they are fully paid,
                // with the delivery time equal to the payment time and an empty memo.
                if (payment == sum && Convert.ToInt32(order["P1580_11_125"]) == 0)
                {
                    // Clears CheckRight so that the nested Deliver call skips its own
                    // ValidateRight.
                    this.CheckRight = false;
                    Dictionary<string, object> data1 =
                        new Dictionary<string, object>();
                    // Deliver casts this value to DateTime, so the payment time must already be a
                    // DateTime, as ExecuteService provides.
                    data1["P1580_11_217"] = data["P1580_11_213"];
                    data1["P1580_11_218"] = string.Empty;
                    this.Deliver(id, data1);
                }
            }
        }

        /// <summary>
        /// Reverses some or all of a payment: credits the payer's account, takes back the agent
        /// rebate when the paid total drops to zero, and saves the new total and status. Unlike
        /// Pay, it needs no logged-in user.
        /// </summary>
        public void Refund(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Refund", guid);
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            decimal sum = Convert.ToDecimal(
                order["P1580_11_121"]);
            decimal payment = Convert.ToDecimal(
                order["P1580_11_122"]);

            //处理支付金额
            decimal amount = payment;
            // Without an explicit amount, the whole paid total is refunded. For example, paid 100
            // with Amount 40 leaves 60, and no Amount leaves 0.
            if (data.ContainsKey("P1580_11_122"))
            {
                amount = Convert.ToDecimal(data["P1580_11_122"]);
            }
            payment -= amount;
            string memo = string.Empty;
            string memo2 = string.Empty;
            string rebateMemo = string.Empty;
            string rebateMemo2 = string.Empty;
            // Same dictionary lookups and placeholder replacement as Pay, using the refund text
            // keys.
            using (IDictionary dict = (IDictionary)
                this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                Dictionary<string, object> memo3 =
                    null;
                memo3 = dict.Get("CalbeRio.UserModule", "lang_refund_order_title");
                memo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_refund_order_memo");
                memo2 = memo3["P1810_40_339"].ToString();
                memo2 = memo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                memo2 = memo2.Replace("{#2#}",
                    order["P1580_11_110"].ToString());
                memo3 = dict.Get("CalbeRio.UserModule", "lang_refund_order_rebate_title");
                rebateMemo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_refund_order_rebate_memo");
                rebateMemo2 = memo3["P1810_40_339"].ToString();
                rebateMemo2 = rebateMemo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                rebateMemo2 = rebateMemo2.Replace("{#2#}",
                   order["P1580_11_110"].ToString());
            }
            using (IMoney money =
                (IMoney)this.Manager.CreateObject(
                "User.Money", this.InstanceID, this.Lang, false))
            {
                Guid accountID;
                // The account is chosen from the stored agent-paid flag written by Pay or Renew,
                // not from the current user, so the refund goes back to whoever paid. The flag
                // must be a stored bool, since casting DBNull to bool throws.
                if ((bool)order["P1580_11_118"])
                {
                    accountID = (Guid)order["P1580_11_112"];
                }
                else
                {
                    accountID = (Guid)order["P1580_11_114"];
                }
                decimal balance = money.GetBalance(accountID);
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The refund is written as a positive entry equal to the amount, dated with the
                // refund time.
                item["P1580_4_35"] = accountID;
                item["P1580_4_36"] = memo;
                item["P1580_4_37"] = amount;
                item["P1580_4_38"] = data["P1580_11_215"];
                item["P1580_4_47"] = memo2;
                money.Add(item);
                // Once nothing remains paid, a rebate credited by Pay is taken back from the agent
                // as a negative entry of Price minus AgentPrice. This happens only when the stored
                // agent ID is not Guid.Empty and the order was not paid by the agent.
                if (!order["P1580_11_112"].Equals(Guid.Empty)
                    && payment == 0)
                {
                    decimal rebate = (decimal)order["P1580_11_120"]
                        - (decimal)order["P1580_11_119"];
                    if (!(bool)order["P1580_11_118"] && rebate > 0)
                    {
                        item.Clear();
                        item["P1580_4_35"] = order["P1580_11_112"];
                        item["P1580_4_36"] = rebateMemo;
                        item["P1580_4_37"] = -rebate;
                        item["P1580_4_38"] = data["P1580_11_215"];
                        item["P1580_4_47"] = rebateMemo2;
                        money.Add(item);
                    }
                }
            }
            {
                Dictionary<string, object> changes =
                    new Dictionary<string, object>();
                changes["P1580_11_215"] = data["P1580_11_215"];
                changes["P1580_11_216"] = data["P1580_11_216"];
                changes["P1580_11_122"] = payment;
                // Status after a refund is 4 when nothing remains paid, 2 when the total still
                // equals the sum (a zero refund), and 3 otherwise. For example, sum 100, paid 100
                // and a refund of 40 give 3.
                if (payment == 0)
                {
                    changes["P1580_11_124"] = 4;
                }
                else if (payment == sum)
                {
                    changes["P1580_11_124"] = 2;
                }
                else
                {
                    changes["P1580_11_124"] = 3;
                }
                // A P1580_11_127 value of 1 is reset to 0; other values are left as they are.
                if (Convert.ToInt32(order["P1580_11_127"]) == 1)
                {
                    changes["P1580_11_127"] = 0;
                }
                this.Dal.Modify(id, changes);
            }
        }

        /// <summary>
        /// Starts the service period at the delivery time. It stores delivery time and memo, copies
        /// the time to the period start, computes the end from TimeUnit and TimeAmount, and sets
        /// P1580_11_125 to 2. data must hold a DateTime under P1580_11_217 and a memo under
        /// P1580_11_218.
        /// </summary>
        public void Deliver(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Deliver", guid);
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_11_217"] = data["P1580_11_217"];
            changes["P1580_11_218"] = data["P1580_11_218"];
            changes["P1580_11_160"] = data["P1580_11_217"];
            //计算结束时间
            int timeAmount = Convert.ToInt32(order["P1580_11_243"]);
            // The start comes from the delivery time in data, not from any previously stored
            // period.
            DateTime startTime = (DateTime)data["P1580_11_217"];
            // The unit match is exact and case-sensitive; an unknown or empty unit adds no end
            // time, leaving the stored end unchanged. AddMonths keeps the day of the month when it
            // exists and otherwise uses the target month's last day, so a 31st plus 3 months can
            // land on a 30th.
            switch (order["P1580_11_159"].ToString())//P1580_11_159,TimeUnit=所选时长计量单位（分钟、小时、天、周、月、季度、半年、年）；
            {
                case "Minute":
                    changes["P1580_11_161"] = startTime.AddMinutes(timeAmount);
                    break;
                case "Hour":
                    changes["P1580_11_161"] = startTime.AddHours(timeAmount);
                    break;
                case "Day":
                    changes["P1580_11_161"] = startTime.AddDays(timeAmount);
                    break;
                case "Week":
                    // Week adds seven days per unit, so an amount of 2 adds 14 days.
                    changes["P1580_11_161"] = startTime.AddDays(7 * timeAmount);
                    break;
                case "Month":
                    changes["P1580_11_161"] = startTime.AddMonths(timeAmount);
                    break;
                case "Season":
                    // Season adds 3 months per unit and HafeYear adds 6.
                    changes["P1580_11_161"] = startTime.AddMonths(3 * timeAmount);
                    break;
                case "HafeYear":
                    changes["P1580_11_161"] = startTime.AddMonths(6 * timeAmount);
                    break;
                case "Year":
                    changes["P1580_11_161"] = startTime.AddYears(timeAmount);
                    break;
            }
            changes["P1580_11_125"] = 2;
            // The order is activated only when P1580_11_124 is 2 and P1580_11_127 is 0: it is
            // marked accepted, P1580_11_127 becomes 1, and sub-instance records are created or
            // restored. That runs before the write, so an exception in DeliverInnerApp leaves the
            // order row unchanged.
            if (Convert.ToInt32(order["P1580_11_124"]) == 2
                && Convert.ToInt32(order["P1580_11_127"]) == 0)
            {
                changes["P1580_11_123"] = true;
                changes["P1580_11_127"] = 1;
                DeliverInnerApp(order);
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Undoes one period of service. It moves the stored end time back by TimeAmount units,
        /// clears the period when that reaches the start, and sets P1580_11_125 to 5. When
        /// P1580_11_127 is 1, it resets that value and flags sub-instance records deleted. The
        /// stored end time must be a DateTime for the cast.
        /// </summary>
        public void Return(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Return", guid);
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_11_219"] = data["P1580_11_219"];
            changes["P1580_11_220"] = data["P1580_11_220"];
            //计算结束时间
            int timeAmount = Convert.ToInt32(order["P1580_11_243"]);
            DateTime startTime = (DateTime)order["P1580_11_161"];
            // Array.IndexOf turns the unit into 1 to 8. The leading empty entry makes an empty
            // unit map to 0, and an unknown unit gives -1; neither matches a case, so the end time
            // stays as stored.
            switch (Array.IndexOf(new string[] { "", "Minute", "Hour", "Day", "Week", "Month", "Season", "HafeYear", "Year" }, order["P1580_11_159"].ToString()))
            {
                case 1:
                    startTime = startTime.AddMinutes(-timeAmount);
                    break;
                case 2:
                    startTime = startTime.AddHours(-timeAmount);
                    break;
                case 3:
                    startTime = startTime.AddDays(-timeAmount);
                    break;
                case 4:
                    startTime = startTime.AddDays(-7 * timeAmount);
                    break;
                case 5:
                    startTime = startTime.AddMonths(-timeAmount);
                    break;
                case 6:
                    startTime = startTime.AddMonths(-3 * timeAmount);
                    break;
                case 7:
                    startTime = startTime.AddMonths(-6 * timeAmount);
                    break;
                case 8:
                    startTime = startTime.AddYears(-timeAmount);
                    break;
            }
            //处理续订
            if (startTime <= (DateTime)order["P1580_11_160"])
            {
                // If stepping back reaches or passes the stored start, both start and end are
                // cleared. For example, a single 3-month period steps back exactly to its start
                // and is cleared, while a span renewed to 6 months shrinks to 3. The stored start
                // must also be a DateTime.
                changes["P1580_11_160"] = DBNull.Value;
                changes["P1580_11_161"] = DBNull.Value;
            }
            else
            {
                changes["P1580_11_161"] = startTime;
            }
            changes["P1580_11_125"] = 5;
            // Sub-instance records are flagged deleted before the order row is written, the
            // reverse of Deliver's create-or-restore step.
            if (Convert.ToInt32(order["P1580_11_127"]) == 1)
            {
                changes["P1580_11_127"] = 0;
                ReturnInnerApp(order);
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Completes an order without any payment checks. It always runs DeliverInnerApp and sets
        /// P1580_11_127 to 1. When a start time is given, it also stores that start and an end one
        /// period later; a null startTime leaves both period columns as stored.
        /// </summary>
        public void Finish(int id, DateTime? startTime)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Finish", guid);
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            //一定需要实例化
            DeliverInnerApp(order);
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_11_127"] = 1;
            if (startTime.HasValue)
            {
                // The nullable start is stored as given. The end uses the same index mapping as
                // Return but steps forward; for example, Day with amount 30 adds 30 days.
                changes["P1580_11_160"] = startTime;
                int timeAmount = Convert.ToInt32(order["P1580_11_243"]);
                DateTime startTimeValue = startTime.Value;
                switch (Array.IndexOf(new string[] { "", "Minute", "Hour", "Day", "Week", "Month", "Season", "HafeYear", "Year" }, order["P1580_11_159"].ToString()))//P1580_11_159,TimeUnit=所选时长计量单位（分钟、小时、天、周、月、季度、半年、年）；
                {
                    case 1:
                        startTimeValue = startTimeValue.AddMinutes(
                            timeAmount);
                        break;
                    case 2:
                        startTimeValue = startTimeValue.AddHours(
                            timeAmount);
                        break;
                    case 3:
                        startTimeValue = startTimeValue.AddDays(
                            timeAmount);
                        break;
                    case 4:
                        startTimeValue = startTimeValue.AddDays(
                            7 * timeAmount);
                        break;
                    case 5:
                        startTimeValue = startTimeValue.AddMonths(
                            timeAmount);
                        break;
                    case 6:
                        startTimeValue = startTimeValue.AddMonths(
                            3 * timeAmount);
                        break;
                    case 7:
                        startTimeValue = startTimeValue.AddMonths(
                            6 * timeAmount);
                        break;
                    case 8:
                        startTimeValue = startTimeValue.AddYears(
                            timeAmount);
                        break;
                }
                // With an unmatched unit, no case runs, so the stored end equals the start.
                changes["P1580_11_161"] = startTimeValue;
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Sets P1580_11_127 to 2 with no money, period or sub-instance changes.
        /// </summary>
        public void Cancel(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Cancel", guid);
            }
            Dictionary<string, object> changes =
                new Dictionary<string, object>();
            changes["P1580_11_127"] = 2;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Same pattern as Cancel, writing 3 to P1580_11_127.
        /// </summary>
        public void Archive(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Archive", guid);
            }
            Dictionary<string, object> changes =
                new Dictionary<string, object>();
            changes["P1580_11_127"] = 3;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Extends the service by one period and charges the full order Sum again. It requires a
        /// logged-in user, charges the agent or the ordering user, and credits any agent rebate. It
        /// then moves the end time forward and records the renewal time, memo and who paid.
        /// </summary>
        public void Renew(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Renew", guid);
            }
            Dictionary<String, String> user = this.Manager.User;
            if (user == null)
            {
                throw new Exception("lang_no_right");
            }
            Dictionary<string, object> order = this.Dal.Get(id);
            Dictionary<string, object> changes =
                new Dictionary<string, object>();
            //订单是否为代理订单
            bool isAgent = false;
            // Same agent test as Pay, based on the current user rather than on the stored
            // agent-paid flag.
            if (order["P1580_11_112"].ToString() == user["ID"])
            {
                isAgent = true;
            }
            string memo = string.Empty;
            string memo2 = string.Empty;
            string rebateMemo = string.Empty;
            string rebateMemo2 = string.Empty;
            using (IDictionary dict = (IDictionary)
                this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                Dictionary<string, object> memo3 =
                    null;
                memo3 = dict.Get("CalbeRio.UserModule", "lang_renew_order_title");
                memo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_renew_order_memo");
                memo2 = memo3["P1810_40_339"].ToString();
                memo2 = memo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                memo2 = memo2.Replace("{#2#}",
                    order["P1580_11_110"].ToString());
                memo3 = dict.Get("CalbeRio.UserModule", "lang_renew_order_rebate_title");
                rebateMemo = memo3["P1810_40_339"].ToString();
                memo3 = dict.Get("CalbeRio.UserModule", "lang_renew_order_rebate_memo");
                rebateMemo2 = memo3["P1810_40_339"].ToString();
                rebateMemo2 = rebateMemo2.Replace("{#1#}",
                    order["P1580_11_111"].ToString());
                rebateMemo2 = rebateMemo2.Replace("{#2#}",
                   order["P1580_11_110"].ToString());
            }
            //处理收费
            using (IMoney money =
                (IMoney)this.Manager.CreateObject(
                "User.Money", this.InstanceID, this.Lang, false))
            {
                Guid accountID;
                if (isAgent)
                {
                    accountID = (Guid)order["P1580_11_112"];
                }
                else
                {
                    accountID = (Guid)order["P1580_11_114"];
                }
                decimal balance = money.GetBalance(accountID);
                // The balance check and the charge both use the order's whole Sum, not an
                // outstanding amount. For example, Sum 100 against a balance of 80 refuses the
                // renewal before anything is written.
                if (Convert.ToDecimal(
                    order["P1580_11_121"]) > balance)
                {
                    Exception ex = new Exception("lang_user_money_not_enough");
                    ex.Data.Add("InstanceID", this.InstanceID);
                    throw ex;
                }
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["P1580_4_35"] = accountID;
                item["P1580_4_36"] = memo;
                item["P1580_4_37"] = -1
                    * Convert.ToDecimal(order["P1580_11_121"]);
                item["P1580_4_38"] = data["P1580_11_226"];
                item["P1580_4_47"] = memo2;
                money.Add(item);
                // Unlike Pay, the rebate is granted on every renewal by a non-agent whenever the
                // stored agent ID is not Guid.Empty, with no fully-paid test.
                if (!isAgent
                    && !order["P1580_11_112"].Equals(Guid.Empty))
                {
                    decimal rebate = (decimal)order["P1580_11_120"]
                        - (decimal)order["P1580_11_119"];
                    if (rebate > 0)
                    {
                        item.Clear();
                        item["P1580_4_35"] = order["P1580_11_112"];
                        item["P1580_4_36"] = rebateMemo;
                        item["P1580_4_37"] = rebate;
                        item["P1580_4_38"] = data["P1580_11_226"];
                        item["P1580_4_47"] = rebateMemo2;
                        money.Add(item);
                    }
                }
            }
            //处理续订
            {
                //计算结束时间
                int timeAmount = Convert.ToInt32(order["P1580_11_243"]);
                {
                    // The new period continues from the stored end time, or from now when the end
                    // is DBNull. For example, an end on the 1st with Week and amount 2 moves to
                    // the 15th.
                    DateTime startTime = DateTime.Now;
                    if (!Convert.IsDBNull(order["P1580_11_161"]))
                    {
                        startTime = (DateTime)order["P1580_11_161"];
                    }

                    // Unknown units add no end time, so only the renewal time, memo and payer flag
                    // are written in that case.
                    switch (order["P1580_11_159"].ToString())//P1580_11_159,TimeUnit=所选时长计量单位（分钟、小时、天、周、月、季度、半年、年）；
                    {
                        case "Minute":
                            changes["P1580_11_161"] = startTime.AddMinutes(timeAmount);
                            break;
                        case "Hour":
                            changes["P1580_11_161"] = startTime.AddHours(timeAmount);
                            break;
                        case "Day":
                            changes["P1580_11_161"] = startTime.AddDays(timeAmount);
                            break;
                        case "Week":
                            changes["P1580_11_161"] = startTime.AddDays(7 * timeAmount);
                            break;
                        case "Month":
                            changes["P1580_11_161"] = startTime.AddMonths(timeAmount);
                            break;
                        case "Season":
                            changes["P1580_11_161"] = startTime.AddMonths(3 * timeAmount);
                            break;
                        case "HafeYear":
                            changes["P1580_11_161"] = startTime.AddMonths(6 * timeAmount);
                            break;
                        case "Year":
                            changes["P1580_11_161"] = startTime.AddYears(timeAmount);
                            break;
                    }
                    changes["P1580_11_226"] = data["P1580_11_226"];
                    changes["P1580_11_227"] = data["P1580_11_227"];
                    // The payer flag is overwritten with this renewal's payer, which a later
                    // Refund uses to pick the account.
                    changes["P1580_11_118"] = isAgent;
                    this.Dal.Modify(id, changes);
                }
            }
        }

        /// <summary>
        /// For each detail line with a sub-instance ID, finds the matching sub-instance object type
        /// through Manager metadata. It then creates the sub-instance record if absent, or clears
        /// its deleted flag if present. Column names are not fixed; they are read from the
        /// Properties table by role (ID, InnerID, Name, UserID, UserName, IsDeleted). The order
        /// argument supplies only the user ID and name.
        /// </summary>
        void DeliverInnerApp(Dictionary<string, object> order)
        {
            using (CalbeRio.UserModule.Order.IDetail detail =
                (CalbeRio.UserModule.Order.IDetail)this.Manager.
                CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                // Lists detail rows through an Order.Detail object with page and page size -1,
                // filtered only by the condition text shown. The object is disposed after the
                // loop.
                DataTable details = detail.List(-1, -1,
                    "P1580_12_199 IS NOT NULL",
                    null);
                foreach (DataRow detailRow in details.Rows)
                {
                    // Maps the detail's instance value to an instance row, then to that instance's
                    // SubInstance object row, then to that object's column names. Each Select()[0]
                    // throws IndexOutOfRangeException when no row matches.
                    DataRow instanceRow = this.Manager.Instances.Select(
                        "P1810_3_55='" +
                        detailRow["P1580_12_242"] + "'")[0];
                    DataRow objectRow = this.Manager.Objects.Select(
                        "P1810_6_105='" +
                        instanceRow["P1810_5_116"] +
                        "' and P1810_6_106='SubInstance'")[0];
                    // P1810_7_94 supplies the column name for the property whose role value is ID;
                    // the same lookup repeats below for each role.
                    string idName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='ID'")[0]["P1810_7_94"].ToString();
                    string innerIDName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='InnerID'")[0]["P1810_7_94"].ToString();
                    string nameName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='Name'")[0]["P1810_7_94"].ToString();
                    string idUserID = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='UserID'")[0]["P1810_7_94"].ToString();
                    string idUserName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='UserName'")[0]["P1810_7_94"].ToString();
                    string idIsDeleted = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='IsDeleted'")[0]["P1810_7_94"].ToString();
                    //找对应的子系统信息
                    IObject io = (IObject)this.Manager.CreateObject("SubInstance",
                        (int)instanceRow["P1810_3_56"],
                        this.Lang, false);
                    // The sub-instance object is created for the instance number taken from
                    // P1810_3_56. It is disposed in finally even when List, Add or Modify throws.
                    // Those three are called by reflection on its runtime type, so they must exist
                    // there with matching parameters.
                    try
                    {
                        //实例化
                        DataTable table = (DataTable)io.GetType().InvokeMember(
                            "List",
                            BindingFlags.InvokeMethod,
                            null, io, new Object[]{
                                -1,-1,
                            idName + "=" + detailRow["P1580_12_199"],
                            null});
                        // No matching row means the record is new. It is added with the detail's
                        // sub-instance ID, its name under the name column suffixed with the
                        // current Lang, and the order's user ID and name.
                        if (table.Rows.Count == 0)
                        {
                            Dictionary<string, object> orderItem =
                            new Dictionary<string, object>();
                            orderItem[idName] =
                                detailRow["P1580_12_199"];
                            orderItem[nameName + this.Lang] =
                                detailRow["P1580_12_139"];
                            orderItem[idUserID] = order["P1580_11_114"];
                            orderItem[idUserName] = order["P1580_11_115"];
                            io.GetType().InvokeMember(
                            "Add",
                            BindingFlags.InvokeMethod,
                            null, io, new Object[]{orderItem});
                        }
                        else
                        {
                            // An existing record, possibly flagged deleted earlier by
                            // ReturnInnerApp, gets IsDeleted false through Modify. It is keyed by
                            // the inner ID of the first matching row.
                            Dictionary<string, object> changes = new Dictionary<string, object>();
                            changes[idIsDeleted] = false;
                            io.GetType().InvokeMember(
                "Modify",
                BindingFlags.InvokeMethod,
                null, io, new Object[]{(int)table.Rows[0]
                   [innerIDName],changes});
                        }
                    }
                    finally
                    {
                        if (io != null)
                        {
                            ((IDisposable)io).Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DeliverInnerApp used by Return, with the same metadata lookup for each detail
        /// line. It only flags an existing sub-instance record as deleted and does nothing when
        /// none exists; records are never created or removed here.
        /// </summary>
        void ReturnInnerApp(Dictionary<string, object> order)
        {
            using (CalbeRio.UserModule.Order.IDetail detail =
                (CalbeRio.UserModule.Order.IDetail)this.Manager.
                CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                DataTable details = detail.List(-1, -1,
                    "P1580_12_199 IS NOT NULL",
                    null);
                foreach (DataRow detailRow in details.Rows)
                {
                    DataRow instanceRow = this.Manager.Instances.Select(
                        "P1810_3_55='" +
                        detailRow["P1580_12_242"] + "'")[0];
                    DataRow objectRow = this.Manager.Objects.Select(
                        "P1810_6_105='" +
                        instanceRow["P1810_5_116"] +
                        "' and P1810_6_106='SubInstance'")[0];
                    string idName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='ID'")[0]["P1810_7_94"].ToString();
                    string innerIDName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='InnerID'")[0]["P1810_7_94"].ToString();
                    string nameName = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='Name'")[0]["P1810_7_94"].ToString();
                    string idIsDeleted = this.Manager.Properties.Select(
                        "P1810_7_73='" + objectRow["P1810_6_102"] +
                        "' and P1810_7_75='IsDeleted'")[0]["P1810_7_94"].ToString();
                    //找对应的子系统信息
                    IObject io = (IObject)this.Manager.CreateObject("SubInstance",
                        (int)instanceRow["P1810_3_56"],
                        this.Lang, false);
                    try
                    {
                        DataTable table = (DataTable)io.GetType().InvokeMember(
                            "List",
                            BindingFlags.InvokeMethod,
                            null, io, new Object[]{
                                -1,-1,
                            idName + "=" + detailRow["P1580_12_199"],
                            null});
                        // Only the first matching row is flagged, and its inner ID column is read
                        // as an int.
                        if (table.Rows.Count != 0)
                        {
                            Dictionary<string, object> changes = new Dictionary<string, object>();
                            changes[idIsDeleted] = true;
                            io.GetType().InvokeMember(
                "Modify",
                BindingFlags.InvokeMethod,
                null, io, new Object[]{(int)table.Rows[0]
                   [innerIDName],changes});
                        }
                    }
                    finally
                    {
                        if (io != null)
                        {
                            ((IDisposable)io).Dispose();
                        }
                    }
                }
            }
        }

        #endregion IOrder成员

        #region 内部类
        #region IDetail

        /// <summary>
        /// Handles the detail lines of orders, keyed by their own Guid and inner ID, or by an order
        /// Guid plus product Guid in the pair overloads of Modify and Delete. It follows the same
        /// rights-then-Dal pattern as Order, with no money or time logic.
        /// </summary>
        public class Detail : DbObjectBase, CalbeRio.UserModule.Order.IDetail
        {
            #region 构造函数

            public Detail(int instanceID, string lang, bool checkRight,
                string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            #endregion 构造函数

            #region DAL模块

            /// <summary>
            /// Same cast pattern as Order.Dal, against the DAL Order.IDetail interface.
            /// </summary>
            private CalbeRio.UserModule.Dal.Order.IDetail Dal
            {
                get { return (CalbeRio.UserModule.Dal.Order.IDetail)this.DalBase; }
            }

            #endregion DAL模块

            #region IObject成员

            CalbeRio.IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion IObject成员

            #region IDbObject成员

            /// <summary>
            /// Dispatches on Operation like Order.ExecuteService but handles only Add, Modify,
            /// Delete and List; any other value throws lang_header_param.
            /// </summary>
            public override object ExecuteService(System.Web.HttpContext context)
            {
                object returnValue = null;
                String operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item =
                        new Dictionary<string, object>();
                    // OrderID, ProductID and ProductNo are stored even when not posted, as null
                    // values. Add then parses OrderID and ProductID as Guids, so both must be
                    // posted.
                    item["P1580_12_137"] = context.Request.Form["OrderID"];
                    item["P1580_12_224"] = context.Request.Form["ProductID"];
                    item["P1580_12_225"] = context.Request.Form["ProductNo"];
                    string value = null;
                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        item["P1580_12_139"] = value;
                    }
                    value = context.Request.Form["Kind"];
                    if (value != null)
                    {
                        item["P1580_12_266"] = value;
                    }
                    value = context.Request.Form["AgentPrice"];
                    if (value != null)
                    {
                        item["P1580_12_140"] = value;
                    }
                    value = context.Request.Form["Price"];
                    if (value != null)
                    {
                        item["P1580_12_141"] = value;
                    }
                    // InstanceID and SubInstanceID link the line to a sub-instance.
                    // DeliverInnerApp and ReturnInnerApp only process lines whose SubInstanceID
                    // column is not null.
                    value = context.Request.Form["InstanceID"];
                    if (value != null)
                    {
                        item["P1580_12_242"] = value;
                    }
                    value = context.Request.Form["SubInstanceID"];
                    if (value != null)
                    {
                        item["P1580_12_199"] = value;
                    }
                    returnValue = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    // With an ID in the query string, the line is updated by inner ID with any
                    // posted field. Without one, OrderID and ProductID select the line, and only
                    // Price and AgentPrice can change.
                    String id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        Dictionary<string, object> changes =
                            new Dictionary<string, object>();
                        string value = null;
                        value = context.Request.Form["ProductNo"];
                        if (value != null)
                        {
                            changes["P1580_12_225"] = value;
                        }
                        value = context.Request.Form["Name"];
                        if (value != null)
                        {
                            changes["P1580_12_139"] = value;
                        }
                        value = context.Request.Form["Kind"];
                        if (value != null)
                        {
                            changes["P1580_12_266"] = value;
                        }
                        value = context.Request.Form["AgentPrice"];
                        if (value != null)
                        {
                            changes["P1580_12_140"] = value;
                        }
                        value = context.Request.Form["Price"];
                        if (value != null)
                        {
                            changes["P1580_12_141"] = value;
                        }
                        value = context.Request.Form["InstanceID"];
                        if (value != null)
                        {
                            changes["P1580_12_242"] = value;
                        }
                        value = context.Request.Form["SubInstanceID"];
                        if (value != null)
                        {
                            changes["P1580_12_199"] = value;
                        }
                        this.Modify(Convert.ToInt32(id), changes);
                    }
                    else
                    {
                        // Both query values must be Guid text, or the Guid constructor throws.
                        Guid orderID = new Guid(context.Request.QueryString["OrderID"]);
                        Guid productID = new Guid(context.Request.QueryString["ProductID"]);
                        Dictionary<string, object> changes =
                            new Dictionary<string, object>();
                        string value = null;
                        value = context.Request.Form["Price"];
                        if (value != null)
                        {
                            changes["P1580_12_141"] = value;
                        }
                        value = context.Request.Form["AgentPrice"];
                        if (value != null)
                        {
                            changes["P1580_12_140"] = value;
                        }
                        this.Modify(orderID, productID, changes);
                    }
                }
                else if (operation == "Delete")
                {
                    // Deletes a '|'-separated inner ID list when ID is given, skipping empty
                    // pieces; otherwise deletes the line identified by OrderID and ProductID.
                    String id =
                        context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        string[] ids = id.Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i]))
                            {
                                this.Delete(Convert.ToInt32(ids[i]));
                            }
                        }
                    }
                    else
                    {
                        //通过订单ID和产品ID删除
                        Guid orderID = new Guid(context.Request.QueryString["OrderID"]);
                        Guid productID = new Guid(context.Request.QueryString["ProductID"]);
                        this.Delete(orderID, productID);
                    }
                }
                else if (operation == "List")
                {
                    string value = null;
                    // Paging defaults to -1 when not posted, as in Order's List branch.
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null)
                    {
                        page = Convert.ToInt32(value);
                    }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null)
                    {
                        pageSize = Convert.ToInt32(value);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    returnValue = this.List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return returnValue;
            }

            #endregion IDbObject成员

            #region IRecordObject成员

            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(Object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            //根据访问用户级别及限制条件进行验证
            public Dictionary<string, object> Get(Object id)
            {
                if (this.CheckRight)
                {
                    Guid guid;
                    if (id is Guid)
                    {
                        guid = (Guid)id;
                    }
                    else
                    {
                        guid = this.Dal.GetGuidFromInnerID(id);
                    }
                    ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            //根据访问用户级别及限制条件进行验证
            public Guid Add(Dictionary<string, object> item)
            {
                // Rights for a new line are checked against Guid.Empty.
                if (this.CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                //处理ID
                if (!item.ContainsKey("P1580_12_135")
                    || item["P1580_12_135"].ToString() == string.Empty)
                {
                    // Same ID rules as Order.Add: a missing or empty ID gets a new Guid, text is
                    // parsed, and an existing Guid is kept.
                    item["P1580_12_135"] = Guid.NewGuid();
                }
                else if (!(item["P1580_12_135"] is System.Guid))
                {
                    item["P1580_12_135"] = new Guid(
                        item["P1580_12_135"].ToString());
                }

                //处理订单ID
                if (!(item["P1580_12_137"] is System.Guid))
                {
                    // OrderID and ProductID have no default: their keys are read unconditionally,
                    // and values not already typed Guid are parsed.
                    item["P1580_12_137"] = new Guid(
                        item["P1580_12_137"].ToString());
                }
                //处理产品ID
                if (!(item["P1580_12_224"] is System.Guid))
                {
                    item["P1580_12_224"] = new Guid(
                        item["P1580_12_224"].ToString());
                }
                //处理InstanceID
                if (item.ContainsKey("P1580_12_242"))
                {
                    // Empty or Guid.Empty InstanceID and SubInstanceID become DBNull. A null
                    // SubInstanceID keeps the line out of the IS NOT NULL listing in
                    // DeliverInnerApp and ReturnInnerApp.
                    var idvalue = item["P1580_12_242"].ToString();
                    if (idvalue == string.Empty
                        || idvalue == Guid.Empty.ToString())
                    {
                        item["P1580_12_242"] = DBNull.Value;
                    }
                    else
                    {
                        item["P1580_12_242"] = new Guid(idvalue);
                    }
                }
                //处理SubInstanceID
                if (item.ContainsKey("P1580_12_199"))
                {
                    var idvalue = item["P1580_12_199"].ToString();
                    if (idvalue == string.Empty
                        || idvalue == Guid.Empty.ToString())
                    {
                        item["P1580_12_199"] = DBNull.Value;
                    }
                    else
                    {
                        item["P1580_12_199"] = new Guid(idvalue);
                    }
                }
                this.Dal.Add(item);
                return (Guid)item["P1580_12_135"];
            }

            public void Modify(Guid orderID, Guid productID,
                Dictionary<string, object> changes)
            {
                // An order-product pair has no single record Guid, so rights are checked against
                // Guid.Empty.
                if (this.CheckRight)
                {
                    ValidateRight("Modify", Guid.Empty);
                }
                //InstanceID
                if (changes.ContainsKey("P1580_12_242"))
                {
                    // Applies the same InstanceID and SubInstanceID normalization as Add before
                    // handing the changes to the Dal.
                    var idvalue = changes["P1580_12_242"].ToString();
                    if (idvalue == string.Empty
                        || idvalue == Guid.Empty.ToString())
                    {
                        changes["P1580_12_242"] = DBNull.Value;
                    }
                    else
                    {
                        changes["P1580_12_242"] = new Guid(idvalue);
                    }
                }
                //SubInstanceID
                if (changes.ContainsKey("P1580_12_199"))
                {
                    var idvalue = changes["P1580_12_199"].ToString();
                    if (idvalue == string.Empty
                        || idvalue == Guid.Empty.ToString())
                    {
                        changes["P1580_12_199"] = DBNull.Value;
                    }
                    else
                    {
                        changes["P1580_12_199"] = new Guid(idvalue);
                    }
                }
                this.Dal.Modify(orderID, productID, changes);
            }

            //根据访问用户级别及限制条件进行验证
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Unlike the pair overload, this one passes the changes through without
                // normalizing them, so InstanceID and SubInstanceID reach the Dal as the posted
                // strings.
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", guid);
                }
                this.Dal.Modify(id, changes);
            }

            public void Delete(Guid orderID, Guid productID)
            {
                // Deletes by order and product Guids, with rights again checked against
                // Guid.Empty.
                if (this.CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }
                this.Dal.Delete(orderID, productID);
            }

            //根据访问用户级别及限制条件进行验证
            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }
                this.Dal.Delete(id);
            }

            //根据访问用户级别及限制条件进行验证
            public DataTable List(int page, int pageSize,
                string condition, string sort)
            {
                if (this.CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Returns the Dal's count for the condition string as given.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }

            #endregion IRecordObject成员
        }

        #endregion IDetail
        #endregion 内部类
    }
}
