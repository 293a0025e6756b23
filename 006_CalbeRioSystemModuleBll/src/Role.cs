/*
 * Manages roles. ExecuteService maps posted fields onto column keys and calls Add, Modify, Delete
 * or List. Name and description keys carry the current Lang as a suffix, so each language keeps
 * its own text in its own column key. Every write ends the data work and then refreshes roles,
 * privileges and permissions through Manager, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Xml.XPath;
using CalbeRio;
using CalbeRio.SystemModule.Dal;
using CalbeRio.SystemModule;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// 角色的业务逻辑类
	/// </summary>
    public class Role : DbObjectBase, IRole
	{
        #region IObject接口

        /// <summary>
        /// 建构子
        /// </summary>
        /// <param name="instanceID">实体ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库名，当创建DAL时有用</param>
        public Role(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// 执行服务
        /// </summary>
        /// <param name="context">HTTP上下文</param>
        /// <returns>执行结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            object o = null;

            // The operation names are compared exactly; any other value throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string tempValue = null;
               
                tempValue = context.Request.Form["Name"];
                if (tempValue != null)
                {
                    // The key is the column name followed by Lang. With Lang "en" the key is
                    // "P1810_29_297en".
                    item["P1810_29_297" + Lang] =
                        tempValue;
                }

                tempValue = context.Request.Form["Description"];
                if (tempValue != null)
                {
                    item["P1810_29_298" + Lang] =
                        tempValue;
                }

                tempValue = context.Request.Form["HasPrivilegeByDefault"];
                if (tempValue != null)
                {
                    // This key has no language suffix, so it is shared by all languages.
                    item["P1810_29_299"] =
                        tempValue;
                }

                // Returns the Guid produced by Add.
                o = Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();

                string tempValue = null;
                tempValue = context.Request.Form["Name"];
                if (tempValue != null)
                {
                    // Modify writes only the current language's name or description; the other
                    // languages' keys are untouched.
                    changes["P1810_29_297" + Lang] = tempValue;
                }

                tempValue = context.Request.Form["Description"];
                if (tempValue != null)
                {
                    changes["P1810_29_298" + Lang] = tempValue;
                }

                tempValue = context.Request.Form["HasPrivilegeByDefault"];
                if (tempValue != null)
                {
                    changes["P1810_29_299"] = tempValue;
                }

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Takes one integer inner ID; Convert.ToInt32 turns a missing value into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "List")
            {
                string tempValue = null;

                // When Page or PageSize is not given, -1 is passed to the DAL.
                int page = -1;
                tempValue = context.Request.QueryString["Page"];
                if (tempValue != null)
                {
                    page = Convert.ToInt32(tempValue);
                }

                int pageSize = -1;
                tempValue = context.Request.QueryString["PageSize"];
                if (tempValue != null)
                {
                    pageSize = Convert.ToInt32(tempValue);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                o = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return o;
        }

        #endregion IObject接口

		#region 角色操作方法

		/// <summary>
		/// 获得内部ID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// 获得GUID
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns>GUID</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 得到角色的信息
		/// </summary>
		/// <param name="Id">Id</param>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                // Rights are checked per Guid, so the inner ID is converted first.
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

		/// <summary>
		/// 添加角色
		/// </summary>
		/// <param name="item">角色的属性</param>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty key gets a new Guid, and a string is parsed. No other column is
            // converted before the insert.
            if (!item.ContainsKey("P1810_29_295") || item["P1810_29_295"].ToString() == string.Empty)
            {
                item["P1810_29_295"] = Guid.NewGuid();
            }
            else if (!(item["P1810_29_295"] is Guid))
            {
                item["P1810_29_295"] = new Guid(item["P1810_29_295"].ToString());
            }

            Dal.Add(item);
            // EndWork comes before the three refreshes, and the same order is used in Modify and
            // Delete.
            Dal.EndWork();

            // A role change refreshes roles, privileges and permissions, not just roles.
            Manager.UpdateRoles();
            Manager.UpdatePrivileges();
            Manager.UpdatePermissions();

            return (Guid)item["P1810_29_295"];
        }

		/// <summary>
		/// 修改角色
		/// </summary>
		/// <param name="changes">角色的属性</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // The changes go to the DAL without any conversion.
            Dal.Modify(id, changes);
            Dal.EndWork();

            Manager.UpdateRoles();
            Manager.UpdatePrivileges();
            Manager.UpdatePermissions();
        }

		/// <summary>
		/// 删除角色
		/// </summary>
		/// <param name="Id">Id</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Deletes by inner ID, then ends the work and runs the same three refreshes.
            Dal.Delete(id);
            Dal.EndWork();

            Manager.UpdateRoles();
            Manager.UpdatePrivileges();
            Manager.UpdatePermissions();
        }

		/// <summary>
		/// 根据指定的页号返回指定条件的角色
		/// </summary>
		/// <param name="Page">页号</param>
		/// <param name="PageSize">每页显示的数量</param>
		/// <param name="Condition">条件</param>
		/// <param name="Sort">按什么排序</param>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

		/// <summary>
		/// 根据指定的条件返回记录数量
		/// </summary>
		/// <param name="Condition">条件</param>
        public int GetRecordCount(string condition)
        {
            // Counts records with no right check.
            return Dal.GetRecordCount(condition);
        }

		#endregion

        #region 属性
        /// <summary>
        /// 数据访问对象
        /// </summary>
        private CalbeRio.SystemModule.Dal.IRole Dal
        {
            get
            {
                // Casts the base data object to this module's role interface.
                return (CalbeRio.SystemModule.Dal.IRole)DalBase;
            }
        }

        IManager CalbeRio.IObject.Manager
        {
            get
            {
                // Forwards the explicit IObject.Manager to the base class's Manager.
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
