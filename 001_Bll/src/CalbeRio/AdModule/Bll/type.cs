/*
 * Keeps advertisement types as folders on disk: each type is a numbered folder under the module's
 * common/{Lang}/type, holding an XML type.config with ID, Name, Description, DataFileName,
 * DataTemplate and InvokeCode elements and an optional template.swf. The folder number serves as
 * the integer ID and the XML ID element as the Guid, and the methods translate those elements to
 * and from keys P1330_1_2 through P1330_1_9. Type sends HTTP requests to add, modify, delete and
 * list methods, and Get copies a type in from another language folder when the current one lacks
 * it. The nested Resource class manages extra files and subfolders inside a type folder.
 */
using System;
using System.Web;
using System.Xml;
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using System.IO;

using CalbeRio;

namespace CalbeRio.AdModule.Bll
{
    /// <summary>
    /// Works on the folder of the current Lang; methods that check rights call ValidateRight only
    /// when CheckRight is true, and GetInnerIDFromGuid and GetGuidFromInnerID check no rights.
    /// </summary>
    public class Type : CalbeRio.ObjectBase, CalbeRio.AdModule.Type.IType, CalbeRio.IObject
    {
        /// <summary>
        /// The database argument is accepted but not passed on; only instance, language and the
        /// right flag reach the base class.
        /// </summary>
        public Type(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
        }

        /// <summary>
        /// Chooses the action from the Operation query value; only Add produces a value of its own,
        /// while Modify and Delete leave the result null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object resultValue = null;

            //根据操作标识来确定调用那个方法
            string operation = context.Request.QueryString["Operation"];
            // Only form fields that are present are copied, so an absent field leaves its key out
            // and Add writes an empty element for it; the Guid returned by Add becomes the service
            // result.
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string formItem = null;
                formItem = context.Request.Form["ID"];
                if (formItem != null)
                {
                    item["P1330_1_2"] = formItem;
                }
                formItem = context.Request.Form["Name"];
                if (formItem != null)
                {
                    item["P1330_1_4"] = formItem;
                }
                formItem = context.Request.Form["Description"];
                if (formItem != null)
                {
                    item["P1330_1_5"] = formItem;
                }
                formItem = context.Request.Form["DataFileName"];
                if (formItem != null)
                {
                    item["P1330_1_6"] = formItem;
                }
                formItem = context.Request.Form["DataTemplate"];
                if (formItem != null)
                {
                    item["P1330_1_7"] = formItem;
                }
                formItem = context.Request.Form["InvokeCode"];
                if (formItem != null)
                {
                    item["P1330_1_8"] = formItem;
                }
                resultValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // The folder number comes from the query string, while a posted ID form field
                // replaces the stored Guid text; Modify writes only keys that are present, so
                // omitted form fields keep their stored values.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string formItem = null;
                formItem = context.Request.Form["ID"];
                if (formItem != null)
                {
                    changes["P1330_1_2"] = formItem;
                }
                formItem = context.Request.Form["Name"];
                if (formItem != null)
                {
                    changes["P1330_1_4"] = formItem;
                }
                formItem = context.Request.Form["Description"];
                if (formItem != null)
                {
                    changes["P1330_1_5"] = formItem;
                }
                formItem = context.Request.Form["DataFileName"];
                if (formItem != null)
                {
                    changes["P1330_1_6"] = formItem;
                }
                formItem = context.Request.Form["DataTemplate"];
                if (formItem != null)
                {
                    changes["P1330_1_7"] = formItem;
                }
                formItem = context.Request.Form["InvokeCode"];
                if (formItem != null)
                {
                    changes["P1330_1_8"] = formItem;
                }
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // IDs arrive as one pipe-separated query value and empty segments are skipped, so
                // "3||7|" deletes types 3 and 7. Each Delete runs its own checks, so an exception
                // on one ID stops the loop after the earlier IDs are already gone.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "List")
            {
                // Listing is passed to the base class's common list handling.
                resultValue = HandleCommonList(context);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The query value must parse as a Guid; the result is the folder number, or 0 when
                // no type in the current language has that Guid.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                resultValue = GetInnerIDFromGuid(id);
            }
            else
            {
                // Any other or missing Operation value ends in an exception carrying the text
                // lang_header_param.
                throw new Exception("lang_header_param");
            }

