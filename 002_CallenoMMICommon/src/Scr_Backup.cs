/*
 * Runs the backup screen. On_Init builds the backup item manager from BackupItemList and a hidden
 * Scr_SelectItem panel that fills the screen; DoShowSelectItem brings that panel to the front as
 * ActivePanel, and key, focus and action calls are forwarded to it. DoBackSys reads the committed
 * selection, then either hands the whole-system item to SB or maps the boxes to EBackupItem flags
 * and runs BackupAction on them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Backup screen: the operator picks the items, the place, the file name and a comment on
    /// Scr_SelectItem, shown inside this screen; DoBackSys then writes the chosen items into
    /// "&lt;name&gt;_MB_&lt;crc&gt;.zip" at the chosen place with BackupAction, or, when the
    /// whole-system item is chosen, the system package with SB.
    /// </summary>
    public class Scr_Backup : ScreenBase
    {
        private Scr_SelectItem m_scrSelectItem;
        private IBackupItemMgr m_BackupItemMgr;

        public Scr_Backup()
        {
            ScreenName = "Scr_Backup";
            InitFenuActionDic();
        }

        #region override
        public override void On_Init()
        {
            // The guard makes a repeated call build nothing a second time.
            if (isLoaded)
                return;

            // Built once and reused by every DoBackSys run.
            m_BackupItemMgr = new BackupItemMgr(new BackupItemList().GetBackupItemList());

            m_scrSelectItem = new Scr_SelectItem();
            m_scrSelectItem.Location = new Point(0, 0);
            m_scrSelectItem.Size = new Size(Width, Height);
            m_scrSelectItem.Visible = false;
            // Its steps raise the next action (file comment, query) through the action dispatch,
            // which brings them back here.
            m_scrSelectItem.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(m_scrSelectItem);
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Only the panel that is in front is hidden, and ActivePanel is cleared so key and
            // action calls are dropped until it is shown again.
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
                ActivePanel.On_KeyDown(sender, e);
        }

        public override void SetChildFocus()
        {
            if (ActivePanel != null)
                ActivePanel.SetChildFocus();
        }

        /// <summary>
        /// The item, place, name and comment steps are Scr_SelectItem's.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
                ActivePanel.ProcessAction(sender, e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The panel is null until On_Init, and a resize before that only resizes the screen.
            if (m_scrSelectItem != null)
            {
                m_scrSelectItem.Location = new Point(0, 0);
                m_scrSelectItem.Size = new Size(Width, Height);
            }
            base.OnResize(e);
        }
        #endregion

        private void InitFenuActionDic()
        {
            // DoShowSelectItem and DoBackSys are the action names the dispatch calls these
            // handlers by.
            AddAction("DoShowSelectItem", new DoActionHandler(DoShowSelectItem));
            AddAction("DoBackSys", new DoActionHandler(DoBackSys));
        }

        /// <summary>
        /// Shows this screen with the item selection, every available item chosen.
        /// </summary>
        private void DoShowSelectItem(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // The panel is brought to the front only once; later calls just forward the action to
            // it.
            if (ActivePanel != m_scrSelectItem)
            {
                setScreenFront(m_scrSelectItem);
                ActivePanel = m_scrSelectItem;
            }
            m_scrSelectItem.ProcessAction(sender, e);
        }

        /// <summary>
        /// Backs up what Scr_SelectItem committed, at the place the backup dialog chose.
        /// </summary>
        private void DoBackSys(object sender, ActionEventArgs e)
        {
            // While the controller is busy nothing is backed up.
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }
            // A null list is reported as a failed list and ends the run.
            bool[] bSelectList = Scr_SelectItem.GetSelectItemList();
            if (bSelectList == null)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                return;
            }

            // The place comes from FileDialogBox's static last chosen directory, not from this
            // screen.
            string szDestDir = FileDialogBox.SelectedDirPath;
            string szFileName = m_scrSelectItem.FileName + m_scrSelectItem.FileNameExt;
            // The whole-system box wins: when it is ticked the other boxes are ignored and only SB
            // writes the package.
            if (bSelectList[(int)Scr_SelectItem.SelectItem.OBMETEC])
            {
                string szMsg = "";
                // A non-empty szMsg after the call is treated as the error text; empty means
                // success.
                SB.LocalBackup(szFileName, szDestDir, ref szMsg);
                if (szMsg.Length != 0)
                    ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Backup::MsgTitle"));
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess"),
                        ResMap.Lookup("MMI::Backup::MsgTitle"));
                return;
            }

            bool[] bItemList = GetBackupItemList(bSelectList);
            // IndexOf returns -1 when no flag is true, so a selection with no mappable item stops
            // here.
            if (Array.IndexOf(bItemList, true) < 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::EmptyItem"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                return;
            }

            // The manager holds the items; bItemList says which of them, by EBackupItem index, go
            // into the zip.
            IBackupAction Backup = new BackupAction(m_BackupItemMgr, bItemList, true, true);
            Backup.SetDestPath(szDestDir, szFileName);
            Backup.SetZipFileComment(m_scrSelectItem.FileComment);
            Backup.DoBackUpFile(true);
        }

        /// <summary>
        /// The backup items (EBackupItem order) of the Scr_SelectItem boxes.
        /// </summary>
        private static bool[] GetBackupItemList(bool[] bSelectList)
        {
            // Sized by EBackupItem.COUNT and filled by name, so a change in either enum's order
            // needs no change here; SystemInfoTxt and SysData have no box and always stay false,
            // and bSelectList must be long enough for every SelectItem index used.
            bool[] bItemList = new bool[(int)EBackupItem.COUNT];
            bItemList[(int)EBackupItem.Ladder] = bSelectList[(int)Scr_SelectItem.SelectItem.PLC];
            bItemList[(int)EBackupItem.Parameter] = bSelectList[(int)Scr_SelectItem.SelectItem.PARAMETER];
            bItemList[(int)EBackupItem.ParameterExt] = bSelectList[(int)Scr_SelectItem.SelectItem.PARAMETEREXT];
            bItemList[(int)EBackupItem.Macro] = bSelectList[(int)Scr_SelectItem.SelectItem.MACRO];
            bItemList[(int)EBackupItem.Registry] = bSelectList[(int)Scr_SelectItem.SelectItem.REGISTRY];
            bItemList[(int)EBackupItem.OCRes] = bSelectList[(int)Scr_SelectItem.SelectItem.OCRES];
            bItemList[(int)EBackupItem.HistoryAlarm] = bSelectList[(int)Scr_SelectItem.SelectItem.HISTORYALARM];
            bItemList[(int)EBackupItem.OPLog] = bSelectList[(int)Scr_SelectItem.SelectItem.OPLOG];
            bItemList[(int)EBackupItem.DriverParameter] = bSelectList[(int)Scr_SelectItem.SelectItem.DRIVERPARAM];
            bItemList[(int)EBackupItem.DataLog] = bSelectList[(int)Scr_SelectItem.SelectItem.DATALOG];
            bItemList[(int)EBackupItem.AuthoData] = bSelectList[(int)Scr_SelectItem.SelectItem.AUTHODATA];
            bItemList[(int)EBackupItem.SPLCAData] = bSelectList[(int)Scr_SelectItem.SelectItem.SPLCADATA];
            bItemList[(int)EBackupItem.ECamData] = bSelectList[(int)Scr_SelectItem.SelectItem.ECAMDATA];
            bItemList[(int)EBackupItem.SRIParameter] = bSelectList[(int)Scr_SelectItem.SelectItem.SRI_PARAMETER];
            bItemList[(int)EBackupItem.RotData] = bSelectList[(int)Scr_SelectItem.SelectItem.ROTDATA];
            return bItemList;
        }
    }
}
