/*
 * Maps a network share to the local name CNC through the network API in Coredll.dll, and turns the
 * returned codes into text. ConnectToNetDir reads the first configured network place and checks
 * that the share exists. It splits the UNC path into computer and folder names stored in
 * MMIConfig, then drops and re-adds the CNC connection. AddConnection builds the native resource
 * structure from pinned, null-terminated character arrays and retries once after cancelling if the
 * local name is already assigned. It leaves its result in the shared static nStatusCode, which
 * Interpretation can turn into a message.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    public class WNet
    {
        #region Public Variable
        /// <summary>
        /// Result of the last connect attempt; ConnectToNetDir presets it to ERROR_NO_NETWORK
        /// (1222) and only AddConnection replaces it.
        /// </summary>
        public static int nStatusCode = -1;
        /// <summary>
        /// UNC path of the first network place, set on each ConnectToNetDir call.
        /// </summary>
        public static string szRemoteFolder = "";
        #endregion
        #region Private Enum
        /// <summary>
        /// Values are the native codes the WNet calls return; Interpretation has text for only some
        /// of them.
        /// </summary>
        enum ErrorCode
        {
            NO_ERROR						= 0,
            ERROR_ACCESS_DENIED				= 5,
            ERROR_NOT_SUPPORTED				= 50,
            ERROR_REM_NOT_LIST				= 51,
            ERROR_DUP_NAME					= 52,
            ERROR_BAD_NETPATH				= 53,
            ERROR_NETWORK_BUSY				= 54,
            ERROR_DEV_NOT_EXIST				= 55,
            ERROR_TOO_MANY_CMDS				= 56,
            ERROR_ADAP_HDW_ERR				= 57,
            ERROR_BAD_NET_RESP				= 58,
            ERROR_UNEXP_NET_ERR				= 59,
            ERROR_BAD_REM_ADAP				= 60,
            ERROR_BAD_NET_NAME				= 67,
            ERROR_ALREADY_ASSIGNED			= 85,
            ERROR_INVALID_PASSWORD			= 86,
            ERROR_INVALID_PARAMETER			= 87,
            ERROR_BUSY						= 170,
            ERROR_BAD_DEVICE				= 1200,
            ERROR_CANCELLED					= 1223,
            ERROR_DEVICE_ALREADY_REMEMBERED	= 1202,
            ERROR_NO_NET_OR_BAD_PATH		= 1203,
            ERROR_NO_NETWORK				= 1222,
        }
        #endregion
        #region Private Struct
        /// <summary>
        /// Managed staging copy of the resource; its strings are turned into char arrays before the
        /// native call.
        /// </summary>
        private struct NETRESOURCE
        {
            internal int dwType;
            internal string szLocalName;
            internal string szRemoteName;
            internal string szComment;
            internal string szProvider;
        }

        /// <summary>
        /// Passed by reference to WNetAddConnection3, so the field order follows the native
        /// structure; the string fields point into arrays pinned by the caller.
        /// </summary>
        internal unsafe struct UnmanagedNETRESOURCEA
        {
            internal int nScope;
            internal int nType;              // RESOURCETYPE_DISK = 0x00000001
                                             //   RESOURCETYPE_PRINT = 0x00000002
                                             //   RESOURCETYPE_ANY = 0
            internal int nDisplayType;
            internal int nUsage;             // RESOURCEUSAGE_CONNECTABLE = 0x00000001
                                             //   RESOURCEUSAGE_CONTAINER = 0x00000002
                                             //   RESOURCEUSAGE_ANY = 0
            internal char* szlpLocalName;            // device name string (e.g. LPT1); if NULL, a
                                             //   connection will be made without device
                                             //   redirection
            internal char* szlpRemoteName;           // universal resource name (e.g. \\<server>\
                                             //   <share>); network-resource names can have
                                             //   up to MAX_PATH (260) characters
            internal char* szlpComment;
            internal char* szlpProvider;             // provider name (e.g. LM1.0)
        }
        #endregion
        #region Private DllImport
        [DllImport("Coredll.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int WNetAddConnection3(IntPtr hWndOwner, ref UnmanagedNETRESOURCEA lpNetResource, string szlpPassword, string szlpUserName, int dwFlags);

        [DllImport("Coredll.dll", SetLastError = false, CharSet = CharSet.Auto)]
        private static extern int WNetCancelConnection2(string szlpName, int dwFlags, bool bForce);
        #endregion
        #region Public Method

        /// <summary>
        /// The result is not returned but stored in nStatusCode, where callers read it.
        /// </summary>
        public static unsafe void AddConnection(string szRemoteName, string szLocalName, string szUserName, string szPassword)
        {
            NETRESOURCE nr = new NETRESOURCE();
            nr.dwType = 0x00000000;
            nr.szRemoteName = szRemoteName;
            nr.szLocalName = szLocalName;
            nr.szComment = "";
            nr.szProvider = "";

            // Every string, including the empty comment and provider, becomes a terminated array,
            // so each pointer below refers to at least one character.
            char[] pszLocalName = MarshalHelper(nr.szLocalName);
            char[] pszRemoteName = MarshalHelper(nr.szRemoteName);
            char[] pszComment = MarshalHelper(nr.szComment);
            char[] pszProvider = MarshalHelper(nr.szProvider);
            UnmanagedNETRESOURCEA unr = new UnmanagedNETRESOURCEA();
            Int32 nResult = 0;
            
            // fixed pins the arrays so the pointers stored in unr stay valid for both native calls
            // inside this block.
            fixed (char* pszLN = pszLocalName, pszRN = pszRemoteName, pszC = pszComment, pszP = pszProvider)
            {
                unr.nScope = 0x00000003;
                unr.szlpLocalName = pszLN;
                unr.szlpRemoteName = pszRN;
                unr.szlpComment = pszC;
                unr.szlpProvider = pszP;
                unr.nType = nr.dwType;

                nResult = WNetAddConnection3(System.IntPtr.Zero, ref unr, szPassword, szUserName, (int)0x00000001);

                // On ERROR_ALREADY_ASSIGNED (85) the local name is cancelled and the same
                // structure is tried once more; a second failure is kept as it is.
                if ((ErrorCode)nResult == ErrorCode.ERROR_ALREADY_ASSIGNED)
                {
                    CancelConnection(nr.szLocalName);
                    nResult = WNetAddConnection3(System.IntPtr.Zero, ref unr, szPassword, szUserName, (int)0x00000001);
                }                
            }

            nStatusCode = nResult;            
        }

        public static int CancelConnection(string szConnName)
        {
            // Forces the cancel and returns the raw native code; the calls inside this class
            // ignore it.
            int nResult = WNetCancelConnection2(szConnName, (int)0x00000001, true);
            return nResult;
        }

        public static string Interpretation(int nErrorCode)
        {
            // Codes without a case, such as ERROR_BAD_DEVICE (1200) or ERROR_CANCELLED (1223),
            // give Unknown Error.
            switch ((ErrorCode)nErrorCode)
            {
                case ErrorCode.NO_ERROR: return "No Error / Success.";
                case ErrorCode.ERROR_ACCESS_DENIED: return "Access denied.";	
                case ErrorCode.ERROR_NOT_SUPPORTED: return "The network request is not supported.";
                case ErrorCode.ERROR_REM_NOT_LIST: return "The remote computer is not available.";
                case ErrorCode.ERROR_DUP_NAME: return "A duplicate name exists on the network.";
                case ErrorCode.ERROR_BAD_NETPATH: return "The network path was not found.";
                case ErrorCode.ERROR_NETWORK_BUSY: return "The network is busy.";
                case ErrorCode.ERROR_DEV_NOT_EXIST: return "The specified network resource or device is not available.";
                case ErrorCode.ERROR_TOO_MANY_CMDS: return "The network BIOS command limit has been reached.";
                case ErrorCode.ERROR_ADAP_HDW_ERR: return "A network adapter hardware error has occured.";
                case ErrorCode.ERROR_BAD_NET_RESP: return "The specified server cannot perform the requested operation.";
                case ErrorCode.ERROR_UNEXP_NET_ERR: return "An unexpected network error has occured.";
                case ErrorCode.ERROR_BAD_REM_ADAP: return "The remote adapter is incompatible.";
                case ErrorCode.ERROR_BAD_NET_NAME: return "The network name cannot be found.";
                case ErrorCode.ERROR_ALREADY_ASSIGNED: return "The local device name is already in use.";
                case ErrorCode.ERROR_INVALID_PASSWORD: return "The specified network password is incorrect.";
                case ErrorCode.ERROR_INVALID_PARAMETER: return "The parameter is incorrect.";
                case ErrorCode.ERROR_BUSY: return "The requested resource is in use.";
                case ErrorCode.ERROR_NO_NETWORK: return "The network is unreachable.";
                default: return "Unknown Error";
            }
        }

        public static bool ConnectToNetDir()
        {
            bool bCanConnectNetDir = false;
            // Only the network place at index 0 is used.
            MMIConfig.ConfigInfo.NetPlace sNetPlace = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            szRemoteFolder = sNetPlace.szRemoteName;

            int nIndex;
            string szFirst = "";
            string temp = "";

            nStatusCode = (int)WNet.ErrorCode.ERROR_NO_NETWORK;
            // Without an existing remote folder nothing is connected and the status stays
            // ERROR_NO_NETWORK.
            if (System.IO.Directory.Exists(szRemoteFolder))
            {
                temp = szRemoteFolder;
                // Drops the two leading characters of the UNC path, e.g. \\PC1\Share\Sub becomes
                // PC1\Share\Sub.
                temp = temp.Substring(2, temp.Length - 2);
                nIndex = temp.IndexOf("\\");
                // In that example nIndex is 3, giving computer PC1 and folder name \Share\Sub\. ;
                // a path with no separator after the server skips the connection but still returns
                // true.
                if (nIndex > 0)
                {
                    MMIConfig.ConfigInfo.szRemoteComputerName = temp.Substring(0, nIndex);
                    szFirst = temp.Substring(nIndex + 1, temp.Length - nIndex - 1);
                    MMIConfig.ConfigInfo.szRemoteFolderName = "\\" + szFirst + "\\.";
                    // Any existing CNC mapping is dropped first, then the full remote name is
                    // mapped to CNC with the configured credentials.
                    WNet.CancelConnection("CNC");
                    WNet.AddConnection(sNetPlace.szRemoteName, "CNC", sNetPlace.szUserName, sNetPlace.szPassword);
                }
                // True means only that the folder exists; the connection result is in nStatusCode.
                bCanConnectNetDir = true;
            }
            else
            {
                bCanConnectNetDir = false;
            }
            return bCanConnectNetDir;
        }

        #endregion
        #region Private Method
        private static char[] MarshalHelper(String szString)
        {
            // Adds the terminator the native API expects, so an empty string becomes a
            // one-character array holding only '\0'.
            szString += "\0";

            return szString.ToCharArray();
        }
        #endregion
    }
}
