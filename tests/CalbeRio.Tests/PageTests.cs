/*
 * Drives the site's admin and member pages over HTTP through the shared Site fixture and checks
 * the HTML or JSON they return. Each test first sets the session with Login or Logout, because
 * Site keeps one cookie jar for every test in the "Site" collection. Some tests then create
 * records through Call and List, such as roles, privileges, channels, instances and users, before
 * fetching a page and matching its text. Page checks are plain substring or regex matches on the
 * response body. The redirect test reads LastStatus and LastLocation, which Send records on every
 * request.
 */
using System;
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>The page library (005) through the example pages under web/admin.</summary>
    [Collection("Site")]
    public class PageTests
    {
        /// <summary>
        /// Shared fixture injected by xUnit for the "Site" collection. Its session carries over
        /// between tests, so each test sets its own login state before fetching anything.
        /// </summary>
        private readonly Site _site;

        public PageTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void AdminPagesSendVisitorsToTheLogin()
        {
            // Logout only swaps in an empty cookie jar, so the request goes out with no session.
            // Send does not follow redirects, which is what lets the 302 and its Location be
            // asserted.
            _site.Logout();
            _site.Get("admin/system.aspx");
            Assert.Equal(302, _site.LastStatus);
            Assert.Equal("/admin/login", _site.LastLocation);
        }

        [Fact]
        public void SystemPageShowsItsInstance()
        {
            _site.Login();
            string page = _site.Get("admin/system.aspx");
            Assert.Contains("<h1>System</h1>", page);
            // The page must render this exact link, with its instance segment and module namespace
            // in the path.
            Assert.Contains("/admin/1/module/CalbeRio.SystemModule/template/admin/page/file_manager/select.aspx", page);
        }

        [Fact]
        public void PrivilegeListMarksWhatTheRoleHolds()
        {
            _site.Login();
            // Role Add answers with the new role's ID string. That ID is reused as RoleID in the
            // privilege form and in the page query.
            string role = (string)_site.Call(0, "Role", "Add", null, Site.Form("Name", "Auditors"));
            // Finds the "Log" object among the system module's objects. Single fails the test
            // unless exactly one row matches.
            var admin = _site.List(0, "Module.Object", "Condition=P1810_6_105=CalbeRio.SystemModule").Single(r => (string)r["P1810_6_106"] == "Log");
            // Picks that object's List operation, filtering operations by module and by the
            // object's P1810_6_103 value taken from the row above.
            var list = _site.List(0, "Module.Object.Operation", "Condition=P1810_8_98=CalbeRio.SystemModule and P1810_8_100=" + admin["P1810_6_103"]).Single(r => (string)r["P1810_8_101"] == "List");
            // Grants the new role List on Log, using a fixed instance GUID; the object and
            // operation IDs come from the two rows just looked up.
            _site.Call(0, "Privilege", "Add", null, Site.Form("RoleID", role, "InstanceID", "60e576fb-24bf-4cfa-8756-f69d4c13fe46", "Lang", "CHS", "ObjectID", (string)admin["P1810_6_102"], "OperationID", (string)list["P1810_8_96"], "ObjectName", "Log", "OperationName", "List"));

            string page = _site.Get("admin/privilege.aspx?RoleID=" + role);
            // The regex allows any number of not-held spans before the held one. It passes
            // whatever order the other Log operations are rendered in, as long as List appears as
            // held with a numeric data-privilege.
            Assert.Matches("<th>Log</th><td>\\s*(<span class=\"not-held\"[^>]*>\\w+</span>\\s*)*<span class=\"held\" data-privilege=\"\\d+\">List</span>", page);
            // Without a RoleID the page is expected to mark nothing as held.
            Assert.DoesNotContain("class=\"held\"", _site.Get("admin/privilege.aspx"));
        }

        [Fact]
        public void VisualEditorListsRecordsAsJson()
        {
            _site.Login();
            var admin = _site.List(0, "Module.Object", "Condition=P1810_6_105=CalbeRio.SystemModule").Single(r => (string)r["P1810_6_106"] == "Admin");
            // The Condition value holds '=' and quotes, so it is escaped before being put into the
            // URL.
            string json = _site.Get("admin/vedit.aspx?PageSize=5&InstanceID=1&ObjectID=" + admin["P1810_6_102"] + "&Condition=" + Uri.EscapeDataString("P1810_27_283='admin'"));
            // The answer must start as an array of objects. The check for Name:"admin" expects the
            // key without quotes, as the editor writes it.
            Assert.StartsWith("[{", json);
            Assert.Contains("Name:\"admin\"", json);
        }

        [Fact]
        public void MemberSubInstancePageStoresTheChosenDefault()
        {
            _site.Login();
            // Resolves the seeded user-module instance number, then its GUID from the Instance
            // list. Channel Add takes the GUID, while Call takes the integer.
            int users = _site.InstanceOf("CalbeRio.UserModule");
            string usersID = (string)_site.List(0, "Instance").Single(r => (int)r["P1810_3_56"] == users)["P1810_3_55"];
            // Registers a /member/ channel on the user instance with the admin/ template path; the
            // member/ URLs fetched below use this path.
            _site.Call(0, "Channel", "Add", null, Site.Form("Name", "Members", "InstanceID", usersID, "TemplatePath", "admin/", "Lang", "CHS", "Path", "/member/"));
            var module = _site.List(0, "Module").Single(r => (string)r["P1810_5_116"] == "ElleRex.GoodsModule");
            // Creates a multi-user goods-module instance. Add answers with a GUID, and the List
            // lookup turns it into the integer used in later calls and URLs.
            string id = (string)_site.Call(0, "Instance", "Add", null, Site.Form("ModuleID", (string)module["P1810_5_110"], "Name", "Shops", "IsMultiUser", "true"));
            int shops = (int)_site.List(0, "Instance").Single(r => (string)r["P1810_3_55"] == id)["P1810_3_56"];
            // The user is added on the user instance, and its returned GUID owns both
            // sub-instances added next.
            string member = (string)_site.Call(users, "User", "Add", null, Site.Form("Name", "owner", "Password", "owner123", "Email", "owner@localhost", "Mobile", "13800000000", "IsChecked", "true"));
            // North is added first and South second. Before any choice is made, the page is
            // expected to show South as the default.
            string north = (string)_site.Call(shops, "SubInstance", "Add", null, Site.Form("Name", "North", "UserID", member, "UserName", "owner"));
            _site.Call(shops, "SubInstance", "Add", null, Site.Form("Name", "South", "UserID", member, "UserName", "owner"));
            // Default is sent as GUID|inner ID, so North's inner ID is fetched here while still
            // signed in as admin.
            int northInner = (int)_site.Call(shops, "SubInstance", "GetInnerIDFromGuid", "ID=" + north);

            // Drops the admin session and signs in as the member through the user module, so the
            // page is rendered for that member.
            _site.Logout();
            _site.Call(users, "User", "Login", null, Site.Form("Name", "owner", "Password", "owner123", "Minutes", "30"));
            string page = _site.Get("member/" + shops + "/subinstances.aspx");
            Assert.Contains(">South</a> (default)", page);
            Assert.Contains(">North</a></li>", page);
            // Choosing North is a plain GET with Default=<guid>|<inner>. The page is then fetched
            // again to see the stored choice.
            _site.Get("member/" + shops + "/subinstances.aspx?Default=" + north + "|" + northInner);
            page = _site.Get("member/" + shops + "/subinstances.aspx");
            Assert.Contains(">North</a> (default)", page);
            Assert.Contains(">South</a></li>", page);
        }
    }
}
