/*
 * Implements the system-user, system-security-level, workspace-home and workspace operations of
 * the project database manager, each returning 0 on success or an error code. Each operation works
 * through shared manager fields: m_cUserMgr for users and security levels, m_cProjectMgr and
 * m_cProjectdataMgr for the open project, m_cWorkspacehomeMgr and m_cWorkspaceMgr for workspaces,
 * and m_cDupSupport for ".xmldup" lock files. Operations that change a file follow a fixed order:
 * validate input, check the target file can be opened for writing, take the lock, reload the XML
 * database, check for conflicts, change it in memory, write it, then release the lock. User and
 * security-level methods need an open project, and most workspace methods need an open workspace
 * home. Overloads that take an ID look up the name and delegate to the name-based version.
 */
using System;

using System.IO;


namespace NorviLia{
    /// <summary>
    /// プロジェクトデータベース操作用クラス
    /// </summary>
    public partial class ECProjectDatabaseManager{

//----関数----

        //プロジェクトデータ保護情報が失われていた場合の保護情報再作成
        private int LocalCreateLackProjectdataProtection(int iProjectdataID, ref bool bCreateFlag)
        {
            // Recreates missing protection rows for one project data item, for each security level
            // returned by the admin-permission search. bCreateFlag is cleared first and set to
            // true only when at least one row is added. The method returns 0 both when nothing was
            // missing and when rows were added, and returns the first error it meets otherwise. It
            // only calls AddProjectdataProtection and writes no XML file itself.
            int iErrorCode = 0;
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection = null;
            bCreateFlag = false;

            //アクセス可能となるセキュリティレベルを取得　※管理者権限保持の最も高いRank
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelArray = null;
            // The sort string "iRank DESC" makes the loop visit higher ranks first. The clone
            // branch below depends on this, because it copies from a level met earlier in the
            // loop.
            iErrorCode = m_cUserMgr.GetSecuritylevelList(
                (int)ECClass.enumSecuritylevelSearchCondition.E_ADMIN_PERMISSION_SECURITYLEVEL,
                ECDataSetSupport.SCRAP_FALSE,
                "iRank DESC",
                ref rowSecuritylevelArray);
            if (iErrorCode != 0)
            {  //エラー
                return iErrorCode;
            }
            if (rowSecuritylevelArray.Length == 0)
            {  //アクセスできないセキュリティレベルしか登録されていない
                // With no matching levels, nothing is checked or created and bCreateFlag stays
                // false.
                return 0;
            }

            //プロジェクトデータ保護情報の確認・作成
            for (int iLoop = 0; iLoop < rowSecuritylevelArray.Length; iLoop++)
            {
                DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtectionOne = null;
                // Looks up the protection row for this level and project data ID pair. Success
                // keeps the row, E_DATA_RECORD_NOT_FOUND triggers recreation, and any other code
                // aborts.
                iErrorCode = m_cProjectdataMgr.GetProjectdataProtectionInfo(rowSecuritylevelArray[iLoop].iID, iProjectdataID,
                    string.Empty, ref rowProjectdataProtectionOne);
                if (iErrorCode == 0)
                {  //処理継続
                    // The found row becomes the clone source for any later, lower-ranked level
                    // that lacks admin permission.
                    rowProjectdataProtection = rowProjectdataProtectionOne;
                }
                else if (ECError.E_DATA_RECORD_NOT_FOUND == iErrorCode)
                {  //プロジェクトデータ保護情報が失われている
                    if (rowSecuritylevelArray[iLoop].bAdminPermission)
                    {  //管理者権限付きセキュリティレベルはフル制御で作成
                        // The temporary dataset only supplies a row with the table's schema.
                        // SetProjectdataProtectionFullcontrol fills the permission fields before
                        // the two IDs are set.
                        DSPROJECTDATAPROTECTION dsTmp = new DSPROJECTDATAPROTECTION();
                        DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow newRow = dsTmp.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                        m_cProjectdataMgr.SetProjectdataProtectionFullcontrol(ref newRow);
                        newRow.iProjectdataID = iProjectdataID;
                        newRow.iSecuritylevelID = rowSecuritylevelArray[iLoop].iID;
                        iErrorCode = m_cProjectdataMgr.AddProjectdataProtection(newRow);
                        if (iErrorCode != 0)
                        {  //エラー
                            return iErrorCode;
                        }

                        // A freshly created admin row also becomes the clone source for the levels
                        // that follow.
                        rowProjectdataProtection = newRow;
                    }
                    else
                    {  //管理者権限無しのセキュリティレベルはRank最大のものからのデータ保護クローンで作成
                        DSPROJECTDATAPROTECTION dsTmp = new DSPROJECTDATAPROTECTION();
                        DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow newRow = dsTmp.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                        // Copies the six permission fields from rowProjectdataProtection, which
                        // holds the last row found or created with admin permission, at an equal
                        // or higher rank. This relies on an earlier iteration having set it. Null
                        // source fields are skipped and stay unset in the new row. Example: rank 9
                        // (admin, found) then rank 3 (no admin, missing) gives rank 3 a copy of
                        // rank 9's values. This branch does not update rowProjectdataProtection.
                        if (!rowProjectdataProtection.IsbDataEditNull())
                        {
                            newRow.bDataEdit = rowProjectdataProtection.bDataEdit;
                        }
                        if (!rowProjectdataProtection.IsbDataSaveNull())
                        {
                            newRow.bDataSave = rowProjectdataProtection.bDataSave;
                        }
                        if (!rowProjectdataProtection.IsbDataViewNull())
                        {
                            newRow.bDataView = rowProjectdataProtection.bDataView;
                        }
                        if (!rowProjectdataProtection.IsbListViewPermissionNull())
                        {
                            newRow.bListViewPermission = rowProjectdataProtection.bListViewPermission;
                        }
                        if (!rowProjectdataProtection.IsbReadPermissionNull())
                        {
                            newRow.bReadPermission = rowProjectdataProtection.bReadPermission;
                        }
                        if (!rowProjectdataProtection.IsbWritePermissionNull())
                        {
                            newRow.bWritePermission = rowProjectdataProtection.bWritePermission;
                        }
                        newRow.iProjectdataID = iProjectdataID;
                        newRow.iSecuritylevelID = rowSecuritylevelArray[iLoop].iID;
                        iErrorCode = m_cProjectdataMgr.AddProjectdataProtection(newRow);
                        if (iErrorCode != 0)
                        {  //エラー
                            return iErrorCode;
                        }
                    }
                    // Reached only after one of the two creation branches has added its row
                    // without error.
                    bCreateFlag = true;
                }
                else
                {  //エラー
                    // Any lookup error other than not-found stops the loop. Rows already added in
                    // earlier iterations remain added.
                    return iErrorCode;
                }
            }
            return 0;
        }

