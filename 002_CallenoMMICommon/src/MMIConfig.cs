/*
 * Merges several XML configuration files into one in-memory list of leaf path/value pairs, and
 * exposes typed settings for the display screens that are read from that list. Init must run
 * first. It adds one product file per product root, clears the list and loads the standard file,
 * whose leaves define the set of known keys. It then lets the product, maker and customer files,
 * in that order, overwrite the values of keys already listed. The static properties look a key up
 * with GetValue and fall back to a fixed default when the key is missing or cannot be parsed.
 * Writes go straight to files through ModifyNodeInfo, PutKeyValue and DeleteNode, and the nested
 * ConfigInfo keeps a separate computer-info and network-place store in its own file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Calleno.OpenCNC;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    //--------------Extendable-----===========--------------//
    public class MMIConfig
    {

        /// <summary>
        /// Must run before any property is read, because every property reads only the cached list.
        /// The cache is rebuilt from all four layers on each call.
        /// </summary>
        public static void Init()
        {
            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                // One candidate file per product root, at Common\MMIConfig.xml under that root. A
                // root without the file costs nothing, since loading skips missing files.
                m_szPrdCfgFiles.Add(Paths.Res.Prd.Roots[i] + "\\Common\\MMIConfig.xml");
            }
            // Clearing matters because the standard pass only appends. Without it, a second Init
            // would leave old entries ahead of the new ones, and GetValue returns the first match.
            m_NodeInfo.Clear();
            //Load
            LoadItemAndValue();
        }

        /// <summary>
        /// Looks up the key "&lt;screen&gt;/isPreLoad" in the cache, so szScreen "Scr_Monitor"
        /// checks "Scr_Monitor/isPreLoad". Only a value that Str.Equ matches with "TRUE" gives
        /// true; a missing key gives false.
        /// </summary>
        public static bool isPreLoad(string szScreen)
        {
            string szNodePath = szScreen + "/isPreLoad";

            if (GetValue(szNodePath).bExist && Str.Equ(GetValue(szNodePath).szValue, "TRUE"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //只讀取單一檔案時使用。
        public static AttriInfo GetSingleNodeInfoFromFiles(string szXPath)
        {
            // Reads the files directly instead of the cache, so it sees keys that exist only in an
            // override file and values written since Init. The order is: customer file, then maker
            // file, then the first product file in list order that has the node, and finally the
            // standard file. szXPath is relative to the MMIConfig element, e.g.
            // "Common/Fenubar/FontSize". Each hit parses the file twice, once to test and once to
            // fetch.
            AttriInfo attriinfo;
            attriinfo.bExist = false;
            attriinfo.szValue = "";
            if (GetKeyValue(m_szCustomCfgFile, szXPath).bExist)
            {
                attriinfo = GetKeyValue(m_szCustomCfgFile, szXPath);
            }
            else if (GetKeyValue(m_szMakerCfgFile, szXPath).bExist)
            {
                attriinfo = GetKeyValue(m_szMakerCfgFile, szXPath);
            }
            else if (m_szPrdCfgFiles.Count != 0)
            {
                for (int i = 0; i < m_szPrdCfgFiles.Count; i++)
                {
                    if (GetKeyValue(m_szPrdCfgFiles[i], szXPath).bExist)
                    {
                        attriinfo = GetKeyValue(m_szPrdCfgFiles[i], szXPath);
                        break;
                    }
                }
            }
            // The standard file is consulted only when none of the override files had the node.
            // When nothing matches, the result keeps bExist false and an empty value.
            if (!attriinfo.bExist && GetKeyValue(m_szStdCfgFile, szXPath).bExist)
            {
                attriinfo = GetKeyValue(m_szStdCfgFile, szXPath);
            }
            return attriinfo;
        }
        //Modify
        public static void ModifyNodeInfo(string szKeyPath, string szKeyValue)
        {
            // Only a key the cache already holds is changed. The matching entry is replaced and
            // the customer file is updated through PutKeyValue, which creates the element path
            // there if needed. A key not in the cache is neither cached nor written. Because the
            // customer layer loads last, the written value also survives the next Init.
            NodeInfo t_NodeInfo = new NodeInfo();
            t_NodeInfo.szPpath = "";
            t_NodeInfo.szValue = "";
            for (int i = 0; i < MMIConfig.m_NodeInfo.Count; i++)
            {
                if (Str.Equ(MMIConfig.m_NodeInfo[i].szPpath, szKeyPath))
                {
                    t_NodeInfo.szPpath = szKeyPath;
                    t_NodeInfo.szValue = szKeyValue;
                    MMIConfig.m_NodeInfo[i] = t_NodeInfo;
                    // The cached path is split on '/' into element names, so
                    // "Common/Fenubar/FontSize" becomes three keys that PutKeyValue resolves under
                    // the MMIConfig root.
                    PutKeyValue(m_szCustomCfgFile, MMIConfig.m_NodeInfo[i].szPpath.Split('/'), szKeyValue);
                    break;
                }
            }
        }
        //Remove
        public static void DeleteNode(string szFilepath, string szXPath)
        {
            // Uses the shared m_config_document, replacing whatever the load routines left in it.
            // The file must exist and have an MMIConfig element at its top, because the path is
            // resolved from that element.
            m_config_document.Load(szFilepath);
            m_config_root = GetChildNodes(m_config_document, "MMIConfig");

            // Passing "MMIConfig" empties the root, removing every child and attribute, while the
            // file keeps the empty root element.
            if (Str.Equ(szXPath, "MMIConfig"))
            {
                m_config_root.RemoveAll();
            }
            else
            {
                // Any other path is relative to the root, and only the first matching node is
                // removed. A path that matches nothing leaves the document as loaded, and it is
                // still saved back.
                m_config_root = m_config_root.SelectSingleNode(szXPath);

                if (m_config_root != null)
                {
                    m_config_root.ParentNode.RemoveChild(m_config_root);
                }
            }

            m_config_document.Save(szFilepath);
        }

        //---Node procession Function---//
        public static XmlNode GetChildNodes(XmlNode xNode, string szTag)
        {
            // Returns the first direct child whose name Str.Equ matches szTag, or null; deeper
            // descendants are not searched. Given a document, this reaches the MMIConfig root
            // element.
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode _node = xNode.ChildNodes[i];
                if (Str.Equ(_node.Name, szTag))
                    return _node;
            }
            return null;
        }
        /// <summary>
        /// Returns the direct child at index nNodeNo. The recursive walkers below always pass an
        /// index below ChildNodes.Count. The array built here only ever holds that one node.
        /// </summary>
        public static XmlNode GetChildNodes(XmlNode xNode, int nNodeNo)
        {
            if (nNodeNo <= xNode.ChildNodes.Count)
            {
                XmlNode[] xCfgNode = new XmlNode[xNode.ChildNodes.Count];
                xCfgNode[nNodeNo] = xNode.ChildNodes[nNodeNo];
                return xCfgNode[nNodeNo];
            }
            return null;
        }

        /// <summary>
        /// Loads the file into myDocument and returns its MMIConfig element. When the file is
        /// missing, a new MMIConfig element is created from myDocument but not attached, and
        /// PutKeyValue attaches it before saving. A file whose top element has another name yields
        /// null.
        /// </summary>
        public static XmlNode open_config_xmlfile(XmlDocument myDocument, string szXmlFilePath)
        {
            if (!File.Exists(szXmlFilePath))
            {
                return myDocument.CreateElement("MMIConfig");
            }

            myDocument.Load(szXmlFilePath);
            return GetChildNodes(myDocument, "MMIConfig");
        }

        /// <summary>
        /// Sets the text of /MMIConfig/&lt;key1&gt;/.../&lt;keyN&gt; in szFileName, creating any
        /// missing elements of that path, and saves the file. szKeyPath needs at least one key. The
        /// cache is not touched, so GetValue keeps the old value until ModifyNodeInfo updates the
        /// entry or Init runs again.
        /// </summary>
        public static void PutKeyValue(string szFileName, string[] szKeyPath, string szKeyValue)
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities.
            document.XmlResolver = null;
            XmlNode family;
            XmlNode xmlManager = null;
            XmlNode root = null;

            string szXPath = "/" + "MMIConfig";
            string XPath = szXPath;
            string Child = "";


            if (document == null) return;

            family = open_config_xmlfile(document, szFileName);
            root = family;

            if (family != null)
            {

                // Walks the keys in order, extending the absolute XPath one element at a time.
                // root ends on the deepest element found and XPath records its path, while each
                // key whose path is not found is added to Child.
                foreach (string szKey in szKeyPath)
                {

                    szXPath = szXPath + "/" + szKey;
                    xmlManager = family.SelectSingleNode(szXPath);

                    if (xmlManager != null) //node exist
                    {
                        root = xmlManager;
                        XPath = szXPath;
                    }
                    else
                    {
                        // Example: keys Common, Fenubar, FontSize against a file holding only
                        // /MMIConfig/Common leave root on Common, XPath as "/MMIConfig/Common" and
                        // Child as "/Fenubar/FontSize".
                        Child = Child + "/" + szKey;
                    }
                }
                //------excute----//
                if (XPath == szXPath) //Modify
                {
                    xmlManager.InnerText = szKeyValue;
                    document.Save(szFileName);
                    return;
                }
                //Add,Create
                string[] Sets = Child.Substring(1).Split('/');
                XmlNode[] xmltools = new XmlNode[Sets.Length];

                // Each new element is attached under the previous one, building a chain that is
                // not yet part of the document.
                for (int i = 0; i < Sets.Length; i++)
                {
                    xmltools[i] = document.CreateElement(Sets[i]); //Create

                    if (i > 0) //Combination
                        xmltools[i - 1].AppendChild(xmltools[i]);
                }

                // Only the deepest new element gets the value. The chain is then hung under the
                // deepest existing element; in the example, FontSize holds the value under a new
                // Fenubar inside Common.
                xmltools[xmltools.Length - 1].InnerText = szKeyValue;
                root.AppendChild(xmltools[0]);
                // For a file that did not exist, family is the detached MMIConfig element from
                // open_config_xmlfile. It must become the document element, or the new elements
                // would not be in the saved document.
                if (!File.Exists(szFileName))
                    document.AppendChild(family);
                document.Save(szFileName);
            }
        }

        /// <summary>
        /// Starts from \Windows and takes the FontPath registry value when it is non-empty and
        /// different. On an ARM platform the result is always \DiskC\Fonts, whatever the registry
        /// holds. Equals here is the static object.Equals, which compares the strings ordinally.
        /// </summary>
        public static string SysFontPath
        {
            get
            {
                string szSysFontPath = @"\Windows";
                //************************//
                string szExtFontPath = @"\DiskC\Fonts";
                string szChkFontPath = getCE_HKLM_RegString("Software\\Microsoft\\FontPath", "FontPath");

                if (!Equals(szSysFontPath, szChkFontPath) && !Equals("", szChkFontPath))
                {
                    szSysFontPath = szChkFontPath;
                }
                if (Platform.isARM)
                {
                    szSysFontPath = szExtFontPath;
                }
                return szSysFontPath;
            }
        }

        /// <summary>
        /// Default is 9. The older key Common/FenubarFontSize is applied first and the newer
        /// Common/Fenubar/FontSize second, so the newer one wins when both exist. A value that
        /// Convert.ToSingle cannot parse under the current culture is ignored and the previous
        /// step's value stays. Example: old key "10" and new key "abc" give 10.
        /// </summary>
        public static float nFenubarFontSize
        {
            get
            {
                float fFenubarsize = 9f;
                if (GetValue("Common/FenubarFontSize").bExist) // Compatible to old key.
                {
                    try
                    { fFenubarsize = Convert.ToSingle(GetValue("Common/FenubarFontSize").szValue); }
                    catch
                    { }
                }

                if (GetValue("Common/Fenubar/FontSize").bExist)
                {
                    try
                    { fFenubarsize = Convert.ToSingle(GetValue("Common/Fenubar/FontSize").szValue); }
                    catch
                    { }
                }
                return fFenubarsize;
            }
        }

        /// <summary>
        /// This and the Fenubar string settings that follow return the raw configured text, or an
        /// empty string when the key is absent. Nothing here validates or interprets the text.
        /// </summary>
        public static string FenubarAlignment
        {
            get
            {
                if (GetValue("Common/Fenubar/Alignment").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/Alignment").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarButton3D
        {
            get
            {
                if (GetValue("Common/Fenubar/Button3D").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/Button3D").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarLevel3D
        {
            get
            {
                if (GetValue("Common/Fenubar/Level3D").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/Level3D").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarNoFunc
        {
            get
            {
                if (GetValue("Common/Fenubar/NoFunc").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/NoFunc").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarNoLR
        {
            get
            {
                if (GetValue("Common/Fenubar/NoLR").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/NoLR").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarBigLR
        {
            get
            {
                if (GetValue("Common/Fenubar/BigLR").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/BigLR").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        public static string FenubarTextOverPic
        {
            get
            {
                if (GetValue("Common/Fenubar/TextOverPic").bExist)
                {
                    try
                    { return GetValue("Common/Fenubar/TextOverPic").szValue; }
                    catch
                    { }
                }
                return "";
            }
        }
        /// <summary>
        /// Fixed values, not read from configuration. ExtFontFolder equals the path SysFontPath
        /// returns on ARM, and FontFilesFilter is a semicolon-separated list of wildcard patterns.
        /// </summary>
        public static string ExtFontFolder
        {
            get { return @"\DiskC\Fonts"; }
        }
        public static string FontFilesFilter
        {
            get { return "*.ttf;*.ac3;*.ttc"; }
        }

        public static string DefAppFontType
        {
            get
            {
                return "Times New Roman";
            }
        }

        /// <summary>
        /// Has three outcomes. With no Common/ExtTxtFont/FontName key, it returns the name in the
        /// else branch. A FontName whose FontFile exists under SysFontPath is returned as
        /// configured. Otherwise the fallback name is used. Example: FontName present but FontFile
        /// absent makes the checked path SysFontPath plus a trailing backslash; File.Exists reports
        /// false, so the fallback name is returned.
        /// </summary>
        public static string ProgFontType
        {
            get
            {//Right Meaning...2008/7/8
                if (GetValue("Common/ExtTxtFont/FontName").bExist)
                {
                    if (File.Exists(MMIConfig.SysFontPath + @"\" + GetValue("Common/ExtTxtFont/FontFile").szValue))
                    {
                        return GetValue("Common/ExtTxtFont/FontName").szValue;
                    }
                    else
                    {
                        return "Times New Roman";
                    }
                }
                else
                {
                	return "MONACO";
                }
            }
        }
        
        /// <summary>
        /// Returns the configured file name or the built-in one, without checking that the file
        /// exists. ProgFontType does check that.
        /// </summary>
        public static string ProgFontFile
        {
            get
            {
                if (GetValue("Common/ExtTxtFont/FontFile").bExist)
                {
                    try
                    { return GetValue("Common/ExtTxtFont/FontFile").szValue; }
                    catch
                    { }
                }

                return "MONACO.ttf";

            }
        }

        /// <summary>
        /// The configured text replaces the whole built-in wildcard list; the two are not merged.
        /// </summary>
        public static string ScrMonitor_FileType
        {
            get
            {
                if (GetValue("Scr_Monitor/Scr_FileSel/Filter").bExist)
                {
                    try
                    { return GetValue("Scr_Monitor/Scr_FileSel/Filter").szValue; }
                    catch
                    { }
                }

                return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
            }
        }

        /// <summary>
        /// Same list shape and default as ScrMonitor_FileType, but read from the file manager's own
        /// key, so the two screens can be set independently.
        /// </summary>
        public static string ScrFilemgr_FileType
        {
            get
            {
                if (GetValue("Scr_FileMgr/OB_FileList/Filter").bExist)
                {
                    try
                    { return GetValue("Scr_FileMgr/OB_FileList/Filter").szValue; }
                    catch
                    { }
                }

                return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
            }
        }

        /// <summary>
        /// Only the exact text "1" selects the lathe type, compared with ordinal == rather than
        /// Str.Equ. Any other value, or no key, gives the mill type.
        /// </summary>
        public static EOpenFileType OpenFileType
        {
            get
            {
                if (GetValue("Common/OpenFileType").bExist)
                {
                    try
                    {
                        if (GetValue("Common/OpenFileType").szValue == "1")
                            return EOpenFileType.LatheType;
                    }
                    catch
                    { }
                }

                return EOpenFileType.MillType;
            }
        }

        /// <summary>
        /// Computed once and cached in m_ScreenStretchType, with Init marking it as not yet read.
        /// Later calls return the cached value even after Init reloads the configuration. Only a
        /// value matching "AutoFit" gives AutoFit; anything else, including a missing key, gives
        /// Normal.
        /// </summary>
        public static EScreenStretchType ScreenStretchType
        {
            get
            {
                if (m_ScreenStretchType != EScreenStretchType.Init)
                    return m_ScreenStretchType;

                m_ScreenStretchType = EScreenStretchType.Normal;

                if (GetValue("Common/ScreenStretchType").bExist)
                {
                    try
                    {
                        if (Str.Equ(GetValue("Common/ScreenStretchType").szValue, "AutoFit"))
                            m_ScreenStretchType = EScreenStretchType.AutoFit;
                    }
                    catch
                    { }
                }

                return m_ScreenStretchType;
            }
        }

        /// <summary>
        /// Read on every access, not cached. Only "RefBackBone" selects that position, which is
        /// also reachable as POPUP_RELATIVE.
        /// </summary>
        public static EPopupScreenPosType PopupScreenPosType
        {
            get
            {
                if (GetValue("Common/PopupScreenPosType").bExist)
                {
                    try
                    {
                        if (Str.Equ(GetValue("Common/PopupScreenPosType").szValue, "RefBackBone"))
                            return EPopupScreenPosType.RefBackBone;
                    }
                    catch
                    { }
                }

                return EPopupScreenPosType.Default;
            }
        }

        /// <summary>
        /// Default is 12, also used when the value cannot be parsed.
        /// </summary>
        public static float ScrParam_ProgFontSize
        {
            get
            {
                if (GetValue("ScrParam/OCB_ParamSet/ProgFontSize").bExist)
                {
                    try
                    { return Convert.ToSingle(GetValue("ScrParam/OCB_ParamSet/ProgFontSize").szValue); }
                    catch
                    { }
                }

                return 12;
            }
        }
        #region Keyword

        /// <summary>
        /// The configured text is read as an integer and cast to the flag enum without a range
        /// check. So "3" gives KeywordAndGrammar, while non-numeric text keeps the default
        /// KeywordAndModify (5). The three is...Enable methods below each test one bit of this
        /// value and re-read the cache on every call.
        /// </summary>
        private static EKeywordType ScrTxtEditor_KeywordType
        {
            get
            {
                EKeywordType rVal = EKeywordType.KeywordAndModify;

                if (GetValue("ScrTxtEditor/KeywordType").bExist)
                {
                    string szVal = GetValue("ScrTxtEditor/KeywordType").szValue;
                    try
                    {
                        rVal = (EKeywordType)Convert.ToInt32(szVal);
                    }
                    catch
                    { }
                }

                return rVal;
            }
        }
        /// <summary>
        /// Only "FALSE" turns auto-save off; any other text or a missing key keeps it on.
        /// </summary>
        public static bool ScrTxtEditor_AutoSave
        {
            get
            {
                if (GetValue("ScrTxtEditor/AutoSave").bExist)
                {
                    try
                    {
                        if (Str.Equ(GetValue("ScrTxtEditor/AutoSave").szValue, "FALSE"))
                            return false;
                    }
                    catch
                    { }
                }

                return true;
            }
        }
        /// <summary>
        /// Tests bit 1. With the default 5 this is true, isGrammarCheckEnable (bit 2) is false and
        /// isModifyColorEnable (bit 4) is true. A configured 0 turns all three off.
        /// </summary>
        public static bool isKeywordEnable()
        {
            bool mask = ((ScrTxtEditor_KeywordType & EKeywordType.OnlyKeyword) > 0);

            return mask;
        }
        public static bool isGrammarCheckEnable()
        {
            bool mask = ((ScrTxtEditor_KeywordType & EKeywordType.OnlyGrammar) > 0);

            return mask;
        }
        public static bool isModifyColorEnable()
        {
            bool mask = ((ScrTxtEditor_KeywordType & EKeywordType.OnlyModify) > 0);

            return mask;
        }
        #endregion

        /// <summary>
        /// ComponentApi.StringColorToRGB parses the color text; if it throws, the fixed default
        /// below is used. The same pattern of key, parse and fallback repeats for every color
        /// property that follows, each with its own default.
        /// </summary>
        public static Color LadderForeColor
        {
            get
            {
                if (GetValue("CncLadder/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("CncLadder/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        public static Color LadderBackColor
        {
            get
            {
                if (GetValue("CncLadder/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("CncLadder/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 255);
            }
        }

        /// <summary>
        /// Alarms pop up unless Common/AlarmShownMode is "Marquee"; any other text, or no key,
        /// keeps popup mode.
        /// </summary>
        public static bool isAlarmPopup
        {
            get
            {
                string szNodePath = "Common/AlarmShownMode";

                if (GetValue(szNodePath).bExist)
                {
                    string szValue = GetValue(szNodePath).szValue;
                    if (Str.Equ(szValue, "Marquee"))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Pending alarms default to red text, unlike the white-on-black default of the other alarm
        /// colors.
        /// </summary>
        public static Color ScrAlarmPendForeColor
        {
            get
            {
                if (GetValue("ScrAlarm/PendingForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/PendingForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 0, 0);
            }
        }

        public static Color ScrAlarmForeColor
        {
            get
            {
                if (GetValue("ScrAlarm/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 255);
            }
        }
        public static Color ScrAlarmBackColor
        {
            get
            {
                if (GetValue("ScrAlarm/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        /// <summary>
        /// The monitor, MDI, text editor and file manager share the default foreground RGB
        /// 51,204,102 on black. Each reads its own key, so they can be set apart.
        /// </summary>
        public static Color ScrMonitorForeColor
        {
            get
            {
                if (GetValue("Scr_Monitor/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(51, 204, 102);
            }
        }
        public static Color ScrMonitorBackColor
        {
            get
            {
                if (GetValue("Scr_Monitor/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        public static Color ScrMonitorBarColor
        {
            get
            {
                if (GetValue("Scr_Monitor/BarColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/BarColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 0);
            }
        }

        public static Color ScrMDIForeColor
        {
            get
            {
                if (GetValue("Scr_MDI/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_MDI/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(51, 204, 102);
            }
        }
        public static Color ScrMDIBackColor
        {
            get
            {
                if (GetValue("Scr_MDI/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_MDI/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        public static Color ScrTxtEditorForeColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(51, 204, 102);
            }
        }
        public static Color ScrTxtEditorBackColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        public static Color ScrTxtTitleForeColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/TitleForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/TitleForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 255);
            }
        }
        public static Color ScrTxtTitleBackColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/TitleBackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/TitleBackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        public static Color ScrFileMgrForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/ForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(51, 204, 102);
            }
        }
        public static Color ScrFileMgrBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }
        /// <summary>
        /// The selected row defaults to blue text on a yellow background.
        /// </summary>
        public static Color ScrFileMgrSelForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/SelForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/SelForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 255);
            }
        }
        public static Color ScrFileMgrSelBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/SelBackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/SelBackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 0);
            }
        }
        public static Color ScrFileMgrTitleForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/TitleForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/TitleForeColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(255, 255, 255);
            }
        }
        public static Color ScrFileMgrTitleBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/TitleBackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/TitleBackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// The simulation background is keyed under Common, while the program and alarm panes of
        /// the simulation screen read keys under Scr_Simu.
        /// </summary>
        public static Color SimulationBackColor
        {
            get
            {
                if (GetValue("Common/Simulation/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Common/Simulation/BackColor").szValue); }
                    catch
                    { }
                }

                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color Simu_SimuProgBackColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuProg/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuProg/BackColor").szValue); }
                    catch
                    { }
                }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color Simu_SimuProgForeColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuProg/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuProg/ForeColor").szValue); }
                    catch
                    { }
                }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color Simu_SimuAlarmBackColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuAlarm/BackColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuAlarm/BackColor").szValue); }
                    catch
                    { }
                }
                return Color.FromArgb(255, 255, 255);
            }
        }
        public static Color Simu_SimuAlarmForeColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuAlarm/ForeColor").bExist)
                {
                    try
                    { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuAlarm/ForeColor").szValue); }
                    catch
                    { }
                }
                return Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// Column widths of the file list. Each falls back to its own default when absent or not an
        /// integer: 150, 80, 120, 150 and 380 for name, multi, size, time and comment.
        /// </summary>
        public static int FileListLength_Name
        {
            get
            {
                if (GetValue("FileList/NameColLength").bExist)
                {
                    try
                    { return Convert.ToInt32(GetValue("FileList/NameColLength").szValue); }
                    catch
                    { }
                }

                return 150;
            }
        }
        public static int FileListLength_Multi
        {
            get
            {
                if (GetValue("FileList/MultiColLength").bExist)
                {
                    try
                    { return Convert.ToInt32(GetValue("FileList/MultiColLength").szValue); }
                    catch
                    { }
                }

                return 80;
            }
        }
        public static int FileListLength_Size
        {
            get
            {
                if (GetValue("FileList/SizeColLength").bExist)
                {
                    try
                    { return Convert.ToInt32(GetValue("FileList/SizeColLength").szValue); }
                    catch
                    { }
                }

                return 120;
            }
        }
        public static int FileListLength_Time
        {
            get
            {
                if (GetValue("FileList/TimeColLength").bExist)
                {
                    try
                    { return Convert.ToInt32(GetValue("FileList/TimeColLength").szValue); }
                    catch
                    { }
                }

                return 150;
            }
        }
        public static int FileListLength_Comment
        {
            get
            {
                if (GetValue("FileList/CommentColLength").bExist)
                {
                    try
                    { return Convert.ToInt32(GetValue("FileList/CommentColLength").szValue); }
                    catch
                    { }
                }

                return 380;
            }
        }
        /// <summary>
        /// Default is 12, also used when the value cannot be parsed.
        /// </summary>
        public static float FileList_FontSize
        {
            get
            {
                if (GetValue("FileList/FontSize").bExist)
                {
                    try
                    { return Convert.ToSingle(GetValue("FileList/FontSize").szValue); }
                    catch
                    { }
                }

                return 12;
            }
        }

        /// <summary>
        /// Maps 0 to 5 onto the sort types through the explicit switch, so "3" gives
        /// ByDate_EarlyToLate. Any other integer, non-numeric text or a missing key gives
        /// ByName_AtoZ.
        /// </summary>
        public static EFileListSortingType FileListSortingType
        {
            get
            {
                if (GetValue("FileList/Sorting/Type").bExist)
                {
                    try
                    {
                        switch (Convert.ToInt32(GetValue("FileList/Sorting/Type").szValue))
                        {
                            case 0: return EFileListSortingType.ByName_AtoZ;
                            case 1: return EFileListSortingType.ByName_ZtoA;
                            case 2: return EFileListSortingType.ByDate_LateToEarly;
                            case 3: return EFileListSortingType.ByDate_EarlyToLate;
                            case 4: return EFileListSortingType.BySize_SmallToBig;
                            case 5: return EFileListSortingType.BySize_BigToSmall;
                            default: return EFileListSortingType.ByName_AtoZ;
                        }
                    }
                    catch
                    { }
                }

                return EFileListSortingType.ByName_AtoZ;
            }
        }

        /// <summary>
        /// The numbers in configuration are mapped by the switch in FileListSortingType, not by
        /// these members' underlying values.
        /// </summary>
        public enum EFileListSortingType
        {
            ByName_AtoZ,
            ByName_ZtoA,
            ByDate_LateToEarly,
            ByDate_EarlyToLate,
            BySize_SmallToBig,
            BySize_BigToSmall
        }

        /// <summary>
        /// Builds a new list from the cache on every access, so changes to the returned list do not
        /// touch the configuration.
        /// </summary>
        public static List<FavorInfo.BtnInfo> FavorSetting
        {
            get { return GetFavoriteInfoList(); }
        }

        /// <summary>
        /// Returns the raw text without validation; the default is "LargeKB".
        /// </summary>
        public static string SIPStyle
        {
            get
            {
                //Default Setting
                if (GetValue("SIPStyle").bExist)
                {
                    return GetValue("SIPStyle").szValue;
                }
                return "LargeKB";
            }
        }

        /// <summary>
        /// Only "FALSE" disables reloading at boot; anything else, or no key, keeps it on.
        /// </summary>
        public static bool isCycleDataBootReload
        {
            get
            {
                if (GetValue("Scr_CustomXML/CycleDataBootReload").bExist)
                {
                    try
                    {
                        if (Str.Equ(GetValue("Scr_CustomXML/CycleDataBootReload").szValue, "FALSE"))
                        {
                            return false;
                        }
                    }
                    catch { }
                }
                return true;
            }
        }

        /// <summary>
        /// Only "FALSE" disables fast keys. The value is read from the cache on each access.
        /// </summary>
        public static bool FastKeyEnable
        {
            get
            {
                if (GetValue("FastKeyEnable").bExist)
                {
                    string value = GetValue("FastKeyEnable").szValue;
                    if (Str.Equ(value, "FALSE")) return false;
                }
                return true;
            }
        }



        //--------------------other-------------------//
        private static void LoadItemAndValue()
        {
            // The order sets precedence: standard first, then each product file in list order,
            // then maker, then customer, each overwriting values from earlier ones. Only the
            // standard pass adds entries; the others replace values of paths already listed, so a
            // key found only in an override file never reaches the cache. Without a standard file
            // the cache stays empty and every property returns its default.
            if (File.Exists(m_szStdCfgFile))
            {
                // Every pass reuses m_config_document and m_config_root, and each Load replaces
                // the previous content.
                m_config_document.Load(m_szStdCfgFile);
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ListAllNodesPathAndValue(m_config_root);
            }
            if (m_szPrdCfgFiles.Count != 0)
            {
                // When two product files set the same key, the later one in the list wins here.
                for (int i = 0; i < m_szPrdCfgFiles.Count; i++)
                {
                    if (File.Exists(m_szPrdCfgFiles[i]))
                    {
                        m_config_document.Load(m_szPrdCfgFiles[i]);
                        m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                        ModifyListedNodesValueByFile(m_config_root);
                    }
                }
            }
            if (File.Exists(m_szMakerCfgFile))
            {
                m_config_document.Load(m_szMakerCfgFile);
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
            if (File.Exists(m_szCustomCfgFile))
            {
                m_config_document.Load(m_szCustomCfgFile);
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
        }

        /// <summary>
        /// Depth-first walk that appends one cache entry per leaf, in document order. A node is a
        /// leaf when its markup equals its text and it has at most one child, as in
        /// &lt;FontSize&gt;10&lt;/FontSize&gt; or &lt;NoFunc/&gt;. Elements with child elements are
        /// recursed into. Duplicate paths in the file give duplicate entries, and GetValue sees
        /// only the first.
        /// </summary>
        private static void ListAllNodesPathAndValue(XmlNode xNode)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode xSubNode = GetChildNodes(xNode, i);

                if (xSubNode.InnerXml == xSubNode.InnerText && xSubNode.ChildNodes.Count <= 1) //沒有子元素，只有內容
                {
                    MMIConfig.m_NodeInfo.Add(GetNodeInfo(xSubNode));
                }
                else
                {
                    ListAllNodesPathAndValue(xSubNode);
                }
            }
        }

        /// <summary>
        /// Same walk and leaf test as ListAllNodesPathAndValue. Here a leaf only replaces the first
        /// cached entry whose path matches after every '/' is removed, and leaves with no match are
        /// dropped. Each leaf scans the whole cache.
        /// </summary>
        private static void ModifyListedNodesValueByFile(XmlNode xNode)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode xSubNode = GetChildNodes(xNode, i);

                if (xSubNode.InnerXml == xSubNode.InnerText && xSubNode.ChildNodes.Count <= 1) //沒有子元素，只有內容
                {
                    for (int j = 0; j < MMIConfig.m_NodeInfo.Count; j++)
                    {
                        if (Str.Equ(GetNodeInfo(xSubNode).szPpath.Replace("/", ""), MMIConfig.m_NodeInfo[j].szPpath.Replace("/", "")))//由改版的檔案去置換相對應的Node
                        {
                            MMIConfig.m_NodeInfo[j] = GetNodeInfo(xSubNode);
                            break;
                        }
                    }
                }
                else
                {
                    ModifyListedNodesValueByFile(xSubNode);
                }
            }
        }

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE with write access requested. Returns an empty
        /// string when the key or the named value is missing, which SysFontPath treats as keeping
        /// its default.
        /// </summary>
        private static string getCE_HKLM_RegString(string szKeyName, string szSubKeyName)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(szKeyName, true);
            if (regKey != null)
            {
                Object objValue = regKey.GetValue(szSubKeyName);
                if (objValue != null)
                {
                    return (string)objValue;
                }
            }
            return "";
        }


        /// <summary>
        /// Reads one node straight from a file, with szXPath relative to the MMIConfig element. A
        /// missing file or node gives bExist false and an empty value. The file is parsed twice, by
        /// Load here and again inside open_config_xmlfile.
        /// </summary>
        private static AttriInfo GetKeyValue(string szFilename, string szXPath)
        {
            AttriInfo attriinfo;
            attriinfo.bExist = false;
            attriinfo.szValue = "";
            //
            if (!File.Exists(szFilename))
            {
                return attriinfo;
            }

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(szFilename);
            XmlNode family = open_config_xmlfile(document, szFilename);
            XmlNode xnode = family.SelectSingleNode(szXPath);
            if (xnode != null)
            {
                attriinfo.bExist = true;
                // InnerText joins all descendant text, so for a node with children the texts of
                // all of them are concatenated.
                attriinfo.szValue = xnode.InnerText;
            }
            return attriinfo;

        }

        /// <summary>
        /// Linear search of the cache by exact, case-sensitive path; the first entry wins. Paths
        /// have no leading slash and no MMIConfig prefix, e.g. "Scr_Monitor/BackColor". No file is
        /// read, so results reflect the last Init plus any ModifyNodeInfo changes.
        /// </summary>
        private static AttriInfo GetValue(string szXPath)
        {
            AttriInfo attriinfo;
            attriinfo.bExist = false;
            attriinfo.szValue = "";

            for (int i = 0; i < MMIConfig.m_NodeInfo.Count; i++)//先比對已經放進List中的Item
            {
                if (MMIConfig.m_NodeInfo[i].szPpath == szXPath)
                {
                    attriinfo.bExist = true;
                    attriinfo.szValue = MMIConfig.m_NodeInfo[i].szValue;
                    return attriinfo;
                }
            }

            return attriinfo;
        }

        /// <summary>
        /// Turns every cached key under Favorite/ into a button entry. The rest of the path is
        /// split at its last '-': "Main-3" gives szFenu "Main" and nPos 3, and "A-B-12" gives "A-B"
        /// and 12. Each key is expected to hold '-' and then an integer; otherwise Substring or
        /// Convert throws, and the exception leaves the FavorSetting property.
        /// </summary>
        private static List<FavorInfo.BtnInfo> GetFavoriteInfoList()
        {
            List<FavorInfo.BtnInfo> rlist = new List<FavorInfo.BtnInfo>();

            for (int i = 0; i < MMIConfig.m_NodeInfo.Count; i++)
            {
                if (MMIConfig.m_NodeInfo[i].szPpath.StartsWith("Favorite/"))
                {
                    FavorInfo.BtnInfo binfo = new FavorInfo.BtnInfo();
                    string szpath = MMIConfig.m_NodeInfo[i].szPpath.Substring("Favorite/".Length);
                    binfo.szFenu = szpath.Substring(0, szpath.LastIndexOf('-'));
                    binfo.nPos = Convert.ToInt32(szpath.Substring(szpath.LastIndexOf('-') + 1));
                    // Repeats the cache lookup for the same path, which returns this entry's value
                    // unless an earlier entry has the same path.
                    binfo.szVal = GetValue(MMIConfig.m_NodeInfo[i].szPpath).szValue;
                    binfo.szTitle = FavorInfo.GetTitle(binfo.szVal);
                    rlist.Add(binfo);
                }
            }
            return rlist;
        }

        /// <summary>
        /// Builds the cache entry for a leaf element. Its value is the Value of its first child,
        /// which is the text for a text-only element. Its path runs from just below MMIConfig down
        /// to the node. Example:
        /// &lt;MMIConfig&gt;&lt;Common&gt;&lt;Fenubar&gt;&lt;FontSize&gt;10&lt;/FontSize&gt;&lt;/Fenubar&gt;&lt;/Common&gt;&lt;/MMIConfig&gt;
        /// gives path "Common/Fenubar/FontSize" and value "10".
        /// </summary>
        private static NodeInfo GetNodeInfo(XmlNode NodeName)
        {
            NodeInfo nodeinfo;
            nodeinfo.szPpath = "";
            nodeinfo.szValue = "";

            //------Path----//
            string szpath = NodeName.Name;
            
            //------Value----//
            string value = "";
            // An empty element has no first child; the resulting exception is caught and the value
            // stays empty.
            try
            {
                value = NodeName.FirstChild.Value.ToString();
            }
            catch { }
            
            // Walks upward until the parent is the MMIConfig element, prepending each parent name.
            // A direct child of MMIConfig, such as SIPStyle, keeps just its own name. The node
            // must lie below an MMIConfig element.
            while (Str.NotEqu(NodeName.ParentNode.Name, "MMIConfig"))//由底層往上層踅，最上層是MMIConfig
            {
                szpath = NodeName.ParentNode.Name + "/" + szpath;
                NodeName = NodeName.ParentNode;
            }

            nodeinfo.szPpath = szpath;
            nodeinfo.szValue = value;
            return nodeinfo;
        }

        //--------------其它自定的物件------------//
        public class ConfigInfo
        {
            /// <summary>
            /// ConfigInfo holds computer info and a network place list in static fields, apart from
            /// the MMI configuration cache. Init records the file path and imports from it.
            /// AddNetWorkPlace and PutNetWorkPlace then write the whole state back through Flush.
            /// </summary>
            public static void Init(string szFilePath)
            {
                m_szFilePath = szFilePath;
                // Import appends to m_PlaceList, so places read from the file are added after any
                // already held.
                Import(szFilePath);
            }

            public static void Flush()
            {
                // Rewrites the file from the static fields. The existing file is loaded when
                // possible, so other content under XMLRegistry is kept; the ComputerInfo elements
                // are created if missing and overwritten, and the place list is rebuilt. Every
                // failure is swallowed, so a bad path or unwritable file leaves it unchanged with
                // no error reported.
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                try
                {
                    // A missing or unreadable file leaves the document empty, and the whole
                    // structure is built from nothing.
                    document.Load(m_szFilePath);
                }
                catch { }
                try
                {
                    //------設定儲存項目...------//
                    XmlElement xmlConfig = (XmlElement)document.SelectSingleNode("XMLRegistry");
                    // If the file's root element has another name, appending a second root throws,
                    // and the catch below skips the save.
                    if (xmlConfig == null)
                    {
                        xmlConfig = document.CreateElement("XMLRegistry");
                        document.AppendChild(xmlConfig);
                    }
                    XmlElement xml;
                    XmlElement xmlCompInfo = (XmlElement)xmlConfig.SelectSingleNode("ComputerInfo");

                    if (xmlCompInfo == null)
                    {
                        xmlCompInfo = document.CreateElement("ComputerInfo");
                        xmlConfig.AppendChild(xmlCompInfo);
                    }
                    //------MachineID---------//
                    xml = (XmlElement)xmlCompInfo.SelectSingleNode("MachineID");
                    if (xml == null)
                    {
                        xml = document.CreateElement("MachineID");
                        xmlCompInfo.AppendChild(xml);
                    }
                    xml.InnerText = szMachineID;
                    //------Location---------//
                    xml = (XmlElement)xmlCompInfo.SelectSingleNode("Location");
                    if (xml == null)
                    {
                        xml = document.CreateElement("Location");
                        xmlCompInfo.AppendChild(xml);
                    }
                    xml.InnerText = szLocation;
                    //----RemoteUrl--------------//
                    xml = (XmlElement)xmlCompInfo.SelectSingleNode("RemoteUrl");
                    if (xml == null)
                    {
                        xml = document.CreateElement("RemoteUrl");
                        xmlCompInfo.AppendChild(xml);
                    }
                    xml.InnerText = szRemoteUrl;

                    //-----NetworkPlace List Create//
                    XmlElement xmlPlaceList = (XmlElement)xmlCompInfo.SelectSingleNode("NetWorkPlaceList");
                    if (xmlPlaceList == null)
                    {
                        xmlPlaceList = document.CreateElement("NetWorkPlaceList");
                        xmlCompInfo.AppendChild(xmlPlaceList);
                    }
                    // Clearing before writing makes the file mirror m_PlaceList exactly, so
                    // removed or reordered places are not left behind.
                    xmlPlaceList.RemoveAll();

                    for (int i = 0; i < m_PlaceList.Count; i++)
                    {
                        // Each place becomes a NetWorkPlace element with LocalName, RemoteName,
                        // UserName and Password children holding the field text.
                        NetPlace netplace = GetNetWorkPlace(i);
                        XmlElement xmlInfo = document.CreateElement("NetWorkPlace");
                        xmlPlaceList.AppendChild(xmlInfo);
                        XmlElement xmlSubInfo = document.CreateElement("LocalName");
                        xmlSubInfo.InnerText = netplace.szLocalName;
                        xmlInfo.AppendChild(xmlSubInfo);
                        xmlSubInfo = document.CreateElement("RemoteName");
                        xmlSubInfo.InnerText = netplace.szRemoteName;
                        xmlInfo.AppendChild(xmlSubInfo);
                        xmlSubInfo = document.CreateElement("UserName");
                        xmlSubInfo.InnerText = netplace.szUserName;
                        xmlInfo.AppendChild(xmlSubInfo);
                        xmlSubInfo = document.CreateElement("Password");
                        xmlSubInfo.InnerText = netplace.szPassword;
                        xmlInfo.AppendChild(xmlSubInfo);
                    }
                    //Save setting Info...
                    document.Save(m_szFilePath);

                }
                catch { }
            }

            /// <summary>
            /// Filled by Import and written by Flush. They keep these initial values when the file
            /// lacks the matching elements.
            /// </summary>
            public static string szMachineID = "";
            public static string szLocation = "";
            public static string szRemoteUrl = "http://www.cncclub.example";

            public static string szRemoteComputerName = "CallenoCNC";
            public static string szRemoteFolderName = "\\Public\\.";

            /// <summary>
            /// All four fields start as empty strings. Instances are shared by reference with
            /// m_PlaceList.
            /// </summary>
            public class NetPlace
            {
                public string szLocalName = "";
                public string szRemoteName = "";
                public string szUserName = "";
                public string szPassword = "";
            }

            /// <summary>
            /// Appends and saves at once, so each call rewrites the whole file.
            /// </summary>
            public static void AddNetWorkPlace(NetPlace newVal)
            {
                m_PlaceList.Add(newVal);
                Flush();
            }

            /// <summary>
            /// Returns the stored instance for a valid index, so changes to it alter the list but
            /// reach the file only at the next Flush. An index at or past the end gives a new empty
            /// place that is not added; a negative index throws from the list indexer.
            /// </summary>
            public static NetPlace GetNetWorkPlace(int nNo)
            {
                NetPlace xTmp;
                if (nNo < m_PlaceList.Count)
                {
                    xTmp = m_PlaceList[nNo];
                }
                else
                {
                    xTmp = new NetPlace();
                }
                return xTmp;
            }

            /// <summary>
            /// Replaces the entry at nNo when it exists. When the list is empty, the value becomes
            /// the first entry whatever nNo is; with a non-empty list and nNo past the end, nothing
            /// changes. Example: an empty list and nNo 5 give one entry at index 0.
            /// </summary>
            public static void PutNetWorkPlace(int nNo, NetPlace newVal)
            {
                if (nNo < m_PlaceList.Count)
                {
                    m_PlaceList[nNo] = newVal;
                    Flush();
                }
                if (m_PlaceList.Count == 0)
                {
                    m_PlaceList.Add(newVal);
                    Flush();
                }
            }

            /// <summary>
            /// Streams the file with XmlTextReader and tracks nesting with three flags: inside
            /// computerinfo, inside networkplacelist and inside networkplace. Element names are
            /// compared through Str.Equ with lower-case names, while Flush writes mixed-case ones.
            /// Each networkplace end tag appends the place built since its start tag. The
            /// computerinfo end tag closes the reader, so nothing after it is read.
            /// </summary>
            private static void Import(string szConfigFilePath)
            {
                bool bRead = false;
                bool bReadList = false;
                bool bReadItem = false;

                NetPlace xNetPlace = null;
                // Errors while reading, such as malformed XML, are caught below. The reader is
                // closed there, and the fields keep whatever was read so far.
                XmlTextReader textReader = new XmlTextReader(szConfigFilePath);
                textReader.XmlResolver = null;
                try
                {
                    while (textReader.Read())
                    {
                        // Read the XML,we need!
                        switch (textReader.NodeType)
                        {
                            case XmlNodeType.Element: // Node is an element.

                                if (Str.Equ(textReader.Name, "computerinfo")) { bRead = true; }
                                if (bRead)
                                {
                                    if (Str.Equ(textReader.Name, "machineid"))
                                    {
                                        // ReadString returns the element's text content.
                                        szMachineID = textReader.ReadString();
                                    }
                                    else if (Str.Equ(textReader.Name, "location"))
                                    {
                                        szLocation = textReader.ReadString();
                                    }
                                    else if (Str.Equ(textReader.Name, "remoteurl"))
                                    {
                                        szRemoteUrl = textReader.ReadString();
                                    }
                                    else if (Str.Equ(textReader.Name, "networkplacelist"))
                                    {
                                        bReadList = true;
                                    }
                                    if (bReadList)
                                    {
                                        if (Str.Equ(textReader.Name, "networkplace"))
                                        {
                                            bReadItem = true;
                                            // A new instance per networkplace start tag keeps the
                                            // places from sharing fields.
                                            xNetPlace = new NetPlace();
                                        }
                                        if (bReadItem && null != xNetPlace)
                                        {
                                            if (Str.Equ(textReader.Name, "localname"))
                                            {
                                                xNetPlace.szLocalName = textReader.ReadString();
                                            }
                                            else if (Str.Equ(textReader.Name, "remotename"))
                                            {
                                                xNetPlace.szRemoteName = textReader.ReadString();
                                            }
                                            else if (Str.Equ(textReader.Name, "username"))
                                            {
                                                xNetPlace.szUserName = textReader.ReadString();
                                            }
                                            else if (Str.Equ(textReader.Name, "password"))
                                            {
                                                xNetPlace.szPassword = textReader.ReadString();
                                            }
                                        }
                                    }
                                }

                                break;
                            case XmlNodeType.EndElement:
                                if (Str.Equ(textReader.Name, "networkplacelist"))
                                {
                                    bReadList = false;
                                }
                                else if (Str.Equ(textReader.Name, "networkplace"))
                                {
                                    bReadItem = false;
                                    // Added even when some of the four children were absent; those
                                    // fields stay empty.
                                    m_PlaceList.Add(xNetPlace);
                                }
                                else if (Str.Equ(textReader.Name, "computerinfo"))
                                {
                                    bRead = false;
                                    //this is done now
                                    textReader.Close();
                                }
                                break;
                        }
                    }
                }
                catch
                {
                    //this is done now
                    if (textReader != null)
                        textReader.Close();
                }
            }

            /// <summary>
            /// Set by Init. Before Init it is empty, and Flush then fails silently.
            /// </summary>
            private static string m_szFilePath = "";
            /// <summary>
            /// Network places in file order, appended by Import and AddNetWorkPlace and replaced by
            /// PutNetWorkPlace.
            /// </summary>
            private static List<NetPlace> m_PlaceList = new List<NetPlace>();
        }
        /// <summary>
        /// szPpath is the slash-separated element path below MMIConfig, and szValue the leaf text.
        /// </summary>
        public struct NodeInfo
        {
            public string szPpath;
            public string szValue;
        }

        /// <summary>
        /// szValue is empty whenever bExist is false.
        /// </summary>
        public struct AttriInfo
        {
            public bool bExist;
            public string szValue;
        }

        /// <summary>
        /// Init is not a mode but the marker that ScreenStretchType has not read the configuration
        /// yet.
        /// </summary>
        public enum EScreenStretchType
        {
            AutoFit,
            Normal,
            Init
        }

        /// <summary>
        /// POPUP_RELATIVE has the same value as RefBackBone, so both names select the same
        /// position.
        /// </summary>
        public enum EPopupScreenPosType
        {
            Default,
            RefBackBone,
            POPUP_RELATIVE = RefBackBone
        }

        public enum EOpenFileType
        {
            MillType,
            LatheType
        }

        /// <summary>
        /// Single features are bits 1, 2 and 4, and the combined members are their sums, e.g.
        /// KeywordGrammarModify is 1 + 2 + 4 = 7.
        /// </summary>
        public enum EKeywordType
        {
            OFF = 0,
            OnlyKeyword = 1,
            OnlyGrammar = 2,
            OnlyModify = 4,
            KeywordAndGrammar = 3,
            KeywordAndModify = 5,
            GrammaAndModify = 6,
            KeywordGrammarModify = 7
        }
        //2007.08,
        //--------------Data----------------//
        public static List<NodeInfo> m_NodeInfo = new List<NodeInfo>();

        //Stretch variables, 20081112B
        public static double LayoutHStretch = 1.0;
        /// <summary>
        /// These stretch factors and the one above start at 1.0 and are public and writable;
        /// nothing in this class changes them.
        /// </summary>
        public static double LayoutVStretch = 1.0;
        public static double ScreenHStretch = 1.0;
        public static double ScreenVStretch = 1.0;
        public static double ScreenStretch = 1.0;
        public static float FontStretch = 1.0f;

        //--------------Extendable Config Control-----===========--------------//
        //-------如果要改其它ConfigFile則修改此Path即可-----//
        //宣告檔名，檔名只能宣告一次
        public static string m_szStdCfgFile = Paths.Res.Std.RePath("Common\\MMIConfig.xml");
        /// <summary>
        /// Filled by Init from the product roots. Order matters: later files override earlier ones
        /// when the cache loads, while GetSingleNodeInfoFromFiles takes the first file that has the
        /// node.
        /// </summary>
        public static List<string> m_szPrdCfgFiles = new List<string>();//產品名稱(真正產品時使用)
        /// <summary>
        /// Maker layer, loaded after the product files and before the customer file.
        /// </summary>
        public static string m_szMakerCfgFile = Paths.Res.Maker.RePath("Common\\MMIConfig.xml");//廠商(真正Product Package檔案)
        /// <summary>
        /// Customer layer, loaded last so it overrides all others, and the only file ModifyNodeInfo
        /// writes to.
        /// </summary>
        public static string m_szCustomCfgFile = Path.Combine(Paths.Res.Maker.Root, "Common\\MMIConfig_Customer.xml");//客戶端(技服用，編輯目錄下的document檔，會在Maker.rePath得到援用)


        /// <summary>
        /// Scratch document shared by LoadItemAndValue and DeleteNode. Its resolver is null, so
        /// external DTDs and entities are not fetched.
        /// </summary>
        private static XmlDocument m_config_document = new XmlDocument() { XmlResolver = null };
        /// <summary>
        /// Points at the MMIConfig element of the last file loaded into m_config_document and is
        /// reassigned by each load.
        /// </summary>
        private static XmlNode m_config_root = null;
        /// <summary>
        /// Cache behind ScreenStretchType, set to Init until that property first reads the
        /// configuration.
        /// </summary>
        private static EScreenStretchType m_ScreenStretchType = EScreenStretchType.Init;
        private static bool m_bFastKeyEnable = true;
    } //end class MMIConfig
}
