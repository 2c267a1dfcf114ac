/*
 * Defines the data layer's integer result codes. Zero reports success, and every other code has
 * the form 0x0303GGNN, where GG names the area and NN the case. The areas are 00 general, 01 user,
 * 02 security level, 03 workspace home, 04 workspace, 05 project, 06 project data, 07 checkout, 08
 * data protection, 09 history, 0a label, 0b XMLDB, 0c managed files, 0d export/import and 0e
 * security key. An NN of 0x99 marks a message code listed apart from the errors, as with
 * NOTNEEDCLEAN and LOWESTRANK.
 */
namespace NorviLia
{
    /// <summary>
    /// Every nonzero code lies between 0x03030001 and 0x03030e08, far below int.MaxValue, so all
    /// codes are positive and success must be tested by comparing with ESDB2_SUCCESS, not by sign.
    /// Masking a code with 0xFFFFFF00 leaves its area, for example 0x03030a03 gives 0x03030a00, the
    /// label group.
    /// </summary>
    public class ECErrorDefine
    {
        // 機能実行正常
        public const int ESDB2_SUCCESS = 0;

        // メモリ確保失敗                                           0x03030001
        public const int ESDB2_MEMORYALLOC_ERR = 0x03030001;


        /*---------共通定義エラー---------*/

        // 指定した処理の機能が無い                                 0x03030002
        public const int ESDB2_MODEWRONG_ERR = 0x03030002;

        // 構造体が機能実行に不足している                           0x03030003
        public const int ESDB2_STRUCTNOTENOUGH_ERR = 0x03030003;

        // バッファサイズが機能実行に不足している                   0x03030004
        public const int ESDB2_BUFFERNOTENOUGH_ERR = 0x03030004;

        // パス名称が使用不可能文言を含んでいる                     0x03030005
        public const int ESDB2_PATHNAMEWRONG_ERR = 0x03030005;

        // ファイル名称が使用不可能文言を含んでいる                 0x03030006
        public const int ESDB2_FILENAMEWRONG_ERR = 0x03030006;

        // レコードの設定されている値が最大値を超えている           0x03030007
        public const int ESDB2_RECORDIDMAXOVER_ERR = 0x03030007;


        /*---------共通定義メッセージ---------*/

        // 機能実行正常 クリーン処理不要                            0x03030099
        public const int ESDB2_NOTNEEDCLEAN_MESSEAGE = 0x03030099;



        /*---------権限管理(User)エラー---------*/

        // アカウント名称に使用出来ない文字を含んでいる           0x03030101
        public const int ESDB2_USERNAMEWRONG_ERR = 0x03030101;

        // パスワードが異なっている                               0x03030102
        public const int ESDB2_PASSWORDWRONG_ERR = 0x03030102;

        // ユーザ情報とパスワード情報が一致しない                 0x03030103
        public const int ESDB2_PASSWORDNOTMATCH_ERR = 0x03030103;

        // 既にユーザがログインしている                           0x03030104
        public const int ESDB2_USERRELOGIN_ERR = 0x03030104;

        // ログインしているユーザがいない                         0x03030105
        public const int ESDB2_USERNOTLOGIN_ERR = 0x03030105;

        // アカウント名称は使用済である                           0x03030106
        public const int ESDB2_USEREXIST_ERR = 0x03030106;

        // 指定した名称のアカウントが無い                         0x03030107
        public const int ESDB2_USERNOTEXIST_ERR = 0x03030107;

        // レコード追加処理に失敗しました。（アカウント）         0x03030108
        public const int ESDB2_USERADDFAIL_ERR = 0x03030108;

        // アカウント数が最大値を超えた                           0x03030109
        public const int ESDB2_USERCOUNTMAXOVER_ERR = 0x03030109;

        // アカウント名称が廃止アカウントで使用済である           0x0303010a
        public const int ESDB2_USEREXISTINSCRAPUSER_ERR = 0x0303010a;

        // アカウント名称が現在アカウントで使用済である           0x0303010b
        public const int ESDB2_USEREXISTINALIVEUSER_ERR = 0x0303010b;

