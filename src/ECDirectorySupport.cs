/*
 * Wraps file system calls so that each returns an ECErrorDefine code or a bool instead of
 * throwing. It covers checks of names and paths; copying, deleting and renaming; a temp folder
 * area of its own; building and unpacking cabinets through ECCabinet; and splitting a file into
 * numbered parts with a header, then joining them again. A cabinet is first written under a temp
 * name in the output folder and moved to its final name only on success. SplitFile and
 * ConcatenateFiles share the 32-byte part header read by ReadSplitHeader and the naming of
 * GetPartName, so these must change together.
 */
using System;
using System.IO;
using System.Text;
using ECCabUtil;

namespace NorviLia
{
    /// <summary>
    /// File and folder operations with int result codes (0 = success, ECErrorDefine otherwise):
    /// existence and name checks, copy/delete/rename, temp folders, cabinets, split files.
    /// </summary>
    public class ECDirectorySupport
    {
        // Temp folders are created below <temp>/NorviLia.
        private const string TEMPROOTNAME = "NorviLia";

        // Split parts (n >= 2) start with a header: magic, part index (1..n), part count,
        // total length, set id. A file that fits one part is written unchanged.
        private const string SPLITMAGIC = "NVLSPLT1";
        /// <summary>
        /// 8 magic bytes, 4 for the index, 4 for the count, 8 for the total length and 8 for the
        /// set id make 32, as SplitFile writes and ReadSplitHeader reads them.
        /// </summary>
        private const int SPLITHEADERSIZE = 32;

