/*
 * Shows a system information page that lists controller details and the enabled or disabled state
 * of numbered software options, and lets the user enter pass keys that change those options.
 * On_Init loads the page layout into a browser control once, On_Show fills it and starts its
 * refresh, and On_Hide stops the refresh again. The options are shown 20 per page over
 * m_nPagesNumber pages; the current page lives in m_nOptionInfoPage, which PageUp and PageDown
 * move in a wrap-around. The soft-key actions all open one pass-key dialog whose result decides
 * which message is shown, and a success refills the page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using OptionProtect = Calleno.OpenCNC.Cnc.OptionProtect;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_SystemInfo : ScreenBase
    {
        #region Constructor

        /// <summary>
        /// The page count is set before CreateScreen and the action table is built last, so the
        /// screen is fully set up before any handler can run.
        /// </summary>
        public Scr_SystemInfo()
        {
            m_nPagesNumber = 4;
            CreateScreen();
            InitFenuActionDic();
        }

        #endregion

        #region Private Field

        /// <summary>
        /// Highest option ID that gets a caption; slots past it on the last page show an empty
        /// label.
        /// </summary>
        const int OPTION_Number = 76;

        OB_Extension m_obeSystemInfo;

        /// <summary>
        /// One-based number of the option page being shown; On_KeyDown keeps it in the range 1 to
        /// m_nPagesNumber.
        /// </summary>
        int m_nOptionInfoPage = 1;
        int m_nPagesNumber;

        #endregion

        #region Implement Screen

        public override void On_Init()
        {
            // The isLoaded check means the browser control is created and its page loaded only
            // once, however often the screen is initialised.
            if (isLoaded == false)
            {
                m_obeSystemInfo = new OB_Extension();

                AddBrowserControlIntoScreen(m_obeSystemInfo);

                m_obeSystemInfo.HStretch = ReLayout.HStretch;
                m_obeSystemInfo.VStretch = ReLayout.VStretch;

                m_obeSystemInfo.Location = new Point(0, 0);
                m_obeSystemInfo.Size = new Size(Width, Height);

                // Refresh stays off until On_Show, so the control does no updates while the screen
                // is hidden.
                m_obeSystemInfo.RefreshEnabled = false;

                m_obeSystemInfo.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\SystemInfo.xml"), true);
            }
        }

        public override void On_Show()
        {
            // The data is refilled on each show, so option and serial changes made elsewhere
            // appear when the screen is shown again.
            FillSystemInfor();

            m_obeSystemInfo.Focus();
            m_obeSystemInfo.UpdateCoordData(true);
            m_obeSystemInfo.RegisterPageUpdateInfo();
            m_obeSystemInfo.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Any open sub-panel is hidden before the page's own updates are stopped, which keeps
            // the reverse of the On_Show order.
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }

            m_obeSystemInfo.UpdateCoordData(false);
            m_obeSystemInfo.UnRegisterPageUpdateInfo();
            m_obeSystemInfo.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // PageUp from page 1 wraps to the last page, and PageDown from the last page wraps to
            // page 1; each change refills the 20 option labels.
            if (e.KeyCode == Keys.Prior)
            {
                m_nOptionInfoPage--;

                if (m_nOptionInfoPage < 1)
                    m_nOptionInfoPage = m_nPagesNumber;

                FillSystemInfor();
            }

            if (e.KeyCode == Keys.Next)
            {
                m_nOptionInfoPage++;

                if (m_nOptionInfoPage > m_nPagesNumber)
                    m_nOptionInfoPage = 1;

                FillSystemInfor();
            }

            // The paging keys above are also passed on, so an open panel still receives every key;
            // F9 opens help only when no panel is open.
            if (ActivePanel != null)
                ActivePanel.On_KeyDown(sender, e);
            else if (e.KeyData == Keys.F9)
                RaiseShowHelp(this, new CncHelpEventArgs("SystemInfo.htm", ""));
        }

        public override void SetChildFocus()
        {
            m_obeSystemInfo.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle nFrm = GetClientRect();

            // This check is needed because a resize can come before On_Init creates the control,
            // for example when CreateScreen sets ClientSize.
            if (m_obeSystemInfo != null)
            {
                m_obeSystemInfo.Location = new Point(nFrm.X, nFrm.Y);
                m_obeSystemInfo.Size = new Size(nFrm.Width, nFrm.Height);
            }

            base.OnResize(e);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Creates the screen.
        /// </summary>
        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(800, 470);
            ScreenName = "Scr_SystemInfo";
        }

        /// <summary>
        /// Initial keyname Routine Dictionary
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoSetOption", new DoActionHandler(DoSetOption));
            AddAction("DoSetSerial", new DoActionHandler(DoSetSerial));
            AddAction("DoSetRestore", new DoActionHandler(DoSetRestore));
            AddAction("DoViewSystemInfo", new DoActionHandler(DoViewSystemInfo));
        }

        /// <summary>
        /// Maps a one-based option ID onto one of two 10-row label columns. For example, ID 23
        /// gives column 1 row 3, and ID 40 gives column 2 row 10. The label is white when the
        /// option is enabled and gray when it is not.
        /// </summary>
        private void UpdateOptionItem(int nOptionID)
        {
            String sOptionLanguageName;
            int nSheetIndex;
            int nOptionIndex;

            // Within each group of 20, IDs 1 to 10 go to column 1 and IDs 11 to 20 go to column 2.
            // Subtracting 1 first keeps ID 20 in column 2.
            nSheetIndex = (((nOptionID - 1) % 20) / 10 == 0) ? 1 : 2;
            // A remainder of 0 means the last row, so IDs such as 10, 20 and 30 map to row 10
            // rather than row 0.
            nOptionIndex = ((nOptionID % 20) % 10 == 0) ? 10 : ((nOptionID % 20) % 10);
            String sOptionFormIndex;

            // IDs past OPTION_Number still fill their label, but with an empty caption, so a label
            // left over from another page is cleared.
            if (nOptionID > OPTION_Number)
            {
                sOptionFormIndex = "";
                sOptionLanguageName = "";
            }
            else
            {
                // The two-digit prefix gives, for example, "07. " before the localized option
                // name.
                sOptionFormIndex = nOptionID.ToString("00") + ". ";

                sOptionLanguageName = ResMap.Lookup("MMI::SysInfo::Option" + nOptionID.ToString());
            }

            // The caption is the same in both branches; only the colour shows whether the option
            // is enabled.
            if (OptionProtect.isOptionEnabled(nOptionID) > 0)
            {
                m_obeSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nSheetIndex.ToString() + "[" + nOptionIndex.ToString() + "].ForeColor"] = "255,255,255";
                m_obeSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nSheetIndex.ToString() + "[" + nOptionIndex.ToString() + "].Caption"] = sOptionFormIndex + sOptionLanguageName;
            }
            else
            {
                m_obeSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nSheetIndex.ToString() + "[" + nOptionIndex.ToString() + "].ForeColor"] = "128,128,128";
                m_obeSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nSheetIndex.ToString() + "[" + nOptionIndex.ToString() + "].Caption"] = sOptionFormIndex + sOptionLanguageName;
            }
        }

        /// <summary>
        /// View System Status page show option status.
        /// </summary>
        private void FillSystemInfor()
        {
            // Returns without doing anything if On_Init has not yet created the control.
            if (m_obeSystemInfo != null)
            {
                m_obeSystemInfo.ComponentProperty["Val_CPUBoradName.Caption"] = Cnc.Hardware.MainBoardPlatformName;
                m_obeSystemInfo.ComponentProperty["Val_CNCSerial.Caption"] = OptionProtect.SerialNo;
                // The axis count is added only for serial-servo machines (see
                // GetEnabledAxesNumString), so otherwise the model name is followed by trailing
                // spaces only.
                m_obeSystemInfo.ComponentProperty["Val_CNCModel.Caption"] = Machine.GetModelAliasName() + "      " + GetEnabledAxesNumString();
                m_obeSystemInfo.ComponentProperty["Val_MachineType.Caption"] = OptionProtect.Machine;

                // A non-zero status shows either the remaining hours or a time-out message,
                // depending on whether TimeRemain is still positive. A zero status shows the OK
                // text.
                if (OptionProtect.Status != 0)
                {
                    if (OptionProtect.TimeRemain > 0)
                        m_obeSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = @ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + " " + @OptionProtect.TimeRemain.ToString() + " hours";
                    else
                        m_obeSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = @ResMap.Lookup("MMI::SysInfo::OptionTimeOut");
                }
                else
                    m_obeSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = @ResMap.Lookup("MMI::SysInfo::OptionStatusOk");


                int nTmpIndex;
                int nRealIndex;
                for (nTmpIndex = 1; nTmpIndex <= 20; nTmpIndex++)
                {
                    // Page p covers IDs (p-1)*20+1 to p*20. For example, page 4 covers IDs 61 to
                    // 80.
                    nRealIndex = (m_nOptionInfoPage - 1) * 20 + nTmpIndex;
                    UpdateOptionItem(nRealIndex);
                }
            }
        }

        /// <summary>
        /// Does the set option.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void DoSetOption(object sender, EventArgs e)
        {
            // The three pass-key actions differ only in the dialog title; OptionProtect.putPassKey
            // decides what the entered key does.
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetOption"));
        }

        /// <summary>
        /// Does the set serial.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void DoSetSerial(object sender, EventArgs e)
        {
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetSerial"));
        }

        /// <summary>
        /// Does the set restore.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void DoSetRestore(object sender, EventArgs e)
        {
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetRestore"));
        }

        /// <summary>
        /// Does the view system info.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void DoViewSystemInfo(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Process all input-cmd action.
        /// </summary>
        /// <param name="szPasswordInputTitle">The sz password input title.</param>
        private void ProcessInputAction(string szPasswordInputTitle)
        {
            // Shared by the pass-key actions: it shows a modal input dialog and reports the result
            // code of OptionProtect.putPassKey.
            Frm_PassOption dlg_PassOption = new Frm_PassOption();

            // KeyPreview lets the form see key events before its controls, so the MMIApi capture
            // handlers receive every key while the dialog is open.
            dlg_PassOption.KeyPreview = true;
            dlg_PassOption.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            dlg_PassOption.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);

            // Centres the dialog horizontally on the primary screen and places it 50 pixels above
            // the vertical centre.
            dlg_PassOption.SetLayout((Screen.PrimaryScreen.Bounds.Width - dlg_PassOption.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - dlg_PassOption.Height) / 2 - 50, szPasswordInputTitle);
            DialogResult eRet = dlg_PassOption.ShowDialogAndChangeFenu();
            if (eRet == DialogResult.OK)
            {
                // Result 0 is success. Codes 1 to 3 each show their own error message, and any
                // other code shows nothing.
                switch (OptionProtect.putPassKey(dlg_PassOption.InputValue))
                {
                    case 0:
                        // The page is refilled before the message box, so the new option states
                        // are shown behind it.
                        FillSystemInfor();
                        // Whether a serial number is now set decides between the plain success
                        // message and the one that asks for a reboot.
                        if (0 == OptionProtect.SerialNo.Length)
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputOk"));
                        else
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputOkReboot"));
                        break;
                    case 1:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputError"));
                        break;
                    case 2:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SysInfo::PassFormatErr"));
                        break;
                    case 3:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SysInfo::SerialErr"));
                        break;
                    default:
                        break;
                }
            }
            // Reached after both OK and cancel, so the dialog is disposed either way.
            dlg_PassOption.Dispose();
        }


        /// <summary>
        /// Gets the enabled axes num string.
        /// </summary>
        /// <returns>The enabled axes num string.</returns>
        private string GetEnabledAxesNumString()
        {
            string szRet = "";
            // Without a serial servo the string is empty and the model caption shows no axis
            // count.
            if (Machine.isSerialServo)
                szRet = OptionProtect.getEnabledAxes().ToString() + " Axes";
            return szRet;
        }
        #endregion

    }
}
