/*
 * Runs a record service over HTTP. ExecuteService reads the "Operation" query value and dispatches
 * to Add, Modify, Delete, Move or List, building field dictionaries from form values under fixed
 * column keys. When CheckRight is set, each of those public operations first calls ValidateRight
 * with the operation name and a Guid: either the target record's Guid, looked up from its inner
 * integer ID, or Guid.Empty. It then forwards the call to the data-access object cast from
 * DalBase. Only Add and List hand a result back through ExecuteService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalbeRio;
using CalbeRio.SystemModule.Dal;
using System.Data;


namespace CalbeRio.SystemModule.Bll
{
    public class OnlineService : DbObjectBase, IOnlineService
    {
        public OnlineService(int instanceID, string lang, bool checkRight, string database)
		:base(instanceID, lang, checkRight,database)
		{
		}

		/// <summary>
		/// A missing or unknown Operation throws; Modify, Delete and Move return null.
		/// </summary>
		public override object ExecuteService(System.Web.HttpContext context)
        {
            var result = (object) null;

            string oper = context.Request.QueryString["Operation"];

            if (oper == "Add")
            {
                var values = new Dictionary<string, object>();
                string tmpStr = null;
                // Each form field absent from the request is left out of the dictionary rather
                // than stored as null.
                tmpStr = context.Request.Form["ID"];
				if (tmpStr != null)
				    values["P1810_53_441"] = tmpStr;
                tmpStr = context.Request.Form["Type"];
				if (tmpStr != null)
				    values["P1810_53_443"] = tmpStr;
                tmpStr = context.Request.Form["Name"];
				// The Name key has the current Lang appended, so with Lang "en" the key becomes
				// "P1810_53_444en".
				if (tmpStr != null)
				    values["P1810_53_444" + this.Lang] = tmpStr;
                tmpStr = context.Request.Form["Account"];
				if (tmpStr != null)
				    values["P1810_53_445"] = tmpStr;




                result = Add(values);
            }
            else if (oper == "Modify")
            {
                // The target ID is read from the query string, while the form's ID goes into the
                // changes; a non-numeric value throws FormatException, and a missing one converts
                // to 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                var values = new Dictionary<string, object>();
                string tmpStr = null;
                tmpStr = context.Request.Form["ID"];
				if (tmpStr != null)
				    values["P1810_53_441"] = tmpStr;
                tmpStr = context.Request.Form["Type"];
				if (tmpStr != null)
				    values["P1810_53_443"] = tmpStr;
                tmpStr = context.Request.Form["Name"];
				if (tmpStr != null)
				    values["P1810_53_444" + this.Lang] = tmpStr;
                tmpStr = context.Request.Form["Account"];
				if (tmpStr != null)
				    values["P1810_53_445"] = tmpStr;




                Modify(id, values);
            }
            else if (oper == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (oper == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (oper == "List")
            {
                string tmpStr = null;
                // When Page or PageSize is absent, -1 is passed through to Dal.List unchanged.
                int page = -1;
                tmpStr = context.Request.QueryString["Page"];
                if (tmpStr != null)
                {
                    page = Convert.ToInt32(tmpStr);
                }
                int pageSize = -1;
                tmpStr = context.Request.QueryString["PageSize"];
                if (tmpStr != null)
                {
                    pageSize = Convert.ToInt32(tmpStr);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #region IOnlineService Members
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
        
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                // The right check needs the record's Guid, so the inner ID is mapped and validated
                // before any data is read.
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Add, Move and List validate against Guid.Empty because no single existing record
                // is targeted.
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets a new Guid, and a non-Guid value is parsed with new
            // Guid(string), which throws FormatException on malformed text; the entry therefore
            // always holds a Guid before Dal.Add.
            if (item.ContainsKey("P1810_53_441") == false || item["P1810_53_441"].ToString() == string.Empty)
            {
                item["P1810_53_441"] = Guid.NewGuid();
            }
			else if (item["P1810_53_441"] is Guid == false)
            {
                item["P1810_53_441"] = new Guid(item["P1810_53_441"].ToString());
            }

            Dal.Add(item);

            // Returns the Guid placed in the dictionary above, so callers learn the key even when
            // they supplied none.
            return (Guid)item["P1810_53_441"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            Dal.Modify(id, changes);
        }

        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// GetRecordCount, like the Guid lookups above, performs no right check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
        #endregion
        /// <summary>
        /// Typed view of DalBase; the cast throws InvalidCastException if DalBase does not
        /// implement the Dal IOnlineService interface.
        /// </summary>
        private CalbeRio.SystemModule.Dal.IOnlineService Dal
        {
            get
            {
                return (CalbeRio.SystemModule.Dal.IOnlineService)this.DalBase;
            }
        }

        #region IObject Members

        /// <summary>
        /// Explicit interface implementation that reads and writes the inherited Manager property.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return this.Manager;
            }
            set
            {
                this.Manager = value;
            }
        }

        #endregion
    }
}
