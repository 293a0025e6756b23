/*
 * Handles Position records for both HTTP callers and code callers. ExecuteService reads the
 * Operation query value, builds a column dictionary from posted form fields or splits IDs from the
 * query, and hands the work to Add, Modify, Delete, Recycle, Recover, List or GetInnerIDFromGuid.
 * When CheckRight is set, most operations call ValidateRight before doing anything else. They then
 * convert GUID-typed values and pass the dictionary to the data-access object cast from DalBase.
 * Columns whose key gets Lang appended store one value per language. Recycle and Recover never
 * remove rows; they only set the boolean P1330_4_23 through Dal.Modify.
 */
using System.Collections.Generic;
using System.Web;
using System.Data;
using CalbeRio;
using CalbeRio.AdModule.Dal;

namespace CalbeRio.AdModule.Bll
{
    /// <summary>
    /// Position is Position.
    /// </summary>
    public class Position : DbObjectBase, IPosition
    {
        /// <summary>
        /// 初始化Position实例的新实例。
        /// </summary>
        /// <param name="instanceID">实例编号。</param>
        /// <param name="lang">语言代码。</param>
        /// <param name="checkRight">是否检查权限。</param>
        /// <param name="database">所使用的数据库。</param>
        public Position(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region Service
        /// <summary>
        /// 执行服务。
        /// </summary>
        /// <param name="context">HTTP 请求的上下文上下文。</param>
        /// <returns>请求结果。</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Stays null for Modify, Delete, Recycle and Recover, so those operations return null
            // to the caller.
            object result = null;
            // Read from the query string, not the form; a missing or unknown value falls through
            // to the final throw.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add" || operation == "Modify")
            {
                // Only fields present in the form go into the dictionary, so Modify updates just
                // the posted columns. Add still needs TypeID, because Add reads P1330_4_12 without
                // checking whether the key exists.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["TypeID"];
                if (value != null) changes["P1330_4_12"] = value;

                value = context.Request.Form["Name"];
                // Appending Lang makes this a per-language column: with Lang "en", Name is stored
                // under "P1330_4_13en".
                if (value != null) changes["P1330_4_13" + this.Lang] = value;

                value = context.Request.Form["Width"];
                if (value != null) changes["P1330_4_14"] = value;

                value = context.Request.Form["Height"];
                if (value != null) changes["P1330_4_15"] = value;

                value = context.Request.Form["SketchMap"];
                if (value != null) changes["P1330_4_16" + this.Lang] = value;

                value = context.Request.Form["Title"];
                if (value != null) changes["P1330_4_17" + this.Lang] = value;

                value = context.Request.Form["Image"];
                if (value != null) changes["P1330_4_18" + this.Lang] = value;

                value = context.Request.Form["URL"];
                if (value != null) changes["P1330_4_19" + this.Lang] = value;

                value = context.Request.Form["Code"];
                if (value != null) changes["P1330_4_20" + this.Lang] = value;

                value = context.Request.Form["Content"];
                if (value != null) changes["P1330_4_21" + this.Lang] = value;

                value = context.Request.Form["CptPrice"];
                if (value != null) changes["P1330_4_25" + this.Lang] = value;

                value = context.Request.Form["CptDays"];
                // CptDays is shared by all languages, while the two price fields that surround it
                // are stored per language.
                if (value != null) changes["P1330_4_26"] = value;

                value = context.Request.Form["CpcPrice"];
                if (value != null) changes["P1330_4_27" + this.Lang] = value;

                value = context.Request.Form["SubInstanceID"];
                // Passed on as a string. Add later turns it into a Guid or DBNull, or replaces it
                // for multi-user instances.
                if (value != null) changes["P1330_4_98"] = value;

                if (operation == "Add")
                {
                    // The new record's GUID becomes the service result.
                    result = this.Add(changes);
                }
                else
                {
                    // Convert.ToInt32 of a missing ID (null) yields 0, so the record id must
                    // always be supplied for Modify.
                    this.Modify(System.Convert.ToInt32(context.Request.QueryString["ID"]), changes);
                }
            }
            else if (operation == "Delete" || operation == "Recycle" || operation == "Recover")
            {
                // IDs are separated by '|'; for example "12|15|" splits into "12", "15" and "",
                // and the empty piece is skipped. A missing ID throws here, because Split is
                // called on null.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        int id = System.Convert.ToInt32(ids[i]);
                        // Each id is processed on its own, in order. If one call throws, the
                        // remaining ids are not processed, but the ids before it have already been
                        // changed.
                        if (operation == "Delete") this.Delete(id);
                        else if (operation == "Recycle") this.Recycle(id);
                        else this.Recover(id);
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 means no paging, so List returns every row when Page or PageSize is absent.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = System.Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = System.Convert.ToInt32(value);

                // Condition and Sort reach Dal.List as raw query text, or as null when absent.
                result = this.List(page, pageSize, context.Request.QueryString["Condition"], context.Request.QueryString["Sort"]);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws if ID is missing or is not GUID text.
                result = this.GetInnerIDFromGuid(new System.Guid(context.Request.QueryString["ID"]));
            }
            else
            {
                // Any other Operation value, including none, ends in this exception.
                throw new System.Exception("lang_header_param");
            }

            return result;
        }
        #endregion

