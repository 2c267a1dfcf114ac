/*
 * Wraps OpenMcdf so callers can read, replace, test, delete or copy one named stream in a compound
 * file and get integer result codes instead of exceptions. Each public method opens its file
 * through OpenRoot: read-only for queries, read-write for changes. Write calls OpenRoot only when
 * the file already exists. Open failures become codes through MapOpenException. Later exceptions
 * fall to each method's own catch code, and the finally disposes the root on every path after a
 * successful open. No state is kept between calls, so calls on one file may come in any order.
 */
using System;
using System.IO;
using NorviLia;
using OpenMcdf;

namespace StructuredUtil
{
    /// <summary>
    /// Streams inside an OLE compound file (_hdb, _storedhdb, one-file exports), on OpenMcdf.
    /// Every call opens the file and closes it before returning. Results: 0 success,
    /// ECDefine.COMERR_STG_E_SHAREVIOLATION (2) when the file is open elsewhere,
    /// ECDefine.COMERR_STG_E_FILENOTFOUND (3) when the file or the stream does not exist,
    /// otherwise an ESDB2_HDBFILE* code.
    /// </summary>
    public class ECStructuredUtil
    {
        // Call with a buffer shorter than the stream (or null) to get its size in uiSize; call
        // again with a buffer of that size to fill it.
        public int Read(string szStorageFile, string szStreamName, byte[] ucBuffer, ref uint uiSize)
        {
            // cRoot stays null when the open fails, and the method returns before entering the
            // try, so the finally's Dispose only ever sees an opened root.
            RootStorage cRoot = null;
            int iRet = OpenRoot(szStorageFile, false, ref cRoot);
            if (0 != iRet)
            {
                return iRet;
            }
            try
            {
                EntryInfo cInfo;
                // A storage entry with this name is treated like no entry at all, so only real
                // streams are read.
                if (!cRoot.TryGetEntryInfo(szStreamName, out cInfo) || EntryType.Stream != cInfo.Type)
                {
                    return ECDefine.COMERR_STG_E_FILENOTFOUND;
                }
                // Size-query path. For example, a 120-byte stream with a 100-byte buffer sets
                // uiSize to 120 and returns 0 with the buffer untouched. A 200-byte buffer passes
                // and only its first 120 bytes are filled.
                if (null == ucBuffer || ucBuffer.Length < cInfo.Length)
                {
                    uiSize = (uint)cInfo.Length;
                    return 0;
                }
                using (CfbStream cStream = cRoot.OpenStream(szStreamName))
                {
                    // ReadExactly throws if fewer bytes arrive, and the catch turns that into the
                    // read error code.
                    cStream.ReadExactly(ucBuffer, 0, (int)cInfo.Length);
                }
                // uiSize comes back as the stream length, not the buffer length, even when the
                // buffer is larger.
                uiSize = (uint)cInfo.Length;
                return 0;
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR;
            }
            finally
            {
                cRoot.Dispose();
            }
        }

        // Creates the storage file if missing and creates or replaces the stream with
        // ucData[0..uiSize).
        public int Write(string szStorageFile, string szStreamName, byte[] ucData, ref uint uiSize)
        {
            RootStorage cRoot = null;
            int iRet;
            // An existing file is opened read-write so its stream can be replaced. A missing file
            // is created instead, since OpenRoot uses FileMode.Open and would fail on it.
            if (File.Exists(szStorageFile))
            {
                iRet = OpenRoot(szStorageFile, true, ref cRoot);
                if (0 != iRet)
                {
                    return iRet;
                }
            }
            else
            {
                try
                {
                    cRoot = RootStorage.Create(szStorageFile);
                }
                catch (Exception e)
                {
                    return MapOpenException(e, ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR);
                }
            }
            try
            {
                CfbStream cStream;
                if (cRoot.TryOpenStream(szStreamName, out cStream))
                {
                    // Truncating first means no tail of the old content survives when the new data
                    // is shorter.
                    cStream.SetLength(0);
                }
                else
                {
                    cStream = cRoot.CreateStream(szStreamName);
                }
                using (cStream)
                {
                    // uiSize is the byte count taken from ucData. It is cast to int and left
                    // unchanged by this method.
                    cStream.Write(ucData, 0, (int)uiSize);
                }
                cRoot.Flush(false);
                return 0;
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR;
            }
            finally
            {
                cRoot.Dispose();
            }
        }

