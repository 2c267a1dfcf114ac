/*
 * Keeps a caller's DataSet in step with one database file, choosing XML or MDB handling from the
 * file's first non-blank byte. ReadXMLDB first restores a leftover .bak. It then compares a stamp
 * (path, DataSet reference, UTC write time, length) and, on a match with no forced reload, leaves
 * the DataSet alone. Otherwise LoadFile reads it through DataSet.ReadXml or ReadMdb. WriteXMLDB
 * builds a temp file with WriteMdb or WriteXml, swaps it in through a .bak rename, then calls
 * SetStamp, which clears the reload flag. Every failed read clears the DataSet and sets the flag
 * again.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using System.Xml;

namespace NorviLia
{
    /// <summary>
    /// Reads and writes one XMLDB file into a DataSet. A read is skipped while the file is
    /// unchanged since this instance last read or wrote it, unless SetUpdatedDataSetFlag was called.
    /// The format is taken from the content: an empty file is an empty database, a file starting
    /// with '&lt;' is DataSet XML, anything else is the MDB form (user.xml and securitylevel.xml
    /// after a project open converted them), read and written through OleDb.
    /// </summary>
    public class ECXMLDBSupport
    {
        // File and DataSet of the last successful read or write, and the file stamp then
        private string m_szLastPath;
        /// <summary>
        /// Compared by reference, so a read into a different DataSet object is never skipped, even
        /// for the same unchanged file.
        /// </summary>
        private DataSet m_dsLast;
        /// <summary>
        /// Kept in UTC, so a time-zone or daylight-saving change alone does not make the file look
        /// modified.
        /// </summary>
        private DateTime m_dtLastWriteTime;
        /// <summary>
        /// Set to -1 by InitializeLastUpdateTime; no real file length equals it, so the next read
        /// reloads.
        /// </summary>
        private long m_lLastLength;

        // Forces the next ReadXMLDB to reload
        private bool m_bUpdatedDataSet;

        // The next MDB write also rewrites D_SecurityKey
        private bool m_bUpdateSecurityKey;

        public ECXMLDBSupport()
        {
            m_szLastPath = null;
            m_dsLast = null;
            // Starts true so the first ReadXMLDB always loads; the stamp fields keep their
            // defaults until a read or write succeeds.
            m_bUpdatedDataSet = true;
            m_bUpdateSecurityKey = false;
        }

        public void InitializeLastUpdateTime()
        {
            // m_bUpdatedDataSet is left alone; the null path by itself makes the next read of any
            // file reload.
            m_szLastPath = null;
            m_dsLast = null;
            m_dtLastWriteTime = DateTime.MinValue;
            m_lLastLength = -1;
        }

        public void SetUpdatedDataSetFlag()
        {
            m_bUpdatedDataSet = true;
        }

        public void SetUpdateSecurityKeyFlag(bool bFlag)
        {
            m_bUpdateSecurityKey = bFlag;
        }

        public int ReadXMLDB(string szPath, DataSet ds)
        {
            int iRet;
            FileInfo fiFile;

            // A write stopped between the two renames leaves only the .bak
            try
            {
                // Recovery happens only when the main file is missing. If both exist, the main
                // file is read and the .bak is left in place.
                if (!File.Exists(szPath) && File.Exists(szPath + ECDefine.EXTENSION_BAKXMLDB))
                {
                    File.Move(szPath + ECDefine.EXTENSION_BAKXMLDB, szPath);
                }
                fiFile = new FileInfo(szPath);
                if (!fiFile.Exists)
                {
                    // The caller's DataSet is emptied rather than left holding stale rows, and the
                    // flag forces a full load next time.
                    ds.Clear();
                    m_bUpdatedDataSet = true;
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }
            catch
            {
                ds.Clear();
                m_bUpdatedDataSet = true;
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }

            // Unchanged since the last read or write: keep the DataSet as it is
            if (!m_bUpdatedDataSet && szPath == m_szLastPath && ReferenceEquals(ds, m_dsLast)
                && fiFile.LastWriteTimeUtc == m_dtLastWriteTime && fiFile.Length == m_lLastLength)
            {
                // For example, after a write stamps 4096 bytes at time T, a read with the same
                // path and DataSet finds the file still at T and 4096 bytes and returns here
                // without touching ds.
                return ECErrorDefine.ESDB2_SUCCESS;
            }

            // LoadFile may retry while the file is locked, so this call can block for up to
            // FILEMUTEXWAITSEC.
            iRet = LoadFile(szPath, ds);
            if (ECErrorDefine.ESDB2_SUCCESS != iRet)
            {
                ds.Clear();
                m_bUpdatedDataSet = true;
                return iRet;
            }
            // fiFile still holds the attributes cached when Exists was checked before the load. A
            // change made during the load will therefore differ from the stamp and be picked up by
            // the next read.
            SetStamp(szPath, ds, fiFile);
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // bMdb is true for user.xml and securitylevel.xml: a file in the MDB form stays in it;
        // otherwise XML is written (opening the project converts it).
        public int WriteXMLDB(string szPath, DataSet ds, bool bMdb)
        {
            int iRet;
            string szTemp = szPath + ECDefine.EXTENSION_TEMPXMLDB;
            string szBak = szPath + ECDefine.EXTENSION_BAKXMLDB;
            FileAttributes faAttr = FileAttributes.Normal;
            bool bExist;

            try
            {
                // A read-only target is refused before any temp file exists. Its other attributes
                // are kept in faAttr to be put back after the swap.
                bExist = File.Exists(szPath);
                if (bExist)
                {
                    faAttr = File.GetAttributes(szPath);
                    if (FileAttributes.ReadOnly == (faAttr & FileAttributes.ReadOnly))
                    {
                        return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
                    }
                }
                if (File.Exists(szTemp))
                {
                    // A leftover temp file is removed, because WriteXml opens with CreateNew and
                    // would fail on it.
                    File.Delete(szTemp);
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILEMAKEFAIL_ERR;
            }

            // The MDB form is kept only when asked for and the existing file really is MDB. A new
            // path, or an empty or XML file, is written as XML even with bMdb true.
            if (bMdb && bExist && IsMdbFile(szPath))
            {
                iRet = WriteMdb(szPath, szTemp, ds);
            }
            else
            {
                iRet = WriteXml(szTemp, ds);
            }
            if (ECErrorDefine.ESDB2_SUCCESS != iRet)
            {
                try
                {
                    // The partial temp file is removed. A failed delete is ignored so that the
                    // write's own error code is what gets returned.
                    File.Delete(szTemp);
                }
                catch
                {
                }
                return iRet;
            }

            // old -> .bak, temp -> path, then drop the .bak
            try
            {
                if (bExist)
                {
                    if (File.Exists(szBak))
                    {
                        File.Delete(szBak);
                    }
                    File.Move(szPath, szBak);
                }
                File.Move(szTemp, szPath);
                if (bExist)
                {
                    // The moved temp file has its own attributes, so the original file's
                    // attributes are set back on it.
                    File.SetAttributes(szPath, faAttr);
                    File.Delete(szBak);
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILERENAMEFAIL_ERR;
            }

            try
            {
                // Stamping here lets the next ReadXMLDB of this path and DataSet skip reloading
                // what was just written. If the stamp cannot be taken, the flag forces a reload,
                // but the write still reports success.
                SetStamp(szPath, ds, new FileInfo(szPath));
            }
            catch
            {
                m_bUpdatedDataSet = true;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // Copies a temp file still left over the path, then forces the file to disk
        public int FlushXMLDB(string szPath)
        {
            string szTemp = szPath + ECDefine.EXTENSION_TEMPXMLDB;
            try
            {
                if (File.Exists(szTemp))
                {
                    File.Copy(szTemp, szPath, true);
                    File.Delete(szTemp);
                }
                using (FileStream fs = new FileStream(szPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Flush(true) pushes the file's buffers through to disk. FileShare.ReadWrite
                    // lets this open succeed while others hold the file open.
                    fs.Flush(true);
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // XMLDBNOTSUPPORT when a DTD precedes the root element, else 0. fs stays open at its position.
        public static int CheckDTD(FileStream fs)
        {
            long lPosition;
            try
            {
                // On a stream that cannot seek, Position throws and the check is skipped as a
                // success.
                lPosition = fs.Position;
            }
            catch
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            int iRet = ECErrorDefine.ESDB2_SUCCESS;
            // Fails with DTDs prohibited but reads with DTDs ignored: there is a DTD
            if (!ReadToRoot(fs, lPosition, DtdProcessing.Prohibit) && ReadToRoot(fs, lPosition, DtdProcessing.Ignore))
            {
                // A DTD is reported only when the Prohibit pass fails and the Ignore pass
                // succeeds. XML that fails both passes is left for ReadXml to report as broken.
                iRet = ECErrorDefine.ESDB2_XMLDBNOTSUPPORT_ERR;
            }
            try
            {
                // The position is put back so the caller's ReadXml starts where CheckDTD was
                // entered, which is 0 when called from LoadFile.
                fs.Position = lPosition;
            }
            catch
            {
            }
            return iRet;
        }

        private static bool ReadToRoot(Stream st, long lPosition, DtdProcessing eDtd)
        {
            XmlReaderSettings cSettings = new XmlReaderSettings();
            cSettings.DtdProcessing = eDtd;
            // With no resolver, no external DTD or entity is fetched while probing.
            cSettings.XmlResolver = null;
            // CloseInput false keeps the shared stream open when the reader is disposed, so the
            // second pass and the caller can reuse it.
            cSettings.CloseInput = false;
            try
            {
                st.Position = lPosition;
                using (XmlReader cReader = XmlReader.Create(st, cSettings))
                {
                    while (cReader.Read())
                    {
                        if (XmlNodeType.Element == cReader.NodeType)
                        {
                            // Reaching the first element is enough; the rest of the document is
                            // not read.
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            // Any exception counts as false, including the one Prohibit raises on meeting a DTD.
            return false;
        }

        private void SetStamp(string szPath, DataSet ds, FileInfo fiFile)
        {
            m_szLastPath = szPath;
            m_dsLast = ds;
            m_dtLastWriteTime = fiFile.LastWriteTimeUtc;
            m_lLastLength = fiFile.Length;
            // Clearing the flag is what lets later unchanged reads be skipped.
            m_bUpdatedDataSet = false;
        }

        private int LoadFile(string szPath, DataSet ds)
        {
            FileStream fs = null;
            int iWaitMsec = 0;
            while (null == fs)
            {
                try
                {
                    // FileShare.Read admits other readers but refuses writers while the file is
                    // being loaded.
                    fs = new FileStream(szPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (FileNotFoundException)
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
                catch (DirectoryNotFoundException)
                {
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
                catch (IOException)
                {
                    // Sharing violation: retry for FILEMUTEXWAITSEC
                    if (iWaitMsec >= ECDefine.FILEMUTEXWAITSEC * 1000)
                    {
                        // For example, with a 1 s wait and a 250 ms sleep, opens are tried at 0,
                        // 250, 500, 750 and 1000 ms. The fifth failure sees 1000 >= 1000 and times
                        // out.
                        return ECErrorDefine.ESDB2_FILEOPENTIMEOUT_ERR;
                    }
                    Thread.Sleep(ECDefine.FILEMUTEXSLEEPMSEC);
                    iWaitMsec += ECDefine.FILEMUTEXSLEEPMSEC;
                }
                catch
                {
                    // Other failures, such as UnauthorizedAccessException, are not retried.
                    return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
                }
            }

            using (fs)
            {
                int iHead = GetFirstByte(fs);
                if (-1 == iHead)
                {
                    // An empty file is an empty database
                    ds.Clear();
                    return ECErrorDefine.ESDB2_SUCCESS;
                }
                // The XML path is taken when '<' follows an optional BOM and white space. For
                // example, BOM, newline, then '<' still reads as XML.
                if ('<' == iHead)
                {
                    int iRet = CheckDTD(fs);
                    if (ECErrorDefine.ESDB2_SUCCESS != iRet)
                    {
                        return iRet;
                    }
                    try
                    {
                        ds.Clear();
                        // IgnoreSchema skips any inline schema and loads only data that fits the
                        // tables and columns already defined in ds.
                        ds.ReadXml(fs, XmlReadMode.IgnoreSchema);
                    }
                    catch
                    {
                        // ds may be partly filled at this point; ReadXMLDB clears it again on this
                        // failure.
                        return ECErrorDefine.ESDB2_XMLDBBROKEN_ERR;
                    }
                    return ECErrorDefine.ESDB2_SUCCESS;
                }
            }
            // Reached only for a non-empty file whose first byte is not '<'. The stream is
            // disposed before OleDb opens the file by path.
            return ReadMdb(szPath, ds);
        }

        // First byte after a UTF-8 BOM and white space, -1 when there is none. Leaves Position at 0.
        private static int GetFirstByte(FileStream fs)
        {
            fs.Position = 0;
            int iByte = fs.ReadByte();
            // The short-circuit stops at the first byte that does not match, and the rewind
            // restarts the scan at 0. For example, bytes EF BB 3C rewind and return 0xEF.
            if (!(0xEF == iByte && 0xBB == fs.ReadByte() && 0xBF == fs.ReadByte()))
            {
                fs.Position = 0;
            }
            do
            {
                // Only space, tab, CR and LF are skipped; -1 at end of stream also ends the loop.
                iByte = fs.ReadByte();
            }
            while (' ' == iByte || '\t' == iByte || '\r' == iByte || '\n' == iByte);
            fs.Position = 0;
            return iByte;
        }

        private static bool IsMdbFile(string szPath)
        {
            try
            {
                using (FileStream fs = new FileStream(szPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int iHead = GetFirstByte(fs);
                    // Any open or read failure counts as not MDB, which sends WriteXMLDB down the
                    // XML path.
                    return (-1 != iHead && '<' != iHead);
                }
            }
            catch
            {
                return false;
            }
        }

        private static string GetConnectionString(string szPath)
        {
            // Jet OLE DB 4.0 connection with the password from ECDefine; the path is quoted so
            // spaces in it survive.
            return "Provider=Microsoft.JET.OLEDB.4.0; data source=\"" + szPath + "\"; Jet OLEDB:Database Password=" + ECDefine.MDB_PASSWORD + ";";
        }

        private static int ReadMdb(string szPath, DataSet ds)
        {
            try
            {
                ds.Clear();
                using (OleDbConnection olecon = new OleDbConnection(GetConnectionString(szPath)))
                {
                    olecon.Open();
                    using (OleDbDataAdapter odda = new OleDbDataAdapter())
                    {
                        // Rows stay Added, as after an XML read
                        odda.AcceptChangesDuringFill = false;
                        // Only tables already defined in ds are filled; other tables in the file
                        // are ignored.
                        for (int count = 0; count < ds.Tables.Count; count++)
                        {
                            string szTable = ds.Tables[count].TableName;
                            using (OleDbCommand cmd = (odda.SelectCommand = new OleDbCommand("SELECT " + szTable + ".* FROM " + szTable, olecon)))
                            {
                                try
                                {
                                    odda.Fill(ds, szTable);
                                }
                                catch (OleDbException)
                                {
                                    // A table the file lacks (D_SecurityKey in older files) stays empty
                                }
                            }
                        }
                    }
                    olecon.Close();
                }
            }
            catch
            {
                // A failure outside a single table's fill, such as opening the connection, leaves
                // ds empty.
                ds.Clear();
                return ECErrorDefine.ESDB2_XMLDBBROKEN_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // Copies the MDB to the temp file and replaces each table's rows there with the rows of ds
        private int WriteMdb(string szPath, string szTemp, DataSet ds)
        {
            try
            {
                // Working on a copy keeps the file's other tables and objects, and leaves the
                // original untouched until WriteXMLDB's rename.
                File.Copy(szPath, szTemp, true);

                // Update accepts the rows it inserts, so it runs on a copy with every row Added
                DataSet dsCopy = ds.Copy();
                // AcceptChanges drops rows deleted in ds and makes the rest Unchanged; SetAdded
                // then turns each remaining row into an insert. The caller's ds keeps its own row
                // states.
                dsCopy.AcceptChanges();
                foreach (DataTable dtTable in dsCopy.Tables)
                {
                    foreach (DataRow row in dtTable.Rows)
                    {
                        row.SetAdded();
                    }
                }

                using (OleDbConnection olecon = new OleDbConnection(GetConnectionString(szTemp)))
                {
                    olecon.Open();
                    using (OleDbDataAdapter odda = new OleDbDataAdapter())
                    {
                        for (int count = 0; count < dsCopy.Tables.Count; count++)
                        {
                            string szTable = dsCopy.Tables[count].TableName;
                            if (ECDefine.TABLENAME_SECURITYKEY == szTable)
                            {
                                // D_SecurityKey is rewritten only after SetUpdateSecurityKeyFlag(true)
                                if (!m_bUpdateSecurityKey)
                                {
                                    continue;
                                }
                                try
                                {
                                    using (OleDbCommand odd_delete = new OleDbCommand(ECDefine.MDB_DELETE_DBSECURITYKEY, olecon))
                                    {
                                        // A delete failing with an OleDbException is taken to mean
                                        // the table is absent, so it is created instead.
                                        odd_delete.ExecuteNonQuery();
                                    }
                                }
                                catch (OleDbException)
                                {
                                    using (OleDbCommand odd_create = new OleDbCommand(ECDefine.MDB_CREATE_DBSECURITYKEY, olecon))
                                    {
                                        odd_create.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                // Other tables are emptied first, so after the Update below they
                                // hold exactly the rows of ds.
                                using (OleDbCommand odd_delete = new OleDbCommand("DELETE " + szTable + ".* FROM " + szTable, olecon))
                                {
                                    odd_delete.ExecuteNonQuery();
                                }
                            }

                            using (OleDbCommand cmd = (odda.SelectCommand = new OleDbCommand("SELECT " + szTable + ".* FROM " + szTable, olecon)))
                            {
                                // The builder derives the INSERT from the SELECT just set, and
                                // Update inserts every Added row of this table.
                                using (OleDbCommandBuilder odbcmd_commandbuild = new OleDbCommandBuilder(odda))
                                {
                                    odda.Update(dsCopy, szTable);
                                }
                            }
                        }
                    }
                    olecon.Close();
                }
                // The temp file is forced to disk before WriteXMLDB renames it over the original.
                using (FileStream fs = new FileStream(szTemp, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    fs.Flush(true);
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_XMLDBOPENFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        private static int WriteXml(string szTemp, DataSet ds)
        {
            try
            {
                using (FileStream fs = new FileStream(szTemp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    // IgnoreSchema writes data only, matching LoadFile, which reads it back
                    // against ds's own schema.
                    ds.WriteXml(fs, XmlWriteMode.IgnoreSchema);
                    fs.Flush(true);
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILEMAKEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }
    }
}
