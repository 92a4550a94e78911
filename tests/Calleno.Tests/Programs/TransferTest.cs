/*
 * Copies NC programs between the USB disk and the NC folder through the program manager's transfer
 * panel, and browses devices in the file system popup. It also runs a USB file through DNC, chosen
 * in a file dialog. Dialogs are driven by delegates queued on MainWindow.Operator, which run when
 * the next dialog opens. Devices are chosen with PickDevice. The checks read the copied files, the
 * path label, Cnc state and DNCVar.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// Files between the devices: the program manager's import/export (Scr_FilI_O), the file system popup
    /// (Scr_CallenoFileSystem) and the DNC program chosen in the file dialog (FrmBackgnd, FileDialogBox).
    /// </summary>
    [TestFixture]
    public class TransferTest : ProgramJob
    {
        private const string NC = Operator.NC;
        /// <summary>
        /// The USB disk root that the tests write to. In the device lists it appears as "\USBDisk".
        /// </summary>
        private const string USB = "/USBDisk/";


        /// <summary>Picks a device in a device list: the cursor to it, Enter.</summary>
        private static void PickDevice(Control within, string szDevice)
        {
            // The device list is the ListView inside the OBDriverList of the given control, so the
            // helper works for screens and modal dialogs alike.
            ListView devices = MainWindow.Find<ListView>(MainWindow.Find<OBDriverList>(within));
            Operator.Select(devices, szDevice);
            MainWindow.Key(devices, Keys.Enter);
        }

        [Test]
        public void ImportAndExport_CopyProgramsBetweenUsbAndTheNcFolder_ButNotOverTheEditedOne()
        {
            File.WriteAllText(USB + "O9301", "G0 X31\r\n");
            File.WriteAllText(USB + "O9302", "G0 X32 NEW\r\n");
            File.WriteAllText(NC + "O9303", "G0 X33\r\n");
            // O9302 is opened in the editor with OLD content. This makes it the edited program
            // that the import must not overwrite.
            Operator.Open("O9302", "G0 X32 OLD\r\n");

            MainWindow.Press("ProgramFileManager", "Input");
            Assert.AreEqual("ProgramFileIO", MainWindow.Bar.ActiveFenu);
            // The panel is kept, because its device and file lists are looked up again after the
            // bar changes pages.
            Scr_FilI_O transfer = (Scr_FilI_O)((Scr_FileMgr)MainWindow.Active).ActivePanel;
            MainWindow.Press("DeviceChange");
            PickDevice(transfer, "\\USBDisk");
            MainWindow.Press("SelectAll");
            Operator.EscTo("ProgramFileIO");
            // "No" answers the overwrite question for O9302. O9301 still copies, while O9302 keeps
            // its OLD text.
            MainWindow.Answers.Enqueue("No");
            MainWindow.Press("CopyFile");
            Assert.AreEqual("O9302MMI::Program::OverWriteRequirement", MainWindow.Messages[0]);
            Assert.AreEqual("G0 X31\r\n", File.ReadAllText(NC + "O9301"));
            Assert.AreEqual("G0 X32 OLD\r\n", File.ReadAllText(NC + "O9302"));
            MainWindow.Press("Exit");
            // Exit leaves the transfer, and the manager drops its active panel.
            Assert.IsNull(((Scr_FileMgr)MainWindow.Active).ActivePanel);

            MainWindow.Press("Output", "DeviceChange");
            // The panel object found for Input is reused for Output, and the device list is found
            // in it again.
            PickDevice(transfer, "\\USBDisk");
            Operator.Select(MainWindow.Find<ListView>(MainWindow.Find<OBFileList>(transfer)), "O9303");
            // No answer is queued, since O9303 is not yet on the USB disk.
            MainWindow.Press("SelectFile", "CopyFile");
            Assert.AreEqual("G0 X33\r\n", File.ReadAllText(USB + "O9303"));
            Operator.EscTo("ProgramFileIO");
            MainWindow.Press("Exit");
        }

        [Test]
        public void FileSystemPopup_BrowsesTheDevicesAndTheirFolders()
        {
            Directory.CreateDirectory(USB + "Jobs9");
            File.WriteAllText(USB + "Jobs9/P1", "G0 X1\r\n");
            MainWindow.Press("Program");
            // Cleared so that the network error is the first message.
            MainWindow.Messages.Clear();
            MainWindow.Press("FileSystem");
            Scr_CallenoFileSystem browser = (Scr_CallenoFileSystem)MainWindow.Active;
            // The path label is the last Label among the browser's direct child controls.
            Label path = null;
            foreach (Control c in browser.Controls)
                if (c is Label)
                    path = (Label)c;
            ListView files = MainWindow.Find<ListView>(MainWindow.Find<OBFileListViewBase>(browser));

            // the network is not connected here
            PickDevice(browser, "\\Network");
            Assert.AreEqual("MMI::FileMgr::DirNotExist", MainWindow.Messages[0]);

            PickDevice(browser, "\\USBDisk");
            // The label holds the device path, two spaces, and the free-space text.
            StringAssert.StartsWith("\\USBDisk  MMI::Program::RestSpace:", path.Text);
            Operator.Select(files, "Jobs9");
            MainWindow.Key(files, Keys.Enter);
            StringAssert.StartsWith("\\USBDisk\\Jobs9  ", path.Text);
            Operator.Select(files, "..");
            // The ".." row goes up one folder, back to the device root.
            MainWindow.Key(files, Keys.Enter);
            StringAssert.StartsWith("\\USBDisk  ", path.Text);
        }

        [Test]
        public void Dnc_RunsAFileChosenOnTheUsbDisk_AndCancelGoesBackAMenu()
        {
            File.WriteAllText(USB + "O9311", "G0 X1\r\n");
            // The queued delegate runs on the next dialog. It finds Cancel by its localized text
            // from ResMap and clicks it.
            MainWindow.Operator.Enqueue(delegate(Form dialog)
            {
                foreach (Control c in dialog.Controls)
                    if (c is Button && c.Text == ResMap.Lookup("MMI::Common::BtnCancel"))
                        ((Button)c).PerformClick();
            });
            // cancelled, the bar goes back a menu from the page that holds the key
            MainWindow.Press("Program");
            // The loop presses Next until the active page has the DNC key (Position not 0). szFrom
            // keeps the page before that, or "main" if the key is on the first page, and that is
            // where Cancel must leave the bar.
            string szFrom = "main";
            while (MainWindow.Bar.Button[MainWindow.Bar.ActiveFenu + ".DNC_ProgramFileManager"].Position == 0)
            {
                szFrom = MainWindow.Bar.ActiveFenu;
                MainWindow.Press("Next");
            }
            MainWindow.Press("DNC_ProgramFileManager");
            Assert.AreEqual(szFrom, MainWindow.Bar.ActiveFenu);
            MainWindow.Home();

            // This time the dialog picks the USB disk and presses Enter on O9311, which starts DNC
            // on that file.
            MainWindow.Operator.Enqueue(delegate(Form dialog)
            {
                PickDevice(dialog, "\\USBDisk");
                ListView files = MainWindow.Find<ListView>(MainWindow.Find<OBFileList>(dialog));
                Operator.Select(files, "O9311");
                MainWindow.Key(files, Keys.Enter);
            });
            MainWindow.Press("Program", "DNC_ProgramFileManager");
            // The DNC run shows NETDNC as channel 1's program, and the chosen file's full path
            // goes to DNCVar.DNC_FileName.
            Assert.AreEqual("NETDNC", Cnc.State.CurrentExeProgram(1));
            // (Mono's full path of \USBDisk begins with a slash)
            StringAssert.EndsWith("USBDisk\\O9311", DNCVar.DNC_FileName);
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
        }
    }
}
