/*
 * Writes, checks out, checks in and cancels check-outs of project data kept in a project folder.
 * It coordinates the project, project-data, history and user managers, and guards each store with
 * a dup file: history.xml, storedhistory.xml, checkout.xml and the stored hdb. Each public entry
 * point takes an operation mode. Full-automatic opens, reads, commits and closes every store
 * inside the call. Semi-automatic opens and reads a store once, sets the matching m_b…Lock flag
 * and leaves the store open and uncommitted. Manual does nothing unless that flag is already set;
 * if it is, only the commit-and-close steps run. CheckinProjectdata chains WriteProjectdata,
 * LocalCheckinProjectdata and, optionally, LocalCheckoutProjectdata; CheckoutProjectdata takes the
 * check-out first and rolls back through CheckoutCancel if a later step fails.
 */
using System;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using Microsoft.Win32;

using NorviLia;

namespace NorviLia
{
    public partial class ECProjectDatabaseManager
    {//--------------------------------------------------->>

        //<<--------------------------------------------------∠【プロジェクトデータ書き込み】

        public int WriteProjectdata(int iOperationMode, int iProjectdataID, byte[] ucDataBody, string szComment, int iWriteMode)
        {//--------------------------------------------------->>
            // icrc always holds the status of the most recent call. Some later checks, such as the
            // one after compression, read it even when the step that would have set it was
            // skipped, so it must still carry the last successful value at that point.
            int icrc = 0;
            string sProjectFullPath = string.Empty;
            int iStoredHistoryID = 0;
            int iHistoryID = 0;
            DSPROJECTDATA.D_ProjectdataRow cProjectdataRow = null;
            DSHISTORY.D_HistoryRow cHistoryRow = null;
            int iusersecuritylevel = 0;
            DSHISTORY.D_HistoryRow cOldHistoryRow = null;
            DSHISTORY.D_HistoryRow cPrevHistoryRow = null;
            string szMD5Val = string.Empty;
            string szOldMD5Val = string.Empty;
            string szProjectdataName = string.Empty;
            // bSS comes from the project data row and chooses how the body is written. True sends
            // it through the project-data manager's real-file writers, keyed by history ID. False
            // writes a plain file, named after the project data, into the project folder. It stays
            // true in manual mode, where no row is read.
            bool bSS = true;

            // A detached row created only to carry iFileSize into SetStoredHistoryInfo for the
            // stored history entry just created; none of its other fields are set.
            DSHISTORY.D_HistoryRow cStoredPrevHisRow = null;

            ECDirectorySupport cDirSupport;
            try
            {
                // If the directory helper cannot be constructed, the call fails with a generic
                // code before anything is checked or opened.
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECMessageCodeDatabase.THE_FAILURE_IN_THE_GENERATION_OF_THE_METHOD;
            }

            if (false == this.m_cProjectMgr.IsOpen())
            {
                return ECMessageCodeDatabase.THE_PROJECT_FILE_IS_NOT_OPEN;
            }

            // Manual mode relies on an earlier semi-automatic call having opened the history
            // store. Without m_bHistoryXMLDBLock the call does nothing at all, yet still reports
            // NO_ERROR. Only the history flag is tested here, not the stored-history or stored-hdb
            // flags.
            if ((OPERATIONMODE_MANUAL == iOperationMode) && (false == this.m_bHistoryXMLDBLock))
            {
                //オフラインデータベース排他取得
                //既にオフラインデータベースがオープンされてないとエラー(オフラインファイル編集クラスから呼ばれる場合)
                return ECMessageCodeDatabase.NO_ERROR;
            }

            this.m_cProjectMgr.GetProjectFullPath(ref sProjectFullPath);

            // The parentheses group as full-automatic OR (semi-automatic without the history lock
            // OR manual), so a semi-automatic call that already holds the lock skips this probe.
            // Otherwise history.xml must be openable with Create/Write access before any store is
            // touched.
            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode
                || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == this.m_bHistoryXMLDBLock)
                || OPERATIONMODE_MANUAL == iOperationMode))
            {

                System.IO.FileAttributes cFileAttrpack = 0;

                if (false == cDirSupport.CheckFileAttributeOpenEnable(
                    System.IO.Path.Combine(sProjectFullPath, "history.xml"),
                    System.IO.FileMode.Create,
                    FileAccess.Write,
                    ref cFileAttrpack))
                {
                    return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                }
            }

            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //プロジェクトデータファイル情報取得
                icrc = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
                // The project data row is needed for its name and storage flag. Any error from
                // reading the project data store, or from the lookup with the SCRAP_FALSE filter,
                // ends the write before any store is opened.
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
                icrc = this.m_cProjectdataMgr.GetProjectdataInfo(iProjectdataID, ECDataSetSupport.SCRAP_FALSE, ref cProjectdataRow);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
                szProjectdataName = cProjectdataRow.szName;
                bSS = cProjectdataRow.bStructuredStorage;
            }


            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //エントリセキュリティキー（※ユーザセキュリティ認証が確立されている必要がある）
                if (this.m_cUserMgr.IsEntrySecurityKey())
                {
                    // The key check applies only when the user manager reports an entry security
                    // key; in that case the project must already have authenticated it.
                    if (this.m_cProjectMgr.IsSecurityKeyAuthentication() == false)
                    {
                        return ECMessageCodeDatabase.THIS_OPERATION_IS_NOT_AVAILABLE_BECAUSE_THE_ENTERED_SECURITY_KEY_DOES_NOT_MATCH_THE_BASE_SECURITY_KEY;
                    }
                }

                //プロジェクトデータファイルプロテクション取得
                icrc = this.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
                //プロジェクトデータファイルプロテクションチェック      ※ユーザセキュリティ認証が確立されている必要がある
                if (this.m_cProjectMgr.IsUserManagedMode())
                {
                    // Permission is enforced only in user-managed mode. Security level 0 is
                    // refused outright; any other level must grant PERMISSIONKIND_DATAWRITE for
                    // this project data ID.
                    this.m_cUserMgr.GetCurrentUserSecuritylevel(ref iusersecuritylevel);
                    if (iusersecuritylevel == 0)
                    {
                        return ECMessageCodeDatabase.THIS_PROCESSING_CANNOT_BE_PERFORMED_BECAUSE_THE_CURRENT_USER_SECURITY_LEVEL_IS_THE_LOWER_RIGHT;
                    }

                    //プロジェクトデータのチェックインは、書換え可能かどうかをチェックします
                    if (false == this.m_cProjectdataMgr.CheckProjectdataPermission(
                        iusersecuritylevel, iProjectdataID, ECDefine.PERMISSIONKIND_DATAWRITE))
                    {
                        return ECMessageCodeDatabase.THIS_PROCESSING_CANNOT_BE_PERFORMED_BECAUSE_YOU_DO_NOT_HAVE_PERMISSION;
                    }
                }
            }


            // When m_bCheckoutXMLDBLock is set, a semi-automatic sequence has already loaded the
            // checkout store, so it is not read again here.
            if ((OPERATIONMODE_MANUAL != iOperationMode) && (!this.m_bCheckoutXMLDBLock))
            {
                //プロジェクトデータファイルチェックアウト取得
                icrc = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }

            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //プロジェクトデータファイルチェックアウト自己チェック
                icrc = this.m_cProjectdataMgr.CheckProjectdataCheckoutSelf(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            // WRITEMODE_STORED records a stored history entry and its data, then continues into
            // WRITEMODE_NEW through goto case, so a successful stored write also updates the
            // latest history. WRITEMODE_NEW alone touches only the latest history. Any other value
            // is rejected before a store is opened.
            switch (iWriteMode)
            {
                case WRITEMODE_STORED:

                    //該当プロジェクトデータの格納ヒストリーか新規登録格納ヒストリーを更新（XMLDBから削除＝存在しない場合はヒストリー未新規登録）

                    //格納ヒストリーDB=XMLを開く
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                        && (!this.m_bStoredHistoryXMLDBLock)))
                    {

                        // IsOpenDupFile is checked first, so an already open storedhistory.xmldup
                        // is reported as THE_DESIGNATED_FILE_IS_ALREADY_OPEN rather than as an
                        // open failure.
                        if (this.m_cDupSupport.IsOpenDupFile(sProjectFullPath, "storedhistory.xmldup"))
                        {
                            return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                        }

                        if (false == this.m_cDupSupport.OpenDupFile(sProjectFullPath, "storedhistory.xmldup"))
                        {
                            return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                        }
                    }

                    // Same condition as the open above, so the stored history is read exactly when
                    // this call opened it. On a read failure, only full-automatic closes the dup
                    // file before returning.
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (!this.m_bStoredHistoryXMLDBLock)))
                    {
                        //格納ヒストリーファイル取得
                        icrc = this.m_cHistoryMgr.ReadStoredXMLDB();
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                            }
                            return icrc;
                        }
                        //排他処理開始(XMLDBオープンの場合のみ)
                        if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                        {
                            // From here on, semi-automatic calls skip both the open and the read
                            // of the stored history store until a full or manual call commits it
                            // and clears the flag.
                            this.m_bStoredHistoryXMLDBLock = true;
                        }
                    }

                    if (OPERATIONMODE_MANUAL != iOperationMode)
                    {
                        //プロジェクトデータファイル差分有り確認
                        if (LocalCheckRenewProjectdata(iProjectdataID, ucDataBody, iWriteMode, ref szMD5Val, ref cOldHistoryRow))
                        {
                        }
                        else
                        {
                            //プロジェクトデータ名取得
                            string sOldprojectdataname = string.Empty;
                            // Reading the name from the old row may throw, for instance when the
                            // typed column holds no value. The name then counts as empty, which
                            // forces a new stored history entry.
                            try
                            {
                                sOldprojectdataname = cOldHistoryRow.szProjectdataName;
                            }
                            catch
                            {
                                sOldprojectdataname = string.Empty;
                            }

                            // Example: the body's MD5 matches the latest stored history and that
                            // entry has the same project data name. No stored history or stored
                            // data is written, the stored dup file is closed (except in
                            // semi-automatic) and control jumps to the latest-history update. If
                            // only the name changed, a new stored entry is still made even though
                            // the content is identical.
                            if ((string.Empty != sOldprojectdataname) && (szProjectdataName == cOldHistoryRow.szProjectdataName))
                            {
                                //格納ヒストリーは更新せず、最新ヒストリーの更新へ進む
                                if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
                                {
                                    this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                                }
                                // After this jump iWriteMode is still WRITEMODE_STORED and
                                // cPrevHistoryRow is still null. In the NEW case the MD5
                                // early-return is therefore bypassed, and each field copy from
                                // cPrevHistoryRow throws and falls back to the current comment,
                                // the current time, the body length, the new MD5 and the current
                                // name.
                                goto case WRITEMODE_NEW;
                            }
                        }

                        //格納ヒストリー登録
                        icrc = this.m_cHistoryMgr.CreateStoredHistory(iProjectdataID, szComment, szMD5Val, ref iStoredHistoryID);
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                            }
                            return icrc;
                        }

                        //格納ヒストリー情報設定
                        try
                        {
                            cStoredPrevHisRow = new DSHISTORY().D_History.NewD_HistoryRow();
                        }
                        catch
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                            }
                            return ECMessageCodeDatabase.THE_FAILURE_IN_THE_GENERATION_OF_THE_METHOD;

                        }
                        // ucDataBody must not be null, because its Length is read here outside any
                        // try.
                        cStoredPrevHisRow.iFileSize = ucDataBody.Length;

                        icrc = this.m_cHistoryMgr.SetStoredHistoryInfo(
                            iStoredHistoryID,
                            cStoredPrevHisRow);
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                            }
                            return icrc;
                        }
                    }

                    //格納ヒストリー更新をコミット
                    if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
                    {
                        // Full-automatic and manual calls commit here. The dup file is closed and
                        // the lock flag cleared before the write status is checked, so a failed
                        // WriteStoredXMLDB still releases the store. Semi-automatic skips this
                        // block, leaving the store open and uncommitted.
                        icrc = this.m_cHistoryMgr.WriteStoredXMLDB();
                        //格納ヒストリーDB=XMLを閉じる
                        this.m_cDupSupport.CloseDupFile(sProjectFullPath, "storedhistory.xmldup");//格納ヒストリー
                        this.m_bStoredHistoryXMLDBLock = false;
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            return icrc;
                        }
                    }


                    //格納データベースファイルを書込み用に開く
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                        && (false == this.m_bStoredHdbLock)))
                    {

                        // The stored hdb is opened and decompressed with LOCALDECOMPRESS_MODE_NEW
                        // before data is written into it. Semi-automatic then sets
                        // m_bStoredHdbLock so later semi calls skip both the open and the
                        // decompression.
                        if (this.m_cDupSupport.IsOpenDupFile(sProjectFullPath, "_storedhdb.hdbdup"))
                        {
                            return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                        }

                        if (false == this.m_cDupSupport.OpenDupFile(sProjectFullPath, "_storedhdb.hdbdup"))
                        {
                            return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                        }

                        //格納データベースファイル解凍
                        icrc = this.LocalDecompressStoredHdb(LOCALDECOMPRESS_MODE_NEW);
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "_storedhdb.hdbdup");//オフラインデータベース
                            }
                            return icrc;
                        }

                        if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                        {
                            this.m_bStoredHdbLock = true;
                        }
                    }

                    if (OPERATIONMODE_MANUAL != iOperationMode)
                    {
                        //プロジェクトデータ格納
                        if (bSS == true)
                        {
                            icrc = this.m_cProjectdataMgr.WriteStoredProjectdataRealFile(iStoredHistoryID, ucDataBody);
                        }
                        else
                        {
                            //プロジェクトフルパス取得
                            this.m_cProjectMgr.GetProjectFullPath(ref sProjectFullPath);

                            icrc = cDirSupport.WriteFile(sProjectFullPath, szProjectdataName, ucDataBody);
                        }

                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "_storedhdb.hdbdup");//オフラインデータベース
                            }
                            return icrc;
                        }
                    }

                    //格納データベースファイルを書き込み終了
                    if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
                    {
                        string tempdir = string.Empty;
                        // Compression runs only when the project has a temp directory. When it
                        // does not, icrc keeps the last status, which must already be NO_ERROR for
                        // control to reach this point. The dup file is closed and the flag cleared
                        // whether or not compression succeeded.
                        this.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref tempdir);
                        if (string.Empty != tempdir)
                        {
                            //格納データベースファイル圧縮
                            icrc = this.LocalCompressStoredHdb();
                        }
                        //格納データベースファイルを書き込み終了
                        this.m_cDupSupport.CloseDupFile(sProjectFullPath, "_storedhdb.hdbdup");
                        this.m_bStoredHdbLock = false;
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            return icrc;
                        }
                    }

                    //格納ヒストリー情報取得
                    if (OPERATIONMODE_MANUAL != iOperationMode)
                    {
                        // The stored entry just written is read back into cPrevHistoryRow so that
                        // the NEW case can copy its fields into the latest history. In manual mode
                        // it stays null.
                        icrc = this.m_cHistoryMgr.GetStoredHistoryInfo(iStoredHistoryID, ref cPrevHistoryRow);
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            return icrc;
                        }
                    }

                    goto case WRITEMODE_NEW;


                // Reached either directly for WRITEMODE_NEW or by goto from the stored branch;
                // iWriteMode still tells the two apart below.
                case WRITEMODE_NEW:


                    //該当プロジェクトデータの最新ヒストリー追加

                    //ヒストリーDB=XMLを開く
                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                        && (!this.m_bHistoryXMLDBLock)))
                    {

                        // Same dup-file guard as for the stored history: an already open
                        // history.xmldup is reported as already open.
                        if (this.m_cDupSupport.IsOpenDupFile(sProjectFullPath, "history.xmldup"))
                        {
                            return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                        }

                        if (false == this.m_cDupSupport.OpenDupFile(sProjectFullPath, "history.xmldup"))
                        {
                            return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                        }
                    }

                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode) || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (!this.m_bHistoryXMLDBLock)))
                    {
                        //ヒストリーファイル取得
                        icrc = this.m_cHistoryMgr.ReadXMLDB();
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                            }
                            return icrc;
                        }
                        //排他処理開始(XMLDBオープンの場合のみ)
                        if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                        {
                            // Semi-automatic keeps history.xml open and loaded from here on. Later
                            // semi calls skip the open and the read, and the manual-mode guard at
                            // the top of this method then lets manual calls through.
                            this.m_bHistoryXMLDBLock = true;
                        }
                    }

                    // Only a plain NEW write can end early. If the body's MD5 equals the latest
                    // history's MD5, nothing is written and NO_ERROR is returned, with the dup
                    // file closed only in full-automatic. A semi-automatic call keeps its open
                    // store and its lock.
                    if (WRITEMODE_NEW == iWriteMode)
                    {
                        if (OPERATIONMODE_MANUAL != iOperationMode)
                        {
                            //プロジェクトデータファイル差分有り確認
                            if (LocalCheckRenewProjectdata(iProjectdataID, ucDataBody, iWriteMode, ref szMD5Val, ref cOldHistoryRow))
                            {
                            }
                            else
                            {
                                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                {
                                    this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                }
                                return ECMessageCodeDatabase.NO_ERROR;
                            }
                        }
                    }


                    //最新ヒストリーが存在しない場合新規に作成
                    //最新ヒストリーを更新
                    if ((OPERATIONMODE_MANUAL != iOperationMode))
                    {
                        icrc = m_cHistoryMgr.GetLatestHistoryInfo(iProjectdataID, ref cHistoryRow);
                        // When no latest history exists, one is created and read back, and
                        // szOldMD5Val stays empty so the body is always written below. Any other
                        // lookup error ends the call.
                        if (icrc == ECMessageCodeDatabase.THE_REQUESTED_HISTORY_DATA_DOES_NOT_EXIST)//ヒストリーID存在しない
                        {
                            //ヒストリー登録
                            icrc = this.m_cHistoryMgr.CreateHistory(
                                iProjectdataID, szComment, szMD5Val, ref iHistoryID);
                            if (icrc != ECMessageCodeDatabase.NO_ERROR)
                            {
                                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                {
                                    this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                }
                                return icrc;
                            }

                            icrc = this.m_cHistoryMgr.GetHistoryInfo(iHistoryID, ref cHistoryRow);
                            if (icrc != ECMessageCodeDatabase.NO_ERROR)
                            {
                                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                {
                                    this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                }
                                return icrc;
                            }
                        }
                        else
                        {
                            if (icrc != ECMessageCodeDatabase.NO_ERROR)
                            {
                                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                {
                                    this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                }
                                return icrc;
                            }

                            // An existing latest history is updated in place under its own ID. Its
                            // previous MD5 is kept to decide whether the body file has to be
                            // rewritten.
                            iHistoryID = cHistoryRow.iID;
                            try
                            {
                                szOldMD5Val = cHistoryRow.szMD5val;
                            }
                            catch
                            {
                                szOldMD5Val = string.Empty;
                            }

                        }

                        // STORED copies each field from the stored entry just written, so the two
                        // records agree. Each copy has its own try, so one missing or unreadable
                        // field falls back to the call's own value without affecting the others.
                        // NEW takes every value from the current call.
                        switch (iWriteMode)
                        {
                            case WRITEMODE_STORED:
                                try
                                {
                                    // If cPrevHistoryRow is null (the stored update was skipped),
                                    // this and every following copy throws, and the fallback from
                                    // the current call is used instead.
                                    cHistoryRow.szComment = cPrevHistoryRow.szComment;
                                }
                                catch
                                {
                                    cHistoryRow.szComment = szComment;
                                }

                                try
                                {
                                    cHistoryRow.dtUpdateDate = cPrevHistoryRow.dtUpdateDate;
                                }
                                catch
                                {
                                    cHistoryRow.dtUpdateDate = System.DateTime.Now;
                                }

                                try
                                {
                                    cHistoryRow.dtFileTimeStamp = cPrevHistoryRow.dtFileTimeStamp;
                                }
                                catch
                                {
                                    cHistoryRow.dtFileTimeStamp = System.DateTime.Now;
                                }

                                try
                                {
                                    cHistoryRow.dtFileUpdateDate = cPrevHistoryRow.dtFileUpdateDate;
                                }
                                catch
                                {
                                    cHistoryRow.dtFileUpdateDate = System.DateTime.Now;
                                }

                                try
                                {
                                    cHistoryRow.iFileSize = cPrevHistoryRow.iFileSize;
                                }
                                catch
                                {
                                    cHistoryRow.iFileSize = ucDataBody.Length;
                                }

                                try
                                {
                                    cHistoryRow.szMD5val = cPrevHistoryRow.szMD5val;
                                }
                                catch
                                {
                                    cHistoryRow.szMD5val = szMD5Val;
                                }

                                try
                                {
                                    cHistoryRow.szProjectdataName = cPrevHistoryRow.szProjectdataName;
                                }
                                catch
                                {
                                    cHistoryRow.szProjectdataName = szProjectdataName;
                                }

                                break;

                            case WRITEMODE_NEW:


                                // dtFileTimeStamp is not set in this branch, so it keeps whatever
                                // the row already held.
                                cHistoryRow.szComment = szComment;
                                cHistoryRow.dtUpdateDate = System.DateTime.Now;
                                cHistoryRow.dtFileUpdateDate = System.DateTime.Now;
                                cHistoryRow.iFileSize = ucDataBody.Length;
                                cHistoryRow.szMD5val = szMD5Val;
                                cHistoryRow.szProjectdataName = szProjectdataName;
                                break;

                            default:
                                return ECMessageCodeDatabase.SPECIFIED_PARAMETER_INVALID;

                        }


                        // The filled row is written back under iHistoryID, either the newly
                        // created ID or the existing latest one.
                        icrc = this.m_cHistoryMgr.SetHistoryInfo(
                            iHistoryID,
                            cHistoryRow);
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                            {
                                this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                            }
                            return icrc;
                        }
                    }

                    //プロジェクトデータ格納
                    if ((OPERATIONMODE_MANUAL != iOperationMode))
                    {
                        // The body is written only when its content differs. Old MD5 empty (new
                        // history or unreadable field): written. Old "A", new "B": written. Both
                        // "A": skipped, although the history row above has already been updated.
                        if (string.Empty == szOldMD5Val || (string.Empty != szOldMD5Val && szOldMD5Val != szMD5Val))
                        {
                            if (bSS == true)
                            {
                                // With bSS true, the body is keyed by the latest history ID rather
                                // than by the stored history ID used in the stored branch.
                                icrc = this.m_cProjectdataMgr.WriteProjectdataRealFile(iHistoryID, ucDataBody);
                                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                                {
                                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                    {
                                        this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                    }
                                    return icrc;
                                }
                            }
                            else
                            {
                                //プロジェクトフルパス取得
                                this.m_cProjectMgr.GetProjectFullPath(ref sProjectFullPath);

                                icrc = cDirSupport.WriteFile(sProjectFullPath, szProjectdataName, ucDataBody);
                                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                                {
                                    if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode))
                                    {
                                        this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                                    }
                                    return icrc;
                                }
                            }
                        }

                    }

                    // Full and manual calls write history.xml, close history.xmldup and clear
                    // m_bHistoryXMLDBLock, again releasing the store before the status is checked.
                    // Semi-automatic leaves all of this to a later call.
                    if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
                    {
                        icrc = this.m_cHistoryMgr.WriteXMLDB();
                        this.m_cDupSupport.CloseDupFile(sProjectFullPath, "history.xmldup");//オフラインデータベース
                        this.m_bHistoryXMLDBLock = false;
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            return icrc;
                        }
                    }

                    // Both write modes reach the final NO_ERROR only through this break.
                    break;

                default:
                    return ECMessageCodeDatabase.SPECIFIED_PARAMETER_INVALID;
            }

            return ECMessageCodeDatabase.NO_ERROR;
        }

        /// <summary>
        /// Answers whether the body differs from the latest recorded version. It computes
        /// szProjectdataMD5Val first, then reads the latest stored history (STORED) or the latest
        /// history (NEW). A failed hash, a failed lookup, an unknown mode, a missing row or an
        /// unreadable MD5 all return true, so any doubt leads to a write. rowHistory is replaced
        /// only when a row was found; otherwise the caller's value is left as it was.
        /// </summary>
        private bool LocalCheckRenewProjectdata(
            int iProjectdataID,
            byte[] ucData,
            int iWriteMode,
            ref string szProjectdataMD5Val,
            ref DSHISTORY.D_HistoryRow rowHistory)
        {//--------------------------------------------------->>

            int icrc = 0;

            DSHISTORY.D_HistoryRow cOldHistoryRow = null;//最新ヒストリー
            string szOldMD5Val = string.Empty;

            // Callers use szProjectdataMD5Val afterwards, whatever this method returns, to fill
            // the MD5 field of the history rows they create or update.
            icrc = this.m_cProjectdataMgr.GetMD5Val(ucData, ref szProjectdataMD5Val); //プロジェクトデータMD5値取得
            if (icrc != ECMessageCodeDatabase.NO_ERROR)
            {
                return true;
            }


            if (iWriteMode == WRITEMODE_STORED)
            {
                icrc = this.m_cHistoryMgr.GetStoredLatestHistoryInfo( //格納ヒストリー情報取得(最新の方)
                    iProjectdataID,
                    ref cOldHistoryRow);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return true;
                }

            }
            else if (WRITEMODE_NEW == iWriteMode)
            {
                //ヒストリー情報取得
                icrc = this.m_cHistoryMgr.GetLatestHistoryInfo( //ヒストリー情報取得(最新の方)
                    iProjectdataID,
                    ref cOldHistoryRow);

                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // The caller reads the name from this row when the result is false. A false result
            // requires a non-empty old MD5, which in turn requires a row, so the row is set in
            // that case.
            if (null != cOldHistoryRow)
            {
                rowHistory = cOldHistoryRow;
            }

            // When no row came back, cOldHistoryRow is null and the resulting exception lands in
            // the catch, leaving the old MD5 empty and the result true.
            try
            {
                szOldMD5Val = cOldHistoryRow.szMD5val;
            }
            catch
            {
                szOldMD5Val = string.Empty;
            }


            // Example: old "A" and new "A" returns false; old "A" and new "B" returns true; an
            // empty old or new value returns true even if the other is empty too.
            if (string.Empty != szOldMD5Val && string.Empty != szProjectdataMD5Val && szOldMD5Val == szProjectdataMD5Val)
            {
                return false;//同じだからデータベースは更新しない
            }
            else
            {
                return true;
            }
        }
        //>>--------------------------------------------------∠【プロジェクトデータ書き込み】




        //プロジェクトデータチェックアウト
        public int CheckoutProjectdata(
            int iOperationMode,
            bool bCheckout,
            int iProjectdataID,
            int iCheckoutMode,
            ref uint uiDataSize,
            ref byte[] cDatabody)
        {//--------------------------------------------------->>

            int icrc = 0;

            //チェックアウトXML権限チェック

            string sProjectfullpath = string.Empty;
            // checkout.xml must be neither read-only nor blocked for Create/Write access. Both
            // probes run in every operation mode, before the security key check and before any
            // check-out is taken.
            string sCheckoutFullFileName = string.Empty;
            this.m_cProjectMgr.GetProjectFullPath(ref sProjectfullpath);
            sCheckoutFullFileName = Path.Combine(sProjectfullpath, "checkout.xml");

            ECDirectorySupport cDirSupport;
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECMessageCodeDatabase.THE_FAILURE_IN_THE_GENERATION_OF_THE_METHOD;
            }
            if (true == cDirSupport.IsFileAttributeReadOnly(sCheckoutFullFileName))
            {
                return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
            }

            System.IO.FileAttributes cFileAttrpack = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(
                sCheckoutFullFileName,
                System.IO.FileMode.Create,
                FileAccess.Write,
                ref cFileAttrpack))
            {
                return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
            }


            //エントリセキュリティキー（※ユーザセキュリティ認証が確立されている必要がある）
            if (this.m_cUserMgr.IsEntrySecurityKey())
            {
                if (this.m_cProjectMgr.IsSecurityKeyAuthentication() == false)
                {
                    return ECMessageCodeDatabase.THIS_OPERATION_IS_NOT_AVAILABLE_BECAUSE_THE_ENTERED_SECURITY_KEY_DOES_NOT_MATCH_THE_BASE_SECURITY_KEY;
                }
            }

            //指定データベース排他取得を行いチェックアウトする
            if (bCheckout == true)
            {
                // With bCheckout false the data is only read, the check-out state is left
                // unchanged, and no rollback is needed if a later step fails.
                icrc = this.LocalCheckoutProjectdata(iOperationMode, iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            // Because the check-out is taken before reading, every failure below calls
            // CheckoutCancel (only when this call took the check-out), discards the cancel's own
            // status and returns the original error.
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //CheckoutMode：プロジェクトデータ取得設定モード
                if (CHECKOUTMODE_NORMAR == iCheckoutMode)
                {
                    // CHECKOUTMODE_NORMAR fills uiDataSize and cDatabody through ReadProjectdata.
                    // The other recognised mode reads no data at all; it only checks read
                    // permission and leaves the ref outputs as they were passed in.
                    icrc = this.ReadProjectdata(
                        iProjectdataID,
                        ref uiDataSize,
                        ref cDatabody);
                    if (icrc != ECMessageCodeDatabase.NO_ERROR)
                    {
                        //■■失敗（戻り値破棄する：破棄の要求大事）■■

                        if (bCheckout)
                        {
                            CheckoutCancel(iOperationMode, iProjectdataID);
                        }

                        return icrc;
                    }
                }
                else if (CHECKOUTMODE_PERFORCE == iCheckoutMode)
                {
                    //※ユーザセキュリティ認証が確立されている必要がある
                    if (this.m_cProjectMgr.IsUserManagedMode())
                    {
                        // In user-managed mode, level 0 is refused and any other level must grant
                        // PERMISSIONKIND_DATAREAD. Outside user-managed mode no permission check
                        // is made.
                        int iusersecuritylevel = 0;
                        this.m_cUserMgr.GetCurrentUserSecuritylevel(ref iusersecuritylevel);
                        if (iusersecuritylevel == 0)
                        {
                            //■■失敗（戻り値破棄する：破棄の要求大事）■■

                            if (bCheckout)
                            {
                                CheckoutCancel(iOperationMode, iProjectdataID);
                            }

                            return ECMessageCodeDatabase.THIS_PROCESSING_CANNOT_BE_PERFORMED_BECAUSE_THE_CURRENT_USER_SECURITY_LEVEL_IS_THE_LOWER_RIGHT;
                        }

                        //プロジェクトデータファイルプロテクション取得
                        icrc = this.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
                        if (icrc != ECMessageCodeDatabase.NO_ERROR)
                        {
                            //■■失敗（戻り値破棄する：破棄の要求大事）■■

                            if (bCheckout)
                            {
                                CheckoutCancel(iOperationMode, iProjectdataID);
                            }

                            return icrc;
                        }

                        //プロジェクトデータファイルプロテクションチェック
                        if (false == this.m_cProjectdataMgr.CheckProjectdataPermission(
                            iusersecuritylevel, iProjectdataID, ECDefine.PERMISSIONKIND_DATAREAD))
                        {//--------------->>
                            //■■失敗（戻り値破棄する：破棄の要求大事）■■

                            if (bCheckout)
                            {
                                CheckoutCancel(iOperationMode, iProjectdataID);
                            }

                            // This failure returns a code from ECErrorDefine rather than from
                            // ECMessageCodeDatabase.
                            return ECErrorDefine.ESDB2_DATAREADNOTPERMIT_ERR;
                        }
                    }
                }
            }


            // Manual mode and any unrecognised iCheckoutMode return success without reading any
            // data.
            return ECMessageCodeDatabase.NO_ERROR;
        }


        //【指定プロジェクトデータチェックアウト取得】
        protected int LocalCheckoutProjectdata(int iOperationMode, int iProjectdataID)
        {//--------------------------------------------------->>

            // Records a check-out of one project data entry in the checkout store, using the same
            // per-mode open, read and commit pattern as the write path.
            int icrc = 0;

            string sProjectfullpath = string.Empty;

            //プロジェクトファイルがオープンされているかチェック
            if (this.m_cProjectMgr.IsOpen() == false)
            {
                return ECMessageCodeDatabase.THE_PROJECT_FILE_IS_NOT_OPEN;
            }

            // As in WriteProjectdata, manual mode without a semi-automatic hold on the checkout
            // store does nothing and reports success.
            if ((OPERATIONMODE_MANUAL == iOperationMode)//プロジェクトオープン時しか排他処理しないように修正
                && (false == this.m_bCheckoutXMLDBLock))
            {
                //プロジェクトデータファイルチェックアウトデータベース排他取得
                //既にチェックアウトデータベースがオープンされてないとエラー(オフラインファイル編集クラスから呼ばれる場合)
                return ECMessageCodeDatabase.NO_ERROR;
            }


            //プロジェクトデータファイル情報取得(PATH,PROTECTMODEを取り出すため、戻りは本関数で利用しない)     ※競合してもダミー
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // The row is read only for validation. The data must be stored
                // (bStructuredStorage) and must not be scrapped. Here an empty scrap filter is
                // passed and scrapped rows are refused by the bScrapFlag test.
                icrc = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }

                DSPROJECTDATA.D_ProjectdataRow cProjectdataRow = null;
                icrc = this.m_cProjectdataMgr.GetProjectdataInfo(
                    iProjectdataID, "", ref cProjectdataRow);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }

                if (false == cProjectdataRow.bStructuredStorage)
                {
                    return ECMessageCodeDatabase.THIS_PROCESSING_CANNOT_BE_PERFORMED_BECAUSE_DATA_IS_NOT_STORED;
                }

                if (cProjectdataRow.bScrapFlag)
                {//以下の関数ではスクラップ化を行わないようにガードする（最終セキュリティ）
                    return ECMessageCodeDatabase.THIS_PROCESSING_CANNOT_BE_PERFORMED_BECAUSE_IT_IS_DESTROYED;
                }
            }


            //プロジェクトフルパス取得
            this.m_cProjectMgr.GetProjectFullPath(ref sProjectfullpath);

            //プロジェクトデータファイルチェックアウトデータベース排他取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                // The checkout store is opened only when this call does not already hold it
                // through m_bCheckoutXMLDBLock.
                if (this.m_cDupSupport.IsOpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                }

                if (false == this.m_cDupSupport.OpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                }
            }

            //プロジェクトデータファイルチェックアウト取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                icrc = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }

                    return icrc;
                }

                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    // Semi-automatic keeps the checkout store open and loaded; later semi calls to
                    // the check-out, check-in or cancel helpers then skip their own open and read.
                    this.m_bCheckoutXMLDBLock = true;
                }
            }

            //プロジェクトデータファイルチェックアウト自己チェック（自分自身がチェックアウトしていたらエラーに上げる．ただしエクストラモードのときは許可する）
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // The method proceeds only when the self-check ends as THE_DATA_IS_CHECKED_IN. In
                // extra mode, a NO_ERROR result is turned into that code after
                // DeleteCheckoutByForce removes the existing entry, so the data is marked again
                // below. Without extra mode, NO_ERROR and THE_DATA_IS_ALREADY_CHECKED both become
                // PLEASE_MAKE_YOURSELF_CHECK_OUT; other codes are returned as they are.
                icrc = this.m_cProjectdataMgr.CheckProjectdataCheckoutSelf(iProjectdataID);
                if (this.m_cProjectdataMgr.GetCheckoutExtraMode()
                    && icrc == ECMessageCodeDatabase.NO_ERROR)
                {
                    //エクストラモード
                    this.m_cProjectdataMgr.DeleteCheckoutByForce(iProjectdataID);

                    icrc = ECMessageCodeDatabase.THE_DATA_IS_CHECKED_IN; //チェックイン状態
                }

                if (ECMessageCodeDatabase.THE_DATA_IS_CHECKED_IN != icrc)
                {
                    if (icrc == ECMessageCodeDatabase.NO_ERROR
                        || icrc == ECMessageCodeDatabase.THE_DATA_IS_ALREADY_CHECKED)
                    {
                        //自分自身のチェックアウトセルフならば、すでにチェックアウト中
                        icrc = ECMessageCodeDatabase.PLEASE_MAKE_YOURSELF_CHECK_OUT;
                    }

                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }

                    return icrc;
                }
            }

            //プロジェクトデータファイルチェックアウトマーク設定                    //★エクストラモードの対応
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // The new check-out is recorded through the project-data manager. In
                // semi-automatic it stays uncommitted until a later full or manual call writes the
                // store.
                icrc = this.m_cProjectdataMgr.CheckoutProjectdata(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }
            }


            //プロジェクトデータファイルチェックアウト更新をコミット
            if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
            {
                // The dup file is closed and the flag cleared before the commit status is checked,
                // so a failed write still releases checkout.xmldup.
                icrc = this.m_cProjectdataMgr.WriteProjectdataCheckoutXMLDB();
                //プロジェクトデータファイルチェックアウトデータベースを閉じる
                this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                this.m_bCheckoutXMLDBLock = false;
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            return ECMessageCodeDatabase.NO_ERROR;
        }
        //>>--------------------------------------------------∠【プロジェクトデータチェックアウト】

        //<<--------------------------------------------------∠【プロジェクトデータチェックイン】

        //====================================================
        //【プロジェクトデータチェックイン】
        //----------------------------------------------------
        public int CheckinProjectdata(
            int iOperationMode,
            int iProjectdataID,
            string szComment,
            bool bKeepCheckout,
            byte[] ucDataBody,
            int iWriteMode)
        {//--------------------------------------------------->>

            int icrc = 0;
            string sProjectFullPath = string.Empty;
            int iInvestigation = 0;
            // When the current-user registry key holds a non-zero Investigation value, the raw
            // body is first saved as _Log_Investigation_ in the project folder. A missing key
            // leaves iInvestigation at 0.
            Microsoft.Win32.RegistryKey cKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\MELVIRIX");
            if (cKey != null)
            {
                iInvestigation = (int)cKey.GetValue("Investigation", 0);
                cKey.Close();
            }

            if (iInvestigation != 0)
            {
                string localfullpath = string.Empty;
                string localfilename = string.Empty;
                // Any exception from this diagnostic save is swallowed, so it never stops the
                // check-in.
                try
                {
                    ECDirectorySupport cDirSupport = new ECDirectorySupport();
                    this.m_cProjectMgr.GetProjectFullPath(ref localfullpath);
                    localfilename = "_Log_Investigation_";
                    cDirSupport.WriteFile(localfullpath, localfilename, ucDataBody);
                }
                catch
                {

                }
            }

            if (this.m_cProjectMgr.IsOpen())
            {
                // Before anything is written, every file that the write and the check-in will
                // touch is probed for Create/Write access. A failure returns without any store
                // having been opened or changed. If the project is not open the probes are skipped
                // and WriteProjectdata reports the error.
                if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    || ((OPERATIONMODE_SEMIATUOMATIC == iOperationMode) && (false == this.m_bHistoryXMLDBLock)
                    || OPERATIONMODE_MANUAL == iOperationMode))
                {

                    ECDirectorySupport cDirSupport;
                    try
                    {
                        cDirSupport = new ECDirectorySupport();
                    }
                    catch
                    {
                        return ECMessageCodeDatabase.THE_FAILURE_IN_THE_GENERATION_OF_THE_METHOD;
                    }

                    //プロジェクトフルパス取得
                    this.m_cProjectMgr.GetProjectFullPath(ref sProjectFullPath);

                    System.IO.FileAttributes cFileAttrpack = 0;
                    if (false == cDirSupport.CheckFileAttributeOpenEnable(
                        System.IO.Path.Combine(sProjectFullPath, "history.xml"),
                        System.IO.FileMode.Create,
                        FileAccess.Write,
                        ref cFileAttrpack))
                    {
                        return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                    }

                    // _hdb is probed only if it exists, so a project without one passes this step;
                    // _storedhdb below is treated the same way.
                    if (cDirSupport.CheckFileExist(sProjectFullPath, "_hdb"))
                    {
                        System.IO.FileAttributes cFileAttrhdb = 0;
                        if (false == cDirSupport.CheckFileAttributeOpenEnable(
                            System.IO.Path.Combine(sProjectFullPath, "_hdb"),
                            System.IO.FileMode.Create,
                            FileAccess.Write,
                            ref cFileAttrhdb))
                        {
                            return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                        }
                    }

                    // The stored-history files are probed only for stored writes, since only those
                    // touch them.
                    if (iWriteMode == WRITEMODE_STORED)
                    {
                        System.IO.FileAttributes cFileAttrstoredpack = 0;
                        if (false == cDirSupport.CheckFileAttributeOpenEnable(
                            System.IO.Path.Combine(sProjectFullPath, "storedhistory.xml"),
                            System.IO.FileMode.Create,
                            FileAccess.Write,
                            ref cFileAttrstoredpack))
                        {
                            return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                        }

                        if (cDirSupport.CheckFileExist(sProjectFullPath, "_storedhdb"))
                        {
                            System.IO.FileAttributes cFileAttrstoredhdb = 0;
                            if (false == cDirSupport.CheckFileAttributeOpenEnable(
                                System.IO.Path.Combine(sProjectFullPath, "_storedhdb"),
                                System.IO.FileMode.Create,
                                FileAccess.Write,
                                ref cFileAttrstoredhdb))
                            {
                                return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                            }
                        }
                    }

                    System.IO.FileAttributes cFileAttrcheckoutpack = 0;
                    if (false == cDirSupport.CheckFileAttributeOpenEnable(
                        System.IO.Path.Combine(sProjectFullPath, "checkout.xml"),
                        System.IO.FileMode.Create,
                        FileAccess.Write,
                        ref cFileAttrcheckoutpack))
                    {
                        return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
                    }
                }
            }

            // The data and histories are written first. The checkout entry is removed only after
            // that succeeds, so a failed write leaves the data checked out.
            icrc = this.WriteProjectdata(
                    iOperationMode,
                    iProjectdataID,
                    ucDataBody,
                    szComment,
                    iWriteMode);
            // On failure outside semi-automatic, all dup files in the project folder are closed
            // and all four lock flags cleared, releasing whatever the failed write left open.
            // Semi-automatic keeps its state for the caller.
            if (icrc != ECMessageCodeDatabase.NO_ERROR)
            {
                //■■失敗（戻り値破棄する：破棄の要求大事）■■
                if (OPERATIONMODE_SEMIATUOMATIC != iOperationMode)
                {
                    //プロジェクトフルパス取得
                    this.m_cProjectMgr.GetProjectFullPath(ref sProjectFullPath);
                    if (string.Empty != sProjectFullPath)
                    {
                        this.m_cDupSupport.CloseAllDupFile(sProjectFullPath);
                    }
                    this.m_bHistoryXMLDBLock = false;
                    this.m_bStoredHistoryXMLDBLock = false;
                    this.m_bStoredHdbLock = false;
                    this.m_bCheckoutXMLDBLock = false;
                }

                return icrc;
            }


            //チェックイン情報書き込みを行う
            icrc = this.LocalCheckinProjectdata(
                iOperationMode,
                iProjectdataID,
                szComment);
            // If removing the checkout entry fails, the data and histories written above stay as
            // they are.
            if (icrc != ECMessageCodeDatabase.NO_ERROR)
            {
                return icrc;
            }


            //チェックアウトしたままにする場合は再度チェックアウトデータベース更新を行う
            if (bKeepCheckout)
            {

                // With bKeepCheckout, the check-out just removed is taken again through the normal
                // check-out path. It therefore goes through the same stored and not-scrapped
                // validation, and can fail after the check-in has already been committed.
                icrc = this.LocalCheckoutProjectdata(
                    iOperationMode,
                    iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }

                //Memo　ヒストリーを取り出すと自分のチェックアウト権を失う。
                //ヒストリーを大量に作るとチェックアウト権が外れる問題要注意（チェックアウト権が外れた場合は再度チェックアウト作業が走る）
            }

            return ECMessageCodeDatabase.NO_ERROR;
        }

        //プロジェクトデータチェックイン情報書き込み
        protected int LocalCheckinProjectdata(
            int iOperationMode,
            int iProjectdataID,
            string szCommnet)
        {//--------------------------------------------------->>

            // Removes the checkout entry for one project data ID. The self-check must return
            // NO_ERROR; otherwise its code is returned and the store is left unchanged.
            int icrc = 0;
            string sProjectfullpath = string.Empty;

            //プロジェクトファイルがオープンされているかチェック
            if (this.m_cProjectMgr.IsOpen() == false)
            {
                return ECMessageCodeDatabase.THE_PROJECT_FILE_IS_NOT_OPEN;
            }

            // Manual mode without a semi-automatic hold on the checkout store returns success
            // without doing anything.
            if ((OPERATIONMODE_MANUAL == iOperationMode)//プロジェクトオープン時しか排他処理しないように修正
                && (false == this.m_bCheckoutXMLDBLock))
            {
                //プロジェクトデータファイルチェックアウトデータベース排他取得
                //既にチェックアウトデータベースがオープンされてないとエラー(オフラインファイル編集クラスから呼ばれる場合)
                return ECMessageCodeDatabase.NO_ERROR;
            }

            //プロジェクトフルパス取得
            this.m_cProjectMgr.GetProjectFullPath(ref sProjectfullpath);

            ECDirectorySupport cDirSupport;
            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECMessageCodeDatabase.THE_FAILURE_IN_THE_GENERATION_OF_THE_METHOD;
            }
            // checkout.xml is probed for Create/Write access again here, because this method can
            // also be reached without passing through the probes in CheckinProjectdata.
            System.IO.FileAttributes cFileAttrpack = 0;
            if (false == cDirSupport.CheckFileAttributeOpenEnable(
                System.IO.Path.Combine(sProjectfullpath, "checkout.xml"),
                System.IO.FileMode.Create,
                FileAccess.Write,
                ref cFileAttrpack))
            {
                return ECMessageCodeDatabase.THE_FILE_IS_READ_ONLY_OR_IS_BEING_USED_BY_ANOTHER_PROGRAM;
            }


            //プロジェクトデータファイルチェックアウトデータベース排他取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                if (this.m_cDupSupport.IsOpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                }

                if (false == this.m_cDupSupport.OpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                }
            }

            //プロジェクトデータファイルチェックアウト取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                // The read happens only when this call opened the store; on failure only
                // full-automatic closes the dup file.
                icrc = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }

                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    this.m_bCheckoutXMLDBLock = true;
                }
            }

            //プロジェクトデータファイルチェックアウト自己チェック
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // Only a NO_ERROR self-check lets the entry be deleted; any other code is
                // returned, with the dup file closed only in full-automatic.
                icrc = this.m_cProjectdataMgr.CheckProjectdataCheckoutSelf(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }
            }


            //プロジェクトデータファイルチェックアウト削除
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // DeleteCheckout changes only the loaded checkout data; nothing reaches
                // checkout.xml until the commit below.
                icrc = this.m_cProjectdataMgr.DeleteCheckout(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }
            }


            //プロジェクトデータファイルチェックアウト更新をコミット
            if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
            {
                // Full and manual calls write and close the checkout store, clearing the flag
                // before the status check; semi-automatic leaves it open for a later call.
                icrc = this.m_cProjectdataMgr.WriteProjectdataCheckoutXMLDB();
                //プロジェクトデータファイルチェックアウトデータベースを閉じる
                this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                this.m_bCheckoutXMLDBLock = false;
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            return ECMessageCodeDatabase.NO_ERROR;
        }
        //>>--------------------------------------------------∠【プロジェクトデータチェックイン】

        //<<--------------------------------------------------∠【プロジェクトデータチェックアウトキャンセル】

        //====================================================
        //【プロジェクトデータチェックアウトキャンセル】
        //----------------------------------------------------
        public int CheckoutCancel(
            int iOperationMode,
            int iProjectdataID)
        {//--------------------------------------------------->>

            // Follows the same flow as LocalCheckinProjectdata, with two differences: a project
            // data lookup is made purely as validation, and a self-check result of
            // THE_DATA_IS_CHECKED_IN counts as success, so cancelling data that is not checked out
            // returns NO_ERROR without writing the store.
            int icrc = 0;
            string sProjectfullpath = string.Empty;

            //プロジェクトファイルがオープンされているかチェック
            if (this.m_cProjectMgr.IsOpen() == false)
            {
                return ECMessageCodeDatabase.THE_PROJECT_FILE_IS_NOT_OPEN;
            }

            // Manual mode without the checkout lock is a no-op reporting success, which also keeps
            // rollback calls from CheckoutProjectdata harmless in that case.
            if ((OPERATIONMODE_MANUAL == iOperationMode)//プロジェクトオープン時しか排他処理しないように修正
                && (false == this.m_bCheckoutXMLDBLock))
            {
                //プロジェクトデータファイルチェックアウトデータベース排他取得
                //既にチェックアウトデータベースがオープンされてないとエラー(オフラインファイル編集クラスから呼ばれる場合)
                return ECMessageCodeDatabase.NO_ERROR;
            }


            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //プロジェクトデータファイル情報取得
                icrc = this.m_cProjectdataMgr.ReadProjectdataXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }

                DSPROJECTDATA.D_ProjectdataRow cProjectdataRow = null;
                // The row itself is not used; any lookup error, for example one caused by the
                // SCRAP_FALSE filter, ends the cancel before the checkout store is opened.
                icrc = this.m_cProjectdataMgr.GetProjectdataInfo(
                    iProjectdataID,
                    ECDataSetSupport.SCRAP_FALSE,
                    ref cProjectdataRow);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            //プロジェクトフルパス取得
            this.m_cProjectMgr.GetProjectFullPath(ref sProjectfullpath);

            //プロジェクトデータファイルチェックアウトデータベース排他取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                if (this.m_cDupSupport.IsOpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.THE_DESIGNATED_FILE_IS_ALREADY_OPEN;
                }

                if (false == this.m_cDupSupport.OpenDupFile(sProjectfullpath, "checkout.xmldup"))
                {
                    return ECMessageCodeDatabase.FILE_COULD_NOT_OPEN_THE_FILE;
                }
            }

            //プロジェクトデータファイルチェックアウト取得
            if ((OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                || (((OPERATIONMODE_SEMIATUOMATIC == iOperationMode))
                    && (false == this.m_bCheckoutXMLDBLock)))
            {

                icrc = this.m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }

                if (OPERATIONMODE_SEMIATUOMATIC == iOperationMode)
                {
                    this.m_bCheckoutXMLDBLock = true;
                }
            }

            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                //プロジェクトデータファイルチェックアウト自己チェック
                icrc = this.m_cProjectdataMgr.CheckProjectdataCheckoutSelf(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    // Data already checked in has nothing to cancel, so the result becomes
                    // NO_ERROR, but the method still returns here without deleting an entry or
                    // committing the store.
                    if (ECMessageCodeDatabase.THE_DATA_IS_CHECKED_IN == icrc)
                    {
                        icrc = ECMessageCodeDatabase.NO_ERROR;
                    }

                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }
            }


            //プロジェクトデータファイルチェックアウト削除
            if (OPERATIONMODE_MANUAL != iOperationMode)
            {
                // DeleteCheckout runs only after a NO_ERROR self-check, mirroring
                // LocalCheckinProjectdata.
                icrc = this.m_cProjectdataMgr.DeleteCheckout(iProjectdataID);
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    if (OPERATIONMODE_FULLATUOMATIC == iOperationMode)
                    {
                        this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                    }
                    return icrc;
                }
            }


            //プロジェクトデータファイルチェックアウト更新をコミット
            if ((OPERATIONMODE_SEMIATUOMATIC != iOperationMode))
            {
                // As in the other helpers, the dup file is closed and the flag cleared before the
                // commit status is returned.
                icrc = this.m_cProjectdataMgr.WriteProjectdataCheckoutXMLDB();
                //プロジェクトデータファイルチェックアウトデータベースを閉じる
                this.m_cDupSupport.CloseDupFile(sProjectfullpath, "checkout.xmldup");//プロジェクトデータファイルチェックアウトデータベース
                this.m_bCheckoutXMLDBLock = false;
                if (icrc != ECMessageCodeDatabase.NO_ERROR)
                {
                    return icrc;
                }
            }


            return ECMessageCodeDatabase.NO_ERROR;
        }
        //>>--------------------------------------------------∠【プロジェクトデータチェックアウトキャンセル】
    }
}
