/*
 * Opens and closes workspaces and projects, and lists, creates, deletes, renames and copies
 * projects, for the workspace home, workspace and project managers that this class holds. Each
 * method returns an ECErrorDef code, and most stop at the first step that does not return SUCCESS.
 * Calls need this order: workspace home open, then workspace open, then project open. Methods that
 * change projectlist.xml first check that it can be written, then hold projectlist.xmldup through
 * m_cDupSupport while they read, change and write the list, and release it on every exit after it
 * is opened.
 */
using System;
using System.IO;
using System.Collections;
using StructuredUtil; 

namespace NorviLia
{
	public partial class ECProjectDatabaseManager
	{
		#region Workspace

		/// <summary>
		/// ワークスペースを開く。
		/// </summary>
		/// <param name="szWorkspaceName">開くワークスペース名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int OpenWorkspace(string szWorkspaceName)
		{
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			// Set from the workspace name by LookupWorkspaceIDFromName below; Open is then given
			// this ID.
			int iWorkspaceID = 0;

			/* ワークスペースホームが開いていなければ、エラー */
			if (false == m_cWorkspacehomeMgr.IsOpen()) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACEHOME;
			}

			/* ワークスペースが開いていれば、エラー */
			if (true == m_cWorkspaceMgr.IsOpen()) {
				return (int)ECErrorDef.Code.ALREADY_OPEN_WORKSPACE;
			}

			/* 文字列のチェック */
			if (false == ECStringSupport.CheckStringNGChars(szWorkspaceName, "/*?<>|:\\%'\"")) {
				// A name that fails the check against the listed characters is reported as
				// NOT_EXIST_WORKSPACE, not as an invalid name.
				return (int)ECErrorDef.Code.NOT_EXIST_WORKSPACE;
			}

			// The trailing-character check covers half-width space, full-width space and period,
			// and its failure gives the same NOT_EXIST_WORKSPACE code.
			if (false == ECStringSupport.CheckStringEndNGChars(szWorkspaceName, " 　.") ) {
				return (int)ECErrorDef.Code.NOT_EXIST_WORKSPACE;
			}

			/* XMLDBの初期化 ************************************/

			/* ワークスペースリストから情報を取得する */
			DSWORKSPACE dsWorkspace = new DSWORKSPACE();
			// The row is only a buffer for GetWorkspaceInfo; this method uses the call's return
			// code, and the filled row is not read again.
			DSWORKSPACE.D_WorkspaceRow rowWorkspace = dsWorkspace.D_Workspace.NewD_WorkspaceRow();
			iRet = this.GetWorkspaceInfo( szWorkspaceName, ref rowWorkspace );
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				return iRet;
			}

			/* ワークスペースを開く ******************************/

			/* ワークスペース名を格納する */
			m_cWorkspaceMgr.SetWorkspaceName(szWorkspaceName);

