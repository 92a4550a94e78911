/*
 * Windows CE helpers. AddRamDiskSpace enlarges the system memory division by a byte count.
 * LoadFontFiles copies font files from a folder into the system font folder, enlarging that
 * division by each copied file's size first, then registers every matching font and broadcasts the
 * change.
 */
using System;
using System.IO;

namespace Calleno.MMICommon.Tools
{
	/// <summary>
	/// CEResApi 的摘要描述。
	/// </summary>
	public class CEResAPI
	{

        /// <summary>
        /// 增加RamDisk 量
        /// </summary>
        /// <param name="MoreSpace">增加的記憶板大小(以位元組為單位)</param>
        public static void AddRamDiskSpace(int MoreSpace)
        {
            int NewRamDiskSpace = 0;
            int TotalSystemMemory = 0;
            int AppPartitionMemory = 0;
            int SystemPartitionMemory = 0;
            WinApi.GetSystemMemoryDivision(ref TotalSystemMemory, ref AppPartitionMemory, ref SystemPartitionMemory);

            // The current size in bytes is the first value times the third, plus the requested
            // amount. For example, 100 × 4096 + 8192 = 417,792, which is passed back below as 102
            // units. A negative total is clamped to 0.
            NewRamDiskSpace = TotalSystemMemory * SystemPartitionMemory + MoreSpace;
            if (NewRamDiskSpace < 0) NewRamDiskSpace = 0;
            // The division sits inside the try, so a zero divisor is swallowed along with any API
            // failure.
            try
            {
                WinApi.SetSystemMemoryDivision(NewRamDiskSpace / SystemPartitionMemory);
            }
            catch
            {

            }
        }
        /// <summary>
        /// 讀入檔案清單中的檔案
        /// </summary>
        /// <param name="FilePath">檔案路徑</param>
        public static void LoadFontFiles(string FilePath)
        {
            // Nothing happens when the folder is missing or is the system font folder itself.
            if (Directory.Exists(FilePath) && Str.NotEqu(FilePath, MMIConfig.SysFontPath))
            {
                string SpliterString = MMIConfig.FontFilesFilter;
                // Each ';'-separated pattern is searched separately, so a file that matches two
                // patterns is handled twice.
                string[] Filter = SpliterString.Split(';');
                DirectoryInfo RemoteFileSystemInfo = new DirectoryInfo(FilePath);
                for (int FilterIndex = 0; FilterIndex < Filter.Length; FilterIndex++)
                {
                    string CurrFilter = Filter[FilterIndex];
                    foreach (FileInfo CurrFileInfo in RemoteFileSystemInfo.GetFiles(CurrFilter))
                    {
                        try
                        {
                            // A file already present is neither copied nor counted toward extra
                            // space. Copy errors are ignored.
                            if (File.Exists(MMIConfig.SysFontPath + @"\" + CurrFileInfo.Name) == false)
                            {
                                AddRamDiskSpace((int)CurrFileInfo.Length);
                                File.Copy(FilePath + @"\" + CurrFileInfo.Name, MMIConfig.SysFontPath + @"\" + CurrFileInfo.Name);
                            }
                        }
                        catch
                        {
                        }

                        // Registration runs even when the copy above failed or was skipped.
                        WinApi.AddFontResource(MMIConfig.SysFontPath + @"\" + CurrFileInfo.Name);
                        // HWND_BROADCAST, WM_FONTCHANGE
                        WinApi.SendMessage((IntPtr)0xFFFF, 0x001D, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
        }
	}
}
