/*
 * Keeps the workspace list in an in-memory dataset that is loaded from and saved to
 * workspacelist.xml in the workspace home folder, whose path is fetched from the owning manager's
 * workspace home manager on each file operation. Name-based operations select rows by name
 * ignoring case, narrow them with ExtractDataRow, and act only when exactly one row is left;
 * otherwise they return error codes. Add, delete and rename change memory only and mark the
 * dataset updated, while WriteWorkspaceXMLDB saves it and a successful save enables
 * FlushWorkspaceXMLDB. Each workspace folder holds a projectlist.xml created and removed here.
 */
using System;
using System.Data;
using System.IO;

namespace NorviLia
{
    public class ECWorkspaceManager
    {
        /// <summary>
        /// Owning manager; only its workspace home manager is used here, to resolve the home folder
        /// path each time a file is touched.
        /// </summary>
        ECProjectDatabaseManager m_cManager;
        /// <summary>
        /// In-memory workspace table; lookups, add, delete and rename work on it, and within this
        /// class only WriteWorkspaceXMLDB puts its changes on disk.
        /// </summary>
        DSWORKSPACE m_dsWorkspace;
        /// <summary>
        /// Set by Open and reset by Close; neither method touches any file.
        /// </summary>
        bool m_bOpen;
        int m_iOpenWorkspaceID;
        /// <summary>
        /// Used by MakeInitialXMLDB to build the workspace folder path; Close resets it to empty.
        /// </summary>
        String m_szWorkspaceName;

        /// <summary>
        /// Column names used both inside Select filter strings and for column index lookups, so
        /// they must match the dataset schema.
        /// </summary>
        public const String WORKSPACENAME = "szName";
        public const String WORKSPACEID = "iID";

        /// <summary>
        /// Reads, writes and flushes workspacelist.xml; Initialize, AddWorkspace, DeleteWorkSpace
        /// and RenameWorkSpace call its SetUpdatedDataSetFlag.
        /// </summary>
        ECXMLDBSupport m_cWorkspaceXMLDBSupport;
        /// <summary>
        /// True after a successful WriteWorkspaceXMLDB and false again after a successful flush, so
        /// FlushWorkspaceXMLDB does nothing unless a write came first.
        /// </summary>
        Boolean m_bWriteWorkspaceXMLDB;

        public ECWorkspaceManager(ECProjectDatabaseManager cManager)
        {
            m_cManager = cManager;

            m_dsWorkspace = new DSWORKSPACE();
            m_dsWorkspace.Clear();
            // With case sensitivity off, DataTable.Select string comparisons ignore case, so a
            // filter for "Alpha" also returns a row named "alpha"; the name-based methods then
            // narrow such results with ExtractDataRow.
            m_dsWorkspace.CaseSensitive = false;

            m_bOpen = false;
            m_iOpenWorkspaceID = 0;
            m_szWorkspaceName = String.Empty;

            m_cWorkspaceXMLDBSupport = new ECXMLDBSupport();
            m_bWriteWorkspaceXMLDB = false;
        }

        #region other method

        /// <summary>
        /// Resets the XML helper's update state and empties the in-memory table; files on disk are
        /// left as they are.
        /// </summary>
        public void Initialize()
        {
            m_cWorkspaceXMLDBSupport.InitializeLastUpdateTime();
            m_cWorkspaceXMLDBSupport.SetUpdatedDataSetFlag();

            m_dsWorkspace.Clear();

            return;
        }
        public void SetWorkspaceName(String szWorkspaceName)
        {
            m_szWorkspaceName = szWorkspaceName;
        }
        public void GetWorkspaceName(ref String szWorkspaceName)
        {
            szWorkspaceName = m_szWorkspaceName;
        }
        #endregion

        #region DBInterface

        public bool IsOpen()
        {
            return m_bOpen;
        }

        /// <summary>
        /// Only records the ID and marks the manager open; the ID is not looked up in the workspace
        /// list.
        /// </summary>
        public int Open(int iWorkspaceID)
        {
            m_iOpenWorkspaceID = iWorkspaceID;
            m_bOpen = true;
            return 0;
        }

        /// <summary>
        /// Also clears the workspace name, so SetWorkspaceName must be called again before
        /// MakeInitialXMLDB.
        /// </summary>
        public int Close()
        {
            m_iOpenWorkspaceID = 0;
            m_bOpen = false;
            m_szWorkspaceName = String.Empty;
            return 0;
        }

