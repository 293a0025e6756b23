/*
 * Manages the links between users and roles. Each record pairs a user Guid with a role Guid and
 * has its own Guid key. ExecuteService dispatches Add, Delete and List from the Operation query
 * value. Add normalizes the three Guids before the data layer sees them, Delete removes either by
 * inner IDs or by a user and role pair, and Modify is not supported.
 */
using CalbeRio;
using CalbeRio.UserModule.Dal.User;
using CalbeRio.UserModule.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace CalbeRio.UserModule.Bll
{
    public partial class User
    {
        public class Role : DbObjectBase, CalbeRio.UserModule.User.IRole
        {
            /// <summary>
            /// Typed view of DalBase, used for the pair-based Delete. The generic calls go through
            /// IDalBase.
            /// </summary>
            private CalbeRio.UserModule.Dal.User.IRole Dal
            {
                get
                {
                    return ((CalbeRio.UserModule.Dal.User.IRole)(this.DalBase));
                }
            }

            /// <summary>
            /// Explicit IObject implementation that only forwards to base.Manager.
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

            public Role(int instanceID, String lang, Boolean checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {

            }

            /// <summary>
            /// Add and List set a result and Delete returns null. An unknown Operation throws with
            /// the message lang_header_param.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                String operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<String, object> Item = new Dictionary<String, object>();
                    // UserID and RoleID are added as posted, null included, and Add then parses
                    // them as Guids.
                    Item.Add("P1580_5_59", context.Request.Form["UserID"]);
                    Item.Add("P1580_5_60", context.Request.Form["RoleID"]);

                    result = this.Add(Item);
                }
                else if (operation == "Delete")
                {
                    String tmpstr = context.Request.QueryString["ID"];
                    // When ID is given, the '|'-separated inner IDs are deleted one by one; for
                    // example, "4|9" deletes 4 and 9. Without ID, both UserID and RoleID must be
                    // Guid text and the matching pair is removed.
                    if (tmpstr != null)
                    {
                        String[] IDArray = tmpstr.Split('|');
                        for (int i = 0; i < IDArray.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(IDArray[i]))
                                this.Delete(Convert.ToInt32(IDArray[i]));
                        }
                    }
                    else
                    {
                        Guid userid = new Guid(context.Request.QueryString["UserID"]);
                        Guid roleid = new Guid(context.Request.QueryString["RoleID"]);
                        this.Delete(userid, roleid);
                    }
                }
                else if (operation == "List")
                {
                    String tmp = null;
                    // Page and PageSize default to -1 when absent and are passed on unchanged.
                    int page = -1;
                    if ((tmp = context.Request.QueryString["Page"]) != null)
                        page = Convert.ToInt32(tmp);
                    int pagesize = -1;
                    if ((tmp = context.Request.QueryString["PageSize"]) != null)
                        pagesize = Convert.ToInt32(tmp);
                    String condition = context.Request.QueryString["Condition"];
                    String sort = context.Request.QueryString["Sort"];
                    result = this.List(page, pagesize, condition, sort);
                }
                else
                    throw new Exception("lang_header_param");

                return result;
            }

            public int GetInnerIDFromGuid(Guid guid)
            {
                return ((IDalBase)this.Dal).GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(Object id)
            {
                return ((IDalBase)this.Dal).GetGuidFromInnerID(id);
            }

            /// <summary>
            /// An inner ID is mapped to its Guid before the rights check. A Guid is checked as
            /// given.
            /// </summary>
            public Dictionary<String, object> Get(Object id)
            {
                if (this.CheckRight == true)
                {
                    Guid owner;
                    if (id is Guid)
                        owner = (Guid)id;
                    else
                        owner = ((IDalBase)this.Dal).GetGuidFromInnerID(id);

                    this.ValidateRight("Get", owner);
                }
                return ((IDalBase)this.Dal).Get(id);
            }

            /// <summary>
            /// Mutates the caller's dictionary and returns the record's Guid key.
            /// </summary>
            public Guid Add(Dictionary<String, object> item)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                #region 数据预处理

                // A present P1580_5_57 is always parsed, so an empty string throws
                // FormatException. Only a missing key gets a new Guid.
                if (item.ContainsKey("P1580_5_57"))
                    item["P1580_5_57"] = new Guid(item["P1580_5_57"].ToString());
                else
                    item["P1580_5_57"] = Guid.NewGuid();

                // Both link Guids are required. A missing key throws KeyNotFoundException, and a
                // null value posted from the form throws on ToString.
                if (!(item["P1580_5_59"] is Guid))
                    item["P1580_5_59"] = new Guid(item["P1580_5_59"].ToString());

                if (!(item["P1580_5_60"] is Guid))
                    item["P1580_5_60"] = new Guid(item["P1580_5_60"].ToString());

                #endregion

                ((IDalBase)this.Dal).Add(item);
                return (Guid)item["P1580_5_57"];
            }

            public void Modify(int id, Dictionary<String, object> changes)
            {
                // Links can only be added or deleted; any change attempt throws
                // NotSupportedException.
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (this.CheckRight == true)
                {
                    Guid owner = ((IDalBase)this.Dal).GetGuidFromInnerID(id);

                    this.ValidateRight("Delete", owner);
                }
                ((IDalBase)this.Dal).Delete(id);

            }

            /// <summary>
            /// The rights check uses Guid.Empty as owner. The typed data object removes the link
            /// that matches both Guids.
            /// </summary>
            public void Delete(Guid UserID, Guid RoleID)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("Delete", Guid.Empty);
                }
                this.Dal.Delete(UserID, RoleID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight == true)
                {
                    this.ValidateRight("List", Guid.Empty);
                }
                return ((IDalBase)this.Dal).List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Counts without a rights check.
            /// </summary>
            public int GetRecordCount(String condition)
            {
                return ((IDalBase)this.Dal).GetRecordCount(condition);
            }
        }
    }
}
