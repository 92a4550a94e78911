/*
 * Backs up and restores the parameter files without a network transfer. Backup creates a
 * "Parameter" subfolder and writes a text listing of every parameter with its value and title. It
 * then copies param.dat and CParam1.dat to CParam4.dat from the CNC parameter folder. Restore
 * walks the path list given at construction and copies each archived file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class ParamterCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;

        public ParamterCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair pair in PathList)
            {
                m_PathList.Add(pair);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            // Always returns true; neither the dump nor the copies report failure here.
            string szParameter = szDesDir + "\\Parameter";
            Tools.Disk.Dir.CheckAndCreate(szParameter);
            DumpParamTxt(szParameter);
            CopyParamDat(szParameter);
            CopyCParamDat(szParameter);
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair pair in m_PathList)
            {
                string szZipPath = szZipDir + "\\" + pair.ZipPath;
                string szCNCPath = szDesDir + "\\" + pair.CNCPath;
                Tools.DiskUI.m_FileCopyBox.CopyTo(szZipPath, szCNCPath, true, true);
            }
        }

        #region Private Functions

        private void DumpParamTxt(string szDumpDir)
        {
            Calleno.OpenCNC.TParamSpec[] ParamSpecs = OpenCNC.Cnc.Param.GetSchema();

            MemoryStream fStream = new MemoryStream();
            string szCparamZipPath = szDumpDir + @"\Param.txt";
            using (StreamWriter tw = new StreamWriter(fStream))
            {
                // A version of zero ends the dump early, so no Param.txt is created.
                int dwVersion = OpenCNC.Cnc.DebugVar.Dump(79, 1)[0];
                if (dwVersion == 0)
                {
                    tw.Flush();
                    tw.Close();
                    fStream.Close();
                    return;
                }

                // Example: 102003402 pads to "0102003402"; digits 0-1 give "01", 2-4 give "020",
                // 6-7 give "34" and 8-9 give 2, so the text is "v01.020.34B". The digit at index 5
                // is not shown.
                string szVersion = dwVersion.ToString().PadLeft(10, '0');
                int v_suf = Utility.FastIntParse(szVersion.Substring(8, 2));
                // A suffix of 1 maps to 'A', 2 to 'B' and so on; zero means no branch letter and
                // becomes a space.
                char v_branch = (char)((int)'@' + v_suf);
                if (v_suf == 0)
                    v_branch = ' ';
                string szSystemVersion = "v" + szVersion.Substring(0, 2)
                                + "." + szVersion.Substring(2, 3)
                                + "." + szVersion.Substring(6, 2)
                                + v_branch;
                tw.WriteLine("System Version: " + szSystemVersion);
                tw.WriteLine("No\tValue\t\tTitle");
                {
                    for (int i = 0; i < ParamSpecs.Length; ++i)
                    {
                        // A localized title for "Param<No>" wins; the schema title is used only
                        // when the lookup returns null.
                        string szTitle = ResMap.Lookup("Param" + ParamSpecs[i].No.ToString());
                        if (szTitle == null)
                            szTitle = ParamSpecs[i].Title;

                        tw.WriteLine(ParamSpecs[i].No.ToString()
                            + "\t" + OpenCNC.Cnc.Param[ParamSpecs[i].No].ToString()
                            + "\t\t" + szTitle);
                    }
                }

                // The whole text is built in memory first so its size can be compared with the
                // free space of the target; if it does not fit, nothing is written.
                if (Convert.ToUInt64(fStream.Length) > Tools.Disk.GetFreeSpace(szDumpDir))
                {
                    tw.Flush();
                    tw.Close();
                    fStream.Close();
                    return;
                }
                // Flushing pushes buffered text into the memory stream before its contents are
                // copied to the file.
                tw.Flush();
                FileStream fFileStream = System.IO.File.Open(szCparamZipPath, FileMode.OpenOrCreate);
                fStream.WriteTo(fFileStream);
                fFileStream.Close();
                tw.Close();
                tw.Close();
                fStream.Close();
            }
        }

        private void CopyParamDat(string szDesDir)
        {
            string szZipPath = szDesDir + @"\param.dat";
            string szCNCPath = Paths.CncDir.Param + @"\param.dat";
            Tools.DiskUI.m_FileCopyBox.CopyTo(szCNCPath, szZipPath, true, true);
        }

        private void CopyCParamDat(string szDesDir)
        {
            for (int ch = 1; ch <= 4; ++ch)
            {
                string szCFile = "CParam" + ch.ToString() + ".dat";
                string szZipPath = szDesDir + @"\" + szCFile;
                string szCNCPath = Paths.CncDir.Param + @"\" + szCFile;
                Tools.DiskUI.m_FileCopyBox.CopyTo(szCNCPath, szZipPath, true, true);
            }
        }
        #endregion
    }
}
