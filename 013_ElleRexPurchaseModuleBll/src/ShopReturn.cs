/*
 * Handles single-table records with no line items, using the same dispatch pattern: ExecuteService
 * maps the Operation query value and posted form fields onto Add, Modify, Delete, List and the ID
 * lookups. When CheckRight is set, each method runs ValidateRight first. It then turns the key,
 * warehouse, shop and logistics values into Guid or DBNull and passes the dictionary to the
 * data-layer object cast from DalBase. Add also stamps the current user and a creation time, while
 * Modify converts only the key column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Transactions;

using Microsoft.Win32;

using CalbeRio;
using CalbeRio.UserModule.Interface;
using ElleRex.PurchaseModule;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// CheckRight, ValidateRight, Manager and DalBase are inherited from DbObjectBase.
	/// </summary>
	public class ShopReturn : DbObjectBase, IShopReturn
	{
		public ShopReturn(int instanceID,string lang,bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
		{}
		//	调用代理对象的方法来实现业务逻辑
		public override object ExecuteService(HttpContext context)
		{
			object obj = null;
			// The operation name is matched exactly; a missing value falls through to the throw.
			string operation=context.Request.QueryString["Operation"];
			
			#region "Add"
			if(operation=="Add")
			{
				// Only posted fields become keys. Add requires WarehouseID and ShopID, while
				// LogisticsID may be blank and is stored as DBNull.
				Dictionary<string,object> item=new Dictionary<string,object>();
                string s = null;
				s=context.Request.Form["ID"];
				if(s != null)item["P2175_13_176"]=s;
                s = context.Request.Form["No"];
                if (s != null) item["P2175_13_178"] = s;
                s = context.Request.Form["WarehouseName"];
                if (s != null) item["P2175_13_179"] = s;
                s = context.Request.Form["WarehouseID"];
                if (s != null) item["P2175_13_180"] = s;
                s = context.Request.Form["ShopName"];
                if (s != null) item["P2175_13_181"] = s;
                s = context.Request.Form["ShopID"];
                if (s != null) item["P2175_13_182"] = s;
                s = context.Request.Form["Reason"];
                if (s != null) item["P2175_13_189"] = s;
                s = context.Request.Form["LogisticsName"];
                if (s != null) item["P2175_13_190"] = s;
                s = context.Request.Form["LogisticsID"];
                if (s != null) item["P2175_13_191"] = s;
                s = context.Request.Form["WaybillNo"];
                if (s != null) item["P2175_13_192"] = s;
                s = context.Request.Form["Waybill"];
                if (s != null) item["P2175_13_193"] = s;

				// The response is the GUID key that Add stored.
				obj=this.Add(item);
			}
			#endregion
			#region "Modify"
			else if(operation=="Modify")
			{
				// The row is chosen by the query-string ID, with a missing value read as 0. A
				// posted ID form field becomes a change to the GUID column.
				int id=Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string,object> changes=new Dictionary<string,object>();

                // Posted WarehouseID, ShopID and LogisticsID reach the data layer as strings,
                // since Modify converts only the ID column.
                string s = null;
				s=context.Request.Form["ID"];
				if(s != null)changes["P2175_13_176"]=s;
                s = context.Request.Form["No"];
                if (s != null) changes["P2175_13_178"] = s;
                s = context.Request.Form["WarehouseName"];
                if (s != null) changes["P2175_13_179"] = s;
                s = context.Request.Form["WarehouseID"];
                if (s != null) changes["P2175_13_180"] = s;
                s = context.Request.Form["ShopName"];
                if (s != null) changes["P2175_13_181"] = s;
                s = context.Request.Form["ShopID"];
                if (s != null) changes["P2175_13_182"] = s;
                s = context.Request.Form["Reason"];
                if (s != null) changes["P2175_13_189"] = s;
                s = context.Request.Form["LogisticsName"];
                if (s != null) changes["P2175_13_190"] = s;
                s = context.Request.Form["LogisticsID"];
                if (s != null) changes["P2175_13_191"] = s;
                s = context.Request.Form["WaybillNo"];
                if (s != null) changes["P2175_13_192"] = s;
                s = context.Request.Form["Waybill"];
                if (s != null) changes["P2175_13_193"] = s;
				this.Modify(id,changes);
			}
			#endregion
			#region "Delete"
			else if(operation=="Delete")
			{
				string ids = context.Request.QueryString["ID"];
                // IDs are joined by '|', and empty pieces such as those from "3||5" are skipped. A
                // missing ID makes Split throw.
                string[] items = ids.Split('|');
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                        continue;
                    // The restart depends on the array index, so a leading '|' restarts the unit
                    // of work before the first real delete. After that, every delete runs in its
                    // own unit of work.
                    if (i > 0)
                    {
                        //每个Delete可能带来多个级联删除，为避免同步错误，每个Delete还是一个单独的事务比较好
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }
                    this.Delete(Convert.ToInt32(items[i]));
                } 

			}
			#endregion
			#region "List"
			else if(operation=="List")
			{
				string s=null;
				// Page and PageSize fall back to -1 when absent and are passed on unchanged.
				int page=-1;
				s=context.Request.QueryString["Page"];
				if(s != null)page=Convert.ToInt32(s);
				int pageSize=-1;
				s=context.Request.QueryString["PageSize"];
				if(s != null)pageSize=Convert.ToInt32(s);

				string condition=context.Request.QueryString["Condition"];
				string sort=context.Request.QueryString["Sort"];
				
				obj = this.List(page,pageSize,condition,sort);
			}
			#endregion
			#region "GetInnerIDFromGuid"
			else if(operation=="GetInnerIDFromGuid")
			{
				// new Guid throws on a missing or malformed ID.
				Guid guid=new Guid(context.Request.QueryString["ID"]);
				obj = this.GetInnerIDFromGuid(guid);
			}
			#endregion
			#region "GetGuidFromInnerID"
			else if(operation=="GetGuidFromInnerID")
			{
				// A missing ID becomes 0 through Convert.ToInt32.
				int id=Convert.ToInt32(context.Request.QueryString["ID"]);
				obj = this.GetGuidFromInnerID(id);
			}
			#endregion
			#region Unknown operation
			else
				throw new Exception("lang_header_param");
			#endregion
			
			// Holds the Guid from Add, the DataTable from List or a looked-up ID, and null after
			// Modify or Delete.
			return obj;
		}
		
#region IShopReturn 成员
		/// <summary>
		/// Maps between GUID key and inner ID with no rights check; Get, Modify and Delete use the
		/// reverse mapping before ValidateRight.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

        /// <summary>
        /// A Guid id is checked directly, and any other id is first resolved to its GUID. Dal.Get
        /// still receives the original id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = this.Dal.GetGuidFromInnerID(id);

                this.ValidateRight("Get", guid);
            }
            Dictionary<string, object> d = this.Dal.Get(id);

            return d;
        }
        /// <summary>
        /// The Add right is checked against Guid.Empty. The dictionary is then changed in place,
        /// and its GUID key is returned.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty key gets a fresh Guid. Any other non-Guid value must parse as a
            // GUID.
            if (!item.ContainsKey("P2175_13_176") || item["P2175_13_176"].ToString() == string.Empty)
                item["P2175_13_176"] = Guid.NewGuid();
            else if(!(item["P2175_13_176"] is Guid))
                item["P2175_13_176"] = new Guid(item["P2175_13_176"].ToString());
            // Warehouse and shop IDs are read with the indexer, so Add throws KeyNotFoundException
            // if either is absent. It throws FormatException if either is empty or not a GUID.
            // Unlike the logistics column, these two never become DBNull.
            if (!(item["P2175_13_180"] is Guid))
                item["P2175_13_180"] = new Guid(item["P2175_13_180"].ToString());
            if (!(item["P2175_13_182"] is Guid))
                item["P2175_13_182"] = new Guid(item["P2175_13_182"].ToString());
            //有些列不允许为Guid.Empty，而应该为null
            if (item.ContainsKey("P2175_13_191"))
            {
	            // Either an empty string or the string form of Guid.Empty becomes DBNull, and any
	            // other value must parse as a GUID.
	            string value=item["P2175_13_191"].ToString();
	            if (value == string.Empty || value == Guid.Empty.ToString())
	                item["P2175_13_191"] = System.DBNull.Value;
	            else
	                item["P2175_13_191"] = new Guid(value);
            }
            

            // With a user on Manager, the creator name and ID columns are overwritten from that
            // user, and User["ID"] must parse as a GUID.
            if (this.Manager.User != null)
            {
                //自动记录创建名称和创建人，这样在工作流等模块就不必每次都去取相关基础数据了
                item["P2175_13_183"] = this.Manager.User["Name"];
                item["P2175_13_184"] = new Guid(this.Manager.User["ID"]);
            }
            
            // ExecuteService never posts this key, so records added over HTTP get DateTime.Now.
            // Other callers may pass a value that Convert.ToDateTime accepts.
            if (!item.ContainsKey("P2175_13_185"))
                item["P2175_13_185"] = DateTime.Now;
            else
                item["P2175_13_185"] = Convert.ToDateTime(item["P2175_13_185"]);

            
            this.Dal.Add(item);
        
            return (Guid)item["P2175_13_176"];
        }
        /// <summary>
        /// The rights check uses the GUID resolved from the inner ID. Only the key column is
        /// converted, with no DBNull mapping.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid;
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Only a supplied key is parsed; an empty value makes new Guid throw FormatException.
            if (changes.ContainsKey("P2175_13_176") && !(changes["P2175_13_176"] is Guid))
                changes["P2175_13_176"] = new Guid(changes["P2175_13_176"].ToString());
            
            this.Dal.Modify(id, changes);
        }
        /// <summary>
        /// The rights check on the resolved GUID comes before the delete by inner ID.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }
        /// <summary>
        /// Read access is checked once with Guid.Empty for the whole query.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            //不管读写，都需要验证读权限
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);	//检查对ID节点的读权限
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }
        
        /// <summary>
        /// Returns the data layer's count for condition without a rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
           return this.Dal.GetRecordCount(condition);
        }

		#endregion
		
		#region 私有成员
		/// <summary>
		/// Casts DalBase to the data interface for these records; another type there makes the
		/// first call throw InvalidCastException.
		/// </summary>
		private ElleRex.PurchaseModule.Dal.IShopReturn Dal
		{
			get{return (ElleRex.PurchaseModule.Dal.IShopReturn)this.DalBase;}
		}
		#endregion
		
		#region CalbeRio.IObject 成员
		/// <summary>
		/// Explicit IObject member forwarding to the inherited Manager that Add reads the user
		/// from.
		/// </summary>
		CalbeRio.IManager CalbeRio.IObject.Manager
		{
			get{return this.Manager;}
			set{this.Manager=value;}
		}
		#endregion
		
	}
}
