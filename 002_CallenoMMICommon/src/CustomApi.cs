/*
 * Static helpers that screens use to read layout and settings from XML files, run text action
 * commands, and read or write CNC storage: PLC R registers, parameters, global, system and
 * registry variables. The XML readers make one pass through the file with XmlTextReader and return
 * a default value when the file is missing, nothing matches or reading fails. The Custom* command
 * methods trim and uppercase an action string and split it at '=' or after a keyword prefix. They
 * then pass a one-letter storage kind and an index to the Device's operation helpers, which
 * resolve values through GetDevValue and GetDevStr. The function-key helpers act on the shared
 * static Fbr_FunctionKey, which must be assigned before they are called.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.MMICommon;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 自訂控制項所需自訂API
    /// </summary>
    public class CustomApi
    {
        /// <summary>
        /// Virtual-key codes sent with keybd_event.
        /// </summary>
        public enum VK : byte
        {
            VK_F4 = 0x73,
        }

        /// <summary>
        /// Menu kinds for ChangeFenuDependOnType: FENU is the lathe case (0), which picks the menu by file type.
        /// </summary>
        public enum ECmdFenuType
        {
            FENU = 0,
        }

        /// <summary>
        /// 二次开发的命名规则的前缀
        /// </summary>
        public static readonly string CallenoVacant = "Calleno.OpenCNC.Vacant";

        /// <summary>
        /// Public static and writable, so its value starts as Paths.CncDir.GNC but any caller may
        /// replace it.
        /// </summary>
        public static string m_XMLDB_DataBaseDir = Paths.CncDir.GNC;

        public delegate void KeyHandler();
        public delegate void MouseHandler();

        /// <summary>
        /// 画面位置与大小的资讯
        /// </summary>
        public struct PanelRectangle
        {
            /// <summary>
            /// Becomes true only when GetPanelRectangle found the requested panel name; when false,
            /// the other fields may hold defaults or values read from a different panel.
            /// </summary>
            public bool DataValid;
            public int Left;
            public int Top;
            public int Width;
            public int Height;
            public BorderStyle PanelBorder;
        }

        public static OCBrowser OCB_Backgnd;//有些自訂控制項並非真正的打开一个新界面，而是直接与主界面连结，进而达到换界面之功能，唯此方式只单纯的换屏幕画面与相关讯息，因此在换界面之前须先改变萤幕名称，此Browser储存主界面之自訂控制项
        /// <summary>
        /// ChangeFenuDependOnType and ChangeFenuBtnAttr dereference this field directly, so it must
        /// be assigned before either is called.
        /// </summary>
        public static OCFenuBar Fbr_FunctionKey;//萤幕上的Function Key所对应之Fenu Bar
        public static OCCycleEdit OCC_Custom;//萤幕上的DynamicCustomize控制项

        public static OCText OCT_TxtEditor_First;
        public static OCText OCT_TxtEditor_Second;
        public static OCText OCT_Monitor_First;
        public static OCText OCT_Monitor_Second;
        public static OCSimuView OCS_Monitor;

        /// <summary>
        /// 取得XML中关于Panel的资讯
        /// </summary>
        /// <param name="XmlFile">配置档名称</param>
        /// <param name="PanelName">画面名称</param>
        /// <returns></returns>
        public static PanelRectangle GetPanelRectangle(string XmlFile , string PanelName)
        {
            PanelRectangle myPanelRect = new PanelRectangle();
            // These are the defaults when the file is missing: 640 by 480 at 0,0, and PanelBorder
            // keeps the enum's default value.
            myPanelRect.Width = 640;
            myPanelRect.Height = 480;

            // A missing file returns the defaults with DataValid false, because a new struct
            // starts with false.
            if (!File.Exists(XmlFile))
                return myPanelRect;

            myPanelRect.DataValid = false;

            // bPanel means the reader is inside a Panel element; bPanelName means that panel's
            // Name child equals PanelName. Both are reset at each closing Panel tag that did not
            // match.
            bool bPanel = false;
            bool bPanelName = false;

            // The file is opened through Utility.StreamReader. Setting XmlResolver to null stops
            // the reader from fetching external resources such as DTDs.
            System.Xml.XmlTextReader xmlR = new System.Xml.XmlTextReader(MMICommon.Utility.StreamReader(XmlFile, "XML_KEY_PLACEHOLDER"));
            xmlR.XmlResolver = null;
            try
            {
                while (xmlR.Read())
                {
                    switch (xmlR.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (xmlR.Name == "Panel")
                                bPanel = true;
                            if (bPanel && xmlR.Name == "Name" && xmlR.ReadString() == PanelName)
                                bPanelName = true;

                            // The geometry of every Panel is read, whether it matches or not.
                            // Later panels overwrite these fields, so a result without a match can
                            // hold values from a non-matching panel.
                            if (bPanel)
                            {
                                // Numbers go through Utility.IntParseWithTrim. BorderStyle text
                                // "0" gives None, and any other text gives Fixed3D.
                                if (xmlR.Name == "Left")
                                    myPanelRect.Left = Utility.IntParseWithTrim(xmlR.ReadString());
                                else if (xmlR.Name == "Top")
                                    myPanelRect.Top = Utility.IntParseWithTrim(xmlR.ReadString());
                                else if (xmlR.Name == "Width")
                                    myPanelRect.Width = Utility.IntParseWithTrim(xmlR.ReadString());
                                else if (xmlR.Name == "Height")
                                    myPanelRect.Height = Utility.IntParseWithTrim(xmlR.ReadString());
                                else if (xmlR.Name == "BorderStyle")
                                    myPanelRect.PanelBorder = xmlR.ReadString().Trim() == "0" ? BorderStyle.None : BorderStyle.Fixed3D;

                            }
                            break;

                        case System.Xml.XmlNodeType.EndElement:
                            // The closing Panel tag decides the result. A matching panel is
                            // returned at once with DataValid true, so the first match in document
                            // order wins; otherwise both flags reset for the next Panel.
                            if (xmlR.Name == "Panel")
                            {
                                if (bPanelName)
                                {
                                    myPanelRect.DataValid = true;
                                    xmlR.Close();
                                    return myPanelRect;
                                }
                                else
                                {
                                    bPanel = false;
                                    bPanelName = false;
                                }
                            }
                            break;
                    }
                }
                // The end of the file was reached without a match, so DataValid is still false.
                return myPanelRect;
            }
            catch
            {
                // A read or parse error returns whatever was gathered so far, and DataValid is
                // still false.
                if (xmlR != null)
                    xmlR.Close();
                return myPanelRect;
            }
        }

        /// <summary>
        /// 取得XML中关于某个Object的Status
        /// </summary>
        /// <param name="XmlFile">配置档名称</param>
        /// <param name="PanelName">画面名称</param>
        /// <param name="ObjName">物件名称</param>
        /// <returns></returns>
        public static bool GetXmlObjectStatus(string XmlFile, string PanelName, string ObjName)
        {
            // The path is resolved through Paths.Res.RePath before the existence check.
            XmlFile = Paths.Res.RePath(XmlFile);

            if (!File.Exists(XmlFile))
                return false;//XML档不存在，故默认无法汇出

            // bPanelName is never reset once it is set. The first element named ObjName after the
            // matching Name is used, even if it sits in a later Panel.
            bool bPanel = false;
            bool bPanelName = false;

            string retData = "";
            System.Xml.XmlTextReader xmlR = new System.Xml.XmlTextReader(MMICommon.Utility.StreamReader(XmlFile,"XML_KEY_PLACEHOLDER"));
            xmlR.XmlResolver = null;
            try
            {
                while (xmlR.Read())
                {
                    System.Xml.XmlNodeType nType = xmlR.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        if (xmlR.Name == "Panel")
                            bPanel = true;
                        if (bPanel && xmlR.Name == "Name" && xmlR.ReadString() == PanelName)
                            bPanelName = true;
                        // Example: with PanelName "Main" and ObjName "Export", the element
                        // <Export> TRUE </Export> placed after <Name>Main</Name> is trimmed and
                        // compared with "TRUE" through Str.Equ.
                        if (bPanelName && xmlR.Name == ObjName)
                        {
                            retData = xmlR.ReadString().Trim();
                            xmlR.Close();
                            return (Str.Equ(retData, "TRUE")) ? true : false;

                        }
                    }

                }
                xmlR.Close();
                return false;//若未找到ObjName，亦默认回传为false;
            }
            catch
            {
                if (xmlR != null)
                    xmlR.Close();
                return false;//发生错误，故默认无法汇出
            }
        }

        /// <summary>
        /// 取得Xml中某节点下的子元素值
        /// </summary>
        /// <param name="XmlFile">配置档</param>
        /// <param name="NodeName">节点名称</param>
        /// <param name="SubName">子元素名称</param>
        /// <returns></returns>
        public static string GetXmlNodeSubValue(string XmlFile, string NodeName, string SubName)
        {
            XmlFile = Paths.Res.RePath(XmlFile);

            // beginNode is set by the first matching Name and never cleared, so the first SubName
            // element after that point is returned, wherever it is.
            bool beginNode = false;
            string elementName = "";
            string nameValue = "";
            string retData = "";

            // An empty string comes back for a missing file, an unmatched node or a read error.
            if (!File.Exists(XmlFile))
                return retData;

            System.Xml.XmlTextReader xmlR = new System.Xml.XmlTextReader(MMICommon.Utility.StreamReader(XmlFile, "XML_KEY_PLACEHOLDER"));
            xmlR.XmlResolver = null;
            try
            {
                while (xmlR.Read())
                {
                    System.Xml.XmlNodeType nType = xmlR.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        elementName = xmlR.Name;
                        if (elementName == "Name")
                        {
                            nameValue = xmlR.ReadString();
                            // A Name matches when it equals NodeName or contains ".NodeName["
                            // after its first character. For NodeName "Axis", "Main.Axis[1]"
                            // matches (IndexOf gives 4), but "Axis[1]" and "Main.Axis" do not.
                            if (nameValue.IndexOf("." + NodeName + "[") > 0 || nameValue == NodeName)
                                beginNode = true;
                        }
                        if (beginNode && elementName == SubName)
                        {
                            // The text is returned without trimming.
                            retData = xmlR.ReadString();
                            xmlR.Close();
                            return retData;
                        }
                    }

                }
                xmlR.Close();
                return retData;
            }
            catch
            {
                if (xmlR != null)
                    xmlR.Close();
                return retData;
            }
        }

        /// <summary>
        /// 取得Xml中的Attribute值,如<Mode "2RSPswd='4567'>中 2RSPswd即为Attribute
        /// </summary>
        /// <param name="XmlFile">配置档</param>
        /// <param name="NodeName">节点名称,如节点Mode</param>
        /// <param name="AttributeName">2RSPswd</param>
        /// <returns></returns>
        public static string GetXmlAttributeValue(string XmlFile, string NodeName, string AttributeName)
        {
            XmlFile = Paths.Res.RePath(XmlFile);

            // An empty string comes back for a missing file, an absent attribute or a read error.
            string retData = "";
            // 检查档案是否存在
            if (!File.Exists(XmlFile))
                return retData;

            System.Xml.XmlTextReader xmlR = new System.Xml.XmlTextReader(MMICommon.Utility.StreamReader(XmlFile, "XML_KEY_PLACEHOLDER"));
            xmlR.XmlResolver = null;

            try
            {
                while (xmlR.Read())
                {
                        System.Xml.XmlNodeType nType = xmlR.NodeType;
                        // The loop runs to the end of the file and visits every element named
                        // NodeName, so when several carry AttributeName, the last one wins.
                        if (nType == System.Xml.XmlNodeType.Element && xmlR.Name == NodeName)
                        {
                            while (xmlR.MoveToNextAttribute())
                            {
                                if (xmlR.Name == AttributeName)
                                    retData = xmlR.Value;
                            }

                        }
                }
                xmlR.Close();
                return retData;
            }
            catch
            {
                if(xmlR != null)
                    xmlR.Close();
                return retData;
            }
        }

        /// <summary>
        /// 自定义动作
        /// </summary>
        /// <param name="Action"></param>
        public static void CustomDefineAction(string Action)
        {
            string TempAct = Action;

            //去除头尾空白,且只响应大写动作指令
            TempAct = TempAct.Trim();
            // The text is uppercased before it is split, so values passed on, such as program
            // names, are uppercase too.
            TempAct = TempAct.ToUpper();
            int i;
            string TempDevValue;


            // Only the first '=' splits the text. For example, "assign_main = O1234" gives kind
            // ASSIGN_MAIN and value O1234.
            if ((i = TempAct.IndexOf("=")) >= 0)
            {
                string TempDevKind;
                TempDevKind = TempAct.Substring(0, i);
                TempDevKind = TempDevKind.Trim();
                TempDevValue = TempAct.Substring(i + 1, TempAct.Length - i - 1);
                TempDevValue = TempDevValue.Trim();

                switch (TempDevKind.ToUpper())
                {
                    case ("ASSIGN_MAIN"):
                        Cnc.AssignMainProgram(1, TempDevValue, 0, 1);
                        break;
                    case ("ASSIGN_MAIN_STORAGE"):
                        // The value names a storage slot, parsed by ComApi.AnalysisStorage. Only R
                        // and L slots are read as strings; any other type returns at once, which
                        // also skips the EXEC_ check below.
                        ComApi.Storage sto = ComApi.AnalysisStorage(TempDevValue);
                        string devValue;
                        switch (sto.type)
                        {
                            case ("R"):
                                devValue = Cnc.PLC.RRegister.GetString(sto.index);
                                break;
                            case "L":
                                devValue = Cnc.RegistryVar.GetString(sto.index);
                                break;

                            default:
                                return;
                        }
                        Cnc.AssignMainProgram(1, devValue, 0, 1);
                        break;
                    case ("EXECUTEBLOCK"):
                        Cnc.ExecuteBlocks(TempDevValue);
                        break;

                }

            }

            // This check runs after the '=' handling, not in place of it. For example, "EXEC_
            // tool" becomes TOOL and starts \DiskC\Shared\dotnet\TOOL.exe.
            if (TempAct.StartsWith("EXEC_"))  //执行function key 外挂程式
            {
                TempDevValue = TempAct.Substring(5, TempAct.Length - 5);//去除左边前端字元
                TempDevValue = TempDevValue.Trim(); //去除头尾空白

                //外挂的路径必须是绝对路径，寻找预设PlugIn码
                int ProcessResult = WinApi.CreateProcess(@"\DiskC\Shared\dotnet\" + TempDevValue + ".exe", "", (IntPtr)0, (IntPtr)0, 0, 0, (IntPtr)0, (IntPtr)0, (IntPtr)0, null);

                // A zero result from WinApi.CreateProcess counts as failure and is reported in a
                // message box. Nothing here waits for the started process.
                if (ProcessResult == 0)
                {
                    ShowMessageBox.Show(TempDevValue + ".EXE Load Fail", ResMap.Lookup("MMI::Diagnostic::Title"));
                }
            }
        }

        /// <summary>
        /// 執行自订指令SetDeviceStr的行为
        /// </summary>
        /// <param name="Action"></param>
        public static void CustomSetDeviceStr(string Action)
        {
            string TempAct = Action;

            //去除头尾空白,且只响应大写动作指令
            TempAct = TempAct.Trim();
            TempAct = TempAct.ToUpper();
            int i;

            // Without '=' nothing happens. The text before '=' must be at least one character: its
            // first letter is the storage kind and the rest is the index.
            if ((i = TempAct.IndexOf("=")) >= 0)
            {//字串资料处理
                string TempDevKind;
                string TempDevName;
                string TempDevValue;
                TempDevKind = TempAct.Substring(0, i);
                TempDevKind = TempDevKind.Trim();
                TempDevValue = TempAct.Substring(i + 1, TempAct.Length - i - 1);
                TempDevValue = TempDevValue.Trim();

                // Example: "R10 = R20" gives kind R, index 10 and source R20, so ChangeDevStr
                // copies the string stored at R20 into R10.
                TempDevName = TempDevKind.Substring(0, 1);
                TempDevKind = TempDevKind.Substring(1, TempDevKind.Length - 1);

                ChangeDevStr(TempDevName, TempDevKind, TempDevValue);
            }


        }

        /// <summary>
        /// 執行自订指令SetDeviceValue的行为
        /// </summary>
        /// <param name="Action"></param>
        public static void CustomSetDeviceValue(string Action)
        {
            string TempAct = Action;

            //去除头尾空白,且只响应大写动作指令
            TempAct = TempAct.Trim();
            TempAct = TempAct.ToUpper();
            int i;
            string TempDevKind;
            string TempDevName;
            string TempDevValue;

            // The forms below are tested one after another, not as an else chain, so a string that
            // fits several of them triggers each matching handler in turn.
            if ((i = TempAct.IndexOf("=")) >= 0)
            {//一般点位和寄存器处理
                TempDevKind = TempAct.Substring(0, i);
                TempDevKind = TempDevKind.Trim();
                TempDevValue = TempAct.Substring(i + 1, TempAct.Length - i - 1);
                TempDevValue = TempDevValue.Trim();

                // Example: "R5 = 100" calls ChangeDevValue("R", "5", "100"). "R5 = R6" copies the
                // value of R6, and "R5.3 = 1" sets bit 3 of R5.
                TempDevName = TempDevKind.Substring(0, 1);
                TempDevKind = TempDevKind.Substring(1, TempDevKind.Length - 1);

                ChangeDevValue(TempDevName, TempDevKind, TempDevValue);
            }

            // Example: "P12++" adds one to Cnc.Param[12] through AddDevValue; "--" works the same
            // way through MinusDevValue.
            if (TempAct.EndsWith("++"))
            {//+1的功能
                TempDevKind = TempAct.Substring(0, TempAct.Length - 2);
                TempDevKind = TempDevKind.Trim();

                TempDevName = TempDevKind.Substring(0, 1);
                TempDevKind = TempDevKind.Substring(1, TempDevKind.Length - 1);

                AddDevValue(TempDevName, TempDevKind);
            }
            if (TempAct.EndsWith("--"))
            {//-1的功能
                TempDevKind = TempAct.Substring(0, TempAct.Length - 2);
                TempDevKind = TempDevKind.Trim();

                TempDevName = TempDevKind.Substring(0, 1);
                TempDevKind = TempDevKind.Substring(1, TempDevKind.Length - 1);

                MinusDevValue(TempDevName, TempDevKind);
            }

            // Each keyword needs its trailing space. For example, "BLU @3" gives kind @ and index
            // 3 for BLUDevValue.
            if (TempAct.StartsWith("BLU "))
            {//BLU功能
                TempDevValue = TempAct.Substring(4, TempAct.Length - 4);
                TempDevValue = TempDevValue.Trim();

                TempDevName = TempDevValue.Substring(0, 1);
                TempDevValue = TempDevValue.Substring(1, TempDevValue.Length - 1);

                BLUDevValue(TempDevName, TempDevValue);
            }

            // ON writes 1 and OFF writes 0. In bit form, such as "ON R5.2", only bit 2 of R5
            // changes; otherwise the whole value is replaced.
            if (TempAct.StartsWith("ON "))
            {//ON功能
                TempDevValue = TempAct.Substring(3, TempAct.Length - 3);
                TempDevValue = TempDevValue.Trim();

                TempDevName = TempDevValue.Substring(0, 1);
                TempDevValue = TempDevValue.Substring(1, TempDevValue.Length - 1);

                ChangeDevValue(TempDevName, TempDevValue, "1");
            }
            if (TempAct.StartsWith("OFF "))  //OFF功能
            {
                TempDevValue = TempAct.Substring(4, TempAct.Length - 4);
                TempDevValue = TempDevValue.Trim();

                TempDevName = TempDevValue.Substring(0, 1);
                TempDevValue = TempDevValue.Substring(1, TempDevValue.Length - 1);

                ChangeDevValue(TempDevName, TempDevValue, "0");
            }
            // INV passes -1, which ChangeDevValue treats as a toggle only in bit form. "INV R5.0"
            // flips bit 0, while "INV R5" stores -1 in R5.
            if (TempAct.StartsWith("INV "))  //INV功能
            {
                TempDevValue = TempAct.Substring(4, TempAct.Length - 4);
                TempDevValue = TempDevValue.Trim();

                TempDevName = TempDevValue.Substring(0, 1);
                TempDevValue = TempDevValue.Substring(1, TempDevValue.Length - 1);

                ChangeDevValue(TempDevName, TempDevValue, "-1");
            }
        }

        /// <summary>
        /// 自定义密码检查
        /// </summary>
        /// <param name="Action"></param>
        public static bool CustomPasswordCheck(string Action)
        {
            string TempAct = Action;

            //去除头尾空白,且只响应大写动作指令
            TempAct = TempAct.Trim();
            TempAct = TempAct.ToUpper();
            int i;

            string TargetPassword = "";
            // An embedded assignment is applied only when the text before '=' starts with R. For
            // example, "R100=1234" stores 1234 in R100 before the prompt appears.
            if ((i = TempAct.IndexOf("=")) >= 0)
            {//一般点位和寄存器处理
                string TempDevKind;
                string TempDevName;
                string TempDevValue;
                TempDevKind = TempAct.Substring(0, i);
                TempDevKind = TempDevKind.Trim();
                TempDevValue = TempAct.Substring(i + 1, TempAct.Length - i - 1);
                TempDevValue = TempDevValue.Trim();

                if(TempDevKind.Substring(0, 1) == "R")
                {
                    TempDevName = TempDevKind.Substring(0, 1);
                    TempDevKind = TempDevKind.Substring(1, TempDevKind.Length - 1);
                    ChangeDevValue(TempDevName, TempDevKind, TempDevValue);
                }
            }

            // The expected password comes from the original, untrimmed Action. "R100" reads R100
            // and compares against its text; if that read throws, or the text does not start with
            // R, Action itself is the password. Action must not be empty.
            if (Str.Equ(Action.Substring(0, 1) , "R"))
            {
                string sN = Action.Substring(1, Action.Length - 1);
                try
                {
                    TargetPassword =
                        Cnc.PLC.RRegister[Utility.FastIntParse(sN)].ToString();
                }
                catch(Exception eErr)
                {
                    TargetPassword = Action;
                }
            }
            else
            {
                TargetPassword = Action;
            }

            // Input is masked with '*'. The mask is cleared with (char)0 on the success path and
            // on the failure path.
            InputBox.SetPasswordChar('*');

            if (InputBox.Show(ResMap.Lookup("MMI::Parameter::PassInputHint"), ResMap.Lookup("MMI::Custom::Title"), "")
                == DialogResult.OK)
            {
                // Returns true only when the dialog returns OK and the entry equals the target
                // exactly. A wrong entry shows an error message; cancelling returns false with no
                // message.
                if (InputBox.InputValue == TargetPassword)
                {
                    InputBox.SetPasswordChar((char)0);
                    return true;
                }
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::PasswordError"), ResMap.Lookup("MMI::Custom::Title"));
            }
            InputBox.SetPasswordChar((char)0);

            return false;
        }

        #region Pocess Password and execute action
        /// <summary>
        /// Resolves a storage reference to text: "R12" returns the value of R12 as a string. An
        /// empty input or a non-numeric tail gives an empty string. An index of zero or below, or a
        /// first letter other than R, returns the trimmed input unchanged, e.g. "R0" or "X5".
        /// </summary>
        public static string ProcessCycFileName(string Storage)
        {
            string TempStorage = Storage.Trim();
            int Index = -1;
            try
            {
                Index = Convert.ToInt32(TempStorage.Substring(1));
            }
            catch
            {
                TempStorage = "";
            }

            if (Index > 0)//防止数据超出表列范围
            {
                switch (TempStorage[0])
                {
                    case 'R':
                        TempStorage = Cnc.PLC.RRegister[Index].ToString();
                        break;
                }
            }

            return TempStorage;
        }
        #endregion
        /// <summary>
        /// 根据不同机床类型，替换相应按键菜单
        /// </summary>
        /// <param name="fenuname"></param>
        /// <param name="machineType"></param>
        public static void ChangeFenuDependOnType(string fenuname, int machineType)
        {
            // machineType 0 picks the menu by open file type: "Main" becomes Main_Mill for
            // MillType and Main_Lathe otherwise. machineType 1 appends an underscore and
            // Cnc.OptionProtect.Machine. Any other value leaves the bar as it is.
            switch (machineType)
            {
                case 0:  //车床的时候起作用
                    if(MMIConfig.OpenFileType == MMIConfig.EOpenFileType.MillType)
                        Fbr_FunctionKey.LinkTo(fenuname + "_Mill");
                    else
                        Fbr_FunctionKey.LinkTo(fenuname + "_Lathe");
                    break;
                case 1:   //铣床的时候起作用
                    Fbr_FunctionKey.LinkTo(fenuname + "_" + Cnc.OptionProtect.Machine);
                    break;
            }
        }

        /// <summary>
        /// 改变Btn属性设置
        /// </summary>
        /// <param name="btnName"></param>
        /// <param name="btnAttr"></param>
        /// <param name="btnAttrValue"></param>
        public static void ChangeFenuBtnAttr(string btnName, string btnAttr, string btnAttrValue)
        {
            // The attribute name is matched case-insensitively; an unknown name returns without
            // changing anything.
            switch (btnAttr.ToLower())
            {
                case "backcolor":   //背景色
                    {
                        // Colors are given as "R,G,B", e.g. "255,0,0" for red. Fewer than three
                        // parts throws, because the array is indexed directly.
                        string[] ColorValues = btnAttrValue.Split(",".ToCharArray());
                        Fbr_FunctionKey.Button[btnName].BackColor = Color.FromArgb(Utility.FastIntParse(ColorValues[0]), Utility.FastIntParse(ColorValues[1]), Utility.FastIntParse(ColorValues[2]));
                    }
                    break;
                case "caption":   //标题
                    // The STR:: prefix is tested case-insensitively, but the key after it keeps
                    // its case. For example, "str::MMI::Custom::Title" looks up MMI::Custom::Title
                    // in ResMap.
                    if (btnAttrValue.ToUpper().StartsWith("STR::"))
                        Fbr_FunctionKey.Button[btnName].Caption = ResMap.Lookup(btnAttrValue.Substring(5));
                    else
                        Fbr_FunctionKey.Button[btnName].Caption = btnAttrValue;
                    break;
                case "enabled":   //是否可用
                    // Boolean attributes go through Convert.ToBoolean, which accepts only True or
                    // False in any letter case and throws on anything else.
                    Fbr_FunctionKey.Button[btnName].Enabled = Convert.ToBoolean(btnAttrValue);
                    break;
                case "forecolor":   //文字颜色
                    {
                        string[] ColorValues = btnAttrValue.Split(",".ToCharArray());
                        Fbr_FunctionKey.Button[btnName].ForeColor = Color.FromArgb(Utility.FastIntParse(ColorValues[0]), Utility.FastIntParse(ColorValues[1]), Utility.FastIntParse(ColorValues[2]));
                    }
                    break;
                case "holddown":   //是否按下
                    Fbr_FunctionKey.Button[btnName].HoldDown = Convert.ToBoolean(btnAttrValue);
                    break;
                case "lighton":   //指示灯是否亮
                    Fbr_FunctionKey.Button[btnName].LightOn = Convert.ToBoolean(btnAttrValue);
                    break;
                case "picture":   //图片名
                    Fbr_FunctionKey.Button[btnName].Picture = btnAttrValue;
                    break;
                case "userlevel":   //锁码
                    Fbr_FunctionKey.Button[btnName].UserLevel  = Utility.FastIntParse(btnAttrValue);
                    break;
                case "visible":   //是否可见
                    Fbr_FunctionKey.Button[btnName].Visible = Convert.ToBoolean(btnAttrValue);
                    break;
                case "actions":   //动作
                    Fbr_FunctionKey.Button[btnName].Actions = btnAttrValue;
                    break;
                case "action":   //动作
                    Fbr_FunctionKey.Button[btnName].Action = btnAttrValue;
                    break;
                case "link":   //连结
                    Fbr_FunctionKey.Button[btnName].Link = btnAttrValue;
                    break;
                default:
                    return;
            }
        }

        #region Parse Actions
        /// <summary>
        /// Appends to szCommands the actions or link carried by strCandidator items tagged with
        /// szOption, joining every entry with ';'. An ACN: item adds each of its comma-separated
        /// actions; a LNK: item adds LNK_ plus the target.
        /// </summary>
        public static void ParseActions(string[] strCandidator, string szOption, ref string szCommands)
        {
            int nPos = -1;
            for (int i = 0; i < strCandidator.Length; ++i)
            {
                string szItem = strCandidator[i];

                // The search covers only the first 4 + szOption.Length characters, so the tag must
                // start the item, and each item must be at least that long or IndexOf throws. For
                // example, szOption "F1" with item "F1ACN:A,B" gives nPos 0 and parameters "A,B".
                if ((nPos = szItem.IndexOf(szOption + "ACN:", 0, 4 + szOption.Length)) != -1)
                {
                    string szParams = szItem.Substring(nPos + 4 + szOption.Length, szItem.Length - 4 - szOption.Length);
                    string[] strActionCandidator = szParams.Split(",".ToCharArray());

                    byte nCountOfActions = 0;
                    // A ';' goes before new entries only when szCommands already holds something.
                    // Starting from "X", the item "F1ACN:A,B" yields "X;A;B".
                    if (szCommands.Length != 0) szCommands += ";";
                    foreach (string szAction in strActionCandidator)
                    {
                        szCommands += szAction;
                        ++nCountOfActions;
                        // No separator is added after the last action, so no trailing ';' is left.
                        if (strActionCandidator.Length != nCountOfActions)
                        {
                            szCommands += ";";
                        }
                    }
                }
                else if ((nPos = szItem.IndexOf(szOption + "LNK:", 0, 4 + szOption.Length)) != -1)
                {
                    // Example: "F1LNK:Page2" appends LNK_Page2.
                    string szLink = szItem.Substring(nPos + 4 + szOption.Length, szItem.Length - 4 - szOption.Length);

                    if (szCommands.Length != 0) szCommands += ";";
                    szCommands += "LNK_" + szLink;
                }

            }
        }
        #endregion
        #region Device's operation
        /// <summary>
        /// Resolves text that is either a literal integer or a storage reference. A leading digit,
        /// '+' or '-' means a number parsed by Utility.FastIntParse; any other first character is
        /// the storage kind and the rest is its index. "R20" reads R20 and "-5" gives -5; empty
        /// text or any exception gives 0.
        /// </summary>
        internal static int GetDevValue(string DevValue)
        {
            try
            {
                DevValue = DevValue.Trim();
                if (DevValue.Length == 0)
                    return 0;

                string TempDevValue = DevValue.Substring(0, 1);
                char TempChar = Convert.ToChar(TempDevValue);
                if ((TempChar >= '0' && TempChar <= '9') || TempChar == '+' || TempChar == '-')
                {
                    return Utility.FastIntParse(DevValue);
                }
                else
                {
                    string TempDevName = DevValue.Substring(1, DevValue.Length - 1);//去除左边一个字元,例:PT500 -> T500
                    return GetDevValue(TempDevValue, TempDevName);
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads one stored value as an int for kinds R, P, @, # and L, with the kind compared
        /// case-insensitively; any other kind gives 0. No exceptions are caught here, unlike the
        /// one-argument overload.
        /// </summary>
        internal static int GetDevValue(string szStorageType, string szIndex)
        {
            int nGivenIndex = Utility.FastIntParse(szIndex);
            switch (szStorageType.ToUpper())
            {
                case "R":
                    {
                        //Check if given value is a bit value, xx.yy
                        // NOTE: this may cause the program something like index out of range because it cannot parse the correct int because the invalid format
                        string[] strF = szIndex.Split(".".ToCharArray());
                        // Only R accepts the bit form "xx.yy". For example, "10.3" builds mask 8
                        // and returns 1 if bit 3 of R10 is set, else 0.
                        if (strF.Length > 1)    //This means given value contains the bit value .yy
                        {
                            int nPos = Utility.FastIntParse(strF[0]);
                            int yy = Utility.FastIntParse(strF[1]);
                            int N = 1 << yy;
                            int regVal = Cnc.PLC.RRegister[nPos];
                            if ((regVal & N) == N)
                            {
                                return 1;
                            }
                            return 0;
                        }
                        return Cnc.PLC.RRegister[nGivenIndex];
                    }
                case "P":
                    return Cnc.Param[nGivenIndex];
                case "@":
                    // Global and system variables go through Convert.ToInt32, and system variables
                    // are always read with first index 1.
                    return Convert.ToInt32(Cnc.GlobalVar[nGivenIndex]);
                case "#":
                    return Convert.ToInt32(Cnc.SystemVar[1,nGivenIndex]);
                case "L":
                    return Cnc.RegistryVar[nGivenIndex];
            }
            return 0;
        }

        /// <summary>
        /// Reads the string stored at a reference such as "R5", for kinds R, @ and L. Empty input,
        /// any other kind or any exception gives an empty string.
        /// </summary>
        internal static string GetDevStr(string DevValue)
        {
            string TempDevKind;
            string TempDevName;
            int TempIdx = 0;

            try
            {
                #region 把传进来的字串分处理
                DevValue = DevValue.Trim();
                if (DevValue.Length == 0) return "";

                TempDevKind = DevValue.Substring(0, 1);
                TempDevName = DevValue.Substring(1, DevValue.Length - 1);
                TempIdx = Utility.FastIntParse(TempDevName);
                #endregion

                switch (TempDevKind.ToUpper())
                {
                    case "R":
                        return Cnc.PLC.RRegister.GetString(TempIdx);

                    case "@":
                        return Cnc.GlobalVar.GetString(TempIdx);

                    case "L":
                        return Cnc.RegistryVar.GetString(TempIdx);

                    default:
                        return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes DevValue into storage kind DevKind at DevName. DevValue is resolved by
        /// GetDevValue, so it may be a number or another storage reference. Kinds are compared
        /// exactly and must already be uppercase; unknown kinds change nothing, and exceptions are
        /// swallowed.
        /// </summary>
        internal static void ChangeDevValue(string DevKind, string DevName, string DevValue)
        {
            int pos;
            int bitValue;
            int TmpInt = 0;

            try
            {
                // A dot in DevName selects a single bit: "5.2" means bit 2 of index 5.
                if ((pos = DevName.IndexOf(".")) == -1)
                {
                    int TempDevValue;
                    TempDevValue = GetDevValue(DevValue);
                    switch (DevKind)
                    {
                        case ("R"):
                            Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = TempDevValue;
                            break;
                        case ("P"):
                            Cnc.Param[Utility.FastIntParse(DevName)] = TempDevValue;
                            break;
                        case ("@"):
                            Cnc.GlobalVar[Utility.FastIntParse(DevName)] = TempDevValue;
                            break;
                        case ("#"):
                            Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = TempDevValue;
                            break;
                        case ("L"):
                            Cnc.RegistryVar[Utility.FastIntParse(DevName)] = TempDevValue;
                            break;

                        default:
                            break;
                    }

                }
                else//存取某暂存器的某个位元
                {
                    //1. get blit value
                    //2. get actual value of the bit no.
                    //3. set the value at the specified pos into 0 or 1 or invert its actual value
                    //4. assign the new value

                    

                    int regNo;
                    int blitNo;

                    regNo = Utility.FastIntParse(DevName.Substring(0, pos));
                    blitNo = Utility.FastIntParse(DevName.Substring(pos + 1, DevName.Length - pos - 1));


                    // The bit is changed by read-modify-write: the whole value is read, one bit
                    // changes and the whole value is written back, so other bits keep their state.
                    // An unknown kind leaves TmpInt at 0 and writes nothing.
                    switch (DevKind)
                    {
                        case ("R"):
                            TmpInt = Cnc.PLC.RRegister[regNo];
                            break;
                        case ("P"):
                            TmpInt = Cnc.Param[regNo];
                            break;
                        case ("@"):
                            TmpInt = Utility.FastIntParse(Cnc.GlobalVar[regNo].ToString());
                            break;
                        case ("#"):
                            TmpInt = Utility.FastIntParse(Cnc.SystemVar[1, regNo].ToString());
                            break;
                        case ("L"):
                            TmpInt = Cnc.RegistryVar[regNo];
                            break;
                    }

                    // Example: bit 2 gives mask 4. A positive value sets the bit, so a register
                    // holding 1 becomes 5; zero clears it; a negative value, such as -1 from INV,
                    // flips its current state.
                    bitValue = 1 << blitNo;
                    int num = GetDevValue(DevValue);
                    if (num > 0)//Set the value into 1
                    {
                        TmpInt |= bitValue;
                    }
                    else if (num == 0)//Set the value into 0
                    {
                        TmpInt &= ~bitValue;
                    }
                    else if ((TmpInt & bitValue) == bitValue)//reverse the value
                        TmpInt &= ~bitValue;
                    else
                        TmpInt |= bitValue;

                    switch (DevKind)
                    {
                        case ("R"):
                            Cnc.PLC.RRegister[regNo] = TmpInt;
                            break;
                        case ("P"):
                            Cnc.Param[regNo] = TmpInt;
                            break;
                        case ("@"):
                            Cnc.GlobalVar[regNo] = TmpInt;
                            break;
                        case ("#"):
                            Cnc.SystemVar[1, regNo] = TmpInt;
                            break;
                        case ("L"):
                            Cnc.RegistryVar[regNo] = TmpInt;
                            break;
                    }

                }
            }
            catch
            { }
        }
        /// <summary>
        /// Copies the string found at DevValue, a reference such as "R20" resolved by GetDevStr,
        /// into kind R, @ or L at index DevName. An empty source is stored as a single space. A
        /// DevValue whose first letter is not R, @ or L always gives an empty source.
        /// </summary>
        internal static void ChangeDevStr(string DevKind, string DevName, string DevValue)
        {
            try
            {
                string TempDevValue = GetDevStr(DevValue);
                if (TempDevValue.Length == 0)
                    TempDevValue = " ";
                switch (DevKind)
                {
                    case ("R"):
                        Cnc.PLC.RRegister.PutString(Utility.FastIntParse(DevName), TempDevValue);
                        break;
                    case ("@"):
                        Cnc.GlobalVar.PutString(Utility.FastIntParse(DevName), TempDevValue);
                        break;
                    case ("L"):
                        Cnc.RegistryVar.PutString(Utility.FastIntParse(DevName), TempDevValue);
                        break;

                    default:
                        break;
                }


            }
            catch
            { }
        }
        /// <summary>
        /// Adds one to the value at DevName for kinds R, P, @, # and L. No exceptions are caught
        /// here, so a bad index or kind text reaches the caller.
        /// </summary>
        internal static void AddDevValue(string DevKind, string DevName)
        {
            switch (DevKind)
            {
                case ("R"):
                    Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] + 1;
                    break;
                case ("P"):
                    Cnc.Param[Utility.FastIntParse(DevName)] = Cnc.Param[Utility.FastIntParse(DevName)] + 1;
                    break;
                case ("@"):
                    Cnc.GlobalVar[Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.GlobalVar[Utility.FastIntParse(DevName)] )+ 1;
                    break;
                case ("#"):
                    Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.SystemVar[1, Utility.FastIntParse(DevName)] )+ 1;
                    break;
                case ("L"):
                    Cnc.RegistryVar[Utility.FastIntParse(DevName)] = Cnc.RegistryVar[Utility.FastIntParse(DevName)] + 1;
                    break;

                default:
                    break;
            }

        }
        /// <summary>
        /// Works like AddDevValue but subtracts one, with the same kinds and no exception handling.
        /// </summary>
        internal static void MinusDevValue(string DevKind, string DevName)
        {
            switch (DevKind)
            {
                case ("R"):
                    Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] - 1;
                    break;
                case ("P"):
                    Cnc.Param[Utility.FastIntParse(DevName)] = Cnc.Param[Utility.FastIntParse(DevName)] - 1;
                    break;
                case ("@"):
                    Cnc.GlobalVar[Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.GlobalVar[Utility.FastIntParse(DevName)] )- 1;
                    break;
                case ("#"):
                    Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.SystemVar[1, Utility.FastIntParse(DevName)]) - 1;
                    break;
                case ("L"):
                    Cnc.RegistryVar[Utility.FastIntParse(DevName)] = Cnc.RegistryVar[Utility.FastIntParse(DevName)] - 1;
                    break;

                default:
                    break;
            }

        }
        /// <summary>
        /// Acts only on global variables (@): the value is multiplied by 0.1 raised to
        /// Cnc.Param[17] + 1. With Param[17] = 2, a value of 1500 becomes 1.5. Other kinds are
        /// ignored, and exceptions inside the calculation are swallowed.
        /// </summary>
        internal static void BLUDevValue(string DevKind, string DevName)
        {
            int idx;
            double dCalcValue;
            switch (DevKind)
            {
                case ("@"):
                    idx = Cnc.Param[17];
                    try
                    {
                        dCalcValue = Convert.ToDouble(Cnc.GlobalVar[Utility.FastIntParse(DevName)]);
                        dCalcValue *= Math.Pow((double)0.1, (double)(idx + 1));
                        Cnc.GlobalVar[Utility.FastIntParse(DevName)] = dCalcValue;
                    }
                    catch(Exception err )
                    { }
                    break;
            }
        }
        #endregion
    }
}
