using System;
using System.Xml;
using System.Data;
using CalbeRio;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Text.RegularExpressions;


using System.Web;
using ICSharpCode.SharpZipLib.Zip;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// Represents whole modules. A module has no record of its own apart from the file system: its
    /// namespace is the folder name under the module path and its other fields live in that
    /// folder's module.config. Existence checks in this class are therefore folder and file checks.
    /// </summary>
    public class Module : ObjectBase, IModule
    {
        /// <summary>
        /// Passes instanceID, lang and checkRight to ObjectBase, which supplies the InstanceID,
        /// Lang and CheckRight members used throughout the class.
        /// </summary>
        public Module(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)			//添加构造函数
        {
        }

        /// <summary>
        /// Routes a web request by the Operation query-string value. Add returns the new module's
        /// Guid and List returns whatever HandleCommonList produces; Modify, Delete, BuildAlias and
        /// Install leave the result null. Field values come from the posted form, while the module
        /// being changed, deleted or installed is named in the query string.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string op = context.Request.QueryString["Operation"];
            if (op == "Add")
            {
                // Only form fields that were actually posted become keys, so Add can tell an
                // omitted field from an empty one: an omitted ID makes Add generate a Guid, and an
                // omitted Name or Description leaves that element empty.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item["P1810_5_110"] = value;
                }
                value = context.Request.Form["Namespace"];
                if (value != null)
                {
                    item["P1810_5_116"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1810_5_111"] = value;
                }
                value = context.Request.Form["Label"];
                if (value != null)
                {
                    // The label key carries the current language as a suffix; with Lang "en" the
                    // key is "P1810_5_456en". Add and Modify look up exactly this suffixed key, so
                    // a label posted under one language never touches another language's
                    // attribute. Add reads this key without checking for it, so an Add request
                    // without Label throws.
                    item["P1810_5_456" + Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item["P1810_5_112"] = value;
                }

                result = Add(item);
            }
            else if (op == "Modify")
            {
                // The namespace comes from the query string because it names the existing folder.
                // Modify cannot rename the folder or change the ID, so the form's ID and Namespace
                // fields are not read here.
                string ns = context.Request.QueryString["Namespace"];
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1810_5_111"] = value;
                }
                value = context.Request.Form["Label"];
                if (value != null)
                {
                    changes["P1810_5_456" + Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes["P1810_5_112"] = value;
                }

                // Modify returns nothing, so the service result stays null for this operation.
                Modify(ns, changes);
            }
            else if (op == "Delete")
            {
                string ns = context.Request.QueryString["Namespace"];

                // Delete refuses while any channel still uses this namespace and also edits
                // web.config, so it can throw for reasons other than a missing module.
                Delete(ns);
            }
            else if (op == "List")
            {
                // HandleCommonList is inherited; its result is passed back unchanged as the
                // service result.
                result = HandleCommonList(context);
            }
            else if (op == "BuildAlias")
            {
                // BuildAlias takes no input and rewrites the alias files of every module, not only
                // one.
                BuildAlias();
            }
            else if (op == "Install")
            {
                // The path is handed to Install as is; Install maps it through Manager.MapPath and
                // extracts it as a zip archive.
                string path = context.Request.QueryString["Path"];

                Install(path);
            }
            else
            {
                // Any other value, a missing Operation parameter included, ends the request with
                // this exception; its message is a lang_ key rather than readable text.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Upload hook that accepts files only for the Install operation. The arguments go straight
        /// to the three-argument Install, which first redirects uploadFile into the cache folder
        /// and, on the call where isLast is true, installs from that file and deletes it.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string op = HttpContext.Current.Request.QueryString["Operation"];
            if (op == "Install")
            {
                Install(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #region The Implementation Of Interface IModule
        /// <summary>
        /// Builds a field dictionary for one module from its module.config. Missing Name,
        /// Description, CreateTime or UpdateTime elements yield empty strings, but the ID element
        /// has to exist and hold a Guid.
        /// </summary>
        public Dictionary<string, object> Get(string ns)
        {
            if (CheckRight)
            {
                //验证权限
                ValidateRight("Get", Guid.Empty);
            }

            // GetModulePath(ns) is joined to "module.config" with no separator, so its result has
            // to end with one; every method that opens a module's file builds the path the same
            // way.
            string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
            if (!File.Exists(moduleConfigPath))
            {
                // The namespace is attached to the exception's Data under key 1; other methods
                // attach their values under integer keys 1 to 3 in the same way.
                throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The namespace is not stored in the file; it is the folder name the caller supplied,
            // echoed back.
            dic["P1810_5_116"] = ns;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(moduleConfigPath);

            XmlNode node = null;
            node = xmlDoc.SelectSingleNode("/configuration/ID");
            // The ID is parsed and reformatted, so whatever layout the file uses, callers get
            // braces and upper-case hex in a 38-character string. A missing ID element gives a
            // null node and a NullReferenceException; text that is not a Guid gives a
            // FormatException.
            dic["P1810_5_110"] = new Guid(node.InnerText).ToString("B").ToUpper();
            node = xmlDoc.SelectSingleNode("/configuration/Name");
            if (node == null)
            {
                dic["P1810_5_111"] = string.Empty;
            }
            else
            {
                dic["P1810_5_111"] = node.InnerText;
            }
            // The label key here has no language suffix, unlike the keys Add and Modify read. It
            // takes the Name attribute named after Lang and falls back to the Name text; when the
            // Name element is missing the key is left out of the dictionary altogether.
            if (node != null)
            {
                if (node.Attributes[Lang] != null)
                {
                    dic["P1810_5_456"] = node.Attributes[Lang].Value;
                }
                else
                {
                    dic["P1810_5_456"] = node.InnerText;
                }
            }
            node = xmlDoc.SelectSingleNode("/configuration/Description");
            if (node == null)
            {
                dic["P1810_5_112"] = string.Empty;
            }
            else
            {
                dic["P1810_5_112"] = node.InnerText;
            }
            // CreateTime and UpdateTime come back as the stored text, not as DateTime values, in
            // whatever format Add or Modify wrote them.
            node = xmlDoc.SelectSingleNode("/configuration/CreateTime");
            if (node == null)
            {
                dic["P1810_5_114"] = string.Empty;
            }
            else
            {
                dic["P1810_5_114"] = node.InnerText;
            }
            node = xmlDoc.SelectSingleNode("/configuration/UpdateTime");
            if (node == null)
            {
                dic["P1810_5_117"] = string.Empty;
            }
            else
            {
                dic["P1810_5_117"] = node.InnerText;
            }

            return dic;
        }

        /// <summary>
        /// Creates a module folder with its module.config and returns the module's Guid. Checks run
        /// in order: the module root must exist, the namespace folder must not, and no existing
        /// module.config may carry the same ID. Nothing is written to disk until all three pass.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                //验证权限
                ValidateRight("Add", Guid.Empty);
            }

            //确保模块目录存在
            string modulePath = Manager.MapPath(Manager.GetModulePath(null));
            // The module root has to exist already; Add creates the module's own folder but never
            // the root.
            if (!Directory.Exists(modulePath))
            {
                throw new Exception("lang_module_directory_not_exist") { Data = { { "InstanceID", InstanceID } } };
            }

            //检查插入条件
            string moduleFolder = Manager.MapPath(Manager.GetModulePath(item["P1810_5_116"].ToString()));
            // The namespace key P1810_5_116 is required; without it the indexer above throws
            // KeyNotFoundException before any folder is touched. An existing folder of that name
            // rejects the Add even if it holds no module.config.
            if (Directory.Exists(moduleFolder))
            {
                throw new Exception("lang_module_namespace_exist") { Data = { { "InstanceID", InstanceID }, { 1, item["P1810_5_116"] } } };
            }

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode node = null;

            // Scans every module.config below the module path, at any depth, and rejects the new
            // module if one already carries this ID.
            string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
            foreach (string f in moduleConfigPaths)
            {
                xmlDoc.Load(f);

                node = xmlDoc.SelectSingleNode("/configuration/ID");
                // The comparison is on raw text ignoring case, so "ABC…" and "abc…" match, while a
                // braced and an unbraced form of the same Guid do not. When the caller supplies no
                // ID this test cannot match.
                if (node != null && item.ContainsKey("P1810_5_110") && string.Equals(node.InnerText, item["P1810_5_110"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception("lang_module_id_exist") { Data = { { "InstanceID", InstanceID }, { 1, item["P1810_5_110"] } } };
                }
            }

            //创建新模块
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            // 新模块的编号：在已有模块的编号之后
            int number = 0;
            // The new Number is one past the largest Number of any existing module: with Numbers
            // 1, 4 and 2 on disk the new module gets 5, and with no modules it gets 1. Every
            // existing root needs a numeric Number attribute, because GetAttribute returns an
            // empty string when it is missing and Convert.ToInt32 throws a FormatException on
            // that.
            foreach (string f in Directory.GetFiles(Manager.MapPath(Manager.GetModulePath(null)), "module.config", SearchOption.AllDirectories))
            {
                XmlDocument other = new XmlDocument();
                other.Load(f);
                number = Math.Max(number, Convert.ToInt32(other.DocumentElement.GetAttribute("Number")));
            }
            // Number is the prefix BuildAlias and the object and property lists put on every
            // object and property code, so two modules with the same Number would produce the same
            // codes.
            xmlDoc.DocumentElement.SetAttribute("Number", (number + 1).ToString());

            node = xmlDoc.CreateElement("ID");
            xmlDoc.DocumentElement.AppendChild(node);
            // An ID posted as an empty string counts as absent, and a new Guid is generated.
            if (item.ContainsKey("P1810_5_110") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_5_110"])))
            {
                node.InnerText = item["P1810_5_110"].ToString();
            }
            else
            {
                node.InnerText = Guid.NewGuid().ToString();
            }
            // The stored text is parsed back to a Guid for the return value, so a supplied ID that
            // is not a valid Guid throws here, after the duplicate scan but before anything is
            // saved.
            Guid moduleID = new Guid(node.InnerText);

            node = xmlDoc.CreateElement("Name");
            xmlDoc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_5_111"))
            {
                node.InnerText = item["P1810_5_111"].ToString();
            }
            // The label is stored as an attribute on Name whose name is the current Lang, so one
            // Name element can carry a label per language; Lang therefore has to be a valid XML
            // attribute name.
            XmlAttribute nameAttribute = xmlDoc.CreateAttribute(Lang);
            nameAttribute.Value = item["P1810_5_456" + Lang].ToString();
            node.Attributes.Append(nameAttribute);

            node = xmlDoc.CreateElement("Description");
            xmlDoc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_5_112"))
            {
                node.InnerText = item["P1810_5_112"].ToString();
            }

            node = xmlDoc.CreateElement("CreateTime");
            xmlDoc.DocumentElement.AppendChild(node);
            // Both times use DateTime.Now formatted with the current culture's default pattern;
            // Get returns this text as is.
            node.InnerText = DateTime.Now.ToString();

            node = xmlDoc.CreateElement("UpdateTime");
            xmlDoc.DocumentElement.AppendChild(node);
            node.InnerText = DateTime.Now.ToString();

            // The folder is created only now, after every check has passed, so a rejected Add
            // leaves nothing on disk.
            Manager.MakeSureFolderExist(moduleFolder);
            // moduleFolder is reused as the file path, which relies on the folder path ending with
            // a separator.
            moduleFolder += "module.config";

            xmlDoc.Save(moduleFolder);

            return moduleID;
        }

        /// <summary>
        /// Updates fields of an existing module in place. Only keys present in changes are written,
        /// except UpdateTime, which is refreshed on every call unless an explicit P1810_5_117 value
        /// is passed. Namespace and ID cannot be changed here.
        /// </summary>
        public void Modify(string ns, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                //验证权限
                ValidateRight("Modify", Guid.Empty);
            }

            // moduleFolder here holds the path of the module.config file itself, not of the
            // folder.
            string moduleFolder = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
            if (!File.Exists(moduleFolder))
            {
                throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(moduleFolder);

            XmlNode node = null;

            // A missing Name element is created before its text is set, so files without one can
            // still be edited.
            if (changes.ContainsKey("P1810_5_111"))
            {
                node = xmlDoc.SelectSingleNode("/configuration/Name");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Name");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_5_111"].ToString();
            }
            // The label is set only if a Name element exists. When the same call also changes the
            // name, the step above has already created that element, so a label sent together with
            // a name always lands; a label sent alone to a file without Name is dropped.
            if (changes.ContainsKey("P1810_5_456" + Lang))
            {
                node = xmlDoc.SelectSingleNode("/configuration/Name");
                if (node != null)
                {
                    XmlAttribute nameAttribute = node.Attributes[Lang];
                    if (nameAttribute == null)
                    {
                        nameAttribute = xmlDoc.CreateAttribute(Lang);
                        node.Attributes.Append(nameAttribute);
                    }
                    nameAttribute.Value = changes["P1810_5_456" + Lang].ToString();
                }
            }
            if (changes.ContainsKey("P1810_5_112"))
            {
                node = xmlDoc.SelectSingleNode("/configuration/Description");
                if (node == null)
                {
                    node = xmlDoc.CreateElement("Description");
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_5_112"].ToString();
            }

            // UpdateTime is created if missing and then set, so after any Modify the file has this
            // element.
            node = xmlDoc.SelectSingleNode("/configuration/UpdateTime");
            if (node == null)
            {
                node = xmlDoc.CreateElement("UpdateTime");
                xmlDoc.DocumentElement.AppendChild(node);
            }
            if (changes.ContainsKey("P1810_5_117"))
            {
                node.InnerText = changes["P1810_5_117"].ToString();
            }
            else
            {
                node.InnerText = DateTime.Now.ToString();
            }

            xmlDoc.Save(moduleFolder);
        }

        /// <summary>
        /// Removes a module: refuses while channels use it, strips its two entries from web.config,
        /// then deletes its folder. The web.config edits undo the probing path and assembly entry
        /// that Install adds.
        /// </summary>
        public void Delete(string ns)
        {
            if (CheckRight)
            {
                //验证权限
                ValidateRight("Delete", Guid.Empty);
            }

            // Manager.Channels is a DataTable filtered by an expression built from the namespace;
            // any matching row blocks the deletion, so channel instances of the module have to be
            // removed first.
            DataRow[] rows = Manager.Channels.Select("P1810_5_116='" + ns + "'");
            if (rows.Length > 0)
            {
                throw new Exception("lang_first_delete_all_instance_of_this_module");
            }

            string webConfigPath = Manager.MapPath(Manager.GetWebPath()) + "web.config";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(webConfigPath);

            // The node holding privatePath is found by position, as the first child of the first
            // child of the runtime element. web.config has to keep that element first in that
            // place, or this reads the wrong node or throws.
            XmlNode probingPathsNode = xmlDoc.SelectSingleNode("//runtime").FirstChild.FirstChild;
            XmlAttribute privatePathAttribute = probingPathsNode.Attributes["privatePath"];
            // Removes exactly the segment Install appended: ";" + the site's P1810_1_28 value +
            // "/" + namespace + "/bin". If that value is X and ns is "Shop.OrderModule", the text
            // ";X/Shop.OrderModule/bin" is cut out; a segment written any other way stays.
            privatePathAttribute.Value = privatePathAttribute.Value.Replace(";" + Manager.Site["P1810_1_28"] + "/" + ns + "/bin", "");

            XmlNode assembliesNode = xmlDoc.SelectSingleNode("//system.web/compilation/assemblies");
            // The assembly entry is matched by the exact name ns + ".Interface", the same name
            // Install writes; a missing entry is not an error.
            XmlNode addNode = assembliesNode.SelectSingleNode("add[@assembly=\"" + ns + ".Interface\"]");
            if (addNode != null)
            {
                assembliesNode.RemoveChild(addNode);
            }

            // web.config is saved before the folder is deleted, so if the deletion fails the
            // configuration already no longer points at the module.
            xmlDoc.Save(webConfigPath);

            string moduleFolder = Manager.MapPath(Manager.GetModulePath(ns));
            // A missing folder is not an error; the web.config cleanup above has still happened.
            if (Directory.Exists(moduleFolder))
            {
                Manager.DeleteFolder(moduleFolder, true);
            }
        }
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            return _List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Lists modules by streaming each module.config with an XmlReader instead of loading it
        /// whole. Each file becomes one row, and only direct children of the root are read. The
        /// module ID (P1810_5_110) is the only condition tested; paging counts matching modules in
        /// the order Directory.GetFiles returns them.
        /// </summary>
        protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            if (CheckRight)
            {
                //验证权限
                ValidateRight("List", Guid.Empty);
            }

            //确保模块目录存在
            string modulePath = Manager.MapPath(Manager.GetModulePath(null));
            if (!Directory.Exists(modulePath))
            {
                throw new Exception("lang_module_directory_not_exist");
            }

            DataTable result = new DataTable();
            result.Columns.Add("P1810_5_110", typeof(Guid));
            result.Columns.Add("P1810_5_116", typeof(string));
            result.Columns.Add("P1810_5_111", typeof(string));
            result.Columns.Add("P1810_5_456", typeof(string));
            result.Columns.Add("P1810_5_112", typeof(string));
            result.Columns.Add("P1810_5_114", typeof(DateTime));
            result.Columns.Add("P1810_5_117", typeof(DateTime));

            // Comments and whitespace are skipped so every Read lands on an element, a text node
            // or an end tag, which the depth checks below rely on.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreComments = true;
            readerSettings.IgnoreWhitespace = true;

            int curIndex = 0;
            int rowIndex = 0;
            // Index of the first row to keep: page 3 with pageSize 10 gives 20, so twenty matching
            // modules are skipped. When pageSize is -1 the value is computed but paging is off.
            int startIndex = (page - 1) * pageSize;

            string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
            foreach (string f in moduleConfigPaths)
            {
                DataRow item = result.NewRow();

                // The namespace is the file's folder with the module path cut off the front: for a
                // module path ending in "modules\" and a file in "modules\Shop.OrderModule\", it
                // yields "Shop.OrderModule". A module.config nested deeper yields a namespace with
                // separators in it.
                item["P1810_5_116"] = Path.GetDirectoryName(f).Substring(modulePath.Length);

                using (XmlReader reader = XmlReader.Create(f, readerSettings))
                {
                    // MoveToContent leaves the reader on the root element, so the first Read
                    // inside the loop moves to its first child.
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            string fieldName = string.Empty;
                            // Element names outside this list keep fieldName empty; their content
                            // is passed over by the depth loop below.
                            switch (reader.Name)
                            {
                                case "ID":
                                    fieldName = "P1810_5_110";
                                    break;
                                case "Name":
                                    fieldName = "P1810_5_111";
                                    // The label comes from the attribute named after Lang when
                                    // that attribute exists and is not empty; otherwise the column
                                    // stays DBNull so the fallback below can fill it.
                                    if (!reader.HasAttributes || string.IsNullOrEmpty(Lang))
                                    {
                                        break;
                                    }
                                    string attrLang = reader.GetAttribute(Lang);
                                    if (string.IsNullOrEmpty(attrLang))
                                    {
                                        break;
                                    }
                                    item["P1810_5_456"] = attrLang;
                                    break;
                                case "Description":
                                    fieldName = "P1810_5_112";
                                    break;
                                case "CreateTime":
                                    fieldName = "P1810_5_114";
                                    break;
                                case "UpdateTime":
                                    fieldName = "P1810_5_117";
                                    break;
                            }
                            // ReadStartElement moves past the start tag; for an element with text
                            // the reader now sits on that text node, and for an element with
                            // children it sits on the first child, where HasValue is false.
                            reader.ReadStartElement();
                            if (reader.HasValue)
                            {
                                item[fieldName] = reader.Value;
                                // Label fallback: a row whose Name has no usable language
                                // attribute gets the Name text as its label, matching what Get
                                // returns.
                                if (fieldName == "P1810_5_111" && Convert.IsDBNull(item["P1810_5_456"]))
                                {
                                    item["P1810_5_456"] = reader.Value;
                                }
                            }
                            // Depth 1 is a direct child of the root. Skipping until the reader is
                            // back at depth 1 jumps over the rest of this element, so Objects and
                            // everything below it are never read by this method.
                            while (reader.Depth > 1)
                            {
                                reader.Skip();
                            }
                        }
                    }
                    reader.Close();
                }

                // The ID condition may arrive as a string; it is converted to a Guid once and
                // written back into the caller's dictionary, so later modules compare Guid to
                // Guid. A string that is not a Guid throws here.
                if (condition != null && condition.ContainsKey("P1810_5_110"))
                {
                    if (!(condition["P1810_5_110"] is Guid))
                    {
                        condition["P1810_5_110"] = new Guid(condition["P1810_5_110"].ToString());
                    }
                    // The comparison is against the row's ID value; a module whose file has no ID
                    // element never matches.
                    if (!condition["P1810_5_110"].Equals(item["P1810_5_110"]))
                    {
                        continue;
                    }
                }

                // Paging: matching modules before startIndex are counted and dropped, then rows
                // are added until pageSize is reached. Page 2 with pageSize 5 drops matches 1 to
                // 5, keeps 6 to 10 and stops at the eleventh.
                if (pageSize != -1)
                {
                    if (curIndex < startIndex)
                    {
                        curIndex++;
                        continue;
                    }
                    if (rowIndex == pageSize)
                    {
                        break;
                    }
                }

                result.Rows.Add(item);
                rowIndex++;
            }

            return result;
        }

        /// <summary>
        /// Parses "key=value and key=value", with "and" in either case, into a condition
        /// dictionary; values stay strings and are not unquoted. A part without "=" makes values[1]
        /// throw.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            Dictionary<string, object> con = null;
            if (!string.IsNullOrEmpty(condition))
            {
                con = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string c in conditions)
                {
                    string[] values = c.Split('=');
                    con[values[0]] = values[1];
                }
            }
            return _List(page, pageSize, con, null);
        }

        /// <summary>
        /// With no condition the count is the number of module.config files, taken without reading
        /// them; with a condition every matching module is listed unpaged and counted.
        /// </summary>
        public int GetRecordCount(Dictionary<string, object> condition)
        {
            if (condition == null)
            {
                string modulePath = Manager.MapPath(Manager.GetModulePath(null));
                string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
                return moduleConfigPaths.Length;
            }
            else
            {
                DataTable dt = _List(-1, -1, condition, null);
                return dt.Rows.Count;
            }
        }
        public int GetRecordCount(string condition)
        {
            return GetRecordCount((Dictionary<string, object>)null);
        }
        #endregion

        /// <summary>
        /// 生成模块中各种对象和属性的引用别名（alias.js、alias.cs），主要是方便编码
        /// </summary>
        public void BuildAlias()
        {
            //确保模块目录存在
            string modulePath = Manager.MapPath(Manager.GetModulePath(null));
            // Same precondition as Add and List: the module root has to exist.
            if (!Directory.Exists(modulePath))
            {
                throw new Exception("lang_module_directory_not_exist");
            }

            // One XmlDocument and two builders serve all modules; both builders are cleared at the
            // start of each module so a file never carries content from an earlier module.
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder js = new StringBuilder();
            StringBuilder cs = new StringBuilder();
            // 遍历每个模块
            StreamWriter sw = null;
            // Every module.config below the module path gets its own pair of alias files, written
            // into the same folder as that file.
            string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
            foreach (string f in moduleConfigPaths)
            {
                xmlDoc.Load(f);

                string p = Path.GetDirectoryName(f);
                string ns = p.Substring(modulePath.Length);
                // The root's Number attribute is the prefix of every generated code; a missing or
                // non-numeric attribute throws here.
                int moduleID = Convert.ToInt32(xmlDoc.DocumentElement.GetAttribute("Number"));

                // 生成js和cs
                js.Remove(0, js.Length);
                // JavaScript needs each enclosing object to exist before the module object is
                // assigned. For "Shop.Order.Core" this emits guards that create Shop and
                // Shop.Order when undefined, followed by "Shop.Order.Core = new function()"; a
                // one-part namespace such as "Shop" gets "var Shop = new function()" instead.
                string[] nsList = ns.Split('.');
                for (int i = 0; i < nsList.Length - 1; i++)
                {
                    string parent = i == 0 ? nsList[i] : nsList[i - 1] + "." + nsList[i];
                    js.Append("if (typeof(" + parent + ") == \"undefined\")" + parent + " = new Object();");
                }
                js.Append((nsList.Length > 1 ? "" : "var ") + ns + " = new function()\r\n");
                js.Append("{\r\n");

                // The C# file wraps everything in namespace ns and a struct Alias; object
                // constants go into a nested struct Objects, and one struct per object holding its
                // property constants follows after Objects is closed.
                cs.Remove(0, cs.Length);
                cs.Append("using System;\r\n");
                cs.Append("namespace " + ns + "\r\n");
                cs.Append("{\r\n");
                cs.Append("public struct Alias\r\n");
                cs.Append("{\r\n");
                cs.Append("public struct Objects\r\n");
                cs.Append("{\r\n");

                // Property structs are collected in a separate builder because they have to be
                // written after the Objects struct closes, while the object constants are produced
                // in the same pass.
                StringBuilder properties = new StringBuilder();

                // The anonymous method calls itself through writeObject, so the variable is
                // declared and set to null first; C# does not let a delegate use its own variable
                // inside its initializer.
                WriteObjectCallback writeObject = null;
                writeObject = delegate(XmlNode parentNode, string parentName)
                {
                    XmlNodeList objectNodes = null;
                    // With no parent the walk starts at the root's Objects/Object elements; for a
                    // parent it takes Object elements directly under that Object, which is where
                    // Object.Add places child objects.
                    if (parentNode == null)
                    {
                        objectNodes = xmlDoc.DocumentElement.SelectNodes("Objects/Object");
                    }
                    else
                    {
                        objectNodes = parentNode.SelectNodes("Object");
                    }
                    foreach (XmlNode objectNode in objectNodes)
                    {
                        string objectName = objectNode.SelectSingleNode("Name").InnerText;
                        // The object code joins the module Number and the object InnerID with an
                        // underscore: Number 3 and InnerID 7 give "3_7", written as "O3_7" for the
                        // object and "P3_7_2" for its property with InnerID 2. Object._List and
                        // Property._List build the same codes.
                        string objectInnerID = moduleID + "_" + objectNode.SelectSingleNode("InnerID").InnerText;
                        // Member names carry the chain of parent names joined by underscores: a
                        // child object Line under Order becomes Order_Line in both files.
                        js.Append("this." + parentName + objectName + " = new Object();\r\n");
                        cs.Append("public const string " + parentName + objectName + " = \"O" + objectInnerID + "\";\r\n");

                        // The property struct uses the object's own name without the parent
                        // prefix; because the recursive call runs before this struct is closed, a
                        // child object's struct ends up nested inside its parent's.
                        properties.Append("public struct " + objectName + "\r\n");
                        properties.Append("{\r\n");
                        XmlNodeList propertyNodes = objectNode.SelectNodes("Properties/Property");
                        for (int i = 0; i < propertyNodes.Count; i++)
                        {
                            string propertyInnerID = propertyNodes[i].SelectSingleNode("InnerID").InnerText;
                            // Each property becomes a string member in the JavaScript object and a
                            // const in the C# struct, both holding the same "P" code.
                            js.Append("this." + parentName + objectName + "." + propertyNodes[i].SelectSingleNode("Name").InnerText + " = \"P" + objectInnerID + "_" + propertyInnerID + "\";\r\n");
                            properties.Append("public const string " + propertyNodes[i].SelectSingleNode("Name").InnerText + " = \"P" + objectInnerID + "_" + propertyInnerID + "\";\r\n");
                        }

                        //调用回调函数继续处理子对象
                        writeObject(objectNode, parentName + objectName + "_");
                        properties.Append("}\r\n");
                    }
                };
                // Starts the recursion at the top level with an empty name prefix.
                writeObject(null, string.Empty);
                // Closes struct Objects before appending the property structs, then closes Alias
                // and the namespace.
                cs.Append("}\r\n");
                cs.Append(properties);
                cs.Append("}\r\n");
                cs.Append("}\r\n");

                js.Append("}");

                // Both files are overwritten, since append is false, and written as UTF-8; each
                // writer is closed before the next is opened.
                sw = new StreamWriter(Path.Combine(p, "alias.js"), false, Encoding.UTF8);
                sw.Write(js);
                sw.Close();
                sw = null;

                sw = new StreamWriter(Path.Combine(p, "alias.cs"), false, Encoding.UTF8);
                sw.Write(cs);
                sw.Close();
                sw = null;
            }
        }
        #region IModuleManage 成员
        /// <summary>
        /// Installs modules from a zip: extracts it into the cache path, rejects the package if any
        /// module ID or top-level folder name already exists, moves each folder whose name fits the
        /// module pattern into the module path, registers it in web.config and deletes the
        /// extracted folder. All checks run before the first folder is moved.
        /// </summary>
        public void Install(string path)
        {
            //获取模块安装包路径
            string installZip = Manager.MapPath(path);

            //解压模块安装包
            string installPath = Manager.MapPath(Manager.GetCachePath() + "/" + DateTime.Now.ToString("yyyyMMddhhmmssfff"));
            // Extraction goes to a new folder in the cache path named from the current time down
            // to milliseconds. FastZip.ExtractZip with an empty file filter extracts every entry
            // of the archive.
            FastZip fastZip = new FastZip();
            fastZip.ExtractZip(installZip, installPath, string.Empty);


            //确保模块目录存在
            string modulePath = Manager.MapPath(Manager.GetModulePath(null));

            //读取模块安装包中的配置文件
            XmlDocument xmlDoc = new XmlDocument();
            List<string> originalIDs = new List<string>();
            // Collects the IDs of installed modules. "//ID" picks the first ID element in document
            // order, which is the module's own ID because Module.Add writes it before any Objects.
            string[] paths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
            foreach (string f in paths)
            {
                xmlDoc.Load(f);
                Guid originalID = new Guid(xmlDoc.SelectSingleNode("//ID").InnerText);
                // IDs are normalised through Guid.ToString(), so case and braces in the files do
                // not affect the conflict test below.
                originalIDs.Add(originalID.ToString());
            }
            List<string> newIDs = new List<string>();
            // The same collection for every module.config inside the extracted package, at any
            // depth.
            paths = Directory.GetFiles(installPath, "module.config", SearchOption.AllDirectories);
            foreach (string f in paths)
            {
                xmlDoc.Load(f);
                Guid originalID = new Guid(xmlDoc.SelectSingleNode("//ID").InnerText);
                newIDs.Add(originalID.ToString());
            }

            //是否冲突
            foreach (string id in newIDs)
            {
                // Any shared ID aborts the install before anything moves; the extracted folder is
                // then left in the cache path.
                if (originalIDs.Contains(id))
                {
                    throw new Exception("lang_module_exist");
                }
            }

            //将目录剪切至模块目录
            string[] paths1 = Directory.GetDirectories(installPath);
            // Every top-level folder of the package is checked against the module path before any
            // is moved, so a name clash also aborts without a partial install. The check covers
            // all top-level folders, including ones the pattern below would not install.
            foreach (string p in paths1)
            {
                string p1 = Path.GetFileName(p);
                if (Directory.Exists(Path.Combine(modulePath, p1)))
                {
                    throw new Exception("lang_module_exist");
                }
            }
            string webConfigPath = Manager.MapPath(Manager.GetWebPath()) + "web.config";
            xmlDoc.Load(webConfigPath);
            // Same positional lookup of the privatePath node as in Delete; the two have to agree
            // for Delete to find the segment added here.
            XmlNode probingPathsNode = xmlDoc.SelectSingleNode("//runtime").FirstChild.FirstChild;
            // <add assembly="TestModule.Interface" />
            XmlNode assembliesNode = xmlDoc.SelectSingleNode("//system.web/compilation/assemblies");
            string templatePath = Manager.GetTemplatePath(null);

            foreach (string p1 in paths1)
            {
                string p1Name = Path.GetFileName(p1);
                //模块安装
                Match match = Regex.Match(p1Name, "[a-zA-Z]*\\.([a-zA-Z]*)Module");
                if (match.Success)
                {
                    // Directory.Move keeps the folder name, so the installed module's namespace is
                    // the package folder's name.
                    Directory.Move(p1, Path.Combine(modulePath, p1Name));

                    //处理web.config

                    if (probingPathsNode.Attributes["privatePath"].Value.IndexOf(p1Name, StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        // The probing segment ";" + P1810_1_28 value + "/" + name + "/bin" is
                        // appended only when the name does not already occur anywhere in
                        // privatePath, compared ignoring case, so a reinstall does not add it
                        // twice.
                        probingPathsNode.Attributes["privatePath"].Value += @";" + Manager.Site["P1810_1_28"] + "/" + p1Name + "/bin";
                    }
                    // An add element for name + ".Interface" is created only if none exists,
                    // mirroring the removal in Delete.
                    XmlNode addNode = assembliesNode.SelectSingleNode("add[@assembly=\"" + p1Name + ".Interface\"]");
                    if (addNode == null)
                    {
                        addNode = xmlDoc.CreateElement("add");
                        XmlAttribute assemblyAttribute = xmlDoc.CreateAttribute("assembly");
                        assemblyAttribute.Value = p1Name + ".Interface";
                        addNode.Attributes.Append(assemblyAttribute);
                        assembliesNode.AppendChild(addNode);
                    }
                }
            }
            // web.config is written once, after every folder has been moved and registered.
            xmlDoc.Save(webConfigPath);

            //删除临时文件夹
            Manager.DeleteFolder(installPath, true);
        }
        #endregion
        #region IModuleManage 成员
        /// <summary>
        /// Two-phase upload handler. Before the last call it only rewrites uploadFile to a location
        /// in the cache path; on the call with isLast true it installs from uploadFile and then
        /// deletes that file, so by then uploadFile has to hold the path set earlier.
        /// </summary>
        public void Install(string fieldName, ref string uploadFile, bool isLast)
        {
            //验证权限
            if (CheckRight)
            {
                ValidateRight("Install", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;

            if (!isLast)
            {
                // The cache folder is created on demand.
                string cachePath = Manager.GetCachePath();
                if (!Directory.Exists(Manager.MapPath(cachePath)))
                {
                    Manager.MakeSureFolderExist(Manager.MapPath(cachePath));
                }
                // A missing UploadFileNameBySystem parameter reads as false and "true" in any case
                // reads as true; any other text makes Convert.ToBoolean throw.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With system naming the file gets a timestamp to the second plus its original
                    // extension, a name of the form yyyyMMddHHmmss.zip; otherwise the client's
                    // file name is kept inside the cache path.
                    uploadFile = Path.Combine(cachePath, DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile));
                }
                else
                {
                    uploadFile = Path.Combine(cachePath, uploadFile);
                }
            }
            else
            {
                // Install maps uploadFile through Manager.MapPath, and the zip is deleted only
                // after the install returns; a failed install leaves it in the cache.
                Install(uploadFile);
                File.Delete(Manager.MapPath(uploadFile));
            }
        }
        #endregion

        #region IObject 成员
        /// <summary>
        /// Explicit implementation of IObject.Manager that reads and writes the inherited Manager,
        /// so code holding the object through that interface works with the same Manager.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return this.Manager;
            }
            set
            {
                this.Manager = value;
            }
        }
        #endregion

        /// <summary>
        /// Objects of a module, stored as Object elements under the module's Objects element.
        /// Objects can nest: a child is an Object element directly inside its parent Object. Each
        /// has a Guid ID and an integer InnerID that Add sets one past the largest in the file;
        /// Get, Modify, Delete and Move find objects by that InnerID.
        /// </summary>
        public class Object : ObjectBase, CalbeRio.SystemModule.Module.IObject
        {
            public Object(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)			//添加构造函数
            {
            }

            /// <summary>
            /// Routes object requests. The module comes from the Namespace query parameter; Modify
            /// and Delete take the object's InnerID from ID, and Move takes two InnerIDs from From
            /// and To. A missing numeric parameter converts to 0.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];
                if (op == "Add")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    // As in Module, only posted fields become keys; Label is keyed with the
                    // language suffix and Add requires it.
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string value = null;
                    value = context.Request.Form["ID"];
                    if (value != null)
                    {
                        item["P1810_6_102"] = value;
                    }
                    value = context.Request.Form["ParentID"];
                    if (value != null)
                    {
                        item["P1810_6_104"] = value;
                    }
                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        item["P1810_6_106"] = value;
                    }
                    value = context.Request.Form["Label"];
                    if (value != null)
                    {
                        item["P1810_6_455" + Lang] = value;
                    }
                    value = context.Request.Form["TableName"];
                    if (value != null)
                    {
                        item["P1810_6_107"] = value;
                    }

                    result = Add(ns, item);
                }
                else if (op == "Modify")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string value = null;
                    value = context.Request.Form["ParentID"];
                    if (value != null)
                    {
                        changes["P1810_6_104"] = value;
                    }
                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        changes["P1810_6_106"] = value;
                    }
                    value = context.Request.Form["Label"];
                    if (value != null)
                    {
                        changes["P1810_6_455" + Lang] = value;
                    }
                    value = context.Request.Form["TableName"];
                    if (value != null)
                    {
                        changes["P1810_6_107"] = value;
                    }

                    Modify(ns, id, changes);
                }
                else if (op == "Delete")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    Delete(ns, id);
                }
                else if (op == "Move")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);

                    Move(ns, from, to);
                }
                else if (op == "List")
                {
                    result = HandleCommonList(context);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            #region The Implementation Of Interface IObject
            /// <summary>
            /// Looks up one object by InnerID at any nesting depth and returns its fields. The
            /// parent ID is Guid.Empty for a top-level object and the parent Object's ID otherwise.
            /// The ID, TableName and Name elements have to exist.
            /// </summary>
            public Dictionary<string, object> Get(string ns, int id)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Get", Guid.Empty);
                }

                string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                if (!File.Exists(moduleConfigPath))
                {
                    throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(moduleConfigPath);

                // "//Objects//Object[InnerID=n]" compares InnerID numerically and finds the object
                // wherever it sits in the tree; if two objects shared an InnerID, the first in
                // document order would be returned.
                XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + id + "]");
                if (node == null)
                {
                    throw new Exception("lang_object_id_not_exist") { Data = { { 1, id } } };
                }

                Guid parentID = Guid.Empty;
                // A top-level object's parent is the Objects element, so only an Object parent
                // yields a parent ID.
                if (node.ParentNode.Name == "Object")
                {
                    parentID = new Guid(node.ParentNode.SelectSingleNode("ID").InnerText);
                }

                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The ID is returned as the stored text, not reformatted as Module.Get does.
                dic["P1810_6_102"] = node.SelectSingleNode("ID").InnerText;
                // P1810_6_105 simply echoes the namespace passed in.
                dic["P1810_6_105"] = ns;
                dic["P1810_6_104"] = parentID;
                dic["P1810_6_107"] = node.SelectSingleNode("TableName").InnerText;
                XmlNode nameNode = node.SelectSingleNode("Name");
                dic["P1810_6_106"] = nameNode.InnerText;
                // Label: the attribute named after Lang when present, else the Name text.
                if (nameNode.Attributes[Lang] != null)
                {
                    dic["P1810_6_455"] = nameNode.Attributes[Lang].Value;
                }
                else
                {
                    dic["P1810_6_455"] = nameNode.InnerText;
                }
                return dic;
            }
            /// <summary>
            /// Adds an object to a module and returns its Guid. The parent is located by ID with
            /// the top level as fallback, the ID is checked for duplicates, InnerID is assigned,
            /// and the file is saved only at the end, so a thrown check leaves the file unchanged.
            /// </summary>
            public Guid Add(string ns, Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Add", Guid.Empty);
                }

                string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                if (!File.Exists(moduleConfigPath))
                {
                    throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                }

                //建立xml文档对象
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(moduleConfigPath);

                XmlNode parentNode = null;
                if (item.ContainsKey("P1810_6_104") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_6_104"])))
                {
                    // The parent lookup is a substring test on upper-cased text: translate
                    // upper-cases a to f in each stored ID, and the supplied value loses its
                    // braces and is upper-cased, so "{ab12…}" becomes "AB12…". The first object
                    // whose ID contains that text becomes the parent.
                    parentNode = xmlDoc.SelectSingleNode("//Objects//Object[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + item["P1810_6_104"].ToString().Trim('{', '}').ToUpper() + "')]");
                }
                // If no parent was given, or none matched, the object goes directly under Objects,
                // which is created when the module has none yet.
                if (parentNode == null)
                {
                    parentNode = xmlDoc.SelectSingleNode("//Objects");
                    if (parentNode == null)
                    {
                        parentNode = xmlDoc.CreateElement("Objects");
                        xmlDoc.DocumentElement.AppendChild(parentNode);
                    }
                }

                XmlNode objectNode = xmlDoc.CreateElement("Object");
                // The new element is attached before its ID is validated; an exception below
                // abandons the in-memory document before Save, so the file on disk is untouched.
                parentNode.AppendChild(objectNode);

                XmlNode node = xmlDoc.CreateElement("ID");
                objectNode.AppendChild(node);
                if (item.ContainsKey("P1810_6_102") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_6_102"])))
                {
                    // The duplicate check uses the same upper-cased substring test across every
                    // object of the module, nested or not.
                    XmlNode existNode = xmlDoc.SelectSingleNode("//Objects//Object[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + item["P1810_6_102"].ToString().Trim('{', '}').ToUpper() + "')]");
                    if (existNode != null)
                    {
                        throw new Exception("lang_this_object_exist");
                    }
                    node.InnerText = item["P1810_6_102"].ToString();
                }
                else
                {
                    node.InnerText = Guid.NewGuid().ToString();
                }
                Guid objectID = new Guid(node.InnerText);

                // InnerID is one past the largest InnerID of any object in the file: existing 1, 5
                // and 3 give 6, and none gives 1. Deleting the object with the largest value lets
                // that value be handed out again. Every InnerID text has to be an integer, or
                // Convert.ToInt32 throws.
                int innerID = 0;
                XmlNodeList innerIDNodes = xmlDoc.SelectNodes("//Objects//Object/InnerID");
                foreach (XmlNode innerIDNode in innerIDNodes)
                {
                    int value = Convert.ToInt32(innerIDNode.InnerText);
                    if (value > innerID)
                    {
                        innerID = value;
                    }
                }
                innerID++;

                // InnerID is written after ID, so ID is the object's first child; Object._List
                // reads a parent's ID before it reaches the child objects that need it.
                node = xmlDoc.CreateElement("InnerID");
                objectNode.AppendChild(node);
                node.InnerText = innerID.ToString();

                node = xmlDoc.CreateElement("Name");
                objectNode.AppendChild(node);
                if (item.ContainsKey("P1810_6_106"))
                {
                    node.InnerText = item["P1810_6_106"].ToString();
                }
                XmlAttribute nameAttribute = xmlDoc.CreateAttribute(Lang);
                // The label key with the Lang suffix is read without a check, so Add requires it.
                nameAttribute.Value = item["P1810_6_455" + Lang].ToString();
                node.Attributes.Append(nameAttribute);

                node = xmlDoc.CreateElement("TableName");
                objectNode.AppendChild(node);
                if (item.ContainsKey("P1810_6_107"))
                {
                    node.InnerText = item["P1810_6_107"].ToString();
                }

                xmlDoc.Save(moduleConfigPath);

                return objectID;
            }
            /// <summary>
            /// Changes one object's name, label, table name and parent, found by InnerID. Keys
            /// absent from changes are left alone; a parent change moves the whole element, its
            /// children included.
            /// </summary>
            public void Modify(string ns, int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Modify", Guid.Empty);
                }

                string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                if (!File.Exists(moduleConfigPath))
                {
                    throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                }

                //建立xml文档对象
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(moduleConfigPath);

                XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + id + "]");
                if (node == null)
                {
                    throw new Exception("lang_object_id_not_exist") { Data = { { 1, id } } };
                }

                // objectNode is shared by the blocks below: the Name block leaves it on Name for
                // the label block, and the TableName block then reuses it, so the label block has
                // to stay between them.
                XmlNode objectNode = null;

                if (changes.ContainsKey("P1810_6_106"))
                {
                    objectNode = node.SelectSingleNode("Name");
                    if (objectNode == null)
                    {
                        objectNode = xmlDoc.CreateElement("Name");
                        node.AppendChild(objectNode);
                    }
                    objectNode.InnerText = changes["P1810_6_106"].ToString();
                }
                // When only the label changes, the existing Name element is looked up here; if the
                // object has no Name element and no name was sent, there is nothing to attach the
                // label to and the call throws.
                if (changes.ContainsKey("P1810_6_455" + Lang))
                {
                    if (objectNode == null)
                    {
                        objectNode = node.SelectSingleNode("Name");
                    }
                    XmlAttribute nameAttribute = objectNode.Attributes[Lang];
                    if (nameAttribute == null)
                    {
                        nameAttribute = xmlDoc.CreateAttribute(Lang);
                        objectNode.Attributes.Append(nameAttribute);
                    }
                    nameAttribute.Value = changes["P1810_6_455" + Lang].ToString();
                }
                if (changes.ContainsKey("P1810_6_107"))
                {
                    objectNode = node.SelectSingleNode("TableName");
                    if (objectNode == null)
                    {
                        objectNode = xmlDoc.CreateElement("TableName");
                        node.AppendChild(objectNode);
                    }
                    objectNode.InnerText = changes["P1810_6_107"].ToString();
                }
                if (changes.ContainsKey("P1810_6_104"))
                {
                    // The current parent is Guid.Empty for a top-level object, the same value that
                    // requests a move to the top level.
                    Guid oldParentID = Guid.Empty;
                    if (node.ParentNode.Name == "Object")
                    {
                        oldParentID = new Guid(node.ParentNode.SelectSingleNode("ID").InnerText);
                    }
                    Guid newParentID = Guid.Empty;
                    // An empty ParentID means the top level; anything else has to parse as a Guid.
                    if (!string.IsNullOrEmpty(Convert.ToString(changes["P1810_6_104"])))
                    {
                        newParentID = new Guid(changes["P1810_6_104"].ToString());
                    }
                    Guid objectID = new Guid(node.SelectSingleNode("ID").InnerText);
                    // An object cannot become its own parent; this compares Guids, so brace and
                    // case differences do not matter.
                    if (newParentID == objectID)
                    {
                        throw new Exception("lang_self_cant_be_parent");
                    }
                    // Nothing moves when the requested parent is the current one. AppendChild on a
                    // node already in the document takes it out of its old place, so the object
                    // and its subtree move together and land last among the new parent's children.
                    if (oldParentID != newParentID)
                    {
                        XmlNode parentNode = null;
                        if (newParentID == Guid.Empty)
                        {
                            parentNode = xmlDoc.SelectSingleNode("//Objects");
                        }
                        else
                        {
                            // The new parent is found by the same upper-cased substring test as in
                            // Add; Guid.ToString() gives lower-case hex without braces, which is
                            // upper-cased here to match.
                            parentNode = xmlDoc.SelectSingleNode("//Objects//Object[contains(translate(ID, 'abcdef', 'ABCDEF'), '" + newParentID.ToString().ToUpper() + "')]");
                        }
                        parentNode.AppendChild(node);
                    }
                }

                xmlDoc.Save(moduleConfigPath);
            }
            /// <summary>
            /// Removes one object by InnerID; its child objects, properties and operations go with
            /// it because they sit inside its element.
            /// </summary>
            public void Delete(string ns, int id)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Delete", Guid.Empty);
                }

                string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                if (!File.Exists(moduleConfigPath))
                {
                    throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                }

                //建立xml文档对象
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(moduleConfigPath);

                XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + id + "]");
                if (node == null)
                {
                    throw new Exception("lang_object_id_not_exist") { Data = { { 1, id } } };
                }

                // Removal goes through the node's own parent, so a nested object is taken out of
                // its enclosing Object rather than out of Objects.
                node.ParentNode.RemoveChild(node);

                xmlDoc.Save(moduleConfigPath);
            }
            /// <summary>
            /// Reorders objects: the object with InnerID from is placed immediately before the one
            /// with InnerID to, under to's parent. With siblings A(1), B(2), C(3), Move(ns, 3, 1)
            /// gives C, A, B. If the two have different parents, from also changes parent.
            /// </summary>
            public void Move(string ns, int from, int to)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Move", Guid.Empty);
                }

                string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                if (!File.Exists(moduleConfigPath))
                {
                    throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                }

                //建立xml文档对象
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(moduleConfigPath);

                // Both objects have to exist; the exception carries whichever InnerID was not
                // found.
                XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + from + "]");
                if (node == null)
                {
                    throw new Exception("lang_object_id_not_exist") { Data = { { 1, from } } };
                }

                XmlNode nextNode = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + to + "]");
                if (nextNode == null)
                {
                    throw new Exception("lang_object_id_not_exist") { Data = { { 1, to } } };
                }
                nextNode.ParentNode.InsertBefore(node, nextNode);

                xmlDoc.Save(moduleConfigPath);
            }
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                return _List(page, pageSize, condition, sort);
            }
            /// <summary>
            /// Lists objects across modules with an XmlReader per file. The module header is read
            /// first for its Number and ID, then the Objects subtree is walked recursively, and
            /// each object becomes a row holding its code, namespace and parent ID. Conditions
            /// tested are the namespace (P1810_6_105) and the module ID (P1810_6_109).
            /// </summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("List", Guid.Empty);
                }

                //确保模块目录存在
                string modulePath = Manager.MapPath(Manager.GetModulePath(null));
                if (!Directory.Exists(modulePath))
                {
                    throw new Exception("lang_module_directory_not_exist");
                }

                DataTable result = new DataTable();
                result.Columns.Add("P1810_6_102", typeof(Guid));
                result.Columns.Add("P1810_6_103", typeof(int));
                result.Columns.Add("P1810_6_108", typeof(string));
                result.Columns.Add("P1810_6_105", typeof(string));
                result.Columns.Add("P1810_6_104", typeof(Guid));
                result.Columns.Add("P1810_6_106", typeof(string));
                result.Columns.Add("P1810_6_455", typeof(string));
                result.Columns.Add("P1810_6_107", typeof(string));

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreWhitespace = true;

                int curIndex = 0;
                int rowIndex = 0;
                int startIndex = (page - 1) * pageSize;
                string lang = Lang;

                string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
                foreach (string moduleConfigPath in moduleConfigPaths)
                {
                    // The namespace is derived from the folder as in Module._List and compared as
                    // a plain string before the file is opened, so other modules are never parsed.
                    string ns = Path.GetDirectoryName(moduleConfigPath).Substring(modulePath.Length);
                    if (condition != null && condition.ContainsKey("P1810_6_105") && condition["P1810_6_105"].ToString() != ns)
                    {
                        continue;
                    }

                    Guid moduleID = Guid.Empty;
                    int moduleInnerID = 0;

                    using (XmlReader reader = XmlReader.Create(moduleConfigPath, readerSettings))
                    {
                        reader.MoveToContent();
                        // The root's Number becomes the code prefix. XmlReader.GetAttribute
                        // returns null for a missing attribute and Convert.ToInt32 turns null into
                        // 0, so a module without Number gets codes like "O0_7".
                        moduleInnerID = Convert.ToInt32(reader.GetAttribute("Number"));
                        while (reader.Read())
                        {
                            if (reader.IsStartElement())
                            {
                                // Header reading stops at Objects, leaving the reader on its start
                                // tag for the object walk below; elements after Objects are not
                                // read as header fields.
                                if (reader.Name == "Objects")
                                {
                                    break;
                                }
                                // The module ID is read from the header; ReadStartElement puts the
                                // reader on the ID text.
                                if (reader.Name == "ID")
                                {
                                    reader.ReadStartElement();
                                    moduleID = new Guid(reader.Value);
                                }
                                // Skips the rest of each header element so this loop only sees
                                // direct children of the root.
                                while (reader.Depth > 1)
                                {
                                    reader.Skip();
                                }
                            }
                        }

                        // The module ID filter is applied once the header is read; continue leaves
                        // the using block, closing the reader, and moves on to the next file. A
                        // module without an ID element keeps Guid.Empty here.
                        if (condition != null && condition.ContainsKey("P1810_6_109") && !moduleID.Equals(new Guid(condition["P1810_6_109"].ToString())))
                        {
                            continue;
                        }

                        GetPropertiesCallback getProperties = null;
                        // Reads one Object element into a row. It starts with the reader on the
                        // Object start tag, records that depth and reads until it is back at that
                        // depth on the matching end tag. A nested Object goes to a recursive call
                        // with this row's ID as parent, so child rows are added before their
                        // parent's row. Known fields are copied by element name; other children
                        // such as Properties are skipped.
                        getProperties = delegate(Guid parentID)
                        {
                            DataRow item = result.NewRow();
                            int depth = reader.Depth;
                            while (reader.Read())
                            {
                                if (reader.Depth == depth)
                                {
                                    break;
                                }
                                if (reader.IsStartElement())
                                {
                                    // The cast needs this object's ID to have been read already,
                                    // which holds when ID comes before the child objects, as Add
                                    // writes it.
                                    if (reader.Name == "Object")
                                    {
                                        //处理子对象
                                        getProperties((Guid)item["P1810_6_102"]);
                                    }
                                    else
                                    {
                                        string fieldName = string.Empty;
                                        switch (reader.Name)
                                        {
                                            case "ID":
                                                fieldName = "P1810_6_102";
                                                break;
                                            case "InnerID":
                                                fieldName = "P1810_6_103";
                                                break;
                                            case "Name":
                                                fieldName = "P1810_6_106";
                                                // Same label rule as Module._List: the Lang
                                                // attribute when present and not empty, otherwise
                                                // the Name text further down.
                                                if (!reader.HasAttributes || string.IsNullOrEmpty(lang))
                                                {
                                                    break;
                                                }
                                                string attrLang = reader.GetAttribute(lang);
                                                if (string.IsNullOrEmpty(attrLang))
                                                {
                                                    break;
                                                }
                                                item["P1810_6_455"] = attrLang;
                                                break;
                                            case "TableName":
                                                fieldName = "P1810_6_107";
                                                break;
                                        }
                                        reader.ReadStartElement();
                                        // An empty fieldName is checked here, so text in elements
                                        // outside the list is ignored instead of being written
                                        // into the row.
                                        if (reader.HasValue && fieldName != string.Empty)
                                        {
                                            item[fieldName] = reader.Value;
                                            if (fieldName == "P1810_6_106" && Convert.IsDBNull(item["P1810_6_455"]))
                                            {
                                                item["P1810_6_455"] = reader.Value;
                                            }
                                        }
                                        // Skips until the reader is back one level below the
                                        // Object, passing over Properties, Operations and anything
                                        // else nested in an element outside the list.
                                        while (reader.Depth > depth + 1)
                                        {
                                            reader.Skip();
                                        }
                                    }
                                }
                            }

                            // Objects before startIndex are counted and dropped; once pageSize
                            // rows exist, later objects are still read but not added.
                            if (pageSize != -1)
                            {
                                if (curIndex < startIndex)
                                {
                                    curIndex++;
                                    return;
                                }
                                if (rowIndex == pageSize)
                                {
                                    return;
                                }
                            }

                            // The object code is "O" + Number + "_" + InnerID, for example "O3_7";
                            // BuildAlias writes the same value into alias.cs.
                            item["P1810_6_108"] = "O" + moduleInnerID + "_" + item["P1810_6_103"];
                            item["P1810_6_105"] = ns;
                            // parentID is Guid.Empty for top-level objects and the enclosing
                            // object's ID for nested ones.
                            item["P1810_6_104"] = parentID;
                            result.Rows.Add(item);
                            rowIndex++;
                        };

                        // Walks the children of Objects. Reaching depth 1 means the reader has
                        // left Objects, so the walk ends; each top-level Object starts a recursive
                        // read with no parent.
                        while (reader.Read())
                        {
                            if (reader.Depth == 1)
                            {
                                break;
                            }
                            if (reader.Name == "Object")
                            {
                                getProperties(Guid.Empty);
                                if (pageSize != -1)
                                {
                                    if (curIndex < startIndex)
                                    {
                                        curIndex++;
                                    }
                                    else if (rowIndex == pageSize)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        reader.Close();
                    }
                }

                return result;
            }

            /// <summary>
            /// Turns "key=value and key=value" into conditions. Namespace values lose surrounding
            /// single quotes; a module ID value of exactly 38 characters, such as a braced Guid, is
            /// kept as is, while other lengths have leading and trailing braces removed. _List
            /// parses either form with new Guid.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                Dictionary<string, object> con = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    con = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string c in conditions)
                    {
                        string[] values = c.Split('=');
                        if (values[0] == "P1810_6_105")
                        {
                            con["P1810_6_105"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_6_109" && values[1].Length != 38)
                        {
                            con["P1810_6_109"] = values[1].Trim('{', '}');
                        }
                        else
                        {
                            con[values[0]] = values[1];
                        }
                    }
                }
                // Goes through the dictionary overload, which forwards to _List.
                return List(page, pageSize, con, null);
            }

            /// <summary>
            /// Counts by listing everything unpaged (pageSize -1) and taking the row count.
            /// </summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                DataTable dt = _List(-1, -1, condition, null);
                return dt.Rows.Count;
            }
            /// <summary>
            /// Parses the string exactly as the string List overload does before counting.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Dictionary<string, object> con = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    con = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string c in conditions)
                    {
                        string[] values = c.Split('=');
                        if (values[0] == "P1810_6_105")
                        {
                            con["P1810_6_105"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_6_109" && values[1].Length != 38)
                        {
                            con["P1810_6_109"] = values[1].Trim('{', '}');
                        }
                        else
                        {
                            con[values[0]] = values[1];
                        }
                    }
                }
                return GetRecordCount(con);
            }
            #endregion

            #region IObject 成员
            /// <summary>
            /// Same explicit mapping of IObject.Manager onto the inherited Manager as in Module.
            /// </summary>
            IManager IObject.Manager
            {
                get
                {
                    return this.Manager;
                }
                set
                {
                    this.Manager = value;
                }
            }
            #endregion

            /// <summary>
            /// Operations of an object, stored as Operation elements under that object's Operations
            /// element. They have no InnerID: Get, Modify and Delete address an operation by its
            /// 1-based position among the object's operations, so positions shift when an earlier
            /// operation is removed.
            /// </summary>
            public class Operation : ObjectBase, CalbeRio.SystemModule.Module.Object.IOperation
            {
                public Operation(int instanceID, string lang, bool checkRight, string database)
                    : base(instanceID, lang, checkRight)			//添加构造函数
                {
                }

                /// <summary>
                /// Routes operation requests. ObjectID is the owning object's InnerID and ID is the
                /// operation's position under it; both convert to 0 when missing.
                /// </summary>
                public override object ExecuteService(HttpContext context)
                {
                    object result = null;

                    string op = context.Request.QueryString["Operation"];
                    if (op == "Add")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        string value = null;
                        // Only posted fields become keys; Label carries the Lang suffix and Add
                        // requires it.
                        value = context.Request.Form["ID"];
                        if (value != null)
                        {
                            item["P1810_8_96"] = value;
                        }
                        value = context.Request.Form["Name"];
                        if (value != null)
                        {
                            item["P1810_8_101"] = value;
                        }
                        value = context.Request.Form["Label"];
                        if (value != null)
                        {
                            item["P1810_8_454" + Lang] = value;
                        }

                        result = Add(ns, objectID, item);
                    }
                    else if (op == "Modify")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                        Dictionary<string, object> changes = new Dictionary<string, object>();
                        string value = null;
                        value = context.Request.Form["Name"];
                        if (value != null)
                        {
                            changes["P1810_8_101"] = value;
                        }
                        value = context.Request.Form["Label"];
                        if (value != null)
                        {
                            changes["P1810_8_454" + Lang] = value;
                        }

                        Modify(ns, objectID, id, changes);
                    }
                    else if (op == "Delete")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                        Delete(ns, objectID, id);
                    }
                    else if (op == "List")
                    {
                        result = HandleCommonList(context);
                    }
                    else
                    {
                        throw new Exception("lang_header_param");
                    }

                    return result;
                }

                #region The Implementation Of Interface IOperation
                /// <summary>
                /// Returns the fields of the operation at position id under the object with InnerID
                /// objectID.
                /// </summary>
                public Dictionary<string, object> Get(string ns, int objectID, int id)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Get", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    // position()=n counts only the Operation elements in that step, so id 2 means
                    // the second Operation under that object's Operations element.
                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Operations/Operation[position()=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_operation_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["P1810_8_96"] = node.SelectSingleNode("ID").InnerText;
                    // Operation, Operations, Object: two ParentNode steps reach the owning object,
                    // whose ID is returned under P1810_8_99.
                    dic["P1810_8_99"] = node.ParentNode.ParentNode.SelectSingleNode("ID").InnerText;
                    XmlNode operationNode = node.SelectSingleNode("Name");
                    dic["P1810_8_101"] = operationNode.InnerText;
                    if (operationNode.Attributes[Lang] != null)
                    {
                        dic["P1810_8_454"] = operationNode.Attributes[Lang].Value;
                    }
                    else
                    {
                        dic["P1810_8_454"] = operationNode.InnerText;
                    }
                    return dic;
                }
                /// <summary>
                /// Appends an operation to an object and returns the Guid written into its ID. Its
                /// position is the number of operations after the append, so with two existing
                /// operations the new one is at position 3.
                /// </summary>
                public Guid Add(string ns, int objectID, Dictionary<string, object> item)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Add", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    // The object is found by InnerID at any depth; a missing object throws with
                    // the namespace and objectID attached.
                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_object_not_exist") { Data = { { 1, ns }, { 2, objectID } } };
                    }

                    // The object gets an Operations element with its first operation.
                    XmlNode operationsNode = node.SelectSingleNode("Operations");
                    if (operationsNode == null)
                    {
                        operationsNode = xmlDoc.CreateElement("Operations");
                        node.AppendChild(operationsNode);
                    }

                    XmlNode operationNode = xmlDoc.CreateElement("Operation");
                    operationsNode.AppendChild(operationNode);

                    node = xmlDoc.CreateElement("ID");
                    operationNode.AppendChild(node);
                    if (item.ContainsKey("P1810_8_96") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_8_96"])))
                    {
                        node.InnerText = item["P1810_8_96"].ToString();
                    }
                    else
                    {
                        node.InnerText = Guid.NewGuid().ToString();
                    }
                    Guid operationID = new Guid(node.InnerText);

                    node = xmlDoc.CreateElement("Name");
                    operationNode.AppendChild(node);
                    if (item.ContainsKey("P1810_8_101"))
                    {
                        node.InnerText = item["P1810_8_101"].ToString();
                    }
                    XmlAttribute nameAttribute = xmlDoc.CreateAttribute(Lang);
                    // The label key with the Lang suffix is read without a check, so Add requires
                    // it.
                    nameAttribute.Value = item["P1810_8_454" + Lang].ToString();
                    node.Attributes.Append(nameAttribute);

                    xmlDoc.Save(moduleConfigPath);

                    return operationID;
                }
                /// <summary>
                /// Changes the name and label of the operation at position id. The label block
                /// reuses operationNode from the name block, or looks Name up itself when the name
                /// is not being changed.
                /// </summary>
                public void Modify(string ns, int objectID, int id, Dictionary<string, object> changes)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Modify", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Operations/Operation[position()=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_operation_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    XmlNode operationNode = null;

                    if (changes.ContainsKey("P1810_8_101"))
                    {
                        operationNode = node.SelectSingleNode("Name");
                        if (operationNode == null)
                        {
                            operationNode = xmlDoc.CreateElement("Name");
                            node.AppendChild(operationNode);
                        }
                        operationNode.InnerText = changes["P1810_8_101"].ToString();
                    }
                    if (changes.ContainsKey("P1810_8_454" + Lang))
                    {
                        if (operationNode == null)
                        {
                            operationNode = node.SelectSingleNode("Name");
                        }
                        XmlAttribute nameAttribute = operationNode.Attributes[Lang];
                        if (nameAttribute == null)
                        {
                            nameAttribute = xmlDoc.CreateAttribute(Lang);
                            operationNode.Attributes.Append(nameAttribute);
                        }
                        nameAttribute.Value = changes["P1810_8_454" + Lang].ToString();
                    }

                    xmlDoc.Save(moduleConfigPath);
                }
                /// <summary>
                /// Removes the operation at position id; later operations move up one, so after
                /// deleting position 2 of 3 the former third operation is at position 2.
                /// </summary>
                public void Delete(string ns, int objectID, int id)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Delete", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Operations/Operation[position()=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_operation_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    node.ParentNode.RemoveChild(node);

                    xmlDoc.Save(moduleConfigPath);
                }
                public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
                {
                    return _List(page, pageSize, condition, sort);
                }
                /// <summary>
                /// Lists operations across modules, loading each module.config as a document.
                /// Conditions: namespace (P1810_8_98), owning object's InnerID (P1810_8_100) and ID
                /// (P1810_8_99), position (P1810_8_97) and operation ID (P1810_8_96). The object
                /// conditions become an XPath predicate; the other two are tested per operation.
                /// </summary>
                protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("List", Guid.Empty);
                    }

                    //确保模块目录存在
                    string modulePath = Manager.MapPath(Manager.GetModulePath(null));
                    if (!Directory.Exists(modulePath))
                    {
                        throw new Exception("lang_module_directory_not_exist");
                    }

                    DataTable result = new DataTable();
                    result.Columns.Add("P1810_8_96", typeof(Guid));
                    result.Columns.Add("P1810_8_97", typeof(int));
                    result.Columns.Add("P1810_8_99", typeof(Guid));
                    result.Columns.Add("P1810_8_101", typeof(string));
                    result.Columns.Add("P1810_8_454", typeof(string));

                    int curIndex = 0;
                    int rowIndex = 0;
                    int startIndex = (page - 1) * pageSize;

                    XmlDocument xmlDoc = new XmlDocument();

                    string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
                    foreach (string moduleConfigPath in moduleConfigPaths)
                    {
                        string ns = Path.GetDirectoryName(moduleConfigPath).Substring(modulePath.Length);
                        if (condition != null && condition.ContainsKey("P1810_8_98") && condition["P1810_8_98"].ToString() != ns)
                        {
                            continue;
                        }

                        xmlDoc.Load(moduleConfigPath);

                        string match = null;
                        if (condition != null)
                        {
                            if (condition.ContainsKey("P1810_8_100"))
                            {
                                // InnerID is compared as a quoted string, so "5" matches InnerID
                                // text 5 but "05" does not.
                                match = "InnerID=" + "'" + condition["P1810_8_100"] + "'";
                            }
                            if (condition.ContainsKey("P1810_8_99"))
                            {
                                if (match != null)
                                {
                                    match += " and ";
                                }
                                // The owning object's ID is matched by the upper-cased substring
                                // test used in Object.Add. With both conditions the predicate
                                // reads "[InnerID='5' and contains(…)]".
                                match += "contains(translate(ID, 'abcdef', 'ABCDEF'), '" + condition["P1810_8_99"].ToString().Trim('{', '}').ToUpper() + "')";
                            }
                            if (match != null)
                            {
                                match = "[" + match + "]";
                            }
                        }

                        // Without a predicate this selects the operations of every object in the
                        // module, in document order.
                        XmlNodeList objectNodes = xmlDoc.SelectNodes("//Objects//Object" + match + "/Operations/Operation");
                        // index restarts at 1 for each module file and counts every operation
                        // selected in that file, across all matched objects; it fills P1810_8_97
                        // and is what the position condition is tested against.
                        int index = 0;
                        foreach (XmlNode node in objectNodes)
                        {
                            index++;

                            Guid operationID = new Guid(node.SelectSingleNode("ID").InnerText);

                            if (condition != null)
                            {
                                if (condition.ContainsKey("P1810_8_97") && Convert.ToInt32(condition["P1810_8_97"]) != index)
                                {
                                    continue;
                                }
                                // Equals compares the condition value with the parsed Guid, so the
                                // value has to be a Guid object for this test to pass.
                                if (condition.ContainsKey("P1810_8_96") && !condition["P1810_8_96"].Equals(operationID))
                                {
                                    continue;
                                }
                            }

                            if (pageSize != -1)
                            {
                                if (curIndex < startIndex)
                                {
                                    curIndex++;
                                    continue;
                                }
                                if (rowIndex == pageSize)
                                {
                                    // The page is full, so the method returns at once instead of
                                    // scanning further modules.
                                    return result;
                                }
                            }

                            DataRow item = result.NewRow();
                            item["P1810_8_96"] = operationID;
                            item["P1810_8_97"] = index;
                            // The owning object's ID text, two levels up from the Operation.
                            item["P1810_8_99"] = node.ParentNode.ParentNode.SelectSingleNode("ID").InnerText;
                            XmlNode operationNode = node.SelectSingleNode("Name");
                            item["P1810_8_101"] = operationNode.InnerText;
                            if (operationNode.Attributes[Lang] != null)
                            {
                                item["P1810_8_454"] = operationNode.Attributes[Lang].Value;
                            }
                            else
                            {
                                item["P1810_8_454"] = operationNode.InnerText;
                            }
                            result.Rows.Add(item);
                            rowIndex++;
                        }
                    }

                    return result;
                }

                /// <summary>
                /// Parses string conditions as Module does, without unquoting values.
                /// </summary>
                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    Dictionary<string, object> con = null;
                    if (!string.IsNullOrEmpty(condition))
                    {
                        con = new Dictionary<string, object>();
                        string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string c in conditions)
                        {
                            string[] values = c.Split('=');
                            con[values[0]] = values[1];
                        }
                    }
                    return List(page, pageSize, con, null);
                }

                /// <summary>
                /// Counts with an unpaged list.
                /// </summary>
                public int GetRecordCount(Dictionary<string, object> condition)
                {
                    DataTable dt = _List(-1, -1, condition, null);
                    return dt.Rows.Count;
                }
                public int GetRecordCount(string condition)
                {
                    Dictionary<string, object> con = null;
                    if (!string.IsNullOrEmpty(condition))
                    {
                        con = new Dictionary<string, object>();
                        string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string c in conditions)
                        {
                            string[] values = c.Split('=');
                            con[values[0]] = values[1];
                        }
                    }
                    return GetRecordCount(con);
                }
                #endregion

                #region IObject 成员
                IManager IObject.Manager
                {
                    get
                    {
                        return this.Manager;
                    }
                    set
                    {
                        this.Manager = value;
                    }
                }
                #endregion
            }
            /// <summary>
            /// Properties of an object, stored as Property elements under the object's Properties
            /// element. Each has a Guid ID and an integer InnerID that Add keeps unique across the
            /// whole file; Get, Modify, Delete and Move find a property by the owning object's
            /// InnerID together with the property's InnerID.
            /// </summary>
            public class Property : ObjectBase, CalbeRio.SystemModule.Module.Object.IProperty
            {
                public Property(int instanceID, string lang, bool checkRight, string database)
                    : base(instanceID, lang, checkRight)			//添加构造函数
                {
                }

                /// <summary>
                /// Routes property requests. ObjectID is the owning object's InnerID and ID the
                /// property's InnerID; Move takes From and To InnerIDs within that object.
                /// </summary>
                public override object ExecuteService(HttpContext context)
                {
                    object result = null;

                    string op = context.Request.QueryString["Operation"];
                    if (op == "Add")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        // Each posted form field is copied under its own key; fields that were not
                        // posted stay out of the dictionary, and Add then writes an empty element
                        // for them.
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        string value = null;
                        value = context.Request.Form["ID"];
                        if (value != null)
                        {
                            item["P1810_7_71"] = value;
                        }
                        value = context.Request.Form["Name"];
                        if (value != null)
                        {
                            item["P1810_7_75"] = value;
                        }
                        value = context.Request.Form["FieldName"];
                        if (value != null)
                        {
                            item["P1810_7_74"] = value;
                        }
                        value = context.Request.Form["IsNullable"];
                        if (value != null)
                        {
                            item["P1810_7_78"] = value;
                        }
                        value = context.Request.Form["SqlDbDefault"];
                        if (value != null)
                        {
                            item["P1810_7_79"] = value;
                        }
                        value = context.Request.Form["OleDbDefault"];
                        if (value != null)
                        {
                            item["P1810_7_80"] = value;
                        }
                        value = context.Request.Form["SqlDbType"];
                        if (value != null)
                        {
                            item["P1810_7_81"] = value;
                        }
                        value = context.Request.Form["OleDbType"];
                        if (value != null)
                        {
                            item["P1810_7_82"] = value;
                        }
                        value = context.Request.Form["MaxLength"];
                        if (value != null)
                        {
                            item["P1810_7_83"] = value;
                        }
                        value = context.Request.Form["NumericPrecision"];
                        if (value != null)
                        {
                            item["P1810_7_84"] = value;
                        }
                        value = context.Request.Form["NumericScale"];
                        if (value != null)
                        {
                            item["P1810_7_85"] = value;
                        }
                        value = context.Request.Form["IsIdentity"];
                        if (value != null)
                        {
                            item["P1810_7_86"] = value;
                        }
                        value = context.Request.Form["MultiLanguage"];
                        if (value != null)
                        {
                            item["P1810_7_87"] = value;
                        }
                        value = context.Request.Form["PrimaryKey"];
                        if (value != null)
                        {
                            item["P1810_7_88"] = value;
                        }
                        value = context.Request.Form["Unique"];
                        if (value != null)
                        {
                            item["P1810_7_89"] = value;
                        }
                        value = context.Request.Form["IsMeta"];
                        if (value != null)
                        {
                            item["P1810_7_95"] = value;
                        }
                        value = context.Request.Form["MainTableID"];
                        if (value != null)
                        {
                            item["P1810_7_90"] = value;
                        }
                        value = context.Request.Form["MainFieldID"];
                        if (value != null)
                        {
                            item["P1810_7_91"] = value;
                        }
                        value = context.Request.Form["UpdateRule"];
                        if (value != null)
                        {
                            item["P1810_7_92"] = value;
                        }
                        value = context.Request.Form["DeleteRule"];
                        if (value != null)
                        {
                            item["P1810_7_93"] = value;
                        }

                        result = Add(ns, objectID, item);
                    }
                    else if (op == "Modify")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                        // Modify accepts the same fields except ID; fields not posted are left
                        // unchanged in the file.
                        Dictionary<string, object> changes = new Dictionary<string, object>();
                        string value = null;
                        value = context.Request.Form["Name"];
                        if (value != null)
                        {
                            changes["P1810_7_75"] = value;
                        }
                        value = context.Request.Form["FieldName"];
                        if (value != null)
                        {
                            changes["P1810_7_74"] = value;
                        }
                        value = context.Request.Form["IsNullable"];
                        if (value != null)
                        {
                            changes["P1810_7_78"] = value;
                        }
                        value = context.Request.Form["SqlDbDefault"];
                        if (value != null)
                        {
                            changes["P1810_7_79"] = value;
                        }
                        value = context.Request.Form["OleDbDefault"];
                        if (value != null)
                        {
                            changes["P1810_7_80"] = value;
                        }
                        value = context.Request.Form["SqlDbType"];
                        if (value != null)
                        {
                            changes["P1810_7_81"] = value;
                        }
                        value = context.Request.Form["OleDbType"];
                        if (value != null)
                        {
                            changes["P1810_7_82"] = value;
                        }
                        value = context.Request.Form["MaxLength"];
                        if (value != null)
                        {
                            changes["P1810_7_83"] = value;
                        }
                        value = context.Request.Form["NumericPrecision"];
                        if (value != null)
                        {
                            changes["P1810_7_84"] = value;
                        }
                        value = context.Request.Form["NumericScale"];
                        if (value != null)
                        {
                            changes["P1810_7_85"] = value;
                        }
                        value = context.Request.Form["IsIdentity"];
                        if (value != null)
                        {
                            changes["P1810_7_86"] = value;
                        }
                        value = context.Request.Form["MultiLanguage"];
                        if (value != null)
                        {
                            changes["P1810_7_87"] = value;
                        }
                        value = context.Request.Form["PrimaryKey"];
                        if (value != null)
                        {
                            changes["P1810_7_88"] = value;
                        }
                        value = context.Request.Form["Unique"];
                        if (value != null)
                        {
                            changes["P1810_7_89"] = value;
                        }
                        value = context.Request.Form["IsMeta"];
                        if (value != null)
                        {
                            changes["P1810_7_95"] = value;
                        }
                        value = context.Request.Form["MainTableID"];
                        if (value != null)
                        {
                            changes["P1810_7_90"] = value;
                        }
                        value = context.Request.Form["MainFieldID"];
                        if (value != null)
                        {
                            changes["P1810_7_91"] = value;
                        }
                        value = context.Request.Form["UpdateRule"];
                        if (value != null)
                        {
                            changes["P1810_7_92"] = value;
                        }
                        value = context.Request.Form["DeleteRule"];
                        if (value != null)
                        {
                            changes["P1810_7_93"] = value;
                        }

                        Modify(ns, objectID, id, changes);
                    }
                    else if (op == "Delete")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                        Delete(ns, objectID, id);
                    }
                    else if (op == "Move")
                    {
                        string ns = context.Request.QueryString["Namespace"];
                        int objectID = Convert.ToInt32(context.Request.QueryString["ObjectID"]);
                        int from = Convert.ToInt32(context.Request.QueryString["From"]);
                        int to = Convert.ToInt32(context.Request.QueryString["To"]);

                        Move(ns, objectID, from, to);
                    }
                    else if (op == "List")
                    {
                        result = HandleCommonList(context);
                    }
                    else
                    {
                        throw new Exception("lang_header_param");
                    }

                    return result;
                }

                #region The Implementation Of Interface IProperty
                /// <summary>
                /// Reads one property. Every listed child element has to exist except IsMeta, which
                /// defaults to false. MainTableID and MainFieldID come back as an empty string when
                /// blank and as Guid values otherwise, so callers can see either type under those
                /// keys.
                /// </summary>
                public Dictionary<string, object> Get(string ns, int objectID, int id)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Get", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    // Both InnerIDs are compared numerically, and the property has to belong to
                    // the given object.
                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Properties/Property[InnerID=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_property_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["P1810_7_71"] = node.SelectSingleNode("ID").InnerText;
                    // Two ParentNode steps, Property to Properties to Object, give the owning
                    // object's ID.
                    dic["P1810_7_73"] = node.ParentNode.ParentNode.SelectSingleNode("ID").InnerText;
                    dic["P1810_7_75"] = node.SelectSingleNode("Name").InnerText;
                    dic["P1810_7_74"] = node.SelectSingleNode("FieldName").InnerText;
                    dic["P1810_7_78"] = node.SelectSingleNode("IsNullable").InnerText;
                    dic["P1810_7_79"] = node.SelectSingleNode("SqlDbDefault").InnerText;
                    dic["P1810_7_80"] = node.SelectSingleNode("OleDbDefault").InnerText;
                    dic["P1810_7_81"] = node.SelectSingleNode("SqlDbType").InnerText;
                    dic["P1810_7_82"] = node.SelectSingleNode("OleDbType").InnerText;
                    dic["P1810_7_83"] = node.SelectSingleNode("MaxLength").InnerText;
                    dic["P1810_7_84"] = node.SelectSingleNode("NumericPrecision").InnerText;
                    dic["P1810_7_85"] = node.SelectSingleNode("NumericScale").InnerText;
                    dic["P1810_7_86"] = node.SelectSingleNode("IsIdentity").InnerText;
                    dic["P1810_7_87"] = node.SelectSingleNode("MultiLanguage").InnerText;
                    dic["P1810_7_88"] = node.SelectSingleNode("PrimaryKey").InnerText;
                    dic["P1810_7_89"] = node.SelectSingleNode("Unique").InnerText;
                    if (node.SelectSingleNode("IsMeta") == null)
                    {
                        dic["P1810_7_95"] = false;
                    }
                    else
                    {
                        // IsMeta text has to read true or false, ignoring case; any other text, an
                        // empty element included, makes Convert.ToBoolean throw.
                        dic["P1810_7_95"] = Convert.ToBoolean(node.SelectSingleNode("IsMeta").InnerText);
                    }
                    if (string.IsNullOrEmpty(node.SelectSingleNode("MainTableID").InnerText))
                    {
                        dic["P1810_7_90"] = node.SelectSingleNode("MainTableID").InnerText;
                    }
                    else
                    {
                        dic["P1810_7_90"] = new Guid(node.SelectSingleNode("MainTableID").InnerText);
                    }
                    if (string.IsNullOrEmpty(node.SelectSingleNode("MainFieldID").InnerText))
                    {
                        dic["P1810_7_91"] = node.SelectSingleNode("MainFieldID").InnerText;
                    }
                    else
                    {
                        dic["P1810_7_91"] = new Guid(node.SelectSingleNode("MainFieldID").InnerText);
                    }
                    dic["P1810_7_92"] = node.SelectSingleNode("UpdateRule").InnerText;
                    dic["P1810_7_93"] = node.SelectSingleNode("DeleteRule").InnerText;
                    return dic;
                }
                /// <summary>
                /// Adds a property with every field element present, filled from item where a key
                /// is given and left empty otherwise, and returns its Guid. The object has to
                /// exist, found by InnerID at any depth.
                /// </summary>
                public Guid Add(string ns, int objectID, Dictionary<string, object> item)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Add", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_object_not_exist") { Data = { { 1, ns }, { 2, objectID } } };
                    }

                    // The object gets a Properties element with its first property.
                    XmlNode propertiesNode = node.SelectSingleNode("Properties");
                    if (propertiesNode == null)
                    {
                        propertiesNode = xmlDoc.CreateElement("Properties");
                        node.AppendChild(propertiesNode);
                    }

                    XmlNode propertyNode = xmlDoc.CreateElement("Property");
                    propertiesNode.AppendChild(propertyNode);

                    node = xmlDoc.CreateElement("ID");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_71") && !string.IsNullOrEmpty(Convert.ToString(item["P1810_7_71"])))
                    {
                        node.InnerText = item["P1810_7_71"].ToString();
                    }
                    else
                    {
                        node.InnerText = Guid.NewGuid().ToString();
                    }
                    Guid propertyID = new Guid(node.InnerText);

                    node = xmlDoc.CreateElement("InnerID");
                    // The first guess counts every Property element in the file, the new empty one
                    // included, and adds one; the guess is then raised until no Property anywhere
                    // in the file has that InnerID. With existing 1, 2 and 5, four elements give
                    // 5, which is taken, so 6 is used; with existing 1, 2 and 4 the guess 5 is
                    // used directly.
                    int innerID = xmlDoc.SelectNodes("//Property").Count + 1;
                    while (xmlDoc.SelectSingleNode("//Property[InnerID=" + innerID + "]") != null)
                    {
                        innerID++;
                    }
                    node.InnerText = Convert.ToString(innerID);
                    propertyNode.AppendChild(node);

                    node = xmlDoc.CreateElement("Name");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_75"))
                    {
                        node.InnerText = item["P1810_7_75"].ToString();
                    }
                    // Every field element is written even when empty, so Get and List can read
                    // each one by name.
                    node = xmlDoc.CreateElement("FieldName");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_74"))
                    {
                        node.InnerText = item["P1810_7_74"].ToString();
                    }
                    node = xmlDoc.CreateElement("IsNullable");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_78"))
                    {
                        node.InnerText = item["P1810_7_78"].ToString();
                    }
                    node = xmlDoc.CreateElement("SqlDbDefault");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_79"))
                    {
                        node.InnerText = item["P1810_7_79"].ToString();
                    }
                    node = xmlDoc.CreateElement("OleDbDefault");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_80"))
                    {
                        node.InnerText = item["P1810_7_80"].ToString();
                    }
                    node = xmlDoc.CreateElement("SqlDbType");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_81"))
                    {
                        node.InnerText = item["P1810_7_81"].ToString();
                    }
                    node = xmlDoc.CreateElement("OleDbType");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_82"))
                    {
                        node.InnerText = item["P1810_7_82"].ToString();
                    }
                    node = xmlDoc.CreateElement("MaxLength");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_83"))
                    {
                        node.InnerText = item["P1810_7_83"].ToString();
                    }
                    node = xmlDoc.CreateElement("NumericPrecision");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_84"))
                    {
                        node.InnerText = item["P1810_7_84"].ToString();
                    }
                    node = xmlDoc.CreateElement("NumericScale");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_85"))
                    {
                        node.InnerText = item["P1810_7_85"].ToString();
                    }
                    node = xmlDoc.CreateElement("IsIdentity");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_86"))
                    {
                        node.InnerText = item["P1810_7_86"].ToString();
                    }
                    node = xmlDoc.CreateElement("MultiLanguage");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_87"))
                    {
                        node.InnerText = item["P1810_7_87"].ToString();
                    }
                    node = xmlDoc.CreateElement("PrimaryKey");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_88"))
                    {
                        node.InnerText = item["P1810_7_88"].ToString();
                    }
                    node = xmlDoc.CreateElement("Unique");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_89"))
                    {
                        node.InnerText = item["P1810_7_89"].ToString();
                    }
                    node = xmlDoc.CreateElement("IsMeta");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_95"))
                    {
                        node.InnerText = item["P1810_7_95"].ToString();
                    }
                    node = xmlDoc.CreateElement("MainTableID");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_90"))
                    {
                        node.InnerText = item["P1810_7_90"].ToString();
                    }
                    node = xmlDoc.CreateElement("MainFieldID");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_91"))
                    {
                        node.InnerText = item["P1810_7_91"].ToString();
                    }
                    node = xmlDoc.CreateElement("UpdateRule");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_92"))
                    {
                        node.InnerText = item["P1810_7_92"].ToString();
                    }
                    node = xmlDoc.CreateElement("DeleteRule");
                    propertyNode.AppendChild(node);
                    if (item.ContainsKey("P1810_7_93"))
                    {
                        node.InnerText = item["P1810_7_93"].ToString();
                    }

                    xmlDoc.Save(moduleConfigPath);

                    return propertyID;
                }
                /// <summary>
                /// Updates only the elements for keys present in changes, creating any that are
                /// missing; values are written with ToString and not checked.
                /// </summary>
                public void Modify(string ns, int objectID, int id, Dictionary<string, object> changes)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Modify", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Properties/Property[InnerID=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_property_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    XmlNode propertyNode = null;
                    if (changes.ContainsKey("P1810_7_75"))
                    {
                        propertyNode = node.SelectSingleNode("Name");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("Name");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_75"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_74"))
                    {
                        propertyNode = node.SelectSingleNode("FieldName");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("FieldName");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_74"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_78"))
                    {
                        propertyNode = node.SelectSingleNode("IsNullable");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("IsNullable");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_78"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_79"))
                    {
                        propertyNode = node.SelectSingleNode("SqlDbDefault");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("SqlDbDefault");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_79"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_80"))
                    {
                        propertyNode = node.SelectSingleNode("OleDbDefault");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("OleDbDefault");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_80"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_81"))
                    {
                        propertyNode = node.SelectSingleNode("SqlDbType");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("SqlDbType");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_81"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_82"))
                    {
                        propertyNode = node.SelectSingleNode("OleDbType");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("OleDbType");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_82"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_83"))
                    {
                        propertyNode = node.SelectSingleNode("MaxLength");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("MaxLength");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_83"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_84"))
                    {
                        propertyNode = node.SelectSingleNode("NumericPrecision");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("NumericPrecision");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_84"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_85"))
                    {
                        propertyNode = node.SelectSingleNode("NumericScale");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("NumericScale");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_85"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_86"))
                    {
                        propertyNode = node.SelectSingleNode("IsIdentity");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("IsIdentity");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_86"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_87"))
                    {
                        propertyNode = node.SelectSingleNode("MultiLanguage");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("MultiLanguage");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_87"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_88"))
                    {
                        propertyNode = node.SelectSingleNode("PrimaryKey");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("PrimaryKey");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_88"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_89"))
                    {
                        propertyNode = node.SelectSingleNode("Unique");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("Unique");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_89"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_95"))
                    {
                        propertyNode = node.SelectSingleNode("IsMeta");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("IsMeta");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_95"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_90"))
                    {
                        propertyNode = node.SelectSingleNode("MainTableID");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("MainTableID");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_90"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_91"))
                    {
                        propertyNode = node.SelectSingleNode("MainFieldID");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("MainFieldID");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_91"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_92"))
                    {
                        propertyNode = node.SelectSingleNode("UpdateRule");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("UpdateRule");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_92"].ToString();
                    }
                    if (changes.ContainsKey("P1810_7_93"))
                    {
                        propertyNode = node.SelectSingleNode("DeleteRule");
                        if (propertyNode == null)
                        {
                            propertyNode = xmlDoc.CreateElement("DeleteRule");
                            node.AppendChild(propertyNode);
                        }
                        propertyNode.InnerText = changes["P1810_7_93"].ToString();
                    }

                    xmlDoc.Save(moduleConfigPath);
                }
                /// <summary>
                /// Removes one property of the given object by InnerID; the other properties keep
                /// their InnerIDs.
                /// </summary>
                public void Delete(string ns, int objectID, int id)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Delete", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Properties/Property[InnerID=" + id + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_property_not_exist") { Data = { { 1, ns }, { 2, objectID }, { 3, id } } };
                    }

                    node.ParentNode.RemoveChild(node);

                    xmlDoc.Save(moduleConfigPath);
                }
                /// <summary>
                /// Reorders properties within one object: from is placed immediately before to.
                /// Both are looked up under the same object, so this never moves a property to
                /// another object. With order 1, 2, 3, Move(ns, obj, 3, 1) gives 3, 1, 2.
                /// </summary>
                public void Move(string ns, int objectID, int from, int to)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("Move", Guid.Empty);
                    }

                    string moduleConfigPath = Manager.MapPath(Manager.GetModulePath(ns) + "module.config");
                    if (!File.Exists(moduleConfigPath))
                    {
                        throw new Exception("lang_module_not_exist") { Data = { { 1, ns } } };
                    }

                    //建立xml文档对象
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(moduleConfigPath);

                    XmlNode node = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Properties/Property[InnerID=" + from + "]");
                    if (node == null)
                    {
                        throw new Exception("lang_property_not_exist") { Data = { { 1, ns }, { 2, string.Empty }, { 3, from } } };
                    }

                    XmlNode nextNode = xmlDoc.SelectSingleNode("//Objects//Object[InnerID=" + objectID + "]/Properties/Property[InnerID=" + to + "]");
                    if (nextNode == null)
                    {
                        throw new Exception("lang_property_not_exist") { Data = { { 1, ns }, { 2, string.Empty }, { 3, to } } };
                    }
                    nextNode.ParentNode.InsertBefore(node, nextNode);

                    xmlDoc.Save(moduleConfigPath);
                }
                public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
                {
                    return _List(page, pageSize, condition, sort);
                }
                /// <summary>
                /// Lists properties across modules. Conditions: namespace (P1810_7_76), then owning
                /// object's InnerID (P1810_7_77) and ID (P1810_7_73) as an XPath predicate, then
                /// property InnerID (P1810_7_72) and ID (P1810_7_71) per property. Each row carries
                /// the code "P" + Number + "_" + object InnerID + "_" + InnerID.
                /// </summary>
                protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
                {
                    if (CheckRight)
                    {
                        //验证权限
                        ValidateRight("List", Guid.Empty);
                    }

                    //确保模块目录存在
                    string modulePath = Manager.MapPath(Manager.GetModulePath(null));
                    if (!Directory.Exists(modulePath))
                    {
                        throw new Exception("lang_module_directory_not_exist");
                    }

                    DataTable result = new DataTable();
                    result.Columns.Add("P1810_7_71", typeof(Guid));
                    result.Columns.Add("P1810_7_72", typeof(int));
                    result.Columns.Add("P1810_7_94", typeof(string));
                    result.Columns.Add("P1810_7_73", typeof(Guid));
                    result.Columns.Add("P1810_7_75", typeof(string));
                    result.Columns.Add("P1810_7_74", typeof(string));
                    result.Columns.Add("P1810_7_78", typeof(bool));
                    result.Columns.Add("P1810_7_79", typeof(string));
                    result.Columns.Add("P1810_7_80", typeof(string));
                    result.Columns.Add("P1810_7_81", typeof(int));
                    result.Columns.Add("P1810_7_82", typeof(int));
                    result.Columns.Add("P1810_7_83", typeof(int));
                    result.Columns.Add("P1810_7_84", typeof(int));
                    result.Columns.Add("P1810_7_85", typeof(int));
                    result.Columns.Add("P1810_7_86", typeof(bool));
                    result.Columns.Add("P1810_7_87", typeof(bool));
                    result.Columns.Add("P1810_7_88", typeof(bool));
                    result.Columns.Add("P1810_7_89", typeof(bool));
                    result.Columns.Add("P1810_7_95", typeof(bool));
                    result.Columns.Add("P1810_7_90", typeof(Guid));
                    result.Columns.Add("P1810_7_91", typeof(Guid));
                    result.Columns.Add("P1810_7_92", typeof(bool));
                    result.Columns.Add("P1810_7_93", typeof(bool));

                    int curIndex = 0;
                    int rowIndex = 0;
                    int startIndex = (page - 1) * pageSize;

                    XmlDocument xmlDoc = new XmlDocument();

                    string[] moduleConfigPaths = Directory.GetFiles(modulePath, "module.config", SearchOption.AllDirectories);
                    foreach (string moduleConfigPath in moduleConfigPaths)
                    {
                        string moduleNamespace = Path.GetDirectoryName(moduleConfigPath).Substring(modulePath.Length);
                        if (condition != null && condition.ContainsKey("P1810_7_76") && condition["P1810_7_76"].ToString() != moduleNamespace)
                        {
                            continue;
                        }
                        xmlDoc.Load(moduleConfigPath);
                        // XmlElement.GetAttribute gives an empty string for a missing Number,
                        // which Convert.ToInt32 rejects with a FormatException; the reader-based
                        // object list turns the same case into 0.
                        int moduleInnerID = Convert.ToInt32(xmlDoc.DocumentElement.GetAttribute("Number"));

                        string match = null;
                        if (condition != null)
                        {
                            if (condition.ContainsKey("P1810_7_77"))
                            {
                                match = "InnerID=" + "'" + condition["P1810_7_77"] + "'";
                            }
                            if (condition.ContainsKey("P1810_7_73"))
                            {
                                if (match != null)
                                {
                                    match += " and ";
                                }
                                match += "contains(translate(ID, 'abcdef', 'ABCDEF'), '" + condition["P1810_7_73"].ToString().Trim('{', '}').ToUpper() + "')";
                            }
                            if (match != null)
                            {
                                match = "[" + match + "]";
                            }
                        }

                        // Objects at any depth are visited in document order; only each object's
                        // own Properties/Property children are read, so a nested object's
                        // properties are listed under that object.
                        XmlNodeList objectNodes = xmlDoc.SelectNodes("//Objects//Object" + match);
                        foreach (XmlNode objectNode in objectNodes)
                        {
                            XmlNodeList nodes = objectNode.SelectNodes("Properties/Property");
                            foreach (XmlNode node in nodes)
                            {
                                Guid propertyID = new Guid(node.SelectSingleNode("ID").InnerText);
                                int innerID = Convert.ToInt32(node.SelectSingleNode("InnerID").InnerText);

                                if (condition != null)
                                {
                                    // The property InnerID condition goes through Convert.ToInt32,
                                    // so "05" and "5" both match 5.
                                    if (condition.ContainsKey("P1810_7_72") && Convert.ToInt32(condition["P1810_7_72"]) != innerID)
                                    {
                                        continue;
                                    }
                                    if (condition.ContainsKey("P1810_7_71") && !condition["P1810_7_71"].Equals(propertyID))
                                    {
                                        continue;
                                    }
                                }

                                if (pageSize != -1)
                                {
                                    if (curIndex < startIndex)
                                    {
                                        curIndex++;
                                        continue;
                                    }
                                    if (rowIndex == pageSize)
                                    {
                                        // Returns as soon as the page is full.
                                        return result;
                                    }
                                }

                                DataRow item = result.NewRow();
                                item["P1810_7_71"] = propertyID;
                                item["P1810_7_72"] = innerID;
                                // Number 3, object InnerID 7 and property InnerID 2 give "P3_7_2",
                                // the value BuildAlias writes for that property.
                                item["P1810_7_94"] = "P" + moduleInnerID + "_" + (objectNode.SelectSingleNode("InnerID").InnerText) + "_" + innerID;
                                item["P1810_7_73"] = node.ParentNode.ParentNode.SelectSingleNode("ID").InnerText;
                                item["P1810_7_75"] = node.SelectSingleNode("Name").InnerText;
                                item["P1810_7_74"] = node.SelectSingleNode("FieldName").InnerText;
                                item["P1810_7_78"] = node.SelectSingleNode("IsNullable").InnerText;
                                item["P1810_7_79"] = node.SelectSingleNode("SqlDbDefault").InnerText;
                                item["P1810_7_80"] = node.SelectSingleNode("OleDbDefault").InnerText;
                                item["P1810_7_81"] = node.SelectSingleNode("SqlDbType").InnerText;
                                item["P1810_7_82"] = node.SelectSingleNode("OleDbType").InnerText;
                                item["P1810_7_83"] = node.SelectSingleNode("MaxLength").InnerText;
                                item["P1810_7_84"] = node.SelectSingleNode("NumericPrecision").InnerText;
                                item["P1810_7_85"] = node.SelectSingleNode("NumericScale").InnerText;
                                item["P1810_7_86"] = node.SelectSingleNode("IsIdentity").InnerText;
                                item["P1810_7_87"] = node.SelectSingleNode("MultiLanguage").InnerText;
                                item["P1810_7_88"] = node.SelectSingleNode("PrimaryKey").InnerText;
                                item["P1810_7_89"] = node.SelectSingleNode("Unique").InnerText;
                                // IsMeta is optional here as in Get; a missing element reads as
                                // false.
                                if (node.SelectSingleNode("IsMeta") == null)
                                {
                                    item["P1810_7_95"] = false;
                                }
                                else
                                {
                                    item["P1810_7_95"] = Convert.ToBoolean(node.SelectSingleNode("IsMeta").InnerText);
                                }
                                // Blank MainTableID and MainFieldID become Guid.Empty rather than
                                // an empty string, since these columns are typed as Guid.
                                string mainTableID = node.SelectSingleNode("MainTableID").InnerText;
                                if (string.IsNullOrEmpty(mainTableID))
                                {
                                    item["P1810_7_90"] = Guid.Empty;
                                }
                                else
                                {
                                    item["P1810_7_90"] = new Guid(mainTableID);
                                }
                                string mainFieldID = node.SelectSingleNode("MainFieldID").InnerText;
                                if (string.IsNullOrEmpty(mainFieldID))
                                {
                                    item["P1810_7_91"] = Guid.Empty;
                                }
                                else
                                {
                                    item["P1810_7_91"] = new Guid(mainFieldID);
                                }
                                item["P1810_7_92"] = node.SelectSingleNode("UpdateRule").InnerText;
                                item["P1810_7_93"] = node.SelectSingleNode("DeleteRule").InnerText;
                                result.Rows.Add(item);
                                rowIndex++;
                            }
                        }
                    }

                    return result;
                }

                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    Dictionary<string, object> con = null;
                    if (!string.IsNullOrEmpty(condition))
                    {
                        con = new Dictionary<string, object>();
                        string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string c in conditions)
                        {
                            string[] values = c.Split('=');
                            con[values[0]] = values[1];
                        }
                    }
                    return List(page, pageSize, con, null);
                }

                public int GetRecordCount(Dictionary<string, object> condition)
                {
                    DataTable dt = _List(-1, -1, condition, null);
                    return dt.Rows.Count;
                }
                public int GetRecordCount(string condition)
                {
                    Dictionary<string, object> con = null;
                    if (!string.IsNullOrEmpty(condition))
                    {
                        con = new Dictionary<string, object>();
                        string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string c in conditions)
                        {
                            string[] values = c.Split('=');
                            con[values[0]] = values[1];
                        }
                    }
                    return GetRecordCount(con);
                }
                #endregion

                #region IObject 成员
                IManager IObject.Manager
                {
                    get
                    {
                        return this.Manager;
                    }
                    set
                    {
                        this.Manager = value;
                    }
                }
                #endregion
            }

            /// <summary>
            /// Signature of the recursive row reader in Object._List; parentID is the enclosing
            /// object's ID, Guid.Empty at the top level.
            /// </summary>
            private delegate void GetPropertiesCallback(Guid parentID);
        }

        /// <summary>
        /// Per-module, per-language text entries kept in dictionary/&lt;Lang&gt;.config under the
        /// module folder, as Item elements with a Name attribute and the text as content. Each
        /// method loads the file into the inherited XmlDoc before using it.
        /// </summary>
        public class Dictionary : XmlObjectBase, CalbeRio.SystemModule.Module.IDictionary
        {
            public Dictionary(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)			//添加构造函数
            {
            }

            /// <summary>
            /// Routes dictionary requests. Add takes the entry name from the form; Modify and
            /// Delete identify the entry by the Name query parameter, while a Name posted in the
            /// form renames it. Only List sets a result.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];
                if (op == "Add")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string value = null;
                    value = context.Request.Form["Name"];
                    // Name is stored even when it was not posted; Add calls ToString on it, so a
                    // missing Name makes Add throw.
                    item["P1810_40_338"] = value;
                    value = context.Request.Form["Content"];
                    if (value != null)
                    {
                        item["P1810_40_339"] = value;
                    }

                    Add(ns, item);
                }
                else if (op == "Modify")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    string name = context.Request.QueryString["Name"];
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string value = null;
                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        changes["P1810_40_338"] = value;
                    }
                    value = context.Request.Form["Content"];
                    if (value != null)
                    {
                        changes["P1810_40_339"] = value;
                    }

                    Modify(ns, name, changes);
                }
                else if (op == "Delete")
                {
                    string ns = context.Request.QueryString["Namespace"];
                    string name = context.Request.QueryString["Name"];

                    Delete(ns, name);
                }
                else if (op == "List")
                {
                    result = HandleCommonList(context);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// Reads one entry in the current language. A missing file or entry yields null rather
            /// than an exception.
            /// </summary>
            public Dictionary<string, object> Get(string ns, string name)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Get", Guid.Empty);
                }

                // With Lang "en" the file is dictionary/en.config inside the module folder.
                string dictionaryPath = Manager.MapPath(Manager.GetModulePath(ns) + "dictionary/" + Lang + ".config");
                if (!File.Exists(dictionaryPath))
                {
                    return null;
                }

                XmlDoc.Load(dictionaryPath);

                // Takes the first Item anywhere in the file whose Name attribute equals name
                // exactly, case included.
                XmlNode node = XmlDoc.SelectSingleNode("//Item[@Name='" + name + "']");
                if (node == null)
                {
                    return null;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["P1810_40_338"] = name;
                dic["P1810_40_339"] = node.InnerText;
                return dic;
            }
            /// <summary>
            /// Adds an entry to the current language's file, creating the dictionary folder and a
            /// new file when needed. A name already present throws, so names stay unique within one
            /// file.
            /// </summary>
            public void Add(string ns, Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Add", Guid.Empty);
                }

                string dictionaryPath = Manager.MapPath(Manager.GetModulePath(ns) + "dictionary/");
                Manager.MakeSureFolderExist(dictionaryPath);
                dictionaryPath = Path.Combine(dictionaryPath, Lang + ".config");
                if (File.Exists(dictionaryPath))
                {
                    XmlDoc.Load(dictionaryPath);
                }
                else
                {
                    // A new file starts with an empty configuration root, the same header
                    // Module.Add uses.
                    XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                }

                if (item.ContainsKey("P1810_40_338"))
                {
                    XmlNode node = XmlDoc.SelectSingleNode("//Item[@Name='" + item["P1810_40_338"] + "']");
                    if (node != null)
                    {
                        //该项已经存在
                        throw new Exception("lang_dictionary_item_name_exist");
                    }
                }

                XmlNode itemNode = XmlDoc.CreateElement("Item");
                XmlAttribute nameAttribute = XmlDoc.CreateAttribute("Name");
                nameAttribute.Value = item["P1810_40_338"].ToString();
                itemNode.Attributes.Append(nameAttribute);
                if (item.ContainsKey("P1810_40_339"))
                {
                    itemNode.InnerText = item["P1810_40_339"].ToString();
                }
                // New entries go at the end of the root, which is the order _List returns them in
                // when unfiltered.
                XmlDoc.DocumentElement.AppendChild(itemNode);

                XmlDoc.Save(dictionaryPath);
            }
            /// <summary>
            /// Renames an entry, replaces its text, or both. A missing file or entry returns
            /// without saving. A rename to a name held by another entry throws; renaming to the
            /// same name changes nothing.
            /// </summary>
            public void Modify(string ns, string name, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Modify", Guid.Empty);
                }

                string dictionaryPath = Manager.MapPath(Manager.GetModulePath(ns) + "dictionary/" + Lang + ".config");
                if (!File.Exists(dictionaryPath))
                {
                    return;
                }

                XmlDoc.Load(dictionaryPath);

                XmlNode node = XmlDoc.SelectSingleNode("//Item[@Name='" + name + "']");
                if (node == null)
                {
                    return;
                }
                if (changes.ContainsKey("P1810_40_338"))
                {
                    // The collision test runs only when the name actually changes, so sending the
                    // current name again does not find the entry itself and throw.
                    if (name != changes["P1810_40_338"].ToString())
                    {
                        XmlNode newNameNode = XmlDoc.SelectSingleNode("//Item[@Name='" + changes["P1810_40_338"] + "']");
                        if (newNameNode != null)
                        {
                            //该项已经存在
                            throw new Exception("lang_dictionary_item_name_exist");
                        }
                        XmlAttribute nameAttribute = node.Attributes["Name"];
                        if (nameAttribute == null)
                        {
                            nameAttribute = XmlDoc.CreateAttribute("Name");
                            node.Attributes.Append(nameAttribute);
                        }
                        nameAttribute.Value = changes["P1810_40_338"].ToString();
                    }
                }
                if (changes.ContainsKey("P1810_40_339"))
                {
                    node.InnerText = changes["P1810_40_339"].ToString();
                }

                XmlDoc.Save(dictionaryPath);
            }
            /// <summary>
            /// Deletes an entry. A missing file throws, while a missing entry returns without
            /// saving.
            /// </summary>
            public void Delete(string ns, string name)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("Delete", Guid.Empty);
                }

                string dictionaryPath = Manager.MapPath(Manager.GetModulePath(ns) + "dictionary/" + Lang + ".config");
                if (!File.Exists(dictionaryPath))
                {
                    throw new Exception("lang_dictionary_config_file_not_exist");
                }

                XmlDoc.Load(dictionaryPath);

                XmlNode node = XmlDoc.SelectSingleNode("//Item[@Name='" + name + "']");
                if (node == null)
                {
                    return;
                }

                // RemoveChild on the root expects the Item to be a direct child of it, which is
                // where Add places entries.
                XmlDoc.DocumentElement.RemoveChild(node);

                XmlDoc.Save(dictionaryPath);
            }
            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                return _List(page, pageSize, condition, sort);
            }
            /// <summary>
            /// Lists entries of one module's current-language file. The module namespace has to be
            /// given under P1810_40_419; without it, or when the file is missing, an empty table
            /// with the two columns is returned. With further keys, entries are picked by substring
            /// match on name or text.
            /// </summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (CheckRight)
                {
                    //验证权限
                    ValidateRight("List", Guid.Empty);
                }

                DataTable dataSource = new DataTable();
                dataSource.Columns.Add("P1810_40_338", typeof(string));
                dataSource.Columns.Add("P1810_40_339", typeof(string));
                if (condition == null || !condition.ContainsKey("P1810_40_419"))
                {
                    return dataSource;
                }

                // The namespace condition picks the module folder whose dictionary file is read.
                string dictionaryPath = Manager.MapPath(Manager.GetModulePath(condition["P1810_40_419"].ToString()) + "dictionary/" + Lang + ".config");
                if (!File.Exists(dictionaryPath))
                {
                    return dataSource;
                }

                XmlDoc.Load(dictionaryPath);

                int curIndex = 0;
                int rowIndex = 0;
                int startIndex = (page - 1) * pageSize;

                XmlNodeList nodes = null;
                // A count above 1 means something besides the namespace was supplied; with only
                // the namespace, every child of the root is listed.
                if (condition.Count > 1)
                {
                    string match = null;
                    if (condition.ContainsKey("P1810_40_338"))
                    {
                        // Name filter: contains(@Name, value) is a case-sensitive substring test,
                        // so "Title" matches entries named "PageTitle".
                        match = "//Item[contains(@Name,'" + condition["P1810_40_338"] + "')]";
                    }
                    if (condition.ContainsKey("P1810_40_339"))
                    {
                        if (match != null)
                        {
                            match += " and ";
                        }
                        match = match + "//Item[contains(.,'" + condition["P1810_40_339"] + "')]";
                    }

                    nodes = XmlDoc.SelectNodes(match);
                }
                else
                {
                    // The unfiltered listing takes all child nodes of the root in file order.
                    nodes = XmlDoc.DocumentElement.ChildNodes;
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    if (pageSize != -1)
                    {
                        // Same paging as the other lists: skip up to startIndex, stop at pageSize,
                        // and list everything when pageSize is -1.
                        if (curIndex < startIndex)
                        {
                            curIndex++;
                            continue;
                        }
                        if (rowIndex == pageSize)
                        {
                            break;
                        }
                    }

                    XmlNode node = nodes[i];
                    DataRow item = dataSource.NewRow();
                    // An Item without a Name attribute is listed with an empty name.
                    if (node.Attributes["Name"] != null)
                    {
                        item["P1810_40_338"] = node.Attributes["Name"].Value;
                    }
                    else
                    {
                        item["P1810_40_338"] = string.Empty;
                    }
                    item["P1810_40_339"] = node.InnerText;
                    dataSource.Rows.Add(item);
                    rowIndex++;
                }

                return dataSource;
            }

            /// <summary>
            /// Single quotes around name, text and namespace values are removed, so
            /// "P1810_40_419='Shop.OrderModule'" yields Shop.OrderModule. Splitting on "=" keeps
            /// only the text between the first and second "=", so anything after a second "=" is
            /// lost.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                Dictionary<string, object> con = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    con = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string c in conditions)
                    {
                        string[] values = c.Split('=');
                        if (values[0] == "P1810_40_338")
                        {
                            con["P1810_40_338"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_40_339")
                        {
                            con["P1810_40_339"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_40_419")
                        {
                            con["P1810_40_419"] = values[1].Trim('\'');
                        }
                        else
                        {
                            con[values[0]] = values[1];
                        }
                    }
                }
                return List(page, pageSize, con, null);
            }

            /// <summary>
            /// Counts with an unpaged list; without the namespace condition the count is always 0.
            /// </summary>
            public int GetRecordCount(Dictionary<string, object> condition)
            {
                DataTable dt = _List(-1, -1, condition, null);
                return dt.Rows.Count;
            }
            /// <summary>
            /// Parses the string as the string List overload does before counting.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Dictionary<string, object> con = null;
                if (!string.IsNullOrEmpty(condition))
                {
                    con = new Dictionary<string, object>();
                    string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string c in conditions)
                    {
                        string[] values = c.Split('=');
                        if (values[0] == "P1810_40_338")
                        {
                            con["P1810_40_338"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_40_339")
                        {
                            con["P1810_40_339"] = values[1].Trim('\'');
                        }
                        else if (values[0] == "P1810_40_419")
                        {
                            con["P1810_40_419"] = values[1].Trim('\'');
                        }
                        else
                        {
                            con[values[0]] = values[1];
                        }
                    }
                }
                return GetRecordCount(con);
            }

            #region IObject 成员
            /// <summary>
            /// Same explicit mapping of IObject.Manager onto the inherited Manager as in the other
            /// classes.
            /// </summary>
            IManager IObject.Manager
            {
                get
                {
                    return this.Manager;
                }
                set
                {
                    this.Manager = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Signature of the recursive writer in BuildAlias: parentNode is null at the top level,
        /// and parentName is the underscore-joined prefix of enclosing object names.
        /// </summary>
        private delegate void WriteObjectCallback(XmlNode parentNode, string parentName);
    }
}
