/*
 * Keeps two cache-file paths in a per-instance, per-language XML settings file, rebuilds stored ad
 * positions from ad directives found in template files, and writes two JavaScript cache files from
 * types, positions and ads. ExecuteService picks one of these by the Operation query value. XmlDoc
 * is the shared state: the constructor loads it from instance.config, or from an empty
 * configuration root when the file is missing, SetBasicSettings edits it only in memory, and Save
 * writes it back, so edits without a later Save are lost. GenerateCacheFile reads both target
 * paths through GetBasicSettings, writes type functions to the first file and then type and
 * position functions to the second, because its builder is not cleared between the two writes.
 * Rebuild compares positions found in templates with stored positions, recycles stored ones no
 * longer found, and adds or fills in the rest for the current language.
 */
namespace CalbeRio.AdModule.Bll
{
    using CalbeRio;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// 广告模块默认业务逻辑层默认实例配置
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig, IObject, IDisposable
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">编码</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库</param>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The data path is joined to "instance.config" by plain concatenation, so GetDataPath
            // must return a path ending in a separator; Save builds the same path to write the
            // file back.
            string fileName = this.Manager.MapPath(this.Manager.GetDataPath(instanceID, this.Lang)) + "instance.config";
            // Falling back to an empty configuration root means DocumentElement exists even on
            // first use, which SetBasicSettings needs when it appends a new BasicSettings element.
            if (File.Exists(fileName)) this.XmlDoc.Load(fileName);
            else this.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
        }

        /// <summary>
        /// 执行服务
        /// </summary>
        /// <returns>服务执行结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Nothing assigns returnObject, so every successful operation returns null.
            object returnObject = null;
            // A missing Operation value (null) matches no case and falls to the default branch,
            // which throws with the message "lang_header_param".
            switch (context.Request.QueryString["Operation"])
            {
                case "SetBasicSettings":
                    Dictionary<string, string> basicSettingsDictionary = new Dictionary<string, string>();
                    string tmpValue;
                    // Only form fields that are present are put in the dictionary. A field that is
                    // present but empty is passed on as well, and SetBasicSettings treats it as a
                    // removal, so GetBasicSettings then falls back to the default path.
                    tmpValue = context.Request.Form["TypeCacheFile"];
                    if (tmpValue != null)
                    {
                        basicSettingsDictionary["P1330_8_86"] = tmpValue;
                    }

                    tmpValue = context.Request.Form["AdCacheFile"];
                    if (tmpValue != null)
                    {
                        basicSettingsDictionary["P1330_8_87"] = tmpValue;
                    }

                    // SetBasicSettings does the rights check when CheckRight is set. Save has no
                    // check of its own and writes the whole document.
                    this.SetBasicSettings(basicSettingsDictionary);
                    this.Save();
                    break;
                case "Rebuild":
                    this.Rebuild();
                    break;
                case "GenerateCacheFile":
                    this.GenerateCacheFile();
                    break;
                default:
                    throw new Exception("lang_header_param");
            }

            return returnObject;
        }

        /// <summary>
        /// 获取基本设置
        /// </summary>
        /// <returns>基本设置</returns>
        public Dictionary<string, string> GetBasicSettings()
        {
            // The rights check runs only when the object was built with checkRight set to true.
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> rtnValue = new Dictionary<string, string>();
            // "//BasicSettings" takes the first BasicSettings element anywhere in the document,
            // not only directly under the root.
            XmlNode basicSettingsNode = this.XmlDoc.SelectSingleNode("//BasicSettings");
            if (basicSettingsNode == null)
            {
                // Default paths follow the cache path, instance ID and language. For example,
                // instance 3 with language "en" gives GetCachePath() + "ad_type_3_en.js" and
                // GetCachePath() + "ad_3_en.js". Every branch fills both keys, so callers can
                // index either key without checking.
                rtnValue["P1330_8_86"] = this.Manager.GetCachePath() + "ad_type_" + this.InstanceID + "_" + this.Lang + ".js";
                rtnValue["P1330_8_87"] = this.Manager.GetCachePath() + "ad_" + this.InstanceID + "_" + this.Lang + ".js";
            }
            else
            {
                XmlNode node = null;
                node = basicSettingsNode.SelectSingleNode("TypeCacheFile");
                if (node == null)
                {
                    rtnValue["P1330_8_86"] = this.Manager.GetCachePath() + "ad_type_" + this.InstanceID + "_" + this.Lang + ".js";
                }
                else
                {
                    // The stored text is returned as it is; GenerateCacheFile passes it through
                    // MapPath, so it is expected to be a virtual path.
                    rtnValue["P1330_8_86"] = node.InnerText;
                }

                node = basicSettingsNode.SelectSingleNode("AdCacheFile");
                if (node == null)
                {
                    rtnValue["P1330_8_87"] = this.Manager.GetCachePath() + "ad_" + this.InstanceID + "_" + this.Lang + ".js";
                }
                else
                {
                    rtnValue["P1330_8_87"] = node.InnerText;
                }
            }

            return rtnValue;
        }

        /// <summary>
        /// 设置基本设置
        /// </summary>
        /// <param name="value">基本设置</param>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode node = null;
            // If BasicSettings is missing it is created under the root. Once created it stays,
            // even after both of its children are removed.
            XmlNode basicSettingsNode = this.XmlDoc.SelectSingleNode("//BasicSettings");
            if (basicSettingsNode == null)
            {
                basicSettingsNode = this.XmlDoc.CreateElement("BasicSettings");
                this.XmlDoc.DocumentElement.AppendChild(basicSettingsNode);
            }

            // An absent key leaves the stored element alone. A null or empty value removes the
            // element; if the element did not exist, it is first created and then removed again,
            // leaving nothing behind.
            if (value.ContainsKey("P1330_8_86"))
            {
                node = basicSettingsNode.SelectSingleNode("TypeCacheFile");
                if (node == null)
                {
                    node = this.XmlDoc.CreateElement("TypeCacheFile");
                    basicSettingsNode.AppendChild(node);
                }

                if (string.IsNullOrEmpty(value["P1330_8_86"]))
                {
                    // The node here is always a child of basicSettingsNode, because it was either
                    // found under it or just appended to it, so RemoveChild has a valid target.
                    basicSettingsNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1330_8_86"];
                }
            }

            if (value.ContainsKey("P1330_8_87"))
            {
                // The same present, absent and empty rules as for P1330_8_86 apply to the
                // AdCacheFile element.
                node = basicSettingsNode.SelectSingleNode("AdCacheFile");
                if (node == null)
                {
                    node = this.XmlDoc.CreateElement("AdCacheFile");
                    basicSettingsNode.AppendChild(node);
                }

                if (string.IsNullOrEmpty(value["P1330_8_87"]))
                {
                    basicSettingsNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1330_8_87"];
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // The folder is created first because XmlDocument.Save throws when the target
            // directory does not exist.
            string path = this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang));
            this.Manager.MakeSureFolderExist(path);
            this.XmlDoc.Save(path + "instance.config");
        }

        /// <summary>
        /// 重建
        /// </summary>
        public void Rebuild()
        {
            // As with the other public operations, rights are checked only when CheckRight is set.
            if (this.CheckRight)
            {
                this.ValidateRight("Rebuild", Guid.Empty);
            }

            // templates collects one channel row for each distinct P1810_9_143 value; the template
            // roots to scan are taken from these rows.
            List<DataRow> templates = new List<DataRow>();
            DataTable oldPosition = null;
            DataTable newPosition = new DataTable();

            // newPosition holds the positions found in templates. P1330_4_10 holds the Guid taken
            // from each directive and is the key used to match stored positions later.
            newPosition.Columns.Add("P1330_4_10", typeof(Guid));
            newPosition.Columns.Add("P1330_4_12", typeof(Guid));
            newPosition.Columns.Add("P1330_4_13", typeof(string));
            newPosition.Columns.Add("P1330_4_21", typeof(string));
            newPosition.Columns.Add("P1330_4_19", typeof(string));
            newPosition.Columns.Add("P1330_4_18", typeof(string));
            newPosition.Columns.Add("P1330_4_14", typeof(int));
            newPosition.Columns.Add("P1330_4_15", typeof(int));

            foreach (DataRow channelRow in this.Manager.Channels.Rows)
            {
                // A channel is used only if P1810_11_418 is null or false, P1810_9_143 is not
                // null, and P1810_9_145 equals the current language. object.Equals compares the
                // boxed value with the Lang string, so a non-string value never matches.
                if (Convert.IsDBNull(channelRow["P1810_11_418"]) || !Convert.ToBoolean(channelRow["P1810_11_418"]))
                {
                    if (!Convert.IsDBNull(channelRow["P1810_9_143"]))
                    {
                        if (object.Equals(channelRow["P1810_9_145"], this.Lang))
                        {
                            bool isExists = false;
                            // This is a linear duplicate check, so the first channel row for each
                            // P1810_9_143 wins; its P1810_9_144 is the one later used to resolve
                            // "<%=ImagePath%>".
                            foreach (DataRow row in templates)
                            {
                                if (object.Equals(row["P1810_9_143"], channelRow["P1810_9_143"]))
                                {
                                    isExists = true;
                                    break;
                                }
                            }

                            if (!isExists)
                            {
                                templates.Add(channelRow);
                            }
                        }
                    }
                }
            }

            // One template page object, created with instance 0, serves every template and is
            // disposed once all of them have been read.
            using (CalbeRio.SystemModule.Template.IPage templatePageObject = (CalbeRio.SystemModule.Template.IPage)this.Manager.CreateObject("Template.Page", 0, this.Lang, false))
            {
                foreach (DataRow templateRow in templates)
                {
                    string templateRootPath = this.Manager.GetTemplatePath(templateRow["P1810_9_143"].ToString());

                    string templateabsRootPath = this.Manager.MapPath(templateRootPath);
                    // Subdirectories are searched too. Names such as "home.dwt.aspx" and
                    // "part.dwt.ascx" both fit the pattern.
                    string[] filePaths = Directory.GetFiles(templateabsRootPath, "*.dwt.as?x*", SearchOption.AllDirectories);
                    foreach (string filePath in filePaths)
                    {
                        // The relative path is whatever follows the absolute root, and it is
                        // passed with the root to Get. The P1810_12_168 entry of the returned
                        // dictionary holds the template text.
                        string fileVirtualPath = filePath.Substring(templateabsRootPath.Length);
                        string templateContent = ((Dictionary<string, object>)templatePageObject.Get(templateRootPath, fileVirtualPath))["P1810_12_168"].ToString();

                        // There are two alternatives: an editable region whose name follows "广告位："
                        // (group 2), or a start/end comment pair marked isAd="true" whose end name
                        // must repeat the start name through the backreference \5. Only one
                        // alternative matches at a time, so joining groups 2 and 5 gives the name.
                        // For example, `<!-- start="top" isAd="true" -->…<!-- end="top" -->`
                        // yields "top".
                        System.Text.RegularExpressions.MatchCollection adDirectives = System.Text.RegularExpressions.Regex.Matches(templateContent, @"(<!-- TemplateBeginEditable name=""广告位：(.*?)"" -->(.|\s)*?<!-- TemplateEndEditable -->)|(<!-- start=""(.*?)"" isAd=""true"" -->(.|\s)*?<!-- end=""\5"" -->)");
                        foreach (System.Text.RegularExpressions.Match adDirective in adDirectives)
                        {
                            // Only the first ali:Ad element inside each region is used, and
                            // regions without one are skipped. A Guid attribute that is not a
                            // valid Guid makes new Guid throw, which stops the whole Rebuild.
                            System.Text.RegularExpressions.Match positionDirectiveRegexMatch = System.Text.RegularExpressions.Regex.Match(adDirective.Value, @"<ali:Ad Guid=""(?<g>[^""]*?)""[^>]*>(?<v>(.|\s)*?)</ali:Ad>");
                            if (positionDirectiveRegexMatch.Success)
                            {
                                Guid guid = new Guid(positionDirectiveRegexMatch.Groups["g"].Value);
                                // A Guid already seen in an earlier template or region is not
                                // added again, so its first occurrence decides the name and
                                // content.
                                DataRow[] rows = newPosition.Select("P1330_4_10='" + guid + "'");
                                if (rows.Length <= 0)
                                {
                                    DataRow newRow = newPosition.NewRow();
                                    newRow["P1330_4_10"] = guid;
                                    newRow["P1330_4_13"] = adDirective.Groups[2].Value + adDirective.Groups[5].Value;
                                    // P1330_4_21 keeps the raw inner markup of the ali:Ad element;
                                    // it is the value stored when the position gets the type
                                    // assigned in the else branch below.
                                    newRow["P1330_4_21"] = positionDirectiveRegexMatch.Groups["v"].Value;

                                    // This tests whether the inner markup is a single linked image
                                    // with pixel sizes in its style. For example, `<a
                                    // href="/x"><img src="<%=ImagePath%>a.gif" alt=""
                                    // style="width:120px;height:60px" /></a>` gives u "/x", s
                                    // "<%=ImagePath%>a.gif", w "120" and h "60".
                                    positionDirectiveRegexMatch = System.Text.RegularExpressions.Regex.Match(positionDirectiveRegexMatch.Groups["v"].Value, @"<a href=""(?<u>.*?)""[^>]*><img src=""(?<s>.*?)"" alt="".*?"" style=""width:(?<w>\d+)px;height:(?<h>\d+)px""\s*/?></a>");
                                    if (positionDirectiveRegexMatch.Success)
                                    {
                                        newRow["P1330_4_12"] = new Guid("{269AA864-F5C4-492F-AABE-B531CB063B52}");
                                        newRow["P1330_4_19"] = positionDirectiveRegexMatch.Groups["u"].Value;
                                        // The "<%=ImagePath%>" placeholder is replaced with the
                                        // image path of the channel row's P1810_9_144, so the
                                        // stored source no longer contains the placeholder.
                                        newRow["P1330_4_18"] = positionDirectiveRegexMatch.Groups["s"].Value.Replace("<%=ImagePath%>", this.Manager.GetImagePath(templateRow["P1810_9_144"].ToString()));
                                        newRow["P1330_4_14"] = positionDirectiveRegexMatch.Groups["w"].Value;
                                        newRow["P1330_4_15"] = positionDirectiveRegexMatch.Groups["h"].Value;
                                    }
                                    else
                                    {
                                        // This fixed type Guid is the one Rebuild later tests to
                                        // decide whether to store the raw markup instead of image,
                                        // link and size data.
                                        newRow["P1330_4_12"] = new Guid("{31E675D7-CC0F-4E82-AC90-4BB371495F07}");
                                    }

                                    // For the seven listed Guids the type is overridden whichever
                                    // pattern matched. The "B" format gives the braced form, and
                                    // ToUpper makes it match the upper-case literals.
                                    switch (guid.ToString("B").ToUpper())
                                    {
                                        case "{1084F28E-DC7E-4008-8228-25CC9FA93EA5}":
                                        case "{ECD907C4-E44B-4CF4-9DAC-7610C3E4814B}":
                                        case "{C3E8F81F-0EBD-43E5-A170-4ED842AC4D61}":
                                        case "{FBE3410F-F8E2-466A-A8FE-4C3857617085}":
                                        case "{F0935C34-A516-4A5E-9DBC-D35F365CDEE6}":
                                        case "{E1EE4536-5754-4AE6-A43C-8DDD8120D04A}":
                                        case "{6FA636D8-8DE4-47AF-892A-A4C8B5BA1FEB}":
                                            newRow["P1330_4_12"] = new Guid("{5DA7EDA7-A065-4494-8107-48EC70D512FA}");
                                            break;
                                        default:
                                            break;
                                    }

                                    newPosition.Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }

            // Stored positions are read through an object built with an empty language, with no
            // paging (-1, -1) and no filter. The rows are expected to carry per-language columns
            // such as P1330_4_13 followed by the language, which the check below reads.
            using (IPosition positionObject = (IPosition)this.Manager.CreateObject("Position", this.InstanceID, string.Empty, false))
            {
                oldPosition = ((CalbeRio.IDbObject)positionObject).List(-1, -1, null, null);
            }

            using (IPosition positionObjectCurrentLang = (IPosition)this.Manager.CreateObject("Position", this.InstanceID, this.Lang, false))
            {
                // The loop runs backwards because rows are removed inside it; a forward loop would
                // skip the row that follows each removal.
                for (int i = oldPosition.Rows.Count - 1; i >= 0; i--)
                {
                    bool isExists = false;
                    foreach (DataRow row in newPosition.Rows)
                    {
                        if (object.Equals(oldPosition.Rows[i]["P1330_4_10"], row["P1330_4_10"]))
                        {
                            isExists = true;
                            break;
                        }
                    }

                    if (!isExists)
                    {
                        // A stored position whose P1330_4_10 no template contains is recycled by
                        // its int ID, P1330_4_11, and then dropped from oldPosition so the lookups
                        // below cannot match it.
                        positionObjectCurrentLang.Recycle((int)oldPosition.Rows[i]["P1330_4_11"]);
                        oldPosition.Rows.RemoveAt(i);
                    }
                }


                // One dictionary is reused for every position and is cleared before each stored
                // row is modified.
                Dictionary<string, object> newPositionValue = new Dictionary<string, object>();
                foreach (DataRow newRow in newPosition.Rows)
                {
                    DataRow[] rows = oldPosition.Select("P1330_4_10='" + newRow["P1330_4_10"] + "'");
                    // Only positions not stored yet, or stored without a P1330_4_13 value for the
                    // current language, are written. A position already named in this language is
                    // left untouched, even if the template content has changed.
                    if (rows.Length <= 0 || Convert.IsDBNull(rows[0]["P1330_4_13" + this.Lang]))
                    {
                        newPositionValue.Clear();
                        // For an existing row only the current language's columns are written
                        // through Modify; its Guid, type, width and height stay as stored.
                        if (rows.Length > 0)
                        {
                            newPositionValue["P1330_4_13" + this.Lang] = newRow["P1330_4_13"];
                            if (object.Equals(newRow["P1330_4_12"], new Guid("{31E675D7-CC0F-4E82-AC90-4BB371495F07}")))
                            {
                                newPositionValue["P1330_4_21" + this.Lang] = newRow["P1330_4_21"];
                            }
                            else
                            {
                                string sourceFilePath = null;
                                // Only root-relative image paths are mapped and copied. Other
                                // values, such as absolute URLs, fall through to the branch that
                                // stores them unchanged.
                                if (newRow["P1330_4_18"].ToString().StartsWith("/"))
                                {
                                    sourceFilePath = this.Manager.MapPath((string)newRow["P1330_4_18"]);
                                }

                                if (sourceFilePath != null && File.Exists(sourceFilePath))
                                {
                                    string destFilePath = null;
                                    // The name is the current time to the millisecond (17 digits)
                                    // plus the source extension, and the same name is used for
                                    // both copies. An existing file with that name is not
                                    // overwritten, but the stored path still points to it.
                                    string fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(sourceFilePath);
                                    destFilePath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "position/sketch_map/";
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(destFilePath));
                                    // destFilePath stays a virtual path for storage; MapPath is
                                    // applied only for the folder, existence and copy calls.
                                    destFilePath = Path.Combine(destFilePath, fileName);
                                    if (!File.Exists(this.Manager.MapPath(destFilePath)))
                                    {
                                        File.Copy(sourceFilePath, this.Manager.MapPath(destFilePath));
                                    }

                                    // The same source image is copied into both the sketch_map and
                                    // image folders, and the two columns get the two virtual
                                    // paths.
                                    newPositionValue["P1330_4_16" + this.Lang] = destFilePath;

                                    destFilePath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "position/image/";
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(destFilePath));
                                    destFilePath = Path.Combine(destFilePath, fileName);
                                    if (!File.Exists(this.Manager.MapPath(destFilePath)))
                                    {
                                        File.Copy(sourceFilePath, this.Manager.MapPath(destFilePath));
                                    }
                                    
                                    newPositionValue["P1330_4_18" + this.Lang] = destFilePath;
                                }
                                else
                                {
                                    // When no copy is made, both columns get the original source
                                    // value.
                                    newPositionValue["P1330_4_16" + this.Lang] = newRow["P1330_4_18"];
                                    newPositionValue["P1330_4_18" + this.Lang] = newRow["P1330_4_18"];
                                }

                                newPositionValue["P1330_4_19" + this.Lang] = newRow["P1330_4_19"];
                            }

                            ((CalbeRio.IDbObject)positionObjectCurrentLang).Modify((int)rows[0]["P1330_4_11"], newPositionValue);
                        }
                        else
                        {
                            // This branch runs only when no stored row exists, so the Guid and
                            // type are written together with the current language's columns.
                            newPositionValue["P1330_4_10"] = newRow["P1330_4_10"];
                            newPositionValue["P1330_4_12"] = newRow["P1330_4_12"];
                            newPositionValue["P1330_4_13" + this.Lang] = newRow["P1330_4_13"];
                            if (object.Equals(newRow["P1330_4_12"], new Guid("{31E675D7-CC0F-4E82-AC90-4BB371495F07}")))
                            {
                                newPositionValue["P1330_4_21" + this.Lang] = newRow["P1330_4_21"];
                            }
                            else
                            {

                                string sourceFilePath = null;
                                if (newRow["P1330_4_18"].ToString().StartsWith("/"))
                                {
                                    sourceFilePath = this.Manager.MapPath((string)newRow["P1330_4_18"]);
                                }

                                if (sourceFilePath != null && File.Exists(sourceFilePath))
                                {
                                    string destFilePath = null;
                                    string fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(sourceFilePath);
                                    destFilePath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "position/sketch_map/";
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(destFilePath));
                                    destFilePath = Path.Combine(destFilePath, fileName);
                                    if (!File.Exists(this.Manager.MapPath(destFilePath)))
                                    {
                                        File.Copy(sourceFilePath, this.Manager.MapPath(destFilePath));
                                    }

                                    newPositionValue["P1330_4_16" + this.Lang] = destFilePath;

                                    destFilePath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "position/image/";
                                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(destFilePath));
                                    destFilePath = Path.Combine(destFilePath, fileName);
                                    if (!File.Exists(this.Manager.MapPath(destFilePath)))
                                    {
                                        File.Copy(sourceFilePath, this.Manager.MapPath(destFilePath));
                                    }

                                    newPositionValue["P1330_4_18" + this.Lang] = destFilePath;
                                }
                                else
                                {
                                    newPositionValue["P1330_4_16" + this.Lang] = newRow["P1330_4_18"];
                                    newPositionValue["P1330_4_18" + this.Lang] = newRow["P1330_4_18"];
                                }

                                newPositionValue["P1330_4_19" + this.Lang] = newRow["P1330_4_19"];

                                // Width and height are set only for image-type positions; the
                                // markup type gets neither.
                                newPositionValue["P1330_4_14"] = newRow["P1330_4_14"];
                                newPositionValue["P1330_4_15"] = newRow["P1330_4_15"];
                            }

                            ((CalbeRio.IDbObject)positionObjectCurrentLang).Add(newPositionValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 生成缓存文件
        /// </summary>
        public void GenerateCacheFile()
        {
            // One builder collects the text for both output files and is never cleared between
            // them.
            StringBuilder sb = new StringBuilder();

            StreamWriter sw = null;
            // Reading the paths through GetBasicSettings applies its rights check when CheckRight
            // is set; GenerateCacheFile has no check of its own.
            Dictionary<string, string> basicSettings = this.GetBasicSettings();
            using (IType typeObject = (IType)this.Manager.CreateObject("Type", this.InstanceID, this.Lang, false))
            {
                // Each type becomes a JavaScript function named "T" plus its P1330_1_2 Guid
                // without hyphens, with P1330_1_8 as the body, for example "function T<32 hex
                // digits>(options){…}".
                DataTable typeDataTable = typeObject.List(-1, -1, (Dictionary<string, object>)null, (Dictionary<string, string>)null);
                foreach (DataRow row in typeDataTable.Rows)
                {
                    sb.Append("function T" + ((Guid)row["P1330_1_2"]).ToString().Replace("-", "") + "(options){");
                    sb.Append(row["P1330_1_8"].ToString());
                    sb.Append("}");
                }

                // The first path is mapped and the file is overwritten (append is false) with the
                // type functions only.
                sw = new StreamWriter(this.Manager.MapPath(basicSettings["P1330_8_86"].ToString()), false, Encoding.UTF8);
                sw.Write(sb);
                sw.Close();
                sw = null;

                // This maps each type Guid to a "Resources:[…]" fragment, or to an empty string
                // when the type has no files.
                Dictionary<Guid, string> normalTypeResourceValues = new Dictionary<Guid, string>();
                using (CalbeRio.AdModule.Type.IResource typeResourceObject = (CalbeRio.AdModule.Type.IResource)this.Manager.CreateObject("Type.Resource", this.InstanceID, this.Lang, false))
                {
                    // Each resource URL is the module path, then "common/", the language and
                    // "/type/", then the type's P1330_1_3 and the file's P1330_2_1. For example,
                    // type 5 in "en" with files a.js and b.css gives
                    // Resources:["…common/en/type/5/a.js","…common/en/type/5/b.css"], with no
                    // trailing comma.
                    string typesVirtualRootPath = this.Manager.GetModulePath("CalbeRio.AdModule") + "common/" + this.Lang + "/type/";
                    foreach (DataRow row in typeDataTable.Rows)
                    {
                        string resources = string.Empty;
                        DataTable typeResources = typeResourceObject.ListFile((int)row["P1330_1_3"], string.Empty);
                        if (typeResources.Rows.Count > 0)
                        {
                            resources = "Resources:[";
                            for (int i = 0; i < typeResources.Rows.Count; i++)
                            {
                                if (i > 0)
                                {
                                    resources += ",";
                                }

                                resources += "\"" + typesVirtualRootPath + row["P1330_1_3"] + "/" + typeResources.Rows[i]["P1330_2_1"] + "\"";
                            }

                            resources += "]";
                        }

                        normalTypeResourceValues[(Guid)row["P1330_1_2"]] = resources;
                    }
                }

                using (IPosition positionObject = (IPosition)this.Manager.CreateObject("Position", this.InstanceID, this.Lang, false))
                {
                    // Only positions whose P1330_4_23 is false get a function.
                    DataTable dt = ((CalbeRio.IDbObject)positionObject).List(-1, -1, "P1330_4_23=false", null);
                    using (IAd adObject = (IAd)this.Manager.CreateObject("Ad", this.InstanceID, this.Lang, false))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // The ad filter keeps rows with P1330_5_39 true, P1330_5_40 false,
                            // P1330_5_30 equal to the position's P1330_4_10, and P1330_5_38 either
                            // null or later than the current time, written as a #…# date literal.
                            StringBuilder sbCondition = new StringBuilder();
                            sbCondition.Append("P1330_5_39=true AND ");
                            sbCondition.Append("P1330_5_40=false AND ");
                            sbCondition.Append("P1330_5_30=" + row["P1330_4_10"] + " AND ");
                            sbCondition.Append("(P1330_5_38 IS NULL OR P1330_5_38 > #" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)");

                            // Each position becomes "function P<ID>(){new T<type
                            // hex>({options}).Write();}". The options object is opened here and
                            // closed after the properties are appended.
                            sb.Append("function P" + row["P1330_4_11"].ToString() + "(){new T" + ((Guid)row["P1330_4_12"]).ToString().Replace("-", "") + "({");

                            DataTable dtAd = ((CalbeRio.IDbObject)adObject).List(-1, -1, sbCondition.ToString(), null);
                            // With no matching ads, the options come from the position's own
                            // columns as one-element arrays. Width and height are skipped when "0"
                            // and the text values when empty, and each property ends in a comma
                            // that is trimmed later.
                            if (dtAd.Rows.Count == 0)
                            {
                                if (row["P1330_4_14"].ToString() != "0")
                                {
                                    sb.Append("Widths:[" + row["P1330_4_14"] + "],");
                                }

                                if (row["P1330_4_15"].ToString() != "0")
                                {
                                    sb.Append("Heights:[" + row["P1330_4_15"] + "],");
                                }

                                if (row["P1330_4_18"].ToString() != "")
                                {
                                    sb.Append("Images:[\"" + row["P1330_4_18"] + "\"],");
                                }

                                if (row["P1330_4_19"].ToString() != "")
                                {
                                    sb.Append("Urls:[\"" + row["P1330_4_19"] + "\"],");
                                    sb.Append("UrlForHits:[\"" + row["P1330_4_19"] + "\"],");
                                }

                                if (row["P1330_4_17"].ToString() != "")
                                {
                                    sb.Append("Titles:[\"" + row["P1330_4_17"] + "\"],");
                                }

                                if (row["P1330_4_20"].ToString() != "")
                                {
                                    sb.Append("Codes:[\"" + this.Manager.Escape(row["P1330_4_20"]) + "\"],");
                                }

                                // This needs a listed type whose P1330_1_2 matches the position's
                                // P1330_4_12; with no match typeRows is empty and indexing it
                                // throws.
                                DataRow[] typeRows = typeDataTable.Select("P1330_1_2='" + row["P1330_4_12"] + "'");
                                if (typeRows[0]["P1330_1_9"].ToString() != "")
                                {
                                    sb.Append("Template:[\"" + typeRows[0]["P1330_1_9"] + "\"],");
                                }
                            }
                            else
                            {
                                // With ads, every property is an array with one entry per ad in
                                // the same order, so index i in every array describes the same ad.
                                sb.Append("Widths:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    // An ad width of "0" falls back to the position's width. For
                                    // example, ads with widths 0 and 300 on a position of width
                                    // 250 give Widths:[250,300].
                                    if (dtAd.Rows[i]["P1330_5_33"].ToString() == "0")
                                    {
                                        sb.Append(row["P1330_4_14"]);
                                    }
                                    else
                                    {
                                        sb.Append(dtAd.Rows[i]["P1330_5_33"]);
                                    }
                                }

                                sb.Append("],");

                                sb.Append("Heights:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    // Heights use the same rule: an ad height of "0" takes the
                                    // position's P1330_4_15.
                                    if (dtAd.Rows[i]["P1330_5_34"].ToString() == "0")
                                    {
                                        sb.Append(row["P1330_4_15"]);
                                    }
                                    else
                                    {
                                        sb.Append(dtAd.Rows[i]["P1330_5_34"]);
                                    }
                                }

                                sb.Append("],");

                                sb.Append("Images:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    // Images, URLs and titles are placed between quotes as they
                                    // are; only the code values below go through Manager.Escape.
                                    sb.Append("\"" + dtAd.Rows[i]["P1330_5_32"] + "\"");
                                }

                                sb.Append("],");

                                sb.Append("Urls:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    sb.Append("\"" + dtAd.Rows[i]["P1330_5_35"] + "\"");
                                }

                                sb.Append("],");

                                sb.Append("UrlForHits:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    // An ad without a URL gets an empty hit URL. Otherwise the hit
                                    // URL goes to calberio.aspx with Action=Ad, the instance, the
                                    // language, the ad's P1330_5_29 and the target URL,
                                    // URL-encoded, in Redirect.
                                    if (dtAd.Rows[i]["P1330_5_35"].ToString() == "")
                                    {
                                        sb.Append("\"\"");
                                    }
                                    else
                                    {
                                        sb.Append("\"" + this.Manager.GetWebPath() + "calberio.aspx?Action=Ad&InstanceID=" + this.InstanceID + "&Lang=" + this.Lang + "&ID=" + dtAd.Rows[i]["P1330_5_29"] + "&Redirect=" + HttpUtility.UrlEncode(dtAd.Rows[i]["P1330_5_35"].ToString()) + "\"");
                                    }
                                }

                                sb.Append("],");
                                sb.Append("Titles:[");

                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    sb.Append("\"" + dtAd.Rows[i]["P1330_5_31"] + "\"");
                                }

                                sb.Append("],");

                                sb.Append("Codes:[");
                                for (int i = 0; i < dtAd.Rows.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sb.Append(",");
                                    }

                                    sb.Append("\"" + this.Manager.Escape(dtAd.Rows[i]["P1330_5_36"]) + "\"");
                                }

                                sb.Append("],");

                                // The same type lookup as in the no-ad case adds the type's
                                // P1330_1_9 as Template when it is not empty.
                                DataRow[] typeRows = typeDataTable.Select("P1330_1_2='" + row["P1330_4_12"] + "'");
                                if (typeRows[0]["P1330_1_9"].ToString() != "")
                                {
                                    sb.Append("Template:[\"" + typeRows[0]["P1330_1_9"] + "\"],");
                                }
                            }

                            // The resource fragment for the position's type is appended when
                            // present; an empty fragment adds nothing and leaves the earlier
                            // trailing comma in place.
                            if (normalTypeResourceValues.ContainsKey((Guid)row["P1330_4_12"]))
                            {
                                sb.Append(normalTypeResourceValues[(Guid)row["P1330_4_12"]]);
                            }

                            // One trailing comma is removed so the object literal closes
                            // correctly. For example, "({Widths:[250],Heights:[60]," becomes
                            // "({Widths:[250],Heights:[60]" before "}).Write();}" is added. If no
                            // property was written, the last character is "{" and nothing is
                            // removed.
                            if (sb.ToString()[sb.Length - 1] == ',')
                            {
                                sb.Remove(sb.Length - 1, 1);
                            }

                            sb.Append("}).Write();}");
                        }
                    }
                }
            }

            // The second file receives the whole builder, which holds the type functions followed
            // by every position function.
            sw = new StreamWriter(this.Manager.MapPath(basicSettings["P1330_8_87"].ToString()), false, Encoding.UTF8);
            sw.Write(sb);
            sw.Close();
            sw = null;

            // JsMin runs on both mapped paths only after both files have been written and closed.
            JsMin jsm = new JsMin();
            jsm.Go(this.Manager.MapPath(basicSettings["P1330_8_86"].ToString()));
            jsm.Go(this.Manager.MapPath(basicSettings["P1330_8_87"].ToString()));
        }

        /// <summary>
        /// 管理器
        /// </summary>
        IManager IObject.Manager
        {
            // Both the getter and the setter of this explicit IObject member forward to the
            // inherited Manager property, so access through the interface and through the class
            // sees the same manager.
            get
            {
                return this.Manager;
            }

            set
            {
                this.Manager = value;
            }
        }
    }
}
