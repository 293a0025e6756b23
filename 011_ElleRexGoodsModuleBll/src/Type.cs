/*
 * Exposes a three-level catalogue of records over HTTP. Type nests Property and Spec, and each of
 * those nests an Option class; all five derive from CalbeRio.DbObjectBase and follow one pattern.
 * ExecuteService reads an Operation value from the query string, builds a dictionary of fixed
 * column keys from form and query fields, and calls the public method of the same class. That
 * method runs an optional rights check and then delegates to a data-access object obtained by
 * casting the inherited DalBase. Add normalizes the record's Guid key and, in the nested classes,
 * a parent key, and may force a sub-instance Guid taken from the current user before storing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// Top-level record class. Its Add has no parent key to convert, and only this class offers
	/// IsNoExist, which checks whether a No value is already stored.
	/// </summary>
	public class Type : CalbeRio.DbObjectBase, ElleRex.GoodsModule.IType
	{
		#region class Property
		/// <summary>
		/// Child records of a Type, linked through the TypeID form value stored under P1856_7_132.
		/// Unlike Spec, it accepts a Control field on insert and its service deletes one ID per
		/// request.
		/// </summary>
		public class Property : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Type.IProperty
		{
			#region class Option
			/// <summary>
			/// Child records of a Property, linked through PropertyID under P1856_8_139. The
			/// service can rename an option but cannot re-parent it, because the Modify case only
			/// carries Name.
			/// </summary>
			public class Option : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Type.Property.IOption
			{
				#region ExecuteService(HttpContext context)
				/// <summary>
				/// Dispatches on the Operation query value; a null or unrecognized value falls to
				/// default and throws lang_header_param. Create and update fields come from the
				/// posted form, while IDs, paging and filter values come from the query string.
				/// Only Add and List set result, so Modify, Delete and Move return null to the
				/// caller.
				/// </summary>
				public override Object ExecuteService(System.Web.HttpContext context)
				{
					Object result = null;

					switch (context.Request.QueryString["Operation"])
					{

						#region Case "Add"
						case "Add":
							Dictionary<string, Object> item = new Dictionary<string, Object>();
							String para = null;
							// PropertyID is copied even when it is absent from the form, so the
							// key always exists by the time Add runs; Add then converts its value
							// to a Guid.
							item["P1856_8_139"] = context.Request.Form["PropertyID"];
							para = context.Request.Form["Name"];
							// Name is stored under a key with the current Lang appended, so each
							// language keeps its own column key. For example, Lang "En" gives
							// P1856_8_140En.
							if (para != null) item["P1856_8_140" + Lang] = para;
							para = context.Request.Form["SubInstanceID"];
							// SubInstanceID is kept as the raw form string here; Add may replace
							// it with the current user's default sub-instance Guid.
							if (para != null) item["P1856_8_247"] = para;
							// result becomes the Guid returned by Add, which is the new record's
							// key.
							result = Add(item);
							break;
						#endregion
						#region Case "Modify"
						case "Modify":
							// Convert.ToInt32 turns a missing ID into 0 and throws FormatException
							// on non-numeric text.
							Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Dictionary<string, Object> changes = new Dictionary<string,object>();
							para = null;
							para = context.Request.Form["Name"];
							// Only fields present in the form go into changes, so an absent Name
							// leaves that column untouched. Modify is still called with an empty
							// dictionary in that case.
							if (para != null) changes["P1856_8_140" + Lang] = para;
							Modify(id, changes);
							break;
						#endregion
						#region Case "Delete"
						case "Delete":
							// id was declared in the Modify section. Switch sections in C# share
							// one scope, so the variable is reassigned here rather than
							// redeclared.
							id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Delete(id);
							break;
						#endregion
						#region Case "Move"
						case "Move":
							// From and To are InnerIDs: the record to move and the record at the
							// target position. They are passed to Move as read, with no existence
							// check here.
							Int32 from = Convert.ToInt32(context.Request.QueryString["From"]);
							Int32 to = Convert.ToInt32(context.Request.QueryString["To"]);
							Move(from, to);
							break;
						#endregion
						#region Case "List"
						case "List":
							para = null;
							// -1 is the default when Page or PageSize is absent. Per the List
							// documentation, -1 or 0 returns every matching row instead of one
							// page.
							Int32 page = -1;
							para = context.Request.QueryString["Page"];
							if (para != null) page = Convert.ToInt32(para);
							Int32 pageSize = -1;
							para = context.Request.QueryString["PageSize"];
							if (para != null) pageSize = Convert.ToInt32(para);
							// Condition and Sort are passed on unchanged to List and are null when
							// absent.
							String condition = context.Request.QueryString["Condition"];
							String sort = context.Request.QueryString["Sort"];
							result = List(page, pageSize, condition, sort);
							break;
						#endregion
						default:
							throw new Exception("lang_header_param");
					}

					return result;
				}
				#endregion
				#region GetInnerIDFromGuid(Guid guid)
				/// <summary>
				/// 根据Guid取得自增的InnerID(全局唯一)
				/// </summary>
				public Int32 GetInnerIDFromGuid(Guid guid)
				{
					// ID conversions run no rights check; the data-access object does the lookup.
					return Dal.GetInnerIDFromGuid(guid);
				}
				#endregion
				#region GetGuidFromInnerID(Object id)
				/// <summary>
				/// 根据InnerID取得Guid(全局唯一)
				/// </summary>
				public Guid GetGuidFromInnerID(Object id)
				{
					return Dal.GetGuidFromInnerID(id);
				}
				#endregion
				#region Get(Object id)
				/// <summary>
				/// 根据ID获得实体
				/// </summary>
				/// <param name="id">id可以是InnerID或者是Guid</param>
				public Dictionary<string, Object> Get(Object id)
				{
					// The rights check needs a Guid, so an InnerID is first converted through the
					// data-access object, while a Guid id is used as is. The original id, not the
					// Guid, is then passed to Dal.Get. With checking off, no conversion happens at
					// all.
					if (CheckRight)
					{
						Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
						ValidateRight("Get", guid);
					}
					return Dal.Get(id);
				}
				#endregion
				#region Add(Dictionary<string, Object> item)
				/// <summary>
				/// 增加
				/// </summary>
				/// <returns>返回新记录的ID</returns>
				public Guid Add(Dictionary<string, Object> item)
				{
					// Add is checked against Guid.Empty because the record has no Guid yet.
					if (CheckRight)
					{
						ValidateRight("Add", Guid.Empty);
					}
					// Ensures the record key P1856_8_137 holds a Guid. A missing key, or one whose
					// text is empty, gets a new Guid. A non-Guid value such as a string is parsed
					// by the Guid constructor, which throws FormatException on malformed text. An
					// existing Guid is kept. Once this step completes, the unboxing cast in the
					// return statement matches.
					if (!item.ContainsKey("P1856_8_137") || item["P1856_8_137"].ToString() == String.Empty)
						item["P1856_8_137"] = Guid.NewGuid();
					else if (!(item["P1856_8_137"] is Guid))
						item["P1856_8_137"] = new Guid(item["P1856_8_137"].ToString());
					// The parent PropertyID key must be present, or the indexer throws
					// KeyNotFoundException. Its value is converted to a Guid unless it already is
					// one.
					if (!(item["P1856_8_139"] is Guid))
						item["P1856_8_139"] = new Guid(item["P1856_8_139"].ToString());
					// Manager.User is a string-to-string map describing the current user, and it
					// may be null.
					Dictionary<String, String> user = Manager.User;
					// The sub-instance override applies only when all of these hold: there is a
					// user, the user's Namespace is not CalbeRio.SystemModule, and the
					// Manager.Instances row selected by InstanceID has P1810_3_452 converting to
					// true. Because && short-circuits, the Instances lookup is skipped for a null
					// user or a system-module user. A user map without a Namespace key throws
					// KeyNotFoundException.
					if(user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						// The default sub-instance is looked up under a key built from InstanceID;
						// for example, InstanceID 12 gives DefaultSubInstanceIDOf12. Without that
						// key the add is refused with lang_no_default_sub_instance, carrying the
						// user's Name as Data[1] and InstanceID as Data[2].
						if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
						{
							Exception e = new Exception("lang_no_default_sub_instance");
							e.Data.Add(1, user["Name"]);
							e.Data.Add(2, InstanceID);
							throw e;
						}
						// This overwrites any SubInstanceID sent in the form, so such users always
						// add into their default sub-instance. Outside this branch, the form value
						// reaches Dal.Add unconverted.
						item["P1856_8_247"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
					}
					// Dal.Add receives the normalized dictionary. The returned Guid is the one set
					// above, not one read back from storage.
					Dal.Add(item);
					return (Guid)item["P1856_8_137"];
				}
				#endregion
				#region Modify(Int32 id , Dictionary<string, Object> changes)
				/// <summary>
				/// 修改
				/// </summary>
				/// <param name="id">id为InnerID</param>
				public void Modify(Int32 id, Dictionary<string, Object> changes)
				{
					if (CheckRight)
					{
						// Modify takes an InnerID, so the Guid for the rights check is looked up
						// first; with checking off, no lookup is made.
						Guid guid = Dal.GetGuidFromInnerID(id);
						ValidateRight("Modify", guid);
					}
					Dal.Modify(id, changes);
				}
				#endregion
				#region Delete(Int32 id)
				/// <summary>
				/// 删除一条记录
				/// </summary>
				/// <param name="id">id为InnerID</param>
				public void Delete(Int32 id)
				{
					if (CheckRight)
					{
						// Same InnerID-to-Guid lookup as Modify, so the Delete right is checked
						// against the specific record.
						Guid guid = Dal.GetGuidFromInnerID(id);
						ValidateRight("Delete", guid);
					}
					Dal.Delete(id);
				}
				#endregion
				#region Move(Int32 from , Int32 to)
				/// <summary>
				/// 移动排序
				/// </summary>
				/// <param name="from">待移动对象的InnerID</param>
				/// <param name="to">待目标位置对象的InnerID</param>
				public void Move(Int32 from, Int32 to)
				{
					if (CheckRight)
					{
						// Move is checked against Guid.Empty rather than either record's Guid, so
						// this right does not depend on which records are moved.
						ValidateRight("Move", Guid.Empty);
					}
					Dal.Move(from, to);
				}
				#endregion
				#region List(Int32 page, Int32 pageSize, String condition, String sort)
				/// <summary>
				/// 按条件、排序，取相应的翻页数据
				/// </summary>
				/// <param name="page">当前查询的页码,如果为-1或0 则返回指定条件及排序的所有记录</param>
				/// <param name="pageSize">每页的数量如果为-1或0 则返回指定条件及排序的所有记录</param>
				/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
				/// <param name="sort">排序的字段。比如：IsTop DESC,LastModifyTime DESC,Hits DESC</param>
				public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
				{
					if (CheckRight)
					{
						// List is also checked against Guid.Empty; condition and sort reach
						// Dal.List exactly as given.
						ValidateRight("List", Guid.Empty);
					}
					return Dal.List(page, pageSize, condition, sort);
				}
				#endregion
				#region GetRecordCount(String condition)
				/// <summary>
				/// 根据查询条件取得记录总数
				/// </summary>
				/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
				public Int32 GetRecordCount(String condition)
				{
					// Unlike List, GetRecordCount runs no rights check.
					return Dal.GetRecordCount(condition);
				}
				#endregion
				#region Dal
				/// <summary>
				/// Typed view of the inherited DalBase. The explicit cast throws
				/// InvalidCastException if DalBase holds a non-null object of another type.
				/// </summary>
				private ElleRex.GoodsModule.Dal.Type.Property.IOption Dal
				{
					get { return (ElleRex.GoodsModule.Dal.Type.Property.IOption)DalBase; }
				}
				#endregion
				#region constructor
				/// <summary>
				/// All arguments go straight to DbObjectBase; this class adds no state of its own.
				/// </summary>
				public Option(Int32 instanceID, String lang, bool checkRight, String database)
					: base(instanceID, lang, checkRight, database)
				{
				}
				#endregion
				#region CalbeRio.IObject
				/// <summary>
				/// Explicit CalbeRio.IObject.Manager implementation that forwards both get and set
				/// to the inherited Manager property.
				/// </summary>
				CalbeRio.IManager CalbeRio.IObject.Manager {get {return Manager;} set {Manager = value;}}
				#endregion
			}
			#endregion
			#region ExecuteService(HttpContext context)
			/// <summary>
			/// Same dispatch as the nested Option class, but with the Property column keys; Add
			/// also accepts a Control value.
			/// </summary>
			public override Object ExecuteService(System.Web.HttpContext context)
			{
				Object result = null;

				switch (context.Request.QueryString["Operation"])
				{

					#region Case "Add"
					case "Add":
						Dictionary<string, Object> item = new Dictionary<string, Object>();
						String para = null;
						// TypeID becomes the parent key P1856_7_132 even when absent, and Add
						// converts it to a Guid.
						item["P1856_7_132"] = context.Request.Form["TypeID"];
						para = context.Request.Form["Name"];
						if (para != null) item["P1856_7_133" + Lang] = para;
						para = context.Request.Form["Control"];
						// Control can be set only at insert time, because the Modify case below
						// has no Control field.
						if (para != null) item["P1856_7_134"] = para;
						para = context.Request.Form["SubInstanceID"];
						if (para != null) item["P1856_7_246"] = para;
						result = Add(item);
						break;
					#endregion
					#region Case "Modify"
					case "Modify":
						Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
						Dictionary<string, Object> changes = new Dictionary<string,object>();
						para = null;
						para = context.Request.Form["Name"];
						// Name is the only field this service can change on a Property; it is
						// keyed by Lang as on insert.
						if (para != null) changes["P1856_7_133" + Lang] = para;
						Modify(id, changes);
						break;
					#endregion
					#region Case "Delete"
					case "Delete":
						// Delete here removes a single InnerID, unlike the '|'-separated lists
						// accepted by Spec and Type.
						id = Convert.ToInt32(context.Request.QueryString["ID"]);
						Delete(id);
						break;
					#endregion
					#region Case "Move"
					case "Move":
						Int32 from = Convert.ToInt32(context.Request.QueryString["From"]);
						Int32 to = Convert.ToInt32(context.Request.QueryString["To"]);
						Move(from, to);
						break;
					#endregion
					#region Case "List"
					case "List":
						para = null;
						Int32 page = -1;
						para = context.Request.QueryString["Page"];
						if (para != null) page = Convert.ToInt32(para);
						Int32 pageSize = -1;
						para = context.Request.QueryString["PageSize"];
						if (para != null) pageSize = Convert.ToInt32(para);
						String condition = context.Request.QueryString["Condition"];
						String sort = context.Request.QueryString["Sort"];
						result = List(page, pageSize, condition, sort);
						break;
					#endregion
					default:
						throw new Exception("lang_header_param");
				}

				return result;
			}
			#endregion
			#region GetInnerIDFromGuid(Guid guid)
			/// <summary>
			/// 根据Guid取得自增的InnerID(全局唯一)
			/// </summary>
			public Int32 GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}
			#endregion
			#region GetGuidFromInnerID(Object id)
			/// <summary>
			/// 根据InnerID取得Guid(全局唯一)
			/// </summary>
			public Guid GetGuidFromInnerID(Object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}
			#endregion
			#region Get(Object id)
			/// <summary>
			/// 根据ID获得实体
			/// </summary>
			/// <param name="id">id可以是InnerID或者是Guid</param>
			public Dictionary<string, Object> Get(Object id)
			{
				if (CheckRight)
				{
					// An InnerID or Guid is accepted, as in Option.Get; the Guid form skips the
					// extra lookup when checking rights.
					Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}
			#endregion
			#region Add(Dictionary<string, Object> item)
			/// <summary>
			/// 增加
			/// </summary>
			/// <returns>返回新记录的ID</returns>
			public Guid Add(Dictionary<string, Object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				// Same Guid normalization as Option.Add, here on P1856_7_130, which is also the
				// value returned.
				if (!item.ContainsKey("P1856_7_130") || item["P1856_7_130"].ToString() == String.Empty)
					item["P1856_7_130"] = Guid.NewGuid();
				else if (!(item["P1856_7_130"] is Guid))
					item["P1856_7_130"] = new Guid(item["P1856_7_130"].ToString());
				// The parent TypeID key must be present and must be a Guid or parse as one.
				if (!(item["P1856_7_132"] is Guid))
					item["P1856_7_132"] = new Guid(item["P1856_7_132"].ToString());
				Dictionary<String, String> user = Manager.User;
				if(user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
				{
					if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
					{
						Exception e = new Exception("lang_no_default_sub_instance");
						e.Data.Add(1, user["Name"]);
						e.Data.Add(2, InstanceID);
						throw e;
					}
					// The sub-instance override writes P1856_7_246, the same key that the
					// SubInstanceID form field fills.
					item["P1856_7_246"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
				}
				Dal.Add(item);
				return (Guid)item["P1856_7_130"];
			}
			#endregion
			#region Modify(Int32 id , Dictionary<string, Object> changes)
			/// <summary>
			/// 修改
			/// </summary>
			/// <param name="id">id为InnerID</param>
			public void Modify(Int32 id, Dictionary<string, Object> changes)
			{
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", guid);
				}
				Dal.Modify(id, changes);
			}
			#endregion
			#region Delete(Int32 id)
			/// <summary>
			/// 删除一条记录
			/// </summary>
			/// <param name="id">id为InnerID</param>
			public void Delete(Int32 id)
			{
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}
				Dal.Delete(id);
			}
			#endregion
			#region Move(Int32 from , Int32 to)
			/// <summary>
			/// 移动排序
			/// </summary>
			/// <param name="from">待移动对象的InnerID</param>
			/// <param name="to">待目标位置对象的InnerID</param>
			public void Move(Int32 from, Int32 to)
			{
				if (CheckRight)
				{
					// The Move right for properties is again record-independent, checked against
					// Guid.Empty.
					ValidateRight("Move", Guid.Empty);
				}
				Dal.Move(from, to);
			}
			#endregion
			#region List(Int32 page, Int32 pageSize, String condition, String sort)
			/// <summary>
			/// 按条件、排序，取相应的翻页数据
			/// </summary>
			/// <param name="page">当前查询的页码,如果为-1或0 则返回指定条件及排序的所有记录</param>
			/// <param name="pageSize">每页的数量如果为-1或0 则返回指定条件及排序的所有记录</param>
			/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
			/// <param name="sort">排序的字段。比如：IsTop DESC,LastModifyTime DESC,Hits DESC</param>
			public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
			{
				if (CheckRight)
				{
					ValidateRight("List", Guid.Empty);
				}
				return Dal.List(page, pageSize, condition, sort);
			}
			#endregion
			#region GetRecordCount(String condition)
			/// <summary>
			/// 根据查询条件取得记录总数
			/// </summary>
			/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
			public Int32 GetRecordCount(String condition)
			{
				return Dal.GetRecordCount(condition);
			}
			#endregion
			#region Dal
			/// <summary>
			/// Casts DalBase to Dal.Type.IProperty, the data-access interface for this level.
			/// </summary>
			private ElleRex.GoodsModule.Dal.Type.IProperty Dal
			{
				get { return (ElleRex.GoodsModule.Dal.Type.IProperty)DalBase; }
			}
			#endregion
			#region constructor
			public Property(Int32 instanceID, String lang, bool checkRight, String database)
				: base(instanceID, lang, checkRight, database)
			{
			}
			#endregion
			#region CalbeRio.IObject
			CalbeRio.IManager CalbeRio.IObject.Manager {get {return Manager;} set {Manager = value;}}
			#endregion
		}
		#endregion
		#region class Spec
		public class Spec : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Type.ISpec
		{
			#region class Option
			public class Option : CalbeRio.DbObjectBase, ElleRex.GoodsModule.Type.Spec.IOption
			{
				#region ExecuteService(HttpContext context)
				/// <summary>
				/// Spec options have Add, Modify, Delete and List cases but no Move case and no
				/// Move method. A Move request therefore throws lang_header_param.
				/// </summary>
				public override Object ExecuteService(System.Web.HttpContext context)
				{
					Object result = null;

					switch (context.Request.QueryString["Operation"])
					{

						#region Case "Add"
						case "Add":
							Dictionary<string, Object> item = new Dictionary<string, Object>();
							String para = null;
							// SpecID is copied unconditionally and becomes the parent key
							// P1856_26_393, which Add converts to a Guid.
							item["P1856_26_393"] = context.Request.Form["SpecID"];
							para = context.Request.Form["Name"];
							if (para != null) item["P1856_26_394" + Lang] = para;
							para = context.Request.Form["No"];
							if (para != null) item["P1856_26_276"] = para;
							para = context.Request.Form["Color"];
							if (para != null) item["P1856_26_219"] = para;
							para = context.Request.Form["SubInstanceID"];
							if (para != null) item["P1856_26_263"] = para;
							result = Add(item);
							break;
						#endregion
						#region Case "Modify"
						case "Modify":
							Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Dictionary<string, Object> changes = new Dictionary<string,object>();
							para = null;
							para = context.Request.Form["Name"];
							// Unlike Property options, No and Color can also be changed after
							// insert; each is written only when posted.
							if (para != null) changes["P1856_26_394" + Lang] = para;
							para = context.Request.Form["No"];
							if (para != null) changes["P1856_26_276"] = para;
							para = context.Request.Form["Color"];
							if (para != null) changes["P1856_26_219"] = para;
							Modify(id, changes);
							break;
						#endregion
						#region Case "Delete"
						case "Delete":
							// Single-ID delete, with a missing ID becoming 0 through
							// Convert.ToInt32.
							id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Delete(id);
							break;
						#endregion
						#region Case "List"
						case "List":
							para = null;
							Int32 page = -1;
							para = context.Request.QueryString["Page"];
							if (para != null) page = Convert.ToInt32(para);
							Int32 pageSize = -1;
							para = context.Request.QueryString["PageSize"];
							if (para != null) pageSize = Convert.ToInt32(para);
							String condition = context.Request.QueryString["Condition"];
							String sort = context.Request.QueryString["Sort"];
							result = List(page, pageSize, condition, sort);
							break;
						#endregion
						default:
							throw new Exception("lang_header_param");
					}

					return result;
				}
				#endregion
				#region GetInnerIDFromGuid(Guid guid)
				/// <summary>
				/// 根据Guid取得自增的InnerID(全局唯一)
				/// </summary>
				public Int32 GetInnerIDFromGuid(Guid guid)
				{
					return Dal.GetInnerIDFromGuid(guid);
				}
				#endregion
				#region GetGuidFromInnerID(Object id)
				/// <summary>
				/// 根据InnerID取得Guid(全局唯一)
				/// </summary>
				public Guid GetGuidFromInnerID(Object id)
				{
					return Dal.GetGuidFromInnerID(id);
				}
				#endregion
				#region Get(Object id)
				/// <summary>
				/// 根据ID获得实体
				/// </summary>
				/// <param name="id">id可以是InnerID或者是Guid</param>
				public Dictionary<string, Object> Get(Object id)
				{
					if (CheckRight)
					{
						// An InnerID is resolved to a Guid only for the rights check; Dal.Get
						// still receives the original id.
						Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
						ValidateRight("Get", guid);
					}
					return Dal.Get(id);
				}
				#endregion
				#region Add(Dictionary<string, Object> item)
				/// <summary>
				/// 增加
				/// </summary>
				/// <returns>返回新记录的ID</returns>
				public Guid Add(Dictionary<string, Object> item)
				{
					if (CheckRight)
					{
						ValidateRight("Add", Guid.Empty);
					}
					// The record key P1856_26_391 is normalized to a Guid exactly as in the other
					// Add methods and is returned after insertion.
					if (!item.ContainsKey("P1856_26_391") || item["P1856_26_391"].ToString() == String.Empty)
						item["P1856_26_391"] = Guid.NewGuid();
					else if (!(item["P1856_26_391"] is Guid))
						item["P1856_26_391"] = new Guid(item["P1856_26_391"].ToString());
					// The parent SpecID key must be present and must be a Guid or parse as one.
					if (!(item["P1856_26_393"] is Guid))
						item["P1856_26_393"] = new Guid(item["P1856_26_393"].ToString());
					Dictionary<String, String> user = Manager.User;
					if(user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
					{
						if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
						{
							Exception e = new Exception("lang_no_default_sub_instance");
							e.Data.Add(1, user["Name"]);
							e.Data.Add(2, InstanceID);
							throw e;
						}
						// For non-system users in a flagged instance, P1856_26_263 is replaced by
						// the default sub-instance Guid.
						item["P1856_26_263"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
					}
					Dal.Add(item);
					return (Guid)item["P1856_26_391"];
				}
				#endregion
				#region Modify(Int32 id , Dictionary<string, Object> changes)
				/// <summary>
				/// 修改
				/// </summary>
				/// <param name="id">id为InnerID</param>
				public void Modify(Int32 id, Dictionary<string, Object> changes)
				{
					if (CheckRight)
					{
						Guid guid = Dal.GetGuidFromInnerID(id);
						ValidateRight("Modify", guid);
					}
					Dal.Modify(id, changes);
				}
				#endregion
				#region Delete(Int32 id)
				/// <summary>
				/// 删除一条记录
				/// </summary>
				/// <param name="id">id为InnerID</param>
				public void Delete(Int32 id)
				{
					if (CheckRight)
					{
						Guid guid = Dal.GetGuidFromInnerID(id);
						ValidateRight("Delete", guid);
					}
					Dal.Delete(id);
				}
				#endregion
				#region List(Int32 page, Int32 pageSize, String condition, String sort)
				/// <summary>
				/// 按条件、排序，取相应的翻页数据
				/// </summary>
				/// <param name="page">当前查询的页码,如果为-1或0 则返回指定条件及排序的所有记录</param>
				/// <param name="pageSize">每页的数量如果为-1或0 则返回指定条件及排序的所有记录</param>
				/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
				/// <param name="sort">排序的字段。比如：IsTop DESC,LastModifyTime DESC,Hits DESC</param>
				public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
				{
					if (CheckRight)
					{
						ValidateRight("List", Guid.Empty);
					}
					return Dal.List(page, pageSize, condition, sort);
				}
				#endregion
				#region GetRecordCount(String condition)
				/// <summary>
				/// 根据查询条件取得记录总数
				/// </summary>
				/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
				public Int32 GetRecordCount(String condition)
				{
					return Dal.GetRecordCount(condition);
				}
				#endregion
				#region Dal
				/// <summary>
				/// Casts DalBase to Dal.Type.Spec.IOption.
				/// </summary>
				private ElleRex.GoodsModule.Dal.Type.Spec.IOption Dal
				{
					get { return (ElleRex.GoodsModule.Dal.Type.Spec.IOption)DalBase; }
				}
				#endregion
				#region constructor
				public Option(Int32 instanceID, String lang, bool checkRight, String database)
					: base(instanceID, lang, checkRight, database)
				{
				}
				#endregion
				#region CalbeRio.IObject
				CalbeRio.IManager CalbeRio.IObject.Manager {get {return Manager;} set {Manager = value;}}
				#endregion
			}
			#endregion
			#region ExecuteService(HttpContext context)
			/// <summary>
			/// Spec's service adds a GetInnerIDFromGuid operation and lets Delete remove several
			/// records in one request.
			/// </summary>
			public override Object ExecuteService(System.Web.HttpContext context)
			{
				Object result = null;

				switch (context.Request.QueryString["Operation"])
				{

					#region Case "Add"
					case "Add":
						Dictionary<string, Object> item = new Dictionary<string, Object>();
						String para = null;
						// Unlike the other child levels, TypeID is set only when posted. Add still
						// indexes P1856_25_425, so a Spec add without TypeID fails with
						// KeyNotFoundException.
						para = context.Request.Form["TypeID"];
						if (para != null) item["P1856_25_425"] = para;
						para = context.Request.Form["Name"];
						if (para != null) item["P1856_25_398" + Lang] = para;
						para = context.Request.Form["IsColor"];
						// IsColor, CanUpload and Sort are stored as the raw form strings; no
						// conversion is done in this class.
						if (para != null) item["P1856_25_441"] = para;
						para = context.Request.Form["CanUpload"];
						if (para != null) item["P1856_25_442"] = para;
						para = context.Request.Form["Sort"];
						if (para != null) item["P1856_25_443"] = para;
						para = context.Request.Form["SubInstanceID"];
						if (para != null) item["P1856_25_262"] = para;
						result = Add(item);
						break;
					#endregion
					#region Case "Modify"
					case "Modify":
						Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
						Dictionary<string, Object> changes = new Dictionary<string,object>();
						para = null;
						para = context.Request.Form["Name"];
						if (para != null) changes["P1856_25_398" + Lang] = para;
						para = context.Request.Form["IsColor"];
						if (para != null) changes["P1856_25_441"] = para;
						para = context.Request.Form["CanUpload"];
						if (para != null) changes["P1856_25_442"] = para;
						para = context.Request.Form["Sort"];
						if (para != null) changes["P1856_25_443"] = para;
						Modify(id, changes);
						break;
					#endregion
					#region Case "Delete"
					case "Delete":
						// ID holds one or more InnerIDs separated by '|', and empty pieces are
						// skipped; for example, "3|7|" deletes 3 and then 7. Each Delete runs its
						// own rights check. A failure stops the loop, and nothing in this code
						// undoes earlier deletions.
						String strIDs = context.Request.QueryString["ID"];
						foreach (String ID in strIDs.Split('|'))
						{
							if(String.IsNullOrEmpty(ID)) continue;
							Delete(Convert.ToInt32(ID));
						}
						break;
					#endregion
					#region Case "Move"
					case "Move":
						Int32 from = Convert.ToInt32(context.Request.QueryString["From"]);
						Int32 to = Convert.ToInt32(context.Request.QueryString["To"]);
						Move(from, to);
						break;
					#endregion
					#region Case "List"
					case "List":
						para = null;
						Int32 page = -1;
						para = context.Request.QueryString["Page"];
						if (para != null) page = Convert.ToInt32(para);
						Int32 pageSize = -1;
						para = context.Request.QueryString["PageSize"];
						if (para != null) pageSize = Convert.ToInt32(para);
						String condition = context.Request.QueryString["Condition"];
						String sort = context.Request.QueryString["Sort"];
						result = List(page, pageSize, condition, sort);
						break;
					#endregion
					#region Case "GetInnerIDFromGuid"
					case "GetInnerIDFromGuid":
						// The ID query value must be a Guid string; the Guid constructor throws on
						// null or malformed text. The result is the Int32 InnerID.
						Guid guid = new Guid(context.Request.QueryString["ID"]);
						result = GetInnerIDFromGuid(guid);
						break;
					#endregion
					default:
						throw new Exception("lang_header_param");
				}

				return result;
			}
			#endregion
			#region GetInnerIDFromGuid(Guid guid)
			/// <summary>
			/// 根据Guid取得自增的InnerID(全局唯一)
			/// </summary>
			public Int32 GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}
			#endregion
			#region GetGuidFromInnerID(Object id)
			/// <summary>
			/// 根据InnerID取得Guid(全局唯一)
			/// </summary>
			public Guid GetGuidFromInnerID(Object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}
			#endregion
			#region Get(Object id)
			/// <summary>
			/// 根据ID获得实体
			/// </summary>
			/// <param name="id">id可以是InnerID或者是Guid</param>
			public Dictionary<string, Object> Get(Object id)
			{
				if (CheckRight)
				{
					// Rights checking for a Spec read uses the record's Guid, converted from an
					// InnerID when needed.
					Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}
			#endregion
			#region Add(Dictionary<string, Object> item)
			/// <summary>
			/// 增加
			/// </summary>
			/// <returns>返回新记录的ID</returns>
			public Guid Add(Dictionary<string, Object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				// Normalizes the record key P1856_25_396 to a Guid, generating a new one when it
				// is missing or empty.
				if (!item.ContainsKey("P1856_25_396") || item["P1856_25_396"].ToString() == String.Empty)
					item["P1856_25_396"] = Guid.NewGuid();
				else if (!(item["P1856_25_396"] is Guid))
					item["P1856_25_396"] = new Guid(item["P1856_25_396"].ToString());
				// The parent TypeID key is converted like the other parent keys and must exist at
				// this point.
				if (!(item["P1856_25_425"] is Guid))
					item["P1856_25_425"] = new Guid(item["P1856_25_425"].ToString());
				Dictionary<String, String> user = Manager.User;
				if(user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
				{
					if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
					{
						Exception e = new Exception("lang_no_default_sub_instance");
						e.Data.Add(1, user["Name"]);
						e.Data.Add(2, InstanceID);
						throw e;
					}
					// The forced sub-instance goes to P1856_25_262, replacing any posted
					// SubInstanceID.
					item["P1856_25_262"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
				}
				Dal.Add(item);
				return (Guid)item["P1856_25_396"];
			}
			#endregion
			#region Modify(Int32 id , Dictionary<string, Object> changes)
			/// <summary>
			/// 修改
			/// </summary>
			/// <param name="id">id为InnerID</param>
			public void Modify(Int32 id, Dictionary<string, Object> changes)
			{
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", guid);
				}
				Dal.Modify(id, changes);
			}
			#endregion
			#region Delete(Int32 id)
			/// <summary>
			/// 删除一条记录
			/// </summary>
			/// <param name="id">id为InnerID</param>
			public void Delete(Int32 id)
			{
				if (CheckRight)
				{
					// The Guid lookup happens for each ID of a multi-ID delete request, since
					// ExecuteService calls this method once per ID.
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}
				Dal.Delete(id);
			}
			#endregion
			#region Move(Int32 from , Int32 to)
			/// <summary>
			/// 移动排序
			/// </summary>
			/// <param name="from">待移动对象的InnerID</param>
			/// <param name="to">待目标位置对象的InnerID</param>
			public void Move(Int32 from, Int32 to)
			{
				if (CheckRight)
				{
					// Spec reordering is checked against Guid.Empty, then passed to Dal.Move with
					// the two InnerIDs.
					ValidateRight("Move", Guid.Empty);
				}
				Dal.Move(from, to);
			}
			#endregion
			#region List(Int32 page, Int32 pageSize, String condition, String sort)
			/// <summary>
			/// 按条件、排序，取相应的翻页数据
			/// </summary>
			/// <param name="page">当前查询的页码,如果为-1或0 则返回指定条件及排序的所有记录</param>
			/// <param name="pageSize">每页的数量如果为-1或0 则返回指定条件及排序的所有记录</param>
			/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
			/// <param name="sort">排序的字段。比如：IsTop DESC,LastModifyTime DESC,Hits DESC</param>
			public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
			{
				if (CheckRight)
				{
					ValidateRight("List", Guid.Empty);
				}
				return Dal.List(page, pageSize, condition, sort);
			}
			#endregion
			#region GetRecordCount(String condition)
			/// <summary>
			/// 根据查询条件取得记录总数
			/// </summary>
			/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
			public Int32 GetRecordCount(String condition)
			{
				return Dal.GetRecordCount(condition);
			}
			#endregion
			#region Dal
			/// <summary>
			/// Casts DalBase to Dal.Type.ISpec.
			/// </summary>
			private ElleRex.GoodsModule.Dal.Type.ISpec Dal
			{
				get { return (ElleRex.GoodsModule.Dal.Type.ISpec)DalBase; }
			}
			#endregion
			#region constructor
			public Spec(Int32 instanceID, String lang, bool checkRight, String database)
				: base(instanceID, lang, checkRight, database)
			{
			}
			#endregion
			#region CalbeRio.IObject
			CalbeRio.IManager CalbeRio.IObject.Manager {get {return Manager;} set {Manager = value;}}
			#endregion
		}
		#endregion
		#region ExecuteService(HttpContext context)
		/// <summary>
		/// Type's service has no Move case. It shares the multi-ID Delete and GetInnerIDFromGuid
		/// cases with Spec and adds IsNoExist.
		/// </summary>
		public override Object ExecuteService(System.Web.HttpContext context)
		{
			Object result = null;

			switch (context.Request.QueryString["Operation"])
			{

				#region Case "Add"
				case "Add":
					Dictionary<string, Object> item = new Dictionary<string, Object>();
					String para = null;
					// All Add fields here are optional, because a Type record has no parent key.
					para = context.Request.Form["No"];
					if (para != null) item["P1856_23_275"] = para;
					para = context.Request.Form["Name"];
					if (para != null) item["P1856_23_127" + Lang] = para;
					para = context.Request.Form["Kind"];
					if (para != null) item["P1856_23_128"] = para;
					para = context.Request.Form["SubInstanceID"];
					if (para != null) item["P1856_23_245"] = para;
					result = Add(item);
					break;
				#endregion
				#region Case "Modify"
				case "Modify":
					Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
					Dictionary<string, Object> changes = new Dictionary<string,object>();
					para = null;
					para = context.Request.Form["No"];
					// No, Name and Kind can each be changed independently; absent fields stay as
					// stored.
					if (para != null) changes["P1856_23_275"] = para;
					para = context.Request.Form["Name"];
					if (para != null) changes["P1856_23_127" + Lang] = para;
					para = context.Request.Form["Kind"];
					if (para != null) changes["P1856_23_128"] = para;
					Modify(id, changes);
					break;
				#endregion
				#region Case "Delete"
				case "Delete":
					String strIDs = context.Request.QueryString["ID"];
					// Same '|'-separated handling as Spec; for example, "|5" deletes only record
					// 5.
					foreach (String ID in strIDs.Split('|'))
					{
						if(String.IsNullOrEmpty(ID)) continue;
						Delete(Convert.ToInt32(ID));
					}
					break;
				#endregion
				#region Case "List"
				case "List":
					para = null;
					Int32 page = -1;
					para = context.Request.QueryString["Page"];
					if (para != null) page = Convert.ToInt32(para);
					Int32 pageSize = -1;
					para = context.Request.QueryString["PageSize"];
					if (para != null) pageSize = Convert.ToInt32(para);
					String condition = context.Request.QueryString["Condition"];
					String sort = context.Request.QueryString["Sort"];
					result = List(page, pageSize, condition, sort);
					break;
				#endregion
				#region Case "GetInnerIDFromGuid"
				case "GetInnerIDFromGuid":
					Guid guid = new Guid(context.Request.QueryString["ID"]);
					result = GetInnerIDFromGuid(guid);
					break;
				#endregion
				#region Case "IsNoExist"
				case "IsNoExist":
					// No is read from the query string, and the Boolean from IsNoExist becomes the
					// result.
					String no = context.Request.QueryString["No"];
					result = IsNoExist(no);
					break;
				#endregion
				default:
					throw new Exception("lang_header_param");
			}

			return result;
		}
		#endregion
		#region GetInnerIDFromGuid(Guid guid)
		/// <summary>
		/// 根据Guid取得自增的InnerID(全局唯一)
		/// </summary>
		public Int32 GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}
		#endregion
		#region GetGuidFromInnerID(Object id)
		/// <summary>
		/// 根据InnerID取得Guid(全局唯一)
		/// </summary>
		public Guid GetGuidFromInnerID(Object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}
		#endregion
		#region Get(Object id)
		/// <summary>
		/// 根据ID获得实体
		/// </summary>
		/// <param name="id">id可以是InnerID或者是Guid</param>
		public Dictionary<string, Object> Get(Object id)
		{
			if (CheckRight)
			{
				// An InnerID is resolved to a Guid only when CheckRight is set, and only for
				// ValidateRight.
				Guid guid = (id is Guid) ? (Guid)id : Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", guid);
			}
			return Dal.Get(id);
		}
		#endregion
		#region Add(Dictionary<string, Object> item)
		/// <summary>
		/// 增加
		/// </summary>
		/// <returns>返回新记录的ID</returns>
		public Guid Add(Dictionary<string, Object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}
			// Only the record key P1856_23_125 is normalized; there is no parent key to convert.
			if (!item.ContainsKey("P1856_23_125") || item["P1856_23_125"].ToString() == String.Empty)
				item["P1856_23_125"] = Guid.NewGuid();
			else if (!(item["P1856_23_125"] is Guid))
				item["P1856_23_125"] = new Guid(item["P1856_23_125"].ToString());
			Dictionary<String, String> user = Manager.User;
			if(user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
			{
				if(!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
				{
					Exception e = new Exception("lang_no_default_sub_instance");
					e.Data.Add(1, user["Name"]);
					e.Data.Add(2, InstanceID);
					throw e;
				}
				// For qualifying users, P1856_23_245 is replaced with the default sub-instance
				// Guid before insertion.
				item["P1856_23_245"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
			}
			Dal.Add(item);
			return (Guid)item["P1856_23_125"];
		}
		#endregion
		#region Modify(Int32 id , Dictionary<string, Object> changes)
		/// <summary>
		/// 修改
		/// </summary>
		/// <param name="id">id为InnerID</param>
		public void Modify(Int32 id, Dictionary<string, Object> changes)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			Dal.Modify(id, changes);
		}
		#endregion
		#region Delete(Int32 id)
		/// <summary>
		/// 删除一条记录
		/// </summary>
		/// <param name="id">id为InnerID</param>
		public void Delete(Int32 id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				// Each Type deletion is checked against that record's own Guid.
				ValidateRight("Delete", guid);
			}
			Dal.Delete(id);
		}
		#endregion
		#region List(Int32 page, Int32 pageSize, String condition, String sort)
		/// <summary>
		/// 按条件、排序，取相应的翻页数据
		/// </summary>
		/// <param name="page">当前查询的页码,如果为-1或0 则返回指定条件及排序的所有记录</param>
		/// <param name="pageSize">每页的数量如果为-1或0 则返回指定条件及排序的所有记录</param>
		/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
		/// <param name="sort">排序的字段。比如：IsTop DESC,LastModifyTime DESC,Hits DESC</param>
		public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
		{
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			// Paging values of -1 or 0 return all matching Type rows, as described for the
			// parameters.
			return Dal.List(page, pageSize, condition, sort);
		}
		#endregion
		#region GetRecordCount(String condition)
		/// <summary>
		/// 根据查询条件取得记录总数
		/// </summary>
		/// <param name="condition">where后的查询条件，不用输入"where"关键字</param>
		public Int32 GetRecordCount(String condition)
		{
			return Dal.GetRecordCount(condition);
		}
		#endregion
		#region IsNoExist(String no)
		/// <summary>
		/// 检查编号是否存在
		/// </summary>
		public Boolean IsNoExist(String no)
		{
			// Sets CheckRight to false on this instance, and nothing in this class sets it back.
			// Every method here consults CheckRight before calling ValidateRight, so later calls
			// on the same object are affected.
			CheckRight = false;
			// Requests page 1 with size 1, filtered on the No column. Single quotes are doubled so
			// the value stays inside the string literal; for example, A'1 becomes
			// P1856_23_275='A''1'. Dal.List is called directly, so no rights check is made.
			DataTable dt = Dal.List(1, 1, "P1856_23_275='" + no.Replace("'","''") + "'", null);
			// Returns true when at least one row matched, meaning the No value is already stored.
			if(dt.Rows.Count == 0) return false;
			else return true;
		}
		#endregion
		#region Dal
		/// <summary>
		/// Casts DalBase to Dal.IType, the data-access interface for top-level records.
		/// </summary>
		private ElleRex.GoodsModule.Dal.IType Dal
		{
			get { return (ElleRex.GoodsModule.Dal.IType)DalBase; }
		}
		#endregion
		#region constructor
		/// <summary>
		/// Passes instance, language, rights flag and database straight to DbObjectBase.
		/// </summary>
		public Type(Int32 instanceID, String lang, bool checkRight, String database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		#endregion
		#region CalbeRio.IObject
		/// <summary>
		/// Forwards the CalbeRio.IObject.Manager interface property to the inherited Manager.
		/// </summary>
		CalbeRio.IManager CalbeRio.IObject.Manager {get {return Manager;} set {Manager = value;}}
		#endregion
	}
}
