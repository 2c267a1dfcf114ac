using System;
using System.Collections.Generic;
using System.IO;

namespace NorviLia
{
    /// <summary>
    /// Lock files (*.xmldup, *.hdbdup). A lock is the file held open with no sharing, so any other
    /// holder, in this process or another, fails to open it. Each instance keeps the handles it
    /// holds; a lock file left behind by a crashed holder is not held and counts as free.
    /// </summary>
    public class ECDupFileSupport
    {
        // Locks held by this instance: full path -> open handle
        private Dictionary<string, FileStream> m_dicDupFile;

        public ECDupFileSupport()
        {
            m_dicDupFile = new Dictionary<string, FileStream>(StringComparer.Ordinal);
        }

        // true while this instance or anyone else holds the lock
        public bool IsOpenDupFile(string szFolder, string szFileName)
        {
            return (ECErrorDefine.ESDB2_SUCCESS != CheckOpenDupFile(szFolder, szFileName));
        }

        // Creates the lock file and holds it open with no sharing
        public bool OpenDupFile(string szFolder, string szFileName)
        {
            string szPath;
            FileStream fs;
            try
            {
                szPath = GetFullPath(szFolder, szFileName);
                if (m_dicDupFile.ContainsKey(szPath))
                {
                    return false;
                }
                fs = new FileStream(szPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                return false;
            }
            m_dicDupFile.Add(szPath, fs);
            return true;
        }

        // Deletes and closes a lock held by this instance; false if this instance does not hold it
        public bool CloseDupFile(string szFolder, string szFileName)
        {
            string szPath;
            try
            {
                szPath = GetFullPath(szFolder, szFileName);
            }
            catch
            {
                return false;
            }
            if (!m_dicDupFile.ContainsKey(szPath))
            {
                return false;
            }
            Release(szPath, true);
            return true;
        }

        // Closes every lock this instance holds directly in szFolder
        public void CloseAllDupFile(string szFolder)
        {
            string szDir;
            try
            {
                szDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(szFolder));
            }
            catch
            {
                return;
            }
            List<string> lstPath = new List<string>(m_dicDupFile.Keys);
            foreach (string szPath in lstPath)
            {
                if (string.Equals(Path.GetDirectoryName(szPath), szDir, StringComparison.Ordinal))
                {
                    Release(szPath, true);
                }
            }
        }

        // Forgets the handle without touching the disk (the folder is gone)
        public void CloseDupFileHandle(string szFolder, string szFileName, string szOther)
        {
            string szPath;
            try
            {
                szPath = GetFullPath(szFolder, szFileName);
            }
            catch
            {
                return;
            }
            if (m_dicDupFile.ContainsKey(szPath))
            {
                Release(szPath, false);
            }
        }

        // 0: nobody holds it, ESDB2_DIRECTORYEXCLUSION_ERR: held,
        // ESDB2_GENERALEXCLUSION_ERR: cannot tell
        public int CheckOpenDupFile(string szFolder, string szFileName)
        {
            string szPath;
            try
            {
                szPath = GetFullPath(szFolder, szFileName);
            }
            catch
            {
                return ECErrorDefine.ESDB2_GENERALEXCLUSION_ERR;
            }
            if (m_dicDupFile.ContainsKey(szPath))
            {
                return ECErrorDefine.ESDB2_DIRECTORYEXCLUSION_ERR;
            }
            if (!File.Exists(szPath))
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            // A file left behind by a crashed holder can be opened exclusively
            try
            {
                using (FileStream fs = new FileStream(szPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (FileNotFoundException)
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            catch (DirectoryNotFoundException)
            {
                return ECErrorDefine.ESDB2_SUCCESS;
            }
            catch (IOException)
            {
                return ECErrorDefine.ESDB2_DIRECTORYEXCLUSION_ERR;
            }
            catch
            {
                return ECErrorDefine.ESDB2_GENERALEXCLUSION_ERR;
            }
            return ECErrorDefine.ESDB2_SUCCESS;
        }

        private static string GetFullPath(string szFolder, string szFileName)
        {
            return Path.GetFullPath(Path.Combine(szFolder, szFileName));
        }

        private void Release(string szPath, bool bDelete)
        {
            FileStream fs = m_dicDupFile[szPath];
            m_dicDupFile.Remove(szPath);
            if (bDelete)
            {
                // Delete while still holding it, so no one locks the old file in between
                try
                {
                    File.Delete(szPath);
                }
                catch
                {
                }
            }
            try
            {
                fs.Close();
            }
            catch
            {
            }
        }
    }
}
