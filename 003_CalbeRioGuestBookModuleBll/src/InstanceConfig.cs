/*
 * Keeps a guest book instance's basic settings in an XML file named instance.config under that
 * instance's data path for the current Lang. The constructor loads the file into the inherited
 * XmlDoc, first creating and saving an empty configuration document if the file does not exist.
 * GetBasicSettings and SetBasicSettings read and change the BasicSettings element in memory only.
 * Save writes the whole document back, and ExecuteService calls it right after SetBasicSettings.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Web;

namespace CalbeRio.GuestBookModule.Bll
{
    public class InstanceConfig : CalbeRio.XmlObjectBase, CalbeRio.GuestBookModule.Interface.IInstanceConfig
    {
        #region InstanceConfig 成员
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The file name is appended to the mapped path with no separator, so the path must
            // already end in one. The folder is created before the file check.
            string dataPath = this.Manager.MapPath(this.Manager.GetDataPath(instanceID, this.Lang));
            this.Manager.MakeSureFolderExist(dataPath);
            string filename = dataPath + @"instance.config";
            // On a first run, a document with just an empty configuration root is written, which
            // gives SetBasicSettings a DocumentElement to append to.
            if (!System.IO.File.Exists(filename))
            {
                this.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                this.Save();
            }
            else
            {
                // An existing file is loaded as is, and its contents replace anything in XmlDoc.
                this.XmlDoc.Load(filename);
            }
        }

        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            String Operation = context.Request.QueryString["Operation"];
            // SetBasicSettings is the only operation; any other value, or none, throws. Absent
            // form fields are left out of the dictionary, so their XML elements stay untouched,
            // and result stays null.
            if (Operation == "SetBasicSettings")
            {
                Dictionary<String, String> value = new Dictionary<String, string>();
                #region 获取参数
                String v = null;
                v = context.Request.Form["IsNeedToCheck"];
                if (v != null)
                {
                    value["P2080_4_30"] = v;
                }
                v = context.Request.Form["EnableHtmlEditor"];
                if (v != null)
                {
                    value["P2080_4_31"] = v;
                }
                #endregion
                this.SetBasicSettings(value);
                // Save is needed here because SetBasicSettings only edits the in-memory XmlDoc.
                this.Save();
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        public Dictionary<String, String> GetBasicSettings()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }
            Dictionary<String, String> value = new Dictionary<String, string>();
            XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");
            // A missing BasicSettings element or child reads as the string "false". Values are
            // returned as raw element text, not parsed.
            if (node == null)
            {
                value["P2080_4_30"] = "false";
                value["P2080_4_31"] = "false";
            }
            else
            {
                XmlNode tempNode = null;
                tempNode = node.SelectSingleNode("IsNeedToCheck");
                if (tempNode == null)
                {
                    value["P2080_4_30"] = "false";
                }
                else
                {
                    value["P2080_4_30"] = tempNode.InnerText;
                }
                tempNode = node.SelectSingleNode("EnableHtmlEditor");
                if (tempNode == null)
                {
                    value["P2080_4_31"] = "false";
                }
                else
                {
                    value["P2080_4_31"] = tempNode.InnerText;
                }

            }
            return value;
        }

        /// <summary>
        /// Creates BasicSettings under the root on demand, then finds or creates the child element
        /// for each key present. An empty or null value removes that child, which GetBasicSettings
        /// then reports as "false"; other text replaces the element's InnerText.
        /// </summary>
        public void SetBasicSettings(Dictionary<String, String> value)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }
            XmlNode node2 = null;
            XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");
            if (node == null)
            {
                node = this.XmlDoc.CreateElement("BasicSettings");
                this.XmlDoc.DocumentElement.AppendChild(node);
            }
            if (value.ContainsKey("P2080_4_30"))
            {
                node2 = node.SelectSingleNode("IsNeedToCheck");
                if (node2 == null)
                {
                    node2 = this.XmlDoc.CreateElement("IsNeedToCheck");
                    node.AppendChild(node2);
                }
                if (String.IsNullOrEmpty(value["P2080_4_30"]))
                {
                    node.RemoveChild(node2);

                }
                else
                {
                    node2.InnerText = value["P2080_4_30"];
                }
            }
            if (value.ContainsKey("P2080_4_31"))
            {
                node2 = node.SelectSingleNode("EnableHtmlEditor");
                if (node2 == null)
                {
                    node2 = this.XmlDoc.CreateElement("EnableHtmlEditor");
                    node.AppendChild(node2);
                }
                if (String.IsNullOrEmpty(value["P2080_4_31"]))
                {
                    node.RemoveChild(node2);
                    // This return ends the method after the last key, so it has the same effect as
                    // falling through.
                    return;
                }
                node2.InnerText = value["P2080_4_31"];

            }
        }

        public void Save()
        {
            // Rebuilds the same path as the constructor from InstanceID and Lang and overwrites
            // the file with the whole document.
            string dataPath = this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang));
            this.Manager.MakeSureFolderExist(dataPath);
            this.XmlDoc.Save(dataPath + @"instance.config");
        }
        #endregion
    }
}
