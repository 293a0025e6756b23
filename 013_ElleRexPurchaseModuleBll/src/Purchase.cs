/*
 * Drives a purchase order through creation, editing and deletion and through the state steps
 * Accept, Pay, Refund, Deliver and ConfirmReceive. ExecuteService routes by the Operation query
 * parameter; each state branch fills a dictionary with the current user's name and Guid, a posted
 * or current time and a memo, and the matching method adds a state value and writes it with
 * Dal.Modify. Pay and Refund also look up the supplier's bound user through a Supplier object and
 * post a positive or negative entry through a User.Money object whose instance id comes from
 * Manager.Instances. Add and Modify convert Guid-valued keys and turn empty optional references
 * into DBNull before the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
namespace ElleRex.PurchaseModule.Bll
{
    public partial class Purchase : CalbeRio.DbObjectBase, IPurchase
    {
        public Purchase(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// The cast runs on every read of DalBase; an object of another type fails at first use
        /// with InvalidCastException.
        /// </summary>
        private ElleRex.PurchaseModule.Dal.IPurchase Dal
        {
            get
            {
                return (ElleRex.PurchaseModule.Dal.IPurchase)base.DalBase;
            }
        }

        
        /// <summary>
        /// Returns a Guid for Add, a DataTable for List, an int or Guid for the two id lookups, and
        /// null for every other branch.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            
			if (operation == "Add")
			{
			    System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// The form ID goes to P2175_8_77, which Add keeps as the new order's Guid when it
				// is not empty, so a client may choose that Guid.
				tmp = context.Request.Form["ID"];
				if (tmp != null) rowData["P2175_8_77"] = tmp;
				tmp = context.Request.Form["No"];
				if (tmp != null) rowData["P2175_8_79"] = tmp;
				tmp = context.Request.Form["SupplierName"];
				if (tmp != null) rowData["P2175_8_80"] = tmp;
				tmp = context.Request.Form["SupplierID"];
				if (tmp != null) rowData["P2175_8_81"] = tmp;
				tmp = context.Request.Form["ContractID"];
				if (tmp != null) rowData["P2175_8_82"] = tmp;
				tmp = context.Request.Form["ReplenishmentID"];
				if (tmp != null) rowData["P2175_8_83"] = tmp;
				tmp = context.Request.Form["WarehouseName"];
				if (tmp != null) rowData["P2175_8_90"] = tmp;
				tmp = context.Request.Form["WarehouseID"];
				if (tmp != null) rowData["P2175_8_91"] = tmp;
				tmp = context.Request.Form["ReceiverName"];
				if (tmp != null) rowData["P2175_8_92"] = tmp;
				tmp = context.Request.Form["ReceiverPhone"];
				if (tmp != null) rowData["P2175_8_93"] = tmp;
				tmp = context.Request.Form["ReceiverAddress"];
				if (tmp != null) rowData["P2175_8_94"] = tmp;
				tmp = context.Request.Form["ReceiverZip"];
				if (tmp != null) rowData["P2175_8_95"] = tmp;
				tmp = context.Request.Form["FreightType"];
				if (tmp != null) rowData["P2175_8_96"] = tmp;
				tmp = context.Request.Form["Freight"];
				if (tmp != null) rowData["P2175_8_97"] = tmp;
				tmp = context.Request.Form["NeedInvoice"];
				if (tmp != null) rowData["P2175_8_98"] = tmp;
				tmp = context.Request.Form["InvoiceRise"];
				if (tmp != null) rowData["P2175_8_99"] = tmp;
				tmp = context.Request.Form["TaxRate"];
				if (tmp != null) rowData["P2175_8_100"] = tmp;
				tmp = context.Request.Form["PriceAdjustment"];
				if (tmp != null) rowData["P2175_8_101"] = tmp;
				tmp = context.Request.Form["Sum"];
				if (tmp != null) rowData["P2175_8_102"] = tmp;
				tmp = context.Request.Form["Memo"];
				if (tmp != null) rowData["P2175_8_103"] = tmp;
				tmp = context.Request.Form["IsOnline"];
				if (tmp != null) rowData["P2175_8_104"] = tmp;
			
			    // SupplierID and WarehouseID must be posted, because Add reads P2175_8_81 and
			    // P2175_8_91 without checking for them.
			    obj = this.Add(rowData);
			}
			else if (operation == "Modify")
			{
				int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
				System.Collections.Generic.Dictionary<string, object> rowData = new System.Collections.Generic.Dictionary<string, object>();
				string tmp =  null;
				// Modify also takes a posted ID, and its own Modify parses it to a Guid before the
				// write.
				tmp = context.Request.Form["ID"];
				if (tmp != null) rowData["P2175_8_77"] = tmp;
				tmp = context.Request.Form["No"];
				if (tmp != null) rowData["P2175_8_79"] = tmp;
				tmp = context.Request.Form["SupplierName"];
				if (tmp != null) rowData["P2175_8_80"] = tmp;
				tmp = context.Request.Form["SupplierID"];
				if (tmp != null) rowData["P2175_8_81"] = tmp;
				tmp = context.Request.Form["ContractID"];
				if (tmp != null) rowData["P2175_8_82"] = tmp;
				tmp = context.Request.Form["ReplenishmentID"];
				if (tmp != null) rowData["P2175_8_83"] = tmp;
				tmp = context.Request.Form["WarehouseName"];
				if (tmp != null) rowData["P2175_8_90"] = tmp;
				tmp = context.Request.Form["WarehouseID"];
				if (tmp != null) rowData["P2175_8_91"] = tmp;
				tmp = context.Request.Form["ReceiverName"];
				if (tmp != null) rowData["P2175_8_92"] = tmp;
				tmp = context.Request.Form["ReceiverPhone"];
				if (tmp != null) rowData["P2175_8_93"] = tmp;
				tmp = context.Request.Form["ReceiverAddress"];
				if (tmp != null) rowData["P2175_8_94"] = tmp;
				tmp = context.Request.Form["ReceiverZip"];
				if (tmp != null) rowData["P2175_8_95"] = tmp;
				tmp = context.Request.Form["FreightType"];
				if (tmp != null) rowData["P2175_8_96"] = tmp;
				tmp = context.Request.Form["Freight"];
				if (tmp != null) rowData["P2175_8_97"] = tmp;
				tmp = context.Request.Form["NeedInvoice"];
				if (tmp != null) rowData["P2175_8_98"] = tmp;
				tmp = context.Request.Form["InvoiceRise"];
				if (tmp != null) rowData["P2175_8_99"] = tmp;
				tmp = context.Request.Form["TaxRate"];
				if (tmp != null) rowData["P2175_8_100"] = tmp;
				tmp = context.Request.Form["PriceAdjustment"];
				if (tmp != null) rowData["P2175_8_101"] = tmp;
				tmp = context.Request.Form["Sum"];
				if (tmp != null) rowData["P2175_8_102"] = tmp;
				tmp = context.Request.Form["Memo"];
				if (tmp != null) rowData["P2175_8_103"] = tmp;
				tmp = context.Request.Form["IsOnline"];
				if (tmp != null) rowData["P2175_8_104"] = tmp;
			
				this.Modify(id, rowData);
			}
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // Several ids may be joined by '|'; empty pieces are skipped.
                string[] ids = id.Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					 if (String.IsNullOrEmpty(ids[i])) continue;
				    // For every id after the first, the Dal's EndWork is called and BeginWork is
				    // called again with this instance, language, CheckRight and an empty database
				    // argument, so each later Delete starts after a fresh BeginWork, while the
				    // first uses the state already open.
				    if(i>0)
					{
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight,string.Empty);
					}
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
            else if (operation == "GetGuidFromInnerID")
            {
                // ID must be an integer; the Guid stored for that row is returned.
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                obj = this.GetGuidFromInnerID(id);
            }
            else if (operation == "Accept")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                // Manager.User is indexed directly here, without the null check Add makes.
                data["P2175_8_106"] = this.Manager.User["Name"];
                data["P2175_8_107"] = new Guid(this.Manager.User["ID"]);
                // A missing or empty AcceptTime falls back to the current time; any other value
                // goes through Convert.ToDateTime.
                data["P2175_8_108"] = string.IsNullOrEmpty(context.Request.Form["AcceptTime"]) ? DateTime.Now : System.Convert.ToDateTime(context.Request.Form["AcceptTime"]);
                // Stored as posted, possibly null, under the same key UploadAcceptbill writes a
                // file path to.
                data["P2175_8_109"] = context.Request.Form["Acceptbill"];
                this.Accept(id, data);
            }
            else if (operation == "Pay")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                data["P2175_8_128"] = this.Manager.User["Name"];
                data["P2175_8_129"] = new Guid(this.Manager.User["ID"]);
                // A missing or empty PayTime falls back to the current time; Pay copies this value
                // into the money entry.
                data["P2175_8_130"] = string.IsNullOrEmpty(context.Request.Form["PayTime"]) ? DateTime.Now : System.Convert.ToDateTime(context.Request.Form["PayTime"]);
                data["P2175_8_131"] = context.Request.Form["PayMemo"];
                this.Pay(id, data);
            }
            else if (operation == "Refund")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                data["P2175_8_132"] = this.Manager.User["Name"];
                data["P2175_8_133"] = new Guid(this.Manager.User["ID"]);
                // The refund time also comes from the PayTime field.
                data["P2175_8_134"] = string.IsNullOrEmpty(context.Request.Form["PayTime"]) ? DateTime.Now : System.Convert.ToDateTime(context.Request.Form["PayTime"]);
                // Kept as text here; Refund converts it with Convert.ToDecimal for both the money
                // entry and the new sum.
                data["P2175_8_289"] = context.Request.Form["RefundAmount"];
                data["P2175_8_135"] = context.Request.Form["RefundMemo"];
                this.Refund(id, data);
            }
            else if (operation == "Deliver")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                data["P2175_8_112"] = this.Manager.User["Name"];
                data["P2175_8_113"] = new Guid(this.Manager.User["ID"]);
                // A missing or empty DeliverTime falls back to the current time.
                data["P2175_8_114"] = string.IsNullOrEmpty(context.Request.Form["DeliverTime"]) ? DateTime.Now : System.Convert.ToDateTime(context.Request.Form["DeliverTime"]);
                data["P2175_8_115"] = context.Request.Form["DeliverMemo"];
                this.Deliver(id, data);
            }
            else if (operation == "ConfirmReceive")
            {
                int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                data["P2175_8_116"] = this.Manager.User["Name"];
                data["P2175_8_117"] = new Guid(this.Manager.User["ID"]);
                // ConfirmReceive posts no memo, only the user and the time.
                data["P2175_8_118"] = string.IsNullOrEmpty(context.Request.Form["ConfirmReceiveTime"]) ? DateTime.Now : System.Convert.ToDateTime(context.Request.Form["ConfirmReceiveTime"]);
                this.ConfirmReceive(id, data);
            }
            else
            {
                throw new System.Exception("lang_header_param");
            }

            return obj;
        }

        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The operation is read from the current request, and UploadAcceptbill is the only one
            // accepted.
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
			
			if (operation == "UploadAcceptbill")
			{
				this.UploadAcceptbill(fieldName, ref uploadFile,  isLast);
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
            // A Guid id is checked directly and any other id is translated first, while Dal.Get
            // still receives the original id.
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
                // There is no row Guid before the insert, so Guid.Empty is used.
                this.ValidateRight("Add", Guid.Empty);
            }
			
            // After this block P2175_8_77 always holds a Guid: a new one when missing or empty,
            // otherwise the posted ID parsed; this is the value returned.
            if (!item.ContainsKey("P2175_8_77") || item["P2175_8_77"].ToString() == string.Empty)
                item["P2175_8_77"] = Guid.NewGuid();
            else
            {
                if (!(item["P2175_8_77"] is Guid))
                    item["P2175_8_77"] = new Guid(item["P2175_8_77"].ToString());
            }
		    // The supplier reference is mandatory and becomes a Guid; Pay and Refund later cast
		    // this key straight to Guid.
		    if (!(item["P2175_8_81"] is Guid))
                item["P2175_8_81"] = new Guid(item["P2175_8_81"].ToString());
			// ContractID and ReplenishmentID are optional: empty text or the string form of
			// Guid.Empty becomes DBNull, anything else is parsed to a Guid.
			if (item.ContainsKey("P2175_8_82"))
			{
				string temp = item["P2175_8_82"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                    item["P2175_8_82"] = DBNull.Value;
                else
                    item["P2175_8_82"] = new Guid(temp);
			}
			if (item.ContainsKey("P2175_8_83"))
			{
				string temp = item["P2175_8_83"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                    item["P2175_8_83"] = DBNull.Value;
                else
                    item["P2175_8_83"] = new Guid(temp);
			}
		    // The warehouse reference is mandatory; a missing key throws KeyNotFoundException.
		    if (!(item["P2175_8_91"] is Guid))
                item["P2175_8_91"] = new Guid(item["P2175_8_91"].ToString());
			// With no current user the two user keys are not set at all.
			System.Collections.Generic.Dictionary<string, string> user = this.Manager.User;
			if (user != null)
			{
				item["P2175_8_84"] = user["Name"];
				item["P2175_8_85"] = new Guid(user["ID"]);
			}
			// ExecuteService never posts this key, so requests from it always get DateTime.Now.
			if (item.ContainsKey("P2175_8_86"))
				item["P2175_8_86"] = System.Convert.ToDateTime(item["P2175_8_86"]);
			else
				item["P2175_8_86"] = DateTime.Now;
			this.Dal.Add(item);
			
			
			return (System.Guid)item["P2175_8_77"];
        }

        /// <summary>
        /// Unlike Add, each Guid key is converted only when it is present, because a change set
        /// holds just the posted fields.
        /// </summary>
        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
			
			
						// A posted ID can change P2175_8_77, the Guid that other lookups resolve
						// this row by.
						if (changes.ContainsKey("P2175_8_77") && !(changes["P2175_8_77"] is Guid))
					changes["P2175_8_77"] = new Guid(changes["P2175_8_77"].ToString());
		    	    if (changes.ContainsKey("P2175_8_81") && !(changes["P2175_8_81"] is Guid))
						changes["P2175_8_81"] = new Guid(changes["P2175_8_81"].ToString());
			// The same DBNull rule as in Add: empty text or the string form of Guid.Empty clears
			// the reference.
			if (changes.ContainsKey("P2175_8_82"))
			{
				string temp = changes["P2175_8_82"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                    changes["P2175_8_82"] = DBNull.Value;
                else
                    changes["P2175_8_82"] = new Guid(temp);
			}
			if (changes.ContainsKey("P2175_8_83"))
			{
				string temp = changes["P2175_8_83"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                    changes["P2175_8_83"] = DBNull.Value;
                else
                    changes["P2175_8_83"] = new Guid(temp);
			}
		    		    if (changes.ContainsKey("P2175_8_91") && !(changes["P2175_8_91"] is Guid))
						changes["P2175_8_91"] = new Guid(changes["P2175_8_91"].ToString());
			
			// The change set is written only after every conversion above has been applied to it.
			this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            


                // Delete does no clean-up of its own; it calls Dal.Delete directly after the
                // check.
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
            // No rights check is made here, unlike List.
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Adds the Accepted state to the caller's data and writes it together with the user, time
        /// and bill posted by ExecuteService.
        /// </summary>
        public void Accept(int id, System.Collections.Generic.Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Accept", guid);
            }

            data["P2175_8_105"] = (int)ElleRex.PurchaseModule.AcceptState.Accepted;
            this.Dal.Modify(id, data);
        }
        /// <summary>
        /// Pays the order's Sum to the user bound to its supplier and then marks the order paid,
        /// and also completed when delivery has reached Recieved. The money entry is added before
        /// the order row is written.
        /// </summary>
        public void Pay(int id, System.Collections.Generic.Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Pay", guid);
            }

            // The stored row supplies the supplier Guid, the Sum, the order number and the
            // delivery state; none of these are taken from data.
            System.Collections.Generic.Dictionary<string, object> item = this.Dal.Get(id);
            System.Collections.Generic.Dictionary<string, object> supplier = new System.Collections.Generic.Dictionary<string, object>();
            // The Supplier object is created with checkRight false, so the lookup does not depend
            // on the caller's rights.
            using (ISupplier s = (ISupplier)this.Manager.CreateObject("Supplier", this.InstanceID, this.Lang,false))
            {
                supplier = s.Get((Guid)item["P2175_8_81"]);
            }
            // A supplier with no bound user stops the payment before any money entry is written.
            if (object.Equals(supplier["P2175_1_291"], Guid.Empty))
            {
                Exception ex = new Exception("供应商未绑定任何用户！");
                throw ex;
            }
            // The amount paid is the Sum stored on the order, which Refund lowers after each
            // refund.
            decimal amount = System.Convert.ToDecimal(item["P2175_8_102"]);
            string title = string.Empty;
            string memo = string.Empty;
            // The titles come from the dictionary object for instance 0; each entry's text is read
            // from key P1810_40_339.
            using (CalbeRio.SystemModule.Module.IDictionary dic = (CalbeRio.SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang,false))
            {
                System.Collections.Generic.Dictionary<string, object> dicitem = null;
                dicitem = dic.Get("ElleRex.PurchaseModule", "lang_pay_purchase_title");
                title = dicitem["P1810_40_339"].ToString();
                dicitem = dic.Get("ElleRex.PurchaseModule", "lang_pay_purchase_memo");
                memo = dicitem["P1810_40_339"].ToString();
                // The {#1#} placeholder in the memo is replaced with the order's P2175_8_79 value,
                // which ExecuteService fills from the No field.
                memo = memo.Replace("{#1#}", item["P2175_8_79"].ToString());
            }
            // The first row whose P1810_5_116 matches gives, through its P1810_3_56 value, the
            // instance the money object is created for.
            DataRow[] users = this.Manager.Instances.Select("P1810_5_116='CalbeRio.UserModule'");
            using (CalbeRio.UserModule.User.IMoney money=(CalbeRio.UserModule.User.IMoney)this.Manager.CreateObject("User.Money", System.Convert.ToInt32(users[0]["P1810_3_56"]), this.Lang,false))
            {
                Guid userid = (Guid)supplier["P2175_1_291"];
                decimal balance = money.GetBalance(userid);
                System.Collections.Generic.Dictionary<string, object> moneyData = new System.Collections.Generic.Dictionary<string, object>();
                moneyData["P1580_4_35"] = userid;
                moneyData["P1580_4_36"] = title;
                moneyData["P1580_4_37"] = amount;
                // The money entry carries the payment time that ExecuteService put into data.
                moneyData["P1580_4_38"] = data["P2175_8_130"];
                moneyData["P1580_4_47"] = memo;
                money.Add(moneyData);
            }

            // Paid is set on every call, whatever the earlier pay state was.
            data["P2175_8_127"] = (int)ElleRex.PurchaseModule.PayState.Payed;
            int deliverystate = System.Convert.ToInt32(item["P2175_8_111"]);
            // Any delivery state numerically at or above Recieved also marks the order Completed;
            // a lower state leaves the completion key out of the write.
            if (deliverystate >= System.Convert.ToInt32(ElleRex.PurchaseModule.DeliveryState.Recieved))
                data["P2175_8_136"] = (int)ElleRex.PurchaseModule.CompleteState.Completed;
            this.Dal.Modify(id, data);

        }
        /// <summary>
        /// Posts a negative money entry for the refunded amount to the supplier's bound user,
        /// lowers the stored Sum by that amount, and sets the pay state from what remains.
        /// </summary>
        public void Refund(int id, System.Collections.Generic.Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Refund", guid);
            }

            System.Collections.Generic.Dictionary<string, object> item = this.Dal.Get(id);
            System.Collections.Generic.Dictionary<string, object> saler = new System.Collections.Generic.Dictionary<string, object>();
            using (ISupplier supplier = (ISupplier)this.Manager.CreateObject("Supplier", this.InstanceID,this.Lang,false))
            {
                saler = supplier.Get((Guid)item["P2175_8_81"]);
            }
            // A supplier with no bound user stops the refund before any money entry is written.
            if (object.Equals(saler["P2175_1_291"], Guid.Empty))
            {
                Exception ex = new Exception("供应商未绑定任何用户！");
                throw ex;
            }

            string title = string.Empty;
            string memo = string.Empty;
            using (CalbeRio.SystemModule.Module.IDictionary dic = (CalbeRio.SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
            {
                System.Collections.Generic.Dictionary<string, object> dicitem = null;
                dicitem = dic.Get("ElleRex.PurchaseModule", "lang_refund_purchase_title");
                title = dicitem["P1810_40_339"].ToString();
                dicitem = dic.Get("ElleRex.PurchaseModule", "lang_refund_purchase_memo");
                memo = dicitem["P1810_40_339"].ToString();
                memo = memo.Replace("{#1#}", item["P2175_8_79"].ToString());
            }
            DataRow[] users = this.Manager.Instances.Select("P1810_5_116='CalbeRio.UserModule'");
            using (CalbeRio.UserModule.User.IMoney money = (CalbeRio.UserModule.User.IMoney)this.Manager.CreateObject("User.Money", System.Convert.ToInt32(users[0]["P1810_3_56"]), this.Lang, false))
            {
                //调用退款接口

                Guid userid = (Guid)saler["P2175_1_291"];
                decimal balance = money.GetBalance(userid);
                System.Collections.Generic.Dictionary<string, object> moneyData = new System.Collections.Generic.Dictionary<string, object>();
                moneyData["P1580_4_35"] = userid;
                moneyData["P1580_4_36"] = title;
                // The refund is recorded as a negative amount; a RefundAmount of 30 gives an entry
                // of -30.
                moneyData["P1580_4_37"] = -1 * System.Convert.ToDecimal(data["P2175_8_289"]);
                moneyData["P1580_4_38"] = data["P2175_8_134"];
                moneyData["P1580_4_47"] = memo;
                money.Add(moneyData);
            }

            // With a stored Sum of 100, a refund of 30 leaves 70 and sets Partpayment; a refund of
            // 100 leaves 0 and sets NoPay.
            decimal actualAmount = System.Convert.ToDecimal(item["P2175_8_102"]) - System.Convert.ToDecimal(data["P2175_8_289"]);
            if (actualAmount == 0)
                data["P2175_8_127"] = (int)ElleRex.PurchaseModule.PayState.NoPay;
            else
                data["P2175_8_127"] = (int)ElleRex.PurchaseModule.PayState.Partpayment;
            // Sum is overwritten with what remains, so a second refund is subtracted from the
            // reduced value and a later Pay pays only that.
            data["P2175_8_102"] = actualAmount;
            int deliverystate = System.Convert.ToInt32(item["P2175_8_111"]);
            // As in Pay, any delivery state at or above Recieved also marks the order Completed.
            if (deliverystate >= System.Convert.ToInt32(ElleRex.PurchaseModule.DeliveryState.Recieved))
                data["P2175_8_136"] = (int)ElleRex.PurchaseModule.CompleteState.Completed;
            
            this.Dal.Modify(id, data);
        }
        /// <summary>
        /// Adds the Delivered state to the caller's data under the delivery-state key that Pay and
        /// Refund read.
        /// </summary>
        public void Deliver(int id, System.Collections.Generic.Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Deliver", guid);
            }

            data["P2175_8_111"] = (int)ElleRex.PurchaseModule.DeliveryState.Delivered;
            this.Dal.Modify(id, data);
        }
        /// <summary>
        /// Adds the Recieved state, the level from which Pay and Refund mark the order Completed.
        /// </summary>
        public void ConfirmReceive(int id, System.Collections.Generic.Dictionary<string, object> data)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("ConfirmReceive", guid);
            }

            data["P2175_8_111"] = (int)ElleRex.PurchaseModule.DeliveryState.Recieved;
            this.Dal.Modify(id, data);
        }
        /// <summary>
        /// Works in two calls per file: with isLast false, uploadFile is rewritten into a path
        /// under the instance's data folder plus "acceptbill/"; with isLast true, it is saved on
        /// the row given by the query string ID and the previous file is removed.
        /// </summary>
        public void UploadAcceptbill(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadAcceptbill", Guid.Empty);
            }

            var context = System.Web.HttpContext.Current.Request;
            int ID = System.Convert.ToInt32(context.QueryString["ID"]);
            if (!isLast)
            {
                string datapath = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                datapath += "acceptbill/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(datapath));
                // Convert.ToBoolean returns false for a missing parameter, so the client's own
                // file name is kept unless UploadFileNameBySystem is true; the system name is ID +
                // "_" + the 14-digit local timestamp + the client's extension.
                if (System.Convert.ToBoolean(context.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = datapath + ID + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                    uploadFile = datapath + System.IO.Path.GetFileName(uploadFile);
            }
            else
            {
                // Read through the Dal directly, so the Get rights check is not applied here.
                var item = this.Dal.Get(ID);
                string orgpath = item["P2175_8_109"].ToString();
                // The old file is deleted only when its path differs from the new one (ignoring
                // case), starts with "/" and exists on disk after MapPath.
                if (!orgpath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && (orgpath.StartsWith("/")) && System.IO.File.Exists(this.Manager.MapPath(orgpath)))
                    System.IO.File.Delete(this.Manager.MapPath(orgpath));
                var data = new System.Collections.Generic.Dictionary<string, object>();
                // The new path goes under the same key the Accept branch fills from the Acceptbill
                // field, and the write bypasses the per-row check in this.Modify.
                data["P2175_8_109"] = uploadFile;
                this.Dal.Modify(ID, data);
            }
        }
    }
}
