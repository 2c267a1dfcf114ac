using System;
using System.Collections.Generic;
using System.IO;

namespace NorviLia
{
    /// <summary>
    /// Keeps the labels (label.xml) and the label links (labellink.xml) of the open project in
    /// memory. A link row ties a label to one stored history (iHistoryID) or to one project data
    /// item (iProjectdataID); the other column stays empty. Edits only mark the data set as
    /// updated; the caller writes the files.
    /// </summary>
    public class ECLabelManager
    {
        /// <summary>
        /// Lock file of label.xml, the same name every other lock taker uses.
        /// </summary>
        public const string LABEL_XML_DUP = ECDefine.XMLDBDUPNAME_PROJECTLABEL;
        /// <summary>
        /// First argument of GetLabelList: every label, in stored order.
        /// </summary>
        public const int SCRAPFLAG_OFFSCRAP_SEARCH = ECDefine.ESPRJ2_LABELSORT_NONE;

        private const string LABELROW_ID = "iID";
        private const string LABELROW_EDITOR = "iEditor";
        private const string LINKROW_LABELID = "iLabelID";
        private const string LINKROW_HISTORYID = "iHistoryID";
        private const string LINKROW_PROJECTDATAID = "iProjectdataID";

        private ECProjectDatabaseManager m_cManager;

        private DSLABEL m_dsLabel;
        private ECXMLDBSupport m_cLabelXMLDBSupport;

        private DSLINKLABELHISTORY m_dsLinkLabelHistory;
        private ECXMLDBSupport m_cLinkLabelHistoryXMLDBSupport;

        public ECLabelManager(ECProjectDatabaseManager cManager)
        {
            this.m_cManager = cManager;
            this.m_dsLabel = new DSLABEL();
            this.m_dsLabel.Clear();
            this.m_dsLabel.CaseSensitive = false;
            this.m_dsLinkLabelHistory = new DSLINKLABELHISTORY();
            this.m_dsLinkLabelHistory.Clear();
            this.m_dsLinkLabelHistory.CaseSensitive = false;
            this.m_cLabelXMLDBSupport = new ECXMLDBSupport();
            this.m_cLinkLabelHistoryXMLDBSupport = new ECXMLDBSupport();
        }

        #region other method

        public void Initialize()
        {
            this.m_cLabelXMLDBSupport.InitializeLastUpdateTime();
            this.m_cLinkLabelHistoryXMLDBSupport.InitializeLastUpdateTime();
            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();
            this.m_dsLabel.Clear();
            this.m_dsLinkLabelHistory.Clear();
        }

        #endregion

        #region label

        /// <summary>
        /// Every mode returns every label, unsorted, in stored order.
        /// </summary>
        public int GetLabelList(int iMode, ref DSLABEL.D_LabelRow[] rowLabel)
        {
            rowLabel = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select();

            return 0;
        }

        public int GetLabelInfo(int iLabelID, ref DSLABEL.D_LabelRow rowLabel)
        {
            DSLABEL.D_LabelRow[] rowArray = null;
            int iRet = SelectLabel(iLabelID, ref rowArray);
            if (0 != iRet)
            {
                return iRet;
            }

            rowLabel = rowArray[0];

            return 0;
        }

