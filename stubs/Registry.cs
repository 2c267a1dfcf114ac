// Stand-in for the Windows registry (Microsoft.Win32.Registry / Microsoft.Win32.RegistryKey).
// On this platform the framework's Registry.LocalMachine and Registry.CurrentUser are null. These
// source types shadow the framework's (warning CS0436) and read the store file registry.txt that
// ships in stubs/ and is copied next to the assembly. Only LocalMachine, CurrentUser, OpenSubKey,
// GetValue and Close are here, read-only.
//
// Store format (modelled on a .reg export): "[HKEY_LOCAL_MACHINE\Key\Path]" starts a key, and
// "Name"=dword:0000002a or "Name"=relpath:"folder" give its values. A relpath value is a string
// resolved against the folder that holds the store file. Lines starting with ';' are comments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey("HKEY_LOCAL_MACHINE");
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER");
    }

    public sealed class RegistryKey
    {
        private const string STORE_FILENAME = "registry.txt";

        private static readonly Dictionary<string, Dictionary<string, object>> s_dicStore = LoadStore();

        private readonly string m_szName;

        internal RegistryKey(string szName)
        {
            m_szName = szName;
        }

        public RegistryKey OpenSubKey(string name)
        {
            string szFull = m_szName + "\\" + name;
            return s_dicStore.ContainsKey(szFull) ? new RegistryKey(szFull) : null;
        }

        public object GetValue(string name)
        {
            return GetValue(name, null);
        }

        public object GetValue(string name, object defaultValue)
        {
            Dictionary<string, object> dicValues;
            object oValue;
            if (s_dicStore.TryGetValue(m_szName, out dicValues) && dicValues.TryGetValue(name, out oValue))
            {
                return oValue;
            }
            return defaultValue;
        }

        public void Close()
        {
        }

        private static Dictionary<string, Dictionary<string, object>> LoadStore()
        {
            Dictionary<string, Dictionary<string, object>> dicStore =
                new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
            string szDir = Path.GetDirectoryName(typeof(RegistryKey).Assembly.Location);
            string szStore = Path.Combine(szDir, STORE_FILENAME);
            if (!File.Exists(szStore))
            {
                return dicStore;
            }
            Dictionary<string, object> dicValues = null;
            foreach (string szRaw in File.ReadAllLines(szStore))
            {
                string szLine = szRaw.Trim();
                if (0 == szLine.Length || szLine.StartsWith(";"))
                {
                    continue;
                }
                if (szLine.StartsWith("[") && szLine.EndsWith("]"))
                {
                    string szKey = szLine.Substring(1, szLine.Length - 2).Trim('\\');
                    if (!dicStore.TryGetValue(szKey, out dicValues))
                    {
                        dicValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        dicStore.Add(szKey, dicValues);
                    }
                    continue;
                }
                int iEq = szLine.IndexOf("\"=", StringComparison.Ordinal);
                if (null == dicValues || !szLine.StartsWith("\"") || iEq < 1)
                {
                    continue;
                }
                string szName = szLine.Substring(1, iEq - 1);
                string szData = szLine.Substring(iEq + 2);
                if (szData.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                {
                    dicValues[szName] = unchecked((int)uint.Parse(szData.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                }
                else if (szData.StartsWith("relpath:", StringComparison.OrdinalIgnoreCase))
                {
                    dicValues[szName] = Path.GetFullPath(Path.Combine(szDir, szData.Substring(8).Trim('"')));
                }
            }
            return dicStore;
        }
    }
}
