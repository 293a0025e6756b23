/*
 * Serves stock-out records over HTTP and through typed methods. ExecuteService turns the Operation
 * query-string value and the posted form into calls to Add, Modify, Delete, List, ID lookups,
 * Deliver and ConfirmReceive. AliUpload routes waybill uploads to UploadWaybill. Each typed method
 * checks rights when CheckRight is set, converts ID-like fields to Guid, stamps the current user
 * from Manager.User where needed, and then delegates to the data layer cast from DalBase. The
 * nested Detail class in the same partial type follows the same pattern for line items.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
    public partial class StockOut : DbObjectBase, IStockOut
    {
        public StockOut(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Add returns the new record's Guid, List a DataTable, and the two lookups an int or a
        /// Guid. The other operations return null. An unrecognised Operation throws with the key
        /// "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, Object> item = new Dictionary<string, object>();
                string temp = null;
                // The posted "ID" becomes P2295_4_45, which lets a caller choose the record's
                // Guid. If it is left out, Add generates one.
                temp = context.Request.Form["ID"];
                if (temp != null) item["P2295_4_45"] = temp;
                temp = context.Request.Form["No"];
                if (temp != null) item["P2295_4_47"] = temp;
                temp = context.Request.Form["WarehouseID"];
                if (temp != null) item["P2295_4_49"] = temp;
                temp = context.Request.Form["ToType"];
                if (temp != null) item["P2295_4_50"] = temp;
                temp = context.Request.Form["ToNo"];
                if (temp != null) item["P2295_4_51"] = temp;
                temp = context.Request.Form["ToName"];
                if (temp != null) item["P2295_4_52"] = temp;
                temp = context.Request.Form["ToID"];
                if (temp != null) item["P2295_4_53"] = temp;
                temp = context.Request.Form["ReceiverName"];
                if (temp != null) item["P2295_4_54"] = temp;
                temp = context.Request.Form["ReceiverPhone"];
                if (temp != null) item["P2295_4_55"] = temp;
                temp = context.Request.Form["ReceiverAddress"];
                if (temp != null) item["P2295_4_56"] = temp;
                temp = context.Request.Form["ReceiverZip"];
                if (temp != null) item["P2295_4_57"] = temp;
                temp = context.Request.Form["Auditor"];
                if (temp != null) item["P2295_4_81"] = temp;
                temp = context.Request.Form["AuditorID"];
                if (temp != null) item["P2295_4_82"] = temp;
                temp = context.Request.Form["AuditTime"];
                if (temp != null) item["P2295_4_83"] = temp;
                temp = context.Request.Form["Memo"];
                if (temp != null) item["P2295_4_84"] = temp;
                ret = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The target comes from the integer ID in the query string. Only posted fields are
                // placed in changes, so fields that were not posted stay as they are.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, Object> changes = new Dictionary<string, object>();
                string temp = null;
                temp = context.Request.Form["ID"];
                if (temp != null) changes["P2295_4_45"] = temp;
                temp = context.Request.Form["No"];
                if (temp != null) changes["P2295_4_47"] = temp;
                temp = context.Request.Form["WarehouseID"];
                if (temp != null) changes["P2295_4_49"] = temp;
                temp = context.Request.Form["ToType"];
                if (temp != null) changes["P2295_4_50"] = temp;
                temp = context.Request.Form["ToNo"];
                if (temp != null) changes["P2295_4_51"] = temp;
                temp = context.Request.Form["ToName"];
                if (temp != null) changes["P2295_4_52"] = temp;
                temp = context.Request.Form["ToID"];
                if (temp != null) changes["P2295_4_53"] = temp;
                temp = context.Request.Form["ReceiverName"];
                if (temp != null) changes["P2295_4_54"] = temp;
                temp = context.Request.Form["ReceiverPhone"];
                if (temp != null) changes["P2295_4_55"] = temp;
                temp = context.Request.Form["ReceiverAddress"];
                if (temp != null) changes["P2295_4_56"] = temp;
                temp = context.Request.Form["ReceiverZip"];
                if (temp != null) changes["P2295_4_57"] = temp;
                temp = context.Request.Form["Auditor"];
                if (temp != null) changes["P2295_4_81"] = temp;
                temp = context.Request.Form["AuditorID"];
                if (temp != null) changes["P2295_4_82"] = temp;
                temp = context.Request.Form["AuditTime"];
                if (temp != null) changes["P2295_4_83"] = temp;
                temp = context.Request.Form["Memo"];
                if (temp != null) changes["P2295_4_84"] = temp;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Segments are separated by '|', and empty ones are skipped. With "4|7", record 4
                // is deleted in the first unit of work, and then a new unit of work is started
                // before record 7 is deleted.
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (string.IsNullOrEmpty(idArray[i])) continue;
                    if (i > 0) //为了解决批量删除时删除单条失败后事务回滚导致其它操作回滚的问题而做的调整
                    {
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }
                    this.Delete(Convert.ToInt32(idArray[i]));
                }
            }
            else if (operation == "List")
            {
                string temp = null;
                // A missing Page or PageSize is passed on as -1.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null) page = Convert.ToInt32(temp);
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null) pageSize = Convert.ToInt32(temp);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                ret = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                ret = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                ret = this.GetGuidFromInnerID(id);
            }
            else if (operation == "Deliver")
            {
                // The delivering user's name and ID come from Manager.User and not from the form,
                // so the request cannot choose them.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, Object> item = new Dictionary<string, Object>();
                item["P2295_4_59"] = this.Manager.User["Name"];
                item["P2295_4_60"] = new Guid(this.Manager.User["ID"]);
                item["P2295_4_63"] = context.Request.Form["LogisticsName"];
                item["P2295_4_65"] = context.Request.Form["WaybillNo"];
                item["P2295_4_66"] = context.Request.Form["Waybill"];
                // An empty or missing DeliverTime means the server's current local time. Anything
                // else must parse with Convert.ToDateTime, or the request throws.
                item["P2295_4_61"] = string.IsNullOrEmpty(context.Request.Form["DeliverTime"]) ? DateTime.Now : Convert.ToDateTime(context.Request.Form["DeliverTime"]);
                item["P2295_4_62"] = context.Request.Form["DeliverMemo"];
                this.Deliver(id, item);
            }
            else if (operation == "ConfirmReceive")
            {
                // As with Deliver, the confirming user is taken from Manager.User. An empty
                // ConfirmReceiveTime falls back to DateTime.Now.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, Object> item = new Dictionary<string, Object>();
                item["P2295_4_67"] = this.Manager.User["Name"];
                item["P2295_4_68"] = new Guid(this.Manager.User["ID"]);
                item["P2295_4_69"] = string.IsNullOrEmpty(context.Request.Form["ConfirmReceiveTime"]) ? DateTime.Now : Convert.ToDateTime(context.Request.Form["ConfirmReceiveTime"]);
                this.ConfirmReceive(id, item);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return ret;
        }

        /// <summary>
        /// Reads Operation from the current request, not from a parameter, and accepts only
        /// UploadWaybill.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadWaybill") this.UploadWaybill(fieldName, ref uploadFile, isLast);
            else throw new Exception("lang_header_param");
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// An integer ID is first turned into a Guid for the rights check. A Guid ID goes to
        /// ValidateRight directly.
        /// </summary>
        public Dictionary<string, Object> Get(Object id)
        {
            if (this.CheckRight)
            {
                Guid guid = id is Guid ? (Guid)id : this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, Object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty P2295_4_45 gets a new Guid. A string value is parsed, and a
            // malformed value throws FormatException.
            if (!item.ContainsKey("P2295_4_45") || item["P2295_4_45"].ToString() == string.Empty) item["P2295_4_45"] = Guid.NewGuid();
            else if (!(item["P2295_4_45"] is Guid)) item["P2295_4_45"] = new Guid(item["P2295_4_45"].ToString());
            // P2295_4_49 (the posted WarehouseID) must be present and a valid Guid, or Add throws
            // before anything is stored.
            if (!(item["P2295_4_49"] is Guid)) item["P2295_4_49"] = new Guid(item["P2295_4_49"].ToString());
            // P2295_4_53 is optional, but when present it is always parsed from its string form,
            // so an empty string throws.
            if (item.ContainsKey("P2295_4_53")) item["P2295_4_53"] = new Guid(item["P2295_4_53"].ToString());
            // The creator's name and ID are stamped only when a user is logged in. Without one,
            // those keys are left unset.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P2295_4_78"] = user["Name"];
                item["P2295_4_79"] = new Guid(user["ID"]);
            }
            // ExecuteService never sends P2295_4_80, so requests always record the current time.
            // Direct callers may pass any value that Convert.ToDateTime accepts.
            if (item.ContainsKey("P2295_4_80")) item["P2295_4_80"] = Convert.ToDateTime(item["P2295_4_80"]);
            else item["P2295_4_80"] = DateTime.Now;
            this.Dal.Add(item);
            return (Guid)item["P2295_4_45"];
        }

        public void Modify(int id, Dictionary<string, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Guid conversion mirrors Add, so the data layer receives the same types on insert and
            // update. Other fields stay strings.
            if (changes.ContainsKey("P2295_4_45") && !(changes["P2295_4_45"] is Guid)) changes["P2295_4_45"] = new Guid(changes["P2295_4_45"].ToString());
            if (changes.ContainsKey("P2295_4_53")) changes["P2295_4_53"] = new Guid(changes["P2295_4_53"].ToString());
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

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Forwards the condition with no ValidateRight step.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        public void Deliver(int id, Dictionary<string, Object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Deliver", guid);
            }
            this.Dal.Deliver(id, data);
        }

        public void ConfirmReceive(int id, Dictionary<string, Object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("ConfirmReceive", guid);
            }
            // The value 3 is written into P2295_4_58 in the same Modify call as the receiver
            // fields, so both are applied together.
            data["P2295_4_58"] = 3;
            this.Dal.Modify(id, data);
        }

        /// <summary>
        /// Called in two phases that share uploadFile by ref. When isLast is false, the method only
        /// picks the target path. When isLast is true, uploadFile is the stored path, and the
        /// method records it on the record named by the query-string ID.
        /// </summary>
        public void UploadWaybill(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadWaybill", Guid.Empty);
            }

            System.Web.HttpRequest Request = System.Web.HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);

            if (!isLast)
            {
                string dataPath = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                dataPath += "waybill/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(dataPath));
                // When UploadFileNameBySystem is true, "scan.pdf" for ID 12 becomes dataPath +
                // "waybill/12_" + a yyyyMMddHHmmss timestamp + ".pdf". A missing flag reads as
                // false, so the client's own file name (without its folders) is kept.
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"])) uploadFile = dataPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else uploadFile = dataPath + Path.GetFileName(uploadFile);
            }
            else
            {
                Dictionary<string, object> stockOut = this.Dal.Get(id);
                string waybill = stockOut["P2295_4_66"].ToString();
                // The previous waybill file is removed only when it differs from the new path
                // (ignoring case), is a rooted site path starting with "/", and still exists. This
                // means re-uploading the same name never deletes the new file.
                if (!waybill.Equals(uploadFile, System.StringComparison.InvariantCultureIgnoreCase) && waybill.StartsWith("/") && File.Exists(this.Manager.MapPath(waybill))) File.Delete(this.Manager.MapPath(waybill));
                Dictionary<string, Object> changes = new Dictionary<string, object>();
                changes["P2295_4_66"] = uploadFile;
                this.Dal.Modify(id, changes);
            }
        }

        /// <summary>
        /// Same cast-through-object pattern as the nested Detail class, but to the stock-out data
        /// interface, which also offers Deliver, BeginWork and EndWork.
        /// </summary>
        private ElleRex.WarehouseModule.Dal.IStockOut Dal
        {
            get
            {
                return (ElleRex.WarehouseModule.Dal.IStockOut)(object)this.DalBase;
            }
        }
    }
}
