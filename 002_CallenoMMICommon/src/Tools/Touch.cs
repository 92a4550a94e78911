/*
 * Keeps the Windows CE touch-driver registry entries in line with the machine's configured touch
 * type. Initial runs at startup. It hides the cursor except on Inch17 panels. It then either
 * disables the x86 touch drivers when touch is off, or calls ModifyTouchDriverSetting. On ARM,
 * that method sets the touch DriverName. On x86, it enables one driver key under Drivers\BuiltIn
 * after disabling the competing ones. A driver is disabled by setting its Port or Context to 0,
 * not by deleting its key. The matching Add_ method later sets that value back, or writes the full
 * set of values when no usable key exists yet.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;
using System.Xml.Serialization;
using SYMERIX.OpenInstaller.Utility;
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    public class Touch
    {
        /// --------------------------------------Registry Key------------------------------        
        #region Const
        // Touch type
        private const uint Touch_COM1 = 0x01;
        /// <summary>
        /// COM port and protocol values are passed to Add_PMSer, which stores them as Port and
        /// pmode. The COM and protocol constants share numbers; for example, COM1 and PM9000 are
        /// both 1.
        /// </summary>
        private const uint Touch_COM4 = 0x04;
        private const uint Touch_PM9000 = 0x01;
        private const uint Touch_PM6000 = 0x03;

        // Registry key
        private const string REG_BUILDIN_PATH = @"Drivers\BuiltIn";
        /// <summary>
        /// Subkey names under Drivers\BuiltIn for the Dmc9x00 driver, together with the value names
        /// its loader entry uses.
        /// </summary>
        private const string REG_DMC9X00_PATH = @"Dmc9x00";
        private const string REG_INDEX = @"Index";
        private const string REG_DLL = @"Dll";
        private const string REG_PREFIX = @"Prefix";
        private const string REG_ORDER = @"Order";
        private const string REG_PORT = @"Port";
        private const string REG_PMODE = @"pmode";
        private const string REG_CAX1 = @"cax1";
        private const string REG_CAY1 = @"cay1";
        private const string REG_CAX2 = @"cax2";
        private const string REG_CAY2 = @"cay2";

        // Touchkit Driver
        private const string REG_DRIVERS_PATH = @"Drivers";
        /// <summary>
        /// TouchKit under Drivers holds the driver's tuning values. TouchKit1 under Drivers\BuiltIn
        /// holds its loader entry: Dll, Order, Prefix, Index and Context.
        /// </summary>
        private const string REG_TOUCHKIT_PATH = @"TouchKit";
        private const string REG_TOUCHKIT1_PATH = @"TouchKit1";
        private const string REG_RBSIZE = @"RBSIZE";
        private const string REG_RBTIME = @"RBTIME";
        private const string REG_FLAGS = @"FLAGS";
        private const string REG_ZFILTERTHRESHOLD = @"ZFilterThreshold";
        private const string REG_ZFILTERBOUND = @"ZFilterBound";
        private const string REG_SOUNDTYPE = @"SoundType";
        private const string REG_CONTEXT = @"Context";

        // COMxProtocol
        private const string REG_PMSer_PATH = @"PMSer";
        /// <summary>
        /// Value names inside the BuiltIn\PMSer key.
        /// </summary>
        private const string REG_PMSer_PROTOCOL = @"Protocol";
        private const string REG_PMSer_BAUDRATE = @"Baudrate";
        private const string REG_PMSer_MINADX = @"MinADX";
        private const string REG_PMSer_MINADY = @"MinADY";
        private const string REG_PMSer_MAXADX = @"MaxADX";
        private const string REG_PMSer_MAXADY = @"MaxADY";

        #endregion

        //------------------
        [DllImport("coredll.dll", EntryPoint = "TouchCalibrate", SetLastError = true)]
        private static extern bool TouchCalibrate();

        /// <summary>
        /// Hiding the cursor does not depend on the enable flag. Only the Inch17 type keeps it
        /// visible, and Inch17 also skips the disable branch and goes to ModifyTouchDriverSetting.
        /// </summary>
        public static void Initial()
        {
            if(Machine.Param.TouchType != TouchDef.ENUM.Inch17)
                WinApi.ShowCursor(false);

            if (!Machine.Param.isTouchEnable &&
                Machine.Param.TouchType != TouchDef.ENUM.Inch17)
            {
                // Drivers are disabled only if at least one x86 driver key has a Dll value. On OS
                // version 6 or later PMSer is turned off, otherwise Dmc9x00. TouchKit is turned
                // off in both cases.
                if (isx86TouchExist())       // ArmMachine no use this.
                {                    
                    if (WinOS.Ver >= 6)
                        Remove_PMSer();
                    else 
                        Remove_Dmc9x00();
                    
                    Remove_TouchKit();
                }
            }
            else ModifyTouchDriverSetting();
        }

        /// <summary>
        /// Both platform checks are evaluated, so a platform reporting both ARM and x86 would run
        /// both updates, and one reporting neither changes nothing.
        /// </summary>
        public static void ModifyTouchDriverSetting()
        {
            if (Platform.isARM)
                ARMModifyTouchSetting();

            if (Platform.isX86)
                x86ModifyTouchSetting();
        }

        /// <summary>
        /// For WinOS.Ver 6 and below, launches \Windows\calibrate.exe and reports false when
        /// CreateProcess returns 0. Above 6, calls coredll's TouchCalibrate and returns true
        /// whatever that call returns.
        /// </summary>
        public static bool DoTouchCalibration()
        {
            int ret = 0;

            if (WinOS.Ver <= 6) 
            {
                ret = WinApi.CreateProcess("\\Windows\\calibrate.exe", "", 
                    IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, 
                    IntPtr.Zero, IntPtr.Zero, null);
            }
            else
            {
                TouchCalibrate();

                return true;
            }     
            if (ret == 0) 
                return false;

            return true;
        }

        /// <summary>
        /// The ARM test is whether the TOUCH device-map key opens. The x86 test is whether any
        /// known driver key has a Dll value. Any other platform is assumed to have touch.
        /// </summary>
        private static bool isTouchExist()
        {	
            if (Platform.isARM)
                return isARMTouchExist();

            return Platform.isX86 ? isx86TouchExist() : true;
        }

        private static bool isARMTouchExist()
        {
            RegistryKey hklm;

            hklm = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\TOUCH", true);
            if (hklm == null)
                return false;
  
            return true;
        }

        /// <summary>
        /// A driver counts as present when its key under Drivers\BuiltIn has a Dll value. Keys
        /// disabled through Port or Context keep their Dll, so they still count.
        /// </summary>
        private static bool isx86TouchExist()
        {
            RegistryKey DMC9x00, TouchKit1, PMSer;
            Object DMC9x00_DLL = null;
            Object TouchKit1_DLL = null;
            Object PMSer_DLL = null;

            TouchKit1 = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + @"\" + 
                                                         REG_TOUCHKIT1_PATH, true);
            if (TouchKit1 != null)
                TouchKit1_DLL = TouchKit1.GetValue(REG_DLL);

            DMC9x00 = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + @"\" + 
                                                       REG_DMC9X00_PATH, true);
            if (DMC9x00 != null)
                DMC9x00_DLL = DMC9x00.GetValue(REG_DLL);


            PMSer = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + @"\" + 
                                                     REG_PMSer_PATH, true);
            if (PMSer != null)
                PMSer_DLL = PMSer.GetValue(REG_DLL);

            if (PMSer_DLL == null && TouchKit1_DLL == null && DMC9x00_DLL == null)
                return false;

            return true;
        }
        
        /// <summary>
        /// Only the PMXXXX and TouchKit types change DriverName. Other types leave it as it is, but
        /// the key is still flushed and closed.
        /// </summary>
        private static void ARMModifyTouchSetting()
        {
            RegistryKey hklm;
       
            hklm = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\TOUCH", true);
            if (hklm == null)
                return;

            switch (Machine.Param.TouchType)
            {
                case TouchDef.ENUM.PMXXXX:
                    hklm.SetValue("DriverName", "pm-tchproxy.dll");
                    break;

                case TouchDef.ENUM.TouchKit:
                    hklm.SetValue("DriverName", "Touch.dll");
                    break;
            }

            hklm.Flush();
            hklm.Close();
        }
        
        /// <summary>
        /// Each case selects one driver, and the Add_ method it calls disables the others first.
        /// PMXXXX uses PMSer on COM4 on OS version 6 or later, and Dmc9x00 on earlier versions.
        /// Types without a case leave the registry untouched.
        /// </summary>
        private static void x86ModifyTouchSetting()
        {
            switch (Machine.Param.TouchType)
            {
                case TouchDef.ENUM.PMXXXX:
                    if (WinOS.Ver >= 6)
                        Add_PMSer(Touch_COM4, Touch_PM9000);
                    else 
                        Add_Dmc9x00(); 
                    break;

                case TouchDef.ENUM.TouchKit:
                    Add_TouchKit();
                    break;

                case TouchDef.ENUM.IntelliSys:
                    Add_PMSer(Touch_COM1, Touch_PM9000);
                    break;

                case TouchDef.ENUM.PMXXXX_240:
                    Add_PMSer(Touch_COM1, Touch_PM6000);
                    break;
            }
        }
        /// Add/Remove Func for X86 
        private static void Add_Dmc9x00()
        {
            // Disables TouchKit first so that only one driver is active. An existing Dmc9x00 key
            // is re-enabled with Port 1 and returns early; this undoes Remove_Dmc9x00, which sets
            // Port 0.
            RegistryKey hklm, Dmc9x00;

            Remove_TouchKit();
            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);

            Dmc9x00 = hklm.OpenSubKey(REG_DMC9X00_PATH, true);

            if (Dmc9x00 != null) 	// registry key has exist, modify port only.
            {   
                Dmc9x00.SetValue(REG_PORT, 1); 
                Dmc9x00.Flush();
                hklm.Flush();
                Dmc9x00.Close();                
                hklm.Close();
                return;
            }

            if (Dmc9x00 == null)
                Dmc9x00 = hklm.CreateSubKey(REG_DMC9X00_PATH);
            
            // From here the key is new. Each value is written only when it is missing or differs
            // from the fixed value, so running this again changes nothing. The cax and cay values
            // are fixed numbers written as given.
            object val = Dmc9x00.GetValue(REG_INDEX);
            if ( (val == null) ||  (Convert.ToInt32(val) != 8) )
                Dmc9x00.SetValue(REG_INDEX, 8);

            val = Dmc9x00.GetValue(REG_DLL);
            if ((val == null) || (Convert.ToString(val) != "dmc9x00.dll"))
                Dmc9x00.SetValue(REG_DLL, "dmc9x00.dll");

            val = Dmc9x00.GetValue(REG_PREFIX);
            if ((val == null) || (Convert.ToString(val) != "SRM"))
                Dmc9x00.SetValue(REG_PREFIX, "SRM");

            val = Dmc9x00.GetValue(REG_ORDER);
            if ((val == null) || (Convert.ToInt32(val) != 4))
                Dmc9x00.SetValue(REG_ORDER, 4);

            val = Dmc9x00.GetValue(REG_PORT);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                Dmc9x00.SetValue(REG_PORT, 1);

            val = Dmc9x00.GetValue(REG_PMODE);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                Dmc9x00.SetValue(REG_PMODE, 1);

            val = Dmc9x00.GetValue(REG_CAX1);
            if ((val == null) || (Convert.ToInt32(val) != 4672))
                Dmc9x00.SetValue(REG_CAX1, 4672);

            val = Dmc9x00.GetValue(REG_CAY1);
            if ((val == null) || (Convert.ToInt32(val) != 11344))
                Dmc9x00.SetValue(REG_CAY1, 11344);

            val = Dmc9x00.GetValue(REG_CAX2);
            if ((val == null) || (Convert.ToInt32(val) != 55984))
                Dmc9x00.SetValue(REG_CAX2, 55984);

            val = Dmc9x00.GetValue(REG_CAY2);
            if ((val == null) || (Convert.ToInt32(val) != 58016))
                Dmc9x00.SetValue(REG_CAY2, 58016);

            Dmc9x00.Flush();
            hklm.Flush();
            Dmc9x00.Close();
            hklm.Close();
        }

        /// <summary>
        /// The competing driver is disabled according to OS version, PMSer on 6 or later and
        /// Dmc9x00 before. This mirrors the choice in Initial and x86ModifyTouchSetting.
        /// </summary>
        private static void Add_TouchKit()
        {
            RegistryKey hklm, TouchKit, TouchKit1;
            object val;

            if (WinOS.Ver >= 6) Remove_PMSer();
            else                Remove_Dmc9x00();

            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            TouchKit1 = hklm.OpenSubKey(REG_TOUCHKIT1_PATH, true);

            // The short path needs both the key and its Dll value. A TouchKit1 key without Dll
            // stays open and is reused for the full setup below.
            if (TouchKit1 != null)
            {   // if key has been exist, enable context only.
                val = TouchKit1.GetValue(REG_DLL);
                if (val != null)
                {
                    TouchKit1.SetValue(REG_CONTEXT, 1);
                    TouchKit1.Flush();
                    hklm.Flush();
                    TouchKit1.Close();                    
                    hklm.Close();
                    return;
                }
            }

            // Tuning values go under Drivers\TouchKit first. The loader entry in BuiltIn\TouchKit1
            // is written afterwards, with Context 1 so the driver is enabled.
            RegistryKey Drivers = Registry.LocalMachine.OpenSubKey(REG_DRIVERS_PATH, true);

            TouchKit = Drivers.OpenSubKey(REG_TOUCHKIT_PATH, true);
            if (TouchKit == null) 
                TouchKit = Drivers.CreateSubKey(REG_TOUCHKIT_PATH);

            val = TouchKit.GetValue(REG_RBSIZE);
            if ((val == null) || (Convert.ToInt32(val) != 2048))
                TouchKit.SetValue(REG_RBSIZE, 2048);

            val = TouchKit.GetValue(REG_RBTIME);
            if ((val == null) || (Convert.ToInt32(val) != 10000000))
                TouchKit.SetValue(REG_RBTIME, 10000000);

            val = TouchKit.GetValue(REG_FLAGS);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                TouchKit.SetValue(REG_FLAGS, 1);

            val = TouchKit.GetValue(REG_ZFILTERTHRESHOLD);
            if ((val == null) || (Convert.ToInt32(val) != 2048))
                TouchKit.SetValue(REG_ZFILTERTHRESHOLD, 2048);

            val = TouchKit.GetValue(REG_ZFILTERBOUND);
            if ((val == null) || (Convert.ToInt32(val) != 0x00100001))
                TouchKit.SetValue(REG_ZFILTERBOUND, 0x00100001);

            val = TouchKit.GetValue(REG_SOUNDTYPE);
            if ((val == null) || (Convert.ToInt32(val) != 0))
                TouchKit.SetValue(REG_SOUNDTYPE, 0);

            Drivers.Flush();
            TouchKit.Flush();
            Drivers.Close();
            TouchKit.Close();

            // The key is created here only when the earlier OpenSubKey found none.
            if (TouchKit1 == null) 
                TouchKit1 = hklm.CreateSubKey(REG_TOUCHKIT1_PATH);

            val = TouchKit1.GetValue(REG_DLL);
            if ((val == null) || (Convert.ToString(val) != "TouchKit.dll"))
                TouchKit1.SetValue(REG_DLL, "TouchKit.dll");

            val = TouchKit1.GetValue(REG_ORDER);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                TouchKit1.SetValue(REG_ORDER, 1);

            val = TouchKit1.GetValue(REG_PREFIX);
            if ((val == null) || (Convert.ToString(val) != "TKT"))
                TouchKit1.SetValue(REG_PREFIX, "TKT");

            val = TouchKit1.GetValue(REG_INDEX);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                TouchKit1.SetValue(REG_INDEX, 1);

            val = TouchKit1.GetValue(REG_CONTEXT);
            if ((val == null) || (Convert.ToInt32(val) != 1))
                TouchKit1.SetValue(REG_CONTEXT, 1);

            hklm.Flush();
            TouchKit1.Flush();
            hklm.Close();
            TouchKit1.Close();
        }

        /// <summary>
        /// Disables TouchKit first. An existing PMSer key with a Dll value only has its Port and
        /// pmode updated to the requested COM port and protocol. Otherwise the key is created or
        /// completed below.
        /// </summary>
        private static void Add_PMSer(uint ComPort, uint Protocol)
        {
            RegistryKey hklm, PMSer;

            Remove_TouchKit();
            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            PMSer = hklm.OpenSubKey(REG_PMSer_PATH, true);

            // registry key not exist
            if (PMSer == null)  PMSer = hklm.CreateSubKey(REG_PMSer_PATH);
            else
            {   // registry key exist, key dll exist
                Object val = PMSer.GetValue(REG_DLL);
                if (val != null)
                {
                    PMSer.SetValue(REG_PORT, ComPort);
                    PMSer.SetValue(REG_PMODE, Protocol);
                    PMSer.Flush();
                    hklm.Flush();
                    PMSer.Close();
                    hklm.Close();

                    return;
                }
            }
            // Each value is written only when it is missing or differs. Port takes the ComPort
            // argument. Index, Dll, Prefix, Order, Baudrate and the MinAD/MaxAD values are fixed
            // constants.
            object tmp = PMSer.GetValue(REG_INDEX);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 2))
                PMSer.SetValue(REG_INDEX, 2);

            tmp = PMSer.GetValue(REG_DLL);
            if ((tmp == null) || (Convert.ToString(tmp) != "pmser.dll"))
                PMSer.SetValue(REG_DLL, "pmser.dll");

            tmp = PMSer.GetValue(REG_PREFIX);
            if ((tmp == null) || (Convert.ToString(tmp) != "PMT"))
                PMSer.SetValue(REG_PREFIX, "PMT");

            tmp = PMSer.GetValue(REG_ORDER);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 3))
                PMSer.SetValue(REG_ORDER, 3);

            tmp = PMSer.GetValue(REG_PORT);
            if ((tmp == null) || (Convert.ToInt32(tmp) != ComPort))
                PMSer.SetValue(REG_PORT, ComPort);

            tmp = PMSer.GetValue(REG_PMSer_PROTOCOL);
            if ((tmp == null) || (Convert.ToInt32(tmp) != Protocol))
                PMSer.SetValue(REG_PMODE, Protocol);

            tmp = PMSer.GetValue(REG_PMSer_BAUDRATE);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 19200))
                PMSer.SetValue(REG_PMSer_BAUDRATE, 19200);

            tmp = PMSer.GetValue(REG_PMSer_MINADX);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 51))
                PMSer.SetValue(REG_PMSer_MINADX, 51);

            tmp = PMSer.GetValue(REG_PMSer_MINADY);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 103))
                PMSer.SetValue(REG_PMSer_MINADY, 103);

            tmp = PMSer.GetValue(REG_PMSer_MAXADX);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 888))
                PMSer.SetValue(REG_PMSer_MAXADX, 888);

            tmp = PMSer.GetValue(REG_PMSer_MAXADY);
            if ((tmp == null) || (Convert.ToInt32(tmp) != 937))
                PMSer.SetValue(REG_PMSer_MAXADY, 937);

            PMSer.Flush();
            hklm.Flush();
            PMSer.Close();
            hklm.Close();
        }

        /// <summary>
        /// Setting Port to 0 keeps the key and its Dll, so isx86TouchExist still reports the driver
        /// and Add_Dmc9x00 takes its short path. If the key is absent, the method just closes
        /// BuiltIn.
        /// </summary>
        private static void Remove_Dmc9x00()
        {
            RegistryKey hklm, Dmc9x00;

            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            Dmc9x00 = hklm.OpenSubKey(REG_DMC9X00_PATH, true);

            if (Dmc9x00 != null)  // remove 'Port' bcz 'dmc9x00.dll' controls device state(enable/disable).
            {                
                Dmc9x00.SetValue(REG_PORT, 0);
                Dmc9x00.Flush();
                hklm.Flush();
                Dmc9x00.Close();
            }
            hklm.Close();
        }

        /// <summary>
        /// Setting Context to 0 keeps the key and Dll, so Add_TouchKit can re-enable it with
        /// Context 1 without rewriting the other values.
        /// </summary>
        private static void Remove_TouchKit()
        {
            RegistryKey hklm, TouchKit1;

            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            TouchKit1 = hklm.OpenSubKey(REG_TOUCHKIT1_PATH, true);

            if (TouchKit1 != null)
            {   // remove 'Context' bcz 'Touchkit.dll' manipulate device state.
                TouchKit1.SetValue(REG_CONTEXT, 0);
                TouchKit1.Flush();
                hklm.Flush();
                TouchKit1.Close();
            }
            hklm.Close();
        }

        /// <summary>
        /// Setting Port to 0 keeps the Dll value, so a later Add_PMSer takes its short path and
        /// only restores Port and pmode.
        /// </summary>
        private static void Remove_PMSer()
        {
            RegistryKey hklm, PMSer;

            hklm = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            PMSer = hklm.OpenSubKey(REG_PMSer_PATH, true);

            if (PMSer != null) // remove 'Port' bcz 'pmser.dll' controle device state(enable/disable).
            {                
                PMSer.SetValue(REG_PORT, 0);
                PMSer.Flush();
                hklm.Flush();
                PMSer.Close();
            }
            hklm.Close();
        }   
    }
}
