// Stand-in: the kernel's operation log, kept in memory in the order posted; OPLogReader reads it
// newest first, page by page.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public enum KeyTypeDef
        {
            MMI_KEY = 0x1003
        }

        public struct TOPLog
        {
            public ushort ID;
            public ushort Data;

            public TOPLog(ushort nID, ushort nData)
            {
                ID = nID;
                Data = nData;
            }
        }

        private static readonly List<TOPLog> m_OPLog = new List<TOPLog>();

        public static bool OPLogPost(ushort nID, ushort nData)
        {
            return OPLogPost(new TOPLog(nID, nData));
        }

        public static bool OPLogPost(TOPLog log)
        {
            lock (m_OPLog) { m_OPLog.Add(log); }
            return true;
        }

        /// <summary>Writes the log out; kept in memory, it is always written.</summary>
        public static bool OPLogFlush()
        {
            return true;
        }

        public partial class OPLogReader
        {
            private int m_nReadCount;

            public int ReadCount
            {
                get { return m_nReadCount; }
            }

            public int EstimateTotalCount
            {
                get { lock (m_OPLog) { return m_OPLog.Count; } }
            }

            /// <summary>The next nCount entries, older than those read before; null once all are read.</summary>
            public TOPLog[] ReadNext(int nCount)
            {
                lock (m_OPLog)
                {
                    List<TOPLog> logs = new List<TOPLog>();
                    for (int i = m_OPLog.Count - 1 - m_nReadCount; i >= 0 && logs.Count < nCount; i--) logs.Add(m_OPLog[i]);
                    m_nReadCount += logs.Count;
                    return logs.Count == 0 ? null : logs.ToArray();
                }
            }

            public void Restart()
            {
                m_nReadCount = 0;
            }
        }
    }

    public static partial class Cnc
    {
        public partial class OPLogReader
        {
            public TOPLog[] ReadNext(uint nCount)
            {
                return ReadNext((int)nCount);
            }
        }
    }
}
