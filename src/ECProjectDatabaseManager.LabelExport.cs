/*
 * Maintains the labels of an open project, reads stored history bodies, and exports a project to
 * an archive. Each public method returns an int status, 0 on success, and stops at the first
 * nonzero code returned by the sub-managers. Writers guard the shared XML DBs by opening dup files
 * through m_cDupSupport, after first refusing when IsOpenDupFile reports the file as held. The
 * label-link methods share m_bLinkLabelHistoryXMLDBLock across calls, and ReadProjectdataAtHistory
 * shares m_bStoredHdbLock and m_bStoredDataprotectionXMLDBLock, so a run of batch calls must end
 * with a closing call. LocalDecompressStoredHdb and LocalCompressStoredHdb move _storedhdb between
 * the project folder and the project temp directory. ExportProject does its work on a temp copy
 * through a second manager instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NorviLia;
using StructuredUtil;

namespace NorviLia
{
    public partial class ECProjectDatabaseManager
    {
        //********************************************************************************
        //********************************************************************************
        // clean label id
        public int CleanLabelID()                                                      // clean label id
        {
            // Takes the dup-file locks in a fixed order: checkout.xmldup, then label.xmldup, then
            // labellink.xmldup, then _storedhdb.hdbdup. Every failure after the first lock calls
            // CloseAllDupFile, so no lock outlives the call.
            int iRetCode = 0;
            // The path stays empty until GetProjectFullPath fills it after the projectdata read.
            // Every dup-file call below uses it as the directory, so the checkout lock and all
            // later locks refer to the same project folder.
            string szProjectPath = string.Empty;
    
            // check project open state
            if (!(m_cProjectMgr.IsOpen()))
            {
                // Nothing has been allocated or locked yet, so the call can return directly.
                return ECErrorDefine.ESDB2_PROJECTNOTOPEN_ERR;
            }

            ECDirectorySupport cDirectorySupport;
            try
            {
                // The helper is only needed for the two write-access checks further down. A
                // constructor exception is reported as a memory error rather than passed on to the
                // caller.
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
    
            // read projectdata xmldb
            iRetCode = m_cProjectdataMgr.ReadProjectdataXMLDB();                            
            // The projectdata DB is read before any dup file is taken, so a failure here needs no
            // cleanup.
            if (iRetCode != 0)
            {
                return iRetCode;
            }
    
            // open dup file (checkout.xmldup)
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
            // When checkout.xmldup is already held, the call refuses rather than sharing it. No
            // lock has been taken yet, so a plain return is enough on this path and on the open
            // failure just below.
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "checkout.xmldup"))                       
            {
                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "checkout.xmldup")))
            {
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }

            // read projectdata checkout xmldb
            iRetCode = m_cProjectdataMgr.ReadProjectdataCheckoutXMLDB();
            // From this point checkout.xmldup is held. Each error return therefore goes through
            // CloseAllDupFile, which releases every dup file under the project path at once, so
            // later steps need not track which ones they opened.
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }
    
            // check checkout projectdata
            if (m_cProjectdataMgr.CheckCheckoutProjectdata())
            {
                // When CheckCheckoutProjectdata reports true, the labels are left unchanged and
                // ESDB2_CHECKOUTPROJECTDATAEXIST_ERR is returned.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_CHECKOUTPROJECTDATAEXIST_ERR;
            }
    
            // confirm write enable file
            FileAttributes emFileAttributes = (FileAttributes)0;
            // label.xml and labellink.xml are both checked for write access before the label DBs
            // are read or cleaned. A file that cannot be written stops the call with ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR
            // before anything changes.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "label.xml"), FileMode.Create, FileAccess.Write, ref emFileAttributes)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }
            FileAttributes emFileAttributes2 = (FileAttributes)0;
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szProjectPath, "labellink.xml"), FileMode.Create, FileAccess.Write, ref emFileAttributes2)))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }
                
            // open dup file (label.xmldup)
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "label.xmldup"))                             
            {
                // Even the already-open case must release the checkout lock taken above, so it
                // also closes all dup files before returning.
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "label.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }
                                                                
            // read xmldb
            iRetCode = m_cLabelMgr.ReadXMLDB();                                     
            // The label DB is read only after label.xmldup is held, so the copy in memory is the
            // one the later WriteXMLDB replaces.
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }

            // open dup file (labellink.xmldup)
            if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))                    
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
            }
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }

            // read linklabelhistory xmldb
            iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            // The link DB is read under the labellink.xmldup lock for the same reason. After this
            // both label DBs are loaded for the clean step.
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }

            // decompress _storedhdb (the label snapshots in it are keyed by label ID)
            if (!(m_cDupSupport.OpenDupFile(szProjectPath, "_storedhdb.hdbdup")))
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }
            // Write mode is used here. If the project has no _storedhdb, LocalDecompressStoredHdb
            // returns 0 instead of ESDB2_FILENOTEXIST_ERR, so a project without stored snapshots
            // can still have its label IDs cleaned.
            iRetCode = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_WRITE);
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }

            // clean label id                                                                   
            iRetCode = m_cLabelMgr.CleanLabelID();
            // Only the label manager's return code is examined. Any nonzero value ends the call
            // after all dup files are released, and at that point neither label DB has been
            // written back.
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                // ESDB2_NOTNEEDCLEAN_MESSEAGE from the label manager's clean counts as success. The locks are
                // released and nothing is written.
                if (ECErrorDefine.ESDB2_NOTNEEDCLEAN_MESSEAGE == iRetCode)
                {
                    return 0;
                }
                return iRetCode;
            }

            // compress _storedhdb
            iRetCode = LocalCompressStoredHdb();
            // LocalCompressStoredHdb packs the temp _storedhdb back into the project folder and
            // keeps the previous archive as _storedhdb.bak until the compress succeeds. A failure
            // here stops the call before either label DB is written.
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }

            // write linklabelhistory xmldb
            iRetCode = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
            // labellink.xmldup is released as soon as its DB has been written, before the write
            // result is tested. The locks that remain are released by CloseAllDupFile on either
            // path.
            m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
            if (iRetCode != 0)
            {
                m_cDupSupport.CloseAllDupFile(szProjectPath);
                return iRetCode;
            }

            // write xmldb
            iRetCode = m_cLabelMgr.WriteXMLDB();
            // CloseAllDupFile runs before the status test, so checkout.xmldup, label.xmldup and
            // _storedhdb.hdbdup are released whether or not the label DB write succeeded. The link
            // DB is written before the label DB.
            m_cDupSupport.CloseAllDupFile(szProjectPath);
            if (iRetCode != 0)
            {
                return (iRetCode);
            }

            // Reaching this return means the stored hdb, the link DB and the label DB have all
            // been rewritten.
            return 0;
        }

        //********************************************************************************
        //********************************************************************************
        // read projectdata at history
        public int ReadProjectdataAtHistory(int iOperationMode, int iLabelID, int iHistoryID, ref UInt32 uiDataSize, ref byte[] ucDatabody)                                                   // read projectdata at history          
        {
            // Returns the stored body of iHistoryID through uiDataSize and ucDatabody.
            // OPEMODE_NORMAL repeats every read on each call. OPEMODE_PROGRESSION does the label
            // read, the label lookup and the decompress only on the first call of a run, and the
            // protection reads likewise, keyed on two flags. OPEMODE_PROGRESSIONEND only clears
            // those flags and returns.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            // The initial-history check runs in every mode, including OPEMODE_PROGRESSIONEND, so a
            // failing check also prevents the flags from being reset.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // reset storedhdb lock
            if (ECDefine.OPEMODE_PROGRESSIONEND == iOperationMode)
            {
                // Clearing both flags makes the next OPEMODE_PROGRESSION call decompress the hdb
                // and read the protection data again. Resetting the related-label flag stops the
                // permission state of the finished run from carrying into later calls.
                m_bStoredHdbLock = false;
                m_bStoredDataprotectionXMLDBLock = false;
                m_cProjectMgr.ResetUserManagedModeRelatedLabel();
                // No body is read in this mode, so iHistoryID is ignored and the ref parameters
                // keep their incoming values.
                return 0;
            }

            // decompress _storedhdb
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_PROGRESSION == iOperationMode) && (!m_bStoredHdbLock)))
            {
                // read xmldb
                iRetCode = m_cLabelMgr.ReadXMLDB();                                     
                // The label DB is loaded so that the label lookup below has current rows.
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                // get label info
                DSLABEL.D_LabelRow pstLabel = null;
                // Only the status of the lookup is used. An unknown iLabelID ends the call before
                // the temp directory is touched.
                iRetCode = m_cLabelMgr.GetLabelInfo(iLabelID, ref pstLabel);
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                // decompress stored hdb
                iRetCode = LocalDecompressStoredHdb(ECDefine.DECOMPRESSHDBMODE_READONLY);
                // Read-only mode: a project without _storedhdb returns ESDB2_FILENOTEXIST_ERR
                // after the temp directory has been emptied.
                if (iRetCode != 0)
                {
                    return (iRetCode);
                }

                // set storedhdb lock
                if (ECDefine.OPEMODE_PROGRESSION == iOperationMode)
                {
                    // The flag is set only after a successful decompress, so a failing first
                    // OPEMODE_PROGRESSION call leaves it false and the next call tries again.
                    m_bStoredHdbLock = true;
                }
            }
    
            // read stored xmlDB
            iRetCode = m_cHistoryMgr.ReadStoredXMLDB();                                     
            // The stored DB is read on every call that gets this far, including progression calls
            // that skipped the decompress above.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // confirm entry key (point)
            if (m_cUserMgr.IsEntrySecurityKey())
            {
                // The key-authentication test applies only when an entry security key is
                // registered. Without a key this block is skipped entirely, and a failed
                // authentication returns the literal status code below.
                if (false == m_cProjectMgr.IsSecurityKeyAuthentication())
                {
                    return 50531848;
                }
            }

            // confirm label protection and user permission
            if (m_cProjectMgr.IsUserManagedMode())
            {
                // get history info
                DSHISTORY.D_HistoryRow pstStoredHistory = null;
                // The stored history row supplies the projectdata ID for the permission check
                // further down. A history ID missing from the stored DB ends the call here.
                iRetCode = m_cHistoryMgr.GetStoredHistoryInfo(iHistoryID, ref pstStoredHistory);
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                // get current userid (this point)
                int iCurrentUserSecuritylevel = 0;
                // The status of this call is not tested. The level it writes is the one passed to
                // CheckProjectdataPermissionRelatedLabel below.
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentUserSecuritylevel);

                // read stored dataprotection xmlDB
                if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_PROGRESSION == iOperationMode) && (!m_bStoredDataprotectionXMLDBLock)))
                {
                    // read stored xmlDB
                    iRetCode = m_cProjectdataMgr.ReadStoredProjectdataProtectionXMLDB(iLabelID);
                    // From the stored protection read, ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR is tolerated. The security levels
                    // are then not read and this call does not set the related-label flag, so the
                    // read check below runs only if the flag was set earlier.
                    if ((iRetCode != 0) && (ECErrorDefine.ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR != iRetCode))
                    {
                        // Any status other than 0 or the tolerated code is returned unchanged.
                        return iRetCode;
                    }
                    if (iRetCode == 0)
                    {
                        // Security levels are read for the same label as the protection data, so
                        // the permission check compares data from one labelled state.
                        iRetCode = m_cUserMgr.ReadStoredSecuritylevelXMLDB(iLabelID);
                        // Once protection data has been read, the same ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR from the
                        // security-level read is not tolerated and is returned as ESDB2_XMLDBBROKEN_ERR.
                        if (ECErrorDefine.ESDB2_NOTSECURITYMODEPROJECTRELATEDLABEL_ERR == iRetCode)
                        {
                            return ECErrorDefine.ESDB2_XMLDBBROKEN_ERR;
                        }
                        if (iRetCode != 0)
                        {
                            return iRetCode;
                        }

                        // set user mode relatec label
                        m_cProjectMgr.SetUserManagedModeRelatedLabel();
                    }

                    // set _storedhdb lock
                    if (ECDefine.OPEMODE_PROGRESSION == iOperationMode)
                    {
                        // The flag is set even when the protection read returned the tolerated
                        // code, so later progression calls skip both reads until
                        // OPEMODE_PROGRESSIONEND.
                        m_bStoredDataprotectionXMLDBLock = true;
                    }
                }

                // In a progression run the flag may have been set by an earlier call, not only by
                // the reads in this one.
                if (m_cProjectMgr.IsUserManagedModeRelatedLabel())
                {
                    // reset user managed mode related label
                    if (iOperationMode == ECDefine.OPEMODE_NORMAL)
                    {
                        // In OPEMODE_NORMAL the flag is cleared before the check so it does not
                        // carry into the next call. In OPEMODE_PROGRESSION it stays set until
                        // OPEMODE_PROGRESSIONEND.
                        m_cProjectMgr.ResetUserManagedModeRelatedLabel();
                    }

                    // confirm read permission
                    if (!(m_cProjectdataMgr.CheckProjectdataPermissionRelatedLabel(iCurrentUserSecuritylevel, pstStoredHistory.iProjectdataID, ECDefine.PERMISSIONKIND_DATAREAD)))
                    {
                        // The current user's level must allow data reading for the projectdata of
                        // the requested history. On refusal the body is never read and the ref
                        // parameters are left as passed.
                        return ECErrorDefine.ESDB2_DATAREADNOTPERMIT_ERR;
                    }
                }
            }                                                                              

            // read stored body
            iRetCode = m_cHistoryMgr.ReadStoredProjectdataAtHistory(iHistoryID, ref uiDataSize, ref ucDatabody);
            // The body is read last, so every earlier refusal leaves uiDataSize and ucDatabody
            // unchanged.
            if (iRetCode != 0)
            {
                return iRetCode;
            }
    
            return 0;
        }

        //********************************************************************************
        //********************************************************************************
        // append projectdata to label
        public int AppendProjectdataToLabel(int iOperationMode, int iProjectdataID, int iLabelID)               // append projectdata to label
        {
            // OPEMODE_NORMAL opens labellink.xmldup, reads, appends, writes and releases in one
            // call. OPEMODE_ONMEMORY opens and reads only on the first call of a batch, sets
            // m_bLinkLabelHistoryXMLDBLock, and appends in memory. OPEMODE_WRITEXMLFILE appends
            // nothing and, if a batch is open, writes the DB, releases the dup file and clears the
            // flag.
            int iRetCode = 0;

            // get full path
            string szProjectPath = string.Empty;
            // The path is fetched first because every dup-file call below names the file relative
            // to it.
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            // The initial-history check runs in every mode, so even a closing OPEMODE_WRITEXMLFILE
            // call can fail here and leave an open batch's dup file held.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // read xmldb
            iRetCode = m_cLabelMgr.ReadXMLDB();
            // The label DB is reread on each call, in every mode, before the batch flag is looked
            // at.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // release
            if (ECDefine.OPEMODE_WRITEXMLFILE == iOperationMode)
            {
                if (!m_bLinkLabelHistoryXMLDBLock)
                {
                    // With no open batch there is nothing to flush, so OPEMODE_WRITEXMLFILE
                    // succeeds without touching the dup file or the link DB.
                    return 0;
                }
            }

            // open dup file (labellink.xmldup)
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                // An already open labellink.xmldup makes the call fail with ESDB2_XMLDBEXCLUSIVEOPEN_ERR rather than
                // share the file. A mode 0 call during an open mode 1 batch therefore fails here.
                if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
                {
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
                {
                    // The open failed, so no lock is held and nothing needs closing.
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // read linklabelhistory xmldb
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                // In OPEMODE_ONMEMORY the link DB is read only by the first call of a batch. Later
                // calls append to the copy already in memory without rereading the file.
                iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
                if (iRetCode != 0)
                {
                    // In both modes this call opened the dup file and no batch is open yet, so it
                    // is closed here.
                    m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    return iRetCode;
                }

                if (ECDefine.OPEMODE_ONMEMORY == iOperationMode)
                {
                    // The flag is set only after a successful read, so a failed first call leaves
                    // no batch open.
                    m_bLinkLabelHistoryXMLDBLock = true;
                }
            }

            // append projectdata to label
            if (ECDefine.OPEMODE_WRITEXMLFILE != iOperationMode)
            {
                // Example: ONMEMORY(p1, L), ONMEMORY(p2, L), then WRITEXMLFILE. The first call
                // opens and reads, both calls append in memory, and the third writes the link DB
                // once and releases labellink.xmldup.
                iRetCode = m_cLabelMgr.AppendProjectdataToLabel(iProjectdataID, iLabelID);
                if (iRetCode != 0)
                {
                    if (ECDefine.OPEMODE_NORMAL == iOperationMode)
                    {
                        // Only OPEMODE_NORMAL closes the dup file on failure. In OPEMODE_ONMEMORY
                        // the file stays open and the flag stays set, so the batch remains open
                        // and still needs an OPEMODE_WRITEXMLFILE call to release it.
                        m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    }
                    return iRetCode;
                }
            }

            // write linklabelhistory xmldb
            if (ECDefine.OPEMODE_ONMEMORY != iOperationMode)
            {
                // write linklabelhistory xmldb
                iRetCode = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
                // The dup file is closed and the flag cleared before the write status is checked,
                // so a failed write still ends the batch.
                m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                m_bLinkLabelHistoryXMLDBLock = false;
                if (iRetCode != 0)
                {
                    return iRetCode;
                }
            }

            // In OPEMODE_ONMEMORY success means only that the change is held in memory; nothing
            // has been written to labellink.xml yet.
            return 0;
        }
        
        //********************************************************************************
        //********************************************************************************
        // append history to label
        public int AppendHistoryToLabel(int iOperationMode, int iHistoryID, int iLabelID)                    // append history to label
        {
            // Follows the same three-mode protocol as AppendProjectdataToLabel, adding a history
            // instead of a projectdata entry. Both methods use the same
            // m_bLinkLabelHistoryXMLDBLock, so an on-memory batch can mix projectdata and history
            // appends and one OPEMODE_WRITEXMLFILE call from either method writes them all.
            int iRetCode = 0;

            // get full path
            string szProjectPath = string.Empty;
            // Fetched before the checks because the dup-file calls below use it.
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            // In every mode the initial history must pass before the link DB is touched.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // read xmldb
            iRetCode = m_cLabelMgr.ReadXMLDB();
            // The label DB is reread on each call, in every mode.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // release
            if (ECDefine.OPEMODE_WRITEXMLFILE == iOperationMode)
            {
                if (!m_bLinkLabelHistoryXMLDBLock)
                {
                    // A closing call without an open batch succeeds and changes nothing.
                    return 0;
                }
            }

            // open dup file (labellink.xmldup)
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
                {
                    // A held labellink.xmldup blocks the call rather than being shared. In
                    // OPEMODE_ONMEMORY this test is reached only by the first call of a batch.
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
                {
                    // No lock has been taken, so the plain return needs no cleanup.
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // read linklabelhistory xmldb
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
                if (iRetCode != 0)
                {
                    // This call opened the dup file just above and no batch flag has been set yet,
                    // so it closes the file itself.
                    m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    return iRetCode;
                }

                if (ECDefine.OPEMODE_ONMEMORY == iOperationMode)
                {
                    // Setting the flag here makes later ONMEMORY calls skip both the open and the
                    // read.
                    m_bLinkLabelHistoryXMLDBLock = true;
                }
            }

            // append history to label
            if (ECDefine.OPEMODE_WRITEXMLFILE != iOperationMode)
            {
                // OPEMODE_WRITEXMLFILE skips this step and only flushes what earlier on-memory
                // calls appended.
                iRetCode = m_cLabelMgr.AppendHistoryToLabel(iHistoryID, iLabelID);
                if (iRetCode != 0)
                {
                    if (ECDefine.OPEMODE_NORMAL == iOperationMode)
                    {
                        // In OPEMODE_ONMEMORY the lock is kept after a failed append, leaving
                        // earlier appends in the batch for the closing call.
                        m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    }
                    return iRetCode;
                }
            }

            // write linklabelhistory xmldb
            if (ECDefine.OPEMODE_ONMEMORY != iOperationMode)
            {
                // write linklabelhistory xmldb
                iRetCode = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
                // Closing the file and clearing the flag happen even when the write fails.
                m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                // With the flag cleared, the next OPEMODE_ONMEMORY call starts a new batch by
                // reopening and rereading the link DB.
                m_bLinkLabelHistoryXMLDBLock = false;
                if (iRetCode != 0)
                {
                    return iRetCode;
                }
            }

            // In OPEMODE_ONMEMORY the change exists only in memory until a closing call writes it.
            return 0;
        }
            
        //********************************************************************************
        //********************************************************************************
        // remove history from label
        public int RemoveHistoryFromLabel(int iOperationMode, int iHistoryID, int iLabelID)                    // remove history from label
        {
            // Removes a history from a label under the same three-mode protocol and the same
            // m_bLinkLabelHistoryXMLDBLock as the append methods, so removals and appends can
            // share one batch and one closing call.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            if (iRetCode != 0)
            {
                // In every mode the initial-history check comes first.
                return iRetCode;
            }

            // read xmldb
            iRetCode = m_cLabelMgr.ReadXMLDB();
            if (iRetCode != 0)
            {
                // The label DB is reread on each call, before the batch flag is examined.
                return iRetCode;
            }

            // release
            if (ECDefine.OPEMODE_WRITEXMLFILE == iOperationMode)
            {
                if (!m_bLinkLabelHistoryXMLDBLock)
                {
                    // With no open batch, the closing call returns 0 before the project path is
                    // even fetched.
                    return 0;
                }
            }

            // get full path
            string szProjectPath = string.Empty;
            // Here the path is fetched after the closing-call shortcut, which is only reached when
            // no batch is open.
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            // open dup file (labellink.xmldup)
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                if (m_cDupSupport.IsOpenDupFile(szProjectPath, "labellink.xmldup"))
                {
                    // A held labellink.xmldup blocks the call; in OPEMODE_ONMEMORY this test runs
                    // only when starting a new batch.
                    return ECErrorDefine.ESDB2_XMLDBEXCLUSIVEOPEN_ERR;
                }
                if (!(m_cDupSupport.OpenDupFile(szProjectPath, "labellink.xmldup")))
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            // read linklabelhistory xmldb
            if ((ECDefine.OPEMODE_NORMAL == iOperationMode) || ((ECDefine.OPEMODE_ONMEMORY == iOperationMode) && (!m_bLinkLabelHistoryXMLDBLock)))
            {
                // The link DB is loaded once per batch in OPEMODE_ONMEMORY and on every call in
                // OPEMODE_NORMAL.
                iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
                if (iRetCode != 0)
                {
                    // The file was opened by this call and no batch flag is set yet, so it is
                    // released here.
                    m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    return iRetCode;
                }

                if (ECDefine.OPEMODE_ONMEMORY == iOperationMode)
                {
                    // Set only after a successful read, so a failed first call leaves no batch
                    // open.
                    m_bLinkLabelHistoryXMLDBLock = true;
                }
            }

            // remove history from label
            if (ECDefine.OPEMODE_WRITEXMLFILE != iOperationMode)
            {
                // The removal acts on the in-memory link DB; the file changes only when a later
                // write step runs.
                iRetCode = m_cLabelMgr.RemoveHistoryFromLabel(iHistoryID, iLabelID);
                if (iRetCode != 0)
                {
                    if (ECDefine.OPEMODE_NORMAL == iOperationMode)
                    {
                        // In OPEMODE_ONMEMORY the lock is kept so the batch and its earlier
                        // changes survive a failed removal.
                        m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                    }
                    return (iRetCode);
                }
            }

            // write linklabelhistory xmldb
            if (ECDefine.OPEMODE_ONMEMORY != iOperationMode)
            {
                // write linklabelhistory xmldb
                iRetCode = m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
                // The lock is released even when the write fails.
                m_cDupSupport.CloseDupFile(szProjectPath, "labellink.xmldup");
                // Clearing the flag ends the batch whatever the write status was.
                m_bLinkLabelHistoryXMLDBLock = false;
                if (iRetCode != 0)
                {
                    return iRetCode;
                }
            }

            // In OPEMODE_ONMEMORY success means the removal is held in memory only.
            return 0;
        }
            
        //********************************************************************************
        //********************************************************************************
        // get historyid list related label
        public int GetHistoryIDListRelatedLabel(int iLabelID, ref int[] iHistoryID)         // get historyid list related label
        {
            // Reads the link DB without taking labellink.xmldup and returns the history IDs linked
            // to iLabelID through the ref array. On failure the array is left to whatever the
            // label manager did with it.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // read linklabelhistory xmldb
            iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            // The link DB is reread on each call, so the list reflects the file, not a pending
            // on-memory batch. A batch's in-memory changes may be replaced by this reread.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // get historyid list related label
            iRetCode = m_cLabelMgr.GetHistoryIDListRelatedLabel(iLabelID, ref iHistoryID);
            // The label manager's status is passed on unchanged.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            return 0;
        }

        //********************************************************************************
        //********************************************************************************
        // get projectdataid list related label
        public int GetProjectdataIDListRelatedLabel(int iLabelID, ref int[] iProjectdataID)         // get projectdataid list related label
        {
            // Same read-only pattern as GetHistoryIDListRelatedLabel, returning the projectdata
            // IDs linked to iLabelID. No dup file is opened, so a writer holding labellink.xmldup
            // does not block this read.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // read linklabelhistory xmldb
            iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            // The link DB is read from file on each call.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // get projectdataid list related label
            iRetCode = m_cLabelMgr.GetProjectdataIDListRelatedLabel(iLabelID, ref iProjectdataID);
            // The label manager fills iProjectdataID and its status is returned unchanged.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            return 0;
        }

        // get projectdataid list and historyid list related label
        public int GetProjectdataIDListHistoryIDListRelatedLabel(int iLabelID, ref int[] iProjectdataID, ref int[] iHistoryID)         // get projectdataid list and historyid list related label
        {
            // Returns both ID lists for one label from a single read of the link DB, so the two
            // arrays come from the same loaded copy.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // read linklabelhistory xmldb
            iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            // One read serves both lists, and no dup file is taken.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // get projectdataid list and historyid list related label
            iRetCode = m_cLabelMgr.GetProjectdataIDListHistoryIDListRelatedLabel(iLabelID, ref iProjectdataID, ref iHistoryID);
            // Both ref arrays are filled by one label-manager call; its status is returned
            // unchanged.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            return 0;
        }

        //********************************************************************************
        //********************************************************************************
        // restore projectdata related label
        public int RestoreProjectdataRelatedLabel(int iLabelID)                                 // restore projectdata related label
        {
            // In user-managed mode the current user needs project write permission, level 1, or
            // the call returns ESDB2_DATACREATENOTPERMIT_ERR. The link DB is read without taking labellink.xmldup.
            int iRetCode = 0;

            // check initial history
            iRetCode = m_cHistoryMgr.CheckInitialHistory();
            // The initial history must exist before any permission check or restore.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // confirm entry key (point)
            if (m_cUserMgr.IsEntrySecurityKey())
            {
                if (false == m_cProjectMgr.IsSecurityKeyAuthentication())
                {
                    // As in ReadProjectdataAtHistory, an entry security key requires passed key
                    // authentication, and the literal status is returned otherwise.
                    return 50531848;
                }
            }

            // confirm user permission
            if (m_cProjectMgr.IsUserManagedMode())
            {
                // get current userid (this point)
                int iCurrentUserSecuritylevel = 0;
                // The status of this call is not tested; the level it writes is the one checked
                // below.
                m_cUserMgr.GetCurrentUserSecuritylevel(ref iCurrentUserSecuritylevel);

                // read securitylevel xmldb
                iRetCode = m_cUserMgr.ReadSecuritylevelXMLDB();
                // The current security-level DB is read, not a stored copy from a label.
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                // confirm write permission
                if (!(m_cUserMgr.CheckProjectPermission(iCurrentUserSecuritylevel, ECDefine.PERMISSIONKIND_DATACREATION)))
                {
                    // A refusal ends the call before the link DB is read, so no restore takes
                    // place.
                    return ECErrorDefine.ESDB2_DATACREATENOTPERMIT_ERR;
                }
            }

            // read linklabelhistory xmldb
            iRetCode = m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
            // The link DB is read so the label manager knows which projectdata the label covers.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // restore projectdata related label
            iRetCode = m_cLabelMgr.RestoreProjectdataRelatedLabel(iLabelID);
            // The label manager's restore status is passed on unchanged.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            return 0;
        }
    
        //********************************************************************************
        //********************************************************************************
        // local decompress stored hdb archive
        private int LocalDecompressStoredHdb(int iDecompressMode)                       // local decompress stored hdb archive
        {
            // Prepares the project temp directory and unpacks the project's _storedhdb into it. In
            // read-only mode a missing archive is an error. In write mode it is not, which lets a
            // label clean proceed on a project with no stored snapshots.
            int iRetCode = 0;
            string szTempDirectoryPath = string.Empty;

            // get temp directory
            m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempDirectoryPath);

            ECDirectorySupport cDirectorySupport;
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            // On the first use the temp directory is created and its path stored on the project
            // manager, so later calls and LocalCompressStoredHdb find the same directory.
            if(string.Empty == szTempDirectoryPath)
            {
        	    // create temp directory
                iRetCode = cDirectorySupport.CreateTempDirectory(ref szTempDirectoryPath);
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                m_cProjectMgr.SetProjectTempDirectoryFullPath(szTempDirectoryPath);
            }
            else
            {            
                // delete _storedhdb
                iRetCode = cDirectorySupport.DeleteFile(szTempDirectoryPath, "_storedhdb");
                // A reused temp directory is emptied before unpacking: _storedhdb first, then
                // every file Directory.GetFiles lists, so old extracted files do not mix with new
                // ones. Subdirectories are not listed by GetFiles and stay in place.
                if (iRetCode != 0)
                {
                    return iRetCode;
                }

                // delete files in temp directory
                string[] szFileNameList = null;
                try
                {
                    // Directory.GetFiles throws for a missing or inaccessible directory; any
                    // exception is reported as a decompress error.
                    szFileNameList = Directory.GetFiles(szTempDirectoryPath);
                }
                catch
                {
                    return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                }
                for (int iCurrentIndex = 0; iCurrentIndex < szFileNameList.Length; iCurrentIndex++)
                {
                    // The first failed delete ends the call and leaves the remaining files in
                    // place.
                    iRetCode = cDirectorySupport.DeleteFile(szTempDirectoryPath, szFileNameList[iCurrentIndex]);
                    if (iRetCode != 0)
                    {
                        return iRetCode;
                    }
                }
            }

            // check _storedhdb
            string szProjectFullPath = string.Empty;
            m_cProjectMgr.GetProjectFullPath(ref szProjectFullPath);
            if (cDirectorySupport.CheckFileExist(szProjectFullPath, "_storedhdb"))
            {               
                // Decompress extracts the archive from the project folder into the emptied temp
                // directory.
                if (!(cDirectorySupport.Decompress(Path.Combine(szProjectFullPath, "_storedhdb"), szTempDirectoryPath)))
                {
                    return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                }
            }
            else
            {
                // Trace in write mode with no archive: the temp directory is emptied, 0 is
                // returned, and LocalCompressStoredHdb later finds no temp _storedhdb and deletes
                // the project's archive instead.
                if (ECDefine.DECOMPRESSHDBMODE_READONLY == iDecompressMode)
                {
                    // Read-only callers need the archive's contents, so its absence is reported.
                    return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
                }
            }

            // Success leaves the temp directory holding the unpacked archive, or empty in write
            // mode when there was no archive.
            return 0;
        }
    
        //********************************************************************************
        //********************************************************************************
        // local compress stored hdb archive
        private int LocalCompressStoredHdb()                                    // local compress stored hdb archive
        {
            // Packs the temp directory's _storedhdb back into the project's _storedhdb. If the
            // temp directory holds no _storedhdb, the project's archive is deleted and that
            // delete's result is returned. An empty temp path returns ESDB2_FILENOTEXIST_ERR.
            int iRetCode = 0;
            // The temp path must already have been set by LocalDecompressStoredHdb on this project
            // manager.
            string szTempDirectoryPath = string.Empty;
            string szProjectPath = string.Empty;

            // get temp directory
            m_cProjectMgr.GetProjectTempDirectoryFullPath(ref szTempDirectoryPath);
            // An empty path means no decompress has run, so there is nothing to pack.
            if (string.Empty == szTempDirectoryPath)
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }

            ECDirectorySupport cDirectorySupport;
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // confirm _storedhdb
            if (!(cDirectorySupport.CheckFileExist(szTempDirectoryPath, "_storedhdb")))
            {
                // not search temp hdb
                m_cProjectMgr.GetProjectFullPath(ref szProjectPath);
                // The status of this delete becomes the method's result.
                iRetCode = cDirectorySupport.DeleteFile(szProjectPath, "_storedhdb");
                return iRetCode;
            }

            // get project full path
            m_cProjectMgr.GetProjectFullPath(ref szProjectPath);

            // delete _storedhdb.bak
            iRetCode = cDirectorySupport.DeleteFile(szProjectPath, "_storedhdb.bak");
            // Any stale _storedhdb.bak is removed first so the rename below has a free name.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // backup _storedhdb file
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb"))
            {
                // The current archive is kept as _storedhdb.bak until the new one has been
                // written.
                iRetCode = cDirectorySupport.RenameFile(szProjectPath, "_storedhdb", "_storedhdb.bak");
                if (iRetCode != 0)
                {

                    return iRetCode;
                }
            }

            // compress hdb archive
            if (!(cDirectorySupport.Compress("_storedhdb", szProjectPath, Path.Combine(szTempDirectoryPath, "_storedhdb"), true)))
            {
                // retore _storedhdb file
                cDirectorySupport.RenameFile(szProjectPath, "_storedhdb.bak", "_storedhdb");
                // The backup is renamed back before the error is returned; the status of that
                // rename is not checked.
                return ECErrorDefine.ESDB2_COMPRESSFILE_ERR;
            }

            // delete _storedhdb.bak
            if (cDirectorySupport.CheckFileExist(szProjectPath, "_storedhdb.bak"))
            {
                // The backup is no longer needed after a successful compress. When it exists, the
                // delete's status becomes the method's result.
                iRetCode = cDirectorySupport.DeleteFile(szProjectPath, "_storedhdb.bak");
            }
            // Without a previous archive, no backup was made and 0 is returned.
            return iRetCode;
        }

        //********************************************************************************
        //********************************************************************************
        // local optimize hdb file
        private int LocalOptimizeHdb(string szFilePath, string szFileName)                // local optimize hdb file
        {
            // Rewrites an hdb file by copying it to name.bak with ECStructuredUtil.CopyTo, then
            // replacing the original with the copy. A missing file returns 0 with nothing done. A
            // file that cannot be opened for writing returns ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR before any change.
            int iRetCode = 0;

            // check file name
            ECDirectorySupport cDirectorySupport;
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            // A missing file is treated as having nothing to optimize.
            if (!(cDirectorySupport.CheckFileExist(szFilePath, szFileName)))
            {
                return 0;
            }

            // confirm write enable file
            FileAttributes emFileAttributes = (FileAttributes)0;
            // Write access is tested before the backup is touched, so a read-only file leaves
            // every file unchanged.
            if (!(cDirectorySupport.CheckFileAttributeOpenEnable(Path.Combine(szFilePath, szFileName), FileMode.Create, FileAccess.Write, ref emFileAttributes)))
            {
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }
    
            // delete hdb backup file
            iRetCode = cDirectorySupport.DeleteFile(szFilePath, szFileName + ".bak");
            // Any old .bak is removed so CopyTo writes into a fresh file.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // backup master index (optimizehdb down sizing)
            ECStructuredUtil cStructuredUtil;
            try
            {
                cStructuredUtil = new ECStructuredUtil();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // The copy written by CopyTo becomes the new content. Example: for master.hdb,
            // master.hdb is copied to master.hdb.bak, master.hdb is deleted, and master.hdb.bak is
            // renamed to master.hdb.
            iRetCode = cStructuredUtil.CopyTo(Path.Combine(szFilePath, szFileName), Path.Combine(szFilePath, szFileName + ".bak"));
            if (0 != iRetCode)
            {
                // delete hdb backup file
                cDirectorySupport.DeleteFile(szFilePath, szFileName + ".bak");

                // The partly written copy is deleted and the original file is left untouched.
                return ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR;
            }

            // move hdb backup file to hdb file
            iRetCode = cDirectorySupport.DeleteFile(szFilePath, szFileName);
            // The rename runs only if the original was deleted. If the delete fails, both files
            // remain and the delete's status is returned.
            if (iRetCode == 0)
            {
                // If the rename fails, only name.bak remains, and the rename's status is returned.
                iRetCode = cDirectorySupport.RenameFile(szFilePath, szFileName + ".bak", szFileName);
            }

            return iRetCode;
        }
    
        //********************************************************************************
        //********************************************************************************
        // export project
        public int ExportProject(String szExportFileName, String szExportProjectName, int iHistoryMode, bool bOverWriteFlag, UInt32 uiSplitSize)                  // export project
        {
            // Exports a project as one compressed archive, or as split parts when uiSplitSize is
            // not 0. The work runs on a copy in a temp directory through a second manager
            // instance. iHistoryMode 0 and 1 prune history in the copy, and 3 keeps it all. Any
            // other value is refused with ESDB2_MODEWRONG_ERR after the copy is made.
            int iRetCode = 0;

            // get export file directory full path and file name
            String szExportFileDirectoryPath = string.Empty;
            // The export name is split into a directory and a file name; the directory is where
            // the archive or its parts are written.
            String szExportFileNameTemp = string.Empty;

            // get export info
            DSPROJECT.D_ProjectRow pstExportProject = null;

            // get workspacehome path
            String szWorkspacehomePathTemp = string.Empty;
            String szWorkspaceNameTemp = string.Empty;

            // First temp directory, which holds the copied workspace with its project.
            String szTempDirectoryPath = string.Empty;

            // list file in export directory
            String[] szExportFileNameList = new String[0];

            // copyed temp directory path
            String szCopyedFileDirectoryPathTemp = string.Empty;
            // Path of the copied project folder inside the temp workspace; it is the folder that
            // is compressed.
            String szCopyedFileDirectoryPathTemp2 = string.Empty;

            // split file list
            String[] szSplitFileNameList = new String[0];

            // backup temp directory path
            String szBackupTempDirectoryPathTemp = string.Empty;

            // temp workspace name
            String szWorkspaceNameTemp2 = string.Empty;
            // The copy uses these fixed names and the project is renamed to szExportProjectName
            // afterwards.
            String szProjectNameTemp2 = string.Empty;

            // deleted projectdata protection flag
            bool bDeleteProjectdataFlag = false;

            // check open state
            if (!(m_cWorkspaceMgr.IsOpen()))
            {
                // Only the workspace must be open; the project to export is found by name in the
                // project DB.
                return ECErrorDefine.ESDB2_WORKSPACENOTOPEN_ERR;
            }

            // check export file name
            ECDirectorySupport cDirectorySupport;
            try
            {
                cDirectorySupport = new ECDirectorySupport();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }
            // The full export path is validated before it is split into a directory and a file
            // name.
            if (!(cDirectorySupport.CheckExportFileName(szExportFileName)))
            {
                return ECErrorDefine.ESDB2_EXPORTFILENAMEWRONG_ERR;
            }

            szExportFileNameTemp = Path.GetFileName(szExportFileName);
            szExportFileDirectoryPath = Path.GetDirectoryName(szExportFileName);
    
            // confirm directory name confilict
            if (cDirectorySupport.CheckFolderExist(szExportFileDirectoryPath, szExportFileNameTemp))
            {
                // A folder with the export file's name in the target directory blocks the export
                // even when overwriting is allowed.
                return ECErrorDefine.ESDB2_FOLDEREXIST_ERR;
            }
    
            // confirm export file exist
            if (cDirectorySupport.CheckFileExist(szExportFileDirectoryPath, szExportFileNameTemp))
            {
                // An existing file blocks the export only when bOverWriteFlag is false.
                if (!bOverWriteFlag)
                {
                    return ECErrorDefine.ESDB2_FILEEXIST_ERR;
                }
            }

            // read project xmldb
            iRetCode = m_cProjectMgr.ReadProjectXMLDB();
            if (iRetCode != 0)
            {
                return iRetCode;
            }
    
            // get export project info
            iRetCode = m_cProjectMgr.GetProjectInfo(szExportProjectName, ref pstExportProject);
            // The named project must be listed in this workspace's project DB.
            if (iRetCode != 0)
            {
                return iRetCode;
            }

            // create project database manager
            ECProjectDatabaseManager cProjectDatabaseManagerTemp;
            try
            {
                // Every open, copy and close below is called on this second instance.
                cProjectDatabaseManagerTemp = new ECProjectDatabaseManager();
            }
            catch
            {
                return ECErrorDefine.ESDB2_MEMORYALLOC_ERR;
            }

            // get workspacehome path
            m_cWorkspacehomeMgr.GetWorkspacehomePath(ref szWorkspacehomePathTemp);
            m_cWorkspaceMgr.GetWorkspaceName(ref szWorkspaceNameTemp);

            // The second instance opens the same workspace home, workspace and project as this
            // one.
            iRetCode = cProjectDatabaseManagerTemp.OpenWorkspacehome(szWorkspacehomePathTemp);
            if (iRetCode != 0)
            {
                     return iRetCode;
            };
    
            // open workspace
            iRetCode = cProjectDatabaseManagerTemp.OpenWorkspace(szWorkspaceNameTemp);
            if (iRetCode != 0)
            {
                     return iRetCode;
            };
    
            // open project
            iRetCode = cProjectDatabaseManagerTemp.OpenProject(szExportProjectName);
            if (iRetCode != 0)
            {
                     return iRetCode;
            };

            // check split size
            if (ECDefine.MAX_SPLIT_SIZE < uiSplitSize)
            {
                // A split size above this limit is refused. The test runs before the first temp
                // directory is created, so there is nothing to delete; only the second instance
                // is closed.
                cProjectDatabaseManagerTemp.CloseWorkspacehome();
                return ECErrorDefine.ESDB2_TOOLARGESPLITSIZE_ERR;
            }
            
        	    // create temp directory
            iRetCode = cDirectorySupport.CreateTempDirectory(ref szTempDirectoryPath);
            // An empty path is treated as a failure even when the status is 0.
            if ((iRetCode != 0) || (string.Empty == szTempDirectoryPath))
            {
                     cProjectDatabaseManagerTemp.CloseWorkspacehome();
                     return ECErrorDefine.ESDB2_CREATETEMPDIRECTORY_ERR;
            };

            // copy empty workspace with user and history
            szWorkspaceNameTemp2 = "Workspace";
            // The copy is placed at temp/Workspace/Project under these fixed names.
            szProjectNameTemp2 = "Project";

            // CopyProjectWithUserHistory writes that copy into the temp directory.
            iRetCode = cProjectDatabaseManagerTemp.CopyProjectWithUserHistory(szTempDirectoryPath, szWorkspaceNameTemp2, szProjectNameTemp2);
            if (iRetCode != 0)
            {
                cProjectDatabaseManagerTemp.CloseWorkspacehome();
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // confirm write enable file info
            szExportFileNameList = System.IO.Directory.GetFiles(Path.Combine(Path.Combine(szTempDirectoryPath, szWorkspaceNameTemp2), szProjectNameTemp2));
            // Each file in the copied project folder is made writable so the rewrites below can
            // open it.
            for (int iCount = 0; iCount < szExportFileNameList.Length; iCount++)
            {
                // set write enable file attribute
                iRetCode = cDirectorySupport.SetFileAttributeWriteEnable(szExportFileNameList[iCount]);
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
            }
    
            // close export project
            iRetCode = cProjectDatabaseManagerTemp.CloseProject();
            // The second instance closes the source project, workspace and workspace home in turn,
            // then reopens on the temp copy, so the pruning and writes below change only the copy.
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // close export workspace
            iRetCode = cProjectDatabaseManagerTemp.CloseWorkspace();
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // close export workspacehome
            iRetCode = cProjectDatabaseManagerTemp.CloseWorkspacehome();
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // open empty workspace
            iRetCode = cProjectDatabaseManagerTemp.OpenWorkspacehome(szTempDirectoryPath);
            // The temp directory becomes the workspace home of the second instance.
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            iRetCode = cProjectDatabaseManagerTemp.OpenWorkspace(szWorkspaceNameTemp2);
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // The copied project is opened under its temporary name.
            iRetCode = cProjectDatabaseManagerTemp.OpenProject(szProjectNameTemp2);
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // empty/nolabel
            if ((0 == iHistoryMode) || (1 == iHistoryMode))
            {
                // set not export
                bDeleteProjectdataFlag = false;

                // read xmldb
                iRetCode = cProjectDatabaseManagerTemp.m_cLabelMgr.ReadXMLDB();                                 
                // The label, link, stored, projectdata and protection DBs of the copy are all
                // loaded before any pruning.
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }

                // read linklabelhistory xmldb
                iRetCode = cProjectDatabaseManagerTemp.m_cLabelMgr.ReadLinkLabelHistoryXMLDB();
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
    
                // read stored xmlDB
                iRetCode = cProjectDatabaseManagerTemp.m_cHistoryMgr.ReadStoredXMLDB();
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }

                // read project xmldb
                iRetCode = cProjectDatabaseManagerTemp.m_cProjectdataMgr.ReadProjectdataXMLDB();                            
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }

                // read stored xmlDB
                iRetCode = cProjectDatabaseManagerTemp.m_cProjectdataMgr.ReadProjectdataProtectionXMLDB();               
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
    
                // delete all history in export project
                iRetCode = cProjectDatabaseManagerTemp.m_cHistoryMgr.DeleteAllHistory(iHistoryMode);                           
                // DeleteAllHistory receives the history mode, 0 or 1.
                // LocalDeleteProjectdataUnnecessary then reports whether it removed protection data,
                // and the projectdata and protection DBs are rewritten only when it did.
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
    
                // delete projectdata unnecessary
                iRetCode = cProjectDatabaseManagerTemp.LocalDeleteProjectdataUnnecessary(ref bDeleteProjectdataFlag);            
                // bDeleteProjectdataFlag was set to false above, so it is true only when this call
                // reports that it removed protection data.
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
    
                // write xmldb
                iRetCode = cProjectDatabaseManagerTemp.m_cLabelMgr.WriteXMLDB();                                    
                // The label, link and stored DBs of the copy are written back after pruning
                // whenever modes 0 or 1 are used.
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }

                // write linklabelhistory xmldb
                iRetCode = cProjectDatabaseManagerTemp.m_cLabelMgr.WriteLinkLabelHistoryXMLDB();
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }

                // write stored xmlDB
                iRetCode = cProjectDatabaseManagerTemp.m_cHistoryMgr.WriteStoredXMLDB();                               
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    return iRetCode;
                }
                if (bDeleteProjectdataFlag)
                {
                    // write project xmldb
                    iRetCode = cProjectDatabaseManagerTemp.m_cProjectdataMgr.WriteProjectdataXMLDB();                    
                    if (iRetCode != 0)
                    {
                        cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                        return iRetCode;
                    }

                    // write stored xmlDB
                    iRetCode = cProjectDatabaseManagerTemp.m_cProjectdataMgr.WriteProjectdataProtectionXMLDB();       
                    if (iRetCode != 0)
                    {
                        cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                        return iRetCode;
                    }
                }
            }
    
            // illegal history mode (all but labeled)
            else if (3 != iHistoryMode)
            {
                iRetCode = ECErrorDefine.ESDB2_MODEWRONG_ERR;
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // write xmldb
            iRetCode = cProjectDatabaseManagerTemp.m_cProjectdataMgr.WriteProjectdataCheckoutXMLDB();                               
            // Modes 0, 1 and 3 all reach this step, which writes the checkout DB of the copy.
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // close export project
            iRetCode = cProjectDatabaseManagerTemp.CloseProject();
            // The copied project is closed before its project DB entry is renamed.
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // read project xmldb
            iRetCode = cProjectDatabaseManagerTemp.m_cProjectMgr.ReadProjectXMLDB();
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // update projectname in project xmldb
            iRetCode = cProjectDatabaseManagerTemp.m_cProjectMgr.RenameProject(szProjectNameTemp2, szExportProjectName);
            // The entry is renamed from "Project" to szExportProjectName so the archive carries
            // the real project name.
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // write project xmldb
            iRetCode = cProjectDatabaseManagerTemp.m_cProjectMgr.WriteProjectXMLDB();
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }

            // copy projectlist.xml
            szCopyedFileDirectoryPathTemp = Path.Combine(szTempDirectoryPath, szWorkspaceNameTemp2);
            szCopyedFileDirectoryPathTemp2 = Path.Combine(szCopyedFileDirectoryPathTemp, szProjectNameTemp2);
            // projectlist.xml is copied from temp/Workspace into the project folder, because only
            // the project folder is compressed and the archive would otherwise lack it.
            iRetCode = cDirectorySupport.CopyFile(szCopyedFileDirectoryPathTemp, szCopyedFileDirectoryPathTemp2, "projectlist.xml", true);
            if (iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
    
            // create temp directory
            String szCompressDirectoryPathTemp = string.Empty;

            // A second temp directory receives the archive, named after the export file.
            iRetCode = cDirectorySupport.CreateTempDirectory(ref szCompressDirectoryPathTemp);
            if(iRetCode != 0)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
            if(string.Empty == szCompressDirectoryPathTemp)
            {
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                return iRetCode;
            }
            
        	    // compress project
            if(!(cDirectorySupport.Compress(szExportFileNameTemp, szCompressDirectoryPathTemp, szCopyedFileDirectoryPathTemp2, false)))
            {
                // The archive takes the export file's name and is written into its own temp
                // directory. A failed compress removes both temp directories and returns ESDB2_EXPORTPROJECTFAIL_ERR.
                cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                return ECErrorDefine.ESDB2_EXPORTPROJECTFAIL_ERR;
            }

            // simple export or split export
            if (0 == uiSplitSize)
            {
                // confirm export file size
                szSplitFileNameList = System.IO.Directory.GetFiles(szCompressDirectoryPathTemp);
                // Without splitting, the compress directory must hold exactly one file, the
                // archive. Any other count returns ESDB2_EXPROTFILEOVERMAXSIZE_ERR.
                if (1 != szSplitFileNameList.Length)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    return ECErrorDefine.ESDB2_EXPROTFILEOVERMAXSIZE_ERR;
                }

                // copy compress file
                iRetCode = cDirectorySupport.CopyFile(szCompressDirectoryPathTemp, szExportFileDirectoryPath, szExportFileNameTemp, bOverWriteFlag);
            }
            else
            {
                // create temp directory
                String szSplitDirectoryPathTemp = string.Empty;
                // A third temp directory receives the split parts.
                iRetCode = cDirectorySupport.CreateTempDirectory(ref szSplitDirectoryPathTemp);
                if(iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    return iRetCode;
                }
                if(string.Empty == szSplitDirectoryPathTemp)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    return iRetCode;
                }
                
            	    // split project
                iRetCode = cDirectorySupport.SplitFile(szCompressDirectoryPathTemp, szSplitDirectoryPathTemp, szExportFileNameTemp, uiSplitSize);
                // SplitFile cuts the archive into parts of at most uiSplitSize; nothing has been
                // written to the export directory yet.
                if (iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                    return iRetCode;
                }

                // confirm export split file name coufilic
                szSplitFileNameList = System.IO.Directory.GetFiles(szSplitDirectoryPathTemp);
                // Every part name is checked before any copy, so a name conflict leaves the export
                // directory unchanged.
                for (int iCurrentIndex = 0; iCurrentIndex < szSplitFileNameList.Length; iCurrentIndex++)
                {
                    String szFileNameTemp = Path.GetFileName(szSplitFileNameList[iCurrentIndex]);

                    if (!bOverWriteFlag)
                    {
                        if (cDirectorySupport.CheckFileExist(szExportFileDirectoryPath, szFileNameTemp))
                        {
                            cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                            cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                            cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                            return ECErrorDefine.ESDB2_FILEEXIST_ERR;
                        }
                    }

                    if (cDirectorySupport.CheckFolderExist(szExportFileDirectoryPath, szFileNameTemp))
                    {
                        cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                        cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                        cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                        return ECErrorDefine.ESDB2_FOLDEREXIST_ERR;
                    }
                }
                
            	    // create temp directory
                iRetCode = cDirectorySupport.CreateTempDirectory(ref szBackupTempDirectoryPathTemp);
                // A fourth temp directory keeps copies of the export-directory files that the
                // parts will overwrite.
                if(iRetCode != 0)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                    return iRetCode;
                }
                if (string.Empty == szBackupTempDirectoryPathTemp)
                {
                    cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                    cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                    cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                    return iRetCode;
                }

                // copy split file
                for (int iCurrentIndex = 0; iCurrentIndex < szSplitFileNameList.Length; iCurrentIndex++)
                {
                    String szFileNameTemp = Path.GetFileName(szSplitFileNameList[iCurrentIndex]);

                    // backup export file
                    if (cDirectorySupport.CheckFileExist(szExportFileDirectoryPath, szFileNameTemp))
                    {
                        // An existing target is backed up first. Its status decides whether the
                        // part is copied; when there is no target, iRetCode still holds 0 from the
                        // previous step.
                        iRetCode = cDirectorySupport.CopyFile(szExportFileDirectoryPath, szBackupTempDirectoryPathTemp, szFileNameTemp, false);
                    }

                    // copy split file
                    if (iRetCode == 0)
                    {
                        iRetCode = cDirectorySupport.CopyFile(szSplitDirectoryPathTemp, szExportFileDirectoryPath, szFileNameTemp, bOverWriteFlag);
                    }
                    if (iRetCode != 0)
                    {
                        // Rollback covers only the parts before the failing one. Example with
                        // parts p1, p2, p3 failing at p3: p1 and p2 are restored from the backup
                        // when they existed before, otherwise deleted.
                        for (int iIndex = 0; iIndex < iCurrentIndex; iIndex++)
                        {
                            String szFileName2 = Path.GetFileName(szSplitFileNameList[iIndex]);
                
                            // retore export file
                            if (cDirectorySupport.CheckFileExist(szBackupTempDirectoryPathTemp, szFileName2))
                            {
                                cDirectorySupport.CopyFile(szBackupTempDirectoryPathTemp, szExportFileDirectoryPath, szFileName2, true);
                            }
                            else
                            {
                                cDirectorySupport.DeleteFile(szExportFileDirectoryPath, szFileName2);
                            }
                        }
        
                        // delete temp directory
                        cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
                        cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
                        cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                        cDirectorySupport.DeleteTempDirectory(szBackupTempDirectoryPathTemp);
                        return iRetCode;
                    }
                }

                // delete backup file
                cDirectorySupport.DeleteTempDirectory(szSplitDirectoryPathTemp);
                // After all parts are copied, the split and backup directories are removed.
                cDirectorySupport.DeleteTempDirectory(szBackupTempDirectoryPathTemp);
            }
    
            // delete source files
            cDirectorySupport.DeleteTempDirectory(szTempDirectoryPath);
            // On both paths the status of the last copy is returned after the remaining temp
            // directories are removed.
            cDirectorySupport.DeleteTempDirectory(szCompressDirectoryPathTemp);
            return iRetCode;
        }
    
        //********************************************************************************
        // ECProjectDatabaseManager function overload
        //********************************************************************************
        // export project
        public int ExportProject(String szExportFileName, int iExportProjectID, int iHistoryMode, bool bOverWriteFlag, UInt32 uiSplitSize)                  // export project
        {
            // Resolves iExportProjectID to a name and passes every other argument unchanged to the
            // name-based ExportProject.
            int iRetCode = 0;
        
            // get export project name
            String szExportProjectName = String.Empty;
        
            // lookup project name
            iRetCode = m_cProjectMgr.LookupProjectNameFromID(iExportProjectID, ref szExportProjectName);
            // An unknown project ID ends the call before any export checks run.
            if(iRetCode != 0)
            {
                return iRetCode;
            }

            // export project
            iRetCode = ExportProject(szExportFileName, szExportProjectName, iHistoryMode, bOverWriteFlag, uiSplitSize);
            // The status of the name-based export is returned unchanged.
            return iRetCode;
        }
    }
}
