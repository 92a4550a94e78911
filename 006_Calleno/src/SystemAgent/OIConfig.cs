/*
 * Writes an installer package description as XML to a file. SavePackageXML builds an OpenInstaller
 * root holding an Install element and then a WindowsRegistry element. The package type decides how
 * much detail the Install element gets and whether the registry section is filled from the device
 * through CE.RegKey.DumpCNC. PackageDirNode adds one recursive Directory entry per display
 * directory.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace SystemAgent
{
    public class OIConfig
    {
        //=========================================
        public enum EPackageType
        {
            DiskC,
            DiskA,
            DiskC_DiskA,
            MB,
            CNC,
        }

        /// <summary>
        /// An empty PackageDisplayDir gives an Install element with no Directory children; the file
        /// at strPackageXML is written in every case.
        /// </summary>
        public static void SavePackageXML(EPackageType pkgType, List<string> PackageDisplayDir, string strPackageXML)
        {
            XmlDocument TargetXML = new XmlDocument();

            XmlElement OpenInstaller_Node = TargetXML.CreateElement("OpenInstaller");
            TargetXML.AppendChild(OpenInstaller_Node);

            XmlElement Install_Node = TargetXML.CreateElement("Install");

            // All three disk types get the detailed node named Calleno Cnc, while MB and CNC get
            // only a name and version 0.0.0. Any other value leaves Install without attributes.
            switch (pkgType)
            {
                case EPackageType.DiskC:
                case EPackageType.DiskA:
                case EPackageType.DiskC_DiskA:
                    PackageInstallNode("Calleno Cnc",true, Install_Node);
                    break;
                case EPackageType.MB:
                    PackageInstallNode("OpenCNC Application",false,Install_Node);
                    break;
                case EPackageType.CNC:
                    PackageInstallNode("OpenCNC Registry", false, Install_Node);
                    break;
                default:;
                    break;

            }//switch (pkgType)

            OpenInstaller_Node.AppendChild(Install_Node);

            PackageDirNode(PackageDisplayDir, Install_Node,TargetXML);

            //WindowsRegistry_Node
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");

            // Only DiskC, DiskC_DiskA and CNC carry registry content; for DiskA and MB the empty
            // element created above is written out.
            switch (pkgType)
            {
                case EPackageType.DiskC:
                case EPackageType.DiskC_DiskA:
                case EPackageType.CNC:
                    // DumpCNC returns a new element that replaces the empty one. The DelKey entry
                    // for the Authority key is then prepended so it sits ahead of every dumped
                    // SetValue entry.
                    WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpCNC(TargetXML);
                    XmlElement RegKey_Node = TargetXML.CreateElement("RegValue");
                    RegKey_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                    RegKey_Node.SetAttribute("subkey", "SOFTWARE\\Calleno\\OpenCNC\\CNC\\Authority");
                    RegKey_Node.SetAttribute("action", "DelKey");
                    WindowsRegistry_Node.PrependChild(RegKey_Node);
                    break;
                default:;
                    break;

            }//switch (pkgType)

            OpenInstaller_Node.AppendChild(WindowsRegistry_Node);

            // Save writes to the given path, replacing any file already there.
            TargetXML.Save(strPackageXML);

        }//public static void SavePackageXML(EPackageType pkgType, List<string> PackageDisplayDir, string strPackageXML)

        private static void PackageInstallNode( string strName , bool bDetail ,XmlElement Install_Node )
        {
            // With OS major version 6 the platform text is WindowsCE_6. The detailed version is
            // MachineType, then 6_, then CncVersion, so a type X and version 1.2 give X6_1.2.
            int nVersion = System.Environment.OSVersion.Version.Major;
            string clsWindowsCE = "WindowsCE_" + nVersion.ToString(); 

            string strVersion;

            if (bDetail)
            {
                strVersion = Calleno.MMICommon.Tools.SystemInfo.MachineType
                    + nVersion.ToString() + "_"
                    + Calleno.MMICommon.Tools.SystemInfo.CncVersion;

                // cpu is ARM when Platform.isARM is set and X86 otherwise.
                string CPUType = Calleno.MMICommon.Platform.isARM ? "ARM" : "X86"; 

                Install_Node.SetAttribute("name", strName);
                Install_Node.SetAttribute("version", strVersion);
                Install_Node.SetAttribute("platform", clsWindowsCE);
                Install_Node.SetAttribute("cpu", CPUType);
                Install_Node.SetAttribute("model", Calleno.MMICommon.Tools.SystemInfo.MachineModel);
            }
            else
            {
                strVersion = "0.0.0";
                
                Install_Node.SetAttribute("name", strName);
                Install_Node.SetAttribute("version", strVersion);
            }

        }//private static void PackageInstallNode( string strName , bool bDetail ,XmlElement Install_Node )

        private static void PackageDirNode(List<string> PackageDisplayDir, XmlElement Install_Node,XmlDocument TargetXML)
        {
            // A copy, so the trimming below changes the source only and the destination keeps its
            // leading backslash.
            List<string> PackageDir = new List<string>(PackageDisplayDir);

            // Example: \Platform\Data gives source Platform\Data and destination \Platform\Data.
            // An entry without a leading backslash is used unchanged for both, and every entry is
            // marked recursive.
            for (int DirIndex = 0; DirIndex < PackageDisplayDir.Count; DirIndex++)
            {
                //如果目標路徑為絕對路徑(  "\\"  ) 切割掉
                //  目標路徑相對於 Installtool.exe
                //      如: Installtool.exe路徑為  \Platform\  , 則  "\\"  = \Platform\
                if (0 == PackageDir[DirIndex].IndexOf(@"\"))
                    PackageDir[DirIndex] = PackageDir[DirIndex].Substring(1);

                XmlElement Directory_Node = TargetXML.CreateElement("Directory");
                Directory_Node.SetAttribute("source", PackageDir[DirIndex]);
                Directory_Node.SetAttribute("destination", PackageDisplayDir[DirIndex]);
                Directory_Node.SetAttribute("recursive", "True");

                Install_Node.AppendChild(Directory_Node);

            }//for (int DirIndex = 0; DirIndex < PackageDisplayDir.Count; DirIndex++)

        }//private static void PackageDirNode(List<string> PackageDisplayDir, XmlElement Install_Node,XmlDocument TargetXML)
    }
}
