// Stand-in: the kernel's remote I/O interface: three COM ports of 16 stations each. No station is
// attached: every station reads as installed with nothing (ID 0, no module), its module states read 0 and
// its debug counters are those the kernel last reported. The setting written to a station is
// kept in memory and read back; saving checks that no R register is given to two module areas. With no
// module installed there is no firmware to update: UpdateFirmware refuses and no update is in progress.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static class CallenoRemoteInterfaceStruct
    {
        public struct TComPortConfig
        {
            public bool bEnabled;
            public int ProtocolType;
            public int BaudrateType;
            public int ControlMode;
            public int nScanTime;
            public int nTimeout;
        }

        public struct TComPortDbState
        {
            public bool bRunning;
            public int nRealScanTime;
        }

        public struct TModuleInfo
        {
            public int nSlotID;
            public int nModuleID;
            public int nHardwareID;
            public int nDeviceMode;
            public int nSerialNo;
            public string szDeviceType;
            public string szFirmwareVer;
            public short nRValue_Read;
            public short nRValue_Write;
            public int nRValue_ReadSize;
            public int nRValue_WriteSize;
        }

        public struct TStationInfo
        {
            public int nID;
            public int nModuleCount;
            public TModuleInfo[] moduleInfoArray;
        }

        public struct TStationState
        {
            public byte[] moduleStatusArray;
        }

        public struct TStationDbState
        {
            public bool bErrorFlag;
            public bool bTimeoutFlag;
            public bool bCRCErrorFlag;
            public bool bByteErrorFlag;
            public int nErrorCode;
            public int ErrorCount;
            public int TimeoutCount;
            public int CRCErrorCount;
            public int ByteErrorCount;
        }
    }

    public static class CallenoRemoteInterfaceEnum
    {
        /// <summary>The sub-event of Cnc.OnSriEventHappen.</summary>
        public enum ESubEventID
        {
            HSRISUB_READ_COM_PORT_CONFIG = 1,
            HSRISUB_READ_STATION_INFO,
            HSRISUB_READ_MODULE_INFO,
            EID_SRIDownloadComplete,
            EID_SRIDownloadFailed,
            EID_SRIDownloadSetProgress,
            EID_SRIModuleChange
        }
    }

    public static partial class CallenoRemoteInterfaceAPI
    {
        private const int COM_PORTS = 3;
        private const int STATIONS = 16;
        private const int MODULES = 16;

        private static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TStationInfo> m_Settings = new Dictionary<int, CallenoRemoteInterfaceStruct.TStationInfo>();

        public static int ReadSupportComPortNum()
        {
            return COM_PORTS;
        }

        /// <summary>The station's setting (as last written) and what is installed there (nothing).</summary>
        public static bool ReadStationInfo(int nComNo, int nStationNo, ref CallenoRemoteInterfaceStruct.TStationInfo paramData, ref CallenoRemoteInterfaceStruct.TStationInfo installData)
        {
            if (!IsValid(nComNo, nStationNo)) return false;
            CallenoRemoteInterfaceStruct.TStationInfo setting;
            lock (m_Settings)
            {
                if (!m_Settings.TryGetValue(Key(nComNo, nStationNo), out setting)) setting = Empty();
                paramData = Copy(setting);
            }
            installData = Empty();
            return true;
        }

        public static bool WriteStationInfo(int nComNo, int nStationNo, CallenoRemoteInterfaceStruct.TStationInfo paramData)
        {
            if (!IsValid(nComNo, nStationNo)) return false;
            lock (m_Settings) { m_Settings[Key(nComNo, nStationNo)] = Copy(paramData); }
            return true;
        }

        /// <summary>Saves the stations' settings; refused with the R register given twice in nErrorCode.</summary>
        public static bool SaveStationInfo(ref int nErrorCode)
        {
            Dictionary<int, bool> used = new Dictionary<int, bool>();
            lock (m_Settings)
            {
                foreach (CallenoRemoteInterfaceStruct.TStationInfo station in m_Settings.Values)
                {
                    if (station.nID <= 0 || station.moduleInfoArray == null) continue;
                    for (int i = 0; i < station.nModuleCount && i < station.moduleInfoArray.Length; i++)
                    {
                        CallenoRemoteInterfaceStruct.TModuleInfo module = station.moduleInfoArray[i];
                        if (!Claim(used, module.nRValue_Read, module.nRValue_ReadSize, ref nErrorCode)) return false;
                        if (!Claim(used, module.nRValue_Write, module.nRValue_WriteSize, ref nErrorCode)) return false;
                    }
                }
            }
            return true;
        }

        public static bool ReadStationState(int nComNo, int nStationNo, ref CallenoRemoteInterfaceStruct.TStationState stateData)
        {
            if (!IsValid(nComNo, nStationNo)) return false;
            stateData.moduleStatusArray = new byte[MODULES];
            return true;
        }

        /// <summary>Asks the stations for their modules; none is attached, so none answers.</summary>
        public static void QueryModuleInfo()
        {
        }

        /// <summary>Sends szFileName to the selected modules; there is no module installed to take it.</summary>
        public static bool UpdateFirmware(int nComNo, int nStationNo, bool[] bModuleSelected, string szFileName)
        {
            return false;
        }

        /// <summary>The progress of a firmware update; false while none is in progress.</summary>
        public static bool GetUpdateProgress(ref int nPercent, ref int nState)
        {
            return false;
        }

        private static bool Claim(Dictionary<int, bool> used, int nStart, int nSize, ref int nErrorCode)
        {
            for (int r = nStart; r < nStart + nSize; r++)
            {
                if (used.ContainsKey(r))
                {
                    nErrorCode = r;
                    return false;
                }
                used[r] = true;
            }
            return true;
        }

        private static bool IsValid(int nComNo, int nStationNo)
        {
            return nComNo >= 1 && nComNo <= COM_PORTS && nStationNo >= 1 && nStationNo <= STATIONS;
        }

        private static int Key(int nComNo, int nStationNo)
        {
            return nComNo * 100 + nStationNo;
        }

        private static CallenoRemoteInterfaceStruct.TStationInfo Empty()
        {
            CallenoRemoteInterfaceStruct.TStationInfo info = new CallenoRemoteInterfaceStruct.TStationInfo();
            info.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[MODULES];
            for (int i = 0; i < MODULES; i++)
            {
                info.moduleInfoArray[i].szDeviceType = "";
                info.moduleInfoArray[i].szFirmwareVer = "";
            }
            return info;
        }

        private static CallenoRemoteInterfaceStruct.TStationInfo Copy(CallenoRemoteInterfaceStruct.TStationInfo info)
        {
            CallenoRemoteInterfaceStruct.TStationInfo copy = info;
            copy.moduleInfoArray = Empty().moduleInfoArray;
            if (info.moduleInfoArray != null)
                for (int i = 0; i < MODULES && i < info.moduleInfoArray.Length; i++) copy.moduleInfoArray[i] = info.moduleInfoArray[i];
            return copy;
        }
    }

    public static partial class CallenoRemoteInterfaceAPI
    {
        internal static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TComPortDbState> m_ComPortStates = new Dictionary<int, CallenoRemoteInterfaceStruct.TComPortDbState>();
        internal static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TStationDbState> m_StationStates = new Dictionary<int, CallenoRemoteInterfaceStruct.TStationDbState>();

        /// <summary>Port nComNo's debug state as last reported (idle before); false for no such port.</summary>
        public static bool ReadComPortDbState(int nComNo, ref CallenoRemoteInterfaceStruct.TComPortDbState state)
        {
            if (nComNo < 1 || nComNo > ReadSupportComPortNum()) return false;
            lock (m_ComPortStates) { m_ComPortStates.TryGetValue(nComNo, out state); }
            return true;
        }

        /// <summary>A station's debug counters as last reported (all 0 before); false for no such station.</summary>
        public static bool ReadStationDbState(int nComNo, int nStationNo, ref CallenoRemoteInterfaceStruct.TStationDbState stateData)
        {
            if (!IsValid(nComNo, nStationNo)) return false;
            lock (m_StationStates) { m_StationStates.TryGetValue(nComNo * 100 + nStationNo, out stateData); }
            return true;
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            public static void SriComPortState(int nComNo, CallenoRemoteInterfaceStruct.TComPortDbState state)
            {
                lock (CallenoRemoteInterfaceAPI.m_ComPortStates) { CallenoRemoteInterfaceAPI.m_ComPortStates[nComNo] = state; }
            }

            public static void SriStationState(int nComNo, int nStationNo, CallenoRemoteInterfaceStruct.TStationDbState state)
            {
                lock (CallenoRemoteInterfaceAPI.m_StationStates) { CallenoRemoteInterfaceAPI.m_StationStates[nComNo * 100 + nStationNo] = state; }
            }
        }
    }
}
