/*
 * Tests administrator login and the Admin jobs of instance 0 through the shared Site fixture. They
 * cover a refused password, the add, modify, recycle, recover and delete cycle, the seeded
 * language row, and the refusal of jobs after logout. Each test that needs rights calls Login
 * first, because another test may have ended the session of the shared Site.
 */
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    [Collection("Site")]
    public class AdminTests
    {
        private readonly Site _site;

        public AdminTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var error = Assert.Throws<JobException>(() => _site.Login("admin", "wrong"));
            Assert.Equal("lang_admin_cant_login", error.Message);
        }

        [Fact]
        public void AdministratorsAreAddedChangedRecycledAndDeleted()
        {
            _site.Login();
            // Add returns the new record's string ID. A listed row looked up by that ID then
            // supplies the int inner ID, which Modify, Recycle, Recover and Delete all take.
            string id = (string)_site.Call(0, "Admin", "Add", null, Site.Form("Name", "editor", "Password", "editor123", "Email", "editor@localhost", "RealName", "Ed"));
            var row = _site.List(0, "Admin", "Condition=P1810_27_281=" + id).Single();
            int inner = (int)row["P1810_27_282"];
            Assert.Equal("Ed", row["P1810_27_285"]);

            _site.Call(0, "Admin", "Modify", "ID=" + inner, Site.Form("RealName", "Editor"));
            _site.Call(0, "Admin", "Recycle", "ID=" + inner);
            _site.Call(0, "Admin", "Recover", "ID=" + inner);
            Assert.Equal("Editor", _site.List(0, "Admin", "Condition=P1810_27_282=" + inner).Single()["P1810_27_285"]);

            // Logging in as the new account shows it still works after being modified, recycled
            // and recovered. Login with no arguments then switches back to the default admin so
            // the delete is allowed.
            _site.Login("editor", "editor123");
            Assert.Contains(_site.List(0, "Admin"), r => (string)r["P1810_27_283"] == "admin");

            _site.Login();
            _site.Call(0, "Admin", "Delete", "ID=" + inner);
            Assert.Empty(_site.List(0, "Admin", "Condition=P1810_27_282=" + inner));
            // Once the record is deleted, the same credentials are refused.
            Assert.Throws<JobException>(() => _site.Login("editor", "editor123"));
        }

        [Fact]
        public void SeededLanguageIsListed()
        {
            _site.Login();
            var language = _site.List(0, "Language").Single();
            Assert.Equal("CHS", language["P1810_4_65"]);
        }

        [Fact]
        public void JobsNeedLogin()
        {
            _site.Logout();
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => _site.Call(0, "Admin", "List")).Message);
        }
    }
}
