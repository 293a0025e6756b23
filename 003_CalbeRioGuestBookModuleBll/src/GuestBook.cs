/*
 * Business layer for guest book entries. ExecuteService reads the Operation query value and turns
 * request form and query values into a call on Add, Modify, Delete, Check, UnCheck, List or
 * HtmlEncode. Each of those methods runs ValidateRight when CheckRight is set, then normalizes its
 * dictionary of values and passes it to the Dal object, which is the inherited DalBase cast to the
 * module's data-access interface. Form fields travel under P2080_1_ keys. Add and Modify turn
 * empty optional strings into DBNull.Value, parse guid text, and stamp author or replier, time and
 * address values before the Dal call, and the Delete path ends and restarts the Dal's work between
 * IDs.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;

using CalbeRio.GuestBookModule.Dal;
namespace CalbeRio.GuestBookModule.Bll
{
    /// <summary>
    /// InstanceID, Lang, CheckRight, Manager, DalBase and ValidateRight are used through this but
    /// not declared here, so they come from DbObjectBase.
    /// </summary>
    public class GuestBook : CalbeRio.DbObjectBase, CalbeRio.GuestBookModule.Interface.IGuestBook
    {
        /// <summary>
        /// Passes all four arguments unchanged to DbObjectBase and sets no state of its own.
        /// </summary>
        public GuestBook(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive Operation query value. The result stays null
        /// except for Add, which yields the new entry's Guid, and List, which yields a DataTable.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            String Operation = context.Request.QueryString["Operation"];
            if (Operation == "Add")
            {
                // Only form fields that are present are copied, so an absent field leaves its key
                // out and Add's own defaults can apply. A present but empty field is copied as an
                // empty string.
                Dictionary<String, Object> item = new Dictionary<String, Object>();
                String value = null;
                value = context.Request.Form["TypeID"];
                if (value != null)
                {
                    // TypeID lands under P2080_1_15, which Add later treats as an optional Guid.
                    item["P2080_1_15"] = value;
                }
                value = context.Request.Form["TypeName"];
                if (value != null)
                {
                    // TypeName goes under P2080_1_32, one of the keys Add turns into DBNull.Value
                    // when empty.
                    item["P2080_1_32"] = value;
                }
                value = context.Request.Form["CategoryID"];
                if (value != null)
                {
                    item["P2080_1_33"] = value;
                }
                value = context.Request.Form["CategoryName"];
                if (value != null)
                {
                    item["P2080_1_34"] = value;
                }
                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    item["P2080_1_35"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // Name under P2080_1_3 gets no later conversion, so an empty Name reaches the
                    // Dal as an empty string.
                    item["P2080_1_3"] = value;
                }
                value = context.Request.Form["Head"];
                if (value != null)
                {
                    item["P2080_1_4"] = value;
                }
                value = context.Request.Form["Sex"];
                if (value != null)
                {
                    item["P2080_1_39"] = value;
                }
                value = context.Request.Form["QQ"];
                if (value != null)
                {
                    item["P2080_1_5"] = value;
                }
                value = context.Request.Form["Email"];
                if (value != null)
                {
                    item["P2080_1_6"] = value;
                }
                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    item["P2080_1_43"] = value;
                }
                value = context.Request.Form["Homepage"];
                if (value != null)
                {
                    item["P2080_1_36"] = value;
                }
                value = context.Request.Form["Subject"];
                if (value != null)
                {
                    item["P2080_1_7"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    item["P2080_1_9"] = value;
                }
                // An empty CreateTime is still copied, and Add's Convert.ToDateTime then throws
                // FormatException on it instead of using the current time.
                value = context.Request.Form["CreateTime"];
                if (value != null)
                {
                    item["P2080_1_8"] = value;
                }
                // Sending an IP field stops Add from filling in Request.UserHostAddress.
                value = context.Request.Form["IP"];
                if (value != null)
                {
                    item["P2080_1_13"] = value;
                }
                value = context.Request.Form["Private"];
                if (value != null)
                {
                    item["P2080_1_14"] = value;
                }
                value = context.Request.Form["Password"];
                if (value != null)
                {
                    item["P2080_1_37"] = value;
                }
                // IsChecked is stored as the raw form string, whereas Check and UnCheck write a
                // bool under the same key.
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    item["P2080_1_16"] = value;
                }
                // Form values never set P2080_1_1, so Add generates a fresh Guid on this path.
                result = Add(item);
            }
            else if (Operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
                // This uses the same field-to-key copying as Add plus ReplyTime and Reply. A key
                // left out means Dal.Modify gets no entry for that field.
                Dictionary<String, Object> changes = new Dictionary<String, Object>();
                String value = null;
                value = context.Request.Form["TypeID"];
                if (value != null)
                {
                    changes["P2080_1_15"] = value;
                }
                value = context.Request.Form["TypeName"];
                if (value != null)
                {
                    changes["P2080_1_32"] = value;
                }
                value = context.Request.Form["CategoryID"];
                if (value != null)
                {
                    changes["P2080_1_33"] = value;
                }
                value = context.Request.Form["CategoryName"];
                if (value != null)
                {
                    changes["P2080_1_34"] = value;
                }
                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    changes["P2080_1_35"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P2080_1_3"] = value;
                }
                value = context.Request.Form["Head"];
                if (value != null)
                {
                    changes["P2080_1_4"] = value;
                }
                value = context.Request.Form["Sex"];
                if (value != null)
                {
                    changes["P2080_1_39"] = value;
                }
                value = context.Request.Form["QQ"];
                if (value != null)
                {
                    changes["P2080_1_5"] = value;
                }
                value = context.Request.Form["Email"];
                if (value != null)
                {
                    changes["P2080_1_6"] = value;
                }
                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    changes["P2080_1_43"] = value;
                }
                value = context.Request.Form["Homepage"];
                if (value != null)
                {
                    changes["P2080_1_36"] = value;
                }
                value = context.Request.Form["Subject"];
                if (value != null)
                {
                    changes["P2080_1_7"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    changes["P2080_1_9"] = value;
                }
                value = context.Request.Form["CreateTime"];
                if (value != null)
                {
                    changes["P2080_1_8"] = value;
                }
                value = context.Request.Form["IP"];
                if (value != null)
                {
                    changes["P2080_1_13"] = value;
                }
                value = context.Request.Form["Private"];
                if (value != null)
                {
                    changes["P2080_1_14"] = value;
                }
                value = context.Request.Form["Password"];
                if (value != null)
                {
                    changes["P2080_1_37"] = value;
                }
                // ReplyTime is only converted to DateTime in Modify when Reply is non-empty.
                // Otherwise it reaches Dal.Modify as the raw form string.
                value = context.Request.Form["ReplyTime"];
                if (value != null)
                {
                    changes["P2080_1_11"] = value;
                }
                value = context.Request.Form["Reply"];
                if (value != null)
                {
                    changes["P2080_1_12"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    changes["P2080_1_16"] = value;
                }
                // Modify returns nothing, so result stays null for this operation.
                Modify(ID, changes);
            }
            else if (Operation == "Delete")
            {
                // ID holds inner IDs joined by '|'. For example "3|7|" splits into "3", "7" and
                // "", and empty pieces are skipped. A missing ID leaves value null, and Split then
                // throws.
                String value = context.Request.QueryString["ID"];
                string[] IDs = value.Split('|');
                for (int i = 0; i < IDs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(IDs[i]))
                    {
                        // Before each non-empty piece after position 0, the Dal's current work is
                        // ended and a new one is begun with this object's InstanceID, Lang and
                        // CheckRight and an empty last argument. So for "3|7", Delete(3) and
                        // Delete(7) run in separate work spans. The test is on position, so "|5"
                        // also restarts work before Delete(5).
                        if (i > 0)
                        {
                            this.Dal.EndWork();
                            this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, String.Empty);
                        }
                        Delete(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Check")
            {
                // Unlike Delete, Check runs every ID within the current Dal work, with no EndWork
                // or BeginWork between them.
                String value = context.Request.QueryString["ID"];
                string[] IDs = value.Split('|');
                for (int i = 0; i < IDs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(IDs[i]))
                    {
                        Check(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "UnCheck")
            {
                // The same ID splitting as Check, calling UnCheck for each non-empty piece.
                String value = context.Request.QueryString["ID"];
                string[] IDs = value.Split('|');
                for (int i = 0; i < IDs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(IDs[i]))
                    {
                        UnCheck(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "List")
            {
                String value = null;
                // When Page or PageSize is absent, -1 is passed; List forwards both values to
                // Dal.List unchanged.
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
                // Condition and Sort go to Dal.List as given, and are null when absent.
                String condition = context.Request.QueryString["Condition"];
                String sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (Operation == "HtmlEncode")
            {
                // Takes no request values, so result stays null.
                this.HtmlEncode();
            }
            else
            {
                // Also reached when Operation is missing, since null matches none of the names
                // above.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        #region GuestBook成员
        private void SmartUpdate(object id)
        {
        }

        /// <summary>
        /// Casts the inherited DalBase on every access; a DalBase of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        private GuestBookModule.Dal.IGuestBook Dal
        {
            get { return (GuestBookModule.Dal.IGuestBook)this.DalBase; }
        }

        #region IGuestBook 方法
        /// <summary>
        /// A plain pass-through to the Dal with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        /// <summary>
        /// A plain pass-through to the Dal with no rights check; id can be any object the Dal
        /// accepts.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Accepts either a Guid or an inner ID. For the rights check an inner ID is first resolved
        /// to its Guid, while Dal.Get receives id unchanged either way.
        /// </summary>
        public Dictionary<String, Object> Get(Object id)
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

        /// <summary>
        /// Checks the Add right against Guid.Empty, since no entry exists yet. It then normalizes
        /// item in place, so the caller's dictionary is changed, stores it through Dal.Add and
        /// returns the entry's Guid.
        /// </summary>
        public Guid Add(Dictionary<String, Object> item)
        {
            #region 标准权限检查代码
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            #endregion

            #region 补全参数代码
            // A missing or empty P2080_1_1 gets a new Guid. A non-Guid value is parsed from its
            // text, and malformed text throws FormatException.
            if (!item.ContainsKey("P2080_1_1") || item["P2080_1_1"].ToString() == String.Empty)
            {
                item["P2080_1_1"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P2080_1_1"] is Guid))
                {
                    item["P2080_1_1"] = new Guid(item["P2080_1_1"].ToString());
                }
            }
            #region 可选Guid类型转换代码
            // For optional guid keys, an empty string or Guid.Empty's text becomes DBNull.Value
            // and anything else must parse as a Guid. Calling ToString here means a null value in
            // the dictionary throws, unlike the Convert.ToString checks used for string keys.
            if (item.ContainsKey("P2080_1_15"))
            {
                String guidStr = item["P2080_1_15"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    item["P2080_1_15"] = DBNull.Value;
                }
                else
                {
                    item["P2080_1_15"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            // For optional string keys, Convert.ToString turns null into an empty string, so null
            // or empty both become DBNull.Value; other text passes as is.
            if (item.ContainsKey("P2080_1_32"))
            {
                String str = Convert.ToString(item["P2080_1_32"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_32"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选Guid类型转换代码
            // The same guid rule as P2080_1_15, applied to the key ExecuteService fills from
            // CategoryID.
            if (item.ContainsKey("P2080_1_33"))
            {
                String guidStr = item["P2080_1_33"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    item["P2080_1_33"] = DBNull.Value;
                }
                else
                {
                    item["P2080_1_33"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_34"))
            {
                String str = Convert.ToString(item["P2080_1_34"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_34"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选Guid类型转换代码
            // The same guid rule again, for the key ExecuteService fills from ParentID.
            if (item.ContainsKey("P2080_1_35"))
            {
                String guidStr = item["P2080_1_35"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    item["P2080_1_35"] = DBNull.Value;
                }
                else
                {
                    item["P2080_1_35"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            // Keys with no block here, such as P2080_1_3, P2080_1_7, P2080_1_9 and P2080_1_14, get
            // no conversion and reach the Dal as given.
            if (item.ContainsKey("P2080_1_4"))
            {
                String str = Convert.ToString(item["P2080_1_4"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_4"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_39"))
            {
                String str = Convert.ToString(item["P2080_1_39"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_39"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_5"))
            {
                String str = Convert.ToString(item["P2080_1_5"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_5"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_6"))
            {
                String str = Convert.ToString(item["P2080_1_6"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_6"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_43"))
            {
                String str = Convert.ToString(item["P2080_1_43"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_43"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_36"))
            {
                String str = Convert.ToString(item["P2080_1_36"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_36"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (item.ContainsKey("P2080_1_37"))
            {
                String str = Convert.ToString(item["P2080_1_37"]);
                if (String.IsNullOrEmpty(str))
                {
                    item["P2080_1_37"] = DBNull.Value;
                }
            }
            #endregion

            // When Manager.User is set, its Name and ID overwrite any P2080_1_41 and P2080_1_40
            // the caller supplied, and ID must be Guid text or the Guid constructor throws. With
            // no user, both keys are left as given.
            Dictionary<String, String> user = this.Manager.User;
            if (user != null)
            {
                item["P2080_1_41"] = user["Name"];
                item["P2080_1_40"] = new Guid(user["ID"]);
            }
            #region 可选的日期时间类型转换代码
            // A supplied P2080_1_8 is converted with Convert.ToDateTime, which throws
            // FormatException on an empty string. When the key is absent, the current local time
            // is used.
            if (item.ContainsKey("P2080_1_8"))
            {
                item["P2080_1_8"] = Convert.ToDateTime(item["P2080_1_8"]);
            }
            else
            {
                item["P2080_1_8"] = DateTime.Now;
            }
            #endregion

            #region 关联Add方法参数IP参数
            // The client address is only filled in when no P2080_1_13 was given. It is read from
            // HttpContext.Current, so this path needs a current HTTP request.
            if (!item.ContainsKey("P2080_1_13"))
            {
                item["P2080_1_13"] = HttpContext.Current.Request.UserHostAddress;
            }
            #endregion
            #endregion

            // The steps above leave a Guid in P2080_1_1, and the cast on return relies on that.
            this.Dal.Add(item);
            this.SmartUpdate(item["P2080_1_1"]);
            return (Guid)(item["P2080_1_1"]);
        }

        /// <summary>
        /// Resolves the inner id to its Guid for the rights check, applies the same optional guid
        /// and string conversions as Add, and sends the changed dictionary to Dal.Modify. Unlike
        /// Add it stamps no author, creation time or address, and P2080_1_8 and P2080_1_13 pass
        /// through unconverted.
        /// </summary>
        public void Modify(int id, Dictionary<String, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            #region 可选Guid类型转换代码
            // The same empty-or-Guid.Empty-to-DBNull rule as in Add, so sending an empty TypeID
            // clears the link rather than leaving it.
            if (changes.ContainsKey("P2080_1_15"))
            {
                String guidStr = changes["P2080_1_15"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    changes["P2080_1_15"] = DBNull.Value;
                }
                else
                {
                    changes["P2080_1_15"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_32"))
            {
                String str = Convert.ToString(changes["P2080_1_32"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_32"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选Guid类型转换代码
            if (changes.ContainsKey("P2080_1_33"))
            {
                String guidStr = changes["P2080_1_33"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    changes["P2080_1_33"] = DBNull.Value;
                }
                else
                {
                    changes["P2080_1_33"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_34"))
            {
                String str = Convert.ToString(changes["P2080_1_34"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_34"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选Guid类型转换代码
            if (changes.ContainsKey("P2080_1_35"))
            {
                String guidStr = changes["P2080_1_35"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                {
                    changes["P2080_1_35"] = DBNull.Value;
                }
                else
                {
                    changes["P2080_1_35"] = new Guid(guidStr);
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_4"))
            {
                String str = Convert.ToString(changes["P2080_1_4"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_4"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_39"))
            {
                String str = Convert.ToString(changes["P2080_1_39"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_39"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_5"))
            {
                String str = Convert.ToString(changes["P2080_1_5"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_5"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_6"))
            {
                String str = Convert.ToString(changes["P2080_1_6"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_6"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_43"))
            {
                String str = Convert.ToString(changes["P2080_1_43"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_43"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_36"))
            {
                String str = Convert.ToString(changes["P2080_1_36"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_36"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            if (changes.ContainsKey("P2080_1_37"))
            {
                String str = Convert.ToString(changes["P2080_1_37"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_37"] = DBNull.Value;
                }
            }
            #endregion

            #region 可选字符串转为DBNull代码
            // A non-empty P2080_1_12 counts as a reply: the current user, if any, is stamped into
            // P2080_1_42 and P2080_1_10, and P2080_1_11 is converted or set to the current time.
            // An empty one becomes DBNull.Value and the stamping is skipped.
            if (changes.ContainsKey("P2080_1_12"))
            {
                String str = Convert.ToString(changes["P2080_1_12"]);
                if (String.IsNullOrEmpty(str))
                {
                    changes["P2080_1_12"] = DBNull.Value;
                }
                else
                {
                    Dictionary<String, String> user = this.Manager.User;
                    if (user != null)
                    {
                        changes["P2080_1_42"] = user["Name"];
                        changes["P2080_1_10"] = new Guid(user["ID"]);
                    }
                    #region 可选的日期时间类型转换代码
                    if (changes.ContainsKey("P2080_1_11"))
                    {
                        changes["P2080_1_11"] = Convert.ToDateTime(changes["P2080_1_11"]);
                    }
                    else
                    {
                        changes["P2080_1_11"] = DateTime.Now;
                    }
                    #endregion

                }
            }
            #endregion

            // Dal.Modify receives only the keys present in changes, after the conversions above.
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }

        /// <summary>
        /// The rights check resolves the Guid from the inner id before Dal.Delete runs.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Writes only P2080_1_16 straight to Dal.Modify, bypassing Modify's conversions, and
        /// checks the right named Check rather than Modify.
        /// </summary>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<String, Object>();
            // A bool here, whereas the form's IsChecked field reaches the Dal as a string through
            // Add or Modify.
            changes["P2080_1_16"] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }

        /// <summary>
        /// Mirrors Check, storing false under the UnCheck right.
        /// </summary>
        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<String, Object>();
            changes["P2080_1_16"] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }

        /// <summary>
        /// Checks the List right against Guid.Empty and returns Dal.List's table, with page,
        /// pageSize, condition and sort passed on untouched.
        /// </summary>
        public DataTable List(int page, int pageSize, String condition, String sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// No rights check here, unlike List, and no ExecuteService operation calls it.
        /// </summary>
        public int GetRecordCount(String condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Runs Dal.HtmlEncode with no arguments after checking the HtmlEncode right against
        /// Guid.Empty.
        /// </summary>
        public void HtmlEncode()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("HtmlEncode", Guid.Empty);
            }

            this.Dal.HtmlEncode();
        }
        #endregion
        #endregion
    }
}