        // パスワード設定変更が出来ない権限情報である             0x0303010c
        public const int ESDB2_PASSWORDCHANGENOTPERMIT_ERR = 0x0303010c;

        // 指定処理が実行出来る権限情報を持っていない             0x0303010d
        public const int ESDB2_NOTGETRIGHTERECORD_ERR = 0x0303010d;

        // アカウントが使用出来るプロジェクト設定に失敗した       0x0303010e
        public const int ESDB2_SETUSERMANAGEDPROJECT_ERR = 0x0303010e;

        // アカウント名称が複数登録している                       0x0303010f
        public const int ESDB2_USERMULTIEXIST_ERR = 0x0303010f;

        // カレントユーザアカウントを削除できない                 0x03030110
        public const int ESDB2_CANNOTDELETECURRENTUSER_ERR = 0x03030110;

        // Administratorアカウントに対して実行できない            0x03030111
        public const int ESDB2_ADMINISTRATOR_ERR = 0x03030111;

        // 権限管理を変更するためにログインしているユーザは使用出来ない 0x03030112
        public const int ESDB2_LOGINUSEREXIST_ERR = 0x03030112;

        // スマートモードの時、AdministratorとManager以外のユーザは使用できない。 0x03030113
        public const int ESDB2_RESETSECURITYMODEUSER_ERR = 0x03030113;


        /*---------権限管理(Securitylevel)---------*/

        // 権限モード名称に使用出来ない文字を含んでいる                               0x03030201
        public const int ESDB2_SECURITYLEVELNAMEWRONG_ERR = 0x03030201;

        // 権限モードのランク値が範囲外である                                         0x03030202
        public const int ESDB2_SECURITYLEVELRANKOVER_ERR = 0x03030202;

        // ユーザ権限モードでRank値が使用済である                                     0x03030203
        public const int ESDB2_SECURITYLEVELRANKEXIST_ERR = 0x03030203;

        // 対応する権限モードが複数登録されている                                     0x03030204
        public const int ESDB2_SECURITYLEVELMULTIEXIST_ERR = 0x03030204;

        // 権限モードが現在アカウントで使用されている                                 0x03030205
        public const int ESDB2_SECURITYLEVELEXISTALIVE_ERR = 0x03030205;

        // 権限モードが廃止アカウントで使用されている                                 0x03030206
        public const int ESDB2_SECURITYLEVELEXISTSCRAP_ERR = 0x03030206;

        // 対応する権限モードが無い                                                   0x03030207
        public const int ESDB2_SECURITYLEVELNOTEXIST_ERR = 0x03030207;

        // 権限モードを追加しようとしている権限レベルが既に存在する                   0x03030208
        public const int ESDB2_SECURITYLEVELEXIST_ERR = 0x03030208;

        // 対象権限モードは使用中　アカウントがあるため削除出来ない                   0x03030209
        public const int ESDB2_USEREXISTATSECURITYLEVEL_ERR = 0x03030209;

        // 権限モード数が最大値を超えた                                               0x0303020a
        public const int ESDB2_SECURITYLEVELCOUNTMAXOVER_ERR = 0x0303020a;

        // 自身の権限設定を変更できない                                               0x0303020b
        public const int ESDB2_SETTINGPERMISSION_ERR = 0x0303020b;

        // レコード追加処理に失敗しました。（権限モード）                            0x0303020c
        public const int ESDB2_SECURITYLEVELADDFAIL_ERR = 0x0303020c;

        // 管理者権限ではないため、プロジェクトデータのアクセス権限を更新出来ない     0x0303020d
        public const int ESDB2_NOTADMINPERMISSION_ERR = 0x0303020d;

        // プロジェクト操作権限が無いため処理実行出来ない                             0x0303020e
        public const int ESDB2_PROJECTOPERATIONNOTPERMIT_ERR = 0x0303020e;

        // ユーザ管理権限が無いため処理実行出来ない                                   0x0303020f
        public const int ESDB2_USERMANAGEMENTNOTPERMIT_ERR = 0x0303020f;