        /// <summary>
        /// システムユーザでログインする
        /// </summary>
        /// <param name="szSystemUserName">システムユーザ名</param>
        /// <param name="szSystemPassword">システムパスワード</param>
        /// <returns>エラー情報</returns>
        public int SystemLogin(string szSystemUserName, string szSystemPassword)
        {
            // Checks run in this order: project open, nobody logged in, name and password
            // characters, user file reload, user lookup, scrap flag, hash, compare. Each failure
            // returns its own error code before the session changes, so m_cUserMgr.Login runs only
            // when every check passes.
            int iErrorCode = 0; ;
            string szPasswordHashValue = string.Empty;//パスワードHash値受け取り用
            int iId = 0;

            DSUSER.D_UserRow rowUser = null;

            // Users are stored per project, so an open project is required before anything else.
            if (!m_cProjectMgr.IsOpen())
            {//プロジェクトがOpenされていない
                return ECError.E_PROJECT_CLOSED;
            }

            // A nonzero current user ID means a session already exists; it must be logged out
            // before another login.
            m_cUserMgr.GetCurrentUser(ref iId);
            if (iId != 0)
            {
                return ECError.E_ALREADYLOGIN;
            }

            //ユーザ名、パスワード入力チェック
            if (!m_cUserMgr.CheckSystemUserNameCharactors(szSystemUserName))
            {
                return ECError.E_NEED_LOGIN_USER_NAME;
            }
            if (!m_cUserMgr.CheckSystemPasswordCharactors(szSystemPassword))
            {
                return ECError.E_NEED_LOGIN_PASSWORD;
            }

            // The character checks run before the file read, so malformed input fails without disk
            // access. The reload makes the lookup below see the current file.
            iErrorCode = m_cUserMgr.ReadUserXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                return iErrorCode;
            }

            // Rejects an empty name explicitly after the reload, with the same error as the
            // character check.
            if (string.Empty == szSystemUserName)
            { //システムユーザ名が無効
                return ECError.E_NEED_LOGIN_USER_NAME;
            }

            // Looks up the user by szName. Any nonzero result, such as an unknown name, is
            // returned to the caller unchanged.
            iErrorCode = m_cUserMgr.GetUserInfo(
                ECDataSetSupport.GetSelectStr("szName", szSystemUserName),
                ref rowUser);// 対象ユーザー情報取得
            if (iErrorCode != 0) {
                return iErrorCode;
            }

            // Scrapped users keep their record but cannot log in, even with the correct password.
            if (rowUser.bScrapFlag) {
                return ECError.E_USER_LOGIN_DISABLE;
            }

            // Chooses the hash exactly as CreateSystemUser does. In user-managed mode every user
            // is hashed with SHA256. Otherwise only SYSTEMUSER_DNAVIZERO and SYSTEMUSER_COMPILER
            // use GetPasswordHashValue, and every other name still uses SHA256. The stored
            // szPassword only matches if it was produced under the same choice, so changing the
            // mode changes which function hashes those two system users.
            if (m_cProjectMgr.IsUserManagedMode())
            {//パスワードの暗号化方法はSHA256(ユーザー管理モード)
                iErrorCode = m_cUserMgr.GetPasswordSHA256Value(szSystemPassword, ref szPasswordHashValue);
                if (iErrorCode != 0)
                {
                    return iErrorCode;
                }
            }
            else
            {//パスワードの暗号化方法はHash32(従来方式)
                if ((ECUserManager.SYSTEMUSER_DNAVIZERO == szSystemUserName) || (ECUserManager.SYSTEMUSER_COMPILER == szSystemUserName))
                {//システムユーザの場合は従来通りHASH32が許容される
                    iErrorCode = m_cUserMgr.GetPasswordHashValue(szSystemPassword, ref szPasswordHashValue);
                    if (iErrorCode != 0)
                    {
                        return iErrorCode;
                    }
                }
                else
                {//ユーザー管理モードでない時も
                // 一般ユーザがHash32アルゴリズムでパスワードを比較することは許さない
                    iErrorCode = m_cUserMgr.GetPasswordSHA256Value(szSystemPassword, ref szPasswordHashValue);
                    if (iErrorCode != 0)
                    {
                        return iErrorCode;
                    }
                }

            }

            // C# string inequality is ordinal and case-sensitive, so the hash must match the
            // stored text exactly.
            if (szPasswordHashValue != rowUser.szPassword)
            {
                return ECError.E_USER_PASSWORD_ERROR;
            }

            // Records the user ID and security level ID as the current session. After this,
            // GetCurrentUser returns a nonzero ID and a second SystemLogin returns E_ALREADYLOGIN.
            m_cUserMgr.Login(rowUser.iID, rowUser.iSecuritylevelID);
            return 0;
        }

        /// <summary>
        /// システムユーザからログアウトする
        /// </summary>
        /// <returns></returns>
        public int SystemLogout()
        {
            // Uses the same Logout as other sessions; no step specific to system users is added.
            return Logout();
        }

        /// <summary>
        /// システムユーザの作成
        /// </summary>
        /// <param name="szSystemUserName">システムユーザ名</param>
        /// <param name="szSystemPassword">パスワード</param>
        /// <param name="iSystemSecuritylevelID">システムセキュリティレベルのID</param>
        /// <returns></returns>
        public int CreateSystemUser(string szSystemUserName, string szSystemPassword, int iSystemSecuritylevelID)
        {

            // Validates input and hashes the password before any file is touched. It then confirms
            // the target level is the single system level, takes the user.xmldup lock, rejects
            // names already present, adds the user and writes the file. Every return after the
            // lock is taken closes the lock first.
            int iErrorCode = 0;
            string szProjectFullPath = string.Empty;
            string szPasswordHashValue = string.Empty;
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowsArraySecuritylevel = null;
            DSUSER.D_UserRow[] rowsArrayUser = null;

            if (!m_cProjectMgr.IsOpen())
            {//プロジェクトがOpenされていない
                return ECError.E_PROJECT_CLOSED;
            }

            //ユーザ名、セキュリティレベルID入力チェック
            if (!m_cUserMgr.CheckSystemUserNameCharactors(szSystemUserName))
            {
                return ECError.E_NEED_LOGIN_USER_NAME;
            }

            if (!m_cUserMgr.CheckSystemPasswordCharactors(szSystemPassword))
            {
                return ECError.E_NEED_LOGIN_PASSWORD;
            }

            // Uses the same hash selection as SystemLogin so the stored value matches at login
            // under the same mode. Example: in non-managed mode the two system user names are
            // stored with GetPasswordHashValue, whereas user-managed mode would hash them with
            // GetPasswordSHA256Value at login.
            if (m_cProjectMgr.IsUserManagedMode())
            {//パスワードの暗号化方法はSHA256(ユーザー管理モード)
                iErrorCode = m_cUserMgr.GetPasswordSHA256Value(szSystemPassword, ref szPasswordHashValue);
                if (iErrorCode != 0)
                {
                    return iErrorCode;
                }
            }
            else
            {//パスワードの暗号化方法はHash32(従来方式)
                if ((ECUserManager.SYSTEMUSER_DNAVIZERO == szSystemUserName) || (ECUserManager.SYSTEMUSER_COMPILER == szSystemUserName))
                {//システムユーザの場合は従来通りHASH32が許容される
                    iErrorCode = m_cUserMgr.GetPasswordHashValue(szSystemPassword, ref szPasswordHashValue);
                    if (iErrorCode != 0)
                    {
                        return iErrorCode;
                    }
                }
                else
                {//ユーザー管理モードではない場合もセキュリティ的に一般ユーザはHash32を許容してはいけない
                    iErrorCode = m_cUserMgr.GetPasswordSHA256Value(szSystemPassword, ref szPasswordHashValue);
                    if (iErrorCode != 0)
                    {
                        return iErrorCode;
                    }
                }

            }

            //セキュリティレベル情報読み込み
            iErrorCode = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                return iErrorCode;
            }

