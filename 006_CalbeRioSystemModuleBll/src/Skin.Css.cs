/*
 * Manages the CSS files of one skin as plain files on disk. ExecuteService routes requests by the
 * Operation query value to Add, Modify or Delete, while Get, List and GetRecordCount read the
 * folder directly. Every method maps the skin path through Manager.GetCssPath and MapPath to a
 * physical folder. Get, Add, Modify and Delete also confirm with the enclosing Skin class's
 * IsInFolder that the resolved file stays inside that folder before touching it. Dictionaries
 * carry the file name under P1810_23_239 and the file text under P1810_23_240, and each operation
 * calls ValidateRight first when CheckRight is set.
 */
using CalbeRio.SystemModule.Skin;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;

namespace CalbeRio.SystemModule.Bll
{
    public partial class Skin : ObjectBase, ISkin
    {
        /// <summary>
        /// Nested inside Skin, which lets it call Skin's private static IsInFolder for its
        /// containment checks.
        /// </summary>
        public class Css : ObjectBase, ICss, IObject
        {
            public Css(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)
            {
            }

            /// <summary>
            /// Every branch leaves result null, so a successful request returns null, and an
            /// unknown or missing Operation throws with the message lang_header_param.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string value = null;

                    // Form fields that were not posted stay out of the dictionary; Add then fails
                    // on a missing name, while a missing content leads to a KeyNotFoundException
                    // when the file is written.
                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        item["P1810_23_239"] = value;
                    }
                    value = context.Request.Form["Content"];
                    if (value != null)
                    {
                        item["P1810_23_240"] = value;
                    }

                    Add(skinPath, item);
                }
                else if (operation == "Modify")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    // The Name query value is the file's current name, and the posted Name form
                    // field, if any, becomes the new name, so one request can both rename and
                    // rewrite a file.
                    string name = context.Request.QueryString["Name"];
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string value = null;

                    value = context.Request.Form["Name"];
                    if (value != null)
                    {
                        changes["P1810_23_239"] = value;
                    }
                    value = context.Request.Form["Content"];
                    if (value != null)
                    {
                        changes["P1810_23_240"] = value;
                    }

