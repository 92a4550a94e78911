using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// Files between the devices: the program manager's import/export (Scr_FilI_O over CopyBox), the file
    /// system popup (Scr_CallenoFileSystem) and the file dialogs (FileDialogBox).
    /// </summary>
    [TestFixture]
    public class TransferTest
    {
        private const string NC = "/DiskC/OpenCNC/NcFiles/";
        private const string USB = "/USBDisk/";

        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
            Shell.EmptyUsbDisk();
        }

        [TearDown]
        public void CloseTheProgram()
        {
            Cnc.EditProgramName = "";
        }

        /// <summary>Picks a device in a device list: the cursor to it, Enter.</summary>
        private static void PickDevice(Control within, string szDevice)
        {
            ListView devices = Shell.Find<ListView>(Shell.Find<OBDriverList>(within));
            Shell.Select(devices, szDevice);
            Shell.Key(devices, Keys.Enter);
        }

        [Test]
        public void ImportAndExport_CopyProgramsBetweenUsbAndTheNcFolder_ButNotOverTheEditedOne()
        {
            File.WriteAllText(USB + "O9301", "G0 X31\r\n");
            File.WriteAllText(USB + "O9302", "G0 X32 NEW\r\n");
            File.WriteAllText(NC + "O9302", "G0 X32 OLD\r\n");
            File.WriteAllText(NC + "O9303", "G0 X33\r\n");
            Cnc.EditProgramName = "O9302";

            Shell.Do("ShowProgramFileMang");
            Shell.Do("DoInputFrmDisk");
            Scr_FilI_O transfer = (Scr_FilI_O)Shell.Screen<Scr_FileMgr>().ActivePanel;
            Shell.Do("DoI_E_DeviceChange");
            PickDevice(transfer, "\\USBDisk");
            Shell.Do("DoI_E_SelectAll");
            Shell.Messages.Clear();
            Shell.Answers.Enqueue("No");
            Shell.Do("DoI_E_CopyFile");
            Assert.AreEqual("O9302MMI::Program::OverWriteRequirement", Shell.Messages[0]);
            Assert.AreEqual("G0 X31\r\n", File.ReadAllText(NC + "O9301"));
            Assert.AreEqual("G0 X32 OLD\r\n", File.ReadAllText(NC + "O9302"));
            Shell.Do("DoI_E_Exit");

            Shell.Do("DoOutputToDisk");
            Shell.Do("DoI_E_DeviceChange");
            PickDevice(transfer, "\\USBDisk");
            Shell.Select(Shell.Find<ListView>(Shell.Find<OBFileList>(transfer)), "O9303");
            Shell.Do("DoI_E_SelectFile");
            Shell.Do("DoI_E_CopyFile");
            Assert.AreEqual("G0 X33\r\n", File.ReadAllText(USB + "O9303"));
            Shell.Do("DoI_E_Exit");
        }

        [Test]
        public void FileSystemPopup_BrowsesTheDevicesAndTheirFolders()
        {
            Directory.CreateDirectory(USB + "Jobs9");
            File.WriteAllText(USB + "Jobs9/P1", "G0 X1\r\n");
            Shell.Do("DoShowCallenoFileSystem");
            Scr_CallenoFileSystem browser = Shell.Screen<Scr_CallenoFileSystem>();
            Label path = null;
            foreach (Control c in browser.Controls)
                if (c is Label)
                    path = (Label)c;
            ListView files = Shell.Find<ListView>(Shell.Find<OBFileListViewBase>(browser));

            // the network is not connected here
            Shell.Messages.Clear();
            PickDevice(browser, "\\Network");
            Assert.AreEqual("MMI::FileMgr::DirNotExist", Shell.Messages[0]);

            PickDevice(browser, "\\USBDisk");
            StringAssert.StartsWith("\\USBDisk  MMI::Program::RestSpace:", path.Text);
            Shell.Select(files, "Jobs9");
            Shell.Key(files, Keys.Enter);
            StringAssert.StartsWith("\\USBDisk\\Jobs9  ", path.Text);
            Shell.Select(files, "P1");
            Shell.Select(files, "..");
            Shell.Key(files, Keys.Enter);
            StringAssert.StartsWith("\\USBDisk  ", path.Text);
        }

        [Test]
        public void FileDialogs_OpenAFileOnTheUsbDisk_AndSaveUnderANewName()
        {
            File.WriteAllText(USB + "O9311", "G0 X1\r\n");
            Shell.Operator.Enqueue(delegate(Form dialog)
            {
                PickDevice(dialog, "\\USBDisk");
                ListView files = Shell.Find<ListView>(Shell.Find<OBFileList>(dialog));
                Shell.Select(files, "O9311");
                Shell.Key(files, Keys.Enter);
            });
            Assert.AreEqual(DialogResult.OK, FileDialogBox.ShowOpen("Open", "\\DiskC", "*.*"));
            Assert.AreEqual("\\USBDisk", FileDialogBox.SelectedDirPath);
            Assert.AreEqual("O9311", FileDialogBox.SelectedFileName);

            // a name that is there is not overwritten when the operator says no; another name is taken
            TextBox name = null;
            Shell.Messages.Clear();
            Shell.Operator.Enqueue(delegate(Form dialog)
            {
                foreach (Control c in dialog.Controls)
                    if (c is TextBox && ((TextBox)c).ReadOnly == false && c.TabIndex == 0)
                        name = (TextBox)c;
                name.Text = "O9311";
                Shell.Answers.Enqueue("No");
                Shell.Key(name, Keys.Enter);
            });
            Shell.Operator.Enqueue(delegate(Form dialog)
            {
                name.Text = "O9312";
                Shell.Key(name, Keys.Enter);
            });
            Assert.AreEqual(DialogResult.OK, FileDialogBox.ShowSave("Save", "\\USBDisk", "*.*", ""));
            Assert.AreEqual("O9311 MMI::Program::OverWrite", Shell.Messages[0]);
            Assert.AreEqual("O9312", FileDialogBox.SelectedFileName);
            Assert.IsTrue(File.Exists(USB + "O9311"));
        }
    }
}
