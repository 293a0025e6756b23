/*
 * Business layer for instance records. ExecuteService reads the Operation query parameter, copies
 * the posted fields into dictionaries keyed by column name, and calls Add, Modify, Delete, Move or
 * List. Each of these runs ValidateRight when CheckRight is set, then uses the typed Dal cast from
 * DalBase. Add, Modify and Delete call Dal.EndWork after writing, then refresh the Manager's
 * instance and channel caches. Add also copies the owning module's data folder into the new
 * instance's data folder and copies its DLLs into the web bin folder. Delete removes the
 * instance's data folder before it deletes the row.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.IO;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
    public class Instance : DbObjectBase, IInstance
    {
        public Instance(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Casts the untyped DalBase to the instance Dal interface; if the base holds another Dal
        /// type, the cast throws InvalidCastException.
        /// </summary>
        private CalbeRio.SystemModule.Dal.IInstance Dal
        {
            get { return (CalbeRio.SystemModule.Dal.IInstance)this.DalBase; }
        }

        /// <summary>
        /// Explicit interface member that forwards to the base Manager, so setting it through
        /// IObject replaces the Manager every method below uses.
        /// </summary>
        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object obj = null;
            // A missing or unrecognised Operation falls through to the final exception with the
            // "lang_header_param" key instead of returning null.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")  //添加实例数据返回ID
            {
                // Only posted fields become keys, so an absent field leaves its key out. Add needs
                // the ModuleID key and throws KeyNotFoundException without it.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["ModuleID"];
                if (val != null)
                    item["P1810_3_57"] = val;
                val = context.Request.Form["Name"];
                // The name column depends on the language: Lang is appended to the key, so with
                // Lang "en" the value goes under P1810_3_58en.
                if (val != null)
                    item["P1810_3_58" + this.Lang] = val;
                val = context.Request.Form["DatabaseProvider"];
                if (val != null)
                    item["P1810_3_60"] = val;
                val = context.Request.Form["ConnectionString"];
                if (val != null)
                    item["P1810_3_61"] = val;
                val = context.Request.Form["IsMultiUser"];
                if (val != null)
                    item["P1810_3_452"] = val;
                obj = Add(item);
            }
            else if (operation == "Modify")   //修改数据,需要参数为 ?Operation=Modify&ID=
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException for text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Unlike Add, no ModuleID or GUID is collected, so the service cannot change which
                // module an instance belongs to.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = null;
                val = context.Request.Form["Name"];
                if (val != null)
                    changes["P1810_3_58" + this.Lang] = val;
                val = context.Request.Form["DatabaseProvider"];
                if (val != null)
                    changes["P1810_3_60"] = val;
                val = context.Request.Form["ConnectionString"];
                if (val != null)
                    changes["P1810_3_61"] = val;
                val = context.Request.Form["IsMultiUser"];
                if (val != null)
                    changes["P1810_3_452"] = val;
                Modify(id, changes);
            }
            else if (operation == "Delete")  //删除数据,需要参数为  ?Operation=Delete&ID=
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Move")   //移动数据,需要参数为 ?Operation＝Move&From=&To=
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")  //列出数据,返回Datatable, 可选参数为?Operation=List&Page=&PageSize=&Condition=&Sort=
            {
                string param = null;
                // Page and PageSize default to -1 when absent and reach the Dal unchanged;
                // Condition and Sort may be null.
                int page = -1;
                param = context.Request.QueryString["Page"];
                if (param != null)
                    page = Convert.ToInt32(param);
                int pageSize = -1;
                param = context.Request.QueryString["PageSize"];
                if (param != null)
                    pageSize = Convert.ToInt32(param);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                obj = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            // Only Add (the new GUID) and List (a DataTable) return a value; the other operations
            // return null.
            return obj;
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 实例信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            // The rights check needs the record's GUID, so the inner ID is resolved first; the
            // lookup is skipped when CheckRight is false.
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// 添加一个实例
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // The instance GUID is generated when missing or empty and kept when it is already a
            // Guid. Otherwise it is parsed from text, which throws FormatException for bad input.
            if (!item.ContainsKey("P1810_3_55") || item["P1810_3_55"].ToString() == String.Empty)
                item["P1810_3_55"] = Guid.NewGuid();
            else if (!(item["P1810_3_55"] is Guid))
                item["P1810_3_55"] = new Guid(item["P1810_3_55"].ToString());

            // ModuleID is turned into a Guid, so the comparison below and the channel filter both
            // use its standard text form.
            item["P1810_3_57"] = new Guid(item["P1810_3_57"].ToString());

            // One specific module ID is refused with the "lang_cant_create_system_instance" key
            // before anything is written.
            if (Equals(item["P1810_3_57"], new Guid("{60E576FB-24BF-4CFA-8756-F69D4C13FE46}")))
                throw new Exception("lang_cant_create_system_instance");

            // An empty provider or connection string becomes DBNull, so the column is stored as
            // null rather than empty text. Modify applies the same rule.
            if (item.ContainsKey("P1810_3_60"))
            {
                string strDatabaseProvider = Convert.ToString(item["P1810_3_60"]);
                if (String.IsNullOrEmpty(strDatabaseProvider))
                    item["P1810_3_60"] = DBNull.Value;
            }
            if (item.ContainsKey("P1810_3_61"))
            {
                string strConnectionString = Convert.ToString(item["P1810_3_61"]);
                if (String.IsNullOrEmpty(strConnectionString))
                    item["P1810_3_61"] = DBNull.Value;
            }
            this.Dal.Add(item);
            this.Dal.EndWork();

            // The caches are refreshed after the Dal write and EndWork, so the Channels lookup
            // below queries the refreshed table.
            this.Manager.UpdateInstances();
            this.Manager.UpdateChannels();

            //生成实例数据库与文件，从模块拷贝过去
            DataRow[] modRows = this.Manager.Channels.Select("P1810_5_110='" + item["P1810_3_57"] + "'");
            // The channel row is found by a filter such as P1810_5_110='<module guid>'. If no row
            // matches, no files are copied.
            if (modRows.Length > 0)
            {
                string srcPath = this.Manager.MapPath(this.Manager.GetModulePath(modRows[0]["P1810_5_116"].ToString()));
                string srcData = srcPath + "data";
                if (Directory.Exists(srcData))
                {
                    // The destination data folder comes from the new instance GUID and is created
                    // first, because CopyDirectorysAndFiles writes into it directly.
                    string destData = this.Manager.MapPath(this.Manager.GetDataPath(item["P1810_3_55"], null));
                    if (!Directory.Exists(destData))
                    {
                        this.Manager.MakeSureFolderExist(destData);
                    }

                    this.CopyDirectorysAndFiles(srcData, destData);
                }
                string srcBin = srcPath + "bin";
                if (Directory.Exists(srcBin))
                {
                    string destBin = this.Manager.MapPath(this.Manager.GetWebPath() + "bin");
                    // Only top-level DLLs are copied. fStr keeps the separator that follows
                    // srcBin, so destBin + fStr is the matching path in the web bin folder.
                    string[] files = Directory.GetFiles(srcBin, "*.dll", SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        string fStr = file.Substring(srcBin.Length);
                        // A DLL that already exists in bin is left in place, so adding a second
                        // instance of the same module neither fails nor overwrites it.
                        if (!File.Exists(destBin + fStr))
                        {
                            File.Copy(file, destBin + fStr);
                        }
                    }
                }

            }
            return (Guid)item["P1810_3_55"];
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="id"></param>
        /// <param name="changes"></param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1810_3_60"))
            {
                string strDatabaseProvider = Convert.ToString(changes["P1810_3_60"]);
                if (String.IsNullOrEmpty(strDatabaseProvider))
                    changes["P1810_3_60"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1810_3_61"))
            {
                string strConnectionString = Convert.ToString(changes["P1810_3_61"]);
                if (String.IsNullOrEmpty(strConnectionString))
                    changes["P1810_3_61"] = DBNull.Value;
            }
            this.Dal.Modify(id, changes);
            this.Dal.EndWork();

            this.Manager.UpdateInstances();
            this.Manager.UpdateChannels();
        }

        /// <summary>
        /// 删除一个实例
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // The data folder is deleted recursively before the record, so if the folder delete
            // throws, the record stays in place.
            string dataPath = this.Manager.MapPath(this.Manager.GetDataPath(id, null));
            if (Directory.Exists(dataPath))
            {
                this.Manager.DeleteFolder(dataPath, true);
            }
            this.Dal.Delete(id);
            this.Dal.EndWork();
            this.Manager.UpdateInstances();
            this.Manager.UpdateChannels();
        }

        /// <summary>
        /// 移动一个实例
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void Move(int from, int to)
        {
            // Move is checked against Guid.Empty rather than a record GUID, and the Dal receives
            // the raw From and To values.
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
        }

        /// <summary>
        /// 列出实例数据
        /// </summary>
        /// <param name="page">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Copies a directory tree recursively. Both paths get a trailing backslash so
        /// Substring(src.Length) gives the relative name: for src "m\data\" the file "m\data\a.txt"
        /// goes to dest + "a.txt". File.Copy throws IOException if the target file exists, and
        /// missing subfolders are created through Manager before recursing.
        /// </summary>
        public void CopyDirectorysAndFiles(string src, string dest)
        {
            if (!src.EndsWith("\\"))
                src += "\\";
            if (!dest.EndsWith("\\"))
                dest += "\\";
            string[] files = Directory.GetFiles(src, "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                File.Copy(file, dest + file.Substring(src.Length));
            }
            string[] dirs = Directory.GetDirectories(src, "*", SearchOption.TopDirectoryOnly);
            foreach (string dir in dirs)
            {
                string desdir = dest + dir.Substring(src.Length);
                if (!Directory.Exists(desdir))
                {
                    this.Manager.MakeSureFolderExist(desdir);
                }
                this.CopyDirectorysAndFiles(dir, desdir);
            }
        }
    }
}
