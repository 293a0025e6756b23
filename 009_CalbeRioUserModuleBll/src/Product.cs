/*
 * Manages product records: get, add, change, soft delete and restore, hard delete, list, a lookup
 * by the P1580_7_77 value, and attaching an uploaded file. ExecuteService and AliUpload read the
 * Operation query value and route the request to the public methods. Each of those methods runs
 * ValidateRight when CheckRight is set, then goes to the data layer through the Dal property. Add
 * and Modify normalise the same optional keys, turning blank text into DBNull.Value and guid text
 * into Guid. Recycle and Recover reuse the data layer's Modify to set P1580_7_89. UploadFile runs
 * in two calls: the first chooses the stored path and the second records it on the product.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Web;
using CalbeRio;
using CalbeRio.UserModule.Dal;

namespace CalbeRio.UserModule.Bll
{
    public partial class Product : DbObjectBase, IProduct
    {
        public Product(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Add, List, GetInnerIDFromGuid and IsNoExist return a value, and every other accepted
        /// operation returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            //如果参数可能有多个值，也直接传string就可以了，在方法内部做分解
            //需要生成时间序列的也直接传String，在方法内部做分解

            object re = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")//增加产品
            {
                // Add copies only the form fields that were posted, so an absent field leaves its
                // key out and Add's defaults apply. For example, a request without ID gets a newly
                // generated guid.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;
                temp = context.Request.Form["ID"];
                if (null != temp)
                {
                    item["P1580_7_75"] = temp;
                }
                temp = context.Request.Form["No"];
                if (null != temp)
                {
                    item["P1580_7_77"] = temp;
                }
                temp = context.Request.Form["Name"];
                if (null != temp)
                {
                    // Name and Description keys carry the current Lang as a suffix. With Lang
                    // "en", for example, the name goes under "P1580_7_85en".
                    item["P1580_7_85" + Lang] = temp;
                }
                temp = context.Request.Form["Kind"];
                if (null != temp)
                {
                    item["P1580_7_264"] = temp;
                }
                temp = context.Request.Form["Price"];
                if (null != temp)
                {
                    item["P1580_7_86"] = temp;
                }
                temp = context.Request.Form["TimeUnit"];
                if (null != temp)
                {
                    item["P1580_7_87"] = temp;
                }
                temp = context.Request.Form["InstanceID"];
                if (null != temp)
                {
                    item["P1580_7_197"] = temp;
                }
                temp = context.Request.Form["File"];
                if (null != temp)
                {
                    item["P1580_7_265"] = temp;
                }
                temp = context.Request.Form["Description"];
                if (null != temp)
                {
                    item["P1580_7_88" + Lang] = temp;
                }
                temp = context.Request.Form["IsDeleted"];
                if (null != temp)
                {
                    item["P1580_7_89"] = temp;
                }
                re = Add(item);
            }
            else if (operation == "Modify")//修改产品
            {
                // The record to change is chosen by the int ID in the query string. An ID in the
                // form is a separate value, copied into the P1580_7_75 key. Convert.ToInt32 turns
                // a missing query ID into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string temp = null;
                temp = context.Request.Form["ID"];
                if (null != temp)
                {
                    changes["P1580_7_75"] = temp;
                }
                temp = context.Request.Form["No"];
                if (null != temp)
                {
                    changes["P1580_7_77"] = temp;
                }
                temp = context.Request.Form["Name"];
                if (null != temp)
                {
                    changes["P1580_7_85" + Lang] = temp;
                }
                temp = context.Request.Form["Kind"];
                if (null != temp)
                {
                    changes["P1580_7_264"] = temp;
                }
                temp = context.Request.Form["Price"];
                if (null != temp)
                {
                    changes["P1580_7_86"] = temp;
                }
                temp = context.Request.Form["TimeUnit"];
                if (null != temp)
                {
                    changes["P1580_7_87"] = temp;
                }
                temp = context.Request.Form["InstanceID"];
                if (null != temp)
                {
                    changes["P1580_7_197"] = temp;
                }
                temp = context.Request.Form["File"];
                if (null != temp)
                {
                    changes["P1580_7_265"] = temp;
                }
                temp = context.Request.Form["Description"];
                if (null != temp)
                {
                    changes["P1580_7_88" + Lang] = temp;
                }
                temp = context.Request.Form["IsDeleted"];
                if (null != temp)
                {
                    changes["P1580_7_89"] = temp;
                }
                Modify(id, changes);
            }
            else if (operation == "Recycle")//回收（伪删除）产品
            {
                // ID must be present, since a null value makes Split throw NullReferenceException.
                // It holds '|'-separated inner ids, and empty parts, such as the one after a
                // trailing '|', are skipped.
                string strIDs = context.Request.QueryString["ID"];
                string[] ids = strIDs.Split(new char[] { '|' });
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        Recycle(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recover")//恢复被回收（伪删除）的产品
            {
                // Uses the same id list format as Recycle. Ids are restored one at a time, so a
                // non-numeric part stops the loop after the earlier ones are done.
                string strIDs = context.Request.QueryString["ID"];
                string[] ids = strIDs.Split(new char[] { '|' });
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        Recover(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Delete")//彻底（真实的）删除产品
            {
                // This branch removes the record through Delete, while Recycle only sets the
                // P1580_7_89 flag.
                string strIDs = context.Request.QueryString["ID"];
                string[] ids = strIDs.Split(new char[] { '|' });
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")//获取列表
            {
                string temp = null;

                // Page and PageSize are -1 when absent and are passed on unchanged.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (null != temp)
                {
                    page = Convert.ToInt32(temp);
                }

                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (null != temp)
                {
                    pageSize = Convert.ToInt32(temp);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                re = List(page, pageSize, condition, sort);
            }
                //以guid为条件查找内部id
            else if (operation == "GetInnerIDFromGuid")
            {
                // Here ID carries a guid, not an int, and new Guid throws on missing or malformed
                // text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                re = GetInnerIDFromGuid(guid);
            }
                // 根据描述符查找是否已经存在此描述符
            else if (operation == "IsNoExist")
            {
                // The result is true when a product with this P1580_7_77 value is already stored.
                string No = context.Request.QueryString["No"];
                re = IsNoExist(No);
            }
            else
            {
                throw new Exception("lang_header_param");//异常message指示的是多语言中的key，而非直接是文字
            }
            return re;
        }

        /// <summary>
        /// 由客户端处理文件的分块
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Operation is read from HttpContext.Current, so this needs a live request. UploadFile
            // is the only operation accepted.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadFile")//上传产品附件表示代码
            {
                UploadFile(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #region IProduct 成员

        /// <summary>
        /// 以guid为条件查找内部id
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 通过内部ID查找Guid
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <returns>成功返回Guid,失败返回null</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 根据id获取一条产品记录
        /// </summary>
        /// <param name="id">可以传产品的id(int)，也可以传guid(Guid)</param>
        /// <returns>指定的记录</returns>
        public Dictionary<string, Object> Get(Object id)
        {
            // An int id is resolved to a guid only for the rights check. The data layer gets the
            // id exactly as it was passed.
            if (CheckRight)
            {
                Guid guid;
                if (id is Guid)
                {
                    guid = (Guid)id;
                }
                else
                {
                    guid = Dal.GetGuidFromInnerID(id);
                }

                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        /// <summary>
        /// 增加产品表记录
        /// </summary>
        /// <param name="item">不包含id值</param>
        /// <returns>对应记录的主键guid</returns>
        public Guid  Add(Dictionary<string, Object> item)
        {
            if (CheckRight)
            {
                // Guid.Empty is passed because the new record has no guid yet.
                ValidateRight("Add", Guid.Empty);
            }
            // P1580_7_75 is the returned key. It is generated when absent or blank and parsed when
            // given as text, so the final cast always sees a Guid.
            if (!item.ContainsKey("P1580_7_75") || item["P1580_7_75"].ToString() == string.Empty)
            {
                item["P1580_7_75"] = Guid.NewGuid();
            }
            else if (!(item["P1580_7_75"] is Guid))
            {
                item["P1580_7_75"] = new Guid(item["P1580_7_75"].ToString());
            }

                      //如果是外键
                        if( item.ContainsKey("P1580_7_197") ){
                         // Blank text and the text of Guid.Empty are both stored as DBNull.Value
                         // instead of a Guid. Any other text must parse as a Guid, or new Guid
                         // throws; a value that is already a Guid round-trips through its text.
                         string value =  item["P1580_7_197"].ToString();
                         if( value == string.Empty || value== Guid.Empty.ToString()){
                            item["P1580_7_197"] = DBNull.Value;
                         }
                         else{
                              item["P1580_7_197"] = new Guid(value);
                         }
                        }
            

            // A blank description is stored as database null rather than as an empty string.
            if (item.ContainsKey("P1580_7_88" + this.Lang))
            {
                string temp = Convert.ToString(item["P1580_7_88" + this.Lang]);
                if (String.IsNullOrEmpty(temp))
                {
                    item["P1580_7_88" + this.Lang] = DBNull.Value;
                }
            }

            // A blank file value is stored as database null in the same way.
            if (item.ContainsKey("P1580_7_265"))
            {
                string temp = Convert.ToString(item["P1580_7_265"]);
                if (String.IsNullOrEmpty(temp))
                {
                    item["P1580_7_265"] = DBNull.Value;
                }
            }

            // The dictionary is changed in place before Dal.Add, and the key it was stored under
            // is returned.
            Dal.Add(item);
            return (Guid)item["P1580_7_75"];
        }

        /// <summary>
        /// 修改产品表记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="changes">要修改的字段及值，包括主键</param>
        public void Modify(int id, Dictionary<string, Object> changes)
        {
            if (CheckRight)
            {
                // The int id is resolved to its guid, so the Modify right is checked for this
                // record.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            //如果是外键
            if (changes.ContainsKey("P1580_7_197"))
            {
                string value = changes["P1580_7_197"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1580_7_197"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_7_197"] = new Guid(value);
                }
            }

            // Only the description key for the current Lang is checked. A blank value becomes
            // DBNull.Value, as does a blank file value below.
            if (changes.ContainsKey("P1580_7_88" + this.Lang))
            {
                string temp = Convert.ToString(changes["P1580_7_88" + this.Lang]);
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P1580_7_88" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1580_7_265"))
            {
                string temp = Convert.ToString(changes["P1580_7_265"]);
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P1580_7_265"] = DBNull.Value;
                }
            }

            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除产品表记录
        /// </summary>
        /// <param name="id">主键</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                // The guid is looked up before Dal.Delete, so the Delete right is checked against
                // the record being removed.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            Dal.Delete(id);
        }

        /// <summary>
        /// 回收产品表记录
        /// </summary>
        /// <param name="id">主键</param>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            // This is a soft delete: only P1580_7_89 is set to true through the data layer's
            // Modify. The right checked above is "Recycle", not "Modify".
            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1580_7_89"] = true;
            Dal.Modify(id, changes);
        }
        /// <summary>
        /// 恢复被回收的产品表记录
        /// </summary>
        /// <param name="id">主键</param>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            // Sets P1580_7_89 back to false, reversing Recycle. The IsDeleted form field writes
            // the same key through Modify.
            changes["P1580_7_89"] = false;
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 获取产品表列表
        /// </summary>
        /// <param name="page">第几页，从1开始，（0为取所有）</param>
        /// <param name="pageSize">每页条数，当page等于0时无效</param>
        /// <param name="condition">SQL中的where语句，包含where这个词</param>
        /// <param name="sort">排序方式，比如”ID desc", 包含order by这个词，如果不包含，将自动加上order by前缀</param>
        /// <returns>列表数据</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // Guid.Empty is passed because the list is not tied to one record.
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获取符合查询条件的记录数
        /// </summary>
        /// <param name="condition">带where</param>
        /// <returns>符合条件的记录数</returns>
        public int GetRecordCount(string condition)
        {
            //这个是系统方法，不需要权限检查

            return Dal.GetRecordCount(condition);

        }


          #endregion

        /// <summary>
        /// Looks for a stored product whose P1580_7_77 equals no. Returns true when a row is found
        /// and false when none is.
        /// </summary>
        public bool IsNoExist(string no)
        {
            // Turns off the data layer's own rights check so the lookup runs for any caller. The
            // flag is set on the same object that every other method here reaches through Dal.
            Dal.CheckRight = false;
            // Only page 1 with size 1 is fetched, since one row is enough. Single quotes are
            // doubled so the value stays one string literal; for example, A'B becomes
            // P1580_7_77='A''B'.
            DataTable dt =Dal.List(1, 1, "P1580_7_77='" + no.Replace("'","''") + "'", null);
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 上传产品附件文件
        /// </summary>
        /// <param name="fieldName">上传的字段的名称。如果编辑器中的属性为lang_name="Forms"lang_value="file1"，那么这里就是”file1"</param>
        /// <param name="uploadFile">文件名称（不包含路径信息）。
        /// 如果是服务器端调用，就是参数为真实的本地物理文件名，接口将在文件上传阶段返回文件名
        /// 如果是远程http调用，那么输入参数可为空，在文件上传阶段由接口返回文件名。
        /// </param>
        /// <param name="isLast">服务端内部是否最后一次调用，用户不用考虑此参数，远程http调用也不用考虑此参数</param>
        //注意：必须从接口返回文件的路径信息【文件所在的文件夹就是文件的路径信息】，因为前端候的路径信息可能是相对路径
        public void UploadFile(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // Rights are checked on both calls, the one that chooses the path and the one that
                // records it.
                ValidateRight("UploadFile", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            // The product is chosen by the int ID in the query string, and a missing ID gives 0.
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // First call (isLast false): builds the stored path and returns it through uploadFile.
            // Nothing is written to the record yet.
            if (!isLast)
            {
                // Files go into a file/ folder under the instance's data path, and the folder is
                // created when it is missing.
                string folder = Manager.GetDataPath(InstanceID, Lang) + "file/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                // A missing UploadFileNameBySystem reads as false. When it is true, the name
                // becomes the product id, an underscore, a yyyyMMddHHmmss timestamp and the
                // original extension; for example, id 12 with report.pdf gives folder + "12_" +
                // timestamp + ".pdf". Otherwise the client's name is kept under the folder.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = folder + uploadFile;
                }
            }
            else
            {
                // Second call (isLast true): uploadFile now holds the path from the first call.
                // The previous file path is read before it is replaced.
                Dictionary<string, Object> oldItem = Dal.Get(id);
                string oldFile = oldItem["P1580_7_265"].ToString();
                // The old file is removed only when it differs from the new path ignoring case,
                // starts with "/" and exists on disk. A re-upload to the same path therefore keeps
                // the file just written.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldFile.StartsWith("/")//旧文件是系统上传的文件，而不是用户手写的
                    && File.Exists(Manager.MapPath(oldFile)))//文件确实存在
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                // Only the file key is written, so other product values stay as they were.
                Dictionary<string, Object> changes = new Dictionary<string, object>();
                changes["P1580_7_265"] = uploadFile;
                Dal.Modify(id, changes);
            }
        }

        /// <summary>
        /// Typed view of DalBase as the product data interface. The cast throws
        /// InvalidCastException if DalBase holds another type.
        /// </summary>
        private CalbeRio.UserModule.Dal.IProduct Dal
        {
            get { return (CalbeRio.UserModule.Dal.IProduct)DalBase; }
        }

        #region IObject 成员

        /// <summary>
        /// Explicit IObject implementation that reads and writes the Manager property of this
        /// object.
        /// </summary>
        IManager IObject.Manager
        {
            get { return Manager; }
            set { Manager = value; }
        }

        #endregion
    }
}
