/*
 * Backs up CNC alarms by writing the pending and history alarm lists as text files into a
 * HistoryAlarm folder. Restore copies each stored path pair from the extracted archive folder to
 * the CNC side. DumpAlarm reuses one memory buffer and one writer for both files and clears the
 * buffer between them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class HisAlarmCopy : IBackupCopy
    {
        List<PathPair> m_PathList;
        /// <summary>
        /// Copies the pairs into a private list. CopyZipDataTo walks this list, so pairs added to
        /// the caller's list afterwards are not restored.
        /// </summary>
        public HisAlarmCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair data in PathList)
            {
                m_PathList.Add(data);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            DumpAlarm(szDesDir + "\\HistoryAlarm");
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szSource;
            string szDest;

            foreach(PathPair pathpair in m_PathList)
            {
                // ZipPath is relative to the extracted archive folder and CNCPath is relative to
                // szDesDir.
                szSource = szZipDir + "\\" + pathpair.ZipPath;
                szDest = szDesDir + "\\" + pathpair.CNCPath;
                Tools.DiskUI.m_FileCopyBox.CopyTo(szSource, szDest, true, true);       
            }
        }

        void DumpAlarm(string szDestFolder)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            TAlarmInfo[] Alarms = null;
            Tools.Disk.Dir.CheckAndCreate(szDestFolder);

            Alarms = Cnc.Alarm.GetPending();
            //寫入Actalm.txt
            FileStream fs = File.Open((szDestFolder + "\\Actalm.txt"), FileMode.Create);
            // A null result still leaves an empty file behind, because FileMode.Create creates or
            // truncates it before this check.
            if (Alarms != null)
            {
                for(int i = 0; i < Alarms.Length; i++)
                {
                    sw.WriteLine(MMIApi.AlarmInfo(true, Alarms[i]));
                }

                // Flush pushes the writer's buffered text into the memory stream; without it
                // WriteTo could copy an incomplete buffer.
                sw.Flush();
                ms.WriteTo(fs);
            }
            fs.Close();

            //寫入Histalm.txt
            ms.SetLength(0);
            // The buffer was emptied just above, so Histalm.txt does not repeat the pending
            // alarms.
            Alarms = Cnc.Alarm.GetHistory();
            fs = File.Open((szDestFolder + "\\Histalm.txt"), FileMode.Create);
            if (Alarms != null)
            {
                for (int i = 0; i < Alarms.Length; i++)
                {
                    sw.WriteLine(MMIApi.AlarmInfo(true, Alarms[i]));
                }

                sw.Flush();
                ms.WriteTo(fs);
            }
            fs.Close();

            sw.Close();
            ms.Close();
        }
    }
}