        /// <summary>
        /// Every mode (0 to 3: standard, update, editor, all) sets the name and the comment, each
        /// only when set in rowLabel.
        /// </summary>
        public int SetLabelInfo(int iLabelID, int iSetLabelMode, DSLABEL.D_LabelRow rowLabel)
        {
            DSLABEL.D_LabelRow[] rowArray = null;
            int iRet = SelectLabel(iLabelID, ref rowArray);
            if (0 != iRet)
            {
                return iRet;
            }

            if (false == rowLabel.IsNull("szName"))
            {
                rowArray[0].szName = rowLabel.szName;
            }
            if (false == rowLabel.IsNull("szComment"))
            {
                rowArray[0].szComment = rowLabel.szComment;
            }

            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Adds the label in memory only; the caller writes label.xml. The creator is the current
        /// user (0 when nobody is logged in).
        /// </summary>
        public int CreateLabel(string szName, string szComment, ref int iLabelID)
        {
            int iEditor = 0;
            int iCreateLabelID = 0;
            DSLABEL.D_LabelRow rowLabel;

            try
            {
                rowLabel = this.m_dsLabel.D_Label.NewD_LabelRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            iCreateLabelID = ECDataSetSupport.GetID(this.m_dsLabel, ECDefine.TABLENAME_LABEL);
            // Casting to uint makes every negative ID exceed LABEL_MAXVALUE.
            if (ECDefine.LABEL_MAXVALUE < (uint)iCreateLabelID)
            {
                return ECErrorDefine.ESDB2_LABELIDMAXOVER_ERR;
            }

            this.m_cManager.m_cUserMgr.GetCurrentUser(ref iEditor);

            rowLabel.iID = iCreateLabelID;
            rowLabel.szName = szName;
            rowLabel.szComment = szComment;
            rowLabel.iEditor = iEditor;
            rowLabel.dtCreateDate = System.DateTime.Now;

            this.m_dsLabel.D_Label.AddD_LabelRow(rowLabel);
            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();

            iLabelID = iCreateLabelID;

            return 0;
        }

        /// <summary>
        /// Removes the label and every link row of it, so that the stored histories it held are
        /// no longer reported as related. An unknown ID returns LABELNOTEXIST.
        /// </summary>
        public int DeleteLabel(int iLabelID)
        {
            DSLABEL.D_LabelRow[] rowArray = null;
            int iRet = SelectLabel(iLabelID, ref rowArray);
            if (0 != iRet)
            {
                return iRet;
            }

            DeleteLinkRows(ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iLabelID));

            rowArray[0].Delete();
            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Clears both tables, so no label is left pointing at a cleared history.
        /// </summary>
        public int DeleteAllLabel()
        {
            this.m_dsLabel.D_Label.Clear();
            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();
            this.m_dsLinkLabelHistory.L_Label_History.Clear();
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// The latest label is the one with the highest ID (IDs are given in ascending order);
        /// 0 when there is no label. This is an ID, not a result code.
        /// </summary>
        public int GetLatestLabelID()
        {
            DSLABEL.D_LabelRow[] rowArray = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select(
                LABELROW_ID + " > 0", LABELROW_ID + " DESC");
            if (0 == rowArray.Length)
            {
                return 0;
            }

            return rowArray[0].iID;
        }

        /// <summary>
        /// Renumbers the labels 1..n in ascending ID order and rewrites the label IDs of the link
        /// rows with the same map, and moves the label snapshots in the expanded _storedhdb
        /// (caller decompresses and packs it back) to the new IDs. Returns NOTNEEDCLEAN
        /// (ESDB2_NOTNEEDCLEAN_MESSEAGE), which the caller counts as success without writing, when the IDs are
        /// already 1..n.
        /// </summary>
        public int CleanLabelID()
        {
            int iRet = 0;
            string szStorage = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szStorage);
            szStorage = Path.Combine(szStorage, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME);
            DSLABEL.D_LabelRow[] rowArray = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select(
                string.Empty, LABELROW_ID + " ASC");
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;
            }

            // With ascending, distinct, positive IDs, a last ID equal to the count means every
            // row is already numbered 1..n.
            if (rowArray[rowArray.Length - 1].iID == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE;
            }

            // New IDs never exceed old ones, so a rewritten link ID (or snapshot name) is never met
            // again by a later row.
            for (int i = 0; i < rowArray.Length; ++i)
            {
                int iOldID = rowArray[i].iID;
                int iNewID = i + 1;
                if (iOldID != iNewID)
                {
                    iRet = ECProjectdataManager.LocalMoveRealFile(szStorage, iOldID + "_" + ECDefine.XMLDBNAME_PROJECTDATAPROTECTION, iNewID + "_" + ECDefine.XMLDBNAME_PROJECTDATAPROTECTION);
                    if (0 != iRet)
                    {
                        return iRet;
                    }
                    iRet = ECProjectdataManager.LocalMoveRealFile(szStorage, iOldID + "_" + ECDefine.XMLDBNAME_SECURITYLEVEL, iNewID + "_" + ECDefine.XMLDBNAME_SECURITYLEVEL);
                    if (0 != iRet)
                    {
                        return iRet;
                    }

                    DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                        ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iOldID));
                    for (int j = 0; j < rowLink.Length; j++)
                    {
                        rowLink[j].iLabelID = iNewID;
                    }
                    rowArray[i].iID = iNewID;
                }
            }

            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        public bool CheckLabelXMLLinkID(string szFieldName, int iID)
        {
            DSLABEL.D_LabelRow[] rowArray = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select(
                ECDataSetSupport.GetSelectStr(szFieldName, iID));
            if (0 != rowArray.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// iID is n x 2: [i,0] old value, [i,1] new value. Equal pairs are skipped and the pairs
        /// apply in order. A new value of 0 is allowed (deleted users).
        /// </summary>
        public int ReplaceLabelXMLLinkID(string szFieldName, int[,] iID)
        {
            for (int i = 0; i < (iID.Length / 2); i++)
            {
                if (iID[i, 0] != iID[i, 1])
                {
                    DSLABEL.D_LabelRow[] rowArray = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                    for (int j = 0; j < rowArray.Length; j++)
                    {
                        switch (szFieldName)
                        {
                            case LABELROW_EDITOR:
                                rowArray[j].iEditor = iID[i, 1];
                                break;
                            default:
                                return ECProjectDatabaseManager.ECERROR_SYSTEM_ERROR;
                        }
                    }
                }
            }

            this.m_cLabelXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        #endregion

        #region label link

        /// <summary>
        /// Adds one link in memory; calls of one batch add up until the caller writes.
        /// </summary>
        public int AppendProjectdataToLabel(int iProjectdataID, int iLabelID)
        {
            return AppendLink(LINKROW_PROJECTDATAID, iProjectdataID, iLabelID);
        }

        /// <summary>
        /// iHistoryID is a stored history ID.
        /// </summary>
        public int AppendHistoryToLabel(int iHistoryID, int iLabelID)
        {
            return AppendLink(LINKROW_HISTORYID, iHistoryID, iLabelID);
        }

        public int RemoveHistoryFromLabel(int iHistoryID, int iLabelID)
        {
            DSLABEL.D_LabelRow[] rowArray = null;
            int iRet = SelectLabel(iLabelID, ref rowArray);
            if (0 != iRet)
            {
                return iRet;
            }

            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iLabelID) + " AND " + ECDataSetSupport.GetSelectStr(LINKROW_HISTORYID, iHistoryID));
            if (0 == rowLink.Length)
            {
                return ECErrorDefine.ESDB2_LINKLABELHISTORYNOTEXIST_ERR;
            }
            if (1 != rowLink.Length)
            {
                return ECErrorDefine.ESDB2_LINKLABELHISTORYMULTIEXIST_ERR;
            }

            rowLink[0].Delete();
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// The label itself is not checked: the caller reads only the link DB.
        /// </summary>
        public int GetHistoryIDListRelatedLabel(int iLabelID, ref int[] iHistoryID)
        {
            int[] iProjectdataID = null;

            GetLinkIDList(iLabelID, ref iProjectdataID, ref iHistoryID);
            return 0;
        }

        public int GetProjectdataIDListRelatedLabel(int iLabelID, ref int[] iProjectdataID)
        {
            int[] iHistoryID = null;

            GetLinkIDList(iLabelID, ref iProjectdataID, ref iHistoryID);
            return 0;
        }

        /// <summary>
        /// A link row holds either a project data ID or a history ID, so the
        /// two lists are filled independently from one pass, each with the IDs of its kind in
        /// link order, and need not have the same length.
        /// </summary>
        public int GetProjectdataIDListHistoryIDListRelatedLabel(int iLabelID, ref int[] iProjectdataID, ref int[] iHistoryID)
        {
            GetLinkIDList(iLabelID, ref iProjectdataID, ref iHistoryID);
            return 0;
        }

        /// <summary>
        /// The caller holds no lock and writes nothing, so each project data
        /// item linked to the label is restored through ECProjectDatabaseManager.RestoreProjectdata,
        /// which locks, checks and writes by itself. Items that are not scrapped or no longer
        /// exist have nothing to restore and are passed over.
        /// </summary>
        public int RestoreProjectdataRelatedLabel(int iLabelID)
        {
            int iRet = 0;
            int[] iProjectdataID = null;
            int[] iHistoryID = null;

            GetLinkIDList(iLabelID, ref iProjectdataID, ref iHistoryID);
            for (int i = 0; i < iProjectdataID.Length; i++)
            {
                iRet = this.m_cManager.RestoreProjectdata(iProjectdataID[i]);
                if ((0 != iRet)
                    && (ECErrorDefine.ESDB2_PROJECTDATANOTSCRAP_ERR != iRet)
                    && (ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR != iRet))
                {
                    return iRet;
                }
            }

            return 0;
        }

        /// <summary>
        /// Drops every link row of the label (the label row stays), then deletes the stored
        /// histories no other label holds, with their bodies in the expanded _storedhdb that the
        /// caller packs back. storedhistory.xml is read and written here.
        /// </summary>
        public int DeleteHistoryRelatedLabel(int iLabelID)
        {
            int iRet = 0;
            int[] iProjectdataID = null;
            int[] iHistoryID = null;

            GetLinkIDList(iLabelID, ref iProjectdataID, ref iHistoryID);
            DeleteLinkRows(ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iLabelID));

            iRet = this.m_cManager.m_cHistoryMgr.ReadStoredXMLDB();
            if (0 != iRet)
            {
                return iRet;
            }
            for (int i = 0; i < iHistoryID.Length; i++)
            {
                // A history another label still holds is kept.
                iRet = this.m_cManager.m_cHistoryMgr.DeleteStoredHistory(iHistoryID[i]);
                if ((0 != iRet) && (ECProjectDatabaseManager.ECERROR_LABEL_RELATED_HISTORY != iRet))
                {
                    return iRet;
                }
            }

            return this.m_cManager.m_cHistoryMgr.WriteStoredXMLDB();
        }

        public bool CheckProjectdataRelatedLabel(int iProjectdataID)
        {
            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                ECDataSetSupport.GetSelectStr(LINKROW_PROJECTDATAID, iProjectdataID));
            if (0 != rowLink.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// iHistoryID is a stored history ID.
        /// </summary>
        public bool CheckHistoryRelatedLabel(int iHistoryID)
        {
            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                ECDataSetSupport.GetSelectStr(LINKROW_HISTORYID, iHistoryID));
            if (0 != rowLink.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same pair rules as ReplaceLabelXMLLinkID, on the link table.
        /// </summary>
        public int ReplaceLinkLabelHistoryXMLLinkID(string szFieldName, int[,] iID)
        {
            for (int i = 0; i < (iID.Length / 2); i++)
            {
                if (iID[i, 0] != iID[i, 1])
                {
                    DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                    for (int j = 0; j < rowLink.Length; j++)
                    {
                        switch (szFieldName)
                        {
                            case LINKROW_HISTORYID:
                                rowLink[j].iHistoryID = iID[i, 1];
                                break;
                            default:
                                return ECProjectDatabaseManager.ECERROR_SYSTEM_ERROR;
                        }
                    }
                }
            }

            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        #endregion

        #region XMLDB

        public int ReadXMLDB()
        {
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, ECDefine.XMLDBNAME_PROJECTLABEL);

            return this.m_cLabelXMLDBSupport.ReadXMLDB(szTargetFile, this.m_dsLabel);
        }

        public int WriteXMLDB()
        {
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, ECDefine.XMLDBNAME_PROJECTLABEL);

            return this.m_cLabelXMLDBSupport.WriteXMLDB(szTargetFile, this.m_dsLabel, false);
        }

        public int ReadLinkLabelHistoryXMLDB()
        {
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, ECDefine.XMLDBNAME_LINKLABELHISTORY);

            return this.m_cLinkLabelHistoryXMLDBSupport.ReadXMLDB(szTargetFile, this.m_dsLinkLabelHistory);
        }

        public int WriteLinkLabelHistoryXMLDB()
        {
            string szTargetFile = string.Empty;
            this.m_cManager.m_cProjectMgr.GetProjectFullPath(ref szTargetFile);
            szTargetFile = Path.Combine(szTargetFile, ECDefine.XMLDBNAME_LINKLABELHISTORY);

            return this.m_cLinkLabelHistoryXMLDBSupport.WriteXMLDB(szTargetFile, this.m_dsLinkLabelHistory, false);
        }

        #endregion

        #region private method

        private int SelectLabel(int iLabelID, ref DSLABEL.D_LabelRow[] rowArray)
        {
            DSLABEL.D_LabelRow[] rowSelect = (DSLABEL.D_LabelRow[])this.m_dsLabel.D_Label.Select(
                ECDataSetSupport.GetSelectStr(LABELROW_ID, iLabelID));
            if (0 == rowSelect.Length)
            {
                return ECErrorDefine.ESDB2_LABELNOTEXIST_ERR;
            }
            if (1 != rowSelect.Length)
            {
                return ECErrorDefine.ESDB2_LABELMULTIEXIST_ERR;
            }
            rowArray = rowSelect;

            return 0;
        }

        /// <summary>
        /// The label must exist; the same link twice is refused.
        /// </summary>
        private int AppendLink(string szFieldName, int iID, int iLabelID)
        {
            DSLABEL.D_LabelRow[] rowArray = null;
            int iRet = SelectLabel(iLabelID, ref rowArray);
            if (0 != iRet)
            {
                return iRet;
            }

            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iLabelID) + " AND " + ECDataSetSupport.GetSelectStr(szFieldName, iID));
            if (0 != rowLink.Length)
            {
                return ECErrorDefine.ESDB2_LINKLABELHISTORYEXIST_ERR;
            }

