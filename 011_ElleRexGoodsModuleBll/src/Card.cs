/*
 * Manages card records linked to goods. ExecuteService maps the Operation query value and form
 * fields to Add, Modify, Delete, List or GetInnerIDFromGuid, and each of these can check rights
 * before calling the card data-layer object. Add and Modify encrypt card content with DES before
 * it is stored, and Get and List decrypt it when it is read. Encrypt returns one text value that
 * holds a newly generated key, the IV and the ciphertext, each Base64 encoded, and Decrypt splits
 * that text apart again. Add also normalises the Guid, goods and order-detail identifiers and
 * assigns a default sub-instance for sub-instance users.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using CalbeRio;
using CalbeRio.SystemModule;
using ElleRex.GoodsModule.Dal;
using System.Security.Cryptography;
using System.IO;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// 卡类
    /// </summary>
    public class Card : DbObjectBase, ICard
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例编号</param>
        /// <param name="checkRight">是否需要检查权限</param>
        /// <param name="lang">操作小语种</param>
        public Card(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// 由AliHttpHandler调用，直接执行Ali_Service_Root
        /// </summary>
        /// <param name="context">HTTP请求头信息</param>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string paramValue = null;

                // GoodsID is copied even when the form field is missing, and Add then fails when
                // it converts the value to a Guid.
                item[Lang_Columns.Card.GoodsID] = context.Request.Form["GoodsID"];
                paramValue = context.Request.Form["Name"] as string;
                if (paramValue != null) item[Lang_Columns.Card.Name + Lang] = paramValue;
                paramValue = context.Request.Form["Content"] as string;
                // Content arrives as plain text; Add encrypts it before storage.
                if (paramValue != null) item[Lang_Columns.Card.Content + Lang] = paramValue;
                paramValue = context.Request.Form["OrderDetailID"] as string;
                if (paramValue != null) item[Lang_Columns.Card.OrderDetailID] = paramValue;
                paramValue = context.Request.Form["SubInstanceID"] as string;
                if (paramValue != null) item[Lang_Columns.Card.SubInstanceID] = paramValue;

                // Returns the Guid of the new card.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID becomes 0 and non-numeric text throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string paramValue = null;

                // Only fields that are present are changed; GoodsID cannot be changed through this
                // operation.
                paramValue = context.Request.Form["Name"] as string;
                if (paramValue != null) changes[Lang_Columns.Card.Name + Lang] = paramValue;
                paramValue = context.Request.Form["Content"] as string;
                if (paramValue != null) changes[Lang_Columns.Card.Content + Lang] = paramValue;
                paramValue = context.Request.Form["OrderDetailID"] as string;
                if (paramValue != null) changes[Lang_Columns.Card.OrderDetailID] = paramValue;
                paramValue = context.Request.Form["SubInstanceID"] as string;
                if (paramValue != null) changes[Lang_Columns.Card.SubInstanceID] = paramValue;

                // Modify returns nothing, so result stays null.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID may list several InnerIDs joined by '|'; empty pieces are skipped and each
                // card is deleted in its own call.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|')) //批量删除用“|”符号
                {
                    if (string.IsNullOrEmpty(item)) continue;
                    this.Delete(Convert.ToInt32(item));
                }
            }
            else if (operation == "List")
            {
                string paramValue = null;
                // -1 turns paging off when Page or PageSize is absent.
                int page = -1;
                paramValue = context.Request.QueryString["Page"] as string;
                if (paramValue != null) page = Convert.ToInt32(paramValue);
                int pageSize = -1;
                paramValue = context.Request.QueryString["PageSize"] as string;
                if (paramValue != null) pageSize = Convert.ToInt32(paramValue);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // Throws for a missing or malformed Guid string.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                result = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                // The message is a language resource key.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Casts the base data-access object to the card interface; the cast throws if DalBase is
        /// of another type.
        /// </summary>
        private ElleRex.GoodsModule.Dal.ICard Dal
        {
            get { return (ElleRex.GoodsModule.Dal.ICard)DalBase; }
        }

        /// <summary>
        /// 从Guid转换为InnerID
        /// </summary>
        /// <param name="guid">实例Guid</param>
        /// <returns>实例InnerID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 从InnerID转换为Guid
        /// </summary>
        /// <param name="id">实例InnerID</param>
        /// <returns>实例Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获得指定卡的字段集合，内容已解密。
        /// </summary>
        /// <param name="id">卡InnerID或Guid</param>
        /// <returns>规定了Column、Value的Dictionary</returns>
        public Dictionary<string, object> Get(object id)
        {
            // An InnerID is looked up as a Guid because ValidateRight takes the record Guid.
            if (CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = this.Dal.GetGuidFromInnerID(id);

                this.ValidateRight("Get", guid);
            }
            Dictionary<string, object> item = this.Dal.Get(id);
            // If the record has an entry under the Content column name, it is replaced by its
            // decrypted text; Decrypt returns an empty string when the stored value cannot be
            // split or decrypted.
            if (item.ContainsKey(Lang_Columns.Card.Content))
                item[Lang_Columns.Card.Content] = Decrypt(item[Lang_Columns.Card.Content].ToString());
            return item;
        }

        /// <summary>
        /// 添加一张卡，如果操作成功则返回被添加的Guid。必须的参数：商品
        /// </summary>
        /// <param name="item">规定了Column、Value的Dictionary，必须的Key：商品</param>
        /// <returns>被添加的Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // Adding is checked against Guid.Empty because no record exists yet.
                this.ValidateRight("Add", Guid.Empty);
            }

            //BEGIN:处理迷你字段
            //Guid
            if (item.ContainsKey(Lang_Columns.Card.Guid) == false || item[Lang_Columns.Card.Guid].ToString() == string.Empty)
                item[Lang_Columns.Card.Guid] = Guid.NewGuid();
            else if (item[Lang_Columns.Card.Guid] is Guid == false)
                item[Lang_Columns.Card.Guid] = new Guid(item[Lang_Columns.Card.Guid].ToString());
            //GoodsID
            item[Lang_Columns.Card.GoodsID] = new Guid(item[Lang_Columns.Card.GoodsID].ToString());
            //Name
            if (item.ContainsKey(Lang_Columns.Card.Name + Lang))
            {
                // By here the Guid has been generated or parsed, and GoodsID has been turned into
                // a Guid, which throws when it is missing or malformed; an empty name becomes
                // DBNull.
                string paramValue = Convert.ToString(item[Lang_Columns.Card.Name + Lang]);
                if (string.IsNullOrEmpty(paramValue)) item[Lang_Columns.Card.Name + Lang] = DBNull.Value;
            }
            //Content
            if (item.ContainsKey(Lang_Columns.Card.Content + Lang))
            {
                string paramValue = Convert.ToString(item[Lang_Columns.Card.Content + Lang]);
                // Only non-empty content is encrypted; empty or null content is stored as DBNull.
                if (string.IsNullOrEmpty(paramValue))
                    item[Lang_Columns.Card.Content + Lang] = DBNull.Value;
                else
                    item[Lang_Columns.Card.Content + Lang] = Encrypt(item[Lang_Columns.Card.Content + Lang].ToString());
            }
            //OrderDetailID
            if (item.ContainsKey(Lang_Columns.Card.OrderDetailID))
            {
                // Both an empty string and the text of Guid.Empty mean no order detail and are
                // stored as DBNull; any other text must parse as a Guid.
                string paramValue = item[Lang_Columns.Card.OrderDetailID].ToString();
                if (paramValue == string.Empty || paramValue == Guid.Empty.ToString())
                    item[Lang_Columns.Card.OrderDetailID] = DBNull.Value;
                else
                    item[Lang_Columns.Card.OrderDetailID] = new Guid(paramValue);
            }
            //SubInstanceID
            Dictionary<string, string> user = Manager.User;
            // The sub-instance is assigned only for a present, non-system user on an instance
            // flagged as a sub-instance; a missing instance row makes the [0] index throw.
            if (user != null && user["Namespace"] != Keyword.System.Module
                && Convert.ToBoolean(Manager.Instances.Select(Lang_Columns.Instance.ID + "=" + InstanceID)[0][Lang_Columns.Instance.IsSubInstance]) == true)
            {
                // The user's default sub-instance for this instance, when present, replaces any
                // SubInstanceID the caller sent.
                if (user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID) == false)
                {
                    // The user name and instance ID go into Data under keys 1 and 2, where
                    // handlers can read them.
                    Exception ex = new Exception(Error.NoDefaultSubInstance);
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, InstanceID);
                    throw ex;
                }
                else
                    item[Lang_Columns.Card.SubInstanceID] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
            }
            //END:处理迷你字段

            this.Dal.Add(item);

            // The Guid step above made this a Guid value, so the cast holds.
            return (Guid)item[Lang_Columns.Card.Guid];
        }

        /// <summary>
        /// 修改指定卡的字段。
        /// </summary>
        /// <param name="id">卡InnerID</param>
        /// <param name="changes">规定了Column、Value的Dictionary</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The record's Guid is looked up only when rights are checked.
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            //BEGIN:处理迷你字段
            //Name
            if (changes.ContainsKey(Lang_Columns.Card.Name + Lang))
            {
                string paramValue = Convert.ToString(changes[Lang_Columns.Card.Name + Lang]);
                if (string.IsNullOrEmpty(paramValue)) changes[Lang_Columns.Card.Name + Lang] = DBNull.Value;
            }
            //Content
            if (changes.ContainsKey(Lang_Columns.Card.Content + Lang))
            {
                // New content is encrypted with a fresh key and IV, like in Add; empty content
                // becomes DBNull.
                string paramValue = Convert.ToString(changes[Lang_Columns.Card.Content + Lang]);
                if (string.IsNullOrEmpty(paramValue))
                    changes[Lang_Columns.Card.Content + Lang] = DBNull.Value;
                else
                    changes[Lang_Columns.Card.Content + Lang] = Encrypt(changes[Lang_Columns.Card.Content + Lang].ToString());
            }
            //OrderDetailID
            if (changes.ContainsKey(Lang_Columns.Card.OrderDetailID))
            {
                // Empty or Guid.Empty text clears the order link; other text must parse as a Guid.
                string paramValue = changes[Lang_Columns.Card.OrderDetailID].ToString();
                if (paramValue == string.Empty || paramValue == Guid.Empty.ToString())
                    changes[Lang_Columns.Card.OrderDetailID] = DBNull.Value;
                else
                    changes[Lang_Columns.Card.OrderDetailID] = new Guid(paramValue);
            }
            //END:处理迷你字段

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除指定卡
        /// </summary>
        /// <param name="id">卡InnerID</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            // No sub-instance or content handling is needed to delete.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// 检索记录集
        /// </summary>
        /// <param name="page">页码（从1开始）；关闭分页功能时为-1</param>
        /// <param name="pageSize">每页记录数量；关闭分页功能时为-1</param>
        /// <param name="condition">类T-SQL语法，Where后的搜索条件</param>
        /// <param name="sort">类T-SQL语法，Order By后的排序条件</param>
        /// <returns>记录集</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            // Each row's Content column is decrypted in place in the returned table; the table
            // must have a column of that name.
            DataTable result = this.Dal.List(page, pageSize, condition, sort);
            foreach (DataRow item in result.Rows)
                item[Lang_Columns.Card.Content] = Decrypt(item[Lang_Columns.Card.Content].ToString());
            return result;
        }

        /// <summary>
        /// 获得指定搜索条件的记录总数
        /// </summary>
        /// <param name="condition">类T-SQL语法，Where后的搜索条件</param>
        /// <returns>记录总数</returns>
        public int GetRecordCount(string condition)
        {
            // Counts through the data layer with no rights check here.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Each call creates a new DES provider, which generates its own key and IV, so encrypting
        /// the same text twice gives different output.
        /// </summary>
        private string Encrypt(string src)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream();
            CryptoStream stream2 = new CryptoStream(stream, provider.CreateEncryptor(), CryptoStreamMode.Write);
            // Text is written as UTF-8, and closing the writer flushes the last cipher block into
            // the memory stream before it is read.
            StreamWriter writer = new StreamWriter(stream2, Encoding.UTF8);
            writer.Write(src);
            writer.Close();
            // Output layout is key, '!', IV, '#', ciphertext, all Base64; '=' becomes '$' in the
            // key and '@' in the IV. An 8-byte DES key gives 12 Base64 characters ending in one
            // '=', so the key part ends in '$'.
            string str = Convert.ToBase64String(provider.Key).Replace('=', '$') + '!' + Convert.ToBase64String(provider.IV).Replace('=', '@') + '#' + Convert.ToBase64String(stream.ToArray());
            stream2.Close();
            stream.Close();
            provider.Clear();
            return str;
        }

        private string Decrypt(string src)
        {
            string content = string.Empty;
            try
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                // The key part runs from the start to the first '!'; for a 12-character key part,
                // index is 12.
                int index = src.IndexOf('!');
                byte[] rgbKey = Convert.FromBase64String(src.Substring(0, index).Replace('$', '='));
                int ivEnd = src.IndexOf('#', index + 1);
                // The IV runs from just after '!' up to the first '#' after it, so its length is
                // ivEnd - index - 1, and its '@' padding is restored to '=' before decoding.
                byte[] rgbIV = Convert.FromBase64String(src.Substring(index + 1, (ivEnd - index) - 1).Replace('@', '='));
                // Everything after the '#' is the Base64 ciphertext.
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(src.Substring(ivEnd + 1)));
                CryptoStream stream2 = new CryptoStream(stream, provider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read);
                StreamReader reader = new StreamReader(stream2, Encoding.UTF8);
                // The plaintext is read back as UTF-8, matching Encrypt.
                content = reader.ReadToEnd();
                reader.Close();
                stream2.Close();
                stream.Close();
                provider.Clear();
            }
            catch
            { }
            // Any failure, such as a missing separator, bad Base64 or a wrong key, leaves content
            // as the empty string set at the start.
            return content;
        }
    }
}
