/*
 * Exposes stock-in records and their detail rows both over HTTP and through direct calls.
 * ExecuteService reads the Operation query value and routes it to Add, Modify, Delete, List or a
 * Guid/inner-ID lookup. Posted form fields are copied under P2295_2_* keys (P2295_3_* for Detail),
 * but only when the field was posted. The business methods then convert the Guid-valued keys and
 * stamp creator and time before handing the dictionary to the data layer reached through the Dal
 * property. When CheckRight is set, Get, Add, Modify, Delete and List first call ValidateRight
 * with the operation name and, where one exists, the record's Guid.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	public class StockIn : DbObjectBase, IStockIn
	{
		public StockIn(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
		{
		}

		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// A missing Operation leaves op null, which matches no branch and ends in the
			// exception at the bottom.
			string op = context.Request.QueryString["Operation"];

			if(op == "Add")
			{
				// Only fields present in the form are copied, so an absent field leaves its key
				// out and Add applies its own default; a posted empty ID also makes Add generate
				// the Guid.
				Dictionary<string, object> item = new Dictionary<string, object>();
				string val = null;
				val = context.Request.Form["ID"];
				if(val != null) item["P2295_2_21"] = val;
				val = context.Request.Form["No"];
				if(val != null) item["P2295_2_48"] = val;
				val = context.Request.Form["WarehouseID"];
				if(val != null) item["P2295_2_23"] = val;
				val = context.Request.Form["PurchaseID"];
				if(val != null) item["P2295_2_24"] = val;
				val = context.Request.Form["PurchaseNo"];
				if(val != null) item["P2295_2_25"] = val;
				val = context.Request.Form["Creator"];
				if(val != null) item["P2295_2_26"] = val;
				val = context.Request.Form["CreatorID"];
				if(val != null) item["P2295_2_27"] = val;
				val = context.Request.Form["CreateTime"];
				if(val != null) item["P2295_2_28"] = val;
				val = context.Request.Form["Auditor"];
				if(val != null) item["P2295_2_29"] = val;
				val = context.Request.Form["AuditorID"];
				if(val != null) item["P2295_2_30"] = val;
				val = context.Request.Form["AuditTime"];
				if(val != null) item["P2295_2_31"] = val;
				val = context.Request.Form["Memo"];
				if(val != null) item["P2295_2_32"] = val;
				result = Add(item);
			}
			else if(op == "Modify")
			{
				// The record to change is chosen by the integer inner ID in the query string,
				// while a posted ID form field goes into changes as P2295_2_21, a separate value.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string val = null;
				val = context.Request.Form["ID"];
				if(val != null) changes["P2295_2_21"] = val;
				val = context.Request.Form["No"];
				if(val != null) changes["P2295_2_48"] = val;
				val = context.Request.Form["WarehouseID"];
				if(val != null) changes["P2295_2_23"] = val;
				val = context.Request.Form["PurchaseID"];
				if(val != null) changes["P2295_2_24"] = val;
				val = context.Request.Form["PurchaseNo"];
				if(val != null) changes["P2295_2_25"] = val;
				val = context.Request.Form["Creator"];
				if(val != null) changes["P2295_2_26"] = val;
				val = context.Request.Form["CreatorID"];
				if(val != null) changes["P2295_2_27"] = val;
				val = context.Request.Form["CreateTime"];
				if(val != null) changes["P2295_2_28"] = val;
				val = context.Request.Form["Auditor"];
				if(val != null) changes["P2295_2_29"] = val;
				val = context.Request.Form["AuditorID"];
				if(val != null) changes["P2295_2_30"] = val;
				val = context.Request.Form["AuditTime"];
				if(val != null) changes["P2295_2_31"] = val;
				val = context.Request.Form["Memo"];
				if(val != null) changes["P2295_2_32"] = val;
				Modify(id, changes);
			}
			else if(op == "Delete")
			{
				// ID is required here and holds pipe-separated inner IDs; for example ID=5|7|
				// splits into "5", "7" and "", and the trailing empty entry is skipped.
				string[] ids = context.Request.QueryString["ID"].Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					if(string.IsNullOrEmpty(ids[i])) continue;
					// From the second entry on, the current work session is ended and a new one
					// begun with the same instance, language and right-check settings and an empty
					// database string, so each later deletion runs in its own session; the test is
					// on the index, so it fires even when entry 0 was empty.
					if(i > 0)
					{
						Dal.EndWork();
						Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
					}
					Delete(Convert.ToInt32(ids[i]));
				}
			}
			else if(op == "List")
			{
				string val = null;
				// Page and PageSize default to -1 when absent; per List's contract a page size of
				// -1 returns every record.
				int page = -1; val = context.Request.QueryString["Page"]; if(val != null) page = Convert.ToInt32(val);
				int pageSize = -1; val = context.Request.QueryString["PageSize"]; if(val != null) pageSize = Convert.ToInt32(val);
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = List(page, pageSize, condition, sort);
			}
			else if(op == "GetInnerIDFromGuid")
			{
				// The query ID must be Guid text here; new Guid throws FormatException otherwise.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				result = this.GetInnerIDFromGuid(guid);
			}
			else if(op == "GetGuidFromInnerID")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = this.GetGuidFromInnerID(id);
			}
			else throw new Exception("lang_header_param");
			return result;
		}

		/// <summary>
		/// Casts the DalBase set up by DbObjectBase to this entity's data interface on each access;
		/// every business method below goes through it.
		/// </summary>
		private Dal.IStockIn Dal { get { return (Dal.IStockIn)DalBase; } }
		#region Ins

		/// <summary>
		/// 通过 Guid 获取 InnerID
		/// </summary>
		/// <param name="guid">Guid</param>
		/// <returns>InnerID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}
		/// <summary>
		/// 通过 InnerID 获取 Guid
		/// </summary>
		/// <param name="id">InnerID</param>
		/// <returns>Guid</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 获取
		/// </summary>
		/// <param name="id">编号</param>
		/// <returns></returns>
		public Dictionary<string, object> Get(object id)
		{
			// The right check needs a Guid, so an inner ID is first resolved to one; Dal.Get still
			// receives the id in whichever form the caller passed.
			if (CheckRight)
			{
				Guid guid;
				if (id is Guid)
					guid = (Guid)id;
				else
					guid = Dal.GetGuidFromInnerID(id);
			
				ValidateRight("Get", guid);
			}
			return Dal.Get(id);
		}
		/// <summary>
		/// 增加
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}

			// An absent or empty P2295_2_21 gets a fresh Guid; a non-empty string is parsed, so
			// malformed text throws before anything is stored.
			if (item.ContainsKey("P2295_2_21") == false || item["P2295_2_21"].ToString() == string.Empty)
				item["P2295_2_21"] = Guid.NewGuid();
			else if ((item["P2295_2_21"] is Guid) == false)
				item["P2295_2_21"] = new Guid(item["P2295_2_21"].ToString());
			// P2295_2_23 has no ContainsKey guard, so the caller must supply it; P2295_2_24 and
			// P2295_2_30 are parsed only if present.
			if ((item["P2295_2_23"] is Guid) == false)
				item["P2295_2_23"] = new Guid(item["P2295_2_23"].ToString());
			if (item.ContainsKey("P2295_2_24") && (item["P2295_2_24"] is Guid) == false)
				item["P2295_2_24"] = new Guid(item["P2295_2_24"].ToString());
			if (item.ContainsKey("P2295_2_30") && (item["P2295_2_30"] is Guid) == false)
				item["P2295_2_30"] = new Guid(item["P2295_2_30"].ToString());

			// When a user is signed in, P2295_2_26 and P2295_2_27 are overwritten from the user's
			// Name and ID, replacing any posted Creator values; with no user, posted values pass
			// through as strings.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
				item["P2295_2_26"] = user["Name"];
				item["P2295_2_27"] = new Guid(user["ID"]);
			}

			// A supplied P2295_2_28 goes through Convert.ToDateTime, so text that isn't a date
			// throws; otherwise the current server time is used.
			if (item.ContainsKey("P2295_2_28"))
				item["P2295_2_28"] = Convert.ToDateTime(item["P2295_2_28"]);
			else
				item["P2295_2_28"] = DateTime.Now;

			Dal.Add(item);

			// The cast holds because every branch above leaves a Guid under P2295_2_21.
			return (Guid)item["P2295_2_21"];
		}
		/// <summary>
		/// 修改
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="changes"></param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}

			// Only the Guid keys are normalized; other values reach Dal.Modify as posted strings,
			// and unlike Add no user or time fields are stamped.
			if (changes.ContainsKey("P2295_2_21") && (changes["P2295_2_21"] is Guid) == false)
				changes["P2295_2_21"] = new Guid(changes["P2295_2_21"].ToString());
			if (changes.ContainsKey("P2295_2_23") && (changes["P2295_2_23"] is Guid) == false)
				changes["P2295_2_23"] = new Guid(changes["P2295_2_23"].ToString());
			if (changes.ContainsKey("P2295_2_24") && (changes["P2295_2_24"] is Guid) == false)
				changes["P2295_2_24"] = new Guid(changes["P2295_2_24"].ToString());
			if (changes.ContainsKey("P2295_2_30") && (changes["P2295_2_30"] is Guid) == false)
				changes["P2295_2_30"] = new Guid(changes["P2295_2_30"].ToString());

			Dal.Modify(id, changes);
		}
		/// <summary>
		/// 彻底删除
		/// </summary>
		/// <param name="id">编号</param>
		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}

			Dal.Delete(id);
		}
		/// <summary>
		/// 列出记录
		/// </summary>
		/// <param name="page">页码</param>
		/// <param name="pageSize">每页记录数，若为-1则返回全部记录</param>
		/// <param name="condition">筛选条件</param>
		/// <param name="sort">排序方向</param>
		/// <returns></returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}

			return Dal.List(page, pageSize, condition, sort);
		}
		/// <summary>
		/// 取得记录数
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public int GetRecordCount(string condition)
		{
			// Unlike List, no right check is made before counting.
			return Dal.GetRecordCount(condition);
		}
		#endregion

		/// <summary>
		/// Detail rows have their own ExecuteService and data interface; P2295_3_36 holds the Guid
		/// posted as StockInID.
		/// </summary>
		public class Detail : DbObjectBase, ElleRex.WarehouseModule.StockIn.IDetail
		{
			public Detail(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
			{
			}

			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string op = context.Request.QueryString["Operation"];

				if(op == "Add")
				{
					Dictionary<string, object> item = new Dictionary<string, object>();
					string val = null;
					val = context.Request.Form["StockInID"];
					if(val != null) item["P2295_3_36"] = val;
					val = context.Request.Form["GoodsName"];
					if(val != null) item["P2295_3_37"] = val;
					val = context.Request.Form["GoodsNo"];
					if(val != null) item["P2295_3_38"] = val;
					val = context.Request.Form["GoodsBarCode"];
					if(val != null) item["P2295_3_39"] = val;
					val = context.Request.Form["GoodsSpec"];
					if(val != null) item["P2295_3_40"] = val;
					val = context.Request.Form["Price"];
					if(val != null) item["P2295_3_41"] = val;
					val = context.Request.Form["Amount"];
					if(val != null) item["P2295_3_42"] = val;
					val = context.Request.Form["Memo"];
					if(val != null) item["P2295_3_43"] = val;
					result = Add(item);
				}
				else if(op == "Modify")
				{
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);
					Dictionary<string, object> changes = new Dictionary<string, object>();
					string val = null;
					val = context.Request.Form["StockInID"];
					if(val != null) changes["P2295_3_36"] = val;
					val = context.Request.Form["GoodsName"];
					if(val != null) changes["P2295_3_37"] = val;
					val = context.Request.Form["GoodsNo"];
					if(val != null) changes["P2295_3_38"] = val;
					val = context.Request.Form["GoodsBarCode"];
					if(val != null) changes["P2295_3_39"] = val;
					val = context.Request.Form["GoodsSpec"];
					if(val != null) changes["P2295_3_40"] = val;
					val = context.Request.Form["Price"];
					if(val != null) changes["P2295_3_41"] = val;
					val = context.Request.Form["Amount"];
					if(val != null) changes["P2295_3_42"] = val;
					val = context.Request.Form["Memo"];
					if(val != null) changes["P2295_3_43"] = val;
					Modify(id, changes);
				}
				else if(op == "Delete")
				{
					// Unlike the stock-in Delete, every ID here is deleted within the same work
					// session.
					string[] ids = context.Request.QueryString["ID"].Split('|');
					for(int i=0;i<ids.Length;i++)
					{
						if(string.IsNullOrEmpty(ids[i])) continue;
						Delete(Convert.ToInt32(ids[i]));
					}
				}
				else if(op == "List")
				{
					string val = null;
					int page = -1; val = context.Request.QueryString["Page"]; if(val != null) page = Convert.ToInt32(val);
					int pageSize = -1; val = context.Request.QueryString["PageSize"]; if(val != null) pageSize = Convert.ToInt32(val);
					string condition = context.Request.QueryString["Condition"];
					string sort = context.Request.QueryString["Sort"];
					result = List(page, pageSize, condition, sort);
				}
				else if(op == "GetInnerIDFromGuid")
				{
					Guid guid = new Guid(context.Request.QueryString["ID"]);
					result = this.GetInnerIDFromGuid(guid);
				}
				else throw new Exception("lang_header_param");
				return result;
			}

			private Dal.StockIn.IDetail Dal { get { return (Dal.StockIn.IDetail)DalBase; } }
			#region Ins

			/// <summary>
			/// 通过 Guid 获取 InnerID
			/// </summary>
			/// <param name="guid">Guid</param>
			/// <returns>InnerID</returns>
			public int GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}
			/// <summary>
			/// 通过 InnerID 获取 Guid
			/// </summary>
			/// <param name="id">InnerID</param>
			/// <returns>Guid</returns>
			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			/// <summary>
			/// 获取
			/// </summary>
			/// <param name="id">编号</param>
			/// <returns></returns>
			public Dictionary<string, object> Get(object id)
			{
				if (CheckRight)
				{
					Guid guid;
					if (id is Guid)
						guid = (Guid)id;
					else
						guid = Dal.GetGuidFromInnerID(id);

					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}
			/// <summary>
			/// 增加
			/// </summary>
			/// <param name="item"></param>
			/// <returns></returns>
			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}

				// No form field maps to P2295_3_34, so requests through ExecuteService always get
				// a newly generated Guid; direct callers may supply one as a Guid or Guid text.
				if (item.ContainsKey("P2295_3_34") == false || item["P2295_3_34"].ToString() == string.Empty)
					item["P2295_3_34"] = Guid.NewGuid();
				else if ((item["P2295_3_34"] is Guid) == false)
					item["P2295_3_34"] = new Guid(item["P2295_3_34"].ToString());
				// P2295_3_36 is required and must be a Guid or Guid text.
				if ((item["P2295_3_36"] is Guid) == false)
					item["P2295_3_36"] = new Guid(item["P2295_3_36"].ToString());

				Dal.Add(item);

				return (Guid)item["P2295_3_34"];
			}
			/// <summary>
			/// 修改
			/// </summary>
			/// <param name="id">编号</param>
			/// <param name="changes"></param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", guid);
				}

				// changes is forwarded as given, so values such as P2295_3_36 stay strings here.
				Dal.Modify(id, changes);
			}
			/// <summary>
			/// 彻底删除
			/// </summary>
			/// <param name="id">编号</param>
			public void Delete(int id)
			{
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}

				Dal.Delete(id);
			}
			/// <summary>
			/// 列出记录
			/// </summary>
			/// <param name="page">页码</param>
			/// <param name="pageSize">每页记录数，若为-1则返回全部记录</param>
			/// <param name="condition">筛选条件</param>
			/// <param name="sort">排序方向</param>
			/// <returns></returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (CheckRight)
				{
					ValidateRight("List", Guid.Empty);
				}

				return Dal.List(page, pageSize, condition, sort);
			}
			/// <summary>
			/// 取得记录数
			/// </summary>
			/// <param name="condition"></param>
			/// <returns></returns>
			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}
			#endregion
		}
	}
}
