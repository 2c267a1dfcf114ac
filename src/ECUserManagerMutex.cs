/*
 * Tracks only an open flag: construction sets it true, Dispose sets it false and suppresses
 * finalization, and CheckFileOpen reports the current value.
 */
using System;

namespace NorviLia
{
    public class ECUserManagerMutex : IDisposable
    {
        bool m_bFileOpen;

        public ECUserManagerMutex()
        {
            m_bFileOpen = true;
        }
        public void Dispose()
        {
            m_bFileOpen = false;
            GC.SuppressFinalize(this);
        }
        public bool CheckFileOpen()
        {
            return m_bFileOpen;
        }
    }
}