            return resultValue;
        }

        /// <summary>
        /// Routes an upload to UploadTemplate when Operation is UploadTemplate and throws for any
        /// other operation.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadTemplate")
            {
                UploadTemplate(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return;
        }

        /// <summary>
        /// Scans only the current language's type folder, reading type.config in each all-digit
        /// subfolder and returning the first folder number whose ID element equals the Guid.
        /// Creating the folder first lets the scan run when nothing exists yet and return 0 instead
        /// of throwing from GetDirectories.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type");
            if (!System.IO.Directory.Exists(path))
            {
                Manager.MakeSureFolderExist(path);
            }

            string[] directories = System.IO.Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < directories.Length; i++)
            {
                // Dropping the base path and its separator leaves the bare folder name, so
                // ...\type\12 gives 12.
                string folder = directories[i].Substring(path.Length + 1);
                // Only all-digit folder names count as types; any other folder is ignored, and a
                // numeric folder without type.config is skipped too.
                if (Regex.IsMatch(folder, @"^\d+$", RegexOptions.Compiled))
                {
                    string configFile = directories[i] + "\\type.config";
                    if (System.IO.File.Exists(configFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(configFile);
                        Guid itemGuid = new Guid(doc.SelectSingleNode("//ID").InnerText);
                        if (itemGuid == guid)
                        {
                            return Convert.ToInt32(folder);
                        }
                    }
                }
            }

            return 0;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            // The id is joined into the path as text, so any object whose ToString gives a folder
            // number works. A missing type.config throws with InstanceID attached to the exception
            // data.
            string configFile = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + id + "/type.config");
            if (!System.IO.File.Exists(configFile))
            {
                Exception ex = new Exception("lang_ad_type_config_not_exist");
                ex.Data.Add("InstanceID", InstanceID);
                throw ex;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            XmlNode node = doc.SelectSingleNode("//ID");
            return new Guid(node.InnerText);
        }

