/*
 * Business layer for menu records, sitting between HTTP requests and the Dal.IMenu data layer
 * reached through the Dal property. ExecuteService reads the Operation query value and dispatches
 * to Add, Modify, Delete, Move, List, the Guid lookup and the hit and download counters, copying
 * posted form fields into dictionaries keyed by the P1810_24_ column names. Add and Modify
 * normalise those dictionaries before handing them to the Dal: empty values become DBNull.Value
 * and four keys are parsed into Guids. Both then clear the Manager cache, as do Delete and Move.
 * AliUpload handles uploads in two calls: a call that is not the last chunk rewrites the ref
 * target path, and the last call stores that path on the record and deletes the previous local
 * file. When CheckRight is set, Get, Add, Modify, Delete, Move, List and the two upload methods
 * call ValidateRight first, resolving an inner id to its Guid where a specific item is involved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Web;
using System.IO;
using System.Resources;

using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// 菜单业务逻辑对象。
	/// </summary>
	public class Menu : CalbeRio.DbObjectBase, IMenu, CalbeRio.IDbObject, CalbeRio.IObject, IDisposable
	{
		// 构造器
		//-------------------------------------------------

		/// <summary>
		/// 构造器 
		/// </summary>
		/// <param name="instanceID">实例编号</param>
		/// <param name="lang">语言</param>
		/// <param name="checkRight">权限检查标志，true要进行权限检查，false不需要进行权限检查</param>
		/// <param name="database">数据库</param>
		public Menu(int instanceID, string lang, bool checkRight, string database): base(instanceID, lang, checkRight, database)
		{
		}

		/// <summary>
		/// 执行对象相关的服务
		/// </summary>
		/// <param name="context">Http上下文</param>
		/// <returns>服务执行后的返回值，如果没有返回值则返回空</returns>
		public override object ExecuteService(HttpContext context)
		{
			// Stays null for Modify, Delete, Move, IncrementHitCount and IncrementDownCount, so
			// callers receive null for those operations and a value only for Add, List,
			// GetInnerIDFromGuid, GetHitCount and GetDownCount.
			object result = null;

			// 获取操作
			string operation = context.Request.QueryString["Operation"];

		 	// 如果是添加
			if (operation == "Add")
			{
				// 添加输入项
				Dictionary<string, object> item = new Dictionary<string, object>();

                // Shared by every mapping step below. A field is copied only when the form
                // contains it, so unposted fields never become keys and Add skips their
                // normalisation. A field posted empty still produces a key holding "", which Add
                // turns into DBNull.Value or, for ID, a fresh Guid.
                string formItemName = null;
				#region 根据页面填写的数据装载对象
				formItemName = "ID";
				if (context.Request.Form[formItemName] != null)
				{
					// Copied as the raw form string; Add later parses it into a Guid, or generates
					// a new one when it is empty.
					item["P1810_24_261"] = context.Request.Form[formItemName];
				}
				formItemName = "CategoryID";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_264"] = context.Request.Form[formItemName];
				}
				formItemName = "ParentID";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_263"] = context.Request.Form[formItemName];
				}
				formItemName = "Name";
				if (context.Request.Form[formItemName] != null)
				{
					// The Lang suffix makes this key per language: with Lang set to "en", the key
					// would be "P1810_24_265en". Add and Modify use the same suffixed key for
					// Content, so the suffix must match on both sides.
					item["P1810_24_265" + this.Lang] = context.Request.Form[formItemName];
				}
				formItemName = "Style";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_401"] = context.Request.Form[formItemName];
				}
				formItemName = "LinkType";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_488"] = context.Request.Form[formItemName];
				}
				formItemName = "Path";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_266"] = context.Request.Form[formItemName];
				}
				formItemName = "Target";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_267"] = context.Request.Form[formItemName];
				}
				formItemName = "IsDisplay";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_403"] = context.Request.Form[formItemName];
				}
				formItemName = "ChannelID";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_272"] = context.Request.Form[formItemName];
				}
				formItemName = "Type";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_475"] = context.Request.Form[formItemName];
				}
				formItemName = "Thumbnail";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_476"] = context.Request.Form[formItemName];
				}
				formItemName = "File";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_477"] = context.Request.Form[formItemName];
				}
				formItemName = "PlayerID";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_478"] = context.Request.Form[formItemName];
				}
				formItemName = "Content";
				if (context.Request.Form[formItemName] != null)
				{
					// Same per-language suffix as Name. Add and Modify look up "P1810_24_269" plus
					// Lang, so this key must be built the same way or normalisation will miss it.
					item["P1810_24_269" + this.Lang] = context.Request.Form[formItemName];
				}
				formItemName = "PageGenerate";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_382"] = context.Request.Form[formItemName];
				}
				formItemName = "PageTemplate";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_383"] = context.Request.Form[formItemName];
				}
				formItemName = "PageID";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_384"] = context.Request.Form[formItemName];
				}
				formItemName = "PageExtension";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_385"] = context.Request.Form[formItemName];
				}
				formItemName = "HitCount";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_479"] = context.Request.Form[formItemName];
				}
				formItemName = "DownCount";
				if (context.Request.Form[formItemName] != null)
				{
					item["P1810_24_480"] = context.Request.Form[formItemName];
				}
				#endregion

				// 添加对象
				result = this.Add(item);
			}
			// 如果是修改
			else if (operation == "Modify")
			{
				// 修改对象ID
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 修改内容
				Dictionary<string, object> changes = new Dictionary<string, object>();

                // Same form-to-key mapping as the Add branch. Only fields present in the posted
                // form reach changes, so Modify receives only what the page actually submitted.
                string formItemName = null;
				#region 根据页面填写的数据装载对象
				formItemName = "ID";
				if (context.Request.Form[formItemName] != null)
				{
					// Posting ID here puts the item's Guid key into changes; Modify parses it and,
					// unlike Add, never generates one.
					changes["P1810_24_261"] = context.Request.Form[formItemName];
				}
				formItemName = "CategoryID";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_264"] = context.Request.Form[formItemName];
				}
				formItemName = "ParentID";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_263"] = context.Request.Form[formItemName];
				}
				formItemName = "Name";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_265" + this.Lang] = context.Request.Form[formItemName];
				}
				formItemName = "Style";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_401"] = context.Request.Form[formItemName];
				}
				formItemName = "LinkType";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_488"] = context.Request.Form[formItemName];
				}
				formItemName = "Path";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_266"] = context.Request.Form[formItemName];
				}
				formItemName = "Target";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_267"] = context.Request.Form[formItemName];
				}
				formItemName = "IsDisplay";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_403"] = context.Request.Form[formItemName];
				}
				formItemName = "ChannelID";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_272"] = context.Request.Form[formItemName];
				}
				formItemName = "Type";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_475"] = context.Request.Form[formItemName];
				}
				formItemName = "Thumbnail";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_476"] = context.Request.Form[formItemName];
				}
				formItemName = "File";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_477"] = context.Request.Form[formItemName];
				}
				formItemName = "PlayerID";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_478"] = context.Request.Form[formItemName];
				}
				formItemName = "Content";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_269" + this.Lang] = context.Request.Form[formItemName];
				}
				formItemName = "PageGenerate";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_382"] = context.Request.Form[formItemName];
				}
				formItemName = "PageTemplate";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_383"] = context.Request.Form[formItemName];
				}
				formItemName = "PageID";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_384"] = context.Request.Form[formItemName];
				}
				formItemName = "PageExtension";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_385"] = context.Request.Form[formItemName];
				}
				formItemName = "HitCount";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_479"] = context.Request.Form[formItemName];
				}
				formItemName = "DownCount";
				if (context.Request.Form[formItemName] != null)
				{
					changes["P1810_24_480"] = context.Request.Form[formItemName];
				}
				#endregion

				// 修改对象
				this.Modify(id, changes);
			}

			// 如果是删除
			else if (operation == "Delete")
			{
				// 删除对象ID
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 删除对象
				this.Delete(id);
			}
			// 如果是移动
			else if (operation == "Move")
			{
				// 起始对象编号
				int from = Convert.ToInt32(context.Request.QueryString["From"]);

				// 目标对象编号
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				// 调用移动函数
				this.Move(from, to);
			}
			// 如果是返回列表
			else if (operation == "List")
			{
				// 页号
				string pageIndex = null;
				// -1 marks "no Page parameter" and is passed unchanged to List. A non-numeric Page
				// makes Convert.ToInt32 throw a FormatException.
				int page = -1;
				pageIndex = context.Request.QueryString["Page"];
				if(pageIndex != null) 
				{
					page = Convert.ToInt32(pageIndex);
				}

				// 页面大小
				string pageSizeStr = null;
				// Same convention as page: -1 when PageSize is absent, and a FormatException for
				// non-numeric text.
				int pageSize = -1;
				pageSizeStr = context.Request.QueryString["PageSize"];
				if(pageSizeStr != null) 
				{
					pageSize = Convert.ToInt32(pageSizeStr);
				}

				// 查询条件
				string condition = context.Request.QueryString["Condition"];

				// 排序
				string sort = context.Request.QueryString["Sort"];

				// 取得对象集合
				result = this.List(page, pageSize, condition, sort);
			}

			// 如果是取得内部编号
			else if (operation == "GetInnerIDFromGuid")
			{
				// 对象的全局编号
				Guid guid = new Guid(context.Request.QueryString["ID"]);

				// 取得对象内部编号
				result = this.GetInnerIDFromGuid(guid);
			}

			// 如果是增加点击次数
			else if (operation == "IncrementHitCount")
			{
				// 对象编号
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 进行增加
				this.IncrementHitCount(id);
			}

			// 如果是增加素材下载量
			else if (operation == "IncrementDownCount")
			{
				// 对象编号
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 进行增加
				this.IncrementDownCount(id);
			}

			// 如果是取得点击次数
			else if (operation == "GetHitCount")
			{
				// 对象编号
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 取得点击次数
				result = this.GetHitCount(id);
			}

			// 如果是取得素材下载量
			else if (operation == "GetDownCount")
			{
				// 对象编号
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// 取得下载量
				result = this.GetDownCount(id);
			}

			else
			{
				// Reached for any unknown Operation, and for a missing one too, since a null
				// operation matches none of the comparisons above.
				throw new System.Exception("lang_header_param");
			}

			// For GetInnerIDFromGuid the ID query value must be a Guid string. A null ID throws
			// ArgumentNullException and a malformed one throws FormatException in the Guid
			// constructor. In the other branches, Convert.ToInt32 turns a missing ID into 0.
			return result;
		}

        /// <summary>
        /// 根据操作上传文件
        /// </summary>
        /// <param name="fieldName">上传文件表单域名</param>
        /// <param name="uploadFile">上传文件路径，可能被修改</param>
        /// <param name="isLast">是否是文件的最后一块数据，TRUE是最后一块数据，FALSE不是最后一块数据</param>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			// 获取操作
			string operation = HttpContext.Current.Request.QueryString["Operation"];

			// 如果是上传缩略图
			if (operation == "UploadThumbnail")
			{
				// Routes thumbnail chunks; uploadFile is passed by ref so the path chosen by
				// UploadThumbnail flows back to the caller.
				this.UploadThumbnail(fieldName, ref uploadFile, isLast);
				// This return is required. Without it, control would reach the UploadFile test
				// below, fail it, and throw from the else branch even though the thumbnail was
				// handled.
				return;
			}
			// 如果是上传素材
			if (operation == "UploadFile")
			{
				// Routes material file chunks the same way, with the ref path rewritten by
				// UploadFile.
				this.UploadFile(fieldName, ref uploadFile, isLast);
				return;
			}
			else
			{
				// Any other Operation value, including a missing one, ends the upload with this
				// exception before any path is chosen.
				throw new System.Exception("lang_header_param");
			}
		}
			
		// 接口方法
		//------------------------------------------------------

		/// <summary>
		/// 取得对象内部编号
		/// </summary>
		/// <param name="guid">对象的全局编号</param>
		/// <returns>对象的内部编号</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// Delegates directly to the Dal without calling ValidateRight, whatever CheckRight
			// says.
			return this.Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// 取得对象全局编号
		/// </summary>
		/// <param name="id">对象内部编号</param>
		/// <returns>对象的全局编号</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			// Also unchecked. Get, Modify and Delete call the Dal version directly when they need
			// the Guid for ValidateRight.
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 取得一个对象信息
		/// </summary>
		/// <param name="id">对象的ID</param>
		/// <returns>对象数据</returns>
		public Dictionary<string, object> Get(object id)
		{
			// 权限验证
			if(this.CheckRight)
			{
				// 根据id获取guid
				Guid perItemID = this.Dal.GetGuidFromInnerID(id);

				// 调用对象内部检查
				this.ValidateRight("Get", perItemID);
			}			

			// When CheckRight is set, ValidateRight first receives the Guid of the requested
			// record. Delete and the rest of this class call this method as well, so they are
			// subject to the same "Get" check.
			return this.Dal.Get(id);
		}

		/// <summary>
		/// 添加一个对象
		/// </summary>
		/// <param name="item">被添加的对象</param>
		/// <returns>被添加对象的全局编号</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			// 权限验证
			if(this.CheckRight)
			{
				// 本地调用对象内部验证		
				this.ValidateRight("Add", Guid.Empty);
			}

			#region 类型匹配验证，并做一定的修正
			// 检查ID是否存在
			if(!item.ContainsKey("P1810_24_261") || item["P1810_24_261"].ToString() == string.Empty)
			{
				// Runs when the key is absent or its value prints as empty. For example, a form ID
				// posted as "" gets a new Guid here, and that Guid is what Add returns.
				item["P1810_24_261"] = Guid.NewGuid();
			}
			// 取得对象的全局编号
			else if( !(item["P1810_24_261"] is Guid) )
			{
				// A string such as one produced by Guid.ToString is parsed here. Any other text
				// throws FormatException before the Dal is called. After this step the key always
				// holds a Guid, which the cast in the return statement relies on.
				item["P1810_24_261"] = new Guid(item["P1810_24_261"].ToString());
			}
			// 检查样式是否为空串
			if(item.ContainsKey("P1810_24_401"))
			{
				// Convert.ToString maps a null value to "", so both a null and an empty string end
				// up as DBNull.Value. Non-empty values are left exactly as they were posted.
				string P1810_24_401 = Convert.ToString(item["P1810_24_401"]);
				if(string.IsNullOrEmpty(P1810_24_401))
				{
					item["P1810_24_401"] = DBNull.Value;
				}
			}
			// 检查类别编号是否为空串
			if(item.ContainsKey("P1810_24_264"))
			{
				// P1810_24_264, P1810_24_263, P1810_24_478 and P1810_24_272 are the keys parsed
				// into Guids in this method. A non-empty value that is not a Guid throws
				// FormatException. The item dictionary is rewritten in place, so keys converted
				// before the failing one stay converted in the caller's dictionary.
				string P1810_24_264 = Convert.ToString(item["P1810_24_264"]);
				if(string.IsNullOrEmpty(P1810_24_264))
				{
					item["P1810_24_264"] = DBNull.Value;
				}
				else
				{
					item["P1810_24_264"] = new Guid(P1810_24_264);
				}
			}
			// 检查父编号是否为空串
			if(item.ContainsKey("P1810_24_263"))
			{
				string P1810_24_263 = Convert.ToString(item["P1810_24_263"]);
				if(string.IsNullOrEmpty(P1810_24_263))
				{
					item["P1810_24_263"] = DBNull.Value;
				}
				else
				{
					item["P1810_24_263"] = new Guid(P1810_24_263);
				}
			}
			// 检查页面路径是否为空串
			if(item.ContainsKey("P1810_24_266"))
			{
				string P1810_24_266 = Convert.ToString(item["P1810_24_266"]);
				if(string.IsNullOrEmpty(P1810_24_266))
				{
					item["P1810_24_266"] = DBNull.Value;
				}
			}
			// 检查打开位置是否为空串
			if(item.ContainsKey("P1810_24_267"))
			{
				string P1810_24_267 = Convert.ToString(item["P1810_24_267"]);
				if(string.IsNullOrEmpty(P1810_24_267))
				{
					item["P1810_24_267"] = DBNull.Value;
				}
			}
			// 检查缩略图是否为空串
			if(item.ContainsKey("P1810_24_476"))
			{
				string P1810_24_476 = Convert.ToString(item["P1810_24_476"]);
				if(string.IsNullOrEmpty(P1810_24_476))
				{
					item["P1810_24_476"] = DBNull.Value;
				}
			}
			// 检查素材是否为空串
			if(item.ContainsKey("P1810_24_477"))
			{
				string P1810_24_477 = Convert.ToString(item["P1810_24_477"]);
				if(string.IsNullOrEmpty(P1810_24_477))
				{
					item["P1810_24_477"] = DBNull.Value;
				}
			}
			// 检查播放器是否为空串
			if(item.ContainsKey("P1810_24_478"))
			{
				string P1810_24_478 = Convert.ToString(item["P1810_24_478"]);
				if(string.IsNullOrEmpty(P1810_24_478))
				{
					item["P1810_24_478"] = DBNull.Value;
				}
				else
				{
					item["P1810_24_478"] = new Guid(P1810_24_478);
				}
			}
			// 检查所属频道是否为空串
			if(item.ContainsKey("P1810_24_272"))
			{
				string P1810_24_272 = Convert.ToString(item["P1810_24_272"]);
				if(string.IsNullOrEmpty(P1810_24_272))
				{
					item["P1810_24_272"] = DBNull.Value;
				}
				else
				{
					item["P1810_24_272"] = new Guid(P1810_24_272);
				}
			}
			// 检查描述是否为空串
			if(item.ContainsKey("P1810_24_269" + this.Lang))
			{
				// The key includes the Lang suffix, matching how ExecuteService stores Content.
				// The keys for P1810_24_265, 488, 403, 475, 479 and 480 are not touched here and
				// reach the Dal as given.
				string P1810_24_269 = Convert.ToString(item["P1810_24_269" + this.Lang]);
				if(string.IsNullOrEmpty(P1810_24_269))
				{
					item["P1810_24_269" + this.Lang] = DBNull.Value;
				}
			}
			// 检查页面是否静态化是否为空串
			if(item.ContainsKey("P1810_24_382"))
			{
				string P1810_24_382 = Convert.ToString(item["P1810_24_382"]);
				if(string.IsNullOrEmpty(P1810_24_382))
				{
					item["P1810_24_382"] = DBNull.Value;
				}
			}
			// 检查使用模板是否为空串
			if(item.ContainsKey("P1810_24_383"))
			{
				string P1810_24_383 = Convert.ToString(item["P1810_24_383"]);
				if(string.IsNullOrEmpty(P1810_24_383))
				{
					item["P1810_24_383"] = DBNull.Value;
				}
			}
			// 检查页面ID是否为空串
			if(item.ContainsKey("P1810_24_384"))
			{
				string P1810_24_384 = Convert.ToString(item["P1810_24_384"]);
				if(string.IsNullOrEmpty(P1810_24_384))
				{
					item["P1810_24_384"] = DBNull.Value;
				}
			}
			// 检查页面扩展名是否为空串
			if(item.ContainsKey("P1810_24_385"))
			{
				string P1810_24_385 = Convert.ToString(item["P1810_24_385"]);
				if(string.IsNullOrEmpty(P1810_24_385))
				{
					item["P1810_24_385"] = DBNull.Value;
				}
			}
			#endregion

			// 调用DAL层执行添加
			this.Dal.Add(item);

			// 清除缓存
			this.Manager.ClearAllCache();

			// 返回对象ID
			return (Guid)item["P1810_24_261"];
		}

		/// <summary>
		/// 修改一个对象
		/// </summary>
		///	<param name="id">修改对象的ID</param>
		/// <param name="changes">修改内容</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// 权限验证
			if(this.CheckRight)
			{
				// 取得全局编号
				Guid perItemID = this.Dal.GetGuidFromInnerID(id);

				// 调用对象内部检查
				this.ValidateRight("Modify", perItemID);
			}

			#region 类型匹配验证，并做一定的修正
			// 检查ID是否在更改之中
			if(changes.ContainsKey("P1810_24_261") && !(changes["P1810_24_261"] is Guid))
			{
				// Unlike Add, no Guid is generated here. A posted ID of "" is not replaced and
				// makes new Guid throw FormatException, while a value that is already a Guid
				// passes through untouched.
				changes["P1810_24_261"] = new Guid(changes["P1810_24_261"].ToString());
			}
			// 检查样式字段
			if(changes.ContainsKey("P1810_24_401"))
			{
				// Same rule as in Add: null or "" becomes DBNull.Value, and any other value is
				// left as is.
				string P1810_24_401 = Convert.ToString(changes["P1810_24_401"]);
				if(string.IsNullOrEmpty(P1810_24_401))
				{
					changes["P1810_24_401"] = DBNull.Value;
				}
			}
			// 检查类别编号字段
			if(changes.ContainsKey("P1810_24_264"))
			{
				// Same Guid parsing as in Add, covering P1810_24_264, 263, 272 and 478. Empty
				// values become DBNull.Value and invalid text throws FormatException before
				// Dal.Modify runs.
				string P1810_24_264 = Convert.ToString(changes["P1810_24_264"]);
				if(string.IsNullOrEmpty(P1810_24_264))
				{
					changes["P1810_24_264"] = DBNull.Value;
				}
				else
				{
					changes["P1810_24_264"] = new Guid(P1810_24_264);
				}
			}
			// 检查父编号字段
			if(changes.ContainsKey("P1810_24_263"))
			{
				string P1810_24_263 = Convert.ToString(changes["P1810_24_263"]);
				if(string.IsNullOrEmpty(P1810_24_263))
				{
					changes["P1810_24_263"] = DBNull.Value;
				}
				else
				{
					changes["P1810_24_263"] = new Guid(P1810_24_263);
				}
			}
			// 检查页面路径字段
			if(changes.ContainsKey("P1810_24_266"))
			{
				string P1810_24_266 = Convert.ToString(changes["P1810_24_266"]);
				if(string.IsNullOrEmpty(P1810_24_266))
				{
					changes["P1810_24_266"] = DBNull.Value;
				}
			}
			// 检查打开位置字段
			if(changes.ContainsKey("P1810_24_267"))
			{
				string P1810_24_267 = Convert.ToString(changes["P1810_24_267"]);
				if(string.IsNullOrEmpty(P1810_24_267))
				{
					changes["P1810_24_267"] = DBNull.Value;
				}
			}
			// 检查所属频道字段
			if(changes.ContainsKey("P1810_24_272"))
			{
				string P1810_24_272 = Convert.ToString(changes["P1810_24_272"]);
				if(string.IsNullOrEmpty(P1810_24_272))
				{
					changes["P1810_24_272"] = DBNull.Value;
				}
				else
				{
					changes["P1810_24_272"] = new Guid(P1810_24_272);
				}
			}
			// 检查缩略图字段
			if(changes.ContainsKey("P1810_24_476"))
			{
				string P1810_24_476 = Convert.ToString(changes["P1810_24_476"]);
				if(string.IsNullOrEmpty(P1810_24_476))
				{
					changes["P1810_24_476"] = DBNull.Value;
				}
			}
			// 检查素材字段
			if(changes.ContainsKey("P1810_24_477"))
			{
				string P1810_24_477 = Convert.ToString(changes["P1810_24_477"]);
				if(string.IsNullOrEmpty(P1810_24_477))
				{
					changes["P1810_24_477"] = DBNull.Value;
				}
			}
			// 检查播放器字段
			if(changes.ContainsKey("P1810_24_478"))
			{
				string P1810_24_478 = Convert.ToString(changes["P1810_24_478"]);
				if(string.IsNullOrEmpty(P1810_24_478))
				{
					changes["P1810_24_478"] = DBNull.Value;
				}
				else
				{
					changes["P1810_24_478"] = new Guid(P1810_24_478);
				}
			}
			// 检查描述字段
			if(changes.ContainsKey("P1810_24_269" + this.Lang))
			{
				// Uses the same Lang-suffixed key as ExecuteService, so only the current
				// language's description is normalised.
				string P1810_24_269 = Convert.ToString(changes["P1810_24_269" + this.Lang]);
				if(string.IsNullOrEmpty(P1810_24_269))
				{
					changes["P1810_24_269" + this.Lang] = DBNull.Value;
				}
			}
			// 检查页面是否静态化字段
			if(changes.ContainsKey("P1810_24_382"))
			{
				string P1810_24_382 = Convert.ToString(changes["P1810_24_382"]);
				if(string.IsNullOrEmpty(P1810_24_382))
				{
					changes["P1810_24_382"] = DBNull.Value;
				}
			}
			// 检查使用模板字段
			if(changes.ContainsKey("P1810_24_383"))
			{
				string P1810_24_383 = Convert.ToString(changes["P1810_24_383"]);
				if(string.IsNullOrEmpty(P1810_24_383))
				{
					changes["P1810_24_383"] = DBNull.Value;
				}
			}
			// 检查页面ID字段
			if(changes.ContainsKey("P1810_24_384"))
			{
				string P1810_24_384 = Convert.ToString(changes["P1810_24_384"]);
				if(string.IsNullOrEmpty(P1810_24_384))
				{
					changes["P1810_24_384"] = DBNull.Value;
				}
			}
			// 检查页面扩展名字段
			if(changes.ContainsKey("P1810_24_385"))
			{
				string P1810_24_385 = Convert.ToString(changes["P1810_24_385"]);
				if(string.IsNullOrEmpty(P1810_24_385))
				{
					changes["P1810_24_385"] = DBNull.Value;
				}
			}
			#endregion

			// 调用DAL层进行更改
			this.Dal.Modify(id, changes);

			// 清除缓存
			this.Manager.ClearAllCache();
		}

		/// <summary>
		/// 删除一个对象
		/// </summary>
		///	<param name="id">删除对象的ID</param>
		public void Delete(int id)
		{
			// 权限验证
			if(this.CheckRight)
			{
				// 根据id获取guid
				Guid perItemID = this.Dal.GetGuidFromInnerID(id);

				// 本地调用对象内部检查		
				this.ValidateRight("Delete", perItemID);
			}

			#region ■■■ 删除缩略图 ■■■

			// 获取对象内容
			Dictionary<string, object> item = this.Get(id);
			
			// 取得缩略图文件路径
			string thumbnailPath = item["P1810_24_476"].ToString();

			// 如果是缩略图是本机保存
			if (thumbnailPath.StartsWith("/") && File.Exists(this.Manager.MapPath(thumbnailPath)))
			{
				// item comes from this.Get, so with CheckRight set, Delete also needs the "Get"
				// right. A DBNull thumbnail prints as "", which fails the StartsWith test. Only
				// values starting with "/" are mapped through Manager.MapPath and removed, and
				// only if the file exists; any other stored value is left alone.
				File.Delete(this.Manager.MapPath(thumbnailPath));
			}

			#endregion

			#region ■■■ 删除素材 ■■■

			// 取得素材文件路径
			string filePath = item["P1810_24_477"].ToString();

			// 如果是素材是本机保存
			if (filePath.StartsWith("/") && File.Exists(this.Manager.MapPath(filePath)))
			{
				// Same rule as for the thumbnail: only an existing file behind a value starting
				// with "/" is deleted.
				File.Delete(this.Manager.MapPath(filePath));
			}

			#endregion

			// 清除缓存
			this.Manager.ClearAllCache();

			// Files are removed and the cache cleared before the row is deleted. If Dal.Delete
			// throws, the files are already gone.
			this.Dal.Delete(id);
		}

		/// <summary>
		/// 将对象从一个位置移动到另一个位置
		/// </summary>
		/// <param name="from">起始ID</param>
		/// <param name="to">终止ID</param>
		public void Move(int from, int to)
		{
			// 如果需要进行权限验证
			if (this.CheckRight)
			{
				// 本地调用对象内部检查
				this.ValidateRight("Move", Guid.Empty);
			}

			// 调用DAL层执行移动
			this.Dal.Move(from, to);

			// 清除缓存
			this.Manager.ClearAllCache();
		}

		/// <summary>
		/// 返回对象组成的集合
		/// </summary>
		/// <param name="page">当前页码</param>
		/// <param name="pageSize">页面大小</param>
		/// <param name="condition">条件字符串</param>
		/// <param name="sort">排序字符串</param>
		/// <returns>对象组成的集合</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// 权限验证
			if (this.CheckRight)
			{
				// 本地调用对象内部检查		
				this.ValidateRight("List", Guid.Empty);
			}

			// 取得对象集合
			return this.Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// 取得记录条数
		/// </summary>
		/// <param name="condition">条件</param>
		/// <returns>符合条件的记录条数</returns>
		public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// 上传缩略图
		/// </summary>
		///	<param name="fieldName">表单对象名</param>
		/// <param name="uploadFile">上传文件路径</param>
		/// <param name="isLast">是否是文件的最后一块数据，TRUE是最后一块数据，FALSE不是最后一块数据</param>
		public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
		{
			// 权限验证
			if (this.CheckRight)
			{
				// 检查对象的权限
				this.ValidateRight("UploadThumbnail", Guid.Empty);
			}

			#region 取数据

			// 上下文请求
			HttpRequest request = HttpContext.Current.Request;

			// 对象ID
			int id = Convert.ToInt32(request.QueryString["ID"]);

			#endregion

			// 如果不是提交数据中的最后一块
			if (!isLast)
			{
				// 取得文件存放路径（虚拟路径）
				string path = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "menu" + "/";

				// 创建保存路径
				this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

				// 如果需要让系统命名文件
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// 保存文件文件名
					uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				}
				else
				{
					// 保存文件文件名
					uploadFile = path + Path.GetFileName(uploadFile);
				}
			}

			// 如果是提交数据中的最后一块
			else
			{
				// 取得对象信息
				Dictionary<string, object> item = this.Dal.Get(id);

				// 取得原缩略图
				string oldFile = item["P1810_24_476"].ToString();

				// 如果原缩略图文件存在
				if(!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
					&& oldFile.StartsWith("/")
					&& File.Exists(this.Manager.MapPath(oldFile)))
				{
					// 删除原有文件
					File.Delete(this.Manager.MapPath(oldFile));
				}

				// 数据容器
				Dictionary<string, object> changes = new Dictionary<string, object>();

				// Records whatever uploadFile holds on this last call. The old file was deleted
				// just above only when its path differs from the new one ignoring case, starts
				// with "/" and exists, so re-uploading to the same name keeps the file. The write
				// goes straight to Dal.Modify, so Modify's permission check and field conversion
				// do not run.
				changes["P1810_24_476"] = uploadFile;
					
				// 登记缩略图文件名
				this.Dal.Modify(id, changes);
			}
		}
		
		/// <summary>
		/// 上传素材
		/// </summary>
		///	<param name="fieldName">表单对象名</param>
		/// <param name="uploadFile">上传文件路径</param>
		/// <param name="isLast">是否是文件的最后一块数据，TRUE是最后一块数据，FALSE不是最后一块数据</param>
		public void UploadFile(string fieldName, ref string uploadFile, bool isLast)
		{
			// 如果需要权限验证
			if (this.CheckRight)
			{
				// 检查对象的权限
				this.ValidateRight("UploadFile", Guid.Empty);
			}

			#region 取数据

			// 上下文请求
			HttpRequest request = HttpContext.Current.Request;

			// 对象ID
			int id = Convert.ToInt32(request.QueryString["ID"]);

			#endregion

			// 如果不是提交数据中的最后一块
			if (!isLast)
			{
				// 取得文件存放路径（虚拟路径）
				string path = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "menu" + "/";

				// 创建保存路径
				this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

				// 如果需要让系统命名文件
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// 保存文件文件名
					uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				}
				else
				{
					// 保存文件文件名
					uploadFile = path + Path.GetFileName(uploadFile);
				}
			}

			// 如果是提交数据中的最后一块
			else
			{
				// 取得对象信息
				Dictionary<string, object> item = this.Dal.Get(id);

				// 取得原文件
				string oldFile = item["P1810_24_477"].ToString();

				// 如果原文件存在
				if(!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
					&& oldFile.StartsWith("/")
					&& File.Exists(this.Manager.MapPath(oldFile)))
				{
					// 删除原有文件
					File.Delete(this.Manager.MapPath(oldFile));
				}

				// 数据容器
				Dictionary<string, object> changes = new Dictionary<string, object>();

				// Mirror of the thumbnail case for P1810_24_477: the earlier chunk call chose the
				// path, and this call deletes a different local predecessor before storing the new
				// path via Dal.Modify. With UploadFileNameBySystem true, an upload of a.jpg for id
				// 7 was named as the data path plus menu/7_, then the 14-digit local time, then
				// .jpg. A missing flag counts as false via Convert.ToBoolean, which keeps only the
				// client file name.
				changes["P1810_24_477"] = uploadFile;

				// 登记文件名
				this.Dal.Modify(id, changes);
			}
		}

		/// <summary>
		/// 使对象对应的点击次数增加1
		/// </summary>
		/// <param name="id">对象的内部编号</param>
		public void IncrementHitCount(int id)
		{
			// No ValidateRight call and no cache clearing; the Dal is called straight away for
			// this id.
			this.Dal.IncrementHitCount(id);
		}

		/// <summary>
		/// 增加素材下载次数
		/// </summary>
		/// <param name="id">对象的内部编号</param>
		public void IncrementDownCount(int id)
		{
			// Like IncrementHitCount, this forwards to the Dal without a permission check or cache
			// clearing.
			this.Dal.IncrementDownCount(id);
		}
										  
		/// <summary>
		/// 取得素材点击次数
		/// </summary>
		/// <param name="id">对象的内部编号</param>
		/// <returns>素材点击次数</returns>
		public int GetHitCount(int id)
		{
			// Returns the Dal's count unchanged; no ValidateRight call, unlike List.
			return this.Dal.GetHitCount(id);
		}
		
		/// <summary>
		/// 取得素材下载次数
		/// </summary>
		/// <param name="id">对象的内部编号</param>
		/// <returns>素材下载次数</returns>
		public int GetDownCount(int id)
		{
			// Same plain delegation as GetHitCount.
			return this.Dal.GetDownCount(id);
		}

		// 属性：数据库访问
		//--------------------------------------------
		
		/// <summary>
		/// 数据库访问层对象
		/// </summary>
		private CalbeRio.SystemModule.Dal.IMenu Dal
		{
			// Every data call in this class goes through this getter, so the base object's DalBase
			// must hold a Dal.IMenu.
			get
			{
				// The cast throws InvalidCastException if DalBase holds another type.
				return (CalbeRio.SystemModule.Dal.IMenu)this.DalBase;
			}
		}
		
		/// <summary>
		/// 管理层对象
		/// </summary>
		CalbeRio.IManager CalbeRio.IObject.Manager
		{
			// Explicit implementation of IObject.Manager that forwards to the base Manager member,
			// so code holding this object as IObject sees the same manager this class uses for
			// caching, paths and MapPath.
			get { return this.Manager; }
			// Setting through the interface replaces the manager used by ClearAllCache,
			// GetDataPath, MakeSureFolderExist and MapPath throughout this class.
			set { this.Manager = value; }
		}
	}
}
