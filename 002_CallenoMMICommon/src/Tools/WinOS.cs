using System;
using Calleno.MMICommon;
using Calleno.MMICommon.WinApiStruct;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// Windows OS version call.
    /// </summary>
    public class WinOS
    {
        public static int Ver
        {
            // Major version only, so 6.0 and 6.1 both give 6; ModifyCEInit compares against 6.
            get { return Environment.OSVersion.Version.Major; }
        }

        /// <summary>
        /// Values of Ver: the CE images report 5, 6 or 7; a desktop PC (Windows 10 on) reports 10.
        /// </summary>
        public class WinOSVer
        {
            public const int Win32 = 10;
        }

        /// <summary>
        /// Set CNC's system date.
        /// </summary>
        /// <param name="nYear">Input year.</param>
        /// <param name="nMonth">Input month.</param>
        /// <param name="nDay">Input day.</param>
        /// <returns></returns>
        public static bool SetSystemDate(short nYear, short nMonth, short nDay)
        {
            SystemTime sTime = new SystemTime();
            // Reading the current local time first keeps hour, minute and second unchanged, so
            // only the date moves.
            WinApi.GetLocalTime(ref sTime);
            sTime.wDay = nDay;
            sTime.wMonth = nMonth;
            sTime.wYear = nYear;
            // False when Windows rejects the value, e.g. month 13 or 30 February.
            return WinApi.SetLocalTime(ref sTime);
        }

        /// <summary>
        /// Set CNC's system time.
        /// </summary>
        /// <param name="nHour">Input hour.</param>
        /// <param name="nMinute">Input minute</param>
        /// <param name="nSecond">Input second</param>
        /// <returns></returns>
        public static bool SetSystemTime(short nHour, short nMinute, short nSecond)
        {
            SystemTime sTime = new SystemTime();
            // Reading first keeps the current date, so only the time of day changes.
            WinApi.GetLocalTime(ref sTime);
            sTime.wHour = nHour;
            sTime.wMinute = nMinute;
            sTime.wSecond = nSecond;

            bool isSet = WinApi.SetLocalTime(ref sTime);

            return isSet;
        }

        /// <summary>
        /// Memory information
        /// </summary>
        public class Mem
        {
            /// <summary>
            /// Get the number of bytes of virtual memory available.
            /// </summary>
            /// <returns></returns>
            public static uint GetVirtualAvailable()
            {
                MemoryStatus mem = new MemoryStatus();
                // Values come back in bytes as a 32-bit uint.
                WinApi.GlobalMemoryStatus(out mem);
                return mem.AvailableVirtual;
            }

            /// <summary>
            /// Get the number of bytes of physical available.
            /// </summary>
            /// <returns></returns>
            public static uint GetPhysicalAvailable()
            {
                MemoryStatus mem = new MemoryStatus();
                WinApi.GlobalMemoryStatus(out mem);
                return mem.AvailablePhysical;
            }
        }
    }
}
