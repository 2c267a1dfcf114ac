/*
 * Changes a project's history and labels by guarding, reading, editing and rewriting a set of XML
 * databases and a packed stored hdb, through the project, history, label, project data and user
 * managers. Before reading a file into its manager, most writing methods first check that the file
 * can be opened for writing. They then claim a dup marker for it with IsOpenDupFile followed by
 * OpenDupFile, so a marker that is already held ends the call with ERR_CODE_FILE_ALREADY_OPEN.
 * Stored hdb edits follow a fixed order: LocalDecompressStoredHdb in write mode, the changes, an
 * optional LocalOptimizeHdb, then LocalCompressStoredHdb. Scrapped project data is purged by
 * LocalDeleteProjectdataUnnecessary, whose flag decides whether the project data list and
 * protection files are rewritten. Results are integer codes, with zero meaning success.
 */
using System.IO;
using ECCabUtil;

namespace NorviLia
{
    /// <summary>
    /// 프로젝트 관리 모듈 클래스
    /// </summary>
    /// <remarks></remarks>
    public partial class ECProjectDatabaseManager
    {
        //------------------------------ method ------------------------------
        /// <summary>
        /// OBTMP를 종료후 처리하는 함수
        /// stored history template 후처리
        /// history ID 표시
        /// </summary>
        /// <returns></returns>
        public int CleanStoredHistoryID()
        {
            int iRetval = 0;
            // Holds each later write's code on its own, so that a second write's result does not
            // overwrite a failure already kept in iRetval.
            int iWriteRetval = 0;
            string szProjectPath = string.Empty;
            // Set by LocalDeleteProjectdataUnnecessary. It is true only when removing scrapped
            // project data also removed protection data, and it decides the two conditional writes
            // at the end.
            bool bDeleteProjectdataFlag = false;
            ECDirectorySupport cDirectorySupport;

            //Directory support
            try
            {
                // ECDirectorySupport supplies the writability and existence checks. A constructor
                // failure is reported as ERR_CODE_NEW_FAIL before any file or marker is touched.
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorCodeDefinition.ERR_CODE_NEW_FAIL;
            }

            //프로젝트가 오픈되어 있는지 체크한다.
            if (!m_cProjectMgr.IsOpen())
            {
                // The project-open test comes before any path or file work, so a closed project
                // fails without claiming anything.
                return ECErrorCodeDefinition.ERR_CODE_MGR_PROJECT_IS_NOT_OPEN;
            }

            //Project full path
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //file open check
            FileAttributes cExcpFileAttribute0 = 0;
            // FileMode.Create with FileAccess.Write asks whether storedhistory.xml could be
            // replaced. Testing this before any read or change means a read-only or locked file
            // stops the call with no data altered.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "storedhistory.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute0)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "storedhistory.xmldup"))
            {
                // IsOpenDupFile found the storedhistory marker already held, so the call refuses
                // instead of editing the file alongside another holder. Markers claimed so far are
                // released before returning.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //stored history file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "storedhistory.xmldup")))
            {
                // OpenDupFile could not claim the marker. This is reported as
                // ERR_CODE_FILE_DUP_ERROR, a separate code from the already-open case above.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute1 = 0;
            // The same sequence of writable check, marker test and marker claim repeats for
            // labellink.xml, projectdatalist.xml and dataprotection.xml. All four files written
            // later are secured before any of them is read.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "labellink.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute1)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //label link file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute2 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute2)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "projectdatalist.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //project data list file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "projectdatalist.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute3 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute3)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "dataprotection.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //data protection file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "dataprotection.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            //--------------------


            //read projectdata xmldb file
            iRetval = m_cProjectdataMgr.ReadProjectdataXMLDB();
            // The project data list is loaded before the checkout marker is claimed. The checkout
            // read and the CheckCheckoutProjectdata test that follow go through the same project
            // data manager.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //--------------------
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "checkout.xmldup"))
            {
                // checkout.xml gets a marker but no writability check, because this method reads
                // it and never writes it back.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //Check-out file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "checkout.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            //--------------------

            //read projectdata checkout file
            iRetval = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //Projectdata가 check-out 상태인지 체크한다.
            if (m_cProjectdataMgr.CheckCheckoutProjectdata())
            {
                // If any project data is checked out, the call stops with
                // ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_OTHER_CHECKOUT. At that point nothing has
                // been expanded, cleaned or written.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_OTHER_CHECKOUT;
            }


            //read storedhistory xmldb file
            iRetval = m_cHistoryMgr.ReadStoredXMLDB();
            // Stored history, label links and protection are loaded into their managers here. The
            // history clean and the scrap purge below work on these in-memory copies, and only the
            // writes at the end persist them.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //read labellink xmldb file
            iRetval = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //read projectdataprotection file
            iRetval = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // The stored bodies are renumbered in the expanded copy, packed back below.
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")))
            {
                // The stored hdb marker is claimed only after every XML database has loaded. It
                // stays held until the final CloseAllDupFile.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }
            // Write mode expands the stored hdb so it can be changed and later repacked by
            // LocalCompressStoredHdb. Every non-zero code aborts here; this method does not let
            // ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST through the way
            // DeleteAllHistory and DeleteHistoryRelatedLabel do.
            iRetval = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // The history manager does the actual ID cleanup on the loaded data. Every earlier
            // step prepared its inputs, and every later step persists the result.
            iRetval = m_cHistoryMgr.CleanStoredHistoryID();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);

                // ERR_CODE_MGR_NO_CHANGE means there was nothing to clean. The markers are
                // released and 0 is returned, so no purge, repack or write happens and every file
                // keeps its on-disk content. Any other non-zero code is returned unchanged.
                if (ECErrorCodeDefinition.ERR_CODE_MGR_NO_CHANGE == iRetval)
                {
                    return 0;
                }
                return iRetval;
            }

            //불필요한 정보 삭제
            iRetval = LocalDeleteProjectdataUnnecessary(ref bDeleteProjectdataFlag);
            // Scrapped project data is removed only after the history clean succeeded. The flag it
            // sets selects the conditional writes below.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }


            // Repacks the expanded stored hdb. It comes before the XML writes, so a repack failure
            // returns before any database is rewritten.
            iRetval = LocalCompressStoredHdb();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // Stored history and label link are written on every run that gets this far. The
            // project data list and protection are written only when the scrap purge reported
            // removed protection data. Every write is made; the first failed write's code is
            // returned.
            iRetval = m_cHistoryMgr.WriteStoredXMLDB();

            // Example: WriteStoredXMLDB returns 5 and this write returns 0, so iRetval stays 5. If
            // the first had returned 0 and this one 7, iRetval would become 7.
            iWriteRetval = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
            if (iRetval == 0) iRetval = iWriteRetval;

            // When no scrapped item removed protection data, projectdatalist.xml and
            // dataprotection.xml are not written, even though their markers were claimed.
            if (bDeleteProjectdataFlag)
            {
                iWriteRetval = m_cProjectdataMgr.WriteProjectdataXMLDB();
                // Protection is still written when the list write fails; only the first failing
                // code survives in iRetval.
                if (iRetval == 0) iRetval = iWriteRetval;
                iWriteRetval = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                if (iRetval == 0) iRetval = iWriteRetval;
            }

            // The checkout and stored hdb markers, together with the four file markers, are
            // released only after every write, so all of them stay claimed throughout the writes.
            m_cDupSupport.CloseAllDupFile(szProjectPath);

            return iRetval;
        }


