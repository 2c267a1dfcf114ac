/*
 * Exercises labels and stored histories through ECProjectDatabaseManager. Each test works on a
 * fresh project in a temporary folder that is disposed when the test ends. The helpers wrap
 * manager calls and assert a zero return, so a failing setup step stops the test at that step. A
 * typical test checks data in several times so histories 1..n exist, ties some of them to labels,
 * runs one job, and then checks both the return codes and the XML files on disk. Every test ends
 * by asserting that CloseProject returns 0, which shows the job left the project in a state that
 * can be closed.
 */
using System;
using System.IO;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // History and label jobs end to end, on a project whose data was written several times.
    // Stored history i holds the body {i,i,i}.
    public class LabelHistoryJobTests
    {
        /// <summary>
        /// Every check-in in these tests uses this write mode. These are the check-ins the tests
        /// expect to find afterwards as stored histories.
        /// </summary>
        private const int STORED = ECProjectDatabaseManager.WRITEMODE_STORED;

        // Creates the data and checks it out and in iWrites times.
        private static int WriteData(ECProjectDatabaseManager cMgr, string szName, int iWrites)
        {
            // The ref ID is filled in by CreateProjectdata. It starts at 0 so a failed call cannot
            // leave a stale value.
            int iID = 0;
            Assert.Equal(0, cMgr.CreateProjectdata(0, szName, 0, ref iID));
            // The loop starts at 1, so check-in i carries comment "v"+i and Body(i). For example,
            // iWrites = 3 in a fresh project gives histories 1, 2 and 3 and a current body of
            // {3,3,3}.
            for (int i = 1; i <= iWrites; i++)
            {
                TestProject.CheckIn(cMgr, iID, "v" + i, Body(i), STORED);
            }
            return iID;
        }

        /// <summary>
        /// The byte cast wraps any value above 255. The tests only pass 1 to 4.
        /// </summary>
        private static byte[] Body(int i)
        {
            return new byte[] { (byte)i, (byte)i, (byte)i };
        }

        /// <summary>
        /// Creates a label with an empty comment and then ties each given history to it in order.
        /// Passing no IDs gives an empty label. Any refused tie fails the test here instead of
        /// later.
        /// </summary>
        private static int Label(ECProjectDatabaseManager cMgr, string szName, params int[] iHistoryID)
        {
            int iLabelID = 0;
            Assert.Equal(0, cMgr.CreateLabel(szName, "", ref iLabelID));
            foreach (int iID in iHistoryID)
            {
                Assert.Equal(0, cMgr.AppendHistoryToLabel(0, iID, iLabelID));
            }
            return iLabelID;
        }

        /// <summary>
        /// Resets ucBody to null first. If a read fails and does not assign the body, the caller
        /// then sees null instead of the body from the previous read. The returned size is
        /// discarded; only the return code and the body are checked.
        /// </summary>
        private static int ReadAt(ECProjectDatabaseManager cMgr, int iLabelID, int iHistoryID, ref byte[] ucBody)
        {
            uint uiSize = 0;
            ucBody = null;
            return cMgr.ReadProjectdataAtHistory(0, iLabelID, iHistoryID, ref uiSize, ref ucBody);
        }

        /// <summary>
        /// Reads the labels in sort mode 0 and keeps only their IDs. This lets a test compare the
        /// whole label set with one array.
        /// </summary>
        private static int[] LabelIDs(ECProjectDatabaseManager cMgr)
        {
            DSLABEL.D_LabelRow[] rowLabel = null;
            Assert.Equal(0, cMgr.GetLabelList(0, ref rowLabel));
            return Array.ConvertAll(rowLabel, r => r.iID);
        }

        [Fact]
        public void CreateLabelThenListGetAndSetIt()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                WriteData(cMgr, "a.dat", 2);
                int iLabelID = 0;
                Assert.Equal(0, cMgr.CreateLabel("L1", "first", ref iLabelID));
                // Label creation is written through to label.xml at once, before the project is
                // closed.
                Assert.Contains("L1", File.ReadAllText(Path.Combine(TestProject.ProjectPath(t), "label.xml")));

                DSLABEL.D_LabelRow[] rowLabel = null;
                // Tries every sort mode from NONE to DESCC. With one label, every order gives the
                // same single ID, so this checks that each mode is accepted, not how it orders.
                for (int iSortMode = ECDefine.ESPRJ2_LABELSORT_NONE; iSortMode <= ECDefine.ESPRJ2_LABELSORT_DESCC; iSortMode++)
                {
                    Assert.Equal(0, cMgr.GetLabelList(iSortMode, ref rowLabel));
                    Assert.Equal(new[] { iLabelID }, Array.ConvertAll(rowLabel, r => r.iID));
                }
                DSLABEL.D_LabelRow rowInfo = null;
                Assert.Equal(0, cMgr.GetLabelInfo(iLabelID, ref rowInfo));
                Assert.Equal("L1", rowInfo.szName);
                Assert.Equal("first", rowInfo.szComment);

                // A detached row from a new DSLABEL is used only to carry the new name and comment
                // into SetLabelInfo.
                DSLABEL.D_LabelRow rowSet = new DSLABEL().D_Label.NewD_LabelRow();
                rowSet.szName = "L1b";
                rowSet.szComment = "second";
                // The read-back below shows that standard mode replaces both the name and the
                // comment.
                Assert.Equal(0, cMgr.SetLabelInfo(iLabelID, ECDefine.ESPRJ2_SETLABELMODE_STANDARD, rowSet));
                Assert.Equal(0, cMgr.GetLabelInfo(iLabelID, ref rowInfo));
                Assert.Equal("L1b", rowInfo.szName);
                Assert.Equal("second", rowInfo.szComment);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void LabelLookupsRefuseAnUnknownIDAndASetModeOutOfRange()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // The label holds no histories; only its lookups are tested.
                int iLabelID = Label(cMgr, "L1");
                DSLABEL.D_LabelRow rowInfo = null;
                DSLABEL.D_LabelRow rowSet = new DSLABEL().D_Label.NewD_LabelRow();
                rowSet.szName = "X";
                // In a fresh project, iLabelID + 1 is an ID that has not been issued yet.
                Assert.Equal(ECErrorDefine.ESDB2_LABELNOTEXIST_ERR, cMgr.GetLabelInfo(iLabelID + 1, ref rowInfo));
                Assert.Equal(ECErrorDefine.ESDB2_LABELNOTEXIST_ERR, cMgr.SetLabelInfo(iLabelID + 1, 0, rowSet));
                // The modes -1 and ESPRJ2_SETLABELMODE_All + 1 sit just outside the valid range on
                // either side. Both are refused as invalid arguments.
                Assert.Equal(ECErrorCodeDefinition.ERR_CODE_ARG_INVALID, cMgr.SetLabelInfo(iLabelID, -1, rowSet));
                Assert.Equal(ECErrorCodeDefinition.ERR_CODE_ARG_INVALID, cMgr.SetLabelInfo(iLabelID, ECDefine.ESPRJ2_SETLABELMODE_All + 1, rowSet));
                // The name is unchanged, so none of the refused calls wrote anything.
                Assert.Equal(0, cMgr.GetLabelInfo(iLabelID, ref rowInfo));
                Assert.Equal("L1", rowInfo.szName);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void TieDataAndHistoriesToALabelAndListThem()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // Three check-ins give histories 1, 2 and 3. L1 ties all three, then the data
                // itself, and history 2 is untied again.
                int iDataID = WriteData(cMgr, "a.dat", 3);
                int iLabelID = Label(cMgr, "L1", 1, 2, 3);
                Assert.Equal(0, cMgr.AppendProjectdataToLabel(0, iDataID, iLabelID));
                Assert.Equal(0, cMgr.RemoveHistoryFromLabel(0, 2, iLabelID));

                int[] iHistoryID = null;
                int[] iProjectdataID = null;
                Assert.Equal(0, cMgr.GetHistoryIDListRelatedLabel(iLabelID, ref iHistoryID));
                // Only the ties left after the removal are listed.
                Assert.Equal(new[] { 1, 3 }, iHistoryID);
                Assert.Equal(0, cMgr.GetProjectdataIDListRelatedLabel(iLabelID, ref iProjectdataID));
                Assert.Equal(new[] { iDataID }, iProjectdataID);
                // The combined call returns the same two lists that the separate calls returned.
                Assert.Equal(0, cMgr.GetProjectdataIDListHistoryIDListRelatedLabel(iLabelID, ref iProjectdataID, ref iHistoryID));
                Assert.Equal(new[] { iDataID }, iProjectdataID);
                Assert.Equal(new[] { 1, 3 }, iHistoryID);

                // The same tie twice, an untied history and an unknown label are refused.
                Assert.Equal(ECErrorDefine.ESDB2_LINKLABELHISTORYEXIST_ERR, cMgr.AppendHistoryToLabel(0, 1, iLabelID));
                // Tying the same data a second time is refused with the same error as a repeated
                // history tie.
                Assert.Equal(ECErrorDefine.ESDB2_LINKLABELHISTORYEXIST_ERR, cMgr.AppendProjectdataToLabel(0, iDataID, iLabelID));
                // History 2 was untied above, so removing it again reports that the tie does not
                // exist.
                Assert.Equal(ECErrorDefine.ESDB2_LINKLABELHISTORYNOTEXIST_ERR, cMgr.RemoveHistoryFromLabel(0, 2, iLabelID));
                // The unknown label is reported even though history 2 itself exists.
                Assert.Equal(ECErrorDefine.ESDB2_LABELNOTEXIST_ERR, cMgr.AppendHistoryToLabel(0, 2, iLabelID + 1));
                // The refused calls left the tie list unchanged.
                Assert.Equal(0, cMgr.GetHistoryIDListRelatedLabel(iLabelID, ref iHistoryID));
                Assert.Equal(new[] { 1, 3 }, iHistoryID);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void ReadDataAsItWasAtAHistoryAfterItWasWrittenAgain()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // Two check-ins give histories 1 and 2, and L1 holds history 1. The third
                // check-in, with a four-byte body, creates history 3.
                int iDataID = WriteData(cMgr, "a.dat", 2);
                int iLabelID = Label(cMgr, "L1", 1);
                TestProject.CheckIn(cMgr, iDataID, "v3", new byte[] { 9, 9, 9, 9 }, STORED);

                byte[] ucBody = null;
                // Reading at history 1 returns {1,1,1} even though the data's current body is now
                // {9,9,9,9}.
                Assert.Equal(0, ReadAt(cMgr, iLabelID, 1, ref ucBody));
                Assert.Equal(Body(1), ucBody);
                // History 3 is not tied to L1, yet the read succeeds. The label must exist but
                // need not hold the history.
                Assert.Equal(0, ReadAt(cMgr, iLabelID, 3, ref ucBody));
                Assert.Equal(new byte[] { 9, 9, 9, 9 }, ucBody);

                // An unknown label fails the read even though history 1 exists.
                Assert.Equal(ECErrorDefine.ESDB2_LABELNOTEXIST_ERR, ReadAt(cMgr, iLabelID + 1, 1, ref ucBody));
                // History 4 was never written, so it is reported as missing.
                Assert.Equal(ECErrorDefine.ESDB2_STOREDHISTORYNOTEXIST_ERR, ReadAt(cMgr, iLabelID, 4, ref ucBody));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void RestoreBringsBackDeletedDataTiedToTheLabel()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // Each item is checked in once, so a.dat gets history 1 and b.dat gets history 2.
                // Only a.dat and its history are tied to L1.
                int iTiedID = WriteData(cMgr, "a.dat", 1);
                int iFreeID = WriteData(cMgr, "b.dat", 1);
                int iLabelID = Label(cMgr, "L1", 1);
                Assert.Equal(0, cMgr.AppendProjectdataToLabel(0, iTiedID, iLabelID));
                // Delete mode 1 only scraps data a label holds; other data goes for good.
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iTiedID, 1));
                Assert.Equal(0, cMgr.DeleteProjectdata(0, iFreeID, 1));

                DSPROJECTDATA.D_ProjectdataRow[] rowData = null;
                bool[] bCheckout = null;
                // Only the tied item is still listed, marked with the scrap flag. The untied item
                // is gone entirely.
                Assert.Equal(0, cMgr.GetProjectdataList(false, ref rowData, ref bCheckout));
                Assert.Equal(new[] { iTiedID }, Array.ConvertAll(rowData, r => r.iID));
                Assert.True(rowData[0].bScrapFlag);

                // Restore clears the scrap flag, and the change is checked in projectdatalist.xml
                // on disk, not only in memory.
                Assert.Equal(0, cMgr.RestoreProjectdataRelatedLabel(iLabelID));
                DSPROJECTDATA dsOnDisk = new DSPROJECTDATA();
                dsOnDisk.ReadXml(Path.Combine(TestProject.ProjectPath(t), "projectdatalist.xml"));
                Assert.Single(dsOnDisk.D_Projectdata.Rows);
                Assert.False(((DSPROJECTDATA.D_ProjectdataRow)dsOnDisk.D_Projectdata.Rows[0]).bScrapFlag);
                // The deleted data lost its current history; its body stays in the label's history.
                byte[] ucBody = null;
                Assert.Equal(0, ReadAt(cMgr, iLabelID, 1, ref ucBody));
                Assert.Equal(Body(1), ucBody);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void DeleteTheHistoriesOfALabelThenTheLabel()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                WriteData(cMgr, "a.dat", 3);
                int iLabel1 = Label(cMgr, "L1", 1, 2);
                int iLabel2 = Label(cMgr, "L2", 2);
                // The expected list names the stored entries still present, here all three
                // histories.
                Assert.Equal("1,2,3", TestProject.Stored(t, "1", "2", "3"));

                // History 1 was kept only for L1; L2 still holds history 2.
                Assert.Equal(0, cMgr.DeleteHistoryRelatedLabel(iLabel1));
                int[] iHistoryID = null;
                // L1 survives the history deletion, but it now holds no histories.
                Assert.Equal(0, cMgr.GetHistoryIDListRelatedLabel(iLabel1, ref iHistoryID));
                Assert.Empty(iHistoryID);
                // History 2 stays because L2 holds it. History 3 stays because it belongs to no
                // label, so the job only touches histories tied to L1.
                Assert.Equal("2,3", TestProject.Stored(t, "1", "2", "3"));
                byte[] ucBody = null;
                // The read fails because the stored history is gone, not because the label is
                // missing.
                Assert.Equal(ECErrorDefine.ESDB2_STOREDHISTORYNOTEXIST_ERR, ReadAt(cMgr, iLabel1, 1, ref ucBody));
                Assert.Equal(0, ReadAt(cMgr, iLabel2, 2, ref ucBody));
                Assert.Equal(Body(2), ucBody);

                // Deleting L2 removes the label together with its ties, while history 2 itself is
                // not checked here.
                Assert.Equal(0, cMgr.DeleteLabel(iLabel2));
                Assert.Equal(new[] { iLabel1 }, LabelIDs(cMgr));
                Assert.Equal(0, cMgr.GetHistoryIDListRelatedLabel(iLabel2, ref iHistoryID));
                Assert.Empty(iHistoryID);
                // A second delete of the same label is refused.
                Assert.Equal(ECErrorDefine.ESDB2_LABELNOTEXIST_ERR, cMgr.DeleteLabel(iLabel2));
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void DeleteAllHistoryInEachModeKeepsTheLatestBodies()
        {
            // Runs every mode from HISTORY_DELETE_INITIAL to HISTORY_DELETE_CURRENT. Each mode
            // gets its own fresh folder, so one mode's result cannot affect the next.
            for (int iMode = CModelDefine.HISTORY_DELETE_INITIAL; iMode <= CModelDefine.HISTORY_DELETE_CURRENT; iMode++)
            {
                using (TempFolder t = new TempFolder())
                {
                    ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                    // Histories 1, 2 and 3 exist. L1 holds history 1, and L2, the later label,
                    // holds history 2.
                    int iDataID = WriteData(cMgr, "a.dat", 3);
                    Label(cMgr, "L1", 1);
                    int iLabel2 = Label(cMgr, "L2", 2);
                    Assert.Equal(0, cMgr.DeleteAllHistory(iMode));

                    DSHISTORY dsStored = new DSHISTORY();
                    // storedhistory.xml is read straight from disk to check what the job saved.
                    dsStored.ReadXml(Path.Combine(TestProject.ProjectPath(t), "storedhistory.xml"));
                    byte[] ucBody = null;
                    if (CModelDefine.HISTORY_DELETE_INITIAL == iMode)
                    {
                        // Back to the initial state: no label, no stored history.
                        Assert.Empty(LabelIDs(cMgr));
                        Assert.Empty(dsStored.D_History.Rows);
                        // The _storedhdb file itself is removed, not just emptied.
                        Assert.False(File.Exists(Path.Combine(TestProject.ProjectPath(t), "_storedhdb")));
                    }
                    else
                    {
                        // Only the latest label and the history it holds stay.
                        Assert.Equal(new[] { iLabel2 }, LabelIDs(cMgr));
                        Assert.Single(dsStored.D_History.Rows);
                        // Of the three stored entries, only history 2 remains.
                        Assert.Equal("2", TestProject.Stored(t, "1", "2", "3"));
                        Assert.Equal(0, ReadAt(cMgr, iLabel2, 2, ref ucBody));
                        Assert.Equal(Body(2), ucBody);
                    }
                    // In every mode, the current body {3,3,3} of the data still reads.
                    Assert.Equal(Body(3), TestProject.Read(cMgr, iDataID));

                    // DELETEMODE_EXCEPTLABELREGIST is not a valid mode for this job and is
                    // refused.
                    Assert.Equal(ECErrorCodeDefinition.ERR_CODE_ARG_INVALID, cMgr.DeleteAllHistory(ECDefine.DELETEMODE_EXCEPTLABELREGIST));
                    Assert.Equal(0, cMgr.CloseProject());
                }
            }
        }

        [Fact]
        public void CleanIDsCloseTheGapsKeepingTiesAndBodies()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                // Four check-ins give histories 1 to 4. L1 and L2 are empty, and L3 holds
                // histories 2 and 4 plus the data. Deleting L1 and L2 leaves a single label whose
                // ID is 3.
                int iDataID = WriteData(cMgr, "a.dat", 4);
                int iLabel1 = Label(cMgr, "L1");
                int iLabel2 = Label(cMgr, "L2");
                int iLabel3 = Label(cMgr, "L3", 2, 4);
                Assert.Equal(0, cMgr.AppendProjectdataToLabel(0, iDataID, iLabel3));
                Assert.Equal(0, cMgr.DeleteLabel(iLabel1));
                Assert.Equal(0, cMgr.DeleteLabel(iLabel2));

                // Renumbering turns label 3 into 1, and the checks below show its data and history
                // ties moved with it.
                Assert.Equal(0, cMgr.CleanLabelID());
                Assert.Equal(new[] { 1 }, LabelIDs(cMgr));
                int[] iProjectdataID = null;
                int[] iHistoryID = null;
                Assert.Equal(0, cMgr.GetProjectdataIDListHistoryIDListRelatedLabel(1, ref iProjectdataID, ref iHistoryID));
                Assert.Equal(new[] { iDataID }, iProjectdataID);
                Assert.Equal(new[] { 2, 4 }, iHistoryID);

                // Histories 1 and 3, held by no label, go; 2 and 4 become 1 and 2.
                Assert.Equal(0, cMgr.CleanStoredHistoryID());
                Assert.Equal(0, cMgr.GetHistoryIDListRelatedLabel(1, ref iHistoryID));
                Assert.Equal(new[] { 1, 2 }, iHistoryID);
                Assert.Equal("1,2", TestProject.Stored(t, "1", "2", "3", "4"));
                byte[] ucBody = null;
                // The new history 1 holds the body of the old history 2.
                Assert.Equal(0, ReadAt(cMgr, 1, 1, ref ucBody));
                Assert.Equal(Body(2), ucBody);
                Assert.Equal(0, ReadAt(cMgr, 1, 2, ref ucBody));
                Assert.Equal(Body(4), ucBody);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void CleanIDsWriteNothingWhenNothingNeedsItAndRefuseWhileCheckedOut()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iDataID = WriteData(cMgr, "a.dat", 2);
                Label(cMgr, "L1", 1);
                Label(cMgr, "L2", 2);
                // These four files are the ones the two cleanup jobs would rewrite.
                string[] szFiles = { "label.xml", "labellink.xml", "storedhistory.xml", "_storedhdb" };
                // Each file gets an old fixed write time. Any rewrite would replace it with the
                // current time.
                DateTime dtOld = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                foreach (string szName in szFiles)
                {
                    File.SetLastWriteTimeUtc(Path.Combine(TestProject.ProjectPath(t), szName), dtOld);
                }
                // Labels 1 and 2 and histories 1 and 2 leave no gaps, and every history is held by
                // a label. Both cleanups therefore succeed without rewriting any file.
                Assert.Equal(0, cMgr.CleanLabelID());
                Assert.Equal(0, cMgr.CleanStoredHistoryID());
                foreach (string szName in szFiles)
                {
                    Assert.Equal(dtOld, File.GetLastWriteTimeUtc(Path.Combine(TestProject.ProjectPath(t), szName)));
                }

                uint uiSize = 0;
                byte[] ucBody = null;
                // With the data checked out, both cleanups are refused.
                Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iDataID, ECProjectDatabaseManager.CHECKOUTMODE_PERFORCE, ref uiSize, ref ucBody));
                Assert.Equal(ECErrorDefine.ESDB2_CHECKOUTPROJECTDATAEXIST_ERR, cMgr.CleanLabelID());
                Assert.Equal(ECErrorDefine.ESDB2_CHECKOUTPROJECTDATAEXIST_ERR, cMgr.CleanStoredHistoryID());
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void UserManagedLabelKeepsTheProtectionAndLevelsOfItsMoment()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                WriteData(cMgr, "a.dat", 2);
                // Switches the project to user-managed security. From then on, each new label
                // stores protection and security-level snapshots named by its ID.
                Assert.Equal(0, TestProject.SetSecurityMode(cMgr, "Admins", 1, "admin", "Passw0rd"));

                int iLabel1 = Label(cMgr, "L1", 1);
                int iLabel2 = Label(cMgr, "L2", 2);
                // Each label has its own pair of snapshot files.
                Assert.Equal("1_dataprotection.xml,1_securitylevel.xml,2_dataprotection.xml,2_securitylevel.xml",
                    TestProject.Stored(t, "1_dataprotection.xml", "1_securitylevel.xml", "2_dataprotection.xml", "2_securitylevel.xml"));
                byte[] ucBody = null;
                // Reading through a label still returns the body of that moment.
                Assert.Equal(0, ReadAt(cMgr, iLabel1, 1, ref ucBody));
                Assert.Equal(Body(1), ucBody);

                // Deleting L1 drops its snapshot; renumbering L2 to 1 moves its snapshot along.
                Assert.Equal(0, cMgr.DeleteLabel(iLabel1));
                Assert.Equal("2_dataprotection.xml,2_securitylevel.xml",
                    TestProject.Stored(t, "1_dataprotection.xml", "1_securitylevel.xml", "2_dataprotection.xml", "2_securitylevel.xml"));
                Assert.Equal(0, cMgr.CleanLabelID());
                Assert.Equal("1_dataprotection.xml,1_securitylevel.xml",
                    TestProject.Stored(t, "1_dataprotection.xml", "1_securitylevel.xml", "2_dataprotection.xml", "2_securitylevel.xml"));
                // After renumbering, label 1 still reads history 2.
                Assert.Equal(0, ReadAt(cMgr, 1, 2, ref ucBody));
                Assert.Equal(Body(2), ucBody);
                Assert.Equal(0, cMgr.CloseProject());
            }
        }

        [Fact]
        public void AFailedReadOrWriteIsReportedAndReleasesTheLocks()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
                int iDataID = WriteData(cMgr, "a.dat", 2);
                int iLabelID = Label(cMgr, "L1", 2);

                // A first batch call that cannot read labellink.xml leaves no batch open.
                string szLink = Path.Combine(TestProject.ProjectPath(t), "labellink.xml");
                string szText = File.ReadAllText(szLink);
                // Replaces labellink.xml with text that cannot be parsed as XML, so the first
                // batch call fails on reading it.
                File.WriteAllText(szLink, "<broken");
                Assert.NotEqual(0, cMgr.AppendProjectdataToLabel(1, iDataID, iLabelID));
                File.WriteAllText(szLink, szText);
                // The same tie succeeds as a normal call once the file is restored. This shows the
                // failed call left no batch or lock in place.
                Assert.Equal(0, cMgr.AppendProjectdataToLabel(0, iDataID, iLabelID));

                // History 1 is held by no label; a folder where storedhistory.xml is first written
                // makes the cleanup's write fail.
                Directory.CreateDirectory(Path.Combine(TestProject.ProjectPath(t), "storedhistory.xml" + ECDefine.EXTENSION_TEMPXMLDB));
                Assert.NotEqual(0, cMgr.CleanStoredHistoryID());
                // Closing succeeds after the failed cleanup, so its locks were released.
                Assert.Equal(0, cMgr.CloseProject());
            }
        }
    }
}
