/*
 * Screen for viewing, editing and updating the SRI stations on one COM port. A COM action stores
 * the port in m_nComNo and switches to this screen. On_Show then passes that port to the parameter
 * display and rebuilds the station list. Moving the driver-list cursor parses a station number
 * into m_nStationNo and refills the display. Selecting a station enters edit mode, where keys go
 * to the display. The firmware action swaps in a checkable module list. The mode flags
 * m_bEditModule and m_bUpdateModule decide where SetChildFocus puts focus. SRI events from Cnc
 * drive the download progress box and refresh the station list.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.CallenoRemoteInterface;

namespace Calleno.MMICommon
{
    public class Scr_SRIDeviceParam : ScreenBase
    {
        /// <summary>
        /// Left-hand list of enabled stations, rebuilt by RefreshDeviceListView; its cursor and
        /// selection events choose the station shown in the parameter display.
        /// </summary>
        private OBDriverList m_DriverListView;
        /// <summary>
        /// Full-screen browser that hosts the parameter layout; the driver and module lists are
        /// brought in front of it.
        /// </summary>
        private OCBrowser m_ocbDeviceParam;
        private SRIDeviceParamDisplay m_deviceParamDisplay;
        private ListView m_ModuleListView;
        /// <summary>
        /// Progress box for a firmware download. It is created only after SRI.UpdateFirmware
        /// succeeds, and the SRI download events close it and set it back to null.
        /// </summary>
        private Frm_ProgressBox frm_ProgressBar;
        /// <summary>
        /// COM port being shown, set only by DoShowCOMDeviceInfo to a value from 1 to
        /// SRI.MaxSupportComNum; it stays 0 until then.
        /// </summary>
        private int m_nComNo;
        /// <summary>
        /// Station under the driver-list cursor, parsed from the device name; RefreshDeviceListView
        /// resets it to 0 when no station is enabled.
        /// </summary>
        private int m_nStationNo;
        /// <summary>
        /// True while a station's parameters are being edited: keys go to the display and the
        /// driver list is disabled.
        /// </summary>
        private bool m_bEditModule;
        /// <summary>
        /// True while the module firmware list is shown; SetChildFocus then focuses that list when
        /// not in edit mode.
        /// </summary>
        private bool m_bUpdateModule;
        /// <summary>
        /// if any Parameter value is modified
        /// </summary>
        private bool m_bModified;

        /// <summary>
        /// Action names are mapped to handlers here, in the constructor, so they exist before
        /// On_Init builds any control.
        /// </summary>
        public Scr_SRIDeviceParam()
        {
            ScreenName = "Scr_SRIDeviceParam";
            InitFenuActionDic();
        }

        #region override

        /// <summary> 
        /// Init Screen
        /// </summary> 
        public override void On_Init()
        {
            //Prevent Flicking
            if (isLoaded) return;

            // All three controls are created first; the layout code below then positions and wires
            // each one in turn.
            m_DriverListView = new OBDriverList(ImagePicture.SRIImageList);
            m_ocbDeviceParam = new OCBrowser();
            m_ModuleListView = new ListView();

            #region DriverListView
            m_DriverListView.ImageSize = new Size((int)(60 * MMICommon.Tools.ReLayout.HStretch), (int)(60 * MMICommon.Tools.ReLayout.VStretch));
            m_DriverListView.Location = MMICommon.Tools.ReLayout.Point(20, 50);
            // Sizes are design pixels times the ReLayout stretch factors, and the height is the
            // screen height minus a scaled margin; e.g. Height 600 and VStretch 1.5 give 600 - 108
            // = 492.
            m_DriverListView.Size = new System.Drawing.Size((int)(120 * MMICommon.Tools.ReLayout.HStretch), Height - (int)(72 * MMICommon.Tools.ReLayout.VStretch));
            m_DriverListView.BackColor = Color.White;
            m_DriverListView.OnCursorChange += new OBDriverList.OnCursorChangeEventHandler(m_DriverListView_OnCursorChange);
            m_DriverListView.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_DriverListView_OnDriverSelected);
            Controls.Add(m_DriverListView);
            #endregion

            #region DeviceParamDisplay
            // The browser covers the whole screen at (0,0), which is why the two lists are brought
            // to front whenever they must be visible.
            AddBrowserControlIntoScreen(m_ocbDeviceParam);
            m_ocbDeviceParam.HStretch = MMICommon.Tools.ReLayout.HStretch;
            m_ocbDeviceParam.VStretch = MMICommon.Tools.ReLayout.VStretch;
            m_ocbDeviceParam.Location = new Point(0, 0);
            m_ocbDeviceParam.Size = new Size(Width, Height);
            m_ocbDeviceParam.RefreshEnabled = false;

            // The three handlers are wired before m_deviceParamDisplay exists, so each of them
            // checks the display for null before forwarding.
            m_ocbDeviceParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbDeviceParam_OnFocusChanged);
            m_ocbDeviceParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbDeviceParam_OnRequestEdit);
            m_ocbDeviceParam.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbDeviceParam_OnEditorClose);
            // The display reads its layout from SRI_DeviceParam.xml and drives m_ocbDeviceParam;
            // its ComNo and StationNo are set before each Show or FillData.
            m_deviceParamDisplay = new SRIDeviceParamDisplay(Paths.Res.RePath("\\Common\\AppData\\SRI_DeviceParam.xml"), m_ocbDeviceParam);
            #endregion

            #region ModuleListView
            m_ModuleListView.Location = MMICommon.Tools.ReLayout.Point(155, 50);
            m_ModuleListView.Size = new System.Drawing.Size((int)(625 * MMICommon.Tools.ReLayout.HStretch), Height - (int)(70 * MMICommon.Tools.ReLayout.VStretch));
            // The font size scales with ScreenStretch, so that the text matches the stretched
            // column widths.
            m_ModuleListView.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_ModuleListView.BackColor = Color.White;
            m_ModuleListView.View = View.Details;
            // Check boxes mark the modules to update; DoSelectModule toggles them and
            // DoUpdateModuleFirmware reads them.
            m_ModuleListView.CheckBoxes = true;
            m_ModuleListView.CheckBoxes = true;
            m_ModuleListView.FullRowSelect = true;
            // Column order matters: DoUpdateModuleFirmware reads SubItems[0] as the row number and
            // SubItems[2] as the device type.
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::No"), (int)(83 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::ModuleID"), (int)(83 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::Type"), (int)(150 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::FirmwareVer"), (int)(150 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::SerialNo"), (int)(150 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            Controls.Add(m_ModuleListView);
            #endregion

            // Download progress, download completion or failure, and module changes all arrive
            // through this event and are handled in Cnc_OnSriEventHappen.
            Cnc.OnSriEventHappen += Cnc_OnSriEventHappen;
        }

        /// <summary> 
        /// Show Screen
        /// </summary> 
        public override void On_Show()
        {
            // ComNo is pushed before Show and before RefreshDeviceListView, since both work on the
            // stations of m_nComNo.
            m_deviceParamDisplay.ComNo = m_nComNo;
            m_deviceParamDisplay.Show();
            RefreshDeviceListView();
            // The driver list goes in front of the full-screen browser and takes focus, so that
            // browsing starts from the station list.
            m_DriverListView.BringToFront();
            m_DriverListView.SetFocus();
        }

        /// <summary> 
        /// Hide Screen
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_deviceParamDisplay.Hide();
        }

        /// <summary> 
        /// Key Down
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are forwarded to the display only in edit mode; in every other mode this method
            // ignores them.
            if (m_bEditModule)
            {
                m_deviceParamDisplay.OnKeyDown(e);
                if (e.Handled) return;
            }
        }

        /// <summary> 
        /// Set Focus
        /// </summary>
        public override void SetChildFocus()
        {
            // Edit mode takes precedence over update mode, and the driver list gets focus when
            // neither flag is set.
            if (m_bEditModule)
                m_deviceParamDisplay.Focus();
            else if (m_bUpdateModule)
                m_ModuleListView.Focus();
            else
                m_DriverListView.SetFocus();
        }
        #endregion

        protected override void OnResize(System.EventArgs e)
        {
            // The controls are null until On_Init runs, hence the checks; positions here are
            // offset by the client rectangle's origin, unlike in On_Init.
            Rectangle ClientRect = base.GetClientRect();
            if (m_DriverListView != null)
            {
                m_DriverListView.Location = new Point(ClientRect.X + (int)(20 * MMICommon.Tools.ReLayout.HStretch), ClientRect.Y + (int)(50 * MMICommon.Tools.ReLayout.VStretch));
                m_DriverListView.Size = new System.Drawing.Size((int)(120 * MMICommon.Tools.ReLayout.HStretch), ClientRect.Height - (int)(72 * MMICommon.Tools.ReLayout.VStretch));
                m_DriverListView.ImageSize = new Size((int)(60 * MMICommon.Tools.ReLayout.HStretch), (int)(60 * MMICommon.Tools.ReLayout.VStretch));
            }

            if (m_ocbDeviceParam != null)
            {
                m_ocbDeviceParam.Location = new Point(ClientRect.X, ClientRect.Y);
                m_ocbDeviceParam.Size = new Size(ClientRect.Width, ClientRect.Height);
            }

            if (m_ModuleListView != null)
            {
                m_ModuleListView.Location = new Point(ClientRect.X + (int)(155 * MMICommon.Tools.ReLayout.HStretch), ClientRect.Y + (int)(50 * MMICommon.Tools.ReLayout.VStretch));
                m_ModuleListView.Size = new System.Drawing.Size((int)(625 * MMICommon.Tools.ReLayout.HStretch), ClientRect.Height - (int)(70 * MMICommon.Tools.ReLayout.VStretch));
            }

            base.OnResize(e);
        }

        /// <summary>
        /// Init custom function
        /// </summary>
        private void InitFenuActionDic()
        {
            // Each string key maps to one handler; the three COM actions all end in
            // DoShowCOMDeviceInfo with a different port number.
            AddAction("DoShowCOM1DeviceInfo", DoShowCOM1DeviceInfo);
            AddAction("DoShowCOM2DeviceInfo", DoShowCOM2DeviceInfo);
            AddAction("DoShowCOM3DeviceInfo", DoShowCOM3DeviceInfo);
            AddAction("DoEditDevice", DoEditDevice);
            AddAction("DoDisableDevice", DoDisableDevice);
            AddAction("DoExitModuleInfo", DoExitModuleInfo);
            AddAction("DoUpdateDeviceParam", DoUpdateDeviceParam);
            AddAction("DoSaveDeviceParam", DoSaveDeviceParam);
            AddAction("DoUpdateFirmware", DoUpdateFirmware);
            AddAction("DoSelectModule", DoSelectModule);
            AddAction("DoUpdateModuleFirmware", DoUpdateModuleFirmware);
            AddAction("DoExitFirmwareUpdate", DoExitFirmwareUpdate);
        }

        private void DoShowCOM1DeviceInfo(object sender, System.EventArgs e)
        {
            DoShowCOMDeviceInfo(1);
        }
        private void DoShowCOM2DeviceInfo(object sender, System.EventArgs e)
        {
            DoShowCOMDeviceInfo(2);
        }
        private void DoShowCOM3DeviceInfo(object sender, System.EventArgs e)
        {
            DoShowCOMDeviceInfo(3);
        }
        /// <summary>
        /// Ports outside 1..SRI.MaxSupportComNum are rejected; e.g. with a maximum of 2, the COM3
        /// action shows NotSupport and leaves m_nComNo unchanged.
        /// </summary>
        private void DoShowCOMDeviceInfo(int nComNo)
        {
            if (nComNo > 0 && nComNo <= SRI.MaxSupportComNum)
            {
                m_nComNo = nComNo;
                // The Fenu is switched to SRIDeviceInfo and then the screen is switched; On_Show
                // then reads the new m_nComNo.
                RaiseChangeFenu(this, new HintEventArgs("SRIDeviceInfo"));
                RaiseSwitchScreen();
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::NotSupport"));
                return;
            }
        }
        /// <summary>
        /// Disabling the driver list stops cursor moves from changing m_nStationNo while its
        /// parameters are being edited.
        /// </summary>
        private void DoEditDevice(object sender, System.EventArgs e)
        {
            m_bEditModule = true;
            m_DriverListView.Enabled = false;
            m_deviceParamDisplay.SetFocusToFirst();
        }
        private void DoDisableDevice(object sender, System.EventArgs e)
        {
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DisableDeviceConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                // If the delete fails, the method returns without refreshing the list or saving.
                if (!SRI.DeleteStation(m_nComNo, m_nStationNo))
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SettingError"));
                    return;
                }
                // The list is rebuilt before saving, so the removed station disappears even if
                // SaveAllStation then fails.
                RefreshDeviceListView();
                string szError = "";
                // SaveAllStation stores every station; on failure the error text it writes into
                // szError is shown as it is.
                if ( !SRI.SaveAllStation(ref szError) )
                {
                    ShowMessageBox.Show(szError);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DisableDeviceSuccess"));
                }
                m_DriverListView.SetFocus();
            }
        }
        private void DoExitModuleInfo(object sender, System.EventArgs e)
        {
            // Answering anything but Yes to the mismatch question keeps the screen in edit mode.
            int nState = SRI.GetStationSettingState(m_nComNo, m_nStationNo);
            if (nState == 1)  // Setting Different
            {
                DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DifferentConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
                if (result != System.Windows.Forms.DialogResult.Yes) return;
            }

            // Yes saves through DoSaveDeviceParam, which asks its own confirmation; either way the
            // flag is cleared, so the question is not asked again.
            if (m_bModified)
            {
                DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
                if (result == System.Windows.Forms.DialogResult.Yes)
                    DoSaveDeviceParam(this, null);

                m_bModified = false;
            }

            m_bEditModule = false;
            m_deviceParamDisplay.Focus();
            // The name is built as label plus number, the same format RefreshDeviceListView uses,
            // so the cursor returns to the edited station; e.g. label L and station 3 give L3.
            string szStationName = string.Format("{0}{1}", ResMap.Lookup("SRIParameter::Device::No"), m_nStationNo.ToString());
            m_DriverListView.Enabled = true;
            m_DriverListView.SetFocusTo(szStationName);
        }
        /// <summary>
        /// The station's settings are synced by SRI, the display is refilled from them, and
        /// m_bModified is set so that leaving edit mode offers to save.
        /// </summary>
        private void DoUpdateDeviceParam(object sender, System.EventArgs e)
        {
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::UpdarteParamConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                SRI.SyncStationSetting(m_nComNo, m_nStationNo);
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();
                m_bModified = true;
            }
        }
        /// <summary>
        /// The station is written first; if that write fails, the method returns with m_bModified
        /// unchanged.
        /// </summary>
        private void DoSaveDeviceParam(object sender, System.EventArgs e)
        {
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SaveConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                if (!SRI.WriteStationSetting(m_nComNo, m_nStationNo))
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::WriteError"));
                    return;
                }
                string szError = "";
                if (!SRI.SaveAllStation(ref szError))
                {
                    ShowMessageBox.Show(szError);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SettingSuccess"));
                }
                // m_bModified is cleared once the write has succeeded, whether or not
                // SaveAllStation reported an error.
                m_bModified = false;
                // The refresh re-reads each station's setting state, which AddDeviceToListView
                // receives for every entry.
                RefreshDeviceListView();
                m_ocbDeviceParam.Focus();
            }
        }
        /// <summary>
        /// Switches to firmware mode: edit mode is turned off, and the browser's title label is
        /// changed through ComponentProperty.
        /// </summary>
        private void DoUpdateFirmware(object sender, System.EventArgs e)
        {
            m_bEditModule = false;
            m_bUpdateModule = true;
            m_ocbDeviceParam.ComponentProperty["Lbl_ModuleTitle.Caption"] = ResMap.Lookup("SRIParameter::Device::FirmwareUpdate");
            m_ModuleListView.Items.Clear();
            // Fill Module Data
            if( m_nComNo > 0 && m_nStationNo > 0 )
            {
                CallenoRemoteInterfaceStruct.TStationInfo info = new CallenoRemoteInterfaceStruct.TStationInfo();
                // If the install data cannot be read, the method returns before the module list is
                // shown.
                if (!SRI.GetStationInstallData(m_nComNo, m_nStationNo, ref info)) return;
                for (int i = 0; i < info.nModuleCount; i++)
                {
                    CallenoRemoteInterfaceStruct.TModuleInfo moduleInfo = info.moduleInfoArray[i];
                    // The first column holds the 1-based row number i + 1, which
                    // DoUpdateModuleFirmware turns back into a row index.
                    ListViewItem ocItem = new ListViewItem((i + 1).ToString());
                    ocItem.SubItems.Add(moduleInfo.nModuleID.ToString());
                    ocItem.SubItems.Add(moduleInfo.szDeviceType);
                    ocItem.SubItems.Add(moduleInfo.szFirmwareVer);
                    ocItem.SubItems.Add(moduleInfo.nSerialNo.ToString());
                    m_ModuleListView.Items.Add(ocItem);
                }
            }
            // Select First one
            if (m_ModuleListView.Items.Count > 0)
            {
                // The first row is focused and selected so that DoSelectModule has a FocusedItem
                // to toggle.
                m_ModuleListView.Items[0].Focused = true;
                m_ModuleListView.Items[0].Selected = true;
            }
            // Show List
            m_ModuleListView.Visible = true;
            // The list goes in front of the full-screen browser and takes keyboard focus.
            m_ModuleListView.BringToFront();
            m_ModuleListView.Focus();
        }
        /// <summary>
        /// Toggles the check box of the focused row; with no rows nothing happens.
        /// </summary>
        private void DoSelectModule(object sender, System.EventArgs e)
        {
            if (m_ModuleListView.Items.Count > 0)
            {
                ListViewItem selectItem = m_ModuleListView.FocusedItem;
                selectItem.Checked = !selectItem.Checked;
                m_ModuleListView.Focus();
            }
        }
        /// <summary>
        /// Collects the row numbers of the checked modules, checks their device types, and starts
        /// the download through SRI.
        /// </summary>
        private void DoUpdateModuleFirmware(object sender, System.EventArgs e)
        {
            System.Collections.Generic.List<int> updateModuleList = new System.Collections.Generic.List<int>();
            for (int i = 0; i < m_ModuleListView.Items.Count; i++)
            {
                ListViewItem ocItem = m_ModuleListView.Items[i];
                if (ocItem.Checked)
                {
                    updateModuleList.Add(Utility.FastIntParse(ocItem.SubItems[0].Text));
                }
            }
            if (updateModuleList.Count == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::ListEmpty"));
                return;
            }
            // A row number minus one is its row index; e.g. with rows 2 and 4 checked the list is
            // {2, 4} and the type comes from Items[1].
            string szDeviceType = m_ModuleListView.Items[updateModuleList[0] - 1].SubItems[2].Text;
            if (szDeviceType.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeErr"));
                return;
            }
            // Different Type
            if (updateModuleList.Count > 1)
            {
                for (int i = 0; i < updateModuleList.Count; i++)
                {
                    ListViewItem ocItem = m_ModuleListView.Items[updateModuleList[i] - 1];
                    string szType = ocItem.SubItems[2].Text;
                    if (szType.Length == 0)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeErr"));
                        return;
                    }
                    else if (!Calleno.MMICommon.Tools.Str.Equ(szDeviceType, szType))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeNotSame"));
                        return;
                    }
                }
            }
            string szError = "";
            // The port, station, shared device type and module numbers go to SRI.UpdateFirmware;
            // on failure szError holds the text that is shown.
            bool bRes = SRI.UpdateFirmware( m_nComNo, m_nStationNo, szDeviceType, updateModuleList, ref szError);
            if (!bRes)
            {
                ShowMessageBox.Show(szError);
                return;
            }
            // The box starts at 0; Cnc_OnSriEventHappen then updates it or closes it as the SRI
            // download events arrive.
            frm_ProgressBar = new Frm_ProgressBox();
            frm_ProgressBar.Update(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Hint"), 0);
        }
        /// <summary>
        /// Returns from firmware mode to edit mode, hiding the module list and putting it behind
        /// the browser again.
        /// </summary>
        private void DoExitFirmwareUpdate(object sender, System.EventArgs e)
        {
            m_bEditModule = true;
            m_bUpdateModule = false;
            m_ocbDeviceParam.ComponentProperty["Lbl_ModuleTitle.Caption"] = ResMap.Lookup("SRIParameter::Device::ModuleTitle");
            m_ModuleListView.Visible = false;
            m_ModuleListView.SendToBack();
            m_ocbDeviceParam.Focus();
        }

        private void m_DriverListView_OnCursorChange(object sender, OBDriverList.SelectEventArgs e)
        {
            // The device name is the No label followed by the station ID, so cutting the label's
            // length leaves the number; e.g. L + "12" gives "12".
            string szStationNo = e.SelectDevice.Substring(ResMap.Lookup("SRIParameter::Device::No").Length);
            // -------------------------------
            // Normal Station -> Number
            // -------------------------------
            if (Utility.isPositiveInt(szStationNo))
            {
                m_nStationNo = Utility.FastIntParse(szStationNo);
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();
            }
        }

        private void m_DriverListView_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        { 
            // Selecting a station outside edit mode enters edit mode and switches the Fenu to
            // SRIModuleInfo; while editing, selection is ignored.
            if( !m_bEditModule )
            {
                DoEditDevice(this, e);
                RaiseChangeFenu(this, new HintEventArgs("SRIModuleInfo"));
            }
        }

        private void m_ocbDeviceParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_deviceParamDisplay != null)
                m_deviceParamDisplay.OnFocusChanged(e);
        }
        private void m_ocbDeviceParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_deviceParamDisplay != null)
                m_deviceParamDisplay.OnRequestEdit();
        }
        private void m_ocbDeviceParam_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_deviceParamDisplay != null)
            {
                m_deviceParamDisplay.OnEditorClose();
                // The flag is overwritten after every editor close, so a true set by
                // DoUpdateDeviceParam can be replaced by the display's own value.
                m_bModified = m_deviceParamDisplay.isParamModified;
            }
        }

        private void Cnc_OnSriEventHappen(int nSubEventID)
        {
            int nCurrProg = 0;
            int nTotProg = 0;
            // The raw ID is cast to ESubEventID; IDs without a case fall through the switch with
            // no effect.
            switch( (CallenoRemoteInterfaceEnum.ESubEventID) nSubEventID )
            {
                case CallenoRemoteInterfaceEnum.ESubEventID.EID_SRIDownloadComplete:
                    if (frm_ProgressBar != null)
                    {
                        frm_ProgressBar.Close();
                        frm_ProgressBar = null;
                    }
                    // The restart message is shown even when no progress box was open.
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Restart"));
                    break;
                case CallenoRemoteInterfaceEnum.ESubEventID.EID_SRIDownloadFailed:
                    if (frm_ProgressBar != null)
                    {
                        frm_ProgressBar.Close();
                        frm_ProgressBar = null;
                    }
                    break;
                case CallenoRemoteInterfaceEnum.ESubEventID.EID_SRIDownloadSetProgress:
                    // A false result means no more progress data: the box is closed and the
                    // handler returns.
                    bool bMoreData = SRI.GetUpdateProgress(ref nCurrProg, ref nTotProg);
                    if ( !bMoreData )
                    {
                        if (frm_ProgressBar != null)
                        {
                            frm_ProgressBar.Close();
                            frm_ProgressBar = null;
                        }
                        return;
                    }
                    else
                    {
                        if (frm_ProgressBar != null)
                        {
                            // Only the current progress value is passed to the box, together with
                            // the same hint text used when it was created.
                            frm_ProgressBar.Update(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Hint"), nCurrProg);
                        }
                    }
                    break;
                case CallenoRemoteInterfaceEnum.ESubEventID.EID_SRIModuleChange:
                    // A module change rebuilds the station list so that its entries and setting
                    // states are current.
                    RefreshDeviceListView();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the driver list from station slots 1 to 16 on m_nComNo; each enabled slot is
        /// shown by its station ID, not its slot number.
        /// </summary>
        void RefreshDeviceListView()
        {
            if (m_DriverListView == null)
                return;

            m_DriverListView.Clear();
            for (int i = 1; i <= 16; i++)
            {
                if (SRI.GetStationEnabled(m_nComNo, i))
                {
                    string szDeviceName = string.Format("{0}{1}", ResMap.Lookup("SRIParameter::Device::No"), SRI.GetStationID(m_nComNo, i).ToString());
                    // Each enabled station is added both to the view, with its setting state, and
                    // to the device list.
                    m_DriverListView.AddDeviceToListView(szDeviceName, SRI.GetStationSettingState(m_nComNo, i));
                    m_DriverListView.AddDeviceToList(szDeviceName);
                }
            }

            // With no enabled station, station 0 is shown and the edit and disable keys are
            // disabled, so those actions cannot run without a station.
            if (m_DriverListView.TotalDeviceCount == 0)
            {
                m_nStationNo = 0;
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();
                CustomApi.Fbr_FunctionKey.Button["SRIDeviceInfo.EditDevice"].Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["SRIDeviceInfo.DisableDevice"].Enabled = false;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["SRIDeviceInfo.EditDevice"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["SRIDeviceInfo.DisableDevice"].Enabled = true;
            }
        }
    }
}
