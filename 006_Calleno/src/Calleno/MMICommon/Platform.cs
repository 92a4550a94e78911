/*
 * Detects and caches the controller's hardware at first use: CPU type, ARM or x86 platform, kernel
 * image version and screen resolution. It also wraps platform calls for rebooting and changing the
 * LCD resolution. All state is static. The static field m_Platform runs the private constructor,
 * which fills the other fields through ReadHardware, ReadNKInfo and GetResolution before any
 * static member is first used. The properties only read these cached values, so registry or screen
 * changes after start-up are not seen, except where SetLcdResolution updates the cached
 * resolution.
 */
using System;
using System.Windows.Forms;
using OpenNETCF.Win32;
using Calleno.MMICommon.PlatformEnum;
using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.NKVersionClass;
using System.Drawing;
namespace Calleno.MMICommon
{
    public class Platform
    {
        /// <summary>
        /// Flag passed to SetSystemPowerState by SoftReboot when the platform reboot call reports
        /// no support or failure.
        /// </summary>
        const Int32 POWER_STATE_RESET = 0x00800000;

        static CPUType m_CPUType;
        static PlatformType m_PlatformType;
        static NKVersion m_NKVer;
        static int m_nScrWidth;
        static int m_nScrHeight;
        static ScrResolution m_ScrResolution;
        static HW_ID m_HW_ID = HW_ID.Unknow;               
        /// <summary>
        /// Must stay after the other static fields. Field initializers run in textual order, so a
        /// field with an initializer declared after this one would overwrite what the constructor
        /// has just set.
        /// </summary>
        static Platform m_Platform = new Platform();

        /// <summary>
        /// Probes support by asking the platform API for the current LCD resolution; any result
        /// other than NoError means the resolution cannot be set. The returned width and height are
        /// discarded.
        /// </summary>
        public static bool isSupportSetLcdResolution()
        {
            PAPI_LcdResResult pres;
            uint outX = 0;
            uint outY = 0;

            pres = PlatformAPI.GetLcdResolution(ref outX, ref outY);

            if (pres != PAPI_LcdResResult.NoError)
                return false;

            else
                return true;
        }

        /// <summary>
        /// Only the three listed modes are passed to the platform API; Custom or any other value
        /// returns NotSupport without a call. The cached ScrResolution changes only on NoError,
        /// while nScrWidth and nScrHeight keep the values read at start-up.
        /// </summary>
        public static PAPI_LcdResResult SetLcdResolution(PlatformEnum.ScrResolution newResolution)
        {
            PAPI_LcdResResult pres = PAPI_LcdResResult.NotSupport;
            switch (newResolution)
            {
                case ScrResolution.E1024x768:
                    pres = PlatformAPI.SetLcdResolution(1024, 768);
                    break;
                case ScrResolution.E800x600:
                    pres = PlatformAPI.SetLcdResolution(800, 600);
                    break;
                case ScrResolution.E800x480:
                    pres = PlatformAPI.SetLcdResolution(800, 480);
                    break;
                default:
                    break;
            }
            if (pres == PAPI_LcdResResult.NoError)
            {
                m_ScrResolution = newResolution;
            }
            return pres;
        }