        /// <summary>
        /// 프로젝트에서 History를 전부 삭제하는 함수
        /// </summary>
        /// <param name="iDeleteMode"> 0 : 초기상태로
        ///                            1 : 현재상태로
        /// </param>
        /// <returns></returns>
        public int DeleteAllHistory(int iDeleteMode)
        {
            int iRetval = 0;
            string szProjectPath = string.Empty;
            bool bDeleteProjectdataFlag = false;
            string szTempDirectory = string.Empty;
            // The path is read once here and again before several marker steps further down; each
            // later step uses whatever the project manager returns at that moment.
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            ECDirectorySupport cDirectorySupport;

            //Directory support
            try
            {
                // Same as in CleanStoredHistoryID, a failed construction ends the call before any
                // check.
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorCodeDefinition.ERR_CODE_NEW_FAIL;
            }

            //file open check
            FileAttributes cExcpFileAttribute0 = 0;
            // Five files are checked for writability up front: label, labellink, projectdatalist,
            // dataprotection and storedhistory. A locked or read-only file fails the call with
            // ERR_CODE_FILE_OPEN_FAIL before any marker is claimed, which is why none of these
            // returns releases anything.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute0)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute1 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "labellink.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute1)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute2 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute2)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute3 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute3)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute4 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "storedhistory.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute4)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute5 = 0;
            // _storedhdb is checked only when it exists, so a project with no stored hdb yet
            // passes this step.
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "_storedhdb"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute5)))
                {
                    return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
                }
            }
            //--------------------

            //초기 상태의 단계가 없는 경우
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            // Runs after the writability checks and before the mode check. Any non-zero result is
            // returned unchanged, and no marker has been claimed at this point.
            if (iRetval != 0)
            {
                return iRetval;
            }


            //delete mode 값 체크
            if (iDeleteMode != CModelDefine.HISTORY_DELETE_INITIAL && CModelDefine.HISTORY_DELETE_CURRENT != iDeleteMode)
            {
                // Only HISTORY_DELETE_INITIAL and HISTORY_DELETE_CURRENT are accepted. Any other
                // value, for example 2 if neither constant equals it, returns ERR_CODE_ARG_INVALID
                // with nothing claimed.
                return ECErrorCodeDefinition.ERR_CODE_ARG_INVALID;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))
            {
                // label.xmldup is the first marker this call claims, so these two returns need no
                // CloseAllDupFile. Every later failure does call it.
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //read label xmldb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup")))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //read label xmldb file
            iRetval = m_cLabelMgr.ReadXMLDB();
            // From the label read onward, each failure releases all markers claimed so far before
            // it returns.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //-----------------------
            //file duplication check
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            // Label links, the project data list, protection and stored history are each guarded
            // and loaded in turn, in the same pattern as label.xml.
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //read labellink xmldb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //read labellink xmldb file
            iRetval = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //-----------------------
            //file duplication check
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "projectdatalist.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //read project data xmldb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "projectdatalist.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //read projectdata xmldb file
            iRetval = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //-----------------------

            //file duplication check
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "dataprotection.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //read projectdataprotection xmldb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "dataprotection.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //read projectdataprotection xmldb file
            iRetval = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //-----------------------
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "storedhistory.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //storedhistory xmldb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "storedhistory.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //read storedhistory xmldb file
            iRetval = m_cHistoryMgr.ReadStoredXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //-----------------------
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "_storedhdb.hdbdup"))
            {
                // The stored hdb marker is claimed in both modes, although only CURRENT mode
                // expands and repacks the stored hdb.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //stored hdb file file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //history 전처리
            if (CModelDefine.HISTORY_DELETE_CURRENT == iDeleteMode)
            {
                //프로젝트 데이터를 체크아웃 한다.
                iRetval = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);

                // In CURRENT mode, ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST is let
                // through and the call continues; any other non-zero code aborts. In INITIAL mode
                // the stored hdb is never expanded.
                if ((iRetval != 0) && (ECErrorCodeDefinition.ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST != iRetval))
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }
            }

            // The validated mode is passed unchanged to the history manager, which removes the
            // history from the loaded data.
            iRetval = m_cHistoryMgr.DeleteAllHistory(iDeleteMode);
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //불필요한 정보 삭제
            iRetval = LocalDeleteProjectdataUnnecessary(ref bDeleteProjectdataFlag);
            // The scrap purge runs in both modes, after the history removal and before any repack
            // or write.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //history 후처리
            if (CModelDefine.HISTORY_DELETE_CURRENT == iDeleteMode)
            {
                //Optimize
                m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempDirectory);
                // In CURRENT mode the stored hdb is optimized in the project temp directory and
                // then repacked. INITIAL mode skips both steps, so this method does not repack the
                // stored hdb.
                iRetval = LocalOptimizeHdb(szTempDirectory, "_storedhdb");

                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }

                iRetval = LocalCompressStoredHdb();
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }
            }


            // Each marker is released right after its own file's write rather than all at once. A
            // failed write then calls CloseAllDupFile to release the markers not yet closed. The
            // stored hdb marker goes first because no write below touches it.
            m_cDupSupport.CloseDupFile(szProjectPath, "_storedhdb.hdbdup");
            iRetval = m_cHistoryMgr.WriteStoredXMLDB();			//ecpd에 저장
            m_cDupSupport.CloseDupFile(szProjectPath, "storedhistory.xmldup");
            // Writes stop at the first failure. For example, a failed stored history write leaves
            // labellink.xml and label.xml unwritten, unlike CleanStoredHistoryID, which attempts
            // every write.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            iRetval = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // label.xml is written last of the three unconditional writes, so a labellink failure
            // leaves it unchanged on disk.
            iRetval = m_cLabelMgr.WriteXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // The project data list and protection are rewritten only when the purge removed
            // protection data. Protection is written only if the list write returned 0.
            if (bDeleteProjectdataFlag)
            {
                iRetval = m_cProjectdataMgr.WriteProjectdataXMLDB();
                if (iRetval == 0)
                {
                    iRetval = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                }
            }

            // Releases the projectdatalist and dataprotection markers, which have no individual
            // close, along with any other markers still held.
            m_cDupSupport.CloseAllDupFile(szProjectPath);
            return iRetval;
        }



        /// <summary>
        /// 해당 Label을 참조하는 history를 모두 삭제
        /// </summary>
        /// <param name="iLabelID"></param>
        /// <returns></returns>
        public int DeleteHistoryRelatedLabel(int iLabelID)
        {
            int iRetval = 0;
            string szProjectPath = string.Empty;
            bool bDeleteProjectdataFlag = false;
            string szTempDirectory = string.Empty;
            bool bDeleteUserFlag = false;
            bool bDeleteProjectdataProtectionFlag = false;

            //프로젝트 구조를 체크한다.
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            // CheckInitialHistory runs first here, before the directory support and writability
            // checks, so a failure returns without any file being inspected.
            if (iRetval != 0)
            {
                return iRetval;
            }

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            ECDirectorySupport cDirectorySupport;
            //Directory support
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorCodeDefinition.ERR_CODE_NEW_FAIL;
            }

            //open 상태 체크
            FileAttributes cExcpFileAttribute0 = 0;
            // Label, labellink, projectdatalist, dataprotection and storedhistory are checked for
            // writability, plus _storedhdb when it exists. None of these returns has claimed a
            // marker.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute0)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //open 상태 체크
            FileAttributes cExcpFileAttribute1 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "labellink.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute1)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //open 상태 체크
            FileAttributes cExcpFileAttribute2 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "projectdatalist.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute2)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //open 상태 체크
            FileAttributes cExcpFileAttribute3 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "dataprotection.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute3)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //open 상태 체크
            FileAttributes cExcpFileAttribute4 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "storedhistory.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute4)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //open 상태 체크
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                FileAttributes cExcpFileAttribute5 = 0;
                if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "_storedhdb"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute5)))
                {
                    return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
                }
            }

            //--------------------


            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))
            {
                // label.xmldup is the first marker claimed, so this return and the next release
                // nothing.
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            //duplicate 상태 체크
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup")))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //Label Read
            iRetval = m_cLabelMgr.ReadXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //--------------------

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
            {
                // From here on, every failure releases the markers already claimed before
                // returning.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            //duplicate 상태 체크
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //LabelLink Read
            iRetval = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //--------------------

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "projectdatalist.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            //duplicate 상태 체크
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "projectdatalist.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //Projectdatalist Read
            iRetval = m_cProjectdataMgr.ReadProjectdataXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //--------------------

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "dataprotection.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            //duplicate 상태 체크
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "dataprotection.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //Projectdataprotection Read
            iRetval = m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //--------------------
            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "_storedhdb.hdbdup"))
            {
                // The stored hdb marker is claimed last, after every XML database has loaded into
                // its manager.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //_storedhdb file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //프로젝트 데이터를 체크아웃 한다.
            iRetval = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
            // As in DeleteAllHistory's CURRENT mode,
            // ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST is let through; any other
            // non-zero code aborts.
            if ((iRetval != 0) && (ECErrorCodeDefinition.ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST != iRetval))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //delete stored user security level template and xmldb
            iRetval = m_cUserMgr.DeleteStoredSecuritylevelXMLDB(iLabelID, ref bDeleteUserFlag);
            // Removes the stored security level data kept for iLabelID. A failure aborts before
            // the protection data or the label's history is changed.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //delete stored projectdata protection template and xmldb
            iRetval = m_cProjectdataMgr.DeleteStoredProjectdataProtectionXMLDB(iLabelID, ref bDeleteProjectdataProtectionFlag);
            // Removes the stored project data protection kept for iLabelID, in the same way as the
            // security level step above.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // The label manager then removes the history tied to iLabelID from the loaded label
            // and label link data. These changes reach disk only through the writes below.
            iRetval = m_cLabelMgr.DeleteHistoryRelatedLabel(iLabelID);
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //불필요한 정보 삭제
            iRetval = LocalDeleteProjectdataUnnecessary(ref bDeleteProjectdataFlag);
            // The purge comes after every label-related deletion. Its flag alone decides whether
            // the project data files are written.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //Optimize
            m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempDirectory);
            // Optimize and repack run unconditionally here, whereas DeleteLabel runs them only
            // when a stored snapshot was actually removed.
            iRetval = LocalOptimizeHdb(szTempDirectory, "_storedhdb");

            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            iRetval = LocalCompressStoredHdb();
            // The stored hdb marker is released right after the repack, before its result is
            // tested. A failure then releases the remaining markers.
            m_cDupSupport.CloseDupFile(szProjectPath, "_storedhdb.hdbdup");

            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            // Label links are written before labels, so a labellink failure leaves label.xml
            // unwritten.
            iRetval = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");

            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            iRetval = m_cLabelMgr.WriteXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");

            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            if (bDeleteProjectdataFlag)
            {
                // Protection is written only if the project data list write returned 0, and both
                // are written only when the purge reported removed protection data.
                iRetval = m_cProjectdataMgr.WriteProjectdataXMLDB();
                if (iRetval == 0)
                {
                    iRetval = m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();
                }
            }

            // Releases the projectdatalist and dataprotection markers along with anything else
            // still held.
            m_cDupSupport.CloseAllDupFile(szProjectPath);

            return iRetval;
        }


        /// <summary>
        /// 불필요한 Project data XML을 삭제하는 함수
        /// </summary>
        /// <param name="bDeleteProjectdataFlag">Project data가 삭제되었는지 여부</param>
        /// <returns></returns>
        private int LocalDeleteProjectdataUnnecessary(ref bool bDeleteProjectdataFlag)
        {
            int iRetval = 0;
            bool bDeleteProjectdataProtectionFlag = false;

            // Reset first, so the caller's flag reflects only this run. It becomes true if any
            // scrapped item's deletion reports removed protection, and nothing in the loop sets it
            // back to false. Example: three scrapped rows where only the second reports removed
            // protection leave the flag true.
            bDeleteProjectdataFlag = false;

            //scrap list 검색
            DSPROJECTDATA.D_ProjectdataRow[] rowProjectdata = null;
            // SCRAP_TRUE selects scrapped project data from the loaded list. Each caller in this
            // class calls ReadProjectdataXMLDB before calling this method.
            iRetval = m_cProjectdataMgr.GetProjectdataList(ECDataSetSupport.SCRAP_TRUE, ref rowProjectdata);
            if (iRetval != 0)
            {
                return iRetval;
            }

            //scrap된 projectdata 삭제
            if (1 <= rowProjectdata.Length)
            {
                // Deletions go one ID at a time. The first failure returns its code with earlier
                // deletions already made in memory, and every caller then aborts without writing.
                for (int iCnt = 0; iCnt < rowProjectdata.Length; iCnt++)
                {
                    iRetval = m_cProjectdataMgr.DeleteProjectdataAndRelatedProjectdataProtection(rowProjectdata[iCnt].iID, ref bDeleteProjectdataProtectionFlag);
                    if (iRetval != 0)
                    {
                        return iRetval;
                    }
                    if (bDeleteProjectdataProtectionFlag == true)
                    {
                        bDeleteProjectdataFlag = true;
                    }
                }
            }

            // An empty scrap list also reaches here, returning 0 with the flag still false.
            return 0;
        }

        /// <summary>
        /// Label 목록을 정렬 방식에 따라 보여주는 함수
        /// </summary>
        /// <param name="iSortMode">
        /// 정렬할 때 기준이 될 mode (생성방식, 이름, 생성 일자, 정렬자)
        /// ECModelDefine의 Label Sort Mode 참조
        /// </param>
        /// <param name="rowLabel">
        /// 반환되는 label list, Label DataSet의 m_cDataTableLabel을 DataRow 배열로 바꿔 반환(정렬 적용X)
        /// </param>
        /// <returns>성공: 0, 실패: 0이 아닌값</returns>
        public int GetLabelList(int iSortMode, ref DSLABEL.D_LabelRow[] rowLabel)
        {
            int iRetval = 0;

            //must be initialized
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            if (iRetval != 0)
            {
                return iRetval;
            }

            //read label
            iRetval = m_cLabelMgr.ReadXMLDB();
            // label.xml is loaded without claiming a marker, and nothing is written back.
            if (iRetval != 0)
            {
                return iRetval;
            }

            //get label list
            iRetval = m_cLabelMgr.GetLabelList(iSortMode, ref rowLabel);
            // The sort mode goes straight to the label manager; any code it returns passes through
            // unchanged.
            if (iRetval != 0)
            {
                return iRetval;
            }

            return 0;
        }

        /// <summary>
        /// 해당 Label의 정보(Name, Comment, Creator, Created Date)를 가져오는 함수
        /// </summary>
        /// <param name="iLabelID"></param>
        /// <param name="rowLabel"></param>
        /// <returns></returns>
        public int GetLabelInfo(int iLabelID, ref DSLABEL.D_LabelRow rowLabel)
        {
            int iRetval = 0;

            //must be initialized
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            if (iRetval != 0)
            {
                return iRetval;
            }

            //read label
            iRetval = m_cLabelMgr.ReadXMLDB();
            // Same read-only pattern as GetLabelList: no writability check, no marker and no
            // write.
            if (iRetval != 0)
            {
                return iRetval;
            }

            //get label info
            iRetval = m_cLabelMgr.GetLabelInfo(iLabelID, ref rowLabel);
            if (iRetval != 0)
            {
                return iRetval;
            }

            return 0;
        }

        /// <summary>
        /// 해당 Label의 정보(Name, Comment)를 설정하는 함수
        /// </summary>
        /// <param name="iLabelID"></param>
        /// <param name="iSetLabelMode"></param>
        /// <param name="rowLabel"></param>
        /// <returns></returns>
        public int SetLabelInfo(int iLabelID, int iSetLabelMode, DSLABEL.D_LabelRow rowLabel)
        {
            int iRetval = 0;
            string szProjectPath = string.Empty;

            //must be initialized
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            if (iRetval != 0)
            {
                return iRetval;
            }

            // Accepts iSetLabelMode only from ESPRJ2_SETLABELMODE_STANDARD through
            // ESPRJ2_SETLABELMODE_All inclusive. Values outside that range return
            // ERR_CODE_ARG_INVALID before any file work.
            if (ECDefine.ESPRJ2_SETLABELMODE_STANDARD > iSetLabelMode || ECDefine.ESPRJ2_SETLABELMODE_All < iSetLabelMode)
            {
                return ECErrorCodeDefinition.ERR_CODE_ARG_INVALID;
            }

            //get project path
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //read label
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            // Only label.xmldup is claimed here, so each error path closes just that marker with
            // CloseDupFile instead of CloseAllDupFile.
            if (!m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            iRetval = m_cLabelMgr.ReadXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");

                return iRetval;
            }

            //set label
            iRetval = m_cLabelMgr.SetLabelInfo(iLabelID, iSetLabelMode, rowLabel);
            // SetLabelInfo changes only the loaded copy. A failure returns before WriteXMLDB, so
            // label.xml keeps its previous content.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");

                return iRetval;
            }

            //write label xmldb
            iRetval = m_cLabelMgr.WriteXMLDB();
            // The marker is released whether or not the write succeeded; the write's code is
            // returned afterwards.
            m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");
            if (iRetval != 0)
            {
                return iRetval;
            }

            return 0;
        }

        /// <summary>
        /// 해당 Label을 생성 하는 함수
        /// </summary>
        /// <param name="szName">Label 이름</param>
        /// <param name="szComment">Label Comment</param>
        /// <param name="iLabelID">생성한 label의 ID(return용)</param>
        /// <returns></returns>
        public int CreateLabel(string szName, string szComment, ref int iLabelID)
        {
            int iRetval = 0;
            string szProjectPath = string.Empty;

            //must be initialized
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            if (iRetval != 0)
            {
                return iRetval;
            }

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            //project Path

            ECDirectorySupport cDirectorySupport;
            //Directory support
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorCodeDefinition.ERR_CODE_NEW_FAIL;
            }

            //보안키 존재하는지 확인
            if (m_cUserMgr.IsEntrySecurityKey())
            {
                // When the user manager reports a security key entry, the project must have passed
                // security key authentication, or the call returns
                // ERR_CODE_MGR_USER_IS_NOT_SECURITY_KEY_AUTHENTICATION. Projects with no key skip
                // this test.
                if (!m_cProjectMgr.IsSecurityKeyAuthentication())
                    return ECErrorCodeDefinition.ERR_CODE_MGR_USER_IS_NOT_SECURITY_KEY_AUTHENTICATION;
            }

            //User managed 이면 label template, label xmldb, stored hdb 파일 제어
            if (m_cProjectMgr.IsUserManagedMode())
            {
                //file open check
                FileAttributes cExcpFileAttribute0 = 0;
                // Only in user-managed mode are label.xml and an existing _storedhdb checked for
                // writability. In the other mode label.xml is written with no precheck.
                if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute0)))
                {
                    return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
                }
                //--------------------
                //file open check
                FileAttributes cExcpFileAttribute1 = 0;
                if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
                {
                    if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "_storedhdb"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute1)))
                    {
                        return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
                    }
                }
                //--------------------
            }

            //read label
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            if (!m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            iRetval = m_cLabelMgr.ReadXMLDB();
            if (iRetval != 0)
            {
                // CloseAllDupFile releases label.xmldup, the only marker held at this point.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }
            //create label
            iRetval = m_cLabelMgr.CreateLabel(szName, szComment, ref iLabelID);
            // The label manager assigns the new ID to iLabelID in memory. The label reaches disk
            // only through WriteXMLDB at the end, so any failure between here and there leaves
            // label.xml without the new label.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }


            //Project Mode 가 User Managed 이면 Label Xmldb, Template 파일을 보관해  놓는다.

            if (m_cProjectMgr.IsUserManagedMode())
            {
                //storedHDB을 Temp directory에 압축해제 한다.
                if (m_cDupSupport.IsOpenDupFile(szProjectPath, "_storedhdb.hdbdup"))
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
                }
                if (!m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup"))
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
                }

                // No expansion code is let through here; a non-zero result ends the call before
                // any stored snapshot is written.
                iRetval = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }

                //projectdataprotection template 파일과 xmldb파일 저장
                iRetval = m_cProjectdataMgr.WriteStoredProjectdataProtectionXMLDB(iLabelID);
                // The protection and security level snapshots are stored under the ID just
                // assigned by CreateLabel, which is why these writes must follow it.
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }

                //user security level template 파일과 xmldb파일 저장
                iRetval = m_cUserMgr.WriteStoredSecuritylevelXMLDB(iLabelID);
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }

                // The marker is released straight after the repack, before its result is tested.
                iRetval = LocalCompressStoredHdb();
                m_cDupSupport.CloseDupFile(szProjectPath, "_storedhdb.hdbdup");

                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }
            }

            // In non-user-managed mode this is the only change persisted, and the stored hdb
            // marker is never claimed.
            iRetval = m_cLabelMgr.WriteXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "label.xmldup");

            if (iRetval != 0)
            {
                return iRetval;
            }

            return 0;
        }

        /// <summary>
        /// 해당 Label과 연관된 모든 객체 삭제 하는 함수
        /// 1. User Security Level 중 해당 label의 Template 및 xml 파일 삭제
        ///    해당 label과 연관된 user security level은 해당 label의 생성 전 사용하던 security level(default or custom)으로 변경
        /// 2. Project data Protection 중 해당 label의 Template 및 xml 파일 삭제
        ///    해당 label과 연관된 project data protection은 해당 label의 생성 전 사용하던 protection(default or custom)으로 변경
        /// 3. 해당 label 관련 정보가 저장된 파일에서 data 삭제
        ///    - labellink.xml
        ///    - label.xml
        /// </summary>
        /// <param name="iLabelID"></param>
        /// <returns></returns>
        public int DeleteLabel(int iLabelID)
        {
            int iRetval = 0;
            string szProjectPath = string.Empty;
            string szTempDirectory = string.Empty;
            bool bDeleteUserFlag = false;
            bool bDeleteProjectdataProtectionFlag = false;

            //must be initialized
            iRetval = m_cHistoryMgr.CheckInitialHistory();
            if (iRetval != 0)
            {
                return iRetval;
            }

            ECDirectorySupport cDirectorySupport;
            //Directory support
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorCodeDefinition.ERR_CODE_NEW_FAIL;
            }

            //project Path
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //file open check
            FileAttributes cExcpFileAttribute0 = 0;
            // Checks label.xml, labellink.xml and, when it exists, _storedhdb. The project data
            // files are not checked because this method does not write them.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute0)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            FileAttributes cExcpFileAttribute1 = 0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "labellink.xml"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute1)))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
            }
            //--------------------
            //file open check
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                FileAttributes cExcpFileAttribute2 = 0;
                if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "_storedhdb"), FileMode.Create, FileAccess.Write, ref cExcpFileAttribute2)))
                {
                    return ECErrorCodeDefinition.ERR_CODE_FILE_OPEN_FAIL;
                }
            }

            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            //read label
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            if (!m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup"))
            {
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            iRetval = m_cLabelMgr.ReadXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //read linklabelhistory Xmldb
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }
            if (!m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            iRetval = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //file duplication check
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "_storedhdb.hdbdup"))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_ALREADY_OPEN;
            }

            //_storedhdb file duplication
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorCodeDefinition.ERR_CODE_FILE_DUP_ERROR;
            }

            //프로젝트 데이터를 체크아웃 한다.
            iRetval = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
            // Mode 1 accepts a missing stored hdb and leaves the temp directory empty.
            if (iRetval != 0)
            {
                // Every non-zero code from the expansion ends the call. There is no exception for
                // ERR_CODE_MGR_PROJECTDATA_HISTORY_CORE_FILE_IS_NOT_EXIST as there is in
                // DeleteHistoryRelatedLabel.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //delete label from database
            iRetval = m_cLabelMgr.DeleteLabel(iLabelID);
            // The label is removed from the loaded data first. The stored snapshot deletions below
            // then report through bDeleteUserFlag and bDeleteProjectdataProtectionFlag whether
            // anything was removed.
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //delete stored user security level template and xmldb
            iRetval = m_cUserMgr.DeleteStoredSecuritylevelXMLDB(iLabelID, ref bDeleteUserFlag);
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //delete stored projectdata protection template and xmldb
            iRetval = m_cProjectdataMgr.DeleteStoredProjectdataProtectionXMLDB(iLabelID, ref bDeleteProjectdataProtectionFlag);
            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            //삭제한 DB가 있으면
            if (bDeleteUserFlag || bDeleteProjectdataProtectionFlag)
            {
                // Optimize and repack run only when at least one stored snapshot was deleted. For
                // example, user flag true and protection flag false still repacks, while both
                // false skips the repack entirely.
                m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempDirectory);

                iRetval = LocalOptimizeHdb(szTempDirectory, "_storedhdb");
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }

                iRetval = LocalCompressStoredHdb();
                if (iRetval != 0)
                {
                    m_cDupSupport.CloseAllDupFile(szProjectPath);
                    return iRetval;
                }
            }
            // Released after the optional repack and before the XML writes, which do not touch the
            // stored hdb.
            m_cDupSupport.CloseDupFile(szProjectPath, "_storedhdb.hdbdup");

            // Label links are written before labels, so a failure here leaves label.xml unwritten.
            iRetval = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
            m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");

            if (iRetval != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetval;
            }

            iRetval = m_cLabelMgr.WriteXMLDB();
            // CloseAllDupFile releases label.xmldup and anything else still held, whether or not
            // the write succeeded.
            m_cDupSupport.CloseAllDupFile(szProjectPath);
            if (iRetval != 0)
            {
                return iRetval;
            }

            return 0;
        }      

    }
}
