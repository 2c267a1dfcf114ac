/*
 * Xunit tests drive ECProjectDatabaseManager through the life of project data items in a project
 * built inside a throwaway TempFolder. They check return codes, then read the XML stores
 * (history.xml, storedhistory.xml, checkout.xml, dataprotection.xml) straight from disk. Each test
 * creates the project with TestProject.CreateProject, runs its calls, and usually closes the
 * project before the folder is disposed. Helpers read history rows, query the checkout flag,
 * create and check in item D1, and build a secured project with a second session for a low-rank
 * user. Some tests edit the XML files between calls to make states the API gives no way to build.
 */
using System;
using System.IO;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // Project data: create, look up, check out / in, read, write, cancel, delete, restore, rename.
    public class ProjectdataJobTests
    {
        /// <summary>
        /// Attribute key that items are created with and later filtered by. In these tests a list
        /// or name lookup passed ATTR finds only items created with ATTR.
        /// </summary>
        private const ulong ATTR = 0x0102000000030004;
        // Every byte field at 0x80 or above.
        private const ulong ATTR_HIGH = 0x81F2000000F38384;
        /// <summary>
        /// Both checkout modes are used below, and the same checkout mark and refusals are expected
        /// under either.
        /// </summary>
        private const int NORMAR = ECProjectDatabaseManager.CHECKOUTMODE_NORMAR;
        private const int PERFORCE = ECProjectDatabaseManager.CHECKOUTMODE_PERFORCE;
        /// <summary>
        /// Checkin mode that adds a storedhistory.xml row on each checkin: two STORED checkins
        /// leave two rows, while the later WRITEMODE_NEW write leaves the count at two.
        /// </summary>
        private const int STORED = ECProjectDatabaseManager.WRITEMODE_STORED;

        [Fact]
        public void CreateProjectdataAndLookItUp()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = 0, iF1 = 0;
                // The plain item gets no file and no history row until it is checked in. The file
                // item gets an empty file in the project folder and one history row of size 0.
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
                Assert.Equal(0, cMgr.CreateProjectdataWithFile("F1.txt", ATTR_HIGH, ref iF1));
                Assert.NotEqual(iD1, iF1);
                Assert.Equal(0, new FileInfo(Path.Combine(TestProject.ProjectPath(t), "F1.txt")).Length);
                Assert.Equal(0, Assert.Single(Histories(t, "history.xml", iF1)).iFileSize);
                Assert.Empty(Histories(t, "history.xml", iD1));

                DSPROJECTDATA.D_ProjectdataRow[] rows = null;
                bool[] abCheckout = null;
                // With true, the list ignores the attribute and returns both items even though
                // their attributes differ; abCheckout runs parallel to rows, one flag per item.
                Assert.Equal(0, cMgr.GetProjectdataList(true, ref rows, ref abCheckout));
                Assert.Equal(2, rows.Length);
                Assert.Equal(new bool[] { false, false }, abCheckout);
                // With false, only items whose attribute equals the one passed are listed, so ATTR
                // yields D1 and ATTR_HIGH yields F1.
                Assert.Equal(0, cMgr.GetProjectdataList(false, ATTR, ref rows, ref abCheckout));
                Assert.Equal("D1", Assert.Single(rows).szName);
                Assert.Equal(0, cMgr.GetProjectdataList(false, ATTR_HIGH, ref rows, ref abCheckout));
                Assert.Equal(iF1, Assert.Single(rows).iID);

                DSPROJECTDATA.D_ProjectdataRow row = null;
                bool bCheckout = true;
                // A lookup by name also needs the matching attribute. bCheckout starts true here
                // so that the false read back shows the call really wrote it.
                Assert.Equal(0, cMgr.GetProjectdataInfo("F1.txt", ATTR_HIGH, ref row, ref bCheckout));
                Assert.Equal(iF1, row.iID);
                Assert.False(bCheckout);
                // The file item is not structured storage, while the item made by
                // CreateProjectdata is, as checked on D1 below.
                Assert.False(row.bStructuredStorage);
                Assert.Equal(0, cMgr.GetProjectdataInfo(iD1, ref row, ref bCheckout));
                Assert.Equal("D1", row.szName);
                Assert.True(row.bStructuredStorage);

                // Changes only the attribute. ATTR + 5 is 0x0102000000030009, so a filter on the
                // new value finds D1 and no longer F1.
                Assert.Equal(0, cMgr.SetProjectdataInfo(0, iD1, ATTR + 5));
                Assert.Equal(0, cMgr.GetProjectdataList(false, ATTR + 5, ref rows, ref abCheckout));
                Assert.Equal(iD1, Assert.Single(rows).iID);
            }
        }

        [Fact]
        public void CreateRefusesABadNameAndADuplicate()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = 0, iID = 0;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
                // A '*' in the name is refused by both create calls, with the same code.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR, cMgr.CreateProjectdata(0, "D*1", ATTR, ref iID));
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR, cMgr.CreateProjectdataWithFile("F*.txt", ATTR, ref iID));
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATAEXIST_ERR, cMgr.CreateProjectdata(0, "D1", ATTR, ref iID));
                // Names are unique across both kinds of item, so a file item named D1 is refused
                // because plain item D1 exists.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATAEXIST_ERR, cMgr.CreateProjectdataWithFile("D1", ATTR, ref iID));

                DSPROJECTDATA.D_ProjectdataRow[] rows = null;
                bool[] abCheckout = null;
                Assert.Equal(0, cMgr.GetProjectdataList(false, ref rows, ref abCheckout));
                Assert.Equal(iD1, Assert.Single(rows).iID);
                // The refused file creates left nothing on disk and the list still holds only D1.
                Assert.Empty(Directory.GetFiles(TestProject.ProjectPath(t), "F*"));
            }
        }

        // Rows of history.xml or storedhistory.xml for one item.
        private static DSHISTORY.D_HistoryRow[] Histories(TempFolder t, string szFile, int iProjectdataID)
        {
            DSHISTORY ds = new DSHISTORY();
            // IgnoreSchema reads rows into the typed table's own columns; the file is read fresh
            // on each call, so it sees what the manager last saved.
            ds.ReadXml(Path.Combine(TestProject.ProjectPath(t), szFile), System.Data.XmlReadMode.IgnoreSchema);
            // The filter string is built by concatenating an int. Rows come back sorted by iID,
            // and an empty array means the item has no rows. The cast works because a typed table
            // returns its Select result as an array of its own row type.
            return (DSHISTORY.D_HistoryRow[])ds.D_History.Select("iProjectdataID = " + iProjectdataID, "iID");
        }

        private static bool IsCheckedOut(ECProjectDatabaseManager cMgr, int iID)
        {
            DSPROJECTDATA.D_ProjectdataRow row = null;
            bool bCheckout = false;
            // Asserting success here makes an unknown id fail the test instead of reading as "not
            // checked out".
            Assert.Equal(0, cMgr.GetProjectdataInfo(iID, ref row, ref bCheckout));
            return bCheckout;
        }

        [Fact]
        public void CheckoutCheckinAndReadRoundTripTheBytes()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = 0;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
                uint uiSize = 0;
                byte[] ab = null;
                // An item that has never been checked in can still be checked out; the list then
                // shows its mark.
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                DSPROJECTDATA.D_ProjectdataRow[] rows = null;
                bool[] abCheckout = null;
                Assert.Equal(0, cMgr.GetProjectdataList(true, ref rows, ref abCheckout));
                Assert.Equal(new bool[] { true }, abCheckout);

                byte[] ab1 = new byte[] { 1, 2, 3, 250 };
                // The first STORED checkin writes the body, clears the mark, creates the _hdb
                // file, and adds one row to each history file with the checkin comment.
                Assert.Equal(0, cMgr.CheckinProjectdata(0, iD1, "c1", false, ab1, STORED));
                Assert.False(IsCheckedOut(cMgr, iD1));
                Assert.Equal(ab1, TestProject.Read(cMgr, iD1));
                Assert.True(File.Exists(Path.Combine(TestProject.ProjectPath(t), "_hdb")));
                Assert.Equal("c1", Assert.Single(Histories(t, "history.xml", iD1)).szComment);
                Assert.Equal("c1", Assert.Single(Histories(t, "storedhistory.xml", iD1)).szComment);

                byte[] ab2 = new byte[] { 9, 8, 7, 6, 5 };
                // A checkout hands back the body of the last checkin in ab.
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                Assert.Equal(ab1, ab);
                Assert.Equal(0, cMgr.CheckinProjectdata(0, iD1, "c2", false, ab2, STORED));
                Assert.Equal(ab2, TestProject.Read(cMgr, iD1));
                // storedhistory.xml keeps every STORED checkin while history.xml keeps a single
                // row, now carrying the latest comment c2.
                Assert.Equal(2, Histories(t, "storedhistory.xml", iD1).Length);
                Assert.Equal("c2", Assert.Single(Histories(t, "history.xml", iD1)).szComment);

                byte[] ab3 = new byte[] { 42 };
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, PERFORCE, ref uiSize, ref ab));
                // A WRITEMODE_NEW write replaces the body but leaves the item checked out and adds
                // no stored history row.
                Assert.Equal(0, cMgr.WriteProjectdata(0, iD1, ab3, "w", ECProjectDatabaseManager.WRITEMODE_NEW));
                Assert.True(IsCheckedOut(cMgr, iD1));
                Assert.Equal(ab3, TestProject.Read(cMgr, iD1));
                Assert.Equal(2, Histories(t, "storedhistory.xml", iD1).Length);
                // Closing returns 0 only with the item still checked out.
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        // D1 created and checked in once with the given bytes.
        private static int CreateD1(ECProjectDatabaseManager cMgr, byte[] ab)
        {
            int iD1 = 0;
            Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
            // Leaves D1 not checked out, with one row in each history file. Callers rely on that
            // single stored row.
            TestProject.CheckIn(cMgr, iD1, "c1", ab, STORED);
            return iD1;
        }

        [Fact]
        public void CheckoutCancelClearsTheMarkAndKeepsTheBody()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                byte[] ab1 = new byte[] { 1, 2, 3 };
                int iD1 = CreateD1(cMgr, ab1);
                uint uiSize = 0;
                byte[] ab = null;
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                // Cancelling drops the mark and keeps the body of the last checkin.
                Assert.Equal(0, cMgr.CheckoutCancel(0, iD1));
                Assert.False(IsCheckedOut(cMgr, iD1));
                Assert.Equal(ab1, TestProject.Read(cMgr, iD1));
                // Once cancelled, a checkin is refused as not checked out and the body stays ab1.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATANOTCHECKOUTED_ERR, cMgr.CheckinProjectdata(0, iD1, "c2", false, new byte[] { 4 }, STORED));
                Assert.Equal(ab1, TestProject.Read(cMgr, iD1));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void DeleteRestoreAndRenameProjectdata()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = CreateD1(cMgr, new byte[] { 1, 2, 3 });
                int iF1 = 0;
                Assert.Equal(0, cMgr.CreateProjectdataWithFile("F1.txt", ATTR, ref iF1));
                DSPROJECTDATA.D_ProjectdataRow row = null;
                bool bCheckout = false;

                // Mode 0 marks the row (scrap flag); its stored history stays for the restore.
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iD1, ECDefine.ESPRJ2_TEMPORARYDELETE));
                Assert.Equal(0, cMgr.GetProjectdataInfo(iD1, ref row, ref bCheckout));
                Assert.True(row.bScrapFlag);
                // A scrapped item is still found by id but hidden from lookup by name.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR, cMgr.GetProjectdataInfo("D1", ATTR, ref row, ref bCheckout));
                Assert.Equal(0, cMgr.RestoreProjectdata(iD1));
                Assert.Equal(0, cMgr.GetProjectdataInfo("D1", ATTR, ref row, ref bCheckout));
                Assert.False(row.bScrapFlag);
                // The restore kept the one stored history row from CreateD1.
                Assert.Single(Histories(t, "storedhistory.xml", iD1));

                Assert.Equal(0, cMgr.RenameProjectdata(iD1, "D2"));
                Assert.Equal(0, cMgr.GetProjectdataInfo(iD1, ref row, ref bCheckout));
                Assert.Equal("D2", row.szName);
                // Renaming a file item also renames its file on disk.
                Assert.Equal(0, cMgr.RenameProjectdata(iF1, "F2.txt"));
                Assert.False(File.Exists(Path.Combine(TestProject.ProjectPath(t), "F1.txt")));
                Assert.True(File.Exists(Path.Combine(TestProject.ProjectPath(t), "F2.txt")));

                // Mode 1 with no label removes the row and its stored history.
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iD1, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR, cMgr.GetProjectdataInfo(iD1, ref row, ref bCheckout));
                Assert.Empty(Histories(t, "storedhistory.xml", iD1));
                // After a complete delete there is nothing left to restore, so the call fails.
                Assert.NotEqual(0, cMgr.RestoreProjectdata(iD1));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void CheckedOutDataCannotBeDeletedOrRenamedAndNamesStayUnique()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = 0, iD2 = 0;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D2", ATTR, ref iD2));
                // A rename onto a name already in use is refused like a duplicate create.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATAEXIST_ERR, cMgr.RenameProjectdata(iD2, "D1"));

                uint uiSize = 0;
                byte[] ab = null;
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, PERFORCE, ref uiSize, ref ab));
                // Delete and rename of a checked-out item are both refused; the lookup below shows
                // the item unscrapped, still named D1 and still checked out.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR, cMgr.DeleteProjectdata(0, iD1, ECDefine.ESPRJ2_TEMPORARYDELETE));
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR, cMgr.RenameProjectdata(iD1, "D3"));
                DSPROJECTDATA.D_ProjectdataRow row = null;
                bool bCheckout = false;
                Assert.Equal(0, cMgr.GetProjectdataInfo("D1", ATTR, ref row, ref bCheckout));
                Assert.False(row.bScrapFlag);
                Assert.True(bCheckout);
            }
        }

        // Security mode on P1: level "Admins" (rank 1000, logged in as admin through cMgr) and
        // level "Readers" (rank 500, no create right) with user bob, logged in through cBob.
        private static ECProjectDatabaseManager SecureProject(TempFolder t, ref ECProjectDatabaseManager cBob)
        {
            ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
            Assert.Equal(0, TestProject.SetSecurityMode(cMgr, "Admins", 1000, "admin", "Admin123"));

            // The row is built from a new DSSECURITYLEVEL only to carry the values;
            // CreateSecuritylevel takes it as input.
            DSSECURITYLEVEL.D_SecuritylevelRow rowReaders = new DSSECURITYLEVEL().D_Securitylevel.NewD_SecuritylevelRow();
            rowReaders.szName = "Readers";
            rowReaders.iRank = 500;
            rowReaders.bAdminPermission = false;
            rowReaders.bCreateProjectdataPermission = false;
            rowReaders.iOperationCount = 0;
            rowReaders.szOperationRight = "";
            Assert.Equal(0, cMgr.CreateSecuritylevel(0, ECDefine.DATAACCESSRIGHTMODE_SAMEUPPERLEVEL, rowReaders));
            DSSECURITYLEVEL.D_SecuritylevelRow[] aLevel = null;
            // CreateSecuritylevel hands back no id, so the Readers level is found in the list by
            // name.
            Assert.Equal(0, cMgr.GetSecuritylevelList(ref aLevel));
            Assert.Equal(0, cMgr.CreateUser(1, 0, "bob", "Bob12345", Array.Find(aLevel, r => r.szName == "Readers").iID));

            // Bob works from his own workspace under "home" but opens the same project P1, so both
            // managers share the project files and each sees the other's checkout marks.
            cBob = TestProject.OpenWorkspace(t.Sub("home"), "WS1");
            Assert.Equal(0, cBob.OpenProject("P1"));
            Assert.Equal(0, cBob.Login("bob", "Bob12345"));
            return cMgr;
        }

        [Fact]
        public void DataCheckedOutByOneUserIsRefusedToAnother()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cBob = null;
                ECProjectDatabaseManager cMgr = SecureProject(t, ref cBob);
                int iD1 = 0;
                uint uiSize = 0;
                byte[] ab = null;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", ATTR, ref iD1));
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                DSUSER.D_UserRow rowAdmin = null;
                Assert.Equal(0, cMgr.GetUserInfo("admin", ref rowAdmin));
                DSCHECKOUT dsCheckout = new DSCHECKOUT();
                // checkout.xml is read directly to show the mark: exactly one row, naming D1 and
                // the admin's user id.
                dsCheckout.ReadXml(Path.Combine(TestProject.ProjectPath(t), "checkout.xml"), System.Data.XmlReadMode.IgnoreSchema);
                DSCHECKOUT.L_CheckoutRow rowMark = (DSCHECKOUT.L_CheckoutRow)Assert.Single(dsCheckout.L_Checkout.Rows);
                Assert.Equal(iD1, rowMark.iProjectdataID);
                Assert.Equal(rowAdmin.iID, rowMark.iUserID);

                // Bob's checkout is refused as already checked out. His checkin, write and cancel
                // fail with the code for a different checkout owner, and the admin's mark survives
                // all of them.
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR, cBob.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                Assert.Equal(ECErrorDefine.ESDB2_CHECKINOUTDIFF_ERR, cBob.CheckinProjectdata(0, iD1, "b", false, new byte[] { 9 }, STORED));
                Assert.Equal(ECErrorDefine.ESDB2_CHECKINOUTDIFF_ERR, cBob.WriteProjectdata(0, iD1, new byte[] { 9 }, "b", ECProjectDatabaseManager.WRITEMODE_NEW));
                Assert.Equal(ECErrorDefine.ESDB2_CHECKINOUTDIFF_ERR, cBob.CheckoutCancel(0, iD1));
                Assert.True(IsCheckedOut(cBob, iD1));

                byte[] ab1 = new byte[] { 5, 6, 7 };
                // After the admin checks in, Bob reads the new bytes and can take the checkout
                // himself; the admin is then refused in turn.
                Assert.Equal(0, cMgr.CheckinProjectdata(0, iD1, "c1", false, ab1, STORED));
                Assert.Equal(ab1, TestProject.Read(cBob, iD1));
                Assert.Equal(0, cBob.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                Assert.Equal(ab1, ab);
                Assert.Equal(ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR, cMgr.CheckoutProjectdata(0, true, iD1, PERFORCE, ref uiSize, ref ab));
                Assert.Equal(0, cBob.CloseProject());
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void ReadNeedsTheReadRightAndCreateTheCreateRight()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cBob = null;
                ECProjectDatabaseManager cMgr = SecureProject(t, ref cBob);
                byte[] ab1 = new byte[] { 1, 2 };
                int iD1 = CreateD1(cMgr, ab1);
                int iD2 = 0;
                // Readers lack the create right, so Bob is refused both create and restore with
                // the same code, while the admin succeeds at each.
                Assert.Equal(ECErrorDefine.ESDB2_DATACREATENOTPERMIT_ERR, cBob.CreateProjectdata(0, "D2", ATTR, ref iD2));
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D2", ATTR, ref iD2));
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iD2, ECDefine.ESPRJ2_TEMPORARYDELETE));
                Assert.Equal(ECErrorDefine.ESDB2_DATACREATENOTPERMIT_ERR, cBob.RestoreProjectdata(iD2));
                Assert.Equal(0, cMgr.RestoreProjectdata(iD2));
                // Before the edit below, Bob may read D1.
                Assert.Equal(ab1, TestProject.Read(cBob, iD1));

                // New data gives every level the rights of the level above it, so the made input
                // takes the read right of "Readers" away in dataprotection.xml.
                DSSECURITYLEVEL.D_SecuritylevelRow[] aLevel = null;
                Assert.Equal(0, cMgr.GetSecuritylevelList(ref aLevel));
                int iReaders = Array.Find(aLevel, r => r.szName == "Readers").iID;
                string szProtection = Path.Combine(TestProject.ProjectPath(t), "dataprotection.xml");
                DSPROJECTDATAPROTECTION ds = new DSPROJECTDATAPROTECTION();
                ds.ReadXml(szProtection, System.Data.XmlReadMode.IgnoreSchema);
                // Exactly one protection row links Readers to D1; clearing its read flag and
                // saving the file is the made input.
                DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowRight = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow)
                    Assert.Single(ds.L_ProjectdataProtection.Select("iSecuritylevelID = " + iReaders + " AND iProjectdataID = " + iD1));
                rowRight.bReadPermission = false;
                ds.WriteXml(szProtection, System.Data.XmlWriteMode.IgnoreSchema);

                uint uiSize = 0;
                byte[] ab = null;
                // A refused read leaves ab null.
                Assert.Equal(ECErrorDefine.ESDB2_DATAREADNOTPERMIT_ERR, cBob.ReadProjectdata(iD1, ref uiSize, ref ab));
                Assert.Null(ab);
                // A checkout is refused for the same missing right and leaves no mark; the admin
                // still reads ab1.
                Assert.Equal(ECErrorDefine.ESDB2_DATAREADNOTPERMIT_ERR, cBob.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                Assert.False(IsCheckedOut(cMgr, iD1));
                Assert.Equal(ab1, TestProject.Read(cMgr, iD1));
                Assert.Equal(0, cBob.CloseProject());
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void AnEnteredSecurityKeyRefusesTheJobs()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                byte[] ab1 = new byte[] { 1 };
                int iD1 = CreateD1(cMgr, ab1);

                // Made input: a key entered in the project. Nothing here can authenticate it
                // (IsSecurityKeyAuthentication is always false), so the jobs are refused.
                DSUSER.D_SecurityKeyRow rowKey = new DSUSER().D_SecurityKey.NewD_SecurityKeyRow();
                rowKey.szKeyCode = "K";
                rowKey.szKeyName = "Key";
                rowKey.szKeyDate = "20260101";
                // The user store is read, given the key and written back, so the key is in the
                // saved store that the jobs below see.
                Assert.Equal(0, cMgr.m_cUserMgr.ReadUserXMLDB());
                Assert.Equal(0, cMgr.m_cUserMgr.SetSecurityKey(rowKey));
                Assert.Equal(0, cMgr.m_cUserMgr.WriteUserXMLDB());

                int iID = 0;
                uint uiSize = 0;
                byte[] ab = null;
                // Create, read and checkout are all refused with the key error; ab stays null and
                // D1 gets no mark.
                Assert.Equal(ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR, cMgr.CreateProjectdata(0, "D2", ATTR, ref iID));
                Assert.Equal(ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR, cMgr.ReadProjectdata(iD1, ref uiSize, ref ab));
                Assert.Equal(ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR, cMgr.CheckoutProjectdata(0, true, iD1, NORMAR, ref uiSize, ref ab));
                Assert.Null(ab);
                Assert.False(IsCheckedOut(cMgr, iD1));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void DeletesStagedInOneBatchRemoveTheStoredHistoryOfEach()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iD1 = CreateD1(cMgr, new byte[] { 1 });
                int iD2 = 0;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D2", ATTR, ref iD2));
                TestProject.CheckIn(cMgr, iD2, "c1", new byte[] { 2 }, STORED);

                // Each call with first argument 1 queues one item, and the call with 2 and id 0
                // completes the queued deletes. The assertions below show the stored history of
                // both items gone.
                Assert.Equal(0, cMgr.DeleteProjectdata(1, iD1, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                Assert.Equal(0, cMgr.DeleteProjectdata(1, iD2, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                Assert.Equal(0, cMgr.DeleteProjectdata(2, 0, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                Assert.Empty(Histories(t, "storedhistory.xml", iD1));
                Assert.Empty(Histories(t, "storedhistory.xml", iD2));
                // TestProject.Stored returns an empty string for these arguments once the batch
                // has run.
                Assert.Equal("", TestProject.Stored(t, "1", "2"));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void AFailedDataprotectionWriteIsReportedAndReleasesTheLocks()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // Security mode is switched on before the items are made, so their deletes and
                // restores change dataprotection.xml.
                Assert.Equal(0, TestProject.SetSecurityMode(cMgr, "Admins", 1000, "admin", "Admin123"));
                int iD1 = CreateD1(cMgr, new byte[] { 1 });
                int iD2 = 0, iD3 = 0;
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D2", ATTR, ref iD2));
                TestProject.CheckIn(cMgr, iD2, "c1", new byte[] { 2 }, STORED);
                Assert.Equal(0, cMgr.CreateProjectdata(0, "D3", ATTR, ref iD3));
                // D3 is scrapped first so that the restore below has protection rows to add back.
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iD3, ECDefine.ESPRJ2_TEMPORARYDELETE));

                // A folder where dataprotection.xml is first written makes every write of it fail.
                string szBlock = Path.Combine(TestProject.ProjectPath(t), "dataprotection.xml" + ECDefine.EXTENSION_TEMPXMLDB);
                Directory.CreateDirectory(szBlock);
                // The restore adds the protection rows that the delete removed and cannot save them.
                Assert.NotEqual(0, cMgr.RestoreProjectdata(iD3));
                // A complete delete also fails while the block stands, as it too has to save
                // dataprotection.xml.
                Assert.NotEqual(0, cMgr.DeleteProjectdata(0, iD1, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                // The block is removed before the next delete, so a success below shows the locks
                // were freed, not that the write now works.
                Directory.Delete(szBlock);
                // The failed delete released its stored history locks, so the next one takes them.
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iD2, ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }
    }
}
