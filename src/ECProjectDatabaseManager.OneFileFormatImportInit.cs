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
			// Returns 0 on success. On success the workspace home at szTempDirectoryPath holds
			// workspace "TempWorkspace" with the imported files, and it is left for the caller.
			int nRetCode = 0;
			string szImportDir = string.Empty;
			string szImportFile = string.Empty;
			string szImportTempDir = string.Empty;
			DSPROJECT.D_ProjectRow[] row = new DSPROJECT.D_ProjectRow[0];

            string szChmTempDir = string.Empty;
            bool bChmFlag = false;
            ArrayList bychDirResources = new ArrayList();
            bool bChkExist = false;
            string tempImport = string.Empty;
            byte[] bytBuf = new byte[0];
            uint lSize = 0;
            int nConcatenateCount = 0;
            bool bResourceFlag = false;

			/////////////////////////////////////////////////////////////////////////////////
			// インポートファイルからパスとファイル名を分離
			// ・分離できなかったらインポートファイルフォーマットエラー
			/////////////////////////////////////////////////////////////////////////////////
			try{
				szImportDir = System.IO.Path.GetDirectoryName(szImportFileName);
				szImportFile = System.IO.Path.GetFileName(szImportFileName);
			}catch{
				return 50531588;
			}

			// A file that does not exist gives the same format error as a path that cannot be
			// split.
			if(!(cDirSupport.CheckFileExist(szImportDir, szImportFile))){
				return 50531588; 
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
			// A zero return with an empty path still counts as failure, since every later path is
			// built on it.
			if(nRetCode != 0 || string.Empty == szTempDirectoryPath){
				return 50531343;
			}
			
			// ワークスペースホームを作成
			ECProjectDatabaseManager db;
			try{
				db = new ECProjectDatabaseManager();
			}catch{
				return 50528257;
			}

			nRetCode = db.CreateWorkspacehome(szTempDirectoryPath);

            // ワークスペースホーム作成エラー処理
			if(nRetCode != 0){
				// The workspace home is removed when creating it fails, so nothing is left behind
				// in the new temp directory.
				db.DeleteWorkspacehome(szTempDirectoryPath);
				return nRetCode;
			}
			else
			{
				// ワークスペースホームフラグ上げ
				bChmFlag = true;
			}
			
			// ワークスペースホームを開く
			nRetCode = db.OpenWorkspacehome(szTempDirectoryPath);
			if(nRetCode != 0){
				return nRetCode;
			}

			// The name is fixed. Uniqueness comes from the fresh temporary directory it lives in.
			szTempWorkspaceName = "TempWorkspace";

			// ワークスペースを生成
			nRetCode = db.CreateWorkspace(szTempWorkspaceName);
			if(nRetCode != 0){
				db.DeleteWorkspace(szTempWorkspaceName);
				if (bChmFlag )
				{
					db.DeleteWorkspacehome(szTempDirectoryPath);
				}
				return nRetCode;
			} 	

			// ワークスペースのパス
			tempImport = System.IO.Path.Combine(szTempDirectoryPath, szTempWorkspaceName);

			///////////////////////////////////////////////////////////////////////////////////
			// 既存のプロジェクトリストファイルを削除
			///////////////////////////////////////////////////////////////////////////////////
			nRetCode = cDirSupport.DeleteFile(tempImport, "projectlist.xml");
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

			// Copied whole without overwrite into a fresh folder. The file is not split apart, so
			// no joined file plus folder has to be put back into one file afterwards.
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
			szChmTempDir = szImportTempDir;
            #region 構造化ストレージライブラリインスタンス生成

            StructuredUtil.ECStructuredUtil cStructuredOperation;
			try
			{
				cStructuredOperation = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                cDirSupport.DeleteTempDirectory(szImportTempDir);
                return 50528257;
            }

            #endregion 構造化ストレージライブラリインスタンス生成

			//////////////////////////////////////////////////////////////////////////////////
			// projectlist.xml を、テンポラリにコピー
			//////////////////////////////////////////////////////////////////////////////////
			bytBuf = new byte[0];
			lSize = 0;

			// The return value is not checked. A missing entry shows only as bChkExist staying
			// false.
			cStructuredOperation.Exists(System.IO.Path.Combine(szChmTempDir,  System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", ref bChkExist);
			if (!bChkExist)
			{
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531586;
			}
			
			// 構造化ストレージファイルから読み込み
			nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", bytBuf, ref lSize);
			// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531586;
			}

			// 読み込んだサイズ分を確保する。
			bytBuf = new byte[lSize];
			nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectlist.xml", bytBuf, ref lSize);
			// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531586;
			}
			
			// ワークスペースへ書き込み
			nRetCode = cDirSupport.WriteFile(tempImport, "projectlist.xml", bytBuf);
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return nRetCode;
			}

			// With bProjectInfoOnly set, only projectlist.xml is copied. The data list, database,
			// resources and data files are skipped, both here and after the project check.
			if (!bProjectInfoOnly)
			{
				//////////////////////////////////////////////////////////////////////////////////
				// projectdatalist.xml を、テンポラリにコピー
				//////////////////////////////////////////////////////////////////////////////////
				bytBuf = new byte[0];
				lSize = 0;			

				cStructuredOperation.Exists(System.IO.Path.Combine(szChmTempDir,  System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", ref bChkExist);
				if (!bChkExist)
				{
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
				
				// 構造化ストレージファイルから読み込み
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。	
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
				
				// 読み込んだサイズ分を確保する。
				bytBuf = new byte[lSize];
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "projectdatalist.xml", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
				
				// ワークスペースへ書き込み
				nRetCode = cDirSupport.WriteFile(tempImport, "projectdatalist.xml", bytBuf);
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
				cStructuredOperation.Exists(System.IO.Path.Combine(szChmTempDir,  System.IO.Path.GetFileName(szImportFileName)), "_hdb", ref bChkExist);
				if (!bChkExist)
				{
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
				
				// 構造化ストレージファイルから読み込み
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}

				// 読み込んだサイズ分を確保する。
				bytBuf = new byte[lSize];
				nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb", bytBuf, ref lSize);
				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
		
				// ワークスペースへ書き込み
				nRetCode = cDirSupport.WriteFile(tempImport, "_hdb", bytBuf);
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return nRetCode;
				}

				// hdb * の連結数を知る
				cDirSupport.GetConcatenateCountOneFileProjectFormat(tempImport, "_hdb", ref nConcatenateCount);
				// 結合ファイルがあったか
				if (0 < nConcatenateCount)
				{
					string szTempConcatenate = string.Empty;
					nRetCode = cDirSupport.CreateTempDirectory(ref szTempConcatenate);
					if(nRetCode != 0 || string.Empty == szTempConcatenate){
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						return nRetCode;
					}
					nRetCode = cDirSupport.CopyFile(tempImport, szTempConcatenate, "_hdb", false);
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}

					// 結合対象ファイルをとってくる
					for (int ii=1;ii<=nConcatenateCount;ii++)
					{
						if (2 <= ii)
						{
							bytBuf = new byte[0];
							lSize = 0;

							cStructuredOperation.Exists(System.IO.Path.Combine(szChmTempDir,  System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), ref bChkExist);
							if (!bChkExist)
							{
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return 50531586;
							}
							
							// 構造化ストレージファイルから読み込み
							nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), bytBuf, ref lSize);
							// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
							if(nRetCode != 0){
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return 50531586;
							}

							// 読み込んだサイズ分を確保する。
							bytBuf = new byte[lSize];
							// Parts after the first are stored as "_hdb." plus a three-digit
							// index, e.g. ii=2 gives "_hdb.002" and ii=12 gives "_hdb.012". The
							// loop skips ii=1 because "_hdb" itself is the first part and was
							// copied into the join folder already.
							nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), "_hdb." + ii.ToString("D3"), bytBuf, ref lSize);
							// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
							if(nRetCode != 0){
								
								cDirSupport.DeleteTempDirectory(szImportTempDir);
								cDirSupport.DeleteTempDirectory(szTempConcatenate);
								return 50531586;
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
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}
					///////////////////////////////////////////
					// 結合したファイルを、ワークスペースにいれる
					///////////////////////////////////////////
					nRetCode = cDirSupport.CopyFile(szImportTempDir, tempImport, "_hdb", true);
					if (nRetCode != 0)
					{
						cDirSupport.DeleteTempDirectory(szImportTempDir);
						cDirSupport.DeleteTempDirectory(szTempConcatenate);
						return nRetCode;
					}
					cDirSupport.DeleteTempDirectory(szTempConcatenate);
				}

				///////////////////////////////////////////////////////////////////////////////////
				// 取り込み対象のリソースファイル
				///////////////////////////////////////////////////////////////////////////////////
				bychDirResources.Add("checkout.xml");
				// Fixed auxiliary files. Each one is copied only if the storage file holds it.
				bychDirResources.Add("labellink.xml");
				bychDirResources.Add("label.xml");
				bychDirResources.Add("dataprotection.xml");
				bychDirResources.Add("history.xml");
				bychDirResources.Add("storedhistory.xml");
				bychDirResources.Add("user.xml");
				bychDirResources.Add("securitylevel.xml");
				bychDirResources.Add("_storedhdb");
			}

			// こんだけ読んで、無事でなかったらエラー
			if(!(cDirSupport.CheckFileExist(tempImport, "projectlist.xml"))){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531589;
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
			nRetCode = db.m_cProjectMgr.GetProjectList(0, ref row);
			if(nRetCode != 0){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531590;
			}
			// １件以外見つかった場合は、
			if(1 != row.Length){
				cDirSupport.DeleteTempDirectory(szImportTempDir);
				return 50531590;
			}
			rowImportProject = row[0];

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
				DSPROJECTDATA.D_ProjectdataRow[] row3 = null;
				db.m_cProjectdataMgr.GetProjectdataList(ref row3);
				if (1 <= row3.Length)
				{
					for (int ii=0; ii<row3.Length; ii++)
					{
						// 非構造化のみ
						if (!row3[ii].bStructuredStorage)
						{
							bychDirResources.Add(row3[ii].szName);
						}
					}
				}
				///////////////////////////////////////////////////////////////////////////////////
				// 条件でインポート　ーーーーーーーーーーーーーーーーーーーＳｔａｒｔーーーーーーーーーーーーーーーーーー
				///////////////////////////////////////////////////////////////////////////////////
				for (int ii=0;ii<bychDirResources.Count;ii++)
				{
					bytBuf = new byte[0];
					lSize = 0;
					Boolean bc = false;
					cStructuredOperation.Exists(System.IO.Path.Combine(szChmTempDir,  System.IO.Path.GetFileName(szImportFileName)), bychDirResources[ii].ToString(), ref bc);

					// Optional resources missing from the storage file are skipped without error.
					// The project list, data list and "_hdb" parts are required and fail with
					// 50531586 when absent.
					if (bc == true)
					{
						// 書き込み先がワークスペース内に収まるか確認
						if (!IsPathInsideDirectory(tempImport, bychDirResources[ii].ToString()))
						{
							nRetCode = 50531586;
							break;
						}

						// 構造化ストレージファイルから読み込み
						nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), bychDirResources[ii].ToString(), bytBuf, ref lSize);
						// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
						if(nRetCode != 0){
							break;
						}

						// 読み込んだサイズ分を確保する。
						bytBuf = new byte[lSize];
						nRetCode = cStructuredOperation.Read(System.IO.Path.Combine(szChmTempDir, System.IO.Path.GetFileName(szImportFileName)), bychDirResources[ii].ToString(), bytBuf, ref lSize);
						// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。
						if(nRetCode != 0){
							break;
						}

						// ワークスペースへ書き込み
						nRetCode = cDirSupport.WriteFile(tempImport, bychDirResources[ii].ToString(), bytBuf);
						if(nRetCode != 0){
							break;
						}
					}
				}

				// エラーがあったら、インポート関係の一時ファイルを消していったん終わる。	
				if(nRetCode != 0){
					cDirSupport.DeleteTempDirectory(szImportTempDir);
					return 50531586;
				}
				///////////////////////////////////////////////////////////////////////////////////
				// 条件でインポート　ーーーーーーーーーーーーーーーーーーーＥｎｄーーーーーーーーーーーーーーーーーー
				///////////////////////////////////////////////////////////////////////////////////
			}

			///////////////////////////////////////////////////////////////////////////////////
			// インポートファイルは不要
			///////////////////////////////////////////////////////////////////////////////////
			cDirSupport.DeleteTempDirectory(szImportTempDir);

			return 0;
        }

		/// <summary>
		/// Resolves the name against the base and accepts it only if the full path stays under the
		/// base. The base gets one trailing separator, so a sibling such as "TempWorkspace2" does
		/// not match "TempWorkspace". Any exception from path resolution, such as invalid
		/// characters, counts as outside.
		/// </summary>
		private static bool IsPathInsideDirectory(string szBaseDir, string szName)
		{
			try
			{
				string szBase = System.IO.Path.GetFullPath(szBaseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				string szTarget = System.IO.Path.GetFullPath(System.IO.Path.Combine(szBaseDir, szName));
				return szTarget.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}
        #endregion

	}
}
