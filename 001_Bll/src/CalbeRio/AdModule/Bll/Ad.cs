/*
 * Business-layer object for ad records. ExecuteService reads the Operation query value and calls
 * the matching typed method. Those methods run ValidateRight when CheckRight is set, convert
 * incoming strings into GUIDs, dates and DBNull, and then call the data-layer object cast from
 * DalBase. Add and Modify also take creator or updater details from Manager.User. Image upload
 * goes through AliUpload into UploadImage twice: a call with isLast false builds the target path,
 * and a call with isLast true records that path on the ad.
 */
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using CalbeRio;
using CalbeRio.AdModule.Dal;

namespace CalbeRio.AdModule.Bll
{
    /// <summary>
    /// AD is AD.
    /// </summary>
    public class Ad : DbObjectBase, IAd
    {
        /// <summary>
        /// 初始化AD实例的新实例。
        /// </summary>
        /// <param name="instanceID">实例编号。</param>
        /// <param name="lang">语言代码。</param>
        /// <param name="checkRight">是否检查权限。</param>
        /// <param name="database">所使用的数据库。</param>
        public Ad(int instanceID, string lang, bool checkRight, string database)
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
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                // PositionID is stored even when the form lacks it, because Add reads P1330_5_30
                // without a ContainsKey check. A missing value reaches Add as null and fails
                // there.
                changes["P1330_5_30"] = context.Request.Form["PositionID"];

                value = context.Request.Form["Title"];
                // A field the form did not post is left out of the dictionary rather than stored
                // as null. This lets Add fill its own defaults for StartTime, CreateTime and
                // UpdateTime.
                if (value != null) changes["P1330_5_31"] = value;

                value = context.Request.Form["Image"];
                if (value != null) changes["P1330_5_32"] = value;

                value = context.Request.Form["Width"];
                if (value != null) changes["P1330_5_33"] = value;

                value = context.Request.Form["Height"];
                if (value != null) changes["P1330_5_34"] = value;

                value = context.Request.Form["URL"];
                if (value != null) changes["P1330_5_35"] = value;

                value = context.Request.Form["Code"];
                if (value != null) changes["P1330_5_36"] = value;

                value = context.Request.Form["StartTime"];
                if (value != null) changes["P1330_5_37"] = value;

                value = context.Request.Form["EndTime"];
                if (value != null) changes["P1330_5_38"] = value;

                value = context.Request.Form["Charge"];
                if (value != null) changes["P1330_5_43"] = value;

                value = context.Request.Form["Creator"];
                if (value != null) changes["P1330_5_44"] = value;

                value = context.Request.Form["CreatorID"];
                if (value != null) changes["P1330_5_45"] = value;

                value = context.Request.Form["CreateTime"];
                if (value != null) changes["P1330_5_46"] = value;

                value = context.Request.Form["Updator"];
                if (value != null) changes["P1330_5_47"] = value;

                value = context.Request.Form["UpdatorID"];
                if (value != null) changes["P1330_5_48"] = value;

                value = context.Request.Form["UpdateTime"];
                if (value != null) changes["P1330_5_49"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null) changes["P1330_5_39"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null) changes["P1330_5_40"] = value;

                value = context.Request.Form["SubInstanceID"];
                if (value != null) changes["P1330_5_99"] = value;

                // result holds the GUID that Add assigned or parsed for the new record.
                result = this.Add(changes);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                // Only the fields that were posted go into changes, so unposted fields keep their
                // stored values. Unlike the Add branch, PositionID is optional here.
                value = context.Request.Form["Title"];
                if (value != null) changes["P1330_5_31"] = value;

                value = context.Request.Form["Image"];
                if (value != null) changes["P1330_5_32"] = value;

                value = context.Request.Form["Width"];
                if (value != null) changes["P1330_5_33"] = value;

                value = context.Request.Form["Height"];
                if (value != null) changes["P1330_5_34"] = value;

                value = context.Request.Form["URL"];
                if (value != null) changes["P1330_5_35"] = value;

                value = context.Request.Form["Code"];
                if (value != null) changes["P1330_5_36"] = value;

                value = context.Request.Form["StartTime"];
                if (value != null) changes["P1330_5_37"] = value;

                value = context.Request.Form["EndTime"];
                if (value != null) changes["P1330_5_38"] = value;

                value = context.Request.Form["Charge"];
                if (value != null) changes["P1330_5_43"] = value;

                value = context.Request.Form["Creator"];
                if (value != null) changes["P1330_5_44"] = value;

