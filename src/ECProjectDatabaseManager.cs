/*
 * Maintains the user accounts of an open security-mode project: listing, creating, scrapping and
 * restoring users, changing passwords, and logging in and out, with results reported as integer
 * codes. Most public methods first confirm through m_cProjectMgr that such a project is open. They
 * then validate arguments, load the user and security-level XML databases into memory through
 * m_cUserMgr, and compare the caller's level with the target's. Changes run under a per-project
 * lock from m_cDupSupport: read, change in memory, write back, release. The logged-in identity is
 * kept by m_cUserMgr, and m_bUserXMLDBLock carries a batch of user creations across CreateUser
 * calls.
 */
using System;
using System.Runtime.InteropServices;
using ECCabUtil;

namespace NorviLia
{
    /// <summary>
    /// 構築環境データベース管理
    /// </summary>
    public partial class ECProjectDatabaseManager
    {
        /// <summary>
        /// Windowsのファイル システムバッファをフラッシュする
        /// </summary>
        /// <param name="hFile">バッファをフラッシュ対象のファイルのファイルハンドル</param>
        /// <returns>処理の成功失敗</returns>
        [DllImport("kernel32.dll", EntryPoint = "FlushFileBuffers")]
        private static extern bool FlushFileBuffers(IntPtr hFile);

        /// <summary>
        /// The sub-manager fields are public and are built once in the constructor. The
        /// user-maintenance methods below reach users, security levels and the login state only
        /// through m_cUserMgr, and reach the project path and the open-project check through
        /// m_cProjectMgr.
        /// </summary>
        public ECUserManager m_cUserMgr;
        public ECWorkspacehomeManager m_cWorkspacehomeMgr;
        public ECWorkspaceManager m_cWorkspaceMgr;
        public ECProjectManager m_cProjectMgr;
        public ECProjectdataManager m_cProjectdataMgr;
        public ECHistoryManager m_cHistoryMgr;
        public ECLabelManager m_cLabelMgr;
        /// <summary>
        /// Provides the lock on the user XML database, keyed by the project path plus
        /// ECProjectDBDupFile.USERFILENAME. IsOpenDupFile reporting an existing holder leads to
        /// FILE_CONFLICT, a false OpenDupFile leads to FILE_DUPLICATE, and CloseDupFile releases
        /// it. Each method here that opens the lock closes it before returning, except while a
        /// CreateUser batch is open.
        /// </summary>
        private ECDupFileSupport m_cDupSupport;
        /// <summary>
        /// プロジェクトデータ登録XMLDBのロック
        /// </summary>
        private bool m_bProjectdataXMLDBLock;
        /// <summary>
        /// データ保護情報登録XMLDBのロック
        /// </summary>
        private bool m_bDataprotectionXMLDBLock;
        /// <summary>
        /// チェックアウト情報登録XMLDBのロック
        /// </summary>
        private bool m_bCheckoutXMLDBLock;
        /// <summary>
        /// 履歴情報登録XMLDBのロック
        /// </summary>
        private bool m_bHistoryXMLDBLock;
        /// <summary>
        /// 履歴情報XMLDBのロック
        /// </summary>
        private bool m_bStoredHistoryXMLDBLock;
        /// <summary>
        /// ラベル・リンク付き履歴情報XMLDBのロック
        /// </summary>
        private bool m_bLinkLabelHistoryXMLDBLock;
        /// <summary>
        /// ユーザー情報登録XMLDBのロック
        /// </summary>
        private bool m_bUserXMLDBLock;
        /// <summary>
        /// セキュリティレベル情報登録XMLDBのロック
        /// </summary>
        private bool m_bSecuritylevelXMLDBLock;
        /// <summary>
        /// 履歴情報のロック
        /// </summary>
        private bool m_bStoredHdbLock;
        /// <summary>
        /// データ識別情報XMLDBのロック
        /// </summary>
        private bool m_bStoredDataprotectionXMLDBLock;
        /// <summary>
        /// ワークスペース情報の項目のみ登録中かどうか
        /// </summary>
        private bool m_bAppendWorkspaceListOnly;
        /// <summary>
        /// プロジェクト情報の項目のみ登録中かどうか
        /// </summary>
        private bool m_bAppendProjectListOnly;
        /// <summary>
        /// プロジェクト情報の削除を実施中かどうか
        /// </summary>
        private bool m_bDeleteProjectListOnly;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ECProjectDatabaseManager()
        {
            // Each sub-manager is handed this instance at construction, so all of them share one
            // database manager; m_cDupSupport is the only helper built without it.
            m_cUserMgr = new ECUserManager(this);
            m_cWorkspacehomeMgr = new ECWorkspacehomeManager(this);
            m_cWorkspaceMgr = new ECWorkspaceManager(this);
            m_cProjectMgr = new ECProjectManager(this);
            m_cProjectdataMgr = new ECProjectdataManager(this);
            m_cHistoryMgr = new ECHistoryManager(this);
            m_cLabelMgr = new ECLabelManager(this);
            m_cDupSupport = new ECDupFileSupport();
            // The lock and in-progress flags start false. For CreateUser this means the first
            // UPDATEAPPENDSAVE call opens the lock and reads the user database, and a NOUPDATE
            // call made before any batch returns success without touching the files.
            m_bProjectdataXMLDBLock = false;
            m_bDataprotectionXMLDBLock = false;
            m_bCheckoutXMLDBLock = false;
            m_bHistoryXMLDBLock = false;
            m_bLinkLabelHistoryXMLDBLock = false;
            m_bUserXMLDBLock = false;
            m_bSecuritylevelXMLDBLock = false;
            m_bStoredHdbLock = false;
            m_bStoredDataprotectionXMLDBLock = false;
            m_bAppendWorkspaceListOnly = false;
            m_bAppendProjectListOnly = false;
            m_bDeleteProjectListOnly = false;
        }

        #region ユーザーメンテナンスモード

