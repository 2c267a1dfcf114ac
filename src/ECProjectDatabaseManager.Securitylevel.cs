using System.IO;
using System.Security.Cryptography;

using ECCabUtil;

using DSSECURITYLEVEL = NorviLia.DSSECURITYLEVEL;
using DSUSER = NorviLia.DSUSER;


namespace NorviLia
{
	//ECProjectDatabaseManager class
	public partial class ECProjectDatabaseManager
	{
		////////////////////////////////////////////////////////////////////
		///Interface
		////////////////////////////////////////////////////////////////////

		//Change User Securitylevel
		public int
		ChangeUserSecuritylevel(
			string szUserName,
			string szNewSecuritylevelName
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// The operator must be allowed to manage both the user's current level and the new
			// level. Every return after the lock file opens closes USER_XMLDUP first.
			string	szProjectPath = string.Empty;
			int		iCurrentSecuritylevelID = 0;		//Current User(operator) Securitylevel


			//check security-mode-project
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			// Only a project opened in security mode can change levels. This check runs before any
			// name check or file access.
			if(IRET.NORMAL != iRetCode)	return (iRetCode);

			//check legal username
			if(!ECStringSupport.CheckStringNGChars(szUserName, ECUserManager.USERNAME_NGCHAR))
				return(IRET.REG_LOGIN_USERNAME_ERROR);
			//check legal username end
			if(!ECStringSupport.CheckStringEndNGChars(szUserName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
				return(IRET.REG_LOGIN_USERNAME_ERROR);


			//check legal securitylevelname
			if(!ECStringSupport.CheckStringNGChars(szNewSecuritylevelName, ECUserManager.SECURITYLEVELNAME_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);
			//check legal securitylevelname end
			if(!ECStringSupport.CheckStringEndNGChars(szNewSecuritylevelName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);

			//Get ProjectPath
			m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECUserManager.USER_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath, ECUserManager.USER_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

			//Read User XMLDB
			iRetCode = m_cUserMgr.ReadUserXMLDB();
			// USER_XMLDUP is held from here until the user file is written, so every early return
			// below closes it first.
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				//ReadXML Error
				return(iRetCode);
			}

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				//ReadXML Error
				return(iRetCode);
			}

			//Get TargetUser Info
			DSUSER.D_UserRow		rowTargetUser = null;
			// The user is looked up by name only. A missing user returns GetUserInfo's own code.
			iRetCode = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowTargetUser);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				//Get UserInfo Error
				return(iRetCode);
			}

			//Get New Securitylevel Info
			DSSECURITYLEVEL.D_SecuritylevelRow	rowNewSecuritylevel = null;
			// The new level is looked up by name, so the name checks above decide which names can
			// match. A name with forbidden characters is reported as no such level, not as a bad
			// name.
			iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName", szNewSecuritylevelName), ref rowNewSecuritylevel);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				//Get securitylevelName Error
				return(iRetCode);
			}

			// Check Securitylevel active
			if(rowNewSecuritylevel.bScrapFlag)
			{
				//Colse DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				// A scrapped (deleted) level cannot be assigned to a user.
				return(IRET.MNG_SECURITYLEVEL_DELETED);
			}

			//Check User Securitylevel
			m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentSecuritylevelID);
			// A current level of 0 means nobody is logged in. No permission check can pass then.
			if(0 == iCurrentSecuritylevelID)		//when nobody logined
			{
				//Colse DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				return(ECErrorDefine.ESDB2_USERNOTLOGIN_ERR);
			}
			//check current user management permission
			if(!m_cUserMgr.CheckUserManagementPermission(iCurrentSecuritylevelID, rowTargetUser.iSecuritylevelID))
			{
				//Colse DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				// This check runs against the target user's present level, so an operator cannot
				// take a user out of a level they do not manage.
				return(IRET.MNG_NO_CHANGE_USER_SECURITYLEVEL);
			}
			//check Management permmision for target securitylevel
			if(!m_cUserMgr.CheckUserManagementPermission(iCurrentSecuritylevelID, rowNewSecuritylevel.iID))
			{
				//Colse DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				// This second check runs against the new level, so an operator cannot move a user
				// into a level they do not manage.
				return(IRET.MNG_CHANGE_USER_TO_NONMGMT_SECURITYLEVEL);
			}

			//Improve User
			iRetCode = m_cUserMgr.SetUser(rowTargetUser.iID, rowTargetUser.szPassword, rowNewSecuritylevel.iID);
			// SetUser gets the stored password back, so only the level ID changes.
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

