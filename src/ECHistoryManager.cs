/*
 * Keeps two in-memory history tables with the same DSHISTORY schema: the working history, saved as
 * history.xml, and the stored history, saved as storedhistory.xml, both under the project folder.
 * It creates, looks up, partially updates, deletes and renumbers rows in either table. Most
 * methods that change a table then call SetUpdatedDataSetFlag on that table's ECXMLDBSupport.
 * Saving takes two steps: Write*XMLDB writes through the support object and sets a pending flag,
 * and Flush*XMLDB runs the support's flush only while that flag is set. Work on other data goes
 * through the ECProjectDatabaseManager given to the constructor, and results are int status codes
 * where 0 means success.
 */
using System;
using System.IO;

namespace NorviLia
{
    /// <summary>
    /// 履歴情報を扱う機能（通常操作、取消操作）を実装するためのクラスです。
    /// </summary>
    public class ECHistoryManager
    {
        /// <summary>
        /// データセット内のテーブル「D_History」のカラム「iID」
        /// </summary>
        public const string HISTORYROW_ID = "iID";
        /// <summary>
        /// データセット内のテーブル「D_History」のカラム「iProjectdataID」
        /// </summary>
        public const string HISTORYROW_PROJECTDATAID = "iProjectdataID";
        /// <summary>
        /// データセット内のテーブル「D_History」のカラム「iEditor」
        /// </summary>
        public const string HISTORYROW_EDITOR = "iEditor";

        /// <summary>
        /// ソートに用いる文字列：作成日時、降順
        /// </summary>
        public const string SORT_CREATEHISTORYTIME_DESC = "dtFileTimeStamp DESC";
        public const string HISTORY_XML_DUP = ECDefine.XMLDBDUPNAME_PROJECTHISTORY;    // ロックファイル名
        public const string STOREDHISTORY_XML_DUP = ECDefine.XMLDBDUPNAME_SOTREDPROJECTHISTORY;

        /// <summary>
        /// Gives access to the sibling managers this class calls: project data (real files,
        /// renames), user (current editor, security data), label (label links) and project (open
        /// state, folder path).
        /// </summary>
        private ECProjectDatabaseManager m_cManager;

        /// <summary>
        ///  データセット：D_History
        /// </summary>
        private DSHISTORY m_dsHistory;
        /// <summary>
        /// Paired with m_dsHistory: reads, writes and flushes history.xml for it and is told
        /// through SetUpdatedDataSetFlag whenever the working table changes.
        /// </summary>
        private ECXMLDBSupport m_cHistoryXMLDBSupport;

        /// <summary>
        ///  データセット：D_History
        /// </summary>   
        private DSHISTORY m_dsStoredHistory = null;
        /// <summary>
        /// Paired with m_dsStoredHistory in the same way, for storedhistory.xml.
        /// </summary>
        private ECXMLDBSupport m_cStoredHistoryXMLDBSupport;

        private ECDupFileSupport m_cDupSupport = null;

        /// <summary>
        /// この値がtrueのとき、データセット内に格納されているデータを破棄します。
        /// </summary>
        private bool m_bCleanFlag;
        /// <summary>
        /// この値がtrueのとき、データセット内に格納されているデータを破棄します。
        /// <para>保管済みヒストリ用。</para>
        /// </summary>
        private bool m_bCleanFlagForStored;

        /// <summary>
        /// Set only after WriteXMLDB succeeds and cleared after FlushXMLDB succeeds, so a flush
        /// runs only when a written file is waiting.
        /// </summary>
        private bool m_bWriteXMLDB;
        /// <summary>
        /// Same pending-write flag as m_bWriteXMLDB, for WriteStoredXMLDB and FlushStoredXMLDB.
        /// </summary>
        private bool m_bWriteStoredXMLDB;


        /// <summary>
        /// データマネージャオブジェクトを指定して、ECHistoryManagerクラスを初期化します。
        /// </summary>
        /// <param name="cManager">データマネージャオブジェクトのインスタンス</param>
        public ECHistoryManager(ECProjectDatabaseManager cManager)
        {
            // Both tables start empty and all flags start false; nothing is read from disk until
            // ReadXMLDB or ReadStoredXMLDB is called.
            this.m_cManager = cManager;
            this.m_dsHistory = new DSHISTORY();
            this.m_dsHistory.Clear();
            // With CaseSensitive off, string comparisons in the Select filters used below ignore
            // letter case.
            this.m_dsHistory.CaseSensitive = false;
            this.m_dsStoredHistory = new DSHISTORY();
            this.m_dsStoredHistory.Clear();
            this.m_dsStoredHistory.CaseSensitive = false;
            this.m_cHistoryXMLDBSupport = new ECXMLDBSupport();
            this.m_cStoredHistoryXMLDBSupport = new ECXMLDBSupport();
            m_cDupSupport = new ECDupFileSupport();
            m_bCleanFlag = false;
            m_bCleanFlagForStored = false;
            m_bWriteXMLDB = false;
            m_bWriteStoredXMLDB = false;
        }

        #region 上位提供メソッド

        /// <summary>
        /// プロジェクトが開かれたときに初期化を行います。
        /// 常設情報でないすべての情報をクリアする。
        /// </summary>
        public void Initialize()
        {
            // Resets the update-time tracking of both support objects and marks both tables as
            // changed before emptying them, so the emptied state counts as new data for the next
            // write.
            this.m_cHistoryXMLDBSupport.InitializeLastUpdateTime();
            this.m_cStoredHistoryXMLDBSupport.InitializeLastUpdateTime();
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();
            // Only the in-memory rows are dropped here; history.xml and storedhistory.xml on disk
            // stay as they are.
            this.m_dsHistory.Clear();
            this.m_dsStoredHistory.Clear();
        }

