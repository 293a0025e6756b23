/*
 * Manages skins stored as folders under the template root. Each skin is described by a skin.config
 * XML file holding ID, Name, Description, Version, author fields and create and update times.
 * ExecuteService and AliUpload route requests by the Operation query value to Add, Modify, Delete,
 * Translate and the two picture uploads, while Get, _List and GetRecordCount read configs back
 * from disk. Add places a skin at root/<S-numbered or given folder>/<Language value>. Translate
 * copies a skin to a sibling folder, rewriting its CSS for the target language's font and, when
 * the text direction changes, mirroring left/right rules and optionally copying flipped images
 * through CopyImages. IsInFolder here also guards the nested Css and Image classes.
 */
using CalbeRio.SystemModule.Skin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace CalbeRio.SystemModule.Bll
{
    public partial class Skin : ObjectBase, ISkin, IObject
    {
        public Skin(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
        }

        /// <summary>
        /// Form fields that were not posted stay out of the dictionary, so Add leaves those config
        /// elements empty and Modify leaves them unchanged. Add returns the new skin's Guid, List
        /// returns HandleCommonList's result, the other operations return null, and an unknown
        /// Operation throws lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item["P1810_21_244"] = value;
                }
                value = context.Request.Form["Language"];
                if (value != null)
                {
                    item["P1810_21_246"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1810_21_250"] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item["P1810_21_247"] = value;
                }
                value = context.Request.Form["Version"];
                if (value != null)
                {
                    item["P1810_21_258"] = value;
                }
                value = context.Request.Form["AuthorName"];
                if (value != null)
                {
                    item["P1810_21_251"] = value;
                }
                value = context.Request.Form["AuthorID"];
                if (value != null)
                {
                    item["P1810_21_252"] = value;
                }
                value = context.Request.Form["Organization"];
                if (value != null)
                {
                    item["P1810_21_253"] = value;
                }
                value = context.Request.Form["TemplatePath"];
                if (value != null)
                {
                    // Add returns Guid.Empty without TemplatePath. Path, when posted and
                    // non-empty, names an existing skin folder whose ID the new copy reuses.
                    item["P1810_21_376"] = value;
                }
                value = context.Request.Form["Path"];
                if (value != null)
                {
                    item["P1810_21_245"] = value;
                }
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The skin is identified by the Path query value, and Modify offers no way to
                // change ID, Language or TemplatePath.
                string path = context.Request.QueryString["Path"];
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1810_21_250"] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes["P1810_21_247"] = value;
                }
                value = context.Request.Form["Version"];
                if (value != null)
                {
                    changes["P1810_21_258"] = value;
                }
                value = context.Request.Form["AuthorName"];
                if (value != null)
                {
                    changes["P1810_21_251"] = value;
                }
                value = context.Request.Form["AuthorID"];
                if (value != null)
                {
                    changes["P1810_21_252"] = value;
                }
                value = context.Request.Form["Organization"];
                if (value != null)
                {
                    changes["P1810_21_253"] = value;
                }
                Modify(path, changes);
            }
            else if (operation == "Delete")
            {
                string path = context.Request.QueryString["Path"];
                Delete(path);
            }
            else if (operation == "List")
            {
                result = HandleCommonList(context);
            }
            else if (operation == "Translate")
            {
                string path = context.Request.QueryString["Path"];
                string to = context.Request.QueryString["To"];
                // Convert.ToBoolean turns a missing MoveImage into false and throws
                // FormatException on any text other than true or false.
                bool moveImage = Convert.ToBoolean(context.Request.QueryString["MoveImage"]);
                Translate(path, to, moveImage);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Routes the upload callback to one of the two picture handlers, and any other Operation
        /// throws.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadThumbnail")
            {
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Returns null when the skin has no skin.config. The ID element must exist and hold a
        /// Guid, or the constructor throws. Every other text element falls back to an empty string,
        /// and both times fall back to the current time.
        /// </summary>
        public Dictionary<string, object> Get(string path)
        {
            if (CheckRight)
            {
                ValidateRight("Get", Guid.Empty);
            }

            string skinPath = Manager.GetSkinPath(path);
            string configFile = Manager.MapPath(skinPath + "skin.config");
            if (!File.Exists(configFile))
            {
                return null;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);

            Dictionary<string, object> skin = new Dictionary<string, object>();
            skin["P1810_21_244"] = new Guid(doc.SelectSingleNode("//ID").InnerText);
            // The key set here is the last path segment, so path Default/S01/en/ gives en. The
            // thumbnail and picture paths are fixed file names inside the skin folder.
            skin["P1810_21_246"] = Path.GetFileName(path.TrimEnd('/'));
            skin["P1810_21_255"] = Path.Combine(skinPath, "thumbnail.jpg");
            skin["P1810_21_260"] = Path.Combine(skinPath, "picture.jpg");

            XmlNode node = doc.SelectSingleNode("//Name");
            if (node != null)
            {
                skin["P1810_21_250"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_250"] = string.Empty;
            }

            node = doc.SelectSingleNode("//Version");
            if (node != null)
            {
                skin["P1810_21_258"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_258"] = string.Empty;
            }

            node = doc.SelectSingleNode("//Description");
            if (node != null)
            {
                skin["P1810_21_247"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_247"] = string.Empty;
            }

            node = doc.SelectSingleNode("//AuthorName");
            if (node != null)
            {
                skin["P1810_21_251"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_251"] = string.Empty;
            }

            node = doc.SelectSingleNode("//AuthorID");
            // An empty AuthorID is stored as string.Empty, the same as a missing element.
            if ((node != null) && (node.InnerText != ""))
            {
                skin["P1810_21_252"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_252"] = string.Empty;
            }

            node = doc.SelectSingleNode("//Organization");
            if (node != null)
            {
                skin["P1810_21_253"] = node.InnerText;
            }
            else
            {
                skin["P1810_21_253"] = string.Empty;
            }

            node = doc.SelectSingleNode("//CreateTime");
            if (node != null)
            {
                // Times are parsed with Convert.ToDateTime, the counterpart of the
                // DateTime.Now.ToString() text that Add and Modify write.
                skin["P1810_21_248"] = Convert.ToDateTime(node.InnerText);
            }
            else
            {
                skin["P1810_21_248"] = DateTime.Now;
            }

            node = doc.SelectSingleNode("//UpdateTime");
            if (node != null)
            {
                skin["P1810_21_254"] = Convert.ToDateTime(node.InnerText);
            }
            else
            {
                skin["P1810_21_254"] = DateTime.Now;
            }

            return skin;
        }

        /// <summary>
        /// Returns Guid.Empty without creating anything when TemplatePath is absent or its folder
        /// does not exist; otherwise returns the ID written into the new skin.config.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            if (!item.ContainsKey("P1810_21_376"))
            {
                return Guid.Empty;
            }
            string templatePath = Manager.GetTemplatePath(item["P1810_21_376"].ToString());
            string templateFolder = Manager.MapPath(templatePath);
            if (!Directory.Exists(templateFolder))
            {
                return Guid.Empty;
            }

            XmlDocument doc = new XmlDocument();
            Guid skinID = Guid.Empty;
            string folderName = string.Empty;

            // With a non-empty Path, the new skin joins that existing folder, and the first
            // skin.config found anywhere below it supplies the ID, so copies under one folder
            // share an ID. At least one skin.config must exist there, or files[0] throws.
            if (item.ContainsKey("P1810_21_245") && (!string.IsNullOrEmpty(item["P1810_21_245"].ToString())))
            {
                folderName = item["P1810_21_245"].ToString();
                string[] files = Directory.GetFiles(Path.Combine(templateFolder, folderName), "skin.config", SearchOption.AllDirectories);
                doc.Load(files[0]);
                skinID = new Guid(doc.SelectSingleNode("//ID").InnerText);
            }
            else
            {
                // Without Path, a new folder name is generated from the highest number among
                // top-level folders named S followed by digits; folders S01 and S03 give max 3.
                int max = 0;
                foreach (string skinFolder in Directory.GetDirectories(templateFolder, "S*", SearchOption.TopDirectoryOnly))
                {
                    string skinFolderName = skinFolder.Substring(templateFolder.Length);
                    if (Regex.IsMatch(skinFolderName, @"^S0*\d+$", RegexOptions.Compiled))
                    {
                        int skinNo = Convert.ToInt32(skinFolderName.TrimStart('S', '0'));
                        if (skinNo > max)
                        {
                            max = skinNo;
                        }
                    }
                }

                // The next number is padded to at least two digits, because count is 2 minus the
                // digit count, floored at zero. So 4 becomes S04, 12 stays S12 and 100 gives S100.
                max++;

                folderName = "S";
                int count = Math.Max(2, max.ToString().Length) - max.ToString().Length;
                for (int i = 0; i < count; i++)
                {
                    folderName += "0";
                }
                folderName = folderName + max;
            }
            // The skin itself sits one level deeper, in a folder named after the P1810_21_246
            // value, which item must contain. If that folder already exists, Add throws
            // lang_skin_exist; adding en twice to S01 fails this way.
            folderName = Path.Combine(templateFolder + folderName, item["P1810_21_246"].ToString());

            if (Directory.Exists(folderName))
            {
                throw new Exception("lang_skin_exist");
            }

            // The config is rebuilt from an empty configuration element, replacing anything doc
            // loaded from an existing skin above.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

            XmlNode node = null;
            node = doc.CreateElement("ID");
            doc.DocumentElement.AppendChild(node);
            // A fresh Guid is generated only when no existing ID was found. Either way it is
            // written in the braced, upper-case form.
            if (skinID == Guid.Empty)
            {
                skinID = Guid.NewGuid();
                node.InnerText = skinID.ToString("B").ToUpper();
            }
            else
            {
                node.InnerText = skinID.ToString("B").ToUpper();
            }

            // Every element is appended even when no value was supplied, so a new config always
            // carries the full set of elements, some of them empty.
            node = doc.CreateElement("Name");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_250"))
            {
                node.InnerText = item["P1810_21_250"].ToString();
            }

            node = doc.CreateElement("Description");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_247"))
            {
                node.InnerText = item["P1810_21_247"].ToString();
            }

            node = doc.CreateElement("Version");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_258"))
            {
                node.InnerText = item["P1810_21_258"].ToString();
            }

            node = doc.CreateElement("AuthorName");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_251"))
            {
                node.InnerText = item["P1810_21_251"].ToString();
            }

            node = doc.CreateElement("AuthorID");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_252"))
            {
                node.InnerText = item["P1810_21_252"].ToString();
            }

            node = doc.CreateElement("Organization");
            doc.DocumentElement.AppendChild(node);
            if (item.ContainsKey("P1810_21_253"))
            {
                node.InnerText = item["P1810_21_253"].ToString();
            }

            node = doc.CreateElement("CreateTime");
            doc.DocumentElement.AppendChild(node);
            // Create and update times start equal, written as DateTime.Now.ToString() text in the
            // current culture.
            node.InnerText = DateTime.Now.ToString();

            node = doc.CreateElement("UpdateTime");
            doc.DocumentElement.AppendChild(node);
            node.InnerText = DateTime.Now.ToString();

            // The skin folder is ensured before the config is saved into it.
            Manager.MakeSureFolderExist(folderName);
            doc.Save(Path.Combine(folderName, "skin.config"));

            return skinID;
        }

        /// <summary>
        /// Does nothing when the skin has no skin.config. Each supplied field overwrites its
        /// element, creating the element under the root if it is missing.
        /// </summary>
        public void Modify(string path, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                ValidateRight("Modify", Guid.Empty);
            }

            string skinPath = Manager.GetSkinPath(path);
            string configFile = Manager.MapPath(skinPath + "skin.config");
            if (!File.Exists(configFile))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);

            XmlNode node = null;
            if (changes.ContainsKey("P1810_21_250"))
            {
                node = doc.SelectSingleNode("//Name");
                if (node == null)
                {
                    node = doc.CreateElement("Name");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_21_250"].ToString();
            }

            if (changes.ContainsKey("P1810_21_247"))
            {
                node = doc.SelectSingleNode("//Description");
                if (node == null)
                {
                    node = doc.CreateElement("Description");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_21_247"].ToString();
            }

            if (changes.ContainsKey("P1810_21_258"))
            {
                node = doc.SelectSingleNode("//Version");
                if (node == null)
                {
                    node = doc.CreateElement("Version");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1810_21_258"].ToString();
            }

            // Author fields change only when the config has no Right element or its text is
            // exactly 3. Otherwise those changes are dropped, while Name, Description and Version
            // still apply.
            node = doc.SelectSingleNode("//Right");
            if ((node == null) || (node.InnerText == "3"))
            {
                if (changes.ContainsKey("P1810_21_251"))
                {
                    node = doc.SelectSingleNode("//AuthorName");
                    if (node == null)
                    {
                        node = doc.CreateElement("AuthorName");
                        doc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_21_251"].ToString();
                }

                if (changes.ContainsKey("P1810_21_252"))
                {
                    node = doc.SelectSingleNode("//AuthorID");
                    if (node == null)
                    {
                        node = doc.CreateElement("AuthorID");
                        doc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_21_252"].ToString();
                }

                if (changes.ContainsKey("P1810_21_253"))
                {
                    node = doc.SelectSingleNode("//Organization");
                    if (node == null)
                    {
                        node = doc.CreateElement("Organization");
                        doc.DocumentElement.AppendChild(node);
                    }
                    node.InnerText = changes["P1810_21_253"].ToString();
                }
            }

            // UpdateTime is refreshed and the file saved on every call, even when changes is
            // empty.
            node = doc.SelectSingleNode("//UpdateTime");
            if (node == null)
            {
                node = doc.CreateElement("UpdateTime");
                doc.DocumentElement.AppendChild(node);
            }
            node.InnerText = DateTime.Now.ToString();

            doc.Save(configFile);
        }

        public void Delete(string path)
        {
            if (CheckRight)
            {
                ValidateRight("Delete", Guid.Empty);
            }

            string skinPath = Manager.GetSkinPath(path);
            string skinFolder = Manager.MapPath(skinPath);
            if (!Directory.Exists(skinFolder))
            {
                return;
            }
            Manager.DeleteFolder(skinFolder, true);
            // Once the skin folder is gone, its parent (for example S01 above en) is removed as
            // well if it has no subfolders left; files alone do not keep it.
            string templateFolder = Path.GetDirectoryName(skinFolder.TrimEnd('\\', '/'));
            string[] skins = Directory.GetDirectories(templateFolder, "*", SearchOption.AllDirectories);
            if (skins.Length == 0)
            {
                Manager.DeleteFolder(templateFolder, true);
            }
        }

        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {

            return _List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Returns null, not an empty table, when the template root does not exist.
        /// </summary>
        protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            // GetTemplatePath(null) gives the root under which every skin.config is searched.
            string skinPath = Manager.MapPath(Manager.GetTemplatePath(null));
            if (!Directory.Exists(skinPath))
            {
                return null;
            }

            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                config.GetLanguageSettings();
            }

            DataTable table = new DataTable();
            Guid ID;
            string configTime;
            string folder, path;
            string[] languages;

            table.Columns.Add("P1810_21_244", typeof(Guid));
            table.Columns.Add("P1810_21_245", typeof(string));
            table.Columns.Add("P1810_21_376", typeof(string));
            table.Columns.Add("P1810_21_246", typeof(string));
            table.Columns.Add("P1810_21_255", typeof(string));
            table.Columns.Add("P1810_21_260", typeof(string));
            table.Columns.Add("P1810_21_248", typeof(DateTime));

            int count = 0;
            int current = 0;
            int skip = (page - 1) * pageSize;
            XmlDocument doc = new XmlDocument();
            string[] configFiles;

            // A P1810_21_376 condition restricts the search to that subfolder of the root;
            // otherwise every skin.config under the root is a candidate.
            if ((condition != null) && condition.ContainsKey("P1810_21_376"))
            {
                configFiles = Directory.GetFiles(Path.Combine(skinPath, condition["P1810_21_376"].ToString()), "skin.config", SearchOption.AllDirectories);
            }
            else
            {
                configFiles = Directory.GetFiles(skinPath, "skin.config", SearchOption.AllDirectories);
            }

            foreach (string file in configFiles)
            {
                doc.Load(file);
                // Each candidate config must have ID and CreateTime elements, or the lookup
                // throws. One doc instance is reused for every file.
                ID = new Guid(doc.SelectSingleNode("//ID").InnerText);
                configTime = doc.SelectSingleNode("//CreateTime").InnerText;
                // folder is the skin's own folder name. path is its directory relative to the
                // root, with '/' separators and a trailing '/', so a config in ...\S01\en\ gives
                // folder en and a path ending in S01/en/.
                folder = Path.GetFileName(Path.GetDirectoryName(file));

                path = Path.GetDirectoryName(file.Substring(skinPath.Length)).Replace('\\', '/') + '/';

                // A P1810_21_246 condition keeps only skins whose folder name matches exactly,
                // case included.
                if ((condition != null) && condition.ContainsKey("P1810_21_246"))
                {
                    string folderName = condition["P1810_21_246"].ToString();

                    if (folderName != folder)
                    {
                        continue;
                    }
                }

                string templatePath = null;
                // Three levels up from the config is the folder holding the numbered skin folders.
                // If that folder has a template.config, templatePath is path with its last two
                // segments removed, so Default/S01/en/ gives Default/.
                string templateFolder = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(file)));
                string templateConfigFile = Path.Combine(templateFolder, "template.config");
                if (File.Exists(templateConfigFile))
                {
                    templatePath = Path.GetDirectoryName(Path.GetDirectoryName(path.TrimEnd('/'))).Replace('\\', '/') + '/';
                }
                else
                {
                    // Otherwise that folder must hold website.config, and templatePath lists every
                    // folder below it that contains a template.config, relative to the root and
                    // joined with '|', in the form p1/|p2/. A folder with neither file is skipped
                    // and never counted.
                    templateConfigFile = Path.Combine(templateFolder, "website.config");
                    if (!File.Exists(templateConfigFile))
                    {
                        continue;
                    }

                    languages = Directory.GetFiles(templateFolder, "template.config", SearchOption.AllDirectories);
                    foreach (string templateFile in languages)
                    {
                        if (templatePath != null)
                        {
                            templatePath += "|";
                        }

                        templatePath += Path.GetDirectoryName(templateFile.Substring(skinPath.Length)).Replace('\\', '/') + '/';
                    }
                }

                // Paging runs after the filters, so skip counts only skins that would produce
                // rows. Page 2 with pageSize 5 gives skip 5 and rows 6 to 10, and pageSize -1
                // disables paging.
                if (pageSize != -1)
                {
                    if (current < skip)
                    {
                        current++;
                        continue;
                    }

                    if (count == pageSize)
                    {
                        break;
                    }
                }

                DataRow row = table.NewRow();
                row["P1810_21_244"] = ID;
                row["P1810_21_245"] = path;
                row["P1810_21_376"] = templatePath;
                row["P1810_21_246"] = folder;
                // Thumbnail and picture are fixed file names inside the skin folder, resolved
                // through GetSkinPath.
                row["P1810_21_255"] = Manager.GetSkinPath(row["P1810_21_245"].ToString()) + "thumbnail.jpg";
                row["P1810_21_260"] = Manager.GetSkinPath(row["P1810_21_245"].ToString()) + "picture.jpg";
                row["P1810_21_248"] = configTime;
                table.Rows.Add(row);
                count++;
            }

            return table;
        }

        /// <summary>
        /// Parses key=value pieces joined by ' and ' or ' AND ' into a condition dictionary. Unlike
        /// the Css version, no quotes are trimmed, so values are written bare, as in
        /// P1810_21_246=en.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            Dictionary<string, object> conditionDictionary = null;
            if (!string.IsNullOrEmpty(condition))
            {
                conditionDictionary = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in conditions)
                {
                    string[] inner = item.Split('=');
                    conditionDictionary[inner[0]] = inner[1];
                }
            }

            return _List(page, pageSize, conditionDictionary, null);
        }

        public int GetRecordCount(Dictionary<string, object> condition)
        {
            // With no condition, the result is the number of skin.config files under the root,
            // counted without loading any of them.
            if (condition == null)
            {
                string skinPath = Manager.MapPath(Manager.GetTemplatePath(null));
                string[] files = Directory.GetFiles(skinPath, "skin.config", SearchOption.AllDirectories);
                return files.Length;
            }

            // With a condition, _List runs unpaged and its row count is returned.
            DataTable table = _List(-1, -1, condition, null);
            return table.Rows.Count;
        }

        public int GetRecordCount(string condition)
        {
            Dictionary<string, object> conditionDictionary = null;
            if (!string.IsNullOrEmpty(condition))
            {
                conditionDictionary = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in conditions)
                {
                    string[] inner = item.Split('=');
                    conditionDictionary[inner[0]] = inner[1];
                }
            }

            return GetRecordCount(conditionDictionary);
        }

        /// <summary>
        /// Copies the skin at path to a sibling folder named to, so Default/S01/en/ to xx writes
        /// Default/S01/xx/. Nothing happens when to equals the current last segment.
        /// </summary>
        public void Translate(string path, string to, bool moveImage)
        {
            if (CheckRight)
            {
                ValidateRight("Translate", Guid.Empty);
            }

            string from = Path.GetFileName(path.TrimEnd('/'));
            if (from == to)
            {
                return;
            }

            string fromFile = Manager.MapPath(Manager.GetSkinPath(path) + "skin.config");
            // toFile first names the target skin folder, which is ensured before skin.config is
            // copied in, overwriting any existing config.
            string toFile = Manager.MapPath(Manager.GetSkinPath(Path.Combine(Path.GetDirectoryName(path.TrimEnd('/')), to)));
            Manager.MakeSureFolderExist(toFile);
            toFile = Path.Combine(toFile, "skin.config");
            File.Copy(fromFile, toFile, true);

            string fromCssPath = Manager.MapPath(Manager.GetCssPath(path));
            // Without a source CSS folder, only the config is copied.
            if (!Directory.Exists(fromCssPath))
            {
                return;
            }

            // The target CSS folder is deleted and recreated, so stylesheets that exist only in
            // the target do not survive.
            string toCssPath = Manager.MapPath(Manager.GetCssPath(Path.Combine(Path.GetDirectoryName(path.TrimEnd('/')), to + "/")));
            if (Directory.Exists(toCssPath))
            {
                Manager.DeleteFolder(toCssPath, true);
            }
            Manager.MakeSureFolderExist(toCssPath);

            DataTable languages = null;
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                languages = config.GetLanguageSettings();
            }
            
            // Single quotes are doubled for the DataTable.Select filter. The source language must
            // have a row in the instance's language settings, or [0] throws. The target is looked
            // up in Manager.Languages first and falls back to those settings.
            DataRow fromLanguage = languages.Select("P1810_4_65='" + from.Replace("'", "''") + "'")[0];
            DataRow toLanguage = null;
            DataRow[] toLanguages = Manager.Languages.Select("P1810_4_65='" + to.Replace("'", "''") + "'");
            if (toLanguages.Length == 0)
            {
                toLanguage = languages.Select("P1810_4_65='" + to.Replace("'", "''") + "'")[0];
            }
            else
            {
                toLanguage = toLanguages[0];
            }


            // P1810_4_67 holds the direction text compared below, and only the value rtl adds the
            // body direction rule.
            string fromDirection = fromLanguage["P1810_4_67"].ToString();
            string toDirection = toLanguage["P1810_4_67"].ToString();
            StringBuilder newStyles = new StringBuilder();
            string[] cssFiles = Directory.GetFiles(fromCssPath, "*.css");
            for (int c = 0; c < cssFiles.Length; c++)
            {
                // newStyles collects rules placed before the stylesheet and, on a direction
                // change, the whole rewritten file. It is cleared for each CSS file.
                newStyles.Remove(0, newStyles.Length);
                StreamReader reader = File.OpenText(cssFiles[c]);
                string styles = reader.ReadToEnd();
                reader.Close();
                reader = null;

                // The image copy sits inside the per-file loop, so it runs once for every CSS
                // file, each time clearing the target image folder first. Flipping is requested
                // only when the directions differ, and existing files are overwritten.
                if (moveImage)
                {
                    string fromImagePath = Manager.MapPath(Manager.GetImagePath(path));
                    string toImagePath = Manager.MapPath(Manager.GetImagePath(Path.Combine(Path.GetDirectoryName(path.TrimEnd('/')), to + "/")));
                    if (Directory.Exists(toImagePath))
                    {
                        Manager.DeleteFolder(toImagePath, true);
                    }
                    CopyImages(fromImagePath, toImagePath, from, to, fromDirection != toDirection, true);
                }

                string fontUrl = toLanguage["P1810_4_70"].ToString().Replace("{#WebPath#}", Manager.GetWebPath());
                string fontFamily = toLanguage["P1810_4_69"].ToString();
                // When the target language has both a font URL and a family, and the stylesheet
                // does not yet mention that URL, two @font-face rules are prepended. They use the
                // first family name, so A, B yields A, and the second rule points at the same URL
                // with .eot swapped for .ttf.
                if (!string.IsNullOrEmpty(fontUrl) && !string.IsNullOrEmpty(fontFamily) && styles.IndexOf(fontUrl) == -1)
                {
                    string newFontFamily = fontFamily;
                    int index = fontFamily.IndexOf(",");
                    if (index != -1)
                    {
                        newFontFamily = fontFamily.Substring(0, index);
                    }

                    newStyles.AppendLine("@font-face{font-family:" + newFontFamily + ";src:url(" + fontUrl + ")}");
                    newStyles.AppendLine("@font-face{font-family:" + newFontFamily + ";src:local(" + newFontFamily + "), url(" + fontUrl.Replace(".eot", ".ttf") + ") format(\"opentype\");}");
                }
                
                if (!string.IsNullOrEmpty(fontFamily))
                {
                    // The first pattern inserts the family before the last token of each font
                    // shorthand, so font:bold 12px serif; becomes font:bold 12px A, B,serif;. The
                    // second prefixes every font-family: not written as @font-face{font-family:,
                    // so font-family:serif becomes font-family:A, B,serif.
                    styles = Regex.Replace(styles, @"(?<a>font:.*?\s)(?<b>[^\s]*(;|}))", "${a}" + fontFamily + ",${b}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    styles = Regex.Replace(styles, @"(?<!@font-face{)(?<a>font-family:)", "${a}" + fontFamily + ",", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                }

                if (fromDirection != toDirection)
                {
                    if (toDirection == "rtl")
                    {
                        // Switching to rtl prepends body{direction:rtl}, and switching away
                        // removes that exact text from the stylesheet.
                        newStyles.AppendLine("body{direction:rtl}");
                    }
                    else
                    {
                        styles = styles.Replace("body{direction:rtl}", "");
                    }

                    string old, @new;

                    if (fromDirection == "ltr")
                    {
                        old = "left";
                        @new = "right";
                    }
                    else
                    {
                        old = "right";
                        @new = "left";
                    }

                    styles = Regex.Replace(styles, @"(?<!(\s:)|(/\*no flip\*/)|([\.#][\w-]*))" + old + "(?!(\\s:))", "temp_" + old, RegexOptions.Compiled);
                    styles = Regex.Replace(styles, @"(?<!(\s:)|(/\*no flip\*/)|([\.#][\w-]*))" + @new + "(?!(\\s:))", old, RegexOptions.Compiled);
                    styles = Regex.Replace(styles, "temp_" + old, @new, RegexOptions.Compiled);

                    // From here on, newStyles holds the prepended rules plus the flipped
                    // stylesheet, and the later passes edit it in place.
                    newStyles.Append(styles);
                    // Four-value padding and margin shorthands get their second and fourth values
                    // swapped, so margin:1px 2px 3px 4px becomes margin:1px 4px 3px 2px. Each
                    // rewrite replaces that text everywhere in newStyles.
                    MatchCollection matches = Regex.Matches(styles, @"(padding|margin):\s?\d+(px)? \d+(px)? \d+(px)? \d+(px)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    foreach (Match match in matches)
                    {
                        int idx = match.Value.IndexOf(":");
                        string[] arrNumbr = match.Value.Substring(idx + 1).Trim().Split(' ');
                        string item = arrNumbr[arrNumbr.Length - 1];
                        arrNumbr[arrNumbr.Length - 1] = arrNumbr[arrNumbr.Length - 3];
                        arrNumbr[arrNumbr.Length - 3] = item;
                        string new_match = match.Value.Substring(0, idx + 1);

                        for (int i = 0; i < arrNumbr.Length; i++)
                        {
                            if (i == 0)
                            {
                                new_match = new_match + arrNumbr[i];
                            }
                            else
                            {
                                new_match = new_match + " " + arrNumbr[i];
                            }
                        }
                        newStyles.Replace(match.Value, new_match);
                    }
                    // Percentage background positions are mirrored as 100 minus the value, so 20%
                    // becomes 80% and 5% becomes 95%. Working from the last match back keeps the
                    // offsets of not-yet-edited matches valid when a number's length changes.
                    matches = Regex.Matches(newStyles.ToString(), @"background-position:(?<v>\d+)%(\s+|;|})", RegexOptions.Compiled);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        Group group = matches[idx].Groups["v"];
                        newStyles.Remove(group.Index, group.Length);
                        newStyles.Insert(group.Index, 100 - Convert.ToInt32(group.Value));
                    }

                    // Image references under ../image/ are renamed to the target language. Names
                    // ending _flip<from> take _flip<to>, then other names ending in <from> take
                    // <to>, each replacement limited to the span of its match.
                    matches = Regex.Matches(newStyles.ToString(), @"url\((?<a>\.\./image/.*_flip" + from + "(?<b>.gif|.jpg|.jpeg|.png))\\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    foreach (Match match in matches)
                    {
                        newStyles.Replace("_flip" + from + ".", "_flip" + to + ".", match.Index, match.Length);
                    }

                    matches = Regex.Matches(newStyles.ToString(), @"url\((?<a>\.\./image/.*(?<!_flip)" + from + "(?<b>.gif|.jpg|.jpeg|.png))\\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    foreach (Match match in matches)
                    {
                        newStyles.Replace(from + ".", to + ".", match.Index, match.Length);
                    }

                    matches = Regex.Matches(newStyles.ToString(), @"/\*" + to + @"\s*:\s*(?<v>.*?)\*/", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    for (int idx = matches.Count - 1; idx >= 0; idx--)
                    {
                        newStyles.Remove(matches[idx].Index, matches[idx].Length);
                        newStyles.Insert(matches[idx].Index, matches[idx].Groups["v"].Value);
                    }

                    // The output file keeps its name relative to the source CSS folder.
                    StreamWriter writer = new StreamWriter(toCssPath + cssFiles[c].Substring(fromCssPath.Length), false, Encoding.UTF8);
                    writer.Write(newStyles);
                    writer.Close();
                    writer = null;
                }
                else
                {
                    // Without a direction change, the prepended font rules are written first. The
                    // stylesheet follows with every occurrence of <from>. renamed to <to>.
                    // anywhere in the text, so logo_en.png becomes logo_xx.png when translating en
                    // to xx.
                    StreamWriter writer = new StreamWriter(toCssPath + cssFiles[c].Substring(fromCssPath.Length), false, Encoding.UTF8);
                    writer.Write(newStyles);
                    writer.Write(styles.Replace(from + ".", to + "."));
                    writer.Close();
                    writer = null;
                }

            }
        }

        /// <summary>
        /// Recursively copies fromFolder into toFolder. It descends first into every subfolder that
        /// is neither hidden nor a system folder, then handles this folder's files. When flip is
        /// true, files whose names contain _flip&lt;fromLang&gt;. are mirrored horizontally; every
        /// other file is copied with fromLang. renamed to toLang. in its name.
        /// </summary>
        public void CopyImages(string fromFolder, string toFolder, string fromLang, string toLang, bool flip, bool overwrite)
        {
            DirectoryInfo fromDir = new DirectoryInfo(fromFolder);
            DirectoryInfo[] fromFolders = fromDir.GetDirectories();
            foreach (DirectoryInfo d in fromFolders)
            {
                if (((d.Attributes & FileAttributes.System) != FileAttributes.System) && ((d.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden))
                {
                    CopyImages(Path.Combine(fromFolder, d.Name), Path.Combine(toFolder, d.Name), fromLang, toLang, flip, overwrite);
                }
            }

            // The target folder is ensured after the subfolders are handled, so even an empty
            // source folder gets a matching target.
            Manager.MakeSureFolderExist(toFolder);
            FileInfo[] fromFiles = fromDir.GetFiles();
            foreach (FileInfo f in fromFiles)
            {
                string value = "_flip" + fromLang + ".";

                int index = f.Name.IndexOf(value);
                // A mirrored _flip file is written only if its target does not exist yet;
                // overwrite is not consulted on this path.
                if (index != -1 && flip != false)
                {
                    string targetFile = Path.Combine(toFolder, f.Name.Replace(value, "_flip" + toLang + "."));
                    if (!File.Exists(targetFile))
                    {
                        ImageFormat format;
                        // The output format follows an exact, case-sensitive extension match, and
                        // anything other than .jpg, .jpeg or .png is saved as GIF.
                        switch (f.Extension)
                        {
                            case ".jpg":
                            case ".jpeg":
                                format = ImageFormat.Jpeg;
                                break;

                            case ".png":
                                format = ImageFormat.Png;
                                break;

                            default:
                                format = ImageFormat.Gif;
                                break;
                        }

                        System.Drawing.Image image = System.Drawing.Image.FromFile(f.FullName);
                        FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
                        int frameCount = image.GetFrameCount(dimension);
                        // Animated GIFs are rebuilt frame by frame with AnimatedGifEncoder,
                        // carrying over the loop count from property 0x5101 and one delay per
                        // frame from property 0x5100. Single-frame images are flipped in place and
                        // saved in the chosen format.
                        if (format == ImageFormat.Gif && frameCount > 1)
                        {
                            Gif.AnimatedGifEncoder encoder = new Gif.AnimatedGifEncoder();
                            encoder.Start(targetFile);
                            int loopCount = image.GetPropertyItem(0x5101).Value[0];
                            encoder.SetRepeat(loopCount);
                            Color transparentColor = Color.Empty;
                            // If the palette has a fully transparent entry, black is set as the
                            // encoder's transparent color.
                            if (image.Palette.Flags == 1)
                            {
                                foreach (Color c in image.Palette.Entries)
                                {
                                    if (c.A == 0)
                                    {
                                        transparentColor = c;
                                        break;
                                    }
                                }
                            }

                            if (transparentColor != Color.Empty)
                            {
                                encoder.SetTransparent(Color.Black);
                            }
                            Byte[] byteArray = image.GetPropertyItem(0x5100).Value;
                            MemoryStream ms = new MemoryStream();

                            for (int i = 0; i < frameCount; i++)
                            {
                                // Each frame is rendered as PNG into the shared memory stream,
                                // reloaded and mirrored before it is added. The delay uses only
                                // the first byte of that frame's four-byte entry.
                                if (image.SelectActiveFrame(dimension, i) == 0)
                                {
                                    image.Save(ms, ImageFormat.Png);
                                    System.Drawing.Image img = System.Drawing.Image.FromStream(ms);
                                    img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                    int duration = (int)(byteArray[i * 4]);
                                    encoder.SetDelay(duration);
                                    encoder.AddFrame(img);
                                }
                            }

                            ms.Close();
                            ms.Dispose();

                            image.Dispose();
                            encoder.SetDispose(2);
                            encoder.Finish();
                        }
                        else
                        {
                            image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            image.Save(targetFile, format);
                        }
                    }
                }
                else
                {
                    // Non-flip files, and _flip files when flip is false, are copied with only the
                    // language suffix renamed, so logo_flipen.png becomes logo_flipxx.png when en
                    // goes to xx.
                    File.Copy(f.FullName, Path.Combine(toFolder, f.Name.Replace(fromLang + ".", toLang + ".")), overwrite);
                }
            }
        }

        /// <summary>
        /// Abort callback that Image.GetThumbnailImage requires; returning false never cancels.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Resolves both paths to full form, which collapses .. segments, then trims trailing
        /// separators and compares case-insensitively. It is true when path is the folder itself or
        /// lies beneath it. For base C:\a\css, C:\a\css\x.css passes, while C:\a\css\..\x.css and
        /// C:\a\cssx fail, the latter because a separator is appended before the prefix test.
        /// </summary>
        private static bool IsInFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Called with isLast false to turn uploadFile into a full path in the skin folder, and
        /// with isLast true to optionally write a thumbnail from the file at uploadFile.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPicture", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            if (!isLast)
            {
                string pic = Manager.MapPath(Manager.GetSkinPath(request.QueryString["Path"]));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // The system name is always picture.jpg, mapping every such upload to one
                    // fixed path; only client-chosen names go through the containment test.
                    uploadFile = pic + "picture.jpg";
                }
                else
                {
                    uploadFile = pic + uploadFile;
                    if (!IsInFolder(pic, uploadFile))
                    {
                        throw new Exception("lang_header_param");
                    }
                }
            }
            else
            {
                // A missing Thumbnail value converts to false, and missing Width or Height values
                // convert to 0.
                bool creatThumbnail = Convert.ToBoolean(request.QueryString["Thumbnail"]);
                int width = Convert.ToInt32(request.QueryString["Width"]);
                int height = Convert.ToInt32(request.QueryString["Height"]);

                if (creatThumbnail)
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(uploadFile);
                    System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // The thumbnail is saved as thumbnail.jpg beside the uploaded file, at exactly
                    // Width by Height pixels with no aspect-ratio adjustment.
                    System.Drawing.Image image2 = image.GetThumbnailImage(width, height, callback, System.IntPtr.Zero);
                    image2.Save(Path.Combine(Path.GetDirectoryName(uploadFile), "thumbnail.jpg"));
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same naming step as UploadPicture, but the system name is thumbnail.jpg and the
        /// isLast call only checks rights.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            if (!isLast)
            {
                string pic = Manager.MapPath(Manager.GetSkinPath(request.QueryString["Path"]));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = pic + "thumbnail.jpg";
                }
                else
                {
                    uploadFile = pic + uploadFile;
                    if (!IsInFolder(pic, uploadFile))
                    {
                        throw new Exception("lang_header_param");
                    }
                }
            }
        }

        /// <summary>
        /// This explicit IObject implementation exposes the inherited Manager used by every path
        /// lookup in this class.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return Manager;
            }
            set
            {
                Manager = value;
            }
        }
    }
}
