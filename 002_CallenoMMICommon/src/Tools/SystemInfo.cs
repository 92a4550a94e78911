/*
 * Holds the controller's identity strings in static fields, which the static constructor fills
 * once from OptionProtect, Machine, ResMap, Ver, Hardware and Platform before any member is first
 * used. Each value keeps "N/A" unless its source provides something. CreateConfigTxtFile writes
 * the values as bilingual labelled lines into SystemInformation.txt in a given folder and returns
 * the file path.
 */
using System;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;
using Calleno.MMICommon;

namespace Calleno.MMICommon.Tools
{
    public class SystemInfo
    {
        const int OPTION_Number = 76;
        #region Field Value
        private static string m_szSerialNo = "N/A";
        private static string m_szMachineModel = "N/A";
        private static string m_szMachineType = "N/A";
        private static string m_szCncVersion = "N/A";
        private static string m_szPrdVersion = "N/A";
        private static string m_szCpuBoard = "N/A";
        private static string m_szImageVersion = "N/A";
        /// <summary>
        /// Starts empty rather than "N/A" because the static constructor appends option numbers to
        /// it.
        /// </summary>
        private static string m_szCncOption = "";
        private static string m_szUserTimeLimit = "N/A";
        private static string m_szMakerID = "N/A";
        public static string SerialNo { get { return SystemInfo.m_szSerialNo; } }
        public static string MachineModel { get { return SystemInfo.m_szMachineModel; } }
        public static string MachineType { get { return SystemInfo.m_szMachineType; } }
        public static string CncVersion { get { return SystemInfo.m_szCncVersion; } }
        public static string PrdVersion { get { return SystemInfo.m_szPrdVersion; } }
        public static string CpuBoard { get { return SystemInfo.m_szCpuBoard; } }
        public static string ImageVersion { get { return SystemInfo.m_szImageVersion; } }
        public static string CncOption { get { return SystemInfo.m_szCncOption; } }
        public static string UserTimeLimit { get { return SystemInfo.m_szUserTimeLimit; } }
        public static string MakerID { get { return SystemInfo.m_szMakerID; } }
        const string m_szConfigTxtFile = "SystemInformation.txt";
        #endregion
        #region Public Function
        public static string CreateConfigTxtFile(string szDstFolder)
        {
            string szFilePathName = szDstFolder + "\\" + SystemInfo.m_szConfigTxtFile;
            // Removing any earlier file first is required because FileMode.CreateNew throws if the
            // file already exists.
            Disk.File.CheckAndRemove(szFilePathName);
            try
            {
                MemoryStream sm = new MemoryStream();
                using (StreamWriter strmW = new StreamWriter(sm))
                {
                    strmW.WriteLine("Cnc资讯(Cnc Info.)");
                    strmW.WriteLine("\t控制器序号(Serial No.):\t\t" + SystemInfo.m_szSerialNo);
                    strmW.WriteLine("\t机型代码(Machine Model):\t" + SystemInfo.m_szMachineModel);
                    strmW.WriteLine("\t机床属性(Machine Type):\t\t" + SystemInfo.m_szMachineType);
                    strmW.WriteLine("\t软件版本(CNC Version):\t\t" + SystemInfo.m_szCncVersion);
                    strmW.WriteLine("\t主机板型号(CPU Board):\t\t" + SystemInfo.m_szCpuBoard);
                    strmW.WriteLine("\t印象档版本(Image Version):\t" + SystemInfo.m_szImageVersion);
                    strmW.WriteLine("\t软件功能选项(CNC Option):\t" + SystemInfo.m_szCncOption);
                    strmW.WriteLine("\t使用期限(Use Until):\t\t" + SystemInfo.m_szUserTimeLimit);
                    strmW.WriteLine("\t机械厂代码(Maker ID):\t\t" + SystemInfo.m_szMakerID);
                    // Flush moves the writer's buffered text into the MemoryStream; without it,
                    // WriteTo could copy an empty or partial stream to the file.
                    strmW.Flush();

                    FileStream strmF = File.Open(szFilePathName, FileMode.CreateNew);
                    sm.WriteTo(strmF);
                    strmF.Close();
                    strmW.Close(); sm.Close();
                }
            }
            catch { return ""; }
            return szFilePathName;
        }
        #endregion
        static SystemInfo()
        {
            SystemInfo.m_szSerialNo = OptionProtect.SerialNo;
            SystemInfo.m_szMachineModel = Machine.CncModel;
            SystemInfo.m_szMachineType = OptionProtect.Machine;
            SystemInfo.m_szPrdVersion = ResMap.Lookup("ProductVerValue");
            SystemInfo.m_szCncVersion = Ver.Kernel();
            // An empty board name leaves CpuBoard at "N/A".
            if (Hardware.MainBoardPlatformName.Length > 0) SystemInfo.m_szCpuBoard = Hardware.MainBoardPlatformName;

            // Lists each enabled option among indexes 0..75 as its number followed by a space, so
            // options 3 and 10 give "3 10 ". No enabled option turns the empty string into "N/A".
            for (int i = 0; i < OPTION_Number; i++)
                if (OptionProtect.isOptionEnabled(i) > 0)
                    SystemInfo.m_szCncOption += i.ToString() + " ";
            if (SystemInfo.m_szCncOption.Length == 0) SystemInfo.m_szCncOption = "N/A";
            // A Status of 0 means no time limit. Otherwise the remaining time is shown as its
            // number.
            if (OptionProtect.Status == 0) SystemInfo.m_szUserTimeLimit = "No Limit";
            else SystemInfo.m_szUserTimeLimit = OptionProtect.TimeRemain.ToString();
            // MakerID is set only when PassSeed is exactly 9 characters long, and then takes its
            // first four characters. Any other length leaves "N/A".
            if (OptionProtect.PassSeed.Length == 9)     //預設17bytes 但最後8bytes用來填入用戶密碼
                SystemInfo.m_szMakerID = OptionProtect.PassSeed.Substring(0, 4);
            SystemInfo.m_szImageVersion = Platform.NKVer.Text;
        }
    }
}
