/*
 * Detects the hardware the program runs on and exposes it through static properties: CPU family,
 * ARM or X86, hardware ID, kernel version and screen resolution. A private instance created in a
 * static field initializer runs the detection once, on first use of the class, reading from the
 * platform API, the registry and the Cnc hardware object. On a desktop Win32 OS it falls back to
 * fixed values instead. It also routes backlight, reboot and temperature calls to whichever API
 * suits the detected CPU. IOScan runs a background thread that copies a block of PLC bits to and
 * from the board.
 */
using System;
using Calleno.OpenCNC;
using Calleno.MMICommon.NKVersionClass;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.PlatformEnum;
using System.Threading;
using OpenNETCF.Win32;

namespace Calleno.MMICommon
{
    /**
    * @brief 硬體平台的抽象
    */
    public class Platform
    {
        #region Breif Function
        /// <summary>
        /// Treats a successful read of the current LCD resolution as proof that the platform can
        /// set it; the width and height that are read are discarded.
        /// </summary>
        public static bool isSupportSetLcdResolution()
        {
            uint width = 0;
            uint height = 0;
            PAPI_LcdResResult res = PlatformAPI.GetLcdResolution(ref width, ref height);
            if (res != PAPI_LcdResResult.Ok)
            {
                return false;
            }
            return true;
        }

        /** 
        * @brief 設定 LCD 解析度
        * @param e_NewRes [in] ScrResolution 解析度
        * @return PAPI_LcdResResult 設定結果
        */
        public static PAPI_LcdResResult SetLcdResolution(ScrResolution newResolution)
        {
            // Any value other than the three fixed sizes, such as Custom, stays NotSupport and
            // nothing is sent to the platform.
            PAPI_LcdResResult result = PAPI_LcdResResult.NotSupport;
            switch (newResolution)
            {
                case ScrResolution.E1024x768:
                    result = PlatformAPI.SetLcdResolution(1024, 768);
                    break;
                case ScrResolution.E800x600:
                    result = PlatformAPI.SetLcdResolution(800, 600);
                    break;
                case ScrResolution.E800x480:
                    result = PlatformAPI.SetLcdResolution(800, 480);
                    break;
                default:
                    break;
            }
            // The cached resolution changes only when the platform reports success; nScrWidth and
            // nScrHeight keep the values read at startup.
            if (result == PAPI_LcdResResult.Ok)
            {
                m_ScrResolution = newResolution;
            }
            return result;
        }

        /**
        * @brief Turn on LCD backlight
        */
        public static void BackLightOn()
        {
            // ATOM, LX and VX boards drive the backlight through the Cnc hardware object, PCA-6773
            // boards are left alone, and every other CPU, including Unknow, uses the platform API.
            switch (CPU)
            {
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.VX:
                    {
                        Cnc.Hardware.OnPanelBacklight();
                        break;
                    }
                case CPUType.PCA6773:
                    //Do Nothing
                    break;
                default:
                    PlatformAPI.BackLightOn();
                    break;
            }
        }
        /**
        * @brief Turn off LCD backlight
        */
        public static void BackLightOff()
        {
            // While RD.isRdMode is set, the backlight is never switched off.
            if (RD.isRdMode)
            {
                return;
            }
            switch (CPU)
            {
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.VX:
                    {
                        Cnc.Hardware.OffPanelBacklight();
                        break;
                    }
                case CPUType.PCA6773:
                    //Do Nothing
                    break;
                default:
                    PlatformAPI.BackLightOff();
                    break;
            }
        }
        /**
        * @brief Turn on Cnc LCD backlight
        */
        public static void CncBackLightOn()
        {
            Cnc.Hardware.OnPanelBacklight();
        }
        /**
        * @brief Turn off Cnc LCD backlight
        */
        public static void CncBackLightOff()
        {
            Cnc.Hardware.OffPanelBacklight();
        }
        #endregion
        #region SoftReboot
        /** 
         * @brief 執行系統Reboot
         */
        public static void SoftReboot()
        {
            // Only S_NOSUPPORT and S_FAIL trigger the fallback reset through SetSystemPowerState;
            // any other status is taken to mean the reboot has been started.
            PAPI_STATUS status = PlatformAPI.Reboot();
            if (status == PAPI_STATUS.S_NOSUPPORT || status == PAPI_STATUS.S_FAIL)
            {
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }
        }

