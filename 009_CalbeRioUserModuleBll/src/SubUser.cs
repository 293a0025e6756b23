/*
 * Exposes adding, batch deletion, listing and Guid lookup of sub-user records over HTTP.
 * ExecuteService reads the "Operation" query parameter, maps form or query values onto column keys
 * such as P1580_20_234, and calls the matching method. When CheckRight is set, Get, Add, Modify,
 * Delete and List call ValidateRight before forwarding to the Dal object, which also converts
 * between int inner IDs and Guids. Add turns its identifier fields into Guid values before
 * inserting.
 */
using System;
using System.Data;
using System.Collections.Generic;
using CalbeRio.UserModule.Dal;
using CalbeRio;
using System.Web;

namespace CalbeRio.UserModule.Bll
{
    public class SubUser : DbObjectBase, ISubUser
    {
        public SubUser(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        private new CalbeRio.UserModule.Dal.ISubUser Dal
        {
            get
            {
                return (CalbeRio.UserModule.Dal.ISubUser)DalBase;
            }
        }

        public override object ExecuteService(HttpContext context)
        {
            object ret = null;
             string operation = context.Request.QueryString["Operation"];
             if (operation == "Add")
             {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // All three fields are stored even when they were not posted; Add then requires
                // UserID and SubUserID to be Guid text.
                item[ "P1580_20_234"] = context.Request.Form[ "UserID"];
                item[ "P1580_20_235"] = context.Request.Form[ "SubUserName"];
                item[ "P1580_20_236"] = context.Request.Form[ "SubUserID"];
                ret = Add(item);
            }
            else
            if (operation == "Delete")
            {
                // ID holds one or more inner IDs joined by '|' and must be present, because Split
                // is called on it directly. Empty segments are skipped, so "3||7|" deletes 3 and
                // then 7. Each Delete runs on its own, so a bad segment such as "x" throws after
                // the earlier ones are already deleted.
                string sIds = context.Request.QueryString["ID"];
                string[] sIdArray = sIds.Split('|');
                for (int i = 0; i < sIdArray.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(sIdArray[i]))
                   {
                       int id = Convert.ToInt32(sIdArray[i]);
                       Delete(id);
                   }
                }
            }
            else
            if (operation == "List")
            {
                string value = null;
                // Missing Page or PageSize is passed to List as -1.
                int page=-1;
                value = context.Request.QueryString["Page"];
                if (value!=null)
                {
                     page = Convert.ToInt32(value);
                }
                int pageSize=-1;
                value = context.Request.QueryString["PageSize"];
                if (value!=null)
                {
                     pageSize = Convert.ToInt32(value);
                }
                string condition=context.Request.QueryString["Condition"];
                string sort=context.Request.QueryString["Sort"];
                
            ret = List(page,pageSize,condition,sort);
            }
            else
            if (operation == "GetInnerIDFromGuid")
            {
                Guid id = new Guid(context.Request.QueryString["ID"]);
                ret = GetInnerIDFromGuid(id);
            }
            else
            {
                // Modify is not among the operations dispatched here; any unlisted Operation value
                // throws.
                throw new Exception("lang_header_param");
            }
            return ret;

        }
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// An inner ID is resolved to its Guid only for the right check; Dal.Get receives the id
        /// unchanged.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }


            
            // A missing or empty P1580_20_232 gets a new Guid, which Add returns; ExecuteService
            // never sets this key.
            if (!item.ContainsKey("P1580_20_232") || item["P1580_20_232"].ToString() == string.Empty)
            {
                item["P1580_20_232"] = Guid.NewGuid();
            }
            else
            if (!(item["P1580_20_232"] is Guid))
            {
                item["P1580_20_232"] = new Guid(item["P1580_20_232"].ToString());
            }
            // P1580_20_234 and P1580_20_236 are required and must be Guids or Guid text, otherwise
            // Add throws before Dal.Add is reached.
            if (!(item["P1580_20_234"] is Guid))
            {
                item["P1580_20_234"] = new Guid(item["P1580_20_234"].ToString());
            }
            if (!(item["P1580_20_236"] is Guid))
            {
                item["P1580_20_236"] = new Guid(item["P1580_20_236"].ToString());
            }


            
            Dal.Add(item);
            return (Guid)item["P1580_20_232"];
        }

        /// <summary>
        /// Unlike Add, passes changes to the Dal without converting any values to Guid.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            
            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        /// <summary>
        /// Checked against Guid.Empty because no single record is involved.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Forwards IObject.Manager to the base Manager.
        /// </summary>
        IManager CalbeRio.IObject.Manager { get => base.Manager; set => base.Manager = value; }
    }
}
