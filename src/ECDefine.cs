/*
 * Holds the data layer's shared constants as compile-time values. They cover XMLDB file names and
 * their redundant copies, table and dataset names, and numeric mode and permission selectors. They
 * also cover naming-rule character sets and length limits, the bit layout of a packed 64-bit file
 * attribute, and split-export sizes. Nothing here runs: callers compare against these values or
 * build names from them. Because C# inlines public consts, an assembly compiled against an older
 * value keeps that value until it is rebuilt.
 */
namespace NorviLia
{
    /// <summary>
    /// Every member is a public const, so no instance is ever needed. Numeric selectors are unique
    /// only within their own group, not across groups.
    /// </summary>
    public class ECDefine
    {

        /*---------共通定義---------*/

        /* ファイルMUTEXの待ち時間（sec） */
        public const int FILEMUTEXWAITSEC = 3;

        /* ファイルMUTEXで取り損ねた時に次にトライするまで待つ時間（mSec） */
        public const int FILEMUTEXSLEEPMSEC = 10;

        /* クリーンの実行タイミング */
        public const int CLEANBEFORE = 0;    // 作業前
        /// <summary>
        /// The clean step has only two timings, 0 and 1, so any other value matches neither.
        /// </summary>
        public const int CLEANAFTER = 1;    // 作業後


        /*---------データベース関連共通定義---------*/

        /* XMLDBファイルの拡張子 */
        public const string EXTENSION_TEMPXMLDB = ".$$$";
        /// <summary>
        /// The temporary and backup extensions differ, so two names built from one base name, one
        /// with each extension, never coincide.
        /// </summary>
        public const string EXTENSION_BAKXMLDB = ".bak";

        /* MDB（accessファイル）を作成する時のパスワード */
        public const string MDB_PASSWORD = "<MDB_PASSWORD>";

        /* DBVersion（権限管理、プロジェクト管理等のバージョン）を削除するSQL文 */
        public const string MDB_DELETE_DBVERSION = "DELETE D_DBVersion.* FROM D_DBVersion;";

        /* ESのバージョン番号を読み取るキー */
        public const string REG_ESCURRENTVERSION = "SOFTWARE\\MELVIRIX\\MelsecEasysocket\\CurrentVersion";
        /* ESのインストールフォルダを読み取るキー */
        public const string REG_ESINSTALLPATH = "InstallPath";
        /* SecurityKeyテーブルを作成するSQL文 */
        public const string MDB_CREATE_DBSECURITYKEY = "CREATE TABLE D_SecurityKey(szKeyCode TEXT, szKeyName TEXT, szKeyDate TEXT)";
        /* SecurityKeyを削除するSQL文 */
        public const string MDB_DELETE_DBSECURITYKEY = "DELETE D_SecurityKey.* FROM D_SecurityKey";

        /* DBからレコードを取得する時のモードフラグ（種類取得） */
        public const int INSIDEMODE_GETCOUNT = 0;

        /* DBからレコードを取得する時のモードフラグ（レコード取得） */
        public const int INSIDEMODE_GETRECORD = 1;



        /*---------権限管理(User)関連---------*/

        /* ユーザ情報、権限管理情報格納ファイル名 */
        public const string XMLDBNAME_USER = "user.xml";
        /// <summary>
        /// These are bare file names with no folder part, so a caller has to join them to a
        /// directory before opening them.
        /// </summary>
        public const string XMLDBNAME_SECURITYLEVEL = "securitylevel.xml";

        /* ユーザ情報、権限管理情報冗長化格納ファイル名 */
        public const string XMLDBDUPNAME_USER = "user.xmldup";
        /// <summary>
        /// Each redundant-copy name in this class is its main file name with "dup" appended, for
        /// example "user.xml" becomes "user.xmldup". This pairing holds for every main/dup pair
        /// defined here.
        /// </summary>
        public const string XMLDBDUPNAME_SECURITYLEVEL = "securitylevel.xmldup";

        /* パスワード種別 */
        public const int PASSWORDKIND_NOMALPASSWORD = 1;  // 通常のパスワード
        /// <summary>
        /// Password kinds start at 1, so a zero or default int matches neither kind.
        /// </summary>
        public const int PASSWORDKIND_HASHEDPASSWORD = 2;  // ハッシュ化されたパスワード

