/*
 * Runs export and import round trips through ECProjectDatabaseManager. MakeProject builds a closed
 * project P1 under a temporary folder. Each test exports P1, reads the export's project info back,
 * and imports it under a new name. AssertSameData then opens the copy and compares its data list,
 * latest bodies, plain file, label and first history body with P1's. Cabinet exports are tested
 * whole, split into size-limited parts, and against refused inputs. One-file exports are tested
 * for a round trip and for refusing a cabinet. The asserts expect each manager call to return 0 on
 * success and a nonzero code on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // Export and import of a project: the cabinet form (whole and split) and the one-file form.
    public class ExportImportJobTests
    {
        /// <summary>
        /// The body of D1's second check-in. An imported copy must return it as D1's current
        /// content. The earlier body "first" is reachable only through history.
        /// </summary>
        private const string BODY = "second body";

        // t/home with workspace WS1 (open) and project P1 (closed): data D1 checked in twice,
        // plain data F1.txt with bytes of its own, and label L1.
        private static ECProjectDatabaseManager MakeProject(TempFolder t, bool bSecurityMode)
        {
            ECProjectDatabaseManager cMgr = TestProject.CreateProject(t);
            int iID = 0;
            uint uiSize = 0;
            byte[] abBody = null;
            // iID receives the new data's ID, which the checkout and both check-ins then use. It
            // is later overwritten by F1.txt's ID, which MakeProject does not use.
            Assert.Equal(0, cMgr.CreateProjectdata(0, "D1", 0, ref iID));
            Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iID, 0, ref uiSize, ref abBody));
            // The two check-ins give D1 two history versions. Their bodies are "first" and BODY,
            // and AssertSameData reads version 1 back.
            Assert.Equal(0, cMgr.CheckinProjectdata(0, iID, "c1", true, Encoding.ASCII.GetBytes("first"), 0));
            Assert.Equal(0, cMgr.CheckinProjectdata(0, iID, "c2", false, Encoding.ASCII.GetBytes(BODY), 0));
            Assert.Equal(0, cMgr.CreateProjectdataWithFile("F1.txt", 0, ref iID));
            // These bytes are written straight into the project folder. The import check reads
            // them from the copy's folder, so the export must carry plain files as well as
            // database contents.
            File.WriteAllText(Path.Combine(TestProject.ProjectPath(t), "F1.txt"), "plain bytes");
            int iLabelID = 0;
            Assert.Equal(0, cMgr.CreateLabel("L1", "after c2", ref iLabelID));
            if (bSecurityMode)
            {
                // The manager logs out before the project is closed. AssertSameData then has to
                // log in as admin with "pw" on the imported copy.
                Assert.Equal(0, TestProject.SetSecurityMode(cMgr, "Managers", 100, "admin", "pw"));
                Assert.Equal(0, cMgr.Logout());
            }
            Assert.Equal(0, cMgr.CloseProject());
            return cMgr;
        }

        // Opens an imported project and checks that it holds P1's data, bodies and label.
        // In security mode, admin logs in with P1's password first.
        private static void AssertSameData(ECProjectDatabaseManager cMgr, TempFolder t, string szName, bool bSecurityMode)
        {
            Assert.Equal(0, cMgr.OpenProject(szName));
            if (bSecurityMode)
            {
                // The wrong password must be refused before the right one is accepted. This shows
                // the user's password came across with the import, not just the user name.
                Assert.NotEqual(0, cMgr.Login("admin", "wrong"));
                Assert.Equal(0, cMgr.Login("admin", "pw"));
            }
            DSPROJECTDATA.D_ProjectdataRow[] rows = null;
            bool[] abCheckout = null;
            Assert.Equal(0, cMgr.GetProjectdataList(true, ref rows, ref abCheckout));
            // The names are sorted ordinally so the comparison does not depend on the order the
            // list returns.
            Assert.Equal(new[] { "D1", "F1.txt" }, rows.Select(r => r.szName).OrderBy(s => s, StringComparer.Ordinal));
            Assert.DoesNotContain(true, abCheckout);
            Assert.Equal(BODY, Encoding.ASCII.GetString(TestProject.Read(cMgr, rows.First(r => r.szName == "D1").iID)));
            Assert.Equal("plain bytes", File.ReadAllText(Path.Combine(t.Sub("home"), "WS1", szName, "F1.txt")));
            DSLABEL.D_LabelRow[] rowLabels = null;
            Assert.Equal(0, cMgr.GetLabelList(0, ref rowLabels));
            Assert.Equal(new[] { "L1" }, rowLabels.Select(r => r.szName));
            // The first check-in's body, kept in the stored history (_storedhdb).
            uint uiSize = 0;
            byte[] abBody = null;
            Assert.Equal(0, cMgr.ReadProjectdataAtHistory(0, rowLabels[0].iID, 1, ref uiSize, ref abBody));
            // Only the first uiSize bytes of abBody hold the body, so the comparison is limited to
            // them.
            Assert.Equal("first", Encoding.ASCII.GetString(abBody, 0, (int)uiSize));
        }

        [Fact]
        public void ExportToACabinetAndImportMakesTheSameProjectWithItsUsers()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = MakeProject(t, true);
                string szFile = t.Sub("p1.cab");
                // The project is exported by name with mode 3 and no split size (0). The overwrite
                // flag is false, and no file exists yet at that path.
                Assert.Equal(0, cMgr.ExportProject(szFile, "P1", 3, false, 0));
                // After the export the folder holds only the cabinet itself, with no leftover work
                // files beside it.
                Assert.Equal(new[] { szFile }, Directory.GetFiles(t.Path));
                Assert.Equal((byte)'M', File.ReadAllBytes(szFile)[0]);

                DSPROJECT.D_ProjectRow row = null;
                Assert.Equal(0, cMgr.GetImportProjectInfo(szFile, ref row));
                Assert.Equal("P1", row.szName);
                // The project info is read from the export without importing it. bUserManage is
                // true because MakeProject turned security mode on.
                Assert.True(row.bUserManage);

                Assert.Equal(0, cMgr.ImportProject(szFile, "P1copy"));
                DSPROJECT.D_ProjectRow rowCopy = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P1copy", ref rowCopy));
                Assert.True(rowCopy.bUserManage);
                AssertSameData(cMgr, t, "P1copy", true);
                DSUSER.D_UserRow[] rowUsers = null;
                Assert.Equal(0, cMgr.GetUserList(ref rowUsers));
                // Exactly one user, admin, travels with the imported copy.
                Assert.Equal(new[] { "admin" }, rowUsers.Select(r => r.szName));
            }
        }

        [Fact]
        public void SplitExportByIdWritesPartsThatImportJoins()
        {
            using (TempFolder t = new TempFolder())
            {
                // The manager returned by MakeProject is not used here. A manager from
                // OpenWorkspace supplies P1's row, whose iID drives the export by ID.
                MakeProject(t, false);
                ECProjectDatabaseManager cMgr = TestProject.OpenWorkspace(t.Sub("home"), "WS1");
                DSPROJECT.D_ProjectRow row = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P1", ref row));

                // History mode 0 drops labels and stored history from the export.
                string szFile = t.Sub("p1.cab");
                // A split size above the accepted limit is refused, and the next assert confirms
                // that no part was written.
                Assert.Equal(ECErrorDefine.ESDB2_TOOLARGESPLITSIZE_ERR, cMgr.ExportProject(szFile, row.iID, 0, false, 1047527425u));
                Assert.Empty(Directory.GetFiles(t.Path));
                // A 1000-byte split size forces at least two parts. The first part keeps the given
                // name, and the rest add ".002", ".003" and so on. For example, at i = 1 the part
                // must be "p1.cab.002". The ordinal sort puts "p1.cab" first, because it is a
                // prefix of every other part's name.
                Assert.Equal(0, cMgr.ExportProject(szFile, row.iID, 0, false, 1000));
                string[] aszParts = Directory.GetFiles(t.Path).OrderBy(s => s, StringComparer.Ordinal).ToArray();
                Assert.True(aszParts.Length >= 2);
                Assert.Equal(szFile, aszParts[0]);
                for (int i = 1; i < aszParts.Length; i++)
                {
                    Assert.Equal(szFile + "." + (i + 1).ToString("D3"), aszParts[i]);
                }
                Assert.All(aszParts, s => Assert.True(new FileInfo(s).Length <= 1000));

                // Importing by the first part's name must join all the parts into one project.
                Assert.Equal(0, cMgr.ImportProject(szFile, "P1split"));
                Assert.Equal(0, cMgr.OpenProject("P1split"));
                DSLABEL.D_LabelRow[] rowLabels = null;
                Assert.Equal(0, cMgr.GetLabelList(0, ref rowLabels));
                Assert.Empty(rowLabels);
                DSPROJECTDATA.D_ProjectdataRow rowData = null;
                bool bCheckout = false;
                Assert.Equal(0, cMgr.GetProjectdataInfo("D1", 0, ref rowData, ref bCheckout));
                // D1's latest body survives even though mode 0 dropped the labels and stored
                // history.
                Assert.Equal(BODY, Encoding.ASCII.GetString(TestProject.Read(cMgr, rowData.iID)));
                Assert.Equal(0, cMgr.CloseProject());

                // A missing part stops the import before a project is made.
                File.Delete(aszParts[aszParts.Length - 1]);
                Assert.Equal(ECErrorDefine.ESDB2_NOTEXISTALLSPLITIMPORTFILES_ERR, cMgr.ImportProject(szFile, "P1lost"));
                // The refused import leaves no project folder behind.
                Assert.False(Directory.Exists(Path.Combine(t.Sub("home"), "WS1", "P1lost")));
            }
        }

        [Fact]
        public void ExportAndImportRefuseMistakes()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = MakeProject(t, false);
                string szFile = t.Sub("p1.cab");
                File.WriteAllText(szFile, "keep");
                // The target file already exists and the overwrite flag is false, so the export is
                // refused and the file's contents stay untouched.
                Assert.Equal(ECErrorDefine.ESDB2_FILEEXIST_ERR, cMgr.ExportProject(szFile, "P1", 3, false, 0));
                Assert.Equal("keep", File.ReadAllText(szFile));
                // Mode 2 is refused with ESDB2_MODEWRONG_ERR even when overwrite is allowed. The
                // file is still "keep" afterwards, so the mode is checked before anything is
                // written.
                Assert.Equal(ECErrorDefine.ESDB2_MODEWRONG_ERR, cMgr.ExportProject(szFile, "P1", 2, true, 0));
                Assert.Equal("keep", File.ReadAllText(szFile));
                // With overwrite allowed and mode 3, the existing file is replaced.
                Assert.Equal(0, cMgr.ExportProject(szFile, "P1", 3, true, 0));
                Assert.NotEqual("keep", File.ReadAllText(szFile));
                Directory.CreateDirectory(t.Sub("dir.cab"));
                // A folder at the target path is refused even when overwrite is allowed.
                Assert.Equal(ECErrorDefine.ESDB2_FOLDEREXIST_ERR, cMgr.ExportProject(t.Sub("dir.cab"), "P1", 3, true, 0));

                DSPROJECT.D_ProjectRow row = null;
                string szMissing = t.Sub("none.cab");
                // A missing cabinet gives an ECEnumDefine error code here, not an ECErrorDefine
                // one. Neither call creates P2, and row stays null.
                Assert.Equal((int)ECEnumDefine.Error.eIF_ImportFileNotExistError, cMgr.GetImportProjectInfo(szMissing, ref row));
                Assert.Equal((int)ECEnumDefine.Error.eIF_ImportFileNotExistError, cMgr.ImportProject(szMissing, "P2"));
                Assert.Null(row);
                Assert.NotEqual(0, cMgr.GetProjectInfo("P2", ref row));
            }
        }

        [Fact]
        public void OneFileExportAndImportMakesTheSameProject()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = MakeProject(t, false);
                DSPROJECT.D_ProjectRow row = null;
                Assert.Equal(0, cMgr.GetProjectInfo("P1", ref row));
                string szFile = t.Sub("p1.one");
                Assert.Equal(0, cMgr.ExportOneFileFormatProject(szFile, "P1", 3, false));
                // The second export targets the same path by ID with overwrite allowed. The folder
                // still holds just that one file afterwards.
                Assert.Equal(0, cMgr.ExportOneFileFormatProject(szFile, row.iID, 3, true));
                Assert.Equal(new[] { szFile }, Directory.GetFiles(t.Path));
                // The one-file form is recognised by its first four bytes, which differ from the
                // cabinet's leading 'M' tested above.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(szFile).Take(4));

                row = null;
                Assert.Equal(0, cMgr.GetImportOneFileFormatProjectInfo(szFile, ref row));
                Assert.Equal("P1", row.szName);
                Assert.Equal(0, cMgr.ImportOneFileFormatProject(szFile, "P1one"));
                AssertSameData(cMgr, t, "P1one", false);
            }
        }

        [Fact]
        public void OneFileImportRefusesAFileThatIsNotSuchAnExport()
        {
            using (TempFolder t = new TempFolder())
            {
                ECProjectDatabaseManager cMgr = MakeProject(t, false);
                string szCab = t.Sub("p1.cab");
                Assert.Equal(0, cMgr.ExportProject(szCab, "P1", 3, false, 0));
                DSPROJECT.D_ProjectRow row = null;
                // A cabinet export given to the one-file reader is refused, both when reading its
                // info and when importing it.
                Assert.Equal(ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR, cMgr.GetImportOneFileFormatProjectInfo(szCab, ref row));
                Assert.Equal(ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR, cMgr.ImportOneFileFormatProject(szCab, "P2"));
                // For the one-file import, a missing file gives the ECErrorDefine code. The
                // cabinet import returns an ECEnumDefine code for the same case.
                Assert.Equal(ECErrorDefine.ESDB2_IMPORTFILENOTEXIST_ERR, cMgr.ImportOneFileFormatProject(t.Sub("none.one"), "P2"));
                Assert.Null(row);
                Assert.NotEqual(0, cMgr.GetProjectInfo("P2", ref row));
                // None of the refused imports leaves a P2 folder in the workspace.
                Assert.False(Directory.Exists(Path.Combine(t.Sub("home"), "WS1", "P2")));
            }
        }
    }
}
