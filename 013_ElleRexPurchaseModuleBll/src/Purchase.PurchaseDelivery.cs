/*
 * Handles the delivery records of a purchase and, in a nested Detail class, the lines of each
 * delivery, both in the same pattern: ExecuteService maps form fields to column-coded keys by
 * Operation, and each operation calls ValidateRight when CheckRight is set before delegating to a
 * data-access object cast from DalBase. Delivery.Add also parses its Guid keys, turns an empty
 * optional reference into DBNull, and stamps the current user and a time. Waybill files come in
 * through AliUpload into UploadWaybill, which works in two calls: with isLast false it rewrites
 * uploadFile into a destination path, and with isLast true it stores that path on the row and
 * removes the file it replaces.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using ElleRex.PurchaseModule.Dal.Purchase;

namespace ElleRex.PurchaseModule.Bll
{
    public  partial class Purchase 
    {
		/// <summary>
		/// Nested in Purchase; its own Detail class is nested one level deeper, inside Delivery.
		/// </summary>
		public class Delivery:CalbeRio.DbObjectBase,ElleRex.PurchaseModule.Purchase.IDelivery
		{
		    public Delivery(int instanceID, string lang, bool checkRight, string database)
			    : base(instanceID, lang, checkRight, database)
		    {
		    }

	        /// <summary>
	        /// The cast runs on every read of DalBase; an object of another type fails here with
	        /// InvalidCastException.
	        /// </summary>
	        private ElleRex.PurchaseModule.Dal.Purchase.IDelivery Dal
			{
				get
				{
			        return (ElleRex.PurchaseModule.Dal.Purchase.IDelivery)base.DalBase;
				}
			}

	
        /// <summary>
        /// Returns a Guid for Add, a DataTable for List, an int for GetInnerIDFromGuid, and null
        /// for Modify and Delete.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            
			if (operation == "Add")
			{
			    System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// Absent fields are left out of rowData; PurchaseID is still required, because Add
				// reads P2175_11_157 without checking for it.
				tmp = context.Request.Form["PurchaseID"];
				if (tmp != null) rowData["P2175_11_157"] = tmp;
				tmp = context.Request.Form["IsAll"];
				if (tmp != null) rowData["P2175_11_158"] = tmp;
				tmp = context.Request.Form["LogisticsName"];
				if (tmp != null) rowData["P2175_11_159"] = tmp;
				tmp = context.Request.Form["LogisticsID"];
				if (tmp != null) rowData["P2175_11_160"] = tmp;
				tmp = context.Request.Form["WaybillNo"];
				if (tmp != null) rowData["P2175_11_161"] = tmp;
				tmp = context.Request.Form["Waybill"];
				if (tmp != null) rowData["P2175_11_162"] = tmp;
				tmp = context.Request.Form["DeliverAddress"];
				if (tmp != null) rowData["P2175_11_163"] = tmp;
				tmp = context.Request.Form["DeliverTime"];
				if (tmp != null) rowData["P2175_11_164"] = tmp;
				tmp = context.Request.Form["Memo"];
				if (tmp != null) rowData["P2175_11_168"] = tmp;
			
			    // The Guid returned to the client is the one Add keeps or generates under
			    // P2175_11_155.
			    obj = this.Add(rowData);
			}
			else if (operation == "Modify")
			{
				int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
				System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// Modify takes no PurchaseID, so a delivery cannot be moved to another purchase
				// through this branch, and LogisticsID is passed on as raw text without the DBNull
				// handling Add applies.
				tmp = context.Request.Form["IsAll"];
				if (tmp != null) rowData["P2175_11_158"] = tmp;
				tmp = context.Request.Form["LogisticsName"];
				if (tmp != null) rowData["P2175_11_159"] = tmp;
				tmp = context.Request.Form["LogisticsID"];
				if (tmp != null) rowData["P2175_11_160"] = tmp;
				tmp = context.Request.Form["WaybillNo"];
				if (tmp != null) rowData["P2175_11_161"] = tmp;
				tmp = context.Request.Form["Waybill"];
				if (tmp != null) rowData["P2175_11_162"] = tmp;
				tmp = context.Request.Form["DeliverAddress"];
				if (tmp != null) rowData["P2175_11_163"] = tmp;
				tmp = context.Request.Form["DeliverTime"];
				if (tmp != null) rowData["P2175_11_164"] = tmp;
				tmp = context.Request.Form["Memo"];
				if (tmp != null) rowData["P2175_11_168"] = tmp;
			
				this.Modify(id, rowData);
			}
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // Several ids may be joined by '|'; "3||8" deletes 3 and 8 and skips the empty
                // piece between the bars.
                string[] ids = id.Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					 if (String.IsNullOrEmpty(ids[i])) continue;
				    this.Delete(System.Convert.ToInt32(ids[i]));
				}
            }
            else if (operation == "List")
            {
                string tmp = null;
                // -1 is passed to List when Page or PageSize is missing.
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null) page = System.Convert.ToInt32(tmp);
                int pagesize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null) pagesize = System.Convert.ToInt32(tmp);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                obj = this.List(page, pagesize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The ID must parse as a Guid, otherwise the constructor throws FormatException.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                obj = this.GetInnerIDFromGuid(id);
            }
            
            else
            {
                // Reached for any unmatched or missing Operation.
                throw new System.Exception("lang_header_param");
            }

            return obj;
        }

        /// <summary>
        /// The operation is read from the current request rather than from a parameter, and
        /// UploadWaybill is the only one accepted.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
			
			if (operation == "UploadWaybill")
			{
				this.UploadWaybill(fieldName, ref uploadFile,  isLast);
			}
			else
			{
			    throw new System.Exception("lang_header_param");
			}
        }
        
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            // A Guid id is checked directly, and any other id is first translated to its Guid,
            // while Dal.Get still receives the original id.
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
        
        public System.Guid Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // No row exists before the insert, so Guid.Empty stands in for the row in the
                // check.
                this.ValidateRight("Add", Guid.Empty);
            }
			
            // After this block P2175_11_155 always holds a Guid: a new one when the key is missing
            // or empty, otherwise the parsed value.
            if (!item.ContainsKey("P2175_11_155") || item["P2175_11_155"].ToString() == string.Empty)
                item["P2175_11_155"] = Guid.NewGuid();
            else
            {
                if (!(item["P2175_11_155"] is Guid))
                    item["P2175_11_155"] = new Guid(item["P2175_11_155"].ToString());
            }
		    // The owning purchase reference is mandatory; a missing key throws
		    // KeyNotFoundException and text is parsed to a Guid.
		    if (!(item["P2175_11_157"] is Guid))
                item["P2175_11_157"] = new Guid(item["P2175_11_157"].ToString());
			// LogisticsID is optional: an empty value or the string form of Guid.Empty is stored
			// as DBNull, and anything else is parsed to a Guid.
			if (item.ContainsKey("P2175_11_160"))
			{
				string temp = item["P2175_11_160"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                    item["P2175_11_160"] = DBNull.Value;
                else
                    item["P2175_11_160"] = new Guid(temp);
			}
			// With no current user the two user keys are not set at all; otherwise the user's ID
			// entry must be Guid text.
			System.Collections.Generic.Dictionary<string, string> user = this.Manager.User;
			if (user != null)
			{
				item["P2175_11_165"] = user["Name"];
				item["P2175_11_166"] = new Guid(user["ID"]);
			}
			// ExecuteService never posts this key (DeliverTime goes to P2175_11_164), so requests
			// from it always take DateTime.Now; a supplied value goes through Convert.ToDateTime.
			if (item.ContainsKey("P2175_11_167"))
				item["P2175_11_167"] = System.Convert.ToDateTime(item["P2175_11_167"]);
			else
				item["P2175_11_167"] = DateTime.Now;
			this.Dal.Add(item);
			
			
			// The cast holds because the block above always leaves a Guid under this key.
			return (System.Guid)item["P2175_11_155"];
        }

        /// <summary>
        /// The change set is written as given, with no Guid or DBNull conversion of its values.
        /// </summary>
        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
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
        
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            
            if (this.CheckRight)
            {
				this.ValidateRight("List", Guid.Empty);
            }

            

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching rows without any rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Works in two calls per file. With isLast false, uploadFile is rewritten into a path
        /// under the instance's data folder plus "waybill/". With isLast true, uploadFile is taken
        /// as the final path and saved on the row read from the query string ID.
        /// </summary>
        public void UploadWaybill(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadWaybill", Guid.Empty);
            }

            var context = System.Web.HttpContext.Current.Request;
            // ID is read in both calls; the first only uses it as a file name prefix, the last
            // uses it as the row to update.
            int ID = System.Convert.ToInt32(context.QueryString["ID"]);
            if (!isLast)
            {
                string datapath = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                datapath += "waybill/";
                // The target folder is created before the name is chosen, so the first call leaves
                // the folder in place even if the rest of the upload never happens.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(datapath));
                // Convert.ToBoolean returns false for a missing parameter, so the client's own
                // file name is kept unless UploadFileNameBySystem is sent as true.
                if (System.Convert.ToBoolean(context.QueryString["UploadFileNameBySystem"]))
                {
                    // For ID 12 and a client file scan.pdf this gives the data path +
                    // "waybill/12_" + the 14-digit local timestamp + ".pdf".
                    uploadFile = datapath + ID + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                    uploadFile = datapath + System.IO.Path.GetFileName(uploadFile);
            }
            else
            {
                // Read through the Dal directly, so the Get rights check is not applied here.
                var item = this.Dal.Get(ID);
                string orgpath = item["P2175_11_162"].ToString();
                // The old file is removed only when its path differs from the new one (ignoring
                // case), begins with "/" and exists on disk after MapPath.
                if (!orgpath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && (orgpath.StartsWith("/")) && System.IO.File.Exists(this.Manager.MapPath(orgpath)))
                    System.IO.File.Delete(this.Manager.MapPath(orgpath));
                var data = new System.Collections.Generic.Dictionary<string, object>();
                data["P2175_11_162"] = uploadFile;
                // The path goes under the same key the Waybill form field fills, and the write
                // bypasses the per-row check in this.Modify.
                this.Dal.Modify(ID, data);
            }
        }
		/// <summary>
		/// Lines of a delivery; Add needs both a delivery Guid and a purchase detail Guid, while
		/// Modify can only change Amount.
		/// </summary>
		public class Detail:CalbeRio.DbObjectBase,ElleRex.PurchaseModule.Purchase.Delivery.IDetail
		{
		    public Detail(int instanceID, string lang, bool checkRight, string database)
			    : base(instanceID, lang, checkRight, database)
		    {
		    }

	        /// <summary>
	        /// Cast on every read, to the delivery-detail data-access interface.
	        /// </summary>
	        private ElleRex.PurchaseModule.Dal.Purchase.Delivery.IDetail Dal
			{
				get
				{
			        return (ElleRex.PurchaseModule.Dal.Purchase.Delivery.IDetail)base.DalBase;
				}
			}

	
        /// <summary>
        /// Returns a Guid for Add, a DataTable for List, an int for GetInnerIDFromGuid, and null
        /// otherwise.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            
			if (operation == "Add")
			{
			    System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// PurchaseDeliveryID and PurchaseDetailID must both be posted, because Add reads
				// P2175_12_172 and P2175_12_173 without checking for them.
				tmp = context.Request.Form["PurchaseDeliveryID"];
				if (tmp != null) rowData["P2175_12_172"] = tmp;
				tmp = context.Request.Form["PurchaseDetailID"];
				if (tmp != null) rowData["P2175_12_173"] = tmp;
				tmp = context.Request.Form["Amount"];
				if (tmp != null) rowData["P2175_12_174"] = tmp;
			
			    obj = this.Add(rowData);
			}
			else if (operation == "Modify")
			{
				// Only Amount can be changed; the links to the delivery and the detail stay as
				// they were.
				int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
				System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				tmp = context.Request.Form["Amount"];
				if (tmp != null) rowData["P2175_12_174"] = tmp;
			
				this.Modify(id, rowData);
			}
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // '|' separates several ids; empty pieces are skipped.
                string[] ids = id.Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					 if (String.IsNullOrEmpty(ids[i])) continue;
				    this.Delete(System.Convert.ToInt32(ids[i]));
				}
            }
            else if (operation == "List")
            {
                string tmp = null;
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null) page = System.Convert.ToInt32(tmp);
                int pagesize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null) pagesize = System.Convert.ToInt32(tmp);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                obj = this.List(page, pagesize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid id = new Guid(context.Request.QueryString["ID"]);
                obj = this.GetInnerIDFromGuid(id);
            }
            
            else
            {
                // Reached for any unmatched or missing Operation.
                throw new System.Exception("lang_header_param");
            }

            return obj;
        }
        
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            // A Guid id is used directly for the check; any other id is translated first.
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
        
        public System.Guid Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
			
            // A missing or empty P2175_12_170 gets a new Guid, and text is parsed; this is the
            // value returned after the insert.
            if (!item.ContainsKey("P2175_12_170") || item["P2175_12_170"].ToString() == string.Empty)
                item["P2175_12_170"] = Guid.NewGuid();
            else
            {
                if (!(item["P2175_12_170"] is Guid))
                    item["P2175_12_170"] = new Guid(item["P2175_12_170"].ToString());
            }
		    // Both reference keys must be present; each one held as text is parsed to a Guid
		    // before Dal.Add.
		    if (!(item["P2175_12_172"] is Guid))
                item["P2175_12_172"] = new Guid(item["P2175_12_172"].ToString());
		    if (!(item["P2175_12_173"] is Guid))
                item["P2175_12_173"] = new Guid(item["P2175_12_173"].ToString());
			
			this.Dal.Add(item);
			
			
			return (System.Guid)item["P2175_12_170"];
        }

        /// <summary>
        /// The change set is written as given, with no conversion.
        /// </summary>
        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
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
        
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            
            if (this.CheckRight)
            {
				this.ValidateRight("List", Guid.Empty);
            }

            

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            // No rights check is made here.
            return this.Dal.GetRecordCount(condition);
        }
	}
	}
    }
}
