/*
 * Exposes CRUD, flag toggling, reordering, listing and picture upload for goods category records,
 * and routes each call through an optional right check and then the DAL returned by the Dal
 * property. ExecuteService and AliUpload turn HTTP requests into calls on these methods, picking
 * the method from the Operation query-string value. Every operation that writes a single record
 * ends with SmartUpdate. When the site setting allows it, SmartUpdate queues page generation for
 * that record and for each parent up its P1856_6_113 chain. Add, Modify and UploadPicture turn
 * incoming strings into Guid or DBNull values before the DAL sees them, so callers may pass raw
 * form text.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;
using System.IO;
using CalbeRio;
using CalbeRio.SystemModule;
using CalbeRio.UserModule;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 商品类型业务对象的实现
	/// </summary>
	public class GoodsCategory : DbObjectBase, IGoodsCategory
	{
		/// <summary>
		/// Passes all arguments to DbObjectBase unchanged. checkRight decides whether the public
		/// methods below call ValidateRight before they touch the DAL.
		/// </summary>
		public GoodsCategory(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}

		// 提供给自动化程序设计器调用
		/// <summary>
		/// 执行HTTP服务
		/// </summary>
		/// <param name="context"><see cref="System.Web.HttpContext"/>对象</param>
		/// <returns>操作结果</returns>
		public override object ExecuteService(HttpContext context)
		{
			// Only Add, List and GetInnerIDFromGuid set a result (a Guid, a DataTable and an int).
			// Every other operation returns null.
			object ret = null;
			// The Operation value is compared case-sensitively, so "add" falls through to the
			// final else and throws.
			string op = context.Request.QueryString["Operation"];
			// 一对多增加
			if (op == "Add")
			{
				// A form field becomes a key in item only when it was posted, so fields missing
				// from the request are left for Add's defaults.
				Dictionary<string, object> item = new Dictionary<string, object>();
				
				string typeID;
				typeID = context.Request.Form["TypeID"];
				if ( typeID != null)
					item["P1856_6_424"] = typeID;
				
				string parentID;
				parentID = context.Request.Form["ParentID"];
				if ( parentID != null)
					item["P1856_6_113"] = parentID;
				
				// Name, Picture, MetaKeywords and MetaDescription get the current Lang appended to
				// their keys, so the same form field is stored under a different key for each Lang
				// value.
				string name;
				name = context.Request.Form["Name"];
				if ( name != null)
					item["P1856_6_114"+Lang] = name;
				
				string picture;
				picture = context.Request.Form["Picture"];
				if ( picture != null)
					item["P1856_6_115"+Lang] = picture;
				
				string metaKeywords;
				metaKeywords = context.Request.Form["MetaKeywords"];
				if ( metaKeywords != null)
					item["P1856_6_118"+Lang] = metaKeywords;
				
				string metaDescription;
				metaDescription = context.Request.Form["MetaDescription"];
				if ( metaDescription != null)
					item["P1856_6_119"+Lang] = metaDescription;
				
				string isRecommended;
				isRecommended = context.Request.Form["IsRecommended"];
				if ( isRecommended != null)
					item["P1856_6_123"] = isRecommended;
				
				string isHeld;
				isHeld = context.Request.Form["IsHeld"];
				if ( isHeld != null)
					item["P1856_6_124"] = isHeld;
				
				string pageGenerate;
				pageGenerate = context.Request.Form["PageGenerate"];
				if ( pageGenerate != null)
					item["P1856_6_426"] = pageGenerate;
				
				string pageTemplate;
				pageTemplate = context.Request.Form["PageTemplate"];
				if ( pageTemplate != null)
					item["P1856_6_427"] = pageTemplate;
				
				string pageID;
				pageID = context.Request.Form["PageID"];
				if ( pageID != null)
					item["P1856_6_428"] = pageID;
				
				string pageExtension;
				pageExtension = context.Request.Form["PageExtension"];
				if ( pageExtension != null)
					item["P1856_6_429"] = pageExtension;
				
				string subInstanceID;
				subInstanceID = context.Request.Form["SubInstanceID"];
				if ( subInstanceID != null)
					item["P1856_6_244"] = subInstanceID;
				
				
				
				// Add converts the raw strings placed in item, for example an empty ParentID
				// becomes DBNull.
				ret = Add(item);
			}
			else if (op == "Modify")
			{
				// Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
				// non-numeric text.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				// Only posted fields go into changes, so fields left out of the form keep their
				// stored values.
				Dictionary<string, object> changes = new Dictionary<string, object>();
				
				string typeID;
				typeID = context.Request.Form["TypeID"];
				if ( typeID != null)
					changes["P1856_6_424"] = typeID;

				string parentID;
				parentID = context.Request.Form["ParentID"];
				if ( parentID != null)
					changes["P1856_6_113"] = parentID;

				string name;
				name = context.Request.Form["Name"];
				if ( name != null)
					changes["P1856_6_114"+Lang] = name;

				string picture;
				picture = context.Request.Form["Picture"];
				if ( picture != null)
					changes["P1856_6_115"+Lang] = picture;

				string metaKeywords;
				metaKeywords = context.Request.Form["MetaKeywords"];
				if ( metaKeywords != null)
					changes["P1856_6_118"+Lang] = metaKeywords;

				string metaDescription;
				metaDescription = context.Request.Form["MetaDescription"];
				if ( metaDescription != null)
					changes["P1856_6_119"+Lang] = metaDescription;

				string isRecommended;
				isRecommended = context.Request.Form["IsRecommended"];
				if ( isRecommended != null)
					changes["P1856_6_123"] = isRecommended;

				string isHeld;
				isHeld = context.Request.Form["IsHeld"];
				if ( isHeld != null)
					changes["P1856_6_124"] = isHeld;

				string pageGenerate;
				pageGenerate = context.Request.Form["PageGenerate"];
				if ( pageGenerate != null)
					changes["P1856_6_426"] = pageGenerate;

				string pageTemplate;
				pageTemplate = context.Request.Form["PageTemplate"];
				if ( pageTemplate != null)
					changes["P1856_6_427"] = pageTemplate;

				string pageID;
				pageID = context.Request.Form["PageID"];
				if ( pageID != null)
					changes["P1856_6_428"] = pageID;

				string pageExtension;
				pageExtension = context.Request.Form["PageExtension"];
				if ( pageExtension != null)
					changes["P1856_6_429"] = pageExtension;

				string subInstanceID;
				subInstanceID = context.Request.Form["SubInstanceID"];
				if ( subInstanceID != null)
					changes["P1856_6_244"] = subInstanceID;

				
				
				Modify(id, changes);
			}
			else if (op == "Delete")
			{
				// Like Modify, the ID here is the inner integer id, not the Guid.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
				
				Delete(id);
			}
			else if (op == "Display")
			{
				string id = context.Request.QueryString["ID"];
				// ID may hold several inner ids joined by '|'. For example "3|7|" splits into "3",
				// "7" and "", and the empty piece is skipped, so Display(3) and Display(7) run in
				// that order.
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					// This skips empty pieces from leading, trailing or doubled separators. A
					// non-numeric piece still throws, and ids already handled stay changed.
					if (String.IsNullOrEmpty(temp))
						continue;
					
					Display(Convert.ToInt32(temp));
				}
			}
			else if (op == "UnDisplay")
			{
				string id = context.Request.QueryString["ID"];
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					if (String.IsNullOrEmpty(temp))
						continue;
					
					UnDisplay(Convert.ToInt32(temp));
				}
			}
			else if (op == "Recommend")
			{
				string id = context.Request.QueryString["ID"];
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					if (String.IsNullOrEmpty(temp))
						continue;
					
					Recommend(Convert.ToInt32(temp));
				}
			}
			else if (op == "UnRecommend")
			{
				string id = context.Request.QueryString["ID"];
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					if (String.IsNullOrEmpty(temp))
						continue;
					
					UnRecommend(Convert.ToInt32(temp));
				}
			}
			else if (op == "Hold")
			{
				string id = context.Request.QueryString["ID"];
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					if (String.IsNullOrEmpty(temp))
						continue;
					
					Hold(Convert.ToInt32(temp));
				}
			}
			else if (op == "UnHold")
			{
				string id = context.Request.QueryString["ID"];
				string[] arr = id.Split(new char[]{'|'});
				foreach (string temp in arr)
				{
					if (String.IsNullOrEmpty(temp))
						continue;

					UnHold(Convert.ToInt32(temp));
				}
			}
			else if (op == "Move")
			{
				// From and To are inner ids passed straight to the DAL reorder call, which defines
				// what moving From to To means.
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				Move(from, to);
			}
			else if (op == "MoveRecommend")
			{
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				MoveRecommend(from, to);
			}
			else if (op == "MoveHold")
			{
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				MoveHold(from, to);
			}
			else if (op == "List")
			{
				string strTemp = null;
				// When Page or PageSize is absent, -1 is passed through to the DAL unchanged.
				int page = -1;
				strTemp = context.Request.QueryString["Page"];
				if (strTemp != null)
					page = Convert.ToInt32(strTemp);
				
				int pageSize = -1;
				strTemp = context.Request.QueryString["PageSize"];
				if (strTemp != null)
					pageSize = Convert.ToInt32(strTemp);
				
				// Condition and Sort are forwarded as given, and either one may be null.
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				
				
				ret = List(page, pageSize, condition, sort);
			}
			else if (op == "GetInnerIDFromGuid")
			{
				// The Guid constructor throws on a missing or badly formatted ID.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				ret = GetInnerIDFromGuid(guid);
			}
			else
			{
				// Any Operation not matched above, including a missing one, ends here with the
				// message key lang_header_param.
				throw new Exception("lang_header_param");
			}

			return ret;
		}

		// 提供给自动化程序设计器调用
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			// The upload helper calls this method. It reads the operation from the current
			// request, because that is not passed in, and only UploadPicture is accepted.
			string op = HttpContext.Current.Request.QueryString["Operation"];
			// 一对一属性
			if (op == "UploadPicture")
				UploadPicture(fieldName, ref uploadFile, isLast);
			else
				throw new Exception("lang_header_param");
		}

		// 智能更新
		private void SmartUpdate(object id)
		{
			// Returns at once unless the site setting P1810_1_371 converts to true, so no pages
			// are queued when it is off.
			if (!Convert.ToBoolean(Manager.Site["P1810_1_371"]))
				return;

			// The Generate object is created without right checking and is disposed when the using
			// block ends.
			using (IGenerate generate = (IGenerate)Manager.CreateObject("Generate", 0, Lang, false))
			{
				// Right checks on the shared DAL are switched off here so the record and its
				// parents can be read. The flag is not set back in this method.
				Dal.CheckRight = false;
				// 更新当前
				Dictionary<string, object> temp = Dal.Get(id);
				Dictionary<string, object> pageToGenerate = new Dictionary<string, object>();
				// Each queued entry carries the instance, the fixed name GoodsCategory, Lang, and
				// the record's four page fields P1856_6_426 to P1856_6_429.
				pageToGenerate["P1810_52_432"] = InstanceID;
				pageToGenerate["P1810_52_433"] = "GoodsCategory";
				pageToGenerate["P1810_52_434"] = Lang;
				pageToGenerate["P1810_52_435"] = temp["P1856_6_426"];
				pageToGenerate["P1810_52_436"] = temp["P1856_6_427"];
				pageToGenerate["P1810_52_437"] = temp["P1856_6_428"];
				pageToGenerate["P1810_52_438"] = temp["P1856_6_429"];
				generate.Add(pageToGenerate);

				// 递归更新父
				while (object.Equals(temp["P1856_6_113"], Guid.Empty) == false)
				{
					// The parent value is cast to Guid and loaded in turn. The loop stops only
					// when a record's P1856_6_113 equals Guid.Empty, so each ancestor up to that
					// point gets its own generate.Add call.
					temp = Dal.Get((Guid)temp["P1856_6_113"]);
					// The same dictionary is cleared and refilled for each ancestor rather than a
					// new one being built.
					pageToGenerate.Clear();
					pageToGenerate["P1810_52_432"] = InstanceID;
					pageToGenerate["P1810_52_433"] = "GoodsCategory";
					pageToGenerate["P1810_52_434"] = Lang;
					pageToGenerate["P1810_52_435"] = temp["P1856_6_426"];
					pageToGenerate["P1810_52_436"] = temp["P1856_6_427"];
					pageToGenerate["P1810_52_437"] = temp["P1856_6_428"];
					pageToGenerate["P1810_52_438"] = temp["P1856_6_429"];
					generate.Add(pageToGenerate);
				}
			}
		}

		/// <summary>
		/// 加载时使用的DAL
		/// </summary>
		private ElleRex.GoodsModule.Dal.IGoodsCategory Dal
		{
			// Casts the base DAL to this module's interface. An InvalidCastException follows if
			// the base holds a different DAL type.
			get { return (ElleRex.GoodsModule.Dal.IGoodsCategory)base.DalBase; }
		}

		#region IGoodsCategory 成员

		/// <summary>
		/// 获取内部ID
		/// </summary>
		/// <param name="guid">guid</param>
		/// <returns>记录内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// Forwards to the DAL with no right check.
			return Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// 获取对应的guid
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns>guid</returns>
		/// <remarks>
		/// 因为id可能是父和WebService的参数传递过来，如果是这种情况，类型会被自动判断为String类型
		/// 所以这里不考虑id直接是Guid类型的情况
		/// </remarks>
		public Guid GetGuidFromInnerID(object id)
		{
			// Forwards to the DAL with no right check. See the remarks above for the expected type
			// of id.
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 获得商品类型
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns><see cref="Dictionary{TKey, TValue}"/>对象，Key值为属性名称，Value值为属性值</returns>
		public Dictionary<string, object> Get(object id)
		{
			// 验证权限
			if (base.CheckRight)
			{
				// 获得guid
				Guid guid;
				// A Guid is used as it is, and any other id is resolved to its Guid through the
				// DAL so ValidateRight always receives a Guid.
				if (id is Guid)
					guid = (Guid)id;
				else
					guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("Get", guid);
			}

			// The record is read by the original id, whether that was a Guid or an inner id.
			return Dal.Get(id);
		}

		/// <summary>
		/// 添加
		/// </summary>
		/// <param name="item">
		/// <para><see cref="Dictionary{TKey, TValue}"/>对象</para>
		/// <para><list type="table">
		///		<item><term>Key值</term><description>属性名称</description></item>
		///		<item><term>Value值</term><description>属性值</description></item>
		/// </list></para>
		/// </param>
		/// <returns>guid</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			// 验证权限
			if (CheckRight)
			{
				// Adding has no existing record yet, so the check runs against Guid.Empty.
				ValidateRight("Add", Guid.Empty);
			}
			
			// 外观Bll处理
			if (!item.ContainsKey("P1856_6_111") || item["P1856_6_111"].ToString() == string.Empty)
				item["P1856_6_111"] = Guid.NewGuid();
			else if (!(item["P1856_6_111"] is Guid))
				item["P1856_6_111"] = new Guid(item["P1856_6_111"].ToString());
			
			// A reference that is empty or the all-zero Guid text is stored as DBNull, and
			// anything else is parsed into a Guid. Text that is not a Guid throws FormatException
			// before anything is saved.
			if (item.ContainsKey("P1856_6_424"))
			{
				string s = item["P1856_6_424"].ToString();
				if (s == String.Empty || s == System.Guid.Empty.ToString())
					item["P1856_6_424"] = DBNull.Value;
				else
					item["P1856_6_424"] = new Guid(s);
			}
			if (item.ContainsKey("P1856_6_113"))
			{
				string s = item["P1856_6_113"].ToString();
				if (s == String.Empty || s == System.Guid.Empty.ToString())
					item["P1856_6_113"] = DBNull.Value;
				else
					item["P1856_6_113"] = new Guid(s);
			}
			// Empty meta keywords, meta description, P1856_6_426, P1856_6_427 and P1856_6_429 are
			// turned into DBNull rather than saved as empty strings.
			if (item.ContainsKey("P1856_6_118"+Lang))
			{
				String metaKeywords = Convert.ToString(item["P1856_6_118"+Lang]);
				if (string.IsNullOrEmpty(metaKeywords))
					item["P1856_6_118"+Lang] = System.DBNull.Value;
			}
			if (item.ContainsKey("P1856_6_119"+Lang))
			{
				String metaDescription = Convert.ToString(item["P1856_6_119"+Lang]);
				if (string.IsNullOrEmpty(metaDescription))
					item["P1856_6_119"+Lang] = System.DBNull.Value;
			}
			if (item.ContainsKey("P1856_6_426"))
			{
				String pageGenerate = Convert.ToString(item["P1856_6_426"]);
				if (string.IsNullOrEmpty(pageGenerate))
					item["P1856_6_426"] = System.DBNull.Value;
			}
			if (item.ContainsKey("P1856_6_427"))
			{
				String pageTemplate = Convert.ToString(item["P1856_6_427"]);
				if (string.IsNullOrEmpty(pageTemplate))
					item["P1856_6_427"] = System.DBNull.Value;
			}
			// When P1856_6_428 is missing or empty, it defaults to the text of the record's own
			// Guid, which was fixed just above. This means the key is always present when the
			// SmartUpdate check below is reached.
			if (!item.ContainsKey("P1856_6_428") || string.IsNullOrEmpty(Convert.ToString(item["P1856_6_428"])))
			{
				item["P1856_6_428"] = item["P1856_6_111"].ToString();
			}
			if (item.ContainsKey("P1856_6_429"))
			{
				String pageExtension = Convert.ToString(item["P1856_6_429"]);
				if (string.IsNullOrEmpty(pageExtension))
					item["P1856_6_429"] = System.DBNull.Value;
			}

			Dictionary<string, string> user = Manager.User;
			// A sub-instance is forced only when a user is logged in, the user's Namespace is not
			// CalbeRio.SystemModule, and the instance row selected by P1810_3_56 has P1810_3_452
			// set to true. Select(...)[0] throws when no such row exists.
			if (user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56="+InstanceID)[0]["P1810_3_452"]))
			{
				if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID)) 
				{
					// The exception carries the user's Name and the InstanceID in Data under keys
					// 1 and 2. Nothing has been stored at this point.
					Exception Ex = new Exception("lang_no_default_sub_instance");
					Ex.Data.Add(1, user["Name"]);
					Ex.Data.Add(2, InstanceID);
					throw Ex;
				}
				// 默认子实例
				item["P1856_6_244"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
			}

			// DAL存储
			Dal.Add(item);

			// 智能更新
			if (item.ContainsKey("P1856_6_428"))
				SmartUpdate(item["P1856_6_111"]);

			// Returns the Guid assigned or parsed above, not an inner id.
			return (Guid)item["P1856_6_111"];
		}

		/// <summary>
		/// 修改
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <param name="changes"><see cref="System.Collections.Generic.Dictionary{TKey, TValue}"/>对象</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				// The right check uses the Guid of the existing record, looked up from the inner
				// id.
				ValidateRight("Modify", guid);
			}
			
			// These normalisations match Add's, but they apply only to keys present in changes, so
			// no default values are added here.
			if (changes.ContainsKey("P1856_6_424"))
			{
				string s = changes["P1856_6_424"].ToString();
				if (s == String.Empty || s == System.Guid.Empty.ToString())
					changes["P1856_6_424"] = DBNull.Value;
				else
					changes["P1856_6_424"] = new Guid(s);
			}
			if (changes.ContainsKey("P1856_6_113"))
			{
				string s = changes["P1856_6_113"].ToString();
				if (s == String.Empty || s == System.Guid.Empty.ToString())
					changes["P1856_6_113"] = DBNull.Value;
				else
					changes["P1856_6_113"] = new Guid(s);
			}
			if (changes.ContainsKey("P1856_6_118"+Lang))
			{
				String metaKeywords = Convert.ToString(changes["P1856_6_118"+Lang]);
				if (string.IsNullOrEmpty(metaKeywords))
					changes["P1856_6_118"+Lang] = System.DBNull.Value;
			}
			if (changes.ContainsKey("P1856_6_119"+Lang))
			{
				String metaDescription = Convert.ToString(changes["P1856_6_119"+Lang]);
				if (string.IsNullOrEmpty(metaDescription))
					changes["P1856_6_119"+Lang] = System.DBNull.Value;
			}
			if (changes.ContainsKey("P1856_6_426"))
			{
				String pageGenerate = Convert.ToString(changes["P1856_6_426"]);
				if (string.IsNullOrEmpty(pageGenerate))
					changes["P1856_6_426"] = System.DBNull.Value;
			}
			if (changes.ContainsKey("P1856_6_427"))
			{
				String pageTemplate = Convert.ToString(changes["P1856_6_427"]);
				if (string.IsNullOrEmpty(pageTemplate))
					changes["P1856_6_427"] = System.DBNull.Value;
			}
			if (changes.ContainsKey("P1856_6_428"))
			{
				// An empty P1856_6_428 is replaced by the inner integer id itself. For example,
				// Modify(42, ...) with an empty page id stores 42.
				String pageID = Convert.ToString(changes["P1856_6_428"]);
				if (string.IsNullOrEmpty(pageID))
					changes["P1856_6_428"] = id;
			}
			if (changes.ContainsKey("P1856_6_429"))
			{
				String pageExtension = Convert.ToString(changes["P1856_6_429"]);
				if (string.IsNullOrEmpty(pageExtension))
					changes["P1856_6_429"] = System.DBNull.Value;
			}

			// DAL存储
			Dal.Modify(id, changes);

			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 删除
		/// </summary>
		/// <param name="id">内部ID</param>
		public void Delete(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				// The check runs before the record is read, so a refused delete leaves the picture
				// in place.
				ValidateRight("Delete", guid);
			}
			
			#region 删除图片
			// This goes through the public Get, so when CheckRight is on a second "Get" right
			// check runs on the same record.
			Dictionary<string, object> item = Get(id);
			string pic = item["P1856_6_115"].ToString();
			// Only site-relative paths starting with "/" are mapped and deleted. After that,
			// SmartUpdate runs before Dal.Delete because it loads the record and its parents
			// through Dal.Get.
			if (pic.StartsWith("/") && File.Exists(Manager.MapPath(pic)))
				File.Delete(Manager.MapPath(pic));
			#endregion

			// 智能更新
			SmartUpdate(id);

			// DAL存储
			Dal.Delete(id);
		}

		/// <summary>
		/// 设置为显示
		/// </summary>
		/// <param name="id">内部ID</param>
		public void Display(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("Display", guid);
			}
			
			#region 
			// Only P1856_6_430 is written, set to true, through Dal.Modify directly. Modify's
			// normalisation and its right check are bypassed. UnDisplay below does the same with
			// false.
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1856_6_430"] = true;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 设置为不显示
		/// </summary>
		/// <param name="id">内部ID</param>
		public void UnDisplay(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("UnDisplay", guid);
			}
			
			#region 
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1856_6_430"] = false;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 设置为推荐
		/// </summary>
		/// <param name="id">内部ID</param>
		public void Recommend(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("Recommend", guid);
			}
			
			#region 
			Dictionary<string, object> changes = new Dictionary<string, object>();
			// Recommend and UnRecommend write P1856_6_123, the same key that the IsRecommended
			// form field sets through Add and Modify.
			changes["P1856_6_123"] = true;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 设置为不推荐
		/// </summary>
		/// <param name="id">内部ID</param>
		public void UnRecommend(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("UnRecommend", guid);
			}
			
			#region 
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1856_6_123"] = false;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 设置为热点
		/// </summary>
		/// <param name="id">内部ID</param>
		public void Hold(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("Hold", guid);
			}
			
			#region 
			Dictionary<string, object> changes = new Dictionary<string, object>();
			// Hold and UnHold write P1856_6_124, the key that the IsHeld form field sets.
			changes["P1856_6_124"] = true;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 设置为不热点
		/// </summary>
		/// <param name="id">内部ID</param>
		public void UnHold(int id)
		{
			// 验证权限
			if (CheckRight)
			{
				// 获得guid
				Guid guid = Dal.GetGuidFromInnerID(id);

				ValidateRight("UnHold", guid);
			}
			
			#region 
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1856_6_124"] = false;
			Dal.Modify(id, changes);
			#endregion
			
			// 智能更新
			SmartUpdate(id);
		}

		/// <summary>
		/// 改变主信息排序
		/// </summary>
		/// <param name="from">from ID</param>
		/// <param name="to">to ID</param>
		public void Move(int from, int to)
		{
			// 验证权限
			if (CheckRight)
			{
				// Reordering is checked against Guid.Empty, not against either record.
				ValidateRight("Move", Guid.Empty);
			}
			
			Dal.Move(from, to);

			// 智能更新
			SmartUpdate(from);
		}

		/// <summary>
		/// 改变推荐排序
		/// </summary>
		/// <param name="from">from ID</param>
		/// <param name="to">to ID</param>
		public void MoveRecommend(int from, int to)
		{
			// 验证权限
			if (CheckRight)
			{
				ValidateRight("MoveRecommend", Guid.Empty);
			}
			
			Dal.MoveRecommend(from, to);

			// 智能更新
			SmartUpdate(from);
		}

		/// <summary>
		/// 改变热点排序
		/// </summary>
		/// <param name="from">from ID</param>
		/// <param name="to">to ID</param>
		public void MoveHold(int from, int to)
		{
			// 验证权限
			if (CheckRight)
			{
				ValidateRight("MoveHold", Guid.Empty);
			}
			
			Dal.MoveHold(from, to);

			// 智能更新
			SmartUpdate(from);
		}

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">第几页</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">顺序</param>
		/// <returns>符合条件的记录</returns>
		/// <remarks>
		/// 返回<see cref="System.Data.DataTable"/>对象而不是<see cref="System.Data.DataSet"/>
		/// 是因为这样的话远程访问就不用引用System.Data.dll
		/// </remarks>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// 验证权限
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}

			// Arguments pass through unchanged, including -1 for page or pageSize when
			// ExecuteService found none.
			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// 获得符合条件的记录数量
		/// </summary>
		/// <param name="condition">条件</param>
		/// <returns>记录数量</returns>
		public int GetRecordCount(string condition)
		{
			// Forwards the condition to the DAL. No ValidateRight call is made here.
			return Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// 上传图片
		/// </summary>
		/// <param name="fieldName">属性名称</param>
		/// <param name="uploadFile">要上传的文件名</param>
		/// <param name="isLast">是否最后一次调用(用于断点续传等)</param>
		/// <remarks>
		///		此方法不提供重载，自动化程序设计器默认具备此功能。如果确实需要
		///		重载，需在方法名称前面添加Ali前缀。
		/// </remarks>
		public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
		{
			// 验证权限
			if (CheckRight)
			{
				// The right check uses Guid.Empty, and the target record is identified only by the
				// ID query-string value of the current request.
				ValidateRight("UploadPicture", Guid.Empty);
			}
			
			HttpRequest request = HttpContext.Current.Request;
			int id = Convert.ToInt32(request.QueryString["ID"]);
			// The method is called in two phases. Before the last call it only sets the target
			// path in uploadFile, and on the last call it commits the file that was saved there.
			if (!isLast)
			{
				string uploadDir = Manager.GetDataPath(InstanceID, Lang) + "goods_category/";
				// The per-instance, per-language goods_category folder is created before the path
				// is returned.
				Manager.MakeSureFolderExist(Manager.MapPath(uploadDir));
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// With system naming, id 12 and a client file named a.jpg give the folder path
					// plus "12_", a fourteen-digit local timestamp and ".jpg". Without it, only
					// the client file name is kept, so uploads with the same name overwrite each
					// other.
					uploadFile = uploadDir +id+ "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				}
				else
					uploadFile = uploadDir + Path.GetFileName(uploadFile);
			}
			else
			{
				// 删除以前的
				Dictionary<string, object> item = Dal.Get(id);
				// The old picture is deleted only when it differs from the new path (ignoring
				// case), starts with "/", and exists on disk.
				string picture = item["P1856_6_115"].ToString();
				if (!picture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && picture.StartsWith("/") && File.Exists(Manager.MapPath(picture)))
					File.Delete(Manager.MapPath(picture));
				
				// 加水印
				if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
					Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

				Dictionary<string, object> changes = new Dictionary<string, object>();
				// The new path is stored under the Lang-suffixed picture key, then SmartUpdate
				// queues the pages again.
				changes["P1856_6_115"+Lang] = uploadFile;

				// DAL存储
				Dal.Modify(id, changes);
				
				// 智能更新
				SmartUpdate(id);
			}
		}

		#endregion
		#region IObject Members

		/// <summary>
		/// Explicit implementation of IObject.Manager that reads and writes the base class's
		/// Manager, so both views share one instance.
		/// </summary>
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

		#endregion
	}
}
