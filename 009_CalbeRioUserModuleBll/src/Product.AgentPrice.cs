/*
 * Stores and manages price records, each keyed by a product guid and a level guid, with add,
 * modify, delete, get and list operations. ExecuteService reads the Operation query value, builds
 * a dictionary of column keys from the request and calls the public methods. Each public method
 * runs ValidateRight first when CheckRight is set, then hands off to the data layer reached
 * through the Dal property. Add fills in and converts the guid-valued keys before the data layer
 * sees them. Records are addressed either by an int inner id or by the product and level pair, and
 * Modify accepts only the pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using CalbeRio;
using CalbeRio.UserModule.Dal.Product;

namespace CalbeRio.UserModule.Bll
{
    public partial class Product
    {
        public class AgentPrice : DbObjectBase, CalbeRio.UserModule.Product.IAgentPrice
        {
            public AgentPrice(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Only Add and List produce a return value, so Modify and Delete return null to the
            /// caller.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                //如果参数可能有多个值，也直接传string就可以了，在方法内部做分解
                //需要生成时间序列的也直接传String，在方法内部做分解

                object re = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")//增加产品-代理商级别价格
                {
                    // Add reads all three values from the form, not the query string. A missing
                    // form field leaves null under its key, and Add cannot convert that null to a
                    // Guid.
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1580_14_93"] = context.Request.Form["ProductID"];
                    item["P1580_14_94"] = context.Request.Form["LevelID"];
                    item["P1580_14_95"] = context.Request.Form["Price"];

                    // No P1580_14_91 entry is set here, so Add generates a new guid for it, and
                    // that guid is what this request returns.
                    re = Add(item);
                }
                else if (operation == "Modify")//修改产品-代理商级别价格
                {
                    // Modify addresses the record by the product and level guids from the query
                    // string. new Guid throws if either value is missing or badly formed.
                    Guid ProductID = new Guid(context.Request.QueryString["ProductID"]);
                    Guid levelID = new Guid(context.Request.QueryString["LevelID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string temp = null;
                    temp = context.Request.Form["Price"];
                    // Only a posted Price is copied, so a request without one passes an empty
                    // changes dictionary to Modify.
                    if (null != temp)
                    {
                        changes["P1580_14_95"] = temp;
                    }

                    Modify(ProductID, levelID, changes);
                }
                else if (operation == "Delete")//删除产品-代理商级别价格
                {
                    // Delete has two forms: a '|'-separated list of int inner ids in ID, or, when
                    // ID is absent, a single product and level guid pair.
                    string js = context.Request.QueryString["ID"];
                    if (js != null)
                    {
                        // For example, ID=4|9| splits into "4", "9" and "", and only 4 and 9 are
                        // deleted. Convert.ToInt32 throws on a part that is not a number, and the
                        // deletes already done stay done.
                        string[] ids = js.Split(new char[] { '|' });
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(ids[i]))
                            {
                                Delete(Convert.ToInt32(ids[i]));
                            }
                        }
                    }
                    else
                    {
                        Guid ProductID = new Guid(context.Request.QueryString["ProductID"]);
                        Guid levelID = new Guid(context.Request.QueryString["LevelID"]);
                        Delete(ProductID, levelID);
                    }
                }
                else if (operation == "List")//获取列表
                {
                    string temp = null;

                    // Page and PageSize default to -1 when absent, and the value is handed on
                    // unchanged for the data layer to read.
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
                else
                {
                    throw new Exception("lang_header_param");//异常message指示的是多语言中的key，而非直接是文字
                }
                return re;
            }

            #region IAgentPrice 成员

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
            /// 根据id获取一条产品-代理商级别价格记录
            /// </summary>
            /// <param name="id">可以传产品-代理商级别价格的id(int)，也可以传guid(Guid)</param>
            /// <returns>指定的记录</returns>
            public Dictionary<string, Object> Get(Object id)
            {
                // The rights check needs a guid, so an int id is first turned into its guid
                // through the data layer. The record is then fetched with the id exactly as it was
                // passed.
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
            /// 增加产品-代理商级别价格表记录
            /// </summary>
            /// <param name="item">不包含id值</param>
            /// <returns>对应记录的主键guid</returns>
            public Guid Add(Dictionary<string, Object> item)
            {
                if (CheckRight)
                {
                    // Guid.Empty is passed because the record does not exist yet, so the Add right
                    // is not tied to one record.
                    ValidateRight("Add", Guid.Empty);
                }
                // The primary key P1580_14_91 is generated when absent or blank, and text is
                // parsed into a Guid. After this step it always holds a Guid, so the cast in the
                // return line succeeds.
                if (!item.ContainsKey("P1580_14_91") || item["P1580_14_91"].ToString() == string.Empty)
                {
                    item["P1580_14_91"] = Guid.NewGuid();
                }
                else if (!(item["P1580_14_91"] is Guid))
                {
                    item["P1580_14_91"] = new Guid(item["P1580_14_91"].ToString());
                }

                          //如果是外键
                if (!(item["P1580_14_93"] is Guid))
                {
                    // Both foreign keys must be present, or the indexer throws
                    // KeyNotFoundException. Each is converted from its text unless it already is a
                    // Guid, and new Guid throws on malformed text.
                    item["P1580_14_93"] = new Guid(item["P1580_14_93"].ToString());
                }
                          //如果是外键
                if (!(item["P1580_14_94"] is Guid))
                {
                    item["P1580_14_94"] = new Guid(item["P1580_14_94"].ToString());
                }
                

                Dal.Add(item);
                // The dictionary passed in is changed in place, so the caller also sees the
                // generated key and the converted guids.
                return (Guid)item["P1580_14_91"];
            }

            /// <summary>
            /// 修改产品-代理商级别价格表记录
            /// </summary>
            /// <param name="ProductID">产品的id</param>
            /// <param name="levelID">级别的id</param>
            /// <param name="changes">要修改的字段及值，包括主键</param>
            public void Modify(Guid ProductID, Guid levelID, Dictionary<string, Object> changes)
            {
                if (CheckRight)
                {
                    // The check uses Guid.Empty because this overload has no single inner id to
                    // resolve into a record guid.
                    ValidateRight("Modify", Guid.Empty);
                }

                Dal.Modify(ProductID, levelID, changes);
            }

            /// <summary>
            /// Rejects every call with NotSupportedException. These records are changed only
            /// through the product and level pair overload above.
            /// </summary>
            public void Modify(int id, Dictionary<string, Object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除产品-代理商级别价格表记录
            /// </summary>
            /// <param name="id">主键</param>
            public void Delete(int id)
            {
                if (CheckRight)
                {
                    // The inner id is resolved to its guid first, so the Delete right is checked
                    // against the record being removed.
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// 删除产品-代理商级别价格表记录
            /// </summary>
            /// <param name="ProductID">产品的id</param>
            /// <param name="levelID">级别的id</param>
            public void Delete(Guid ProductID, Guid levelID)
            {
                if (CheckRight)
                {
                    // Guid.Empty is passed because the product and level pair does not name a
                    // single record guid here.
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(ProductID, levelID);
            }

            /// <summary>
            /// 获取产品-代理商级别价格表列表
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
            /// Typed view of DalBase as the price data interface. The cast throws
            /// InvalidCastException if DalBase holds another type.
            /// </summary>
            private CalbeRio.UserModule.Dal.Product.IAgentPrice Dal
            {
                get { return (CalbeRio.UserModule.Dal.Product.IAgentPrice)DalBase; }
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
}
