/*
 * Defines the mode constants and result codes the manager's other parts use, and three methods
 * that share one lock pattern. LocalCreateProjectdata adds a project data record and its
 * protection rows, CreateHistory makes sure an item has a latest history, and
 * LocalCreateLackProjectdataProtection fills in the missing protection rows of one security level.
 * In one-call mode a method locks each XML database it changes, reads it, edits it in memory,
 * writes it and releases the lock. In batch mode it locks and reads only on the first call and
 * sets the matching m_b...XMLDBLock flag; a later commit call writes the staged rows and clears
 * that flag. The flags are shared, so a method reuses an in-memory list that another method's
 * batch already holds instead of reading it again.
 */
using System.IO;

namespace NorviLia
{
    /// <summary>
    /// Constants and methods of the manager that the other parts use but do not define.
    /// </summary>
    public partial class ECProjectDatabaseManager
    {
        // Operation modes of WriteProjectdata / CheckoutProjectdata / CheckinProjectdata: one
        // call, batch in memory (keeps the lock), commit the batch.
        public const int OPERATIONMODE_FULLATUOMATIC = ECDefine.OPEMODE_NORMAL;
        /// <summary>
        /// The first batch call takes the lock and sets the m_b...XMLDBLock flag of each file it
        /// changes. Later calls see the flag and skip the attribute check, the lock and the read.
        /// </summary>
        public const int OPERATIONMODE_SEMIATUOMATIC = ECDefine.OPEMODE_ONMEMORY;
        /// <summary>
        /// A commit call writes and releases only the files whose flag is set; with no flag set,
        /// each method returns 0 without writing.
        /// </summary>
        public const int OPERATIONMODE_MANUAL = ECDefine.OPEMODE_WRITEXMLFILE;

        // Write modes of WriteProjectdata: STORED keeps a snapshot in the stored history first,
        // NEW overwrites the latest history only.
        public const int WRITEMODE_STORED = ECDefine.ESPRJ2_NEWHISTORY;
        public const int WRITEMODE_NEW = ECDefine.ESPRJ2_OVERWRITEHISTORY;

        // Check-out modes: NORMAR returns the body, PERFORCE only checks out.
        public const int CHECKOUTMODE_NORMAR = ECDefine.CHECKOUTMODE_CHECKOUTREAD;
        public const int CHECKOUTMODE_PERFORCE = ECDefine.CHECKOUTMODE_ONLYCHECKOUT;

        // LocalDecompressStoredHdb mode that accepts a missing _storedhdb (first stored write).
        private const int LOCALDECOMPRESS_MODE_NEW = ECDefine.DECOMPRESSHDBMODE_WRITE;

        // Result codes of ECHistoryManager
        public const int ECERROR_MEMORY_ALLOCATION_FAILED = ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
        /// <summary>
        /// ECLabelManager's Replace...LinkID methods return this code for a field name they have no
        /// case for.
        /// </summary>
        public const int ECERROR_SYSTEM_ERROR = ECErrorDefine.ESDB2_MODEWRONG_ERR;
        public const int ECERROR_NO_CURRENT_USER = ECErrorDefine.ESDB2_USERNOTLOGIN_ERR;
        public const int ECERROR_NO_PROJECT_OPEN = ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
        public const int ECERROR_HISTORY_ILLEGAL_COMMENT = ECErrorDefine.ESDB2_HISTORYCOMMENTWRONG_ERR;
        /// <summary>
        /// CreateHistory treats this result of GetLatestHistoryInfo as the cue to add a new latest
        /// history, not as a failure.
        /// </summary>
        public const int ECERROR_NO_HISTORY_ATPROJECT = ECErrorDefine.ESDB2_HISTORYNOTEXIST_ERR;     // = ECMessageCodeDatabase.THE_REQUESTED_HISTORY_DATA_DOES_NOT_EXIST
        public const int ECERROR_DATA_INTEGRITY_BREAK = ECErrorDefine.ESDB2_HISTORYMULTIEXIST_ERR;
        /// <summary>
        /// ECLabelManager.DeleteHistoryRelatedLabel counts this result as "kept because another
        /// label holds it" and goes on.
        /// </summary>
        public const int ECERROR_LABEL_RELATED_HISTORY = ECErrorDefine.ESDB2_LABELOPERATIONNOTPERMIT_ERR;
        public const int ECERROR_ID_NOT_EXIST = ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
        public const int ECERROR_NO_HISTORY_INFORMATION_STORED = ECErrorDefine.ESDB2_STOREDHISTORYNOTEXIST_ERR;
        /// <summary>
        /// Same code that ECLabelManager.CleanLabelID returns when the label IDs are already 1..n.
        /// </summary>
        public const int ECOK_HISTORYID_NO_NEED = ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;         // = ECErrorCodeDefinition.ERR_CODE_MGR_NO_CHANGE

