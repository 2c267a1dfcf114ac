/*
 * Reads and writes Microsoft cabinet files in managed code. Compress works in two passes: it first
 * sizes every file and plans its folder and offset, then seeks past the space for the header and
 * tables, streams the files through 32768-byte buffers into MSZIP blocks, and finally seeks back
 * to write the header, folder and file tables with the positions and counts now known. Decompress
 * parses the header and tables, groups entries by folder, sorts them by offset, and walks each
 * folder's blocks once, skipping gaps and writing each entry's byte range. Every exception becomes
 * the compress or decompress error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using NorviLia;

namespace ECCabUtil
{
    /// <summary>
    /// Plain MS-CAB (one cabinet, CFHEADER/CFFOLDER/CFFILE/CFDATA). Compress writes MSZIP blocks
    /// ("CK" + raw deflate of up to 32768 bytes, each block on its own) with their checksums
    /// (gcab refuses a 0 checksum); Decompress reads stored and MSZIP blocks (also those that
    /// refer to the previous block) and does not check checksums.
    /// Entry names use '\' inside the cabinet. A folder holds at most 65535 blocks (16-bit
    /// count), so files go into further folders past that; one file can be at most
    /// 65535 * 32768 bytes and the cabinet at most int.MaxValue bytes.
    /// </summary>
    public static class ECCabinet
    {
        private const uint CAB_SIGNATURE = 0x4643534D;      // "MSCF"
        private const int BLOCKSIZE = 32768;                // uncompressed bytes of one CFDATA
        private const long MAXBLOCKS = 65535;               // CFFOLDER.cCFData is 16-bit
        private const int TYPE_NONE = 0;
        private const int TYPE_MSZIP = 1;
        /// <summary>
        /// 0x20 is the archive attribute; 0x80 marks the entry name as UTF-8 instead of a
        /// single-byte code page.
        /// </summary>
        private const ushort ATTR_ARCH = 0x20;
        private const ushort ATTR_NAME_IS_UTF = 0x80;

        // Writes szCabPath holding szFiles[i] under the entry name szNames[i]. The file is
        // deleted again on failure.
        public static int Compress(string szCabPath, string[] szFiles, string[] szNames)
        {
            try
            {
                // A null szFiles, or a szNames shorter than szFiles, throws inside the try and
                // ends as the compress error.
                int iFiles = szFiles.Length;
                long[] alSize = new long[iFiles];
                long[] alOffset = new long[iFiles];
                int[] aiFolder = new int[iFiles];
                byte[][] abNames = new byte[iFiles][];
                ushort[] ausAttr = new ushort[iFiles];
                DateTime[] adtTime = new DateTime[iFiles];
                // The first pass only reads sizes and times. Nothing is written yet, because the
                // header and tables come before the data but must hold its positions.
                int iFolders = 0;
                long lFolderSize = 0;
                long lFileTable = 0;
                for (int i = 0; i < iFiles; i++)
                {
                    FileInfo cInfo = new FileInfo(szFiles[i]);
                    alSize[i] = cInfo.Length;
                    adtTime[i] = cInfo.LastWriteTime;
                    // Files are never split across folders, so a file that alone needs more than
                    // 65535 blocks fits no folder. Example: 65535 * 32768 + 1 bytes needs 65536
                    // blocks and is refused.
                    if (Blocks(alSize[i]) > MAXBLOCKS)
                    {
                        return ECErrorDefine.ESDB2_COMPRESSFILE_ERR;
                    }
                    // A new folder starts when the folder's running size plus this file would need
                    // more than 65535 blocks. Example: a folder at 65535*32768 - 10 bytes plus a
                    // 20-byte file needs 65536 blocks, so the file opens the next folder at offset
                    // 0.
                    if (0 == iFolders || Blocks(lFolderSize + alSize[i]) > MAXBLOCKS)
                    {
                        iFolders++;
                        lFolderSize = 0;
                    }
                    aiFolder[i] = iFolders - 1;
                    // The offset is the position in the folder's uncompressed stream, because
                    // files share blocks: one block may end one file and start the next.
                    alOffset[i] = lFolderSize;
                    lFolderSize += alSize[i];

                    // Pure ASCII names are stored as ASCII with only the archive flag. Any other
                    // name is stored as UTF-8 with flag 0x80, which Decompress checks to choose
                    // UTF-8 over Latin-1.
                    bool bAscii = Ascii.IsValid(szNames[i]);
                    abNames[i] = bAscii ? Encoding.ASCII.GetBytes(szNames[i]) : Encoding.UTF8.GetBytes(szNames[i]);
                    ausAttr[i] = (ushort)(bAscii ? ATTR_ARCH : (ATTR_ARCH | ATTR_NAME_IS_UTF));
                    // Each CFFILE entry is 16 fixed bytes, then the name and its terminating zero.
                    // The sum gives where the data blocks begin.
                    lFileTable += 16 + abNames[i].Length + 1;
                }
                // The header stores both counts as 16-bit values.
                if (iFiles > 0xFFFF || iFolders > 0xFFFF)
                {
                    return ECErrorDefine.ESDB2_COMPRESSFILE_ERR;
                }

                uint[] auiFolderStart = new uint[iFolders];
                ushort[] ausFolderBlocks = new ushort[iFolders];
                // The CFHEADER is 36 bytes with no reserve fields, followed by 8 bytes per
                // CFFOLDER entry; the file table comes right after. Example: 2 folders give 52.
                long lFilesOffset = 36 + 8 * iFolders;
                // FileMode.Create truncates an existing file of that name. FileShare.None keeps
                // other handles off the cabinet while it is half written.
                using (FileStream fs = new FileStream(szCabPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // data blocks after the (still empty) header, folder and file tables
                    fs.Position = lFilesOffset + lFileTable;
                    // abBlock and iFill carry over between the files of one folder, so a block can
                    // hold the tail of one file and the head of the next, matching the offsets
                    // planned above.
                    byte[] abBlock = new byte[BLOCKSIZE];
                    int iFill = 0;
                    int iFile = 0;
                    for (int iFolder = 0; iFolder < iFolders; iFolder++)
                    {
                        // A start position too large for 32 bits is never kept: the length check
                        // after the loop aborts the whole cabinet first.
                        auiFolderStart[iFolder] = (uint)fs.Position;
                        int iBlocks = 0;
                        for (; iFile < iFiles && aiFolder[iFile] == iFolder; iFile++)
                        {
                            using (FileStream fsIn = new FileStream(szFiles[iFile], FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                long lLeft = alSize[iFile];
                                while (lLeft > 0)
                                {
                                    // Each read asks only for what the block still has room for
                                    // and what the file still has left, so a short read simply
                                    // loops again.
                                    int iRead = fsIn.Read(abBlock, iFill, (int)Math.Min(BLOCKSIZE - iFill, lLeft));
                                    // If a file shrank after the first pass measured it, the read
                                    // ends early. The exception reaches the catch, and the partial
                                    // cabinet is deleted.
                                    if (iRead <= 0)
                                    {
                                        throw new EndOfStreamException();
                                    }
                                    iFill += iRead;
                                    lLeft -= iRead;
                                    if (BLOCKSIZE == iFill)
                                    {
                                        WriteBlock(bw, abBlock, iFill);
                                        iBlocks++;
                                        iFill = 0;
                                    }
                                }
                            }
                        }
                        // Flushes the folder's partial last block, so the next folder starts in a
                        // fresh block and no block mixes data of two folders.
                        if (iFill > 0)
                        {
                            WriteBlock(bw, abBlock, iFill);
                            iBlocks++;
                            iFill = 0;
                        }
                        // This cannot exceed 65535, because the folder plan kept the folder's
                        // total size within that many blocks.
                        ausFolderBlocks[iFolder] = (ushort)iBlocks;
                    }
                    if (fs.Length > int.MaxValue)
                    {
                        throw new IOException();
                    }

                    // CFHEADER
                    fs.Position = 0;
                    // The header fields, in order: signature, reserved, total cabinet size,
                    // reserved, offset of the first CFFILE, reserved, then version 1.3.
                    bw.Write(CAB_SIGNATURE);
                    bw.Write(0u);
                    bw.Write((uint)fs.Length);
                    bw.Write(0u);
                    bw.Write((uint)lFilesOffset);
                    bw.Write(0u);
                    bw.Write((byte)3);              // versionMinor
                    bw.Write((byte)1);              // versionMajor
                    bw.Write((ushort)iFolders);
                    bw.Write((ushort)iFiles);
                    bw.Write((ushort)0);            // flags
                    bw.Write((ushort)0);            // setID
                    bw.Write((ushort)0);            // iCabinet
                    // CFFOLDER
                    for (int i = 0; i < iFolders; i++)
                    {
                        bw.Write(auiFolderStart[i]);
                        bw.Write(ausFolderBlocks[i]);
                        // Every folder is declared MSZIP, because WriteBlock produces only MSZIP
                        // blocks.
                        bw.Write((ushort)TYPE_MSZIP);
                    }
                    // CFFILE
                    for (int i = 0; i < iFiles; i++)
                    {
                        // DOS date fields cannot hold years before 1980, so older times are
                        // clamped to 1980-01-01 00:00. Seconds are stored halved: 13:45:37 becomes
                        // hour 13, minute 45 and value 18.
                        DateTime dt = (adtTime[i].Year < 1980) ? new DateTime(1980, 1, 1) : adtTime[i];
                        bw.Write((uint)alSize[i]);
                        bw.Write((uint)alOffset[i]);
                        bw.Write((ushort)aiFolder[i]);
                        bw.Write((ushort)(((dt.Year - 1980) << 9) | (dt.Month << 5) | dt.Day));
                        bw.Write((ushort)((dt.Hour << 11) | (dt.Minute << 5) | (dt.Second / 2)));
                        bw.Write(ausAttr[i]);
                        bw.Write(abNames[i]);
                        bw.Write((byte)0);
                    }
                }
            }
            catch
            {
                // The partial cabinet is removed. A failure to delete it is ignored, so the
                // compress error is still returned.
                try
                {
                    File.Delete(szCabPath);
                }
                catch
                {
                }
                return ECErrorDefine.ESDB2_COMPRESSFILE_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        // Extracts every entry of szCabPath below the existing folder szDestFolder (existing files
        // are overwritten). Absolute names and names with ".." are refused.
        public static int Decompress(string szCabPath, string szDestFolder)
        {
            try
            {
                // The destination folder must already exist; only the subfolders named inside
                // entries are created.
                if (!Directory.Exists(szDestFolder))
                {
                    return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                }
                using (FileStream fs = new FileStream(szCabPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // CFHEADER
                    if (CAB_SIGNATURE != br.ReadUInt32())
                    {
                        return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                    }
                    // Offset 16 holds the offset of the file table, and offset 26 holds the folder
                    // count, then the file count and the flags. The fixed header ends at 36.
                    fs.Position = 16;
                    uint uiFilesOffset = br.ReadUInt32();
                    fs.Position = 26;
                    int iFolders = br.ReadUInt16();
                    int iFiles = br.ReadUInt16();
                    int iFlags = br.ReadUInt16();
                    fs.Position = 36;
                    int iFolderReserve = 0;
                    int iDataReserve = 0;
                    // Flags 1 and 2 mean fields for a previous or next cabinet follow; such
                    // cabinets are refused.
                    if (0 != (iFlags & 0x0003))
                    {
                        // a cabinet of a set (prev/next cabinet) is not supported
                        return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                    }
                    // Flag 4 means a header reserve length and per-folder and per-data reserve
                    // sizes follow. The header reserve is skipped here; the other two are skipped
                    // inside every CFFOLDER and every CFDATA.
                    if (0 != (iFlags & 0x0004))
                    {
                        int iHeaderReserve = br.ReadUInt16();
                        iFolderReserve = br.ReadByte();
                        iDataReserve = br.ReadByte();
                        fs.Position += iHeaderReserve;
                    }

                    // CFFOLDER
                    long[] alFolderStart = new long[iFolders];
                    int[] aiFolderBlocks = new int[iFolders];
                    int[] aiFolderType = new int[iFolders];
                    for (int i = 0; i < iFolders; i++)
                    {
                        alFolderStart[i] = br.ReadUInt32();
                        aiFolderBlocks[i] = br.ReadUInt16();
                        // Only the low four bits give the compression type; the higher bits carry
                        // parameters of that type.
                        aiFolderType[i] = br.ReadUInt16() & 0x000F;
                        fs.Position += iFolderReserve;
                    }

                    // CFFILE
                    fs.Position = uiFilesOffset;
                    List<long[]>[] acFolderFiles = new List<long[]>[iFolders];
                    List<string> cNames = new List<string>();
                    for (int i = 0; i < iFiles; i++)
                    {
                        long lSize = br.ReadUInt32();
                        long lOffset = br.ReadUInt32();
                        int iFolder = br.ReadUInt16();
                        br.ReadUInt32();            // date, time
                        int iAttr = br.ReadUInt16();
                        List<byte> cName = new List<byte>();
                        // A name is read up to its zero byte. A cabinet that ends first throws and
                        // gives the decompress error.
                        for (byte b = br.ReadByte(); 0 != b; b = br.ReadByte())
                        {
                            cName.Add(b);
                        }
                        // Without the UTF flag the bytes are decoded as Latin-1, which maps every
                        // byte to a character.
                        string szName = (0 != (iAttr & ATTR_NAME_IS_UTF)) ? Encoding.UTF8.GetString(cName.ToArray()) : Encoding.Latin1.GetString(cName.ToArray());
                        szName = szName.Replace('\\', '/');
                        // Separators become '/' before the checks, so '\..\' segments are caught
                        // as well. A folder index past the table, an empty name, a rooted name or
                        // any '..' segment rejects the whole cabinet, and this happens before any
                        // file is written.
                        if (iFolder >= iFolders || 0 == szName.Length || Path.IsPathRooted(szName) || Array.IndexOf(szName.Split('/'), "..") >= 0)
                        {
                            return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                        }
                        if (null == acFolderFiles[iFolder])
                        {
                            acFolderFiles[iFolder] = new List<long[]>();
                        }
                        // Each entry keeps its offset, its size and its index into cNames, so the
                        // name is still found after sorting.
                        acFolderFiles[iFolder].Add(new long[] { lOffset, lSize, cNames.Count });
                        cNames.Add(szName);
                    }

                    // folders one after the other, each file copied out of the folder's data
                    for (int iFolder = 0; iFolder < iFolders; iFolder++)
                    {
                        // Folders that no entry refers to are never read.
                        if (null == acFolderFiles[iFolder])
                        {
                            continue;
                        }
                        if (TYPE_NONE != aiFolderType[iFolder] && TYPE_MSZIP != aiFolderType[iFolder])
                        {
                            return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                        }
                        // Sorting by offset, then by size, lets each folder's blocks be decoded
                        // once, front to back.
                        acFolderFiles[iFolder].Sort((a, b) => (a[0] != b[0]) ? a[0].CompareTo(b[0]) : a[1].CompareTo(b[1]));
                        fs.Position = alFolderStart[iFolder];
                        int iBlocksLeft = aiFolderBlocks[iFolder];
                        // The history holds the last decoded bytes of the current folder and
                        // starts empty for every folder.
                        byte[] abHistory = new byte[0];
                        byte[] abBlock = new byte[0];
                        int iBlockPos = 0;
                        long lFolderPos = 0;
                        foreach (long[] alFile in acFolderFiles[iFolder])
                        {
                            // An entry that starts before the end of the previous one is refused,
                            // because the blocks are consumed only forwards.
                            if (alFile[0] < lFolderPos)
                            {
                                return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
                            }
                            string szOutPath = Path.Combine(szDestFolder, cNames[(int)alFile[2]]);
                            // Folders named in the entry are created as needed, and an existing
                            // output file is truncated by FileMode.Create.
                            Directory.CreateDirectory(Path.GetDirectoryName(szOutPath));
                            using (FileStream fsOut = new FileStream(szOutPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                // lSkip covers any gap between the previous entry's end and this
                                // entry; those bytes are decoded but discarded. Example: the
                                // previous entry ends at 100 and this one starts at 150 with 40
                                // bytes, so 50 bytes are skipped and 40 are written.
                                long lSkip = alFile[0] - lFolderPos;
                                long lLeft = alFile[1];
                                while (lSkip + lLeft > 0)
                                {
                                    // A new block is read only when the current one is used up.
                                    // Needing more blocks than the folder declares is an error.
                                    if (iBlockPos == abBlock.Length)
                                    {
                                        if (0 == iBlocksLeft--)
                                        {
                                            throw new EndOfStreamException();
                                        }
                                        abBlock = ReadBlock(br, aiFolderType[iFolder], iDataReserve, ref abHistory);
                                        iBlockPos = 0;
                                    }
                                    // Takes the smaller of what is left in the block and, while
                                    // skipping, the remaining skip, or otherwise the remaining
                                    // file bytes.
                                    int iCount = (int)Math.Min(abBlock.Length - iBlockPos, (lSkip > 0) ? lSkip : lLeft);
                                    if (lSkip > 0)
                                    {
                                        lSkip -= iCount;
                                    }
                                    else
                                    {
                                        fsOut.Write(abBlock, iBlockPos, iCount);
                                        lLeft -= iCount;
                                    }
                                    iBlockPos += iCount;
                                }
                            }
                            // The folder position moves to the entry's end, while iBlockPos may
                            // stay mid-block for the next entry.
                            lFolderPos = alFile[0] + alFile[1];
                        }
                    }
                }
            }
            catch
            {
                return ECErrorDefine.ESDB2_DECOMPRESSFILE_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        /// <summary>
        /// Rounds up: 0 bytes need 0 blocks, 1 byte and 32768 bytes need 1 block, and 32769 bytes
        /// need 2.
        /// </summary>
        private static long Blocks(long lSize)
        {
            return (lSize + BLOCKSIZE - 1) / BLOCKSIZE;
        }

        // One CFDATA: checksum, sizes, "CK" + raw deflate of abData[0..iLength).
        private static void WriteBlock(BinaryWriter bw, byte[] abData, int iLength)
        {
            // The deflate stream is disposed before the length is read, so its final bytes reach
            // ms. leaveOpen keeps ms usable afterwards.
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)'C');
            ms.WriteByte((byte)'K');
            using (DeflateStream ds = new DeflateStream(ms, CompressionLevel.Optimal, true))
            {
                ds.Write(abData, 0, iLength);
            }
            // The compressed size field of CFDATA is 16-bit, so a larger deflate output aborts the
            // cabinet.
            if (ms.Length > 0xFFFF)
            {
                throw new IOException();
            }
            int iPacked = (int)ms.Length;
            byte[] abSizes = new byte[] { (byte)iPacked, (byte)(iPacked >> 8), (byte)iLength, (byte)(iLength >> 8) };
            // The compressed bytes are checksummed first, and that result seeds the checksum over
            // the four size bytes, so the stored value covers both. GetBuffer may be longer than
            // the data, which is why iPacked limits it.
            bw.Write(Checksum(abSizes, 4, Checksum(ms.GetBuffer(), iPacked, 0)));
            bw.Write(abSizes);
            bw.Write(ms.GetBuffer(), 0, iPacked);
        }

        // CFDATA checksum: XOR of the little-endian 32-bit words, the 1 to 3 bytes left over
        // taken as one big-endian value.
        private static uint Checksum(byte[] abData, int iLength, uint uiSum)
        {
            // Example: the bytes 01 02 03 04 05 give 0x04030201 from the full word and 0x05 from
            // the rest, so with seed 0 the result is 0x04030204. Two leftover bytes 0A 0B would
            // count as 0x0A0B.
            int i = 0;
            for (; i + 4 <= iLength; i += 4)
            {
                uiSum ^= (uint)(abData[i] | (abData[i + 1] << 8) | (abData[i + 2] << 16) | (abData[i + 3] << 24));
            }
            uint uiRest = 0;
            for (; i < iLength; i++)
            {
                uiRest = (uiRest << 8) | abData[i];
            }
            return uiSum ^ uiRest;
        }

        // Reads one CFDATA and returns its uncompressed bytes. An MSZIP block may refer to the
        // last 32768 bytes of the folder (abHistory): they are put before it as a stored deflate
        // block, and cut off the output again.
        private static byte[] ReadBlock(BinaryReader br, int iType, int iDataReserve, ref byte[] abHistory)
        {
            br.ReadUInt32();                        // checksum (not checked)
            int iPacked = br.ReadUInt16();
            int iPlain = br.ReadUInt16();
            // The per-data reserve bytes lie between the sizes and the data and are skipped.
            br.BaseStream.Position += iDataReserve;
            byte[] abData = br.ReadBytes(iPacked);
            if (abData.Length != iPacked)
            {
                throw new EndOfStreamException();
            }
            byte[] abPlain;
            if (TYPE_NONE == iType)
            {
                // A stored block must have equal packed and plain sizes.
                if (iPacked != iPlain)
                {
                    throw new InvalidDataException();
                }
                abPlain = abData;
            }
            else
            {
                // Every MSZIP block must start with 'CK', which is left out of the input to
                // inflate.
                if (iPacked < 2 || 'C' != abData[0] || 'K' != abData[1])
                {
                    throw new InvalidDataException();
                }
                MemoryStream msIn = new MemoryStream();
                if (abHistory.Length > 0)
                {
                    int iLen = abHistory.Length;
                    // This is a stored deflate block header: a zero byte (not final, stored type),
                    // then LEN and its complement NLEN, both little-endian 16-bit. For 32768
                    // history bytes it is 00 00 80 FF 7F. Back-references of the real block can
                    // then reach into this history.
                    msIn.Write(new byte[] { 0, (byte)iLen, (byte)(iLen >> 8), (byte)~iLen, (byte)(~iLen >> 8) }, 0, 5);
                    msIn.Write(abHistory, 0, iLen);
                }
                msIn.Write(abData, 2, iPacked - 2);
                msIn.Position = 0;
                // ReadExactly demands exactly the history plus iPlain bytes, so a block that
                // inflates short throws.
                byte[] abOut = new byte[abHistory.Length + iPlain];
                using (DeflateStream ds = new DeflateStream(msIn, CompressionMode.Decompress))
                {
                    ds.ReadExactly(abOut, 0, abOut.Length);
                }
                abPlain = new byte[iPlain];
                Buffer.BlockCopy(abOut, abHistory.Length, abPlain, 0, iPlain);
                // Keeps the last 32768 decoded bytes for the next block. Example: 32768 history
                // bytes plus 32768 plain bytes decode to 65536, and the last 32768, which are this
                // block, are kept; a first block of 1000 bytes is kept whole.
                int iKeep = Math.Min(abOut.Length, BLOCKSIZE);
                abHistory = new byte[iKeep];
                Buffer.BlockCopy(abOut, abOut.Length - iKeep, abHistory, 0, iKeep);
            }
            return abPlain;
        }
    }
}
