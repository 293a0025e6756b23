/*
 * Handles brand records for one module instance. ExecuteService reads the Operation query value
 * and the form fields into column-keyed dictionaries and passes them to Add, Modify, Delete, List
 * or GetInnerIDFromGuid, while AliUpload sends logo uploads to UploadLogo. Each public operation
 * can validate rights first, then turns empty optional fields into DBNull and calls the data-layer
 * object reached through the Dal property. Add, Modify and Delete then call SmartUpdate: when the
 * site enables automatic page generation, it reads the brand back and passes its page settings to
 * a generator object. UploadLogo is called twice per file, first to choose a target path and then
 * to record the stored file on the brand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using CalbeRio;
using CalbeRio.SystemModule;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// 品牌类
    /// </summary>
    public class Brand : DbObjectBase, IBrand
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例编号</param>
        /// <param name="checkRight">是否需要检查权限</param>
        /// <param name="lang">操作小语种</param>
        public Brand(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// 由AliHttpHandler调用，直接执行Ali_Service_Root
        /// </summary>
        /// <param name="context">HTTP请求头信息</param>
        public override object ExecuteService(HttpContext context)
        {
            // result stays null for Modify and Delete, so those operations return null to the
            // caller.
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            // Operation names are matched exactly and case-sensitively; any other value, including
            // a missing one, reaches the throw in the final branch.
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string paramValue = null;
                
                // Only form fields that are present are copied, so an absent field is left out of
                // the dictionary rather than written as null; Name and Description keys get the
                // current Lang appended to the column name.
                paramValue = context.Request.Form["Name"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.Name + Lang] = paramValue;
                paramValue = context.Request.Form["Logo"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.Logo] = paramValue;
                paramValue = context.Request.Form["URL"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.URL] = paramValue;
                paramValue = context.Request.Form["Description"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.Description + Lang] = paramValue;
                paramValue = context.Request.Form["PageGenerate"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.PageGenerate] = paramValue;
                paramValue = context.Request.Form["PageTemplate"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.PageTemplate] = paramValue;
                paramValue = context.Request.Form["PageID"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.PageID] = paramValue;
                paramValue = context.Request.Form["PageExtension"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.PageExtension] = paramValue;
                paramValue = context.Request.Form["SubInstanceID"] as string;
                if (paramValue != null) item[Lang_Columns.Brand.SubInstanceID] = paramValue;

                // Add fills in the Guid and PageID itself, so the value returned here is the new
                // brand's Guid.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 gives 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string paramValue = null;
                
                // Same field mapping as Add; a missing field leaves its column unchanged, while an
                // empty one is turned into DBNull by Modify.
                paramValue = context.Request.Form["Name"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.Name + Lang] = paramValue;
                paramValue = context.Request.Form["Logo"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.Logo] = paramValue;
                paramValue = context.Request.Form["URL"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.URL] = paramValue;
                paramValue = context.Request.Form["Description"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.Description + Lang] = paramValue;
                paramValue = context.Request.Form["PageGenerate"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.PageGenerate] = paramValue;
                paramValue = context.Request.Form["PageTemplate"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.PageTemplate] = paramValue;
                paramValue = context.Request.Form["PageID"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.PageID] = paramValue;
                paramValue = context.Request.Form["PageExtension"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.PageExtension] = paramValue;
                paramValue = context.Request.Form["SubInstanceID"] as string;
                if (paramValue != null) changes[Lang_Columns.Brand.SubInstanceID] = paramValue;

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID may hold several InnerIDs joined by '|'; for example "3||7|" deletes 3 and 7
                // and skips the empty pieces. With no ID at all, id is null and Split throws.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|')) //批量删除用“|”符号
                {
                    if (string.IsNullOrEmpty(item)) continue;
                    // Each id is deleted in its own call, so a failure partway through keeps the
                    // deletions already done.
                    this.Delete(Convert.ToInt32(item));
                }
            }
            else if (operation == "List")
            {
                string paramValue = null;
                // -1 for page or pageSize turns paging off, as List documents; values that are
                // present are parsed as integers.
                int page = -1;
                paramValue = context.Request.QueryString["Page"] as string;
                if (paramValue != null) page = Convert.ToInt32(paramValue);
                int pageSize = -1;
                paramValue = context.Request.QueryString["PageSize"] as string;
                if (paramValue != null) pageSize = Convert.ToInt32(paramValue);
                // Condition and Sort go unchanged to the data layer as where and order-by text.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws for a missing or malformed ID string.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                result = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                // The message is a language resource key rather than readable text.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// 由FileUploadHandler调用，负责真正的上传过程
        /// </summary>
        /// <param name="fieldName">上传控件名</param>
        /// <param name="uploadFile">上传的文件名（Request里对应属性：FileName）。成功返回时需要给出新的上传文件名（无路径），用以写入数据库。（URL字段、图片段自动编号）</param>
        /// <param name="isLast">是否最后文件（用于写入），false为创建临时文件</param>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The operation is read from the current request rather than passed in, so this only
            // works while an HTTP request is being served.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadLogo")
                this.UploadLogo(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
        }

        /// <summary>
        /// Casts the base class's data-access object to the brand interface; the cast throws if
        /// DalBase is of another type.
        /// </summary>
        private ElleRex.GoodsModule.Dal.IBrand Dal
        {
            get { return (ElleRex.GoodsModule.Dal.IBrand)DalBase; }
        }

        private void SmartUpdate(object id)
        {
            // Returns at once when the site's automatic page generation setting is false, so none
            // of the generation work below runs.
            if (Convert.ToBoolean(Manager.Site[Lang_Columns.Site.AutoGenerateWebPage]) == false) return;

            // The generator is created for module ID 0 with rights checking off, and it is
            // disposed when the block ends.
            using (IGenerate generate = (IGenerate)Manager.CreateObject(Keyword.Generate.Module, 0, Lang, false))
            {
                // Rights checks on the data layer are turned off so the read below succeeds
                // whatever the caller's rights.
                this.Dal.CheckRight = false;
                // id is a Guid when called from Add and an InnerID when called from Modify or
                // Delete; in both cases the record must still exist.
                Dictionary<string, object> brand = this.Dal.Get(id);
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add(Lang_Columns.Generate.ModuleID, this.InstanceID);
                param.Add(Lang_Columns.Generate.Module, Keyword.Generate.Brand);
                param.Add(Lang_Columns.Generate.Lang, Lang);
                // The brand's own page settings are copied into the request, so the generator uses
                // the template, page ID and extension stored on the brand.
                param.Add(Lang_Columns.Generate.PageGenerate, brand[Lang_Columns.Brand.PageGenerate]);
                param.Add(Lang_Columns.Generate.PageTemplate, brand[Lang_Columns.Brand.PageTemplate]);
                param.Add(Lang_Columns.Generate.PageID, brand[Lang_Columns.Brand.PageID]);
                param.Add(Lang_Columns.Generate.PageExtension, brand[Lang_Columns.Brand.PageExtension]);

                generate.Add(param);
            }
        }

        /// <summary>
        /// 从Guid转换为InnerID
        /// </summary>
        /// <param name="guid">实例Guid</param>
        /// <returns>实例InnerID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 从InnerID转换为Guid
        /// </summary>
        /// <param name="id">实例InnerID</param>
        /// <returns>实例Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获得指定品牌的字段集合。
        /// 管理权限：品牌管理
        /// </summary>
        /// <param name="id">品牌InnerID或Guid</param>
        /// <returns>规定了Column、Value的Dictionary</returns>
        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight takes a record Guid, so an InnerID is first looked up as a Guid; a
            // Guid argument is used as it is.
            if (CheckRight)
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
        /// 添加一个品牌，如果操作成功则返回被添加的Guid。必须的参数：名称
        /// 管理权限：品牌管理。
        /// 修改权限：SmartUpdate:自动生成页面
        /// </summary>
        /// <param name="item">规定了Column、Value的Dictionary，必须的Key：名称</param>
        /// <returns>被添加的Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // Adding is checked against Guid.Empty because no record exists yet.
            if (CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            
            //BEGIN:处理迷你字段
            //Guid
            if (item.ContainsKey(Lang_Columns.Brand.Guid) == false || item[Lang_Columns.Brand.Guid].ToString() == string.Empty)
                item[Lang_Columns.Brand.Guid] = Guid.NewGuid();
            else if (item[Lang_Columns.Brand.Guid] is Guid == false)
                item[Lang_Columns.Brand.Guid] = new Guid(item[Lang_Columns.Brand.Guid].ToString());
            //URL
            if (item.ContainsKey(Lang_Columns.Brand.URL))
            { 
                // Empty optional text is stored as DBNull rather than an empty string;
                // Convert.ToString turns null into an empty string, so null is handled the same
                // way.
                string paramValue = Convert.ToString(item[Lang_Columns.Brand.URL]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Brand.URL] = DBNull.Value;
            }
            //Description
            if (item.ContainsKey(Lang_Columns.Brand.Description + Lang))
            {
                // Description uses the language-suffixed key, matching how ExecuteService names
                // it.
                string paramValue = Convert.ToString(item[Lang_Columns.Brand.Description + Lang]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Brand.Description + Lang] = DBNull.Value;
            }
            //PageGenerate
            if (item.ContainsKey(Lang_Columns.Brand.PageGenerate))
            { 
                // Same empty-to-DBNull rule for the page-generation flag.
                string paramValue = Convert.ToString(item[Lang_Columns.Brand.PageGenerate]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Brand.PageGenerate] = DBNull.Value;
            }
            //PageTemplate
            if (item.ContainsKey(Lang_Columns.Brand.PageTemplate))
            {
                // Same empty-to-DBNull rule for the page template.
                string paramValue = Convert.ToString(item[Lang_Columns.Brand.PageTemplate]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Brand.PageTemplate] = DBNull.Value;
            }
            //PageID
            if (item.ContainsKey(Lang_Columns.Brand.PageID) == false || string.IsNullOrEmpty(Convert.ToString(item[Lang_Columns.Brand.PageID])))
            {
                // By here the Guid entry is always set, generated when absent or empty or parsed
                // from its text, so a missing or empty PageID falls back to the Guid's string
                // form.
                item[Lang_Columns.Brand.PageID] = item[Lang_Columns.Brand.Guid].ToString();
            }
            //PageExtension
            if (item.ContainsKey(Lang_Columns.Brand.PageExtension))
            {
                // Same empty-to-DBNull rule for the page extension.
                string paramValue = Convert.ToString(item[Lang_Columns.Brand.PageExtension]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Brand.PageExtension] = DBNull.Value;
            }
            //SubInstanceID
            Dictionary<string, string> user = Manager.User;
            // The sub-instance is assigned only when a user is present, the user's namespace is
            // not the system module, and the instance row for InstanceID is flagged as a
            // sub-instance; the Select result is indexed at [0], so a missing instance row throws.
            if (user != null && user["Namespace"] != Keyword.System.Module 
                && Convert.ToBoolean(Manager.Instances.Select(Lang_Columns.Instance.ID + "=" + InstanceID)[0][Lang_Columns.Instance.IsSubInstance]) == true)
            {
                // Such users need a default sub-instance stored under "DefaultSubInstanceIDOf"
                // followed by the instance ID, for example "DefaultSubInstanceIDOf12" for instance
                // 12; when it is present, it replaces any SubInstanceID sent by the caller.
                if (user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID) == false)
                {
                    // The exception carries the user name and instance ID in Data under keys 1 and
                    // 2, where handlers can read them.
                    Exception ex = new Exception(Error.NoDefaultSubInstance);
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, InstanceID);
                    throw ex;
                }
                else
                    item[Lang_Columns.Brand.SubInstanceID] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
            }
            //END:处理迷你字段

            this.Dal.Add(item);
            // The PageID step above always sets this key, so once the insert succeeds, SmartUpdate
            // runs with the new Guid.
            if (item.ContainsKey(Lang_Columns.Brand.PageID))
                this.SmartUpdate(item[Lang_Columns.Brand.Guid]);

            // The Guid step turned this entry into a Guid value, so the cast holds.
            return (Guid)item[Lang_Columns.Brand.Guid];
        }

        /// <summary>
        /// 修改指定品牌的字段。修改SubInstance需要检查用户SI权限。
        /// 管理权限：品牌管理。
        /// 修改权限：SmartUpdate:自动生成页面
        /// </summary>
        /// <param name="id">品牌InnerID</param>
        /// <param name="changes">规定了Column、Value的Dictionary</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The record's Guid is looked up only when rights are checked, because ValidateRight
            // needs it.
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            
            //BEGIN:处理迷你字段
            //URL
            if (changes.ContainsKey(Lang_Columns.Brand.URL))
            {
                // Empty optional fields become DBNull, as in Add; fields missing from changes are
                // not touched.
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.URL]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.URL] = DBNull.Value;
            }
            //Description
            if (changes.ContainsKey(Lang_Columns.Brand.Description + Lang))
            {
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.Description + Lang]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.Description + Lang] = DBNull.Value;
            }
            //PageGenerate
            if (changes.ContainsKey(Lang_Columns.Brand.PageGenerate))
            {
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.PageGenerate]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.PageGenerate] = DBNull.Value;
            }
            //PageTemplate
            if (changes.ContainsKey(Lang_Columns.Brand.PageTemplate))
            {
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.PageTemplate]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.PageTemplate] = DBNull.Value;
            }
            //PageID
            if (changes.ContainsKey(Lang_Columns.Brand.PageID))
            {
                // Unlike Add, an empty PageID here falls back to the numeric InnerID rather than
                // the Guid text.
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.PageID]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.PageID] = id;
            }
            //PageExtension
            if (changes.ContainsKey(Lang_Columns.Brand.PageExtension))
            {
                string paramValue = Convert.ToString(changes[Lang_Columns.Brand.PageExtension]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Brand.PageExtension] = DBNull.Value;
            }
            //END:处理迷你字段

            this.Dal.Modify(id, changes);
            // SmartUpdate runs after the write so the generator reads the updated page settings.
            this.SmartUpdate(id);
        }

        /// <summary>
        /// 删除指定品牌
        /// 管理权限：品牌管理。
        /// 修改权限：SmartUpdate:自动生成页面
        /// </summary>
        /// <param name="id">品牌InnerID</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            // SmartUpdate reads the brand through Dal.Get, so it has to run while the record still
            // exists, before the delete.
            this.SmartUpdate(id);

            this.Dal.Delete(id);
        }

        /// <summary>
        /// 检索记录集
        /// </summary>
        /// <param name="page">页码（从1开始）；关闭分页功能时为-1</param>
        /// <param name="pageSize">每页记录数量；关闭分页功能时为-1</param>
        /// <param name="condition">类T-SQL语法，Where后的搜索条件</param>
        /// <param name="sort">类T-SQL语法，Order By后的排序条件</param>
        /// <returns>记录集</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The listing is not tied to one record, so it is checked against Guid.Empty.
            if (CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获得指定搜索条件的记录总数
        /// </summary>
        /// <param name="condition">类T-SQL语法，Where后的搜索条件</param>
        /// <returns>记录总数</returns>
        public int GetRecordCount(string condition)
        {
            // Passes straight to the data layer, with no ValidateRight call here.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 上传品牌Logo
        /// </summary>
        /// <param name="fieldName">上传控件名</param>
        /// <param name="uploadFile">上传的文件名（Request里对应属性：FileName）。成功返回时需要给出新的上传文件名（无路径），用以写入数据库。（URL字段、图片段自动编号）</param>
        /// <param name="isLast">是否最后文件（用于写入），false为创建临时文件</param>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                this.ValidateRight("UploadLogo", Guid.Empty);
            }

            // The brand ID comes from the current request's query string, not from a parameter.
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // The first call only decides the target path in uploadFile; it writes nothing to the
            // brand.
            if (isLast == false)
            {
                // Files go in a "brand/" folder under the instance's data path, and the folder is
                // created if it is missing.
                string path = Manager.GetDataPath(InstanceID, null) + "brand/";
                Manager.MakeSureFolderExist(Manager.MapPath(path));
                // When UploadFileNameBySystem is true, the name is the ID, an underscore, a
                // 14-digit yyyyMMddHHmmss stamp and the original extension, for example ID 5 and
                // "a.png" give "5_" plus the stamp plus ".png"; otherwise the client's file name
                // is appended to the path as it is.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]) == true)
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                else
                    uploadFile = path + uploadFile;
            }
            else
            {
                // The final call reads the brand's current Logo so the file it replaces can be
                // removed.
                Dictionary<string, object> brand = this.Dal.Get(id);
                string oldFilePath = brand[Lang_Columns.Brand.Logo].ToString();
                // The old file is deleted only when its path differs from the new one ignoring
                // case, starts with "/" and exists on disk, so an upload that reused the same name
                // keeps its file.
                if (oldFilePath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) == false && oldFilePath.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(oldFilePath))) //UploadFileNameBySystem则新保存的文件名与数据项的原值一致
                    System.IO.File.Delete(Manager.MapPath(oldFilePath));

                // A watermark is added to the saved file only when AddWaterMark is true in the
                // query string.
                if(Convert.ToBoolean(request.QueryString["AddWaterMark"]) == true)
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

                // Only the Logo column is written, directly through the data layer, so neither the
                // empty-field rules nor SmartUpdate apply.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes[Lang_Columns.Brand.Logo] = uploadFile;
                this.Dal.Modify(id, changes);
            }
        }
    }
}