        /// <summary>
        /// Returns true only when the file exists, is not read-only, and can be opened exclusively
        /// with emAccess at that moment. emAttributes is filled in once the file is found to exist.
        /// </summary>
        public bool CheckFileAttributeOpenEnable(string szFullPath, FileMode emMode, FileAccess emAccess, ref FileAttributes emAttributes)
        {
            // Never creates or truncates the file: only probes it.
            try
            {
                if (!File.Exists(szFullPath))
                {
                    return false;
                }
                emAttributes = File.GetAttributes(szFullPath);
                if (0 != (emAttributes & FileAttributes.ReadOnly))
                {
                    return false;
                }
                // FileShare.None fails while another handle is open on the file, so this also
                // detects a file in use.
                using (new FileStream(szFullPath, FileMode.Open, emAccess, FileShare.None))
                {
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool CheckFileExist(string szFolder, string szName)
        {
            return File.Exists(Path.Combine(szFolder, szName));
        }

        public bool CheckFolderExist(string szFolder, string szName)
        {
            return Directory.Exists(Path.Combine(szFolder, szName));
        }

        public bool CheckFileFolderExist(string szFolder, string szName)
        {
            return CheckFileExist(szFolder, szName) || CheckFolderExist(szFolder, szName);
        }

        public bool CheckPathString(string szPath)
        {
            // The separator of this platform is allowed ('\' is not in the set; '/' is on Linux).
            return ECStringSupport.CheckStringLengthNGChars(szPath, ECDefine.MIN_PATHNAME_LENGTH, ECDefine.MAX_PATHNAME_LENGTH,
                ECDefine.PATHNAME_NGCHARS.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty));
        }

        /// <summary>
        /// The folder must pass CheckPathString and exist. The name must pass the length and
        /// character checks and CheckStringEndNGChars, and its first character must not be in
        /// FILENAMEEND_NGCHARS.
        /// </summary>
        public bool CheckExportFileName(string szFullPath)
        {
            string szFolder = Path.GetDirectoryName(szFullPath);
            string szName = Path.GetFileName(szFullPath);
            if (!CheckPathString(szFolder) || !Directory.Exists(szFolder))
            {
                return false;
            }
            if (!ECStringSupport.CheckStringLengthNGChars(szName, ECDefine.MIN_FILENAME_LENGTH, ECDefine.MAX_FILENAME_LENGTH, ECDefine.FILENAME_NGCHARS))
            {
                return false;
            }
            return ECStringSupport.CheckStringEndNGChars(szName, ECDefine.FILENAMEEND_NGCHARS) && (0 > ECDefine.FILENAMEEND_NGCHARS.IndexOf(szName[0]));
        }

        /// <summary>
        /// Source and destination use the same file name. Without bOverwrite, an existing
        /// destination is reported before any copy is tried.
        /// </summary>
        public int CopyFile(string szSrcFolder, string szDstFolder, string szName, bool bOverwrite)
        {
            string szSrc = Path.Combine(szSrcFolder, szName);
            string szDst = Path.Combine(szDstFolder, szName);
            if (!File.Exists(szSrc))
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }
            if (!bOverwrite && File.Exists(szDst))
            {
                return ECErrorDefine.ESDB2_FILEEXIST_ERR;
            }
            try
            {
                File.Copy(szSrc, szDst, bOverwrite);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILECOPYFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// Tries up to ten random names below &lt;temp&gt;/NorviLia; CreateDirectory also creates
        /// that root on first use. szPath stays empty on failure.
        /// </summary>
        public int CreateTempDirectory(ref string szPath)
        {
            szPath = string.Empty;
            try
            {
                string szRoot = Path.Combine(Path.GetTempPath(), TEMPROOTNAME);
                for (int i = 0; i < 10; i++)
                {
                    string szNew = Path.Combine(szRoot, Path.GetRandomFileName().Replace(".", string.Empty));
                    if (!Directory.Exists(szNew) && !File.Exists(szNew))
                    {
                        Directory.CreateDirectory(szNew);
                        szPath = szNew;
                        return ECErrorDefine.ESDB2_SUCCESS;
                    }
                }
            }
            catch
            {
            }
            return ECErrorDefine.ESDB2_CREATETEMPDIRECTORY_ERR;
        }

        public int DeleteTempDirectory(string szPath)
        {
            // Only folders below the temp root; "" and missing folders are left alone.
            try
            {
                string szRoot = Path.GetFullPath(Path.Combine(Path.GetTempPath(), TEMPROOTNAME)) + Path.DirectorySeparatorChar;
                // The trailing separator makes the prefix test match only folders below the root:
                // <temp>/NorviLiaX is not accepted, and neither is the root itself.
                if (string.IsNullOrEmpty(szPath) || !Path.GetFullPath(szPath).StartsWith(szRoot, StringComparison.Ordinal) || !Directory.Exists(szPath))
                {
                    return ECErrorDefine.ESDB2_SUCCESS;
                }
                DeleteTree(szPath);
            }
            catch
            {
                return ECErrorDefine.ESDB2_DELETETEMPDIRECTORY_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// A missing file counts as success. After File.Delete, the method polls until File.Exists
        /// no longer sees the file, for up to ECDefine.FILEMUTEXWAITSEC seconds.
        /// </summary>
        public int DeleteFile(string szFolder, string szName)
        {
            string szPath = Path.Combine(szFolder, szName);
            if (!File.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            try
            {
                File.Delete(szPath);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILEDELETEFAIL_ERR;
            }
            return WaitForFileDelete(szPath) ? ECErrorDefine.ESDB2_SUCCESS : ECErrorDefine.ESDB2_FILEDELETEFAIL_ERR;
        }

        /// <summary>
        /// A missing folder counts as success. DeleteTree clears read-only flags first, so such
        /// files do not stop the delete.
        /// </summary>
        public int DeleteFolder(string szParent, string szName)
        {
            string szPath = Path.Combine(szParent, szName);
            if (!Directory.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            try
            {
                DeleteTree(szPath);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FOLDERDELETEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// Returns the full paths of the files and subfolders directly inside szFolder. Any
        /// failure, not only a missing folder, gives the not-exist code and an empty array.
        /// </summary>
        public int GetFileFolderList(string szFolder, out string[] szEntries)
        {
            szEntries = new string[0];
            try
            {
                szEntries = Directory.GetFileSystemEntries(szFolder);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FOLDERNOTEXIST_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// Creates an empty file. An existing file or folder of that name is refused first, and
        /// CreateNew also fails if one appears in between.
        /// </summary>
        public int MakeFile(string szFolder, string szName)
        {
            if (CheckFileFolderExist(szFolder, szName))
            {
                return ECErrorDefine.ESDB2_FILEEXIST_ERR;
            }
            try
            {
                using (new FileStream(Path.Combine(szFolder, szName), FileMode.CreateNew, FileAccess.Write))
                {
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILEMAKEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public int MakeFolder(string szParent, string szName)
        {
            // Creates missing ancestors too; an existing folder is success.
            string szPath = Path.Combine(szParent, szName);
            if (Directory.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            // A file with that name blocks the folder and is reported as already existing.
            if (File.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_FOLDEREXIST_ERR;
            }
            try
            {
                Directory.CreateDirectory(szPath);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FOLDERMAKEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// abData is replaced only on success, and the whole file is read into memory.
        /// </summary>
        public int ReadFile(string szFolder, string szName, ref byte[] abData)
        {
            string szPath = Path.Combine(szFolder, szName);
            if (!File.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }
            try
            {
                abData = File.ReadAllBytes(szPath);
            }
            catch
            {
                return ECErrorDefine.ESDB2_HDBFILEREADFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// An existing read-only file is refused before WriteAllBytes is tried. A missing file is
        /// created, and an existing one is replaced.
        /// </summary>
        public int WriteFile(string szFolder, string szName, byte[] abData)
        {
            string szPath = Path.Combine(szFolder, szName);
            if (IsFileAttributeReadOnly(szPath))
            {
                return ECErrorDefine.ESDB2_FILEATTRIBUTEUNABLEWRITE_ERR;
            }
            try
            {
                File.WriteAllBytes(szPath, abData);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILEMAKEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public int RenameFile(string szFolder, string szOldName, string szNewName)
        {
            // Fails when the new name exists.
            string szOld = Path.Combine(szFolder, szOldName);
            if (!File.Exists(szOld))
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }
            try
            {
                // With overwrite set to false, File.Move throws when the target exists, which
                // becomes the rename error.
                File.Move(szOld, Path.Combine(szFolder, szNewName), false);
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILERENAMEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public int RenameFolder(string szParent, string szOldName, string szNewName)
        {
            string szOld = Path.Combine(szParent, szOldName);
            if (!Directory.Exists(szOld))
            {
                return ECErrorDefine.ESDB2_FOLDERNOTEXIST_ERR;
            }
            try
            {
                // Directory.Move throws when the target already exists. The parent stays the same,
                // so only the name changes.
                Directory.Move(szOld, Path.Combine(szParent, szNewName));
            }
            catch
            {
                return ECErrorDefine.ESDB2_FOLDERRENAMEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public int SetFileAttributeWriteEnable(string szFullPath)
        {
            try
            {
                // Clears only the read-only flag and keeps every other attribute.
                File.SetAttributes(szFullPath, File.GetAttributes(szFullPath) & ~FileAttributes.ReadOnly);
            }
            catch
            {
                return ECErrorDefine.ESDB2_SETATTRIBUTEFAIL_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public bool IsFileAttributeReadOnly(string szFullPath)
        {
            return File.Exists(szFullPath) && (0 != (File.GetAttributes(szFullPath) & FileAttributes.ReadOnly));
        }

        // true once the file is gone; false after ECDefine.FILEMUTEXWAITSEC seconds.
        public static bool WaitForFileDelete(string szFullPath)
        {
            // TickCount64 does not wrap in practice, so the deadline comparison holds. The loop
            // polls every ECDefine.FILEMUTEXSLEEPMSEC milliseconds.
            long lEnd = Environment.TickCount64 + ECDefine.FILEMUTEXWAITSEC * 1000;
            while (File.Exists(szFullPath))
            {
                if (Environment.TickCount64 > lEnd)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(ECDefine.FILEMUTEXSLEEPMSEC);
            }
            return true;
        }

        // Writes szOutFolder/szCabName (built as ECDefine.CAB_TEMPFILENAME, then renamed): one
        // entry for the file szSource (bSingleFile), or every file below the folder szSource
        // under its relative name.
        public bool Compress(string szCabName, string szOutFolder, string szSource, bool bSingleFile)
        {
            string szCabPath = Path.Combine(szOutFolder, szCabName);
            string szTempPath = Path.Combine(szOutFolder, ECDefine.CAB_TEMPFILENAME);
            string[] szFiles;
            string[] szNames;
            // The full cabinet path is limited in UTF-8 bytes, not characters, so a path with
            // non-ASCII characters reaches the limit sooner.
            if (Encoding.UTF8.GetByteCount(szCabPath) > ECDefine.MAX_CAB_FILENAME_PATH_BYTES)
            {
                return false;
            }
            try
            {
                if (bSingleFile)
                {
                    szFiles = new string[] { szSource };
                    szNames = new string[] { Path.GetFileName(szSource) };
                }
                else
                {
                    // An ordinal sort fixes the entry order independently of how the file system
                    // lists files. Empty subfolders produce no entry.
                    szFiles = Directory.GetFiles(szSource, "*", SearchOption.AllDirectories);
                    Array.Sort(szFiles, StringComparer.Ordinal);
                    szNames = new string[szFiles.Length];
                    for (int i = 0; i < szFiles.Length; i++)
                    {
                        // Names inside the cabinet use '\' as separator: sub/a.txt becomes
                        // sub\a.txt, which ECCabinet.Decompress turns back into '/'.
                        szNames[i] = Path.GetRelativePath(szSource, szFiles[i]).Replace(Path.DirectorySeparatorChar, '\\');
                    }
                }
                // On failure, ECCabinet deletes its own temp output. File.Move without overwrite
                // throws when szCabPath already exists, and the catch then deletes the temp
                // cabinet.
                if (0 != ECCabinet.Compress(szTempPath, szFiles, szNames))
                {
                    return false;
                }
                File.Move(szTempPath, szCabPath, false);
            }
            catch
            {
                try
                {
                    File.Delete(szTempPath);
                }
                catch
                {
                }
                return false;
            }
            return true;
        }

        public bool Decompress(string szCabPath, string szDestFolder)
        {
            return 0 == ECCabinet.Decompress(szCabPath, szDestFolder);
        }

        public int SplitFile(string szSrcFolder, string szDstFolder, string szName, uint uiPartSize)
        {
            string szSrc = Path.Combine(szSrcFolder, szName);
            if (!File.Exists(szSrc))
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }
            if (uiPartSize > ECDefine.MAX_SPLIT_SIZE)
            {
                return ECErrorDefine.ESDB2_TOOLARGESPLITSIZE_ERR;
            }
            // The part size must exceed the 32-byte header, so every part carries at least one
            // payload byte.
            if (uiPartSize <= SPLITHEADERSIZE)
            {
                return ECErrorDefine.ESDB2_FILESPLIT_ERR;
            }
            try
            {
                long lTotal = new FileInfo(szSrc).Length;
                // A file that fits in one part is copied unchanged, without a header, over any
                // existing destination. ConcatenateFiles recognises such a file by its missing
                // magic.
                if (lTotal <= uiPartSize)
                {
                    File.Copy(szSrc, Path.Combine(szDstFolder, szName), true);
                    return ECErrorDefine.ESDB2_SUCCESS;
                }
                // Example: a 250-byte file split into 100-byte parts has 68 payload bytes per
                // part, giving 4 parts carrying 68, 68, 68 and 46 bytes.
                long lPayload = uiPartSize - SPLITHEADERSIZE;
                long lCount = (lTotal + lPayload - 1) / lPayload;
                if (lCount > ECDefine.MAX_SPLIT_NUM)
                {
                    return ECErrorDefine.ESDB2_TOOMANYNUMBERSOFSPLITEXPORTFILES_ERR;
                }
                // A random set id is written into every part, so that parts from different split
                // runs are not mixed when joining.
                ulong ulSetId = (ulong)Random.Shared.NextInt64();
                byte[] abBuffer = new byte[ECDefine.SPLIT_BUFFER_SIZE];
                using (FileStream fsIn = new FileStream(szSrc, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // All parts read fsIn in sequence, so each part continues where the previous
                    // one stopped.
                    for (uint uiIndex = 1; uiIndex <= lCount; uiIndex++)
                    {
                        using (FileStream fsOut = new FileStream(Path.Combine(szDstFolder, GetPartName(szName, uiIndex)), FileMode.Create, FileAccess.Write))
                        using (BinaryWriter bw = new BinaryWriter(fsOut))
                        {
                            bw.Write(Encoding.ASCII.GetBytes(SPLITMAGIC));
                            bw.Write(uiIndex);
                            bw.Write((uint)lCount);
                            bw.Write(lTotal);
                            bw.Write(ulSetId);
                            // The payload of part k is the smaller of the full payload and what
                            // remains after the first k-1 parts.
                            CopyBytes(fsIn, fsOut, Math.Min(lPayload, lTotal - (uiIndex - 1) * lPayload), abBuffer);
                        }
                    }
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILESPLIT_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        public int ConcatenateFiles(string szSrcFolder, string szDstFolder, string szName)
        {
            string szFirst = Path.Combine(szSrcFolder, szName);
            string szDst = Path.Combine(szDstFolder, szName);
            uint uiIndex = 0;
            uint uiCount = 0;
            long lTotal = 0;
            ulong ulSetId = 0;
            if (!File.Exists(szFirst))
            {
                return ECErrorDefine.ESDB2_FILENOTEXIST_ERR;
            }
            // A file without the split header is treated as a whole file and copied.
            if (!ReadSplitHeader(szFirst, ref uiIndex, ref uiCount, ref lTotal, ref ulSetId))
            {
                // not split: the file itself
                try
                {
                    File.Copy(szFirst, szDst, true);
                }
                catch
                {
                    return ECErrorDefine.ESDB2_FILECONCATENATE_ERR;
                }
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            // Joining must start from part 1; a later part passed as szName is refused.
            if (1 != uiIndex)
            {
                return ECErrorDefine.ESDB2_FILECONCATENATE_ERR;
            }
            // Parts 2 to n are all checked before anything is written. Each header must carry its
            // own index, and the same count, total length and set id as part 1.
            for (uint i = 2; i <= uiCount; i++)
            {
                uint uiPartIndex = 0;
                uint uiPartCount = 0;
                long lPartTotal = 0;
                ulong ulPartSetId = 0;
                if (!ReadSplitHeader(Path.Combine(szSrcFolder, GetPartName(szName, i)), ref uiPartIndex, ref uiPartCount, ref lPartTotal, ref ulPartSetId)
                    || i != uiPartIndex || uiCount != uiPartCount || lTotal != lPartTotal || ulSetId != ulPartSetId)
                {
                    return ECErrorDefine.ESDB2_NOTEXISTALLSPLITIMPORTFILES_ERR;
                }
            }
            try
            {
                byte[] abBuffer = new byte[ECDefine.SPLIT_BUFFER_SIZE];
                using (FileStream fsOut = new FileStream(szDst, FileMode.Create, FileAccess.Write))
                {
                    for (uint i = 1; i <= uiCount; i++)
                    {
                        using (FileStream fsIn = new FileStream(Path.Combine(szSrcFolder, GetPartName(szName, i)), FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Skips the header; the rest of the part is payload.
                            fsIn.Position = SPLITHEADERSIZE;
                            CopyBytes(fsIn, fsOut, fsIn.Length - SPLITHEADERSIZE, abBuffer);
                        }
                    }
                    // The joined length must equal the total recorded in part 1, which catches
                    // parts whose payload was cut or extended.
                    if (fsOut.Length != lTotal)
                    {
                        return ECErrorDefine.ESDB2_FILECONCATENATE_ERR;
                    }
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_FILECONCATENATE_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // iCount = number of parts (>= 2) named in the header of part 1, 0 when not split.
        public int GetConcatenateCountOneFileProjectFormat(string szFolder, string szName, ref int iCount)
        {
            uint uiIndex = 0;
            uint uiCount = 0;
            long lTotal = 0;
            ulong ulSetId = 0;
            // An unreadable or headerless file gives 0, and the call still returns success.
            iCount = ReadSplitHeader(Path.Combine(szFolder, szName), ref uiIndex, ref uiCount, ref lTotal, ref ulSetId) ? (int)uiCount : 0;
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // part 1 keeps the name, part k (k >= 2) is name.00k
        private static string GetPartName(string szName, uint uiIndex)
        {
            // Example: part 1 of data.bin is data.bin, part 2 is data.bin.002 and part 12 is
            // data.bin.012; D3 pads the number to three digits.
            return (1 == uiIndex) ? szName : szName + "." + uiIndex.ToString("D3");
        }

        private static bool ReadSplitHeader(string szPath, ref uint uiIndex, ref uint uiCount, ref long lTotal, ref ulong ulSetId)
        {
            try
            {
                using (FileStream fs = new FileStream(szPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // A file shorter than the header, a file with other leading bytes, or a file
                    // that cannot be opened is not a split part.
                    if (fs.Length < SPLITHEADERSIZE || SPLITMAGIC != Encoding.ASCII.GetString(br.ReadBytes(SPLITMAGIC.Length)))
                    {
                        return false;
                    }
                    uiIndex = br.ReadUInt32();
                    uiCount = br.ReadUInt32();
                    lTotal = br.ReadInt64();
                    ulSetId = br.ReadUInt64();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private static void CopyBytes(Stream sIn, Stream sOut, long lCount, byte[] abBuffer)
        {
            while (lCount > 0)
            {
                // Reads at most the buffer size or what remains. A stream that ends before lCount
                // bytes throws.
                int iRead = sIn.Read(abBuffer, 0, (int)Math.Min(abBuffer.Length, lCount));
                if (iRead <= 0)
                {
                    throw new EndOfStreamException();
                }
                sOut.Write(abBuffer, 0, iRead);
                lCount -= iRead;
            }
        }

        // Recursive delete; read-only files are made writable first.
        private static void DeleteTree(string szPath)
        {
            // Only the files are cleared; folder attributes are left unchanged.
            foreach (string szFile in Directory.GetFiles(szPath, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(szFile, File.GetAttributes(szFile) & ~FileAttributes.ReadOnly);
            }
            Directory.Delete(szPath, true);
        }
    }
}
