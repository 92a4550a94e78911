/*
 * Points the installer command in a CE startup XML file at a given package. ReplaceInstallPackage
 * makes sure \DiskC\CEInit.xml exists, copying it from \USBDisk when it is missing, then loads it
 * and finds the top-level AUTORUN node through GetChildNode. It passes each COMMAND child to
 * CheckArgument, and the first command whose EXE is the installer gets the new argument before the
 * file is saved. Every name match goes through Str.Equ, so tags and paths compare ignoring case.
 */
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.MMICommon.Tools
{
    class CEInit
    {
        public static bool ReplaceInstallPackage(string szInstallFileName)
        {
            string DestFilePath = @"\DiskC\CEInit.xml";
            string SourceFilePath_USB = @"\USBDisk\CEInit.xml";

            // A copy already on DiskC is kept as it is; the USB file is used only when DiskC has
            // none.
            if (!System.IO.File.Exists(DestFilePath))
            {
                if (System.IO.File.Exists(SourceFilePath_USB))
                {
                    System.IO.File.Copy(SourceFilePath_USB, DestFilePath);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Error: not exist " + SourceFilePath_USB + "!");
                    return false;
                }
            }

            //Read XML
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(DestFilePath);
            }
            catch
            {
                MessageBox.Show("Error: ModifyCEInitXML, " + DestFilePath + " error!");
                return false;
            }
            // GetChildNode looks only at the document's direct children, so AUTORUN must be the
            // root element, not a nested one.
            System.Xml.XmlNode nodeAutoRun = GetChildNode(xmlDoc, "AUTORUN");
            if (nodeAutoRun == null)
            {
                MessageBox.Show("Error: ModifyCEInitXML, Can't find <AutoRun> tag.");
                return false;
            }
            bool bModifyOK = false;
            for (int i = 0; i < nodeAutoRun.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode nodeCommand = nodeAutoRun.ChildNodes[i];
                if (Str.Equ(nodeCommand.Name, "COMMAND"))
                {
                    System.Xml.XmlNode nodeExe = GetChildNode(nodeCommand, "EXE");
                    // A COMMAND without EXE, or one for another program, is skipped and the scan
                    // goes on; only the first match is changed.
                    if (nodeExe != null && CheckArgument(nodeCommand, nodeExe, szInstallFileName))
                    {
                        bModifyOK = true;
                        break;
                    }
                }
            }
            // Nothing is saved when no command matched, so the file on disk stays unchanged.
            if (bModifyOK == false)
            {
                return false;
            }
            xmlDoc.Save(DestFilePath);

            return true;
        }

        /// <summary>
        /// Returns the first direct child whose name matches ignoring case, or null; grandchildren
        /// are not searched.
        /// </summary>
        private static System.Xml.XmlNode GetChildNode(System.Xml.XmlNode RootNode, string NodeName)
        {
            for (int i = 0; i < RootNode.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode nodeChild = RootNode.ChildNodes[i];
                if (Str.Equ(nodeChild.Name, NodeName))
                {
                    return nodeChild; 
                }
            }
            return null;
        }

        private static bool CheckArgument(System.Xml.XmlNode CmdNode, System.Xml.XmlNode ExeNode, string szInstallFileName)
        {
            if (Str.NotEqu(ExeNode.InnerText, @"\DISKC\SHARED\DOTNET\OPENINSTALLER.EXE"))
            {
                return false;
            }
            System.Xml.XmlNode nodeArguments = GetChildNode(CmdNode, "ARGUMENTS");
            if (nodeArguments == null)
            {
                MessageBox.Show("Error: PopupAlarm => CheckArgument, Can't find <Arguments> tag.");
                return false;
            }
            // Replaces the first child of <Arguments>, or sets its text when it is empty, so any
            // previous package name is overwritten.
            if (nodeArguments.FirstChild == null)
            {
                nodeArguments.InnerText = szInstallFileName;
            }
            else
            {
                nodeArguments.FirstChild.InnerText = szInstallFileName;
            }
            return true;
        }
    }
}
