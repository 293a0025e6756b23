/*
 * Business-layer object for income records. Over HTTP, ExecuteService accepts only Delete and
 * List. Add assigns or parses the record GUID, stores the item, and returns that GUID. Modify
 * always throws NotSupportedException. Get, Add, Delete and List run ValidateRight when CheckRight
 * is set, while ID conversion and counting go straight to the data layer cast from DalBase.
 */
using System.Collections.Generic;
using System.Web;
using System.Data;
using CalbeRio;
using CalbeRio.AdModule.Dal;

namespace CalbeRio.AdModule.Bll
{
    /// <summary>
    /// Income is Income.
    /// </summary>
    public class Income : DbObjectBase, IIncome
    {
        /// <summary>
        /// 初始化Income实例的新实例。
        /// </summary>
        /// <param name="instanceID">实例编号。</param>
        /// <param name="lang">语言代码。</param>
        /// <param name="checkRight">是否检查权限。</param>
        /// <param name="database">所使用的数据库。</param>
        public Income(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region Service
        /// <summary>
        /// 执行服务。
        /// </summary>
        /// <param name="context">HTTP 请求的上下文上下文。</param>
        /// <returns>请求结果。</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Returns a DataTable for List and null for Delete. Any other Operation, or none,
            // throws lang_header_param.
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Delete")
            {
                // Takes a '|'-separated ID list. For example, "1||2" deletes rows 1 and 2 and
                // skips the empty segment. Non-numeric segments throw FormatException and stop the
                // loop.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 for Page or PageSize means list everything, and it is used when the value is
                // absent.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = System.Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = System.Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new System.Exception("lang_header_param");
            }

            return result;
        }
        #endregion

        #region public int GetInnerIDFromGuid(System.Guid guid)
        /// <summary>
        /// 根据 GUID 获取 Income 的数字编号。
        /// </summary>
        /// <param name="guid">Income GUID。</param>
        /// <returns>Income 数字编号。</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        #endregion

        #region public System.Guid GetGuidFromInnerID(object id)
        /// <summary>
        /// 根据 Income 的数字编号获取 Income 的 GUID。
        /// </summary>
        /// <param name="id">Income 数字编号。</param>
        /// <returns>Income GUID。</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        #endregion

        #region public Dictionary<string, object> Get(object id)
        /// <summary>
        /// 获取 Income。
        /// </summary>
        /// <param name="id">Income 编号，可以是数字或 GUID。</param>
        /// <returns>Income。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // A numeric ID is translated to its GUID only for the right check, and the data layer
            // receives the original ID.
            if (this.CheckRight)
            {
                System.Guid guid;
                if (id is System.Guid)
                {
                    guid = (System.Guid)id;
                }
                else
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                }
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }
        #endregion

        #region public System.Guid Add(Dictionary<string, object> item)
        /// <summary>
        /// 添加 Income。
        /// （系统内部使用。）
        /// </summary>
        /// <param name="item">Income。</param>
        /// <returns>Income GUID。</returns>
        public System.Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // The right check uses Guid.Empty because the record does not exist yet.
                this.ValidateRight("Add", System.Guid.Empty);
            }

            // P1330_7_70 is the record GUID. A missing or empty value gets a fresh GUID, and a
            // string is parsed, so the returned cast succeeds whenever this block does not throw.
            // No other field is converted here, so the remaining values reach the data layer as
            // given.
            if (!item.ContainsKey("P1330_7_70") || item["P1330_7_70"].ToString() == string.Empty)
            {
                item["P1330_7_70"] = System.Guid.NewGuid();
            }
            else if (!(item["P1330_7_70"] is System.Guid))
            {
                item["P1330_7_70"] = new System.Guid(item["P1330_7_70"].ToString());
            }

            // item is changed in place, so the caller's dictionary also holds the assigned GUID.
            this.Dal.Add(item);

            return (System.Guid)item["P1330_7_70"];
        }
        #endregion

        #region public void Modify(int id, Dictionary<string, object> changes)
        /// <summary>
        /// 修改 Income。
        /// （系统内部使用。）
        /// </summary>
        /// <param name="changes">Income 的更改设置。当键为数据库的字段名，值为要更改的值。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Always throws, so income rows cannot be edited through this object.
            throw new System.NotSupportedException();
        }
        #endregion

        #region public void Delete(int id)
        /// <summary>
        /// 删除 Income。
        /// </summary>
        /// <param name="id">编号。</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The right check uses the GUID of the row being deleted, looked up from its
                // numeric ID.
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }
        #endregion

        #region public DataTable List(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 Income。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 Income 的条件。</param>
        /// <param name="sort">Income 的排序表达式。</param>
        /// <returns>Income 的子集。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Checked under the List right with Guid.Empty, so the check does not depend on
                // any record.
                this.ValidateRight("List", System.Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetRecordCount(string condition)
        /// <summary>
        /// 获取 Income 的数量。
        /// </summary>
        /// <param name="condition">列出 Income 的条件。</param>
        /// <returns>符合条件的 Income 的数量。</returns>
        public int GetRecordCount(string condition)
        {
            // Counts without a right check, unlike List.
            return this.Dal.GetRecordCount(condition);
        }
        #endregion

        #region Properties
        private CalbeRio.AdModule.Dal.IIncome Dal
        {
            // Casts the base DalBase to the income data-layer interface. A different stored type
            // throws InvalidCastException.
            get { return (CalbeRio.AdModule.Dal.IIncome)this.DalBase; }
        }
        #endregion

        #region Interface Implementation
        #region IObject Members
        IManager IObject.Manager
        {
            // Forwards to the base Manager, so a manager set through IObject is the one this
            // object uses.
            get { return this.Manager; }
            set { this.Manager = value; }
        }
        #endregion
        #endregion
    }
}