				//improve error
				return(iRetCode);
			}

			//Write User XMLDB
			iRetCode = m_cUserMgr.WriteUserXMLDB();

			//Close DupFile
			m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.USER_XMLDUP);

			//Return
			return(iRetCode);			//include error, normal
		}

		//Change User Securitylevel
		public int
		ChangeUserSecuritylevel(
			string szUserName,
			int iSecuritylevelID
		)
		{
			//Declaration
			string	szNewSecuritylevelName = string.Empty;		//securitylevel name
			// This overload only maps the ID to a name. The name overload repeats the mode check,
			// reads the files and takes the lock.
			int		iRetCode = IRET.NORMAL;


			//check security-mode-project
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)	return (iRetCode);

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				return(iRetCode);
			}

			//get target securitylevelname
			iRetCode = m_cUserMgr.LookupSecuritylevelNameFromID(iSecuritylevelID, ref szNewSecuritylevelName);
			// An unknown ID returns the lookup's code before any lock file is opened.
			if(IRET.NORMAL != iRetCode)	return(iRetCode);
		
			//set securitylevel
			return (ChangeUserSecuritylevel(szUserName, szNewSecuritylevelName));	//include error
		}

		//Clean UserID
		public int
		CleanUserID(
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// Clears user IDs across the user, projectdata, history, stored history and label
			// files. It stops while any projectdata is checked out. All five files are locked and
			// read before anything changes, so a failure before the writes leaves them untouched.
			// Every file is written; the first failed write's code is returned.
			int		iCurrentUserID = 0;
			int		iWriteRetCode = IRET.NORMAL;
			string	szProjectPath = string.Empty;

			//Check Assumptions
			ECDirectorySupport	cDirSupport = null;
			try
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch
			{
				// If the directory helper cannot be built, the method stops before any lock file
				// is opened.
				return(IRET.SYS_DIRECTORYSUPPORT_INIT_ERROR);
			}
			//if no open project
			if(!m_cProjectMgr.IsOpen())
				return(IRET.PJT_NO_OPEN);
		
			//Check Current User
			m_cUserMgr.GetCurrentUser(ref iCurrentUserID);
			if(IRET.NORMAL != iCurrentUserID)					//User logined
				return (IRET.REG_LOGIN_EXIST);

			//Read ProjectdataXMLDB
			iRetCode = m_cProjectdataMgr.ReadProjectdataXMLDB();
			// The projectdata file is read before the checkout lock is taken. The checkout file is
			// read under its own lock below.
			if(IRET.NORMAL != iRetCode)		return(iRetCode);

			//get project path
			m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECProjectdataManager.PROJECTDATA_CHECKOUT_XML_DUP))
				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath, ECProjectdataManager.PROJECTDATA_CHECKOUT_XML_DUP))
				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

			//Read ProjectdataCheckoutXMLDB
			iRetCode = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
			// From here on every failure calls CloseAllDupFile, which releases every lock taken so
			// far in this call, including the checkout lock.
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Read Error
				return(iRetCode);
			}

			//Check Checkout Projectdata
			if(m_cProjectdataMgr.CheckCheckoutProjectdata())
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Checked out projectdata exist
				return(IRET.PJT_CHECKOUT_PROJECTDATA_EXIST);
			}

			//Check if open "user.xml"
			FileAttributes	aInvalidAttribute = 0;
			// Each target file must be openable for writing with FileMode.Create before its lock
			// file is opened. If another process holds it, the method stops here. The same pattern
			// repeats for each file below.
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_USER_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Written by other process
				return(IRET.SYS_FILE_WRITE_BY_OTHER);
			}

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECUserManager.USER_XMLDUP))		//should not happen
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				// A lock still open at this point is treated like one held elsewhere, and all
				// locks are released.
				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
			}

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECUserManager.USER_XMLDUP))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);
			}

			//Check if open "projectdatalist.xml"
			FileAttributes	aInvalidAttribute2 = 0;
			// The projectdata list file is checked by a literal name here; the other files use
			// ECFileDefine names.
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write, ref aInvalidAttribute2))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Written by other process
				return(IRET.SYS_FILE_WRITE_BY_OTHER);
			}

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECProjectdataManager.PROJECTDATA_XML_DUP))		//should not happen
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
			}

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECProjectdataManager.PROJECTDATA_XML_DUP))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);
			}

			//Check if open "history.xml"
			FileAttributes	aInvalidAttribute3 = 0;
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_HISTORY_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute3))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Written by other process
				return(IRET.SYS_FILE_WRITE_BY_OTHER);
			}

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECHistoryManager.HISTORY_XML_DUP))		//should not happen
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
			}

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECHistoryManager.HISTORY_XML_DUP))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);
			}

			//Check if open "storedhistory.xml"
			FileAttributes	aInvalidAttribute4 = 0;
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_STOREDHISTORY_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute4))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Written by other process
				return(IRET.SYS_FILE_WRITE_BY_OTHER);
			}

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECHistoryManager.STOREDHISTORY_XML_DUP))		//should not happen
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
			}

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECHistoryManager.STOREDHISTORY_XML_DUP))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);
			}

			//Check if open "label.xml"
			FileAttributes	aInvalidAttribute5 = 0;
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_LABEL_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute5))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				//Written by other process
				return(IRET.SYS_FILE_WRITE_BY_OTHER);
			}

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECLabelManager.LABEL_XML_DUP))		//should not happen
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
			}

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECLabelManager.LABEL_XML_DUP))
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);
			}

			//Read User XMLDB
			iRetCode = m_cUserMgr.ReadUserXMLDB();
			// The five XML databases are read only after every lock is held, so CleanUserID sees
			// one consistent set.
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(iRetCode);
			}

			//Read Projectdata XMLDB
			iRetCode = m_cProjectdataMgr.ReadProjectdataXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(iRetCode);
			}

			//Read History XMLDB
			iRetCode = m_cHistoryMgr.ReadXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(iRetCode);
			}

			//Read Stored History XMLDB
			iRetCode = m_cHistoryMgr.ReadStoredXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(iRetCode);
			}

			//Read Label XMLDB
			iRetCode = m_cLabelMgr.ReadXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				return(iRetCode);
			}

			//Clean UserID
			iRetCode = m_cUserMgr.CleanUserID();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseAllDupFile(szProjectPath);

				// SYS_XML_DB_NOT_CHANGED means there was nothing to clear. It is reported as
				// success, and no file is written.
				if(IRET.SYS_XML_DB_NOT_CHANGED == iRetCode)
					return(IRET.NORMAL);
				else
					return(iRetCode);
			}

			//Write User XMLDB
			iRetCode = m_cUserMgr.WriteUserXMLDB();

			//write projectdata
			iWriteRetCode = m_cProjectdataMgr.WriteProjectdataXMLDB();
			if(IRET.NORMAL == iRetCode)	iRetCode = iWriteRetCode;

			//write history
			iWriteRetCode = m_cHistoryMgr.WriteXMLDB();
			if(IRET.NORMAL == iRetCode)	iRetCode = iWriteRetCode;
			//write stored history
			iWriteRetCode = m_cHistoryMgr.WriteStoredXMLDB();
			if(IRET.NORMAL == iRetCode)	iRetCode = iWriteRetCode;

			//write label
			iWriteRetCode = m_cLabelMgr.WriteXMLDB();
			if(IRET.NORMAL == iRetCode)	iRetCode = iWriteRetCode;

			//Close DupFile
			m_cDupSupport.CloseAllDupFile(szProjectPath);


			//Return
			return(iRetCode);		//include error, normal
		}

		//Get Securitylevel-list. only for AccessRight-mode, management-mode-project
		public int
		GetSecuritylevelList(
			ref DSSECURITYLEVEL.D_SecuritylevelRow[]	rowSecuritylevel	//Securitylevel-list
		)
		{
			//Declaration
			int		iRetCode		= IRET.NORMAL;

			// Holds the current operator's security level ID, not a user ID. 0 means nobody is
			// logged in.
			int		iCurrentSecuritylevelID = 0;

			DSSECURITYLEVEL.D_SecuritylevelRow[]	rowCurrentSecuritylevel=null;


			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);


			//get current securitylevel
			m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentSecuritylevelID);

			//get current securitylevel rank
			iRetCode = m_cUserMgr.GetSecuritylevelList(IP_Securitylevel.EQAL_TYPE, ECDataSetSupport.GetSelectStr("iID",iCurrentSecuritylevelID), ref rowCurrentSecuritylevel);
			// The filter matches the operator's own level by ID. That row's rank decides what the
			// list may include.
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);
			// A logged-in operator must match exactly one level row. When nobody is logged in the
			// row is never read, so an empty result is allowed. An operator at the system rank
			// gets every level; anyone else, including nobody logged in, gets every level except
			// the system rank.
			if((0 != iCurrentSecuritylevelID) && (1 != rowCurrentSecuritylevel.Length))
				return(IRET.MNG_SECURITYLEVEL_COUNT_ILLEGAL);

			//get securitylist only less than current securitylevel
			if((0 != iCurrentSecuritylevelID) && (ECUserManager.SYSTEMSECURITYLEVEL_RANK == rowCurrentSecuritylevel[0].iRank))
				iRetCode = m_cUserMgr.GetSecuritylevelList(IP_Securitylevel.EQAL_TYPE, string.Empty, ref rowSecuritylevel);
			else
				iRetCode = m_cUserMgr.GetSecuritylevelList(IP_Securitylevel.EQAL_TYPE, "Not " + ECDataSetSupport.GetSelectStr("iRank",ECUserManager.SYSTEMSECURITYLEVEL_RANK), ref rowSecuritylevel);

			// The return code of the list call is passed on as it is.
			return(iRetCode);		//include error, normal
		}

		//Create Securitylevel
		public int
		CreateSecuritylevel(
			int iOperationMode,
			int iDataAccessRightMode,
			DSSECURITYLEVEL.D_SecuritylevelRow	rowSecuritylevel	//Securitylevel info
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// Modes: ALLCREATE locks, reads, adds, writes and unlocks in one call.
			// CREATE_DATABASE_ONLY locks and reads on the first call, sets
			// m_bSecuritylevelXMLDBLock and adds rows without writing. Later calls reuse the
			// loaded data. SUPERVISE writes the batch, closes the lock and clears the flag.
			string	szProjectPath = string.Empty;		//project Path


			int		iCurrentSecuritylevelID = 0;
			DSSECURITYLEVEL.D_SecuritylevelRow		rowReservedSecuritylevel	= null;	//with same name
			DSSECURITYLEVEL.D_SecuritylevelRow		rowSameRankSecuritylevel	= null;	//with same rank
			DSSECURITYLEVEL.D_SecuritylevelRow		rowUpperSecuritylevel = null;	//upper securitylevel, include project admins
			DSSECURITYLEVEL.D_SecuritylevelRow		rowLowerSecuritylevel = null;	//lower securitylevel
			DSSECURITYLEVEL.D_SecuritylevelRow[]	rowAllSecuritylevel = null;	//all securitylevel

			//Create Securitylevel Info
			int		iSecuritylevelID = 0;

			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			// SUPERVISE with no batch pending does nothing and reports success.
			if ((((int)OperationModeFlag.SUPERVISE) == iOperationMode) && (!m_bSecuritylevelXMLDBLock))
				return(IRET.NORMAL);

			//if create securitylevel
			if (((int)OperationModeFlag.SUPERVISE) != iOperationMode)
			{
				//securitylevelname check
				if(!m_cUserMgr.CheckSecuritylevelNameCharactors(rowSecuritylevel.szName))
					return (IRET.MNG_SECURITYLEVELNAME_ILLEGAL_CHAR);

				//securitylevel rank range check
				if((rowSecuritylevel.iRank < ECUserManager.MIN_SECURITYLEVELRANK) || (ECUserManager.MAX_SECURITYLEBELRANK < rowSecuritylevel.iRank))
					return (IRET.MNG_SECURITYLEVELRANK_ILLEGAL_RANGE);
			}

			//get project path
			m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

			//prepare writing
			if((int)OperationModeFlag.ALLCREATE == iOperationMode || (((int)OperationModeFlag.CREATE_DATABASE_ONLY) == iOperationMode && (!m_bSecuritylevelXMLDBLock)))
			{
				//Check Target File Existance and Open
				ECDirectorySupport	cDirSupport = null;
				try
				{
					cDirSupport = new ECDirectorySupport();
				}
				catch
				{
					return(IRET.SYS_DIRECTORYSUPPORT_INIT_ERROR);
				}
				FileAttributes	aInvalidAttribute = 0;
				FileAttributes	aInvalidAttribute1 = 0;
				// Both the securitylevel and dataprotection files must be writable before the lock
				// is taken. The protection step at the end writes the latter.
				if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_SECURITYLEVEL_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute))
					return(IRET.SYS_FILE_WRITE_BY_OTHER);
				if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_DATAPROTECTION_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute1))
					return(IRET.SYS_FILE_WRITE_BY_OTHER);

				//Check if open DupFile
				if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP))
					return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
				//open securitylevel dupfile
				if(!m_cDupSupport.OpenDupFile(szProjectPath , ECUserManager.SECURITYLEVEL_XMLDUP))
					return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

				//Read Securitylevel XMLDB
				iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
				// On a failed read, ALLCREATE releases every lock, CREATE_DATABASE_ONLY its own.
				if(IRET.NORMAL != iRetCode)
				{
					//Close DupFile
					if(((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					else
						m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

					//Improve error
					return(iRetCode);
				}

				//Set Lock(lock)
				if(((int)OperationModeFlag.CREATE_DATABASE_ONLY) == iOperationMode)
					m_bSecuritylevelXMLDBLock = true;
			}

			//create securitylevelinfo from here
			if(((int)OperationModeFlag.SUPERVISE) != iOperationMode)
			{
				//Get ProjectAdministrators Securitylevelvel Info
				DSSECURITYLEVEL.D_SecuritylevelRow	rowPJTAdmins = null;
				iRetCode = m_cUserMgr.GetProjectAdministratorsLevelInfo(ref rowPJTAdmins);
				// The project administrators' rank is the ceiling. A requested rank greater than
				// theirs is refused.
				if(IRET.NORMAL != iRetCode)
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (iRetCode);
				}

				//check Securitylevel rank larger than ProjectAdministrators Securitylevel
				if(rowPJTAdmins.iRank < rowSecuritylevel.iRank)
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (IRET.MNG_SECURITYLEVELRANK_ILLEGAL_RANGE);
				}

				//Get Current User Securitylevel
				m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentSecuritylevelID);
				// 0 means nobody is logged in. From here on, error paths close lock files only in
				// ALLCREATE mode.
				if(0 == iCurrentSecuritylevelID)		//when nobody logined
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//current user not exist
					return (ECErrorDefine.ESDB2_USERNOTLOGIN_ERR);
				}

				//Check Securitylevel Control Management Permission
				if(!m_cUserMgr.CheckProjectPermission(iCurrentSecuritylevelID, ECUserManager.OPERATIONFLAG_PERMISSION))
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//project permissioin deny
					return (IRET.MNG_NO_SECURITYLEVELCONTROL_PERMISSION);
				}

				//Decide Securitylevel With Same Name Is Not Reserved
				iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName", rowSecuritylevel.szName), ref rowReservedSecuritylevel);
				// A row with the same name that is active blocks creation. A scrapped one is kept
				// in rowReservedSecuritylevel and restored below instead of adding a new row.
				// MNG_NO_SECURITYLEVEL means the name is free. Any other code aborts.
				if(IRET.NORMAL == iRetCode)		//rowIR is got
				{
					//Check Scrap Flag
					if(!rowReservedSecuritylevel.bScrapFlag)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//securitylevelname is in use error
						return (IRET.MNG_SECURITYLEVELNAME_IN_USE);
					}
				}
				else	//rowIR is not got
				{
					if(IRET.MNG_NO_SECURITYLEVEL != iRetCode)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//decide securitylevel error
						return (iRetCode);
					}
				}

				//Decide Securitylevel With Same Rank Is Not Reserved
				iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("iRank", rowSecuritylevel.iRank), ref rowSameRankSecuritylevel);
				// A scrapped row may hold the same rank only if it also has the requested name,
				// i.e. it is the row being restored. Otherwise the rank counts as in use.
				if(IRET.NORMAL == iRetCode)		//rowIR is got
				{
					//Check Scrap Flag
					if(!rowSameRankSecuritylevel.bScrapFlag)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//securitylevelrank is in use error
						return (IRET.MNG_SECURITYLEVELRANK_IN_USE);
					}

					//Check securitylevelname same
					if(rowSecuritylevel.szName != rowSameRankSecuritylevel.szName)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//securitylevelrank is in use error
						return (IRET.MNG_SECURITYLEVELRANK_IN_USE);
					}
				}
				else	//rowIR is not got
				{
					if(IRET.MNG_NO_SECURITYLEVEL != iRetCode)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//decide securitylevel error
						return (iRetCode);
					}
				}

				//Get Securitylevel Info for upper rank nearest target securitylevel
				iRetCode = m_cUserMgr.GetSecuritylevelInfoForUpperRankNearestTarget(rowSecuritylevel.iRank, ref rowUpperSecuritylevel);
				// A level above the new rank must exist. The administrators' level at the ceiling
				// satisfies this for any accepted rank.
				if(IRET.NORMAL != iRetCode)
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (iRetCode);
				}

				//Get Securitylevel Info for lower rank nearest target securitylevel
				iRetCode = m_cUserMgr.GetSecuritylevelInfoForLowerRankNearestTarget(rowSecuritylevel.iRank, ref rowLowerSecuritylevel);
				// MNG_NO_RECORD means the new level would be the lowest. iRetCode then picks the
				// two-argument (upper only) or three-argument (upper and lower) permission check
				// below.
				if((IRET.NORMAL != iRetCode) && (iRetCode != IRET.MNG_NO_RECORD))
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (iRetCode);
				}

				//Check Project Creating Projectdata Permission for upper securitylevel
				if ((IRET.MNG_NO_RECORD == iRetCode) && (!m_cUserMgr.CheckSettingPermission(rowSecuritylevel.bCreateProjectdataPermission, rowUpperSecuritylevel.bCreateProjectdataPermission)))
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//No permission about creating projectdata under this securitylevel
					return(IRET.MNG_SECURITYLEVEL_CAN_NOT_CREAET_PROJECTDATA);
				}
				//Check Project Creating Projectdata Permission for upper, lower securitylevel
				if ((IRET.NORMAL == iRetCode) && (!m_cUserMgr.CheckSettingPermission(rowSecuritylevel.bCreateProjectdataPermission, rowUpperSecuritylevel.bCreateProjectdataPermission, rowLowerSecuritylevel.bCreateProjectdataPermission)))
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//No permission about creating projectdata under this securitylevel
					return(IRET.MNG_SECURITYLEVEL_CAN_NOT_CREAET_PROJECTDATA);
				}

				//Get All Securitylevel list
				iRetCode = m_cUserMgr.GetSecuritylevelList(IP_Securitylevel.EQAL_TYPE, "Not " + ECDataSetSupport.GetSelectStr("iRank",ECUserManager.SYSTEMSECURITYLEVEL_RANK), ref rowAllSecuritylevel);
				// The count uses every row except the system rank, and the filter does not exclude
				// scrapped rows. Reaching MAX_SECURITYLEVELCOUNT refuses the request, whether it
				// would create or restore.
				if(IRET.NORMAL != iRetCode)
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (iRetCode);
				}
				//Check Securitylevel Count
				if(ECUserManager.MAX_SECURITYLEVELCOUNT <= rowAllSecuritylevel.Length)
				{
					//DupFile Close
					if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
					{
						m_cDupSupport.CloseAllDupFile(szProjectPath);
					}

					//decide securitylevel error
					return (IRET.MNG_MAXOVER_SECURITYLEVELCOUNT);
				}

				//decide create or restore
				if(rowReservedSecuritylevel != null)	//restore
				{
					//make securitylevel active
					rowReservedSecuritylevel.bScrapFlag = false;

					//set securitylevel info
					rowReservedSecuritylevel.iRank		= rowSecuritylevel.iRank;
					// On restore, only the rank, the create-projectdata permission and the
					// operation count and rights come from the request. The name, ID and other
					// permission flags keep their stored values.
					rowReservedSecuritylevel.bCreateProjectdataPermission = rowSecuritylevel.bCreateProjectdataPermission;
					rowReservedSecuritylevel.iOperationCount = rowSecuritylevel.iOperationCount;
					rowReservedSecuritylevel.szOperationRight = rowSecuritylevel.szOperationRight;

					iRetCode = m_cUserMgr.SetSecuritylevel(rowReservedSecuritylevel);
					if(IRET.NORMAL != iRetCode)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//create Securitylevel error
						return (iRetCode);
					}
				}
				else		//create
				{
					//set securitylevel info
					iRetCode = m_cUserMgr.AddSecuritylevel(rowSecuritylevel);
					if(IRET.NORMAL != iRetCode)
					{
						//DupFile Close
						if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
						{
							m_cDupSupport.CloseAllDupFile(szProjectPath);
						}

						//create Securitylevel error
						return (iRetCode);
					}
				}
			}

			//write securitylevel
			if((((int)OperationModeFlag.CREATE_DATABASE_ONLY) != iOperationMode ))
			{
				//write securitylevel xmldb
				iRetCode = m_cUserMgr.WriteSecuritylevelXMLDB();

				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				//Reset Lock(lock)
				m_bSecuritylevelXMLDBLock = false;

				//Write SecuritylevelInfo Error
				if(iRetCode != IRET.NORMAL)
				{
					//Close DupFile
					m_cDupSupport.CloseDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP);

					//Reset Lock(lock)
					m_bDataprotectionXMLDBLock = false;
					// The protection step is skipped, so the dataprotection lock and its flag are
					// released here as well.
					return (iRetCode);
				}
			}

			//get securitylevnevelid
			if (((int)OperationModeFlag.SUPERVISE) != iOperationMode)
			{
				// While a CREATE_DATABASE_ONLY batch holds the lock, the ID is looked up with
				// false; after a write the lock is cleared and true is passed.
				if(m_bSecuritylevelXMLDBLock)
					iRetCode = m_cUserMgr.LookupSecuritylevelIDFromName(false, rowSecuritylevel.szName, ref iSecuritylevelID);
				else
					iRetCode = m_cUserMgr.LookupSecuritylevelIDFromName(true, rowSecuritylevel.szName, ref iSecuritylevelID);
				if(iRetCode != IRET.NORMAL)
				{
					// In SUPERVISE mode no lookup happens, and iSecuritylevelID stays 0 for the
					// protection step.
					return (iRetCode);
				}
			}

			// Protection records for the level are created after the level itself is stored. Its
			// result is returned as the method result.
			return LocalCreateLackProjectdataProtection(iOperationMode, iDataAccessRightMode, iSecuritylevelID, rowSecuritylevel.iRank);	//include error, normal

		}

		//Delete Securitylevel
		public int
			DeleteSecuritylevel(
			string szSecuritylevelName		//security-level name
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// Holds the current operator's security level ID. 0 means nobody is logged in.
			int		iCurrentSecuritylevelID = 0;
			string	szProjectPath = string.Empty;
			DSSECURITYLEVEL.D_SecuritylevelRow	rowSecuritylevelInfo = null;	//Securitylevel info
			DSUSER.D_UserRow[]		rowUser = null;			//if find user with level maked by securitylevel

			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			// The name checks below report a bad name as no such level, matching the change and
			// restore methods.
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			//securitylevelname check
			if(!ECStringSupport.CheckStringNGChars(szSecuritylevelName, ECUserManager.SECURITYLEVELNAME_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);

			//last character of securitylevelname check
			if(!ECStringSupport.CheckStringEndNGChars(szSecuritylevelName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);

			//Get Project Path
			m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECUserManager.SECURITYLEVEL_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return(iRetCode);
			}

			//Get Current User Securitylevel
			m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentSecuritylevelID);
			if(iCurrentSecuritylevelID == 0)		//when nobody logined
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (ECErrorDefine.ESDB2_USERNOTLOGIN_ERR);
			}

			//Check Project Management Permission
			if(!m_cUserMgr.CheckProjectPermission(iCurrentSecuritylevelID, ECUserManager.OPERATIONFLAG_PERMISSION))
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (IRET.MNG_NO_SECURITYLEVELCONTROL_PERMISSION);
			}

			//Get Securitylevel Info
			iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName",szSecuritylevelName) + " AND Not " + ECDataSetSupport.GetSelectStr("iRank",ECUserManager.SYSTEMSECURITYLEVEL_RANK), ref rowSecuritylevelInfo);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}

			//Check Securitylevel active
			if(rowSecuritylevelInfo.bScrapFlag)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				// A level already scrapped cannot be deleted again.
				return (IRET.MNG_SECURITYLEVEL_DELETED);
			}

			//Check Securitylevel is Administrators
			if(rowSecuritylevelInfo.bAdminPermission)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				//Delete Administrator's securitylevel
				return (IRET.MNG_DELETE_PROJECT_ADMIN_SECURITYLEVEL);
			}

			//Read User XMLDB
			iRetCode = m_cUserMgr.ReadUserXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}

			//Check User with same securitylevel is not exist
			iRetCode = m_cUserMgr.GetUserList(ECDataSetSupport.GetSelectStr("iSecuritylevelID", rowSecuritylevelInfo.iID) + ECDataSetSupport.SCRAP_FALSE_AND, ref rowUser);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}
			// Any user whose level ID matches blocks the deletion. Users must be moved off the
			// level first.
			if(1 <= rowUser.Length)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (IRET.MNG_EXIST_USER_SAME_LEVEL);
			}

			//Delete Securitylevel
			iRetCode = m_cUserMgr.DeleteSecuritylevel(rowSecuritylevelInfo.iID);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}

			//WriteXMLDB
			iRetCode = m_cUserMgr.WriteSecuritylevelXMLDB();

			//Close DupFile
			m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

			// The lock is closed whatever the write returns. The write's code is the result.
			return (iRetCode);	//include normal, error
		}

		//Delete Securitylevel
		public int
			DeleteSecuritylevel(
			int iSecuritylevelID	//security-level ID
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// This overload only maps the ID to a name and delegates. The name overload takes the
			// lock.
			string	szSecuritylevelName = string.Empty;

			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				return(iRetCode);
			}

			//get target securitylevelname
			iRetCode = m_cUserMgr.LookupSecuritylevelNameFromID(iSecuritylevelID, ref szSecuritylevelName);
			if(IRET.NORMAL != iRetCode)	return(iRetCode);
		
			//set securitylevel
			return(this.DeleteSecuritylevel(szSecuritylevelName));	//include error, normal
		}

		//Reset Securitylevel : scrap flag=false
		public int
			RestoreSecuritylevel(
			string szSecuritylevelName		//security-level name
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// Restores a scrapped level. Its permission flags are adjusted to fit between its
			// neighbours by rank, then it is written, and then its protection records are created.
			string	szProjectPath = string.Empty;
			int		iCurrentUserSecuritylevel = 0;
			DSSECURITYLEVEL.D_SecuritylevelRow	rowDeletedSecuritylevelInfo = null;	//deleted Securitylevel info
			DSSECURITYLEVEL.D_SecuritylevelRow	rowUpperSecuritylevel	= null;			//upper securitylevel
			DSSECURITYLEVEL.D_SecuritylevelRow	rowLowerSecuritylevel	= null;			//lower securitylevel

			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			//securitylevelname check
			if(!ECStringSupport.CheckStringNGChars(szSecuritylevelName, ECUserManager.SECURITYLEVELNAME_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);

			//last character of securitylevelname check
			if(!ECStringSupport.CheckStringEndNGChars(szSecuritylevelName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
				return(IRET.MNG_NO_SECURITYLEVEL);

			//Check Assumptions
			ECDirectorySupport	cDirSupport = null;
			try
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch
			{
				return(IRET.SYS_DIRECTORYSUPPORT_INIT_ERROR);
			}

			//Get Project Path
			m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

			//Check if open "securitylevel.xml"
			FileAttributes	aInvalidAttribute = 0;
			// Both files must be writable before the lock is taken. The protection step at the end
			// writes the dataprotection file.
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_SECURITYLEVEL_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute))
				return(IRET.SYS_FILE_WRITE_BY_OTHER);

			FileAttributes	aInvalidAttribute1 = 0;
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, ECFileDefine.PROJECT_DATAPROTECTION_XML), FileMode.Create, FileAccess.Write, ref aInvalidAttribute1))
				return(IRET.SYS_FILE_WRITE_BY_OTHER);

			//Check if open DupFile
			if(m_cDupSupport.IsOpenDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);

			//Open DupFile
			if(!m_cDupSupport.OpenDupFile(szProjectPath , ECUserManager.SECURITYLEVEL_XMLDUP))
				return(ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

			//Read Securitylevel XMLDB
			iRetCode = this.m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return(iRetCode);
			}
			
			//Get Current User Securitylevel
			m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentUserSecuritylevel);
			// 0 means nobody is logged in.
			if(iCurrentUserSecuritylevel == 0)		//when nobody logined
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (ECErrorDefine.ESDB2_USERNOTLOGIN_ERR);
			}

			//Check Project Management Permission
			if(!m_cUserMgr.CheckProjectPermission(iCurrentUserSecuritylevel, ECUserManager.OPERATIONFLAG_PERMISSION))
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (IRET.MNG_NO_SECURITYLEVELCONTROL_PERMISSION);
			}

			//Get Securitylevel Info
			iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("szName",szSecuritylevelName), ref rowDeletedSecuritylevelInfo);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}

			//Check Scrap Flag
			if(!rowDeletedSecuritylevelInfo.bScrapFlag)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				// Only a scrapped level can be restored. An active one returns
				// MNG_SECURITYLEVEL_ALIVE.
				return (IRET.MNG_SECURITYLEVEL_ALIVE);
			}

			//Get Securitylevel Info for upper rank nearest target securitylevel
			iRetCode = m_cUserMgr.GetSecuritylevelInfoForUpperRankNearestTarget(rowDeletedSecuritylevelInfo.iRank, ref rowUpperSecuritylevel);
			// A level above the restored rank must exist, or the restore fails.
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				//decide securitylevel error
				return (iRetCode);
			}

			//Get Securitylevel Info for lower rank nearest target securitylevel
			iRetCode = m_cUserMgr.GetSecuritylevelInfoForLowerRankNearestTarget(rowDeletedSecuritylevelInfo.iRank, ref rowLowerSecuritylevel);
			// MNG_NO_RECORD means the restored level would be the lowest. The branches below use
			// it to choose which neighbours constrain the flags.
			if((IRET.NORMAL != iRetCode) && (iRetCode != IRET.MNG_NO_RECORD))
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				//decide securitylevel error
				return (iRetCode);
			}

			//Decide Permissions by Upper or Lower securitylevel
			if(IRET.MNG_NO_RECORD == iRetCode)		//not find lower securitylevel
			{
					// With no lower level, any flag that fails the check against the upper level
					// is copied from the upper level.
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bTargetDataWrite, rowUpperSecuritylevel.bTargetDataWrite))
						rowDeletedSecuritylevelInfo.bTargetDataWrite = rowUpperSecuritylevel.bTargetDataWrite;
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bTargetDataRead, rowUpperSecuritylevel.bTargetDataRead))
						rowDeletedSecuritylevelInfo.bTargetDataRead = rowUpperSecuritylevel.bTargetDataRead;
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bUserManagement, rowUpperSecuritylevel.bUserManagement))
						rowDeletedSecuritylevelInfo.bUserManagement = rowUpperSecuritylevel.bUserManagement;
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bProjectOperation, rowUpperSecuritylevel.bProjectOperation))
						rowDeletedSecuritylevelInfo.bProjectOperation = rowUpperSecuritylevel.bProjectOperation;
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bCreateProjectdataPermission, rowUpperSecuritylevel.bCreateProjectdataPermission))
						rowDeletedSecuritylevelInfo.bCreateProjectdataPermission = rowUpperSecuritylevel.bCreateProjectdataPermission;
			}
			if(IRET.NORMAL == iRetCode)	//find lower securitylevel
			{
					// With both neighbours, a flag that fails the three-way check is inverted. A
					// bool has only the one other value.
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bTargetDataWrite, rowUpperSecuritylevel.bTargetDataWrite, rowLowerSecuritylevel.bTargetDataWrite))
					{
						if(!rowDeletedSecuritylevelInfo.bTargetDataWrite)
							rowDeletedSecuritylevelInfo.bTargetDataWrite = true;
						else
							rowDeletedSecuritylevelInfo.bTargetDataWrite = false;
					}
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bTargetDataRead, rowUpperSecuritylevel.bTargetDataRead, rowLowerSecuritylevel.bTargetDataRead))
					{
						if(!rowDeletedSecuritylevelInfo.bTargetDataRead)
							rowDeletedSecuritylevelInfo.bTargetDataRead = true;
						else
							rowDeletedSecuritylevelInfo.bTargetDataRead = false;
					}
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bUserManagement, rowUpperSecuritylevel.bUserManagement, rowLowerSecuritylevel.bUserManagement))
					{
						if(!rowDeletedSecuritylevelInfo.bUserManagement)
							rowDeletedSecuritylevelInfo.bUserManagement = true;
						else
							rowDeletedSecuritylevelInfo.bUserManagement = false;
					}
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bProjectOperation, rowUpperSecuritylevel.bProjectOperation, rowLowerSecuritylevel.bProjectOperation))
					{
						if(!rowDeletedSecuritylevelInfo.bProjectOperation)
							rowDeletedSecuritylevelInfo.bProjectOperation = true;
						else
							rowDeletedSecuritylevelInfo.bProjectOperation = false;
					}
					if(!m_cUserMgr.CheckSettingPermission(rowDeletedSecuritylevelInfo.bCreateProjectdataPermission, rowUpperSecuritylevel.bCreateProjectdataPermission, rowLowerSecuritylevel.bCreateProjectdataPermission))
					{
						if(!rowDeletedSecuritylevelInfo.bCreateProjectdataPermission)
							rowDeletedSecuritylevelInfo.bCreateProjectdataPermission = true;
						else
							rowDeletedSecuritylevelInfo.bCreateProjectdataPermission = false;
					}
			}

			//Reset Securitylevel
			iRetCode = m_cUserMgr.SetSecuritylevel(rowDeletedSecuritylevelInfo);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}
			// SetSecuritylevel stores the adjusted flags first. RestoreSecuritylevel then clears
			// the scrap flag by ID.
			iRetCode = m_cUserMgr.RestoreSecuritylevel(rowDeletedSecuritylevelInfo.iID);
			if(IRET.NORMAL != iRetCode)
			{
				//Close DupFile
				m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);

				return (iRetCode);
			}

			//WriteXMLDB
			iRetCode = m_cUserMgr.WriteSecuritylevelXMLDB();
			//Close DupFile
			m_cDupSupport.CloseDupFile(szProjectPath, ECUserManager.SECURITYLEVEL_XMLDUP);
			// The protection step runs only after the securitylevel file has been written
			// successfully.
			if(IRET.NORMAL != iRetCode) return (iRetCode);

			// Operation mode 0 and RESTORE_MODE tell the protection step this is a restore, not a
			// create.
			return LocalCreateLackProjectdataProtection((int)OperationModeFlag.ALLCREATE, ECDataprotectionManager.RESTORE_MODE, rowDeletedSecuritylevelInfo.iID, rowDeletedSecuritylevelInfo.iRank);	//include normal, error

		}

		//Reset Securitylevel : scrap flag=false
		public int
			RestoreSecuritylevel(
			int iSecuritylevelID	//security-level ID
		)
		{
			//Declaration
			int		iRetCode = IRET.NORMAL;
			// This overload only maps the ID to a name and delegates. The name overload takes the
			// lock.
			string	szSecuritylevelName = string.Empty;

			//security-mode-check
			iRetCode = m_cProjectMgr.CheckOpenSecurityModeProject();
			if(IRET.NORMAL != iRetCode)
				return(iRetCode);

			//Read Securitylevel XMLDB
			iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
			if(IRET.NORMAL != iRetCode)
			{
				return(iRetCode);
			}

			//get target securitylevelname
			iRetCode = m_cUserMgr.LookupSecuritylevelNameFromID(iSecuritylevelID, ref szSecuritylevelName);
			if(IRET.NORMAL != iRetCode)	return(iRetCode);
		
			//set securitylevel
			return(this.RestoreSecuritylevel(szSecuritylevelName));	//include error, normal
		}
	}
}
