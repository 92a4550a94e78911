/*
 * Loads the can-cycle menu XML into a list of cycle entries keyed by G-code, then on demand
 * collects the input names and macro addresses that each dialog-type cycle needs.
 * BuildCanCycleList must run first: it parses fenu/button/action elements, fills CycleList and the
 * menu geometry fields, and sorts CycleList. That sort lets GetCycleInfo and UpdateCycleArguAddr
 * binary-search the list. UpdateCycleArguAddr walks a cycle's input page and every page it links
 * to, using m_szFileList as a shared work queue, and writes the result back into the entry.
 * Depending on Machine.Param.ControlType, built-in cycle codes may be mapped to other G-codes when
 * their page file name is formed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using System.IO;


namespace Calleno.MMICommon
{
    public class CanCycleUtil
    {
        /*  Can Cycle
         *  Read 腳本檔    Xml 的值
         * */
        #region "變數宣告"

        public string m_MenuX = "";
        /// <summary>
        /// m_MenuY, m_MenuW, m_MenuH and m_outline, like m_MenuX above, hold the trimmed y, w, h,
        /// outline and x attributes of the root element as raw strings. They stay "" when an
        /// attribute is missing and are overwritten on each BuildCanCycleList.
        /// </summary>
        public string m_MenuY = "";
        public string m_MenuW = "";
        public string m_MenuH = "";
        public string m_outline = "";

        /// <summary>
        /// Work queue of page files for BuildMacroAddress. It starts with the cycle's own page, and
        /// ReadMacroAddress appends each linked pageurl not already present, comparing names as
        /// exact strings.
        /// </summary>
        System.Collections.Generic.List<string> m_szFileList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Number of m_szFileList entries already read; BuildMacroAddress loops until it reaches
        /// the list's count.
        /// </summary>
        int m_nFileIndex;
        #endregion

        #region public function

        public CanCycleUtil()
        {
           
        }

        /// <summary>
        /// Returns false when the file is missing or parsing throws. CycleList is not cleared
        /// first, so a second call adds its entries to those already loaded.
        /// </summary>
        public bool BuildCanCycleList(string XmlFilePath)
        {
            return AddCanCycleList(XmlFilePath);
        }

        /// <summary>
        /// Fills in ArguAddr for the cycle with this G-code the first time it is asked. Entries
        /// with DataReady already set are left untouched; that covers INSERT entries and SHOW
        /// entries already loaded. An unknown code does nothing.
        /// </summary>
        public void UpdateCycleArguAddr(string GCode, string XmlPath)
        {
            int PosOfCycle;
            CycleInfo TempCycleInfo = new CycleInfo();
            CycleInfo ReturnCycleInfo = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();
            TempCycleInfo.CycleCodeValue = GCode;
            // BinarySearch gives correct results only because AddCanCycleList sorted CycleList
            // with this same comparer.
            PosOfCycle = CycleList.BinarySearch(0, CycleList.Count, TempCycleInfo, myCompare);
            if (PosOfCycle >= 0)
            {
                ReturnCycleInfo  = CycleList[PosOfCycle];
                if (ReturnCycleInfo.DataReady)
                    return;
                ReturnCycleInfo.ArguAddr = BuildMacroAddress(XmlPath);
                ReturnCycleInfo.DataReady = true;
                // CycleInfo is a struct, so ReturnCycleInfo is a copy; without this write-back the
                // loaded arguments and the DataReady flag would be lost.
                CycleList[PosOfCycle] = ReturnCycleInfo;

            }
        }
        /// <summary>
        /// Returns a copy of the entry whose CycleCodeValue equals GCode. When none matches, the
        /// result is a default CycleInfo with CycleCodeValue "" and its other fields null, 0 or
        /// false, so callers test for an empty code rather than null.
        /// </summary>
        public CycleInfo GetCycleInfo(string GCode)
        {
            int PosOfCycle;
            CycleInfo TempCycleInfo = new CycleInfo();
            CycleInfo ReturnCycleInfo = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();

            TempCycleInfo.CycleCodeValue = GCode;
            PosOfCycle = CycleList.BinarySearch(0, CycleList.Count, TempCycleInfo, myCompare);
            if (PosOfCycle >= 0)
            {
                ReturnCycleInfo = CycleList[PosOfCycle];
            }
            else
            {
                TempCycleInfo.CycleCodeValue = "";
                ReturnCycleInfo = TempCycleInfo;
            }
            return ReturnCycleInfo;
        }
        
        #endregion


        #region "讀取googlexml檔案要的資訊"
        /// <summary>
        /// Streams one page file and appends an InputInfo to MacroArgu for each closing input or
        /// listinput element. It also queues the pageurl of link sections into m_szFileList. It
        /// returns the list it was given; on any exception the reader is closed and the entries
        /// read so far are returned.
        /// </summary>
        List<InputInfo> ReadMacroAddress(List<InputInfo> MacroArgu, string FileName)
        {

            InputInfo thisMacroArgu;
            bool isInput = false, isLink = false, isExist;
            string inputName = "", Marcoaddr = "", linkName;
            string Path = "";
            isInput = false;
            isLink = false;
            XmlTextReader reader = new XmlTextReader(FileName);
            // With no resolver, XmlTextReader does not fetch external DTDs or entities referenced
            // by the page.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                // Once an input or listinput opens, its name and macroaddr child
                                // elements are captured until it closes. inputName and Marcoaddr
                                // are not reset between inputs, so an input lacking one of them
                                // takes the previous input's value.
                                if (Str.Equ(reader.Name.Trim(),"input") || Str.Equ(reader.Name.Trim() ,"listinput"))
                                {
                                    isInput = true;
                                }
                                if (isInput)
                                {
                                    if (Str.Equ(reader.Name.Trim(), "name"))
                                    {
                                        inputName = reader.ReadString().Trim();
                                    }
                                    if (Str.Equ(reader.Name.Trim(), "macroaddr"))
                                    {
                                        Marcoaddr = reader.ReadString().Trim();
                                    }
                                }
                                //參數頁面
                                if (Str.Equ(reader.Name.Trim(), "link"))
                                {
                                    // isLink is never cleared in this method, so every pageurl
                                    // after the first link element in the file is queued.
                                    isLink = true;
                                }
                                if (isLink)
                                {
                                    //決定是哪個循環頁面
                                    if (Str.Equ(reader.Name.Trim(), "pageurl"))
                                    {
                                        linkName = reader.ReadString().Trim();
                                        // Path stays "" until the first input closes, and
                                        // IndexOf("") is 0, so earlier links are used as written.
                                        // After that a link gets the page's folder in front: in
                                        // \dir\main.xml, pageurl p2.xml becomes \dir\p2.xml. A
                                        // link that already contains that folder text is kept as
                                        // it is.
                                        if (linkName.IndexOf(Path) < 0) linkName = Path + linkName;
                                        isExist = false;
                                        // Names already queued are skipped, so pages that link to
                                        // each other are not read twice and the walk in
                                        // BuildMacroAddress ends.
                                        for (int i = 0; i < m_szFileList.Count; i++)
                                        {
                                            string strFileName = m_szFileList[i];
                                            if (object.Equals(strFileName, linkName))
                                                isExist = true;
                                        }
                                        if (!isExist) m_szFileList.Add(linkName);
                                    }
                                }
                                break;
                            }
                        case XmlNodeType.EndElement:
                            {
                                if (Str.Equ(reader.Name.Trim(),"input") || Str.Equ(reader.Name.Trim() ,"listinput"))
                                {
                                    isInput = false;
                                    thisMacroArgu = new InputInfo();
                                    thisMacroArgu.FileName = FileName;
                                    thisMacroArgu.InputName = inputName;
                                    thisMacroArgu.MacroAddr = Marcoaddr;
                                    MacroArgu.Add(thisMacroArgu);
                                    // Path is the page's folder including its trailing backslash;
                                    // when FileName has no backslash, LastIndexOf gives -1 and
                                    // Path becomes "".
                                    Path = FileName.Substring(0, FileName.LastIndexOf("\\") + 1);
                                }
                                break;
                            }
                    }
                }
                reader.Close();
                return MacroArgu;
            }
            catch 
            {
                if (reader != null) reader.Close();
                return MacroArgu;
            }
        }
        /// <summary>
        /// Collects the inputs of a cycle page and of every page reachable through its links, in
        /// the order the pages were queued. Example: main.xml links a.xml and b.xml. The queue
        /// becomes [main, a, b], the index goes 1, 2, 3, and a and b are each read once.
        /// m_szFileList is reset here, so nothing carries over from an earlier call.
        /// </summary>
        List<InputInfo> BuildMacroAddress(string XmlPath)
        {

            List<InputInfo> MacroArgu = new List<InputInfo>();

            MacroArgu.Clear();
            MacroArgu.TrimExcess();
            m_szFileList.Clear();
            m_szFileList.TrimExcess();

            m_szFileList.Add(XmlPath);
            m_nFileIndex = 1;
            MacroArgu = ReadMacroAddress(MacroArgu, XmlPath);

            // The count is re-read on every pass, so pages queued while reading a page are also
            // visited.
            while (m_nFileIndex < m_szFileList.Count)
            {
                m_nFileIndex++;
                MacroArgu = ReadMacroAddress(MacroArgu, m_szFileList[m_nFileIndex - 1]);
            }
            return (MacroArgu);
        }



        #endregion   
        #region "雙刀塔的G碼轉換"

        /// <summary>
        /// Maps a built-in cycle code to the name of its page file. SingleGCode, TwinGCode and
        /// InvTableTypeDefine are parallel 16-entry arrays: a code found at index i in the table
        /// chosen by ControlType becomes InvTableTypeDefine[i].
        /// </summary>
        string InvLatheTypeTransform(string GcodeString)
        {
            string[] SingleGCode = {"G90",//絕對座標命令（車床） 
                                   "G92",//主軸最大轉     
                                   "G94",//Z每分鐘進給量   
                                   "G32",//螺紋車削 ,      
                                   "G20",//英制輸入        
                                   "G21",//米制輸入        
								   "G70",//精車循環        
								   "G71",//粗車循環        
								   "G72",//台階粗車循環     
								   "G73",//成形重循環       
								   "G74",//Z向切槽循環      
								   "G75",//X向切槽或鑽孔循環       
								   "G76",//螺紋切削固定循環       
								   "G50",//座標系設定、主軸最高轉數設定
								   "G98",//每分鐘進給速度
								   "G99"} ;//每轉進給速度
            string[] TwinGCode = {"G77",//絕對座標命令（車床），第二Y軸有效    
                                 "G78",//主軸最大轉數限制命令，第二Y軸有效          
                                 "G79",//Y每分鐘進給量設定，第二Y軸有效           
                                 "G33",//螺紋車削  ，第二Y軸有效             
                                 "G20",//英制輸入       
                                 "G21",//米制輸入       
								 "G70",//精車循環       
								 "G71",//粗車循環       
								 "G72",//台階粗車循環    
								 "G73",//成形重循環      
								 "G74",//Z向切槽循環     
								 "G75",//X向切槽或鑽孔循環      
								 "G76",//螺紋切削固定循環      
								 "G92",//座標系設定、主軸最高轉數設定   
								 "G94",//每分鐘進給速度
								 "G95"};//每轉進給速度
            string[] InvTableTypeDefine = new string[]{
								 "G77",//G77，Y 絕對座標命令    
								 "G78",//G78，Y 軸主軸運轉命令    
                                 "G24",//G90 反面切削
                                 "G33",//螺紋   
								 "G20",//英制輸入       
                                 "G21",//米制輸入  
								 "G70",//精車循環       
								 "G71",//粗車循環       
								 "G72",//台階粗車循環    
								 "G73",//成形重循環      
								 "G74",//Z向切槽循環     
								 "G75",//X向切槽或鑽孔循環      
								 "G76",//螺紋切削固定循環      
								 "G92",//座標系設定、主軸最高轉數設定   
								 "G94",//G94，單一循環/每分鐘進給速度
								 "G95"};//G95，Y 單一循環/每分鐘進給速度
            int nIndex = 0;
            // ControlType 2 looks in SingleGCode and 3 looks in TwinGCode; any other type, or a
            // code not in the table, is returned unchanged. Examples: type 2, "G90" (index 0)
            // gives "G77"; type 2, "G32" (index 3) gives "G33"; type 3, "G79" (index 2) gives
            // "G24". Array.IndexOf needs an exact string, which works because actions are
            // upper-cased before this call.
            switch (Machine.Param.ControlType)
            {
                case 2:
                    //查表
                    nIndex = Array.IndexOf(SingleGCode, GcodeString);
                    if (nIndex >= 0) //沒找到 -1
                    {
                        GcodeString = InvTableTypeDefine[nIndex];
                    }
                    break;
                case 3:
                    nIndex = Array.IndexOf(TwinGCode, GcodeString);
                    if (nIndex >= 0) //沒找到 -1
                    {
                        GcodeString = InvTableTypeDefine[nIndex];
                    }
                    break;
                default:
                    break;
            }
            return GcodeString;
        }
        #endregion

        #region  "GlobalVar"
        /// <summary>
        /// CycleInfo.CodeType: MENU for the INSERT:: entries, whose fenu is opened as a menu; XML
        /// for the SHOW:: entries, whose input page CycleFileName is shown.
        /// </summary>
        public enum Type
        {
            MENU = 1,
            XML = 2
        }
        /// <summary>
        /// Must stay sorted by CycleCodeValue under myGCodeCompare for the binary searches in this
        /// class; AddCanCycleList sorts it after parsing. Any code that adds entries elsewhere has
        /// to sort it again.
        /// </summary>
        public List<CycleInfo> CycleList = new List<CycleInfo>();
        /// <summary>
        /// Reading an entry from CycleList yields a copy, so changes must be stored back through
        /// the list indexer.
        /// </summary>
        public struct CycleInfo
        {
            /// <summary>
            /// true : 參數已ready  false : 參數未備妥，需重新讀取
            /// </summary>
            public bool DataReady;
            /// <summary>
            /// 1 表示 插入GCode     2 表示 顯示對話框
            /// </summary>
            public int CodeType;
            /// <summary>
            /// 循環功能表的名稱
            /// </summary>
            public string FenuName;
            /// <summary>
            /// Google Xml的檔案路徑
            /// </summary>
            public string CycleFileName;
            /// <summary>
            /// 該循環的變數
            /// </summary>
            public List<InputInfo> ArguAddr;
            /// <summary>
            /// 循環的Gcode
            /// </summary>
            public string CycleCodeValue;
        };

        /// <summary>
        /// Built by ReadMacroAddress from a closing input or listinput element; InputName and
        /// MacroAddr hold the trimmed element text.
        /// </summary>
        public struct InputInfo
        {
            /// <summary>
            /// 檔名
            /// </summary>
            public string FileName;
            /// <summary>
            /// 輸入變數在對話框上方的輸出名稱
            /// </summary>
            public string InputName;
            /// <summary>
            /// 輸入變數代表的的敘述字串 如X #123   X就是輸入變數
            /// </summary>
            public string MacroAddr;
        };
        #endregion

        #region  "canCycle"
        // GCode Value Compare
        public class myGCodeCompare : IComparer<CycleInfo>
        {
            /// <summary>
            /// Orders entries by CycleCodeValue only, using culture-sensitive string.Compare. Sort
            /// and every BinarySearch must use this same comparer, or lookups can miss.
            /// </summary>
            public int Compare(CycleInfo x, CycleInfo y)
            {
                return string.Compare(x.CycleCodeValue, y.CycleCodeValue);
            }
        }

        /// <summary>
        /// Parses the menu file and creates an entry for each SHOW:: or INSERT:: action found
        /// inside a button of a fenu element, then sorts CycleList.
        /// </summary>
        bool AddCanCycleList(string XmlFilePath)
        {
            if (System.IO.File.Exists(XmlFilePath) == false)
                return false;

            CycleInfo TempCycle;
            bool isMenu = false;
            bool isButton = false;
            string FenuName,path;
            string action,ActionCodeName;

            //Check Google PATH
            int nIndex;
            string strFilePath;
            // XmlFilePath must contain \Common in any case; if it does not, nIndex is -1 and
            // Substring throws, outside the try block. Example: \Root\COMMON\menu.xml gives path
            // \Root\Common\CanCycle.
            nIndex = XmlFilePath.ToUpper().IndexOf(@"\COMMON");


            strFilePath = XmlFilePath.Substring(0, nIndex);
            path = strFilePath + @"\Common\CanCycle";

            FenuName = "";
            isMenu = false;
            isButton = false;

            // The text is read through Utility.StreamReader, which takes the path and a fixed key
            // string, and the XML reader wraps that stream.
            System.IO.TextReader reader = Utility.StreamReader(XmlFilePath,
            "<FILE_DECRYPTION_KEY>");

            XmlTextReader xmlTextReader = new XmlTextReader(reader);
            xmlTextReader.XmlResolver = null;
            try
            {
                while (xmlTextReader.Read())
                {
                    switch (xmlTextReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                if (Str.Equ(xmlTextReader.Name.Trim(), "root"))
                                {
                                    // Only these five attributes of the root element are read; any
                                    // other attribute is ignored.
                                    while (xmlTextReader.MoveToNextAttribute())
                                    {
                                        if (Str.Equ(xmlTextReader.Name, "outline"))
                                        {
                                            m_outline = xmlTextReader.Value.Trim();
                                        }
                                        else if (Str.Equ(xmlTextReader.Name, "x"))
                                        {
                                            m_MenuX = xmlTextReader.Value.Trim();
                                        }
                                        else if (Str.Equ(xmlTextReader.Name, "y"))
                                        {
                                            m_MenuY = xmlTextReader.Value.Trim();
                                        }
                                        else if (Str.Equ(xmlTextReader.Name, "w"))
                                        {
                                            m_MenuW = xmlTextReader.Value.Trim();
                                        }
                                        else if (Str.Equ(xmlTextReader.Name, "h"))
                                        {
                                            m_MenuH = xmlTextReader.Value.Trim();
                                        } 
                                    }
                                }
                                //功能表的名字
                                else if (Str.Equ(xmlTextReader.Name.Trim(),"fenu") )
                                {
                                    // A fenu element opens a menu section; its name attribute
                                    // labels every cycle added until the matching end tag.
                                    isMenu = true;
                                    while (xmlTextReader.MoveToNextAttribute())
                                    {
                                        if (Str.Equ(xmlTextReader.Name, "name"))
                                        {
                                            FenuName = xmlTextReader.Value;
                                        }
                                    }
                                }
                                if (isMenu)
                                {
                                    // 判斷是否為循環功能表內容
                                    if (Str.Equ(xmlTextReader.Name.Trim(),"button"))
                                    {
                                        isButton = true;
                                    }
                                    //某循環名稱對應執行的網頁
                                    if (isButton && Str.Equ(xmlTextReader.Name.Trim(), "action"))
                                    {
                                        // The action text is upper-cased, so stored codes and file
                                        // names are upper-case.
                                        action = xmlTextReader.ReadString().ToUpper().Trim();
                                        ActionCodeName = "";
                                        if (action.IndexOf("SHOW::") >= 0)
                                        {
                                            // Takes everything after the first six characters, the
                                            // length of SHOW::.
                                            ActionCodeName = action.Substring(6, action.Length - 6);
                                            TempCycle = new CycleInfo();
                                            TempCycle.CodeType = 2;//若含有::為APP路徑，反之為內建路徑
                                            // An app action keeps its last segment as the code and
                                            // turns the rest into a path under the CanCycle
                                            // folder: SHOW::APP1::G81 gives code G81 and file
                                            // path\APP1\G81.xml.
                                            if (ActionCodeName.IndexOf("::") > -1)
                                            {
                                                //含有"::"為APP指令，記錄最後一段指令與檔案路徑
                                                TempCycle.CycleCodeValue = ActionCodeName.Substring(ActionCodeName.LastIndexOf("::") + 2);
                                                //輸出字串以\取代 ::
                                                TempCycle.CycleFileName = path + @"\" + ActionCodeName.Replace("::", @"\") + ".xml";
                                            }
                                            else
                                            {
                                                TempCycle.CycleCodeValue = ActionCodeName;
                                                // Built-in cycles load from SysCycleLatheXml on
                                                // lathes and from SysCycleXml otherwise. Only the
                                                // file name goes through InvLatheTypeTransform;
                                                // CycleCodeValue keeps the code as written.
                                                if (Machine.isLathe)
                                                {
                                                    TempCycle.CycleFileName = Paths.Res.RePath(@"\Common\" + "CanCycle" + @"\" + "SysCycleLatheXml" + @"\" + InvLatheTypeTransform(ActionCodeName) + ".xml");
                                                }
                                                else
                                                {
                                                    TempCycle.CycleFileName = Paths.Res.RePath(@"\Common\" + "CanCycle" + @"\" + "SysCycleXml" + @"\" + InvLatheTypeTransform(ActionCodeName) + ".xml");
                                                }
                                            }
                                            // SHOW entries start with no arguments;
                                            // UpdateCycleArguAddr loads them on first use.
                                            TempCycle.DataReady = false;
                                            TempCycle.FenuName = FenuName;
                                            CycleInfo isExist = new CycleInfo();
                                            isExist.CycleCodeValue = TempCycle.CycleCodeValue;
                                            // A SHOW code is added only when this search does not
                                            // find it in CycleList.
                                            int PosOfCycle = CycleList.BinarySearch(0, CycleList.Count, isExist, new myGCodeCompare());
                                            if (PosOfCycle < 0)
                                            {
                                                CycleList.Add(TempCycle);
                                            }
                                        }

                                        //Check GCode Action
                                        if (action.IndexOf("INSERT::") >= 0)
                                        {
                                            // INSERT:: is eight characters long. If the rest
                                            // contains "::", the code is the text after the first
                                            // "::" and the path gets no .xml suffix:
                                            // INSERT::GRP::G70 gives code G70 and path\GRP\G70.
                                            // Without "::" the file name is the CanCycle folder
                                            // itself.
                                            ActionCodeName = action.Substring(8, action.Length - 8);
                                            TempCycle = new CycleInfo();
                                            TempCycle.CodeType = 1;
                                            if (ActionCodeName.IndexOf("::") > -1)
                                            {
                                                TempCycle.CycleCodeValue = ActionCodeName.Substring(ActionCodeName.IndexOf("::") + 2, ActionCodeName.Length - ActionCodeName.IndexOf("::") - 2);

                                                TempCycle.CycleFileName = path + @"\" + ActionCodeName.Replace("::", @"\");

                                            }
                                            else
                                            {
                                                TempCycle.CycleCodeValue = ActionCodeName;
                                                TempCycle.CycleFileName = path;
                                            }
                                            // INSERT entries are marked ready and get no ArguAddr,
                                            // so UpdateCycleArguAddr skips them and their ArguAddr
                                            // stays null. Unlike SHOW entries, they are appended
                                            // without a lookup.
                                            TempCycle.DataReady = true;
                                            TempCycle.FenuName = FenuName;
                                            CycleList.Add(TempCycle);
                                        }

                                    }
                                }

                                break;
                            }
                        case XmlNodeType.EndElement:
                            {
                                // Closing fenu ends the menu section; actions outside a fenu and
                                // button pair are ignored.
                                if (Str.Equ(xmlTextReader.Name.Trim(),"fenu"))
                                {
                                    FenuName = "";
                                    isMenu = false;
                                    isButton = false;
                                }
                                if (isMenu && Str.Equ(xmlTextReader.Name.Trim(), "button"))
                                {
                                    isButton = false;
                                }

                                break;
                            }
                    }
                }
                // Sorting once all entries are added is what lets GetCycleInfo and
                // UpdateCycleArguAddr binary-search the list.
                myGCodeCompare myCompare = new myGCodeCompare();
                //排序G碼
                CycleList.Sort(myCompare);

                return true;
            }
            catch
            {
                // Entries appended before the exception stay in CycleList without the final sort.
                if (xmlTextReader != null) xmlTextReader.Close();
                return false;
            }
        }
        #endregion
     }
}
