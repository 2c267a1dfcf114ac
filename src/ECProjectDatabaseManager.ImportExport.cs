/*
 * Moves one project between the open workspace and a single external file, in both directions.
 * Import unpacks the file into a scratch workspace home inside a temporary directory and reads its
 * project list, which must hold exactly one project. It then creates that project in this
 * manager's current workspace through a second manager instance and copies the unpacked files into
 * it. Export copies the chosen project into a scratch workspace home, trims its history according
 * to the history mode, and renames it back to its real name. It then writes every file of the
 * project folder into one output file, keeping the previous output as a .bak until the new copy
 * succeeds. The two Get...Info methods run only the unpacking step to read the packed project row,
 * and each method returns 0 or an ECEnumDefine.Error code.
 */
using System;
using System.IO;


namespace NorviLia
{
	/// ************************************************************************************
	///  
	///    ECProjectDatabaseManager Class
	/// 
	/// ************************************************************************************
	///  1 Overview
	///     Function
	///         Manage ECProjectDatabase manager as a whole
	/// 	
	/// ************************************************************************************
	public partial class ECProjectDatabaseManager 
	{
		/// ******************************************************************
		/// <summary>
		///  プロジェクトのインポートを行う
		/// </summary>
        /// <param name="szImportFileName">ファイルの絶対パス</param>
		/// <param name="szImportProjectName">インポートプロジェクト名</param>
		///	<returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ******************************************************************
        public int ImportProject(string szImportFileName, string szImportProjectName)
		{
			// iRet carries the result of each step and is the value returned at the end, so on
			// success it holds eIF_Success from whichever step ran last.
			int iRet = 0;							// 戻り値
			// During rollback after a failed copy, iRet2 takes the results of the project list
			// read and write, so iRet still holds the copy error that is returned.
			int iRet2 = 0;							// 戻り値用バックアップ
			string szTempDirectoryPath = string.Empty;			// テンポラリディレクトリパス名
			string szTempWorkspaceName = string.Empty;			// テンポラリWS名
			DSPROJECT.D_ProjectRow rowImportProject = null;		// インポートプロジェクト情報
			string szWorkspacehomePath = string.Empty;			// 移動先WSHOMEパス
			string szWorkspaceName = string.Empty;				// 移動先ＷＳ名
			string szProjectNewFullPath = string.Empty;			// PJフルパス
			string[] arrFiles = new string[] { };				// PJ配下のファイルリスト
			string szFileName = string.Empty;				// テンポラリＷＳ配下のファイル名

			// 事前チェック
			if(m_cWorkspaceMgr.IsOpen() == false){				// ＷＳ未オープン
				// An open workspace is required because the destination workspace home and
				// workspace names are read from this manager's own workspace managers further
				// down.
				return ((int)ECEnumDefine.Error.eIF_WSAccessError);
			}

			// ディレクトリサポートインスタンスの作成
			ECDirectorySupport cDirSupport;
			try {
				cDirSupport = new ECDirectorySupport();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 情報チェック
			iRet = LocalImportProjectInit(cDirSupport, szImportFileName, ref szTempDirectoryPath, ref szTempWorkspaceName, ref rowImportProject);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				if(string.Empty != szTempDirectoryPath) {
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				}
				return iRet;
			}

			// An empty name means the project keeps the name stored in the file's project list.
			// For example, a packed project named Alpha imported with "" is created as Alpha.
			if(string.Empty == szImportProjectName) {			// インポートプロジェクト名が空の場合は、ファイル内からプロジェクト名を取得
				szImportProjectName = rowImportProject.szName;
			}

			// WorkspaceHomeManagerを作成
			ECProjectDatabaseManager cDestProjDBMgr;
			try {
				// A separate manager instance opens the destination, so creating and opening the
				// new project does not change which project this instance has open.
				cDestProjDBMgr = new ECProjectDatabaseManager();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 移動先WSHOME存在チェック
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
			// The destination is the same workspace home and workspace this manager has open. A
			// failure here happens before anything is created, so only the scratch directory is
			// removed.
			iRet = cDestProjDBMgr.OpenWorkspacehome(szWorkspacehomePath);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// 移動先WS存在チェック
			m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);
			iRet = cDestProjDBMgr.OpenWorkspace(szWorkspaceName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			//ここまでで一通り存在チェックを行っている。新規作成で異常になる要因はファイルアクセス権のみである。
			//アクセス権をチェックしても、新規作成と削除で比較的時間がかかるためアクセス権チェックは行わないこととする
			//存在チェック時に余計なオブジェクトを生成させたくないので、再OPENしてプロジェクトを作成する。
			iRet = cDestProjDBMgr.CreateProject(szImportProjectName, rowImportProject.iProjectAttributeID);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// インポートプロジェクト名でプロジェクトを開く
			iRet = cDestProjDBMgr.OpenProject(szImportProjectName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				// From here on, each failure first removes the just-created project through this
				// instance's DeleteProject, then deletes the scratch directory.
				DeleteProject(szImportProjectName);
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// プロジェクトの属性がUserManageの場合はプロジェクトリストの属性値を更新する
			if(rowImportProject.bUserManage) {

				// 重複チェック
				if(cDestProjDBMgr.m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
					// projectlist.xmldup in the destination workspace folder guards the project
					// list. If it is already open, the new project is removed and the duplicate
					// error returned. Otherwise it is opened, held while the list is read,
					// switched to user-managed mode and written, and closed on each path out of
					// this block.
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return ((int)ECEnumDefine.Error.eIF_DuplicateUserManagedProjectExist);
				}
				// usermanaged属性の属性チェック
				if(!cDestProjDBMgr.m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return ((int)ECEnumDefine.Error.eIF_DuplicateFileOpenError);
				}
				// The list is read only after the guard file is open, so the read, the mode change
				// and the write all happen while it is held.
				iRet = cDestProjDBMgr.m_cProjectMgr.ReadProjectXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
				iRet = cDestProjDBMgr.m_cProjectMgr.SetUserManagedMode();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
				iRet = cDestProjDBMgr.m_cProjectMgr.WriteProjectXMLDB();
				// The guard file is closed before the write result is checked, so it is released
				// whether or not the write succeeded.
				cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
															"projectlist.xmldup");
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
			}

			// プロジェクト名の更新
			cDestProjDBMgr.m_cProjectMgr.SetProjectName(szImportProjectName);

			// プロジェクト配下へデータ転送
			cDestProjDBMgr.m_cProjectMgr.GetProjectFullPath(ref szProjectNewFullPath);

			// Projectフォルダ配下のファイルリスト取得
			arrFiles = Directory.GetFiles(szProjectNewFullPath);
			// 既にProject配下に存在するファイルをReadOnly属性解除後上書き
			for(int i = 0;i < arrFiles.Length;++i) {
				// Files already in the new project folder are made writable first, so the copy
				// below, which passes true to overwrite, can replace them.
				iRet = cDirSupport.SetFileAttributeWriteEnable(arrFiles[i]);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
			}
			// テンポラリWS配下のファイル取得
			arrFiles = Directory.GetFiles(Path.Combine(szTempDirectoryPath, szTempWorkspaceName));
			// 既にProject配下に存在するファイルをReadOnly属性解除後上書き
			for(int i = 0;i < arrFiles.Length;++i) {
				// Each file unpacked into the scratch workspace is copied flat into the project
				// folder. projectlist.xml is skipped because it is the packed project list that
				// init already read, not a project file.
				szFileName = Path.GetFileName(arrFiles[i]);
				// プロジェクトリストは除く
				if("projectlist.xml" != szFileName) {
					// copy
					iRet = cDirSupport.CopyFile(Path.Combine(szTempDirectoryPath, szTempWorkspaceName), 
										szProjectNewFullPath, 
										szFileName, 
										true);
					// On a copy failure, the project folder is deleted directly and the project's
					// entry is removed from the destination list under the same guard file. iRet
					// still holds the copy error, and that is what these paths return unless the
					// guard file is busy or cannot be opened.
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						// PJ削除
						cDirSupport.DeleteFolder(Path.GetDirectoryName(szProjectNewFullPath), szImportProjectName);
						// プロジェクトリストからも削除
						if(cDestProjDBMgr.m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
							// While the guard file is held elsewhere, the folder is already gone
							// but the list entry is left, and the duplicate error is returned
							// instead of the copy error.
							cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
							return ((int)ECEnumDefine.Error.eIF_DuplicateUserManagedProjectExist);
						}
						if(!cDestProjDBMgr.m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																	"projectlist.xmldup")) {
							cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
							return ((int)ECEnumDefine.Error.eIF_DuplicateFileOpenError);
						}
						iRet2 = cDestProjDBMgr.m_cProjectMgr.ReadProjectXMLDB();
						if(iRet2 != (int)ECEnumDefine.Error.eIF_Success) {
							cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																	"projectlist.xmldup");
							cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
							return iRet;
						}
						// The entry is dropped through the destination manager's project list, and
						// the write result in iRet2 is not checked, so the copy error is returned
						// either way.
						cDestProjDBMgr.m_cProjectMgr.DeleteProject(szImportProjectName);
						iRet2 = cDestProjDBMgr.m_cProjectMgr.WriteProjectXMLDB();
						cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
						cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
						return iRet;
					}
				}
			}
			// On success the scratch directory, which contains the whole scratch workspace home,
			// is deleted.
			cDirSupport.DeleteTempDirectory(szTempDirectoryPath);

