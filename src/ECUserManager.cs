/*
 * Keeps the project's users and security levels in typed DataSets that are loaded from and saved
 * to user.xml and securitylevel.xml in the project folder. It also keeps a per-label copy of the
 * level table in a structured storage under the project temp directory. Read*XMLDB fills a dataset
 * through its own ECXMLDBSupport object, the Add, Set, Delete and Restore methods edit rows in
 * memory and mark that object updated, and Write*XMLDB saves. Lookups hide the Administrator user,
 * which is the row with ADMINISTRATOR_NAME and the hash of an empty password, and the level with
 * rank PROJECTDB2SECURITYLEVEL_RANK. Clean*ID renumbers IDs and sets a flag that the next write
 * acts on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ECCabUtil;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using StructuredUtil;

namespace NorviLia
{
    // ユーザ管理クラス
    public class ECUserManager
    {
        // 管理者名
        public static String ADMINISTRATOR_NAME = "Administrator";

        // 管理者セキュリティレベル名
        public static String ADMINISTRATORS_NAME = "Administrators";

        // 管理者（システム管理者）の権限ランク
        public static int ADMINISTRATORS_RANK = 1000;

        // ProjectDB2管理者予約セキュリティレベルの権限ランク
        public static int PROJECTDB2SECURITYLEVEL_RANK = 200000;

        // 最大登録件数
        public static int MAX_USERCOUNT = 1000;
        public static int MAX_SECURITYLEVELCOUNT = 1000;

        // 文字列最大長
        public static int MAX_SECURITYLEVEL_CHAR = 32;
        public static int MIN_SECURITYLEVEL_CHAR = 1;
        /// <summary>
        /// Ordinary user names are 1 to 32 characters and system names 33 to 64
        /// (MIN/MAX_CHARACTERLENGTH_FORSYSTEM), so the two ranges don't overlap. A 32-character
        /// name passes only CheckUserNameCharactors, and a 33-character name passes only
        /// CheckSystemUserNameCharactors.
        /// </summary>
        public static int MAX_USERNAME_CHAR = 32;
        public static int MIN_USERNAME_CHAR = 1;
        public static int MAX_PASSWORD_CHAR = 32;
        /// <summary>
        /// CheckPasswordCharactors passes 0 as the minimum length, so an empty password is in
        /// range. That is the password whose hash CreateAdministrator stores for the Administrator
        /// row.
        /// </summary>
        public static int MIN_PASSWORD_CHAR = 0;

        /// <summary>
        /// These are the length limits for the three D_SecurityKey columns, used by
        /// CheckKeyCodeCharactors, CheckKeyNameCharactors and CheckKeyDateCharactors. Every minimum
        /// is 0, so empty values are in range.
        /// </summary>
        public static int MAX_KEYCODE_CHAR = 64;
        public static int MIN_KEYCODE_CHAR = 0;
        public static int MAX_KEYNAME_CHAR = 1024;
        public static int MIN_KEYNAME_CHAR = 0;
        public static int MAX_KEYDATE_CHAR = 32;
        public static int MIN_KEYDATE_CHAR = 0;

        // 文字列NG文字列
        public static String SECURITYLEVELNAME_NGCHAR = "'";
        /// <summary>
        /// A single quote is the string delimiter in DataTable filter expressions, and names are
        /// matched through such filters, for example in LookupUserIDFromName and
        /// LookupSecuritylevelIDFromName.
        /// </summary>
        public static String USERNAME_NGCHAR = "'";
        /// <summary>
        /// This is the character set the user and level name checks hand to
        /// ECStringSupport.CheckStringEndNGChars. It holds an ASCII space and the ideographic space
        /// U+3000.
        /// </summary>
        public static String USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR = " \u3000";

        // 権限ランク最大値
        public static int MAX_SECURITYLEBELRANK = 65535;

        // 権限ランク最小値
        public static int MIN_SECURITYLEVELRANK = 0;

        // システムセキュリティレベルの権限ランク
        public static int SYSTEMSECURITYLEVEL_RANK = 100000;

        // システムセキュリティレベルの権限ランク
        public static int SYSTEMSECURITYLEVEL_1STGXD2RANK = 2000;

        // システムユーザ名
        public static String SYSTEMUSER_DNAVIZERO = "$_GXDeveloper2_DNaviZeroSystemUser_$";
        public static String SYSTEMUSER_COMPILER = "$_GXDeveloper2_EasysocketCompiler_$";

        // 文字列最大長
        public static int MAX_CHARACTERLENGTH_FORSYSTEM = 64;
        /// <summary>
        /// The range for system user and system level names starts one above the ordinary maximum
        /// of 32, which keeps system names out of the ordinary range.
        /// </summary>
        public static int MIN_CHARACTERLENGTH_FORSYSTEM = 33;

        // パスワード文字列最大長、最小長
        public static int MAX_PASSWORDLENGTH_FORSYSTEM = 64;
        /// <summary>
        /// System passwords are 33 to 64 characters. CheckSystemPasswordCharactors passes the same
        /// two extra arguments as the ordinary password check.
        /// </summary>
        public static int MIN_PASSWORDLENGTH_FORSYSTEM = 33;

        // ユーザテーブル定義
        // ユーザID
        public const String USERROW_ID = "iID";
        
        // ユーザ名
        public const String USERROW_NAME = "szName";
        
        // パスワード
        public const String USERROW_PASSWORD = "szPassword";

        // セキュリティレベルID
        public const String USERROW_SECURITYLEVEL = "iSecuritylevelID";

        // セキュリティレベルテーブル定義
        // ユーザID
        public const String SECURITYLEVELROW_ID = "iID";

        // ユーザ名
        public const String SECURITYLEVELROW_NAME = "szName";

        // データ記録権限
        public const String SECURITYLEVELROW_RANK = "iRank";

        // 管理権限
        public const String SECURITYLEVELROW_ADMINPERMISSION = "bAdminPermission";

        // セキュリティキーテーブル定義
        // セキュリティキーコード
        public const String SECURITYKEYROW_KEYCODE = "szKeyCode";

        // セキュリティキー名称
        public const String SECURITYKEYROW_KEYNAME = "szKeyName";

        // セキュリティキー日付
        public const String SECURITYKEYROW_KEYDATE = "szKeyDate";

        // 入力切り替え処理用定数定義
        public const int GETRECORDMODE_NOMAL = 1;
        /// <summary>
        /// Any mode other than GETRECORDMODE_NOMAL skips the hiding filter in
        /// GetUserListCoverSystemUser, GetSecuritylevelList and GetSecuritylevelListRelatedLabel,
        /// so Administrators-level users and the reserved-rank level are returned too. The Clean*ID
        /// methods pass this value so that every row is renumbered.
        /// </summary>
        public const int GETRECORDMODE_ALLDB2RECORD = 2;
        /// <summary>
        /// This has the same value as GETRECORDMODE_ALLDB2RECORD (2), so wherever a mode argument
        /// is expected it selects the unfiltered mode.
        /// </summary>
        public const int SCRAPFLAG_NO_SEARCH = GETRECORDMODE_ALLDB2RECORD;
        /// <summary>
        /// Both this constant and PROJECTPERMISSION_ADDUSER equal ECCommon.GXD2P_ADMINPERMISSION,
        /// so passing either to CheckProjectPermission tests the bAdminPermission column.
        /// </summary>
        public const int OPERATIONFLAG_PERMISSION = ECCommon.GXD2P_ADMINPERMISSION;      // CheckProjectPermissionの権限種別
        public const int PROJECTPERMISSION_ADDUSER = ECCommon.GXD2P_ADMINPERMISSION;
        public const String USER_XMLDUP = ECDefine.XMLDBDUPNAME_USER;                    // ロックファイル名
        public const String SECURITYLEVEL_XMLDUP = ECDefine.XMLDBDUPNAME_SECURITYLEVEL;

        // ProjectDB2クラス参照
        private ECProjectDatabaseManager m_cManager;

        // XMLデータベースのサポートクラス
        private ECXMLDBSupport m_cXMLDBSupportUser;
        /// <summary>
        /// Each dataset is paired with its own ECXMLDBSupport. Every call in this class uses a
        /// dataset only with its own support object, so marking the user table updated leaves the
        /// level and label-copy support objects alone.
        /// </summary>
        private ECXMLDBSupport m_cXMLDBSupportSecuritylevel;
        /// <summary>
        /// This support object is used only with m_dsStoredSecuritylevel and a temp-directory file
        /// named &lt;label ID&gt;_securitylevel.xml.
        /// </summary>
        private ECXMLDBSupport m_cXMLDBSupportStoredSecuritylevel;

        // ユーザ情報テーブル
        private DSUSER m_dsUser;

        // セキュリティレベルテーブル
        private DSSECURITYLEVEL m_dsSecuritylevel;

        // ラベル参照時セキュリティレベルテーブル
        private DSSECURITYLEVEL m_dsStoredSecuritylevel;

        // ユーザ管理クラスが持つ現在のユーザ情報（ユーザID）
        private int m_iCurrentUserID;
        /// <summary>
        /// Login sets these values and Logout resets them to 0; nothing else in this class writes
        /// them. Login stores the IDs without looking them up.
        /// </summary>
        private int m_iCurrentUserSecuritylevelID;

        // ユーザクリーン化フラグ
        public Boolean m_bCleanUserFlag;
        /// <summary>
        /// CleanUserID and CleanSecuritylevelID set these flags after renumbering IDs.
        /// WriteUserXMLDB and WriteSecuritylevelXMLDB read and clear them and then swap in an empty
        /// dataset. Initialize also clears both flags, so calling it between a clean and the write
        /// skips that swap.
        /// </summary>
        public Boolean m_bCleanSecuritylevelFlag;

        // ユーザ管理クラスのコンストラクタ
        public ECUserManager(ECProjectDatabaseManager cManager)
        {
            // The datasets are created with CaseSensitive = true so that string filters match
            // exactly; 'administrator' doesn't select the Administrator row. Write*XMLDB sets the
            // flag again on the datasets they recreate, and any other code that replaces a dataset
            // needs the same.
            m_cManager = cManager;
            m_dsUser = new DSUSER();
            m_dsUser.Clear();
            m_dsUser.CaseSensitive = true;
            m_dsSecuritylevel = new DSSECURITYLEVEL();
            m_dsSecuritylevel.Clear();
            m_dsSecuritylevel.CaseSensitive = true;

            // These are the same values that Logout resets to.
            m_iCurrentUserID = 0;
            m_iCurrentUserSecuritylevelID = 0;

            m_cXMLDBSupportUser = new ECXMLDBSupport();
            m_cXMLDBSupportSecuritylevel = new ECXMLDBSupport();

            m_bCleanUserFlag = false;
            m_bCleanSecuritylevelFlag = false;

            m_dsStoredSecuritylevel = new DSSECURITYLEVEL();
            m_dsStoredSecuritylevel.Clear();
            m_dsStoredSecuritylevel.CaseSensitive = true;

            m_cXMLDBSupportStoredSecuritylevel = new ECXMLDBSupport();
        }

        // [4-1] ユーザ管理情報初期化関数
        public void Initialize()
        {
            // 最終読み込み時刻を初期化する
            m_cXMLDBSupportUser.InitializeLastUpdateTime();
            // Unlike Logout, Initialize also resets the label copy's support object and dataset
            // and clears both clean flags. It leaves the current user and level IDs as they are.
            m_cXMLDBSupportSecuritylevel.InitializeLastUpdateTime();
            m_cXMLDBSupportStoredSecuritylevel.InitializeLastUpdateTime();

            // 読み込み失敗時に、更新されているとみなすフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();
            m_cXMLDBSupportStoredSecuritylevel.SetUpdatedDataSetFlag();

            // データセットをクリアする
            m_dsUser.Clear();
            m_dsSecuritylevel.Clear();
            m_dsStoredSecuritylevel.Clear();

            // メンバ変数のクリア
            m_bCleanUserFlag = false;
            m_bCleanSecuritylevelFlag = false;
        }

        // [4-2]ログイン情報設定関数
        // ユーザが「ログイン」した時に呼ばれる関数
        public void Login(int iUserID, int iSecuritylevelID)
        {
            // The IDs are stored as given, and GetCurrentUser and GetCurrentUserSecuritylevel
            // return them unchanged. No check is made that either ID exists.
            m_iCurrentUserID = iUserID;
            m_iCurrentUserSecuritylevelID = iSecuritylevelID;
        }

        // [4-3]ログオフ関数
        // ユーザが「ログオフ」した時に呼ばれる関数
        public void Logout()
        {
            // 現在保持しているデータセットをクリアする
            m_dsUser.Clear();
            // Only the user and level tables are cleared. m_dsStoredSecuritylevel and its support
            // object keep their state, and a pending clean flag stays set.
            m_dsSecuritylevel.Clear();

            // 各XML-DBの更新日時をリセットして、強制的に再読み込みを発生させるようにする
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            // ユーザ管理クラスが持つ現在のユーザ情報をクリアする
            m_iCurrentUserID = 0;
            m_iCurrentUserSecuritylevelID = 0;
        }

        // [4-4]ユーザID取得関数
        // 現在のユーザIDを戻す
        public void GetCurrentUser(ref int iUserID)
        {
            iUserID = m_iCurrentUserID;
        }

        // [4-5]ユーザリスト取得関数
        public int GetUserList(String szFindCondition, ref DSUSER.D_UserRow [] rowUser)
        {
            // Builds a single filter over the in-memory user rows in three parts: the caller's
            // condition, then an 'AND Not iSecuritylevelID = n' term for each level whose iRank
            // equals SYSTEMSECURITYLEVEL_RANK, then a term for the reserved Administrators level.
            // Only the level table is reread here, so m_dsUser must already have been loaded by
            // ReadUserXMLDB.
            int iRet = ECCommon.SUCCESS;

            // セキュリティレベル情報の読み込みを行う
            iRet = ReadSecuritylevelXMLDB();
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // ユーザ情報から1stGXD2ユーザを除外した、検索条件を作成する
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, SYSTEMSECURITYLEVEL_RANK));
            // For example, suppose levels 3 and 4 have rank 100000 and the Administrators level is
            // 1. With an empty condition the filter becomes ' Not iSecuritylevelID = 3 AND Not
            // iSecuritylevelID = 4 AND Not iSecuritylevelID = 1'. A caller's condition that uses
            // OR should be parenthesized, because these terms are attached with AND.
            if (0 != rowSecuritylevel.Length)
            {
                foreach (DSSECURITYLEVEL.D_SecuritylevelRow row in rowSecuritylevel)
                {
                    if (String.Empty == szFindCondition)
                    {
                        // 検索条件が入力されていない場合
                        szFindCondition = " Not iSecuritylevelID = " + row.iID.ToString();
                    }
                    else
                    {
                        // 指定条件が入力されている場合
                        szFindCondition = szFindCondition + " AND Not iSecuritylevelID = " + row.iID.ToString();
                    }
                }
            }

            // ユーザ情報から管理者を除外した、検索条件を作成する
            DSSECURITYLEVEL.D_SecuritylevelRow rowAdministratorsLevel = null;
            // This returns GXD2INVALIDSTATE unless exactly one level is named Administrators with
            // rank PROJECTDB2SECURITYLEVEL_RANK. In that case rowUser is left as it was passed in.
            iRet = GetProjectDB2AdministratorsLevelInfo(ref rowAdministratorsLevel);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }
            if (String.Empty == szFindCondition)
            {
                // 検索条件が入力されていない場合
                szFindCondition = " Not iSecuritylevelID = " + rowAdministratorsLevel.iID.ToString();
            }
            else
            {
                // 指定条件が入力されている場合
                szFindCondition = szFindCondition + " AND Not iSecuritylevelID = " + rowAdministratorsLevel.iID.ToString();
            }

            // ユーザ情報から条件に合致する行を抽出する
            rowUser = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(szFindCondition);
            return (ECCommon.SUCCESS);
        }

        // [4-5-c]ユーザリスト取得関数
        public int GetUserListCoverSystemUser(int iGetUserMode, String szFindCondition, ref DSUSER.D_UserRow[] rowUser)
        {
            // This differs from GetUserList in two ways. No XMLDB is reread, and only the
            // Administrators level is filtered out, and only in GETRECORDMODE_NOMAL. In any other
            // mode szFindCondition goes to Select unchanged, and an empty condition returns every
            // row not marked Deleted.
            int iRet;

            // 通常入力モードであると判定した場合
            if (GETRECORDMODE_NOMAL == iGetUserMode)
            {
                // Projectについて管理者レベル情報を取得する
                DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel = null;
                iRet = GetProjectDB2AdministratorsLevelInfo(ref rowSecuritylevel);
                if (iRet != ECCommon.SUCCESS)
                {
                    return (iRet);
                }

                // Administratorsセキュリティレベルのユーザ情報を除外するためにフィルターをかける
                if (String.Empty == szFindCondition)
                {
                    szFindCondition = "Not iSecuritylevelID = " + rowSecuritylevel.iID.ToString();
                }
                else
                {
                    szFindCondition = szFindCondition + " And Not iSecuritylevelID = " + rowSecuritylevel.iID.ToString();
                }
            }

            rowUser = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(szFindCondition);

            return (ECCommon.SUCCESS);
        }

        // [4-6]ユーザ情報取得関数
        public int GetUserInfo(String szFindCondition, ref DSUSER.D_UserRow rowUser)
        {
            // Runs the caller's filter over m_dsUser as already loaded. iRet is reused to hold the
            // match count, which the switch turns into a result.
            int iRet = ECCommon.SUCCESS;

            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(szFindCondition);
            iRet = dr.Length;

            // A count of 0 gives UNAUTHUSER. A count of 1 gives the row, unless it is the
            // Administrator, which is reported as UNAUTHUSER. A count of 2 with exactly one
            // Administrator returns the other row, for example when a name filter matches the
            // Administrator and another 'Administrator' row that has a password set. Two
            // Administrators give GXD2INVALIDSTATE. Two ordinary rows, or three or more rows, give
            // ESDB2_USERMULTIEXIST_ERR.
            switch (iRet)
            {
                case 0:
                    {
                        return (ECCommon.UNAUTHUSER);
                    }
                case 1:
                    {
                        // 管理者が選択された場合
                        if (true == CheckProjectDB2Administrator(dr[0]))
                        {
                            // 未認証ユーザ
                            return (ECCommon.UNAUTHUSER);
                        }

                        // rowUser is set only on a successful match; every error path leaves the
                        // caller's value as it was.
                        rowUser = dr[0];
                        break;
                    }

                // 該当する行が複数存在する場合
                case 2:
                    {
                        if (true == CheckProjectDB2Administrator(dr[0]) &&
                            true == CheckProjectDB2Administrator(dr[1]))
                        {
                            return (ECCommon.GXD2INVALIDSTATE);
                        }

                        if (false == CheckProjectDB2Administrator(dr[0]) &&
                            false == CheckProjectDB2Administrator(dr[1]))
                        {
                            return (ECErrorDefine.ESDB2_USERMULTIEXIST_ERR);
                        }

                        // Only one of these two tests can pass here, because the both-true and
                        // both-false cases have already returned.
                        if (false == CheckProjectDB2Administrator(dr[0]))
                        {
                            rowUser = dr[0];
                        }

                        if (false == CheckProjectDB2Administrator(dr[1]))
                        {
                            rowUser = dr[1];
                        }
                        break;
                    }
                default:
                    {
                        return (ECErrorDefine.ESDB2_USERMULTIEXIST_ERR);
                    }
            }

            return (ECCommon.SUCCESS);
        }

        // [4-7] ユーザ情報取得関数
        public int GetProjectDB2AdministratorInfo(ref DSUSER.D_UserRow rowUser)
        {
            // The Administrator is identified by name plus the stored hash of an empty password,
            // the same test CheckProjectDB2Administrator applies. A row named Administrator with
            // any other password is an ordinary user.
            String szPassword = String.Empty;

            // 管理者の情報を取得する
            GetPasswordHashValue(String.Empty, ref szPassword);

            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("szName", ADMINISTRATOR_NAME) + " AND "
                                                                              + ECDataSetSupport.GetSelectStr(USERROW_PASSWORD, szPassword));

            // 該当する行が複数存在するか、存在しない場合
            // 本来、ここには来ないので内部エラーとみなす
            if (1 != dr.Length)
            {
                return (ECCommon.GXD2INVALIDSTATE);
            }

            rowUser = dr[0];

            return (ECCommon.SUCCESS);
        }

        // [4-8] ユーザ名取得関数
        public int LookupUserNameFromID(int iUserID, ref String szUserName)
        {
            // Rereads user.xml first, then looks the user up by iID. A match that is the
            // Administrator is reported as UNAUTHUSER, the same as no match, so the
            // Administrator's name is never returned from here. Scrapped users are still found.
            int iRet = ECCommon.SUCCESS;

            iRet = ReadUserXMLDB();
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 検索条件を構成する
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("iID", iUserID));

            // 複数の行が検出された場合
            if (2 <= dr.Length)
            {
                return (ECErrorDefine.ESDB2_USERMULTIEXIST_ERR);
            }

            // 行が検出されなかった場合
            if (0 == dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            // 管理者か判定する
            if (true == CheckProjectDB2Administrator(dr[0]))
            {
                return (ECCommon.UNAUTHUSER);
            }

            // ユーザ名を取得する
            szUserName = dr[0].szName;

            return (ECCommon.SUCCESS);
        }

        // [4-9] ユーザID取得関数
        public int LookupUserIDFromName(String szUserName, ref int iUserID)
        {
            // Needs exactly one Administrator row. Its ID is fetched first and excluded from the
            // name filter, so looking up 'Administrator' finds only other rows with that name. If
            // there isn't exactly one Administrator, the GXD2INVALIDSTATE from
            // GetProjectDB2AdministratorInfo is returned before any name lookup. The name
            // comparison is case-sensitive.
            int iRet = ECCommon.SUCCESS;

            iRet = ReadUserXMLDB();
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            DSUSER.D_UserRow rowUser = null;
            iRet = GetProjectDB2AdministratorInfo(ref rowUser);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 検索条件を構成する
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("szName", szUserName) + " AND Not " + ECDataSetSupport.GetSelectStr("iID", rowUser.iID));

            // 複数の行が検出された場合
            if (2 <= dr.Length)
            {
                return (ECErrorDefine.ESDB2_USERMULTIEXIST_ERR);
            }

            // 行が検出されなかった場合
            if (0 == dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            iUserID = dr[0].iID;

            return (ECCommon.SUCCESS);
        }

        // [4-10] ユーザ名文字列判定関数
        // ユーザ名に使用できない文字列がないかチェックする
        public Boolean CheckUserNameCharactors(String szUserName)
        {
            // Both ECStringSupport checks must pass: first the trailing-blank set, then the 1–32
            // length range with the single quote as the forbidden character. The first failure
            // returns false without running the second check.
            if (ECStringSupport.CheckStringEndNGChars(szUserName, USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR) == false)
            {
                return (false);
            }

            return (ECStringSupport.CheckStringLengthNGChars(szUserName, MIN_USERNAME_CHAR, MAX_USERNAME_CHAR, USERNAME_NGCHAR));
        }


        // [4-10-c] ユーザ名文字列判定関数
        // ユーザ名に使用できない文字列がないかチェックする
        public Boolean CheckSystemUserNameCharactors(String szUserName)
        {
            // Runs the same two checks as CheckUserNameCharactors with only the length range
            // changed, to 33–64. CheckSystemSecuritylevelNameCharactors reuses this method.
            if (ECStringSupport.CheckStringEndNGChars(szUserName, USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR) == false)
            {
                return (false);
            }

            return (ECStringSupport.CheckStringLengthNGChars(szUserName, MIN_CHARACTERLENGTH_FORSYSTEM, MAX_CHARACTERLENGTH_FORSYSTEM, USERNAME_NGCHAR));
        }

        // [4-11] パスワード文字列判定関数
        // パスワードに使用できない文字列がないかチェックする
        public Boolean CheckPasswordCharactors(String szPassword)
        {
            // The length range is 0–32, so an empty password is accepted, which is the password
            // CreateAdministrator hashes for the Administrator.
            return (ECStringSupport.CheckStringLengthUnicode(szPassword, MIN_PASSWORD_CHAR, MAX_PASSWORD_CHAR, 32, 126));
        }

        // [4-11-c] パスワード文字列判定関数
        // パスワードに使用できない文字列がないかチェックする
        public Boolean CheckSystemPasswordCharactors(String szPassword)
        {
            // Makes the same call as CheckPasswordCharactors but with lengths 33–64, so no
            // password passes both checks.
            return (ECStringSupport.CheckStringLengthUnicode(szPassword, MIN_PASSWORDLENGTH_FORSYSTEM, MAX_PASSWORDLENGTH_FORSYSTEM, 32, 126));
        }
        
        // [4-12] ハッシュ値取得関数
        public int GetPasswordHashValue(String szPassword, ref String szPasswordHashValue)
        {
            // Hashes the UTF-16 little-endian bytes of the password (UnicodeEncoding's default)
            // with MD5 and returns the digest as Base64. The result is the form the user table
            // keeps in szPassword. AddUser and SetUser store their argument as given, so callers
            // pass this hash, as CreateAdministrator does.
            System.Text.UnicodeEncoding uEncode;
            Byte[] data;
            MD5 md5;
            Byte[] hash;

            try
            {
                // Unicodeバイト配列に変換する
                uEncode = new System.Text.UnicodeEncoding();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            // Each character becomes two bytes, so 'ab' is hashed as 4 bytes.
            data = uEncode.GetBytes(szPassword);

            // ハッシュ値を求める
            try
            {
                md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            // ComputeHash yields 16 bytes for MD5, so the Base64 text below is always 24
            // characters and ends in '=='.
            hash = md5.ComputeHash(data);

            // Base64形式の文字列に変換する
            szPasswordHashValue = System.Convert.ToBase64String(hash);

            return (ECCommon.SUCCESS);
        }

        // [4-13] 管理者作成関数
        public int CreateAdministrator()
        {
            // Restores the Administrator. It requires exactly one level with rank
            // PROJECTDB2SECURITYLEVEL_RANK, as CreateAdministrators creates. It then empties the
            // whole user dataset and adds a single Administrator row with the empty-password hash
            // at that level.
            int iRet = ECCommon.SUCCESS;

            iRet = ReadSecuritylevelXMLDB();
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK));

            if (1 != rowSecuritylevel.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // この処理は、管理者復元処理であり、ユーザテーブルを初期化する必要があるため削除する
            // ユーザ情報初期化を行う
            m_dsUser.Clear();
            // DataSet.Clear empties every table in m_dsUser, the D_SecurityKey rows included. The
            // removal reaches user.xml only when WriteUserXMLDB is called.
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

            // 管理者に対する初期設定ユーザ(Administrator)を作成する
            String szPassword = String.Empty;
            // If hashing fails here, the user table has already been cleared and stays empty.
            iRet = GetPasswordHashValue(String.Empty, ref szPassword);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 管理者レベルはここでは指定できない
            return (AddUser(ADMINISTRATOR_NAME, szPassword, rowSecuritylevel[0].iID));
        }

        // [4-14] ユーザ追加関数
        public int AddUser(String szUserName, String szPassword, int iSecuritylevelID)
        {
            // Builds a row from the arguments with bScrapFlag false, takes its ID from
            // ECDataSetSupport.GetID and appends it. No name, password or level checks happen
            // here, so callers run the Check*Charactors methods and hash the password first.
            // Duplicate names are accepted; LookupUserIDFromName and GetUserInfo later report them
            // as ESDB2_USERMULTIEXIST_ERR.
            int iRet;

            try
            {
                // 登録された値でユーザテーブルに行を作成して設定する
                DSUSER.D_UserRow row = m_dsUser.D_User.NewD_UserRow();
                row.szName = szUserName;
                row.szPassword = szPassword;
                row.bScrapFlag = false;
                row.iSecuritylevelID = iSecuritylevelID;

                // ユーザテーブルに行を追加する
                iRet = ECDataSetSupport.GetID(m_dsUser, "D_User");
                // Casting to uint turns any negative ID into a value above Int32.MaxValue. For
                // example, GetID returning -1 becomes 4294967295, which yields USERCOUNTOVER
                // before the row is added. Non-negative IDs pass unchanged.
                if ((uint)(iRet) > Int32.MaxValue)
                {
                    return (ECCommon.USERCOUNTOVER);
                }
                row.iID = iRet;

                m_dsUser.D_User.AddD_UserRow(row);

                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportUser.SetUpdatedDataSetFlag();


            }
            catch
            {
                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

                return (ECCommon.ADDUSERFAILED);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-15] ユーザ更新関数
        public int SetUser(int iUserID, String szPassword, int iSecuritylevelID)
        {
            // アクセス対象のユーザを取り出す
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("iID", iUserID));
            // Exactly one row must have the ID; zero or several give UNAUTHUSER. The password is
            // stored as given, so pass a hash from GetPasswordHashValue. Giving the Administrator
            // row another password makes it an ordinary row for every Administrator test in this
            // class.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            // パスワードとセキュリティレベルを設定する
            dr[0].szPassword = szPassword;

            dr[0].iSecuritylevelID = iSecuritylevelID;

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-16] ユーザ削除関数
        public int DeleteUser(int iUserID)
        {
            // アクセス対象のユーザを取得する
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("iID", iUserID));
            // This is a soft delete: the row stays in the table with bScrapFlag set, so lookups by
            // ID still find it. CleanUserID removes it for good later if nothing refers to its ID.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            // 削除フラグをTrueにする
            dr[0].bScrapFlag = true;

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-17] ユーザ復元関数
        public int RestoreUser(int iUserID)
        {
            // アクセス対象のユーザを取得する
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("iID", iUserID));
            // Undoes DeleteUser by clearing bScrapFlag. It works only while the row still exists,
            // which means before CleanUserID has removed it.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            // 削除フラグをFalseにする
            dr[0].bScrapFlag = false;

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-18] ユーザXMLDB読込関数
        public int ReadUserXMLDB()
        {
            String szProjectFullPath = String.Empty;
            String szFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            // The file is user.xml in the folder GetProjectFullPath reports. ReadXMLDB's return
            // code is passed back unchanged.
            szFullPath = Path.Combine(szProjectFullPath, "user.xml");

            // 読み込み処理をXML-DBサポートクラスに任せる
            return (m_cXMLDBSupportUser.ReadXMLDB(szFullPath, m_dsUser));
        }

        // [4-19] ユーザXMLDB書込関数
        public int WriteUserXMLDB()
        {
            String szProjectFullPath = String.Empty;
            String szFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            szFullPath = Path.Combine(szProjectFullPath, "user.xml");

            // 書き込み処理をXML-DBサポートクラスに任せる
            int Ret;
            // Writes first, then handles the clean flag. After CleanUserID the dataset is replaced
            // by a new empty DSUSER with CaseSensitive set again and the flag cleared, so the next
            // ReadUserXMLDB loads the renumbered file. This happens even when the write fails. The
            // security-key flag is cleared in every case, and the write's own result is returned.
            Ret = m_cXMLDBSupportUser.WriteXMLDB(szFullPath, m_dsUser, true);
            // ユーザクリーン化実施した場合
            if (m_bCleanUserFlag)
            {
                // データセットを初期化する
                m_dsUser.Clear();
                m_dsUser = new DSUSER();
                m_dsUser.CaseSensitive = true;

                // ユーザクリーン化フラグを落とす
                m_bCleanUserFlag = false;

                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportUser.SetUpdatedDataSetFlag();
            }

            // セキュリティキー更新フラグを落とす
            m_cXMLDBSupportUser.SetUpdateSecurityKeyFlag(false);

            return Ret;
        }

        // [4-20] ユーザXMLDB削除関数
        public int DeleteUserXMLDB()
        {
            // Only user.xml in the project folder is deleted. The in-memory table and its support
            // object are untouched until Initialize or Logout clears them.
            String szProjectFullPath = String.Empty;
            int iRet = ECCommon.SUCCESS;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            ECDirectorySupport dirSupport;
            try
            {
                dirSupport = new ECDirectorySupport();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }

            // ファイル削除処理を行う
            iRet = dirSupport.DeleteFile(szProjectFullPath, "user.xml");
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-21] ユーザXMLDB存在判定関数
        public Boolean CheckUserXMLDBExist()
        {
            // If ECDirectorySupport can't be created, the result is false, the same as for a
            // missing file.
            String szProjectFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            ECDirectorySupport dirSupport;
            try
            {
                dirSupport = new ECDirectorySupport();
            }
            catch
            {
                return (false);
            }

            // ファイル存在判定を行い、結果を返す
            return (dirSupport.CheckFileExist(szProjectFullPath, "user.xml"));
        }

        // [4-22] ユーザIDクリーン関数
        public int CleanUserID()
        {
            // Compacts user IDs in four steps. Scrapped rows that no project data, history, stored
            // history or label record refers to are deleted. The remaining rows are renumbered
            // 1..n, the same old-to-new map is applied in those other managers, and
            // m_bCleanUserFlag is set for WriteUserXMLDB. It works on m_dsUser as loaded and
            // returns NORESTOREPOVER when there is nothing to do.
            int iRet = ECCommon.SUCCESS;
            int i = 0;

            // 削除フラグONのユーザリスト
            DSUSER.D_UserRow[] rowUser_TrueFlag = null;

            // 削除フラグOFFのユーザリスト
            DSUSER.D_UserRow[] rowUser_FalseFlag = null;

            String szAdministratorHashValue = String.Empty;
            Boolean bDeleteFlag = false;

            // 削除フラグONのユーザリストを取得する
            iRet = GetUserListCoverSystemUser(ECUserManager.GETRECORDMODE_ALLDB2RECORD, ECDataSetSupport.SCRAP_TRUE, ref (rowUser_TrueFlag));
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 取得したリスト数ループする
            for (i = 0; i < rowUser_TrueFlag.Length; i++)
            {
                // ユーザ名が管理者の場合
                if (ECUserManager.ADMINISTRATOR_NAME == rowUser_TrueFlag[i].szName)
                {
                    // パスワードのハッシュ値を取得する
                    iRet = GetPasswordHashValue(String.Empty, ref szAdministratorHashValue);
                    // A scrapped row named Administrator that holds the empty-password hash is
                    // always kept, even when nothing refers to it. The hash is recomputed for each
                    // such row.
                    if (iRet != ECCommon.SUCCESS)
                    {
                        return (iRet);
                    }

                    // データベースに格納されたパスワードと比較してが同じ場合
                    if (szAdministratorHashValue == rowUser_TrueFlag[i].szPassword)
                    {
                        // ユーザ情報を残しておくため、IDを削除しない
                        continue;
                    }
                }


                // ユーザIDが参照されていないかチェックする
                if (true == m_cManager.m_cProjectdataMgr.CheckProjectdataXMLLinkID("iCreaterID", rowUser_TrueFlag[i].iID)
                    || true == m_cManager.m_cHistoryMgr.CheckHistoryXMLLinkID("iEditor", rowUser_TrueFlag[i].iID)
                    || true == m_cManager.m_cHistoryMgr.CheckStoredHistoryXMLLinkID("iEditor", rowUser_TrueFlag[i].iID)
                    || true == m_cManager.m_cLabelMgr.CheckLabelXMLLinkID("iEditor", rowUser_TrueFlag[i].iID))
                {
                    // 使われているユーザの場合はスキップする
                    continue;
                }
                else
                {
                    // 使われてないユーザの場合は、IDを削除する
                    iRet = DeleteUserComplete(rowUser_TrueFlag[i].iID);
                    // The row is removed with DataRow.Delete, so the later Select no longer
                    // returns it. bDeleteFlag records that at least one row went.
                    if (iRet != ECCommon.SUCCESS)
                    {
                        return (iRet);
                    }

                    // IDを削除フラグをTrueにする
                    bDeleteFlag = true;
                }
            }

            // 削除フラグOFFのユーザリストを取得する
            iRet = GetUserListCoverSystemUser(ECUserManager.GETRECORDMODE_ALLDB2RECORD, String.Empty, ref (rowUser_FalseFlag));
            // An empty condition in ALLDB2RECORD mode returns every row that is left. That
            // includes active rows, scrapped rows kept because they are referenced, and the
            // Administrator, and all of them get new IDs.
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 取得したリスト数ループする
            if (0 == rowUser_FalseFlag.Length)
            {
                // If no rows are left at all, this ends with NORESTOREPOVER before any array is
                // built.
                return (ECCommon.NORESTOREPOVER);
            }
            // Each row of this [n,2] array pairs an old ID with its new one, which is the row's
            // position plus 1. For example, remaining IDs 2, 5 and 7 in Select order give {2,1},
            // {5,2} and {7,3}, and the rows' iID become 1, 2 and 3. The rows are changed in place
            // here, before the other managers are updated.
            int[,] iReplaceIDArray = new int[rowUser_FalseFlag.Length, 2];
            for (i = 0; i < rowUser_FalseFlag.Length; i++)
            {
                // 置き換えIDを作成する
                iReplaceIDArray[i, 0] = rowUser_FalseFlag[i].iID;
                iReplaceIDArray[i, 1] = i + 1;

                // IDを置換する
                rowUser_FalseFlag[i].iID = i + 1;
            }

            // 削除リストがなく、最もIDの大きいデータと入力個数が同じ場合はクリーン化不要
            if ((!bDeleteFlag)
                && (iReplaceIDArray[i - 1, 0] == iReplaceIDArray[i - 1, 1]))
            {
                // After the loop, i equals n, so [i-1] is the last pair. With nothing deleted and
                // the last old ID equal to n, for example IDs 1, 2, 3 giving {3,3}, the method
                // stops here. Only the last pair is compared, and the rows were already reassigned
                // in the loop above either way.
                return (ECCommon.NORESTOREPOVER);
            }

            // ProjectdataXMLのライン情報を入れ替える
            iRet = m_cManager.m_cProjectdataMgr.ReplaceProjectdataXMLLinkID("iCreaterID", iReplaceIDArray);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // HistoryXMLのライン情報を入れ替える
            iRet = m_cManager.m_cHistoryMgr.ReplaceHistoryXMLLinkID("iEditor", iReplaceIDArray);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // HistoryXMLのライン情報を入れ替える(更新時参照用)
            iRet = m_cManager.m_cHistoryMgr.ReplaceStoredHistoryXMLLinkID("iEditor", iReplaceIDArray);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }
            
            // LabelXMLのライン情報を入れ替える
            iRet = m_cManager.m_cLabelMgr.ReplaceLabelXMLLinkID("iEditor", iReplaceIDArray);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // ユーザクリーン化フラグを立てる
            m_bCleanUserFlag = true;

            return (ECCommon.SUCCESS);
        }

        // [4-23] ユーザIDを削除関数
        public int DeleteUserComplete(int iUserID)
        {
            // アクセス対象のユーザを取り出す
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr("iID", iUserID));
            // Exactly one row must match. DataRow.Delete removes a row added since the last
            // AcceptChanges outright and marks any other row Deleted. Either way DataTable.Select
            // stops returning it, and the file changes only when WriteUserXMLDB runs.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHUSER);
            }

            // ユーザ情報を削除する
            dr[0].Delete();


            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();


            return (ECCommon.SUCCESS);
        }

        // [4-24] ユーザリンクID判定関数
        public Boolean CheckUserXMLLinkID(String szFieldName, int iID)
        {
            // 指定されたカラム指定IDの行を検索する
            DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr(szFieldName, iID));
            // Returns true when any row, scrapped or not, holds iID in the named column.
            // CleanSecuritylevelID uses this with USERROW_SECURITYLEVEL to keep levels that are
            // still assigned to a user.
            if (0 != dr.Length)
            {
                return true;
            }

            return false;
        }

        // [4-25] ユーザリンクID入れ替え関数
        public int ReplaceUserXMLLinkID(String szFieldName, int[,] iID)
        {
            // iID.Length counts all elements of the [n,2] array, so dividing by 2 gives n pairs.
            // Pairs whose old and new IDs are equal are skipped. Pairs are applied in array order
            // to the current table, so a row already changed by one pair can match a later pair
            // whose old ID equals its new value.
            for (int i = 0; i < iID.Length / 2; i++)
            {
                // 置き換えIDが同じ場合は処理しない
                if (iID[i, 0] != iID[i, 1])
                {
                    // 指定されたカラム指定IDの行を全て取得する
                    DSUSER.D_UserRow[] dr = (DSUSER.D_UserRow[])m_dsUser.D_User.Select(ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));

                    for (int j = 0; j < dr.Length; j++)
                    {
                        // Only the USERROW_ID and USERROW_SECURITYLEVEL columns can be rewritten,
                        // and they must stay const to serve as case labels. Any other field name
                        // returns ARGERR on the first matching row, after earlier pairs have
                        // already been applied and before the updated flag is set.
                        switch (szFieldName)
                        {
                            // リンクID列
                            case USERROW_ID:
                                {
                                    dr[j].iID = iID[i, 1];
                                    break;
                                }

                            // リンクID列
                            case USERROW_SECURITYLEVEL:
                                {
                                    dr[j].iSecuritylevelID = iID[i, 1];
                                    break;
                                }
                            default:
                                {
                                    return (ECCommon.ARGERR);
                                }
                        }
                    }
                }
            }

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-12-c] ハッシュ値取得関数
        public int GetPasswordSHA256Value(String szPassword, ref String szPasswordSHA256Value)
        {
            // Hashes the ASCII bytes of the password with SHA-256 and returns the 32-byte digest
            // as 44 Base64 characters. Nothing else in this class calls this method; stored user
            // passwords use GetPasswordHashValue.
            System.Text.ASCIIEncoding aEncode;
            Byte[] data;
            SHA256 Sha256;
            Byte[] hash;

            try
            {
                // ASCIIバイト配列に変換する
                aEncode = new System.Text.ASCIIEncoding();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            // ASCIIEncoding writes each character outside 0–127 as the byte for '?', and every
            // character is one byte, so 'ab' is hashed as 2 bytes.
            data = aEncode.GetBytes(szPassword);

            // ハッシュ値を求める
            try
            {
                Sha256 = new SHA256Managed();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            hash = Sha256.ComputeHash(data);

            // Base64形式の文字列に変換する
            szPasswordSHA256Value = System.Convert.ToBase64String(hash);

            return (ECCommon.SUCCESS);
        }

        // [4-2x]管理者判定メソッド
        // 入力されたユーザ情報（ユーザIDはチェックしない）がProjectdata管理者かどうかを判定する
        public Boolean CheckProjectDB2Administrator(DSUSER.D_UserRow rowUser)
        {
            // Both tests are needed: szName must equal ADMINISTRATOR_NAME exactly, and szPassword
            // must equal the hash of an empty password. If the hashing fails the method returns
            // false, so the row then counts as ordinary.
            int iRet = ECCommon.SUCCESS;
            String szPassword = String.Empty;

            if (ADMINISTRATOR_NAME != rowUser.szName)
            {
                return (false);
            }

            iRet = GetPasswordHashValue(String.Empty, ref szPassword);
            if (iRet != ECCommon.SUCCESS)
            {
                return (false);
            }

            if (szPassword != rowUser.szPassword)
            {
                return (false);
            }

            return (true);
        }

        // [4-2x]現在のセキュリティレベルID取得関数
        public void GetCurrentUserSecuritylevel(ref int iSecuritylevelID)
        {
            iSecuritylevelID = m_iCurrentUserSecuritylevelID;
            return;
        }

        // [4-2x]セキュリティレベルリスト取得関数（メインプログラムは、この関数を使って取得する）
        public int GetSecuritylevelList(int iGetSecuritylevelMode, String szFindCondition, ref DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel)
        {
            // 通常入力モードであると判定した場合
            if (GETRECORDMODE_NOMAL == iGetSecuritylevelMode)
            {
                // Administratorsセキュリティレベルのユーザ情報を除外するためにフィルターをかける
                if (String.Empty == szFindCondition)
                {
                    // Normal mode hides the reserved Administrators level by rank rather than by
                    // ID; with an empty condition the filter is 'Not iRank = 200000'. Other modes
                    // pass the condition to Select unchanged, and an empty condition returns every
                    // remaining row.
                    szFindCondition = "Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
                else
                {
                    szFindCondition = szFindCondition + " And Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
            }

            rowSecuritylevel = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(szFindCondition);

            return (ECCommon.SUCCESS);
        }

        // [4-2x]ソート可能なセキュリティレベルリスト取得関数（メインプログラムは、この関数を使って取得する）
        public int GetSecuritylevelList(int iGetSecuritylevelMode, String szFindCondition, String szSortCondition, ref DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel)
        {
            // 通常入力モードであると判定した場合
            if (GETRECORDMODE_NOMAL == iGetSecuritylevelMode)
            {
                // Administratorsセキュリティレベルのユーザ情報を除外するためにフィルターをかける
                if (String.Empty == szFindCondition)
                {
                    szFindCondition = "Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
                else
                {
                    szFindCondition = szFindCondition + " And Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
            }

            // szSortCondition is a DataTable sort string such as 'iRank ASC'. The filtering is the
            // same as in the overload without it.
            rowSecuritylevel = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(szFindCondition, szSortCondition);

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル情報取得関数
        public int GetSecuritylevelInfo(String szFindCondition, ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // Unlike GetSecuritylevelList, this method excludes the reserved-rank level on every
            // call. A caller's condition is kept in front and joined with AND. An empty condition
            // leaves only the 'Not' rank term.
            String szFindCondition_Target = String.Empty;

            // システムセキュリティレベルを除外するフィルタをかける
            if (String.Empty != szFindCondition)
            {
                szFindCondition_Target = szFindCondition + " AND ";
            }
            szFindCondition_Target = szFindCondition_Target + "Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK);

            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(szFindCondition_Target);

            // 該当する行が存在しない場合
            if (0 == dr.Length)
            {
                // 該当セキュリティレベルなし
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // 該当する行が複数存在する場合
            if (2 <= dr.Length)
            {
                return (ECCommon.AUTHSECURITYLEVELOVER);
            }

            // rowSecuritylevel changes only on this path. With zero matches (UNAUTHSECURITYLEVEL)
            // or several (AUTHSECURITYLEVELOVER) it keeps the caller's value.
            rowSecuritylevel = dr[0];

            return (ECCommon.SUCCESS);
        }

        // [4-2x]プロジェクト管理者権限セキュリティレベル情報取得関数
        public int GetProjectAdministratorsLevelInfo(ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // 該当行を検索する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select("Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, SYSTEMSECURITYLEVEL_RANK) + " AND "
                                                                                                                        + "Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK) + " AND "
                                                                                                                        + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_ADMINPERMISSION, true));

            // Looks for the single level that has bAdminPermission set and a rank that is neither
            // SYSTEMSECURITYLEVEL_RANK nor PROJECTDB2SECURITYLEVEL_RANK. None or several give
            // GXD2INVALIDSTATE. Both nearest-rank lookups fail with that code unless exactly one
            // such level exists.
            if (1 != dr.Length)
            {
                return (ECCommon.GXD2INVALIDSTATE);
            }

            rowSecuritylevel = dr[0];

            return (ECCommon.SUCCESS);
        }

        // [4-2x]ProjectDB2管理者予約セキュリティレベル情報取得関数
        public int GetProjectDB2AdministratorsLevelInfo(ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // 該当行を検索する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("szName", ADMINISTRATORS_NAME) + " AND "
                                                                                                                        + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK));

            // The reserved level must match both the name 'Administrators' and rank
            // PROJECTDB2SECURITYLEVEL_RANK; a level with only one of the two doesn't count.
            // Anything other than one match is GXD2INVALIDSTATE.
            if (1 != dr.Length)
            {
                return (ECCommon.GXD2INVALIDSTATE);
            }

            rowSecuritylevel = dr[0];

            return (ECCommon.SUCCESS);
        }


        // [4-2x]セキュリティレベル名取得関数
        public int LookupSecuritylevelNameFromID(int iSecuritylevelID, ref String szSecuritylevelName)
        {
            int iRet = ECCommon.SUCCESS;

            // Rereads securitylevel.xml, then finds the level by ID with the reserved-rank level
            // excluded. Asking for that level's ID therefore gives UNAUTHSECURITYLEVEL instead of
            // its name. Scrapped levels are still found.
            iRet = ReadSecuritylevelXMLDB();
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 検索条件を構成する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID) + " AND "
                                                                                                                                   + "Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK));

            // 複数の行が検出された場合
            if (2 <= dr.Length)
            {
                return (ECCommon.AUTHSECURITYLEVELOVER);
            }

            // 行が検出されなかった場合
            if (0 == dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // セキュリティレベル名を取得する
            szSecuritylevelName = dr[0].szName;

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベルID取得関数
        public int LookupSecuritylevelIDFromName(Boolean bReadXMLDBMode, String szSecuritylevelName, ref int iSecuritylevelID)
        {
            // When bReadXMLDBMode is false, the reread is skipped and the search runs over the
            // level rows already in memory. The name match is case-sensitive and excludes the
            // reserved level, so 'Administrators' resolves only if another level with a different
            // rank uses that name.
            int iRet = ECCommon.SUCCESS;

            // XMLDB再読み込みをする場合は読み込み処理を行う
            if (true == bReadXMLDBMode)
            {
                // セキュリティレベル情報の読み込みを行う
                iRet = ReadSecuritylevelXMLDB();
                if (iRet != ECCommon.SUCCESS)
                {
                    return (iRet);
                }
            }

            // 検索条件を構成する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("szName", szSecuritylevelName) + " AND Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK));

            // 複数の行が検出された場合
            if (2 <= dr.Length)
            {
                return (ECCommon.AUTHSECURITYLEVELOVER);
            }

            // 行が検出されなかった場合
            if (0 == dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            iSecuritylevelID = dr[0].iID;

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル名判定関数
        // セキュリティレベル名に使用できない文字列がないかチェックする
        public Boolean CheckSecuritylevelNameCharactors(String szSecuritylevelName)
        {
            // Follows the same pattern as CheckUserNameCharactors: a trailing-blank check, then
            // length 1–32 with the single quote forbidden.
            if (ECStringSupport.CheckStringEndNGChars(szSecuritylevelName, USERNAMEEND_SECURITYLEVELNAMEEND_NGCHAR) == false)
            {
                return (false);
            }

            return (ECStringSupport.CheckStringLengthNGChars(szSecuritylevelName, MIN_SECURITYLEVEL_CHAR, MAX_SECURITYLEVEL_CHAR, SECURITYLEVELNAME_NGCHAR));
        }

        // [4-2x-c]セキュリティレベル名判定関数
        // セキュリティレベル名に使用できない文字列がないかチェックする
        public Boolean CheckSystemSecuritylevelNameCharactors(String szSystemSecuritylevelName)
        {
            // System level names follow the system user name rules exactly, with lengths 33–64.
            return CheckSystemUserNameCharactors(szSystemSecuritylevelName);
        }


        // [4-2x]権限ランク統合権限判定確認メソッド
        // 指定されたセキュリティレベルが該当権限を持っているかチェックする
        public Boolean CheckProjectPermission(int iSecuritylevelID, int iPermissionKind)
        {
            // セキュリティレベル情報を読み込む
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID));

            // Only the ID is matched, so scrapped levels and the reserved level are checked like
            // any other. An unknown or duplicated ID gives false, as does any permission kind
            // other than GXD2P_CRSERVER and GXD2P_ADMINPERMISSION.
            if (1 != dr.Length)
            {
                return (false);
            }


            switch (iPermissionKind)
            {
                case ECCommon.GXD2P_CRSERVER:
                    {
                        // A DBNull column counts as no permission; the null test runs first, so
                        // the typed getter isn't reached for an empty value.
                        return (!dr[0].IsbCreateProjectdataPermissionNull() && dr[0].bCreateProjectdataPermission);
                    }
                case ECCommon.GXD2P_ADMINPERMISSION:
                    {
                        return (!dr[0].IsbAdminPermissionNull() && dr[0].bAdminPermission);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }

        // [4-2x] ユーザ管理権限判定確認関数
        // 指定されたログイン中のセキュリティレベルが対象のセキュリティレベルのユーザを変更可能かチェックする
        // 権限なし：false、権限あり：true
        public Boolean CheckUserManagementPermission(int iLoginUserSecuritylevelID, int iTargetSecuritylevelID)
        {
            // ログイン中のセキュリティレベルを読み込む
            DSSECURITYLEVEL.D_SecuritylevelRow[] drLogin = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iLoginUserSecuritylevelID));

            // Both levels must exist exactly once, or the answer is false. A login level with
            // admin permission may manage any level, including its own. Otherwise the login rank
            // must be strictly higher: ranks 50 and 30 give true, while 30 and 30 give false.
            if (1 != drLogin.Length)
            {
                return (false);
            }

            // 対象セキュリティレベルを読み込む
            DSSECURITYLEVEL.D_SecuritylevelRow[] drTraget = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iTargetSecuritylevelID));

            if (1 != drTraget.Length)
            {
                return (false);
            }

            // ログイン中のセキュリティレベルが管理者の場合
            if (CheckProjectPermission(iLoginUserSecuritylevelID, ECCommon.GXD2P_ADMINPERMISSION))
            {
                return (true);
            }

            // ログイン中のセキュリティレベルのランクが対象セキュリティレベルのランクより高い場合（普通はあり得ないが、管理者権限が設定されていない場合でも判定可能とする）
            if (drLogin[0].iRank > drTraget[0].iRank)
            {
                return (true);
            }

            return (false);
        }

        // [4-2x]管理者作成関数
        public int CreateAdministrators()
        {
            int iRet = ECCommon.SUCCESS;

            // Empties the whole level table, then adds the reserved Administrators level. After
            // this has run, CreateAdministrator finds the one level of rank
            // PROJECTDB2SECURITYLEVEL_RANK it requires.
            m_dsSecuritylevel.Clear();
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            // 編集用データセット
            DSSECURITYLEVEL dsSecuritylevel;
            // The template row comes from a separate DSSECURITYLEVEL and is never added to it.
            // AddSecuritylevel copies its values into a new row of m_dsSecuritylevel.
            dsSecuritylevel = new DSSECURITYLEVEL();

            // 管理者に対する初期設定ユーザ(Administrators)を作成する
            // 行を入れる箱を用意する
            DSSECURITYLEVEL.D_SecuritylevelRow row = dsSecuritylevel.D_Securitylevel.NewD_SecuritylevelRow();

            // 初期セキュリティレベルはここでだけ指定できる、ランク(=PROJECTDB2SECURITYLEVEL_RANK)が予約語である
            row.szName = ADMINISTRATORS_NAME;
            row.bTargetDataWrite = true;
            row.bTargetDataRead = true;
            row.bScrapFlag = false;
            row.bUserManagement = true;
            row.bProjectOperation = true;
            row.bAdminPermission = true;
            row.iRank = PROJECTDB2SECURITYLEVEL_RANK;

            // 管理者（プロジェクトデータベースの管理者）のフラグのみ初期値は取得状態にする
            row.bCreateProjectdataPermission = true;

            // 管理者は操作履歴を製作しないので操作個数を0個とし、bit列も空白とする
            row.iOperationCount = 0;
            // These two columns are set explicitly because AddSecuritylevel copies them only when
            // they aren't DBNull.
            row.szOperationRight = String.Empty;

            iRet = AddSecuritylevel(row);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル追加関数
        public int AddSecuritylevel(DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // Copies szName, bAdminPermission and iRank, which must be non-null: reading a DBNull
            // typed column throws StrongTypingException, which is caught below as
            // ADDSECURITYLEVELFAILED. The four access flags are set to true whatever the template
            // holds. The three optional columns are copied only when they are set.
            int iRet;

            try
            {
                // 登録された値でセキュリティレベルテーブルに行を作成して設定する
                DSSECURITYLEVEL.D_SecuritylevelRow row = m_dsSecuritylevel.D_Securitylevel.NewD_SecuritylevelRow();

                row.szName = rowSecuritylevel.szName;
                row.bScrapFlag = false;
                row.bAdminPermission = rowSecuritylevel.bAdminPermission;
                row.iRank = rowSecuritylevel.iRank;

                // 追加設定ではアクセス権関係フラグは全てTrueに設定する
                row.bTargetDataWrite = true;
                row.bTargetDataRead = true;
                row.bUserManagement = true;
                row.bProjectOperation = true;

                // NULLチェックを行い、NULLでなければ引数の値で設定する
                if (false == rowSecuritylevel.IsbCreateProjectdataPermissionNull())
                {
                    row.bCreateProjectdataPermission = rowSecuritylevel.bCreateProjectdataPermission;
                }

                // NULLチェックを行い、NULLでなければ引数の値で設定する
                if (false == rowSecuritylevel.IsiOperationCountNull())
                {
                    row.iOperationCount = rowSecuritylevel.iOperationCount;
                }

                // NULLチェックを行い、NULLでなければ引数の値で設定する
                if (false == rowSecuritylevel.IsszOperationRightNull())
                {
                    row.szOperationRight = rowSecuritylevel.szOperationRight;
                }

                // テーブルに行を追加する
                iRet = ECDataSetSupport.GetID(m_dsSecuritylevel, "D_Securitylevel");
                // Uses the same negative-ID test as AddUser: -1 from GetID becomes 4294967295 as a
                // uint and returns ESDB2_RECORDIDMAXOVER_ERR without adding the row.
                if ((uint)(iRet) > Int32.MaxValue)
                {
                    return (ECErrorDefine.ESDB2_RECORDIDMAXOVER_ERR);
                }
                row.iID = iRet;

                m_dsSecuritylevel.D_Securitylevel.AddD_SecuritylevelRow(row);

                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();
            }
            catch
            {
                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

                // 万が一カラムがNULLになっていた場合
                return (ECCommon.ADDSECURITYLEVELFAILED);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル更新関数
        public int SetSecuritylevel(DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // アクセス対象のセキュリティレベルを取得する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", rowSecuritylevel.iID));

            // This is a partial update. The target is found by the template's iID, and every other
            // column is copied only when the template holds a value, so a template with just
            // bScrapFlag set changes nothing else. szName is never copied.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            // tureが設定されているものは、取得権限ありで設定
            if (false == rowSecuritylevel.IsbTargetDataWriteNull())
            {
                dr[0].bTargetDataWrite = rowSecuritylevel.bTargetDataWrite;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsbTargetDataReadNull())
            {
                dr[0].bTargetDataRead = rowSecuritylevel.bTargetDataRead;
            }

            if (false == rowSecuritylevel.IsbScrapFlagNull())
            {
                dr[0].bScrapFlag = rowSecuritylevel.bScrapFlag;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsbUserManagementNull())
            {
                dr[0].bUserManagement = rowSecuritylevel.bUserManagement;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsbProjectOperationNull())
            {
                dr[0].bProjectOperation = rowSecuritylevel.bProjectOperation;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsbAdminPermissionNull())
            {
                dr[0].bAdminPermission = rowSecuritylevel.bAdminPermission;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsiRankNull())
            {
                dr[0].iRank = rowSecuritylevel.iRank;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsbCreateProjectdataPermissionNull())
            {
                dr[0].bCreateProjectdataPermission = rowSecuritylevel.bCreateProjectdataPermission;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsiOperationCountNull())
            {
                dr[0].iOperationCount = rowSecuritylevel.iOperationCount;
            }

            // NULLチェックを行い、NULL列でなければ引数の値で設定する
            if (false == rowSecuritylevel.IsszOperationRightNull())
            {
                dr[0].szOperationRight = rowSecuritylevel.szOperationRight;
            }

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル削除関数
        public int DeleteSecuritylevel(int iSecuritylevelID)
        {
            // アクセス対象のセキュリティレベルを取得する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID));

            // This is a soft delete through bScrapFlag. Users assigned to the level keep their
            // iSecuritylevelID, and CleanSecuritylevelID removes the row only once no user refers
            // to it.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // 削除フラグをTrueにする
            dr[0].bScrapFlag = true;

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベル復元関数
        public int RestoreSecuritylevel(int iSecuritylevelID)
        {
            // アクセス対象のセキュリティレベルを取得する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID));

            // Clears bScrapFlag, which is possible only while the row still exists.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // 削除フラグをFalseにする
            dr[0].bScrapFlag = false;

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベルXMLDB読込関数
        public int ReadSecuritylevelXMLDB()
        {
            String szProjectFullPath = String.Empty;
            String szFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            // Most lookups here read m_dsSecuritylevel without calling this method. So it has to
            // run first after Initialize, after Logout, or after a clean followed by a write,
            // since each of these leaves the table empty.
            szFullPath = Path.Combine(szProjectFullPath, "securitylevel.xml");

            // 読み込み処理をXML-DBサポートクラスに任せる
            return (m_cXMLDBSupportSecuritylevel.ReadXMLDB(szFullPath, m_dsSecuritylevel));
        }

        // [4-2x]セキュリティレベルXMLDB書込関数
        public int WriteSecuritylevelXMLDB()
        {
            String szProjectFullPath = String.Empty;
            String szFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            szFullPath = Path.Combine(szProjectFullPath, "securitylevel.xml");

            // 書き込み処理をXML-DBサポートクラスに任せる
            int Ret;
            // Mirrors WriteUserXMLDB: after CleanSecuritylevelID the dataset is replaced with an
            // empty one with CaseSensitive reset, whether or not the write succeeded. No
            // security-key flag is involved on this side.
            Ret = m_cXMLDBSupportSecuritylevel.WriteXMLDB(szFullPath, m_dsSecuritylevel, true);
            // セキュリティレベルクリーン化実施した場合
            if (m_bCleanSecuritylevelFlag)
            {
                // データセットを初期化する
                m_dsSecuritylevel.Clear();
                m_dsSecuritylevel = new DSSECURITYLEVEL();
                m_dsSecuritylevel.CaseSensitive = true;

                // セキュリティレベルクリーン化フラグを落とす
                m_bCleanSecuritylevelFlag = false;

                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();
            }

            return Ret;
        }

        // [4-2x]セキュリティレベルXMLDB削除関数
        public int DeleteSecuritylevelXMLDB()
        {
            // Only securitylevel.xml in the project folder is removed. Per-label copies in the
            // structured storage are handled by DeleteStoredSecuritylevelXMLDB.
            String szProjectFullPath = String.Empty;
            int iRet = ECCommon.SUCCESS;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            ECDirectorySupport dirSupport;
            try
            {
                dirSupport = new ECDirectorySupport();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }

            // ファイル削除処理を行う
            iRet = dirSupport.DeleteFile(szProjectFullPath, "securitylevel.xml");
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベルXMLDB存在判定関数
        public Boolean CheckSecuritylevelXMLDBExist()
        {
            // As with CheckUserXMLDBExist, a helper that can't be created reads as a missing file.
            String szProjectFullPath = String.Empty;

            // プロジェクトのパスを取得する
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);

            ECDirectorySupport dirSupport;
            try
            {
                dirSupport = new ECDirectorySupport();
            }
            catch
            {
                return (false);
            }

            // ファイル存在判定を行い、結果を返す
            return (dirSupport.CheckFileExist(szProjectFullPath, "securitylevel.xml"));
        }


        // [4-2x]指定ランクに一番近いランク情報取得関数
        public int GetSecuritylevelInfoForUpperRankNearestTarget(int iRank, ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // Finds the level ranked closest above iRank among the rows that pass
            // ECDataSetSupport.SCRAP_FALSE_AND: it sorts by rank ascending and takes the first.
            // The two reserved ranks and the project admin level's rank are rejected as input with
            // ESDB2_SECURITYLEVELRANKOVER_ERR. Example: with ranks 10, 40 and 70, iRank 40 gives
            // the rank-70 row. A reserved-rank level can itself be the result when nothing lower
            // lies above iRank.
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel_Array = null;
            int iRet = ECCommon.SUCCESS;

            // ProjectDB2管理者セキュリティレベル、システムセキュリティレベルの場合
            if (PROJECTDB2SECURITYLEVEL_RANK == iRank ||
                SYSTEMSECURITYLEVEL_RANK == iRank)
            {
                return (ECErrorDefine.ESDB2_SECURITYLEVELRANKOVER_ERR);
            }

            // Administrator権限セキュリティレベルと同じランクの場合
            DSSECURITYLEVEL.D_SecuritylevelRow prowSecuritylevel_Admin = null;
            // Requires exactly one project admin level. Otherwise its GXD2INVALIDSTATE is returned
            // before the rank search.
            iRet = GetProjectAdministratorsLevelInfo(ref prowSecuritylevel_Admin);
             if (iRet != ECCommon.SUCCESS)
             {
                 // 管理者権限セキュリティレベルが1つに定まらない場合はエラーを返す
                return (iRet);
             }
            if (prowSecuritylevel_Admin.iRank == iRank)
            {
                return (ECErrorDefine.ESDB2_SECURITYLEVELRANKOVER_ERR);
            }

            // ランクのフィルタ作成
            String szFilter = "iRank > " + iRank.ToString();
            String szSort = "iRank ASC";

            rowSecuritylevel_Array = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(szFilter + ECDataSetSupport.SCRAP_FALSE_AND, szSort);

            // 配列の個数を確認する
            if (rowSecuritylevel_Array.Length < 1)
            {
                // 該当セキュリティレベルなし
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            rowSecuritylevel = rowSecuritylevel_Array[0];

            return (ECCommon.SUCCESS);
        }

        // [4-2x]指定ランクに一番近いランク情報取得関数
        public int GetSecuritylevelInfoForLowerRankNearestTarget(int iRank, ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // Mirrors the upper search: it takes rows ranked strictly below iRank, sorts them
            // descending and takes the first. Ranks 10, 40 and 70 with iRank 40 give the rank-10
            // row. An empty result returns NOTEXIST_SECURITYLEVEL, which is a different code from
            // the upper search's UNAUTHSECURITYLEVEL.
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel_Array = null;
            int iRet = ECCommon.SUCCESS;

            // ProjectDB2管理者セキュリティレベル、システムセキュリティレベルの場合
            if (PROJECTDB2SECURITYLEVEL_RANK == iRank ||
                SYSTEMSECURITYLEVEL_RANK == iRank)
            {
                return (ECErrorDefine.ESDB2_SECURITYLEVELRANKOVER_ERR);
            }

            // Administrator権限セキュリティレベルと同じランクの場合
            DSSECURITYLEVEL.D_SecuritylevelRow prowSecuritylevel_Admin = null;
            iRet = GetProjectAdministratorsLevelInfo(ref prowSecuritylevel_Admin);
            if (iRet != ECCommon.SUCCESS)
            {
                // 管理者権限セキュリティレベルが1つに定まらない場合はエラーを返す
                return (iRet);
            }
            if (prowSecuritylevel_Admin.iRank == iRank)
            {
                return (ECErrorDefine.ESDB2_SECURITYLEVELRANKOVER_ERR);
            }

            // ランクのフィルタ作成
            String szFilter = "iRank < " + iRank.ToString();
            String szSort = "iRank DESC";

            rowSecuritylevel_Array = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(szFilter + ECDataSetSupport.SCRAP_FALSE_AND, szSort);

            // 配列の個数を確認する
            if (rowSecuritylevel_Array.Length == 0)
            {
                // 該当セキュリティレベルなし
                return (ECCommon.NOTEXIST_SECURITYLEVEL);
            }

            rowSecuritylevel = rowSecuritylevel_Array[0];

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティ権限の整合性チェック
        public Boolean CheckSettingPermission(Boolean bSettingPermission, Boolean bUpperRankPermission, Boolean bUnderRankPermission)
        {
            // 上位権限がない場合、対象自身に権限はありえない
            if (true == bSettingPermission &&
                false == bUpperRankPermission)
            {
                    // Returns false in two cases only: bSettingPermission is on while
                    // bUpperRankPermission is off, or bSettingPermission is off while
                    // bUnderRankPermission is on. Examples: (true, true, false) gives true, (true,
                    // false, true) gives false and (false, true, true) gives false.
                    return (false);
            }

            // 対象自身に権限がない場合、下位権限がありえない
            if (false == bSettingPermission)
            {
                if (true == bUnderRankPermission)
                    {
                    return (false);
                }
            }

            return (true);
        }

        // [4-2x]セキュリティ権限の整合性チェック
        public Boolean CheckSettingPermission(Boolean bSettingPermission, Boolean bUpperRankPermission)
        {
            // 上位権限がFALSEの場合は対象自身のフラグは無条件にFALSEとする
            if (true == bSettingPermission &&
                false == bUpperRankPermission)
            {
                // Applies only the first rule of the three-argument overload: (true, false) gives
                // false, and every other pair gives true.
                return (false);
            }

            return (true);
        }

        // [4-2x]セキュリティレベルIDクリーン関数
        public int CleanSecuritylevelID()
        {
            // Compacts level IDs the same way CleanUserID compacts user IDs. Scrapped levels that
            // no user row refers to are deleted, the remaining levels are renumbered 1..n, and the
            // map is applied to the users' iSecuritylevelID and to project data protection
            // records. Only m_dsUser as loaded in memory is checked for references.
            int iRet = ECCommon.SUCCESS;
            int i = 0;

            // 削除フラグONのセキュリティレベルリスト
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel_TrueFlag = null;

            // 削除フラグOFFのセキュリティレベルリスト
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevel_FalseFlag = null;

            Boolean bDeleteFlag = false;

            // 削除フラグONのセキュリティレベルリストを取得する
            iRet = GetSecuritylevelList(ECUserManager.GETRECORDMODE_ALLDB2RECORD, ECDataSetSupport.SCRAP_TRUE, ref (rowSecuritylevel_TrueFlag));
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 取得したリスト数ループする
            for (i = 0; rowSecuritylevel_TrueFlag.Length > i; i++)
            {
                // セキュリティレベルIDが参照されていないかチェックする
                if (true == CheckUserXMLLinkID(ECUserManager.USERROW_SECURITYLEVEL, rowSecuritylevel_TrueFlag[i].iID))
                {
                    // 使われているユーザレベルの場合はスキップする
                    continue;
                }
                else
                {
                    // 使われていないユーザレベルの場合は、IDを削除する
                    iRet = DeleteSecuritylevelComplete(rowSecuritylevel_TrueFlag[i].iID);
                    if (iRet != ECCommon.SUCCESS)
                    {
                        return (iRet);
                    }

                    // IDを削除フラグをTrueにする
                    bDeleteFlag = true;
                }
            }

            // 削除フラグOFFのセキュリティレベルリストを取得する
            iRet = GetSecuritylevelList(ECUserManager.GETRECORDMODE_ALLDB2RECORD, String.Empty, ref (rowSecuritylevel_FalseFlag));
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 取得したリスト数ループする
            if (0 == rowSecuritylevel_FalseFlag.Length)
            {
                return (ECCommon.NORESTOREPOVER);
            }
            // ALLDB2RECORD mode with an empty condition returns every remaining level, so the
            // reserved Administrators level and scrapped levels kept for their users are
            // renumbered too. Example: levels 1, 3 and 4 left after deleting 2 give {1,1}, {3,2}
            // and {4,3}.
            int[, ] iReplaceIDArray = new int[rowSecuritylevel_FalseFlag.Length, 2];
            for (i = 0; i < rowSecuritylevel_FalseFlag.Length; i++)
            {
                // 置き換えIDを作成する
                iReplaceIDArray[i,0] = rowSecuritylevel_FalseFlag[i].iID;
                iReplaceIDArray[i,1] = i + 1;

                // IDを置換する
                rowSecuritylevel_FalseFlag[i].iID = i + 1;
            }

            // 削除リストがなく、最もIDの大きいデータと入力個数が同じ場合はクリーン化不要
            if ((!bDeleteFlag)
                && (iReplaceIDArray[i-1, 0] == iReplaceIDArray[i-1, 1]))
            {
                // This is the same early exit as in CleanUserID: nothing was deleted and the last
                // pair is unchanged. The levels' iID were already rewritten in the loop above.
                return (ECCommon.NORESTOREPOVER);
            }

            // UserXMLのライン情報を入れ替える
            iRet = ReplaceUserXMLLinkID(ECUserManager.USERROW_SECURITYLEVEL, iReplaceIDArray);
            // User rows are rewritten before the project data. If the next call fails, the user
            // table already holds new level IDs and m_bCleanSecuritylevelFlag stays false.
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // プロジェクト情報のセキュリティレベルIDも対象とする
            iRet = m_cManager.m_cProjectdataMgr.ReplaceProjectdataProtectionXMLLinkID(ECUserManager.USERROW_SECURITYLEVEL, iReplaceIDArray);
            // ReplaceUserXMLLinkID only marks the user table updated. Its changes reach user.xml
            // through a separate WriteUserXMLDB, because WriteSecuritylevelXMLDB writes the level
            // table alone.
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // セキュリティレベルクリーン化フラグを立てる
            m_bCleanSecuritylevelFlag = true;

            return (ECCommon.SUCCESS);
        }

        // [4-2x]セキュリティレベルIDを削除関数
        public int DeleteSecuritylevelComplete(int iSecuritylevelID)
        {
            // アクセス対象のセキュリティレベルを取り出す
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID));
            // Works like DeleteUserComplete, but on the level table. It doesn't look for users
            // still pointing at the level; CleanSecuritylevelID does that before calling it.
            if (1 != dr.Length)
            {
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // セキュリティレベル情報を削除する
            dr[0].Delete();

            // 強制的に再読み込みを発生させるフラグを書き込む
            m_cXMLDBSupportSecuritylevel.SetUpdatedDataSetFlag();

            return (ECCommon.SUCCESS);
        }


        // [4-2x]ラベルセキュリティレベルXML読込関数
        public int ReadStoredSecuritylevelXMLDB(int iLabelID)
        {
            // Loads the level copy for one label into m_dsStoredSecuritylevel. The working copy is
            // a temp-directory file named from the label; label 12, for example, gives
            // 12_securitylevel.xml. If that file is missing it is extracted from the _storedhdb
            // storage in the temp directory. If the storage has no entry either,
            // STORE_SECURITYLEVEL_DB2_FULLACCESS is returned and the dataset is left as it was.
            int iRet = ECCommon.SUCCESS;
            String szTempPath = String.Empty;
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";
            Byte[] szFileContents = new Byte[0];
            UInt32 lContentSize = 0;

            // The support object is marked updated first, so this happens on every path, including
            // the early returns below.
            m_cXMLDBSupportStoredSecuritylevel.SetUpdatedDataSetFlag();

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref (szTempPath));

            // 一時ディレクトリのXMLDBが存在しない場合
            if (!CheckTempSecuritylevelXMLDBExist(iLabelID))
            {
                // 参照型情報が存在しない場合
                if (!CheckStoredSecuritylevelXMLDBExist(iLabelID))
                {
                    // ラベルの取得に失敗する
                    return (ECCommon.STORE_SECURITYLEVEL_DB2_FULLACCESS);
                }

                // 参照型情報のラベルセキュリティレベルDB2ファイルを読み込む
                ECStructuredUtil structuredUtil;
                try
                {
                    structuredUtil = new ECStructuredUtil();
                }
                catch
                {
                    return (ECCommon.GXD2OUTOFMEMORIES);
                }
                // The first Read is given a zero-length buffer. The size it reports in
                // lContentSize is used to allocate the buffer for the second Read, which fetches
                // the contents.
                iRet = structuredUtil.Read(Path.Combine(szTempPath, "_storedhdb"), szFileName, szFileContents, ref (lContentSize));
                if (iRet != ECCommon.SUCCESS)
                {
                    return (iRet);
                }

                // 読み込み領域を確保する
                szFileContents = new Byte[lContentSize];

                // ストレージから指定されたファイルを読み込む
                iRet = structuredUtil.Read(Path.Combine(szTempPath, "_storedhdb"), szFileName, szFileContents, ref (lContentSize));
                if (iRet != ECCommon.SUCCESS)
                {
                    return (iRet);
                }

                // ファイルを書き込むクラスのインスタンスを作成する
                ECDirectorySupport dirUtil;
                try
                {
                    dirUtil = new ECDirectorySupport();
                }
                catch
                {
                    return (ECCommon.GXD2OUTOFMEMORIES);
                }

                // 一時ディレクトリに、XMLDBを立ち上げる
                iRet = dirUtil.WriteFile(szTempPath, szFileName, szFileContents);
                if (iRet != ECCommon.SUCCESS)
                {
                    return (iRet);
                }
            }

            // 読み込み処理をXML-DBサポートクラスに任せる
            iRet = m_cXMLDBSupportStoredSecuritylevel.ReadXMLDB(Path.Combine(szTempPath, szFileName), m_dsStoredSecuritylevel);

            return (iRet);
        }

        // [4-2x]ラベルセキュリティレベルXML書込関数
        public int WriteStoredSecuritylevelXMLDB(int iLabelID)
        {
            // Stores the project's securitylevel.xml, as it is on disk, under the label's entry
            // name in the _storedhdb storage. Level changes not yet saved by
            // WriteSecuritylevelXMLDB are not included, and the temp working copy is not touched.
            int iRet = ECCommon.SUCCESS;
            String szStorePath = String.Empty;
            String szTempPath = String.Empty;
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";
            Byte[] szFileContents = null;
            UInt32 iFileSize = 0;

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szStorePath);

            // ファイルを書き込むクラスのインスタンスを作成する
            ECDirectorySupport dirutil;
            try
            {
                dirutil = new ECDirectorySupport();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }

            // プロジェクトDB2情報のセキュリティレベルXMLDBを読み込む
            iRet = dirutil.ReadFile(szStorePath, "securitylevel.xml", ref szFileContents);
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // ファイルを書き込むクラスのインスタンスを作成する
            ECStructuredUtil structuredutil;
            try
            {
                structuredutil = new ECStructuredUtil();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }

            // ストレージに指定されたファイルを書き込む
            iFileSize = (UInt32)(szFileContents.Length);
            // iFileSize carries the byte count in, and Write's return code is passed back as is.
            iRet = structuredutil.Write(Path.Combine(szTempPath, "_storedhdb"), szFileName, szFileContents, ref (iFileSize));

            return (iRet);
        }


        // [4-2x]ラベルセキュリティレベルXML削除関数
        public int DeleteStoredSecuritylevelXMLDB(int iLabelID, ref Boolean bDeleteXMLDB)
        {
            // bDeleteXMLDB reports whether a storage entry was removed, and it is true only when
            // Remove succeeds. It stays false when the temp-copy delete fails, when Remove fails,
            // or when the storage has no entry, which still returns SUCCESS.
            int iRet = ECCommon.SUCCESS;
            String szTempPath = String.Empty;
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";
            bDeleteXMLDB = false;

            // テンポラリディレクトリのファイルを削除する
            iRet = DeleteTempSecuritylevelXMLDB(iLabelID);
            // The temp copy is deleted first, and if that fails the storage is left alone.
            if (iRet != ECCommon.SUCCESS)
            {
                return (iRet);
            }

            // 読み込み元ファイルのラベルセキュリティレベルが存在しない場合、終了する
            if (!CheckStoredSecuritylevelXMLDBExist(iLabelID))
                {
                return (ECCommon.SUCCESS);
            }

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            ECStructuredUtil structuredUtil;
            try
            {
                structuredUtil = new ECStructuredUtil();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            // ストレージから指定されたファイルを削除する
            iRet = structuredUtil.Remove(Path.Combine(szTempPath, "_storedhdb"), szFileName);
            if (iRet == ECCommon.SUCCESS)
            {
                bDeleteXMLDB = true;
            }

            return (iRet);
        }

        // [4-2x]ラベルセキュリティレベルを参照しているXMLを削除する関数
        public int DeleteTempSecuritylevelXMLDB(int iLabelID)
        {
            // Removes only the extracted working copy; the next ReadStoredSecuritylevelXMLDB
            // extracts it again from storage.
            String szTempPath = String.Empty;
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";

            // Tempパスを取得する
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            // 一時ディレクトリのXML-DBファイルを削除する
            ECDirectorySupport dirUtil;
            try
            {
                dirUtil = new ECDirectorySupport();
            }
            catch
            {
                return (ECCommon.GXD2OUTOFMEMORIES);
            }
            return (dirUtil.DeleteFile(szTempPath, szFileName));
        }

        // [4-2x]ラベルセキュリティレベルの存在確認する関数
        public Boolean CheckStoredSecuritylevelXMLDBExist(int iLabelID)
        {
            // Exists' return code is not used. bExist starts false, so a helper that can't be
            // created, or an Exists call that leaves bExist unset, both read as absent.
            String szTempPath = String.Empty;
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";
            Boolean bExist = false;

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            ECStructuredUtil structuredUtil;
            try
            {
                structuredUtil = new ECStructuredUtil();
            }
            catch
            {
                return (false);
            }
            // 存在確認する
           structuredUtil.Exists(Path.Combine(szTempPath, "_storedhdb"), szFileName, ref bExist);

            return (bExist);
        }

        // [4-2x]一時ディレクトリのラベルセキュリティレベル存在確認関数
        public Boolean CheckTempSecuritylevelXMLDBExist(int iLabelID)
        {
            // Checks only the temp-directory working copy, not the storage.
            String szFileName = iLabelID.ToString() + "_" + "securitylevel.xml";
            String szTempPath = String.Empty;

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            // 参照中ファイルを存在を確認する
            ECDirectorySupport dirUtil;
            try
            {
                dirUtil = new ECDirectorySupport();
            }
            catch
            {
                return (false);
            }
            return (dirUtil.CheckFileExist(szTempPath, szFileName));
        }

        // [4-2x]ラベルセキュリティレベル情報取得関数
        public int GetSecuritylevelInfoRelatedLabel(String szFindCondition, ref DSSECURITYLEVEL.D_SecuritylevelRow rowSecuritylevel)
        {
            // Works like GetSecuritylevelInfo, but over the label copy, which
            // ReadStoredSecuritylevelXMLDB must have loaded. The reserved-rank level is always
            // excluded, and only an exact single match sets rowSecuritylevel.
            String szFindCondition_Target = String.Empty;

            // システムセキュリティレベルを除外するフィルタをかける
            if (String.Empty != szFindCondition)
            {
                szFindCondition_Target = szFindCondition + " AND ";
            }
            szFindCondition_Target = szFindCondition_Target + "Not " + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, PROJECTDB2SECURITYLEVEL_RANK);

            DSSECURITYLEVEL.D_SecuritylevelRow[] dr = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsStoredSecuritylevel.D_Securitylevel.Select(szFindCondition_Target);

            // 該当する行が存在しない場合
            if (0 == dr.Length)
            {
                // 該当セキュリティレベルなし
                return (ECCommon.UNAUTHSECURITYLEVEL);
            }

            // 該当する行が複数存在する場合
            if (2 <= dr.Length)
            {
                return (ECCommon.AUTHSECURITYLEVELOVER);
            }

            rowSecuritylevel = dr[0];

            return (ECCommon.SUCCESS);
        }

        // [4-2x]ラベルセキュリティレベルユーザ情報取得関数
        public int GetSecuritylevelListRelatedLabel(int iGetSecuritylevelMode, String szFindCondition, String szSort, ref DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevelList)
        {
            // 通常入力モードであると判定した場合
            if (GETRECORDMODE_NOMAL == iGetSecuritylevelMode)
            {
                // ユーザ情報からAdministratorsセキュリティレベルのユーザ情報を除外するためのフィルターを作成する
                if (String.Empty == szFindCondition)
                {
                    // Normal mode filters rank PROJECTDB2SECURITYLEVEL_RANK out of the label copy,
                    // as GetSecuritylevelList does for the current table. szSort goes to Select as
                    // given.
                    szFindCondition = "Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
                else
                {
                    szFindCondition = szFindCondition + " And Not iRank = " + PROJECTDB2SECURITYLEVEL_RANK.ToString();
                }
            }

            rowSecuritylevelList = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsStoredSecuritylevel.D_Securitylevel.Select(szFindCondition, szSort);

            return (ECCommon.SUCCESS);
        }

        // [4-2x]ラベルセキュリティレベル権限取得確認メソッド
        // 指定されたセキュリティレベルが該当権限を持っているかチェックする
        public Boolean CheckProjectPermissionRelatedLabel(int iSecuritylevelID, int iPermissionKind)
        {
            // 指定セキュリティレベルIDのプロジェクト参照時点のセキュリティレベルが同一であるかを判定する
            DSSECURITYLEVEL.D_SecuritylevelRow[] dr_Original;
            // The level is first resolved by ID in the current table, keeping only rows that pass
            // ECDataSetSupport.SCRAP_FALSE_AND. Its counterpart in the label copy is then found by
            // name and rank, not by ID, so a level renumbered by CleanSecuritylevelID still
            // matches. Both lookups need exactly one row, so a level renamed or re-ranked since
            // the copy was stored gives false.
            dr_Original = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID) + ECDataSetSupport.SCRAP_FALSE_AND);

            if (1 != dr_Original.Length)
            {
                return (false);
            }

            // 管理者セキュリティレベルの場合
            if (SYSTEMSECURITYLEVEL_RANK == dr_Original[0].iRank)
            {
                // The test is against SYSTEMSECURITYLEVEL_RANK (100000), and such a level gets
                // every permission kind without the label copy being read. A level with the
                // reserved rank 200000 goes on to the lookup below.
                return (true);
            }

            DSSECURITYLEVEL.D_SecuritylevelRow[] dr_Target;
            dr_Target = (DSSECURITYLEVEL.D_SecuritylevelRow[])m_dsStoredSecuritylevel.D_Securitylevel.Select(ECDataSetSupport.GetSelectStr("szName", dr_Original[0].szName) + " AND "
                                                                                                            + ECDataSetSupport.GetSelectStr(SECURITYLEVELROW_RANK, dr_Original[0].iRank) + ECDataSetSupport.SCRAP_FALSE_AND);
            if (1 != dr_Target.Length)
            {
                return (false);
            }

            // Permission columns are read from the label copy's row, so the answer reflects the
            // level as it was stored for that label. DBNull counts as false, and unknown kinds
            // give false.
            switch (iPermissionKind)
            {
                case ECCommon.GXD2P_CRSERVER:
                    {
                        return (!dr_Target[0].IsbCreateProjectdataPermissionNull() && dr_Target[0].bCreateProjectdataPermission);
                    }
                case ECCommon.GXD2P_ADMINPERMISSION:
                    {
                        return (!dr_Target[0].IsbAdminPermissionNull() && dr_Target[0].bAdminPermission);
                    }
                default:
                    {
                        return (false);
                    }
            }
        }

        // [4-2x]セキュリティキー情報取得関数
        public int GetSecurityKeyInfo(ref DSUSER.D_SecurityKeyRow rowSecurityKey)
        {
            // Reads the D_SecurityKey rows already in m_dsUser; ReadUserXMLDB is not called here,
            // but IsEntrySecurityKey calls it first.
            Int32 iRet = ECCommon.SUCCESS;

            DSUSER.D_SecurityKeyRow[] dr = (DSUSER.D_SecurityKeyRow[])m_dsUser.D_SecurityKey.Select();
            iRet = dr.Length;

            switch (iRet)
            {
                case 0:
                    // With no key row, a blank row is made from a new, separate DSUSER and never
                    // added anywhere. The caller gets three empty strings, and m_dsUser doesn't
                    // change.
                    DSUSER dsSecurityKey = new DSUSER();
                    dsSecurityKey.D_SecurityKey.Clear();

                    DSUSER.D_SecurityKeyRow row = dsSecurityKey.D_SecurityKey.NewD_SecurityKeyRow();
                    row.szKeyCode = "";
                    row.szKeyName = "";
                    row.szKeyDate = "";
                    rowSecurityKey = row;
                    break;

                case 1:
                    rowSecurityKey = dr[0];
                    break;

                default:
                    // More than one key row returns this code instead of SUCCESS and leaves
                    // rowSecurityKey unchanged. SetSecurityKey keeps the table at one row.
                    return (50531845);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-2x] キー情報判定関数
        // キー情報に使用できない文字列がないかチェックする
        public Boolean CheckKeyCodeCharactors(String szKeyCode)
        {
            // Only the length is checked, 0–64, with String.Empty passed as the forbidden set.
            return (ECStringSupport.CheckStringLengthNGChars(szKeyCode, MIN_KEYCODE_CHAR, MAX_KEYCODE_CHAR, String.Empty));
        }

        // [4-2x] キー名称判定関数
        // キー情報に使用できない文字列がないかチェックする
        public Boolean CheckKeyNameCharactors(String szKeyName)
        {
            // The same length-only check as for the key code, with a range of 0–1024.
            return (ECStringSupport.CheckStringLengthNGChars(szKeyName, MIN_KEYNAME_CHAR, MAX_KEYNAME_CHAR, String.Empty));
        }

        // [4-2x] キー日付判定関数
        // キー情報に使用できない文字列がないかチェックする
        public Boolean CheckKeyDateCharactors(String szKeyDate)
        {
            // The same length-only check, with a range of 0–32.
            return (ECStringSupport.CheckStringLengthNGChars(szKeyDate, MIN_KEYDATE_CHAR, MAX_KEYDATE_CHAR, String.Empty));
        }

        // [4-2x]セキュリティキー情報設定関数
        public int SetSecurityKey(DSUSER.D_SecurityKeyRow rowKeyInfoNew)
        {
            // Keeps at most one key: the table is cleared, then a row with the three values is
            // added. On success both the updated flag and the security-key flag are set, and
            // WriteUserXMLDB clears the key flag after any write. On an exception, such as a
            // DBNull source column, only the updated flag is set and the table may already be
            // empty.
            try
            {
                // キーを削除する
                m_dsUser.D_SecurityKey.Clear();

                // 登録された値でユーザテーブルに行を作成して設定する
                DSUSER.D_SecurityKeyRow row = m_dsUser.D_SecurityKey.NewD_SecurityKeyRow();

                row.szKeyCode = rowKeyInfoNew.szKeyCode;
                row.szKeyName = rowKeyInfoNew.szKeyName;
                row.szKeyDate = rowKeyInfoNew.szKeyDate;

                m_dsUser.D_SecurityKey.AddD_SecurityKeyRow(row);

                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

                // セキュリティキー更新フラグを立てる
                m_cXMLDBSupportUser.SetUpdateSecurityKeyFlag(true);
            }
            catch
            {
                // 強制的に再読み込みを発生させるフラグを書き込む
                m_cXMLDBSupportUser.SetUpdatedDataSetFlag();

                return (ECCommon.SETSECURITYKEYFAILED);
            }

            return (ECCommon.SUCCESS);
        }

        // [4-2x]キー情報確認メソッド
        // キー情報が登録済みかどうかを判定する
        public Boolean IsEntrySecurityKey()
        {
            // Rereads user.xml, then treats a key as registered only when its szKeyName is
            // non-empty. No key row, a row with an empty name, a read failure or several key rows
            // all give false.
            Boolean bret = false;
            int iRet = ECCommon.SUCCESS;

            DSUSER.D_SecurityKeyRow rowSecurityKey = null;

            iRet = ReadUserXMLDB();
            if (iRet == ECCommon.SUCCESS)
            {
                iRet = GetSecurityKeyInfo(ref rowSecurityKey);
                // The null test covers the several-rows case: GetSecurityKeyInfo then returns
                // without setting rowSecurityKey, which stays null.
                if ((rowSecurityKey != null)
                    && (iRet == ECCommon.SUCCESS)
                    && ((0 < rowSecurityKey.szKeyName.Length)))
                {
                    bret = true;
                }
            }

            return bret;
        }
    }
}
