/*
 * Business-layer access to role records, passing each call on to a data-layer IRole reached
 * through the Dal property. ExecuteService turns HTTP requests into calls to Add, Modify, Delete,
 * List, GetInnerIDFromGuid and IsNoExist. It reads the Operation and ID values from the query
 * string and the record fields from the form. Get, Add, Modify, Delete and List run ValidateRight
 * first when CheckRight is set. Add and Modify convert the ID and UserID values into Guid or
 * DBNull before storing them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace CalbeRio.UserModule.Bll
{
    public class Role : DbObjectBase, IRole
    {
        public Role(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// The Name field is stored under a key that carries the current language. For example,
        /// with Lang "zh" it becomes P1580_3_55zh. An unknown Operation throws an exception with
        /// the message "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tempData = null;

                tempData = context.Request.Form["ID"];
                if (tempData != null) item["P1580_3_52"] = tempData;
                tempData = context.Request.Form["UserID"];
                if (tempData != null) item["P1580_3_239"] = tempData;
                tempData = context.Request.Form["No"];
                if (tempData != null) item["P1580_3_54"] = tempData;
                tempData = context.Request.Form["Name"];
                if (tempData != null) item["P1580_3_55" + Lang] = tempData;
                tempData = context.Request.Form["IsDefault"];
                if (tempData != null) item["P1580_3_206"] = tempData;

                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Modify takes the record's inner integer ID from the query string. A form field
                // named ID is only another column change.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tempData = null;

                tempData = context.Request.Form["ID"];
                if (tempData != null) changes["P1580_3_52"] = tempData;
                tempData = context.Request.Form["UserID"];
                if (tempData != null) changes["P1580_3_239"] = tempData;
                tempData = context.Request.Form["No"];
                if (tempData != null) changes["P1580_3_54"] = tempData;
                tempData = context.Request.Form["Name"];
                if (tempData != null) changes["P1580_3_55" + Lang] = tempData;
                tempData = context.Request.Form["IsDefault"];
                if (tempData != null) changes["P1580_3_206"] = tempData;

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string ids = context.Request.QueryString["ID"];
                // IDs are separated by '|', and empty pieces are skipped. For example, "3||7"
                // deletes records 3 and 7. Each record is deleted in its own call, so a failure
                // partway through leaves the earlier deletions in place.
                string[] myIDs = ids.Split('|');
                for (int i = 0; i < myIDs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(myIDs[i]))
                    {
                        // Delete
                        Delete(Convert.ToInt32(myIDs[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string tempNum = null;

                // Page and PageSize default to -1 when they are absent from the query string.
                int page = -1;
                tempNum = context.Request.QueryString["Page"];
                if (tempNum != null) page = Convert.ToInt32(tempNum);

                int pageSize = -1;
                tempNum = context.Request.QueryString["PageSize"];
                if (tempNum != null) pageSize = Convert.ToInt32(tempNum);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                // List
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (operation == "IsNoExist")
            {
                // No
                string no = context.Request.QueryString["No"];
                result = IsNoExist(no);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #region IRole Members

        /// <summary>
        /// 通过ID获取InnerID
        /// </summary>
        /// <param name="guid">角色ID</param>
        /// <returns>角色InnerID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 通过InnerID获取GUID
        /// </summary>
        /// <param name="id">角色innerID</param>
        /// <returns>角色GUID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取角色
        /// </summary>
        /// <param name="id">角色id</param>
        /// <returns>角色屬性</returns>
        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight takes a Guid, so an inner ID is first turned into the record's Guid.
            // Only the right check needs the conversion; Dal.Get receives the original id.
            if (CheckRight)
            {
                Guid myID;
                if (id is Guid)
                {
                    myID = (Guid)id;
                }
                else
                {
                    myID = Dal.GetGuidFromInnerID(id);
                }
                ValidateRight("Get", myID);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// 新增角色
        /// </summary>
        /// <param name="item">角色屬性</param>
        /// <returns>角色ID</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // 檢查ID
            if (!item.ContainsKey("P1580_3_52") || item["P1580_3_52"].ToString() == string.Empty)
            {
                item["P1580_3_52"] = Guid.NewGuid();
            }
            else if (!(item["P1580_3_52"] is Guid))
            {
                item["P1580_3_52"] = new Guid(item["P1580_3_52"].ToString());
            }

            // 檢查UserID
            if (item.ContainsKey("P1580_3_239"))
            {
                // An empty UserID or the all-zero Guid string is stored as DBNull. Any other value
                // must parse as a Guid. When the key is absent, the field is left out of the item.
                string userid = item["P1580_3_239"].ToString();
                if (userid == string.Empty || userid == Guid.Empty.ToString())
                {
                    item["P1580_3_239"] = DBNull.Value;
                }
                else
                {
                    item["P1580_3_239"] = new Guid(userid);
                }
            }

            Dal.Add(item);
            return (Guid)item["P1580_3_52"];
        }

        /// <summary>
        /// 修改角色資料
        /// </summary>
        /// <param name="id">角色ID</param>
        /// <param name="changes">角色資料</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // 修改UserID
            if (changes.ContainsKey("P1580_3_239"))
            {
                // Uses the same UserID rule as Add, so sending the all-zero Guid clears the link.
                string userid = changes["P1580_3_239"].ToString();
                if (userid == string.Empty || userid == Guid.Empty.ToString())
                {
                    changes["P1580_3_239"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_3_239"] = new Guid(userid);
                }
            }

            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 刪除角色
        /// </summary>
        /// <param name="id">角色ID</param>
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
        /// 列出角色資料
        /// </summary>
        /// <param name="page">當前頁碼（0-起始）</param>
        /// <param name="pageSize">分頁大小</param>
        /// <param name="condition">條件</param>
        /// <param name="sort">排序</param>
        /// <returns>符合條件的角色列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 返回符合条件的记录数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>记录数</returns>
        public int GetRecordCount(string condition)
        {
            // Runs no right check, unlike List.
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 判断角色编号是否已经存在
        /// </summary>
        /// <param name="no">角色编号</param>
        /// <returns>是否存在</returns>
        public bool IsNoExist(string no)
        {
            // Turns off the data layer's own right check before running the lookup. The flag is
            // set on the shared Dal object and is not set back here.
            Dal.CheckRight = false;
            // The role number is doubled on single quotes and compared with P1580_3_54. Any
            // returned row means the number is already taken.
            DataTable dt = Dal.List(1, 1, "P1580_3_54='" + no.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Casts DalBase from the base class to the role data-layer interface on every access.
        /// </summary>
        private Dal.IRole Dal { get { return (Dal.IRole)DalBase; } }
    }
}
