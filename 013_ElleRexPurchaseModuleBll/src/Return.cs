/*
 * Business layer for purchase-return records and, in the nested Detail class, their line items.
 * Each class turns an HTTP request into a call on itself and hands the storage work to the
 * data-access object it gets from DalBase. ExecuteService reads the Operation query value and
 * copies the posted form fields into a dictionary keyed by column names. It then calls Add,
 * Modify, Delete, List or an ID conversion. The header's Add and Modify turn identifier fields
 * into Guid or DBNull values, and its Add also fills in the creator and a time stamp before the
 * Dal writes. When CheckRight is set, Get, Add, Modify, Delete and List call ValidateRight before
 * the Dal operation itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio;
using ElleRex.PurchaseModule.Dal;

namespace ElleRex.PurchaseModule.Bll
{
	//采购退货
	public class Return : DbObjectBase, IReturn
	{
		#region Default
		
		//Constructors
		//--------------------------------------------------------------------
		public Return(Int32 instanceID, String lang, Boolean checkRight, String database) : base(instanceID, lang, checkRight, database){}
		
        //ExecuteService
		//--------------------------------------------------------------------
		public override object ExecuteService(System.Web.HttpContext context)
		{
			// Stays null for Modify and Delete, so only Add (the new Guid), List (a DataTable) and
			// the two ID conversions give the caller a value.
			object ret = null;

			// Any value not matched by the branches below, including a missing Operation, reaches
			// the final throw with the message key lang_header_param.
			String operation = context.Request.QueryString["Operation"];
			if(operation == "Add")
			{
				// Only fields present in the form are copied, as raw strings; Add turns the
				// identifier fields into Guids. An empty ID field makes Add generate a new Guid
				// for the record.
				Dictionary<String, Object> item = new Dictionary<String, Object>();
				String val = null;

				val = context.Request.Form["ID"];
				if(val != null) item["P2175_15_213"] = val;

				val = context.Request.Form["No"];
				if(val != null) item["P2175_15_215"] = val;

				val = context.Request.Form["SupplierName"];
				if(val != null) item["P2175_15_216"] = val;

				val = context.Request.Form["SupplierID"];
				if(val != null) item["P2175_15_217"] = val;

				val = context.Request.Form["ContractID"];
				if(val != null) item["P2175_15_218"] = val;

				val = context.Request.Form["WarehouseName"];
				if(val != null) item["P2175_15_219"] = val;

				val = context.Request.Form["WarehouseID"];
				if(val != null) item["P2175_15_220"] = val;

				val = context.Request.Form["Reason"];
				if(val != null) item["P2175_15_227"] = val;

				val = context.Request.Form["FreightType"];
				if(val != null) item["P2175_15_228"] = val;

				val = context.Request.Form["Freight"];
				if(val != null) item["P2175_15_229"] = val;

				val = context.Request.Form["LogisticsName"];
				if(val != null) item["P2175_15_230"] = val;

				val = context.Request.Form["LogisticsID"];
				if(val != null) item["P2175_15_231"] = val;

				val = context.Request.Form["WaybillNo"];
				if(val != null) item["P2175_15_232"] = val;

				val = context.Request.Form["Waybill"];
				if(val != null) item["P2175_15_233"] = val;

				val = context.Request.Form["PriceAdjustment"];
				if(val != null) item["P2175_15_234"] = val;

				val = context.Request.Form["Sum"];
				if(val != null) item["P2175_15_235"] = val;

				ret = Add(item);
			}

			else if(operation == "Modify")
			{
				// The row is chosen by the integer inner ID in the query string, not by the ID
				// form field. Convert.ToInt32 throws on non-numeric text and returns 0 when the
				// value is missing.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				// Fields absent from the form are left out of the dictionary, so they are never
				// passed to Modify.
				Dictionary<String, Object> item = new Dictionary<String, Object>();
				String val = null;

				val = context.Request.Form["ID"];
				if(val != null) item["P2175_15_213"] = val;

				val = context.Request.Form["No"];
				if(val != null) item["P2175_15_215"] = val;

				val = context.Request.Form["SupplierName"];
				if(val != null) item["P2175_15_216"] = val;

				val = context.Request.Form["SupplierID"];
				if(val != null) item["P2175_15_217"] = val;

				val = context.Request.Form["ContractID"];
				if(val != null) item["P2175_15_218"] = val;

				val = context.Request.Form["WarehouseName"];
				if(val != null) item["P2175_15_219"] = val;

				val = context.Request.Form["WarehouseID"];
				if(val != null) item["P2175_15_220"] = val;

				val = context.Request.Form["Reason"];
				if(val != null) item["P2175_15_227"] = val;

				val = context.Request.Form["FreightType"];
				if(val != null) item["P2175_15_228"] = val;

				val = context.Request.Form["Freight"];
				if(val != null) item["P2175_15_229"] = val;

				val = context.Request.Form["LogisticsName"];
				if(val != null) item["P2175_15_230"] = val;

				val = context.Request.Form["LogisticsID"];
				if(val != null) item["P2175_15_231"] = val;

				val = context.Request.Form["WaybillNo"];
				if(val != null) item["P2175_15_232"] = val;

				val = context.Request.Form["Waybill"];
				if(val != null) item["P2175_15_233"] = val;

				val = context.Request.Form["PriceAdjustment"];
				if(val != null) item["P2175_15_234"] = val;

				val = context.Request.Form["Sum"];
				if(val != null) item["P2175_15_235"] = val;

				Modify(id, item);
			}

			else if(operation == "Delete")
			{
				// IDs arrive pipe-separated, e.g. "12|15|" gives "12", "15" and an empty entry
				// that is skipped. If the ID query value is missing, Split is called on null and
				// throws a NullReferenceException.
				string[] id = context.Request.QueryString["ID"].Split('|');
				for(int i = 0; i < id.Length; i++)
				{
					if(string.IsNullOrEmpty(id[i])) continue;
					// The test is on the array index, not on how many deletions have run, so "|12"
					// also reopens the connection before its only deletion.
					if(i > 0)	//为解决大数据量删除的时候可能提示timeout错误，此处首先定结束当前的连接，并重新打开一个新的连接进行后续的删除
					{
						this.Dal.EndWork();
						// The new unit of work reuses this object's instance ID, language and
						// rights flag but passes String.Empty as the database.
						this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, String.Empty);
					}
                    Delete(Convert.ToInt32(id[i]));
				}
			}

			else if(operation == "List")
			{
				String val = null;

				// -1 marks an absent Page or PageSize and is passed to the Dal unchanged.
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
				// The Guid constructor throws if the ID value is missing or not in a Guid format.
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
		private Dal.IReturn Dal
		{
			// Casts the shared DalBase to the return-specific data interface; the cast throws
			// InvalidCastException if DalBase holds another Dal type.
			get{ return (Dal.IReturn)this.DalBase; }
		}
        /// <summary>
        /// Explicit interface implementation that forwards to the base Manager, whose User Add
        /// reads for the creator fields.
        /// </summary>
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
			// No rights check runs here. The id goes to the Dal as given; ExecuteService passes an
			// Int32.
			return this.Dal.GetGuidFromInnerID(id);
		}

		//Get
		//--------------------------------------------------------------------
		public Dictionary<String, Object> Get(Object id)
		{
			// The rights check needs a Guid. A Guid id is used directly, and any other id is first
			// mapped through the Dal, so an integer id costs two Dal calls.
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
                // Guid.Empty is passed because a record being added has no key yet.
                ValidateRight("Add", Guid.Empty);
			}
			
			// Primary key: a missing or empty value gets a fresh Guid, a string is parsed, and an
			// existing Guid is kept. The resulting Guid is what Add returns.
			if(!item.ContainsKey("P2175_15_213") || item["P2175_15_213"].ToString() == String.Empty) item["P2175_15_213"] = Guid.NewGuid();
			else if(!(item["P2175_15_213"] is Guid)) item["P2175_15_213"] = new Guid(item["P2175_15_213"].ToString());

			//rel Supplier
			if (!(item["P2175_15_217"] is Guid)) item["P2175_15_217"] = new Guid(item["P2175_15_217"].ToString());
			
			// The supplier link above and the warehouse link below are required: a missing key
			// throws KeyNotFoundException and unparsable text throws FormatException. Optional
			// links such as this one become DBNull.Value when empty or equal to the text of
			// Guid.Empty.
			if(item.ContainsKey("P2175_15_218"))
			{
				String val = item["P2175_15_218"].ToString();
				if(val == String.Empty || val == Guid.Empty.ToString()) item["P2175_15_218"] = DBNull.Value;
				else item["P2175_15_218"] = new Guid((String)val);
			}

			//rel Warehouse
			if (!(item["P2175_15_220"] is Guid)) item["P2175_15_220"] = new Guid(item["P2175_15_220"].ToString());
			
			// Same optional-link rule as the previous block, applied to this column.
			if(item.ContainsKey("P2175_15_231"))
			{
				String val = item["P2175_15_231"].ToString();
				if(val == String.Empty || val == Guid.Empty.ToString()) item["P2175_15_231"] = DBNull.Value;
				else item["P2175_15_231"] = new Guid((String)val);
			}

			//rel Creator
			Dictionary<String, String> user = this.Manager.User;
			// The creator name and Guid are set only when Manager.User is not null; otherwise
			// those columns are not added. The user's ID entry must be Guid text or new Guid
			// throws.
			if(user != null)
			{
				item["P2175_15_221"] = user["Name"];
				item["P2175_15_222"] = new Guid(user["ID"]);
			}
			//end Creator

			if(item.ContainsKey("P2175_15_223")) item["P2175_15_223"] = Convert.ToDateTime(item["P2175_15_223"]);
			else item["P2175_15_223"] = DateTime.Now;

			// The time stamp set just above uses a supplied value converted by Convert.ToDateTime,
			// or the server's local DateTime.Now when none is given. The Dal then receives the
			// fully converted dictionary.
			this.Dal.Add(item);

			// Earlier in Add every branch stores a Guid under this key, so the unboxing cast
			// cannot fail.
			return (Guid)item["P2175_15_213"];			
		}

		//Modify
		//--------------------------------------------------------------------
		public void Modify(Int32 id, Dictionary<String, Object> changes)
		{
			if(this.CheckRight)
			{
				// Rights are checked against the record's Guid, looked up from the integer id
				// before any change is made.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}

			//rel Supplier
			if(changes.ContainsKey("P2175_15_217") && !(changes["P2175_15_217"] is Guid)) changes["P2175_15_217"] = new Guid(changes["P2175_15_217"].ToString());
			
			// Unlike Add, supplier and warehouse are converted only when present, since a change
			// set may omit them. The primary key and creator fields are not handled here.
			if(changes.ContainsKey("P2175_15_218"))
			{
				String val = changes["P2175_15_218"].ToString();
				if(val == String.Empty || val == Guid.Empty.ToString()) changes["P2175_15_218"] = DBNull.Value;
				else changes["P2175_15_218"] = new Guid((String)val);
			}

			//rel Warehouse
			if (changes.ContainsKey("P2175_15_220") && !(changes["P2175_15_220"] is Guid)) changes["P2175_15_220"] = new Guid(changes["P2175_15_220"].ToString());
			
			if(changes.ContainsKey("P2175_15_231"))
			{
				String val = changes["P2175_15_231"].ToString();
				if(val == String.Empty || val == Guid.Empty.ToString()) changes["P2175_15_231"] = DBNull.Value;
				else changes["P2175_15_231"] = new Guid((String)val);
			}

			// The conversions rewrote changes in place, so after the call the caller's dictionary
			// also holds the Guid and DBNull values.
			this.Dal.Modify(id, changes);
		}

		//Delete
		//--------------------------------------------------------------------
		public void Delete(Int32 id)
		{
			if(this.CheckRight)
			{
				// Same lookup-then-check order as Modify: the Guid must still be found before the
				// row is deleted.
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

			// condition and sort reach the Dal unchanged; in ExecuteService they come straight
			// from the query string.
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

		#region Detail

		public class Detail : DbObjectBase, ElleRex.PurchaseModule.Return.IDetail
		{
            #region Default

            //Constructors
            //--------------------------------------------------------------------
            public Detail(Int32 instanceID, String lang, Boolean checkRight, String database) : base(instanceID, lang, checkRight, database) {}
            
            //ExecuteService
            //--------------------------------------------------------------------
            public override object ExecuteService(System.Web.HttpContext context)
            {
                // Line items of a return use the same dispatch as the header. There is no
                // GetGuidFromInnerID branch, so that value falls through to the exception.
                object ret = null;

                String operation = context.Request.QueryString["Operation"];
                if(operation == "Add")
                {
                    // No ID form field is read, so Add always generates the line item's Guid on
                    // this path. ReturnID, ShopReturnID and WarehouseReturnID must all be posted,
                    // or Add throws KeyNotFoundException.
                    Dictionary<String, Object> item = new Dictionary<String, Object>();
                    String val = null;

                    val = context.Request.Form["ReturnID"];
                    if(val != null) item["P2175_16_239"] = val;

                    val = context.Request.Form["ShopReturnID"];
                    if(val != null) item["P2175_16_240"] = val;

                    val = context.Request.Form["WarehouseReturnID"];
                    if(val != null) item["P2175_16_241"] = val;

                    val = context.Request.Form["GoodsName"];
                    if(val != null) item["P2175_16_242"] = val;

                    val = context.Request.Form["GoodsNo"];
                    if(val != null) item["P2175_16_243"] = val;

                    val = context.Request.Form["GoodsBarCode"];
                    if(val != null) item["P2175_16_244"] = val;

                    val = context.Request.Form["GoodsSpec"];
                    if(val != null) item["P2175_16_245"] = val;

                    val = context.Request.Form["Amount"];
                    if(val != null) item["P2175_16_246"] = val;

                    val = context.Request.Form["Memo"];
                    if(val != null) item["P2175_16_247"] = val;

                    ret = Add(item);
                }
                else if(operation == "Modify")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // Only the goods description fields, the amount and the memo can change here;
                    // the three parent links are not read from the form.
                    Dictionary<String, Object> item = new Dictionary<String, Object>();
                    String val = null;

                    val = context.Request.Form["GoodsName"];
                    if(val != null) item["P2175_16_242"] = val;

                    val = context.Request.Form["GoodsNo"];
                    if(val != null) item["P2175_16_243"] = val;

                    val = context.Request.Form["GoodsBarCode"];
                    if(val != null) item["P2175_16_244"] = val;

                    val = context.Request.Form["GoodsSpec"];
                    if(val != null) item["P2175_16_245"] = val;

                    val = context.Request.Form["Amount"];
                    if(val != null) item["P2175_16_246"] = val;

                    val = context.Request.Form["Memo"];
                    if(val != null) item["P2175_16_247"] = val;

                    Modify(id, item);
                }
                else if(operation == "Delete")
                {
                    // Unlike the header's delete branch, this loop keeps one connection for all
                    // the IDs.
                    string[] id = context.Request.QueryString["ID"].Split('|');
                    for(int i = 0; i < id.Length; i++)
                    {
                        if(string.IsNullOrEmpty(id[i])) continue;
                        Delete(Convert.ToInt32(id[i]));
                    }
                }
                else if(operation == "List")
                {
                    String val = null;

                    // -1 again stands for an absent Page or PageSize.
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
                else throw new Exception("lang_header_param");

                return ret;
            }
            
            //Properties
            //--------------------------------------------------------------------
            private Dal.Return.IDetail Dal 
			{
				// Casts DalBase to the nested detail data interface; any other Dal type makes the
				// cast throw.
				get { return (Dal.Return.IDetail)this.DalBase; }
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
                // Same Guid resolution as the header's Get before the rights check.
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
                
                // The detail key follows the header rule: generated when missing or empty, parsed
                // when given as text.
                if(!item.ContainsKey("P2175_16_237") || item["P2175_16_237"].ToString() == String.Empty) item["P2175_16_237"] = Guid.NewGuid();
                else if(!(item["P2175_16_237"] is Guid)) item["P2175_16_237"] = new Guid(item["P2175_16_237"].ToString());

                //rel Return
                if (!(item["P2175_16_239"] is Guid)) item["P2175_16_239"] = new Guid(item["P2175_16_239"].ToString());
                
                //rel ShopReturn
                if (!(item["P2175_16_240"] is Guid)) item["P2175_16_240"] = new Guid(item["P2175_16_240"].ToString());
                
                //rel WarehouseReturn
                if (!(item["P2175_16_241"] is Guid)) item["P2175_16_241"] = new Guid(item["P2175_16_241"].ToString());
                
                // All three parent references were parsed to Guid above. No optional links,
                // creator or time stamp are added for line items.
                this.Dal.Add(item);

                return (Guid)item["P2175_16_237"];			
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

                // No Guid or DBNull conversion happens here: changes reach the Dal exactly as
                // given, all strings when they come from ExecuteService.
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
                // As with the header, counting runs without a ValidateRight step.
                return this.Dal.GetRecordCount(condition);
            }
            //--------------------------------------------------------------------
            #endregion Extended            
        }
        #endregion Detail
	}
}
