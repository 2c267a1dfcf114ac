/*
 * Runs the library's workspace, project and project-data calls once, in order, inside a fresh
 * temporary folder. Step prints each call's result code and counts the nonzero ones in a shared
 * static counter. Project data created in one step is known by the ID returned through a ref
 * argument, which the checkout, both check-ins and both read-backs reuse. A failure doesn't stop
 * the run. The folder is deleted in a finally block, and the exit code is 1 if any step failed,
 * else 0.
 */
using System;
using System.IO;
using System.Text;
using NorviLia;

namespace NorviLia.Example
{
    // Uses the library as a caller would, in a fresh temporary folder: a workspace home, a
    // workspace and a project; project data checked out, checked in twice and read back; a
    // label; and an export of the project. Each step prints its result code (0 = success).
    public static class Program
    {
        /// <summary>
        /// Number of steps that returned a nonzero code; Step raises it, and Main turns it into the
        /// summary line and the exit code.
        /// </summary>
        private static int s_iFailed = 0;

        /// <summary>
        /// Prints the label left-aligned in 44 columns, then the code, and counts a nonzero code as
        /// a failure. The code comes back unchanged so callers can still branch on it, as ReadBack
        /// does; for example, Step("X", 3) prints X, padding and 3, and raises s_iFailed from 0 to
        /// 1.
        /// </summary>
        private static int Step(string szWhat, int iRet)
        {
            Console.WriteLine("{0,-44} {1}", szWhat, iRet);
            if (iRet != 0)
            {
                s_iFailed++;
            }
            return iRet;
        }

        /// <summary>
        /// Decodes only the first uiSize bytes as UTF-8, so the size reported by ReadProjectdata
        /// bounds the text, not the buffer length. On a nonzero result it returns an empty string,
        /// and Step has already counted the failure.
        /// </summary>
        private static string ReadBack(ECProjectDatabaseManager cMgr, int iID)
        {
            uint uiSize = 0;
            byte[] abBody = null;
            if (Step("ReadProjectdata", cMgr.ReadProjectdata(iID, ref uiSize, ref abBody)) != 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(abBody, 0, (int)uiSize);
        }

        public static int Main()
        {
            // A GUID in N format (32 hex digits, no hyphens) gives each run its own folder name,
            // so leftovers from other runs can't collide with it.
            string szRoot = Path.Combine(Path.GetTempPath(), "norvilia-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(szRoot);
            try
            {
                string szHome = Path.Combine(szRoot, "home");
                string szExport = Path.Combine(szRoot, "P1.cab");
                ECProjectDatabaseManager cMgr = new ECProjectDatabaseManager();

                Step("CreateWorkspacehome", cMgr.CreateWorkspacehome(szHome));
                Step("OpenWorkspacehome", cMgr.OpenWorkspacehome(szHome));
                Step("CreateWorkspace WS1", cMgr.CreateWorkspace("WS1"));
                Step("OpenWorkspace WS1", cMgr.OpenWorkspace("WS1"));
                Step("CreateProject P1", cMgr.CreateProject("P1", 1));
                Step("OpenProject P1", cMgr.OpenProject("P1"));

                int iID = 0;
                // The call fills iID, and every later project-data call names D1 by it.
                Step("CreateProjectdata D1", cMgr.CreateProjectdata(ECProjectDatabaseManager.OPERATIONMODE_FULLATUOMATIC, "D1", 0, ref iID));

                uint uiSize = 0;
                byte[] abBody = null;
                Step("CheckoutProjectdata D1", cMgr.CheckoutProjectdata(ECProjectDatabaseManager.OPERATIONMODE_FULLATUOMATIC, true, iID,
                    ECProjectDatabaseManager.CHECKOUTMODE_NORMAR, ref uiSize, ref abBody));
                Step("CheckinProjectdata D1 version 1", cMgr.CheckinProjectdata(ECProjectDatabaseManager.OPERATIONMODE_FULLATUOMATIC, iID,
                    "version 1", true, Encoding.UTF8.GetBytes("hello, version 1"), ECProjectDatabaseManager.WRITEMODE_STORED));
                Console.WriteLine("  read back: \"{0}\"", ReadBack(cMgr, iID));
                Step("CheckinProjectdata D1 version 2", cMgr.CheckinProjectdata(ECProjectDatabaseManager.OPERATIONMODE_FULLATUOMATIC, iID,
                    "version 2", false, Encoding.UTF8.GetBytes("hello, version 2"), ECProjectDatabaseManager.WRITEMODE_STORED));
                Console.WriteLine("  read back: \"{0}\"", ReadBack(cMgr, iID));

                int iLabelID = 0;
                Step("CreateLabel L1", cMgr.CreateLabel("L1", "after version 2", ref iLabelID));
                Step("CloseProject", cMgr.CloseProject());

                Step("ExportProject P1 to P1.cab", cMgr.ExportProject(szExport, "P1", 3, false, 0));
                Console.WriteLine("  export file: {0} bytes", File.Exists(szExport) ? new FileInfo(szExport).Length : 0);
            }
            finally
            {
                // The recursive delete removes everything the steps created, and any exception is
                // swallowed so a cleanup problem can't replace the run's result.
                try { Directory.Delete(szRoot, true); } catch { }
            }
            Console.WriteLine(s_iFailed == 0 ? "All steps returned 0." : s_iFailed + " step(s) failed.");
            return s_iFailed == 0 ? 0 : 1;
        }
    }
}
