/*
 * Edits the remote I/O COM-port settings on a browser page. FillData copies each port's
 * configuration from SRI into the page's inputs, named from the port number and one of m_szFields;
 * an edit parses the input line, finds the port and field by that name, writes the changed
 * configuration back to SRI and sets m_bModified. Saving is a separate step through
 * SRI.SaveComPortConfig, asked for by the save action or when the screen is hidden with unsaved
 * edits.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.CallenoRemoteInterface;
using ocSriStr = Calleno.OpenCNC.CallenoRemoteInterfaceStruct;

namespace Calleno.MMICommon
{
    /// <summary>
    /// COM-port parameters of the remote I/O interface, one column per supported port (page
    /// SRI_ComParam.xml, inputs "Inp_COM&lt;n&gt;_&lt;field&gt;"): enabled (0/1), protocol,
    /// baud rate, control mode, scan time and time-out. An edit changes the port's setting in
    /// memory; DoSaveSriComParam, or the answer Yes when the screen is left, saves all ports.
    /// </summary>
    public class Scr_SRIComParam : ScreenBase
    {
        /// <summary>
        /// The field names are both the suffix of the page's input names and the keys of the
        /// GetField and SetField switches, so all three must spell them alike.
        /// </summary>
        private static readonly string[] m_szFields = new string[]
        {
            "Enabled", "Protocol", "Baudrate", "ControlMode", "ScanTime", "Timeout"
        };

        private OCBrowser m_ocbComParam;
        /// <summary>
        /// Set by a successful edit, cleared by a successful save or once the hide prompt has been
        /// answered.
        /// </summary>
        private bool m_bModified;

        public Scr_SRIComParam()
        {
            ScreenName = "Scr_SRIComParam";
            InitFenuActionDic();
        }

        #region override
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_ocbComParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbComParam);
            m_ocbComParam.HStretch = Tools.ReLayout.HStretch;
            m_ocbComParam.VStretch = Tools.ReLayout.VStretch;
            m_ocbComParam.Location = new Point(0, 0);
            m_ocbComParam.Size = new Size(Width, Height);
            m_ocbComParam.BorderStyle = BorderStyle.None;
            m_ocbComParam.LoadPage(Paths.Res.RePath(@"\Common\AppData\SRI_ComParam.xml"), true);
            // Refresh stays off until On_Show has filled the page.
            m_ocbComParam.RefreshEnabled = false;
            m_ocbComParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbComParam_OnRequestEdit);
            m_ocbComParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbComParam_OnHintChanged);
        }

        /// <summary>
        /// If SRI failed to initialise, only its message is shown.
        /// </summary>
        public override void On_Show()
        {
            // Without a working SRI the page is neither filled nor given refresh or focus.
            if (!SRI.bInitSuccess)
            {
                ShowMessageBox.Show(SRI.ErrorMessage);
                return;
            }
            FillData();
            m_ocbComParam.RefreshEnabled = true;
            m_ocbComParam.Focus();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbComParam.RefreshEnabled = false;
            if (m_bModified)
            {
                DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
                if (result == DialogResult.Yes)
                    SaveComParam();
                // Cleared whatever the answer or save result, so the next hide does not ask again
                // about the same edits.
                m_bModified = false;
            }
        }

        public override void SetChildFocus()
        {
            if (m_ocbComParam != null)
                m_ocbComParam.Focus();
        }

        protected override void OnResize(System.EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();
            if (m_ocbComParam != null)
            {
                m_ocbComParam.Location = new Point(ClientRect.X, ClientRect.Y);
                m_ocbComParam.Size = new Size(ClientRect.Width, ClientRect.Height);
            }
            base.OnResize(e);
        }
        #endregion

        private void InitFenuActionDic()
        {
            AddAction("DoShowSriComParam", DoShowSriComParam);
            AddAction("DoSaveSriComParam", DoSaveSriComParam);
        }

        private void DoShowSriComParam(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoSaveSriComParam(object sender, System.EventArgs e)
        {
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
            if (result == DialogResult.Yes)
                SaveComParam();
        }

        private void SaveComParam()
        {
            string szError = "";
            if (!SRI.SaveComPortConfig(ref szError))
            {
                // SRI's own error text is preferred; the resource message is used only when it
                // left szError empty.
                ShowMessageBox.Show(szError.Length != 0 ? szError : ResMap.Lookup("SRIParameter::ComPort::WriteError"));
                return;
            }
            m_bModified = false;
            ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingSuccess"));
        }

        private void FillData()
        {
            // Ports run 1 to MaxSupportComNum inclusive; a port whose configuration cannot be read
            // keeps whatever its inputs showed before.
            for (int nComNo = 1; nComNo <= SRI.MaxSupportComNum; nComNo++)
            {
                ocSriStr.TComPortConfig Config = new ocSriStr.TComPortConfig();
                if (!SRI.GetComConfigData(nComNo, ref Config))
                    continue;
                for (int i = 0; i < m_szFields.Length; i++)
                    m_ocbComParam.ComponentValue[ComponentName(nComNo, m_szFields[i])] = GetField(Config, m_szFields[i]);
            }
        }

        /// <summary>
        /// The input line's whole number goes into the edited port's setting; any other text is
        /// refused.
        /// </summary>
        private void m_ocbComParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Marked handled before any check, so the browser never applies its own edit, even
            // when the input is refused.
            e.bHandled = true;
            RaiseReadInputLine(this, this);
            int nValue;
            // Trim lets " 9600 " parse to 9600; an empty line, "abc" or "1.5" leaves the setting
            // and the display unchanged.
            if (InputLineValue.Length == 0 || !int.TryParse(InputLineValue.Trim(), out nValue))
                return;

            for (int nComNo = 1; nComNo <= SRI.MaxSupportComNum; nComNo++)
            {
                for (int i = 0; i < m_szFields.Length; i++)
                {
                    if (!Tools.Str.Equ(e.ComponentName, ComponentName(nComNo, m_szFields[i])))
                        continue;
                    // The configuration is read fresh from SRI, one field changed and the whole of
                    // it written back; a failed read or write returns without marking the screen
                    // modified.
                    ocSriStr.TComPortConfig Config = new ocSriStr.TComPortConfig();
                    if (!SRI.GetComConfigData(nComNo, ref Config))
                        return;
                    SetField(ref Config, m_szFields[i], nValue);
                    if (!SRI.SetComConfigData(nComNo, Config))
                        return;
                    // The shown value is read back from Config, so Enabled normalises: typing 5
                    // stores true and shows 1.
                    m_ocbComParam.ComponentValue[e.ComponentName] = GetField(Config, m_szFields[i]);
                    m_bModified = true;
                    return;
                }
            }
        }

        private void m_ocbComParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // The browser's hint line is passed up as the screen's hint.
            RaisePutHint(this, new HintEventArgs(m_ocbComParam.HintLine));
        }

        private static string ComponentName(int nComNo, string szField)
        {
            return string.Format("Inp_COM{0}_{1}", nComNo, szField);
        }

        private static int GetField(ocSriStr.TComPortConfig Config, string szField)
        {
            switch (szField)
            {
                case "Enabled": return Config.bEnabled ? 1 : 0;
                case "Protocol": return Config.ProtocolType;
                case "Baudrate": return Config.BaudrateType;
                case "ControlMode": return Config.ControlMode;
                case "ScanTime": return Config.nScanTime;
                // Any name not matched falls to the time-out, here and in SetField.
                default: return Config.nTimeout;
            }
        }

        private static void SetField(ref ocSriStr.TComPortConfig Config, string szField, int nValue)
        {
            switch (szField)
            {
                case "Enabled": Config.bEnabled = (nValue != 0); break;
                case "Protocol": Config.ProtocolType = nValue; break;
                case "Baudrate": Config.BaudrateType = nValue; break;
                case "ControlMode": Config.ControlMode = nValue; break;
                case "ScanTime": Config.nScanTime = nValue; break;
                default: Config.nTimeout = nValue; break;
            }
        }
    }
}
