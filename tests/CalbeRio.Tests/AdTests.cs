using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace CalbeRio.Tests
{
    [Collection("Site")]
    public class AdTests
    {
        private readonly Site site;
        private readonly int inst;

        public AdTests(Site site)
        {
            this.site = site;
            site.Login();
            inst = site.InstanceOf("CalbeRio.AdModule");
        }

        private int AddType(string name)
        {
            string guid = (string)site.Call(inst, "Type", "Add", null, Site.Form("Name", name, "InvokeCode", "document.write(options.Titles[0]);"));
            return (int)site.Call(inst, "Type", "GetInnerIDFromGuid", "ID=" + guid);
        }

        private string TypeGuid(int type)
        {
            return site.List(inst, "Type").Find(r => (int)r["P1330_1_3"] == type)["P1330_1_2"].ToString();
        }

        private int AddPosition(string typeGuid, string name)
        {
            string guid = (string)site.Call(inst, "Position", "Add", null, Site.Form("TypeID", typeGuid, "Name", name, "Width", "468", "Height", "60"));
            return (int)site.Call(inst, "Position", "GetInnerIDFromGuid", "ID=" + guid);
        }

        private int AddAd(string positionGuid, string title, string url)
        {
            string guid = (string)site.Call(inst, "Ad", "Add", null, Site.Form("PositionID", positionGuid, "Title", title, "URL", url, "Charge", "true"));
            return (int)site.Call(inst, "Ad", "GetInnerIDFromGuid", "ID=" + guid);
        }

        private Dictionary<string, object> Row(string obj, string key, int id)
        {
            return site.List(inst, obj).Find(r => (int)r[key] == id);
        }

        private static string Q(string condition)
        {
            return "Condition=" + Uri.EscapeDataString(condition);
        }

        [Fact]
        public void Type_and_its_resources_end_to_end()
        {
            site.Login();
            int type = AddType("Banner");
            Assert.Equal("Banner", Row("Type", "P1330_1_3", type)["P1330_1_4"]);

            site.Call(inst, "Type", "Modify", "ID=" + type, Site.Form("Name", "Banner 2", "Description", "one image"));
            Assert.Equal("Banner 2", Row("Type", "P1330_1_3", type)["P1330_1_4"]);

            site.Upload(inst, "Type", "UploadTemplate", "File", "t.swf", new byte[] { 70, 87, 83 }, "ID=" + type + "&UploadFileNameBySystem=true");
            Assert.EndsWith("/" + type + "/template.swf", (string)Row("Type", "P1330_1_3", type)["P1330_1_9"]);

            string typeFolder = Path.Combine(site.Root, "module/CalbeRio.AdModule/common/CHS/type/" + type);
            site.Call(inst, "Type.Resource", "AddFolder", "TypeID=" + type + "&FolderName=img");
            Assert.True(Directory.Exists(Path.Combine(typeFolder, "img")));
            site.Upload(inst, "Type.Resource", "Upload", "File", "a.gif", new byte[] { 71, 73, 70 }, "TypeID=" + type + "&FolderName=img");
            Assert.True(File.Exists(Path.Combine(typeFolder, "img/a.gif")));
            site.Call(inst, "Type.Resource", "DeleteFile", "TypeID=" + type + "&FolderName=img&FileName=a.gif");
            Assert.False(File.Exists(Path.Combine(typeFolder, "img/a.gif")));
            site.Call(inst, "Type.Resource", "DeleteFolder", "TypeID=" + type + "&FolderName=img");
            Assert.False(Directory.Exists(Path.Combine(typeFolder, "img")));

            site.Call(inst, "Type", "Delete", "ID=" + type);
            Assert.Null(Row("Type", "P1330_1_3", type));
        }

        [Fact]
        public void A_type_in_use_by_a_position_cannot_be_deleted()
        {
            site.Login();
            int type = AddType("Text");
            int position = AddPosition(TypeGuid(type), "Footer");
            var e = Assert.Throws<JobException>(() => site.Call(inst, "Type", "Delete", "ID=" + type));
            Assert.Equal("lang_ad_type_cant_delete", e.Message);
            site.Call(inst, "Position", "Delete", "ID=" + position);
            site.Call(inst, "Type", "Delete", "ID=" + type);
        }

        [Fact]
        public void Position_end_to_end()
        {
            site.Login();
            int position = AddPosition(Guid.NewGuid().ToString(), "Top banner");
            var row = Row("Position", "P1330_4_11", position);
            Assert.Equal("Top banner", row["P1330_4_13"]);
            Assert.Equal(468, row["P1330_4_14"]);

            site.Call(inst, "Position", "Modify", "ID=" + position, Site.Form("Name", "Top", "Title", "Default title", "CptPrice", "30", "CptDays", "30"));
            row = Row("Position", "P1330_4_11", position);
            Assert.Equal("Top", row["P1330_4_13"]);
            Assert.Equal("Default title", row["P1330_4_17"]);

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
            string positionGuid = Row("Position", "P1330_4_11", position)["P1330_4_10"].ToString();
            int first = AddAd(positionGuid, "First", "http://example.com/1");
            int second = AddAd(positionGuid, "Second", "http://example.com/2");
            var row = Row("Ad", "P1330_5_29", first);
            Assert.Equal("First", row["P1330_5_31"]);
            Assert.Equal("admin", row["P1330_5_44"]);

            site.Call(inst, "Ad", "Modify", "ID=" + first, Site.Form("Title", "First!", "Width", "120"));
            row = Row("Ad", "P1330_5_29", first);
            Assert.Equal("First!", row["P1330_5_31"]);
            Assert.Equal("admin", row["P1330_5_47"]);

            site.Call(inst, "Ad", "Check", "ID=" + first + "|" + second);
            Assert.Equal(2, site.List(inst, "Ad", Q("P1330_5_39=true AND P1330_5_30=" + positionGuid)).Count);
            site.Call(inst, "Ad", "Recycle", "ID=" + second);
            Assert.Single(site.List(inst, "Ad", Q("P1330_5_40=false AND P1330_5_30=" + positionGuid)));
            site.Call(inst, "Ad", "Recover", "ID=" + second);
            Assert.Equal(2, site.List(inst, "Ad", Q("P1330_5_40=false AND P1330_5_30=" + positionGuid)).Count);

            site.Call(inst, "Ad", "Move", "From=" + second + "&To=" + first);
            var ads = site.List(inst, "Ad", Q("P1330_5_30=" + positionGuid));
            Assert.Equal(new[] { second, first }, new[] { (int)ads[0]["P1330_5_29"], (int)ads[1]["P1330_5_29"] });

            site.Upload(inst, "Ad", "UploadImage", "File", "x.gif", new byte[] { 71, 73, 70 }, "ID=" + first + "&UploadFileNameBySystem=true");
            string path = (string)Row("Ad", "P1330_5_29", first)["P1330_5_32"];
            Assert.True(File.Exists(site.Root + path));

            site.Call(inst, "Ad", "SettleCpc", "ID=" + first);
            site.Call(inst, "Ad", "SettleCpt", "ID=" + first + "&EndTime=2030-01-01");

            site.Call(inst, "Ad", "Delete", "ID=" + first + "|" + second);
            Assert.False(File.Exists(site.Root + path));
            Assert.Null(Row("Ad", "P1330_5_29", first));
            site.Call(inst, "Position", "Delete", "ID=" + position);
        }

        private HttpWebResponse Visit(CookieContainer visitor, int ad, string redirect)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + site.Port + "/calberio.aspx?Action=Ad&InstanceID=" + inst
                + "&Lang=CHS&ID=" + ad + "&Redirect=" + Uri.EscapeDataString(redirect));
            request.CookieContainer = visitor;
            request.AllowAutoRedirect = false;
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Firefox/115.0";
            return (HttpWebResponse)request.GetResponse();
        }

        [Fact]
        public void Click_is_recorded_once_per_visitor_then_listed_and_deleted()
        {
            site.Login();
            int position = AddPosition(Guid.NewGuid().ToString(), "Click here");
            string positionGuid = Row("Position", "P1330_4_11", position)["P1330_4_10"].ToString();
            int ad = AddAd(positionGuid, "Clickable", "http://example.com/target");

            var visitor = new CookieContainer();
            using (var response = Visit(visitor, ad, "http://example.com/target"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("http://example.com/target", response.Headers["Location"]);
            }
            using (Visit(visitor, ad, "http://example.com/target")) { }

            var clicks = site.List(inst, "Click", Q("P1330_6_62=" + ad));
            Assert.Single(clicks);
            Assert.Equal("Linux", clicks[0]["P1330_6_59"]);
            Assert.Equal("Clickable", clicks[0]["P1330_6_63"]);

            site.Call(inst, "Click", "Delete", "ID=" + clicks[0]["P1330_6_54"]);
            Assert.Empty(site.List(inst, "Click", Q("P1330_6_62=" + ad)));
            site.Call(inst, "Ad", "Delete", "ID=" + ad);
            site.Call(inst, "Position", "Delete", "ID=" + position);
        }

        [Fact]
        public void Income_lists_and_deletes()
        {
            site.Login();
            Assert.Empty(site.List(inst, "Income"));
            site.Call(inst, "Income", "Delete", "ID=1");
        }

        [Fact]
        public void SubInstance_end_to_end()
        {
            site.Login();
            string user = Guid.NewGuid().ToString();
            string guid = (string)site.Call(inst, "SubInstance", "Add", null, Site.Form("Name", "Agency", "UserID", user, "UserName", "agent"));
            int id = (int)site.Call(inst, "SubInstance", "GetInnerIDFromGuid", "ID=" + guid);
            var row = Row("SubInstance", "P1330_9_89", id);
            Assert.Equal("Agency", row["P1330_9_90"]);
            Assert.Equal("admin", row["P1330_9_94"]);

            site.Call(inst, "SubInstance", "Modify", "ID=" + id, Site.Form("Name", "Agency 2"));
            Assert.Equal("Agency 2", Row("SubInstance", "P1330_9_89", id)["P1330_9_90"]);
            site.Call(inst, "SubInstance", "Recycle", "ID=" + id);
            Assert.Equal(true, Row("SubInstance", "P1330_9_89", id)["P1330_9_96"]);
            site.Call(inst, "SubInstance", "Recover", "ID=" + id);
            Assert.Equal(false, Row("SubInstance", "P1330_9_89", id)["P1330_9_96"]);
            site.Call(inst, "SubInstance", "Delete", "ID=" + id);
            Assert.Null(Row("SubInstance", "P1330_9_89", id));
        }

        [Fact]
        public void InstanceConfig_settings_rebuild_and_cache_files()
        {
            site.Login();
            site.Call(inst, "InstanceConfig", "SetBasicSettings", null, Site.Form("TypeCacheFile", "/cache/adtest_type.js", "AdCacheFile", "/cache/adtest_ad.js"));

            int stale = AddPosition(Guid.NewGuid().ToString(), "Stale");
            site.Call(inst, "InstanceConfig", "Rebuild");
            Assert.Contains(site.List(inst, "Position", Q("P1330_4_23=true")), r => (int)r["P1330_4_11"] == stale);

            int type = AddType("Banner");
            string typeGuid = TypeGuid(type);
            int position = AddPosition(typeGuid, "Live");
            string positionGuid = Row("Position", "P1330_4_11", position)["P1330_4_10"].ToString();
            int ad = AddAd(positionGuid, "Live ad", "http://example.com/live");
            site.Call(inst, "Ad", "Check", "ID=" + ad);

            site.Call(inst, "InstanceConfig", "GenerateCacheFile");
            string types = File.ReadAllText(Path.Combine(site.Root, "cache/adtest_type.js"));
            Assert.Contains("function T" + typeGuid.Replace("-", ""), types);
            string ads = File.ReadAllText(Path.Combine(site.Root, "cache/adtest_ad.js"));
            Assert.Contains("function P" + position + "()", ads);
            Assert.Contains("Live ad", ads);
            Assert.Contains("Action=Ad&InstanceID=" + inst + "&Lang=CHS&ID=" + ad, ads);
            Assert.DoesNotContain("function P" + stale + "()", ads);

            site.Call(inst, "Ad", "Delete", "ID=" + ad);
            site.Call(inst, "Position", "Delete", "ID=" + position + "|" + stale);
            site.Call(inst, "Type", "Delete", "ID=" + type);
        }
    }
}
