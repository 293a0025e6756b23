/*
 * Exercises the System module's file-backed jobs through the shared Site fixture, calling with
 * instance 0 and checking both the job results and the files and folders under site.Root. Pack
 * uploads name/content pairs through FileManager, zips them to /ud/pack.zip and removes the source
 * folder. NewTemplate adds a template and answers its folder, and Compile builds a small assembly
 * on disk. Restarted waits for the site to come back after a job or test has rewritten web.config,
 * so later tests find a running, logged-in site. Most tests delete what they create, because the
 * site is shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>The System module's file-backed objects (modules, templates, skins, files, utilities, settings,
    /// page generation, tasks), through calberio.aspx.</summary>
    [Collection("Site")]
    public class SystemFilesTests
    {
        /// <summary>
        /// GUID of the System instance. It names that instance's data folder and is sent as
        /// InstanceID for the channel and the task in GeneratedPagesAndTasks.
        /// </summary>
        private const string SystemID = "60e576fb-24bf-4cfa-8756-f69d4c13fe46";
        /// <summary>
        /// Bytes uploaded wherever a test needs an image file: skin pictures, logos, link images
        /// and watermarks.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAUCAIAAABwJOjsAAAAIklEQVR42mP4P0CAYdTiUYtHLR61eNTiUYtHLR61eORYDAAP7lco5XGeBgAAAABJRU5ErkJggg==");
        private readonly Site _site;

        public SystemFilesTests(Site site)
        {
            _site = site;
            _site.Login();
        }

        /// <summary>
        /// Maps site-relative parts onto the local site folder; for example,
        /// Local("ud","fm3","c.txt") gives Root/ud/fm3/c.txt.
        /// </summary>
        private string Local(params string[] parts)
        {
            return Path.Combine(new[] { _site.Root }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Builds the full form that Module.Object.Property Add and Modify take, with every field
        /// set. Only the name, the field name and the OleDb type code vary, and MaxLength is "255"
        /// when the code is 202 and "0" otherwise.
        /// </summary>
        private static string PropertyForm(string name, string field, int oleDbType)
        {
            return Site.Form("Name", name, "FieldName", field, "IsNullable", "true", "SqlDbDefault", "", "OleDbDefault", "", "SqlDbType", "12",
                "OleDbType", oleDbType.ToString(), "MaxLength", oleDbType == 202 ? "255" : "0", "NumericPrecision", "0", "NumericScale", "0",
                "IsIdentity", "false", "MultiLanguage", "false", "PrimaryKey", "false", "Unique", "false", "IsMeta", "false",
                "MainTableID", "", "MainFieldID", "", "UpdateRule", "false", "DeleteRule", "false");
        }

        /// <summary>Zips files (name, content pairs) in a folder of the site through FileManager; answers the zip's web path.</summary>
        private string Pack(string folder, params object[] files)
        {
            // Files come in pairs: a name, which may include subfolders, followed by its content
            // as bytes or as text sent in UTF-8. Each file goes to /ud/pack/<folder>/<directory of
            // the name>, so "bin/x.dll" with folder "Demo" lands in /ud/pack/Demo/bin.
            for (int i = 0; i < files.Length; i += 2)
                _site.Upload(0, "FileManager", "Upload", "f", Path.GetFileName((string)files[i]), files[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)files[i + 1]), "Folder=/ud/pack/" + folder + "/" + Path.GetDirectoryName((string)files[i]));
            // The zip is built from /ud/pack, so the folder argument becomes the top folder inside
            // the archive. With "" the files sit at the archive's root.
            _site.Call(0, "FileManager", "Zip", "From=/ud/pack&To=/ud/pack.zip");
            // Removing the source folder keeps a later Pack from picking up files of an earlier
            // one. The zip stays at the fixed path /ud/pack.zip until the caller deletes it.
            _site.Call(0, "FileManager", "Delete", "Path=/ud/pack");
            return "/ud/pack.zip";
        }

        /// <summary>Adds a template through its job; answers its path in the template folder.</summary>
        private string NewTemplate(string name)
        {
            // Add answers the template's ID. The List row with that ID gives the folder path in
            // P1810_11_186, which later jobs take as Path or TemplatePath.
            string id = (string)_site.Call(0, "Template", "Add", null, Site.Form("Name", name, "Language", "CHS", "IsAdmin", "false"));
            return (string)_site.List(0, "Template", "Condition=P1810_11_185=" + id).Single()["P1810_11_186"];
        }

        private static byte[] Compile(string name, string source)
        {
            // Compiles into the temp folder under the given file name and answers the bytes of
            // that file, which the tests then pack or upload.
            string dll = Path.Combine(Path.GetTempPath(), name);
            new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = dll }, source);
            return File.ReadAllBytes(dll);
        }

        /// <summary>A job that writes web.config restarts the site (and ends the session); the request that comes
        /// too soon after the change is lost by fastcgi-mono-server, so wait for the restart.</summary>
        private void Restarted()
        {
            // The first pause gives the restart time to begin. Up to six logins are then tried
            // three seconds apart, and the sixth failure is rethrown.
            Thread.Sleep(6000);
            for (int i = 0; ; i++)
            {
                try { _site.Login(); return; }
                catch (Exception) { if (i == 5) throw; Thread.Sleep(3000); }
            }
        }

        [Fact]
        public void ModulesWithObjectsOperationsPropertiesAndDictionaries()
        {
            // q addresses the module by its namespace in every later job of this test.
            const string ns = "Demo.NoteModule", q = "Namespace=" + ns;
            // The Module list holds the namespace in P1810_5_116 and the description in
            // P1810_5_112.
            _site.Call(0, "Module", "Add", null, Site.Form("Namespace", ns, "Name", "NoteModule", "Label", "便笺", "Description", "notes"));
            _site.Call(0, "Module", "Modify", q, Site.Form("Description", "notes2"));
            Assert.Equal("notes2", _site.List(0, "Module").Single(r => (string)r["P1810_5_116"] == ns)["P1810_5_112"]);

            _site.Call(0, "Module.Object", "Add", q, Site.Form("Name", "Note", "Label", "便笺", "TableName", "Note"));
            _site.Call(0, "Module.Object", "Add", q, Site.Form("Name", "Tag", "Label", "标签", "TableName", "Tag"));
            var objects = _site.List(0, "Module.Object", "Condition=P1810_6_105=" + ns);
            // Objects are found by name, because the site assigns their inner IDs (P1810_6_103).
            int note = (int)objects.Single(r => (string)r["P1810_6_106"] == "Note")["P1810_6_103"], tag = (int)objects.Single(r => (string)r["P1810_6_106"] == "Tag")["P1810_6_103"];
            int number = 2296; // after the highest shipped module number (Warehouse, 2295)
            // The object's code in P1810_6_108 is "O", the module number, "_" and the object's
            // inner ID; for example, object 1 of module 2296 gives "O2296_1".
            Assert.Equal("O" + number + "_" + note, objects.Single(r => (string)r["P1810_6_106"] == "Note")["P1810_6_108"]);
            _site.Call(0, "Module.Object", "Modify", q + "&ID=" + tag, Site.Form("Label", "标签"));
            // With only two objects, moving Tag onto Note's place puts Tag first. The IDs
            // themselves do not change.
            _site.Call(0, "Module.Object", "Move", q + "&From=" + tag + "&To=" + note);

            string oq = q + "&ObjectID=" + note;
            // Operations are numbered in the order they are added, so List is 1 and Add is 2.
            // After relabelling 2 and deleting 1, only the relabelled operation remains.
            _site.Call(0, "Module.Object.Operation", "Add", oq, Site.Form("Name", "List", "Label", "列表"));
            _site.Call(0, "Module.Object.Operation", "Add", oq, Site.Form("Name", "Add", "Label", "增加"));
            _site.Call(0, "Module.Object.Operation", "Modify", oq + "&ID=2", Site.Form("Label", "添加"));
            _site.Call(0, "Module.Object.Operation", "Delete", oq + "&ID=1");
            Assert.Equal("添加", _site.List(0, "Module.Object.Operation", "Condition=P1810_8_98=" + ns + " AND P1810_8_100=" + note).Single()["P1810_8_454"]);

            _site.Call(0, "Module.Object.Property", "Add", oq, PropertyForm("ID", "ID", 72));
            _site.Call(0, "Module.Object.Property", "Add", oq, PropertyForm("Text", "Text", 202));
            var properties = _site.List(0, "Module.Object.Property", "Condition=P1810_7_76=" + ns + " AND P1810_7_77=" + note);
            // Properties are found by name. After Text moves onto ID's place and ID is deleted,
            // the one property left must be Text with MaxLength 100.
            int id = (int)properties.Single(r => (string)r["P1810_7_75"] == "ID")["P1810_7_72"], text = (int)properties.Single(r => (string)r["P1810_7_75"] == "Text")["P1810_7_72"];
            _site.Call(0, "Module.Object.Property", "Modify", oq + "&ID=" + text, Site.Form("MaxLength", "100"));
            _site.Call(0, "Module.Object.Property", "Move", oq + "&From=" + text + "&To=" + id);
            _site.Call(0, "Module.Object.Property", "Delete", oq + "&ID=" + id);
            Assert.Equal(100, _site.List(0, "Module.Object.Property", "Condition=P1810_7_76=" + ns + " AND P1810_7_77=" + note).Single()["P1810_7_83"]);

            // BuildAlias writes alias.cs and alias.js into the module folder. Each property's
            // alias joins "P", the module number, the object ID and the property ID with "_", the
            // same pattern as the P-names used throughout these tests.
            _site.Call(0, "Module", "BuildAlias");
            Assert.Contains("public const string Text = \"P" + number + "_" + note + "_" + text + "\";", File.ReadAllText(Local("module", ns, "alias.cs")));
            Assert.Contains("this.Note.Text = \"P" + number + "_" + note + "_" + text + "\";", File.ReadAllText(Local("module", ns, "alias.js")));

            // Dictionary entries are keyed by Name within the module, so Modify and Delete address
            // them as Name=hello.
            _site.Call(0, "Module.Dictionary", "Add", q, Site.Form("Name", "hello", "Content", "你好"));
            _site.Call(0, "Module.Dictionary", "Modify", q + "&Name=hello", Site.Form("Content", "您好"));
            Assert.Equal("您好", _site.List(0, "Module.Dictionary", "Condition=P1810_40_419=" + ns).Single()["P1810_40_339"]);
            _site.Call(0, "Module.Dictionary", "Delete", q + "&Name=hello");
            Assert.Empty(_site.List(0, "Module.Dictionary", "Condition=P1810_40_419=" + ns));

            _site.Call(0, "Module.Object", "Delete", q + "&ID=" + tag);
            // Deleting the module removes its folder, and Restarted then waits for the site before
            // the next test.
            _site.Call(0, "Module", "Delete", q);
            Assert.False(Directory.Exists(Local("module", ns)));
            Restarted();
        }

        [Fact]
        public void AModulePropertyAddedIsKnownToTheDataAccess()
        {
            // Object 2 of the shipped guest book module gets an extra text property. A new
            // instance of that module is then created to check that its table carries the new
            // column.
            const string q = "Namespace=CalbeRio.GuestBookModule&ObjectID=2";
            _site.Call(0, "Module.Object.Property", "Add", q, PropertyForm("Extra", "Extra", 202));
            var extra = _site.List(0, "Module.Object.Property", "Condition=P1810_7_76=CalbeRio.GuestBookModule AND P1810_7_77=2").Single(r => (string)r["P1810_7_75"] == "Extra");
            var module = _site.List(0, "Module").Single(r => (string)r["P1810_5_116"] == "CalbeRio.GuestBookModule");
            string instance = (string)_site.Call(0, "Instance", "Add", null, Site.Form("ModuleID", (string)module["P1810_5_110"], "Name", "Extra"));
            // The instance's inner ID names its tables, so the Type object's table is
            // "_<inner>_Type".
            int inner = (int)_site.List(0, "Instance").Single(r => (string)r["P1810_3_55"] == instance)["P1810_3_56"];
            try
            {
                Assert.Contains("Extra", _site.Columns("_" + inner + "_Type"));
                // Filtering on the new property's P-name (P1810_7_94) must run without error and
                // return nothing, because the new instance has no rows.
                Assert.Empty(_site.List(inner, "Type", "Condition=" + extra["P1810_7_94"] + "='x'"));
            }
            finally
            {
                // The instance is removed before the property, so the guest book module goes back
                // to its earlier state even when an assertion fails.
                _site.Call(0, "Instance", "Delete", "ID=" + inner);
                _site.Call(0, "Module.Object.Property", "Delete", q + "&ID=" + extra["P1810_7_72"]);
            }
        }

        [Fact]
        public void AnInstalledModulePackageLandsInTheModuleFolder()
        {
            // The package holds an interface assembly under bin and a module.config with a fresh
            // GUID. Pack leaves it at /ud/pack.zip, and that file is then uploaded to Install.
            string zip = Pack("Demo.PackModule", "bin/Demo.PackModule.Interface.dll", Compile("Demo.PackModule.Interface.dll", "namespace Demo.PackModule { public interface INote { } }"), "module.config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration Number=\"1400\"><ID>{" + Guid.NewGuid() + "}</ID><Name>PackModule</Name><Description>pack</Description><CreateTime>2026-01-01 00:00:00</CreateTime><UpdateTime>2026-01-01 00:00:00</UpdateTime></configuration>");
            _site.Upload(0, "Module", "Install", "f", "pack.zip", File.ReadAllBytes(Local("ud", "pack.zip")));
            Assert.True(File.Exists(Local("module", "Demo.PackModule", "module.config")));
            // Installing registers the package's bin assembly in web.config, so Restarted waits
            // before the module list is read.
            Assert.Contains("Demo.PackModule.Interface", File.ReadAllText(Local("web.config")));
            Restarted();
            Assert.Contains(_site.List(0, "Module"), r => (string)r["P1810_5_116"] == "Demo.PackModule");
            // A second install of the same package, this time by path, throws.
            Assert.Throws<JobException>(() => _site.Call(0, "Module", "Install", "Path=" + zip));
            _site.Call(0, "Module", "Delete", "Namespace=Demo.PackModule");
            Restarted();
            // web.config is read only after the restart that followed Delete, when the assembly
            // entry must be gone.
            _site.Call(0, "FileManager", "Delete", "Path=" + zip);
            Assert.DoesNotContain("Demo.PackModule", File.ReadAllText(Local("web.config")));
        }

        [Fact]
        public void TemplatesWithPagesScriptsDictionariesMenusAndModules()
        {
            // t is the template folder, and q addresses it in the Template.* jobs.
            string t = NewTemplate("Blue"), q = "TemplatePath=" + t;
            _site.Call(0, "Template", "Modify", "Path=" + t, Site.Form("Description", "blue"));

            // Pages are addressed by PathInTemplate, while AddFolder and DeleteFolder work on
            // subfolders of the template folder.
            _site.Call(0, "Template.Page", "Add", q, Site.Form("PathInTemplate", "index.dwt.aspx", "Content", "<%@ Page Language=\"C#\" %>hi"));
            _site.Call(0, "Template.Page", "Modify", q + "&PathInTemplate=index.dwt.aspx", Site.Form("Content", "<%@ Page Language=\"C#\" %><p>你好</p>"));
            _site.Call(0, "Template.Page", "AddFolder", q + "&Folder=sub");
            _site.Call(0, "Template.Page", "DeleteFolder", q + "&Folder=sub");
            Assert.False(Directory.Exists(Local("template", t, "sub")));
            // Encrypt renames the page with a ".e" suffix, and Decrypt must then be given that
            // name. The whole-template Encrypt/Decrypt pair must leave the page readable, which is
            // checked through its Chinese text.
            _site.Call(0, "Template.Page", "Encrypt", q + "&PathInTemplate=index.dwt.aspx");
            Assert.Equal("index.dwt.aspx.e", _site.List(0, "Template.Page", "Condition=P1810_12_165=" + t).Single()["P1810_12_166"]);
            _site.Call(0, "Template.Page", "Decrypt", q + "&PathInTemplate=index.dwt.aspx.e");
            _site.Call(0, "Template", "Encrypt", "Path=" + t);
            _site.Call(0, "Template", "Decrypt", "Path=" + t);
            Assert.Contains("你好", File.ReadAllText(Local("template", t, "index.dwt.aspx")));

            // Scripts are stored by Name under the template's js folder.
            _site.Call(0, "Template.Script", "Add", q, Site.Form("Name", "site.js", "Content", "var a;"));
            _site.Call(0, "Template.Script", "Modify", q + "&Name=site.js", Site.Form("Content", "var b;"));
            Assert.Equal("var b;", File.ReadAllText(Local("template", t, "js", "site.js")));
            Assert.Single(_site.List(0, "Template.Script", "Condition=P1810_13_172=" + t));
            _site.Call(0, "Template.Script", "Delete", q + "&Name=site.js");

            string d = q + "&Language=ENG";
            // GetString fills the ENG dictionary from the template's text. "你好" from the page
            // becomes its entry with ID 1, and the Add that follows gets ID 2, which is why a
            // single entry reading Hello is left at the end.
            _site.Call(0, "Template.Dictionary", "GetString", d);
            Assert.Equal("你好", _site.List(0, "Template.Dictionary", "Condition=P1810_16_180=" + t + " AND P1810_16_184=ENG").Single()["P1810_16_182"]);
            _site.Call(0, "Template.Dictionary", "Add", d, Site.Form("Name", "bye", "From", "再见", "To", "Bye"));
            _site.Call(0, "Template.Dictionary", "Modify", d + "&ID=1", Site.Form("To", "Hello"));
            _site.Call(0, "Template.Dictionary", "Delete", d + "&ID=2");
            Assert.Equal("Hello", _site.List(0, "Template.Dictionary", "Condition=P1810_16_180=" + t + " AND P1810_16_184=ENG").Single()["P1810_16_183"]);

            string m = q + "&Namespace=CalbeRio.SystemModule";
            // Menu items get IDs 1 and 2 in the order added. After ID 1 is renamed and ID 2 is
            // deleted, one item named Start is left.
            _site.Call(0, "Template.Menu", "Add", m, Site.Form("Name", "Home", "URL", "/", "IsDisplay", "true"));
            _site.Call(0, "Template.Menu", "Add", m, Site.Form("Name", "News", "URL", "/news/", "IsDisplay", "true"));
            _site.Call(0, "Template.Menu", "Move", m + "&From=2&To=1");
            _site.Call(0, "Template.Menu", "Modify", m + "&ID=1", Site.Form("Name", "Start"));
            _site.Call(0, "Template.Menu", "Delete", m + "&ID=2");
            Assert.Equal("Start", _site.List(0, "Template.Menu", "Condition=P1810_48_416=CalbeRio.SystemModule AND P1810_48_417=" + t).Single()["P1810_48_407"]);

            string gb = (string)_site.List(0, "Module").Single(r => (string)r["P1810_5_116"] == "CalbeRio.GuestBookModule")["P1810_5_110"];
            // Template modules are keyed by Mark, which Delete takes as _Mark.
            _site.Call(0, "Template.Module", "Add", q, Site.Form("ModuleID", gb, "JustData", "false", "Mark", "gb"));
            Assert.Equal("gb", _site.List(0, "Template.Module", "Condition=P1810_15_175=" + t).Single()["P1810_15_177"]);
            _site.Call(0, "Template.Module", "Delete", q + "&_Mark=gb");

            // The cache folder is made by hand so that ClearCache has something to remove for this
            // template.
            Directory.CreateDirectory(Local("cache", "template", t, "CHS"));
            _site.Call(0, "Template", "ClearCache", "Path=" + t);
            Assert.False(Directory.Exists(Local("cache", "template", t)));
            _site.Call(0, "Template.Page", "Delete", q + "&PathInTemplate=index.dwt.aspx");
            _site.Call(0, "Template", "Delete", "Path=" + t);
            Assert.False(Directory.Exists(Local("template", t)));

            // The package's top folder T000900 becomes the template path "T000900/". It is
            // installed once from the zip's site path and once by upload, and the template is
            // deleted in between.
            string zip = Pack("T000900", "template.config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><ID>" + Guid.NewGuid() + "</ID><Name>Packed</Name><Language>CHS</Language></configuration>");
            _site.Call(0, "Template", "Install", "Path=" + zip);
            Assert.Contains(_site.List(0, "Template"), r => (string)r["P1810_11_186"] == "T000900/");
            _site.Call(0, "Template", "Delete", "Path=T000900/");
            _site.Upload(0, "Template", "Install", "f", "t.zip", File.ReadAllBytes(Local("ud", "pack.zip")));
            Assert.True(File.Exists(Local("template", "T000900", "template.config")));
            _site.Call(0, "Template", "Delete", "Path=T000900/");
            _site.Call(0, "FileManager", "Delete", "Path=" + zip);
        }

        [Fact]
        public void SkinsWithCssAndImages()
        {
            // The skin's path (P1810_21_245) is relative to the template root folder, as the Local
            // checks below show.
            string t = NewTemplate("Skinned");
            _site.Call(0, "Skin", "Add", null, Site.Form("TemplatePath", t, "Language", "CHS", "Name", "Red"));
            var skin = _site.List(0, "Skin").Single(r => (string)r["P1810_21_376"] == t);
            string s = (string)skin["P1810_21_245"];
            _site.Call(0, "Skin", "Modify", "Path=" + s, Site.Form("Name", "Red2"));
            // With a system file name and Thumbnail on, the picture is saved as picture.jpg
            // together with thumbnail.jpg, while UploadThumbnail keeps the uploaded name t.png.
            _site.Upload(0, "Skin", "UploadPicture", "f", "p.png", Png, "Path=" + s + "&UploadFileNameBySystem=true&Thumbnail=true&Width=8&Height=4");
            Assert.True(File.Exists(Local("template", s, "picture.jpg")) && File.Exists(Local("template", s, "thumbnail.jpg")));
            _site.Upload(0, "Skin", "UploadThumbnail", "f", "t.png", Png, "Path=" + s);
            Assert.True(File.Exists(Local("template", s, "t.png")));

            _site.Call(0, "Skin.Css", "Add", "SkinPath=" + s, Site.Form("Name", "site.css", "Content", "body{}"));
            _site.Call(0, "Skin.Css", "Modify", "SkinPath=" + s + "&Name=site.css", Site.Form("Content", "p{}"));
            Assert.Equal("p{}", File.ReadAllText(Local("template", s, "css", "site.css")));
            _site.Call(0, "Skin.Css", "Delete", "SkinPath=" + s + "&Name=site.css");

            string i = "SkinPath=" + s + "&FolderName=icons";
            _site.Call(0, "Skin.Image", "AddFolder", i);
            // Upload takes its folder from the skin's folder, the other image jobs from the skin's image folder
            _site.Upload(0, "Skin.Image", "Upload", "f", "a.png", Png, "SkinPath=" + s + "&FolderName=image/icons");
            Assert.True(File.Exists(Local("template", s, "image", "icons", "a.png")));
            // DeleteFile and DeleteFolder take "icons" relative to the image folder, so they reach
            // the same folder as "image/icons" in the upload.
            _site.Call(0, "Skin.Image", "DeleteFile", i + "&FileName=a.png");
            _site.Call(0, "Skin.Image", "DeleteFolder", i);
            Assert.False(Directory.Exists(Local("template", s, "image", "icons")));

            // The stylesheet is added before Translate so that the UYG copy can be checked:
            // float:left turns into float:right and the left and right margins swap, so 1px 2px
            // 3px 4px becomes 1px 4px 3px 2px.
            _site.Call(0, "Skin.Css", "Add", "SkinPath=" + s, Site.Form("Name", "site.css", "Content", "p{float:left;margin:1px 2px 3px 4px}"));
            _site.Call(0, "Skin", "Translate", "Path=" + s + "&To=UYG&MoveImage=true");
            // The translated skin lands in the template's S01 folder under the language code, and
            // a skin row with language UYG appears.
            Assert.Contains("float:right;margin:1px 4px 3px 2px", File.ReadAllText(Local("template", t, "S01", "UYG", "css", "site.css")));
            Assert.Contains(_site.List(0, "Skin"), r => (string)r["P1810_21_376"] == t && (string)r["P1810_21_246"] == "UYG");
            _site.Call(0, "Skin", "Delete", "Path=" + s);
            _site.Call(0, "Template", "Delete", "Path=" + t);
        }

        [Fact]
        public void FileManagerWorksOnTheSiteFolders()
        {
            // The steps chain: a.txt is renamed b.txt, fm is copied to fm2, fm2's b.txt moves back
            // as c.txt, and fm, now holding b.txt and c.txt, is zipped and unzipped into fm3,
            // where both files must exist.
            _site.Call(0, "FileManager", "CreateFolder", "Path=/ud/fm/");
            _site.Upload(0, "FileManager", "Upload", "f", "a.txt", Encoding.UTF8.GetBytes("abc"), "Folder=/ud/fm/");
            _site.Call(0, "FileManager", "Rename", "From=/ud/fm/a.txt&To=/ud/fm/b.txt");
            _site.Call(0, "FileManager", "Copy", "From=/ud/fm/&To=/ud/fm2/");
            _site.Call(0, "FileManager", "Move", "From=/ud/fm2/b.txt&To=/ud/fm/c.txt");
            _site.Call(0, "FileManager", "Zip", "From=/ud/fm/&To=/ud/fm.zip");
            _site.Call(0, "FileManager", "UnZip", "From=/ud/fm.zip&To=/ud/fm3/");
            Assert.Equal("abc", File.ReadAllText(Local("ud", "fm3", "c.txt")));
            Assert.True(File.Exists(Local("ud", "fm3", "b.txt")));
            // Cleanup removes all three folders and the zip.
            foreach (string p in new[] { "/ud/fm/", "/ud/fm2/", "/ud/fm3/", "/ud/fm.zip" }) _site.Call(0, "FileManager", "Delete", "Path=" + p);
            Assert.False(Directory.Exists(Local("ud", "fm")));
        }

        [Fact]
        public void InstanceSettingsAndTheWaterMark()
        {
            _site.Call(0, "InstanceConfig", "SetBasicSettings", null, Site.Form("Name", "My Site", "Footer", "f"));
            _site.Call(0, "InstanceConfig", "SetGlobalSettings", null, Site.Form("GenerateInterval", "0"));
            // Global settings are written into calberio.config at the site root.
            Assert.Contains("<GenerateInterval>0</GenerateInterval>", File.ReadAllText(Local("calberio.config")));
            // Upload jobs answer the stored path. With UploadFileNameBySystem, the logo's path
            // contains "/logo" and the link image's path contains "/link".
            Assert.Contains("/logo", _site.Upload(0, "InstanceConfig", "UploadLogo", "f", "logo.png", Png, "UploadFileNameBySystem=true"));
            Assert.Contains("/link", _site.Upload(0, "InstanceConfig", "UploadLink", "f", "link.png", Png, "UploadFileNameBySystem=true"));
            // The watermark image path comes back with surrounding quotes, which are trimmed so
            // the path can be sent back in SetWaterMarkSettings.
            string mark = _site.Upload(0, "InstanceConfig", "UploadWaterMarkImage", "f", "mark.png", Png, "UploadFileNameBySystem=true").Trim('"');
            // Basic settings go into instance.config in the System instance's CHS data folder.
            Assert.Contains("My Site", File.ReadAllText(Directory.GetFiles(Local("data", SystemID, "CHS"), "instance.config").Single()));

            _site.Call(0, "InstanceConfig", "SetWaterMarkSettings", null, Site.Form("Type", "Text", "Text", "CalbeRio", "FontSize", "8", "ForeColor", "#FF0000", "Position", "MiddleCenter", "Transparency", "0"));
            // With a text watermark set, an upload with AddWaterMark=true must store bytes that
            // differ from those sent. The image watermark case only checks that the file is
            // stored.
            _site.Upload(0, "FileManager", "Upload", "f", "w.png", Png, "Folder=/ud/mark/&AddWaterMark=true");
            Assert.NotEqual(Png, File.ReadAllBytes(Local("ud", "mark", "w.png")));
            _site.Call(0, "InstanceConfig", "SetWaterMarkSettings", null, Site.Form("Type", "Image", "Image", mark));
            _site.Upload(0, "FileManager", "Upload", "f", "w2.png", Png, "Folder=/ud/mark/&AddWaterMark=true");
            Assert.True(File.Exists(Local("ud", "mark", "w2.png")));
            _site.Call(0, "FileManager", "Delete", "Path=/ud/mark/");

            // Only checks that the e-mail settings job accepts the form without throwing.
            _site.Call(0, "InstanceConfig", "SetEmailSettings", null, Site.Form("Tool", "DotNet", "Name", "Site", "Address", "site@localhost", "Server", "127.0.0.1", "NeedValidation", "true", "Account", "a", "Password", "p"));
        }

        [Fact]
        public void DatabaseBackupsRestoreAndUtilities()
        {
            // A row is added before the backup and deleted after it, so finding it again shows
            // that RestoreDb brought back the backed-up data.
            string id = (string)_site.Call(0, "OnlineService", "Add", null, Site.Form("Name", "Before", "Type", "QQ", "Account", "1"));
            _site.Call(0, "Utility", "BackupDb", "Name=b1");
            // GetDbBackupList answers an array of dictionaries, each holding the backup name in
            // P1810_47_402.
            Assert.Contains(_site.Call(0, "Utility", "GetDbBackupList") as object[], r => (string)((Dictionary<string, object>)r)["P1810_47_402"] == "b1");
            int inner = (int)_site.List(0, "OnlineService").Single(r => (string)r["P1810_53_441"] == id)["P1810_53_442"];
            _site.Call(0, "OnlineService", "Delete", "ID=" + inner);
            _site.Call(0, "Utility", "RestoreDb", "Name=b1");
            Assert.Contains(_site.List(0, "OnlineService"), r => (string)r["P1810_53_441"] == id);
            _site.Call(0, "Utility", "CompactDb");
            _site.Call(0, "Utility", "DeleteDbBackup", "Name=b1");
            // The list must be empty after b1 is deleted, so no other backup may exist at this
            // point.
            Assert.Empty(_site.Call(0, "Utility", "GetDbBackupList") as object[]);

            // A file written under cache shows that ClearCache empties the cache folder.
            Directory.CreateDirectory(Local("cache", "x"));
            File.WriteAllText(Local("cache", "x", "a.txt"), "a");
            _site.Call(0, "Utility", "ClearCache");
            Assert.False(File.Exists(Local("cache", "x", "a.txt")));
            _site.Call(0, "Utility", "UpdateTemplateCache");
            _site.Call(0, "Utility", "ReplaceEotRootString", null, Site.Form("RootString", "http://127.0.0.1/"));
            _site.Call(0, "Utility", "BackupSite");
            Assert.True(File.Exists(Local("backup.zip")));
            File.Delete(Local("backup.zip"));
            DateTime before = File.GetLastWriteTime(Local("web.config"));
            // The pause of more than a second lets InitSystem's rewrite of web.config show a later
            // write time than the one just read.
            Thread.Sleep(1100);
            _site.Call(0, "Utility", "InitSystem");
            Assert.True(File.GetLastWriteTime(Local("web.config")) > before);
            Restarted();
        }

        [Fact]
        public void UpgradesAndVideoAddressesThroughTheProxyStandIn()
        {
            // the upgrade server and the video-address service are reached through web.config's proxy setting:
            // a stand-in proxy on this machine answers both
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which goes into the proxy address written
            // to web.config.
            listener.Start();
            string config = File.ReadAllText(Local("web.config"));
            var requests = new System.Collections.Generic.List<string>();
            // The proxy element is inserted just before the closing system.net tag, and the
            // original text is written back in finally.
            File.WriteAllText(Local("web.config"), config.Replace("</system.net>", "<defaultProxy><proxy proxyaddress=\"http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/\" bypassonlocal=\"true\" usesystemdefault=\"false\" /></defaultProxy></system.net>"));
            Restarted();
            // Serves exactly two requests, the upgrade check first and then the video address
            // lookup. One Read of up to 4096 bytes is taken as the whole request.
            var server = System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        byte[] buffer = new byte[4096];
                        string request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        requests.Add(request);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\n\r\n");
                        // Requests for upgrade.xml get a list with one upgrade to 1.1.0. Any other
                        // request gets a page, encoded with code page 936, that carries the
                        // download link the player parser looks for.
                        byte[] body = request.Contains("upgrade.xml")
                            ? Encoding.ASCII.GetBytes("<Upgrades><Upgrade From=\"\" To=\"1.1.0\" Url=\"u\" ReadMe=\"r\" Time=\"t\"/></Upgrades>")
                            : Encoding.GetEncoding(936).GetBytes("下载地址：<a href=\"http://v.example.invalid/real.flv\">1</a>花费时间：1");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            });
            try
            {
                // CheckUpgrade answers text that carries To:"1.1.0" from the served list.
                Assert.Contains("To:\"1.1.0\"", (string)_site.Call(0, "Utility", "CheckUpgrade"));
                // The player's Rule matches addresses ending in .flv. Parse with FindSource looks
                // the address up through the proxy and answers the link found in the page.
                string player = (string)_site.Call(0, "Player", "Add", null, Site.Form("Name", "Video", "Type", "video", "Rule", @"\.flv$"));
                Assert.Contains("\"url\":\"http://v.example.invalid/real.flv\"", (string)_site.Call(0, "Player", "Parse", "Url=http://v.example.invalid/watch/1&Type=video&FindSource=true"));
                // Waiting for the server task ensures both requests are recorded before they are
                // checked in order.
                server.Wait();
                Assert.StartsWith("GET http://www.update-server.example/external/upgrade.xml", requests[0]);
                Assert.StartsWith("GET http://www.flvcd.com/parse.php?kw=", requests[1]);
            }
            finally
            {
                listener.Stop();
                // Writing the original web.config back restarts the site again, so Restarted runs
                // even when an assertion failed.
                File.WriteAllText(Local("web.config"), config);
                Restarted();
            }

            // Without an uploaded package, Upgrade throws with this message.
            Assert.Equal("_lang_upgrade_file_not_exist", Assert.Throws<JobException>(() => _site.Call(0, "Utility", "Upgrade")).Message);
            // Run writes "1.1.0" to upgraded.txt in the site folder, so that file shows Upgrade
            // loaded and ran the uploaded assembly.
            byte[] dll = Compile("upgrade.dll", "namespace CalbeRio { public class Upgrade { public void Run() { System.IO.File.WriteAllText(@\"" + Local("upgraded.txt") + "\", \"1.1.0\"); } } }");
            // Pack answers "/ud/pack.zip". The leading '/' is trimmed because Path.Combine would
            // otherwise drop site.Root before a rooted part.
            _site.Upload(0, "Utility", "UploadUpgrade", "f", "u.zip", File.ReadAllBytes(Local(Pack("", "upgrade.dll", dll).TrimStart('/'))));
            _site.Call(0, "FileManager", "Delete", "Path=/ud/pack.zip");
            _site.Call(0, "Utility", "Upgrade");
            Assert.Equal("1.1.0", File.ReadAllText(Local("upgraded.txt")));
        }

        [Fact]
        public void GeneratedPagesAndTasks()
        {
            string t = NewTemplate("Gen");
            // news.dwt.aspx is bound to the News object with PathInChannel news_{ID}{Ext}, so page
            // 7 in a channel with extension .html becomes news_7.html holding 42 (6 * 7).
            // bad.dwt.aspx uses an unknown name, so running it fails.
            _site.Call(0, "Template.Page", "Add", "TemplatePath=" + t, Site.Form("PathInTemplate", "news.dwt.aspx", "Content", "<%@ Page Language=\"C#\" Object=\"News\" PathInChannel=\"news_{ID}{Ext}\" %><%= 6 * 7 %>"));
            _site.Call(0, "Template.Page", "Add", "TemplatePath=" + t, Site.Form("PathInTemplate", "bad.dwt.aspx", "Content", "<%@ Page Language=\"C#\" %><%= nothing %>"));
            _site.Call(0, "InstanceConfig", "SetGlobalSettings", null, Site.Form("GenerateInterval", "1"));
            // The channel publishes .html files into /gen/, which is where news_7.html is awaited.
            string channel = (string)_site.Call(0, "Channel", "Add", null, Site.Form("Name", "Gen", "InstanceID", SystemID, "TemplatePath", t, "SkinPath", t, "Lang", "CHS", "Path", "/gen/", "Extension", ".html", "Generate", "true"));

            _site.Call(0, "Log", "DeleteAll");
            // Queues page 7 of News, then waits up to five seconds (50 × 100 ms) for the queue to
            // empty as generation takes the entry.
            _site.Call(0, "Generate", "Add", null, Site.Form("InstanceID", "1", "Object", "News", "Lang", "CHS", "PageID", "7"));
            for (int i = 0; i < 50 && _site.List(0, "Generate").Count > 0; i++) Thread.Sleep(100);
            // a page added while a generation runs waits for a task that starts the generation again
            _site.Call(0, "Generate", "Add", null, Site.Form("InstanceID", "1", "Object", "Later", "Lang", "CHS"));
            // The one queue row is the Later entry, whose inner ID (P1810_52_431) is used to
            // modify and delete it.
            int later = (int)_site.List(0, "Generate").Single()["P1810_52_431"];
            _site.Call(0, "Generate", "Modify", "ID=" + later, Site.Form("PageID", "8"));
            _site.Call(0, "Generate", "Delete", "ID=" + later);
            // Adding during a generation leaves a Task row for Generate's StartExecute, which is
            // deleted here.
            var again = _site.List(0, "Task").Single(r => (string)r["P1810_50_425"] == "Generate" && (string)r["P1810_50_427"] == "StartExecute");
            _site.Call(0, "Task", "Delete", "ID=" + again["P1810_50_422"]);
            // Waits up to 30 seconds (60 × 500 ms) for the generated file.
            for (int i = 0; i < 60 && !File.Exists(Local("gen", "news_7.html")); i++) Thread.Sleep(500);
            Assert.Equal("42", File.ReadAllText(Local("gen", "news_7.html")));
            Assert.Empty(_site.List(0, "Generate"));
            // the page that fails to run leaves its error in the log
            for (int i = 0; i < 60 && _site.List(0, "Log").Count == 0; i++) Thread.Sleep(500);
            // Log DeleteAll at the start makes this the only row. Its message (P1810_32_326)
            // carries the (500) status from running bad.dwt.aspx.
            var log = _site.List(0, "Log").Single();
            Assert.Contains("(500)", (string)log["P1810_32_326"]);
            _site.Call(0, "Log", "Delete", "ID=" + log["P1810_32_322"]);
            Assert.Empty(_site.List(0, "Log"));

            Directory.CreateDirectory(Local("cache", "task"));
            File.WriteAllText(Local("cache", "task", "a.txt"), "a");
            // The task is first scheduled a day ahead. Modify then moves its start a minute into
            // the past, after which the task is expected to run ClearCache and remove a.txt.
            string task = (string)_site.Call(0, "Task", "Add", null, Site.Form("Name", "Clear", "InstanceID", SystemID, "Object", "Utility", "Lang", "CHS", "Operation", "ClearCache", "Every", "Day", "StartTime", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")));
            int inner = (int)_site.List(0, "Task").Single(r => (string)r["P1810_50_421"] == task)["P1810_50_422"];
            _site.Call(0, "Task", "Modify", "ID=" + inner, Site.Form("StartTime", DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss")));
            for (int i = 0; i < 60 && File.Exists(Local("cache", "task", "a.txt")); i++) Thread.Sleep(500);
            Assert.False(File.Exists(Local("cache", "task", "a.txt")));
            Thread.Sleep(500);
            // After the run, the next start time in P1810_50_429 must be later than now.
            Assert.True(DateTime.Parse((string)_site.List(0, "Task").Single(r => (string)r["P1810_50_421"] == task)["P1810_50_429"]) > DateTime.Now);
            _site.Call(0, "Task", "Delete", "ID=" + inner);
            // Channel Delete takes the inner ID, looked up from the GUID that Add answered.
            _site.Call(0, "Channel", "Delete", "ID=" + (int)_site.Call(0, "Channel", "GetInnerIDFromGuid", "ID=" + channel));
            _site.Call(0, "Template", "Delete", "Path=" + t);
        }
    }
}
