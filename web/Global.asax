<%@ Application Language="C#" %>
<script runat="server">
    // 启动时创建管理器，读入（第一次启动时创建）系统
    void Application_Start(object sender, EventArgs e)
    {
        CalbeRio.Manager manager = new CalbeRio.Manager();
        manager.InitSystem();
        Application["Manager"] = manager;
        System.Web.Hosting.HostingEnvironment.RegisterVirtualPathProvider(new InstancePathProvider());
    }

    // 后台频道地址中的实例编号（/admin/3/page.aspx，见UserControl.InstanceID）指向同一页面（/admin/page.aspx）
    public class InstancePathProvider : System.Web.Hosting.VirtualPathProvider
    {
        private static string Strip(string virtualPath)
        {
            return System.Text.RegularExpressions.Regex.Replace(virtualPath, @"^(/[^/]+/)\d+/", "$1");
        }

        public override bool FileExists(string virtualPath)
        {
            return Previous.FileExists(virtualPath) || Previous.FileExists(Strip(virtualPath));
        }

        public override System.Web.Hosting.VirtualFile GetFile(string virtualPath)
        {
            return Previous.FileExists(virtualPath) ? Previous.GetFile(virtualPath) : new Page(virtualPath, Previous.GetFile(Strip(virtualPath)));
        }

        public override System.Web.Caching.CacheDependency GetCacheDependency(string virtualPath, System.Collections.IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            return null;
        }

        private class Page : System.Web.Hosting.VirtualFile
        {
            private readonly System.Web.Hosting.VirtualFile _file;
            public Page(string virtualPath, System.Web.Hosting.VirtualFile file) : base(virtualPath) { _file = file; }
            public override System.IO.Stream Open() { return _file.Open(); }
        }
    }
</script>