        /* 権限の名称 */
        public const int PERMISSIONKIND_PROJECTOPERATION = 4;  // プロジェクト操作権限
        /// <summary>
        /// These two use 4 and 5, so they never collide with the other PERMISSIONKIND_ values,
        /// which all lie between 1 and 3.
        /// </summary>
        public const int PERMISSIONKIND_ADMINPERMISSION = 5;  // 管理者権限メニュー使用権限

        /* プロジェクトデータアクセス権限レベル */
        public const int PERMISSIONKIND_DATACREATION = 1;  // データ作成権限
        /// <summary>
        /// These levels reuse 1 and 2, the same numbers as PERMISSIONKIND_DATALISTVIEW and
        /// PERMISSIONKIND_DATAREAD. A PERMISSIONKIND_ value therefore only has meaning together
        /// with the group it was taken from.
        /// </summary>
        public const int PERMISSIONKIND_ADMINISTRATOR = 2;  // アクセス権限管理権限

        /* データアクセス権限指定モード */
        public const int DATAACCESSRIGHTMODE_FULLCONTROL = 0;  // フルコントロール権限を付与
        /// <summary>
        /// This group is zero-based, unlike the permission levels above, which start at 1.
        /// </summary>
        public const int DATAACCESSRIGHTMODE_SAMEUPPERLEVEL = 1;  // 自分と同レベル以上の権限を付与

        /* 管理者権限のパスワード変更モード */
        public const int ADMINPASSWORDCHANGEMODE = 2;  // 管理者権限用パスワード変更モード

        /* ユーザのパスワード変更モード */
        public const int USERPASSWORDCHANGEMODE = 1;  // ユーザ用パスワード変更モード

        /* アクセス権限エレメント名 */
        public const int USERPERMISSION_USERGROUP = 1;  // ユーザグループ
        public const int USERPERMISSION_USER = 2;  // ユーザ
        public const int USERPERMISSION_ADMINPERMISSION = 3;  // 管理者権限
        public const int USERPERMISSION_PROJECTDATAPERMISSION = 4;  // プロジェクトデータ権限

        /* Administratorの権限設定 */
        public const bool ADMIN_USERMANAGEMENT = true;  // Administrator：ユーザ管理権限
        /// <summary>
        /// All three Administrator flags are constant true, so any test of them always yields the
        /// granted result.
        /// </summary>
        public const bool ADMIN_ACCESSPERMISSION = true;  // Administrator：アクセス権限
        public const bool ADMIN_USERCONFIG = true;  // Administrator：ユーザ個別設定権限



        /*---------プロジェクト管理(project)関連---------*/

        /* ワークスペース情報格納ファイル名                 */
        public const string XMLDBNAME_WORKSPACELIST = "workspacelist.xml";
        /* ワークスペース情報冗長化格納ファイル名           */
        public const string XMLDBDUPNAME_WORKSPACELIST = "workspacelist.xmldup";

        /* プロジェクト情報格納ファイル名                     */
        public const string XMLDBNAME_PROJECTLIST = "projectlist.xml";
        /* プロジェクト情報冗長化格納ファイル名               */
        public const string XMLDBDUPNAME_PROJECTLIST = "projectlist.xmldup";

        /* プロジェクトデータ情報格納ファイル名               */
        public const string XMLDBNAME_PROJECTDATALIST = "projectdatalist.xml";
        /* プロジェクトデータ情報冗長化格納ファイル名         */
        public const string XMLDBDUPNAME_PROJECTDATALIST = "projectdatalist.xmldup";

        /* プロジェクトデータ貸出し情報格納ファイル名         */
        public const string XMLDBNAME_CHECKOUT = "checkout.xml";
        /* プロジェクトデータ貸出し情報冗長化格納ファイル名   */
        public const string XMLDBDUPNAME_CHECKOUT = "checkout.xmldup";

        /* データ保護情報格納ファイル名                       */
        public const string XMLDBNAME_PROJECTDATAPROTECTION = "dataprotection.xml";
        /* データ保護情報冗長化格納ファイル名                 */
        public const string XMLDBDUPNAME_PROJECTDATAPROTECTION = "dataprotection.xmldup";