        // Always sets bExists.
        public int Exists(string szStorageFile, string szStreamName, ref bool bExists)
        {
            // When the open fails bExists stays false, so the return code must be checked before
            // bExists means anything.
            bExists = false;
            RootStorage cRoot = null;
            int iRet = OpenRoot(szStorageFile, false, ref cRoot);
            if (0 != iRet)
            {
                return iRet;
            }
            try
            {
                EntryInfo cInfo;
                bExists = cRoot.TryGetEntryInfo(szStreamName, out cInfo) && EntryType.Stream == cInfo.Type;
                return 0;
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR;
            }
            finally
            {
                cRoot.Dispose();
            }
        }

        public int Remove(string szStorageFile, string szStreamName)
        {
            RootStorage cRoot = null;
            int iRet = OpenRoot(szStorageFile, true, ref cRoot);
            if (0 != iRet)
            {
                return iRet;
            }
            try
            {
                // Unlike Read and Exists, the entry type is not checked here before deleting.
                if (!cRoot.ContainsEntry(szStreamName))
                {
                    return ECDefine.COMERR_STG_E_FILENOTFOUND;
                }
                cRoot.Delete(szStreamName);
                cRoot.Flush(true);
                return 0;
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEDELETEFAIL_ERR;
            }
            finally
            {
                cRoot.Dispose();
            }
        }

        // Copies the whole compound file into the new file szDstFile, which comes out compacted.
        public int CopyTo(string szSrcFile, string szDstFile)
        {
            RootStorage cSrc = null;
            int iRet = OpenRoot(szSrcFile, false, ref cSrc);
            if (0 != iRet)
            {
                return iRet;
            }
            try
            {
                RootStorage cDst;
                try
                {
                    cDst = RootStorage.Create(szDstFile);
                }
                catch (Exception e)
                {
                    return MapOpenException(e, ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR);
                }
                using (cDst)
                {
                    // CopyTo copies the entries beneath the root; the root's CLSID is carried over
                    // by hand first.
                    cDst.CLSID = cSrc.CLSID;
                    cSrc.CopyTo(cDst);
                    cDst.Flush(false);
                }
                return 0;
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR;
            }
            finally
            {
                // The source is disposed here even when creating the destination fails and returns
                // early from inside the try.
                cSrc.Dispose();
            }
        }

        private static int OpenRoot(string szStorageFile, bool bWrite, ref RootStorage cRoot)
        {
            try
            {
                if (bWrite)
                {
                    cRoot = RootStorage.Open(szStorageFile, FileMode.Open, FileAccess.ReadWrite);
                }
                else
                {
                    cRoot = RootStorage.OpenRead(szStorageFile);
                }
            }
            catch (Exception e)
            {
                // The fallback code follows the open mode: the write error for read-write opens,
                // the read error for read-only ones.
                return MapOpenException(e, bWrite ? ECErrorDefine.ESDB2_HDBFILEWRITEFAIL_ERR : ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR);
            }
            return 0;
        }

        // Missing file -> 3; the file held open by someone else (a plain IOException) -> 2.
        private static int MapOpenException(Exception e, int iOtherError)
        {
            if (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                return ECDefine.COMERR_STG_E_FILENOTFOUND;
            }
            // This is an exact type test. IOException subclasses other than the two handled above,
            // such as PathTooLongException, get iOtherError rather than the share-violation code.
            if (typeof(IOException) == e.GetType())
            {
                return ECDefine.COMERR_STG_E_SHAREVIOLATION;
            }
            return iOtherError;
        }
    }
}
