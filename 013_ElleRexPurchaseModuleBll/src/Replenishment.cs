/*
 * Serves header records and their line items both to HTTP callers and to other code, using one set
 * of business methods. ExecuteService reads the Operation query value and copies posted form
 * fields into a dictionary keyed by column names. It then calls Add, Modify, Delete, List or one
 * of the ID lookups. When CheckRight is set, each of those methods first runs ValidateRight. It
 * then turns posted strings into Guid, DBNull or DateTime values in place and hands the dictionary
 * to the data-layer object cast from DalBase. The nested Detail class repeats this for line items,
 * which point to their header through the GUID posted as ReplenishmentID.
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
using ElleRex.PurchaseModule.Replenishment;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// Header business object. CheckRight, ValidateRight, Manager, InstanceID, Lang and DalBase are
	/// inherited from DbObjectBase and used by every method below.
	/// </summary>
	public class Replenishment : DbObjectBase, IReplenishment
	{
		/// <summary>
		/// All four arguments go to the base constructor unchanged; nothing else is set up here.
		/// </summary>
		public Replenishment(int instanceID,string lang,bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
		{}
		//	调用代理对象的方法来实现业务逻辑
		public override object ExecuteService(HttpContext context)
		{
			object obj = null;
			// The operation name is matched exactly and case-sensitively. A missing Operation
			// value is null, matches no branch and reaches the final throw.
			string operation=context.Request.QueryString["Operation"];
			
			#region "Add"
			if(operation=="Add")
			{
				// Only form fields that were actually posted become keys. Add therefore sees just
				// what the client sent and generates the GUID key itself when ID is absent or
				// empty.
				Dictionary<string,object> item=new Dictionary<string,object>();
                string s = null;
				s=context.Request.Form["ID"];
				if(s != null)item["P2175_6_52"]=s;
                s = context.Request.Form["No"];
                if (s != null) item["P2175_6_287"] = s;
                s = context.Request.Form["From"];
                if (s != null) item["P2175_6_54"] = s;
                s = context.Request.Form["WarehouseName"];
                if (s != null) item["P2175_6_55"] = s;
                s = context.Request.Form["WarehouseID"];
                if (s != null) item["P2175_6_56"] = s;
                s = context.Request.Form["ShopName"];
                if (s != null) item["P2175_6_57"] = s;
                s = context.Request.Form["ShopID"];
                if (s != null) item["P2175_6_58"] = s;
                s = context.Request.Form["Memo"];
                if (s != null) item["P2175_6_65"] = s;

				// Add returns the stored GUID key, which becomes the response value.
				obj=this.Add(item);
			}
			#endregion
			#region "Modify"
			else if(operation=="Modify")
			{
				// The row to change is chosen by the integer ID in the query string.
				// Convert.ToInt32 turns a missing value into 0. A posted ID form field, by
				// contrast, is treated as a change to the GUID column.
				int id=Convert.ToInt32(context.Request.QueryString["ID"]);
				// Fields that were not posted are left out of changes, so only posted values reach
				// Modify.
				Dictionary<string,object> changes=new Dictionary<string,object>();

                string s = null;
				s=context.Request.Form["ID"];
				if(s != null)changes["P2175_6_52"]=s;
                s = context.Request.Form["No"];
                if (s != null) changes["P2175_6_287"] = s;
                s = context.Request.Form["From"];
                if (s != null) changes["P2175_6_54"] = s;
                s = context.Request.Form["WarehouseName"];
                if (s != null) changes["P2175_6_55"] = s;
                s = context.Request.Form["WarehouseID"];
                if (s != null) changes["P2175_6_56"] = s;
                s = context.Request.Form["ShopName"];
                if (s != null) changes["P2175_6_57"] = s;
                s = context.Request.Form["ShopID"];
                if (s != null) changes["P2175_6_58"] = s;
                s = context.Request.Form["Memo"];
                if (s != null) changes["P2175_6_65"] = s;
				// Modify returns nothing, so obj stays null for this operation.
				this.Modify(id,changes);
			}
			#endregion
			#region "Delete"
			else if(operation=="Delete")
			{
				string ids = context.Request.QueryString["ID"];
                // ID holds integer IDs joined by '|'. For example, "4||9|" splits into "4", "",
                // "9" and "", and only 4 and 9 are deleted. A missing ID leaves ids null, so Split
                // throws.
                string[] items = ids.Split('|');
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                        continue;
                    // The test uses the array index, not the number of deletes done so far. For
                    // "|4", the unit of work is therefore restarted before the first real delete.
                    // After that, EndWork closes the previous unit and BeginWork opens a new one,
                    // with string.Empty as the database argument.
                    if (i > 0)
                    {
                        //每个Delete可能带来多个级联删除，为避免同步错误，每个Delete还是一个单独的事务比较好
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }
                    // A non-numeric piece throws FormatException and ends the loop; IDs after it
                    // are not processed.
                    this.Delete(Convert.ToInt32(items[i]));
                } 

			}
			#endregion
			#region "List"
			else if(operation=="List")
			{
				string s=null;
				// Page and PageSize fall back to -1 when absent, and that value goes to the data
				// layer as is. A non-numeric value throws FormatException.
				int page=-1;
				s=context.Request.QueryString["Page"];
				if(s != null)page=Convert.ToInt32(s);
				int pageSize=-1;
				s=context.Request.QueryString["PageSize"];
				if(s != null)pageSize=Convert.ToInt32(s);

				// Condition and Sort pass through unchanged and are null when not supplied.
				string condition=context.Request.QueryString["Condition"];
				string sort=context.Request.QueryString["Sort"];
				
				obj = this.List(page,pageSize,condition,sort);
			}
			#endregion
			#region "GetInnerIDFromGuid"
			else if(operation=="GetInnerIDFromGuid")
			{
				// new Guid throws on a missing or badly formed ID, so the lookup runs only on a
				// parsable value.
				Guid guid=new Guid(context.Request.QueryString["ID"]);
				obj = this.GetInnerIDFromGuid(guid);
			}
			#endregion
			#region "GetGuidFromInnerID"
			else if(operation=="GetGuidFromInnerID")
			{
				// Convert.ToInt32 maps a missing ID to 0, which is then looked up like any other
				// ID.
				int id=Convert.ToInt32(context.Request.QueryString["ID"]);
				obj = this.GetGuidFromInnerID(id);
			}
			#endregion
			#region Unknown operation
			else
				throw new Exception("lang_header_param");
			#endregion
			
			// obj is the Guid from Add, the DataTable from List or the looked-up ID, and null
			// after Modify or Delete.
			return obj;
		}
		
#region IReplenishment 成员
		/// <summary>
		/// Maps between the GUID key and the integer inner ID through the data layer, with no
		/// rights check. Get, Modify and Delete use the reverse mapping to find the GUID that
		/// ValidateRight needs.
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
        /// Accepts either kind of ID. A Guid is used directly for the rights check, and anything
        /// else is first resolved through the data layer. Dal.Get receives the original id, not the
        /// resolved guid.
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
        /// The Add right is checked against Guid.Empty because no key exists yet. The caller's
        /// dictionary is then changed in place, so after the call it holds the same Guid, DBNull
        /// and DateTime values the data layer received.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty key gets a fresh Guid. Any other non-Guid value is parsed, and
            // parsing throws FormatException if the value is not a GUID. Either way the cast in
            // the return statement succeeds.
            if (!item.ContainsKey("P2175_6_52") || item["P2175_6_52"].ToString() == string.Empty)
                item["P2175_6_52"] = Guid.NewGuid();
            else if(!(item["P2175_6_52"] is Guid))
                item["P2175_6_52"] = new Guid(item["P2175_6_52"].ToString());
            //有些列不允许为Guid.Empty，而应该为null
            if (item.ContainsKey("P2175_6_56"))
            {
	            // Both an empty string and the string form of Guid.Empty are stored as DBNull, and
	            // any other value must parse as a GUID. Absent keys are not added.
	            string value=item["P2175_6_56"].ToString();
	            if (value == string.Empty || value == Guid.Empty.ToString())
	                item["P2175_6_56"] = System.DBNull.Value;
	            else
	                item["P2175_6_56"] = new Guid(value);
            }
            
            //有些列不允许为Guid.Empty，而应该为null
            if (item.ContainsKey("P2175_6_58"))
            {
	            // The shop column follows the same empty-or-Guid.Empty-to-DBNull rule as the
	            // warehouse column.
	            string value=item["P2175_6_58"].ToString();
	            if (value == string.Empty || value == Guid.Empty.ToString())
	                item["P2175_6_58"] = System.DBNull.Value;
	            else
	                item["P2175_6_58"] = new Guid(value);
            }
            

            // With a user attached to Manager, the creator name and ID columns are overwritten
            // from that user, replacing whatever the caller supplied. User["ID"] must parse as a
            // GUID. With no user, these keys are left as given.
            if (this.Manager.User != null)
            {
                //自动记录创建名称和创建人，这样在工作流等模块就不必每次都去取相关基础数据了
                item["P2175_6_59"] = this.Manager.User["Name"];
                item["P2175_6_60"] = new Guid(this.Manager.User["ID"]);
            }
            
            // ExecuteService never posts this key, so records added over HTTP get DateTime.Now.
            // Other callers may pass a DateTime or a string that Convert.ToDateTime accepts.
            if (!item.ContainsKey("P2175_6_61"))
                item["P2175_6_61"] = DateTime.Now;
            else
                item["P2175_6_61"] = Convert.ToDateTime(item["P2175_6_61"]);

            
            this.Dal.Add(item);
        
            return (Guid)item["P2175_6_52"];
        }
        /// <summary>
        /// The rights check uses the GUID of the row found by its inner ID. The same GUID and
        /// DBNull conversions as in Add follow, but no key is generated and no creator or time is
        /// stamped.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid;
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Only a supplied key is converted. Unlike in Add, an empty value is not replaced and
            // makes new Guid throw FormatException.
            if (changes.ContainsKey("P2175_6_52") && !(changes["P2175_6_52"] is Guid))
                changes["P2175_6_52"] = new Guid(changes["P2175_6_52"].ToString());
            //有些列不允许为Guid.Empty，而应该为null
            if (changes.ContainsKey("P2175_6_56"))
            {
	            string value=changes["P2175_6_56"].ToString();
	            if (value == string.Empty || value == Guid.Empty.ToString())
	                changes["P2175_6_56"] = System.DBNull.Value;
	            else
	                changes["P2175_6_56"] = new Guid(value);
            }
            //有些列不允许为Guid.Empty，而应该为null
            if (changes.ContainsKey("P2175_6_58"))
            {
	            string value=changes["P2175_6_58"].ToString();
	            if (value == string.Empty || value == Guid.Empty.ToString())
	                changes["P2175_6_58"] = System.DBNull.Value;
	            else
	                changes["P2175_6_58"] = new Guid(value);
            }
            
            this.Dal.Modify(id, changes);
        }
        /// <summary>
        /// Rights are checked on the GUID resolved from the inner ID, and the row is then deleted
        /// by that inner ID.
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
        /// Read access is checked once for the whole query rather than per returned row.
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
        /// Returns the data layer's count for condition; no ValidateRight call is made here.
        /// </summary>
        public int GetRecordCount(string condition)
        {
           return this.Dal.GetRecordCount(condition);
        }

		#endregion
		
		#region 私有成员
		/// <summary>
		/// Every data call goes through this cast of DalBase to the header data interface. If
		/// DalBase holds another type, the first call throws InvalidCastException.
		/// </summary>
		private ElleRex.PurchaseModule.Dal.IReplenishment Dal
		{
			get{return (ElleRex.PurchaseModule.Dal.IReplenishment)this.DalBase;}
		}
		#endregion
		
		#region CalbeRio.IObject 成员
		/// <summary>
		/// Explicit IObject member that reads and writes the inherited Manager, so code that sets
		/// it through IObject supplies the user that Add stamps.
		/// </summary>
		CalbeRio.IManager CalbeRio.IObject.Manager
		{
			get{return this.Manager;}
			set{this.Manager=value;}
		}
		#endregion

        /// <summary>
        /// Line-item business object with the same dispatch and rights pattern. Add links each item
        /// to a header through the ReplenishmentID GUID and stamps no creator or time.
        /// </summary>
        public class Detail : DbObjectBase, IDetail
        {
            public Detail(int instanceID,string lang,bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {}
            //	调用代理对象的方法来实现业务逻辑
            public override object ExecuteService(HttpContext context)
            {
                object obj = null;
                // Accepted operations are Add, Modify, Delete, List and GetInnerIDFromGuid; any
                // other value, GetGuidFromInnerID included, reaches the throw.
                string operation=context.Request.QueryString["Operation"];
                
                #region "Add"
                if(operation=="Add")
                {
                    Dictionary<string,object> item=new Dictionary<string,object>();
                    string s = null;
                    // ReplenishmentID maps to the link column, which Add requires and parses as a
                    // GUID. Amount stays the posted text, because no numeric conversion happens
                    // here.
                    s=context.Request.Form["ReplenishmentID"];
                    if(s != null)item["P2175_7_69"]=s;
                    s = context.Request.Form["GoodsName"];
                    if (s != null) item["P2175_7_70"] = s;
                    s = context.Request.Form["GoodsNo"];
                    if (s != null) item["P2175_7_71"] = s;
                    s = context.Request.Form["GoodsBarCode"];
                    if (s != null) item["P2175_7_72"] = s;
                    s = context.Request.Form["GoodsSpec"];
                    if (s != null) item["P2175_7_73"] = s;
                    s = context.Request.Form["Amount"];
                    if (s != null) item["P2175_7_74"] = s;
                    s = context.Request.Form["Memo"];
                    if (s != null) item["P2175_7_75"] = s;

                    obj=this.Add(item);
                }
                #endregion
                #region "Modify"
                else if(operation=="Modify")
                {
                    int id=Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string,object> changes=new Dictionary<string,object>();

                    string s = null;
                    // This field list has neither ReplenishmentID nor the item's own ID, so a
                    // Modify request cannot reassign an item to another header.
                    s=context.Request.Form["GoodsName"];
                    if (s != null) changes["P2175_7_70"] = s;
                    s = context.Request.Form["GoodsNo"];
                    if (s != null) changes["P2175_7_71"] = s;
                    s = context.Request.Form["GoodsBarCode"];
                    if (s != null) changes["P2175_7_72"] = s;
                    s = context.Request.Form["GoodsSpec"];
                    if (s != null) changes["P2175_7_73"] = s;
                    s = context.Request.Form["Amount"];
                    if (s != null) changes["P2175_7_74"] = s;
                    s = context.Request.Form["Memo"];
                    if (s != null) changes["P2175_7_75"] = s;
                    this.Modify(id,changes);
                }
                #endregion
                #region "Delete"
                else if(operation=="Delete")
                {
                    string ids = context.Request.QueryString["ID"];
                    // IDs are '|'-separated and empty pieces are skipped, as in the header. No
                    // EndWork/BeginWork pair runs between items, so all of them are deleted in the
                    // unit of work already open.
                    string[] items = ids.Split('|');
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (string.IsNullOrEmpty(items[i]))
                            continue;
                        this.Delete(Convert.ToInt32(items[i]));
                    } 

                }
                #endregion
                #region "List"
                else if(operation=="List")
                {
                    string s=null;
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
                #region Unknown operation
                else
                    throw new Exception("lang_header_param");
                #endregion
                
                return obj;
            }
            
        #region IDetail 成员
            /// <summary>
            /// Maps between GUID and inner ID through the item data layer, with no rights check.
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
            /// Resolves the GUID for the rights check in the same way as the header's Get, then
            /// reads by the original id.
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
            /// The key column follows the header's rule: generate it when missing or empty,
            /// otherwise parse it. The link column is read with the indexer. An item without it
            /// throws KeyNotFoundException, and an empty or malformed value throws FormatException.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P2175_7_67") || item["P2175_7_67"].ToString() == string.Empty)
                    item["P2175_7_67"] = Guid.NewGuid();
                else if(!(item["P2175_7_67"] is Guid))
                    item["P2175_7_67"] = new Guid(item["P2175_7_67"].ToString());

                if (!(item["P2175_7_69"] is Guid))
                    item["P2175_7_69"] = new Guid(item["P2175_7_69"].ToString());

                this.Dal.Add(item);
            
                return (Guid)item["P2175_7_67"];
            }
            /// <summary>
            /// Changes reach the data layer as given. No GUID conversion happens, so values arrive
            /// as posted strings.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight)
                {
                    Guid guid;
                    guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Modify", guid);
                }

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
            /// Casts DalBase to the item data interface; another type there makes the first call
            /// throw InvalidCastException.
            /// </summary>
            private ElleRex.PurchaseModule.Dal.Replenishment.IDetail Dal
            {
                get{return (ElleRex.PurchaseModule.Dal.Replenishment.IDetail)this.DalBase;}
            }
            #endregion
            
            #region CalbeRio.IObject 成员
            /// <summary>
            /// Explicit IObject member forwarding to the inherited Manager.
            /// </summary>
            CalbeRio.IManager CalbeRio.IObject.Manager
            {
                get{return this.Manager;}
                set{this.Manager=value;}
            }
            #endregion
        }
		
	}
}
