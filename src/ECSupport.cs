/*
 * Plain value structs pairing a file path with a handle, and a temp path with a count.
 */
using System;
using System.Security.Cryptography;

namespace NorviLia
{
    public struct STDUPFILEINFO
    {
        public String szFilePath;
        public IntPtr ipFileHandle;
    }

    public struct STHDBTEMPPATH
    {
        public String szHdbTempPath;
        public Int32 iRefCount;
    }
}
