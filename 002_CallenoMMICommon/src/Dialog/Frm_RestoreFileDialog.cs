/*
 * A restore variant of the file dialog for choosing a backup or install package. It widens the
 * form, disables filtering, drops the filter box from the Tab cycle and adds an Internal Disk
 * entry to the device list. When Internal Disk is chosen (SB.bInternalDisk), each cursor move
 * fills the file-name box with a full path found on disk, and confirming splits that path into
 * folder and name. Confirmation also requires the file to exist and to contain selectable items.
 * Names containing SB_ must pass a package compatibility check before the dialog closes with OK.
 * Cancel and Escape end with DialogResult.No.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using Microsoft.WindowsCE.Forms;

namespace Calleno.MMICommon.Dialog
{
    /// <summary>
    /// Frm_RestoreFileDialog 的摘要描述。
    /// </summary>
    public class Frm_RestoreFileDialog : Frm_FileDialog
    {
        /// <summary>
        /// The base constructor has already run InitializeComponent at 660x383, so only the later
        /// layout steps use this larger size.
        /// </summary>
        public Frm_RestoreFileDialog()
        {
            DeviceListBox.DiskAVisible = true;
            this.ClientSize = new System.Drawing.Size(740, 400);
        }
        public override void ControlFocusForward()
        {
            m_nCurrentControl++;
            // Cycles through five stops instead of six because the filter box is disabled in this
            // dialog.
            m_nCurrentControl %= 5;
            switch (m_nCurrentControl)
            {
                case 0:
                    FileListBox.SetFocus(); break;
                case 1:
                    DeviceListBox.SetFocus(); break;
                case 2:
                    TxtLocation.Focus();
                    break;
                case 3:
                    Btn_Ok.Focus(); break;
                case 4:
                    Btn_Cancel.Focus(); break;
            }
        }
        protected override void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new System.Drawing.Size(
                this.ClientSize.Width - 103,
                this.ClientSize.Height - 110);
            // A non-empty default name must contain an underscore; the text after the last one is
            // dropped, e.g. SB_ABC_01 becomes SB_ABC.
            if (SaveDefualtName.Length != 0)
                TxtFileName.Text = SaveDefualtName.Substring(0, SaveDefualtName.LastIndexOf("_"));
            TxtFileName.Visible = true;
            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = System.Drawing.Color.Black;
            TxtFilter.Enabled = false;
            LabFileNameTitle.Visible = true;
            // Column widths for name, size and date in the wider list.
            FileListBox.NameLength = 320;
            FileListBox.SizeLength = 90;
            FileListBox.DateLength = 150;
            // Adds the Internal Disk entry that OBDriverList_OnDriverSelected recognises and that
            // switches SB.bInternalDisk on.
            DeviceListBox.AddInternalDiskItem();
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            m_nCurrentControl = 1;
        }
        protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            if (DeviceListBox != null)
            {
                DeviceListBox.SetFocus();
            }
        }
        protected override void FileListBox_CursorChange(object sender, Calleno.MMICommon.OBControl.OBFileList.SelectEventArgs e)
        {
            // Restore can't enter subdir, but file sys can
            if (e.m_SelectItem >= 0)
            {
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
            }

            FileStatus.Text = GetStatusText(e.m_SelectItem);
            // On the internal disk the file-name box is replaced by the full path of the first
            // file matching SBUtility.FileFilter in the directory picked from the event's restore
            // flags, or cleared when no directory applies or nothing matches.
            if (SB.bInternalDisk)
            {

                string[] aryNCFiles = null;
                string dir = "";
                if (e.bRestoreDiskC)
                {
                    dir = SBUtility.Dir_DiskA;
                }
                else if (e.bRestoreDiskA)
                {
                    dir = SBUtility.Dir_DiskC;
                }
                if (dir.Length > 0)
                {
                    aryNCFiles = System.IO.Directory.GetFiles(dir, SBUtility.FileFilter);
                }
                if (aryNCFiles == null || aryNCFiles.Length == 0)
                {
                    TxtFileName.Text = "";
                }
                else
                {
                    TxtFileName.Text = aryNCFiles[0];
                }
            }
        }
        /// <summary>
        /// Confirms the selection, but returns without closing when the file is missing or holds no
        /// items.
        /// </summary>
        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            if (SB.bInternalDisk)
            {
                // Internal-disk names are full paths, e.g. \A\SB_X.zip gives the folder \A and the
                // name SB_X.zip; a name without a backslash keeps the current folder.
                int pos = SelectedFileName.LastIndexOf("\\");
                if (pos >= 0)
                {
                    SelectedDirPath = SelectedFileName.Substring(0, pos);
                    SelectedFileName = SelectedFileName.Substring(pos + 1);
                }
            }
            // An Install session becomes SB_Install when the chosen name contains SB_.
            if (SB.Type == SB.SBType.Install && SelectedFileName.IndexOf("SB_") > -1)
                SB.Type = SB.SBType.SB_Install;

            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;

            if (!File.Exists(SelectedDirPath + "\\" + SelectedFileName))
            {
                SelectedFileName = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return;
            }

            // Closes through Deinit only when the archive yields selectable items.
            if (Scr_SelectItem.SelectAllItemByZip(SelectedDirPath + "\\" + SelectedFileName))
                Deinit();
            else
                ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"));
        }
        protected override void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // On the internal disk any activation confirms at once, because the box already holds
            // a full path.
            if (SB.bInternalDisk)
            {
                ProcessInput();
                return;
            }
            //If Items is File.
            if (FileListBox.GetItemType(e.m_SelectItem) == "File")
            {
                ProcessInput();
            }
            //If it is director
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }

            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void Deinit()
        {
            // Only SB_ packages are checked; if the check fails the message is shown, the dialog
            // stays open and OK is not set.
            if (FileDialogBox.SelectedFileName.IndexOf("SB_") > -1)
            {
                string PackageName = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
                Package package = new Package(PackageName);

                Package.Err err;

                err = package.ReadAndCheckInfo();
                if (err != Package.Err.Success)
                {
                    string strMsg = "";
                    string sTitle = ResMap.Lookup("MMI::Restore::MsgTitle");

                    // Failure codes without a case here leave the message empty.
                    switch (err)
                    {
                        case Package.Err.IncorrectCPU:
                            strMsg = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                            break;
                        case Package.Err.IncorrectWindowsVER:
                            strMsg = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                            break;
                        case Package.Err.IncorrectProduct:
                            strMsg = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                            break;
                        case Package.Err.IncorrectMachineModel:
                            strMsg = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                            break;
                    }

                    ShowMessageBox.Show(strMsg, sTitle);
                    return;
                }
            }

            this.DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Unlike the base, this does not call the mouse handler, and it replaces the Cancel result
        /// set by SelectCancel with No.
        /// </summary>
        protected override void Btn_Cancel_Click(object sender, System.EventArgs e)
        {
            SelectCancel();
            this.DialogResult = DialogResult.No;
        }
        protected override void Btn_Esc()
        {
            SelectCancel();
            this.DialogResult = DialogResult.No;
        }
    }
}
