/*
 * Shows a paged table of the axes listed in Machine.SerialServo.m_AbsUsageAxesID and lets the
 * operator zero the machine position of the focused axis. On_Init builds the browser control and
 * loads the XML page. On_Show computes the page count, seeds a per-axis status array from each
 * axis's home state, draws the current page and starts a one-second timer. Each tick moves entries
 * between UNSET and WAITSET from the polled home state. DoSetMachineHome maps the focused button
 * and the current page to an axis index, and On_PreHide promotes WAITSET entries to SET before
 * stopping the timer. The status array shares its indexing with m_AbsUsageAxesID.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_AbsoluteSetting : ScreenBase
    {
        /// <summary>
        /// Per-axis state. GetAbsAxisStatus turns it into a caption, and GetAbsAxisBackColor shows
        /// UNSET as red, WAITSET as yellow and SET as green.
        /// </summary>
        enum StatusType
        { 
           UNSET = 0,
           WAITSET = 1,
           SET = 2
        }
        /// <summary>
        /// Rows per page. It is also the number of Lab_Axis_n / Btn_Status_n pairs the page
        /// addresses, numbered 1 to 8.
        /// </summary>
        private const int MAX_Row = 8;
        /// <summary>
        /// Keeps the status array from being reallocated on later shows, so it keeps the length it
        /// had on the first On_Show.
        /// </summary>
        private bool m_isInitial = false;
        /// <summary>
        /// Page numbers are 1-based. CalculateTotalPage gives 0 when there are no axes.
        /// </summary>
        private int m_nKeepTotalPage = 1;
        private int m_nKeepCurrentPage = 1;
        /// <summary>
        /// Name of the last focused browser component, such as "Btn_Status_3". DoSetMachineHome
        /// reads the row number after its last underscore.
        /// </summary>
        private string m_szCurrentFocusName = "";
        System.Windows.Forms.Timer m_tmr1000ms;
        private OCBrowser m_ocbAbsoluteSetting;
        /// <summary>
        /// Indexed in the same order as m_AbsUsageAxesID, one entry per axis.
        /// </summary>
        private StatusType[] m_AbsAxisStatusList;

        public Scr_AbsoluteSetting()
        {
            ScreenName = @"Scr_AbsoluteSetting";
            // Menu actions are registered in the constructor, so they exist before On_Init has
            // run.
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_ocbAbsoluteSetting = new OB_Extension();
            m_tmr1000ms = new System.Windows.Forms.Timer();

            AddBrowserControlIntoScreen(m_ocbAbsoluteSetting);
            m_ocbAbsoluteSetting.HStretch = ReLayout.HStretch;
            m_ocbAbsoluteSetting.VStretch = ReLayout.VStretch;

            m_ocbAbsoluteSetting.Location = new Point(0, 0);
            m_ocbAbsoluteSetting.Size = new Size(Width, Height);

            m_tmr1000ms.Interval = 1000;
            m_tmr1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
            // The timer is created disabled. On_Show enables it and On_PreHide disables it, so
            // polling only runs while the screen is shown.
            m_tmr1000ms.Enabled = false;
            
            m_ocbAbsoluteSetting.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AbsoluteSetting_OnFocusChanged);

            this.ClientSize = ReLayout.Size(800, 470);
            m_ocbAbsoluteSetting.LoadPage(Paths.Res.RePath(@"\Common\AppData\AbsoluteSetting.xml"), true);
        }

        public override void On_Show()
        {
            // Order matters here. UpdatePageContext reads the page total and the status array, so
            // both must be computed first.
            CalculateTotalPage();
            InitialAxesStatusList();
            UpdatePageContext();
            m_ocbAbsoluteSetting.Focus();
            m_tmr1000ms.Enabled = true;
        }

        public override void On_PreHide(object sender, ActionEventArgs e)
        {
            // Axes that became home-OK while the screen was shown are recorded as SET. The next
            // On_Show rebuilds every entry from the home state again.
            for (int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i++)
            {
                if (m_AbsAxisStatusList[i] == StatusType.WAITSET)
                {
                    m_AbsAxisStatusList[i] = StatusType.SET;
                }
            }
            m_tmr1000ms.Enabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Page Down advances one page and Page Up goes back one. Both wrap around in
            // ChangeCurrentPageUp.
            if (e.KeyCode == Keys.Next)//下一頁
            {
                ChangeCurrentPageUp(false);
                return;
            }

            if (e.KeyCode == Keys.Prior)//上一頁
            {
                ChangeCurrentPageUp(true);
                return;
            }
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            int axisSetAbs;
            DialogResult dr;
            switch (e.Action)
            {
                case @"DoSetMachineHome":
                    // Maps the focused row to an axis index. For example, page 2 with focus
                    // "Btn_Status_3" gives (2-1)*8+3-1 = 10. If the focus name has no numeric
                    // suffix, Convert.ToInt32 throws.
                    axisSetAbs = (m_nKeepCurrentPage - 1) * MAX_Row + Convert.ToInt32(m_szCurrentFocusName.Substring(m_szCurrentFocusName.LastIndexOf("_") + 1)) - 1;
                    dr = DialogResult.Yes;
                    // An axis that is already WAITSET or SET asks for a Yes/No confirmation before
                    // being zeroed again. An UNSET axis is zeroed without asking.
                    if (m_AbsAxisStatusList[axisSetAbs] == StatusType.WAITSET || m_AbsAxisStatusList[axisSetAbs] == StatusType.SET)
                    {//確認視窗
                        dr = ShowMessageBox.Show(ResMap.Lookup("MMI::AbsoluteSetting::QueryUpdateSet"), ResMap.Lookup("MMI::AbsoluteSetting::AbsUpdateTitle"), Frm_MMIMessageBox.InputButton.YesNo);
                    }
                    if (dr != DialogResult.Yes)
                    {
                        break;
                    }

                    int SerialID = 0;

                    // The stored ID is passed to SetAbsHome unchanged, while the Machine.Axis
                    // calls elsewhere use the ID minus 1.
                    SerialID = Machine.SerialServo.m_AbsUsageAxesID[axisSetAbs];
                    
                    //設置絕對原點
                    SetAbsHome(SerialID);
                    // The row turns WAITSET and is redrawn at once. The timer then keeps it
                    // WAITSET while the axis reports home OK, or drops it to UNSET if it does not.
                    UpdateAbsAxisStatus(axisSetAbs, StatusType.WAITSET);

                    break;
                case @"DoResumeAbsHomeSet":
                    // Redrawing writes Enabled = "True" again on every visible status button.
                    UpdatePageContext();
                    break;
                case @"DoSuspendAbsHomeSet":
                    {
                        // Writes the Enabled property of all eight status buttons, hidden rows
                        // included. UpdatePageContext, called on resume and on each timer tick,
                        // rewrites it as "True" for the visible rows.
                        for (int i = 0; i < MAX_Row; i++)
                        {
                            m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.Enabled", i + 1)] = "Flase";
                        }
                    }
                    break;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle recClient = GetClientRect();

            // OnResize can run before On_Init creates the browser, so the null check skips layout
            // until then.
            if ((m_ocbAbsoluteSetting != null))
            {
                m_ocbAbsoluteSetting.Location = new Point(recClient.X, recClient.Y);
                m_ocbAbsoluteSetting.Size = new Size(recClient.Width, recClient.Height);
            }

            // Call the base class
            base.OnResize(e);
        }

        /// <summary>
        /// 初始化功能表的Action
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction(@"DoShowAbsHomeSet", DoShowAbsHomeSet);
            AddAction("ExitAbsHomeSet", ExitAbsHomeSet);
        }

        private void DoShowAbsHomeSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void ExitAbsHomeSet(object sender, EventArgs e)
        {
            // Returns to the previous screen and points the function-key bar at the
            // "SerialTunning" menu.
            RaiseBackPreScreen();
            CustomApi.Fbr_FunctionKey.LinkTo("SerialTunning");
        }

        private void OCB_AbsoluteSetting_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szCurrentFocusName = e.ComponentName;
        }

        private void CalculateTotalPage()
        {
            // Ceiling division. With 17 axes: 17/8 = 2, remainder 1, so 3 pages.
            m_nKeepTotalPage = Machine.SerialServo.m_AbsUsageAxesID.Count / MAX_Row;
            m_nKeepTotalPage += (Machine.SerialServo.m_AbsUsageAxesID.Count % MAX_Row) > 0 ? 1 : 0;
        }

        private void ChangeCurrentPageUp(bool isPageup)
        {
            if (isPageup)
            {
                m_nKeepCurrentPage--;
                if (m_nKeepCurrentPage < 1)
                {
                    // Going back from page 1 wraps to the last page. Math.Max keeps the page at 1
                    // when there are zero pages.
                    m_nKeepCurrentPage = Math.Max(1, m_nKeepTotalPage);
                }
            }
            else
            {
                m_nKeepCurrentPage++;
                if (m_nKeepCurrentPage > m_nKeepTotalPage)
                {
                    m_nKeepCurrentPage = 1;
                }
            }
            UpdatePageContext();
        }

        private void InitialAxesStatusList()
        {
            if (!m_isInitial)
            {
                // Sized from the axis count at the first show only.
                m_AbsAxisStatusList = new StatusType[Machine.SerialServo.m_AbsUsageAxesID.Count];
                m_isInitial = true;
            }

            for (int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i++)
            {
                // IDs in m_AbsUsageAxesID are 1-based, so 1 is subtracted for Machine.Axis. A
                // homed axis starts as SET and any other as UNSET.
                if (Machine.Axis.isHomeOK(Machine.SerialServo.m_AbsUsageAxesID[i] - 1))
                {
                    m_AbsAxisStatusList[i] = StatusType.SET;
                }
                else
                {
                    m_AbsAxisStatusList[i] = StatusType.UNSET;
                }
            }
            return;
        }

        private void UpdatePageContext()
        {
            // Rows to fill on this page. With 17 axes on page 3: min(8, 17-16) = 1 row, and rows 2
            // to 8 are hidden.
            int totalCaseInPage = Math.Min(MAX_Row, Machine.SerialServo.m_AbsUsageAxesID.Count - (m_nKeepCurrentPage - 1) * MAX_Row); 
            //目前頁數要顯示的次數
            for (int ii = 0; ii < MAX_Row; ii++)
            {
                if ( totalCaseInPage > ii)
                {
                    // Global axis index for this row. It is used for the axis name, the caption
                    // and the colour.
                    int nIndex = (m_nKeepCurrentPage - 1) * MAX_Row + ii; 
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Lab_Axis_{0}.Visible", ii + 1)] = "True";
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Lab_Axis_{0}.Caption", ii + 1)] = Machine.Axis.GetName(Machine.SerialServo.m_AbsUsageAxesID[nIndex] - 1, true);
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.Visible", ii + 1)] = "True";
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.Enabled", ii + 1)] = "True";
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.Caption", ii + 1)] = GetAbsAxisStatus(nIndex);
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.BackColor", ii + 1)] = GetAbsAxisBackColor(nIndex);
                }
                else
                {
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Lab_Axis_{0}.Visible", ii + 1)] = "Flase";
                    m_ocbAbsoluteSetting.ComponentProperty[string.Format("Btn_Status_{0}.Visible", ii + 1)] = "Flase";
                }
            }
            // Page indicator, for example "[3/3]".
            m_ocbAbsoluteSetting.ComponentProperty["Lab_Page.Caption"] = string.Format("[{0}/{1}]", m_nKeepCurrentPage, m_nKeepTotalPage);
        }

        private void SetAbsHome(int nAxisID)
        {
            // Sets the machine position of the given axis to 0 through the CNC API.
            Cnc.NcSetMachinePosition((int)nAxisID, 0);
        }

        private void UpdateAbsAxisStatus(int nAbsAxisNum, StatusType tType)
        {
            m_AbsAxisStatusList[nAbsAxisNum] = tType;
            UpdatePageContext();
        }

        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < Machine.SerialServo.m_AbsUsageAxesID.Count; i++)
            {
                // A home-OK axis moves from UNSET to WAITSET and keeps SET if it already has it.
                // An axis that is not home-OK drops to UNSET from any state. The page is redrawn
                // on every tick.
                if (Machine.Axis.isHomeOK(Machine.SerialServo.m_AbsUsageAxesID[i] - 1))
                {
                    if (m_AbsAxisStatusList[i] == StatusType.UNSET)
                    {
                        m_AbsAxisStatusList[i] = StatusType.WAITSET;
                    }
                }
                else
                {
                    m_AbsAxisStatusList[i] = StatusType.UNSET;
                }
            }
            UpdatePageContext();
        }

        private string GetAbsAxisStatus(int nAbsAxisNum)
        {
            // An index outside the checked range yields an empty caption instead of a status text.
            if (nAbsAxisNum < 0 || nAbsAxisNum > Machine.SerialServo.m_AbsUsageAxesID.Count)
            {
                return string.Empty;
            }


            string szStatus = string.Empty;

            switch (m_AbsAxisStatusList[nAbsAxisNum])
            {
                case StatusType.UNSET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext");
                    break;
                case StatusType.WAITSET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsWaitSetContext");
                    break;
                case StatusType.SET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsSetContext");
                    break;
            }

            return szStatus;
        }

        private string GetAbsAxisBackColor(int nAbsAxisNum)
        {
            // Same range check as GetAbsAxisStatus. Colours are returned as "R,G,B" strings for
            // the BackColor property.
            if (nAbsAxisNum < 0 || nAbsAxisNum > Machine.SerialServo.m_AbsUsageAxesID.Count)
            {
                return string.Empty;
            }

            string szBackColor = string.Empty;

            switch (m_AbsAxisStatusList[nAbsAxisNum])
            {
                case StatusType.UNSET:
                    szBackColor = "255,0,0";
                    break;
                case StatusType.WAITSET:
                    szBackColor = "255,255,0";
                    break;
                case StatusType.SET:
                    szBackColor = "0,255,0";
                    break;
            }

            return szBackColor;
        }
    }
}
