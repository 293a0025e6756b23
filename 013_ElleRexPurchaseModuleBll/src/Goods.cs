/*
 * Goods, nested inside Contract, is the business layer for contract goods rows. It follows the
 * same flow as Contract: ExecuteService maps form fields to P2175_5_* keys and dispatches on the
 * Operation query value to Add, Modify, Delete, List or GetInnerIDFromGuid. When CheckRight is
 * set, each of these calls ValidateRight first. Only Add normalises values: it generates or parses
 * the P2175_5_41 Guid and parses the P2175_5_43 reference. Modify passes changes to Dal as
 * received, and no user or time stamps are written.
 */
using System;
using System.Collections.Generic;
using CalbeRio;
using System.Web;
using System.Data;
using ElleRex.PurchaseModule.Dal.Contract;
using ElleRex.PurchaseModule.Contract;

namespace ElleRex.PurchaseModule.Bll
{
	public partial class Contract
	{
	/// <summary>
	/// 这个类提供合同货物表的业务服务
	/// </summary>
	public class Goods : DbObjectBase, ElleRex.PurchaseModule.Contract.IGoods
	{
		public Goods(int instanceID, string lang, bool checkRight, string database) 
			: base(instanceID, lang, checkRight, database)
        {

        }
        #region IProvider方法

		/// <summary>
		/// 这个方法是Provider的唯一入口，只有框架能调用这个方法。这个方法是一个基于请求的方法，框架将客户端的请求参数以HttpContext方式传入。service通过context获取请求数据并进行
		/// 相应的处理后将操作结果直接返回。目前约定请求参数的Opertion定义了请求CRUD中的哪个操作。单个实例的请求只能有一个返回数据
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// Unknown or missing operations throw lang_header_param; GetGuidFromInnerID has no
			// operation here and is reachable only by a direct call.
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strValue = null;
				// ContractID maps to P2175_5_43, which Add requires as Guid text.
				strValue = context.Request.Form["ContractID"];
				if (strValue != null)
					item["P2175_5_43"] = strValue;
				strValue = context.Request.Form["GoodsName"];
				if (strValue != null)
					item["P2175_5_44"] = strValue;
				strValue = context.Request.Form["GoodsNo"];
				if (strValue != null)
					item["P2175_5_45"] = strValue;
				strValue = context.Request.Form["GoodsBarCode"];
				if (strValue != null)
					item["P2175_5_46"] = strValue;
				strValue = context.Request.Form["GoodsSpec"];
				if (strValue != null)
					item["P2175_5_47"] = strValue;
				strValue = context.Request.Form["PurchasePrice"];
				if (strValue != null)
					item["P2175_5_48"] = strValue;
				strValue = context.Request.Form["ReturnPrice"];
				if (strValue != null)
					item["P2175_5_49"] = strValue;
				strValue = context.Request.Form["Memo"];
				if (strValue != null)
					item["P2175_5_50"] = strValue;
                result = Add(item);
            }			
			else if (operation == "Modify")
            {
                // The row is chosen by the query-string ID; a missing ID becomes 0 and non-numeric
                // text throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string strValue = null;
				strValue = context.Request.Form["ContractID"];
				if (strValue != null)
					changes["P2175_5_43"] = strValue;
				strValue = context.Request.Form["GoodsName"];
				if (strValue != null)
					changes["P2175_5_44"] = strValue;
				strValue = context.Request.Form["GoodsNo"];
				if (strValue != null)
					changes["P2175_5_45"] = strValue;
				strValue = context.Request.Form["GoodsBarCode"];
				if (strValue != null)
					changes["P2175_5_46"] = strValue;
				strValue = context.Request.Form["GoodsSpec"];
				if (strValue != null)
					changes["P2175_5_47"] = strValue;
				strValue = context.Request.Form["PurchasePrice"];
				if (strValue != null)
					changes["P2175_5_48"] = strValue;
				strValue = context.Request.Form["ReturnPrice"];
				if (strValue != null)
					changes["P2175_5_49"] = strValue;
				strValue = context.Request.Form["Memo"];
				if (strValue != null)
					changes["P2175_5_50"] = strValue;
                Modify(id, changes);
            }			
			else if (operation == "Delete")
            {
				string strID = context.Request.QueryString["ID"];
				// IDs are split on '|' and empty entries are skipped, e.g. "4||9" deletes 4 and 9;
				// unlike Contract's delete, no EndWork/BeginWork calls run between deletions.
				string[] ids = strID.Split('|');
				for(int i = 0; i < ids.Length; i++)
				{
					if(string.IsNullOrEmpty(ids[i])){
						continue;
					}
					Delete(Convert.ToInt32(ids[i]));
				}
            }			
			else if (operation == "List")
			{
				string strValue = null;
				// Page and PageSize default to -1 when absent and reach Dal.List unchanged.
				int page = -1;
				strValue = context.Request.QueryString["Page"];
				if (strValue != null)
					page = Convert.ToInt32(strValue);

				int pageSize = -1;
				strValue = context.Request.QueryString["PageSize"];
				if (strValue != null)
					pageSize = Convert.ToInt32(strValue);

				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = List(page, pageSize, condition, sort);
			}			
			else if (operation == "GetInnerIDFromGuid")
			{
				// new Guid throws ArgumentNullException on a missing ID and FormatException on
				// malformed text.
				Guid id = new Guid(context.Request.QueryString["ID"]);
				result = GetInnerIDFromGuid(id);
			}
			else
				throw new Exception("lang_header_param");
			return result;
		}
		#endregion
		
