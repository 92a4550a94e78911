// Stand-in: the kernel API over TCP. TCP mode is what \DiskC\Shared\DOTNET\DipoleSettings.xml says
// (DipoleInfo/TransferMode not 0 and a ServerIP set). The TCP file calls act on this kernel's own disk
// (CE paths \DiskC\x read as /DiskC/x). Install supports no method here; no remote server is reached:
// the kernel server answers on loopback only (ServerIP 127.x, ::1 or localhost), and a search of the
// LAN finds no controller.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static partial class OcApiTCP
    {
        public enum TErrorCode
        {
            TEC_NoError = 0,
            E_Sys_Ethernet_TimedOut = 10060,
            E_Sys_Ethernet_ConnectionAborted = 10053,
            E_Sys_Ethernet_ConnectionReset = 10054,
            E_Sys_Ethernet_HostUnreachable = 10065,
            E_Sys_Ethernet_NetUnreachable = 10051,
            E_Sys_Ethernet_OldConnectionTimedOut = 10061
        }

        public enum TInitialErrorCode
        {
            OcApi_szOk = 0,
            OcApi_DelayTimeFail,
            OcApi_SearchTimeout,
            OcApi_SerialNoIsDuplicated,
            OcApi_SerialNoNotFound,
            OcApi_UserCancelAutoConnet,
            OcApi_ConnectFail
        }

        /// <summary>Bit flags: the backup kinds are ORed into one request (GetBackupList).</summary>
        public enum TModifyMethods
        {
            CE = 0x1, CE6 = 0x2, Ethernet = 0x4, TRB_SWUP = 0x8, InstallSelf = 0x10, BackupSysData = 0x20,
            MODPV_MOD_DIR_OCRES = 0x40, DriverParam = 0x80, Ladder = 0x100, Macro = 0x200, OPLog = 0x400,
            Param = 0x800, ParamExt = 0x1000, Registry = 0x2000
        }

        public enum TModifyError
        {
            ERR_NONE = 0,
            SUCCESS = 0,
            Success = 0,
            ERR_NOFILE,
            ERR_NOTSUPPORTMETHOD,
            ERR_NOT_SUPPORT,
            NotSupport,
            ERR_SYSTEM,
            ERR_TRANSFER_STOP,
            Fail,
            HadDone,
            InstallErrorAndStopRetry
        }

        public delegate void RetryingEventHandler(TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel);
        public delegate void RetriedEventHandler(string lpFunctionName);
        public delegate void ConfirmRetryEventHandler(bool bSuccess);

        public static event RetryingEventHandler TCPRetrying;
        public static event RetriedEventHandler TCPRetried;
        public static event ConfirmRetryEventHandler TCPConfirmRetry;

        private const string SETTINGS = "\\DiskC\\Shared\\DOTNET\\DipoleSettings.xml";
        private static uint m_nRetriedTime;

        public static uint RetriedTime
        {
            get { return m_nRetriedTime; }
            set { m_nRetriedTime = value; }
        }

        public static bool IsTCPMode()
        {
            string szServer = "";
            return IsTCPMode(ref szServer);
        }

        /// <summary>Whether the HMI talks to a kernel over TCP; szServer is then that kernel's address.</summary>
        public static bool IsTCPMode(ref string szServer)
        {
            string szMode = Setting("TransferMode");
            string szIP = Setting("ServerIP");
            if (szMode.Length == 0 || szMode == "0" || szIP.Length == 0) return false;
            szServer = szIP;
            return true;
        }

        /// <summary>Connects to the kernel server that DipoleSettings.xml names: by ServerIP (loopback only),
        /// or (TransferMode 2) by searching the LAN for SerialNo, which finds none.</summary>
        public static TInitialErrorCode InitOcFormLibrary()
        {
            if (Setting("TransferMode") == "2") return TInitialErrorCode.OcApi_SearchTimeout;
            return IsLoopback(Setting("ServerIP")) ? TInitialErrorCode.OcApi_szOk : TInitialErrorCode.OcApi_ConnectFail;
        }

        /// <summary>Searches the LAN for a docked controller and gives its serial number; none answers, so it stays empty.</summary>
        public static void QueryRemoteCNCatLan(StringBuilder szSerialNo, int nSize)
        {
            szSerialNo.Length = 0;
        }

        /// <summary>Asks the kernel server at szIP for its version: 0 when it answers (loopback only), else the error.</summary>
        public static int GetRemoteKernelServerVersion(string szIP, uint nTimeOut, ref uint nVersion, ref TErrorCode eError)
        {
            if (!IsLoopback(szIP))
            {
                eError = TErrorCode.E_Sys_Ethernet_HostUnreachable;
                return (int)eError;
            }
            nVersion = (uint)Cnc.Version[0].nFileMajorPart;
            eError = TErrorCode.TEC_NoError;
            return 0;
        }

        public static TModifyError Install(TModifyMethods eMethod)
        {
            return TModifyError.ERR_NOTSUPPORTMETHOD;
        }

        public static bool TCPDirExists(string szDir)
        {
            return Directory.Exists(Cnc.LocalPath(szDir));
        }

        public static bool TCPFileExists(string szFile)
        {
            return File.Exists(Cnc.LocalPath(szFile));
        }

        public static bool TCPFileDelete(string szFile)
        {
            try { File.Delete(Cnc.LocalPath(szFile)); return true; }
            catch (Exception) { return false; }
        }

        public static bool TCPFileCopy(string szSource, string szTarget)
        {
            try { File.Copy(Cnc.LocalPath(szSource), Cnc.LocalPath(szTarget), true); return true; }
            catch (Exception) { return false; }
        }

        public static bool TCPFileMove(string szSource, string szTarget)
        {
            try
            {
                string szTo = Cnc.LocalPath(szTarget);
                if (File.Exists(szTo)) File.Delete(szTo);
                File.Move(Cnc.LocalPath(szSource), szTo);
                return true;
            }
            catch (Exception) { return false; }
        }

        public static bool TCPFileNew(string szFile)
        {
            try { File.Create(Cnc.LocalPath(szFile)).Close(); return true; }
            catch (Exception) { return false; }
        }

        private static bool IsLoopback(string szAddress)
        {
            IPAddress address;
            szAddress = szAddress == null ? "" : szAddress.Trim();
            if (string.Equals(szAddress, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            return IPAddress.TryParse(szAddress, out address) && IPAddress.IsLoopback(address);
        }

        private static string Setting(string szName)
        {
            try
            {
                string szPath = Cnc.LocalPath(SETTINGS);
                if (!File.Exists(szPath)) return "";
                XmlDocument doc = new XmlDocument();
                doc.Load(szPath);
                XmlNode node = doc.SelectSingleNode("/DipoleInfo/" + szName);
                return node == null ? "" : node.InnerText.Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
