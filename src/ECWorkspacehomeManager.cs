/*
 * Holds the workspace home folder path that other managers read through GetWorkspacehomePath, and
 * creates or removes that folder's workspacelist.xml. Open and SetWorkspacehomePath both set the
 * path, and Close clears it to empty. Removal deletes the list file first and then the folder
 * itself, but only when nothing else is left in it.
 */
using System;
using System.IO;

namespace NorviLia
{
    public class ECWorkspacehomeManager
    {
        ECProjectDatabaseManager m_cManager;
        /// <summary>
        /// Not set in the constructor, so it starts false by field default until Open is called.
        /// </summary>
        bool m_bOpen;
        /// <summary>
        /// Read by ECWorkspaceManager to locate workspacelist.xml and each workspace folder.
        /// </summary>
        String m_szWorkspacehomePath;

        public ECWorkspacehomeManager(ECProjectDatabaseManager cManager)
        {
            m_cManager = cManager;
            m_szWorkspacehomePath = String.Empty;
        }

        #region other method

        public void SetWorkspacehomePath(String szWorkspacehomePath)
        {
            m_szWorkspacehomePath = szWorkspacehomePath;
        }
        public void GetWorkspacehomePath(ref String szWorkspacehomePath)
        {
            szWorkspacehomePath = m_szWorkspacehomePath;
        }
        #endregion

        #region IOInterface

        public int MakeInitialXMLDB()
        {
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

            // Creates workspacelist.xml directly in the home folder; a nonzero helper result is
            // returned as is.
            iRet = cDirSupport.MakeFile(m_szWorkspacehomePath, "workspacelist.xml");
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// Works on the stored home path. Path.GetFileName and GetDirectoryName split it for
        /// DeleteFolder, e.g. C:\data\home gives folder home under C:\data. If anything remains
        /// after the list file is deleted, it returns 0 and keeps the folder.
        /// </summary>
        public int DeleteRelatingFileFolder(String szWorkspacehomePath)
        {
            int iRet = 0;
            String szFolderName = String.Empty;
            String szParentFolderPath = String.Empty;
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

            iRet = cDirSupport.DeleteFile(m_szWorkspacehomePath, "workspacelist.xml");
            if (iRet != 0)
            {
                return iRet;
            }

            iRet = cDirSupport.GetFileFolderList(m_szWorkspacehomePath, out arrFileFolderName);
            if (iRet != 0)
            {
                return iRet;
            }
            if (1 <= arrFileFolderName.Length)
            {
                return 0;
            }
            szFolderName = Path.GetFileName(m_szWorkspacehomePath);
            szParentFolderPath = Path.GetDirectoryName(m_szWorkspacehomePath);
            iRet = cDirSupport.DeleteFolder(szParentFolderPath, szFolderName);
            if (iRet != 0)
            {
                return iRet;
            }

            return 0;
        }
        #endregion

        #region DBInterface

        /// <summary>
        /// Only stores the path and sets the open flag; nothing on disk is checked or created.
        /// </summary>
        public int Open(String szWorkspacehomePath)
        {
            m_szWorkspacehomePath = szWorkspacehomePath;
            m_bOpen = true;
            return 0;
        }
        public int Close()
        {
            m_bOpen = false;
            m_szWorkspacehomePath = String.Empty;
            return 0;
        }
        public bool IsOpen()
        {
            return m_bOpen;
        }
        #endregion
    }
}