        // Administrator権限以外では実行出来ない機能のため処理実行出来ない           0x03030210
        public const int ESDB2_ADMINISTRATORS_ERR = 0x03030210;

        // 現在の権限より下位の権限には移行出来ない                                   0x03030211
        public const int ESDB2_DSTSECURITYLEVELNOTPERMIT_ERR = 0x03030211;

        /*---------権限管理(Securitylevel)メッセージ---------*/

        /* 最下位権限である 0x03030299 */
        public const int ESDB2_LOWESTRANK_MESSEAGE = 0x03030299;

        /*---------ワークスペース管理(Workspace)エラー---------*/

        // ワークスペースホームが既に存在する                       0x03030301
        public const int ESDB2_WORKSPACEHOMEEXIST_ERR = 0x03030301;

        // ワークスペースホームが存在しない                         0x03030302
        public const int ESDB2_WORKSPACEHOMENOTEXIST_ERR = 0x03030302;

        // ワークスペースホームを再度開こうとした                   0x03030303
        public const int ESDB2_WORKSPACEHOMEREOPEN_ERR = 0x03030303;

        // ワークスペースホームを開いていない                       0x03030304
        public const int ESDB2_WORKSPACEHOMENOTOPEN_ERR = 0x03030304;

        // ワークスペースホームを開いている                         0x03030305
        public const int ESDB2_WORKSPACEHOMEOPEN_ERR = 0x03030305;

        // ワークスペースの名称に使用出来ない文字を含んでいます           0x03030401
        public const int ESDB2_WORKSPACENAMEWRONG_ERR = 0x03030401;

        // ワークスペース名称は使用済みで同一名称を登録できません         0x03030402
        public const int ESDB2_WORKSPACEEXIST_ERR = 0x03030402;

        // ワークスペース名称が複数登録されている                         0x03030403
        public const int ESDB2_WORKSPACEMULTIEXIST_ERR = 0x03030403;

        // 同条件のワークスペースが見つかりません                         0x03030404
        public const int ESDB2_WORKSPACENOTEXIST_ERR = 0x03030404;

        // ワークスペースを再度開くことは出来ません                       0x03030405
        public const int ESDB2_WORKSPACEREOPEN_ERR = 0x03030405;

        // ワークスペースが開かれていません                               0x03030406
        public const int ESDB2_WORKSPACENOTOPEN_ERR = 0x03030406;

        // レコード追加処理に失敗しました。（ワークスペース）             0x03030407
        public const int ESDB2_WORKSPACEADDFAIL_ERR = 0x03030407;

        // ワークスペースが開かれている                                   0x03030408
        public const int ESDB2_WORKSPACEOPEN_ERR = 0x03030408;

        /*---------プロジェクト管理(Project)エラー---------*/

        // プロジェクト名に使用出来ない文字を含んでいる                 0x03030501
        public const int ESDB2_PROJECTNAMEWRONG_ERR = 0x03030501;

        // プロジェクト名称が使用済でプロジェクトが存在している         0x03030502
        public const int ESDB2_PROJECTEXIST_ERR = 0x03030502;

        // プロジェクト名称が複数登録されている                         0x03030503
        public const int ESDB2_PROJECTMULTIEXIST_ERR = 0x03030503;

        // 同条件のプロジェクトが無い                                   0x03030504
        public const int ESDB2_PROJECTNOTEXIST_ERR = 0x03030504;

        // プロジェクトを再度開くことは出来ません                       0x03030505
        public const int ESDB2_PROJECTREOPEN_ERR = 0x03030505;

        // プロジェクトを開いていない                                   0x03030506
        public const int ESDB2_PROJECTNOTOPEN_ERR = 0x03030506;

        // ユーザ管理プロジェクトを開いていない                         0x03030507
        public const int ESDB2_NOTOPENUSERMANEGEDPROJECT_ERR = 0x03030507;

        // レコード追加処理に失敗しました。（プロジェクト）             0x03030508
        public const int ESDB2_PROJECTADDFAIL_ERR = 0x03030508;

