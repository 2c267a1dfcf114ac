/*
 * Upgrades an open project's table files in place, takes and releases lock files on project
 * folders, saves cached tables before shrinking a project, reopens a project left open by a crash,
 * and lists project data with its checkout state. OpenProjectForcibly drives the upgrade. It
 * validates the path, refuses to run while another workspace home, workspace or project is open,
 * and checks that every required file exists. It then opens the workspace home and workspace, runs
 * LocalConvertProjectXMLtoMDB once, and calls LocalConvertProject again while it reports
 * PROCESSING, before opening the project. The managers cache tables: a Read...XMLDB call loads a
 * table, Get/Edit/Set calls change the cached rows, and Write...XMLDB saves them. The
 * m_cDupSupport lock files guard each table while it is being changed.
 */
namespace NorviLia
{
    using ECCabUtil;
    using System;
    using System.Data;
    using System.Data.SqlTypes;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;
    
    
    /// <summary>
    ///プロジェクト管理部内の制御を行うモジュールです。
    /// </summary>
    public partial class ECProjectDatabaseManager
    {
        /// <summary>
        /// Converts the current project's security and protection tables in two phases and returns
        /// 0, PROCESSING when a lock is already held, or an error code. If storedhistory.xml is
        /// missing, it first builds dataprotection.xml from scratch, remakes checkout.xml and
        /// creates storedhistory.xml. It then holds locks on the securitylevel, projectdatalist,
        /// dataprotection and history tables, remaps every security level rank, replaces the
        /// creator and editor IDs with the administrator's ID, and writes the four tables back. It
        /// returns 0 with nothing changed when the administrator lookup does not find exactly one
        /// row with ADMINISTRATORS_RANK.
        /// </summary>
        private int LocalConvertProject()
        {
            // Holds each step's result code; it is 0 on success, and any other value is returned
            // to the caller as it is.
            int iRet = 0;
            // Filled with the project's full folder path below; it is also used in the catch block
            // to release the locks, even if the failure happened before the path was known.
            string szPath = string.Empty;
            string szTmp = string.Empty;
            // A table of one row and two columns for the replace calls near the end: column 0
            // receives the administrator's user ID and column 1 receives 0.
            int[,] iReplaceInfo = new int[1, 2];
            
            // 現在開いているプロジェクトの情報を取得する
            try
            {
                // プロジェクトのフルパス名を取得する
                this.m_cProjectMgr.GetProjectFullPath(ref szPath);
                
                // リクエスト情報テーブル(storedhistory.xml)のディレクトリ存在チェック
                string szStoredHistoryPath = Path.Combine(szPath, "storedhistory.xml");
                // One instance serves for the file deletions and creations in the first phase and
                // for the write-access checks in the second.
                NorviLia.ECDirectorySupport cDirSupport = new NorviLia.ECDirectorySupport();
                // storedhistory.xml is created at the end of this block, so once the block
                // finishes, later calls skip the rebuild. If any step inside throws, the file is
                // never created and the next call rebuilds everything again.
                if (!File.Exists(szStoredHistoryPath))
                {
                    // A fresh typed dataset that receives the old project data list read from
                    // projectdatalist.xml.
                    DSPROJECTDATA cProjectdataSet = new DSPROJECTDATA();
                    cProjectdataSet.Clear();
                    // ファイルをOpenしてデータ取得
                    FileStream fs = new FileStream(
                        Path.Combine(szPath, "projectdatalist.xml"),
                        FileMode.Open, FileAccess.Read);
                    // DTDをチェック
                    iRet = ECXMLDBSupport.CheckDTD(fs);
                    // A failed DTD check closes the stream and returns the check's code before any
                    // file in the folder has been touched.
                    if (0 != iRet)
                    {
                        fs.Close();
                        return iRet;
                    }
                    // The finally block closes the stream even if ReadXml throws; the exception
                    // then reaches the outer catch, which returns UNEXPECTED.
                    try
                    {
                        cProjectdataSet.ReadXml(fs);
                    }
                    finally
                    {
                        fs.Close();
                    }
                    // The empty array is only a placeholder; Select() with no filter returns every
                    // row in the table, and that result replaces it.
                    DSPROJECTDATA.D_ProjectdataRow[] rowOldProjectdatas = new DSPROJECTDATA.D_ProjectdataRow[0];
                    rowOldProjectdatas = ((DSPROJECTDATA.D_ProjectdataRow[])(cProjectdataSet.D_Projectdata.Select()));

                    // The security levels are loaded the same way as the project data, with the
                    // same DTD check and close-on-failure handling.
                    DSSECURITYLEVEL cSecuritylevelSet = new DSSECURITYLEVEL();
                    cSecuritylevelSet.Clear();
                    // ファイルをOpenしてデータ取得
                    fs = new FileStream(
                        Path.Combine(szPath, "securitylevel.xml"),
                        FileMode.Open, FileAccess.Read);
                    // DTDをチェック
                    iRet = ECXMLDBSupport.CheckDTD(fs);
                    // As above, a failed DTD check returns before anything has been written.
                    if (0 != iRet)
                    {
                        fs.Close();
                        return iRet;
                    }
                    try
                    {
                        // Parsing happens inside try so the stream is closed even when the XML
                        // cannot be read.
                        cSecuritylevelSet.ReadXml(fs);
                    }
                    finally
                    {
                        fs.Close();
                    }
                    // Again Select() with no filter, so this holds every security level row.
                    DSSECURITYLEVEL.D_SecuritylevelRow[] rowOldSecuritylevels = new DSSECURITYLEVEL.D_SecuritylevelRow[0];
                    rowOldSecuritylevels = ((DSSECURITYLEVEL.D_SecuritylevelRow[])(cSecuritylevelSet.D_Securitylevel.Select()));
                    
                    // The new protection table is built entirely in memory and only saved to disk
                    // after the loops below.
                    DSPROJECTDATAPROTECTION cDataprotectionSet = new DSPROJECTDATAPROTECTION();
                    cDataprotectionSet.Clear();
                    // One protection row is made for every pair of project data row and security
                    // level. For example, 3 project data rows and 2 levels give 6 rows, each with
                    // view, edit and save set to true and the scrap flag set to false. If either
                    // table is empty, the table has no rows.
                    for (int i = 0; i < rowOldProjectdatas.Length; i++)
                    {
                        for (int j = 0; j < rowOldSecuritylevels.Length; j++)
                        {
                            // A new row is filled with both IDs and the default flags before it is
                            // added to the table.
                            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowDataprotection = cDataprotectionSet.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                            rowDataprotection.iProjectdataID = rowOldProjectdatas[i].iID;
                            rowDataprotection.iSecuritylevelID = rowOldSecuritylevels[j].iID;
                            rowDataprotection.bDataView = true;
                            rowDataprotection.bDataEdit = true;
                            rowDataprotection.bDataSave = true;
                            rowDataprotection.bScrapFlag = false;
                            cDataprotectionSet.L_ProjectdataProtection.AddL_ProjectdataProtectionRow(rowDataprotection);
                        }
                    }
                    // The old file is deleted first because FileMode.CreateNew throws if the file
                    // already exists; that exception would end the whole conversion with
                    // UNEXPECTED.
                    cDirSupport.DeleteFile(szPath,"dataprotection.xml");
                    FileStream protectionOut = new FileStream(
                        Path.Combine(szPath, "dataprotection.xml"),
                        FileMode.CreateNew, FileAccess.Write);
                    // DiffGram mode writes each row together with its row state, not just the
                    // plain data.
                    cDataprotectionSet.WriteXml(protectionOut,XmlWriteMode.DiffGram);
                    // Flush(true) asks the operating system to push the data to disk before the
                    // stream closes.
                    protectionOut.Flush(true);
                    protectionOut.Close();

                    // checkout.xml is deleted and then remade through MakeFile, so no old checkout
                    // records carry over into the rebuilt project.
                    cDirSupport.DeleteFile(szPath,"checkout.xml");
                    cDirSupport.MakeFile(szPath,"checkout.xml");

                    // Creating this file is the last step on purpose, because its presence is what
                    // tells later calls that the first phase is done.
                    cDirSupport.MakeFile(szPath,"storedhistory.xml");
                }


                // securitylevel.xmldupの存在チェック
                if (this.m_cDupSupport.IsOpenDupFile(szPath, "securitylevel.xmldup"))
                {
                    // Nothing has been locked yet at this point, so there is nothing to release.
                    // OpenProjectForcibly treats PROCESSING as a reason to wait and try again.
                    return ((int)(RETURN_INFO.PROCESSING));
                }
            
                // securitylevel.xmldupの作成
                if (!this.m_cDupSupport.OpenDupFile(szPath, "securitylevel.xmldup"))
                {
                    // The first lock could not be taken, so the method stops here with nothing to
                    // release.
                    return ((int)(RETURN_INFO.DUP_FILE_OPEN_ERR));
                }

                // securitylevelテーブルへの変更のためファイルを開く
                iRet = this.m_cUserMgr.ReadSecuritylevelXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }

                // Administrator権限取得
                DSSECURITYLEVEL.D_SecuritylevelRow[] rowAdministrators = null;
                // Looks up the security levels whose szName equals ADMINISTRATORS_NAME; the filter
                // string is built by GetSelectStr.
                iRet = this.m_cUserMgr.GetSecuritylevelList(
                    (Int32)SELECT_MODE.SELECT_LITERAL,
                    ECDataSetSupport.GetSelectStr("szName", ECUserManager.ADMINISTRATORS_NAME), // システム管理者権限名
                    ref rowAdministrators);
                // A failed lookup returns its own code after releasing the lock.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }
                // Any result other than exactly one row ends the method with 0 and no changes
                // made. For example, zero matches or two matches both return 0 after releasing the
                // lock.
                if (1 != rowAdministrators.Length)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return 0;
                }
                // The single matching row must also carry ADMINISTRATORS_RANK; if it has any other
                // rank, the method returns 0 without changing anything.
                if (ECUserManager.ADMINISTRATORS_RANK != rowAdministrators[0].iRank)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return 0;
                }