                value = context.Request.Form["CreatorID"];
                if (value != null) changes["P1330_5_45"] = value;

                value = context.Request.Form["CreateTime"];
                if (value != null) changes["P1330_5_46"] = value;

                value = context.Request.Form["Updator"];
                if (value != null) changes["P1330_5_47"] = value;

                value = context.Request.Form["UpdatorID"];
                if (value != null) changes["P1330_5_48"] = value;

                value = context.Request.Form["UpdateTime"];
                if (value != null) changes["P1330_5_49"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null) changes["P1330_5_39"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null) changes["P1330_5_40"] = value;

                value = context.Request.Form["SubInstanceID"];
                if (value != null) changes["P1330_5_99"] = value;

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID may list several numeric IDs separated by '|', and empty segments are
                // skipped. For example, "3||7|" deletes 3 and then 7. Each ID is handled by its
                // own call, so an exception stops the loop after the earlier IDs are done. A
                // missing ID throws at Split, because QueryString returns null.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Takes the same '|'-separated ID list as Delete and marks each listed ad as
                // recycled.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Recycle(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                // Takes the same '|'-separated ID list as Delete and clears the recycled mark on
                // each ad.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Recover(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                // Takes the same '|'-separated ID list as Delete and marks each ad as checked.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Check(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // Both numbers go straight to Move, and a missing value converts to 0.
                int from = System.Convert.ToInt32(context.Request.QueryString["From"]);
                int to = System.Convert.ToInt32(context.Request.QueryString["To"]);

                this.Move(from, to);
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 is the "list everything" value that List documents, and it is used when Page
                // or PageSize is absent.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = System.Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = System.Convert.ToInt32(value);

                // Condition and Sort are passed unchanged and may be null.
                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID.
                System.Guid guid = new System.Guid(context.Request.QueryString["ID"]);