            // Security levels are reloaded and searched by ID. Exactly one row must come back, and
            // its iRank must equal SYSTEMSECURITYLEVEL_RANK. A level whose rank was changed no
            // longer counts as a system level and is reported as not found.
            iErrorCode = m_cUserMgr.GetSecuritylevelList(
                (int)ECClass.enumSecuritylevelSearchCondition.E_SECURITYLEVEL_ID,
                ECDataSetSupport.GetSelectStr("iID", iSystemSecuritylevelID),
                ref rowsArraySecuritylevel);
            if (iErrorCode != 0)
            { //エラー時
                return iErrorCode;
            }
            
            if (rowsArraySecuritylevel.Length == 0)
            {//セキュリティレベルが無効
                return ECError.E_SECURITYLEVEL_NOT_FOUND;
            }
            // Two or more rows for one ID means the security level data is inconsistent. That case
            // returns ESDB2_SECURITYLEVELMULTIEXIST_ERR rather than a not-found error.
            if (2 <= rowsArraySecuritylevel.Length)
            {//DBに異常がある可能性がある
                return ECErrorDefine.ESDB2_SECURITYLEVELMULTIEXIST_ERR;
            }
            if (ECUserManager.SYSTEMSECURITYLEVEL_RANK != rowsArraySecuritylevel[0].iRank)
            {//セキュリティレベルが変更されているのでシステムセキュリティレベルではない
                return ECError.E_SECURITYLEVEL_NOT_FOUND;
            }

            // The project folder holds user.xmldup. IsOpenDupFile detects a lock held by another
            // process, and OpenDupFile takes it for this one. From here on every exit must call
            // CloseDupFile.
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // 他プロセスがuser.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath, "user.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            if (!m_cDupSupport.OpenDupFile(szProjectFullPath, "user.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }

