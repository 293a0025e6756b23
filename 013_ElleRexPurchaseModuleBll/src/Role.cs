/*
 * Turns web requests into calls on role records, whose fields are keyed by P2175_17_* names.
 * ExecuteService reads the Operation query value, copies the posted ID, No and Name into a
 * dictionary, and calls Add, Modify, Delete, List or an ID converter. When CheckRight is set, Get,
 * Add, Modify, Delete and List call ValidateRight first. All storage goes through the Dal
 * property, which casts the inherited DalBase to the data-layer role interface. Only P2175_17_249
 * is converted to Guid; No and Name stay strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio;
namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 角色/厂商
	/// </summary>
	public class Role : DbObjectBase, IRole
	{

		public Role(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database) { }

		/// <summary>
		/// Service调用入口
		/// </summary>
		/// <param name="context"></param>
		public override object ExecuteService(HttpContext context)
		{
			// Modify and Delete never assign this, so for them the caller gets null back.
			object result = null;
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				string data = null;
				// ID maps to P2175_17_249, No to P2175_17_252 and Name to P2175_17_251; an absent
				// field leaves its key out of the dictionary.
				data = context.Request.Form["ID"];
				if (data != null)
					item["P2175_17_249"] = data;
				data = context.Request.Form["No"];
				if (data != null)
					item["P2175_17_252"] = data;
				data = context.Request.Form["Name"];
				if (data != null)
					item["P2175_17_251"] = data;
				result = this.Add(item);
			}
			else if (operation == "Modify")
			{
				// The record is chosen by the numeric ID in the query string, while the ID form
				// field is written as a column value.
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string data = null;
				data = context.Request.Form["ID"];
				if (data != null)
					changes["P2175_17_249"] = data;
				data = context.Request.Form["No"];
				if (data != null)
					changes["P2175_17_252"] = data;
				data = context.Request.Form["Name"];
				if (data != null)
					changes["P2175_17_251"] = data;
				this.Modify(ID, changes);

			}
			else if (operation == "Delete")
			{
				// "4||9" splits into "4", "" and "9"; the empty piece is skipped.
				string[] ids = context.Request.QueryString["ID"].Split('|');
				for (int i = 0; i < ids.Length; i++)
				{
					if (string.IsNullOrEmpty(ids[i])) continue;
					// The test uses the index, so the Dal work is ended and restarted before every
					// piece after the first, even when earlier pieces were empty.
					if (i > 0)
					{
						this.Dal.EndWork();
						this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
					}
					this.Delete(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "List")
			{
				string data = null;
				// Page and PageSize are -1 when absent; non-numeric text makes Convert.ToInt32
				// throw.
				int page = -1;
				data = context.Request.QueryString["Page"];
				if (data != null)
					page = Convert.ToInt32(data);
				int pageSize = -1;
				data = context.Request.QueryString["PageSize"];
				if (data != null)
					pageSize = Convert.ToInt32(data);
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = this.List(page, pageSize, condition, sort);
			}
			else if (operation == "GetInnerIDFromGuid")
			{
				// A missing ID throws ArgumentNullException; text that is not a Guid throws
				// FormatException.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				result = this.GetInnerIDFromGuid(guid);
			}
			else if (operation == "GetGuidFromInnerID")
			{
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = this.GetGuidFromInnerID(ID);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result;
		}

		/// <summary>
		/// 根据GUID获取数字ID
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// 根据数据ID获取GUID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 获取
		/// </summary>
		/// <param name="id"></param>
		public Dictionary<string, object> Get(object id)
		{
			// A non-Guid id is converted for ValidateRight only; Dal.Get receives the id as given.
			if (this.CheckRight)
			{
				Guid guidid;
				if (id is Guid)
					guidid = (Guid)id;
				else
					guidid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Get", guidid);
			}
			return this.Dal.Get(id);
		}

		/// <summary>
		/// 添加
		/// </summary>
		/// <param name="item"></param>
		public Guid Add(Dictionary<string, object> item)
		{
			if (this.CheckRight)
			{
				this.ValidateRight("Add", Guid.Empty);
			}
			// Only the ID key is normalised, so even an empty dictionary is accepted and gets a
			// new Guid, while No and Name may be left out.
			if (!item.ContainsKey("P2175_17_249") || item["P2175_17_249"].ToString() == string.Empty)
				item["P2175_17_249"] = Guid.NewGuid();
			else if (!(item["P2175_17_249"] is Guid)) item["P2175_17_249"] = new Guid(item["P2175_17_249"].ToString());
			this.Dal.Add(item);
			// The cast holds because the lines above always leave a Guid under P2175_17_249.
			return (Guid)item["P2175_17_249"];
		}

		/// <summary>
		/// 修改
		/// </summary>
		/// <param name="id"></param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}
			// P2175_17_249 is converted only when present, so a Modify without an ID field leaves
			// that column out of the changes.
			if (changes.ContainsKey("P2175_17_249") && !(changes["P2175_17_249"] is Guid)) changes["P2175_17_249"] = new Guid(changes["P2175_17_249"].ToString());
			this.Dal.Modify(id, changes);
		}

		/// <summary>
		/// 删除
		/// </summary>
		/// <param name="id"></param>
		public void Delete(int id)
		{
			// The numeric id is turned into its Guid so ValidateRight can check this record.
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Delete", guid);
			}
			this.Dal.Delete(id);
		}

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page"></param>
		/// <param name="pageSize"></param>
		/// <param name="condition">列表筛选条件</param>
		/// <param name="sort"></param>
		/// <returns></returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// List is checked against Guid.Empty because it covers no single record;
			// GetRecordCount below has no check.
			if (this.CheckRight)
			{
				this.ValidateRight("List", Guid.Empty);
			}
			return this.Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// 列表总数
		/// </summary>
		/// <param name="condition">列表筛选条件</param>
		/// <returns></returns>
		public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// Explicit interface implementation that forwards to the inherited Manager member.
		/// </summary>
		IManager IObject.Manager
		{
			get
			{
				return Manager;
			}
			set
			{
				Manager = value;
			}
		}

		#region 内部接口
		/// <summary>
		/// Casts DalBase on every access; it throws InvalidCastException if DalBase does not
		/// implement the role data interface.
		/// </summary>
		private ElleRex.PurchaseModule.Dal.IRole Dal
		{
			get
			{
				return (ElleRex.PurchaseModule.Dal.IRole)DalBase;
			}
		}
		#endregion
	}
}
