/*
 * Channel records are handled here, together with the nested ExtraInstance and Menu record types,
 * all built on DbObjectBase. Each type's ExecuteService reads an Operation value from the query
 * string, copies posted form fields into a dictionary under fixed column keys, and calls the
 * matching Add, Modify, Delete, Move, List or lookup method. Those methods call ValidateRight when
 * CheckRight is set. They turn empty values into DBNull and reference strings into Guid, then pass
 * the dictionary to the data layer through the Dal property, which casts the base DalBase. Channel
 * and ExtraInstance follow Add, Modify and Delete with Dal.EndWork and then rebuild Manager
 * caches. Menu.ListByRight filters menu rows by the current user's rights and rewrites their links
 * relative to the channel of the current request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data;
using System.Text.RegularExpressions ;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// 栏目模块.
	/// </summary>
	public class Channel : DbObjectBase, IChannel
	{
		/// <summary>
		/// 为特定实例初始化栏目模块.
		/// </summary>
		/// <param name="instanceID">模块实例.</param>
		/// <param name="lang">语言.</param>
		/// <param name="checkRight">是否检查访问权限.</param>
		/// <param name="database">关联数据库名称.</param>
		public Channel(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID,  lang, checkRight, database)
		{ }

		/// <summary>
		/// 运行Web服务.
		/// </summary>
		/// <param name="context">当前请求的HttpContext.</param>
		/// <returns>返回的数据.</returns>
		public override object ExecuteService(System.Web.HttpContext context)
		{
			// result stays null for operations that return nothing (Modify, Delete, Move), so the
			// caller receives null for those.
			object result = null;

			// The operation name comes from the query string, while most field values come from
			// the posted form; a missing Operation is null, and a switch on a null string falls to
			// the default branch.
			string operation = context.Request.QueryString["Operation"] ;

			switch (operation)
			{
				// string Add([string ParentID=null,]string InstanceID=null,string TemplatePath=null,string SkinPath=null, string TranslateLang, string TemplateLang, [bool IsDynamicTemplate=null,bool Generate=null,]string DefaultDocument=null,string Extension=null,string Domain=null, [string Lang,]string Name,string Path[,string Notice=null,string ICP=null,string StatisticsCode=null,string Footer=null,string Logo=null,string Link=null,string MetaKeywords=null,string MetaDescription=null, VisualEdit=null, EnableMenu=null, NavPosition=null, SideNavStyle=null, AdminRole=null, LoginPath=null])
				case "Add":
					{
						// Only form fields that were actually posted become keys, so an unposted
						// field never reaches Add, while a posted empty string is kept and later
						// turned into DBNull by Add.
						Dictionary<string, object> item = new Dictionary<string, object>() ;
						string value = null ;

						// Each posted field name maps to one fixed dictionary key; ParentID goes
						// to P1810_9_148, which Add later parses as a Guid.
						value = context.Request.Form["ParentID"] ;
						if (value != null)
                        {
							item["P1810_9_148"] = value;
                        }

						value = context.Request.Form["InstanceID"] ;
						if (value != null)
                        {
							item["P1810_9_142"] = value;
                        }

						value = context.Request.Form["TemplatePath"] ;
						if (value != null)
                        {
							item["P1810_9_143"] = value;
                        }

						value = context.Request.Form["SkinPath"] ;
						if (value != null)
                        {
							item["P1810_9_144"] = value;
                        }

						value = context.Request.Form["TemplateLang"] ;
						if (value != null)
                        {
							item["P1810_9_164"] = value;
                        }

						value = context.Request.Form["TranslateLang"] ;
						if (value != null)
						{
							item["P1810_9_163"] = value;
						}

						value = context.Request.Form["IsDynamicTemplate"] ;
						if (value != null)
                        {
							// IsDynamicTemplate and Generate stay raw strings; Add does not
							// convert their keys, and Modify reads the Generate key with
							// Convert.ToBoolean.
							item["P1810_9_369"] = value;
                        }

						value = context.Request.Form["Generate"] ;
						if (value != null)
                        {
							item["P1810_9_155"] = value;
                        }

						value = context.Request.Form["DefaultDocument"] ;
						if (value != null)
                        {
							item["P1810_9_156"] = value;
                        }

						value = context.Request.Form["Extension"] ;
						if (value != null)
                        {
							item["P1810_9_381"] = value;
                        }

						value = context.Request.Form["Domain"] ;
						if (value != null)
                        {
							item["P1810_9_147"] = value;
                        }

						value = context.Request.Form["Notice"] ;
						if (value != null)
                        {
							item["P1810_9_157"] = value;
                        }

						value = context.Request.Form["ICP"] ;
						if (value != null)
                        {
							item["P1810_9_158"] = value;
                        }

						value = context.Request.Form["StatisticsCode"] ;
						if (value != null)
                        {
							item["P1810_9_159"] = value;
                        }

						value = context.Request.Form["Footer"] ;
						if (value != null)
                        {
							item["P1810_9_160"] = value;
                        }

						value = context.Request.Form["Logo"] ;
						if (value != null)
                        {
							item["P1810_9_161"] = value;
                        }

						value = context.Request.Form["Link"] ;
						if (value != null)
                        {
							item["P1810_9_162"] = value;
                        }

						value = context.Request.Form["VisualEdit"] ;
						if (value != null)
                        {
							item["P1810_9_448"] = value;
                        }

						value = context.Request.Form["EnableMenu"] ;
						if (value != null)
                        {
							item["P1810_9_482"] = value;
                        }

						value = context.Request.Form["NavPosition"] ;
						if (value != null)
                        {
							item["P1810_9_483"] = value;
                        }

						value = context.Request.Form["SideNavStyle"] ;
						if (value != null)
                        {
							item["P1810_9_484"] = value;
                        }

						value = context.Request.Form["AdminRole"] ;
						if (value != null)
                        {
							item["P1810_9_485"] = value;
                        }

						value = context.Request.Form["LoginPath"] ;
						if (value != null)
                        {
							item["P1810_9_487"] = value;
                        }

						value = context.Request.Form["MetaKeywords"] ;
						if (value != null)
                        {
							item["P1810_9_153"] = value;
                        }

						value = context.Request.Form["MetaDescription"] ;
						if (value != null)
                        {
							item["P1810_9_154"] = value;
                        }

						// Unlike the optional fields above, Lang, Name and Path are always
						// written, so a field missing from the form stores null under its key.
						item["P1810_9_145"] = context.Request.Form["Lang"];
						// The name key carries the instance language as a suffix, so each language
						// has its own key; with Lang "en" the key becomes P1810_9_151en.
						item["P1810_9_151"+base.Lang] = context.Request.Form["Name"];
						item["P1810_9_146"] = context.Request.Form["Path"];

						// Add returns the new record's Guid, which becomes the service result.
						result = Add(item);
					}
					break;
				// void Modify(int ID[, string ParentID=null,string InstanceID=null,string Name=null,string TemplatePath=null,[string Lang=null,]string SkinPath=null, string TranslateLang=null, string TemplateLang=null, string Path=null,bool IsDynamicTemplate=null,bool Generate=null,string DefaultDocument=null,string Extension=null,string Domain=null, Notice=null, ICP=null, StatisticsCode=null, Footer=null, Logo=null, Link=null, MetaKeywords=null, MetaDescription=null, VisualEdit=null, EnableMenu=null, NavPosition=null, SideNavStyle=null, AdminRole=null, LoginPath=null])
				case "Modify":
					{
						// Convert.ToInt32 returns 0 for a missing ID, and non-numeric text throws
						// FormatException before any change is made.
						int id = Convert.ToInt32(context.Request.QueryString["ID"]);
						Dictionary<string, object> changes = new Dictionary<string, object>();

						string value = null;

						value = context.Request.Form["ParentID"];
						if (value != null)
						{
							changes["P1810_9_148"] = value;
						}

						value = context.Request.Form["InstanceID"];
						if (value != null)
						{
							changes["P1810_9_142"] = value;
						}

						// Name goes to the same language-suffixed key that Add uses, so a change
						// only affects the current language.
						value = context.Request.Form["Name"];
						if (value != null)
						{
							changes["P1810_9_151"+base.Lang] = value;
						}

						value = context.Request.Form["TemplatePath"];
						if (value != null)
						{
							changes["P1810_9_143"] = value;
						}

						// Lang is optional here, unlike in Add, where it is always written.
						value = context.Request.Form["Lang"];
						if (value != null)
						{
							changes["P1810_9_145"] = value;
						}

						value = context.Request.Form["SkinPath"];
						if (value != null)
						{
							changes["P1810_9_144"] = value;
						}

						value = context.Request.Form["TemplateLang"];
						if (value != null)
						{
							changes["P1810_9_164"] = value;
						}

						value = context.Request.Form["TranslateLang"];
						if (value != null)
						{
							changes["P1810_9_163"] = value;
						}

						// An empty posted Path becomes DBNull in Modify, and together with a
						// Generate value that starts the default-document file handling there.
						value = context.Request.Form["Path"];
						if (value != null)
						{
							changes["P1810_9_146"] = value;
						}

						value = context.Request.Form["IsDynamicTemplate"];
						if (value != null)
						{
							changes["P1810_9_369"] = value;
						}

						value = context.Request.Form["Generate"];
						if (value != null)
						{
							changes["P1810_9_155"] = value;
						}

						value = context.Request.Form["DefaultDocument"];
						if (value != null)
						{
							changes["P1810_9_156"] = value;
						}

						value = context.Request.Form["Extension"];
						if (value != null)
						{
							changes["P1810_9_381"] = value;
						}

						value = context.Request.Form["Domain"];
						if (value != null)
						{
							changes["P1810_9_147"] = value;
						}

						value = context.Request.Form["Notice"];
						if (value != null)
						{
							changes["P1810_9_157"] = value;
						}

						value = context.Request.Form["ICP"];
						if (value != null)
						{
							changes["P1810_9_158"] = value;
						}

						value = context.Request.Form["StatisticsCode"];
						if (value != null)
						{
							changes["P1810_9_159"] = value;
						}

						value = context.Request.Form["Footer"];
						if (value != null)
						{
							changes["P1810_9_160"] = value;
						}

						value = context.Request.Form["Logo"];
						if (value != null)
						{
							changes["P1810_9_161"] = value;
						}

						value = context.Request.Form["Link"];
						if (value != null)
						{
							changes["P1810_9_162"] = value;
						}

						value = context.Request.Form["VisualEdit"];
						if (value != null)
						{
							changes["P1810_9_448"] = value;
						}

						value = context.Request.Form["EnableMenu"];
						if (value != null)
						{
							changes["P1810_9_482"] = value;
						}

						value = context.Request.Form["NavPosition"];
						if (value != null)
						{
							changes["P1810_9_483"] = value;
						}

						value = context.Request.Form["SideNavStyle"];
						if (value != null)
						{
							changes["P1810_9_484"] = value;
						}

						value = context.Request.Form["AdminRole"];
						if (value != null)
						{
							changes["P1810_9_485"] = value;
						}

						value = context.Request.Form["LoginPath"];
						if (value != null)
						{
							changes["P1810_9_487"] = value;
						}

						value = context.Request.Form["MetaKeywords"];
						if (value != null)
						{
							changes["P1810_9_153"] = value;
						}

						value = context.Request.Form["MetaDescription"];
						if (value != null)
						{
							changes["P1810_9_154"] = value;
						}

						// Modify returns nothing, so result stays null for this operation.
						Modify(id, changes);
					}
					break;
				// void Delete(int ID)
				case "Delete":
					{
						int id = Convert.ToInt32(context.Request.QueryString["ID"]);
						Delete(id);
					}
					break;
				// void Move(int from, int to)
				case "Move":
					{
						// Both From and To become 0 when missing, since Convert.ToInt32 returns 0
						// for a null string.
						int from = Convert.ToInt32(context.Request.QueryString["From"]);
						int to = Convert.ToInt32(context.Request.QueryString["To"]);
						Move(from, to);
					}
					break;
				// DataTable List(int page, int pageSize[, string condition, string sort]) 
				case "List":
					{
						string value = null ;
						// -1 is passed on when Page or PageSize is absent, the same value
						// ListByRight passes for both.
						int page = -1 ;
						
						value = context.Request.QueryString["Page"] ;
						if (value != null)
						{
							page = Convert.ToInt32(value);
						}

						int pageSize = -1 ;
						value = context.Request.QueryString["PageSize"] ;
						if (value != null)
						{
							pageSize = Convert.ToInt32(value);
						}

						// Condition and Sort are passed through unchanged and may be null.
						string condition = context.Request.QueryString["Condition"];
						string sort = context.Request.QueryString["Sort"];

						result = List(page, pageSize, condition, sort);
					}
					break ;
				// int GetInnerIDFromGuid(Guid guid)
				case "GetInnerIDFromGuid":
					{
						// The ID here is GUID text rather than a number; a missing value throws
						// ArgumentNullException and a malformed one FormatException.
						Guid guid = new Guid(context.Request.QueryString["ID"]);
						result = GetInnerIDFromGuid(guid);
					}
					break ;
				// Any unknown or missing operation throws instead of returning null.
				default:
					throw new Exception("lang_header_param") ;
			}

			return result ;
		}

		/// <summary>
		/// 处理上传文件.
		/// </summary>
		/// <param name="fieldName">字段名.</param>
		/// <param name="uploadFile">上传文件名.</param>
        /// <param name="isLast">是否最后文件.</param>
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
		    // AliUpload has no context parameter, so it reads Operation from HttpContext.Current;
		    // the operation name selects the logo or link handler.
		    string operation = HttpContext.Current.Request.QueryString["Operation"] ;

			switch (operation)
			{
				// string UploadLogo(int ID[, bool UploadFileNameBySystem=false])
				case "UploadLogo":
					// uploadFile is passed by ref so the handler can rewrite the target path
					// during the first call.
					UploadLogo(fieldName, ref uploadFile, isLast);
					break;
				// string UploadLink(int ID[, bool UploadFileNameBySystem=false])
				case "UploadLink":
					UploadLink(fieldName, ref uploadFile, isLast);
					break;
				default:
					throw new Exception("lang_header_param");
			}
		}

		/// <summary>
		/// 通过全局唯一标识符获取其内影唯一标识符.
		/// </summary>
		/// <param name="guid">全局唯一标识符.</param>
		/// <returns>内部唯一标识符.</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// The lookup goes straight to the data layer with no rights check.
			return Dal.GetInnerIDFromGuid(guid) ;
		}

		/// <summary>
		/// 通过内部唯一标识符获取其全局唯一标识符.
		/// </summary>
		/// <param name="ID">内部唯一标识符.</param>
		/// <returns>全局唯一标识符.</returns>
		public Guid GetGuidFromInnerID(object ID)
		{
			return Dal.GetGuidFromInnerID(ID) ;
		}

		/// <summary>
		/// 获取记录.
		/// </summary>
		/// <param name="ID">记录的内部唯一标识符.</param>
		/// <returns>记录值集合.</returns>
		public Dictionary<string, object> Get(object ID)
		{
			// Get first resolves the record's Guid so that the right is validated against that
			// specific record.
			if (base.CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(ID); ;
				base.ValidateRight("Get", guid) ;
			}

			return Dal.Get(ID);
		}
		/// <summary>
		/// 添加记录.
		/// </summary>
		/// <param name="item">记录值集合.</param>
		/// <returns>新记录的全局唯一标识符.</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			// Adding is validated against Guid.Empty because no record exists yet.
			if (base.CheckRight)
			{
				base.ValidateRight("Add", System.Guid.Empty) ;
			}

			// The caller may supply the record Guid: a missing key or empty text gets a new Guid,
			// a string is parsed, and a Guid is kept. A key present with a null value throws at
			// ToString.
			if ((!item.ContainsKey("P1810_9_140")) || (item["P1810_9_140"].ToString() == string.Empty))
			{
				item["P1810_9_140"] = System.Guid.NewGuid() ;
			}
			else if (!(item["P1810_9_140"] is Guid))
			{
				item["P1810_9_140"] = new Guid(item["P1810_9_140"].ToString()) ;
			}

			// Reference keys are normalized: "" becomes DBNull.Value, GUID text becomes a Guid,
			// and any other text throws FormatException. Convert.ToString returns "" for null, so
			// a null value also becomes DBNull.
			if (item.ContainsKey("P1810_9_148"))
			{
				string value = Convert.ToString(item["P1810_9_148"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_148"] = DBNull.Value ;
				}
				else
				{
					item["P1810_9_148"] = new Guid(value) ;
				}
			}

	        if (item.ContainsKey("P1810_9_142"))
			{
				string value = Convert.ToString(item["P1810_9_142"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_142"] = DBNull.Value ;
				}
				else
				{
					item["P1810_9_142"] = new Guid(value) ;
				}
			}

	        // Text keys only get the empty-to-DBNull step. Keys absent from these checks reach
	        // Dal.Add as raw strings; this includes the keys for Lang, TemplateLang,
	        // IsDynamicTemplate, Generate, VisualEdit, EnableMenu, NavPosition and SideNavStyle.
	        if (item.ContainsKey("P1810_9_143"))
			{
				string value = Convert.ToString(item["P1810_9_143"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_143"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_144"))
			{
				string value = Convert.ToString(item["P1810_9_144"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_144"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_163"))
			{
				string value = Convert.ToString(item["P1810_9_163"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_163"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_156"))
			{
				string value = Convert.ToString(item["P1810_9_156"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_156"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_381"))
			{
				string value = Convert.ToString(item["P1810_9_381"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_381"] = DBNull.Value ;
				}
			}

	        // ExecuteService always sets the Path key, so a Path field missing from the form
	        // arrives as null and is stored as DBNull through this step.
	        if (item.ContainsKey("P1810_9_146"))
			{
				string value = Convert.ToString(item["P1810_9_146"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_146"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_147"))
			{
				string value = Convert.ToString(item["P1810_9_147"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_147"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_157"))
			{
				string value = Convert.ToString(item["P1810_9_157"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_157"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_158"))
			{
				string value = Convert.ToString(item["P1810_9_158"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_158"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_159"))
			{
				string value = Convert.ToString(item["P1810_9_159"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_159"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_160"))
			{
				string value = Convert.ToString(item["P1810_9_160"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_160"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_161"))
			{
				string value = Convert.ToString(item["P1810_9_161"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_161"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_162"))
			{
				string value = Convert.ToString(item["P1810_9_162"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_162"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_485"))
			{
				string value = Convert.ToString(item["P1810_9_485"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_485"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_487"))
			{
				string value = Convert.ToString(item["P1810_9_487"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_487"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_153"))
			{
				string value = Convert.ToString(item["P1810_9_153"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_153"] = DBNull.Value ;
				}
			}

	        if (item.ContainsKey("P1810_9_154"))
			{
				string value = Convert.ToString(item["P1810_9_154"]) ;
				if (String.IsNullOrEmpty(value))
				{
					item["P1810_9_154"] = DBNull.Value ;
				}
			}

			// The record is written and EndWork is called before the Manager rebuilds its channel
			// table.
			Dal.Add(item);
			Dal.EndWork();

			Manager.UpdateChannels();

		    // The cast holds because the Guid key was forced to a Guid at the start of Add.
		    return (Guid) item["P1810_9_140"] ;
		}

		/// <summary>
		/// 修改记录.
		/// </summary>
		/// <param name="id">记录的内部唯一标识符.</param>
		/// <param name="changes">记录值集合.</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The right is checked against the record being changed, resolved from its inner ID.
			if (base.CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id); ;
				base.ValidateRight("Modify", guid) ;
			}

			// Modify applies the same normalization as Add to the keys it receives, but never
			// creates a Guid key, since the record already has one.
			if (changes.ContainsKey("P1810_9_148"))
			{
				string value = Convert.ToString(changes["P1810_9_148"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_148"] = DBNull.Value ;
				}
				else
				{
					changes["P1810_9_148"] = new Guid(value) ;
				}
			}
	        
            if (changes.ContainsKey("P1810_9_142"))
			{
				string value = Convert.ToString(changes["P1810_9_142"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_142"] = DBNull.Value ;
				}
				else
				{
					changes["P1810_9_142"] = new Guid(value) ;
				}
			}

	        if (changes.ContainsKey("P1810_9_143"))
			{
				string value = Convert.ToString(changes["P1810_9_143"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_143"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_144"))
			{
				string value = Convert.ToString(changes["P1810_9_144"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_144"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_163"))
			{
				string value = Convert.ToString(changes["P1810_9_163"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_163"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_156"))
			{
				string value = Convert.ToString(changes["P1810_9_156"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_156"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_381"))
			{
				string value = Convert.ToString(changes["P1810_9_381"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_381"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_146"))
			{
				string value = Convert.ToString(changes["P1810_9_146"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_146"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_147"))
			{
				string value = Convert.ToString(changes["P1810_9_147"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_147"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_157"))
			{
				string value = Convert.ToString(changes["P1810_9_157"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_157"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_158"))
			{
				string value = Convert.ToString(changes["P1810_9_158"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_158"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_159"))
			{
				string value = Convert.ToString(changes["P1810_9_159"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_159"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_160"))
			{
				string value = Convert.ToString(changes["P1810_9_160"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_160"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_161"))
			{
				string value = Convert.ToString(changes["P1810_9_161"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_161"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_162"))
			{
				string value = Convert.ToString(changes["P1810_9_162"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_162"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_485"))
			{
				string value = Convert.ToString(changes["P1810_9_485"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_485"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_487"))
			{
				string value = Convert.ToString(changes["P1810_9_487"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_487"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_153"))
			{
				string value = Convert.ToString(changes["P1810_9_153"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_153"] = DBNull.Value ;
				}
			}

	        if (changes.ContainsKey("P1810_9_154"))
			{
				string value = Convert.ToString(changes["P1810_9_154"]) ;
				if (String.IsNullOrEmpty(value))
				{
					changes["P1810_9_154"] = DBNull.Value ;
				}
			}

            // This block runs only when the change set has a Generate value and a Path value that
            // the step above has just turned into DBNull, meaning Path was posted empty. The
            // DBNull conversion must therefore stay before this check.
            if (changes.ContainsKey("P1810_9_155") && changes.ContainsKey("P1810_9_146") && Convert.IsDBNull(changes["P1810_9_146"]))
            {
                // The row is read from the Manager's cached channel table before Dal.Modify, so it
                // still holds the old default document and extension; for id 7 it selects rows
                // whose P1810_9_141 equals 7.
                DataRow[] channels = Manager.Channels.Select("P1810_9_140 IS NOT NULL AND P1810_9_141=" + id);
                if (channels.Length > 0)
                {
                    // The old file is the web path plus the stored default document and extension.
                    // With web path "/", "index" and ".html" it is "/index.html", which is mapped
                    // to disk and deleted if it exists.
                    string path = Manager.MapPath(Manager.GetWebPath() + channels[0]["P1810_9_156"] + channels[0]["P1810_9_381"].ToString());
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }

                // A new file is produced only when the change set carries both the default
                // document and the extension keys; otherwise only the old file is removed.
                if (changes.ContainsKey("P1810_9_156") && changes.ContainsKey("P1810_9_381"))
                {
                    // Generate is still the raw form string here, so Convert.ToBoolean accepts
                    // only "True" or "False" in any letter case and throws FormatException on
                    // other text.
                    if (Convert.ToBoolean(changes["P1810_9_155"]))
                    {
                        // TrimStart('/') keeps the second argument from being rooted, because
                        // Path.Combine discards its first argument when the second is rooted. With
                        // web path "/", "index" and ".html" the appended part is
                        // "calberio.aspx?Action=Generate&Path=/index.html" under the base taken
                        // from Manager.Site.
                        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.IO.Path.Combine(Manager.Site["P1810_1_24"], Manager.GetWebPath().TrimStart('/') + "calberio.aspx?Action=Generate&Path=" + Manager.GetWebPath() + changes["P1810_9_156"] + changes["P1810_9_381"].ToString()));
                        // The response body is not read; a non-success status makes GetResponse
                        // throw WebException, which stops Modify before Dal.Modify runs.
                        System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                        response.Close();
                    }
                    else
                    {
                        // Without generation, an empty file is created at the new path, and an
                        // existing file there is left as it is.
                        string path = Manager.MapPath(Manager.GetWebPath() + changes["P1810_9_156"] + changes["P1810_9_381"].ToString());
                        if (!System.IO.File.Exists(path))
                        {
                            System.IO.StreamWriter file = new System.IO.StreamWriter(path, false, Encoding.UTF8);
                            file.Close();
                        }
                    }
                }
            }

			// Modify clears all Manager caches after the write, then calls EndWork, then rebuilds
			// both the channel and the extra-instance tables; Add and Delete rebuild only the
			// channel table.
			Dal.Modify(id, changes);

			Manager.ClearAllCache() ;

			Dal.EndWork();

			Manager.UpdateChannels();

			Manager.UpdateExtraInstances();
		}

		/// <summary>
		/// 删除记录.
		/// </summary>
		/// <param name="id">记录的内部唯一标识符.</param>
		public void Delete(int id)
		{
			// Delete validates against the record's own Guid, looked up before the row is removed.
			if (base.CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id) ;
				base.ValidateRight("Delete", guid) ;
			}

			Dal.Delete(id);
			Dal.EndWork();

			// The channel table in the Manager is rebuilt after EndWork, as in Add.
			Manager.UpdateChannels();
		}

		/// <summary>
		/// 移动记录.
		/// </summary>
		/// <param name="from">移动的记录的内部唯一标识符.</param>
		/// <param name="to">目标记录的内部唯一标识符.</param>
		public void Move(int from, int to)
		{
		    // Move is validated against Guid.Empty rather than either record, so the right is
		    // module-wide.
		    if (base.CheckRight)
		    {
			    base.ValidateRight("Move", System.Guid.Empty) ;
		    }

		    // Move is followed by neither EndWork nor a Manager refresh.
		    this.Dal.Move(from, to) ;
		}

		/// <summary>
		/// 列出记录.
		/// </summary>
		/// <param name="page">页号.</param>
		/// <param name="pageSize">每页记录数量.</param>
		/// <param name="condition">条件.</param>
		/// <param name="sort">排序.</param>
		/// <returns>记录值表.</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("List", System.Guid.Empty) ;
			}

			// Paging and filter values reach the data layer exactly as received.
			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// 获得与申请值对应的记录数量.
		/// </summary>
		/// <param name="condition">条件.</param>
		/// <returns>记录数量.</returns>
		public int GetRecordCount(string condition)
		{
			// GetRecordCount goes to the data layer without a ValidateRight call, unlike List.
			return Dal.GetRecordCount(condition) ;
		}

		/// <summary>
		/// 上传Logo.
		/// </summary>
		/// <param name="fieldName">字段名.</param>
		/// <param name="uploadFile">上传文件名.</param>
		/// <param name="isLast">是否最后文件.</param>
		public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
		{
			// The right is checked on both calls of an upload, the path-choosing one and the final
			// one.
			if (base.CheckRight)
			{
				base.ValidateRight("UploadLogo", System.Guid.Empty) ;
			}

			HttpRequest request = HttpContext.Current.Request ;

			// ID becomes 0 when missing; it is used both in a generated file name and as the
			// record to update.
			int id = Convert.ToInt32(request.QueryString["ID"]);
			// An upload takes two calls: with isLast false the handler only chooses the target
			// path through uploadFile and returns, and with isLast true it records that path on
			// the record.
			if (!isLast)
			{
				// Files go into a "channel/" folder under the instance and language data path,
				// which is created first if needed.
				string path = Manager.GetDataPath(InstanceID, Lang) + "channel/" ;
				Manager.MakeSureFolderExist(Manager.MapPath(path));

				// Convert.ToBoolean returns false for a missing parameter, so the client's own
				// file name is kept by default.
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// The generated name joins the ID, the current time and "_logo" with the
					// original extension; ID 12 and a ".png" upload give path + "12_" + a
					// yyyyMMddHHmmss time + "_logo.png".
					uploadFile = path + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_logo" + System.IO.Path.GetExtension(uploadFile) ;
				}
				else
				{
					// The client-supplied name is appended to the folder as given.
					uploadFile = path + uploadFile ;
				}
				return ;
			}

			// Dal.Get is called directly, so only the UploadLogo right checked above applies here.
			Dictionary<string, object> item = Dal.Get(id) ;
			// A DBNull stored value gives "" from ToString, which fails the "/" test below, so
			// nothing is deleted.
			string oldPath = item["P1810_9_161"].ToString() ;

			// The old file is deleted only when the new path differs from it ignoring case and the
			// old value is a rooted web path to an existing file; re-uploading to the same name
			// keeps the file.
			if (!oldPath.Equals(uploadFile, System.StringComparison.InvariantCultureIgnoreCase))
			{
				if ((oldPath.StartsWith("/")) && System.IO.File.Exists(Manager.MapPath(oldPath)))
				{
					System.IO.File.Delete(Manager.MapPath(oldPath)) ;
				}
			}

			Dictionary<string, object> changes = new Dictionary<string, object>() ;
			// Only this one key is written, and no EndWork or Manager refresh follows.
			changes["P1810_9_161"] = uploadFile ;
		    Dal.Modify(id, changes);
		}

		/// <summary>
		/// 上传链接.
		/// </summary>
		/// <param name="fieldName">字段名.</param>
		/// <param name="uploadFile">上传文件名.</param>
		/// <param name="isLast">是否最后文件.</param>
		public void UploadLink(string fieldName, ref string uploadFile, bool isLast)
		{
			// This handler uses the same two-call flow as UploadLogo; the path is stored under
			// P1810_9_162 and generated names end in "_link".
			if (base.CheckRight)
			{
				base.ValidateRight("UploadLink", System.Guid.Empty) ;
			}

			HttpRequest request = HttpContext.Current.Request ;

			int id = Convert.ToInt32(request.QueryString["ID"]);
			if (!isLast)
			{
				string path = Manager.GetDataPath(InstanceID, Lang) + "channel/" ;
				Manager.MakeSureFolderExist(Manager.MapPath(path));
				
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// For ID 12 and a ".pdf" upload this yields path + "12_" + a yyyyMMddHHmmss
					// time + "_link.pdf".
					uploadFile = path + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_link" + System.IO.Path.GetExtension(uploadFile) ;
				}
				else
				{
					uploadFile = path + uploadFile ;
				}
				return ;
			}

			Dictionary<string, object> item = Dal.Get(id) ;
			string oldPath = item["P1810_9_162"].ToString() ;

			// The old file is removed under the same rules as for the logo.
			if (!oldPath.Equals(uploadFile, System.StringComparison.InvariantCultureIgnoreCase))
			{
				if ((oldPath.StartsWith("/")) && System.IO.File.Exists(Manager.MapPath(oldPath)))
				{
					System.IO.File.Delete(Manager.MapPath(oldPath)) ;
				}
			}

			Dictionary<string, object> changes = new Dictionary<string, object>() ;
			changes["P1810_9_162"] = uploadFile ;
		    Dal.Modify(id, changes);
		}

		/// <summary>
		/// The base class holds the data object as DalBase; this property casts it to the channel
		/// interface, so an instance built with another data object throws InvalidCastException on
		/// first use.
		/// </summary>
		private CalbeRio.SystemModule.Dal.IChannel Dal
		{
			get { return (CalbeRio.SystemModule.Dal.IChannel) base.DalBase ; }
		}

		/// <summary>
        /// <para>负责该对象的管理器.</para>
        /// </summary>
		/// <value>负责该对象的管理器.</value>
		IManager IObject.Manager
		{
			// The explicit interface property forwards to the base Manager, so both views share
			// one manager.
			get { return base.Manager ; }
			set { base.Manager = value ; }
		}


		/// <summary>
		/// 额外的模块实例.
		/// </summary>
		public class ExtraInstance : DbObjectBase, CalbeRio.SystemModule.Channel.IExtraInstance
		{
			/// <summary>
			/// 为特定实例初始化额外的模块实例.
			/// </summary>
			/// <param name="instanceID">模块实例.</param>
			/// <param name="lang">语言.</param>
			/// <param name="checkRight">是否检查访问权限.</param>
			/// <param name="database">关联数据库名称.</param>
			public ExtraInstance(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID,  lang, checkRight, database)
			{}

			/// <summary>
			/// 运行Web服务.
			/// </summary>
			/// <param name="context">当前请求的HttpContext.</param>
			/// <returns>返回的数据.</returns>
			public override object ExecuteService(System.Web.HttpContext context)
			{
				// Dispatch follows the same pattern as Channel.ExecuteService, but without a Move
				// operation.
				object result = null ;

				string operation = context.Request.QueryString["Operation"] ;

				switch (operation)
				{
					// string Add(string ChannelID, [string BindingInstanceID=null,string BindingChannelID=null,]string Mark)
					case "Add":
						{
							Dictionary<string, object> item = new Dictionary<string, object>() ;
							string value = null ;
							// ChannelID is always copied, even when not posted, because Add reads
							// the P1810_10_136 key without a guard; a null value then throws at
							// ToString in Add.
							item["P1810_10_136"] = context.Request.Form["ChannelID"] ;

							value = context.Request.Form["BindingInstanceID"] ;
							if (value != null)
							{
								item["P1810_10_137"] = value ;
							}

							value = context.Request.Form["BindingChannelID"] ;
							if (value != null)
							{
								item["P1810_10_138"] = value ;
							}

							// Mark is also always copied, possibly as null, and Add passes it on
							// unchanged.
							item["P1810_10_139"] = context.Request.Form["Mark"] ;

							result = Add(item) ;
						}
						break ;
					// void Modify(int ID[, string ChannelID=null,string BindingInstanceID=null,string BindingChannelID=null,string Mark=null])
					case "Modify":
						{
							// A missing ID becomes 0 through Convert.ToInt32.
							int id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Dictionary<string, object> changes = new Dictionary<string, object>();

							string value = null;

							value = context.Request.Form["ChannelID"];
							if (value != null)
							{
								changes["P1810_10_136"] = value;
							}

							value = context.Request.Form["BindingInstanceID"];
							if (value != null)
							{
								changes["P1810_10_137"] = value;
							}

							value = context.Request.Form["BindingChannelID"];
							if (value != null)
							{
								changes["P1810_10_138"] = value;
							}

							value = context.Request.Form["Mark"];
							if (value != null)
							{
								changes["P1810_10_139"] = value;
							}

							Modify(id, changes);
						}
						break;
					// void Delete(int ID)
					case "Delete":
						{
							int id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Delete(id);
						}
						break;
					// int GetInnerIDFromGuid(Guid guid)
					case "GetInnerIDFromGuid":
					{
						// Malformed or missing GUID text throws before the lookup.
						Guid guid = new Guid(context.Request.QueryString["ID"]);
						result = GetInnerIDFromGuid(guid);
					}
					break;
					// DataTable List(int page, int pageSize[, string condition, string sort]) 
					case "List":
					{
						string value = null ;
						// Missing paging values default to -1, as in the channel list.
						int page = -1 ;
						
						value = context.Request.QueryString["Page"] ;
						if (value != null)
						{
							page = Convert.ToInt32(value);
						}

						int pageSize = -1 ;
						value = context.Request.QueryString["PageSize"] ;
						if (value != null)
						{
							pageSize = Convert.ToInt32(value);
						}

						string condition = context.Request.QueryString["Condition"];
						string sort = context.Request.QueryString["Sort"];

						result = List(page, pageSize, condition, sort);
					}
						break ;
					default:
						throw new Exception("lang_header_param") ;
				}

				return result ;
			}

			/// <summary>
			/// 通过全局唯一标识符获取其内影唯一标识符.
			/// </summary>
			/// <param name="guid">全局唯一标识符.</param>
			/// <returns>内部唯一标识符.</returns>
			public int GetInnerIDFromGuid(Guid guid)
			{
				// The lookup performs no rights check.
				return Dal.GetInnerIDFromGuid(guid) ;
			}

			/// <summary>
			/// 通过内部唯一标识符获取其全局唯一标识符.
			/// </summary>
			/// <param name="ID">内部唯一标识符.</param>
			/// <returns>全局唯一标识符.</returns>
			public Guid GetGuidFromInnerID(object ID)
			{
				return Dal.GetGuidFromInnerID(ID) ;
			}

			/// <summary>
			/// 获取记录.
			/// </summary>
			/// <param name="ID">记录的内部唯一标识符.</param>
			/// <returns>记录值集合.</returns>
			public Dictionary<string, object> Get(object ID)
			{
				if (base.CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(ID); ;
					base.ValidateRight("Get", guid) ;
				}

				return Dal.Get(ID);
			}
			/// <summary>
			/// 添加记录.
			/// </summary>
			/// <param name="item">记录值集合.</param>
			/// <returns>新记录的全局唯一标识符.</returns>
			public Guid Add(Dictionary<string, object> item)
			{
				if (base.CheckRight)
				{
					base.ValidateRight("Add", System.Guid.Empty) ;
				}

				// The record Guid under P1810_10_134 follows the same rule as in Channel.Add:
				// generated when missing or empty, parsed when given as text.
				if ((!item.ContainsKey("P1810_10_134")) || (item["P1810_10_134"].ToString() == string.Empty))
				{
					item["P1810_10_134"] = System.Guid.NewGuid() ;
				}
				else if (!(item["P1810_10_134"] is Guid))
				{
					item["P1810_10_134"] = new Guid(item["P1810_10_134"].ToString()) ;
				}

				// The channel key is read without a ContainsKey guard, so a dictionary lacking it
				// throws KeyNotFoundException; text is parsed into a Guid.
				if (!(item["P1810_10_136"] is Guid))
				{
					item["P1810_10_136"] = new Guid(item["P1810_10_136"].ToString()) ;
				}

				// Both binding keys follow the empty-to-DBNull, text-to-Guid rule.
				if (item.ContainsKey("P1810_10_137"))
				{
					string value = Convert.ToString(item["P1810_10_137"]) ;
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_10_137"] = DBNull.Value ;
					}
					else
					{
						item["P1810_10_137"] = new Guid(value) ;
					}
				}

				if (item.ContainsKey("P1810_10_138"))
				{
					string value = Convert.ToString(item["P1810_10_138"]) ;
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_10_138"] = DBNull.Value ;
					}
					else
					{
						item["P1810_10_138"] = new Guid(value) ;
					}
				}

				// The write is closed with EndWork, and only the Manager's extra-instance table is
				// rebuilt.
				Dal.Add(item);
		        Dal.EndWork();

				Manager.UpdateExtraInstances() ;

				// The cast holds because the Guid key was normalized at the start.
				return (Guid) item["P1810_10_134"] ;
			}

			/// <summary>
			/// 修改记录.
			/// </summary>
			/// <param name="id">记录的内部唯一标识符.</param>
			/// <param name="changes">记录值集合.</param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				if (base.CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id); ;
					base.ValidateRight("Modify", guid) ;
				}

				// In Modify the channel key is optional, but when present it must parse as a Guid;
				// an empty string throws FormatException rather than becoming DBNull.
				if (changes.ContainsKey("P1810_10_136"))
				{
					if (!(changes["P1810_10_136"] is Guid))
					{
						changes["P1810_10_136"] = new Guid(changes["P1810_10_136"].ToString()) ;
					}
				}
	        
				if (changes.ContainsKey("P1810_10_137"))
				{
					string value = Convert.ToString(changes["P1810_10_137"]) ;
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_10_137"] = DBNull.Value ;
					}
					else
					{
						changes["P1810_10_137"] = new Guid(value) ;
					}
				}

				if (changes.ContainsKey("P1810_10_138"))
				{
					string value = Convert.ToString(changes["P1810_10_138"]) ;
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_10_138"] = DBNull.Value ;
					}
					else
					{
						changes["P1810_10_138"] = new Guid(value) ;
					}
				}

				// The order is the same as in Add: write, EndWork, then the extra-instance
				// refresh.
				Dal.Modify(id, changes);
			    Dal.EndWork();

				Manager.UpdateExtraInstances() ;
			}

			/// <summary>
			/// 删除记录.
			/// </summary>
			/// <param name="id">记录的内部唯一标识符.</param>
			public void Delete(int id)
			{
				if (base.CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id) ;
					base.ValidateRight("Delete", guid) ;
				}

				// Delete also closes with EndWork and refreshes the extra-instance table.
				Dal.Delete(id);
				Dal.EndWork() ;

				Manager.UpdateExtraInstances() ;
			}

			/// <summary>
			/// 列出记录.
			/// </summary>
			/// <param name="page">页号.</param>
			/// <param name="pageSize">每页记录数量.</param>
			/// <param name="condition">条件.</param>
			/// <param name="sort">排序.</param>
			/// <returns>记录值表.</returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (base.CheckRight)
				{
					base.ValidateRight("List", System.Guid.Empty) ;
				}

				return Dal.List(page, pageSize, condition, sort);
			}

			/// <summary>
			/// 获得与申请值对应的记录数量.
			/// </summary>
			/// <param name="condition">条件.</param>
			/// <returns>记录数量.</returns>
			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition) ;
			}

			/// <summary>
			/// The cast to the extra-instance data interface works like the channel Dal property.
			/// </summary>
			private CalbeRio.SystemModule.Dal.Channel.IExtraInstance Dal
			{
				get { return (CalbeRio.SystemModule.Dal.Channel.IExtraInstance) base.DalBase ; }
			}

			/// <summary>
	        /// <para>负责该对象的管理器.</para>
	        /// </summary>
			/// <value>负责该对象的管理器.</value>
			IManager IObject.Manager
			{
				// Manager access is forwarded to the base class, as in Channel.
				get { return base.Manager ; }
				set { base.Manager = value ; }
			}
		}

		/// <summary>
		/// 菜单.
		/// </summary>
		public class Menu : DbObjectBase, CalbeRio.SystemModule.Channel.IMenu
		{
			/// <summary>
			/// 为特定实例初始化菜单.
			/// </summary>
			/// <param name="instanceID">模块实例.</param>
			/// <param name="lang">语言.</param>
			/// <param name="checkRight">是否检查访问权限.</param>
			/// <param name="database">关联数据库名称.</param>
			public Menu(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID,  lang, checkRight, database)
			{}

			/// <summary>
			/// 运行Web服务..
			/// </summary>
			/// <param name="context">当前请求的HttpContext.</param>
			/// <returns>返回的数据.</returns>
			public override object ExecuteService(System.Web.HttpContext context)
			{
				// Dispatch follows the channel pattern, including Move.
				object result = null;

				string operation = context.Request.QueryString["Operation"];

				switch (operation)
				{
					// string Add(string ChannelID, [string ParentID=null,]string Name[,string Nav=null,string TemplatePath=null,],string PathInTemplate=null, string URL=null,string Target=null,[string InstanceID=null, string ObjectID=null, string OperationID=null,])
					case "Add":
						{
							Dictionary<string, object> item = new Dictionary<string, object>();
							string value = null ;

							// Every Menu field, ChannelID included, is copied only when posted, so
							// Add can receive a dictionary without a channel key.
							value = context.Request.Form["ChannelID"] ;
							if (value != null)
							{
								item["P1810_54_459"] = value ;
							}

							value = context.Request.Form["ParentID"] ;
							if (value != null)
							{
								item["P1810_54_460"] = value ;
							}

							value = context.Request.Form["Name"] ;
							if (value != null)
							{
								// The name key takes the instance language as a suffix, as for
								// channels.
								item["P1810_54_461" + base.Lang] = value ;
							}

							value = context.Request.Form["Nav"] ;
							if (value != null)
							{
								item["P1810_54_472"] = value ;
							}

							value = context.Request.Form["TemplatePath"] ;
							if (value != null)
							{
								item["P1810_54_486"] = value ;
							}

							value = context.Request.Form["PathInTemplate"] ;
							if (value != null)
							{
								item["P1810_54_462"] = value ;
							}

							value = context.Request.Form["URL"] ;
							if (value != null)
							{
								item["P1810_54_463"] = value ;
							}

							value = context.Request.Form["Target"] ;
							if (value != null)
							{
								item["P1810_54_464"] = value ;
							}

							value = context.Request.Form["InstanceID"] ;
							if (value != null)
							{
								item["P1810_54_465"] = value ;
							}

							value = context.Request.Form["ObjectID"] ;
							if (value != null)
							{
								item["P1810_54_466"] = value ;
							}

							value = context.Request.Form["OperationID"] ;
							if (value != null)
							{
								item["P1810_54_467"] = value ;
							}

							result = Add(item);
						}
						break;
					// void Modify(int ID[, string ChannelID=null, string ParentID=null,string Name=null,string Nav=null,string TemplatePath=null,string PathInTemplate=null, string URL=null,string Target=null,string InstanceID=null, string ObjectID=null, string OperationID=null,])
					case "Modify":
						{
							// A missing ID becomes 0 through Convert.ToInt32.
							int id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Dictionary<string, object> changes = new Dictionary<string, object>();

							string value = null;

							value = context.Request.Form["ChannelID"];
							if (value != null)
							{
								changes["P1810_54_459"] = value;
							}

							value = context.Request.Form["ParentID"];
							if (value != null)
							{
								changes["P1810_54_460"] = value;
							}

							value = context.Request.Form["Name"];
							if (value != null)
							{
								// The name change goes only to the current language's key.
								changes["P1810_54_461" + base.Lang] = value;
							}

							value = context.Request.Form["Nav"];
							if (value != null)
							{
								changes["P1810_54_472"] = value;
							}

							value = context.Request.Form["TemplatePath"];
							if (value != null)
							{
								changes["P1810_54_486"] = value;
							}

							value = context.Request.Form["PathInTemplate"];
							if (value != null)
							{
								changes["P1810_54_462"] = value;
							}

							value = context.Request.Form["URL"];
							if (value != null)
							{
								changes["P1810_54_463"] = value;
							}

							value = context.Request.Form["Target"];
							if (value != null)
							{
								changes["P1810_54_464"] = value;
							}

							value = context.Request.Form["InstanceID"];
							if (value != null)
							{
								changes["P1810_54_465"] = value;
							}

							value = context.Request.Form["ObjectID"];
							if (value != null)
							{
								changes["P1810_54_466"] = value;
							}

							value = context.Request.Form["OperationID"];
							if (value != null)
							{
								changes["P1810_54_467"] = value;
							}

							Modify(id, changes);
						}
						break;
					// void Delete(int ID)
					case "Delete":
						{
							int id = Convert.ToInt32(context.Request.QueryString["ID"]);
							Delete(id);
						}
						break;
					// void Move(int from, int to)
					case "Move":
						{
							// From and To default to 0 when missing.
							int from = Convert.ToInt32(context.Request.QueryString["From"]);
							int to = Convert.ToInt32(context.Request.QueryString["To"]);
							Move(from, to);
						}
						break;
					// int GetInnerIDFromGuid(Guid guid)
					case "GetInnerIDFromGuid":
						{
							Guid guid = new Guid(context.Request.QueryString["ID"]);
							result = GetInnerIDFromGuid(guid);
						}
						break;
					// DataTable List(int page, int pageSize[, string condition, string sort]) 
					case "List":
						{
							string value = null;
							int page = -1;

							value = context.Request.QueryString["Page"];
							if (value != null)
							{
								page = Convert.ToInt32(value);
							}

							int pageSize = -1;
							value = context.Request.QueryString["PageSize"];
							if (value != null)
							{
								pageSize = Convert.ToInt32(value);
							}

							string condition = context.Request.QueryString["Condition"];
							string sort = context.Request.QueryString["Sort"];

							result = List(page, pageSize, condition, sort);
						}
						break;
					default:
						throw new Exception("lang_header_param");
				}

				return result;
			}

			/// <summary>
			/// 通过全局唯一标识符获取其内影唯一标识符.
			/// </summary>
			/// <param name="guid">全局唯一标识符.</param>
			/// <returns>内部唯一标识符.</returns>
			public int GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}

			/// <summary>
			/// 通过内部唯一标识符获取其全局唯一标识符.
			/// </summary>
			/// <param name="ID">内部唯一标识符.</param>
			/// <returns>全局唯一标识符.</returns>
			public Guid GetGuidFromInnerID(object ID)
			{
				return Dal.GetGuidFromInnerID(ID);
			}

			/// <summary>
			/// 获得记录.
			/// </summary>
			/// <param name="ID">记录的内部唯一标识符.</param>
			/// <returns>记录值集合.</returns>
			public Dictionary<string, object> Get(object ID)
			{
				if (base.CheckRight)
				{
					// The right is checked against the menu record's own Guid.
					Guid guid = Dal.GetGuidFromInnerID(ID); ;
					base.ValidateRight("Get", guid);
				}

				return Dal.Get(ID);
			}

			/// <summary>
			/// 添加记录.
			/// </summary>
			/// <param name="item">记录值集合.</param>
			/// <returns>新记录的全局唯一标识符.</returns>
			public Guid Add(Dictionary<string, object> item)
			{
				if (base.CheckRight)
				{
					base.ValidateRight("Add", System.Guid.Empty);
				}

				// The record Guid under P1810_54_457 is generated when missing or empty, and
				// parsed when given as text.
				if ((!item.ContainsKey("P1810_54_457")) || (item["P1810_54_457"].ToString() == string.Empty))
				{
					item["P1810_54_457"] = System.Guid.NewGuid();
				}
				else if (!(item["P1810_54_457"] is Guid))
				{
					item["P1810_54_457"] = new Guid(item["P1810_54_457"].ToString());
				}

				// The channel key is parsed only when present and not already a Guid; an empty
				// string throws FormatException.
				if (item.ContainsKey("P1810_54_459") && !(item["P1810_54_459"] is Guid))
				{
					item["P1810_54_459"] = new Guid(item["P1810_54_459"].ToString());
				}

				// The parent reference becomes DBNull when empty and a Guid otherwise; ListByRight
				// later compares it with other rows' Guids.
				if (item.ContainsKey("P1810_54_460"))
				{
					string value = Convert.ToString(item["P1810_54_460"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_460"] = DBNull.Value;
					}
					else
					{
						item["P1810_54_460"] = new Guid(value);
					}
				}

				// Nav, TemplatePath, PathInTemplate, URL and Target values only get the
				// empty-to-DBNull step.
				if (item.ContainsKey("P1810_54_472"))
				{
					string value = Convert.ToString(item["P1810_54_472"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_472"] = DBNull.Value;
					}
				}

				if (item.ContainsKey("P1810_54_486"))
				{
					string value = Convert.ToString(item["P1810_54_486"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_486"] = DBNull.Value;
					}
				}

				if (item.ContainsKey("P1810_54_462"))
				{
					string value = Convert.ToString(item["P1810_54_462"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_462"] = DBNull.Value;
					}
				}

				if (item.ContainsKey("P1810_54_463"))
				{
					string value = Convert.ToString(item["P1810_54_463"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_463"] = DBNull.Value;
					}
				}

				if (item.ContainsKey("P1810_54_464"))
				{
					string value = Convert.ToString(item["P1810_54_464"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_464"] = DBNull.Value;
					}
				}

				// The instance, object and operation references become Guids. ListByRight later
				// casts the object and operation values back with (Guid) and looks up the instance
				// by its value.
				if (item.ContainsKey("P1810_54_465"))
				{
					string value = Convert.ToString(item["P1810_54_465"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_465"] = DBNull.Value;
					}
					else
					{
						item["P1810_54_465"] = new Guid(value);
					}
				}

				if (item.ContainsKey("P1810_54_466"))
				{
					string value = Convert.ToString(item["P1810_54_466"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_466"] = DBNull.Value;
					}
					else
					{
						item["P1810_54_466"] = new Guid(value);
					}
				}

				if (item.ContainsKey("P1810_54_467"))
				{
					string value = Convert.ToString(item["P1810_54_467"]);
					if (String.IsNullOrEmpty(value))
					{
						item["P1810_54_467"] = DBNull.Value;
					}
					else
					{
						item["P1810_54_467"] = new Guid(value);
					}
				}

				// The menu record is stored without EndWork and without a Manager refresh.
				Dal.Add(item);

				// The cast holds because the Guid key was normalized above.
				return (Guid)item["P1810_54_457"];
			}

			/// <summary>
			/// 修改记录.
			/// </summary>
			/// <param name="id">记录的内部唯一标识符.</param>
			/// <param name="changes">记录值集合.</param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				if (base.CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id); ;
					base.ValidateRight("Modify", guid);
				}

				// Modify does not touch the channel key, so a P1810_54_459 value reaches the data
				// layer as given.
				if (changes.ContainsKey("P1810_54_460"))
				{
					string value = Convert.ToString(changes["P1810_54_460"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_460"] = DBNull.Value;
					}
					else
					{
						changes["P1810_54_460"] = new Guid(value);
					}
				}

				if (changes.ContainsKey("P1810_54_472"))
				{
					string value = Convert.ToString(changes["P1810_54_472"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_472"] = DBNull.Value;
					}
				}

				if (changes.ContainsKey("P1810_54_486"))
				{
					string value = Convert.ToString(changes["P1810_54_486"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_486"] = DBNull.Value;
					}
				}

				if (changes.ContainsKey("P1810_54_462"))
				{
					string value = Convert.ToString(changes["P1810_54_462"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_462"] = DBNull.Value;
					}
				}

				if (changes.ContainsKey("P1810_54_463"))
				{
					string value = Convert.ToString(changes["P1810_54_463"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_463"] = DBNull.Value;
					}
				}

				if (changes.ContainsKey("P1810_54_464"))
				{
					string value = Convert.ToString(changes["P1810_54_464"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_464"] = DBNull.Value;
					}
				}

				// The reference keys get the same Guid conversion as in Add.
				if (changes.ContainsKey("P1810_54_465"))
				{
					string value = Convert.ToString(changes["P1810_54_465"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_465"] = DBNull.Value;
					}
					else
					{
						changes["P1810_54_465"] = new Guid(value);
					}
				}

				if (changes.ContainsKey("P1810_54_466"))
				{
					string value = Convert.ToString(changes["P1810_54_466"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_466"] = DBNull.Value;
					}
					else
					{
						changes["P1810_54_466"] = new Guid(value);
					}
				}

				if (changes.ContainsKey("P1810_54_467"))
				{
					string value = Convert.ToString(changes["P1810_54_467"]);
					if (String.IsNullOrEmpty(value))
					{
						changes["P1810_54_467"] = DBNull.Value;
					}
					else
					{
						changes["P1810_54_467"] = new Guid(value);
					}
				}

				Dal.Modify(id, changes);
			}

			/// <summary>
			/// 删除记录.
			/// </summary>
			/// <param name="id">记录的内部唯一标识符.</param>
			public void Delete(int id)
			{
				if (base.CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					base.ValidateRight("Delete", guid);
				}

				// Delete ends with the data-layer call alone, without EndWork.
				Dal.Delete(id);
			}

			/// <summary>
			/// 移动记录.
			/// </summary>
			/// <param name="from">移动的记录的内部唯一标识符.</param>
			/// <param name="to">目标记录的内部唯一标识符.</param>
			public void Move(int from, int to)
			{
				if (base.CheckRight)
				{
					base.ValidateRight("Move", System.Guid.Empty);
				}

				// Move is validated module-wide with Guid.Empty.
				this.Dal.Move(from, to);
			}

			/// <summary>
			/// 列出记录.
			/// </summary>
			/// <param name="page">页号.</param>
			/// <param name="pageSize">每页记录数量.</param>
			/// <param name="condition">条件.</param>
			/// <param name="sort">排序.</param>
			/// <returns>记录值表.</returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (base.CheckRight)
				{
					base.ValidateRight("List", System.Guid.Empty);
				}

				// The list is returned as the data layer builds it, with no right filtering per
				// row.
				return Dal.List(page, pageSize, condition, sort);
			}

			/// <summary>
			/// 根据权限和栏目标识列出记录.
			/// </summary>
			/// <param name="channelID">栏目标识.</param>
			/// <param name="parentInnerID">父内部标识.</param>
			/// <returns>记录值表.</returns>
			public DataTable ListByRight(System.Guid channelID, int? parentInnerID)
			{
				// The language for right checks starts as the instance language and is replaced by
				// the DefaultContentLanguage cookie when the request carries one.
				string lang = base.Lang ;
				HttpCookie cookie = HttpContext.Current.Request.Cookies["DefaultContentLanguage"] ;
				if (cookie != null)
				{
					lang = cookie.Value ;
				}

				// The channel matching the current request path supplies the path prefix used to
				// rebuild menu links.
				DataRow parentChannel = base.Manager.GetChannel(HttpContext.Current.Request.Path) ;
				// channelID is inserted through its default hyphenated ToString form, without
				// quotes.
				string condition = "P1810_54_459=" + channelID ;
                // For a null parentInnerID the comparison with 0 is false and so is the next test,
                // so no parent filter is added; 0 selects rows whose P1810_54_469 is '0'.
                if (parentInnerID == 0)
                {
                    condition += " and P1810_54_469='0'"; 
                }
                else if (parentInnerID != null)
                {
                    // A value n matches rows whose P1810_54_469 ends with ".n" or contains ".n.";
                    // with n = 5, "0.5" and "0.5.12" match while "0.15" does not.
                    condition += " and (P1810_54_469 LIKE '%." + parentInnerID + "' or P1810_54_469 LIKE '%." + parentInnerID + ".%')";
                }

				// The rows come straight from the data layer with the built condition, then are
				// filtered one by one below.
				DataTable result = Dal.List(-1, -1, condition, null) ;
				// The index loop allows rows to be removed during the walk; after RemoveAt, l is
				// decremented so the row that moved into the freed slot is examined next.
				for (int l = 0 ; l < result.Rows.Count ; l++)
				{
					DataRow row = result.Rows[l] ;
					// The row's instance reference is matched against the Manager's instance
					// table; a row with no matching instance stays unchanged, with no right check
					// and no link rewriting.
					DataRow[] instances = base.Manager.Instances.Select("P1810_3_55='" + row["P1810_54_465"] + "'") ;
					if (instances.Length > 0)
					{
						DataRow instance = instances[0] ;

						// A right check happens only when the row names an operation. HasRight
						// gets the instance's P1810_3_56 value as an int, the cookie-aware
						// language and the row's object and operation Guids, and a DBNull object
						// value throws InvalidCastException at the cast.
						if ((!Convert.IsDBNull(row["P1810_54_467"])) && (!base.Manager.HasRight(null, (int) instance["P1810_3_56"], Guid.Empty, lang, (Guid) row["P1810_54_466"], (Guid) row["P1810_54_467"], Guid.Empty)))
						{
							// The local instances array is reused to find rows in the result whose
							// parent reference equals this row's Guid.
							instances = result.Select("P1810_54_460='" + row["P1810_54_457"] + "'") ;
							if (instances.Length > 0)
							{
								// A denied row that has children in the result stays, but with its
								// URL set to DBNull.
								row["P1810_54_463"] = DBNull.Value ;
							}
							else
							{
								// A denied row with no children is removed from the table.
								result.Rows.RemoveAt(l) ;
								l-- ;
								continue ;
							}
						}

						// A non-null Nav value is rebuilt as channel path + instance value +
						// TemplatePath + Nav, with ".dwt.aspx" changed to ".aspx"; "/news/", 7,
						// "/tpl/" and "menu.dwt.aspx" give "/news/7/tpl/menu.aspx".
						if (!Convert.IsDBNull(row["P1810_54_472"]))
						{
							row["P1810_54_472"] = parentChannel["P1810_9_146"].ToString() + instance["P1810_3_56"].ToString() + row["P1810_54_486"] + row["P1810_54_472"].ToString().Replace(".dwt.aspx", ".aspx");
						}

						// PathInTemplate, when set, builds the URL the same way. This step runs
						// after the right check, so it also assigns a URL to a denied parent row
						// whose URL was set to DBNull above.
						if (!Convert.IsDBNull(row["P1810_54_462"]))
						{
							string path = parentChannel["P1810_9_146"].ToString();
							// A channel path with a brace placeholder is turned into a regular
							// expression and matched against the request path, so the link uses
							// the concrete value from the current request.
							if (path.IndexOf('{') !=  -1)
							{
								// The pattern finds the first {name} or {name:regex} placeholder
								// whose closing brace is not escaped with a backslash.
								Match m1 = Regex.Match(path, @"\{(?<name>\w+)(:(?<regex>.*?))?(?<!\\)\}");
								// The placeholder is replaced by a group v around its regex part,
								// with escaped closing braces unescaped; "/news/{id:\d+}/" becomes
								// "/news/(?<v>\d+)/". A placeholder without a regex part yields
								// the empty group "(?<v>)".
								path = path.Remove(m1.Index, m1.Length).Insert(m1.Index, "(?<v>" + m1.Groups["regex"].Value.Replace(@"\}", "}") + ")");
								// Matching "/news/(?<v>\d+)/" against the request path
								// "/news/42/list.aspx" gives "/news/42/". When nothing matches,
								// Value is the empty string, and the URL then starts with the
								// instance value.
								m1 = Regex.Match(HttpContext.Current.Request.Path, path);
								path = m1.Value;
							}
							row["P1810_54_463"] = path + instance["P1810_3_56"].ToString() + row["P1810_54_486"] + row["P1810_54_462"].ToString().Replace(".dwt.aspx", ".aspx");
						}
					}
				}

				// The table from the data layer is returned after being changed in place.
				return result ;
			}

			/// <summary>
			/// 获得与申请值对应的记录数量.
			/// </summary>
			/// <param name="condition">条件.</param>
			/// <returns>记录数量.</returns>
			public int GetRecordCount(string condition)
			{
				// The count comes from the data layer with no rights check.
				return Dal.GetRecordCount(condition);
			}

			private CalbeRio.SystemModule.Dal.Channel.IMenu Dal
			{
				// The cast to the menu data interface works like the channel Dal property.
				get { return (CalbeRio.SystemModule.Dal.Channel.IMenu)base.DalBase; }
			}

			/// <summary>
			/// <para>负责该对象的管理器.</para>
			/// </summary>
			/// <value>负责该对象的管理器.</value>
			IManager IObject.Manager
			{
				// Manager access is forwarded to the base class, as in the other two types.
				get { return base.Manager; }
				set { base.Manager = value; }
			}
		}
	}
}