                result = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "SettleCpc")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);

                this.SettleCpc(id);
            }
            else if (operation == "SettleCpt")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);

                // DateTime.MinValue and DateTime.MaxValue act as open bounds when the query values
                // are empty. The start bound is read from the StarTime key.
                System.DateTime startTime = System.DateTime.MinValue;
                if (!string.IsNullOrEmpty(context.Request.QueryString["StarTime"])) startTime = System.Convert.ToDateTime(context.Request.QueryString["StarTime"]);
                
                System.DateTime endTime = System.DateTime.MaxValue;
                if (!string.IsNullOrEmpty(context.Request.QueryString["EndTime"])) endTime = System.Convert.ToDateTime(context.Request.QueryString["EndTime"]);

                this.SettleCpt(id, startTime, endTime);
            }
            else
            {
                throw new System.Exception("lang_header_param");
            }

            return result;
        }
        #endregion

        #region AliUpload
        /// <summary>
        /// 上传文件。
        /// </summary>
        /// <param name="fieldName">表单域名称。</param>
        /// <param name="uploadFile">上传文件名。</param>
        /// <param name="isLast">是否是最后一个文件。</param>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Operation comes from HttpContext.Current, not from a passed context. UploadImage is
            // the only accepted operation, and uploadFile is passed by reference so UploadImage
            // can replace it with the target path.
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadImage")
            {
                this.UploadImage(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new System.Exception("lang_header_param");
            }
        }
        #endregion

        #region public int GetInnerIDFromGuid(System.Guid guid)
        /// <summary>
        /// 根据 GUID 获取 AD 的数字编号。
        /// </summary>
        /// <param name="guid">AD GUID。</param>
        /// <returns>AD 数字编号。</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            // Goes straight to the data layer with no right check, whatever CheckRight is.
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        #endregion

        #region public System.Guid GetGuidFromInnerID(object id)
        /// <summary>
        /// 根据 AD 的数字编号获取 AD 的 GUID。
        /// </summary>
        /// <param name="id">AD 数字编号。</param>
        /// <returns>AD GUID。</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        #endregion

        #region public Dictionary<string, object> Get(object id)
        /// <summary>
        /// 获取 AD。
        /// </summary>
        /// <param name="id">AD 编号，可以是数字或 GUID。</param>
        /// <returns>AD。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight needs a GUID, so a numeric ID is first translated through the data
            // layer. That extra lookup happens only when CheckRight is set.
            if (this.CheckRight)
            {
                System.Guid guid;
                if (id is System.Guid)
                {
                    guid = (System.Guid)id;
                }
                else
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                }
                this.ValidateRight("Get", guid);
            }

            // The data layer receives the original ID, whether it is a number or a GUID.
            return this.Dal.Get(id);
        }
        #endregion

        #region public System.Guid Add(Dictionary<string, object> item)
        /// <summary>
        /// 添加 AD。
        /// </summary>
        /// <param name="item">AD。</param>
        /// <returns>AD GUID。</returns>
        public System.Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // The right check uses Guid.Empty because no record exists yet.
                this.ValidateRight("Add", System.Guid.Empty);
            }

            // P1330_5_28 is the record GUID returned at the end. A missing or empty value gets a
            // fresh GUID, and a string value is parsed, so the final cast succeeds whenever this
            // block does not throw.
            if (!item.ContainsKey("P1330_5_28") || item["P1330_5_28"].ToString() == string.Empty)
            {
                item["P1330_5_28"] = System.Guid.NewGuid();
            }
            else if (!(item["P1330_5_28"] is System.Guid))
            {
                item["P1330_5_28"] = new System.Guid(item["P1330_5_28"].ToString());
            }

            // The PositionID value is converted to a GUID. A missing key or unparseable text
            // throws here, before anything is stored.
            if (!(item["P1330_5_30"] is System.Guid)) item["P1330_5_30"] = new System.Guid(item["P1330_5_30"].ToString());

            // A missing or empty start time defaults to the current time. An empty end time
            // becomes DBNull, so the column is stored without a value. A missing end-time key is
            // simply left out.
            if (!item.ContainsKey("P1330_5_37") || string.IsNullOrEmpty(item["P1330_5_37"].ToString()))
            {
                item["P1330_5_37"] = System.DateTime.Now;
            }
            if (item.ContainsKey("P1330_5_38") && string.IsNullOrEmpty(item["P1330_5_38"].ToString()))
            {
                item["P1330_5_38"] = System.DBNull.Value;
            }
            // When Manager.User is set, the creator name and ID come from that user and overwrite
            // any posted Creator or CreatorID.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1330_5_44"] = user["Name"];
                item["P1330_5_45"] = new System.Guid(user["ID"]);
            }

            // CreateTime and UpdateTime are converted with Convert.ToDateTime when present, and
            // unparseable text throws FormatException. When absent, both default to now.
            if (item.ContainsKey("P1330_5_46"))
            {
                item["P1330_5_46"] = System.Convert.ToDateTime(item["P1330_5_46"]);
            }
            else
            {
                item["P1330_5_46"] = System.DateTime.Now;
            }
            if (item.ContainsKey("P1330_5_49"))
            {
                item["P1330_5_49"] = System.Convert.ToDateTime(item["P1330_5_49"]);
            }
            else
            {
                item["P1330_5_49"] = System.DateTime.Now;
            }

            // This applies to a user whose Namespace differs from the system-module value, on an
            // instance whose Manager.Instances row has P1810_3_452 true. For such users, the
            // record is forced into the user's default sub-instance. The user entry named
            // DefaultSubInstanceIDOf plus the instance number must exist (for instance 12,
            // DefaultSubInstanceIDOf12). Otherwise an exception carrying the user name and
            // instance ID is thrown. The code indexes [0], so the instance row is assumed to
            // exist.
            if (user != null && user["Namespace"] != "CalbeRio.SystemModule" && System.Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + this.InstanceID)[0]["P1810_3_452"]))
            {
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + this.InstanceID))
                {
                    System.Exception ex = new System.Exception("lang_no_default_sub_instance");

                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, this.InstanceID);

                    throw ex;
                }

                item["P1330_5_99"] = new System.Guid(user["DefaultSubInstanceIDOf" + this.InstanceID]);
            }
            else if (item.ContainsKey("P1330_5_99"))
            {
                string value = item["P1330_5_99"].ToString();
                if (value == string.Empty || value == System.Guid.Empty.ToString())
                {
                    item["P1330_5_99"] = System.DBNull.Value;
                }
                else
                {
                    item["P1330_5_99"] = new System.Guid(value);
                }
            }

            // item is changed in place, so the caller's dictionary also holds the converted values
            // after this call.
            this.Dal.Add(item);

            return (System.Guid)item["P1330_5_28"];
        }
        #endregion

        #region public void Modify(int id, Dictionary<string, object> changes)
        /// <summary>
        /// 修改 AD。
        /// </summary>
        /// <param name="changes">AD 的更改设置。当键为数据库的字段名，值为要更改的值。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Modify always edits an existing row, so the right check is made against that
                // row's GUID.
                this.ValidateRight("Modify", guid);
            }

            // PositionID is converted only when it is among the changes, so an edit can leave the
            // position untouched.
            if (changes.ContainsKey("P1330_5_30") && !(changes["P1330_5_30"] is System.Guid)) changes["P1330_5_30"] = new System.Guid(changes["P1330_5_30"].ToString());

            // Posting an empty EndTime clears the stored end time by writing DBNull.
            if (changes.ContainsKey("P1330_5_38") && string.IsNullOrEmpty(changes["P1330_5_38"].ToString()))
            {
                changes["P1330_5_38"] = System.DBNull.Value;
            }
            // The updater name and ID come from the current user and overwrite any posted Updator
            // or UpdatorID. Creator fields in changes pass through unconverted.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes["P1330_5_47"] = user["Name"];
                changes["P1330_5_48"] = new System.Guid(user["ID"]);
            }
            // UpdateTime is converted only when posted. Unlike Add, it gets no default of now.
            if (changes.ContainsKey("P1330_5_49"))
            {
                changes["P1330_5_49"] = System.Convert.ToDateTime(changes["P1330_5_49"]);
            }
            this.Dal.Modify(id, changes);
        }
        #endregion

        #region public void Delete(int id)
        /// <summary>
        /// 删除 AD。
        /// </summary>
        /// <param name="id">编号。</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The right check uses the GUID of the row being deleted.
                this.ValidateRight("Delete", guid);
            }

            Dictionary<string, object> item = Dal.Get(id);
            string path = item["P1330_5_32"].ToString();
            if (path.StartsWith("/") && File.Exists(this.Manager.MapPath(path)))
            {
                File.Delete(this.Manager.MapPath(path));
            }

            this.Dal.Delete(id);
        }
        #endregion

        #region public void Recycle(int id)
        /// <summary>
        /// 回收 AD。
        /// </summary>
        /// <param name="id">AD 编号。</param>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Recycle", System.Guid.Empty);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // P1330_5_40 is the column the IsDeleted form field fills. Setting it true keeps both
            // the row and its image file.
            item["P1330_5_40"] = true;
            this.Dal.Modify(id, item);
        }
        #endregion

        #region public void Recover(int id)
        /// <summary>
        /// 还原 AD。
        /// </summary>
        /// <param name="id">AD 编号。</param>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Recover", System.Guid.Empty);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Sets the same P1330_5_40 column back to false. The row itself was never removed, so
            // nothing else needs restoring.
            item["P1330_5_40"] = false;
            this.Dal.Modify(id, item);
        }
        #endregion

        #region public void Check(int id)
        /// <summary>
        /// 审核 AD。
        /// </summary>
        /// <param name="id">AD 编号。</param>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Check", System.Guid.Empty);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Sets the column that the IsChecked form field fills. This method offers no way back
            // to false; Modify can do that when IsChecked is posted.
            item["P1330_5_39"] = true;
            this.Dal.Modify(id, item);
        }
        #endregion

        #region public void Move(int from, int to)
        /// <summary>
        /// Move AD。
        /// </summary>
        /// <param name="from">AD 编号。</param>
        /// <param name="to">AD 编号。</param>
        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Move", System.Guid.Empty);
            }

            // The meaning of from and to is left wholly to the data layer.
            this.Dal.Move(from, to);
        }
        #endregion

        #region public DataTable List(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 AD。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 AD 的条件。</param>
        /// <param name="sort">AD 的排序表达式。</param>
        /// <returns>AD 的子集。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", System.Guid.Empty);
            }

            // condition and sort reach the data layer exactly as the caller gave them.
            return this.Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetRecordCount(string condition)
        /// <summary>
        /// 获取 AD 的数量。
        /// </summary>
        /// <param name="condition">列出 AD 的条件。</param>
        /// <returns>符合条件的 AD 的数量。</returns>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        #endregion

        #region public DataTable ListCpt(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 AD 的点击数。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 AD 的条件。</param>
        /// <param name="sort">AD 的排序表达式。</param>
        /// <returns>AD 的子集。</returns>
        public DataTable ListCpt(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Checked under its own right name, ListCpt, separate from List.
                this.ValidateRight("ListCpt", System.Guid.Empty);
            }

            return this.Dal.ListCpt(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetCptRecordCount(string condition)
        /// <summary>
        /// 获取 AD 的点击数的数量。
        /// </summary>
        /// <param name="condition">列出 AD 的条件。</param>
        /// <returns>符合条件的 AD 的数量。</returns>
        public int GetCptRecordCount(string condition)
        {
            // Counts without a right check, unlike ListCpt.
            return this.Dal.GetCptRecordCount(condition);
        }
        #endregion

        #region public void UploadImage(string fieldName, ref string uploadFile, bool isLast)
        /// <summary>
        /// 上传广告图片。
        /// </summary>
        /// <param name="fieldName">表单域名称。</param>
        /// <param name="uploadFile">广告图片。</param>
        public void UploadImage(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // Called twice for each file. With isLast false, it rewrites uploadFile into a
                // target path. With isLast true, it treats uploadFile as the final path and
                // records it on the ad.
                this.ValidateRight("UploadImage", System.Guid.Empty);
            }
            
            HttpRequest request = HttpContext.Current.Request;

            // The ad ID is used both in system-generated file names and in the final update.
            int id = System.Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                string path = string.Empty;

                Dictionary<string, string> user = this.Manager.User;
                // Unlike Add, this branch also requires CheckRight, and it reads the key
                // DefaultSubInstanceInnerIDOf instead of DefaultSubInstanceIDOf. A user matching
                // the condition without that key gets the same exception as in Add. Otherwise
                // files go under the user's data path plus "ad/".
                if (this.CheckRight && user != null && user["Namespace"] != "CalbeRio.SystemModule" && System.Convert.ToBoolean(this.Manager.Instances.Select("P1810_3_56=" + this.InstanceID)[0]["P1810_3_452"]))
                {
                    if (!user.ContainsKey("DefaultSubInstanceInnerIDOf" + this.InstanceID))
                    {
                        System.Exception ex = new System.Exception("lang_no_default_sub_instance");

                        ex.Data.Add(1, user["Name"]);
                        ex.Data.Add(2, this.InstanceID);

                        throw ex;
                    }

                    path = this.Manager.GetUserDataPath(user["ID"], this.InstanceID, user["DefaultSubInstanceInnerIDOf" + this.InstanceID]);
                    path = path + "ad/";
                }
                else
                {
                    // path starts empty, so this yields the instance's data path for the current
                    // language followed by "ad/".
                    path = path + this.Manager.GetDataPath(this.InstanceID, this.Lang) + "ad/";
                }
                // The folder is created before uploadFile is rewritten, so the returned path
                // points into an existing directory.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

                // Convert.ToBoolean returns false for a missing UploadFileNameBySystem value and
                // throws on text other than true or false. When true, the name is the ad ID, an
                // underscore, a 14-digit yyyyMMddHHmmss stamp and the original extension. For ad
                // 42 and photo.png, that gives path + "42_" + stamp + ".png".
                if (System.Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    // The name the client supplied is appended to the folder path unchanged.
                    uploadFile = path + uploadFile;
                }
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);
                
                // The old image is deleted only when it differs from the new path (ignoring case),
                // starts with '/', and exists on disk. Re-uploading under the same name therefore
                // keeps the new file.
                string oldImage = item["P1330_5_32"].ToString();
                if (!oldImage.Equals(uploadFile, System.StringComparison.InvariantCultureIgnoreCase) && oldImage.StartsWith("/") && File.Exists(this.Manager.MapPath(oldImage)))
                {
                    File.Delete(this.Manager.MapPath(oldImage));
                }

                // The watermark is applied to the saved file at its mapped disk path. A missing
                // AddWaterMark value converts to false.
                if (System.Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1330_5_32"] = uploadFile;
                // Only the image column is written, and the update goes straight to the data
                // layer. No updater name or time is stamped here, unlike Modify.
                this.Dal.Modify(id, changes);
            }
        }
        #endregion
        
        #region public void SettleCpc(int id)
        /// <summary>
        /// SettleCpc AD。
        /// </summary>
        /// <param name="id">AD 编号。</param>
        public void SettleCpc(int id)
        {
        }
        #endregion
        
        #region public void SettleCpt(int id, System.DateTime startTime, System.DateTime endTime)
        /// <summary>
        /// SettleCpt AD。
        /// </summary>
        /// <param name="id">AD 编号。</param>
        public void SettleCpt(int id, System.DateTime startTime, System.DateTime endTime)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Casts the base DalBase to the ad data-layer interface. A different stored type throws
        /// InvalidCastException on each access.
        /// </summary>
        private CalbeRio.AdModule.Dal.IAd Dal
        {
            get { return (CalbeRio.AdModule.Dal.IAd)this.DalBase; }
        }
        #endregion

        #region Interface Implementation
        #region IObject Members
        /// <summary>
        /// The explicit interface property reads and writes the base Manager. A manager set through
        /// IObject is therefore the one used for User, Instances, paths and files.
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
