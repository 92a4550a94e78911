/*
 * Provides a settings screen: a browser page that edits the server address, retry count, retry
 * delay and timeout, and writes them with a transfer mode into an XML settings file. On_Init
 * builds the browser once and wires its events; On_Show reloads the page and resets the edited
 * values from the settings file. Each field has an original copy, read at load, and a working copy
 * that is updated when the user closes an editor on that field. The action handlers save the
 * working copies with a fixed transfer mode, or restore the originals. The nested ConfigFile loads
 * the settings file once and saves it after every change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Dipole
{
    public class Scr_ClientConf : ScreenBase
    {
        //========================================
        #region 建構函式
        //========================================
        public Scr_ClientConf()
        {
            // Setting ClientSize here can raise OnResize before the browser exists, which is why
            // OnResize checks for null.
            CreateScreen();

            InitFenuActionDic();
        }
        #endregion

        #region 公開函數
        //========================================
        public override void On_Init()
        {
            // isLoaded comes from the base screen; once it is set, the browser and its event
            // wiring are not created a second time.
            if (isLoaded) return;

            m_ocbNetworkConnect = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNetworkConnect);
            m_ocbNetworkConnect.HStretch =
                Tools.ReLayout.HStretch;
            m_ocbNetworkConnect.VStretch =
                Tools.ReLayout.VStretch;
            {
                m_ocbNetworkConnect.Location = new Point(0, 0);
                m_ocbNetworkConnect.Size = new Size(Width, Height);
                m_ocbNetworkConnect.BorderStyle = BorderStyle.None;
                m_ocbNetworkConnect.OnHintChanged +=
                    new OCBrowser.HintChangedEventHandler(
                        m_ocbNetworkConnect_OnHintChanged);
                m_ocbNetworkConnect.OnFocusChanged +=
                    new OCBrowser.BrowserEventHandler(
                        m_ocbNetworkConnect_OnFocusChanged);
                m_ocbNetworkConnect.OnRequestEdit +=
                    new OCBrowser.RequestEditEventHandler(
                        m_ocbNetworkConnect_OnRequestEdit);
                m_ocbNetworkConnect.OnEditorClose +=
                    new OCBrowser.EditorCloseEventHandler(
                        m_ocbNetworkConnect_OnEditorClose);
                // Refresh stays off until On_Show turns it on, and On_Hide turns it off again.
                m_ocbNetworkConnect.RefreshEnabled = false;
                try
                {
                    m_ocbNetworkConnect.LoadPage(Paths.Res.RePath(
                        @"\Common\AppData\RemoteConnSet.xml"), true);
                    // The originals are kept for DoUndo, and the working copies start equal to
                    // them. TransferMode has no working copy because each connect action writes
                    // its own fixed value.
                    m_szOrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                    m_szOrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                    m_szOrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                    m_szOrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                    m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
                    m_szServerIP = m_szOrgServerIP;
                    m_szErrRetry = m_szOrgErrRetry;
                    m_szErrWait = m_szOrgErrWait;
                    m_szTimeOut = m_szOrgTimeOut;
                }
                catch
                {
                    // A failure loading the page or reading the settings, including a missing
                    // DipoleInfo root, ends here with only a message, so the fields keep their
                    // earlier values.
                    ShowMessageBox.Show("Error: Scr_NetConn => On_Load");
                }
            }
        }

        public override void On_Show()
        {
            try
            {
                m_ocbNetworkConnect.LoadPage(Paths.Res.RePath(
                    @"\Common\AppData\RemoteConnSet.xml"), true);
                // These values are read again on every show, so edits not saved by an action are
                // dropped. They come from ConfigFile's in-memory document, which holds writes made
                // through ConfigFile but not later changes made to the file by other programs.
                m_szOrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                m_szOrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                m_szOrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                m_szOrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
                m_szServerIP = m_szOrgServerIP;
                m_szErrRetry = m_szOrgErrRetry;
                m_szErrWait = m_szOrgErrWait;
                m_szTimeOut = m_szOrgTimeOut; 
                
                // Fills the page fields with the originals so the display matches the freshly
                // reset working copies.
                m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"] = m_szOrgServerIP;
                m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"] = m_szOrgErrRetry;
                m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"] = m_szOrgErrWait;
                m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;

                m_ocbNetworkConnect.RefreshEnabled = true;
                m_ocbNetworkConnect.Focus();
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => On_Show");
            }

        }

        //========================================
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Browser refresh is stopped while the screen is hidden; On_Show turns it back on.
            m_ocbNetworkConnect.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            m_ocbNetworkConnect.Focus();
        }
        
        protected override void OnResize(System.EventArgs e)
        {
            Rectangle rect = GetClientRect();

            // The browser is still null when this runs before On_Init, e.g. when the constructor
            // sets ClientSize.
            if (m_ocbNetworkConnect != null)
            {
                // The browser always fills the whole client area.
                m_ocbNetworkConnect.Location = new Point(rect.X, rect.Y);
                m_ocbNetworkConnect.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region 私有函數
        /// <summary>
        /// Registers six named actions. The three connect actions differ only in the TransferMode
        /// value they save and in whether they require a server address.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoConnectRemoteServer",
                            new DoActionHandler(DoConnectRemoteServer));
            AddAction("DoTestConnect",
                            new DoActionHandler(DoTestConnect));
            AddAction("DoRemoteConnect",
                            new DoActionHandler(DoRemoteConnect));
            AddAction("DoKernelConnect",
                            new DoActionHandler(DoKernelConnect));
            AddAction("DoAutoConnect",
                            new DoActionHandler(DoAutoConnect));
            AddAction("DoUndo",
                            new DoActionHandler(DoUndo));
        }
        private void DoTestConnect(object sender, EventArgs e)
        {
            try
            {
                // Uses the working copies, so unsaved edits are tested too. Convert.ToUInt32
                // throws FormatException on an empty or non-numeric timeout, e.g. "" when the
                // TimeOut element is missing, and the catch then shows the error.
                Frm_ClientErrorConf.TestConnect(m_szServerIP, Convert.ToUInt32(m_szTimeOut));
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }

        }
        private void DoRemoteConnect(object sender, EventArgs e)
        {
            // An empty server address stops this action before anything is written.
            if (m_szServerIP == "")
            {
                ShowMessageBox.Show(ResMap.Lookup(
                    "Browser::RemoteConnSet::UnSetRemoteKernelIp"));
                return;
            }            
            try
            {
                // Each SetConfigNodeValue call saves the whole file, so these lines write it five
                // times; this action always saves TransferMode 1.
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);                
                ConfigFile.SetConfigNodeValue("TransferMode", "1");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            ShowMessageBox.Show(ResMap.Lookup(
                "Browser::RemoteConnSet::SetRemoteKernel"));
        }
        private void DoConnectRemoteServer(object sender, EventArgs e)
        {
            // Only asks the host to switch screens; nothing is saved.
            RaiseSwitchScreen();
        }
        private void DoKernelConnect(object sender, EventArgs e)
        {
            try
            {
                // Unlike the remote and auto actions, this one saves even when the server address
                // is empty, and it always saves TransferMode 0.
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "0");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            ShowMessageBox.Show(ResMap.Lookup(
                "Browser::RemoteConnSet::SetLocalKernel"));
        }
        private void DoAutoConnect(object sender, EventArgs e)
        {
            // Same steps as DoRemoteConnect, except that TransferMode is 2 and the confirmation
            // message differs.
            if (m_szServerIP == "")
            {
                ShowMessageBox.Show(ResMap.Lookup(
                    "Browser::RemoteConnSet::UnSetRemoteKernelIp"));
                return;
            }
            try
            {
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "2");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            ShowMessageBox.Show(ResMap.Lookup(
                "Browser::RemoteConnSet::SetRemoteKernelatLan"));
        }
        private void DoUndo(object sender, EventArgs e)
        {
            try
            {
                // Restores the file, the page fields and the working copies from the originals
                // read at the last load, including the original TransferMode.
                ConfigFile.SetConfigNodeValue("ServerIP", m_szOrgServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szOrgErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szOrgErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szOrgTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", m_szOrgTransferMode);
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            
            m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"] = m_szOrgServerIP;
            m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"] = m_szOrgErrRetry;
            m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"] = m_szOrgErrWait;
            m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;
            m_szServerIP = m_szOrgServerIP;
            m_szErrRetry = m_szOrgErrRetry;
            m_szErrWait = m_szOrgErrWait;
            m_szTimeOut = m_szOrgTimeOut;

        }
        private void CreateScreen()
        {
            // The size is ReLayout.Size applied to a 724 x 410 base.
            ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "Scr_ClientConf";
        }
        private void m_ocbNetworkConnect_OnHintChanged(object sender,
            OCBrowser.HintChangedEventArgs e)
        {
            // Passes the browser's current hint line on to the host through RaisePutHint.
            RaisePutHint(this,
                new HintEventArgs(m_ocbNetworkConnect.HintLine));
        }
        private void m_ocbNetworkConnect_OnFocusChanged(object sender,
            OCBrowser.BrowserEventArgs e)
        {
            // Records which field has focus, so OnEditorClose knows which working copy to update.
            m_szEditField = e.ComponentName;
        }
        private void m_ocbNetworkConnect_OnRequestEdit(object sender,
            OCBrowser.RequestEditEventArgs e)
        {
            // Only when EditRemoteServer is not permitted is the request passed to
            // RaiseReadInputLine and marked handled.
            if (!AuthoManager.CheckActionValid("EditRemoteServer"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
            }
        }
        private void m_ocbNetworkConnect_OnEditorClose(object sender,
            OCBrowser.EditorCloseEventArgs e)
        {
            // Only the field that last had focus is copied into its working copy; a focus name not
            // listed here changes nothing. ToString throws if that component's value is null.
            if (m_szEditField == "Inp_ServerIP")
            {
                m_szServerIP = m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"].ToString();
            }
            if (m_szEditField == "Inp_ErrRetry")
            {
                m_szErrRetry = m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"].ToString();
            }
            if (m_szEditField == "Inp_RetryWait")
            {
                m_szErrWait = m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"].ToString();
            }
            if (m_szEditField == "Inp_TimeOut")
            {
                m_szTimeOut = m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"].ToString();
            }
            // Focus goes back to the browser after every edit.
            m_ocbNetworkConnect.Focus();
        }
        #endregion

        #region 內部類別
        //=============內部類別=============  
        public class ConfigFile
        {
            /// <summary>
            /// The path is resolved once, when the class is first used, and is shared by every
            /// screen instance, as is the loaded document.
            /// </summary>
            private static string m_szConfigFilePath =
                Paths.Res.RePath(@"Common\DipoleSettings.xml");            
            private static XmlDocument m_ConfigXmlDoc;
            /// <summary>
            /// Set only after Load succeeds, so a failed load is tried again on the next call.
            /// </summary>
            private static bool m_bInited = false;

            public static void SetConfigNodeValue(string szTarget, String szValue)
            {
                // The lazy load sits outside the try, so a missing or malformed file throws to the
                // caller instead of showing the message below.
                if (!m_bInited)
                {
                    InitConfigNode();
                }
                try
                {
                    XmlElement RootElement = m_ConfigXmlDoc.DocumentElement;
                    // The absolute XPath /DipoleInfo finds only a root element named DipoleInfo;
                    // with any other root the result is null and the access below throws into the
                    // catch.
                    XmlElement DipoleInfoElement = (XmlElement)RootElement.SelectSingleNode("/" + "DipoleInfo");
                    // GetElementsByTagName searches all descendants, so the first match at any
                    // depth is updated. If there is none, a new element is added after the last
                    // child, or at the start when DipoleInfo has no children.
                    if (DipoleInfoElement.GetElementsByTagName(szTarget).Count != 0)
                    {
                        DipoleInfoElement.GetElementsByTagName(szTarget)[0].InnerText = szValue;
                    }
                    else
                    {
                        XmlElement _Element = m_ConfigXmlDoc.CreateElement(szTarget);
                        _Element.InnerText = szValue;
                        DipoleInfoElement.InsertAfter(_Element, DipoleInfoElement.LastChild);
                    }
                    // The file is saved after every single change, so each call is durable on its
                    // own.
                    m_ConfigXmlDoc.Save(m_szConfigFilePath);
                }
                catch
                {
                    ShowMessageBox.Show("Error: Scr_NetConn => SetConfigNodeValue " + m_szConfigFilePath);
                }
            }

            public static string GetConfigNodeValue(string szTarget)
            {
                if (!m_bInited)
                {
                    InitConfigNode();
                }
                string szValue;
                XmlElement RootElement = m_ConfigXmlDoc.DocumentElement;
                XmlElement DipoleInfoElement = (XmlElement)RootElement.SelectSingleNode("/" + "DipoleInfo");

                // A missing element reads as an empty string. There is no try here, so a missing
                // DipoleInfo root throws to the caller.
                if (DipoleInfoElement.GetElementsByTagName(szTarget).Count != 0)
                {
                    szValue = DipoleInfoElement.GetElementsByTagName(szTarget)[0].InnerText;
                }
                else
                {
                    szValue = "";
                }
                return szValue;
            }

            private static void InitConfigNode()
            {
                m_ConfigXmlDoc = new XmlDocument();
                m_ConfigXmlDoc.Load(m_szConfigFilePath);
                m_bInited = true;
            }
        }//end class ConfigFile end 內部類別
        #endregion

        #region 私有變數
        //========================================       
        OCBrowser m_ocbNetworkConnect;

        /// <summary>
        /// Name of the browser field that last gained focus, set by OnFocusChanged.
        /// </summary>
        string m_szEditField;
        /// <summary>
        /// Working copies: edited through the page and saved by the connect actions.
        /// </summary>
        string m_szServerIP = "";
        string m_szErrRetry = "";
        string m_szErrWait = "";
        string m_szTimeOut = "";
        /// <summary>
        /// Originals read at the last load, used by DoUndo.
        /// </summary>
        string m_szOrgServerIP = "";
        string m_szOrgErrRetry = "";
        string m_szOrgErrWait = "";
        string m_szOrgTransferMode = "";
        string m_szOrgTimeOut = "";
        #endregion
    }
}
