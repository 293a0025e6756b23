/*
 * Gives user controls the same language helpers as admin pages. ContentLang picks the Lang query
 * value, then the DefaultContentLanguage cookie, then the channel default. CurrentLanguage looks
 * up that code's display name in the language table.
 */
using System;
using System.Data;
using System.Web;

namespace CalbeRio.Lib
{
    public class AdminUserControlBase : UserControl
    {
        private String _contentLang;
        public AdminUserControlBase(String pathInTemplate) : base(pathInTemplate) { }

        protected String ContentLang
        {
            get
            {
                // The cache test is IsNullOrEmpty, so an empty resolved value is worked out again
                // on each read.
                if (String.IsNullOrEmpty(_contentLang))
                {
                    if (String.IsNullOrEmpty(Request.QueryString["Lang"]))
                    {
                        HttpCookie defaultLanguageCookie = Request.Cookies["DefaultContentLanguage"];
                        if (defaultLanguageCookie == null)
                            _contentLang = Channel["P1810_9_145"].ToString();
                        else
                            _contentLang = defaultLanguageCookie.Value;
                    }
                    else
                    {
                        _contentLang = Request.QueryString["Lang"];
                    }
                }
                return _contentLang;
            }
        }

        protected String CurrentLanguage
        {
            get
            {
                DataRow[] langRows = Manager.Languages.Select("P1810_4_65='" + ContentLang + "'");
                // The display-name column is chosen by adding the PageLang suffix to P1810_4_66.
                return langRows[0]["P1810_4_66" + PageLang].ToString();
            }
        }
    }
}
