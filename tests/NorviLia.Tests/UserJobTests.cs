/*
 * Drives ECProjectDatabaseManager through security-mode jobs on a project built fresh for each
 * fact. The results are checked by reading the project's XML databases straight from disk into new
 * DataSets. Most facts start from OpenSecureProject, which leaves "admin" logged in at level
 * "Managers". Helpers look rows up by name or ID and compare passwords against the SHA-256 value
 * that ECUserManager computes. Most facts end with AssertNoLocks, so each job is also expected to
 * release every *dup lock it takes.
 */
using System;
using System.Data;
using System.IO;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // Security mode, users, security levels and system users, end to end.
    public class UserJobTests
    {
        // System names and passwords: 33 to 64 characters.
        private const string SYSTEMLEVEL = "system-level-name-of-at-least-33-chars";
        private const string SYSTEMUSER = "system-user-name-of-at-least-33-chars";
        private const string SYSTEMPASSWORD = "system-password-of-at-least-33-chars";

        // An open project in security mode, "admin"/"pw" of level "Managers" (rank 100) logged in.
        private static ECProjectDatabaseManager OpenSecureProject(TempFolder t)
        {
            ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
            // Ok fails the test at once if the mode change returns nonzero.
            Ok(TestProject.SetSecurityMode(cMgr, "Managers", 100, "admin", "pw"));
            return cMgr;
        }

        /// <summary>
        /// Builds a detached row from a fresh DSSECURITYLEVEL that is never added to that set, so
        /// it only carries values into the manager's create calls; admin permission is set off for
        /// every level built here.
        /// </summary>
        private static DSSECURITYLEVEL.D_SecuritylevelRow LevelRow(string szName, int iRank, bool bCreateProjectdata)
        {
            DSSECURITYLEVEL.D_SecuritylevelRow row = new DSSECURITYLEVEL().D_Securitylevel.NewD_SecuritylevelRow();
            row.szName = szName;
            row.iRank = iRank;
            row.bAdminPermission = false;
            row.bCreateProjectdataPermission = bCreateProjectdata;
            return row;
        }

        // A level that may create project data, made in one call.
        private static int CreateLevel(ECProjectDatabaseManager cMgr, string szName, int iRank)
        {
            // ALLCREATE with FULLCONTROL creates and saves the level in one call, unlike the
            // CREATE_DATABASE_ONLY then SUPERVISE pair used for Crew; the facts show such a level
            // getting write rights on existing data.
            return cMgr.CreateSecuritylevel((int)OperationModeFlag.ALLCREATE, ECDefine.DATAACCESSRIGHTMODE_FULLCONTROL, LevelRow(szName, iRank, true));
        }

        private static int CreateUser(ECProjectDatabaseManager cMgr, string szName, string szPassword, int iLevelID)
        {
            // The password is given in plain text, and the facts expect its SHA-256 value in
            // user.xml; APPENDSAVE writes the user at once, unlike the batch mode used for u2.
            return cMgr.CreateUser(ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256, ECInArgsSupport.USERCREATE_MODE_APPENDSAVE, szName, szPassword, iLevelID);
        }

        private static void Ok(int iRet)
        {
            Assert.Equal(0, iRet);
        }

        private static int CurrentUser(ECProjectDatabaseManager cMgr)
        {
            // Starts at 0, which the facts read as no one logged in; the return code of
            // GetCurrentUser is ignored.
            int iUserID = 0;
            cMgr.m_cUserMgr.GetCurrentUser(ref iUserID);
            return iUserID;
        }

        private static string Sha256(string szPassword)
        {
            string szHash = string.Empty;
            // A manager built with null is used only to reach the hash routine, so expected
            // password values are computed by ECUserManager itself rather than by the test.
            new ECUserManager(null).GetPasswordSHA256Value(szPassword, ref szHash);
            return szHash;
        }

        private static string ProjectFile(TempFolder t, string szName)
        {
            return Path.Combine(TestProject.ProjectPath(t), szName);
        }

        // The rows of a database file that match szFilter, read from disk.
        private static DataRow[] Rows(string szPath, DataSet ds, string szFilter)
        {
            // Each caller passes a new DataSet, so the rows reflect what is on disk rather than
            // the manager's memory; the filter applies to the first table.
            Ok(new ECXMLDBSupport().ReadXMLDB(szPath, ds));
            return ds.Tables[0].Select(szFilter);
        }

        private static T One<T>(TempFolder t, string szFile, DataSet ds, string szFilter) where T : DataRow
        {
            // Assert.Single fails the test unless exactly one row matches, and the row is then
            // cast to the typed row class.
            return (T)Assert.Single(Rows(ProjectFile(t, szFile), ds, szFilter));
        }

        private static DataRow[] Users(TempFolder t, string szFilter)
        {
            return Rows(ProjectFile(t, "user.xml"), new DSUSER(), szFilter);
        }

        private static DataRow[] Levels(TempFolder t, string szFilter)
        {
            return Rows(ProjectFile(t, "securitylevel.xml"), new DSSECURITYLEVEL(), szFilter);
        }

        private static DSUSER.D_UserRow User(TempFolder t, string szName)
        {
            return One<DSUSER.D_UserRow>(t, "user.xml", new DSUSER(), "szName = '" + szName + "'");
        }

        private static DSSECURITYLEVEL.D_SecuritylevelRow Level(TempFolder t, string szName)
        {
            return One<DSSECURITYLEVEL.D_SecuritylevelRow>(t, "securitylevel.xml", new DSSECURITYLEVEL(), "szName = '" + szName + "'");
        }

        private static DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow Protection(TempFolder t, int iLevelID)
        {
            return One<DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow>(t, "dataprotection.xml", new DSPROJECTDATAPROTECTION(), "iSecuritylevelID = " + iLevelID);
        }

        private static bool IsUserManaged(TempFolder t)
        {
            // Security mode shows as bUserManage on P1's row in the workspace's project list, not
            // in a file inside the project folder.
            DataRow[] rows = Rows(Path.Combine(t.Sub("home"), "WS1", "projectlist.xml"), new DSPROJECT(), "szName = 'P1'");
            return ((DSPROJECT.D_ProjectRow)rows[0]).bUserManage;
        }

        private static string[] SortedNames<T>(T[] rows) where T : DataRow
        {
            // The names are sorted ordinally so the order the manager returns does not matter;
            // uppercase sorts before lowercase, giving for example "Crew", "Managers", "Staff".
            string[] aszName = Array.ConvertAll(rows, r => (string)r["szName"]);
            Array.Sort(aszName, StringComparer.Ordinal);
            return aszName;
        }

        // The label's security levels and data protection that the project's _storedhdb keeps.
        private static string StoredSecurity(TempFolder t, int iLabelID)
        {
            // The stored files carry the label ID as a prefix, so label 1 gives
            // "1_securitylevel.xml" and "1_dataprotection.xml"; the result lists the ones present
            // in that order, or is empty.
            return TestProject.Stored(t, iLabelID + "_securitylevel.xml", iLabelID + "_dataprotection.xml");
        }

        // No lock file is left behind in the workspace or project folder.
        private static void AssertNoLocks(TempFolder t)
        {
            // Lock files end in "dup", as projectlist.xmldup does, so any such file anywhere under
            // WS1 means a job kept a lock.
            Assert.Empty(Directory.GetFiles(Path.Combine(t.Sub("home"), "WS1"), "*dup", SearchOption.AllDirectories));
        }

        [Fact]
        public void SetAndResetSecurityModeProject()
        {
            // The built-in system user name is used; once security mode is set, its password is
            // its own name, so SystemLogin below can pass the name twice.
            string szSystem = ECUserManager.SYSTEMUSER_DNAVIZERO;
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
            int iData = 0, iAdminData = 0;
            // This data is made before security mode exists, so the fact can check that the new
            // level gets rights to it.
            Ok(cMgr.CreateProjectdataWithFile("d1.txt", 0, ref iData));
            // A system level and a system user are made first so the fact can check what setting
            // security mode does to them.
            Ok(cMgr.CreateSystemSecuritylevel(SYSTEMLEVEL));
            Ok(cMgr.CreateSystemUser(szSystem, SYSTEMPASSWORD, Level(t, SYSTEMLEVEL).iID));

            Ok(TestProject.SetSecurityMode(cMgr, "Managers", 100, "admin", "pw"));
            Assert.True(IsUserManaged(t));
            DSSECURITYLEVEL.D_SecuritylevelRow rowLevel = Level(t, "Managers");
            Assert.Equal(100, rowLevel.iRank);
            Assert.True(rowLevel.bAdminPermission);
            DSUSER.D_UserRow rowUser = User(t, "admin");
            Assert.Equal(Sha256("pw"), rowUser.szPassword);
            Assert.Equal(rowLevel.iID, rowUser.iSecuritylevelID);
            Assert.Equal(rowUser.iID, CurrentUser(cMgr));
            // the default administrator and its level are scrapped, the system user's password is its name
            Assert.True(User(t, "Administrator").bScrapFlag);
            Assert.True(Level(t, "Administrators").bScrapFlag);
            Assert.Equal(Sha256(szSystem), User(t, szSystem).szPassword);
            // the new level has full control of the project data
            Assert.Equal(iData, Protection(t, rowLevel.iID).iProjectdataID);
            Assert.True(Protection(t, rowLevel.iID).bWritePermission);
            // Data and a label made while admin is logged in give admin references that the reset
            // must clear later.
            Ok(cMgr.CreateProjectdataWithFile("a.txt", 0, ref iAdminData));
            int iLabel = 0;
            Ok(cMgr.CreateLabel("L1", "c", ref iLabel));
            // Only a.txt has a history row edited by admin, because d1.txt was made before
            // security mode was set.
            Assert.Equal(iAdminData, One<DSHISTORY.D_HistoryRow>(t, "history.xml", new DSHISTORY(), "iEditor = " + rowUser.iID).iProjectdataID);

            // A second set on a project already in security mode is refused with
            // ALREADYUSERMANAGED.
            Assert.Equal((int)INTERFACE_RESULT_CODE.ELECPRJMGR_ALREADYUSERMANAGED, TestProject.SetSecurityMode(cMgr, "Other", 50, "other", "x"));
            Ok(cMgr.Logout());
            Ok(cMgr.SystemLogin(szSystem, szSystem));
            Ok(cMgr.SystemLogout());
            // A reset with a wrong password fails and leaves the project in security mode.
            Assert.Equal(ErrorCode.PROJECTDATABASE2_RESETSECURITYMODE_USERPASSWORD_ERROR, cMgr.ResetSecurityModeProject("admin", "bad"));
            Assert.True(IsUserManaged(t));

            // Before the reset, the label's stored copies of both files exist, listed in the order
            // StoredSecurity checks them.
            Assert.Equal(iLabel + "_securitylevel.xml," + iLabel + "_dataprotection.xml", StoredSecurity(t, iLabel));
            // The checks below expect no current user, admin and Managers deleted outright rather
            // than scrapped, and the scrapped Administrator and Administrators brought back.
            Ok(cMgr.ResetSecurityModeProject("admin", "pw"));
            Assert.False(IsUserManaged(t));
            Assert.Equal(0, CurrentUser(cMgr));
            Assert.Empty(Users(t, "szName = 'admin'"));
            Assert.Empty(Levels(t, "szName = 'Managers'"));
            rowLevel = Level(t, "Administrators");
            Assert.False(rowLevel.bScrapFlag);
            Assert.False(User(t, "Administrator").bScrapFlag);
            Assert.Equal(rowLevel.iID, User(t, "Administrator").iSecuritylevelID);
            // Administrators has full control of both data; no right is left for a removed level
            Assert.Equal(2, Rows(ProjectFile(t, "dataprotection.xml"), new DSPROJECTDATAPROTECTION(), "iSecuritylevelID = " + rowLevel.iID + " AND bWritePermission = true").Length);
            // An empty filter takes every row, and each row must point at a level that still
            // exists.
            foreach (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow row in Rows(ProjectFile(t, "dataprotection.xml"), new DSPROJECTDATAPROTECTION(), string.Empty))
            {
                Assert.Single(Levels(t, "iID = " + row.iSecuritylevelID));
            }
            // the references to the removed admin are cleared
            Assert.Equal(0, One<DSPROJECTDATA.D_ProjectdataRow>(t, "projectdatalist.xml", new DSPROJECTDATA(), "iID = " + iAdminData).iCreaterID);
            Assert.Equal(0, One<DSHISTORY.D_HistoryRow>(t, "history.xml", new DSHISTORY(), "iProjectdataID = " + iAdminData).iEditor);
            // The label's stored security files are gone, so StoredSecurity returns an empty
            // string.
            Assert.Empty(StoredSecurity(t, iLabel));
            // Normal login is refused because the project is no longer in security mode, while the
            // system login below still works.
            Assert.Equal(ECErrorDefine.ESDB2_NOTOPENUSERMANEGEDPROJECT_ERR, cMgr.Login("admin", "pw"));
            Ok(cMgr.SystemLogin(szSystem, szSystem));
            Ok(cMgr.SystemLogout());
            // and it can be put into security mode again
            Ok(TestProject.SetSecurityMode(cMgr, "Managers", 100, "admin", "pw"));
            AssertNoLocks(t);
        }

        [Fact]
        public void LoginAndLogout()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            // After logout the current user reads as 0, and a second logout reports USER_NOLOGIN.
            Ok(cMgr.Logout());
            Assert.Equal(0, CurrentUser(cMgr));
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN, cMgr.Logout());
            // A wrong password fails with ERROR_ECSS2_PASSWORD and logs no one in.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_PASSWORD, cMgr.Login("admin", "bad"));
            Assert.Equal(0, CurrentUser(cMgr));

            Ok(cMgr.Login("admin", "pw"));
            Assert.Equal(User(t, "admin").iID, CurrentUser(cMgr));
            // Logging in while already logged in, even as the same user, fails with USER_LOGIN.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_USER_LOGIN, cMgr.Login("admin", "pw"));

            AssertNoLocks(t);
        }

        [Fact]
        public void CreateUsersAndLookThemUp()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iManagers = Level(t, "Managers").iID;
            // Staff, at rank 50 below Managers' 100, gives u2 a level of its own so the per-level
            // list can be checked.
            Ok(CreateLevel(cMgr, "Staff", 50));
            int iStaff = Level(t, "Staff").iID;
            Ok(CreateUser(cMgr, "u1", "p1", iManagers));
            // u2 in a batch: kept in memory until the NOUPDATE call writes it
            Ok(cMgr.CreateUser(1, ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE, "u2", "p2", iStaff));
            Assert.Empty(Users(t, "szName = 'u2'"));
            // An empty name, an empty password and level 0 are passed because this call only ends
            // the batch.
            Ok(cMgr.CreateUser(1, ECInArgsSupport.USERCREATE_MODE_NOUPDATE, string.Empty, string.Empty, 0));
            Assert.Equal(Sha256("p1"), User(t, "u1").szPassword);
            Assert.Equal(iStaff, User(t, "u2").iSecuritylevelID);

            DSUSER.D_UserRow[] rowsUser = null;
            Ok(cMgr.GetUserList(ref rowsUser));
            // The list holds admin, u1 and u2 but not the scrapped default Administrator.
            Assert.Equal(new string[] { "admin", "u1", "u2" }, SortedNames(rowsUser));
            // The overload that takes a level ID returns only users of that level, here u2 alone.
            Ok(cMgr.GetUserList(iStaff, ref rowsUser));
            Assert.Equal("u2", Assert.Single(rowsUser).szName);
            DSUSER.D_UserRow rowUser = null;
            // GetUserInfo is checked both by name and by the ID it returns, and both lookups must
            // give the same user.
            Ok(cMgr.GetUserInfo("u1", ref rowUser));
            Assert.Equal(iManagers, rowUser.iSecuritylevelID);
            int iU1 = rowUser.iID;
            rowUser = null;
            Ok(cMgr.GetUserInfo(iU1, ref rowUser));
            Assert.Equal("u1", rowUser.szName);

            // A quote in the name is refused as a bad character; a repeated name and a level ID
            // with no row are refused as well.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_USER_NAME_CHAR, CreateUser(cMgr, "u'3", "p", iStaff));
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_USER_NAME, CreateUser(cMgr, "u1", "p", iStaff));
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND, CreateUser(cMgr, "u3", "p", 999));
            // None of the refused creations wrote a row: admin, u1 and u2 are the only users apart
            // from Administrator.
            Assert.Equal(3, Users(t, "Not szName = 'Administrator'").Length);

            Ok(cMgr.Logout());
            Ok(cMgr.Login("u1", "p1"));
            Assert.Equal(iU1, CurrentUser(cMgr));
            AssertNoLocks(t);
        }

        [Fact]
        public void ABatchWhoseFirstReadFailsReleasesItsLock()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iManagers = Level(t, "Managers").iID;
            string szAside = t.Sub("aside.xml");

            File.Move(ProjectFile(t, "user.xml"), szAside);
            // The batch mode fails on its first read, and AssertNoLocks then shows that its lock
            // was released rather than kept for later batch calls.
            Assert.NotEqual(0, cMgr.CreateUser(1, ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE, "u1", "p1", iManagers));
            AssertNoLocks(t);
            File.Move(szAside, ProjectFile(t, "user.xml"));
            // With the file back, a normal create succeeds, so nothing left over from the failed
            // batch blocks the manager.
            Ok(CreateUser(cMgr, "u1", "p1", iManagers));

            byte[] abLevels = File.ReadAllBytes(ProjectFile(t, "securitylevel.xml"));
            // Writing incomplete XML makes the level database unreadable, which tests the same
            // failure through the level jobs.
            File.WriteAllText(ProjectFile(t, "securitylevel.xml"), "<broken");
            // CREATE_DATABASE_ONLY starts a level batch, as it does for Crew in
            // CreateListDeleteAndRestoreSecuritylevels, and it too must drop its lock when its
            // read fails.
            Assert.NotEqual(0, cMgr.CreateSecuritylevel((int)OperationModeFlag.CREATE_DATABASE_ONLY, ECDefine.DATAACCESSRIGHTMODE_FULLCONTROL, LevelRow("Crew", 30, false)));
            AssertNoLocks(t);
            File.WriteAllBytes(ProjectFile(t, "securitylevel.xml"), abLevels);
            // The original bytes are written back before the retry.
            Ok(CreateLevel(cMgr, "Crew", 30));
        }

        [Fact]
        public void DeleteAndRestoreUsersByNameAndID()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            Ok(CreateUser(cMgr, "u1", "p1", Level(t, "Managers").iID));
            int iU1 = User(t, "u1").iID;

            // Deleting only sets bScrapFlag; the row stays, and RestoreUser clears the flag again.
            Ok(cMgr.DeleteUser("u1"));
            Assert.True(User(t, "u1").bScrapFlag);
            Ok(cMgr.Logout());
            // A scrapped user's login fails with USER_SCRAP, a code distinct from a password
            // error.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_USER_SCRAP, cMgr.Login("u1", "p1"));
            Ok(cMgr.Login("admin", "pw"));
            Ok(cMgr.RestoreUser("u1"));
            Assert.False(User(t, "u1").bScrapFlag);

            // The same delete and restore by ID, using the ID read from user.xml.
            Ok(cMgr.DeleteUser(iU1));
            Assert.True(User(t, "u1").bScrapFlag);
            Ok(cMgr.RestoreUser(iU1));
            Ok(cMgr.Logout());
            Ok(cMgr.Login("u1", "p1"));

            // u1 is logged in and may not delete itself
            Assert.Equal(ECErrorDefine.ESDB2_CANNOTDELETECURRENTUSER_ERR, cMgr.DeleteUser("u1"));
            // The refused delete leaves the row unscrapped.
            Assert.False(User(t, "u1").bScrapFlag);
            AssertNoLocks(t);
        }

        [Fact]
        public void ChangePasswords()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            Ok(CreateUser(cMgr, "u1", "p1", Level(t, "Managers").iID));
            // ChangePassword needs the old password, and a wrong one leaves the stored hash at p1.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_PASSWORD, cMgr.ChangePassword(1, "u1", "bad", "p2"));
            Assert.Equal(Sha256("p1"), User(t, "u1").szPassword);
            Ok(cMgr.ChangePassword(1, "u1", "p1", "p2"));
            Assert.Equal(Sha256("p2"), User(t, "u1").szPassword);
            // ChangePasswordByUpper sets a new password without the old one; the logged-in admin
            // makes the call here.
            Ok(cMgr.ChangePasswordByUpper(1, "u1", "p3"));
            Assert.Equal(Sha256("p3"), User(t, "u1").szPassword);

            Ok(cMgr.Logout());
            // After two changes, only the last password, p3, logs in.
            Assert.Equal(ECBuildDBError.ERROR_ECSS2_PASSWORD, cMgr.Login("u1", "p2"));
            Ok(cMgr.Login("u1", "p3"));
            AssertNoLocks(t);
        }

        [Fact]
        public void ChangeUserSecuritylevelByNameAndID()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iManagers = Level(t, "Managers").iID;
            Ok(CreateLevel(cMgr, "Staff", 50));
            Ok(CreateUser(cMgr, "u1", "p1", iManagers));
            DSUSER.D_UserRow rowUser = null;

            // The level can be given by name or by ID, and GetUserInfo reads the result back
            // through the manager.
            Ok(cMgr.ChangeUserSecuritylevel("u1", "Staff"));
            Ok(cMgr.GetUserInfo("u1", ref rowUser));
            Assert.Equal(Level(t, "Staff").iID, rowUser.iSecuritylevelID);

            Ok(cMgr.ChangeUserSecuritylevel("u1", iManagers));
            Ok(cMgr.GetUserInfo("u1", ref rowUser));
            Assert.Equal(iManagers, rowUser.iSecuritylevelID);

            // An unknown name and an unknown ID both fail with MNG_NO_SECURITYLEVEL and leave u1
            // at Managers on disk.
            Assert.Equal(IRET.MNG_NO_SECURITYLEVEL, cMgr.ChangeUserSecuritylevel("u1", "Nope"));
            Assert.Equal(IRET.MNG_NO_SECURITYLEVEL, cMgr.ChangeUserSecuritylevel("u1", 999));
            Assert.Equal(iManagers, User(t, "u1").iSecuritylevelID);
            AssertNoLocks(t);
        }

        [Fact]
        public void CreateListDeleteAndRestoreSecuritylevels()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iData = 0;
            Ok(cMgr.CreateProjectdataWithFile("d1.txt", 0, ref iData));
            Ok(CreateLevel(cMgr, "Staff", 50));
            DSSECURITYLEVEL.D_SecuritylevelRow rowStaff = Level(t, "Staff");
            Assert.Equal(50, rowStaff.iRank);
            Assert.True(rowStaff.bCreateProjectdataPermission);
            Assert.False(rowStaff.bScrapFlag);
            // A level created with full control gets one protection row, for the existing d1.txt,
            // with write permission.
            Assert.Equal(iData, Protection(t, rowStaff.iID).iProjectdataID);
            Assert.True(Protection(t, rowStaff.iID).bWritePermission);

            // "Crew" in a batch, with the rights of the level above: written by the SUPERVISE call
            DSSECURITYLEVEL.D_SecuritylevelRow rowCrew = LevelRow("Crew", 30, false);
            Ok(cMgr.CreateSecuritylevel((int)OperationModeFlag.CREATE_DATABASE_ONLY, ECDefine.DATAACCESSRIGHTMODE_SAMEUPPERLEVEL, rowCrew));
            // Nothing is on disk after CREATE_DATABASE_ONLY; the same row object is then passed
            // again with SUPERVISE.
            Assert.Empty(Levels(t, "szName = 'Crew'"));
            Ok(cMgr.CreateSecuritylevel((int)OperationModeFlag.SUPERVISE, ECDefine.DATAACCESSRIGHTMODE_SAMEUPPERLEVEL, rowCrew));
            // Crew's rights come from a higher level, and both Staff and Managers have write
            // rights on d1.txt, so Crew does too.
            Assert.True(Protection(t, Level(t, "Crew").iID).bWritePermission);

            DSSECURITYLEVEL.D_SecuritylevelRow[] rowsLevel = null;
            Ok(cMgr.GetSecuritylevelList(ref rowsLevel));
            // The list includes Crew but not the scrapped default Administrators.
            Assert.Equal(new string[] { "Crew", "Managers", "Staff" }, SortedNames(rowsLevel));

            // As with users, deleting sets bScrapFlag and restoring clears it, both by name and by
            // ID.
            Ok(cMgr.DeleteSecuritylevel("Staff"));
            Assert.True(Level(t, "Staff").bScrapFlag);
            Ok(cMgr.RestoreSecuritylevel("Staff"));
            Assert.False(Level(t, "Staff").bScrapFlag);
            Ok(cMgr.DeleteSecuritylevel(rowStaff.iID));
            Assert.True(Level(t, "Staff").bScrapFlag);
            Ok(cMgr.RestoreSecuritylevel(rowStaff.iID));
            Assert.False(Level(t, "Staff").bScrapFlag);

            // Ranks 70000 and 200 are both refused as out of range, while 30 and 50 above were
            // accepted.
            Assert.Equal(IRET.MNG_SECURITYLEVELRANK_ILLEGAL_RANGE, CreateLevel(cMgr, "Big", 70000));
            Assert.Equal(IRET.MNG_SECURITYLEVELRANK_ILLEGAL_RANGE, CreateLevel(cMgr, "Big", 200));
            // A name already in use is refused even with a different rank.
            Assert.Equal(IRET.MNG_SECURITYLEVELNAME_IN_USE, CreateLevel(cMgr, "Staff", 40));
            Ok(CreateUser(cMgr, "u1", "p1", rowStaff.iID));
            // A level that still has a user, here u1, cannot be deleted and stays unscrapped.
            Assert.Equal(IRET.MNG_EXIST_USER_SAME_LEVEL, cMgr.DeleteSecuritylevel("Staff"));
            Assert.False(Level(t, "Staff").bScrapFlag);
            // Four levels are on disk: Administrators, Managers, Staff and Crew, so none of the
            // refused creates added a row.
            Assert.Equal(4, Levels(t, string.Empty).Length);
            AssertNoLocks(t);
        }

        // Logs in as szUser and makes one project data (with its history) and one label.
        private static void MakeDataAndLabel(ECProjectDatabaseManager cMgr, string szUser, string szPassword)
        {
            int iData = 0, iLabel = 0;
            // Each item is created while this user is logged in, so the user's ID is recorded as
            // creator or editor.
            Ok(cMgr.Login(szUser, szPassword));
            Ok(cMgr.CreateProjectdataWithFile(szUser + ".txt", 0, ref iData));
            Ok(cMgr.CreateLabel("L" + szUser, "c", ref iLabel));
            Ok(cMgr.Logout());
        }

        // u2 and u3 are each the creator/editor of exactly their own data, history and label.
        private static void AssertReferences(TempFolder t, int iU2, int iU3)
        {
            foreach (string szUser in new string[] { "u2", "u3" })
            {
                int iID = ("u2" == szUser) ? iU2 : iU3;
                // projectdatalist.xml records the creator, and history.xml and label.xml record
                // the editor; for each ID exactly one row must match in each file.
                Assert.Equal(szUser + ".txt", One<DSPROJECTDATA.D_ProjectdataRow>(t, "projectdatalist.xml", new DSPROJECTDATA(), "iCreaterID = " + iID).szName);
                Assert.Equal(szUser + ".txt", One<DSHISTORY.D_HistoryRow>(t, "history.xml", new DSHISTORY(), "iEditor = " + iID).szProjectdataName);
                Assert.Equal("L" + szUser, One<DSLABEL.D_LabelRow>(t, "label.xml", new DSLABEL(), "iEditor = " + iID).szName);
            }
        }

        [Fact]
        public void CleanUserIDRenumbersUsersAndTheirReferences()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iManagers = Level(t, "Managers").iID;
            Ok(CreateUser(cMgr, "u1", "p1", iManagers));
            Ok(CreateUser(cMgr, "u2", "p2", iManagers));
            Ok(CreateUser(cMgr, "u3", "p3", iManagers));
            Ok(cMgr.Logout());
            // u1 owns nothing, while u2 and u3 each own one data item, one history row and one
            // label.
            MakeDataAndLabel(cMgr, "u2", "p2");
            MakeDataAndLabel(cMgr, "u3", "p3");
            int iU2 = User(t, "u2").iID, iU3 = User(t, "u3").iID;
            AssertReferences(t, iU2, iU3);
            // u1 (unreferenced) and u2 (referenced) are deleted
            Ok(cMgr.Login("admin", "pw"));
            Ok(cMgr.DeleteUser("u1"));
            Ok(cMgr.DeleteUser("u2"));
            // Cleaning is refused with REG_LOGIN_EXIST while a user is logged in.
            Assert.Equal(IRET.REG_LOGIN_EXIST, cMgr.CleanUserID());

            Ok(cMgr.Logout());
            // The checks below expect the scrapped, unreferenced u1 to be removed, the scrapped
            // but referenced u2 to stay scrapped, and the IDs above the gap to move down.
            Ok(cMgr.CleanUserID());
            Assert.Empty(Users(t, "szName = 'u1'"));
            Assert.True(User(t, "u2").bScrapFlag);
            // With u1's ID gone, u2 and u3 each move down by 1, for example from 4 and 5 to 3 and
            // 4, and their data, history and label references follow.
            Assert.Equal(iU2 - 1, User(t, "u2").iID);
            Assert.Equal(iU3 - 1, User(t, "u3").iID);
            AssertReferences(t, iU2 - 1, iU3 - 1);
            // u3 logs in with its old password, and the current user shows its new ID.
            Ok(cMgr.Login("u3", "p3"));
            Assert.Equal(iU3 - 1, CurrentUser(cMgr));
            Ok(cMgr.Logout());

            // nothing left to clean: success, and user.xml is not rewritten
            byte[] abyUser = File.ReadAllBytes(ProjectFile(t, "user.xml"));
            DateTime dtUser = File.GetLastWriteTimeUtc(ProjectFile(t, "user.xml"));
            Ok(cMgr.CleanUserID());
            Assert.Equal(abyUser, File.ReadAllBytes(ProjectFile(t, "user.xml")));
            // Both the bytes and the write time are compared, so rewriting even the same content
            // would fail the check.
            Assert.Equal(dtUser, File.GetLastWriteTimeUtc(ProjectFile(t, "user.xml")));
            AssertNoLocks(t);
        }

        [Fact]
        public void FailedResetKeepsStoredHistoryEditors()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            int iData = 0;
            // The data is then checked in twice in stored write mode, once before and once after
            // the failed reset, and each check-in adds a stored history row edited by admin.
            Ok(cMgr.CreateProjectdata(0, "D1", 0, ref iData));
            TestProject.CheckIn(cMgr, iData, "c1", new byte[] { 1 }, ECProjectDatabaseManager.WRITEMODE_STORED);
            int iAdmin = User(t, "admin").iID;
            // the project list lock is held elsewhere: the reset fails after renumbering in memory
            string szLock = Path.Combine(t.Sub("home"), "WS1", "projectlist.xmldup");
            // FileShare.None on projectlist.xmldup holds the lock as another holder would, so the
            // reset fails with FILE_BUSY when it reaches the project list.
            using (new FileStream(szLock, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(ErrorCode.FILE_BUSY, cMgr.ResetSecurityModeProject("admin", "pw"));
            }
            // The test created this lock file itself, so it removes it by hand; AssertNoLocks
            // would find it otherwise.
            File.Delete(szLock);
            TestProject.CheckIn(cMgr, iData, "c2", new byte[] { 2 }, ECProjectDatabaseManager.WRITEMODE_STORED);
            // Both stored history rows still carry admin's original ID, so the renumbering done in
            // memory by the failed reset was not kept.
            Assert.Equal(2, Rows(ProjectFile(t, "storedhistory.xml"), new DSHISTORY(), "iEditor = " + iAdmin).Length);
            AssertNoLocks(t);
        }

        // A label's stored level without permission flags has neither permission.
        [Fact]
        public void StoredSecuritylevelWithoutPermissionFlags()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            // The current levels are loaded into the user manager before the stored copy is read.
            Ok(cMgr.m_cUserMgr.ReadSecuritylevelXMLDB());
            DSSECURITYLEVEL.D_SecuritylevelRow rowLevel = Level(t, "Managers");
            DSSECURITYLEVEL dsStored = new DSSECURITYLEVEL();
            // The stored row copies ID, name, rank and scrap flag but sets no permission columns,
            // so WriteXml writes no elements for them.
            DSSECURITYLEVEL.D_SecuritylevelRow rowStored = dsStored.D_Securitylevel.NewD_SecuritylevelRow();
            rowStored.iID = rowLevel.iID;
            rowStored.szName = rowLevel.szName;
            rowStored.iRank = rowLevel.iRank;
            rowStored.bScrapFlag = false;
            dsStored.D_Securitylevel.AddD_SecuritylevelRow(rowStored);
            string szTemp = string.Empty;
            cMgr.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTemp);
            // Written as 1_securitylevel.xml in the project's temp directory, which
            // ReadStoredSecuritylevelXMLDB(1) then reads for label 1.
            dsStored.WriteXml(Path.Combine(szTemp, "1_securitylevel.xml"));
            Ok(cMgr.m_cUserMgr.ReadStoredSecuritylevelXMLDB(1));
            // The missing flags count as false for both permission checks.
            Assert.False(cMgr.m_cUserMgr.CheckProjectPermissionRelatedLabel(rowLevel.iID, ECCommon.GXD2P_CRSERVER));
            Assert.False(cMgr.m_cUserMgr.CheckProjectPermissionRelatedLabel(rowLevel.iID, ECCommon.GXD2P_ADMINPERMISSION));
        }

        [Fact]
        public void SystemSecuritylevelUserLoginAndLogout()
        {
            using TempFolder t = new TempFolder();
            ECProjectDatabaseManager cMgr = OpenSecureProject(t);
            Ok(cMgr.Logout());
            Ok(cMgr.CreateSystemSecuritylevel(SYSTEMLEVEL));
            DSSECURITYLEVEL.D_SecuritylevelRow rowLevel = null;
            Ok(cMgr.GetSystemSecuritylevelInfo(SYSTEMLEVEL, ref rowLevel));
            // A system level gets the fixed SYSTEMSECURITYLEVEL_RANK rather than a rank from the
            // caller.
            Assert.Equal(ECUserManager.SYSTEMSECURITYLEVEL_RANK, rowLevel.iRank);

            // A 5-character password is refused with E_NEED_LOGIN_PASSWORD, and no user row is
            // written.
            Assert.Equal(ECError.E_NEED_LOGIN_PASSWORD, cMgr.CreateSystemUser(SYSTEMUSER, "short", rowLevel.iID));
            Assert.Empty(Users(t, "szName = '" + SYSTEMUSER + "'"));
            Ok(cMgr.CreateSystemUser(SYSTEMUSER, SYSTEMPASSWORD, rowLevel.iID));
            Assert.Equal(Sha256(SYSTEMPASSWORD), User(t, SYSTEMUSER).szPassword);
            Assert.Equal(rowLevel.iID, User(t, SYSTEMUSER).iSecuritylevelID);

            // SystemLogin refuses the short password with the same code as creation.
            Assert.Equal(ECError.E_NEED_LOGIN_PASSWORD, cMgr.SystemLogin(SYSTEMUSER, "short"));
            Ok(cMgr.SystemLogin(SYSTEMUSER, SYSTEMPASSWORD));
            Assert.Equal(User(t, SYSTEMUSER).iID, CurrentUser(cMgr));
            // SystemLogout returns the current user to 0.
            Ok(cMgr.SystemLogout());
            Assert.Equal(0, CurrentUser(cMgr));
            AssertNoLocks(t);
        }
    }
}
