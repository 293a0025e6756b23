/*
 * Business layer for warehouse-return records, using the same request-to-Dal pattern as the
 * purchase return. ExecuteService dispatches on the Operation query value, copies posted form
 * fields into a column-keyed dictionary, and calls Add, Modify, Delete, List or an ID conversion.
 * Add fills in a Guid key, parses the warehouse link, and stamps the creator and time before the
 * Dal writes; Modify parses only the key. Get, Add, Modify, Delete and List call ValidateRight
 * first when CheckRight is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio;
using ElleRex.PurchaseModule.Dal;

namespace ElleRex.PurchaseModule.Bll
{
	//库房退货
	public class WarehouseReturn : DbObjectBase, IWarehouseReturn
	{
		#region Default
		
		//Constructors
		//--------------------------------------------------------------------
		public WarehouseReturn(Int32 instanceID, String lang, Boolean checkRight, String database) : base(instanceID, lang, checkRight, database) {}
		
        //ExecuteService
		//--------------------------------------------------------------------
		public override object ExecuteService(System.Web.HttpContext context)
		{
			object ret = null;

			String operation = context.Request.QueryString["Operation"];
			if(operation == "Add")
			{
				Dictionary<String, Object> item = new Dictionary<String, Object>();
				String val = null;

				// A missing or empty ID lets Add generate the Guid. WarehouseID must be posted, or
				// Add throws KeyNotFoundException.
				val = context.Request.Form["ID"];
				if(val != null) item["P2175_14_200"] = val;

				val = context.Request.Form["No"];
				if(val != null) item["P2175_14_202"] = val;

				val = context.Request.Form["WarehouseName"];
				if(val != null) item["P2175_14_203"] = val;

				val = context.Request.Form["WarehouseID"];
				if(val != null) item["P2175_14_204"] = val;

				val = context.Request.Form["Reason"];
				if(val != null) item["P2175_14_211"] = val;

				ret = Add(item);
			}

			else if(operation == "Modify")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<String, Object> item = new Dictionary<String, Object>();
				String val = null;

				// Only ID, No and Reason can change, and the warehouse fields are not read here.
				// The posted ID is turned into a Guid by Modify, while the query-string ID picks
				// the row.
				val = context.Request.Form["ID"];
				if(val != null) item["P2175_14_200"] = val;

				val = context.Request.Form["No"];
				if(val != null) item["P2175_14_202"] = val;

				val = context.Request.Form["Reason"];
				if(val != null) item["P2175_14_211"] = val;

				Modify(id, item);
			}

			else if(operation == "Delete")
			{
			    // IDs are pipe-separated and empty entries are skipped; a missing ID value makes
			    // Split be called on null and throw.
			    string[] id = context.Request.QueryString["ID"].Split('|');
				for(int i = 0; i < id.Length; i++)
				{
					if(string.IsNullOrEmpty(id[i])) continue;
					if(i > 0)	//为解决大数据量删除的时候可能提示timeout错误，此处首先定结束当前的连接，并重新打开一个新的连接进行后续的删除
					{
						this.Dal.EndWork();
						// The connection is reopened with this object's instance ID, language and
						// rights flag, and String.Empty as the database.
						this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, String.Empty);
					}
				    Delete(Convert.ToInt32(id[i]));
				}
			}

			else if(operation == "List")
			{
				String val = null;

				// -1 stands for an absent Page or PageSize and goes to the Dal unchanged.
				int page = -1;
				val = context.Request.QueryString["Page"];
				if(val != null) page = Convert.ToInt32(val);
		
				int pageSize = -1;
				val = context.Request.QueryString["PageSize"];
				if(val != null) pageSize = Convert.ToInt32(val);
		
				String condition = context.Request.QueryString["Condition"];
				String sort = context.Request.QueryString["Sort"];
				ret = List(page, pageSize, condition, sort);
			}

			else if(operation == "GetInnerIDFromGuid")
			{
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				ret = GetInnerIDFromGuid(guid);
			}

			else if(operation == "GetGuidFromInnerID")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				ret = GetGuidFromInnerID(id);
			}

			else throw new Exception("lang_header_param");

			return ret;
		}
		
		//Properties
		//--------------------------------------------------------------------
		private Dal.IWarehouseReturn Dal
		{
			// Casts DalBase to the warehouse-return data interface; another Dal type makes the
			// cast throw.
			get{ return (Dal.IWarehouseReturn)this.DalBase; }
		}
        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }
        //--------------------------------------------------------------------		
		#endregion Default
		#region Extended
		
		//取得Guid字段到InnerId字段的转换
		//--------------------------------------------------------------------
		public Int32 GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}

		//取得InnerId字段到Guid字段的转换
		//--------------------------------------------------------------------
		public Guid GetGuidFromInnerID(Object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		//Get
		//--------------------------------------------------------------------
		public Dictionary<String, Object> Get(Object id)
		{
			if(this.CheckRight)
			{
				Guid guid;				
				if(id is Guid) guid = (Guid)id;
				else guid = this.Dal.GetGuidFromInnerID(id);

				this.ValidateRight("Get", guid);
			}

			return this.Dal.Get(id);
		}

		//Add
		//--------------------------------------------------------------------
		public Guid Add(Dictionary<String, Object> item)
		{
			if(this.CheckRight)
			{
                ValidateRight("Add", Guid.Empty);
			}
			
			// Key rule: a missing or empty value gets a new Guid, text is parsed, and an existing
			// Guid is kept for the return value.
			if(!item.ContainsKey("P2175_14_200") || item["P2175_14_200"].ToString() == String.Empty) item["P2175_14_200"] = Guid.NewGuid();
			else if(!(item["P2175_14_200"] is Guid)) item["P2175_14_200"] = new Guid(item["P2175_14_200"].ToString());

			//rel Warehouse
			if (!(item["P2175_14_204"] is Guid)) item["P2175_14_204"] = new Guid(item["P2175_14_204"].ToString());
			//end Warehouse

			//rel Creator
			Dictionary<String, String> user = this.Manager.User;
			// Creator name and Guid are written only when Manager.User is not null; its ID entry
			// must be Guid text.
			if(user != null)
			{
				item["P2175_14_205"] = user["Name"];
				item["P2175_14_206"] = new Guid(user["ID"]);
			}
			//end Creator

			if(item.ContainsKey("P2175_14_207")) item["P2175_14_207"] = Convert.ToDateTime(item["P2175_14_207"]);
			else item["P2175_14_207"] = DateTime.Now;

			// The time stamp set above is either the supplied value converted by
			// Convert.ToDateTime or DateTime.Now. The Dal receives the converted dictionary.
			this.Dal.Add(item);

			return (Guid)item["P2175_14_200"];			
		}

		//Modify
		//--------------------------------------------------------------------
		public void Modify(Int32 id, Dictionary<String, Object> changes)
		{
			if(this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}

			// Only the key column is converted; text that is not a Guid throws FormatException
			// before the Dal is called.
			if(changes.ContainsKey("P2175_14_200") && !(changes["P2175_14_200"] is Guid)) changes["P2175_14_200"] = new Guid(changes["P2175_14_200"].ToString());

			this.Dal.Modify(id, changes);
		}

		//Delete
		//--------------------------------------------------------------------
		public void Delete(Int32 id)
		{
			if(this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Delete", guid);
			}

			this.Dal.Delete(id);
		}

		//List
		//--------------------------------------------------------------------
		public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
		{
			if(this.CheckRight)
			{
                ValidateRight("List", Guid.Empty);
			}

			return this.Dal.List(page, pageSize, condition, sort);
		}

		//GetRecordCount
		//--------------------------------------------------------------------
		public Int32 GetRecordCount(String condition)
		{
			// Unlike List, no ValidateRight step runs before counting.
			return this.Dal.GetRecordCount(condition);
		}
		//--------------------------------------------------------------------
		
		#endregion Extended
	}
}
