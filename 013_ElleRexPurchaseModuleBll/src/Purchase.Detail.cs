/*
 * Turns posted form fields into a row dictionary keyed by column codes and hands it to a
 * data-access object obtained by casting DalBase, with optional rights checks along the way.
 * ExecuteService reads the Operation query parameter and routes to Add, Modify, Delete, List or
 * GetInnerIDFromGuid, and throws for any other value. Each operation on an existing row first
 * resolves its integer id to a Guid so ValidateRight can be called with it, but only while
 * CheckRight is set. Add is the only step that converts values: it fills or parses the Guid keys
 * before the insert and returns the Guid it stored.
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
		/// Nested in Purchase; its four constructor arguments are forwarded unchanged to the base
		/// class.
		/// </summary>
		public class Detail:CalbeRio.DbObjectBase,ElleRex.PurchaseModule.Purchase.IDetail
		{
		    public Detail(int instanceID, string lang, bool checkRight, string database)
			    : base(instanceID, lang, checkRight, database)
		    {
		    }

	        /// <summary>
	        /// The cast runs on every read, so if DalBase holds an object of another type the
	        /// failure is an InvalidCastException at first use, not at construction.
	        /// </summary>
	        private ElleRex.PurchaseModule.Dal.Purchase.IDetail Dal
			{
				get
				{
			        return (ElleRex.PurchaseModule.Dal.Purchase.IDetail)base.DalBase;
				}
			}

	
        /// <summary>
        /// The result depends on the branch taken: a Guid for Add, a DataTable for List, an int for
        /// GetInnerIDFromGuid, and null for Modify and Delete.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            
			if (operation == "Add")
			{
			    System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// A field missing from the form reads as null and is left out of rowData, while an
				// empty string is kept, so only fields the client posted reach the data layer.
				tmp = context.Request.Form["PurchaseID"];
				if (tmp != null) rowData["P2175_9_140"] = tmp;
				tmp = context.Request.Form["GoodsName"];
				if (tmp != null) rowData["P2175_9_141"] = tmp;
				tmp = context.Request.Form["GoodsNo"];
				if (tmp != null) rowData["P2175_9_142"] = tmp;
				tmp = context.Request.Form["GoodsBarCode"];
				if (tmp != null) rowData["P2175_9_143"] = tmp;
				tmp = context.Request.Form["GoodsSpec"];
				if (tmp != null) rowData["P2175_9_144"] = tmp;
				tmp = context.Request.Form["Price"];
				if (tmp != null) rowData["P2175_9_145"] = tmp;
				tmp = context.Request.Form["Amount"];
				if (tmp != null) rowData["P2175_9_146"] = tmp;
			
			    // Add reads P2175_9_140 without checking for it, so a request with no PurchaseID
			    // field fails there with KeyNotFoundException before anything is stored.
			    obj = this.Add(rowData);
			}
			else if (operation == "Modify")
			{
				// The row is chosen by the integer ID in the query string; the posted fields only
				// form the change set and are passed on as strings.
				int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
				System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				tmp = context.Request.Form["PurchaseID"];
				if (tmp != null) rowData["P2175_9_140"] = tmp;
				tmp = context.Request.Form["GoodsName"];
				if (tmp != null) rowData["P2175_9_141"] = tmp;
				tmp = context.Request.Form["GoodsNo"];
				if (tmp != null) rowData["P2175_9_142"] = tmp;
				tmp = context.Request.Form["GoodsBarCode"];
				if (tmp != null) rowData["P2175_9_143"] = tmp;
				tmp = context.Request.Form["GoodsSpec"];
				if (tmp != null) rowData["P2175_9_144"] = tmp;
				tmp = context.Request.Form["Price"];
				if (tmp != null) rowData["P2175_9_145"] = tmp;
				tmp = context.Request.Form["Amount"];
				if (tmp != null) rowData["P2175_9_146"] = tmp;
			
				this.Modify(id, rowData);
			}
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // ID may list several ids joined by '|'; for example "4|7|" deletes row 4, then
                // row 7, and skips the empty piece after the last bar.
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
                // When Page or PageSize is absent, -1 is passed to List as it is; Condition and
                // Sort may reach List as null.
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
                // The ID must be in a form the Guid constructor accepts, otherwise FormatException
                // is thrown.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                obj = this.GetInnerIDFromGuid(id);
            }
            
            else
            {
                // Any Operation value not matched above, including a missing one, ends here.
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
            // An id that is already a Guid is used directly and any other id is translated by the
            // Dal, so ValidateRight always receives a Guid, while Dal.Get still gets the original
            // id.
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
                // No row exists yet, so the check is made with Guid.Empty instead of a row Guid.
                this.ValidateRight("Add", Guid.Empty);
            }
			
            // A missing or empty P2175_9_138 gets a new Guid and a string value is parsed, so
            // after this block the key always holds a Guid; a malformed string throws
            // FormatException.
            if (!item.ContainsKey("P2175_9_138") || item["P2175_9_138"].ToString() == string.Empty)
                item["P2175_9_138"] = Guid.NewGuid();
            else
            {
                if (!(item["P2175_9_138"] is Guid))
                    item["P2175_9_138"] = new Guid(item["P2175_9_138"].ToString());
            }
		    // The PurchaseID text posted by ExecuteService becomes a Guid here.
		    if (!(item["P2175_9_140"] is Guid))
                item["P2175_9_140"] = new Guid(item["P2175_9_140"].ToString());
			
			this.Dal.Add(item);
			
			
			// The cast cannot fail, because the block above always leaves a Guid under this key.
			return (System.Guid)item["P2175_9_138"];
        }

        /// <summary>
        /// Unlike Add, the changes are passed through with no Guid conversion.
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
        /// No rights check is made here, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
	}
    }
}
