/*
 * Resets a project's security mode in three phases. It first checks that every file it will
 * rewrite can be opened for writing. It then takes per-file locks through m_cDupSupport, confirms
 * the acting user and checks that nothing is checked out. Last, it renumbers users and security
 * levels, rewrites their references in every loaded store and writes all stores back. The locks
 * live on the project path, except projectlist.xml, which is locked on the workspace path, and
 * every failure path releases what it holds before the single ERROREND exit. Login state is shared
 * with m_cUserMgr, and bLogin decides at each failure whether to log out or log back in.
 */
using System.IO;
using ECCabUtil;

namespace NorviLia
{
    public partial class ECProjectDatabaseManager
    {
        /// <summary>
        /// Resets the project's security mode, running every check before anything is changed. It
        /// confirms the project can be reset, that all affected files can be written, who the
        /// acting user is and their permission, and that nothing is checked out. It then keeps only
        /// administrator users and the two fixed-rank security levels and renumbers them from 1.
        /// References in project data, history, stored history and labels are rewritten to the new
        /// numbers. Every project data gets an administrator full-control entry, stored archives
        /// are cleaned, and all work files are saved. Returns ErrorCode.OK, or the code of the
        /// first failure.
        /// </summary>
        public int ResetSecurityModeProject(string szUserName, string szPassword)
        {
            // Carries the result out through ERROREND. Every jump sets it first, either from a
            // manager call's own return code or from a specific ErrorCode constant.
            int iRetCode = 0;

            // The path strings start empty and are filled by ref calls below. szWorkspacePath is
            // built from the workspace home path and the workspace name, and szProjectPath keys
            // every project-side lock.
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceName = string.Empty;
            string szWorkspacePath = string.Empty;
            string szProjectPath = string.Empty;
            string szUserProjectdataPath = string.Empty;
            // szPasswordSHA256Value is filled only when nobody is logged in and a password must be
            // checked. szPasswordHashValue is filled again for each system user during
            // renumbering.
            string szPasswordSHA256Value = string.Empty;
            string szPasswordHashValue = string.Empty;

            // A value of 0 means nobody is logged in on entry. After the login branch it holds the
            // acting user's ID, which later Login calls use to restore the session.
            int iCurrentUserID = 0;
            int iCurrentUserSecuritylevelID = 0;
            int iUserID = 0;

            // General loop indexes, reused by the user, security level, project data and label
            // loops below.
            int ii = 0;
            int jj = 0;

            bool bLogin = false;

            DSUSER.D_UserRow[] cUserRowArray = null;
            // Two-column old-to-new user ID table. It is built once the user list is read and then
            // handed unchanged to every Replace...LinkID call for user references.
            int[,] iUserMapID = null;

            DSSECURITYLEVEL.D_SecuritylevelRow[] cSecuritylevelRowArray = null;
            // Same two-column layout for security levels. It is passed to ReplaceUserXMLLinkID so
            // users point at the renumbered levels.
            int[,] iSecuritylevelMapID = null;

            DSPROJECTDATA.D_ProjectdataRow[] cProjectdataRowArray = null;

            // bCompressRequire is reset by each stored-delete call through ref. bOptimizeRequire
            // remembers whether any of those calls asked for it.
            bool bCompressRequire = false;
            bool bOptimizeRequire = false;

            ECDirectorySupport cDirectorySupport;

            try { 
            // The one ECDirectorySupport instance provides both the writability checks and the
            // _storedhdb existence tests used before and after the locks.
            cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                // Fails before any lock is taken, so no cleanup is needed here.
                return (ErrorCode.WIN32_EXCEPTION);
            }

            // Nothing is locked and nobody is logged in by this method yet. This check and the
            // writability checks below can therefore jump straight to ERROREND without any
            // cleanup.
            iRetCode = this.m_cProjectMgr.CheckOpenSecurityModeProject();
            // The reset only goes ahead when the project reports it can be reset; any other code
            // is returned unchanged.
            if (iRetCode != ErrorCode.OK) { goto ERROREND; } //通常時はここを通る

            //ワークスペースリスト版ProjectDB2、ワークスペースホーム版ProjectDB2はチェック対象外

            this.m_cProjectMgr.GetProjectFullPath(ref szProjectPath);


            //=================================================================
            //プロジェクト上書きチェック
            //=================================================================
            FileAttributes cProjectUserXMLFileAttributes = 0;
            // Every file this method later rewrites is checked for writability first. A read-only
            // or locked file then stops the reset before any lock is taken or data is touched.
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "user.xml"), FileMode.Create, FileAccess.Write, ref cProjectUserXMLFileAttributes))
            {
                // All of the writability checks, including the optional _storedhdb one, return
                // this same code, so the caller learns only that some file could not be
                // overwritten.
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // securitylevel.xml is rewritten after the kept levels are renumbered and the others
            // deleted.
            FileAttributes cProjectSecuritylevelXMLFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "securitylevel.xml"), FileMode.Create, FileAccess.Write, ref cProjectSecuritylevelXMLFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // projectdatalist.xml is rewritten at the end. Its project data rows are read later as
            // the source for the protection entries.
            FileAttributes cProjectProjectdataListXMLFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write, ref cProjectProjectdataListXMLFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // dataprotection.xml receives the new full-control entries and the access-right
            // cleanup.
            FileAttributes cProjectDataProtectionFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write, ref cProjectDataProtectionFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // history.xml holds iEditor references that are renumbered with the user map.
            FileAttributes cProjectHistoryFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "history.xml"), FileMode.Create, FileAccess.Write, ref cProjectHistoryFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // storedhistory.xml holds iEditor references as well and is rewritten with the other
            // stores.
            FileAttributes cProjectStoredHistoryFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "storedhistory.xml"), FileMode.Create, FileAccess.Write, ref cProjectStoredHistoryFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }

            // label.xml holds iEditor references. Its label list also drives the stored archive
            // cleanup.
            FileAttributes cProjectLabelFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref cProjectLabelFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }


            //=================================================================
            //ワークスペースホーム上書きチェック
            //=================================================================
            this.m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            // The workspace name is combined with the home path, so both ref calls must run before
            // szWorkspacePath is built.
            this.m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);
            // projectlist.xml lives under the workspace home joined with the workspace name. Its
            // lock is taken on this path, not on the project path.
            szWorkspacePath = Path.Combine(szWorkspacehomePath, szWorkspaceName);
            // projectlist.xml is changed by ResetUserManagedMode and written last among the
            // stores.
            FileAttributes cWorkspacehomeProjectListXMLFileAttributes = 0;
            if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szWorkspacePath, "projectlist.xml"), FileMode.Create, FileAccess.Write, ref cWorkspacehomeProjectListXMLFileAttributes))
            {
                iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
            }


            //=================================================================
            //ユーザー・セキュリティレベル変更プロジェクトデータ開始
            //=================================================================
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                FileAttributes cStoredHdbFileAttributes = 0;
                // The stored archive is optional and is checked only when it already exists in the
                // project folder.
                if (!cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "_storedhdb"), FileMode.Create, FileAccess.Write, ref cStoredHdbFileAttributes))
                {
                    // A failure here also happens before any lock, so the jump needs no cleanup.
                    iRetCode = ErrorCode.PROJECTDATABASE2_SYSTEM_FILE_OVERWRITE_ERROR; goto ERROREND;
                }
            }


            //=================================================================
            //チェック開始
            //=================================================================
            if (!ECStringSupport.CheckStringNGChars(szUserName, ECUserManager.USERNAME_NGCHAR)) { iRetCode = ErrorCode.PROJECTDATABASE2_USERNAME_CONTAIN_INVALID_CHARACTER; goto ERROREND; }
            // The name was already checked for forbidden characters anywhere. It is also rejected
            // if it ends in one of the trailing-forbidden characters, and both give the same code.
            // These checks run even when a user is already logged in.
            if (!ECStringSupport.CheckStringEndNGChars(szUserName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR)) { iRetCode = ErrorCode.PROJECTDATABASE2_USERNAME_CONTAIN_INVALID_CHARACTER; goto ERROREND; }


            //=================================================================
            //作業用ユーザーXML排他チェック
            //=================================================================
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "user.xmldup")) { iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // Each work file is first tested for a lock held elsewhere (FILE_BUSY) and then locked
            // here. From this point every failure must call CloseAllDupFile on the project path
            // before jumping to ERROREND.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "user.xmldup")) { iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //=================================================================
            //ユーザーXMLファイル読み込み
            //=================================================================
            iRetCode = this.m_cUserMgr.ReadUserXMLDB();
            // user.xml is the only lock held so far and nobody has been logged in by this method,
            // so closing the project locks is the whole cleanup.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); goto ERROREND; }

            //=================================================================
            //カレントユーザー取得
            //=================================================================
            this.m_cUserMgr.GetCurrentUser(ref iCurrentUserID);
            // If someone is already logged in, the given name must resolve to that same user, and
            // the password is not checked. Otherwise the name must be given, the user must exist
            // and not be scrapped, and the password hash must match.
            if (0 != iCurrentUserID)
            {
                // The given name is resolved against the user data just read. A name that does not
                // resolve returns the lookup's own code unchanged.
                iRetCode = this.m_cUserMgr.LookupUserIDFromName(szUserName, ref iUserID);
                if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); goto ERROREND; }
                // Only the logged-in user may name themselves. Example: logged in as ID 4 with a
                // name that resolves to 6, the reset stops with CURRENTUSERNAME_ERROR.
                if (iUserID != iCurrentUserID) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); iRetCode = ErrorCode.PROJECTDATABASE2_RESETSECURITYMODE_CURRENTUSERNAME_ERROR; goto ERROREND; }
            }
            else
            {
                // With nobody logged in, a name is required to find the row that holds the stored
                // password.
                if (string.Empty == szUserName) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); iRetCode = ErrorCode.PROJECTDATABASE2_USERNAME_NOT_INPUT; goto ERROREND; }


                //=================================================================
                //ユーザー存在チェック
                //=================================================================
                DSUSER.D_UserRow cUserRow = null;
                // The row is found through a select string on the szName column. Any non-OK code
                // from the lookup is returned as it is.
                iRetCode = this.m_cUserMgr.GetUserInfo(ECDataSetSupport.GetSelectStr("szName", szUserName), ref cUserRow);
                if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); goto ERROREND; }
                // A scrapped user is refused before the password is checked, so the password never
                // decides the outcome for such a user.
                if (true == cUserRow.bScrapFlag) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); iRetCode = ErrorCode.PROJECTDATABASE2_USER_SCRAP; goto ERROREND; }

                //=================================================================
                //パスワードチェック
                //=================================================================
                iRetCode = this.m_cUserMgr.GetPasswordSHA256Value(szPassword, ref szPasswordSHA256Value);
                // A hashing failure returns the hasher's code. No login has happened yet on this
                // path, so no Logout is needed.
                if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); goto ERROREND; }
                // The password is compared as its SHA256 string against the stored value, so both
                // sides must use the same hashing done by GetPasswordSHA256Value.
                if (szPasswordSHA256Value != cUserRow.szPassword) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); iRetCode = ErrorCode.PROJECTDATABASE2_RESETSECURITYMODE_USERPASSWORD_ERROR; goto ERROREND; }

                //=================================================================
                //ログイン
                //=================================================================
                this.m_cUserMgr.Login(cUserRow.iID, cUserRow.iSecuritylevelID);

                // From here iCurrentUserID holds the acting user in both branches. It is the ID
                // used whenever a failure path logs back in.
                iCurrentUserID = cUserRow.iID;
                // bLogin records that this method did the login. Before the Logout below, failures
                // log out only in that case, which restores the caller's state.
                bLogin = true;
            }


            //=================================================================
            //作業用セキュリティレベルXML排他チェック
            //=================================================================
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "securitylevel.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The security level lock is taken after the login, so from here every failure also
            // checks bLogin and logs out only a login this method made.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "securitylevel.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //=================================================================
            //セキュリティレベルXMLファイル読み込み
            //=================================================================
            iRetCode = this.m_cUserMgr.ReadSecuritylevelXMLDB();
            // The acting user's security level is looked up next, so the security level data must
            // be read first.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            //=================================================================
            //カレントユーザーセキュリティレベル取得
            //=================================================================
            this.m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentUserSecuritylevelID);
            // Only a security level holding the add-user project permission may reset security
            // mode.
            if (!this.m_cUserMgr.CheckProjectPermission(iCurrentUserSecuritylevelID, ECUserManager.PROJECTPERMISSION_ADDUSER)) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.PROJECTDATABASE2_PROJECTPERMISSION_SECURITYLEVEL_NOT_ADDUSER_ERROR; goto ERROREND; }


            //=================================================================
            //すべてのプロジェクトデータのチェックアウト状態チェック
            //=================================================================
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "checkout.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The checkout lock stays held until the end, so no checkout can start while IDs are
            // renumbered.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "checkout.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //=================================================================
            //プロジェクトデータ(チェックアウト管理)XMLファイル読み込み
            //=================================================================
            iRetCode = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            // The checkout data must be read before CheckCheckoutProjectdata can report any
            // checked-out item.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            // Any checked-out project data blocks the reset, because its user and level references
            // are about to be renumbered.
            if (this.m_cProjectdataMgr.CheckCheckoutProjectdata()) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.PROJECTDATABASE2_RESETSECURITYMODE_EXCLUSIVE_ERROR; goto ERROREND; }


            //=================================================================
            //実行ユーザーは決定したので、セキュリティ管理ファイルすべてを最新化する
            //=================================================================
            this.m_cUserMgr.Logout();

            //ユーザー読み込み(アンドゥ対処のため)
            iRetCode = this.m_cUserMgr.ReadUserXMLDB();
            // Between this Logout and the Login further down, the roles of the failure paths flip.
            // If the caller was already logged in (bLogin false), their login is restored. If this
            // method did the login, the user simply stays logged out.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }

            //セキュリティレベル読み込み(アンドゥ対処のため)
            iRetCode = this.m_cUserMgr.ReadSecuritylevelXMLDB();
            // The security level store is read again after the Logout, just as the user store was.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //=================================================================
            //項目の値をセットする作業排他チェック
            //=================================================================
            //プロジェクトデータリスト書き込み(ファイル名変更のため)排他チェック
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "projectdatalist.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // projectdatalist.xml is locked before its data is read, and it stays locked until all
            // stores are written.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "projectdatalist.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }


            //プロジェクトデータリストXMLファイル読み込み(bLogin==Falseのときはユーザーチェンジのためフィールド値が上書きされるが、操作を受け付けないので問題ない)
            iRetCode = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
            // The project data rows read here are the ones listed later for the full-control
            // entries and the live-ID cleanup.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }

            //履歴書き込み(Delete-ProjectdataID対処のため)排他チェック
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "history.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The history lock is taken before its read, following the same busy-then-open pattern
            // as every other work file.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "history.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }


            //履歴XMLファイル読み込み(Delete-ProjectdataID対処のため)
            iRetCode = this.m_cHistoryMgr.ReadXMLDB();
            // History is loaded so its iEditor references can be renumbered further down.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //保存済み履歴XMLクリアのため排他チェック
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "storedhistory.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The stored history lock follows the same busy-then-open pattern.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "storedhistory.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //保存済み履歴XMLファイル読み込み
            iRetCode = this.m_cHistoryMgr.ReadStoredXMLDB();
            // Stored history is loaded for the same iEditor renumbering.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //ラベルXMLクリアのため排他チェック
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The label lock follows the same busy-then-open pattern.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //ラベルXMLファイル読み込み
            iRetCode = this.m_cLabelMgr.ReadXMLDB();
            // Labels are loaded both for their iEditor references and for the label list that
            // drives the _storedhdb cleanup.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //=================================================================
            //連番初期化
            //=================================================================
            iRetCode = this.m_cUserMgr.CleanUserID();
            // USER_SYSTEMUSER_NOT_CHANGE_EXIST is accepted as success. Any other non-OK code
            // aborts.
            if (iRetCode != ErrorCode.OK && ErrorCode.USER_SYSTEMUSER_NOT_CHANGE_EXIST != iRetCode) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //=================================================================
            //プロジェクトデータ保護XML排他チェック
            //=================================================================
            if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "dataprotection.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
            // The protection lock is taken only after CleanUserID and before CleanSecuritylevelID.
            // Its data is read before any user or level is deleted and before full-control entries
            // are added.
            if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "dataprotection.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            //=================================================================
            //プロジェクトデータ保護XMLファイル読み込み(ユーザー削除のため)
            //=================================================================
            iRetCode = this.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            // Protection data must be in memory before the level deletes, the full-control adds
            // and CleanProjectdataAccessRight, which all work on it.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //=================================================================
            //連番初期化
            //=================================================================
            iRetCode = this.m_cUserMgr.CleanSecuritylevelID();
            // The same two codes count as success here as for CleanUserID. The caller's login is
            // restored on any other failure.
            if (iRetCode != ErrorCode.OK && ErrorCode.USER_SYSTEMUSER_NOT_CHANGE_EXIST != iRetCode) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (!bLogin) { this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID); } goto ERROREND; }


            //=================================================================
            //実行ユーザーはカレントユーザーでログインする
            //=================================================================
            this.m_cUserMgr.Login(iCurrentUserID, iCurrentUserSecuritylevelID);

            //=================================================================
            //ユーザーに割り当てられているシステムユーザー以外ユーザー取得
            //=================================================================
            iRetCode = this.m_cUserMgr.GetUserListCoverSystemUser(ECUserManager.SCRAPFLAG_NO_SEARCH, string.Empty, ref cUserRowArray);
            // This Login restored the acting user, so from here the failure paths switch back.
            // They log out only when bLogin is true, meaning this method made the login.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
            // Map row layout: column 0 holds the old ID and column 1 the new ID, or 0 for a user
            // to delete. New IDs follow the list position (ii + 1), so gaps left by deleted users
            // are not closed. Example: old IDs 3, 7, 9 with 7 an ordinary user map to 3→1, 7→0,
            // 9→3.
            iUserMapID = new int[cUserRowArray.Length, 2];
            // Every listed user gets one map row, in list order. That order sets both the row
            // index and any new ID.
            for (ii = 0; ii < cUserRowArray.Length; ii++)
            {
                // The old ID is saved before the row's iID is overwritten below, because deletion
                // and the link rewrites need the old value.
                iUserMapID[ii, 0] = cUserRowArray[ii].iID;

                // A user is kept if it is an administrator, or if its name is longer than
                // MAX_USERNAME_CHAR. Kept users are also unscrapped.
                if (this.m_cUserMgr.CheckProjectDB2Administrator(cUserRowArray[ii]) || ECUserManager.MAX_USERNAME_CHAR < cUserRowArray[ii].szName.Length)
                {
                    cUserRowArray[ii].bScrapFlag = false;
                    cUserRowArray[ii].iID = ii + 1;
                    // The row's new iID and the map's column 1 get the same value, ii + 1. A kept
                    // row's new ID therefore always equals its one-based slot in the list.
                    iUserMapID[ii, 1] = ii + 1;

                    //ProjectDB2管理者であればユーザー名、レベルを変更しない
                    if (ECUserManager.SYSTEMUSER_DNAVIZERO == cUserRowArray[ii].szName || ECUserManager.SYSTEMUSER_COMPILER == cUserRowArray[ii].szName)
                    {
                        //システムユーザーであるかは固定ユーザー名で判断
                        iRetCode = this.m_cUserMgr.GetPasswordHashValue(cUserRowArray[ii].szName, ref szPasswordHashValue);
                        // System users are picked by their fixed names. Their password hash is
                        // computed from the user name, and any failure aborts with the usual
                        // logout rule.
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                        iRetCode = this.m_cUserMgr.SetUser(cUserRowArray[ii].iID, szPasswordHashValue, cUserRowArray[ii].iSecuritylevelID);
                        // SetUser writes the new ID and the regenerated hash, but still the old
                        // iSecuritylevelID. ReplaceUserXMLLinkID further down renumbers that level
                        // reference together with every other user's.
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                    }
                }
                else
                {
                    // Because new IDs start at 1, the 0 marker can never match a kept user's new
                    // ID.
                    iUserMapID[ii, 1] = 0;
                }
            }
            //=================================================================
            //ユーザー削除
            //=================================================================
            for (ii = 0; ii < (iUserMapID.Length / 2); ii++)
            {
                // For a two-column int[,], Length is rows times 2, so Length / 2 is the row count.
                // Example: 3 users give Length 6 and three passes.
                if (0 == iUserMapID[ii, 1])
                {
                    // Deletion uses the old ID from column 0. These rows never had iID changed,
                    // and the map keeps the old value either way.
                    iRetCode = this.m_cUserMgr.DeleteUserComplete(iUserMapID[ii, 0]);
                    if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                }
            }

            //=================================================================
            //割り当ててるユーザーが選択リストに存在しなければ0をセット
            //=================================================================
            //プロジェクトデータに割り当てられているユーザーID差し換え
            iRetCode = this.m_cProjectdataMgr.ReplaceProjectdataXMLLinkID("iCreaterID", iUserMapID);
            // The same map goes to all four Replace calls, so project data, history, stored
            // history and labels are renumbered from one table. The deletes already ran, so kept
            // and deleted IDs are both settled here.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
            //履歴に割り当てられているユーザーID差し換え
            iRetCode = this.m_cHistoryMgr.ReplaceHistoryXMLLinkID("iEditor", iUserMapID);
            // History iEditor values are rewritten from the same table.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
            //保存済み履歴に割り当てられているユーザーID差し換え
            iRetCode = this.m_cHistoryMgr.ReplaceStoredHistoryXMLLinkID("iEditor", iUserMapID);
            // Stored history iEditor values are rewritten from the same table.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
            //ラベルに割り当てられているユーザーID差し換え
            iRetCode = this.m_cLabelMgr.ReplaceLabelXMLLinkID("iEditor", iUserMapID);
            // Label iEditor values are rewritten from the same table.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }


            //=================================================================
            //セキュリティレベル選択リスト作成
            //=================================================================
            iRetCode = this.m_cUserMgr.GetSecuritylevelList(ECUserManager.SCRAPFLAG_NO_SEARCH, string.Empty, ref cSecuritylevelRowArray);
            // The level list uses the same scrap filter as the user list, so the level map covers
            // the same kind of rows.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
            iSecuritylevelMapID = new int[cSecuritylevelRowArray.Length, 2];
            for (ii = 0; ii < cSecuritylevelRowArray.Length; ii++)
            {
                // Same map layout as the users. Only the project-administrator and system ranks
                // are kept, and they are renumbered by list position.
                iSecuritylevelMapID[ii, 0] = cSecuritylevelRowArray[ii].iID;

                // A level survives only by rank, either the project-administrator rank or the
                // system rank. Its name or permissions play no part.
                if (ECUserManager.PROJECTDB2SECURITYLEVEL_RANK == cSecuritylevelRowArray[ii].iRank || ECUserManager.SYSTEMSECURITYLEVEL_RANK == cSecuritylevelRowArray[ii].iRank)
                {
                    cSecuritylevelRowArray[ii].iID = ii + 1;
                    cSecuritylevelRowArray[ii].bScrapFlag = false;
                    // Example: levels with old IDs 2, 5 and 8, where only 5 has a kept rank, map
                    // to 2→0, 5→2 and 8→0.
                    iSecuritylevelMapID[ii, 1] = ii + 1;
                }
                else
                {
                    // As with users, 0 marks a level for DeleteSecuritylevelComplete and cannot
                    // clash with a new ID.
                    iSecuritylevelMapID[ii, 1] = 0;
                }
            }
            //=================================================================
            //セキュリティレベル削除
            //=================================================================
            for (ii = 0; ii < (iSecuritylevelMapID.Length / 2); ii++)
            {
                if (0 == iSecuritylevelMapID[ii, 1])
                {
                    // Levels are deleted by their old ID from column 0, the same way users are.
                    iRetCode = this.m_cUserMgr.DeleteSecuritylevelComplete(iSecuritylevelMapID[ii, 0]);
                    if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                }
            }

            //=================================================================
            //割り当ててるセキュリティレベルが選択リストに存在しなければ0をセット
            //=================================================================
            iRetCode = this.m_cUserMgr.ReplaceUserXMLLinkID("iSecuritylevelID", iSecuritylevelMapID);
            // This runs after the level deletes and renumbering. It covers every user row,
            // including the system users just passed to SetUser with their old level IDs.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }


            //=================================================================
            //プロジェクトデータアクセス権が未登録の各プロジェクトデータにセキュリティレベル「*」にフルコントロールを与えるデータを登録する
            //=================================================================
            cProjectdataRowArray = null;
            // Each project data that has no protection entry for the administrators level gets one
            // with full control. NOT_FOUND triggers the add, and any other non-OK code aborts.
            iRetCode = this.m_cProjectdataMgr.GetProjectdataList(ref cProjectdataRowArray);
            // Project data IDs are not renumbered, so these rows can be matched directly against
            // protection entries.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            DSSECURITYLEVEL cAdministratorsDataSecuritylevel = new DSSECURITYLEVEL();
            // The row comes from a standalone DSSECURITYLEVEL and only serves to receive the
            // administrators level through ref.
            DSSECURITYLEVEL.D_SecuritylevelRow cAdministratorsDataSecuritylevelRow = cAdministratorsDataSecuritylevel.D_Securitylevel.NewD_SecuritylevelRow();
            // The administrators level is read after renumbering, so the entries are added under
            // its new ID.
            iRetCode = this.m_cUserMgr.GetProjectDB2AdministratorsLevelInfo(ref cAdministratorsDataSecuritylevelRow);
            // A failure to find the administrators level aborts before any protection entry is
            // added.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            DSPROJECTDATAPROTECTION cProjectdataProtection = new DSPROJECTDATAPROTECTION();
            // This row is reused as the ref target for every lookup in the loop. Its contents are
            // not carried into the rows that are added.
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow cProjectdataProtectionRow = cProjectdataProtection.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
            for (ii = 0; ii < cProjectdataRowArray.Length; ii++)
            {
                // The lookup is keyed by the administrators level's new ID and the project data
                // ID, so entries under the level's old ID are not matched here.
                iRetCode = this.m_cProjectdataMgr.GetProjectdataProtectionInfo(cAdministratorsDataSecuritylevelRow.iID, cProjectdataRowArray[ii].iID, string.Empty, ref cProjectdataProtectionRow);
                if (ErrorCode.PROJECTDATABASE2_PROJECTDATAPROTECTION_NOT_FOUND == iRetCode)
                {
                    //[プロジェクトデータ保護への登録をする]

                    //プロジェクトデータ保護テーブルに登録
                    DSPROJECTDATAPROTECTION cTmpProjectdataProtection = new DSPROJECTDATAPROTECTION();
                    DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow cTmpProjectdataProtectionRow = cTmpProjectdataProtection.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                    // Each missing entry gets its own new row. SetProjectdataProtectionFullcontrol
                    // fills the permission fields first, and the two key IDs are set on that row
                    // afterwards.
                    iRetCode = this.m_cProjectdataMgr.SetProjectdataProtectionFullcontrol(ref cTmpProjectdataProtectionRow);
                    cTmpProjectdataProtectionRow.iSecuritylevelID = cAdministratorsDataSecuritylevelRow.iID;
                    cTmpProjectdataProtectionRow.iProjectdataID = cProjectdataRowArray[ii].iID;
                    // The add uses the administrators level's renumbered ID, which is why that
                    // level was read only after the renumbering.
                    iRetCode = this.m_cProjectdataMgr.AddProjectdataProtection(cTmpProjectdataProtectionRow);
                    if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                }
                else if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; } //取得エラーの場合
            }


            //========================================================================
            //すべてのプロジェクトデータにアクセス権を作成した後、
            //存在しないセキュリティレベルが残っているプロジェクトデータに対して削除を行なう
            //========================================================================
            cSecuritylevelRowArray = null;
            // Both lists are read again after the additions above. Access rights can then be
            // cleaned against the IDs that exist now, removing entries for levels or project data
            // that are no longer present.
            iRetCode = this.m_cUserMgr.GetSecuritylevelList(ECUserManager.SCRAPFLAG_NO_SEARCH, string.Empty, ref cSecuritylevelRowArray);
            // The level list is reread after the deletes and renumbering, so it reflects the
            // levels that remain.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            cProjectdataRowArray = null;
            // Project data is listed again after the protection adds, just before the cleanup.
            iRetCode = this.m_cProjectdataMgr.GetProjectdataList(ref cProjectdataRowArray);
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            int[] iLiveSecuritylevelID = new int[cSecuritylevelRowArray.Length];
            for (jj = 0; jj < cSecuritylevelRowArray.Length; jj++)
            {
                // The live level IDs are copied into a plain array. Example: two kept levels
                // renumbered to 1 and 2 give {1, 2}.
                iLiveSecuritylevelID[jj] = cSecuritylevelRowArray[jj].iID;
            }

            int[] iLiveProjectdataID = new int[cProjectdataRowArray.Length];
            for (ii = 0; ii < cProjectdataRowArray.Length; ii++)
            {
                // The live project data IDs are copied the same way, in list order.
                iLiveProjectdataID[ii] = cProjectdataRowArray[ii].iID;
            }
            // The cleanup receives both live-ID arrays. Its result code decides, like every other
            // step, whether the method continues or aborts.
            iRetCode = this.m_cProjectdataMgr.CleanProjectdataAccessRight(iLiveProjectdataID, iLiveSecuritylevelID);
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }


            //========================================================================
            //ワークスペースリストフォルダ配下に格納されているワークスペースフォルダ内のプロジェクトリストXMLファイルの更新
            //ワークスペースホームフォルダ配下のプロジェクトリストXMLファイルの更新
            //========================================================================
            if (this.m_cDupSupport.IsOpenDupFile(szWorkspacePath, "projectlist.xmldup"))
            {
                // projectlist.xmldup is not held yet, so only the project-path locks are closed on
                // this path.
                this.m_cDupSupport.CloseAllDupFile(szProjectPath);
                if (bLogin) { this.m_cUserMgr.Logout(); }
                iRetCode = ErrorCode.FILE_BUSY; goto ERROREND;
            }
            // Once this open succeeds, every later failure must close both the project path and
            // the workspace path.
            if (!this.m_cDupSupport.OpenDupFile(szWorkspacePath, "projectlist.xmldup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }

            iRetCode = this.m_cProjectMgr.ReadProjectXMLDB();
            // The project list must be read before ResetUserManagedMode changes it in memory.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

            // The project list is updated to leave user-managed mode. It is written with the other
            // files at the end.
            iRetCode = this.m_cProjectMgr.ResetUserManagedMode();
            // A failure here still leaves every file on disk untouched, because all writes happen
            // at the end.
            if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }


            //========================================================================
            //ここからアンドゥバッファに移動するため、ファイルの書き込みは以上
            //========================================================================
            //Warning:ここから戻るボタンで戻すことはできない。
            //========================================================================
            //アンドゥバッファクリアフラグON
            this.m_cUserMgr.m_bCleanUserFlag = true;
            // The three flags are set only after every in-memory change above has succeeded. They
            // mark the user, level and protection stores for the managers.
            this.m_cUserMgr.m_bCleanSecuritylevelFlag = true;
            this.m_cProjectdataMgr.m_bCleanProjectdataProtectionFlag = true;


            //========================================================================
            //プロジェクトデータ保護解除
            //========================================================================
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                //=========================
                //保存ファイル解凍
                //=========================
                DSLABEL.D_LabelRow[] cLabelRowArray = null;
                // Only labels returned under SCRAPFLAG_OFFSCRAP_SEARCH are processed, and each
                // label's iID selects the stored entries to delete.
                iRetCode = this.m_cLabelMgr.GetLabelList(ECLabelManager.SCRAPFLAG_OFFSCRAP_SEARCH, ref cLabelRowArray);
                if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                // The archive is unpacked and processed only when the label list holds at least
                // one label. Otherwise it is left as it is.
                if (1 <= cLabelRowArray.Length)
                {
                    // The archive gets its own lock, taken only when there are labels to process,
                    // and released with the other project locks.
                    if (this.m_cDupSupport.IsOpenDupFile(szProjectPath, "_storedhdb.hdbdup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_BUSY; goto ERROREND; }
                    if (!this.m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } iRetCode = ErrorCode.FILE_OPEN_ERROR; goto ERROREND; }
                    // The archive must be decompressed before the stored security level and
                    // protection entries can be deleted label by label.
                    iRetCode = LocalDecompressStoredHdb(ECStoredhdbManager.SF_FILE);
                    // The archive is decompressed as ECStoredhdbManager.SF_FILE before any
                    // per-label delete reads from it.
                    if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

                    // For each label, the stored security level links are removed first and then
                    // its stored protection entries.
                    for (ii = 0; ii < cLabelRowArray.Length; ii++)
                    {
                        //セキュリティレベルリンク削除
                        iRetCode = this.m_cUserMgr.DeleteStoredSecuritylevelXMLDB(cLabelRowArray[ii].iID, ref bCompressRequire);
                        // A failure partway through the labels aborts with some labels already
                        // processed. Nothing is written yet, because the Write calls come last.
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                        // bCompressRequire is reported per call, while bOptimizeRequire keeps any
                        // true across all labels. The archive is optimized and recompressed only
                        // if at least one delete asked for it.
                        if (bCompressRequire) { bOptimizeRequire = true; }

                        //プロジェクトデータ保護削除
                        iRetCode = this.m_cProjectdataMgr.DeleteStoredProjectdataProtectionXMLDB(cLabelRowArray[ii].iID, ref bCompressRequire);
                        // The protection delete reuses bCompressRequire, so its value is taken
                        // into bOptimizeRequire right after the call.
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                        if (bCompressRequire) { bOptimizeRequire = true; }
                    }

                    // Example: with three labels, if only the second label's protection delete
                    // reports true, bOptimizeRequire ends true and the archive is optimized and
                    // recompressed once.
                    if (bOptimizeRequire)
                    {
                        //=================================================================
                        //一時ディレクトリフルパス取得
                        //=================================================================
                        string szProjectTempDirectoryFullPath = string.Empty;
                        this.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szProjectTempDirectoryFullPath);
                        // The optimizer works on _storedhdb using the project's temp directory,
                        // and it runs before recompression.
                        iRetCode = LocalOptimizeHdb(szProjectTempDirectoryFullPath, "_storedhdb");
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }

                        //保存ファイル圧縮
                        iRetCode = LocalCompressStoredHdb();
                        // Recompression runs only after a successful optimize, so a failure in
                        // either step skips the project-data writes below.
                        if (iRetCode != ErrorCode.OK) { this.m_cDupSupport.CloseAllDupFile(szProjectPath); this.m_cDupSupport.CloseAllDupFile(szWorkspacePath); if (bLogin) { this.m_cUserMgr.Logout(); } goto ERROREND; }
                    }
                }
            }


            //=================================================================
            //作業用ファイルの書き込みを行なう
            //=================================================================
            this.m_cUserMgr.WriteUserXMLDB();
            this.m_cUserMgr.WriteSecuritylevelXMLDB();
            this.m_cProjectdataMgr.WriteProjectdataXMLDB();
            this.m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
            this.m_cHistoryMgr.WriteXMLDB();
            this.m_cHistoryMgr.WriteStoredXMLDB();
            this.m_cLabelMgr.WriteXMLDB();

            // The workspace project list is written last, while its workspace-path lock is still
            // held.
            this.m_cProjectMgr.WriteProjectXMLDB();

            //=================================================================
            //作業用ユーザーXML・作業用ユーザー排他制御開放
            //=================================================================
            this.m_cDupSupport.CloseAllDupFile(szProjectPath);
            // Both lock sets are released only after every write call has run, so no other holder
            // of these locks can see a partly written set.
            this.m_cDupSupport.CloseAllDupFile(szWorkspacePath);

            // On success the session is always logged out, whether the caller or this method
            // logged the user in.
            this.m_cUserMgr.Logout();

            // Reaching this line means every step above returned OK or an accepted code.
            return (ErrorCode.OK);


        // Every jump here has already released its locks and set iRetCode to the failing code.
        ERROREND:;
            // Any failure reaches this single return with iRetCode already set by the jump that
            // led here.
            return (iRetCode);
        }
    }
}
