/*
 * Maps a subset of TCP/Ethernet error codes from the OpenCNC API to localized text looked up
 * through ResMap. ErrorCodeMessage gives the short message and ErrorCodeHelp the matching help
 * text. Both return null for any code not listed, so callers must treat null as "no text for this
 * code".
 */
using Calleno.OpenCNC;
using static Calleno.OpenCNC.OcApiTCP;

namespace Calleno.MMICommon.Dipole
{
    public class Error
    {
        /// <summary>
        /// Each listed code maps to exactly one resource key. A new code needs a case here and, if
        /// help text is wanted, a matching case in ErrorCodeHelp.
        /// </summary>
        public static string ErrorCodeMessage(OpenCNC.OcApiTCP.TErrorCode ErrorCode)
        {
			/////////////////////////////////////////////////////
			// Message & ErrorHelp Messages must be put in Lang
			/////////////////////////////////////////////////////
            switch (ErrorCode)
            {
                case TErrorCode.E_Sys_Ethernet_NetUnreachable:                   
                    return ResMap.Lookup("TCP::Error::NetUnreachable");
                case TErrorCode.E_Sys_Ethernet_HostUnreachable: 
                    return ResMap.Lookup("TCP::Error::HostUnreachable");
                case TErrorCode.E_Sys_Ethernet_ConnectionAborted:  
                    return ResMap.Lookup("TCP::Error::ConnectionAborted");
                case TErrorCode.E_Sys_Ethernet_ConnectionReset:                    
                    return ResMap.Lookup("TCP::Error::ConnectionReset");
                case TErrorCode.E_Sys_Ethernet_TimedOut:  
                    return ResMap.Lookup("TCP::Error::TimeOut");
                case TErrorCode.E_Sys_Ethernet_OldConnectionTimedOut: 
                    return ResMap.Lookup("TCP::Error::TimeOutDropped");
                // Unlisted codes, including ones outside the Ethernet group, yield null rather
                // than a generic message.
                default:
                    return null;
            }
        }
        public static string ErrorCodeHelp(OpenCNC.OcApiTCP.TErrorCode ErrorCode)
        {
			/////////////////////////////////////////////////////
			// Message & ErrorHelp Messages must be put in Lang
			/////////////////////////////////////////////////////
            switch (ErrorCode)
            {
                // For these two codes the keys carry no ::Help suffix, so the help text is the
                // same string that ErrorCodeMessage returns.
                case TErrorCode.E_Sys_Ethernet_NetUnreachable:
                    return ResMap.Lookup("TCP::Error::NetUnreachable");
                case TErrorCode.E_Sys_Ethernet_HostUnreachable:
                    return ResMap.Lookup("TCP::Error::HostUnreachable");
                case TErrorCode.E_Sys_Ethernet_ConnectionAborted:
                    return ResMap.Lookup("TCP::Error::ConnectionAborted::Help");
                case TErrorCode.E_Sys_Ethernet_ConnectionReset:
                    return ResMap.Lookup("TCP::Error::ConnectionReset::Help");
                case TErrorCode.E_Sys_Ethernet_TimedOut:
                    return ResMap.Lookup("TCP::Error::TimeOut::Help");
                case TErrorCode.E_Sys_Ethernet_OldConnectionTimedOut:
                    return ResMap.Lookup("TCP::Error::TimeOutDropped::Help");
                default:
                    return null;
            }
        }
    }
}