        #endregion

        #region IOInterface

        /// <summary>
        /// Creates projectlist.xml in a folder named after the current workspace under the home
        /// path, e.g. home C:\ws and name Alpha give C:\ws\Alpha\projectlist.xml; with an empty
        /// name Path.Combine returns the home path itself, so the file goes there.
        /// </summary>
        public int MakeInitialXMLDB()
        {
            String szWorkspacehomePath = String.Empty;
            String szWorkspacePath = String.Empty;
            int iRet = 0;
            ECDirectorySupport cDirSupport;

            // An exception while constructing the directory helper is returned as
            // DBError.DIRSP_HEAP rather than thrown; the other file methods here use the same
            // pattern.
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return DBError.DIRSP_HEAP;
            }

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            szWorkspacePath = Path.Combine(szWorkspacehomePath, m_szWorkspaceName);

            iRet = cDirSupport.MakeFile(szWorkspacePath, "projectlist.xml");
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// Loads workspacelist.xml from the home folder into the dataset; a nonzero helper result
        /// is passed back as is.
        /// </summary>
        public int ReadWorkspaceXMLDB()
        {
            String szWorkspacehomePath = String.Empty;
            String szWorkspaceListPath = String.Empty;
            int iRet = 0;

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            szWorkspaceListPath = Path.Combine(szWorkspacehomePath, "workspacelist.xml");

            iRet = m_cWorkspaceXMLDBSupport.ReadXMLDB(szWorkspaceListPath, m_dsWorkspace);
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        public int WriteWorkspaceXMLDB()
        {
            String szWorkspacehomePath = String.Empty;
            String szWorkspaceListPath = String.Empty;
            int iRet = 0;

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            szWorkspaceListPath = Path.Combine(szWorkspacehomePath, "workspacelist.xml");

            // Only a zero result arms the flush flag; a failed write leaves the flag at whatever
            // value it had.
            iRet = m_cWorkspaceXMLDBSupport.WriteXMLDB(szWorkspaceListPath, m_dsWorkspace, false);
            if (iRet == 0)
            {
                m_bWriteWorkspaceXMLDB = true;
            }
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// Removes only the home folder's workspacelist.xml; the dataset and the per-workspace
        /// folders are not touched.
        /// </summary>
        public int DeleteWorkspaceXMLDB()
        {
            String szPath = String.Empty;
            int iRet = 0;
            ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return DBError.DIRSP_HEAP;
            }

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szPath);
            iRet = cDirSupport.DeleteFile(szPath, "workspacelist.xml");
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        public bool CheckWorkspaceXMLDBExist()
        {
            ECDirectorySupport cDirSupport;
            string szPath = string.Empty;
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                // A failure to create the directory helper is reported the same way as a missing
                // file.
                return false;
            }
            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szPath);

            return cDirSupport.CheckFileFolderExist(szPath, "workspacelist.xml");
        }

        public int GetWorkspaceList(ref DSWORKSPACE.D_WorkspaceRow[] rowWorkspace)
        {
            // Select with no filter returns current rows, so rows marked deleted by
            // DeleteWorkSpace but not yet saved are left out; the method always returns 0.
            rowWorkspace = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select();

            return 0;
        }

