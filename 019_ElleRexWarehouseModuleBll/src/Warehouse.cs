/*
 * Serves warehouse records through the same pattern: ExecuteService reads the Operation query
 * value, copies posted fields under P2295_1_* keys and calls Add, Modify, Recycle, Recover,
 * Delete, List or an ID lookup. Add and Modify normalize the Guid, region and opening-date values
 * and stamp user and time fields before the data layer stores them. Recycle and Recover only flip
 * P2295_1_18 through Dal.Modify. Delete removes the row, and each ID after the first is deleted in
 * a fresh work session.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	public class Warehouse : DbObjectBase, IWarehouse
	{
		public Warehouse(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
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
				val = context.Request.Form["ID"];
				if(val != null) item["P2295_1_2"] = val;
				val = context.Request.Form["No"];
				if(val != null) item["P2295_1_20"] = val;
				val = context.Request.Form["Name"];
				if(val != null) item["P2295_1_4"] = val;
				val = context.Request.Form["Phone"];
				if(val != null) item["P2295_1_5"] = val;
				val = context.Request.Form["Mobile"];
				if(val != null) item["P2295_1_6"] = val;
				val = context.Request.Form["RegionID"];
				if(val != null) item["P2295_1_7"] = val;
				val = context.Request.Form["Address"];
				if(val != null) item["P2295_1_8"] = val;
				val = context.Request.Form["Zip"];
				if(val != null) item["P2295_1_9"] = val;
				val = context.Request.Form["OpeningDate"];
				if(val != null) item["P2295_1_19"] = val;
				val = context.Request.Form["Description"];
				if(val != null) item["P2295_1_10"] = val;
				result = Add(item);
			}
			else if(op == "Modify")
			{
				// The record is chosen by the inner ID in the query string; a posted ID field goes
				// into changes as P2295_1_2.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string val = null;
				val = context.Request.Form["ID"];
				if(val != null) changes["P2295_1_2"] = val;
				val = context.Request.Form["No"];
				if(val != null) changes["P2295_1_20"] = val;
				val = context.Request.Form["Name"];
				if(val != null) changes["P2295_1_4"] = val;
				val = context.Request.Form["Phone"];
				if(val != null) changes["P2295_1_5"] = val;
				val = context.Request.Form["Mobile"];
				if(val != null) changes["P2295_1_6"] = val;
				val = context.Request.Form["RegionID"];
				if(val != null) changes["P2295_1_7"] = val;
				val = context.Request.Form["Address"];
				if(val != null) changes["P2295_1_8"] = val;
				val = context.Request.Form["Zip"];
				if(val != null) changes["P2295_1_9"] = val;
				val = context.Request.Form["OpeningDate"];
				if(val != null) changes["P2295_1_19"] = val;
				val = context.Request.Form["Description"];
				if(val != null) changes["P2295_1_10"] = val;
				Modify(id, changes);
			}
			else if(op == "Recycle")
			{
				// Recycle and Recover take the same pipe-separated ID list as Delete but process
				// all IDs in the current work session.
				string[] ids = context.Request.QueryString["ID"].Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					if(string.IsNullOrEmpty(ids[i])) continue;
					Recycle(Convert.ToInt32(ids[i]));
				}
			}
			else if(op == "Recover")
			{
				string[] ids = context.Request.QueryString["ID"].Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					if(string.IsNullOrEmpty(ids[i])) continue;
					Recover(Convert.ToInt32(ids[i]));
				}
			}
			else if(op == "Delete")
			{
				string[] ids = context.Request.QueryString["ID"].Split('|');
				for(int i=0;i<ids.Length;i++)
				{
					if(string.IsNullOrEmpty(ids[i])) continue;
					// Each ID after index 0 is deleted after ending and restarting the work
					// session with an empty database string.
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
			else if(op == "GetGuidFromInnerID")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = this.GetGuidFromInnerID(id);
			}
			else throw new Exception("lang_header_param");
			return result;
		}

		/// <summary>
		/// Same cast-on-access property as in the stock-in class, typed to the warehouse data
		/// interface.
		/// </summary>
		private Dal.IWarehouse Dal { get { return (Dal.IWarehouse)DalBase; } }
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

			// An absent or empty P2295_1_2 gets a new Guid, which Add returns; otherwise it is
			// parsed from text.
			if (item.ContainsKey("P2295_1_2") == false || item["P2295_1_2"].ToString() == string.Empty)
				item["P2295_1_2"] = Guid.NewGuid();
			else if ((item["P2295_1_2"] is Guid) == false)
				item["P2295_1_2"] = new Guid(item["P2295_1_2"].ToString());
			// RegionID is optional: empty text or the text of Guid.Empty is stored as DBNull, and
			// anything else must parse as a Guid.
			if (item.ContainsKey("P2295_1_7"))
			{
				string str = item["P2295_1_7"].ToString();
				if (str == string.Empty || str == Guid.Empty.ToString())
					item["P2295_1_7"] = DBNull.Value;
				else
					item["P2295_1_7"] = new Guid(str);
			}
			// An empty OpeningDate is stored as DBNull; a non-empty value is passed on without
			// conversion.
			if (item.ContainsKey("P2295_1_19"))
			{
				if (string.IsNullOrEmpty(Convert.ToString(item["P2295_1_19"])))
					item["P2295_1_19"] = DBNull.Value;
			}

			// Add stamps P2295_1_12 and P2295_1_14 from the signed-in user, whereas Modify stamps
			// P2295_1_13 and P2295_1_15, so the two pairs stay separate.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
				item["P2295_1_12"] = user["Name"];
				item["P2295_1_14"] = new Guid(user["ID"]);
			}

			// P2295_1_16 keeps a supplied value converted to DateTime or falls back to now, while
			// P2295_1_17 is always set to now on insert.
			if (item.ContainsKey("P2295_1_16"))
				item["P2295_1_16"] = Convert.ToDateTime(item["P2295_1_16"]);
			else
				item["P2295_1_16"] = DateTime.Now;

			item["P2295_1_17"] = DateTime.Now;

			Dal.Add(item);

			return (Guid)item["P2295_1_2"];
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

			if (changes.ContainsKey("P2295_1_2") && (changes["P2295_1_2"] is Guid) == false)
				changes["P2295_1_2"] = new Guid(changes["P2295_1_2"].ToString());
			// The same region rule as in Add applies, so a RegionID cleared in an edit also
			// becomes DBNull.
			if (changes.ContainsKey("P2295_1_7"))
			{
				string str = changes["P2295_1_7"].ToString();
				if (str == string.Empty || str == Guid.Empty.ToString())
					changes["P2295_1_7"] = DBNull.Value;
				else
					changes["P2295_1_7"] = new Guid(str);
			}
			if (changes.ContainsKey("P2295_1_19"))
			{
				if (string.IsNullOrEmpty(Convert.ToString(changes["P2295_1_19"])))
					changes["P2295_1_19"] = DBNull.Value;
			}

			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
				changes["P2295_1_13"] = user["Name"];
				changes["P2295_1_15"] = new Guid(user["ID"]);
			}
			// P2295_1_17 is converted only if the caller supplied it; ExecuteService never posts
			// it, so service edits don't set it here.
			if (changes.ContainsKey("P2295_1_17"))
				changes["P2295_1_17"] = Convert.ToDateTime(changes["P2295_1_17"]);

			Dal.Modify(id, changes);
		}
		/// <summary>
		/// 放入回收站
		/// </summary>
		/// <param name="id">编号</param>
		public void Recycle(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recycle", guid);
			}

			// Sets P2295_1_18 to true directly through Dal.Modify rather than through Modify, so
			// no user fields are stamped; Recover sets it back to false the same way.
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P2295_1_18"] = true;
			Dal.Modify(id, changes);
		}
		/// <summary>
		/// 从回收站恢复
		/// </summary>
		/// <param name="id">编号</param>
		public void Recover(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recover", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P2295_1_18"] = false;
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
			// Counting is not right-checked.
			return Dal.GetRecordCount(condition);
		}
		#endregion
	}
}
