/*
 * Points the CE startup script at a new install package. ReplaceInstallPackage loads the fixed
 * CEInit.xml, finds the AUTORUN element and walks its COMMAND children. It stops at the first one
 * that runs the OpenInstaller executable and has an ARGUMENTS child, then replaces that child's
 * text with the given file path. The file is saved only when such a command was found. A load
 * failure, a missing AUTORUN element or no matching command leaves the file untouched and returns
 * false.
 */
using System.Windows.Forms;
using System.Xml;

using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon.Tools
{    /// <summary>
    /// CE Init啟用安裝程式的Function
    /// </summary>
    class CEInit
    {
        #region Public 函數
        /// <summary>
        /// 在CEInit中搜尋"執行更新programfile"，將安裝檔路徑置入.
        /// </summary>
        /// <param name="szInstallFileName">需要安裝的檔名(包含完整路徑名稱)</param>
        /// <returns>是否有CEInit啟動Installer</returns>
        public static bool ReplaceInstallPackage(string szInstallFileName)
        {
            const string ceInitPath = @"\DiskC\CEInit.xml";
            XmlDocument ceInitXml = new XmlDocument();
            // With no resolver set, loading does not fetch external DTDs or entities.
            ceInitXml.XmlResolver = null;
            #region 讀取CEInit.xml
            try
            {
                ceInitXml.Load(ceInitPath);
            }
            catch
            {
                ShowMessageBox.Show("Error: ModifyCEInitXML, " + ceInitPath + " error!");
                return false;
            }
            #endregion
            #region 檢查CEInit內容是否符合預期
            // Searches only the document's direct children, so AUTORUN must be the top-level
            // element.
            XmlNode rootNode = GetChildNode(ceInitXml, "AUTORUN");
            if (rootNode == null)
            {
                ShowMessageBox.Show("Error: ModifyCEInitXML, Can't find <AutoRun> tag.");
                return false;
            }
            
            bool isFound = false;

            // Only the first matching command is rewritten, because the loop stops there. A
            // command that runs the installer but lacks ARGUMENTS shows a message, and the search
            // goes on.
            for (int child = 0; child < rootNode.ChildNodes.Count; ++child)
            {
                XmlNode cmdNode = rootNode.ChildNodes[child];
                if (Str.Equ(cmdNode.Name, "COMMAND"))
                {
                    XmlNode exeNode = GetChildNode(cmdNode, "EXE");
                    if (exeNode != null) // 找到執行file的CMD.
                        if (CheckArgument(cmdNode, exeNode, szInstallFileName))
                        {
                            //CEInit 有執行 Installer.
                            isFound = true;
                            break;
                        }
                }
            }
            if (isFound == false)
                return false;
            #endregion
            #region 儲存CEInit內容
            // Save is outside any try, so a write failure propagates to the caller.
            ceInitXml.Save(ceInitPath);
            #endregion
    
            return true;
        }
        #endregion

        #region Private 函數
        /// <summary>
        /// Returns the first direct child whose name matches, or null; deeper descendants are not
        /// searched.
        /// </summary>
        private static XmlNode GetChildNode(XmlNode RootNode, string NodeName)
        {
            for (int child = 0; child < RootNode.ChildNodes.Count; ++child)
            {
                XmlNode ChildNode = RootNode.ChildNodes[child];
                if (Str.Equ(ChildNode.Name, NodeName))
                {
                    return ChildNode;
                }
            }
            return null;
        }
        private static bool CheckArgument(XmlNode CmdNode, XmlNode ExeNode, string szInstallFileName)
        {
            // Commands that run any other executable are skipped without a message.
            if (Str.NotEqu(ExeNode.InnerText, @"\DISKC\SHARED\DOTNET\OPENINSTALLER.EXE"))
                return false;

            XmlNode argNode = GetChildNode(CmdNode, "ARGUMENTS");
            if (argNode == null)
            {
                ShowMessageBox.Show("Error: PopupAlarm => CheckArgument, Can't find <Arguments> tag.");
                return false;
            }
            // Replaces the text of the first child of ARGUMENTS. An empty <ARGUMENTS/> has no
            // child, so its text is set directly.
            if (argNode.FirstChild == null)
                argNode.InnerText = szInstallFileName;
            else
                argNode.FirstChild.InnerText = szInstallFileName;   //修改
            // True means the argument text has been changed in memory only; the caller saves the
            // file.
            return true;
        }
        #endregion
    }
}
