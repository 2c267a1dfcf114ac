/*
 * Holds three XML-backed tables in memory (the project data list, protection rows per security
 * level and project data pair, and checkouts) plus a protection snapshot for one label, and moves
 * data bodies in and out of structured storages whose element names are history IDs. Each table
 * has its own ECXMLDBSupport object and a write flag. Edit methods change rows and then call
 * SetUpdatedDataSetFlag. Write* saves a table and sets its flag, and Flush* acts only while that
 * flag is set, so a write must come before its flush. All paths come from the owning manager's
 * project manager: the project folder for the XML files and project bodies, and the project temp
 * folder for label snapshots and stored bodies.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;

namespace NorviLia
{
    /// <summary>
    /// Keeps the project data list (projectdatalist.xml), the data protection (dataprotection.xml)
    /// and the checkouts (checkout.xml) in memory, and reads and writes the data bodies kept in the
    /// compound files _hdb (project folder) and _storedhdb (expanded copy in the project temp
    /// folder). Edits only mark the data set as updated; callers take the lock files and write.
    /// </summary>
    public class ECProjectdataManager
    {
        /// <summary>
        /// Public copies of the ECDefine dup names for the project data list and checkout files, so
        /// code outside this class can refer to them through this type.
        /// </summary>
        public const string PROJECTDATA_XML_DUP = ECDefine.XMLDBDUPNAME_PROJECTDATALIST;
        public const string PROJECTDATA_CHECKOUT_XML_DUP = ECDefine.XMLDBDUPNAME_CHECKOUT;

        /// <summary>
        /// Column names used to build Select strings, so they must match the typed data set
        /// columns. PROJECTDATAROW_CREATER is the only field ReplaceProjectdataXMLLinkID accepts,
        /// and PROTECTIONROW_SECURITYLEVELID is the only one ReplaceProjectdataProtectionXMLLinkID
        /// accepts.
        /// </summary>
        private const string PROJECTDATAROW_ID = "iID";
        private const string PROJECTDATAROW_NAME = "szName";
        private const string PROJECTDATAROW_CREATER = "iCreaterID";
        private const string PROTECTIONROW_PROJECTDATAID = "iProjectdataID";
        private const string PROTECTIONROW_SECURITYLEVELID = "iSecuritylevelID";
        /// <summary>
        /// Has the same text as PROTECTIONROW_PROJECTDATAID but is used only against the checkout
        /// table.
        /// </summary>
        private const string CHECKOUTROW_PROJECTDATAID = "iProjectdataID";

        /// <summary>
        /// Owning database manager. Paths, the current user, security levels and label relations
        /// all come through its m_cProjectMgr, m_cUserMgr and m_cLabelMgr members.
        /// </summary>
        private ECProjectDatabaseManager m_cManager;

        /// <summary>
        /// Each in-memory data set below is paired with its own ECXMLDBSupport. The matching Read,
        /// Write and Flush methods pass through that object, and the edit methods notify it with
        /// SetUpdatedDataSetFlag.
        /// </summary>
        private DSPROJECTDATA m_dsProjectdata;
        private ECXMLDBSupport m_cProjectdataXMLDBSupport;

        /// <summary>
        /// Live protection rows, at most one per security level and project data pair when added
        /// through AddProjectdataProtection, which refuses a second row for the same pair.
        /// </summary>
        private DSPROJECTDATAPROTECTION m_dsProjectdataProtection;
        private ECXMLDBSupport m_cProjectdataProtectionXMLDBSupport;

        // Snapshot of the protection for one label, read from <labelID>_dataprotection.xml.
        private DSPROJECTDATAPROTECTION m_dsStoredProjectdataProtection;
        /// <summary>
        /// A separate support instance from the live protection one, so the label snapshot and
        /// dataprotection.xml never share one support object's state.
        /// </summary>
        private ECXMLDBSupport m_cStoredProjectdataProtectionXMLDBSupport;

        private DSCHECKOUT m_dsCheckout;
        private ECXMLDBSupport m_cCheckoutXMLDBSupport;

        /// <summary>
        /// Set by a successful Write* of the matching table and cleared by a successful Flush*.
        /// While a flag is false, the matching Flush* method does nothing and returns 0.
        /// </summary>
        private bool m_bWriteProjectdataXMLDB;
        private bool m_bWriteProjectdataProtectionXMLDB;
        private bool m_bWriteCheckoutXMLDB;

        private bool m_bCheckoutExtraMode;

        // When true, the next WriteProjectdataProtectionXMLDB drops the in-memory protection data.
        public bool m_bCleanProjectdataProtectionFlag;

        /// <summary>
        /// Creates empty data sets and support objects without reading any file, so every table
        /// stays empty until a Read* method fills it.
        /// </summary>
        public ECProjectdataManager(ECProjectDatabaseManager cManager)
        {
            m_cManager = cManager;

            m_dsProjectdata = new DSPROJECTDATA();
            m_dsProjectdata.Clear();
            // Data names are file names; Select on them ignores case.
            m_dsProjectdata.CaseSensitive = false;

            m_dsProjectdataProtection = new DSPROJECTDATAPROTECTION();
            m_dsProjectdataProtection.Clear();
            m_dsStoredProjectdataProtection = new DSPROJECTDATAPROTECTION();
            m_dsStoredProjectdataProtection.Clear();

            m_dsCheckout = new DSCHECKOUT();
            m_dsCheckout.Clear();

            m_cProjectdataXMLDBSupport = new ECXMLDBSupport();
            m_cProjectdataProtectionXMLDBSupport = new ECXMLDBSupport();
            m_cStoredProjectdataProtectionXMLDBSupport = new ECXMLDBSupport();
            m_cCheckoutXMLDBSupport = new ECXMLDBSupport();

            m_bWriteProjectdataXMLDB = false;
            m_bWriteProjectdataProtectionXMLDB = false;
            m_bWriteCheckoutXMLDB = false;
            m_bCheckoutExtraMode = false;
            m_bCleanProjectdataProtectionFlag = false;
        }

        #region other method

        /// <summary>
        /// Empties all four tables and resets all four support objects. The write flags and the
        /// checkout extra mode are left as they are, so a write still waiting for its flush
        /// survives this call.
        /// </summary>
        public void Initialize()
        {
            m_cProjectdataXMLDBSupport.InitializeLastUpdateTime();
            m_cProjectdataProtectionXMLDBSupport.InitializeLastUpdateTime();
            m_cStoredProjectdataProtectionXMLDBSupport.InitializeLastUpdateTime();
            m_cCheckoutXMLDBSupport.InitializeLastUpdateTime();

            // Each support object is flagged the same way an edit flags it, for all four tables at
            // once.
            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();
            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();
            m_cStoredProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();
            m_cCheckoutXMLDBSupport.SetUpdatedDataSetFlag();

            m_dsProjectdata.Clear();
            m_dsProjectdataProtection.Clear();
            m_dsStoredProjectdataProtection.Clear();
            m_dsCheckout.Clear();

            // Drops a clean request made before the reset, so the next
            // WriteProjectdataProtectionXMLDB keeps its data set.
            m_bCleanProjectdataProtectionFlag = false;
        }

        public bool GetCheckoutExtraMode()
        {
            return m_bCheckoutExtraMode;
        }

        /// <summary>
        /// Computes the MD5 digest of ucData and returns it in szMD5 as Base64. A 16-byte digest
        /// always encodes to 24 characters ending in "==". If MD5.Create throws, the allocation
        /// error is returned and szMD5 keeps its previous value.
        /// </summary>
        public int GetMD5Val(byte[] ucData, ref string szMD5)
        {
            MD5 md5;
            try
            {
                md5 = MD5.Create();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            // Base64 of the hash, as GetPasswordHashValue in ECUserManager.
            szMD5 = Convert.ToBase64String(md5.ComputeHash(ucData));
            md5.Dispose();

            return 0;
        }

        #endregion

        #region IOInterface

        /// <summary>
        /// Loads projectdatalist.xml from the project folder into m_dsProjectdata through its
        /// support object, and passes that object's return code through unchanged.
        /// </summary>
        public int ReadProjectdataXMLDB()
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATALIST);

            return m_cProjectdataXMLDBSupport.ReadXMLDB(szPath, m_dsProjectdata);
        }

        /// <summary>
        /// Saves the project data list to its file and, on success, records a pending flush for
        /// FlushProjectdataXMLDB to complete. A failed write leaves any earlier pending state as it
        /// was.
        /// </summary>
        public int WriteProjectdataXMLDB()
        {
            int iRet = 0;
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATALIST);

            iRet = m_cProjectdataXMLDBSupport.WriteXMLDB(szPath, m_dsProjectdata, false);
            if (iRet == 0)
            {
                m_bWriteProjectdataXMLDB = true;
            }

            return iRet;
        }

        /// <summary>
        /// Calls FlushXMLDB only when WriteProjectdataXMLDB has succeeded since the last successful
        /// flush; otherwise it returns 0 at once. A failing flush keeps the flag set, so a later
        /// call tries again.
        /// </summary>
        public int FlushProjectdataXMLDB()
        {
            int iRet = 0;

            if (m_bWriteProjectdataXMLDB)
            {
                string szPath = string.Empty;
                m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
                szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATALIST);

                iRet = m_cProjectdataXMLDBSupport.FlushXMLDB(szPath);
                if (iRet == 0)
                {
                    m_bWriteProjectdataXMLDB = false;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Same pattern as ReadProjectdataXMLDB, for dataprotection.xml in the project folder.
        /// </summary>
        public int ReadProjectdataProtectionXMLDB()
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATAPROTECTION);

            return m_cProjectdataProtectionXMLDBSupport.ReadXMLDB(szPath, m_dsProjectdataProtection);
        }

        /// <summary>
        /// Writes dataprotection.xml and, like WriteProjectdataXMLDB, records a pending flush on
        /// success.
        /// </summary>
        public int WriteProjectdataProtectionXMLDB()
        {
            int iRet = 0;
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATAPROTECTION);

            iRet = m_cProjectdataProtectionXMLDBSupport.WriteXMLDB(szPath, m_dsProjectdataProtection, false);
            if (iRet == 0)
            {
                m_bWriteProjectdataProtectionXMLDB = true;
            }
            // The clean step runs whether or not the write succeeded.
            if (m_bCleanProjectdataProtectionFlag)
            {
                // The old data set is cleared and replaced by a new empty instance, so every
                // permission check on the live table answers false until dataprotection.xml is
                // read again. The support object is then flagged as after an edit.
                m_dsProjectdataProtection.Clear();
                m_dsProjectdataProtection = new DSPROJECTDATAPROTECTION();
                m_bCleanProjectdataProtectionFlag = false;
                m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();
            }

            return iRet;
        }

        /// <summary>
        /// Same pattern as FlushProjectdataXMLDB, for dataprotection.xml.
        /// </summary>
        public int FlushProjectdataProtectionXMLDB()
        {
            int iRet = 0;

            if (m_bWriteProjectdataProtectionXMLDB)
            {
                string szPath = string.Empty;
                m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
                szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_PROJECTDATAPROTECTION);

                iRet = m_cProjectdataProtectionXMLDBSupport.FlushXMLDB(szPath);
                if (iRet == 0)
                {
                    m_bWriteProjectdataProtectionXMLDB = false;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Loads checkout.xml from the project folder into m_dsCheckout through the checkout
        /// support object.
        /// </summary>
        public int ReadProjectdataCheckoutXMLDB()
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_CHECKOUT);

            return m_cCheckoutXMLDBSupport.ReadXMLDB(szPath, m_dsCheckout);
        }

        /// <summary>
        /// Writes checkout.xml and records a pending flush on success.
        /// </summary>
        public int WriteProjectdataCheckoutXMLDB()
        {
            int iRet = 0;
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_CHECKOUT);

            // Also called on a manager that never read checkout.xml (export copies); the file
            // then gets the empty table.
            iRet = m_cCheckoutXMLDBSupport.WriteXMLDB(szPath, m_dsCheckout, false);
            if (iRet == 0)
            {
                m_bWriteCheckoutXMLDB = true;
            }

            return iRet;
        }

        /// <summary>
        /// Flushes checkout.xml only after a successful write, as the other Flush methods do.
        /// </summary>
        public int FlushProjectdataCheckoutXMLDB()
        {
            int iRet = 0;

            if (m_bWriteCheckoutXMLDB)
            {
                string szPath = string.Empty;
                m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
                szPath = Path.Combine(szPath, ECDefine.XMLDBNAME_CHECKOUT);

                iRet = m_cCheckoutXMLDBSupport.FlushXMLDB(szPath);
                if (iRet == 0)
                {
                    m_bWriteCheckoutXMLDB = false;
                }
            }

            return iRet;
        }

        #endregion

        #region Projectdata

        /// <summary>
        /// The returned array holds the live table rows, so changing an element changes the table
        /// itself.
        /// </summary>
        public int GetProjectdataList(ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata)
        {
            // Scrapped rows are included.
            rowProjectdata = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select();

            return 0;
        }

        /// <summary>
        /// Passes szFilter unchanged to DataTable.Select, where an empty filter returns every row.
        /// Names compare without regard to case because of the constructor setting.
        /// </summary>
        public int GetProjectdataList(string szFilter, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata)
        {
            rowProjectdata = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(szFilter);

            return 0;
        }

        /// <summary>
        /// For example, an attribute whose fields are all zero gives an empty select string and so
        /// every row. One with only a non-zero file type gives just the file type condition.
        /// </summary>
        public int GetProjectdataList(ulong ulProjectdataAttribute, ref DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata)
        {
            // Scrapped rows are included; a zero attribute field matches any value.
            string szSelect = LocalGetAttributeSelectStr(ulProjectdataAttribute);

            rowProjectdata = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(szSelect);

            return 0;
        }

        /// <summary>
        /// Finds the one row with the given ID, optionally narrowed by szFilter, which is appended
        /// in parentheses after AND: for filter F the select is the ID condition followed by " AND
        /// (F)". No row gives NOTEXIST, two or more give MULTIEXIST, and the edit methods below
        /// return these codes as they are.
        /// </summary>
        public int GetProjectdataInfo(int iProjectdataID, string szFilter, ref DSPROJECTDATA.D_ProjectdataRow rowProjectdata)
        {
            string szSelect = ECDataSetSupport.GetSelectStr(PROJECTDATAROW_ID, iProjectdataID);
            if (string.Empty != szFilter)
            {
                szSelect = szSelect + " AND (" + szFilter + ")";
            }

            DSPROJECTDATA.D_ProjectdataRow[] rowArray = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(szSelect);
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }
            if (1 < rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAMULTIEXIST_ERR;
            }
            // The live row of the table is handed out, as GetHistoryInfo does.
            rowProjectdata = rowArray[0];

            return 0;
        }

        /// <summary>
        /// Looks up by name in two steps: first the case-insensitive Select, then ExtractDataRow on
        /// the name column over the rows that Select found.
        /// </summary>
        public int GetProjectdataInfo(string szProjectdataName, string szFilter, ref DSPROJECTDATA.D_ProjectdataRow rowProjectdata)
        {
            string szSelect = ECDataSetSupport.GetSelectStr(PROJECTDATAROW_NAME, szProjectdataName);
            if (string.Empty != szFilter)
            {
                szSelect = szSelect + " AND (" + szFilter + ")";
            }

            DSPROJECTDATA.D_ProjectdataRow[] rowArray = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(szSelect);
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }
            int iColumn = m_dsProjectdata.D_Projectdata.Columns.IndexOf(PROJECTDATAROW_NAME);
            DataRow[] rowDigArray = null;
            // A false return from ExtractDataRow is reported as an allocation error. The number of
            // rows it leaves then decides between NOTEXIST, MULTIEXIST and success.
            if (!ECDataSetSupport.ExtractDataRow(iColumn, szProjectdataName, rowArray, ref rowDigArray))
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            if (0 == rowDigArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }
            if (1 < rowDigArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAMULTIEXIST_ERR;
            }
            rowProjectdata = (DSPROJECTDATA.D_ProjectdataRow)rowDigArray[0];

            return 0;
        }

        public int LookupProjectdataIDFromName(string szProjectdataName, ulong ulProjectdataAttribute, ref int iProjectdataID)
        {
            // The XMLDB is not re-read, scrapped rows are left out, a zero attribute field matches
            // any value, and the name matches without regard to case (no ExtractDataRow), so that
            // a case-only rename in RenameProjectdata finds the row itself.
            string szSelect = LocalAppendAnd(LocalGetAttributeSelectStr(ulProjectdataAttribute),
                ECDataSetSupport.GetSelectStr(PROJECTDATAROW_NAME, szProjectdataName)) + ECDataSetSupport.SCRAP_FALSE_AND;

            // Example: a zero attribute leaves only the name condition, with the not-scrapped
            // condition appended after it. A name held by one scrapped row and one live row
            // therefore resolves to the live row's ID.
            DSPROJECTDATA.D_ProjectdataRow[] rowArray = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(szSelect);
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTEXIST_ERR;
            }
            if (1 < rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAMULTIEXIST_ERR;
            }
            iProjectdataID = rowArray[0].iID;

            return 0;
        }

        /// <summary>
        /// Copies the caller's row values into a new row of this table, gives it an ID from
        /// ECDataSetSupport.GetID and adds it. The caller's own row is never added here.
        /// </summary>
        public int AddProjectdata(DSPROJECTDATA.D_ProjectdataRow rowProjectdata, ref int iProjectdataID)
        {
            int iID = 0;
            try
            {
                // The given row (of another data set) is copied into a new row of this table,
                // which gets the next free ID.
                DSPROJECTDATA.D_ProjectdataRow rowNew = m_dsProjectdata.D_Projectdata.NewD_ProjectdataRow();
                rowNew.ItemArray = rowProjectdata.ItemArray;
                iID = ECDataSetSupport.GetID(m_dsProjectdata, ECDefine.TABLENAME_PROJECTDATA);
                // The unsigned comparison also catches negative IDs: -1 becomes 4294967295, which
                // exceeds 2147483647 and returns RECORDIDMAXOVER.
                if ((uint)iID > (uint)Int32.MaxValue)
                {
                    return ECErrorDefine.ESDB2_RECORDIDMAXOVER_ERR;
                }
                rowNew.iID = iID;
                m_dsProjectdata.D_Projectdata.AddD_ProjectdataRow(rowNew);
            }
            catch
            {
                // Any exception in the copy, the ID lookup or the add is reported as ADDFAIL, and
                // in that case the table is not flagged as updated.
                return ECErrorDefine.ESDB2_PROJECTDATAADDFAIL_ERR;
            }

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            // iProjectdataID is set only on success.
            iProjectdataID = iID;

            return 0;
        }

        /// <summary>
        /// Unpacks the packed attribute into its five columns with the same masks and shifts that
        /// LocalGetAttributeSelectStr uses, so a row set from an attribute is found again by that
        /// attribute. Unlike the select, zero fields are written here as zero. Each field is
        /// truncated to its column type by the casts.
        /// </summary>
        public int SetProjectdataAttribute(int iProjectdataID, ulong ulProjectdataAttribute)
        {
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            rowProjectdata.ucProductType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_PRODUCTTYPE_MASK) >> ECDefine.ATTRIBUTE_PRODUCTTYPE_SHIFT);
            rowProjectdata.ucFolderType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERTYPE_MASK) >> ECDefine.ATTRIBUTE_FOLDERTYPE_SHIFT);
            rowProjectdata.uiFolderNo = (uint)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERNO_MASK) >> ECDefine.ATTRIBUTE_FOLDERNO_SHIFT);
            rowProjectdata.ucReserve = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_RESERVE_MASK) >> ECDefine.ATTRIBUTE_RESERVE_SHIFT);
            rowProjectdata.ucFileType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FILETYPE_MASK) >> ECDefine.ATTRIBUTE_FILETYPE_SHIFT);

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Only szName changes. Because names compare without regard to case, a case-only rename
        /// leaves Select results by name the same.
        /// </summary>
        public int RenameProjectdata(int iProjectdataID, string szNewProjectdataName)
        {
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            // The caller has checked the name, its uniqueness and the checkout, and renamed the
            // plain file; history rows keep the old name.
            rowProjectdata.szName = szNewProjectdataName;

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Scrapping keeps the row. Lookups that append SCRAP_FALSE_AND skip it, while
        /// GetProjectdataList and GetProjectdataInfo with an empty filter still return it.
        /// </summary>
        public int SetScrapFlagProjectdata(int iProjectdataID)
        {
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            rowProjectdata.bScrapFlag = true;

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Removes the row from the table rather than scrapping it. No checkout is consulted here.
        /// </summary>
        public int DeleteProjectdata(int iProjectdataID)
        {
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            // Protection rows are deleted by the caller.
            m_dsProjectdata.D_Projectdata.Rows.Remove(rowProjectdata);

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// A row whose bScrapFlag is null counts as not scrapped, so restoring it also fails with
        /// NOTSCRAP.
        /// </summary>
        public int RestoreProjectdata(int iProjectdataID)
        {
            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            // A row that is not scrapped is refused with NOTSCRAP. The name is not checked;
            // RestoreProjectdata recreates the missing protection rows afterwards.
            if (rowProjectdata.IsNull("bScrapFlag") || false == rowProjectdata.bScrapFlag)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTSCRAP_ERR;
            }
            rowProjectdata.bScrapFlag = false;

            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// bDeleteFlag starts false, so every early return, a lookup error included, reports that
        /// nothing was removed.
        /// </summary>
        public int DeleteProjectdataAndRelatedProjectdataProtection(int iProjectdataID, ref bool bDeleteFlag)
        {
            bDeleteFlag = false;

            DSPROJECTDATA.D_ProjectdataRow rowProjectdata = null;
            int iRet = GetProjectdataInfo(iProjectdataID, string.Empty, ref rowProjectdata);
            if (0 != iRet)
            {
                return iRet;
            }

            // A row that a label still refers to is kept, by the same label check as
            // DeleteProjectdata. The flag reports that the project data row was removed, which
            // decides whether the callers write projectdatalist.xml and dataprotection.xml.
            if (m_cManager.m_cLabelMgr.CheckProjectdataRelatedLabel(iProjectdataID))
            {
                return 0;
            }

            // All protection rows of the data, across every security level, are removed before the
            // data row. The protection table is flagged even when it held none.
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowProtection = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                ECDataSetSupport.GetSelectStr(PROTECTIONROW_PROJECTDATAID, iProjectdataID));
            for (int i = 0; i < rowProtection.Length; i++)
            {
                m_dsProjectdataProtection.L_ProjectdataProtection.Rows.Remove(rowProtection[i]);
            }
            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            m_dsProjectdata.D_Projectdata.Rows.Remove(rowProjectdata);
            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            bDeleteFlag = true;

            return 0;
        }

        /// <summary>
        /// Reports whether any project data row holds iID in the named column. Unlike
        /// ReplaceProjectdataXMLLinkID, this method accepts any column name.
        /// </summary>
        public bool CheckProjectdataXMLLinkID(string szFieldName, int iID)
        {
            DSPROJECTDATA.D_ProjectdataRow[] rowArray = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(
                ECDataSetSupport.GetSelectStr(szFieldName, iID));
            if (0 != rowArray.Length)
            {
                return true;
            }

            return false;
        }

        public int ReplaceProjectdataXMLLinkID(string szFieldName, int[,] iID)
        {
            if (PROJECTDATAROW_CREATER != szFieldName)
            {
                return ECErrorDefine.ESDB2_MODEWRONG_ERR;
            }

            // The rows of every pair are taken before any value is changed, so a new value equal
            // to a later pair's old value is not replaced again. A new value of 0 is set as 0.
            int iCount = iID.Length / 2;
            // Example for pairs {{5,7},{7,9}}: iID.Length is 4, so iCount is 2. Rows with creator
            // 5 and rows with creator 7 are both selected first. Then the first set becomes 7 and
            // the second 9, and the former 5 rows stay at 7.
            DSPROJECTDATA.D_ProjectdataRow[][] rowTargets = new DSPROJECTDATA.D_ProjectdataRow[iCount][];
            for (int i = 0; i < iCount; i++)
            {
                // A pair whose old and new values are equal keeps a null entry and is skipped in
                // the second loop.
                if (iID[i, 0] != iID[i, 1])
                {
                    rowTargets[i] = (DSPROJECTDATA.D_ProjectdataRow[])m_dsProjectdata.D_Projectdata.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                }
            }
            for (int i = 0; i < iCount; i++)
            {
                if (null == rowTargets[i])
                {
                    continue;
                }
                for (int j = 0; j < rowTargets[i].Length; j++)
                {
                    rowTargets[i][j].iCreaterID = iID[i, 1];
                }
            }

            // The table is flagged even when no row matched.
            m_cProjectdataXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        #endregion

        #region Projectdata protection

        /// <summary>
        /// Sets every permission column to true and the scrap flag to false on the caller's row.
        /// The ref parameter is never reassigned, and the row need not belong to this data set.
        /// </summary>
        public int SetProjectdataProtectionFullcontrol(ref DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection)
        {
            // Only the permission columns are set; the caller sets the two IDs.
            rowProjectdataProtection.bDataView = true;
            rowProjectdataProtection.bDataEdit = true;
            rowProjectdataProtection.bDataSave = true;
            rowProjectdataProtection.bListViewPermission = true;
            rowProjectdataProtection.bReadPermission = true;
            rowProjectdataProtection.bWritePermission = true;
            rowProjectdataProtection.bScrapFlag = false;

            return 0;
        }

        /// <summary>
        /// Refuses a second row for the same security level and data pair. Otherwise it adds a new
        /// row built from the given one.
        /// </summary>
        public int AddProjectdataProtection(DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection)
        {
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                LocalGetProtectionSelectStr(rowProjectdataProtection.iSecuritylevelID, rowProjectdataProtection.iProjectdataID));
            if (0 != rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONEXIST_ERR;
            }

            try
            {
                // A new row of this table gets the values; callers reuse their row object.
                DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowNew = m_dsProjectdataProtection.L_ProjectdataProtection.NewL_ProjectdataProtectionRow();
                rowNew.iProjectdataID = rowProjectdataProtection.iProjectdataID;
                rowNew.iSecuritylevelID = rowProjectdataProtection.iSecuritylevelID;
                LocalCopyProtectionColumns(rowProjectdataProtection, rowNew);
                // A null scrap flag in the source is stored as false, so rows added here always
                // carry a non-null flag.
                if (rowNew.IsNull("bScrapFlag"))
                {
                    rowNew.bScrapFlag = false;
                }
                m_dsProjectdataProtection.L_ProjectdataProtection.AddL_ProjectdataProtectionRow(rowNew);
            }
            catch
            {
                return ECErrorDefine.ESDB2_PROJECTDATAADDFAIL_ERR;
            }

            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Needs exactly one existing row for the pair. The two IDs of the given row only pick the
        /// target and are never changed.
        /// </summary>
        public int EditProjectdataProtection(DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection)
        {
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                LocalGetProtectionSelectStr(rowProjectdataProtection.iSecuritylevelID, rowProjectdataProtection.iProjectdataID));
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONNOTEXIST_ERR;
            }
            if (1 < rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONMULTIEXIST_ERR;
            }

            // Only the columns set in the given row are copied; it may be the live row itself.
            LocalCopyProtectionColumns(rowProjectdataProtection, rowArray[0]);

            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Removes every row for the pair, so duplicate rows are removed together. Only the case
        /// with no row is an error.
        /// </summary>
        public int DeleteProjectdataProtection(int iSecuritylevelID, int iProjectdataID)
        {
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                LocalGetProtectionSelectStr(iSecuritylevelID, iProjectdataID));
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONNOTEXIST_ERR;
            }
            for (int i = 0; i < rowArray.Length; i++)
            {
                m_dsProjectdataProtection.L_ProjectdataProtection.Rows.Remove(rowArray[i]);
            }

            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Same one-row rule and filter handling as GetProjectdataInfo. The row handed back is the
        /// live table row.
        /// </summary>
        public int GetProjectdataProtectionInfo(int iSecuritylevelID, int iProjectdataID, string szFilter, ref DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowProjectdataProtection)
        {
            string szSelect = LocalGetProtectionSelectStr(iSecuritylevelID, iProjectdataID);
            if (string.Empty != szFilter)
            {
                szSelect = szSelect + " AND (" + szFilter + ")";
            }

            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(szSelect);
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONNOTEXIST_ERR;
            }
            if (1 < rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATAPROTECTIONMULTIEXIST_ERR;
            }
            rowProjectdataProtection = rowArray[0];

            return 0;
        }

        /// <summary>
        /// Returns the rows for one project data across all security levels, scrapped ones
        /// included. An unknown ID gives an empty array and still returns 0.
        /// </summary>
        public int GetProjectdataProtectionList(int iProjectdataID, ref DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowProjectdataProtection)
        {
            rowProjectdataProtection = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                ECDataSetSupport.GetSelectStr(PROTECTIONROW_PROJECTDATAID, iProjectdataID));

            return 0;
        }

        /// <summary>
        /// Keeps only rows whose data ID and security level ID both appear in the live arrays.
        /// Example, writing rows as (data, level): live data {1,2} and live levels {10} keep (2,10)
        /// and remove (3,10) and (1,11).
        /// </summary>
        public int CleanProjectdataAccessRight(int[] iLiveProjectdataID, int[] iLiveSecuritylevelID)
        {
            // Select returns an array of the rows, so removing rows from the table inside the loop
            // does not disturb the iteration.
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select();
            for (int i = 0; i < rowArray.Length; i++)
            {
                if (Array.IndexOf(iLiveProjectdataID, rowArray[i].iProjectdataID) < 0
                    || Array.IndexOf(iLiveSecuritylevelID, rowArray[i].iSecuritylevelID) < 0)
                {
                    m_dsProjectdataProtection.L_ProjectdataProtection.Rows.Remove(rowArray[i]);
                }
            }

            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Only the iSecuritylevelID column can be renumbered. Any other name returns MODEWRONG
        /// before anything is selected.
        /// </summary>
        public int ReplaceProjectdataProtectionXMLLinkID(string szFieldName, int[,] iID)
        {
            if (PROTECTIONROW_SECURITYLEVELID != szFieldName)
            {
                return ECErrorDefine.ESDB2_MODEWRONG_ERR;
            }

            // Same rules as ReplaceProjectdataXMLLinkID.
            int iCount = iID.Length / 2;
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[][] rowTargets = new DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[iCount][];
            for (int i = 0; i < iCount; i++)
            {
                if (iID[i, 0] != iID[i, 1])
                {
                    rowTargets[i] = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])m_dsProjectdataProtection.L_ProjectdataProtection.Select(
                        ECDataSetSupport.GetSelectStr(szFieldName, iID[i, 0]));
                }
            }
            for (int i = 0; i < iCount; i++)
            {
                if (null == rowTargets[i])
                {
                    continue;
                }
                for (int j = 0; j < rowTargets[i].Length; j++)
                {
                    rowTargets[i][j].iSecuritylevelID = iID[i, 1];
                }
            }

            m_cProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Reads the live protection table. After WriteProjectdataProtectionXMLDB runs with the
        /// clean flag set, every check here answers false until the table is read again.
        /// </summary>
        public bool CheckProjectdataPermission(int iSecuritylevelID, int iProjectdataID, int iPermissionKind)
        {
            // No rank or administrator bypass (those levels hold full-control rows);
            // a scrapped or missing row, or a null column, means no permission.
            return LocalCheckPermission(m_dsProjectdataProtection, iSecuritylevelID, iProjectdataID, iPermissionKind);
        }

        /// <summary>
        /// Reads m_dsStoredProjectdataProtection, so ReadStoredProjectdataProtectionXMLDB for the
        /// label must come first. After Initialize that table is empty and every non-system level
        /// is refused.
        /// </summary>
        public bool CheckProjectdataPermissionRelatedLabel(int iSecuritylevelID, int iProjectdataID, int iPermissionKind)
        {
            // As in ECUserManager.CheckProjectPermissionRelatedLabel: a system level
            // is always allowed; otherwise the current level is matched to the label-time level by
            // name and rank, and that level's row in the label's protection decides.
            DSSECURITYLEVEL.D_SecuritylevelRow[] rowOriginal = null;
            m_cManager.m_cUserMgr.GetSecuritylevelList(
                ECUserManager.GETRECORDMODE_ALLDB2RECORD,
                ECDataSetSupport.GetSelectStr("iID", iSecuritylevelID) + ECDataSetSupport.SCRAP_FALSE_AND,
                ref rowOriginal);
            // The current level must exist exactly once and not be scrapped. Otherwise permission
            // is refused, even for a level of system rank.
            if (1 != rowOriginal.Length)
            {
                return false;
            }
            if (ECUserManager.SYSTEMSECURITYLEVEL_RANK == rowOriginal[0].iRank)
            {
                return true;
            }

            DSSECURITYLEVEL.D_SecuritylevelRow[] rowTarget = null;
            m_cManager.m_cUserMgr.GetSecuritylevelListRelatedLabel(
                ECUserManager.GETRECORDMODE_ALLDB2RECORD,
                ECDataSetSupport.GetSelectStr("szName", rowOriginal[0].szName) + " AND "
                    + ECDataSetSupport.GetSelectStr("iRank", rowOriginal[0].iRank) + ECDataSetSupport.SCRAP_FALSE_AND,
                string.Empty,
                ref rowTarget);
            // Zero or several label-time levels with the same name and rank refuse permission.
            // When exactly one matches, its own ID, not the current level's ID, selects the
            // snapshot row.
            if (1 != rowTarget.Length)
            {
                return false;
            }

            return LocalCheckPermission(m_dsStoredProjectdataProtection, rowTarget[0].iID, iProjectdataID, iPermissionKind);
        }

        #endregion

        #region Projectdata protection of a label (_storedhdb)

        /// <summary>
        /// Provides the label's protection snapshot as a plain file in the temp folder and reads
        /// it. An expanded file already there is read as it is. Only when it is absent is the
        /// element looked up in the stored-data storage, copied out and written beside it, so later
        /// calls for the same label skip the storage.
        /// </summary>
        public int ReadStoredProjectdataProtectionXMLDB(int iLabelID)
        {
            int iRet = 0;
            string szTempPath = string.Empty;
            string szFileName = LocalGetStoredProtectionName(iLabelID);
            byte[] ucContents = null;
            uint uiSize = 0;
            bool bExist = false;
            ECDirectorySupport cDirSupport;
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            try
            {
                cDirSupport = new ECDirectorySupport();
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // Another label may mean another file.
            m_cStoredProjectdataProtectionXMLDBSupport.SetUpdatedDataSetFlag();

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            if (!cDirSupport.CheckFileExist(szTempPath, szFileName))
            {
                cStructuredUtil.Exists(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), szFileName, ref bExist);
                if (!bExist)
                {
                    // The label was not made in user-managed mode.
                    return ECErrorDefine.ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR;
                }

                // The element is read in full and its bytes are written unchanged as the plain
                // file. The plain file's name equals the element name.
                iRet = LocalReadRealFile(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), szFileName, ref uiSize, ref ucContents);
                if (0 != iRet)
                {
                    return iRet;
                }

                iRet = cDirSupport.WriteFile(szTempPath, szFileName, ucContents);
                if (0 != iRet)
                {
                    return iRet;
                }
            }

            // Both paths end here, reading the plain file into the snapshot data set.
            return m_cStoredProjectdataProtectionXMLDBSupport.ReadXMLDB(Path.Combine(szTempPath, szFileName), m_dsStoredProjectdataProtection);
        }

        /// <summary>
        /// Copies the current bytes of dataprotection.xml from the project folder into the
        /// stored-data storage of the temp folder, as this label's element, replacing an element
        /// already there.
        /// </summary>
        public int WriteStoredProjectdataProtectionXMLDB(int iLabelID)
        {
            int iRet = 0;
            string szProjectPath = string.Empty;
            string szTempPath = string.Empty;
            string szFileName = LocalGetStoredProtectionName(iLabelID);
            byte[] ucContents = null;
            ECDirectorySupport cDirSupport;

            try
            {
                cDirSupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            // The file on disk is stored, not the data set (the caller neither reads nor locks it).
            iRet = cDirSupport.ReadFile(szProjectPath, ECDefine.XMLDBNAME_PROJECTDATAPROTECTION, ref ucContents);
            if (0 != iRet)
            {
                return iRet;
            }

            return LocalWriteRealFile(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), szFileName, ucContents);
        }

        /// <summary>
        /// Deletes both forms of the label snapshot: the plain file first, then the storage
        /// element. bDeleteXMLDB becomes true only when an element was found and removed.
        /// </summary>
        public int DeleteStoredProjectdataProtectionXMLDB(int iLabelID, ref bool bDeleteXMLDB)
        {
            int iRet = 0;
            string szTempPath = string.Empty;
            string szFileName = LocalGetStoredProtectionName(iLabelID);
            bool bExist = false;
            ECDirectorySupport cDirSupport;
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            bDeleteXMLDB = false;

            try
            {
                cDirSupport = new ECDirectorySupport();
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);
            // With no temp directory (export copies, CleanStoredHistoryID)
            // there is nothing expanded to delete from, and that counts as success.
            if (string.Empty == szTempPath)
            {
                return 0;
            }

            // A failure deleting the plain file returns before the storage is touched.
            iRet = cDirSupport.DeleteFile(szTempPath, szFileName);
            if (0 != iRet)
            {
                return iRet;
            }

            // A missing element counts as success, with bDeleteXMLDB still false.
            cStructuredUtil.Exists(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), szFileName, ref bExist);
            if (!bExist)
            {
                return 0;
            }

            iRet = cStructuredUtil.Remove(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), szFileName);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILEDELETEFAIL_ERR;
            }
            // Tells the caller that _storedhdb changed and needs optimizing and packing.
            bDeleteXMLDB = true;

            return 0;
        }

        #endregion

        #region Checkout

        public bool CheckCheckoutProjectdata()
        {
            // Any checkout, by any user.
            return (0 != m_dsCheckout.L_Checkout.Select().Length);
        }

        /// <summary>
        /// True when at least one checkout row exists for the data, whoever holds it.
        /// </summary>
        public bool CheckProjectdataCheckout(int iProjectdataID)
        {
            DSCHECKOUT.L_CheckoutRow[] rowArray = (DSCHECKOUT.L_CheckoutRow[])m_dsCheckout.L_Checkout.Select(
                ECDataSetSupport.GetSelectStr(CHECKOUTROW_PROJECTDATAID, iProjectdataID));

            return (0 != rowArray.Length);
        }

        public int CheckProjectdataCheckoutSelf(int iProjectdataID)
        {
            int iUserID = 0;
            // Not checked out = NOTCHECKOUTED (THE_DATA_IS_CHECKED_IN), held by
            // another user = CHECKINOUTDIFF (THE_DATA_IS_ALREADY_CHECKED), held by the current user
            // = 0. Outside user-managed mode the current user is 0 for every session.
            DSCHECKOUT.L_CheckoutRow[] rowArray = (DSCHECKOUT.L_CheckoutRow[])m_dsCheckout.L_Checkout.Select(
                ECDataSetSupport.GetSelectStr(CHECKOUTROW_PROJECTDATAID, iProjectdataID));
            if (0 == rowArray.Length)
            {
                return ECErrorDefine.ESDB2_PROJECTDATANOTCHECKOUTED_ERR;
            }
            if (1 < rowArray.Length)
            {
                return ECErrorDefine.ESDB2_CHECKOUTMULTIEXIST_ERR;
            }

            // The owner is compared only after the row count is settled, so duplicate rows report
            // MULTIEXIST even when the current user holds one of them.
            m_cManager.m_cUserMgr.GetCurrentUser(ref iUserID);
            if (iUserID != rowArray[0].iUserID)
            {
                return ECErrorDefine.ESDB2_CHECKINOUTDIFF_ERR;
            }

            return 0;
        }

        /// <summary>
        /// Checks only that no row exists for the data, so a second checkout by the same user is
        /// refused as well. The new row records the current user and the local time.
        /// </summary>
        public int CheckoutProjectdata(int iProjectdataID)
        {
            int iUserID = 0;

            if (CheckProjectdataCheckout(iProjectdataID))
            {
                return ECErrorDefine.ESDB2_PROJECTDATACHECKOUTED_ERR;
            }

            m_cManager.m_cUserMgr.GetCurrentUser(ref iUserID);
            try
            {
                DSCHECKOUT.L_CheckoutRow rowCheckout = m_dsCheckout.L_Checkout.NewL_CheckoutRow();
                rowCheckout.iProjectdataID = iProjectdataID;
                rowCheckout.iUserID = iUserID;
                rowCheckout.dtCheckoutDate = DateTime.Now;
                m_dsCheckout.L_Checkout.AddL_CheckoutRow(rowCheckout);
            }
            catch
            {
                return ECErrorDefine.ESDB2_PROJECTDATAADDFAIL_ERR;
            }

            m_cCheckoutXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Only the holder may release a checkout. Any non-zero code from
        /// CheckProjectdataCheckoutSelf, NOTCHECKOUTED included, is returned unchanged.
        /// </summary>
        public int DeleteCheckout(int iProjectdataID)
        {
            int iRet = CheckProjectdataCheckoutSelf(iProjectdataID);
            if (0 != iRet)
            {
                return iRet;
            }

            // After that check exactly one row exists, so this fresh Select has one element to
            // remove.
            DSCHECKOUT.L_CheckoutRow[] rowArray = (DSCHECKOUT.L_CheckoutRow[])m_dsCheckout.L_Checkout.Select(
                ECDataSetSupport.GetSelectStr(CHECKOUTROW_PROJECTDATAID, iProjectdataID));
            m_dsCheckout.L_Checkout.Rows.Remove(rowArray[0]);

            m_cCheckoutXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        /// <summary>
        /// Removes every checkout row for the data, regardless of holder, and returns 0 even when
        /// there were none.
        /// </summary>
        public int DeleteCheckoutByForce(int iProjectdataID)
        {
            DSCHECKOUT.L_CheckoutRow[] rowArray = (DSCHECKOUT.L_CheckoutRow[])m_dsCheckout.L_Checkout.Select(
                ECDataSetSupport.GetSelectStr(CHECKOUTROW_PROJECTDATAID, iProjectdataID));
            for (int i = 0; i < rowArray.Length; i++)
            {
                m_dsCheckout.L_Checkout.Rows.Remove(rowArray[i]);
            }

            m_cCheckoutXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        public int DeleteAllCheckout()
        {
            // Only the in-memory table is dropped, checkout.xml is not written: CloseProject holds
            // no checkout.xmldup lock, runs after Logout and writes nothing, and other users'
            // checkouts stay on disk.
            m_dsCheckout.L_Checkout.Clear();

            m_cCheckoutXMLDBSupport.SetUpdatedDataSetFlag();

            return 0;
        }

        #endregion

        #region Data bodies (_hdb, _storedhdb)

        /// <summary>
        /// Reads one history entry's body from the project data storage in the project folder. The
        /// element name is the history ID, so history 42 reads element "42".
        /// </summary>
        public int ReadProjectdataRealFile(int iHistoryID, ref uint uiDataSize, ref byte[] ucDataBody)
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);

            return LocalReadRealFile(Path.Combine(szPath, ECDefine.HISTORY_PROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID), ref uiDataSize, ref ucDataBody);
        }

        /// <summary>
        /// Writes the body under the history ID's element, creating or replacing it through
        /// LocalWriteRealFile.
        /// </summary>
        public int WriteProjectdataRealFile(int iHistoryID, byte[] ucDataBody)
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);

            return LocalWriteRealFile(Path.Combine(szPath, ECDefine.HISTORY_PROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID), ucDataBody);
        }

        /// <summary>
        /// Deletes a body. A missing body counts as success through LocalDeleteRealFile.
        /// </summary>
        public int DeleteProjectdataRealFile(int iHistoryID)
        {
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);

            return LocalDeleteRealFile(Path.Combine(szPath, ECDefine.HISTORY_PROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID));
        }

        /// <summary>
        /// Renames bodies in the project data storage in place, one move per pair, without the
        /// backup pass that RenameStoredProjectdataRealFile uses.
        /// </summary>
        public int RenameProjectdataRealFile(int[,] iIDVal)
        {
            int iRet = 0;
            string szPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectFullPath(ref szPath);
            szPath = Path.Combine(szPath, ECDefine.HISTORY_PROJECTDATA_STRAGENAME);

            // A new ID of 0 means "not structured, unchanged" (CleanHistoryID) and
            // is skipped. New IDs are positions, never above the old ID of a later pair, so moving
            // in array order overwrites nothing still to be moved.
            for (int i = 0; i < (iIDVal.Length / 2); i++)
            {
                // Example: pairs {{4,2},{5,0},{6,6}} move element "4" to "2", skip 5 because its
                // new ID is 0, and skip 6 because it is unchanged. The first failing move stops
                // the loop, and earlier moves stay done.
                if (0 == iIDVal[i, 1] || iIDVal[i, 0] == iIDVal[i, 1])
                {
                    continue;
                }
                iRet = LocalMoveRealFile(szPath, LocalGetRealFileName(iIDVal[i, 0]), LocalGetRealFileName(iIDVal[i, 1]));
                if (0 != iRet)
                {
                    return iRet;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads a body from the stored-data storage under the project temp folder, using the same
        /// element names as the project storage.
        /// </summary>
        public int ReadStoredProjectdataRealFile(int iHistoryID, ref uint uiDataSize, ref byte[] ucDataBody)
        {
            string szTempPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            return LocalReadRealFile(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID), ref uiDataSize, ref ucDataBody);
        }

        /// <summary>
        /// Writes into the temp-folder storage, creating or replacing the element named by the
        /// history ID.
        /// </summary>
        public int WriteStoredProjectdataRealFile(int iHistoryID, byte[] ucDataBody)
        {
            string szTempPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);

            return LocalWriteRealFile(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID), ucDataBody);
        }

        public int DeleteStoredProjectdataRealFile(int iHistoryID)
        {
            string szTempPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);
            // Nothing expanded (no temp directory) counts as success.
            if (string.Empty == szTempPath)
            {
                return 0;
            }

            return LocalDeleteRealFile(Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME), LocalGetRealFileName(iHistoryID));
        }

        public int RenameStoredProjectdataRealFile(int[,] iIDVal)
        {
            int iRet = 0;
            string szTempPath = string.Empty;
            m_cManager.m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempPath);
            // Nothing expanded (no temp directory) counts as success, as does an
            // element that is not there (data not kept in structured storage).
            if (string.Empty == szTempPath)
            {
                return 0;
            }
            szTempPath = Path.Combine(szTempPath, ECDefine.HISTORY_STOREDPROJECTDATA_STRAGENAME);

            // Every stored body that changes ID becomes a backup first, then each backup gets its
            // new ID, so no new ID can overwrite a body that is still to be moved.
            int iCount = iIDVal.Length / 2;
            for (int i = 0; i < iCount; i++)
            {
                if (iIDVal[i, 0] == iIDVal[i, 1])
                {
                    continue;
                }
                // A body missing from the storage is skipped by LocalMoveRealFile. Its backup then
                // does not exist in the second pass, and that move is skipped as well.
                iRet = LocalMoveRealFile(szTempPath, LocalGetRealFileName(iIDVal[i, 0]), LocalGetBackupRealFileName(iIDVal[i, 0]));
                if (0 != iRet)
                {
                    return iRet;
                }
            }
            // Example: pairs {{3,2},{2,1}} first move "3" to "3.bak" and "2" to "2.bak", then
            // "3.bak" to "2" and "2.bak" to "1". Moving straight from 3 to 2 would overwrite body
            // 2 before it had been moved.
            for (int i = 0; i < iCount; i++)
            {
                if (iIDVal[i, 0] == iIDVal[i, 1])
                {
                    continue;
                }
                iRet = LocalMoveRealFile(szTempPath, LocalGetBackupRealFileName(iIDVal[i, 0]), LocalGetRealFileName(iIDVal[i, 1]));
                if (0 != iRet)
                {
                    return iRet;
                }
            }

            return 0;
        }

        #endregion

        #region Local

        // The element name of a body is the decimal history ID.
        private static string LocalGetRealFileName(int iHistoryID)
        {
            return iHistoryID.ToString();
        }

        /// <summary>
        /// Backup name used during RenameStoredProjectdataRealFile; history 7 gives "7.bak".
        /// </summary>
        private static string LocalGetBackupRealFileName(int iHistoryID)
        {
            return iHistoryID.ToString() + ".bak";
        }

        /// <summary>
        /// Label 12 gives "12_" followed by the protection XMLDB file name. The same string names
        /// the plain file in the temp folder and the element in the stored-data storage.
        /// </summary>
        private static string LocalGetStoredProtectionName(int iLabelID)
        {
            return iLabelID.ToString() + "_" + ECDefine.XMLDBNAME_PROJECTDATAPROTECTION;
        }

        /// <summary>
        /// Condition matching one security level and project data pair, used by every protection
        /// lookup and by LocalCheckPermission.
        /// </summary>
        private static string LocalGetProtectionSelectStr(int iSecuritylevelID, int iProjectdataID)
        {
            return ECDataSetSupport.GetSelectStr(PROTECTIONROW_SECURITYLEVELID, iSecuritylevelID) + " AND "
                + ECDataSetSupport.GetSelectStr(PROTECTIONROW_PROJECTDATAID, iProjectdataID);
        }

        // Conditions for the non-zero fields of an attribute, joined with AND; "" when all are zero.
        private static string LocalGetAttributeSelectStr(ulong ulProjectdataAttribute)
        {
            // Each field is decoded with the same masks and shifts as SetProjectdataAttribute. For
            // example, a non-zero product type with every other field zero yields only the product
            // type condition. Adding a non-zero file type appends " AND " and the file type
            // condition.
            string szSelect = string.Empty;
            byte ucProductType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_PRODUCTTYPE_MASK) >> ECDefine.ATTRIBUTE_PRODUCTTYPE_SHIFT);
            byte ucFolderType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERTYPE_MASK) >> ECDefine.ATTRIBUTE_FOLDERTYPE_SHIFT);
            uint uiFolderNo = (uint)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FOLDERNO_MASK) >> ECDefine.ATTRIBUTE_FOLDERNO_SHIFT);
            byte ucReserve = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_RESERVE_MASK) >> ECDefine.ATTRIBUTE_RESERVE_SHIFT);
            byte ucFileType = (byte)((ulProjectdataAttribute & ECDefine.ATTRIBUTE_FILETYPE_MASK) >> ECDefine.ATTRIBUTE_FILETYPE_SHIFT);

            if (0 != ucProductType)
            {
                szSelect = LocalAppendAnd(szSelect, ECDataSetSupport.GetSelectStr(ECDefine.PRODUCTTYPE, (int)ucProductType));
            }
            if (0 != ucFolderType)
            {
                szSelect = LocalAppendAnd(szSelect, ECDataSetSupport.GetSelectStr(ECDefine.FOLDERTYPE, (int)ucFolderType));
            }
            if (0 != uiFolderNo)
            {
                szSelect = LocalAppendAnd(szSelect, ECDataSetSupport.GetSelectStr(ECDefine.FOLDERNO, uiFolderNo));
            }
            if (0 != ucReserve)
            {
                szSelect = LocalAppendAnd(szSelect, ECDataSetSupport.GetSelectStr(ECDefine.RESERVE, (int)ucReserve));
            }
            if (0 != ucFileType)
            {
                szSelect = LocalAppendAnd(szSelect, ECDataSetSupport.GetSelectStr(ECDefine.FILETYPE, (int)ucFileType));
            }

            return szSelect;
        }

        /// <summary>
        /// Joins two conditions with " AND ", leaving out the joiner when the first is empty: ("",
        /// "A") gives "A", and ("A", "B") gives "A AND B".
        /// </summary>
        private static string LocalAppendAnd(string szSelect, string szCondition)
        {
            if (string.Empty != szSelect)
            {
                szSelect = szSelect + " AND ";
            }
            return szSelect + szCondition;
        }

        // Copies the non-null permission and scrap columns (not the two IDs).
        private static void LocalCopyProtectionColumns(DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowSource, DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow rowTarget)
        {
            // A null column in the source leaves the target's value untouched, which lets a caller
            // change only the permissions it has set.
            if (!rowSource.IsbDataViewNull())
            {
                rowTarget.bDataView = rowSource.bDataView;
            }
            if (!rowSource.IsbDataEditNull())
            {
                rowTarget.bDataEdit = rowSource.bDataEdit;
            }
            if (!rowSource.IsbDataSaveNull())
            {
                rowTarget.bDataSave = rowSource.bDataSave;
            }
            if (!rowSource.IsbListViewPermissionNull())
            {
                rowTarget.bListViewPermission = rowSource.bListViewPermission;
            }
            if (!rowSource.IsbReadPermissionNull())
            {
                rowTarget.bReadPermission = rowSource.bReadPermission;
            }
            if (!rowSource.IsbWritePermissionNull())
            {
                rowTarget.bWritePermission = rowSource.bWritePermission;
            }
            if (!rowSource.IsNull("bScrapFlag"))
            {
                rowTarget.bScrapFlag = rowSource.bScrapFlag;
            }
        }

        /// <summary>
        /// Grants a permission only when exactly one row exists for the pair, the row is not
        /// scrapped, and the column for the requested kind is non-null and true. A null scrap flag
        /// counts as not scrapped.
        /// </summary>
        private static bool LocalCheckPermission(DSPROJECTDATAPROTECTION dsProtection, int iSecuritylevelID, int iProjectdataID, int iPermissionKind)
        {
            DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[] rowArray = (DSPROJECTDATAPROTECTION.L_ProjectdataProtectionRow[])dsProtection.L_ProjectdataProtection.Select(
                LocalGetProtectionSelectStr(iSecuritylevelID, iProjectdataID));
            if (1 != rowArray.Length)
            {
                return false;
            }
            if (!rowArray[0].IsNull("bScrapFlag") && rowArray[0].bScrapFlag)
            {
                return false;
            }

            // Only the list view, read and write kinds are answered. The data view, edit and save
            // columns are not consulted here, and any other kind is refused.
            switch (iPermissionKind)
            {
                case ECDefine.PERMISSIONKIND_DATALISTVIEW:
                    return (!rowArray[0].IsbListViewPermissionNull() && rowArray[0].bListViewPermission);
                case ECDefine.PERMISSIONKIND_DATAREAD:
                    return (!rowArray[0].IsbReadPermissionNull() && rowArray[0].bReadPermission);
                case ECDefine.PERMISSIONKIND_DATAWRITE:
                    return (!rowArray[0].IsbWritePermissionNull() && rowArray[0].bWritePermission);
                default:
                    return false;
            }
        }

        // Two-step read: the size first, then the body into a buffer of exactly that size.
        private static int LocalReadRealFile(string szStorage, string szElement, ref uint uiDataSize, ref byte[] ucDataBody)
        {
            int iRet = 0;
            uint uiSize = 0;
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            try
            {
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // The first read passes an empty buffer to learn the element size in uiSize. Any
            // non-zero code from either read becomes HDBFILEREADFAIL.
            iRet = cStructuredUtil.Read(szStorage, szElement, new byte[0], ref uiSize);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR;
            }
            // A caller's buffer of exactly the right length is reused. Otherwise a new array of
            // uiSize bytes replaces the reference, so for a zero-byte element a null buffer
            // becomes an empty array.
            if (null == ucDataBody || ucDataBody.Length != uiSize)
            {
                try
                {
                    ucDataBody = new byte[uiSize];
                }
                catch
                {
                    return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
                }
            }
            iRet = cStructuredUtil.Read(szStorage, szElement, ucDataBody, ref uiSize);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR;
            }
            // uiDataSize is set from uiSize after the second read, and only on success.
            uiDataSize = uiSize;

            return 0;
        }

        // Creates the storage when it is missing and replaces an existing element.
        private static int LocalWriteRealFile(string szStorage, string szElement, byte[] ucDataBody)
        {
            int iRet = 0;
            // The whole array is written, with its length passed as the size.
            uint uiSize = (uint)ucDataBody.Length;
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            try
            {
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            iRet = cStructuredUtil.Write(szStorage, szElement, ucDataBody, ref uiSize);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR;
            }

            return 0;
        }

        // A missing element or storage counts as already deleted.
        private static int LocalDeleteRealFile(string szStorage, string szElement)
        {
            int iRet = 0;
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            try
            {
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // Only the not-found code is mapped to success. Every other non-zero code becomes
            // HDBFILEDELETEFAIL.
            iRet = cStructuredUtil.Remove(szStorage, szElement);
            if (ECDefine.COMERR_STG_E_FILENOTFOUND == iRet)
            {
                return 0;
            }
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILEDELETEFAIL_ERR;
            }

            return 0;
        }

        // Moves an element inside one storage (read, write under the new name, remove). A missing
        // source element is left alone (also a label snapshot, which only user-managed mode makes).
        internal static int LocalMoveRealFile(string szStorage, string szOldElement, string szNewElement)
        {
            int iRet = 0;
            uint uiSize = 0;
            byte[] ucContents = new byte[0];
            StructuredUtil.ECStructuredUtil cStructuredUtil;

            try
            {
                cStructuredUtil = new StructuredUtil.ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // Size probe with an empty buffer, as in LocalReadRealFile. A not-found code here
            // means there is nothing to move, so the method returns success.
            iRet = cStructuredUtil.Read(szStorage, szOldElement, ucContents, ref uiSize);
            if (ECDefine.COMERR_STG_E_FILENOTFOUND == iRet)
            {
                return 0;
            }
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILERENAMEFAIL_ERR;
            }
            ucContents = new byte[uiSize];
            iRet = cStructuredUtil.Read(szStorage, szOldElement, ucContents, ref uiSize);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILERENAMEFAIL_ERR;
            }
            // The new element is written before the old one is removed, so a failure in between
            // leaves both copies rather than none.
            iRet = cStructuredUtil.Write(szStorage, szNewElement, ucContents, ref uiSize);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILERENAMEFAIL_ERR;
            }
            iRet = cStructuredUtil.Remove(szStorage, szOldElement);
            if (0 != iRet)
            {
                return ECErrorDefine.ESDB2_HDBFILERENAMEFAIL_ERR;
            }

            return 0;
        }

        #endregion
    }
}
