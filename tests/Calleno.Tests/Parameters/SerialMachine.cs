using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The machine these jobs run on, laid before CncMon's main window first reads it (the library
    /// reads the machine once, at power-on, and the screens read the parameters' schema when they
    /// are built): three axes enabled by the options, as the maker programs them; serial servos
    /// (SoftMotion, M2) whose drives answer on ports 1..4: X and Y on drives of vendor 2000, Z on
    /// vendor 1000, spindle S1 (axis 4) on vendor 2000; the parameters the jobs show defined; a rotary
    /// turret; a remote I/O COM1 that is on with station 1 set to two modules (one reading R100..103,
    /// one writing R200..203). CALLENO_FENU=8 gives the controller
    /// eight function keys (parameter 3205). The other jobs' machine has no serial servos, so these
    /// run in a process of their own (.ci/run). The
    /// window is built by the first test (MainWindow.Start) and closed at the end.
    /// </summary>
    [SetUpFixture, Apartment(ApartmentState.STA)]
    public class SerialMachine
    {
        [OneTimeSetUp]
        public void PowerOn()
        {
            if (Environment.GetEnvironmentVariable("CALLENO_FENU") == "8")
                Cnc.Param[3205] = 1;
            Cnc.Simulate.ProgramAxes(3);
            Cnc.Param[9] = 102;
            int[] names = { 100, 200, 300, 1000 };
            int[] vendors = { 2000, 2000, 1000, 2000 };
            for (int i = 0; i < 4; i++)
            {
                Cnc.Param[21 + i] = i + 1;
                Cnc.Param[321 + i] = names[i];
                Cnc.ServoNet.WriteData(i + 1, 4120, 1, vendors[i]);
            }
            Cnc.Param[1621] = 4;
            Cnc.Param[1791] = 1;
            Cnc.ServoNet.WriteData(1, 8393, 4, 400);
            Cnc.ServoNet.WriteData(2, 8393, 4, 410);
            Cnc.ServoNet.WriteData(3, 8450, 2, 300);
            Cnc.ServoNet.WriteData(3, 8448, 2, 0x10);
            Cnc.Simulate.DriveInfo(1, 17, "A02");
            Cnc.Simulate.DriveInfo(3, 20, "SGM7J");
            Define(404, 404, 0, 500);
            Define(1701, 1736, 0, 99999);
            Define(3231, 3231, 0, 100);
            Define(3233, 3233, 0, 9999);
            Define(3261, 3300, 0, 10);
            Define(3401, 3401, 0, 65535);
            Define(8001, 8600, -999, 999);
            Cnc.Simulate.ConnectRotAxes(1);
            for (int no = 1; no <= 17; no += 4)
                Rot.Param.Define(no, 0, 1000, "");
            CallenoRemoteInterfaceStruct.TComPortConfig com1 = new CallenoRemoteInterfaceStruct.TComPortConfig();
            com1.bEnabled = true;
            com1.ProtocolType = 1;
            com1.BaudrateType = 3;
            com1.nScanTime = 10;
            com1.nTimeout = 100;
            CallenoRemoteInterfaceAPI.WriteComPortConfig(1, com1);
            SetStation1();
        }

        /// <summary>Station 1 of COM1 as the kernel has it: a module reading R100..103, one writing R200..203.</summary>
        public static void SetStation1()
        {
            CallenoRemoteInterfaceStruct.TStationInfo station = new CallenoRemoteInterfaceStruct.TStationInfo();
            station.nID = 1;
            station.nModuleCount = 2;
            station.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[16];
            station.moduleInfoArray[0].nModuleID = 1;
            station.moduleInfoArray[0].szDeviceType = "DI16";
            station.moduleInfoArray[0].nRValue_Read = 100;
            station.moduleInfoArray[0].nRValue_ReadSize = 4;
            station.moduleInfoArray[1].nModuleID = 2;
            station.moduleInfoArray[1].szDeviceType = "DO16";
            station.moduleInfoArray[1].nRValue_Write = 200;
            station.moduleInfoArray[1].nRValue_WriteSize = 4;
            CallenoRemoteInterfaceAPI.WriteStationInfo(1, 1, station);
        }

        private static void Define(int nFrom, int nTo, int nMin, int nMax)
        {
            for (int no = nFrom; no <= nTo; no++)
                Cnc.Param.Define(no, nMin, nMax, "");
        }

        [OneTimeTearDown]
        public void PowerOff()
        {
            MainWindow.Close();
        }
    }

    /// <summary>The operator's view of the screen in front: its page, its focus, an edit on it.</summary>
    internal static class Screen
    {
        /// <summary>The page of the active screen (or of the panel open on it) that has the focus.</summary>
        public static OCBrowser Page
        {
            get
            {
                ScreenBase s = MainWindow.Active.ActivePanel != null ? MainWindow.Active.ActivePanel : MainWindow.Active;
                if (s.ActiveBrowserOrCycleEdit.Type == ScreenBase.BrowserType.OCBrowser)
                    return s.ActiveBrowserOrCycleEdit.Browser;
                return MainWindow.Find<OCBrowser>(s);
            }
        }

        public static string Value(string szComponent)
        {
            return Page.ComponentProperty[szComponent + ".Value"];
        }

        public static string Caption(string szComponent)
        {
            return Page.ComponentProperty[szComponent + ".Caption"];
        }

        /// <summary>The cursor moved with a key until the component has the focus.</summary>
        public static void FocusTo(string szName, Keys key = Keys.Down)
        {
            for (int i = 0; i < 400 && Page.FocusName != szName; i++)
                MainWindow.Key(Page, key);
            Assert.AreEqual(szName, Page.FocusName);
        }

        /// <summary>Enter on the component, the value typed in its editor, Enter.</summary>
        public static void Edit(string szComponent, string szValue)
        {
            if (szComponent != null)
                FocusTo(szComponent);
            MainWindow.Key(Page, Keys.Enter);
            MainWindow.Type(Page, szValue);
            MainWindow.Key(Page, Keys.Enter);
        }

        /// <summary>
        /// The main menu, whatever the test left open: each message box links the bar twice (to its
        /// keys and back), so Esc may be needed more often than MainWindow.Start presses it.
        /// </summary>
        public static void Home()
        {
            for (int i = 0; i < 40 && MainWindow.Form != null && MainWindow.Bar.ActiveFenu != "main"; i++)
                MainWindow.Key(Keys.Escape);
            MainWindow.Start();
            MainWindow.Messages.Clear();
        }

        /// <summary>The last message box's prompt.</summary>
        public static string LastMessage
        {
            get { return MainWindow.Messages.Count > 0 ? MainWindow.Messages.Last() : ""; }
        }
    }
}
