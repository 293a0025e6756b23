/*
 * Business-layer object for ad click records. Over HTTP, ExecuteService accepts only Delete and
 * List, while Add and Modify always throw NotSupportedException. In this class, rows are written
 * only by ClickAd, which calls the data layer directly. ClickAd ignores a repeat click within 24
 * hours, judged by a per-ad cookie when the browser supports cookies and by the first stored click
 * row otherwise. It then loads the ad and its position and stores a log row with the time, client
 * address, browser and platform.
 */
using System.Collections.Generic;
using System.Web;
using System.Data;
using CalbeRio;
using CalbeRio.AdModule.Dal;

namespace CalbeRio.AdModule.Bll
{
    /// <summary>
    /// Click is Click.
    /// </summary>
    public class Click : DbObjectBase, IClick
    {
        /// <summary>
        /// 初始化Click实例的新实例。
        /// </summary>
        /// <param name="instanceID">实例编号。</param>
        /// <param name="lang">语言代码。</param>
        /// <param name="checkRight">是否检查权限。</param>
        /// <param name="database">所使用的数据库。</param>
        public Click(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region Service
        /// <summary>
        /// 执行服务。
        /// </summary>
        /// <param name="context">HTTP 请求的上下文上下文。</param>
        /// <returns>请求结果。</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Returns a DataTable for List and null for Delete. Any other Operation, including a
            // missing one, throws lang_header_param.
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            
            if (operation == "Delete")
            {
                // Takes a '|'-separated list of numeric IDs. Empty segments are skipped, so "4|9|"
                // deletes rows 4 and 9. A missing ID throws at Split.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(System.Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // Page and PageSize default to -1, the "list everything" value, when absent. A
                // present value that is not numeric throws FormatException.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = System.Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = System.Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new System.Exception("lang_header_param");
            }

            return result;
        }
        #endregion

        #region public int GetInnerIDFromGuid(System.Guid guid)
        /// <summary>
        /// 根据 GUID 获取 Click 的数字编号。
        /// </summary>
        /// <param name="guid">Click GUID。</param>
        /// <returns>Click 数字编号。</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        #endregion

        #region public System.Guid GetGuidFromInnerID(object id)
        /// <summary>
        /// 根据 Click 的数字编号获取 Click 的 GUID。
        /// </summary>
        /// <param name="id">Click 数字编号。</param>
        /// <returns>Click GUID。</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        #endregion

        #region public Dictionary<string, object> Get(object id)
        /// <summary>
        /// 获取 Click。
        /// </summary>
        /// <param name="id">Click 编号，可以是数字或 GUID。</param>
        /// <returns>Click。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // A numeric ID is translated to its GUID only when a right check is needed, and the
            // data layer then receives the original ID.
            if (this.CheckRight)
            {
                System.Guid guid;
                if (id is System.Guid)
                {
                    guid = (System.Guid)id;
                }
                else
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                }
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }
        #endregion

        #region public System.Guid Add(Dictionary<string, object> item)
        /// <summary>
        /// 添加 Click。
        /// （系统内部使用。）
        /// </summary>
        /// <param name="item">Click。</param>
        /// <returns>Click GUID。</returns>
        public System.Guid Add(Dictionary<string, object> item)
        {
            // Always throws, whatever the input. Click rows are created by ClickAd, which writes
            // through the data layer.
            throw new System.NotSupportedException();
        }
        #endregion

