using System;
using System.IO;

namespace NorviLia
{
    /// <summary>
    /// Keeps the project list (projectlist.xml in the open workspace folder) in memory, and the
    /// open project's name, ID, temp directory and user-managed mode. Edits only mark the data set
    /// as updated, WriteProjectXMLDB writes it, and FlushProjectXMLDB flushes only after a
    /// successful write.
    /// </summary>
    public class ECProjectManager
    {
        ECProjectDatabaseManager m_cManager;
        DSPROJECT m_dsProject;
        bool m_bOpen;
        int m_iOpenProjectID;
        String m_szProjectName;
        String m_szProjectTempDirectoryFullPath;
        bool m_bUserManage;
        bool m_bUserManagedModeRelatedLabel;

        const String PROJECTNAME = "szName";
        const String PROJECTID = "iID";
        const String PROJECTATTRIBUTEID = "iProjectAttributeID";
        const String PROJECTUSERMANAGE = "bUserManage";

        ECXMLDBSupport m_cProjectXMLDBSupport;
        Boolean m_bWriteProjectXMLDB;

        public ECProjectManager(ECProjectDatabaseManager cManager)
        {
            m_cManager = cManager;

            m_dsProject = new DSPROJECT();
            m_dsProject.Clear();
            // Select filters on this table match names without regard to case.
            m_dsProject.CaseSensitive = false;

            m_bOpen = false;
            m_iOpenProjectID = 0;
            // Never null: Path.Combine throws on null, and callers compare with string.Empty.
            m_szProjectName = String.Empty;
            m_szProjectTempDirectoryFullPath = String.Empty;
            m_bUserManage = false;
            m_bUserManagedModeRelatedLabel = false;

            m_cProjectXMLDBSupport = new ECXMLDBSupport();
            m_bWriteProjectXMLDB = false;
        }

        #region other method

        public void Initialize()
        {
            m_cProjectXMLDBSupport.InitializeLastUpdateTime();
            m_cProjectXMLDBSupport.SetUpdatedDataSetFlag();

            m_dsProject.Clear();

            return;
        }

        public void SetProjectName(String szProjectName)
        {
            m_szProjectName = szProjectName;
        }

        /// <summary>
        /// SetProjectName also targets projects that are not open (create, delete, import), so the
        /// name is returned only while a project is open and "" otherwise, and RenameProject does
        /// not refuse the last created or deleted name.
        /// </summary>
        public void GetProjectName(ref String szProjectName)
        {
            if (m_bOpen)
            {
                szProjectName = m_szProjectName;
            }
            else
            {
                szProjectName = String.Empty;
            }
        }

        /// <summary>
        /// Workspace home, workspace name and project name are read at call time, combined with
        /// Path.Combine (an empty workspace name drops out), with no trailing separator.
        /// </summary>
        public void GetProjectFullPath(ref String szProjectFullPath)
        {
            szProjectFullPath = Path.Combine(GetWorkspacePath(), m_szProjectName);
        }

        public void GetProjectTempDirectoryFullPath(ref String szProjectTempDirectoryFullPath)
        {
            szProjectTempDirectoryFullPath = m_szProjectTempDirectoryFullPath;
        }

        public void SetProjectTempDirectoryFullPath(String szProjectTempDirectoryFullPath)
        {
            m_szProjectTempDirectoryFullPath = szProjectTempDirectoryFullPath;
        }

        public bool IsUserManagedModeRelatedLabel()
        {
            return m_bUserManagedModeRelatedLabel;
        }

        public void SetUserManagedModeRelatedLabel()
        {
            m_bUserManagedModeRelatedLabel = true;
        }

        public void ResetUserManagedModeRelatedLabel()
        {
            m_bUserManagedModeRelatedLabel = false;
        }

        /// <summary>
        /// Nothing on these machines can authenticate a project's security key, so this always
        /// refuses and every check guarded by IsEntrySecurityKey stays in force.
        /// </summary>
        public bool IsSecurityKeyAuthentication()
        {
            return false;
        }

        #endregion

        #region DBInterface

        public bool IsOpen()
        {
            return m_bOpen;
        }

        /// <summary>
        /// The user-managed mode is taken from the list row of iProjectID, which the caller has
        /// just read. It is kept here so that a later read of another list does not change it.
        /// </summary>
        public int Open(int iProjectID)
        {
            m_iOpenProjectID = iProjectID;
            m_bUserManage = GetUserManageFromList(iProjectID);
            m_bOpen = true;
            return 0;
        }

