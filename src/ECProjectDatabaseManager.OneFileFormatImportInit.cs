/*
 * Prepares a one-file project import by unpacking a structured-storage file into a new temporary
 * workspace. The method checks the file and creates a temporary workspace home and a workspace
 * named "TempWorkspace" on a separate ECProjectDatabaseManager instance. It copies the import file
 * into its own temporary directory and pulls named streams from that copy into the workspace. The
 * project list stream is always required. Unless only project information is wanted, it also pulls
 * the project data list, the "_hdb" stream and any numbered pieces, a fixed set of resource files,
 * and each data entry not kept in structured storage. It then reads the list back and requires
 * exactly one project row, with IsPathInsideDirectory stopping entry names from writing outside
 * the workspace.
 */
using System; 
using System.Collections;




namespace NorviLia
{
#region クラス定義宣言

//////////////////////////////////////////////////////////////////////////////
// <summary>プロジェクトリソース管理クラス</summary>
// <remarks>
// プロジェクトベースDBサーバー上の
// ・プロジェクトリスト
// ・プロジェクトデータリスト
// の操作を行うクラス。
// このクラスでは、ワークスペースの管理も行う。
// </remarks>
//////////////////////////////////////////////////////////////////////////////
    public partial class ECProjectDatabaseManager
    {



