/*
 * Handles stock-in records, and through the nested Detail class their item rows, using the same
 * scheme for both. ExecuteService maps the Operation query parameter and the posted form fields
 * onto dictionaries keyed P1758_2_… or P1758_3_… and calls the matching public method. Those
 * methods call ValidateRight when CheckRight is set, parse Guid strings, and pass the dictionary
 * to a data-layer object cast from the inherited DalBase. StockIn.Add also fills the creator
 * fields from the Manager's current user and sets a creation time. A Detail row points to its
 * stock-in record through P1758_3_36, which is filled from the StockInID form field and is
 * required by Detail.Add.
 */
using System;
using System.Collections.Generic;
using CalbeRio;
using System.Data;
using System.Web;
using ElleRex.ShopModule.Dal;
using ElleRex.ShopModule;

namespace ElleRex.ShopModule.Bll
{
    /// <summary>
    /// Stock-in business object. Detail is nested here but derives from DbObjectBase on its own, so
    /// each Detail instance has its own data layer, Manager and CheckRight rather than sharing
    /// those of a StockIn instance.
    /// </summary>
    public class StockIn : DbObjectBase, IStockIn
    {
        public StockIn(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region Services

        /// <summary>
        /// Dispatches on an exact, case-sensitive match of Operation. Only Add, List and the two ID
        /// lookups assign result, so Modify and Delete return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // A key is added only for a form field that was posted, and every value is still a
                // string. Creator and CreatorID are copied too, but Add replaces them whenever the
                // Manager has a current user.
                Dictionary<string, object> item;
                item = new Dictionary<string, object>();
                String P1758_2_21;
                P1758_2_21 = null;
                P1758_2_21 = context.Request.Form["ID"];
                if (P1758_2_21 != null) item["P1758_2_21"] = P1758_2_21;
                String P1758_2_48;
                P1758_2_48 = null;
                P1758_2_48 = context.Request.Form["No"];
                if (P1758_2_48 != null) item["P1758_2_48"] = P1758_2_48;
                String P1758_2_23;
                P1758_2_23 = null;
                P1758_2_23 = context.Request.Form["ShopID"];
                if (P1758_2_23 != null) item["P1758_2_23"] = P1758_2_23;
                String P1758_2_24;
                P1758_2_24 = null;
                P1758_2_24 = context.Request.Form["StockOutID"];
                if (P1758_2_24 != null) item["P1758_2_24"] = P1758_2_24;
                String P1758_2_79;
                P1758_2_79 = null;
                P1758_2_79 = context.Request.Form["StockOutNo"];
                if (P1758_2_79 != null) item["P1758_2_79"] = P1758_2_79;
                String P1758_2_26;
                P1758_2_26 = null;
                P1758_2_26 = context.Request.Form["Creator"];
                if (P1758_2_26 != null) item["P1758_2_26"] = P1758_2_26;
                String P1758_2_27;
                P1758_2_27 = null;
                P1758_2_27 = context.Request.Form["CreatorID"];
                if (P1758_2_27 != null) item["P1758_2_27"] = P1758_2_27;
                String P1758_2_28;
                P1758_2_28 = null;
                P1758_2_28 = context.Request.Form["CreateTime"];
                if (P1758_2_28 != null) item["P1758_2_28"] = P1758_2_28;
                String P1758_2_29;
                P1758_2_29 = null;
                P1758_2_29 = context.Request.Form["Auditor"];
                if (P1758_2_29 != null) item["P1758_2_29"] = P1758_2_29;
                String P1758_2_30;
                P1758_2_30 = null;
                P1758_2_30 = context.Request.Form["AuditorID"];
                if (P1758_2_30 != null) item["P1758_2_30"] = P1758_2_30;
                String P1758_2_31;
                P1758_2_31 = null;
                P1758_2_31 = context.Request.Form["AuditTime"];
                if (P1758_2_31 != null) item["P1758_2_31"] = P1758_2_31;
                String P1758_2_32;
                P1758_2_32 = null;
                P1758_2_32 = context.Request.Form["Memo"];
                if (P1758_2_32 != null) item["P1758_2_32"] = P1758_2_32;
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The target record comes from the query string. A missing ID converts to 0, and a
                // non-numeric one throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only posted fields go into changes. Creator, CreatorID and CreateTime are taken
                // exactly as posted, because Modify neither reads the current user nor converts
                // the time.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                String P1758_2_21;
                P1758_2_21 = null;
                P1758_2_21 = context.Request.Form["ID"];
                if (P1758_2_21 != null) changes["P1758_2_21"] = P1758_2_21;
                String P1758_2_48;
                P1758_2_48 = null;
                P1758_2_48 = context.Request.Form["No"];
                if (P1758_2_48 != null) changes["P1758_2_48"] = P1758_2_48;
                String P1758_2_23;
                P1758_2_23 = null;
                P1758_2_23 = context.Request.Form["ShopID"];
                if (P1758_2_23 != null) changes["P1758_2_23"] = P1758_2_23;
                String P1758_2_24;
                P1758_2_24 = null;
                P1758_2_24 = context.Request.Form["StockOutID"];
                if (P1758_2_24 != null) changes["P1758_2_24"] = P1758_2_24;
                String P1758_2_79;
                P1758_2_79 = null;
                P1758_2_79 = context.Request.Form["StockOutNo"];
                if (P1758_2_79 != null) changes["P1758_2_79"] = P1758_2_79;
                String P1758_2_26;
                P1758_2_26 = null;
                P1758_2_26 = context.Request.Form["Creator"];
                if (P1758_2_26 != null) changes["P1758_2_26"] = P1758_2_26;
                String P1758_2_27;
                P1758_2_27 = null;
                P1758_2_27 = context.Request.Form["CreatorID"];
                if (P1758_2_27 != null) changes["P1758_2_27"] = P1758_2_27;
                String P1758_2_28;
                P1758_2_28 = null;
                P1758_2_28 = context.Request.Form["CreateTime"];
                if (P1758_2_28 != null) changes["P1758_2_28"] = P1758_2_28;
                String P1758_2_29;
                P1758_2_29 = null;
                P1758_2_29 = context.Request.Form["Auditor"];
                if (P1758_2_29 != null) changes["P1758_2_29"] = P1758_2_29;
                String P1758_2_30;
                P1758_2_30 = null;
                P1758_2_30 = context.Request.Form["AuditorID"];
                if (P1758_2_30 != null) changes["P1758_2_30"] = P1758_2_30;
                String P1758_2_31;
                P1758_2_31 = null;
                P1758_2_31 = context.Request.Form["AuditTime"];
                if (P1758_2_31 != null) changes["P1758_2_31"] = P1758_2_31;
                String P1758_2_32;
                P1758_2_32 = null;
                P1758_2_32 = context.Request.Form["Memo"];
                if (P1758_2_32 != null) changes["P1758_2_32"] = P1758_2_32;
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID carries integer IDs separated by '|'. It must be present, since Split is
                // called on it directly.
                string ids = context.Request.QueryString["ID"];
                string[] IDs = ids.Split('|');

                for (int I = 0; I < IDs.Length; I++)
                {
                    // Empty pieces from a leading, trailing or doubled '|' are skipped.
                    if (string.IsNullOrEmpty(IDs[I]))
                    {
                        continue;
                    }

                    // Before each deletion whose index is above 0, the data layer's work is ended
                    // and begun again. Because the index is tested, "|8|9" restarts before both 8
                    // and 9, even though 8 is the first ID actually deleted.
                    if (I > 0)
                    {
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }

                    // Delete checks rights per ID. A non-numeric piece throws FormatException
                    // after the earlier IDs were already passed to Delete.
                    Delete(Convert.ToInt32(IDs[I]));
                }                
            }
            else if (operation == "List")
            {
                String pageString;
                pageString = null;
                // page and pageSize stay -1 when their parameters are absent. Condition and Sort
                // may be null, and all four pass to List unchanged.
                int page = -1;
                pageString = context.Request.QueryString["Page"];
                if (pageString != null) page = Convert.ToInt32(pageString);
                int pageSize = -1;
                pageString = context.Request.QueryString["PageSize"];
                if (pageString != null) pageSize = Convert.ToInt32(pageString);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be a Guid string, or the Guid constructor throws.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                // A missing ID becomes 0 through Convert.ToInt32.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetGuidFromInnerID(id);
            }
            else
            {
                // Any other or missing Operation throws, and the exception carries the text
                // lang_header_param.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #endregion

        #region Base functions

        /// <summary>
        /// Translates a Guid to the integer ID without calling ValidateRight.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Translates an integer ID to its Guid without calling ValidateRight.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Accepts a Guid or an inner ID. An inner ID is looked up only to obtain the Guid that
        /// ValidateRight needs, and the data layer still receives the original id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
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

        /// <summary>
        /// Normalises the caller's dictionary in place, so after the call it holds Guid and
        /// DateTime values instead of strings. Returns the record's Guid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Guid.Empty is passed because the new record has no Guid yet.
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1758_2_21 gets a fresh Guid, and any other value is parsed, so a
            // malformed string throws FormatException. After this step the key always holds a
            // Guid, which the final cast relies on.
            if (!(item.ContainsKey("P1758_2_21") && item["P1758_2_21"].ToString() != string.Empty))
            {
                item["P1758_2_21"] = Guid.NewGuid();
            }
            else if (!(item["P1758_2_21"] is Guid))
            {
                item["P1758_2_21"] = new Guid(item["P1758_2_21"].ToString());
            }

            // P1758_2_23 is required. It is read without ContainsKey, so a request without ShopID
            // throws KeyNotFoundException.
            if (!(item["P1758_2_23"] is Guid))
            {
                item["P1758_2_23"] = new Guid(item["P1758_2_23"].ToString());
            }


            // The optional Guid keys are converted only when present.
            if (item.ContainsKey("P1758_2_24") && !(item["P1758_2_24"] is Guid))
            {
                item["P1758_2_24"] = new Guid(item["P1758_2_24"].ToString());
            }

            if (item.ContainsKey("P1758_2_30") && !(item["P1758_2_30"] is Guid))
            {
                item["P1758_2_30"] = new Guid(item["P1758_2_30"].ToString());
            }

            // When Manager has a current user, its Name and ID overwrite any posted Creator and
            // CreatorID. The user dictionary must contain both keys, and ID must be a Guid string.
            // With no user, the posted values stay as strings.
            Dictionary<string, string> user = this.Manager.User;

            if (user != null)
            {
                item["P1758_2_26"] = user["Name"];
                item["P1758_2_27"] = new Guid(user["ID"]);
            }

            // A posted CreateTime is parsed by Convert.ToDateTime under the current culture, so an
            // empty string throws FormatException. Without the key, the server's local current
            // time is used.
            if (item.ContainsKey("P1758_2_28"))
            {
                item["P1758_2_28"] = Convert.ToDateTime(item["P1758_2_28"]);
            }
            else
            {
                item["P1758_2_28"] = DateTime.Now;
            }

            // By this point P1758_2_21 and P1758_2_23 are Guid values, P1758_2_28 is a DateTime,
            // and AuditTime and Memo are still the posted strings.
            this.Dal.Add(item);

            return (Guid)item["P1758_2_21"];
        }

