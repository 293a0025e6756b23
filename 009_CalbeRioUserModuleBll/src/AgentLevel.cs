namespace CalbeRio.UserModule.Bll { 
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Web;
	using CalbeRio.UserModule.Dal;

	/// <summary>
	/// It's the business logic layer of object **Agent Level**.This object is
	///  used to manage agent level object table,it provides CURD & list interfaces. The business logic layer will
	///   verify the authority of the to be added/modified/
	/// deleted data item of **Agent Level**.
	/// </summary>
	public class AgentLevel : DbObjectBase,IAgentLevel {
		/// <summary>
		/// The constructor method of Bll class
		/// </summary>
		/// <param name="instanceID">Object's instance ID,it's a unique identify,which could used to get it instance from factory method</param>
		/// <param name="lang">The language of object instance.</param>
		/// <param name="checkRight">If check the authority in Bll level.</param>
		/// <param name="database">The database connection string</param>
		public AgentLevel(int instanceID, String lang,bool checkRight ,String database) :base(instanceID,lang,checkRight,database){

		}


		 #region Private Fields  and Properties

		private CalbeRio.UserModule.Dal.IAgentLevel Dal{
			get{
				return (CalbeRio.UserModule.Dal.IAgentLevel)this.DalBase;
			}
		}
		#endregion

 
		 #region IManagerObject Members

		/// <summary>
		///  It is an URL interface to this object business logic layer's  method, with "Operation" parameter to execute the specific functions(It can be ADD/Modify/Delete/List).
		/// </summary>
		/// <param name="context">A HTTP Context Object</param>
		/// <returns>A DataTable instance for List  Function</returns>
		public override Object ExecuteService(HttpContext context) {
			
			Object returnValue = null;

			String operation = context.Request.QueryString["Operation"];

 
			if (operation=="Add") {
  
				Dictionary<String,Object> item =  new Dictionary<string,Object>();
				String value = null;
 
				value = context.Request.Form["ID"];
				if (value!=null) {
					item["P1580_6_16"] = value;
				}
				value = context.Request.Form["Name"];
				if (value!=null) {
					item["P1580_6_18"+this.Lang] = value;
				}
				value = context.Request.Form["Description"];
				if (value!=null) {
					item["P1580_6_19"+this.Lang] = value;
				}

				returnValue = this.Add(item);
			} else if (operation=="Modify") {

				Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Dictionary<String,Object> item =  new Dictionary<string,Object>();
				String value = null;
 
				value = context.Request.Form["ID"];
				if (value!=null) {
					item["P1580_6_16"] = value;
				}
				value = context.Request.Form["Name"];
				if (value!=null) {
					item["P1580_6_18"+this.Lang] = value;
				}
				value = context.Request.Form["Description"];
				if (value!=null) {
					item["P1580_6_19"+this.Lang] = value;
				}



				this.Modify(id,item);
			} else if (operation=="Delete") {
				String idlist = context.Request.QueryString["ID"];
				String[] tokens = (idlist).Split('|');
				for (Int32 i=0;i<tokens.Length;i++) {
					if (!String.IsNullOrEmpty(tokens[i])) {
						Delete(Convert.ToInt32(tokens[i]));
					}
				}
			} else if (operation=="List") {


				String value = null;


				

				Int32 page=-1;
				value = context.Request.QueryString["Page"];
				if (value!=null) {
					page = Convert.ToInt32(value);
				}



				Int32 pageSize=-1;
				value = context.Request.QueryString["PageSize"];
				if (value!=null) {
					pageSize = Convert.ToInt32(value);
				}



				String condition=context.Request.QueryString["Condition"];



				String sort=context.Request.QueryString["Sort"];


				returnValue = List(page,pageSize,condition,sort);
			}
			 else if (operation == "GetInnerIDFromGuid") {

				Guid guid = new Guid(context.Request.QueryString["ID"]);

				returnValue = GetInnerIDFromGuid(guid);
			}
			else {
				throw new Exception("lang_header_param");
			}
			return returnValue;
		}

		/// <summary>
		///  This function could be used to get specified data item's InnerID when given its Guid
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid) {
			return this.Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		///  This function could be used to get specified data item's Guid when given its InnerID
		/// </summary>
		public Guid GetGuidFromInnerID(object id) {
			return this.Dal.GetGuidFromInnerID(id);
		}




		/// <summary>
		///  This function could be used to get specified data item of object **Agent Level**.
		/// </summary>
		/// <returns>A Dictionary object contain all information of this Data Item</returns>


		public Dictionary<String,Object> Get(Object id)
		{
			
			if (this.CheckRight) {
				Guid guid;
				if(id is System.Guid)
				{
					guid = (Guid)id;
				}
				else
				{
					guid = (Guid)this.Dal.GetGuidFromInnerID(id);
				}
				this.ValidateRight("Get", guid);

			}
			return this.Dal.Get(id);
		}
		/// <summary>
		///  This function could be used to add data item of object **Agent Level**.
		/// </summary>
		/// <param name="item">A Dtata information Dictionary,its keys are same to database colume of object **Agent Level**.
		/// Default key/values are list as below,</param>
/// <para> Guid =new Guid(),</para>
/// <para> Name ="" ,</para>
/// <para> Description = ""</para>
/// <returns>Return primary key value of this new created data item.</returns>











		public Guid Add(Dictionary<String,Object> item)
		{
			if (this.CheckRight)
			{

				this.ValidateRight("Add",Guid.Empty);
			}
			if (!item.ContainsKey("P1580_6_16") || item["P1580_6_16"].ToString() == String.Empty) {
				item["P1580_6_16"] = Guid.NewGuid();
			} else if (!(item["P1580_6_16"] is System.Guid)) {
				item["P1580_6_16"] = new Guid(item["P1580_6_16"].ToString());
			}
			

			
			if (item.ContainsKey("P1580_6_19"+this.Lang)) {
				String value = null;
				value = Convert.ToString(item["P1580_6_19"+this.Lang]);
				if (String.IsNullOrEmpty(value)) {
					item["P1580_6_19"+this.Lang] = System.DBNull.Value;
				}
			}

			
			
			this.Dal.Add(item);



			return (Guid)item["P1580_6_16"];
			
		}
		/// <summary>
		///  This function could be used to modify data item of object **Agent Level**.
		/// </summary>
		/// <param name="id">Primary key value of Data item to be modified.</param>
		/// <param name="changes">A Dictionary object contain the information we need modify. The attribute is same to Get function's return.</param>








		public void Modify(int id, Dictionary<String,Object> changes)
		{
			
			if (this.CheckRight) {

				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify",guid);
			}
			



			this.Dal.Modify(id, changes);
			
		}
		/// <summary>
		///  This function could be used to delete data item of object **Agent Level**.
		/// </summary>
		/// <param name="id">Primary key value of Data item to be deleted.</param>







 




		public void Delete(int id)
		{
			if (this.CheckRight) {

				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Delete",guid);
			}
			
			


			this.Dal.Delete(id);

		}
		/// <summary>
		///  This function could be used to list data items of object **Agent Level**.
		/// </summary>
		/// <returns>
		/// A DataTable contain all information of required list.
		/// </returns>
















		public DataTable List(int page,int pageSize, String condition, String sort) {
			
			if (this.CheckRight) {
				
				this.ValidateRight("List",Guid.Empty);
			}
			


			return this.Dal.List(page,pageSize,condition,sort);
		}


		/// <summary>
		///  This function could be used to get records count of List function.
		/// </summary>
		/// <returns>
		/// Record count of LIst function
		/// </returns>

		public Int32 GetRecordCount(String condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

		#endregion
	}
}