        /// <summary>
        /// Power state flag passed to SetSystemPowerState to request a reset.
        /// </summary>
        private const int POWER_STATE_RESET = 0x00800000;
        #endregion
        #region 讀取平台/硬體資訊
        /** 
        * @brief 取得 CPU 類型
        * @return CPUType 類型
        */
        public static CPUType CPU
        {
            get
            {
                return m_CPUType;
            }
        }
        /** 
        * @brief 是否為 ARM 平台
        * @return boolean 
        */
        public static bool isARM
        {
            get
            {
                if (m_PlatformType == PlatformType.ARM)
                {
                    return true;
                }
                return false;
            }
        }
        /** 
        * @brief 是否為 X86 平台
        * @return boolean 
        */
        public static bool isX86
        {
            get
            {
                if (m_PlatformType == PlatformType.X86)
                {
                    return true;
                }
                return false;
            }
        }
        /**
        * @brief 是否為 ATOM CPU
        */
        public static bool isATOM
        {
            get
            {
                if (m_CPUType == CPUType.ATOM)
                {
                    return true;
                }
                return false;
            }
        }
        /**
        * @brief 是否為 LX CPU
        */
        public static bool isLX
        {
            get
            {
                if (m_CPUType == CPUType.LX)
                {
                    return true;
                }
                return false;
            }
        }
        /**
        * @brief 是否為PCA-6773 板子
        */
        public static bool is6773
        {
            get
            {
                if (m_CPUType == CPUType.PCA6773)
                {
                    return true;
                }
                return false;
            }
        }
        /**
        * @brief 是否支援I/O自動掃描
        */
        public static bool isSupportIOScan
        {
            get
            {
                // Same test as isHHB: only HHB handheld hardware supports the I/O scan, and
                // IOScan.Init checks this before starting its thread.
                if (m_HW_ID == HW_ID._HHB)
                {
                    return true;
                }
                return false;
            }
        }
        public static bool isAM35X
        {
            get
            {
                if (m_CPUType == CPUType.AM35x)
                {
                    return true;
                }
                return false;
            }
        }
        public static bool isAM335X
        {
            get
            {
                if (m_CPUType == CPUType.AM335x)
                {
                    return true;
                }
                return false;
            }
        }
        /**
        * @brief 是否支援Disk寫入保護機制
        */
        public static bool isSupportDiskWriteThrough
        {
            get
            {
                // Fixed to false on every platform.
                return false;
            }
        }

        /**
        * @brief 是否為HHB手提式
        */
        public static bool isHHB
        {
            get
            {
                if (m_HW_ID == HW_ID._HHB)
                {
                    return true;
                }
                return false;
            }
        }

        /** 
        * @brief 取得CPU溫度
        * @return int CPU溫度
        */
        public static int CPUTemperature
        {
            get
            {
                // On a desktop Win32 OS the reading comes from the Cnc hardware object, and
                // elsewhere from the platform API, where a failed read returns 0, so 0 cannot be
                // told apart from a real zero reading.
                if (WinOS.Ver == WinOS.WinOSVer.Win32)
                {
                    return Cnc.Hardware.CPUTemperature;
                }
                int temper = 0;
                PAPI_STATUS ret = PlatformAPI.GetCpuTemperture(ref temper);
                if (ret == PAPI_STATUS.S_OK)
                {
                    return temper;
                }
                return 0;
            }
        }

        public static int RemoteCPUTemperature
        {
            get
            {
                // Reads the Cnc hardware object on every OS, unlike CPUTemperature, which uses it
                // only on Win32.
                return Cnc.Hardware.CPUTemperature;
            }
        }

        public static int RemoteSystemTemperature
        {
            get
            {
                return Cnc.Hardware.SystemTemperature;
            }
        }


        /** 
        * @brief 取得 Platform Version
        * @return NKVersion 
        */
        public static NKVersion NKVer
        {
            get
            {
                return m_NKVer;
            }
        }

        /** 
        * @brief 讀取現在螢幕解析度
        * @return ScrResolution 解析度
        */
        public static ScrResolution ScrResolution
        {
            get
            {
                return m_ScrResolution;
            }
        }

        /**
        * @brief 螢幕寬
        * @return Int 解析度寬
        */
        public static int nScrWidth
        {
            get
            {
                return m_nScrWidth;
            }
        }
        /**
        * @brief 螢幕高
        * @return Int 解析度高
        */
        public static int nScrHeight
        {
            get
            {
                return m_nScrHeight;
            }
        }
        /// <summary>
        /// Private, so the only instance is the one held in m_Platform; its three reads fill the
        /// static fields that the properties return.
        /// </summary>
        private Platform()
        {
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }
        /// <summary>
        /// Static initializers run in textual order, so this one must stay above m_Platform; placed
        /// below it, it would reset the ID read by the constructor back to Unknow. The same holds
        /// for any initializer added to the fields below m_Platform.
        /// </summary>
        private static HW_ID m_HW_ID = HW_ID.Unknow;
        private static CPUType m_CPUType;
        private static PlatformType m_PlatformType;
        private static NKVersion m_NKVer;
        /// <summary>
        /// Creating the instance here runs all detection once, when the class is first used.
        /// </summary>
        private static Platform m_Platform = new Platform();
        private static int m_nScrWidth;
        private static int m_nScrHeight;
        private static ScrResolution m_ScrResolution;