        /// <summary>
        /// Falls back to a reset through SetSystemPowerState only when the platform reboot reports
        /// S_NOSUPPORT or S_FAIL; any other status returns without a fallback.
        /// </summary>
        public static void SoftReboot()
        {
            PAPI_STATUS retVal = PlatformAPI.Reboot();
            if (retVal == PAPI_STATUS.S_NOSUPPORT || retVal == PAPI_STATUS.S_FAIL)
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        public static PlatformEnum.CPUType CPU
        {
            get
            {
                return Platform.m_CPUType;
            }
        }

        /// <summary>
        /// Set by ReadPlatformReg, which is skipped when WinOS.Ver is 5; in that case ReadHardware
        /// sets X86 directly.
        /// </summary>
        public static bool isARM
        {
            get
            {
                if (m_PlatformType == PlatformType.ARM)
                    return true;
                else
                    return false;
            }
        }

        public static bool isX86
        {
            get
            {
                if (m_PlatformType == PlatformType.X86)
                    return true;
                else
                    return false;
            }
        }

        public static bool isATOM
        {
            get
            {
                if (m_CPUType == CPUType.ATOM)
                    return true;
                else
                    return false;
            }
        }

        public static bool isLX
        {
            get
            {
                if (m_CPUType == CPUType.LX)
                    return true;
                else
                    return false;
            }
        }

        public static bool is6773
        {
            get
            {
                if (m_CPUType == CPUType.PCA6773)
                    return true;
                else
                    return false;
            }


        }

        /// <summary>
        /// True only for the _HHB hardware ID, the same test as isHHB.
        /// </summary>
        public static bool isSupportIOScan
        {
            get
            {
                if (m_HW_ID == HW_ID._HHB)
                    return true;
                else
                    return false;
            }
        }

        public static bool isAM35X
        {
            get
            {
                if (m_CPUType == CPUType.AM35x)
                    return true;
                else
                    return false;
            }
        }
        public static bool isAM335X
        {
            get
            {
                if (m_CPUType == CPUType.AM335x)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Reported as supported on every platform, with no hardware check.
        /// </summary>
        public static bool isSupportDiskWriteThrough
        {
            get
            {
                return true;
            }
        }

        public static bool isHHB
        {
            get
            {
                if (Platform.m_HW_ID == HW_ID._HHB)
                    return true;
                return false;
            }
        }

        public static NKVersion NKVer
        {
            get
            {
                return m_NKVer;
            }
        }

        public static ScrResolution ScrResolution
        {
            get
            {
                return m_ScrResolution;
            }
        }

        public static int nScrWidth
        {
            get
            {
                return m_nScrWidth;
            }
        }

        public static int nScrHeight
        {
            get
            {
                return m_nScrHeight;
            }
        }


        /// <summary>
        /// Runs once, through the m_Platform initializer. Any exception thrown by these readers
        /// escapes the static initializer as a TypeInitializationException, and every later use of
        /// Platform then fails.
        /// </summary>
        private Platform()
        {
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }

        /// <summary>
        /// When WinOS.Ver is 5, no platform API or registry is read: CPU is Unknow and the platform
        /// is X86. Otherwise the base-board ID from the platform API is tried first. Only an
        /// unrecognised ID falls back to the CPU value under the HARDWARE registry key.
        /// </summary>
        private void ReadHardware()
        {
            if (WinOS.Ver == 5)
            {
                m_CPUType = CPUType.Unknow;
                m_PlatformType = PlatformType.X86;
            }
            else
            {
                ReadPlatformReg();

                string szCPUId = "";
                int nIDSize = 0;
                PlatformAPI.GetBaseBoardID(ref szCPUId, 32, ref nIDSize);

                // Matching is exact and case-sensitive, so an ID such as "am335x" goes to the
                // registry fallback.
                switch (szCPUId)
                {
                    case "AM35x":
                        m_CPUType = CPUType.AM35x;
                        break;
                    case "AM335x":
                        m_CPUType = CPUType.AM335x;
                        break;
                    case "AM3354":
                        m_CPUType = CPUType.AM3354;
                        break;
                    default:
                        RegistryKey Reg_Hardware = Registry.LocalMachine.OpenSubKey("HARDWARE", true);
                        object r_value = Reg_Hardware.GetValue("CPU");
                        // If the registry has no CPU value, szCPUId keeps the base-board ID, which
                        // then fails every case below and yields Unknow.
                        if (r_value != null)
                            szCPUId = r_value.ToString();

                        switch (szCPUId)
                        {
                            case "IPC-N450-AD":
                            case "IPC-N450-AE":
                                m_CPUType = CPUType.ATOM;
                                break;
                            case "IPC-LX600":
                            case "IPC-LX800":
                            case "IPC-LX900":
                            case "STLX800":
                            case "STLX900":
                                m_CPUType = CPUType.LX;
                                break;
                            case "STVX800":
                                m_CPUType = CPUType.VX;
                                break;
                            case "PCA-6773":
                                m_CPUType = CPUType.PCA6773;
                                break;
                            default:
                                m_CPUType = CPUType.Unknow;
                                break;
                        }
                        break;
                }

                ReadHardwareID();
            }
        }

        /// <summary>
        /// Only the exact value "ARM" selects ARM; a missing value or any other text, including
        /// "arm", gives X86.
        /// </summary>
        private void ReadPlatformReg()
        {
            string szRegPlatform = "";

            RegistryKey Reg_Hardware = Registry.LocalMachine.OpenSubKey("Hardware", true);
            object r_valude = Reg_Hardware.GetValue("Platform");
            if (r_valude != null)
                szRegPlatform = r_valude.ToString();

            switch (szRegPlatform)
            {
                case "ARM":
                    m_PlatformType = PlatformType.ARM;
                    break;
                default:
                    m_PlatformType = PlatformType.X86;
                    break;
            }
        }

        /// <summary>
        /// The kernel version from the platform API is split into major and minor by hundreds, and
        /// the release and test numbers come from the Ident registry key. Missing registry values
        /// count as 0. For example, 620 with NKRelVer 3 gives NKVersion(6, 20, 3, 0).
        /// </summary>
        private void ReadNKInfo()
        {
            if (WinOS.Ver == 5)
            {
                m_NKVer = new NKVersion(0, 0, 0, 0);
            }
            else
            {
                int nKernelVer = 0;
                PlatformAPI.PlatformVersion(ref nKernelVer);

                RegistryKey Reg_Hardware = Registry.LocalMachine.OpenSubKey("Ident", false);

                int nKernelReleaseVer = 0;
                object rlse_valude = Reg_Hardware.GetValue("NKRelVer");
                if (rlse_valude != null)
                    nKernelReleaseVer = Convert.ToInt32(rlse_valude.ToString());

                int nKernelTestVer = 0;
                object test_valude = Reg_Hardware.GetValue("NKTestVer");
                if (test_valude != null)
                    nKernelTestVer = Convert.ToInt32(test_valude.ToString());

                m_NKVer = new NKVersion(nKernelVer / 100, nKernelVer % 100, nKernelReleaseVer, nKernelTestVer);
            }
        }

        private void ReadHardwareID()
        {
        }

        /// <summary>
        /// Only exact sizes map to a named mode: 800x600, 1024x768 and 800x480. Anything else, such
        /// as 1280x800, is Custom.
        /// </summary>
        private void GetResolution()
        {
            Rectangle res = Screen.PrimaryScreen.Bounds;
            m_nScrWidth = res.Width;
            m_nScrHeight = Screen.PrimaryScreen.Bounds.Height;

            if (m_nScrWidth == 800 && m_nScrHeight == 600)
            {
                m_ScrResolution = ScrResolution.E800x600;
            }
            else if (m_nScrWidth == 1024 && m_nScrHeight == 768)
            {
                m_ScrResolution = ScrResolution.E1024x768;
            }
            else if (m_nScrWidth == 800 && m_nScrHeight == 480)
            {
                m_ScrResolution = ScrResolution.E800x480;
            }
            else
            {
                m_ScrResolution = ScrResolution.Custom;
            }
        }

    }
}
