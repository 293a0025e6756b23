/*
 * Business-layer access to a supplier record and two child record kinds, each usable as an HTTP
 * service or through typed methods. ExecuteService reads "Operation" from the query string, copies
 * posted form fields into a dictionary keyed by storage names such as P2175_1_4, and hands it to
 * Add or Modify. Those methods convert values (empty text to DBNull.Value, text to Guid) before
 * passing the dictionary to the object behind the Dal property. When CheckRight is true, most
 * methods first call ValidateRight with the operation name and the record's Guid, turning an
 * integer inner id into a Guid through Dal.GetGuidFromInnerID. The nested Addresses and Payment
 * classes repeat this pattern with their own keys.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	public class Supplier : DbObjectBase, ISupplier
	{
		public Supplier(int instanceID, string lang, bool checkRight, string database)
			:base(instanceID, lang, checkRight, database){ }

		/// <summary>
		/// Picks one branch by the Operation query value; any other value, including a missing one,
		/// throws. Only Add, List and the two id-conversion branches set result, so Modify,
		/// Recycle, Recover and Delete return null.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				// Only fields that were actually posted become keys, so Add applies its own
				// defaults to the rest; an absent ID field, for example, makes Add generate a new
				// Guid.
				Dictionary<string, object> item = new Dictionary<string,object>();

				string val = null;

				if ((val = context.Request.Form[@"ID"]) != null) item["P2175_1_2"] = val;
				if ((val = context.Request.Form[@"Name"]) != null) item["P2175_1_4"] = val;
				if ((val = context.Request.Form[@"RegionID"]) != null) item["P2175_1_278"] = val;
				if ((val = context.Request.Form[@"Address"]) != null) item["P2175_1_279"] = val;
				if ((val = context.Request.Form[@"Phone"]) != null) item["P2175_1_6"] = val;
				if ((val = context.Request.Form[@"LicenseNumber"]) != null) item["P2175_1_280"] = val;
				if ((val = context.Request.Form[@"FoundedDate"]) != null) item["P2175_1_281"] = val;
				if ((val = context.Request.Form[@"Owner"]) != null) item["P2175_1_282"] = val;
				if ((val = context.Request.Form[@"RegisteredCapital"]) != null) item["P2175_1_283"] = val;
				if ((val = context.Request.Form[@"BusinessScope"]) != null) item["P2175_1_284"] = val;
				if ((val = context.Request.Form[@"Homepage"]) != null) item["P2175_1_285"] = val;
				if ((val = context.Request.Form[@"Description"]) != null) item["P2175_1_9"] = val;
				if ((val = context.Request.Form[@"UserName"]) != null) item["P2175_1_290"] = val;
				if ((val = context.Request.Form[@"UserID"]) != null) item["P2175_1_291"] = val;

				result = Add(item);
			}
			else if (operation == "Modify")
			{
				// The record is addressed by its integer inner id; Convert.ToInt32 returns 0 for a
				// missing value and throws FormatException for non-numeric text.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// Only posted fields are put into changes, so the dictionary holds just the
				// columns the caller sent.
				Dictionary<string, object> changes = new Dictionary<string,object>();

				string val = null;

				if ((val = context.Request.Form[@"ID"]) != null) changes["P2175_1_2"] = val;
				if ((val = context.Request.Form[@"Name"]) != null) changes["P2175_1_4"] = val;
				if ((val = context.Request.Form[@"RegionID"]) != null) changes["P2175_1_278"] = val;
				if ((val = context.Request.Form[@"Address"]) != null) changes["P2175_1_279"] = val;
				if ((val = context.Request.Form[@"Phone"]) != null) changes["P2175_1_6"] = val;
				if ((val = context.Request.Form[@"LicenseNumber"]) != null) changes["P2175_1_280"] = val;
				if ((val = context.Request.Form[@"FoundedDate"]) != null) changes["P2175_1_281"] = val;
				if ((val = context.Request.Form[@"Owner"]) != null) changes["P2175_1_282"] = val;
				if ((val = context.Request.Form[@"RegisteredCapital"]) != null) changes["P2175_1_283"] = val;
				if ((val = context.Request.Form[@"BusinessScope"]) != null) changes["P2175_1_284"] = val;
				if ((val = context.Request.Form[@"Homepage"]) != null) changes["P2175_1_285"] = val;
				if ((val = context.Request.Form[@"Description"]) != null) changes["P2175_1_9"] = val;
				if ((val = context.Request.Form[@"UserName"]) != null) changes["P2175_1_290"] = val;
				if ((val = context.Request.Form[@"UserID"]) != null) changes["P2175_1_291"] = val;

				Modify(id, changes);
			}
			else if (operation == "Recycle")
			{
				// ID holds pipe-separated inner ids; "12|15|" splits into "12", "15" and "", and
				// the empty trailing entry is skipped below.
				string sids = context.Request.QueryString["ID"];
				string[] ids = sids.Split('|');
				for (int i = 0; i < ids.Length; i++)
				{
					if (string.IsNullOrEmpty(ids[i])) continue;
					Recycle(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Recover")
			{
				string sids = context.Request.QueryString["ID"];
				string[] ids = sids.Split('|');
				for (int i = 0; i < ids.Length; i++)
				{
					if (string.IsNullOrEmpty(ids[i])) continue;
					Recover(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Delete")
			{
				string sids = context.Request.QueryString["ID"];
				string[] ids = sids.Split('|');
				for (int i = 0; i < ids.Length; i++)
				{
					if (string.IsNullOrEmpty(ids[i])) continue;

					// After the first array position, the current Dal unit of work is ended and a
					// new one begun with the same instance, language and right-check settings
					// before each delete. With ID "3|7", 3 is deleted in the existing session,
					// then EndWork and BeginWork run before 7 is deleted. The test uses the array
					// index, so with "|7" the restart also happens before 7.
					if (i > 0)
					{
						Dal.EndWork();
						Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
					}

					Delete(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "List")
			{
				string val = null;
				// Stay -1 when Page or PageSize is not given; the values go to Dal.List unchanged.
				int pagenum = -1, pagesize = -1;
				if ((val = context.Request.QueryString["Page"]) != null) pagenum = Convert.ToInt32(val);
				if ((val = context.Request.QueryString["PageSize"]) != null) pagesize = Convert.ToInt32(val);
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];

				result = List(pagenum, pagesize, condition, sort);
			}
			else if (operation == "GetInnerIDFromGuid")
			{
				// The Guid constructor throws for null or malformed text, so a bad ID fails before
				// any Dal call.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				result = GetInnerIDFromGuid(guid);
			}
			else if (operation == "GetGuidFromInnerID")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetGuidFromInnerID(id);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result;
		}

		/// <summary>
		/// Passes straight through to Dal, with no ValidateRight call.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// Accepts either a Guid or an inner id. The rights check needs a Guid, so a non-Guid id is
		/// converted first; the raw id is still what Dal.Get receives.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			if (CheckRight)
			{
				Guid instanceID;
				if (id is Guid) instanceID = (Guid)id;
				else instanceID = Dal.GetGuidFromInnerID(id);

				ValidateRight("Get", instanceID);
			}

			return Dal.Get(id);
		}

		/// <summary>
		/// Casts the base class's DalBase to the supplier interface on every access; an explicit
		/// cast to the wrong type throws InvalidCastException.
		/// </summary>
		private ElleRex.PurchaseModule.Dal.ISupplier Dal
		{
			get { return (ElleRex.PurchaseModule.Dal.ISupplier)base.DalBase; }
		}

		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				// No record exists yet, so the check is made against Guid.Empty rather than a
				// record Guid.
				ValidateRight("Add", Guid.Empty);
			}

			if (!item.ContainsKey("P2175_1_2") || item["P2175_1_2"].ToString() == string.Empty) item["P2175_1_2"] = Guid.NewGuid();
			else if (!(item["P2175_1_2"] is Guid)) item["P2175_1_2"] = new Guid(item["P2175_1_2"].ToString());

			//locate region
			if (item.ContainsKey("P2175_1_278"))
			{
				// Both empty text and the text form of Guid.Empty are stored as DBNull.Value; any
				// other text must parse as a Guid.
				string v1 = item["P2175_1_278"].ToString();
				if (v1 == string.Empty || v1 == Guid.Empty.ToString()) item["P2175_1_278"] = DBNull.Value;
				else item["P2175_1_278"] = new Guid(v1);
			}
			// These text columns become DBNull.Value when null or empty, since Convert.ToString
			// turns null into an empty string. Keys not handled here, such as P2175_1_283, keep
			// whatever value the caller gave.
			if (item.ContainsKey("P2175_1_279"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_279"]))) item["P2175_1_279"] = DBNull.Value;
			if (item.ContainsKey("P2175_1_280"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_280"]))) item["P2175_1_280"] = DBNull.Value;
			if (item.ContainsKey("P2175_1_281"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_281"]))) item["P2175_1_281"] = DBNull.Value;
			if (item.ContainsKey("P2175_1_282"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_282"]))) item["P2175_1_282"] = DBNull.Value;
			if (item.ContainsKey("P2175_1_284"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_284"]))) item["P2175_1_284"] = DBNull.Value;
			if (item.ContainsKey("P2175_1_285"))
				if (string.IsNullOrEmpty(Convert.ToString(item["P2175_1_285"]))) item["P2175_1_285"] = DBNull.Value;
			// Uses the same rule as P2175_1_278: empty or Guid.Empty text becomes DBNull.Value,
			// anything else is parsed as a Guid.
			if (item.ContainsKey("P2175_1_291"))
			{
				string v1 = item["P2175_1_291"].ToString();
				if (v1 == string.Empty||v1 == Guid.Empty.ToString()) item["P2175_1_291"] = DBNull.Value;
				else item["P2175_1_291"] = new Guid(v1);
			}
			

			// When Manager.User is set, its "Name" and "ID" entries overwrite P2175_1_262 and
			// P2175_1_263, and "ID" must parse as a Guid. When it is null, any caller-supplied
			// values for these keys are kept.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
				item["P2175_1_262"] = user["Name"];
				item["P2175_1_263"] = new Guid(user["ID"]);
			}

			// A supplied P2175_1_266 is converted to DateTime, otherwise the current time is used;
			// P2175_1_267 is set to the current time on every add.
			if (item.ContainsKey("P2175_1_266")) item["P2175_1_266"] = Convert.ToDateTime(item["P2175_1_266"]);
			else item["P2175_1_266"] = DateTime.Now;
			item["P2175_1_267"] = DateTime.Now;

			// The same dictionary the caller passed is modified in place, so after the call it
			// holds the converted values.
			Dal.Add(item);

			return (Guid)item["P2175_1_2"];
		}

		/// <summary>
		/// Normalizes the same keys as Add, but never generates P2175_1_2; it only parses it when
		/// present.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid instanceID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", instanceID);
			}

			if (changes.ContainsKey("P2175_1_2")&&!(changes["P2175_1_2"] is Guid))
				changes["P2175_1_2"] = new Guid(changes["P2175_1_2"].ToString());
			if (changes.ContainsKey("P2175_1_278"))
			{
				string v1 = changes["P2175_1_278"].ToString();
				if (v1 == string.Empty || v1 == Guid.Empty.ToString()) changes["P2175_1_278"] = DBNull.Value;
				else changes["P2175_1_278"] = new Guid(v1);
			}
			if (changes.ContainsKey("P2175_1_279"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_279"]))) changes["P2175_1_279"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_280"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_280"]))) changes["P2175_1_280"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_281"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_281"]))) changes["P2175_1_281"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_282"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_282"]))) changes["P2175_1_282"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_284"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_284"]))) changes["P2175_1_284"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_285"))
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_1_285"]))) changes["P2175_1_285"] = DBNull.Value;
			if (changes.ContainsKey("P2175_1_291"))
			{
				string v1 = changes["P2175_1_291"].ToString();
				if (v1 == string.Empty || v1 == Guid.Empty.ToString()) changes["P2175_1_291"] = DBNull.Value;
				else changes["P2175_1_291"] = new Guid(v1);
			}

			// Writes the user into P2175_1_265 and P2175_1_264, not the columns Add uses.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
				changes["P2175_1_265"] = user["Name"];
				changes["P2175_1_264"] = new Guid(user["ID"]);
			}

			// Unlike Add, no timestamp is set here; P2175_1_267 is only converted when the caller
			// supplies it.
			if (changes.ContainsKey("P2175_1_267")) changes["P2175_1_267"] = Convert.ToDateTime(changes["P2175_1_267"]);

			Dal.Modify(id, changes);
		}

		/// <summary>
		/// Marks the record by setting P2175_1_268 to true through Dal.Modify rather than removing
		/// it. Recover sets the same key back to false. Neither path goes through Modify, so no
		/// user columns are written.
		/// </summary>
		public void Recycle(int id)
		{
			if (CheckRight)
			{
				Guid instanceID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recycle", instanceID);
			}

			Dictionary<string, object> changes = new Dictionary<string,object>();
			changes["P2175_1_268"] = true;

			Dal.Modify(id, changes);
		}

		public void Recover(int id)
		{
			if (CheckRight)
			{
				Guid instanceID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recover", instanceID);
			}

			Dictionary<string, object> changes = new Dictionary<string,object>();
			changes["P2175_1_268"] = false;

			Dal.Modify(id, changes);
		}

		/// <summary>
		/// After the optional rights check, removes the row through Dal.Delete, unlike Recycle.
		/// </summary>
		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid instanceID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", instanceID);
			}

			Dal.Delete(id);
		}

		/// <summary>
		/// The rights check uses Guid.Empty because a list is not tied to one record. Condition and
		/// sort text are passed to Dal.List as given.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}

			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// Unlike List, makes no ValidateRight call before counting.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}

		#region 子对象

		/// <summary>
		/// Child record type under a supplier. Its ExecuteService offers no Recycle, Recover or
		/// GetGuidFromInnerID operations.
		/// </summary>
		public class Addresses : DbObjectBase, ElleRex.PurchaseModule.Supplier.IAddresses
		{
			public Addresses(int instanceID, string lang, bool checkRight, string database)
				:base(instanceID, lang, checkRight, database){ }

			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					Dictionary<string, object> item = new Dictionary<string,object>();

					string val = null;

					// Add reads P2175_2_15 without checking for it, so a request without
					// SupplierID throws KeyNotFoundException.
					if ((val = context.Request.Form[@"SupplierID"]) != null) item["P2175_2_15"] = val;
					if ((val = context.Request.Form[@"RegionID"]) != null) item["P2175_2_16"] = val;
					if ((val = context.Request.Form[@"Address"]) != null) item["P2175_2_17"] = val;
					if ((val = context.Request.Form[@"Zip"]) != null) item["P2175_2_18"] = val;
					if ((val = context.Request.Form[@"IsDefault"]) != null) item["P2175_2_19"] = val;

					result = Add(item);
				}
				else if (operation == "Modify")
				{
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);

					Dictionary<string, object> changes = new Dictionary<string,object>();

					string val = null;

					// SupplierID is not read here, so this path cannot move an address to another
					// supplier.
					if ((val = context.Request.Form[@"RegionID"]) != null) changes["P2175_2_16"] = val;
					if ((val = context.Request.Form[@"Address"]) != null) changes["P2175_2_17"] = val;
					if ((val = context.Request.Form[@"Zip"]) != null) changes["P2175_2_18"] = val;
					if ((val = context.Request.Form[@"IsDefault"]) != null) changes["P2175_2_19"] = val;

					Modify(id, changes);
				}
				else if (operation == "Delete")
				{
					string sids = context.Request.QueryString["ID"];
					// Unlike the supplier's Delete branch, all ids here are deleted in the same
					// unit of work.
					string[] ids = sids.Split('|');
					for (int i = 0; i < ids.Length; i++)
					{
						if (string.IsNullOrEmpty(ids[i])) continue;
						Delete(Convert.ToInt32(ids[i]));
					}
				}
				else if (operation == "List")
				{
					string val = null;
					int pagenum = -1, pagesize = -1;
					if ((val = context.Request.QueryString["Page"]) != null) pagenum = Convert.ToInt32(val);
					if ((val = context.Request.QueryString["PageSize"]) != null) pagesize = Convert.ToInt32(val);
					string condition = context.Request.QueryString["Condition"];
					string sort = context.Request.QueryString["Sort"];

					result = List(pagenum, pagesize, condition, sort);
				}
				else if (operation == "GetInnerIDFromGuid")
				{
					Guid guid = new Guid(context.Request.QueryString["ID"]);
					result = GetInnerIDFromGuid(guid);
				}
				else
				{
					throw new Exception("lang_header_param");
				}

				return result;
			}

			public int GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}

			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			public Dictionary<string, object> Get(object id)
			{
				if (CheckRight)
				{
					Guid instanceID;
					if (id is Guid) instanceID = (Guid)id;
					else instanceID = Dal.GetGuidFromInnerID(id);

					ValidateRight("Get", instanceID);
				}

				return Dal.Get(id);
			}

			private ElleRex.PurchaseModule.Dal.Supplier.IAddresses Dal
			{
				get { return (ElleRex.PurchaseModule.Dal.Supplier.IAddresses)base.DalBase; }
			}

			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}

				// Missing or empty gets a new Guid, text is parsed, and a Guid is kept. This value
				// is returned so the caller learns the new address identifier.
				if (!item.ContainsKey("P2175_2_13") || item["P2175_2_13"].ToString() == string.Empty) item["P2175_2_13"] = Guid.NewGuid();
				else if (!(item["P2175_2_13"] is Guid)) item["P2175_2_13"] = new Guid(item["P2175_2_13"].ToString());
				// Required key: the parent supplier reference must be present and parse as a Guid,
				// or Add throws before calling Dal.
				if (!(item["P2175_2_15"] is Guid)) item["P2175_2_15"] = new Guid(item["P2175_2_15"].ToString());
				// Empty or Guid.Empty text becomes DBNull.Value; other keys such as P2175_2_19
				// pass through as posted text.
				if (item.ContainsKey("P2175_2_16"))
				{
					string v1 = item["P2175_2_16"].ToString();
					if (v1 == string.Empty || v1 == Guid.Empty.ToString()) item["P2175_2_16"] = DBNull.Value;
					else item["P2175_2_16"] = new Guid(v1);
				}

				Dal.Add(item);

				return (Guid)item["P2175_2_13"];
			}

			/// <summary>
			/// Only P2175_2_16 is normalized here, and no user or time columns are added.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				if (CheckRight)
				{
					Guid instanceID = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", instanceID);
				}

				//locate region
		        if (changes.ContainsKey("P2175_2_16"))
		        {
			        string v1 = changes["P2175_2_16"].ToString();
			        if (v1 == string.Empty || v1 == Guid.Empty.ToString()) changes["P2175_2_16"] = DBNull.Value;
			        else changes["P2175_2_16"] = new Guid(v1);
		        }

				Dal.Modify(id, changes);
			}

			public void Delete(int id)
			{
				if (CheckRight)
				{
					Guid instanceID = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", instanceID);
				}

				Dal.Delete(id);
			}

			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (CheckRight)
				{
					ValidateRight("List", Guid.Empty);
				}

				return Dal.List(page, pageSize, condition, sort);
			}

			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}
		}

		/// <summary>
		/// Second child record type under a supplier, following the same service and method pattern
		/// as Addresses.
		/// </summary>
		public class Payment : DbObjectBase, ElleRex.PurchaseModule.Supplier.IPayment
		{
			public Payment(int instanceID, string lang, bool checkRight, string database)
				:base(instanceID, lang, checkRight, database){ }

			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					Dictionary<string, object> item = new Dictionary<string,object>();

					string val = null;

					if ((val = context.Request.Form[@"SupplierID"]) != null) item["P2175_3_23"] = val;
					if ((val = context.Request.Form[@"Type"]) != null) item["P2175_3_24"] = val;
					if ((val = context.Request.Form[@"Name"]) != null) item["P2175_3_25"] = val;
					if ((val = context.Request.Form[@"AccountName"]) != null) item["P2175_3_26"] = val;
					if ((val = context.Request.Form[@"Account"]) != null) item["P2175_3_27"] = val;
					if ((val = context.Request.Form[@"IsDefault"]) != null) item["P2175_3_28"] = val;

					result = Add(item);
				}
				else if (operation == "Modify")
				{
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);

					Dictionary<string, object> changes = new Dictionary<string,object>();

					string val = null;

					// Unlike Addresses, Modify accepts SupplierID, and Modify passes it to Dal as
					// posted text without Guid conversion.
					if ((val = context.Request.Form[@"SupplierID"]) != null) changes["P2175_3_23"] = val;
					if ((val = context.Request.Form[@"Type"]) != null) changes["P2175_3_24"] = val;
					if ((val = context.Request.Form[@"Name"]) != null) changes["P2175_3_25"] = val;
					if ((val = context.Request.Form[@"AccountName"]) != null) changes["P2175_3_26"] = val;
					if ((val = context.Request.Form[@"Account"]) != null) changes["P2175_3_27"] = val;
					if ((val = context.Request.Form[@"IsDefault"]) != null) changes["P2175_3_28"] = val;

					Modify(id, changes);
				}
				else if (operation == "Delete")
				{
					// Every listed id is deleted in the same unit of work; empty entries are
					// skipped.
					string sids = context.Request.QueryString["ID"];
					string[] ids = sids.Split('|');
					for (int i = 0; i < ids.Length; i++)
					{
						if (string.IsNullOrEmpty(ids[i])) continue;
						Delete(Convert.ToInt32(ids[i]));
					}
				}
				else if (operation == "List")
				{
					string val = null;
					int pagenum = -1, pagesize = -1;
					if ((val = context.Request.QueryString["Page"]) != null) pagenum = Convert.ToInt32(val);
					if ((val = context.Request.QueryString["PageSize"]) != null) pagesize = Convert.ToInt32(val);
					string condition = context.Request.QueryString["Condition"];
					string sort = context.Request.QueryString["Sort"];

					result = List(pagenum, pagesize, condition, sort);
				}
				else if (operation == "GetInnerIDFromGuid")
				{
					Guid guid = new Guid(context.Request.QueryString["ID"]);
					result = GetInnerIDFromGuid(guid);
				}
				else
				{
					throw new Exception("lang_header_param");
				}

				return result;
			}

			public int GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}

			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			public Dictionary<string, object> Get(object id)
			{
				if (CheckRight)
				{
					Guid instanceID;
					if (id is Guid) instanceID = (Guid)id;
					else instanceID = Dal.GetGuidFromInnerID(id);

					ValidateRight("Get", instanceID);
				}

				return Dal.Get(id);
			}

			private ElleRex.PurchaseModule.Dal.Supplier.IPayment Dal
			{
				get { return (ElleRex.PurchaseModule.Dal.Supplier.IPayment)base.DalBase; }
			}

			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}

				// Missing or empty gets a new Guid, text is parsed, and a Guid is kept; the value
				// is returned after Dal.Add.
				if (!item.ContainsKey("P2175_3_21") || item["P2175_3_21"].ToString() == string.Empty) item["P2175_3_21"] = Guid.NewGuid();
				else if (!(item["P2175_3_21"] is Guid)) item["P2175_3_21"] = new Guid(item["P2175_3_21"].ToString());
				// Reads P2175_3_23 without a ContainsKey test, so a missing SupplierID throws
				// KeyNotFoundException; text must parse as a Guid.
				if (!(item["P2175_3_23"] is Guid)) item["P2175_3_23"] = new Guid(item["P2175_3_23"].ToString());

				Dal.Add(item);

				return (Guid)item["P2175_3_21"];
			}

			/// <summary>
			/// After the optional rights check, passes changes to Dal unconverted.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				if (CheckRight)
				{
					Guid instanceID = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", instanceID);
				}

				Dal.Modify(id, changes);
			}

			public void Delete(int id)
			{
				if (CheckRight)
				{
					Guid instanceID = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", instanceID);
				}

				Dal.Delete(id);
			}

			/// <summary>
			/// The rights check uses Guid.Empty, and the paging values and filter text are passed
			/// through unchanged.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (CheckRight)
				{
					ValidateRight("List", Guid.Empty);
				}

				return Dal.List(page, pageSize, condition, sort);
			}

			/// <summary>
			/// Counts through Dal with no ValidateRight call, as in the other two classes.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}
		}
		#endregion
	}
}
