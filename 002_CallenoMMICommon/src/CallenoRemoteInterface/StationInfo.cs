/*
 * Keeps two copies of one station's data, the editable parameter settings and the installed
 * status, for the station picked by a com number and a station number. It fills both through
 * CallenoRemoteInterfaceAPI.ReadStationInfo and compares them to derive the ID, the enabled flag
 * and a Normal, Warning or Disabled state. Settings can be copied from the installed status, given
 * per-module R values and written back with WriteToMemory. Only m_ParamSetting is ever edited or
 * written, and m_InstallStatus is only read. Each module array has 16 slots, and the public module
 * numbers run from 1 to 16.
 */
using Calleno.OpenCNC;
using static Calleno.OpenCNC.CallenoRemoteInterfaceStruct;

namespace Calleno.MMICommon.CallenoRemoteInterface
{
    class StationInfo
    {
        const int MAX_MODULE_NUM = 16;

        /// <summary>
        /// True when either copy has a positive ID, so a station that is only configured, or only
        /// installed, still counts as enabled.
        /// </summary>
        public bool bEnabled => (m_ParamSetting.nID > 0) || (m_InstallStatus.nID > 0);
        public int ID
        {
            get
            {
                // Prefers the installed ID when the two differ and it is positive: setting 3 and
                // install 0 give 3, setting 0 and install 5 give 5, setting 3 and install 5 give
                // 5.
                if (m_InstallStatus.nID == m_ParamSetting.nID)
                    return m_ParamSetting.nID;
                if (m_InstallStatus.nID <= 0)
                    return m_ParamSetting.nID;
                return m_InstallStatus.nID;
            }
        }
        public EStationSetting SettingState
        {
            get
            {
                // Different IDs decide the state without looking at modules: setting 0 with
                // install 4 is Disabled, and setting 2 with install 4 is Warning.
                if (m_ParamSetting.nID != m_InstallStatus.nID)
                {
                    if (m_ParamSetting.nID == 0)
                        return EStationSetting.Disabled;
                    return EStationSetting.Warning;
                }
                // Reached only when the IDs match, including both being 0. Any difference in slot,
                // module, hardware, serial, device type or firmware in any of the 16 slots gives
                // Warning. The string fields use C# value equality, and device mode and the R
                // values are not compared.
                for (int nModuleNo = 1; nModuleNo <= MAX_MODULE_NUM; nModuleNo++)
                {
                    TModuleInfo setting = m_ParamSetting.moduleInfoArray[nModuleNo - 1];
                    TModuleInfo install = m_InstallStatus.moduleInfoArray[nModuleNo - 1];
                    if (setting.nSlotID != install.nSlotID
                        || setting.nModuleID != install.nModuleID
                        || setting.nHardwareID != install.nHardwareID
                        || setting.nSerialNo != install.nSerialNo
                        || setting.szDeviceType != install.szDeviceType
                        || setting.szFirmwareVer != install.szFirmwareVer)
                        return EStationSetting.Warning;
                }
                return EStationSetting.Normal;
            }
        }

        public StationInfo(int nComNo, int nStnNo)
        {
            m_nComNo = nComNo;
            m_nStnNo = nStnNo;

            // The module arrays and their empty strings are created before ReadInfo, so every slot
            // exists and no string is null, even where the read leaves a slot unchanged.
            m_ParamSetting = new TStationInfo();
            m_ParamSetting.moduleInfoArray = new TModuleInfo[MAX_MODULE_NUM];
            m_InstallStatus = new TStationInfo();
            m_InstallStatus.moduleInfoArray = new TModuleInfo[MAX_MODULE_NUM];
            for (int i = 0; i < MAX_MODULE_NUM; i++)
            {
                m_ParamSetting.moduleInfoArray[i] = new TModuleInfo();
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = "";
                m_ParamSetting.moduleInfoArray[i].szDeviceType = "";
                m_InstallStatus.moduleInfoArray[i] = new TModuleInfo();
                m_InstallStatus.moduleInfoArray[i].szFirmwareVer = "";
                m_InstallStatus.moduleInfoArray[i].szDeviceType = "";
            }
            m_ModuleState = new TStationState();
            m_ModuleState.moduleStatusArray = new byte[MAX_MODULE_NUM];
            m_DebugState = new TStationDbState();

            ReadInfo();

            // IDs and module counts read back outside 0..16 are forced to 0, which the ID and
            // state rules then treat as not configured or not installed.
            if ((m_InstallStatus.nID < 0) || (m_InstallStatus.nID > MAX_MODULE_NUM))
                m_InstallStatus.nID = 0;
            if ((m_InstallStatus.nModuleCount < 0) || (m_InstallStatus.nModuleCount > MAX_MODULE_NUM))
                m_InstallStatus.nModuleCount = 0;
            if ((m_ParamSetting.nID < 0) || (m_ParamSetting.nID > MAX_MODULE_NUM))
                m_ParamSetting.nID = 0;
            if ((m_ParamSetting.nModuleCount < 0) || (m_ParamSetting.nModuleCount > MAX_MODULE_NUM))
                m_ParamSetting.nModuleCount = 0;
        }

