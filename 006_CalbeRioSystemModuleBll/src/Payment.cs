/*
 * Exposes payment-method records over HTTP. ExecuteService and AliUpload read the Operation query
 * value and route each request to the IPayment members. Those members check rights when CheckRight
 * is set, then hand off to the data-layer object reached through the Dal property. Add and Modify
 * take a dictionary keyed by column names and turn empty optional values into DBNull before
 * passing it on. A logo upload needs two calls to UploadLogo: the first picks the stored file
 * path, and the second, after the file is written, replaces the old logo and saves the new path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio.SystemModule.Dal;
using System.IO;
namespace CalbeRio.SystemModule.Bll
{
	public class Payment : DbObjectBase, IPayment
	{
		public Payment(int instanceID, String lang, bool checkRight, String database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		/// <summary>
		/// Execute web service request
		/// </summary>
		/// <param name="context">HTTP context</param>
		/// <returns>Service response</returns>
		public override Object ExecuteService(HttpContext context)
		{
			Object ret = null;
			string operation = context.Request.QueryString["Operation"];
			// Only form fields present in the request go into Data, so an omitted field is not
			// sent at all. The Name and Description keys get the current language appended, so
			// each language keeps its own text.
			if ( operation == "Add" )
			{
				Dictionary<string, object> Data = new Dictionary<string, object>();
				string param = null;
				param = context.Request.Form["ID"];
				if ( param != null )
				{
					Data["P1810_20_224"] = param;
				}
				param = context.Request.Form["Type"];
				if ( param != null )
				{
					Data["P1810_20_227"] = param;
				}
				param = context.Request.Form["Name"];
				if ( param != null )
				{
					Data["P1810_20_226" + base.Lang] = param;
				}
				param = context.Request.Form["Logo"];
				if ( param != null )
				{
					Data["P1810_20_228"] = param;
				}
				param = context.Request.Form["Description"];
				if ( param != null )
				{
					Data["P1810_20_229" + base.Lang] = param;
				}
				param = context.Request.Form["AccountName"];
				if ( param != null )
				{
					Data["P1810_20_230"] = param;
				}
				param = context.Request.Form["Account"];
				if ( param != null )
				{
					Data["P1810_20_231"] = param;
				}
				param = context.Request.Form["Key"];
				if ( param != null )
				{
					Data["P1810_20_232"] = param;
				}
				param = context.Request.Form["PartnerID"];
				if ( param != null )
				{
					Data["P1810_20_233"] = param;
				}
				param = context.Request.Form["Rate"];
				if ( param != null )
				{
					Data["P1810_20_234"] = param;
				}
				param = context.Request.Form["IsOnline"];
				if ( param != null )
				{
					Data["P1810_20_420"] = param;
				}
				param = context.Request.Form["Service"];
				if ( param != null )
				{
					Data["P1810_20_449"] = param;
				}
				// Returns the Guid of the new record, which is either the one posted as ID or one
				// that Add generates.
				ret = Add(Data);
			}
			else if ( operation == "Modify" )
			{
				// The record to change is named by the ID query value, while a posted ID form
				// field is sent as an ordinary column change. Convert.ToInt32 turns a missing
				// query value into 0.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> Changes = new Dictionary<string, object>();
				string param = null;
				param = context.Request.Form["ID"];
				if ( param != null )
				{
					Changes["P1810_20_224"] = param;
				}
				param = context.Request.Form["Type"];
				if ( param != null )
				{
					Changes["P1810_20_227"] = param;
				}
				param = context.Request.Form["Name"];
				if ( param != null )
				{
					Changes["P1810_20_226" + base.Lang] = param;
				}
				param = context.Request.Form["Logo"];
				if ( param != null )
				{
					Changes["P1810_20_228"] = param;
				}
				param = context.Request.Form["Description"];
				if ( param != null )
				{
					Changes["P1810_20_229" + base.Lang] = param;
				}
				param = context.Request.Form["AccountName"];
				if ( param != null )
				{
					Changes["P1810_20_230"] = param;
				}
				param = context.Request.Form["Account"];
				if ( param != null )
				{
					Changes["P1810_20_231"] = param;
				}
				param = context.Request.Form["Key"];
				if ( param != null )
				{
					Changes["P1810_20_232"] = param;
				}
				param = context.Request.Form["PartnerID"];
				if ( param != null )
				{
					Changes["P1810_20_233"] = param;
				}
				param = context.Request.Form["Rate"];
				if ( param != null )
				{
					Changes["P1810_20_234"] = param;
				}
				param = context.Request.Form["IsOnline"];
				if ( param != null )
				{
					Changes["P1810_20_420"] = param;
				}
				param = context.Request.Form["Service"];
				if ( param != null )
				{
					Changes["P1810_20_449"] = param;
				}
				Modify(id, Changes);
			}
			else if ( operation == "Delete" )
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Delete(id);
			}
			else if ( operation == "List" )
			{
				string param = null;
				// Page and PageSize stay -1 when absent, and that value is passed unchanged to the
				// data layer.
				int page = -1;
				param = context.Request.QueryString["Page"];
				if ( param != null )
				{
					page = Convert.ToInt32(param);
				}
				int pageSize = -1;
				param = context.Request.QueryString["PageSize"];
				if ( param != null )
				{
					pageSize = Convert.ToInt32(param);
				}
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				ret = List(page, pageSize, condition, sort);
			}
			else if ( operation == "GetInnerIDFromGuid" )
			{
				// Throws if ID is missing or is not in Guid format.
				System.Guid id = new System.Guid(context.Request.QueryString["ID"]);
				ret = GetInnerIDFromGuid(id);
			}
			else
			{
				// Unknown operations fail with the message key lang_header_param rather than
				// readable text.
				throw new Exception("lang_header_param");
			}
			return ret;
		}
		
		/// <summary>
		/// Upload to web application root path
		/// </summary>
		/// <param name="fieldName">form field name</param>
		/// <param name="uploadFile">file path getten from web request context</param>
		/// <param name="isLast">indicate whether this is the last file in one upload request</param>
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			string operation = HttpContext.Current.Request.QueryString["Operation"];
			// UploadLogo is the only upload routed here; any other Operation is rejected the same
			// way as in ExecuteService.
			if (operation == "UploadLogo")
			{
				UploadLogo(fieldName, ref uploadFile, isLast);
			}
			else
			{
				throw new Exception("lang_header_param");
			}
		}
		
		#region IPayment Members
		/// <summary>
		/// Get a record InnerID
		/// </summary>
		/// <param name="guid">Uniqueidentifier</param>
		/// <returns>InnerID</returns>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}
		/// <summary>
		/// Get a record Uniqueidentifier
		/// </summary>
		/// <param name="id">InnerID</param>
		/// <returns>Uniqueidentifier</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}
		
		/// <summary>
		/// Get a record
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>Data set</returns>
		public Dictionary<string, object> Get(object id)
		{
			if (base.CheckRight)
			{
				// Rights are checked against the record's Guid, so the inner ID is resolved first.
				// This extra lookup happens only when CheckRight is set.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", guid);
			}
			return this.Dal.Get(id);
		}
		/// <summary>
		/// Add a new record
		/// </summary>
		/// <param name="item">data set</param>
		/// <returns>new record ID</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			if (base.CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}
			// An absent or empty ID gets a fresh Guid, and a string ID is parsed, which throws
			// when it is not in Guid format. Afterwards the key always holds a Guid, which the
			// cast in the return statement relies on.
			if ( !item.ContainsKey("P1810_20_224") || item["P1810_20_224"].ToString() == string.Empty)
			{
				item["P1810_20_224"] = System.Guid.NewGuid();
			}
			else if (!(item["P1810_20_224"] is System.Guid))
			{
				item["P1810_20_224"] = new System.Guid(item["P1810_20_224"].ToString());
			}
			// Empty optional values become DBNull so they are stored as null rather than as empty
			// strings, and absent keys stay absent. The caller's dictionary is changed in place.
			if (item.ContainsKey("P1810_20_229" + base.Lang) && string.IsNullOrEmpty(Convert.ToString(item["P1810_20_229" + base.Lang])) )
			{
				item["P1810_20_229" + base.Lang] = DBNull.Value;
			}
			if (item.ContainsKey("P1810_20_230"))
			{
				string cellValue = Convert.ToString(item["P1810_20_230"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					item["P1810_20_230"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1810_20_231"))
			{
				string cellValue = Convert.ToString(item["P1810_20_231"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					item["P1810_20_231"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1810_20_233"))
			{
				string cellValue = Convert.ToString(item["P1810_20_233"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					item["P1810_20_233"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1810_20_232"))
			{
				string cellValue = Convert.ToString(item["P1810_20_232"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					item["P1810_20_232"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1810_20_449"))
			{
				string cellValue = Convert.ToString(item["P1810_20_449"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					item["P1810_20_449"] = DBNull.Value;
				}
			}
			this.Dal.Add(item);
			return (Guid)item["P1810_20_224"];
		}
		/// <summary>
		/// Modify a record
		/// </summary>
		/// <param name="id">ID</param>
		/// <param name="changes">data set changed</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (base.CheckRight)
			{
				// As in Get, the inner ID is turned into a Guid only so the rights check can name
				// the record.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			// Applies the same empty-to-DBNull rule as Add, but only to keys present in changes;
			// the ID key is not converted to a Guid here.
			if (changes.ContainsKey("P1810_20_449"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_449"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_449"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1810_20_229" + base.Lang) && string.IsNullOrEmpty(Convert.ToString(changes["P1810_20_229" + base.Lang])) )
			{
				changes["P1810_20_229" + base.Lang] = DBNull.Value;
			}
			if (changes.ContainsKey("P1810_20_230"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_230"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_230"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1810_20_231"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_231"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_231"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1810_20_233"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_233"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_233"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1810_20_232"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_232"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_232"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1810_20_449"))
			{
				string cellValue = Convert.ToString(changes["P1810_20_449"]);
				if( string.IsNullOrEmpty(cellValue) )
				{
					changes["P1810_20_449"] = DBNull.Value;
				}
			}
			this.Dal.Modify(id, changes);
		}
		/// <summary>
		/// Delete a record
		/// </summary>
		/// <param name="id">ID</param>
		public void Delete(int id)
		{
			if (base.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}
			this.Dal.Delete(id);
		}
		
		/// <summary>
		/// Get records by condition
		/// </summary>
		/// <param name="page">current page</param>
		/// <param name="pageSize">page size</param>
		/// <param name="condition">query condition</param>
		/// <param name="sort">sort descriptor</param>
		/// <returns>DataTable that contains recordset</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (base.CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			return this.Dal.List(page, pageSize, condition, sort);
		}
		/// <summary>
		/// Get records count by condition
		/// </summary>
		/// <param name="condition">query condition</param>
		/// <returns>records count</returns>
		public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// Upload to web application root path
		/// </summary>
		/// <param name="fieldName">form field name</param>
		/// <param name="uploadFile">file path getten from web request context</param>
		/// <param name="isLast">indicate whether this is the last file in one upload request</param>
		public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
		{
			if (base.CheckRight)
			{
				ValidateRight("UploadLogo", Guid.Empty);
			}
			// Called twice per file: first with isLast false, before the file is written, to set
			// uploadFile to the target path; then with isLast true, once the file exists.
			HttpRequest request = HttpContext.Current.Request;
			// Both calls name the record by the ID query value, and Convert.ToInt32 yields 0 when
			// it is missing.
			int id = Convert.ToInt32(request.QueryString["ID"]);
			if ( !isLast )
			{
				// Logos go into a payment/ folder under the instance's data path for the current
				// language, and the folder is created if needed.
				string folder = Manager.GetDataPath(base.InstanceID, base.Lang) + "payment/";
				Manager.MakeSureFolderExist(Manager.MapPath(folder));
				if( Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]) )
				{
					// A system-chosen name is the record ID, an underscore, a 14-digit local
					// timestamp, and the original extension. For ID 7 and logo.png that gives 7_,
					// then the timestamp, then .png, so two uploads in the same second get the
					// same name.
					uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				}
				else
				{
					// Otherwise the client's file name is kept and any directory part it sent is
					// dropped.
					uploadFile = folder + Path.GetFileName(uploadFile);
				}
			}
			else
			{
				Dictionary<string, object> data = Dal.Get(id);
				// A DBNull logo value reads as an empty string here, which fails the StartsWith
				// check below, so nothing is deleted.
				string pic = data["P1810_20_228"].ToString();
				// The old logo file is removed only when it differs from the new path ignoring
				// case, is a site-relative path starting with a slash, and exists on disk.
				// Uploading again to the same name therefore keeps the file just written.
				if ( !pic.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && pic.StartsWith("/") && File.Exists(Manager.MapPath(pic)) )
				{
					File.Delete(Manager.MapPath(pic));
				}
				if( Convert.ToBoolean(request.QueryString["AddWaterMark"]) )
				{
					// The watermark is applied to any file extension when AddWaterMark is true; a
					// missing flag converts to false.
					Manager.AddWaterMark(Manager.MapPath(uploadFile), base.Lang);
				}
				Dictionary<string, object> changes = new Dictionary<string, object>();
				changes["P1810_20_228"] = uploadFile;
				// The new path is written straight through the data layer. Only the UploadLogo
				// right checked above applies, not Modify's record-level check or its empty-value
				// handling.
				Dal.Modify(id, changes);
			}
		}
		#endregion
		
		
		/// <summary>
		/// Casts the DalBase held by DbObjectBase to the data-layer IPayment. The full namespace
		/// separates it from this layer's IPayment interface.
		/// </summary>
		private CalbeRio.SystemModule.Dal.IPayment Dal
		{
			get
			{
				return (CalbeRio.SystemModule.Dal.IPayment) base.DalBase;
			}
		}
		#region IObject Members

		/// <summary>
		/// Explicit IObject implementation that reads and writes the same Manager held by the base
		/// class.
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