        /// <summary>
        /// No ID is passed. The project's list is the projectlist.xml
        /// of the parent folder set as the workspace home; when it is readable and names the
        /// project, its ID and user-managed mode are taken from it, so the permission checks of a
        /// user-managed project stay in force. Otherwise the project opens with ID 0 and not
        /// user-managed. iProjectAttribute is not read back by any caller and is not kept.
        /// </summary>
        public int OpenForcibly(int iProjectAttribute)
        {
            int iRet = 0;
            int iProjectID = 0;

            DSPROJECT.D_ProjectRow[] rowProjects = null;
            iRet = ReadProjectXMLDB();
            if (iRet == 0 && SelectProjectFromName(m_szProjectName, ref rowProjects) == 0)
            {
                iProjectID = rowProjects[0].iID;
            }

            return Open(iProjectID);
        }

        /// <summary>
        /// Besides the open state, Close resets the related-label flag
        /// and drops the project temp directory, so the next project never reuses or packs a
        /// stale _storedhdb. Returns 0 also when nothing is open.
        /// </summary>
        public int Close()
        {
            ECDirectorySupport cDirSupport;
            try
            {
                cDirSupport = new ECDirectorySupport();
                // "" is left alone.
                cDirSupport.DeleteTempDirectory(m_szProjectTempDirectoryFullPath);
            }
            catch
            {
                // Leaving the directory behind does not stop the close.
            }

            m_iOpenProjectID = 0;
            m_bOpen = false;
            m_szProjectName = String.Empty;
            m_szProjectTempDirectoryFullPath = String.Empty;
            m_bUserManage = false;
            m_bUserManagedModeRelatedLabel = false;
            return 0;
        }

        public bool IsUserManagedMode()
        {
            return m_bUserManage;
        }

        public int SetUserManagedMode()
        {
            return SetUserManage(true);
        }

        public int ResetUserManagedMode()
        {
            return SetUserManage(false);
        }

        /// <summary>
        /// "Security mode" is user-managed mode: 0 only when a project is open and user-managed.
        /// No login is required.
        /// </summary>
        public int CheckOpenSecurityModeProject()
        {
            if (!m_bOpen)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }
            if (!IsUserManagedMode())
            {
                return ECErrorDefine.ESDB2_NOTOPENUSERMANEGEDPROJECT_ERR;
            }

            return 0;
        }

        #endregion

        #region IOInterface

        /// <summary>
        /// Creates the empty project databases in the folder of the name set by SetProjectName.
        /// securitylevel.xml and user.xml are written afterwards by the user manager.
        /// </summary>
        public int MakeInitialXMLDB()
        {
            String szProjectPath = String.Empty;
            int iRet = 0;
            ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            GetProjectFullPath(ref szProjectPath);

            String[] arrFileName = new String[] {
                ECDefine.XMLDBNAME_PROJECTDATALIST,
                ECDefine.XMLDBNAME_PROJECTDATAPROTECTION,
                ECDefine.XMLDBNAME_CHECKOUT,
                ECDefine.XMLDBNAME_PROJECTHISTORY,
                ECDefine.XMLDBNAME_STOREDPROJECTHISTORY,
                ECDefine.XMLDBNAME_PROJECTLABEL,
                ECDefine.XMLDBNAME_LINKLABELHISTORY };
            for (int i = 0; i < arrFileName.Length; i++)
            {
                iRet = cDirSupport.MakeFile(szProjectPath, arrFileName[i]);
                if (iRet != 0)
                {
                    return iRet;
                }
            }

            return 0;
        }

