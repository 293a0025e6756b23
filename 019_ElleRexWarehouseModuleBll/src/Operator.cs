/*
 * Handles create, change, delete, list and ID-lookup operations for warehouse staff records,
 * either over HTTP or as direct calls, and checks rights before each data access when the instance
 * was built with checkRight set. ExecuteService reads the Operation query parameter, copies posted
 * form fields into a dictionary keyed by column names, and calls the public methods. Those methods
 * convert identifier values to Guid and pass the data to the DAL interface obtained by casting
 * DalBase. Each record has two identities: an integer inner ID, which Modify and Delete take, and
 * a Guid, which the right checks use; the two lookup methods translate between them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using CalbeRio;
using System.Data;
using ElleRex.WarehouseModule.Dal;


namespace ElleRex.WarehouseModule.Bll
{
    /// <summary>
    /// 仓储人员数据操作类
    /// </summary>
    public class Operator : DbObjectBase, IOperator
    {
        /// <summary>
        /// 初始化业务对象的实例
        /// </summary>
        /// <param name="instanceId">站点编号</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database"></param>
        public Operator(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }

        #region Service

        /// <summary>
        /// 服务入口
        /// </summary>
        /// <param name="context">Http上下文</param>
        /// <returns></returns>
        /// <exception cref="Exception"><paramref name="lang_header_param"/></exception>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Operation selects the branch; a missing or unrecognised value falls through to the
            // final else and throws.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            { //create
                // Only fields that were actually posted are added, so an omitted form field leaves
                // its key out rather than storing null; Add later needs the UserID, RoleID and
                // WarehouseID keys to be present.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string param_value;
                param_value = context.Request.Form["ID"];
                if (param_value != null) item["P2295_8_120"] = param_value;
                param_value = context.Request.Form["Name"];
                if (param_value != null) item["P2295_8_122"] = param_value;
                param_value = context.Request.Form["Mobile"];
                if (param_value != null) item["P2295_8_123"] = param_value;
                param_value = context.Request.Form["QQ"];
                if (param_value != null) item["P2295_8_124"] = param_value;
                param_value = context.Request.Form["UserName"];
                if (param_value != null) item["P2295_8_125"] = param_value;
                param_value = context.Request.Form["UserID"];
                if (param_value != null) item["P2295_8_126"] = param_value;
                param_value = context.Request.Form["RoleID"];
                if (param_value != null) item["P2295_8_127"] = param_value;
                param_value = context.Request.Form["WarehouseID"];
                if (param_value != null) item["P2295_8_128"] = param_value;
                // The result sent back is the Guid chosen by Add, either the posted ID or a newly
                // generated one.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change is named by the integer inner ID in the query string, not
                // by the posted Guid; Convert.ToInt32 turns a missing ID into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // As in Add, only posted fields become entries, so omitted fields are simply
                // absent from the change set.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string param_value;
                param_value = context.Request.Form["ID"];
                if (param_value != null) changes["P2295_8_120"] = param_value;
                param_value = context.Request.Form["Name"];
                if (param_value != null) changes["P2295_8_122"] = param_value;
                param_value = context.Request.Form["Mobile"];
                if (param_value != null) changes["P2295_8_123"] = param_value;
                param_value = context.Request.Form["QQ"];
                if (param_value != null) changes["P2295_8_124"] = param_value;
                param_value = context.Request.Form["UserName"];
                if (param_value != null) changes["P2295_8_125"] = param_value;
                param_value = context.Request.Form["UserID"];
                if (param_value != null) changes["P2295_8_126"] = param_value;
                param_value = context.Request.Form["RoleID"];
                if (param_value != null) changes["P2295_8_127"] = param_value;
                param_value = context.Request.Form["WarehouseID"];
                if (param_value != null) changes["P2295_8_128"] = param_value;
                // Modify returns nothing, so result stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            { //delete
                // ID holds one or more inner IDs joined by '|'; for example "3|7" deletes record 3
                // and then record 7.
                string ids = context.Request.QueryString["ID"];
                string[] id_array = ids.Split('|');
                for (int i = 0; i < id_array.Length; i++)
                {
                    // Empty pieces from leading, trailing or doubled separators are skipped
                    // without deleting anything.
                    if (string.IsNullOrEmpty(id_array[i])) continue;
                    // The test uses the array index, not the number of deletes already run, so
                    // with "|5" the unit of work is still ended and restarted before 5 is deleted.
                    if (i > 0)
                    { //SQLite只允许一条语句操作一个表，所以这里变通一下
                        // The current DAL work is ended before a new one begins, and the new one
                        // reuses this object's instance, language and right settings with an empty
                        // database argument.
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }
                    this.Delete(Convert.ToInt32(id_array[i]));
                }
            }
            else if (operation == "List")
            { //search
                string param_value;
                // Page and page size default to -1 when the parameter is absent and are passed on
                // unchanged.
                int page = -1;
                param_value = context.Request.QueryString["Page"];
                if (param_value != null) page = Convert.ToInt32(param_value);
                int pagesize = -1;
                param_value = context.Request.QueryString["PageSize"];
                if (param_value != null) pagesize = Convert.ToInt32(param_value);
                // Condition and Sort are passed through as raw strings and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pagesize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be a Guid string; new Guid throws if it is absent or malformed.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetGuidFromInnerID(id);
            }
            else
                throw new Exception("lang_header_param");
            return result;
        }

        #endregion

        /// <summary>
        /// 根据Guid获取内部ID
        /// </summary>
        /// <param name="guid">获取Guid</param>
        /// <returns>Guid对应的内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据内部ID获取Guid
        /// </summary>
        /// <param name="id">需要获取Guid的内部ID</param>
        /// <returns>id对应的Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 根据ID获取仓储人员
        /// </summary>
        /// <param name="id">仓储人员编号</param>
        /// <returns>仓储人员属性集合</returns>
        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight works on Guids, so an id that is already a Guid is used directly and
            // any other id is looked up through the DAL.
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid) guid = (Guid)id;
                else guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            // The DAL receives the original id, in whichever form it was given.
            return this.Dal.Get(id);
        }

        /// <summary>
        /// 新建仓储人员
        /// </summary>
        /// <param name="item">待新建的仓储人员的属性集合</param>
        /// <returns>新建成功则返回新建仓储人员的Guid，否则返回Guid.Empty</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Guid.Empty is passed because the new record has no Guid yet.
                this.ValidateRight("Add", Guid.Empty);
            }
            // Sets the primary Guid: a missing or empty value gets a fresh Guid, a string is
            // parsed, and an existing Guid is kept. The caller's dictionary is changed in place.
            if (!item.ContainsKey("P2295_8_120") || item["P2295_8_120"].ToString() == string.Empty)
                item["P2295_8_120"] = Guid.NewGuid();
            else if (!(item["P2295_8_120"] is Guid))
                item["P2295_8_120"] = new Guid(item["P2295_8_120"].ToString());
            // UserID, RoleID and WarehouseID are converted to Guid. Each key must be present and
            // hold a Guid or a parsable Guid string, or the indexer or the parse throws before the
            // DAL is called.
            if (!(item["P2295_8_126"] is Guid))
                item["P2295_8_126"] = new Guid(item["P2295_8_126"].ToString());
            if (!(item["P2295_8_127"] is Guid))
                item["P2295_8_127"] = new Guid(item["P2295_8_127"].ToString());
            if (!(item["P2295_8_128"] is Guid))
                item["P2295_8_128"] = new Guid(item["P2295_8_128"].ToString());
            this.Dal.Add(item);
            // Returns the Guid written into item above, so the value is fixed before the DAL call.
            return (Guid)item["P2295_8_120"];
        }

        /// <summary>
        /// 修改仓储人员
        /// </summary>
        /// <param name="id">要修改的仓储人员编号</param>
        /// <param name="changes">要修改的属性集合</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // Modify and Delete take an inner ID, so it is translated to a Guid for the right
                // check.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Only the reference keys present in changes are converted; the ID key is passed to
            // the DAL as given.
            if (changes.ContainsKey("P2295_8_126") && !(changes["P2295_8_126"] is Guid))
                changes["P2295_8_126"] = new Guid(changes["P2295_8_126"].ToString());
            if (changes.ContainsKey("P2295_8_127") && !(changes["P2295_8_127"] is Guid))
                changes["P2295_8_127"] = new Guid(changes["P2295_8_127"].ToString());
            if (changes.ContainsKey("P2295_8_128") && !(changes["P2295_8_128"] is Guid))
                changes["P2295_8_128"] = new Guid(changes["P2295_8_128"].ToString());
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除仓储人员
        /// </summary>
        /// <param name="id">仓储人员编号</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        /// <summary>
        /// 获取所有仓储人员
        /// </summary>
        /// <param name="page">当前页号，零表示无限制</param>
        /// <param name="pageSize">每页包括的数据行的数量，零表示无限制</param>
        /// <param name="condition">过滤条件</param>
        /// <param name="sort">排序条件</param>
        /// <returns>查询得到的数据</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Listing covers no single record, so the right is checked against Guid.Empty.
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获取仓储人员总数
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>查询得到的仓储人员总数</returns>
        public int GetRecordCount(string condition)
        {
            // Counts matching records through the DAL with no right check.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 仓储人员数据操作类
        /// </summary>
        private ElleRex.WarehouseModule.Dal.IOperator Dal
        {
            // Casts the shared DalBase to this module's staff DAL interface; every data call in
            // this class goes through it.
            get { return (ElleRex.WarehouseModule.Dal.IOperator)this.DalBase; }
        }
    }
}
