/*
 * Drives CncMon's main window through the turret, serial PLC axis and remote I/O diagnostic
 * screens and checks what each page shows for values fed to the simulated CNC. Each test first
 * loads a monitor structure through Cnc.Simulate, then starts the window and reaches the screen
 * through its bar keys. It pumps the window so the page refreshes, then reads captions from the
 * OCBrowser page by component path. Simulated states and station settings outlive a test, so each
 * test ends by writing back an empty structure or a zero ID.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.CallenoRemoteInterface;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;
using Keys = System.Windows.Forms.Keys;

namespace Calleno.Tests.Operation
{
    /// <summary>
    /// The drives' and remote I/O's diagnostics at CncMon's main window (Scr_RotDiag, Scr_SerialPLCAxisDiag,
    /// Scr_SRIDiagnostic). The turret's and the serial PLC axes' screens come only on a serial-servo machine
    /// and a 21-series or eHMC model: the tests begin behind those checks and add the screen (and show the
    /// turret's key) as FrmBackgnd does there; on a serial-servo machine here (P9 101) CncMon does not start,
    /// as Scr_AdjustApplication's spindle page finds no parameters to show.
    /// </summary>
    [TestFixture]
    public class DevicesTest
    {
        [Test]
        public void TurretDiagnostic_ShowsWhatTheTurretReports()
        {
            // The fields map to the captions checked below: nMode -1 shows the CW text, bRunning 1
            // shows FF, TarToolNo -1 shows NA and CurToolNo 5 shows 5.
            TRotMonitor rot = new TRotMonitor();
            rot.nMode = -1;
            rot.bRunning = 1;
            rot.TarToolNo = -1;
            rot.CurToolNo = 5;
            rot.CurPos = 12345;
            Cnc.Simulate.RotMonitor(1, rot);
            MainWindow.Start();
            // The screen is added only when the window holds none, so one added by an earlier test
            // is not added twice.
            if (MainWindow.Find<Scr_RotDiag>(MainWindow.Form) == null)
                Window.AddScreen(new Scr_RotDiag());
            // Press needs the RotMonitor key visible, so it is shown first and hidden again at the
            // end, leaving the bar as other tests expect it.
            MainWindow.Bar.Button["RotMonitor"].Visible = true;
            MainWindow.Press("Diagnostic", "RotMonitor");
            Assert.IsInstanceOf<Scr_RotDiag>(MainWindow.Active);
            // The page is pumped before its captions are read so they reflect the simulated
            // turret.
            MainWindow.Pump(150);
            OCBrowser page = Window.Page;
            Assert.AreEqual("Browser::RotMonitor::Mode::CW", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[1].Caption"]);
            Assert.AreEqual("FF", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[2].Caption"]);
            Assert.AreEqual("NA", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[9].Caption"]);
            Assert.AreEqual("5", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[10].Caption"]);
            // CurPos is shown with three decimals, so 12345 becomes 12.345.
            Assert.AreEqual("12.345", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[13].Caption"]);
            Assert.AreEqual("0", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_1[2].Caption"]);
            MainWindow.Bar.Button["RotMonitor"].Visible = false;
            // Writing back an empty monitor keeps tool 5 and the running flag out of later tests.
            Cnc.Simulate.RotMonitor(1, new TRotMonitor());
        }

        [Test]
        public void SerialPLCAxisDiagnostic_PagesThroughTheAxes()
        {
            // Only axis 4 is simulated; the other axes keep zero states, which is why row 8 reads
            // 0 on the first page and FF on axis 4's page.
            TSPLCAMonitor axis = new TSPLCAMonitor();
            axis.bServoOn = 1;
            axis.CurPosition = -2500;
            axis.CurVelocity = 300;
            Cnc.Simulate.SerialPLCAxisMonitor(4, axis);
            MainWindow.Start();
            if (MainWindow.Find<Scr_SerialPLCAxisDiag>(MainWindow.Form) == null)
                Window.AddScreen(new Scr_SerialPLCAxisDiag());
            MainWindow.Press("Diagnostic", "SerialPLCAxis");
            Assert.IsInstanceOf<Scr_SerialPLCAxisDiag>(MainWindow.Active);
            OCBrowser page = Window.Page;
            MainWindow.Key(page, Keys.Left);                             // already on the first page
            MainWindow.Pump(150);
            // With the first page shown, the previous-page label is hidden, so the Left key
            // changed nothing.
            Assert.AreEqual("False", page.ComponentProperty["Lab_AxisPrev.Visible"]);
            Assert.AreEqual("0", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[8].Caption"]);
            // Right moves to the page holding axis 4, which is the last page because Lab_AxisNext
            // is hidden there.
            MainWindow.Key(page, Keys.Right);
            MainWindow.Pump(150);
            Assert.AreEqual("True", page.ComponentProperty["Lab_AxisPrev.Visible"]);
            Assert.AreEqual("False", page.ComponentProperty["Lab_AxisNext.Visible"]);
            StringAssert.Contains("4", page.ComponentProperty["Lab_AxisHead_1.Caption"]);
            Assert.AreEqual("FF", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[8].Caption"]);
            // CurPosition gets three decimals like the turret's position, -2500 to -2.500, while
            // CurVelocity 300 is shown as it stands.
            Assert.AreEqual("-2.500", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[11].Caption"]);
            Assert.AreEqual("300", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[12].Caption"]);
            // The second column of this last page is left blank.
            Assert.AreEqual("", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_2[12].Caption"]);
            Cnc.Simulate.SerialPLCAxisMonitor(4, new TSPLCAMonitor());
        }

        [Test]
        public void RemoteIODiagnostic_ShowsThePortAndItsStations_ByPortAndPage()
        {
            CallenoRemoteInterfaceStruct.TComPortDbState port = new CallenoRemoteInterfaceStruct.TComPortDbState();
            port.bRunning = true;
            port.nRealScanTime = 8;
            // A running port shows its real scan time, 8, and a green status colour, 0,220,0.
            Cnc.Simulate.SriComPortState(2, port);
            CallenoRemoteInterfaceStruct.TStationDbState station = new CallenoRemoteInterfaceStruct.TStationDbState();
            station.bTimeoutFlag = true;
            station.TimeoutCount = 3;
            // Station 12 on COM 2 reports a timeout with a count of 3, shown in its row's flag and
            // count cells.
            Cnc.Simulate.SriStationState(2, 12, station);
            // The station setup below goes through the remote interface, so the test stops here if
            // SRI did not initialise.
            Assert.IsTrue(SRI.bInitSuccess);
            SetStation(2, 12, 12);                                       // station 12 of COM 2 is set up
            MainWindow.Start();
            MainWindow.Press("Diagnostic", "SriDiag");
            Assert.IsInstanceOf<Scr_SRIDiagnostic>(MainWindow.Active);
            Assert.AreEqual("SriDiag", MainWindow.Bar.ActiveFenu);
            OCBrowser page = Window.Page;
            // Com2 selects the port and NextPage turns to the page where station 12 is row 2; row
            // 7 is hidden there and visible again after PrevPage.
            MainWindow.Press("Com2", "NextPage");
            MainWindow.Pump(400);
            Assert.AreEqual("COM 2", page.ComponentProperty["Lbl_ComPortTitle.Caption"]);
            Assert.AreEqual("8", page.ComponentProperty["Lbl_RealScanTime.Caption"]);
            Assert.AreEqual("0,220,0", page.ComponentProperty["Lbl_Status.BackColor"]);
            Assert.AreEqual("12", page.ComponentProperty["StatusGrid.Lab_DeviceNo[2].Caption"]);
            Assert.AreEqual("True", page.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[2].Caption"]);
            Assert.AreEqual("3", page.ComponentProperty["StatusGrid.Lbl_TimeoutCount[2].Caption"]);
            Assert.AreEqual("False", page.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[1].Caption"]);
            Assert.AreEqual("False", page.ComponentProperty["StatusGrid.Lab_DeviceNo[7].Visible"]);
            MainWindow.Press("PrevPage");
            MainWindow.Pump(400);
            Assert.AreEqual("True", page.ComponentProperty["StatusGrid.Lab_DeviceNo[7].Visible"]);
            // Empty states and station ID 0 are written back so later tests see COM 2 idle and
            // station 12 unset.
            Cnc.Simulate.SriComPortState(2, new CallenoRemoteInterfaceStruct.TComPortDbState());
            Cnc.Simulate.SriStationState(2, 12, new CallenoRemoteInterfaceStruct.TStationDbState());
            SetStation(2, 12, 0);
        }

        /// <summary>The kernel holds a station's setting and tells the MMI its stations' info changed.</summary>
        private static void SetStation(int nComNo, int nStationNo, int nID)
        {
            // Writes the station's info with the given ID through the remote interface API; an ID
            // of 0 undoes an earlier setup.
            CallenoRemoteInterfaceStruct.TStationInfo info = new CallenoRemoteInterfaceStruct.TStationInfo();
            info.nID = nID;
            // The module array is given 16 entries, all default, so the structure carries a
            // full-length array.
            info.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[16];
            CallenoRemoteInterfaceAPI.WriteStationInfo(nComNo, nStationNo, info);
            // Raising the read-station-info event must follow the write; the MMI reloads its
            // station list only when told.
            Cnc.Simulate.SriEventHappen((int)CallenoRemoteInterfaceEnum.ESubEventID.HSRISUB_READ_STATION_INFO);
        }
    }
}
