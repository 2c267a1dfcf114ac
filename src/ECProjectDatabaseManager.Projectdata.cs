/*
 * Changes and reads project data items kept in XML databases in the project directory:
 * projectdatalist.xml holds the item table, dataprotection.xml the protection rows, history.xml
 * and storedhistory.xml the history, and the _storedhdb archive the stored history contents. Most
 * writing operations first check that the target files can be opened for writing. They then claim
 * a lock per file through m_cDupSupport under the file's name plus "dup", load the XML into the
 * manager objects, change the tables in memory, write them back and close the locks. Where an
 * operation mode is taken, semi-automatic mode locks and reads each file once, records this in the
 * m_b*XMLDBLock and m_bStoredHdbLock fields and writes nothing; a later manual-mode call writes
 * and releases what those fields show, and fully automatic mode does both in one call. Lookups and
 * reads load the same files without opening any lock file, and every method returns 0 on success
 * or the first nonzero step result or ECErrorDefine code.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace NorviLia
{
    public partial class ECProjectDatabaseManager
    {
        // プロジェクトデータを削除する。
        public int DeleteProjectdata(int iOperationMode, int iProjectdataID, int iDeleteMode)
        {
            // Removes one item in stages chosen by iOperationMode and iDeleteMode, with ret
            // carrying each step's result and any nonzero value ending the call. Temporary delete,
            // and complete delete of an item some label still refers to, keep the record but set
            // its scrap flag. Complete delete of an unlabelled item removes the record and its
            // stored history entries. In both cases non-structured items lose their file in the
            // project directory and their history entries, and every protection row for the item
            // is deleted before the commit section writes the files.
            int ret = 0;
            string szHistFullPath = string.Empty;
            // Project directory path; it is the base for the writability checks, for every lock
            // file name passed to m_cDupSupport and for the file deletion of non-structured items.
            string szProjFullPath = string.Empty;
            // Filled only when the stored archive is compacted during the commit section.
            string szProjTempDirPath = string.Empty;
            ECDirectorySupport cDirSupport;

            // ディレクトリ処理用クラスをインスタンス化する。
            try
            {
                // Construction failure returns ESDB2_MEMORYALLOC_ERR before any lock is taken.
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // プロジェクトの実在パスを取得する。
            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // 処理モードが"両方"の場合ファイルのオープンチェックを行う。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はファイルのオープンチェックを行う。
            // 処理モードが"2"(検証)の場合ファイルのオープンチェックを行わない。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)) || (OPERATIONMODE_MANUAL == iOperationMode))
            {
                // Manual mode is part of this condition although it never locks or reads, so a
                // manual commit still fails with ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR when a target
                // file has become unwritable; semi-automatic mode checks only while
                // m_bProjectdataXMLDBLock is still false, that is on the first call of a session.
                // iFileAttr receives each checked file's attributes, and the one variable is
                // reused for every check.
                System.IO.FileAttributes iFileAttr = 0;

                // dataprotection.xmlのClose状態をチェックする。
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "dataprotection.xml"),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    // Each check asks whether the file could be opened with FileMode.Create and
                    // FileAccess.Write. No lock has been taken yet, so returning directly leaves
                    // nothing to release.
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }

                // projectdatalist.xmlのClose状態をチェックする。
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "projectdatalist.xml"),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    // The checks stop at the first file that cannot be opened for writing, and all
                    // of them return the same code, so the caller cannot tell which file failed.
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }

                // history.xmlのClose状態をチェックする。
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "history.xml"),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }

                // storedhistory.xmlのClose状態をチェックする。
                if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "storedhistory.xml"),
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                {
                    return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                }

                // _storedhdb.hdbのClose状態をチェックする。
                if (cDirSupport.CheckFileExist(szProjFullPath, "_storedhdb"))
                {
                    // The archive is checked only when CheckFileExist finds _storedhdb in the
                    // project directory, so its absence does not stop the delete.
                    if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "_storedhdb"),
                        System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
                    {
                        return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                    }
                }
            }

            // 処理モードが"検証"(=2)の場合検証データベースがオープンしていない場合処理を抜ける。
            if (OPERATIONMODE_MANUAL == iOperationMode)
            {
                // Manual mode goes on only when an earlier semi-automatic call has set all three
                // of these lock flags; otherwise it returns 0 and writes nothing. Example: a
                // semi-automatic call that failed before history.xml was read leaves
                // m_bHistoryXMLDBLock false, so the following manual call returns 0 at once.
                // m_bStoredHistoryXMLDBLock is not required.
                if ((false == this.m_bDataprotectionXMLDBLock) ||
                    (false == this.m_bProjectdataXMLDBLock) ||
                    (false == this.m_bHistoryXMLDBLock))
                {
                    return 0;
                }
            }

            // 処理モードが"両方"の場合ロックファイルのオープンチェックを行う(projectdatalist.xml)。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はロックファイルのオープンチェックを行う(projectdatalist.xml)。
            // 処理モードが"2"(検証)の場合ロックファイルのオープンチェックを行わない(projectdatalist.xml)。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                // ESDB2_XMLDBEXCLUSIVEOPEN_ERR means the lock file is already open, and ESDB2_XMLDBOPENFAIL_ERR means it could not be
                // opened.
                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "projectdatalist.xmldup") == true)
                {
                    // A lock file that is already present ends the call before this call has
                    // locked anything, so no cleanup is needed. In semi-automatic mode this is
                    // checked only on the first call of a session.
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                else
                {
                    // Once OpenDupFile succeeds, fully automatic mode must release this lock on
                    // every later failure path, which the branches below do.
                    if (m_cDupSupport.OpenDupFile(szProjFullPath, "projectdatalist.xmldup") == false)
                    {
                        return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                    }
                }
            }

            // 処理モードが"両方"の場合データベースファイルの読み込み処理を行う(projectdatalist.xml)。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はデータベースファイルの読み込み処理を行う(projectdatalist.xml)。
            // 処理モードが"2"(検証)の場合データベースファイルの読み込み処理を行わない(projectdatalist.xml)。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                // Loads projectdatalist.xml into m_cProjectdataMgr. In semi-automatic mode success
                // sets m_bProjectdataXMLDBLock, so later semi-automatic calls skip both the lock
                // and the reread and work on the table already in memory, including changes that
                // are not yet written.
                ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
                if (ret != 0)
                {
                    // Only fully automatic mode releases the lock here; semi-automatic mode leaves
                    // the lock file in place.
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                    }

                    return ret;
                }
                else
                {
                    if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                    {
                        this.m_bProjectdataXMLDBLock = true;
                    }
                }
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータテーブルからプロジェクトデータ情報の取得を行わない。
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // Existence check: GetProjectdataInfo must find the ID among records matching the
                // SCRAP_FALSE condition, otherwise its error ends the call while only
                // projectdatalist.xmldup is held. Manual mode skips the lookup.
                DSPROJECTDATA.D_ProjectdataRow rowCandidateProjectdata = null;

                ret = m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, ECDataSetSupport.SCRAP_FALSE, ref rowCandidateProjectdata);
                if (ret != 0)
                {
                    // Up to here only projectdatalist.xmldup has been taken by this call, so one
                    // CloseDupFile is enough; from the dataprotection lock onward fully automatic
                    // failures use CloseAllDupFile, which drops every lock at once.
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                    }

                    return ret;
                }
            }

            // 処理モードが"両方"の場合ロックファイルのオープンチェックを行う(dataprotection.xml)。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はロックファイルのオープンチェックを行う(dataprotection.xml)。
            // 処理モードが"2"(検証)の場合ロックファイルのオープンチェックを行わない(dataprotection.xml)。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bDataprotectionXMLDBLock)))
            {
                // Same lock-then-read pattern for dataprotection.xml, keyed on
                // m_bDataprotectionXMLDBLock. Both the already-open case and a failed OpenDupFile
                // release everything in fully automatic mode, including projectdatalist.xmldup
                // taken earlier in this call.
                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "dataprotection.xmldup") == true)
                {
                    // プロジェクトのロックファイルがオープンされている場合
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }

                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                else
                {
                    // プロジェクトのロックファイルがオープンされていない場合
                    if (m_cDupSupport.OpenDupFile(szProjFullPath, "dataprotection.xmldup") == false)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                    }
                }
            }

            // 処理モードが"両方"の場合データベースファイルの読み込み処理を行う(dataprotection.xml)。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はデータベースファイルの読み込み処理を行う(dataprotection.xml)。
            // 処理モードが"2"(検証)の場合データベースファイルの読み込み処理を行わない(dataprotection.xml)。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bDataprotectionXMLDBLock)))
            {
                // Loads the protection table; semi-automatic success sets
                // m_bDataprotectionXMLDBLock, with the same meaning as the projectdatalist flag.
                ret = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }

                    return ret;
                }
                else
                {
                    if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                    {
                        this.m_bDataprotectionXMLDBLock = true;
                    }
                }
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータ保護テーブルからデータ件数の取得を行わない。
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // Checkout state is read before history.xml is locked, so a checked-out item
                // returns ESDB2_PROJECTDATACHECKOUTED_ERR without history or stored history being touched.
                ret = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }

                    return ret;
                }

                // プロジェクトデータがチェックアウトされていたらエラーで処理を戻す。
                if (m_cProjectdataMgr.CheckProjectdataCheckout(iProjectdataID))
                {
                    // A checked-out item cannot be deleted. The checkout data is read fresh on
                    // each non-manual call without a lock file of its own; manual mode skips both
                    // the read and this check.
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }

                    return ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR;
                }
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータラベルモードからデータベースファイルの読み込みを行わない。
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // Loads the label link history so that CheckProjectdataRelatedLabel further down
                // can tell whether a label refers to this item. No dup file for it is opened here,
                // and manual mode skips the read.
                ret = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    }

                    return ret;
                }
            }

            // 入力された引数の削除モードで処理を分岐する。
            if ((ECDefine.ESPRJ2_TEMPORARYDELETE == iDeleteMode) ||
               (ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL == iDeleteMode))
            {
                // 処理モードが"両方"の場合ロックファイルのオープンチェックを行う(history.xml)。
                // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はロックファイルのオープンチェックを行う(history.xml)。
                // 処理モードが"2"(検証)の場合ロックファイルのオープンチェックを行わない(history.xml)。
                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bHistoryXMLDBLock)))
                {
                    // The enclosing condition accepts only the two delete modes, and both lock and
                    // read history.xml because both rewrite history records. Any other iDeleteMode
                    // reaches the else branch only after the projectdatalist and dataprotection
                    // locks and the checkout and label reads were done.
                    if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "history.xmldup") == true)
                    {
                        // プロジェクトのロックファイルがオープンされている場合
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                    }
                    else
                    {
                        // プロジェクトのロックファイルがオープンされていない場合
                        if (m_cDupSupport.OpenDupFile(szProjFullPath, "history.xmldup") == false)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                        }
                    }
                }

                // 処理モードが"両方"の場合データベースファイルの読み込み処理を行う(history.xml)。
                // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はデータベースファイルの読み込み処理を行う(history.xml)。
                // 処理モードが"2"(検証)の場合データベースファイルの読み込み処理を行わない(history.xml)。
                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bHistoryXMLDBLock)))
                {
                    // Loads history.xml into m_cHistoryMgr; semi-automatic success sets
                    // m_bHistoryXMLDBLock, which manual mode later requires.
                    ret = m_cHistoryMgr.ReadXMLDB();
                    if (ret != 0)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ret;
                    }
                    else
                    {
                        if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                        {
                            this.m_bHistoryXMLDBLock = true;
                        }
                    }
                }

                // 処理モードが"検証"(=2)の場合プロジェクトデータ情報の取得を行わない。
                if (OPERATIONMODE_MANUAL != iOperationMode)
                {
                    // The row is fetched again into a new row object, since the earlier lookup's
                    // row exists only inside its own block. Its bStructuredStorage decides how the
                    // content is removed, and szName names the file for non-structured items.
                    DSPROJECTDATA.D_ProjectdataRow rowCandidateProjectdata = new DSPROJECTDATA().D_Projectdata.NewD_ProjectdataRow();

                    ret = m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, ECDataSetSupport.SCRAP_FALSE, ref rowCandidateProjectdata);
                    if (ret != 0)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ret;
                    }

                    // 検索した情報が構造格納の場合の処理
                    if (rowCandidateProjectdata.bStructuredStorage == true)
                    {
                        // 該当レコードの履歴情報を候補へ変更する。
                        ret = m_cHistoryMgr.DeleteHistoryRelatedProjectdata(iProjectdataID);
                        // For structured storage, content is reached through history records
                        // (ReadProjectdata reads it from the latest history entry), so only
                        // DeleteHistoryRelatedProjectdata runs here and no file in the project
                        // directory is removed.
                        if (ret != 0)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ret;
                        }
                    }
                    else
                    {
                        // 検索した情報が構造非格納の場合の処理
                        m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

                        // 該当レコードの実ファイルを削除する。
                        ret = cDirSupport.DeleteFile(szProjFullPath, rowCandidateProjectdata.szName);
                        // Deletes the file named szName in the project directory, the same path
                        // ReadProjectdata reads non-structured content from. Both temporary and
                        // complete delete take this path, and the file goes before the history
                        // entries are touched.
                        if (ret != 0)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ret;
                        }

                        DSHISTORY.D_HistoryRow[] arrayHistory = null;
                        // Fills arrayHistory with the item's history rows, each of which is then
                        // removed with DeleteHistoryWithFile by its iID; an empty array skips the
                        // loop.
                        ret = m_cHistoryMgr.GetHistoryList(iProjectdataID, ref arrayHistory);
                        if (ret != 0)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ret;
                        }

                        for (int i = 0; i < arrayHistory.Length; i++)
                        {
                            // 該当レコードの履歴情報を候補へ変更する。
                            ret = m_cHistoryMgr.DeleteHistoryWithFile(arrayHistory[i].iID);
                            // A failure partway through leaves the earlier entries removed in
                            // memory. In fully automatic mode the commit section below is never
                            // reached, so those in-memory changes are not written.
                            if (ret != 0)
                            {
                                if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                                {
                                    // CLOSE前にロックフォルダの削除を行う。
                                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                                }

                                return ret;
                            }
                        }
                    }
                }
            }
            else
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                // Invalid delete modes are rejected only here. Unlike the other failure paths,
                // this one calls CloseAllDupFile in every operation mode, semi-automatic and
                // manual included.
                return ECErrorDefine.ESDB2_MODEWRONG_ERR;
            }

            // 検索されたプロジェクトデータに関連するラベル情報がない場合とプロジェクトデータに関連するラベル情報を候補に変更する場合の条件に一致したら...
            if ((ECDefine.ESPRJ2_TEMPORARYDELETE == iDeleteMode) ||
               ((ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL == iDeleteMode) &&
                (true == m_cLabelMgr.CheckProjectdataRelatedLabel(iProjectdataID))))
            {
                // 処理モードが"検証"(=2)の場合プロジェクトデータテーブルのスクラップ属性の更新を行わない。
                if (OPERATIONMODE_MANUAL != iOperationMode)
                {
                    // プロジェクトデータテーブルのスクラップ属性を設定する。
                    ret = m_cProjectdataMgr.SetScrapFlagProjectdata(iProjectdataID);
                    // Temporary delete always sets the scrap flag, and complete delete does so
                    // only when CheckProjectdataRelatedLabel reports a label for the item.
                    // Example: complete delete of an item referenced by one label takes this
                    // branch and keeps the row, flagged as scrap, so its stored history is left
                    // alone.
                    if (ret != 0)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ret;
                    }
                }
            }
            // 検索されたプロジェクトデータに関連するラベル情報がない場合かつ
            // プロジェクトデータに関連するラベル情報を全て削除する場合の条件に一致したら...
            else if ((ECDefine.ESPRJ2_COMPLETEDELETEEXCLUDERELATEDLABEL == iDeleteMode) &&
                     (false == m_cLabelMgr.CheckProjectdataRelatedLabel(iProjectdataID)))
            {
                // 処理モードが"検証"(=2)の場合データ削除処理を行わない。
                if (OPERATIONMODE_MANUAL != iOperationMode)
                {
                    // プロジェクトデータテーブルから該当データを削除する。
                    ret = m_cProjectdataMgr.DeleteProjectdata(iProjectdataID);
                    // Complete delete of an item that no label refers to removes its record from
                    // the table. The stored history is cleared afterwards, which needs
                    // storedhistory.xml and, when entries exist, the _storedhdb archive.
                    if (ret != 0)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        }

                        return ret;
                    }

                    // 処理モードが"両方"の場合ロックファイルのオープンチェックを行う(storedhistory.xml)。
                    // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はロックファイルのオープンチェックを行う(storedhistory.xml)。
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bStoredHistoryXMLDBLock)))
                    {
                        // storedhistory.xml is locked only on this path, so
                        // m_bStoredHistoryXMLDBLock can be set only by a complete delete of an
                        // unlabelled item in semi-automatic mode.
                        if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "storedhistory.xmldup") == true)
                        {
                            // プロジェクトのロックファイルがオープンされている場合
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                        }
                        else
                        {
                            // プロジェクトのロックファイルがオープンされていない場合
                            if (m_cDupSupport.OpenDupFile(szProjFullPath, "storedhistory.xmldup") == false)
                            {
                                if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                                {
                                    // CLOSE前にロックフォルダの削除を行う。
                                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                                }

                                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                            }
                        }
                    }

                    // 処理モードが"両方"の場合データベースファイルの読み込み処理を行う(storedhistory.xml)。
                    // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はデータベースファイルの読み込み処理を行う(storedhistory.xml)。
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bStoredHistoryXMLDBLock)))
                    {
                        // Loads storedhistory.xml; semi-automatic success sets
                        // m_bStoredHistoryXMLDBLock.
                        ret = m_cHistoryMgr.ReadStoredXMLDB();
                        if (ret != 0)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ret;
                        }
                        else
                        {
                            if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                            {
                                this.m_bStoredHistoryXMLDBLock = true;
                            }
                        }
                    }

                    // 指定プロジェクトデータの保存済履歴情報の取得する。
                    DSHISTORY.D_HistoryRow[] arrayStoredHistory = null;
                    ret = m_cHistoryMgr.GetStoredHistoryList(iProjectdataID, ref arrayStoredHistory);
                    // Stored history is purged only when the lookup succeeds and finds at least
                    // one entry. A failed lookup is not treated as an error. The archive is locked
                    // and expanded only when an earlier call has not already done so
                    // (m_bStoredHdbLock false); the deletion loop runs in either case.
                    if ((ret == 0) && (1 <= arrayStoredHistory.Length) && (this.m_bStoredHdbLock == false))
                    {
                        // ロックファイルのオープンチェックを行う(_storedhdb.hdb)。
                        if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "_storedhdb.hdbdup"))
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                        }
                        else
                        {
                            // プロジェクトのロックファイルがオープンされていない場合
                            if (m_cDupSupport.OpenDupFile(szProjFullPath, "_storedhdb.hdbdup") == false)
                            {
                                // CLOSE前にロックフォルダの削除を行う。
                                if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                                {
                                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                                }

                                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                            }
                        }

                        // HDBファイルの展開
                        ret = this.LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
                        // The archive is expanded before the deletion loop. If expansion fails,
                        // m_bStoredHdbLock stays false, and the _storedhdb.hdbdup lock is released
                        // only in fully automatic mode, through CloseAllDupFile.
                        if (ret != 0)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            }

                            return ret;
                        }

                        // Unlike the XMLDB flags, this one is set in fully automatic mode as well,
                        // and it is what makes the commit section compact, recompress and write
                        // the stored history. Example: two stored entries and the flag false lead
                        // to locking _storedhdb.hdbdup, expanding with DECOMPRESSHDBMODE_WRITE,
                        // setting the flag, then deleting both entries in the loop.
                        this.m_bStoredHdbLock = true;
                    }

                    if ((ret == 0) && (1 <= arrayStoredHistory.Length))
                    {
                        // Each stored entry is deleted by its own iID, on the archive this call
                        // expanded or on the one an earlier semi-automatic call left expanded.
                        for (int i = 0; i < arrayStoredHistory.Length; i++)
                        {
                            // 指定プロジェクトデータの保存済履歴情報を削除する。
                            ret = m_cHistoryMgr.DeleteStoredHistory(arrayStoredHistory[i].iID);
                            if (ret != 0)
                            {
                                if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                                {
                                    // CLOSE前にロックフォルダの削除を行う。
                                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                                    // Clearing the flag after the locks are dropped means a later
                                    // call no longer treats the archive as expanded and held.
                                    this.m_bStoredHdbLock = false;
                                }

                                return ret;
                            }
                        }
                    }
                }
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータ保護テーブルの更新を行わない。
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // 該当するプロジェクトデータを使用する全てのプロジェクトデータ保護情報を取得する。
                DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] arrayProjectdataProtection = null;
                // Runs for both accepted delete modes. GetProjectdataProtectionList fills the
                // array with every protection row for the item, and each is then deleted by that
                // row's iSecuritylevelID together with the item ID.
                ret = m_cProjectdataMgr.GetProjectdataProtectionList(iProjectdataID, ref arrayProjectdataProtection);
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        this.m_bStoredHdbLock = false;
                    }

                    return ret;
                }

                // An empty protection list deletes nothing and goes on to the commit.
                for (int i = 0; i < arrayProjectdataProtection.Length; i++)
                {
                    // 取得数だけプロジェクトデータ保護情報を削除する。
                    ret = m_cProjectdataMgr.DeleteProjectdataProtection(arrayProjectdataProtection[i].iSecuritylevelID, iProjectdataID);
                    if (ret != 0)
                    {
                        if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                        {
                            // CLOSE前にロックフォルダの削除を行う。
                            m_cDupSupport.CloseAllDupFile(szProjFullPath);
                            this.m_bStoredHdbLock = false;
                        }

                        return ret;
                    }
                }
            }

            // 処理モードが"更新"(=1)の場合データベースファイルへの書き込み処理およびCLOSE処理を行わない。
            if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
            {
                // history.xmlのXMLDB情報を書き込む。
                ret = m_cHistoryMgr.WriteXMLDB();
                // 作業ディレクトリ下のHistory.xmlのロックファイルを削除する。
                m_cDupSupport.CloseDupFile(szProjFullPath, "history.xmldup");
                // The commit runs in fully automatic and manual modes; semi-automatic mode skips
                // it and returns with its locks still held and its changes only in memory. Files
                // are written in the order history.xml, projectdatalist.xml, dataprotection.xml,
                // then the stored archive and storedhistory.xml, and each lock is closed and its
                // flag cleared right after its write, whether or not the write succeeded.
                this.m_bHistoryXMLDBLock = false;
                if (ret != 0)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    // A failed write releases all remaining locks and clears every session flag,
                    // so the next semi-automatic call locks and reads each file afresh.
                    this.m_bDataprotectionXMLDBLock = false;
                    this.m_bProjectdataXMLDBLock = false;
                    this.m_bStoredHdbLock = false;
                    this.m_bStoredHistoryXMLDBLock = false;

                    return ret;
                }

                // projectdatalist.xmlのXMLDB情報を書き込む。
                ret = m_cProjectdataMgr.WriteProjectdataXMLDB();
                // 作業ディレクトリ下のprojectdatalist.xmlのロックファイルを削除する。
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                // history.xml is already written at this point, so a failure here leaves it
                // written while projectdatalist.xml and dataprotection.xml are not.
                this.m_bProjectdataXMLDBLock = false;
                if (ret != 0)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    this.m_bDataprotectionXMLDBLock = false;
                    this.m_bStoredHdbLock = false;
                    this.m_bStoredHistoryXMLDBLock = false;

                    return ret;
                }

                // dataprotection.xmlのXMLDB情報を書き込む。
                ret = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                // 作業ディレクトリ下のdataprotection.xmlのロックファイルを削除する。
                m_cDupSupport.CloseDupFile(szProjFullPath, "dataprotection.xmldup");
                // By now history.xml and projectdatalist.xml are both written; a failure here
                // leaves only the protection changes unsaved.
                this.m_bDataprotectionXMLDBLock = false;
                if (ret != 0)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    this.m_bStoredHdbLock = false;
                    this.m_bStoredHistoryXMLDBLock = false;

                    return ret;
                }

                // Entered only when the archive was expanded for writing, by this call or by an
                // earlier semi-automatic call. LocalOptimizeHdb is given the project temp
                // directory path and the name _storedhdb, then LocalCompressStoredHdb packs the
                // result.
                if (this.m_bStoredHdbLock == true)
                {
                    // プロジェクトの保存先テンポラリディレクトリの実在パスを取得する。
                    m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szProjTempDirPath);

                    // 保存済HDBの最適化(Compact)を実施する。
                    ret = LocalOptimizeHdb(szProjTempDirPath, "_storedhdb");
                    if (ret != 0)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        this.m_bStoredHdbLock = false;
                        this.m_bStoredHistoryXMLDBLock = false;

                        return ret;
                    }

                    // 保存済HDBの圧縮を行いファイル名を_storedhdbに戻す。
                    ret = LocalCompressStoredHdb();
                    // 作業ディレクトリ下の_storedhdb.hdbのロックファイルを削除する。
                    m_cDupSupport.CloseDupFile(szProjFullPath, "_storedhdb.hdbdup");
                    // The archive lock is closed right after compression whatever its outcome, as
                    // with the XML files above.
                    if (ret != 0)
                    {
                        // CLOSE前にロックフォルダの削除を行う。
                        m_cDupSupport.CloseAllDupFile(szProjFullPath);
                        this.m_bStoredHdbLock = false;
                        this.m_bStoredHistoryXMLDBLock = false;

                        return ret;
                    }

                    // storedhistory.xmlのデータベースファイルへの書き込み処理を行う
                    ret = this.m_cHistoryMgr.WriteStoredXMLDB();
                    // 作業ディレクトリ下のstoredhistory.xmlのロックファイルを削除する。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);
                    // storedhistory.xml is written only inside this block, so a session that read
                    // storedhistory.xml but found no stored entries, and so never expanded the
                    // archive, does not rewrite it.
                    this.m_bStoredHdbLock = false;
                    this.m_bStoredHistoryXMLDBLock = false;
                    if (ret != 0)
                    {
                        return ret;
                    }
                }

                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);
            }

            // In semi-automatic mode the locks taken above are still held here and the changes
            // exist only in memory until a manual-mode call writes them.
            return 0;
        }

        // プロジェクトデータを復帰する。
        public int RestoreProjectdata(int iProjectdataID)
        {
            // Restores one item through m_cProjectdataMgr.RestoreProjectdata with
            // projectdatalist.xml and dataprotection.xml both locked. It checks the caller's right
            // to create data, adds any missing protection rows and writes the files. No operation
            // mode applies: the m_b*Lock fields are neither read nor set, and every lock is taken
            // and released within the call.
            int ret = 0;
            String szFileData = string.Empty;
            string szProjFullPath = string.Empty;
            int iSecuritylevelID = 0;
            bool bCreatedLackProtection = false;
            ECDirectorySupport cDirSupport;

            // ディレクトリ処理用クラスをインスタンス化する。
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // プロジェクトの実在パスを取得する。
            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // projectdatalist.xmlのClose状態をチェックする。
            System.IO.FileAttributes iFileAttr = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "projectdatalist.xml"),
                System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
            {
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }

            if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "projectdatalist.xmldup") == true)
            {
                // An existing projectdatalist lock returns at once, since this call has not locked
                // anything yet.
                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            else
            {
                if (m_cDupSupport.OpenDupFile(szProjFullPath, "projectdatalist.xmldup") == false)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    // From here on every failure path calls CloseAllDupFile, including this failed
                    // open of the first lock.
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // dataprotection.xmlのClose状態をチェックする。
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "dataprotection.xml"),
                System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                // dataprotection.xml is checked for writability only after projectdatalist.xmldup
                // was taken, so this failure must release that lock.
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }

            // ロックファイルのオープンチェックを行う(dataprotection.xml)。
            if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "dataprotection.xmldup") == true)
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            else
            {
                if (m_cDupSupport.OpenDupFile(szProjFullPath, "dataprotection.xmldup") == false)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // プロジェクトデータ保護データベースのXMLDBの読み込み処理を行う。
            ret = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (ret != 0)
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                // The protection table is loaded before the security checks and before
                // projectdatalist.xml, so a read failure here ends the call with nothing changed.
                return ret;
            }

            // ユーザ管理有り時はセキュリティキー認証済みかチェックする。
            if (true == m_cUserMgr.IsEntrySecurityKey())
            {
                // When a security key is registered, the project must already be authenticated
                // with it; otherwise the result is ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR.
                if (false == m_cProjectMgr.IsSecurityKeyAuthentication())
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    return ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR;
                }
            }

            // 権限オーバーライドモードを取得する
            // 権限オーバーライドモードが権限オーバーライドありの場合
            if (m_cProjectMgr.IsUserManagedMode() == true)
            {
                // カレントユーザの使用権限を取得する。
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iSecuritylevelID);
                // A level ID of 0 means the current user has no level, and it is rejected with
                // ESDB2_USERNOTLOGIN_ERR before the security level database is read.
                if (0 == iSecuritylevelID)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    return ECErrorDefine.ESDB2_USERNOTLOGIN_ERR;
                }

                // ユーザデータベースのXMLDBの読み込み処理を行う。
                ret = m_cUserMgr.ReadSecuritylevelXMLDB();
                if (ret != 0)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    return ret;
                }

                // 使用権限チェックでNGの場合
                if (false == m_cUserMgr.CheckProjectPermission(iSecuritylevelID, ECDefine.PERMISSIONKIND_DATACREATION))
                {
                    // ロックファイルを削除する。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    // Restoring needs PERMISSIONKIND_DATACREATION at project level, because
                    // CheckProjectPermission takes no item ID, whereas ReadProjectdata checks
                    // PERMISSIONKIND_DATAREAD for the specific item. Outside user-managed mode no
                    // level or permission is checked at all.
                    return ECErrorDefine.ESDB2_DATACREATENOTPERMIT_ERR;
                }
            }

            // プロジェクトデータデータベースのXMLDBの読み込み処理を行う。
            ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
            // projectdatalist.xml is loaded only after every permission check has passed.
            if (ret != 0)
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                return ret;
            }

            // プロジェクトデータテーブルから指定プロジェクトデータ情報の復帰を行う。
            ret = m_cProjectdataMgr.RestoreProjectdata(iProjectdataID);
            if (ret != 0)
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                return ret;
            }

            // 常設値ユーザ以外の使用者の欠損レコードのプロジェクトデータ保護情報を作成する。
            ret = LocalCreateLackProjectdataProtection(iProjectdataID, ref bCreatedLackProtection);
            // bCreatedLackProtection reports whether missing protection rows were added.
            // dataprotection.xml is rewritten only then, and projectdatalist.xml after it unless
            // that write fails.
            if (ret != 0)
            {
                // CLOSE前にロックフォルダの削除を行う。
                m_cDupSupport.CloseAllDupFile(szProjFullPath);

                return ret;
            }

            // プロジェクトデータ保護テーブルへの更新が行われた場合はデータベースファイルへの書き込み処理を行う(dataprotection.xml)。
            if (bCreatedLackProtection == true)
            {
                // dataprotection.xmlのXMLDB情報を書き込む。
                ret = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                if (ret != 0)
                {
                    // CLOSE前にロックフォルダの削除を行う。
                    m_cDupSupport.CloseAllDupFile(szProjFullPath);

                    return ret;
                }
            }

            // projectdatalist.xmlのXMLDB情報を書き込む。
            ret = m_cProjectdataMgr.WriteProjectdataXMLDB();
            // ロックフォルダを削除する。
            m_cDupSupport.CloseAllDupFile(szProjFullPath);
            // Both locks are released before the write result is checked, so a failed final write
            // still leaves the project unlocked.
            if (ret != 0)
            {
                return ret;
            }

            return 0;
        }

        // プロジェクトデータの名前を変更する。
        public int RenameProjectdata(int iProjectdataID, string szNewProjectdataName)
        {
            // Renames one item found among records matching the SCRAP_FALSE condition. The new
            // name is validated and checked for clashes among items with the same packed
            // attribute; for non-structured items the file in the project directory is renamed
            // first, then the table record is updated and projectdatalist.xml rewritten. Only
            // projectdatalist.xmldup is ever held, so every failure path closes just that lock.
            int ret = 0;
            int iProjectdataIDTmp = 0;
            string szProjFullPath = string.Empty;
            ulong ulProjectdataAttribute = 0;
            ECDirectorySupport cDirSupport;

            // ディレクトリ処理用クラスをインスタンス化する。
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // プロジェクトの実在パスを取得する。
            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // projectdatalist.xmlのClose状態をチェックする。
            System.IO.FileAttributes iFileAttr = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(Path.Combine(szProjFullPath, "projectdatalist.xml"),
                System.IO.FileMode.Create, System.IO.FileAccess.Write, ref iFileAttr))
            {
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }

            if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "projectdatalist.xmldup") == true)
            {
                // Returns without cleanup because this call has taken no lock yet.
                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            else
            {
                if (m_cDupSupport.OpenDupFile(szProjFullPath, "projectdatalist.xmldup") == false)
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // projectdatalist.xmlの読み込み処理を行う。
            ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (ret != 0)
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                return ret;
            }

            // プロジェクトデータテーブルから指定プロジェクトデータ情報の取得を行う。
            DSPROJECTDATA.D_ProjectdataRow rowCandidateProjectdata = null;
            // The row found here supplies the current name, the storage kind and the five
            // attribute fields packed below.
            ret = m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, ECDataSetSupport.SCRAP_FALSE, ref rowCandidateProjectdata);
            if (ret != 0)
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                return ret;
            }

            // 新しいプロジェクトデータ名(Column:szName)が有効な文字のチェックを行い、"/*?<>|:%'\"" と制御文字が含まれる場合はエラーで処理を戻す。
            if (ECStringSupport.CheckStringLengthNGChars(szNewProjectdataName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH,
                "/*?<>|:%'\"") == false)
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                // The length must lie between ECDefine.MIN_FILENAME_LENGTH and
                // MAX_FILENAME_LENGTH. The apostrophe is among the rejected characters, so the
                // temporary name newName + "'" used below can never equal a name that passed this
                // check.
                return ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR;
            }

            // 構造格納の場合、新しいプロジェクトデータ名(Column:szName)のチェックを行い、
            // 文字列の最後が空白文字" "と全角空白"　"の場合はエラーで処理を戻す。
            if (rowCandidateProjectdata.bStructuredStorage == true)
            {
                if (ECStringSupport.CheckStringEndNGChars(szNewProjectdataName, " \u3000") == false)
                {
                    // プロジェクトデータを取得前状態に戻す。
                    m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                    // Structured items reject only a trailing half-width or ideographic space.
                    // Non-structured items, whose names are also file names in the project
                    // directory, reject a trailing period as well.
                    return ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR;
                }
            }
            else
            {
                // 構造非格納の場合、新しいプロジェクトデータ名(Column:szName)のチェックを行い、
                // 文字列の最後が空白文字" "と"."の場合はエラーで処理を戻す。
                if (ECStringSupport.CheckStringEndNGChars(szNewProjectdataName, " \u3000.") == false)
                {
                    // プロジェクトデータを取得前状態に戻す。
                    m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                    return ECErrorDefine.ESDB2_PROJECTDATANAMEWRONG_ERR;
                }
            }

            // プロジェクトデータテーブルから重複チェックせず指定プロジェクトデータ情報の取得を行う。
            // DBエンジンSchemaRowsOpen()との整合をとるために以下でコード変換している。
            // ucProuctTypeを 63 〜 56ビット目に
            ulProjectdataAttribute += ((ulong)rowCandidateProjectdata.ucProductType) << ECDefine.ATTRIBUTE_PRODUCTTYPE_SHIFT;
            // ucFolderTypeを 55 〜 48ビット目に
            ulProjectdataAttribute += ((ulong)rowCandidateProjectdata.ucFolderType) << ECDefine.ATTRIBUTE_FOLDERTYPE_SHIFT;
            // uiFolderNoを   47 〜  16ビット目に
            ulProjectdataAttribute += ((ulong)rowCandidateProjectdata.uiFolderNo) << ECDefine.ATTRIBUTE_FOLDERNO_SHIFT;
            // ucReserveを     15 〜  8ビット目に
            ulProjectdataAttribute += ((ulong)rowCandidateProjectdata.ucReserve) << ECDefine.ATTRIBUTE_RESERVE_SHIFT;
            // ucFileTypeを     7 〜  0ビット目に
            ulProjectdataAttribute += ((ulong)rowCandidateProjectdata.ucFileType);
            // Worked example, taking the shifts from the bit ranges noted above: product type 1,
            // folder type 2, folder number 3, reserve 0 and file type 4 pack to
            // 0x0102000000030004. The value goes with the new name to LookupProjectdataIDFromName,
            // and GetProjectdataInfo by name unpacks the same layout.
            ret = m_cProjectdataMgr.LookupProjectdataIDFromName(szNewProjectdataName, ulProjectdataAttribute, ref iProjectdataIDTmp);
            // 戻り値が"ESDB2_PROJECTDATANOTEXIST_ERR"以外場合かつ(リネームを要求されたIDと重複しているプロジェクトデータのIDが同一でない場合)はエラーで処理を戻す。
            if ((ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR != ret) &&
               (rowCandidateProjectdata.iID != iProjectdataIDTmp))
            {
                // プロジェクトデータを取得前状態に戻す。
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                // Any result other than ESDB2_PROJECTDATANOTEXIST_ERR counts as a hit unless the
                // hit is this same item. Example: renaming item 5 to a name held by item 8 gives 8
                // ≠ 5 and ESDB2_PROJECTDATAEXIST_ERR; if the lookup returns item 5 itself, the
                // rename goes on.
                return ECErrorDefine.ESDB2_PROJECTDATAEXIST_ERR;
            }

            // 取得したプロジェクトデータの実在名と新しいプロジェクトデータ名が同一の場合は戻り値"0"で処理を戻す。
            // < 引数で取得した'iProjectdataID'のプロジェクトデータ情報が有効で引数'szNewProjectdataName'で指定された'iProjectdataID'
            // の該当レコードが存在しない場合。>
            if (string.Compare(rowCandidateProjectdata.szName, szNewProjectdataName, false) == 0)
            {
                // プロジェクトデータを取得前状態に戻す。
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                // The comparison is case-sensitive, so an unchanged name succeeds as a no-op
                // before the checkout data is even read, while a name that differs only in case
                // goes on to the rename.
                return 0;
            }

            // ロックファイルの確認を行う
            ret = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            if (ret != 0)
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                return ret;
            }

            // プロジェクトデータがチェックアウトされていたらエラーで処理を戻す。
            if (m_cProjectdataMgr.CheckProjectdataCheckout(iProjectdataID))
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                // Because this check follows the no-op case, renaming an item to its current name
                // succeeds even while it is checked out.
                return ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR;
            }

            // 取得したプロジェクトデータが構造非格納の場合の条件に一致したら...
            if (rowCandidateProjectdata.bStructuredStorage == false)
            {
                // プロジェクトデータの実在名のケース変更(^→v のみ)を考慮し、リネーム処理の制御を行う。
                if (string.Compare(rowCandidateProjectdata.szName, szNewProjectdataName, true) == 0)
                {
                    // A case-only change, such as report.txt to Report.txt, renames the file in
                    // two steps through newName plus an apostrophe, so the first step targets a
                    // name that differs from the existing file even when case is ignored.
                    ret = cDirSupport.RenameFile(szProjFullPath,
                                                      rowCandidateProjectdata.szName,
                                                      szNewProjectdataName + "'");
                    if (ret != 0)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                        return ret;
                    }

                    ret = cDirSupport.RenameFile(szProjFullPath,
                                                      szNewProjectdataName + "'",
                                                      szNewProjectdataName);
                    if (ret != 0)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                        return ret;
                    }
                }
                else
                {
                    // その他の条件に一致したら...
                    ret = cDirSupport.RenameFile(szProjFullPath,
                                                      rowCandidateProjectdata.szName,
                                                      szNewProjectdataName);
                    // Any other change is one RenameFile from the old name to the new name inside
                    // the project directory.
                    if (ret != 0)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                        return ret;
                    }
                }
            }

            // プロジェクトデータテーブルへ指定プロジェクトデータ情報の更新を行う。
            ret = m_cProjectdataMgr.RenameProjectdata(iProjectdataID, szNewProjectdataName);
            // Structured items reach this point without any file renaming; only their table record
            // changes.
            if (ret != 0)
            {
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");

                return ret;
            }

            // projectdatalist.xmlのXMLDB情報を書き込む。
            ret = m_cProjectdataMgr.WriteProjectdataXMLDB();
            // ロックファイルを削除する。
            m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
            // The lock is closed whether or not the write succeeded.
            if (ret != 0)
            {
                return ret;
            }

            return 0;
        }

        // プロジェクトデータの情報を取得する(プロジェクトデータ名)
        public int GetProjectdataInfo(
            string szProjectdataName,                 // [i]プロジェクトデータ名
            ulong ulProjectdataAttribute,             // [i]検索条件
            ref DSPROJECTDATA.D_ProjectdataRow rowProjectdata,   // [o]プロジェクトデータ情報
            ref bool bCheckout                        // [o]プロジェクトデータチェックアウト情報
            )
        {
            // Finds one item by name among records matching the SCRAP_FALSE condition, optionally
            // narrowed by attribute fields, and reports whether it is checked out. It loads
            // projectdatalist.xml and the checkout data without opening any lock file.
            int ret = 0;
            string szSelectStr = string.Empty;
            byte cProductTypeTmp = 0;
            byte cFolderTypeTmp = 0;
            uint uiFolderNoTmp = 0;
            byte cReserveTmp = 0;
            byte cFileTypeTmp = 0;

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // 新しいプロジェクトデータ名(Column:szName)のチェックを行い、"/*?<>|:%'\"" と制御文字が含まれる
            // 場合はエラーで処理を戻す。
            if (ECStringSupport.CheckStringNGChars(szProjectdataName, "/*?<>|:%'\"") == false)
            {
                // A name that fails the character checks returns ESDB2_PROJECTDATANOTEXIST_ERR, the same code the
                // rename path reads as no item having that name, rather than a separate
                // invalid-name code.
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }

            if (ECStringSupport.CheckStringEndNGChars(szProjectdataName, " \u3000") == false)
            {
                // Only trailing half-width and ideographic spaces are rejected here, as in the
                // structured-storage rule of RenameProjectdata; a name ending in a period still
                // goes to the lookup.
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }

            // projectdatalist.xmlのXMLDB情報をメモリ上に読み出す。
            ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (ret != 0)
            {
                return ret;
            }

            // Unpacks the five fields that RenameProjectdata packs: each mask keeps one field's
            // bits and the shift moves them down to bit 0, so the cast cannot lose bits for a
            // field as wide as its mask.
            cProductTypeTmp = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_PRODUCTTYPE_MASK) >> ECDefine.ATTRIBUTE_PRODUCTTYPE_SHIFT);
            cFolderTypeTmp = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERTYPE_MASK) >> ECDefine.ATTRIBUTE_FOLDERTYPE_SHIFT);
            uiFolderNoTmp = (uint)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERNO_MASK) >> ECDefine.ATTRIBUTE_FOLDERNO_SHIFT);
            cReserveTmp = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_RESERVE_MASK) >> ECDefine.ATTRIBUTE_RESERVE_SHIFT);
            cFileTypeTmp = (byte)(ulProjectdataAttribute & ECDefine.ATTRIBUTE_FILETYPE_MASK);

            // A zero field adds no condition, so zero means any value, and a search for a field
            // equal to 0 cannot be expressed. Example: an attribute whose only nonzero fields are
            // folder type 2 and file type 4 yields the ucFolderType condition, " AND ", the
            // ucFileType condition, then SCRAP_FALSE_AND.
            if (cProductTypeTmp != 0)
            {
                szSelectStr = ECDataSetSupport.GetSelectStr("ucProductType", cProductTypeTmp);
            }

            if (cFolderTypeTmp != 0)
            {
                // The conjunction is added only after an earlier condition exists, so the string
                // never starts with " AND ".
                if (string.Empty != szSelectStr)
                {
                    szSelectStr += " AND ";
                }

                szSelectStr += ECDataSetSupport.GetSelectStr("ucFolderType", cFolderTypeTmp);
            }

            if (uiFolderNoTmp != 0)
            {
                if (string.Empty != szSelectStr)
                {
                    szSelectStr += " AND ";
                }

                szSelectStr += ECDataSetSupport.GetSelectStr("uiFolderNo", uiFolderNoTmp);
            }

            if (cReserveTmp != 0)
            {
                if (string.Empty != szSelectStr)
                {
                    szSelectStr += " AND ";
                }

                szSelectStr += ECDataSetSupport.GetSelectStr("ucReserve", cReserveTmp);
            }

            if (cFileTypeTmp != 0)
            {
                if (string.Empty != szSelectStr)
                {
                    szSelectStr += " AND ";
                }

                szSelectStr += ECDataSetSupport.GetSelectStr("ucFileType", cFileTypeTmp);
            }

            // With attribute 0 no field condition exists and SCRAP_FALSE alone is the filter;
            // otherwise SCRAP_FALSE_AND is appended to the joined conditions, so scrap filtering
            // applies in both cases.
            if (string.Empty == szSelectStr)
            {
                szSelectStr = ECDataSetSupport.SCRAP_FALSE;
            }
            else
            {
                szSelectStr += ECDataSetSupport.SCRAP_FALSE_AND;
            }

            // プロジェクトデータテーブルから指定プロジェクトデータ名文字列の抽出を行う。
            ret = m_cProjectdataMgr.GetProjectdataInfo(szProjectdataName, szSelectStr, ref rowProjectdata);
            // A failed name lookup returns before the checkout data is read, leaving bCheckout as
            // the caller passed it.
            if (ret != 0)
            {
                return ret;
            }

            // ロックファイルのXMLDB情報をメモリ上に読み出す。
            ret = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            if (ret != 0)
            {
                return ret;
            }

            // プロジェクトデータ情報がチェックアウト情報テーブルに登録されているか確認する。
            bCheckout = m_cProjectdataMgr.CheckProjectdataCheckout(rowProjectdata.iID);

            // bCheckout was looked up by the found row's iID, not by the name given.
            return 0;
        }

        // プロジェクトデータの情報を取得する(プロジェクトデータID)
        public int GetProjectdataInfo(
            int iProjectdataID,       // [i]プロジェクトデータID
            ref DSPROJECTDATA.D_ProjectdataRow rowProjectdata,  // [o]プロジェクトデータ情報
            ref bool bCheckout        // [o]プロジェクトデータチェックアウト情報
            )
        {
            // Looks an item up by ID with an empty condition string, so unlike the by-name
            // overload and the delete and rename paths, no SCRAP_FALSE filter is passed. The
            // checkout flag is reported the same way, and no lock file is taken.
            int ret = 0;

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // projectdatalist.xmlのXMLDB情報をメモリ上に読み出す。
            ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (ret != 0)
            {
                return ret;
            }

            // プロジェクトデータテーブルから指定プロジェクトデータIDの抽出を行う。
            ret = m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (ret != 0)
            {
                return ret;
            }

            // ロックファイルのXMLDB情報をメモリ上に読み出す。
            ret = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            if (ret != 0)
            {
                return ret;
            }

            // プロジェクトデータ情報がチェックアウト情報テーブルに登録されているか確認する。
            bCheckout = m_cProjectdataMgr.CheckProjectdataCheckout(rowProjectdata.iID);

            return 0;
        }

        // プロジェクトデータの属性情報を設定する。
        public int SetProjectdataInfo(
            int iOperationMode,           // [i] 処理モード(0:両方 1:更新 2:検証)
            int iProjectdataID,           // [i] プロジェクトデータID
            ulong ulProjectdataAttribute  // [i] 検索条件
            )
        {
            // Replaces an item's packed attribute under the same three operation modes as
            // DeleteProjectdata, using only the projectdatalist lock and m_bProjectdataXMLDBLock,
            // and without first checking file writability. Because that flag is shared with
            // DeleteProjectdata, a manual call of either method writes projectdatalist.xml and
            // clears the flag for both.
            int ret = 0;
            string szProjFullPath = string.Empty;

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (OPERATIONMODE_MANUAL == iOperationMode)
            {
                if (false == this.m_bProjectdataXMLDBLock)
                {
                    // Manual mode with no pending semi-automatic read has nothing in memory to
                    // write, and returns 0.
                    return 0;
                }
            }

            // プロジェクトの実在パスを取得する。
            m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

            // 処理モードが"両方"の場合ロックファイルのオープンチェックを行う。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はロックファイルのオープンチェックを行う。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                if (m_cDupSupport.IsOpenDupFile(szProjFullPath, "projectdatalist.xmldup") == true)
                {
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                else
                {
                    if (m_cDupSupport.OpenDupFile(szProjFullPath, "projectdatalist.xmldup") == false)
                    {
                        return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                    }
                }
            }

            // 処理モードが"両方"の場合データベースファイルの読み込み処理を行う。
            // 処理モードが"1"(更新)の場合XMLDBロックモードが"0"以外はデータベースファイルの読み込み処理を行う。
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == m_bProjectdataXMLDBLock)))
            {
                // Semi-automatic mode reads only on the first call of a session and sets the flag
                // on success, so later calls change the table already in memory.
                ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                    }

                    return ret;
                }
                else
                {
                    if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                    {
                        this.m_bProjectdataXMLDBLock = true;
                    }
                }
            }

            // 処理モードが"検証"(=2)の場合プロジェクトデータの属性フラグ設定処理を行わない。
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // SetProjectdataAttribute receives the packed 64-bit value unchanged; manual mode
                // skips it and only writes.
                ret = m_cProjectdataMgr.SetProjectdataAttribute(iProjectdataID, ulProjectdataAttribute);
                if (ret != 0)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                    }

                    return ret;
                }
            }

            // 処理モードが"更新"(=1)の場合データベースファイルへの書き込み処理を行わない。
            if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
            {
                // Written in fully automatic and manual modes; the lock is closed and the flag
                // cleared before the result is checked.
                ret = m_cProjectdataMgr.WriteProjectdataXMLDB();
                // 作業ディレクトリ下のprojectdatalist.xmlのロックファイルを削除する。
                m_cDupSupport.CloseDupFile(szProjFullPath, "projectdatalist.xmldup");
                this.m_bProjectdataXMLDBLock = false;
                if (ret != 0)
                {
                    return ret;
                }
            }

            // Semi-automatic calls return here with the lock still held and the change unwritten.
            return 0;
        }

        // プロジェクトデータを読み出す。
        public int ReadProjectdata(
         int iProjectdataID,         // [i] プロジェクトデータID
         ref uint uiDataSize,        // [o] データサイズ
         ref byte[] ucDataBody       // [o] 保存データ本体
            )
        {
            // Returns an item's content bytes. Structured items are read through
            // ReadProjectdataRealFile using the iID of their latest history entry; other items are
            // read from the file of the same name in the project directory. The protection, item
            // and history tables are loaded without lock files, and in user-managed mode the
            // current level needs PERMISSIONKIND_DATAREAD for this item.
            int ret = 0;
            string szProjFullPath = string.Empty;
            int iSecuritylevelID = 0;
            ECDirectorySupport cDirSupport;

            // ディレクトリ処理用クラスをインスタンス化する。
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // プロジェクトデータベースがオープンしていない場合処理を抜ける。
            if (m_cProjectMgr.IsOpen() == false)
            {
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            // プロジェクトデータ保護データベースのXMLDBの読み込み処理を行う。
            ret = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (ret != 0)
            {
                // The protection table is loaded even when user management is off and the
                // permission check below never runs.
                return ret;
            }

            // プロジェクトデータデータベースのXMLDBの読み込み処理を行う。
            ret = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (ret != 0)
            {
                return ret;
            }

            // プロジェクトデータテーブルから指定プロジェクトデータ情報の取得を行う。
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = new DSPROJECTDATA().D_Projectdata.NewD_ProjectdataRow();
            // The lookup comes before the security-key and permission checks, so an unknown ID
            // reports the lookup's error even to a caller who would be refused.
            ret = m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (ret != 0)
            {
                return ret;
            }

            // ユーザ管理有り時はセキュリティキー認証済みか確認する。
            if (m_cUserMgr.IsEntrySecurityKey() == true)
            {
                if (m_cProjectMgr.IsSecurityKeyAuthentication() == false)
                {
                    return ECErrorDefine.ESDB2_SECURITYKEYNOTAUTHENTICATION_ERR;
                }
            }

            // 権限オーバーライドモードが権限オーバーライドありの場合
            if (m_cProjectMgr.IsUserManagedMode() == true)
            {
                // カレントユーザの使用権限を取得する。
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iSecuritylevelID);
                if (0 == iSecuritylevelID)
                {
                    // A current security level of 0 is refused as not logged in, as in
                    // RestoreProjectdata.
                    return ECErrorDefine.ESDB2_USERNOTLOGIN_ERR;
                }

                // 使用権限チェックでNGの場合
                if (m_cProjectdataMgr.CheckProjectdataPermission(iSecuritylevelID, iProjectdataID,
                    ECDefine.PERMISSIONKIND_DATAREAD) == false)
                {
                    // The security key is checked before permission. Refusal here returns
                    // ESDB2_DATAREADNOTPERMIT_ERR, distinct from the ESDB2_DATACREATENOTPERMIT_ERR returned by RestoreProjectdata.
                    return ECErrorDefine.ESDB2_DATAREADNOTPERMIT_ERR;
                }
            }

            // 指定プロジェクトデータが構造格納の場合の条件に一致したら...
            if (rowProjectdata.bStructuredStorage == true)
            {
                // 履歴データベースのXMLDB読み文の読み込み処理を行う。
                ret = m_cHistoryMgr.ReadXMLDB();
                // history.xml is loaded only for structured items and without a lock file.
                if (ret != 0)
                {
                    return ret;
                }

                // 履歴テーブルから指定プロジェクトデータの最新履歴情報を取得する。
                DSHISTORY.D_HistoryRow rowHistory = new DSHISTORY().D_History.NewD_HistoryRow();
                ret = m_cHistoryMgr.GetLatestHistoryInfo(iProjectdataID, ref rowHistory);
                // When the item has no history, GetLatestHistoryInfo returns ESDB2_HISTORYNOTEXIST_ERR. The method
                // then returns 0 without setting uiDataSize or ucDataBody, so callers receive
                // their own initial values.
                if (ret != 0)
                {
                    // 取得したレコードが0データの場合...
                    if (ECErrorDefine.ESDB2_HISTORYNOTEXIST_ERR == ret)
                    {
                        // DataSetは0データまでの取得を許すので戻り値"0"を返却する。
                        return 0;
                    }

                    return ret;
                }

                // 該当するプロジェクトデータの有効履歴の最新のバイナリ実データを取得する。
                uiDataSize = (uint)rowHistory.iFileSize;
                // The buffer is sized from the history row's iFileSize before the read; example:
                // iFileSize 2048 gives a 2048-byte array and uiDataSize 2048. Both are passed by
                // reference, so callers receive whatever ReadProjectdataRealFile leaves in them.
                ucDataBody = new byte[uiDataSize];
                ret = m_cProjectdataMgr.ReadProjectdataRealFile(rowHistory.iID, ref uiDataSize, ref ucDataBody);
                if (ret != 0)
                {
                    return ret;
                }
            }
            else
            {
                // 指定プロジェクトデータが構造非格納の場合の条件に一致したら...
                // プロジェクトの実在パスを取得する。
                m_cProjectMgr.GetProjectFullPath(ref szProjFullPath);

                // 該当レコードの実バイナリファイルを取得する。
                ret = cDirSupport.ReadFile(szProjFullPath, rowProjectdata.szName, ref ucDataBody);
                if (ret != 0)
                {
                    return ret;
                }

                // cDirSupport.ReadFile supplies the array itself, and the size is then taken from
                // its length, so for non-structured items the size follows the file's contents
                // rather than a stored record field.
                uiDataSize = (uint)ucDataBody.Length;
            }

            return 0;
        }
    }
}
