/*
 * Implements the save variant of the shared file dialog. It makes the file-name box editable,
 * starts the device list on the external disk, and on confirm passes the typed name and chosen
 * directory to FileDialogBox. Picking a directory in the file list updates the location box, and
 * the status line follows the list cursor. If the target file already exists, the user must
 * confirm overwriting it; the old file is then deleted before the dialog closes, and declining
 * keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.OBControl;
using System.IO;
using System.Drawing;

namespace Calleno.MMICommon.Dialog
{
    public class Frm_SaveFileDialog : Frm_FileDialog
    {
        public Frm_SaveFileDialog()
            : base()
        {
        }

        /// <summary>
        /// Increments m_nCurrentControl and wraps it modulo 7, so after TxtFileName (6) focus
        /// returns to FileListBox (0). Adding a control to this cycle means changing both the
        /// modulus and the cases.
        /// </summary>
        public override void ControlFocusForward()
        {
            m_nCurrentControl++;
            m_nCurrentControl = m_nCurrentControl % 7;
            switch (m_nCurrentControl)
            {
                case 0:
                    FileListBox.SetFocus();
                    break;
                case 1:
                    DeviceListBox.SetFocus();
                    break;
                case 2:
                    TxtLocation.Focus();
                    break;
                case 3:
                    TxtFilter.Focus();
                    break;
                case 4:
                    Btn_Ok.Focus();
                    break;
                case 5:
                    Btn_Cancel.Focus();
                    break;
                case 6:
                    TxtFileName.Focus();
                    break;
            }
        }

        protected override void MyLayout(String SaveDefualtName)
        {
            FileListBox.Size = new Size((ClientSize.Width) - 103, ClientSize.Height - 110);

            TxtFileName.Enabled = true;
            TxtFileName.TabStop = true;
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            // Matches the device list that was just focused, so the next forward step lands on
            // TxtLocation.
            m_nCurrentControl = 1;
        }

        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Entries with an index below SubDirsCount are subdirectories. Only those change the
            // directory shown in TxtLocation; selecting a file just refreshes the status text.
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath; ;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void ProcessInput()
        {
            String _Msg;
            SelectedFileName = TxtFileName.Text;
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Frm_MMIMessageBox.InputButton _Button = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult _Result; 

            if (!File.Exists(SelectedDirPath + "\\" + SelectedFileName))
            {
                SelectedFileName = ""; 
                Deinit();
                return;
            }

            _Msg = SelectedFileName + " " + ResMap.Lookup("MMI::Program::OverWrite");
            _Result = ShowMessageBox.Show(_Msg, ResMap.Lookup("MMI::FileMgr::Title"), _Button, Frm_MMIMessageBox.ButtonDefault.Button2);
            // Setting DialogResult to None on the modal form cancels the close, so answering No
            // leaves the dialog open for another name.
            if (_Result != DialogResult.Yes)
            {
                DialogResult = DialogResult.None;
                return;
            }

            File.Delete(SelectedDirPath + "\\" + SelectedFileName);
            Deinit();
        }
    }
}
