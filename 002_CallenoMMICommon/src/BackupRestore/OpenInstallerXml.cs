/*
 * Writes an installer configuration XML file into a chosen directory. Create passes three disk
 * folders, each mapped to a rooted destination, plus a registry dump routine to PrepareConfigFile,
 * which builds the document in memory and saves it. The root holds an Install element with name
 * and version attributes and one Directory child per folder, followed by whatever element the dump
 * routine returns.
 */
using System.Collections.Generic;
using System.Xml;
using static Calleno.MMICommon.Tools.CE;



namespace Calleno.MMICommon.BackupRestore
{
    public class OpenInstallerXml
    {
        /// <summary>
        /// The routine must create its element with the document it is given, because appending a
        /// node owned by another document throws.
        /// </summary>
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);


        string m_szXmlName;
        public OpenInstallerXml( )
        {
            this.m_szXmlName = "OpenCNC Application";
        }


        public void Create(string szDestDir)
        {
            PrepareOpenInstallerXml(szDestDir);
        }


        /// <summary>
        /// Source and destination lists are read by the same index, so the destination list needs
        /// at least as many entries as the source list; with an empty source list the Install
        /// element gets no Directory children.
        /// </summary>
        void PrepareConfigFile( 
                    string szDirPath
                    , List<string> szSrcFilePaths
                    , List<string> szDesFilePaths
                    , DumpRegistryKeys ptrDumpFunc
            )
        {
            XmlDocument xDoc = new XmlDocument();
            XmlElement ReportElement = xDoc.CreateElement("OpenInstaller");
            XmlNode ApplicationNode = xDoc.CreateElement("Install");
            xDoc.AppendChild(ReportElement);
            XmlAttribute NameAttribute = xDoc.CreateAttribute("name");
            NameAttribute.Value = this.m_szXmlName;
            XmlAttribute VersionAttribute = xDoc.CreateAttribute("version");
            // The version comes from the ProductVersion value read through the registry helper.
            VersionAttribute.Value = OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("ProductVersion");
            ApplicationNode.Attributes.Append(NameAttribute);
            ApplicationNode.Attributes.Append(VersionAttribute);

            //Prepare paths that need to be copied.
            for (int i = 0; i < szSrcFilePaths.Count; i++)
            {
                XmlNode DirectoryNode = xDoc.CreateElement("Directory");
                XmlAttribute SourceAttribute = xDoc.CreateAttribute("source");
                XmlAttribute DestrinationAttribute = xDoc.CreateAttribute("destination");
                XmlAttribute RecursiveAttribute = xDoc.CreateAttribute("recursive");

                SourceAttribute.Value = szSrcFilePaths[i];
                DestrinationAttribute.Value = szDesFilePaths[i];
                RecursiveAttribute.Value = "True";

                ApplicationNode.AppendChild(DirectoryNode);
                DirectoryNode.Attributes.Append(SourceAttribute);
                DirectoryNode.Attributes.Append(DestrinationAttribute);
                DirectoryNode.Attributes.Append(RecursiveAttribute);
                // Appending a node that is already the last child only moves it to that same
                // place, so each Directory appears once.
                ApplicationNode.AppendChild(DirectoryNode);
                
            }
            ReportElement.AppendChild(ApplicationNode);

            //Prepare registry keys.
            XmlNode NodeCNCStubSetup = ptrDumpFunc(xDoc);
            ReportElement.AppendChild(NodeCNCStubSetup);


            string szFileName = szDirPath + "\\OpenInstallerConfigurationFile.xml";
            // Save replaces any existing file of that name in the directory.
            xDoc.Save(szFileName);
        }


        void PrepareOpenInstallerXml(string szDestDir)
        {
            List<string> szSrcFilePaths = new List<string> { };
            List<string> szDesFilePaths = new List<string> { };

            szSrcFilePaths.Add("DiskC"); szDesFilePaths.Add("\\DiskC");
            szSrcFilePaths.Add("DiskA"); szDesFilePaths.Add("\\DiskA");
            szSrcFilePaths.Add("DiskC2"); szDesFilePaths.Add("\\DiskC2");

            PrepareConfigFile(szDestDir, szSrcFilePaths, szDesFilePaths,
                Tools.CE.RegKey.DumpPrdMMIRes);
        }
    }
}
