/*
 * Keeps a process-wide cache of serial remote-interface settings for up to three COM ports and
 * sixteen stations per port. It exposes that cache through static accessors that take 1-based
 * numbers. The static constructor asks the API how many ports are supported and builds a
 * ComPortInfo per port and a StationInfo per port and station. Only when all of that succeeds does
 * it set the init flag and subscribe to the Cnc SRI event. Every accessor except GetUpdateProgress
 * checks that flag and the port and station numbers, then indexes the arrays with number minus
 * one. Callers refresh state through RefreshComPortState or RefreshStationState before reading it
 * back, while the event handler reloads port configuration and station info when the controller
 * raises the matching sub-event.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.IO;

using resMap = Calleno.OpenCNC.ResMap;
using ActionEventArgs = Calleno.OpenCNC.Forms.ActionEventArgs;
using ocCnc = Calleno.OpenCNC.Cnc;
using ocSriEnum = Calleno.OpenCNC.CallenoRemoteInterfaceEnum;
using ocSriStr = Calleno.OpenCNC.CallenoRemoteInterfaceStruct;
using ocSai = Calleno.OpenCNC.CallenoRemoteInterfaceAPI;

namespace Calleno.MMICommon.CallenoRemoteInterface
{
    public class SRI
    {
        #region Public Constant...
        /// <summary>
        /// Port numbers passed to the accessors are 1-based, so each constant is the array index
        /// plus one.
        /// </summary>
        public const int COM1 = 1;
        public const int COM2 = 2;
        public const int COM3 = 3;
        #endregion Public Constant...

        #region Private Member...
        /// <summary>
        /// Stays false if any port fails to initialise; every accessor that checks it then returns
        /// its failure value (false, -1, an empty string, or does nothing).
        /// </summary>
        private static bool m_bInitSuccess      = false;
        private static string m_szErrMsg        = "";
        /// <summary>
        /// Port count reported by the API; it bounds valid port numbers to 1..this value and every
        /// loop over ports.
        /// </summary>
        private static int m_nMaxSupportComNum  = 0;        
        /// <summary>
        /// Indexed by port number minus one; entries past m_nMaxSupportComNum are never created.
        /// </summary>
        private static ComPortInfo[] m_ComPortInfos;
        /// <summary>
        /// Indexed [port - 1, station - 1], with 16 stations per port.
        /// </summary>
        private static StationInfo[,] m_StationInfos;
        #endregion Private Member...

        #region Constructor...
        /// <summary>
        /// Runs once before the first use of any SRI member, so a failure here surfaces only
        /// through bInitSuccess and ErrorMessage.
        /// </summary>
        static SRI()
        {            
            //Init COM Port...
            m_bInitSuccess = false;
            m_szErrMsg = "";
            m_nMaxSupportComNum = 0;            
            m_ComPortInfos = new ComPortInfo[3];
            m_StationInfos = new StationInfo[3 , 16];

            string szErrMsg = "";
            m_nMaxSupportComNum = ocSai.ReadSupportComPortNum();
            for (int i = 0; i < m_nMaxSupportComNum; i++)
            {                
                // Each ComPortInfo gets its 1-based port number; a non-empty error string from its
                // constructor aborts initialisation at that port.
                m_ComPortInfos[i] = new ComPortInfo( i+1 , ref szErrMsg );

                if ( szErrMsg.Length > 0 )
                {
                    // Returning here leaves the init flag false, the station entries uncreated and
                    // the event unsubscribed, so later calls all take their failure path.
                    m_szErrMsg = resMap.Lookup("SRIParameter::ComPort::InitError") + "\n(" + szErrMsg + ")";
                    return;
                }
            }
            
            //Init Station...
            for ( int i=0; i<(int)m_nMaxSupportComNum; i++ )
            {
                for( int j=0; j<16; j++ )
                {
                    // Station objects get 1-based numbers, e.g. entry [0,0] is built for port 1,
                    // station 1.
                    m_StationInfos[i,j] = new StationInfo((int)i+1,j+1);                    
                }
            }                        

            m_bInitSuccess = true;
            // Subscribing only after every entry exists means the handler, which loops over all
            // supported ports and stations, never meets an unbuilt entry.
            ocCnc.OnSriEventHappen += new SriEventHandler( Cnc_OnSriEventHappen );                        
        }                
        #endregion Constructor...

        #region Property...
        public static bool bInitSuccess
        {
            get { return m_bInitSuccess;}            
        }
        public static string ErrorMessage
        {
            get{ return m_szErrMsg; }
        }
        public static int MaxSupportComNum
        {
            get { return m_nMaxSupportComNum; }
        }
        #endregion Property...

        #region ComPort Containers...
        /// <summary>
        /// Copies the cached configuration of one port into data; data is left untouched when false
        /// is returned.
        /// </summary>
        public static bool GetComConfigData(int nComNo, ref ocSriStr.TComPortConfig data)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            data = m_ComPortInfos[nComNo - 1].GetConfigData();
            return true;
        }

        /// <summary>
        /// Each field of data is assigned to the cached port object; SaveComPortConfig is the
        /// method that calls SaveConfig on the ports.
        /// </summary>
        public static bool SetComConfigData(int nComNo, ocSriStr.TComPortConfig data)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            m_ComPortInfos[nComNo - 1].bEnabled = data.bEnabled;
            m_ComPortInfos[nComNo - 1].ProtocolType = data.ProtocolType;
            m_ComPortInfos[nComNo - 1].BaudrateType = data.BaudrateType;
            m_ComPortInfos[nComNo - 1].ControlMode = data.ControlMode;
            m_ComPortInfos[nComNo - 1].ScanTime = data.nScanTime;
            m_ComPortInfos[nComNo - 1].Timeout = data.nTimeout;
            return true;
        }

        /// <summary>
        /// RefreshComPortState calls ReadDbState on every port, so callers such as the diagnostic
        /// timer invoke it before reading here.
        /// </summary>
        public static bool GetComDbStateData(int nComNo, ref ocSriStr.TComPortDbState data)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            data = m_ComPortInfos[nComNo - 1].GetDbStateData();
            return true;
        }

        /// <summary>
        /// szErrMsg is only set when SRI failed to initialise.
        /// </summary>
        public static bool SaveComPortConfig(ref string szErrMsg)
        {
            if (!m_bInitSuccess)
            {
                szErrMsg = resMap.Lookup("SRIParameter::ComPort::InitError");
                return false;
            }

            bool bResult = false;
            // Ports are saved in turn and bResult is overwritten on each pass, so the return value
            // is that of the last port saved, and false when no port is supported.
            for (int i = 0; i < m_nMaxSupportComNum; i++)
                bResult = m_ComPortInfos[i].SaveConfig();
            return bResult;
        }

        public static void RefreshComPortState()
        {
            if (!m_bInitSuccess) return;
            for (int i = 0; i < m_nMaxSupportComNum; i++)            
                m_ComPortInfos[i].ReadDbState();
        }
        #endregion ComPort Containers...

        #region Station Containers...
        /// <summary>
        /// Both numbers are 1-based; port 2, station 5 reads m_StationInfos[1,4].
        /// </summary>
        public static bool GetStationInstallData(int nComNo, int nStationNo, ref ocSriStr.TStationInfo installData)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            installData = m_StationInfos[nComNo-1,nStationNo-1].GetInstallStatusData();
            return true;
        }

        public static bool GetStationParamData(int nComNo, int nStationNo, ref ocSriStr.TStationInfo paramData)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            paramData = m_StationInfos[nComNo-1,nStationNo-1].GetParamSettingData();
            return true;
        }

        public static bool GetStationDbStateData(int nComNo, int nStationNo, ref ocSriStr.TStationDbState stateData)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            // This returns the state that RefreshStationState last read for the station.
            stateData = m_StationInfos[nComNo - 1, nStationNo - 1].GetDebugStateData();
            return true;
        }

        public static bool GetStationEnabled(int nComNo, int nStationNo)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            return m_StationInfos[nComNo-1,nStationNo-1].bEnabled;
        }

        public static int GetStationID(int nComNo, int nStationNo)
        {
            // -1 marks failure, so callers must not treat it as an ID.
            if (!m_bInitSuccess) return -1;
            if (!isComValid(nComNo)) return -1;
            if (!isStationValid(nStationNo)) return -1;
            return m_StationInfos[nComNo-1,nStationNo-1].ID;
        }

        public static int GetStationSettingState(int nComNo, int nStationNo)
        {
            if (!m_bInitSuccess) return -1;
            if (!isComValid(nComNo)) return -1;
            if (!isStationValid(nStationNo)) return -1;
            // The setting state comes back as its underlying integer, or -1 on failure.
            return (int)m_StationInfos[nComNo-1,nStationNo-1].SettingState;
        }

        public static void RefreshStationState(int nComNo, int nStationNo) 
        {
            if (!m_bInitSuccess) return ;
            if (!isComValid(nComNo)) return ;
            if (!isStationValid(nStationNo)) return ;
            // DB state is read before module state.
            m_StationInfos[nComNo-1,nStationNo-1].ReadDbState();
            m_StationInfos[nComNo-1,nStationNo-1].ReadModuleState();
        }

        public static bool DeleteStation(int nComNo, int nStationNo)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            // The station is reset and then written back, and the result of WriteToMemory is what
            // the caller gets.
            m_StationInfos[nComNo-1,nStationNo-1].Reset();
            return m_StationInfos[nComNo-1,nStationNo-1].WriteToMemory();
        }

        public static bool SaveAllStation(ref string szErrMsg)
        {
            if (!m_bInitSuccess)  
            {
                szErrMsg = resMap.Lookup("SRIParameter::ComPort::InitError");
                return false;
            }
            // Starts at -1 so a failure that leaves it unset gives the generic setting error
            // rather than a numbered message.
            int nErrorCode = -1;
            if ( !ocSai.SaveStationInfo(ref nErrorCode) )
            {
                // A non-negative code is put in front of the RepeatRBit text, e.g. 12 gives "12 "
                // followed by that text.
                if (nErrorCode>=0)
                    szErrMsg = nErrorCode.ToString()+" "+resMap.Lookup("SRIParameter::Device::RepeatRBit");
                else
                    szErrMsg = resMap.Lookup("SRIParameter::Device::SettingError");
                return false;
            }
            return true;
        }

        public static void SyncStationSetting(int nComNo, int nStationNo)
        {
            if (!m_bInitSuccess) return ;
            if (!isComValid(nComNo)) return ;
            if (!isStationValid(nStationNo)) return ;
            m_StationInfos[nComNo-1,nStationNo-1].SyncSettingWithInstall();
        }

        public static bool WriteStationSetting(int nComNo, int nStationNo)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            return m_StationInfos[nComNo-1,nStationNo-1].WriteToMemory();
        }

        /// <summary>
        /// nModuleNo is passed on unchecked; the StationInfo decides whether it is in range.
        /// </summary>
        public static bool SetModuleReadRValue(int nComNo, int nStationNo, int nModuleNo, int nRValue)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            return m_StationInfos[nComNo - 1, nStationNo - 1].SetModuleReadRValue(nModuleNo,nRValue);
        }

        public static bool SetModuleWriteRValue(int nComNo, int nStationNo, int nModuleNo, int nRValue)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            return m_StationInfos[nComNo - 1, nStationNo - 1].SetModuleWriteRValue(nModuleNo,nRValue);
        }
        #endregion Station Containers...

        #region Update Firmware...
        /// <summary>
        /// Returns the full path of the firmware file for szDeviceType when the file exists and its
        /// header names that type. Otherwise it returns an empty string with szErrMsg set, except
        /// when SRI failed to initialise.
        /// </summary>
        public static string GetSupportUpdateFirmware(string szDeviceType, ref string szErrMsg)
        {
            if (!m_bInitSuccess) return "";

            // The folder is fixed, e.g. device type X gives \DiskC\OpenCnc\Firmware\X.bin.
            string szFileName = "\\DiskC\\OpenCnc\\Firmware\\" + szDeviceType + ".bin";
            if (!File.Exists(szFileName))
            {
                szErrMsg = resMap.Lookup("SRIParameter::Module::UpdateFirmware::MissFile");
                return "";
            }

            try
            {
                // Positions not filled by the read stay '\0' when the file holds fewer than 96
                // characters.
                char[] header = new char[96];
                using (FileStream fileStream = new FileStream(szFileName, FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(fileStream))
                    {
                        sr.Read(header, 0, 96);
                    }
                }

                // Characters 16 to 23 of the decoded header hold the device type; string.Equals is
                // exact and case-sensitive, so szDeviceType must be exactly those eight
                // characters.
                string szTemp = new string(header).Substring(16, 8);
                if (!string.Equals(szDeviceType, szTemp))
                {
                    szErrMsg = resMap.Lookup("SRIParameter::Module::UpdateFirmware::FileErr");
                    return "";
                }
            }
            catch (System.Exception e)
            {
                // Open or read failures come back as the exception message with an empty path.
                szErrMsg = e.Message;
                return "";
            }

            return szFileName;
        }

        /// <summary>
        /// Validates port, station and firmware file, turns the 1-based module list into a 16-slot
        /// mask, then hands mask and path to the station.
        /// </summary>
        public static bool UpdateFirmware(int nComNo, int nStationNo, string szDeviceType, List<int> nModuleNoList, ref string szErrMsg)
        {
            if (!m_bInitSuccess) return false;
            if (!isComValid(nComNo)) return false;
            if (!isStationValid(nStationNo)) return false;
            string szFullFileName = GetSupportUpdateFirmware(szDeviceType, ref szErrMsg);
            if (szFullFileName.Length == 0) return false;            
            bool[] bModuleList = new bool[16];
            for (int i = 0; i < (int)nModuleNoList.Count; i++)
            {
                int index = nModuleNoList[i] - 1;
                // One bad module number rejects the whole request before the station is touched.
                if (index < 0 || index >= 16)
                {
                    szErrMsg = "The index of module is out of range";
                    return false;
                }
                // E.g. modules {1, 3} set slots 0 and 2; a duplicate sets the same slot again, and
                // an empty list passes an all-false mask.
                bModuleList[index] = true;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].UpdateFirmware(bModuleList, szFullFileName);
        }

        /// <summary>
        /// Passes straight through to the API without the init or range checks.
        /// </summary>
        public static bool GetUpdateProgress(ref int nPercent, ref int nState)
        {
            return ocSai.GetUpdateProgress(ref nPercent, ref nState);
        }
        #endregion Update Firmware...

        #region Private Method...
        /// <summary>
        /// Valid ports are 1..m_nMaxSupportComNum; with zero supported ports every number is
        /// rejected.
        /// </summary>
        private static bool isComValid(int nComNo)
        {
            if (nComNo <= 0) return false;
            if (nComNo > m_nMaxSupportComNum) return false;
            return true;
        }

        /// <summary>
        /// Stations are fixed at 1..16, matching the second array dimension.
        /// </summary>
        private static bool isStationValid(int nStationNo)
        {
            if (nStationNo <= 0) return false;
            if (nStationNo > 16) return false;
            return true;
        }

        /// <summary>
        /// Handles the Cnc SRI event; sub-event IDs without a case are ignored, and the port-config
        /// event does nothing.
        /// </summary>
        private static void Cnc_OnSriEventHappen(int nSubEventID)
        {
            switch ((ocSriEnum.ESubEventID)nSubEventID)
            {
                case ocSriEnum.ESubEventID.HSRISUB_READ_COM_PORT_CONFIG:
                    {
                        break;
                    }
                case ocSriEnum.ESubEventID.HSRISUB_READ_STATION_INFO:
                    {
                        // nComNo is a 0-based index here, unlike the public port numbers; each
                        // port's config is reread, followed by all 16 of its stations.
                        for (int nComNo = 0; nComNo < m_nMaxSupportComNum; nComNo++)
                        {
                            m_ComPortInfos[nComNo].ReadConfig();
                            for (int nStation = 0; nStation < 16; nStation++)                            
                                m_StationInfos[nComNo, nStation].ReadInfo();                            
                        }
                        break;
                    }
                case ocSriEnum.ESubEventID.HSRISUB_READ_MODULE_INFO:
                    {
                        // Module info is only requested here; this handler does not read any
                        // answer.
                        ocSai.QueryModuleInfo();
                        break;
                    }            
            }
        }
        #endregion Private Method...
    }
}
