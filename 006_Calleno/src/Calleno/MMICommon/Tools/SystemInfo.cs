/*
 * Collects controller identification once, in the static constructor, and exposes it through
 * read-only static properties, a fixed-order list and a text report. The sources are CNC registry
 * values, the platform image version and the HARDWARE registry key. The constructor first fills
 * every field with "N/A" (the option text with an empty string), so anything not found keeps a
 * placeholder. It then overwrites fields from their sources, reformats the kernel version, and
 * finally copies the values into SystemInfoList. CreateConfigTxtFile later reads the same fields
 * and writes them, with bilingual labels, to a new file in the folder it is given.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Tools 
{
    public class SystemInfo
    {
        #region private variables

        private static int m_nOptionNumber;

        /// <summary>
        /// These fields are private and only the static constructor assigns them, so each keeps the
        /// value set there for the life of the process.
        /// </summary>
        private static string m_szSerialNo;
        private static string m_szMachineModel;
        private static string m_szMachineType;
        private static string m_szCncVersion;
        private static string m_szPrdVersion;
        private static string m_szCpuBoard;
        private static string m_szImageVersion;
        private static string m_szCncOption;
        private static string m_szCNCAxis;
        private static string m_szMKMachineModel;
        private static string m_szMKSerialNo;
        private static string m_szMKDate;
        private static string m_szMKDeveloperSN;
        private static string m_szMKPhone;
        private static string m_szUserTimeLimit;
        private static string m_szMakerID;
        private static string m_szPLCVer; // For Display PLC Ver
        /// <summary>
        /// File name, without folder, of the report that CreateConfigTxtFile writes; set once in
        /// the static constructor.
        /// </summary>
        private static string m_szConfigTxtFile;
        #endregion

        public static string SerialNo
        {
            get { return m_szSerialNo; }
        }
        public static string MachineModel
        {
            get { return m_szMachineModel; }
        }
        public static string MachineType
        {
            get { return m_szMachineType; }
        }
        public static string CncVersion
        {
            get { return m_szCncVersion; }
        }
        public static string PrdVersion
        {
            get { return m_szPrdVersion; }
        }
        public static string CpuBoard
        {
            get { return m_szCpuBoard; }
        }
        public static string ImageVersion
        {
            get { return m_szImageVersion; }
        }
        public static string CncOption
        {
            get { return m_szCncOption; }
        }
        public static string UserTimeLimit
        {
            get { return m_szUserTimeLimit; }
        }
        public static string MakerID
        {
            get { return m_szMakerID; }
        }

        /// <summary>
        /// Filled once by SetupSysInfoList at the end of the static constructor. The property hands
        /// out this same list instance, so every caller sees the same ten values in the order
        /// SetupSysInfoList adds them, and any change one caller makes is seen by all.
        /// </summary>
        private static List<string> m_SystemInfoList = new List<string>();
        public static List<string> SystemInfoList
        {
            get { return m_SystemInfoList; }
        }

        /// <summary>
        /// Builds the whole report in a MemoryStream first and only then opens the file, so the
        /// file is created after every line is formatted. Returns the full path on success and an
        /// empty string when any step throws. Example: "\\Storage" gives
        /// "\\Storage\\SystemInformation.txt"; a folder ending in a backslash produces a doubled
        /// separator.
        /// </summary>
        public static string CreateConfigTxtFile(string szDstFolder)
        {
            // 開始建立 SystemInformation.txt
            string szResult = szDstFolder + "\\" + m_szConfigTxtFile;

            // 取得機械廠資訊
            SystemInfo.UpdateMakerInfo();

            // FileMode.CreateNew further down throws if a file still exists at this path, which
            // would end in the empty-string result, so any earlier report must be gone before the
            // write.
            Disk.File.CheckAndRemove(szResult);

            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // A StreamWriter created without an encoding argument writes UTF-8, so the Chinese
                // labels are stored in UTF-8.
                using (System.IO.StreamWriter w = new System.IO.StreamWriter(ms))
                {
                    w.WriteLine("Cnc资讯(Cnc Info.)");
                    w.WriteLine("\t\u63a7\u5236\u5668\u5e8f\u53f7(Serial No.):\t\t" + SystemInfo.m_szSerialNo);	// 控制器序號(Serial No.):
                    w.WriteLine("\t\u673a\u578b\u4ee3\u7801(Machine Model):\t" + SystemInfo.m_szMachineModel);    // 機型代碼(Machine Model):
                    w.WriteLine("\t\u673a\u5e8a\u5c5e\u6027(Machine Type):\t\t" + SystemInfo.m_szMachineType);	// 機床屬性(Machine Type):
                    w.WriteLine("\t\u8f6f\u4ef6\u7248\u672c(CNC Version):\t\t" + SystemInfo.m_szCncVersion);	// 軟體版本(CNC Version):
                    w.WriteLine("\t\u4e3b\u673a\u677f\u578b\u53f7(CPU Board):\t\t" + SystemInfo.m_szCpuBoard);	// 主機板型號(CPU Board):
                    w.WriteLine("\t\u5370\u8c61\u6863\u7248\u672c(Image Version):\t" + SystemInfo.m_szImageVersion);  // 印象檔版本(Image Version):
                    w.WriteLine("\t\u8f6f\u4ef6\u529f\u80fd\u9009\u9879(CNC Option):\t" + SystemInfo.m_szCncOption);    // 軟體功能選項(CNC Option):
                    // Writing "\n" followed by the line terminator leaves a blank line between the
                    // CNC section and the maker section.
                    w.WriteLine("\n");

                    // 機械廠資料區
                    w.WriteLine("机械厂资讯(Maker Info.)");
                    w.WriteLine("\t\u673a\u53f0\u578b\u53f7(Machine Model):\t" + SystemInfo.m_szMKMachineModel);	// 機台型號(Machine Model):
                    w.WriteLine("\t\u673a\u53f0\u5e8f\u53f7(Serial No.):\t\t" + SystemInfo.m_szMKSerialNo);	// 機台序號(Serial No.):
                    w.WriteLine("\t\u673a\u53f0\u51fa\u5382\u65e5(Maker Date):\t\t" + SystemInfo.m_szMKDate);	// 機台出廠日(Maker Date):
                    w.WriteLine("\t\u7535\u63a7\u5e8f\u53f7(Developer SN):\t\t" + SystemInfo.m_szMKDeveloperSN);	// 電控序號(Developer SN):
                    w.WriteLine("\t\u673a\u68b0\u5382\u7535\u8bdd(Maker Phone):\t" + SystemInfo.m_szMKPhone);	// 機械廠電話(Maker Phone):
                    w.WriteLine("\t\u4f7f\u7528\u671f\u9650(Use Until):\t\t" + SystemInfo.m_szUserTimeLimit);	// 使用期限(Use Until):
                    w.WriteLine("\t\u673a\u68b0\u5382\u4ee3\u7801(Maker ID):\t\t" + SystemInfo.m_szMakerID);	// 機械廠代碼(Maker ID):
                    w.WriteLine("\tPLC\u7248\u672c(PLC Ver.):\t\t\t" + SystemInfo.m_szPLCVer);	// PLC版本(PLC Ver.):

                    // Flush moves the writer's buffered text into ms before its bytes are copied;
                    // without it the file could lack the end of the report.
                    w.Flush();
                    // WriteTo copies the entire content of ms to the file, whatever the stream's
                    // current position is.
                    System.IO.FileStream fs = System.IO.File.Open(szResult, System.IO.FileMode.CreateNew);
                    ms.WriteTo(fs);
                    fs.Close();
                    w.Close();
                    ms.Close();
                }
            }
            catch
            {
                return "";          // 可能有磁碟空間不足情形，回傳空字串
            }
            return szResult;
        }

        /// <summary>
        /// Runs once, before the first use of any SystemInfo member. If it throws, that first
        /// access fails with a TypeInitializationException, and so does every later access.
        /// </summary>
        static SystemInfo()
        {
            // 目前版本只於啟動時取得台資訊一次，之後不再更新

            m_nOptionNumber = 0;
            m_szSerialNo = "N/A";
            m_szMachineModel = "N/A";
            m_szMachineType = "N/A";
            m_szCncVersion = "N/A";
            m_szPrdVersion = "N/A";
            m_szCpuBoard = "N/A";
            m_szImageVersion = "N/A";
            // Unlike the other fields, the option text defaults to empty; only a non-blank
            // registry value replaces it.
            m_szCncOption = "";
            m_szCNCAxis = "N/A";
            m_szMKMachineModel = "N/A";
            m_szMKSerialNo = "N/A";
            m_szMKDate = "N/A";
            m_szMKDeveloperSN = "N/A";
            m_szMKPhone = "N/A";
            m_szUserTimeLimit = "N/A";
            m_szMakerID = "N/A";
            m_szPLCVer = "N/A";

            m_szConfigTxtFile = "SystemInformation.txt";

            /*** CNC process ***/
            // 取得 控制器序號
            m_szSerialNo = Registry.LocalMachine.GetCNCKeyValue("SerialNo");

            // 取得 機型代碼
            m_szMachineModel = Registry.LocalMachine.GetCNCKeyValue("MachineModule");

            // 取得 機型屬性
            m_szMachineType = Registry.LocalMachine.GetCNCKeyValue("MachineType");

            // 取得 ProductVersion
            m_szPrdVersion = Registry.LocalMachine.GetCNCKeyValue("ProductVersion");

            // 使用期限
            m_szUserTimeLimit = Registry.LocalMachine.GetCNCKeyValue("UseTimeUntil");

            // 取得 CNC 軟體版本
            m_szCncVersion = Registry.LocalMachine.GetCNCKeyValue("KernelVersion");

            // KernelVersion is read as ten digits in groups of 2, 3, 3 and 2. A last group above
            // zero becomes a letter suffix. Example: "0100100502" gives 1, 1, 5 and 2, so the
            // result is "1.1.5B", while "0100100500" gives "1.1.5". A value shorter than ten
            // characters makes Substring throw, and non-digits make Convert.ToInt32 throw; either
            // one fails the static constructor.
            if (m_szCncVersion != "Unknown")
            {
                int nVersion1 = Convert.ToInt32(m_szCncVersion.Substring(0, 2));
                int nVersion2 = Convert.ToInt32(m_szCncVersion.Substring(2, 3));
                int nVersion3 = Convert.ToInt32(m_szCncVersion.Substring(5, 3));
                int nVersion4 = Convert.ToInt32(m_szCncVersion.Substring(8, 2));
                if (nVersion4 > 0)
                {
                    // 65 is the character code of 'A', so 1 maps to 'A', 2 to 'B', and values
                    // above 26 give characters after 'Z'.
                    char _charVersion = (char)(65 + nVersion4 - 1);
                    string szCodeVersion = _charVersion.ToString();
                    m_szCncVersion = string.Format(@"{0}.{1}.{2}{3}", nVersion1.ToString(), nVersion2.ToString(), nVersion3.ToString(), szCodeVersion);
                }
                else
                {
                    m_szCncVersion = string.Format(@"{0}.{1}.{2}", nVersion1.ToString(), nVersion2.ToString(), nVersion3.ToString());
                }
            }

            // 取得 Image 版本
            m_szImageVersion = Calleno.MMICommon.Platform.NKVer.Text;

            // 取得 CPU Board
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE", true);
            // When the key cannot be opened or has no CPU value, m_szCpuBoard keeps "N/A".
            if (rk != null)
            {
                if (rk.GetValue("CPU") != null)
                {
                    m_szCpuBoard = rk.GetValue("CPU").ToString();
                }
                // The key is closed whether or not the CPU value was found.
                rk.Close();
            }

            /* CNC option */
            string szOptoin = Registry.LocalMachine.GetCNCKeyValue("CncOption").Trim();
            // Because of the Trim above, a value made only of spaces counts as missing and leaves
            // the empty default.
            if (szOptoin.Length > 0)
            {
                m_szCncOption = szOptoin;
            }

            /* 取得Maker ID */
            if (Registry.LocalMachine.GetCNCKeyValue("MakerID").Length > 0)
                m_szMakerID = Registry.LocalMachine.GetCNCKeyValue("MakerID");

            // This call must come last so the list receives the final, reformatted values rather
            // than the "N/A" defaults.
            SetupSysInfoList();

        }
        static private void UpdateMakerInfo()
        {
        }
        /// <summary>
        /// Appends ten values in a fixed order, so callers address them by index, from 0 (serial
        /// number) to 9 (maker ID). Its only caller is the static constructor, which runs once, so
        /// the list never gets duplicates.
        /// </summary>
        static private void SetupSysInfoList()
        {
            m_SystemInfoList.Add(SystemInfo.m_szSerialNo);	//	控制器序號(Serial No.): Index: 0
            m_SystemInfoList.Add(SystemInfo.m_szMachineModel);	//	機型代碼(Machine Model): Index: 1
            m_SystemInfoList.Add(SystemInfo.m_szMachineType);	//	機床屬性(Machine Type): Index: 2
            m_SystemInfoList.Add(SystemInfo.m_szCNCAxis);     // 軸數(Cnc Axis): Index: 3

            m_SystemInfoList.Add(SystemInfo.m_szUserTimeLimit);	//	使用期限(Use Until): Index: 4 
            m_SystemInfoList.Add(SystemInfo.m_szCncOption);	//	功能選項(Option): Index: 5
            m_SystemInfoList.Add(SystemInfo.m_szCpuBoard);	//	CPU 型號(CPU Board): Index: 6
            m_SystemInfoList.Add(SystemInfo.m_szImageVersion);	//	畫象檔版本(Image Version): Index: 7
            m_SystemInfoList.Add(SystemInfo.m_szCncVersion);	//	軟體版本(CNC Version): Index: 8
            m_SystemInfoList.Add(SystemInfo.m_szMakerID);	//	ID(MakerID): Index: 9
        }
    }
}
