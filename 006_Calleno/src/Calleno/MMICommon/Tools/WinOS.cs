/*
 * Thin wrappers over Windows API calls: available virtual and physical memory from
 * GlobalMemoryStatus, the OS major version, and setting the local date or time. The set methods
 * first read the current local time, so fields not passed in keep their present values.
 */
using System;
using Microsoft.Win32;
using Calleno.MMICommon.WinApiStruct;
using Calleno.MMICommon.Tools.DiskEnum;

namespace Calleno.MMICommon.Tools
{
    public class WinOS
    {
        public class Mem
        {
            /// <returns>Byte</returns>
            public static uint GetVirtualAvailable()
            {
                //refine Memory information acquisition
                MemoryStatus ms = new MemoryStatus();
                WinApi.GlobalMemoryStatus(out ms);

                return ms.AvailableVirtual;
            }

            /// <returns>Byte</returns>
            public static uint GetPhysicalAvailable()
            {
                //refine Memory information acquisition
                MemoryStatus ms = new MemoryStatus();
                WinApi.GlobalMemoryStatus(out ms);

                return ms.AvailablePhysical;
            }
        }

        public static int Ver
        {
            // Only the major part is returned, so 6.0 and 6.5 both read as 6; NK uses this value
            // to choose image prefixes.
            get { return System.Environment.OSVersion.Version.Major; }
        }


        public static bool SetSystemDate(Int16 nYear, Int16 nMonth, Int16 nDay)
        {
            SystemTime _now_time = new SystemTime();
            WinApi.GetLocalTime(ref _now_time);
            _now_time.wDay = nDay;
            _now_time.wMonth = nMonth;
            _now_time.wYear = nYear;

            // The values are passed through unchecked; the return value of SetLocalTime is the
            // only sign of whether the system accepted them.
            return WinApi.SetLocalTime(ref _now_time);
        }

        public static bool SetSystemTime(Int16 nHour, Int16 nMinute, Int16 nSecond)
        {
            SystemTime _now_time = new SystemTime();
            WinApi.GetLocalTime(ref _now_time);
            _now_time.wHour = nHour;
            _now_time.wMinute = nMinute;
            _now_time.wSecond = nSecond;

            return WinApi.SetLocalTime(ref _now_time);
        }


    }
}