        public void ReadInfo()
        {
            // Both records are passed by ref and are filled together in one call.
            CallenoRemoteInterfaceAPI.ReadStationInfo(m_nComNo, m_nStnNo, ref m_ParamSetting, ref m_InstallStatus);
        }
        public bool ReadDbState()
        {
            // Reports failure while the interface is not initialised. A station whose setting ID
            // is 0 or less reports success without any read.
            if (!SRI.bInitSuccess) return false;
            if (m_ParamSetting.nID <= 0) return true;
            return CallenoRemoteInterfaceAPI.ReadStationDbState(m_nComNo, m_nStnNo, ref m_DebugState);
        }
        public bool ReadModuleState()
        {
            if (!SRI.bInitSuccess) return false;
            if (m_ParamSetting.nID <= 0) return true;
            return CallenoRemoteInterfaceAPI.ReadStationState(m_nComNo, m_nStnNo, ref m_ModuleState);
        }
        public void Reset()
        {
            // Clears the settings to an unconfigured state, keeping nSlotID, which SettingState
            // still compares.
            m_ParamSetting.nID = 0;
            m_ParamSetting.nModuleCount = 0;
            for (int i = 0; i < MAX_MODULE_NUM; i++)
            {
                m_ParamSetting.moduleInfoArray[i].nModuleID = 0;
                m_ParamSetting.moduleInfoArray[i].nHardwareID = 0;
                m_ParamSetting.moduleInfoArray[i].nDeviceMode = 0;
                m_ParamSetting.moduleInfoArray[i].nSerialNo = 0;
                m_ParamSetting.moduleInfoArray[i].szDeviceType = "";
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = "";
                m_ParamSetting.moduleInfoArray[i].nRValue_Read = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_Write = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize = 0;
            }
        }
        public void SyncSettingWithInstall()
        {
            // Copies the installed identity and the R value sizes into the settings but keeps the
            // R values already chosen. An R value is reset to 0 only when its new size is 0, so
            // that slot cannot keep a value it no longer has room for.
            m_ParamSetting.nID = m_InstallStatus.nID;
            m_ParamSetting.nModuleCount = m_InstallStatus.nModuleCount;
            for (int i = 0; i < MAX_MODULE_NUM; i++)
            {
                m_ParamSetting.moduleInfoArray[i].nSlotID = m_InstallStatus.moduleInfoArray[i].nSlotID;
                m_ParamSetting.moduleInfoArray[i].nModuleID = m_InstallStatus.moduleInfoArray[i].nModuleID;
                m_ParamSetting.moduleInfoArray[i].nHardwareID = m_InstallStatus.moduleInfoArray[i].nHardwareID;
                m_ParamSetting.moduleInfoArray[i].nDeviceMode = m_InstallStatus.moduleInfoArray[i].nDeviceMode;
                m_ParamSetting.moduleInfoArray[i].nSerialNo = m_InstallStatus.moduleInfoArray[i].nSerialNo;
                m_ParamSetting.moduleInfoArray[i].szDeviceType = m_InstallStatus.moduleInfoArray[i].szDeviceType;
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = m_InstallStatus.moduleInfoArray[i].szFirmwareVer;
                m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize = m_InstallStatus.moduleInfoArray[i].nRValue_ReadSize;
                m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize = m_InstallStatus.moduleInfoArray[i].nRValue_WriteSize;
                if (m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize == 0)
                    m_ParamSetting.moduleInfoArray[i].nRValue_Read = 0;
                if (m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize == 0)
                    m_ParamSetting.moduleInfoArray[i].nRValue_Write = 0;
            }

        }
        public bool WriteToMemory()
        {
            // write to station
            return CallenoRemoteInterfaceAPI.WriteStationInfo(m_nComNo, m_nStnNo, m_ParamSetting);
        }

        public TStationInfo GetParamSettingData() { return m_ParamSetting; }
        public TStationInfo GetInstallStatusData() { return m_InstallStatus; }
        public TStationDbState GetDebugStateData() { return m_DebugState; }

        /// <summary>
        /// nModuleNo is 1-based, so a value outside 1..16 throws IndexOutOfRangeException. The call
        /// returns false and changes nothing when the slot has no read size. The cast to short
        /// wraps large values, so 70000 is stored as 4464.
        /// </summary>
        public bool SetModuleReadRValue(int nModuleNo, int nRValue)
        {
            if (m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_ReadSize <= 0) return false;
            m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_Read = (short)nRValue;
            return true;
        }
        public bool SetModuleWriteRValue(int nModuleNo, int nRValue)
        {
            if (m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_WriteSize <= 0) return false;
            m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_Write = (short)nRValue;
            return true;
        }
        public bool UpdateFirmware(bool[] bModuleSelected, string szFileName)
        {
            // Clears, in the caller's own array, the selection of every slot whose installed slot
            // ID is 0. The array must hold at least 16 entries.
            for (int i = 0; i < MAX_MODULE_NUM; i++)
            {
                if (m_InstallStatus.moduleInfoArray[i].nSlotID == 0)
                    bModuleSelected[i] = false;
            }
            return CallenoRemoteInterfaceAPI.UpdateFirmware(m_nComNo, m_nStnNo, bModuleSelected, szFileName);
        }

        /// <summary>
        /// Settings that are edited and written to the station.
        /// </summary>
        TStationInfo m_ParamSetting;
        /// <summary>
        /// Installed status, filled only by ReadInfo.
        /// </summary>
        TStationInfo m_InstallStatus;
        TStationState m_ModuleState;
        TStationDbState m_DebugState;
        int m_nComNo;
        int m_nStnNo;

    }
}