        #region public int GetInnerIDFromGuid(System.Guid guid)
        /// <summary>
        /// 根据 GUID 获取 Position 的数字编号。
        /// </summary>
        /// <param name="guid">Position GUID。</param>
        /// <returns>Position 数字编号。</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            // Unlike Get, no right check is made here.
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        #endregion

        #region public System.Guid GetGuidFromInnerID(object id)
        /// <summary>
        /// 根据 Position 的数字编号获取 Position 的 GUID。
        /// </summary>
        /// <param name="id">Position 数字编号。</param>
        /// <returns>Position GUID。</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        #endregion

        #region public Dictionary<string, object> Get(object id)
        /// <summary>
        /// 获取 Position。
        /// </summary>
        /// <param name="id">Position 编号，可以是数字或 GUID。</param>
        /// <returns>Position。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Rights are checked per record by GUID, so a numeric id costs one extra lookup before
            // the read.
            if (this.CheckRight)
            {
                System.Guid guid = (id is System.Guid) ? (System.Guid)id : this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            // Dal.Get receives the original id, whether numeric or Guid, not the GUID resolved
            // above.
            return this.Dal.Get(id);
        }
        #endregion

        #region public System.Guid Add(Dictionary<string, object> item)
        /// <summary>
        /// 添加 Position。
        /// </summary>
        /// <param name="item">Position。</param>
        /// <returns>Position GUID。</returns>
        public System.Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // No record exists yet, so the check is made with Guid.Empty instead of a record
                // GUID.
                this.ValidateRight("Add", System.Guid.Empty);
            }

            // A missing or empty P1330_4_10 gets a new GUID, and any other non-Guid value is
            // parsed as GUID text. Either way the key holds a Guid for the return statement at the
            // end.
            if (!item.ContainsKey("P1330_4_10") || item["P1330_4_10"].ToString() == string.Empty)
            {
                item["P1330_4_10"] = System.Guid.NewGuid();
            }
            else if (!(item["P1330_4_10"] is System.Guid))
            {
                item["P1330_4_10"] = new System.Guid(item["P1330_4_10"].ToString());
            }

            // P1330_4_12 is required: a missing key throws KeyNotFoundException, and posted text
            // is parsed into a Guid.
            if (!(item["P1330_4_12"] is System.Guid)) item["P1330_4_12"] = new System.Guid(item["P1330_4_12"].ToString());