        // プロジェクトが開かれている                                   0x03030509
        public const int ESDB2_PROJECTOPEN_ERR = 0x03030509;

        //セキュリティーモードプロジェクトデータオープン中           0x0303050a
        public const int ESDB2_SECURITYMODEPROJECTOPEN_ERR = 0x0303050a;

        //プロジェクト変換が出来ない                                 0x0303050b
        public const int ESDB2_PROJECTCONVERT_ERR = 0x0303050b;

        //セキュリティーモードプロジェクトの履歴リンクラベルではない 0x0303050c
        public const int ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR = 0x0303050c;


        /*---------プロジェクトデータ管理(ProjectData)エラー---------*/

        // プロジェクトデータ名称に使用出来ない文字を含んでいる   0x03030601
        public const int ESDB2_PROJECTDATANAMEWRONG_ERR = 0x03030601;

        // プロジェクトデータ名称が使用済である                   0x03030602
        public const int ESDB2_PROJECTDATAEXIST_ERR = 0x03030602;

        // 指定した名称に対応するプロジェクトデータがない         0x03030603
        public const int ESDB2_PROJECTDATANOTEXIST_ERR = 0x03030603;

        // プロジェクトデータが多重登録されている                 0x03030604
        public const int ESDB2_PROJECTDATAMULTIEXIST_ERR = 0x03030604;

        // プロジェクトデータが廃止されていない                   0x03030605
        public const int ESDB2_PROJECTDATANOTSCRAP_ERR = 0x03030605;

        // レコード追加処理に失敗しました                         0x03030606
        public const int ESDB2_PROJECTDATAADDFAIL_ERR = 0x03030606;

        // HDBファイルを読み込めない                              0x03030607
        public const int ESDB2_HDBFILEREADFAIL_ERR = 0x03030607;

        // HDBファイルを書き込めない                              0x03030608
        public const int ESDB2_HDBFILEWRITEFAIL_ERR = 0x03030608;

        // HDBファイルを削除できない                              0x03030609
        public const int ESDB2_HDBFILEDELETEFAIL_ERR = 0x03030609;

        // HDBファイルを改名できない                              0x0303060a
        public const int ESDB2_HDBFILERENAMEFAIL_ERR = 0x0303060a;
        
        //変更前処理実行無し  0x0303060b
        public const int ESDB2_STARTREADWRITEPROJECTDATANOTCALLED_ERR = 0x0303060b;

        /*---------貸出し管理(ESPrj2_CheckOut)エラー---------*/

        // チェックアウト情報が登録済であり貸出された状態である              0x03030701
        public const int ESDB2_PROJECTDATACHECKOUTED_ERR = 0x03030701;

        // チェックアウト情報が登録されていない（貸出されていない）          0x03030702
        public const int ESDB2_PROJECTDATANOTCHECKOUTED_ERR = 0x03030702;

        // チェックアウト情報が複数存在している                              0x03030703
        public const int ESDB2_CHECKOUTMULTIEXIST_ERR = 0x03030703;

        // チェックアウトするプロジェクトデータが存在している                0x03030704
        public const int ESDB2_CHECKOUTPROJECTDATAEXIST_ERR = 0x03030704;

        // 貸出中のプロジェクトに返却指示した（別のユーザがCOした場合）     0x03030705
        public const int ESDB2_CHECKINOUTDIFF_ERR = 0x03030705;

        // プロジェクトデータのフォルダ内にファイル等があり貸出出来ない		 0x03030706
        public const int ESDB2_CHECKOUTPROJECTDATAWITHFILE_ERR = 0x03030706;

        /*---------データ保護管理(ProjectDataProtection)エラー---------*/

        // 指定した名称に対する保護情報が存在しない                 0x03030801
        public const int ESDB2_PROJECTDATAPROTECTIONNOTEXIST_ERR = 0x03030801;

        // 指定した名称に対する保護情報が複数登録されている         0x03030802
        public const int ESDB2_PROJECTDATAPROTECTIONMULTIEXIST_ERR = 0x03030802;