        /// <summary>
        /// Accepts a Guid or a folder number. A Guid is searched in every type.config under common,
        /// in all languages; a number is looked up in the current language first and, only if that
        /// folder is missing, in any language. When the match lies in another language, its files
        /// are copied into the current language under the same folder number before the config is
        /// read, and the returned dictionary always comes from the current language's copy.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                ValidateRight("Get", Guid.Empty);
            }

            XmlDocument doc = new XmlDocument();
            XmlNode node = null;
            string typeIndex = null;
            string typeLang = null;
            string sourcePath = null;

            if (id is Guid)
            {
                // AllDirectories walks every language folder; a match in the current language ends
                // the search, while a match elsewhere is remembered and the scan goes on, so the
                // last match found elsewhere is used when no local one exists.
                string[] configFiles = System.IO.Directory.GetFiles(Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common"), "type.config", System.IO.SearchOption.AllDirectories);
                foreach (string configFile in configFiles)
                {
                    doc.Load(configFile);
                    node = doc.SelectSingleNode("//ID");
                    if (object.Equals(id, new Guid(node.InnerText)))
                    {
                        sourcePath = System.IO.Path.GetDirectoryName(configFile);
                        // Two GetDirectoryName calls climb from common\en\type\3 to common\en, and
                        // GetFileName plus ToUpper yields EN; the comparison with Lang is
                        // case-sensitive, so a local match needs Lang in upper case.
                        typeLang = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(sourcePath))).ToUpper();
                        typeIndex = System.IO.Path.GetFileName(sourcePath);
                        if (typeLang == Lang)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // A folder number of 0 leaves typeIndex null, which ends in the
                // directory-not-exist exception below.
                if (id.ToString() != "0")
                {
                    typeIndex = id.ToString();
                    string folderName = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeIndex);
                    // When the folder exists locally, typeLang stays null and nothing is copied.
                    // Otherwise the first type.config whose parent folder name equals the number
                    // is taken, from whatever language folder it sits in.
                    if (!System.IO.Directory.Exists(folderName))
                    {
                        string[] configFiles = System.IO.Directory.GetFiles(Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common"), "type.config", System.IO.SearchOption.AllDirectories);
                        foreach (string configFile in configFiles)
                        {
                            string sourceFolder = System.IO.Path.GetDirectoryName(configFile);
                            if (typeIndex == System.IO.Path.GetFileName(sourceFolder))
                            {
                                sourcePath = sourceFolder;
                                typeLang = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(sourcePath))).ToUpper();
                                break;
                            }
                        }
                    }
                }
            }

            // Copies every non-hidden, non-system file of the source type folder, keeping relative
            // paths, so ...\en\type\3\img\a.png lands at ...\{Lang}\type\3\img\a.png.
            if (typeLang != null && typeLang != Lang)
            {
                string targetPath = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeIndex);
                List<string> files = new List<string>();
                FindAllFile(files, sourcePath);
                foreach (string file in files)
                {
                    // The tail after sourcePath, such as \img\a.png, is appended to the target
                    // folder, and its directory is created before the copy.
                    string targetFile = targetPath + file.Substring(sourcePath.Length);
                    Manager.MakeSureFolderExist(targetFile.Substring(0, targetFile.LastIndexOf('\\')));
                    System.IO.File.Copy(file, targetFile);
                }
            }

            // Reached with no index only when a Guid matched no config or the number was 0.
            if (typeIndex == null)
            {
                Exception ex = new Exception("lang_ad_type_directory_not_exist");
                ex.Data.Add("InstanceID", InstanceID);
                throw ex;
            }

            // From here the type is read from the current language, whether it was already there
            // or was just copied in.
            string url = Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeIndex;
            string configFileToLoad = Manager.MapPath(url + "\\type.config");
            doc.Load(configFileToLoad);

            Dictionary<string, object> resultValue = new Dictionary<string, object>();

            // P1330_1_3 is the folder number and P1330_1_2 the Guid from the ID element; the
            // remaining text keys fall back to empty strings when their element is missing.
            resultValue["P1330_1_3"] = Convert.ToInt32(typeIndex);
            node = doc.SelectSingleNode("//ID");
            resultValue["P1330_1_2"] = new Guid(node.InnerText);
            node = doc.SelectSingleNode("//Name");
            if (node != null)
            {
                resultValue["P1330_1_4"] = node.InnerText;
            }
            else
            {
                resultValue["P1330_1_4"] = "";
            }
            node = doc.SelectSingleNode("//Description");
            if (node != null)
            {
                resultValue["P1330_1_5"] = node.InnerText;
            }
            else
            {
                resultValue["P1330_1_5"] = "";
            }
            node = doc.SelectSingleNode("//DataFileName");
            if (node != null)
            {
                resultValue["P1330_1_6"] = node.InnerText;
            }
            else
            {
                resultValue["P1330_1_6"] = "";
            }
            node = doc.SelectSingleNode("//DataTemplate");
            if (node != null)
            {
                resultValue["P1330_1_7"] = node.InnerText;
            }
            else
            {
                resultValue["P1330_1_7"] = "";
            }
            node = doc.SelectSingleNode("//InvokeCode");
            if (node != null)
            {
                resultValue["P1330_1_8"] = node.InnerText;
            }
            else
            {
                resultValue["P1330_1_8"] = "";
            }

            // P1330_1_9 holds the unmapped module URL of template.swf, or an empty string when no
            // template file is present.
            if (System.IO.File.Exists(Manager.MapPath(url + "/template.swf")))
            {
                resultValue["P1330_1_9"] = url + "/template.swf";
            }
            else
            {
                resultValue["P1330_1_9"] = "";
            }

            return resultValue;
        }

        /// <summary>
        /// Picks the next folder number as one more than the largest all-digit folder in the
        /// current language, so folders 1, 2 and 5 give 6 and an empty type folder gives 1; numbers
        /// below the maximum freed by Delete are not reused. Writes a new type.config with all six
        /// elements in fixed order and returns the stored Guid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            string folderName = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type");
            if (!System.IO.Directory.Exists(folderName))
            {
                Manager.MakeSureFolderExist(folderName);
            }

            int maxId = 0;
            string[] directories = System.IO.Directory.GetDirectories(folderName, "*", SearchOption.TopDirectoryOnly);
            foreach (string directory in directories)
            {
                string folder = directory.Substring(folderName.Length + 1);
                if (Regex.IsMatch(folder, @"^\d+$", RegexOptions.Compiled))
                {
                    int currentId = Convert.ToInt32(folder);
                    if (currentId > maxId)
                    {
                        maxId = currentId;
                    }
                }
            }
            maxId = maxId + 1;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            XmlNode node = null;

            node = doc.CreateElement("ID");
            Guid guid;
            // A string ID is parsed into a Guid, which throws if the text is not in Guid format; a
            // value already typed as Guid, or no ID at all, leads to a newly generated Guid
            // instead.
            if (item.ContainsKey("P1330_1_2") && !(item["P1330_1_2"] is Guid))
            {
                guid = new Guid(item["P1330_1_2"].ToString());
            }
            else
            {
                guid = Guid.NewGuid();
            }

            node.InnerText = guid.ToString();
            doc.DocumentElement.AppendChild(node);

            // Each element is appended even when its key is absent, leaving it empty, so every new
            // config has the same six elements.
            node = doc.CreateElement("Name");
            if (item.ContainsKey("P1330_1_4"))
            {
                node.InnerText = item["P1330_1_4"].ToString();
            }
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateElement("Description");
            if (item.ContainsKey("P1330_1_5"))
            {
                node.InnerText = item["P1330_1_5"].ToString();
            }
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateElement("DataFileName");
            if (item.ContainsKey("P1330_1_6"))
            {
                node.InnerText = item["P1330_1_6"].ToString();
            }
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateElement("DataTemplate");
            if (item.ContainsKey("P1330_1_7"))
            {
                node.InnerText = item["P1330_1_7"].ToString();
            }
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateElement("InvokeCode");
            if (item.ContainsKey("P1330_1_8"))
            {
                node.InnerText = item["P1330_1_8"].ToString();
            }
            doc.DocumentElement.AppendChild(node);

            // The numbered folder is created before saving because XmlDocument.Save does not
            // create missing directories.
            Manager.MakeSureFolderExist(folderName + "\\" + maxId);
            doc.Save(folderName + "\\" + maxId + "\\type.config");
            return guid;
        }

        /// <summary>
        /// Edits the type.config of folder id in the current language in place. Only keys present
        /// in changes are written; an element missing from the file is appended to the root. The ID
        /// text is stored as given, without Guid parsing, and the file is saved once after all
        /// changes.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                ValidateRight("Modify", Guid.Empty);
            }

            string configFile = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + id + "/type.config");
            if (!System.IO.File.Exists(configFile))
            {
                Exception ex = new Exception("lang_ad_type_config_not_exist");
                ex.Data.Add("InstanceID", InstanceID);
                throw ex;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);

            XmlNode node = null;
            if (changes.ContainsKey("P1330_1_2"))
            {
                node = doc.SelectSingleNode("//ID");
                if (node == null)
                {
                    node = doc.CreateElement("ID");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_2"].ToString();
            }
            if (changes.ContainsKey("P1330_1_4"))
            {
                node = doc.SelectSingleNode("//Name");
                if (node == null)
                {
                    node = doc.CreateElement("Name");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_4"].ToString();
            }
            if (changes.ContainsKey("P1330_1_5"))
            {
                node = doc.SelectSingleNode("//Description");
                if (node == null)
                {
                    node = doc.CreateElement("Description");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_5"].ToString();
            }
            if (changes.ContainsKey("P1330_1_6"))
            {
                node = doc.SelectSingleNode("//DataFileName");
                if (node == null)
                {
                    node = doc.CreateElement("DataFileName");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_6"].ToString();
            }
            if (changes.ContainsKey("P1330_1_7"))
            {
                node = doc.SelectSingleNode("//DataTemplate");
                if (node == null)
                {
                    node = doc.CreateElement("DataTemplate");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_7"].ToString();
            }
            if (changes.ContainsKey("P1330_1_8"))
            {
                node = doc.SelectSingleNode("//InvokeCode");
                if (node == null)
                {
                    node = doc.CreateElement("InvokeCode");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1330_1_8"].ToString();
            }
            doc.Save(configFile);
        }

        /// <summary>
        /// Resolves the Guid first so the right check can refer to this specific type, and so a
        /// type missing from the current language throws before anything is removed. A type still
        /// referenced by any position cannot be deleted.
        /// </summary>
        public void Delete(int id)
        {
            //validate
            Guid guid = GetGuidFromInnerID(id);
            if (CheckRight)
            {
                ValidateRight("Delete", guid);
            }

            //position check
            using (IPosition positionManager = (IPosition)Manager.CreateObject("Position", InstanceID, Lang))
            {
                // Asks for page 1 of size 1 filtered on P1330_4_12 equal to this type's Guid; a
                // single row is enough to show a link exists.
                DataTable dtPositionLink = (positionManager as IDbObject).List(1, 1, "P1330_4_12=" + guid, null);
                if (dtPositionLink.Rows.Count > 0)
                {
                    Exception ex = new Exception("lang_ad_type_cant_delete");
                    ex.Data.Add("InstanceID", InstanceID);
                    throw ex;
                }
            }

            //delete data
            string[] configFiles = System.IO.Directory.GetFiles(Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common"), "type.config", System.IO.SearchOption.AllDirectories);
            foreach (string configFile in configFiles)
            {
                string sourceFolder = System.IO.Path.GetDirectoryName(configFile);
                if (id.ToString() == System.IO.Path.GetFileName(sourceFolder))
                {
                    Manager.DeleteFolder(sourceFolder, true);
                }
            }
        }

        /// <summary>
        /// Builds the table by reading type.config in each all-digit folder of the current
        /// language, in the order GetDirectories returns them; no sorting is done and the sort
        /// argument is not used. Only a P1330_1_2 condition filters rows, and pageSize -1 returns
        /// every matching row.
        /// </summary>
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            string folderName = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type");
            if (!System.IO.Directory.Exists(folderName))
            {
                Manager.MakeSureFolderExist(folderName);
            }

            DataTable resultValue = new DataTable();
            resultValue.Columns.Add("P1330_1_2", typeof(Guid));
            resultValue.Columns.Add("P1330_1_3", typeof(int));
            resultValue.Columns.Add("P1330_1_4", typeof(string));
            resultValue.Columns.Add("P1330_1_5", typeof(string));
            resultValue.Columns.Add("P1330_1_6", typeof(string));
            resultValue.Columns.Add("P1330_1_7", typeof(string));
            resultValue.Columns.Add("P1330_1_8", typeof(string));
            resultValue.Columns.Add("P1330_1_9", typeof(string));
            int currentCount = 0;
            int currentCountToShow = 0;
            // Number of matching rows to skip before the page starts; page 3 with pageSize 10
            // skips 20 and then takes up to 10.
            int startIndex = (page - 1) * pageSize;

            string[] directories = System.IO.Directory.GetDirectories(folderName, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < directories.Length; i++)
            {
                string folder = directories[i].Substring(folderName.Length + 1);
                if (Regex.IsMatch(folder, @"^\d+$", RegexOptions.Compiled))
                {
                    string configFile = directories[i] + "\\type.config";
                    if (System.IO.File.Exists(configFile))
                    {
                        int typeID = Convert.ToInt32(folder);

                        XmlDocument doc = new XmlDocument();
                        doc.Load(configFile);

                        XmlNode node = null;
                        Guid itemGuid = new Guid(doc.SelectSingleNode("//ID").InnerText);
                        if (condition != null && condition.ContainsKey("P1330_1_2"))
                        {
                            // A Guid given as text is converted in place, so the caller's
                            // dictionary holds a Guid afterwards and later folders compare without
                            // parsing again.
                            if (!(condition["P1330_1_2"] is Guid))
                            {
                                condition["P1330_1_2"] = new Guid(condition["P1330_1_2"].ToString());
                            }

                            if ((Guid)condition["P1330_1_2"] != itemGuid)
                                continue;
                        }

                        // The condition filter runs before this point, so skipped rows count only
                        // types that passed it.
                        if (pageSize != -1)
                        {
                            if (currentCount < startIndex)
                            {
                                currentCount++;
                                continue;
                            }
                            else if (currentCountToShow == pageSize)
                            {
                                break;
                            }
                        }

                        DataRow row = resultValue.NewRow();

                        row["P1330_1_2"] = itemGuid;
                        row["P1330_1_3"] = typeID;
                        node = doc.SelectSingleNode("//Name");
                        if (node == null)
                        {
                            row["P1330_1_4"] = "";
                        }
                        else
                        {
                            row["P1330_1_4"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//Description");
                        if (node == null)
                        {
                            row["P1330_1_5"] = "";
                        }
                        else
                        {
                            row["P1330_1_5"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//DataFileName");
                        if (node == null)
                        {
                            row["P1330_1_6"] = "";
                        }
                        else
                        {
                            row["P1330_1_6"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//DataTemplate");
                        if (node == null)
                        {
                            row["P1330_1_7"] = "";
                        }
                        else
                        {
                            row["P1330_1_7"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//InvokeCode");
                        if (node == null)
                        {
                            row["P1330_1_8"] = "";
                        }
                        else
                        {
                            row["P1330_1_8"] = node.InnerText;
                        }

                        // Checked on disk for each folder; P1330_1_9 gets the virtual URL, not the
                        // mapped path.
                        if (System.IO.File.Exists(System.IO.Path.Combine(directories[i], "template.swf")))
                        {
                            row["P1330_1_9"] = Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + folder + "/template.swf";

                        }
                        else
                        {
                            row["P1330_1_9"] = "";
                        }

                        resultValue.Rows.Add(row);
                        currentCountToShow++;
                    }
                }
            }

            return resultValue;
        }

        /// <summary>
        /// Turns a string such as P1330_1_2=x and Name=y into a dictionary by splitting on " and "
        /// or " AND " and then on '=', taking the part after the first '=' as the value; only the
        /// P1330_1_2 entry affects the result of the dictionary overload.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            Dictionary<string, object> conditionDic = null;
            if (!string.IsNullOrEmpty(condition))
            {
                conditionDic = new Dictionary<string, object>();
                string[] Conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string conditionItem in Conditions)
                {
                    string[] NameValue = conditionItem.Split('=');
                    conditionDic[NameValue[0]] = NameValue[1];
                }
            }

            return List(page, pageSize, conditionDic, null);
        }

        /// <summary>
        /// Base-class hook forwarded to the dictionary overload, so base list handling and
        /// GetRecordCount use the same folder scan.
        /// </summary>
        protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            return List(page, pageSize, condition, sort);
        }


        public int GetRecordCount(Dictionary<string, object> condition)
        {
            // Passing -1 for both turns paging off: pageSize -1 skips the paging block, so every
            // matching type is counted.
            DataTable dt = _List(-1, -1, condition, null);
            return dt.Rows.Count;
        }

        /// <summary>
        /// Parses the condition string the same way as the string List overload, then counts
        /// through the dictionary overload.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Dictionary<string, object> conditionDic = null;
            if (!string.IsNullOrEmpty(condition))
            {
                conditionDic = new Dictionary<string, object>();
                string[] Conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string conditionItem in Conditions)
                {
                    string[] NameValue = conditionItem.Split('=');
                    conditionDic[NameValue[0]] = NameValue[1];
                }
            }

            return GetRecordCount(conditionDic);
        }

        /// <summary>
        /// When isLast is false, sets uploadFile to the destination virtual path inside the type
        /// folder named by the ID query value, creating that folder if needed; when isLast is true
        /// only the right check runs.
        /// </summary>
        public void UploadTemplate(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadTemplate", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            int typeID = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                string uploadFolder = Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));

                //文件命名方式
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = uploadFolder + "template.swf";
                }
                else
                {
                    uploadFile = uploadFolder + uploadFile;
                }

                // The client's file name may contain relative segments, so the mapped, normalised
                // target must still lie inside the type folder or the upload is refused.
                if (!IsPathWithin(Manager.MapPath(uploadFile), Manager.MapPath(uploadFolder)))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, "");
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Normalises both paths with GetFullPath, trims trailing separators and appends one, then
        /// does a case-insensitive prefix test. The added separator stops base C:\x\type\3 from
        /// accepting C:\x\type\31\a, and C:\x\type\3\..\4 resolves to C:\x\type\4 and fails. A path
        /// equal to the base counts as inside it.
        /// </summary>
        private static bool IsPathWithin(string path, string basePath)
        {
            string fullBase = System.IO.Path.GetFullPath(basePath).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Depth-first collection into files: a folder's own non-hidden, non-system files come
        /// before those of its subfolders, which are all visited whatever their attributes.
        /// </summary>
        public void FindAllFile(List<string> files, string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            FileInfo[] fileInfos = folder.GetFiles();
            for (int i = 0; i < fileInfos.Length; i++)
            {
                if (((fileInfos[i].Attributes & FileAttributes.System) != FileAttributes.System)
                    && ((fileInfos[i].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden))
                {
                    files.Add(fileInfos[i].FullName);
                }
            }

            DirectoryInfo[] directories = folder.GetDirectories("*.*");
            foreach (DirectoryInfo directory in directories)
            {
                FindAllFile(files, directory.FullName);
            }
        }

        /// <summary>
        /// Explicit IObject.Manager that reads and writes the base class's Manager, so both views
        /// share one manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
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

        /// <summary>
        /// Manages the files and subfolders inside one type folder of the current language,
        /// addressed by typeID and a path relative to it. Methods that take a folder or file name
        /// from the caller check the mapped result against the type folder with IsPathWithin before
        /// touching the disk.
        /// </summary>
        public class Resource : CalbeRio.ObjectBase, CalbeRio.AdModule.Type.IResource, CalbeRio.IObject
        {
            public Resource(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)
            {
            }

            /// <summary>
            /// Only DeleteFile, DeleteFolder and AddFolder are reachable here, each reading TypeID
            /// and FolderName from the query string; the result is always null.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object resultValue = null;

                //根据操作标识来确定调用那个方法
                string operation = context.Request.QueryString["Operation"];
                if (operation == "DeleteFile")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    string fileName = context.Request.QueryString["FileName"];
                    DeleteFile(typeID, folderName, fileName);
                }
                else if (operation == "DeleteFolder")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    DeleteFolder(typeID, folderName);
                }
                else if (operation == "AddFolder")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    AddFolder(typeID, folderName);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return resultValue;
            }

            /// <summary>
            /// Routes the Upload operation to Upload and throws for any other operation.
            /// </summary>
            public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                string operation = HttpContext.Current.Request.QueryString["Operation"];
                if (operation == "Upload")
                {
                    Upload(fieldName, ref uploadFile, isLast);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return;
            }

            /// <summary>
            /// Lists file names directly inside the given subfolder, without recursion, leaving out
            /// type.config and template.swf so the type's own files are not shown as resources.
            /// </summary>
            public DataTable ListFile(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFile", Guid.Empty);
                }

                DataTable resultValue = new DataTable();
                resultValue.Columns.Add("P1330_2_1", typeof(string));

                string basePath = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID);
                string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID + "/" + folderName);
                if (!IsPathWithin(path, basePath) || !System.IO.Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, folderName);
                    throw ex;
                }

                string[] files = System.IO.Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    string fileName = System.IO.Path.GetFileName(file);
                    if (fileName == "type.config" || fileName == "template.swf")
                    {
                        continue;
                    }
                    DataRow row = resultValue.NewRow();
                    row["P1330_2_1"] = fileName;
                    resultValue.Rows.Add(row);
                }
                return resultValue;
            }

            /// <summary>
            /// Builds the path from folder and file name and deletes the file only if it lies
            /// inside the type folder and exists; otherwise throws with the combined relative name
            /// in the exception data.
            /// </summary>
            public void DeleteFile(int typeID, string folderName, string fileName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFile", Guid.Empty);
                }

                string basePath = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID);
                string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID + "/" + folderName + "/" + fileName);
                if (!IsPathWithin(path, basePath) || !System.IO.File.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, folderName + "/" + fileName);
                    throw ex;
                }

                System.IO.File.Delete(path);
            }



            /// <summary>
            /// Returns every subfolder at any depth, relative to the type folder and with forward
            /// slashes, so ...\3\img\icons becomes /img/icons. No caller-supplied path is involved,
            /// so only the type folder's existence is checked.
            /// </summary>
            public DataTable ListFolder(int typeID)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFolder", Guid.Empty);
                }

                DataTable resultValue = new DataTable();
                resultValue.Columns.Add("P1330_2_1", typeof(string));

                string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID);
                if (!System.IO.Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, "");
                    throw ex;
                }

                string[] files = System.IO.Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    string shortFileName = file.Substring(path.Length).Replace('\\', '/');
                    DataRow row = resultValue.NewRow();
                    row["P1330_2_1"] = shortFileName;
                    resultValue.Rows.Add(row);
                }
                return resultValue;
            }

            /// <summary>
            /// Deletes the subfolder recursively after the same containment and existence checks
            /// that ListFile uses.
            /// </summary>
            public void DeleteFolder(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFolder", Guid.Empty);
                }

                string basePath = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID);
                string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID + "/" + folderName);
                if (!IsPathWithin(path, basePath) || !System.IO.Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, folderName);
                    throw ex;
                }

                Manager.DeleteFolder(path, true);
            }

            /// <summary>
            /// The type folder must already exist; the new folder is created under it once the
            /// combined path passes the containment check.
            /// </summary>
            public void AddFolder(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("AddFolder", Guid.Empty);
                }

                string path = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID + "/");
                if (!System.IO.Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, "");
                    throw ex;
                }

                if (!IsPathWithin(path + folderName, path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("InstanceID", InstanceID);
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, folderName);
                    throw ex;
                }

                Manager.MakeSureFolderExist(path + folderName);
            }

            /// <summary>
            /// Like UploadTemplate, it only chooses the destination when isLast is false; the
            /// target subfolder from TypeID and FolderName must lie inside the type folder and
            /// already exist.
            /// </summary>
            public void Upload(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("Upload", Guid.Empty);
                }

                HttpRequest request = HttpContext.Current.Request;
                int typeID = Convert.ToInt32(request.QueryString["TypeID"]);
                string folderName = request.QueryString["FolderName"];

                if (!isLast)
                {
                    string basePath = Manager.MapPath(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID);
                    // The leading slash is trimmed because Path.Combine returns a rooted second
                    // argument alone, which would drop the type folder prefix; a null folderName
                    // targets the type folder itself.
                    string path = System.IO.Path.Combine(Manager.GetModulePath("CalbeRio.AdModule") + "common/" + Lang + "/type/" + typeID, folderName == null ? "" : folderName.TrimStart('/'));
                    if (!IsPathWithin(Manager.MapPath(path), basePath) || !System.IO.Directory.Exists(Manager.MapPath(path)))
                    {
                        Exception ex = new Exception("lang_ad_type_path_cant_find");
                        ex.Data.Add("InstanceID", InstanceID);
                        ex.Data.Add(1, typeID);
                        ex.Data.Add(2, folderName);
                        throw ex;
                    }

                    //文件命名方式
                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    {
                        // A system-chosen name is the local time to the second as fourteen digits
                        // plus the original extension, so photo.png keeps its .png ending.
                        uploadFile = path + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                    }
                    else
                    {
                        uploadFile = path + "/" + uploadFile;
                    }

                    // This second check covers the client-supplied file name, which could
                    // otherwise climb out of the chosen subfolder through relative segments.
                    if (!IsPathWithin(Manager.MapPath(uploadFile), Manager.MapPath(path)))
                    {
                        Exception ex = new Exception("lang_ad_type_path_cant_find");
                        ex.Data.Add("InstanceID", InstanceID);
                        ex.Data.Add(1, typeID);
                        ex.Data.Add(2, folderName);
                        throw ex;
                    }
                }
            }

            /// <summary>
            /// Same forwarding to the base class's Manager as on Type, so both views share one
            /// manager.
            /// </summary>
            CalbeRio.IManager CalbeRio.IObject.Manager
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
        }
    }
}
