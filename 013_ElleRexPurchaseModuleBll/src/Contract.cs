/*
 * Business layer for contract records. ExecuteService reads the Operation query value, copies
 * named form fields into a dictionary keyed by P2175_4_* column names, and routes to Add, Modify,
 * Delete, List or the GUID/inner-ID lookups. When CheckRight is set, each of these operations
 * calls ValidateRight before touching data. Add and Modify then normalise values (GUID text to
 * Guid, blank dates to DBNull, user and time stamps) before handing the dictionary to the Dal
 * provider cast from DalBase. Uploads arrive through AliUpload, which routes to UploadFile: a call
 * that chooses the destination path, then a final call that records it.
 */
using System;
using System.Collections.Generic;
using CalbeRio;
using System.Web;
using System.Data;
using ElleRex.PurchaseModule.Dal;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 这个类提供合同主表的业务服务
	/// </summary>
	public partial class Contract : DbObjectBase, IContract
	{
		/// <summary>
		/// All four arguments go straight to DbObjectBase; the InstanceID, Lang and CheckRight
		/// values read later in this class are inherited from it.
		/// </summary>
		public Contract(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
        {

        }

		#region IProvider方法

		/// <summary>
		/// 这个方法是Provider的唯一入口，只有框架能调用这个方法。这个方法是一个基于请求的方法，框架将客户端的请求参数以HttpContext方式传入。service通过context获取请求数据并进行
		/// 相应的处理后将操作结果直接返回。目前约定请求参数的Opertion定义了请求CRUD中的哪个操作。单个实例的请求只能有一个返回数据
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// Operation comes from the query string, not the form; any value not matched below,
			// including a missing one, ends in the lang_header_param exception.
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strValue = null;
				// Only fields present in the form are copied, so an absent field leaves its key
				// out while an empty field stores an empty string; form names map to P2175_4_*
				// keys, e.g. SupplierID to P2175_4_33.
				strValue = context.Request.Form["ID"];
				if (strValue != null)
					item["P2175_4_30"] = strValue;
				strValue = context.Request.Form["No"];
				if (strValue != null)
					item["P2175_4_288"] = strValue;
				strValue = context.Request.Form["SupplierID"];
				if (strValue != null)
					item["P2175_4_33"] = strValue;
				strValue = context.Request.Form["Name"];
				if (strValue != null)
					item["P2175_4_32"] = strValue;
				strValue = context.Request.Form["File"];
				if (strValue != null)
					item["P2175_4_34"] = strValue;
				strValue = context.Request.Form["SigningDate"];
				if (strValue != null)
					item["P2175_4_35"] = strValue;
				strValue = context.Request.Form["ExpirationDate"];
				if (strValue != null)
					item["P2175_4_36"] = strValue;
				strValue = context.Request.Form["DeliverFreightType"];
				if (strValue != null)
					item["P2175_4_37"] = strValue;
				strValue = context.Request.Form["ReturnFreightType"];
				if (strValue != null)
					item["P2175_4_38"] = strValue;
				strValue = context.Request.Form["TaxRate"];
				if (strValue != null)
					item["P2175_4_39"] = strValue;
                // Add returns the Guid stored for the new record, and that Guid becomes the
                // service result.
                result = Add(item);
            }			
			else if (operation == "Modify")
            {
                // The record to change is chosen by the query-string ID: Convert.ToInt32 turns a
                // missing ID into 0 and throws FormatException on non-numeric text. A form ID
                // field, if sent, is only a change to P2175_4_30.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string strValue = null;
				strValue = context.Request.Form["ID"];
				if (strValue != null)
					changes["P2175_4_30"] = strValue;
				strValue = context.Request.Form["No"];
				if (strValue != null)
					changes["P2175_4_288"] = strValue;
				strValue = context.Request.Form["SupplierID"];
				if (strValue != null)
					changes["P2175_4_33"] = strValue;
				strValue = context.Request.Form["Name"];
				if (strValue != null)
					changes["P2175_4_32"] = strValue;
				strValue = context.Request.Form["File"];
				if (strValue != null)
					changes["P2175_4_34"] = strValue;
				strValue = context.Request.Form["SigningDate"];
				if (strValue != null)
					changes["P2175_4_35"] = strValue;
				strValue = context.Request.Form["ExpirationDate"];
				if (strValue != null)
					changes["P2175_4_36"] = strValue;
				strValue = context.Request.Form["DeliverFreightType"];
				if (strValue != null)
					changes["P2175_4_37"] = strValue;
				strValue = context.Request.Form["ReturnFreightType"];
				if (strValue != null)
					changes["P2175_4_38"] = strValue;
				strValue = context.Request.Form["TaxRate"];
				if (strValue != null)
					changes["P2175_4_39"] = strValue;
                // Modify returns nothing, so this branch leaves result null.
                Modify(id, changes);
            }			
			else if (operation == "Delete")
            {
				string strID = context.Request.QueryString["ID"];
				// ID holds inner IDs separated by '|', e.g. "3|7|" deletes 3 and 7 and skips the
				// empty trailing entry; a missing ID makes Split throw NullReferenceException.
				string[] ids = strID.Split('|');
				for(int i = 0; i < ids.Length; i++)
				{
					if(string.IsNullOrEmpty(ids[i])){
						continue;
					}
		            // Before every delete after index 0, Dal.EndWork and Dal.BeginWork are called,
		            // passing InstanceID, Lang, CheckRight and string.Empty; the test is on the
		            // index, so it also fires when earlier entries were skipped as empty.
		            if (i > 0)
		            {
		                Dal.EndWork();
		                Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
		            }
					Delete(Convert.ToInt32(ids[i]));
				}
            }			
			else if (operation == "List")
			{
				string strValue = null;
				// Page and PageSize default to -1 when absent and reach Dal.List unchanged;
				// Condition and Sort may be null.
				int page = -1;
				strValue = context.Request.QueryString["Page"];
				if (strValue != null)
					page = Convert.ToInt32(strValue);

				int pageSize = -1;
				strValue = context.Request.QueryString["PageSize"];
				if (strValue != null)
					pageSize = Convert.ToInt32(strValue);

				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = List(page, pageSize, condition, sort);
			}			
			else if (operation == "GetInnerIDFromGuid")
			{
				// new Guid throws on a missing or malformed ID, e.g. ArgumentNullException when ID
				// is absent.
				Guid id = new Guid(context.Request.QueryString["ID"]);
				result = GetInnerIDFromGuid(id);
			}
			else if (operation == "GetGuidFromInnerID")
			{
				// A missing ID becomes 0 through Convert.ToInt32.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetGuidFromInnerID(id);
			}
			else
				throw new Exception("lang_header_param");
			return result;
		}
		#endregion
		
		/// <summary>
		/// Only Operation=UploadFile is accepted, read from the current request; uploadFile is
		/// passed by ref so UploadFile can rewrite the destination path for the caller.
		/// </summary>
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadFile")
                UploadFile(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
		}
		
		#region 辅助方法
		/// <summary>
		/// 依据GUID查找ID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
		/// 依据ID查找GUID
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
		#endregion
		
		#region IReadProvider接口
		
		/// <summary>
		/// 返回合同主表的单条记录
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>键值对序列。键为数据库实际列名</returns>
		public Dictionary<string, object> Get(object id)
		{
			// When rights are checked, ValidateRight always receives a Guid: a Guid id is used
			// directly and any other id is resolved through Dal. Dal.Get receives the original id
			// either way.
			if (CheckRight)
			{
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Get", guid);
			}
			return Dal.Get(id);
		}
		#endregion

		#region IWriteProvider接口

        /// <summary>
		/// 增加一条新记录。
		/// </summary>
		/// <param name="item">待添加的合同主表记录</param>
		/// <returns>新合同主表的ID属性</returns>
		public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
				ValidateRight("Add", Guid.Empty);

			// P2175_4_30 gets a fresh Guid when missing or when its text is empty; otherwise
			// string text is parsed, so an ID like "abc" throws FormatException.
			if (!item.ContainsKey("P2175_4_30") || item["P2175_4_30"].ToString() == string.Empty)
				item["P2175_4_30"] = Guid.NewGuid();
			else if (!(item["P2175_4_30"] is Guid))
				item["P2175_4_30"] = new Guid(item["P2175_4_30"].ToString());
			// P2175_4_33 is required: a missing key throws KeyNotFoundException, and its text must
			// parse as a Guid.
			if (!(item["P2175_4_33"] is Guid))
				item["P2175_4_33"] = new Guid(item["P2175_4_33"].ToString());
            if (item.ContainsKey("P2175_4_35"))
            {
                // Blank dates become DBNull.Value, e.g. SigningDate="" stores DBNull in
                // P2175_4_35; non-empty text is left as a string.
                if (string.IsNullOrEmpty(Convert.ToString(item["P2175_4_35"])))
                    item["P2175_4_35"] = DBNull.Value;
            }
            if (item.ContainsKey("P2175_4_36"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P2175_4_36"])))
                    item["P2175_4_36"] = DBNull.Value;
            }
			// When Manager reports a user, its Name and ID entries fill P2175_4_269 and
			// P2175_4_271; user["ID"] must parse as a Guid.
			Dictionary<string, string> user = base.Manager.User;
			if (user != null)
			{
				item["P2175_4_269"] = user["Name"];
				item["P2175_4_271"] = new Guid(user["ID"]);
			}
			// A supplied P2175_4_273 is converted to DateTime, throwing on unparseable text;
			// otherwise it takes the current time. P2175_4_274 is then overwritten with the
			// current time in every case.
			if (item.ContainsKey("P2175_4_273"))
				item["P2175_4_273"] = Convert.ToDateTime(item["P2175_4_273"]);
			else
				item["P2175_4_273"] = DateTime.Now;
				
			item["P2175_4_274"] = DateTime.Now;
            Dal.Add(item);
            // item is the caller's own dictionary, so after Add the caller also sees every
            // normalised value, including the generated Guid returned here.
            return (Guid)item["P2175_4_30"];
		}

		/// <summary>
		/// 更新合同主表记录。
		/// </summary>
		/// <param name="id">ID</param>
		/// <param name="changes">键为数据库列名，值为新列值的键值对序列。列名参考Structure和API参数说明中的内部表示。</param>
		public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
				// The inner ID is resolved to its Guid so ValidateRight can check this specific
				// record.
				Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

			// Unlike Add, both GUID keys are optional here and are converted only when present; no
			// new Guid is generated.
			if (changes.ContainsKey("P2175_4_30") && !(changes["P2175_4_30"] is Guid))
				changes["P2175_4_30"] = new Guid(changes["P2175_4_30"].ToString());
			if (changes.ContainsKey("P2175_4_33") && !(changes["P2175_4_33"] is Guid))
				changes["P2175_4_33"] = new Guid(changes["P2175_4_33"].ToString());
            if (changes.ContainsKey("P2175_4_35"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_4_35"])))
                    changes["P2175_4_35"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2175_4_36"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P2175_4_36"])))
                    changes["P2175_4_36"] = DBNull.Value;
            }
			// Modify stamps P2175_4_270 and P2175_4_272 from the current user, not the 269/271
			// pair that Add sets.
			Dictionary<string, string> user = base.Manager.User;
			if (user != null)
			{
				changes["P2175_4_270"] = user["Name"];
				changes["P2175_4_272"] = new Guid(user["ID"]);
			}
			// P2175_4_274 is only converted, never set to the current time here, so it changes
			// only when the caller supplies it.
			if (changes.ContainsKey("P2175_4_274"))
				changes["P2175_4_274"] = Convert.ToDateTime(changes["P2175_4_274"]);
			Dal.Modify(id, changes);
        }		
		
		/// <summary>
		/// 以ID删除一条合同主表记录
		/// </summary>
		/// <param name="id">ID</param>
		public void Delete(int id)
        {
            if(CheckRight)
			{
				// Rights are checked against the record's Guid, resolved from the inner ID.
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}
			Dal.Delete(id);
		}
		#endregion

		/// <summary>
		/// 返回合同表列表或搜索的有限结果列表
		/// </summary>
		/// <param name="page">当前页码，从0开始</param>
		/// <param name="pageSize">每页中条目的个数</param>
		/// <param name="condition">条件表达式</param>
		/// <param name="sort">排序表达式</param>
		/// <returns>合同主表对象</returns>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
				ValidateRight("List", Guid.Empty);

			// Paging, condition and sort are forwarded to Dal.List as received.
			return Dal.List(page, pageSize, condition, sort);
		}
		
		/// <summary>
		/// 返回合同表总记录数
		/// </summary>
		/// <param name="condition">条件表达式，满足该条件的记录被统计</param>
		/// <returns>合同表总记录数</returns>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}
		
		/// <summary>
        /// 上传文件辅助方法
        /// </summary>
        /// <param name="fieldName">文件字段名称</param>
        /// <param name="uploadFile">文件路径</param>
        /// <param name="isLast">ture表示最后一次调用</param>
		public void UploadFile(string fieldName, ref string uploadFile, bool isLast)
        {
            // The rights check uses Guid.Empty, not the Guid of the record being updated.
            if (CheckRight)
            {
                ValidateRight("UploadFile", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            // The query-string ID selects the record in both phases; a missing ID becomes 0.
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // When isLast is false, this call only chooses the destination: the data path plus
            // "contract/", with the folder created if needed. If UploadFileNameBySystem is true
            // the name is ID, underscore, a yyyyMMddHHmmss timestamp and the original extension,
            // e.g. ID 12 with "a.pdf" gives "12_yyyyMMddHHmmss.pdf". A missing flag counts as
            // false, and the original file name is kept.
            if (!isLast)
            {
                string pathFolder = Manager.GetDataPath(InstanceID, Lang);
                pathFolder += "contract/";
                Manager.MakeSureFolderExist(Manager.MapPath(pathFolder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = pathFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                else
                    uploadFile = pathFolder + System.IO.Path.GetFileName(uploadFile);
            }
            else
            {
                // On the final call, the stored P2175_4_34 path is deleted from disk only if it
                // differs case-insensitively from the new path, starts with "/" and exists; the
                // new path is written with Dal.Modify directly, so Modify's conversions and user
                // stamps are not applied.
                Dictionary<string, object> item = Dal.Get(id);
                string oldFile = item["P2175_4_34"].ToString();
                if (!oldFile.Equals(uploadFile, System.StringComparison.InvariantCultureIgnoreCase) && oldFile.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(oldFile)))
                    System.IO.File.Delete(Manager.MapPath(oldFile));
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P2175_4_34"] = uploadFile;
                Dal.Modify(id, changes);
            }
        }

	
		#region 私有属性
		/// <summary>
		/// 数据提供程序
		/// </summary>
		private ElleRex.PurchaseModule.Dal.IContract Dal
		{
			// The cast throws InvalidCastException if DalBase is not the contract Dal interface.
			get
			{
				return (ElleRex.PurchaseModule.Dal.IContract)DalBase;
			}
		}
		#endregion
        #region IProvider 成员(显示接口方式实现此成员，以为可能会有其他外部调用)
		/// <summary>
		/// The explicit IObject implementation forwards to base.Manager, so both views share one
		/// Manager.
		/// </summary>
		IManager IObject.Manager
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
		#endregion
	}
}