        // 保護情報が既にあり追加が出来ない                         0x03030803
        public const int ESDB2_PROJECTDATAPROTECTIONEXIST_ERR = 0x03030803;

        // プロジェクトデータ上書き保護の権限が無い                 0x03030804
        public const int ESDB2_DATASAVENOTPERMIT_ERR = 0x03030804;

        // プロジェクトデータ表示保護の権限が無い                   0x03030805
        public const int ESDB2_DATAVIEWNOTPERMIT_ERR = 0x03030805;

        // プロジェクトデータ変更保護の権限が無い                   0x03030806
        public const int ESDB2_DATAEDITNOTPERMIT_ERR = 0x03030806;

        // リスト参照権限が無い。                                   0x03030807
        public const int ESDB2_DATALISTVIEWNOTPERMIT_ERR = 0x03030807;

        // データ参照権限が無い。                                   0x03030808
        public const int ESDB2_DATAREADNOTPERMIT_ERR = 0x03030808;

        // データ書込権限が無い。                                   0x03030809
        public const int ESDB2_DATAWRITENOTPERMIT_ERR = 0x03030809;

        // データ作成権限が無い。                                   0x0303080a
        public const int ESDB2_DATACREATENOTPERMIT_ERR = 0x0303080a;

        /*---------履歴関連(history)エラー---------*/

        // 履歴コメント欄が指定文字数を超えていた                   0x03030901
        public const int ESDB2_HISTORYCOMMENTWRONG_ERR = 0x03030901;

        // 指定した条件に該当する履歴が無い                         0x03030902
        public const int ESDB2_HISTORYNOTEXIST_ERR = 0x03030902;

        // 指定した条件に該当する履歴が複数登録されている           0x03030903
        public const int ESDB2_HISTORYMULTIEXIST_ERR = 0x03030903;

        // 最新履歴を削除しようとしている                           0x03030904
        public const int ESDB2_HISTORYLATEST_ERR = 0x03030904;

        // ラベルを操作できない                                     0x03030905
        public const int ESDB2_LABELOPERATIONNOTPERMIT_ERR = 0x03030905;

        // 履歴番号が定められた最大値を超えた                       0x03030906
        public const int ESDB2_HISTORYIDMAXOVER_ERR = 0x03030906;

        // 指定した情報に該当する保管履歴情報が見つからない        0x03030907
        public const int ESDB2_STOREDHISTORYNOTEXIST_ERR = 0x03030907;

        // 指定した情報に該当する保管履歴情報が複数登録されている 0x03030908
        public const int ESDB2_STOREDHISTORYMULTIEXIST_ERR = 0x03030908;

        /*---------ラベル管理(label)エラー---------*/

        // ラベル名称に使用出来ない文字を含んでいる               0x03030a01
        public const int ESDB2_LABELNAMEWRONG_ERR = 0x03030a01;

        // ラベルコメント欄に長い文字を記入している               0x03030a02
        public const int ESDB2_LABELCOMMENTWRONG_ERR = 0x03030a02;

        // 該当ラベルが無い                                       0x03030a03
        public const int ESDB2_LABELNOTEXIST_ERR = 0x03030a03;

        // 該当ラベルが複数がある                                 0x03030a04
        public const int ESDB2_LABELMULTIEXIST_ERR = 0x03030a04;

        // ラベル番号が最大値を超えた                             0x03030a05
        public const int ESDB2_LABELIDMAXOVER_ERR = 0x03030a05;

        // 既にラベルのリンク情報が登録済みであり追加が出来ない     0x03030a06
        public const int ESDB2_LINKLABELHISTORYEXIST_ERR = 0x03030a06;

        // 指定した条件に対応するラベル履歴リンク情報がない             0x03030a07
        public const int ESDB2_LINKLABELHISTORYNOTEXIST_ERR = 0x03030a07;

        // 指定した条件に対応するラベル履歴リンク情報が多重登録している 0x03030a08
        public const int ESDB2_LINKLABELHISTORYMULTIEXIST_ERR = 0x03030a08;

