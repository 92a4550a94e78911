/*
 * Runs the ladder diagnostic screen. It hosts a browser page, a ladder control and two list views,
 * and AddAction binds named actions to their handlers. In debug mode the user forces PLC input
 * bits, either held or one-shot, sees the held bits in the hold list, and watches device values
 * that a 100 ms timer refreshes. In edit mode the handlers place template cells and edit their
 * arguments through a validating dialog, and the ladder counts as dirty until it is stored to
 * cnc.lad or reloaded. Typed device names pass through NormalizeInput, isDeviceInputValid and
 * GetDeviceNumber, and GetDeviceValue reads the live value from the PLC arrays. On_Init must run
 * before any handler, because it creates the controls and the timer that the handlers use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using static Calleno.MMICommon.Tools.Disk;
using System.Text.RegularExpressions;
using PLC = Calleno.OpenCNC.Cnc.PLC;
using Calleno.MMICommon.Dialog;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen whose state is the focused cell name, the dirty and reloaded flags, and the select
    /// colour that marks the current mode (normal, debug or edit).
    /// </summary>
    public class Scr_Ladder : ScreenBase
    {
        /// <summary>
        /// Lets Download_Success call itself again through Invoke when the download window raises
        /// Stopped on another thread.
        /// </summary>
        private delegate void SafeReleaseCallback(Object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e);
        /// <summary>
        /// Browser page loaded from m_szMainBrowserXML. It frames the screen and owns the watch and
        /// hold title labels that ShowWatchAndHoldList and HideWatchAndHoldList switch through
        /// ComponentProperty.
        /// </summary>
        OCBrowser m_ocbCncLadder;
        OCLadder m_ocladCncLadder;
        /// <summary>
        /// Held-bit list with Name and Value columns. RefreshHoldList rebuilds it from the PLC hold
        /// arrays, using names such as I007 or O012.
        /// </summary>
        ListView m_listViewHold;
        /// <summary>
        /// Watch list with Name, Value and SettingValue columns. Only TM and CT rows get the third
        /// sub-item, which the timer tick relies on.
        /// </summary>
        ListView m_listViewWatch;
        /// <summary>
        /// Enabled only while the watch and hold lists are shown, so watch values are polled only
        /// in debug mode.
        /// </summary>
        Timer m_tmr100ms;

        /// <summary>
        /// Same XML serves as the browser page and as the source of the panel rectangles that
        /// SetComponentLayout reads.
        /// </summary>
        string m_szMainBrowserXML = Paths.Res.RePath("\\Common\\AppData\\CncLadder.xml");
        /// <summary>
        /// Last cell name reported by the ladder's OnFocusChanged event. It stays empty until the
        /// first event, and an empty name makes every force handler fall through to the
        /// not-supported message.
        /// </summary>
        string m_szFocusCellName = "";

        /// <summary>
        /// The select colour is the only visible sign of the mode: green for normal, grey for
        /// debug, blue for edit. On_Hide and both exit handlers put it back to normal.
        /// </summary>
        Color m_clrNormalSelect = Color.FromArgb(0, 128, 0);
        Color m_clrDebugSelect = Color.FromArgb(128, 128, 128);
        Color m_clrEditSelect = Color.FromArgb(0, 0, 128);

        // 標記是否已更新過ladder
        bool m_bLadderReloaded = false;
        /// <summary>
        /// Set by the edit handlers once a cell or line changes, and cleared only by a successful
        /// store or by discarding edits in DoExitLadderEditMode. While it is false, leaving edit
        /// mode asks no question.
        /// </summary>
        bool m_bLadderFileDirty = false;
        /// <summary>
        /// Kept as a field so the window outlives DoShowLadder while the transfer runs and raises
        /// Stopped later.
        /// </summary>
        Frm_TCPFileDownload m_frmFileDownloadWindow;

        /// <summary>
        /// Only names the screen and registers the actions. The controls do not exist until On_Init
        /// runs.
        /// </summary>
        public Scr_Ladder()
            : base() 
        {
            CreateScreen();
            InitFenuActionDic();
        }

        #region 螢幕初始化,設定
        /// <summary>
        /// Builds all controls once, guarded by isLoaded. The browser is sized to the whole screen,
        /// while the ladder and list views are placed later by SetComponentLayout from panel
        /// rectangles.
        /// </summary>
        public override void On_Init()
        {
            // 已經初始化過就不必執行
            if (this.isLoaded)
                return;

            // 首頁
            m_ocbCncLadder = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCncLadder);
            
            // Stretch modes let ReLayout rescale the browser to the screen, since its location and
            // size here are the raw full-screen bounds.
            m_ocbCncLadder.HStretch = ReLayout.HStretch;
            m_ocbCncLadder.VStretch = ReLayout.VStretch;
            m_ocbCncLadder.Location = new Point(0, 0);
            m_ocbCncLadder.Size = new Size(this.Width, this.Height);
            m_ocbCncLadder.BorderStyle = BorderStyle.None;
            // Refresh stays off until On_Show turns it on, so a hidden screen does no page
            // updates.
            m_ocbCncLadder.RefreshEnabled = false;
            this.Controls.Add(m_ocbCncLadder);

            m_ocladCncLadder = new OCLadder();
            m_ocladCncLadder.RefreshEnabled = false;
            m_ocladCncLadder.Text = "ocLadder1";
            m_ocladCncLadder.ForeColor = MMIConfig.LadderForeColor;
            m_ocladCncLadder.BackColor = MMIConfig.LadderBackColor;
            // Keeps m_szFocusCellName and the hint line in step with the ladder cursor.
            m_ocladCncLadder.OnFocusChanged += new OCLadder.OnFocusChangedEventHandler(OCL_CncLadder_OnFocusChanged);
            this.Controls.Add(m_ocladCncLadder);

            m_listViewHold = new ListView();
            m_listViewHold.View = View.Details;
            m_listViewHold.FullRowSelect = true;
            // Font size scales with MMIConfig.ScreenStretch, for example 10 × 1.5 = 15 points on a
            // stretched screen.
            m_listViewHold.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_listViewHold.CheckBoxes = false;
            // Both lists start hidden and appear only in debug mode through ShowWatchAndHoldList.
            m_listViewHold.Visible = false;
            this.Controls.Add(m_listViewHold);

            m_listViewWatch = new ListView();
            m_listViewWatch.View = View.Details;
            m_listViewWatch.FullRowSelect = true;
            m_listViewWatch.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_listViewWatch.CheckBoxes = false;
            m_listViewWatch.Visible = false;
            this.Controls.Add(m_listViewWatch);

            // Created disabled and with its Tick handler attached, but only ShowWatchAndHoldList
            // starts it.
            m_tmr100ms = new Timer();
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Tick += new EventHandler(m_tmr100ms_Tick);
            
            // The ladder control gets its XML resource first, then the browser page loads.
            // SetComponentLayout comes last because it reads panel rectangles from that same page
            // XML.
            m_ocladCncLadder.PutLadderXml(Paths.Res.Std.RePath("Common\\Ladder.xml"));
            m_ocbCncLadder.LoadPage(m_szMainBrowserXML, true);

            SetComponentLayout();
        }
        private void CreateScreen()
        {
            this.ScreenName = "Scr_Ladder";
            // Registers the screen name and calls FobidPopUpAlarm on the base class.
            FobidPopUpAlarm();
        }
        /// <summary>
        /// Binds each string action name to its handler. Do* names serve search, debug and list
        /// actions, and Fire* names serve the editing actions.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoShowLadder", new DoActionHandler(DoShowLadder));
            AddAction("DoLadderFind", new DoActionHandler(DoLadderFind));
            AddAction("DoLadderFindNext", new DoActionHandler(DoLadderFindNext));
            AddAction("DoLadderFindPrev", new DoActionHandler(DoLadderFindPrev));

            AddAction("DoSwitchLadderDebugMode", new DoActionHandler(DoSwitchLadderDebugMode));
            AddAction("DoSwitchLadderEditMode", new DoActionHandler(DoSwitchLadderEditMode));
            AddAction("DoExitLadderDebugMode", new DoActionHandler(DoExitLadderDebugMode));
            AddAction("DoExitLadderEditMode", new DoActionHandler(DoExitLadderEditMode));
            AddAction("DoHoldForceOn", new DoActionHandler(DoHoldForceOn));
            AddAction("DoHoldForceOff", new DoActionHandler(DoHoldForceOff));
            AddAction("DoReleaseHoldState", new DoActionHandler(DoReleaseHoldState));
            AddAction("DoOneShotForceOn", new DoActionHandler(DoOneShotForceOn));
            AddAction("DoOneShotForceOff", new DoActionHandler(DoOneShotForceOff));
            AddAction("DoLadderAddWatch", new DoActionHandler(DoLadderAddWatch));
            AddAction("DoFocusToLadderList", new DoActionHandler(DoFocusToLadderList));
            AddAction("DoExitLadderList", new DoActionHandler(DoExitLadderList));
            AddAction("DoChangeListFocus", new DoActionHandler(DoChangeListFocus));
            AddAction("DoLadderListDelete", new DoActionHandler(DoLadderListDelete));
            AddAction("DoLadderListDeleteAll", new DoActionHandler(DoLadderListDeleteAll));

            AddAction("FireEditLadderCell", new DoActionHandler(FireEditLadderCell));
            AddAction("FireStoreLadderFile", new DoActionHandler(FireStoreLadderFile));
            AddAction("FireJumpToRow", new DoActionHandler(FireJumpToRow));
            AddAction("FireCopyCell", new DoActionHandler(FireCopyCell));
            AddAction("FirePasteCell", new DoActionHandler(FirePasteCell));
            AddAction("FireDeleteCell", new DoActionHandler(FireDeleteCell));
            AddAction("FireInsrtNormOpenContact", new DoActionHandler(FireInsrtNormOpenContact));
            AddAction("FireInsrtNormCloseContact", new DoActionHandler(FireInsrtNormCloseContact));
            AddAction("FireInsrtNormOpenCoil", new DoActionHandler(FireInsrtNormOpenCoil));
            AddAction("FireInsrtPosEdgeTrigCoil", new DoActionHandler(FireInsrtPosEdgeTrigCoil));
            AddAction("FireInsrtEmptyLine", new DoActionHandler(FireInsrtEmptyLine));
            AddAction("FireInsrtHorizontal", new DoActionHandler(FireInsrtHorizontal));
            AddAction("FireInsrtVertical", new DoActionHandler(FireInsrtVertical));
        }

        /// <summary>
        /// Places the ladder and the two lists from the Pan_Ladder, Pan_HoldList and Pan_WatchList
        /// rectangles in the page XML. When a rectangle is not valid it falls back to fixed
        /// coordinates scaled by ReLayout, then adds the list columns sized from the final widths.
        /// </summary>
        private void SetComponentLayout()
        {
            CustomApi.PanelRectangle panelRect = CustomApi.GetPanelRectangle(m_szMainBrowserXML, "Pan_Ladder");
            if (panelRect.DataValid == true)
            {
                m_ocladCncLadder.Location = ReLayout.Point(panelRect.Left, panelRect.Top);
                m_ocladCncLadder.Size = ReLayout.Size(panelRect.Width, panelRect.Height);
                m_ocladCncLadder.BorderStyle = panelRect.PanelBorder;
            }
            else
            {
                m_ocladCncLadder.Location = new Point(0, 0);
                // Fallback leaves a 10-pixel margin on the right edge of the screen.
                m_ocladCncLadder.Size = new Size(this.Width - 10, this.Height);
                m_ocladCncLadder.BorderStyle = BorderStyle.None;
            }
            // Cell size follows the horizontal and vertical stretch factors independently, so the
            // grid scales with the screen.
            m_ocladCncLadder.SetCellSize(Convert.ToSingle(MMIConfig.ScreenHStretch), Convert.ToSingle(MMIConfig.ScreenVStretch));

            // hold list
            panelRect = CustomApi.GetPanelRectangle(m_szMainBrowserXML, "Pan_HoldList");
            if (panelRect.DataValid == true)
            {
                m_listViewHold.Location = ReLayout.Point(panelRect.Left, panelRect.Top);
                m_listViewHold.Size = ReLayout.Size(panelRect.Width, panelRect.Height);
            }
            else
            {
                // Fallback places the hold list at 620,30, above the watch list at 620,270. Both
                // are 180×200 before scaling.
                m_listViewHold.Location = ReLayout.Point(620, 30);
                m_listViewHold.Size = ReLayout.Size(180, 200);
            }

            // Two columns split the scaled width in half, the first 6 pixels narrower. A 180-wide
            // list gives columns of 84 and 90.
            m_listViewHold.Columns.Add(ResMap.Lookup("CncLadder::Caption::Name"), (m_listViewHold.Width / 2) - 6, HorizontalAlignment.Center);
            m_listViewHold.Columns.Add(ResMap.Lookup("CncLadder::Caption::Value"), (m_listViewHold.Width / 2), HorizontalAlignment.Center);
            
            // watch list
            panelRect = CustomApi.GetPanelRectangle(m_szMainBrowserXML, "Pan_WatchList");
            if (panelRect.DataValid == true)
            {
                m_listViewWatch.Location = ReLayout.Point(panelRect.Left, panelRect.Top);
                m_listViewWatch.Size = ReLayout.Size(panelRect.Width, panelRect.Height);
            }
            else
            {
                m_listViewWatch.Location = ReLayout.Point(620, 270);
                m_listViewWatch.Size = ReLayout.Size(180, 200);
            }

            // The three offsets (-10, +15, -5) cancel out, so the columns fill the width exactly.
            // A 180-wide list gives 50, 75 and 55.
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::Name"), (m_listViewWatch.Width / 3) - 10, HorizontalAlignment.Center);
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::Value"), (m_listViewWatch.Width / 3) + 15, HorizontalAlignment.Center);
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::SettingValue"), (m_listViewWatch.Width / 3) - 5, HorizontalAlignment.Center);
        }
        #endregion

        /// <summary>
        /// Registers the page for updates and turns refresh on for both controls. The ladder is
        /// brought to the front and focused so key actions reach it.
        /// </summary>
        public override void On_Show()
        {
            m_ocbCncLadder.RegisterPageUpdateInfo();
            m_ocbCncLadder.RefreshEnabled = true;
            m_ocladCncLadder.RefreshEnabled = true;
            m_ocladCncLadder.BringToFront();
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Leaving the screen always ends debug forcing: force IO is turned off, the lists and
        /// their timer are hidden, normal colour comes back, and page updates are unregistered as
        /// the reverse of On_Show.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            Calleno.OpenCNC.Cnc.PLC.bForceIOEnable = false;
            HideWatchAndHoldList();
            m_ocladCncLadder.SelectColor = m_clrNormalSelect;
            m_ocladCncLadder.RefreshEnabled = false;
            m_ocbCncLadder.RefreshEnabled = false;
            m_ocbCncLadder.UnRegisterPageUpdateInfo();
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // F9 opens the ladder diagnostic help page, and any other key is ignored here.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpDiagLadder.htm", ""));
            }
        }

        public override void SetChildFocus()
        {
            m_ocladCncLadder.Focus();
        }


        #region button action
        /// <summary>
        /// In TCP mode the first request downloads the controller's ladder file before switching.
        /// Once m_bLadderReloaded is set, and always outside TCP mode, it switches screen at once.
        /// </summary>
        void DoShowLadder(object sender, EventArgs e)
        {
            if(OcApiTCP.IsTCPMode() && ! m_bLadderReloaded)
            {                        
                m_frmFileDownloadWindow = new Frm_TCPFileDownload();
                m_frmFileDownloadWindow.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(Download_Success);
                TFileTransferParameter p = new TFileTransferParameter();
                var para = new List<TFileTransferParameter>();
                
                // Download_Success reloads the ladder from the local cnc_server.lad path, so these
                // two paths must stay in step.
                p.DestFileName = Paths.CncDir.Ladder + "\\cnc.lad";
                p.LocalFileName = Paths.Dir.Ladder + "\\cnc_server.lad";

                para.Add(p);
                m_frmFileDownloadWindow.Start(para);

            }
            else
                RaiseSwitchScreen();
                        
        }       

        /// <summary>
        /// Runs when the download window stops. If it is off the UI thread, it calls itself again
        /// through Invoke and returns, so the controls are touched only on the UI thread.
        /// </summary>
        void Download_Success(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (this.InvokeRequired)
            {
                SafeReleaseCallback handler = new SafeReleaseCallback(Download_Success);
                this.Invoke(handler, sender, e);
                return;
            }
            // Any finish status other than Completed does nothing. m_bLadderReloaded stays false,
            // so the next DoShowLadder starts the download again.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                // Set before switching so later DoShowLadder calls skip the download. The reload
                // reads the file just downloaded.
                m_bLadderReloaded = true;
                RaiseSwitchScreen();
                m_ocladCncLadder.Reload(Paths.Dir.Ladder + "\\cnc_server.lad");
            }
        }

        /// <summary>
        /// Asks for an address and searches the ladder for it. A result other than 1 counts as not
        /// found and shows a message. Focus always goes back to the ladder, even after cancel.
        /// </summary>
        void DoLadderFind(object sender, EventArgs e)
        {
            DialogResult rt = InputBox.Show(ResMap.Lookup("CncLadder::Hint::SearchAddress"), ResMap.Lookup("CncLadder::Title::Search"), "");
            if (rt == DialogResult.OK)
            {
                // The text is passed as typed, not normalised. Find takes the search term, and
                // FindNext and FindPrev then continue from the position it reached.
                int res = m_ocladCncLadder.Find(InputBox.InputValue);
                if (res != 1)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
                }
            }
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Searches forward for the last search term. The not-found message shows
        /// InputBox.InputValue, which holds whatever the most recent InputBox on this screen
        /// returned (for example a watch or jump entry), not necessarily the search text.
        /// </summary>
        void DoLadderFindNext(object sender, EventArgs e)
        {
            int res = m_ocladCncLadder.FindNext();

            if (res != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
            }
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Same as DoLadderFindNext but backward, with the same reuse of the last InputBox value in
        /// the message.
        /// </summary>
        void DoLadderFindPrev(object sender, EventArgs e)
        {
            int res = m_ocladCncLadder.FindPrev();
            if (res != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
            }
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Debug mode enables force IO in the PLC, greys the selection, shows both lists (which
        /// also starts the watch timer), and fills the hold list with what the PLC already holds.
        /// </summary>
        void DoSwitchLadderDebugMode(object sender, EventArgs e)
        {
            Calleno.OpenCNC.Cnc.PLC.bForceIOEnable = true;
            m_ocladCncLadder.SelectColor = m_clrDebugSelect;
            ShowWatchAndHoldList();
            RefreshHoldList();
        }

        /// <summary>
        /// Answering No keeps the debug function-key page. Yes disables force IO, restores the
        /// normal colour, hides the lists and returns to the ladder mode page. Held bits are not
        /// released here.
        /// </summary>
        void DoExitLadderDebugMode(object sender, EventArgs e)
        {
            DialogResult rt = ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CheckExit"), "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
            if (rt == DialogResult.No)
            {
                RaiseChangeFenu(this, new HintEventArgs("DiagnosticLadderDebug"));
                return;
            }
            else
            {
                Calleno.OpenCNC.Cnc.PLC.bForceIOEnable = false;
                m_ocladCncLadder.SelectColor = m_clrNormalSelect;
                HideWatchAndHoldList();
                RaiseChangeFenu(this, new HintEventArgs("DiagnosticLadderMode"));
            }
        }

        
        /// <summary>
        /// Holds the focused input bit on: Force gets 0xFF and true, and the hold list is rebuilt
        /// so the new entry appears. Output cells and any other cell only get the not-supported
        /// message.
        /// </summary>
        void DoHoldForceOn(object sender, EventArgs e)
        {
            int nDeviceNum = -1;
            
            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNum = GetDeviceNumber(m_szFocusCellName);
                PLC.IBit.Force(nDeviceNum, 0xFF, true);
                RefreshHoldList();
            }
            else if (m_szFocusCellName.StartsWith("O"))
            {
                // no supported
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
        }


        /// <summary>
        /// Same as DoHoldForceOn but holds the bit at 0x00, and it likewise rebuilds the hold list.
        /// </summary>
        void DoHoldForceOff(object sender, EventArgs e)
        {
            int nDeviceNum = -1;

            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNum = GetDeviceNumber(m_szFocusCellName);
                PLC.IBit.Force(nDeviceNum, 0x00, true);
                RefreshHoldList();
            }
            else if (m_szFocusCellName.StartsWith("O"))
            {
                // no supported
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
        }

        void DoReleaseHoldState(object sender, EventArgs e)
        {
            // 直接解除hold狀態
            // 解除單一要用holdlist移除

            int nDeviceNum = -1;

            // ReleaseHold clears the hold on the focused input bit, and RefreshHoldList then drops
            // its row.
            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNum = GetDeviceNumber(m_szFocusCellName);
                PLC.IBit.ReleaseHold(nDeviceNum);
                RefreshHoldList();
            }
            else if (m_szFocusCellName.StartsWith("O"))
            {
                // no supported
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
        }


        /// <summary>
        /// One-shot force of the focused input bit to 0xFF: the third argument of Force is false,
        /// unlike the hold handlers. The hold list is not refreshed because it stays unchanged.
        /// </summary>
        void DoOneShotForceOn(object sender, EventArgs e)
        {
            int nDeviceNum = -1;
            // A bit already in the hold list must be released first. The lookup uses the focused
            // cell name, so it matches only when that name equals the I007-style text
            // RefreshHoldList writes.
            int nHoldIndex = FindListViewItemIndex(m_listViewHold, m_szFocusCellName);
            
            if (nHoldIndex >= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::ReleaseHoldStateFirst"));
                return;
            }

            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNum = GetDeviceNumber(m_szFocusCellName);
                PLC.IBit.Force(nDeviceNum, (byte)0xFF, false);
            }
            else if (m_szFocusCellName.StartsWith("O"))
            {
                // no supported
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }            
        }


        /// <summary>
        /// One-shot force of the focused input bit to 0x00, refused the same way while the bit
        /// appears in the hold list.
        /// </summary>
        void DoOneShotForceOff(object sender, EventArgs e)
        {
            int nDeviceNum = -1;
            int nHoldIndex = FindListViewItemIndex(m_listViewHold, m_szFocusCellName);

            if (nHoldIndex >= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::ReleaseHoldStateFirst"));
                return;
            }

            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNum = GetDeviceNumber(m_szFocusCellName);
                PLC.IBit.Force(nDeviceNum, (byte)0x00, false);
            }
            else if (m_szFocusCellName.StartsWith("O"))
            {
                // no supported
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
            }      
        }

        
        /// <summary>
        /// Adds a device to the watch list. The prompt is pre-filled from the focused cell, and the
        /// entry is normalised before the duplicate check, so "i5" and "I005" count as the same
        /// watch.
        /// </summary>
        void DoLadderAddWatch(object sender, EventArgs e)
        {            
            string szInputAdd = "";
            // Arithmetic and logic cells give an empty prefill, and timer or counter cells give
            // their first argument instead of the cell name.
            szInputAdd = ClearBiCellDeviceInput(m_szFocusCellName);
            DialogResult rt = InputBox.Show(ResMap.Lookup("CncLadder::Hint::AddWatchAddress"), ResMap.Lookup("CncLadder::Title::Watch"), szInputAdd);
            if (rt == DialogResult.OK)
            {
                // NormalizeInput returns an empty string for anything it cannot reformat,
                // including data literals such as "#10". Every such input is reported as illegal.
                string szInput = NormalizeInput(InputBox.InputValue);
                if(szInput.Length == 0)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::AddressExpressionIllegal"));
                    return;
                }
                                
                int nWatchIndex = FindListViewItemIndex(m_listViewWatch, szInput);
                if (nWatchIndex >= 0)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::WatchAddressHasExisted"));
                    return;
                }

                ListViewItem newItem = new ListViewItem(szInput);
                // The value column is filled right away so the row shows data before the first 100
                // ms tick.
                newItem.SubItems.Add(GetDeviceValue(szInput));

                // Only timers and counters get the SettingValue sub-item. The tick handler writes
                // SubItems[2] for these prefixes only.
                if (szInput.StartsWith("TM") || szInput.StartsWith("CT"))
                {
                    newItem.SubItems.Add(GetDeviceSetting(szInput));
                }
                m_listViewWatch.Items.Add(newItem);
            }
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Moves keyboard focus into the hold list. DoChangeListFocus toggles between the two lists
        /// from there.
        /// </summary>
        void DoFocusToLadderList(object sender, EventArgs e)
        {
            m_listViewHold.Focus();
        }

        void DoExitLadderList(object sender, EventArgs e)
        {
            m_ocladCncLadder.Focus();
        }

        
        /// <summary>
        /// Switches focus between the hold and watch lists. It does nothing when neither list has
        /// focus.
        /// </summary>
        void DoChangeListFocus(object sender, EventArgs e)
        {
            if (m_listViewHold.Focused)
            {
                m_listViewWatch.Focus();
            }
            else if (m_listViewWatch.Focused)
            {
                m_listViewHold.Focus();
            }
        }

        void DoLadderListDelete(object sender, EventArgs e)
        {
            ListView currListView = null;
            string szItemName = "";
            if (m_listViewHold.Focused)
            {
                currListView = m_listViewHold;
                szItemName = GetListViewSelectedItem(currListView);
                if (szItemName.Length > 0)
                {
                    // Hold-list rows are named like I007 or O012, so GetDeviceNumber returns 7 or
                    // 12 for them.
                    int nDeviceNum = GetDeviceNumber(szItemName);
                    if (szItemName.StartsWith("I"))
                    {
                        PLC.IBit.ReleaseHold(nDeviceNum);
                    }
                    else if (szItemName.StartsWith("O"))
                    {
                        PLC.OBit.ReleaseHold(nDeviceNum);
                    }
                }

            }
            else if (m_listViewWatch.Focused)
            {
                currListView = m_listViewWatch;
                szItemName = GetListViewSelectedItem(currListView);
            }

            // The row is found again by its text rather than by the selected index, which also
            // covers the case where no row is selected (empty name gives -1).
            int nDeleteIndex = FindListViewItemIndex(currListView, szItemName);

            if (nDeleteIndex >= 0)
            {
                currListView.Items.RemoveAt(nDeleteIndex);
            }
        }


        /// <summary>
        /// Clears the focused list. For the hold list, all held bits are released in the PLC first.
        /// Its rows are then rebuilt and cleared anyway, so it ends empty either way.
        /// </summary>
        void DoLadderListDeleteAll(object sender, EventArgs e)
        {
            ListView currListView = null;
            if (m_listViewHold.Focused)
            {
                currListView = m_listViewHold;
                PLC.ReleaseHoldBits();
                RefreshHoldList();
            }
            else if (m_listViewWatch.Focused)
            {
                currListView = m_listViewWatch;
            }
            if (currListView != null)
                currListView.Items.Clear();
        }

        /// <summary>
        /// Edit mode changes only the selection colour, and the edit actions themselves run
        /// whatever the mode.
        /// </summary>
        void DoSwitchLadderEditMode(object sender, EventArgs e)
        {
            m_ocladCncLadder.SelectColor = m_clrEditSelect;
        }

        /// <summary>
        /// Unchanged ladders leave edit mode without asking. With unsaved edits, No stays on the
        /// LadderEdit page, and Yes discards them by reloading cnc.lad from the controller ladder
        /// directory and clearing the dirty flag.
        /// </summary>
        void DoExitLadderEditMode(object sender, EventArgs e)
        {
            if (!m_bLadderFileDirty)
            {
                m_ocladCncLadder.SelectColor = m_clrNormalSelect;
                RaiseChangeFenu(this, new HintEventArgs("DiagnosticLadderMode"));
                return;
            }

            DialogResult rt = ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CheckExitEditMode"), "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
            if (rt == DialogResult.No)
            {
                RaiseChangeFenu(this, new HintEventArgs("LadderEdit"));
                return;
            }
            else
            {
                m_ocladCncLadder.SelectColor = m_clrNormalSelect;
                RaiseChangeFenu(this, new HintEventArgs("DiagnosticLadderMode"));
                // Reloading from the controller directory replaces the in-memory edits, which is
                // why the dirty flag is cleared right after.
                m_ocladCncLadder.Reload(Paths.CncDir.Ladder + "\\cnc.lad");
                m_bLadderFileDirty = false;
            }
        }

        /// <summary>
        /// Edits the arguments of the cell under the cursor. Positions that are not cells are
        /// ignored silently, and cells that isSupportedCell rejects get a message instead of the
        /// edit dialog.
        /// </summary>
        void FireEditLadderCell(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            if (!m_ocladCncLadder.IsCell(nPosX,nPosY))
            {
                return;
            }

            if (!isSupportedCell(nPosX, nPosY))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return;
            }

            bool bChanged = EditCell(nPosX, nPosY);
            // A cancelled edit keeps the flag of the edits before it.
            m_bLadderFileDirty = m_bLadderFileDirty || bChanged;
        }

        /// <summary>
        /// Saves after confirmation, but only when the ladder passes the syntax check. The file is
        /// written to cnc_tmp.lad, the current cnc.lad becomes cnc_bak.lad, and the temporary file
        /// then becomes cnc.lad.
        /// </summary>
        void FireStoreLadderFile(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::StoreOrNot"), "", Frm_MMIMessageBox.InputButton.OKCancel) != DialogResult.OK)
            {
                return;
            }

            // An error line of 0 means the check passed, and any other value is the 1-based line
            // of the first error.
            int nErrorLine = m_ocladCncLadder.GetSyntaxErrorLine();
            bool bSyntaxCheckOk = (nErrorLine == 0);

            if (!bSyntaxCheckOk)
            {
                string szSyntaxCheckError = ResMap.Lookup("CncLadder::Hint::SyntaxCheckError");
                string szAskForJump = ResMap.Lookup("CncLadder::Hint::AskForJump");
                string info = szSyntaxCheckError + "  Line: " + nErrorLine + "\n" + szAskForJump;
                DialogResult rtJump = ShowMessageBox.Show(info, "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button1);
                if (rtJump == DialogResult.Yes)
                {
                    m_ocladCncLadder.ScrollTo(0, nErrorLine - 1);
                }
                return;
            }

            bool bStore = false;
            // Writing to a temporary file first means a failed store leaves cnc.lad and the dirty
            // flag unchanged.
            bStore = m_ocladCncLadder.StoreLadderFile(Paths.Dir.Ladder + "\\cnc_tmp.lad");
            if (!bStore)
            {
                MessageBox.Show(ResMap.Lookup("CncLadder::Hint::StoreFail"));
                return;
            }

            // Order matters: the old file is moved to the backup name before the new one takes its
            // place, so cnc_bak.lad always holds the previous version.
            File.CheckAndMove(Paths.Dir.Ladder + "\\cnc.lad", Paths.Dir.Ladder + "\\cnc_bak.lad", MMICommon.Tools.DiskEnum.EFileOP.OverWrite);
            File.CheckAndMove(Paths.Dir.Ladder + "\\cnc_tmp.lad", Paths.Dir.Ladder + "\\cnc.lad", MMICommon.Tools.DiskEnum.EFileOP.OverWrite);
            m_bLadderFileDirty = false;

            ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::StoreSuccess"), "" ,Frm_MMIMessageBox.InputButton.OK);
            
        }

        /// <summary>
        /// Asks for a row number and scrolls there. Cancel or text that Convert.ToInt32 rejects
        /// returns without moving, and numbers outside the ladder are clamped by SetValueInBoundry.
        /// </summary>
        void FireJumpToRow(object sender, EventArgs e)
        {
            string szInfo = "";
            string szTitle = ResMap.Lookup("CncLadder::Title::JumpToWhichRow");

            DialogResult rt = InputBox.Show(szInfo, szTitle);
            if (rt == DialogResult.Cancel)
                return;

            int nInputRow = 0;
            try
            {
                nInputRow = Convert.ToInt32(InputBox.InputValue);
            }
            catch
            {
                return;
            }

            int nRow = SetValueInBoundry(nInputRow);
            // Rows are entered 1-based and scrolled 0-based. Entering 12 scrolls to row 11.
            m_ocladCncLadder.ScrollTo(0, nRow - 1);
        }

        /// <summary>
        /// Copies the cell under the cursor into the ladder's temporary buffer for FirePasteCell.
        /// Non-cells and unsupported cells are refused with the same message.
        /// </summary>
        void FireCopyCell(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            if (!m_ocladCncLadder.IsCell(nPosX, nPosY))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);

                return;
            }

            if (!isSupportedCell(nPosX, nPosY))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return;
            }

            m_ocladCncLadder.CopyCellToTemp(nPosX, nPosY);
        }

        void FirePasteCell(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            // The paste only marks the ladder dirty when the control reports success.
            bool bOK = m_ocladCncLadder.PasteCellFromTemp(nPosX, nPosY);
            if (!bOK)
            {
                return;
            }
            m_bLadderFileDirty = true;
        }


        /// <summary>
        /// Clears the cell content and its vertical line at the cursor. Comment lines are skipped.
        /// The ladder is marked dirty without checking whether anything was there.
        /// </summary>
        void FireDeleteCell(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();
            if (m_ocladCncLadder.IsCommentLine(nPosY))
                return;
            m_ocladCncLadder.DeleteCellContent(nPosX, nPosY);
            m_ocladCncLadder.DeleteVerticallLine(nPosX, nPosY);
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Places a normally-open contact template at the cursor and opens the argument editor. If
        /// the editor is cancelled or fails, the template is deleted again, so an abandoned insert
        /// leaves no half-made cell.
        /// </summary>
        void FireInsrtNormOpenContact(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            bool bPutCell = m_ocladCncLadder.PutTemplateCell(nPosX, nPosY, LADDER_TEMPLATE.NormalOpenContact);

            if (!bPutCell)
            {
                return;
            }

            // EditCell returns false both on cancel and when SetCellArgs fails, and either case
            // removes the template.
            bool bChanged = EditCell(nPosX, nPosY);
            if (!bChanged)
            {
                m_ocladCncLadder.DeleteCellContent(nPosX, nPosY);
                return;
            }
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Same flow as FireInsrtNormOpenContact with the normally-closed contact template.
        /// </summary>
        void FireInsrtNormCloseContact(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            bool bPutCell = m_ocladCncLadder.PutTemplateCell(nPosX, nPosY, LADDER_TEMPLATE.NormalCloseContact);

            if (!bPutCell)
            {
                return;
            }

            bool bChanged = EditCell(nPosX, nPosY);
            if (!bChanged)
            {
                m_ocladCncLadder.DeleteCellContent(nPosX, nPosY);
                return;
            }
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Same flow as FireInsrtNormOpenContact with the normally-open coil template.
        /// </summary>
        void FireInsrtNormOpenCoil(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            bool bPutCell = m_ocladCncLadder.PutTemplateCell(nPosX, nPosY, LADDER_TEMPLATE.NormalOpenCoil);

            if (!bPutCell)
            {
                return;
            }

            bool bChanged = EditCell(nPosX, nPosY);
            if (!bChanged)
            {
                m_ocladCncLadder.DeleteCellContent(nPosX, nPosY);
                return;
            }
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Same flow as FireInsrtNormOpenContact with the positive-edge-triggered coil template.
        /// </summary>
        void FireInsrtPosEdgeTrigCoil(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            bool bPutCell = m_ocladCncLadder.PutTemplateCell(nPosX, nPosY, LADDER_TEMPLATE.PositiveEdgeTrigCoil);

            if (!bPutCell)
            {
                return;
            }

            bool bChanged = EditCell(nPosX, nPosY);
            if (!bChanged)
            {
                m_ocladCncLadder.DeleteCellContent(nPosX, nPosY);
                return;
            }
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Inserts an empty row at the cursor row and marks the ladder dirty without checking a
        /// result.
        /// </summary>
        void FireInsrtEmptyLine(object sender, EventArgs e)
        {
            int nPosY = m_ocladCncLadder.GetCurrentRow();
            m_ocladCncLadder.InsertEmptyRow(nPosY);
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Draws a horizontal line at the cursor. The control returns no result here, so the ladder
        /// is always marked dirty.
        /// </summary>
        void FireInsrtHorizontal(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            m_ocladCncLadder.InsertHorizontalLine(nPosX, nPosY);
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Unlike the horizontal line, this insert can fail, and only success marks the ladder
        /// dirty.
        /// </summary>
        void FireInsrtVertical(object sender, EventArgs e)
        {
            int nPosX = m_ocladCncLadder.GetCurrentCol();
            int nPosY = m_ocladCncLadder.GetCurrentRow();

            bool bPutCell = m_ocladCncLadder.InsertVerticallLine(nPosX, nPosY);
            if (!bPutCell)
            {
                return;
            }
            m_bLadderFileDirty = true;
        }

        #endregion

        #region event        
        
        /// <summary>
        /// Stores the new focus name for the force and watch handlers and sends the cell's long
        /// comment to the hint line. An empty name sends an empty hint, clearing the previous one.
        /// </summary>
        void OCL_CncLadder_OnFocusChanged(object sender, OCLadder.OnFocusChangedEventArgs e)
        {
            string szNewHint = "";
            m_szFocusCellName = e.FocusCellName;

            if (e.FocusCellName.Length > 0)
            {
                szNewHint = m_ocladCncLadder.GetCurrentCellLongComment(e.FocusCellName);
            }
            
            RaisePutHint(this, new ScreenBase.HintEventArgs(szNewHint));
        }

        #endregion

        #region timer
        /// <summary>
        /// Every 100 ms while debug lists are shown, rewrites each watch row's value, and also the
        /// setting for TM and CT rows, which are the only rows that have a third sub-item.
        /// </summary>
        void m_tmr100ms_Tick(object sender, EventArgs e)
        {
            for (int i = 0 ; i < m_listViewWatch.Items.Count;i++)
            {                
                ListViewItem item = m_listViewWatch.Items[i];
                item.SubItems[1].Text = GetDeviceValue(item.Text);

                if (item.Text.StartsWith("TM") || item.Text.StartsWith("CT"))
                {
                    item.SubItems[2].Text = GetDeviceSetting(item.Text);
                }
            }
        }

        #endregion

        #region functions
        void ShowWatchAndHoldList()
        {
            // Title labels live in the browser page, so their visibility is set through its
            // component properties rather than on the list views.
            m_ocbCncLadder.ComponentProperty["Lab_WatchListTitle.Visible"] = "True";

            m_listViewWatch.Visible = true;
            m_listViewWatch.BringToFront();
            // Starting the timer here ties value polling to the lists being visible.
            // HideWatchAndHoldList stops it again.
            m_tmr100ms.Enabled = true;

            m_ocbCncLadder.ComponentProperty["Lab_HoldListTitle.Visible"] = "True";

            m_listViewHold.Visible = true;
            m_listViewHold.BringToFront();
        }
        
        void HideWatchAndHoldList()
        {
            // Undoes ShowWatchAndHoldList step for step. The lists keep their rows, so watches
            // survive leaving and re-entering debug mode.
            m_ocbCncLadder.ComponentProperty["Lab_WatchListTitle.Visible"] = "False";
            m_listViewWatch.SendToBack();
            m_listViewWatch.Visible = false;
            m_tmr100ms.Enabled = false;

            m_ocbCncLadder.ComponentProperty["Lab_HoldListTitle.Visible"] = "False";
            m_listViewHold.SendToBack();
            m_listViewHold.Visible = false;
        }

        /// <summary>
        /// Rebuilds the hold list from the PLC: held input bits first, then held output bits. Each
        /// is named with a three-digit number and shown with its current value.
        /// </summary>
        void RefreshHoldList()
        {
            m_listViewHold.Items.Clear();
            // GetHoldArray returns device numbers, and a null array simply adds no rows for that
            // bit type.
            int[] holdIbits = PLC.IBit.GetHoldArray(512);
            if (holdIbits != null)
            {
                for (int i = 0; i < holdIbits.Length; i++)
                {
                    // Format gives the same I007 form that NormalizeInput produces, so hold rows
                    // can be matched by name against focused cells and watch entries.
                    string szItemI = String.Format("I{0:000}", holdIbits[i]);
                    ListViewItem newItem = new ListViewItem(szItemI);
                    newItem.SubItems.Add(GetDeviceValue(szItemI));
                    m_listViewHold.Items.Add(newItem);
                }
            }

            int[] holdObits = PLC.OBit.GetHoldArray(512);
            if (holdObits != null)
            {
                for (int i = 0; i < holdObits.Length; i++)
                {
                    string szItemO = String.Format("O{0:000}", holdObits[i]);
                    ListViewItem newItem = new ListViewItem(szItemO);
                    newItem.SubItems.Add(GetDeviceValue(szItemO));
                    m_listViewHold.Items.Add(newItem);
                }
            }

        }

        /// <summary>
        /// Returns the index of the first row whose text matches under Str.Equ, or -1. A null list
        /// or an empty name returns -1 without searching.
        /// </summary>
        int FindListViewItemIndex(ListView listview, string szFindItem)
        {
            if (listview == null || szFindItem.Length == 0)
                return -1;

            for (int i = 0; i < listview.Items.Count; i++)
            {
                ListViewItem item = listview.Items[i];
                if (Calleno.MMICommon.Tools.Str.Equ(szFindItem, item.Text))
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns the text of the first selected row, or an empty string when the list is null,
        /// empty or has no selection.
        /// </summary>
        string GetListViewSelectedItem(ListView listview)
        {
            if (listview == null)
                return "";
            if (listview.Items.Count <= 0)
                return "";
            if (listview.SelectedIndices.Count <= 0)
                return "";
            return listview.Items[listview.SelectedIndices[0]].Text;
        }

        /// <summary>
        /// Builds the watch prefill from a cell name. Names starting with the listed arithmetic or
        /// logic opcodes give an empty string, names starting with TIM or Cnt are replaced by the
        /// cell's first argument, and any other name is returned unchanged.
        /// </summary>
        string ClearBiCellDeviceInput(string szCellName)
        {
            // The pattern is anchored at the start and ignores case, so "MOVE1" or "add" also
            // count as opcode cells.
            Regex regex = new Regex(@"^(ADD|SUB|MUL|DIV|MOV|CMP|MOD|AND|OR|XOR|BGND)+", RegexOptions.IgnoreCase);
            if (regex.IsMatch(szCellName))
            {
                return "";
            }
            else if (szCellName.StartsWith("TIM") || szCellName.StartsWith("Cnt"))
            {
                int nCol = m_ocladCncLadder.GetCurrentCol();
                int nRow = m_ocladCncLadder.GetCurrentRow();

                // The first argument is taken from the cursor cell, not from the name passed in,
                // so this relies on the name belonging to the focused cell.
                List<string> szArgsValsList = m_ocladCncLadder.GetArgsValsList(nCol, nRow);
                szCellName = szArgsValsList[0];
            }
            return szCellName;
        }


        /// <summary>
        /// Opens a multi-field dialog for the cell's arguments and repeats it until every value
        /// passes isDeviceInputValid or the user cancels. The accepted values are joined with
        /// commas and written back with SetCellArgs. Returns true only when the arguments were set.
        /// </summary>
        bool EditCell(int nCol, int nRow)
        {
            string szCellGroup = "", szCellKey = "";
            string szInfo = "", szInput = "";
            List<string> szInputValsList = new List<string>();
            List<string> szNewArgsVals = new List<string>();                       
            List<string> szArgsTitlesList = new List<string>();
            List<string> szArgsValsList = new List<string>();
                        
            int nArgsNum;

            szCellGroup = m_ocladCncLadder.GetCellGroup(nCol, nRow);
            szCellKey =  m_ocladCncLadder.GetCellKey(nCol,nRow);            

            string szCellName = m_ocladCncLadder.GetCellType(nCol, nRow);
            string szCellText = m_ocladCncLadder.GetCellHint(nCol, nRow);

            // nArgsNum bounds the loop below, so the title and value lists from the control must
            // have at least that many entries.
            nArgsNum = m_ocladCncLadder.GetArgsNum(nCol, nRow);
            
            List<string> szArgsType = m_ocladCncLadder.GetArgsTypesList(nCol, nRow);
            szArgsTitlesList = m_ocladCncLadder.GetArgsTitlesList(nCol, nRow);
            szArgsValsList = m_ocladCncLadder.GetArgsValsList(nCol, nRow);

            szInfo = "Edit Cell";
            szInput = szCellName + " " + szCellText;

            for (int i = 0; i < nArgsNum; ++i)
            {                
                string title = szArgsTitlesList[i];
                string input = szArgsValsList[i];

                // Titles are resource keys, translated before display. The current values seed the
                // editable fields.
                szInputValsList.Add(ResMap.Lookup(title));
                szNewArgsVals.Add(input);
            }

            // Each pass reports every illegal value, not just the first, before reopening the
            // dialog.
            while (true)
            {
                DialogResult rt = MultiInputBox.Show(szInfo, szInput, nArgsNum, szInputValsList, szNewArgsVals);
                if (rt == DialogResult.Cancel)
                {
                    return false;
                }

                // MultiInputBox.InputValueList holds the values from the last dialog, and it is
                // read again after the loop ends.
                szArgsValsList = MultiInputBox.InputValueList;
                bool bDataAllOk = true;
                for (int i = 0; i < szArgsValsList.Count; ++i)
                {
                    if(!isDeviceInputValid(szArgsValsList[i]))
                    {
                        bDataAllOk = false;
                        ShowMessageBox.Show(szArgsValsList[i] + " " + ResMap.Lookup("CncLadder::AddressExpressionIllegal"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                    }
                }
                if(bDataAllOk)
                    break;

                // Entries are copied back so the reopened dialog shows what the user typed,
                // illegal values included, instead of the original arguments.
                for (int i = 0; i < szArgsValsList.Count; ++i)
                {
                    szNewArgsVals[i] = szArgsValsList[i];
                }
            }

            szArgsValsList = MultiInputBox.InputValueList;
            string szArgs = "";
            // Values are joined with commas and no spaces. For example "I001" and "#10" become
            // "I001,#10".
            for (int j = 0; j < szArgsValsList.Count; j++)
            {
                if (j > 0)
                    szArgs += ",";
                szArgs += szArgsValsList[j];
            }

            bool bCellSet = m_ocladCncLadder.SetCellArgs(nCol, nRow, szArgs);
            if (!bCellSet)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellEditFail"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides from the cell's group number and key whether this screen may edit or copy it.
        /// Keys are compared with LadderConfig constants per group. Groups 11 to 14, unknown keys
        /// and unknown groups all give false.
        /// </summary>
        bool isSupportedCell(int nPosX, int nPosY)
        {
            bool bSupported = false;

            // The group comes back as text and is parsed to an int to select the case below.
            int nCellGroup = Utility.IntParse(m_ocladCncLadder.GetCellGroup(nPosX, nPosY));
            string szCellKey = m_ocladCncLadder.GetCellKey(nPosX, nPosY);


            switch (nCellGroup)
            {
                #region group 0
                case 0:
                    
                    switch (szCellKey)
                    {
                        case LadderConfig.szC0N00:
                            bSupported = false;
                            break;
                        case LadderConfig.szC0N02:
                            bSupported = false;
                            break;
                        case LadderConfig.szC0N08:
                            bSupported = false;
                            break;
                        case LadderConfig.szC0N01:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N03:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N09:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0A:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0B:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0C:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0D:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0E:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N0F:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N10:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N11:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N12:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N13:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N14:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N15:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N16:
                            bSupported = true;
                            break;
                        case LadderConfig.szC0N17:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region group 1
                case 1:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC1N0E:
                            bSupported = true;
                            break;
                        case LadderConfig.szC1N10:
                            bSupported = true;
                            break;
                        case LadderConfig.szC1N05:
                            bSupported = true;
                            break;
                        case LadderConfig.szC1N07:
                            bSupported = true;
                            break;
                        case LadderConfig.szC1N12:
                            bSupported = true;
                            break;
                        case LadderConfig.szC1N14:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }                    
                    break;
                #endregion

                #region group 2
                case 2:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC2N01:
                            bSupported = false;
                            break;
                        case LadderConfig.szC2N07:
                            bSupported = false;
                            break;
                        case LadderConfig.szC2N13:
                            bSupported = false;
                            break;
                        case LadderConfig.szC2N15:
                            bSupported = false;
                            break;
                        case LadderConfig.szC2N21:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N27:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N33:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N39:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N45:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N4B:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N57:
                            bSupported = true;
                            break;
                        case LadderConfig.szC2N5D:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region group 3
                case 3:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC3N03:
                            bSupported = false;
                            break;
                        case LadderConfig.szC3N09:
                            bSupported = false;
                            break;
                        case LadderConfig.szC3N15:
                            bSupported = false;
                            break;
                        case LadderConfig.szC3N5E:
                            bSupported = true;
                            break;
                        case LadderConfig.szC3N62:
                            bSupported = true;
                            break;
                        case LadderConfig.szC3N66:
                            bSupported = true;
                            break;
                        case LadderConfig.szC3N6A:
                            bSupported = true;
                            break;
                        case LadderConfig.szC3N6C:
                            bSupported = true;
                            break;
                        case LadderConfig.szC3N6E:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region group 4
                case 4:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC4N04:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N06:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N0A:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N0C:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N0E:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N02:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N15:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N5E:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N62:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N66:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N6A:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N6C:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N6E:
                            bSupported = false;
                            break;
                        case LadderConfig.szC4N70:
                            bSupported = true;
                            break;
                        case LadderConfig.szC4N72:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region subgroup 5
                case 5:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC5N06:
                            bSupported = false;
                            break;
                        case LadderConfig.szC5N0C:
                            bSupported = false;
                            break;
                        case LadderConfig.szC5N12:
                            bSupported = false;
                            break;
                        case LadderConfig.szC5N81:
                            bSupported = true;
                            break;
                        case LadderConfig.szC5N87:
                            bSupported = true;
                            break;
                        case LadderConfig.szC5N93:
                            bSupported = true;
                            break;
                        case LadderConfig.szC5N99:
                            bSupported = true;
                            break;
                        case LadderConfig.szC5NA5:
                            bSupported = true;
                            break;
                        case LadderConfig.szC5NAB:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 6
                case 6:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC6NC2:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NC3:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NC4:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NC5:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NE7:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NE2:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NE3:
                            bSupported = true;
                            break;
                        case LadderConfig.szC6NE4:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 7
                case 7:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC7NC6:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NC7:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NC8:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NC9:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NE0:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NE1:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NE5:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NE6:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NE9:
                            bSupported = true;
                            break;
                        case LadderConfig.szC7NEA:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 8
                case 8:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC8NCA:
                            bSupported = true;
                            break;
                        case LadderConfig.szC8NCB:
                            bSupported = true;
                            break;
                        case LadderConfig.szC8NCF:
                            bSupported = true;
                            break;
                        case LadderConfig.szC8ND0:
                            bSupported = true;
                            break;
                        case LadderConfig.szC8ND5:
                            bSupported = true;
                            break;
                        case LadderConfig.szC8NFD:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 9
                case 9:
                    switch (szCellKey)
                    {
                        case LadderConfig.szC9NB0:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NB8:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NB9:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NBB:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NBC:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NBD:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9NBE:
                            bSupported = true;
                            break;
                        case LadderConfig.szC9ND7:
                            bSupported = false;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 10
                case 10:
                    switch (szCellKey)
                    {
                        case LadderConfig.szCANDD8:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDD9:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDDA:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDDB:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDDC:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDDE:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDDF:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDEB:
                            bSupported = true;
                            break;
                        case LadderConfig.szCANDEC:
                            bSupported = true;
                            break;
                        default:
                            bSupported = false;
                            break;
                    }
                    break;
                #endregion

                #region sub group 11
                case 11:
                    bSupported = false;
                    break;
                #endregion

                #region sub group 12
                case 12:
                    bSupported = false;                    
                    break;
                #endregion;

                #region sub group 13
                case 13:
                    bSupported = false;
                    break;
                #endregion;

                #region sub group 14
                // In group 14 the inner switch sets nothing, and the result is always false.
                case 14:
                    switch (szCellKey)
                    {
                        case LadderConfig.szCENDF0:

                            break;
                        case LadderConfig.szCENDF1:

                            break;
                        default:
                            break;
                    }
                    bSupported = false;
                    break;
                #endregion;
            }
            return bSupported;
        }

        /// <summary>
        /// Checks one argument or watch entry against four forms: a bit or register name (I, O, C,
        /// S, A, R plus digits), a timer or counter name, a # data literal, or an R register bit
        /// such as R12.3. Anything else is invalid.
        /// </summary>
        bool isDeviceInputValid(string szInput)
        {
            bool bIsValid = false;
            // One letter from I, O, C, S, A or R followed by digits only, for example I12 or R300.
            Regex regexIO = new Regex(@"^[IOCSAR]{1}[0-9]*$");
            // The bracket is a character class of T, M, C and |, taken twice and then followed by
            // digits, so TM5 and CT12 match.
            Regex regexSetting = new Regex(@"^[TM|CT]{2}[0-9]*$");
            // # with an optional sign and digits, for example #-100 or #250.
            Regex regexData = new Regex(@"^[#]{1}[+-]{0,1}[0-9]*$");
            // R, register digits, a dot and bit digits, for example R12.3.
            Regex regexRHex = new Regex(@"^[R]{1}[0-9]*[.]{1}[0-9]*$");
            if (regexIO.IsMatch(szInput) && !regexSetting.IsMatch(szInput))
            {
                int nDevNum = 0;
                switch (szInput[0])
                {
                    case 'I':
                    case 'O':
                    case 'C':
                    case 'A':
                    case 'S':
                        nDevNum = GetDeviceNumber(szInput);
                        // I, O, C, A and S numbers are all checked against PLC.IBit.Length. With a
                        // length of 512, I511 passes and I512 fails.
                        bIsValid = (nDevNum < PLC.IBit.Length);
                        break;
                    case 'R':
                        nDevNum = GetDeviceNumber(szInput);
                        // Plain R registers only need a number below 65535 here. NormalizeInput
                        // checks them again against PLC.RRegister.Length.
                        bIsValid = nDevNum < 65535;
                        break;

                    case 'Q':
                    case 'B':
                    case 'P':
                    default:
                        break;
                }
            }
            else if (regexData.IsMatch(szInput))
            {
                // The sign is part of the parsed text. The strict bounds accept -32767 to 32766,
                // so #32767 is rejected.
                int nSignNum = Utility.IntParse(szInput.Substring(1));
                bIsValid = (nSignNum > -32768 &&nSignNum < 32767);
            }
            else if (regexSetting.IsMatch(szInput))
            {
                // Both timers and counters are checked against PLC.Counter.Length, whatever the
                // prefix.
                int nTimNum = Utility.IntParse(szInput.Substring(2));
                bIsValid = (nTimNum < PLC.Counter.Length);
            }
            else if (regexRHex.IsMatch(szInput))
            {
                int nRNum = GetDeviceNumber(szInput);
                int nBitNum = GetDeviceBitNumber(szInput);
                // Registers up to 639 and bits 0 to 15 are accepted. R639.15 passes, and R640.0 or
                // R12.16 fails.
                if (nRNum <= 639 && nBitNum < 16)
                {
                    bIsValid = true;
                }
            }
            return bIsValid;
        }


        /// <summary>
        /// Clamps a 1-based row to the ladder. 0 or less gives 1, and 500 on a 120-row ladder gives
        /// 120.
        /// </summary>
        int SetValueInBoundry(int nInputRow)
        {
            if (nInputRow <= 0)
                return 1;

            bool bExceed = nInputRow > m_ocladCncLadder.GetTotalRows();

            if (bExceed)
                return m_ocladCncLadder.GetTotalRows();            
            return nInputRow;
        }

        /// <summary>
        /// Extracts the device number: the digits after one letter for I, O, C, S, A or R, the
        /// digits after the two-letter prefix for timers and counters, or the digits between R and
        /// the dot for register bits. "R12.3" gives 12, and unmatched text gives -1.
        /// </summary>
        int GetDeviceNumber(string szInput)
        {            
            Regex regexIO = new Regex(@"^[IOCSAR]{1}[0-9]*$");
            Regex regexSetting = new Regex(@"^[TM|CT]{2}[0-9]*$");

            if (regexIO.IsMatch(szInput))
            {
                return Utility.FastIntParse(szInput.Substring(1));
            }
            else if (regexSetting.IsMatch(szInput))
            {
                return Utility.FastIntParse(szInput.Substring(2));
            }
            else if (szInput.StartsWith("R") && szInput.IndexOf(".") > 0)
            {
                // The check above requires the dot past index 0, so the substring from index 1
                // holds only the register digits.
                int nBitIndex = szInput.IndexOf(".");
                return Utility.FastIntParse(szInput.Substring(1, nBitIndex - 1));
            }           
            return -1;
        }

        /// <summary>
        /// Returns the digits after the first dot, for example 3 from "R12.3", or -1 when there is
        /// no dot past the first character.
        /// </summary>
        int GetDeviceBitNumber(string szInput)
        {
            int nBitIndex = szInput.IndexOf(".");
            if (nBitIndex > 0)
            {
                return Utility.FastIntParse(szInput.Substring(nBitIndex + 1));
            }
            return -1;
        }

        /// <summary>
        /// Turns a device name into display text. Timers show elapsed time and counters their
        /// count. R registers show their number, or 0xFF/0x00 for a single bit, and other bits show
        /// 0xFF or 0x00. Names without a device number give an empty string.
        /// </summary>
        string GetDeviceValue(string szInput)
        {
            string szDeviceValue = "";
            int nDeviceNum = GetDeviceNumber(szInput);
            if (nDeviceNum > -1)
            {
                // The TM and CT prefixes are tested before R and the bit letters, because a CT
                // name also starts with C.
                if (szInput.StartsWith("TM"))
                {
                    int value = PLC.Timer[nDeviceNum].Elapse;
                    szDeviceValue = value.ToString();
                }
                else if (szInput.StartsWith("CT"))
                {
                    int value = PLC.Counter[nDeviceNum].Count;
                    szDeviceValue = value.ToString();
                }
                else if (szInput.StartsWith("R"))
                {
                    int nBitNum = GetDeviceBitNumber(szInput);

                    if (nBitNum > -1)
                    {
                        // The bit number becomes a mask. For R12.3 the mask is 8, and the text is
                        // 0xFF only when bit 3 of register 12 is set.
                        int nMask = 1 << nBitNum;
                        if ((PLC.RRegister[nDeviceNum] & nMask) == nMask)
                        {
                            szDeviceValue = "0xFF";
                        }
                        else
                        {
                            szDeviceValue = "0x00";
                        }
                    }
                    else
                    {
                        szDeviceValue = PLC.RRegister[nDeviceNum].ToString();
                    }
                }
                else
                {
                    byte value = 0;

                    // Unlisted prefixes leave value at 0, so they display as 0x00.
                    switch (szInput[0])
                    {
                        // Read IBit.Status
                        case 'I':
                            value = PLC.IBit[nDeviceNum];
                            break;
                        // Read CBit.Status
                        case 'C':
                            value = PLC.CBit[nDeviceNum];
                            break;

                        // Read ABit.Status
                        case 'A':
                            value = PLC.ABit[nDeviceNum];
                            break;

                        // Read OBit.Status
                        case 'O':
                            value = PLC.OBit[nDeviceNum];
                            break;

                        // Read SBit.Status
                        case 'S':
                            value = PLC.SBit[nDeviceNum];
                            break;

                        case 'B':
                        case 'P':
                        case 'Q':
                        default:
                            break;
                    }

                    // Only an exact 0xFF byte counts as on, and any other byte value displays as
                    // 0x00.
                    if (value == 0xFF)
                    {
                        szDeviceValue = "0xFF";
                    }
                    else
                    {
                        szDeviceValue = "0x00";
                    }                    
                }
            }
            return szDeviceValue;
        }

        /// <summary>
        /// Returns the setting of a CT counter or TM timer as text, and an empty string for every
        /// other device or an invalid number.
        /// </summary>
        string GetDeviceSetting(string szInput)
        {            
            int nDeviceNum = GetDeviceNumber(szInput);
            if (nDeviceNum > -1)
            {
                switch (szInput[0])
                {
                    case 'C':
                        if (szInput[1] == 'T')
                        {
                            int value = PLC.Counter[nDeviceNum].Setting;
                            return value.ToString();
                        }
                        break;
                    case 'T':
                        if (szInput[1] == 'M')
                        {
                            int value = PLC.Timer[nDeviceNum].Setting;
                            return value.ToString();
                        }
                        break;
                    default:
                        break;
                }
            }
            return "";
        }


        /// <summary>
        /// Upper-cases the input, validates it and rewrites it in padded canonical form. Anything
        /// invalid or out of range returns an empty string, which DoLadderAddWatch treats as
        /// illegal.
        /// </summary>
        string NormalizeInput(string szInput)
        {
            string szRet = "";

            // Upper-casing comes first so "i5" and "ct3" pass the case-sensitive patterns and
            // normalise to I005 and CT003.
            szInput = szInput.ToUpper();

            if (!isDeviceInputValid(szInput))
                return "";

            // Data literals such as "#10" pass validation, but GetDeviceNumber returns -1 for
            // them, so they cannot become watch entries.
            int nDeviceNum = GetDeviceNumber(szInput);
            if (nDeviceNum == -1)
                return "";
            switch (szInput[0])
            {
                case 'I':
                case 'O':
                case 'S':
                case 'A':
                    // I, O, S and A are padded to three digits after a check against
                    // PLC.IBit.Length. For example "A7" becomes "A007".
                    if (nDeviceNum < PLC.IBit.Length)
                        szRet = szInput[0] + string.Format("{0:000}", nDeviceNum);
                    break;
                case 'C':
                    // The second letter separates a counter (CT3 becomes CT003, checked against
                    // PLC.Counter.Length) from a C bit (C5 becomes C005, checked against
                    // PLC.CBit.Length).
                    if (szInput[1] == 'T')
                    {
                        if (nDeviceNum < PLC.Counter.Length)
                            szRet = szInput.Substring(0, 2) + string.Format("{0:000}", nDeviceNum);

                    }
                    else
                    {
                        if (nDeviceNum < PLC.CBit.Length)
                            szRet = szInput[0] + string.Format("{0:000}", nDeviceNum);
                    }
                    break;
                case 'T':
                    if (szInput[1] == 'M')
                    {
                        if (nDeviceNum < PLC.Timer.Length)
                            szRet = szInput.Substring(0, 2) + string.Format("{0:000}", nDeviceNum);
                    }
                    break;
                case 'R':
                    // A register bit keeps its dot: "R12.3" becomes "R012.03". isDeviceInputValid
                    // ran first, so only bits below 16 reach this check.
                    int nBitNum = GetDeviceBitNumber(szInput);

                    if (nBitNum > -1)
                    {
                        if (nDeviceNum <= 639 && nBitNum <= 31)
                        {
                            szRet = szInput[0] + string.Format("{0:000}.{1:00}", nDeviceNum, nBitNum);
                        }
                    }
                    else
                    {
                        // A whole register is padded to five digits after a check against
                        // PLC.RRegister.Length. For example "R7" becomes "R00007".
                        if (nDeviceNum < PLC.RRegister.Length)
                        {
                            szRet = szInput[0] + string.Format("{0:00000}", nDeviceNum);
                        }
                    }
                    break;
                case 'B':
                    break;
                case 'P':
                    break;
                case 'Q':
                    break;
            }
            return szRet;
        }
        #endregion
    }
}
