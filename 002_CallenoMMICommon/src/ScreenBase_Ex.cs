/*
 * Extends a screen with extra components described in the same page file it loads: simulation
 * views, text windows and file lists. After a page loads, the file is parsed for their
 * descriptions and the controls are collected into one list and added to the screen. Their
 * settings are kept in step with CNC storage values and PLC R-register bits. On show, everything
 * is refreshed once and two timers start: a one-second timer reloads simulation views and text
 * windows when the named file or its write time changes, and a 300 ms timer moves following text
 * windows to the current line while the machine is busy. Hiding the screen stops both timers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Keeps three lists of parsed component descriptions plus m_objs, the combined control list
    /// used for focus, z-order and timer enabling.
    /// </summary>
    public class ScreenBase_Ex : ScreenBase
    {
        /// <summary>
        /// Set by ReloadText when a text file is missing or cannot be loaded; shown and cleared on
        /// the next On_Show.
        /// </summary>
        private bool m_bHasErr_TextFile = false;
        private System.Windows.Forms.Timer m_tmr_1000ms = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer m_tmr_300ms = new System.Windows.Forms.Timer();
        private string m_szHintFileErr = "";

        /// <summary>
        /// All extension controls on this screen, whether collected from a page file or added
        /// through AddExtComponent.
        /// </summary>
        private List<Control> m_objs = new List<Control>();
        /// <summary>
        /// Descriptions parsed from page files; each holds the control together with the storage
        /// locations that drive it.
        /// </summary>
        private List<SimuView.Info> m_simusInfo = new List<SimuView.Info>();
        private List<TextWnd.Info> m_textsInfo = new List<TextWnd.Info>();
        private List<LtView.Info> m_ltviewsInfo = new List<LtView.Info>();

        /// <summary>
        /// Both timers start disabled; TimerUpdate turns them on only when there is something for
        /// them to refresh.
        /// </summary>
        public ScreenBase_Ex()
        {
            m_tmr_1000ms.Tick += new EventHandler(m_tmr_1000ms_Tick);
            m_tmr_1000ms.Interval = 1000;
            m_tmr_1000ms.Enabled = false;

            m_tmr_300ms.Tick += new EventHandler(m_tmr_300ms_Tick);
            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
        }

        /// <summary>
        /// Refreshing before the timers start makes components show current values at once. The
        /// pending text-file message is shown here because ReloadText only records it.
        /// </summary>
        public override void On_Show()
        {
            UpdateObjs();
            TimerUpdate(true);

            BringExtComponentsToFront();

            if (m_bHasErr_TextFile)
            {
                ShowMessageBox.Show(m_szHintFileErr);
                m_bHasErr_TextFile = false;
                m_szHintFileErr = "";
            }
        }

        public override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            TimerUpdate(false);
        }

        /// <summary>
        /// The one-second timer runs only when this screen has any extension control, and the 300
        /// ms timer only when it has text windows.
        /// </summary>
        public void TimerUpdate(bool bEnabled)
        {
            if (bEnabled)
            {
                m_tmr_1000ms.Enabled = (m_objs.Count > 0);
                m_tmr_300ms.Enabled = (m_textsInfo.Count > 0);
            }
            else
            {
                m_tmr_1000ms.Enabled = false;
                m_tmr_300ms.Enabled = false;
            }
        }

        /// <summary>
        /// List views are refreshed only here, not by the one-second timer.
        /// </summary>
        public void UpdateObjs()
        {
            UpdateObjs_SimuView();
            UpdateObjs_TextWnd();
            UpdateObjs_LtView();
        }

        /// <summary>
        /// Each overload loads the page first, then reads the same file for extension components,
        /// then adds them to Controls. The second step fills m_objs, which the third relies on.
        /// </summary>
        public void LoadPage_ExtComp(OCBrowser browser, string filename, bool bShow)
        {
            browser.LoadPage(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();
        }

        /// <summary>
        /// Returns the result of LoadPage_OB_Extension; the extension components are read and added
        /// even when that load returns false.
        /// </summary>
        public bool LoadPage_ExtComp(MMICommon.OBControl.OB_Extension browser, string filename, bool bShow)
        {
            bool bRet = browser.LoadPage_OB_Extension(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();
            return bRet;
        }

        public void LoadPage_ExtComp(OCCycleEdit cycleeditor, string filename, bool bShow)
        {
            cycleeditor.LoadPage(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();
        }

        /// <summary>
        /// Adds a control created elsewhere, choosing the description type from the control's class
        /// and registering it under name in ExtCompManager.extComps. Such controls go into m_objs
        /// but not into the parsed description lists, so UpdateObjs, the timers and
        /// DeleteExtComponent neither refresh nor remove them.
        /// </summary>
        public void AddExtComponent(Control obj, string name)
        {
            m_objs.Add(obj);
            this.Controls.Add(obj);
            if (obj is OCSimuView)
            {
                SimuView.Info simuInfo = new SimuView.Info();
                simuInfo.obj = obj;
                simuInfo.name = name;
                ExtCompManager.extComps.Add(name, simuInfo);
            }
            else if (obj is OCText)
            {
                TextWnd.Info textInfo = new TextWnd.Info();
                textInfo.obj = obj;
                textInfo.name = name;
                ExtCompManager.extComps.Add(name, textInfo);
            }
            else if (obj is ListView)
            {
                LtView.Info ltviewInfo = new LtView.Info();
                ltviewInfo.obj = obj;
                ltviewInfo.name = name;
                ExtCompManager.extComps.Add(name, ltviewInfo);
            }
            else
            {
                ComApi.ComInfo comInfo = new ComApi.ComInfo();
                comInfo.obj = obj;
                comInfo.name = name;
                ExtCompManager.extComps.Add(name, comInfo);
            }
        }

        /// <summary>
        /// Removes only components parsed from page files. Simulation views are released through
        /// their slot index; text windows and list views are also taken off the screen and
        /// disposed.
        /// </summary>
        public void DeleteExtComponent()
        {
            for (int i = 0; i < m_simusInfo.Count; ++i)
            {
                m_objs.Remove(m_simusInfo[i].obj);
                SimuView.ReleaseSimuObject(m_simusInfo[i].nSimuSlotIndex);
                ExtCompManager.extComps.Remove(m_simusInfo[i].name);
            }
            m_simusInfo.Clear();

            for (int i = 0; i < m_textsInfo.Count; ++i)
            {
                m_objs.Remove(m_textsInfo[i].obj);
                this.Controls.Remove(m_textsInfo[i].obj);
                m_textsInfo[i].obj.Dispose();
                ExtCompManager.extComps.Remove(m_textsInfo[i].name);
            }
            m_textsInfo.Clear();

            for (int i = 0; i < m_ltviewsInfo.Count; ++i)
            {
                m_objs.Remove(m_ltviewsInfo[i].obj);
                this.Controls.Remove(m_ltviewsInfo[i].obj);
                m_ltviewsInfo[i].obj.Dispose();
                ExtCompManager.extComps.Remove(m_ltviewsInfo[i].name);
            }
            m_ltviewsInfo.Clear();
        }

        public void BringExtComponentsToFront()
        {
            for (int i = 0; i < m_objs.Count; ++i)
            {
                m_objs[i].BringToFront();
            }
        }

        /// <summary>
        /// Returns false when the globally focused extension object does not belong to this screen.
        /// </summary>
        protected bool SetFocusToExtComp()
        {
            int nIndex = m_objs.IndexOf(ExtCompManager.focusedExtObj);
            if (nIndex < 0)
            {
                return false;
            }
            m_objs[nIndex].Focus();
            return true;
        }

        /// <summary>
        /// Does nothing unless the machine is busy. Text windows in Follow mode whose file storage
        /// is type L index 4070 take their line from State.Polling(32) less one; for example, a
        /// polled value of 15 gives LineNo 14. If polling throws, the line is set to 0.
        /// </summary>
        private void m_tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (Machine.Status.isNotBusy)
            {
                return;
            }

            for (int i = 0; i < m_textsInfo.Count; ++i)
            {
                OCText otext = (OCText)m_textsInfo[i].obj;
                if (otext.OpMode == OCText.EOpMode.Follow)
                {
                    if (m_textsInfo[i].fileStorage.type == "L" && m_textsInfo[i].fileStorage.index == 4070)
                    {
                        try
                        {
                            otext.LineNo = State.Polling(32) - 1;
                        }
                        catch
                        {
                            otext.LineNo = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visibility, mode and angle are applied first; the simulation file is checked for a
        /// reload only when the view ended up visible.
        /// </summary>
        private void UpdateObjs_SimuView()
        {
            int objCount = m_simusInfo.Count;
            for (int i = 0; i < objCount; ++i)
            {
                UpdateVisibleState(m_simusInfo[i].obj, m_simusInfo[i].invisiStorage);
                UpdateMode(m_simusInfo[i].obj, m_simusInfo[i].mode, m_simusInfo[i].margin);
                UpdateAngle(m_simusInfo[i].obj, m_simusInfo[i].horzontalAngle, m_simusInfo[i].verticalAngle);                
                if (m_simusInfo[i].obj.Visible)
                {
                    ReloadSimu(m_simusInfo[i]);
                }
            }
        }

        /// <summary>
        /// Text windows are reloaded whether visible or not, unlike simulation views and list
        /// views.
        /// </summary>
        private void UpdateObjs_TextWnd()
        {
            int objCount = m_textsInfo.Count;
            for (int i = 0; i < objCount; ++i)
            {
                UpdateVisibleState(m_textsInfo[i].obj, m_textsInfo[i].invisiStorage);
                ReloadText(m_textsInfo[i]);
            }
        }

        private void UpdateObjs_LtView()
        {
            int objCount = m_ltviewsInfo.Count;
            for (int i = 0; i < objCount; ++i)
            {
                UpdateVisibleState(m_ltviewsInfo[i].obj, m_ltviewsInfo[i].invisiStorage);
                if (m_ltviewsInfo[i].obj.Visible)
                {
                    ReloadLtview(m_ltviewsInfo[i]);
                }
            }
        }

        /// <summary>
        /// List views are not refreshed here; they change only through UpdateObjs.
        /// </summary>
        private void m_tmr_1000ms_Tick(object sender, EventArgs e)
        {
            UpdateObjs_SimuView();
            UpdateObjs_TextWnd();
        }

        /// <summary>
        /// Parses the page file as XML and lets SimuView, TextWnd and LtView each fill their list
        /// from the root. It then hooks file selection on each list view and appends all controls
        /// to m_objs. Any exception is swallowed, so a failure keeps whatever was gathered before
        /// it and the page itself stays loaded.
        /// </summary>
        private void GetExtComponentInfo(string szFilename)
        {
            try
            {
                StreamReader reader = MMICommon.Utility.StreamReader(szFilename, "<FILE_KEY>");
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);
                XmlNode root = doc.DocumentElement;
                SimuView.GetInfos(root, m_simusInfo);
                TextWnd.GetInfos(root, m_textsInfo);
                LtView.GetInfos(root, m_ltviewsInfo);
                // Every list view description must hold an OBFileList, because it is cast without
                // a check.
                for (int i = 0; i < m_ltviewsInfo.Count; i++)
                {
                    ((OBFileList)m_ltviewsInfo[i].obj).OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OBFileList_OnFileSelected);
                }
                CollectAllObject();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The sender argument is not used; the focused list view is treated as the source. Its
        /// selected file name is written to that view's selStorage, and its configured actions are
        /// raised as a browser action.
        /// </summary>
        void OBFileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            OBFileList obfsender = new OBFileList();
            for (int i = 0; i < m_ltviewsInfo.Count; i++)
            {
                obfsender = (OBFileList)m_ltviewsInfo[i].obj;
                if (obfsender.Focused)
                {                
                    string szFileName = obfsender.GetFileName(obfsender.FileIndex);
                    ComApi.PutStringToStorage(m_ltviewsInfo[i].selStorage, szFileName);
                    RaiseBrowserAction(this, new OpenCNC.Forms.ActionEventArgs(m_ltviewsInfo[i].szSelActions));
                }
            }
        }

        /// <summary>
        /// Appends to m_objs without clearing it, in the order simulation views, text windows, list
        /// views.
        /// </summary>
        private void CollectAllObject()
        {
            for (int i = 0; i < m_simusInfo.Count; ++i)
            {
                m_objs.Add(m_simusInfo[i].obj);
            }
            for (int i = 0; i < m_textsInfo.Count; ++i)
            {
                m_objs.Add(m_textsInfo[i].obj);
            }
            for (int i = 0; i < m_ltviewsInfo.Count; ++i)
            {
                m_objs.Add(m_ltviewsInfo[i].obj);
            }
        }

        private void AddExtComponentsToControls()
        {
            for (int i = 0; i < m_objs.Count; ++i)
            {
                this.Controls.Add(m_objs[i]);
            }
        }

        /// <summary>
        /// Reloads the simulation when the file name or its write time differs from what the view
        /// last played. A storage value without a backslash is taken as a name in the NC folder;
        /// for example, "P1.nc" becomes Paths.CncDir.NC + "\P1.nc". Returns false when the storage
        /// read fails or the file is missing.
        /// </summary>
        private bool ReloadSimu(SimuView.Info info)
        {
            OCSimuView simu = (OCSimuView)info.obj;

            bool bPartOfNameIsDiff = false;
            bool bFileModifyTimeIsDiff = false;

            ComApi.StorageString storageVal = ComApi.GetStringFromStorage(info.fileStorage);
            if (storageVal.hr < 0)
            {
                return false;
            }

            string szFile;
            if (storageVal.szVal.IndexOf("\\") < 0)
            {
                szFile = Paths.CncDir.NC + "\\" + storageVal.szVal;
            }
            else
            {
                szFile = storageVal.szVal;
            }

            if (!System.IO.File.Exists(szFile))
            {
                return false;
            }

            string szName = MMICommon.Tools.Disk.File.NameAndExt(szFile);
            if (!MMICommon.Tools.Str.Equ(szName, simu.MainProgram, true))
            {
                bPartOfNameIsDiff = true;
            }

            // The write time is read for the file named by the storage. It
            // is compared with the time recorded at the last reload.
            if (MMICommon.Tools.NcFile.LastWriteTime(szFile) != info.currentFileModifyTime)
            {
                bFileModifyTimeIsDiff = true;
            }

            // A reload aborts the running simulation before playing the new file with the stored
            // margin. It records the write time, so the next tick does not reload the same file
            // again.
            if (bPartOfNameIsDiff || bFileModifyTimeIsDiff)
            {
                simu.MainProgram = szName;
                simu.GroupID = 1;
                info.currentFileModifyTime = MMICommon.Tools.NcFile.LastWriteTime(szFile);
                simu.Abort();
                simu.Play(info.margin);
                return true;
            }

            return false;            
        }

        /// <summary>
        /// Resolves the file as ReloadSimu does, then reloads the text window when the resolved
        /// path differs from the loaded one or the loaded file's write time changed. Each call
        /// overwrites the shared error flag, so with several text windows the last one checked
        /// decides what On_Show reports.
        /// </summary>
        private bool ReloadText(TextWnd.Info info)
        {
            OCText otext = (OCText)info.obj;

            bool bPartOfNameIsDiff = false;
            bool bFileModifyTimeIsDiff = false;

            ComApi.StorageString storageVal = ComApi.GetStringFromStorage(info.fileStorage);
            if (storageVal.hr < 0)
            {
                return false;
            }

            string szFile;
            if (storageVal.szVal.IndexOf("\\") < 0)
            {
                szFile = Paths.CncDir.NC + "\\" + storageVal.szVal;
            }
            else
            {
                szFile = storageVal.szVal;
            }

            if(!System.IO.File.Exists(szFile))
            {
                m_bHasErr_TextFile = true;
                m_szHintFileErr = ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;                
            }
            else
            {
                m_bHasErr_TextFile = false;
                m_szHintFileErr = "";
            }

            if (!MMICommon.Tools.Str.Equ(szFile, otext.FileName, true))
            {
                bPartOfNameIsDiff = true;
            }

            if (MMICommon.Tools.NcFile.LastWriteTime(otext.FileName) != info.currentFileModifyTime)
            {
                bFileModifyTimeIsDiff = true;
            }

            bool bLoadSucess = false;
            if (bPartOfNameIsDiff || bFileModifyTimeIsDiff)
            {
                try
                {                    
                    // nAxesGp picks the part of the file to show: group 1 gets the range from
                    // "BOF" to "$2", group 2 from "$2" to "EOF", and any other value gets the
                    // whole file.
                    switch (info.nAxesGp)
                    {
                        case 1:
                            otext.LoadFile(szFile, "BOF", "$2");
                            break;
                        case 2:
                            otext.LoadFile(szFile, "$2", "EOF");
                            break;
                        default:
                            otext.LoadFile(szFile);
                            break;
                    }
                    
                    info.currentFileModifyTime = MMICommon.Tools.NcFile.LastWriteTime(otext.FileName);
                    bLoadSucess = true;
                }
                catch
                {
                    // A load failure is reported with the binary-file message and leaves the
                    // recorded write time unchanged, so the load is tried again on the next
                    // refresh.
                    m_bHasErr_TextFile = true;
                    m_szHintFileErr = ResMap.Lookup("MMI::AssignMain::IsBinaryFile");
                    bLoadSucess = false;
                }
            }
            else
            {
                // Nothing changed, so no load is attempted and false is returned.
                return false;
            }

            return bLoadSucess;
        }

        private void ReloadLtview(LtView.Info info)
        {
            OBFileList ltview = (OBFileList)info.obj;
            ltview.RefreshFileList();
        }

        /// <summary>
        /// Each angle is applied on its own when its storage read succeeds; a failed read leaves
        /// that angle as it was.
        /// </summary>
        private void UpdateAngle(Control obj, ComApi.Storage horzontalAngle, ComApi.Storage verticalAngle)
        {
            ComApi.StorageVal storageVal = ComApi.GetValFromStorage(horzontalAngle);
            if (storageVal.hr >= 0)
            {
                ((OCSimuView)obj).HorzontalAngle = storageVal.nVal;
            }

            storageVal = ComApi.GetValFromStorage(verticalAngle);
            if (storageVal.hr >= 0)
            {
                ((OCSimuView)obj).VerticalAngle = storageVal.nVal;
            }
        }

        /// <summary>
        /// Only values 0 to 4 are accepted, and a value equal to the current mode is ignored, so
        /// the margin is not reset on every tick. Mode 3 turns off auto margin and uses the stored
        /// margin, while every other mode turns auto margin back on. Example: a stored value of 3
        /// on a view in mode 1 switches it to mode 3 with the fixed margin.
        /// </summary>
        private void UpdateMode(Control obj, ComApi.Storage modeStorage, OCSimuView.TObjectMargin margin)
        {
            ComApi.StorageVal storageVal = ComApi.GetValFromStorage(modeStorage);
            if (storageVal.hr < 0)
            {
                return;
            }

            int simuMode = storageVal.nVal;
            if ((int)((OCSimuView)obj).OpMode == simuMode)
            {
                return;
            }

            if (simuMode < 0 || simuMode > 4)
            {
                return;
            }

            ((OCSimuView)obj).OpMode = (OCSimuView.EOpMode)simuMode;

            if (simuMode == 3)
            {
                ((OCSimuView)obj).AutoMargin = false;
                ((OCSimuView)obj).ObjectMargin = margin;
            }
            else
            {
                ((OCSimuView)obj).AutoMargin = true;
            }
        }

        /// <summary>
        /// Only R-register storage controls visibility; other storage types leave the control as it
        /// is. The bit at invisibleStorage.bit is tested: with bit 2, a register value of 5 (binary
        /// 101) shows the control and 3 (binary 011) hides it.
        /// </summary>
        private void UpdateVisibleState(Control obj, ComApi.Storage invisibleStorage)
        {
            if (invisibleStorage.type != "R")
            {
                return;
            }

            int regValue = PLC.RRegister[invisibleStorage.index];
            if ((regValue & (1 << invisibleStorage.bit)) == 0)
            {
                obj.Visible = false;
            }
            else
            {
                obj.Visible = true;
            }
        }
    }
} //Calleno.MMICommon