        /*---------XMLDB制御(base)エラー---------*/

        // XMLDBの排他オープンでの共有違反                          0x03030b01
        public const int ESDB2_XMLDBEXCLUSIVEOPEN_ERR = 0x03030b01;

        // XMLDBのオープンに失敗した                                0x03030b02
        public const int ESDB2_XMLDBOPENFAIL_ERR = 0x03030b02;

        // XMLのバージョンが対応外である                            0x03030b03
        public const int ESDB2_XMLDBNOTSUPPORT_ERR = 0x03030b03;

        // ファイルアクセスのタイムアウト                           0x03030b04
        public const int ESDB2_FILEOPENTIMEOUT_ERR = 0x03030b04;

        // XMLDBが壊れている                                        0x03030b05
        public const int ESDB2_XMLDBBROKEN_ERR = 0x03030b05;

        /*---------管理ファイル(base)---------*/

        // ファイルが既に存在している                   0x03030c01
        public const int ESDB2_FILEEXIST_ERR = 0x03030c01;

        // フォルダが既に存在している                   0x03030c02
        public const int ESDB2_FOLDEREXIST_ERR = 0x03030c02;

        // ファイルが存在していない                     0x03030c03
        public const int ESDB2_FILENOTEXIST_ERR = 0x03030c03;

        // ファイルのコピーが出来ない                   0x03030c04
        public const int ESDB2_FILECOPYFAIL_ERR = 0x03030c04;

        // フォルダが存在していない                     0x03030c05
        public const int ESDB2_FOLDERNOTEXIST_ERR = 0x03030c05;

        // フォルダのコピーが出来ない                   0x03030c06
        public const int ESDB2_FOLDERCOPYFAIL_ERR = 0x03030c06;

        // ファイルが削除できない                       0x03030c07
        public const int ESDB2_FILEDELETEFAIL_ERR = 0x03030c07;

        // フォルダが削除できない                       0x03030c08
        public const int ESDB2_FOLDERDELETEFAIL_ERR = 0x03030c08;

        // ファイルが作成できない                       0x03030c09
        public const int ESDB2_FILEMAKEFAIL_ERR = 0x03030c09;

        // フォルダが作成できない                       0x03030c0a
        public const int ESDB2_FOLDERMAKEFAIL_ERR = 0x03030c0a;

        // ファイルが改名できない                       0x03030c0b
        public const int ESDB2_FILERENAMEFAIL_ERR = 0x03030c0b;

        // フォルダが改名できない                       0x03030c0c
        public const int ESDB2_FOLDERRENAMEFAIL_ERR = 0x03030c0c;

        // ファイルの属性を変更出来ない                 0x03030c0d
        public const int ESDB2_SETATTRIBUTEFAIL_ERR = 0x03030c0d;

        // ファイルの属性が書き込み禁止である           0x03030c0e
        public const int ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR = 0x03030c0e;

        // 「Temp」フォルダー配下に「Easysocket」フォルダーが新規生成出来ない 0x03030c0f
        public const int ESDB2_CREATETEMPDIRECTORY_ERR = 0x03030c0f;

        // 「Temp」フォルダー配下に「Easysocket」フォルダーが削除出来ない 0x03030c10
        public const int ESDB2_DELETETEMPDIRECTORY_ERR = 0x03030c10;

        // ボリューム情報が取得出来ない     0x03030c11
        public const int ESDB2_GETVOLUMEINFORMATION_ERR = 0x03030c11;

        // 指定したフォルダが除外指定されている 0x03030c12
        public const int ESDB2_DIRECTORYEXCLUSION_ERR = 0x03030c12;

        // 「XMLDB冗長化指定環境」が開かれていない    0x03030c13
        public const int ESDB2_NOTOPENDUPFILEENVIRONMENT_ERR = 0x03030c13;

        // ファイルの圧縮が失敗した 0x03030c14
        public const int ESDB2_COMPRESSFILE_ERR = 0x03030c14;

