using System;
using System.Collections.Generic;
using System.IO;
using NorviLia;
using StructuredUtil;
using Xunit;

namespace NorviLia.Tests
{
    // Setup shared by the job tests: home t/home, workspace WS1, project P1.
    public static class TestProject
    {
        // A manager with the new home szHome and its new workspace WS1, both open.
        public static ECProjectDatabaseManager CreateWorkspace(string szHome)
        {
            ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
            Assert.Equal(0, cMgr.CreateWorkspacehome(szHome));
            Assert.Equal(0, cMgr.OpenWorkspacehome(szHome));
            Assert.Equal(0, cMgr.CreateWorkspace("WS1"));
            Assert.Equal(0, cMgr.OpenWorkspace("WS1"));
            return cMgr;
        }

        // A manager with the new project P1 in t/home/WS1, open.
        public static ECProjectDatabaseManager CreateProject(TempFolder t)
        {
            ECProjectDatabaseManager cMgr = CreateWorkspace(t.Sub("home"));
            Assert.Equal(0, cMgr.CreateProject("P1", 1));
            Assert.Equal(0, cMgr.OpenProject("P1"));
            return cMgr;
        }

        // A second manager with an existing home and workspace open.
        public static ECProjectDatabaseManager OpenWorkspace(string szHome, string szWorkspace)
        {
            ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();
            Assert.Equal(0, cMgr.OpenWorkspacehome(szHome));
            Assert.Equal(0, cMgr.OpenWorkspace(szWorkspace));
            return cMgr;
        }

        public static string ProjectPath(TempFolder t)
        {
            return Path.Combine(t.Sub("home"), "WS1", "P1");
        }

        // Puts the open project into security mode with a new level and its user, who is logged in.
        public static int SetSecurityMode(ECProjectDatabaseManager cMgr, string szLevel, int iRank, string szUser, string szPassword)
        {
            DSSECURITYLEVEL.D_SecuritylevelRow rowLevel = new DSSECURITYLEVEL().D_Securitylevel.NewD_SecuritylevelRow();
            rowLevel.szName = szLevel;
            rowLevel.iRank = iRank;
            DSUSER.D_UserRow rowUser = new DSUSER().D_User.NewD_UserRow();
            rowUser.szName = szUser;
            rowUser.szPassword = szPassword;
            return cMgr.SetSecurityModeProject(1, rowLevel, rowUser);
        }

        // Checks the data out and in again with ucBody.
        public static void CheckIn(ECProjectDatabaseManager cMgr, int iID, string szComment, byte[] ucBody, int iWriteMode)
        {
            uint uiSize = 0;
            byte[] ucOut = null;
            Assert.Equal(0, cMgr.CheckoutProjectdata(0, true, iID, ECProjectDatabaseManager.CHECKOUTMODE_PERFORCE, ref uiSize, ref ucOut));
            Assert.Equal(0, cMgr.CheckinProjectdata(0, iID, szComment, false, ucBody, iWriteMode));
        }

        public static byte[] Read(ECProjectDatabaseManager cMgr, int iID)
        {
            uint uiSize = 0;
            byte[] ucBody = null;
            Assert.Equal(0, cMgr.ReadProjectdata(iID, ref uiSize, ref ucBody));
            Assert.Equal((uint)ucBody.Length, uiSize);
            return ucBody;
        }

        // The names among szNames that the project's _storedhdb holds, joined with ",".
        public static string Stored(TempFolder t, params string[] szNames)
        {
            List<string> listFound = new List<string>();
            string szOut = t.Sub(Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(szOut);
            Assert.True(new ECDirectorySupport().Decompress(Path.Combine(ProjectPath(t), "_storedhdb"), szOut));
            foreach (string szName in szNames)
            {
                bool bExist = false;
                Assert.Equal(0, new ECStructuredUtil().Exists(Path.Combine(szOut, "_storedhdb"), szName, ref bExist));
                if (bExist)
                {
                    listFound.Add(szName);
                }
            }
            return string.Join(",", listFound);
        }
    }
}