            // Null when there is no HTTP session, which skips the forced sub-instance branch
            // below.
            Dictionary<string, string> user = this.Manager.User;
            // The branch applies only to a logged-in user outside CalbeRio.SystemModule whose
            // instance row has P1810_3_452 true; Manager.Setup fills that flag from the
            // IsMultiUser attribute. Index [0] requires this instance's row to be present in
            // Manager.Instances.
            if (user != null && user["Namespace"] != "CalbeRio.SystemModule" && System.Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + this.InstanceID)[0]["P1810_3_452"]))
            {
                // The session profile must hold the instance-specific key; for instance 5 that is
                // "DefaultSubInstanceIDOf5".
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + this.InstanceID))
                {
                    System.Exception ex = new System.Exception("lang_no_default_sub_instance");

                    // The user name and the instance id travel with the exception in its Data
                    // collection.
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, this.InstanceID);

                    throw ex;
                }

                // Overrides any posted SubInstanceID, so these users always write into their
                // default sub-instance.
                item["P1330_4_98"] = new System.Guid(user["DefaultSubInstanceIDOf" + this.InstanceID]);
            }
            else if (item.ContainsKey("P1330_4_98"))
            {
                // Empty text or Guid.Empty's text is stored as DBNull; anything else must parse as
                // a GUID.
                string value = item["P1330_4_98"].ToString();
                if (value == string.Empty || value == System.Guid.Empty.ToString())
                {
                    item["P1330_4_98"] = System.DBNull.Value;
                }
                else
                {
                    item["P1330_4_98"] = new System.Guid(value);
                }
            }

            // The caller's dictionary is changed in place, so after Add it holds the converted
            // values and the generated GUID.
            this.Dal.Add(item);

            return (System.Guid)item["P1330_4_10"];
        }
        #endregion

        #region public void Modify(int id, Dictionary<string, object> changes)
        /// <summary>
        /// 修改 Position。
        /// </summary>
        /// <param name="changes">Position 的更改设置。当键为数据库的字段名，值为要更改的值。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The right is validated against the record's own GUID, fetched from its numeric
                // id.
                this.ValidateRight("Modify", guid);
            }

            // Only P1330_4_12 is converted here. Every other value reaches Dal.Modify exactly as
            // given.
            if (changes.ContainsKey("P1330_4_12") && !(changes["P1330_4_12"] is System.Guid)) changes["P1330_4_12"] = new System.Guid(changes["P1330_4_12"].ToString());

            this.Dal.Modify(id, changes);
        }
        #endregion

        #region public void Delete(int id)
        /// <summary>
        /// 删除 Position。
        /// </summary>
        /// <param name="id">编号。</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Uses the same per-record check as Modify before the row is removed.
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }
        #endregion

        #region public void Recycle(int id)
        /// <summary>
        /// 回收 Position。
        /// </summary>
        /// <param name="id">Position 编号。</param>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                // Recycle checks the right with Guid.Empty, not per record, unlike Delete.
                this.ValidateRight("Recycle", System.Guid.Empty);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Setting P1330_4_23 to true marks the row as recycled while leaving it in the table;
            // Recover sets it back to false.
            item["P1330_4_23"] = true;
            this.Dal.Modify(id, item);
        }
        #endregion

        #region public void Recover(int id)
        /// <summary>
        /// 还原 Position。
        /// </summary>
        /// <param name="id">Position 编号。</param>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Recover", System.Guid.Empty);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1330_4_23"] = false;
            this.Dal.Modify(id, item);
        }
        #endregion

        #region public DataTable List(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 Position。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 Position 的条件。</param>
        /// <param name="sort">Position 的排序表达式。</param>
        /// <returns>Position 的子集。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // The right is checked once for the whole listing, not per row.
                this.ValidateRight("List", System.Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetRecordCount(string condition)
        /// <summary>
        /// 获取 Position 的数量。
        /// </summary>
        /// <param name="condition">列出 Position 的条件。</param>
        /// <returns>符合条件的 Position 的数量。</returns>
        public int GetRecordCount(string condition)
        {
            // No right check is made, unlike List.
            return this.Dal.GetRecordCount(condition);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Casts on every access; throws InvalidCastException if DalBase holds a different
        /// data-access type.
        /// </summary>
        private CalbeRio.AdModule.Dal.IPosition Dal
        {
            get { return (CalbeRio.AdModule.Dal.IPosition)this.DalBase; }
        }
        #endregion

        #region Interface Implementation
        #region IObject Members
        /// <summary>
        /// Explicit implementation that forwards to the base Manager property, so the obj.Manager
        /// assignment in Manager.CreateObject lands on the base class.
        /// </summary>
        IManager IObject.Manager
        {
            get { return this.Manager; }
            set { this.Manager = value; }
        }
        #endregion
        #endregion
    }
}
