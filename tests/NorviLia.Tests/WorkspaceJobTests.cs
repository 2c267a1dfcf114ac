/*
 * Runs ECProjectDatabaseManager's workspace home and workspace jobs against real folders and
 * checks both the returned code and what ends up on disk. Each test works inside its own
 * TempFolder and asserts 0 for every step it needs to succeed. For each refused call it asserts
 * the exact error code, then checks that the list file, the folders or the listed names did not
 * change. A home has to be created and then opened before workspace calls are accepted, and it has
 * to be closed before it can be renamed. The home keeps its list in workspacelist.xml, and each
 * workspace folder holds a projectlist.xml.
 */
using System;
using System.IO;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // Workspace homes and workspaces, each job end to end through ECProjectDatabaseManager.
    public class WorkspaceJobTests
    {
        // A home at t/home, opened, holding the named workspaces.
        private static ECProjectDatabaseManager OpenHome(TempFolder t, params string[] aszWorkspace)
        {
            ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
            // Each setup step is asserted to return 0, so a broken create or open fails here
            // rather than in the checks that come after.
            Assert.Equal(0, cMgr.CreateWorkspacehome(t.Sub("home")));
            Assert.Equal(0, cMgr.OpenWorkspacehome(t.Sub("home")));
            // Workspaces are created in the order given. With no names, the home is open and
            // empty, which the tests for refused opens and home deletion rely on.
            foreach (string szName in aszWorkspace)
            {
                Assert.Equal(0, cMgr.CreateWorkspace(szName));
            }
            // The home is still open when the manager is returned. Tests that rename or delete the
            // home call CloseWorkspacehome first.
            return cMgr;
        }

        private static string[] ListedNames(ECProjectDatabaseManager cMgr)
        {
            DSWORKSPACE.D_WorkspaceRow[] rows = null;
            // GetWorkspaceList fills rows through ref. The 0 check comes first, so rows is never
            // read after a failed call.
            Assert.Equal(0, cMgr.GetWorkspaceList(ref rows));
            string[] aszName = Array.ConvertAll(rows, r => r.szName);
            // An ordinal sort makes the check independent of list order and puts uppercase before
            // lowercase, which is why B2 is listed before a1 after the case-only rename.
            Array.Sort(aszName, StringComparer.Ordinal);
            return aszName;
        }

        private static int IdOf(ECProjectDatabaseManager cMgr, string szName)
        {
            DSWORKSPACE.D_WorkspaceRow row = null;
            // The row found by name supplies iID, which the tests pass to the overloads that take
            // an id instead of a name.
            Assert.Equal(0, cMgr.GetWorkspaceInfo(szName, ref row));
            return row.iID;
        }

        [Fact]
        public void CreateWorkspacehomeMakesTheFolderAndItsList()
        {
            using (TempFolder t = new TempFolder())
            {
                // The parent folder "a" does not exist yet, so a 0 here shows that creating a home
                // also creates the missing folders above it.
                string szHome = Path.Combine(t.Path, "a", "home");
                Assert.Equal(0, new ECProjectDatabaseManager().CreateWorkspacehome(szHome));
                Assert.True(File.Exists(Path.Combine(szHome, "workspacelist.xml")));
                // Assert.Single shows that a new home holds workspacelist.xml and nothing else.
                Assert.Single(Directory.GetFileSystemEntries(szHome));
            }
        }

        [Fact]
        public void CreateWorkspacehomeRefusesAnExistingHomeAndABadPath()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1");
                string szList = Path.Combine(t.Sub("home"), "workspacelist.xml");
                // The list bytes are read before the refused create, so the comparison after it
                // shows the existing list was not rewritten.
                byte[] abBefore = File.ReadAllBytes(szList);

                Assert.Equal(ECError.E_FILEFOLDER_EXIST, new ECProjectDatabaseManager().CreateWorkspacehome(t.Sub("home")));
                Assert.Equal(abBefore, File.ReadAllBytes(szList));
                // A path with '|' in its name is refused with E_INVALID_PATH, and the next check
                // shows no folder is left behind.
                Assert.Equal(ECError.E_INVALID_PATH, new ECProjectDatabaseManager().CreateWorkspacehome(t.Sub("ho|me")));
                Assert.False(Directory.Exists(t.Sub("ho|me")));
            }
        }

        [Fact]
        public void OpenAndCloseWorkspacehomeGateTheWorkspaceCalls()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
                Assert.Equal(0, cMgr.CreateWorkspacehome(t.Sub("home")));
                // Creating a home does not open it, so workspace calls made before
                // OpenWorkspacehome return E_WORKSPACEHOME_CLOSED.
                Assert.Equal(ECError.E_WORKSPACEHOME_CLOSED, cMgr.CreateWorkspace("WS1"));
                Assert.Equal(0, cMgr.OpenWorkspacehome(t.Sub("home")));
                Assert.Equal(0, cMgr.CreateWorkspace("WS1"));
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
                Assert.Equal(0, cMgr.CloseWorkspacehome());

                DSWORKSPACE.D_WorkspaceRow[] rows = null;
                // After CloseWorkspacehome the list call is refused in the same way as before the
                // first open.
                Assert.Equal(ECError.E_WORKSPACEHOME_CLOSED, cMgr.GetWorkspaceList(ref rows));
                Assert.Equal(0, cMgr.OpenWorkspacehome(t.Sub("home")));
                // Reopening lists WS1 again, so CreateWorkspace had written its row to the list
                // file.
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
            }
        }

        [Fact]
        public void OpenWorkspacehomeRefusesAFolderWithoutListAndASecondOpen()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t);
                Directory.CreateDirectory(t.Sub("plain"));
                // A folder that exists but has no workspacelist.xml is reported as
                // E_FILEFOLDER_NOT_EXIST.
                Assert.Equal(ECError.E_FILEFOLDER_NOT_EXIST, new ECProjectDatabaseManager().OpenWorkspacehome(t.Sub("plain")));
                // A second open on the same manager is refused even for the same path. The home
                // then stays open and empty.
                Assert.Equal(ECError.E_ALREADY_OPENED_WORKSPACEHOME, cMgr.OpenWorkspacehome(t.Sub("home")));
                Assert.Equal(new string[0], ListedNames(cMgr));

                // A refused open of another home leaves the open home's path in place.
                Assert.Equal(0, new ECProjectDatabaseManager().CreateWorkspacehome(t.Sub("other")));
                Assert.Equal(ECError.E_ALREADY_OPENED_WORKSPACEHOME, cMgr.OpenWorkspacehome(t.Sub("other")));
                Assert.Equal(0, cMgr.CreateWorkspace("WS1"));
                // WS1 is created under home and not under other, which shows the refused open did
                // not change which home is open.
                Assert.True(Directory.Exists(Path.Combine(t.Sub("home"), "WS1")));
            }
        }

        [Fact]
        public void RenameWorkspacehomeRenamesTheFolderWithItsWorkspaces()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1");
                Assert.Equal(0, cMgr.CloseWorkspacehome());
                // The rename succeeds only because the home was closed on the line before.
                Assert.Equal(0, cMgr.RenameWorkspacehome(t.Sub("home"), t.Sub("home2")));
                Assert.False(Directory.Exists(t.Sub("home")));
                // The workspace folders move with the home, and reopening at the new path lists
                // WS1 from the moved list file.
                Assert.True(File.Exists(Path.Combine(t.Sub("home2"), "WS1", "projectlist.xml")));

                Assert.Equal(0, cMgr.OpenWorkspacehome(t.Sub("home2")));
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
            }
        }

        [Fact]
        public void RenameWorkspacehomeRefusesTheOpenHomeAndAMove()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t);
                // Renaming the home that is open returns E_WORKSPACEHOME_ALREADY_OPEN. This code
                // is separate from E_ALREADY_OPENED_WORKSPACEHOME, which a second open returns.
                Assert.Equal(ECError.E_WORKSPACEHOME_ALREADY_OPEN, cMgr.RenameWorkspacehome(t.Sub("home"), t.Sub("home2")));
                Assert.Equal(0, cMgr.CloseWorkspacehome());
                Directory.CreateDirectory(t.Sub("other"));
                // A new path under a different parent folder counts as a move and is refused with
                // E_INVALID_PATH. The checks that follow show the home was not moved, no home2 was
                // made and other is still empty.
                Assert.Equal(ECError.E_INVALID_PATH, cMgr.RenameWorkspacehome(t.Sub("home"), Path.Combine(t.Sub("other"), "home")));
                Assert.True(File.Exists(Path.Combine(t.Sub("home"), "workspacelist.xml")));
                Assert.False(Directory.Exists(t.Sub("home2")));
                Assert.Empty(Directory.GetFileSystemEntries(t.Sub("other")));
            }
        }

        [Fact]
        public void DeleteWorkspacehomeRemovesTheListAndTheEmptyFolder()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t);
                Assert.Equal(0, cMgr.CloseWorkspacehome());
                // With no workspaces listed, deleting the closed home removes the list file and
                // then the empty folder.
                Assert.Equal(0, cMgr.DeleteWorkspacehome(t.Sub("home")));
                Assert.False(Directory.Exists(t.Sub("home")));
            }
        }

        [Fact]
        public void DeleteWorkspacehomeRefusesAHomeThatListsAWorkspace()
        {
            using (TempFolder t = new TempFolder())
            {
                Assert.Equal(0, OpenHome(t, "WS1").CloseWorkspacehome());
                // The delete runs on a fresh manager with no home open. A list that still names
                // WS1 gets E_WORKSPACE_ALREADY_EXIST, and both the list file and the workspace
                // folder stay.
                Assert.Equal(ECError.E_WORKSPACE_ALREADY_EXIST, new ECProjectDatabaseManager().DeleteWorkspacehome(t.Sub("home")));
                Assert.True(File.Exists(Path.Combine(t.Sub("home"), "workspacelist.xml")));
                Assert.True(File.Exists(Path.Combine(t.Sub("home"), "WS1", "projectlist.xml")));
            }
        }

        [Fact]
        public void CreateWorkspaceMakesFoldersAndRowsFoundByNameAndId()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1", "WS2");
                foreach (string szName in new string[] { "WS1", "WS2" })
                {
                    Assert.True(File.Exists(Path.Combine(t.Sub("home"), szName, "projectlist.xml")), szName);
                }

                DSWORKSPACE.D_WorkspaceRow[] rows = null;
                Assert.Equal(0, cMgr.GetWorkspaceList(ref rows));
                Assert.Equal(2, rows.Length);
                // Each created workspace gets its own iID.
                Assert.NotEqual(rows[0].iID, rows[1].iID);

                DSWORKSPACE.D_WorkspaceRow row = null;
                Assert.Equal(0, cMgr.GetWorkspaceInfo("WS2", ref row));
                Assert.Equal("WS2", row.szName);
                int iID = row.iID;
                row = null;
                // Looking up the id that was read by name returns the same row through the int
                // overload of GetWorkspaceInfo.
                Assert.Equal(0, cMgr.GetWorkspaceInfo(iID, ref row));
                Assert.Equal("WS2", row.szName);

                // A second manager reads the same rows from the file.
                ECProjectDatabaseManager cOther = new ECProjectDatabaseManager();
                Assert.Equal(0, cOther.OpenWorkspacehome(t.Sub("home")));
                // Getting the same id from a separate manager shows the ids are stored in the list
                // file and not only in memory.
                Assert.Equal(iID, IdOf(cOther, "WS2"));
            }
        }

        [Fact]
        public void CreateWorkspaceRefusesBadAndDuplicateNames()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1");
                // An empty name is refused, and so is a name with a trailing space.
                Assert.Equal(ECError.E_INVALID_WORKSPACE_NAME, cMgr.CreateWorkspace(""));
                Assert.Equal(ECError.E_INVALID_WORKSPACE_NAME, cMgr.CreateWorkspace("WS2 "));
                // A duplicate name gets E_WORKSPACE_ALREADY_EXIST. The folder check after it shows
                // that none of the refused names left a folder behind.
                Assert.Equal(ECError.E_WORKSPACE_ALREADY_EXIST, cMgr.CreateWorkspace("WS1"));
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
                Assert.Equal(new string[] { Path.Combine(t.Sub("home"), "WS1") }, Directory.GetDirectories(t.Sub("home")));
            }
        }

        [Fact]
        public void RenameWorkspaceByNameAndByIdRenamesFolderAndRow()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1", "WS2");
                int iID = IdOf(cMgr, "WS2");
                Assert.Equal(0, cMgr.RenameWorkspace("WS1", "A1"));
                // The id was read before the renames, and it still finds the row after renaming by
                // id. A rename keeps a workspace's iID.
                Assert.Equal(0, cMgr.RenameWorkspace(iID, "B2"));

                Assert.Equal(new string[] { "A1", "B2" }, ListedNames(cMgr));
                Assert.Equal(iID, IdOf(cMgr, "B2"));
                foreach (string szName in new string[] { "A1", "B2" })
                {
                    Assert.True(File.Exists(Path.Combine(t.Sub("home"), szName, "projectlist.xml")), szName);
                }
                Assert.False(Directory.Exists(Path.Combine(t.Sub("home"), "WS1")));
                Assert.False(Directory.Exists(Path.Combine(t.Sub("home"), "WS2")));

                // A change of case only goes through a temporary name.
                Assert.Equal(0, cMgr.RenameWorkspace("A1", "a1"));
                Assert.Equal(new string[] { "B2", "a1" }, ListedNames(cMgr));
                Assert.True(File.Exists(Path.Combine(t.Sub("home"), "a1", "projectlist.xml")));
                // The three entries are workspacelist.xml and the folders a1 and B2, so no folder
                // from the intermediate step is left over.
                Assert.Equal(3, Directory.GetFileSystemEntries(t.Sub("home")).Length);
            }
        }

        [Fact]
        public void RenameWorkspaceRefusesAnExistingNameAndTheOpenWorkspace()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1", "WS2");
                // Renaming onto a name that is already listed is refused, and both workspaces stay
                // as they were.
                Assert.Equal(ECError.E_WORKSPACE_ALREADY_EXIST, cMgr.RenameWorkspace("WS1", "WS2"));
                Assert.Equal(0, cMgr.OpenWorkspace("WS1"));
                // While WS1 is open it cannot be renamed. It keeps its row and its folder.
                Assert.Equal(ECError.E_WORKSPACE_ALREADY_OPEN, cMgr.RenameWorkspace("WS1", "WS3"));
                Assert.Equal(new string[] { "WS1", "WS2" }, ListedNames(cMgr));
                Assert.True(Directory.Exists(Path.Combine(t.Sub("home"), "WS1")));
            }
        }

        [Fact]
        public void DeleteWorkspaceByNameAndByIdRemovesFolderAndRow()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1", "WS2", "WS3");
                Assert.Equal(0, cMgr.DeleteWorkspace("WS1"));
                // IdOf is evaluated before the delete starts, and the id is then passed to the int
                // overload of DeleteWorkspace.
                Assert.Equal(0, cMgr.DeleteWorkspace(IdOf(cMgr, "WS2")));

                Assert.Equal(new string[] { "WS3" }, ListedNames(cMgr));
                // Only the WS3 folder is left under home, so both deletes removed the folder as
                // well as the row.
                Assert.Equal(new string[] { Path.Combine(t.Sub("home"), "WS3") }, Directory.GetDirectories(t.Sub("home")));
            }
        }

        [Fact]
        public void DeleteWorkspaceRefusesOneHoldingAProject()
        {
            using (TempFolder t = new TempFolder())
            {
                // The manager returned here accepts CreateProject straight away, and it later
                // lists WS1 as the workspace holding P1.
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                // The workspace is closed first, so the refusal that follows comes from the
                // project it holds and not from an open workspace.
                Assert.Equal(0, cMgr.CloseWorkspace());

                Assert.Equal(ECError.E_PROJECT_EXIST, cMgr.DeleteWorkspace("WS1"));
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
                Assert.True(File.Exists(Path.Combine(t.Sub("home"), "WS1", "projectlist.xml")));
            }
        }

        [Fact]
        public void OpenWorkspaceByNameAndByIdThenClose()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1", "WS2");
                DSPROJECT.D_ProjectRow[] rows = null;
                // With no workspace open, GetProjectList is refused. These codes are compared as
                // ECErrorDef.Code values cast to int.
                Assert.Equal((int)ECErrorDef.Code.NOT_OPEN_WORKSPACE, cMgr.GetProjectList(ref rows));

                Assert.Equal(0, cMgr.OpenWorkspace("WS1"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                // The project folder is created inside the folder of the open workspace.
                Assert.True(Directory.Exists(Path.Combine(t.Sub("home"), "WS1", "P1")));
                // A second OpenWorkspace is refused while WS1 is still open.
                Assert.Equal((int)ECErrorDef.Code.ALREADY_OPEN_WORKSPACE, cMgr.OpenWorkspace("WS2"));
                Assert.Equal(0, cMgr.CloseWorkspace());
                Assert.Equal((int)ECErrorDef.Code.NOT_OPEN_WORKSPACE, cMgr.GetProjectList(ref rows));

                // Opening by id works like opening by name. WS2 has no projects, so its list comes
                // back empty.
                Assert.Equal(0, cMgr.OpenWorkspace(IdOf(cMgr, "WS2")));
                Assert.Equal(0, cMgr.GetProjectList(ref rows));
                Assert.Empty(rows);
                Assert.Equal(0, cMgr.CloseWorkspace());
            }
        }

        [Fact]
        public void OpenWorkspaceRefusesNoHomeAndAnUnknownName()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = OpenHome(t, "WS1");
                // A name that is not listed gets NOT_EXIST_WORKSPACE.
                Assert.Equal((int)ECErrorDef.Code.NOT_EXIST_WORKSPACE, cMgr.OpenWorkspace("WS9"));
                Assert.Equal(0, cMgr.CloseWorkspacehome());
                // Once the home is closed, OpenWorkspace is refused even for a workspace that is
                // listed.
                Assert.Equal((int)ECErrorDef.Code.NOT_OPEN_WORKSPACEHOME, cMgr.OpenWorkspace("WS1"));
            }
        }

        [Fact]
        public void AppendWorkspaceListListsACopiedWorkspaceWithoutTouchingIt()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cSrc = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cSrc.CreateProject("P1", 1));
                // The source home is closed before its WS1 folder is moved out from under it.
                Assert.Equal(0, cSrc.CloseWorkspacehome());

                ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
                string szHome = t.Sub("home2");
                Assert.Equal(0, cMgr.CreateWorkspacehome(szHome));
                Assert.Equal(0, cMgr.OpenWorkspacehome(szHome));
                // The moved folder keeps its projectlist.xml and project P1, but home2's list does
                // not name it yet.
                Directory.Move(Path.Combine(t.Sub("home"), "WS1"), Path.Combine(szHome, "WS1"));
                string szList = Path.Combine(szHome, "WS1", "projectlist.xml");
                byte[] abBefore = File.ReadAllBytes(szList);

                // Creating over a folder that holds a workspace is refused; appending lists it.
                Assert.Equal(ECError.E_WORKSPACE_ALREADY_EXIST, cMgr.CreateWorkspace("WS1"));
                // The refused create added no row to the list.
                Assert.Equal(new string[0], ListedNames(cMgr));
                // AppendWorkspaceList adds the row. The byte check shows projectlist.xml was not
                // rewritten, and the entry count shows only workspacelist.xml and WS1 are in the
                // home.
                Assert.Equal(0, cMgr.AppendWorkspaceList("WS1"));
                Assert.Equal(new string[] { "WS1" }, ListedNames(cMgr));
                Assert.Equal(abBefore, File.ReadAllBytes(szList));
                Assert.Equal(2, Directory.GetFileSystemEntries(szHome).Length);

                Assert.Equal(0, cMgr.OpenWorkspace("WS1"));
                DSPROJECT.D_ProjectRow[] rows = null;
                Assert.Equal(0, cMgr.GetProjectList(ref rows));
                // Opening the appended workspace reads P1 from the moved projectlist.xml.
                Assert.Equal("P1", Assert.Single(rows).szName);
            }
        }
    }
}
