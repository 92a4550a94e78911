/*
 * Lists program files from the CNC NC directory, filtered by extension, and lets the operator load
 * one as the main program. The constructor sizes the screen and registers two named actions.
 * On_Init builds a title label and a file list once. On_Show then points the list at the
 * directory, refreshes it and writes the path and free disk space into the title. Picking a file
 * calls MMIApi.SelectMainProgram, and only on success raises the ".." hint. OnResize stacks the
 * title strip above the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.MMICommon.Machine;
using Keys = System.Windows.Forms.Keys;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_FileSel : ScreenBase  //選檔案子程式
    {
        #region Member data
        private OCLabel m_oclFileMgrTitle;
        private OBFileList m_OBFileList;
        /// <summary>
        /// Semicolon-separated patterns, handed unchanged to SetPathFilter in On_Show together with
        /// the NC directory.
        /// </summary>
        private string m_szFilter = "*.edit;*.demo;*.bj;*.anc;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.";

        #endregion

        #region Override Function
        public Scr_FileSel()
        {
            CreateScreen();
        }
        public override void On_Init()
        {
            // On_Init can be reached again after loading; the guard keeps the controls and the
            // OnFileSelected subscription from being created twice.
            if (isLoaded)
                return;

            m_oclFileMgrTitle = new OCLabel();
            m_OBFileList = new OBFileList();

            m_oclFileMgrTitle.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_oclFileMgrTitle.Location = ReLayout.Point(0, 0);
            m_oclFileMgrTitle.Size = ReLayout.Size(800, 25);
            m_oclFileMgrTitle.BorderStyle = BorderStyle.Fixed3D;
            m_oclFileMgrTitle.Text = "";
            m_oclFileMgrTitle.BackColor = Color.White;
            m_oclFileMgrTitle.ForeColor = Color.Black;

            m_OBFileList.BackColor = Color.White;
            m_OBFileList.Location = new Point(0, 0);
            // Temporary full-screen size; OnResize(null) below replaces it with the strip under
            // the title.
            m_OBFileList.Size = new Size(Width, Height);
            m_OBFileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
            // Sorting and the extra column are set before the first RefreshFileList in On_Show;
            // the column is added only when axes groups are enabled.
            m_OBFileList.isSortByMultiMark = true;
            if(Machine.isEnableAxesGroup)
                m_OBFileList.AddMultiCol();

            this.Controls.Add(m_oclFileMgrTitle);
            this.Controls.Add(m_OBFileList);

            // Runs the layout once now that both controls exist, because earlier resizes skipped
            // the null controls.
            OnResize(null);
        }

        public override void On_Show()
        {
            //Since this page show, set page title
            PutTitleString(ResMap.Lookup("MMI::AssignMain::FormTitle"));

            m_OBFileList.SetPathFilter(Paths.CncDir.NC, m_szFilter);
            m_OBFileList.RefreshFileList();

            // Free space is divided by 1000 and shown as KB; for example, 2,500,000 becomes
            // "2500KB".
            m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000).ToString() + "KB";

            m_OBFileList.SetFocus();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Stops list refreshing while hidden; On_Show rebuilds the list with RefreshFileList.
            m_OBFileList.DisableRefresh();
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // F9 is the only key handled; it opens the select-file help page.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpSelectFile.htm", ""));
            }
        }
        public override void SetChildFocus()
        {
            m_OBFileList.SetFocus();
        }
        protected override void OnResize(EventArgs e)
        {
            Rectangle r;
            r = GetClientRect();
            // Resize can fire before On_Init, for example when CreateScreen sets ClientSize, so
            // both controls are checked for null.
            if (m_oclFileMgrTitle != null)
            {
                m_oclFileMgrTitle.Location = new Point(r.X, r.Y);
                // The title is 25 units tall scaled by ScreenStretch; at 1.5 that is (int)37.5 =
                // 37 px, and the list gets the remaining height.
                m_oclFileMgrTitle.Size = new Size(r.Width, (int)(25 * MMIConfig.ScreenStretch));
            }
            if (m_OBFileList != null)
            {
                m_OBFileList.Location = new Point(r.X, r.Y + (int)(25 * MMIConfig.ScreenStretch));
                m_OBFileList.Size = new Size(r.Width, r.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }
        #endregion

        #region Private Function       //啟動時Call的Function
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);

            ScreenName = "Scr_FileSel";

            CloseButtonVisible = false;

            AddAction("DoSelectMainProg", new DoActionHandler(SelectMainProg));
            AddAction("ExitSelectMainProg", new DoActionHandler(DoExitSelectMainProgram));
        }
        #endregion

        #region Action Function
        private void SelectMainProg(object sender, EventArgs e)
        {
            RaiseChangeFenu(this, new HintEventArgs("SelectMainProg"));
            RaiseSwitchScreen();
        }

        private void DoExitSelectMainProgram(object sender, EventArgs e)
        {
            // The reset is sent only when program 1 is not running "NETDNC"; leaving during a
            // NETDNC run skips it.
            if (Cnc.State.CurrentExeProgram(1) != "NETDNC")
            {
                // Stop downloading
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }

            RaiseBackPreScreen();
        }
        /// <summary>
        /// Runs when the list reports a selection. A false return from SelectMainProgram leaves the
        /// function keys unchanged.
        /// </summary>
        private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            //load main program
            if (!MMIApi.SelectMainProgram(m_OBFileList.GetFileName(e.m_SelectItem)))
                return;

            RaiseChangeFenu(this, new HintEventArgs(".."));
        }
        #endregion

    }

}