        /// <summary>
        /// ファイルエントリオブジェクトを参照して、ヒストリ情報を作成します。
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="szComment">コメント</param>
        /// <param name="iHistoryID">ヒストリID</param>
        /// <returns>処理結果</returns>
        public int CreateHistory(
            int iProjectdataID,
            string szComment,
            string szProjectdataMD5Val,
            ref int iHistoryID)
        {
            // Flow: confirm the project data exists, validate the comment, fill a new detached
            // row, take the next ID, then add the row. Any early return leaves m_dsHistory
            // unchanged because the row is added only at the end.
            int iRet = 0;
            int iEditor = 0;
            int iCreateHistoryID = 0;

            DSPROJECTDATA dsPROJECTDATAtmp;
            try
            {
                dsPROJECTDATAtmp = new DSPROJECTDATA();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }
            // Placeholder row that GetProjectdataInfo fills by ref; only its szName is used below,
            // as the history row's project data name.
            DSPROJECTDATA.D_ProjectdataRow rowProjectdataTmp = dsPROJECTDATAtmp.D_Projectdata.NewD_ProjectdataRow();

            // プロジェクトデータの取得
            iRet = this.m_cManager.m_cProjectdataMgr.GetProjectdataInfo(
                iProjectdataID,
                ECDataSetSupport.SCRAP_FALSE,
                ref rowProjectdataTmp);
            // Unknown project data, or project data that fails the SCRAP_FALSE filter, aborts with
            // the manager's own error code.
            if (0 != iRet)
            {
                return iRet;
            }

            //コメントのチェック
            if (false == CheckComment(szComment))
            {
                // The comment is rejected before any row is built, so an invalid comment creates
                // nothing.
                return ECProjectDatabaseManager.ECERROR_HISTORY_ILLEGAL_COMMENT;
            }

            DSHISTORY dsHISTORYtmp;
            DSHISTORY.D_HistoryRow rowHistory;
            try
            {
                // NewD_HistoryRow makes a row with this table's schema that is not yet in the
                // table; it joins the table only at AddD_HistoryRow.
                rowHistory = this.m_dsHistory.D_History.NewD_HistoryRow();
                dsHISTORYtmp = new DSHISTORY();
                DSHISTORY.D_HistoryRow rowHistorytmp = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の設定
            rowHistory.iProjectdataID = iProjectdataID;
            rowHistory.szComment = szComment;
            // DateTime.Now is local time. This is the column SORT_CREATEHISTORYTIME_DESC sorts on.
            rowHistory.dtFileTimeStamp = System.DateTime.Now;
            rowHistory.szProjectdataName = rowProjectdataTmp.szName;
            rowHistory.szMD5val = szProjectdataMD5Val;

            // 編集者IDの取得
            this.m_cManager.m_cUserMgr.GetCurrentUser(ref iEditor);

            // IDの設定
            iCreateHistoryID = ECDataSetSupport.GetID(this.m_dsHistory, "D_History");
            // Casting to uint turns a negative ID into a value above int.MaxValue, so this one
            // test rejects any negative result from GetID, for example -1 becomes 4294967295.
            if (int.MaxValue < (uint)iCreateHistoryID)
            {
                return ECProjectDatabaseManager.ECERROR_ID_NOT_EXIST;
            }
            // The editor is whatever GetCurrentUser wrote into iEditor; its return value is not
            // checked, so iEditor keeps its starting 0 if nothing was written.
            rowHistory.iID = iCreateHistoryID;
            rowHistory.iEditor = iEditor;

            // データセットに追加
            this.m_dsHistory.D_History.AddD_HistoryRow(rowHistory);
            // Marks the working table as changed so the next WriteXMLDB writes the new row.
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            // パラメータの設定
            iHistoryID = rowHistory.iID;

            // iHistoryID was filled just above with the new row's ID, for example 4 when GetID
            // returned 4.
            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリを削除します。
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <returns>処理結果</returns>
        public int DeleteHistory(int iHistoryID)
        {
            // Deletes in this order: look up the row, delete its data body file, then remove the
            // row. If the file step fails, the row stays in the table.
            int iRet = 0;

            // ヒストリ情報の取得
            DSHISTORY.D_HistoryRow[] rowHistory = new DSHISTORY.D_HistoryRow[0];

            // D_ProjectdataRowデータ型のデータセットの生成
            try
            {
                DSPROJECTDATA dsPROJECTDATAtmp = new DSPROJECTDATA();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }

            // Selects rows whose iID equals iHistoryID; the filter text comes from
            // ECDataSetSupport.GetSelectStr.
            rowHistory = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            // An ID with no row counts as already deleted and returns success, so calling this
            // twice is harmless.
            if (0 == rowHistory.Length)
            {
                return 0;
            }
            else if (1 != rowHistory.Length)
            {
                // More than one row with the same iID is reported instead of choosing one.
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            //ビューワの反映
            iRet = this.DeleteDatabodyFile(iHistoryID);
            // DeleteDatabodyFile looks the row up again and asks the project data manager to
            // delete the real file for this ID; its errors stop the deletion here.
            if (0 != iRet)
            {
                return iRet;
            }

            // The row is removed only after its file was handled, so the table never loses a row
            // whose file deletion failed.
            this.m_dsHistory.D_History.RemoveD_HistoryRow(rowHistory[0]);
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリを削除します。
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <returns>処理結果</returns>
        public int DeleteHistoryWithFile(int iHistoryID)
        {
            // ヒストリ情報の取得
            DSHISTORY.D_HistoryRow[] rowHistory = new DSHISTORY.D_HistoryRow[0];
            // Same lookup and checks as DeleteHistory, but only the table row is removed;
            // DeleteDatabodyFile is not called.
            rowHistory = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (0 == rowHistory.Length)
            {
                return 0;
            }
            else if (1 != rowHistory.Length)
            {
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            // Removal marks the working table as changed so the next write drops the row from
            // history.xml.
            this.m_dsHistory.D_History.RemoveD_HistoryRow(rowHistory[0]);
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// 履歴リストを取得して、その履歴行RowArrayを返します。
        /// <para>常設情報でない情報のみを参照する。</para>
        /// </summary>
        /// <param name="rowHistoryArray">プロジェクトデータ履歴のローオブジェクトの配列</param>
        /// <returns>処理結果</returns>
        public int GetHistoryList(ref DSHISTORY.D_HistoryRow[] rowHistoryArray)
        {
            // Select with no filter returns every row of the working table, or an empty array; the
            // result is always 0.
            rowHistoryArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select();

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトデータが持つ履歴リストを取得して、その履歴行 RowArray を返します。
        /// <para>常設情報でない情報のみを参照する。</para>
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetHistoryList(int iProjectdataID, ref DSHISTORY.D_HistoryRow[] rowHistory)
        {
            // Returns all working rows for one project data ID, possibly none, and always reports
            // 0, so callers check the array length.
            rowHistory = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_PROJECTDATAID, iProjectdataID));

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリの情報を取得します
        /// <para>常設情報でない情報のみを参照する。</para>
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetHistoryInfo(int iHistoryID, ref DSHISTORY.D_HistoryRow rowHistory)
        {
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            // Single-row lookup by iID; on any error the caller's rowHistory is left as it was.
            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (0 == rowArray.Length)
            {
                // No matching row gives ECERROR_NO_HISTORY_ATPROJECT, which DeleteDatabodyFile
                // treats as nothing to delete.
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_ATPROJECT;
            }
            if (1 != rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            // Hands back the live row in m_dsHistory, so changes the caller makes to it change the
            // table directly.
            rowHistory = rowArray[0];

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリの情報を設定します
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int SetHistoryInfo(int iHistoryID, DSHISTORY.D_HistoryRow rowHistory)
        {
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            // Finds the target row by the iHistoryID argument; iID in the given row is ignored and
            // never copied.
            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (0 == rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_ATPROJECT;
            }
            if (1 != rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            // Partial update: each column is copied only where the given row is non-null. For
            // example, a row whose only non-null column is szComment changes just the comment and
            // leaves the other columns as they were.
            if (false == rowHistory.IsiProjectdataIDNull())
            {
                rowArray[0].iProjectdataID = rowHistory.iProjectdataID;
            }
            if (false == rowHistory.IsszRealfilePathNull())
            {
                rowArray[0].szRealfilePath = rowHistory.szRealfilePath;
            }
            if (false == rowHistory.IsiFileVersionNull())
            {
                rowArray[0].iFileVersion = rowHistory.iFileVersion;
            }
            if (false == rowHistory.IsbOldFlagNull())
            {
                rowArray[0].bOldFlag = rowHistory.bOldFlag;
            }
            if (false == rowHistory.IsszCommentNull())
            {
                rowArray[0].szComment = rowHistory.szComment;
            }
            if (false == rowHistory.IsiEditorNull())
            {
                rowArray[0].iEditor = rowHistory.iEditor;
            }
            if (false == rowHistory.IsdtUpdateDateNull())
            {
                rowArray[0].dtUpdateDate = rowHistory.dtUpdateDate;
            }
            if (false == rowHistory.IsdtFileTimeStampNull())
            {
                rowArray[0].dtFileTimeStamp = rowHistory.dtFileTimeStamp;
            }
            if (false == rowHistory.IsdtFileUpdateDateNull())
            {
                rowArray[0].dtFileUpdateDate = rowHistory.dtFileUpdateDate;
            }
            if (false == rowHistory.IsiFileSizeNull())
            {
                rowArray[0].iFileSize = rowHistory.iFileSize;
            }
            if (false == rowHistory.IsszMD5valNull())
            {
                rowArray[0].szMD5val = rowHistory.szMD5val;
            }
            if (false == rowHistory.IsbScrapFlagNull())
            {
                rowArray[0].bScrapFlag = rowHistory.bScrapFlag;
            }
            if (false == rowHistory.IsszProjectdataNameNull())
            {
                rowArray[0].szProjectdataName = rowHistory.szProjectdataName;
            }

            // Marks the table changed even if no column was copied.
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// プロジェクトヒストリIDを詰める。
        /// </summary>
        /// <returns></returns>
        public int CleanHistoryID()
        {
            // Renumbers working-history IDs in ascending order and builds an old-to-new ID map
            // that the project data manager uses to rename the real files.
            int iRet = 0;
            int i = 0;
            string szFailHistorySelectStr = string.Empty;
            // An empty filter with the sort "iID ASC" returns all rows, smallest ID first, so each
            // row's new ID is its 1-based position.
            DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                string.Empty, HISTORYROW_ID + " ASC");
            if (0 == rowArray.Length)
            {
                // With no rows there is nothing to renumber.
                return ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED;
            }

            // 変更の必要がない行を抽出する
            int[,] iIDVal = new int[rowArray.Length, 2];
            // Column 0 of each map entry holds the old ID and column 1 the new ID, with 0 in
            // column 1 meaning the row keeps its ID.
            for (i = 0; i < rowArray.Length; ++i)
            {
                DSPROJECTDATA.D_ProjectdataRow rowProdata = null;
                // Each row's project data is looked up to read bStructuredStorage; a lookup
                // failure returns that error at once.
                iRet = this.m_cManager.m_cProjectdataMgr.GetProjectdataInfo(
                    rowArray[i].iProjectdataID,
                    string.Empty,
                    ref rowProdata);
                if (0 != iRet)
                {
                    return iRet;
                }
                else
                {
                    // Only rows whose project data uses structured storage are renumbered. For
                    // example, structured rows with IDs 2, 5 and 9 get the map entries (2,1),
                    // (5,2) and (9,3).
                    if (rowProdata.bStructuredStorage)
                    {
                        // 変更前の履歴IDを格納
                        iIDVal[i, 0] = rowArray[i].iID;

                        // 変更後の履歴IDを格納
                        iIDVal[i, 1] = i + 1;
                        // The row's iID is changed in the table right away, before the files are
                        // renamed.
                        rowArray[i].iID = iIDVal[i, 1];
                    }
                    else
                    {
                        // 変更前の履歴IDを格納
                        iIDVal[i, 0] = rowArray[i].iID;

                        // 変更不要なので0を格納する
                        iIDVal[i, 1] = 0;
                    }
                }
            }

            // 最後の行が変更不要であれば、HISTORYNOはすでにつめられており、変更が必要ではないのでエラーとする
            if (iIDVal[i - 1, 0] == iIDVal[i - 1, 1])
            {
                // Uses the final loop index: if the last row's old and new IDs match, as with IDs
                // 1, 2, 3 giving (3,3), the method reports that no renumbering was needed.
                return ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED;
            }

            // プロジェクトデータのデータ履歴で参照しているファイルを変更不要のもの以外リネームする
            iRet = this.m_cManager.m_cProjectdataMgr.RenameProjectdataRealFile(iIDVal);

            // The whole map, including the 0 "unchanged" entries, goes to
            // RenameProjectdataRealFile, and its result is returned as this method's result.
            return iRet;
        }

        /// <summary>
        /// 指定したプロジェクトデータが持つ履歴が1つのみか判定して、指定したプロジェクトのすべての履歴を削除します。
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <returns>処理結果</returns>
        /// <remarks>
        /// <para>プロジェクトデータには少なくとも1つ履歴が必要なため、</para>
        /// <para>履歴が1つのみのプロジェクトデータが別途存在しているかを引数の m_dsHistory を参照して調べる必要がある</para>
        /// </remarks>
        public int DeleteHistoryRelatedProjectdata(int iProjectdataID)
        {
            // Deletes the working history of one project data item, allowing at most one history
            // row per item.
            int iRet = 0;
            string szFailHistorySelectStr = string.Empty;
            DSHISTORY.D_HistoryRow[] rowHistory = new DSHISTORY.D_HistoryRow[0];

            // D_ProjectdataRowデータ型のデータセットの生成
            try
            {
                DSHISTORY dsHISTORYtmp = new DSHISTORY();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }

            //ヒストリ情報を取得する
            iRet = this.GetHistoryList(iProjectdataID, ref rowHistory);
            // GetHistoryList always returns 0, so this branch is taken only if that changes.
            if (0 != iRet)
            {
                return iRet;
            }

            // A project data item with no history is treated as success with nothing to delete.
            if (rowHistory.Length == 0)
            {
                return 0;
            }
            else if (1 < rowHistory.Length)
            {
                // More than one history row for the item is reported as broken data, and nothing
                // is deleted.
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            //履歴の削除
            iRet = this.DeleteHistory(rowHistory[0].iID);

            // Goes through DeleteHistory, so the data body file is removed before the row, and
            // that method's status is returned.
            return iRet;
        }

        /// <summary>
        /// 指定したプロジェクトデータが持つ履歴が1つのみか判定して、指定したプロジェクトのすべての履歴を削除します。
        /// </summary>
        /// <param name="iDeleteMode">
        /// モード（表示していないプロジェクトデータなどで使用）
        /// <para>0：プロジェクトデータ情報をすべて削除します</para>
        /// <para>1：未リリースの情報以外は削除します</para>
        /// </param>
        public int DeleteAllHistory(int iDeleteMode)
        {
            // Does not touch the working history; depending on the mode it deletes labels and
            // stored history. It first loads the project data list, and a failure there stops it.
            int iRet = 0;
            string szFailHistorySelectStr = string.Empty;
            int i = 0;
            int j = 0;
            int iLatestLabelID = 0;
            string szProjectMemberRole = string.Empty;
            bool bStatus = false;
            bool bProjectDataProtectionStatus = false;

            //プロジェクトデータ情報の取得
            DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata = null;
            // Only this call's status is checked; rowProjectdata is not used by either mode.
            iRet = this.m_cManager.m_cProjectdataMgr.GetProjectdataList(ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }
            DSLABEL.D_LabelRow[] rowLabel = new DSLABEL.D_LabelRow[0];

            // Any mode other than the two ECDefine constants returns ECERROR_SYSTEM_ERROR after
            // the project data list has been read.
            switch (iDeleteMode)
            {
                // This mode deletes every label and then every stored history, through
                // DeleteAllStoredHistory, stopping at the first failure.
                case ECDefine.DELETEMODE_EXCEPTLATESTHISTORY:
                    // ラベルを全て削除
                    iRet = this.m_cManager.m_cLabelMgr.DeleteAllLabel();
                    if (0 != iRet)
                    {
                        return iRet;
                    }

                    // 保管済みヒストリ情報を全て削除
                    iRet = this.DeleteAllStoredHistory();
                    if (0 != iRet)
                    {
                        return iRet;
                    }
                    break;
                // This mode keeps the label GetLatestLabelID returns and deletes the others, then
                // deletes the stored histories no remaining label points to.
                case ECDefine.DELETEMODE_EXCEPTLATESTLABEL:
                    // iLatestLabelIDの取得
                    iLatestLabelID = this.m_cManager.m_cLabelMgr.GetLatestLabelID();

                    // iLatestLabelID以下のラベル情報を取得
                    iRet = this.m_cManager.m_cLabelMgr.GetLabelList(ECLabelManager.SCRAPFLAG_OFFSCRAP_SEARCH, ref rowLabel);
                    // Labels are fetched with SCRAPFLAG_OFFSCRAP_SEARCH; a failure stops before
                    // anything is deleted.
                    if (0 != iRet)
                    {
                        return iRet;
                    }

                    // For each other label, its stored security level data, then its stored
                    // project data protection data, then the label itself are deleted, stopping at
                    // the first error.
                    for (i = 0; i < rowLabel.Length; i++)
                    {
                        // The label whose ID equals iLatestLabelID is skipped and keeps all its
                        // data.
                        if (iLatestLabelID != rowLabel[i].iID)
                        {
                            //セキュリティレベル情報の削除
                            iRet = this.m_cManager.m_cUserMgr.DeleteStoredSecuritylevelXMLDB(
                                rowLabel[i].iID,
                                ref bStatus);
                            // Only iRet is checked here; bStatus is filled by the call but not
                            // read.
                            if (0 != iRet)
                            {
                                return iRet;
                            }

                            // プロジェクトデータ保護機能情報の削除
                            iRet = this.m_cManager.m_cProjectdataMgr.DeleteStoredProjectdataProtectionXMLDB(
                                rowLabel[i].iID,
                                ref bProjectDataProtectionStatus);
                            if (0 != iRet)
                            {
                                return iRet;
                            }

                            // ラベルの削除
                            iRet = this.m_cManager.m_cLabelMgr.DeleteLabel(rowLabel[i].iID);
                            if (0 != iRet)
                            {
                                return iRet;
                            }
                        }
                    }

                    // Reads the stored history rows only after the labels are gone, so only
                    // histories tied to the kept label are still protected.
                    DSHISTORY.D_HistoryRow[] rowStoredHistory = null;
                    iRet = GetStoredHistoryList(ref rowStoredHistory);
                    if (0 != iRet)
                    {
                        return iRet;
                    }
                    // DeleteStoredHistory refuses histories still linked to a label, returning
                    // ECERROR_LABEL_RELATED_HISTORY; those rows are kept and the loop goes on.
                    for (j = 0; j < rowStoredHistory.Length; j++)
                    {
                        iRet = DeleteStoredHistory(rowStoredHistory[j].iID);
                        // A label-linked refusal does not stop the loop; any other non-zero result
                        // ends the method with that code.
                        if (ECProjectDatabaseManager.ECERROR_LABEL_RELATED_HISTORY == iRet)//消さないHistoryのため
                        {
                            // iRet is overwritten on each pass, so only a refusal on the last row
                            // would reach the final return; it is reset to 0 so keeping
                            // label-linked rows counts as success.
                            if (rowStoredHistory.Length - 1 == j)//最後でも
                            {
                                iRet = 0;
                            }
                        }
                        else
                        {
                            // Any error other than a label link ends the method at once, keeping
                            // the stored histories already deleted.
                            if (0 != iRet)
                            {
                                return iRet;
                            }
                        }
                    }
                    break;
                default:
                    // Unknown modes fail without deleting anything.
                    return ECProjectDatabaseManager.ECERROR_SYSTEM_ERROR;
            }

            // iRet is the last call's status, and 0 when no call was made (for example, no labels
            // and no stored histories in the second mode).
            return iRet;
        }

        /// <summary>
        /// 指定したプロジェクトデータ履歴のプロジェクトデータファイルを、
        /// データ格納場所（指定するパス）に読み込みます
        /// </summary>
        /// <param name="iHistoryID">プロジェクトデータ履歴ID</param>
        /// <param name="uiDataSize">プロジェクトデータのサイズ</param>
        /// <param name="ucDatabody">プロジェクトデータのデータ内容</param>
        /// <returns>処理結果</returns>
        public int ReadProjectdataAtHistory(int iHistoryID, ref uint uiDataSize, ref byte[] ucDatabody)
        {
            // Checks that the history row exists first, so an unknown ID gives a history error and
            // the project data manager is never asked to read.
            int iRet = 0;
            DSHISTORY.D_HistoryRow rowHistory;

            // D_HistoryRowデータ型のデータセットの生成
            try
            {
                DSHISTORY dsHISTORYtmp = new DSHISTORY();
                rowHistory = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の取得
            iRet = this.GetHistoryInfo(iHistoryID, ref rowHistory);
            // Errors from GetHistoryInfo (no row, or duplicate rows) are passed on unchanged.
            if (0 != iRet)
            {
                return iRet;
            }

            //プロジェクトデータ実ファイルの指定したパスへのコピー
            iRet = this.m_cManager.m_cProjectdataMgr.ReadProjectdataRealFile(iHistoryID, ref uiDataSize, ref ucDatabody);
            // The read is done by history ID; uiDataSize and ucDatabody come back through the refs
            // from ReadProjectdataRealFile.
            if (0 != iRet)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトデータが持つ履歴を取得して行オブジェクトを返します
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetLatestHistoryInfo(int iProjectdataID, ref DSHISTORY.D_HistoryRow rowHistory)
        {
            // Returns the working history row for a project data item only when exactly one
            // exists, unlike GetStoredLatestHistoryInfo, which accepts several.
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_PROJECTDATAID, iProjectdataID));
            // No row for the item gives the same code GetHistoryInfo gives for an unknown history
            // ID.
            if (0 == rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_ATPROJECT;
            }
            // Two or more rows are reported as broken data, not resolved by date or ID.
            if (1 != rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_DATA_INTEGRITY_BREAK;
            }

            rowHistory = rowArray[0];

            return 0;
        }
        #endregion


        #region メソッド

        /// <summary>
        /// XMLDBファイルを読み込んで、データセット オブジェクトにセットします
        /// </summary>
        /// <returns>処理結果</returns>
        public int ReadXMLDB()
        {
            // The path is the project folder from the project manager joined with "history.xml".
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            // Path.Combine adds a separator only when the folder path lacks one.
            szTargetFile = Path.Combine(szTargetFile, "history.xml");

            // Loading into m_dsHistory and any update-time tracking are left to the support
            // object.
            return this.m_cHistoryXMLDBSupport.ReadXMLDB(szTargetFile, this.m_dsHistory);
        }

        /// <summary>
        /// データセット オブジェクトを参照して、XMLDBファイルを保存します
        /// </summary>
        /// <returns>処理結果</returns>
        public int WriteXMLDB()
        {
            // Writes the working table to history.xml through the support object; the written data
            // takes effect on the target only after a later FlushXMLDB.
            int iRet = 0;
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, "history.xml");

            // The third argument is passed as false.
            iRet = this.m_cHistoryXMLDBSupport.WriteXMLDB(szTargetFile, this.m_dsHistory, false);
            if (0 == iRet)
            {
                // Arms FlushXMLDB only on a successful write; after a failed write a flush does
                // nothing.
                this.m_bWriteXMLDB = true;
            }
            // 最終アクション
            if (m_bCleanFlag == true)
            {
                // When the clean flag is set, the table is emptied and replaced after the write,
                // whether the write succeeded or failed.
                this.m_dsHistory.Clear();
                // A fresh DSHISTORY replaces the old one; this new dataset keeps the default
                // case-sensitivity setting, not the false set in the constructor.
                this.m_dsHistory = new DSHISTORY();
                this.m_bCleanFlag = false;
                // Resets the flag so the clean happens once, and marks the empty table as changed.
                this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();
            }
            return iRet;
        }

        /// <summary>
        /// ファイルエントリのコメントの値が指定された条件に妥当かを判定します。
        /// </summary>
        /// <param name="szComment">プロジェクトデータの説明</param>
        /// <returns>true:値は条件に妥当、false:値は条件に妥当でない</returns>
        public bool CheckComment(string szComment)
        {
            // The comment rule lives in ECStringSupport; this method passes the comment with the
            // bounds 0 and 256.
            return ECStringSupport.CheckStringLengthNGChars(szComment, 0, 256, string.Empty);
        }

        /// <summary>
        /// HistoryデータセットからHistoryIDの最大値を取得します。
        /// </summary>
        /// <returns>処理結果</returns>
        public int GetMaxHistoryID()
        {
            // Returns the largest working history ID, or 0 when no project is open or the table
            // has no positive IDs.
            DSHISTORY.D_HistoryRow[] rowFileTable;

            // Without an open project the table is not consulted at all.
            if (false == this.m_cManager.m_cProjectMgr.IsOpen())
            {
                return 0;
            }
            // ID0がIDチェックに引っかからないように>0を指定
            rowFileTable = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select("iID > 0", "iID DESC");
            // The filter drops IDs of 0 and below; for IDs 0, 3 and 7 the sorted result is 7, 3,
            // so 7 is returned.
            if (0 == rowFileTable.Length)
            {
                return 0;
            }

            // The first row of a descending sort holds the largest ID.
            return rowFileTable[0].iID;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリに対応する、プロジェクトデータファイルを削除します。
        /// <para>プロジェクトヒストリが履歴モードのときだけ有効。</para>
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <returns>処理結果</returns>
        public int DeleteDatabodyFile(int iHistoryID)
        {
            // Deletes the real data file of one working history, treating an unknown history ID as
            // success.
            int iRet = 0;
            DSHISTORY.D_HistoryRow rowHistory;

            // D_HistoryRowデータ型のデータセットの生成
            try
            {
                DSHISTORY dsHISTORYtmp = new DSHISTORY();
                rowHistory = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の取得
            iRet = this.GetHistoryInfo(iHistoryID, ref rowHistory);
            // GetHistoryInfo replaces the placeholder row with the live table row, whose iID is
            // used below.
            if (0 != iRet)
            {
                // A missing history row means there is no file to delete, so DeleteHistory can go
                // on and remove nothing.
                if (ECProjectDatabaseManager.ECERROR_NO_HISTORY_ATPROJECT == iRet)
                {
                    return 0;
                }
                else
                {
                    return iRet;
                }
            }

            //プロジェクトデータ実ファイルの削除
            iRet = this.m_cManager.m_cProjectdataMgr.DeleteProjectdataRealFile(rowHistory.iID);
            // File deletion errors from the project data manager are passed back, and
            // DeleteHistory then keeps the row.
            if (0 != iRet)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// プロジェクト作成時の登録情報（ヒストリ情報）が操作可能な状態にあるか判定します。
        /// </summary>
        /// <returns></returns>
        public int CheckInitialHistory()
        {
            // Checks run in order: project open, then security mode, then current user. A user ID
            // is required only in user-managed mode.
            int iRet = 0;
            int iUserID = 0;

            // プロジェクトが存在しなければエラー
            if (false == this.m_cManager.m_cProjectMgr.IsOpen())
            {
                // The open check comes first because the later checks ask about the open project.
                return ECProjectDatabaseManager.ECERROR_NO_PROJECT_OPEN;
            }

            // セキュリティモードでなければ0（正常）を返す
            if (false == this.m_cManager.m_cProjectMgr.IsUserManagedMode())
            {
                // Outside user-managed mode no current user is needed.
                return 0;
            }

            // 現在のユーザー情報が取得できなければエラー
            this.m_cManager.m_cUserMgr.GetCurrentUser(ref iUserID);
            // A current user ID of 0 is treated as no logged-in user.
            if (0 == iUserID)
            {
                return ECProjectDatabaseManager.ECERROR_NO_CURRENT_USER;
            }

            return 0;
        }


        /// <summary>
        /// ヒストリXMLDB情報内に指定されたフィールド名称に指定されたID値が存在するか判定します
        /// </summary>
        /// <param name="szFieldName">フィールド名称</param>
        /// <param name="iID">フィールドIDの値</param>
        /// <returns>true:フィールドIDの値が存在した、false:フィールドIDの値が存在しなかった</returns>
        public bool CheckHistoryXMLLinkID(string szFieldName, int iID)
        {
            // Answers whether any working row has the given value in the named column. Any column
            // name the filter accepts can be used, not only the three constants.
            DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(szFieldName, iID));
            if (0 != rowArray.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ヒストリXMLDB情報内に指定されたフィールド名称の値を指定されたID値へ置き換えます
        /// </summary>
        /// <param name="szFieldName">フィールド名称</param>
        /// <param name="iID">[,]に指定したフィールドIDの値 [,0]：変更前の対象フィールドID値、[,1]：変更後の対象フィールドID値</param>
        /// <returns>処理結果</returns>
        public int ReplaceHistoryXMLLinkID(string szFieldName, int[,] iID)
        {
            // iID.Length counts every element of the n-by-2 map, so dividing by 2 gives n, one
            // pass per old/new pair.
            for (int i = 0; i < (iID.Length / 2); i++)
            {
                // Pairs whose old and new values are equal, including map entries that were never
                // filled and hold 0 in both columns, change nothing.
                if (iID[i, 0] != iID[i, 1])
                {
                    // Rows are matched against their current values, so the pairs are applied in
                    // order: with (1,2) followed by (2,3), a row holding 1 ends up holding 3.
                    DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsHistory.D_History.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                    for (int j = 0; j < rowArray.Length; j++)
                    {
                        // Only iID, iProjectdataID and iEditor can be rewritten; the column name
                        // is checked per matched row.
                        switch (szFieldName)
                        {
                            case HISTORYROW_ID:
                                rowArray[j].iID = iID[i, 1];
                                break;
                            case HISTORYROW_PROJECTDATAID:
                                rowArray[j].iProjectdataID = iID[i, 1];
                                break;
                            case HISTORYROW_EDITOR:
                                rowArray[j].iEditor = iID[i, 1];
                                break;
                            default:
                                // An unsupported column name fails only once a row matches it, so
                                // with no matching rows the method returns 0, and changes already
                                // made stay.
                                return ECProjectDatabaseManager.ECERROR_SYSTEM_ERROR;
                        }
                    }
                }
            }

            // Marks the table changed once after all pairs, even if no row matched.
            this.m_cHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// XMLDBファイルが保存された一時ファイルを、そのファイルパスへ上書きコピーします
        /// </summary>
        /// <returns>処理結果</returns>
        public int FlushXMLDB()
        {
            // Finishes a save started by WriteXMLDB. When no successful write is pending it does
            // nothing and returns 0.
            int iRet = 0;

            // The flag is set only by a successful WriteXMLDB.
            if (true == m_bWriteXMLDB)
            {
                string szTargetFile = string.Empty;
                this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
                szTargetFile = Path.Combine(szTargetFile, "history.xml");

                // The support object gets the same history.xml path that was used for the write.
                iRet = this.m_cHistoryXMLDBSupport.FlushXMLDB(szTargetFile);
                if (0 == iRet)
                {
                    // The pending flag is cleared only on success, so a failed flush can be
                    // retried and a second flush after success does nothing.
                    this.m_bWriteXMLDB = false;
                }
            }

            return iRet;
        }

        #region 保管済みヒストリ用
        /// <summary>
        /// 保管済みヒストリファイルエントリオブジェクトを参照して、ヒストリ情報を作成します。
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="szComment">コメント</param>
        /// <param name="iHistoryID">ヒストリID</param>
        /// <returns>処理結果</returns>
        public int CreateStoredHistory(
            int iProjectdataID,
            string szComment,
            string szProjectdataMD5Val,
            ref int iHistoryID)
        {
            // Same checks and order as CreateHistory, but the row, its ID and the change flag all
            // belong to the stored history table.
            int iRet = 0;
            int iEditor = 0;
            int iCreateHistoryID = 0;

            DSPROJECTDATA dsPROJECTDATAtmp;
            try
            {
                dsPROJECTDATAtmp = new DSPROJECTDATA();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }
            DSPROJECTDATA.D_ProjectdataRow rowProjectdataTmp = dsPROJECTDATAtmp.D_Projectdata.NewD_ProjectdataRow();

            // プロジェクトデータの取得
            iRet = this.m_cManager.m_cProjectdataMgr.GetProjectdataInfo(
                iProjectdataID,
                ECDataSetSupport.SCRAP_FALSE,
                ref rowProjectdataTmp);
            if (0 != iRet)
            {
                return iRet;
            }

            //コメントのチェック
            if (false == CheckComment(szComment))
            {
                return ECProjectDatabaseManager.ECERROR_HISTORY_ILLEGAL_COMMENT;
            }

            DSHISTORY dsHISTORYtmp;
            DSHISTORY.D_HistoryRow rowHistory;
            try
            {
                // The row is built from m_dsStoredHistory so it has that table's schema and can be
                // added to it below.
                rowHistory = this.m_dsStoredHistory.D_History.NewD_HistoryRow();
                dsHISTORYtmp = new DSHISTORY();
                DSHISTORY.D_HistoryRow rowHistorytmp = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の設定
            rowHistory.iProjectdataID = iProjectdataID;
            rowHistory.szComment = szComment;
            rowHistory.dtFileTimeStamp = System.DateTime.Now;
            rowHistory.szProjectdataName = rowProjectdataTmp.szName;
            rowHistory.szMD5val = szProjectdataMD5Val;

            // 編集者IDの取得
            this.m_cManager.m_cUserMgr.GetCurrentUser(ref iEditor);
            // Here the editor is set before the ID is assigned; an ID failure still leaves the
            // table unchanged because the row has not been added yet.
            rowHistory.iEditor = iEditor;

            // IDの設定
            iCreateHistoryID = ECDataSetSupport.GetID(this.m_dsStoredHistory, "D_History");
            // The stored history has its own ID sequence from GetID on m_dsStoredHistory, and a
            // negative result is rejected as in CreateHistory.
            if (int.MaxValue < (uint)iCreateHistoryID)
            {
                return ECProjectDatabaseManager.ECERROR_ID_NOT_EXIST;
            }
            rowHistory.iID = iCreateHistoryID;

            // データセットに追加
            this.m_dsStoredHistory.D_History.AddD_HistoryRow(rowHistory);
            // Marks only the stored table changed, so only WriteStoredXMLDB picks up the new row.
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            // パラメータの設定
            iHistoryID = rowHistory.iID;

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリ（保管用）を削除します。
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <returns>処理結果</returns>
        public int DeleteStoredHistory(int iHistoryID)
        {
            // Deletion order: look up the row, refuse if a label is linked, delete the stored data
            // file, then remove the row.
            int iRet = 0;

            // ヒストリ情報の取得
            DSHISTORY.D_HistoryRow[] rowHistory = new DSHISTORY.D_HistoryRow[0];

            // ProjectdataRowデータ型のデータセットの生成
            try
            {
                DSPROJECTDATA dsPROJECTDATAtmp = new DSPROJECTDATA();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }

            // Looks only in the stored table; working history IDs are a separate sequence.
            rowHistory = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (0 == rowHistory.Length)
            {
                return 0;
            }
            else if (1 != rowHistory.Length)
            {
                // Duplicates are reported with the stored-history specific code, not the
                // integrity-break code used for working history.
                return ECErrorDefine.ESDB2_STOREDHISTORYMULTIEXIST_ERR;
            }

            // Label-linked histories are refused before any file is touched. DeleteAllHistory and
            // CleanStoredHistoryID rely on this exact code to skip such rows.
            if (true == this.m_cManager.m_cLabelMgr.CheckHistoryRelatedLabel(iHistoryID))
            {
                return ECProjectDatabaseManager.ECERROR_LABEL_RELATED_HISTORY;
            }

            //ビューワの反映
            iRet = this.DeleteStoredDatabodyFile(iHistoryID);
            if (0 != iRet)
            {
                return iRet;
            }

            // Reached only after the stored data file has been deleted or found missing.
            this.m_dsStoredHistory.D_History.RemoveD_HistoryRow(rowHistory[0]);
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクト（保管用）のすべての履歴を削除します。
        /// </summary>
        /// <returns>処理結果</returns>
        public int DeleteAllStoredHistory()
        {
            // Clears every stored history row, then deletes the related files in the project
            // folder. The rows are gone even if the file deletion fails.
            int iRet = 0;
            string szTargetFile = string.Empty;

            // 履歴情報（保管用）全削除
            this.m_dsStoredHistory.D_History.Clear();

            // Marks the now empty table as changed so the next WriteStoredXMLDB writes an empty
            // storedhistory.xml.
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            //再生履歴のためのファイルを削除
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);

            // ECDirectorySupportをのインスタンス化
            ECDirectorySupport directorySupport;
            try
            {
                directorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECProjectDatabaseManager.ECERROR_MEMORY_ALLOCATION_FAILED;
            }
            // ECDirectorySupport.DeleteFile is given the project folder and the "_storedhdb"
            // argument, and its status is this method's result.
            iRet = directorySupport.DeleteFile(szTargetFile, "_storedhdb");

            return iRet;
        }

        /// <summary>
        /// 履歴リストを取得して、その履歴行RowArrayを返します
        /// </summary>
        /// <param name="rowHistoryArray">プロジェクトデータ履歴のローオブジェクトの配列</param>
        /// <returns>処理結果</returns>
        public int GetStoredHistoryList(ref DSHISTORY.D_HistoryRow[] rowHistoryArray)
        {
            // Returns every stored history row, possibly none, and always reports 0.
            rowHistoryArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select();

            return 0;
        }

        /// <summary>
        /// (保管用) 指定したプロジェクトデータが持つ履歴リストを取得して、その履歴行 RowArray を返します。
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetStoredHistoryList(int iProjectdataID, ref DSHISTORY.D_HistoryRow[] rowHistory)
        {
            // Rows for one project data item in the table's current order;
            // GetStoredLatestHistoryInfo uses the same filter.
            rowHistory = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_PROJECTDATAID, iProjectdataID));

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリ（保管用）の情報を取得します
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetStoredHistoryInfo(int iHistoryID, ref DSHISTORY.D_HistoryRow rowHistory)
        {
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            // Single-row lookup by ID in the stored table; on error the caller's row is left
            // unchanged.
            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (rowArray.Length == 0)
            {
                // DeleteStoredDatabodyFile treats this code as nothing to delete.
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_INFORMATION_STORED;
            }
            if (1 != rowArray.Length)
            {
                // Duplicate stored IDs are reported, not resolved.
                return ECErrorDefine.ESDB2_STOREDHISTORYMULTIEXIST_ERR;
            }

            rowHistory = rowArray[0];

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリ（保管用）の情報を設定します
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int SetStoredHistoryInfo(int iHistoryID, DSHISTORY.D_HistoryRow rowHistory)
        {
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_ID, iHistoryID));
            if (0 == rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_INFORMATION_STORED;
            }
            if (1 != rowArray.Length)
            {
                return ECErrorDefine.ESDB2_STOREDHISTORYMULTIEXIST_ERR;
            }

            // Same partial-update rule as SetHistoryInfo: only non-null columns of the given row
            // are copied, and iID is never copied.
            if (false == rowHistory.IsiProjectdataIDNull())
            {
                rowArray[0].iProjectdataID = rowHistory.iProjectdataID;
            }
            if (false == rowHistory.IsszRealfilePathNull())
            {
                rowArray[0].szRealfilePath = rowHistory.szRealfilePath;
            }
            if (false == rowHistory.IsiFileVersionNull())
            {
                rowArray[0].iFileVersion = rowHistory.iFileVersion;
            }
            if (false == rowHistory.IsbOldFlagNull())
            {
                rowArray[0].bOldFlag = rowHistory.bOldFlag;
            }
            if (false == rowHistory.IsszCommentNull())
            {
                rowArray[0].szComment = rowHistory.szComment;
            }
            if (false == rowHistory.IsiEditorNull())
            {
                rowArray[0].iEditor = rowHistory.iEditor;
            }
            if (false == rowHistory.IsdtUpdateDateNull())
            {
                rowArray[0].dtUpdateDate = rowHistory.dtUpdateDate;
            }
            if (false == rowHistory.IsdtFileTimeStampNull())
            {
                rowArray[0].dtFileTimeStamp = rowHistory.dtFileTimeStamp;
            }
            if (false == rowHistory.IsdtFileUpdateDateNull())
            {
                rowArray[0].dtFileUpdateDate = rowHistory.dtFileUpdateDate;
            }
            if (false == rowHistory.IsiFileSizeNull())
            {
                rowArray[0].iFileSize = rowHistory.iFileSize;
            }
            if (false == rowHistory.IsszMD5valNull())
            {
                rowArray[0].szMD5val = rowHistory.szMD5val;
            }
            if (false == rowHistory.IsbScrapFlagNull())
            {
                rowArray[0].bScrapFlag = rowHistory.bScrapFlag;
            }
            if (false == rowHistory.IsszProjectdataNameNull())
            {
                rowArray[0].szProjectdataName = rowHistory.szProjectdataName;
            }

            // Marks the stored table changed so the next WriteStoredXMLDB saves the edits.
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }


        /// <summary>
        /// (保管済みヒストリ） プロジェクトヒストリIDを詰める。
        /// </summary>
        /// <returns>処理結果</returns>
        public int CleanStoredHistoryID()
        {
            // Tries to delete every stored history, keeps the label-linked ones, renumbers those
            // left as 1..n, then renames their files and rewrites label links with the same
            // old-to-new map.
            int iRet = 0;
            int i = 0;

            // すでに保管されているものは、保管済みヒストリを全部消去してから実行
            bool bStoredHistoryDeleted = false;
            // The snapshot taken before deleting avoids walking the table while rows are removed
            // from it.
            DSHISTORY.D_HistoryRow[] rowArray_Orig = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select();
            if (0 == rowArray_Orig.Length)
            {
                return ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED;
            }
            // Each row goes through DeleteStoredHistory, so its stored file is deleted before its
            // row.
            for (i = 0; i < rowArray_Orig.Length; ++i)
            {
                iRet = this.DeleteStoredHistory(rowArray_Orig[i].iID);
                if (0 != iRet)
                {
                    // A label-linked refusal keeps that row for renumbering; any other error stops
                    // the method, keeping the deletions already made.
                    if (ECProjectDatabaseManager.ECERROR_LABEL_RELATED_HISTORY != iRet)
                    {
                        return iRet;
                    }
                }
                else
                {
                    // Remembers that at least one row went away, which later forces the rename
                    // step even when the IDs look compact.
                    bStoredHistoryDeleted = true;
                }
            }

            // The rows left, smallest ID first, so each new ID is the row's 1-based position.
            DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                string.Empty, HISTORYROW_ID + " ASC");
            // If nothing is left, the result is 0 when rows were deleted and NO_NEED when the
            // table was not changed.
            if (0 == rowArray.Length)
            {
                if (bStoredHistoryDeleted)
                {
                    return 0;
                }
                else
                {
                    return ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED;
                }
            }

            // 変更の必要がない行を抽出する
            int[,] iIDVal = new int[rowArray.Length, 2];
            // Every remaining row gets a map entry, unlike CleanHistoryID, which has no
            // structured-storage test here. Remaining IDs 3 and 7 give (3,1) and (7,2).
            for (i = 0; i < rowArray.Length; ++i)
            {
                // 変更前の履歴IDを格納
                iIDVal[i, 0] = rowArray[i].iID;

                // 変更後の履歴IDを格納
                iIDVal[i, 1] = i + 1;
                // Rows that already hold their position keep their ID; the map still lists them
                // with equal old and new values.
                if (iIDVal[i, 0] != iIDVal[i, 1])
                {
                    rowArray[i].iID = iIDVal[i, 1];
                }
            }

            // 最後の行が変更不要で削除もなければ、HISTORYNOはすでにつめられており、変更が必要ではないのでエラーとする
            if (iIDVal[i - 1, 0] == iIDVal[i - 1, 1] && !bStoredHistoryDeleted)
            {
                // Skipped only when the last row's ID is unchanged and nothing was deleted; if
                // deletions happened, files are renamed even when all IDs match.
                return ECProjectDatabaseManager.ECOK_HISTORYID_NO_NEED;
            }

            // 保管済みファイルをバックアップファイルにする
            // バックアップファイルをリネームする
            // ヒストリ情報内の関連ラベルIDを置き換える
            iRet = this.m_cManager.m_cProjectdataMgr.RenameStoredProjectdataRealFile(iIDVal);
            // Files are renamed before labels are updated; on rename failure the labels keep the
            // old history IDs, while the rows already hold the new ones.
            if (0 != iRet)
            {
                return iRet;
            }
            // The label manager rewrites its iHistoryID links with the same map, so labels follow
            // their histories to the new IDs.
            iRet = this.m_cManager.m_cLabelMgr.ReplaceLinkLabelHistoryXMLLinkID("iHistoryID", iIDVal);

            return iRet;
        }

        /// <summary>
        /// 指定したプロジェクトデータ履歴のプロジェクトデータファイルを、
        /// データ格納場所（指定するパス）に読み込みます
        /// </summary>
        /// <param name="iHistoryID">プロジェクトデータ履歴ID</param>
        /// <param name="uiDataSize">プロジェクトデータのサイズ</param>
        /// <param name="ucDatabody">プロジェクトデータのデータ内容</param>
        /// <returns>処理結果</returns>
        public int ReadStoredProjectdataAtHistory(int iHistoryID, ref uint uiDataSize, ref byte[] ucDatabody)
        {
            // Unlike ReadProjectdataAtHistory, this sizes the output from the row's iFileSize
            // before reading.
            int iRet = 0;
            DSHISTORY.D_HistoryRow rowHistory;

            // D_HistoryRowデータ型のデータセットの生成
            try
            {
                DSHISTORY dsHISTORYtmp = new DSHISTORY();
                rowHistory = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の取得
            iRet = this.GetStoredHistoryInfo(iHistoryID, ref rowHistory);
            if (0 != iRet)
            {
                return iRet;
            }

            // The stored file size becomes the buffer length; for example iFileSize 2048 gives a
            // 2048-byte array, later filled by the read.
            uiDataSize = (uint)(rowHistory.iFileSize);
            ucDatabody = new byte[uiDataSize];

            // The read gets the prepared buffer and size by ref and may change either.
            iRet = this.m_cManager.m_cProjectdataMgr.ReadStoredProjectdataRealFile(
                iHistoryID,
                ref uiDataSize,
                ref ucDatabody);
            if (0 != iRet)
            {
                return iRet;
            }

            return 0;
        }

        /// <summary>
        /// 指定したプロジェクトデータが持つ履歴を取得して行オブジェクトを返します
        /// </summary>
        /// <param name="iProjectdataID">プロジェクトデータID</param>
        /// <param name="rowHistory">プロジェクトデータ履歴のローオブジェクト</param>
        /// <returns>処理結果</returns>
        public int GetStoredLatestHistoryInfo(int iProjectdataID, ref DSHISTORY.D_HistoryRow rowHistory)
        {
            // Picks one stored row for a project data item, allowing several.
            DSHISTORY.D_HistoryRow[] rowArray = new DSHISTORY.D_HistoryRow[0];

            rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(HISTORYROW_PROJECTDATAID, iProjectdataID));
            if (0 == rowArray.Length)
            {
                return ECProjectDatabaseManager.ECERROR_NO_HISTORY_INFORMATION_STORED;
            }

            // Takes the last row in the table's current order; there is no sort by time or ID
            // here.
            rowHistory = rowArray[rowArray.Length - 1];

            return 0;
        }

        /// <summary>
        /// XMLDB（保管用）を読み込んで、データセット オブジェクトにセットします
        /// </summary>
        /// <returns>処理結果</returns>
        public int ReadStoredXMLDB()
        {
            // Same path rule as ReadXMLDB, using "storedhistory.xml".
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, "storedhistory.xml");

            return this.m_cStoredHistoryXMLDBSupport.ReadXMLDB(szTargetFile, this.m_dsStoredHistory);
        }

        /// <summary>
        /// データセット オブジェクトを参照して、XMLDB（保管用）を保存します
        /// </summary>
        /// <returns>処理結果</returns>
        public int WriteStoredXMLDB()
        {
            // Stored-table version of WriteXMLDB: writes, arms FlushStoredXMLDB on success, then
            // applies the stored clean flag.
            int iRet = 0;
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, "storedhistory.xml");

            // The third argument is passed as false, as in WriteXMLDB.
            iRet = this.m_cStoredHistoryXMLDBSupport.WriteXMLDB(szTargetFile, this.m_dsStoredHistory, false);
            if (0 == iRet)
            {
                this.m_bWriteStoredXMLDB = true;
            }
            // 最終アクション
            if (m_bCleanFlagForStored == true)
            {
                // When m_bCleanFlagForStored is set, the stored table is emptied and replaced
                // after the write, whatever the write result.
                this.m_dsStoredHistory.Clear();
                this.m_dsStoredHistory = new DSHISTORY();
                this.m_bCleanFlagForStored = false;
                this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();
            }
            return iRet;
        }

        /// <summary>
        /// 指定したプロジェクトヒストリに対応する、プロジェクトデータファイルを削除します。
        /// <para>プロジェクトヒストリが履歴モードのときだけ有効。</para>
        /// </summary>
        /// <param name="iHistoryID">プロジェクトヒストリID</param>
        /// <returns>処理結果</returns>
        public int DeleteStoredDatabodyFile(int iHistoryID)
        {
            // Stored version of DeleteDatabodyFile: a missing stored history counts as success,
            // and otherwise the project data manager deletes the stored real file for the row's
            // ID.
            int iRet = 0;
            DSHISTORY.D_HistoryRow rowHistory;

            // D_HistoryRowデータ型のデータセットの生成
            try
            {
                DSHISTORY dsHISTORYtmp = new DSHISTORY();
                rowHistory = dsHISTORYtmp.D_History.NewD_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_HISTORYIDMAXOVER_ERR;
            }

            // ヒストリ情報の取得
            iRet = this.GetStoredHistoryInfo(iHistoryID, ref rowHistory);
            if (0 != iRet)
            {
                // No stored row means no stored file to delete, so DeleteStoredHistory can
                // continue.
                if (ECProjectDatabaseManager.ECERROR_NO_HISTORY_INFORMATION_STORED == iRet)
                {
                    return 0;
                }
                else
                {
                    return iRet;
                }
            }

            //プロジェクトデータ実ファイルの削除
            iRet = this.m_cManager.m_cProjectdataMgr.DeleteStoredProjectdataRealFile(rowHistory.iID);
            if (0 != iRet)
            {
                return iRet;
            }

            return 0;
        }


        /// <summary>
        /// ヒストリXMLDB情報内に指定されたフィールド名称に指定されたID値が存在するか判定します
        /// </summary>
        /// <param name="szFieldName">フィールド名称</param>
        /// <param name="iID">フィールドIDの値</param>
        /// <returns>true:フィールドIDの値が存在した、false:フィールドIDの値が存在しなかった</returns>
        public bool CheckStoredHistoryXMLLinkID(string szFieldName, int iID)
        {
            // True when any stored row has iID in the named column; the filter works like
            // CheckHistoryXMLLinkID on the working table.
            DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                ECDataSetSupport.GetSelectStr(szFieldName, iID));
            if (0 != rowArray.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ヒストリXMLDB情報内に指定されたフィールド名称の値を指定されたID値へ置き換えます
        /// </summary>
        /// <param name="szFieldName">フィールド名称</param>
        /// <param name="iID">[,]に指定したフィールドIDの値 [,0]：変更前の対象フィールドID値、[,1]：変更後の対象フィールドID値</param>
        /// <returns>処理結果</returns>
        public int ReplaceStoredHistoryXMLLinkID(string szFieldName, int[,] iID)
        {
            // Same pair handling as ReplaceHistoryXMLLinkID: n = Length / 2 pairs applied in
            // order, equal pairs skipped, and only the three constant columns allowed once a row
            // matches.
            for (int i = 0; i < (iID.Length / 2); i++)
            {
                if (iID[i, 0] != iID[i, 1])
                {
                    DSHISTORY.D_HistoryRow[] rowArray = (DSHISTORY.D_HistoryRow[])this.m_dsStoredHistory.D_History.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                    for (int j = 0; j < rowArray.Length; j++)
                    {
                        switch (szFieldName)
                        {
                            case HISTORYROW_ID:
                                rowArray[j].iID = iID[i, 1];
                                break;
                            case HISTORYROW_PROJECTDATAID:
                                rowArray[j].iProjectdataID = iID[i, 1];
                                break;
                            case HISTORYROW_EDITOR:
                                rowArray[j].iEditor = iID[i, 1];
                                break;
                            default:
                                return ECProjectDatabaseManager.ECERROR_SYSTEM_ERROR;
                        }
                    }
                }
            }

            // Marks the stored table changed once after all replacements.
            this.m_cStoredHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// XMLDBファイルが保存された一時ファイルを、そのファイルパスへ上書きコピーします
        /// </summary>
        /// <returns>処理結果</returns>
        public int FlushStoredXMLDB()
        {
            int iRet = 0;
            // Runs only after a successful WriteStoredXMLDB; otherwise returns 0 at once.
            if (true == m_bWriteStoredXMLDB)
            {
                string szTargetFile = string.Empty;
                this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
                szTargetFile = Path.Combine(szTargetFile, "storedhistory.xml");

                // The flag is cleared only when the support object's flush succeeds, so a failure
                // can be retried.
                iRet = this.m_cStoredHistoryXMLDBSupport.FlushXMLDB(szTargetFile);
                if (0 == iRet)
                {
                    this.m_bWriteStoredXMLDB = false;
                }
            }

            return iRet;
        }
        #endregion
        #endregion
    }
}
