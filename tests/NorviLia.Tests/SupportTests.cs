/*
 * Exercises the shared support classes one round trip at a time, each fact in its own TempFolder.
 * The facts cover a lock file taken and released by two holders, and an XML database read that
 * picks up another writer but keeps in-memory edits while the file is unchanged. They also cover a
 * user database written in a non-XML form and read back, a compound-file stream written, sized,
 * read and removed, a folder packed into a cabinet and unpacked, and a file split into numbered
 * parts and joined again.
 */
using System.IO;
using System.Linq;
using NorviLia;
using StructuredUtil;
using Xunit;

namespace NorviLia.Tests
{
    // Every job goes through these: locks, XML databases, compound files, cabinets and split files.
    public class SupportTests
    {
        [Fact]
        public void HeldLockRefusesASecondHolderUntilClosed()
        {
            using (TempFolder t = new TempFolder())
            {
                ECDupFileSupport cFirst = new ECDupFileSupport();
                ECDupFileSupport cSecond = new ECDupFileSupport();
                // Both instances use the same folder and file name, so the lock lives on disk
                // rather than in either object: the second instance sees it held and cannot take
                // it until the first closes it.
                Assert.True(cFirst.OpenDupFile(t.Path, "user.xmldup"));
                Assert.True(cSecond.IsOpenDupFile(t.Path, "user.xmldup"));
                Assert.False(cSecond.OpenDupFile(t.Path, "user.xmldup"));

                Assert.True(cFirst.CloseDupFile(t.Path, "user.xmldup"));
                Assert.True(cSecond.OpenDupFile(t.Path, "user.xmldup"));
                // Released so that no lock file is left when the folder is removed.
                cSecond.CloseDupFile(t.Path, "user.xmldup");
            }
        }

        [Fact]
        public void ReadSeesAnotherWriterAndKeepsCacheWhenUnchanged()
        {
            using (TempFolder t = new TempFolder())
            {
                string szPath = t.Sub("workspacelist.xml");
                // An empty file is read as success with zero rows.
                File.WriteAllText(szPath, "");
                ECXMLDBSupport cReader = new ECXMLDBSupport();
                DSWORKSPACE dsRead = new DSWORKSPACE();
                Assert.Equal(0, cReader.ReadXMLDB(szPath, dsRead));
                Assert.Empty(dsRead.D_Workspace.Rows);

                DSWORKSPACE dsWrite = new DSWORKSPACE();
                DSWORKSPACE.D_WorkspaceRow row = dsWrite.D_Workspace.NewD_WorkspaceRow();
                row.iID = 1;
                row.szName = "WS1";
                dsWrite.D_Workspace.AddD_WorkspaceRow(row);
                // A separate instance does the write, so cReader can learn of the change only
                // through the file itself.
                Assert.Equal(0, new ECXMLDBSupport().WriteXMLDB(szPath, dsWrite, false));
                // The write time is pushed 2 seconds ahead so the read below sees a changed file
                // even where file timestamps are coarse.
                File.SetLastWriteTimeUtc(szPath, File.GetLastWriteTimeUtc(szPath).AddSeconds(2));

                Assert.Equal(0, cReader.ReadXMLDB(szPath, dsRead));
                Assert.Equal("WS1", ((DSWORKSPACE.D_WorkspaceRow)dsRead.D_Workspace.Rows[0]).szName);

                // an edit in memory survives a read of the unchanged file
                ((DSWORKSPACE.D_WorkspaceRow)dsRead.D_Workspace.Rows[0]).szName = "edited";
                Assert.Equal(0, cReader.ReadXMLDB(szPath, dsRead));
                Assert.Equal("edited", ((DSWORKSPACE.D_WorkspaceRow)dsRead.D_Workspace.Rows[0]).szName);
            }
        }

        [Fact]
        public void JetFormUserDatabaseReadsBackTheSameRows()
        {
            using (TempFolder t = new TempFolder())
            {
                string szPath = t.Sub("user.xml");
                // The installed template user.xml is copied from the test output folder, so this
                // fact needs that file deployed alongside the tests.
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "install", "ProjectDataBase2", "user.xml"), szPath);
                DSUSER dsWrite = new DSUSER();
                DSUSER.D_UserRow row = dsWrite.D_User.NewD_UserRow();
                row.iID = 7;
                // A quote in the name checks that such a value survives the write and the read
                // unchanged.
                row.szName = "u'7";
                row.szPassword = "hash";
                row.iSecuritylevelID = 3;
                row.bScrapFlag = false;
                dsWrite.D_User.AddD_UserRow(row);
                // The last argument true selects the other on-disk form; the next assertion only
                // checks that the file no longer starts with '<'.
                Assert.Equal(0, new ECXMLDBSupport().WriteXMLDB(szPath, dsWrite, true));
                Assert.NotEqual((byte)'<', File.ReadAllBytes(szPath)[0]);

