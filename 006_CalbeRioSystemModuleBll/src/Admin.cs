/*
 * Handles administrator accounts: creating, editing, deleting, moving them to and from the recycle
 * bin, listing them and logging them in. ExecuteService reads the Operation query value and the
 * posted form fields into dictionaries keyed by column names, then calls the matching public
 * method. Each public method runs the right check when CheckRight is set, normalises the values,
 * and hands the work to the data object returned by the Dal property. Passwords go through Encrypt
 * on Add, Modify and Login, so a stored hash and a login attempt are hashed the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Xml.XPath;
using CalbeRio;
using CalbeRio.SystemModule.Dal;
using CalbeRio.SystemModule;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// 管理员的业务逻辑类
	/// </summary>
    public class Admin : DbObjectBase, IAdmin
	{
        #region IObject接口

        /// <summary>
        /// 建构子
        /// </summary>
        /// <param name="instanceID">实体ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库名，当创建DAL时有用</param>
        public Admin(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// 执行服务
        /// </summary>
        /// <param name="context">HTTP上下文</param>
        /// <returns>执行结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Only Add (a new Guid) and List (a DataTable) assign a result, so every other
            // operation returns null and reports failure by throwing.
            object o = null;

            // The operation names are compared exactly, so "add" or "ADD" falls through to the
            // final exception.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string tempValue = null;

                // Name, Password and Email are put into the dictionary even when they were not
                // posted, so the key always exists. Add then calls ToString on the password, so a
                // null password value fails there.
                item["P1810_27_283"] =
                    context.Request.Form["Name"];

                item["P1810_27_284"] =
                    context.Request.Form["Password"];

                item["P1810_27_288"] =
                    context.Request.Form["Email"];

                // Optional fields get a key only when the form posts them, so a field that is not
                // posted has no key in the dictionary.
                tempValue = context.Request.Form["RealName"];
                if (tempValue != null)
                {
                    item["P1810_27_285"] =
                        tempValue;
                }

                tempValue = context.Request.Form["QQ"];
                if (tempValue != null)
                {
                    item["P1810_27_286"] =
                        tempValue;
                }

                tempValue = context.Request.Form["MSN"];
                if (tempValue != null)
                {
                    item["P1810_27_287"] =
                        tempValue;
                }

                // CreateTime is kept as the raw posted string here; Add turns it into a DateTime.
                tempValue = context.Request.Form["CreateTime"];
                if (tempValue != null)
                {
                    item["P1810_27_289"] =
                        tempValue;
                }

                tempValue = context.Request.Form["IsDeleted"];
                if (tempValue != null)
                {
                    item["P1810_27_290"] =
                        tempValue;
                }

                tempValue = context.Request.Form["RoleID"];
                if (tempValue != null)
                {
                    item["P1810_27_294"] =
                        tempValue;
                }

                tempValue = context.Request.Form["HasSelfLimitation"];
                if (tempValue != null)
                {
                    item["P1810_27_293"] =
                        tempValue;
                }

                o = Add(item);
            }
            else if (operation == "Modify")
            {
                // The ID here is a single integer inner ID. Convert.ToInt32 turns a missing value
                // into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();

                // Only posted fields become keys, so Dal.Modify gets only the columns to change. A
                // field posted as an empty string still counts as posted.
                string tempValue = null;
                tempValue = context.Request.Form["Name"];
                if (tempValue != null)
                {
                    changes["P1810_27_283"] = tempValue;
                }

                tempValue = context.Request.Form["Password"];
                if (tempValue!= null)
                {
                    changes["P1810_27_284"] = tempValue;
                }

                tempValue = context.Request.Form["RealName"];
                if (tempValue != null)
                {
                    changes["P1810_27_285"] = tempValue;
                }

                tempValue = context.Request.Form["QQ"];
                if (tempValue != null)
                {
                    changes["P1810_27_286"] = tempValue;
                }

                tempValue = context.Request.Form["MSN"];
                if (tempValue != null)
                {
                    changes["P1810_27_287"] = tempValue;
                }

                tempValue = context.Request.Form["Email"];
                if (tempValue != null)
                {
                    changes["P1810_27_288"] = tempValue;
                }

                tempValue = context.Request.Form["CreateTime"];
                if (tempValue != null)
                {
                    changes["P1810_27_289"] = tempValue;
                }

                tempValue = context.Request.Form["IsDeleted"];
                if (tempValue != null)
                {
                    changes["P1810_27_290"] = tempValue;
                }

                tempValue = context.Request.Form["RoleID"];
                if (tempValue != null)
                {
                    changes["P1810_27_294"] = tempValue;
                }

                tempValue = context.Request.Form["HasSelfLimitation"];
                if (tempValue != null)
                {
                    changes["P1810_27_293"] = tempValue;
                }

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // The ID value may hold several inner IDs joined by '|'. For example, "3|7|"
                // deletes 3 and 7, and the empty piece after the last bar is skipped.
                string tempValue = context.Request.QueryString["ID"];
                string[] idArray = tempValue.Split('|');
                for (int i=0;i<idArray.Length;i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
             else if (operation == "Recycle")
            {
                // Uses the same '|' list of inner IDs as Delete, and marks each ID as recycled.
                string tempValue = context.Request.QueryString["ID"];
                string[] idArray = tempValue.Split('|');
                for (int i=0;i<idArray.Length;i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        Recycle(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                // Uses the same '|' list again, and clears the recycled flag on each ID.
                string tempValue = context.Request.QueryString["ID"];
                string[] idArray = tempValue.Split('|');
                for (int i=0;i<idArray.Length;i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        Recover(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string tempValue = null;

                // When Page or PageSize is not given, -1 is passed through. Add uses the same
                // value for its own lookups.
                int page = -1;
                tempValue = context.Request.QueryString["Page"];
                if (tempValue != null)
                {
                    page = Convert.ToInt32(tempValue);
                }

                int pageSize = -1;
                tempValue = context.Request.QueryString["PageSize"];
                if (tempValue != null)
                {
                    pageSize = Convert.ToInt32(tempValue);
                }

                // The condition and sort strings go to the DAL exactly as they were received.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                o = List(page, pageSize, condition, sort);
            }
            else if (operation == "Login")
            {
                string name = context.Request.Form["Name"];
                string password = context.Request.Form["Password"];
                // Convert.ToInt32 turns a missing Minutes value into 0 before it reaches
                // Manager.Login.
                int minutes = Convert.ToInt32(context.Request.Form["Minutes"]);
                string checkCode = context.Request.Form["CheckCode"];

                // A failed login throws from inside Login; success leaves o null.
                Login(name, password, minutes, checkCode);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return o;
        }

        #endregion IObject接口

		#region 管理员操作方法

		/// <summary>
		/// 获得内部ID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
		{
			// Maps a Guid to its inner ID with no right check.
			return Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// 获得GUID
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns>GUID</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 得到管理员的信息
		/// </summary>
		/// <param name="Id">Id</param>
        public Dictionary<string, object> Get(object id)
        {
            // Rights are checked against a record's Guid, so the inner ID is first turned into a
            // Guid. Modify, Delete, Recycle and Recover follow the same pattern.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

		/// <summary>
		/// 添加管理员
		/// </summary>
		/// <param name="item">管理员的属性</param>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // No record exists yet, so the check passes Guid.Empty.
                ValidateRight("Add", Guid.Empty);
            }

            // Rejects a name that is already used. Single quotes are doubled inside the condition,
            // so O'Neil becomes 'O''Neil'. A duplicate returns Guid.Empty instead of throwing, so
            // callers must test for it.
            DataTable dataTable = Dal.List(-1, -1, "P1810_27_283='" + Convert.ToString(item["P1810_27_283"]).Replace("'", "''") + "'", null);
            if (dataTable.Rows.Count > 0)
            {
                return Guid.Empty;
            }

            // The same duplicate test is run for the email column.
            dataTable = Dal.List(-1, -1, "P1810_27_288='" + Convert.ToString(item["P1810_27_288"]).Replace("'", "''") + "'", null);
            if (dataTable.Rows.Count > 0)
            {
                return Guid.Empty;
            }

            // A missing or empty Guid key gets a new Guid; a string value is parsed. The returned
            // Guid always comes from this key.
            if (!item.ContainsKey("P1810_27_281") || item["P1810_27_281"].ToString() == string.Empty)
            {
                item["P1810_27_281"] = Guid.NewGuid();
            }
            else if (!(item["P1810_27_281"] is Guid))
            {
                item["P1810_27_281"] = new Guid(item["P1810_27_281"].ToString());
            }

            if (item.ContainsKey("P1810_27_294"))
            {
                // An empty RoleID is stored as DBNull. Any other non-Guid value is parsed as a
                // Guid and throws if it is malformed.
                string roleId = Convert.ToString(item["P1810_27_294"]);
                if (String.IsNullOrEmpty(roleId))
                {
                    item["P1810_27_294"] = DBNull.Value;
                }
                else if (!(item["P1810_27_294"] is Guid))
                {
                    item["P1810_27_294"] = new Guid(item["P1810_27_294"].ToString());
                }
            }

            if (item.ContainsKey("P1810_27_289"))
            {
                // Convert.ToDateTime parses the posted string and throws if it is not a valid
                // date.
                item["P1810_27_289"] = Convert.ToDateTime(item["P1810_27_289"]);
            }

            // The password is hashed last, just before the insert, so the stored value is always
            // the Encrypt result and never the plain text.
            item["P1810_27_284"] = Encrypt(item["P1810_27_284"].ToString());

            Dal.Add(item);

            return (Guid)item["P1810_27_281"];
        }

		/// <summary>
		/// 修改管理员
		/// </summary>
		/// <param name="changes">管理员的属性</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                // The right check runs before the duplicate checks, so a caller without the right
                // fails before any lookup.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1810_27_283"))
            {
                // This calls the class's own List, so the List right check also runs when
                // CheckRight is set. Only the first matching row is compared, and a match on the
                // record being edited (its P1810_27_282 equals id) is allowed.
                DataTable dataTable = List(-1, -1, "P1810_27_283='" + Convert.ToString(changes["P1810_27_283"]).Replace("'", "''") + "'", null);
                if (dataTable.Rows.Count > 0 && (int)dataTable.Rows[0]["P1810_27_282"] != id)
                {
                    Exception ex = new Exception("lang_user_name_already_exist");
                    // The exception's Data holds the clashing name under the key 1.
                    ex.Data.Add(1, changes["P1810_27_283"]);

                    throw ex;
                }
            }

            if (changes.ContainsKey("P1810_27_288"))
            {
                // Works like the name check, but for the email column.
                DataTable dataTable = List(-1, -1, "P1810_27_288='" + Convert.ToString(changes["P1810_27_288"]).Replace("'", "''") + "'", null);
                if (dataTable.Rows.Count > 0 && (int)dataTable.Rows[0]["P1810_27_282"] != id)
                {
                    Exception ex = new Exception("lang_user_email_already_exist");
                    ex.Data.Add(1, changes["P1810_27_288"]);

                    throw ex;
                }
            }

            if (changes.ContainsKey("P1810_27_294"))
            {
                // Converts the role value the same way Add does: empty becomes DBNull, and a
                // string becomes a Guid.
                string roleId = Convert.ToString(changes["P1810_27_294"]);
                if (String.IsNullOrEmpty(roleId))
                {
                    changes["P1810_27_294"] = DBNull.Value;
                }
                else if (!(changes["P1810_27_294"] is Guid))
                {
                    changes["P1810_27_294"] = new Guid(changes["P1810_27_294"].ToString());
                }
            }

            if (changes.ContainsKey("P1810_27_289"))
            {
                changes["P1810_27_289"] = Convert.ToDateTime(changes["P1810_27_289"]);
            }

            // The password is re-hashed only when it is being changed. A posted empty password is
            // still present, so the hash of the empty string is stored.
            if (changes.ContainsKey("P1810_27_284"))
            {
                changes["P1810_27_284"] = Encrypt(changes["P1810_27_284"].ToString());
            }

            Dal.Modify(id, changes);
        }

		/// <summary>
		/// 删除管理员
		/// </summary>
		/// <param name="Id">Id</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            Dal.Delete(id);
        }

        /// <summary>
        /// 转移到回收站
        /// </summary>
        /// <param name="id">内部id</param>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Recycling only sets the flag column that the IsDeleted form field also writes; the
            // record stays in place.
            item["P1810_27_290"] = true;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// 从回收站恢复
        /// </summary>
        /// <param name="id">内部id</param>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            // Recovering clears the same flag that Recycle sets.
            item["P1810_27_290"] = false;
            Dal.Modify(id, item);
        }

		/// <summary>
		/// 根据指定的页号返回指定条件的管理员
		/// </summary>
		/// <param name="Page">页号</param>
		/// <param name="PageSize">每页显示的数量</param>
		/// <param name="Condition">条件</param>
		/// <param name="Sort">按什么排序</param>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            // Passes through to the DAL after the List right check.
            return Dal.List(page, pageSize, condition, sort);
        }

		/// <summary>
		/// 根据指定的条件返回记录数量
		/// </summary>
		/// <param name="Condition">条件</param>
        public int GetRecordCount(string condition)
        {
            // Counts records with no right check.
            return Dal.GetRecordCount(condition);
        }

		#endregion

        #region 用户管理类自有方法

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="name">用户名</param>
        /// <param name="password">用户密码</param>
        /// <param name="minutes">有效时长（单位：分钟）</param>
        /// <param name="checkCode">检验码</param>
        public void Login(string name, string password, int minutes, string checkCode)
        {
            //检查验证码
            using (IInstanceConfig instanceConfig = (IInstanceConfig)Manager.CreateObject("InstanceConfig", InstanceID, Lang, false))
            {
                // The configuration object is created with right checking off and is disposed when
                // the using block ends.
                Dictionary<string, string> basicSettings = instanceConfig.GetBasicSettings();
                // The check code is verified only when this basic setting is true.
                if (Convert.ToBoolean(basicSettings["P1810_1_402"]))
                {
                    // A missing session code means none was issued or it has already been used.
                    if (HttpContext.Current.Session["CheckCode"] == null)
                    {
                        throw new Exception("lang_check_code_expired");
                    }

                    // The two codes are compared without regard to case, so "aB3" matches "AB3".
                    if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower())
                    {
                        throw new Exception("lang_check_code_not_correct");
                    }

                    // The code is cleared after a successful match, so each issued code can be
                    // used once.
                    HttpContext.Current.Session["CheckCode"] = null;
                }
            }

            //尝试登录
            Dictionary<string, object> item = this.Dal.Login(name, Encrypt(password));
            // A null result means no account matched the name and hashed password.
            if (item == null)
            {
                throw new Exception("lang_admin_cant_login");
            }

            Dictionary<string, string> extendedFields = new Dictionary<string, string>();
            extendedFields["Namespace"] = "CalbeRio.SystemModule";
            // The session ID is the account's Guid, not its integer inner ID.
            extendedFields["ID"] = item["P1810_27_281"].ToString();
            extendedFields["Name"] = name;
            // If the role column is DBNull, ToString gives an empty RoleID.
            extendedFields["RoleID"] = item["P1810_27_294"].ToString();
            extendedFields["HasSelfLimitation"] = item["P1810_27_293"].ToString();
            // IsLocked is always sent as "false".
            extendedFields["IsLocked"] = "false";

            //登录管理员用户
            Manager.Login(extendedFields, minutes);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <returns>密文</returns>
        public string Encrypt(string src)
        {
            // The salt is the second half of the input. For "abcd" the salt is "cd", so MD5 hashes
            // "cdabcd" and the result is returned as Base64. An empty input hashes the empty
            // string.
            MD5 md5 = new MD5CryptoServiceProvider();
            string salt = src.Substring(src.Length / 2);
            string dest = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(salt + src)));
            // Releases the hash object's resources after the hash is computed.
            md5.Clear();
            return dest;
        }

        #endregion

        #region 属性
        /// <summary>
        /// 数据访问对象
        /// </summary>
        private CalbeRio.SystemModule.Dal.IAdmin Dal
        {
            get
            {
                // Casts the base data object to this module's admin interface; every data call
                // goes through it.
                return (CalbeRio.SystemModule.Dal.IAdmin)this.DalBase;
            }
        }

        IManager CalbeRio.IObject.Manager
        {
            get
            {
                // The explicit IObject.Manager forwards both reading and writing to the base
                // class's Manager.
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