        /* 保護モード */
        public const int PROTECTIONMODE_DATAVIEW = 1;  // データ表示保護
        /// <summary>
        /// Protection modes 1 to 3 share their numbers with PERMISSIONKIND_DATALISTVIEW to
        /// PERMISSIONKIND_DATAWRITE but form a separate group, so the two must not be mixed up.
        /// </summary>
        public const int PROTECTIONMODE_DATAEDIT = 2;  // データ変更保護
        public const int PROTECTIONMODE_DATASAVE = 3;  // データ上書き保護

        /* データ保護の権限名 */
        public const int PERMISSIONKIND_DATALISTVIEW = 1;  // リスト参照権限
        public const int PERMISSIONKIND_DATAREAD = 2;  // データ参照権限
        public const int PERMISSIONKIND_DATAWRITE = 3;  // データ書込権限

        /* FB「ESPRJ2_HistoryRegistration」の実行モード */
        public const int ESPRJ2_NEWHISTORY = 0;   // 新規に履歴を登録する
        /// <summary>
        /// Both function-block mode pairs in this section are zero-based, and any value other than
        /// 0 or 1 matches neither mode.
        /// </summary>
        public const int ESPRJ2_OVERWRITEHISTORY = 1;   // 履歴を上書き登録する

        /* FB「ESPRJ2_STD_ProjectDataDeletion」の実行モード */
        public const int ESPRJ2_TEMPORARYDELETE = 0;    // 論理削除する
        public const int ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL = 1;   // 関連ラベルを除いて物理削除する

        /*---------属性項目名称及び仕様(project)---------
        * 
        *   機種（1byte）
        *   フォルダ種（1byte）
        *   フォルダ番号（4byte）
        *   予約（1byte）
        *   ファイル種（1byte）
        */

        /* xmlファイル属性項目の名称 */
        /* 機種                  */
        public const string PRODUCTTYPE = "ucProductType";
        /* フォルダー種         */
        public const string FOLDERTYPE = "ucFolderType";
        /* フォルダー番号        */
        public const string FOLDERNO = "uiFolderNo";
        /* 予約                  */
        public const string RESERVE = "ucReserve";
        /* ファイル種           */
        public const string FILETYPE = "ucFileType";


        /* ファイル管理情報から各属性を取り出すためのマスク値とシフト数 */
        public const ulong ATTRIBUTE_PRODUCTTYPE_MASK = 0xff00000000000000;  // 機種の属性情報を取得するためのマスク値
        /// <summary>
        /// Worked example: take the packed value 0x0102000000050304. Masking with this constant and
        /// shifting right by 56 gives 0x01, and the other pairs give folder type 0x02, folder
        /// number 5, reserve 0x03 and file type 0x04. The five fields cover 8+8+32+8+8 = 64 bits
        /// with no overlap, exactly one ulong.
        /// </summary>
        public const int ATTRIBUTE_PRODUCTTYPE_SHIFT = 56;            // 機種の属性情報を取得するためにマスク計算時にシフトさせるビット数
        /// <summary>
        /// This is the second byte from the top, bits 48 to 55, so after the shift the value lies
        /// between 0 and 255.
        /// </summary>
        public const ulong ATTRIBUTE_FOLDERTYPE_MASK = 0x00ff000000000000;  // フォルダー種の属性情報を取得するためのマスク値
        public const int ATTRIBUTE_FOLDERTYPE_SHIFT = 48;            // フォルダー種の属性情報を取得するためにマスク計算時にシフトさせるビット数
        /// <summary>
        /// This covers bits 16 to 47. After shifting right by 16 the folder number lies between 0
        /// and 0xFFFFFFFF, which exceeds int.MaxValue, so it needs an unsigned or 64-bit type to
        /// hold every value.
        /// </summary>
        public const ulong ATTRIBUTE_FOLDERNO_MASK = 0x0000ffffffff0000;  // フォルダー番号の属性情報を取得するためのマスク値(4byte分)
        /// <summary>
        /// Each shift equals the number of zero bits below its mask (56, 48, 16, 8, 0). Changing a
        /// mask without its shift, or the other way round, yields wrong field values.
        /// </summary>
        public const int ATTRIBUTE_FOLDERNO_SHIFT = 16;            // フォルダー番号の属性情報を取得するためにマスク計算時にシフトさせるビット数
        /// <summary>
        /// The reserve byte is bits 8 to 15, sitting between the folder number and the file type.
        /// </summary>
        public const ulong ATTRIBUTE_RESERVE_MASK = 0x000000000000ff00;  // 予約の属性情報を取得するためのマスク値
        public const int ATTRIBUTE_RESERVE_SHIFT = 8;            // 予約の属性情報を取得するためにマスク計算時にシフトさせるビット数
        /// <summary>
        /// This is the lowest byte: with a shift of 0 the mask alone yields the file type, from 0
        /// to 255.
        /// </summary>
        public const ulong ATTRIBUTE_FILETYPE_MASK = 0x00000000000000ff;  // ファイル種の属性情報を取得するためのマスク値
        public const int ATTRIBUTE_FILETYPE_SHIFT = 0;            // ファイル種の属性情報を取得するためにマスク計算時にシフトさせるビット数