			return iRet;
		}

		/// ******************************************************************
		/// <summary>
		///  プロジェクトのインポート情報を取得を行う
		/// </summary>
        /// <param name="szImportFileName">ファイルの絶対パス</param>
        /// <param name="rowProject">プロジェクト情報を格納するテーブル</param>
		///	<returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ******************************************************************
        public int GetImportProjectInfo(string szImportFileName, ref DSPROJECT.D_ProjectRow rowProject)
		{
			int iRet = 0;											// 戻り値
			string szTempDirectoryPath = string.Empty;				// テンポラリディレクトリパス名
			string szTempWorkspaceName = string.Empty;				// テンポラリWS名
			DSPROJECT.D_ProjectRow rowImportProject = null;			// インポートプロジェクト情報

			// ディレクトリサポートインスタンスの作成
			ECDirectorySupport cDirSupport;
			try {
				// Unlike the import methods, this one needs no open workspace, because it only
				// reads the packed file.
				cDirSupport = new ECDirectorySupport();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 情報チェック
			iRet = LocalImportProjectInit(cDirSupport, szImportFileName, ref szTempDirectoryPath, ref szTempWorkspaceName, ref rowImportProject);

			// The scratch files are needed only to read the row, so they are deleted whether or
			// not init succeeded.
			if(string.Empty != szTempDirectoryPath) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
			}
			
			// rowProject is replaced only on success with a row. On failure the caller's row is
			// left as it was.
			if(iRet == (int)ECEnumDefine.Error.eIF_Success && rowImportProject != null) {
				rowProject = rowImportProject;
			}
			return iRet;
		}

		/// ******************************************************************
		/// <summary>
		///  プロジェクトインポート情報取得処理
		/// </summary>
		/// <param name="cDirSupport">ディレクトリ支援クラス</param>
		/// <param name="szImportFileName">インポートファイルの絶対パス</param>
		/// <param name="szTempDirectoryPath">テンポラリディレクトリパス名</param>
		/// <param name="szTempWorkspaceName">テンポラリＷＳ名</param>
		/// <param name="rowImportProject">プロジェクト情報</param>
		///	<returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ******************************************************************
        private int LocalImportProjectInit(ECDirectorySupport cDirSupport, string szImportFileName, 
															ref string szTempDirectoryPath, ref string szTempWorkspaceName, ref DSPROJECT.D_ProjectRow rowImportProject)
		{
			int iRet = 0;							// 戻り値
			string szImportFileFolder = String.Empty;				// インポートパス
			string szImportFileFile = String.Empty;					// インポートファイル
			string szTempWorkspacePath = string.Empty;				// テンポラリワークスペースパス
			DSPROJECT.D_ProjectRow[] rowProjects = new DSPROJECT.D_ProjectRow[]{};					// プロジェクト情報
			string szConcatenateTempDir = string.Empty;					// テンポラリフォルダフルパス
			bool bWorkspacehomeCreated = false;										// 他作業エラー発生ワークスペースホームフラグ

			// ファイルの存在チェック
			try {
				// Path.GetDirectoryName and Path.GetFileName throw on an invalid path, and that is
				// reported the same way as a missing file.
				szImportFileFolder = Path.GetDirectoryName(szImportFileName);
				szImportFileFile = Path.GetFileName(szImportFileName);
			}
			catch {
				return ((int)ECEnumDefine.Error.eIF_ImportFileNotExistError);
			}
			if(!cDirSupport.CheckFileExist(szImportFileFolder, szImportFileFile)){
				return ((int)ECEnumDefine.Error.eIF_ImportFileNotExistError);
			} 

			// テンポラリディレクトリを作成し、パス名を取得する。
			iRet = cDirSupport.CreateTempDirectory(ref szTempDirectoryPath);
			if((iRet != (int)ECEnumDefine.Error.eIF_Success) ||
				(string.Empty == szTempDirectoryPath)){
				return ((int)ECEnumDefine.Error.eIF_AccessableDriveManyError);
			}

			// WorkspacehomeManagerを作成
			ECProjectDatabaseManager cDBMgr;
			try {
				cDBMgr = new ECProjectDatabaseManager();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// WSHOMEを生成
			iRet = cDBMgr.CreateWorkspacehome(szTempDirectoryPath);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDBMgr.DeleteWorkspacehome(szTempDirectoryPath);
				return iRet;
			}
			// bWorkspacehomeCreated is set once the workspace home exists. This lets a failed workspace creation
			// remove the home as well.
			bWorkspacehomeCreated = true;

			// WSHOMEを開く
			iRet = cDBMgr.OpenWorkspacehome(szTempDirectoryPath);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}

			// テンポラリWSを生成
			szTempWorkspaceName = "TempWorkspace";
			// The name is also passed back to the caller, which combines it with
			// szTempDirectoryPath to find the unpacked files.
			iRet = cDBMgr.CreateWorkspace(szTempWorkspaceName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDBMgr.DeleteWorkspace(szTempWorkspaceName);
				if(bWorkspacehomeCreated) {
					cDBMgr.DeleteWorkspacehome(szTempDirectoryPath);
				}
				return iRet;
			}

			// WSフルパスを取得
			szTempWorkspacePath = Path.Combine(szTempDirectoryPath, szTempWorkspaceName);

			// TempWSのprojectlist.xmlを削除する
			iRet = cDirSupport.DeleteFile(szTempWorkspacePath, "projectlist.xml");
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}

			// ファイル結合用にさらにテンポラリディレクトリを生成する
			iRet = cDirSupport.CreateTempDirectory(ref szConcatenateTempDir);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success ||
				string.Empty == szConcatenateTempDir){
				return iRet;
			}

			// 結合ファイル処理
			iRet = cDirSupport.ConcatenateFiles(
												Path.GetDirectoryName(szImportFileName)
												,szConcatenateTempDir
												,Path.GetFileName(szImportFileName)
												);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return iRet;
			}
			
			// 結合ファイルフルパス
			szImportFileName = Path.Combine(szConcatenateTempDir, Path.GetFileName(szImportFileName));

			// ファイル解凍
			if(!cDirSupport.Decompress(szImportFileName, szTempWorkspacePath)){
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return ((int)ECEnumDefine.Error.eIF_DecompressFileError);
			}
			// 解凍ファイルが得られているかチェック
			if(!cDirSupport.CheckFileExist(szTempWorkspacePath, @"projectlist.xml")){
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return ((int)ECEnumDefine.Error.eIF_DecompressNotFileError);
			}

			// 取得したprojectlistを読込む
			iRet = cDBMgr.OpenWorkspace(szTempWorkspaceName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return iRet;
			}
			iRet = cDBMgr.m_cProjectMgr.ReadProjectXMLDB();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return iRet;
			}
			// 取得したprojectlistよりプロジェクト情報を取得する
			iRet = cDBMgr.m_cProjectMgr.GetProjectList((int)ECEnumDefine.ProjectReferenceMode.eProjectAll, 
																	ref rowProjects);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return ((int)ECEnumDefine.Error.eIF_ExportFileInfoError);
			}
			// A valid import file holds exactly one project, and zero or several are rejected. For
			// example, a list with two projects returns eIF_ExportFileInfoError.
			if(1 != rowProjects.Length) {
				cDirSupport.DeleteTempDirectory(szConcatenateTempDir);
				return ((int)ECEnumDefine.Error.eIF_ExportFileInfoError);
			}
			// rowImportProject is assigned only here, so on any earlier failure the caller's
			// variable keeps its prior value.
			rowImportProject = rowProjects[0];

			// テンポラリ解凍ファイルを削除
			cDirSupport.DeleteTempDirectory(szConcatenateTempDir);

			return iRet;
		}

		/// ***********************************************************
		/// <summary>
		/// プロジェクトの単一ファイル形式エクスポートを行う
		/// </summary>
		/// <param name="szExportFileName">エクスポートファイル名</param>
		/// <param name="szExportProjectName">WS配下のプロジェクト名</param>
		/// <param name="iHistoryMode">履歴モード</param>
		/// <param name="bOverWriteFlag">同一ファイル名の上書き指示フラグ(TRUE：上書きする)</param>
		/// <returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ***********************************************************
        public int ExportOneFileFormatProject(string szExportFileName, string szExportProjectName, 
															int iHistoryMode, bool bOverWriteFlag)
		{
			// Result codes of cStructUtil.Write. A sharing violation is retried, while any other
			// nonzero code fails the export.
			const int iRcdSuccess = 0;				// 書込結果：正常
			const int iRcdSharingViolation = ECDefine.COMERR_STG_E_SHAREVIOLATION;		// 書込結果：共有違反
			int iRet = 0;							// 戻り値
			string szExportFolder = string.Empty;				// エクスポートファイル名のフォルダ部分
			string szExportFile = string.Empty;				// エクスポートファイル名のファイル部分
			DSPROJECT.D_ProjectRow rowExportProject = null;			// エクスポートプロジェクト情報
			string szWorkspacehomePath = string.Empty;		// クロップ先WSHOMEフルパス
			string szCropWorkspaceName = string.Empty;		// クロップ先WS名
			string[] arrFiles = new string[] { };			// クロップ先deleteReadOnly付加ファイルパス
			string szCropTempFolder = string.Empty;			// テンポラリフォルダフルパス
			// Fixed names for the scratch workspace and project. The copy is renamed back to
			// szExportProjectName before packing.
			string szTempCropWS = "Workspace";				// クロップ先WS名
			string szTempCropProject = "Project";			// クロップ先プロジェクト名
			string szCropWorkspacePath = string.Empty;		// クロップ先WSフルパス
			string szCropProjectPath = string.Empty;			// クロップ先PJフルパス
			string szCompTempDirectory = string.Empty;		// 圧縮テンポラリフォルダ
			string[] arrCompFiles = new string[] { };			// 圧縮対象ファイルパス
			// LocalDeleteProjectdataUnnecessary sets this when history removal also removed
			// project data. Only then are the two project data files rewritten.
			bool bHistoryFlag = false;				// 履歴情報再読み込みフラグ
			long iSizeFile;							// 履歴ファイルサイズ
			StructuredUtil.ECStructuredUtil cStructUtil;			// ファイル操作支援クラス
			byte[] arrBuf;							// 書込テキストデータ
			uint iWriteSize;						// 書込テキストサイズ
			System.DateTime dtStart;						// リトライ開始時間
			System.TimeSpan dtTime;							// リトライ待機時間
			FileAttributes csFileAttr;					// ファイルアクセス属性バッファ

			// 事前チェック
			if(m_cWorkspaceMgr.IsOpen() == false){				// ＷＳ未オープン
				return ((int)ECEnumDefine.Error.eIF_WSAccessError);
			}

			// ディレクトリサポートインスタンスの作成
			ECDirectorySupport cDirSupport;
			try {
				cDirSupport = new ECDirectorySupport();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 出力ファイル存在チェック
			if(!cDirSupport.CheckExportFileName(szExportFileName)) {
				return((int)ECEnumDefine.Error.eIF_ExportFileParamNGError);
			}
			szExportFile = Path.GetFileName(szExportFileName);
			szExportFolder = Path.GetDirectoryName(szExportFileName);
			// 同一名のフォルダ存在時はエラー
			if(cDirSupport.CheckFolderExist(szExportFolder, szExportFile)) {
				return((int)ECEnumDefine.Error.eIF_ExportFolderExistError);
			}
			if(cDirSupport.CheckFileExist(szExportFolder, szExportFile) && false == bOverWriteFlag ) {
				return((int)ECEnumDefine.Error.eIF_ExportFileExistError);
			}

			// プロジェクトリスト情報チェック
			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}
			iRet = m_cProjectMgr.GetProjectInfo(szExportProjectName, ref rowExportProject);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}

			// クロップ処理準備
			// WorkspacehomeManagerを作成
			ECProjectDatabaseManager cCropProjDBMgr;
			try {
				// A separate manager opens the source, so the crop and the later reopen on the
				// scratch home leave this instance's open workspace untouched.
				cCropProjDBMgr = new ECProjectDatabaseManager();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
			m_cWorkspaceMgr.GetWorkspaceName(ref szCropWorkspaceName);

			iRet = cCropProjDBMgr.OpenWorkspacehome(szWorkspacehomePath);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}
			iRet = cCropProjDBMgr.OpenWorkspace(szCropWorkspaceName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}
			// プロジェクトOPEN
			iRet = cCropProjDBMgr.OpenProject(szExportProjectName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
			}

			// クロップ
			// テンポラリディレクトリの作成
			iRet = cDirSupport.CreateTempDirectory(ref szCropTempFolder);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success ||
				string.Empty == szCropTempFolder){
				return ((int)ECEnumDefine.Error.eIF_AccessableDriveManyError);
			}
			// The opened project is copied into the scratch folder as workspace "Workspace" with
			// project "Project". The copied project files are then made writable so the history
			// rewrite can change them.
			iRet = cCropProjDBMgr.CopyProjectWithUserHistory(szCropTempFolder, szTempCropWS, szTempCropProject);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// プロジェクトフォルダ配下のファイル属性を更新
			arrFiles = Directory.GetFiles(Path.Combine(Path.Combine(szCropTempFolder, szTempCropWS), szTempCropProject));
			for(int i = 0;i < arrFiles.Length;++i) {
				iRet = cDirSupport.SetFileAttributeWriteEnable(arrFiles[i]);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					return iRet;
				}
			}
			// The crop manager closes the source project, workspace and home in that order and
			// then reopens on the scratch folder as its workspace home. Every read and write below
			// therefore acts on the copy, never on the source project.
			iRet = cCropProjDBMgr.CloseProject();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}
			iRet = cCropProjDBMgr.CloseWorkspace();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}
			iRet = cCropProjDBMgr.CloseWorkspacehome();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// テンポラリHOMEを再読込
			iRet = cCropProjDBMgr.OpenWorkspacehome(szCropTempFolder);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}
			// ＷＳ再OPEN
			iRet = cCropProjDBMgr.OpenWorkspace(szTempCropWS);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// プロジェクトOPEN
			iRet = cCropProjDBMgr.OpenProject(szTempCropProject);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// 履歴モード確認
			switch(iHistoryMode)
			{
				// 履歴有り後者以外
			case 0:		// eHistoryWithAffairs
			case 1:		// eHistoryWithJustDateAffairs
				// 履歴情報関連データの立ち上げ
				// ラベル情報
				iRet = cCropProjDBMgr.m_cLabelMgr.ReadXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// ラベル情報(LinkLabelProject)
				iRet = cCropProjDBMgr.m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// 履歴情報
				iRet = cCropProjDBMgr.m_cHistoryMgr.ReadStoredXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// プロジェクトデータ
				iRet = cCropProjDBMgr.m_cProjectdataMgr.ReadProjectdataXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// プロジェクトデータ(Protection)
				iRet = cCropProjDBMgr.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}

				// 履歴情報再編
				iRet = cCropProjDBMgr.m_cHistoryMgr.DeleteAllHistory(iHistoryMode);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}

				// 履歴削除に伴うProSetDataクリーン処理
				iRet = cCropProjDBMgr.LocalDeleteProjectdataUnnecessary(ref bHistoryFlag);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}

				// 履歴情報回り下書き
				// ラベル情報
				iRet = cCropProjDBMgr.m_cLabelMgr.WriteXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// ラベル情報(LinkLabelProject)
				iRet = cCropProjDBMgr.m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}
				// 履歴情報
				iRet = cCropProjDBMgr.m_cHistoryMgr.WriteStoredXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					break;
				}

				// 履歴削除が発生している場合はデータ下書き処理
				if(true == bHistoryFlag) {
					// プロジェクトデータ
					iRet = cCropProjDBMgr.m_cProjectdataMgr.WriteProjectdataXMLDB();
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						break;
					}
					// プロジェクトデータ(Protection)
					iRet = cCropProjDBMgr.m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						break;
					}
				}
				break;

				// 履歴なし
			case 3:		// eHistoryLatestRevision
				// Mode 3 keeps the copied files as they are. Mode 2 and any other value go to
				// default and fail with eIF_NoSupportError; for example, iHistoryMode 2 returns
				// that error after the scratch folder is deleted.
				break;
			default:
				iRet = (int)ECEnumDefine.Error.eIF_NoSupportError;
				break;
			}
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// チェックアウト情報回り下書き
			iRet = cCropProjDBMgr.m_cProjectdataMgr.WriteProjectdataCheckoutXMLDB();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// プロジェクトをクローズ
			iRet = cCropProjDBMgr.CloseProject();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// ProjectList書き換え
			iRet = cCropProjDBMgr.m_cProjectMgr.ReadProjectXMLDB();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}
			iRet = cCropProjDBMgr.m_cProjectMgr.RenameProject(szTempCropProject, szExportProjectName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}
			iRet = cCropProjDBMgr.m_cProjectMgr.WriteProjectXMLDB();
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// Workspace配下のprojectlist.xmlをProject配下へコピー
			szCropWorkspacePath = Path.Combine(szCropTempFolder, szTempCropWS);
			szCropProjectPath = Path.Combine(szCropWorkspacePath, szTempCropProject);
			// projectlist.xml is copied into the project folder so it is packed with the project
			// files. Import rejects a file whose unpacked contents lack it.
			iRet = cDirSupport.CopyFile(szCropWorkspacePath, szCropProjectPath, "projectlist.xml", true);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// 圧縮テンポラリディレクトリを作成
			iRet = cDirSupport.CreateTempDirectory(ref szCompTempDirectory);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success ||
				string.Empty == szCompTempDirectory){
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				return iRet;
			}

			// ファイル分割(2度押し分割対策含む)
			iSizeFile = 0;
			// The size of the project's _hdb file decides splitting. Above 133169152 bytes (127 ×
			// 1048576), the file is split with 67108864 (64 × 1048576) as the size argument, and
			// the pieces are copied into the project folder so they are packed below. A _hdb of
			// exactly 133169152 bytes is not split.
			System.IO.FileInfo fi = new System.IO.FileInfo(Path.Combine(szCropProjectPath, "_hdb"));
			iSizeFile = fi.Length;			// 履歴
			if(133169152 < iSizeFile) {			// 127MB
				string szTempFolder = string.Empty;
				iRet = cDirSupport.CreateTempDirectory(ref szTempFolder);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					cDirSupport.DeleteTempDirectory(szTempFolder);
					return iRet;
				}

				// ファイル分割(Project配下)
				iRet = cDirSupport.SplitFile(szCropProjectPath, szTempFolder, "_hdb", 67108864);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					cDirSupport.DeleteTempDirectory(szTempFolder);
					return iRet;
				}

				// 分割ファイルリスト取得
				iRet = cDirSupport.GetFileFolderList(szTempFolder, out arrCompFiles);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					cDirSupport.DeleteTempDirectory(szTempFolder);
					return iRet;
				}

				// Projectへ出力
				for(int i = 0;i < arrCompFiles.Length;++i) {
					iRet = cDirSupport.CopyFile(szTempFolder, szCropProjectPath, 
									   Path.GetFileName(arrCompFiles[i].ToString()), true);
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						cDirSupport.DeleteTempDirectory(szCropTempFolder);
						cDirSupport.DeleteTempDirectory(szCompTempDirectory);
						cDirSupport.DeleteTempDirectory(szTempFolder);
						return iRet;
					}
				}
				// The split folder is no longer needed once its pieces are in the project folder.
				cDirSupport.DeleteTempDirectory(szTempFolder);
			}

			// ファイル結合準備
			try {
				cStructUtil = new StructuredUtil.ECStructuredUtil();
			}
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// フォルダ配下のファイル取得
			iRet = cDirSupport.GetFileFolderList(szCropProjectPath, out arrCompFiles);			// PJ配下のファイル取得(履歴含む)
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				cDirSupport.DeleteTempDirectory(szCompTempDirectory);
				return iRet;
			}
			for(int i = 0;i < arrCompFiles.Length;++i) {
				// 初期化
				arrBuf = null;
				iWriteSize = 0;
				// Entries that are not files, such as subfolders, fail this existence check and
				// are not written.
				if(cDirSupport.CheckFileExist(szCropProjectPath, Path.GetFileName(arrCompFiles[i].ToString()))) {	// ファイルかどうか
					// ファイルの読込み
					iRet = cDirSupport.ReadFile(szCropProjectPath, Path.GetFileName(arrCompFiles[i].ToString()), 
																							ref arrBuf); // Projectフォルダ配下
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						cDirSupport.DeleteTempDirectory(szCropTempFolder);
						cDirSupport.DeleteTempDirectory(szCompTempDirectory);
						return iRet;
					}

					// ファイルの書き込み
					iWriteSize = (uint)arrBuf.Length;
					dtStart = System.DateTime.Now;
					while(true) {
						// Each file is written into the output file at
						// szCompTempDirectory\szExportFile under its own file name. A sharing
						// violation is retried every FILEMUTEXSLEEPMSEC milliseconds until more
						// than FILEMUTEXWAITSEC seconds have passed since dtStart. A negative
						// elapsed time, from the clock moving back, also ends the retries.
						iRet = cStructUtil.Write(Path.Combine(szCompTempDirectory, szExportFile), 
										Path.GetFileName(arrCompFiles[i].ToString()), arrBuf, ref iWriteSize);
						if(iRet == iRcdSharingViolation) {
							dtTime = System.DateTime.Now - dtStart;
							if(dtTime.TotalSeconds > ECDefine.FILEMUTEXWAITSEC || dtTime.TotalSeconds < 0) {
								cDirSupport.DeleteTempDirectory(szCropTempFolder);
								cDirSupport.DeleteTempDirectory(szCompTempDirectory);
								return ((int)ECEnumDefine.Error.eIF_ExportRetryError);
							}
							System.Threading.Thread.Sleep(ECDefine.FILEMUTEXSLEEPMSEC);
						} else {
							if(iRet != iRcdSuccess) {
								cDirSupport.DeleteTempDirectory(szCropTempFolder);
								cDirSupport.DeleteTempDirectory(szCompTempDirectory);
								return ((int)ECEnumDefine.Error.eIF_ExportWriteError);
							}
							break;
						}
					}
				}
			}

			// 結合ファイル存在チェック
			if(!cDirSupport.CheckFileExist(szCompTempDirectory, szExportFile)) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				cDirSupport.DeleteTempDirectory(szCompTempDirectory);
				return ((int)ECEnumDefine.Error.eIF_ExportWriteError);
			} 

			// ファイル上書き属性チェック
			csFileAttr = 0;
			// The built file must open with FileMode.Create and FileAccess.Write before any
			// existing output at the destination is touched.
			if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szCompTempDirectory, szExportFile), 
						FileMode.Create, FileAccess.Write, ref csFileAttr)) {
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				cDirSupport.DeleteTempDirectory(szCompTempDirectory);
				return ((int)ECEnumDefine.Error.eIF_ExportOpenError);
			}

			// 二世代目が存在する場合は削除
			if(cDirSupport.CheckFileExist(szExportFolder, szExportFile + ".bak")) {
				iRet = cDirSupport.DeleteFile(szExportFolder, szExportFile + ".bak");
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					return iRet;
				}
			}
			if(cDirSupport.CheckFileExist(szExportFolder, szExportFile)) {

				// ファイル上書き属性チェック
				csFileAttr = 0;
				if(!cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szExportFolder, szExportFile), 
							FileMode.Create, FileAccess.Write, ref csFileAttr)) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					return ((int)ECEnumDefine.Error.eIF_ExportOpenError);
				}
				// 一世代退避
				iRet = cDirSupport.RenameFile(szExportFolder, szExportFile, szExportFile + ".bak");
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDirSupport.DeleteTempDirectory(szCropTempFolder);
					cDirSupport.DeleteTempDirectory(szCompTempDirectory);
					return iRet;
				}
			} 

			// ファイル出力
			iRet = cDirSupport.CopyFile(szCompTempDirectory, szExportFolder, szExportFile, true);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				// ファイルが取りえていたら削除
				cDirSupport.DeleteFile(szExportFolder, szExportFile);
				// 存在し得ていたら一世代目を戻す
				cDirSupport.RenameFile(szExportFolder, szExportFile + ".bak", szExportFile);
				cDirSupport.DeleteTempDirectory(szCropTempFolder);
				cDirSupport.DeleteTempDirectory(szCompTempDirectory);
				return iRet;
			}

			// 退避ファイルを削除
			cDirSupport.DeleteFile(szExportFolder, szExportFile + ".bak");

			// 圧縮テンポラリディレクトリを削除
			cDirSupport.DeleteTempDirectory(szCropTempFolder);
			cDirSupport.DeleteTempDirectory(szCompTempDirectory);

			// iRet is eIF_Success from the final CopyFile here.
			return iRet;
		}

		/// ***********************************************************
		/// <summary>
		/// プロジェクトの単一ファイル形式エクスポートを行う
		/// </summary>
		/// <param name="szExportFileName">エクスポートファイル名</param>
		/// <param name="iExportProjectID">WS配下のプロジェクトID</param>
		/// <param name="iHistoryMode">履歴モード</param>
		/// <param name="bOverWriteFlag">同一ファイル名の上書き指示フラグ(TRUE：上書きする)</param>
		/// <returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ***********************************************************
        public int ExportOneFileFormatProject(string szExportFileName, int iExportProjectID, 
															int iHistoryMode, bool bOverWriteFlag)
		{
			int iRet = 0;							// 戻り値
			string szExportProjectName = string.Empty;						// プロジェクト名

			// プロジェクト名を取得
			iRet = m_cProjectMgr.LookupProjectNameFromID(iExportProjectID, ref szExportProjectName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				return iRet;
            }

            // エクスポートを行う
            return ExportOneFileFormatProject(szExportFileName, szExportProjectName, iHistoryMode, bOverWriteFlag);
		}

		/// ***********************************************************
		/// <summary>
		/// プロジェクトの単一ファイル形式インポートを行う
		/// </summary>
		/// <param name="szImportFileName">インポートファイルの絶対パス</param>
		/// <param name="szImportProjectName">インポートプロジェクト名</param>
		/// <returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
		/// ***********************************************************
        public int ImportOneFileFormatProject(string szImportFileName, string szImportProjectName)
		{
			// The steps match ImportProject, except for the init call, which here takes false as
			// its third argument.
			int iRet = 0;							// 戻り値
			// iTemp takes the rollback list read and write results, so iRet keeps the copy error
			// that is returned.
			int iTemp = 0;							// 戻り値用バックアップ
			string szTempDirectoryPath = string.Empty;				// テンポラリディレクトリパス名
			string szTempWorkspaceName = string.Empty;				// テンポラリWS名
			DSPROJECT.D_ProjectRow rowImportProject = null;			// インポートプロジェクト情報
			string szWorkspacehomePath = string.Empty;				// 移動先WSHOMEパス
			string szWorkspaceName = string.Empty;					// 移動先ＷＳ名
			string szProjectNewFullPath = string.Empty;				// PJフルパス
			string[] arrFiles = new string[] { };							// PJ配下のファイルリスト
			string szFileName = string.Empty;					// テンポラリＷＳ配下のファイル名

			// 事前チェック
			if(m_cWorkspaceMgr.IsOpen() == false){				// ＷＳ未オープン
				return ((int)ECEnumDefine.Error.eIF_WSAccessError);
			}

			// ディレクトリサポートインスタンスの作成
			ECDirectorySupport cDirSupport;
			try {
				cDirSupport = new ECDirectorySupport();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 情報チェック
			iRet = LocalImportOneFileFormatProjectInit(cDirSupport, szImportFileName, false, ref szTempDirectoryPath, ref szTempWorkspaceName, ref rowImportProject);
			// On failure, any scratch directory reported back through szTempDirectoryPath is
			// deleted before returning.
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				if(string.Empty != szTempDirectoryPath) {
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				}
				return iRet;
			}

			if(string.Empty == szImportProjectName) {			// インポートプロジェクト名が空の場合は、ファイル内からプロジェクト名を取得
				// As in ImportProject, an empty name takes the name from the packed project row.
				szImportProjectName = rowImportProject.szName;
			}

			// WorkspaceHomeManagerを作成
			ECProjectDatabaseManager cDestProjDBMgr;
			try {
				cDestProjDBMgr = new ECProjectDatabaseManager();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 移動先WSHOME存在チェック
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);
			// The destination is this manager's own workspace home and workspace, opened on a
			// separate instance.
			iRet = cDestProjDBMgr.OpenWorkspacehome(szWorkspacehomePath);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// 移動先WS存在チェック
			m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);
			iRet = cDestProjDBMgr.OpenWorkspace(szWorkspaceName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			//ここまでで一通り存在チェックを行っている。新規作成で異常になる要因はファイルアクセス権のみである。
			//アクセス権をチェックしても、新規作成と削除で比較的時間がかかるためアクセス権チェックは行わないこととする
			//存在チェック時に余計なオブジェクトを生成させたくないので、再OPENしてプロジェクトを作成する。
			iRet = cDestProjDBMgr.CreateProject(szImportProjectName, rowImportProject.iProjectAttributeID);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// インポートプロジェクト名でプロジェクトを開く
			iRet = cDestProjDBMgr.OpenProject(szImportProjectName);
			if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
				DeleteProject(szImportProjectName);
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
				return iRet;
			}

			// プロジェクトの属性がUserManageの場合はプロジェクトリストの属性値を更新する
			if(rowImportProject.bUserManage) {

				// 重複チェック
				if(cDestProjDBMgr.m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
					// The projectlist.xmldup guard works as in ImportProject, held across the list
					// read, the user-managed switch and the write.
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return ((int)ECEnumDefine.Error.eIF_DuplicateUserManagedProjectExist);
				}
				// usermanaged属性の属性チェック
				if(!cDestProjDBMgr.m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return ((int)ECEnumDefine.Error.eIF_DuplicateFileOpenError);
				}
				iRet = cDestProjDBMgr.m_cProjectMgr.ReadProjectXMLDB();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
				iRet = cDestProjDBMgr.m_cProjectMgr.SetUserManagedMode();
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
				iRet = cDestProjDBMgr.m_cProjectMgr.WriteProjectXMLDB();
				cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
															"projectlist.xmldup");
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
			}

			// プロジェクト名の更新
			cDestProjDBMgr.m_cProjectMgr.SetProjectName(szImportProjectName);

			// プロジェクト配下へデータ転送
			cDestProjDBMgr.m_cProjectMgr.GetProjectFullPath(ref szProjectNewFullPath);

			// Projectフォルダ配下のファイルリスト取得
			arrFiles = Directory.GetFiles(szProjectNewFullPath);
			// 既にProject配下に存在するファイルをReadOnly属性解除後上書き
			for(int i = 0;i < arrFiles.Length;++i) {
				// Existing project files are made writable so the overwriting copy below can
				// replace them.
				iRet = cDirSupport.SetFileAttributeWriteEnable(arrFiles[i]);
				if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
					DeleteProject(szImportProjectName);
					cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
					return iRet;
				}
			}
			// テンポラリWS配下のファイル取得
			arrFiles = Directory.GetFiles(Path.Combine(szTempDirectoryPath, szTempWorkspaceName));
			// 既にProject配下に存在するファイルをReadOnly属性解除後上書き
			for(int i = 0;i < arrFiles.Length;++i) {
				// Every unpacked file except projectlist.xml is copied flat into the new project
				// folder.
				szFileName = Path.GetFileName(arrFiles[i]);
				// プロジェクトリストは除く
				if("projectlist.xml" != szFileName) {
					// copy
					iRet = cDirSupport.CopyFile(Path.Combine(szTempDirectoryPath, szTempWorkspaceName), 
											szProjectNewFullPath, szFileName, true);
					// On a copy failure, the project folder is deleted and its list entry removed
					// under the guard file, as in ImportProject.
					if(iRet != (int)ECEnumDefine.Error.eIF_Success) {
						// PJ削除
						cDirSupport.DeleteFolder(Path.GetDirectoryName(szProjectNewFullPath), szImportProjectName);
						// プロジェクトリストからも削除
						if(cDestProjDBMgr.m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup")) {
							return ((int)ECEnumDefine.Error.eIF_DuplicateUserManagedProjectExist);
						}
						if(!cDestProjDBMgr.m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																	"projectlist.xmldup")) {
							return ((int)ECEnumDefine.Error.eIF_DuplicateFileOpenError);
						}
						iTemp = cDestProjDBMgr.m_cProjectMgr.ReadProjectXMLDB();
						if(iTemp != (int)ECEnumDefine.Error.eIF_Success) {
							cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																	"projectlist.xmldup");
							return iRet;
						}
						cDestProjDBMgr.m_cProjectMgr.DeleteProject(szImportProjectName);
						iTemp = cDestProjDBMgr.m_cProjectMgr.WriteProjectXMLDB();
						cDestProjDBMgr.m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), 
																"projectlist.xmldup");
						cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
						return iRet;
					}
				}
			}
			// On success the scratch directory holding the unpacked workspace is deleted and
			// eIF_Success is returned.
			cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
			return iRet;
		}

		/// <summary>
		///  プロジェクトのインポート情報を取得を行う
		/// </summary>
		/// <param name="szImportFileName">ファイルの絶対パス</param>
		/// <param name="rowProject">プロジェクト情報を格納するテーブル</param>
		///	<returns>
		///     0：正常
		///     0以外：エラー
		/// </returns>
        public int GetImportOneFileFormatProjectInfo(string szImportFileName, ref DSPROJECT.D_ProjectRow rowProject)
		{
			// This only reads the packed row: it runs the init step with true as its third
			// argument, then discards the scratch files.
			int iRet = 0;					// 戻り値
			string szTempDirectoryPath = string.Empty;		// テンポラリディレクトリパス名
			string szTempWorkspaceName = string.Empty;		// テンポラリWS名
			DSPROJECT.D_ProjectRow rowImportProject = null;	// インポートプロジェクト情報

			// ディレクトリサポートインスタンスの作成
			ECDirectorySupport cDirSupport;
			try {
				cDirSupport = new ECDirectorySupport();
			} 
			catch {
				return ((int)ECEnumDefine.Error.eIF_NoMemError);
			}

			// 情報チェック
			iRet = LocalImportOneFileFormatProjectInit(cDirSupport, szImportFileName, true, ref szTempDirectoryPath, ref szTempWorkspaceName, ref rowImportProject);

			// テンポラリ
			if(string.Empty != szTempDirectoryPath) {
				// The scratch files are deleted whether or not init succeeded.
				cDirSupport.DeleteTempDirectory(szTempDirectoryPath);
			}

			// 取得情報を返却
			if(iRet == (int)ECEnumDefine.Error.eIF_Success && rowImportProject != null) {
				// rowProject is replaced only on success with a row. Otherwise the caller's value
				// is kept.
				rowProject = rowImportProject;
			}
			return iRet;
		}
	}
}
