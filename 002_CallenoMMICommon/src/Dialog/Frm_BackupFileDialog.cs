/*
 * Adapts the directory dialog for backups: disk A is added to the device list and, on backup runs,
 * the internal disk as well; the file-name entry is hidden and the configured external disk is
 * preselected.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
namespace Calleno.MMICommon.Dialog
{
    public class Frm_BackupFileDialog : Frm_DirectoryDialog
    {
        public Frm_BackupFileDialog()
        {
            DeviceListBox.DiskAVisible = true;
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            // Sizes follow the client area, e.g. an 800x600 client gives a 697x515 file list with
            // the buttons 58 px above the bottom edge.
            FileListBox.Size = new Size(this.ClientSize.Width - 103, this.ClientSize.Height - 85);

            Btn_Ok.Location = new Point(495, this.ClientSize.Height - 58);
            Btn_Cancel.Location = new Point(570, this.ClientSize.Height - 58);
            

            if (SaveDefualtName.Length != 0)
            {
                // For a non-empty name the part before the last "_" is kept, e.g. "abc_01" gives
                // "abc"; a name without "_" is kept whole.
                int nUnderscore = SaveDefualtName.LastIndexOf("_");
                TxtFileName.Text = nUnderscore < 0 ? SaveDefualtName : SaveDefualtName.Substring(0, nUnderscore);
            }

            // The trimmed name stays in TxtFileName.Text, but the user can no longer see it, tab
            // to it or change the filter.
            TxtFileName.Visible = false;
            TxtFileName.TabStop = false;
            TxtFilter.Enabled = false;
            LabFileNameTitle.Visible = false;


            if (SB.Type == SB.SBType.SB_Backup)
            {
                DeviceListBox.AddInternalDiskItem();
            }

            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();

            m_nCurrentControl = 1;
        }

    }
}
