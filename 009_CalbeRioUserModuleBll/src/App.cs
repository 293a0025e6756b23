/*
 * Exposes the "App" records to HTTP requests and to other callers, and applies rights checks and
 * default values before handing the work to the data layer. ExecuteService reads the "Operation"
 * query value, turns form and query values into field dictionaries or integer IDs, and calls the
 * matching public method. Each public method first calls ValidateRight when CheckRight is set, and
 * then calls the DalBase object cast to IDalBase. Recycle, Recover, Check and UnCheck do not
 * remove anything; each one sets a single boolean field through Modify. A logo upload goes through
 * UploadLogo twice: once to choose the target path, and once to record the file and remove the old
 * one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio.UserModule.Dal;
using System.Linq.Expressions;
using System.Web;
using System.IO;

namespace CalbeRio.UserModule.Bll
{
    /// <summary>
    /// App
    /// </summary>
    public class App : DbObjectBase, CalbeRio.UserModule.Interface.IApp
    {
        /// <summary>
        /// The DalBase set up by the base class, cast to this module's IApp interface; most calls
        /// below cast it again to IDalBase.
        /// </summary>
        private IApp Dal
        {
            get { return (IApp)DalBase; }
        }

        /// <summary>
        /// Passes all four arguments unchanged to DbObjectBase; no other state is set up here.
        /// </summary>
        public App(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Chooses one branch from the "Operation" query value; the comparison is exact and
        /// case-sensitive. Only Add, List and GetInnerIDFromGuid return a value; every other branch
        /// returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only the form fields that were posted become keys, so on Add a missing ID or
                // CreatorID is filled in by Add itself.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null) { item["P1580_8_61"] = val; }
                val = context.Request.Form["Name"];
                // Name and Description keys get the current Lang appended, so each language is
                // stored under its own key; for example, with Lang "en" the key would be
                // "P1580_8_65en".
                if (val != null) { item["P1580_8_65" + Lang] = val; }
                val = context.Request.Form["Url"];
                if (val != null) { item["P1580_8_67"] = val; }
                val = context.Request.Form["Description"];
                if (val != null) { item["P1580_8_68" + Lang] = val; }
                val = context.Request.Form["IsChecked"];
                if (val != null) { item["P1580_8_69"] = val; }
                val = context.Request.Form["IsDeleted"];
                if (val != null) { item["P1580_8_70"] = val; }
                val = context.Request.Form["CreatorID"];
                if (val != null) { item["P1580_8_71"] = val; }
                val = context.Request.Form["Creator"];
                if (val != null) { item["P1580_8_72"] = val; }

                // Add returns the record's Guid, which is either the posted ID or a newly
                // generated one.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change is chosen by the integer ID in the query string, not by the
                // "ID" form field, which is written as a change like any other field.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null) { changes["P1580_8_61"] = val; }
                val = context.Request.Form["Name"];
                if (val != null) { changes["P1580_8_65" + Lang] = val; }
                val = context.Request.Form["Url"];
                if (val != null) { changes["P1580_8_67"] = val; }
                val = context.Request.Form["Description"];
                if (val != null) { changes["P1580_8_68" + Lang] = val; }
                val = context.Request.Form["IsChecked"];
                if (val != null) { changes["P1580_8_69"] = val; }
                val = context.Request.Form["IsDeleted"];
                if (val != null) { changes["P1580_8_70"] = val; }

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Several IDs can be sent in one request, separated by '|'. For example, "3|7|"
                // splits into "3", "7" and "", and the empty piece is skipped by the check below.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
                {
                    if (!string.IsNullOrEmpty(ids[idsIndex]))
                    {
                        Delete(Convert.ToInt32(ids[idsIndex]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
                {
                    if (!string.IsNullOrEmpty(ids[idsIndex]))
                    {
                        Recycle(Convert.ToInt32(ids[idsIndex]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
                {
                    if (!string.IsNullOrEmpty(ids[idsIndex]))
                    {
                        Recover(Convert.ToInt32(ids[idsIndex]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
                {
                    if (!string.IsNullOrEmpty(ids[idsIndex]))
                    {
                        Check(Convert.ToInt32(ids[idsIndex]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int idsIndex = 0; idsIndex < ids.Length; idsIndex++)
                {
                    if (!string.IsNullOrEmpty(ids[idsIndex]))
                    {
                        UnCheck(Convert.ToInt32(ids[idsIndex]));
                    }
                }
            }
            else if (operation == "List")
            {
                string val = null;
                // A value of -1 means Page or PageSize was not given; List passes these values on
                // to the data layer unchanged.
                int page = -1;
                val = context.Request.QueryString["Page"];
                if (val != null) { page = Convert.ToInt32(val); }
                int pageSize = -1;
                val = context.Request.QueryString["PageSize"];
                if (val != null) { pageSize = Convert.ToInt32(val); }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The GUID text must parse, or the Guid constructor throws before the lookup runs.
                Guid id = new Guid(context.Request.QueryString["ID"]);

                result = GetInnerIDFromGuid(id);
            }
            else
            {
                // Unknown operations throw with a message key rather than a readable message.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Only the "UploadLogo" operation is accepted here; any other value throws the same
            // message key as ExecuteService.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadLogo")
            {
                UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Get InnerID From Guid
        /// </summary>
        /// <param name="guid">guid</param>
        /// <returns>result</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return ((IDalBase)Dal).GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Get Guid From InnerID
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>result</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return ((IDalBase)Dal).GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Get App
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>result</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The rights check needs a Guid, so an inner ID is converted first; an id that is
            // already a Guid is used as it is.
            if (CheckRight)
            {
                Guid guid;
                if (id is System.Guid)
                    guid = (System.Guid)id;
                else
                    guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return ((IDalBase)Dal).Get(id);
        }

        /// <summary>
        /// Add App
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>result</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // Add has no existing record yet, so the check is made against Guid.Empty.
                ValidateRight("Add", Guid.Empty);
            }

            #region Field Handle
            // If the ID is missing or its text is empty, a new Guid is used. Any other non-Guid
            // value is parsed as Guid text, and text that is not a Guid throws.
            if (!item.ContainsKey("P1580_8_61") || item["P1580_8_61"].ToString() == string.Empty)
            {
                item["P1580_8_61"] = Guid.NewGuid();
            }
            else if (!(item["P1580_8_61"] is System.Guid))
            {
                item["P1580_8_61"] = new Guid(item["P1580_8_61"].ToString());
            }
            // Always stores a new Guid as 32 hex characters with the dashes removed, whatever the
            // caller supplied for this key.
            item["P1580_8_210"] = Guid.NewGuid().ToString().Replace("-", "");

            Dictionary<string, string> operationer;
            // A supplied CreatorID is parsed into a Guid. If none is given, the current
            // Manager.User fills in both CreatorID and Creator; if there is no user, neither is
            // set.
            if (item.ContainsKey("P1580_8_71") && !string.IsNullOrEmpty(Convert.ToString(item["P1580_8_71"])))
            {
                item["P1580_8_71"] = new Guid(item["P1580_8_71"].ToString());
            }
            else
            {
                operationer = Manager.User;
                if (operationer != null)
                {
                    item["P1580_8_71"] = new Guid(operationer["ID"]);
                    item["P1580_8_72"] = operationer["Name"];
                }
            }
            // A supplied value is converted with Convert.ToDateTime; if no value is supplied, the
            // local server time is used.
            if (item.ContainsKey("P1580_8_73"))
            {
                // 有指定
                item["P1580_8_73"] = Convert.ToDateTime(item["P1580_8_73"]);
            }
            else
            {
                item["P1580_8_73"] = DateTime.Now;
            }
            #endregion

            ((IDalBase)Dal).Add(item);

            // The cast is valid because the ID was turned into a Guid above.
            return (Guid)item["P1580_8_61"];
        }

        /// <summary>
        /// Modify App
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="changes">changes</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The inner ID is mapped to its Guid only when rights are checked, so the lookup costs
            // nothing when CheckRight is off.
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            ((IDalBase)Dal).Modify(id, changes);
        }

        /// <summary>
        /// Delete App
        /// </summary>
        /// <param name="id">id</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            ((IDalBase)Dal).Delete(id);
        }

        /// <summary>
        /// Recycle App
        /// </summary>
        /// <param name="id">id</param>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                // Recycle, Recover, Check and UnCheck check rights against Guid.Empty, not against
                // the record being changed.
                ValidateRight("Recycle", Guid.Empty);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Recycle only sets P1580_8_70 to true through Modify; Recover sets it back to false,
            // and the row stays in place.
            changes["P1580_8_70"] = true;
            ((IDalBase)Dal).Modify(id, changes);
        }

        /// <summary>
        /// Recover App
        /// </summary>
        /// <param name="id">id</param>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                ValidateRight("Recover", Guid.Empty);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_8_70"] = false;
            ((IDalBase)Dal).Modify(id, changes);
        }

        /// <summary>
        /// Check App
        /// </summary>
        /// <param name="id">id</param>
        public void Check(int id)
        {
            if (CheckRight)
            {
                ValidateRight("Check", Guid.Empty);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Check and UnCheck set P1580_8_69 to true or false, the same field that the
            // "IsChecked" form value writes.
            changes["P1580_8_69"] = true;
            ((IDalBase)Dal).Modify(id, changes);
        }

        /// <summary>
        /// UnCheck App
        /// </summary>
        /// <param name="id">id</param>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                ValidateRight("UnCheck", Guid.Empty);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1580_8_69"] = false;
            ((IDalBase)Dal).Modify(id, changes);
        }

        /// <summary>
        /// List App
        /// </summary>
        /// <param name="page">page</param>
        /// <param name="pageSize">page size</param>
        /// <param name="condition">query condition</param>
        /// <param name="sort">sort/order string</param>
        /// <returns>result</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return ((IDalBase)Dal).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Count App
        /// </summary>
        /// <param name="condition">query condition</param>
        /// <returns>result</returns>
        public int GetRecordCount(string condition)
        {
            // Unlike List, the count is read without any rights check.
            return ((IDalBase)Dal).GetRecordCount(condition);
        }

        /// <summary>
        /// Upload Logo
        /// </summary>
        /// <param name="fieldName">field name</param>
        /// <param name="uploadFile">upload file</param>
        /// <param name="isLast">is last</param>

        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadLogo", Guid.Empty);
            }

            // The record ID comes from the current request's query string, not from a parameter,
            // so this must run inside an HTTP request.
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // When isLast is false, only the target path is chosen and written back into
            // uploadFile; when it is true, the record is updated.
            if (isLast == false)
            {
                //路径取系统，文件名根据参数 UploadFileNameBySystem 来决定是否取系统，如果不取系统，uploadFile则已经是路径和文件名
                string filePath = Manager.GetDataPath(InstanceID, Lang) + "app/";

                // Make sure the data path exist
                string uploadFolder = Manager.MapPath(filePath);
                // The folder under the instance's data path is created before any file can be
                // written into it.
                Manager.MakeSureFolderExist(uploadFolder);

                // If UploadFileNameBySystem is true, the file is named after the record, for
                // example ".../app/12.jpg" for ID 12. Otherwise the caller's file name is kept and
                // the folder path is put in front of it.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = filePath + id + ".jpg";
                }
                else
                {
                    uploadFile = filePath + uploadFile;
                }
            }
            else
            {
                // Reads the stored logo path before overwriting it, so that the replaced file can
                // be deleted.
                Dictionary<string, object> item = ((IDalBase)Dal).Get(id);
                string oldFile = string.Empty;
                oldFile = item["P1580_8_221"].ToString();
                // If the stored path equals the new one (ignoring case), the file is kept, because
                // deleting it would remove the file just uploaded.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only site-rooted paths that exist on disk are deleted; any other stored
                    // value is left alone.
                    if (oldFile.StartsWith("/") && File.Exists(Manager.MapPath(oldFile)))
                    {
                        File.Delete(Manager.MapPath(oldFile));
                    }
                }

                // The new path is saved in P1580_8_221, the same field that was read as the old
                // logo above.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1580_8_221"] = uploadFile;
                ((IDalBase)Dal).Modify(id, changes);
            }
        }
    }
}
