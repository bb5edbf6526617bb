/*
 * Exercises VSSLibrary end to end against SourceSafeTypeLib, mostly by asserting that each call
 * returns an empty string on success and a non-empty message on failure. xUnit builds a new
 * instance for every test, so each test gets a fresh temp folder, srcsafe.ini and open Admin
 * connection from the constructor, and Dispose deletes the folder afterwards. SourceSafeTypeLib
 * keeps one database per full ini path, so a second VSSLibrary or VSSDatabaseClass opened on the
 * same Ini sees the same items and users. Several tests also pin the column layout of the string
 * tables that the wrapper fills.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using IVSSLibrary;
using SourceSafeTypeLib;
using Xunit;

namespace IVSSLibrary.Tests
{
    /// <summary>
    /// Each test opens its own database: a temp folder holding a srcsafe.ini.
    /// </summary>
    public class VSSLibraryTests : IDisposable
    {
        /// <summary>
        /// SourceSafeTypeLib keeps its databases in a static dictionary keyed by the full ini path.
        /// A random folder name gives each test its own key, so no items or users carry over from
        /// another test in the same process.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly VSSLibrary vss = new VSSLibrary();
        string Ini => Path.Combine(dir, "srcsafe.ini");

        public VSSLibraryTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Ini, "Database_Name = Test\n");
            Assert.Equal("", vss.OpenDB("Admin", "", Ini));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes the text to a file in the test folder and returns the file's full path, ready to
        /// hand to AddItem or DoItemsDiffer.
        /// </summary>
        string Local(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Creates the project without asserting on the result, so several files can be added to
        /// the same project in turn. Returns the file's spec, so ("$/A", "a.txt") gives $/A/a.txt.
        /// </summary>
        string AddFile(string project, string name, string text)
        {
            vss.CreateProjectRecursive(project, "");
            Assert.Equal("", vss.AddItem(project, Local(name, text), "added", 0));
            return project + "/" + name;
        }

        /// <summary>
        /// Picks the given columns from one row of a two-dimensional result, so an assertion can
        /// skip columns such as dates. For example, Row(info, 0, 0, 2) gives { info[0,0], info[0,2]
        /// }.
        /// </summary>
        static string[] Row(string[,] data, int row, params int[] columns)
        {
            return columns.Select(column => data[row, column]).ToArray();
        }

        [Fact]
        public void OpenDBReportsTheConnection()
        {
            string value = null;
            Assert.Equal("", vss.GetDatabaseName(ref value));
            Assert.Equal("Test", value);
            Assert.Equal("", vss.GetUserName(ref value));
            Assert.Equal("Admin", value);
            Assert.Equal("", vss.GetUserPassword(ref value));
            Assert.Equal("", value);
            // The ini path is expected back exactly as it was given to OpenDB.
            Assert.Equal(Ini, vss.GetSrcSafeINIPath());
            vss.CreateProject("$/", "A", "");
            Assert.Equal("", vss.SetCurrentProject("$/A"));
            Assert.Equal("$/A", vss.GetCurrentProject());
            Assert.NotEqual("", vss.SetCurrentProject("$/Missing"));
            // Two set calls were made, one of them failing on a missing project, and the counter
            // is expected to read 1.
            Assert.Equal(1, vss.DatabaseSetCurrentProjectCount);
        }

        [Fact]
        public void OpenDBFailuresAndCloseDBLeaveNoConnection()
        {
            string value = null;
            // A wrong password is expected to leave no usable connection, so the GetDatabaseName
            // that follows fails too.
            Assert.NotEqual("", vss.OpenDB("Admin", "wrong", Ini));
            Assert.NotEqual("", vss.GetDatabaseName(ref value));
            Assert.NotEqual("", vss.OpenDB("Nobody", "", Ini));
            Assert.NotEqual("", vss.OpenDB("Admin", "", Path.Combine(dir, "missing.ini")));
            Assert.Equal("", vss.OpenDB("Admin", "", Ini));
            Assert.Equal("", vss.CloseDB());
            Assert.NotEqual("", vss.GetDatabaseName(ref value));
            Assert.False(vss.ItemExists("$/"));
            // After CloseDB this getter is expected to throw rather than return a message, and the
            // throwing call must leave its counter at 0.
            Assert.Throws<NullReferenceException>(() => vss.GetCurrentProject());
            Assert.Equal(0, vss.DatabaseGetCurrentProjectCount);
        }

        [Fact]
        public void CreateProjectRecursiveAndHasSubProject()
        {
            vss.CreateProjectRecursive("$/A/B/C", "");
            Assert.True(vss.ItemExists("$/A/B/C"));
            Assert.False(vss.ItemExists("$/A/C"));
            Assert.Equal("", vss.CreateProject("$/A", "D", ""));
            AddFile("$/A", "a.txt", "x");
            string[,] children;
            Assert.Equal("", vss.HasSubProject(out children, "$/A", false, false));
            // Only subprojects are listed, not the file a.txt. Each row holds the name and a
            // True/False deleted flag, and the rows come in name order.
            Assert.Equal(new[,] { { "B", "False" }, { "D", "False" } }, children);
            vss.DeleteItem("$/A/D", false);
            Assert.Equal("", vss.HasSubProject(out children, "$/A", false, false));
            Assert.Equal(new[,] { { "B", "False" } }, children);
            vss.DeleteItem("$/A", false);
            // With $/A itself deleted, the third argument decides whether the call may reach it.
            // Once it is allowed, B is expected to report True just as D does, though only B's
            // parent was deleted.
            Assert.NotEqual("", vss.HasSubProject(out children, "$/A", false, true));
            Assert.Equal("", vss.HasSubProject(out children, "$/A", true, true));
            Assert.Equal(new[,] { { "B", "True" }, { "D", "True" } }, children);
        }

        [Fact]
        public void AddItemAndGetItem()
        {
            string item = AddFile("$/A", "a.txt", "one");
            string path = Path.Combine(dir, "got.txt");
            Assert.Equal("", vss.GetItem(item, ref path, 0));
            Assert.Equal("one", File.ReadAllText(path));
            string folder = Path.Combine(dir, "tree");
            // Getting $/ writes the whole tree, so the file lands under a folder named after its
            // project.
            Assert.Equal("", vss.GetItem("$/", ref folder, 0));
            Assert.Equal("one", File.ReadAllText(Path.Combine(folder, "A", "a.txt")));
            Assert.NotEqual("", vss.AddItem("$/Missing", path, "", 0));
            Assert.NotEqual("", vss.GetItem("$/A/missing.txt", ref path, 0));
        }

        [Fact]
        public void CheckOutAndCheckIn()
        {
            string item = AddFile("$/A", "a.txt", "one");
            string work = Path.Combine(dir, "work.txt"), comment = "edit", folder = null;
            int state = 0;
            bool checkedOut = false;
            Assert.Equal("", vss.CheckOutItem(item, work, ref comment, 0));
            Assert.Equal("one", File.ReadAllText(work));
            Assert.Equal("", vss.GetCheckOutState(item, ref state));
            Assert.Equal(2, state);
            Assert.Equal("", vss.IsFileCheckedOut(item, ref checkedOut));
            Assert.True(checkedOut);
            Assert.Equal("", vss.GetCheckOutFolder(item, "Admin", ref folder));
            Assert.Equal(work, folder);
            string[,] info;
            Assert.Equal("", vss.GetCheckOutInfo(out info, item));
            // The columns read here are 0 user, 2 version, 4 local path, 5 parent (A here, $/ for
            // a root file in the next test), 6 comment and 7 file name. Column 1 holds the date.
            Assert.Equal(new[] { "Admin", "1", work, "A", "edit", "a.txt" }, Row(info, 0, 0, 2, 4, 5, 6, 7));
            File.AppendAllText(work, " two");
            Assert.Equal("", vss.CheckInItem(item, work, ref comment, 0));
            vss.IsFileCheckedOut(item, ref checkedOut);
            Assert.False(checkedOut);
            string path = Path.Combine(dir, "got.txt");
            vss.GetItem(item, ref path, 0);
            Assert.Equal("one two", File.ReadAllText(path));
            // The first check-in ended the check-out, so a second check-in is expected to fail.
            Assert.NotEqual("", vss.CheckInItem(item, work, ref comment, 0));
        }

        [Fact]
        public void UnCheckOutItemAndCheckoutsOfTwoUsers()
        {
            vss.AddItem("$/", Local("r.txt", "one"), "", 0);
            vss.AddUser("Bob", "pw", false);
            VSSLibrary bob = new VSSLibrary();
            // Bob's connection shares the database with vss because both open the same ini path.
            Assert.Equal("", bob.OpenDB("Bob", "pw", Ini));
            string mine = Path.Combine(dir, "mine.txt"), his = Path.Combine(dir, "his.txt"), comment = "";
            int state = 0;
            bool multiple = true;
            Assert.Equal("", bob.CheckOutItem("$/r.txt", his, ref comment, 0));
            vss.GetCheckOutState("$/r.txt", ref state);
            // Only Bob holds the file, so Admin is expected to see state 1.
            Assert.Equal(1, state);
            vss.IsFileCheckedOutMultiple("$/r.txt", ref multiple);
            Assert.False(multiple);
            Assert.Equal("", vss.CheckOutItem("$/r.txt", mine, ref comment, 0));
            vss.IsFileCheckedOutMultiple("$/r.txt", ref multiple);
            // The flag is expected to be false while only Bob has the file checked out, and true
            // once Admin also checks it out.
            Assert.True(multiple);
            string[,] info;
            vss.GetCheckOutInfo(out info, "$/r.txt");
            Assert.Equal(new[] { "Bob", "$/", "Admin" }, new[] { info[0, 0], info[0, 5], info[1, 0] });
            File.WriteAllText(mine, "changed");
            Assert.Equal("", vss.UnCheckOutItem("$/r.txt", mine, 0));
            // Undoing the check-out overwrites the local file with the stored content, which
            // discards the edit.
            Assert.Equal("one", File.ReadAllText(mine));
            vss.GetCheckOutState("$/r.txt", ref state);
            // Bob's check-out is untouched, so the state goes back to 1, and a second undo by
            // Admin has nothing left to undo.
            Assert.Equal(1, state);
            Assert.NotEqual("", vss.UnCheckOutItem("$/r.txt", mine, 0));
        }

        [Fact]
        public void GetHistoryGetLatestVersionInfoAndGetFileDate()
        {
            string item = AddFile("$/A", "a.txt", "one");
            vss.LabelItem(item, "Rel1", "first release");
            string[,] history;
            Assert.Equal("", vss.GetHistory(out history, item, 0));
            // The label counts as a version, which gives two rows with the newest first.
            Assert.Equal(2, history.GetLength(0));
            Assert.Equal(new[] { "2", "Admin", "Labeled", "Rel1", "first release", "a.txt", "", item }, Row(history, 0, 0, 1, 3, 4, 5, 6, 7, 8));
            Assert.Equal(new[] { "1", "Admin", "Created", "", "", "a.txt", "added", item }, Row(history, 1, 0, 1, 3, 4, 5, 6, 7, 8));
            string[] latest;
            Assert.Equal("", vss.GetLatestVersionInfo(out latest, item, (int)VSSLibrary.Latest.Comment));
            // Each answer is expected to hold the value, its version and that version's date. The
            // comment comes from version 1 (added), while the label and label comment come from
            // version 2.
            Assert.Equal(new[] { "added", "1", history[1, 2] }, latest);
            vss.GetLatestVersionInfo(out latest, item, (int)VSSLibrary.Latest.Label);
            Assert.Equal(new[] { "Rel1", "2", history[0, 2] }, latest);
            vss.GetLatestVersionInfo(out latest, item, (int)VSSLibrary.Latest.LabelComment);
            Assert.Equal(new[] { "first release", "2", history[0, 2] }, latest);
            vss.GetLatestVersionInfo(out latest, item, (int)VSSLibrary.Latest.VersionNumber);
            // For the version number only the first slot is filled.
            Assert.Equal(new[] { "2", null, null }, latest);

            // GetFileDate takes an item from the caller's own connection to the same database.
            VSSDatabase database = new VSSDatabaseClass();
            database.Open(Ini, "Admin", "");
            string date = null, comment = "";
            // With nothing checked out, the file date is expected to equal the newest version's
            // date.
            Assert.Equal("", vss.GetFileDate(database.get_VSSItem(item, false), ref date));
            Assert.Equal(history[0, 2], date);
            vss.CheckOutItem(item, Path.Combine(dir, "work.txt"), ref comment, 0);
            string[,] info;
            vss.GetCheckOutInfo(out info, item);
            Assert.Equal("", vss.GetFileDate(database.get_VSSItem(item, false), ref date));
            // Once the file is checked out, the file date is expected to be the check-out's date
            // instead.
            Assert.Equal(info[0, 1], date);
        }

        [Fact]
        public void OldVersionsByNumberAndByLabel()
        {
            string item = AddFile("$/A", "a.txt", "one");
            vss.LabelItem(item, "Rel1", "");
            string work = Path.Combine(dir, "work.txt"), old = Path.Combine(dir, "old.txt"), comment = "";
            vss.CheckOutItem(item, work, ref comment, 0);
            File.WriteAllText(work, "two");
            // The versions are now 1 created, 2 labelled Rel1, and 3 checked in with the text two.
            vss.CheckInItem(item, work, ref comment, 0);
            Assert.Equal("", vss.GetVersionByVersionNumber(item, 1, old, 0));
            Assert.Equal("one", File.ReadAllText(old));
            File.Delete(old);
            // SourceSafeTypeLib's label version copies the content that was current when it was
            // made, so Rel1 still gives one.
            Assert.Equal("", vss.GetVersionByLabel(item, "Rel1", old, 0));
            Assert.Equal("one", File.ReadAllText(old));
            Assert.NotEqual("", vss.GetVersionByLabel(item, "Missing", old, 0));
            Assert.NotEqual("", vss.GetVersionByVersionNumber(item, 9, old, 0));

            string[,] info;
            // The check-out is expected to record the version it was taken from, which is 1 here.
            Assert.Equal("", vss.CheckOutVersion("", item, 1, work, 0));
            Assert.Equal("one", File.ReadAllText(work));
            vss.GetCheckOutInfo(out info, item);
            Assert.Equal("1", info[0, 2]);
            // The check-out is undone first because SourceSafeTypeLib refuses a second check-out
            // by the same user.
            vss.UnCheckOutItem(item, work, 0);
            Assert.Equal("", vss.CheckOutVersionByLabel("", item, "Rel1", work, 0));
            vss.GetCheckOutInfo(out info, item);
            // Rel1 is version 2, so that number is the one recorded.
            Assert.Equal("2", info[0, 2]);
        }

        [Fact]
        public void FindLabelReadsTheLabelFiles()
        {
            string labels = Path.Combine(dir, "data", "labels");
            Directory.CreateDirectory(labels);
            File.WriteAllText(Path.Combine(labels, "l1"), "");
            File.WriteAllText(Path.Combine(labels, "l2"), "");
            // The file listed first has no Label line; the one after it must still be read.
            string[] files = Directory.GetFiles(labels);
            File.WriteAllText(files[0], "[$/A/x.txt]\n");
            File.WriteAllText(files[1], "Label = \"Rel1\"\n[$/A/a.txt]\n[$/B/b.txt]\n[$/A/c.txt]\n");
            // The list starts with c.txt, so the result shows FindLabel appending: a.txt follows
            // it, b.txt is outside $/A and left out, and c.txt is not added twice. x.txt sits in
            // the file without a Label line and is also left out.
            ArrayList found = new ArrayList { "$/A/c.txt" };
            Assert.Equal("", vss.FindLabel(ref found, "$/A", "Rel1"));
            Assert.Equal(new object[] { "$/A/c.txt", "$/A/a.txt" }, found.ToArray());
        }

        [Fact]
        public void FillLabelsByAPIWalksTheProject()
        {
            string a = AddFile("$/A", "a.txt", "x"), b = AddFile("$/A/B", "b.txt", "y");
            AddFile("$/A", "c.txt", "z");
            // The label is given with spaces around it, yet it is expected under the key Rel1.
            Assert.Equal("", vss.LabelItem(a, " Rel1 ", ""));
            vss.LabelItem(b, "Old", "");
            vss.LabelItem(b, "Rel1", "");
            Assert.Equal("", vss.FillLabelsByAPI("$/A"));
            Assert.Equal(new object[] { a, b }, ((ArrayList)vss.htLabels["Rel1"]).ToArray());
            // b.txt carries Old and then Rel1, and only Rel1 is expected as a key. c.txt has no
            // label and does not appear.
            Assert.False(vss.htLabels.ContainsKey("Old"));
        }

        [Fact]
        public void DeleteRecoverAndDestroy()
        {
            string item = AddFile("$/A", "a.txt", "x");
            bool deleted = false;
            string[,] items;
            Assert.Equal("", vss.DeleteItem(item, false));
            Assert.Equal("", vss.IsItemDeleted(item, ref deleted));
            Assert.True(deleted);
            Assert.False(vss.ItemExists(item));
            Assert.Equal("", vss.GetDeletedItems(out items, "$/A"));
            // Each deleted item is listed with its name and version number.
            Assert.Equal(new[,] { { "a.txt", "1" } }, items);
            Assert.Equal("", vss.RecoverItem(item));
            vss.IsItemDeleted(item, ref deleted);
            Assert.False(deleted);
            Assert.True(vss.ItemExists(item));
            vss.DeleteItem(item, false);
            // Destroying removes the item for good, so it no longer counts as deleted and cannot
            // be recovered.
            Assert.Equal("", vss.DeleteItem(item, true));
            deleted = true;
            Assert.Equal("", vss.IsItemDeleted(item, ref deleted));
            Assert.False(deleted);
            Assert.NotEqual("", vss.RecoverItem(item));
        }

        [Fact]
        public void ShareBranchAndLinks()
        {
            string item = AddFile("$/A", "a.txt", "x"), work = Path.Combine(dir, "work.txt"), comment = "";
            vss.CreateProject("$/", "B", "");
            bool shared = false;
            Assert.Equal("", vss.ShareItem("$/B", item, "", 0));
            Assert.Equal("", vss.IsItemShared("$/B/a.txt", ref shared));
            Assert.True(shared);
            string[] links;
            Assert.Equal("", vss.GetLinksInfo(out links, item));
            // The links are expected as $/A then $/B, the project of each location that holds the
            // file.
            Assert.Equal(new[] { "$/A", "$/B" }, links);
            vss.CheckOutItem("$/B/a.txt", work, ref comment, 0);
            File.WriteAllText(work, "y");
            vss.CheckInItem("$/B/a.txt", work, ref comment, 0);
            string path = Path.Combine(dir, "got.txt");
            vss.GetItem(item, ref path, 0);
            // The check-in made through $/B shows at $/A because both locations hold one history.
            Assert.Equal("y", File.ReadAllText(path));

            Assert.Equal("", vss.BranchItem("$/B/a.txt", "own", 0));
            vss.IsItemShared(item, ref shared);
            // After the branch only $/A keeps the old history, so that location is no longer
            // shared.
            Assert.False(shared);
            string[,] history;
            vss.GetHistory(out history, "$/B/a.txt", 0);
            // The branch adds version 3 with the action Branched and the given comment, while $/A
            // stays at its two versions.
            Assert.Equal(new[] { "3", "Branched", "own" }, Row(history, 0, 0, 3, 7));
            vss.GetHistory(out history, item, 0);
            Assert.Equal(2, history.GetLength(0));
        }

        [Fact]
        public void MoveProjectAndRename()
        {
            vss.CreateProjectRecursive("$/A/B", "");
            vss.CreateProject("$/", "C", "");
            Assert.Equal("", vss.MoveProject("$/A/B", "$/C"));
            Assert.False(vss.ItemExists("$/A/B"));
            Assert.True(vss.ItemExists("$/C/B"));
            // Moving a project below its own subproject is expected to fail.
            Assert.NotEqual("", vss.MoveProject("$/C", "$/C/B"));
            Assert.Equal("", vss.Rename("$/C/B", "D"));
            Assert.True(vss.ItemExists("$/C/D"));
        }

        [Fact]
        public void FileTypeAndDifference()
        {
            string item = AddFile("$/A", "a.txt", "x");
            bool flag = true;
            Assert.Equal("", vss.IsFileBinary(item, ref flag));
            // Text without zero bytes is added as non-binary.
            Assert.False(flag);
            Assert.Equal("", vss.SetFileType(item, true));
            vss.IsFileBinary(item, ref flag);
            Assert.True(flag);
            // The same text as stored is expected to give false, and different text gives true.
            Assert.Equal("", vss.DoItemsDiffer(item, Local("same.txt", "x"), ref flag));
            Assert.False(flag);
            vss.DoItemsDiffer(item, Local("other.txt", "y"), ref flag);
            Assert.True(flag);
        }

        [Fact]
        public void WorkingFolder()
        {
            vss.CreateProjectRecursive("$/A/B", "");
            string folder = null;
            Assert.Equal("", vss.SetWorkingFolder("$/A", dir));
            Assert.Equal("", vss.GetWorkingFolder("$/A/B", ref folder, false));
            // B has no working folder of its own, so it inherits the folder of $/A joined with its
            // name.
            Assert.Equal(Path.Combine(dir, "B"), folder);
        }

        [Fact]
        public void Users()
        {
            bool flag = false;
            string[,] users;
            Assert.Equal("", vss.AddUser("Bob", "pw", false));
            // User names are expected to match regardless of case.
            Assert.Equal("", vss.IsUserValid("BOB", ref flag));
            Assert.True(flag);
            Assert.Equal(2, vss.GetUserCount());
            Assert.Equal("", vss.GetUserData(out users));
            // Each row holds a name and a read-only flag. Admin comes first because every
            // SourceSafeTypeLib database starts with that user.
            Assert.Equal(new[,] { { "Admin", "False" }, { "Bob", "False" } }, users);
            Assert.Equal("", vss.ChangeUserReadOnlyRights("Bob", true));
            Assert.Equal("", vss.IsUserReadOnly("Bob", ref flag));
            Assert.True(flag);
            Assert.Equal("", vss.ChangePassword("new", "Bob"));
            VSSLibrary bob = new VSSLibrary();
            // After ChangePassword the old password is rejected and the new one is accepted.
            Assert.NotEqual("", bob.OpenDB("Bob", "pw", Ini));
            Assert.Equal("", bob.OpenDB("Bob", "new", Ini));
            Assert.Equal("", vss.ChangeUserName("Bob", "Rob"));
            vss.IsUserValid("Bob", ref flag);
            // The old name no longer matches after the rename.
            Assert.False(flag);
            Assert.Equal("", vss.DeleteUser("Rob"));
            Assert.Equal(1, vss.GetUserCount());
            // Deleting a user that no longer exists is expected to fail.
            Assert.NotEqual("", vss.DeleteUser("Rob"));
        }

        [Fact]
        public void ProjectRights()
        {
            bool enabled = true;
            int rights = 0;
            Assert.Equal("", vss.AreProjectRightsEnabled(ref enabled));
            Assert.False(enabled);
            Assert.Equal("", vss.EnabledProjectRights(true));
            vss.AreProjectRightsEnabled(ref enabled);
            Assert.True(enabled);
            Assert.Equal("", vss.GetDefaultUserRights(ref rights));
            // 15 is the starting default of a SourceSafeTypeLib database.
            Assert.Equal(15, rights);
            Assert.Equal("", vss.SetDefaultUserRights(7));
            vss.CreateProjectRecursive("$/A/B", "");
            Assert.Equal("", vss.SetUserRights("$/A", "Admin", 1));
            Assert.Equal("", vss.GetUserRights("$/A/B", "Admin", ref rights));
            // Rights set on $/A apply to $/A/B, which has none of its own.
            Assert.Equal(1, rights);
            Assert.Equal("", vss.RemoveUserRights("$/A", "Admin"));
            vss.GetUserRights("$/A/B", "Admin", ref rights);
            // With the entry for $/A removed, the lookup falls through to the default of 7.
            Assert.Equal(7, rights);
            Assert.NotEqual("", vss.GetUserRights("$/A", "Nobody", ref rights));
        }

        [Fact]
        public void PathHelpers()
        {
            Assert.Equal("$/A", VSSLibrary.GetProjectPath("$/A/b.txt"));
            Assert.Equal("$/A", VSSLibrary.GetProjectPath("$/A/B/"));
            // The root has no parent project, so an empty string is expected.
            Assert.Equal("", VSSLibrary.GetProjectPath("$/"));
            string file = Path.Combine(dir, "b.txt");
            Assert.Equal(dir, VSSLibrary.FilePath(file));
            // FileName is expected to keep the leading directory separator.
            Assert.Equal(Path.DirectorySeparatorChar + "b.txt", VSSLibrary.FileName(file));
        }
    }
}
