/*
 * Points the OPENINSTALLER entry of CEInit.xml at a given install package. The working copy lives
 * on \DiskC, and when it is missing it is first copied from \USBDisk. The file is loaded, AUTORUN
 * is looked up, and its COMMAND children are scanned until CheckArgument rewrites one; only then
 * is the file saved. Every failure shows a message box and returns false.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.MMICommon.Tools
{
    class CEInit
    {
        public static bool ReplaceInstallPackage(string szInstallFileName)
        {
            string szCEInitPath_Disk = @"\DiskC\CEInit.xml";
            string szCEInitPath_USB = @"\USBDisk\CEInit.xml";
            if (!File.Exists(szCEInitPath_Disk))
            {
                if (!File.Exists(szCEInitPath_USB))
                {
                    MessageBox.Show("Error: not exist " + szCEInitPath_USB + "!");
                    return false;
                }
                else
                    File.Copy(szCEInitPath_USB, szCEInitPath_Disk);
            }

            XmlDocument doc = new XmlDocument();  

            try
            {
                doc.Load(szCEInitPath_Disk);
            }
            catch
            {
                MessageBox.Show("Error: ModifyCEInitXML, " + szCEInitPath_Disk + " error!");
                return false;
            }

            // GetChildNode only searches direct children, so AUTORUN must be the document element
            // itself, not nested deeper.
            XmlNode AutoRunNode = GetChildNode(doc, "AUTORUN");

            if (AutoRunNode == null)
            {
                MessageBox.Show("Error: ModifyCEInitXML, Can't find <AutoRun> tag.");
                return false;
            }

            bool bReplaceCEInit = false;

            // The loop stops at the first matching COMMAND, so any later OPENINSTALLER entry keeps
            // its old arguments.
            for (int i = 0; i < AutoRunNode.ChildNodes.Count; i++)
            {
                XmlNode CmdChildNode = AutoRunNode.ChildNodes[i];
                if (Str.Equ(CmdChildNode.Name, "COMMAND"))
                {
                    XmlNode ExeNode = GetChildNode(CmdChildNode, "EXE");

                    if (ExeNode == null)
                        continue;

                    // A false result from CheckArgument, including one caused by a missing
                    // ARGUMENTS tag, just moves on to the next child.
                    if (CheckArgument(CmdChildNode, ExeNode, szInstallFileName))
                    {
                        bReplaceCEInit = true;
                        break;
                    }
                }
            }

            // With no matching command nothing is saved and false is returned, though a file
            // copied from \USBDisk above stays on \DiskC.
            if (!bReplaceCEInit)
                return false;

            doc.Save(szCEInitPath_Disk);

            return true;
        }

        /// <summary>
        /// Returns the first direct child whose name matches by Str.Equ, or null when none does; it
        /// never looks below that level.
        /// </summary>
        private static XmlNode GetChildNode(XmlNode RootNode, string NodeName)
        {
            for (int i = 0; i < RootNode.ChildNodes.Count; i++)
            {
                XmlNode ChildNode = RootNode.ChildNodes[i];
                if (Str.Equ(ChildNode.Name, NodeName))
                    return ChildNode;
            }
            return null;
        }

        private static bool CheckArgument(XmlNode CmdNode, XmlNode ExeNode, string szInstallFileName)
        {
            // Only a command whose EXE text matches this installer path is rewritten; any other
            // EXE leaves the node untouched.
            if (Str.NotEqu(ExeNode.InnerText, @"\DISKC\SHARED\DOTNET\OPENINSTALLER.EXE"))
                return false;

            XmlNode ArgumentsNode = GetChildNode(CmdNode, "ARGUMENTS");

            if (ArgumentsNode == null)
            {
                MessageBox.Show("Error: PopupAlarm => CheckArgument, Can't find <Arguments> tag.");
                return false;
            }

            // The package name replaces the text of the first child of ARGUMENTS; other children
            // stay unchanged. An empty ARGUMENTS has no child, so its text is set directly.
            if (ArgumentsNode.FirstChild == null)
                ArgumentsNode.InnerText = szInstallFileName;
            else
                ArgumentsNode.FirstChild.InnerText = szInstallFileName;
            return true;
        }
    }
}