        /* 動作モード */
        public const int OPEMODE_NORMAL = 0;    // 通常モード
        /// <summary>
        /// Operation modes run from 0 to 4, and 4 is the end state of the progress mode numbered 3.
        /// Since normal mode is 0, a default int selects it.
        /// </summary>
        public const int OPEMODE_ONMEMORY = 1;    // メモリ保持モード
        public const int OPEMODE_WRITEXMLFILE = 2;    // XMLファイル書込みモード
        public const int OPEMODE_PROGRESSION = 3;    // 進捗管理モード
        public const int OPEMODE_PROGRESSIONEND = 4;    // 進捗管理終了



        /*---------プロジェクトデータ命名規則(Project)---------
         * プロジェクトデータ名に使用できない文字
         * / * ? < > | : % ' "
         * 全角半角スペース（先頭及び末尾のみ 文字列途中では使用できます）                       
        */
        /* プロジェクトデータ名称使用不可能文字定義 */
        //半角文字
        public const string PROJECTDATANAME_NGCHARS = "/*?<>|:%'\"";
        //全角半角スペース
        public const string PROJECTDATANAMEEND_NGCHARS = " 　";




        /*---------チェックアウトモード(project)---------*/
        /* ESPrj2_CheckOut：リードオンリー貸出可能チェックアウト判断モード*/
        public const int CHECKOUTMODE_CHECKOUTREAD = 0;
        /* ESPrj2_CheckOut：チェックアウト可能判断モード*/
        public const int CHECKOUTMODE_ONLYCHECKOUT = 1;



        /*---------履歴管理(history)関連---------*/

        /* プロジェクトデータ格納エレメント名称 */
        public const string HISTORY_PROJECTDATA_STRAGENAME = "_hdb";

        /* 履歴情報格納ファイル名                 */
        public const string XMLDBNAME_PROJECTHISTORY = "history.xml";
        /* 履歴情報冗長化格納ファイル名           */
        public const string XMLDBDUPNAME_PROJECTHISTORY = "history.xmldup";

        /* 保管プロジェクトデータ格納エレメント名称 */
        public const string HISTORY_STOREDPROJECTDATA_STRAGENAME = "_storedhdb";

        /* 保管プロジェクトデータ冗長化ファイル名 */
        public const string HDBDUPNAME_STOREDPROJECTDATA = "_storedhdb.hdbdup";

        /* 保管履歴情報格納ファイル名                 */
        public const string XMLDBNAME_STOREDPROJECTHISTORY = "storedhistory.xml";
        /* 保管履歴情報冗長化格納ファイル名           */
        public const string XMLDBDUPNAME_SOTREDPROJECTHISTORY = "storedhistory.xmldup";

        /* プロジェクトデータ削除モード */
        public const int DELETEMODE_EXCEPTLATESTHISTORY = 0;    // 最新履歴以外を削除
        /// <summary>
        /// Delete modes run from 0 to 3. Only 3 leaves history in place; modes 0 to 2 each keep one
        /// category (latest history, latest label, or label registrations) and delete the rest.
        /// </summary>
        public const int DELETEMODE_EXCEPTLATESTLABEL = 1;    // 最新ラベル以外を削除
        public const int DELETEMODE_EXCEPTLABELREGIST = 2;    // ラベル登録を除いて削除
        public const int DELETEMODE_HISTORYNOTDELETE = 3;    // 履歴は削除しない

