/*
 * Keeps one instance's basic user-module settings in an XML document that is stored as
 * instance.config under that instance's data path, and checks user permissions against privilege
 * records. The constructor loads that file, or creates and saves an empty configuration root when
 * the file is missing. ExecuteService maps form fields onto setting keys, passes them to
 * SetBasicSettings, and then calls Save. SetBasicSettings only edits the in-memory XmlDoc, so
 * changes reach disk only after Save. GetBasicSettings reads the same elements back and fills in
 * defaults. HasRight builds one filter string from the user's roles, units and sub-instance users
 * and asks Privilege for a match.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Xml;
using CalbeRio.SystemModule;

namespace CalbeRio.UserModule.Bll
{
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        /// <summary>
        /// Both the constructor and Save build the file location as the mapped data path plus
        /// "instance.config". The folder is created before the existence check so that the first
        /// Save has somewhere to write. A new file holds only an empty configuration element; every
        /// setting then comes from the defaults in GetBasicSettings until it is set.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            string configPath = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(configPath);

            string fullPath = configPath + "instance.config";
            if (!File.Exists(fullPath))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
            {
                XmlDoc.Load(fullPath);
            }
        }

        /// <summary>
        /// The only operation handled is SetBasicSettings, and it always returns null. Any other
        /// Operation value throws an exception with the message "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "SetBasicSettings")
            {
                // A form field is copied only when the request carries it. A field that is absent
                // leaves its stored element untouched. A field sent as an empty string reaches
                // SetBasicSettings and removes its element.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string tempData = null;

                tempData = context.Request.Form["IsNeedToCheck"];
                if (tempData != null) value["P1580_1_231"] = tempData;
                tempData = context.Request.Form["MobileValidationTimeLimit"];
                if (tempData != null) value["P1580_1_3"] = tempData;
                tempData = context.Request.Form["MobileValidationSMS"];
                if (tempData != null) value["P1580_1_205"] = tempData;
                tempData = context.Request.Form["EmailValidationTimeLimit"];
                if (tempData != null) value["P1580_1_4"] = tempData;
                tempData = context.Request.Form["EmailValidationMailSubject"];
                if (tempData != null) value["P1580_1_203"] = tempData;
                tempData = context.Request.Form["EmailValidationMailContent"];
                if (tempData != null) value["P1580_1_204"] = tempData;
                tempData = context.Request.Form["FindPasswordMailSubject"];
                if (tempData != null) value["P1580_1_229"] = tempData;
                tempData = context.Request.Form["FindPasswordMailContent"];
                if (tempData != null) value["P1580_1_230"] = tempData;
                tempData = context.Request.Form["RechargeNotifyUrl"];
                if (tempData != null) value["P1580_1_198"] = tempData;
                tempData = context.Request.Form["QQConnectAppID"];
                if (tempData != null) value["P1580_1_245"] = tempData;
                tempData = context.Request.Form["QQConnectAppKey"];
                if (tempData != null) value["P1580_1_246"] = tempData;

                // SetBasicSettings changes only XmlDoc, so this Save is what writes the result to
                // instance.config.
                SetBasicSettings(value);

                Save();
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        #region IUserConfig Members

        /// <summary>
        /// Always returns the same eleven keys, whether or not the BasicSettings element exists.
        /// The two time limits default to "1", IsNeedToCheck defaults to "false", and every other
        /// key defaults to an empty string. The "//BasicSettings" query matches the first such
        /// element found anywhere in the document.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            XmlNode BasicSettingsNode = XmlDoc.SelectSingleNode("//BasicSettings");
            // With no BasicSettings element at all, every key gets its default. This is the state
            // of a freshly created file.
            if (BasicSettingsNode == null)
            {
                //设置全部字段默认值
                result["P1580_1_231"] = "false";
                result["P1580_1_3"] = "1";
                result["P1580_1_205"] = string.Empty;
                result["P1580_1_4"] = "1";
                result["P1580_1_203"] = string.Empty;
                result["P1580_1_204"] = string.Empty;
                result["P1580_1_229"] = string.Empty;
                result["P1580_1_230"] = string.Empty;
                result["P1580_1_198"] = string.Empty;
                result["P1580_1_245"] = string.Empty;
                result["P1580_1_246"] = string.Empty;
            }
            else
            {
                // Each child element is looked up on its own, so a partly filled section mixes
                // stored values with defaults. For example, a section holding only
                // EmailValidationTimeLimit=5 returns "5" for P1580_1_4 and "1" for P1580_1_3.
                XmlNode tempNode = null;

                tempNode = BasicSettingsNode.SelectSingleNode("IsNeedToCheck");
                if (tempNode == null) result["P1580_1_231"] = "false";
                else result["P1580_1_231"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("MobileValidationTimeLimit");
                if (tempNode == null) result["P1580_1_3"] = "1";
                else result["P1580_1_3"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("MobileValidationSMS");
                if (tempNode == null) result["P1580_1_205"] = string.Empty;
                else result["P1580_1_205"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationTimeLimit");
                if (tempNode == null) result["P1580_1_4"] = "1";
                else result["P1580_1_4"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationMailSubject");
                if (tempNode == null) result["P1580_1_203"] = string.Empty;
                else result["P1580_1_203"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationMailContent");
                if (tempNode == null) result["P1580_1_204"] = string.Empty;
                else result["P1580_1_204"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("FindPasswordMailSubject");
                if (tempNode == null) result["P1580_1_229"] = string.Empty;
                else result["P1580_1_229"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("FindPasswordMailContent");
                if (tempNode == null) result["P1580_1_230"] = string.Empty;
                else result["P1580_1_230"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("RechargeNotifyUrl");
                if (tempNode == null) result["P1580_1_198"] = string.Empty;
                else result["P1580_1_198"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("QQConnectAppID");
                if (tempNode == null) result["P1580_1_245"] = string.Empty;
                else result["P1580_1_245"] = tempNode.InnerText;
                tempNode = BasicSettingsNode.SelectSingleNode("QQConnectAppKey");
                if (tempNode == null) result["P1580_1_246"] = string.Empty;
                else result["P1580_1_246"] = tempNode.InnerText;
            }

            return result;
        }

        /// <summary>
        /// Only keys present in value are touched, and any other keys in the dictionary are
        /// ignored. For each known key, the matching child element is found or appended. An empty
        /// or null value then removes that element, so the next read falls back to its default; any
        /// other value replaces the element's text. The BasicSettings element is created under the
        /// document root when missing. Nothing is saved here.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode tempNode = null;
            XmlNode BasicSettingsNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (BasicSettingsNode == null) { BasicSettingsNode = XmlDoc.CreateElement("BasicSettings"); XmlDoc.DocumentElement.AppendChild(BasicSettingsNode); }

            if (value.ContainsKey("P1580_1_231"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("IsNeedToCheck");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("IsNeedToCheck"); BasicSettingsNode.AppendChild(tempNode); }
                // When the element was only just created and the value is empty, it is appended
                // and then removed again, so the document ends up as it was.
                if (string.IsNullOrEmpty(value["P1580_1_231"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_231"];
            }
            if (value.ContainsKey("P1580_1_3"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("MobileValidationTimeLimit");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("MobileValidationTimeLimit"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_3"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_3"];
            }
            if (value.ContainsKey("P1580_1_205"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("MobileValidationSMS");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("MobileValidationSMS"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_205"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_205"];
            }
            if (value.ContainsKey("P1580_1_4"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationTimeLimit");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("EmailValidationTimeLimit"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_4"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_4"];
            }
            if (value.ContainsKey("P1580_1_203"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationMailSubject");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("EmailValidationMailSubject"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_203"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_203"];
            }
            if (value.ContainsKey("P1580_1_204"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("EmailValidationMailContent");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("EmailValidationMailContent"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_204"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_204"];
            }
            if (value.ContainsKey("P1580_1_229"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("FindPasswordMailSubject");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("FindPasswordMailSubject"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_229"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_229"];
            }
            if (value.ContainsKey("P1580_1_230"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("FindPasswordMailContent");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("FindPasswordMailContent"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_230"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_230"];
            }
            // RechargeNotifyUrl also keeps a Rewrite rule in step with the stored URL. oldValue is
            // read before the element is overwritten or removed; it stays empty when the element
            // did not exist. The rule is changed only when the new value differs from the old one.
            if (value.ContainsKey("P1580_1_198"))
            {
                string oldValue = string.Empty;
                string newValue = value["P1580_1_198"];
                tempNode = BasicSettingsNode.SelectSingleNode("RechargeNotifyUrl");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("RechargeNotifyUrl"); BasicSettingsNode.AppendChild(tempNode); }
                else oldValue = tempNode.InnerText;
                if (string.IsNullOrEmpty(value["P1580_1_198"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_198"];

                // 重设Rewrite
                if (oldValue != newValue)
                {
                    // 取用户表的CI
                    DataRow[] drs = Manager.Instances.Select("P1810_3_56=" + InstanceID);
                    // Takes the P1810_3_55 value of the first Manager.Instances row whose
                    // P1810_3_56 equals this InstanceID. It is used below both to find rules and
                    // to create them, so such a row must exist.
                    object UserCI = drs[0]["P1810_3_55"];

                    // Rewrite
                    using (IRewrite Rewrite = (IRewrite)Manager.CreateObject("Rewrite", 0, Lang, false))
                    {
                        // 如果原来有值则取消原来的RL
                        if (!string.IsNullOrEmpty(oldValue))
                        {
                            // Finds the rules created for the previous URL by rebuilding their
                            // pattern. Dots are escaped and single quotes are doubled so the
                            // pattern stays inside the quoted literal. For example, an old value
                            // of a.b/c is matched as '^a\.b/c.*$'.
                            DataTable dt = Rewrite.List(-1, -1, "P1810_45_378=" + UserCI + " AND P1810_45_379='User.Money' AND P1810_45_376='^" + oldValue.Replace(".", "\\.").Replace("'", "''") + ".*$'", null);
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Every matching rule is deleted by its P1810_45_375 value, so
                                // duplicate rules for the old URL are all removed.
                                Rewrite.Delete(((int)dr["P1810_45_375"]));
                            }
                        }

                        // 如果设置有新值则增加新的RL
                        if (!string.IsNullOrEmpty(newValue))
                        {
                            // The new rule uses the same "^" + escaped URL + ".*$" pattern that
                            // the deletion branch searches for. That lets a later URL change find
                            // this rule and delete it. Clearing the URL deletes the old rule and
                            // adds none.
                            Dictionary<string, object> rlItem = new Dictionary<string, object>();
                            rlItem["P1810_45_376"] = "^" + newValue.Replace(".", "\\.") + ".*$";
                            rlItem["P1810_45_378"] = UserCI;
                            rlItem["P1810_45_379"] = "User.Money";
                            rlItem["P1810_45_450"] = "OnlineRechargeNotify";
                            rlItem["P1810_45_451"] = Lang;
                            Rewrite.Add(rlItem);
                        }
                    }
                }
            }
            if (value.ContainsKey("P1580_1_245"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("QQConnectAppID");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("QQConnectAppID"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_245"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_245"];
            }
            if (value.ContainsKey("P1580_1_246"))
            {
                tempNode = BasicSettingsNode.SelectSingleNode("QQConnectAppKey");
                if (tempNode == null) { tempNode = XmlDoc.CreateElement("QQConnectAppKey"); BasicSettingsNode.AppendChild(tempNode); }
                if (string.IsNullOrEmpty(value["P1580_1_246"])) BasicSettingsNode.RemoveChild(tempNode);
                else tempNode.InnerText = value["P1580_1_246"];
            }
        }

        #endregion

        #region IInstanceConfig Members

        /// <summary>
        /// 判断用户是否有权限
        /// </summary>
        /// <param name="userData">
        /// 用户数据(Dictionary&lt;string,string&gt;):
        /// Roles: 角色，以|分隔
        /// Products: 单位，以|分隔
        /// SubUser: 子实例用户，以;分隔
        /// </param>
        /// <param name="instanceInnerID">实例</param>
        /// <param name="subInstanceID">子实例</param>
        /// <param name="lang">语言</param>
        /// <param name="objectIDOrName">对象ID或名称</param>
        /// <param name="operationIDOrName">操作ID或名称</param>
        /// <param name="recordID">记录ID，如果不是记录级，调用时指定System.Guid.Empty，不可以指定null，下同</param>
        /// <returns>是否有权限</returns>
        public bool HasRight(object userData, int instanceInnerID, Guid? subInstanceID, string lang, object objectIDOrName, object operationIDOrName, Guid recordID)
        {
            // 对象如果是ID的String
            if (objectIDOrName is Guid && object.Equals(objectIDOrName, Guid.Empty))
            {
                // A Guid.Empty object or operation identifier never grants a right. No query is
                // run in that case.
                return false;
            }

            // 操作如果是ID的String
            if (operationIDOrName is Guid && object.Equals(operationIDOrName, Guid.Empty))
            {
                return false;
            }

            // 检索实例
            DataRow[] dr = Manager.Instances.Select("P1810_3_56=" + instanceInnerID);

            // 如果实例不存在
            if (dr.Length == 0)
            {
                // Only the existence of the instance row is checked here. Its P1810_3_55 value
                // later limits the privilege search to that instance.
                return false;
            }

            // 用户数据必须是Dictionary<string,string>
            if (!(userData is Dictionary<string, string>))
            {
                return false;
            }
            // userDataObj must hold "Roles" and "Products" entries, and also "SubUser" when
            // subInstanceID has a value. Reading a missing key from a Dictionary throws
            // KeyNotFoundException.
            Dictionary<string, string> userDataObj = userData as Dictionary<string, string>;

            // 检索权限
            using (IPrivilege Privilege = (IPrivilege)Manager.CreateObject("Privilege", InstanceID, Lang, false))
            {
                // 拼检索字符串
                string condition = string.Empty;

                // 用户的角色
                string[] roles = userDataObj["Roles"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // Each role becomes an equality test on P1580_10_99, and the tests are joined with
                // OR inside one group. For example, "A|B" gives (P1580_10_99='A' OR
                // P1580_10_99='B'). Empty entries from a doubled or trailing '|' are dropped.
                if (roles.Length > 0)
                {
                    condition += "(";
                    for (int i = 0; i < roles.Length; i++)
                    {
                        if (i > 0)
                        {
                            condition += " OR ";
                        }
                        condition += "P1580_10_99='" + roles[i].Replace("'", "''") + "'";
                    }
                    condition += ")";
                }

                // 用户的单位
                string[] products = userDataObj["Products"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (products.Length > 0)
                {
                    // The unit group is joined to the role group with OR, so matching either a
                    // role or a unit is enough.
                    if (roles.Length > 0)
                    {
                        condition += " OR ";
                    }
                    condition += "(";
                    for (int i = 0; i < products.Length; i++)
                    {
                        if (i > 0)
                        {
                            condition += " OR ";
                        }
                        condition += "P1580_10_101='" + products[i].Replace("'", "''") + "'";
                    }
                    condition += ")";
                }

                // 子实例的用户
                if (subInstanceID.HasValue)
                {
                    string[] subUsers = userDataObj["SubUser"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (subUsers.Length > 0)
                    {
                        if (roles.Length > 0 || products.Length > 0)
                        {
                            condition += " OR ";
                        }
                        condition += "(";
                        for (int i = 0; i < subUsers.Length; i++)
                        {
                            if (i > 0)
                            {
                                condition += " OR ";
                            }
                            // Each ';'-separated SubUser entry is split on '|', and the value
                            // after the first '|' is tested against the same role column. For
                            // example, "x|R1" adds P1580_10_99='R1'. An entry without a '|' throws
                            // IndexOutOfRangeException.
                            condition += "P1580_10_99='" + subUsers[i].Split('|')[1].Replace("'", "''") + "'";
                        }
                        condition += ")";
                    }
                }

                // A user with no roles, no units and no usable sub-instance users has nothing to
                // match against, so access is refused without querying.
                if (condition == string.Empty)
                {
                    return false;
                }

                // 权限的实例
                condition = "(" + condition + ")";
                condition += " AND P1580_10_102=" + dr[0]["P1810_3_55"];
                // 权限的子实例
                if (subInstanceID == null)
                {
                    condition += " AND P1580_10_241 IS NULL";
                }
                else if (subInstanceID != Guid.Empty)
                {
                    condition += " AND P1580_10_241=" + subInstanceID;
                }
                // 权限的对象
                if (objectIDOrName is Guid)
                {
                    condition += " AND P1580_10_104=" + objectIDOrName;
                }
                else
                {
                    condition += " AND P1580_10_106='" + Convert.ToString(objectIDOrName).Replace("'", "''") + "'";
                }
                // 权限的操作
                if (operationIDOrName is Guid)
                {
                    condition += " AND P1580_10_105=" + operationIDOrName;
                }
                else
                {
                    condition += " AND P1580_10_107='" + Convert.ToString(operationIDOrName).Replace("'", "''") + "'";
                }
                // 权限记录的语言
                condition += " AND P1580_10_103='" + Lang + "'";

                // One matching privilege row is enough to grant the right.
                DataTable dt = Privilege.List(1, 1, condition, null);
                if (dt.Rows.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes XmlDoc to the same location the constructor read from, recreating the folder if
        /// it has since been removed.
        /// </summary>
        public void Save()
        {
            string configPath = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(configPath);
            string fullPath = configPath + "instance.config";
            XmlDoc.Save(fullPath);
        }
        #endregion
    }
}
