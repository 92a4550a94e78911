/*
 * Works with the OS image files. It builds the file-name filter for images that fit this hardware
 * and OS, and checks a name against that filter. It runs the upgrade path for the CPU type, and
 * decides whether the running ARM OS counts as third generation, which picks the filter form.
 */
using System;
using Calleno.MMICommon;
using Calleno.MMICommon.UI;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.PlatformEnum;
using static Calleno.OpenCNC.Cnc;
using static Calleno.MMICommon.Tools.Disk;

namespace Calleno.MMICommon.Tools
{
    public class NK
    {
        public static string Filter
        {
            get
            {
                // Off Windows CE the filter is empty, which leaves IsSupportImage accepting only
                // names that start with "RD".
                if (Environment.OSVersion.Platform != PlatformID.WinCE) return "";
                string szHardware = "";
                switch (Platform.CPU)
                {
                    case CPUType.PCA6773:
                        szHardware = "6773";
                        break;
                    case CPUType.LX:
                        szHardware = "LX";
                        break;
                    case CPUType.ATOM:
                        szHardware = "ATOM";
                        break;
                    case CPUType.AM35x:
                        szHardware = "AM35x";
                        break;
                    case CPUType.AM335x:
                        szHardware = "AM335x";
                        break;
                    case CPUType.AM3354:
                        szHardware = "AM3354";
                        break;
                    default:
                        // CPU types not listed fall back to the mainboard platform name.
                        szHardware = Hardware.MainBoardPlatformName;
                        break;
                }   // switch Platform.CPU

                string szFilter;
                if (NK.Is3rdGenArmOS())
                {
                    szFilter = "WCE7_" + szHardware + "_*.bin";
                }
                else
                {
                    // Patterns are joined with ';'; on CE 6 with an AM335x board the result is
                    // "CE6_AM335x_*.bin;NK_AM335x_*.bin;CE7_AM335x_*.bin".
                    szFilter = "CE" + WinOS.Ver + "_" + szHardware + "_*.bin";
                    if (WinOS.Ver == 6)
                    {
                        szFilter += ";" + "NK_" + szHardware + "_*.bin";
                        //重灌工具用的 Image 格式: CE7_AM335x_201210150421.bin
                        szFilter += ";" + "CE7_" + szHardware + "_*.bin";
                    }
                }
                return szFilter;
            }  // get
        }

        public static bool IsSupportImage(string szImageName)
        {
            // A name such as "CE6_AM335x_001" splits into three parts, and its first two,
            // "CE6_AM335x", are searched as text inside Filter, ignoring case.
            string[] szCheck = Disk.File.Name(szImageName).Split('_');
            if (Str.Equ(szCheck[0], "RD")) return true;
            // Apart from the "RD" case, names with more or fewer than three parts are rejected.
            if (szCheck.Length == 3)
            {
                string szTemp = szCheck[0] + "_" + szCheck[1];
                if (Filter.IndexOf(szTemp, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }   // IsSupportImage

        public static bool UpgradeImage(string szImageName, ref string szResult)
        {
            // CPU types with no case keep this code, so the method returns false and szResult
            // names ERR_IMG_NOSUPPORT.
            Upgrade.ErrorCode Result = Upgrade.ErrorCode.ERR_IMG_NOSUPPORT;    //初始成錯誤碼
            switch (Platform.CPU)
            {
                case CPUType.AM35x:
                case CPUType.AM335x:
                case CPUType.AM3354:
                    Result = Upgrade.ARMImage(szImageName);
                    break;
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.PCA6773:
                    Result = Upgrade.X86Image(szImageName);
                    break;
            }   // switch

            // szResult always gets the code's name, on success too.
            szResult = Result.ToString();
            if (Result != Upgrade.ErrorCode.ERR_NOERROR)
            {
                return false;
            }

            return true;
        }   // public bool UpgradeImage(string szImageName, ref string szResult)

        public static bool Is3rdGenArmOS()
        {
            // Minor is compared on its own, whatever the major is: isVer7_0 is true for 7.41 but
            // false for 7.42 and for 6.50, so only the first makes an AM335X board return false.
            bool isVer7_0 = Platform.NKVer.Major <= 7 && Platform.NKVer.Minor <= 41;
            bool isVer6_0 = Platform.NKVer.Major <= 7 && Platform.NKVer.Minor <= 20;

            if (Platform.isAM335X && isVer7_0) return false;
            if (Platform.isAM35X && isVer6_0) return false;
            // Any other CPU, including non-ARM ones, counts as third generation.
            return true;
        }
    }
}
