/*
 * Implements the business layer for orders, delivery records, delivery detail rows and order
 * detail rows. Each class wraps a data-layer object reached through DalBase and runs ValidateRight
 * before most operations when CheckRight is set. It normalises the incoming field dictionary by
 * generating Guids, numbers and timestamps and by turning empty strings into DBNull, then
 * delegates to the data layer. ExecuteService in each class reads the Operation query value, takes
 * IDs from the query string and record values from form fields, and calls the matching method.
 * Order's Pay and Refund post user-money ledger entries and recompute the paid amount and payment
 * state. Deliver and Return walk the order's detail rows to claim or release cards, copy or clear
 * files, and reduce or restore stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Text.RegularExpressions;
using CalbeRio;
using ElleRex.GoodsModule.Order;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// 订单类
    /// </summary>
    public class Order : CalbeRio.DbObjectBase, IOrder
    {
        /// <summary>
        /// Order构造函数
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="checkRight">是否验证权限</param>
        public Order(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {}
        /// <summary>
        /// 根据web请求参数执行web Service
        /// </summary>
        /// <param name="context">Asp.net上下文</param>
        /// <returns>如果有返回信息，比如调用List方法获取列表，或Add方法返回ID，则返回object，其它方法没有返回值</returns>
        public override object ExecuteService(HttpContext context)
        {
            // rtn is assigned only by the Add and List branches. Every other operation finishes
            // with it still null, so the caller receives null for Modify, Delete, Accept, Pay,
            // Refund, Deliver, Return, Finish, Cancel, Archive and ConfirmReceive.
            object rtn = null;
            // The Operation value is compared with exact, case-sensitive string equality. A value
            // such as "add", or a missing parameter, matches no branch and reaches the final else,
            // which throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // A form field is copied only when it was posted, so an absent field leaves its
                // key out entirely and Add can apply its own default. For example, posting no No
                // field lets Add generate a timestamp number. Values stay raw strings here; Add is
                // the step that turns the UserID and SubInstanceID strings into Guid values or
                // DBNull.
                Dictionary<string, object> item = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["No"];
                if (val != null) item["P1856_13_157"] = (object)val;
                val = context.Request.Form["Title"];
                if (val != null) item["P1856_13_435"] = (object)val;
                val = context.Request.Form["UserName"];
               if (val != null) item["P1856_13_158"] = (object)val;
                val = context.Request.Form["UserID"];
               if (val != null) item["P1856_13_159"] = (object)val;
                val = context.Request.Form["ReceiverName"];
               if (val != null) item["P1856_13_168"] = (object)val;
                val = context.Request.Form["ReceiverPhone"];
               if (val != null) item["P1856_13_169"] = (object)val;
                val = context.Request.Form["ReceiverAddress"];
               if (val != null) item["P1856_13_172"] = (object)val;
                val = context.Request.Form["ReceiverZip"];
               if (val != null) item["P1856_13_173"] = (object)val;
                val = context.Request.Form["Freight"];
               if (val != null) item["P1856_13_203"] = (object)val;
                val = context.Request.Form["NeedInvoice"];
               if (val != null) item["P1856_13_185"] = (object)val;
                val = context.Request.Form["InvoiceRise"];
               if (val != null) item["P1856_13_188"] = (object)val;
                val = context.Request.Form["TaxRate"];
               if (val != null) item["P1856_13_206"] = (object)val;
                val = context.Request.Form["PriceAdjustment"];
               if (val != null) item["P1856_13_187"] = (object)val;
                val = context.Request.Form["UserMemo"];
               if (val != null) item["P1856_13_190"] = (object)val;
                val = context.Request.Form["AdminMemo"];
               if (val != null) item["P1856_13_436"] = (object)val;
                val = context.Request.Form["Price"];
               if (val != null) item["P1856_13_189"] = (object)val;
                val = context.Request.Form["Sum"];
               if (val != null) item["P1856_13_207"] = (object)val;
                val = context.Request.Form["SubInstanceID"];
               // SubInstanceID is read only in this Add branch; the Modify branch below has no
               // matching line, so that key cannot be changed through the service.
               if (val != null) item["P1856_13_264"] = (object)val;

                // The Guid that Add generated or parsed for the new record becomes the service
                // result.
                rtn = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 when the ID parameter is absent and throws
                // FormatException for non-numeric text, so a Modify request without ID reaches
                // Modify with id 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only posted fields become changes, so a partial form updates just those columns;
                // Modify then normalises them the same way Add does.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                
                string val = null;
                val = context.Request.Form["No"];
                if (val != null) changes["P1856_13_157"] = (object)val;
                val = context.Request.Form["Title"];
                if (val != null) changes["P1856_13_435"] = (object)val;
                val = context.Request.Form["UserName"];
               if (val != null) changes["P1856_13_158"] = (object)val;
                val = context.Request.Form["UserID"];
               if (val != null) changes["P1856_13_159"] = (object)val;
                val = context.Request.Form["ReceiverName"];
               if (val != null) changes["P1856_13_168"] = (object)val;
                val = context.Request.Form["ReceiverPhone"];
               if (val != null) changes["P1856_13_169"] = (object)val;
                val = context.Request.Form["ReceiverAddress"];
               if (val != null) changes["P1856_13_172"] = (object)val;
                val = context.Request.Form["ReceiverZip"];
               if (val != null) changes["P1856_13_173"] = (object)val;
                val = context.Request.Form["Freight"];
               if (val != null) changes["P1856_13_203"] = (object)val;
                val = context.Request.Form["NeedInvoice"];
               if (val != null) changes["P1856_13_185"] = (object)val;
                val = context.Request.Form["InvoiceRise"];
               if (val != null) changes["P1856_13_188"] = (object)val;
                val = context.Request.Form["TaxRate"];
               if (val != null) changes["P1856_13_206"] = (object)val;
                val = context.Request.Form["PriceAdjustment"];
               if (val != null) changes["P1856_13_187"] = (object)val;
                val = context.Request.Form["UserMemo"];
               if (val != null) changes["P1856_13_190"] = (object)val;
                val = context.Request.Form["AdminMemo"];
               if (val != null) changes["P1856_13_436"] = (object)val;
                val = context.Request.Form["Price"];
               if (val != null) changes["P1856_13_189"] = (object)val;
                val = context.Request.Form["Sum"];
               if (val != null) changes["P1856_13_207"] = (object)val;

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more integer IDs joined by '|'. With no ID parameter, ID is null
                // and the Split call throws NullReferenceException before any record is touched.
                string ID = context.Request.QueryString["ID"];
                // Split keeps empty pieces: "12||15|" gives "12", "", "15" and "". The empty ones
                // are skipped inside the loop, so records 12 and 15 are deleted.
                string[] IDS = ID.Split('|');
                for (int i = 0; i < IDS.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDS[i])) continue;
                    // Each ID goes through Delete separately, so rights are checked per record. If
                    // one call throws, the IDs before it stay deleted and the rest are not
                    // processed.
                    this.Delete(Convert.ToInt32(IDS[i]));
                }
            }
            else if (operation == "List")
            {
                string val = null;
                // Page and PageSize each default to -1 when the parameter is missing; a
                // non-numeric value throws FormatException.
                int page = -1;
                val = context.Request.QueryString["Page"];
                if (val != null) page = Convert.ToInt32(val);
                int pageSize = -1;
                val = context.Request.QueryString["PageSize"];
                if (val != null) pageSize = Convert.ToInt32(val);
                // Condition and Sort are passed on unchanged and are null when absent. List only
                // checks rights before handing them to the data layer.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                rtn = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "Accept")
            {
                // Accept takes the same '|' separated ID list as Delete, skips empty pieces and
                // handles each ID with its own rights check.
                string ID = context.Request.QueryString["ID"];
                string[] IDS = ID.Split('|');
                for (int i = 0; i < IDS.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDS[i])) continue;
                    this.Accept(Convert.ToInt32(IDS[i]));
                }
            }
            else if (operation == "Pay")
            {
                // Pay acts on a single integer ID; no '|' list is accepted here.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["Amount"];
                // Amount is stored as a decimal only when posted, and a non-numeric value throws
                // FormatException. When it is absent, Pay charges whatever is still owed on the
                // order.
                if (val != null) data["P1856_13_208"] = (decimal)Convert.ToDecimal(val);
                val = context.Request.Form["PayTime"];
                // PayTime falls back to the current server time, so the dictionary always holds
                // this key. Pay reads it without a check and copies it to both the ledger entry
                // and the order.
                if (val != null) data["P1856_13_437"] = (DateTime)Convert.ToDateTime(val); else data["P1856_13_437"] = (DateTime)DateTime.Now;
                val = context.Request.Form["PayMemo"];
                // A missing PayMemo is stored as DBNull rather than left out, because Pay copies
                // this key into the order update unconditionally and would otherwise throw
                // KeyNotFoundException.
                if (val != null) data["P1856_13_438"] = (object)val; else data["P1856_13_438"] = DBNull.Value;

                this.Pay(id, data);
            }
            else if (operation == "Refund")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["Amount"];
                // When Amount is absent, Refund returns everything paid so far; a posted value
                // returns just that much.
                if (val != null) data["P1856_13_208"] = (decimal)Convert.ToDecimal(val);
                val = context.Request.Form["RefundTime"];
                // RefundTime defaults to now, so Refund can read it unconditionally for the ledger
                // entry and the order update.
                if (val != null) data["P1856_13_448"] = (DateTime)Convert.ToDateTime(val); else data["P1856_13_448"] = (DateTime)DateTime.Now;
                val = context.Request.Form["ReturnMemo"];
                // The refund memo is read from the ReturnMemo form field, the same field name the
                // Return branch uses. It falls back to DBNull so Refund can copy the key without a
                // check.
                if (val != null) data["P1856_13_449"] = (object)val; else data["P1856_13_449"] = DBNull.Value;
                
                this.Refund(id, data);
            }
            else if (operation == "Deliver")
            {
                // Deliver takes one integer ID. The card, file and stock work it does is driven by
                // the order's stored detail rows, not by form fields.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data = new Dictionary<string, object>();
                //发货，并修改商品库存
                string val = null;
                val = context.Request.Form["DeliverTime"];
                // DeliverTime and DeliverMemo are always set, defaulting to now and DBNull,
                // because Deliver copies both keys into the final order update without checking.
                if (val != null) data["P1856_13_450"] = (DateTime)Convert.ToDateTime(val); else data["P1856_13_450"] = (DateTime)DateTime.Now;
                val = context.Request.Form["DeliverMemo"];
                if (val != null) data["P1856_13_451"] = (object)val; else data["P1856_13_451"] = DBNull.Value;

                this.Deliver(id, data);
            }
            else if (operation == "Return")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> data = new Dictionary<string, object>();
                //退货
                string val = null;
                val = context.Request.Form["ReturnTime"];
                // ReturnTime defaults to now and ReturnMemo to DBNull; Return copies both keys
                // into its order update unconditionally.
                if (val != null) data["P1856_13_454"] = (DateTime)Convert.ToDateTime(val); else data["P1856_13_454"] = (DateTime)DateTime.Now;
                val = context.Request.Form["ReturnMemo"];
                if (val != null) data["P1856_13_455"] = (object)val; else data["P1856_13_455"] = DBNull.Value;

                this.Return(id, data);
            }
            else if (operation == "Finish")
            {
                // Finish takes the same '|' separated ID list as Delete.
                string ID = context.Request.QueryString["ID"];
                DateTime? startTime = null;
                if (!string.IsNullOrEmpty(context.Request.QueryString["StartTime"]))
                {
                    // StartTime is optional, and an empty or missing value leaves it null. A
                    // non-date string throws FormatException before any order is finished. The
                    // single parsed value is passed along with every ID.
                    startTime = Convert.ToDateTime(context.Request.QueryString["StartTime"]);
                }
                string[] IDS = ID.Split('|');
                for (int i = 0; i < IDS.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDS[i])) continue;
                    this.Finish(Convert.ToInt32(IDS[i]), startTime);
                }
            }
            else if (operation == "Cancel")
            {
                // Cancel processes each ID from the '|' list in turn and stops at the first call
                // that throws.
                string ID = context.Request.QueryString["ID"];
                string[] IDS = ID.Split('|');
                for (int i = 0; i < IDS.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDS[i])) continue;
                    this.Cancel(Convert.ToInt32(IDS[i]));
                }
            }
            else if (operation == "Archive")
            {
                // Archive uses the same list handling; each ID is checked and updated on its own.
                string ID = context.Request.QueryString["ID"];
                string[] IDS = ID.Split('|');
                for (int i = 0; i < IDS.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDS[i])) continue;
                    this.Archive(Convert.ToInt32(IDS[i]));
                }
            }
            else if (operation == "ConfirmReceive")
            {
                //确认收货
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // ConfirmReceive adds its own status keys to this dictionary before saving, so
                // only the receive time is gathered here, defaulting to now when not posted.
                Dictionary<string, object> data = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["ConfirmReceiveTime"];
                if (val != null) data["P1856_13_310"] = (DateTime)Convert.ToDateTime(val);
                else data["P1856_13_310"] = (DateTime)DateTime.Now;

                this.ConfirmReceive(id, data);
            }
            else
            {
                // The exception message is a language key rather than display text, matching the
                // other messages thrown in this file.
                throw new Exception("lang_header_param");
            }

            return rtn;
        }


        /// <summary>
        /// 根据实体Guid获取实体ID
        /// </summary>
        /// <param name="guid">实体Guid</param>
        /// <returns>实体ID。如果实体不存在，则返回0</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // No rights check is made; the result is whatever the data layer maps the Guid to.
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据实体ID获取相关Guid
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <returns>实体Guid。如果实体不存在，则返回Guid.Empty</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 根据实体ID获取实体
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <returns>key为字段名，value为字段值的字典</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Get accepts either a Guid or an inner ID. A Guid is used directly for the rights
            // check; any other id costs one extra lookup to find the record's Guid. The untouched
            // id is then passed to the data layer.
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// 添加实体
        /// </summary>
        /// <param name="item">字段值字典</param>
        public Guid Add(Dictionary<string, object> item)
        {
            // No record exists yet, so the Add right is checked against Guid.Empty instead of a
            // record Guid.
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // P1856_13_155 is the value Add returns as the new record's Guid. A missing or empty
            // value gets Guid.NewGuid(), and a Guid already present is kept. Any other value is
            // parsed from its text and throws FormatException if malformed.
            if (!item.ContainsKey("P1856_13_155") || item["P1856_13_155"].ToString() == string.Empty)
                item["P1856_13_155"] = Guid.NewGuid();
            else
            {
                if (!(item["P1856_13_155"] is Guid))
                    item["P1856_13_155"] = new Guid(item["P1856_13_155"].ToString());
            }
            // When P1856_13_157, filled from the No form field, is missing or empty, it becomes
            // the current local time formatted as yyyyMMddHHmmss: a fourteen-digit string with
            // one-second resolution.
            if (!item.ContainsKey("P1856_13_157") || string.IsNullOrEmpty(Convert.ToString(item["P1856_13_157"])))
                item["P1856_13_157"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Empty strings are replaced with DBNull so the column gets a database null instead of
            // empty text. Convert.ToString also turns a null value into an empty string, so null
            // becomes DBNull too. The same rule is applied to each text key handled below.
            if (item.ContainsKey("P1856_13_158"))
            {
                string val = Convert.ToString(item["P1856_13_158"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_158"] = DBNull.Value;
            }
            // The key filled from UserID ends up as a Guid or DBNull. An empty string or the text
            // of Guid.Empty becomes DBNull; anything else is parsed and throws FormatException if
            // malformed. Pay and ConfirmReceive later compare this stored value with the current
            // user's ID.
            if (item.ContainsKey("P1856_13_159"))
            {
                string val = item["P1856_13_159"].ToString();
                if (val == string.Empty || val == Guid.Empty.ToString())
                    item["P1856_13_159"] = DBNull.Value;
                else
                    item["P1856_13_159"] = new Guid(val);
            }
            // The keys filled from ReceiverName, ReceiverPhone, ReceiverAddress and ReceiverZip
            // follow the same empty-to-DBNull rule. Only keys present in item are touched, so
            // absent ones stay absent.
            if (item.ContainsKey("P1856_13_168"))
            {
                string val = Convert.ToString(item["P1856_13_168"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_168"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_13_169"))
            {
                string val = Convert.ToString(item["P1856_13_169"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_169"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_13_172"))
            {
                string val = Convert.ToString(item["P1856_13_172"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_172"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_13_173"))
            {
                string val = Convert.ToString(item["P1856_13_173"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_173"] = DBNull.Value;
            }
            // The UserMemo and AdminMemo keys get the same empty-to-DBNull treatment.
            if (item.ContainsKey("P1856_13_190"))
            {
                string val = Convert.ToString(item["P1856_13_190"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_190"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_13_436"))
            {
                string val = Convert.ToString(item["P1856_13_436"]);
                if (string.IsNullOrEmpty(val))
                    item["P1856_13_436"] = DBNull.Value;
            }

            // When a user is signed in, their Name and ID are written to P1856_13_196 and
            // P1856_13_197, overwriting any caller values. new Guid throws if the ID entry is not
            // Guid text. With no user, these keys keep whatever the caller supplied.
            Dictionary<string, string> userInfo = this.Manager.User;
            if (userInfo != null)
            {
                item["P1856_13_196"] = userInfo["Name"];
                item["P1856_13_197"] = new Guid(userInfo["ID"]);
            }
            // P1856_13_456 and P1856_13_457 are always written. A supplied value is converted with
            // Convert.ToDateTime; otherwise each key gets its own separate DateTime.Now reading.
            if (item.ContainsKey("P1856_13_456"))
                item["P1856_13_456"] = Convert.ToDateTime(item["P1856_13_456"]);
            else
                item["P1856_13_456"] = DateTime.Now;

            if (item.ContainsKey("P1856_13_457"))
                item["P1856_13_457"] = Convert.ToDateTime(item["P1856_13_457"]);
            else
                item["P1856_13_457"] = DateTime.Now;

            // The SubInstanceID key follows the same Guid-or-DBNull rule as UserID.
            if (item.ContainsKey("P1856_13_264"))
            {
                string val = item["P1856_13_264"].ToString();
                if (val == string.Empty || val == Guid.Empty.ToString())
                    item["P1856_13_264"] = DBNull.Value;
                else
                    item["P1856_13_264"] = new Guid(val);
            }

            // item is changed in place, so after Add returns, the caller's dictionary holds the
            // generated Guid, number and timestamps.
            this.Dal.Add(item);
            // This cast cannot fail, because the Guid key was forced to a Guid above.
            return (Guid)item["P1856_13_155"];
        }
        
        /// <summary>
        /// 修改实体
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="changes">key为需要修改的字段名，value为新的字段值</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Modify resolves the inner ID to the record's Guid, so the Modify right is checked
            // for that specific record.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Unlike Add, the number is regenerated only when the key is present but empty;
            // leaving it out keeps the stored number.
            if (changes.ContainsKey("P1856_13_157") && string.IsNullOrEmpty(Convert.ToString(changes["P1856_13_157"])))
                changes["P1856_13_157"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The text and Guid keys get the same normalisation as in Add, but only when present
            // in changes, so columns not being changed are never reset.
            if (changes.ContainsKey("P1856_13_158"))
            {
                string val = Convert.ToString(changes["P1856_13_158"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_158"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_159"))
            {
                string val = changes["P1856_13_159"].ToString();
                if (val == string.Empty || val == Guid.Empty.ToString())
                    changes["P1856_13_159"] = DBNull.Value;
                else
                    changes["P1856_13_159"] = new Guid(val);
            }
            if (changes.ContainsKey("P1856_13_168"))
            {
                string val = Convert.ToString(changes["P1856_13_168"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_168"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_169"))
            {
                string val = Convert.ToString(changes["P1856_13_169"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_169"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_172"))
            {
                string val = Convert.ToString(changes["P1856_13_172"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_172"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_173"))
            {
                string val = Convert.ToString(changes["P1856_13_173"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_173"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_190"))
            {
                string val = Convert.ToString(changes["P1856_13_190"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_190"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_13_436"))
            {
                string val = Convert.ToString(changes["P1856_13_436"]);
                if (string.IsNullOrEmpty(val))
                    changes["P1856_13_436"] = DBNull.Value;
            }

            // The current user is written to P1856_13_198 and P1856_13_199, not the keys Add
            // fills, so the values recorded at Add time stay as they were.
            Dictionary<string, string> userInfo = this.Manager.User;
            if (userInfo != null)
            {
                changes["P1856_13_198"] = userInfo["Name"];
                changes["P1856_13_199"] = new Guid(userInfo["ID"]);
            }

            // P1856_13_457 is refreshed to the current time on every Modify unless the caller
            // supplies a value. P1856_13_456 is not touched here and keeps the value set by Add.
            if (changes.ContainsKey("P1856_13_457"))
                changes["P1856_13_457"] = Convert.ToDateTime(changes["P1856_13_457"]);
            else
                changes["P1856_13_457"] = DateTime.Now;

            // Accept, Pay, Refund, Deliver, Return, Finish, Cancel, Archive and ConfirmReceive
            // call the data layer's Modify directly, so none of the normalisation or user and time
            // stamping above applies to their updates.
            this.Dal.Modify(id, changes);
        }
        
        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Delete(int id)
        {
            // Delete checks the right against the record's own Guid before removing it.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }
        
        /// <summary>
        /// 获取实体列表
        /// </summary>
        /// <param name="page">第几页，从0开始（如果pageSize为-1，不需要分页，忽略page）</param>
        /// <param name="pageSize">每页记录数（如果为-1，则不需要分页）</param>
        /// <param name="condition">获取条件，多个条件以and相连。不需where前缀</param>
        /// <param name="sort">排序字段，如"lastUpdate Desc"</param>
        /// <returns>实体列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // A list is not a single record, so the right is checked against Guid.Empty.
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 根据条件计算相应实体的数量
        /// </summary>
        /// <param name="condition">获取条件，多个条件以And相连。不需where前缀</param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
            // GetRecordCount performs no rights check, even when CheckRight is set.
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// 商家完成确认接单操作
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Accept(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Accept", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Accept writes only P1856_13_191 = true. Pay sets the same key, so paying also marks
            // an order as accepted.
            item["P1856_13_191"] = true;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// 管理员完成付款操作
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="data">付款信息（付款额、付款时间、备注）</param>
        public void Pay(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Pay", guid);
            }

            // The stored order is read before any change; its total, paid amount, owner, title and
            // number drive the rest of the method.
            Dictionary<string, object> orderInfo = this.Dal.Get(id);
            Dictionary<string, string> userInfo = this.Manager.User;
            // A signed-in user is required even when CheckRight is false. Without one the method
            // throws lang_no_right before any money moves.
            if (userInfo == null)
            {
                Exception ex = new Exception("lang_no_right");
                throw ex;
            }

            // A user whose Namespace entry equals the system module's namespace may pay any order.
            // Any other user may pay only an order whose stored owner value, compared as text,
            // equals their own ID.
            if (userInfo["Namespace"] != "CalbeRio.SystemModule")
            {
                if (orderInfo["P1856_13_159"].ToString() != userInfo["ID"])
                {
                    Exception ex = new Exception("lang_no_right");
                    throw ex;
                }
            }

            // Both the total in P1856_13_207 (filled from the Sum form field) and the stored paid
            // amount in P1856_13_208 must convert to decimal.
            decimal sum = Convert.ToDecimal(orderInfo["P1856_13_207"]);
            decimal paid = Convert.ToDecimal(orderInfo["P1856_13_208"]);
            //剩余需要支付
            decimal amount = sum - paid;
            // A posted Amount replaces that default; paying 20 on the same order makes paid 50.
            if (data.ContainsKey("P1856_13_208"))
                amount = Convert.ToDecimal(data["P1856_13_208"]);

            paid = paid + amount;

            string moneyTitle = string.Empty;
            string moneyMemo = string.Empty;
            string rebateTitle = string.Empty;
            string rebateMemo = string.Empty;
            // The ledger texts come from a dictionary object created for instance 0 with rights
            // checking off. Each lookup returns a record whose P1810_40_339 value is the text. In
            // the memo, {#1#} is replaced by the order's P1856_13_435 (Title) and {#2#} by
            // P1856_13_157 (No).
            using (CalbeRio.SystemModule.Module.IDictionary dic = (CalbeRio.SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                Dictionary<string, object> item = null;
                item = dic.Get("CalbeRio.UserModule", "lang_pay_order_title");
                moneyTitle = item["P1810_40_339"].ToString();
                item = dic.Get("CalbeRio.UserModule", "lang_pay_order_memo");
                moneyMemo = item["P1810_40_339"].ToString();
                moneyMemo = moneyMemo.Replace("{#1#}", orderInfo["P1856_13_435"].ToString());
                moneyMemo = moneyMemo.Replace("{#2#}", orderInfo["P1856_13_157"].ToString());

                item = dic.Get("CalbeRio.UserModule", "lang_pay_order_rebate_title");
                rebateTitle = item["P1810_40_339"].ToString();
                item = dic.Get("CalbeRio.UserModule", "lang_pay_order_rebate_memo");
                rebateMemo = item["P1810_40_339"].ToString();
                rebateMemo = rebateMemo.Replace("{#1#}", orderInfo["P1856_13_435"].ToString());
                rebateMemo = rebateMemo.Replace("{#2#}", orderInfo["P1856_13_157"].ToString());
            }
            //获取会员余额实例ID
            DataRow[] instances = this.Manager.Instances.Select("P1810_5_116='CalbeRio.UserModule'");
            // The money object is created with rights checking off, so the ledger write does not
            // depend on the caller's rights in that module.
            using (CalbeRio.UserModule.User.IMoney money = (CalbeRio.UserModule.User.IMoney)this.Manager.CreateObject("User.Money", Convert.ToInt32(instances[0]["P1810_3_56"]), this.Lang, false))
            {
                //获取该用户的余额
                Guid userID = (Guid)orderInfo["P1856_13_159"];
                decimal balance = money.GetBalance(userID);
                // Only an amount greater than the balance is refused, so paying exactly the
                // balance succeeds. The thrown exception carries this instance's ID in its Data,
                // and nothing has been written yet.
                if (amount > balance)
                {
                    Exception ex = new Exception("lang_user_money_not_enough");
                    ex.Data.Add("InstanceID", this.InstanceID);
                    throw ex;
                }
                //扣款
                Dictionary<string, object> moneyItem = new Dictionary<string, object>();
                moneyItem["P1580_4_35"] = userID;
                moneyItem["P1580_4_36"] = moneyTitle;
                moneyItem["P1580_4_37"] = (-1) * amount;
                moneyItem["P1580_4_38"] = data["P1856_13_437"];
                moneyItem["P1580_4_47"] = moneyMemo;
                // The ledger entry is written in its own call, before the order row is updated
                // below.
                money.Add(moneyItem);
            }

            // The order update sets P1856_13_191 to true as Accept does, copies the pay time and
            // memo, and stores the new running paid amount.
            Dictionary<string, object> item2 = new Dictionary<string, object>();
            item2["P1856_13_191"] = true;
            item2["P1856_13_437"] = data["P1856_13_437"];
            item2["P1856_13_438"] = data["P1856_13_438"];
            item2["P1856_13_208"] = paid;

            // P1856_13_192 is derived from the new paid amount: 0 when it is zero, 2 when it
            // equals the total, and 1 otherwise. With a total of 100, paid 50 gives 1 and paid 100
            // gives 2. Paid 120 also gives 1, because only exact equality yields 2.
            if (paid == 0m)
                item2["P1856_13_192"] = 0;
            else if (paid == sum)
                item2["P1856_13_192"] = 2;
            else
                item2["P1856_13_192"] = 1;

            this.Dal.Modify(id, item2);
        }

        /// <summary>
        /// 管理员完成退款操作
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="data">退款信息（退款额、退款时间、备注）</param>
        public void Refund(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Refund", guid);
            }

            // Unlike Pay, Refund requires no signed-in user and checks no ownership; only the
            // CheckRight test above guards it.
            Dictionary<string, object> orderInfo = this.Dal.Get(id);
            
            // By default the whole paid amount is returned, leaving paid at 0. A posted Amount
            // returns just that part: paid 100 with a refund of 40 leaves 60.
            decimal sum = Convert.ToDecimal(orderInfo["P1856_13_207"]);
            decimal paid = Convert.ToDecimal(orderInfo["P1856_13_208"]);
            decimal returnMoney = paid;
            if (data.ContainsKey("P1856_13_208"))
                returnMoney = Convert.ToDecimal(data["P1856_13_208"]);

            paid = paid - returnMoney;

            string moneyTitle = string.Empty;
            string moneyMemo = string.Empty;
            string rebateTitle = string.Empty;
            string rebateMemo = string.Empty;
            // The refund texts are loaded and filled in exactly as in Pay, with {#1#} and {#2#}
            // replaced by the order's title and number.
            using (CalbeRio.SystemModule.Module.IDictionary dic = (CalbeRio.SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                Dictionary<string, object> item = null;
                item = dic.Get("CalbeRio.UserModule", "lang_refund_order_title");
                moneyTitle = item["P1810_40_339"].ToString();
                item = dic.Get("CalbeRio.UserModule", "lang_refund_order_memo");
                moneyMemo = item["P1810_40_339"].ToString();
                moneyMemo = moneyMemo.Replace("{#1#}", orderInfo["P1856_13_435"].ToString());
                moneyMemo = moneyMemo.Replace("{#2#}", orderInfo["P1856_13_157"].ToString());

                item = dic.Get("CalbeRio.UserModule", "lang_refund_order_rebate_title");
                rebateTitle = item["P1810_40_339"].ToString();
                item = dic.Get("CalbeRio.UserModule", "lang_refund_order_rebate_memo");
                rebateMemo = item["P1810_40_339"].ToString();
                rebateMemo = rebateMemo.Replace("{#1#}", orderInfo["P1856_13_435"].ToString());
                rebateMemo = rebateMemo.Replace("{#2#}", orderInfo["P1856_13_157"].ToString());
            }
            //获取会员余额实例ID
            DataRow[] instances = this.Manager.Instances.Select("P1810_5_116='CalbeRio.UserModule'");
            // The same user-money instance lookup as in Pay is used. No check compares the refund
            // with the balance, so any amount is credited.
            using (CalbeRio.UserModule.User.IMoney money = (CalbeRio.UserModule.User.IMoney)this.Manager.CreateObject("User.Money", Convert.ToInt32(instances[0]["P1810_3_56"]), this.Lang, false))
            {
                //获取该用户的余额
                Guid userID = (Guid)orderInfo["P1856_13_159"];
                decimal balance = money.GetBalance(userID);
                //退款
                Dictionary<string, object> moneyItem = new Dictionary<string, object>();
                moneyItem["P1580_4_35"] = userID;
                moneyItem["P1580_4_36"] = moneyTitle;
                // The refund is credited as a positive amount, the mirror of Pay's negative entry,
                // and dated with the refund time from data.
                moneyItem["P1580_4_37"] = (decimal)returnMoney;
                moneyItem["P1580_4_38"] = data["P1856_13_448"];
                moneyItem["P1580_4_47"] = moneyMemo;
                money.Add(moneyItem);
            }

            // The order update copies the refund time and memo and stores the reduced paid amount;
            // P1856_13_191 is left unchanged.
            Dictionary<string, object> item2 = new Dictionary<string, object>();
            item2["P1856_13_448"] = data["P1856_13_448"];
            item2["P1856_13_449"] = data["P1856_13_449"];
            item2["P1856_13_208"] = paid;

            // P1856_13_192 becomes 4 when nothing remains paid, 2 when paid still equals the
            // total, and 3 otherwise. With total 100 and paid 100: a full refund gives 4, a refund
            // of 40 gives 3, and a refund of 0 gives 2.
            if (paid == 0m)
                item2["P1856_13_192"] = 4;
            else if (paid == sum)
                item2["P1856_13_192"] = 2;
            else
                item2["P1856_13_192"] = 3;

            // When P1856_13_194 holds 1, the value Finish and ConfirmReceive write, it is reset to
            // 0; any other value is kept.
            if (Convert.ToInt32(orderInfo["P1856_13_194"]) == 1)
                item2["P1856_13_194"] = 0;

            this.Dal.Modify(id, item2);
        }

        /// <summary>
        /// 管理员完成发货操作
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="data">发货信息（发货时间、备注）</param>
        public void Deliver(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Deliver", guid);
            }

            // The order's Guid in P1856_13_155 is needed to find its detail rows.
            Dictionary<string, object> orderInfo = this.Dal.Get(id);

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Detail rows are read through an Order.Detail object created for the same instance
            // with rights checking off.
            using (IDetail detail = (IDetail)this.Manager.CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                // All rows, unpaged, whose P1856_30_211 equals the order Guid are fetched. The
                // condition is built by joining the key, '=' and the Guid's text.
                DataTable details = detail.List(-1, -1, "P1856_30_211=" + orderInfo["P1856_13_155"], null);
                foreach (DataRow row in details.Rows)
                {
                    // Each row's P1856_30_225, filled from the Kind field, picks the action by
                    // exact string comparison. "Card" claims a card, "File" copies the goods file,
                    // and any other value, including DBNull, reduces stock.
                    if (object.Equals(row["P1856_30_225"], "Card"))
                    {
                        //卡类型的商品需要占用一条未被使用的卡
                        using (ElleRex.GoodsModule.Goods.ICard card = (ElleRex.GoodsModule.Goods.ICard)this.Manager.CreateObject("Card", this.InstanceID, this.Lang, false))
                        {
                            //拿这批卡密
                            DataTable cardTbl = card.List(1, 1, "P1856_12_257=" + row["P1856_30_213"] + " and P1856_12_260 IS NULL", "P1856_12_256 ASC");
                            // The card query asks for one row whose P1856_12_257 matches the row's
                            // goods Guid and whose P1856_12_260 is null, ordered by P1856_12_256.
                            // If no such card is returned, the row is skipped without error.
                            if (cardTbl.Rows.Count > 0)
                            {
                                //占用
                                item.Clear();
                                // The card is claimed by writing the detail row's Guid into
                                // P1856_12_260. Return later finds the same card by that value and
                                // clears it.
                                item["P1856_12_260"] = row["P1856_30_209"];

                                // P1856_12_256 must hold a boxed int for this unboxing cast to
                                // succeed.
                                card.Modify((int)cardTbl.Rows[0]["P1856_12_256"], item);
                            }
                        }
                    }
                    else if (object.Equals(row["P1856_30_225"], "File"))
                    {
                        // file stays empty unless a copy happens. A missing goods row, or a goods
                        // path that does not start with "/", leaves the detail's P1856_30_227 set
                        // to an empty string.
                        string file = string.Empty;
                        //复制文件
                        Dictionary<string, string> basicSettings = null;
                        // The basic settings supply P1856_1_7, the folder that receives the copied
                        // file.
                        using (IInstanceConfig config = (IInstanceConfig)this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false))
                        {
                            basicSettings = config.GetBasicSettings();
                        }
                        using (IGoods goods = (IGoods)this.Manager.CreateObject("Goods", this.InstanceID, this.Lang, false))
                        {
                            // The goods row is found by matching its P1856_2_24 to the detail's
                            // goods Guid, and its P1856_2_47 holds the source path.
                            DataTable goodsTbl = goods.List(1, 1, "P1856_2_24=" + row["P1856_30_213"], null);
                            if (goodsTbl.Rows.Count > 0)
                            {
                                string goodsFile = goodsTbl.Rows[0]["P1856_2_47"].ToString();
                                if (!string.IsNullOrEmpty(goodsFile) && goodsFile.StartsWith("/"))
                                {
                                    //复制文件
                                    string goodsFileForOrderFolder = basicSettings["P1856_1_7"].TrimEnd('/') + "/";
                                    // TrimEnd strips every trailing slash before one is added, so
                                    // "/files//" and "/files" both become "/files/". The folder is
                                    // then created if needed.
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(goodsFileForOrderFolder));
                                    // The copy is named after the current time plus the source
                                    // extension: "/files/" plus fourteen digits plus ".zip".
                                    // File.Copy without overwrite throws IOException if that name
                                    // already exists, as happens when two copies fall within the
                                    // same second.
                                    string goodsFileForOrder = goodsFileForOrderFolder + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(goodsFile);
                                    System.IO.File.Copy(this.Manager.MapPath(goodsFile), this.Manager.MapPath(goodsFileForOrder));
                                    
                                    file = goodsFileForOrder;
                                }
                            }
                        }
                        item.Clear();
                        item["P1856_30_227"] = file;
                        // The detail row, addressed by its inner ID P1856_30_210, receives the
                        // copied path or the empty string.
                        detail.Modify((int)row["P1856_30_210"], item);
                    }
                    else
                    {
                        //减库存
                        item.Clear();
                        using (IGoods goods = (IGoods)this.Manager.CreateObject("Goods", this.InstanceID, this.Lang, false))
                        {
                            // The goods record is resolved from the detail's P1856_30_213 Guid to
                            // its inner ID and then loaded.
                            int goodsID = goods.GetInnerIDFromGuid((Guid)row["P1856_30_213"]);
                            Dictionary<string, object> goodsInfo = goods.Get(goodsID);

                            // A row with no spec in P1856_30_218 (DBNull also prints as empty)
                            // reduces the plain stock P1856_2_31 by the row's quantity
                            // P1856_30_217. Stock 10 with quantity 3 stores 7. The quantity must
                            // be a boxed int for the cast.
                            if (row["P1856_30_218"].ToString() == string.Empty)
                            {
                                item["P1856_2_31"] = Convert.ToInt32(goodsInfo["P1856_2_31"]) - (int)row["P1856_30_217"];

                                goods.Modify(goodsID, item);
                            }
                            else
                            {
                                // For a row with a spec, P1856_2_446 is handled as text. The spec
                                // value is searched for wrapped in double quotes; if it is not
                                // found, stock is left untouched.
                                string str = goodsInfo["P1856_2_446"].ToString();
                                int startIndex = str.IndexOf("\"" + row["P1856_30_218"] + "\"");
                                //这个规格可能已经被删除
                                if (startIndex != -1)
                                {
                                    // The pattern runs over the whole text from its start, not
                                    // from the spec's position. It captures the digits after the
                                    // first "stock" key it meets, ignoring case and allowing
                                    // spaces around the colon.
                                    Match match = Regex.Match(str, "\"stock\"\\s*:\\s*(?<v>\\d+)", RegexOptions.IgnoreCase);
                                    if (match.Success)
                                    {
                                        // The quantity is subtracted from the captured number: 12
                                        // minus 5 gives 7.
                                        int v = Convert.ToInt32(match.Groups["v"].Value) - (int)row["P1856_30_217"];

                                        // Only the captured digits are cut out, and the new number
                                        // is inserted at the same index, so the rest of the text
                                        // keeps its exact form: "stock": 12 becomes "stock": 7.
                                        item["P1856_2_446"] = str.Remove(match.Groups["v"].Index, match.Groups["v"].Length)
                                            .Insert(match.Groups["v"].Index, v.ToString());

                                        goods.Modify(goodsID, item);
                                    }
                                }
                            }
                            
                        }

                    }
                }
            }

            // After every detail row is handled, item is cleared and reused for the order update.
            // It carries the delivery time and memo from data, and sets P1856_13_193 to 2.
            item.Clear();
            item["P1856_13_450"] = data["P1856_13_450"];
            item["P1856_13_451"] = data["P1856_13_451"];
            item["P1856_13_193"] = 2;
            
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// 管理员完成退货操作
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="data">退货信息（退货时间、备注）</param>
        public void Return(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Return", guid);
            }

            Dictionary<string, object> orderInfo = this.Dal.Get(id);
            Dictionary<string, object> item = new Dictionary<string, object>();
            using (IDetail detail = (IDetail)this.Manager.CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                // The same detail rows as in Deliver are fetched, and each is undone according to
                // the same Kind test.
                DataTable details = detail.List(-1, -1, "P1856_30_211=" + orderInfo["P1856_13_155"], null);
                foreach (DataRow row in details.Rows)
                {

                    if (object.Equals(row["P1856_30_225"], "Card"))
                    {
                        //卡类型的商品释放卡
                        using (ElleRex.GoodsModule.Goods.ICard card = (ElleRex.GoodsModule.Goods.ICard)this.Manager.CreateObject("Card", this.InstanceID, this.Lang, false))
                        {
                            //拿这批卡密
                            DataTable cardTbl = card.List(1, 1, "P1856_12_257=" + row["P1856_30_213"] + " and P1856_12_260=" + row["P1856_30_209"], "P1856_12_256 ASC");
                            // This finds the card whose P1856_12_260 holds this detail row's Guid,
                            // the one Deliver claimed. If none matches, nothing changes.
                            if (cardTbl.Rows.Count > 0)
                            {
                                //释放
                                item.Clear();
                                // Setting P1856_12_260 to DBNull makes the card match Deliver's IS
                                // NULL filter again.
                                item["P1856_12_260"] = DBNull.Value;

                                card.Modify((int)cardTbl.Rows[0]["P1856_12_256"], item);
                            }
                        }
                    }
                    else if (object.Equals(row["P1856_30_225"], "File"))
                    {
                        //清除文件
                        item.Clear();
                        // Only the stored path is cleared; this method deletes no file from disk.
                        item["P1856_30_227"] = DBNull.Value;

                        detail.Modify((int)row["P1856_30_210"], item);
                    }
                    else
                    {
                        //加库存
                        item.Clear();
                        using (IGoods goods = (IGoods)this.Manager.CreateObject("Goods", this.InstanceID, this.Lang, false))
                        {
                            int goodsID = goods.GetInnerIDFromGuid((Guid)row["P1856_30_213"]);
                            Dictionary<string, object> goodsInfo = goods.Get(goodsID);

                            if (row["P1856_30_218"].ToString() == string.Empty)
                            {
                                // Stock is raised by the row's quantity, the reverse of Deliver: 7
                                // plus 3 stores 10.
                                item["P1856_2_31"] = Convert.ToInt32(goodsInfo["P1856_2_31"]) + (int)row["P1856_30_217"];

                                goods.Modify(goodsID, item);
                            }
                            else
                            {
                                string str = goodsInfo["P1856_2_446"].ToString();
                                int startIndex = str.IndexOf("\"" + row["P1856_30_218"] + "\"");
                                //这个规格可能已经被删除
                                if (startIndex != -1)
                                {
                                    // The same whole-text pattern as in Deliver captures the first
                                    // "stock" number, which is raised by the quantity and written
                                    // back in place.
                                    Match match = Regex.Match(str, "\"stock\"\\s*:\\s*(?<v>\\d+)", RegexOptions.IgnoreCase);
                                    if (match.Success)
                                    {
                                        int v = Convert.ToInt32(match.Groups["v"].Value) + (int)row["P1856_30_217"];

                                        item["P1856_2_446"] = str.Remove(match.Groups["v"].Index, match.Groups["v"].Length)
                                            .Insert(match.Groups["v"].Index, v.ToString());

                                        goods.Modify(goodsID, item);
                                    }
                                }
                            }

                        }

                    }
                }
            }

            // The order update sets P1856_13_193 to 5 and copies the return time and memo.
            item.Clear();
            item["P1856_13_193"] = 5;
            item["P1856_13_454"] = data["P1856_13_454"];
            item["P1856_13_455"] = data["P1856_13_455"];

            // As in Refund, a P1856_13_194 value of 1 is reset to 0.
            if (Convert.ToInt32(orderInfo["P1856_13_194"]) == 1)
                item["P1856_13_194"] = 0;

            this.Dal.Modify(id, item);

        }

        /// <summary>
        /// 管理员完成交易
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Finish(int id, DateTime? startTime)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Finish", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Finish writes P1856_13_194 = 1 directly through the data layer. Refund and Return
            // later reset that value to 0.
            item["P1856_13_194"] = 1;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// 管理员取消订单
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Cancel(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Cancel", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Cancel writes 2 to P1856_13_194, the same key Finish, Archive and ConfirmReceive
            // set.
            item["P1856_13_194"] = 2;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// 管理员归档订单
        /// </summary>
        /// <param name="id">实体ID</param>
        public void Archive(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Archive", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Archive writes 3 to P1856_13_194.
            item["P1856_13_194"] = 3;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// 用户确认收货
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <param name="data">确认收货时间</param>
        public void ConfirmReceive(int id, Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("ConfirmReceive", guid);
            }

            Dictionary<string, object> orderInfo = this.Dal.Get(id);

            // A signed-in user is required, and unlike Pay there is no namespace exemption: the
            // order's stored owner must equal the user's ID as text.
            Dictionary<string, string> userInfo = this.Manager.User;
            if (userInfo == null)
            {
                Exception ex = new Exception("lang_no_right");
                throw ex;
            }
            if (orderInfo["P1856_13_159"].ToString() != userInfo["ID"])
            {
                Exception ex = new Exception("lang_no_right");
                throw ex;
            }

            //修改订单配送状态
            data["P1856_13_193"] = 3;
            //订单状态
            data["P1856_13_194"] = 1;

            // The caller's data dictionary, now extended with P1856_13_193 = 3 and P1856_13_194 =
            // 1, is saved as it is, so any other keys it holds are written too.
            this.Dal.Modify(id, data);
        }

        /// <summary>
        /// 获取不带权限验证的业务逻辑对象
        /// </summary>
        /// <returns></returns>
        private ElleRex.GoodsModule.Dal.IOrder Dal
        {
            // Casts the base class's DalBase to the order data interface. Calls through it perform
            // no rights checks, which is why the public methods call ValidateRight first.
            get { return (ElleRex.GoodsModule.Dal.IOrder)this.DalBase; }

        }

        /// <summary>
        /// The explicit IObject.Manager implementation forwards both get and set to the base
        /// class's Manager.
        /// </summary>
        CalbeRio.IManager IObject.Manager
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

        #region "派送记录类"

        /// <summary>
        /// 订单配送记录类
        /// </summary>
        public class Delivery : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Order.IDelivery
        {
            /// <summary>
            /// Delivery构造函数
            /// </summary>
            /// <param name="instanceID">实例ID</param>
            /// <param name="lang">语言</param>
            /// <param name="checkRight">是否验证权限</param>
            public Delivery(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            { }
            /// <summary>
            /// 根据web请求参数执行web Service
            /// </summary>
            /// <param name="context">Asp.net上下文</param>
            /// <returns>如果有返回信息，比如调用List方法获取列表，或Add方法返回ID，则返回object，其它方法没有返回值</returns>
            public override object ExecuteService(HttpContext context)
            {
                // The delivery service dispatches on Operation the same way as Order, supporting
                // Add, Modify, Delete, List and GetInnerIDFromGuid.
                object rtn = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();

                    string val = null;
                    // OrderID must be posted, because Add reads P1856_37_326 without a key check
                    // and parses it as a Guid.
                    val = context.Request.Form["OrderID"];
                    if (val != null) item["P1856_37_326"] = (object)val;
                    val = context.Request.Form["IsAll"];
                   if (val != null) item["P1856_37_327"] = (object)val;
                    val = context.Request.Form["LogisticsName"];
                   if (val != null) item["P1856_37_328"] = (object)val;
                    val = context.Request.Form["LogisticsID"];
                   if (val != null) item["P1856_37_329"] = (object)val;
                    val = context.Request.Form["WaybillNo"];
                   if (val != null) item["P1856_37_330"] = (object)val;
                    val = context.Request.Form["Waybill"];
                   if (val != null) item["P1856_37_331"] = (object)val;
                    val = context.Request.Form["DeliverAddress"];
                   if (val != null) item["P1856_37_332"] = (object)val;
                    val = context.Request.Form["DeliverTime"];
                   if (val != null) item["P1856_37_333"] = (object)val;
                    val = context.Request.Form["Memo"];
                   if (val != null) item["P1856_37_337"] = (object)val;

                    rtn = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    
                    string val = null;
                    // OrderID is not read in Modify, so a delivery's order link cannot be changed
                    // through the service.
                    val = context.Request.Form["IsAll"];
                    if (val != null) changes["P1856_37_327"] = (object)val;
                    val = context.Request.Form["LogisticsName"];
                   if (val != null) changes["P1856_37_328"] = (object)val;
                    val = context.Request.Form["LogisticsID"];
                   if (val != null) changes["P1856_37_329"] = (object)val;
                    val = context.Request.Form["WaybillNo"];
                   if (val != null) changes["P1856_37_330"] = (object)val;
                    val = context.Request.Form["Waybill"];
                   if (val != null) changes["P1856_37_331"] = (object)val;
                    val = context.Request.Form["DeliverAddress"];
                   if (val != null) changes["P1856_37_332"] = (object)val;
                    val = context.Request.Form["DeliverTime"];
                   if (val != null) changes["P1856_37_333"] = (object)val;
                    val = context.Request.Form["Memo"];
                   if (val != null) changes["P1856_37_337"] = (object)val;

                    this.Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    string ID = context.Request.QueryString["ID"];
                    string[] IDS = ID.Split('|');
                    for (int i = 0; i < IDS.Length; i++)
                    {
                        if (string.IsNullOrEmpty(IDS[i])) continue;
                        this.Delete(Convert.ToInt32(IDS[i]));
                    }
                }
                else if (operation == "List")
                {
                    string val = null;
                    int page = -1;
                    val = context.Request.QueryString["Page"];
                    if (val != null) page = Convert.ToInt32(val);
                    int pageSize = -1;
                    val = context.Request.QueryString["PageSize"];
                    if (val != null) pageSize = Convert.ToInt32(val);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    rtn = this.List(page, pageSize, condition, sort);
                }
                else if (operation == "GetInnerIDFromGuid")
                {
                    // ID must be Guid text here; a missing value or malformed text makes the Guid
                    // constructor throw.
                    Guid guid = new Guid(context.Request.QueryString["ID"]);
                    rtn = this.GetInnerIDFromGuid(guid);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return rtn;
            }

            /// <summary>
            /// Uploads are routed by Operation. Only UploadWaybill is accepted, and fieldName,
            /// uploadFile and isLast are passed straight through.
            /// </summary>
            public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
                if (operation == "UploadWaybill")
                    this.UploadWaybill(fieldName, ref uploadFile, isLast);
                else
                    throw new Exception("lang_header_param");
            }


            /// <summary>
            /// 根据实体Guid获取实体ID
            /// </summary>
            /// <param name="guid">实体Guid</param>
            /// <returns>实体ID。如果实体不存在，则返回0</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据实体ID获取相关Guid
            /// </summary>
            /// <param name="id">实体ID</param>
            /// <returns>实体Guid。如果实体不存在，则返回Guid.Empty</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 根据实体ID获取实体
            /// </summary>
            /// <param name="id">实体ID</param>
            /// <returns>key为字段名，value为字段值的字典</returns>
            public Dictionary<string, object> Get(object id)
            {
                if (this.CheckRight)
                {
                    Guid guid;
                    if (id is Guid)
                        guid = (Guid)id;
                    else
                        guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 添加实体
            /// </summary>
            /// <param name="item">字段值字典</param>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }
                // P1856_37_324 gets the same generate-or-parse treatment as the order Guid and is
                // the value Add returns.
                if (!item.ContainsKey("P1856_37_324") || item["P1856_37_324"].ToString() == string.Empty)
                    item["P1856_37_324"] = Guid.NewGuid();
                else
                {
                    if (!(item["P1856_37_324"] is Guid))
                        item["P1856_37_324"] = new Guid(item["P1856_37_324"].ToString());
                }
                // P1856_37_326 is read without ContainsKey, so a dictionary lacking it throws
                // KeyNotFoundException. A non-Guid value is parsed and throws FormatException if
                // malformed.
                if (!(item["P1856_37_326"] is Guid))
                    item["P1856_37_326"] = new Guid(item["P1856_37_326"].ToString());
                // The LogisticsID key becomes DBNull when empty or equal to Guid.Empty, and a
                // parsed Guid otherwise.
                if (item.ContainsKey("P1856_37_329"))
                {
                    string val = item["P1856_37_329"].ToString();
                    if (val == string.Empty || val == Guid.Empty.ToString())
                        item["P1856_37_329"] = DBNull.Value;
                    else
                        item["P1856_37_329"] = new Guid(val);
                }

                // The signed-in user's Name and ID go to P1856_37_334 and P1856_37_335.
                // P1856_37_336 is then converted from the caller's value or set to the current
                // time.
                Dictionary<string, string> userInfo = this.Manager.User;
                if (userInfo != null)
                {
                    item["P1856_37_334"] = userInfo["Name"];
                    item["P1856_37_335"] = new Guid(userInfo["ID"]);
                }
                if (item.ContainsKey("P1856_37_336"))
                    item["P1856_37_336"] = Convert.ToDateTime(item["P1856_37_336"]);
                else
                    item["P1856_37_336"] = DateTime.Now;

                this.Dal.Add(item);
                return (Guid)item["P1856_37_324"];
            }

            /// <summary>
            /// 修改实体
            /// </summary>
            /// <param name="id">实体ID</param>
            /// <param name="changes">key为需要修改的字段名，value为新的字段值</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Modify passes changes straight to the data layer after the rights check, with no
                // normalisation. A LogisticsID string is therefore not turned into a Guid or
                // DBNull here, as it is in Add.
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Modify", guid);
                }

                this.Dal.Modify(id, changes);
            }

            /// <summary>
            /// 删除实体
            /// </summary>
            /// <param name="id">实体ID</param>
            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 获取实体列表
            /// </summary>
            /// <param name="page">第几页，从0开始（如果pageSize为-1，不需要分页，忽略page）</param>
            /// <param name="pageSize">每页记录数（如果为-1，则不需要分页）</param>
            /// <param name="condition">获取条件，多个条件以and相连。不需where前缀</param>
            /// <param name="sort">排序字段，如"lastUpdate Desc"</param>
            /// <returns>实体列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 根据条件计算相应实体的数量
            /// </summary>
            /// <param name="condition">获取条件，多个条件以And相连。不需where前缀</param>
            /// <returns></returns>
            public int GetRecordCount(string condition)
            {
                // As in Order, counting records performs no rights check.
                return this.Dal.GetRecordCount(condition);
            }
            /// <summary>
            /// 上传订单运单
            /// </summary>
            /// <param name="fieldName">字段名</param>
            /// <param name="uploadFile"></param>
            /// <param name="isLast"></param>
            public void UploadWaybill(string fieldName, ref string uploadFile, bool isLast)
            {
                if (this.CheckRight)
                {
                    // The right is checked against Guid.Empty, not against the delivery record's
                    // own Guid.
                    this.ValidateRight("UploadWaybill", Guid.Empty);
                }
                // HttpContext.Current is read, so the method works only during a web request; ID
                // names the delivery record.
                HttpRequest request = HttpContext.Current.Request;
                int id = Convert.ToInt32(request.QueryString["ID"]);

                // When isLast is false, the method only decides the server path. It makes sure the
                // instance's waybill folder exists and rewrites uploadFile; nothing is saved to
                // the record.
                if (!isLast)
                {
                    string dataPath = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                    dataPath = dataPath + "waybill/";
                    this.Manager.MakeSureFolderExist(Manager.MapPath(dataPath));
                    // When UploadFileNameBySystem is true, the name is built from the record ID,
                    // the time and the original extension: ID 8 with "scan.pdf" gives
                    // ".../waybill/8_" plus fourteen digits plus ".pdf". A missing flag converts
                    // to false, which keeps the uploaded name under the waybill folder.
                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))//根据上传文件名生成的文件名
                        uploadFile = dataPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                    else
                        uploadFile = dataPath + uploadFile;
                }
                else
                {
                    // When isLast is true, the record's previous waybill path is read so it can be
                    // compared with the new one.
                    Dictionary<string, object> orderDelivery = this.Dal.Get(id);
                    //删除以前的运单
                    string oldWaybill = orderDelivery["P1856_37_331"].ToString();
                    // The old file is deleted only when its path differs from the new one ignoring
                    // case, starts with "/" and exists on disk. A DBNull path prints as empty and
                    // is left alone.
                    if ((!oldWaybill.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)) && oldWaybill.StartsWith("/") && System.IO.File.Exists(this.Manager.MapPath(oldWaybill)))
                        System.IO.File.Delete(this.Manager.MapPath(oldWaybill));

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // The new path is stored directly through the data layer.
                    item["P1856_37_331"] = uploadFile;
                    this.Dal.Modify(id, item);
                }
            }
            /// <summary>
            /// 获取不带权限验证的业务逻辑对象
            /// </summary>
            /// <returns></returns>
            private ElleRex.GoodsModule.Dal.Order.IDelivery Dal
            {
                // Casts DalBase to the delivery data interface used by every method in this class.
                get { return (ElleRex.GoodsModule.Dal.Order.IDelivery)this.DalBase; }

            }

            CalbeRio.IManager IObject.Manager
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

            #region "配送的详情"


            /// <summary>
            /// 配送详情类
            /// </summary>
            public class Detail : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Order.Delivery.IDetail
            {
                /// <summary>
                /// Detail构造函数
                /// </summary>
                /// <param name="instanceID">实例ID</param>
                /// <param name="lang">语言</param>
                /// <param name="checkRight">是否验证权限</param>
                public Detail(int instanceID, string lang, bool checkRight, string database)
                    : base(instanceID, lang, checkRight, database)
                { }
                /// <summary>
                /// 根据web请求参数执行web Service
                /// </summary>
                /// <param name="context">Asp.net上下文</param>
                /// <returns>如果有返回信息，比如调用List方法获取列表，或Add方法返回ID，则返回object，其它方法没有返回值</returns>
                public override object ExecuteService(HttpContext context)
                {
                    // Dispatch mirrors the delivery service. Modify accepts only Amount, so the
                    // links to the delivery and the order detail row stay as they were added.
                    object rtn = null;
                    string operation = context.Request.QueryString["Operation"];
                    if (operation == "Add")
                    {
                        Dictionary<string, object> item = new Dictionary<string, object>();

                        string val = null;
                        // OrderDeliveryID and OrderDetailID must be posted, since Add reads both
                        // keys without a ContainsKey check.
                        val = context.Request.Form["OrderDeliveryID"];
                        if (val != null) item["P1856_38_341"] = (object)val;
                        val = context.Request.Form["OrderDetailID"];
                       if (val != null) item["P1856_38_342"] = (object)val;
                        val = context.Request.Form["Amount"];
                       if (val != null) item["P1856_38_343"] = (object)val;

                        rtn = this.Add(item);
                    }
                    else if (operation == "Modify")
                    {
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                        Dictionary<string, object> changes = new Dictionary<string, object>();
                        
                        string val = null;
                        val = context.Request.Form["Amount"];
                       if (val != null) changes["P1856_38_343"] = (object)val;

                        this.Modify(id, changes);
                    }
                    else if (operation == "Delete")
                    {
                        string ID = context.Request.QueryString["ID"];
                        string[] IDS = ID.Split('|');
                        for (int i = 0; i < IDS.Length; i++)
                        {
                            if (string.IsNullOrEmpty(IDS[i])) continue;
                            this.Delete(Convert.ToInt32(IDS[i]));
                        }
                    }
                    else if (operation == "List")
                    {
                        string val = null;
                        int page = -1;
                        val = context.Request.QueryString["Page"];
                        if (val != null) page = Convert.ToInt32(val);
                        int pageSize = -1;
                        val = context.Request.QueryString["PageSize"];
                        if (val != null) pageSize = Convert.ToInt32(val);
                        string condition = context.Request.QueryString["Condition"];
                        string sort = context.Request.QueryString["Sort"];
                        rtn = this.List(page, pageSize, condition, sort);
                    }
                    else if (operation == "GetInnerIDFromGuid")
                    {
                        // ID must be Guid text; a missing or malformed value makes the Guid
                        // constructor throw.
                        Guid guid = new Guid(context.Request.QueryString["ID"]);
                        rtn = this.GetInnerIDFromGuid(guid);
                    }
                    else
                    {
                        throw new Exception("lang_header_param");
                    }

                    return rtn;
                }


                /// <summary>
                /// 根据实体Guid获取实体ID
                /// </summary>
                /// <param name="guid">实体Guid</param>
                /// <returns>实体ID。如果实体不存在，则返回0</returns>
                public int GetInnerIDFromGuid(Guid guid)
                {
                    return this.Dal.GetInnerIDFromGuid(guid);
                }

                /// <summary>
                /// 根据实体ID获取相关Guid
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <returns>实体Guid。如果实体不存在，则返回Guid.Empty</returns>
                public Guid GetGuidFromInnerID(object id)
                {
                    return this.Dal.GetGuidFromInnerID(id);
                }

                /// <summary>
                /// 根据实体ID获取实体
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <returns>key为字段名，value为字段值的字典</returns>
                public Dictionary<string, object> Get(object id)
                {
                    if (this.CheckRight)
                    {
                        Guid guid;
                        if (id is Guid)
                            guid = (Guid)id;
                        else
                            guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Get", guid);
                    }
                    return this.Dal.Get(id);
                }

                /// <summary>
                /// 添加实体
                /// </summary>
                /// <param name="item">字段值字典</param>
                public Guid Add(Dictionary<string, object> item)
                {
                    if (this.CheckRight)
                    {
                        this.ValidateRight("Add", Guid.Empty);
                    }
                    // P1856_38_339 is generated or parsed and then returned.
                    if (!item.ContainsKey("P1856_38_339") || item["P1856_38_339"].ToString() == string.Empty)
                        item["P1856_38_339"] = Guid.NewGuid();
                    else
                    {
                        if (!(item["P1856_38_339"] is Guid))
                            item["P1856_38_339"] = new Guid(item["P1856_38_339"].ToString());
                    }
                    // P1856_38_341 and P1856_38_342 are required and converted to Guid. They throw
                    // KeyNotFoundException when missing and FormatException when malformed.
                    if (!(item["P1856_38_341"] is Guid))
                        item["P1856_38_341"] = new Guid(item["P1856_38_341"].ToString());
                    if (!(item["P1856_38_342"] is Guid))
                        item["P1856_38_342"] = new Guid(item["P1856_38_342"].ToString());
                    this.Dal.Add(item);
                    return (Guid)item["P1856_38_339"];
                }

                /// <summary>
                /// 修改实体
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <param name="changes">key为需要修改的字段名，value为新的字段值</param>
                public void Modify(int id, Dictionary<string, object> changes)
                {
                    // Changes pass through unchanged after the rights check; the Amount string is
                    // not converted here.
                    if (this.CheckRight)
                    {
                        Guid guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Modify", guid);
                    }

                    this.Dal.Modify(id, changes);
                }

                /// <summary>
                /// 删除实体
                /// </summary>
                /// <param name="id">实体ID</param>
                public void Delete(int id)
                {
                    if (this.CheckRight)
                    {
                        Guid guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Delete", guid);
                    }

                    this.Dal.Delete(id);
                }

                /// <summary>
                /// 获取实体列表
                /// </summary>
                /// <param name="page">第几页，从0开始（如果pageSize为-1，不需要分页，忽略page）</param>
                /// <param name="pageSize">每页记录数（如果为-1，则不需要分页）</param>
                /// <param name="condition">获取条件，多个条件以and相连。不需where前缀</param>
                /// <param name="sort">排序字段，如"lastUpdate Desc"</param>
                /// <returns>实体列表</returns>
                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    if (this.CheckRight)
                    {
                        this.ValidateRight("List", Guid.Empty);
                    }
                    return this.Dal.List(page, pageSize, condition, sort);
                }

                /// <summary>
                /// 根据条件计算相应实体的数量
                /// </summary>
                /// <param name="condition">获取条件，多个条件以And相连。不需where前缀</param>
                /// <returns></returns>
                public int GetRecordCount(string condition)
                {
                    return this.Dal.GetRecordCount(condition);
                }
                /// <summary>
                /// 获取不带权限验证的业务逻辑对象
                /// </summary>
                /// <returns></returns>
                private ElleRex.GoodsModule.Dal.Order.Delivery.IDetail Dal
                {
                    // Casts DalBase to the delivery-detail data interface.
                    get { return (ElleRex.GoodsModule.Dal.Order.Delivery.IDetail)this.DalBase; }

                }

                CalbeRio.IManager IObject.Manager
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
            }
            #endregion
        }
        #endregion

        #region "订单的详情"

            /// <summary>
            /// 订单详情类
            /// </summary>
            public class Detail : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Order.IDetail
            {
                /// <summary>
                /// Detail构造函数
                /// </summary>
                /// <param name="instanceID">实例ID</param>
                /// <param name="lang">语言</param>
                /// <param name="checkRight">是否验证权限</param>
                public Detail(int instanceID, string lang, bool checkRight, string database)
                    : base(instanceID, lang, checkRight, database)
                { }
                /// <summary>
                /// 根据web请求参数执行web Service
                /// </summary>
                /// <param name="context">Asp.net上下文</param>
                /// <returns>如果有返回信息，比如调用List方法获取列表，或Add方法返回ID，则返回object，其它方法没有返回值</returns>
                public override object ExecuteService(HttpContext context)
                {
                    object rtn = null;
                    string operation = context.Request.QueryString["Operation"];
                    if (operation == "Add")
                    {
                        Dictionary<string, object> item = new Dictionary<string, object>();

                        // OrderID, GoodsID and GoodsNo are assigned even when not posted, which
                        // stores null. Add then calls ToString on a null OrderID or GoodsID and
                        // throws NullReferenceException.
                        item["P1856_30_211"] = context.Request.Form["OrderID"];
                        item["P1856_30_213"] = context.Request.Form["GoodsID"];
                        item["P1856_30_214"] = context.Request.Form["GoodsNo"];
                        string val = null;
                        // The remaining fields, including Kind (the P1856_30_225 value that
                        // Deliver and Return branch on), are copied only when posted.
                        val = context.Request.Form["GoodsSpecNo"];
                        if (val != null) item["P1856_30_218"] = (object)val;
                        val = context.Request.Form["Name"];
                       if (val != null) item["P1856_30_215"] = (object)val;
                        val = context.Request.Form["Thumbnail"];
                       if (val != null) item["P1856_30_313"] = (object)val;
                        val = context.Request.Form["Price"];
                       if (val != null) item["P1856_30_216"] = (object)val;
                        val = context.Request.Form["Amount"];
                       if (val != null) item["P1856_30_217"] = (object)val;
                        val = context.Request.Form["FreightTemplateID"];
                       if (val != null) item["P1856_30_349"] = (object)val;
                        val = context.Request.Form["Bear"];
                       if (val != null) item["P1856_30_350"] = (object)val;
                        val = context.Request.Form["Deliver"];
                       if (val != null) item["P1856_30_351"] = (object)val;
                        val = context.Request.Form["Freight"];
                       if (val != null) item["P1856_30_352"] = (object)val;
                        val = context.Request.Form["Kind"];
                       if (val != null) item["P1856_30_225"] = (object)val;
                        val = context.Request.Form["File"];
                       if (val != null) item["P1856_30_227"] = (object)val;
                        val = context.Request.Form["SubInstanceID"];
                       if (val != null) item["P1856_30_265"] = (object)val;

                        rtn = this.Add(item);
                    }
                    else if (operation == "Modify")
                    {
                        // Modify accepts only the price, quantity, freight and file fields. The
                        // order, goods, spec, name, thumbnail, kind and sub-instance values set at
                        // Add cannot be changed through the service.
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                        Dictionary<string, object> changes = new Dictionary<string, object>();
                        
                        string val = null;
                        val = context.Request.Form["Price"];
                       if (val != null) changes["P1856_30_216"] = (object)val;
                        val = context.Request.Form["Amount"];
                       if (val != null) changes["P1856_30_217"] = (object)val;
                        val = context.Request.Form["FreightTemplateID"];
                       if (val != null) changes["P1856_30_349"] = (object)val;
                        val = context.Request.Form["Bear"];
                       if (val != null) changes["P1856_30_350"] = (object)val;
                        val = context.Request.Form["Deliver"];
                       if (val != null) changes["P1856_30_351"] = (object)val;
                        val = context.Request.Form["Freight"];
                       if (val != null) changes["P1856_30_352"] = (object)val;
                        val = context.Request.Form["File"];
                       if (val != null) changes["P1856_30_227"] = (object)val;

                        this.Modify(id, changes);
                    }
                    else if (operation == "Delete")
                    {
                        string ID = context.Request.QueryString["ID"];
                        // With an ID list, rows are deleted one by one by inner ID. Without ID,
                        // OrderID and GoodsID must both be Guid text, and the pair is passed to
                        // the data layer's Delete.
                        if (ID != null)
                        {
                            string[] IDS = ID.Split('|');
                            for (int i = 0; i < IDS.Length; i++)
                            {
                                if (string.IsNullOrEmpty(IDS[i])) continue;
                                this.Delete(Convert.ToInt32(IDS[i]));
                            }
                        }
                        else
                        {
                            Guid orderID = new Guid(context.Request.QueryString["OrderID"]);
                            Guid goodsID = new Guid(context.Request.QueryString["GoodsID"]);
                            this.Delete(orderID, goodsID);
                        }
                    }
                    else if (operation == "List")
                    {
                        string val = null;
                        int page = -1;
                        val = context.Request.QueryString["Page"];
                        if (val != null) page = Convert.ToInt32(val);
                        int pageSize = -1;
                        val = context.Request.QueryString["PageSize"];
                        if (val != null) pageSize = Convert.ToInt32(val);
                        string condition = context.Request.QueryString["Condition"];
                        string sort = context.Request.QueryString["Sort"];
                        rtn = this.List(page, pageSize, condition, sort);
                    }
                    else if (operation == "SetFile")
                    {
                        // Auto is parsed with Convert.ToBoolean, so a missing value means false;
                        // File is null when not posted.
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                        bool auto = Convert.ToBoolean(context.Request.Form["Auto"]);
                        string file = context.Request.Form["File"];

                        this.SetFile(id, auto, file);

                    }
                    else
                    {
                        throw new Exception("lang_header_param");
                    }

                    return rtn;
                }


                /// <summary>
                /// 根据实体Guid获取实体ID
                /// </summary>
                /// <param name="guid">实体Guid</param>
                /// <returns>实体ID。如果实体不存在，则返回0</returns>
                public int GetInnerIDFromGuid(Guid guid)
                {
                    return this.Dal.GetInnerIDFromGuid(guid);
                }

                /// <summary>
                /// 根据实体ID获取相关Guid
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <returns>实体Guid。如果实体不存在，则返回Guid.Empty</returns>
                public Guid GetGuidFromInnerID(object id)
                {
                    return this.Dal.GetGuidFromInnerID(id);
                }

                /// <summary>
                /// 根据实体ID获取实体
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <returns>key为字段名，value为字段值的字典</returns>
                public Dictionary<string, object> Get(object id)
                {
                    if (this.CheckRight)
                    {
                        Guid guid;
                        if (id is Guid)
                            guid = (Guid)id;
                        else
                            guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Get", guid);
                    }

                    return this.Dal.Get(id);
                }

                /// <summary>
                /// 添加实体
                /// </summary>
                /// <param name="item">字段值字典</param>
                public Guid Add(Dictionary<string, object> item)
                {
                    if (this.CheckRight)
                    {
                        this.ValidateRight("Add", Guid.Empty);
                    }
                    // The detail's own Guid P1856_30_209 is generated or parsed and returned;
                    // Deliver writes this value into a claimed card.
                    if (!item.ContainsKey("P1856_30_209") || item["P1856_30_209"].ToString() == string.Empty)
                        item["P1856_30_209"] = Guid.NewGuid();
                    else
                    {
                        if (!(item["P1856_30_209"] is Guid))
                            item["P1856_30_209"] = new Guid(item["P1856_30_209"].ToString());
                    }
                    // The order and goods Guid keys are required and converted to Guid. Deliver
                    // and Return find rows by P1856_30_211 and find goods by P1856_30_213.
                    if (!(item["P1856_30_211"] is Guid))
                        item["P1856_30_211"] = new Guid(item["P1856_30_211"].ToString());
                    if (!(item["P1856_30_213"] is Guid))
                        item["P1856_30_213"] = new Guid(item["P1856_30_213"].ToString());
                    // The FreightTemplateID key becomes DBNull when empty or equal to Guid.Empty,
                    // and a parsed Guid otherwise.
                    if (item.ContainsKey("P1856_30_349"))
                    {
                        string val = item["P1856_30_349"].ToString();
                        if (val == string.Empty || val == Guid.Empty.ToString())
                            item["P1856_30_349"] = DBNull.Value;
                        else
                            item["P1856_30_349"] = new Guid(val);
                    }
                    // An empty spec becomes DBNull. Deliver and Return test this column with
                    // ToString() == "", which DBNull satisfies, so such rows use the plain stock
                    // field.
                    if (item.ContainsKey("P1856_30_218"))
                    {
                        string val = Convert.ToString(item["P1856_30_218"]);
                        if (string.IsNullOrEmpty(val))
                            item["P1856_30_218"] = DBNull.Value;
                    }
                    // Empty thumbnail and file paths likewise become DBNull.
                    if (item.ContainsKey("P1856_30_313"))
                    {
                        string val = Convert.ToString(item["P1856_30_313"]);
                        if (string.IsNullOrEmpty(val))
                            item["P1856_30_313"] = DBNull.Value;
                    }
                    if (item.ContainsKey("P1856_30_227"))
                    {
                        string val = Convert.ToString(item["P1856_30_227"]);
                        if (string.IsNullOrEmpty(val))
                            item["P1856_30_227"] = DBNull.Value;
                    }
                    // The SubInstanceID key follows the same Guid-or-DBNull rule.
                    if (item.ContainsKey("P1856_30_265"))
                    {
                        string val = item["P1856_30_265"].ToString();
                        if (val == string.Empty || val == Guid.Empty.ToString())
                            item["P1856_30_265"] = DBNull.Value;
                        else
                            item["P1856_30_265"] = new Guid(val);
                    }

                    this.Dal.Add(item);
                    return (Guid)item["P1856_30_209"];
                }

                /// <summary>
                /// 修改实体
                /// </summary>
                /// <param name="id">实体ID</param>
                /// <param name="changes">key为需要修改的字段名，value为新的字段值</param>
                public void Modify(int id, Dictionary<string, object> changes)
                {
                    if (this.CheckRight)
                    {
                        Guid guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Modify", guid);
                    }
                    // Modify applies only the FreightTemplateID and file normalisations from Add;
                    // other keys pass through unchanged.
                    if (changes.ContainsKey("P1856_30_349"))
                    {
                        string val = changes["P1856_30_349"].ToString();
                        if (val == string.Empty || val == Guid.Empty.ToString())
                            changes["P1856_30_349"] = DBNull.Value;
                        else
                            changes["P1856_30_349"] = new Guid(val);
                    }
                    if (changes.ContainsKey("P1856_30_227"))
                    {
                        string val = Convert.ToString(changes["P1856_30_227"]);
                        if (string.IsNullOrEmpty(val))
                            changes["P1856_30_227"] = DBNull.Value;
                    }

                    this.Dal.Modify(id, changes);
                }

                /// <summary>
                /// 删除实体
                /// </summary>
                /// <param name="id">实体ID</param>
                public void Delete(int id)
                {
                    if (this.CheckRight)
                    {
                        Guid guid = this.Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Delete", guid);
                    }

                    this.Dal.Delete(id);
                }

                /// <summary>
                /// 根据订单ID和商品ID删除实体
                /// </summary>
                /// <param name="orderID">订单ID</param>
                /// <param name="goodsID">商品ID</param>
                public void Delete(Guid orderID, Guid goodsID)
                {
                    // Deleting by order and goods checks the Delete right against Guid.Empty,
                    // since no single record Guid is resolved.
                    if (this.CheckRight)
                    {
                        this.ValidateRight("Delete", Guid.Empty);
                    }

                    this.Dal.Delete(orderID, goodsID);
                }

                /// <summary>
                /// 获取实体列表
                /// </summary>
                /// <param name="page">第几页，从0开始（如果pageSize为-1，不需要分页，忽略page）</param>
                /// <param name="pageSize">每页记录数（如果为-1，则不需要分页）</param>
                /// <param name="condition">获取条件，多个条件以and相连。不需where前缀</param>
                /// <param name="sort">排序字段，如"lastUpdate Desc"</param>
                /// <returns>实体列表</returns>
                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    if (this.CheckRight)
                    {
                        this.ValidateRight("List", Guid.Empty);
                    }
                    return this.Dal.List(page, pageSize, condition, sort);
                }

                /// <summary>
                /// 根据条件计算相应实体的数量
                /// </summary>
                /// <param name="condition">获取条件，多个条件以And相连。不需where前缀</param>
                /// <returns></returns>
                public int GetRecordCount(string condition)
                {
                    return this.Dal.GetRecordCount(condition);
                }

                /// <summary>
                /// 为订单中的指定商品设置文件
                /// </summary>
                /// <param name="id">订单详情ID</param>
                /// <param name="auto">是否自动复制关联商品的文件</param>
                /// <param name="file">订单商品绑定文件</param>
                public void SetFile(int id, bool auto, string file)
                {
                    if (this.CheckRight)
                    {
                        // SetFile checks its right against Guid.Empty, not against the detail
                        // record's Guid.
                        this.ValidateRight("SetFile", Guid.Empty);
                    }
                    // The detail row is loaded first, so its old file can be removed and its goods
                    // Guid used for the automatic copy.
                    Dictionary<string, object> detail = this.Dal.Get(id);
                    //删除以前的文件
                    string oldFile = detail["P1856_30_227"].ToString();
                    // The old file is deleted whenever its stored path starts with "/" and exists
                    // on disk. This happens before the new value is decided and without comparing
                    // the old path with file.
                    if (oldFile.StartsWith("/") && System.IO.File.Exists(this.Manager.MapPath(oldFile)))
                        System.IO.File.Delete(this.Manager.MapPath(oldFile));
                    
                    // With auto, the goods file is copied exactly as in Deliver. If no goods row
                    // or no rooted goods path is found, file keeps the caller's value, whereas
                    // Deliver falls back to an empty path.
                    if (auto)
                    {
                        Dictionary<string, string> basicSettings = null;
                        using (IInstanceConfig config = (IInstanceConfig)this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false))
                        {
                            basicSettings = config.GetBasicSettings();
                        }
                        using (IGoods goods = (IGoods)this.Manager.CreateObject("Goods", this.InstanceID, this.Lang, false))
                        {
                            DataTable goodsTbl = goods.List(1, 1, "P1856_2_24=" + detail["P1856_30_213"], null);
                            if (goodsTbl.Rows.Count > 0)
                            {
                                string goodsFile = goodsTbl.Rows[0]["P1856_2_47"].ToString();
                                if (!string.IsNullOrEmpty(goodsFile) && goodsFile.StartsWith("/"))
                                {
                                    //复制文件
                                    string goodsFileForOrderFolder = basicSettings["P1856_1_7"].TrimEnd('/') + "/";
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(goodsFileForOrderFolder));
                                    string goodsFileForOrder = goodsFileForOrderFolder + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(goodsFile);
                                    System.IO.File.Copy(this.Manager.MapPath(goodsFile), this.Manager.MapPath(goodsFileForOrder));

                                    file = goodsFileForOrder;
                                }
                            }
                        }
                    }

                    Dictionary<string, object> newDetail = new Dictionary<string, object>();
                    // The chosen path, whether copied or passed in, is written directly through
                    // the data layer, so Modify's empty-to-DBNull rule does not apply to it.
                    newDetail["P1856_30_227"] = file;
                    this.Dal.Modify(id, newDetail);
                }
                /// <summary>
                /// 获取不带权限验证的业务逻辑对象
                /// </summary>
                /// <returns></returns>
                private ElleRex.GoodsModule.Dal.Order.IDetail Dal
                {
                    // Casts DalBase to the order-detail data interface used throughout this class.
                    get { return (ElleRex.GoodsModule.Dal.Order.IDetail)this.DalBase; }

                }

                CalbeRio.IManager IObject.Manager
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
            }
            #endregion   
    }
}
