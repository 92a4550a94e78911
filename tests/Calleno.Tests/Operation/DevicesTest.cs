using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.CallenoRemoteInterface;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>
    /// The drives' and remote I/O's diagnostics (Scr_RotDiag, Scr_SerialPLCAxisDiag, Scr_SRIDiagnostic)
    /// and the hand-wheel popup (Scr_PopupMPG).
    /// </summary>
    [TestFixture]
    public class DevicesTest
    {
        /// <summary>The turret and serial PLC axis screens are added as FrmBackgnd adds them on a serial-servo machine.</summary>
        [Test]
        public void RotarySerialPLCAxisAndRemoteIODiagnostics_ShowWhatTheDrivesAndStationsReport()
        {
            TRotMonitor rot = new TRotMonitor();
            rot.nMode = -1;
            rot.bRunning = 1;
            rot.TarToolNo = -1;
            rot.CurToolNo = 5;
            rot.CurPos = 12345;
            Cnc.Simulate.RotMonitor(1, rot);
            TSPLCAMonitor axis = new TSPLCAMonitor();
            axis.bServoOn = 1;
            axis.CurPosition = -2500;
            axis.CurVelocity = 300;
            Cnc.Simulate.SerialPLCAxisMonitor(4, axis);
            CallenoRemoteInterfaceStruct.TComPortDbState port = new CallenoRemoteInterfaceStruct.TComPortDbState();
            port.bRunning = true;
            port.nRealScanTime = 8;
            Cnc.Simulate.SriComPortState(2, port);
            CallenoRemoteInterfaceStruct.TStationDbState station = new CallenoRemoteInterfaceStruct.TStationDbState();
            station.bTimeoutFlag = true;
            station.TimeoutCount = 3;
            Cnc.Simulate.SriStationState(2, 12, station);
            Assert.IsTrue(SRI.bInitSuccess);
            SetStation(2, 12, 12);                               // station 12 of COM 2 is set up
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_SerialPLCAxisDiag());
                shell.Add(new Scr_RotDiag());
                shell.Add(new Scr_SRIDiagnostic());
                shell.Fenubar.Button["RotMonitor"].Visible = true;   // FrmBackgnd.changeRotTurrentBtn on such a machine
                shell.Fenubar.LinkTo("DiagnosticNext");

                shell.Press(Keys.F3);                            // turret axes
                Shell.Wait(150);
                OCBrowser page = Shell.Find<OCBrowser>(shell.Active);
                Assert.AreEqual("Browser::RotMonitor::Mode::CW", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[1].Caption"]);
                Assert.AreEqual("FF", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[2].Caption"]);
                Assert.AreEqual("NA", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[9].Caption"]);
                Assert.AreEqual("5", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[10].Caption"]);
                Assert.AreEqual("12.345", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_2[13].Caption"]);
                Assert.AreEqual("0", page.ComponentProperty["MonitorGrid.Lab_RotMonitor_1[2].Caption"]);

                shell.Press(Keys.F2);                            // serial PLC axes: 1-3, then 4
                page = Shell.Find<OCBrowser>(shell.Active);
                shell.Key(page, Keys.Left);                      // already on the first page
                Shell.Wait(150);
                Assert.AreEqual("False", page.ComponentProperty["Lab_AxisPrev.Visible"]);
                Assert.AreEqual("0", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[8].Caption"]);
                shell.Key(page, Keys.Right);
                Shell.Wait(150);
                Assert.AreEqual("True", page.ComponentProperty["Lab_AxisPrev.Visible"]);
                Assert.AreEqual("False", page.ComponentProperty["Lab_AxisNext.Visible"]);
                StringAssert.Contains("4", page.ComponentProperty["Lab_AxisHead_1.Caption"]);
                Assert.AreEqual("FF", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[8].Caption"]);
                Assert.AreEqual("-2.500", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[11].Caption"]);
                Assert.AreEqual("300", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[12].Caption"]);
                Assert.AreEqual("", page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_2[12].Caption"]);

                shell.Press(Keys.F4);                            // remote I/O: COM 2, stations 11-16
                page = Shell.Find<OCBrowser>(shell.Active);
                shell.Press(Keys.F2);
                shell.Press(Keys.F5);
                Shell.Wait(400);
                Assert.AreEqual("COM 2", page.ComponentProperty["Lbl_ComPortTitle.Caption"]);
                Assert.AreEqual("8", page.ComponentProperty["Lbl_RealScanTime.Caption"]);
                Assert.AreEqual("0,220,0", page.ComponentProperty["Lbl_Status.BackColor"]);
                Assert.AreEqual("12", page.ComponentProperty["StatusGrid.Lab_DeviceNo[2].Caption"]);
                Assert.AreEqual("True", page.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[2].Caption"]);
                Assert.AreEqual("3", page.ComponentProperty["StatusGrid.Lbl_TimeoutCount[2].Caption"]);
                Assert.AreEqual("False", page.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[1].Caption"]);
                Assert.AreEqual("False", page.ComponentProperty["StatusGrid.Lab_DeviceNo[7].Visible"]);
            }
            Cnc.Simulate.RotMonitor(1, new TRotMonitor());
            Cnc.Simulate.SriComPortState(2, new CallenoRemoteInterfaceStruct.TComPortDbState());
            Cnc.Simulate.SriStationState(2, 12, new CallenoRemoteInterfaceStruct.TStationDbState());
            SetStation(2, 12, 0);
        }

        /// <summary>The kernel holds a station's setting and tells the MMI its stations' info changed.</summary>
        private static void SetStation(int nComNo, int nStationNo, int nID)
        {
            CallenoRemoteInterfaceStruct.TStationInfo info = new CallenoRemoteInterfaceStruct.TStationInfo();
            info.nID = nID;
            info.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[16];
            CallenoRemoteInterfaceAPI.WriteStationInfo(nComNo, nStationNo, info);
            Cnc.Simulate.SriEventHappen((int)CallenoRemoteInterfaceEnum.ESubEventID.HSRISUB_READ_STATION_INFO);
        }
    }
}
