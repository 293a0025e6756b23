/*
 * Business layer for menu category records. ExecuteService maps the Operation query parameter and
 * the posted ID, ParentID and Name fields onto dictionaries keyed by column name, then calls Add,
 * Modify, Delete, Move or List. Each of these optionally runs ValidateRight, turns GUID columns
 * into Guid or DBNull values, and delegates to the menu category Dal cast from DalBase.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// Reaches its Dal by casting DalBase and exposes IObject.Manager explicitly, the same pattern
    /// the instance class uses.
    /// </summary>
    public class MenuCategory : DbObjectBase, IMenuCategory
    {
        public MenuCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        private CalbeRio.SystemModule.Dal.IMenuCategory Dal
        {
            get { return (CalbeRio.SystemModule.Dal.IMenuCategory)this.DalBase; }
        }

        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            // The posted ID is optional; Add generates a GUID when it is missing or empty.
            if (operation == "Add") //添加读取数据返回ID,格式为 Post:"{ID:'',Name:'',ParentID:''}"
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null)
                    item["P1810_25_274"] = val;
                val = context.Request.Form["ParentID"];
                if (val != null)
                    item["P1810_25_276"] = val;
                val = context.Request.Form["Name"];
                if (val != null)
                    item["P1810_25_277" + this.Lang] = val;
                obj = this.Add(item);
            }
            else if (operation == "Modify")//修改数据,需要参数为 ?Operation=Modify&ID=  格式为 Post:"{ID:'',Name:'',ParentID:''}"
            {
                // The numeric query-string ID picks the record to change. A posted ID, if any,
                // becomes a new value for the GUID column.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ID"];
                if (val != null)
                    changes["P1810_25_274"] = val;
                val = context.Request.Form["Name"];
                if (val != null)
                    changes["P1810_25_277" + this.Lang] = val;
                val = context.Request.Form["ParentID"];
                if (val != null)
                    changes["P1810_25_276"] = val;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")//删除数据,需要参数为  ?Operation=Delete&ID=
            {
                // A missing ID converts to 0; text that is not a number throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "Move") //移动数据,需要参数为 ?Operation＝Move&From=&To=
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            }
            else if (operation == "List") //列出数据,返回Datatable, 可选参数为?Operation=List&Page=&PageSize=&Condition=&Sort=
            {
                string param = null;
                int page = -1;
                param = context.Request.QueryString["Page"];
                if (param != null)
                    page = Convert.ToInt32(param);
                int pageSize = -1;
                param = context.Request.QueryString["PageSize"];
                if (param != null)
                    pageSize = Convert.ToInt32(param);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                obj = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            // Only Add and List produce a result; the other branches return null.
            return obj;
        }

		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // GUID column: generated when missing or empty, kept when already a Guid, otherwise
            // parsed from text, which throws FormatException if malformed.
            if (!item.ContainsKey("P1810_25_274") || item["P1810_25_274"].ToString() == String.Empty)
                item["P1810_25_274"] = Guid.NewGuid();
            else if (!(item["P1810_25_274"] is Guid))
                item["P1810_25_274"] = new Guid(item["P1810_25_274"].ToString());

            // Parent reference: an empty value is stored as DBNull, and any other text must parse
            // as a Guid. Without the key, the parent is not set here at all.
            if (item.ContainsKey("P1810_25_276"))
            {
                string strParentID = Convert.ToString(item["P1810_25_276"]);
                if (String.IsNullOrEmpty(strParentID))
                    item["P1810_25_276"] = DBNull.Value;
                else
                    item["P1810_25_276"] = new Guid(strParentID);
            }

            this.Dal.Add(item);
            // Returns the GUID the Dal received, generated above when the caller gave none.
            return (Guid)item["P1810_25_274"];
        }


        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // Modify and Delete are checked against the record's GUID, which is looked up from
                // the numeric ID first.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Unlike Add, no GUID is generated: an ID that is present but empty reaches new
            // Guid("") and throws FormatException.
            if (changes.ContainsKey("P1810_25_274") && !(changes["P1810_25_274"] is Guid))
                changes["P1810_25_274"] = new Guid(changes["P1810_25_274"].ToString());

            // Same parent rule as Add, so posting an empty ParentID sets the parent to null.
            if (changes.ContainsKey("P1810_25_276"))
            {
                string strParentID = Convert.ToString(changes["P1810_25_276"]);
                if (String.IsNullOrEmpty(strParentID))
                    changes["P1810_25_276"] = DBNull.Value;
                else
                    changes["P1810_25_276"] = new Guid(strParentID);
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                // Move and List are checked against Guid.Empty rather than a specific record.
                this.ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
    }
}