        public int GetWorkspaceInfo(String szWorkspaceName, ref DSWORKSPACE.D_WorkspaceRow rowWorkspace)
        {
            // Two-stage match: Select finds candidates ignoring case, then ExtractDataRow filters
            // them on the name column. No candidates or nothing left gives NOEXIST_WORKSPACE, more
            // than one gives DUPLEXIST_WORKSPACE, and a false return gives DATASET_HEAP;
            // DeleteWorkSpace, RenameWorkSpace and LookupWorkspaceIDFromName repeat these steps.
            String szSelect = ECDataSetSupport.GetSelectStr(ECWorkspaceManager.WORKSPACENAME, szWorkspaceName);
            DSWORKSPACE.D_WorkspaceRow[] rowWorkspaces = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select(szSelect);
            if (rowWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            int iColumn = m_dsWorkspace.D_Workspace.Columns.IndexOf(ECWorkspaceManager.WORKSPACENAME);
            DataRow[] rowDigWorkspaces = null;
            if (!ECDataSetSupport.ExtractDataRow(iColumn, szWorkspaceName, rowWorkspaces, ref rowDigWorkspaces))
            {
                return DBError.DATASET_HEAP;
            }
            if (rowDigWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            if (1 < rowDigWorkspaces.Length)
            {
                return DBError.DUPLEXIST_WORKSPACE;
            }
            // rowWorkspace is assigned only on success; on every error code it keeps the caller's
            // value.
            rowWorkspace = (DSWORKSPACE.D_WorkspaceRow)rowDigWorkspaces[0];

            return 0;
        }

        /// <summary>
        /// Builds a row with the given name, the current local time as creation date and an ID from
        /// ECDataSetSupport.GetID, then adds it to the in-memory table.
        /// </summary>
        public int AddWorkspace(String szWorkspaceName)
        {
            int iID = 0;
            try
            {
                DSWORKSPACE.D_WorkspaceRow rowWorkspace = this.m_dsWorkspace.D_Workspace.NewD_WorkspaceRow();
                rowWorkspace.szName = szWorkspaceName;
                rowWorkspace.dtCreateDate = System.DateTime.Now;
                iID = ECDataSetSupport.GetID(this.m_dsWorkspace, "D_Workspace");
                // Casting both sides to uint makes negative IDs fail too: -1 becomes 4294967295,
                // above 2147483647, so CREATEID_INT32MAX is returned and no row is added.
                if ((uint)iID > (uint)System.Int32.MaxValue)
                {
                    return DBError.CREATEID_INT32MAX;
                }
                rowWorkspace.iID = iID;
                this.m_dsWorkspace.D_Workspace.AddD_WorkspaceRow(rowWorkspace);
                m_cWorkspaceXMLDBSupport.SetUpdatedDataSetFlag();
            }
            catch
            {
                // Any exception while building or adding the row is returned as this error code
                // instead of propagating.
                return ECErrorDefine.ESDB2_WORKSPACEADDFAIL_ERR;
            }

            return 0;
        }

        public int DeleteWorkSpace(String szWorkspaceName)
        {
            String szSelect = ECDataSetSupport.GetSelectStr(ECWorkspaceManager.WORKSPACENAME, szWorkspaceName);
            DSWORKSPACE.D_WorkspaceRow[] rowWorkspaces = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select(szSelect);
            if (rowWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            int iColumn = m_dsWorkspace.D_Workspace.Columns.IndexOf(ECWorkspaceManager.WORKSPACENAME);
            DataRow[] rowDigWorkspaces = null;
            if (!ECDataSetSupport.ExtractDataRow(iColumn, szWorkspaceName, rowWorkspaces, ref rowDigWorkspaces))
            {
                return DBError.DATASET_HEAP;
            }
            if (rowDigWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            if (1 < rowDigWorkspaces.Length)
            {
                return DBError.DUPLEXIST_WORKSPACE;
            }
            // DataRow.Delete marks a loaded row as deleted until the dataset is saved, but removes
            // a row added since the last accept at once; later Select calls skip it in both cases.
            rowDigWorkspaces[0].Delete();

            // Marks the dataset updated; nothing reaches disk until WriteWorkspaceXMLDB.
            m_cWorkspaceXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        public int RenameWorkSpace(String szOldWorkspaceName, String szNewWorkspaceName)
        {
            String szSelect = ECDataSetSupport.GetSelectStr(ECWorkspaceManager.WORKSPACENAME, szOldWorkspaceName);
            DSWORKSPACE.D_WorkspaceRow[] rowWorkspaces = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select(szSelect);
            if (rowWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            int iColumn = m_dsWorkspace.D_Workspace.Columns.IndexOf(ECWorkspaceManager.WORKSPACENAME);
            DataRow[] rowDigWorkspaces = null;
            if (!ECDataSetSupport.ExtractDataRow(iColumn, szOldWorkspaceName, rowWorkspaces, ref rowDigWorkspaces))
            {
                return DBError.DATASET_HEAP;
            }
            if (rowDigWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            if (1 < rowDigWorkspaces.Length)
            {
                return DBError.DUPLEXIST_WORKSPACE;
            }
            // Only the name column changes; the ID and creation date stay, so lookups by ID still
            // find the renamed row.
            rowDigWorkspaces[0][iColumn] = szNewWorkspaceName;

            m_cWorkspaceXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Takes the workspace name as a parameter, so it works on any workspace folder, not just
        /// the current one. It deletes projectlist.xml, then lists what remains and deletes the
        /// folder only when the list is empty.
        /// </summary>
        public int DeleteRelatingFileFolder(String szWorkspaceName)
        {
            int iRet = 0;
            String szWorkspacehomePath = String.Empty;
            String szWorkspacePath = String.Empty;
            String[] arrFileFolderName;
            ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return DBError.DIRSP_HEAP;
            }

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            szWorkspacePath = Path.Combine(szWorkspacehomePath, szWorkspaceName);
            iRet = cDirSupport.DeleteFile(szWorkspacePath, "projectlist.xml");
            if (iRet != 0)
            {
                return iRet;
            }

            iRet = cDirSupport.GetFileFolderList(szWorkspacePath, out arrFileFolderName);
            if (iRet != 0)
            {
                return iRet;
            }
            // Other files or folders remain, so the folder is kept and the call still counts as a
            // success.
            if (1 <= arrFileFolderName.Length)
            {
                return 0;
            }
            // Deleted by parent path plus folder name, mirroring how the folder path was combined
            // above.
            iRet = cDirSupport.DeleteFolder(szWorkspacehomePath, szWorkspaceName);
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        public int LookupWorkspaceNameFromID(int iWorkspaceID, ref String szWorkspaceName)
        {
            int iRet = 0;

            // Rereads workspacelist.xml before each lookup, so the answer comes from that read; on
            // a read error szWorkspaceName is left unchanged.
            iRet = ReadWorkspaceXMLDB();
            if (iRet != 0)
            {
                return iRet;
            }
            // IDs are matched by Select alone, without the ExtractDataRow step that the name
            // lookups use.
            String szSelect = ECDataSetSupport.GetSelectStr(ECWorkspaceManager.WORKSPACEID, iWorkspaceID);
            DSWORKSPACE.D_WorkspaceRow[] rowWorkspaces = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select(szSelect);
            if (rowWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            if (rowWorkspaces.Length > 1)
            {
                return DBError.DUPLEXIST_WORKSPACE;
            }
            szWorkspaceName = rowWorkspaces[0].szName;

            return 0;
        }

        public int LookupWorkspaceIDFromName(String szWorkspaceName, ref int iWorkspaceID)
        {
            int iRet = 0;
            DataRow[] rowDigWorkspaces = null;

            iRet = ReadWorkspaceXMLDB();
            if (iRet != 0)
            {
                return iRet;
            }

            String szSelect = ECDataSetSupport.GetSelectStr(ECWorkspaceManager.WORKSPACENAME, szWorkspaceName);
            DSWORKSPACE.D_WorkspaceRow[] rowWorkspaces = (DSWORKSPACE.D_WorkspaceRow[])m_dsWorkspace.D_Workspace.Select(szSelect);
            if (rowWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            int iColumn = m_dsWorkspace.D_Workspace.Columns.IndexOf(ECWorkspaceManager.WORKSPACENAME);
            if (!ECDataSetSupport.ExtractDataRow(iColumn, szWorkspaceName, rowWorkspaces, ref rowDigWorkspaces))
            {
                return DBError.DATASET_HEAP;
            }

            if (rowDigWorkspaces.Length == 0)
            {
                return DBError.NOEXIST_WORKSPACE;
            }
            if (1 < rowDigWorkspaces.Length)
            {
                return DBError.DUPLEXIST_WORKSPACE;
            }
            iColumn = m_dsWorkspace.D_Workspace.Columns.IndexOf(ECWorkspaceManager.WORKSPACEID);
            // The ID cell is read by column index as text and parsed with Int32.Parse, which
            // throws FormatException on non-numeric text.
            iWorkspaceID = Int32.Parse(rowDigWorkspaces[0][iColumn].ToString());

            return 0;
        }

        /// <summary>
        /// Flushes workspacelist.xml only after a successful WriteWorkspaceXMLDB and returns 0
        /// without file access otherwise; the flag is cleared only on success, so a failed flush is
        /// attempted again on the next call.
        /// </summary>
        public int FlushWorkspaceXMLDB()
        {
            int iRet = 0;

            if (m_bWriteWorkspaceXMLDB)
            {
                String szPath = String.Empty;
                m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szPath);
                szPath = Path.Combine(szPath, "workspacelist.xml");

                iRet = m_cWorkspaceXMLDBSupport.FlushXMLDB(szPath);
                if (iRet == 0)
                {
                    m_bWriteWorkspaceXMLDB = false;
                }
            }
            return iRet;
        }

        #endregion
    }
}