            // Users are read after the lock is taken so that the duplicate check and the write
            // both work on the latest file.
            iErrorCode = m_cUserMgr.ReadUserXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
                return iErrorCode;
            }

            //ユーザ情報チェック
            iErrorCode = m_cUserMgr.GetUserListCoverSystemUser(
                (int)ECClass.enumUserSearchCondition.E_USER_NAME,
                ECDataSetSupport.GetSelectStr("szName", szSystemUserName),
                ref rowsArrayUser);
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
                return iErrorCode;
            }

            // The search covers system users and, per the existing note, scrapped ones too. One
            // hit means the name is taken, two or more means the file holds a duplicate, and only
            // zero hits lets creation continue.
            if (1 == rowsArrayUser.Length)
            {//スクラップ中でも有効なユーザ名なので使えない
                m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
                return ECError.E_USER_ALREADY_EXIST;
            }

            if (2 <= rowsArrayUser.Length)
            {//DBに異常がある可能性がある
                m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
                return ECError.E_USER_NAME_DUPLICATION;
            }

            //ユーザ追加
            iErrorCode = m_cUserMgr.AddUser(
                szSystemUserName,
                szPasswordHashValue,
                iSystemSecuritylevelID);
            // AddUser receives the computed hash rather than szSystemPassword, so the plain
            // password is never passed on.
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
                return iErrorCode;
            }

            //ユーザ情報の書き込み
            iErrorCode = m_cUserMgr.WriteUserXMLDB();

            // The lock is released whether or not the write succeeded, and the write's error code
            // becomes the result.
            m_cDupSupport.CloseDupFile(szProjectFullPath, "user.xmldup");
            return iErrorCode;
        }

        /// <summary>
        /// システムセキュリティレベルの作成
        /// </summary>
        /// <param name="szSystemSecuritylevelName">システムセキュリティレベル名</param>
        /// <returns>エラー情報</returns>
        public int CreateSystemSecuritylevel(string szSystemSecuritylevelName)
        {
            // Works in two phases under separate locks. First it adds the level to
            // securitylevel.xml under securitylevel.xmldup. Then, only if project data exists, it
            // adds a full-control protection row per project data item under
            // dataprotection.xmldup. The first phase is written before the second starts, so a
            // failure in the second phase returns an error with the new level already saved.
            int iErrorCode = 0;
            string szProjectFullPath = string.Empty;
            DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel = null;
            int iSystemSecuritylevelID = 0;
            DSPROJECTDATA.D_ProjectdataRow[] rowsArrayProjectdata = new DSPROJECTDATA.D_ProjectdataRow[0];

            if (!m_cProjectMgr.IsOpen())
            {//プロジェクトがOpenされていない
                return ECError.E_PROJECT_CLOSED;
            }

            //セキュリティレベル名の制限チェック
            if (!m_cUserMgr.CheckSystemSecuritylevelNameCharactors(szSystemSecuritylevelName))
            {
                return ECError.E_INVALID_SECURITYLEVEL_NAME;
            }


            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            // An exception from constructing ECDirectorySupport is reported as E_ERROR_INTERNAL
            // before any file check.
            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            //ファイルを開けるか確認
            FileAttributes fileAttrOld = (FileAttributes)0;
            // Checks that securitylevel.xml can be opened for writing with FileMode.Create before
            // taking any lock, so an unwritable file is reported before anything changes.
            if (!(new ECDirectorySupport()).CheckFileAttributeOpenEnable(Path.Combine(szProjectFullPath, "securitylevel.xml"),
                FileMode.Create, FileAccess.Write, ref fileAttrOld))
            {
                return ECError.E_FILE_OPEN_FAILED;
            }

            //ファイルを開けるか確認
            FileAttributes fileAttrOld2 = (FileAttributes)0;
            // dataprotection.xml is checked now even though only phase two writes it, so a blocked
            // file fails the call before the security level is saved.
            if (!(new ECDirectorySupport()).CheckFileAttributeOpenEnable(Path.Combine(szProjectFullPath, "dataprotection.xml"),
                FileMode.Create, FileAccess.Write, ref fileAttrOld2))
            {
                return ECError.E_FILE_OPEN_FAILED;
            }


            // 他プロセスがsecuritylevel.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath, "securitylevel.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            // The lock guards the read, check and write of securitylevel.xml that follow; each
            // error path below closes it.
            if (!m_cDupSupport.OpenDupFile(szProjectFullPath, "securitylevel.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }

            // Levels are read after locking so that the name check sees changes made by other
            // processes.
            iErrorCode = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "securitylevel.xmldup");
                return iErrorCode;
            }

            //セキュリティレベル情報チェック
            iErrorCode = m_cUserMgr.GetSecuritylevelInfo(
                ECDataSetSupport.GetSelectStr("szName", szSystemSecuritylevelName),
                ref rowSecuritylevel);
            // A lookup result of 0 means the name is taken. E_SECURITYLEVEL_NOT_FOUND is the only
            // result that allows creation. Any other error is returned after releasing the lock.
            if (0 == iErrorCode)
            {//セキュリティレベルの存在中なので使えない
                m_cDupSupport.CloseDupFile(szProjectFullPath, "securitylevel.xmldup");
                return ECError.E_SECURITYLEVEL_ALREADY_EXIST;
            }
            else if (ECError.E_SECURITYLEVEL_NOT_FOUND != iErrorCode)
            {
                m_cDupSupport.CloseDupFile(szProjectFullPath, "securitylevel.xmldup");
                return iErrorCode;
            }

            //システムセキュリティレベルを追加
            DSSECURITYLEVEL dsSecuritylevel = new DSSECURITYLEVEL();
            // Every permission flag is set to true and iRank to SYSTEMSECURITYLEVEL_RANK. That
            // rank is what CreateSystemUser and GetSystemSecuritylevelInfo test to recognise a
            // system level.
            DSSECURITYLEVEL.D_SecuritylevelRow newRowSecuritylevel = dsSecuritylevel.D_Securitylevel.NewD_SecuritylevelRow();

            newRowSecuritylevel.szName = szSystemSecuritylevelName;
            newRowSecuritylevel.bTargetDataWrite = true;
            newRowSecuritylevel.bTargetDataRead = true;
            newRowSecuritylevel.bScrapFlag = false;
            newRowSecuritylevel.bUserManagement = true;
            newRowSecuritylevel.bProjectOperation = true;
            newRowSecuritylevel.bAdminPermission = true;
            newRowSecuritylevel.iRank = ECUserManager.SYSTEMSECURITYLEVEL_RANK;
            newRowSecuritylevel.bCreateProjectdataPermission = true;
            newRowSecuritylevel.iOperationCount = 0;
            newRowSecuritylevel.szOperationRight = string.Empty;

            iErrorCode = m_cUserMgr.AddSecuritylevel(newRowSecuritylevel);
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "securitylevel.xmldup");
                return iErrorCode;
            }

            //セキュリティレベル情報の書き込み
            iErrorCode = m_cUserMgr.WriteSecuritylevelXMLDB();
            // Phase one ends here: the lock is released right after the write, and a write error
            // stops the method before any protection rows are made.
            m_cDupSupport.CloseDupFile(szProjectFullPath, "securitylevel.xmldup");

            if (iErrorCode != 0)
            {
                return iErrorCode;
            }


            //プロジェクトデータ保護情報の作成※プロジェクトデータのない場合は何もおこなわない
            iErrorCode = m_cUserMgr.LookupSecuritylevelIDFromName(
                true,
                szSystemSecuritylevelName,
                ref iSystemSecuritylevelID);
            // The new level's ID is resolved by name after the write, because this method never
            // sets iID on the row it built.
            if (iErrorCode != 0)
            { //エラー時
                return iErrorCode;
            }

            // プロジェクトデータを読み込む。
            iErrorCode = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            // Project data is reloaded and fully listed; each listed item will get one protection
            // row for the new level.
            iErrorCode = m_cProjectdataMgr.GetProjectdataList(ref rowsArrayProjectdata);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            // No project data means no protection rows are needed, and the dataprotection lock is
            // never taken.
            if (rowsArrayProjectdata.Length == 0)
            {//プロジェクトデータがないのでプロジェクトデータ保護情報は作らない
                return 0;
            }

            // 他プロセスがdataprotection.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szProjectFullPath, "dataprotection.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            // Same lock protocol as phase one, now for dataprotection.xml.
            if (!m_cDupSupport.OpenDupFile(szProjectFullPath, "dataprotection.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }

            // Existing protection rows are loaded so that the additions are merged into the
            // current file rather than replacing it.
            iErrorCode = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                m_cDupSupport.CloseDupFile(szProjectFullPath, "dataprotection.xmldup");
                return iErrorCode;
            }

            DSPROJECTDATAPROTECTION dsDataprotection = new DSPROJECTDATAPROTECTION();
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow newRowDataprotection = dsDataprotection.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
            // One template row is filled with full control and the new level ID once; the loop
            // changes only iProjectdataID before each add. Example: project data IDs 4 and 7 give
            // adds for (level, 4) and (level, 7).
            m_cProjectdataMgr.SetProjectdataProtectionFullcontrol(ref newRowDataprotection);
            newRowDataprotection.iSecuritylevelID = iSystemSecuritylevelID;
            for (int iLoop = 0; iLoop < rowsArrayProjectdata.Length; iLoop++)
            {
                newRowDataprotection.iProjectdataID = rowsArrayProjectdata[iLoop].iID;
                iErrorCode = m_cProjectdataMgr.AddProjectdataProtection(newRowDataprotection);
                if (iErrorCode != 0)
                { //エラー時
                    m_cDupSupport.CloseDupFile(szProjectFullPath, "dataprotection.xmldup");
                    return iErrorCode;
                }
            }

            //プロジェクトデータ保護情報の書き込み
            iErrorCode = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
            // Releases the lock regardless of the outcome and returns the write result.
            m_cDupSupport.CloseDupFile(szProjectFullPath, "dataprotection.xmldup");
            return iErrorCode;
        }

        /// <summary>
        /// システムセキュリティレベルの情報を取得
        /// </summary>
        /// <param name="szSystemSecuritylevelName">システムセキュリティレベル名</param>
        /// <param name="rowSystemSecuritylevel">セキュリティレベル情報用レコード</param>
        /// <returns>エラー情報</returns>
        public int GetSystemSecuritylevelInfo(string szSystemSecuritylevelName, ref DSSECURITYLEVEL.D_SecuritylevelRow rowSystemSecuritylevel)
        {
            // Returns the named level only if it passes the name character checks, exists, and
            // still has the system rank. A bad name yields E_SECURITYLEVEL_NOT_FOUND rather than
            // E_INVALID_SECURITYLEVEL_NAME, so a caller cannot tell a malformed name from an
            // absent one. rowSystemSecuritylevel is assigned only on full success, so on any error
            // the caller's variable is left as it was.
            int iErrorCode = 0;
            DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel = null;

            if (!m_cProjectMgr.IsOpen())
            {//プロジェクトがOpenされていない
                return ECError.E_PROJECT_CLOSED;
            }

            if (!ECStringSupport.CheckStringNGChars(szSystemSecuritylevelName, ECUserManager.SECURITYLEVELNAME_NGCHAR))
            {//セキュリティレベルの名称に許容できない文字列を含む
                return ECError.E_SECURITYLEVEL_NOT_FOUND;
            }

            if (!ECStringSupport.CheckStringEndNGChars(szSystemSecuritylevelName, ECUserManager.USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR))
            {//セキュリティレベルの名称の先頭や末尾に許容できない文字列を含む
                return ECError.E_SECURITYLEVEL_NOT_FOUND;
            }

            // Levels are reloaded on every call, so the result reflects the current file; no lock
            // is taken because nothing is written.
            iErrorCode = m_cUserMgr.ReadSecuritylevelXMLDB();
            if (iErrorCode != 0)
            { //エラー時
                return iErrorCode;
            }

            //セキュリティレベル情報取得
            iErrorCode = m_cUserMgr.GetSecuritylevelInfo(
                ECDataSetSupport.GetSelectStr("szName", szSystemSecuritylevelName),
                ref rowSecuritylevel);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            // A level that exists under this name but whose rank has been changed is reported as
            // not found, not returned.
            if (ECUserManager.SYSTEMSECURITYLEVEL_RANK != rowSecuritylevel.iRank)
            {//セキュリティレベルが変更されているのでシステムセキュリティレベルではない
                return ECError.E_SECURITYLEVEL_NOT_FOUND;
            }

            rowSystemSecuritylevel = rowSecuritylevel;
            return 0;
        }


        /// <summary>
        /// ワークスペースホームを作成します。
        /// </summary>
        /// <param name="szWorkspacehomePath">ワークスペースホームパス</param>
        /// <returns>エラー情報</returns>
        public int CreateWorkspacehome(string szWorkspacehomePath)
        {
            // Needs no open project or workspace home; it works from the given path alone. It
            // validates the path, creates the folder, refuses a folder that already holds
            // workspacelist.xml, points m_cWorkspacehomeMgr at the path, and creates the initial
            // workspace list. It does not open the home.
            int iErrorCode = 0;
            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            //ディレクトリパスで使用できない文字の確認        
            if (!(new ECDirectorySupport()).CheckPathString(szWorkspacehomePath))
            {
                return ECError.E_INVALID_PATH;
            }

            //ワークスペースホームのディレクトリの作成
            string szWorkspaceHomeDirName = System.IO.Path.GetFileName(szWorkspacehomePath);
            // The path is split into its parent and its last segment. Example: "C:\data\Home"
            // gives parent "C:\data" and name "Home". With a trailing separator, Path.GetFileName
            // returns an empty string.
            string szWorkspaceHomeFolderPath = System.IO.Path.GetDirectoryName(szWorkspacehomePath);
            // MakeFolder's error code is returned as is.
            iErrorCode = (new ECDirectorySupport()).MakeFolder(szWorkspaceHomeFolderPath, szWorkspaceHomeDirName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            // A name that exists as either a file or a folder inside the home blocks creation, so
            // an existing workspace list is never overwritten.
            if ((new ECDirectorySupport()).CheckFileFolderExist(szWorkspacehomePath, "workspacelist.xml"))
            {//ワークスペースホーム上にファイルは作成できない
                return ECError.E_FILEFOLDER_EXIST;
            }

            // MakeInitialXMLDB takes no path, so the manager's path must be set first. This
            // replaces whatever path the manager held before.
            m_cWorkspacehomeMgr.SetWorkspacehomePath(szWorkspacehomePath);

            //ワークスペースリスト（workspacelist.xml）の作成
            iErrorCode = m_cWorkspacehomeMgr.MakeInitialXMLDB();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースホームを削除します。
        /// </summary>
        /// <param name="szWorkspacehomePath">ワークスペースホームパス</param>
        /// <returns>エラー情報</returns>
        public int DeleteWorkspacehome(string szWorkspacehomePath)
        {
            // Validates the path, points m_cWorkspacehomeMgr at it, reads that home's workspace
            // list, and refuses when any workspace entry remains. Otherwise it removes the home's
            // related files and folders.
            int iErrorCode = 0;

            DSWORKSPACE.D_WorkspaceRow[] rowsArray = new DSWORKSPACE.D_WorkspaceRow[0];

            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            //ディレクトリパスで使用できない文字の確認
            if (!(new ECDirectorySupport()).CheckPathString(szWorkspacehomePath))
            {
                return ECError.E_INVALID_PATH;
            }

            // Neither ReadWorkspaceXMLDB nor GetWorkspaceList takes a path, so the home path is
            // set before them. It stays set after the method returns, whether or not deletion
            // happened.
            m_cWorkspacehomeMgr.SetWorkspacehomePath(szWorkspacehomePath);

            //ワークスペース一覧を取得
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceList(ref rowsArray);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            // A single listed workspace is enough to stop deletion, and no files are removed in
            // that case.
            if (0 != rowsArray.Length)
            { //ワークスペースがひとつでも含まれていたら削除できない
                return ECError.E_WORKSPACE_ALREADY_EXIST;
            }

            //削除するフォルダ中にワークスペース関連のファイル・フォルダが存在する。
            iErrorCode = m_cWorkspacehomeMgr.DeleteRelatingFileFolder(szWorkspacehomePath);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;

        }


        /// <summary>
        /// ワークスペースホームの名称変更
        /// </summary>
        /// <param name="szOldWorkspacehomePath">旧ワークスペースホームパス</param>
        /// <param name="szNewWorkspacehomePath">新ワークスペースホームパス</param>
        /// <returns>エラー情報</returns>
        public int RenameWorkspacehome(string szOldWorkspacehomePath, string szNewWorkspacehomePath)
        {
            // Renames only the last folder of a closed workspace home, keeping it under the same
            // parent. A rename that differs only in letter case is accepted but does nothing.
            int iErrorCode = 0;
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceHomeFolderPath = string.Empty;
            string szOldWorkspaceHomeDirName = string.Empty;
            string szNewWorkspaceHomeDirName = string.Empty;

            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            //ディレクトリパスで使用できない文字の確認        
            if (!(new ECDirectorySupport()).CheckPathString(szOldWorkspacehomePath))
            {
                return ECError.E_INVALID_PATH;
            }

            if (!(new ECDirectorySupport()).CheckPathString(szNewWorkspacehomePath))
            {
                return ECError.E_INVALID_PATH;
            }

            // Parents are compared ignoring case. Example: "C:\ws\Old" to "C:\WS\New" passes,
            // while "C:\ws\Old" to "D:\ws\New" returns E_INVALID_PATH.
            szWorkspaceHomeFolderPath = System.IO.Path.GetDirectoryName(szOldWorkspacehomePath);
            string szWorkspaceHomeFolderPathNew = System.IO.Path.GetDirectoryName(szNewWorkspacehomePath);
            if (String.Compare(szWorkspaceHomeFolderPath, szWorkspaceHomeFolderPathNew, true) != 0)
            { //このメソッドは名称変更のみで移動はさせません
                return ECError.E_INVALID_PATH;
            }

            // The home currently held by the manager, compared ignoring case, cannot be renamed.
            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
            if (String.Compare(szWorkspacehomePath, szOldWorkspacehomePath, true) == 0)
            {//ワークスペースホームがオープンしているので名称変更不可
                return ECError.E_WORKSPACEHOME_ALREADY_OPEN;
            }

            szOldWorkspaceHomeDirName = System.IO.Path.GetFileName(szOldWorkspacehomePath);

            // The old home must exist as a folder and must contain workspacelist.xml as a file;
            // otherwise E_FILEFOLDER_NOT_EXIST is returned.
            if (!(new ECDirectorySupport()).CheckFolderExist(szWorkspaceHomeFolderPath, szOldWorkspaceHomeDirName))
            {//ワークスペースホームが存在しないのでファイルのやり取りはない
                return ECError.E_FILEFOLDER_NOT_EXIST;
            }

            if (!(new ECDirectorySupport()).CheckFileExist(szOldWorkspacehomePath, "workspacelist.xml"))
            {//旧ワークスペースホーム上にファイルとしてworkspacelist.xmlが存在しない
                return ECError.E_FILEFOLDER_NOT_EXIST;
            }

            szNewWorkspaceHomeDirName = System.IO.Path.GetFileName(szNewWorkspacehomePath);
            // An existing entry under the new name blocks the rename unless it is the same name
            // ignoring case, which on a case-insensitive file system is the old folder itself.
            if ((new ECDirectorySupport()).CheckFileFolderExist(szWorkspaceHomeFolderPath, szNewWorkspaceHomeDirName))
            {//名称変更先にファイル・フォルダが存在する場合で大消文字小文字を無視した場合に新旧パスが異なれば名称変更を抑止する。※同一ファイル・フォルダは不可
                if (0 != String.Compare(szOldWorkspaceHomeDirName, szNewWorkspaceHomeDirName, true))
                {
                    return ECError.E_FILEFOLDER_EXIST;
                }
            }

            // Example: "Home" to "HOME" reaches this check and returns 0 without calling
            // RenameFolder, so the folder keeps its old spelling.
            if (0 == String.Compare(szOldWorkspaceHomeDirName, szNewWorkspaceHomeDirName, true))
            {//大消文字小文字を無視した場合に新旧パスが同一な場合は名称変更できないので何もしない
                return 0;
            }

            //ワークスペースホームの名称を変更
            iErrorCode = (new ECDirectorySupport()).RenameFolder(szWorkspaceHomeFolderPath, szOldWorkspaceHomeDirName, szNewWorkspaceHomeDirName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースホームをオープンします。
        /// </summary>
        /// <param name="szWorkspacehomePath">ワークスペースホームパス</param>
        /// <returns></returns>
        public int OpenWorkspacehome(string szWorkspacehomePath)
        {
            // Validates the path, refuses if a home is already open, points the manager at the
            // path, requires its workspace list to exist, and then opens it.
            int iErrorCode = 0;

            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            //ディレクトリパスで使用できない文字の確認        
            if (!(new ECDirectorySupport()).CheckPathString(szWorkspacehomePath))
            {
                return ECError.E_INVALID_PATH;
            }

            // 他のワークスペースホームをオープンしているか確認
            if (m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_ALREADY_OPENED_WORKSPACEHOME;
            }

            // CheckWorkspaceXMLDBExist takes no path, so the home path is set first. This happens
            // after the already-open check, so an open home keeps its path.
            m_cWorkspacehomeMgr.SetWorkspacehomePath(szWorkspacehomePath);
            // If the workspace list is missing, E_FILEFOLDER_NOT_EXIST is returned with the
            // manager's path still set to szWorkspacehomePath.
            if (!m_cWorkspaceMgr.CheckWorkspaceXMLDBExist())
            {
                return ECError.E_FILEFOLDER_NOT_EXIST;
            }

            //ワークスペースホームのオープン
            iErrorCode = m_cWorkspacehomeMgr.Open(szWorkspacehomePath);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースホームをクローズします。
        /// </summary>
        /// <returns></returns>
        public int CloseWorkspacehome()
        {
            // Closes the open workspace first, then resets the workspace manager, then closes the
            // home. If CloseWorkspace fails, its error is returned and both the workspace manager
            // and the home are left as they were.
            int iErrorCode;

            //ワークスペースのクローズ
            iErrorCode = CloseWorkspace();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            // Initialize runs only after a successful CloseWorkspace, clearing workspace manager
            // state before the home itself closes.
            m_cWorkspaceMgr.Initialize();

            //ワークスペースホームのクローズ
            iErrorCode = m_cWorkspacehomeMgr.Close();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースリストを取得します。
        /// </summary>
        /// <param name="rowWorkspace">ワークスペース情報</param>
        /// <returns></returns>
        public int GetWorkspaceList(ref DSWORKSPACE.D_WorkspaceRow[] rowWorkspace)
        {
            // Requires an open home and rereads workspacelist.xml on each call, so the rows
            // reflect the file at the time of the call. Errors from the read or the list are
            // returned unchanged.
            int iErrorCode = 0;

            if (!m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_WORKSPACEHOME_CLOSED;
            }

            //ワークスペースリストを読み込み
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            //ワークスペースリストを取得
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceList(ref rowWorkspace);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;

        }

        /// <summary>
        /// ワークスペースを作成します。
        /// </summary>
        /// <param name="szWorkspaceName">ワークスペース名</param>
        /// <returns></returns>
        public int CreateWorkspace(string szWorkspaceName)
        {
            // Adds a workspace to the open home under the workspacelist.xmldup lock. Unless
            // m_bAppendWorkspaceListOnly is set, it also creates the workspace folder and, after
            // the list is written and the lock released, initialises its projectlist.xml.
            int iErrorCode = 0;
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceFolderPath = string.Empty;

            ECDirectorySupport cECDirSupt;

            try
            {
                cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            // The open check comes after the constructor test, so a constructor failure reports
            // E_ERROR_INTERNAL even when no home is open.
            if (!m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_WORKSPACEHOME_CLOSED;
            }

            //ワークスペース名に使用できない文字の確認       
            if (!ECStringSupport.CheckStringLengthNGChars(szWorkspaceName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH, "/*?<>|:\\%'\""))
            {
                return ECError.E_INVALID_WORKSPACE_NAME;
            }

            // A name must be between MIN_FILENAME_LENGTH and MAX_FILENAME_LENGTH and contain none
            // of / * ? < > | : \ % ' ". It must then pass the end check for half-width space,
            // U+3000 full-width space and period; a name such as "Plan." fails here.
            if (!ECStringSupport.CheckStringEndNGChars(szWorkspaceName, " \u3000."))
            {
                return ECError.E_INVALID_WORKSPACE_NAME;
            }


            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);

            //ファイルを開けるか確認            
            FileAttributes fileAttrOld = (FileAttributes)0;
            // Checks that workspacelist.xml can be opened for writing before the lock is taken, so
            // an unwritable list fails before any folder is created.
            if (!(new ECDirectorySupport()).CheckFileAttributeOpenEnable(Path.Combine(szWorkspacehomePath, "workspacelist.xml"),
                FileMode.Create, FileAccess.Write, ref fileAttrOld))
            {
                return ECError.E_FILE_OPEN_FAILED;
            }


            // 他プロセスがworkspacelist.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            // From here on every exit path closes workspacelist.xmldup.
            if (!m_cDupSupport.OpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }

            //最新のワークスペースリストを読み込み
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {//エラー発生
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            //既に作成したワークスペースを追加しようとしていないかどうかを確認
            DSWORKSPACE dsWorkspace = new DSWORKSPACE();
            // A blank row is passed as the output target. Only a result of 0 stops creation as a
            // duplicate; any other code, including not-found, lets creation continue.
            DSWORKSPACE.D_WorkspaceRow rowWorkspace = dsWorkspace.D_Workspace.NewD_WorkspaceRow();
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceInfo(szWorkspaceName, ref rowWorkspace);
            if (0 == iErrorCode)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return ECError.E_WORKSPACE_ALREADY_EXIST;
            }

            //既に存在するフォルダ名やファイル名ではないことを確認
            if (!m_bAppendWorkspaceListOnly)
            {
                // With m_bAppendWorkspaceListOnly true, this block is skipped: no folder is made
                // and no projectlist.xml check happens, so only the list entry is added.
                iErrorCode = (new ECDirectorySupport()).MakeFolder(szWorkspacehomePath, szWorkspaceName);
                if (iErrorCode != 0)
                {
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return iErrorCode;
                }

                //フォルダが空でない場合は作成に失敗したとみなす
                szWorkspaceFolderPath = Path.Combine(szWorkspacehomePath, szWorkspaceName);
                // A folder that already holds projectlist.xml is treated as an existing workspace,
                // even though the list did not name it.
                if ((new ECDirectorySupport()).CheckFileFolderExist(szWorkspaceFolderPath, "projectlist.xml"))
                {
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return ECError.E_WORKSPACE_ALREADY_EXIST;
                }
            }

            //ワークスペースリストに作成したワークスペースを追加する
            m_cWorkspaceMgr.SetWorkspaceName(szWorkspaceName);
            // SetWorkspaceName, called just above, stores the name in the workspace manager before
            // the entry is added and before MakeInitialXMLDB runs.
            iErrorCode = m_cWorkspaceMgr.AddWorkspace(szWorkspaceName);
            if (iErrorCode != 0)
            {//エラー発生
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            //ワークスペースリストを更新
            iErrorCode = m_cWorkspaceMgr.WriteWorkspaceXMLDB();
            // The lock is released as soon as the list is written; the project list below is
            // created outside the lock.
            m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            // Runs only when this call created the folder, and only after the list write
            // succeeded.
            if (!m_bAppendWorkspaceListOnly)
            {
                //プロジェクト情報ファイルの初期化 プロジェクトリストのみ作成
                iErrorCode = m_cWorkspaceMgr.MakeInitialXMLDB();
                if (iErrorCode != 0)
                {
                    return iErrorCode;
                }
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースを削除します。
        /// </summary>
        /// <param name="szWorkspaceName">ワークスペース名</param>
        /// <returns></returns>
        public int DeleteWorkspace(string szWorkspaceName)
        {
            // Deletes a workspace from the open home under the workspacelist.xmldup lock. The
            // workspace must be listed and must have no projects. The list entry is marked as
            // deleted in memory and the folder's related files are removed before the list is
            // written.
            int iErrorCode = 0;
            string szWorkspacehomePath = string.Empty;
            DSPROJECT.D_ProjectRow[] rowsArrayProject = new DSPROJECT.D_ProjectRow[0];

            if (!m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_WORKSPACEHOME_CLOSED;
            }

            //ワークスペース名に使用できない文字の確認
            if (!ECStringSupport.CheckStringNGChars(szWorkspaceName, "/*?<>|:\\%'\""))
            {
                // Invalid names return ESDB2_WORKSPACENOTEXIST_ERR, not E_INVALID_WORKSPACE_NAME. Unlike
                // creation, there is no length check here.
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }

            // Same end-character rule as creation; a failure here also reports
            // ESDB2_WORKSPACENOTEXIST_ERR.
            if (!ECStringSupport.CheckStringEndNGChars(szWorkspaceName, " \u3000."))
            {
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }


            // The name is stored in the workspace manager before any existence check, so it stays
            // stored even if a later step fails.
            m_cWorkspaceMgr.SetWorkspaceName(szWorkspaceName);
            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);


            //ファイルを開けるか確認            
            FileAttributes fileAttrOld = (FileAttributes)0;
            // The write check on workspacelist.xml happens before locking, as in CreateWorkspace.
            if (!(new ECDirectorySupport()).CheckFileAttributeOpenEnable(Path.Combine(szWorkspacehomePath, "workspacelist.xml"),
                FileMode.Create, FileAccess.Write, ref fileAttrOld))
            {
                return ECError.E_FILE_OPEN_FAILED;
            }

            // 他プロセスがworkspacelist.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            // Every return after this point closes the lock first.
            if (!m_cDupSupport.OpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }


            //最新のワークスペースリストを読み込み
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            //ワークスペース情報取得
            DSWORKSPACE dsWorkspace = new DSWORKSPACE();
            DSWORKSPACE.D_WorkspaceRow rowWorkspace = dsWorkspace.D_Workspace.NewD_WorkspaceRow();
            // The workspace must be listed; GetWorkspaceInfo's error code is returned as is.
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceInfo(szWorkspaceName, ref rowWorkspace);
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            // プロジェクト情報を削除チェック
            iErrorCode = m_cProjectMgr.GetProjectList((int)ECClass.enumProjectSearchCondition.E_NONE, ref rowsArrayProject);
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }
            // Any project returned by the unfiltered search blocks deletion with E_PROJECT_EXIST.
            if (rowsArrayProject.Length != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return ECError.E_PROJECT_EXIST;
            }

            //ワークスペースリスト（workspacelist.xml）にて削除として記録する。
            iErrorCode = m_cWorkspaceMgr.DeleteWorkSpace(szWorkspaceName);
            // DeleteWorkSpace changes only the in-memory list; nothing reaches the file until
            // WriteWorkspaceXMLDB below.
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }


            //削除するフォルダ中にプロジェクト情報ファイル（projectlist.xml）が存在する。
            iErrorCode = m_cWorkspaceMgr.DeleteRelatingFileFolder(szWorkspaceName);
            // Files and folders are removed before the list is written, so a later write failure
            // returns an error after the removal has already happened.
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }


            //ワークスペースリストを更新
            iErrorCode = m_cWorkspaceMgr.WriteWorkspaceXMLDB();
            // Releases the lock whatever the write result.
            m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペースを削除します。
        /// </summary>
        /// <param name="iWorkspaceID">ワークスペースID</param>
        /// <returns></returns>
        public int DeleteWorkspace(int iWorkspaceID)
        {
            // Resolves the ID to a name, then runs the name-based DeleteWorkspace with all of its
            // checks. The lookup runs before that method's workspace home open check.
            int iErrorCode = 0;
            string szWorkspaceName = string.Empty;

            iErrorCode = m_cWorkspaceMgr.LookupWorkspaceNameFromID(iWorkspaceID, ref szWorkspaceName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            iErrorCode = DeleteWorkspace(szWorkspaceName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            return 0;
        }

        /// <summary>
        /// ワークスペース名称を変更します。
        /// </summary>
        /// <param name="szOldWorkspaceName">古いワークスペース名</param>
        /// <param name="szNewWorkspaceName">新しいワークスペース名</param>
        /// <returns></returns>
        public int RenameWorkspace(string szOldWorkspaceName, string szNewWorkspaceName)
        {
            // Renames a workspace's folder and its list entry in the open home under the
            // workspacelist.xmldup lock. The folder is renamed first and the list is recorded and
            // written afterwards.
            int iErrorCode = 0;
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceParentPath = string.Empty;
            string szWorkspaceName = string.Empty;

            try
            {
                ECDirectorySupport cECDirSupt = new ECDirectorySupport();
            }
            catch
            {
                return ECError.E_ERROR_INTERNAL;
            }

            if (!m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_WORKSPACEHOME_CLOSED;
            }

            //オープン中のワークスペースの場合
            m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);
            // Only the workspace that is open under the old name, compared ignoring case, is
            // refused; other workspaces can be renamed while one is open.
            if (m_cWorkspaceMgr.IsOpen() && String.Compare(szWorkspaceName, szOldWorkspaceName, true) == 0)
            {
                return ECError.E_WORKSPACE_ALREADY_OPEN;
            }

            //ワークスペース名に使用できない文字の確認      
            if (!ECStringSupport.CheckStringNGChars(szOldWorkspaceName, "/*?<>|:\\%'\""))
            {
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }
            if (!ECStringSupport.CheckStringEndNGChars(szOldWorkspaceName, " \u3000."))
            {
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }
            // The two names are validated differently. A bad old name reports
            // ESDB2_WORKSPACENOTEXIST_ERR, as if the workspace did not exist. A bad new name
            // reports E_INVALID_WORKSPACE_NAME and also gets the length check.
            if (!ECStringSupport.CheckStringLengthNGChars(szNewWorkspaceName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH, "/*?<>|:\\%'\""))
            {
                return ECError.E_INVALID_WORKSPACE_NAME;
            }
            if (!ECStringSupport.CheckStringEndNGChars(szNewWorkspaceName, " \u3000."))
            {
                return ECError.E_INVALID_WORKSPACE_NAME;
            }


            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);


            //ファイルを開けるか確認            
            FileAttributes fileAttrOld = (FileAttributes)0;
            // The write check happens before locking, so a read-only workspacelist.xml fails
            // before any folder is renamed.
            if (!(new ECDirectorySupport()).CheckFileAttributeOpenEnable(Path.Combine(szWorkspacehomePath, "workspacelist.xml"),
                FileMode.Create, FileAccess.Write, ref fileAttrOld))
            {
                return ECError.E_FILE_OPEN_FAILED;
            }

            // 他プロセスがworkspacelist.xmldup を開いているかチェック
            if (m_cDupSupport.IsOpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN;
            }

            // Every return after this point closes the lock first.
            if (!m_cDupSupport.OpenDupFile(szWorkspacehomePath, "workspacelist.xmldup"))
            {
                return ECError.E_DUP_FILE_OPEN_FAILED;
            }

            //ワークスペースリストを読み込む
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            DSWORKSPACE dsWorkspace = new DSWORKSPACE();
            DSWORKSPACE.D_WorkspaceRow rowWorkspaceOld = dsWorkspace.D_Workspace.NewD_WorkspaceRow();
            // Two blank rows receive the lookups for the old and the new name.
            DSWORKSPACE.D_WorkspaceRow rowWorkspaceNew = dsWorkspace.D_Workspace.NewD_WorkspaceRow();

            //変更前のワークスペース名称の確認
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceInfo(szOldWorkspaceName, ref rowWorkspaceOld);
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            //変更後のワークスペース名称の確認
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceInfo(szNewWorkspaceName, ref rowWorkspaceNew);
            // If the new name is already listed under the old workspace's own ID, the call
            // continues. Another ID means a real conflict. Any nonzero lookup result is treated as
            // the name being free.
            if (0 == iErrorCode)
            {//すでに使用されているワークスペース名
                if (rowWorkspaceOld.iID != rowWorkspaceNew.iID)
                {//変更前と同一のID以外が使われているのでワークスペース名の変更はできない
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return ECError.E_WORKSPACE_ALREADY_EXIST;
                }
            }
            // This comparison is case-sensitive, so an identical name returns 0 with no change,
            // while a change in letter case alone continues.
            if (String.Compare(rowWorkspaceOld.szName, szNewWorkspaceName, false) == 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return 0;
            }

            // The folder's parent is the workspace home itself.
            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspaceParentPath);

            //フォルダ名変更
            if (String.Compare(rowWorkspaceOld.szName, szNewWorkspaceName, true) == 0)
            {//大消文字小文字のみ変更の場合、一次リネームで回避
                // For a rename that changes only letter case, the folder goes through a temporary
                // name ending in an apostrophe. A case-insensitive file system treats the two
                // spellings as the same folder, and the apostrophe is one of the banned
                // characters, so no valid workspace can already hold that name. Example: "alpha"
                // becomes "Alpha'", then "Alpha".
                iErrorCode = (new ECDirectorySupport()).RenameFolder(szWorkspaceParentPath, szOldWorkspaceName, szNewWorkspaceName + "'");
                if (iErrorCode != 0)
                {
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return iErrorCode;
                }

                iErrorCode = (new ECDirectorySupport()).RenameFolder(szWorkspaceParentPath, szNewWorkspaceName + "'", szNewWorkspaceName);
                if (iErrorCode != 0)
                {
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return iErrorCode;
                }
            }
            else
            {
                // A name that differs beyond letter case is renamed in a single step.
                iErrorCode = (new ECDirectorySupport()).RenameFolder(szWorkspaceParentPath, szOldWorkspaceName, szNewWorkspaceName);
                if (iErrorCode != 0)
                {
                    m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                    return iErrorCode;
                }
            }

            //変更をワークスペースリストに記録する
            iErrorCode = m_cWorkspaceMgr.RenameWorkSpace(szOldWorkspaceName, szNewWorkspaceName);

            // By this point the folder already has the new name; an error here returns with the
            // list still showing the old name.
            if (iErrorCode != 0)
            {
                m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
                return iErrorCode;
            }

            //ワークスペースリストを更新
            iErrorCode = m_cWorkspaceMgr.WriteWorkspaceXMLDB();
            // Releases the lock whatever the write result.
            m_cDupSupport.CloseDupFile(szWorkspacehomePath, "workspacelist.xmldup");
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペース名称を変更します。
        /// </summary>
        /// <param name="iWorkspaceID">ワークスペースID</param>
        /// <param name="szNewWorkspaceName">新しいワークスペース名</param>
        /// <returns></returns>
        public int RenameWorkspace(int iWorkspaceID, string szNewWorkspaceName)
        {
            // Resolves the ID to the current name and delegates, so every check of the name-based
            // overload applies.
            int iErrorCode = 0;
            string szOldWorkspaceName = string.Empty;

            iErrorCode = m_cWorkspaceMgr.LookupWorkspaceNameFromID(iWorkspaceID, ref szOldWorkspaceName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            iErrorCode = RenameWorkspace(szOldWorkspaceName, szNewWorkspaceName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


        /// <summary>
        /// ワークスペース情報を取得します。
        /// </summary>
        /// <param name="szWorkspaceName">ワークスペース名</param>
        /// <param name="rowWorkspace">ワークスペース情報</param>
        /// <returns></returns>
        public int GetWorkspaceInfo(string szWorkspaceName, ref DSWORKSPACE.D_WorkspaceRow rowWorkspace)
        {
            // Read-only, so no lock is taken. It requires an open home, applies the same character
            // checks as DeleteWorkspace, reloads the list, and fills rowWorkspace with the
            // matching entry.
            int iErrorCode = 0;

            if (!m_cWorkspacehomeMgr.IsOpen())
            {
                return ECError.E_WORKSPACEHOME_CLOSED;
            }

            //ワークスペース名に使用できない文字の確認        
            if (!ECStringSupport.CheckStringNGChars(szWorkspaceName, "/*?<>|:\\%'\""))
            {
                // A bad name gives the same ESDB2_WORKSPACENOTEXIST_ERR as in DeleteWorkspace.
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }
            if (!ECStringSupport.CheckStringEndNGChars(szWorkspaceName, " \u3000."))
            {
                return ECErrorDefine.ESDB2_WORKSPACENOTEXIST_ERR;
            }

            //ワークスペースリスト情報を読み込む
            iErrorCode = m_cWorkspaceMgr.ReadWorkspaceXMLDB();
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }
            iErrorCode = m_cWorkspaceMgr.GetWorkspaceInfo(szWorkspaceName, ref rowWorkspace);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;

        }


        /// <summary>
        /// ワークスペース情報を取得します。
        /// </summary>
        /// <param name="iWorkspaceID">ワークスペースID</param>
        /// <param name="rowWorkspace">ワークスペース情報</param>
        /// <returns></returns>
        public int GetWorkspaceInfo(int iWorkspaceID, ref DSWORKSPACE.D_WorkspaceRow rowWorkspace)
        {
            // Resolves the ID to a name and delegates to the name-based overload, which performs
            // the open-home check and reloads the list.
            int iErrorCode = 0;
            string szWorkspaceName = string.Empty;

            iErrorCode = m_cWorkspaceMgr.LookupWorkspaceNameFromID(iWorkspaceID, ref szWorkspaceName);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            iErrorCode = GetWorkspaceInfo(szWorkspaceName, ref rowWorkspace);
            if (iErrorCode != 0)
            {
                return iErrorCode;
            }

            return 0;
        }


    }
}
