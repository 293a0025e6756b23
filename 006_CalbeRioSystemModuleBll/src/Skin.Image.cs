/*
 * Manages the image subfolders and files of a skin on disk. ExecuteService routes DeleteFile,
 * DeleteFolder and AddFolder requests by the Operation query value. AliUpload routes an Upload
 * operation to Upload, which on its isLast false call rewrites the ref file name into a full path
 * under the skin folder. Paths are built from Manager.GetImagePath, or GetSkinPath for uploads,
 * plus folder and file names taken from the request. Each mutating method confirms with the
 * enclosing Skin class's IsInFolder that the result stays under that root, and every operation
 * calls ValidateRight first when CheckRight is set.
 */
using CalbeRio.SystemModule.Skin;
using System;
using System.Data;
using System.IO;
using System.Web;

namespace CalbeRio.SystemModule.Bll
{
    public partial class Skin : ObjectBase, ISkin
    {
        public class Image : ObjectBase, IImage, IObject
        {
            public Image(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)
            {
            }

            /// <summary>
            /// Every branch returns null, and an unknown operation throws lang_header_param.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "DeleteFile")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    string folderName = context.Request.QueryString["FolderName"];
                    string fileName = context.Request.QueryString["FileName"];
                    DeleteFile(skinPath, folderName, fileName);
                }
                else if (operation == "DeleteFolder")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    string folderName = context.Request.QueryString["FolderName"];
                    DeleteFolder(skinPath, folderName);
                }
                else if (operation == "AddFolder")
                {
                    string skinPath = context.Request.QueryString["SkinPath"];
                    string folderName = context.Request.QueryString["FolderName"];
                    AddFolder(skinPath, folderName);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return result;
            }

            /// <summary>
            /// Upload is reachable only through this callback, not through ExecuteService, and any
            /// Operation other than Upload throws.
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
            }

            /// <summary>
            /// folderName is relative to the skin's image root. A name resolving outside that root
            /// and a folder that does not exist both give an empty table, and only the folder's own
            /// files are listed, each by bare file name.
            /// </summary>
            public DataTable ListFile(string skinPath, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFile", Guid.Empty);
                }

                DataTable table = new DataTable();

                table.Columns.Add("P1810_22_237", typeof(string));

                string folder = Manager.MapPath(Manager.GetImagePath(skinPath) + folderName);
                if (!IsInFolder(Manager.MapPath(Manager.GetImagePath(skinPath)), folder))
                {
                    return table;
                }
                if (!Directory.Exists(folder))
                {
                    return table;
                }

                string[] files = Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly);
                for (int f = 0; f < files.Length; f++)
                {
                    DataRow row = table.NewRow();
                    row["P1810_22_237"] = Path.GetFileName(files[f]);
                    table.Rows.Add(row);
                }

                return table;
            }

            public DataTable ListFolder(string skinPath)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFolder", Guid.Empty);
                }

                DataTable table = new DataTable();

                table.Columns.Add("P1810_22_238", typeof(string));

                string root = Manager.MapPath(Manager.GetImagePath(skinPath));
                if (!Directory.Exists(root))
                {
                    return table;
                }

                // Walks the whole tree below the image root, so nested folders appear too, each as
                // its path below the root with backslashes turned into '/'.
                string[] folders = Directory.GetDirectories(root, "*", SearchOption.AllDirectories);
                foreach (string folder in folders)
                {
                    string folderName = folder.Substring(root.Length).Replace('\\', '/');

                    DataRow row = table.NewRow();
                    row["P1810_22_238"] = folderName;
                    table.Rows.Add(row);
                }

                return table;
            }

            public void DeleteFile(string skinPath, string folderName, string fileName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFile", Guid.Empty);
                }

                // folderName and fileName are joined with '/', and containment is tested against
                // the image root as a whole rather than against folderName.
                string file = Manager.MapPath(Manager.GetImagePath(skinPath) + folderName + "/" + fileName);
                if (!IsInFolder(Manager.MapPath(Manager.GetImagePath(skinPath)), file))
                {
                    return;
                }
                if (!File.Exists(file))
                {
                    return;
                }
                File.Delete(file);
            }

            public void DeleteFolder(string skinPath, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFolder", Guid.Empty);
                }

                // Out-of-root and missing folders return silently; otherwise the folder goes to
                // Manager.DeleteFolder.
                string folder = Manager.MapPath(Manager.GetImagePath(skinPath) + folderName);
                if (!IsInFolder(Manager.MapPath(Manager.GetImagePath(skinPath)), folder))
                {
                    return;
                }
                if (!Directory.Exists(folder))
                {
                    return;
                }
                Manager.DeleteFolder(folder, true);
            }

            public void AddFolder(string skinPath, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("AddFolder", Guid.Empty);
                }

                string folder = Manager.MapPath(Manager.GetImagePath(skinPath) + folderName);
                // Unlike the delete methods, a folder name that escapes the image root throws
                // lang_header_param instead of returning silently. Names with several segments
                // such as a/b are accepted and handed to MakeSureFolderExist.
                if (!IsInFolder(Manager.MapPath(Manager.GetImagePath(skinPath)), folder))
                {
                    throw new Exception("lang_header_param");
                }
                Manager.MakeSureFolderExist(folder);
            }

            public void Upload(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("Upload", Guid.Empty);
                }

                // Only the call with isLast false does work here, turning the client file name in
                // uploadFile into a full physical path; the call with isLast true does nothing
                // beyond the rights check.
                if (!isLast)
                {
                    HttpRequest request = HttpContext.Current.Request;
                    string folderName = request.QueryString["FolderName"];
                    // The target is the skin folder plus FolderName, resolved through GetSkinPath
                    // rather than the image root used by the other methods.
                    string skinFolder = Manager.MapPath(Manager.GetSkinPath(request.QueryString["SkinPath"]));
                    string image = skinFolder
                                    + folderName + "/";

                    // When UploadFileNameBySystem is true, the name becomes the current time
                    // formatted yyyyMMddHHmmss plus the original extension, so a .png upload gets
                    // a 14-digit name ending in .png. A missing flag converts to false and keeps
                    // the client's name.
                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    {
                        uploadFile = image + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    }
                    else
                    {
                        uploadFile = image + uploadFile;
                    }

                    // Whichever way it was named, the final path must stay inside the skin folder,
                    // or the upload is refused with an exception.
                    if (!IsInFolder(skinFolder, uploadFile))
                    {
                        throw new Exception("lang_header_param");
                    }
                }
            }

            /// <summary>
            /// This explicit IObject implementation exposes the inherited Manager used for every
            /// path lookup above.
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
