/*
 * Exposes category records over HTTP: ExecuteService reads the "Operation" query value and routes
 * query and form fields into Add, Modify, Delete, Move or List, which pass their work to a
 * data-access object taken from the base class. When CheckRight is set, Get, Add, Modify, Delete,
 * Move and List first call ValidateRight, using the record's Guid where one record is concerned.
 * Parent values are converted to a Guid or DBNull before they reach the data layer.
 */
using System;
using System.Data;
using System.Resources;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace CalbeRio.GuestBookModule.Bll
{
	public class Category : CalbeRio.DbObjectBase, ICategory
	{
		public Category(int instanceID,string lang, bool checkRight, string database) : base(instanceID,lang,checkRight, database)
		{
		}

		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// A missing or unrecognised operation reaches the final else and throws an Exception
			// whose message is "lang_header_param".
			string operation = context.Request.QueryString["Operation"];
			if(operation == "Add")
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				string str = null;

				str = context.Request.Form["ParentID"];
				if (str != null)
					item["P2080_3_25"] = str;
				str = context.Request.Form["Name"];
				// The name key is suffixed with the current language, so with Lang "en" the value
				// is stored under "P2080_3_26en".
				if (str != null)
					item["P2080_3_26" + base.Lang] = str;

				result = this.Add(item);
			}
			else if(operation == "Modify")
			{
				int id;

				// Convert.ToInt32 turns a missing ID (null) into 0 and throws FormatException for
				// non-numeric text.
				id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string str = null;

				str = context.Request.Form["ParentID"];
				if (str != null)
					changes["P2080_3_25"] = str;
				str = context.Request.Form["Name"];
				if (str != null)
					changes["P2080_3_26" + base.Lang] = str;

				this.Modify(id, changes);
			}
			else if(operation == "Delete")
			{
				int id;

				id = Convert.ToInt32(context.Request.QueryString["ID"]);

				this.Delete(id);
			}
			else if(operation == "Move")
			{
				int from;
				int to;

				from = Convert.ToInt32(context.Request.QueryString["From"]);
				to = Convert.ToInt32(context.Request.QueryString["To"]);

				this.Move(from,to);
			}
			else if(operation == "List")
			{
				string str;
				// Page and PageSize stay -1 when their query values are absent, and List passes
				// them through unchanged.
				int page = -1;
				int pageSize = -1;
				string condition = null;
				string sort = null;

				str = context.Request.QueryString["Page"];
				if (str != null)
					page = Convert.ToInt32(str);
				str = context.Request.QueryString["PageSize"];
				if (str != null)
					pageSize = Convert.ToInt32(str);
				condition = context.Request.QueryString["Condition"];
				sort = context.Request.QueryString["Sort"];

				result = this.List(page, pageSize, condition, sort);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result;
		}

		private CalbeRio.GuestBookModule.Dal.ICategory Dal
		{
			get
			{
				// The cast goes through object, so a DalBase that does not implement this
				// ICategory fails only at run time with InvalidCastException.
				return (CalbeRio.GuestBookModule.Dal.ICategory)(object)base.DalBase;
			}
		}

		CalbeRio.IManager CalbeRio.IObject.Manager
		{
			get
			{
				return base.Manager;
			}
			set
			{
				base.Manager = value;
			}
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
			if (base.CheckRight)
			{
				Guid guid;

				// Get accepts either a Guid or an inner ID, but the rights check always needs the
				// Guid, so an inner ID is converted first.
				if(id is Guid)
					guid = (Guid)id;
				else
					guid = this.Dal.GetGuidFromInnerID(id);

				base.ValidateRight("Get", guid);
			}

			return this.Dal.Get(id);
		}

		public Guid Add(Dictionary<string, object> item)
		{
			if (base.CheckRight)
				base.ValidateRight("Add",Guid.Empty);

			// The record Guid is generated when absent or empty; otherwise a string is parsed, and
			// malformed text throws FormatException.
			if(!item.ContainsKey("P2080_3_23") || item["P2080_3_23"].ToString() == string.Empty)
				item["P2080_3_23"] = Guid.NewGuid();
			else if (!(item["P2080_3_23"] is Guid))
				item["P2080_3_23"] = new Guid(item["P2080_3_23"].ToString());

			if(item.ContainsKey("P2080_3_25"))
			{
				string str = item["P2080_3_25"].ToString();
				// An empty string or the Guid.Empty text becomes DBNull; any other text must parse
				// as a Guid.
				if (str == string.Empty || str == Guid.Empty.ToString())
					item["P2080_3_25"] = System.DBNull.Value;
				else
					item["P2080_3_25"] = new Guid(str);
			}

			this.Dal.Add(item);
			
			// The returned Guid is the one written into item above, which Dal.Add received in the
			// same dictionary.
			return (Guid)item["P2080_3_23"];
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (base.CheckRight)
			{
				// Rights are checked against the record's Guid, found from its integer ID before
				// any change is made.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Modify", guid);
			}

			if (changes.ContainsKey("P2080_3_25"))
			{
				string str = changes["P2080_3_25"].ToString();
				if (str == string.Empty || str == Guid.Empty.ToString())
					changes["P2080_3_25"] = DBNull.Value;
				else
					changes["P2080_3_25"] = new Guid(str);
			}

			this.Dal.Modify(id, changes);
		}

		public void Delete(int id)
		{
			if (base.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Delete", guid);
			}

			this.Dal.Delete(id);
		}

		public void Move(int from, int to)
		{
			if (base.CheckRight)
				base.ValidateRight("Move", Guid.Empty);

			this.Dal.Move(from,to);
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (base.CheckRight)
				base.ValidateRight("List",Guid.Empty);

			return this.Dal.List(page,pageSize,condition,sort);
		}
		
		public int GetRecordCount(string condition)
		{
			// Unlike List, this count runs without a rights check.
			return this.Dal.GetRecordCount(condition);
		}
	}
}