        /* 履歴番号最大値 */
        public const long HISTORY_MAXVALUE = 2147483647;

        /* ラベル書き換え要求時の（プロジェクトデータの）デコンプレッション時の排他制御モード */
        public const int DECOMPRESSHDBMODE_READONLY = 0; // リードオンリー
        /// <summary>
        /// Read-only is 0 and write is 1, so a zero-initialised mode field selects read-only.
        /// </summary>
        public const int DECOMPRESSHDBMODE_WRITE = 1; // ライト



        /*---------ラベル管理(label)関連---------*/

        /* ラベル情報格納ファイル名                 */
        public const string XMLDBNAME_PROJECTLABEL = "label.xml";
        /* ラベル情報冗長化格納ファイル名           */
        public const string XMLDBDUPNAME_PROJECTLABEL = "label.xmldup";

        /* ラベルリンク情報格納ファイル名                 */
        public const string XMLDBNAME_LINKLABELHISTORY = "labellink.xml";
        /* ラベルリンク情報冗長化格納ファイル名           */
        public const string XMLDBDUPNAME_LINKLABELHISTORY = "labellink.xmldup";

        /* ラベル番号最大値 */
        public const long LABEL_MAXVALUE = 2147483647;

        /* プロジェクトデータラベル情報出力順指定 */
        public const int ESPRJ2_LABELSORT_NONE = 0;     // 指定なし
        /// <summary>
        /// Since "none" is 0, a default int requests no particular order. Ascending is 1 and
        /// descending is 2.
        /// </summary>
        public const int ESPRJ2_LABELSORT_ASC = 1;     // 昇順
        public const int ESPRJ2_LABELSORT_DESCC = 2;     // 降順

        /* プロジェクトデータSetLabel処理モード */
        public const int ESPRJ2_SETLABELMODE_STANDARD = 0; // 通常モード
        /// <summary>
        /// SetLabel modes run from 0 to 3, with 3 the all-permitted mode, so a default int selects
        /// the standard mode.
        /// </summary>
        public const int ESPRJ2_SETLABELMODE_UPDATE = 1; // 更新モード
        public const int ESPRJ2_SETLABELMODE_EDITOR = 2; // エディタ可能モード
        public const int ESPRJ2_SETLABELMODE_All = 3; // 全許可モード



        /*---------命名規則定義(base)---------
         * パス名に使用できない文字
         * / * ? < > | "
         * ファイル名に使用できない文字
         * / * ? < > | : \ % ' "
         * 半角スペース・全角スペース・半角ピリオド（先頭及び末尾のみ 文字列途中では使用できます）       
        */
        /* ファイル名、フォルダ名称使用不可能文字定義 */
        /* パス名に使えない文字 * Windowsのパスに「\」は含めない */
        public const string PATHNAME_NGCHARS = "/*?<>|\"";

        /// <summary>
        /// This set adds colon, backslash, percent and apostrophe to the path set above, 11
        /// characters in all. PROJECTDATANAME_NGCHARS is exactly this set minus the backslash.
        /// </summary>
        public const string FILENAME_NGCHARS = "/*?<>|:\\%'\"";

        /* ファイル名の先頭及び末尾に使用できない文字（全角又は半角スペース及び半角ピリオド） */
        public const string FILENAMEEND_NGCHARS = " 　.";

        /* ファイル名及びパス名の文字数制限 */
        public const int MAX_FILENAME_LENGTH = 250;       // ファイル名の最大文字数（拡張子を含む）
        /// <summary>
        /// Both names need at least 1 character. The path limit, 200, is lower than the file-name
        /// limit, 250, so the two length checks are not interchangeable.
        /// </summary>
        public const int MIN_FILENAME_LENGTH = 1;       // ファイル名の最小文字数（拡張子を含む）
        public const int MAX_PATHNAME_LENGTH = 200;       // パス名の最大文字数
        public const int MIN_PATHNAME_LENGTH = 1;       // パス名の最小文字数



