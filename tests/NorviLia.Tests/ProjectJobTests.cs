/*
 * Runs project-level jobs of ECProjectDatabaseManager against workspaces in a temporary folder,
 * mostly workspace WS1 under "home". Each test checks return codes and the resulting folders, XML
 * files and project-list rows. Several tests reopen a project, or use a second manager on another
 * workspace, to show that changes persisted. UserNames reads users through m_cUserMgr after
 * refreshing them from user.xml, and WriteData adds one data item with a single check-in for the
 * read-back checks.
 */
using System.IO;
using System.Linq;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // Projects end to end: create and list, open and close, rename, delete, list-only changes,
    // copy with users and history, forced open, size optimisation and exclusion flags.
    public class ProjectJobTests
    {
        // The databases of every project folder.
        static readonly string[] DATABASES = { "projectdatalist.xml", "dataprotection.xml", "checkout.xml", "history.xml",
            "storedhistory.xml", "label.xml", "labellink.xml", "securitylevel.xml", "user.xml" };

        // Every user of the open project, as the user manager reads user.xml.
        static string[] UserNames(ECProjectDatabaseManager cMgr)
        {
            // user.xml is reread first, so the names reflect the file and not rows cached from an
            // earlier read.
            DSUSER.D_UserRow[] rowUser = null;
            Assert.Equal(0, cMgr.m_cUserMgr.ReadUserXMLDB());
            Assert.Equal(0, cMgr.m_cUserMgr.GetUserListCoverSystemUser(ECUserManager.GETRECORDMODE_ALLDB2RECORD, "", ref rowUser));
            // Names are copied in row order, so comparing two projects also compares that order.
            string[] arrName = new string[rowUser.Length];
            for (int i = 0; i < rowUser.Length; i++)
            {
                arrName[i] = rowUser[i].szName;
            }
            return arrName;
        }

        // Creates structured data szName (a stream in _hdb) holding ucBody; returns its ID.
        static int WriteData(ECProjectDatabaseManager cMgr, string szName, byte[] ucBody)
        {
            int iID = 0;
            Assert.Equal(0, cMgr.CreateProjectdata(0, szName, 0, ref iID));
            // A single check-in in WRITEMODE_NEW with comment "c1" stores the body the tests later
            // read back.
            TestProject.CheckIn(cMgr, iID, "c1", ucBody, ECProjectDatabaseManager.WRITEMODE_NEW);
            return iID;
        }

        [Fact]
        public void CreateProjectsMakesTheirDatabasesAndLooksThemUp()
        {
            using (TempFolder t = new TempFolder())
            {
                // Projects created with this manager land in home/WS1/<name>.
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                Assert.Equal(0, cMgr.CreateProject("P2", 2));
                foreach (string szProject in new string[] { "P1", "P2" })
                {
                    // Each of the nine databases must exist in both projects. The message names
                    // the one that is missing.
                    foreach (string szName in DATABASES)
                    {
                        Assert.True(File.Exists(Path.Combine(t.Sub("home"), "WS1", szProject, szName)), szProject + "/" + szName);
                    }
                }
                // A new project starts with one security level, "Administrators", and one user,
                // "Administrator", linked to it by iSecuritylevelID.
                DSSECURITYLEVEL dsLevel = new DSSECURITYLEVEL();
                dsLevel.ReadXml(Path.Combine(t.Sub("home"), "WS1", "P2", "securitylevel.xml"));
                DSSECURITYLEVEL.D_SecuritylevelRow rowLevel = (DSSECURITYLEVEL.D_SecuritylevelRow)Assert.Single(dsLevel.D_Securitylevel.Rows);
                Assert.Equal("Administrators", rowLevel.szName);
                DSUSER dsUser = new DSUSER();
                dsUser.ReadXml(Path.Combine(t.Sub("home"), "WS1", "P2", "user.xml"));
                DSUSER.D_UserRow rowUser = (DSUSER.D_UserRow)Assert.Single(dsUser.D_User.Rows);
                Assert.Equal("Administrator", rowUser.szName);
                Assert.Equal(rowLevel.iID, rowUser.iSecuritylevelID);

                DSPROJECT.D_ProjectRow[] rowProject = null;
                // Without an attribute, both projects are listed. With attribute 2, only P2 is
                // listed.
                Assert.Equal(0, cMgr.GetProjectList(ref rowProject));
                Assert.Equal(2, rowProject.Length);
                Assert.Equal(0, cMgr.GetProjectList(2, ref rowProject));
                Assert.Equal("P2", Assert.Single(rowProject).szName);
                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cMgr.GetProjectInfo(rowProject[0].iID, ref rowInfo));
                Assert.Equal("P2", rowInfo.szName);
                Assert.Equal(0, cMgr.GetProjectInfo("P1", ref rowInfo));
                // The attribute ID given at creation is returned by the lookup by name.
                Assert.Equal(1, rowInfo.iProjectAttributeID);
            }
        }

        [Fact]
        public void CreateProjectRefusesABadNameADuplicateAndAnOpenProject()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                // A name containing '|' is refused before anything is created.
                Assert.Equal((int)ECErrorDef.Code.INVALID_PROJECT_NAME, cMgr.CreateProject("P|1", 1));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                Assert.Equal((int)ECErrorDef.Code.PROJECT_ALREADY_EXIST, cMgr.CreateProject("P1", 1));
                Assert.Equal(0, cMgr.OpenProject("P1"));
                // While P1 is open, creating another project is refused.
                Assert.Equal((int)ECErrorDef.Code.OPEN_PROJECT_SAME_NAME, cMgr.CreateProject("P2", 1));
                // The workspace holds only P1 and projectlist.xml, so the refused creations left
                // no folder behind. Ordinal sorting makes the check independent of the order
                // entries are enumerated in.
                Assert.Equal(new string[] { "P1", "projectlist.xml" }, Directory.GetFileSystemEntries(Path.Combine(t.Sub("home"), "WS1")).Select(Path.GetFileName).OrderBy(s => s, System.StringComparer.Ordinal));
            }
        }

        [Fact]
        public void OpenConvertsUsersToJetAndAReopenKeepsThem()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                string szProject = TestProject.ProjectPath(t);

                Assert.Equal(0, cMgr.OpenProject("P1"));
                // After opening, user.xml and securitylevel.xml no longer start with '<', so
                // opening rewrote them in a non-XML format.
                Assert.NotEqual((byte)'<', File.ReadAllBytes(Path.Combine(szProject, "user.xml"))[0]);
                Assert.NotEqual((byte)'<', File.ReadAllBytes(Path.Combine(szProject, "securitylevel.xml"))[0]);
                Assert.Equal(new string[] { "Administrator" }, UserNames(cMgr));
                Assert.Equal(0, cMgr.CloseProject());
                // the databases stay, and no lock file
                Assert.Equal(DATABASES.OrderBy(s => s, System.StringComparer.Ordinal), Directory.GetFileSystemEntries(szProject).Select(Path.GetFileName).OrderBy(s => s, System.StringComparer.Ordinal));

                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P1", ref rowInfo));
                // Reopening by ID reads the converted users without needing another conversion
                // from XML.
                Assert.Equal(0, cMgr.OpenProject(rowInfo.iID));
                Assert.Equal(new string[] { "Administrator" }, UserNames(cMgr));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void OpenUpgradesTheSecurityLevelRanksOfAnOldProject()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                string szLevel = Path.Combine(TestProject.ProjectPath(t), "securitylevel.xml");
                // Rewrites securitylevel.xml to look like an older project. The Administrators row
                // gets ADMINISTRATORS_RANK, and a copy named "GX" gets the next ID, another rank
                // and no permission to create data.
                DSSECURITYLEVEL dsOld = new DSSECURITYLEVEL();
                dsOld.ReadXml(szLevel);
                DSSECURITYLEVEL.D_SecuritylevelRow rowAdmins = (DSSECURITYLEVEL.D_SecuritylevelRow)dsOld.D_Securitylevel.Rows[0];
                rowAdmins.iRank = ECUserManager.ADMINISTRATORS_RANK;
                DSSECURITYLEVEL.D_SecuritylevelRow rowGx = dsOld.D_Securitylevel.NewD_SecuritylevelRow();
                rowGx.ItemArray = rowAdmins.ItemArray;
                rowGx.iID = rowAdmins.iID + 1;
                rowGx.szName = "GX";
                rowGx.iRank = ECUserManager.SYSTEMSECURITYLEVEL_1STGXD2RANK;
                rowGx.bCreateProjectdataPermission = false;
                dsOld.D_Securitylevel.AddD_SecuritylevelRow(rowGx);
                dsOld.WriteXml(szLevel);

                // Opening the project converts the old ranks.
                Assert.Equal(0, cMgr.OpenProject("P1"));
                DSSECURITYLEVEL.D_SecuritylevelRow[] rowLevel = null;
                Assert.Equal(0, cMgr.m_cUserMgr.ReadSecuritylevelXMLDB());
                // Sorting by iID puts the Administrators row at index 0 and GX at index 1.
                Assert.Equal(0, cMgr.m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_ALLDB2RECORD, "", "iID", ref rowLevel));
                Assert.Equal(2, rowLevel.Length);
                Assert.Equal(ECUserManager.PROJECTDB2SECURITYLEVEL_RANK, rowLevel[0].iRank);
                Assert.Equal(ECUserManager.SYSTEMSECURITYLEVEL_RANK, rowLevel[1].iRank);
                // The upgrade also grants the GX level permission to create data.
                Assert.True(rowLevel[1].bCreateProjectdataPermission);
            }
        }

        [Fact]
        public void OpenProjectRefusesAnUnknownNameAndASecondOpen()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                Assert.Equal(0, cMgr.CreateProject("P2", 1));
                // An unknown name is refused.
                Assert.Equal((int)ECErrorDef.Code.NOT_EXIST_PROJECT, cMgr.OpenProject("nope"));
                Assert.Equal(0, cMgr.OpenProject("P1"));
                // A second open is refused while P1 is open.
                Assert.Equal((int)ECErrorDef.Code.ALREADY_OPEN_PROJECT, cMgr.OpenProject("P2"));
                // P2's user.xml still starts with '<', so the refused open did not convert it.
                Assert.Equal((byte)'<', File.ReadAllBytes(Path.Combine(t.Sub("home"), "WS1", "P2", "user.xml"))[0]);
            }
        }

        [Fact]
        public void RenameProjectRenamesFolderAndListAndItsDataStillOpens()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iData = WriteData(cMgr, "D1", new byte[] { 1, 2, 3 });
                // Renaming is refused while the project is open.
                Assert.Equal((int)ECErrorDef.Code.OPEN_PROJECT_SAME_NAME, cMgr.RenameProject("P1", "Q1"));
                Assert.Equal(0, cMgr.CloseProject());

                // Renames by name and then by ID, so P1 becomes Q1 and then R1.
                Assert.Equal(0, cMgr.RenameProject("P1", "Q1"));
                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cMgr.GetProjectInfo("Q1", ref rowInfo));
                Assert.Equal(0, cMgr.RenameProject(rowInfo.iID, "R1"));
                string szWorkspace = Path.Combine(t.Sub("home"), "WS1");
                Assert.False(Directory.Exists(Path.Combine(szWorkspace, "P1")));
                Assert.True(Directory.Exists(Path.Combine(szWorkspace, "R1")));
                DSPROJECT.D_ProjectRow[] rowProject = null;
                Assert.Equal(0, cMgr.GetProjectList(ref rowProject));
                Assert.Equal("R1", Assert.Single(rowProject).szName);

                Assert.Equal(0, cMgr.OpenProject("R1"));
                // The data ID from before the renames still reads the same body.
                Assert.Equal(new byte[] { 1, 2, 3 }, TestProject.Read(cMgr, iData));
            }
        }

        [Fact]
        public void DeleteProjectRemovesFolderAndListRow()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                Assert.Equal(0, cMgr.CreateProject("P2", 1));
                Assert.Equal(0, cMgr.OpenProject("P1"));
                WriteData(cMgr, "D1", new byte[] { 1 });
                int iFile = 0;
                // Adds a file-backed item as well as a structured one, so the delete must remove
                // both kinds of data.
                Assert.Equal(0, cMgr.CreateProjectdataWithFile("F1.txt", 0, ref iFile));
                Assert.Equal(0, cMgr.CloseProject());
                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P2", ref rowInfo));

                // Deletes one project by name and the other by ID.
                Assert.Equal(0, cMgr.DeleteProject("P1"));
                Assert.Equal(0, cMgr.DeleteProject(rowInfo.iID));
                // Only projectlist.xml remains in the workspace.
                Assert.Equal(new string[] { "projectlist.xml" }, Directory.GetFileSystemEntries(Path.Combine(t.Sub("home"), "WS1")).Select(Path.GetFileName));
                DSPROJECT.D_ProjectRow[] rowProject = null;
                Assert.Equal(0, cMgr.GetProjectList(ref rowProject));
                Assert.Empty(rowProject);

                // The second delete of P1 is refused, since its row is gone.
                Assert.Equal((int)ECErrorDef.Code.NOT_EXIST_PROJECT, cMgr.DeleteProject("P1"));
            }
        }

        [Fact]
        public void AppendAndDeleteProjectListChangeOnlyTheList()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                // A project folder copied in from another workspace
                ECProjectDatabaseManager cOther = TestProject.CreateWorkspace(t.Sub("other"));
                Assert.Equal(0, cOther.CreateProject("X1", 2));
                string szWorkspace = Path.Combine(t.Sub("home"), "WS1");
                Directory.Move(Path.Combine(t.Sub("other"), "WS1", "X1"), Path.Combine(szWorkspace, "X1"));
                // A snapshot of every entry under the workspace, taken before X1 is registered.
                string[] arrBefore = Directory.GetFileSystemEntries(szWorkspace, "*", SearchOption.AllDirectories);

                Assert.Equal(0, cMgr.AppendProjectList("X1", 2));
                // Registering X1 left the file tree unchanged and only added the list row.
                Assert.Equal(arrBefore, Directory.GetFileSystemEntries(szWorkspace, "*", SearchOption.AllDirectories));
                DSPROJECT.D_ProjectRow[] rowProject = null;
                Assert.Equal(0, cMgr.GetProjectList(2, ref rowProject));
                Assert.Equal("X1", Assert.Single(rowProject).szName);
                Assert.Equal(0, cMgr.OpenProject("X1"));
                Assert.Equal(0, cMgr.CloseProject());
                // Registering the same name a second time is refused.
                Assert.Equal((int)ECErrorDef.Code.PROJECT_ALREADY_EXIST, cMgr.AppendProjectList("X1", 2));

                // Removes one row by name and the other by ID.
                Assert.Equal(0, cMgr.DeleteProjectList("X1"));
                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P1", ref rowInfo));
                Assert.Equal(0, cMgr.DeleteProjectList(rowInfo.iID));
                Assert.Equal(0, cMgr.GetProjectList(ref rowProject));
                Assert.Empty(rowProject);
                // Both project folders keep their databases after their list rows are removed.
                Assert.True(File.Exists(Path.Combine(szWorkspace, "X1", "projectdatalist.xml")));
                Assert.True(File.Exists(Path.Combine(szWorkspace, "P1", "projectdatalist.xml")));
            }
        }

        [Fact]
        public void CopyProjectWithUserHistoryCopiesUsersDataAndHistory()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 2));
                // With no project open, the copy is refused and creates no target folder.
                Assert.Equal((int)ECErrorDef.Code.NOT_OPEN_CURRENT_PROJECT, cMgr.CopyProjectWithUserHistory(t.Sub("ref"), "RW", "C1"));
                Assert.False(Directory.Exists(t.Sub("ref")));
                Assert.Equal(0, cMgr.OpenProject("P1"));
                int iData = WriteData(cMgr, "D1", new byte[] { 7, 8, 9 });
                // The source history.xml text is captured after the check-in, for comparison with
                // the copy.
                string szHistory = File.ReadAllText(Path.Combine(TestProject.ProjectPath(t), "history.xml"));

                // Copies the open project into workspace RW under "ref" as C1.
                Assert.Equal(0, cMgr.CopyProjectWithUserHistory(t.Sub("ref"), "RW", "C1"));

                // A separate manager opens the copy, so the checks below read what was written to
                // disk.
                ECProjectDatabaseManager cRef = TestProject.OpenWorkspace(t.Sub("ref"), "RW");
                DSPROJECT.D_ProjectRow rowInfo = null;
                Assert.Equal(0, cRef.GetProjectInfo("C1", ref rowInfo));
                // The copy keeps the source's attribute ID 2.
                Assert.Equal(2, rowInfo.iProjectAttributeID);
                Assert.Equal(0, cRef.OpenProject("C1"));
                Assert.Equal(UserNames(cMgr), UserNames(cRef));
                // The same data ID reads the same body in the copy.
                Assert.Equal(new byte[] { 7, 8, 9 }, TestProject.Read(cRef, iData));
                // history.xml is copied text for text.
                Assert.Equal(szHistory, File.ReadAllText(Path.Combine(t.Sub("ref"), "RW", "C1", "history.xml")));
            }
        }

        [Fact]
        public void OpenProjectForciblyOpensAFolderAndListsItsData()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iData = WriteData(cMgr, "D1", new byte[] { 4, 5 });
                Assert.Equal(0, cMgr.CloseProject());

                ECProjectDatabaseManager cForce = new ECProjectDatabaseManager();
                // The workspace folder is not a project folder, so the forced open reports
                // FILE_NOT_FOUND.
                Assert.Equal((int)RETURN_INFO.FILE_NOT_FOUND, cForce.OpenProjectForcibly(Path.Combine(t.Sub("home"), "WS1"), 1));
                // A failed conversion leaves the home and workspace closed for the next try.
                string szUser = Path.Combine(TestProject.ProjectPath(t), "user.xml");
                byte[] abUser = File.ReadAllBytes(szUser);
                File.WriteAllText(szUser, "<broken");
                // A user.xml that cannot be parsed makes the conversion fail with UNEXPECTED.
                Assert.Equal((int)RETURN_INFO.UNEXPECTED, cForce.OpenProjectForcibly(TestProject.ProjectPath(t), 1));
                File.WriteAllBytes(szUser, abUser);
                // After user.xml is restored, the same manager can open the project, which shows
                // the failed try left nothing held.
                Assert.Equal(0, cForce.OpenProjectForcibly(TestProject.ProjectPath(t), 1));
                DSPROJECTDATA.D_ProjectdataRow[] rowData = null;
                bool[] bCheckout = null;
                Assert.Equal(0, cForce.GetProjectdataList(true, ref rowData, ref bCheckout));
                Assert.Equal("D1", Assert.Single(rowData).szName);
                // Data written by the first manager reads back through the forced open.
                Assert.Equal(new byte[] { 4, 5 }, TestProject.Read(cForce, iData));
            }
        }

        [Fact]
        public void OptimizeProjectSizeCompactsHdbAndKeepsEveryBody()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateWorkspace(t.Sub("home"));
                Assert.Equal(0, cMgr.CreateProject("P1", 1));
                // Optimization is refused until a project is open.
                Assert.Equal((int)RETURN_INFO.PROJECT_NOT_OPEN, cMgr.OptimizeProjectSize());
                Assert.Equal(0, cMgr.OpenProject("P1"));
                // A fixed seed makes the 200000 random bytes the same on every run.
                byte[] ucBig = new byte[200000];
                new System.Random(1).NextBytes(ucBig);
                int iD1 = WriteData(cMgr, "D1", ucBig);
                int iD2 = WriteData(cMgr, "D2", ucBig);
                // Overwriting with fewer bytes leaves free space in _hdb
                TestProject.CheckIn(cMgr, iD1, "c1", new byte[] { 1, 2, 3 }, ECProjectDatabaseManager.WRITEMODE_NEW);
                string szHdb = Path.Combine(TestProject.ProjectPath(t), "_hdb");
                long lBefore = new FileInfo(szHdb).Length;

                Assert.Equal(0, cMgr.OptimizeProjectSize());
                // The file must shrink by more than 150000 bytes, which means most of the 200000
                // freed by the overwrite were reclaimed.
                Assert.True(new FileInfo(szHdb).Length < lBefore - 150000);
                Assert.Equal(new byte[] { 1, 2, 3 }, TestProject.Read(cMgr, iD1));
                // Both the small body and the untouched large body survive the compaction.
                Assert.Equal(ucBig, TestProject.Read(cMgr, iD2));
            }
        }

        [Fact]
        public void ExclusionFlagIsHeldUntilReset()
        {
            using (TempFolder t = new TempFolder())
            {
                // Two managers stand in for two users competing for the same flag.
                ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
                ECProjectDatabaseManager cOther = new ECProjectDatabaseManager();
                string szFolder = t.Sub("flags");
                Assert.Equal(0, cMgr.SetExclusionFlag(szFolder, "P1.xmldup"));
                Assert.True(File.Exists(Path.Combine(szFolder, "P1.xmldup")));
                // While the flag file exists, the other manager can neither set nor pass a check
                // on it.
                Assert.Equal((int)RETURN_INFO.EXCLUSION_FLAG_ERR, cOther.SetExclusionFlag(szFolder, "P1.xmldup"));
                Assert.Equal((int)RETURN_INFO.EXCLUSION_FLAG_ERR, cOther.CheckExclusionFlag(szFolder, "P1.xmldup"));

                // Resetting deletes the flag file, after which the other manager can check and set
                // it.
                Assert.Equal(0, cMgr.ResetExclusionFlag(szFolder, "P1.xmldup"));
                Assert.False(File.Exists(Path.Combine(szFolder, "P1.xmldup")));
                Assert.Equal(0, cOther.CheckExclusionFlag(szFolder, "P1.xmldup"));
                Assert.Equal(0, cOther.SetExclusionFlag(szFolder, "P1.xmldup"));

                // A path containing '|' is refused, and no folder is created for it.
                Assert.Equal((int)RETURN_INFO.INVALID_FULLPATH, cMgr.SetExclusionFlag(t.Sub("a|b"), "P1.xmldup"));
                Assert.False(Directory.Exists(t.Sub("a|b")));
            }
        }
    }
}