        public int ReadProjectXMLDB()
        {
            int iRet = 0;

            iRet = m_cProjectXMLDBSupport.ReadXMLDB(GetProjectListPath(), m_dsProject);
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        public int WriteProjectXMLDB()
        {
            int iRet = 0;

            iRet = m_cProjectXMLDBSupport.WriteXMLDB(GetProjectListPath(), m_dsProject, false);
            // The flag is set only on success; FlushProjectXMLDB does nothing until it is set.
            if (iRet == 0)
            {
                m_bWriteProjectXMLDB = true;
            }
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        public int FlushProjectXMLDB()
        {
            int iRet = 0;

            if (m_bWriteProjectXMLDB)
            {
                iRet = m_cProjectXMLDBSupport.FlushXMLDB(GetProjectListPath());
                if (iRet == 0)
                {
                    m_bWriteProjectXMLDB = false;
                }
            }
            return iRet;
        }

        /// <summary>
        /// The list is re-read here first, because DeleteWorkspace
        /// calls this right after switching the workspace name, without a read; for every other
        /// caller, which has just read the list, the re-read changes nothing. Attribute 0 means no
        /// filter.
        /// </summary>
        public int GetProjectList(int iProjectAttribute, ref DSPROJECT.D_ProjectRow[] rowProject)
        {
            int iRet = 0;

            iRet = ReadProjectXMLDB();
            if (iRet != 0)
            {
                return iRet;
            }

            // An unfiltered Select returns current rows only, so rows marked Deleted are left out.
            if (0 == iProjectAttribute)
            {
                rowProject = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select();
            }
            else
            {
                rowProject = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select(
                    ECDataSetSupport.GetSelectStr(ECProjectManager.PROJECTATTRIBUTEID, iProjectAttribute));
            }

            return 0;
        }

        public int GetProjectInfo(String szProjectName, ref DSPROJECT.D_ProjectRow rowProject)
        {
            DSPROJECT.D_ProjectRow[] rowProjects = null;
            int iRet = SelectProjectFromName(szProjectName, ref rowProjects);
            if (iRet != 0)
            {
                return iRet;
            }
            // On any error return, rowProject is left as the caller passed it.
            rowProject = rowProjects[0];

            return 0;
        }

        /// <summary>
        /// bFlag is true for AppendProjectList (list entry only, no
        /// access-group files). The caller already skips every file step in that case, so the
        /// row is the same either way.
        /// </summary>
        public int AddProject(String szProjectName, int iProjectAttribute, bool bFlag)
        {
            int iID = 0;
            try
            {
                DSPROJECT.D_ProjectRow rowProject = this.m_dsProject.D_Project.NewD_ProjectRow();
                rowProject.szName = szProjectName;
                rowProject.iProjectAttributeID = iProjectAttribute;
                // User-managed mode is set later, by SetUserManagedMode.
                rowProject.bUserManage = false;
                iID = ECDataSetSupport.GetID(this.m_dsProject, ECDefine.TABLENAME_PROJECT);
                // Casting to uint makes every negative ID exceed Int32.MaxValue.
                if ((uint)iID > (uint)System.Int32.MaxValue)
                {
                    return ECErrorDefine.ESDB2_RECORDIDMAXOVER_ERR;
                }
                rowProject.iID = iID;
                this.m_dsProject.D_Project.AddD_ProjectRow(rowProject);
                m_cProjectXMLDBSupport.SetUpdatedDataSetFlag();
            }
            catch
            {
                return ECErrorDefine.ESDB2_PROJECTADDFAIL_ERR;
            }

            return 0;
        }

        /// <summary>
        /// Removes the list record only; the caller writes the list.
        /// </summary>
        public int DeleteProject(String szProjectName)
        {
            DSPROJECT.D_ProjectRow[] rowProjects = null;
            int iRet = SelectProjectFromName(szProjectName, ref rowProjects);
            if (iRet != 0)
            {
                return iRet;
            }
            rowProjects[0].Delete();

            m_cProjectXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Changes the list record only; no folder on disk is renamed here.
        /// </summary>
        public int RenameProject(String szOldProjectName, String szNewProjectName)
        {
            DSPROJECT.D_ProjectRow[] rowProjects = null;
            int iRet = SelectProjectFromName(szOldProjectName, ref rowProjects);
            if (iRet != 0)
            {
                return iRet;
            }
            rowProjects[0].szName = szNewProjectName;

            m_cProjectXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Deletes the project's fixed files in the folder szProjectName of the workspace, then
        /// the folder once it is empty. The caller has already deleted the plain data files. When
        /// a file or the folder cannot be deleted, or other files remain, this returns
        /// FAILED_DELETE_DIR_OR_FILE, which the caller tolerates.
        /// </summary>
        public int DeleteRalatingFileFolder(String szProjectName)
        {
            int iRet = 0;
            bool bFailed = false;
            String szWorkspacePath = String.Empty;
            String szProjectPath = String.Empty;
            String[] arrFileFolderName;
            ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            szWorkspacePath = GetWorkspacePath();
            szProjectPath = Path.Combine(szWorkspacePath, szProjectName);

            String[] arrFileName = new String[] {
                ECDefine.XMLDBNAME_CHECKOUT,
                ECDefine.XMLDBNAME_PROJECTDATALIST,
                ECDefine.XMLDBNAME_LINKLABELHISTORY,
                ECDefine.XMLDBNAME_PROJECTLABEL,
                ECDefine.XMLDBNAME_PROJECTDATAPROTECTION,
                ECDefine.XMLDBNAME_PROJECTHISTORY,
                ECDefine.XMLDBNAME_STOREDPROJECTHISTORY,
                ECDefine.XMLDBNAME_USER,
                ECDefine.XMLDBNAME_SECURITYLEVEL,
                ECDefine.HISTORY_PROJECTDATA_STRAGENAME,
                ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME };
            for (int i = 0; i < arrFileName.Length; i++)
            {
                // A missing file counts as deleted. A failure does not stop the others.
                iRet = cDirSupport.DeleteFile(szProjectPath, arrFileName[i]);
                if (iRet != 0)
                {
                    bFailed = true;
                }
            }

            iRet = cDirSupport.GetFileFolderList(szProjectPath, out arrFileFolderName);
            if (iRet != 0)
            {
                return iRet;
            }
            if (1 <= arrFileFolderName.Length)
            {
                return (int)ECErrorDef.Code.FAILED_DELETE_DIR_OR_FILE;
            }
            iRet = cDirSupport.DeleteFolder(szWorkspacePath, szProjectName);
            if (iRet != 0)
            {
                return (int)ECErrorDef.Code.FAILED_DELETE_DIR_OR_FILE;
            }
            if (bFailed)
            {
                return (int)ECErrorDef.Code.FAILED_DELETE_DIR_OR_FILE;
            }

            return 0;
        }

        public int LookupProjectNameFromID(int iProjectID, ref String szProjectName)
        {
            int iRet = 0;

            // The list is reread from disk before searching.
            iRet = ReadProjectXMLDB();
            if (iRet != 0)
            {
                return iRet;
            }
            String szSelect = ECDataSetSupport.GetSelectStr(ECProjectManager.PROJECTID, iProjectID);
            DSPROJECT.D_ProjectRow[] rowProjects = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select(szSelect);
            if (rowProjects.Length == 0)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTEXIST_ERR;
            }
            if (rowProjects.Length > 1)
            {
                return ECErrorDefine.ESDB2_PROJECTMULTIEXIST_ERR;
            }
            szProjectName = rowProjects[0].szName;

            return 0;
        }

        public int LookupProjectIDFromName(String szProjectName, ref int iProjectID)
        {
            int iRet = 0;

            iRet = ReadProjectXMLDB();
            if (iRet != 0)
            {
                return iRet;
            }

            DSPROJECT.D_ProjectRow[] rowProjects = null;
            iRet = SelectProjectFromName(szProjectName, ref rowProjects);
            if (iRet != 0)
            {
                return iRet;
            }
            iProjectID = rowProjects[0].iID;

            return 0;
        }

        #endregion

        #region private method

        private String GetWorkspacePath()
        {
            String szWorkspacehomePath = String.Empty;
            String szWorkspaceName = String.Empty;

            m_cManager.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            m_cManager.m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);

            return Path.Combine(szWorkspacehomePath, szWorkspaceName);
        }

        private String GetProjectListPath()
        {
            return Path.Combine(GetWorkspacePath(), ECDefine.XMLDBNAME_PROJECTLIST);
        }

        /// <summary>
        /// Project names match without regard to case (RenameProject
        /// refuses the open project's name in any case, and a case-only rename must find the same
        /// ID), so the name lookups use the case-insensitive Select alone and not the ordinal
        /// ExtractDataRow step of the workspace manager.
        /// </summary>
        private int SelectProjectFromName(String szProjectName, ref DSPROJECT.D_ProjectRow[] rowProjects)
        {
            String szSelect = ECDataSetSupport.GetSelectStr(ECProjectManager.PROJECTNAME, szProjectName);
            DSPROJECT.D_ProjectRow[] rowSelect = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select(szSelect);
            if (rowSelect.Length == 0)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTEXIST_ERR;
            }
            if (1 < rowSelect.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTMULTIEXIST_ERR;
            }
            rowProjects = rowSelect;

            return 0;
        }

        private bool GetUserManageFromList(int iProjectID)
        {
            String szSelect = ECDataSetSupport.GetSelectStr(ECProjectManager.PROJECTID, iProjectID);
            DSPROJECT.D_ProjectRow[] rowProjects = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select(szSelect);
            if (rowProjects.Length != 1 || rowProjects[0].IsNull(ECProjectManager.PROJECTUSERMANAGE))
            {
                return false;
            }

            return rowProjects[0].bUserManage;
        }

        /// <summary>
        /// Sets bUserManage on the open project's row, found by the open ID, and the kept mode.
        /// The caller has read the list just before and writes it afterwards.
        /// </summary>
        private int SetUserManage(bool bUserManage)
        {
            if (!m_bOpen)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }
            String szSelect = ECDataSetSupport.GetSelectStr(ECProjectManager.PROJECTID, m_iOpenProjectID);
            DSPROJECT.D_ProjectRow[] rowProjects = (DSPROJECT.D_ProjectRow[])m_dsProject.D_Project.Select(szSelect);
            if (rowProjects.Length == 0)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTEXIST_ERR;
            }
            if (rowProjects.Length > 1)
            {
                return ECErrorDefine.ESDB2_PROJECTMULTIEXIST_ERR;
            }
            rowProjects[0].bUserManage = bUserManage;
            m_bUserManage = bUserManage;

            m_cProjectXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        #endregion
    }
}
