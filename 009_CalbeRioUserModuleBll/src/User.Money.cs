/*
 * Handles money records for users and an online recharge flow. ExecuteService reads the Operation
 * query value and calls Add, Modify, Delete, List, OnlineRecharge or OnlineRechargeNotify. Add and
 * Modify turn posted text into the types the data layer stores before passing the dictionary on.
 * OnlineRecharge writes a pending record and returns an HTML form of signed gateway parameters for
 * Alipay or ChinaBank. OnlineRechargeNotify later finds that record by the Guid the gateway sends
 * back, checks the signature with the stored payment key, and updates the trade fields. The Alipay
 * region builds and checks MD5 signatures over name=value strings whose keys come in sorted order.
 */
using CalbeRio;
using CalbeRio.SystemModule;
using CalbeRio.UserModule.Dal.User;
using CalbeRio.UserModule.User;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace CalbeRio.UserModule.Bll
{
    public partial class User
    {
        /// <summary>
        /// Nested in User. It gets its data object from DbObjectBase.DalBase. Every ValidateRight
        /// call in this class runs only while CheckRight is true, and OnlineRecharge and
        /// OnlineRechargeNotify make no ValidateRight call at all.
        /// </summary>
        public class Money : DbObjectBase, CalbeRio.UserModule.User.IMoney
        {
            /// <summary>
            /// Base of the notify-verification request. Alipay_GetResponseTxt appends the partner
            /// and notify_id query values to it.
            /// </summary>
            private string alipay_https_veryfy_url = "https://mapi.alipay.com/gateway.do?service=notify_verify&";

            /// <summary>
            /// Typed view of DalBase, used for the calls that IDalBase does not carry, such as
            /// GetBalance and the Get and Modify calls in the notify handler. The cast throws
            /// InvalidCastException if the base holds a data object of another type.
            /// </summary>
            private CalbeRio.UserModule.Dal.User.IMoney Dal
            {
                get
                {
                    return ((CalbeRio.UserModule.Dal.User.IMoney)(this.DalBase));
                }
            }

            /// <summary>
            /// Explicit IObject implementation that only forwards to base.Manager, so both views
            /// read and write one value.
            /// </summary>
            IManager IObject.Manager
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

            public Money(int instanceID, String lang, Boolean checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {

            }

            /// <summary>
            /// Dispatches on the Operation query value. Record values come from the form; ID,
            /// paging, condition and sort come from the query string. Add, List, OnlineRecharge and
            /// OnlineRechargeNotify set a result, and Modify and Delete return null.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                String operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<String, object> Item = new Dictionary<String, object>();
                    String tmp = null;
                    // UserID and Amount are always added, with a null value if they were not
                    // posted. The remaining fields are added only when present, so Add's
                    // preprocessing sees them only if the client sent them.
                    Item.Add("P1580_4_35", context.Request.Form["UserID"]);
                    if ((tmp = context.Request.Form["Title"]) != null)
                        Item.Add("P1580_4_36", tmp);
                    Item.Add("P1580_4_37", context.Request.Form["Amount"]);
                    if ((tmp = context.Request.Form["Time"]) != null)
                        Item.Add("P1580_4_38", tmp);
                    if ((tmp = context.Request.Form["PaymentID"]) != null)
                        Item.Add("P1580_4_39", tmp);
                    if ((tmp = context.Request.Form["PaymentName"]) != null)
                        Item.Add("P1580_4_40", tmp);
                    if ((tmp = context.Request.Form["PaymentType"]) != null)
                        Item.Add("P1580_4_41", tmp);
                    if ((tmp = context.Request.Form["PaymentAccount"]) != null)
                        Item.Add("P1580_4_42", tmp);
                    if ((tmp = context.Request.Form["TradeNo"]) != null)
                        Item.Add("P1580_4_43", tmp);
                    if ((tmp = context.Request.Form["TradeStatus"]) != null)
                        Item.Add("P1580_4_44", tmp);
                    if ((tmp = context.Request.Form["NotifyTime"]) != null)
                        Item.Add("P1580_4_45", tmp);
                    if ((tmp = context.Request.Form["Frozen"]) != null)
                        Item.Add("P1580_4_46", tmp);
                    if ((tmp = context.Request.Form["Memo"]) != null)
                        Item.Add("P1580_4_47", tmp);
                    if ((tmp = context.Request.Form["CreatorID"]) != null)
                        Item.Add("P1580_4_48", tmp);
                    if ((tmp = context.Request.Form["Creator"]) != null)
                        Item.Add("P1580_4_49", tmp);
                    if ((tmp = context.Request.Form["CreateTime"]) != null)
                        Item.Add("P1580_4_50", tmp);

                    // Returns the Guid key that Add assigned or parsed.
                    result = this.Add(Item);
                }
                else if (operation == "Modify")
                {
                    // Convert.ToInt32 turns a missing ID into 0. UserID, Amount and the creator
                    // fields are not read here, so this operation cannot change them.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<String, object> Item = new Dictionary<String, object>();
                    String tmp = null;
                    if ((tmp = context.Request.Form["Title"]) != null)
                        Item.Add("P1580_4_36", tmp);
                    if ((tmp = context.Request.Form["Time"]) != null)
                        Item.Add("P1580_4_38", tmp);
                    if ((tmp = context.Request.Form["PaymentID"]) != null)
                        Item.Add("P1580_4_39", tmp);
                    if ((tmp = context.Request.Form["PaymentName"]) != null)
                        Item.Add("P1580_4_40", tmp);
                    if ((tmp = context.Request.Form["PaymentType"]) != null)
                        Item.Add("P1580_4_41", tmp);
                    if ((tmp = context.Request.Form["PaymentAccount"]) != null)
                        Item.Add("P1580_4_42", tmp);
                    if ((tmp = context.Request.Form["TradeNo"]) != null)
                        Item.Add("P1580_4_43", tmp);
                    if ((tmp = context.Request.Form["TradeStatus"]) != null)
                        Item.Add("P1580_4_44", tmp);
                    if ((tmp = context.Request.Form["NotifyTime"]) != null)
                        Item.Add("P1580_4_45", tmp);
                    if ((tmp = context.Request.Form["Frozen"]) != null)
                        Item.Add("P1580_4_46", tmp);
                    if ((tmp = context.Request.Form["Memo"]) != null)
                        Item.Add("P1580_4_47", tmp);

                    // Modify converts the dictionary in place before the data layer receives it.
                    this.Modify(id, Item);
                }
                else if (operation == "Delete")
                {
                    // ID is a '|'-separated list of inner IDs. For example, "3|7|" deletes 3 and
                    // then 7 and skips the empty last piece. A missing ID makes Split throw on
                    // null.
                    String tmpstr = context.Request.QueryString["ID"];
                    String[] IDArray = tmpstr.Split('|');
                    for (int i = 0; i < IDArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(IDArray[i]))
                            this.Delete(Convert.ToInt32(IDArray[i]));
                    }
                }
                else if (operation == "List")
                {
                    String tmp = null;
                    // Page and PageSize default to -1 when absent. The value is passed on
                    // unchanged, and the data layer interprets it.
                    int page = -1;
                    if ((tmp = context.Request.QueryString["Page"]) != null)
                        page = Convert.ToInt32(tmp);
                    int pagesize = -1;
                    if ((tmp = context.Request.QueryString["PageSize"]) != null)
                        pagesize = Convert.ToInt32(tmp);
                    String condition = context.Request.QueryString["Condition"];
                    String sort = context.Request.QueryString["Sort"];
                    result = this.List(page, pagesize, condition, sort);
                }
                else if (operation == "OnlineRecharge")
                {
                    // OnlineRecharge reads the form from HttpContext.Current rather than from the
                    // context argument.
                    result = this.OnlineRecharge();
                }
                else if (operation == "OnlineRechargeNotify")
                {
                    // The gateway's reply text becomes the service result.
                    result = this.OnlineRechargeNotify(context.Request);
                }
                else
                    throw new Exception("lang_header_param");
                return result;
            }

            /// <summary>
            /// Both ID helpers go straight to the data layer without a rights check.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return ((IDalBase)this.Dal).GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(Object id)
            {
                return ((IDalBase)this.Dal).GetGuidFromInnerID(id);
            }

            /// <summary>
            /// Accepts either a Guid or an inner ID. For the rights check, an inner ID is first
            /// mapped to its Guid, so ValidateRight always receives an owner Guid.
            /// </summary>
            public Dictionary<String, object> Get(Object id)
            {
                if (this.CheckRight == true)
                {
                    Guid owner;
                    if (id is Guid)
                        owner = (Guid)id;
                    else
                        owner = ((IDalBase)this.Dal).GetGuidFromInnerID(id);

                    this.ValidateRight("Get", owner);
                }
                return ((IDalBase)this.Dal).Get(id);
            }

            /// <summary>
            /// Mutates the caller's dictionary in place: missing keys are filled, text is converted
            /// to Guid or DateTime, and blanks become DBNull. The caller sees these changes after
            /// the call.
            /// </summary>
            public Guid Add(Dictionary<String, object> item)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                #region 数据预处理

                // A missing or empty P1580_4_33 gets a new Guid. Other text is parsed, so a
                // malformed value throws FormatException. This key is the Guid returned at the
                // end.
                if (!item.ContainsKey("P1580_4_33") || item["P1580_4_33"].ToString() == string.Empty)
                    item["P1580_4_33"] = Guid.NewGuid();
                else
                {
                    if (!(item["P1580_4_33"] is Guid))
                        item["P1580_4_33"] = new Guid(item["P1580_4_33"].ToString());
                }

                // P1580_4_35 must be present and must hold Guid text or a Guid. A missing key
                // throws KeyNotFoundException.
                item["P1580_4_35"] = new Guid(item["P1580_4_35"].ToString());

                if (item.ContainsKey("P1580_4_47") && String.IsNullOrEmpty(Convert.ToString(item["P1580_4_47"])))
                    item["P1580_4_47"] = DBNull.Value;

                // A value that is already a DateTime is kept. Non-empty text is parsed by
                // Convert.ToDateTime using the current culture.
                if (item.ContainsKey("P1580_4_38") && !(item["P1580_4_38"] is DateTime))
                {
                    if (string.IsNullOrEmpty(Convert.ToString(item["P1580_4_38"])))
                    {
                        item["P1580_4_50"] = DateTime.Now;
                    }
                    else
                    {
                        item["P1580_4_38"] = Convert.ToDateTime(item["P1580_4_38"]);
                    }
                }
                // Blank text, or text equal to Guid.Empty's string form, becomes DBNull. Anything
                // else must parse as a Guid.
                if (item.ContainsKey("P1580_4_39"))
                {
                    String str4 = item["P1580_4_39"].ToString();
                    if (str4 == string.Empty || str4 == Guid.Empty.ToString())
                    {
                        item["P1580_4_39"] = DBNull.Value;
                    }
                    else
                    {
                        item["P1580_4_39"] = new Guid(str4);
                    }
                }
                // P1580_4_40 through P1580_4_44 share one rule: if present and blank they are
                // stored as DBNull, otherwise they pass unchanged.
                if (item.ContainsKey("P1580_4_40") && string.IsNullOrEmpty(Convert.ToString(item["P1580_4_40"])))
                    item["P1580_4_40"] = DBNull.Value;
                if (item.ContainsKey("P1580_4_41") && string.IsNullOrEmpty(Convert.ToString(item["P1580_4_41"])))
                    item["P1580_4_41"] = DBNull.Value;
                if (item.ContainsKey("P1580_4_42") && string.IsNullOrEmpty(Convert.ToString(item["P1580_4_42"])))
                    item["P1580_4_42"] = DBNull.Value;
                if (item.ContainsKey("P1580_4_43") && string.IsNullOrEmpty(Convert.ToString(item["P1580_4_43"])))
                    item["P1580_4_43"] = DBNull.Value;
                if (item.ContainsKey("P1580_4_44") && string.IsNullOrEmpty(Convert.ToString(item["P1580_4_44"])))
                    item["P1580_4_44"] = DBNull.Value;
                // Non-empty text is parsed as a date, and blank text is left in place.
                if (item.ContainsKey("P1580_4_45") && !(item["P1580_4_45"] is DateTime))
                {
                    String tempStr = item["P1580_4_45"].ToString();
                    if (!string.IsNullOrEmpty(tempStr))
                    {
                        item["P1580_4_45"] = Convert.ToDateTime(tempStr);
                    }
                }
                // An explicit non-blank P1580_4_48 is parsed as a Guid. Otherwise the logged-in
                // user from Manager.User fills both P1580_4_48 and P1580_4_49. With nobody logged
                // in, both keep whatever the caller gave.
                if (item.ContainsKey("P1580_4_48") && !String.IsNullOrEmpty(Convert.ToString(item["P1580_4_48"])))
                    item["P1580_4_48"] = new Guid(item["P1580_4_48"].ToString());
                else
                {
                    Dictionary<String, string> User = this.Manager.User;
                    if (User != null)
                    {
                        item["P1580_4_49"] = User["Name"];
                        item["P1580_4_48"] = new Guid(User["ID"]);
                    }
                }

                #endregion

                ((IDalBase)this.Dal).Add(item);
                // The first preprocessing step guarantees this key holds a Guid, so the cast
                // cannot fail.
                return (Guid)item["P1580_4_33"];
            }

            /// <summary>
            /// Rights are checked against the owner Guid of the inner ID. The preprocessing repeats
            /// Add's rules for the fields both share but never inserts missing keys, so only the
            /// posted fields are sent to Dal.Modify.
            /// </summary>
            public void Modify(int id, Dictionary<String, object> changes)
            {
                if (this.CheckRight == true)
                {
                    Guid owner = ((IDalBase)this.Dal).GetGuidFromInnerID(id);

                    this.ValidateRight("Modify", owner);
                }

                #region 数据预处理

                if (changes.ContainsKey("P1580_4_47") && String.IsNullOrEmpty(Convert.ToString(changes["P1580_4_47"])))
                    changes["P1580_4_47"] = DBNull.Value;
                // Blank date text stays as given. Only non-empty text is converted.
                if (changes.ContainsKey("P1580_4_38") && !(changes["P1580_4_38"] is DateTime))
                {
                    String tempStr = changes["P1580_4_38"].ToString();
                    if (!string.IsNullOrEmpty(tempStr))
                    {
                        changes["P1580_4_38"] = Convert.ToDateTime(tempStr);
                    }
                }
                if (changes.ContainsKey("P1580_4_39"))
                {
                    String str4 = changes["P1580_4_39"].ToString();
                    if (str4 == string.Empty || str4 == Guid.Empty.ToString())
                    {
                        changes["P1580_4_39"] = DBNull.Value;
                    }
                    else
                    {
                        changes["P1580_4_39"] = new Guid(str4);
                    }
                }
                if (changes.ContainsKey("P1580_4_40") && string.IsNullOrEmpty(Convert.ToString(changes["P1580_4_40"])))
                    changes["P1580_4_40"] = DBNull.Value;
                if (changes.ContainsKey("P1580_4_41") && string.IsNullOrEmpty(Convert.ToString(changes["P1580_4_41"])))
                    changes["P1580_4_41"] = DBNull.Value;
                if (changes.ContainsKey("P1580_4_42") && string.IsNullOrEmpty(Convert.ToString(changes["P1580_4_42"])))
                    changes["P1580_4_42"] = DBNull.Value;
                if (changes.ContainsKey("P1580_4_43") && string.IsNullOrEmpty(Convert.ToString(changes["P1580_4_43"])))
                    changes["P1580_4_43"] = DBNull.Value;
                if (changes.ContainsKey("P1580_4_44") && string.IsNullOrEmpty(Convert.ToString(changes["P1580_4_44"])))
                    changes["P1580_4_44"] = DBNull.Value;
                if (changes.ContainsKey("P1580_4_45") && !(changes["P1580_4_45"] is DateTime))
                {
                    String tempStr = changes["P1580_4_45"].ToString();
                    if (!string.IsNullOrEmpty(tempStr))
                    {
                        changes["P1580_4_45"] = Convert.ToDateTime(tempStr);
                    }
                }

                #endregion
                ((IDalBase)this.Dal).Modify(id, changes);
            }

            /// <summary>
            /// Checks rights against the record's owner Guid, found from the inner ID, and then
            /// deletes by that inner ID.
            /// </summary>
            public void Delete(int id)
            {
                if (this.CheckRight == true)
                {
                    Guid owner = ((IDalBase)this.Dal).GetGuidFromInnerID(id);

                    this.ValidateRight("Delete", owner);
                }
                ((IDalBase)this.Dal).Delete(id);

            }

            /// <summary>
            /// condition and sort reach the data layer unchanged.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("List", Guid.Empty);
                }
                return ((IDalBase)this.Dal).List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Unlike List, this makes no rights check.
            /// </summary>
            public int GetRecordCount(String condition)
            {
                return ((IDalBase)this.Dal).GetRecordCount(condition);
            }

            /// <summary>
            /// The rights check uses Guid.Empty as owner rather than UserID.
            /// </summary>
            public decimal GetBalance(Guid UserID)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("GetBalance", Guid.Empty);
                }
                return this.Dal.GetBalance(UserID);
            }

            public decimal GetAllBalance(Guid UserID)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("GetAllBalance", Guid.Empty);
                }
                return this.Dal.GetBalance(UserID);
            }

            /// <summary>
            /// Returns null, and writes nothing, in three cases: nobody is logged in, setting
            /// P1580_1_198 is empty, or the chosen payment's P1810_20_227 is neither "Alipay" nor
            /// "ChinaBank". Otherwise it stores a pending record and returns the gateway form HTML.
            /// </summary>
            public String OnlineRecharge()
            {
                Dictionary<String, string> User = this.Manager.User;
                if (User == null)
                    return null;

                HttpRequest Request = HttpContext.Current.Request;

                Dictionary<string, string> settings;
                // InstanceConfig is disposed as soon as the settings are read. Only the settings
                // dictionary is kept.
                using (IInstanceConfig instanceConfig = (IInstanceConfig)
                    this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false))
                {
                    settings = instanceConfig.GetBasicSettings();
                }
                // P1580_1_198 is later sent as notify_url for Alipay or inside remark2 for
                // ChinaBank, so an empty value stops the recharge.
                if (settings["P1580_1_198"].ToString() == string.Empty)
                    return null;

                Dictionary<String, object> Payment = null;
                // Payment is created with instance 0. The posted PaymentID must be Guid text.
                using (IPayment paymentBLL = (IPayment)this.Manager.CreateObject("Payment", 0, this.Lang, false))
                {
                    Payment = paymentBLL.Get(new Guid(Request.Form["PaymentID"]));
                }
                if (Payment["P1810_20_227"].ToString() != "Alipay" && Payment["P1810_20_227"].ToString() != "ChinaBank")
                    return null;

                // payrecordid is both the record key P1580_4_33 and the gateway order number
                // (out_trade_no or v_oid). OnlineRechargeNotify uses it to load the record again.
                Guid payrecordid = Guid.NewGuid();
                Dictionary<String, object> Item = new Dictionary<string, object>();
                Item.Add("P1580_4_33", payrecordid);
                Item.Add("P1580_4_36", Request.Form["Title"]);
                Item.Add("P1580_4_35", new Guid(User["ID"]));
                // Amount must parse as a decimal, or the call throws before any record is written.
                Item.Add("P1580_4_37", Convert.ToDecimal(Request.Form["Amount"]));
                // The record starts with P1580_4_46 true and status WAIT_BUYER_PAY. The notify
                // handler clears the flag once a payment is reported as successful.
                Item.Add("P1580_4_46", true);
                Item.Add("P1580_4_38", DateTime.Now);
                Item.Add("P1580_4_39", Payment["P1810_20_224"]);
                Item.Add("P1580_4_40", Payment["P1810_20_226"]);
                Item.Add("P1580_4_41", Payment["P1810_20_227"]);
                Item.Add("P1580_4_42", Payment["P1810_20_231"]);
                // The record is written straight through the data layer, which skips Add's rights
                // check and preprocessing. That is why the values above are already in their
                // stored types.
                Item.Add("P1580_4_44", "WAIT_BUYER_PAY");
                ((IDalBase)this.Dal).Add(Item);

                // url and method stay empty only if neither branch runs, which the type check
                // above rules out.
                String url = String.Empty;
                String method = String.Empty;
                // SortedDictionary keeps its keys in sorted order. The Alipay signature is
                // computed in that order, and the form emits the fields in the same order.
                SortedDictionary<String, String> parameters = new SortedDictionary<String, String>();
                if (Payment["P1810_20_227"].ToString() == "Alipay")
                {
                    String input_charset = "utf-8";
                    String sign_type = "MD5";

                    // The charset appears in the URL and as a parameter, and the same value
                    // selects the byte encoding that Alipay_Sign hashes.
                    url = "https://mapi.alipay.com/gateway.do?_input_charset=" + input_charset;
                    method = "get";
                    parameters["service"] = Payment["P1810_20_449"].ToString();
                    parameters["partner"] = Payment["P1810_20_233"].ToString();
                    parameters["key"] = Payment["P1810_20_232"].ToString();
                    parameters["seller_email"] = Payment["P1810_20_231"].ToString();
                    parameters["return_url"] = Request.Form["ReturnUrl"];
                    parameters["notify_url"] = settings["P1580_1_198"].ToString();
                    parameters["_input_charset"] = input_charset;

                    parameters["subject"] = Request.Form["Title"];
                    parameters["price"] = Request.Form["Amount"];
                    parameters["body"] = Request.Form["Title"];
                    parameters["out_trade_no"] = payrecordid.ToString();
                    parameters["quantity"] = "1";
                    parameters["payment_type"] = "1";
                    parameters["logistics_fee"] = "0";
                    parameters["logistics_payment"] = "SELLER_PAY";
                    parameters["logistics_type"] = "EXPRESS";
                    // The signature is computed before sign and sign_type are inserted, so neither
                    // is part of the signed string. Moving these two assignments above the signing
                    // call would change the signature.
                    parameters["sign"] = Alipay_BuildMysign(parameters, Payment["P1810_20_232"].ToString(), sign_type, input_charset);
                    parameters["sign_type"] = sign_type;
                }
                else if (Payment["P1810_20_227"].ToString() == "ChinaBank")
                {
                    url = "https://pay3.chinabank.com.cn/PayGate";
                    method = "post";
                    // The ChinaBank digest concatenates the amount, the literal CNY, the order
                    // Guid, P1810_20_233, the return URL and P1810_20_232 with no separators.
                    // Request[...] searches the query string, form, cookies and server variables
                    // in that order.
                    String v_md5info_str = Request["Amount"] + "CNY" + payrecordid + Payment["P1810_20_233"] + Request["ReturnUrl"] + Payment["P1810_20_232"];
                    // HashPasswordForStoringInConfigFile with "md5" returns the digest as hex
                    // text, and ToUpper makes sure it is upper case.
                    String v_md5info = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(v_md5info_str, "md5").ToUpper();

                    parameters["v_md5info"] = v_md5info;
                    parameters["v_mid"] = Payment["P1810_20_233"].ToString();
                    parameters["v_oid"] = payrecordid.ToString();
                    parameters["v_amount"] = Request["Amount"];
                    parameters["v_moneytype"] = "CNY";
                    parameters["v_url"] = Request["ReturnUrl"].ToString();
                    parameters["remark1"] = Request["remark1"];
                    // The notify address travels inside remark2, wrapped as [url:=...].
                    parameters["remark2"] = "[url:=" + settings["P1580_1_198"] + "]";
                    parameters["v_rcvname"] = Request["v_rcvname"];
                    parameters["v_rcvaddr"] = Request["v_rcvaddr"];
                    parameters["v_rcvtel"] = Request["v_rcvtel"];
                    parameters["v_rcvpost"] = Request["v_rcvpost"];
                    parameters["v_rcvemail"] = Request["v_rcvemail"];
                    parameters["v_rcvmobile"] = Request["v_rcvmobile"];
                    parameters["v_ordername"] = Request["v_ordername"];
                    parameters["v_orderaddr"] = Request["v_orderaddr"];
                    parameters["v_ordertel"] = Request["v_ordertel"];
                    parameters["v_orderpost"] = Request["v_orderpost"];
                    parameters["v_orderemail"] = Request["v_orderemail"];
                    parameters["v_ordermobile"] = Request["v_ordermobile"];
                }
                // Builds one form element with a hidden input for each parameter. Values are
                // written into the attributes as they are.
                StringBuilder form = new StringBuilder();
                form.Append("<form action=\"" + url + "\" method=\"" + method + "\">");
                foreach (KeyValuePair<string, string> item in parameters)
                {
                    form.Append("<input type=\"hidden\" name=\"" + item.Key + "\" value=\"" + item.Value + "\">");
                }
                form.Append("</form>");
                return form.ToString();
            }

            /// <summary>
            /// Handles gateway callbacks without a logged-in user. A non-empty v_md5str selects the
            /// ChinaBank branch, and any other request is treated as an Alipay notification. Each
            /// branch returns a short reply text and updates the record only after its own
            /// signature check passes.
            /// </summary>
            private String OnlineRechargeNotify(HttpRequest request)
            {
                if (!String.IsNullOrEmpty(request["v_md5str"]))
                {
                    String v_oid = request["v_oid"];
                    String v_pstatus = request["v_pstatus"];
                    String v_pstring = request["v_pstring"];
                    String v_pmode = request["v_pmode"];
                    String v_md5str = request["v_md5str"];
                    String v_amount = request["v_amount"];
                    String v_moneytype = request["v_moneytype"];
                    String v_remark1 = request["remark1"];
                    String v_memo = request["remark2"];

                    // Turns off the data object's right check so the record can be read and
                    // modified without a logged-in user.
                    this.Dal.CheckRight = false;
                    // v_oid must be Guid text, namely the payrecordid that OnlineRecharge sent;
                    // other text throws.
                    Dictionary<String, object> Money = this.Dal.Get(new Guid(v_oid));
                    if (Money == null)
                        return "error";

                    Dictionary<String, object> Payment = null;
                    using (IPayment paymentBLL = (IPayment)this.Manager.CreateObject("Payment", 0, this.Lang, false))
                    {
                        // The payment Guid stored in P1580_4_39 at recharge time supplies the key
                        // for the digest check.
                        Payment = paymentBLL.Get((Guid)Money["P1580_4_39"]);
                    }
                    if (Payment == null)
                        return "error";

                    // The expected digest is MD5 of v_oid, v_pstatus, v_amount, v_moneytype and
                    // P1810_20_232 joined together, in upper-case hex. Any mismatch returns error
                    // and changes nothing.
                    String tempStr = v_oid + v_pstatus + v_amount + v_moneytype + Payment["P1810_20_232"].ToString();
                    String checkMd5Str = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(tempStr, "md5").ToUpper();
                    if (checkMd5Str != v_md5str)
                        return "error";

                    // Only status "20" updates the record. Other verified statuses still reply ok
                    // without a change.
                    if (v_pstatus.Equals("20"))
                    {
                        Dictionary<String, object> Item = new Dictionary<string, object>();
                        Item.Add("P1580_4_43", "");
                        Item.Add("P1580_4_44", "TRADE_SUCCESS");
                        Item.Add("P1580_4_45", DateTime.Now);
                        Item.Add("P1580_4_46", false);
                        // The stored amount is replaced by the amount the gateway reports.
                        Item.Add("P1580_4_37", v_amount);

                        // The loaded record's P1580_4_34 value is the inner int ID used for the
                        // update.
                        this.Dal.Modify((int)Money["P1580_4_34"], Item);
                    }

                    return "ok";
                }
                else
                {
                    // All request values are copied, and then Operation and Lang are removed so
                    // they are not part of the signed set.
                    SortedDictionary<string, string> inputs = this.Alipay_GetHttpString();
                    inputs.Remove("Operation");
                    inputs.Remove("Lang");

                    if (inputs.Count == 0)
                        return "Parameter error!";

                    this.Dal.CheckRight = false;
                    // out_trade_no must be present, or a KeyNotFoundException is thrown, and it
                    // must hold Guid text.
                    Dictionary<String, object> Money = this.Dal.Get(new Guid(inputs["out_trade_no"]));
                    if (Money == null)
                        return "No record!";

                    Dictionary<String, object> Payment = null;
                    using (IPayment paymentBLL = (IPayment)this.Manager.CreateObject("Payment", 0, this.Lang, false))
                    {
                        Payment = paymentBLL.Get((Guid)Money["P1580_4_39"]);
                    }
                    if (Payment == null)
                        return "No payment!";

                    // Alipay_Verify and the helpers it calls read these four keys by name.
                    Dictionary<String, string> parameter = new Dictionary<string, string>();
                    parameter.Add("Key", Payment["P1810_20_232"].ToString());
                    parameter.Add("Partner", Payment["P1810_20_233"].ToString());
                    parameter.Add("SignType", "MD5");
                    parameter.Add("Charset", "utf-8");

                    // notify_id and sign must be among the inputs, or the indexer throws before
                    // verification.
                    Boolean verifyResult = this.Alipay_Verify(parameter, inputs, inputs["notify_id"], inputs["sign"]);

                    if (!verifyResult)
                        return "Verify fail!";
                    else
                    {
                        Dictionary<String, object> Item = new Dictionary<string, object>();
                        Item.Add("P1580_4_43", inputs["trade_no"]);
                        Item.Add("P1580_4_44", inputs["trade_status"]);
                        // The gateway's notify_time text is passed on as text.
                        Item.Add("P1580_4_45", inputs["notify_time"]);
                        // The flag stays true unless trade_status is TRADE_FINISHED or
                        // TRADE_SUCCESS. For example, WAIT_BUYER_PAY stores true and TRADE_SUCCESS
                        // stores false.
                        Item.Add("P1580_4_46", inputs["trade_status"] != "TRADE_FINISHED" && inputs["trade_status"] != "TRADE_SUCCESS");

                        this.Dal.Modify((int)Money["P1580_4_34"], Item);

                        return "success";
                    }
                }
            }

            #region Alipay

            /// <summary>
            /// 验证回调参数是支付宝提供
            /// </summary>
            /// <param name="array">请求参数数组</param>
            /// <param name="notifyID">通知验证ID</param>
            /// <param name="sign">支付宝生成的签名结果</param>
            /// <returns>验证结果</returns>
            public bool Alipay_Verify(IDictionary<String, String> config, SortedDictionary<string, string> array, String notifyID, String sign)
            {
                //获取返回时的签名验证结果
                string isSign = this.Alipay_GetResponseMysign(config, array);
                //获取是否是支付宝服务器发来的请求的验证结果
                string responseTxt = "true";
                // An empty notifyID skips the remote call and leaves responseTxt at "true", so
                // only the signature comparison decides.
                if (notifyID != "")
                    responseTxt = this.Alipay_GetResponseTxt(config, notifyID);

                //判断responsetTxt是否为true，isSign是否等于sign
                if (responseTxt == "true" && sign == isSign)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// 获取返回时的签名验证结果
            /// </summary>
            /// <param name="inputPara">请求参数数组</param>
            /// <returns>签名验证结果</returns>
            private String Alipay_GetResponseMysign(IDictionary<String, String> config, SortedDictionary<string, string> inputPara)
            {
                // The empty dictionary is replaced at once by the filtered copy.
                Dictionary<string, string> dicPara = new Dictionary<string, string>();
                dicPara = this.Alipay_FilterPara(inputPara);

                String mysign = this.Alipay_BuildMysign(dicPara, config["Key"], config["SignType"], config["Charset"]);
                return mysign;
            }

            /// <summary>
            /// 获取是否是支付宝服务器发来的请求的验证结果
            /// </summary>
            /// <param name="notify_id">通知验证ID</param>
            /// <returns>验证结果</returns>
            private String Alipay_GetResponseTxt(IDictionary<String, String> config, String notify_id)
            {
                string responseTxt;
                // The response body must be exactly "true" for Alipay_Verify to accept.
                string Https_veryfy_URL = this.alipay_https_veryfy_url + "partner=" + config["Partner"] + "&notify_id=" + notify_id;
                // HttpWebRequest.Timeout is in milliseconds, so 120000 allows 120 seconds.
                responseTxt = Alipay_GetHttp(Https_veryfy_URL, 120000);
                return responseTxt;
            }

            /// <summary>
            /// Never throws: any failure, timeout included, comes back as text starting with
            /// "Error：", which can never equal "true" in Alipay_Verify.
            /// </summary>
            private String Alipay_GetHttp(string strUrl, int timeout)
            {
                string strResult;
                try
                {
                    HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(strUrl);
                    myReq.Timeout = timeout;
                    HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
                    Stream myStream = HttpWResp.GetResponseStream();
                    StreamReader sr = new StreamReader(myStream, Encoding.Default);
                    StringBuilder strBuilder = new StringBuilder();
                    // ReadLine strips line breaks and the lines are joined without them, so a body
                    // of "true" followed by a newline is returned as "true".
                    while (-1 != sr.Peek())
                    {
                        strBuilder.Append(sr.ReadLine());
                    }

                    strResult = strBuilder.ToString();
                }
                catch (Exception exp)
                {
                    strResult = "Error：" + exp.Message;
                }
                return strResult;
            }

            /// <summary>
            /// 生成签名结果
            /// </summary>
            /// <param name="array">请求对象</param>
            /// <param name="key">安全校验码</param>
            /// <param name="signType">签名类型</param>
            /// <param name="charset">编码格式</param>
            /// <returns>签名结果</returns>
            public String Alipay_BuildMysign(IDictionary<string, string> array, String key, String signType, String charset)
            {
                // The key is appended directly after the last value with no separator. For
                // "a=1&b=2" and key K, the hashed text is a=1&b=2K.
                string prestr = this.Alipay_CreateLinkString(array);  //把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串
                prestr = prestr + key;                     //把拼接后的字符串再与安全校验码直接连接起来
                String mysign = this.Alipay_Sign(prestr, signType, charset);   //把最终的字符串签名，获得签名结果
                return mysign;
            }

            /// <summary>
            /// Joins the pairs in enumeration order as key=value, each followed by '&amp;', and
            /// then trims the final '&amp;'; for example, {a:1, b:2} becomes a=1&amp;b=2. Values
            /// are not URL-encoded. An empty dictionary leaves nothing to trim and Remove(-1, 1)
            /// throws, so callers must pass at least one pair.
            /// </summary>
            private String Alipay_CreateLinkString(IDictionary<string, string> dicArray)
            {
                StringBuilder prestr = new StringBuilder();
                foreach (KeyValuePair<string, string> temp in dicArray)
                {
                    prestr.Append(temp.Key + "=" + temp.Value + "&");
                }

                int nLen = prestr.Length;
                prestr.Remove(nLen - 1, 1);

                return prestr.ToString();
            }

            private string Alipay_CreateLinkStringUrlencode(Dictionary<string, string> dicArray, Encoding code)
            {
                StringBuilder prestr = new StringBuilder();
                foreach (KeyValuePair<string, string> temp in dicArray)
                {
                    prestr.Append(temp.Key + "=" + HttpUtility.UrlEncode(temp.Value, code) + "&");
                }

                int nLen = prestr.Length;
                prestr.Remove(nLen - 1, 1);

                return prestr.ToString();
            }

            /// <summary>
            /// Only MD5 is handled; any other sign_type yields an empty string. The charset name
            /// picks the encoding of the input bytes. Each hash byte is written as two lower-case
            /// hex digits, so 0x0A gives "0a" and the 16-byte digest gives 32 characters.
            /// </summary>
            private String Alipay_Sign(String prestr, String sign_type, String _input_charset)
            {
                StringBuilder sb = new StringBuilder(32);
                if (sign_type.ToUpper() == "MD5")
                {
                    MD5 md5 = new MD5CryptoServiceProvider();

                    byte[] md5Data = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));

                    for (int i = 0; i < md5Data.Length; i++)
                    {
                        sb.Append(md5Data[i].ToString("x").PadLeft(2, '0'));
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Drops sign and sign_type, compared without regard to case, and any empty or null
            /// value. Kept keys are lower-cased and added in the SortedDictionary's key order. Two
            /// keys that differ only in case would map to one key, and Add would throw.
            /// </summary>
            private Dictionary<string, string> Alipay_FilterPara(SortedDictionary<string, string> dicArrayPre)
            {
                Dictionary<string, string> dicArray = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> temp in dicArrayPre)
                {
                    if (temp.Key.ToLower() != "sign" && temp.Key.ToLower() != "sign_type" && temp.Value != "" && temp.Value != null)
                    {
                        dicArray.Add(temp.Key.ToLower(), temp.Value);
                    }
                }
                return dicArray;
            }

            /// <summary>
            /// Reads the form for POST requests and the query string for every other method. Every
            /// key is copied into a SortedDictionary, so signing later sees the keys in sorted
            /// order.
            /// </summary>
            public SortedDictionary<String, String> Alipay_GetHttpString()
            {
                SortedDictionary<String, String> result = new SortedDictionary<string, string>();
                HttpRequest request = HttpContext.Current.Request;
                NameValueCollection collection = request.HttpMethod == "POST" ? request.Form : request.QueryString;
                foreach (String key in collection.AllKeys)
                {
                    result.Add(key, collection[key]);
                }
                return result;
            }
            #endregion
        }
    }
}
