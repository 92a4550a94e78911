/*
 * Records each edited value as one fixed-width, tab-separated line in ModificationRecord.txt under
 * the user folder, trimming the file's head once it grows too large. After each successful append,
 * the file is copied to a .bak file. That copy is written back when the write fails for any reason
 * other than a missing folder.
 */
using System;
using System.IO;

namespace Calleno.MMICommon
{
    static class OC_LogSave
    {
        private const int LIMIT_OF_DATALENGTH = 140;
        private static string m_szCurrentPath = Paths.Dir.User + "\\ModificationRecord.txt";
        private static string m_szBackUpPath = Paths.Dir.User + "\\ModificationRecord.bak";
        private static string m_szTempPath = Paths.Dir.User + "\\temp.txt";

        public static void WriteInputHistorytoFile(string szFocusName, string szOldValue, string szNewValue)
        {
            FileInfo FileInformation = new FileInfo(m_szCurrentPath);
            string DataWrite = DateTime.Now.ToString(@"yyyyMMdd_HHmmss") + "\t" + szFocusName + "\t" + szOldValue + "\t" + szNewValue + "\t";
            // Records longer than 138 characters are dropped without notice; shorter ones are
            // padded with spaces to exactly 138, so a 100-character record gets 38 spaces.
            if (DataWrite.Length > LIMIT_OF_DATALENGTH - 2)
                return;
            while (DataWrite.Length < LIMIT_OF_DATALENGTH - 2)
                DataWrite = DataWrite.Insert(DataWrite.Length, " ");
            try
            {
                // Past 160 * 140 = 22400 bytes, everything after the first 7000 bytes is copied to
                // temp.txt, which then replaces the current file before the new line is appended.
                if (FileInformation.Exists && FileInformation.Length > 160 * LIMIT_OF_DATALENGTH)
                {
                    FileStream readFile = new FileStream(m_szCurrentPath, FileMode.Open);
                    readFile.Seek(7000, SeekOrigin.Begin);
                    try
                    {
                        using (StreamWriter writeBuffer = new StreamWriter(m_szTempPath))
                        {
                            using (StreamReader readBuffer = new StreamReader(readFile))
                            {
                                writeBuffer.Write(readBuffer.ReadToEnd());
                                readBuffer.Close();
                            }
                            writeBuffer.Close();
                        }
                    }
                    catch
                    {

                    }
                    readFile.Close();
                    System.IO.File.Copy(m_szTempPath, m_szCurrentPath, true);
                    System.IO.File.Delete(m_szTempPath);
                }

                using (StreamWriter WriteFile = System.IO.File.AppendText(m_szCurrentPath))
                {
                    WriteFile.WriteLine(DataWrite);
                    WriteFile.Close();
                    System.IO.File.Copy(m_szCurrentPath, m_szBackUpPath, true);
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing user folder is created, and the append is retried once, again
                // refreshing the backup.
                DirectoryInfo newDirInfo = new DirectoryInfo(Paths.Dir.User);
                if (!newDirInfo.Exists)
                    newDirInfo.Create();

                using (StreamWriter WriteFile = System.IO.File.AppendText(m_szCurrentPath))
                {
                    WriteFile.WriteLine(DataWrite);
                    WriteFile.Close();
                    System.IO.File.Copy(m_szCurrentPath, m_szBackUpPath, true);
                }
            }
            catch
            {
                // FileInformation was read before the write, so the backup is copied back only if
                // the log existed at that point.
                if (FileInformation.Exists)
                    System.IO.File.Copy(m_szBackUpPath, m_szCurrentPath, true);
            }
        }


    }
}
