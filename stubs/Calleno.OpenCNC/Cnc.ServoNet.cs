// Stand-in: the kernel's servo network. No drive is connected: the objects written to a node are kept
// in memory and read back; an object never written is not answered (0 values read). A save (0x27EE) or
// reset (0x27F1) command word (sub-index 4) is carried out at once, the memory being the drive's only
// store, and reads back 0, as a drive's does once it has finished.
using System.Collections.Generic;
using System.IO;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static partial class ServoNet
        {
            private static readonly Dictionary<string, int> m_Objects = new Dictionary<string, int>();
            private static readonly Dictionary<int, int> m_WatchMode = new Dictionary<int, int>();

            public static int ReadData(int nNodeID, int nIndex, int nSubIndex, ref int nValue)
            {
                lock (m_Objects)
                {
                    int value;
                    if (!m_Objects.TryGetValue(Key(nNodeID, nIndex, nSubIndex), out value)) return 0;
                    nValue = value;
                    return 1;
                }
            }

            public static int WriteData(int nNodeID, int nIndex, int nSubIndex, int nValue)
            {
                if ((nIndex == 0x27EE || nIndex == 0x27F1) && nSubIndex == 4)
                    nValue = 0;
                lock (m_Objects) { m_Objects[Key(nNodeID, nIndex, nSubIndex)] = nValue; }
                return 1;
            }

            /// <summary>The drive's information (Cnc.Simulate.DriveInfo); "" where the drive gave none.</summary>
            public static string GetDeviceInfo(int nAxisID, int nFunctionCode)
            {
                return DeviceInfo(nAxisID, nFunctionCode);
            }

            public static bool AxisTuningSetWatchMode(int nAxisID, int isWatchMode)
            {
                lock (m_WatchMode) { m_WatchMode[nAxisID] = isWatchMode; }
                return true;
            }

            private static string Key(int nNodeID, int nIndex, int nSubIndex)
            {
                return nNodeID + ":" + nIndex + ":" + nSubIndex;
            }
        }

        public static class SerialServoInfo
        {
            private static int m_nConnected;

            /// <summary>Counts the drives again; none is connected.</summary>
            public static void Refresh()
            {
                m_nConnected = 0;
            }

            /// <summary>Writes the drives' configuration, one line a drive, to SerialServoInfo.txt in szDir.</summary>
            public static void CreateConfigTxtFile(string szDir)
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(szDir, "SerialServoInfo.txt")))
                {
                    writer.WriteLine("NumOfConnectServo=" + m_nConnected);
                }
            }
        }
    }

    public static partial class Cnc
    {
        private static readonly Dictionary<int, int> m_AxisLoad = new Dictionary<int, int>();

        /// <summary>The load of an axis as its drive reports it (percent, signed); 0 until it reports one.</summary>
        public static int GetAxisLoad(int nAxisID)
        {
            lock (m_AxisLoad) { int n; m_AxisLoad.TryGetValue(nAxisID, out n); return n; }
        }

        public static partial class Simulate
        {
            public static void AxisLoad(int nAxisID, int nLoad)
            {
                lock (m_AxisLoad) { m_AxisLoad[nAxisID] = nLoad; }
            }
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>The information a drive gives (model, software, serial number ...) for a function code.</summary>
            public static void DriveInfo(int nAxisID, int nFunctionCode, string szInfo)
            {
                lock (ServoNet.m_DeviceInfo) { ServoNet.m_DeviceInfo[nAxisID + ":" + nFunctionCode] = szInfo; }
            }
        }

        public static partial class ServoNet
        {
            internal static readonly Dictionary<string, string> m_DeviceInfo = new Dictionary<string, string>();

            private static string DeviceInfo(int nAxisID, int nFunctionCode)
            {
                string szInfo;
                lock (m_DeviceInfo) { return m_DeviceInfo.TryGetValue(nAxisID + ":" + nFunctionCode, out szInfo) ? szInfo : ""; }
            }
        }
    }
}
