/*
 * Gives each test a unique folder under the system temp path, named with a new GUID, and deletes
 * it with all its contents on Dispose, ignoring any failure to delete.
 */
using System;
using System.IO;

namespace NorviLia.Tests
{
    // A fresh folder for one test, removed afterwards.
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path;

        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nvl-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Sub(string szName)
        {
            return System.IO.Path.Combine(Path, szName);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