        /*---------ファイルエクスポートインポート関連---------*/
        /* 除外対象を示すファイル名 */
        public const string EXCLUSIONFLAGFILENAME = "_dup";

        /* 共有違反エラー */
        public const int COMERR_STG_E_SHAREVIOLATION = 2;
        /* ファイルが見つからない */
        public const int COMERR_STG_E_FILENOTFOUND = 3;

        /* ドライブの種類 */
        public const int DRIVE_UNKNOWN = 0;     // 結果不明 
        /// <summary>
        /// The seven drive kinds take consecutive values from 0 to 6, so a result outside that
        /// range matches none of them.
        /// </summary>
        public const int DRIVE_NO_ROOT_DIR = 1;     // ルートディレクトリがない
        public const int DRIVE_REMOVABLE = 2;     // 取り外し可能
        public const int DRIVE_FIXED = 3;     // 取り外し不可
        public const int DRIVE_REMOTE = 4;     // リモートドライブ
        public const int DRIVE_CDROM = 5;     // CD−ROM
        public const int DRIVE_RAMDISK = 6;     // RAMドライブ

        /* 「CAB」CAB名称最大長 */
        public const int MAX_CAB_FILENAME_PATH_BYTES = 256;         // CAB名称の最大長（ドライブ文字列までを含んだ長さ）
        /// <summary>
        /// This is a bare name with no extension or folder, so it has to be combined with a
        /// directory before use.
        /// </summary>
        public const string CAB_TEMPFILENAME = "tmpcab";           // CAB作成時に使用する仮ファイル名

        /* 「分割」分割データ関連 */
        public const int MAX_SPLIT_SIZE = 999 * 1024 * 1024;  // 分割エクスポートで許可している最大の分割サイズ
        /// <summary>
        /// MAX_SPLIT_SIZE is 999 × 1,048,576 = 1,047,527,424 bytes, exactly 999 fills of
        /// SPLIT_BUFFER_SIZE, and it still fits in an int. The fixed 127 MiB per-file split below,
        /// 133,169,152 bytes, is well under that limit.
        /// </summary>
        public const int MAX_SPLIT_NUM = 999;             // 分割エクスポート数最大値

        /* 「分割」分割エクスポートのバッファサイズ */
        public const int SPLIT_BUFFER_SIZE = 1024 * 1024;      // 分割エクスポート時のバッファサイズ

        /* 「分割」専用データ形式エクスポートファイル単位の分割サイズ */
        public const int ONEFILEPROJECTFORMAT_EXPORT_SPLITDATA_SIZE = 127 * 1024 * 1024;

        /*---------命名規則、シンボル等(project)---------*/
        /* xmlDBファイル テーブル名 */
        public const string TABLENAME_USER = "D_User";
        /// <summary>
        /// The same table name appears inside MDB_CREATE_DBSECURITYKEY and MDB_DELETE_DBSECURITYKEY
        /// above, so renaming it means changing all three strings together.
        /// </summary>
        public const string TABLENAME_SECURITYKEY = "D_SecurityKey";
        public const string TABLENAME_SECURITYLEVEL = "D_Securitylevel";
        public const string TABLENAME_WORKSPACE = "D_Workspace";
        public const string TABLENAME_PROJECT = "D_Project";
        public const string TABLENAME_PROJECTDATA = "D_Projectdata";
        /// <summary>
        /// Three tables use the L_ prefix rather than D_: ProjectdataProtection, Checkout and
        /// Label_History.
        /// </summary>
        public const string TABLENAME_PROJECTDATAPROTECTION = "L_ProjectdataProtection";
        public const string TABLENAME_CHECKOUT = "L_Checkout";
        public const string TABLENAME_HISTORY = "D_History";
        public const string TABLENAME_LABEL = "D_Label";
        public const string TABLENAME_LINKLABELHISTORY = "L_Label_History";


        /* テーブルIDの定義 */
        public const int MAXID = 2147483647;

        /* ユーザ名関連、暗号化関連、セキュリティキー情報関連、 */
        public const string DATASETNAME_USER = "DSUSER";          // データセット名

        /* 権限管理情報関連 */
        public const string DATASETNAME_SECURITYLEVEL = "DSSECURITYLEVEL";  // データセット名
    }
}
