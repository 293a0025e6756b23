/*
 * Serves freight-template records through the shared web-service pattern. ExecuteService
 * dispatches on the Operation query parameter to Add, Modify, Delete, List or GetInnerIDFromGuid.
 * Each public method optionally runs ValidateRight and delegates to the data-layer
 * IFreightTemplate behind the Dal property. The Name field is stored under a language-specific key
 * built from Lang. Add fills in the Guid key and normalises RegionID. For member-type instances,
 * Add also overrides SubInstanceID with the current user's default sub-instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

using CalbeRio;
using ElleRex.GoodsModule.Dal;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// 运费模板
    /// </summary>
    public class FreightTemplate : DbObjectBase, IFreightTemplate
	{
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言ID</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">明确使用哪个数据库定义</param>
        public FreightTemplate(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// 执行WebService，根据参数确定执行方法
        /// </summary>
        /// <param name="context">HttpContext</param>
        /// <returns>执行结果，无对应结果的方法执行后返回null；Exception</returns>
        public override object ExecuteService(HttpContext context)
        {
            #region 方法分发

            // rst stays null for Modify and Delete, which return nothing.
            object rst = null;
            // The match is exact and case-sensitive; unknown or missing values hit the throw at
            // the end.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> newItem = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["Name"];
                // The key is the Name field constant with Lang appended, so each language writes
                // its own name entry. For example, a Lang of "en" appends "en" to that constant.
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.Name + Lang] = value;

                value = context.Request.Form["RegionID"];
                // RegionID stays as text here; Add and Modify turn it into a Guid or DBNull.
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.RegionID] = value;

                // Bear, Method, Express, EMS and Post pass through as raw form text; nothing in
                // this class converts them.
                value = context.Request.Form["Bear"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.Bear] = value;

                value = context.Request.Form["Method"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.Method] = value;

                value = context.Request.Form["Express"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.Express] = value;

                value = context.Request.Form["EMS"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.EMS] = value;

                value = context.Request.Form["Post"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.Post] = value;

                // A posted SubInstanceID is kept unless Add replaces it with the user's default
                // sub-instance.
                value = context.Request.Form["SubInstanceID"];
                if (value != null) newItem[FC.GoodsModule.FreightTemplate.SubInstanceID] = value;

                rst = Add(newItem);
            }
            else if (operation == "Modify")
            {
                // A missing ID becomes 0 through Convert.ToInt32; non-numeric text throws
                // FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["Name"];
                // Modify writes the name for the current Lang only, leaving other languages' names
                // as they were.
                if (value != null) changes[FC.GoodsModule.FreightTemplate.Name + Lang] = value;

                value = context.Request.Form["RegionID"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.RegionID] = value;

                value = context.Request.Form["Bear"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.Bear] = value;

                value = context.Request.Form["Method"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.Method] = value;

                value = context.Request.Form["Express"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.Express] = value;

                value = context.Request.Form["EMS"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.EMS] = value;

                value = context.Request.Form["Post"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.Post] = value;

                value = context.Request.Form["SubInstanceID"];
                if (value != null) changes[FC.GoodsModule.FreightTemplate.SubInstanceID] = value;

                Modify(id, changes);
            }
			else if(operation == "Delete")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Delete(id);
			}
			else if(operation == "List")
			{
				string value = null;

				// -1 means no page was given; a page below 1 asks the data layer for every
				// matching record.
				int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = Convert.ToInt32(value);

				int pageSize = -1;
				value = context.Request.QueryString["PageSize"];
				if (value != null) pageSize = Convert.ToInt32(value);

				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];

				rst = List(page, pageSize, condition, sort);
			}
			else if(operation == "GetInnerIDFromGuid")
			{
				// Malformed or missing ID text makes new Guid throw before the lookup runs.
				Guid id = new Guid(context.Request.QueryString["ID"]);

				rst = GetInnerIDFromGuid(id);
			}
			else throw new Exception("lang_header_param");

            #endregion

            return rst;
        }

        /// <summary>
        /// 通过Guid获取实例内部ID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>实例内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Pass-through lookup with no rights check.
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据实例内部ID或记录ID获取记录全局ID
        /// </summary>
        /// <param name="id">实例内部ID或记录ID</param>
        /// <returns>记录全局ID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="id">实例内部ID或记录Guid</param>
        /// <returns>记录(Dictionary<字段名，字段值>)</returns>
        public Dictionary<string, object> Get(object id)
        {
            Guid guid;

            if(CheckRight)
            {
                // A Guid id is checked directly; any other id is first resolved to the record's
                // Guid.
                if(id is Guid) guid = (Guid)id;
                else guid = Dal.GetGuidFromInnerID(id);

                ValidateRight(RightOperation.Get, guid);
            }

            return Dal.Get(id);
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="item">要添加的记录(Dictionary<字段名，字段值>)</param>
        /// <returns>新记录全局ID</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if(CheckRight)
            {
                // Add is checked with Guid.Empty because the record does not exist yet.
                ValidateRight(RightOperation.Add, Guid.Empty);
            }

            #region 主键处理

            // An existing non-empty ID is kept and parsed into a Guid if needed; otherwise
            // Guid.NewGuid() supplies one.
            if (item.ContainsKey(FC.GoodsModule.FreightTemplate.ID) && item[FC.GoodsModule.FreightTemplate.ID].ToString() != string.Empty)
            {
                if (!(item[FC.GoodsModule.FreightTemplate.ID] is Guid)) item[FC.GoodsModule.FreightTemplate.ID] = new Guid(item[FC.GoodsModule.FreightTemplate.ID].ToString());
            }
            else item[FC.GoodsModule.FreightTemplate.ID] = Guid.NewGuid();

            #endregion

            #region 清空无效的GUID，使用DBNull

            // Blank RegionID text, or the text of Guid.Empty, is stored as DBNull.Value; other
            // text must parse as a Guid.
            if (item.ContainsKey(FC.GoodsModule.FreightTemplate.RegionID))
            {
                string guidStr = item[FC.GoodsModule.FreightTemplate.RegionID].ToString();
                if (guidStr == string.Empty || guidStr == Guid.Empty.ToString()) item[FC.GoodsModule.FreightTemplate.RegionID] = DBNull.Value;
                else item[FC.GoodsModule.FreightTemplate.RegionID] = new Guid(guidStr);
            }

            #endregion

			#region 按会员型实例分类

			var user = Manager.User;
			// The override applies only when all three conditions hold: a user is present, the
			// user's Namespace entry is not CalbeRio.SystemModule, and the first instance row
			// matching this InstanceID has its user-instance flag set. Convert.ToBoolean reads
			// that flag.
			if(
				user != null &&
				user["Namespace"] != "CalbeRio.SystemModule" &&
				Convert.ToBoolean(Manager.Instances.Select(C.WebSite.Instance.InstanceID + "=" + InstanceID)[0][C.WebSite.Instance.IsUserInstance])
			)
			{
				// The user must carry a key named DefaultSubInstanceIDOf followed by the instance
				// ID, for example DefaultSubInstanceIDOf5 for instance 5. If the key is missing,
				// Add aborts with lang_no_default_sub_instance, carrying the user's Name as data 1
				// and the InstanceID as data 2.
				if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
				{
					Exception e = new Exception("lang_no_default_sub_instance");
					e.Data.Add(1, user["Name"]);
					e.Data.Add(2, InstanceID);
					throw e;
				}

				// Any posted SubInstanceID is replaced by the user's default, parsed as a Guid.
				item[FC.GoodsModule.FreightTemplate.SubInstanceID] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
			}
			#endregion
			// item is changed in place, so the caller sees the generated ID and the substituted
			// values.
			Dal.Add(item);

            // The ID entry is guaranteed to be a Guid by the primary-key step.
            return (Guid)item[FC.GoodsModule.FreightTemplate.ID];
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="id">实例内部ID</param>
        /// <param name="changes">要修改的记录(Dictionary<字段名，修改后字段值>)</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if(CheckRight)
            {
                // The record's Guid is needed for the Modify rights check, so the inner ID is
                // resolved first.
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight(RightOperation.Modify, guid);
            }

            #region 清空无效的GUID，使用DBNull

            // Only RegionID is normalised; the language-keyed Name and the other fields go through
            // as given.
            if (changes.ContainsKey(FC.GoodsModule.FreightTemplate.RegionID))
            {
                string guidStr = changes[FC.GoodsModule.FreightTemplate.RegionID].ToString();
                if (guidStr == string.Empty || guidStr == Guid.Empty.ToString()) changes[FC.GoodsModule.FreightTemplate.RegionID] = DBNull.Value;
                else changes[FC.GoodsModule.FreightTemplate.RegionID] = new Guid(guidStr);
            }

            #endregion

            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">实例内部ID</param>
        public void Delete(int id)
        {
            if(CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                // Delete rights are checked against the Guid of the target record.
                ValidateRight(RightOperation.Delete, guid);
            }

            Dal.Delete(id);
        }

        /// <summary>
        /// 列出记录
        /// </summary>
        /// <param name="page">页码，小于1时系统返回全部满足条件的记录</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">查询条件，不包含where关键字，如：ID='abc123'</param>
        /// <param name="sort">排序条件，不包含order by关键字，如：Name asc</param>
        /// <returns>记录(DataTable)</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // Listing is checked against Guid.Empty rather than a specific record.
                ValidateRight(RightOperation.List, Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

		/// <summary>
		/// 统计实例内记录个数
		/// </summary>
		/// <param name="condition">条件</param>
		/// <returns>记录个数</returns>
		public int GetRecordCount(string condition)
		{
			// Counting goes straight to the data layer without ValidateRight.
			return Dal.GetRecordCount(condition);
		}

        #region 引用

        private ElleRex.GoodsModule.Dal.IFreightTemplate Dal
        {
            get
            {
                // Typed access to DalBase; the cast throws InvalidCastException if DalBase is not
                // the data-layer IFreightTemplate.
                return (ElleRex.GoodsModule.Dal.IFreightTemplate)DalBase;
            }
        }

        #endregion
    }
}