        private void ReadHardware()
        {
            // On a desktop PC no hardware ID is read, so m_HW_ID stays Unknow and isHHB and
            // isSupportIOScan are false.
            if (WinOS.Ver == WinOS.WinOSVer.Win32)
            {
                //在PC上
                m_CPUType = CPUType.Unknow;
                m_PlatformType = PlatformType.X86;
                return;
            }
            //從Reg中讀出 ARM or X86
            ReadPlatformReg();

            string szCPUName = "";
            int cchCPUName = 0;
            // The base-board ID is checked first, with a 32-character limit; the AM parts read
            // their hardware ID and return at once, without consulting the main-board name.
            PlatformAPI.GetBaseBoardID(ref szCPUName, 32, ref cchCPUName);
            switch (szCPUName)
            {
                case "AM35x":
                    {
                        m_CPUType = CPUType.AM35x;
                        ReadHardwareID();
                        return;
                    }
                case "AM335x":
                    {
                        m_CPUType = CPUType.AM335x;
                        ReadHardwareID();
                        return;
                    }
                case "AM3354":
                    {
                        m_CPUType = CPUType.AM3354;
                        ReadHardwareID();
                        return;
                    }
            }

            // Boards not named by the base-board ID are told apart by the Cnc main-board name; a
            // name not listed gives Unknow, and the hardware ID is read in every case.
            szCPUName = Cnc.Hardware.MainBoardPlatformName;
            switch (szCPUName)
            {
                case "IPC-N450-AE":
                case "IPC-N450-AD":
                    {
                        m_CPUType = CPUType.ATOM;
                        break;
                    }
                case "STLX800":
                case "STLX900":
                case "IPC-LX600":
                case "IPC-LX800":
                case "IPC-LX900":
                    {
                        m_CPUType = CPUType.LX;
                        break;
                    }
                case "STVX800":
                    {
                        m_CPUType = CPUType.VX;
                        break;
                    }
                case "PCA-6773":
                    {
                        m_CPUType = CPUType.PCA6773;
                        break;
                    }
                default:
                    {
                        m_CPUType = CPUType.Unknow;
                        break;
                    }
            }

            ReadHardwareID();
        }
        /**
        * @brief 從Reg中讀出平台為 ARM or X86
        */
        private void ReadPlatformReg()
        {
            string Platform = "";
            RegistryKey hkline = Registry.LocalMachine.OpenSubKey("Hardware", true);
            object obj = hkline.GetValue("Platform");
            if (obj != null)
            {
                Platform = obj.ToString();
            }
            // Only the exact string "ARM" selects ARM; a missing value or any other text gives
            // X86.
            switch (Platform)
            {
                case "ARM":
                    {
                        m_PlatformType = PlatformType.ARM;
                        break;
                    }
                default:
                    {
                        m_PlatformType = PlatformType.X86;
                        break;
                    }
            }
        }
        private void ReadNKInfo()
        {
            if (WinOS.Ver == WinOS.WinOSVer.Win32)
            {
                //在PC上
                m_NKVer = new NKVersionClass.NKVersion(0, 0, 0, 0);

                return;
            }

            int nMajorMinorVersion = 0;
            PlatformAPI.PlatformVersion(ref nMajorMinorVersion);
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Ident", false);

            // Release and test numbers come from the Ident registry key as strings converted to
            // int; a missing value leaves 0.
            int RelVer = 0;
            object obj = hklm.GetValue("NKRelVer");
            if (obj != null)
            {
                RelVer = Convert.ToInt32(obj.ToString());
            }
            int nkTestVer = 0;
            obj = hklm.GetValue("NKTestVer");
            if (obj != null)
            {
                nkTestVer = Convert.ToInt32(obj.ToString());
            }
            // The platform version packs major and minor into one number, so 702 gives major 7 and
            // minor 2.
            m_NKVer = new NKVersion(nMajorMinorVersion / 100, nMajorMinorVersion % 100, RelVer, nkTestVer);
        }
        private void ReadHardwareID()
        {
            UInt32 nHW_ID = UInt32.MaxValue;
            PAPI_STATUS status = PlatformAPI.GetHW_ID(ref nHW_ID);
            // Only S_NOSUPPORT stops here; for other statuses the value left by the call is
            // matched below, and a value with no case leaves m_HW_ID unchanged.
            if (status == PAPI_STATUS.S_NOSUPPORT)
            {
                return;
            }
            switch (nHW_ID)
            {
                case 0x00: //for 3A6A V1
                    {
                        m_HW_ID = HW_ID._3A6Av1;
                        break;
                    }
                case 0x10: //for 3A6A V2
                    {
                        m_HW_ID = HW_ID._3A6Av2;
                        break;
                    }
                case 0x01: //for 3B6B V1
                    {
                        m_HW_ID = HW_ID._3B6Bv1;
                        break;
                    }
                case 0x11: //for 3B6B V2
                    {
                        m_HW_ID = HW_ID._3B6Bv2;
                        break;
                    }
                case 0x02: //for 30GM
                    {
                        m_HW_ID = HW_ID._30GM;
                        break;
                    }
                case 0x03: //for HHB
                    {
                        m_HW_ID = HW_ID._HHB;
                        break;
                    }
                case 0x04: //for 21A
                    {
                        m_HW_ID = HW_ID._21A;
                        break;
                    }
                case 0x05: //for 11B
                    {
                        m_HW_ID = HW_ID._11B;
                        break;
                    }
                case 0x06: //for 22A
                    {
                        m_HW_ID = HW_ID._22A;
                        break;
                    }
                case 0x07: //for EHMC_M3
                    {
                        m_HW_ID = HW_ID._EHMC_M3;
                        break;
                    }
                case 0x0B: //for EHMC_M4
                    {
                        m_HW_ID = HW_ID._EHMC_M2;
                        break;
                    }
                default:
                    break;
            }

        }
        /** 
        * @brief 讀取現在螢幕解析度
        * @return ScrResolution 解析度
        */
        private void GetResolution()
        {
            // Width and height are kept as read even when they match none of the known sizes.
            m_nScrWidth = Screen.PrimaryScreen.Bounds.Width;
            m_nScrHeight = Screen.PrimaryScreen.Bounds.Height;

            // Only exact matches map to a named resolution; for example, 1280x800 falls through to
            // Custom.
            if (m_nScrWidth == 800 && m_nScrHeight == 600)
            {
                m_ScrResolution = ScrResolution.E800x600;
                return;
            }
            if (m_nScrWidth == 1024 && m_nScrHeight == 768)
            {
                m_ScrResolution = ScrResolution.E1024x768;
                return;
            }
            if (m_nScrWidth == 800 && m_nScrHeight == 480)
            {
                m_ScrResolution = ScrResolution.E800x480;
                return;
            }
            m_ScrResolution = ScrResolution.Custom;
        }