        #region public void Modify(int id, Dictionary<string, object> changes)
        /// <summary>
        /// 修改 Click。
        /// （系统内部使用。）
        /// </summary>
        /// <param name="changes">Click 的更改设置。当键为数据库的字段名，值为要更改的值。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Always throws, so click rows cannot be edited through this object.
            throw new System.NotSupportedException();
        }
        #endregion

        #region public void Delete(int id)
        /// <summary>
        /// 删除 Click。
        /// </summary>
        /// <param name="id">编号。</param>
        public void Delete(int id)
        {
            // Removes only the click row after the GUID-based right check. No file or ad data is
            // touched.
            if (this.CheckRight)
            {
                System.Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }
        #endregion

        #region public DataTable List(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 Click。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 Click 的条件。</param>
        /// <param name="sort">Click 的排序表达式。</param>
        /// <returns>Click 的子集。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", System.Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetRecordCount(string condition)
        /// <summary>
        /// 获取 Click 的数量。
        /// </summary>
        /// <param name="condition">列出 Click 的条件。</param>
        /// <returns>符合条件的 Click 的数量。</returns>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        #endregion

        #region public DataTable ListCpc(int page, int pageSize, string condition, string sort)
        /// <summary>
        /// 列出 Click 。有效点击数。
        /// </summary>
        /// <param name="page">页码，为 -1 时列出全部。</param>
        /// <param name="pageSize">页大小，为 -1 时列出全部。</param>
        /// <param name="condition">列出 Click 的条件。</param>
        /// <param name="sort">Click 的排序表达式。</param>
        /// <returns>Click 的子集。有效点击数。</returns>
        public DataTable ListCpc(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Checked under its own right name, ListCpc, separate from List.
                this.ValidateRight("ListCpc", System.Guid.Empty);
            }

            return this.Dal.ListCpc(page, pageSize, condition, sort);
        }
        #endregion

        #region public int GetCpcRecordCount(string condition)
        /// <summary>
        /// 获取 Click 的有效点击数的数量。
        /// </summary>
        /// <param name="condition">列出 Click 的条件。</param>
        /// <returns>符合条件的 Click 的有效点击数的数量。</returns>
        public int GetCpcRecordCount(string condition)
        {
            // Goes straight to the data layer with no right check.
            return this.Dal.GetCpcRecordCount(condition);
        }
        #endregion
        
        #region ClickAd
        /// <summary>
        /// 点击操作。
        /// </summary>
        /// <param name="adID">广告标识。</param>
        public void ClickAd(int adID)
        {
            // Uses HttpContext.Current, so this must run during a web request.
            HttpRequest request = HttpContext.Current.Request;
            // Request.Browser.Cookies reports the browser's declared capability. When it is true,
            // an existing cookie named Ad_<instance>_<ad> (Ad_3_15 for instance 3, ad 15) ends the
            // call without logging.
            if (request.Browser.Cookies)
            {
                if (request.Cookies["Ad_" + this.InstanceID + "_" + adID] != null)
                {
                    return;
                }
            }
            else
            {
                // Without cookie support, the call reads page 1 with size 1 of clicks whose
                // P1330_6_62 equals adID, with a null sort. If that row's P1330_6_56 time is less
                // than 24 hours old, the click is ignored. Which row comes first is left to the
                // data layer's default order.
                DataTable data = this.Dal.List(1, 1, "P1330_6_62=" + adID, null);
                if (data.Rows.Count > 0)
                {
                    System.TimeSpan timeSpan = System.DateTime.Now - (System.DateTime)(data.Rows[0]["P1330_6_56"]);
                    if (timeSpan.TotalHours < 24)
                    {
                        return;
                    }
                }
            }

            // The cookie lasts 24 hours (TimeSpan(0, 24, 0, 0)) and is scoped to the server name
            // with path "/". Later clicks on any page of that host therefore see it.
            HttpCookie cookie = new HttpCookie("Ad_" + this.InstanceID + "_" + adID);
            cookie.Expires = System.DateTime.Now.Add(new System.TimeSpan(0, 24, 0, 0));
            cookie.Domain = request.ServerVariables["SERVER_NAME"];
            cookie.Path = "/";
            HttpContext.Current.Response.SetCookie(cookie);

            Dictionary<string, object> item = null;

            // The ad is created with checkRight false, so loading it skips ad right checks. The
            // using block disposes the object afterwards.
            using (CalbeRio.AdModule.Bll.IAd ad = (CalbeRio.AdModule.Bll.IAd)this.Manager.CreateObject("Ad", this.InstanceID, this.Lang, false))
            {
                item = ad.Get(adID);
            }

            using (CalbeRio.AdModule.Bll.IPosition position = (CalbeRio.AdModule.Bll.IPosition)this.Manager.CreateObject("Position", this.InstanceID, this.Lang, false))
            {
                // The cast expects the ad's P1330_5_30 value to be a Guid, which is how Ad.Add
                // stores it. The GUID is turned into the position's inner ID before the position
                // is fetched.
                position.Get(position.GetInnerIDFromGuid((System.Guid)item["P1330_5_30"]));
            }

            #region Add log
            // The log row gets a fresh GUID, the ad's GUID from P1330_5_28, the current time, and
            // the client address. It also gets the browser name and version joined by a space, and
            // the platform label.
            Dictionary<string, object> log = new Dictionary<string, object>();
            log["P1330_6_53"] = System.Guid.NewGuid();
            log["P1330_6_55"] = item["P1330_5_28"];
            log["P1330_6_56"] = System.DateTime.Now;
            log["P1330_6_57"] = request.UserHostAddress;
            log["P1330_6_58"] = request.Browser.Browser + " " + request.Browser.Version;
            log["P1330_6_59"] = this.ParsePlatform(request.UserAgent);
            #endregion
            
            // Written through the data layer directly, because this class's Add always throws.
            this.Dal.Add(log);

            bool cpc = (bool)item["P1330_5_43"];
        }
        #endregion

        #region ParsePlatform
        /// <summary>
        /// Maps a user-agent string to a short platform label by substring tests on its uppercased
        /// form.
        /// </summary>
        private string ParsePlatform(string agent)
        {
            // Uppercasing makes every match case-insensitive. A null agent throws here.
            string s = agent.ToUpper();

            // More specific tokens must come before their prefixes: "NT 5.2" and "NT 5.1" before
            // "NT 5", and "NT 4.9" before "NT 4". Otherwise Contains would match the shorter token
            // first. For an agent holding "nt 5.1", s holds "NT 5.1", so the first test fails and
            // the second returns.
            if (s.Contains("NT 5.2"))
            {
                return "Windows 2003";
            }
            else if (s.Contains("NT 5.1"))
            {
                return "Windows XP";
            }
            else if (s.Contains("NT 5"))
            {
                return "Windows 2000";
            }
            else if (s.Contains("NT 4.9"))
            {
                return "Windows ME";
            }
            else if (s.Contains("NT 4"))
            {
                return "Windows NT4";
            }
            else if (s.Contains("NT 98"))
            {
                return "Windows 98";
            }
            else if (s.Contains("NT 95"))
            {
                return "Windows 95";
            }
            else if (s.Contains("MAC"))
            {
                // MAC is tested before UNIX, LINUX and SUNOS, so an agent containing MAC together
                // with any of those gets the Mac label.
                return "Mac";
            }
            else if (s.Contains("UNIX"))
            {
                return "UNIX";
            }
            else if (s.Contains("LINUX"))
            {
                return "Linux";
            }
            else if (s.Contains("SUNOS"))
            {
                return "SunOS";
            }
            else
            {
                // An unmatched agent returns the original text, not the uppercased copy.
                return agent;
            }
        }
        #endregion

        #region Properties
        private CalbeRio.AdModule.Dal.IClick Dal
        {
            // Casts the base DalBase to the click data-layer interface, including for ClickAd's
            // direct List and Add calls.
            get { return (CalbeRio.AdModule.Dal.IClick)this.DalBase; }
        }
        #endregion

        #region Interface Implementation
        #region IObject Members
        /// <summary>
        /// Forwards to the base Manager, which ClickAd needs for CreateObject when loading the ad
        /// and the position.
        /// </summary>
        IManager IObject.Manager
        {
            get { return this.Manager; }
            set { this.Manager = value; }
        }
        #endregion
        #endregion
    }
}
