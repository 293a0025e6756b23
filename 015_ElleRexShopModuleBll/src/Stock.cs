/*
 * Serves stock records to web requests and to direct callers. ExecuteService reads the Operation
 * query parameter, copies the posted form fields into a dictionary keyed P1758_6_…, and calls the
 * matching public method. Add, Modify, Delete, Get and List call ValidateRight first when
 * CheckRight is set. They then turn Guid strings into Guid values and empty expiry values into
 * DBNull before handing the dictionary to the data layer, which they reach through the Dal
 * property. Identifiers are translated between integer and Guid form through that same data layer.
 */
using System;
using System.Collections.Generic;
using CalbeRio;
using System.Data;
using System.Web;
using ElleRex.ShopModule.Dal;
using ElleRex.ShopModule;

namespace ElleRex.ShopModule.Bll
{
    /// <summary>
    /// Business object for stock rows. InstanceID, Lang, CheckRight, DalBase and Manager are
    /// inherited from DbObjectBase and are not declared here.
    /// </summary>
    public class Stock : DbObjectBase, IStock
    {
        /// <summary>
        /// Only forwards its arguments to DbObjectBase and sets up nothing of its own.
        /// </summary>
        public Stock(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region Services

        /// <summary>
        /// Dispatches on an exact, case-sensitive match of Operation. Only Add, List and the two ID
        /// lookups assign result, so Modify and Delete return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // A key is added only for a form field that was actually posted, so Add can tell a
                // missing field from an empty one. All values are still strings at this point, and
                // Add does the Guid conversions.
                Dictionary<string, object> item;
                item = new Dictionary<string, object>();
                String P1758_6_97;
                P1758_6_97 = null;
                P1758_6_97 = context.Request.Form["ID"];
                if (P1758_6_97 != null) item["P1758_6_97"] = P1758_6_97;
                String P1758_6_99;
                P1758_6_99 = null;
                P1758_6_99 = context.Request.Form["ShopID"];
                if (P1758_6_99 != null) item["P1758_6_99"] = P1758_6_99;
                String P1758_6_100;
                P1758_6_100 = null;
                P1758_6_100 = context.Request.Form["GoodsName"];
                if (P1758_6_100 != null) item["P1758_6_100"] = P1758_6_100;
                String P1758_6_101;
                P1758_6_101 = null;
                P1758_6_101 = context.Request.Form["GoodsNo"];
                if (P1758_6_101 != null) item["P1758_6_101"] = P1758_6_101;
                String P1758_6_102;
                P1758_6_102 = null;
                P1758_6_102 = context.Request.Form["GoodsBarCode"];
                if (P1758_6_102 != null) item["P1758_6_102"] = P1758_6_102;
                String P1758_6_103;
                P1758_6_103 = null;
                P1758_6_103 = context.Request.Form["GoodsSpec"];
                if (P1758_6_103 != null) item["P1758_6_103"] = P1758_6_103;
                String P1758_6_104;
                P1758_6_104 = null;
                P1758_6_104 = context.Request.Form["SupplierName"];
                if (P1758_6_104 != null) item["P1758_6_104"] = P1758_6_104;
                String P1758_6_105;
                P1758_6_105 = null;
                P1758_6_105 = context.Request.Form["SupplierID"];
                if (P1758_6_105 != null) item["P1758_6_105"] = P1758_6_105;
                String P1758_6_106;
                P1758_6_106 = null;
                P1758_6_106 = context.Request.Form["CategoryName"];
                if (P1758_6_106 != null) item["P1758_6_106"] = P1758_6_106;
                String P1758_6_107;
                P1758_6_107 = null;
                P1758_6_107 = context.Request.Form["CategoryID"];
                if (P1758_6_107 != null) item["P1758_6_107"] = P1758_6_107;
                String P1758_6_111;
                P1758_6_111 = null;
                P1758_6_111 = context.Request.Form["Price"];
                if (P1758_6_111 != null) item["P1758_6_111"] = P1758_6_111;
                String P1758_6_112;
                P1758_6_112 = null;
                P1758_6_112 = context.Request.Form["Amount"];
                if (P1758_6_112 != null) item["P1758_6_112"] = P1758_6_112;
                String P1758_6_113;
                P1758_6_113 = null;
                P1758_6_113 = context.Request.Form["ExpiredTime"];
                if (P1758_6_113 != null) item["P1758_6_113"] = P1758_6_113;
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change is named in the query string, while the new values come
                // from the form. Convert.ToInt32 turns a missing ID into 0 and throws
                // FormatException on a non-numeric one.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // As in Add, fields that were not posted are left out, so Modify only sees the
                // fields the client sent.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                String P1758_6_97;
                P1758_6_97 = null;
                P1758_6_97 = context.Request.Form["ID"];
                if (P1758_6_97 != null) changes["P1758_6_97"] = P1758_6_97;
                String P1758_6_99;
                P1758_6_99 = null;
                P1758_6_99 = context.Request.Form["ShopID"];
                if (P1758_6_99 != null) changes["P1758_6_99"] = P1758_6_99;
                String P1758_6_100;
                P1758_6_100 = null;
                P1758_6_100 = context.Request.Form["GoodsName"];
                if (P1758_6_100 != null) changes["P1758_6_100"] = P1758_6_100;
                String P1758_6_101;
                P1758_6_101 = null;
                P1758_6_101 = context.Request.Form["GoodsNo"];
                if (P1758_6_101 != null) changes["P1758_6_101"] = P1758_6_101;
                String P1758_6_102;
                P1758_6_102 = null;
                P1758_6_102 = context.Request.Form["GoodsBarCode"];
                if (P1758_6_102 != null) changes["P1758_6_102"] = P1758_6_102;
                String P1758_6_103;
                P1758_6_103 = null;
                P1758_6_103 = context.Request.Form["GoodsSpec"];
                if (P1758_6_103 != null) changes["P1758_6_103"] = P1758_6_103;
                String P1758_6_104;
                P1758_6_104 = null;
                P1758_6_104 = context.Request.Form["SupplierName"];
                if (P1758_6_104 != null) changes["P1758_6_104"] = P1758_6_104;
                String P1758_6_105;
                P1758_6_105 = null;
                P1758_6_105 = context.Request.Form["SupplierID"];
                if (P1758_6_105 != null) changes["P1758_6_105"] = P1758_6_105;
                String P1758_6_106;
                P1758_6_106 = null;
                P1758_6_106 = context.Request.Form["CategoryName"];
                if (P1758_6_106 != null) changes["P1758_6_106"] = P1758_6_106;
                String P1758_6_107;
                P1758_6_107 = null;
                P1758_6_107 = context.Request.Form["CategoryID"];
                if (P1758_6_107 != null) changes["P1758_6_107"] = P1758_6_107;
                String P1758_6_111;
                P1758_6_111 = null;
                P1758_6_111 = context.Request.Form["Price"];
                if (P1758_6_111 != null) changes["P1758_6_111"] = P1758_6_111;
                String P1758_6_112;
                P1758_6_112 = null;
                P1758_6_112 = context.Request.Form["Amount"];
                if (P1758_6_112 != null) changes["P1758_6_112"] = P1758_6_112;
                String P1758_6_113;
                P1758_6_113 = null;
                P1758_6_113 = context.Request.Form["ExpiredTime"];
                if (P1758_6_113 != null) changes["P1758_6_113"] = P1758_6_113;
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID carries one or more integer IDs separated by '|'. It must be present, since
                // Split is called on it directly.
                string ids = context.Request.QueryString["ID"];
                string[] IDs = ids.Split('|');

                for (int I = 0; I < IDs.Length; I++)
                {
                    // Empty pieces, such as the one a leading or trailing '|' produces, are
                    // skipped.
                    if (string.IsNullOrEmpty(IDs[I]))
                    {
                        continue;
                    }

                    // Before each deletion whose index is above 0, the data layer's work is ended
                    // and begun again with the same instance, language and right flag and an empty
                    // string. The test uses the index, not a count of deletions. For "|5|7" the
                    // empty first piece is skipped, and both 5 and 7 still get the restart.
                    if (I > 0)
                    {
                        this.Dal.EndWork();
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }

                    // Delete repeats the rights check for every ID. A non-numeric piece throws
                    // FormatException and stops the loop after the earlier IDs were already passed
                    // to Delete.
                    Delete(Convert.ToInt32(IDs[I]));
                }                
            }
            else if (operation == "List")
            {
                String pageString;
                pageString = null;
                // page and pageSize stay -1 when their parameters are absent, and -1 is passed on
                // to List unchanged. Condition and Sort may be null.
                int page = -1;
                pageString = context.Request.QueryString["Page"];
                if (pageString != null) page = Convert.ToInt32(pageString);
                int pageSize = -1;
                pageString = context.Request.QueryString["PageSize"];
                if (pageString != null) pageSize = Convert.ToInt32(pageString);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be a Guid string. The Guid constructor throws on a missing or malformed
                // value.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                // A missing ID becomes 0 through Convert.ToInt32 and is looked up as such.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetGuidFromInnerID(id);
            }
            else
            {
                // Any other or missing Operation ends here, and the exception carries the text
                // lang_header_param.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #endregion

        #region Base functions

        /// <summary>
        /// Translates a Guid to the integer ID through the data layer, without calling
        /// ValidateRight.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Accepts either a Guid or an inner ID. ValidateRight needs a Guid, so an inner ID costs
        /// an extra data-layer lookup when CheckRight is set. The data layer then receives the
        /// original id, not the resolved Guid.
        /// </summary>
        public Dictionary<string, object> Get(object id)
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

                ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Normalises the dictionary in place, stores it and returns the record's Guid. The
        /// caller's dictionary is changed, so afterwards it holds Guid and DBNull values where
        /// strings were.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Guid.Empty is passed because the new record has no Guid yet.
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1758_6_97 gets a fresh Guid, and anything else is parsed. So an
            // ID posted as "" yields a new Guid, while a malformed string throws FormatException.
            // Either way the key ends up holding a Guid, which makes the cast in the return
            // statement valid.
            if (!(item.ContainsKey("P1758_6_97") && item["P1758_6_97"].ToString() != string.Empty))
            {
                item["P1758_6_97"] = Guid.NewGuid();
            }
            else if (!(item["P1758_6_97"] is Guid))
            {
                item["P1758_6_97"] = new Guid(item["P1758_6_97"].ToString());
            }

            // P1758_6_99 is required. Unlike the optional keys below, it is read without
            // ContainsKey, so a request without ShopID fails here with KeyNotFoundException.
            if (!(item["P1758_6_99"] is Guid))
            {
                item["P1758_6_99"] = new Guid(item["P1758_6_99"].ToString());
            }


            // The optional Guid keys are converted only when present, and absent ones are not
            // added.
            if (item.ContainsKey("P1758_6_105") && !(item["P1758_6_105"] is Guid))
            {
                item["P1758_6_105"] = new Guid(item["P1758_6_105"].ToString());
            }

            if (item.ContainsKey("P1758_6_107") && !(item["P1758_6_107"] is Guid))
            {
                item["P1758_6_107"] = new Guid(item["P1758_6_107"].ToString());
            }

            // P1758_6_113 is always present after this step. A missing or empty value becomes
            // DBNull.Value, and a non-empty value stays the posted string.
            if (item.ContainsKey("P1758_6_113"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1758_6_113"])))
                {
                    item["P1758_6_113"] = DBNull.Value;
                }
            }
            else
            {
                item["P1758_6_113"] = DBNull.Value;
            }

            // The data layer receives a dictionary where P1758_6_97 and P1758_6_99 are Guid
            // values, and the other posted values, such as Price and Amount, are still strings.
            this.Dal.Add(item);

            return (Guid)item["P1758_6_97"];
        }

        /// <summary>
        /// Applies only the keys present in changes. None is required, and absent keys are not
        /// filled in, unlike Add, which always sets P1758_6_113.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The rights check needs the record's Guid, so the integer id is translated first.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1758_6_99") && !(changes["P1758_6_99"] is Guid))
            {
                changes["P1758_6_99"] = new Guid(changes["P1758_6_99"].ToString());
            }


            if (changes.ContainsKey("P1758_6_105") && !(changes["P1758_6_105"] is Guid))
            {
                changes["P1758_6_105"] = new Guid(changes["P1758_6_105"].ToString());
            }

            if (changes.ContainsKey("P1758_6_107") && !(changes["P1758_6_107"] is Guid))
            {
                changes["P1758_6_107"] = new Guid(changes["P1758_6_107"].ToString());
            }

            // An empty P1758_6_113 becomes DBNull.Value, and an absent one stays absent.
            if (changes.ContainsKey("P1758_6_113"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1758_6_113"])))
                {
                    changes["P1758_6_113"] = DBNull.Value;
                }
            }

            // An ID posted here is parsed to a Guid, so an empty string throws FormatException
            // instead of producing a new Guid as in Add.
            if (changes.ContainsKey("P1758_6_97") && !(changes["P1758_6_97"] is Guid))
            {
                changes["P1758_6_97"] = new Guid(changes["P1758_6_97"].ToString());
            }


            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// The Guid lookup exists only for the rights check; the data layer deletes by integer id.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked for listing as a whole with Guid.Empty, and the filter, sort and
        /// paging values go to the data layer unchanged.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching records without calling ValidateRight, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the inherited DalBase to the stock data-layer interface. The cast throws
        /// InvalidCastException if DalBase holds another type.
        /// </summary>
        private ElleRex.ShopModule.Dal.IStock Dal
        {
            get
            {
                return (ElleRex.ShopModule.Dal.IStock)this.DalBase;
            }
        }

        /// <summary>
        /// Explicit IObject.Manager implementation that reads and writes the inherited Manager.
        /// </summary>
        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        #endregion

    }
}
