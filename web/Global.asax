<%@ Application Language="C#" %>
<script runat="server">
    // 启动时创建管理器，读入（第一次启动时创建）系统
    void Application_Start(object sender, EventArgs e)
    {
        CalbeRio.Manager manager = new CalbeRio.Manager();
        manager.InitSystem();
        Application["Manager"] = manager;
    }
</script>
