/*
 * Base classes for business objects. ObjectBase keeps the instance ID, language and right-check
 * flag given at construction. It resolves a manager lazily and derives an object name from its own
 * type name. It also turns the Page, PageSize, Condition and Sort query-string values into
 * arguments for an overridable _List. DbObjectBase adds a data access object of the matching type,
 * which is created and started with BeginWork on first use of DalBase and ended with EndWork in
 * Dispose, so Dispose must follow any use of DalBase.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;

namespace CalbeRio
{
    #region CalbeRio.ObjectBase
    /// <summary>
    /// 业务对象的基类：实例、语言、权限检查和通用列表
    /// </summary>
    public abstract class ObjectBase : IObject
    {
        private IManager _manager;
        private int _instanceID;
        private string _lang;
        private bool _checkRight;

        public ObjectBase(int instanceID, string lang, bool checkRight)
        {
            _instanceID = instanceID;
            _lang = lang;
            _checkRight = checkRight;
        }

        public abstract object ExecuteService(HttpContext context);

        public virtual void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The default rejects the call with the same error key as _List, so only objects that
            // override this accept uploads.
            throw new Exception("lang_header_param");
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 管理器：由CreateObject设置，之前取应用程序的管理器
        /// </summary>
        protected IManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    // Prefers the IManager stored under "Manager" in application state when there
                    // is a current HTTP context, and otherwise uses CalbeRio.Manager.Current. The
                    // result is cached, so later reads do not look it up again unless the setter
                    // replaces it.
                    _manager = (HttpContext.Current != null ? HttpContext.Current.Application["Manager"] as IManager : null) ?? CalbeRio.Manager.Current;
                }
                return _manager;
            }
            set { _manager = value; }
        }

        IManager IObject.Manager
        {
            get { return Manager; }
            set { Manager = value; }
        }

        protected int InstanceID
        {
            get { return _instanceID; }
        }

        protected string Lang
        {
            get { return _lang; }
        }

        protected virtual bool CheckRight
        {
            get { return _checkRight; }
            set { _checkRight = value; }
        }

        /// <summary>
        /// 对象在模块中的名称，如Module.Object.Property
        /// </summary>
        protected string ObjectName
        {
            get
            {
                // Example: full name "X.Bll.Sys.User+Item" gives "Sys.User.Item"; index + 5 skips
                // the five characters of ".Bll.", and '+' from nested types becomes '.'. Without
                // ".Bll." the short type name is used.
                string name = GetType().FullName;
                int index = name.IndexOf(".Bll.");
                return (index == -1 ? GetType().Name : name.Substring(index + 5)).Replace('+', '.');
            }
        }

        /// <summary>
        /// 验证当前用户对本对象的操作权限
        /// </summary>
        protected void ValidateRight(string operation, Guid recordID)
        {
            if (!Manager.HasRight(null, InstanceID, Lang, ObjectName, operation, recordID))
            {
                throw new Exception("lang_no_right");
            }
        }

        protected virtual DataTable _List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            throw new Exception("lang_header_param");
        }

        /// <summary>
        /// 通用列表服务：Page、PageSize、Condition（a=b and c=d）、Sort（a ASC,b DESC）
        /// </summary>
        protected object HandleCommonList(HttpContext context)
        {
            // A missing Page or PageSize becomes -1; a non-numeric value makes Convert.ToInt32
            // throw.
            int page = context.Request.QueryString["Page"] == null ? -1 : Convert.ToInt32(context.Request.QueryString["Page"]);
            int pageSize = context.Request.QueryString["PageSize"] == null ? -1 : Convert.ToInt32(context.Request.QueryString["PageSize"]);
            Dictionary<string, object> condition = null;
            string text = context.Request.QueryString["Condition"];
            if (!String.IsNullOrEmpty(text))
            {
                condition = new Dictionary<string, object>();
                // Splits only on lower- or upper-case " and " with spaces, and each part on '='.
                // Example: "Name='x' AND Age=3" gives {Name: "x", Age: "3"}, with quotes and
                // spaces trimmed and every value kept as a string. A repeated key keeps its last
                // value, and a part without '=' throws.
                foreach (string c in text.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] values = c.Split('=');
                    condition[values[0].Trim()] = values[1].Trim().Trim('\'');
                }
            }
            Dictionary<string, string> sort = null;
            text = context.Request.QueryString["Sort"];
            if (!String.IsNullOrEmpty(text))
            {
                sort = new Dictionary<string, string>();
                foreach (string s in text.Split(','))
                {
                    // Example: "a ASC, b DESC, c" gives {a: "ASC", b: "DESC", c: "ASC"}; a missing
                    // direction defaults to ASC, and the direction text is passed on unchecked.
                    string[] values = s.Trim().Split(' ');
                    sort[values[0]] = values.Length > 1 ? values[1] : "ASC";
                }
            }
            return _List(page, pageSize, condition, sort);
        }
    }
    #endregion

    #region CalbeRio.DbObjectBase
    /// <summary>
    /// 数据库业务对象的基类：按需创建同名的数据访问对象（.Bll.换成.OleDb.）
    /// </summary>
    public abstract class DbObjectBase : ObjectBase
    {
        private IDalBase _dalBase;
        private string _database;

        public DbObjectBase(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            _database = database;
        }

        protected IDalBase DalBase
        {
            get
            {
                if (_dalBase == null)
                {
                    // Looks in this object's own assembly for the type named with ".Bll." replaced
                    // by ".OleDb.", e.g. "M.Bll.User" becomes "M.OleDb.User"; passing true makes a
                    // missing type throw instead of returning null.
                    System.Type type = GetType().Assembly.GetType(GetType().FullName.Replace(".Bll.", ".OleDb."), true);
                    IDalBase dal = (IDalBase)Activator.CreateInstance(type);
                    // Manager must be assigned before BeginWork, because OleDbBase.BeginWork asks
                    // Manager for the connection string.
                    dal.Manager = Manager;
                    dal.BeginWork(InstanceID, Lang, CheckRight, _database);
                    _dalBase = dal;
                }
                return _dalBase;
            }
        }

        public virtual void Modify(int id, Dictionary<string, object> changes)
        {
            DalBase.Modify(id, changes);
        }

        public override void Dispose()
        {
            // Ending and clearing the object means a later read of DalBase creates and starts a
            // new one.
            if (_dalBase != null)
            {
                _dalBase.EndWork();
                _dalBase = null;
            }
        }
    }
    #endregion
}
