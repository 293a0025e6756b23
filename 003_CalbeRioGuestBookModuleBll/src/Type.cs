/*
 * Business layer for guest book types, each carrying a name stored under a key made of P2080_2_20
 * followed by the current Lang string, so Add and Modify write only the key for the current Lang.
 * ExecuteService maps the Operation query value to Add, Modify, Delete or List. Each of those
 * checks rights when CheckRight is set and then calls the Dal, the inherited DalBase cast to the
 * module's type data-access interface. Add assigns the record's Guid, and Modify passes changes to
 * the Dal without conversion.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;

using CalbeRio.GuestBookModule.Dal;
namespace CalbeRio.GuestBookModule.Bll
{
    public class Type : CalbeRio.DbObjectBase, CalbeRio.GuestBookModule.Interface.IType
    {
        public Type(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the exact Operation query value. Only Add and List set the result, to a
        /// Guid and a DataTable respectively.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            String Operation = context.Request.QueryString["Operation"];
            if (Operation == "Add")
            {
                Dictionary<String, Object> item = new Dictionary<String, Object>();
                // Unlike Modify, Add copies Name even when the form lacks it, storing a null value
                // under the Lang key.
                item["P2080_2_20" + this.Lang] = context.Request.Form["Name"];
                result = Add(item);
            }
            else if (Operation == "Modify")
            {
                int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<String, Object> changes = new Dictionary<String, Object>();
                // An absent Name leaves changes empty, and it is still passed to Modify.
                String value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P2080_2_20" + this.Lang] = value;
                }
                Modify(ID, changes);
            }
            else if (Operation == "Delete")
            {
                // IDs are '|'-separated and empty pieces are skipped. All deletes run in the
                // current Dal work, without the EndWork and BeginWork steps the guest book entry
                // Delete path takes.
                String value = context.Request.QueryString["ID"];
                string[] IDs = value.Split('|');
                for (int i = 0; i < IDs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(IDs[i]))
                    {
                        Delete(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "List")
            {
                String value = null;
                // When Page or PageSize is absent, -1 is used and forwarded to Dal.List unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
                }
                String condition = context.Request.QueryString["Condition"];
                String sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else
            {
                // Also reached when Operation is missing.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// 从数据访问层获取属于对象的数据访问层对象
        /// </summary>
        private GuestBookModule.Dal.IType Dal
        {
            // A DalBase of another type makes this cast throw InvalidCastException.
            get { return (GuestBookModule.Dal.IType)this.DalBase; }
        }

        #region IType 方法
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// A Guid id is used as is for the rights check, and any other id is first resolved to its
        /// Guid through the Dal. Dal.Get receives id unchanged.
        /// </summary>
        public Dictionary<String, Object> Get(Object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                {
                    guid = (Guid)id;
                }
                else
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                }
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<String, Object> item)
        {
            #region 标准权限检查代码
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            #endregion

            #region 补全参数代码
            // ExecuteService never sets P2080_2_18, so web requests always get a fresh Guid. A
            // supplied non-Guid value must parse, or it throws FormatException.
            if (!item.ContainsKey("P2080_2_18") || item["P2080_2_18"].ToString() == String.Empty)
            {
                item["P2080_2_18"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P2080_2_18"] is Guid))
                {
                    item["P2080_2_18"] = new Guid(item["P2080_2_18"].ToString());
                }
            }
            #endregion
            // The step above leaves a Guid in P2080_2_18, which the cast on return relies on.
            this.Dal.Add(item);
            return (Guid)(item["P2080_2_18"]);
        }

        /// <summary>
        /// No key conversion happens here, unlike the guest book entry Modify; changes reach
        /// Dal.Modify exactly as given.
        /// </summary>
        public void Modify(int id, Dictionary<String, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// The Guid is looked up from the inner id before Dal.Delete, for the Delete right.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, String condition, String sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// No rights check here, unlike List.
        /// </summary>
        public int GetRecordCount(String condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        #endregion
    }
}
