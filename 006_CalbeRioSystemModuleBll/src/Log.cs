/*
 * Handles requests for log records. ExecuteService reads the Operation query value and dispatches
 * to Delete, DeleteAll or List, and the ILog members pass each call on to the data layer. When
 * CheckRight is true, the guarded methods call ValidateRight with the operation name before
 * touching data. They use the record's Guid when one exists and Guid.Empty otherwise. Add fills in
 * a Guid key and turns empty optional values into DBNull before the insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
    public class Log : DbObjectBase, ILog
    {
        public Log(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns null for Delete and DeleteAll and the DataTable from List. Any other Operation
        /// value, including a missing one, throws an exception whose message is the key
        /// lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Delete")
            {
                // ID carries one or more inner IDs joined by '|'. For example, "3|7|" deletes 3
                // and then 7, and the empty piece after the trailing bar is skipped by the check
                // below.
                string id = context.Request.QueryString["ID"];
                string[] arrID = id.Split('|');
                for (int i = 0; i < arrID.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrID[i]))
                    {
                        // Each ID goes through Delete, so the right check runs once per record. A
                        // non-numeric piece makes Convert.ToInt32 throw, and the loop stops with
                        // the earlier records already deleted.
                        this.Delete(Convert.ToInt32(arrID[i]));
                    }
                }
            }
            else if (operation == "DeleteAll")
            {
                this.DeleteAll();
            }
            else if (operation == "List")
            {
                string tmp = null;
                // -1 stays in place when Page or PageSize is absent and is handed to the data
                // layer unchanged.
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null)
                {
                    page = Convert.ToInt32(tmp);
                }
                int pageSize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null)
                {
                    pageSize = Convert.ToInt32(tmp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #region ILog Members

        /// <summary>
        /// 获取记录DalID
        /// </summary>
        /// <param name="guid">记录的Guid</param>
        /// <returns>记录DalID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return (this.Dal as IDalBase).GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 获取记录Guid
        /// </summary>
        /// <param name="id">记录的DalID</param>
        /// <returns>记录Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return (this.Dal as IDalBase).GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="id">记录Guid</param>
        /// <returns>信息</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The Guid is looked up only when rights are checked, because ValidateRight needs it.
            // With CheckRight false the record is read straight away.
            if (this.CheckRight == true)
            {
                Guid guid = (this.Dal as IDalBase).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            
            return (this.Dal as IDalBase).Get(id);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="item">信息</param>
        /// <returns>添加后的Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty Guid under P1810_32_321 gets a new one, and a non-Guid value is
            // parsed from its string form, so a malformed string throws before the insert. The
            // caller's dictionary is changed in place, and the same key is read back as the return
            // value.
            if (!item.ContainsKey("P1810_32_321") || item["P1810_32_321"].ToString() == string.Empty)
            {
                item["P1810_32_321"] = Guid.NewGuid();
            }
            else if (!(item["P1810_32_321"] is Guid))
            {
                item["P1810_32_321"] = new Guid(item["P1810_32_321"].ToString());
            }
            if (item.ContainsKey("P1810_32_379"))
            {
                // Convert.ToString turns null into an empty string, so both a null and an empty
                // P1810_32_379 are stored as DBNull. P1810_32_380 below gets the same treatment.
                string tmp = Convert.ToString(item["P1810_32_379"]);
                if (string.IsNullOrEmpty(tmp))
                {
                    item["P1810_32_379"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_32_380"))
            {
                string tmp = Convert.ToString(item["P1810_32_380"]);
                if (string.IsNullOrEmpty(tmp))
                {
                    item["P1810_32_380"] = DBNull.Value;
                }
            }
            (this.Dal as IDalBase).Add(item);

            return (Guid)item["P1810_32_321"];
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">记录的DalID</param>
        public void Delete(int id)
        {
            // The record's Guid is resolved from the inner ID so that the right check applies to
            // that specific record.
            if (this.CheckRight == true)
            {
                Guid guid = (this.Dal as IDalBase).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            (this.Dal as IDalBase).Delete(id);
        }

        /// <summary>
        /// 删除全部
        /// </summary>
        public void DeleteAll()
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("DeleteAll", Guid.Empty);
            }
            // DeleteAll is reached through the typed Dal property rather than through the IDalBase
            // cast used by the other methods.
            this.Dal.DeleteAll();
        }

        /// <summary>
        /// 获取信息列表
        /// </summary>
        /// <param name="page">当前页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>请求结果</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return (this.Dal as IDalBase).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获取记录条数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>记录条数</returns>
        public int GetRecordCount(string condition)
        {
            // Passes the condition straight to the data layer with no ValidateRight call.
            return (this.Dal as IDalBase).GetRecordCount(condition);
        }

        #endregion

        /// <summary>
        /// Casts DalBase to the data layer's ILog and yields null if DalBase does not implement
        /// that interface. Every method in this class reaches storage through this property.
        /// </summary>
        private CalbeRio.SystemModule.Dal.ILog Dal
        {
            get { return this.DalBase as CalbeRio.SystemModule.Dal.ILog; }
        }
    }
}