			/* ワークスペースIDを取得する */
			iRet = m_cWorkspaceMgr.LookupWorkspaceIDFromName(szWorkspaceName, ref iWorkspaceID);
			// The name is already handed to SetWorkspaceName before this lookup, and a failed
			// lookup returns its own code.
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* ワークスペースをオープンする */
			iRet = m_cWorkspaceMgr.Open(iWorkspaceID);
			// Open receives the ID found from the name, not the name itself.
			if ((int)ECErrorDef.Code.SUCCESS != iRet) {
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// ワークスペースを開く。
		/// </summary>
		/// <param name="iWorkspaceID">開くワークスペースのワークスペースＩＤ</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int OpenWorkspace(int iWorkspaceID)
		{
			// Resolves the ID to a name first, then runs the string overload, so all of its checks
			// apply to the name that was looked up. The lookup runs before any check that the
			// workspace home is open.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szWorkspaceName = string.Empty;

			/* ワークスペース名を取得する */
			iRet = m_cWorkspaceMgr.LookupWorkspaceNameFromID(iWorkspaceID, ref szWorkspaceName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* ワークスペースを開く */
			iRet = this.OpenWorkspace(szWorkspaceName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet) {
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// ワークスペースを閉じる。
		/// </summary>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int CloseWorkspace()
		{
			// Closes in this order: CloseProject (logout, checkout release, lock flags reset), a
			// reset of m_cProjectMgr, then m_cWorkspaceMgr.Close. If CloseProject fails, the later
			// steps are not reached.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			/* プロジェクトを閉じる *****************/

				/* 排他制御ファイルの解放 */
				iRet = this.CloseProject();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

			/* クラスを初期化する */
			m_cProjectMgr.Initialize();

			/* Workspace　*****************/

			/* ワークスペースを閉じる */
			iRet = m_cWorkspaceMgr.Close();
			// Only this step closes the workspace itself; its code is passed through unchanged.
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		///  指定したワークスペースを追加
		/// </summary>
		/// <param name="szWorkspaceName">作成するワークスペース名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		/// <remarks>
		///  作成済みのデータベースに、プロジェクトを追加するのに使用する場合、
		///  CreateProject()を使用する前に使用する必要がある
		/// </remarks>
		public int AppendWorkspaceList(string szWorkspaceName)
		{
			// The flag is set only while CreateWorkspace runs and is cleared again before the
			// result is returned, whatever that result is.
			m_bAppendWorkspaceListOnly = true;
			int iRet = CreateWorkspace(szWorkspaceName);
			m_bAppendWorkspaceListOnly = false;

			return iRet;
		}


		#endregion

		#region Project

		/// <summary>
		/// プロジェクト一覧を取得する。
		/// </summary>
		/// <param name="rowProject">プロジェクト一覧（返却項目）</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int GetProjectList(ref DSPROJECT.D_ProjectRow[] rowProject)
		{
			// ReadProjectXMLDB is called on every call before listing, so the rows come from a
			// fresh read. Needs an open workspace.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}

			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			// Attribute 0 asks for all projects, the no-filter value documented on the overload
			// below.
			iRet = m_cProjectMgr.GetProjectList(0, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}


			return iRet;
		}

		/// <summary>
		/// プロジェクト一覧を取得する。
		/// </summary>
		/// <param name="iProjectAttribute">プロジェクト属性ID(0:指定なし、1:通常、2:マスタ、3:特殊、4:履歴特殊）</param>
		/// <param name="rowProject">プロジェクト一覧（返却項目）</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int GetProjectList(int iProjectAttribute, ref DSPROJECT.D_ProjectRow[] rowProject)
		{
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}

			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			// Same path as the parameterless overload, but the caller's attribute ID is passed
			// straight to m_cProjectMgr.
			iRet = m_cProjectMgr.GetProjectList(iProjectAttribute, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}


			return iRet;
		}

		/// <summary>
		/// プロジェクトを作成する。
		/// </summary>
		/// <param name="szProjectName">作成するプロジェクト名</param>
		/// <param name="iProjectAttribute">生成するプロジェクトの属性ID(デフォルトは1)</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int CreateProject(string szProjectName, int iProjectAttribute)
		{
			// Steps run in this order: helper instance, workspace open, no project open, name
			// checks, write check on projectlist.xml, take the dup file, reread the list, reject a
			// listed name, make the folder (full mode), add the row, write the list, release the
			// dup file, and in full mode seed the project's own databases and users.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szWorkspacehomePath = string.Empty;
			string szWorkspaceName = string.Empty;
			string szTargetPath = string.Empty;

			ECDirectorySupport cDirSupport;
			try 
			{
				// Any exception from the ECDirectorySupport constructor becomes
				// FAILED_CREATE_INSTANCE. This runs before the workspace check, so this code is
				// returned when both would fail.
				cDirSupport = new ECDirectorySupport();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

			/* ワークスペースが開いていない場合 */
			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}
			/* プロジェクトが開いていれば、エラー */
			if (true == m_cProjectMgr.IsOpen())
			{
				// Any open project gives OPEN_PROJECT_SAME_NAME, whatever name is being created.
				return (int)ECErrorDef.Code.OPEN_PROJECT_SAME_NAME;
			}

			/* 文字数のチェック */
			if (false == ECStringSupport.CheckStringLengthNGChars(szProjectName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH, "/*?<>|:\\%'\""))
			{
				// The name must have a length within ECDefine.MIN_FILENAME_LENGTH to
				// MAX_FILENAME_LENGTH and pass the character check. Unlike the open and delete
				// paths, a failure here is INVALID_PROJECT_NAME.
				return (int)ECErrorDef.Code.INVALID_PROJECT_NAME;
			}

			if (false == ECStringSupport.CheckStringEndNGChars(szProjectName, " 　.") ) {
				return (int)ECErrorDef.Code.INVALID_PROJECT_NAME;
			}

			/* ワークスペースホームパスを取得する */
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);

			/* ワークスペース名を取得する */
			m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);

			/* projectlist.xmlの読み書きチェック */
			System.IO.FileAttributes fileAttributes = (System.IO.FileAttributes)0;
			// Tests projectlist.xml under home\workspace (for example home\Main\projectlist.xml)
			// for a Create-mode write open before any lock is taken. If it fails, the method
			// returns NO_AUTH_DIR_OR_FILEACCESS before the dup file is touched. fileAttributes is
			// filled but not read afterwards.
			if ( false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xml"), FileMode.Create, FileAccess.Write, ref fileAttributes) ) {
				return (int)ECErrorDef.Code.NO_AUTH_DIR_OR_FILEACCESS;
			}

			/* XMLDBの二重管理ファイルをオープンする ******************/

			/* 二重管理ファイルがオープンされていないことを確認する */
			if ( true == m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				// If projectlist.xmldup is already held, the method fails at once with
				// DUPLICATE_FILE_OPENED; unlike OpenProject there is no retry here.
				return (int)ECErrorDef.Code.DUPLICATE_FILE_OPENED;
			}

			/* 二重管理ファイルをオープンする */
			if ( false == m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				// From here on, every return first calls CloseDupFile with the same folder and
				// file name.
				return (int)ECErrorDef.Code.FAILED_OPEN_DUPLICATE_FILE;
			}

			/* XMLDBの初期化 ************************************/

			/* プロジェクトXDBを読み込む */
			iRet = m_cProjectMgr.ReadProjectXMLDB();
			// The list is reread while the dup file is held, so the duplicate test below uses the
			// list as read under the lock.
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			/* プロジェクト情報を取得する */
			DSPROJECT dsProject = new DSPROJECT();
			DSPROJECT.D_ProjectRow rowProject = dsProject.D_Project.NewD_ProjectRow();
			iRet = m_cProjectMgr.GetProjectInfo(szProjectName, ref rowProject);
			// The test is inverted here: SUCCESS means the name is already listed, which is the
			// error PROJECT_ALREADY_EXIST, while any failure code lets creation go on.
			if ( (int)ECErrorDef.Code.SUCCESS == iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return (int)ECErrorDef.Code.PROJECT_ALREADY_EXIST;
			}

			// In list-only mode the project folder is neither made nor checked; only the list row
			// is added.
			if (false == m_bAppendProjectListOnly) {

				szTargetPath = Path.Combine(szWorkspacehomePath, szWorkspaceName);

				/* プロジェクトフォルダを作成する */
				iRet = cDirSupport.MakeFolder(szTargetPath, szProjectName);
				// MakeFolder creates home\workspace\project; its error code is returned after the
				// dup file is released.
				if ((int)ECErrorDef.Code.SUCCESS != iRet) {
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

					return iRet;
				}

				/* プロジェクトフォルダ内にプロジェクトXMLDBファイルがあるか確認する */
				szTargetPath = Path.Combine(szWorkspacehomePath, szWorkspaceName);
				szTargetPath = Path.Combine(szTargetPath, szProjectName);
				// A projectdatalist.xml already in the project folder stops creation with
				// PROJECT_ALREADY_EXIST, even though the list did not hold the name.
				if ( true == cDirSupport.CheckFileFolderExist(szTargetPath, "projectdatalist.xml") ) {
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

					return (int)ECErrorDef.Code.PROJECT_ALREADY_EXIST;
				}
			}
			/* プロジェクト情報を設定する */
			m_cProjectMgr.SetProjectName(szProjectName);

			if (!m_bAppendProjectListOnly) {
				// The two branches differ only in AddProject's third argument, which carries the
				// list-only flag; the else-if tests the negation, so exactly one of them runs.
				iRet = m_cProjectMgr.AddProject(szProjectName, iProjectAttribute,false);				
			} else if (m_bAppendProjectListOnly) {
				iRet = m_cProjectMgr.AddProject(szProjectName, iProjectAttribute,true);
			}
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

				return iRet;
			}

			/* プロジェクトXDBを書き込む */
			iRet = m_cProjectMgr.WriteProjectXMLDB();

			/* 二重管理ファイルをリリースする */
			m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

			/* プロジェクトXDBの書き込みがエラーだったら、戻る */
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				// The dup file was released before this check, so it is freed even when the list
				// write fails.
				return iRet;
			}


			// Full mode only. These steps run after the list has been written and the dup file
			// released, so the list already holds the new project while they run, and each step
			// runs only if the one before returned SUCCESS.
			if (!m_bAppendProjectListOnly)
			{
				iRet = m_cProjectMgr.MakeInitialXMLDB();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

				iRet = m_cUserMgr.CreateAdministrators();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

				// セキュリティレベルデータを作成する。
				iRet = m_cUserMgr.WriteSecuritylevelXMLDB();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

				// CreateAdministrator runs after the security level write, and the user database
				// is written only after both administrator calls have returned SUCCESS.
				iRet = m_cUserMgr.CreateAdministrator();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

				/* ユーザXDBを書き込む */
				iRet = m_cUserMgr.WriteUserXMLDB();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}
			}
			return iRet;
		}

		/// <summary>
		/// プロジェクトを削除する。
		/// </summary>
		/// <param name="szProjectName">削除するプロジェクト名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int DeleteProject(string szProjectName)
		{
			// Removes the list entry. Unless m_bDeleteProjectListOnly is set or the project folder
			// is missing, it also deletes plain data files and related files. Checked-out data is
			// tested before the dup file is taken, so that refusal never locks the list.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szSrcPath = string.Empty;
			int iProjectID = 0;

			string szWorkspacehomePath = string.Empty;
			string szWorkspaceName = string.Empty;

			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}
		
			/* 文字列のチェック */
			if (false == ECStringSupport.CheckStringNGChars(szProjectName, "/*?<>|:\\%'\"")) {
				// As in OpenProject, a name that fails the checks is reported as
				// NOT_EXIST_PROJECT.
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			if (false == ECStringSupport.CheckStringEndNGChars(szProjectName, " 　."))
			{
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			/* ワークスペースホームパスを取得する */
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);

			/* ワークスペース名を取得する */
			m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);

			ECDirectorySupport cDirSupport;
			try 
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

			/* projectlist.xmlの読み書きチェック */
			System.IO.FileAttributes fileAttributes = (System.IO.FileAttributes)0;
			// The same write test on projectlist.xml as in CreateProject, done before any lock is
			// taken.
			if ( false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xml"), FileMode.Create, FileAccess.Write, ref fileAttributes) ) {
				return (int)ECErrorDef.Code.NO_AUTH_DIR_OR_FILEACCESS;
			}

			// SetProjectName runs before every project-manager and project-data call below,
			// including the list-only path.
			m_cProjectMgr.SetProjectName(szProjectName);
			// The folder test is repeated before each folder-dependent step (here and twice below)
			// rather than stored. List-only mode or a missing folder skips the checkout test, the
			// data-file deletion and the related-file deletion.
			if (!m_bDeleteProjectListOnly && cDirSupport.CheckFolderExist(Path.Combine(szWorkspacehomePath, szWorkspaceName), szProjectName)) 
			{
				/* プロジェクトIDを取得する */
				iRet = m_cProjectMgr.LookupProjectIDFromName(szProjectName, ref iProjectID);
				// An unlisted name stops here with the lookup's code, before the dup file is
				// taken.
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

				iRet = m_cProjectdataMgr.ReadProjectdataXMLDB();
				if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
					return iRet;
				}

				iRet = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
				if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
					return iRet;
				}


				// If any data is checked out, deletion is refused with EXIST_CHECKOUTED_FILE.
				if ( true == m_cProjectdataMgr.CheckCheckoutProjectdata() ) {
					return (int)ECErrorDef.Code.EXIST_CHECKOUTED_FILE;
				}
			}
			/* XMLDBの二重管理ファイルをオープンする ******************/

			/* 二重管理ファイルがオープンされていないことを確認する */
			if ( true == m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				return (int)ECErrorDef.Code.DUPLICATE_FILE_OPENED;
			}

			/* 二重管理ファイルをオープンする */
			if ( false == m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				return (int)ECErrorDef.Code.FAILED_OPEN_DUPLICATE_FILE;
			}

			/* XMLDBの初期化 ************************************/

			/* プロジェクトXDBを読み込む */
			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			/* プロジェクト情報を取得する */
			DSPROJECT dsProject = new DSPROJECT();
			DSPROJECT.D_ProjectRow rowProject = dsProject.D_Project.NewD_ProjectRow();
			iRet = m_cProjectMgr.GetProjectInfo(szProjectName, ref rowProject);
			// Here a failure from GetProjectInfo is returned, the reverse of CreateProject: the
			// project must be listed to be deleted.
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			if (!m_bDeleteProjectListOnly && cDirSupport.CheckFolderExist(Path.Combine(szWorkspacehomePath, szWorkspaceName), szProjectName))
			{
				/* データ一覧取得 */
				DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata = null;
				// Lists the data of m_cProjectdataMgr, which was read in the earlier
				// folder-present branch.
				iRet = m_cProjectdataMgr.GetProjectdataList(ref rowProjectdata);
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return iRet;
				}

				/* データ削除処理 */
				for (int i = 0; i < rowProjectdata.Length; i++)
				{
					// Only entries with bStructuredStorage false are deleted, as plain files under
					// the project's full path. The first failed deletion releases the dup file and
					// returns; files deleted before it stay deleted and the list entry stays.
					if (false == rowProjectdata[i].bStructuredStorage)
					{
						m_cProjectMgr.GetProjectFullPath(ref szSrcPath);

						iRet = cDirSupport.DeleteFile(szSrcPath, rowProjectdata[i].szName);
						if ((int)ECErrorDef.Code.SUCCESS != iRet)
						{
							m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
							return iRet;
						}
					}
				}
			}
			/* プロジェクト削除処理 */
			iRet = m_cProjectMgr.DeleteProject(szProjectName);
			// A failure here releases the dup file and returns before any related-file deletion or
			// list write.
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			if (!m_bDeleteProjectListOnly && cDirSupport.CheckFolderExist(Path.Combine(szWorkspacehomePath, szWorkspaceName), szProjectName)) 
			{
				/* プロジェクトとリンクしているファイル、データ構造の削除 */
				iRet = m_cProjectMgr.DeleteRalatingFileFolder(szProjectName);

				// FAILED_DELETE_DIR_OR_FILE is accepted and the method goes on to write the list,
				// so a project whose related files could not all be removed still leaves the list.
				// Any other error releases the dup file and returns.
				if (((int)ECErrorDef.Code.SUCCESS != iRet) && ((int)ECErrorDef.Code.FAILED_DELETE_DIR_OR_FILE != iRet))
				{
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return iRet;
				}
			}

			/* プロジェクトXDBを書き込む */
			iRet = m_cProjectMgr.WriteProjectXMLDB();

			/* 二重管理ファイルをリリースする */
			m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

			/* プロジェクトXDBの書き込みがエラーだったら、戻る */
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				// The dup file is already released at this point, whichever way the write ended.
				return iRet;
			}
			
			return iRet;
		}

		/// <summary>
		/// プロジェクトを削除する。
		/// </summary>
		/// <param name="iProjectID">削除するプロジェクトのプロジェクトＩＤ</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int DeleteProject(int iProjectID)
		{
			// Resolves the ID to a name before any check, then runs the full string overload.
			int iRet = (int) ECErrorDef.Code.SUCCESS;

			string szProjectName = string.Empty;

			/* プロジェクト名を取得する */
			iRet = m_cProjectMgr.LookupProjectNameFromID(iProjectID, ref szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクトを削除する */
			iRet = this.DeleteProject(szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクトリストのみをから、プロジェクトを削除する。
		/// </summary>
		/// <param name="szProjectName">削除するプロジェクト名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int DeleteProjectList(string szProjectName)
		{
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			// The flag is set around the string DeleteProject so that its file steps are skipped,
			// and it is cleared right after the call, before the result is checked.
			m_bDeleteProjectListOnly = true;
			iRet = this.DeleteProject(szProjectName);
			m_bDeleteProjectListOnly = false;

			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		///プロジェクトリストのみをから、プロジェクトを削除する。
		/// </summary>
		/// <param name="iProjectID">削除するプロジェクトのプロジェクトＩＤ</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int DeleteProjectList(int iProjectID)
		{
			// Resolves the ID, then goes through the list-only string overload, so the flag
			// handling there applies.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szProjectName = string.Empty;

			/* プロジェクト名を取得する */
			iRet = m_cProjectMgr.LookupProjectNameFromID(iProjectID, ref szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクトを削除する */
			iRet = this.DeleteProjectList(szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクト名を変更する。
		/// </summary>
		/// <param name="szOldProjectName">現在のプロジェクト名</param>
		/// <param name="szNewProjectName">新しいプロジェクト名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int RenameProject(string szOldProjectName, string szNewProjectName)
		{
			// Renames both the project folder and its list entry while projectlist.xmldup is held.
			// The project that is currently open cannot be renamed.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szSrcFolder = string.Empty;

			string szOldFullPath = string.Empty;
			string szNewFullPath = string.Empty;

			string szWorkspacehomePath = string.Empty;
			string szWorkspaceName = string.Empty;
			string szCurrentProjectName = string.Empty;

			ECDirectorySupport cDirSupport;
			try 
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}

			m_cProjectMgr.GetProjectName(ref szCurrentProjectName);
			// The comparison ignores case, so renaming alpha while ALPHA is the open project is
			// refused with OPEN_PROJECT_SAME_NAME.
			if ( 0 == string.Compare(szCurrentProjectName, szOldProjectName, true)) {
				return (int)ECErrorDef.Code.OPEN_PROJECT_SAME_NAME;
			}

			/* 文字列のチェック */
			if (false == ECStringSupport.CheckStringNGChars(szOldProjectName, "/*?<>|:\\%'\"") || false == ECStringSupport.CheckStringEndNGChars(szOldProjectName, " 　."))
			{
				// The old name only has to pass the character checks (failure gives
				// NOT_EXIST_PROJECT). The new name must also have an allowed length (failure gives
				// INVALID_PROJECT_NAME).
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			if (false == ECStringSupport.CheckStringLengthNGChars(szNewProjectName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH, "/*?<>|:\\%'\"") || false == ECStringSupport.CheckStringEndNGChars(szNewProjectName, " 　."))
			{
				return (int)ECErrorDef.Code.INVALID_PROJECT_NAME;
			}

			/* ワークスペースホームパスを取得する */
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePath);

			/* ワークスペース名を取得する */
			m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceName);

			/* projectlist.xmlの読み書きチェック */
			System.IO.FileAttributes fileAttributes = (System.IO.FileAttributes)0;
			// The same write test on projectlist.xml as in CreateProject and DeleteProject.
			if ( false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xml"), FileMode.Create, FileAccess.Write, ref fileAttributes) ) {
				return (int)ECErrorDef.Code.NO_AUTH_DIR_OR_FILEACCESS;
			}

			/* XMLDBの二重管理ファイルをオープンする ******************/

			/* 二重管理ファイルがオープンされていないことを確認する */
			if ( true == m_cDupSupport.IsOpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				return (int)ECErrorDef.Code.DUPLICATE_FILE_OPENED;
			}

			/* 二重管理ファイルをオープンする */
			if ( false == m_cDupSupport.OpenDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup") ) {
				return (int)ECErrorDef.Code.FAILED_OPEN_DUPLICATE_FILE;
			}

			/* プロジェクトXDBを読み込む */
			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			/* 変更前プロジェクトを取得する */
			DSPROJECT dsProject = new DSPROJECT();
			DSPROJECT.D_ProjectRow rowOldProject = dsProject.D_Project.NewD_ProjectRow();
			// The old name must be listed. Its row supplies the stored spelling and the iID used
			// in the steps below.
			iRet = m_cProjectMgr.GetProjectInfo(szOldProjectName, ref rowOldProject);
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			/* 変更後プロジェクトを取得する */
			DSPROJECT.D_ProjectRow rowNewProject = dsProject.D_Project.NewD_ProjectRow();
			iRet = m_cProjectMgr.GetProjectInfo(szNewProjectName, ref rowNewProject);
			// Finding the new name is an error only when the row found has a different iID than
			// the old row. A lookup that returns the project's own row lets the rename go on.
			if ( (int)ECErrorDef.Code.SUCCESS == iRet ) {
				if ( rowOldProject.iID != rowNewProject.iID ) {
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return (int)ECErrorDef.Code.PROJECT_ALREADY_EXIST;
				}
			}

			/* 変更前と変更後が同じなら、処理を終了する */
			if ( 0 == string.Compare( rowOldProject.szName, szNewProjectName, false ) ) {
				// An exact, case-sensitive match with the stored name means nothing changes, so
				// the dup file is released and SUCCESS is returned without touching the folder or
				// the list.
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return (int)ECErrorDef.Code.SUCCESS;
			}

			// Project folders sit directly under home\workspace, so this is the parent for both
			// renames.
			szSrcFolder = Path.Combine(szWorkspacehomePath, szWorkspaceName);

			/* フォルダ名の置換え（大文字・小文字だけの変更の場合、すこし手間） */
			if ( 0 == string.Compare( rowOldProject.szName, szNewProjectName, true ) ) {
				// Case-only change, for example alpha to Alpha: the folder is first renamed to
				// Alpha' and then to Alpha, so no single rename has a source and target that
				// differ only in case. The apostrophe is among the characters refused in project
				// names, so the temporary name cannot be a valid project name.
				iRet = cDirSupport.RenameFolder(szSrcFolder, rowOldProject.szName, szNewProjectName + "'");
				if ((int)ECErrorDef.Code.SUCCESS != iRet) {
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return iRet;
				}

				// If this second step fails, the folder keeps the apostrophe name while the list
				// still holds the old name.
				iRet = cDirSupport.RenameFolder(szSrcFolder, szNewProjectName + "'", szNewProjectName);
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return iRet;
				}
			} else {
				// Ordinary rename. The folder is found by the caller's old name as given, not by
				// the stored rowOldProject.szName.
				iRet = cDirSupport.RenameFolder(szSrcFolder, szOldProjectName, szNewProjectName);
				if ((int)ECErrorDef.Code.SUCCESS != iRet) {
					m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
					return iRet;
				}
			}
			
			
			/* プロジェクト名変更処理 */
			iRet = m_cProjectMgr.RenameProject(szOldProjectName, szNewProjectName);
			// The folder has already been renamed when the list is updated, so a failure here
			// returns with the folder name and the list name differing.
			if ((int)ECErrorDef.Code.SUCCESS != iRet) {
				m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");
				return iRet;
			}

			/* プロジェクトXDBを書き込む */
			iRet = m_cProjectMgr.WriteProjectXMLDB();

			/* 二重管理ファイルをリリースする */
			m_cDupSupport.CloseDupFile(Path.Combine(szWorkspacehomePath, szWorkspaceName), "projectlist.xmldup");

			/* プロジェクトXDBの書き込みがエラーだったら、戻る */
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				return iRet;
			}

			return iRet;
		}
		
		/// <summary>
		/// プロジェクト名を変更する。
		/// </summary>
		/// <param name="iProjectID">変更前のプロジェクトＩＤ</param>
		/// <param name="szNewProjectName">新しいプロジェクト名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int RenameProject(int iProjectID, string szNewProjectName)
		{
			// Resolves the ID to the current name, then runs the string overload with all of its
			// checks.
			string szOldProjectName = string.Empty;

			int iRet = (int)ECErrorDef.Code.SUCCESS;

			/* プロジェクト名を取得する */
			iRet = m_cProjectMgr.LookupProjectNameFromID(iProjectID, ref szOldProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクト名を変更する */
			iRet = this.RenameProject(szOldProjectName, szNewProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクト情報を取得する。
		/// </summary>
		/// <param name="szProjectName">プロジェクト名</param>
		/// <param name="rowProject">プロジェクト情報（返却項目）</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int GetProjectInfo(string szProjectName, ref DSPROJECT.D_ProjectRow rowProject)
		{
			// Checks run in this order: workspace open, name characters, then a fresh
			// ReadProjectXMLDB, so the row comes from the list as read on this call.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			if ( false == m_cWorkspaceMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}

			/* 文字列のチェック */
			if (false == ECStringSupport.CheckStringNGChars(szProjectName, "/*?<>|:\\%'\"")) {
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			if (false == ECStringSupport.CheckStringEndNGChars(szProjectName, " 　."))
			{
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			/* プロジェクトXDBを読み込む */
			iRet = m_cProjectMgr.ReadProjectXMLDB();
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクトを取得する */
			iRet = m_cProjectMgr.GetProjectInfo(szProjectName, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}
		
		/// <summary>
		/// プロジェクト情報を取得する。
		/// </summary>
		/// <param name="iProjectID">プロジェクトＩＤ</param>
		/// <param name="rowProject">プロジェクト情報（返却項目）</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int GetProjectInfo(int iProjectID, ref DSPROJECT.D_ProjectRow rowProject)
		{
			// The ID is resolved before the workspace-open check, which then runs inside the
			// string overload.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szProjectName = string.Empty;

			/* プロジェクト名を取得する */
			iRet = m_cProjectMgr.LookupProjectNameFromID(iProjectID, ref szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクト情報を取得する */
			iRet = this.GetProjectInfo(szProjectName, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクトを開く。
		/// </summary>
		/// <param name="szProjectName">開くプロジェクト名</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int OpenProject(string szProjectName)
		{
			// Validate the name, get the row and ID, require all nine project XML files, build the
			// MDB, convert with retries while the dup file is busy, and only then mark the project
			// open in m_cProjectMgr.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			int iProjectID = 0;

			// dtStart and ts time the retry loop below.
			DateTime dtStart;
			TimeSpan ts;

			string szSourceFullPath = string.Empty;

			/* ワークスペースを開いていなければ、エラー */
			if ( false == m_cWorkspaceMgr.IsOpen() ) { 
				return (int)ECErrorDef.Code.NOT_OPEN_WORKSPACE;
			}

			/* プロジェクトが開いていれば、エラー */
			if (true == m_cProjectMgr.IsOpen())
			{
				return (int)ECErrorDef.Code.ALREADY_OPEN_PROJECT;
			}

			/* 文字列のチェック */
			if (false == ECStringSupport.CheckStringNGChars(szProjectName, "/*?<>|:\\%'\""))
			{
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			if (false == ECStringSupport.CheckStringEndNGChars(szProjectName, " 　."))
			{
				return (int)ECErrorDef.Code.NOT_EXIST_PROJECT;
			}

			/***** 指定したプロジェクトのXDBの初期化 ************/

			/* プロジェクト情報を取得する */
			DSPROJECT dsProject = new DSPROJECT();
			DSPROJECT.D_ProjectRow rowProject = dsProject.D_Project.NewD_ProjectRow();
			// This goes through this class's GetProjectInfo, which rereads the list, so an
			// unlisted name returns that method's code here.
			iRet = this.GetProjectInfo(szProjectName, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクト名を格納する */
			m_cProjectMgr.SetProjectName(szProjectName);

			/* プロジェクトIDを取得する */
			iRet = m_cProjectMgr.LookupProjectIDFromName(szProjectName, ref iProjectID);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			ECDirectorySupport cDirSupport;
			try 
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

			// The path is taken after SetProjectName, and all nine required files are looked for
			// inside it.
			m_cProjectMgr.GetProjectFullPath(ref szSourceFullPath);

			/* プロジェクトのデータベースファイルの存在を確認 */
			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "projectdatalist.xml") ) {
				// If any of projectdatalist, dataprotection, checkout, history, storedhistory,
				// label, labellink, securitylevel or user XML is missing, the method returns
				// NO_EXIST_PROJECT; the first one found missing ends the checks.
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "dataprotection.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "checkout.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "history.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "storedhistory.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "label.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}
			
			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "labellink.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "securitylevel.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			if ( false == cDirSupport.CheckFileExist(szSourceFullPath, "user.xml") ) {
				return (int)ECErrorDef.Code.NO_EXIST_PROJECT;
			}

			/* XDB→MDBの変換------------------------------------ */

			/* ↓MDB作成部 */
			iRet = this.LocalConvertProjectXMLtoMDB();
			// Any failure of LocalConvertProjectXMLtoMDB is replaced by FAILED_CONVERT_MDB, and
			// the underlying code is not passed on.
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				return (int)ECErrorDef.Code.FAILED_CONVERT_MDB;
			}

			/* XDBの二重管理ファイルをオープンする */
			dtStart = DateTime.Now;
			// Retries while LocalConvertProject returns DUPLICATE_FILE_OPENED; any other failure
			// becomes FAILED_CONVERT_MDB. Time is counted from dtStart, and once it passes
			// FILEMUTEXWAITSEC, or turns negative because the clock went back,
			// TIMEOUT_DUPLICATE_FILE is returned. Otherwise the thread sleeps FILEMUTEXSLEEPMSEC
			// and tries again. For example, a 5 s limit with 10 ms sleeps allows about 500
			// attempts.
			while ((int)ECErrorDef.Code.SUCCESS != (iRet = this.LocalConvertProject()))
			{
				/* 二重管理ファイル使用中以外のエラーの場合 */
				if ((int)ECErrorDef.Code.DUPLICATE_FILE_OPENED != iRet)
				{
					/* 異常終了中断 */
					return (int)ECErrorDef.Code.FAILED_CONVERT_MDB;
				}

				/* 現在の時間を取得 */
				ts = DateTime.Now - dtStart;

				/* 時間をチェック */
				if (ts.TotalSeconds > ECDefine.FILEMUTEXWAITSEC || ts.TotalSeconds < 0)
				{
					return (int)ECErrorDef.Code.TIMEOUT_DUPLICATE_FILE;
				} else {
					/* スリープにより、10msの待ち時間を生成 */
					System.Threading.Thread.Sleep(ECDefine.FILEMUTEXSLEEPMSEC);
				}
			}

			/* 指定したプロジェクトを開く ***********************/

			/* プロジェクトを開く */
			iRet = m_cProjectMgr.Open(iProjectID);
			// m_cProjectMgr.Open runs only after every check and conversion has succeeded, so a
			// failure in an earlier step never calls it.
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクトを開く。
		/// </summary>
		/// <param name="iProjectID">開くプロジェクトのプロジェクトＩＤ</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int OpenProject(int iProjectID)
		{
			// Resolves the ID to a name and runs the string overload, which does all the checks.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string szProjectName = string.Empty;

			/* プロジェクト名を取得する */
			iRet = m_cProjectMgr.LookupProjectNameFromID(iProjectID, ref szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			/* プロジェクトを開く */
			iRet = this.OpenProject(szProjectName);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

			return iRet;
		}

		/// <summary>
		/// プロジェクトを閉じる。
		/// </summary>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		public int CloseProject()
		{
			// Logout, checkout release and the manager resets run without their results being
			// read. Only the code from m_cProjectMgr.Close is returned. CloseWorkspace calls this
			// method as its first step.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			/* ログアウト ***********************************/

				/* ログアウトする */
				this.Logout();

			/* XDBロック解除 *********************************/

			m_cProjectdataMgr.DeleteAllCheckout();

			/* ワーキングセット削除 ****/

			m_cProjectdataMgr.Initialize();
			m_cHistoryMgr.Initialize();
			m_cLabelMgr.Initialize();
			m_cUserMgr.Initialize();

			// All lock flags kept by this class are cleared before m_cProjectMgr.Close, so they
			// are reset even when Close fails.
			m_bProjectdataXMLDBLock = false;
			m_bDataprotectionXMLDBLock = false;
			m_bCheckoutXMLDBLock = false;
			m_bHistoryXMLDBLock = false;
			m_bLinkLabelHistoryXMLDBLock = false;
			m_bUserXMLDBLock = false;
			m_bSecuritylevelXMLDBLock = false;
			m_bStoredHdbLock = false;
			m_bStoredDataprotectionXMLDBLock = false;

				/* XDBロックもしくはチェックアウト状態を解除する */
				iRet = m_cProjectMgr.Close();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					return iRet;
				}

			return iRet;
		}

		#endregion

		#region 参照用

		/// <summary>
		/// 指定したプロジェクトを別のプロジェクトにコピーする。
		/// </summary>
		/// <remarks>
		/// 切り出しプロジェクトを、いったんローカル環境にコピーする。
		/// </remarks>
		/// <param name="szWorkspacehomePath">参照用</param>
		public int CopyProjectWithUserHistory( string szWorkspacehomePath, string szWorkspaceName, string szProjectName )
		{
			// Copies the currently open project into the given home\workspace\project, using a
			// second ECProjectDatabaseManager for the target. A target home or workspace that does
			// not exist is created first.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			string strSrcFullPath = string.Empty;
			string strDestFullPath = string.Empty;
			string szCurrentWorkspacehomePath = string.Empty;
			string szCurrentWorkspaceName = string.Empty;
			string szCurrentProjectName = string.Empty;

			// These are set only when this call created the target home or workspace; the cleanup
			// on error deletes only what they mark.
			bool bRefHomeCreateBefore = false;
			bool bRefWorkspaceCreateBefore = false;

			if ( false == m_cProjectMgr.IsOpen() ) {
				return (int)ECErrorDef.Code.NOT_OPEN_CURRENT_PROJECT;
			}

			m_cProjectMgr.GetProjectName(ref szCurrentProjectName);

			/* プロジェクト情報を取得する */
			DSPROJECT dsProject = new DSPROJECT();
			DSPROJECT.D_ProjectRow rowProject = dsProject.D_Project.NewD_ProjectRow();
			// The source row supplies iProjectAttributeID and bUserManage for the copy.
			iRet = this.GetProjectInfo(szCurrentProjectName, ref rowProject);
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				return iRet;
			}

            ECProjectDatabaseManager cRefDBManager;
            try 
            {
                // A separate manager instance handles the target, and this instance's managers are
                // only read from below.
                cRefDBManager = new ECProjectDatabaseManager();
            }
            catch 
            {
                return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
            }


			/* 指定したワークスペースを開いて、指定したプロジェクトを作成する */
			iRet = cRefDBManager.OpenWorkspacehome( szWorkspacehomePath );
			// NOT_EXIST_WORKSPACEHOME leads to create and reopen. SUCCESS and
			// ALREADY_OPEN_WORKSPACEHOME both go on, and any other code is returned as it is.
			switch ( iRet ) {
				case (int)ECErrorDef.Code.NOT_EXIST_WORKSPACEHOME:
					
					iRet = cRefDBManager.CreateWorkspacehome( szWorkspacehomePath );
					if ( (int)ECErrorDef.Code.SUCCESS != iRet )
					{
						// After a failed create, DeleteWorkspacehome is called on the target path
						// before the create error is returned.
						cRefDBManager.DeleteWorkspacehome( szWorkspacehomePath );

						return iRet;
					}

					bRefHomeCreateBefore = true;

					iRet = cRefDBManager.OpenWorkspacehome( szWorkspacehomePath );
					if ( (int)ECErrorDef.Code.SUCCESS != iRet )
					{
						return iRet;
					}
					break;
				
				case (int)ECErrorDef.Code.SUCCESS:
				case (int)ECErrorDef.Code.ALREADY_OPEN_WORKSPACEHOME:
					break;

				default:
					return iRet;
			}

			iRet = cRefDBManager.OpenWorkspace( szWorkspaceName );
			// Same pattern for the workspace. A failed create also deletes the home, but only if
			// this call created it.
			switch ( iRet ) {
				case (int)ECErrorDef.Code.NOT_EXIST_WORKSPACE:
				
					iRet = cRefDBManager.CreateWorkspace( szWorkspaceName );
					if ( (int)ECErrorDef.Code.SUCCESS != iRet )
					{
						cRefDBManager.DeleteWorkspace( szWorkspaceName );
						
						if ( true == bRefHomeCreateBefore ) {
							cRefDBManager.DeleteWorkspacehome( szWorkspacehomePath );
						}

						return iRet;
					}

					bRefWorkspaceCreateBefore = true;

					iRet = cRefDBManager.OpenWorkspace( szWorkspaceName );
					if ( (int)ECErrorDef.Code.SUCCESS != iRet )
					{
						return iRet;
					}
					break;

				case (int)ECErrorDef.Code.SUCCESS:
				case (int)ECErrorDef.Code.ALREADY_OPEN_WORKSPACE:
					break;

				default:
					return iRet;
			}

			/* プロジェクトを新規作成する */
			iRet = cRefDBManager.CreateProject( szProjectName, rowProject.iProjectAttributeID );
			// The target project gets the source's attribute ID. On failure, the workspace and
			// then the home are deleted, each only if this call created it.
			if ( (int)ECErrorDef.Code.SUCCESS != iRet )
			{
				if ( true == bRefWorkspaceCreateBefore ) {
					cRefDBManager.DeleteWorkspace( szWorkspaceName );
				}

				if ( true == bRefHomeCreateBefore ) {
					cRefDBManager.DeleteWorkspacehome( szWorkspacehomePath );
				}

				return iRet;
			}

			// For a user-managed source, the target project is reread, opened, switched to
			// user-managed mode and its list written through the second manager. Each failure here
			// deletes the target project. The target project stays open in cRefDBManager
			// afterwards.
			if ( true == rowProject.bUserManage ) {
				/* プロジェクト情報を読み込む */
				iRet = cRefDBManager.m_cProjectMgr.ReadProjectXMLDB();
				if ( (int)ECErrorDef.Code.SUCCESS != iRet ) 
				{
					cRefDBManager.DeleteProject( szProjectName );	
					
					return iRet;
				}
				
				/* プロジェクトをオープンする */
				iRet = cRefDBManager.OpenProject( szProjectName );
				if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
					
					cRefDBManager.DeleteProject( szProjectName );
												
					return iRet;
				}

				/* プロジェクトをユーザ管理モードにする */
				iRet = cRefDBManager.m_cProjectMgr.SetUserManagedMode();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					cRefDBManager.DeleteProject( szProjectName );	
					
					return iRet;
				}


				/* 別のデータベースマネージャのプロジェクトXDBに書き込む */
				iRet = cRefDBManager.m_cProjectMgr.WriteProjectXMLDB();
				if ((int)ECErrorDef.Code.SUCCESS != iRet)
				{
					cRefDBManager.DeleteProject( szProjectName );	
					
					return iRet;
				}
			}

			// Destination is target home\workspace\project; for example, arguments H, W and P give
			// H\W\P.
			strDestFullPath = Path.Combine( szWorkspacehomePath, szWorkspaceName );
			strDestFullPath = Path.Combine( strDestFullPath, szProjectName );

			// The source path is rebuilt from this instance's current home, workspace and project
			// names.
			m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szCurrentWorkspacehomePath);
			m_cWorkspaceMgr.GetWorkspaceName(ref szCurrentWorkspaceName);
			m_cProjectMgr.GetProjectName(ref szCurrentProjectName);

			strSrcFullPath = Path.Combine(szCurrentWorkspacehomePath, szCurrentWorkspaceName);
			strSrcFullPath = Path.Combine(strSrcFullPath, szCurrentProjectName);

			/* プロジェクトリストとプロジェクトリストに関するファイル・データ構造をすべて参照用にコピーする */
			iRet = LocalCopyProjectToTargetpath( strSrcFullPath, strDestFullPath );
			// On copy failure the target project is deleted, then the workspace and the home, each
			// only if this call created it, in that order.
			if ((int)ECErrorDef.Code.SUCCESS != iRet)
			{
				cRefDBManager.DeleteProject( szProjectName );	
				
				if ( true == bRefWorkspaceCreateBefore ) {
					cRefDBManager.DeleteWorkspace( szWorkspaceName );
				}

				if ( true == bRefHomeCreateBefore ) {
					cRefDBManager.DeleteWorkspacehome( szWorkspacehomePath );
				}

				return iRet;
			}

			return (int)ECErrorDef.Code.SUCCESS;
		}

		/// <summary>
		/// ローカルで読み込んだ名称から、ファイルとデータ構造を参照用にコピーする。
		/// </summary>
		/// <param name="szSrcPath">コピー元のフルパス</param>
		/// <param name="szDestPath">コピー先のフルパス</param>
		/// <returns>戻り値（0:正常、負:異常）</returns>
		private int LocalCopyProjectToTargetpath(string szSrcPath, string szDestPath)
		{
			// Copies the project's fixed XML files, the _hdb and _storedhdb entries and each
			// non-structured-storage data file from szSrcPath to szDestPath, then makes each
			// copied entry writable. Entries missing from the source are skipped.
			int iRet = (int)ECErrorDef.Code.SUCCESS;

			ArrayList arraylist = new ArrayList(); 
			

			ECDirectorySupport cDirSupport;
			try 
			{
				cDirSupport = new ECDirectorySupport();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

            try 
            {
                // The ECStructuredUtil instance is created only to check that construction
                // succeeds, and it is not kept.
                new ECStructuredUtil();
			}
			catch 
			{
				return (int)ECErrorDef.Code.FAILED_CREATE_INSTANCE;
			}

			// Nine XML database files plus the _hdb and _storedhdb entries; data file names are
			// added after these.
			arraylist.Add("checkout.xml");
			arraylist.Add("projectdatalist.xml");
			arraylist.Add("labellink.xml");
			arraylist.Add("label.xml");
			arraylist.Add("dataprotection.xml");
			arraylist.Add("history.xml");
			arraylist.Add("storedhistory.xml");
			arraylist.Add("user.xml");
			arraylist.Add("securitylevel.xml");
			arraylist.Add("_hdb");
			arraylist.Add("_storedhdb");

			// The data list comes from this instance's project data manager, so it lists the
			// project this manager has open.
			iRet = m_cProjectdataMgr.ReadProjectdataXMLDB();
			if ( (int)ECErrorDef.Code.SUCCESS != iRet ) {
				return iRet;
			}

			/* 現在のプロジェクト内のデータ一覧を取得する */
			DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata = null;
			m_cProjectdataMgr.GetProjectdataList(ref rowProjectdata);
			
			// Only entries with bStructuredStorage false are added by name, and an empty list adds
			// nothing.
			if ( 1 <= rowProjectdata.Length ) {
				for ( int i=0;i<rowProjectdata.Length; i++ ) {
					if ( false == rowProjectdata[i].bStructuredStorage ) {
						arraylist.Add(rowProjectdata[i].szName);
					}
				}
			}

			// Names are tried in list order. The first copy or attribute failure ends the method,
			// and entries copied before it stay at the destination.
			for (int i = 0; i < arraylist.Count; i++)
			{
				// A name that CheckFileExist does not find in the source is skipped without error.
				if (true == cDirSupport.CheckFileExist(szSrcPath, arraylist[i].ToString()))
				{
					System.IO.FileAttributes fileAttributes = (System.IO.FileAttributes)0;

					// For _hdb, this path applies only when the source entry passes the write-open
					// test, and it refuses to overwrite an existing destination _hdb, returning
					// FILE_ALREADY_EXIST. If the test fails, _hdb goes through the ordinary copy
					// below. The == on ToString results compares string contents.
					if ("_hdb" == arraylist[i].ToString() && 
						true == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szSrcPath, arraylist[i].ToString()), FileMode.Create, FileAccess.Write, ref fileAttributes) )
					{
						/* MDBフォルダの場合 */

						if (true == cDirSupport.CheckFileExist(szDestPath, arraylist[i].ToString()))
						{
							return (int)ECErrorDef.Code.FILE_ALREADY_EXIST;
						}

						/* MDB格納フォルダコピー */
						iRet = cDirSupport.CopyFile(szSrcPath, szDestPath, arraylist[i].ToString(), true);

						// Both copy paths pass the same final argument, true.
						if ((int)ECErrorDef.Code.SUCCESS != iRet)
						{
							return iRet;
						}
					}
					else
					{
						/* 上記以外の場合 */

						iRet = cDirSupport.CopyFile(szSrcPath, szDestPath, arraylist[i].ToString(), true);

						if ((int)ECErrorDef.Code.SUCCESS != iRet)
						{
							return iRet;
						}
					}

					// Each copied entry at the destination is made writable, whichever path copied
					// it.
					iRet = cDirSupport.SetFileAttributeWriteEnable(Path.Combine(szDestPath, arraylist[i].ToString()) );

					if ((int)ECErrorDef.Code.SUCCESS != iRet)
					{
						return iRet;
					}
				}
			}

			return (int)ECErrorDef.Code.SUCCESS;
		}
		
		#endregion
	}
}