		#region 辅助方法
		/// <summary>
		/// 依据GUID查找ID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
		/// 依据ID查找GUID
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
		#endregion
		
		#region IReadProvider接口
		
		/// <summary>
		/// 返回合同货物表的单条记录
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>键值对序列。键为数据库实际列名</returns>
		public Dictionary<string, object> Get(object id)
		{
			if (CheckRight)
			{
                Guid guid;
                // ValidateRight always gets a Guid: a non-Guid id is resolved through Dal first,
                // while Dal.Get receives the original id.
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Get", guid);
			}
			return Dal.Get(id);
		}
		#endregion

		#region IWriteProvider接口

        /// <summary>
		/// 增加一条新记录。
		/// </summary>
		/// <param name="item">待添加的合同货物表记录</param>
		/// <returns>新合同货物表的ID属性</returns>
		public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
				ValidateRight("Add", Guid.Empty);

			// P2175_5_41 gets a fresh Guid when missing or when its text is empty; otherwise
			// string text is parsed as a Guid.
			if (!item.ContainsKey("P2175_5_41") || item["P2175_5_41"].ToString() == string.Empty)
				item["P2175_5_41"] = Guid.NewGuid();
			else if (!(item["P2175_5_41"] is Guid))
				item["P2175_5_41"] = new Guid(item["P2175_5_41"].ToString());
			// P2175_5_43 is required: without ContractID the indexer throws KeyNotFoundException,
			// and its text must parse as a Guid.
			if (!(item["P2175_5_43"] is Guid))
				item["P2175_5_43"] = new Guid(item["P2175_5_43"].ToString());
            // The returned Guid is read back from the caller's dictionary, which now holds the
            // normalised values.
            Dal.Add(item);
            return (Guid)item["P2175_5_41"];
		}

		/// <summary>
		/// 更新合同货物表记录。
		/// </summary>
		/// <param name="id">ID</param>
		/// <param name="changes">键为数据库列名，值为新列值的键值对序列。列名参考Structure和API参数说明中的内部表示。</param>
		public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
				Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
			// changes reach Dal untouched, so a ContractID sent here stays a string rather than a
			// Guid.
			Dal.Modify(id, changes);
        }		
		
		/// <summary>
		/// 以ID删除一条合同货物表记录
		/// </summary>
		/// <param name="id">ID</param>
		public void Delete(int id)
        {
            if(CheckRight)
			{
				// Rights are checked against the row's Guid, resolved from the inner ID.
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}
			Dal.Delete(id);
		}
		#endregion

		/// <summary>
		/// 返回合同表列表或搜索的有限结果列表
		/// </summary>
		/// <param name="page">当前页码，从0开始</param>
		/// <param name="pageSize">每页中条目的个数</param>
		/// <param name="condition">条件表达式</param>
		/// <param name="sort">排序表达式</param>
		/// <returns>合同货物表对象</returns>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
				ValidateRight("List", Guid.Empty);

			// Paging, condition and sort are forwarded as received.
			return Dal.List(page, pageSize, condition, sort);
		}
		
		/// <summary>
		/// 返回合同表总记录数
		/// </summary>
		/// <param name="condition">条件表达式，满足该条件的记录被统计</param>
		/// <returns>合同表总记录数</returns>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}

	
		#region 私有属性
		/// <summary>
		/// 数据提供程序
		/// </summary>
		private ElleRex.PurchaseModule.Dal.Contract.IGoods Dal
		{
			get
			{
				// The cast throws InvalidCastException if DalBase is not the goods Dal interface.
				return (ElleRex.PurchaseModule.Dal.Contract.IGoods)DalBase;
			}
		}
		#endregion
        #region IProvider 成员(显示接口方式实现此成员，以为可能会有其他外部调用)
		/// <summary>
		/// Forwards to base.Manager, so both views share one Manager.
		/// </summary>
		IManager IObject.Manager
		{
			get
			{
				return base.Manager;
			}
			set
			{
				base.Manager = value;
			}
		}
		#endregion
	}
	}
}
