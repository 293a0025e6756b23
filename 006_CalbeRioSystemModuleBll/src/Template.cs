namespace CalbeRio.SystemModule.Bll
{
    using CalbeRio;
    using CalbeRio.SystemModule;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;

    /// <summary>对象 Template 模板</summary>
    public class Template : ObjectBase, ITemplate, IObject
    {
        /// <summary>初始化一个<see cref="Template">对象 Template 模板</see>类的实例。</summary>
        public Template(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

        /// <summary>对Http的响应进行额外的处理</summary>
        public override object ExecuteService(HttpContext context)
        {
            // Only two branches set a result: Add, which returns the new template's Guid, and
            // List. Every other operation returns null to the caller.
            object result = null;
            // The Operation query value picks the branch. A missing or unknown value reaches the
            // final else and throws an exception whose message is the resource key
            // lang_header_param.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Optional form fields are copied only when present, so Add's ContainsKey checks
                // leave the matching XML elements empty. The keys are the same column names that
                // Get and List use for these values.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["Name"];
                if (val != null) item["P1810_11_187"] = val;
                val = context.Request.Form["IsAdmin"];
                if (val != null) item["P1810_11_418"] = val;
                val = context.Request.Form["Description"];
                if (val != null) item["P1810_11_188"] = val;
                val = context.Request.Form["Version"];
                if (val != null) item["P1810_11_194"] = val;
                val = context.Request.Form["SystemVersion"];
                if (val != null) item["P1810_11_195"] = val;
                val = context.Request.Form["AuthorName"];
                if (val != null) item["P1810_11_191"] = val;
                val = context.Request.Form["AuthorID"];
                if (val != null) item["P1810_11_192"] = val;
                val = context.Request.Form["Organization"];
                if (val != null) item["P1810_11_193"] = val;
                // Language is stored even when the form lacks it, because Add reads this key
                // without a ContainsKey check. A request without Language therefore stops inside
                // Add when it calls ToString on the null value.
                item["P1810_11_196"] = context.Request.Form["Language"];
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Path names the template folder in the form GetTemplatePath expects. Modify does
                // nothing, silently, if that folder has no template.config.
                string path = context.Request.QueryString["Path"];
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = null;
                // Every field, Language included, is optional for Modify: only keys present in
                // changes are written, and the author fields are further gated inside Modify.
                val = context.Request.Form["Language"];
                if (val != null) changes["P1810_11_196"] = val;
                val = context.Request.Form["Name"];
                if (val != null) changes["P1810_11_187"] = val;
                val = context.Request.Form["IsAdmin"];
                if (val != null) changes["P1810_11_418"] = val;
                val = context.Request.Form["Description"];
                if (val != null) changes["P1810_11_188"] = val;
                val = context.Request.Form["Version"];
                if (val != null) changes["P1810_11_194"] = val;
                val = context.Request.Form["SystemVersion"];
                if (val != null) changes["P1810_11_195"] = val;
                val = context.Request.Form["AuthorName"];
                if (val != null) changes["P1810_11_191"] = val;
                val = context.Request.Form["AuthorID"];
                if (val != null) changes["P1810_11_192"] = val;
                val = context.Request.Form["Organization"];
                if (val != null) changes["P1810_11_193"] = val;
                this.Modify(path, changes);
            }
            else if (operation == "Delete")
            {
                // Delete removes both the template folder and its compiled cache folder, so Path
                // must name exactly one template.
                string path = context.Request.QueryString["Path"];
                this.Delete(path);
            }
            else if (operation == "List")
            {
                // The inherited HandleCommonList builds the listing from the request, and its
                // return value is passed back unchanged.
                result = this.HandleCommonList(context);
            }
            else if (operation == "ClearCache")
            {
                // ClearCache itself calls no ValidateRight; it only removes cached folders.
                string path = context.Request.QueryString["Path"];
                this.ClearCache(path);
            }
            else if (operation == "Encrypt")
            {
                // Encrypt and Decrypt take the same template path, and both skip the built-in
                // System/ template.
                string path = context.Request.QueryString["Path"];
                this.Encrypt(path);
            }
            else if (operation == "Decrypt")
            {
                string path = context.Request.QueryString["Path"];
                this.Decrypt(path);
            }
            else if (operation == "Install")
            {
                // Here Path is the virtual path of an uploaded zip package, not a template folder.
                // Install(string) extracts it and moves its top-level folders into the template
                // root.
                string file = context.Request.QueryString["Path"];
                this.Install(file);
            }
            else throw new Exception("lang_header_param");

            return result;
        }

        /// <summary>对上传的文件做特殊处理</summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Only the Install operation accepts uploads. The ref argument is passed straight
            // through, so the storage path rewritten by Install reaches the caller.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "Install") this.Install(fieldName, ref uploadFile, isLast);
            else throw new Exception("lang_header_param");
        }

        /// <summary>判断文件或目录是否位于指定目录之下</summary>
        private static bool IsInFolder(string folder, string path)
        {
            // The folder is normalised to a full path ending in exactly one separator, so a
            // sibling with a longer name cannot pass. With folder C:\t\T1, the path
            // C:\t\T10\a.aspx fails because it does not start with C:\t\T1\, while C:\t\T1\a.aspx
            // passes. GetFullPath resolves .. segments before the comparison, and case is ignored.
            // The folder itself, given without a trailing separator, is not reported as inside.
            string baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>根据模板路径获取某个模板信息</summary>
        public Dictionary<string, object> Get(string path)
        {
            // The right check runs only when CheckRight is set, and it passes Guid.Empty as the
            // object id.
            if (this.CheckRight) this.ValidateRight("Get", Guid.Empty);

            // template.config is preferred, but a folder with only website.config is still
            // readable; the result records in P1810_11_373 which file was used. The concatenation
            // relies on GetTemplatePath returning a path that ends with a separator.
            string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(path) + "template.config");
            if (!File.Exists(configFile)) configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(path) + "website.config");
            // A folder with neither file yields null rather than an empty dictionary, so callers
            // must test for null.
            if (!File.Exists(configFile)) return null;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFile);
            Dictionary<string, object> result = new Dictionary<string, object>();

            XmlNode id = xmlDoc.SelectSingleNode("//ID");
            // ID is the only mandatory element: a missing node throws NullReferenceException, and
            // non-Guid text throws FormatException. Every other element falls back to a default
            // below.
            result["P1810_11_185"] = new Guid(id.InnerText);

            id = xmlDoc.SelectSingleNode("//Name");
            if (id != null) result["P1810_11_187"] = id.InnerText;
            else result["P1810_11_187"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//IsAdmin");
            // Convert.ToBoolean accepts True or False in any letter case. Any other text,
            // including an empty element, throws FormatException.
            if (id != null) result["P1810_11_418"] = Convert.ToBoolean(id.InnerText);
            else result["P1810_11_418"] = false;

            id = xmlDoc.SelectSingleNode("//IsVisualEdit");
            if (id != null) result["P1810_11_453"] = Convert.ToBoolean(id.InnerText);
            else result["P1810_11_453"] = false;

            id = xmlDoc.SelectSingleNode("//Language");
            if (id != null) result["P1810_11_196"] = id.InnerText;
            else result["P1810_11_196"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//Version");
            if (id != null) result["P1810_11_194"] = id.InnerText;
            else result["P1810_11_194"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//SystemVersion");
            if (id != null) result["P1810_11_195"] = id.InnerText;
            else result["P1810_11_195"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//Description");
            if (id != null) result["P1810_11_188"] = id.InnerText;
            else result["P1810_11_188"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//AuthorName");
            if (id != null) result["P1810_11_191"] = id.InnerText;
            else result["P1810_11_191"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//AuthorID");
            // An empty AuthorID element is treated like a missing one and yields Guid.Empty
            // instead of a parse failure. Add writes this element even when no author id was
            // supplied.
            if (id != null && id.InnerText != "") result["P1810_11_192"] = new Guid(id.InnerText);
            else result["P1810_11_192"] = Guid.Empty;

            id = xmlDoc.SelectSingleNode("//Organization");
            if (id != null) result["P1810_11_193"] = id.InnerText;
            else result["P1810_11_193"] = string.Empty;

            id = xmlDoc.SelectSingleNode("//CreateTime");
            // A missing timestamp is reported as the current time, which is not written back, so
            // repeated calls return different values. Stored text is parsed with the current
            // culture, the same culture Add and Modify use when writing with DateTime.ToString.
            if (id != null) result["P1810_11_189"] = Convert.ToDateTime(id.InnerText);
            else result["P1810_11_189"] = DateTime.Now;

            id = xmlDoc.SelectSingleNode("//UpdateTime");
            if (id != null) result["P1810_11_190"] = Convert.ToDateTime(id.InnerText);
            else result["P1810_11_190"] = DateTime.Now;

            // The flag is true when the website.config fallback was used, which lets callers tell
            // website configurations from plain templates.
            result["P1810_11_373"] = configFile.Contains("website.config");
            return result;
        }

        /// <summary>添加一个新的模板</summary>
        public Guid Add(Dictionary<string, object> item)
        {
            // A new template gets a new Guid and a folder named T plus a zero-padded number that
            // is one higher than any existing numbered folder.
            if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

            // When the template root does not exist, the method returns Guid.Empty and creates
            // nothing.
            string templateRoot = this.Manager.MapPath(this.Manager.GetTemplatePath(null));
            if (!Directory.Exists(templateRoot)) return Guid.Empty;

            int maxFolderName = 0;
            // Only top-level folders starting with T are scanned. The regex then keeps just T
            // followed by digits, so folders such as Tabc or T1x do not affect numbering.
            foreach (string folder in Directory.GetDirectories(templateRoot, "T*", SearchOption.TopDirectoryOnly))
            {
                string name = Path.GetFileName(folder);
                if (Regex.IsMatch(name, "^T0*\\d+$", RegexOptions.Compiled))
                {
                    // TrimStart drops the leading T and any zeros after it, and stops at the first
                    // character outside that set. So T000012 becomes 12, and T000100 becomes 100.
                    int number = Convert.ToInt32(name.TrimStart(new char[] { 'T', '0' }));
                    if (number > maxFolderName) maxFolderName = number;
                }
            }
            // With no numbered folders the maximum stays 0, so the first template becomes number
            // 1.
            maxFolderName++;

            XmlDocument xmlDoc = new XmlDocument();
            // A fresh document is built rather than copying an existing template, so only the
            // elements written below exist in the new template.config.
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

            XmlNode id = null;
            // The same Guid is written to the ID element and returned. Get, List and the
            // P1810_11_185 condition later find the template by it.
            Guid result = Guid.NewGuid();
            id = xmlDoc.CreateElement("ID");
            xmlDoc.DocumentElement.AppendChild(id);
            id.InnerText = result.ToString();
            id = xmlDoc.CreateElement("Name");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_187")) id.InnerText = item["P1810_11_187"].ToString();
            // IsAdmin is written only when supplied; Get and List treat a missing element as
            // false.
            if (item.ContainsKey("P1810_11_418"))
            {
                id = xmlDoc.CreateElement("IsAdmin");
                xmlDoc.DocumentElement.AppendChild(id);
                id.InnerText = item["P1810_11_418"].ToString();
            }
            id = xmlDoc.CreateElement("Description");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_188")) id.InnerText = item["P1810_11_188"].ToString();
            id = xmlDoc.CreateElement("Language");
            xmlDoc.DocumentElement.AppendChild(id);
            // Language is the one required key: a missing key throws KeyNotFoundException, and a
            // null value throws when ToString is called.
            id.InnerText = item["P1810_11_196"].ToString();
            id = xmlDoc.CreateElement("Version");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_194")) id.InnerText = item["P1810_11_194"].ToString();
            id = xmlDoc.CreateElement("SystemVersion");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_195")) id.InnerText = item["P1810_11_195"].ToString();
            id = xmlDoc.CreateElement("AuthorName");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_191")) id.InnerText = item["P1810_11_191"].ToString();
            id = xmlDoc.CreateElement("AuthorID");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_192")) id.InnerText = item["P1810_11_192"].ToString();
            id = xmlDoc.CreateElement("Organization");
            xmlDoc.DocumentElement.AppendChild(id);
            if (item.ContainsKey("P1810_11_193")) id.InnerText = item["P1810_11_193"].ToString();
            id = xmlDoc.CreateElement("CreateTime");
            xmlDoc.DocumentElement.AppendChild(id);
            // Both timestamps use DateTime.ToString with the current culture, which
            // Convert.ToDateTime in Get and List parses back.
            id.InnerText = DateTime.Now.ToString();
            id = xmlDoc.CreateElement("UpdateTime");
            xmlDoc.DocumentElement.AppendChild(id);
            id.InnerText = DateTime.Now.ToString();

            // The number is left-padded with zeros to at least six digits. For 42 (length 2) the
            // loop adds 4 zeros, giving T000042. For 1234567 (already 7 digits) the count is 0 and
            // the name is T1234567.
            string uppercaseFolderName = "T";
            for (int i = 0, count = Math.Max(6, maxFolderName.ToString().Length) - maxFolderName.ToString().Length; i < count; i++)
            {
                uppercaseFolderName += "0";
            }
            uppercaseFolderName += maxFolderName;
            string fullPath = Path.Combine(templateRoot, uppercaseFolderName);
            // The folder is created before saving because XmlDocument.Save does not create missing
            // directories.
            this.Manager.MakeSureFolderExist(fullPath);
            xmlDoc.Save(Path.Combine(fullPath, "template.config"));
            return result;
        }

        /// <summary>根据模板路径修改某个模板的配置信息</summary>
        public void Modify(string path, Dictionary<string, object> changes)
        {
            // Only template.config can be edited here. A template that has only website.config is
            // left unchanged, and the method returns without error.
            if (this.CheckRight) this.ValidateRight("Modify", Guid.Empty);

            string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(path) + "template.config");
            if (!File.Exists(configFile)) return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFile);

            XmlNode node = null;
            // Each supplied key follows the same find-or-create pattern. The first matching
            // element anywhere in the document is reused, otherwise a new one is appended to the
            // root, and its text is replaced with the value's ToString.
            if (changes.ContainsKey("P1810_11_187"))
            {
                node = xmlDoc.SelectSingleNode("//Name");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Name");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_187"].ToString();
            }
            if (changes.ContainsKey("P1810_11_418"))
            {
                node = xmlDoc.SelectSingleNode("//IsAdmin");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("IsAdmin");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_418"].ToString();
            }
            if (changes.ContainsKey("P1810_11_188"))
            {
                node = xmlDoc.SelectSingleNode("//Description");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Description");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_188"].ToString();
            }
            if (changes.ContainsKey("P1810_11_196"))
            {
                node = xmlDoc.SelectSingleNode("//Language");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Language");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_196"].ToString();
            }
            if (changes.ContainsKey("P1810_11_194"))
            {
                node = xmlDoc.SelectSingleNode("//Version");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Version");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_194"].ToString();
            }
            if (changes.ContainsKey("P1810_11_195"))
            {
                node = xmlDoc.SelectSingleNode("//SystemVersion");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("SystemVersion");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_11_195"].ToString();
            }

            // Author fields change only when the document has no Right element or its text is
            // exactly 3. Otherwise any supplied author values are dropped silently, while the
            // other changes are still saved.
            node = xmlDoc.SelectSingleNode("//Right");
            if (node == null || node.InnerText == "3")
            {
                if (changes.ContainsKey("P1810_11_191"))
                {
                    node = xmlDoc.SelectSingleNode("//AuthorName");
                    if (node == null)
                    {
                        node = xmlDoc.CreateElement("AuthorName");
                        xmlDoc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_11_191"].ToString();
                }
                if (changes.ContainsKey("P1810_11_192"))
                {
                    node = xmlDoc.SelectSingleNode("//AuthorID");
                    if (node == null)
                    {
                        node = xmlDoc.CreateElement("AuthorID");
                        xmlDoc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_11_192"].ToString();
                }
                if (changes.ContainsKey("P1810_11_193"))
                {
                    node = xmlDoc.SelectSingleNode("//Organization");
                    if (node == null)
                    {
                        node = xmlDoc.CreateElement("Organization");
                        xmlDoc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_11_193"].ToString();
                }
            }

            // UpdateTime is refreshed and the file is saved on every call, even when changes holds
            // none of the known keys.
            node = xmlDoc.SelectSingleNode("//UpdateTime");
            if (node == null)
            {
                node = xmlDoc.CreateElement("UpdateTime");
                xmlDoc.DocumentElement.AppendChild(node);
            }
            node.InnerText = DateTime.Now.ToString();
            xmlDoc.Save(configFile);
        }

        /// <summary>根据模板路径删除某个模板</summary>
        public void Delete(string path)
        {
            // The right is checked before either folder is touched.
            if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

            string templateFolder = this.Manager.MapPath(this.Manager.GetTemplatePath(path));
            if (Directory.Exists(templateFolder)) this.Manager.DeleteFolder(templateFolder, true);

            // The template's compiled cache folder is removed as well, using the false flag of
            // GetCachedTemplatePath. ClearCache removes both the false and the true variants.
            templateFolder = this.Manager.MapPath(this.Manager.GetCachedTemplatePath(path, null, false));
            if (Directory.Exists(templateFolder)) this.Manager.DeleteFolder(templateFolder, true);
        }

        /// <summary>获取模板列表</summary>
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            // Public wrapper; the scan, filtering and paging all happen in _List.
            return _List(page, pageSize, condition, sort);
        }

        /// <summary>获取模板列表</summary>
        protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            // Returns null when the template root is missing, and a table with no rows when no
            // configuration matches.
            if (this.CheckRight) this.ValidateRight("List", Guid.Empty);
            string templateRoot = this.Manager.MapPath(this.Manager.GetTemplatePath(null));
            if (!Directory.Exists(templateRoot)) return null;

            DataTable modules = null;

            // The columns hold, in order: the id, the resolved value of the module whose Mark is
            // empty, the relative folder, the name, IsAdmin, IsVisualEdit, whether the row came
            // from website.config, and the creation time.
            DataTable table = new DataTable();
            table.Columns.Add("P1810_11_185", typeof(Guid));
            table.Columns.Add("P1810_11_378", typeof(string));
            table.Columns.Add("P1810_11_186", typeof(string));
            table.Columns.Add("P1810_11_187", typeof(string));
            table.Columns.Add("P1810_11_418", typeof(bool));
            table.Columns.Add("P1810_11_453", typeof(bool));
            table.Columns.Add("P1810_11_373", typeof(bool));
            table.Columns.Add("P1810_11_189", typeof(DateTime));

            // page is 1-based, so page 3 with pageSize 10 skips the first 20 matching templates. A
            // pageSize of -1 turns paging off, and page is then ignored.
            int pageStartIndex = (page - 1) * pageSize, rowCount = 0, count = 0;

            List<string> allFiles = new List<string>();
            // Both searches recurse through all subfolders. Every template.config is processed
            // before any website.config, so paging order follows that split and then the order in
            // which GetFiles returns files.
            allFiles.AddRange(Directory.GetFiles(templateRoot, "template.config", SearchOption.AllDirectories));
            // website.config files are included unless the condition holds P1810_11_373 with a
            // false value. A true value does not restrict the list to website.config;
            // template.config entries are still listed.
            if (condition == null || !condition.ContainsKey("P1810_11_373") || Convert.ToBoolean(condition["P1810_11_373"]))
                allFiles.AddRange(Directory.GetFiles(templateRoot, "website.config", SearchOption.AllDirectories));

            foreach (string configFile in allFiles)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);

                XmlNode node = null;
                // Every listed file must contain a parseable ID, so one bad file makes the whole
                // listing throw.
                Guid id = new Guid(xmlDoc.SelectSingleNode("//ID").InnerText);

                string name = string.Empty;
                node = xmlDoc.SelectSingleNode("//Name");
                if (node != null) name = node.InnerText;

                bool isAdmin = false;
                node = xmlDoc.SelectSingleNode("//IsAdmin");
                if (node != null) isAdmin = Convert.ToBoolean(node.InnerText);

                bool isVisualEdit = false;
                node = xmlDoc.SelectSingleNode("//IsVisualEdit");
                if (node != null) isVisualEdit = Convert.ToBoolean(node.InnerText);

                DateTime createTime = DateTime.Now;
                node = xmlDoc.SelectSingleNode("//CreateTime");
                if (node != null) createTime = Convert.ToDateTime(node.InnerText);

                string moduleNamespace = string.Empty;
                // The module whose Mark attribute is empty is treated as the template's own
                // module. Its ModuleID attribute is what the next step resolves.
                node = xmlDoc.SelectSingleNode("//Modules/Module[@Mark='']");
                if (node != null) moduleNamespace = node.Attributes["ModuleID"].Value;

                // A ModuleID containing Guid-shaped text is replaced by the P1810_5_116 value of
                // that module, or by an empty string when no module has that id. The regex allows
                // optional braces and hyphens and is not anchored. Any other text is kept as it
                // is.
                if (Regex.IsMatch(moduleNamespace, "\\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\\}?"))
                {
                    // The module table is fetched at most once per call, on the first template
                    // that needs it, and is reused for the remaining files.
                    if (modules == null)
                    {
                        using (IModule bllModule = (IModule)this.Manager.CreateObject("Module", this.InstanceID, this.Lang, false))
                        {
                            modules = bllModule.List(-1, -1, (string)null, (string)null);
                        }
                    }

                    // The filter builds a Guid from the whole attribute value, so the value must
                    // parse completely as a Guid, not merely contain one.
                    DataRow[] rows = modules.Select("P1810_5_110='" + new Guid(moduleNamespace) + "'");
                    if (rows.Length == 0) moduleNamespace = string.Empty;
                    else moduleNamespace = rows[0]["P1810_5_116"].ToString();
                }

                // The folder is expressed relative to the template root, with forward slashes and
                // a trailing slash. It is produced by cutting the root's length off the config
                // path and dropping the file name.
                string templateFolder = Path.GetDirectoryName(configFile.Substring(templateRoot.Length)).Replace('\\', '/') + '/';
                if (condition != null)
                {
                    if (condition.ContainsKey("P1810_11_185"))
                    {
                        // A string id in the condition is converted to a Guid once and stored back
                        // into the caller's dictionary. Later files then compare Guids directly,
                        // and the caller sees the converted value.
                        if (!(condition["P1810_11_185"] is Guid)) condition["P1810_11_185"] = new Guid(condition["P1810_11_185"].ToString());
                        if ((Guid)condition["P1810_11_185"] != id) continue;
                    }
                    // The module filter uses object.Equals, so the condition must hold a string
                    // with exactly the resolved text. IsAdmin is compared after Convert.ToBoolean.
                    if (condition.ContainsKey("P1810_11_378") && !object.Equals(condition["P1810_11_378"], moduleNamespace)
                        || condition.ContainsKey("P1810_11_418") && Convert.ToBoolean(condition["P1810_11_418"]) != isAdmin)
                        continue;
                }

                // Paging counts only templates that passed the filters. The first pageStartIndex
                // of them are skipped, and the loop stops as soon as pageSize rows have been
                // added.
                if (pageSize != -1)
                {
                    if (rowCount < pageStartIndex)
                    {
                        rowCount++;
                        continue;
                    }
                    if (count == pageSize) break;
                }

                DataRow row = table.NewRow();
                row["P1810_11_185"] = id;
                row["P1810_11_378"] = moduleNamespace;
                row["P1810_11_186"] = templateFolder;
                row["P1810_11_187"] = name;
                row["P1810_11_418"] = isAdmin;
                row["P1810_11_453"] = isVisualEdit;
                // This is the same website.config test as in Get, applied to the full path of the
                // file that produced the row.
                row["P1810_11_373"] = configFile.Contains("website.config");
                row["P1810_11_189"] = createTime;
                table.Rows.Add(row);

                count++;
            }

            return table;
        }

        /// <summary>获取模板列表</summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The sort argument is ignored. The text is split at " and " or " AND ", then each
            // part is split at '='. For example, "P1810_11_418=true and P1810_11_373=false"
            // becomes those two keys with the strings "true" and "false".
            Dictionary<string, object> pairedCondition = null;
            if (!string.IsNullOrEmpty(condition))
            {
                pairedCondition = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string eachCondition in conditions)
                {
                    string[] pair = eachCondition.Split(new char[] { '=' });
                    // Only the text before the first '=' and the text up to any second '=' are
                    // kept. Quotes and spaces around '=' stay part of the key or value, and an
                    // entry without '=' throws IndexOutOfRangeException.
                    pairedCondition[pair[0]] = pair[1];
                }
            }
            return this._List(page, pageSize, pairedCondition, null);
        }

        /// <summary>获取模板列表记录个数</summary>
        public int GetRecordCount(Dictionary<string, object> condition)
        {
            // With no condition, the count is the number of template.config and website.config
            // files found recursively under the root. The files are not read, and no right check
            // runs.
            if (condition == null)
            {
                string templateRoot = this.Manager.MapPath(this.Manager.GetTemplatePath(null));
                List<string> allFiles = new List<string>();
                allFiles.AddRange(Directory.GetFiles(templateRoot, "template.config", SearchOption.AllDirectories));
                allFiles.AddRange(Directory.GetFiles(templateRoot, "website.config", SearchOption.AllDirectories));
                return allFiles.Count;
            }

            // With a condition, the full unpaged list is built and its rows are counted, so
            // filters behave exactly as in List.
            DataTable table = this._List(-1, -1, condition, null);
            return table.Rows.Count;
        }

        /// <summary>获取模板列表记录个数</summary>
        public int GetRecordCount(string condition)
        {
            // Uses the same parsing as List(string); the counting is done by the dictionary
            // overload.
            Dictionary<string, object> pairedCondition = null;
            if (!string.IsNullOrEmpty(condition))
            {
                pairedCondition = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string eachCondition in conditions)
                {
                    string[] pair = eachCondition.Split(new char[] { '=' });
                    pairedCondition[pair[0]] = pair[1];
                }
            }
            return this.GetRecordCount(pairedCondition);
        }

        /// <summary>清除缓存中的模板编译文件</summary>
        public void ClearCache(string path)
        {
            // Deletes the cached folders for both values of the last GetCachedTemplatePath
            // argument; the template itself stays untouched.
            string folder = this.Manager.MapPath(this.Manager.GetCachedTemplatePath(path, null, false));
            if (Directory.Exists(folder)) this.Manager.DeleteFolder(folder, true);

            folder = this.Manager.MapPath(this.Manager.GetCachedTemplatePath(path, null, true));
            if (Directory.Exists(folder)) this.Manager.DeleteFolder(folder, true);
        }

        /// <summary>加密某个模块模板目录下所有的页面</summary>
        public void Encrypt(string path)
        {
            // Whole-template encryption walks every page file and hands each one to Page.Encrypt.
            if (this.CheckRight) this.ValidateRight("Encrypt", Guid.Empty);

            // The built-in System/ template is never encrypted; Page.Encrypt and Page.Decrypt
            // refuse it as well.
            if (path == "System/") return;

            // The Page object is created for instance 0 with checkRight false, so its per-file
            // right checks are skipped after this single Encrypt check. The using block disposes
            // it after the loop.
            using (CalbeRio.SystemModule.Template.IPage bllPage = (CalbeRio.SystemModule.Template.IPage)this.Manager.CreateObject("Template.Page", 0, this.Lang, false))
            {
                string templatePath = this.Manager.MapPath(this.Manager.GetTemplatePath(path));
                // The pattern matches page files such as x.dwt.aspx and x.dwt.ascx anywhere under
                // the template, but not their .e encrypted copies.
                string[] pageFiles = Directory.GetFiles(templatePath, "*.dwt.as?x", SearchOption.AllDirectories);
                foreach (string pageFile in pageFiles)
                {
                    // Page.Encrypt rebuilds the full path from the template path plus this
                    // remainder, so the remainder must begin right after the mapped template
                    // folder.
                    bllPage.Encrypt(path, pageFile.Substring(templatePath.Length));
                }
            }
            // Pages are refreshed once, after all files have been converted, rather than after
            // each file.
            this.Manager.UpdatePages();
        }

        /// <summary>解密某个模块模板目录下所有的页面</summary>
        public void Decrypt(string path)
        {
            if (this.CheckRight) this.ValidateRight("Decrypt", Guid.Empty);

            if (path == "System/") return;

            using (CalbeRio.SystemModule.Template.IPage bllPage = (CalbeRio.SystemModule.Template.IPage)this.Manager.CreateObject("Template.Page", 0, this.Lang, false))
            {
                string templatePath = this.Manager.MapPath(this.Manager.GetTemplatePath(path));
                // Only .e files are selected. Page.Decrypt writes the plain file next to each one
                // and then deletes the .e file.
                string[] pageFiles = Directory.GetFiles(templatePath, "*.dwt.as?x.e", SearchOption.AllDirectories);
                foreach (string pageFile in pageFiles)
                {
                    bllPage.Decrypt(path, pageFile.Substring(templatePath.Length));
                }
            }
            this.Manager.UpdatePages();
        }

        /// <summary>安装模板到当前实例</summary>
        public void Install(string path)
        {
            // The package is unpacked into a folder under the cache path whose name is the current
            // time to the second.
            string templatePackFile = this.Manager.MapPath(path);
            string tempFolder = this.Manager.MapPath(this.Manager.GetCachePath() + "/" + DateTime.Now.ToString("yyyyMMddhhmmss"));

            FastZip zipFile = new FastZip();
            // An empty file filter makes FastZip extract every entry of the package.
            zipFile.ExtractZip(templatePackFile, tempFolder, string.Empty);

            // 检查模板是否存在
            string templateRoot = this.Manager.MapPath(this.Manager.GetTemplatePath(null));
            // Every top-level folder of the package is checked before any is moved, so an
            // exception thrown here leaves the template root unchanged.
            string[] folders = Directory.GetDirectories(tempFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                if (Directory.Exists(Path.Combine(templateRoot + name)))
                {
                    throw new Exception("lang_template_exist");
                }
            }

            // 挪动模板目录
            foreach (string folder in folders)
            {
                // Folders keep their package names, so each installed template's path is its
                // top-level folder name. Loose files at the package root are not moved and are
                // removed along with the temporary folder.
                string name = Path.GetFileName(folder);
                Directory.Move(folder, Path.Combine(templateRoot, name));
            }

            // 清理临时目录
            this.Manager.DeleteFolder(tempFolder, true);
        }

        /// <summary>
        /// 分块上传一个文件
        /// </summary>
        public void Install(string fieldName, ref string uploadFile, bool isLast)
        {
            // The right is checked on every chunk call, first and last alike.
            if (this.CheckRight) this.ValidateRight("Install", Guid.Empty);

            HttpRequest request = HttpContext.Current.Request;
            if (!isLast)
            {
                // For intermediate chunks, the storage path is rewritten to a virtual path under
                // the cache folder, which is created on demand.
                string savePath = this.Manager.GetCachePath();
                if (!Directory.Exists(this.Manager.MapPath(savePath))) this.Manager.MakeSureFolderExist(this.Manager.MapPath(savePath));
                // Convert.ToBoolean returns false for a missing query value, so by default the
                // client's file name is kept. With UploadFileNameBySystem set to true, the name
                // becomes the current time in yyyyMMddHHmmss form plus the original extension,
                // such as .zip.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = Path.Combine(savePath, DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile));
                else
                    uploadFile = Path.Combine(savePath, uploadFile);
            }
            else
            {
                // On the last call, uploadFile must hold the virtual path set by an earlier call.
                // The package is installed first and deleted only afterwards, so a failing install
                // leaves the package file in the cache.
                this.Install(uploadFile);
                File.Delete(this.Manager.MapPath(uploadFile));
            }
        }

        #region IObject 成员

        /// <summary>
        /// Explicit IObject implementation that forwards to the inherited Manager, which supplies
        /// the paths and shared data used throughout this class.
        /// </summary>
        IManager IObject.Manager
        {
            get { return this.Manager; }
            set { this.Manager = value; }
        }

        #endregion

        /// <summary>对象 Module 模块</summary>
        public class Module : ObjectBase, CalbeRio.SystemModule.Template.IModule, IObject
        {
            /// <summary>初始化一个<see cref="Module">对象 Module 模块</see>类的实例。</summary>
            public Module(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

            /// <summary>对Http的响应进行额外的处理</summary>
            public override object ExecuteService(HttpContext context)
            {
                // Uses the same dispatch scheme as the outer ExecuteService; only List returns a
                // value.
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    // The template is named by the TemplatePath query value. The three form fields
                    // are copied even when missing, and Add calls ToString on each, so all three
                    // must be posted.
                    string templatePath = context.Request.QueryString["TemplatePath"];

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1810_15_176"] = context.Request.Form["ModuleID"];
                    item["P1810_15_178"] = context.Request.Form["JustData"];
                    item["P1810_15_177"] = context.Request.Form["Mark"];

                    this.Add(templatePath, item);
                }
                else if (operation == "Delete")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];

                    // The binding to remove is chosen by its Mark, which comes from the _Mark
                    // query value rather than from a form field.
                    string mark = context.Request.QueryString["_Mark"];

                    this.Delete(templatePath, mark);
                }
                else if (operation == "List")
                {
                    result = this.HandleCommonList(context);
                }
                else throw new Exception("lang_header_param");

                return result;
            }

            /// <summary>根据模板路径添加某个模块</summary>
            public void Add(string templatePath, Dictionary<string, object> item)
            {
                // Each binding is a Module element with ModuleID, JustData and Mark attributes,
                // inside a Modules element of the template's template.config.
                if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "template.config");
                // As in Template.Modify, a template that has only website.config cannot take
                // bindings, and the call returns silently.
                if (!File.Exists(configFile)) return;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);

                // The Modules element is created on first use, so templates without bindings need
                // not carry an empty one.
                XmlNode modules = xmlDoc.SelectSingleNode("//Modules");
                if (modules == null)
                {
                    modules = xmlDoc.CreateElement("Modules");
                    xmlDoc.DocumentElement.AppendChild(modules);
                }

                // Marks are unique per template and compared without regard to case. If a binding
                // with the same Mark exists, the method returns without saving, so adding Mark
                // News when news exists changes nothing.
                foreach (XmlNode child in modules.ChildNodes)
                {
                    string towardMark = child.Attributes["Mark"].Value.ToLower();
                    string fromMark = item["P1810_15_177"].ToString().ToLower();
                    if (towardMark == fromMark)
                    {
                        return;
                    }
                }

                XmlNode node = xmlDoc.CreateElement("Module");

                XmlAttribute attribute = xmlDoc.CreateAttribute("ModuleID");
                attribute.Value = item["P1810_15_176"].ToString();
                node.Attributes.Append(attribute);

                attribute = xmlDoc.CreateAttribute("JustData");
                attribute.Value = item["P1810_15_178"].ToString();
                node.Attributes.Append(attribute);

                attribute = xmlDoc.CreateAttribute("Mark");
                attribute.Value = item["P1810_15_177"].ToString();
                node.Attributes.Append(attribute);
                modules.AppendChild(node);

                // UpdateTime is refreshed only when a binding was actually added.
                node = xmlDoc.SelectSingleNode("//UpdateTime");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("UpdateTime");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = DateTime.Now.ToString();

                xmlDoc.Save(configFile);

                // UpdateExtraInstances is called only after the changed file has been saved.
                this.Manager.UpdateExtraInstances();
            }

            /// <summary>根据模板路径删除某个模块</summary>
            public void Delete(string templatePath, string mark)
            {
                if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

                // A missing template.config, or a missing Modules element below, ends the call
                // without saving or notifying.
                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "template.config");
                if (!File.Exists(configFile)) return;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);

                XmlNode modules = xmlDoc.SelectSingleNode("//Modules");
                if (modules == null) return;

                // Every binding whose Mark matches, ignoring case, is removed, and i-- compensates
                // for the shift. With marks A, b, B and mark b: removing index 1 moves B to index
                // 1, i goes back to 0, and the loop increment returns to 1, so B is removed too.
                for (int i = 0; i < modules.ChildNodes.Count; i++)
                {
                    string towardMark = modules.ChildNodes[i].Attributes["Mark"].Value.ToLower();
                    string fromMark = mark.ToLower();
                    if (towardMark == fromMark)
                    {
                        modules.RemoveChild(modules.ChildNodes[i]);
                        i--;
                    }
                }

                // UpdateTime, the save and UpdateExtraInstances all run even when no binding
                // matched.
                XmlNode node = xmlDoc.SelectSingleNode("//UpdateTime");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("UpdateTime");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = DateTime.Now.ToString();

                xmlDoc.Save(configFile);

                this.Manager.UpdateExtraInstances();
            }

            /// <summary>获取模块列表</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                // Wrapper over _List.
                return this._List(page, pageSize, condition, sort);
            }

            /// <summary>获取模块列表</summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                // page, pageSize and sort are ignored: every binding of the template is returned.
                if (this.CheckRight) this.ValidateRight("List", Guid.Empty);
                // The template path condition P1810_15_175 is required; without it the result is
                // null rather than an exception.
                if (!condition.ContainsKey("P1810_15_175")) return null;

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(condition["P1810_15_175"].ToString()) + "template.config");
                // Unlike Add and Delete, listing also reads website.config when no template.config
                // exists.
                if (!File.Exists(configFile)) configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(condition["P1810_15_175"].ToString()) + "website.config");
                if (!File.Exists(configFile)) return null;

                DataTable modules = null;

                DataTable table = new DataTable();
                table.Columns.Add("P1810_15_176", typeof(String));
                table.Columns.Add("P1810_15_178", typeof(bool));
                table.Columns.Add("P1810_15_177", typeof(String));

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);

                XmlNode node = xmlDoc.SelectSingleNode("//Modules");
                // A template without a Modules element gives an empty table that still has the
                // three columns.
                if (node == null) return table;

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    string value = node.ChildNodes[i].Attributes["ModuleID"].Value;
                    // A Guid-shaped ModuleID is replaced by that module's P1810_5_116 value, or by
                    // an empty string if no module has that id. The module table is loaded once,
                    // on first need.
                    if (Regex.IsMatch(value, "\\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\\}?"))
                    {
                        if (modules == null)
                        {
                            using (IModule bllModule = (IModule)this.Manager.CreateObject("Module", this.InstanceID, this.Lang, false))
                            {
                                modules = bllModule.List(-1, -1, (string)null, (string)null);
                            }
                        }

                        DataRow[] rows = modules.Select("P1810_5_110='" + new Guid(value) + "'");
                        if (rows.Length == 0) value = string.Empty;
                        else value = rows[0]["P1810_5_116"].ToString();
                    }

                    DataRow row = table.NewRow();
                    row["P1810_15_176"] = value;
                    row["P1810_15_177"] = node.ChildNodes[i].Attributes["Mark"].Value;
                    // The binding with an empty Mark always reports JustData as false, whatever
                    // its attribute says; other bindings parse the attribute with
                    // Convert.ToBoolean.
                    if (row["P1810_15_177"].ToString() == "") row["P1810_15_178"] = false;
                    else row["P1810_15_178"] = Convert.ToBoolean(node.ChildNodes[i].Attributes["JustData"].Value);
                    table.Rows.Add(row);
                }

                return table;
            }

            /// <summary>获取模块列表</summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Values are not unquoted here, so the template path must be written without
                // quotes.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.List(page, pageSize, pairedCondition, null);
            }

            /// <summary>获取模块列表记录个数</summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counting goes through the full binding list, since _List ignores paging.
                DataTable table = this.List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>获取模块列表记录个数</summary>
            public int GetRecordCount(string condition)
            {
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.GetRecordCount(pairedCondition);
            }

            #region IObject 成员

            /// <summary>
            /// Explicit IObject implementation forwarding to the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion
        }

        /// <summary>对象 Page 页面</summary>
        public class Page : ObjectBase, CalbeRio.SystemModule.Template.IPage, IObject
        {
            /// <summary>初始化一个<see cref="Page">对象 Page 页面</see>类的实例。</summary>
            public Page(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

            /// <summary>对Http的响应进行额外的处理</summary>
            public override object ExecuteService(HttpContext context)
            {
                // Uses the same dispatch scheme; only List returns a value. The other operations
                // read TemplatePath and, where needed, PathInTemplate or Folder from the query.
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string val = null;
                    // PathInTemplate is always copied because Add appends it to the template path
                    // without a check. Content must also be posted, since Add reads P1810_12_168
                    // without a ContainsKey check.
                    item["P1810_12_166"] = context.Request.Form["PathInTemplate"];
                    val = context.Request.Form["Content"];
                    if (val != null) item["P1810_12_168"] = val;

                    this.Add(templatePath, item);
                }
                else if (operation == "Modify")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string pathInTemplate = context.Request.QueryString["PathInTemplate"];

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string val = null;
                    // Without a Content field, Modify changes nothing on disk but still refreshes
                    // pages.
                    val = context.Request.Form["Content"];
                    if (val != null) changes["P1810_12_168"] = val;

                    this.Modify(templatePath, pathInTemplate, changes);
                }
                else if (operation == "Delete")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string pathInTemplate = context.Request.QueryString["PathInTemplate"];

                    this.Delete(templatePath, pathInTemplate);
                }
                else if (operation == "List")
                {
                    result = this.HandleCommonList(context);
                }
                else if (operation == "AddFolder")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string folder = context.Request.QueryString["Folder"];

                    this.AddFolder(templatePath, folder);
                }
                else if (operation == "DeleteFolder")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string folder = context.Request.QueryString["Folder"];

                    this.DeleteFolder(templatePath, folder);
                }
                else if (operation == "Encrypt")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string pathInTemplate = context.Request.QueryString["PathInTemplate"];

                    this.Encrypt(templatePath, pathInTemplate);
                }
                else if (operation == "Decrypt")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string pathInTemplate = context.Request.QueryString["PathInTemplate"];

                    this.Decrypt(templatePath, pathInTemplate);
                }
                else throw new Exception("lang_header_param");

                return result;
            }

            /// <summary>根据模板路径、页面路径获取某个模板页面</summary>
            public Dictionary<string, object> Get(string templatePath, string pathInTemplate)
            {
                if (this.CheckRight) this.ValidateRight("Get", Guid.Empty);

                string pageFile;
                // A template path starting with / is treated as a virtual folder in its own right,
                // such as a module's page folder; both the file path and the containment root are
                // built from it. Any other value is resolved under the template root.
                if (templatePath.StartsWith("/")) pageFile = this.Manager.MapPath(templatePath + pathInTemplate);
                else pageFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + pathInTemplate);
                string pageRoot = templatePath.StartsWith("/") ? this.Manager.MapPath(templatePath) : this.Manager.MapPath(this.Manager.GetTemplatePath(null));
                // The file must stay inside that root once .. segments are resolved. Otherwise, or
                // when the file is missing, null is returned.
                if (!IsInFolder(pageRoot, pageFile)) return null;
                if (!File.Exists(pageFile)) return null;

                Dictionary<string, object> result = new Dictionary<string, object>();

                // File.OpenText reads UTF-8 and recognises a byte order mark, which matches how
                // Add and Modify write with Encoding.UTF8.
                StreamReader sr = File.OpenText(pageFile);
                // Encrypted pages end in .e and are decrypted with a key formed from the file's
                // creation time as HHmmssff. For example, a file created at 09:05:07.43 gives
                // 09050743; eight ASCII digits make the eight bytes DES needs. A wrong key yields
                // an empty string, not an exception.
                if (Path.GetExtension(pageFile) == ".e")
                    result["P1810_12_168"] = this.DecryptContent(File.GetCreationTime(pageFile).ToString("HHmmssff"), sr.ReadToEnd());
                else
                    result["P1810_12_168"] = sr.ReadToEnd();
                sr.Close();
                sr = null;

                return result;
            }

            /// <summary>根据模板路径新建某个模板页面</summary>
            public void Add(string templatePath, Dictionary<string, object> item)
            {
                if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

                // The new file goes at PathInTemplate under the template. Its folder must already
                // exist, because only the file is created.
                string pageFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + item["P1810_12_166"]);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), pageFile)) return;
                // An existing file is never overwritten: Add returns silently, and Modify is the
                // call that rewrites content.
                if (File.Exists(pageFile)) return;

                // 保存模板页面文件
                StreamWriter sw = new StreamWriter(pageFile, false, Encoding.UTF8);
                sw.Write(item["P1810_12_168"]);
                sw.Close();
                sw = null;

                // UpdatePages runs only after the writer has been closed.
                this.Manager.UpdatePages();
            }

            /// <summary>根据模板路径更新某个模板页面</summary>
            public void Modify(string templatePath, string pathInTemplate, Dictionary<string, object> changes)
            {
                if (this.CheckRight) this.ValidateRight("Modify", Guid.Empty);

                // Uses the same containment check as Add, but Modify requires the file to exist
                // already.
                string pageFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + pathInTemplate);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), pageFile)) return;
                if (!File.Exists(pageFile)) return;

                if (changes.ContainsKey("P1810_12_168"))
                {
                    // 保存模板页面文件
                    StreamWriter sw = new StreamWriter(pageFile, false, Encoding.UTF8);

                    // A .e page is rewritten encrypted, using the key taken from the existing
                    // file's creation time. Get, List and Decrypt use the same timestamp, so the
                    // file must keep its creation time for the new content to stay readable.
                    if (pathInTemplate.EndsWith(".e"))
                        sw.Write(this.EncryptContent(File.GetCreationTime(pageFile).ToString("HHmmssff"), changes["P1810_12_168"].ToString()));
                    else
                        sw.Write(changes["P1810_12_168"].ToString());

                    sw.Close();
                    sw = null;
                }

                // Pages are refreshed even when no content key was supplied.
                this.Manager.UpdatePages();
            }

            /// <summary>根据模板路径删除某个模板页面</summary>
            public void Delete(string templatePath, string pathInTemplate)
            {
                if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

                // The file is deleted only when it lies under the template root and exists;
                // otherwise the call returns without refreshing pages.
                string pageFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + pathInTemplate);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), pageFile)) return;
                if (!File.Exists(pageFile)) return;

                File.Delete(pageFile);
                this.Manager.UpdatePages();
            }

            /// <summary>获取指定路径下指定类型的模板页面列表</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                // Wrapper over _List.
                return this._List(page, pageSize, condition, sort);
            }

            /// <summary>获取指定路径下指定类型的模板页面列表</summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (this.CheckRight) this.ValidateRight("List", Guid.Empty);

                // Returns null when the template root is missing.
                string templateRoot = this.Manager.MapPath(this.Manager.GetTemplatePath(null));
                if (!Directory.Exists(templateRoot)) return null;

                DataTable result = new DataTable();
                // The columns hold the template path, the page path relative to its page folder,
                // and the PathInChannel, Mark, Object and RunAt values taken from the page
                // directive.
                result.Columns.Add("P1810_12_165", typeof(string));
                result.Columns.Add("P1810_12_166", typeof(string));
                result.Columns.Add("P1810_12_167", typeof(string));
                result.Columns.Add("P1810_12_171", typeof(string));
                result.Columns.Add("P1810_12_170", typeof(string));
                result.Columns.Add("P1810_12_388", typeof(string));

                // Paging counts page files across all templates, so page 2 with pageSize 5 skips
                // the first 5 files found. pageOver ends the template loop once a page is full.
                int rowCount = 0, count = 0;
                int pageStartIndex = (page - 1) * pageSize;
                bool pageOver = false;
                string[] configFiles = null;
                // With P1810_12_165, only that template folder's own template.config is used, with
                // no recursion. Otherwise every template.config under the root, at any depth,
                // defines a template.
                if (condition != null && condition.ContainsKey("P1810_12_165"))
                    configFiles = Directory.GetFiles(Path.Combine(templateRoot, condition["P1810_12_165"].ToString()), "template.config", SearchOption.TopDirectoryOnly);
                else
                    configFiles = Directory.GetFiles(templateRoot, "template.config", SearchOption.AllDirectories);
                foreach (string eachConfigFile in configFiles)
                {
                    // The template path is the config file's folder relative to the root, with
                    // forward slashes and a trailing slash.
                    string templatePath = Path.GetDirectoryName(eachConfigFile.Substring(templateRoot.Length)).Replace('\\', '/') + '/';

                    string pageFolder;
                    // With P1810_12_481, pages come from the given module's template/<template
                    // path>page/ folder instead of the template folder itself.
                    if (condition != null && condition.ContainsKey("P1810_12_481"))
                    {
                        string moduleID = condition["P1810_12_481"].ToString();
                        pageFolder = this.Manager.MapPath(this.Manager.GetModulePath(moduleID) + "template/" + templatePath + "page/");
                    }
                    else
                    {
                        // Without a module id, the whole template folder, subfolders included, is
                        // searched.
                        pageFolder = Path.GetDirectoryName(eachConfigFile) + Path.DirectorySeparatorChar;
                    }

                    if (Directory.Exists(pageFolder))
                    {
                        // The trailing * makes the pattern match both plain pages and their .e
                        // encrypted copies.
                        string[] pageFiles = Directory.GetFiles(pageFolder, "*.dwt.as?x*", SearchOption.AllDirectories);
                        foreach (string eachFile in pageFiles)
                        {
                            if (pageSize != -1)
                            {
                                if (rowCount < pageStartIndex)
                                {
                                    rowCount++;
                                    continue;
                                }
                                if (count == pageSize)
                                {
                                    pageOver = true;
                                    break;
                                }
                            }

                            string source = string.Empty;

                            // Each file is read in full to find its directive, and encrypted pages
                            // are decrypted first. A failed decryption leaves an empty source, so
                            // every directive column comes out empty.
                            StreamReader sr = File.OpenText(eachFile);
                            if (Path.GetExtension(eachFile) == ".e")
                                source = this.DecryptContent(File.GetCreationTime(eachFile).ToString("HHmmssff"), sr.ReadToEnd());
                            else
                                source = sr.ReadToEnd();
                            sr.Close();
                            sr = null;

                            string channelPath = string.Empty;
                            // Attributes are read from an <%@ Page or <%@ Control directive.
                            // Because . does not cross line breaks, the attribute and the closing
                            // %> must be on the same line as the directive name. Mark and Object
                            // are read only from Page directives.
                            Match match = Regex.Match(source, "<%@\\s(Page|Control).*PathInChannel=\"(?<v>.*?)\".*%>");
                            if (match.Success) channelPath = match.Groups["v"].Value;

                            string mark = string.Empty;
                            match = Regex.Match(source, "<%@\\sPage.*Mark=\"(?<v>.*?)\".*%>");
                            if (match.Success) mark = match.Groups["v"].Value;

                            string variableName = string.Empty;
                            match = Regex.Match(source, "<%@\\sPage.*Object=\"(?<v>.*?)\".*%>");
                            if (match.Success) variableName = match.Groups["v"].Value;

                            string runAt = string.Empty;
                            // RunAt is forced to Execute when the page has no PathInChannel.
                            // Otherwise it comes from the directive and stays empty when absent.
                            if (channelPath == string.Empty) runAt = "Execute";
                            else
                            {
                                match = Regex.Match(source, "<%@\\s(Page|Control).*RunAt=\"(?<v>.*?)\".*%>");
                                if (match.Success) runAt = match.Groups["v"].Value;
                            }

                            DataRow eachRow = result.NewRow();
                            eachRow["P1810_12_165"] = templatePath;
                            // The page path is given relative to its page folder, with forward
                            // slashes.
                            eachRow["P1810_12_166"] = eachFile.Substring(pageFolder.Length).Replace("\\", "/");
                            eachRow["P1810_12_167"] = channelPath;
                            eachRow["P1810_12_171"] = mark;
                            eachRow["P1810_12_170"] = variableName;
                            eachRow["P1810_12_388"] = runAt;

                            result.Rows.Add(eachRow);
                            count++;
                        }
                    }
                    if (pageOver) break;
                }

                return result;
            }

            /// <summary>获取指定路径下指定类型的模板页面列表</summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Template path and module id values are stripped of surrounding single quotes, so
                // P1810_12_165='T1/' becomes T1/. Other values are kept as written.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_12_165") pairedCondition["P1810_12_165"] = pair[1].Trim(new char[] { '\'' });
                        else if (pair[0] == "P1810_12_481") pairedCondition["P1810_12_481"] = pair[1].Trim(new char[] { '\'' });
                        else pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.List(page, pageSize, pairedCondition, null);
            }

            /// <summary>获取指定路径下指定类型的模板页面列表记录个数</summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counting runs the unpaged list.
                DataTable table = this._List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>获取指定路径下指定类型的模板页面列表记录个数</summary>
            public int GetRecordCount(string condition)
            {
                // Only the template path value is unquoted here; a module id given with quotes
                // keeps them.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_12_165") pairedCondition["P1810_12_165"] = pair[1].Trim(new char[] { '\'' });
                        else pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.GetRecordCount(pairedCondition);
            }

            /// <summary>根据模板路径为某个模板新建文件夹</summary>
            public void AddFolder(string templatePath, string folder)
            {
                if (this.CheckRight) this.ValidateRight("AddFolder", Guid.Empty);

                // 禁止使用保留文件夹名（lib）（js）（语言）
                if (string.Equals(folder, "lib", StringComparison.InvariantCultureIgnoreCase)) return;
                // The comparison ignores case and only the whole name is compared, so a nested
                // name such as page/js is accepted. A reserved name makes the call return
                // silently.
                if (string.Equals(folder, "js", StringComparison.InvariantCultureIgnoreCase)) return;
                foreach (DataRow row in this.Manager.Languages.Rows)
                {
                    if (string.Equals(folder, row["P1810_4_65"].ToString(), StringComparison.InvariantCultureIgnoreCase)) return;
                }

                // The template folder must already exist. The new folder path is formed by plain
                // concatenation, so GetTemplatePath is expected to end with a separator.
                String folderPath = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath));
                if (!Directory.Exists(folderPath)) return;
                // A name whose .. segments lead outside the template root makes the call return
                // without creating anything.
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), folderPath + folder)) return;

                // The folder is created through the manager helper.
                this.Manager.MakeSureFolderExist(folderPath + folder);
            }

            /// <summary>根据模板路径为某个模板删除文件夹</summary>
            public void DeleteFolder(string templatePath, string folder)
            {
                // Deletion has no reserved-name check. The folder is removed through the manager
                // only if it lies inside the template root and exists.
                if (this.CheckRight) this.ValidateRight("DeleteFolder", Guid.Empty);

                string folderPath = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + folder);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), folderPath)) return;
                if (!Directory.Exists(folderPath)) return;

                this.Manager.DeleteFolder(folderPath, true);
            }

            /// <summary>根据模板路径获取模板中的文件夹结构</summary>
            public DataTable ListFolder(string templatePath)
            {
                if (this.CheckRight) this.ValidateRight("ListFolder", Guid.Empty);

                DataTable result = new DataTable();
                result.Columns.Add("FolderPathInTemplate", typeof(string));

                string folderPath = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath));
                // A missing template folder yields an empty table rather than null.
                if (!Directory.Exists(folderPath)) return result;

                int startIndex = folderPath.Length;
                // Subfolders at every depth are listed, as paths relative to the template folder
                // with forward slashes.
                string[] folders = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
                foreach (string eachFolder in folders)
                {
                    string folder = eachFolder.Substring(startIndex);
                    if (folder == string.Empty) continue;
                    // The test is on the relative path. So js and everything under it are hidden,
                    // as is any other folder whose path begins with js, such as jsdata, while
                    // page/js is still listed.
                    if (folder.StartsWith("js", StringComparison.InvariantCultureIgnoreCase)) continue;
                    DataRow eachRow = result.NewRow();
                    eachRow["FolderPathInTemplate"] = folder.Replace("\\", "/");
                    result.Rows.Add(eachRow);
                }

                return result;
            }

            /// <summary>根据模板路径加密某个页面</summary>
            public void Encrypt(string templatePath, string pathInTemplate)
            {
                if (this.CheckRight) this.ValidateRight("Encrypt", Guid.Empty);

                // System/ is excluded here, just as in Template.Encrypt.
                if (templatePath == "System/") return;

                string sourcePage = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + pathInTemplate);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), sourcePage)) return;
                // Missing files and files that already end in .e are left alone, so encrypting
                // twice has no effect.
                if (!File.Exists(sourcePage) || Path.GetExtension(pathInTemplate) == ".e") return;

                // The page is read in full before the encrypted copy is written, because the copy
                // is a separate file and the source is deleted only at the end.
                StreamReader sw = File.OpenText(sourcePage);
                string content = sw.ReadToEnd();
                sw.Close();
                sw = null;

                // 保存模板页面文件
                StreamWriter sr = new StreamWriter(sourcePage + ".e", false, Encoding.UTF8);
                // The key comes from the source file's creation time.
                sr.Write(this.EncryptContent(File.GetCreationTime(sourcePage).ToString("HHmmssff"), content));
                sr.Close();
                sr = null;

                // The .e file receives the source's creation and write times. Decrypt, Get and
                // List derive the key from the .e file's creation time, so this copy is what keeps
                // the content readable. Both times are read before File.Delete removes the source.
                FileInfo fi = new FileInfo(sourcePage + ".e");
                fi.CreationTime = File.GetCreationTime(sourcePage);
                fi.LastWriteTime = File.GetLastWriteTime(sourcePage);

                File.Delete(sourcePage);
            }

            /// <summary>根据模板路径解密某个页面</summary>
            public void Decrypt(string templatePath, string pathInTemplate)
            {
                if (this.CheckRight) this.ValidateRight("Decrypt", Guid.Empty);

                if (templatePath == "System/") return;

                string sourcePage = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + pathInTemplate);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), sourcePage)) return;
                // Only existing .e files are processed; a plain page is left as it is.
                if (!File.Exists(sourcePage) || Path.GetExtension(pathInTemplate) != ".e") return;

                StreamReader sw = File.OpenText(sourcePage);
                string content = sw.ReadToEnd();
                sw.Close();
                sw = null;

                // 保存模板页面文件
                StreamWriter sr = new StreamWriter(sourcePage.Substring(0, sourcePage.Length - 2), false, Encoding.UTF8);
                // The decrypted text is written to the same path minus its last two characters,
                // that is, without .e, replacing any plain file already there.
                sr.Write(this.DecryptContent(File.GetCreationTime(sourcePage).ToString("HHmmssff"), content));
                sr.Close();
                sr = null;

                // The creation and write times are copied back from the .e file, so the plain page
                // keeps the timestamps it had before encryption; then the encrypted file is
                // deleted.
                FileInfo fi = new FileInfo(sourcePage.Substring(0, sourcePage.Length - 2));
                fi.CreationTime = File.GetCreationTime(sourcePage);
                fi.LastWriteTime = File.GetLastWriteTime(sourcePage);

                File.Delete(sourcePage);
            }

            /// <summary>加密文件内容</summary>
            public string EncryptContent(string key, string src)
            {
                // Uses DES with its default CBC mode and PKCS7 padding. The key bytes are the
                // UTF-8 encoding of key; Modify and Encrypt pass eight HHmmssff digits. The IV is
                // the UTF-8 encoding of a fixed constant string shared with DecryptContent.
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes("ئىلغار")), CryptoStreamMode.Write);

                // The text is written with Encoding.UTF8, so a byte order mark is included in the
                // encrypted data; the StreamReader in DecryptContent strips it again.
                StreamWriter sw = new StreamWriter(cs, Encoding.UTF8);
                sw.Write(src);
                // Closing the writer also closes the CryptoStream, which writes the final padded
                // block. ms.ToArray is read afterwards, which MemoryStream allows after closing;
                // reading it earlier would lose the last block.
                sw.Close();

                // This Base64 text is what ends up stored in the .e file.
                string cypher = Convert.ToBase64String(ms.ToArray());
                cs.Close();
                ms.Close();
                des.Clear();

                return cypher;
            }

            /// <summary>解密文件内容</summary>
            public string DecryptContent(string key, string src)
            {
                // Reverses EncryptContent: Base64 decoding, then DES with the same key bytes and
                // the same constant IV.
                string cypher = string.Empty;
                try
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    // Any failure is swallowed and an empty string is returned: text that is not
                    // Base64, a key from a changed creation time, or bad padding. Callers
                    // therefore cannot tell an empty page from an unreadable one.
                    byte[] message = Convert.FromBase64String(src);
                    MemoryStream ms = new MemoryStream(message);
                    CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes("ئىلغار")), CryptoStreamMode.Read);

                    StreamReader sr = new StreamReader(cs, Encoding.UTF8);
                    cypher = sr.ReadToEnd();

                    sr.Close();
                    cs.Close();
                    ms.Close();
                    des.Clear();
                }
                catch
                {
                }

                return cypher;
            }

            #region IObject 成员

            /// <summary>
            /// Explicit IObject implementation forwarding to the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion
        }

        /// <summary>对象 Script 脚本</summary>
        public class Script : ObjectBase, CalbeRio.SystemModule.Template.IScript, IObject
        {
            /// <summary>初始化一个<see cref="Script">对象 Script 脚本</see>类的实例。</summary>
            public Script(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

            /// <summary>对Http的响应进行额外的处理</summary>
            public override object ExecuteService(HttpContext context)
            {
                // Uses the same dispatch scheme; only List returns a value.
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    // Add needs TemplatePath plus the Name and Content form fields. Add reads both
                    // without ContainsKey, so a missing field fails there.
                    string templatePath = context.Request.QueryString["TemplatePath"];

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null) item["P1810_13_173"] = val;
                    val = context.Request.Form["Content"];
                    if (val != null) item["P1810_13_174"] = val;

                    this.Add(templatePath, item);
                }
                else if (operation == "Modify")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    // The existing script is identified by the Name query value. The Name form
                    // field is also copied into changes, but Modify applies only the content key,
                    // so it does not rename the script.
                    string name = context.Request.QueryString["Name"];

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null) changes["P1810_13_173"] = val;
                    val = context.Request.Form["Content"];
                    if (val != null) changes["P1810_13_174"] = val;

                    this.Modify(templatePath, name, changes);
                }
                else if (operation == "Delete")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string name = context.Request.QueryString["Name"];

                    this.Delete(templatePath, name);
                }
                else if (operation == "List")
                {
                    result = this.HandleCommonList(context);
                }
                else throw new Exception("lang_header_param");

                return result;
            }

            /// <summary>根据脚本全名获取某个脚本文件</summary>
            public Dictionary<string, object> Get(string templatePath, string name)
            {
                if (this.CheckRight) this.ValidateRight("Get", Guid.Empty);

                // Scripts live in the folder GetJsPath returns for the template. The file must
                // resolve inside that folder, which is a narrower bound than the template root
                // Page uses.
                string scriptFile = this.Manager.MapPath(this.Manager.GetJsPath(templatePath) + name);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetJsPath(templatePath)), scriptFile)) return null;
                if (!File.Exists(scriptFile)) return null;

                Dictionary<string, object> result = new Dictionary<string, object>();

                // Read with File.OpenText, so the file is decoded as UTF-8 with an optional byte
                // order mark.
                StreamReader sr = File.OpenText(scriptFile);
                result["P1810_13_174"] = sr.ReadToEnd();
                sr.Close();
                sr = null;

                return result;
            }

            /// <summary>根据脚本全名新建某个脚本</summary>
            public void Add(string templatePath, Dictionary<string, object> item)
            {
                if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

                // The js folder is created on demand before the name is checked.
                string jsFolderPath = this.Manager.MapPath(this.Manager.GetJsPath(templatePath));
                this.Manager.MakeSureFolderExist(jsFolderPath);

                string jsPath = jsFolderPath + item["P1810_13_173"];
                if (!IsInFolder(jsFolderPath, jsPath)) return;
                // Add never overwrites an existing script.
                if (File.Exists(jsPath)) return;

                // 保存脚本文件
                StreamWriter sw = new StreamWriter(jsPath, false, Encoding.UTF8);
                sw.Write(item["P1810_13_174"]);
                sw.Close();
                sw = null;
            }

            /// <summary>根据脚本全名修改某个脚本</summary>
            public void Modify(string templatePath, string name, Dictionary<string, object> changes)
            {
                if (this.CheckRight) this.ValidateRight("Modify", Guid.Empty);

                // When content is supplied, the whole script is rewritten; other keys are ignored.
                string jsPath = this.Manager.MapPath(this.Manager.GetJsPath(templatePath) + name);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetJsPath(templatePath)), jsPath)) return;
                if (!File.Exists(jsPath)) return;

                if (changes.ContainsKey("P1810_13_174"))
                {
                    // 保存脚本文件
                    StreamWriter sw = new StreamWriter(jsPath, false, Encoding.UTF8);
                    sw.Write(changes["P1810_13_174"].ToString());
                    sw.Close();
                    sw = null;
                }
            }

            /// <summary>根据脚本全名删除某个脚本</summary>
            public void Delete(string templatePath, string name)
            {
                if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

                // Checks containment and existence before removing the file.
                string cssPath = this.Manager.MapPath(this.Manager.GetJsPath(templatePath) + name);
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetJsPath(templatePath)), cssPath)) return;
                if (!File.Exists(cssPath)) return;

                File.Delete(cssPath);
            }

            /// <summary>获取脚本列表</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                return this._List(page, pageSize, condition, sort);
            }

            /// <summary>获取脚本列表</summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (this.CheckRight) this.ValidateRight("List", Guid.Empty);
                // The template path condition P1810_13_172 is mandatory; its absence throws
                // lang_condition_templateid_must_set instead of returning null.
                if (condition == null || !condition.ContainsKey("P1810_13_172")) throw new Exception("lang_condition_templateid_must_set");

                DataTable result = new DataTable();
                result.Columns.Add("P1810_13_173", typeof(String));

                string folderPath = this.Manager.MapPath(this.Manager.GetJsPath(condition["P1810_13_172"].ToString()));
                // A template without a js folder gives an empty table.
                if (!Directory.Exists(folderPath)) return result;

                int rowCount = 0, count = 0;
                int pageStartIndex = (page - 1) * pageSize;
                // Only .js files directly in the folder are listed; subfolders are not searched.
                foreach (string eachFile in Directory.GetFiles(folderPath, "*.js"))
                {
                    string file = eachFile.Substring(folderPath.Length);
                    // Uses the same paging as the other lists: skip (page-1)*pageSize files, stop
                    // after pageSize, and -1 turns paging off.
                    if (pageSize != -1)
                    {
                        if (rowCount < pageStartIndex)
                        {
                            rowCount++;
                            continue;
                        }
                        if (count == pageSize) break;
                    }

                    DataRow eachRow = result.NewRow();
                    eachRow["P1810_13_173"] = file;
                    result.Rows.Add(eachRow);
                    count++;
                }

                return result;
            }

            /// <summary>获取脚本列表</summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Values keep any quotes, so the template path must be given unquoted.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.List(page, pageSize, pairedCondition, null);
            }

            /// <summary>获取脚本列表记录个数</summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counting runs the unpaged list.
                DataTable table = this._List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>获取脚本列表记录个数</summary>
            public int GetRecordCount(string condition)
            {
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.GetRecordCount(pairedCondition);
            }

            #region IObject 成员

            /// <summary>
            /// Explicit IObject implementation forwarding to the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion
        }

        /// <summary>对象 Dictionary 语言</summary>
        public class Dictionary : XmlObjectBase, CalbeRio.SystemModule.Template.IDictionary, IObject
        {
            /// <summary>初始化一个<see cref="Dictionary">对象 Dictionary 语言</see>类的实例。</summary>
            public Dictionary(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

            /// <summary>对Http的响应进行额外的处理</summary>
            public override object ExecuteService(HttpContext context)
            {
                // Uses the same dispatch scheme. GetString rewrites the translation file and
                // returns nothing; only List returns a value.
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string language = context.Request.QueryString["Language"];

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null) item["P1810_16_181"] = val;
                    val = context.Request.Form["From"];
                    if (val != null) item["P1810_16_182"] = val;
                    val = context.Request.Form["To"];
                    if (val != null) item["P1810_16_183"] = val;

                    this.Add(templatePath, language, item);
                }
                else if (operation == "Modify")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string language = context.Request.QueryString["Language"];
                    // The ID query value is the 1-based position of the item in the language file,
                    // not a stored key, so it changes when earlier items are deleted.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null) changes["P1810_16_181"] = val;
                    val = context.Request.Form["From"];
                    if (val != null) changes["P1810_16_182"] = val;
                    val = context.Request.Form["To"];
                    if (val != null) changes["P1810_16_183"] = val;

                    this.Modify(templatePath, language, id, changes);
                }
                else if (operation == "Delete")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string language = context.Request.QueryString["Language"];
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    this.Delete(templatePath, language, id);
                }
                else if (operation == "List")
                {
                    result = this.HandleCommonList(context);
                }
                else if (operation == "GetString")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string language = context.Request.QueryString["Language"];

                    this.GetString(templatePath, language);
                }
                else throw new Exception("lang_header_param");

                return result;
            }

            /// <summary>根据语言目录、ID获取某条语言翻译记录</summary>
            public Dictionary<string, object> Get(string templatePath, string language, int id)
            {
                if (this.CheckRight) this.ValidateRight("Get", Guid.Empty);

                // Each language has its own dictionary/<language>.config file under the template
                // folder. The language value goes straight into the file name, and the mapped
                // result must stay inside the template root.
                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "dictionary/" + language + ".config");
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), configFile)) return null;
                if (!File.Exists(configFile)) return null;
                // XmlDoc is an inherited document shared by every method of this object, and each
                // method reloads it, so calls on the same instance must not overlap.
                this.XmlDoc.Load(configFile);

                // Items are addressed by position: id 1 is the first Item, and ids below 1 or past
                // the end give null.
                XmlNode item = this.XmlDoc.SelectSingleNode("//Item[position()=" + id + "]");
                if (item == null) return null;

                Dictionary<string, object> result = new Dictionary<string, object>();
                if (item.Attributes["Name"] == null) result["P1810_16_181"] = string.Empty;
                else result["P1810_16_181"] = item.Attributes["Name"].Value;

                // From must exist in the stored item, while a missing Name or To reads as an empty
                // string.
                result["P1810_16_182"] = item.SelectSingleNode("From").InnerText;
                if (item.SelectSingleNode("To") == null) result["P1810_16_183"] = string.Empty;
                else result["P1810_16_183"] = item.SelectSingleNode("To").InnerText;

                return result;
            }

            /// <summary>根据模板路径、语言名称新增某条语言记录</summary>
            public void Add(string templatePath, string language, Dictionary<string, object> item)
            {
                if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "dictionary/" + language + ".config");
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), configFile)) return;
                // A missing language file starts as an empty configuration document that is
                // written on save. Its dictionary folder must already exist, since
                // XmlDocument.Save does not create folders.
                if (File.Exists(configFile)) this.XmlDoc.Load(configFile);
                else this.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

                // 检查是否存在同名的翻译，如果存在，则抛出异常
                XmlNode node = null;
                // The name lookup is exact and case-sensitive.
                if (item.ContainsKey("P1810_16_181"))
                {
                    node = this.XmlDoc.SelectSingleNode("//Item[@Name='" + item["P1810_16_181"] + "']");
                    if (node != null) throw new Exception("lang_dictionary_item_name_exist");
                }

                XmlNode root = this.XmlDoc.CreateElement("Item");
                // The Name attribute is written only for a non-empty name, so unnamed items match
                // no name lookup.
                if (item.ContainsKey("P1810_16_181") && !string.IsNullOrEmpty((String)item["P1810_16_181"]))
                {
                    XmlAttribute attribute = this.XmlDoc.CreateAttribute("Name");
                    attribute.Value = item["P1810_16_181"].ToString();
                    root.Attributes.Append(attribute);
                }

                // item must contain both From and To; a missing key throws KeyNotFoundException
                // before anything is saved.
                node = this.XmlDoc.CreateElement("From");
                node.InnerText = item["P1810_16_182"].ToString();
                root.AppendChild(node);

                node = this.XmlDoc.CreateElement("To");
                node.InnerText = item["P1810_16_183"].ToString();
                root.AppendChild(node);

                // New items are appended at the end, so each new item's id is the previous item
                // count plus one.
                this.XmlDoc.DocumentElement.AppendChild(root);
                this.XmlDoc.Save(configFile);
            }

            /// <summary>根据模板路径、语言名称更新某条语言记录</summary>
            public void Modify(string templatePath, string language, int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight) this.ValidateRight("Modify", Guid.Empty);

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "dictionary/" + language + ".config");
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), configFile)) return;
                // Unlike Delete, a missing file ends this call silently.
                if (!File.Exists(configFile)) return;
                this.XmlDoc.Load(configFile);

                XmlNode node = this.XmlDoc.SelectSingleNode("//Item[position()=" + id + "]");
                if (node == null) return;

                if (changes.ContainsKey("P1810_16_181"))
                {
                    // Renaming happens only when the name really changes: from no name to a
                    // non-empty one, or from an existing name to a different value. The new name
                    // is checked against every item, and a clash throws
                    // lang_dictionary_item_name_exist before anything is modified.
                    if ((node.Attributes["Name"] == null && !string.IsNullOrEmpty(changes["P1810_16_181"].ToString()))
                        || (node.Attributes["Name"] != null && !object.Equals(node.Attributes["Name"].Value, changes["P1810_16_181"])))
                    {
                        // 检查重名
                        XmlNode exist = this.XmlDoc.SelectSingleNode("//Item[@Name='" + changes["P1810_16_181"] + "']");
                        if (exist != null) throw new Exception("lang_dictionary_item_name_exist");

                        if (node.Attributes["Name"] == null)
                        {
                            XmlAttribute attribute = this.XmlDoc.CreateAttribute("Name");
                            attribute.Value = changes["P1810_16_181"].ToString();
                            node.Attributes.Append(attribute);
                        }
                        else node.Attributes["Name"].Value = changes["P1810_16_181"].ToString();
                    }
                }

                if (changes.ContainsKey("P1810_16_182"))
                {
                    // From and To are found or created as children of the item, and their text is
                    // replaced.
                    XmlNode from = node.SelectSingleNode("From");
                    if (from == null)
                    {
                        from = this.XmlDoc.CreateElement("From");
                        from.InnerText = changes["P1810_16_182"].ToString();
                        node.AppendChild(from);
                    }
                    else from.InnerText = changes["P1810_16_182"].ToString();
                }

                if (changes.ContainsKey("P1810_16_183"))
                {
                    XmlNode to = node.SelectSingleNode("To");
                    if (to == null)
                    {
                        to = this.XmlDoc.CreateElement("To");
                        to.InnerText = changes["P1810_16_183"].ToString();
                        node.AppendChild(to);
                    }
                    else to.InnerText = changes["P1810_16_183"].ToString();
                }

                this.XmlDoc.Save(configFile);
            }

            /// <summary>根据模板路径、语言名称删除一条语言记录</summary>
            public void Delete(string templatePath, string language, int id)
            {
                if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath) + "dictionary/" + language + ".config");
                if (!IsInFolder(this.Manager.MapPath(this.Manager.GetTemplatePath(null)), configFile)) return;
                // A missing language file throws lang_template_dictionary_config_not_exist, while
                // a missing item returns silently.
                if (!File.Exists(configFile)) throw new Exception("lang_template_dictionary_config_not_exist");
                this.XmlDoc.Load(configFile);

                XmlNode node = this.XmlDoc.SelectSingleNode("//Item[position()=" + id + "]");
                if (node == null) return;

                // Removing an item shifts later ids down by one. Deleting id 2 of 5 turns the old
                // ids 3, 4 and 5 into 2, 3 and 4, so clients must reload the list before the next
                // edit.
                this.XmlDoc.DocumentElement.RemoveChild(node);
                this.XmlDoc.Save(configFile);
            }

            /// <summary>根据模板路径、语言名称获取语言记录列表</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                return this._List(page, pageSize, condition, sort);
            }

            /// <summary>根据模板路径、语言名称获取语言记录列表</summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (this.CheckRight) this.ValidateRight("List", Guid.Empty);

                // The template path condition P1810_16_180 is required. The language P1810_16_184
                // defaults to this object's Lang, and that default is written into the caller's
                // dictionary.
                if (!condition.ContainsKey("P1810_16_180")) throw new Exception("lang_condition_templateid_must_set");
                if (!condition.ContainsKey("P1810_16_184")) condition["P1810_16_184"] = this.Lang;

                DataTable table = new DataTable();
                table.Columns.Add("P1810_16_179", typeof(int));
                table.Columns.Add("P1810_16_181", typeof(string));
                table.Columns.Add("P1810_16_182", typeof(string));
                table.Columns.Add("P1810_16_183", typeof(string));

                string configFile = this.Manager.MapPath(this.Manager.GetTemplatePath(condition["P1810_16_180"].ToString()) + "dictionary/" + condition["P1810_16_184"] + ".config");
                // A missing language file gives an empty table.
                if (!File.Exists(configFile)) return table;
                this.XmlDoc.Load(configFile);

                int rowCount = 0, count = 0;
                int pageStartIndex = (page - 1) * pageSize;
                // Rows are numbered i + 1 over the root's child nodes, matching the positions Get,
                // Modify and Delete address as long as the root holds only Item elements. Paging
                // follows the usual skip-then-stop scheme.
                for (int i = 0; i < this.XmlDoc.DocumentElement.ChildNodes.Count; i++)
                {
                    if (pageSize != -1)
                    {
                        if (rowCount < pageStartIndex)
                        {
                            rowCount++;
                            continue;
                        }
                        if (count == pageSize) break;
                    }

                    XmlNode item = this.XmlDoc.DocumentElement.ChildNodes[i];
                    DataRow row = table.NewRow();
                    row["P1810_16_179"] = i + 1;
                    if (item.Attributes["Name"] != null) row["P1810_16_181"] = item.Attributes["Name"].Value;
                    else row["P1810_16_181"] = string.Empty;
                    row["P1810_16_182"] = item.SelectSingleNode("From").InnerText;
                    if (item.SelectSingleNode("To") == null) row["P1810_16_183"] = string.Empty;
                    else row["P1810_16_183"] = item.SelectSingleNode("To").InnerText;

                    table.Rows.Add(row);
                    count++;
                }

                return table;
            }

            /// <summary>根据模板路径、语言名称获取语言记录列表</summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Only the language value is unquoted, so P1810_16_184='CHS' becomes CHS; the
                // template path must be given unquoted.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_16_184")
                            pairedCondition[pair[0]] = pair[1].Trim(new char[] { '\'' });
                        else
                            pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.List(page, pageSize, pairedCondition, null);
            }

            /// <summary>根据模板路径、语言名称获取语言记录列表记录个数</summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counting goes through the unpaged list.
                DataTable table = this.List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>根据模板路径、语言名称获取语言记录列表记录个数</summary>
            public int GetRecordCount(string condition)
            {
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_16_184")
                            pairedCondition[pair[0]] = pair[1].Trim(new char[] { '\'' });
                        else
                            pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.GetRecordCount(pairedCondition);
            }

            /// <summary>扫描模板并生成语言文件</summary>
            public void GetString(string templatePath, string lang)
            {
                // Collects Chinese phrases from every page of a CHS template into the translation
                // file for lang. Each new phrase is added as an Item with a From element and no
                // To.
                string templateFolder = this.Manager.MapPath(this.Manager.GetTemplatePath(templatePath));
                if (!Directory.Exists(templateFolder)) return;

                // template.config is loaded into the shared XmlDoc only to read Language; the
                // document is replaced by the language file right afterwards.
                this.XmlDoc.Load(Path.Combine(templateFolder, "template.config"));
                XmlNode node = this.XmlDoc.SelectSingleNode("//Language");
                // Only templates whose Language is exactly CHS are scanned; any other template
                // returns without writing anything.
                if (node == null || node.InnerText != "CHS") return;

                string templateLanguage = node.InnerText;
                // An existing file is extended rather than rebuilt, so phrases already present
                // keep their translations.
                string configFile = Path.Combine(templateFolder, "dictionary/" + lang + ".config");
                if (File.Exists(configFile)) this.XmlDoc.Load(configFile);
                else this.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

                // Each page is read through Page.Get, which decrypts .e pages. The Page object is
                // created for instance 0 with checkRight false.
                using (CalbeRio.SystemModule.Template.IPage bllPage = (CalbeRio.SystemModule.Template.IPage)this.Manager.CreateObject("Template.Page", 0, this.Lang, false))
                {
                    StringBuilder sb = new StringBuilder();
                    // Every page file in the template is scanned, plain or encrypted, at any
                    // depth.
                    string[] allFiles = Directory.GetFiles(templateFolder, "*.dwt.as?x*", SearchOption.AllDirectories);
                    foreach (string eachFile in allFiles)
                    {
                        string pathInTemplate = eachFile.Substring(templateFolder.Length);
                        // The template path plus this remainder rebuild the file's location under
                        // the template root, which Page.Get resolves because the template path
                        // does not start with /.
                        string content = ((Dictionary<string, object>)bllPage.Get(templatePath, pathInTemplate))["P1810_12_168"].ToString();

                        Dictionary<string, string> parts = new Dictionary<string, string>();
                        int start = 0;
                        // The content is cut into html and script segments keyed by
                        // "start|length". For ab<script>x</script>cd, the script body x is at
                        // index 10 with length 1, giving html 0|10, script 10|1, and a final html
                        // 11|11 that still contains the closing tag and cd.
                        MatchCollection matches = Regex.Matches(content, "<script[^<]*>(?<a>(.|\\s)*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        foreach (Match match in matches)
                        {
                            int newStart = match.Groups["a"].Index;
                            int newLength = match.Groups["a"].Length;

                            if (start != newStart) parts.Add(start + "|" + (newStart - start), "html");
                            parts.Add(newStart + "|" + newLength, "script");
                            start = newStart + newLength;
                        }
                        parts.Add(start + "|" + (content.Length - start), "html");

                        // The builder is reused and cleared for each file.
                        sb.Remove(0, sb.Length);
                        foreach (KeyValuePair<string, string> kvp in parts)
                        {
                            string[] pair = kvp.Key.Split(new char[] { '|' });
                            int first = Convert.ToInt32(pair[0]);
                            int second = Convert.ToInt32(pair[1]);
                            if (kvp.Value == "html")
                                sb.Append(Regex.Replace(content.Substring(first, second), "<!--(.|\\s)*?-->", "", RegexOptions.Compiled));
                            else
                                sb.Append(Regex.Replace(content.Substring(first, second), "(/\\*(.|\\s)*?\\*/)|(//.*)", "", RegexOptions.Compiled));
                        }

                        // templateLanguage is always CHS at this point because of the earlier
                        // return.
                        if (templateLanguage == "CHS")
                        {
                            // A phrase starts with a CJK ideograph in U+4E00 to U+9FA5 and
                            // continues over more ideographs, whitespace and the listed full-width
                            // punctuation. The trimmed phrase is added only if no Item already has
                            // it as From.
                            matches = Regex.Matches(sb.ToString(), "[\\u4e00-\\u9fa5][\\u4e00-\\u9fa5\\s！、：。，；“”‘’？]*");
                            foreach (Match match in matches)
                            {
                                string value = match.Value.Trim();
                                XmlNode itemNode = this.XmlDoc.SelectSingleNode("//Item[From=\"" + value.Replace("\"", "&quot;") + "\"]");
                                if (itemNode == null)
                                {
                                    itemNode = this.XmlDoc.CreateElement("Item");
                                    XmlNode subNode = this.XmlDoc.CreateElement("From");
                                    subNode.InnerText = value;
                                    itemNode.AppendChild(subNode);
                                    this.XmlDoc.DocumentElement.AppendChild(itemNode);
                                }
                            }
                        }
                    }
                }

                // The dictionary folder is created if needed, and the file is saved even when no
                // new phrase was found.
                this.Manager.MakeSureFolderExist(Path.GetDirectoryName(configFile));
                this.XmlDoc.Save(configFile);
            }

            #region IObject 成员

            /// <summary>
            /// Explicit IObject implementation forwarding to the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion
        }

        /// <summary>对象 Menu 菜单</summary>
        public class Menu : ObjectBase, CalbeRio.SystemModule.Template.IMenu, IObject
        {
            /// <summary>初始化一个<see cref="Menu">对象 Menu 菜单</see>类的实例。</summary>
            public Menu(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight) { }

            /// <summary>对Http的响应进行额外的处理</summary>
            public override object ExecuteService(HttpContext context)
            {
                // Add returns the new menu's Guid. Modify, Delete and Move address menus by their
                // numeric InnerID from the query, and Move takes two of them.
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string ns = context.Request.QueryString["Namespace"];
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string val = null;
                    // ID and ParentID are Guid text. Add requires Name; the other fields are
                    // optional.
                    val = context.Request.Form["ID"];
                    if (val != null) item["P1810_48_404"] = val;
                    val = context.Request.Form["ParentID"];
                    if (val != null) item["P1810_48_406"] = val;
                    val = context.Request.Form["Name"];
                    if (val != null) item["P1810_48_407"] = val;
                    val = context.Request.Form["ObjectID"];
                    if (val != null) item["P1810_48_409"] = val;
                    val = context.Request.Form["OperationID"];
                    if (val != null) item["P1810_48_410"] = val;
                    val = context.Request.Form["PathInTemplate"];
                    if (val != null) item["P1810_48_411"] = val;
                    val = context.Request.Form["URL"];
                    if (val != null) item["P1810_48_412"] = val;
                    val = context.Request.Form["Target"];
                    if (val != null) item["P1810_48_413"] = val;
                    val = context.Request.Form["IsDisplay"];
                    if (val != null) item["P1810_48_415"] = val;
                    val = context.Request.Form["IsDefault"];
                    if (val != null) item["P1810_48_414"] = val;
                    result = this.Add(templatePath, ns, item);
                }
                else if (operation == "Modify")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string ns = context.Request.QueryString["Namespace"];
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string val = null;
                    val = context.Request.Form["ParentID"];
                    if (val != null) changes["P1810_48_406"] = val;
                    val = context.Request.Form["Name"];
                    if (val != null) changes["P1810_48_407"] = val;
                    val = context.Request.Form["ObjectID"];
                    if (val != null) changes["P1810_48_409"] = val;
                    val = context.Request.Form["OperationID"];
                    if (val != null) changes["P1810_48_410"] = val;
                    val = context.Request.Form["PathInTemplate"];
                    if (val != null) changes["P1810_48_411"] = val;
                    val = context.Request.Form["URL"];
                    if (val != null) changes["P1810_48_412"] = val;
                    val = context.Request.Form["Target"];
                    if (val != null) changes["P1810_48_413"] = val;
                    val = context.Request.Form["IsDisplay"];
                    if (val != null) changes["P1810_48_415"] = val;
                    val = context.Request.Form["IsDefault"];
                    if (val != null) changes["P1810_48_414"] = val;
                    this.Modify(templatePath, ns, id, changes);
                }
                else if (operation == "Delete")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string ns = context.Request.QueryString["Namespace"];
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Delete(templatePath, ns, id);
                }
                else if (operation == "Move")
                {
                    string templatePath = context.Request.QueryString["TemplatePath"];
                    string ns = context.Request.QueryString["Namespace"];
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);
                    this.Move(templatePath, ns, from, to);
                }
                else if (operation == "List")
                {
                    result = this.HandleCommonList(context);
                }
                else throw new Exception("lang_header_param");

                return result;
            }

            /// <summary>根据参数获取一个菜单子项</summary>
            public Dictionary<string, object> Get(string templatePath, string ns, int id)
            {
                if (this.CheckRight) this.ValidateRight("Get", Guid.Empty);

                XmlDocument xmlDoc = new XmlDocument();
                // Menus belong to a module (ns) and a template, with one file per language under
                // menu/ selected by this object's Lang.
                string menuFile = this.Manager.MapPath(this.Manager.GetModulePath(ns) + "template/" + templatePath + "menu/" + this.Lang + ".config");
                // A missing file throws with the template path and namespace stored in Data
                // entries 1 and 2.
                if (!File.Exists(menuFile)) throw new Exception("lang_module_menu_not_exist") { Data = { { 1, templatePath }, { 2, ns } } };

                xmlDoc.Load(menuFile);
                // InnerID is matched anywhere in the tree, so nested menus are found too.
                XmlNode menu = xmlDoc.SelectSingleNode("//Menu[InnerID=" + id + "]");
                if (menu == null) throw new Exception("lang_menu_id_not_exist") { Data = { { 1, id } } };

                Guid parentID = Guid.Empty;
                // A nested menu reports its parent Menu's ID; a top-level menu, whose parent is
                // Menus, reports Guid.Empty.
                if (menu.ParentNode.Name == "Menu") parentID = new Guid(menu.ParentNode.SelectSingleNode("ID").InnerText);

                Dictionary<string, object> result = new Dictionary<string, object>();
                result["P1810_48_404"] = menu.SelectSingleNode("ID").InnerText;
                result["P1810_48_406"] = parentID;
                result["P1810_48_407"] = menu.SelectSingleNode("Name").InnerText;
                result["P1810_48_409"] = menu.SelectSingleNode("ObjectID").InnerText;
                result["P1810_48_410"] = menu.SelectSingleNode("OperationID").InnerText;
                result["P1810_48_411"] = menu.SelectSingleNode("PathInTemplate").InnerText;
                if (menu.SelectSingleNode("URL") == null) result["P1810_48_412"] = string.Empty;
                else result["P1810_48_412"] = menu.SelectSingleNode("URL").InnerText;
                if (menu.SelectSingleNode("Target") == null) result["P1810_48_413"] = string.Empty;
                else result["P1810_48_413"] = menu.SelectSingleNode("Target").InnerText;
                result["P1810_48_415"] = menu.SelectSingleNode("IsDisplay").InnerText;
                menu = xmlDoc.SelectSingleNode("//Menus");
                // The default flag is true only when the Default attribute of Menus equals this
                // InnerID as text.
                if (menu.Attributes["Default"] == null || menu.Attributes["Default"].Value != id.ToString()) result["P1810_48_414"] = false;
                else result["P1810_48_414"] = true;

                return result;
            }

            /// <summary>新建菜单</summary>
            public Guid Add(string templatePath, string ns, Dictionary<string, object> item)
            {
                if (this.CheckRight) this.ValidateRight("Add", Guid.Empty);

                XmlDocument xmlDoc = new XmlDocument();
                // The menu folder is created before loading, and a missing file starts as an empty
                // configuration.
                string menuFolder = this.Manager.MapPath(this.Manager.GetModulePath(ns) + "template/" + templatePath + "menu/");
                this.Manager.MakeSureFolderExist(menuFolder);
                string menuFile = Path.Combine(menuFolder, this.Lang + ".config");
                if (File.Exists(menuFile)) xmlDoc.Load(menuFile);
                else xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

                XmlNode parent = null, child = null, exist = null;
                if (item.ContainsKey("P1810_48_406") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_48_406"])))
                {
                    // The parent is found by ID as a case-insensitive substring match: braces are
                    // trimmed and both sides uppercased, so {abc…} and ABC… match the same menu.
                    // If no parent matches, the new menu goes to the top level under Menus, which
                    // is created on first use.
                    parent = xmlDoc.SelectSingleNode("//Menus//Menu[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + item["P1810_48_406"].ToString().Trim(new char[] { '{', '}' }).ToUpper() + "')]");
                }
                if (parent == null)
                {
                    parent = xmlDoc.SelectSingleNode("//Menus");
                    if (parent == null)
                    {
                        parent = xmlDoc.CreateElement("Menus");
                        xmlDoc.DocumentElement.AppendChild(parent);
                    }
                }
                child = xmlDoc.CreateElement("Menu");
                parent.AppendChild(child);

                XmlNode id = xmlDoc.CreateElement("ID");
                child.AppendChild(id);
                // A supplied ID that already exists throws lang_this_menu_exist. The menu already
                // appended in memory is discarded, because the file is not saved. Without an ID, a
                // new Guid is generated.
                if (item.ContainsKey("P1810_48_404") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_48_404"])))
                {
                    exist = xmlDoc.SelectSingleNode("//Menus//Menu[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + item["P1810_48_404"].ToString().Trim(new char[] { '{', '}' }).ToUpper() + "')]");
                    if (exist != null) throw new Exception("lang_this_menu_exist");
                    id.InnerText = item["P1810_48_404"].ToString();
                }
                else id.InnerText = Guid.NewGuid().ToString();
                // A supplied ID that is not a Guid throws FormatException here, also before
                // anything is saved.
                Guid menuID = new Guid(id.InnerText);

                // InnerID is one more than the largest InnerID in the whole file, nested menus
                // included. Existing 1, 4 and 2 give 5, and an empty file gives 1. An id is reused
                // only if the largest one was deleted.
                int innerID = 0;
                XmlNodeList innerIDList = xmlDoc.SelectNodes("//Menus//Menu/InnerID");
                foreach (XmlNode each in innerIDList)
                {
                    int eachID = Convert.ToInt32(each.InnerText);
                    if (eachID > innerID) innerID = eachID;
                }
                innerID++;
                id = xmlDoc.CreateElement("InnerID");
                child.AppendChild(id);
                id.InnerText = innerID.ToString();

                id = xmlDoc.CreateElement("Name");
                child.AppendChild(id);
                // Name is required; a missing key throws KeyNotFoundException.
                id.InnerText = item["P1810_48_407"].ToString();

                // Absent optional fields are still written as empty elements. _List reads them
                // without null checks.
                id = xmlDoc.CreateElement("ObjectID");
                child.AppendChild(id);
                if (item.ContainsKey("P1810_48_409")) id.InnerText = item["P1810_48_409"].ToString();

                id = xmlDoc.CreateElement("OperationID");
                child.AppendChild(id);
                if (item.ContainsKey("P1810_48_410")) id.InnerText = item["P1810_48_410"].ToString();

                id = xmlDoc.CreateElement("PathInTemplate");
                child.AppendChild(id);
                if (item.ContainsKey("P1810_48_411")) id.InnerText = item["P1810_48_411"].ToString();

                id = xmlDoc.CreateElement("URL");
                child.AppendChild(id);
                if (item.ContainsKey("P1810_48_412")) id.InnerText = item["P1810_48_412"].ToString();

                id = xmlDoc.CreateElement("Target");
                child.AppendChild(id);
                if (item.ContainsKey("P1810_48_413")) id.InnerText = item["P1810_48_413"].ToString();

                id = xmlDoc.CreateElement("IsDisplay");
                child.AppendChild(id);
                // New menus default to IsDisplay false, whereas readers treat a missing element as
                // true.
                if (item.ContainsKey("P1810_48_415")) id.InnerText = item["P1810_48_415"].ToString();
                else id.InnerText = "false";

                // Marking a menu as default stores its InnerID in the Default attribute of Menus,
                // replacing any previous default in the file.
                if (item.ContainsKey("P1810_48_414") && Convert.ToBoolean(item["P1810_48_414"]))
                {
                    parent = xmlDoc.SelectSingleNode("//Menus");
                    XmlAttribute attribute = parent.Attributes["Default"];
                    if (attribute == null)
                    {
                        attribute = xmlDoc.CreateAttribute("Default");
                        parent.Attributes.Append(attribute);
                    }
                    attribute.Value = innerID.ToString();
                }

                xmlDoc.Save(menuFile);
                return menuID;
            }

            /// <summary>根据TemplatePath和Namespace和ID，修改菜单</summary>
            public void Modify(string templatePath, string ns, int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight) this.ValidateRight("Modify", Guid.Empty);

                XmlDocument xmlDoc = new XmlDocument();
                string menuFile = this.Manager.MapPath(this.Manager.GetModulePath(ns) + "template/" + templatePath + "menu/" + this.Lang + ".config");
                if (!File.Exists(menuFile)) throw new Exception("lang_module_menu_not_exist") { Data = { { 1, templatePath }, { 2, ns } } };

                xmlDoc.Load(menuFile);
                XmlNode menu = null, children = null;
                // The menu is found by InnerID anywhere in the tree. A missing file or a missing
                // id throws, with the details stored in Data.
                menu = xmlDoc.SelectSingleNode("//Menu[InnerID=" + id + "]");
                if (menu == null) throw new Exception("lang_menu_id_not_exist") { Data = { { 1, id } } };

                // Each supplied field uses find-or-create on the menu's own children.
                if (changes.ContainsKey("P1810_48_407"))
                {
                    children = menu.SelectSingleNode("Name");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("Name");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_407"].ToString();
                }
                if (changes.ContainsKey("P1810_48_409"))
                {
                    children = menu.SelectSingleNode("ObjectID");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("ObjectID");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_409"].ToString();
                }
                if (changes.ContainsKey("P1810_48_410"))
                {
                    children = menu.SelectSingleNode("OperationID");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("OperationID");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_410"].ToString();
                }
                if (changes.ContainsKey("P1810_48_411"))
                {
                    children = menu.SelectSingleNode("PathInTemplate");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("PathInTemplate");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_411"].ToString();
                }
                if (changes.ContainsKey("P1810_48_412"))
                {
                    children = menu.SelectSingleNode("URL");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("URL");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_412"].ToString();
                }
                if (changes.ContainsKey("P1810_48_413"))
                {
                    children = menu.SelectSingleNode("Target");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("Target");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_413"].ToString();
                }
                if (changes.ContainsKey("P1810_48_415"))
                {
                    children = menu.SelectSingleNode("IsDisplay");
                    if (children == null)
                    {
                        children = xmlDoc.CreateElement("IsDisplay");
                        menu.AppendChild(children);
                    }
                    children.InnerText = changes["P1810_48_415"].ToString();
                }
                // Setting the default to true stores this InnerID. Setting it to false clears the
                // attribute only when this menu is the current default, so another menu's default
                // survives.
                if (changes.ContainsKey("P1810_48_414"))
                {
                    children = xmlDoc.SelectSingleNode("//Menus");
                    XmlAttribute attribute = children.Attributes["Default"];
                    if (attribute == null)
                    {
                        attribute = xmlDoc.CreateAttribute("Default");
                        children.Attributes.Append(attribute);
                    }
                    if(Convert.ToBoolean(changes["P1810_48_414"])) attribute.Value = id.ToString();
                    else if(attribute.Value == id.ToString()) attribute.Value = "";
                }
                // For reparenting, the current parent is read from the tree, and an empty ParentID
                // means top level. A menu cannot become its own parent.
                if (changes.ContainsKey("P1810_48_406"))
                {
                    Guid originParentID = Guid.Empty;
                    if (menu.ParentNode.Name == "Menu") originParentID = new Guid(menu.ParentNode.SelectSingleNode("ID").InnerText);

                    Guid destinParentID = Guid.Empty;
                    if (!string.IsNullOrEmpty(Convert.ToString(changes["P1810_48_406"]))) destinParentID = new Guid(changes["P1810_48_406"].ToString());

                    Guid selfID = new Guid(menu.SelectSingleNode("ID").InnerText);
                    if (destinParentID == selfID) throw new Exception("lang_self_cant_be_parent");

                    // The node moves only when the parent really changes. AppendChild moves it,
                    // with its whole subtree, to the end of the new parent's children; the new
                    // parent is found with the same case-insensitive ID match as in Add.
                    if (originParentID != destinParentID)
                    {
                        XmlNode destinParentNode = null;
                        if (destinParentID == Guid.Empty) destinParentNode = xmlDoc.SelectSingleNode("//Menus");
                        else destinParentNode = xmlDoc.SelectSingleNode("//Menus//Menu[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + destinParentID.ToString().ToUpper() + "')]");
                        destinParentNode.AppendChild(menu);
                    }
                }

                xmlDoc.Save(menuFile);
            }

            /// <summary>根据TemplatePath和Namespace和ID，删除菜单</summary>
            public void Delete(string templatePath, string ns, int id)
            {
                if (this.CheckRight) this.ValidateRight("Delete", Guid.Empty);

                XmlDocument xmlDoc = new XmlDocument();
                string menuFile = this.Manager.MapPath(this.Manager.GetModulePath(ns) + "template/" + templatePath + "menu/" + this.Lang + ".config");
                if (!File.Exists(menuFile)) throw new Exception("lang_module_menu_not_exist") { Data = { { 1, templatePath }, { 2, ns } } };

                xmlDoc.Load(menuFile);

                XmlNode menu = xmlDoc.SelectSingleNode("//Menu[InnerID=" + id + "]");
                if (menu == null) throw new Exception("lang_menu_id_not_exist") { Data = { { 1, id } } };

                // Removing the node also removes every nested submenu.
                menu.ParentNode.RemoveChild(menu);
                xmlDoc.Save(menuFile);
            }

            /// <summary>根据TemplatePath和Namespace和ID，移动菜单</summary>
            public void Move(string templatePath, string ns, int from, int to)
            {
                if (this.CheckRight) this.ValidateRight("Move", Guid.Empty);

                XmlDocument xmlDoc = new XmlDocument();
                string menuFile = this.Manager.MapPath(this.Manager.GetModulePath(ns) + "template/" + templatePath + "menu/" + this.Lang + ".config");
                if (!File.Exists(menuFile)) throw new Exception("lang_module_menu_not_exist") { Data = { { 1, templatePath }, { 2, ns } } };

                xmlDoc.Load(menuFile);

                XmlNode fromNode = xmlDoc.SelectSingleNode("//Menu[InnerID=" + from + "]");
                if (fromNode == null) throw new Exception("lang_menu_id_not_exist") { Data = { { 1, from } } };

                XmlNode toNode = xmlDoc.SelectSingleNode("//Menu[InnerID=" + to + "]");
                if (toNode == null) throw new Exception("lang_menu_id_not_exist") { Data = { { 1, to } } };

                // The from menu is placed directly before the to menu, under to's parent, so Move
                // can also change a menu's level. InsertBefore detaches it from its old place
                // first.
                toNode.ParentNode.InsertBefore(fromNode, toNode);
                xmlDoc.Save(menuFile);
            }

            /// <summary>获取菜单列表</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                // Wrapper over _List.
                return this._List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Gives the recursive lambda in _List a named type. The variable is assigned null
            /// first so the lambda can call itself through it.
            /// </summary>
            private delegate void GetChildren(string ns, System.Xml.XmlNode menuNode);

            /// <summary>获取菜单列表</summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (this.CheckRight) this.ValidateRight("List", Guid.Empty);

                // The columns include the module namespace P1810_48_416 and the parent Guid
                // P1810_48_406, which let callers rebuild the tree from the flat rows.
                DataTable result = new DataTable();
                result.Columns.Add("P1810_48_404", typeof(Guid));
                result.Columns.Add("P1810_48_405", typeof(int));
                result.Columns.Add("P1810_48_416", typeof(string));
                result.Columns.Add("P1810_48_406", typeof(Guid));
                result.Columns.Add("P1810_48_409", typeof(Guid));
                result.Columns.Add("P1810_48_410", typeof(Guid));
                result.Columns.Add("P1810_48_407", typeof(string));
                result.Columns.Add("P1810_48_411", typeof(string));
                result.Columns.Add("P1810_48_412", typeof(string));
                result.Columns.Add("P1810_48_413", typeof(string));
                result.Columns.Add("P1810_48_415", typeof(bool));
                result.Columns.Add("P1810_48_414", typeof(bool));

                XmlDocument xmlDoc = new XmlDocument();
                // Holds the Default attribute of the menu file currently being read.
                string defaultMenu = "";
                int rowCount = 0, count = 0;
                // Uses the same paging arithmetic as the other lists, with -1 turning paging off.
                int pageStartIndex = (page - 1) * pageSize;

                Dictionary<string, string> menuFiles = new Dictionary<string, string>();
                // With P1810_48_416, only that module's menu file is read. Otherwise every
                // top-level module folder is checked, and each file found is keyed by its folder
                // name. P1810_48_417, the template path, is needed in both cases.
                if (condition.ContainsKey("P1810_48_416"))
                {
                    string menuFile = this.Manager.MapPath(this.Manager.GetModulePath(condition["P1810_48_416"].ToString()) + "template/" + condition["P1810_48_417"] + "menu/" + this.Lang + ".config");
                    if (!File.Exists(menuFile)) return result;
                    else menuFiles[condition["P1810_48_416"].ToString()] = menuFile;
                }
                else
                {
                    string[] dirs = Directory.GetDirectories(this.Manager.MapPath(this.Manager.GetModulePath(null)), "*", SearchOption.TopDirectoryOnly);
                    foreach (string eachModuleFolder in dirs)
                    {
                        string menuFile = Path.Combine(eachModuleFolder, "template/" + condition["P1810_48_417"].ToString() + "menu/" + this.Lang + ".config");
                        if (File.Exists(menuFile)) menuFiles[Path.GetFileName(eachModuleFolder)] = menuFile;
                    }
                }

                GetChildren getChildren = null;
                // getChildren adds rows for nested menus depth-first, right after their parent's
                // row. These rows are not counted for paging, so a page can hold more than
                // pageSize rows.
                getChildren = (ns, menuNode) =>
                {
                    XmlNodeList children = menuNode.SelectNodes("Menu");
                    Guid parentID = new Guid(menuNode.SelectSingleNode("ID").InnerText);
                    foreach (XmlNode eachNode in children)
                    {
                        // A menu without IsDisplay counts as displayed. When the condition filters
                        // on IsDisplay, a non-matching child is skipped together with its whole
                        // subtree.
                        bool isDisplay = eachNode.SelectSingleNode("IsDisplay") == null || Convert.ToBoolean(eachNode.SelectSingleNode("IsDisplay").InnerText);
                        if (condition.ContainsKey("P1810_48_415") && Convert.ToBoolean(condition["P1810_48_415"]) != isDisplay) continue;

                        DataRow row = result.NewRow();
                        row["P1810_48_404"] = new Guid(eachNode.SelectSingleNode("ID").InnerText);
                        row["P1810_48_405"] = Convert.ToInt32(eachNode.SelectSingleNode("InnerID").InnerText);
                        row["P1810_48_416"] = ns;
                        row["P1810_48_406"] = parentID;
                        row["P1810_48_409"] = new Guid(eachNode.SelectSingleNode("ObjectID").InnerText);
                        row["P1810_48_410"] = new Guid(eachNode.SelectSingleNode("OperationID").InnerText);
                        row["P1810_48_407"] = eachNode.SelectSingleNode("Name").InnerText;
                        row["P1810_48_411"] = eachNode.SelectSingleNode("PathInTemplate").InnerText;
                        row["P1810_48_412"] = eachNode.SelectSingleNode("URL").InnerText;
                        row["P1810_48_413"] = eachNode.SelectSingleNode("Target").InnerText;
                        row["P1810_48_415"] = isDisplay;
                        if (defaultMenu == row["P1810_48_405"].ToString()) row["P1810_48_414"] = true;
                        else row["P1810_48_414"] = false;
                        result.Rows.Add(row);

                        getChildren(ns, eachNode);
                    }
                };

                // Files are read one after another into the same document. pageOver stops the loop
                // over files once a page is full.
                foreach (KeyValuePair<string, string> each in menuFiles)
                {
                    xmlDoc.Load(each.Value);
                    XmlNode menu = xmlDoc.SelectSingleNode("//Menus");
                    if (menu.Attributes["Default"] != null) defaultMenu = menu.Attributes["Default"].Value;
                    bool pageOver = false;
                    // Only top-level menus take part in paging; the rows of each menu's submenus
                    // follow it.
                    foreach (XmlNode child in menu.ChildNodes)
                    {
                        bool isDisplay = child.SelectSingleNode("IsDisplay") == null || Convert.ToBoolean(child.SelectSingleNode("IsDisplay").InnerText);
                        if (!condition.ContainsKey("P1810_48_415") || Convert.ToBoolean(condition["P1810_48_415"]) == isDisplay)
                        {
                            if (pageSize != -1)
                            {
                                if (rowCount < pageStartIndex)
                                {
                                    rowCount++;
                                    continue;
                                }
                                if (count == pageSize)
                                {
                                    pageOver = true;
                                    break;
                                }
                            }

                            DataRow row = result.NewRow();
                            row["P1810_48_404"] = new Guid(child.SelectSingleNode("ID").InnerText);
                            row["P1810_48_405"] = Convert.ToInt32(child.SelectSingleNode("InnerID").InnerText);
                            row["P1810_48_416"] = each.Key;
                            row["P1810_48_406"] = Guid.Empty;
                            // For top-level menus, empty ObjectID or OperationID text becomes
                            // Guid.Empty.
                            row["P1810_48_409"] = child.SelectSingleNode("ObjectID").InnerText == string.Empty ? Guid.Empty : new Guid(child.SelectSingleNode("ObjectID").InnerText);
                            row["P1810_48_410"] = child.SelectSingleNode("OperationID").InnerText == string.Empty ? Guid.Empty : new Guid(child.SelectSingleNode("OperationID").InnerText);
                            row["P1810_48_407"] = child.SelectSingleNode("Name").InnerText;
                            row["P1810_48_411"] = child.SelectSingleNode("PathInTemplate").InnerText;
                            row["P1810_48_412"] = child.SelectSingleNode("URL").InnerText;
                            row["P1810_48_413"] = child.SelectSingleNode("Target").InnerText;
                            row["P1810_48_415"] = isDisplay;
                            // The default flag compares the file's Default attribute with this
                            // menu's InnerID as text.
                            if (defaultMenu == row["P1810_48_405"].ToString()) row["P1810_48_414"] = true;
                            else row["P1810_48_414"] = false;
                            result.Rows.Add(row);
                            count++;

                            getChildren(each.Key, child);
                        }
                    }
                    if (pageOver) break;
                }
                return result;
            }

            /// <summary>获取菜单列表</summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Namespace and template path values are unquoted, so P1810_48_417='T1/' becomes
                // T1/.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_48_416") pairedCondition["P1810_48_416"] = pair[1].Trim(new char[] { '\'' });
                        else if (pair[0] == "P1810_48_417") pairedCondition["P1810_48_417"] = pair[1].Trim(new char[] { '\'' });
                        else pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.List(page, pageSize, pairedCondition, null);
            }

            /// <summary>获取菜单列表记录个数</summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counts every row of the unpaged list, submenus included.
                DataTable table = this._List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>获取菜单列表记录个数</summary>
            public int GetRecordCount(string condition)
            {
                // Only the namespace value is unquoted here, so the template path must be given
                // without quotes.
                Dictionary<string, object> pairedCondition = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    pairedCondition = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eachCondition in conditions)
                    {
                        string[] pair = eachCondition.Split(new char[] { '=' });
                        if (pair[0] == "P1810_48_416") pairedCondition["P1810_48_416"] = pair[1].Trim(new char[] { '\'' });
                        else pairedCondition[pair[0]] = pair[1];
                    }
                }
                return this.GetRecordCount(pairedCondition);
            }

            /// <summary>根据实例获取当前用户有权限查看的菜单</summary>
            public DataTable AuthorizedList(string templatePath, int instanceID)
            {
                // The value 2 disables the filter on the instance's multi-user flag.
                return this.AuthorizedList(templatePath, instanceID, 2);
            }

            /// <summary>根据实例获取当前用户有权限查看的菜单</summary>
            public DataTable AuthorizedList(string templatePath, int instanceID, bool isMultiUser)
            {
                // true maps to 1 and false to 0, the values compared with P1810_3_452.
                return this.AuthorizedList(templatePath, instanceID, isMultiUser ? 1 : 0);
            }

            /// <summary>根据实例获取当前用户有权限查看的菜单</summary>
            public DataTable AuthorizedList(string templatePath, int instanceID, int isMultiUser)
            {
                // Builds the menus the current user may open across instances, as a flat table
                // with parent links.
                DataTable table = new DataTable();
                table.Columns.Add("P1810_48_404", typeof(Guid));
                table.Columns.Add("P1810_48_405", typeof(int));
                table.Columns.Add("P1810_48_406", typeof(Guid));
                table.Columns.Add("P1810_48_407", typeof(string));
                table.Columns.Add("P1810_48_412", typeof(string));
                table.Columns.Add("P1810_48_413", typeof(string));
                table.Columns.Add("P1810_48_411", typeof(string));
                table.Columns.Add("IsMultiUser", typeof(bool));
                table.Columns.Add("InstanceID", typeof(int));
                // P1810_48_405 is numbered by the table itself: rows never set it, so they get 1,
                // 2, 3 in the order they are added.
                table.Columns["P1810_48_405"].AutoIncrement = true;
                table.Columns["P1810_48_405"].AutoIncrementSeed = 1;
                table.Columns["P1810_48_405"].AutoIncrementStep = 1;

                // All displayed menus of every module for this template are loaded once, unpaged.
                Dictionary<string, object> condition = new Dictionary<string, object>();
                condition["P1810_48_417"] = templatePath;
                condition["P1810_48_415"] = true;
                DataTable menus = this._List(-1, -1, condition, null);

                // For 0 or 1, only instances with that multi-user flag whose P1810_3_59 contains
                // |Lang| are kept; 2 keeps all instances. In both cases they are ordered by
                // P1810_3_62 ascending.
                DataRow[] instanceSet = this.Manager.Instances.Select(isMultiUser == 2 ? null : "P1810_3_452=" + isMultiUser + " and P1810_3_59 like '%|" + this.Lang + "|%'", "P1810_3_62 ASC");
                string lang = this.Lang;
                // The DefaultContentLanguage cookie, when sent, overrides Lang for the right
                // checks.
                HttpCookie langCookie = HttpContext.Current.Request.Cookies["DefaultContentLanguage"];
                if (langCookie != null) lang = langCookie.Value;

                // The channel of the current request supplies the URL prefix for page links.
                DataRow channel = this.Manager.GetChannel(HttpContext.Current.Request.Path);
                Dictionary<Guid, Guid> modifiedIDs = new Dictionary<Guid, Guid>();
                foreach (DataRow eachInstance in instanceSet)
                {
                    // A positive instanceID restricts the output to that instance and omits
                    // instance header rows. Zero or less lists every selected instance, each with
                    // its own header row.
                    if (instanceID > 0 && instanceID != Convert.ToInt32(eachInstance["P1810_3_56"])) continue;

                    DataRow instanceRow = null;
                    if (instanceID <= 0)
                    {
                        instanceRow = table.NewRow();
                        instanceRow["P1810_48_404"] = eachInstance["P1810_3_55"];
                        instanceRow["P1810_48_406"] = Guid.Empty;
                        // The header name comes from the per-language column P1810_3_58 followed
                        // by Lang.
                        instanceRow["P1810_48_407"] = eachInstance["P1810_3_58" + this.Lang];
                        instanceRow["P1810_48_412"] = "";
                        instanceRow["P1810_48_413"] = "";
                        instanceRow["P1810_48_411"] = "";
                        instanceRow["IsMultiUser"] = eachInstance["P1810_3_452"];
                        instanceRow["InstanceID"] = eachInstance["P1810_3_56"];
                    }

                    // modifiedIDs maps original menu Guids to fresh ones for the current instance.
                    // A menu shared by several instances thus gets a distinct id each time, while
                    // its children still point to the right parent. The map is cleared for each
                    // instance.
                    modifiedIDs.Clear();
                    DataRow alreadyRow = null;
                    // Menus are matched to the instance through the instance row's module value
                    // P1810_5_116.
                    DataRow[] matchMenus = menus.Select("P1810_48_416='" + eachInstance["P1810_5_116"] + "'");
                    foreach (DataRow each in matchMenus)
                    {
                        // A menu is shown when it has no object id or no operation id, or when
                        // HasRight grants that object and operation for the instance and language.
                        if (object.Equals(each["P1810_48_409"], Guid.Empty) || object.Equals(each["P1810_48_410"], Guid.Empty)
                            || this.Manager.HasRight(null, Convert.ToInt32(eachInstance["P1810_3_56"]), lang, (Guid)each["P1810_48_409"], (Guid)each["P1810_48_410"], Guid.Empty))
                        {
                            // The instance header row is added only just before its first visible
                            // menu, so instances with no visible menu do not appear.
                            if (alreadyRow == null && instanceRow != null) table.Rows.Add(instanceRow);

                            alreadyRow = table.NewRow();
                            // If a child already referenced this menu as its parent, the id
                            // generated at that point is reused.
                            if (modifiedIDs.ContainsKey((Guid)each["P1810_48_404"])) alreadyRow["P1810_48_404"] = modifiedIDs[(Guid)each["P1810_48_404"]];
                            else
                            {
                                alreadyRow["P1810_48_404"] = Guid.NewGuid();
                                modifiedIDs.Add((Guid)each["P1810_48_404"], (Guid)alreadyRow["P1810_48_404"]);
                            }

                            // Top-level menus hang under the instance header (its P1810_3_55 id)
                            // when all instances are listed, and at the root when a single
                            // instance was requested.
                            if (object.Equals(each["P1810_48_406"], Guid.Empty))
                            {
                                if (instanceID > 0) alreadyRow["P1810_48_406"] = Guid.Empty;
                                else alreadyRow["P1810_48_406"] = eachInstance["P1810_3_55"];
                            }
                            else if (modifiedIDs.ContainsKey((Guid)each["P1810_48_406"])) alreadyRow["P1810_48_406"] = modifiedIDs[(Guid)each["P1810_48_406"]];
                            else
                            {
                                // A parent that has no new id yet gets one here, and it reuses
                                // that id if its own row is added later.
                                alreadyRow["P1810_48_406"] = Guid.NewGuid();
                                modifiedIDs.Add((Guid)each["P1810_48_406"], (Guid)alreadyRow["P1810_48_406"]);
                            }

                            alreadyRow["P1810_48_407"] = each["P1810_48_407"];
                            // Menus that point to a page get a built URL; others keep their stored
                            // URL.
                            if (each["P1810_48_411"].ToString() != "")
                            {
                                string objModulePath = each["P1810_48_416"].ToString();
                                string moduleFolder = this.Manager.GetModulePath(objModulePath);
                                // The link is the channel prefix, then the instance number, then
                                // the module's template page folder for this template, then the
                                // page path with .dwt.aspx replaced by .aspx.
                                string objTemplatePath = moduleFolder + "template/" + templatePath + "page/";
                                string extensionExpr = channel["P1810_9_146"].ToString();
                                // A prefix containing a {name:regex} placeholder is resolved
                                // against the current request path. The first placeholder becomes
                                // a capture group, so /site/{x:[a-z]+}/ turns into
                                // /site/(?<v>[a-z]+)/, and for the path /site/abc/page the prefix
                                // becomes /site/abc/. Without a regex part the group matches an
                                // empty string, and \} inside the regex is unescaped to }.
                                if (extensionExpr.IndexOf('{') != -1)
                                {
                                    Match match = Regex.Match(extensionExpr, "\\{(?<name>\\w+)(:(?<regex>.*?))?(?<!\\\\)\\}");
                                    extensionExpr = extensionExpr.Remove(match.Index, match.Length).Insert(match.Index, "(?<v>" + match.Groups["regex"].Value.Replace("\\}", "}") + ")");
                                    match = Regex.Match(HttpContext.Current.Request.Path, extensionExpr);
                                    extensionExpr = match.Value;
                                }
                                alreadyRow["P1810_48_412"] = extensionExpr + eachInstance["P1810_3_56"] + objTemplatePath + each["P1810_48_411"].ToString().Replace(".dwt.aspx", ".aspx");
                            }
                            else alreadyRow["P1810_48_412"] = each["P1810_48_412"];
                            alreadyRow["P1810_48_413"] = each["P1810_48_413"];

                            alreadyRow["IsMultiUser"] = eachInstance["P1810_3_452"];
                            alreadyRow["InstanceID"] = eachInstance["P1810_3_56"];

                            table.Rows.Add(alreadyRow);

                            // When the menu is the default, its link fields are copied to the
                            // instance header row, so the header leads to the same place.
                            if (instanceRow != null && (Boolean)each["P1810_48_414"])
                            {
                                instanceRow["P1810_48_411"] = alreadyRow["P1810_48_411"];
                                instanceRow["P1810_48_412"] = alreadyRow["P1810_48_412"];
                                instanceRow["P1810_48_413"] = alreadyRow["P1810_48_413"];
                            }
                        }
                    }
                }

                return table;
            }

            #region IObject 成员

            /// <summary>
            /// Explicit IObject implementation forwarding to the inherited Manager.
            /// </summary>
            IManager IObject.Manager
            {
                get { return this.Manager; }
                set { this.Manager = value; }
            }

            #endregion
        }
    }
}
