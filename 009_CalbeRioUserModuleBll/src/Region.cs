namespace CalbeRio.UserModule.Bll { 
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Web;
	using CalbeRio.UserModule.Dal;

	/// <summary>
	/// It's the business logic layer of object **Region**.This object is
	///  used to manage region object table,it provides CURD & list interfaces. The business logic layer will
	///   verify the authority of the to be added/modified/
	/// deleted data item of **Region**.
	/// </summary>
	public class Region : DbObjectBase,IRegion {
		/// <summary>
		/// The constructor method of Bll class
		/// </summary>
		/// <param name="instanceID">Object's instance ID,it's a unique identify,which could used to get it instance from factory method</param>
		/// <param name="lang">The language of object instance.</param>
		/// <param name="checkRight">If check the authority in Bll level.</param>
		/// <param name="database">The database connection string</param>
		public Region(int instanceID, String lang,bool checkRight ,String database) :base(instanceID,lang,checkRight,database){

		}


		 #region Private Fields  and Properties

		private CalbeRio.UserModule.Dal.IRegion Dal{
			get{
				return (CalbeRio.UserModule.Dal.IRegion)this.DalBase;
			}
		}
		#endregion

 
		 #region IManagerObject Members

		/// <summary>
		///  It is an URL interface to this object business logic layer's  method, with "Operation" parameter to execute the specific functions(It can be ADD/Modify/Delete/Move/List).
		/// </summary>
		/// <param name="context">A HTTP Context Object</param>
		/// <returns>A DataTable instance for List  Function</returns>
		public override Object ExecuteService(HttpContext context) {
			
			Object returnValue = null;

			String operation = context.Request.QueryString["Operation"];

 
			if (operation=="Add") {
  
				Dictionary<String,Object> item =  new Dictionary<string,Object>();
				String value = null;
 
				value = context.Request.Form["ParentID"];
				if (value!=null) {
					item["P1580_21_249"] = value;
				}
				value = context.Request.Form["Name"];
				if (value!=null) {
					item["P1580_21_250"+this.Lang] = value;
				}

				returnValue = this.Add(item);
			}
			else if (operation=="Modify") {

				Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Dictionary<String,Object> item =  new Dictionary<string,Object>();
				String value = null;
 
				value = context.Request.Form["Name"];
				if (value!=null) {
					item["P1580_21_250"+this.Lang] = value;
				}
				value = context.Request.Form["ParentID"];
				if (value!=null) {
					item["P1580_21_249"] = value;
				}



				this.Modify(id,item);
			} else if (operation=="Delete") {


				String value = null;

				Int32 id;
				value = context.Request.QueryString["ID"];
				id = Convert.ToInt32(value);

				Delete(id);

			} else if (operation=="Move") {

				Int32 from = Convert.ToInt32(context.Request.QueryString["From"]);
				Int32 to = Convert.ToInt32(context.Request.QueryString["To"]);
				this.Move(from,to);
				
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
		///  This function could be used to get specified data item of object **Region**.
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
		///  This function could be used to add data item of object **Region**.
		/// </summary>
		/// <param name="item">A Dtata information Dictionary,its keys are same to database colume of object **Region**.
		/// Default key/values are list as below,</param>
/// <para> Guid =new Guid(),</para>
/// <para> ParentID = "",</para>
/// <para> Name =""</para>
/// <returns>Return primary key value of this new created data item.</returns>








		public Guid Add(Dictionary<String,Object> item)
		{
			if (this.CheckRight)
			{

				this.ValidateRight("Add",Guid.Empty);
			}
			if (!item.ContainsKey("P1580_21_247") || item["P1580_21_247"].ToString() == String.Empty) {
				item["P1580_21_247"] = Guid.NewGuid();
			} else if (!(item["P1580_21_247"] is System.Guid)) {
				item["P1580_21_247"] = new Guid(item["P1580_21_247"].ToString());
			}
			

			
				
			if(item.ContainsKey("P1580_21_249"))
			{
				String temp=item["P1580_21_249"].ToString();
				if( temp == String.Empty || temp==(new Guid()).ToString() )
				{
					item["P1580_21_249"] = System.DBNull.Value;
				}
				else
				{
					item["P1580_21_249"] = new Guid(temp);
				}
	
			}
			

			
			this.Dal.Add(item);



			return (Guid)item["P1580_21_247"];
			
		}
		/// <summary>
		///  This function could be used to modify data item of object **Region**.
		/// </summary>
		/// <param name="id">Primary key value of Data item to be modified.</param>
		/// <param name="changes">A Dictionary object contain the information we need modify. The attribute is same to Get function's return.</param>





		public void Modify(int id, Dictionary<String,Object> changes)
		{
			
			if (this.CheckRight) {

				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify",guid);
			}
			
			if(changes.ContainsKey("P1580_21_249"))
			{
				String temp=changes["P1580_21_249"].ToString();
				if( temp == String.Empty || temp==(new Guid()).ToString() )
				{
					changes["P1580_21_249"] = System.DBNull.Value;
				}
				else
				{
					changes["P1580_21_249"] = new Guid(temp);
				}
	
			}
			

			
			
			this.Dal.Modify(id, changes);
			
		}
		/// <summary>
		///  This function could be used to delete data item of object **Region**.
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
		///  This function could be used to move a data item to different position in **Region  tree**.
		/// </summary>
		/// <param name="from">The primary key value of data item to be moved</param>
		/// <param name="to">The primary key value of a data item which is after destination position of "From" data time.</param>




		public void Move(int from,int to)
		{
			if (this.CheckRight) {

				this.ValidateRight("Move",Guid.Empty);
			}
			this.Dal.Move(from,to);
		}


		/// <summary>
		///  This function could be used to list data items in **Region  tree**.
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
