/*
 * Keeps an instance's goods-module settings in an XML document stored as instance.config in that
 * instance's data folder, and exposes them through web service and upload entry points. The
 * constructor loads the file, or creates and writes an empty configuration if none exists.
 * ExecuteService and AliUpload read the Operation query value and route to SetBasicSettings or
 * UploadGoodsDefaultThumbnail. Settings travel as a string dictionary keyed by codes such as
 * P1856_1_4, and each key maps to one child element of a BasicSettings node. Changes live only in
 * the in-memory XmlDoc until Save writes the whole document back to disk.
 */
using System;
using System.Collections.Generic;
using System.Xml;
namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// Holds one loaded XmlDoc per instance and language; every read and write below works on that
    /// shared document.
    /// </summary>
    public class InstanceConfig : CalbeRio.XmlObjectBase, IInstanceConfig, CalbeRio.IObject, IDisposable
    {
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The folder comes from the Lang property, not the lang argument, and Save builds the
            // same path, so loading and saving hit the same file.
            string sFolderPath = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(sFolderPath);
            // Instance Config

            string sPath = sFolderPath + "instance.config";
            // On first use the file is created right away with an empty configuration root, so
            // later SelectSingleNode calls always have a DocumentElement to append to.
            if (!System.IO.File.Exists(sPath))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
                XmlDoc.Load(sPath);
        }

        /// <summary>
        /// Handles the settings-save request: form fields are copied into a key dictionary, applied
        /// to the document, and then persisted; the return value is always null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object v = null;
            string sOperation = context.Request.QueryString["Operation"];
            Dictionary<string, string> value;
            string str;
            // Only SetBasicSettings is accepted; any other or missing Operation ends in the
            // exception below.
            if (sOperation == "SetBasicSettings")
            {
                value = new Dictionary<string, string>();

                // A form field that is absent gives null and is skipped, so that setting is left
                // as it is; a field sent empty is passed on as an empty string, which makes
                // SetBasicSettings remove that element.
                str = null;
                str = context.Request.Form["TypeNoDigit"];
                // For example, posting TaxRate=5 gives value["P1856_1_6"]="5", which becomes
                // <TaxRate>5</TaxRate> under BasicSettings.
                if (str != null) value["P1856_1_272"] = str;

                str = null;
                str = context.Request.Form["GoodsNoDigit"];
                if (str != null) value["P1856_1_273"] = str;

                str = null;
                str = context.Request.Form["SpecNoDigit"];
                if (str != null) value["P1856_1_274"] = str;

                str = null;
                str = context.Request.Form["GoodsThumbnailFolder"];
                if (str != null) value["P1856_1_4"] = str;

                str = null;
                str = context.Request.Form["GoodsPictureFolder"];
                if (str != null) value["P1856_1_5"] = str;

                str = null;
                str = context.Request.Form["FileFolder"];
                if (str != null) value["P1856_1_8"] = str;

                str = null;
                str = context.Request.Form["TempFileFolder"];
                if (str != null) value["P1856_1_7"] = str;

                str = null;
                str = context.Request.Form["GoodsThumbnailWidth"];
                if (str != null) value["P1856_1_1"] = str;

                str = null;
                str = context.Request.Form["GoodsThumbnailHeight"];
                if (str != null) value["P1856_1_2"] = str;

                str = null;
                str = context.Request.Form["GoodsDefaultThumbnail"];
                if (str != null) value["P1856_1_3"] = str;

                str = null;
                str = context.Request.Form["TaxRate"];
                if (str != null) value["P1856_1_6"] = str;

                this.SetBasicSettings(value);
                // SetBasicSettings changes only the in-memory document, so this Save is what makes
                // the change last.
                this.Save();
            }
            else
                throw new Exception("lang_header_param");
            return v;
        }

        /// <summary>
        /// Upload entry point, called with the incoming file name by reference; only the
        /// default-thumbnail operation is routed, and anything else throws.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string sOperation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
            if (sOperation == "UploadGoodsDefaultThumbnail")
                this.UploadGoodsDefaultThumbnail(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
        }
        /// <summary>
        /// Always returns all eleven keys: values come from the BasicSettings children when
        /// present, and fixed defaults fill in for a missing node or a missing child.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            // The right check runs only when the object was built with checkRight set.
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // The "//" path matches the first BasicSettings element anywhere in the document, not
            // just under the root.
            XmlNode node = base.XmlDoc.SelectSingleNode("//BasicSettings");
            // With no BasicSettings node at all, every key gets its default, the same values used
            // one by one in the else branch below.
            if (node == null)
            {
                dictionary["P1856_1_272"] = "3";
                dictionary["P1856_1_273"] = "6";
                dictionary["P1856_1_274"] = "1";
                // Folder defaults call GetDataPath with a null language, unlike the constructor
                // and Save, which pass Lang; for example, the thumbnail folder becomes that data
                // path followed by goods/small/.
                dictionary["P1856_1_4"] = base.Manager.GetDataPath(base.InstanceID,null)+"goods/small/";
                dictionary["P1856_1_5"] = base.Manager.GetDataPath(base.InstanceID, null) + "goods/big/";
                dictionary["P1856_1_8"] = base.Manager.GetDataPath(base.InstanceID, null) + "file/";
                dictionary["P1856_1_7"] = base.Manager.GetDataPath(base.InstanceID,null)+ "tempfile/";
                dictionary["P1856_1_1"] = "100";
                dictionary["P1856_1_2"] = "90";

                dictionary["P1856_1_3"] = string.Empty;
                dictionary["P1856_1_6"] = "0";
            }
            else
            {
                XmlNode node2 = null;
                node2 = node.SelectSingleNode("TypeNoDigit");
                // Removing an element through SetBasicSettings with an empty value makes this
                // fallback apply again, so the key reads back as its default.
                if (node2 == null)
                    dictionary["P1856_1_272"] = "3";
                else
                    dictionary["P1856_1_272"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsNoDigit");
                if (node2 == null)
                    dictionary["P1856_1_273"] = "6";
                else
                    dictionary["P1856_1_273"] = node2.InnerText;
                node2 = node.SelectSingleNode("SpecNoDigit");
                if (node2 == null)
                    dictionary["P1856_1_274"] = "1";
                else
                    dictionary["P1856_1_274"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsThumbnailFolder");
                if (node2 == null)
                    dictionary["P1856_1_4"] = base.Manager.GetDataPath(base.InstanceID, null) + "goods/small/";
                else
                    dictionary["P1856_1_4"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsPictureFolder");
                if (node2 == null)
                    dictionary["P1856_1_5"] = base.Manager.GetDataPath(base.InstanceID, null) + "goods/big/";
                else
                    dictionary["P1856_1_5"] = node2.InnerText;
                node2 = node.SelectSingleNode("FileFolder");
                if (node2 == null)
                    dictionary["P1856_1_8"] = base.Manager.GetDataPath(base.InstanceID, null) + "file/";
                else
                    dictionary["P1856_1_8"] = node2.InnerText;
                node2 = node.SelectSingleNode("TempFileFolder");
                if (node2 == null)
                    dictionary["P1856_1_7"] = base.Manager.GetDataPath(base.InstanceID, null) + "tempfile/";
                else
                    dictionary["P1856_1_7"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsThumbnailWidth");
                if (node2 == null)
                    dictionary["P1856_1_1"] = "100";
                else
                    dictionary["P1856_1_1"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsThumbnailHeight");
                if (node2 == null)
                    dictionary["P1856_1_2"] = "90";
                else
                    dictionary["P1856_1_2"] = node2.InnerText;
                node2 = node.SelectSingleNode("GoodsDefaultThumbnail");
                if (node2 == null)
                    dictionary["P1856_1_3"] = string.Empty;
                else
                    dictionary["P1856_1_3"] = node2.InnerText;
                node2 = node.SelectSingleNode("TaxRate");
                if (node2 == null)
                    dictionary["P1856_1_6"] = "0";
                else
                    dictionary["P1856_1_6"] = node2.InnerText;
            }
            return dictionary;
        }

        /// <summary>
        /// Applies only the keys present in the dictionary; keys not given leave their elements
        /// untouched. The caller must call Save afterwards.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }
            XmlNode newChild = null;
            // The BasicSettings node is created under the root on first write, matching the node
            // GetBasicSettings looks for.
            XmlNode xml2 = base.XmlDoc.SelectSingleNode("//BasicSettings");
            if (xml2 == null)
            {
                xml2 = base.XmlDoc.CreateElement("BasicSettings");
                base.XmlDoc.DocumentElement.AppendChild(xml2);
            }
            if (value.ContainsKey("P1856_1_272"))
            {
                // The element is found or created first, so a null or empty value can then always
                // remove it, even when it was only just created.
                newChild = xml2.SelectSingleNode("TypeNoDigit");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("TypeNoDigit");
                    xml2.AppendChild(newChild);
                }
                // An empty or null value deletes the element rather than storing an empty string,
                // for example {"P1856_1_1": ""} removes GoodsThumbnailWidth and later reads give
                // "100".
                if (string.IsNullOrEmpty(value["P1856_1_272"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_272"];
            }

            // Each block below repeats the same find-or-create, then remove-or-set steps for one
            // more key and element name.
            if (value.ContainsKey("P1856_1_273"))
            {
                newChild = xml2.SelectSingleNode("GoodsNoDigit");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsNoDigit");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_273"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_273"];
            }

            if (value.ContainsKey("P1856_1_274"))
            {
                newChild = xml2.SelectSingleNode("SpecNoDigit");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("SpecNoDigit");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_274"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_274"];
            }

            if (value.ContainsKey("P1856_1_4"))
            {
                newChild = xml2.SelectSingleNode("GoodsThumbnailFolder");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsThumbnailFolder");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_4"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_4"];
            }

            if (value.ContainsKey("P1856_1_5"))
            {
                newChild = xml2.SelectSingleNode("GoodsPictureFolder");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsPictureFolder");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_5"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_5"];
            }

            if (value.ContainsKey("P1856_1_8"))
            {
                newChild = xml2.SelectSingleNode("FileFolder");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("FileFolder");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_8"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_8"];
            }

            if (value.ContainsKey("P1856_1_7"))
            {
                newChild = xml2.SelectSingleNode("TempFileFolder");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("TempFileFolder");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_7"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_7"];
            }

            if (value.ContainsKey("P1856_1_1"))
            {
                newChild = xml2.SelectSingleNode("GoodsThumbnailWidth");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsThumbnailWidth");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_1"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_1"];
            }

            if (value.ContainsKey("P1856_1_2"))
            {
                newChild = xml2.SelectSingleNode("GoodsThumbnailHeight");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsThumbnailHeight");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_2"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_2"];
            }

            if (value.ContainsKey("P1856_1_3"))
            {
                newChild = xml2.SelectSingleNode("GoodsDefaultThumbnail");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("GoodsDefaultThumbnail");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_3"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_3"];
            }

            // The tax rate is stored as given, with no parsing or range check.
            if (value.ContainsKey("P1856_1_6"))
            {
                newChild = xml2.SelectSingleNode("TaxRate");
                if (newChild == null)
                {
                    newChild = base.XmlDoc.CreateElement("TaxRate");
                    xml2.AppendChild(newChild);
                }
                if (string.IsNullOrEmpty(value["P1856_1_6"]))
                    xml2.RemoveChild(newChild );
                else
                    newChild.InnerText = value["P1856_1_6"];
            }
        }
        /// <summary>
        /// Called twice per upload: first with isLast false to choose where the file goes, then
        /// with isLast true to record the final path in the configuration.
        /// </summary>
        public void UploadGoodsDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadGoodsDefaultThumbnail", Guid.Empty);
            }
            // The target directory is the current thumbnail folder setting (key P1856_1_4), read
            // through GetBasicSettings so the default applies when none is stored.
            if (!isLast)
            {
                Dictionary<string, string> basicSettings = this.GetBasicSettings();
                // Trailing slashes are trimmed and then one is added, so "data/goods/small" and
                // "data/goods/small//" both become "data/goods/small/".
                string sDirectory = basicSettings["P1856_1_4"].ToString().TrimEnd(new char[] { '/' }) + "/";

                // The mapped physical folder is created if needed before the file name is handed
                // back, so the upload can be written there.
                base.Manager.MakeSureFolderExist(base.Manager.MapPath(sDirectory));

                // Convert.ToBoolean gives false for a null query value, so the original name is
                // kept unless the flag is sent, and a value that is not a valid boolean string
                // throws.
                if (Convert.ToBoolean(System.Web.HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                  uploadFile = sDirectory + "default" + System.IO.Path.GetExtension(uploadFile);
                else
                    uploadFile = sDirectory + System.IO.Path.GetFileName(uploadFile);
            }
            else
            {
                // On the final call the BasicSettings node and the GoodsDefaultThumbnail element
                // are created if missing, then set to the path chosen in the first call.
                XmlNode refNode = XmlDoc.SelectSingleNode("//BasicSettings");
                if (refNode == null)
                {
                    refNode = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(refNode);
                }
                XmlNode temp = refNode.SelectSingleNode("GoodsDefaultThumbnail");
                if (temp == null)
                {
                    temp = XmlDoc.CreateElement("GoodsDefaultThumbnail");
                    refNode.AppendChild(temp);
                }
                temp.InnerText = uploadFile;
                // Unlike SetBasicSettings, this branch saves right away, so the new thumbnail path
                // is on disk as soon as the upload completes.
                Save();
            }
        }
        /// <summary>
        /// Overwrites instance.config with the full current document; the folder is made sure to
        /// exist again in case it was removed after construction.
        /// </summary>
        public void Save()
        {
            string sFolderPath = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(sFolderPath);
            //保存变更
            XmlDoc.Save(sFolderPath + "instance.config");
        }

        /// <summary>
        /// Explicit IObject implementation that reads and writes the same Manager as the base
        /// class, so both views share one manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }
    }
}
