/*
 * Reads and writes the settings of one site instance, kept in an XML file named instance.config,
 * and the shared calberio.config that holds the global and language settings. The constructor
 * loads instance.config into the inherited XmlDoc, creating and saving an empty one if it is
 * missing. ExecuteService and AliUpload read the Operation query value and send form posts and
 * upload callbacks to the Get/Set and Upload methods. The instance setters change XmlDoc only in
 * memory, so callers follow them with Save, while SetGlobalSettings loads and writes
 * calberio.config itself. The email password, and the connection string when protection is on,
 * pass through Encrypt and Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// 实例、频道配置业务
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig, CalbeRio.IObject
    {
        /// <summary>
        /// Runs after the base constructor has taken instanceID, lang and checkRight. It then fills
        /// XmlDoc from instance.config, the document every instance-level getter, setter and upload
        /// method below works on.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // With no Channels table the constructor returns at once, so no instance.config is
            // loaded and XmlDoc keeps whatever the base class gave it.
            if (Manager.Channels == null)
                return;

            // The filter is built by concatenating the id. For example, instanceID 12 gives
            // "P1810_3_56=12". The first matching row is used, and an id with no matching row
            // makes the [0] index throw.
            DataRow rowInstance = Manager.Channels.Select("P1810_3_56=" + instanceID)[0];
            // The folder comes from the row's P1810_3_55 value and the current Lang, and MapPath
            // turns it into a file system path. The file name is appended by plain concatenation,
            // so that path is expected to end with a separator.
            string path = Manager.MapPath(Manager.GetDataPath(rowInstance["P1810_3_55"], Lang));
            // The folder must exist before File.Exists and before the Save in the else branch,
            // which writes into it.
            Manager.MakeSureFolderExist(path);
            // Save later builds its own path from InstanceID and Lang instead of reusing this row
            // value.
            string fileName = path + "instance.config";
            if (File.Exists(fileName))
            {
                // An existing file replaces the whole content of XmlDoc. A malformed file makes
                // Load throw out of the constructor.
                XmlDoc.Load(fileName);
            }
            else
            {
                // A bare configuration root is created so that the setters can append their
                // sections to DocumentElement. An empty XmlDocument has no DocumentElement to
                // append to.
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                // Writing the new document at once means the next construction for this instance
                // finds the file and loads it.
                Save();
            }
        }
        #region IService 成员
        /// <summary>
        /// Selects a branch by the Operation query value. Each branch copies only the form fields
        /// that were actually posted into a dictionary keyed by P1810 codes, then calls the
        /// matching setter. A field missing from the post leaves the stored element untouched,
        /// while a field posted empty makes the setter delete it.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            // No branch assigns this, so the method returns null for every handled operation.
            object returnValue = null;
            // Operation is read from the query string while the setting values come from the
            // posted form, so both parts of the request must be present.
            string operation = context.Request.QueryString["Operation"];
            #region 配置基本设置
            // The operation names are compared case-sensitively, so "setbasicsettings" falls
            // through to the exception at the end.
            if (operation == "SetBasicSettings")
            {
                // Each form field maps to one key. For example, a post with only Name=Shop and
                // Footer empty produces Name stored as "Shop" and the Footer element removed, with
                // every other basic element unchanged.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string fieldValue = null;
                // Request.Form returns null for a field that was not posted, which is what the
                // null checks below test.
                fieldValue = context.Request.Form["Name"];
                if (fieldValue != null)
                    value["P1810_1_1"] = fieldValue;
                fieldValue = context.Request.Form["Description"];
                if (fieldValue != null)
                    value["P1810_1_2"] = fieldValue;
                fieldValue = context.Request.Form["Notice"];
                if (fieldValue != null)
                    value["P1810_1_3"] = fieldValue;
                fieldValue = context.Request.Form["Footer"];
                if (fieldValue != null)
                    value["P1810_1_4"] = fieldValue;
                fieldValue = context.Request.Form["ICP"];
                if (fieldValue != null)
                    value["P1810_1_5"] = fieldValue;
                fieldValue = context.Request.Form["StatisticsCode"];
                if (fieldValue != null)
                    value["P1810_1_6"] = fieldValue;
                // UploadType, Error404Redirect and ErrorRedirect use keys numbered outside the 1
                // to 10 run of the other fields, so the keys cannot be derived from the field
                // order.
                fieldValue = context.Request.Form["UploadType"];
                if (fieldValue != null)
                    value["P1810_1_53"] = fieldValue;
                fieldValue = context.Request.Form["Error404Redirect"];
                if (fieldValue != null)
                    value["P1810_1_51"] = fieldValue;
                fieldValue = context.Request.Form["ErrorRedirect"];
                if (fieldValue != null)
                    value["P1810_1_52"] = fieldValue;
                fieldValue = context.Request.Form["DisplayCheckCode"];
                if (fieldValue != null)
                    value["P1810_1_402"] = fieldValue;
                fieldValue = context.Request.Form["Logo"];
                if (fieldValue != null)
                    value["P1810_1_7"] = fieldValue;
                fieldValue = context.Request.Form["Link"];
                if (fieldValue != null)
                    value["P1810_1_8"] = fieldValue;
                fieldValue = context.Request.Form["MetaKeywords"];
                if (fieldValue != null)
                    value["P1810_1_9"] = fieldValue;
                fieldValue = context.Request.Form["MetaDescription"];
                if (fieldValue != null)
                    value["P1810_1_10"] = fieldValue;
                // The setter runs first and may be refused by ValidateRight when CheckRight is
                // set. Nothing is saved in that case, because Save comes after it.
                SetBasicSettings(value);
                // Writes instance.config. Without this call the new values would stay only in
                // memory and be lost when the object is discarded.
                Save();
                // Called after the file is written, with the section name "Basic" and this
                // object's language.
                Manager.UpdateSite("Basic", Lang);
                // Clearing the cache last means the site update and the saved file are both done
                // before cached data is thrown away.
                Manager.ClearAllCache();
            }
            #endregion
            #region 配置邮件设置
            else if (operation == "SetEmailSettings")
            {
                // Same pattern for the EmailSettings section. The Password field arrives as plain
                // text and is encrypted inside SetEmailSettings, not here.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string fieldValue = null;
                fieldValue = context.Request.Form["Tool"];
                if (fieldValue != null)
                    value["P1810_1_17"] = fieldValue;
                fieldValue = context.Request.Form["Name"];
                if (fieldValue != null)
                    value["P1810_1_18"] = fieldValue;
                fieldValue = context.Request.Form["Address"];
                if (fieldValue != null)
                    value["P1810_1_19"] = fieldValue;
                fieldValue = context.Request.Form["Account"];
                if (fieldValue != null)
                    value["P1810_1_20"] = fieldValue;
                // An empty posted Password removes the stored password element. To keep the stored
                // value, the field must not be posted at all.
                fieldValue = context.Request.Form["Password"];
                if (fieldValue != null)
                    value["P1810_1_21"] = fieldValue;
                fieldValue = context.Request.Form["Server"];
                if (fieldValue != null)
                    value["P1810_1_22"] = fieldValue;
                fieldValue = context.Request.Form["NeedValidation"];
                if (fieldValue != null)
                    value["P1810_1_23"] = fieldValue;
                // Only the file is written here. Unlike basic settings, email changes trigger no
                // site update or cache clear.
                SetEmailSettings(value);
                Save();
            }
            #endregion
            #region 配置水印设置
            else if (operation == "SetWaterMarkSettings")
            {
                // Watermark values are stored as text exactly as posted. Numbers such as FontSize
                // or Transparency are not parsed at this point.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string fieldValue = null;
                fieldValue = context.Request.Form["Type"];
                if (fieldValue != null)
                    value["P1810_1_36"] = fieldValue;
                fieldValue = context.Request.Form["Image"];
                if (fieldValue != null)
                    value["P1810_1_37"] = fieldValue;
                fieldValue = context.Request.Form["Text"];
                if (fieldValue != null)
                    value["P1810_1_38"] = fieldValue;
                fieldValue = context.Request.Form["FontFamily"];
                if (fieldValue != null)
                    value["P1810_1_39"] = fieldValue;
                // FontSize text such as "12" goes straight into the dictionary. Conversion, if
                // any, is left to whoever reads the setting.
                fieldValue = context.Request.Form["FontSize"];
                if (fieldValue != null)
                    value["P1810_1_40"] = fieldValue;
                fieldValue = context.Request.Form["ForeColor"];
                if (fieldValue != null)
                    value["P1810_1_41"] = fieldValue;
                fieldValue = context.Request.Form["BackColor"];
                if (fieldValue != null)
                    value["P1810_1_42"] = fieldValue;
                fieldValue = context.Request.Form["Bold"];
                if (fieldValue != null)
                    value["P1810_1_43"] = fieldValue;
                fieldValue = context.Request.Form["Italic"];
                if (fieldValue != null)
                    value["P1810_1_44"] = fieldValue;
                fieldValue = context.Request.Form["Position"];
                if (fieldValue != null)
                    value["P1810_1_45"] = fieldValue;
                fieldValue = context.Request.Form["MarginX"];
                if (fieldValue != null)
                    value["P1810_1_46"] = fieldValue;
                fieldValue = context.Request.Form["MarginY"];
                if (fieldValue != null)
                    value["P1810_1_47"] = fieldValue;
                fieldValue = context.Request.Form["Transparency"];
                if (fieldValue != null)
                    value["P1810_1_48"] = fieldValue;
                // As with email, only Save follows the setter. There is no site update or cache
                // clear.
                SetWaterMarkSettings(value);
                Save();
            }
            #endregion
            #region 配置全局设置
            else if (operation == "SetGlobalSettings")
            {
                // These keys target calberio.config rather than instance.config. Several of them
                // rename or delete folders under the web root when their value changes.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string fieldValue = null;
                fieldValue = context.Request.Form["Domain"];
                if (fieldValue != null)
                    value["P1810_1_24"] = fieldValue;
                fieldValue = context.Request.Form["DatabaseProvider"];
                if (fieldValue != null)
                    value["P1810_1_11"] = fieldValue;
                // ProtectConnectionString has to be posted together with ConnectionString for the
                // new string to be encrypted, because SetGlobalSettings decides that only from the
                // value passed in the same call.
                fieldValue = context.Request.Form["ProtectConnectionString"];
                if (fieldValue != null)
                    value["P1810_1_12"] = fieldValue;
                // If ConnectionString is posted empty, SetGlobalSettings throws and
                // calberio.config is not rewritten.
                fieldValue = context.Request.Form["ConnectionString"];
                if (fieldValue != null)
                    value["P1810_1_13"] = fieldValue;
                fieldValue = context.Request.Form["DisableSmartUpdate"];
                if (fieldValue != null)
                    value["P1810_1_371"] = fieldValue;
                fieldValue = context.Request.Form["SpeedUpConnectionString"];
                if (fieldValue != null)
                    value["P1810_1_372"] = fieldValue;
                fieldValue = context.Request.Form["ClearWhiteSpace"];
                if (fieldValue != null)
                    value["P1810_1_32"] = fieldValue;
                fieldValue = context.Request.Form["ClearHtmlComment"];
                if (fieldValue != null)
                    value["P1810_1_31"] = fieldValue;
                fieldValue = context.Request.Form["ClearScriptComment"];
                if (fieldValue != null)
                    value["P1810_1_30"] = fieldValue;
                fieldValue = context.Request.Form["GZipEnabled"];
                if (fieldValue != null)
                    value["P1810_1_14"] = fieldValue;
                fieldValue = context.Request.Form["OnlyAdminCanDebug"];
                if (fieldValue != null)
                    value["P1810_1_33"] = fieldValue;
                fieldValue = context.Request.Form["DisplayTrace"];
                if (fieldValue != null)
                    value["P1810_1_34"] = fieldValue;
                fieldValue = context.Request.Form["ShutDown"];
                if (fieldValue != null)
                    value["P1810_1_15"] = fieldValue;
                fieldValue = context.Request.Form["ShutDownReason"];
                if (fieldValue != null)
                    value["P1810_1_16"] = fieldValue;
                // A changed directory name makes SetGlobalSettings move the old folder, so posting
                // these fields has file system effects beyond the config file.
                fieldValue = context.Request.Form["UserDataDirectory"];
                if (fieldValue != null)
                    value["P1810_1_471"] = fieldValue;
                fieldValue = context.Request.Form["DataDirectory"];
                if (fieldValue != null)
                    value["P1810_1_25"] = fieldValue;
                fieldValue = context.Request.Form["TemplateDirectory"];
                if (fieldValue != null)
                    value["P1810_1_26"] = fieldValue;
                fieldValue = context.Request.Form["CacheDirectory"];
                if (fieldValue != null)
                    value["P1810_1_27"] = fieldValue;
                fieldValue = context.Request.Form["ModuleDirectory"];
                if (fieldValue != null)
                    value["P1810_1_28"] = fieldValue;
                fieldValue = context.Request.Form["CommonDirectory"];
                if (fieldValue != null)
                    value["P1810_1_35"] = fieldValue;
                fieldValue = context.Request.Form["Fake404"];
                if (fieldValue != null)
                    value["P1810_1_54"] = fieldValue;
                fieldValue = context.Request.Form["IIS404"];
                if (fieldValue != null)
                    value["P1810_1_386"] = fieldValue;
                fieldValue = context.Request.Form["GenerateInterval"];
                if (fieldValue != null)
                    value["P1810_1_389"] = fieldValue;
                // SetGlobalSettings saves calberio.config itself, which is why no Save call
                // follows. Save would write the instance path instead.
                SetGlobalSettings(value);
                // The section name "Global" is passed with null in place of Lang.
                Manager.UpdateSite("Global", null);
                // The cache is cleared after the global file and the site update are done, as in
                // the basic branch.
                Manager.ClearAllCache();
            }
            #endregion
            else
            {
                // Any other Operation value, including a missing one, throws an exception with the
                // text lang_header_param.
                throw new Exception("lang_header_param");
            }
            // Reached only by the handled branches, all of which leave returnValue null.
            return returnValue;
        }
        /// <summary>
        /// Routes an upload callback by the Operation query value. uploadFile is passed by
        /// reference so that the chosen method can rewrite the target path before the file is
        /// stored.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Reads the current request through HttpContext.Current, so this needs an active web
            // request.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            #region 修改实例站点Logo图片
            // Each upload operation has its own method, and that method handles both the path
            // rewrite and the final store.
            if (operation == "UploadLogo")
            {
                UploadLogo(fieldName, ref uploadFile, isLast);
            }
            #endregion
            #region 修改实例站点默认主页
            else if (operation == "UploadLink")
            {
                UploadLink(fieldName, ref uploadFile, isLast);
            }
            #endregion
            #region 修改实例水印图片
            else if (operation == "UploadWaterMarkImage")
            {
                UploadWaterMarkImage(fieldName, ref uploadFile, isLast);
            }
            #endregion
            else
            {
                // Unknown upload operations fail the same way as unknown form operations.
                throw new Exception("lang_header_param");
            }
        }
        #endregion
        #region IInstanceConfig 成员
        /// <summary>
        /// Returns the fourteen basic keys on every successful call. Missing XML yields empty
        /// strings, except DisplayCheckCode, which yields "false".
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            // The right is checked before any data is read, and only when the object was built
            // with checkRight true.
            if (CheckRight)
            {
                ValidateRight("GetBasicSettings", Guid.Empty);
            }
            // A new dictionary is built on each call, so changing the result does not touch
            // XmlDoc.
            Dictionary<string,string> returnValue = new Dictionary<string,string>();
            // "//BasicSettings" finds the first such element anywhere in the document, not only
            // directly under the root.
            XmlNode config = XmlDoc.SelectSingleNode("//BasicSettings");
            if (config == null)
            {
                // These section-missing defaults match the per-element defaults below, so a
                // missing section and an empty section give the same result.
                returnValue["P1810_1_1"] = string.Empty;
                returnValue["P1810_1_2"] = string.Empty;
                returnValue["P1810_1_3"] = string.Empty;
                returnValue["P1810_1_4"] = string.Empty;
                returnValue["P1810_1_5"] = string.Empty;
                returnValue["P1810_1_6"] = string.Empty;
                returnValue["P1810_1_53"] = string.Empty;
                returnValue["P1810_1_51"] = string.Empty;
                returnValue["P1810_1_52"] = string.Empty;
                // DisplayCheckCode defaults to "false" rather than an empty string, which lets
                // callers parse it as a boolean even before it was ever set.
                returnValue["P1810_1_402"] = "false";
                returnValue["P1810_1_7"] = string.Empty;
                returnValue["P1810_1_8"] = string.Empty;
                returnValue["P1810_1_9"] = string.Empty;
                returnValue["P1810_1_10"] = string.Empty;
            }
            else
            {
                // One node variable is reused for every lookup. Each lookup replaces the previous
                // result before it is tested.
                XmlNode node = null;
                // A missing child element and a stored empty value both come back as an empty
                // string. The setters never store empty text, so the two cases do not differ on
                // disk.
                node = config.SelectSingleNode("Name");
                if (node == null)
                {
                    returnValue["P1810_1_1"] = string.Empty;
                }
                else
                {
                    // InnerText returns the unescaped text, so markup saved through the setter
                    // comes back as it was entered.
                    returnValue["P1810_1_1"] = node.InnerText;
                }
                node = config.SelectSingleNode("Description");
                if (node == null)
                {
                    returnValue["P1810_1_2"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_2"] = node.InnerText;
                }
                node = config.SelectSingleNode("Notice");
                if (node == null)
                {
                    returnValue["P1810_1_3"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_3"] = node.InnerText;
                }
                node = config.SelectSingleNode("Footer");
                if (node == null)
                {
                    returnValue["P1810_1_4"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_4"] = node.InnerText;
                }
                node = config.SelectSingleNode("ICP");
                if (node == null)
                {
                    returnValue["P1810_1_5"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_5"] = node.InnerText;
                }
                node = config.SelectSingleNode("StatisticsCode");
                if (node == null)
                {
                    returnValue["P1810_1_6"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_6"] = node.InnerText;
                }
                node = config.SelectSingleNode("UploadType");
                if (node == null)
                {
                    returnValue["P1810_1_53"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_53"] = node.InnerText;
                }
                node = config.SelectSingleNode("Error404Redirect");
                if (node == null)
                {
                    returnValue["P1810_1_51"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_51"] = node.InnerText;
                }
                node = config.SelectSingleNode("ErrorRedirect");
                if (node == null)
                {
                    returnValue["P1810_1_52"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_52"] = node.InnerText;
                }
                // If the element holds any text, that text is returned as it stands. Text such as
                // "yes" reaches callers unchanged and is not turned into a boolean.
                node = config.SelectSingleNode("DisplayCheckCode");
                if (node == null)
                {
                    returnValue["P1810_1_402"] = "false";
                }
                else
                {
                    returnValue["P1810_1_402"] = node.InnerText;
                }
                node = config.SelectSingleNode("Logo");
                if (node == null)
                {
                    returnValue["P1810_1_7"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_7"] = node.InnerText;
                }
                node = config.SelectSingleNode("Link");
                if (node == null)
                {
                    returnValue["P1810_1_8"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_8"] = node.InnerText;
                }
                node = config.SelectSingleNode("MetaKeywords");
                if (node == null)
                {
                    returnValue["P1810_1_9"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_9"] = node.InnerText;
                }
                node = config.SelectSingleNode("MetaDescription");
                if (node == null)
                {
                    returnValue["P1810_1_10"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_10"] = node.InnerText;
                }
            }
            // All fourteen keys are present in both branches, so callers can index the result
            // without ContainsKey.
            return returnValue;
        }
        /// <summary>
        /// Applies the keys present in value to the BasicSettings section of XmlDoc. For each key
        /// it finds or creates the named child element, then removes it when the value is null or
        /// empty, or otherwise sets its text. Absent keys and unknown keys are ignored. Nothing is
        /// written to disk until Save is called.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            // The right named "SetBasicSettings" is validated before XmlDoc is touched, so a
            // refused call leaves the document unchanged.
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }
            // node holds the child element for the key being handled, and root is the section
            // found or created below.
            XmlNode node = null, root = XmlDoc.SelectSingleNode("//BasicSettings");
            if (root == null)
            {
                root = XmlDoc.CreateElement("BasicSettings");
                // Appending requires a root element, which the constructor ensures when it creates
                // a new file.
                XmlDoc.DocumentElement.AppendChild(root);
            }
            // For example, a value of "Shop" for P1810_1_1 creates a Name element if there is none
            // and sets its text to "Shop".
            if (value.ContainsKey("P1810_1_1"))
            {
                // Only the first Name child is looked up, so a hand-edited file with duplicate
                // elements has only its first one changed.
                node = root.SelectSingleNode("Name");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Name");
                    root.AppendChild(node);
                }
                // An element just created for an empty value is removed again at once, so the net
                // effect of an empty value is always that no element remains.
                if (string.IsNullOrEmpty(value["P1810_1_1"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    // Setting InnerText replaces any children with a single text node. Characters
                    // such as < and & are escaped when the document is saved.
                    node.InnerText = value["P1810_1_1"];
                }
            }
            if (value.ContainsKey("P1810_1_2"))
            {
                node = root.SelectSingleNode("Description");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Description");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_2"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_2"];
                }
            }
            if (value.ContainsKey("P1810_1_3"))
            {
                node = root.SelectSingleNode("Notice");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Notice");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_3"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_3"];
                }
            }
            if (value.ContainsKey("P1810_1_4"))
            {
                node = root.SelectSingleNode("Footer");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Footer");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_4"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_4"];
                }
            }
            if (value.ContainsKey("P1810_1_5"))
            {
                node = root.SelectSingleNode("ICP");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ICP");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_5"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_5"];
                }
            }
            // StatisticsCode is handled like the other text fields. Its text is escaped on save
            // and read back unchanged through InnerText.
            if (value.ContainsKey("P1810_1_6"))
            {
                node = root.SelectSingleNode("StatisticsCode");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("StatisticsCode");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_6"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_6"];
                }
            } if (value.ContainsKey("P1810_1_53"))
            {
                node = root.SelectSingleNode("UploadType");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("UploadType");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_53"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_53"];
                }
            }
            if (value.ContainsKey("P1810_1_51"))
            {
                node = root.SelectSingleNode("Error404Redirect");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Error404Redirect");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_51"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_51"];
                }
            }
            if (value.ContainsKey("P1810_1_52"))
            {
                node = root.SelectSingleNode("ErrorRedirect");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ErrorRedirect");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_52"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_52"];
                }
            }
            // Any non-empty text is kept as it stands, including "false". Only an empty value
            // removes the element, and the getter then reports "false" by default.
            if (value.ContainsKey("P1810_1_402"))
            {
                node = root.SelectSingleNode("DisplayCheckCode");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DisplayCheckCode");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_402"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_402"];
                }
            }
            // UploadLogo also writes this Logo element, but without the empty-value removal done
            // here.
            if (value.ContainsKey("P1810_1_7"))
            {
                node = root.SelectSingleNode("Logo");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Logo");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_7"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_7"];
                }
            }
            // UploadLink writes the same Link element when an upload finishes.
            if (value.ContainsKey("P1810_1_8"))
            {
                node = root.SelectSingleNode("Link");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Link");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_8"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_8"];
                }
            }
            if (value.ContainsKey("P1810_1_9"))
            {
                node = root.SelectSingleNode("MetaKeywords");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MetaKeywords");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_9"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_9"];
                }
            }
            // MetaDescription is the last basic key. Any key not listed in this method is ignored
            // without an error.
            if (value.ContainsKey("P1810_1_10"))
            {
                node = root.SelectSingleNode("MetaDescription");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MetaDescription");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_10"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_10"];
                }
            }
        }
        /// <summary>
        /// Returns the seven email keys with defaults for missing elements. The stored password is
        /// decrypted before it is returned.
        /// </summary>
        public Dictionary<string, string> GetEmailSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetEmailSettings", Guid.Empty);
            }
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            // The section is looked up anywhere in the document, the same way as BasicSettings.
            XmlNode config = XmlDoc.SelectSingleNode("//EmailSettings");
            if (config == null)
            {
                returnValue["P1810_1_17"] = string.Empty;
                returnValue["P1810_1_18"] = string.Empty;
                returnValue["P1810_1_19"] = string.Empty;
                returnValue["P1810_1_20"] = string.Empty;
                returnValue["P1810_1_21"] = string.Empty;
                returnValue["P1810_1_22"] = string.Empty;
                // NeedValidation defaults to "false" and the other email fields default to empty
                // strings.
                returnValue["P1810_1_23"] = "false";
            }
            else
            {
                XmlNode node = null;
                node = config.SelectSingleNode("Tool");
                if (node == null)
                {
                    returnValue["P1810_1_17"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_17"] = node.InnerText;
                }
                node = config.SelectSingleNode("Name");
                if (node == null)
                {
                    returnValue["P1810_1_18"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_18"] = node.InnerText;
                }
                node = config.SelectSingleNode("Address");
                if (node == null)
                {
                    returnValue["P1810_1_19"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_19"] = node.InnerText;
                }
                node = config.SelectSingleNode("Account");
                if (node == null)
                {
                    returnValue["P1810_1_20"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_20"] = node.InnerText;
                }
                node = config.SelectSingleNode("Password");
                if (node == null)
                {
                    returnValue["P1810_1_21"] = string.Empty;
                }
                else
                {
                    // Decrypt returns an empty string for text it cannot parse or decrypt, so a
                    // damaged stored password reads back as empty instead of throwing.
                    returnValue["P1810_1_21"] = Decrypt(node.InnerText);
                }
                node = config.SelectSingleNode("Server");
                if (node == null)
                {
                    returnValue["P1810_1_22"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_22"] = node.InnerText;
                }
                // NeedValidation shares the "false" default with the section-missing branch above.
                node = config.SelectSingleNode("NeedValidation");
                if (node == null)
                {
                    returnValue["P1810_1_23"] = "false";
                }
                else
                {
                    returnValue["P1810_1_23"] = node.InnerText;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Same find-or-create, remove-on-empty pattern as SetBasicSettings, applied to the
        /// EmailSettings section. The difference is that the password is stored encrypted.
        /// </summary>
        public void SetEmailSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetEmailSettings", Guid.Empty);
            }
            // The section is created under the document root when it does not exist yet.
            XmlNode node = null, root = XmlDoc.SelectSingleNode("//EmailSettings");
            if (root == null)
            {
                root = XmlDoc.CreateElement("EmailSettings");
                XmlDoc.DocumentElement.AppendChild(root);
            }
            if (value.ContainsKey("P1810_1_17"))
            {
                node = root.SelectSingleNode("Tool");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Tool");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_17"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_17"];
                }
            }
            if (value.ContainsKey("P1810_1_18"))
            {
                node = root.SelectSingleNode("Name");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Name");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_18"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_18"];
                }
            }
            if (value.ContainsKey("P1810_1_19"))
            {
                node = root.SelectSingleNode("Address");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Address");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_19"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_19"];
                }
            }
            if (value.ContainsKey("P1810_1_20"))
            {
                node = root.SelectSingleNode("Account");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Account");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_20"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_20"];
                }
            }
            // An empty password value removes the element, and GetEmailSettings then returns an
            // empty string for it.
            if (value.ContainsKey("P1810_1_21"))
            {
                node = root.SelectSingleNode("Password");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Password");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_21"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    // Each call to Encrypt makes a new key and IV, so saving the same password
                    // twice stores different text.
                    node.InnerText = Encrypt(value["P1810_1_21"]);
                }
            }
            if (value.ContainsKey("P1810_1_22"))
            {
                node = root.SelectSingleNode("Server");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Server");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_22"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_22"];
                }
            }
            // NeedValidation text is stored as given. The getter does not parse it.
            if (value.ContainsKey("P1810_1_23"))
            {
                node = root.SelectSingleNode("NeedValidation");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("NeedValidation");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_23"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_23"];
                }
            }
        }
        /// <summary>
        /// Returns the thirteen watermark keys. Missing elements fall back to the defaults Text
        /// type, Arial, size 10, #000000, TopLeft, margins 0 and transparency 0.5.
        /// </summary>
        public Dictionary<string, string> GetWaterMarkSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetWaterMarkSettings", Guid.Empty);
            }
            Dictionary<string, string> returnValue = new Dictionary<string,string>();
            // Unlike the basic and email getters, the section variable here is named root, but the
            // lookup works the same way.
            XmlNode root = XmlDoc.SelectSingleNode("//WaterMarkSettings");
            if (root == null)
            {
                // These defaults are repeated per element below, so a missing section and a
                // missing element give the same value.
                returnValue["P1810_1_36"] = "Text";
                returnValue["P1810_1_37"] = string.Empty;
                returnValue["P1810_1_38"] = string.Empty;
                returnValue["P1810_1_39"] = "Arial";
                returnValue["P1810_1_40"] = "10";
                returnValue["P1810_1_41"] = "#000000";
                returnValue["P1810_1_42"] = string.Empty;
                returnValue["P1810_1_43"] = "false";
                returnValue["P1810_1_44"] = "false";
                returnValue["P1810_1_45"] = "TopLeft";
                returnValue["P1810_1_46"] = "0";
                returnValue["P1810_1_47"] = "0";
                returnValue["P1810_1_48"] = "0.5";
            }
            else
            {
                XmlNode node = null;
                // Type falls back to "Text" when no element exists.
                node = root.SelectSingleNode("Type");
                if (node == null)
                {
                    returnValue["P1810_1_36"] = "Text";
                }
                else
                {
                    returnValue["P1810_1_36"] = node.InnerText;
                }
                node = root.SelectSingleNode("Image");
                if (node == null)
                {
                    returnValue["P1810_1_37"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_37"] = node.InnerText;
                }
                node = root.SelectSingleNode("Text");
                if (node == null)
                {
                    returnValue["P1810_1_38"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_38"] = node.InnerText;
                }
                node = root.SelectSingleNode("FontFamily");
                if (node == null)
                {
                    returnValue["P1810_1_39"] = "Arial";
                }
                else
                {
                    returnValue["P1810_1_39"] = node.InnerText;
                }
                node = root.SelectSingleNode("FontSize");
                if (node == null)
                {
                    returnValue["P1810_1_40"] = "10";
                }
                else
                {
                    returnValue["P1810_1_40"] = node.InnerText;
                }
                node = root.SelectSingleNode("ForeColor");
                if (node == null)
                {
                    returnValue["P1810_1_41"] = "#000000";
                }
                else
                {
                    returnValue["P1810_1_41"] = node.InnerText;
                }
                node = root.SelectSingleNode("BackColor");
                if (node == null)
                {
                    returnValue["P1810_1_42"] = string.Empty;
                }
                else
                {
                    returnValue["P1810_1_42"] = node.InnerText;
                }
                node = root.SelectSingleNode("Bold");
                if (node == null)
                {
                    returnValue["P1810_1_43"] = "false";
                }
                else
                {
                    returnValue["P1810_1_43"] = node.InnerText;
                }
                node = root.SelectSingleNode("Italic");
                if (node == null)
                {
                    returnValue["P1810_1_44"] = "false";
                }
                else
                {
                    returnValue["P1810_1_44"] = node.InnerText;
                }
                node = root.SelectSingleNode("Position");
                if (node == null)
                {
                    returnValue["P1810_1_45"] = "TopLeft";
                }
                else
                {
                    returnValue["P1810_1_45"] = node.InnerText;
                }
                node = root.SelectSingleNode("MarginX");
                if (node == null)
                {
                    returnValue["P1810_1_46"] = "0";
                }
                else
                {
                    returnValue["P1810_1_46"] = node.InnerText;
                }
                node = root.SelectSingleNode("MarginY");
                if (node == null)
                {
                    returnValue["P1810_1_47"] = "0";
                }
                else
                {
                    returnValue["P1810_1_47"] = node.InnerText;
                }
                // Transparency is returned as the string "0.5" by default, so callers parse it
                // themselves.
                node = root.SelectSingleNode("Transparency");
                if (node == null)
                {
                    returnValue["P1810_1_48"] = "0.5";
                }
                else
                {
                    returnValue["P1810_1_48"] = node.InnerText;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Same pattern as the other setters, applied to WaterMarkSettings. For example, an empty
        /// FontFamily removes its element, and GetWaterMarkSettings then reports "Arial" again.
        /// </summary>
        public void SetWaterMarkSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetWaterMarkSettings", Guid.Empty);
            }
            // UploadWaterMarkImage creates this section in the same way when it stores an image
            // path.
            XmlNode node = null, root = XmlDoc.SelectSingleNode("//WaterMarkSettings");
            if (root == null)
            {
                root = XmlDoc.CreateElement("WaterMarkSettings");
                XmlDoc.DocumentElement.AppendChild(root);
            }
            // Type text is stored without checking it against any list of known types.
            if (value.ContainsKey("P1810_1_36"))
            {
                node = root.SelectSingleNode("Type");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Type");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_36"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_36"];
                }
            }
            if (value.ContainsKey("P1810_1_37"))
            {
                node = root.SelectSingleNode("Image");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Image");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_37"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_37"];
                }
            }
            if (value.ContainsKey("P1810_1_38"))
            {
                node = root.SelectSingleNode("Text");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Text");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_38"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_38"];
                }
            }
            if (value.ContainsKey("P1810_1_39"))
            {
                node = root.SelectSingleNode("FontFamily");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("FontFamily");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_39"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_39"];
                }
            }
            // FontSize is stored as text. A value such as "abc" is accepted here.
            if (value.ContainsKey("P1810_1_40"))
            {
                node = root.SelectSingleNode("FontSize");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("FontSize");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_40"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_40"];
                }
            }
            // ForeColor is stored as given, so the getter returns the text exactly as entered.
            if (value.ContainsKey("P1810_1_41"))
            {
                node = root.SelectSingleNode("ForeColor");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ForeColor");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_41"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_41"];
                }
            }
            if (value.ContainsKey("P1810_1_42"))
            {
                node = root.SelectSingleNode("BackColor");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("BackColor");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_42"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_42"];
                }
            }
            if (value.ContainsKey("P1810_1_43"))
            {
                node = root.SelectSingleNode("Bold");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Bold");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_43"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_43"];
                }
            }
            if (value.ContainsKey("P1810_1_44"))
            {
                node = root.SelectSingleNode("Italic");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Italic");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_44"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_44"];
                }
            }
            if (value.ContainsKey("P1810_1_45"))
            {
                node = root.SelectSingleNode("Position");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Position");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_45"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_45"];
                }
            }
            if (value.ContainsKey("P1810_1_46"))
            {
                node = root.SelectSingleNode("MarginX");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MarginX");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_46"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_46"];
                }
            }
            if (value.ContainsKey("P1810_1_47"))
            {
                node = root.SelectSingleNode("MarginY");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MarginY");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_47"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_47"];
                }
            }
            if (value.ContainsKey("P1810_1_48"))
            {
                node = root.SelectSingleNode("Transparency");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Transparency");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_48"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_48"];
                }
            }
        }
        /// <summary>
        /// Reads the GlobalSettings section of calberio.config at the web root and returns 24 keys.
        /// Version, ConnectionString and the section itself are required, and the other keys fall
        /// back to defaults. The file is loaded into XmlDoc, replacing the instance document for
        /// the rest of this object's use.
        /// </summary>
        public Dictionary<string, string> GetGlobalSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetGlobalSettings", Guid.Empty);
            }
            // The config path is the web root path plus the fixed file name, mapped to a file
            // system path.
            string configFile = Manager.MapPath(Manager.GetWebPath() + "calberio.config");
            // A missing file throws with the text lang_calberio_config_not_exist before XmlDoc is
            // touched.
            if (!File.Exists(configFile))
            {
                throw new Exception("lang_calberio_config_not_exist");
            }
            Dictionary<string, string> returnValue = new Dictionary<string,string>();
            // From here on XmlDoc holds calberio.config. Instance getters or a Save call made
            // later on this object would work on this content, not on instance.config.
            XmlDoc.Load(configFile);
            // A missing GlobalSettings section is an error here, whereas SetGlobalSettings creates
            // it.
            XmlNode root = XmlDoc.SelectSingleNode("//GlobalSettings");
            if (root == null)
            {
                throw new Exception("lang_calberio_config_not_correct");
            }
            XmlNode node = null;
            // Version is required. Its absence throws, which stops reading before any of the keys
            // below.
            node = root.SelectSingleNode("Version");
            if (node == null)
            {
                throw new Exception("lang_calberio_config_must_have_version");
            }
            // The stored version text is decrypted, and text that Decrypt cannot read becomes an
            // empty string. SetGlobalSettings never writes this key.
            returnValue["P1810_1_29"] = Decrypt(node.InnerText);
            // ProtectConnectionString is read before ConnectionString because its value decides
            // whether the connection string must be decrypted.
            node = root.SelectSingleNode("ProtectConnectionString");
            if (node == null)
            {
                returnValue["P1810_1_12"] = "false";

            }
            else
            {
                returnValue["P1810_1_12"] = node.InnerText;
            }
            // ConnectionString is required. Its absence throws
            // lang_calberio_config_must_have_connection_string.
            node = root.SelectSingleNode("ConnectionString");
            if (node == null)
            {
                throw new Exception("lang_calberio_config_must_have_connection_string");
            }
            else
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other stored
                // text throws a FormatException here.
                if (Convert.ToBoolean(returnValue["P1810_1_12"]))
                {
                    returnValue["P1810_1_13"] = Decrypt(node.InnerText);
                }
                else
                {
                    returnValue["P1810_1_13"] = node.InnerText;
                }
            }
            node = root.SelectSingleNode("DisableSmartUpdate");
            if (node == null)
            {
                returnValue["P1810_1_371"] = "false";

            }
            else
            {
                returnValue["P1810_1_371"] = node.InnerText;
            }
            node = root.SelectSingleNode("SpeedUpConnectionString");
            if (node == null)
            {
                returnValue["P1810_1_372"] = string.Empty;

            }
            else
            {
                returnValue["P1810_1_372"] = node.InnerText;
            }
            // A stored Domain is returned as it stands. Only a missing element triggers the
            // default built from the current request.
            node = root.SelectSingleNode("Domain");
            if (node == null)
            {
                returnValue["P1810_1_24"] = "http://" + HttpContext.Current.Request.Url.Host + (HttpContext.Current.Request.Url.IsDefaultPort ? "/" : (":" + HttpContext.Current.Request.Url.Port + "/"));
            }
            else
            {
                returnValue["P1810_1_24"] = node.InnerText;
            }
            // DatabaseProvider defaults to "OleDb" when not stored.
            node = root.SelectSingleNode("DatabaseProvider");
            if (node == null)
            {
                returnValue["P1810_1_11"] = "OleDb";
            }
            else
            {
                returnValue["P1810_1_11"] = node.InnerText;
            }
            // The four cleanup and compression flags default to "true". SetGlobalSettings stores
            // them only when they are false, so an absent element means true.
            node = root.SelectSingleNode("ClearWhiteSpace");
            if (node == null)
            {
                returnValue["P1810_1_32"] = "true";
            }
            else
            {
                returnValue["P1810_1_32"] = node.InnerText;
            }
            node = root.SelectSingleNode("ClearHtmlComment");
            if (node == null)
            {
                returnValue["P1810_1_31"] = "true";
            }
            else
            {
                returnValue["P1810_1_31"] = node.InnerText;
            }
            node = root.SelectSingleNode("ClearScriptComment");
            if (node == null)
            {
                returnValue["P1810_1_30"] = "true";
            }
            else
            {
                returnValue["P1810_1_30"] = node.InnerText;
            }
            // GZipEnabled follows the same default-true rule as the three clear flags above.
            node= root.SelectSingleNode("GZipEnabled");
            if (node == null)
            {
                returnValue["P1810_1_14"] ="true";
            }
            else
            {
                returnValue["P1810_1_14"] = node.InnerText;
            }
            // OnlyAdminCanDebug, DisplayTrace, ShutDown, Fake404 and IIS404 default to "false".
            // SetGlobalSettings keeps their elements only when they are true.
            node = root.SelectSingleNode("OnlyAdminCanDebug");
            if (node == null)
            {
                returnValue["P1810_1_33"] = "false";
            }
            else
            {
                returnValue["P1810_1_33"] = node.InnerText;
            }
            node = root.SelectSingleNode("DisplayTrace");
            if (node == null)
            {
                returnValue["P1810_1_34"] = "false";
            }
            else
            {
                returnValue["P1810_1_34"] = node.InnerText;
            }
            // The ShutDown flag and ShutDownReason are read independently, so a reason can be
            // stored while the flag is false.
            node = root.SelectSingleNode("ShutDown");
            if (node == null)
            {
                returnValue["P1810_1_15"] = "false";
            }
            else
            {
                returnValue["P1810_1_15"] = node.InnerText;
            }
            node = root.SelectSingleNode("ShutDownReason");
            if (node == null)
            {
                returnValue["P1810_1_16"] = string.Empty;
            }
            else
            {
                returnValue["P1810_1_16"] = node.InnerText;
            }
            // The directory names default to fixed folder names under the web root when their
            // elements are absent.
            node = root.SelectSingleNode("UserDataDirectory");
            if (node == null)
            {
                returnValue["P1810_1_471"] = "ud";
            }
            else
            {
                returnValue["P1810_1_471"] = node.InnerText;
            }
            // DataDirectory defaults to "data". SetGlobalSettings moves the folder when this name
            // changes.
            node = root.SelectSingleNode("DataDirectory");
            if (node == null)
            {
                returnValue["P1810_1_25"] = "data";
            }
            else
            {
                returnValue["P1810_1_25"] = node.InnerText;
            }
            node = root.SelectSingleNode("TemplateDirectory");
            if (node == null)
            {
                returnValue["P1810_1_26"] = "template";
            }
            else
            {
                returnValue["P1810_1_26"] = node.InnerText;
            }
            node = root.SelectSingleNode("CacheDirectory");
            if (node == null)
            {
                returnValue["P1810_1_27"] = "cache";
            }
            else
            {
                returnValue["P1810_1_27"] = node.InnerText;
            }
            node = root.SelectSingleNode("ModuleDirectory");
            if (node == null)
            {
                returnValue["P1810_1_28"] = "module";
            }
            else
            {
                returnValue["P1810_1_28"] = node.InnerText;
            }
            node = root.SelectSingleNode("CommonDirectory");
            if (node == null)
            {
                returnValue["P1810_1_35"] = "common";
            }
            else
            {
                returnValue["P1810_1_35"] = node.InnerText;
            }
             node = root.SelectSingleNode("Fake404");
             if (node == null)
             {
                 returnValue["P1810_1_54"] = "false";
             }
             else
             {
                 returnValue["P1810_1_54"] = node.InnerText;
             }
             node = root.SelectSingleNode("IIS404");
             if (node == null)
             {
                 returnValue["P1810_1_386"] = "false";
             }
             else
             {
                 returnValue["P1810_1_386"] = node.InnerText;
             }
             // GenerateInterval defaults to the string "5" and is not parsed here.
             node = root.SelectSingleNode("GenerateInterval");
             if (node == null)
             {
                 returnValue["P1810_1_389"] = "5";
             }
             else
             {
                 returnValue["P1810_1_389"] = node.InnerText;
             }
             // The result holds 24 keys. P1810_1_29 comes from Version, and the others mirror the
             // keys SetGlobalSettings accepts.
             return returnValue;
        }
        /// <summary>
        /// Applies the keys present in value to the GlobalSettings section of calberio.config and
        /// then saves the file. Boolean flags are stored only when they differ from the getter's
        /// default. Changed directory names move or delete the old folder under the web root.
        /// Nothing is written if an exception occurs before the final save.
        /// </summary>
        public void SetGlobalSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetGlobalSettings", Guid.Empty);
            }
            // The same path as GetGlobalSettings. The file must already exist, and this method
            // never creates it.
            string configFile = Manager.MapPath(Manager.GetWebPath() + "calberio.config");
            if (!File.Exists(configFile))
            {
                throw new Exception("lang_calberio_config_not_exist");
            }
            // The file is reloaded from disk, so edits to the instance document left in XmlDoc are
            // dropped, and the changes apply to the current file content.
            XmlDoc.Load(configFile);
            // As in the getter, the first GlobalSettings element anywhere in the file is used.
            XmlNode node = null, root = XmlDoc.SelectSingleNode("//GlobalSettings");
            if (root == null)
            {
                // A file without the section gets one appended under its root, which the getter
                // would otherwise reject.
                root = XmlDoc.CreateElement("GlobalSettings");
                XmlDoc.DocumentElement.AppendChild(root);
            }
            // protect reflects only the value passed in this call. When P1810_1_12 is absent or
            // empty it stays false, and the connection string below is stored as given.
            bool protect = false;
            // This key has to be handled before P1810_1_13, because the connection string branch
            // reads protect.
            if (value.ContainsKey("P1810_1_12"))
            {
                node = root.SelectSingleNode("ProtectConnectionString");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ProtectConnectionString");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_12"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_12"];
                    // Non-boolean text throws a FormatException after it has already been put into
                    // the in-memory element. The file is not saved in that case.
                    protect = Convert.ToBoolean(node.InnerText);
                }
            }
            // ConnectionString is required whenever its key is passed. This check comes before any
            // directory branch, so the exception below happens before any folder is moved.
            if (value.ContainsKey("P1810_1_13"))
            {
                node = root.SelectSingleNode("ConnectionString");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ConnectionString");
                    root.AppendChild(node);
                }
                // An empty connection string throws lang_connection_string_must_set, and
                // calberio.config is left as it was on disk.
                if (string.IsNullOrEmpty(value["P1810_1_13"]))
                {
                    throw new Exception("lang_connection_string_must_set");
                }
                else
                {
                    // For example, with P1810_1_12 "true" in the same call, the string is stored
                    // in the Encrypt format key!iv#data, and GetGlobalSettings decrypts it again.
                    if (protect)
                    {
                        node.InnerText = Encrypt(value["P1810_1_13"]);
                    }
                    else
                    {
                        node.InnerText = value["P1810_1_13"];
                    }
                }
            }
            // DisableSmartUpdate is kept only when it is true.
            if (value.ContainsKey("P1810_1_371"))
            {
                node = root.SelectSingleNode("DisableSmartUpdate");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DisableSmartUpdate");
                    root.AppendChild(node);
                }
                // "false" or an empty value removes the element, so a stored element always means
                // true. Text that is not a boolean throws a FormatException.
                if (string.IsNullOrEmpty(value["P1810_1_371"]) || !Convert.ToBoolean(value["P1810_1_371"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_371"];
                }
            }
            if (value.ContainsKey("P1810_1_372"))
            {
                node = root.SelectSingleNode("SpeedUpConnectionString");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("SpeedUpConnectionString");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_372"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_372"];
                }
            }
            if (value.ContainsKey("P1810_1_24"))
            {
                node = root.SelectSingleNode("Domain");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Domain");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_24"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_24"];
                }
            }
            if (value.ContainsKey("P1810_1_11"))
            {
                node = root.SelectSingleNode("DatabaseProvider");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DatabaseProvider");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_11"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_11"];
                }
            }
            // The clear and GZip flags use the opposite rule and are kept only when false.
            if (value.ContainsKey("P1810_1_32"))
            {
                node = root.SelectSingleNode("ClearWhiteSpace");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ClearWhiteSpace");
                    root.AppendChild(node);
                }
                // For example, "true" removes ClearWhiteSpace and GetGlobalSettings then reports
                // the default "true", while "false" is stored as the text "false".
                if (string.IsNullOrEmpty(value["P1810_1_32"]) || Convert.ToBoolean(value["P1810_1_32"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_32"];
                }
            }
            if (value.ContainsKey("P1810_1_31"))
            {
                node = root.SelectSingleNode("ClearHtmlComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ClearHtmlComment");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_31"]) || Convert.ToBoolean(value["P1810_1_31"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_31"];
                }
            }
            if (value.ContainsKey("P1810_1_30"))
            {
                node = root.SelectSingleNode("ClearScriptComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ClearScriptComment");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_30"]) || Convert.ToBoolean(value["P1810_1_30"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_30"];
                }
            }
            if (value.ContainsKey("P1810_1_14"))
            {
                node = root.SelectSingleNode("GZipEnabled");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("GZipEnabled");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_14"]) || Convert.ToBoolean(value["P1810_1_14"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_14"];
                }
            }
            // OnlyAdminCanDebug, DisplayTrace, ShutDown, Fake404 and IIS404 below all use the
            // keep-only-when-true rule.
            if (value.ContainsKey("P1810_1_33"))
            {
                node = root.SelectSingleNode("OnlyAdminCanDebug");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("OnlyAdminCanDebug");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_33"]) || !Convert.ToBoolean(value["P1810_1_33"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_33"];
                }
            }
            if (value.ContainsKey("P1810_1_34"))
            {
                node = root.SelectSingleNode("DisplayTrace");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DisplayTrace");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_34"]) || !Convert.ToBoolean(value["P1810_1_34"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_34"];
                }
            }
            if (value.ContainsKey("P1810_1_15"))
            {
                node = root.SelectSingleNode("ShutDown");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ShutDown");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_15"]) || !Convert.ToBoolean(value["P1810_1_15"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_15"];
                }
            }
            // ShutDownReason is plain text and is removed when empty, whatever the ShutDown flag
            // is.
            if (value.ContainsKey("P1810_1_16"))
            {
                node = root.SelectSingleNode("ShutDownReason");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ShutDownReason");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_16"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_16"];
                }
            }
            // Directory entries rename real folders. The old name is read from the element before
            // the new name overwrites it.
            if (value.ContainsKey("P1810_1_471"))
            {
                node = root.SelectSingleNode("UserDataDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("UserDataDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_471"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    // Both names are joined to the web root and mapped. For example, changing "ud"
                    // to "ud2" moves the folder ud to ud2.
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_471"]);
                    // A newly created element has empty text, so a first-time setting moves
                    // nothing. Equal mapped paths also skip the move.
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        // Directory.Move throws if the target already exists or the source is
                        // missing. A failure in a later branch leaves the folder moved while
                        // calberio.config keeps the old name, because the file is saved only at
                        // the end.
                        Directory.Move(source, target);
                    }
                    // The new name is stored only after the move has succeeded.
                    node.InnerText = value["P1810_1_471"];
                }
            }
            if (value.ContainsKey("P1810_1_25"))
            {
                node = root.SelectSingleNode("DataDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DataDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_25"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_25"]);
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        Directory.Move(source, target);
                    }
                    node.InnerText = value["P1810_1_25"];
                }
            }
            if (value.ContainsKey("P1810_1_26"))
            {
                node = root.SelectSingleNode("TemplateDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("TemplateDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_26"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_26"]);
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        Directory.Move(source, target);
                    }
                    node.InnerText = value["P1810_1_26"];
                }
            }
            // The cache directory is handled differently: the old folder is deleted, not moved.
            if (value.ContainsKey("P1810_1_27"))
            {
                node = root.SelectSingleNode("CacheDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("CacheDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_27"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_27"]);
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        // The old cache folder is deleted through Manager.DeleteFolder. The new
                        // folder is not created here.
                        Manager.DeleteFolder(source,true);
                    }
                    // As with the other directories, the name is updated after the file system
                    // step.
                    node.InnerText = value["P1810_1_27"];
                }
            }
            if (value.ContainsKey("P1810_1_28"))
            {
                node = root.SelectSingleNode("ModuleDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("ModuleDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_28"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_28"]);
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        Directory.Move(source, target);
                    }
                    node.InnerText = value["P1810_1_28"];
                }
            }
            if (value.ContainsKey("P1810_1_35"))
            {
                node = root.SelectSingleNode("CommonDirectory");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("CommonDirectory");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_35"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    string source = Manager.MapPath(Manager.GetWebPath() + node.InnerText);
                    string target = Manager.MapPath(Manager.GetWebPath() + value["P1810_1_35"]);
                    if (!string.IsNullOrEmpty(node.InnerText) && source != target)
                    {
                        Directory.Move(source, target);
                    }
                    node.InnerText = value["P1810_1_35"];
                }
            }
            // Fake404 and IIS404 are kept only when true, like the debug flags.
            if (value.ContainsKey("P1810_1_54"))
            {
                node = root.SelectSingleNode("Fake404");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("Fake404");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_54"]) || !Convert.ToBoolean(value["P1810_1_54"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_54"];
                }
            }
            if (value.ContainsKey("P1810_1_386"))
            {
                node = root.SelectSingleNode("IIS404");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("IIS404");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_386"]) || !Convert.ToBoolean(value["P1810_1_386"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_386"];
                }
            }
            // GenerateInterval is stored as text and removed when empty. It is not checked to be
            // numeric.
            if (value.ContainsKey("P1810_1_389"))
            {
                node = root.SelectSingleNode("GenerateInterval");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("GenerateInterval");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1810_1_389"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1810_1_389"];
                }
            }
            // The single write of calberio.config. Every change above becomes permanent only here.
            XmlDoc.Save(configFile);
        }
        /// <summary>
        /// Builds a table with one row per Language element of calberio.config. Each row holds its
        /// id, inner id, localized name, abbreviation, direction and optional font data. The file
        /// is loaded into XmlDoc, replacing the instance document as GetGlobalSettings does.
        /// </summary>
        public DataTable GetLanguageSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetLanguageSettings", Guid.Empty);
            }
            string configFile = Manager.MapPath(Manager.GetWebPath() + "calberio.config");
            if (!File.Exists(configFile))
            {
                throw new Exception("lang_calberio_config_not_exist");
            }
            // The columns are added in a fixed order, with P1810_4_66 before P1810_4_65, so
            // callers should read them by name rather than position.
            DataTable returnValue = new DataTable();
            returnValue.Columns.Add("P1810_4_63", typeof(Guid));
            returnValue.Columns.Add("P1810_4_64", typeof(int));
            returnValue.Columns.Add("P1810_4_66", typeof(string));
            returnValue.Columns.Add("P1810_4_65", typeof(string));
            returnValue.Columns.Add("P1810_4_67", typeof(string));
            returnValue.Columns.Add("P1810_4_69", typeof(string));
            returnValue.Columns.Add("P1810_4_70", typeof(string));
            // Loading replaces XmlDoc, so instance-level methods called later on this object no
            // longer see instance.config.
            XmlDoc.Load(configFile);
            // Only Language elements directly under a LanguageSettings element are listed, in
            // document order.
            XmlNodeList languages = XmlDoc.SelectNodes("//LanguageSettings/Language");
            foreach (XmlNode language in languages)
            {
                // ID is required and must be Guid text. A missing element or bad text makes the
                // whole call fail.
                Guid id = new Guid(language.SelectSingleNode("ID").InnerText);
                XmlNode node = null;
                // With Lang "en", the name is taken from Name/en. An empty Lang skips straight to
                // the default name.
                if (!string.IsNullOrEmpty(Lang))
                {
                    node = language.SelectSingleNode("Name/" + Lang);
                }
                // When no localized name exists, Name/Default is used. A language lacking both
                // makes the InnerText read below fail.
                if (node==null)
                {
                    node = language.SelectSingleNode("Name/Default");
                }
                // InnerID, Ab and Direction below are required in the same way, while FontFamily
                // and Eot are optional.
                string name = node.InnerText;
                string innerID = language.SelectSingleNode("InnerID").InnerText;
                string ab = language.SelectSingleNode("Ab").InnerText;
                string direction = language.SelectSingleNode("Direction").InnerText;
                string fontFamily = string.Empty;
                // FontFamily and Eot default to empty strings when their elements are missing.
                node = language.SelectSingleNode("FontFamily");
                if (node!=null)
                {
                    fontFamily = node.InnerText;
                }
                string eot = string.Empty;
                node = language.SelectSingleNode("Eot");
                if (node != null)
                {
                    eot = node.InnerText;
                }
                // Rows are built from the table's own schema so that the typed columns apply.
                DataRow language1 = returnValue.NewRow();
                language1["P1810_4_63"] = id;
                // The int column converts the InnerID text, so non-numeric text fails when it is
                // assigned.
                language1["P1810_4_64"] = innerID;
                language1["P1810_4_66"] = name;
                language1["P1810_4_65"] = ab;
                language1["P1810_4_67"] = direction;
                language1["P1810_4_69"] = fontFamily;
                language1["P1810_4_70"] = eot;
                // Rows are added in the same order as the Language elements in the file.
                returnValue.Rows.Add(language1);
            }
            // A file with no Language elements gives an empty table that still has all seven
            // columns.
            return returnValue;
        }

        /// <summary>
        /// Handles an upload in two phases. When isLast is false it only rewrites uploadFile to a
        /// path under the instance data path and returns. When isLast is true it stores that path
        /// as the Logo, saves instance.config, updates the site and clears the cache.
        /// </summary>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadLogo", Guid.Empty);
            }
            // The first phase rewrites the path and returns before any XML is touched.
            if (!isLast)
            {
                // The path comes from GetDataPath without MapPath, unlike Save, so uploadFile
                // holds an unmapped path.
                string path = Manager.GetDataPath(InstanceID, Lang);
                // Convert.ToBoolean returns false for a missing query value, so without the flag
                // the client's file name is kept.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // For example, with the flag set, "my picture.png" becomes the data path plus
                    // "logo.png". Path.GetExtension keeps the leading dot.
                    uploadFile = path + "logo" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Without the flag the client file name is appended unchanged.
                    uploadFile = path + uploadFile;
                }
                return;
            }
            // In the final phase the BasicSettings section and the Logo element are created when
            // missing, the same way SetBasicSettings does.
            XmlNode node1 = null, root1 = XmlDoc.SelectSingleNode("//BasicSettings");
            if (root1 == null)
            {
                root1 = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(root1);
            }
            node1 = root1.SelectSingleNode("Logo");
            if (node1 == null)
            {
                node1 = XmlDoc.CreateElement("Logo");
                root1.AppendChild(node1);
            }
            // The path is stored even if it is empty. This differs from SetBasicSettings, which
            // removes the element for empty values.
            node1.InnerText = uploadFile;
            // The file is written before the site update so that the update follows the saved
            // state.
            Save();
            // Same site update and cache clear as the SetBasicSettings branch of ExecuteService.
            Manager.UpdateSite("Basic", Lang);
            Manager.ClearAllCache();
        }
        /// <summary>
        /// Same two-phase flow as UploadLogo, but it writes the Link element and uses "link" as the
        /// system file name.
        /// </summary>
        public void UploadLink(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadLink", Guid.Empty);
            }
            // When isLast is false only uploadFile changes, and nothing is validated beyond the
            // right.
            if (!isLast)
            {
                string path = Manager.GetDataPath(InstanceID, Lang);
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // For example, "home.html" becomes the data path plus "link.html" when the
                    // system naming flag is on.
                    uploadFile = path + "link" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + uploadFile;
                }
                return;
            }
            XmlNode node1 = null, root1 = XmlDoc.SelectSingleNode("//BasicSettings");
            if (root1 == null)
            {
                root1 = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(root1);
            }
            node1 = root1.SelectSingleNode("Link");
            if (node1 == null)
            {
                node1 = XmlDoc.CreateElement("Link");
                root1.AppendChild(node1);
            }
            node1.InnerText = uploadFile;
            Save();
            Manager.UpdateSite("Basic", Lang);
            Manager.ClearAllCache();
        }
        /// <summary>
        /// Same two-phase flow again, storing the path in the Image element of WaterMarkSettings.
        /// </summary>
        public void UploadWaterMarkImage(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The right checked is named "UploadWaterMark", not the method's own name.
                ValidateRight("UploadWaterMark", Guid.Empty);
            }
            if (!isLast)
            {
                string path = Manager.GetDataPath(InstanceID, Lang);
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + "watermark" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + uploadFile;
                }
                return;
            }
            // The watermark section is created under the document root when it does not exist.
            XmlNode node1 = null, root1 = XmlDoc.SelectSingleNode("//WaterMarkSettings");
            if (root1 == null)
            {
                root1 = XmlDoc.CreateElement("WaterMarkSettings");
                XmlDoc.DocumentElement.AppendChild(root1);
            }
            node1 = root1.SelectSingleNode("Image");
            if (node1 == null)
            {
                node1 = XmlDoc.CreateElement("Image");
                root1.AppendChild(node1);
            }
            // The stored path is what GetWaterMarkSettings later returns under P1810_1_37.
            node1.InnerText = uploadFile;
            // Only the file is written. There is no site update or cache clear, matching the
            // watermark branch of ExecuteService.
            Save();
        }
        /// <summary>
        /// Writes whatever XmlDoc currently holds to instance.config in the instance data folder.
        /// After GetGlobalSettings, SetGlobalSettings or GetLanguageSettings, that is
        /// calberio.config content.
        /// </summary>
        public void Save()
        {
            // The folder is derived from InstanceID and Lang, and is created first so that the
            // save does not fail on a new instance.
            string path = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(path);
            // The file name is appended directly, as in the constructor.
            XmlDoc.Save(path + "instance.config");
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public string Encrypt(string src)
        {
            // A new provider comes with a random key and IV, so every call encrypts with its own
            // key.
            DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
            // The memory stream collects the ciphertext that the crypto stream writes.
            MemoryStream mStream = new MemoryStream();
            // The encryptor is created from the provider's own key and IV, and both are placed in
            // the output below.
            CryptoStream cStream = new CryptoStream(mStream, crypt.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sWriter = new StreamWriter(cStream, Encoding.UTF8);
            // The text is written as UTF-8 bytes, which Decrypt reads back with the same encoding.
            sWriter.Write(src);
            // Closing the writer also closes the crypto stream, which writes the final padded
            // block. That must happen before ToArray, or the last block would be missing.
            sWriter.Close();
            // The output has the form key!iv#data with the Base64 padding changed. An 8-byte DES
            // key is 12 Base64 characters ending in one '=', written as '$', and the IV's '='
            // becomes '@'. None of these marks occur in Base64, so Decrypt can split on them.
            string returnValue = Convert.ToBase64String(crypt.Key).Replace('=', '$') + "!" + Convert.ToBase64String(crypt.IV).Replace('=', '@') + "#" + Convert.ToBase64String(mStream.ToArray());
            // These closes come after ToArray has already copied the bytes.
            cStream.Close();
            mStream.Close();
            // Clear releases the provider's key material once the output string is built.
            crypt.Clear();
            // Encrypting the same text twice gives different strings, because the key and IV
            // differ each time.
            return returnValue;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public string Decrypt(string src)
        {
            // The result starts empty and is replaced only if every step below succeeds.
            string returnValue = string.Empty;
            // Any exception, such as null input, a missing separator, bad Base64 or bad padding,
            // makes the method return an empty string instead of throwing.
            try
            {
                DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
                // The key is everything before the first '!'. A missing '!' gives -1, and the
                // Substring then throws into the catch.
                int index1 = src.IndexOf('!');
                // '$' is turned back into '=' so that the 12-character key decodes to its 8 bytes.
                byte[] key = Convert.FromBase64String(src.Substring(0, index1).Replace('$', '='));
                // The IV ends at the first '#' after the '!', and everything after that '#' is the
                // ciphertext.
                int index2 = src.IndexOf('#', index1 + 1);
                // The IV text lies between the two separators, and '@' is restored to '='.
                byte[] iv = Convert.FromBase64String(src.Substring(index1 + 1, index2 - index1 - 1).Replace('@', '='));
                // The ciphertext after '#' is plain Base64 with no replaced characters.
                MemoryStream mStream = new MemoryStream(Convert.FromBase64String(src.Substring(index2 + 1)));
                // The decryptor uses the key and IV parsed from the string, not the provider's own
                // random ones.
                CryptoStream cStream = new CryptoStream(mStream, crypt.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                StreamReader sReader = new StreamReader(cStream, Encoding.UTF8);
                // ReadToEnd decrypts and removes the padding. A wrong key or damaged data throws
                // here and ends in the catch.
                returnValue = sReader.ReadToEnd();
                sReader.Close();
                cStream.Close();
                mStream.Close();
                crypt.Clear();
            }
            catch
            {
            }
            // Returns the decrypted text, or an empty string when decryption failed.
            return returnValue;
        }
        #endregion
        #region IObject 成员
        /// <summary>
        /// Explicit IObject implementation that reads and writes the inherited Manager member.
        /// Every method above uses that member.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get
            {
                // Returns the same object the class uses for paths, channels and cache.
                return Manager;
            }
            set
            {
                // Replacing Manager affects all later calls on this object, including Save and the
                // path lookups.
                Manager = value;
            }
        }
        #endregion
    }
}