                    Modify(skinPath, name, changes);
                }
                else if (operation == "Delete")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    string name = context.Request.QueryString["Name"];
                    Delete(skinPath, name);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return result;
            }

            public Dictionary<string, object> Get(string skinPath, string name)
            {
                if (CheckRight)
                {
                    ValidateRight("Get", Guid.Empty);
                }

                // name is appended straight to the CSS folder path, so it may contain subfolders
                // or '..'. The IsInFolder test below resolves those and rejects anything that
                // lands outside the folder, such as ../x.css. A rejected name and a missing file
                // both give null.
                string file = Manager.MapPath(Manager.GetCssPath(skinPath) + name);

                if (!IsInFolder(Manager.MapPath(Manager.GetCssPath(skinPath)), file) || !File.Exists(file))
                {
                    return null;
                }

                Dictionary<string, object> css = new Dictionary<string, object>();
                StreamReader reader = File.OpenText(file);
                // Only the content key is filled; the name is not echoed back in the dictionary.
                css["P1810_23_240"] = reader.ReadToEnd();
                reader.Close();
                reader = null;

                return css;
            }

            public void Add(string skinPath, Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                string folder = Manager.MapPath(Manager.GetCssPath(skinPath));
                // item must contain P1810_23_239, or the indexer throws KeyNotFoundException, and
                // the name is concatenated directly onto the mapped folder string.
                string file = folder + item["P1810_23_239"];
                // An existing file is never overwritten: Add returns silently, exactly as it does
                // for a name that escapes the folder, so the caller gets no signal in either case.
                if (!IsInFolder(folder, file) || File.Exists(file))
                {
                    return;
                }

                // Creates the CSS folder on first use, so a skin that has no stylesheets yet can
                // receive one.
                Manager.MakeSureFolderExist(folder);
                StreamWriter writer = new StreamWriter(file, false, Encoding.UTF8);
                // A missing content entry throws here, and a null content value writes nothing and
                // leaves an empty file.
                writer.Write(item["P1810_23_240"]);
                writer.Close();
                writer = null;
            }

            public void Modify(string skinPath, string name, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    ValidateRight("Modify", Guid.Empty);
                }

                string folder = Manager.MapPath(Manager.GetCssPath(skinPath));
                string file = folder + name;
                // Both an out-of-folder name and a file that does not exist end the call without
                // any change.
                if (!IsInFolder(folder, file) || !File.Exists(file))
                {
                    return;
                }

                string saveTo = file;
                // A rename happens only when a new name is supplied and differs from the current
                // one. For example, name a.css with new name b.css moves the file to b.css, and
                // any new content is then written to b.css.
                if (changes.ContainsKey("P1810_23_239") && changes["P1810_23_239"].ToString() != name)
                {
                    saveTo = folder + changes["P1810_23_239"].ToString();
                    // If the target escapes the folder or already exists, the call returns before
                    // any content is written, so neither the name nor the text changes.
                    if (!IsInFolder(folder, saveTo) || File.Exists(saveTo))
                    {
                        return;
                    }

                    File.Move(file, saveTo);
                }

                // Without a content entry the file keeps its old text, so a pure rename changes
                // the file only through the move.
                if (changes.ContainsKey("P1810_23_240"))
                {
                    StreamWriter writer = new StreamWriter(saveTo, false, Encoding.UTF8);
                    writer.Write(changes["P1810_23_240"]);
                    writer.Close();
                    writer = null;
                }
            }

            public void Delete(string skinPath, string name)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                string file = Manager.MapPath(Manager.GetCssPath(skinPath) + name);

                // The containment test is repeated against the mapped CSS folder. Rejected or
                // missing files return silently, so Delete is idempotent for callers.
                if (!IsInFolder(Manager.MapPath(Manager.GetCssPath(skinPath)), file) || !File.Exists(file))
                {
                    return;
                }
                File.Delete(file);
            }

            public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                return _List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// condition must hold P1810_23_241, the skin path whose CSS folder is listed; a null
            /// condition or a missing key makes the indexer throw.
            /// </summary>
            protected override DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                DataTable table = new DataTable();

                // The table has a single column, holding each file's name relative to the CSS
                // folder.
                table.Columns.Add("P1810_23_239", typeof(string));

                string skinPath = condition["P1810_23_241"].ToString();
                string folder = Manager.MapPath(Manager.GetCssPath(skinPath));
                // A skin without a CSS folder yields an empty table, not null.
                if (!Directory.Exists(folder))
                {
                    return table;
                }

                int count = 0;
                int current = 0;
                // skip is the number of files to pass over. Page 3 with pageSize 10 gives skip 20,
                // so files 21 to 30 become rows. A pageSize of -1 bypasses the paging block, which
                // is how GetRecordCount sees every file.
                int skip = (page - 1) * pageSize;

                // Only *.css files directly in the folder are listed, without searching
                // subfolders, in the order Directory.GetFiles returns them.
                string[] files = Directory.GetFiles(folder, "*.css");
                for (int f = 0; f < files.Length; f++)
                {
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

                    // Cutting off the folder prefix leaves just the file name as seen from the CSS
                    // folder.
                    string file = files[f].Substring(folder.Length);

                    DataRow row = table.NewRow();
                    row["P1810_23_239"] = file;
                    table.Rows.Add(row);
                    count++;
                }

                return table;
            }

            /// <summary>
            /// The condition text is split on lowercase or uppercase ' and ' into key=value pieces,
            /// and each piece is split at '=', so a value ends at the next '='. Only for key
            /// P1810_23_376 are surrounding single quotes trimmed, so P1810_23_376='x' becomes x.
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
                        if (inner[0] == "P1810_23_376")
                        {
                            conditionDictionary[inner[0]] = inner[1].Trim('\'');
                        }
                        else
                        {
                            conditionDictionary[inner[0]] = inner[1];
                        }
                    }
                }

                return _List(page, pageSize, conditionDictionary, null);
            }

            public int GetRecordCount(Dictionary<string, object> condition)
            {
                // Counting lists with page and pageSize -1, so every CSS file becomes a row and
                // the row count is the total.
                DataTable table = _List(-1, -1, condition, null);
                return table.Rows.Count;
            }

            /// <summary>
            /// The condition string is parsed exactly as List(string) parses it, then counted
            /// through the dictionary overload.
            /// </summary>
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
                        if (inner[0] == "P1810_23_376")
                        {
                            conditionDictionary[inner[0]] = inner[1].Trim('\'');
                        }
                        else
                        {
                            conditionDictionary[inner[0]] = inner[1];
                        }
                    }
                }

                return GetRecordCount(conditionDictionary);
            }

            /// <summary>
            /// This explicit IObject implementation exposes the inherited Manager, the object that
            /// every path helper above goes through.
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
}
