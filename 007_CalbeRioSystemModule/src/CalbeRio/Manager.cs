/*
 * Central application object. It keeps the site settings and cached system tables, builds virtual
 * and physical paths, creates business objects by reflection, manages the session user, and
 * answers permission questions. The cached tables are loaded through CreateObject with instance 0,
 * which maps to instance 1 and the CalbeRio.SystemModule namespace. The Update methods replace
 * those tables whole, while Objects and Properties reload themselves whenever a module.config file
 * changes. InitSystem fixes the start-up order: settings and modules first, Setup if the database
 * file is missing, then languages, instances and channels, because the channel table is built from
 * the instance table. Current points to the most recently constructed Manager, for code running
 * without an HTTP context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using CalbeRio.SystemModule;

namespace CalbeRio
{
    #region CalbeRio.Manager
    /// <summary>
    /// 系统管理器：路径、对象创建、缓存的系统表、用户和权限
    /// </summary>
    public class Manager : IManager
    {
        /// <summary>系统实例（也是系统模块）的ID</summary>
        public static readonly Guid SystemID = new Guid("60E576FB-24BF-4CFA-8756-F69D4C13FE46");

        /// <summary>当前应用程序的管理器（无HTTP上下文的线程使用）</summary>
        public static Manager Current;

        /// <summary>
        /// _root is the physical application folder; _webPath is the virtual root and always ends
        /// with "/".
        /// </summary>
        private readonly string _root;
        private readonly string _webPath;
        private Dictionary<string, string> _site;
        /// <summary>
        /// Concatenated path, write time and length of every module.config; CheckModules compares
        /// it to detect changes.
        /// </summary>
        private string _modulesStamp;
        /// <summary>
        /// Each Update method replaces its table reference whole. Readers that already hold the old
        /// table keep using it.
        /// </summary>
        private DataTable _instances, _channels, _languages, _pages, _objects, _properties, _roles, _privileges, _permissions, _extraInstances, _rewrites;

        public Manager()
        {
            _root = HttpRuntime.AppDomainAppPath;
            // "/app" becomes "/app/"; "/" or null becomes "/", because the trailing slash is
            // trimmed before one is appended.
            _webPath = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/";
            // Each new Manager overwrites Current.
            Current = this;
        }

        #region 路径
        /// <summary>
        /// Paths resolve as follows: empty gives the root, a physical path under the root is
        /// returned unchanged, and "~/" or web-root prefixes are cut off. For example, with
        /// _webPath "/app/", "/app/a/b.txt" becomes root + "a\b.txt" on Windows. Any other leading
        /// "/" is simply trimmed.
        /// </summary>
        public string MapPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return _root;
            }
            if (path.StartsWith(_root))
            {
                return path;
            }
            if (path.StartsWith("~/"))
            {
                path = path.Substring(2);
            }
            else if (path.StartsWith(_webPath))
            {
                path = path.Substring(_webPath.Length);
            }
            return Path.Combine(_root, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public string GetWebPath() { return _webPath; }
        /// <summary>
        /// Reading Site loads the global settings on first use, so these path helpers never see a
        /// null dictionary.
        /// </summary>
        public string GetCachePath() { return _webPath + Site["P1810_1_27"] + "/"; }
        public string GetCommonPath() { return _webPath + Site["P1810_1_35"] + "/"; }
        public string GetSkinPath(string skinPath) { return GetTemplatePath(skinPath); }
        public string GetSkinPath(DataRow channel) { return GetSkinPath(channel["P1810_9_144"].ToString()); }
        public string GetCssPath(string skinPath) { return GetSkinPath(skinPath) + "css/"; }
        public string GetImagePath(string skinPath) { return GetSkinPath(skinPath) + "image/"; }
        public string GetJsPath(string templatePath) { return GetTemplatePath(templatePath) + "js/"; }

        public string GetTemplatePath(string templatePath)
        {
            // A null template path counts as empty and its leading "/" is removed; with _webPath
            // "/" and setting "T", "/a/" gives "/T/a/".
            return _webPath + Site["P1810_1_26"] + "/" + (templatePath ?? "").TrimStart('/');
        }

        public string GetCachedTemplatePath(string templatePath, string langAb, bool isDebug)
        {
            // Layout: cache folder, then "template/", then "debug/" if requested, then the
            // template path, then a language folder if one is given.
            return GetCachePath() + "template/" + (isDebug ? "debug/" : "") + (templatePath ?? "").TrimStart('/') + (String.IsNullOrEmpty(langAb) ? "" : langAb + "/");
        }

        public string GetModulePath(string ns)
        {
            return _webPath + Site["P1810_1_28"] + "/" + (String.IsNullOrEmpty(ns) ? "" : ns + "/");
        }

        /// <summary>
        /// 实例（InnerID或ID）和语言的数据目录；实例0为系统实例
        /// </summary>
        public string GetDataPath(object instanceID, string lang)
        {
            // A Guid or GUID text is used as given. A numeric inner id is looked up in Instances,
            // and 0, an unknown id, or tables not yet loaded all fall back to SystemID. Text that
            // is neither a GUID nor a number makes Convert.ToInt32 throw.
            string path = _webPath + Site["P1810_1_25"] + "/";
            if (instanceID != null && instanceID.ToString() != "")
            {
                Guid id;
                if (!Guid.TryParse(instanceID.ToString(), out id))
                {
                    int innerID = Convert.ToInt32(instanceID);
                    DataRow[] rows = Instances == null ? new DataRow[0] : Instances.Select("P1810_3_56=" + innerID);
                    id = innerID == 0 || rows.Length == 0 ? SystemID : (Guid)rows[0]["P1810_3_55"];
                }
                path += id.ToString() + "/";
            }
            return String.IsNullOrEmpty(lang) ? path : path + lang + "/";
        }

        public string GetUserDataPath(object userID, object instanceID, object subInstanceID)
        {
            // A null sub-instance omits the last folder level.
            return _webPath + Site["P1810_1_471"] + "/" + userID + "/" + instanceID + "/" + (subInstanceID == null ? "" : subInstanceID + "/");
        }

        /// <summary>
        /// 与请求路径最匹配的频道
        /// </summary>
        public DataRow GetChannel(string path)
        {
            DataRow result = null;
            // Only joined rows where P1810_9_140 is set are considered. The longest
            // case-insensitive prefix wins: "/news/a" against channel paths "/" and "/news/" picks
            // "/news/".
            foreach (DataRow row in Channels.Select("P1810_9_140 IS NOT NULL"))
            {
                string channelPath = row["P1810_9_146"].ToString();
                if (path.StartsWith(channelPath, StringComparison.OrdinalIgnoreCase) && (result == null || channelPath.Length > result["P1810_9_146"].ToString().Length))
                {
                    result = row;
                }
            }
            if (result == null)
            {
                // With no prefix match, the first channel of instance 1 is used, or null if that
                // instance has no channel.
                DataRow[] rows = Channels.Select("P1810_9_140 IS NOT NULL AND P1810_3_56=1");
                result = rows.Length > 0 ? rows[0] : null;
            }
            return result;
        }

        public string GetPathInChannel(DataRow channel, string pathInTemplate)
        {
            // Uses the channel's own P1810_9_143 as the template path to strip.
            return GetPathInChannel(channel, pathInTemplate, channel["P1810_9_143"].ToString());
        }

        /// <summary>
        /// 模板中的页面在频道中的路径（模板页面去掉.aspx，加频道的扩展名）
        /// </summary>
        public string GetPathInChannel(DataRow channel, string pathInTemplate, string templatePath)
        {
            if (String.IsNullOrEmpty(pathInTemplate))
            {
                return "";
            }
            // With template path "t/" and channel value ".html", "/t/list.aspx" becomes
            // "list.html". The template path is compared as given, without trimming.
            string path = pathInTemplate.TrimStart('/');
            if (path.StartsWith(templatePath ?? ""))
            {
                path = path.Substring((templatePath ?? "").Length);
            }
            path = Regex.Replace(path, @"\.aspx$", "");
            return path + channel["P1810_9_381"];
        }
        #endregion

        #region 对象
        public IObject CreateObject(string objectName, int instanceID, string lang)
        {
            return CreateObject(objectName, instanceID, lang, true, null);
        }

        public IObject CreateObject(string objectName, int instanceID, string lang, bool checkRight)
        {
            return CreateObject(objectName, instanceID, lang, checkRight, null);
        }

        /// <summary>
        /// 在实例的模块中创建对象：{模块}.Bll.{对象路径}；实例0即系统实例
        /// </summary>
        public IObject CreateObject(string objectName, int instanceID, string lang, bool checkRight, string database)
        {
            // 0 and 1 both mean the system instance, whose objects live in CalbeRio.SystemModule.
            if (instanceID == 0)
            {
                instanceID = 1;
            }
            string ns = "CalbeRio.SystemModule";
            if (instanceID != 1)
            {
                // Other instances take their namespace from P1810_5_116, which UpdateInstances
                // joins in, so Instances must be loaded first.
                DataRow[] rows = Instances.Select("P1810_3_56=" + instanceID);
                if (rows.Length == 0)
                {
                    throw new Exception("lang_instance_not_exist");
                }
                ns = rows[0]["P1810_5_116"].ToString();
            }
            // Dots become '+', the CLR separator for nested types: "Module.Object" is looked up as
            // "…Bll.Module+Object", and only in this class's own assembly.
            Type type = GetType().Assembly.GetType(ns + ".Bll." + objectName.Replace('.', '+'));
            if (type == null)
            {
                throw new Exception("lang_object_not_exist");
            }
            // The type needs a public (int, string, bool, string) constructor, as Position has.
            // Manager is assigned only after construction, so constructors cannot use it.
            IObject obj = (IObject)Activator.CreateInstance(type, instanceID, lang, checkRight, database);
            obj.Manager = this;
            return obj;
        }
        #endregion

        #region 缓存的系统表
        public DataTable Instances { get { return _instances; } }
        public DataTable Channels { get { return _channels; } }
        public DataTable Languages { get { return _languages; } }
        public DataTable Pages { get { return _pages; } }
        /// <summary>
        /// Each read of Objects or Properties scans the modules folder through CheckModules, so
        /// their contents are always current with module.config files.
        /// </summary>
        public DataTable Objects { get { CheckModules(); return _objects; } }
        public DataTable Properties { get { CheckModules(); return _properties; } }
        public DataTable Roles { get { return _roles; } }

        /// <summary>重写规则（calberio.aspx?/路径使用）</summary>
        public DataTable Rewrites { get { return _rewrites; } }

        public Dictionary<string, string> Site
        {
            get
            {
                if (_site == null)
                {
                    // Works before Instances is loaded, because CreateObject skips the instance
                    // lookup for instance 0.
                    UpdateSite("Global", null);
                }
                return _site;
            }
        }

        public void UpdateSite(string type, string lang)
        {
            // "Global" always reloads the settings; any other type loads them only if nothing is
            // loaded yet.
            if (type != "Global" && _site != null)
            {
                return;
            }
            using (IInstanceConfig config = (IInstanceConfig)CreateObject("InstanceConfig", 0, lang, false))
            {
                _site = config.GetGlobalSettings();
            }
        }

        private DataTable List(string objectName, string lang)
        {
            using (IDbObject obj = (IDbObject)CreateObject(objectName, 0, lang, false))
            {
                // Lists every row (-1, -1) with no condition or sort, and rights are not checked.
                return obj.List(-1, -1, null, null);
            }
        }

        /// <summary>
        /// 模块的module.config改过（增删或改写）时重读对象和属性
        /// </summary>
        private void CheckModules()
        {
            StringBuilder stamp = new StringBuilder();
            // File paths are part of the stamp, so adding, removing or rewriting any module.config
            // changes it.
            foreach (string file in Directory.GetFiles(MapPath(GetModulePath(null)), "module.config", SearchOption.AllDirectories))
            {
                stamp.Append(file).Append(File.GetLastWriteTimeUtc(file).Ticks).Append(new FileInfo(file).Length);
            }
            // The first call always loads, because _modulesStamp starts null and even an empty
            // stamp differs from null.
            if (stamp.ToString() != _modulesStamp)
            {
                _modulesStamp = stamp.ToString();
                UpdateModules();
            }
        }

        /// <summary>
        /// 所有模块的对象（加FullName：从根对象起的名称路径）和属性
        /// </summary>
        private void UpdateModules()
        {
            DataTable objects;
            using (SystemModule.Module.IObject obj = (SystemModule.Module.IObject)CreateObject("Module.Object", 0, null, false))
            {
                objects = obj.List(-1, -1, (Dictionary<string, object>)null, null);
            }
            objects.Columns.Add("FullName", typeof(string));
            foreach (DataRow row in objects.Rows)
            {
                string fullName = row["P1810_6_106"].ToString();
                DataRow tempRow = row;
                // Walks up parents until P1810_6_104 is Guid.Empty. A child "Property" under
                // "Object" under root "Module" gets FullName "Module.Object.Property". Index [0]
                // requires every parent row to exist.
                while (!Object.Equals(tempRow["P1810_6_104"], Guid.Empty))
                {
                    tempRow = objects.Select("P1810_6_102='" + tempRow["P1810_6_104"] + "'")[0];
                    fullName = tempRow["P1810_6_106"] + "." + fullName;
                }
                row["FullName"] = fullName;
            }
            using (SystemModule.Module.Object.IProperty obj = (SystemModule.Module.Object.IProperty)CreateObject("Module.Object.Property", 0, null, false))
            {
                _properties = obj.List(-1, -1, (Dictionary<string, object>)null, null);
            }
            // Assigned last, so readers see either the previous table or one whose FullName column
            // is complete.
            _objects = objects;
        }

        public void UpdateLanguages() { _languages = List("Language", ""); }
        public void UpdateRoles() { _roles = List("Role", ""); }
        public void UpdatePrivileges() { _privileges = List("Privilege", null); }
        public void UpdatePermissions() { _permissions = List("Permission", null); }
        public void UpdateExtraInstances() { _extraInstances = List("Channel.ExtraInstance", ""); }
        public void UpdateRewrite() { _rewrites = List("Rewrite", ""); }

        public void UpdatePages()
        {
            using (SystemModule.Template.IPage pages = (SystemModule.Template.IPage)CreateObject("Template.Page", 0, null, false))
            {
                _pages = pages.List(-1, -1, (Dictionary<string, object>)null, null);
            }
        }

        /// <summary>
        /// 实例表，连接模块的命名空间
        /// </summary>
        public void UpdateInstances()
        {
            // Instance rows are joined to modules on P1810_3_57 = P1810_5_110; rows with no match
            // keep DBNull in both added columns.
            DataTable instances = List("Instance", "");
            DataTable modules;
            using (IModule module = (IModule)CreateObject("Module", 0, null, false))
            {
                modules = module.List(-1, -1, (string)null, (string)null);
            }
            instances.Columns.Add("P1810_5_110", typeof(Guid));
            instances.Columns.Add("P1810_5_116", typeof(string));
            foreach (DataRow row in instances.Rows)
            {
                DataRow[] rows = modules.Select("P1810_5_110='" + row["P1810_3_57"] + "'");
                if (rows.Length > 0)
                {
                    row["P1810_5_110"] = rows[0]["P1810_5_110"];
                    // P1810_5_116 is the namespace that CreateObject and HasRight later read from
                    // Instances.
                    row["P1810_5_116"] = rows[0]["P1810_5_116"];
                }
            }
            _instances = instances;
        }

        /// <summary>
        /// 频道表：实例左连接频道，加模块和模板是否后台
        /// </summary>
        public void UpdateChannels()
        {
            // Depends on Instances, so UpdateInstances must run first.
            DataTable channels = List("Channel", "");
            DataTable templates;
            using (ITemplate template = (ITemplate)CreateObject("Template", 0, null, false))
            {
                templates = template.List(-1, -1, (Dictionary<string, object>)null, null);
            }
            // The result has the channel columns plus any instance columns not already present,
            // and one template column.
            DataTable result = channels.Clone();
            foreach (DataColumn column in Instances.Columns)
            {
                if (!result.Columns.Contains(column.ColumnName))
                {
                    result.Columns.Add(column.ColumnName, column.DataType);
                }
            }
            result.Columns.Add("P1810_11_418", typeof(bool));
            foreach (DataRow instance in Instances.Rows)
            {
                DataRow[] rows = channels.Select("P1810_9_142='" + instance["P1810_3_55"] + "'");
                // One row per instance–channel pair. An instance with two channels adds two rows;
                // an instance with none adds one row whose channel columns, P1810_9_140 included,
                // stay null.
                foreach (DataRow channel in rows.Length == 0 ? new DataRow[] { null } : rows)
                {
                    DataRow row = result.NewRow();
                    foreach (DataColumn column in Instances.Columns)
                    {
                        row[column.ColumnName] = instance[column];
                    }
                    if (channel != null)
                    {
                        foreach (DataColumn column in channels.Columns)
                        {
                            // Channel values are copied after instance values, so a channel column
                            // overwrites any instance column of the same name.
                            row[column.ColumnName] = channel[column];
                        }
                        DataRow[] template = templates == null ? new DataRow[0] : templates.Select("P1810_11_186='" + channel["P1810_9_143"].ToString().Replace("'", "''") + "'");
                        // True only if a template whose P1810_11_186 equals the channel's template
                        // path has P1810_11_418 set; channel-less rows keep DBNull.
                        row["P1810_11_418"] = template.Length > 0 && (bool)template[0]["P1810_11_418"];
                    }
                    result.Rows.Add(row);
                }
            }
            _channels = result;
        }

        public void UpdateTask()
        {
            using (ITask task = (ITask)CreateObject("Task", 0, null, false))
            {
                // The task object is disposed right after StartExecute returns.
                task.StartExecute();
            }
        }

        public DataRow GetExtraInstance(DataRow channel, string mark)
        {
            // Returns null until UpdateExtraInstances has run. Otherwise the first extra-instance
            // row for the channel with a matching mark decides which instance row is returned.
            if (_extraInstances == null)
            {
                return null;
            }
            foreach (DataRow row in _extraInstances.Select("P1810_10_136='" + channel["P1810_9_140"] + "'"))
            {
                if (row["P1810_10_139"].ToString() == mark)
                {
                    DataRow[] rows = Instances.Select("P1810_3_55='" + row["P1810_10_137"] + "'");
                    return rows.Length > 0 ? rows[0] : null;
                }
            }
            return null;
        }

        public void ClearAllCache()
        {
            string path = MapPath(GetCachePath());
            if (Directory.Exists(path))
            {
                // Only files are deleted; the folder tree under the cache path stays.
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 读入系统；第一次启动时创建系统数据库并按setup.config写入初始记录
        /// </summary>
        public void InitSystem()
        {
            // Settings come first because GetConnectionString and every path helper read Site.
            UpdateSite("Global", null);
            UpdateModules();
            string file = GetConnectionString(0, null);
            // The Data Source value is taken as the database file path, e.g. "…;Data
            // Source=C:\d\sys.mdb" gives "C:\d\sys.mdb". Without a Data Source the path is empty,
            // File.Exists is false, and Setup runs.
            file = Regex.Match(file, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (!File.Exists(file))
            {
                Setup(file);
            }
            UpdateLanguages();
            // Instances must be reloaded before channels, because UpdateChannels builds its rows
            // from Instances.
            UpdateInstances();
            UpdateChannels();
            UpdateRoles();
            UpdatePrivileges();
            UpdatePermissions();
            UpdateExtraInstances();
            UpdateRewrite();
            UpdatePages();
            UpdateTask();
        }

        private void Setup(string file)
        {
            XmlDocument setup = new XmlDocument();
            // setup.config is read from the web root; only the first Language element is used.
            setup.Load(MapPath(_webPath + "setup.config"));
            XmlElement language = (XmlElement)setup.SelectSingleNode("//Language");
            string ab = language.GetAttribute("Ab");

            // 系统表要先有语言才能建多语言列
            _languages = new DataTable();
            _languages.Columns.Add("P1810_4_64", typeof(int));
            _languages.Columns.Add("P1810_4_65", typeof(string));
            _languages.Rows.Add(1, ab);
            // The folder must exist before the empty database file can be written.
            MakeSureFolderExist(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[0]);
            SystemModule.OleDb.Instance instance = new SystemModule.OleDb.Instance();
            instance.Manager = this;
            instance.BeginWork(1, ab, false, null);
            instance.CreateInstance("CalbeRio.SystemModule", 1, GetConnectionString(0, null));

            // 第一种语言的列已随表建好，所以不经Language.Add（它会再加列）
            SystemModule.OleDb.Language dal = new SystemModule.OleDb.Language();
            dal.Manager = this;
            dal.BeginWork(1, ab, false, null);
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1810_4_63"] = Guid.NewGuid();
            // The name column carries the language suffix, as per-language keys do in the business
            // objects.
            item["P1810_4_66" + ab] = language.GetAttribute("Name");
            item["P1810_4_65"] = ab;
            item["P1810_4_67"] = language.GetAttribute("Direction");
            dal.Add(item);
            dal.EndWork();
            UpdateLanguages();
            // 系统实例：先不带模块加入（带模块时会再建一次表），再设模块
            Dictionary<string, object> system = new Dictionary<string, object>();
            system["P1810_3_55"] = SystemID;
            system["P1810_3_57"] = DBNull.Value;
            system["P1810_3_58"] = "System";
            system["P1810_3_452"] = false;
            instance.Add(system);
            system = new Dictionary<string, object>();
            system["P1810_3_57"] = SystemID;
            // Targets inner id 1, the id that CreateObject and GetDataPath treat as the system
            // instance.
            instance.Modify(1, system);
            instance.EndWork();
            UpdateInstances();
            // Reloads both tables so the following Add calls can resolve the system instance.
            UpdateChannels();

            XmlElement channel = (XmlElement)setup.SelectSingleNode("//Channel");
            Dictionary<string, object> item2 = new Dictionary<string, object>();
            item2["P1810_9_151"] = channel.GetAttribute("Name");
            item2["P1810_9_142"] = SystemID;
            item2["P1810_9_143"] = channel.GetAttribute("TemplatePath");
            item2["P1810_9_144"] = channel.GetAttribute("SkinPath");
            item2["P1810_9_145"] = ab;
            item2["P1810_9_146"] = channel.GetAttribute("Path");
            // Goes through CreateObject with instance 0 and rights unchecked, like every Add in
            // Setup.
            Add("Channel", item2, ab);

            XmlElement admin = (XmlElement)setup.SelectSingleNode("//Admin");
            Dictionary<string, object> item3 = new Dictionary<string, object>();
            item3["P1810_27_283"] = admin.GetAttribute("Name");
            item3["P1810_27_284"] = admin.GetAttribute("Password");
            item3["P1810_27_288"] = admin.GetAttribute("Email");
            item3["P1810_27_289"] = DateTime.Now;
            Add("Admin", item3, ab);

            DataTable modules;
            using (IModule module = (IModule)CreateObject("Module", 0, ab, false))
            {
                modules = module.List(-1, -1, (string)null, (string)null);
            }
            foreach (XmlElement other in setup.SelectNodes("//Instance"))
            {
                Dictionary<string, object> item4 = new Dictionary<string, object>();
                // The Module attribute must match a module namespace exactly, or index [0] throws.
                item4["P1810_3_57"] = modules.Select("P1810_5_116='" + other.GetAttribute("Module") + "'")[0]["P1810_5_110"];
                item4["P1810_3_58"] = other.GetAttribute("Name");
                // Only the exact lower-case text "true" marks an instance as multi-user.
                item4["P1810_3_452"] = other.GetAttribute("IsMultiUser") == "true";
                Add("Instance", item4, ab);
            }
        }

        private void Add(string objectName, Dictionary<string, object> item, string lang)
        {
            using (IDbObject obj = (IDbObject)CreateObject(objectName, 0, lang, false))
            {
                obj.Add(item);
            }
        }

        /// <summary>
        /// 实例的连接字符串：实例自己的或calberio.config的默认连接字符串
        /// </summary>
        public string GetConnectionString(int instanceID, string db)
        {
            string connectionString = null;
            // Instances 0 and 1 always use the default connection string; others use their own
            // P1810_3_61 if it is non-empty.
            if (instanceID > 1 && Instances != null)
            {
                DataRow[] rows = Instances.Select("P1810_3_56=" + instanceID);
                if (rows.Length > 0 && !Convert.IsDBNull(rows[0]["P1810_3_61"]) && rows[0]["P1810_3_61"].ToString() != "")
                {
                    connectionString = rows[0]["P1810_3_61"].ToString();
                }
            }
            if (connectionString == null)
            {
                connectionString = Site["P1810_1_13"];
            }
            // Placeholders become physical paths: "Data Source={#DataPath#}sys.mdb" turns into the
            // physical data folder with a trailing separator, followed by "sys.mdb".
            return connectionString
                .Replace("{#WebPath#}", MapPath(GetWebPath()))
                .Replace("{#DataPath#}", MapPath(GetDataPath(null, null)));
        }
        #endregion

        #region 用户和权限
        public Dictionary<string, string> User
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // Null without an HTTP context or session, as in background threads, and null when
                // nobody is logged in.
                return context == null || context.Session == null ? null : context.Session["User"] as Dictionary<string, string>;
            }
        }

        public void Login(Dictionary<string, string> profile, int minutes)
        {
            // The profile dictionary itself is stored; a minutes value of zero or less keeps the
            // current session timeout.
            HttpContext.Current.Session["User"] = profile;
            if (minutes > 0)
            {
                HttpContext.Current.Session.Timeout = minutes;
            }
        }

        public void Logout()
        {
            HttpContext.Current.Session.Remove("User");
        }

        public void AddToUser(string key, string value)
        {
            // Writes into the session's profile; throws if no user is logged in.
            User[key] = value;
        }

        public void AddToUser(Dictionary<string, string> kvs)
        {
            foreach (KeyValuePair<string, string> pair in kvs)
            {
                User[pair.Key] = pair.Value;
            }
        }

        public bool HasRight(string userID, int instanceInnerID, string lang, object objectIDOrName, object operationIDOrName, Guid recordID)
        {
            return HasRight(userID, instanceInnerID, null, lang, objectIDOrName, operationIDOrName, recordID);
        }

        /// <summary>
        /// 权限：无角色的管理员有全部权限；有角色的管理员按角色的权限（没有时按角色的默认），访客按无角色的权限，
        /// 再按记录的许可；会员由其模块的实例配置判断
        /// </summary>
        public bool HasRight(string userID, int instanceInnerID, Guid? subInstanceID, string lang, Object objectIDOrName, Object operationIDOrName, Guid recordID)
        {
            Dictionary<string, string> user = User;
            if (user == null && userID == null)
            {
                // 没有登录的访客：按无角色（RoleID为空）的权限
                user = new Dictionary<string, string> { { "ID", Guid.Empty.ToString() }, { "Namespace", "CalbeRio.SystemModule" }, { "RoleID", Guid.Empty.ToString() } };
            }
            // A given userID must equal the session user's ID; with no session user and a userID
            // given, the answer is false.
            if (user == null || (userID != null && userID != user["ID"]))
            {
                return false;
            }
            if (instanceInnerID == 0)
            {
                instanceInnerID = 1;
            }
            if (user["Namespace"] != "CalbeRio.SystemModule")
            {
                // The first instance whose module namespace equals the user's decides the answer;
                // no such instance means false.
                DataRow[] instances = Instances.Select("P1810_5_116='" + user["Namespace"].Replace("'", "''") + "'");
                if (instances.Length == 0)
                {
                    return false;
                }
                using (IObject config = CreateObject("InstanceConfig", (int)instances[0]["P1810_3_56"], lang, false))
                {
                    // Called by reflection, so that instance's InstanceConfig must have a public
                    // HasRight accepting exactly these seven arguments.
                    return (bool)config.GetType().GetMethod("HasRight").Invoke(config, new object[] { user, instanceInnerID, subInstanceID, lang, objectIDOrName, operationIDOrName, recordID });
                }
            }
            if (String.IsNullOrEmpty(user["RoleID"]))
            {
                return true;
            }
            DataRow[] rows = Instances.Select("P1810_3_56=" + instanceInnerID);
            if (rows.Length == 0)
            {
                // An unknown instance inner id denies.
                return false;
            }
            string instance = rows[0]["P1810_3_55"].ToString();
            // A Guid compares id columns, anything else compares name columns with quotes doubled.
            // Object "News" with operation "Add" adds " AND P1810_30_308='News' AND
            // P1810_30_309='Add'".
            string match = " AND " + (objectIDOrName is Guid ? "P1810_30_305='" + objectIDOrName + "'" : "P1810_30_308='" + Convert.ToString(objectIDOrName).Replace("'", "''") + "'")
                + " AND " + (operationIDOrName is Guid ? "P1810_30_306='" + operationIDOrName + "'" : "P1810_30_309='" + Convert.ToString(operationIDOrName).Replace("'", "''") + "'");
            if (recordID != Guid.Empty)
            {
                // Record permissions may name either the role or the user id; column names are
                // remapped to the permission table's.
                DataRow[] permissions = _permissions.Select("P1810_31_312='" + instance + "' AND P1810_31_317='" + recordID + "' AND (P1810_31_315='" + user["RoleID"] + "' OR P1810_31_315='" + user["ID"] + "')" + match.Replace("P1810_30_305", "P1810_31_313").Replace("P1810_30_306", "P1810_31_314").Replace("P1810_30_308", "P1810_31_319").Replace("P1810_30_309", "P1810_31_320"));
                if (permissions.Length > 0)
                {
                    // The first matching record permission decides outright and can deny even
                    // where a privilege would grant.
                    return Convert.ToBoolean(permissions[0]["P1810_31_318"]);
                }
            }
            if (_privileges.Select("P1810_30_303='" + user["RoleID"] + "' AND P1810_30_304='" + instance + "'" + match).Length > 0)
            {
                return true;
            }
            DataRow[] roles = _roles.Select("P1810_29_295='" + user["RoleID"] + "'");
            // The role's default flag is the last fallback; an unknown role is denied.
            return roles.Length > 0 && Convert.ToBoolean(roles[0]["P1810_29_299"]);
        }
        #endregion

        #region 工具
        public void MakeSureFolderExist(string path)
        {
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
        }

        public void DeleteFolder(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        /// <summary>
        /// 转义成JavaScript字符串的内容
        /// </summary>
        public string Escape(object text)
        {
            // Null becomes ""; the result has no surrounding quotes.
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(text));
        }

        public void AddWaterMark(string path, string lang)
        {
            // Uses the system instance's watermark settings.
            using (IInstanceConfig config = (IInstanceConfig)CreateObject("InstanceConfig", 0, lang, false))
            {
                AddWaterMark(path, lang, config.GetWaterMarkSettings());
            }
        }

        /// <summary>
        /// 在图片上加文字或图片水印（位置、边距、透明度按水印设置）
        /// </summary>
        public void AddWaterMark(string path, string lang, Dictionary<string, string> config)
        {
            // Reading the file into memory keeps it unlocked, so Save can overwrite it at the end.
            byte[] original = File.ReadAllBytes(path);
            using (System.Drawing.Image source = System.Drawing.Image.FromStream(new MemoryStream(original)))
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(source))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                // A setting of 0.3 gives alpha 0.7. That alpha scales an image mark directly, and
                // text or background colours use 0.7 × 255 = 178.
                float alpha = 1 - Convert.ToSingle(config["P1810_1_48"], System.Globalization.CultureInfo.InvariantCulture);
                System.Drawing.Image mark = null;
                System.Drawing.SizeF size;
                System.Drawing.Font font = null;
                // Image mode needs a non-empty image path; otherwise the text settings are used.
                if (config["P1810_1_36"] == "Image" && config["P1810_1_37"] != "")
                {
                    mark = System.Drawing.Image.FromFile(MapPath(config["P1810_1_37"]));
                    size = mark.Size;
                }
                else
                {
                    System.Drawing.FontStyle style = (Convert.ToBoolean(config["P1810_1_43"]) ? System.Drawing.FontStyle.Bold : 0) | (Convert.ToBoolean(config["P1810_1_44"]) ? System.Drawing.FontStyle.Italic : 0);
                    font = new System.Drawing.Font(config["P1810_1_39"], Convert.ToSingle(config["P1810_1_40"]), style);
                    size = graphics.MeasureString(config["P1810_1_38"], font);
                }
                // Must name a ContentAlignment member, such as "BottomRight". Its prefix
                // (Top/Bottom) and suffix (Left/Right) choose the position; anything else centres
                // the mark.
                System.Drawing.ContentAlignment position = (System.Drawing.ContentAlignment)Enum.Parse(typeof(System.Drawing.ContentAlignment), config["P1810_1_45"]);
                string name = position.ToString();
                float marginX = String.IsNullOrEmpty(config["P1810_1_46"]) ? 0 : Convert.ToSingle(config["P1810_1_46"]);
                float marginY = String.IsNullOrEmpty(config["P1810_1_47"]) ? 0 : Convert.ToSingle(config["P1810_1_47"]);
                // For an 800-pixel image, a 100-pixel mark and a margin of 10: Right gives 690,
                // Left gives 10, Center gives 350.
                float x = name.EndsWith("Left") ? marginX : name.EndsWith("Right") ? bitmap.Width - size.Width - marginX : (bitmap.Width - size.Width) / 2;
                float y = name.StartsWith("Top") ? marginY : name.StartsWith("Bottom") ? bitmap.Height - size.Height - marginY : (bitmap.Height - size.Height) / 2;
                if (mark != null)
                {
                    System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();
                    // Matrix33 scales the alpha channel, making the whole mark image partly
                    // transparent.
                    matrix.Matrix33 = alpha;
                    System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
                    attributes.SetColorMatrix(matrix);
                    // The mark is drawn at its native pixel size.
                    graphics.DrawImage(mark, new System.Drawing.Rectangle((int)x, (int)y, mark.Width, mark.Height), 0, 0, mark.Width, mark.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
                    mark.Dispose();
                }
                else
                {
                    if (!String.IsNullOrEmpty(config["P1810_1_42"]))
                    {
                        System.Drawing.Color back = System.Drawing.ColorTranslator.FromHtml(config["P1810_1_42"]);
                        // The background rectangle exactly covers the measured text and uses the
                        // same alpha.
                        graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb((int)(alpha * 255), back)), x, y, size.Width, size.Height);
                    }
                    System.Drawing.Color fore = System.Drawing.ColorTranslator.FromHtml(config["P1810_1_41"]);
                    graphics.DrawString(config["P1810_1_38"], font, new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb((int)(alpha * 255), fore)), x, y);
                    font.Dispose();
                }
                // PNG and GIF sources keep their format; every other format is saved as JPEG over
                // the original file.
                bitmap.Save(path, source.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png) ? System.Drawing.Imaging.ImageFormat.Png : source.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif) ? System.Drawing.Imaging.ImageFormat.Gif : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        public string MakeClassName(string pathInTemplate)
        {
            // Every non-word character becomes "_": "news/list.aspx" gives "news_list_aspx".
            return Regex.Replace(pathInTemplate, @"[^\w]", "_");
        }

        public string AccessEscapeWildcard(string source)
        {
            // Brackets each LIKE wildcard character so it matches literally: "50%_off" becomes
            // "50[%][_]off".
            return Regex.Replace(source, @"[\[\]*?#_%]", "[$0]");
        }

        public string GenerateRandomPassword(int bitCount)
        {
            // At most 32 hex characters; larger counts are capped, and a negative count makes
            // Substring throw.
            return Guid.NewGuid().ToString("N").Substring(0, Math.Min(bitCount, 32));
        }

        public string HtmlToText(object html)
        {
            // Tags are removed before decoding, so encoded "&lt;b&gt;" survives as the text "<b>".
            return HttpUtility.HtmlDecode(Regex.Replace(Convert.ToString(html), "<[^>]*>", ""));
        }

        public string MakeValidateKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        public bool HasUyghurText(object text)
        {
            // True if any character falls in the Arabic block U+0600–U+06FF, the script Uyghur is
            // written in.
            return Regex.IsMatch(Convert.ToString(text), @"[\u0600-\u06FF]");
        }

        public void EncodeGZipToFile(string text, string path)
        {
            // File.Create overwrites any existing file; disposing the GZipStream flushes the data
            // and closes the file.
            using (GZipStream zip = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        public string DecodeGZipToText(string path)
        {
            // Reverses EncodeGZipToFile, reading the file as UTF-8 text.
            using (StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        // 以下成员没有调用者
        public string Translate(string text, string from, string to) { throw new NotSupportedException(); }
        public StringBuilder Build(XmlNode template, DataTable data, Dictionary<string, object> replacementPair) { throw new NotSupportedException(); }
        public StringBuilder Build(XmlNode template, DataTable data, Dictionary<string, object> replacementPair, ref object current, ref int index) { throw new NotSupportedException(); }
        public StringBuilder Build(XmlNode template, DataRow[] data, Dictionary<string, object> replacementPair) { throw new NotSupportedException(); }
        public StringBuilder BuildTree(XmlNode template, DataTable data, Dictionary<string, object> replacementPair, string rootID, string parentIDField, string idField, ref object current, ref int index) { throw new NotSupportedException(); }
        public DataTable SplitToTable(params object[] list) { throw new NotSupportedException(); }
        public Dictionary<string, object> ParseContent(object allContent, System.Web.UI.Page page) { throw new NotSupportedException(); }
        public DataTable GetPath(DataRow channel) { throw new NotSupportedException(); }
        public DataTable GetPath(String url, string lang) { throw new NotSupportedException(); }
        #endregion
    }
    #endregion
}
