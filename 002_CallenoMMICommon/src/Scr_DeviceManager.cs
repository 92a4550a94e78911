/*
 * Lets the operator browse the connected devices (stations) page by page and flash a driver
 * package onto the selected one. The browser page loaded in On_Init shows up to four station
 * buttons per page, and moving focus between them recomputes the selected station and refreshes
 * its type and module details. Installing unpacks a chosen zip into the install directory and
 * reads its configuration XML. It keeps only the modules whose unit keys match a module on the
 * selected station, then asks for confirmation. Burning always runs in order: open boot mode,
 * burn, then close boot mode.
 */
using SYMERIX.OpenInstaller.Utility;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Scr_DeviceManager : ScreenBase
    {
        #region private member
        /// <summary>
        /// Numeric values match what CallenoDevice.GetType returns: 0 means single axis, and
        /// ShowDevType treats any other value as multi axis.
        /// </summary>
        private enum DevType
        {
            singleAxis = 0,
            multiAxis,
        }

        /// <summary>
        /// Groups the units of one package module, whose module and unit numbers on the device are
        /// filled in by MatchesCNCModule.
        /// </summary>
        private struct TModuleBurnin
        {
            public List<TUnitBurnin> units;
        }

        #endregion

        /// <summary>
        /// Number of station buttons on one browser page, btn_Device1 to btn_Device4; paging and
        /// index arithmetic both depend on it.
        /// </summary>
        private const int MAX_STATION_PERPAGE = 4;
        private OCBrowser m_ocb;
        /// <summary>
        /// Packages are unpacked here, and unit file paths from the configuration XML are built
        /// relative to it.
        /// </summary>
        private string DIR_INSTALL = "\\DiskC\\DrvMang\\";
        /// <summary>
        /// Stays -1 until the first focus change runs UpdateSelStationID, so the install path
        /// relies on a station button having been focused first.
        /// </summary>
        private int m_nSelStaionID = -1;
        private int m_nPageNo = 0;

        #region public method
        public Scr_DeviceManager()
        {
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            // The browser is created and wired only once; later calls reuse the loaded page.
            if (!isLoaded)
            {
                //Create Panel
                m_ocb = new OCBrowser();
                AddBrowserControlIntoScreen(m_ocb);
                //Handling Anchor

                m_ocb.HStretch = ReLayout.HStretch;
                m_ocb.VStretch = ReLayout.VStretch;

                m_ocb.Location = new System.Drawing.Point(0, 0);
                // Starts at full screen size, and the stretch settings let it follow later
                // resizes.
                m_ocb.Size = new System.Drawing.Size(this.Width, this.Height);
                m_ocb.LoadPage(Paths.Res.RePath(@"\Common\AppData\DeviceManager.xml"), true);
                m_ocb.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocb_OnFocusChanged);
            }
        }

        public override void SetChildFocus()
        {
            m_ocb.Focus();
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Next://Page Down
                    // Integer division gives the last page index, e.g. 9 stations give (9-1)/4 =
                    // 2, so pages 0 to 2; with 0 stations the result is 0 and paging stays on page
                    // 0.
                    if (m_nPageNo + 1 <= (CallenoDevice.Count - 1) / MAX_STATION_PERPAGE)
                    {
                        m_nPageNo += 1;
                        ShowStationItems();
                        // Refreshes the details pane because the same focused button now maps to a
                        // different station.
                        ShowStationInformation();
                    }
                    break;

                case Keys.Prior://Page Up
                    if (m_nPageNo - 1 >= 0)
                    {
                        m_nPageNo -= 1;
                        ShowStationItems();
                        ShowStationInformation();
                    }
                    break;
            }
        }
        #endregion
        #region private method

        private void InitFenuActionDic()
        {
            // Binds the function-key action names used by the screen to their handlers.
            AddAction("ShowDeviceManager", new DoActionHandler(ShowDeviceManager));
            AddAction("SelectDeviceInstallPackage", new DoActionHandler(SelectDeviceInstallPackage));
        }

        private void ShowDeviceManager(object sender, EventArgs e)
        {
            // Without the device layer ready there is no station list to show, so the key bar
            // steps back one level instead of opening the screen.
            if (!CallenoDevice.isReady)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::SynDriverNotReady"), "");
                CustomApi.Fbr_FunctionKey.LinkTo("..");
                return;
            }
            RaiseSwitchScreen();
            ShowStationItems();
        }

        private void SelectDeviceInstallPackage(object sender, EventArgs e)
        {
            // Burning is refused unless the machine is in the not-ready state.
            if (!Machine.Status.isNotReady)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::mustBeNotReady"), "");
                return;
            }

            //取得使用者選取的介面卡檔案路徑
            DialogResult result = FileDialogBox.ShowInstall(
                ResMap.Lookup("MMI::Install::MsgTitle"),
                MMIApi.GetParamExternalDevice(),
                "CallenoDriver_*.zip");

            if (result != DialogResult.OK)
            {
                // User canceled
                return;
            }

            // Load pkg meta
            FileDialogBox.SelectPkg = new MMICommon.Install_Backup.Package(
                Path.Combine(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName));

            // Rejects any package whose system name lacks the driver prefix, even though the file
            // filter already asked for that pattern.
            if (!FileDialogBox.SelectPkg.SysName.StartsWith("CallenoDriver_"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::NOTDriverPackage"), "");
                return;
            }

            string szFullFilename = Path.Combine(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
            Uncompress(szFullFilename, DIR_INSTALL);
            List<TModuleBurnin> burnin_modules = GetBurninModules();

            // An empty list means no module in the package matched any module on the selected
            // station, so nothing is flashed.
            if (burnin_modules.Count <= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::NoModMatchInstall"), "");
                return;
            }

            string szMessage = "";
            for (int i = 0; i < burnin_modules.Count; i++)
            {
                string szModName = "Browser::DeviceManager::ModType0X";
                // Every unit in a matched module carries the same module number and module
                // version, so the first unit stands for the whole module.
                ushort nModType = CallenoDevice.GetModuleInfo(m_nSelStaionID, burnin_modules[i].units[0].nModuleNo).nType;

                // The hex form completes a resource key, e.g. type 3 gives
                // "Browser::DeviceManager::ModType0X0003".
                szModName = ResMap.Lookup(szModName + nModType.ToString("X4"));
                string szTargetVer = Ver_IntToString(burnin_modules[i].units[0].nModuleVer);

                szMessage += szModName + " v." + szTargetVer + "\n";
            }

            szMessage = ResMap.Lookup("MMI::Setup::Software::InstallItems") + "\n\n" + szMessage + "\n" + ResMap.Lookup("MMI::Setup::Software::HintAndConfirmInstall");
            if (DialogResult.Cancel ==
                ShowMessageBox.Show(szMessage, "", Frm_MMIMessageBox.InputButton.OKCancel))
            {
                return;
            }
            // If boot mode cannot be opened the method returns without burning or closing boot
            // mode.
            if (!OpenBootMode(m_nSelStaionID))
            {
                return;
            }

            FileBurnin(m_nSelStaionID, burnin_modules);
            // Boot mode is closed whether or not FileBurnin reported success.
            CloseBootMode(m_nSelStaionID);
        }

        private void UpdateSelStationID()
        {
            // Takes the number after the "btn_Device" prefix, e.g. "btn_Device3" gives 3.
            int nFocusIdx = Utility.IntParse(m_ocb.FocusName.Substring("btn_Device".Length));

            // Buttons are numbered from 1 while station indexes start at 0; focused button 3 on
            // page 1 gives 3 + 4 - 1 = 6, the same index ShowStationItems used for that button.
            int nStationID = nFocusIdx + m_nPageNo * MAX_STATION_PERPAGE - 1;
            m_nSelStaionID = CallenoDevice.GetID(nStationID);
        }


        void m_ocb_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            ShowStationInformation();
        }

        #region Install Packages
        private void FileBurnin(int nStationID, List<TModuleBurnin> modlues)
        {
            // All units from all matched modules go to the device in a single burn request.
            List<TUnitBurnin> units_all = new List<TUnitBurnin>();

            for (int i = 0; i < modlues.Count; i++)
            {
                units_all.AddRange(modlues[i].units);
            }
            // A rejected request and a failure reported later while polling progress both show the
            // same failure message.
            if (!CallenoDevice.ModuleBurnin(nStationID, units_all))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::TheFollowingBurninFail"), "");
                return;
            }
            if (!UpdateBurninProgress(m_nSelStaionID))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::TheFollowingBurninFail"), "");
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::BurninSuccess"), "");
        }

        private List<TModuleBurnin> GetBurninModules()
        {
            List<TModuleBurnin> burnin_modules = new List<TModuleBurnin>();

            XmlDocument doc = new XmlDocument();
            // The archive must contain this configuration file at its root; XmlDocument.Load
            // throws if it is absent.
            doc.Load(DIR_INSTALL + "\\OpenInstallerConfigurationFile.xml");

            XmlNodeList xnl_Modules = doc.SelectNodes("OpenInstaller/Module");

            //跑動所有模組
            for (int i = 0; i < xnl_Modules.Count; i++)
            {
                List<TUnitBurnin> allUnit = new List<TUnitBurnin>();
                TModuleBurnin module = new TModuleBurnin();
                List<string> allKey = new List<string>();
                XmlNodeList xnl_Units = xnl_Modules[i].SelectNodes("Unit");

                //跑動模組中的所有Unit
                for (int j = 0; j < xnl_Units.Count; j++)
                {
                    TUnitBurnin unit_package = new TUnitBurnin();

                    // The module's version is copied into every unit so later steps can read it
                    // from any unit; a version that is not of the form x.y.z becomes -1.
                    unit_package.nModuleVer = (short)Ver_StringToInt(
                        xnl_Modules[i].Attributes["version"].Value);
                    unit_package.nUnitVer = (short)Ver_StringToInt(
                        xnl_Units[j].Attributes["version"].Value);
                    unit_package.lpszFullFilename =
                        DIR_INSTALL + "\\" + xnl_Units[j].Attributes["filename"].Value;

                    allUnit.Add(unit_package);
                    // Keys are kept in the same order as allUnit, so index j refers to the same
                    // unit in both lists.
                    allKey.Add(xnl_Units[j].Attributes["key"].Value);
                }

                // Modules that match no module on the station are dropped silently.
                if (!MatchesCNCModule(allKey, allUnit))
                    continue;

                module.units = allUnit;
                burnin_modules.Add(module);
            }
            return burnin_modules;
        }

        private bool MatchesCNCModule(List<string> keys_package, List<TUnitBurnin> units)
        {
            //Try to matches all cnc modules
            int nModNum_CNC = CallenoDevice.GetInfo(m_nSelStaionID).nModNum;
            // Each module on the station is tried in order, and the first one whose unit keys
            // match wins.
            for (int i = 0; i < nModNum_CNC; i++)
            {
                int nUnitNum_CNC =
                    CallenoDevice.GetModuleInfo(m_nSelStaionID, i).nUnitNum;

                List<TModuleUnit> units_cnc = new List<TModuleUnit>();

                for (int j = 0; j < nUnitNum_CNC; j++)
                {
                    units_cnc.Add(
                        CallenoDevice.GetUnitInfo(m_nSelStaionID, i, j));
                }

                List<int> units_No = new List<int>();

                if (isModuleEqu(units_cnc, keys_package, ref units_No))
                {
                    for (int j = 0; j < units.Count; j++)
                    {
                        // units_No[j] is the device unit index found for package key j; the
                        // elements are updated in place, so the numbers reach the list that
                        // GetBurninModules stores.
                        units[j].nUnitNo = units_No[j];
                        units[j].nModuleNo = i;
                    }
                    return true;
                }
            }
            return false;
        }

        private bool isModuleEqu(
            List<TModuleUnit> units_cnc,
            List<string> keys_package,
            ref List<int> units_No)
        {
            // A module matches only if it has exactly as many units as the package module and
            // every package key occurs among its unit keys.
            if (units_cnc.Count != keys_package.Count)
                return false;

            for (int i = 0; i < keys_package.Count; i++)
            {
                bool isExisted = false;
                string package_key = keys_package[i];
                for (int j = 0; j < units_cnc.Count; j++)
                {
                    string cnc_key = units_cnc[j].lpszKey;

                    if (Str.Equ(cnc_key, package_key))
                    {
                        isExisted = true;
                        // Records the device unit index for this package key, in package key
                        // order.
                        units_No.Add(j);
                        break;
                    }
                }
                if (!isExisted)
                    return false;
            }
            return true;
        }

        private int Ver_StringToInt(string szValue)
        {
            string[] szVal = szValue.Split(new char[] { '.' });
            if (szVal.Length != 3)
                return -1;

            // Packs the version as 4 bits major, 4 bits minor and 8 bits revision, e.g. "1.2.3"
            // gives 0x1000 | 0x200 | 3 = 0x1203.
            int nMajor = Utility.FastIntParse(szVal[0]) << 12;
            int nMinor = Utility.FastIntParse(szVal[1]) << 8;
            int nRevision = Utility.FastIntParse(szVal[2]);

            return nMajor | nMinor | nRevision;
        }

        private string Ver_IntToString(int nValue)
        {
            // Reverses Ver_StringToInt, e.g. 0x1203 gives "1.2.3".
            int nMajor = (nValue & 0xF000) >> 12;
            int nMinor = (nValue & 0x0F00) >> 8;
            int nRevision = nValue & 0x00FF;
            return nMajor + "." + nMinor + "." + nRevision;
        }
        #endregion

        #region Browser


        private void ShowStationInformation()
        {
            // The selection has to be recomputed first, because both display calls read the
            // station it produces.
            UpdateSelStationID();
            ShowDevType(m_nSelStaionID);
            ShowModualeInfo(m_nSelStaionID);
        }

        private void ShowStationItems()
        {
            for (int i = 0; i < MAX_STATION_PERPAGE; i++)
            {
                //index of StationID
                int nBtnStation = m_nPageNo * MAX_STATION_PERPAGE + i;
                // Button i on the current page shows station index page * 4 + i; an ID of 0 or
                // less means no station exists there, so that button is hidden.
                int nStationID = CallenoDevice.GetID(nBtnStation);

                bool isExisted = nStationID > 0;

                if (isExisted)
                {
                    m_ocb.ComponentProperty["btn_Device" + (i + 1).ToString() + ".Caption"]
                        = ResMap.Lookup("Browser::DeviceManager::Station") + nStationID.ToString();

                    m_ocb.ComponentProperty["btn_Device" + (i + 1).ToString() + ".Visible"]
                        = "True";
                }
                else
                {
                    m_ocb.ComponentProperty["btn_Device" + (i + 1).ToString() + ".Visible"]
                        = "False";
                }
            }
        }

        private void ShowDevType(int nStationID)
        {
            // Only type 0 is shown as single axis; any other type value is shown as multi axis.
            if (CallenoDevice.GetType(nStationID) == (int)DevType.singleAxis)
            {
                m_ocb.ComponentProperty["lbl_DeviceType.Caption"] =
                    "STR::Browser::DeviceManager::singleAxis";
                return;
            }
            m_ocb.ComponentProperty["lbl_DeviceType.Caption"] =
                "STR::Browser::DeviceManager::multiAxis";
        }

        private void ShowModualeInfo(int nStationID)
        {
            int nModNumber = CallenoDevice.GetInfo(nStationID).nModNum;
            for (int nMod = 0; nMod < nModNumber; nMod++)
            {
                TDevModule t = CallenoDevice.GetModuleInfo(nStationID, nMod);

                String szModName = "Unknown";
                // Type values 0 to 5 get a resource caption; any other type is shown as "Unknown".
                if (t.nType < 6)
                {
                    szModName = "STR::Browser::DeviceManager::ModType0X" + t.nType.ToString("X4");
                }
                String szModVer = Ver_IntToString(t.nVer);
                String szModSN = t.szSN;

                // The labels for a module are chosen by slot type, e.g. slot type 2 fills
                // "lbl_0X0002_ModName" and its FirmVer and ModSN siblings.
                String szLbl = "lbl_0X" + t.nSlotType.ToString("X4");
                m_ocb.ComponentProperty[szLbl + "_ModName.Caption"] = szModName;
                m_ocb.ComponentProperty[szLbl + "_FirmVer.Caption"] = szModVer;
                m_ocb.ComponentProperty[szLbl + "_ModSN.Caption"] = szModSN;
            }
        }
        #endregion
        #region internal burning

        private void Uncompress(string szZipFilename, string szDesDir)
        {
            // Recreating the directory removes files from an earlier package before the new
            // archive is extracted.
            Disk.Dir.CheckAndReCreate(DIR_INSTALL);
            ZipFunc.Uncompress(szZipFilename, DIR_INSTALL);
        }

        private bool OpenBootMode(int nStationID)
        {
            bool isFailed = false;
            bool isFinished = false;

            // Polls every 500 ms until the device reports boot mode open; a reported failure stops
            // the wait and returns false.
            while (!isFinished)
            {
                isFinished = CallenoDevice.OpenBootMode(nStationID, ref isFailed);
                System.Threading.Thread.Sleep(500);

                if (isFailed)
                {
                    return false;
                }
            }
            return true;
        }

        private void CloseBootMode(int nStationID)
        {
            bool isFailed = false;
            bool isFinished = false;

            // Waits in 500 ms steps and returns only once the device reports the close as
            // finished.
            while (!isFinished)
            {
                System.Threading.Thread.Sleep(500);
                isFinished = CallenoDevice.CloseBootMode(nStationID, ref isFailed);
            }
        }

        private bool UpdateBurninProgress(int nStationID)
        {
            bool isFailed = false;
            bool isFinished = false;

            // A progress box without a control box, so the operator cannot close it during the
            // burn.
            Frm_ProgressBox progressBox = new Frm_ProgressBox();
            progressBox.ControlBox = false;
            progressBox.Update("", 0);

            while (!isFinished)
            {
                System.Threading.Thread.Sleep(500);
                // One call returns the percent done and sets the failure and finished flags that
                // control the loop.
                int p = CallenoDevice.GetBurninProgress(nStationID, ref isFailed, ref isFinished);
                if (isFailed)
                {
                    // The progress box is disposed on the failure path as well as on success.
                    progressBox.Dispose();
                    return false;
                }

                progressBox.Update("", p);
            }

            progressBox.Dispose();
            progressBox = null;
            return true;
        }



        #endregion
        #endregion
    }
}
