/*
 * Exercises the System module's objects end to end through the shared Site fixture, always on
 * instance 0. Each test adds records with Call, takes the GUID the Add job returns, and turns it
 * into the integer inner id that Modify, Move and Delete expect. It gets that id either from the
 * object's GetInnerIDFromGuid job or from the Inner helper, which scans a List result. Outcomes
 * are checked through List rows, the database's table and column names, Upload paths, or raw Get
 * responses. Several tests delete what they add, and the Language test relies on no other language
 * being left behind.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>The System module's database-backed objects, through calberio.aspx.</summary>
    [Collection("Site")]
    public class SystemTests
    {
        /// <summary>
        /// GUID passed as InstanceID or BindingInstanceID wherever a channel, privilege, permission
        /// or rewrite rule needs an existing instance to attach to.
        /// </summary>
        private const string SystemID = "60e576fb-24bf-4cfa-8756-f69d4c13fe46";
        /// <summary>
        /// Tiny image bytes sent by every Upload in this class, including the one named p.swf; the
        /// tests check only the returned path, never the stored content.
        /// </summary>
        private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==");
        /// <summary>
        /// One Site shared by every class in the "Site" collection; xUnit runs that collection's
        /// tests one at a time, so session and database state carry over between tests.
        /// </summary>
        private readonly Site _site;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts logged in as the default
        /// administrator. Calling Login with no arguments is also how tests switch back after
        /// acting as another account.
        /// </summary>
        public SystemTests(Site site)
        {
            _site = site;
            _site.Login();
        }

        /// <summary>
        /// Lists obj on instance 0, picks the single row whose idColumn equals the GUID, and
        /// returns that row's innerColumn as an int. Single throws if zero or several rows match,
        /// and the cast throws if the column is not a boxed int.
        /// </summary>
        private int Inner(string obj, string idColumn, string innerColumn, string id)
        {
            return (int)_site.List(0, obj).Single(r => (string)r[idColumn] == id)[innerColumn];
        }

        [Fact]
        public void InstanceTablesAreCreatedAndDropped()
        {
            // Looks up the module by its type-name column and passes that row's P1810_5_110 value
            // as the new instance's ModuleID.
            var module = _site.List(0, "Module").First(r => (string)r["P1810_5_116"] == "CalbeRio.GuestBookModule");
            string id = (string)_site.Call(0, "Instance", "Add", null, Site.Form("ModuleID", (string)module["P1810_5_110"], "Name", "Second"));
            // The inner id is the prefix of the instance's own tables. For example, inner 7 means
            // every table whose name starts with "_7_".
            int inner = Inner("Instance", "P1810_3_55", "P1810_3_56", id);
            var tables = _site.Tables();
            Assert.Contains(tables, t => t.StartsWith("_" + inner + "_"));

            // Renames the instance and then moves it to position 1. The Condition query shows that
            // the new name survives the move.
            _site.Call(0, "Instance", "Modify", "ID=" + inner, Site.Form("Name", "Second2"));
            _site.Call(0, "Instance", "Move", "From=" + inner + "&To=1");
            Assert.Equal("Second2", _site.List(0, "Instance", "Condition=P1810_3_56=" + inner).Single()["P1810_3_58"]);

            // Deleting the instance must drop both its prefixed tables and its row.
            _site.Call(0, "Instance", "Delete", "ID=" + inner);
            Assert.DoesNotContain(_site.Tables(), t => t.StartsWith("_" + inner + "_"));
            Assert.Empty(_site.List(0, "Instance", "Condition=P1810_3_56=" + inner));
        }

        [Fact]
        public void LanguageColumnsAppearInEveryInstance()
        {
            // Adds a language with abbreviation ENG; the abbreviation becomes a column-name
            // suffix, as the NameENG check shows.
            string id = (string)_site.Call(0, "Language", "Add", null, Site.Form("Name", "English", "Ab", "ENG", "Direction", "ltr"));
            int inner = Inner("Language", "P1810_4_63", "P1810_4_64", id);
            Assert.Contains("NameENG", _site.Columns("_1_Menu"));
            // For every instance, each of its tables must have as many columns ending in ENG as
            // columns ending in CHS, so every language-dependent column got an ENG copy.
            foreach (var instance in _site.List(0, "Instance"))
                foreach (string table in _site.Tables().Where(t => t.StartsWith("_" + instance["P1810_3_56"] + "_")))
                    Assert.Equal(_site.Columns(table).Count(c => c.EndsWith("CHS")), _site.Columns(table).Count(c => c.EndsWith("ENG")));

            // Modify runs before Delete only to exercise it; the deletion must then remove the ENG
            // columns again.
            _site.Call(0, "Language", "Modify", "ID=" + inner, Site.Form("FontFamily", "Arial"));
            _site.Call(0, "Language", "Delete", "ID=" + inner);
            Assert.DoesNotContain("NameENG", _site.Columns("_1_Menu"));
            // Only one language may remain after the delete, so no other test may leave an extra
            // language behind.
            Assert.Single(_site.List(0, "Language"));
        }

        [Fact]
        public void ChannelsWithTheirMenusAndExtraInstances()
        {
            // Channel.Add takes paths, language and extension as plain form fields and returns the
            // channel's GUID.
            string id = (string)_site.Call(0, "Channel", "Add", null, Site.Form("Name", "Home", "InstanceID", SystemID, "TemplatePath", "default/", "SkinPath", "default/blue/", "Lang", "CHS", "Path", "/home/", "Extension", ".html"));
            // This object exposes GetInnerIDFromGuid, so its inner id comes straight from the job
            // instead of from a List scan.
            int inner = (int)_site.Call(0, "Channel", "GetInnerIDFromGuid", "ID=" + id);
            _site.Call(0, "Channel", "Modify", "ID=" + inner, Site.Form("Notice", "hello"));
            _site.Call(0, "Channel", "Move", "From=" + inner + "&To=1");
            // Both uploads must return a path under a "/channel/" folder.
            Assert.Contains("/channel/", _site.Upload(0, "Channel", "UploadLogo", "f", "logo.gif", Gif, "ID=" + inner));
            Assert.Contains("/channel/", _site.Upload(0, "Channel", "UploadLink", "f", "link.gif", Gif, "ID=" + inner));
            var channel = _site.List(0, "Channel").Single(r => (string)r["P1810_9_140"] == id);
            Assert.Equal("hello", channel["P1810_9_157"]);

            // Two menus under the channel; m2 is moved onto m1's position and then deleted, and
            // M1's rename must still be visible afterwards.
            string menu = (string)_site.Call(0, "Channel.Menu", "Add", null, Site.Form("ChannelID", id, "Name", "M1", "URL", "/x"));
            string menu2 = (string)_site.Call(0, "Channel.Menu", "Add", null, Site.Form("ChannelID", id, "Name", "M2", "URL", "/y"));
            int m1 = (int)_site.Call(0, "Channel.Menu", "GetInnerIDFromGuid", "ID=" + menu), m2 = (int)_site.Call(0, "Channel.Menu", "GetInnerIDFromGuid", "ID=" + menu2);
            _site.Call(0, "Channel.Menu", "Move", "From=" + m2 + "&To=" + m1);
            _site.Call(0, "Channel.Menu", "Modify", "ID=" + m1, Site.Form("Name", "M1b"));
            _site.Call(0, "Channel.Menu", "Delete", "ID=" + m2);
            Assert.Equal("M1b", _site.List(0, "Channel.Menu").Single(r => (string)r["P1810_54_457"] == menu)["P1810_54_461"]);

            // An extra instance binds the channel to SystemID with a mark. Its Modify changes only
            // the mark, and the check reads it back through the GUID column.
            string extra = (string)_site.Call(0, "Channel.ExtraInstance", "Add", null, Site.Form("ChannelID", id, "BindingInstanceID", SystemID, "Mark", "m1"));
            int e1 = (int)_site.Call(0, "Channel.ExtraInstance", "GetInnerIDFromGuid", "ID=" + extra);
            _site.Call(0, "Channel.ExtraInstance", "Modify", "ID=" + e1, Site.Form("Mark", "m2"));
            Assert.Equal("m2", _site.List(0, "Channel.ExtraInstance").Single(r => (string)r["P1810_10_134"] == extra)["P1810_10_139"]);
            _site.Call(0, "Channel.ExtraInstance", "Delete", "ID=" + e1);

            // Deleting the channel must remove its row from the list.
            _site.Call(0, "Channel", "Delete", "ID=" + inner);
            Assert.DoesNotContain(_site.List(0, "Channel"), r => (string)r["P1810_9_140"] == id);
        }

        [Fact]
        public void MenusCountHitsAndDownloads()
        {
            string category = (string)_site.Call(0, "MenuCategory", "Add", null, Site.Form("Name", "Top"));
            string category2 = (string)_site.Call(0, "MenuCategory", "Add", null, Site.Form("Name", "Side"));
            // Both categories come from a List scan, because the test uses Inner here rather than
            // GetInnerIDFromGuid.
            int c1 = Inner("MenuCategory", "P1810_25_274", "P1810_25_275", category), c2 = Inner("MenuCategory", "P1810_25_274", "P1810_25_275", category2);
            _site.Call(0, "MenuCategory", "Move", "From=" + c2 + "&To=" + c1);
            _site.Call(0, "MenuCategory", "Modify", "ID=" + c1, Site.Form("Name", "Top2"));

            string menu = (string)_site.Call(0, "Menu", "Add", null, Site.Form("CategoryID", category, "Name", "About", "Path", "/about"));
            int inner = (int)_site.Call(0, "Menu", "GetInnerIDFromGuid", "ID=" + menu);
            // Two hit increments and one download increment must read back as exactly 2 and 1 on
            // this new menu.
            _site.Call(0, "Menu", "IncrementHitCount", "ID=" + inner);
            _site.Call(0, "Menu", "IncrementHitCount", "ID=" + inner);
            _site.Call(0, "Menu", "IncrementDownCount", "ID=" + inner);
            Assert.Equal(2, _site.Call(0, "Menu", "GetHitCount", "ID=" + inner));
            Assert.Equal(1, _site.Call(0, "Menu", "GetDownCount", "ID=" + inner));
            // Thumbnail and file uploads both land under a "/menu/" folder.
            Assert.Contains("/menu/", _site.Upload(0, "Menu", "UploadThumbnail", "f", "t.gif", Gif, "ID=" + inner));
            Assert.Contains("/menu/", _site.Upload(0, "Menu", "UploadFile", "f", "file.gif", Gif, "ID=" + inner));
            _site.Call(0, "Menu", "Modify", "ID=" + inner, Site.Form("Name", "About us"));
            // A second menu without a Path is moved onto the first menu's position; the first menu
            // keeps its renamed value.
            string menu2 = (string)_site.Call(0, "Menu", "Add", null, Site.Form("CategoryID", category, "Name", "Contact"));
            _site.Call(0, "Menu", "Move", "From=" + (int)_site.Call(0, "Menu", "GetInnerIDFromGuid", "ID=" + menu2) + "&To=" + inner);
            Assert.Equal("About us", _site.List(0, "Menu").Single(r => (string)r["P1810_24_261"] == menu)["P1810_24_265"]);
            // Category c2 is deleted only after the menu; c1 and the second menu stay in the
            // database.
            _site.Call(0, "Menu", "Delete", "ID=" + inner);
            _site.Call(0, "MenuCategory", "Delete", "ID=" + c2);
            Assert.DoesNotContain(_site.List(0, "MenuCategory"), r => (string)r["P1810_25_274"] == category2);
        }

        [Fact]
        public void LinksAndTheirCategories()
        {
            string category = (string)_site.Call(0, "LinkCategory", "Add", null, Site.Form("Name", "Friends"));
            string category2 = (string)_site.Call(0, "LinkCategory", "Add", null, Site.Form("Name", "Others"));
            // Both GUID-to-inner and inner-to-GUID lookups are checked, and they must round-trip.
            int c1 = (int)_site.Call(0, "LinkCategory", "GetInnerIDFromGuid", "ID=" + category), c2 = (int)_site.Call(0, "LinkCategory", "GetInnerIDFromGuid", "ID=" + category2);
            Assert.Equal(category, _site.Call(0, "LinkCategory", "GetGuidFromInnerID", "ID=" + c1));
            // Joining ids with "|" applies each flag job to both categories in one call.
            foreach (string op in new[] { "Display", "Recommend", "Hold" })
            {
                _site.Call(0, "LinkCategory", op, "ID=" + c1 + "|" + c2);
            }
            // The three move variants are called with the same From and To values.
            _site.Call(0, "LinkCategory", "MoveRecommend", "From=" + c2 + "&To=" + c1);
            _site.Call(0, "LinkCategory", "MoveHold", "From=" + c2 + "&To=" + c1);
            _site.Call(0, "LinkCategory", "Move", "From=" + c2 + "&To=" + c1);
            // The Un- jobs run on c2 alone, so at least the flag column checked next must read
            // false for c2.
            foreach (string op in new[] { "UnDisplay", "UnRecommend", "UnHold" })
            {
                _site.Call(0, "LinkCategory", op, "ID=" + c2);
            }
            var row = _site.List(0, "LinkCategory").Single(r => (string)r["P1810_49_354"] == category2);
            Assert.Equal(false, row["P1810_49_361"]);
            Assert.Contains("/data/", _site.Upload(0, "LinkCategory", "UploadPicture", "f", "p.gif", Gif, "ID=" + c1));
            _site.Call(0, "LinkCategory", "Modify", "ID=" + c1, Site.Form("Name", "Friends2"));

            // The second link has no URL. Check must set P1810_46_402 to true before UnCheck runs.
            string link = (string)_site.Call(0, "Link", "Add", null, Site.Form("CategoryID", category, "Name", "Example", "URL", "http://example.invalid/"));
            string link2 = (string)_site.Call(0, "Link", "Add", null, Site.Form("CategoryID", category, "Name", "Other"));
            int l1 = (int)_site.Call(0, "Link", "GetInnerIDFromGuid", "ID=" + link), l2 = (int)_site.Call(0, "Link", "GetInnerIDFromGuid", "ID=" + link2);
            _site.Call(0, "Link", "Check", "ID=" + l1);
            Assert.Equal(true, _site.List(0, "Link").Single(r => (string)r["P1810_46_389"] == link)["P1810_46_402"]);
            _site.Call(0, "Link", "UnCheck", "ID=" + l1);
            _site.Call(0, "Link", "Move", "From=" + l2 + "&To=" + l1);
            _site.Call(0, "Link", "Modify", "ID=" + l1, Site.Form("Name", "Example2"));
            Assert.Contains("/data/", _site.Upload(0, "Link", "UploadLogo", "f", "l.gif", Gif, "ID=" + l1));
            // Link2 is deleted explicitly; deleting c2 afterwards removes a category with no links
            // in it.
            _site.Call(0, "Link", "Delete", "ID=" + l2);
            _site.Call(0, "LinkCategory", "Delete", "ID=" + c2);
            Assert.DoesNotContain(_site.List(0, "Link"), r => (string)r["P1810_46_389"] == link2);
        }

        [Fact]
        public void RoleRightsDecideWhatAnAdministratorMayDo()
        {
            // HasPrivilegeByDefault is false, so an administrator in this role starts with no
            // rights at all.
            string role = (string)_site.Call(0, "Role", "Add", null, Site.Form("Name", "Readers", "HasPrivilegeByDefault", "false"));
            int r1 = Inner("Role", "P1810_29_295", "P1810_29_296", role);
            _site.Call(0, "Role", "Modify", "ID=" + r1, Site.Form("Description", "may list"));
            // Adds the administrator "reader" in the new role; this account is not deleted at the
            // end of the test.
            _site.Call(0, "Admin", "Add", null, Site.Form("Name", "reader", "Password", "reader123", "Email", "reader@localhost", "RoleID", role));
            _site.Login("reader", "reader123");
            // A refused job surfaces as JobException, and its message is the error key.
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => _site.Call(0, "OnlineService", "List")).Message);

            _site.Login();
            // A privilege for OnlineService/List is keyed by role, instance and language. ObjectID
            // and OperationID are fresh GUIDs, so the match must come from the names.
            string privilege = (string)_site.Call(0, "Privilege", "Add", null, Site.Form("RoleID", role, "InstanceID", SystemID, "Lang", "CHS", "ObjectName", "OnlineService", "OperationName", "List", "ObjectID", Guid.NewGuid().ToString(), "OperationID", Guid.NewGuid().ToString()));
            int p1 = (int)_site.Call(0, "Privilege", "GetInnerIDFromGuid", "ID=" + privilege);
            _site.Call(0, "Privilege", "Modify", "ID=" + p1, Site.Form("Lang", "CHS"));
            // The service is added as the full administrator, so the reader has a record to list
            // and later to modify.
            string service = (string)_site.Call(0, "OnlineService", "Add", null, Site.Form("Name", "Help", "Type", "QQ", "Account", "10000"));
            _site.Login("reader", "reader123");
            Assert.Contains(_site.List(0, "OnlineService"), r => (string)r["P1810_53_441"] == service);
            // The List privilege does not grant Add, which is still refused.
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => _site.Call(0, "OnlineService", "Add", null, Site.Form("Name", "x"))).Message);

            _site.Login();
            // A Permission grants Modify on the one record named by RecordID, with IsAllowed true.
            string permission = (string)_site.Call(0, "Permission", "Add", null, Site.Form("RoleID", role, "InstanceID", SystemID, "Lang", "CHS", "ObjectName", "OnlineService", "OperationName", "Modify", "ObjectID", Guid.NewGuid().ToString(), "OperationID", Guid.NewGuid().ToString(), "RecordID", service, "IsAllowed", "true"));
            int pm = (int)_site.Call(0, "Permission", "GetInnerIDFromGuid", "ID=" + permission);
            _site.Call(0, "Permission", "Modify", "ID=" + pm, Site.Form("IsAllowed", "true"));
            int s1 = Inner("OnlineService", "P1810_53_441", "P1810_53_442", service);
            _site.Login("reader", "reader123");
            // This Modify must not throw now that the permission exists.
            _site.Call(0, "OnlineService", "Modify", "ID=" + s1, Site.Form("Name", "Help desk"));

            _site.Login();
            // Removing both grants must bring back the original refusal for List.
            _site.Call(0, "Permission", "Delete", "ID=" + pm);
            _site.Call(0, "Privilege", "Delete", "ID=" + p1);
            _site.Login("reader", "reader123");
            Assert.Throws<JobException>(() => _site.Call(0, "OnlineService", "List"));
            _site.Login();
            // Deleting the role must also remove every privilege row that references it.
            _site.Call(0, "Role", "Delete", "ID=" + r1);
            Assert.Empty(_site.List(0, "Privilege", "Condition=P1810_30_303=" + role));
        }

        [Fact]
        public void OnlineServicesPaymentsAndPlayers()
        {
            string a = (string)_site.Call(0, "OnlineService", "Add", null, Site.Form("Name", "A", "Type", "QQ", "Account", "1"));
            string b = (string)_site.Call(0, "OnlineService", "Add", null, Site.Form("Name", "B", "Type", "QQ", "Account", "2"));
            int ia = Inner("OnlineService", "P1810_53_441", "P1810_53_442", a), ib = Inner("OnlineService", "P1810_53_441", "P1810_53_442", b);
            // Moves B onto A's position and then deletes B; A is left in place.
            _site.Call(0, "OnlineService", "Move", "From=" + ib + "&To=" + ia);
            _site.Call(0, "OnlineService", "Delete", "ID=" + ib);

            // An offline payment with rate 1 is renamed, given a logo under "/payment/", read back
            // by GUID, and deleted.
            string payment = (string)_site.Call(0, "Payment", "Add", null, Site.Form("Name", "Bank", "Type", "Offline", "Account", "123", "Rate", "1", "IsOnline", "false"));
            int pay = (int)_site.Call(0, "Payment", "GetInnerIDFromGuid", "ID=" + payment);
            _site.Call(0, "Payment", "Modify", "ID=" + pay, Site.Form("Name", "Bank2"));
            Assert.Contains("/payment/", _site.Upload(0, "Payment", "UploadLogo", "f", "b.gif", Gif, "ID=" + pay));
            Assert.Equal("Bank2", _site.List(0, "Payment").Single(r => (string)r["P1810_20_224"] == payment)["P1810_20_226"]);
            _site.Call(0, "Payment", "Delete", "ID=" + pay);

            // The Code field holds a {#Url#} placeholder, and Rule is a regular expression that
            // matches URLs ending in .flv.
            string player = (string)_site.Call(0, "Player", "Add", null, Site.Form("Name", "Flash", "Type", "flv", "Code", "<embed src=\"{#Url#}\"/>", "Rule", @"\.flv$"));
            int pl = (int)_site.Call(0, "Player", "GetInnerIDFromGuid", "ID=" + player);
            _site.Call(0, "Player", "Modify", "ID=" + pl, Site.Form("Name", "Flash2"));
            Assert.Contains("/player/", _site.Upload(0, "Player", "UploadFile", "f", "p.swf", Gif, "ID=" + pl));
            // Writes one script file per player to cache/player/<inner>.js under the site root.
            _site.Call(0, "Player", "CreateAllCodeFile");
            Assert.True(File.Exists(Path.Combine(_site.Root, "cache", "player", pl + ".js")));
            // Parse matches the flv URL against the players' rules and returns JSON that must name
            // this player's inner id.
            Assert.Contains("\"innerId\":\"" + pl + "\"", (string)_site.Call(0, "Player", "Parse", "Url=http://v.example.invalid/a.flv&Type=flv"));
            // Moving the player onto its own position must not fail.
            _site.Call(0, "Player", "Move", "From=" + pl + "&To=" + pl);
            _site.Call(0, "Player", "Delete", "ID=" + pl);
        }

        [Fact]
        public void RewriteRulesRunJobsAndRedirect()
        {
            // Maps /languages, with an optional trailing slash, to the Language List job of
            // instance SystemID in CHS.
            string rule = (string)_site.Call(0, "Rewrite", "Add", null, Site.Form("LookFor", "^/languages/?$", "InstanceID", SystemID, "Lang", "CHS", "ObjectFullName", "Language", "Operation", "List"));
            // Redirect rule: the $1 capture is put into SendTo, and Is301 makes the redirect
            // permanent.
            _site.Call(0, "Rewrite", "Add", null, Site.Form("LookFor", "^/old/(.*)$", "SendTo", "/calberio.aspx?/$1", "Is301", "true"));
            // A plain Get of the rewritten path returns the language list JSON, which includes the
            // CHS row.
            Assert.Contains("\"P1810_4_65\":\"CHS\"", _site.Get("calberio.aspx?/languages"));
            // "/old/languages" captures "languages", so the 301 Location must be
            // "/calberio.aspx?/languages".
            _site.Get("calberio.aspx?/old/languages");
            Assert.Equal(301, _site.LastStatus);
            Assert.Equal("/calberio.aspx?/languages", _site.LastLocation);

            int inner = Inner("Rewrite", "P1810_45_374", "P1810_45_375", rule);
            // After LookFor changes, the new pattern ^/langs$ must route to the same job.
            _site.Call(0, "Rewrite", "Modify", "ID=" + inner, Site.Form("LookFor", "^/langs$"));
            Assert.Contains("\"P1810_4_65\":\"CHS\"", _site.Get("calberio.aspx?/langs"));
            _site.Call(0, "Rewrite", "Delete", "ID=" + inner);
            // With the rule deleted, the path no longer resolves and the request fails with a
            // WebException.
            Assert.Throws<System.Net.WebException>(() => _site.Get("calberio.aspx?/langs"));
        }
    }
}