        #endregion
        #region I/O自動掃描
        /**
        * @brief 擴充I/O自動掃描功能
        */
        internal class IOScan
        {
            private static Thread m_Thread;

            /**
            * @brief 初始化
            */
            public static void Init()
            {
                // The thread starts only on HHB hardware; elsewhere Init does nothing.
                if (!Platform.isSupportIOScan) return;

                m_Thread = new Thread(new ThreadStart(Task));
                m_Thread.Priority = ThreadPriority.AboveNormal;
                // As a background thread it does not keep the process alive, which matters because
                // Task never returns.
                m_Thread.IsBackground = true;

                m_Thread.Start();
            }

            /**
            * @brief 執行緒
            */
            private static void Task()
            {
                //Bit數
                const int START_bit = 232;
                // The exchange covers 36 PLC bits starting at bit 232, the same range for outputs
                // and inputs.
                const int NUM_IO_bit = 36;
                //陣列
                byte[] buffLastOutput;
                byte[] buffInput = new byte[NUM_IO_bit];

                //宣告與抓取OBit資料
                buffLastOutput = Cnc.PLC.OBit.Dump(START_bit, NUM_IO_bit);

                // Each pass sends the last output bits to the board and takes back the input bits,
                // then writes those into the PLC input bits. It then dumps the outputs again and
                // sends them at once, so new outputs reach the board without waiting for the 10 ms
                // pause. The inputs returned by that second exchange are overwritten by the next
                // pass before being stored.
                while (true)
                {
                    PlatformAPI.IOBitArray(ref buffInput, buffLastOutput);
                    Cnc.PLC.IBit.Put(START_bit, NUM_IO_bit, buffInput);

                    buffLastOutput = Cnc.PLC.OBit.Dump(START_bit, NUM_IO_bit);

                    PlatformAPI.IOBitArray(ref buffInput, buffLastOutput);
                    Thread.Sleep(10);
                }


            }
        }
        #endregion

    }
}