        //////////////////////////////////////////////////////////////////////////////
        // <summary>プロジェクト情報単体ファイルフォーマットインポート初期化</summary>
        // <remarks>プロジェクト情報単体ファイルフォーマットインポート初期化</remarks>
        // <param name="cDirSupport">[in] 外部からのインスタンス</param>
        // <param name="szImportFileName">[in] インポートファイル名（パス含む）</param>
        // <param name="bProjectInfoOnly">[in] プロジェクト情報のみ取り込む場合 true</param>
        // <param name="szTempDirectoryPath">[out] ワークスペースホームのパス名</param>
        // <param name="szTempWorkspaceName">[out] ワークスペース名</param>
        // <param name="rowImportProject">[out] プロジェクトリストの情報</param>
        // <returns>0: 成功</returns>
        // <returns>0以外: エラー</returns>
        //////////////////////////////////////////////////////////////////////////////
		private int LocalImportOneFileFormatProjectInit(
			ECDirectorySupport cDirSupport, 
			string szImportFileName, 
			bool bProjectInfoOnly,
			ref string szTempDirectoryPath, 
			ref string szTempWorkspaceName, 
			ref DSPROJECT.D_ProjectRow rowImportProject)
        {
			// Holds the status of each step; any nonzero value ends the method, after removing the
			// import copy's directory on the later paths.
			int nRetCode = 0;
			string szImportDir = string.Empty;
			string szImportFile = string.Empty;
			string szImportTempDir = string.Empty;
			DSPROJECT.D_ProjectRow[] rowProjects = new DSPROJECT.D_ProjectRow[0];

            bool bWorkspacehomeCreated = false;
            ArrayList arrResourceFiles = new ArrayList();
            bool bChkExist = false;
            string szTempWorkspacePath = string.Empty;
            // bytBuf and lSize are reset before each stream, because every stream is read twice:
            // first into an empty buffer to get lSize, then into a buffer of that size.
            byte[] bytBuf = new byte[0];
            uint lSize = 0;
            // Set from the "_hdb" just written to the workspace; zero means there are no numbered
            // pieces to join.
            int nConcatenateCount = 0;
            bool bResourceFlag = false;

			/////////////////////////////////////////////////////////////////////////////////
			// インポートファイルからパスとファイル名を分離
			// ・分離できなかったらインポートファイルフォーマットエラー
			/////////////////////////////////////////////////////////////////////////////////
			try{
				// An exception while splitting the path is reported with the same not-exist code
				// as a file that is not found.
				szImportDir = System.IO.Path.GetDirectoryName(szImportFileName);
				szImportFile = System.IO.Path.GetFileName(szImportFileName);
			}catch{
				return ECErrorDefine.ESDB2_IMPORTFILENOTEXIST_ERR;
			}

			if(!(cDirSupport.CheckFileExist(szImportDir, szImportFile))){
				return ECErrorDefine.ESDB2_IMPORTFILENOTEXIST_ERR; 
			}

			//////////////////////////////////////////////////////////////////////////////////
			// テンポラリー初期化
			// ・インポートのための作業を行う場所として、新規テンポラリーディレクトリを準備する
			// ・空のワークスペースホームを作る。
			// ・ワークスペースホームを開く。
			// ・ワークスペースを作る。
			//////////////////////////////////////////////////////////////////////////////////
			// テンポラリーディレクトリ名の決定
			nRetCode = cDirSupport.CreateTempDirectory(ref szTempDirectoryPath);
			// A zero return code with an empty path still counts as a failure, because every later
			// workspace path is built from szTempDirectoryPath.
			if(nRetCode != 0 || string.Empty == szTempDirectoryPath){
				return ECErrorDefine.ESDB2_CREATETEMPDIRECTORY_ERR;
			}
			
			// ワークスペースホームを作成
			ECProjectDatabaseManager db;
			try{
				// All workspace calls below go to this new instance, not to the manager this
				// method runs on.
				db = new ECProjectDatabaseManager();
			}catch{
				return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
			}

			nRetCode = db.CreateWorkspacehome(szTempDirectoryPath);

            // ワークスペースホーム作成エラー処理
			if(nRetCode != 0){
				// Removes whatever the failed create left behind before passing its code back
				// unchanged.
				db.DeleteWorkspacehome(szTempDirectoryPath);
				return nRetCode;
			}
			else
			{
				// ワークスペースホームフラグ上げ
				bWorkspacehomeCreated = true;
			}
			
			// ワークスペースホームを開く
			nRetCode = db.OpenWorkspacehome(szTempDirectoryPath);
			if(nRetCode != 0){
				return nRetCode;
			}

			// This fixed name goes back to the caller through the ref parameter; the workspace
			// then sits at szTempDirectoryPath combined with "TempWorkspace".
			szTempWorkspaceName = "TempWorkspace";

			// ワークスペースを生成
			nRetCode = db.CreateWorkspace(szTempWorkspaceName);
			if(nRetCode != 0){
				db.DeleteWorkspace(szTempWorkspaceName);
				if (bWorkspacehomeCreated )
				{
					db.DeleteWorkspacehome(szTempDirectoryPath);
				}
				return nRetCode;
			} 	

			// ワークスペースのパス
			szTempWorkspacePath = System.IO.Path.Combine(szTempDirectoryPath, szTempWorkspaceName);

			///////////////////////////////////////////////////////////////////////////////////
			// 既存のプロジェクトリストファイルを削除
			///////////////////////////////////////////////////////////////////////////////////
			nRetCode = cDirSupport.DeleteFile(szTempWorkspacePath, "projectlist.xml");
			// Clears any projectlist.xml already in the new workspace, so the one checked and read
			// later is the copy written from the import file.
			if(nRetCode != 0){
				return nRetCode;
			}

			//////////////////////////////////////////////////////////////////////////////////
			// テンポラリーディレクトリを作る
			// ・インポートファイルを複数ファイル分解した場合、連結して1ファイルにすると
			// 　「1ファイル＋フォルダ」となってしまう。
			// 　→1ファイルだけの状態に戻す手間を省くため、インポートファイルは一旦分解せずにコピーする。
			// ・コピー先のディレクトリを作る
			//////////////////////////////////////////////////////////////////////////////////
			nRetCode = cDirSupport.CreateTempDirectory(ref szImportTempDir);
			if(nRetCode != 0 || string.Empty == szImportTempDir){
				return nRetCode;
			}

			nRetCode = cDirSupport.CopyFile(System.IO.Path.GetDirectoryName(szImportFileName), 
											szImportTempDir, 
											System.IO.Path.GetFileName(szImportFileName),
											false);
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return nRetCode;
			}
			