        /// <summary>
        /// Converts only the Guid keys present in changes and passes everything else through. An
        /// empty string in any of those keys throws FormatException, unlike in Add, where an empty
        /// ID yields a new Guid.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The rights check needs the record's Guid, so the integer id is translated first.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1758_2_21") && !(changes["P1758_2_21"] is Guid))
            {
                changes["P1758_2_21"] = new Guid(changes["P1758_2_21"].ToString());
            }


            if (changes.ContainsKey("P1758_2_23") && !(changes["P1758_2_23"] is Guid))
            {
                changes["P1758_2_23"] = new Guid(changes["P1758_2_23"].ToString());
            }


            if (changes.ContainsKey("P1758_2_24") && !(changes["P1758_2_24"] is Guid))
            {
                changes["P1758_2_24"] = new Guid(changes["P1758_2_24"].ToString());
            }

            if (changes.ContainsKey("P1758_2_30") && !(changes["P1758_2_30"] is Guid))
            {
                changes["P1758_2_30"] = new Guid(changes["P1758_2_30"].ToString());
            }


            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// The Guid lookup exists only for the rights check; the data layer deletes by integer id.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked for listing as a whole with Guid.Empty, and paging and filtering are
        /// left to the data layer.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching records without calling ValidateRight, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the inherited DalBase to the stock-in data-layer interface. The cast throws
        /// InvalidCastException if DalBase holds another type.
        /// </summary>
        private ElleRex.ShopModule.Dal.IStockIn Dal
        {
            get
            {
                return (ElleRex.ShopModule.Dal.IStockIn)this.DalBase;
            }
        }

