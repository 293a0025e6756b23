/*
 * Handles one kind of record through a single HTTP entry point and a set of typed methods.
 * ExecuteService branches on the Operation query value, turns query and form fields into a
 * dictionary or ints, and delegates to the method with the same name. The ID field is kept as a
 * Guid by Add and Modify, while operations take an int inner ID that the data layer can map to
 * that Guid. When CheckRight is set, ValidateRight runs before Get, Add, Modify, Delete, Move and
 * List reach the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
    public class Party : DbObjectBase, IParty
    {
		public Party(int instanceID, string lang, bool checkRight, string database) 
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// DalBase is cast on each access, and InvalidCastException follows if it holds another
        /// type.
        /// </summary>
        private Dal.IParty Dal
        {
            get {
                return (Dal.IParty)DalBase;
            }
        }

		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// Matching is case-sensitive, and a null Operation reaches the final throw.
			string operation = context.Request.QueryString["Operation"]; 
			
			if (operation == "Add") {
				#region Param
				Dictionary<string, object> item = new Dictionary<string, object>();
				string strParam = null;
				strParam = context.Request.Form["ID"];
				// Missing form fields are left out of the dictionary instead of being set to null.
				if (strParam != null) item["P1848_2_7"] = strParam;
				strParam = context.Request.Form["Name"];
				// The name key takes the current Lang as a suffix, so each language is stored
				// under a separate key.
				if (strParam != null) item["P1848_2_9" + Lang] = strParam;
				#endregion
				result = Add(item);
			}
			else if (operation == "Modify") {
				#region Param
				// The query-string ID picks the record, while a form ID is data placed in changes
				// for Modify to parse.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]); 
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string strParam = null;
				strParam = context.Request.Form["ID"];
				if (strParam != null) changes["P1848_2_7"] = strParam;
				strParam = context.Request.Form["Name"];
				if (strParam != null) changes["P1848_2_9" + Lang] = strParam;
				#endregion
				Modify(id, changes);
			}
			else if (operation == "Delete") {
				int id = Convert.ToInt32(context.Request.QueryString["ID"]); 
				Delete(id);
			}
			else if (operation == "Move") {
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);
				Move(from, to);
			}
			else if (operation == "List") {
				#region Params
				string strParam = null; 
                
				// Both paging values default to -1 when not sent, and non-numeric text throws in
				// Convert.ToInt32.
				int page = -1;
				strParam = context.Request.QueryString["Page"];
				if (strParam != null) page = Convert.ToInt32(strParam);
				int pageSize = -1;
				strParam = context.Request.QueryString["PageSize"]; 
				if (strParam != null) pageSize = Convert.ToInt32(strParam);
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				#endregion
				result = List(page, pageSize, condition, sort);
			}
			else if (operation == "GetInnerIDFromGuid") {
				#region Params
				// The ID must be Guid text, or new Guid throws.
				Guid id = new Guid(context.Request.QueryString["ID"]); 
                #endregion
				result = GetInnerIDFromGuid(id);
			}
			else if (operation == "GetGuidFromInnerID") {
				#region Params
				int id = Convert.ToInt32(context.Request.QueryString["ID"]); 
                #endregion
				result = GetGuidFromInnerID(id);
			}
			else {
				throw new Exception("lang_header_param");
			}

			return result;
		}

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
            if (CheckRight)
            {
                // An inner ID is mapped to its Guid for the check, but Dal.Get is called with the
                // id as passed.
                Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }       

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // There is no record yet, so ValidateRight receives Guid.Empty.
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets Guid.NewGuid(), and a string is parsed to a Guid, so the
            // value returned after Dal.Add is a Guid.
            if (!item.ContainsKey("P1848_2_7") || item["P1848_2_7"].ToString() == string.Empty) item["P1848_2_7"] = Guid.NewGuid();
            else if (!(item["P1848_2_7"] is Guid)) item["P1848_2_7"] = new Guid(item["P1848_2_7"].ToString());

			Dal.Add(item);
            return (Guid)item["P1848_2_7"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
			if (CheckRight)
            {
                // The check uses the Guid stored for the record before any change.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // The ID is parsed only if sent, and one that is already a Guid passes through.
            if (changes.ContainsKey("P1848_2_7") && !(changes["P1848_2_7"] is Guid)) changes["P1848_2_7"] = new Guid(changes["P1848_2_7"].ToString());

			Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
			if (CheckRight)
            {
				Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

		public void Move(int from, int to)
        {
			if (CheckRight)
            {
                // Move is checked with Guid.Empty, not with the Guid of either record.
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
			if (CheckRight)
            {
				ValidateRight("List", Guid.Empty);
            }
			return Dal.List(page, pageSize, condition, sort);
       }

       /// <summary>
       /// Calls the data layer with no ValidateRight step.
       /// </summary>
       public int GetRecordCount(string condition) 
       {
            return Dal.GetRecordCount(condition);
       }
    }
}
