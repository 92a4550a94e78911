/*
 * Runs the MMI start-up as separate public phases, MMI_Phase1 to MMI_Phase4, plus WriteRegInfo.
 * Phase 1 loads resources and configuration, derives screen and font stretch factors, links and
 * loads fonts, and prepares the NC folder, FTP and touch. It also clears leftover archives and
 * creates m_CanCycle, which FenuList.LoadCycleMenu uses later. Phase 2 runs the anti-virus check
 * and calls StatusDaylightSaving(false), phase 3 starts the IO scan, and phase 4 enables CNC
 * events and moves a package from the backup temp folder up one level.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon.PlatformEnum;
using OpenNETCF.Win32;
using File = Calleno.MMICommon.Tools.Disk.File;

namespace Calleno.MMICommon
{
    public class Init
    {
        #region MMI_Phase1

        //Backup standard resource (fr data base)
        //** 要先備份才能進行 CE2CE搬移
        public static void DelStdFilesInOCRes()
        {
            // Deletion runs only when one of three marker images exists in the maker Common\Image
            // folder.
            if (NeedToBackupStdFile())
            {
                Install_Backup.SB.WriteMsg("MMI: DelStdFilesInOCRes");
                // Removes, level by level under the maker root, files that also exist under a
                // standard resource root.
                DelStdFile(Paths.Res.Maker.Root);
            }
        }

        public static void CreateOCResStructure()
        {
            string szOCR = Paths.Res.Maker.Common;
            Dir.CheckAndCreate(szOCR);
            Dir.CheckAndCreate(szOCR + "\\AppData");
            Dir.CheckAndCreate(szOCR + "\\CustomFenu");
            Dir.CheckAndCreate(szOCR + "\\CustomFenu\\ModifyFenu");
            Dir.CheckAndCreate(szOCR + "\\CustomFenu\\AttachFenu");
            Dir.CheckAndCreate(szOCR + "\\Schema");
            Dir.CheckAndCreate(szOCR + "\\CanCycle");
            Dir.CheckAndCreate(szOCR + "\\Image");
        }

        public static void MMI_Phase1()
        {
            CncEvent.Init();
            ResMap.Locale = MMICommon.Machine.Param.Language;
            // Resources are added from the last ListRes entry back to the first.
            for (int i = (Paths.Res.ListRes).Count - 1; i >= 0; i--)
                ResMap.AddRes(Paths.Res.ListRes[i]);
            Install_Backup.Upgrade.CheckFlagAndReboot();
            MMIConfig.Init();
            MMICommon.Machine.Limit.GetLimitValue();
            // FenuList.LoadCycleMenu calls Init.m_CanCycle, so this phase must run before any
            // cycle menu is loaded, or that call throws a NullReferenceException.
            Init.m_CanCycle = new CanCycleUtil();
            MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");
            ResolutionConfig();
            LoadCEResource();
            CheckAndBuildNcFiles();
            ProtectedKavoVirus();
            SIPKeyBoard.Initial();
            CE.RegKey.Initial();
            CE.FTP.ConfigServer(Paths.CncDir.NC);
            Install_Backup.Upgrade.SB();
            // Leftover package and SB archives and the Fonts_del folder are removed from \DiskC on
            // every start.
            File.DeletePattern(@"\DiskC", "package_*.zip");
            File.DeletePattern(@"\DiskC", "*SB_*.zip");
            Dir.CheckAndRemove(@"\DiskC\Fonts_del");

            //Touch
            Touch.Initial();
            if (MMICommon.Machine.isSerialServo)
                MMICommon.Machine.SerialServo.Initialize();
        }
        public static CanCycleUtil m_CanCycle;

        #endregion

        #region MMI_Phase2

        //Disable USB-Auto-Run for CE Anti-Virus
        public static void MMI_Phase2()
        {
            CE.AntiVirusCheck();
            CE.RegKey.StatusDaylightSaving(false);
        }

        #endregion

        #region MMI_Phase3

        public static void MMI_Phase3()
        {
            Platform.IOScan.Init();
        }

        #endregion

        #region MMI_Phase4

        public static void MMI_Phase4()
        {
            CncEvent.Enable();
            BackupValidPackage();
        }

        #endregion

        #region AfterAllGuiExist
        public static void WriteRegInfo()
        {
            // If the CNC key is missing nothing is written; the ProductVerValue resource, when
            // found, takes precedence over Ver.Client().
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Calleno\OpenCNC\CNC", true);
            if (rk != null)
            {
                string ProductVersion = ResMap.Lookup("ProductVerValue");
                if (ProductVersion != null)
                    rk.SetValue(@"ProductVersion", ProductVersion);
                else
                    rk.SetValue(@"ProductVersion", Ver.Client());
                rk.Flush();
                rk.Close();
            }
        }
        #endregion

        #region Local Utilities

        private static bool NeedToBackupStdFile()
        {
            string szOCR = Paths.Res.Maker.Common;
            if (System.IO.File.Exists(szOCR + @"\Image\file.bbs")
                || System.IO.File.Exists(szOCR + @"\Image\anticlockwise.bmp")
                || System.IO.File.Exists(szOCR + @"\Image\anticlockwise.jpg")) return true;

            return false;
        }

        /// <summary>
        /// At each level only files inside subfolders are compared, not files directly in delDir;
        /// matches are removed before descending into that subfolder, and every level also removes
        /// Common\Image\antiClock.jpg.
        /// </summary>
        private static void DelStdFile(string delDir)
        {
            string[] szDirs;

            szDirs = Directory.GetDirectories(delDir);
            foreach (String dir in szDirs)
            {
                string[] szFiles;
                szFiles = Directory.GetFiles(dir);
                foreach (String file in szFiles)
                {
                    if (System.IO.File.Exists(getStdFilename(file)))
                        File.CheckAndRemove(file);
                }
                DelStdFile(dir);
            }
            string szBmp = ResMap.CommonDirectory + @"\Image\antiClock.jpg";
            File.CheckAndRemove(szBmp);
        }

        private static string getStdFilename(string filenameInOCRes)
        {
            // Strips the maker root and tries the rest under each standard root in order, e.g.
            // root \R and file \R\Common\Image\a.jpg try \Common\Image\a.jpg under each root; the
            // first existing file wins and an empty string means none was found.
            string szSubFilename = filenameInOCRes.Substring(Paths.Res.Maker.Root.Length);
            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                string szFilename = Paths.Res.Std.Roots[i]
                    + szSubFilename;
                if (System.IO.File.Exists(szFilename)) return szFilename;

                //2010's Fix to Jpgs
                if (szFilename.ToUpper().IndexOf(@"\COMMON\IMAGE\") > 0)
                    if (File.ExtEqu(szFilename, ".JPG"))
                    {
                        szFilename = szFilename.Substring(0, szFilename.Length - 4) + ".bmp";
                        if (System.IO.File.Exists(szFilename)) return szFilename;
                    }
            }
            return "";
        }

        private static void ResolutionConfig()
        {
            // Stretch factors are ratios to an 800x600 base and fonts take the smaller one, e.g.
            // 1280x800 gives 1.6 horizontal, 1.333 vertical and 1.333 for fonts.
            MMIConfig.LayoutHStretch = Machine.Param.ScrResolutionWidth / 800.0;
            MMIConfig.LayoutVStretch = Machine.Param.ScrResolutionHeight / 600.0;
            MMIConfig.FontStretch = Math.Min(((float)Machine.Param.ScrResolutionWidth / 800.0F), ((float)Machine.Param.ScrResolutionHeight / 600.0F));

            // On the 800x480 platform the real screen size replaces the parameter values.
            if (Platform.ScrResolution == ScrResolution.E800x480)
            {
                MMIConfig.LayoutHStretch = Platform.nScrWidth / 800.0;
                MMIConfig.LayoutVStretch = Platform.nScrHeight / 600.0;
                MMIConfig.FontStretch = Math.Min((float)(Platform.nScrWidth / 800.0F), ((float)Platform.nScrHeight / 600.0F));
            }

            CustomApi.PanelRectangle PanelRec = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), "Pan_BackBone");
            // The Pan_BackBone panel is measured against an 800x470 base and scaled by the layout
            // stretch; an 800x470 panel at layout 1.0 gives 1.0 in both directions.
            MMIConfig.ScreenHStretch = (PanelRec.Width / 800.0) * MMIConfig.LayoutHStretch;
            MMIConfig.ScreenVStretch = (PanelRec.Height / 470.0) * MMIConfig.LayoutVStretch; //2010is000631
            MMIConfig.ScreenStretch = Math.Min(MMIConfig.ScreenHStretch, MMIConfig.ScreenVStretch);
        }

        private static void LoadCEResource()
        {
            // FontLink is registered before the fonts in each subfolder of ExtFontFolder are
            // loaded.
            InitProgFontLink();
            foreach (string directory in Directory.GetDirectories(MMIConfig.ExtFontFolder))
                CEResAPI.LoadFontFiles(Path.Combine(MMIConfig.ExtFontFolder, directory));
        }

        private static void CheckAndBuildNcFiles()
        {
            try
            {
                // A failure only shows a message box, and start-up continues.
                Dir.CheckAndCreate(Paths.CncDir.NC);
            }
            catch (Exception exp)
            {
                Calleno.MMICommon.ShowMessageBox.Show(exp.Message, ResMap.Lookup("MMI::FileMgr::Title"));
            }
        }

        //上完系統參數後，預防 KAVO病毒 自動執行
        private static void ProtectedKavoVirus()
        {
            //下 "\DiskC\Autorun.inf"指令,會執行檔名為AUTORUN.INF的檔案
            if (Paths.CncDir.NC.Split(@"\".ToCharArray()).Length < 2)
                return;

            string szRoot = @"\" + Paths.CncDir.NC.Split(@"\".ToCharArray())[1];
            try
            {
                string szFileName = szRoot + @"\AutoRun.inf";
                File.CheckAndRemove(szFileName);
                // Each file is replaced by a folder of the same name, so no file with that name
                // can be created there; any error is ignored.
                Dir.CheckAndCreate(szFileName);
                szFileName = szRoot + @"\NTDELECT.COM";
                File.CheckAndRemove(szFileName);
                Dir.CheckAndCreate(szFileName);
            }
            catch { }

        }
        //接FontLink後,將PMingLiU做為FontLink的一環，使台...灣...話...捷...不...缺...角!

        private static void InitProgFontLink()
        {
            // Returns unchanged when SystemLink already has a value named after ProgFontType;
            // otherwise it adds one pointing at the mingliu font file, .ttc on ARM and .ac3
            // elsewhere.
            RegistryKey rkSystem = Registry.LocalMachine.OpenSubKey(@"\Software\Microsoft\FontLink\SystemLink", true);
            string szFontPMingLiU = MMIConfig.ProgFontType;
            foreach (String szValue in rkSystem.GetValueNames())
            {
                if (Str.Equ(szValue, szFontPMingLiU)) return;
            }

            string szFontData;
            if (Platform.isARM)
                szFontData = MMIConfig.SysFontPath + @"\mingliu.ttc,PMingLiU";
            else
                szFontData = MMIConfig.SysFontPath + @"\mingliu.ac3,PMingLiU";

            rkSystem.SetValue(szFontPMingLiU, szFontData);
            rkSystem.Flush();
            rkSystem.Close();
        }

        private static void WriteRegistryKey(string SubKey, string KeyName, string KeyValue)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(SubKey, true);
            rk.SetValue(KeyName, KeyValue);
            rk.Flush();
            rk.Close();
        }

        private static void BackupValidPackage()
        {
            // Only the first package_*.zip in temp is moved: the packages already in
            // SoftwareBackup are deleted, then temp\package_a.zip, for example, becomes
            // SoftwareBackup\package_a.zip.
            if (!Directory.Exists(@"\DiskC\SoftwareBackup\temp"))
                return;

            string[] szVerifyValidPackageResult =
                Directory.GetFiles(@"\DiskC\SoftwareBackup\temp\", "package_*.zip");

            if (szVerifyValidPackageResult.Length == 0) return;

            File.DeletePattern(@"\DiskC\SoftwareBackup", "package_*.zip");

            string szTempPackageName = szVerifyValidPackageResult[0];
            string szNewPackageName = szTempPackageName.Replace(@"temp\", "");
            File.CheckAndMove(szTempPackageName, szNewPackageName);
        }
        #endregion
    }
}