        // プロジェクトデータ情報を作成する。
        private int LocalCreateProjectdata(int iOperationMode, string szProjectdataName, ulong ulProjectdataAttribute, bool bStructuredStorage, ref int iProjectdataID)
        {
            // Adds one record to projectdatalist.xml and its protection rows to dataprotection.xml.
            // bStructuredStorage true: the body lives in _hdb; false: a plain file, which the
            // caller creates. Modes as DeleteProjectdata: 0 one call, 1 batch (keeps the locks and
            // sets the flags), 2 writes the batch. history.xml is not touched.
            int ret = 0;
            int iSecuritylevelID = 0;
            int iCreaterID = 0;
            int iProjectdataIDTmp = 0;
            bool bCreatedLackPrtclt = false;
            string szProjFullPath = string.Empty;
            ECDirectorySupport cDirSupport;
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata;

            // Both objects are made before any state check, so an allocation failure is reported
            // even when no project is open.
            try
            {
                cDirSupport = new ECDirectorySupport();
                // The row comes from a fresh DSPROJECTDATA, apart from the list that
                // m_cProjectdataMgr reads; its fields are filled below and it is handed to
                // AddProjectdata.
                rowProjectdata = new DSPROJECTDATA().D_Projectdata.NewD_ProjectdataRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // Commit with nothing staged writes nothing.
            if ((OPERATIONMODE_MANUAL == iOperationMode) && ((false == m_bProjectdataXMLDBLock) || (false == m_bDataprotectionXMLDBLock)))
            {
                return 0;
            }

            // The lock files and both XML files are all addressed within this project folder.
            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // Commit mode skips the name, key and permission checks, because they already ran when
            // each item was staged in batch mode.
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // 名前のチェック(RenameProjectdataと同じ規則)
                if (ECStringSupport.CheckStringLengthNGChars(szProjectdataName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH,
                    ECDefine.PROJECTDATANAME_NGCHARS) == false)
                {
                    // The name must lie within MIN_FILENAME_LENGTH..MAX_FILENAME_LENGTH and
                    // contain none of PROJECTDATANAME_NGCHARS.
                    return ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR;
                }
                // The forbidden trailing characters depend on storage: a name kept in _hdb is
                // checked against PROJECTDATANAMEEND_NGCHARS, a plain file name against
                // FILENAMEEND_NGCHARS.
                if (ECStringSupport.CheckStringEndNGChars(szProjectdataName,
                    bStructuredStorage ? ECDefine.PROJECTDATANAMEEND_NGCHARS : ECDefine.FILENAMEEND_NGCHARS) == false)
                {
                    return ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR;
                }

                // セキュリティキー認証済みかチェックする。
                if ((true == m_cUserMgr.IsEntrySecurityKey()) && (false == m_cProjectMgr.IsSecurityKeyAuthentication()))
                {
                    // This only blocks when a security key is registered; without one, creation
                    // goes on with no key authentication.
                    return ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR;
                }

                // ユーザ管理有り時はデータ作成権限をチェックする。
                if (m_cProjectMgr.IsUserManagedMode() == true)
                {
                    m_cUserMgr.GetCurrentUserSecuritylevel(ref iSecuritylevelID);
                    // A security level ID of 0 is the result when no user is logged in, so it is
                    // reported as not logged in before any permission is read.
                    if (0 == iSecuritylevelID)
                    {
                        return ECErrorDefine.ESDB2_USERNOTLOGIN_ERR;
                    }

                    // The security levels are read again before every check, so the permission
                    // tested comes from a fresh read rather than an earlier in-memory copy.
                    ret = m_cUserMgr.ReadSecuritylevelXMLDB();
                    if (ret != 0)
                    {
                        return ret;
                    }

                    // Creating data needs the GXD2P_CRSERVER project permission of the caller's
                    // security level.
                    if (false == m_cUserMgr.CheckProjectPermission(iSecuritylevelID, ECCommon.GXD2P_CRSERVER))
                    {
                        return ECErrorDefine.ESDB2_DATACREATENOTPERMIT_ERR;
                    }
                }
            }

            // 書き込み先ファイルのClose状態をチェックする。
            System.IO.FileAttributes iFileAttr = 0;
            // In batch mode the write-access check runs only on the call that takes the lock;
            // later calls rely on the check made then.
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                // This asks whether the list file can be opened with Create and Write, which is
                // how it will be overwritten at the end; iFileAttr is filled but not examined
                // here.
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, ECDefine.XMLDBNAME_PROJECTDATALIST),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }
            }
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bDataprotectionXMLDBLock)))
            {
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, ECDefine.XMLDBNAME_PROJECTDATAPROTECTION),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }
            }

            // ロックとデータベースファイルの読み込み(projectdatalist.xml)
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                // Nothing is locked yet at this point, so an existing lock file just returns
                // without any release.
                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATALIST) == true)
                {
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (m_cDupSupport.OpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATALIST) == false)
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }

                // The list is read under the lock, so the in-memory copy matches the file that the
                // final write replaces.
                ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATALIST);
                    }
                    return ret;
                }
                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    // The flag is set only after a successful read, so later batch calls reuse
                    // this in-memory list.
                    this.m_bProjectdataXMLDBLock = true;
                }
            }

            // ロックとデータベースファイルの読み込み(dataprotection.xml)
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bDataprotectionXMLDBLock)))
            {
                // From here on, failures in one-call mode use CloseAllDupFile, because the
                // projectdatalist.xml lock taken above is held as well.
                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATAPROTECTION) == true)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (m_cDupSupport.OpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATAPROTECTION) == false)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }

                ret = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    return ret;
                }
                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    // With both flags set, a later commit call passes the "nothing staged" test at
                    // the top and writes both files.
                    this.m_bDataprotectionXMLDBLock = true;
                }
            }

            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // 同名・同属性のプロジェクトデータがあればエラー(ESDB2_PROJECTDATANOTEXIST_ERR = 見つからない)
                ret = m_cProjectdataMgr.LookupProjectdataIDFromName(szProjectdataName, ulProjectdataAttribute, ref iProjectdataIDTmp);
                if (ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR != ret)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    // A lookup result of 0 means a clash and becomes ESDB2_PROJECTDATAEXIST_ERR;
                    // any error other than NOTEXIST is returned unchanged.
                    return (0 == ret) ? ECErrorDefine.ESDB2_PROJECTDATAEXIST_ERR : ret;
                }

                // プロジェクトデータ情報を追加する。
                m_cUserMgr.GetCurrentUser(ref iCreaterID);
                rowProjectdata.szName = szProjectdataName;
                // Each field is cut out of the packed attribute with its mask and shifted down to
                // bit 0; the cast then keeps only as many low bits as the target type holds.
                rowProjectdata.ucProductType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_PRODUCTTYPE_MASK) >> ECDefine.ATTRIBUTE_PRODUCTTYPE_SHIFT);
                rowProjectdata.ucFolderType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERTYPE_MASK) >> ECDefine.ATTRIBUTE_FOLDERTYPE_SHIFT);
                rowProjectdata.uiFolderNo = (uint)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERNO_MASK) >> ECDefine.ATTRIBUTE_FOLDERNO_SHIFT);
                rowProjectdata.ucReserve = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_RESERVE_MASK) >> ECDefine.ATTRIBUTE_RESERVE_SHIFT);
                rowProjectdata.ucFileType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FILETYPE_MASK) >> ECDefine.ATTRIBUTE_FILETYPE_SHIFT);
                rowProjectdata.bStructuredStorage = bStructuredStorage;
                // A new item starts out not scrapped, so it counts as a live item when protection
                // rows are later filled in per security level.
                rowProjectdata.bScrapFlag = false;
                rowProjectdata.iCreaterID = iCreaterID;
                // AddProjectdata sets iProjectdataID, and the protection step below uses that ID.
                ret = m_cProjectdataMgr.AddProjectdata(rowProjectdata, ref iProjectdataID);
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    return ret;
                }

                // 新しいプロジェクトデータのプロジェクトデータ保護情報を作成する。
                ret = LocalCreateLackProjectdataProtection(iProjectdataID, ref bCreatedLackPrtclt);
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }
                    return ret;
                }
            }

            // 処理モードが"更新"(=1)の場合書き込みを行わない。
            if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
            {
                // Each lock is released and its flag cleared before the write result is checked.
                ret = m_cProjectdataMgr.WriteProjectdataXMLDB();
                m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATALIST);
                this.m_bProjectdataXMLDBLock = false;
                if (ret != 0)
                {
                    // When the list write fails, the protection file is released without being
                    // written, so dataprotection.xml keeps its earlier content.
                    m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATAPROTECTION);
                    this.m_bDataprotectionXMLDBLock = false;
                    return ret;
                }

                // The protection file is written second, so its rows reach disk only after the
                // list that holds their item has been written.
                ret = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTDATAPROTECTION);
                this.m_bDataprotectionXMLDBLock = false;
                if (ret != 0)
                {
                    return ret;
                }
            }

            return 0;
        }

        // プロジェクトデータの最新履歴を作成する。
        public int CreateHistory(int iOperationMode, int iProjectdataID, string szComment, string szProjectdataMD5Val, ref int iHistoryID)
        {
            // Wraps ECHistoryManager.CreateHistory with the lock and the write of history.xml
            // (modes 0/1/2 as WriteProjectdata). An item keeps exactly one latest history: when it
            // has one already, its ID is returned and nothing is added.
            int ret = 0;
            string szProjFullPath = string.Empty;
            ECDirectorySupport cDirSupport;
            DSHISTORY.D_HistoryRow rowHistory = null;
            DSHISTORY.D_HistoryRow rowHistoryInfo;

            try
            {
                cDirSupport = new ECDirectorySupport();
                // This row carries only the dates and the size handed to SetHistoryInfo below.
                rowHistoryInfo = new DSHISTORY().D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            if ((OPERATIONMODE_MANUAL == iOperationMode) && (false == m_bHistoryXMLDBLock))
            {
                // A commit with no batch holding history.xml writes nothing and reports success.
                return 0;
            }

            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // ロックとデータベースファイルの読み込み(history.xml)
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bHistoryXMLDBLock)))
            {
                // The attribute check sits inside the lock block, so in batch mode only the first
                // call checks write access.
                System.IO.FileAttributes iFileAttr = 0;
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, ECDefine.XMLDBNAME_PROJECTHISTORY),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }

                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTHISTORY) == true)
                {
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (m_cDupSupport.OpenDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTHISTORY) == false)
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }

                // history.xml is read under its lock, so the latest-history lookup below sees the
                // file that will be overwritten.
                ret = m_cHistoryMgr.ReadXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTHISTORY);
                    }
                    return ret;
                }
                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    // Later batch calls skip the lock and the read and add to this in-memory
                    // history set.
                    this.m_bHistoryXMLDBLock = true;
                }
            }

            // A commit call only writes; no history is looked up or created.
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // ECHistoryManager.CreateHistory looks the item up in the project data list; a
                // list held by a batch is used as it is.
                if (false == m_bProjectdataXMLDBLock)
                {
                    // When a batch holds the list, no read happens and ret keeps its 0 from the
                    // history read, so the batch's unwritten items are visible to the lookup.
                    ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
                }
                if (ret == 0)
                {
                    // For example, if the item has no latest history, the lookup gives
                    // ECERROR_NO_HISTORY_ATPROJECT and one is created; if it has one, ret is 0 and
                    // that ID is returned; any other code goes to the error path.
                    ret = m_cHistoryMgr.GetLatestHistoryInfo(iProjectdataID, ref rowHistory);
                    if (ECERROR_NO_HISTORY_ATPROJECT == ret)
                    {
                        ret = m_cHistoryMgr.CreateHistory(iProjectdataID, szComment, szProjectdataMD5Val, ref iHistoryID);
                        if (ret == 0)
                        {
                            // As the WRITEMODE_NEW update of WriteProjectdata, with no body yet.
                            rowHistoryInfo.dtUpdateDate = System.DateTime.Now;
                            rowHistoryInfo.dtFileUpdateDate = System.DateTime.Now;
                            rowHistoryInfo.iFileSize = 0;
                            ret = m_cHistoryMgr.SetHistoryInfo(iHistoryID, rowHistoryInfo);
                        }
                    }
                    else if (ret == 0)
                    {
                        iHistoryID = rowHistory.iID;
                    }
                }
                if (ret != 0)
                {
                    // Only one-call mode releases the lock on failure; a batch keeps its lock and
                    // flag for the commit call.
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTHISTORY);
                    }
                    return ret;
                }
            }

            if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
            {
                // The lock is released and the flag cleared even when the write fails, and then
                // the write result is returned.
                ret = m_cHistoryMgr.WriteXMLDB();
                m_cDupSupport.CloseDupFile(szProjFullPath, ECDefine.XMLDBDUPNAME_PROJECTHISTORY);
                this.m_bHistoryXMLDBLock = false;
                if (ret != 0)
                {
                    return ret;
                }
            }

            return 0;
        }

        //セキュリティレベル作成・復帰時のプロジェクトデータ保護情報作成
        private int LocalCreateLackProjectdataProtection(int iOperationMode, int iDataAccessRightMode, int iSecuritylevelID, int iRank)
        {
            // Adds the missing protection rows of one security level, one per live project data
            // item; existing rows are kept. Rows get full control (DATAACCESSRIGHTMODE_FULLCONTROL,
            // or RESTORE_MODE for an admin-permission level) or a copy of the nearest upper level's
            // row. Owns dataprotection.xml and its lock; modes as OperationModeFlag.
            int iRetCode = IRET.NORMAL;
            // When true, every new row gets full control; otherwise rows copy the upper level's
            // flags.
            bool bFullcontrol = false;
            string szProjectPath = string.Empty;
            DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel = null;
            DSSECURITYLEVEL.D_SecuritylevelRow rowUpperSecuritylevel = null;
            DSPROJECTDATA.D_ProjectdataRow[] rowProjectdataArray = null;
            // New rows are made from this separate data set and then passed to
            // AddProjectdataProtection.
            DSPROJECTDATAPROTECTION dsTmp;

            try
            {
                dsTmp = new DSPROJECTDATAPROTECTION();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // SUPERVISE with no batch pending does nothing.
            if ((((int)OperationModeFlag.SUPERVISE) == iOperationMode) && (!m_bDataprotectionXMLDBLock))
                return (IRET.NORMAL);

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //lock and read dataprotection
            if (((int)OperationModeFlag.ALLCREATE) == iOperationMode || (((int)OperationModeFlag.CREATE_DATABASE_ONLY) == iOperationMode && (!m_bDataprotectionXMLDBLock)))
            {
                // ALLCREATE locks and reads on every call, while CREATE_DATABASE_ONLY does so only
                // on the first call of a batch.
                if (m_cDupSupport.IsOpenDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP))
                    return (ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR);
                if (!m_cDupSupport.OpenDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP))
                    return (ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR);

                iRetCode = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                if (IRET.NORMAL != iRetCode)
                {
                    if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
                        m_cDupSupport.CloseDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP);
                    return (iRetCode);
                }

                // The flag lets a later SUPERVISE call pass the early return and write the staged
                // rows.
                if (((int)OperationModeFlag.CREATE_DATABASE_ONLY) == iOperationMode)
                    m_bDataprotectionXMLDBLock = true;
            }

            //create dataprotection rows
            if (((int)OperationModeFlag.SUPERVISE) != iOperationMode)
            {
                // A project data list held by a batch is used as it is.
                if (!m_bProjectdataXMLDBLock)
                    iRetCode = m_cProjectdataMgr.ReadProjectdataXMLDB();
                // SCRAP_FALSE leaves scrapped items out, so only live items get a row; iRetCode
                // still holds IRET.NORMAL when the list was not read again.
                if (IRET.NORMAL == iRetCode)
                    iRetCode = m_cProjectdataMgr.GetProjectdataList(ECDataSetSupport.SCRAP_FALSE, ref rowProjectdataArray);

                //full control or clone of the upper securitylevel
                if ((IRET.NORMAL == iRetCode) && (ECDefine.DATAACCESSRIGHTMODE_FULLCONTROL == iDataAccessRightMode))
                {
                    // The FULLCONTROL mode gives every new row full control, whatever the level's
                    // own rights.
                    bFullcontrol = true;
                }
                else if ((IRET.NORMAL == iRetCode) && (ECDataprotectionManager.RESTORE_MODE == iDataAccessRightMode))
                {
                    // In RESTORE_MODE, full control depends on the level itself: a null
                    // bAdminPermission counts as false, and the rows are then copied from the
                    // upper level.
                    iRetCode = m_cUserMgr.GetSecuritylevelInfo(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID), ref rowSecuritylevel);
                    if (IRET.NORMAL == iRetCode)
                        bFullcontrol = (!rowSecuritylevel.IsbAdminPermissionNull() && rowSecuritylevel.bAdminPermission);
                }
                if ((IRET.NORMAL == iRetCode) && (!bFullcontrol))
                {
                    // The nearest level above iRank is the one copied; if the call returns
                    // normally with no such level, the new rows get only their two IDs and no
                    // flags.
                    iRetCode = m_cUserMgr.GetSecuritylevelInfoForUpperRankNearestTarget(iRank, ref rowUpperSecuritylevel);
                }

                // The loop stops at the first error, which is then handled after the loop, leaving
                // rows that were already added in memory.
                for (int iLoop = 0; (IRET.NORMAL == iRetCode) && (iLoop < rowProjectdataArray.Length); iLoop++)
                {
                    DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection = null;
                    // A normal result means the row exists and is kept; E_DATA_RECORD_NOT_FOUND
                    // means it is missing and is created; any other code ends the loop.
                    iRetCode = m_cProjectdataMgr.GetProjectdataProtectionInfo(iSecuritylevelID, rowProjectdataArray[iLoop].iID,
                        string.Empty, ref rowProjectdataProtection);
                    if (IRET.NORMAL == iRetCode)
                        continue;   // the row exists
                    if (ECError.E_DATA_RECORD_NOT_FOUND != iRetCode)
                        break;
                    iRetCode = IRET.NORMAL;

                    // The row starts with no flags set, so any flag that is not set below stays
                    // null.
                    DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow newRow = dsTmp.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                    if (bFullcontrol)
                    {
                        // The full-control row is used as it is; the upper level is not read for
                        // it.
                        m_cProjectdataMgr.SetProjectdataProtectionFullcontrol(ref newRow);
                    }
                    else if (rowUpperSecuritylevel != null)
                    {
                        // Copy the set flags of the upper level's row; a missing row leaves them unset.
                        DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowUpper = null;
                        // The upper level's row is read for the same item; a missing row
                        // (E_DATA_RECORD_NOT_FOUND) is not an error.
                        iRetCode = m_cProjectdataMgr.GetProjectdataProtectionInfo(rowUpperSecuritylevel.iID, rowProjectdataArray[iLoop].iID,
                            string.Empty, ref rowUpper);
                        if (IRET.NORMAL == iRetCode)
                        {
                            if (!rowUpper.IsbDataEditNull())
                                newRow.bDataEdit = rowUpper.bDataEdit;
                            if (!rowUpper.IsbDataSaveNull())
                                newRow.bDataSave = rowUpper.bDataSave;
                            if (!rowUpper.IsbDataViewNull())
                                newRow.bDataView = rowUpper.bDataView;
                            if (!rowUpper.IsbListViewPermissionNull())
                                newRow.bListViewPermission = rowUpper.bListViewPermission;
                            if (!rowUpper.IsbReadPermissionNull())
                                newRow.bReadPermission = rowUpper.bReadPermission;
                            if (!rowUpper.IsbWritePermissionNull())
                                newRow.bWritePermission = rowUpper.bWritePermission;
                        }
                        else if (ECError.E_DATA_RECORD_NOT_FOUND != iRetCode)
                            break;
                        // This reset also covers the not-found case, so the new row is still added
                        // with its flags unset.
                        iRetCode = IRET.NORMAL;
                    }
                    newRow.iProjectdataID = rowProjectdataArray[iLoop].iID;
                    newRow.iSecuritylevelID = iSecuritylevelID;
                    // The result of the add drives the loop condition, so a failed add ends the
                    // loop and is returned below.
                    iRetCode = m_cProjectdataMgr.AddProjectdataProtection(newRow);
                }

                if (IRET.NORMAL != iRetCode)
                {
                    // Only ALLCREATE releases on failure; a batch keeps its lock and flag for a
                    // later SUPERVISE call.
                    if (((int)OperationModeFlag.ALLCREATE) == iOperationMode)
                        m_cDupSupport.CloseDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP);
                    return (iRetCode);
                }
            }

            //write dataprotection
            if (((int)OperationModeFlag.CREATE_DATABASE_ONLY) != iOperationMode)
            {
                // ALLCREATE and SUPERVISE write here and release the lock, and the write result is
                // returned directly.
                iRetCode = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                m_cDupSupport.CloseDupFile(szProjectPath, ECDataprotectionManager.DATAPROTECTION_XMLDUP);
                m_bDataprotectionXMLDBLock = false;
                return (iRetCode);
            }

            // CREATE_DATABASE_ONLY leaves the rows staged and the lock held until a SUPERVISE call
            // writes them.
            return (IRET.NORMAL);
        }
    }
}