            DSLINKLABELHISTORY.L_Label_HistoryRow rowNewLink;
            try
            {
                rowNewLink = this.m_dsLinkLabelHistory.L_Label_History.NewL_Label_HistoryRow();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            rowNewLink.iLabelID = iLabelID;
            rowNewLink[szFieldName] = iID;

            this.m_dsLinkLabelHistory.L_Label_History.AddL_Label_HistoryRow(rowNewLink);
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        private void DeleteLinkRows(string szSelect)
        {
            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(szSelect);
            for (int i = 0; i < rowLink.Length; i++)
            {
                rowLink[i].Delete();
            }
            this.m_cLinkLabelHistoryXMLDBSupport.SetUpdatedDataSetFlag();
        }

        /// <summary>
        /// Both ID lists of the label's link rows, from one pass, link order kept.
        /// </summary>
        private void GetLinkIDList(int iLabelID, ref int[] iProjectdataID, ref int[] iHistoryID)
        {
            List<int> listProjectdataID = new List<int>();
            List<int> listHistoryID = new List<int>();

            DSLINKLABELHISTORY.L_Label_HistoryRow[] rowLink = (DSLINKLABELHISTORY.L_Label_HistoryRow[])this.m_dsLinkLabelHistory.L_Label_History.Select(
                ECDataSetSupport.GetSelectStr(LINKROW_LABELID, iLabelID));
            for (int i = 0; i < rowLink.Length; i++)
            {
                if (false == rowLink[i].IsNull(LINKROW_PROJECTDATAID))
                {
                    listProjectdataID.Add(rowLink[i].iProjectdataID);
                }
                if (false == rowLink[i].IsNull(LINKROW_HISTORYID))
                {
                    listHistoryID.Add(rowLink[i].iHistoryID);
                }
            }

            iProjectdataID = listProjectdataID.ToArray();
            iHistoryID = listHistoryID.ToArray();
        }

        #endregion
    }
}
