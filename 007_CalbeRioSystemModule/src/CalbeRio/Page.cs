using System; 
using System.Text;
using System.Web;
using System.Data;
using System.Web.UI;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CalbeRio
{
	/// <summary>
	/// 模板页面的基类（与UserControl相同的成员）
	/// </summary>
	public abstract class Page : System.Web.UI.Page
	{
		private DataRow _systemChannel;
		private DataRow _channel;
		private string _pathInTemplate;
		private string _skinPath;
		private string _imagePath;
		private IManager _manager;

		public Page(string pathInTemplate)
		{
			_pathInTemplate = pathInTemplate;
		}

		public virtual string BuildUrl(DataRow channel, string pathInTemplate, string header)
		{
			Dictionary<string, string> kvs = null;
			if (!String.IsNullOrEmpty(header))
			{
				kvs = new Dictionary<string, string>();
				foreach (string pair in header.Split('&'))
				{
					string[] items = pair.Split('=');
					if (items.Length == 2)
					{
						kvs.Add(items[0], items[1]);
					}
				}
			}
			if (kvs != null && kvs.ContainsKey("PageUrl") && !String.IsNullOrEmpty(kvs["PageUrl"]))
			{
				return HttpUtility.UrlDecode(kvs["PageUrl"]);
			}
			if (channel == null || !channel.Table.Columns.Contains("P1810_9_140"))
			{
				channel = Channel;
			}
			if (kvs != null && kvs.ContainsKey("PageTemplate") && kvs["PageTemplate"] != "")
			{
				pathInTemplate = kvs["PageTemplate"];
			}
			else if (String.IsNullOrEmpty(pathInTemplate))
			{
				pathInTemplate = _pathInTemplate;
			}
			bool isDebug = Request.RawUrl.StartsWith("/debug/");
			bool isVEdit = Request.RawUrl.StartsWith("/vedit/");
			StringBuilder url = new StringBuilder();
			if (!String.IsNullOrEmpty(channel["P1810_9_147"].ToString()))
			{
				Uri uri = new Uri(channel["P1810_9_147"].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0]);
				if (channel == Channel)
				{
					if (isDebug)
					{
						url.Append("/debug" + uri.LocalPath);
					}
					else if (isVEdit)
					{
						url.Append("/vedit" + uri.LocalPath);
					}
					else
					{
						url.Append(uri.LocalPath);
					}
				}
				else
				{
					if (isDebug)
					{
						url.Append("http://" + uri.Host + (uri.IsDefaultPort ? "" : ":" + uri.Port) + "/debug" + uri.LocalPath);
					}
					else if (isVEdit)
					{
						url.Append("http://" + uri.Host + (uri.IsDefaultPort ? "" : ":" + uri.Port) + "/vedit" + uri.LocalPath);
					}
					else
					{
						url.Append(uri);
					}
				}
			}
			else if (!String.IsNullOrEmpty(Channel["P1810_9_147"].ToString()))
			{
				url.Append(Manager.Site["P1810_1_24"].ToString());
				if (isDebug)
				{
					url.Append("debug/");
				}
				else if (isVEdit)
				{
					url.Append("vedit/");
				}
				url.Append(channel["P1810_9_146"].ToString().TrimStart('/'));
			}
			else
			{
				url.Append(channel["P1810_9_146"].ToString());
				if (isDebug)
				{
					url.Insert(Manager.GetWebPath().Length, "debug/");
				}
				else if (isVEdit)
				{
					url.Insert(Manager.GetWebPath().Length, "vedit/");
				}
			}
			if (channel == Channel && Convert.ToBoolean(Channel["P1810_9_369"]) && !Guid.Equals(Channel["P1810_9_142"], Guid.Empty))
			{
				url.Append(_manager.GetPathInChannel(channel, pathInTemplate, Regex.Replace(SkinPath, @"[\w\d]+/\w{3}/$", "")));
			}
			else
			{
				url.Append(_manager.GetPathInChannel(channel, pathInTemplate));
			}
			MatchCollection matches = Regex.Matches(url.ToString(), @"\{(?<name>\w+)(:.*?)?(?<!\\)\}");
			for (int i = matches.Count - 1; i >= 0; i --)
			{
				Match match = matches[i];
				string name = match.Groups["name"].Value;
				if (name == "Page")
				{
					url.Remove(match.Index, match.Length);
					if (kvs != null && kvs.ContainsKey(name) && !String.IsNullOrEmpty(kvs[name]))
					{
						url.Insert(match.Index, "_" + kvs[name]);
					}
				}
				else if (name == "Ext")
				{
					url.Remove(match.Index, match.Length);
					if (kvs != null && kvs.ContainsKey(name) && !String.IsNullOrEmpty(kvs[name]))
					{
						url.Insert(match.Index, kvs[name]);
					}
					else
					{
						url.Insert(match.Index, channel["P1810_9_381"].ToString());
					}
				}
				else if (name == "ID")
				{
					if (kvs != null && kvs.ContainsKey(name) && !String.IsNullOrEmpty(kvs[name]))
					{
						url.Remove(match.Index, match.Length);
						url.Insert(match.Index, kvs[name]);
					}
					else if (Request.QueryString[name] != null)
					{
						url.Remove(match.Index, match.Length);
						url.Insert(match.Index, Request.QueryString[name]);
					}
				}
				else if (kvs != null && kvs.ContainsKey(name))
				{
					url.Remove(match.Index, match.Length);
					url.Insert(match.Index, kvs[name]);
				}
				else if (Request.QueryString[name] != null)
				{
					url.Remove(match.Index, match.Length);
					url.Insert(match.Index, Request.QueryString[name]);
				}
			}
			if (Convert.ToBoolean(Manager.Site["P1810_1_54"]) || Request.RawUrl.IndexOf("/calberio.aspx?/") != -1)
			{
				return Manager.GetWebPath() + "calberio.aspx?" + url.ToString();
			}
			else
			{
				return url.ToString();
			}
		}

		private string SkinPath
		{
			get
			{
				if (_skinPath != null)
				{
					return _skinPath;
				}
				else
				{
					if (!String.IsNullOrEmpty(Request.QueryString["DynamicSkin"]))
					{
						_skinPath = Request.QueryString["DynamicSkin"];
					}
					else
					{
						_skinPath = Channel["P1810_9_144"].ToString();
					}
					return _skinPath;
				}
			}
		}

		protected IManager Manager
		{
			get
			{
				if (_manager == null)
				{
					_manager = (IManager)(Application["Manager"]);
				}
				return _manager;
			}
		}

		protected DataRow SystemChannel
		{
			get
			{
				if (_systemChannel == null)
				{
					DataRow[] rows = Manager.Channels.Select("P1810_5_116='CalbeRio.SystemModule' AND P1810_9_145='" + PageLang.Replace("'", "''") + "'");
					if (rows.Length > 0)
					{
						_systemChannel = rows[0];
					}
					else
					{
						_systemChannel = Manager.Channels.Select("P1810_5_116='CalbeRio.SystemModule'")[0];
					}
				}
				return _systemChannel;
			}
		}

		protected int SystemInstanceID
		{
			get { return (int)SystemChannel["P1810_3_56"]; }
		}

		protected DataRow Channel
		{
			get
			{
				if (_channel == null)
				{
					_channel = Manager.GetChannel(Request.Path);
				}
				return _channel;
			}
		}

		protected int InstanceID
		{
			get
			{
				if (Convert.ToBoolean(Channel["P1810_11_418"]))
				{
					string url = Request.Path;
					string channelPath = Channel["P1810_9_146"].ToString();
					if (channelPath.IndexOf('{') != -1)
					{
						Match match = Regex.Match(channelPath, @"\{(?<name>\w+)(:(?<regex>.*?))?(?<!\\)\}");
						channelPath = channelPath.Remove(match.Index, match.Length).Insert(match.Index, "(?<v>" + match.Groups["regex"].Value.Replace(@"\}", "}") + ")");
						match = Regex.Match(url, channelPath);
						channelPath = match.Value;
					}
					url = url.Substring(channelPath.Length);
					if (Regex.IsMatch(url, @"^\d+/"))
					{
						return Convert.ToInt32(url.Substring(0, url.IndexOf('/')));
					}
				}
				return (int)Channel["P1810_3_56"];
			}
		}

		public string PageLang
		{
			get { return Channel["P1810_9_145"].ToString(); }
		}

		protected string TranslateLang
		{
			get
			{
				if (Convert.IsDBNull(Channel["P1810_9_163"]))
				{
					return Channel["P1810_9_145"].ToString();
				}
				else
				{
					return Channel["P1810_9_163"].ToString();
				}
			}
		}

		protected string PathInTemplate
		{
			get { return _pathInTemplate; }
		}

		protected string WebPath
		{
			get { return Manager.GetWebPath(); }
		}
		protected string CommonPath
		{
			get { return Manager.GetCommonPath(); }
		}
		protected string CssPath
		{
			get { return Manager.GetCssPath(SkinPath); }
		}
		protected string ImagePath
		{
			get
			{
				if (_imagePath != null)
				{
					return _imagePath;
				}
				else
				{
					_imagePath = Manager.GetImagePath(SkinPath);
					return _imagePath;
				}
			}
		}
		protected string JsPath
		{
			get
			{
				if (!String.IsNullOrEmpty(Request.QueryString["DynamicTemplate"]))
				{
					return Manager.GetJsPath(Request.QueryString["DynamicTemplate"]);
				}
				else
				{
					return Manager.GetJsPath(Channel["P1810_9_143"].ToString());
				}
			}
		}

		public int PageNumber
		{
			get
			{
				if (String.IsNullOrEmpty(Request.QueryString["Page"]))
				{
					return 1;
				}
				else
				{
					return Convert.ToInt32(Request.QueryString["Page"]);
				}
			}
		}
	}
}
