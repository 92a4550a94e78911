/*
 * Turns an XML snippet into five strings (ID, file name, namespace, class name and procedure
 * name), then calls a procedure in an external DLL through LDFS.LDFS.Invoke. The constructor fills
 * the values once, and either DoAction overload can then be called any number of times. Both
 * overloads do nothing unless all five values are non-empty, and both pass the procedure a single
 * DllActionParameter built from the caller's screen and its optional context.
 */
using System;
using LDFS;
using System.Xml;
using System.IO;

namespace Calleno.MMICommon
{
    public class DllActionUtil
    {
        /// <summary>
        /// Each member indexes both the tag-name array and the value array; Max equals the count of
        /// fields (5) and bounds the valid index range.
        /// </summary>
        enum ArrayIndex { DLLActionID, FileName, Namespace, ClassName, ProcName, Max }
        public string DllActionID
        {
            get
            {
                return m_szArrayUtil[(int)ArrayIndex.DLLActionID];
            }
        }
        // XML中的欄位名稱
        string[] m_szArrayIndex = { "ID", "FileName", "NameSpace", "ClassName", "ProcName" };
        // 實際使用之物件
        string[] m_szArrayUtil = { "", "", "", "", "" };
        /// <summary>
        /// 建構子，加入XML資料
        /// </summary>
        /// <param name="DataIn">XML文字</param>
        public DllActionUtil(string DataIn, string configDir)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(DataIn);

            XmlNodeReader xmlReader = new XmlNodeReader(xmlDoc);
            // Holds the index of the most recent start element; it stays -1 for unknown tags, so
            // their text is ignored.
            int iIndex = -1;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    // 取得欄位名稱
                    case XmlNodeType.Element:
                        // The lookup is case-sensitive, so only the exact tag names in
                        // m_szArrayIndex (for example "NameSpace") are recognized.
                        iIndex = Array.IndexOf(m_szArrayIndex, xmlReader.Name);
                        break;
                    // 取得欄位值
                    case XmlNodeType.Text:
                        if (iIndex < (int)ArrayIndex.Max && iIndex > -1)
                        {
                            // The file name is rewritten only when the upper-cased configDir
                            // contains "\COMMON\DLLACTION" past position 0; the config file's
                            // directory, with "Config" replaced by "Dll\", is prefixed to the
                            // value.
                            if(iIndex== (int)ArrayIndex.FileName && configDir.ToUpper().IndexOf("\\COMMON\\DLLACTION") > 0)///當動作叫DLLAction Util時，把檔案位置轉換成外部DLL           
                                m_szArrayUtil[iIndex] = System.IO.Path.GetDirectoryName(configDir).Replace("Config","Dll\\") + xmlReader.Value;
                            else
                                m_szArrayUtil[iIndex] = xmlReader.Value;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// 執行DLL裡的函式
        /// </summary>
        /// <param name="screen">父視窗Handle</param>
        /// <param name="_scr_browser">Browser</param>
        /// <param name="_focusname">目前游標</param>
        /// <param name="_inputstring">當NCVariable類型為textbox或datetime時，使用者輸入的字串</param>
        /// <param name="_oldinputstring">當NCVariable類型為NotifyPopup時，原先GetValue的字串</param>
        public void DoAction(ScreenBase screen, OBControl.OB_Extension _scr_browser, string _focusname, string _inputstring, string _oldinputstring)
        {
            // An empty value, ID included, makes the action a silent no-op; nothing is invoked and
            // nothing is thrown.
            foreach (string szStr in m_szArrayUtil)
                if (szStr.Length <= 0)
                    return;

            LDFS.LDFS dllInvoker = new LDFS.LDFS();
            try
            {
                dllInvoker.Invoke(
                    m_szArrayUtil[(int)ArrayIndex.FileName],
                    m_szArrayUtil[(int)ArrayIndex.Namespace],
                    m_szArrayUtil[(int)ArrayIndex.ClassName],
                    m_szArrayUtil[(int)ArrayIndex.ProcName],
                    new object[] { new DllActionParameter(screen, _scr_browser, _focusname,_inputstring,_oldinputstring) });    // 直接傳入自己這個視窗
            }
            catch(Exception ex)
            {
                // The new exception carries the full text of the original as its message, so the
                // original exception type is not kept.
                throw new Exception(ex.ToString());
            }
        }
        /// <summary>
        /// Same guard, invocation and error wrapping as the overload above, but only the screen is
        /// wrapped in the parameter.
        /// </summary>
        public void DoAction(ScreenBase screen)
        {
            foreach (string szStr in m_szArrayUtil)
                if (szStr.Length <= 0) return;
            LDFS.LDFS dllInvoker = new LDFS.LDFS();
            try
            {
                dllInvoker.Invoke(
                    m_szArrayUtil[(int)ArrayIndex.FileName],
                    m_szArrayUtil[(int)ArrayIndex.Namespace],
                    m_szArrayUtil[(int)ArrayIndex.ClassName],
                    m_szArrayUtil[(int)ArrayIndex.ProcName],
                    new object[] { new DllActionParameter(screen)});
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}
