/*
 * Decides which OS image files suit the running device and starts an image upgrade. Filter builds
 * a semicolon-separated list of filename patterns from the CPU type, the OS major version and
 * Is3rdGenArmOS. IsSupportImage checks a file's first two underscore parts against that list, and
 * UpgradeImage sends the file to the ARM or x86 upgrade routine based on CPU type.
 */
using System;
using Microsoft.Win32;
using Calleno.MMICommon.WinApiStruct;
using Calleno.MMICommon.Tools.DiskEnum;
using System.Runtime.InteropServices;
using Calleno.MMICommon.PlatformEnum;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Tools
{
    public class NK
    {
        public static string Filter
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.WinCE && Environment.OSVersion.Platform != PlatformID.Unix) return ""; // Unix: this machine stands in for the CE device
                //Generate CPU Platform string
                string szCPUPlatform = "";

                // Unlisted CPU types give "UNKNOWN", so their patterns match no normal image name.
                switch (Platform.CPU)
                {
                    case CPUType.PCA6773:
                        szCPUPlatform = "6773";
                        break;
                    case CPUType.LX:
                        szCPUPlatform = "LX";
                        break;
                    case CPUType.ATOM:
                        szCPUPlatform = "ATOM";
                        break;
                    case CPUType.AM35x:
                        szCPUPlatform = "AM35x";
                        break;
                    case CPUType.AM335x:
                        szCPUPlatform = "AM335x";
                        break;
                    case CPUType.AM3354:
                        szCPUPlatform = "AM3354";
                        break;
                    default:
                        szCPUPlatform = "UNKNOWN";
                        break;
                }

                //Generate Image Naming Filter
                string szNKFilter;

                //WinCE7.0:  WCE7_PlatformName_ReleaseTime
                //WinCE6.0:  NK_PlatformName_ReleaseTime
                //WinCE5.0:  CE5_PlatformName_ReleaseTime
                if (Is3rdGenArmOS())
                {
                    szNKFilter = "WCE7_" + szCPUPlatform + "_*.bin";
                }
                else
                {
                    // For example, a non-3rd-gen device with OS major version 5 and CPU LX gets
                    // "CE5_LX_*.bin".
                    szNKFilter = "CE" + WinOS.Ver + "_" + szCPUPlatform + "_*.bin";

                    if (WinOS.Ver == 6)
                    {
                        // On version 6 three prefixes are accepted, e.g. for LX:
                        // "CE6_LX_*.bin;NK_LX_*.bin;CE7_LX_*.bin".
                        szNKFilter += ";NK_" + szCPUPlatform + "_*.bin";
                        szNKFilter += ";CE7_" + szCPUPlatform + "_*.bin";
                    }
                }
                return szNKFilter;
            }
        }

        /// <summary>
        /// Accepts any name starting with "RD_"; any other name needs exactly three underscore
        /// parts. Off CE and Unix, Filter is empty, so only RD names pass there.
        /// </summary>
        public static bool IsSupportImage(string szImageName)
        {
            string[] ImageNamePart;
            ImageNamePart = Disk.File.Name(szImageName).Split('_');

            //Debug Image, Just simple check
            if (Str.Equ(ImageNamePart[0], "RD")) return true;

            if (ImageNamePart.Length == 3)
            {//Check Prefix: PlatformID + Filter
                string szImgHeader;
                szImgHeader = ImageNamePart[0] + "_" + ImageNamePart[1];
                // A substring test, not a wildcard match: "NK_LX_1234.bin" gives header "NK_LX",
                // which is found inside ";NK_LX_*.bin". The comparison ignores case.
                if (Filter.IndexOf(szImgHeader, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public static bool UpgradeImage(string szImageName, ref string szResult)
        {
            //choose total upgrade process
            Upgrade.ErrorCode eErr = Upgrade.ErrorCode.ERR_IMG_NOSUPPORT;
            // CPU types missing from both groups keep ERR_IMG_NOSUPPORT, so the method returns
            // false without attempting an upgrade.
            switch (Platform.CPU)
            {
                case CPUType.AM35x:
                case CPUType.AM335x:
                case CPUType.AM3354:
                    eErr = Upgrade.ARMImage(szImageName);
                    break;
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.PCA6773:
                    eErr = Upgrade.X86Image(szImageName);
                    break;
            }

            // The caller gets the enum member's name as text, including "SUCCESS" on success.
            szResult = eErr.ToString();

            if (eErr != Upgrade.ErrorCode.SUCCESS)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns false for the x86 CPUs, and true for the ARM CPUs unless their NK version is
        /// old.
        /// </summary>
        public static bool Is3rdGenArmOS()
        {
            //AM335X NK 3.42.44 3rd Gen

            if (Platform.CPU == CPUType.ATOM || Platform.CPU == CPUType.LX || Platform.CPU == CPUType.PCA6773)
                return false;

            // Both tests compare the major and minor parts separately; e.g. NK 7.40 on AM335X is
            // old and returns false, while 7.42 returns true. AM35X uses a limit of 20 instead of
            // 41.
            bool isAM335Old = (Platform.NKVer.Major <= 7 && Platform.NKVer.Minor <= 41) ? true : false;
            bool isAM350Old = (Platform.NKVer.Major <= 7 && Platform.NKVer.Minor <= 20) ? true : false;

            if (Platform.isAM335X)
            {
                if (isAM335Old)
                    return false;
            }

            if (Platform.isAM35X)
            {
                if (isAM350Old)
                    return false;
            }

            return true;
        }
    }
}
