using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.OleDb
{
    public class Utility : OleDbBase, Dal.IUtility
    {
        #region IUtility Member

        public void BackupDb(string name)
        {
            string privdatapath = Manager.MapPath(Manager.GetDataPath(null, null));

            string path = GetBackupPath(privdatapath, name);

            // Any earlier backup under the same name is removed so it holds only this copy.
            if (Directory.Exists(path))
            {
                Manager.DeleteFolder(path, true);
            }

            Manager.MakeSureFolderExist(path);

            File.Copy(privdatapath + "system.config", path + "\\system.config");

        }

        public void RestoreDb(string name)
        {
            string privdatapath = Manager.MapPath(Manager.GetDataPath(null, null));

            string path = GetBackupPath(privdatapath, name);

            if (!Directory.Exists(path))
            {
                throw new Exception("lang_backup_directory_not_exist");
            }

            File.Copy(path + "\\system.config", privdatapath + "system.config", true);
        }

        private static string GetBackupPath(string privdatapath, string name)
        {
            string baseDir = privdatapath + "backup\\";
            string path = baseDir + name;

            // Both paths are normalised and given one trailing separator so a name like "..\x" or
            // an absolute path that resolves outside backup\ fails the prefix test, and a sibling
            // such as "backup2" cannot match "backup\".
            string fullBase = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + "\\";
            string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + "\\";

            // The length check rejects an empty or "." name, which would resolve to the backup
            // folder itself and let a backup delete the whole folder.
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= fullBase.Length)
            {
                throw new Exception("lang_backup_directory_not_exist");
            }

            return path;
        }

        public void CompactDb()
        {
            // The open connection is ended first because Jet needs exclusive access to the file it
            // compacts.
            EndWork();

            object dbEngine = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));

            string old = Manager.MapPath(Manager.GetDataPath(null, null) + "system.config");
            string tmp = Manager.MapPath(Manager.GetDataPath(null, null) + "temp.mdb");

            string connstr = Manager.GetConnectionString(0, null);

            // The target string is the same connection with the file name swapped, so it only
            // works while the connection string names "system.config"; Engine Type 5 writes the
            // Jet 4.0 format.
            object[] objArgs = new object[2] { connstr, connstr.Replace("system.config", "temp.mdb") + ";Jet OLEDB:Engine Type=5" };
            dbEngine.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, dbEngine, objArgs);
            // The original is removed only after CompactDatabase returns, so a failed compact
            // leaves the old file in place.
            File.Delete(old);
            File.Move(tmp, old);

            Marshal.ReleaseComObject(dbEngine);
            dbEngine = null;
        }

        #endregion

        #region IDalBase Member

        IManager IDalBase.Manager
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

        string IDalBase.Lang
        {
            get
            {
                return this.Lang;
            }
            set
            {
                this.Lang = value;
            }
        }

        bool IDalBase.CheckRight
        {
            get
            {
                return this.CheckRight;
            }
            set
            {
                this.CheckRight = value;
            }
        }

        #endregion

    }
}
