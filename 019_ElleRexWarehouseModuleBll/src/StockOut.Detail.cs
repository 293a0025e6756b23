/*
 * Handles the line items of a stock-out through HTTP requests or direct calls. ExecuteService
 * reads the Operation query-string value, copies any posted form fields that are present into a
 * dictionary keyed by P2295_5_* names, and calls the matching typed method. Each typed method
 * calls ValidateRight with the operation name and the record's Guid when CheckRight is set, then
 * hands the work to the data layer obtained by casting DalBase. The only shared state is what
 * DbObjectBase supplies: CheckRight, DalBase and the constructor arguments.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;
using CalbeRio;
using ElleRex.WarehouseModule.StockOut;

namespace ElleRex.WarehouseModule.Bll
{
    public partial class StockOut
    {
        public class Detail : DbObjectBase, IDetail
        {
            public Detail(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// The result is the new Guid for Add, a DataTable for List and an int for
            /// GetInnerIDFromGuid. Modify and Delete return null. An unknown or missing Operation
            /// throws with the message key "lang_header_param".
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object ret = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    // Only form fields that were actually posted become keys, so a field left out
                    // of the request is absent from the dictionary rather than set to null.
                    Dictionary<string, Object> item = new Dictionary<string, object>();
                    string temp = null;
                    temp = context.Request.Form["StockOutID"];
                    if (temp != null) item["P2295_5_88"] = temp;
                    temp = context.Request.Form["GoodsName"];
                    if (temp != null) item["P2295_5_89"] = temp;
                    temp = context.Request.Form["GoodsNo"];
                    if (temp != null) item["P2295_5_90"] = temp;
                    temp = context.Request.Form["GoodsBarCode"];
                    if (temp != null) item["P2295_5_91"] = temp;
                    temp = context.Request.Form["GoodsSpec"];
                    if (temp != null) item["P2295_5_92"] = temp;
                    temp = context.Request.Form["Price"];
                    if (temp != null) item["P2295_5_93"] = temp;
                    temp = context.Request.Form["Amount"];
                    if (temp != null) item["P2295_5_94"] = temp;
                    temp = context.Request.Form["Memo"];
                    if (temp != null) item["P2295_5_95"] = temp;
                    ret = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    // The record to change is named by the integer ID in the query string. The new
                    // values come from the form.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, Object> changes = new Dictionary<string, object>();
                    string temp = null;
                    temp = context.Request.Form["StockOutID"];
                    if (temp != null) changes["P2295_5_88"] = temp;
                    temp = context.Request.Form["GoodsName"];
                    if (temp != null) changes["P2295_5_89"] = temp;
                    temp = context.Request.Form["GoodsNo"];
                    if (temp != null) changes["P2295_5_90"] = temp;
                    temp = context.Request.Form["GoodsBarCode"];
                    if (temp != null) changes["P2295_5_91"] = temp;
                    temp = context.Request.Form["GoodsSpec"];
                    if (temp != null) changes["P2295_5_92"] = temp;
                    temp = context.Request.Form["Price"];
                    if (temp != null) changes["P2295_5_93"] = temp;
                    temp = context.Request.Form["Amount"];
                    if (temp != null) changes["P2295_5_94"] = temp;
                    temp = context.Request.Form["Memo"];
                    if (temp != null) changes["P2295_5_95"] = temp;
                    this.Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    // IDs are joined with '|', and empty segments are skipped, so "3|5|" deletes 3
                    // and then 5. Each ID goes through Delete on its own, so rights are checked
                    // per record.
                    string ids = context.Request.QueryString["ID"];
                    string[] idArray = ids.Split('|');
                    for (int i = 0; i < idArray.Length; i++)
                    {
                        if (string.IsNullOrEmpty(idArray[i])) continue;
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
                else if (operation == "List")
                {
                    string temp = null;
                    // A missing Page or PageSize reaches the data layer as -1.
                    int page = -1;
                    temp = context.Request.QueryString["Page"];
                    if (temp != null) page = Convert.ToInt32(temp);
                    int pageSize = -1;
                    temp = context.Request.QueryString["PageSize"];
                    if (temp != null) pageSize = Convert.ToInt32(temp);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    ret = this.List(page, pageSize, condition, sort);
                }
                else if (operation == "GetInnerIDFromGuid")
                {
                    // The Guid constructor throws if ID is missing or not in a Guid format.
                    Guid guid = new Guid(context.Request.QueryString["ID"]);
                    ret = this.GetInnerIDFromGuid(guid);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return ret;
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
            /// When rights are checked, an integer ID costs an extra lookup to find the record's
            /// Guid. A Guid is passed to ValidateRight as it is.
            /// </summary>
            public Dictionary<string, Object> Get(Object id)
            {
                if (this.CheckRight)
                {
                    Guid guid = id is Guid ? (Guid)id : this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            /// <summary>
            /// ExecuteService never sets P2295_5_86, so requests always get a fresh Guid here.
            /// Direct callers may supply one as a Guid or a string.
            /// </summary>
            public Guid Add(Dictionary<string, Object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }
                if (!item.ContainsKey("P2295_5_86") || item["P2295_5_86"].ToString() == string.Empty) item["P2295_5_86"] = Guid.NewGuid();
                else if (!(item["P2295_5_86"] is Guid)) item["P2295_5_86"] = new Guid(item["P2295_5_86"].ToString());
                // P2295_5_88 (the posted StockOutID) must be present, or the indexer throws
                // KeyNotFoundException. A string value is parsed into a Guid before storage.
                if (!(item["P2295_5_88"] is Guid)) item["P2295_5_88"] = new Guid(item["P2295_5_88"].ToString());
                this.Dal.Add(item);
                return (Guid)item["P2295_5_86"];
            }

            /// <summary>
            /// Values are passed on as given. Unlike Add, P2295_5_88 is not converted to a Guid
            /// here.
            /// </summary>
            public void Modify(int id, Dictionary<string, Object> changes)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Modify", guid);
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

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Passes the condition straight to the data layer, with no ValidateRight step.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// The cast through object lets DalBase's declared type convert to the interface. If
            /// DalBase does not implement it, InvalidCastException is thrown at first use.
            /// </summary>
            private ElleRex.WarehouseModule.Dal.StockOut.IDetail Dal
            {
                get
                {
                    return (ElleRex.WarehouseModule.Dal.StockOut.IDetail)(object)this.DalBase;
                }
            }
        }
    }
}