        // ファイルの解凍が失敗した 0x03030c15
        public const int ESDB2_DECOMPRESSFILE_ERR = 0x03030c15;

        // 一般排他エラー 0x03030c16
        public const int ESDB2_GENERALEXCLUSION_ERR = 0x03030c16;

        // 一般排他以外のエラー 0x03030c17
        public const int ESDB2_NOTGENERALEXCLUSION_ERR = 0x03030c17;

        // ファイルが分割できない 0x03030c18
        public const int ESDB2_FILESPLIT_ERR = 0x03030c18;

        // 分割ファイルが連結できない 0x03030c19
        public const int ESDB2_FILECONCATENATE_ERR = 0x03030c19;

        // 致命的な理由でファイルの削除に失敗した    0x03030c1a
        public const int ESDB2_FATALFILEDELETE_ERR = 0x03030c1a;

        /*---------ファイルエクスポートインポート---------*/

        // ファイルの「エクスポート」に失敗した                         0x03030d01
        public const int ESDB2_EXPORTPROJECTFAIL_ERR = 0x03030d01;

        // ファイルの「インポート」に失敗した                           0x03030d02
        public const int ESDB2_IMPROTPROJECTFAIL_ERR = 0x03030d02;

        // エクスポートファイルの命名規則違反                           0x03030d03
        public const int ESDB2_EXPORTFILENAMEWRONG_ERR = 0x03030d03;

        // インポートファイルが無い                                     0x03030d04
        public const int ESDB2_IMPORTFILENOTEXIST_ERR = 0x03030d04;

        // 「プロジェクト情報格納XMLDB」が存在しないインポートファイル 0x03030d05
        public const int ESDB2_PROJECTXMLDBNOTEXIST_ERR = 0x03030d05;

        // インポートファイルの「プロジェクト情報格納XMLDB」のレコードが異常 0x03030d06
        public const int ESDB2_PROJECTRECORDWRONGINIMPORTFILE_ERR = 0x03030d06;

        // 最大サイズを超えて圧縮後プロジェクトデータをエクスポートしようとしている      0x03030d07
        public const int ESDB2_EXPROTFILEOVERMAXSIZE_ERR = 0x03030d07;

        // 分割サイズが分割エクスポートで許容する分割サイズ上限を超えている 0x03030d08
        public const int ESDB2_TOOLARGESPLITSIZE_ERR = 0x03030d08;

        // 分割エクスポートファイル数が上限を超えている 0x03030d09
        public const int ESDB2_TOOMANYNUMBERSOFSPLITEXPORTFILES_ERR = 0x03030d09;

        // 分割インポートファイルが全て揃っていない 0x03030d0a
        public const int ESDB2_NOTEXISTALLSPLITIMPORTFILES_ERR = 0x03030d0a;

        /*---------セキュリティキー管理(Security)エラー---------*/

        // キー情報のキーコードに使用できない文字列を含んでいる	0x03030e01
        public const int ESDB2_KEYCODEWRONG_ERR = 0x03030e01;

        // キー情報のキー名称に使用出来ない文字を含んでいる	0x03030e02
        public const int ESDB2_KEYNAMEWRONG_ERR = 0x03030e02;

        // キー情報の有効期限に使用できない文字列を含んでいる	0x03030e03
        public const int ESDB2_KEYDATEWRONG_ERR = 0x03030e03;

        // 該当するセキュリティキー情報がない	0x03030e04
        public const int ESDB2_SECURITYKEYNOTEXIST_ERR = 0x03030e04;

        // 該当するレコード情報が複数存在している	0x03030e05
        public const int ESDB2_SECURITYKEYMULTIEXIST_ERR = 0x03030e05;

        // 該当するレコード情報の追加に失敗した	0x03030e06
        public const int ESDB2_SECURITYKEYADDFAIL_ERR = 0x03030e06;

        // キー情報が一致していない	0x03030e07
        public const int ESDB2_SECURITYKEYNOTMATCH_ERR = 0x03030e07;

        // 認証していないマシンからXML更新しようとした	0x03030e08
        public const int ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR = 0x03030e08;
    }

}