			// コピー先を、インポートネームに見立てる
			szImportFileName = System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName));

			///////////////////////////////////////////////////////
			// インポートファイル名初期化
			///////////////////////////////////////////////////////
            #region 構造化ストレージライブラリインスタンス生成

            StructuredUtil.ECStructuredUtil cStructuredOperation;
			try
			{
				// A constructor failure is reported as a memory allocation error, and only the
				// import copy's directory is removed.
				cStructuredOperation = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                cDirSupport.DeleteTempDirectory(szImportTempDir);
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            #endregion 構造化ストレージライブラリインスタンス生成

			//////////////////////////////////////////////////////////////////////////////////
			// projectlist.xml を、テンポラリにコピー
			//////////////////////////////////////////////////////////////////////////////////
			bytBuf = new byte[0];
			lSize = 0;

			// Only bChkExist decides the outcome; the return value of Exists is not checked.
			cStructuredOperation.Exists(System.IO.Path.Combine(szImportTempDir,  System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", ref bChkExist);
			if (!bChkExist)
			{
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
			}
			
			// 構造化ストレージファイルから読み込み
			nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", bytBuf, ref lSize);
			// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
			}

			// 読み込んだサイズ分を確保する。
			bytBuf = new byte[lSize];
			// Reads the stream again into a buffer sized from the first call's lSize; for example,
			// a 2048 reported by the first Read gives a 2048-byte buffer here.
			nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", bytBuf, ref lSize);
			// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
			}
			
			// ワークスペースへ書き込み
			nRetCode = cDirSupport.WriteFile(szTempWorkspacePath, "projectlist.xml", bytBuf);
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return nRetCode;
			}

			// When bProjectInfoOnly is true this whole block is skipped and arrResourceFiles stays
			// empty. projectlist.xml is then the only stream copied, and the second full-import
			// block further down is skipped too.
			if (!bProjectInfoOnly)
			{
				//////////////////////////////////////////////////////////////////////////////////
				// projectdatalist.xml を、テンポラリにコピー
				//////////////////////////////////////////////////////////////////////////////////
				bytBuf = new byte[0];
				lSize = 0;			

				// Unlike the optional resources, a missing project data list stream fails the
				// import.
				cStructuredOperation.Exists(System.IO.Path.Combine(szImportTempDir,  System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", ref bChkExist);
				if (!bChkExist)
				{
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
				
				// 構造化ストレージファイルから読み込み
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。	
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
				
				// 読み込んだサイズ分を確保する。
				bytBuf = new byte[lSize];
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
				
				// ワークスペースへ書き込み
				nRetCode = cDirSupport.WriteFile(szTempWorkspacePath, "projectdatalist.xml", bytBuf);
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return nRetCode;
				}

				/////////////////////////////////////////////////////////////
				// データベースファイルの準備
				// hdb を、テンポラリに取ってくる
				/////////////////////////////////////////////////////////////
				bytBuf = new byte[0];
				lSize = 0;
				// "_hdb" is required in a full import; its numbered pieces are handled only when
				// the count below is above zero.
				cStructuredOperation.Exists(System.IO.Path.Combine(szImportTempDir,  System.IO.Path.GetFileName(szImportFileName)), "_hdb", ref bChkExist);
				if (!bChkExist)
				{
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
				
				// 構造化ストレージファイルから読み込み
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}

				// 読み込んだサイズ分を確保する。
				bytBuf = new byte[lSize];
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
		
				// ワークスペースへ書き込み
				nRetCode = cDirSupport.WriteFile(szTempWorkspacePath, "_hdb", bytBuf);
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return nRetCode;
				}

				// hdb * の連結数を知る
				cDirSupport.GetConcatenateCountOneFileProjectFormat(szTempWorkspacePath, "_hdb", ref nConcatenateCount);
				// 結合ファイルがあったか
				if (0 < nConcatenateCount)
				{
					// The "_hdb" already in the workspace is copied into this separate directory,
					// and the numbered pieces are gathered beside it before joining.
					string szTempConcatenate = string.Empty;
					nRetCode = cDirSupport.CreateTempDirectory(ref szTempConcatenate);
					if(nRetCode != 0 || string.Empty == szTempConcatenate){
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						return nRetCode;
					}
					nRetCode = cDirSupport.CopyFile(szTempWorkspacePath, szTempConcatenate, "_hdb", false);
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}

					// 結合対象ファイルをとってくる
					for (int ii=1;ii<=nConcatenateCount;ii++)
					{
						// Index 1 is skipped; the plain "_hdb" copied into szTempConcatenate
						// stands in that position. For a count of 3, the loop fetches "_hdb.002"
						// and "_hdb.003", with D3 padding the index to three digits.
						if (2 <= ii)
						{
							bytBuf = new byte[0];
							lSize = 0;

							cStructuredOperation.Exists(System.IO.Path.Combine(szImportTempDir,  System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), ref bChkExist);
							if (!bChkExist)
							{
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
							}
							
							// 構造化ストレージファイルから読み込み
							nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), bytBuf, ref lSize);
							// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
							if(nRetCode != 0){
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
							}

							// 読み込んだサイズ分を確保する。
							bytBuf = new byte[lSize];
							nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), bytBuf, ref lSize);
							// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
							if(nRetCode != 0){
								
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
							}
						
							// 結合用フォルダへ書き込み
							nRetCode = cDirSupport.WriteFile(szTempConcatenate, "_hdb." + ii.ToString("D3"), bytBuf);
							if(nRetCode != 0){
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return nRetCode;
							}			
						}
					}
					/////////////////////////////////////////////////////////////
					// ディレクトリ一時フォルダで結合する
					/////////////////////////////////////////////////////////////
					nRetCode = cDirSupport.ConcatenateFiles(szTempConcatenate, szImportTempDir, "_hdb");
					// ConcatenateFiles builds the joined "_hdb" in szImportTempDir. The next copy
					// moves that file into the workspace, where the first piece was written
					// earlier.
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}
					///////////////////////////////////////////
					// 結合したファイルを、ワークスペースにいれる
					///////////////////////////////////////////
					nRetCode = cDirSupport.CopyFile(szImportTempDir, szTempWorkspacePath, "_hdb", true);
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}
					// Only the joining directory is removed here; the import copy is still needed
					// for the remaining streams.
					cDirSupport.DeleteTempDirectory(szTempConcatenate);
				}

				///////////////////////////////////////////////////////////////////////////////////
				// 取り込み対象のリソースファイル
				///////////////////////////////////////////////////////////////////////////////////
				arrResourceFiles.Add("checkout.xml");
				arrResourceFiles.Add("labellink.xml");
				arrResourceFiles.Add("label.xml");
				arrResourceFiles.Add("dataprotection.xml");
				arrResourceFiles.Add("history.xml");
				arrResourceFiles.Add("storedhistory.xml");
				arrResourceFiles.Add("user.xml");
				arrResourceFiles.Add("securitylevel.xml");
				arrResourceFiles.Add("_storedhdb");
			}

			// こんだけ読んで、無事でなかったらエラー
			if(!(cDirSupport.CheckFileExist(szTempWorkspacePath, "projectlist.xml"))){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_PROJECTXMLDBNOTEXIST_ERR;
			}

			// インポートを行うために、まずプロジェクトリストを開く。
			nRetCode = db.OpenWorkspace(szTempWorkspaceName);
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return nRetCode;
			}

			// プロジェクトリストを読み込む。
			nRetCode = db.m_cProjectMgr.ReadProjectXMLDB();
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
			return nRetCode;
			}

			////////////////////////////////////////////////////////////////
			// インポート用にとったプロジェクトリストを取得
			////////////////////////////////////////////////////////////////
			// プロジェクトリストを取得する。
			nRetCode = db.m_cProjectMgr.GetProjectList(0, ref rowProjects);
			// A failure here is reported as a bad project record in the import file, not with the
			// code GetProjectList returned.
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_PROJECTRECORDWRONGINIMPORTFILE_ERR;
			}
			// １件以外見つかった場合は、
			if(1 != rowProjects.Length){
				// An import file must carry exactly one project; zero rows or two or more rows are
				// rejected with the same code.
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return ECErrorDefine.ESDB2_PROJECTRECORDWRONGINIMPORTFILE_ERR;
			}
			// This single row is the only project information handed back to the caller.
			rowImportProject = rowProjects[0];

			if (!bProjectInfoOnly)
			{
				/////////////////////////////////////////////////////////////////////////////////
				// 非構造化ファイルのインポート
				/////////////////////////////////////////////////////////////////////////////////
				
				// プロジェクトデータリストファイルを開く。
				nRetCode = db.m_cProjectdataMgr.ReadProjectdataXMLDB();
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return nRetCode;
				}

				// プロジェクトデータリストを開く。
				DSPROJECTDATA.D_ProjectdataRow[] rowProjectdatas = null;
				// Only entries whose bStructuredStorage is false are added. Their szName values
				// come from the imported data list and become file names in the workspace, which
				// is why each write is checked by IsPathInsideDirectory.
				db.m_cProjectdataMgr.GetProjectdataList(ref rowProjectdatas);
				if (1 <= rowProjectdatas.Length)
				{
					for (int ii=0; ii<rowProjectdatas.Length; ii++)
					{
						// 非構造化のみ
						if (!rowProjectdatas[ii].bStructuredStorage)
						{
							arrResourceFiles.Add(rowProjectdatas[ii].szName);
						}
					}
				}
				///////////////////////////////////////////////////////////////////////////////////
				// 条件でインポート　ーーーーーーーーーーーーーーーーーーーＳｔａｒｔーーーーーーーーーーーーーーーーーー
				///////////////////////////////////////////////////////////////////////////////////
				for (int ii=0;ii<arrResourceFiles.Count;ii++)
				{
					// Each name goes through the same exists, size, read and write steps. Any
					// failure breaks out of the loop with nRetCode nonzero and leaves the cleanup
					// to the check after the loop.
					bytBuf = new byte[0];
					lSize = 0;
					Boolean bResourceExist = false;
					// A fresh bResourceExist is used for each name, so a true result for one entry
					// cannot carry over to the next.
					cStructuredOperation.Exists(System.IO.Path.Combine(szImportTempDir,  System.IO.Path.GetFileName(szImportFileName)), arrResourceFiles[ii].ToString(), ref bResourceExist);

					// Optional resources missing from the storage file are skipped without error.
					// The project list, data list and "_hdb" parts are required and fail with
					// ESDB2_IMPROTPROJECTFAIL_ERR when absent.
					if (bResourceExist == true)
					{
						// 書き込み先がワークスペース内に収まるか確認
						if (!IsPathInsideDirectory(szTempWorkspacePath, arrResourceFiles[ii].ToString()))
						{
							// An entry whose name would resolve outside the workspace fails the
							// whole import rather than being skipped.
							nRetCode = ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
							break;
						}

						// 構造化ストレージファイルから読み込み
						nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), arrResourceFiles[ii].ToString(), bytBuf, ref lSize);
						// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
						if(nRetCode != 0){
							break;
						}

						// 読み込んだサイズ分を確保する。
						bytBuf = new byte[lSize];
						nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szImportTempDir, System.IO.Path.GetFileName(szImportFileName)), arrResourceFiles[ii].ToString(), bytBuf, ref lSize);
						// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
						if(nRetCode != 0){
							break;
						}

						// ワークスペースへ書き込み
						nRetCode = cDirSupport.WriteFile(szTempWorkspacePath, arrResourceFiles[ii].ToString(), bytBuf);
						if(nRetCode != 0){
							break;
						}
					}
				}

				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。	
				if(nRetCode != 0){
					// Every loop failure, including codes returned by WriteFile, is reported as
					// ESDB2_IMPROTPROJECTFAIL_ERR.
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return ECErrorDefine.ESDB2_IMPROTPROJECTFAIL_ERR;
				}
				///////////////////////////////////////////////////////////////////////////////////
				// 条件でインポート　ーーーーーーーーーーーーーーーーーーーＥｎｄーーーーーーーーーーーーーーーーーー
				///////////////////////////////////////////////////////////////////////////////////
			}

			///////////////////////////////////////////////////////////////////////////////////
			// インポートファイルは不要
			///////////////////////////////////////////////////////////////////////////////////
			cDirSupport.DeleteTempDirectory(szImportTempDir);

			// On success only the import copy is removed. The workspace home at
			// szTempDirectoryPath and its "TempWorkspace" are left in place for the caller, which
			// gets both names through the ref parameters.
			return 0;
        }

		/// <summary>
		/// Returns true only when szName, resolved against szBaseDir, lands under that directory.
		/// Any ".." parts are resolved before comparing, and a rooted szName is checked as given,
		/// because Path.Combine returns it unchanged.
		/// </summary>
		private static bool IsPathInsideDirectory(string szBaseDir, string szName)
		{
			try
			{
				// Trims any trailing separators and then appends exactly one, so "C:\Tmp\W"
				// becomes "C:\Tmp\W\" and a sibling such as "C:\Tmp\W2\x" does not match by
				// prefix.
				string szBase = System.IO.Path.GetFullPath(szBaseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				// For example, base "C:\Tmp\W" with name "..\x.xml" resolves to "C:\Tmp\x.xml",
				// which fails the prefix test below.
				string szTarget = System.IO.Path.GetFullPath(System.IO.Path.Combine(szBaseDir, szName));
				// The comparison ignores case, so "c:\tmp\w\a.xml" still counts as inside
				// "C:\Tmp\W\".
				return szTarget.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				// Any exception while resolving either path, such as one caused by invalid
				// characters, is treated as outside the directory.
				return false;
			}
		}
        #endregion

	}
}
