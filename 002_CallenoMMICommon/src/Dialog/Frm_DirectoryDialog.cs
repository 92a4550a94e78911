/*
 * Runs the file dialog as a folder picker. The file name box is hidden and the device list gets
 * focus first. Each directory chosen in the list is copied to SelectedDirPath, the location box
 * and FileDialogBox.SelectedDirPath. Confirming pushes the current path to FileDialogBox and
 * closes with DialogResult.OK, while Cancel and Esc both go through SelectCancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon.Dialog
{
    public class Frm_DirectoryDialog : Frm_FileDialog
    {
        public Frm_DirectoryDialog()
            : base()
        {
        }

        #region 控制項相關
        /// <summary>
        /// Moves focus one step around a fixed ring of five controls, wrapping from the cancel
        /// button back to the file list; m_nCurrentControl must stay within 0–4 and match the
        /// control that holds focus, which MyLayout sets up.
        /// </summary>
        public override void ControlFocusForward()
        {
            m_nCurrentControl++;
            m_nCurrentControl %= 5;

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
                    Btn_Ok.Focus();
                    break;
                case 4:
                    Btn_Cancel.Focus();
                    break;
            }
        }
        #endregion

        #region 外賣事件

        public override void OBDriverList_OnDriverSelected(object sender,
                                                    OBDriverList.SelectEventArgs e)
        {
            // The base handler runs first, so SelectedDirPath already reflects the newly chosen
            // drive before it is copied to FileDialogBox.
            base.OBDriverList_OnDriverSelected(sender, e);
            FileDialogBox.SelectedDirPath = SelectedDirPath;
        }
        #endregion

        #region 抽象覆寫區
        protected override void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new System.Drawing.Size(this.ClientSize.Width - 103, this.ClientSize.Height - 85);
            Btn_Ok.Location = new System.Drawing.Point(495, this.ClientSize.Height - 58);
            Btn_Cancel.Location = new System.Drawing.Point(570, this.ClientSize.Height - 58);

            // A default name such as "Data_01" becomes "Data", a name with no underscore is kept
            // whole, and an empty name leaves the box untouched.
            if (SaveDefualtName.Length != 0)
            {
                int nUnderscore = SaveDefualtName.LastIndexOf("_");
                TxtFileName.Text = (nUnderscore >= 0) ? SaveDefualtName.Substring(0, nUnderscore) : SaveDefualtName;
            }

            TxtFileName.Visible = false;
            TxtFileName.TabStop = false;
            TxtFilter.Enabled = false;
            LabFileNameTitle.Visible = false;

            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            // Index 1 is the device list in the ControlFocusForward ring, so the next forward step
            // moves to the location box.
            m_nCurrentControl = 1;
        }

        protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            if (DeviceListBox != null)
            {
                DeviceListBox.SetFocus();
            }
        }

        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            // Only subdirectory entries become the selected name; a negative index or a plain file
            // changes nothing here, though the status line is still refreshed.
            if (e.m_SelectItem >= 0 && FileListBox.GetItemType(e.m_SelectItem) == "SubDir")
            {
                FileDialogBox.SelectedFileName = FileListBox.GetFileName(e.m_SelectItem);
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Entries with an index below SubDirsCount are handled as directories: the list
            // descends into it and the location box shows the new path.
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }

            // Runs on every selection, so FileDialogBox receives the current path even when a
            // non-directory entry was chosen.
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void ProcessInput()
        {
            // Confirming needs no file name; the current folder path is the dialog's result.
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Deinit();
        }
        protected override void Deinit()
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }
        protected override void Btn_Cancel_Click(object sender, EventArgs e)
        {
            this.SelectCancel();
        }
        protected override void Btn_Esc()
        {
            this.SelectCancel();
        }
        #endregion
    }
}
