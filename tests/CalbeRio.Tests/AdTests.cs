/*
 * Integration tests that drive the ad module of a running site through the shared Site fixture,
 * using its Call, Upload, List and Get helpers. Each test logs in as administrator, creates types,
 * positions, ads, clicks or sub-instances, and reads them back as rows keyed by column names such
 * as P1330_4_11. It then checks the stored values and the files written under site.Root. Add
 * operations return a Guid, which the helpers turn into an integer ID through GetInnerIDFromGuid.
 * Tests that switch to another identity log back in as administrator in a finally block, and most
 * delete their records at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another against the same Site, so a login made
    /// by one test is still active when the next one starts.
    /// </summary>
    [Collection("Site")]
    public class AdTests
    {
        /// <summary>
        /// The fixture is shared by every test in the collection; its login state and the records
        /// created through it persist between tests.
        /// </summary>
        private readonly Site site;
        /// <summary>
        /// Integer ID of the CalbeRio.AdModule instance; every ad-module call below addresses this
        /// instance.
        /// </summary>
        private readonly int inst;

        /// <summary>
        /// xUnit builds a new AdTests for each test, so this login and the instance lookup repeat
        /// for every test.
        /// </summary>
        public AdTests(Site site)
        {
            this.site = site;
            site.Login();
            inst = site.InstanceOf("CalbeRio.AdModule");
        }

        /// <summary>
        /// Makes two round trips. Add returns the new record's Guid, which is concatenated into
        /// "ID=" and passed to GetInnerIDFromGuid. That call yields the integer ID used by Modify
        /// and Delete and stored in column P1330_1_3.
        /// </summary>
        private int AddType(string name) =>
            (int)site.Call(inst, "Type", "GetInnerIDFromGuid", "ID=" + site.Call(inst, "Type", "Add", null, Site.Form("Name", name, "InvokeCode", "document.write(options.Titles[0]);")));

        /// <summary>
        /// Finds the type row by its integer key P1330_1_3 and returns column P1330_1_2, which
        /// AddPosition takes as its TypeID.
        /// </summary>
        private string TypeGuid(int type) => Row("Type", "P1330_1_3", type)["P1330_1_2"].ToString();

        /// <summary>
        /// Uses the same Add then GetInnerIDFromGuid chain as AddType. The fixed Width of 468 is
        /// what Position_end_to_end reads back from P1330_4_14.
        /// </summary>
        private int AddPosition(string typeGuid, string name) =>
            (int)site.Call(inst, "Position", "GetInnerIDFromGuid", "ID=" + site.Call(inst, "Position", "Add", null, Site.Form("TypeID", typeGuid, "Name", name, "Width", "468", "Height", "60")));

        /// <summary>
        /// Creates an ad in the position given by its Guid with Charge set, and returns its integer
        /// ID, which is stored in P1330_5_29.
        /// </summary>
        private int AddAd(string positionGuid, string title, string url) =>
            (int)site.Call(inst, "Ad", "GetInnerIDFromGuid", "ID=" + site.Call(inst, "Ad", "Add", null, Site.Form("PositionID", positionGuid, "Title", title, "URL", url, "Charge", "true")));

        /// <summary>
        /// Position rows keep the integer ID in P1330_4_11 and the Guid in P1330_4_10; ads and
        /// templates refer to positions by that Guid.
        /// </summary>
        private string PositionGuid(int position) => Row("Position", "P1330_4_11", position)["P1330_4_10"].ToString();

        /// <summary>
        /// Loads the whole list for the object and returns the first row whose integer key equals
        /// id. List.Find gives null when nothing matches, which the Assert.Null checks after each
        /// Delete rely on.
        /// </summary>
        private Dictionary<string, object> Row(string obj, string key, int id) => site.List(inst, obj).Find(r => (int)r[key] == id);

        /// <summary>
        /// URL-encodes a filter for the List call, so "P1330_4_23=true" becomes
        /// "Condition=P1330_4_23%3Dtrue" and spaces become %20.
        /// </summary>
        private static string Q(string condition) => "Condition=" + Uri.EscapeDataString(condition);

        [Fact]
        public void Type_and_its_resources_end_to_end_and_a_type_in_use_is_kept()
        {
            site.Login();
            int type = AddType("Banner");
            Assert.Equal("Banner", Row("Type", "P1330_1_3", type)["P1330_1_4"]);
            site.Call(inst, "Type", "Modify", "ID=" + type, Site.Form("Name", "Banner 2", "Description", "one image"));
            Assert.Equal("Banner 2", Row("Type", "P1330_1_3", type)["P1330_1_4"]);
            // With UploadFileNameBySystem=true the uploaded name t.swf is discarded. The next
            // assertion expects the stored path in P1330_1_9 to end with /{id}/template.swf.
            site.Upload(inst, "Type", "UploadTemplate", "File", "t.swf", new byte[] { 70, 87, 83 }, "ID=" + type + "&UploadFileNameBySystem=true");
            Assert.EndsWith("/" + type + "/template.swf", (string)Row("Type", "P1330_1_3", type)["P1330_1_9"]);
            // The type's resource folders are created on disk under site.Root, so the assertions
            // below check the file system directly.
            string typeFolder = Path.Combine(site.Root, "module/CalbeRio.AdModule/common/CHS/type/" + type);
            site.Call(inst, "Type.Resource", "AddFolder", "TypeID=" + type + "&FolderName=img");
            Assert.True(Directory.Exists(Path.Combine(typeFolder, "img")));
            site.Upload(inst, "Type.Resource", "Upload", "File", "a.gif", new byte[] { 71, 73, 70 }, "TypeID=" + type + "&FolderName=img");
            Assert.True(File.Exists(Path.Combine(typeFolder, "img/a.gif")));
            site.Call(inst, "Type.Resource", "DeleteFile", "TypeID=" + type + "&FolderName=img&FileName=a.gif");
            Assert.False(File.Exists(Path.Combine(typeFolder, "img/a.gif")));
            site.Call(inst, "Type.Resource", "DeleteFolder", "TypeID=" + type + "&FolderName=img");
            Assert.False(Directory.Exists(Path.Combine(typeFolder, "img")));
            // While a position still refers to the type, deleting the type throws a JobException
            // with the message lang_ad_type_cant_delete. The position must therefore be deleted
            // first, as the next two calls do.
            int position = AddPosition(TypeGuid(type), "Footer");
            Assert.Equal("lang_ad_type_cant_delete", Assert.Throws<JobException>(() => site.Call(inst, "Type", "Delete", "ID=" + type)).Message);
            site.Call(inst, "Position", "Delete", "ID=" + position);
            site.Call(inst, "Type", "Delete", "ID=" + type);
            Assert.Null(Row("Type", "P1330_1_3", type));
        }

        [Fact]
        public void Position_end_to_end()
        {
            site.Login();
            // A fresh random Guid stands as the TypeID, so no Type record is created for this
            // position.
            int position = AddPosition(Guid.NewGuid().ToString(), "Top banner");
            var row = Row("Position", "P1330_4_11", position);
            Assert.Equal("Top banner", row["P1330_4_13"]);
            Assert.Equal(468, row["P1330_4_14"]);
            site.Call(inst, "Position", "Modify", "ID=" + position, Site.Form("Name", "Top", "Title", "Default title", "CptPrice", "30", "CptDays", "30"));
            row = Row("Position", "P1330_4_11", position);
            Assert.Equal("Top", row["P1330_4_13"]);
            Assert.Equal("Default title", row["P1330_4_17"]);
            // Recycle sets the flag in P1330_4_23 to true and Recover sets it back to false; each
            // step is checked through a list filtered on that flag.
            site.Call(inst, "Position", "Recycle", "ID=" + position);
            Assert.Contains(site.List(inst, "Position", Q("P1330_4_23=true")), r => (int)r["P1330_4_11"] == position);
            site.Call(inst, "Position", "Recover", "ID=" + position);
            Assert.Contains(site.List(inst, "Position", Q("P1330_4_23=false")), r => (int)r["P1330_4_11"] == position);
            site.Call(inst, "Position", "Delete", "ID=" + position);
            Assert.Null(Row("Position", "P1330_4_11", position));
        }

        [Fact]
        public void Ad_end_to_end()
        {
            site.Login();
            int position = AddPosition(Guid.NewGuid().ToString(), "Side");
            string positionGuid = PositionGuid(position);
            int first = AddAd(positionGuid, "First", "http://example.com/1");
            int second = AddAd(positionGuid, "Second", "http://example.com/2");
            var row = Row("Ad", "P1330_5_29", first);
            Assert.Equal("First", row["P1330_5_31"]);
            // The logged-in administrator's name is recorded in P1330_5_44 when the ad is added,
            // and in P1330_5_47 after the Modify below.
            Assert.Equal("admin", row["P1330_5_44"]);
            site.Call(inst, "Ad", "Modify", "ID=" + first, Site.Form("Title", "First!", "Width", "120"));
            row = Row("Ad", "P1330_5_29", first);
            Assert.Equal("First!", row["P1330_5_31"]);
            Assert.Equal("admin", row["P1330_5_47"]);
            // Several IDs are joined with "|" in one call, for example "ID=5|6"; after Check both
            // ads match the filter on P1330_5_39.
            site.Call(inst, "Ad", "Check", "ID=" + first + "|" + second);
            Assert.Equal(2, site.List(inst, "Ad", Q("P1330_5_39=true AND P1330_5_30=" + positionGuid)).Count);
            // Recycling the second ad sets P1330_5_40, so only one ad matches the false filter
            // until Recover brings the count back to two.
            site.Call(inst, "Ad", "Recycle", "ID=" + second);
            Assert.Single(site.List(inst, "Ad", Q("P1330_5_40=false AND P1330_5_30=" + positionGuid)));
            site.Call(inst, "Ad", "Recover", "ID=" + second);
            Assert.Equal(2, site.List(inst, "Ad", Q("P1330_5_40=false AND P1330_5_30=" + positionGuid)).Count);
            // After moving the second ad onto the first, the position's list returns the second ad
            // ahead of the first.
            site.Call(inst, "Ad", "Move", "From=" + second + "&To=" + first);
            var ads = site.List(inst, "Ad", Q("P1330_5_30=" + positionGuid));
            Assert.Equal(new[] { second, first }, new[] { (int)ads[0]["P1330_5_29"], (int)ads[1]["P1330_5_29"] });
            // The stored image path in P1330_5_32 is joined to site.Root by plain concatenation,
            // and deleting the ads removes that file.
            site.Upload(inst, "Ad", "UploadImage", "File", "x.gif", new byte[] { 71, 73, 70 }, "ID=" + first + "&UploadFileNameBySystem=true");
            string path = (string)Row("Ad", "P1330_5_29", first)["P1330_5_32"];
            Assert.True(File.Exists(site.Root + path));
            // Nothing is asserted about settlement; a failing operation would throw out of
            // site.Call and fail the test.
            site.Call(inst, "Ad", "SettleCpc", "ID=" + first);
            site.Call(inst, "Ad", "SettleCpt", "ID=" + first + "&EndTime=2030-01-01");
            site.Call(inst, "Ad", "Delete", "ID=" + first + "|" + second);
            Assert.False(File.Exists(site.Root + path));
            Assert.Null(Row("Ad", "P1330_5_29", first));
            site.Call(inst, "Position", "Delete", "ID=" + position);
        }

        [Fact]
        public void A_self_limited_administrator_sees_and_changes_only_the_ads_it_created()
        {
            site.Login();
            // ToString("N") gives 32 hex digits without dashes; the first six make the admin name
            // unique for each run.
            string name = "adlimited" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Instance 0 is used in these tests for the site-level Admin, Instance and Channel
            // objects. HasSelfLimitation makes this admin the self-limited kind under test.
            site.Call(0, "Admin", "Add", null, Site.Form("Name", name, "Password", "secret12", "Email", name + "@localhost", "HasSelfLimitation", "true"));
            int position = AddPosition(Guid.NewGuid().ToString(), "Limited");
            string positionGuid = PositionGuid(position);
            // Created while still logged in as administrator, so this ad belongs to the
            // administrator and not to the limited admin.
            int others = AddAd(positionGuid, "By admin", "http://example.com/a");
            try
            {
                site.Login(name, "secret12");
                int own = AddAd(positionGuid, "By " + name, "http://example.com/b");
                var seen = site.List(inst, "Ad", Q("P1330_5_30=" + positionGuid));
                Assert.Equal(own, (int)Assert.Single(seen)["P1330_5_29"]);
                // Modifying the administrator's ad raises no error here. The check after logging
                // back in shows that its title is still "By admin".
                site.Call(inst, "Ad", "Modify", "ID=" + others, Site.Form("Title", "Changed"));
            }
            finally
            {
                // Restores the administrator login even when an assertion fails, so later tests in
                // the shared fixture do not run as the limited admin.
                site.Login();
            }
            var all = site.List(inst, "Ad", Q("P1330_5_30=" + positionGuid));
            Assert.Equal(2, all.Count);
            Assert.Equal("By admin", all.Find(r => (int)r["P1330_5_29"] == others)["P1330_5_31"]);
            site.Call(inst, "Ad", "Delete", "ID=" + all[0]["P1330_5_29"] + "|" + all[1]["P1330_5_29"]);
            site.Call(inst, "Position", "Delete", "ID=" + position);
        }

        [Fact]
        public void A_member_of_a_multi_user_instance_sees_and_adds_ads_only_in_its_sub_instances()
        {
            site.Login();
            int users = site.InstanceOf("CalbeRio.UserModule");
            var instances = site.List(0, "Instance");
            // Instance rows hold the integer ID in P1810_3_56, the Guid in P1810_3_55 and the
            // module in P1810_3_57. The new multi-user instance reuses the ad instance's module.
            string module = instances.Find(r => (int)r["P1810_3_56"] == inst)["P1810_3_57"].ToString();
            string usersGuid = instances.Find(r => (int)r["P1810_3_56"] == users)["P1810_3_55"].ToString();
            string multiGuid = (string)site.Call(0, "Instance", "Add", null, Site.Form("ModuleID", module, "Name", "Ad multi", "IsMultiUser", "true"));
            // Instance Add returns only a Guid, so the instance list is read again to find the new
            // integer ID.
            int multi = (int)site.List(0, "Instance").Find(r => r["P1810_3_55"].ToString() == multiGuid)["P1810_3_56"];
            // The 8-character tag is shared by the role number and both member names, keeping them
            // distinct across runs.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8), a = "ada" + tag, b = "adb" + tag;
            var members = new List<string>();
            string role = (string)site.Call(users, "Role", "Add", null, Site.Form("No", tag, "Name", "Advertiser"));
            foreach (string name in new[] { a, b })
            {
                // User Add returns the new user's Guid; the User.Role call on the next line links
                // that last-added Guid to the role.
                members.Add((string)site.Call(users, "User", "Add", null, Site.Form("Name", name, "Password", "secret1", "Email", name + "@example.com", "Mobile", name, "IsChecked", "true")));
                site.Call(users, "User.Role", "Add", null, Site.Form("UserID", members[members.Count - 1], "RoleID", role));
            }
            // Grants the role List and Add on Ad in the multi-user instance, matching the role by
            // its number (the tag). Random Guids fill ObjectID and OperationID.
            foreach (string operation in new[] { "List", "Add" })
                site.Call(users, "Privilege", "Add", null, Site.Form("RoleNo", tag, "InstanceID", multiGuid, "Lang", "CHS", "ObjectName", "Ad", "OperationName", operation,
                    "ObjectID", Guid.NewGuid().ToString(), "OperationID", Guid.NewGuid().ToString()));
            // Each member gets its own sub-instance. The administrator then places one ad in each
            // of them, using the same random position Guid.
            string ofA = (string)site.Call(multi, "SubInstance", "Add", null, Site.Form("Name", "A agency", "UserID", members[0], "UserName", a));
            string ofB = (string)site.Call(multi, "SubInstance", "Add", null, Site.Form("Name", "B agency", "UserID", members[1], "UserName", b));
            string position = Guid.NewGuid().ToString();
            site.Call(multi, "Ad", "Add", null, Site.Form("PositionID", position, "Title", "Ad of A", "SubInstanceID", ofA));
            site.Call(multi, "Ad", "Add", null, Site.Form("PositionID", position, "Title", "Ad of B", "SubInstanceID", ofB));
            // Creates a /member/ channel bound to the user module instance. The lambda below
            // fetches member/{multi}/subinstances.aspx through it.
            string channel = (string)site.Call(0, "Channel", "Add", null, Site.Form("Name", "Members", "Path", "/member/", "Lang", "CHS", "TemplatePath", "admin/", "InstanceID", usersGuid));
            // Logs out of the admin session first, then logs in as the member through the user
            // module. It checks that the member's sub-instance page shows "agency", which both
            // sub-instance names contain. Finally it returns the titles of the ads listed in the
            // multi-user instance.
            Func<string, object[]> titlesSeenBy = name =>
            {
                site.Logout();
                site.Call(users, "User", "Login", null, Site.Form("Name", name, "Password", "secret1", "Minutes", "30"));
                Assert.Contains("agency", site.Get("member/" + multi + "/subinstances.aspx"));
                return site.List(multi, "Ad").ConvertAll(r => r["P1330_5_31"]).ToArray();
            };
            try
            {
                Assert.Equal(new object[] { "Ad of A" }, titlesSeenBy(a));
                // Member A adds an ad without a SubInstanceID, and the next assertion finds it in
                // A's list. Member B's view on the following line does not include it.
                site.Call(multi, "Ad", "Add", null, Site.Form("PositionID", position, "Title", "New of A"));
                Assert.Equal(new object[] { "Ad of A", "New of A" }, site.List(multi, "Ad").ConvertAll(r => r["P1330_5_31"]).ToArray());
                Assert.Equal(new object[] { "Ad of B" }, titlesSeenBy(b));
            }
            finally
            {
                site.Login();
            }
            // Back as administrator, all three ads of the multi-user instance are visible.
            Assert.Equal(3, site.List(multi, "Ad").Count);
            // Cleanup removes the channel first, then the instance, then both users (inner IDs
            // joined with "|"), and finally the role.
            site.Call(0, "Channel", "Delete", "ID=" + site.Call(0, "Channel", "GetInnerIDFromGuid", "ID=" + channel));
            site.Call(0, "Instance", "Delete", "ID=" + multi);
            site.Call(users, "User", "Delete", "ID=" + site.Call(users, "User", "GetInnerIDFromGuid", "ID=" + members[0]) + "|" + site.Call(users, "User", "GetInnerIDFromGuid", "ID=" + members[1]));
            site.Call(users, "Role", "Delete", "ID=" + site.Call(users, "Role", "GetInnerIDFromGuid", "ID=" + role));
        }

        /// <summary>
        /// Requests the click endpoint for an ad with the given cookie container. It asserts that
        /// the Location header equals the redirect target and returns the HTTP status code.
        /// </summary>
        private int Visit(CookieContainer visitor, int ad, string redirect)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + site.Port + "/calberio.aspx?Action=Ad&InstanceID=" + inst
                + "&Lang=CHS&ID=" + ad + "&Redirect=" + Uri.EscapeDataString(redirect));
            request.CookieContainer = visitor;
            // Without this, the request would follow the redirect to the target site, and the 302
            // status and its Location header would never be seen.
            request.AllowAutoRedirect = false;
            // The click test expects P1330_6_59 to read "Linux" for clicks sent with this header.
            request.UserAgent = "Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.0.1) Gecko/2008070206 Firefox/3.0.1";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(redirect, response.Headers["Location"]);
                return (int)response.StatusCode;
            }
        }

        [Fact]
        public void Click_is_recorded_once_per_visitor_then_listed_and_deleted()
        {
            site.Login();
            int position = AddPosition(Guid.NewGuid().ToString(), "Click here");
            string positionGuid = PositionGuid(position);
            int ad = AddAd(positionGuid, "Clickable", "http://example.com/target");
            var visitor = new CookieContainer();
            // Two visits share one cookie container, yet only one click row is listed; a visit
            // with a fresh container adds the second row.
            Assert.Equal(302, Visit(visitor, ad, "http://example.com/target"));
            Visit(visitor, ad, "http://example.com/target");
            Assert.Single(site.List(inst, "Click", Q("P1330_6_62=" + ad)));
            Visit(new CookieContainer(), ad, "http://example.com/target");
            var clicks = site.List(inst, "Click", Q("P1330_6_62=" + ad));
            Assert.Equal(2, clicks.Count);
            // Click rows also carry the ad title in P1330_6_63 and the position name in
            // P1330_6_66. Their own IDs, in P1330_6_54, are used for the Delete below.
            Assert.Equal("Linux", clicks[0]["P1330_6_59"]);
            Assert.Equal("Clickable", clicks[0]["P1330_6_63"]);
            Assert.Equal("Click here", clicks[0]["P1330_6_66"]);
            site.Call(inst, "Click", "Delete", "ID=" + clicks[0]["P1330_6_54"] + "|" + clicks[1]["P1330_6_54"]);
            Assert.Empty(site.List(inst, "Click", Q("P1330_6_62=" + ad)));
            site.Call(inst, "Ad", "Delete", "ID=" + ad);
            site.Call(inst, "Position", "Delete", "ID=" + position);
        }

        [Fact]
        public void Income_lists_and_deletes()
        {
            site.Login();
            Assert.Empty(site.List(inst, "Income"));
            // No income record exists, yet deleting ID 1 must not throw.
            site.Call(inst, "Income", "Delete", "ID=1");
        }

        [Fact]
        public void SubInstance_end_to_end()
        {
            site.Login();
            // A random Guid stands as the UserID, so no user record is created for this
            // sub-instance.
            string user = Guid.NewGuid().ToString();
            string guid = (string)site.Call(inst, "SubInstance", "Add", null, Site.Form("Name", "Agency", "UserID", user, "UserName", "agent"));
            int id = (int)site.Call(inst, "SubInstance", "GetInnerIDFromGuid", "ID=" + guid);
            var row = Row("SubInstance", "P1330_9_89", id);
            Assert.Equal("Agency", row["P1330_9_90"]);
            Assert.Equal("admin", row["P1330_9_94"]);
            site.Call(inst, "SubInstance", "Modify", "ID=" + id, Site.Form("Name", "Agency 2"));
            Assert.Equal("Agency 2", Row("SubInstance", "P1330_9_89", id)["P1330_9_90"]);
            site.Call(inst, "SubInstance", "Recycle", "ID=" + id);
            // Recycle and Recover toggle the boolean in P1330_9_96, read back from the row itself
            // rather than through a filter.
            Assert.Equal(true, Row("SubInstance", "P1330_9_89", id)["P1330_9_96"]);
            site.Call(inst, "SubInstance", "Recover", "ID=" + id);
            Assert.Equal(false, Row("SubInstance", "P1330_9_89", id)["P1330_9_96"]);
            site.Call(inst, "SubInstance", "Delete", "ID=" + id);
            Assert.Null(Row("SubInstance", "P1330_9_89", id));
        }

        [Fact]
        public void InstanceConfig_rebuilds_positions_from_templates_and_writes_the_cache_files()
        {
            site.Login();
            // This position appears in no template. After Rebuild it is expected to be in the
            // recycle bin and absent from the generated ad script.
            int stale = AddPosition(Guid.NewGuid().ToString(), "Stale");
            string folder = Path.Combine(site.Root, "template/adtest");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "template.config"), "<configuration><ID>{" + Guid.NewGuid() + "}</ID><Name>Ad test</Name></configuration>");
            string guid = Guid.NewGuid().ToString();
            // The editable region's name ends with "Top", which becomes the position name. The
            // ali:Ad tag's Guid becomes the position Guid, the img style supplies the width of
            // 468, and the href supplies the URL in P1330_4_19.
            File.WriteAllText(Path.Combine(folder, "index.dwt.aspx"), "<!-- TemplateBeginEditable name=\"广告位：Top\" --><ali:Ad Guid=\"{" + guid
                + "}\"><a href=\"http://example.com/top\"><img src=\"<%=ImagePath%>top.gif\" alt=\"Top\" style=\"width:468px;height:60px\" /></a></ali:Ad><!-- TemplateEndEditable -->");
            string instanceGuid = site.List(0, "Instance").Find(r => (int)r["P1810_3_56"] == inst)["P1810_3_55"].ToString();
            // Binds the adtest/ template folder to the ad instance, whose templates the Rebuild
            // below turns into positions.
            string channel = (string)site.Call(0, "Channel", "Add", null, Site.Form("Name", "Ad test", "Path", "/adtest/", "Lang", "CHS", "TemplatePath", "adtest/", "SkinPath", "adtest/default/", "InstanceID", instanceGuid));
            site.Call(inst, "InstanceConfig", "Rebuild");
            var top = site.List(inst, "Position").Find(r => r["P1330_4_10"].ToString() == guid);
            Assert.Equal("Top", top["P1330_4_13"]);
            // The rebuilt position refers to this fixed type Guid, and the Type added below takes
            // the same value as its ID.
            Assert.Equal("269aa864-f5c4-492f-aabe-b531cb063b52", top["P1330_4_12"].ToString().ToLower());
            Assert.Equal(468, top["P1330_4_14"]);
            Assert.Equal("http://example.com/top", top["P1330_4_19"]);
            Assert.Contains(site.List(inst, "Position", Q("P1330_4_23=true")), r => (int)r["P1330_4_11"] == stale);
            site.Call(inst, "Type", "Add", null, Site.Form("ID", "269AA864-F5C4-492F-AABE-B531CB063B52", "Name", "Image", "InvokeCode", "document.write(options.Titles[0]);"));
            int position = (int)top["P1330_4_11"];
            int ad = AddAd(guid, "Live ad", "http://example.com/live");
            site.Call(inst, "Ad", "Check", "ID=" + ad);
            // The cache file paths are given relative to the site root; the reads below open them
            // under site.Root/cache.
            site.Call(inst, "InstanceConfig", "SetBasicSettings", null, Site.Form("TypeCacheFile", "/cache/adtest_type.js", "AdCacheFile", "/cache/adtest_ad.js"));
            site.Call(inst, "InstanceConfig", "GenerateCacheFile");
            // The type function is named T followed by the type Guid in lowercase without dashes,
            // so 269aa864-f5c4-... gives T269aa864f5c4....
            Assert.Contains("function T269aa864f5c4492faabeb531cb063b52(", File.ReadAllText(Path.Combine(site.Root, "cache/adtest_type.js")));
            string ads = File.ReadAllText(Path.Combine(site.Root, "cache/adtest_ad.js"));
            // Each live position becomes a function P{positionID} that constructs the type with
            // its sizes, titles and the same click URL that Visit requests.
            Assert.Contains("function P" + position + "(){new T269aa864f5c4492faabeb531cb063b52({Widths:[468],Heights:[60],", ads);
            Assert.Contains("Titles:[\"Live ad\"]", ads);
            Assert.Contains("calberio.aspx?Action=Ad&InstanceID=" + inst + "&Lang=CHS&ID=" + ad + "&Redirect=", ads);
            Assert.DoesNotContain("function P" + stale + "()", ads);
            site.Call(inst, "Ad", "Delete", "ID=" + ad);
            // Both positions are deleted in one call before the Type and the Channel they depend
            // on.
            site.Call(inst, "Position", "Delete", "ID=" + position + "|" + stale);
            site.Call(inst, "Type", "Delete", "ID=" + site.Call(inst, "Type", "GetInnerIDFromGuid", "ID=269AA864-F5C4-492F-AABE-B531CB063B52"));
            site.Call(0, "Channel", "Delete", "ID=" + site.Call(0, "Channel", "GetInnerIDFromGuid", "ID=" + channel));
        }
    }
}