                // 書き込みファイルのアクセス権限を取得
                System.IO.FileAttributes dwNewSecuritylevelAttribute = 0;
                // Write access to all four target files is checked before any table is changed. If
                // one of them cannot be opened for writing, the method returns FILE_ACCESS_ERR
                // while every cached table is still unedited.
                if (!cDirSupport.CheckFileAttributeOpenEnable(
                        Path.Combine(szPath, "securitylevel.xml"), FileMode.Create, FileAccess.Write,
                        ref dwNewSecuritylevelAttribute))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return ((int)(RETURN_INFO.FILE_ACCESS_ERR));
                }
                // The same write-access check, for the protection table.
                System.IO.FileAttributes dwNewProjectDataProtectionAttribute = 0;
                if (!cDirSupport.CheckFileAttributeOpenEnable(
                        Path.Combine(szPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write,
                        ref dwNewProjectDataProtectionAttribute))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return ((int)(RETURN_INFO.FILE_ACCESS_ERR));
                }
                // The same write-access check, for the project data list.
                System.IO.FileAttributes dwNewProjectdataListAttribute = 0;
                if (!cDirSupport.CheckFileAttributeOpenEnable(
                        Path.Combine(szPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write,
                        ref dwNewProjectdataListAttribute))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return ((int)(RETURN_INFO.FILE_ACCESS_ERR));
                }
                // The same write-access check, for the history file, which the ID replacement
                // below rewrites.
                System.IO.FileAttributes dwNewHistoryAttribute = 0;
                if (!cDirSupport.CheckFileAttributeOpenEnable(
                        Path.Combine(szPath, "history.xml"), FileMode.Create, FileAccess.Write,
                        ref dwNewHistoryAttribute))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return ((int)(RETURN_INFO.FILE_ACCESS_ERR));
                }

                // 権限一覧取得
                DSSECURITYLEVEL.D_SecuritylevelRow[] rowSecuritylevels = null;
                // An empty filter string selects every security level; the loop below remaps the
                // rank of each one.
                iRet = this.m_cUserMgr.GetSecuritylevelList(
                    (Int32)SELECT_MODE.SELECT_LITERAL,
                    string.Empty,
                    ref rowSecuritylevels);
                // A failed read of the full level list releases the lock and returns that code.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }

                // projectdatalist.xmldupの存在チェック
                if (this.m_cDupSupport.IsOpenDupFile(szPath, "projectdatalist.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // Another caller holds this lock, so the method releases its own lock and
                    // returns PROCESSING, and the caller may try again.
                    return ((int)(RETURN_INFO.PROCESSING));
                }

                // projectdatalist.xmldupの作成
                if (!this.m_cDupSupport.OpenDupFile(szPath, "projectdatalist.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // The lock file could not be created, so the method returns DUP_FILE_OPEN_ERR
                    // after releasing the locks it already holds.
                    return ((int)(RETURN_INFO.DUP_FILE_OPEN_ERR));
                }

                // プロジェクトデータリストテーブルへの変更のためファイルを開く
                iRet = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
                // The project data list must be loaded into the manager's cache before
                // GetProjectdataList can return its rows.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }
                
                // プロジェクトデータリスト取得
                DSPROJECTDATA.D_ProjectdataRow[] rowProjectdatas = null;
                // Reads every project data row; the loop below walks these rows for each remapped
                // security level.
                iRet = this.m_cProjectdataMgr.GetProjectdataList(
                    ref rowProjectdatas);

                // A failed list read releases all locks and returns that code.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }
                
                // dataprotection.xmldupの存在チェック
                if (this.m_cDupSupport.IsOpenDupFile(szPath, "dataprotection.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // Another caller holds this lock, so the method releases its locks and returns
                    // PROCESSING.
                    return ((int)(RETURN_INFO.PROCESSING));
                }

                // dataprotection.xmldupの作成
                if (!this.m_cDupSupport.OpenDupFile(szPath, "dataprotection.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // The lock file could not be created, so the method returns DUP_FILE_OPEN_ERR
                    // after releasing its locks.
                    return ((int)(RETURN_INFO.DUP_FILE_OPEN_ERR));
                }

                // プロジェクトデータ保護テーブルへの変更のためファイルを開く
                iRet = this.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                // The protection table must be cached before the Get and Edit calls in the loop
                // can work on it.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }

                // システムの閲覧以上1ST3rdGX-D2(高位８ビットが存在するとき1を返す)
                for (int i = 0; i < rowSecuritylevels.Length; i++)
                {
					// システムの閲覧以上1ST3rdGX-D2
					if (ECUserManager.SYSTEMSECURITYLEVEL_1STGXD2RANK == rowSecuritylevels[i].iRank)
					{
						// A level with the 1STGXD2 rank becomes SYSTEMSECURITYLEVEL_RANK and is
						// allowed to create project data. Its protection rows are then opened up
						// below.
						rowSecuritylevels[i].iRank = ECUserManager.SYSTEMSECURITYLEVEL_RANK;
						rowSecuritylevels[i].bCreateProjectdataPermission = true;

                        // プロジェクトデータ保護テーブルの全てのプロジェクトデータに対して取得を行う
                        for (int j = 0; j < rowProjectdatas.Length; j++)
                        {
                            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection = null;
                            // Fetches the protection row for this level and project data pair. If
                            // the pair has no row, the nonzero return ends the conversion.
                            iRet = this.m_cProjectdataMgr.GetProjectdataProtectionInfo(
                                rowSecuritylevels[i].iID,
                                rowProjectdatas[j].iID,
                                string.Empty,
                                ref rowProjectdataProtection);
                            // A failed lookup releases all locks and returns its code; levels
                            // already processed keep their edits only in the cache.
                            if (0 != iRet)
                            {
                                // 重複ファイルを閉じる
                                this.m_cDupSupport.CloseAllDupFile(szPath);
                                return iRet;
                            }
                            // All three permission flags are set to true on the cached row.
                            rowProjectdataProtection.bListViewPermission = true;
                            rowProjectdataProtection.bReadPermission = true;
                            rowProjectdataProtection.bWritePermission = true;

                            // プロジェクトデータ保護テーブルのレコードを更新する
                            iRet = this.m_cProjectdataMgr.EditProjectdataProtection(
                                rowProjectdataProtection);

                            // A failed edit releases the locks and returns its code before
                            // anything is written to disk.
                            if (0 != iRet)
                            {
                                // 重複ファイルを閉じる
                                this.m_cDupSupport.CloseAllDupFile(szPath);
                                return iRet;
                            }
                        }
						

					// DB1.00の管理者権限(高位8ビット0)はプロジェクトDB2.00の管理者権限へ
					}else if (ECUserManager.ADMINISTRATORS_RANK == rowSecuritylevels[i].iRank)
					{
						// The administrator level's rank becomes PROJECTDB2SECURITYLEVEL_RANK. Its
						// protection rows are not touched here.
						rowSecuritylevels[i].iRank = ECUserManager.PROJECTDB2SECURITYLEVEL_RANK;

					// 異常な値が一つでもあったらValidation ERROR
					}else
					{
						// 重複ファイルを閉じる
						this.m_cDupSupport.CloseAllDupFile(szPath);
						// One unexpected rank is enough to stop the whole conversion with
						// VALID_ERR.
						return ((int)(RETURN_INFO.VALID_ERR));
					}

                    // セキュリティレベルテーブルを更新する
                    iRet = this.m_cUserMgr.SetSecuritylevel(rowSecuritylevels[i]);
                    // A failed store releases the locks and returns that code.
                    if (0 != iRet)
                    {
                        // 重複ファイルを閉じる
                        this.m_cDupSupport.CloseAllDupFile(szPath);
                        return iRet;
                    }
                }

                // ユーザーテーブルをReadする
                iRet = this.m_cUserMgr.ReadUserXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }

                // historyテーブルへの変更のためファイルを開く
                // history.xmldupの存在チェック
                if (this.m_cDupSupport.IsOpenDupFile(szPath, "history.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // Another caller holds this lock, so the method releases its locks and returns
                    // PROCESSING.
                    return ((int)(RETURN_INFO.PROCESSING));
                }

                // history.xmldupの作成
                if (!this.m_cDupSupport.OpenDupFile(szPath, "history.xmldup"))
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // The lock file could not be created, so the method returns DUP_FILE_OPEN_ERR
                    // after releasing its locks.
                    return ((int)(RETURN_INFO.DUP_FILE_OPEN_ERR));
                }

                // ヒストリーテーブルへの変更のためファイルを開く
                iRet = this.m_cHistoryMgr.ReadXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    // for トランザクション
                    return iRet;
                }

                // 管理者のユーザーIDを取得
                DSUSER.D_UserRow rowAdministrator = null;
                // Fetches the administrator user row; its iID fills the replacement table below.
                iRet = this.m_cUserMgr.GetProjectDB2AdministratorInfo(
                    ref rowAdministrator);
                if (0 != iRet)
                {
            		// 重複ファイルを閉じる
				    this.m_cDupSupport.CloseAllDupFile(szPath);
				    return iRet;
                }

                // ユーザー情報を含む可能性がある変数を管理者IDで上書きする為の準備を行う
                iReplaceInfo[0, 0] = rowAdministrator.iID; // 管理者ID
                iReplaceInfo[0, 1] = 0; // システム管理者権限

                // プロジェクトデータリストテーブルのユーザー情報を管理者IDで上書きする
                iRet = this.m_cProjectdataMgr.ReplaceProjectdataXMLLinkID(
                    "iCreaterID",
                    iReplaceInfo);
                // A failed replacement releases the locks and returns its code before anything is
                // written to disk.
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }
                
                // ヒストリーテーブルのユーザー情報を管理者IDで上書きする
                iRet = this.m_cHistoryMgr.ReplaceHistoryXMLLinkID(
                    "iEditor",
                    iReplaceInfo);
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }

                // securitylevel.xmlと付随するファイルを更新
                iRet = this.m_cUserMgr.WriteSecuritylevelXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }
                
                // プロジェクトデータ保護テーブルを更新する
                iRet = this.m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }
                
                // プロジェクトデータテーブルを更新する
                iRet = this.m_cProjectdataMgr.WriteProjectdataXMLDB();
                if (0 != iRet)
                {
                    // 重複ファイルを閉じる
                    this.m_cDupSupport.CloseAllDupFile(szPath);
                    return iRet;
                }
                
                // ヒストリーファイルを更新
                iRet = this.m_cHistoryMgr.WriteXMLDB();

                // 重複ファイルを閉じる
                this.m_cDupSupport.CloseAllDupFile(szPath);
                
                return iRet;
            
            }catch
            {
                // 重複ファイルを閉じる
                this.m_cDupSupport.CloseAllDupFile(szPath);
                return ((int)(RETURN_INFO.UNEXPECTED));
            }
        }// end private int LocalConvertProject(void)

        /// <summary>
        /// Converts user.xml and then securitylevel.xml into database files, but only when the
        /// first character of user.xml is '&lt;'; otherwise it returns 0 without doing anything.
        /// For each file, it loads the XML into a typed dataset and copies a same-named template
        /// from the "ProjectDataBase2" folder under the install path found in the registry. It
        /// pushes every table into the copy through OLE DB and then swaps the copy into the
        /// original's place. Any exception returns UNEXPECTED.
        /// </summary>
        private int LocalConvertProjectXMLtoMDB()
        {
            string szPath = string.Empty;
            string szUserXmlPath = string.Empty;
            string szSecurityXmlPath = string.Empty;
            string szCnvUserPath = string.Empty;
            string szCnvSecurityPath = string.Empty;
            // A one-character buffer, used only to peek at the start of user.xml.
            char[] szCheckHead = new char[1];
            int iRet = 0;
            
            // Any exception in the block below, such as a missing file or missing registry key, is
            // turned into UNEXPECTED by the catch.
            try
            {
                // プロジェクトのフルパス名を取得する
                this.m_cProjectMgr.GetProjectFullPath(ref szPath);

                // The path of user.xml; the converted file will end up at this same path.
                szUserXmlPath=(Path.Combine(szPath, "user.xml"));

                // ユーザーテーブル取得が存在してXMLだったら
                using (StreamReader sr = new StreamReader(szUserXmlPath))
                {
                    // Reads at most one character. For an empty file, nothing is read, the buffer
                    // keeps '\0', and the conversion is skipped.
                    sr.Read(szCheckHead,0,szCheckHead.Length);
                    
                }
                // A file that starts with "<?xml" or "<" is treated as XML and converted. Any
                // other first character is taken to mean the file is already converted, and both
                // files are left alone.
                if('<' == szCheckHead[0])
                {
                    //権限ファイルの変換

                    // ユーザーテーブル取得                    
                    DSUSER cUserSet = new DSUSER();
                    cUserSet.Clear();
                    // ユーザーのXMLを読み込む
                    FileStream fs1 = new FileStream(
                        szUserXmlPath,
                        FileMode.Open, FileAccess.Read);
                    // DTDをチェック
                    iRet = ECXMLDBSupport.CheckDTD(fs1);
                    // A failed DTD check returns its code after closing the stream; nothing has
                    // been copied yet.
                    if (0 != iRet)
                    {
                        fs1.Close();
                        return iRet;
                    }                    
                    try
                    {
                        // Parsing is inside try so the stream is always closed; a parse error
                        // reaches the outer catch.
                        cUserSet.ReadXml(fs1);
                    }
                    finally
                    {
                        fs1.Close();
                    }
                    
                    szCnvUserPath=szUserXmlPath+".xml";
                    Microsoft.Win32.RegistryKey keyIns;
                    // The install folder comes from the local machine registry. If the key or the
                    // value is missing, the exception is turned into UNEXPECTED.
                    keyIns = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\MELVIRIX\\MelsecEasysocket\\CurrentVersion");
                    string szInstallPath=keyIns.GetValue("InstallPath").ToString();
                    keyIns.Close();
                    string szBaseDirectory=Path.Combine(szInstallPath, "ProjectDataBase2");
                    // The template has the same file name as the source, here user.xml. The
                    // overwrite flag replaces any copy left over from an earlier attempt.
                    File.Copy(Path.Combine(szBaseDirectory, Path.GetFileName(szUserXmlPath)),szCnvUserPath,true);
                    
                    // Opens the copied template through the Jet OLE DB provider; every table of
                    // the dataset is written into this file.
                    using (System.Data.OleDb.OleDbConnection olecon = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; data source=\""+szCnvUserPath+"\"; Jet OLEDB:Database Password=<DB_PASSWORD>;"))
                    {
                        olecon.Open();
                        using (System.Data.OleDb.OleDbDataAdapter odda = new System.Data.OleDb.OleDbDataAdapter())
                        {
                            // Each table of the dataset is pushed into the table of the same name
                            // in the database file.
                            for (int count=0;count<cUserSet.Tables.Count;count++)
                            {
                                // The version table in the template is emptied first, so
                                // afterwards it holds only the version rows that came from the
                                // XML.
                                if(("D_DBVersion")==(cUserSet.Tables[count].TableName))
                                {
                                    using (System.Data.OleDb.OleDbCommand odd_start = new System.Data.OleDb.OleDbCommand("DELETE D_DBVersion.* FROM D_DBVersion;", olecon))
                                    {
                                        odd_start.ExecuteNonQuery();
                                    }
                                }
                            
                                // The SELECT built from the table name becomes the adapter's
                                // select command, which the command builder needs in order to
                                // derive the insert, update and delete commands.
                                using (System.Data.OleDb.OleDbCommand cmd = (odda.SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT "+cUserSet.Tables[count].TableName+".* FROM "+cUserSet.Tables[count].TableName, olecon)))
                                {
                                    using (System.Data.OleDb.OleDbCommandBuilder odbcmd_commandbuild = new System.Data.OleDb.OleDbCommandBuilder(odda))
                                    {
                                        // Update sends the table's pending row changes to the
                                        // database file using the commands the builder derived.
                                        odda.Update(cUserSet,cUserSet.Tables[count].TableName);
                                    }
                                }
                            }
                        }
                        olecon.Close();
                    }
                    // Copies the original's file attributes onto the converted file, so a
                    // read-only or hidden original stays that way.
                    System.IO.FileAttributes attribute=0;
                    attribute=(System.IO.File.GetAttributes(szUserXmlPath));
                    File.SetAttributes(szCnvUserPath,attribute);
                    // The swap works in three steps: move the original aside to ".cnv", move the
                    // converted file into its place, then delete the ".cnv". File.Move throws if
                    // the target exists, so the original has to move away first.
                    File.Move(szUserXmlPath,szUserXmlPath+".cnv");
                    File.Move(szCnvUserPath,szUserXmlPath);
                    File.Delete(szUserXmlPath+".cnv");
                    
                    // Waits until the deleted ".cnv" file is really gone, and returns
                    // FILE_DELETE_ERR if it is not; the security level conversion is then skipped.
                    if (false == ECDirectorySupport.WaitForFileDelete(szUserXmlPath+".cnv"))
                    {
                        return ((int)(RETURN_INFO.FILE_DELETE_ERR));
                    }
                    
                    //権限ファイルの変換
                    // 目標権限テーブル取得
                    DSSECURITYLEVEL cSecuritylevelSet = new DSSECURITYLEVEL();
                    cSecuritylevelSet.Clear();
                    szSecurityXmlPath=Path.Combine(szPath, "securitylevel.xml");
                    // ファイルをOpenしてデータ取得
                    FileStream fs2 = new FileStream(
                        szSecurityXmlPath,
                        FileMode.Open, FileAccess.Read);
                    // DTDをチェック
                    iRet = ECXMLDBSupport.CheckDTD(fs2);
                    // A failed DTD check returns its code; by this point the user table has
                    // already been converted.
                    if (0 != iRet)
                    {
                        fs2.Close();
                        return iRet;
                    }
                    try
                    {
                        // Parsing is inside try so the stream is always closed, even on a parse
                        // error.
                        cSecuritylevelSet.ReadXml(fs2);
                    }
                    finally
                    {
                        fs2.Close();
                    }
                    
                    // The converted copy is "securitylevel.xml.xml", beside the original.
                    szCnvSecurityPath=szSecurityXmlPath+".xml";
                    // Reuses the template folder found during the user table step.
                    File.Copy(Path.Combine(szBaseDirectory, Path.GetFileName(szSecurityXmlPath)),szCnvSecurityPath,true);
                    
                    // A second connection, to the copied security level template.
                    using (System.Data.OleDb.OleDbConnection olecon = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; data source=\""+szCnvSecurityPath+"\"; Jet OLEDB:Database Password=<DB_PASSWORD>;"))
                    {
                        olecon.Open();
                        using (System.Data.OleDb.OleDbDataAdapter odda = new System.Data.OleDb.OleDbDataAdapter())
                        {
                            for (int count=0;count<cSecuritylevelSet.Tables.Count;count++)
                            {
                                // As before, the template's version rows are cleared so only the
                                // dataset's version rows remain.
                                if(("D_DBVersion")==(cSecuritylevelSet.Tables[count].TableName))
                                {
                                    using (System.Data.OleDb.OleDbCommand odd_start = new System.Data.OleDb.OleDbCommand("DELETE D_DBVersion.* FROM D_DBVersion;", olecon))
                                    {
                                        odd_start.ExecuteNonQuery();
                                    }
                                }
                            
                                // A fresh select command for each table lets the command builder
                                // derive the commands for that table.
                                using (System.Data.OleDb.OleDbCommand cmd = (odda.SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT "+cSecuritylevelSet.Tables[count].TableName+".* FROM "+cSecuritylevelSet.Tables[count].TableName, olecon)))
                                {
                                    using (System.Data.OleDb.OleDbCommandBuilder odbcmd_commandbuild = new System.Data.OleDb.OleDbCommandBuilder(odda))
                                    {
                                        // Pushes this table's pending row changes into the
                                        // database file.
                                        odda.Update(cSecuritylevelSet,cSecuritylevelSet.Tables[count].TableName);
                                    }
                                }
                            }
                        }
                        olecon.Close();
                    }
                    // Same attribute copy and file swap as for user.xml.
                    attribute=(System.IO.File.GetAttributes(szSecurityXmlPath));
                    File.SetAttributes(szCnvSecurityPath,attribute);
                    File.Move(szSecurityXmlPath,szSecurityXmlPath+".cnv");
                    File.Move(szCnvSecurityPath,szSecurityXmlPath);
                    File.Delete(szSecurityXmlPath+".cnv");
                    
                    // Returns FILE_DELETE_ERR if the old security level file does not disappear in
                    // time.
                    if (false == ECDirectorySupport.WaitForFileDelete(szSecurityXmlPath+".cnv"))
                    {
                        return ((int)(RETURN_INFO.FILE_DELETE_ERR));
                    }
                }// end if('<' == szCheckHead[0])
            }
            catch
            {
                return ((int)(RETURN_INFO.UNEXPECTED));
            }

            // Reached both after a full conversion and when the first character showed there was
            // nothing to convert.
            return 0;
            
        }// end private int LocalConvertProjectXMLtoMDB()
        
        /// <summary>
        /// プロジェクトファイルのエクスクルージョン設定を行います。
        /// </summary>
        /// <param name="szTargetFullPath">対象フルパス</param>
        /// <param name="szFileName">対象ファイル名</param>
        /// <returns>実行結果</returns>
        public int SetExclusionFlag(string szTargetFullPath, string szFileName)
        {
            // Takes the lock file szFileName in szTargetFullPath and creates the folder first if
            // needed. It returns 0 on success, EXCLUSION_FLAG_ERR if the lock is already held,
            // EXCLUSION_FLAG_OPEN_ERR if it cannot be opened, and DRIVE_NOT_FOUND if the drive is
            // missing.
            int iRet = 0;
            string szPath = string.Empty;
            // ディレクトリ情報コントロールを呼ぶ
            NorviLia.ECDirectorySupport cDirSupport = new NorviLia.ECDirectorySupport();

            // フルパス名規則チェック
            if (false == cDirSupport.CheckPathString(szTargetFullPath))
            {
                // NGだったらエラー
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }

            // フルパスのフォルダの存在チェック
            if (!(System.IO.Directory.Exists(szTargetFullPath)))
            {
                // For a folder that does not exist yet, the drive root is checked first. Example:
                // E:\Proj\A gives E:\. If GetDirectoryRoot throws, the full path is checked
                // instead, which also does not exist, so the result is DRIVE_NOT_FOUND.
                try
                {
                    szPath = System.IO.Directory.GetDirectoryRoot(szTargetFullPath);
                }
                catch
                {
                    szPath = szTargetFullPath;
                }
                if (!(System.IO.Directory.Exists(szPath)))
                {
                    // 対象ドライブが存在しない、またはメディアが挿入されていない
                    return ((int)(RETURN_INFO.DRIVE_NOT_FOUND));
                }
                
                // フルパスのフォルダまで作成
                iRet = cDirSupport.MakeFolder(System.IO.Path.GetDirectoryName(szTargetFullPath), System.IO.Path.GetFileName(szTargetFullPath));
                if (0 != iRet)
                {
                    // If MakeFolder answers ALREADY_EXIST, the caller receives
                    // EXCLUSION_FLAG_OPEN_ERR instead; any other nonzero code is passed through
                    // unchanged.
                    if (((int)(RETURN_INFO.ALREADY_EXIST)) == iRet)
                    {
                        return ((int)(RETURN_INFO.EXCLUSION_FLAG_OPEN_ERR));
                    }
                    return iRet;
                }
            }
            
            // 重複ファイルの存在チェック
            if (this.m_cDupSupport.IsOpenDupFile(szTargetFullPath, szFileName))
            {
                // すでに排他制御ファイルがある
                return ((int)(RETURN_INFO.EXCLUSION_FLAG_ERR));
            }
            
            // 重複ファイルの作成
            if (!this.m_cDupSupport.OpenDupFile(szTargetFullPath, szFileName))
            {
                // ファイルアクセスを行っているプロセスがある
                return ((int)(RETURN_INFO.EXCLUSION_FLAG_OPEN_ERR));
            }

            // The lock stays held after this method returns and is released by ResetExclusionFlag.
            return 0;
        }
        
        /// <summary>
        /// プロジェクトファイルのエクスクルージョン解除を行います。
        /// </summary>
        /// <param name="szTargetFullPath">対象フルパス</param>
        /// <param name="szFileName">対象ファイル名</param>
        /// <returns>実行結果</returns>
        public int ResetExclusionFlag(string szTargetFullPath, string szFileName)
        {
            // ディレクトリ情報コントロールを呼ぶ
            NorviLia.ECDirectorySupport cDirSupport = new NorviLia.ECDirectorySupport();

            // フルパス名規則チェック
            if (false == cDirSupport.CheckPathString(szTargetFullPath))
            {
                // NGだったらエラー
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }

            // フルパスのディレクトリの存在チェック
            if (!(System.IO.Directory.Exists(szTargetFullPath)))
            {
                // ディレクトリ削除だったときはディレクトリが無くても無視
                this.m_cDupSupport.CloseDupFileHandle(szTargetFullPath, szFileName, string.Empty);
                // Even when the folder is gone, the handle for szFileName is closed first, so no
                // lock stays open; the caller still gets DRIVE_NOT_FOUND.
                return ((int)(RETURN_INFO.DRIVE_NOT_FOUND));
            }

            // 重複ファイルのクローズ
            if (!this.m_cDupSupport.CloseDupFile(szTargetFullPath, szFileName))
            {
                // ファイルアクセスを行っているプロセスがある
                return ((int)(RETURN_INFO.EXCLUSION_FLAG_ERR));
            }

            // The lock file was closed and released.
            return 0;
        }

        /// <summary>
        /// プロジェクトファイルのエクスクルージョンチェックを行います。
        /// </summary>
        /// <param name="szTargetFullPath">対象フルパス</param>
        /// <param name="szFileName">対象ファイル名</param>
        /// <returns>実行結果</returns>
        public int CheckExclusionFlag(string szTargetFullPath, string szFileName)
        {
            // ディレクトリ情報コントロールを呼ぶ
            NorviLia.ECDirectorySupport cDirSupport = new NorviLia.ECDirectorySupport();

            // フルパス名規則チェック
            if (false == cDirSupport.CheckPathString(szTargetFullPath))
            {
                // NGだったらエラー
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }

            // フルパスのフォルダの存在チェック
            if (!(System.IO.Directory.Exists(szTargetFullPath)))
            {
                // 対象フォルダが存在しない
                return ((int)(RETURN_INFO.DRIVE_NOT_FOUND));
            }

            // Passes CheckOpenDupFile's result back unchanged, after the path and folder checks.
            return (this.m_cDupSupport.CheckOpenDupFile(szTargetFullPath, szFileName));
        }
        
        /// <summary>
        /// プロジェクトサイズの縮小化を行います。
        /// </summary>
        /// <returns>実行結果</returns>
        public int OptimizeProjectSize()
        {
            // Filled with the open project's folder; the shrink works on that folder.
            string szTargetFullPath = string.Empty;
            // The fixed file name handed to LocalOptimizeHdb together with the project folder.
            string szFileName = "_hdb";
            
            // プロジェクトオープンチェック
            if (false == this.m_cProjectMgr.IsOpen())
            {
                // プロジェクトが開いていない
                return ((int)(RETURN_INFO.PROJECT_NOT_OPEN));
            }

            // プロジェクトのフルパス名を取得する
            this.m_cProjectMgr.GetProjectFullPath(ref szTargetFullPath);

            // キャッシュしてあるワークスペース情報を全てファイルへ書き込む
            this.m_cWorkspaceMgr.FlushWorkspaceXMLDB();

            // キャッシュしてあるプロジェクト情報を全てファイルへ書き込む
            this.m_cProjectMgr.FlushProjectXMLDB();

            // キャッシュしてあるプロジェクトファイル情報を全てファイルへ書き込む
            this.m_cProjectdataMgr.FlushProjectdataXMLDB();

            // キャッシュしてあるプロジェクトファイルチェックアウト情報を全てファイルへ書き込む
            this.m_cProjectdataMgr.FlushProjectdataCheckoutXMLDB();

            // キャッシュしてあるプロジェクトファイル権限情報を全てファイルへ書き込む
            this.m_cProjectdataMgr.FlushProjectdataProtectionXMLDB();

            // キャッシュしてあるヒストリ情報を全てファイルへ書き込む
            this.m_cHistoryMgr.FlushXMLDB();
            // Every cached table, stored history included, is saved before the shrink, so the
            // files on disk hold the current data while the shrink runs.
            this.m_cHistoryMgr.FlushStoredXMLDB();

            // Returns LocalOptimizeHdb's result as it is.
            return LocalOptimizeHdb(szTargetFullPath, szFileName);

        }// end OptimizeProjectSize()

        /// <summary>
        /// クラッシュでクローズできなかったプロジェクトを開きます。
        /// </summary>
        /// <param name="szProjectPath">プロジェクトフルパス</param>
        /// <param name="iProjectAttribute">プロジェクト属性</param>
        /// <returns>実行結果</returns>
        public int OpenProjectForcibly(string szProjectPath, int iProjectAttribute)
        {
            // Opens the workspace home and workspace, converts the project, and then opens it
            // forcibly. Every failure after the workspace is opened closes the workspace and
            // workspace home before returning. The final open's result is returned as it is.
            int iRet = 0;
            // Workspace ID 0 and the empty workspace name below are what the workspace is opened
            // with.
            int iWorkspaceID = 0;
            DateTime cNow;
            TimeSpan cTimeSpan;
            string szWorkspacehomePath = string.Empty;
            string szWorkspaceName = string.Empty;
            string szProjectName = string.Empty;
            NorviLia.ECDirectorySupport cDirSupport;

            try
            {
                // If the helper cannot be created, the method returns INSTANCE_PROCESSING_ERR
                // before any check runs.
                cDirSupport = new NorviLia.ECDirectorySupport();
            }
            catch
            {
                // インスタンス生成に失敗
                return ((int)(RETURN_INFO.INSTANCE_PROCESSING_ERR));
            }
            
            // 引数チェックしてワークスペースのあるフォルダ名とワークスペース名とプロジェクト名に分ける
            // 先ずプロジェクトのフルパス名規則チェック
            if (false == cDirSupport.CheckPathString(szProjectPath))
            {
                // NGだったらエラー
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }
            // For D:\Home\Proj, szWorkspacehomePath is D:\Home, which is opened as the workspace home,
            // and szProjectName is Proj. The workspace is opened with an empty name and mode 0.
            szWorkspacehomePath = System.IO.Path.GetDirectoryName(szProjectPath);
            // The last segment of the path becomes the project name; it must also pass the file
            // name checks below.
            szProjectName = System.IO.Path.GetFileName(szProjectPath);

            // ワークスペースのあるフォルダ名規則チェック
            if (false == cDirSupport.CheckPathString(szWorkspacehomePath))
            {
                // NGだったらエラー
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }

            // 他のワークスペースホームがオープンしているかチェック
            if (this.m_cWorkspacehomeMgr.IsOpen())
            {
                // Each manager must be closed, because this method opens all three itself.
                return ((int)(RETURN_INFO.WORKSPACEHOME_ALREADY_OPEN));
            }
            
            // 他のワークスペースがオープンしているかチェック
            if (this.m_cWorkspaceMgr.IsOpen())
            {
                return ((int)(RETURN_INFO.WORKSPACE_ALREADY_OPEN));
            }
            
            // 他のプロジェクトがオープンしているかチェック
            if (this.m_cProjectMgr.IsOpen())
            {
                // An open project also blocks the call, because the project is opened forcibly at
                // the end.
                return ((int)(RETURN_INFO.PROJECT_ALREADY_OPEN));
            }

            // プロジェクト名別途ファイル名チェック
            if (!ECStringSupport.CheckStringNGChars(szProjectName, "/*?<>|:\\%\'\""))
            {
                // プロジェクト名のファイル規約違反
                return ((int)(RETURN_INFO.INVALID_FILENAME));
            }

            // プロジェクト名末尾チェック
            if (!ECStringSupport.CheckStringEndNGChars(szProjectName, " 　."))
            {
                // プロジェクト名のファイル規約違反
                return ((int)(RETURN_INFO.INVALID_FILENAME));
            }

            // 更新ファイルの存在チェック
            // プロジェクトファイルリスト
            if (!cDirSupport.CheckFileExist(szProjectPath, "projectdatalist.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // プロジェクトファイル権限テーブル
            if (!cDirSupport.CheckFileExist(szProjectPath, "dataprotection.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // プロジェクトファイルチェックアウト情報
            if (!cDirSupport.CheckFileExist(szProjectPath, "checkout.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // ヒストリー
            if (!cDirSupport.CheckFileExist(szProjectPath, "history.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // ヒストリー一時保存
            if (!cDirSupport.CheckFileExist(szProjectPath, "storedhistory.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // ラベル情報
            if (!cDirSupport.CheckFileExist(szProjectPath, "label.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // ラベルリンク情報
            if (!cDirSupport.CheckFileExist(szProjectPath, "labellink.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // 権限テーブル
            if (!cDirSupport.CheckFileExist(szProjectPath, "securitylevel.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }
            // ユーザーテーブル
            if (!cDirSupport.CheckFileExist(szProjectPath, "user.xml"))
            {
                // ファイルが存在しなかった
                return ((int)(RETURN_INFO.FILE_NOT_FOUND));
            }

            // ワークスペースホーム情報をセットし
            this.m_cWorkspacehomeMgr.SetWorkspacehomePath(szWorkspacehomePath);
            // ワークスペースホームマネージャーを開く
            iRet = this.m_cWorkspacehomeMgr.Open(szWorkspacehomePath);
            if (0 != iRet)
            {
                // A failed open of the workspace home returns right away, since nothing else is
                // open yet.
                return iRet;
            }

            // ワークスペース情報をセットし
            this.m_cWorkspaceMgr.SetWorkspaceName(szWorkspaceName);
            // ワークスペースマネージャーを開く
            iRet = this.m_cWorkspaceMgr.Open(iWorkspaceID);
            if (0 != iRet)
            {
                // A failed open of the workspace returns its code; the workspace home stays as it
                // is.
                return iRet;
            }

            // プロジェクト情報をセットし
            this.m_cProjectMgr.SetProjectName(szProjectName);

            // プロジェクトの形式チェック
            // 管理者権限ファイルの最初の文字で1.00との見間違が無いかチェック
            iRet = LocalConvertProjectXMLtoMDB();
            // Any nonzero code from that step, including a DTD error, is reported as UNEXPECTED
            // after both managers are closed.
            if (0 != iRet)
            {
                // ワークスペースとワークスペースホームのマネージャーを閉じる
                this.m_cWorkspaceMgr.Close();
                this.m_cWorkspacehomeMgr.Close();
                // Just Exception!!
                return ((int)(RETURN_INFO.UNEXPECTED));
            }

			// 現在日時を取得
			cNow = DateTime.Now;
			// Calls LocalConvertProject again while it returns PROCESSING. Between tries it sleeps
			// FILEMUTEXSLEEPMSEC milliseconds, and it gives up once more than FILEMUTEXWAITSEC
			// seconds have passed since cNow.
			do
			{
				iRet = LocalConvertProject();
				if (0 == iRet)
				{
					// Process done
					break;

				}else if(((int)(RETURN_INFO.PROCESSING)) == iRet)
				{
					// The elapsed time is measured from before the first try, so the limit covers
					// all the tries together.
					cTimeSpan = DateTime.Now - cNow;

					// 他のThread等で変換中の可能性があるので約３秒待つ
					if(ECDefine.FILEMUTEXWAITSEC < cTimeSpan.TotalSeconds || 0 > cTimeSpan.TotalSeconds)
					{
						// ３秒たってもまだ他のプロセスで変換中かもしれないのでERRORで返す
						this.m_cWorkspaceMgr.Close();
						this.m_cWorkspacehomeMgr.Close();
						// The managers were closed just above, so the caller gets
						// PROCESSING_TIMEOUT with no workspace left open.
						return ((int)(RETURN_INFO.PROCESSING_TIMEOUT));
					}
					
					// 0.01秒寝る
					Thread.Sleep(ECDefine.FILEMUTEXSLEEPMSEC);

				}else
				{
					// ERR
					this.m_cWorkspaceMgr.Close();
					this.m_cWorkspacehomeMgr.Close();
					// Both managers were closed above before UNEXPECTED is returned.
					return ((int)(RETURN_INFO.UNEXPECTED));
				}
			}while(true);
			
			// プロジェクトをForceオープンする
			iRet = this.m_cProjectMgr.OpenForcibly(iProjectAttribute);

            // The workspace home and workspace opened above are not closed here, whatever the
            // forced open returns.
            return iRet;
        }
        
        /// <summary>
        /// プロジェクトリストにプロジェクトを追加します。
        /// </summary>
        /// <param name="szProjectName">プロジェクト名</param>
        /// <param name="iProjectAttribute">プロジェクト属性</param>
        /// <returns>実行結果</returns>
        public int AppendProjectList(string szProjectName, int iProjectAttribute)
        {
            // Runs CreateProject with m_bAppendProjectListOnly set to true, then sets it back to
            // false and returns CreateProject's result.
            int iRet = 0;
            
            // m_bAppendProjectListOnlyフラグをONにセットし、アクセスグループよっ動ファイルを作成しない
            this.m_bAppendProjectListOnly = true;
            // CreateProject runs while the flag is true.
            iRet = CreateProject(szProjectName, iProjectAttribute);
            this.m_bAppendProjectListOnly = false;
            
            return iRet;
        }

        /// <summary>
        /// ワークスペース別ファイルリストを取得する
        /// </summary>
        /// <param name="bCheckCheckout">チェックアウト状態を含めるかどうか</param>
        /// <param name="rowProjectdata">ファイル一覧(D_ProjectdataRowの配列)</param>
        /// <param name="bCheckout">チェックアウト状態(0でチェックアウトなし)</param>
        /// <returns>実行結果</returns>
        public int GetProjectdataList(bool bCheckCheckout, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata, ref bool[] bCheckout)
        {
           // Reads the project data list and, when asked, the checkout flag of each entry.
           int iRet = 0;

           // プロジェクトオープンチェック
           if (false == this.m_cProjectMgr.IsOpen())
           {
              return ((int)(RETURN_INFO.PROJECT_NOT_OPEN));
           }

           // システムの対象ファイル一覧取得
           iRet = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
           // The list must be loaded fresh from file before the rows are read.
           if (0 != iRet)
           {
              return iRet;
           }

           // ファイル一覧取得
           iRet = this.m_cProjectdataMgr.GetProjectdataList(ref rowProjectdata);

           if (0 != iRet)
           {
			   return iRet;
           }

		   // With no rows, bCheckout is not touched and keeps whatever the caller passed in.
		   if(0 == rowProjectdata.Length)
		   {
		   	  return 0;
		   }

		   // チェックアウト状況の為にbool型配列準備
		   bCheckout = new bool[rowProjectdata.Length];
		   
		   // checkoutファイルへアクセスしてチェックアウト状態を調べる
		   if(bCheckCheckout)
		   {
		   		// Checkout data is loaded only when bCheckCheckout is true. If it is false,
		   		// bCheckout stays a new array with every entry false.
		   		iRet = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
           		if (0 != iRet)
           		{
              		return iRet;
           		}
           
           		for(int iCnt = 0;iCnt<rowProjectdata.Length;iCnt++)
           		{
           			// bCheckout[i] matches rowProjectdata[i] by position. Example: if only the
           			// second row is checked out, the array is {false, true, false}.
           			bCheckout[iCnt] = this.m_cProjectdataMgr.CheckProjectdataCheckout(rowProjectdata[iCnt].iID);
           		}
           	}
        		      
           return 0;
        }// end public int GetProjectdataList(bool bCheckCheckout, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata, ref bool[] bCheckout)

        /// <summary>
        /// 対象ファイルを取得する。取得した対象ファイルにおけるチェックアウト状態を取得する。
        /// </summary>
        /// <param name="bCheckCheckout">チェックアウト状態を含めるかどうか</param>
        /// <param name="ulProjectdataAttribute">対象ファイル検索属性</param>
        /// <param name="rowProjectdata">ファイル一覧(D_ProjectdataRowの配列)</param>
        /// <param name="bCheckout">チェックアウト状態(0でチェックアウトなし)</param>
        /// <returns>実行結果</returns>
        public int GetProjectdataList(bool bCheckCheckout, ulong ulProjectdataAttribute, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata, ref bool[] bCheckout)
        {
            // Works like the overload above, except that the list is filtered by
            // ulProjectdataAttribute.
            int iRet = 0;

            // プロジェクトオープンチェック
            if (false == this.m_cProjectMgr.IsOpen())
            {
                return ((int)(RETURN_INFO.PROJECT_NOT_OPEN));
            }

            // システムの対象ファイル一覧取得
            iRet = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (0 != iRet)
            {
                return iRet;
            }

            // ファイル一覧取得
            iRet = this.m_cProjectdataMgr.GetProjectdataList(ulProjectdataAttribute, ref rowProjectdata);

            if (0 != iRet)
            {
                return iRet;
            }

            // An empty filtered list returns 0 and leaves bCheckout as the caller passed it.
            if (0 == rowProjectdata.Length)
            {
                return 0;
            }

            // チェックアウト状況の為にbool型配列準備
            bCheckout = new bool[rowProjectdata.Length];

            // checkoutファイルへアクセスしてチェックアウト状態を調べる
            if (bCheckCheckout)
            {
                // A failed read of the checkout file returns its code, with bCheckout already
                // sized but all false.
                iRet = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (0 != iRet)
                {
                    return iRet;
                }

                for (int iCnt = 0; iCnt < rowProjectdata.Length; iCnt++)
                {
                    // Each flag is looked up by the row's iID.
                    bCheckout[iCnt] = this.m_cProjectdataMgr.CheckProjectdataCheckout(rowProjectdata[iCnt].iID);
                }
            }

            return 0;
        }// end public int GetProjectdataList(bool bCheckCheckout, ulong ulProjectdataAttribute, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata, ref bool[] bCheckout)

        /// <summary>
        /// プロジェクトファイル情報を作成する
        /// </summary>
        /// <param name="iOperationMode">作成モード(ウインドウ操作のモード番号を送る)</param>
        /// <param name="szProjectdataName">プロジェクトファイル名</param>
        /// <param name="ulProjectdataAttribute">プロジェクトファイル属性</param>
        /// <param name="iProjectdataID">プロジェクトファイルID</param>
        /// <returns>実行結果</returns>
        public int CreateProjectdata(int iOperationMode, string szProjectdataName, ulong ulProjectdataAttribute, ref int iProjectdataID)
        {
            // Passes the caller's operation mode to LocalCreateProjectdata together with the flag
            // true, and returns 0 or LocalCreateProjectdata's error code.
            int iRet = 0;
            // プロジェクトファイルを作る時はファイルを作らない
            iRet = LocalCreateProjectdata(
                iOperationMode, szProjectdataName, ulProjectdataAttribute,
                true, // ファイル作成先にファイルを作るか(true作る)
                ref iProjectdataID);
            if (0 != iRet)
            {
                return iRet;
            }
      
            return 0;
        }// end CreateProjectdata

        /// <summary>
        /// プロジェクトファイル情報を作成し、ファイルも作成する
        /// </summary>
        /// <param name="szProjectdataName">プロジェクトファイル名</param>
        /// <param name="ulProjectdataAttribute">プロジェクトファイル属性</param>
        /// <param name="iProjectdataID">プロジェクトファイルID</param>
        /// <returns>実行結果</returns>
        public int CreateProjectdataWithFile(string szProjectdataName, ulong ulProjectdataAttribute, ref int iProjectdataID)
        {
            // Creates the record, creates an empty file with the same name in the project folder,
            // and adds a history entry, in that order. A later step's failure leaves the earlier
            // steps done.
            int iRet = 0;
            string szTargetFullPath = string.Empty;
            NorviLia.ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new NorviLia.ECDirectorySupport();
            }
            catch
            {
                // インスタンス生成に失敗
                return ((int)(RETURN_INFO.INSTANCE_PROCESSING_ERR));
            }

            // Cleared so an early return leaves the caller with 0 unless LocalCreateProjectdata
            // has already assigned an ID.
            iProjectdataID = 0;

            // 書き込みファイル(history.xml)のアクセス権限を取得
            this.m_cProjectMgr.GetProjectFullPath(ref szTargetFullPath);            
            // history.xml is checked for write access only when a project is open, because
            // CreateHistory writes to it at the end.
            if (this.m_cProjectMgr.IsOpen())
            {
                System.IO.FileAttributes dwHistoryAttribute = 0;
				if (!cDirSupport.CheckFileAttributeOpenEnable(
						Path.Combine(szTargetFullPath, "history.xml"), FileMode.Create, FileAccess.Write,
						ref dwHistoryAttribute))
				{
					return ((int)(RETURN_INFO.FILE_ACCESS_ERR));
                }
            }

            // プロジェクトファイル情報を作る時はファイルを作る
            iRet = LocalCreateProjectdata(
                OPERATIONMODE_FULLATUOMATIC, szProjectdataName, ulProjectdataAttribute,
                false, // ファイル作成先にファイルを作るか(false作らない)
                ref iProjectdataID);
            // Returns the creation error without making a file or a history entry.
            if (0 != iRet)
            {
                return iRet;
            }

            // The folder path is checked only after the record exists, so an invalid path leaves
            // the record in place.
            if (false == cDirSupport.CheckPathString(szTargetFullPath))
            {
                return ((int)(RETURN_INFO.INVALID_FULLPATH));
            }
            // The file is made in the project folder under the new record's name.
            iRet = cDirSupport.MakeFile(szTargetFullPath, szProjectdataName);
            if (0 != iRet)
            {
                return iRet;
            }
            
            int iHistoryID = 0;
            // Records the creation in history under the new ID, with empty text in both string
            // arguments.
            iRet = CreateHistory(
                OPERATIONMODE_FULLATUOMATIC, iProjectdataID, "",
                "",
                ref iHistoryID);
            if (0 != iRet)
            {
                return iRet;
            }

            // Reached only when the record, the file and the history entry were all created.
            return 0;
        }// end CreateProjectdataWithFile
    }
}
