/*
 * Business-layer service objects for three record types: Combo and its nested classes AgentPrice
 * and Product. Each class works the same way: ExecuteService reads the Operation query value and
 * the posted form fields, builds a dictionary keyed by column-style names, and calls the matching
 * public method. That method optionally calls ValidateRight when CheckRight is set, turns id
 * strings into Guids and empty values into DBNull, and hands the dictionary to its Dal. Dal is the
 * inherited DalBase cast to the class's own data interface. CheckRight, Lang, DalBase and Manager
 * all come from DbObjectBase and are shared by every call on an instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.UserModule.Bll
{
    /// <summary>
    /// Maps request fields to P1580_15_* keys and passes them to Dal. Combo rows can be flagged
    /// through Recycle and Recover as well as removed through Delete.
    /// </summary>
    public class Combo : DbObjectBase, ICombo
    {
        public Combo(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region 外部调用
        /// <summary>
        /// Form fields that are absent (null) are left out of the dictionary, so Modify only
        /// touches keys that were posted. An empty string is still sent on. Any Operation value not
        /// listed, including none at all, ends in the exception at the bottom.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object outObj = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null)
                {
                    // Kept as a string here; Add either parses it into a Guid or replaces an empty
                    // value with a newly generated one.
                    item["P1580_15_162"] = val;
                }
                val = context.Request.Form["No"];
                if (val != null)
                {
                    item["P1580_15_164"] = val;
                }
                val = context.Request.Form["Name"];
                if (val != null)
                {
                    // The Name and Description keys carry this.Lang as a suffix, so the key that
                    // is written changes with the Lang of this instance.
                    item["P1580_15_166" + this.Lang] = val;
                }
                val = context.Request.Form["AppID"];
                if (val != null)
                {
                    item["P1580_15_222"] = val;
                }
                val = context.Request.Form["Price"];
                if (val != null)
                {
                    item["P1580_15_167"] = val;
                }
                val = context.Request.Form["TimeUnit"];
                if (val != null)
                {
                    item["P1580_15_168"] = val;
                }
                val = context.Request.Form["Description"];
                if (val != null)
                {
                    item["P1580_15_169" + this.Lang] = val;
                }
                val = context.Request.Form["IsDeleted"];
                if (val != null)
                {
                    item["P1580_15_170"] = val;
                }
                // Add returns the Guid stored under P1580_15_162, whether it was posted or
                // generated.
                outObj = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The row to change is chosen by the integer ID in the query string;
                // Convert.ToInt32 turns a missing value into 0. A form field also named ID, if
                // posted, becomes a change to P1580_15_162.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null)
                {
                    changes["P1580_15_162"] = val;
                }
                val = context.Request.Form["No"];
                if (val != null)
                {
                    changes["P1580_15_164"] = val;
                }
                val = context.Request.Form["Name"];
                if (val != null)
                {
                    changes["P1580_15_166" + this.Lang] = val;
                }
                val = context.Request.Form["AppID"];
                if (val != null)
                {
                    changes["P1580_15_222"] = val;
                }
                val = context.Request.Form["Price"];
                if (val != null)
                {
                    changes["P1580_15_167"] = val;
                }
                val = context.Request.Form["TimeUnit"];
                if (val != null)
                {
                    changes["P1580_15_168"] = val;
                }
                val = context.Request.Form["Description"];
                if (val != null)
                {
                    changes["P1580_15_169" + this.Lang] = val;
                }
                val = context.Request.Form["IsDeleted"];
                if (val != null)
                {
                    changes["P1580_15_170"] = val;
                }
                // Modify returns nothing, so outObj stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Recycle")
            {
                string strID = context.Request.QueryString["ID"];
                // ID holds integer ids joined by '|'. For "3|7|" the split gives "3", "7" and "",
                // so the empty piece is skipped and Recycle runs for 3, then 7. Each id is handled
                // on its own, so if one throws, the ids before it have already been processed. A
                // missing ID leaves strID null, and Split then throws.
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Recycle(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                string strID = context.Request.QueryString["ID"];
                // Same '|' splitting as Recycle; each non-empty id goes to Recover.
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Recover(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Delete")
            {
                string strID = context.Request.QueryString["ID"];
                // Same '|' splitting; each non-empty id goes to Delete, which removes the row
                // instead of flagging it.
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string val = null;
                // -1 is passed on for Page or PageSize when that query value is absent; a value
                // that is not a number makes Convert.ToInt32 throw.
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
                // Condition and Sort are handed to the data layer exactly as received.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                outObj = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws on a null or malformed ID, so a bad value ends the request with
                // an exception.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                outObj = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "IsNoExist")
            {
                string no = context.Request.QueryString["No"];
                // IsNoExist returns true when a row with this No value is found.
                outObj = this.IsNoExist(no);
            }
            else
            {
                // Reached for an unknown or missing Operation value.
                throw new Exception("lang_header_param");
            }

            return outObj;
        }
        #endregion

        #region IUserModule Members

        /// <summary>
        /// These two lookups convert between the Guid key and the integer id without any right
        /// check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight needs a Guid, so an integer id is first resolved through the data
            // layer, while a Guid id is used as it is. Dal.Get still receives the original id
            // either way.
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

                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // No row exists yet, so the right check is made against Guid.Empty.
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing key or an empty-string value gets a new Guid. A value that is not a Guid
            // is parsed, and new Guid throws on a malformed string. After this step the value is a
            // Guid, which the cast in the return statement relies on.
            if (!item.ContainsKey("P1580_15_162") || item["P1580_15_162"].ToString() == String.Empty)
            {
                item["P1580_15_162"] = Guid.NewGuid();
            }
            else if (!(item["P1580_15_162"] is Guid))
            {
                item["P1580_15_162"] = new Guid(item["P1580_15_162"].ToString());
            }

            if (item.ContainsKey("P1580_15_222"))
            {
                string val = item["P1580_15_222"].ToString();
                // An empty string, or the string form of Guid.Empty, becomes DBNull; any other
                // text is parsed into a Guid.
                if (val == String.Empty || val == Guid.Empty.ToString())
                {
                    item["P1580_15_222"] = System.DBNull.Value;
                }
                else
                {
                    item["P1580_15_222"] = new Guid(val);
                }
            }

            if (item.ContainsKey("P1580_15_169" + this.Lang))
            {
                // Convert.ToString returns an empty string for null, so both a null and an empty
                // description are stored as DBNull.
                string des = System.Convert.ToString(item["P1580_15_169" + this.Lang]);
                if (string.IsNullOrEmpty(des))
                {
                    item["P1580_15_169" + this.Lang] = System.DBNull.Value;
                }
            }

            // The caller's dictionary is changed in place, so the caller also sees the generated
            // Guid and the converted values.
            this.Dal.Add(item);

            return (Guid)(item["P1580_15_162"]);
        }

        /// <summary>
        /// Applies the same P1580_15_222 and description handling as Add. P1580_15_162 is not
        /// converted here and reaches Dal.Modify as given.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The record's Guid is looked up from the integer id so the right check runs
                // before any change is written.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1580_15_222"))
            {
                string val = changes["P1580_15_222"].ToString();
                if (val == String.Empty || val == Guid.Empty.ToString())
                {
                    changes["P1580_15_222"] = System.DBNull.Value;
                }
                else
                {
                    changes["P1580_15_222"] = new Guid(val);
                }
            }

            if (changes.ContainsKey("P1580_15_169" + this.Lang))
            {
                string des = System.Convert.ToString(changes["P1580_15_169" + this.Lang]);
                if (string.IsNullOrEmpty(des))
                {
                    changes["P1580_15_169" + this.Lang] = System.DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }

            // Recycle writes only P1580_15_170 = true through Dal.Modify, and Recover writes false
            // to the same key. The IsDeleted form field in Add and Modify sets that key too.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_15_170"] = true;
            this.Dal.Modify(id, changes);
        }

        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_15_170"] = false;
            this.Dal.Modify(id, changes);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Listing covers no single row, so the right check uses Guid.Empty.
                this.ValidateRight("List", System.Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Forwards to the data layer without a right check.
        /// </summary>
        public Int32 GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        public bool IsNoExist(string no)
        {
            // This method makes no ValidateRight call and sets the data layer's CheckRight to
            // false before the lookup.
            this.Dal.CheckRight = false;
            // Single quotes are doubled so the value stays inside a quoted literal: "A'1" gives
            // P1580_15_164='A''1'. Page 1 with size 1 is enough to tell whether any row matches. A
            // null no makes Replace throw.
            DataTable dt = this.Dal.List(1, 1, "P1580_15_164='" + no.Replace("'", "''") + "'", null);

            // Returns true when a matching row exists and false when none does.
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
        /// <summary>
        /// Casts the inherited DalBase to this class's data interface; the cast throws if DalBase
        /// holds another type.
        /// </summary>
        private CalbeRio.UserModule.Dal.ICombo Dal
        {
            get
            {
                return (CalbeRio.UserModule.Dal.ICombo)this.DalBase;
            }
        }

        /// <summary>
        /// The explicit IObject.Manager implementation forwards both get and set to the base
        /// Manager.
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

        #region IAgentPrice
        /// <summary>
        /// Rows have their own Guid under P1580_16_176 and also carry a ComboID and LevelID pair.
        /// Modify and one overload of Delete address a row through that pair instead of an id.
        /// </summary>
        public class AgentPrice : CalbeRio.DbObjectBase, CalbeRio.UserModule.Combo.IAgentPrice
        {
            #region Combo Constructors

            public AgentPrice(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            #endregion

            #region 外部调用

            public override object ExecuteService(System.Web.HttpContext context)
            {
                object outObj = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Values are stored without a null check, and Price is passed on as the posted
                    // string. Add then requires ComboID and LevelID to be present and valid Guid
                    // strings, or it throws.
                    item["P1580_16_178"] = context.Request.Form["ComboID"];
                    item["P1580_16_179"] = context.Request.Form["LevelID"];
                    item["P1580_16_180"] = context.Request.Form["Price"];

                    outObj = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    // The ComboID and LevelID from the query string select the row, and Price is
                    // the only field that can change.
                    Guid comboID = new Guid(context.Request.QueryString["ComboID"]);
                    Guid levelID = new Guid(context.Request.QueryString["LevelID"]);

                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string val = null;
                    val = context.Request.Form["Price"];
                    if (val != null)
                    {
                        changes["P1580_16_180"] = val;
                    }

                    this.Modify(comboID, levelID, changes);
                }
                else if (operation == "Delete")
                {
                    // With ID present, each non-empty '|'-separated integer id is deleted in turn.
                    // Without ID, the ComboID and LevelID query values select one row and must
                    // both be valid Guid strings.
                    string val = context.Request.QueryString["ID"];
                    if (val != null)
                    {
                        string[] ids = val.Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(ids[i]))
                            {
                                this.Delete(Convert.ToInt32(ids[i]));
                            }
                        }
                    }
                    else
                    {

                        Guid comboID = new Guid(context.Request.QueryString["ComboID"]);
                        Guid levelID = new Guid(context.Request.QueryString["LevelID"]);

                        this.Delete(comboID, levelID);
                    }

                }
                else if (operation == "List")
                {
                    string val = null;
                    // -1 is passed on when Page or PageSize is absent.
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
                    outObj = this.List(page, pageSize, condition, sort);
                }
                else
                {
                    // Reached for an unknown or missing Operation value, including Recycle and
                    // Recover, which this class does not offer.
                    throw new Exception("lang_header_param");
                }

                return outObj;
            }

            #endregion

            #region IUserModule Members

            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// An integer id is resolved to its Guid for the right check; Dal.Get receives the
            /// original id.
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

                    this.ValidateRight("Get", guid);
                }

                return this.Dal.Get(id);
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                // A missing or empty id gets a new Guid, and a string is parsed, so the cast in
                // the return statement always sees a Guid.
                if (!item.ContainsKey("P1580_16_176") || item["P1580_16_176"].ToString() == String.Empty)
                {
                    item["P1580_16_176"] = Guid.NewGuid();
                }
                else if (!(item["P1580_16_176"] is Guid))
                {
                    item["P1580_16_176"] = new Guid(item["P1580_16_176"].ToString());
                }

                // Both reference values are converted to Guid. A missing key, a null value or a
                // malformed string throws before Dal.Add runs.
                if (!(item["P1580_16_178"] is Guid))
                {
                    item["P1580_16_178"] = new Guid(item["P1580_16_178"].ToString());
                }

                if (!(item["P1580_16_179"] is Guid))
                {
                    item["P1580_16_179"] = new Guid(item["P1580_16_179"].ToString());
                }


                this.Dal.Add(item);

                return (Guid)(item["P1580_16_176"]);
            }

            public void Modify(Guid ComboID, Guid levelID, Dictionary<string, object> changes)
            {
                if (this.CheckRight)
                {
                    // No single row Guid is at hand for the pair, so the check uses Guid.Empty, as
                    // in Add and List.
                    this.ValidateRight("Modify", Guid.Empty);
                }

                this.Dal.Modify(ComboID, levelID, changes);
            }

            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    // Deleting by integer id checks the right against that row's Guid, found
                    // through the data layer.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                this.Dal.Delete(id);
            }

            public void Delete(Guid ComboID, Guid levelID)
            {
                if (this.CheckRight)
                {
                    // Deleting by the ComboID and LevelID pair checks the right against Guid.Empty
                    // only.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                this.Dal.Delete(ComboID, levelID);
            }
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("List", System.Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            public Int32 GetRecordCount(string condition)
            {
                // Forwards to the data layer without a right check.
                return this.Dal.GetRecordCount(condition);
            }

            #endregion

            /// <summary>
            /// Casts DalBase to the AgentPrice data interface; the cast throws if DalBase is
            /// another type.
            /// </summary>
            private CalbeRio.UserModule.Dal.Combo.IAgentPrice Dal
            {
                get
                {
                    return (CalbeRio.UserModule.Dal.Combo.IAgentPrice)this.DalBase;
                }
            }

            /// <summary>
            /// Forwards the explicit IObject.Manager to the base Manager.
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

        }
        #endregion

        #region IProduct
        /// <summary>
        /// Same pattern for P1580_17_* rows, with ComboID and ProductID as the pair. ExecuteService
        /// offers only Add, Delete and List.
        /// </summary>
        public class Product : CalbeRio.DbObjectBase, CalbeRio.UserModule.Combo.IProduct
        {
            #region Combo Constructors

            public Product(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            #endregion

            #region 外部调用

            public override object ExecuteService(System.Web.HttpContext context)
            {
                object outObj = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Price, Amount and IsRequired reach the data layer as the posted strings; Add
                    // converts only the id keys.
                    item["P1580_17_183"] = context.Request.Form["ComboID"];
                    item["P1580_17_184"] = context.Request.Form["ProductID"];
                    item["P1580_17_267"] = context.Request.Form["Price"];
                    item["P1580_17_196"] = context.Request.Form["Amount"];
                    item["P1580_17_268"] = context.Request.Form["IsRequired"];
                    

                    outObj = this.Add(item);
                }
                else if (operation == "Delete")
                {
                    // Each non-empty '|'-separated integer id is deleted in turn; "5||9" deletes
                    // 5, then 9.
                    string val = context.Request.QueryString["ID"];
                    if (val != null)
                    {
                        string[] ids = val.Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(ids[i]))
                            {
                                this.Delete(Convert.ToInt32(ids[i]));
                            }
                        }
                    }
                    else
                    {

                        // Used when no ID list is sent: the ComboID and ProductID pair selects the
                        // row, and both must be valid Guid strings.
                        Guid comboID = new Guid(context.Request.QueryString["ComboID"]);
                        Guid ProductID = new Guid(context.Request.QueryString["ProductID"]);

                        this.Delete(comboID, ProductID);
                    }

                }
                else if (operation == "List")
                {
                    string val = null;
                    // -1 is passed on when Page or PageSize is absent.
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
                    outObj = this.List(page, pageSize, condition, sort);
                }
                else
                {
                    // Reached for an unknown or missing Operation value, including Modify, which
                    // this class does not dispatch.
                    throw new Exception("lang_header_param");
                }

                return outObj;
            }

            #endregion

            #region IUserModule Members

            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            public Dictionary<string, object> Get(object id)
            {
                // An integer id is resolved to its Guid for the right check; Dal.Get receives the
                // original id.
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

                    this.ValidateRight("Get", guid);
                }

                return this.Dal.Get(id);
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                // A missing or empty id gets a new Guid, and a string is parsed, so the cast in
                // the return statement sees a Guid.
                if (!item.ContainsKey("P1580_17_181") || item["P1580_17_181"].ToString() == String.Empty)
                {
                    item["P1580_17_181"] = Guid.NewGuid();
                }
                else if (!(item["P1580_17_181"] is Guid))
                {
                    item["P1580_17_181"] = new Guid(item["P1580_17_181"].ToString());
                }

                // ComboID and ProductID must be present and valid Guid strings; otherwise this
                // step throws before Dal.Add runs.
                if (!(item["P1580_17_183"] is Guid))
                {
                    item["P1580_17_183"] = new Guid(item["P1580_17_183"].ToString());
                }

                if (!(item["P1580_17_184"] is Guid))
                {
                    item["P1580_17_184"] = new Guid(item["P1580_17_184"].ToString());
                }


                this.Dal.Add(item);

                return (Guid)(item["P1580_17_181"]);
            }
            #endregion

            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    // The right check runs on the row's Guid, looked up from the integer id.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                this.Dal.Delete(id);
            }

            public void Delete(Guid ComboID, Guid ProductID)
            {
                if (this.CheckRight)
                {
                    // Deleting by the ComboID and ProductID pair checks the right against
                    // Guid.Empty only.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                this.Dal.Delete(ComboID, ProductID);
            }
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    // Listing covers no single row, so the check uses Guid.Empty.
                    this.ValidateRight("List", System.Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            public Int32 GetRecordCount(string condition)
            {
                // Forwards to the data layer without a right check.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// Casts DalBase to the Product data interface; the cast throws if DalBase is another
            /// type.
            /// </summary>
            private CalbeRio.UserModule.Dal.Combo.IProduct Dal
            {
                get
                {
                    return (CalbeRio.UserModule.Dal.Combo.IProduct)this.DalBase;
                }
            }

            /// <summary>
            /// Forwards the explicit IObject.Manager to the base Manager.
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

        }
        #endregion
    }

}
