/*
 * Holds one COM port's configuration and debug state for the remote I/O interface, reading and
 * writing them through CallenoRemoteInterfaceAPI by port number. The constructor reads the
 * configuration once; the properties then change only the in-memory copy, which reaches the
 * controller only when SaveConfig is called. The debug state stays as constructed until
 * ReadDbState fills it.
 */
using Calleno.OpenCNC;
using static Calleno.OpenCNC.CallenoRemoteInterfaceStruct;

namespace Calleno.MMICommon.CallenoRemoteInterface
{
    /// <summary>
    /// One COM port of the remote I/O interface: its configuration as the controller holds it,
    /// edited here and saved back, and its debug state.
    /// </summary>
    class ComPortInfo
    {
        private int m_nComNo;
        private TComPortConfig m_Config;
        private TComPortDbState m_DbState;

        /// <summary>
        /// Reads the port's configuration; a failed read leaves a message in szErrMsg.
        /// </summary>
        public ComPortInfo(int nComNo, ref string szErrMsg)
        {
            // szErrMsg is touched only when the read fails, e.g. port 3 failing leaves "COM3"; on
            // success the caller's text stays as it was.
            m_nComNo = nComNo;
            m_Config = new TComPortConfig();
            m_DbState = new TComPortDbState();
            if (!ReadConfig())
                szErrMsg = "COM" + nComNo.ToString();
        }

        public bool bEnabled
        {
            get { return m_Config.bEnabled; }
            set { m_Config.bEnabled = value; }
        }
        public int ProtocolType
        {
            get { return m_Config.ProtocolType; }
            set { m_Config.ProtocolType = value; }
        }
        public int BaudrateType
        {
            get { return m_Config.BaudrateType; }
            set { m_Config.BaudrateType = value; }
        }
        public int ControlMode
        {
            get { return m_Config.ControlMode; }
            set { m_Config.ControlMode = value; }
        }
        public int ScanTime
        {
            get { return m_Config.nScanTime; }
            set { m_Config.nScanTime = value; }
        }
        public int Timeout
        {
            get { return m_Config.nTimeout; }
            set { m_Config.nTimeout = value; }
        }

        /// <summary>
        /// Returns the configuration as last read or edited here, not a fresh read from the
        /// controller.
        /// </summary>
        public TComPortConfig GetConfigData()
        {
            return m_Config;
        }

        public TComPortDbState GetDbStateData()
        {
            return m_DbState;
        }

        public bool ReadConfig()
        {
            return CallenoRemoteInterfaceAPI.ReadComPortConfig(m_nComNo, ref m_Config);
        }

        /// <summary>
        /// Writes every field of m_Config for this port, edited or not, and passes on the API's
        /// success flag.
        /// </summary>
        public bool SaveConfig()
        {
            return CallenoRemoteInterfaceAPI.WriteComPortConfig(m_nComNo, m_Config);
        }

        public bool ReadDbState()
        {
            return CallenoRemoteInterfaceAPI.ReadComPortDbState(m_nComNo, ref m_DbState);
        }
    }
}
