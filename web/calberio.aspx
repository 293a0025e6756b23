<%@ Page Language="C#" EnableSessionState="True" ValidateRequest="false" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Web.Script.Serialization" %>
<%@ Import Namespace="CalbeRio" %>
<script runat="server">
    // 前端控制器：Action=Service调用对象的服务，Action=Upload上传文件；结果以JSON返回
    protected override void OnLoad(EventArgs e)
    {
        IManager manager = (IManager)Application["Manager"];
        object result = null;
        if (Request.Url.Query.StartsWith("?/"))
        {
            Rewrite(manager, HttpUtility.UrlDecode(Request.Url.Query.Substring(1)));
        }
        try
        {
            string action = Request.QueryString["Action"];
            string lang = Request.QueryString["Lang"];
            if (String.IsNullOrEmpty(lang))
            {
                lang = manager.Languages.Rows[0]["P1810_4_65"].ToString();
            }
            int instanceID = Convert.ToInt32(Request.QueryString["InstanceID"]);
            if (action == "Service")
            {
                using (IObject obj = manager.CreateObject(Request.QueryString["Object"], instanceID, lang, true))
                {
                    result = obj.ExecuteService(Context);
                }
            }
            else if (action == "Upload")
            {
                List<string> files = new List<string>();
                using (IObject obj = manager.CreateObject(Request.QueryString["Object"], instanceID, lang, true))
                {
                    foreach (string field in Request.Files)
                    {
                        HttpPostedFile file = Request.Files[field];
                        string name = Path.GetFileName(file.FileName);
                        obj.AliUpload(field, ref name, false);
                        manager.MakeSureFolderExist(Path.GetDirectoryName(manager.MapPath(name)));
                        file.SaveAs(manager.MapPath(name));
                        obj.AliUpload(field, ref name, true);
                        files.Add(name);
                    }
                }
                result = files.Count == 1 ? (object)files[0] : files;
            }
            else if (action == "Generate")
            {
                result = Generate(manager, Request.QueryString["Path"]);
            }
            else if (action == "Ad")
            {
                using (IObject obj = manager.CreateObject("Click", instanceID, lang, false))
                {
                    ((CalbeRio.AdModule.Bll.IClick)obj).ClickAd(Convert.ToInt32(Request.QueryString["ID"]));
                }
                Response.Redirect(Request.QueryString["Redirect"], false);
                return;
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        catch (Exception ex)
        {
            while ((ex is System.Reflection.TargetInvocationException || ex is HttpUnhandledException) && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            Response.StatusCode = 500;
            result = new Dictionary<string, object> { { "Error", ex.Message } };
        }
        Response.ContentType = "application/json";
        Response.Write(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(ToJson(result)));
        Response.End();
    }

    // Action=Generate&Path=<页面路径>：路径所在频道的模板页面（去掉指令中模板的属性，缓存在模板缓存中）执行后写成Path处的静态文件；
    // GetPageCount=1时回答页数
    private object Generate(IManager manager, string path)
    {
        DataRow channel = manager.GetChannel(path);
        foreach (DataRow page in manager.Pages.Select("P1810_12_165='" + channel["P1810_9_143"].ToString().Replace("'", "''") + "'"))
        {
            string pathInTemplate = System.Text.RegularExpressions.Regex.Replace(page["P1810_12_166"].ToString(), @"\.e$", "");
            string pathInChannel = page["P1810_12_167"].ToString() == "" ? pathInTemplate.Replace(".dwt", "") : page["P1810_12_167"].ToString();
            // 页面在频道中的路径变成正则表达式，如Generate.cs：{ID}为数字，{Page}为可有的页码，{名称:正则}为其正则
            string pattern = System.Text.RegularExpressions.Regex.Replace((channel["P1810_9_146"] + pathInChannel.Replace("{Ext}", channel["P1810_9_381"].ToString())).Replace(".", @"\."), @"\{\w+:(.*?)(?<!\\)\}", "$1").Replace(@"\}", "}").Replace("{ID}", @"\d+").Replace("{Page}", @"(_\d+)?");
            if (!System.Text.RegularExpressions.Regex.IsMatch(path, "^" + pattern + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                continue;
            }
            if (Request.QueryString["GetPageCount"] == "1")
            {
                return 1;
            }
            string content;
            using (CalbeRio.SystemModule.Template.IPage pages = (CalbeRio.SystemModule.Template.IPage)manager.CreateObject("Template.Page", 0, channel["P1810_9_145"].ToString(), false))
            {
                content = pages.Get(page["P1810_12_165"].ToString(), page["P1810_12_166"].ToString())["P1810_12_168"].ToString();
            }
            string cached = manager.GetCachedTemplatePath(page["P1810_12_165"].ToString(), channel["P1810_9_145"].ToString(), false) + pathInTemplate;
            manager.MakeSureFolderExist(Path.GetDirectoryName(manager.MapPath(cached)));
            File.WriteAllText(manager.MapPath(cached), System.Text.RegularExpressions.Regex.Replace(content, "<%@\\s*(Page|Control).*?%>", m => System.Text.RegularExpressions.Regex.Replace(m.Value, "\\s(Object|PathInChannel|Mark|RunAt)=\"[^\"]*\"", "")));
            StringWriter writer = new StringWriter();
            Server.Execute(cached, writer);
            manager.MakeSureFolderExist(Path.GetDirectoryName(manager.MapPath(path)));
            File.WriteAllText(manager.MapPath(path), writer.ToString());
            return path;
        }
        throw new Exception("lang_page_not_exist");
    }

    // calberio.aspx?/<路径>：按重写规则调用实例对象的操作，或转到规则的目标地址
    private void Rewrite(IManager manager, string path)
    {
        foreach (DataRow rule in ((Manager)manager).Rewrites.Rows)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(path, rule["P1810_45_376"].ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                continue;
            }
            string query = path.IndexOf('?') == -1 ? "" : "&" + path.Substring(path.IndexOf('?') + 1);
            if (!String.IsNullOrEmpty(rule["P1810_45_379"].ToString()))
            {
                DataRow[] instances = manager.Instances.Select("P1810_3_55='" + rule["P1810_45_378"] + "'");
                Server.Transfer("calberio.aspx?Action=Service&InstanceID=" + (instances.Length == 0 ? 0 : instances[0]["P1810_3_56"]) + "&Object=" + rule["P1810_45_379"] + "&Operation=" + rule["P1810_45_450"] + "&Lang=" + rule["P1810_45_451"] + query, true);
            }
            string target = System.Text.RegularExpressions.Regex.Replace(path, rule["P1810_45_376"].ToString(), rule["P1810_45_377"].ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (Convert.ToBoolean(rule["P1810_45_353"]))
            {
                Response.RedirectPermanent(target, true);
            }
            Server.Transfer(target.TrimStart('/'), true);
        }
        Response.StatusCode = 404;
        Response.End();
    }

    // DataTable变成行对象的数组，DBNull变成null，Guid和时间变成字符串
    private static object ToJson(object value)
    {
        if (value == null || value is DBNull)
        {
            return null;
        }
        if (value is Guid)
        {
            return value.ToString();
        }
        if (value is DateTime)
        {
            return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
        }
        DataTable table = value as DataTable;
        if (table != null)
        {
            List<object> rows = new List<object>();
            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                foreach (DataColumn column in table.Columns)
                {
                    item[column.ColumnName] = ToJson(row[column]);
                }
                rows.Add(item);
            }
            return rows;
        }
        System.Collections.IDictionary dictionary = value as System.Collections.IDictionary;
        if (dictionary != null)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            foreach (System.Collections.DictionaryEntry entry in dictionary)
            {
                item[entry.Key.ToString()] = ToJson(entry.Value);
            }
            return item;
        }
        if (value is System.Collections.IEnumerable && !(value is string))
        {
            List<object> items = new List<object>();
            foreach (object item in (System.Collections.IEnumerable)value)
            {
                items.Add(ToJson(item));
            }
            return items;
        }
        return value;
    }
</script>
