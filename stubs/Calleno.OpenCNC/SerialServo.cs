// Stand-in: the kernel's serial servo parameters (CiA402 axes). The channels report the drive types that
// Cnc.Simulate.DriveConnected put on the network (none at first), the axes' parameters are ready at once,
// and a parameter written to an axis is kept in memory and read back (status 1); one never written is not
// answered (status 0, value untouched). An axis's parameter dump describes the parameters it holds: on a
// MECHATROLINK-III drive (types 31..37) numbered in hex and each defined a common one, which its tuning
// screen lists; on other drives plain (NORMAL).
// Status values are those of SerialServoEnum.EParamStatus, which the library declares: int here.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static class SerialServoStruct
    {
        /// <summary>A bit field of a parameter that holds several (nCount above 1).</summary>
        public struct TSerialSubParam
        {
            public int nStart;
            public int nEnd;
            public int nMin;
            public int nMax;
        }

        public struct TSerialParamSchema
        {
            public int nSize;
            public int nCount;
            public int nCommon;
            public int nHex;
            public int nSigned;
            public int nPermission;
            public int nMin;
            public int nMax;
            public TSerialSubParam[] SubParam;
        }

        public struct TSerialParamSpec
        {
            public int nNo;
            public TSerialParamSchema ParamSchema;
        }
    }

    public static partial class SerialServo
    {
        private const int STATUS_FAIL = 0;
        private const int STATUS_READ = 1;
        /// <summary>AxisParamGetCapacity: the drive's parameters were never loaded.</summary>
        private const int CAPACITY_NOT_LOADED = 255;
        /// <summary>SerialServoEnum.EVendorID's MECHATROLINK-III drives (YASKAWA_M3_SIGMA5 .. CALLENO_M3_3rd_PARTY).</summary>
        private const int TYPE_M3_FIRST = 31;
        private const int TYPE_M3_LAST = 37;
        /// <summary>SerialServoEnum.EParamDef.COMMON (0 is NORMAL, listed by no tuning screen).</summary>
        private const int PARAM_COMMON = 1;

        private static readonly Dictionary<int, SortedDictionary<int, int>> m_Params = new Dictionary<int, SortedDictionary<int, int>>();

        /// <summary>Whether the kernel has read the axes' parameters; with no drive there is nothing to read.</summary>
        public static bool isAxesParamReady
        {
            get { return true; }
        }

        /// <summary>The drive type of each channel, from channel 0 on.</summary>
        public static int[] AxisParamGetTypeOfChArray()
        {
            lock (m_ChannelTypes) { return m_ChannelTypes.ToArray(); }
        }

        public static int AxisParamGetCapacity(int nAxisID)
        {
            return CAPACITY_NOT_LOADED;
        }

        /// <summary>
        /// Adds the spec of each parameter held for the axis, in number order (decimal, 4-byte, writable); a
        /// MECHATROLINK-III drive numbers its parameters in hex and defines each as a common one.
        /// </summary>
        public static void AxisParamDump(int nAxisID, int nCapacity, ref List<SerialServoStruct.TSerialParamSpec> specs, ref int nHexFormat)
        {
            int[] types = AxisParamGetTypeOfChArray();
            bool m3 = nAxisID < types.Length && types[nAxisID] >= TYPE_M3_FIRST && types[nAxisID] <= TYPE_M3_LAST;
            nHexFormat = m3 ? 1 : 0;
            lock (m_Params)
            {
                SortedDictionary<int, int> values;
                if (!m_Params.TryGetValue(nAxisID, out values)) return;
                foreach (int no in values.Keys)
                {
                    SerialServoStruct.TSerialParamSpec spec = new SerialServoStruct.TSerialParamSpec();
                    spec.nNo = no;
                    spec.ParamSchema.nSize = 4;
                    spec.ParamSchema.nCount = 1;
                    spec.ParamSchema.nCommon = m3 ? PARAM_COMMON : 0;
                    spec.ParamSchema.nSigned = 1;
                    spec.ParamSchema.nPermission = 1;
                    spec.ParamSchema.nMin = int.MinValue;
                    spec.ParamSchema.nMax = int.MaxValue;
                    specs.Add(spec);
                }
            }
        }

        /// <summary>SerialServoEnum.EParamStatus as int: 1 with the value held, 0 for one never written.</summary>
        public static int AxisParamGetValue(int nAxisID, int nParamNo, ref int nValue)
        {
            lock (m_Params)
            {
                SortedDictionary<int, int> values;
                int value;
                if (!m_Params.TryGetValue(nAxisID, out values) || !values.TryGetValue(nParamNo, out value)) return STATUS_FAIL;
                nValue = value;
                return STATUS_READ;
            }
        }

        public static void AxisParamPutValue(int nAxisID, int nParamNo, int nValue)
        {
            lock (m_Params)
            {
                SortedDictionary<int, int> values;
                if (!m_Params.TryGetValue(nAxisID, out values))
                {
                    values = new SortedDictionary<int, int>();
                    m_Params[nAxisID] = values;
                }
                values[nParamNo] = nValue;
            }
        }

        public static int AxisParamGetStatus(int nAxisID, int nParamNo)
        {
            int nValue = 0;
            return AxisParamGetValue(nAxisID, nParamNo, ref nValue);
        }

        /// <summary>Reads the parameter again from the drive; with none connected the held value stays.</summary>
        public static void AxisParamReloadValue(int nAxisID, int nParamNo)
        {
        }
    }

    public static partial class SerialServo
    {
        private static readonly List<int> m_ChannelTypes = new List<int>();

        internal static void Connect(int nAxisID, int nType)
        {
            lock (m_ChannelTypes)
            {
                while (m_ChannelTypes.Count <= nAxisID)
                    m_ChannelTypes.Add(0);
                m_ChannelTypes[nAxisID] = nType;
                while (m_ChannelTypes.Count > 0 && m_ChannelTypes[m_ChannelTypes.Count - 1] == 0)
                    m_ChannelTypes.RemoveAt(m_ChannelTypes.Count - 1);
            }
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>A drive of type nType (SerialServoEnum.EVendorID) answers on channel nAxisID (from
            /// 0); type 0 takes it off the network.</summary>
            public static void DriveConnected(int nAxisID, int nType)
            {
                SerialServo.Connect(nAxisID, nType);
            }
        }
    }
}