        /// <summary>
        /// ユーザー情報リストの取得
        /// </summary>
        /// <param name="rowUser">ユーザー情報</param>
        /// <returns>処理の成功失敗</returns>
        public int GetUserList(ref DSUSER.D_UserRow[] rowUser)
        {
            // Lists the users visible to the logged-in user. The list includes system-level
            // accounts only when the caller's own level has the system rank. Anyone else,
            // including a caller with no login whose level ID stays 0, gets the ordinary list. On
            // any failure rowUser is left as passed in.
            int iRet = 0;
            DSUSER.D_UserRow[] rowUserList = null;
            int iSecuritylevelID = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelList = null;

            // Nearly every public method begins with this check, so user data is neither read nor
            // written unless a security-mode project is open.
            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //現在ログイン中のセキュリティレベルを取得
            //---------------------------------------
            m_cUserMgr.GetCurrentUserSecuritylevel(ref iSecuritylevelID);
            //---------------------------------------
            //セキュリティレベル情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //セキュリティレベル情報XMLDBのデータリストの取得の取得
            //---------------------------------------
            iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID), ref rowSecuritylevelList);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            // The duplicate check applies only when someone is logged in; a level ID of 0 skips
            // both this test and the rank test below. Example: a level ID of 5 matching two level
            // rows returns RECORDDUPLICATE before the user database is even read.
            if (iSecuritylevelID != 0 && 2 <= rowSecuritylevelList.Length)
            {
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            // Users are read only after the caller's level has been resolved, so a level-database
            // failure is reported without touching the user file. No lock is taken here because
            // nothing is written.
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報XMLDBのデータリストの取得
            //---------------------------------------
            if (iSecuritylevelID != 0 && ECUserManager.SYSTEMSECURITYLEVEL_RANK == rowSecuritylevelList[0].iRank)
            {
                // A system-rank caller gets the list through GetUserListCoverSystemUser with an
                // empty filter, the path that can include system-level accounts; the else branch
                // uses the ordinary GetUserList with an empty filter.
                iRet = m_cUserMgr.GetUserListCoverSystemUser(ECUserManager.GETRECORDMODE_NOMAL,
                    string.Empty, ref rowUserList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
            }
            else
            {
                iRet = m_cUserMgr.GetUserList(
                    string.Empty, ref rowUserList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
            }
            // An empty result is reported as USER_NORECORD instead of success, so a successful
            // return always hands back at least one row.
            if (1 > rowUserList.Length)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NORECORD;
            }

            //---------------------------------------
            //ユーザー情報リストの取得
            //---------------------------------------

            rowUser = rowUserList;

            return ECBuildDBError.ERROR_ECSS2_SUCCESS;
        }

        /// <summary>
        /// ユーザー情報リストの取得
        /// </summary>
        /// <param name="iSecuritylevelID">セキュリティレベルID</param>
        /// <param name="rowUser">ユーザー情報</param>
        /// <returns>処理の成功失敗</returns>
        public int GetUserList(int iSecuritylevelID
            , ref DSUSER.D_UserRow[] rowUser)
        {
            // Lists the users assigned to one security level. The target level must resolve to
            // exactly one row. A non-system level lists its users filtered by iSecuritylevelID.
            // The system level is listed only for a caller whose own level has the system rank;
            // any other caller gets IDNOTFOUND, the same code as a missing level ID.
            int iRet = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel = null;
            DSUSER.D_UserRow[] rowUserList = new DSUSER.D_UserRow[0];
            int iCurSecuritylevelID = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowCurSecuritylevelList = null;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //セキュリティレベル情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //----------------------------------------
            //セキュリティレベル情報XMLDBのデータリストの取得
            //----------------------------------------
            iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                    ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID), ref rowSecuritylevel);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //----------------------------------------
            //セキュリティレベルチェック
            //----------------------------------------
            if (rowSecuritylevel.Length == 0)
            {
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
            }
            // Together with the zero check above this enforces exactly one level row, so
            // rowSecuritylevel[0] below is the requested level.
            if (2 <= rowSecuritylevel.Length)
            {
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報リストの取得
            //---------------------------------------
            if (ECUserManager.SYSTEMSECURITYLEVEL_RANK != rowSecuritylevel[0].iRank)
            {
                // For a non-system level the user filter is the iSecuritylevelID column, so only
                // users assigned to that level come back.
                iRet = m_cUserMgr.GetUserList(
                    ECDataSetSupport.GetSelectStr("iSecuritylevelID", iSecuritylevelID)
                    , ref rowUserList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
            }
            else
            {
                //---------------------------------------
                //現在ログイン中のセキュリティレベルを取得
                //---------------------------------------
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurSecuritylevelID);

                //---------------------------------------
                //セキュリティレベル情報XMLDBのデータリストの取得の取得
                //---------------------------------------
                iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                    ECDataSetSupport.GetSelectStr("iID", iCurSecuritylevelID), ref rowCurSecuritylevelList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
                // The caller's own level may match zero rows. That case falls through to the else
                // branch below and yields IDNOTFOUND, while two or more rows count as a duplicate.
                if (2 <= rowCurSecuritylevelList.Length)
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
                }
                //---------------------------------------
                //システムセキュリティレベルユーザーの場合
                //---------------------------------------
                if (0 < rowCurSecuritylevelList.Length
                    && ECUserManager.SYSTEMSECURITYLEVEL_RANK == rowCurSecuritylevelList[0].iRank)
                {
                    // Only here can system-level accounts be listed; a non-system caller asking
                    // for the system level gets IDNOTFOUND, the same code as a level that does not
                    // exist.
                    iRet = m_cUserMgr.GetUserListCoverSystemUser(ECUserManager.GETRECORDMODE_NOMAL
                        , ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID)
                        , ref rowUserList);
                    if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                    {
                        return iRet;
                    }
                }
                else
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
                }
            }
            // As in the parameterless overload, an empty match is an error, so a level with no
            // users yields USER_NORECORD.
            if (1 > rowUserList.Length)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NORECORD;
            }

            //---------------------------------------
            //ユーザー情報リストの取得
            //---------------------------------------

            rowUser = rowUserList;

            return ECBuildDBError.ERROR_ECSS2_SUCCESS;
        }

        /// <summary>
        /// ユーザー登録
        /// </summary>
        /// <param name="iPasswordKind">パスワードの指定(1:SHA256値として登録、2:SHAB256値として登録)</param>
        /// <param name="iOperationMode">登録動作モード</param>
        /// <param name="szUserName">ユーザー名</param>
        /// <param name="szPassword">パスワード</param>
        /// <param name="iSecuritylevelID">セキュリティレベルID</param>
        /// <returns>処理の成功失敗</returns>
        public int CreateUser(int iPasswordKind, int iOperationMode,
            string szUserName, string szPassword, int iSecuritylevelID)
        {
            // Registers one user, either alone or as part of a batch chosen by iOperationMode.
            // APPENDSAVE locks, reads, adds the user, writes and unlocks in one call.
            // UPDATEAPPENDSAVE adds to the in-memory database without writing: the first such call
            // locks, reads and sets m_bUserXMLDBLock, and later calls reuse that state. NOUPDATE
            // adds nothing; while a batch is open it writes the database, releases the lock and
            // clears the flag. A name held by a scrapped user is reused by reviving that record.
            int iRet = 0;

            string szProjectFullPath = string.Empty;
            int iCurUserSecuritylevelID = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelList = null;
            DSUSER.D_UserRow[] rowUserList = null;
            DSUSER.D_UserRow rowScrapUser = null;
            string szPasswordSHA256 = string.Empty;
            string szNewPassword = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //ユーザー登録中でない場合、noupdateは何もしないで成功で抜ける
            if (ECInArgsSupport.USERCREATE_MODE_NOUPDATE == iOperationMode && (false == m_bUserXMLDBLock))
            {
                return ECBuildDBError.ERROR_ECSS2_SUCCESS;
            }

            //---------------------------------------
            //引数チェック
            //---------------------------------------
            if (ECInArgsSupport.USERCREATE_MODE_NOUPDATE != iOperationMode)
            {
                // Argument, login and level checks run for every mode except NOUPDATE, which only
                // commits a batch, so each UPDATEAPPENDSAVE call in a batch validates its own
                // user.
                if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 != iPasswordKind
                    && ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE != iPasswordKind)
                {
                    return ECBuildDBError.ERROR_ECSS2_ARGUMENT_CONDITION;
                }
                
                if (false == m_cUserMgr.CheckUserNameCharactors(szUserName))
                {
                    return ECBuildDBError.ERROR_ECSS2_USER_NAME_CHAR;
                }
                // Only a plain-text password (the SHA256 kind) has its characters checked; a
                // SHAB256VALUE password is taken as already encoded and stored as given.
                if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 == iPasswordKind)
                {
                    if (false == m_cUserMgr.CheckPasswordCharactors(szPassword))
                    {
                        return ECBuildDBError.ERROR_ECSS2_PASSWORD_CHAR;
                    }
                }

                //---------------------------------------
                //セキュリティレベルチェック
                //---------------------------------------
                //現在ログイン中のセキュリティレベルを取得
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurUserSecuritylevelID);
                // A current level ID of 0 means no one is logged in, and creating a user requires
                // a login.
                if (0 == iCurUserSecuritylevelID)
                {
                    return ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN;
                }
                //セキュリティレベル情報XMLDBの読み込み(メモリへ)
                iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
                //ユーザの登録時はシステムセキュリティユーザを指定させない。
                iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                    ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID) + " And Not "
                    + ECDataSetSupport.GetSelectStr("iRank", ECUserManager.SYSTEMSECURITYLEVEL_RANK),
                    ref rowSecuritylevelList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }

                // The filter joins the ID match with " And Not " and the system-rank match. Asking
                // for the system level therefore returns no rows and is reported as IDNOTFOUND
                // rather than as a forbidden level.
                if (rowSecuritylevelList.Length == 0)
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
                }
                if (2 <= rowSecuritylevelList.Length)
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
                }
                // A scrapped target level normally yields SECURITYLEVEL_SCRAP. A scrapped level
                // named ADMINISTRATORS_NAME with rank PROJECTDB2SECURITYLEVEL_RANK instead yields
                // IDNOTFOUND, as if it did not exist.
                if (rowSecuritylevelList[0].bScrapFlag)
                {
                    //データベースのセットアップで作られた項目は存在しないものとして扱う。
                    if (ECUserManager.ADMINISTRATORS_NAME == rowSecuritylevelList[0].szName
                            && ECUserManager.PROJECTDB2SECURITYLEVEL_RANK == rowSecuritylevelList[0].iRank)
                    {
                        return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
                    }
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_SCRAP;
                }

                // A false result here is reported as SECURITYLEVEL_ILLEGAL. It runs only after the
                // target level is known to exist, to be unique and not to be scrapped, so those
                // errors take precedence.
                if (false == m_cUserMgr.CheckUserManagementPermission(
                    iCurUserSecuritylevelID,
                    iSecuritylevelID))
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_ILLEGAL;
                }
            }

            //---------------------------------------
            //ユーザー情報XMLDBのロック
            //---------------------------------------
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // APPENDSAVE takes the lock on every call; UPDATEAPPENDSAVE takes it only on the first
            // call of a batch, while m_bUserXMLDBLock is still false. Later batch calls and
            // NOUPDATE skip this block and work on the lock and in-memory data already held.
            if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
            {
                if (m_cDupSupport.IsOpenDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME))
                {
                    return ECBuildDBError.ERROR_ECSS2_FILE_CONFLICT;
                }
                if (false == m_cDupSupport.OpenDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME))
                {
                    return ECBuildDBError.ERROR_ECSS2_FILE_DUPLICATE;
                }

                //---------------------------------------
                //ユーザー情報XMLDBの読み込み(メモリへ)
                //---------------------------------------
                iRet = m_cUserMgr.ReadUserXMLDB();
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    // The flag is still false at this point, so this condition holds for both
                    // modes that opened the lock, and a failed read releases it before returning.
                    if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                    || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                    {
                        //ログに残さない。
                        m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                    }
                    return iRet;
                }

                // Setting the flag only after a successful read marks the batch as open. From here
                // on the cleanup condition on the error paths below is false for UPDATEAPPENDSAVE.
                // A failed batch call therefore keeps the lock and the in-memory changes of
                // earlier calls until a NOUPDATE call writes and releases them.
                if (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode)
                {
                    //ユーザー登録中の設定を行う。
                    m_bUserXMLDBLock = true;
                }
            }

            //---------------------------------------
            //ユーザー登録
            //---------------------------------------
            if (ECInArgsSupport.USERCREATE_MODE_NOUPDATE != iOperationMode)
            {
                //有効なユーザー数のチェック
                iRet = m_cUserMgr.GetUserList(ECDataSetSupport.SCRAP_FALSE, ref rowUserList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                    || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                    {
                        //ログに残さない。
                        m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                    }
                    return iRet;
                }
                // The SCRAP_FALSE filter means only users that are not scrapped count toward the
                // limit. Example: with MAX_USERCOUNT such users already present, Length equals the
                // limit and the call returns USER_MANY; scrapped users never block a registration.
                if (ECUserManager.MAX_USERCOUNT <= rowUserList.Length)
                {
                    if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                    || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                    {
                        //ログに残さない。
                        m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                    }
                    return ECBuildDBError.ERROR_ECSS2_USER_MANY;
                }

                //ユーザ名だけチェック
                iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowScrapUser);
                // The name is looked up without a scrap filter. USER_NORECORD is the expected
                // result for a new name and is not treated as an error, while any other failure
                // ends the call.
                if (ECBuildDBError.ERROR_ECSS2_SUCCESS != iRet
                    && ECBuildDBError.ERROR_ECSS2_USER_NORECORD != iRet)
                {
                    if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                    || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                    {
                        //ログに残さない。
                        m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                    }
                    return iRet;
                }

                //パスワードSHA256値の取得
                if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 == iPasswordKind)
                {
                    //元のパスワードをSHA256の値にして取得する
                    iRet = m_cUserMgr.GetPasswordSHA256Value(szPassword, ref szNewPassword);
                    if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                    {
                        if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                        || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                        {
                            //ログに残さない。
                            m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                        }
                        return iRet;
                    }
                }
                //すでに登録済みのユーザ情報
                if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE == iPasswordKind)
                {
                    //指定されたパスワードエンコードされており、そのままのパスワードを使用する。
                    szNewPassword = szPassword;
                }
                // Both password kinds leave the value to store in szNewPassword: the SHA256 kind
                // hashes the plain text, and the SHAB256VALUE kind copies the given string. A row
                // found by name is either a live user, which makes the name a duplicate
                // (USER_NAME), or a scrapped one, which is revived under its old ID with the new
                // password and level.
                if (null != rowScrapUser)
                {
                    //ユーザ名は同一かチェック
                    if (false == rowScrapUser.bScrapFlag)
                    {
                        if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                        || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                        {
                            //ログに残さない。
                            m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                        }
                        return ECBuildDBError.ERROR_ECSS2_USER_NAME;
                    }

                    //ユーザーを保存する
                    iRet = m_cUserMgr.SetUser(rowScrapUser.iID, szNewPassword,
                        iSecuritylevelID);
                    if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                    {
                        if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                        || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                        {
                            //ログに残さない。
                            m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                        }
                        return iRet;
                    }
                    //ユーザーを復元する
                    iRet = m_cUserMgr.RestoreUser(rowScrapUser.iID
                        );
                    // The scrapped row gets the new password and level before its scrap flag is
                    // cleared; a failure in either step returns without any write in this call.
                    if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                    {
                        if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                        || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                        {
                            //ログに残さない。
                            m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                        }
                        return iRet;
                    }
                }
                else
                {
                    //ユーザーを登録する
                    iRet = m_cUserMgr.AddUser(szUserName, szNewPassword,
                        iSecuritylevelID);
                    // A name with no row at all becomes a new user record through AddUser.
                    if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                    {
                        if ((ECInArgsSupport.USERCREATE_MODE_APPENDSAVE == iOperationMode)
                        || (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE == iOperationMode && (false == m_bUserXMLDBLock)))
                        {
                            //ログに残さない。
                            m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);
                        }
                        return iRet;
                    }
                }
            }
            //---------------------------------------
            //ユーザー情報XMLDBの更新(DB)
            //---------------------------------------
            if (ECInArgsSupport.USERCREATE_MODE_UPDATEAPPENDSAVE != iOperationMode)
            {
                //ユーザー情報XMLDBの更新
                iRet = m_cUserMgr.WriteUserXMLDB();

                //---------------------------------------
                //ユーザー情報XMLDBのロック解除
                //---------------------------------------
                m_cDupSupport.CloseDupFile(szProjectFullPath, ECProjectDBDupFile.USERFILENAME);

                //ユーザー登録中の設定を解除する。
                m_bUserXMLDBLock = false;
            }
            // Every mode except UPDATEAPPENDSAVE ends by writing, releasing the lock and clearing
            // the batch flag. The lock is released even when WriteUserXMLDB fails, and the write's
            // code becomes the result. An UPDATEAPPENDSAVE call returns its registration's success
            // with the data still only in memory.
            return iRet;
        }

        /// <summary>
        /// ユーザー削除
        /// </summary>
        /// <param name="szUserName">ユーザー名</param>
        /// <returns>処理の成功失敗</returns>
        public int DeleteUser(string szUserName)
        {
            // Scraps a user by name. After the login, name and level-database checks, it locks and
            // reads the user database. It refuses the administrator account while its password
            // equals the hash of an empty string, a user the caller may not manage, a user already
            // scrapped, and the caller's own account. Only then does it change the record, write
            // the database and release the lock.
            int iRet = 0;
            string szProjectFullPath = string.Empty;
            int iCurUserSecuritylevelID = 0;
            DSUSER.D_UserRow rowUser = null;
            int iCurUserID = 0;
            string szPasswordSHA256 = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //引数チェック
            //---------------------------------------
            if (true == m_cUserMgr.CheckSystemSecuritylevelNameCharactors(szUserName))
            {
                // A name for which CheckSystemSecuritylevelNameCharactors returns true is refused
                // with USER_NOTFOUND before the login check, so such names never reach the lock or
                // the database.
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //現在ログイン中のセキュリティレベルを取得
            //---------------------------------------
            m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurUserSecuritylevelID);
            if (0 == iCurUserSecuritylevelID)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN;
            }
            //---------------------------------------
            //セキュリティレベル情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            // The security-level database is loaded here, outside the user lock; nothing after the
            // lock reads it again.
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                // A forbidden character anywhere in the name, or a forbidden final character, is
                // reported as USER_NOTFOUND, not as a character error.
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }

            //---------------------------------------
            //ユーザー情報XMLDBのロック
            //---------------------------------------
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // The lock is taken before reading, so the read, the change and the write all happen
            // while this instance holds it; every later exit calls CloseDupFile.
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_CONFLICT;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_DUPLICATE;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            //---------------------------------------
            //ユーザー情報の取得
            //---------------------------------------
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUser);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            //---------------------------------------
            //制限ユーザーの場合はパスワードをチェック
            //---------------------------------------
            if (ECUserManager.ADMINISTRATOR_NAME == szUserName)
            {
                iRet = m_cUserMgr.GetPasswordHashValue(string.Empty, ref szPasswordSHA256);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return iRet;
                }
                if (szPasswordSHA256 == rowUser.szPassword)
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return ECBuildDBError.ERROR_ECSS2_USER_LIMIT;
                }
            }

            // Permission is judged from the target row's own iSecuritylevelID, and a refusal
            // returns SECURITYLEVEL_ILLEGAL before the scrap check, so that error wins when both
            // apply.
            if (false == m_cUserMgr.CheckUserManagementPermission(iCurUserSecuritylevelID,
                rowUser.iSecuritylevelID))
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_ILLEGAL;
            }
            if (rowUser.bScrapFlag)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_SCRAP;
            }
            //---------------------------------------
            //ログインユーザーの場合はエラーにします
            //---------------------------------------
            m_cUserMgr.GetCurrentUser(ref iCurUserID);
            // The logged-in user cannot delete its own account. This case returns
            // ESDB2_CANNOTDELETECURRENTUSER_ERR, which no ECBuildDBError constant names.
            if (iCurUserID == rowUser.iID)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECErrorDefine.ESDB2_CANNOTDELETECURRENTUSER_ERR;
            }

            //---------------------------------------
            //ユーザー管理テーブルユーザーデータの無効
            //---------------------------------------
            iRet = m_cUserMgr.DeleteUser(rowUser.iID);
            // The record change made by m_cUserMgr.DeleteUser stays in memory until the write
            // below; if it fails, the lock is released without writing.
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの更新
            //---------------------------------------
            iRet = m_cUserMgr.WriteUserXMLDB();

            //---------------------------------------
            //ユーザー情報XMLDBのロック解除
            //---------------------------------------
            m_cDupSupport.CloseDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME);

            // The write's code is returned, and the lock has been released whether or not the
            // write succeeded.
            return iRet;
        }

        /// <summary>
        /// ユーザー削除
        /// </summary>
        /// <param name="iUserID">ユーザーID</param>
        /// <returns>処理の成功失敗</returns>
        public int DeleteUser(int iUserID)
        {
            // Maps an ID to a name and delegates to the name overload. This first read happens
            // without the lock; DeleteUser(string) reads the database again under the lock and
            // looks the name up afresh. An ID that LookupUserNameFromID cannot resolve returns its
            // error without locking anything.
            int iRet = 0;
            string szUserName = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            iRet = m_cUserMgr.LookupUserNameFromID(iUserID, ref szUserName);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            // The name overload repeats the open-project check and does its own locked read.
            return DeleteUser(szUserName);
        }

        /// <summary>
        /// ユーザー復元
        /// </summary>
        /// <param name="szUserName">ユーザー名</param>
        /// <returns>処理の成功失敗</returns>
        public int RestoreUser(string szUserName)
        {
            // Clears the scrap flag of a user. The user must exist and be scrapped, or the call
            // returns USER_RESTORE. Its level must resolve to exactly one row, the caller must
            // have permission over that level, and the level itself must not be scrapped. The
            // number of active users must also be below MAX_USERCOUNT. Every check after the lock
            // is taken releases it on failure.
            int iRet = 0;
            string szProjectFullPath = string.Empty;
            DSUSER.D_UserRow rowUser = null;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelList = null;
            int iCurSecuritylevelID = 0;
            DSUSER.D_UserRow[] rowUserList = null;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //現在ログイン中のセキュリティレベルを取得
            //---------------------------------------
            m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurSecuritylevelID);
            if (0 == iCurSecuritylevelID)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN;
            }

            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }

            // The level database is loaded outside the user lock; the level lookups after locking
            // call GetSecuritylevelList without reading it again.
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //システムセキュリティレベルの場合エラーにします。
            //---------------------------------------
            if (m_cUserMgr.CheckSystemUserNameCharactors(szUserName))
            {
                // A name for which CheckSystemUserNameCharactors returns true is refused as
                // USER_NOTFOUND, the same code as an unknown user.
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //ユーザー情報XMLDBのロック
            //---------------------------------------
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_CONFLICT;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_DUPLICATE;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報の取得
            //---------------------------------------
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUser);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            // Only a scrapped user can be restored; a live one gives USER_RESTORE.
            if (false == rowUser.bScrapFlag)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_RESTORE;
            }
            //---------------------------------------
            //セキュリティレベルのチェック
            //---------------------------------------
            iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                ECDataSetSupport.GetSelectStr("iID", rowUser.iSecuritylevelID), ref rowSecuritylevelList);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            if (rowSecuritylevelList.Length == 0)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
            }
            if (2 <= rowSecuritylevelList.Length)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
            }

            // The permission check comes before the level's own scrap check, so a caller without
            // permission gets SECURITYLEVEL_ILLEGAL even when the level is also scrapped.
            if (false == m_cUserMgr.CheckUserManagementPermission(iCurSecuritylevelID,
                rowUser.iSecuritylevelID))
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_ILLEGAL;
            }
            if (rowSecuritylevelList[0].bScrapFlag)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_SCRAP;
            }

            //---------------------------------------
            //ユーザー情報のスクラップ行数を見る
            //---------------------------------------
            iRet = m_cUserMgr.GetUserList(ECDataSetSupport.SCRAP_FALSE, ref rowUserList);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            // Restoring adds one active user, so it is refused when the active count already
            // equals MAX_USERCOUNT. The user being restored is not in that count, because its
            // scrap flag is still set.
            if (ECUserManager.MAX_USERCOUNT <= rowUserList.Length)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_MANY;
            }

            //---------------------------------------
            //ユーザー管理テーブルユーザーデータのスクラップフラグの解除
            //---------------------------------------
            iRet = m_cUserMgr.RestoreUser(rowUser.iID
                );
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの更新
            //---------------------------------------
            iRet = m_cUserMgr.WriteUserXMLDB();

            //---------------------------------------
            //ユーザー情報XMLDBのロック解除
            //---------------------------------------
            m_cDupSupport.CloseDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME);

            return iRet;
        }

        /// <summary>
        /// ユーザー復元
        /// </summary>
        /// <param name="iUserID">ユーザーID</param>
        /// <returns>処理の成功失敗</returns>
        public int RestoreUser(int iUserID)
        {
            // Like DeleteUser(int): an unlocked read resolves the ID to a name, and the name
            // overload performs every check and the locked update.
            int iRet = 0;
            string szUserName = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            iRet = m_cUserMgr.LookupUserNameFromID(iUserID, ref szUserName);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            return RestoreUser(szUserName);
        }

        /// <summary>
        /// ユーザーパスワード変更
        /// </summary>
        /// <param name="iPasswordKind">パスワードの指定(1:SHA256値として登録、2:SHAB256値として登録)</param>
        /// <param name="szUserName">ユーザー名</param>
        /// <param name="szOldPassword">旧パスワード</param>
        /// <param name="szNewPassword">新パスワード</param>
        /// <returns>処理の成功失敗</returns>
        public int ChangePassword(int iPasswordKind, string szUserName,
            string szOldPassword, string szNewPassword)
        {
            // Changes a user's password given the old one. The old password is always hashed with
            // GetPasswordSHA256Value and must equal the stored value, whatever iPasswordKind says;
            // iPasswordKind only decides how the new password becomes the stored value. No login
            // or level check is made here, so access rests on the old password. The user keeps its
            // security level, since SetUser receives the row's current level ID.
            int iRet = 0;
            string szProjectFullPath = string.Empty;
            DSUSER.D_UserRow rowUser = null;
            string szOldPasswordSHA256 = string.Empty;
            string szNewPasswordSHA256 = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //引数チェック
            //---------------------------------------
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 != iPasswordKind
            && ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE != iPasswordKind)
            {
                // Any kind other than the two known values is rejected before the name is
                // examined, so an invalid kind is reported ahead of an invalid name.
                return ECBuildDBError.ERROR_ECSS2_ARGUMENT_CONDITION;
            }

            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }

            //---------------------------------------
            //ユーザー情報XMLDBのロック
            //---------------------------------------
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // This uses the same lock protocol as DeleteUser: a conflict or a failed open returns
            // before any read, and every exit after this point closes the lock.
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_CONFLICT;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_DUPLICATE;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //データの取得
            //---------------------------------------
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUser);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            // A scrapped user cannot change its password and gets USER_SCRAP before the old
            // password is tested.
            if (rowUser.bScrapFlag)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_SCRAP;
            }

            //旧パスワードをSHA256の値にして取得する
            iRet = m_cUserMgr.GetPasswordSHA256Value(szOldPassword, ref szOldPasswordSHA256);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            // The stored string and the hash of the old password are compared as plain strings;
            // any difference returns PASSWORD.
            if (rowUser.szPassword != szOldPasswordSHA256)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_PASSWORD;
            }
            // Example: with the SHA256 kind and new password p, p's characters are checked and
            // GetPasswordSHA256Value(p) is stored. With the SHAB256VALUE kind, the string is
            // stored unchanged without a character check. Login compares against
            // GetPasswordSHA256Value of the entered text, so a login with that plain text works
            // only if the stored string matches that hash.
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 == iPasswordKind)
            {
                //パスワードの文字チェック
                if (false == m_cUserMgr.CheckPasswordCharactors(szNewPassword))
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return ECBuildDBError.ERROR_ECSS2_PASSWORD_CHAR;
                }

                //新パスワードをSHA256の値にして取得する
                iRet = m_cUserMgr.GetPasswordSHA256Value(szNewPassword, ref szNewPasswordSHA256);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return iRet;
                }
            }

            //指定されたパスワードがSHA256の値にエンコードされており、そのままのパスワードを使用する。
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE == iPasswordKind)
            {
                szNewPasswordSHA256 = szNewPassword;
            }

            //---------------------------------------
            //ユーザー管理テーブルユーザーデータの更新
            //---------------------------------------
            iRet = m_cUserMgr.SetUser(rowUser.iID, szNewPasswordSHA256,
                rowUser.iSecuritylevelID);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの更新
            //---------------------------------------
            iRet = m_cUserMgr.WriteUserXMLDB();

            //---------------------------------------
            //ユーザー情報XMLDBのロック解除
            //---------------------------------------
            m_cDupSupport.CloseDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME);
            // As elsewhere, the lock is released after the write and the write's code is returned.
            return iRet;
        }

        /// <summary>
        /// ユーザーパスワード変更
        /// </summary>
        /// <param name="iPasswordKind">パスワードの指定(1:SHA256値として登録、2:SHAB256値として登録)</param>
        /// <param name="szUserName">ユーザー名</param>
        /// <param name="szNewPassword">新パスワード</param>
        /// <returns>処理の成功失敗</returns>
        public int ChangePasswordByUpper(int iPasswordKind, string szUserName,
            string szNewPassword)
        {
            // Sets another user's password without the old one. Instead of the old-password test,
            // the caller must be logged in and CheckUserManagementPermission must accept the
            // caller's level for the target's level. Unlike ChangePassword, the login and
            // level-database checks run after the lock is taken, so their failures also release
            // it.
            int iRet = 0;
            string szProjectFullPath = string.Empty;
            DSUSER.D_UserRow rowUser = null;
            string szNewPasswordSHA256 = string.Empty;
            int iCurUserSecuritylevelID = 0;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //引数チェック
            //---------------------------------------
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 != iPasswordKind
            && ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE != iPasswordKind)
            {
                return ECBuildDBError.ERROR_ECSS2_ARGUMENT_CONDITION;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }

            //---------------------------------------
            //ユーザー情報XMLDBのロック
            //---------------------------------------
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // The lock is taken before the user read and released on every later exit, including
            // the login and permission failures further down.
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_CONFLICT;
            }
            if (false == m_cDupSupport.OpenDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME))
            {
                return ECBuildDBError.ERROR_ECSS2_FILE_DUPLICATE;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //データの取得
            //---------------------------------------
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUser);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            if (rowUser.bScrapFlag)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_SCRAP;
            }
            //---------------------------------------
            //現在ログイン中のセキュリティレベルを取得
            //---------------------------------------
            m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurUserSecuritylevelID);
            // A logged-out caller is refused here, after the target was found, so an unknown or
            // scrapped target reports its own error first.
            if (0 == iCurUserSecuritylevelID)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN;
            }

            //---------------------------------------
            //セキュリティレベル情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }
            // The target's level comes from its stored row, and a refusal returns
            // SECURITYLEVEL_ILLEGAL before the new password is examined.
            if (false == m_cUserMgr.CheckUserManagementPermission(
                iCurUserSecuritylevelID,
                rowUser.iSecuritylevelID))
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_ILLEGAL;
            }

            //新パスワードをSHA256の値にして取得する
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHA256 == iPasswordKind)
            {
                //パスワードの文字チェック
                if (false == m_cUserMgr.CheckPasswordCharactors(szNewPassword))
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return ECBuildDBError.ERROR_ECSS2_PASSWORD_CHAR;
                }

                // The new password follows the same two kinds as ChangePassword, and the target's
                // security level is passed back to SetUser unchanged.
                iRet = m_cUserMgr.GetPasswordSHA256Value(szNewPassword, ref szNewPasswordSHA256);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    m_cDupSupport.CloseDupFile(szProjectFullPath,
                        ECProjectDBDupFile.USERFILENAME);
                    return iRet;
                }
            }

            //指定されたパスワードがSHA256の値にエンコードされており、そのままのパスワードを使用する。
            if (ECInArgsSupport.USERLOGIN_PASSWORD_KIND_SHAB256VALUE == iPasswordKind)
            {
                szNewPasswordSHA256 = szNewPassword;
            }

            //---------------------------------------
            //ユーザー管理テーブルユーザーデータの更新
            //---------------------------------------
            iRet = m_cUserMgr.SetUser(rowUser.iID, szNewPasswordSHA256,
                rowUser.iSecuritylevelID);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath,
                    ECProjectDBDupFile.USERFILENAME);
                return iRet;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの更新
            //---------------------------------------
            iRet = m_cUserMgr.WriteUserXMLDB();

            //---------------------------------------
            //ユーザー情報XMLDBのロック解除
            //---------------------------------------
            m_cDupSupport.CloseDupFile(szProjectFullPath,
                ECProjectDBDupFile.USERFILENAME);
            return iRet;
        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="szUserName">ユーザー名</param>
        /// <param name="szPassword">パスワード</param>
        /// <returns>処理の成功失敗</returns>
        public int Login(string szUserName, string szPassword)
        {
            // Checks a name and password against the user database and logs the user in. Only one
            // login is held at a time: a non-zero current user ID returns USER_LOGIN, so Logout
            // must come first. The user database is read without the lock, and nothing is written.
            // On success the user's ID and level ID are passed to m_cUserMgr.Login; the other
            // methods learn the caller's identity from GetCurrentUser and
            // GetCurrentUserSecuritylevel.
            int iRet = 0;
            string szPasswordSHA256 = string.Empty;
            int iCurUserID = 0;
            DSUSER.D_UserRow rowUser = null;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //現在ログイン中の確認
            //---------------------------------------
            m_cUserMgr.GetCurrentUser(ref iCurUserID);
            if (0 != iCurUserID)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_LOGIN;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //データの取得
            //---------------------------------------
            if (string.Empty == szUserName)
            {
                // An empty name is rejected as a character error only after the database read, so
                // a failed read is reported first.
                return ECBuildDBError.ERROR_ECSS2_USER_NAME_CHAR;
            }
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUser);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            // The name's characters are checked only after the lookup succeeds, so a name that
            // matches no user returns the lookup's error rather than USER_NAME_CHAR.
            if (false == m_cUserMgr.CheckUserNameCharactors(szUserName))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NAME_CHAR;
            }
            if (rowUser.bScrapFlag)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_SCRAP;
            }

            iRet = m_cUserMgr.GetPasswordSHA256Value(szPassword, ref szPasswordSHA256);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            // Example: the entered text is hashed with GetPasswordSHA256Value and compared with
            // the stored string. A user saved with the SHA256 kind from the same text matches; a
            // scrapped user has already been refused with USER_SCRAP.
            if (szPasswordSHA256 != rowUser.szPassword)
            {
                return ECBuildDBError.ERROR_ECSS2_PASSWORD;
            }
            //---------------------------------------
            //ログイン
            //---------------------------------------
            m_cUserMgr.Login(rowUser.iID, rowUser.iSecuritylevelID);
            return ECBuildDBError.ERROR_ECSS2_SUCCESS;
        }

        /// <summary>
        /// ログアウト
        /// </summary>
        /// <returns>処理の成功失敗</returns>
        public int Logout()
        {
            // Clears the login, and returns USER_NOLOGIN when no user is logged in. It makes no
            // open-project check and touches no database. On success it returns iRet, which is
            // still 0.
            int iRet = 0;
            int iCurUserID = 0;

            #region 現在ログイン中のユーザーを取得

            m_cUserMgr.GetCurrentUser(ref iCurUserID);
            if (0 == iCurUserID)
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOLOGIN;
            }
            #endregion

            m_cUserMgr.Logout();
            return iRet;
        }

        /// <summary>
        /// ユーザー情報の取得
        /// </summary>
        /// <param name="szUserName">ユーザー名</param>
        /// <param name="rowUser">ユーザー情報</param>
        /// <returns>処理の成功失敗</returns>
        public int GetUserInfo(string szUserName, ref DSUSER.D_UserRow rowUser)
        {
            // Returns one user's row by name, hiding system-level accounts from callers who are
            // not themselves system level. The user is found first, then its level must resolve to
            // exactly one row. When that level has the system rank, the caller's own level must
            // also resolve to one row with the system rank; otherwise the call returns
            // USER_NOTFOUND, as if the user did not exist. rowUser is assigned only on success.
            int iRet = 0;
            DSUSER.D_UserRow rowUserData = null;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelList = null;
            int iCurUserSecuritylevel = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowCurSecuritylevelList = null;
            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //摘要不能文字チェック(ユーザー名)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringNGChars(szUserName,
                ECUserManager.USERNAME_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }
            //---------------------------------------
            //摘要不能文字チェック(ユーザー名末尾)
            //---------------------------------------
            if (false == ECStringSupport.CheckStringEndNGChars(szUserName,
                ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {
                return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
            }

            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //データの取得
            //---------------------------------------
            iRet = m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref rowUserData);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //セキュリティレベル情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            //---------------------------------------
            //システムセキュリティレベルアカウントにアクセスしようとした場合排除する。
            //---------------------------------------
            //対象のセキュリティレベルを取得
            iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                ECDataSetSupport.GetSelectStr("iID", rowUserData.iSecuritylevelID), ref rowSecuritylevelList);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            if (rowSecuritylevelList.Length == 0)
            {
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
            }
            if (2 <= rowSecuritylevelList.Length)
            {
                return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
            }

            if (ECUserManager.SYSTEMSECURITYLEVEL_RANK == rowSecuritylevelList[0].iRank)
            {
                //---------------------------------------
                //現在ログイン中のセキュリティレベルを取得
                //---------------------------------------
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurUserSecuritylevel);

                //---------------------------------------
                //ログイン中のセキュリティレベル情報の取得
                //---------------------------------------
                iRet = m_cUserMgr.GetSecuritylevelList(ECUserManager.GETRECORDMODE_NOMAL,
                    ECDataSetSupport.GetSelectStr("iID", iCurUserSecuritylevel), ref rowCurSecuritylevelList);
                if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
                {
                    return iRet;
                }
                if (rowCurSecuritylevelList.Length == 0)
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_IDNOTFOUND;
                }
                // After the zero check above, this fires only for two or more rows.
                if (1 != rowCurSecuritylevelList.Length)
                {
                    return ECBuildDBError.ERROR_ECSS2_SECURITYLEVEL_RECORDDUPLICATE;
                }
                //システムセキュリティレベルユーザー以外には見せない。
                if (ECUserManager.SYSTEMSECURITYLEVEL_RANK != rowCurSecuritylevelList[0].iRank)
                {
                    return ECBuildDBError.ERROR_ECSS2_USER_NOTFOUND;
                }
            }

            rowUser = rowUserData;
            // iRet still holds the last lookup's success code here, so reaching this line means
            // success.
            return iRet;
        }

        /// <summary>
        /// ユーザー情報の取得
        /// </summary>
        /// <param name="iUserID">ユーザーID</param>
        /// <param name="rowUser">ユーザー情報</param>
        /// <returns>処理の成功失敗</returns>
        public int GetUserInfo(int iUserID, ref DSUSER.D_UserRow rowUser)
        {
            // Resolves the ID to a name with its own read and delegates, so the name checks and
            // system-level hiding of GetUserInfo(string) also apply to lookups by ID.
            int iRet = 0;
            string szUserName = string.Empty;

            iRet = m_cProjectMgr.CheckOpenSecurityModeProject();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            //---------------------------------------
            //ユーザー情報XMLDBの読み込み(メモリへ)
            //---------------------------------------
            iRet = m_cUserMgr.ReadUserXMLDB();
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }
            iRet = m_cUserMgr.LookupUserNameFromID(iUserID, ref szUserName);
            if (iRet != ECBuildDBError.ERROR_ECSS2_SUCCESS)
            {
                return iRet;
            }

            return GetUserInfo(szUserName, ref rowUser);
        }
        #endregion ユーザーメンテナンスモード
    }
}
