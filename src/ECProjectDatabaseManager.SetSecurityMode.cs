/*
 * Converts the open project into user-managed mode and registers a project administrator. It first
 * checks that the project is open and not yet user-managed, and that four XML files can be
 * written. It then validates the supplied level and user rows and works out the password hash.
 * Next it takes dup-file locks one after another, on checkout, securitylevel, user, dataprotection
 * and finally projectlist, and edits the in-memory data under each lock. The XML writes, the lock
 * release and the administrator login come at the end. Each failure after the first lock calls
 * CloseAllDupFile on the project folder before returning its code; once projectlist is locked,
 * that lock is closed as well.
 */
using System.IO;
using NorviLia;

namespace NorviLia
{
    public partial class ECProjectDatabaseManager
    {
        /// <summary>
        /// Returns an INTERFACE_RESULT_CODE as int, and NORMAL only when every step has passed.
        /// iPasswordKind says whether rowProjectAdministrator.szPassword is a plain password to
        /// hash or a value already hashed. Both row arguments are only read: the stored rows are
        /// fetched, or built from them, inside the method.
        /// </summary>
        public int SetSecurityModeProject(int iPasswordKind, DSSECURITYLEVEL.D_SecuritylevelRow rowProjectAdministratorsLevel, DSUSER.D_UserRow rowProjectAdministrator)
        {
            int iRet = 0;
            string szProjectFolderPath = string.Empty;
            string szPasswordHashValue = string.Empty;
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceName = string.Empty;
            string szEncryptedPasswordContractorsAdministrator = string.Empty;
            string szEncryptedPasswordSystem = string.Empty;
            // Both IDs stay 0 until the name lookups at the end fill them for the login.
            int iUserID, iSecuritylevelID;

            iUserID = iSecuritylevelID = 0;

            // The open check runs before the mode check, so a second call on an open project
            // returns ALREADYUSERMANAGED before any file is checked or locked.
            if (!m_cProjectMgr.IsOpen())
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_NOTOPEN;
            }
            if (m_cProjectMgr.IsUserManagedMode())
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_ALREADYUSERMANAGED;
            }
            // This path is both the directory of the three project XML files and the key for the
            // dup locks, so one CloseAllDupFile on it releases every lock taken under the project.
            m_cProjectMgr.GetProjectFullPath(ref szProjectFolderPath);