        /// <summary>
        /// Explicit IObject.Manager implementation that reads and writes the inherited Manager.
        /// </summary>
        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        #endregion

        #region Sub Object Types

        #region ElleRex.ShopModule.StockIn.Detail

        /// <summary>
        /// Business object for stock-in item rows. It follows the same pattern as StockIn, but
        /// without user or time handling.
        /// </summary>
        public class Detail : DbObjectBase, ElleRex.ShopModule.StockIn.IDetail
        {
            /// <summary>
            /// Only forwards its arguments to DbObjectBase.
            /// </summary>
            public Detail(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            #region Services

            /// <summary>
            /// Handles the same operations as the outer class except GetGuidFromInnerID, which
            /// falls through to the exception here. Modify and Delete return null.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    // No form field is mapped to P1758_3_34, so a row added through this handler
                    // always gets a new Guid in Add. Only direct callers of Add can supply one.
                    Dictionary<string, object> item;
                    item = new Dictionary<string, object>();
                    String P1758_3_36;
                    P1758_3_36 = null;
                    P1758_3_36 = context.Request.Form["StockInID"];
                    if (P1758_3_36 != null) item["P1758_3_36"] = P1758_3_36;
                    String P1758_3_37;
                    P1758_3_37 = null;
                    P1758_3_37 = context.Request.Form["GoodsName"];
                    if (P1758_3_37 != null) item["P1758_3_37"] = P1758_3_37;
                    String P1758_3_38;
                    P1758_3_38 = null;
                    P1758_3_38 = context.Request.Form["GoodsNo"];
                    if (P1758_3_38 != null) item["P1758_3_38"] = P1758_3_38;
                    String P1758_3_39;
                    P1758_3_39 = null;
                    P1758_3_39 = context.Request.Form["GoodsBarCode"];
                    if (P1758_3_39 != null) item["P1758_3_39"] = P1758_3_39;
                    String P1758_3_40;
                    P1758_3_40 = null;
                    P1758_3_40 = context.Request.Form["GoodsSpec"];
                    if (P1758_3_40 != null) item["P1758_3_40"] = P1758_3_40;
                    String P1758_3_41;
                    P1758_3_41 = null;
                    P1758_3_41 = context.Request.Form["Price"];
                    if (P1758_3_41 != null) item["P1758_3_41"] = P1758_3_41;
                    String P1758_3_42;
                    P1758_3_42 = null;
                    P1758_3_42 = context.Request.Form["Amount"];
                    if (P1758_3_42 != null) item["P1758_3_42"] = P1758_3_42;
                    String P1758_3_43;
                    P1758_3_43 = null;
                    P1758_3_43 = context.Request.Form["Memo"];
                    if (P1758_3_43 != null) item["P1758_3_43"] = P1758_3_43;
                    result = Add(item);
                }
                else if (operation == "Modify")
                {
                    // A missing ID converts to 0, and a non-numeric one throws FormatException.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // Only posted fields go into changes, and they reach the data layer as
                    // strings, because Detail.Modify does no conversion.
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    String P1758_3_36;
                    P1758_3_36 = null;
                    P1758_3_36 = context.Request.Form["StockInID"];
                    if (P1758_3_36 != null) changes["P1758_3_36"] = P1758_3_36;
                    String P1758_3_37;
                    P1758_3_37 = null;
                    P1758_3_37 = context.Request.Form["GoodsName"];
                    if (P1758_3_37 != null) changes["P1758_3_37"] = P1758_3_37;
                    String P1758_3_38;
                    P1758_3_38 = null;
                    P1758_3_38 = context.Request.Form["GoodsNo"];
                    if (P1758_3_38 != null) changes["P1758_3_38"] = P1758_3_38;
                    String P1758_3_39;
                    P1758_3_39 = null;
                    P1758_3_39 = context.Request.Form["GoodsBarCode"];
                    if (P1758_3_39 != null) changes["P1758_3_39"] = P1758_3_39;
                    String P1758_3_40;
                    P1758_3_40 = null;
                    P1758_3_40 = context.Request.Form["GoodsSpec"];
                    if (P1758_3_40 != null) changes["P1758_3_40"] = P1758_3_40;
                    String P1758_3_41;
                    P1758_3_41 = null;
                    P1758_3_41 = context.Request.Form["Price"];
                    if (P1758_3_41 != null) changes["P1758_3_41"] = P1758_3_41;
                    String P1758_3_42;
                    P1758_3_42 = null;
                    P1758_3_42 = context.Request.Form["Amount"];
                    if (P1758_3_42 != null) changes["P1758_3_42"] = P1758_3_42;
                    String P1758_3_43;
                    P1758_3_43 = null;
                    P1758_3_43 = context.Request.Form["Memo"];
                    if (P1758_3_43 != null) changes["P1758_3_43"] = P1758_3_43;
                    Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    // ID carries integer IDs separated by '|' and must be present.
                    string ids = context.Request.QueryString["ID"];
                    string[] IDs = ids.Split('|');

                    for (int I = 0; I < IDs.Length; I++)
                    {
                        // Empty pieces are skipped. Unlike the outer Delete handler, this loop
                        // never ends and restarts the data layer's work between IDs.
                        if (string.IsNullOrEmpty(IDs[I]))
                        {
                            continue;
                        }


                        // A non-numeric piece throws FormatException after the earlier IDs were
                        // already passed to Delete.
                        Delete(Convert.ToInt32(IDs[I]));
                    }                
                }
                else if (operation == "List")
                {
                    String pageString;
                    pageString = null;
                    // page and pageSize stay -1 when absent. Condition and Sort may be null.
                    int page = -1;
                    pageString = context.Request.QueryString["Page"];
                    if (pageString != null) page = Convert.ToInt32(pageString);
                    int pageSize = -1;
                    pageString = context.Request.QueryString["PageSize"];
                    if (pageString != null) pageSize = Convert.ToInt32(pageString);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                }
                else if (operation == "GetInnerIDFromGuid")
                {
                    // ID must be a Guid string, or the Guid constructor throws.
                    Guid guid = new Guid(context.Request.QueryString["ID"]);
                    result = GetInnerIDFromGuid(guid);
                }
                else
                {
                    // Any other or missing Operation, including GetGuidFromInnerID, throws with
                    // the text lang_header_param.
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            #endregion

            #region Base functions

            /// <summary>
            /// Translates a Guid to the integer ID without calling ValidateRight.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// Translates an integer ID to its Guid. No request operation reaches this method.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// Accepts a Guid or an inner ID. An inner ID is looked up only to get the Guid that
            /// ValidateRight needs, and the data layer receives the original id.
            /// </summary>
            public Dictionary<string, object> Get(object id)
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

            /// <summary>
            /// Normalises the caller's dictionary in place and returns the row's Guid.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                // A missing or empty P1758_3_34 gets a fresh Guid, and any other value is parsed.
                // The key therefore holds a Guid for the final cast.
                if (!(item.ContainsKey("P1758_3_34") && item["P1758_3_34"].ToString() != string.Empty))
                {
                    item["P1758_3_34"] = Guid.NewGuid();
                }
                else if (!(item["P1758_3_34"] is Guid))
                {
                    item["P1758_3_34"] = new Guid(item["P1758_3_34"].ToString());
                }

                // P1758_3_36 is required. It is read without ContainsKey, so a request without
                // StockInID throws KeyNotFoundException, and a malformed value throws
                // FormatException.
                if (!(item["P1758_3_36"] is Guid))
                {
                    item["P1758_3_36"] = new Guid(item["P1758_3_36"].ToString());
                }

                // Price, Amount and the other item values reach the data layer as the posted
                // strings.
                this.Dal.Add(item);

                return (Guid)item["P1758_3_34"];
            }

            /// <summary>
            /// Passes changes to the data layer as given, so a posted StockInID stays a string
            /// here, although Add turns it into a Guid.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight)
                {
                    // The rights check needs the row's Guid, so the integer id is translated
                    // first.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", guid);
                }

                this.Dal.Modify(id, changes);
            }

            /// <summary>
            /// The Guid lookup is only for the rights check; deletion is by integer id.
            /// </summary>
            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                this.Dal.Delete(id);
            }

            /// <summary>
            /// Rights are checked for listing as a whole with Guid.Empty.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Counts matching rows without calling ValidateRight, unlike List.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// Casts the inherited DalBase to the item-row data-layer interface. The cast throws
            /// InvalidCastException on another type.
            /// </summary>
            private ElleRex.ShopModule.Dal.StockIn.IDetail Dal
            {
                get
                {
                    return (ElleRex.ShopModule.Dal.StockIn.IDetail)this.DalBase;
                }
            }

            /// <summary>
            /// Explicit IObject.Manager implementation that reads and writes the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return base.Manager; }
                set { base.Manager = value; }
            }

            #endregion

        }

        #endregion

        #endregion

    }
}
