// The example pages under admin/: each class gives its page library base the page's path in the template.
public class PrivilegeListPage : CalbeRio.Lib.SystemModule.Privilege.List
{
    public PrivilegeListPage() : base("admin/privilege.aspx") { }
}

public class SystemPage : CalbeRio.Lib.SystemPageBase
{
    public SystemPage() : base("admin/system.aspx") { }
}

public class SubInstancesPage : CalbeRio.Lib.MultiUserAdminPageBase
{
    public SubInstancesPage() : base("admin/subinstances.aspx") { }

    protected override void OnLoad(System.EventArgs e)
    {
        base.OnLoad(e);
        if (!string.IsNullOrEmpty(Request.QueryString["Default"]))
        {
            string[] value = Request.QueryString["Default"].Split('|');
            SetDefaultSubInstance(InstanceID.ToString(), value[0], value[1]);
        }
    }
}

public class VEditPage : CalbeRio.Lib.VEditBase
{
    public VEditPage() : base("admin/vedit.aspx") { }
}