            // 作業対象ファイルの生成可否確認。
            ECDirectorySupport cDirSupport;
            // If the constructor throws, the exception is caught and EDIRSUP_CREATE_FAILED is
            // returned.
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return (int)INTERFACE_RESULT_CODE.EDIRSUP_CREATE_FAILED;
            }
            // Each check asks for FileMode.Create with FileAccess.Write. If any of the four target
            // files fails, the method stops before it takes a lock or changes data. The attributes
            // filled through ref are not used again in this method.
            FileAttributes cAttrSecuritylevel = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectFolderPath, "securitylevel.xml"), FileMode.Create, FileAccess.Write, ref cAttrSecuritylevel))
            {
                return (int)INTERFACE_RESULT_CODE.EDIRSUP_OPEN_ERROR;
            }
            FileAttributes cAttrUser = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectFolderPath, "user.xml"), FileMode.Create, FileAccess.Write, ref cAttrUser))
            {
                return (int)INTERFACE_RESULT_CODE.EDIRSUP_OPEN_ERROR;
            }
            FileAttributes cAttrProjectdataProtection = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectFolderPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write, ref cAttrProjectdataProtection))
            {
                return (int)INTERFACE_RESULT_CODE.EDIRSUP_OPEN_ERROR;
            }
            // projectlist.xml sits under the workspace home plus the workspace name, not under the
            // project folder. That is why its lock is released later with its own CloseDupFile
            // call.
            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);
            FileAttributes cAttrProject = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xml"), FileMode.Create, FileAccess.Write, ref cAttrProject))
            {
                return (int)INTERFACE_RESULT_CODE.EDIRSUP_OPEN_ERROR;
            }


            // Level rules: the name must be present and pass the character check, and the rank
            // must lie between MIN_SECURITYLEVELRANK and MAX_SECURITYLEBELRANK, both ends
            // included. A rank equal to the maximum passes; one above it returns
            // INVALID_SECURITYLEVELRANK.
            if (rowProjectAdministratorsLevel.IsszNameNull())
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_SECURITYLEVEL;
            }
            if (false == m_cUserMgr.CheckSecuritylevelNameCharactors(rowProjectAdministratorsLevel.szName))
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_SECURITYLEVEL;
            }
            if (rowProjectAdministratorsLevel.iRank < ECUserManager.MIN_SECURITYLEVELRANK || ECUserManager.MAX_SECURITYLEBELRANK < rowProjectAdministratorsLevel.iRank)
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_SECURITYLEVELRANK;
            }
            // The user name gets the same presence and character checks, both failing with
            // INVALID_USERNAME.
            if (rowProjectAdministrator.IsszNameNull())
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_USERNAME;
            }
            if (false == m_cUserMgr.CheckUserNameCharactors(rowProjectAdministrator.szName))
            {
                return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_USERNAME;
            }
            // With the SHA256 kind the password must be present and pass the character check, and
            // it is then hashed. With the SHAB256VALUE kind the string is taken as the hash as it
            // is, with no character check. Any other kind returns EINTERFACE_ARGUMENT.
            // szPasswordHashValue later goes to SetUser or AddUser.
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 == iPasswordKind)
            {
                if (rowProjectAdministrator.IsszPasswordNull())
                {
                    return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_PASSWORD;
                }
                if (false == m_cUserMgr.CheckPasswordCharactors(rowProjectAdministrator.szPassword))
                {
                    return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_PASSWORD;
                }
                iRet = m_cUserMgr.GetPasswordSHA256Value(rowProjectAdministrator.szPassword, ref szPasswordHashValue);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    return iRet;
                }
            }
            else if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE == iPasswordKind)
            {
                if (rowProjectAdministrator.IsszPasswordNull())
                {
                    return (int)INTERFACE_RESULT_CODE.ELECPRJMGR_INVALID_PASSWORD;
                }
                szPasswordHashValue = rowProjectAdministrator.szPassword;
            }
            else
            {
                return (int)INTERFACE_RESULT_CODE.EINTERFACE_ARGUMENT;
            }
            // The project data is read before any lock; GetProjectdataList relies on it later for
            // the protection rows.
            iRet = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                return iRet;
            }
            // Lock pattern: if IsOpenDupFile reports the lock already open, the call returns
            // ALREADY_OPEN; otherwise OpenDupFile is tried. From here on, each failure path
            // releases the locks taken so far.
            if (m_cDupSupport.IsOpenDupFile(szProjectFolderPath, "checkout.xmldup"))
            {
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_ALREADY_OPEN;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFolderPath, "checkout.xmldup"))
            {
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_NOT_OPEN;
            }

            // The checkout data is read under the checkout lock. If CheckCheckoutProjectdata
            // returns true, the mode change is refused with PROJECTDATAISCHECKOUT.
            iRet = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }
            if (m_cProjectdataMgr.CheckCheckoutProjectdata())
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.ELECPDMGR_PROJECTDATAISCHECKOUT;
            }

            // The securitylevel lock stays held until the writes at the end, together with the
            // locks taken before it.
            if (m_cDupSupport.IsOpenDupFile(szProjectFolderPath, "securitylevel.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_ALREADY_OPEN;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFolderPath, "securitylevel.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_NOT_OPEN;
            }
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // Upsert by name. If the level is found, it is forced to have admin and
            // create-projectdata permission, takes the input rank and has its scrap flag cleared;
            // the input's operation count and right are not copied in this branch. If it does not
            // exist, a new row is built. Any other result code aborts.
            DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel = null;
            iRet = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName", rowProjectAdministratorsLevel.szName), ref rowSecuritylevel);
            if (iRet == (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                rowSecuritylevel.bCreateProjectdataPermission = true;
                rowSecuritylevel.bAdminPermission = true;
                rowSecuritylevel.iRank = rowProjectAdministratorsLevel.iRank;
                rowSecuritylevel.bScrapFlag = false;
                iRet = m_cUserMgr.SetSecuritylevel(rowSecuritylevel);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }
            else if ((int)INTERFACE_RESULT_CODE.ELECUMGR_NOT_EXIST_SECURITYLEVEL == iRet)
            {
                DSSECURITYLEVEL cDsSecuritylevel = new DSSECURITYLEVEL();
                // The row comes from a fresh DSSECURITYLEVEL that only carries values to
                // AddSecuritylevel. A null operation count on the input becomes 0 and a null
                // operation right becomes an empty string.
                DSSECURITYLEVEL.D_SecuritylevelRow rowAddSecuritylevel = cDsSecuritylevel.D_Securitylevel.NewD_SecuritylevelRow();
                rowAddSecuritylevel.szName = rowProjectAdministratorsLevel.szName;
                rowAddSecuritylevel.bCreateProjectdataPermission =	true;
                rowAddSecuritylevel.bAdminPermission = true;
                rowAddSecuritylevel.iRank = rowProjectAdministratorsLevel.iRank;
                if (!rowProjectAdministratorsLevel.IsiOperationCountNull())
                {
                    rowAddSecuritylevel.iOperationCount = rowProjectAdministratorsLevel.iOperationCount;
                }
                else
                {
                    rowAddSecuritylevel.iOperationCount = 0;
                }
                if (!rowProjectAdministratorsLevel.IsszOperationRightNull())
                {
                    rowAddSecuritylevel.szOperationRight = rowProjectAdministratorsLevel.szOperationRight;
                }
                else
                {
                    rowAddSecuritylevel.szOperationRight = string.Empty;
                }
                iRet = m_cUserMgr.AddSecuritylevel(rowAddSecuritylevel);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
                // The level is fetched again after the add so rowSecuritylevel holds the stored
                // row and its iID. The user assignment and every protection row below need that
                // ID.
                iRet = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName", rowProjectAdministratorsLevel.szName), ref rowSecuritylevel);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }
            else
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // The user lock is taken only after the level exists, because the user is linked to
            // rowSecuritylevel.iID.
            if (m_cDupSupport.IsOpenDupFile(szProjectFolderPath, "user.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_ALREADY_OPEN;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFolderPath, "user.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_NOT_OPEN;
            }
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // Same upsert for the user. An existing user gets the new hash and level ID through
            // SetUser, a missing one is created through AddUser, and any other lookup result
            // aborts.
            DSUSER.D_UserRow rowUser = null;
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", rowProjectAdministrator.szName), ref rowUser);
            if (iRet == (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                iRet = m_cUserMgr.SetUser(rowUser.iID, szPasswordHashValue, rowSecuritylevel.iID);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }
            else if ((int)INTERFACE_RESULT_CODE.ELECUMGR_NOT_EXIST_USER == iRet)
            {
                iRet = m_cUserMgr.AddUser(rowProjectAdministrator.szName, szPasswordHashValue, rowSecuritylevel.iID);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }
            else
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // The DB2 administrator level is removed first, then the DB2 administrator user. If
            // either lookup or delete fails, the operation stops; the XML writes in this method
            // happen only at the end.
            DSSECURITYLEVEL.D_SecuritylevelRow rowProjectDB2AdministratorsLevel = null;
            iRet = m_cUserMgr.GetProjectDB2AdministratorsLevelInfo(ref rowProjectDB2AdministratorsLevel);
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }
            iRet = m_cUserMgr.DeleteSecuritylevel(rowProjectDB2AdministratorsLevel.iID);
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            DSUSER.D_UserRow rowProjectDB2Administrator = null;
            iRet = m_cUserMgr.GetProjectDB2AdministratorInfo(ref rowProjectDB2Administrator);
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }
            iRet = m_cUserMgr.DeleteUser(rowProjectDB2Administrator.iID);
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // This system user is optional: any lookup result other than NORMAL skips the block
            // without error. If the user exists, its password becomes the SHA-256 value of the
            // SYSTEMUSER_DNAVIZERO name constant, and its current level ID is kept.
            DSUSER.D_UserRow rowSystemDNaviZero = null;
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", ECUserManager.SYSTEMUSER_DNAVIZERO), ref rowSystemDNaviZero);
            if (iRet == (int)INTERFACE_RESULT_CODE.NORMAL) 
            {
                iRet = m_cUserMgr.GetPasswordSHA256Value(ECUserManager.SYSTEMUSER_DNAVIZERO, ref szEncryptedPasswordSystem);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
                iRet = m_cUserMgr.SetUser(rowSystemDNaviZero.iID, szEncryptedPasswordSystem, rowSystemDNaviZero.iSecuritylevelID);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL) 
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }

            // Same handling for SYSTEMUSER_COMPILER: skipped when absent, otherwise given the hash
            // of its name constant and kept at its own level.
            DSUSER.D_UserRow rowSystemCompiler = null;
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", ECUserManager.SYSTEMUSER_COMPILER), ref rowSystemCompiler);
            if (iRet == (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                iRet = m_cUserMgr.GetPasswordSHA256Value(ECUserManager.SYSTEMUSER_COMPILER, ref szEncryptedPasswordContractorsAdministrator);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
                iRet = m_cUserMgr.SetUser(rowSystemCompiler.iID, szEncryptedPasswordContractorsAdministrator, rowSystemCompiler.iSecuritylevelID);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }

            // The dataprotection lock is taken only now, after the user changes, and just before
            // the protection data is read and extended.
            if (m_cDupSupport.IsOpenDupFile(szProjectFolderPath, "dataprotection.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_ALREADY_OPEN;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFolderPath, "dataprotection.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_NOT_OPEN;
            }
            iRet = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // This list comes from the project data read before the first lock.
            DSPROJECTDATA.D_ProjectdataRow[] rowsProjectdataList = null;
            iRet = m_cProjectdataMgr.GetProjectdataList(ref rowsProjectdataList);
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return iRet;
            }

            // One row object is reused for every entry. Full control and the administrator's level
            // ID are set once, and only iProjectdataID changes on each pass. For project data IDs
            // 4, 7 and 9 there are three AddProjectdataProtection calls, each with the same level
            // ID. An empty list adds no rows.
            DSPROJECTDATAPROTECTION cDsProjectdataProtection = new DSPROJECTDATAPROTECTION();
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection = cDsProjectdataProtection.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
            m_cProjectdataMgr.SetProjectdataProtectionFullcontrol(ref rowProjectdataProtection);
            rowProjectdataProtection.iSecuritylevelID = rowSecuritylevel.iID;
            for (int i = 0; i < rowsProjectdataList.Length; i++) 
            {
                rowProjectdataProtection.iProjectdataID = rowsProjectdataList[i].iID;
                iRet = m_cProjectdataMgr.AddProjectdataProtection(rowProjectdataProtection);
                if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                    return iRet;
                }
            }

            // The workspace-level lock is checked and opened under its own folder. If that fails,
            // only the project-folder locks are open, so only those are closed.
            if (m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_ALREADY_OPEN;
            }
            if (false == m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                return (int)INTERFACE_RESULT_CODE.EDUPSUP_NOT_OPEN;
            }
            // From here on, failures release both the project-folder locks and the projectlist
            // lock.
            iRet = m_cProjectMgr.ReadProjectXMLDB();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
                return iRet;
            }
            // The user-managed flag is set on the project data loaded just above and reaches disk
            // through WriteProjectXMLDB below.
            iRet = m_cProjectMgr.SetUserManagedMode();
            if (iRet != (int)INTERFACE_RESULT_CODE.NORMAL)
            {
                m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
                m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
                return iRet;
            }
            // The four XML databases are written while their locks are still held, and only then
            // are both lock groups released.
            m_cUserMgr.WriteSecuritylevelXMLDB();
            m_cUserMgr.WriteUserXMLDB();
            m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
            m_cProjectMgr.WriteProjectXMLDB();
            m_cDupSupport.CloseAllDupFile(szProjectFolderPath);
            m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

            // The IDs are looked up again by name, so the login uses the IDs stored by the add or
            // set steps above.
            m_cUserMgr.LookupSecuritylevelIDFromName(true, rowProjectAdministratorsLevel.szName, ref iSecuritylevelID);
            m_cUserMgr.LookupUserIDFromName(rowProjectAdministrator.szName, ref iUserID);
            m_cUserMgr.Login(iUserID, iSecuritylevelID);

            return (int)INTERFACE_RESULT_CODE.NORMAL;
        }
    }
}
