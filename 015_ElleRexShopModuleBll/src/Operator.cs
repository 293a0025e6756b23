/*
 * Exposes operator records both as an HTTP service and as typed methods. ExecuteService reads the
 * Operation query value, copies posted form fields into a dictionary keyed by P1758_8_* names, and
 * calls the matching public method. Get, Add, Modify, Delete and List each call ValidateRight
 * first when CheckRight is set. They then turn GUID fields into Guid values and pass the call to
 * the data-layer object reached through the private Dal property. The class keeps no fields of its
 * own; rights, unit of work and the data object all come from DbObjectBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using CalbeRio;
using ElleRex.ShopModule.Dal;

namespace ElleRex.ShopModule.Bll
{
    public class Operator : DbObjectBase, IOperator
    {
        #region Constructors and Destructors
        public Operator(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }
        #endregion

        #region Method
        /// <summary>
        /// Returns a Guid for Add, a DataTable for List and the lookup value for the two ID
        /// conversions; Modify and Delete leave it null. A missing or unknown Operation throws a
        /// plain Exception with the message lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Only posted fields are copied: an absent field leaves its key out, while a
                // posted empty string is kept for Add to handle.
                Dictionary<string, object> item = new Dictionary<string, object>();

                string formValue = null;

                formValue = context.Request.Form["ID"];
                if (formValue != null) item["P1758_8_120"] = formValue;
                
                formValue = context.Request.Form["Name"];
                if (formValue != null) item["P1758_8_122"] = formValue;
                
                formValue = context.Request.Form["Mobile"];
                if (formValue != null) item["P1758_8_123"] = formValue;
                
                formValue = context.Request.Form["QQ"];
                if (formValue != null) item["P1758_8_124"] = formValue;
                
                formValue = context.Request.Form["UserName"];
                if (formValue != null) item["P1758_8_125"] = formValue;
                
                formValue = context.Request.Form["UserID"];
                if (formValue != null) item["P1758_8_126"] = formValue;
                
                formValue = context.Request.Form["RoleID"];
                if (formValue != null) item["P1758_8_127"] = formValue;
                
                formValue = context.Request.Form["ShopID"];
                if (formValue != null) item["P1758_8_128"] = formValue;
                
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change comes from the ID query value. Convert.ToInt32 gives 0 when
                // it is missing and throws FormatException on non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();

                string formValue = null;

                formValue = context.Request.Form["ID"];
                if (formValue != null) changes["P1758_8_120"] = formValue;
                
                formValue = context.Request.Form["Name"];
                if (formValue != null) changes["P1758_8_122"] = formValue;
                
                formValue = context.Request.Form["Mobile"];
                if (formValue != null) changes["P1758_8_123"] = formValue;
                
                formValue = context.Request.Form["QQ"];
                if (formValue != null) changes["P1758_8_124"] = formValue;
                
                formValue = context.Request.Form["UserName"];
                if (formValue != null) changes["P1758_8_125"] = formValue;
                
                formValue = context.Request.Form["UserID"];
                if (formValue != null) changes["P1758_8_126"] = formValue;
                
                formValue = context.Request.Form["RoleID"];
                if (formValue != null) changes["P1758_8_127"] = formValue;
                
                formValue = context.Request.Form["ShopID"];
                if (formValue != null) changes["P1758_8_128"] = formValue;

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string IDString = context.Request.QueryString["ID"];
                // ID carries inner IDs joined by '|'. For "3|7|" the split gives "3", "7" and "",
                // and the empty tail is skipped. A missing ID makes Split throw
                // NullReferenceException.
                string[] IDs = IDString.Split('|');
                for (int i =0 ; i < IDs.Length; i++)
                {
                    if (string.IsNullOrEmpty(IDs[i])) continue;
                    // From the second position on, the current unit of work is ended and a new one
                    // is begun before the delete, so each later ID runs in its own unit. The test
                    // is on position, so "|5" restarts once even though nothing was deleted yet.
                    if (i > 0)
                        {
                           this.Dal.EndWork();
                           this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                        }
                    Delete(Convert.ToInt32(IDs[i]));
                }
            }
            else if (operation == "List")
            {
                string formValue = null;
                
                // Page and PageSize pass -1 when absent. Condition and Sort go through as sent, or
                // as null.
                int page = -1;
                formValue = context.Request.QueryString["Page"];
                if (formValue != null) page = Convert.ToInt32(formValue);
                
                int pageSize = -1;
                formValue = context.Request.QueryString["PageSize"];
                if (formValue != null) pageSize = Convert.ToInt32(formValue);
                
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                             
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws ArgumentNullException for a missing ID and FormatException for
                // text that is not a GUID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetGuidFromInnerID(id);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
                        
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
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                // ValidateRight takes a GUID, so an inner ID is translated first. The data layer
                // still fetches with the original id.
                Guid guid = id is Guid? (Guid)id: this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Guid.Empty is passed because the record has no identifier yet.
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1758_8_120 gets a fresh GUID, and any other value must parse as
            // one. This Guid is what Add returns.
            if (!item.ContainsKey("P1758_8_120") || item["P1758_8_120"].ToString() == string.Empty)
                item["P1758_8_120"] = Guid.NewGuid();
            else if (!(item["P1758_8_120"] is Guid))
                item["P1758_8_120"] = new Guid(item["P1758_8_120"].ToString());
            
            // These three keys are read without a ContainsKey test. A missing key throws
            // KeyNotFoundException, and an empty or non-GUID string throws FormatException, before
            // anything is stored.
            if (!(item["P1758_8_126"] is Guid))
                item["P1758_8_126"] = new Guid(item["P1758_8_126"].ToString());
            
            if (!(item["P1758_8_127"] is Guid))
                item["P1758_8_127"] = new Guid(item["P1758_8_127"].ToString());
            
            if (!(item["P1758_8_128"] is Guid))
                item["P1758_8_128"] = new Guid(item["P1758_8_128"].ToString());
            
                this.Dal.Add(item);

            return (Guid)item["P1758_8_120"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Only keys present in changes are converted. P1758_8_120 is not converted here and
            // reaches the data layer as sent.
            if (changes.ContainsKey("P1758_8_126") && !(changes["P1758_8_126"] is Guid))
                changes["P1758_8_126"] = new Guid(changes["P1758_8_126"].ToString());
            
            if (changes.ContainsKey("P1758_8_127") && !(changes["P1758_8_127"] is Guid))
                changes["P1758_8_127"] = new Guid(changes["P1758_8_127"].ToString());
            
            if (changes.ContainsKey("P1758_8_128") && !(changes["P1758_8_128"] is Guid))
                changes["P1758_8_128"] = new Guid(changes["P1758_8_128"].ToString());
            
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
        /// Goes straight to the data layer; unlike List, it makes no ValidateRight call even when
        /// CheckRight is set.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        } 
        #endregion

        #region Private Properties
        /// <summary>
        /// Casts the shared DalBase to the operator data interface on every access, so an object of
        /// another type makes each use throw InvalidCastException.
        /// </summary>
        private ElleRex.ShopModule.Dal.IOperator Dal
        {
            get { return (ElleRex.ShopModule.Dal.IOperator)this.DalBase; }
        }
        #endregion
    }
}
