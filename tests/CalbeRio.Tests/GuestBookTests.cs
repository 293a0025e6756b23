/*
 * Tests the guest book module instance: messages added, replied to, checked, HTML-encoded and
 * deleted; visitor posting once a privilege is granted; types and categories whose renames follow
 * into messages; and basic settings written to the instance's config file. The constructor finds
 * the instance row whose P1810_3_58 value is GuestBook. It keeps both the int number of that row,
 * used for job calls, and its string ID, used for the privilege and the config lookup.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace CalbeRio.Tests
{
    [Collection("Site")]
    public class GuestBookTests
    {
        private readonly Site _site;
        private readonly int _gb;
        private readonly string _instance;

        public GuestBookTests(Site site)
        {
            _site = site;
            _site.Login();
            // Single fails the constructor unless exactly one GuestBook instance is listed.
            var instance = _site.List(0, "Instance").Single(r => (string)r["P1810_3_58"] == "GuestBook");
            _gb = (int)instance["P1810_3_56"];
            _instance = (string)instance["P1810_3_55"];
        }

        private string Post(string form)
        {
            return (string)_site.Call(_gb, "GuestBook", "Add", null, form);
        }

        private System.Collections.Generic.Dictionary<string, object> Message(string id)
        {
            // SingleOrDefault returns null once the message is deleted, which the delete
            // assertions depend on.
            return _site.List(_gb, "GuestBook", "Condition=P2080_1_1=" + id).SingleOrDefault();
        }

        [Fact]
        public void MessagesAreAddedRepliedCheckedEncodedAndDeleted()
        {
            _site.Login();
            // While logged in as admin, the poster is stored as admin in P2080_1_41, and a new
            // message starts with P2080_1_16 false.
            string first = Post(Site.Form("Name", "Li", "Email", "li@localhost", "Subject", "Hello", "Content", "<b>nice</b> site"));
            string second = Post(Site.Form("Name", "Wang", "Subject", "Hi", "Content", "second"));
            var row = Message(first);
            Assert.Equal("Li", row["P2080_1_3"]);
            Assert.Equal(false, row["P2080_1_16"]);
            Assert.Equal("admin", row["P2080_1_41"]);
            int a = (int)row["P2080_1_2"], b = (int)Message(second)["P2080_1_2"];

            // A Modify with a Reply also stores admin in P2080_1_42 and fills P2080_1_11, besides
            // changing the subject.
            _site.Call(_gb, "GuestBook", "Modify", "ID=" + a, Site.Form("Reply", "Thank you", "Subject", "Hello!"));
            row = Message(first);
            Assert.Equal("Thank you", row["P2080_1_12"]);
            Assert.Equal("admin", row["P2080_1_42"]);
            Assert.NotNull(row["P2080_1_11"]);
            Assert.Equal("Hello!", row["P2080_1_7"]);

            // Several IDs are joined with | in one ID parameter. The count that follows finds both
            // messages checked from a upward.
            _site.Call(_gb, "GuestBook", "Check", "ID=" + a + "|" + b);
            Assert.Equal(true, Message(second)["P2080_1_16"]);
            Assert.Equal(2, _site.List(_gb, "GuestBook", "Condition=P2080_1_16=true AND P2080_1_2>=" + a).Count);
            _site.Call(_gb, "GuestBook", "UnCheck", "ID=" + a);
            Assert.Equal(false, Message(first)["P2080_1_16"]);

            // HtmlEncode takes no ID. It rewrites the stored content, so "<b>nice</b> site"
            // becomes "&lt;b&gt;nice&lt;/b&gt; site".
            _site.Call(_gb, "GuestBook", "HtmlEncode");
            Assert.Equal("&lt;b&gt;nice&lt;/b&gt; site", Message(first)["P2080_1_9"]);

            _site.Call(_gb, "GuestBook", "Delete", "ID=" + a + "|" + b);
            Assert.Null(Message(first));
            Assert.Null(Message(second));
        }

        [Fact]
        public void VisitorsMayPostOnceGrantedButNotManage()
        {
            _site.Login();
            // Logging in then out leaves the session anonymous, whatever state earlier tests left.
            _site.Logout();
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => Post(Site.Form("Name", "Zhao", "Content", "x"))).Message);

            _site.Login();
            // The object and operation IDs for the privilege are read from the module's
            // module.config. The GuestBook object and its Add operation are found there by name.
            var config = new XmlDocument();
            config.Load(Path.Combine(_site.Root, "module", "CalbeRio.GuestBookModule", "module.config"));
            XmlNode guestBook = config.SelectSingleNode("//Object[Name='GuestBook']");
            // The empty RoleID is how this privilege is granted to the anonymous visitor. Its
            // string ID is kept so the grant can be removed at the end.
            string privilege = (string)_site.Call(0, "Privilege", "Add", null, Site.Form("RoleID", "", "InstanceID", _instance, "Lang", "CHS",
                "ObjectID", guestBook.SelectSingleNode("ID").InnerText, "ObjectName", "GuestBook",
                "OperationID", guestBook.SelectSingleNode("Operations/Operation[Name='Add']/ID").InnerText, "OperationName", "Add"));

            _site.Logout();
            // The visitor may now add messages, but listing and Check are still refused.
            string id = Post(Site.Form("Name", "Zhao", "Subject", "From a visitor", "Content", "x", "IsChecked", "false"));
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => _site.List(_gb, "GuestBook")).Message);
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => _site.Call(_gb, "GuestBook", "Check", "ID=1")).Message);

            _site.Login();
            var row = Message(id);
            Assert.Equal("From a visitor", row["P2080_1_7"]);
            Assert.Null(row["P2080_1_41"]);
            Assert.Equal("127.0.0.1", row["P2080_1_13"]);
            // The privilege is deleted by the inner ID found from its string ID, so later tests
            // see visitors refused again.
            _site.Call(0, "Privilege", "Delete", "ID=" + _site.List(0, "Privilege", "Condition=P1810_30_301=" + privilege).Single()["P1810_30_302"]);
            _site.Call(_gb, "GuestBook", "Delete", "ID=" + row["P2080_1_2"]);
        }

        [Fact]
        public void TypesAreAddedRenamedAndDeletedAndTheirNameFollowsIntoMessages()
        {
            _site.Login();
            string type = (string)_site.Call(_gb, "Type", "Add", null, Site.Form("Name", "Praise"));
            var row = _site.List(_gb, "Type", "Condition=P2080_2_18=" + type).Single();
            Assert.Equal("Praise", row["P2080_2_20"]);
            int inner = (int)row["P2080_2_19"];
            string message = Post(Site.Form("Name", "Li", "Content", "x", "TypeID", type, "TypeName", "Praise"));

            // Renaming the type also changes the type name held in the message that references it.
            _site.Call(_gb, "Type", "Modify", "ID=" + inner, Site.Form("Name", "Thanks"));
            Assert.Equal("Thanks", _site.List(_gb, "Type", "Condition=P2080_2_19=" + inner).Single()["P2080_2_20"]);
            Assert.Equal("Thanks", Message(message)["P2080_1_32"]);

            _site.Call(_gb, "Type", "Delete", "ID=" + inner);
            Assert.Empty(_site.List(_gb, "Type", "Condition=P2080_2_19=" + inner));
            _site.Call(_gb, "GuestBook", "Delete", "ID=" + Message(message)["P2080_1_2"]);
        }

        [Fact]
        public void CategoriesFormATreeThatMovesAndDeletesWithItsChildren()
        {
            _site.Login();
            string a = (string)_site.Call(_gb, "Category", "Add", null, Site.Form("Name", "A"));
            string b = (string)_site.Call(_gb, "Category", "Add", null, Site.Form("Name", "B", "ParentID", a));
            string c = (string)_site.Call(_gb, "Category", "Add", null, Site.Form("Name", "C"));
            var rows = _site.List(_gb, "Category");
            var ra = rows.Single(r => (string)r["P2080_3_23"] == a);
            var rb = rows.Single(r => (string)r["P2080_3_23"] == b);
            var rc = rows.Single(r => (string)r["P2080_3_23"] == c);
            // B's path is "0." plus A's inner ID, and its parent is A's string ID.
            Assert.Equal("0." + ra["P2080_3_24"], rb["P2080_3_28"]);
            Assert.Equal(a, rb["P2080_3_25"]);
            string message = Post(Site.Form("Name", "Li", "Content", "x", "CategoryID", a, "CategoryName", "A"));

            _site.Call(_gb, "Category", "Modify", "ID=" + ra["P2080_3_24"], Site.Form("Name", "A2"));
            Assert.Equal("A2", Message(message)["P2080_1_34"]);

            // Moving C to A lists C ahead of A, giving the order c, a, b.
            _site.Call(_gb, "Category", "Move", "From=" + rc["P2080_3_24"] + "&To=" + ra["P2080_3_24"]);
            var order = _site.List(_gb, "Category").Select(r => (string)r["P2080_3_23"]).Where(id => id == a || id == b || id == c).ToList();
            Assert.Equal(new[] { c, a, b }, order);

            // Deleting A also removes its child B, leaving only C of the three.
            _site.Call(_gb, "Category", "Delete", "ID=" + ra["P2080_3_24"]);
            Assert.Equal(new[] { c }, _site.List(_gb, "Category").Select(r => (string)r["P2080_3_23"]).Where(id => id == a || id == b || id == c));
            _site.Call(_gb, "Category", "Delete", "ID=" + rc["P2080_3_24"]);
            _site.Call(_gb, "GuestBook", "Delete", "ID=" + Message(message)["P2080_1_2"]);
        }

        [Fact]
        public void BasicSettingsAreSavedInTheInstanceConfig()
        {
            _site.Login();
            _site.Call(_gb, "InstanceConfig", "SetBasicSettings", null, Site.Form("IsNeedToCheck", "true", "EnableHtmlEditor", "false"));
            // The instance.config file is found by searching everything below the site root for
            // the one path that contains this instance's ID.
            string file = Directory.GetFiles(_site.Root, "instance.config", SearchOption.AllDirectories).Single(f => f.Contains(_instance));
            var config = new XmlDocument();
            config.Load(file);
            Assert.Equal("true", config.SelectSingleNode("//BasicSettings/IsNeedToCheck").InnerText);
            Assert.Equal("false", config.SelectSingleNode("//BasicSettings/EnableHtmlEditor").InnerText);
        }
    }
}