                DSUSER dsRead = new DSUSER();
                Assert.Equal(0, new ECXMLDBSupport().ReadXMLDB(szPath, dsRead));
                DSUSER.D_UserRow[] rows = (DSUSER.D_UserRow[])dsRead.D_User.Select("iID = 7");
                Assert.Single(rows);
                Assert.Equal("u'7", rows[0].szName);
                Assert.Equal(3, rows[0].iSecuritylevelID);
            }
        }

        [Fact]
        public void CompoundFileWriteReadAndRemove()
        {
            using (TempFolder t = new TempFolder())
            {
                string szFile = t.Sub("_hdb");
                // 70000 bytes, more than 65536, filled with i*7 mod 256 (0, 7, 14, ...).
                byte[] abData = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
                ECStructuredUtil cUtil = new ECStructuredUtil();
                uint uiSize = (uint)abData.Length;
                Assert.Equal(0, cUtil.Write(szFile, "12", abData, ref uiSize));

                // A read with a null buffer and a zero size returns the stream's size in uiSize;
                // the second call then fills a buffer of exactly that size.
                uiSize = 0;
                Assert.Equal(0, cUtil.Read(szFile, "12", null, ref uiSize));
                byte[] abRead = new byte[uiSize];
                Assert.Equal(0, cUtil.Read(szFile, "12", abRead, ref uiSize));
                Assert.Equal(abData, abRead);

                bool bExists = false;
                // After Remove, Exists still returns success but reports the stream as absent.
                Assert.Equal(0, cUtil.Remove(szFile, "12"));
                Assert.Equal(0, cUtil.Exists(szFile, "12", ref bExists));
                Assert.False(bExists);
            }
        }

        [Fact]
        public void CabinetOfAFolderExtractsTheSameFiles()
        {
            using (TempFolder t = new TempFolder())
            {
                Directory.CreateDirectory(t.Sub("src/sub"));
                // 100000 bytes of i mod 251 in the folder root plus a small text file in a
                // subfolder, so extraction must restore both the contents and the relative paths.
                File.WriteAllBytes(t.Sub("src/a.bin"), Enumerable.Range(0, 100000).Select(i => (byte)(i % 251)).ToArray());
                File.WriteAllText(t.Sub("src/sub/b.txt"), "second");
                Directory.CreateDirectory(t.Sub("dst"));
                ECDirectorySupport cDir = new ECDirectorySupport();
                // The cabinet name is relative to t.Path, which lies outside src, and the
                // Decompress call below reads it from there.
                Assert.True(cDir.Compress("out.cab", t.Path, t.Sub("src"), false));
                Assert.True(cDir.Decompress(t.Sub("out.cab"), t.Sub("dst")));

                Assert.Equal(File.ReadAllBytes(t.Sub("src/a.bin")), File.ReadAllBytes(t.Sub("dst/a.bin")));
                Assert.Equal("second", File.ReadAllText(t.Sub("dst/sub/b.txt")));
            }
        }

        [Fact]
        public void SplitFileJoinsBackToTheSameBytes()
        {
            using (TempFolder t = new TempFolder())
            {
                Directory.CreateDirectory(t.Sub("parts"));
                Directory.CreateDirectory(t.Sub("joined"));
                byte[] abData = Enumerable.Range(0, 10000).Select(i => (byte)(i % 13)).ToArray();
                File.WriteAllBytes(t.Sub("x.cab"), abData);
                ECDirectorySupport cDir = new ECDirectorySupport();
                // 10000 bytes at 4096 per part needs three parts (4096 + 4096 + 1808), so a part
                // with the suffix .002 is expected.
                Assert.Equal(0, cDir.SplitFile(t.Path, t.Sub("parts"), "x.cab", 4096));
                Assert.True(File.Exists(t.Sub("parts/x.cab.002")));

                // The parts are read from parts and the joined x.cab is written into joined.
                Assert.Equal(0, cDir.ConcatenateFiles(t.Sub("parts"), t.Sub("joined"), "x.cab"));
                Assert.Equal(abData, File.ReadAllBytes(t.Sub("joined/x.cab")));

                // With part .002 gone, joining is expected to return a nonzero code.
                File.Delete(t.Sub("parts/x.cab.002"));
                Assert.NotEqual(0, cDir.ConcatenateFiles(t.Sub("parts"), t.Sub("joined"), "x.cab"));
            }
        }
    }
}
