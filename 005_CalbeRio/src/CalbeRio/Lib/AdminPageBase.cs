/*
 * Base for admin pages: on load it sends a visitor to the login page unless the user record
 * carries a Namespace equal to the channel's P1810_5_116 value. When the channel has a role
 * requirement, it then sends users who hold none of the required roles to logout. It also works
 * out per-page values from the query string, cookies and channel row: the content language (cached
 * in a field after the first read), that language's display name, a page size and a script folder
 * path. CurrentLanguage reads ContentLang, so both use the same fallback order.
 */
using System;
using System.Data;
using System.Web;

namespace CalbeRio.Lib {
    public class AdminPageBase : Page {
        private String _contentLang;
        public AdminPageBase(String pathInTemplate) : base(pathInTemplate) { }

        protected override void OnLoad(EventArgs e) {
            // The null check and ContainsKey come first so the Namespace indexer is only reached
            // when the key exists.
            if (Manager.User == null || !Manager.User.ContainsKey("Namespace") || Manager.User["Namespace"] != Channel["P1810_5_116"].ToString())
                Response.Redirect(BuildUrl(null, "login", Request.Url.Query)); //檢查登入

            // A DBNull value means the channel sets no role restriction, and the permission check
            // is skipped.
            if (!Convert.IsDBNull(Channel["P1810_9_485"])) {
                Boolean hasPermission = false;
                String require = Channel["P1810_9_485"].ToString();
                // Roles are stored pipe-separated; for example "Editor|Viewer" gives two entries,
                // and the user passes if either occurs anywhere inside the requirement string.
                String[] userRoles = Manager.User["Roles"].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String userRole in userRoles) {
                    if (require.IndexOf(userRole) != -1) {
                        hasPermission = true;
                        break;
                    }
                }

                if (!hasPermission)
                    Response.Redirect(BuildUrl(null, "logout", null));
            }
        }

        protected String ContentLang {
            get {
                // Fallback order: the Lang query value, then the DefaultContentLanguage cookie,
                // then the channel's P1810_9_145 default. The result is kept in _contentLang for
                // the life of this object.
                if (String.IsNullOrEmpty(_contentLang)) {
                    if (String.IsNullOrEmpty(Request.QueryString["Lang"])) {
                        HttpCookie defaultLanguageCookie = Request.Cookies["DefaultContentLanguage"];
                        if (defaultLanguageCookie == null)
                            _contentLang = Channel["P1810_9_145"].ToString();
                        else
                            _contentLang = defaultLanguageCookie.Value;
                    }
                    else {
                        _contentLang = Request.QueryString["Lang"];
                    }
                }
                return _contentLang;
            }
        }

        protected String CurrentLanguage {
            get {
                // Finds the language row whose P1810_4_65 equals ContentLang, then reads the
                // column named P1810_4_66 followed by PageLang.
                DataRow[] langRows = Manager.Languages.Select("P1810_4_65='" + ContentLang + "'");
                return langRows[0]["P1810_4_66" + PageLang].ToString();
            }
        }

        protected int PageSizeValue {
            get {
                // An absent or empty PageSize gives 20 rows; any other value is parsed as an
                // integer.
                if (String.IsNullOrEmpty(Request.QueryString["PageSize"]))
                    return 20;
                else
                    return Convert.ToInt32(Request.QueryString["PageSize"]);
            }
        }

        protected String ModuleJsPath {
            get {
                // For example, "mod/template/page/list.aspx" has "/page/" at index 12, so it gives
                // "mod/template/" + "js/". A path without "/page/" gives an empty string.
                Int32 pos = PathInTemplate.IndexOf("/page/");
                if (pos == -1)
                    return String.Empty;
                else
                    return PathInTemplate.Substring(0, pos + 1) + "js/";
            }
        }
    }
}
