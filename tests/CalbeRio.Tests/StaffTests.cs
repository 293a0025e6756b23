/*
 * Runs the staff module's jobs through the shared Site fixture against one instance of that
 * module. Each test adds rows with Add, reads them back through List as dictionaries keyed by
 * P-names, and checks the effect of Modify, Move, Delete, Recycle, Recover and the two uploads.
 * The constructor logs in and looks up the instance number, which xUnit does again for each test,
 * and every call then passes that number. Row and Names filter the List result so that assertions
 * only see the rows they are about.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>
    /// The collection shares one Site fixture with the other test classes in it, so xUnit runs them
    /// one after another against the same site rather than in parallel.
    /// </summary>
    [Collection("Site")]
    public class StaffTests
    {
        private readonly Site site;
        /// <summary>
        /// Instance number of the staff module, passed as the first argument of every Call and List
        /// in this class.
        /// </summary>
        private readonly int inst;

        public StaffTests(Site site)
        {
            this.site = site;
            // Each test starts from a logged-in session, whatever the test before it left.
            site.Login();
            inst = site.InstanceOf("ElleRex.StaffModule");
        }

        // Object name, then the P-name of its Name.
        [Theory]
        [InlineData("Nation", "P1848_1_14")]
        [InlineData("Party", "P1848_2_9")]
        [InlineData("Degree", "P1848_3_4")]
        [InlineData("Department", "P1848_4_20")]
        public void LookupAddModifyMoveDelete(string obj, string pName)
        {
            // Adds three rows named obj+"A", obj+"B" and obj+"C", and checks that the GUID
            // answered by Add and the inner ID map onto each other in both directions.
            var ids = new List<int>();
            foreach (string name in new[] { "A", "B", "C" })
            {
                string guid = (string)site.Call(inst, obj, "Add", null, Site.Form("Name", obj + name));
                int id = (int)site.Call(inst, obj, "GetInnerIDFromGuid", "ID=" + guid);
                Assert.Equal(guid, site.Call(inst, obj, "GetGuidFromInnerID", "ID=" + id));
                ids.Add(id);
            }
            // Only the first row is renamed, so Names should read A2, B, C in sort order.
            site.Call(inst, obj, "Modify", "ID=" + ids[0], Site.Form("Name", obj + "A2"));
            Assert.Equal(new[] { "A2", "B", "C" }, Names(obj, pName));

            // Move puts "from" on the sort place of "to" and shifts the rows between.
            site.Call(inst, obj, "Move", "From=" + ids[2] + "&To=" + ids[0]);
            // Trace: the order is A2, B, C, and moving C (ids[2]) onto A2's place gives C, A2, B.
            Assert.Equal(new[] { "C", "A2", "B" }, Names(obj, pName));
            // C now holds the first place and B the last, so moving C onto B's place shifts A2 and
            // B up and restores A2, B, C.
            site.Call(inst, obj, "Move", "From=" + ids[2] + "&To=" + ids[1]);
            Assert.Equal(new[] { "A2", "B", "C" }, Names(obj, pName));

            // Deleting the middle row leaves the other two in their order.
            site.Call(inst, obj, "Delete", "ID=" + ids[1]);
            Assert.Equal(new[] { "A2", "C" }, Names(obj, pName));
        }

        /// <summary>
        /// Keeps only the values in pName that are strings starting with obj, then strips that
        /// prefix, so "NationA2" becomes "A2". Rows with a null or non-string value, or another
        /// prefix, are dropped. The order is the one List answers.
        /// </summary>
        private string[] Names(string obj, string pName)
        {
            return site.List(inst, obj).Select(r => r[pName] as string).Where(n => n != null && n.StartsWith(obj))
                .Select(n => n.Substring(obj.Length)).ToArray();
        }

        [Fact]
        public void DepartmentKeepsItsParent()
        {
            // ParentID takes the GUID answered by the first Add. P1848_4_17 holds each row's own
            // GUID and P1848_4_19 its parent's, which is expected to be null for the top
            // department.
            string parent = (string)site.Call(inst, "Department", "Add", null, Site.Form("Name", "Head office"));
            string child = (string)site.Call(inst, "Department", "Add", null, Site.Form("Name", "Sales", "ParentID", parent));
            var rows = site.List(inst, "Department");
            Assert.Equal(parent, rows.Single(r => (string)r["P1848_4_17"] == child)["P1848_4_19"]);
            Assert.Null(rows.Single(r => (string)r["P1848_4_17"] == parent)["P1848_4_19"]);
        }

        [Fact]
        public void StaffAddModifyRecycleUploadDelete()
        {
            // The department and nation are created first so the staff row can refer to them by
            // GUID. PartyID and JoinDate are sent empty.
            string department = (string)site.Call(inst, "Department", "Add", null, Site.Form("Name", "Staff dept"));
            string nation = (string)site.Call(inst, "Nation", "Add", null, Site.Form("Name", "Han"));
            string guid = (string)site.Call(inst, "Staff", "Add", null, Site.Form("Name", "Li Lei", "DepartmentID", department,
                "NationID", nation, "PartyID", "", "Sex", "M", "Birthday", "1980-02-03", "JoinDate", "", "IsMarried", "true",
                "IsActive", "true", "Mobile", "13800000000", "Profile", "Likes tea."));
            int id = (int)site.Call(inst, "Staff", "GetInnerIDFromGuid", "ID=" + guid);
            Assert.Equal(guid, site.Call(inst, "Staff", "GetGuidFromInnerID", "ID=" + id));

            // Modify sends only Name and Email. The assertions that follow check that these
            // changed while the department, nation and married flag given at Add are kept.
            site.Call(inst, "Staff", "Modify", "ID=" + id, Site.Form("Name", "Li Lei 2", "Email", "li@example.com"));
            var row = Row(id);
            Assert.Equal("Li Lei 2", row["P1848_5_27"]);
            Assert.Equal(department, row["P1848_5_26"]);
            Assert.Equal(nation, row["P1848_5_31"]);
            Assert.Equal(Guid.Empty.ToString(), row["P1848_5_34"]);
            Assert.Equal(true, row["P1848_5_33"]);
            Assert.Equal("li@example.com", row["P1848_5_46"]);
            Assert.Equal("admin", row["P1848_5_51"]);
            Assert.Equal("admin", row["P1848_5_54"]);

            // Recycle and Recover move IsDeleted; they take several IDs split by '|'.
            site.Call(inst, "Staff", "Recycle", "ID=" + id + "|");
            // The trailing '|' leaves an empty last item in the ID list, and the row is still
            // flagged deleted.
            Assert.Equal(true, Row(id)["P1848_5_57"]);
            // Recover with a single ID and no separator clears the flag again.
            site.Call(inst, "Staff", "Recover", "ID=" + id);
            Assert.Equal(false, Row(id)["P1848_5_57"]);

            // Each upload stores the file under a folder named after its kind (head, resume),
            // keeps the given file name and writes the web path into the row. site.Root plus that
            // path is the local file.
            site.Upload(inst, "Staff", "UploadHead", "Head", "head.png", new byte[] { 1, 2, 3 }, "ID=" + id);
            site.Upload(inst, "Staff", "UploadResume", "Resume", "cv.txt", new byte[] { 4, 5 }, "ID=" + id);
            string head = (string)Row(id)["P1848_5_59"], resume = (string)Row(id)["P1848_5_48"];
            Assert.EndsWith("/head/head.png", head);
            Assert.EndsWith("/resume/cv.txt", resume);
            Assert.True(File.Exists(site.Root + head));

            // Delete removes the row and its stored uploads.
            site.Call(inst, "Staff", "Delete", "ID=" + id);
            // Row answers null once the row is gone, because it uses SingleOrDefault.
            Assert.Null(Row(id));
            Assert.False(File.Exists(site.Root + head));
            Assert.False(File.Exists(site.Root + resume));
        }

        [Fact]
        public void StaffDeleteTakesSeveralAndLeavesFilesOutsideItsDataFolder()
        {
            // Head is set directly to a path at the site root instead of an uploaded file. The
            // test then checks that deleting several rows at once leaves that root file in place.
            string guid1 = (string)site.Call(inst, "Staff", "Add", null, Site.Form("Name", "Han Meimei", "Head", "/calberio.config"));
            string guid2 = (string)site.Call(inst, "Staff", "Add", null, Site.Form("Name", "Lin Tao"));
            int id1 = (int)site.Call(inst, "Staff", "GetInnerIDFromGuid", "ID=" + guid1);
            int id2 = (int)site.Call(inst, "Staff", "GetInnerIDFromGuid", "ID=" + guid2);
            // Two inner IDs joined by '|' delete both rows in one call.
            site.Call(inst, "Staff", "Delete", "ID=" + id1 + "|" + id2);
            Assert.Null(Row(id1));
            Assert.Null(Row(id2));
            Assert.True(File.Exists(Path.Combine(site.Root, "calberio.config")));
        }

        [Fact]
        public void StaffJobsNeedARight()
        {
            // The failed login throws and leaves a session without the staff rights. The next
            // calls are refused with the lang_no_right message for both the Staff and the Nation
            // jobs.
            Assert.Throws<JobException>(() => site.Login("nobody", "wrong"));
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => site.Call(inst, "Staff", "List")).Message);
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => site.Call(inst, "Nation", "Add", null, Site.Form("Name", "X"))).Message);
            // Logs in again so that later tests in the collection find a session with rights.
            site.Login();
        }

        private Dictionary<string, object> Row(int id)
        {
            // Finds the staff row whose inner ID (P1848_5_25) equals id, or null. It throws if two
            // rows match.
            return site.List(inst, "Staff").SingleOrDefault(r => (int)r["P1848_5_25"] == id);
        }
    }
}
