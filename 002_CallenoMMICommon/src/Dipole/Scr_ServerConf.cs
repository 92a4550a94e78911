/*
 * Hosts a browser page for the kernel server settings: an auto-start value and a connection
 * timeout, both read from and written to the config file under the keys "KernelServer" and
 * "TimeOut". The page and both values are loaded on init and again on every show. Edits are copied
 * into working fields when the browser's editor closes. Only the "DoSetKernelServ" action writes
 * them back, so coming back to the screen without that action replaces the edit with the stored
 * value. Two other named actions launch the server executable or request a screen switch, and each
 * edit request first passes an authorization check.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
//
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Dipole;

namespace Calleno.MMICommon.Dipole
{
    public class Scr_ServerConf : ScreenBase
    {
        /// <summary>
        /// Created in On_Init, so it is null before then; OnResize checks for that.
        /// </summary>
        private OCBrowser m_ocbKernelServ;
        /// <summary>
        /// Name of the browser component that last took focus; OnEditorClose uses it to tell which
        /// field was just edited.
        /// </summary>
        private string m_szEditField;
        /// <summary>
        /// Working values shown and edited in the page; these are what DoSetKernelServ saves.
        /// </summary>
        private string m_szIsAutoStart = "";
        private string m_szTimeOut = "";
        /// <summary>
        /// Values as read from the config file at the last load of the page.
        /// </summary>
        private string m_szOrgIsAutoStart = "";
        private string m_szOrgTimeOut = "";

        public Scr_ServerConf()
        {
            CreateScreen();
            InitFenuActionDic();
            return;
        }

        public override void On_Init()
        {
            // Guard so the browser and its handlers are created only once; later visits go through
            // On_Show.
            if (isLoaded) { return; }
            m_ocbKernelServ = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbKernelServ);
            
            m_ocbKernelServ.HStretch = ReLayout.HStretch;
            m_ocbKernelServ.VStretch = ReLayout.VStretch;
            m_ocbKernelServ.Location = new Point(0, 0);
            m_ocbKernelServ.Size = new Size(this.Width, this.Height);

            m_ocbKernelServ.BorderStyle = BorderStyle.None;

            m_ocbKernelServ.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_KernelServ_OnHintChanged);
            m_ocbKernelServ.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_KernelServ_OnFocusChanged);
            m_ocbKernelServ.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_KernelServ_OnRequestEdit);
            m_ocbKernelServ.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_KernelServ_OnEditorClose);
            // Refresh stays off until On_Show turns it on, and On_Hide turns it off again.
            m_ocbKernelServ.RefreshEnabled = false;


            // The page must be loaded before component values are assigned, since the values go
            // into components of this page.
            m_ocbKernelServ.LoadPage(Paths.Res.RePath("\\Common\\AppData\\KernelParamSet.xml"), true);

            // 自動啟動服務
            m_szOrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            m_szIsAutoStart = m_szOrgIsAutoStart;
            m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"] = m_szOrgIsAutoStart;

            // 連線逾時時間
            m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            m_szTimeOut = m_szOrgTimeOut;
            m_ocbKernelServ.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;
        }

        public override void On_Show()
        {
            // Reloads the page and rereads both settings on each show, so any edit not saved with
            // DoSetKernelServ is replaced by the stored value.
            m_ocbKernelServ.LoadPage(Paths.Res.RePath("\\Common\\AppData\\KernelParamSet.xml"), true);

            // 自動啟動服務
            m_szOrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            m_szIsAutoStart = m_szOrgIsAutoStart;
            m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"] = m_szOrgIsAutoStart;

            // 連線逾時時間
            m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            m_szTimeOut = m_szOrgTimeOut;
            m_ocbKernelServ.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;
            
            m_ocbKernelServ.RefreshEnabled = true;
            m_ocbKernelServ.Focus();              
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbKernelServ.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            this.m_ocbKernelServ.Focus();
            return;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle r = base.GetClientRect();
            // The constructor sets ClientSize, which can raise a resize before On_Init has created
            // the browser; hence the null check.
            if (this.m_ocbKernelServ != null)
            {
                this.m_ocbKernelServ.Location = new Point(r.X, r.Y);
                this.m_ocbKernelServ.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Binds action names to their handlers; the screen dispatches actions by these exact
        /// strings.
        /// </summary>
        private void InitFenuActionDic()
        {
            this.AddAction("DoStartKernelServer", new ScreenBase.DoActionHandler(this.DoStartKernelServer));
            this.AddAction("DoSetKernelServ", new ScreenBase.DoActionHandler(this.DoSetKernelServ));
            this.AddAction("DoConnectKernelServer", new ScreenBase.DoActionHandler(this.DoConnectKernelServer));
        }

        private void DoStartKernelServer(object sender, EventArgs e)
        {
            try
            {
                string _szKernelServerExe = "\\DiskC\\Shared\\DOTNET\\OCAPIServer_WinCE.exe";
                if (File.Exists(_szKernelServerExe))
                {
                    // Starts the server with the "NO_UI" argument and does not wait for it to
                    // finish.
                    Process.Start(_szKernelServerExe, "NO_UI");

                    // After the launch, the start message is shown only when PLC S bit 98 reads
                    // zero.
                    if (Cnc.PLC.SBit[98] == 0)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerStart"));
                    }
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerNotExist") + " : "+_szKernelServerExe);
                }
            }
            catch
            {
                // Any failure while checking or launching ends in this one generic message; the
                // exception detail is not shown.
                ShowMessageBox.Show("Error: Scr_KernelServ => ProcessAction");
            }
        }
        /// <summary>
        /// Saves the working values, not what the page shows right now; a field whose editor has
        /// not closed yet is not included.
        /// </summary>
        private void DoSetKernelServ(object sender, EventArgs e)
        {
            ConfigFile.SetConfigNodeValue("KernelServer", m_szIsAutoStart);
            ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
        }
        private void DoConnectKernelServer(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        // Define Screen
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = "Scr_ServerConf";
        } 

        private void OCB_KernelServ_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(this.m_ocbKernelServ.HintLine));
        }

        private void OCB_KernelServ_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {           
            this.m_szEditField = e.ComponentName;            
        }

        private void OCB_KernelServ_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the "EditKernelServer" right, the request is routed to the input line and
            // marked handled here instead of being left to the browser.
            if (!AuthoManager.CheckActionValid("EditKernelServer"))
            {
                this.RaiseReadInputLine(this, this);
                e.bHandled = true;
            }
            return;
        }

        private void OCB_KernelServ_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only the field named by the last focus change is copied, and its value is stored as
            // its ToString text.
            if (m_szEditField == ("Inp_IsAutoStart"))
            {
                m_szIsAutoStart = m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"].ToString();
            }
            if (m_szEditField == ("Inp_TimeOut"))
            {
                m_szTimeOut = m_ocbKernelServ.ComponentValue["Inp_TimeOut"].ToString();
            }

            // Focus returns to the browser so keyboard input keeps going to the page.
            this.m_ocbKernelServ.Focus();
        }
    }
}
