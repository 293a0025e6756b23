/*
 * Handles stock records over HTTP: ExecuteService reads the "Operation" query value and sends the
 * request to Add, Modify, Delete, List or one of the two id conversions. Named form fields are
 * copied into a dictionary keyed by column codes. Add and Modify then turn id-like values into
 * Guids and an empty expiry value into DBNull. When CheckRight is set, each data method except the
 * id conversions and GetRecordCount calls ValidateRight before it passes the work to the Dal,
 * which is DalBase cast to the stock Dal interface.
 */
using System;
using System.Collections.Generic;
using System.Web;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
    public class Stock : DbObjectBase, ElleRex.WarehouseModule.Bll.IStock
    {
        public Stock(int instanceID,
                      string lang,
                      bool checkRight,
                      string database)
            : base(instanceID, lang, checkRight, database)
        {
        }
        /// <summary>
        /// Returns the value of the chosen operation, or null for Modify and Delete, which return
        /// nothing. An unknown or missing Operation throws an Exception whose message is the key
        /// "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmp = null;

                // Only fields present in the form become keys, so Add sees just what was posted. A
                // field posted empty is still added as an empty string, which Add later treats per
                // column.
                tmp = context.Request.Form["ID"];
                if (tmp != null)
                    item["P2295_6_97"] = tmp;

                tmp = context.Request.Form["WarehouseID"];
                if (tmp != null)
                    item["P2295_6_99"] = tmp;

                tmp = context.Request.Form["GoodsName"];
                if (tmp != null)
                    item["P2295_6_100"] = tmp;

                tmp = context.Request.Form["GoodsNo"];
                if (tmp != null)
                    item["P2295_6_101"] = tmp;

                tmp = context.Request.Form["GoodsBarCode"];
                if (tmp != null)
                    item["P2295_6_102"] = tmp;

                tmp = context.Request.Form["GoodsSpec"];
                if (tmp != null)
                    item["P2295_6_103"] = tmp;

                tmp = context.Request.Form["SupplierName"];
                if (tmp != null)
                    item["P2295_6_104"] = tmp;

                tmp = context.Request.Form["SupplierID"];
                if (tmp != null)
                    item["P2295_6_105"] = tmp;

                tmp = context.Request.Form["CategoryName"];
                if (tmp != null)
                    item["P2295_6_106"] = tmp;

                tmp = context.Request.Form["CategoryID"];
                if (tmp != null)
                    item["P2295_6_107"] = tmp;

                tmp = context.Request.Form["Price"];
                if (tmp != null)
                    item["P2295_6_111"] = tmp;

                tmp = context.Request.Form["Amount"];
                if (tmp != null)
                    item["P2295_6_112"] = tmp;

                tmp = context.Request.Form["ExpiredTime"];
                if (tmp != null)
                    item["P2295_6_113"] = tmp;

                // Add returns the Guid of the new row, either the one posted in ID or one it
                // generates.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The query-string ID is the inner integer id that picks the row. The form's ID
                // field below goes into the changes as the Guid column.
                var id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tmp = null;

                tmp = context.Request.Form["ID"];
                if (tmp != null)
                    changes["P2295_6_97"] = tmp;

                tmp = context.Request.Form["WarehouseID"];
                if (tmp != null)
                    changes["P2295_6_99"] = tmp;

                tmp = context.Request.Form["GoodsName"];
                if (tmp != null)
                    changes["P2295_6_100"] = tmp;

                tmp = context.Request.Form["GoodsNo"];
                if (tmp != null)
                    changes["P2295_6_101"] = tmp;

                tmp = context.Request.Form["GoodsBarCode"];
                if (tmp != null)
                    changes["P2295_6_102"] = tmp;

                tmp = context.Request.Form["GoodsSpec"];
                if (tmp != null)
                    changes["P2295_6_103"] = tmp;

                tmp = context.Request.Form["SupplierName"];
                if (tmp != null)
                    changes["P2295_6_104"] = tmp;

                tmp = context.Request.Form["SupplierID"];
                if (tmp != null)
                    changes["P2295_6_105"] = tmp;

                tmp = context.Request.Form["CategoryName"];
                if (tmp != null)
                    changes["P2295_6_106"] = tmp;

                tmp = context.Request.Form["CategoryID"];
                if (tmp != null)
                    changes["P2295_6_107"] = tmp;

                tmp = context.Request.Form["Price"];
                if (tmp != null)
                    changes["P2295_6_111"] = tmp;

                tmp = context.Request.Form["Amount"];
                if (tmp != null)
                    changes["P2295_6_112"] = tmp;

                tmp = context.Request.Form["ExpiredTime"];
                if (tmp != null)
                    changes["P2295_6_113"] = tmp;

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner ids separated by '|'. For example, "3|7|" splits into
                // "3", "7" and "", and the empty entry is skipped by the check below.
                var id = context.Request.QueryString["ID"];
                var ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (string.IsNullOrEmpty(ids[i]))
                        continue;
                    // Before every entry after index 0, the current Dal unit of work is ended and
                    // a new one is begun, so each delete after the first runs in its own unit of
                    // work. With "|5", index 0 is empty and skipped, and index 1 still ends the
                    // work begun before the loop.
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
                string tmp = null;

                // Page and PageSize stay -1 when absent and are passed on unchanged. What -1 means
                // is left to the Dal.
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null)
                    page = Convert.ToInt32(tmp);

                int pageSize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null)
                    pageSize = Convert.ToInt32(tmp);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws FormatException if ID is not a valid Guid string.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(id);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                var id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetGuidFromInnerID(id);
            }
            else
                throw new Exception("lang_header_param");

            return result;
        }
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        
        /// <summary>
        /// Rights are checked against the record's Guid. A Guid id is used as is, and any other id
        /// is first turned into a Guid through the Dal. The Dal read itself still gets the original
        /// id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        
        /// <summary>
        /// Rights are checked with Guid.Empty because the record does not exist yet. Values
        /// arriving as strings from ExecuteService are converted to Guid here before the Dal sees
        /// them.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty P2295_6_97 gets a fresh Guid. A non-Guid value is parsed, so a
            // malformed string throws FormatException.
            if (!item.ContainsKey("P2295_6_97") || item["P2295_6_97"].ToString() == string.Empty)
                item["P2295_6_97"] = Guid.NewGuid();
            else
            {
                if(!(item["P2295_6_97"] is Guid))
                    item["P2295_6_97"] = new Guid(item["P2295_6_97"].ToString());
            }
            // P2295_6_99 is read without a ContainsKey check, so it must be present, or a
            // KeyNotFoundException is thrown.
            if (!(item["P2295_6_99"] is Guid))
                item["P2295_6_99"] = new Guid(item["P2295_6_99"].ToString());
            if (item.ContainsKey("P2295_6_105") && !(item["P2295_6_105"] is Guid))
                item["P2295_6_105"] = new Guid(item["P2295_6_105"].ToString());
            if (item.ContainsKey("P2295_6_107") && !(item["P2295_6_107"] is Guid))
                item["P2295_6_107"] = new Guid(item["P2295_6_107"].ToString());
            // An empty expiry value, such as a blank form field, is stored as DBNull instead of an
            // empty string.
            if (item.ContainsKey("P2295_6_113"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P2295_6_113"])))
                    item["P2295_6_113"] = DBNull.Value;
            }
            this.Dal.Add(item);
            // The cast holds because every branch above leaves a Guid under this key.
            return (Guid)item["P2295_6_97"];
        }

        /// <summary>
        /// Rights are checked against the Guid found for the inner id. The same conversions as in
        /// Add apply, but every key is optional and no Guid is generated.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                var guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P2295_6_99") && !(changes["P2295_6_99"] is Guid))
                changes["P2295_6_99"] = new Guid(changes["P2295_6_99"].ToString());
            if (changes.ContainsKey("P2295_6_105") && !(changes["P2295_6_105"] is Guid))
                changes["P2295_6_105"] = new Guid(changes["P2295_6_105"].ToString());
            if (changes.ContainsKey("P2295_6_107") && !(changes["P2295_6_107"] is Guid))
                changes["P2295_6_107"] = new Guid(changes["P2295_6_107"].ToString());
            if (changes.ContainsKey("P2295_6_113"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P2295_6_113"])))
                    changes["P2295_6_113"] = DBNull.Value;
            }
            // Unlike Add, an empty string here reaches new Guid and throws FormatException.
            if (changes.ContainsKey("P2295_6_97") && !(changes["P2295_6_97"] is Guid))
                changes["P2295_6_97"] = new Guid(changes["P2295_6_97"].ToString());
            this.Dal.Modify(id, changes);
        }
        /// <summary>
        /// Rights are checked with the record's Guid, which is looked up from the inner id, before
        /// the row is removed.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                var guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked once with Guid.Empty for the whole listing, not per row.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Passes the condition straight to the Dal.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the base class's DalBase to the stock Dal interface on each access. An
        /// InvalidCastException is thrown if DalBase is some other type.
        /// </summary>
        private ElleRex.WarehouseModule.Dal.IStock Dal
        {
            get
            {
                return (ElleRex.WarehouseModule.Dal.IStock)this.DalBase;
            }
        }
    }
}
