/*
 * Loads screen description files into the OCBrowser base. Files whose SCREEN element is marked
 * DotNetExtension are rebuilt before loading. LoadPage_OB_Extension re-serializes each top-level
 * node: CoordBox nodes become CoordBoxNode objects, INPUT nodes also register mappings through
 * InputNode, and everything else is kept as plain markup. ShowScreen joins these into one Screen
 * document and builds the axis table m_szAxisChangeInfo. Two timers, started through
 * UpdateCoordData, refresh axis captions and colours from CNC and PLC data. Paging, coordinate
 * type, visibility and language changes rewrite component properties, and value-change
 * notifications copy R registers back to registry variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;

namespace Calleno.MMICommon.OBControl
{
    public class OB_Extension : Calleno.OpenCNC.Forms.OCBrowser
    {
        object m_scrParent;

        /// <summary>
        /// Both constructors create the timers and subscribe CoodTitleChange to the static
        /// DoLanguageChange event, which then holds a reference to this control.
        /// </summary>
        public OB_Extension()
        {
            InitializeComponent();
            Calleno.MMICommon.Machine.Param.DoLanguageChange += new MMICommon.Machine.Param.LanguageChange(CoodTitleChange);
        }

        public OB_Extension(object Scr_Parent)
        {
            InitializeComponent();
            m_scrParent = Scr_Parent;
            Calleno.MMICommon.Machine.Param.DoLanguageChange += new MMICommon.Machine.Param.LanguageChange(CoodTitleChange);
        }

        #region ========== Const ==========

        /// <summary>
        /// Parses one serialized INPUT block. A MappingRtoL is added to the list only when Name,
        /// InputStorage and RegistryVar have non-empty text and MappingToRegistry is exactly "1".
        /// In that case the registry variable is also copied into the R register. The constructor
        /// does all the work.
        /// </summary>
        private class InputNode
        {
			public InputNode(string szDataIn,MappingList mappingList)
			{
               XmlDocument xmlDoc = new XmlDocument();
			   xmlDoc.LoadXml(szDataIn);
               XmlNodeReader xmlReader = new XmlNodeReader(xmlDoc);

               string szNodeName;
               MappingRtoL mappingItem;
               string getName = "";
               string getInputstorage = "";
               string getRegName = "";
               string getIsUsed = "";

               // Each of the four recognised elements raises exactly one flag. The next text node
               // is stored for that flag and clears it, so only the first text after the element
               // is kept.
               bool IsReadName = false;
               bool IsReadinputstorage = false;
               bool IsReadRegistryVar = false;
               bool IsReadMappingToRegistryVar = false;

               while (xmlReader.Read())
               {
                   switch (xmlReader.NodeType)
                   {
                       case (XmlNodeType.Element):
                           {
                               szNodeName = xmlReader.Name;
                               // 依據不同的名稱執行不同的動作
                               if (MMICommon.Tools.Str.Equ(szNodeName, "Name"))
                               {
                                   IsReadName = true;
                                   IsReadinputstorage = false;
                                   IsReadRegistryVar = false;
                                   IsReadMappingToRegistryVar = false;
                               }
                               else if (MMICommon.Tools.Str.Equ(szNodeName, "InputStorage"))
                               {
                                   IsReadName = false;
                                   IsReadinputstorage = true;
                                   IsReadRegistryVar = false;
                                   IsReadMappingToRegistryVar = false;
                               }
                               else if (MMICommon.Tools.Str.Equ(szNodeName, "RegistryVar"))
                               {
                                   IsReadName = false;
                                   IsReadinputstorage = false;
                                   IsReadRegistryVar = true;
                                   IsReadMappingToRegistryVar = false;
                               }
                               else if (MMICommon.Tools.Str.Equ(szNodeName, "MappingToRegistry"))
                               {
                                   IsReadName = false;
                                   IsReadinputstorage = false;
                                   IsReadRegistryVar = false;
                                   IsReadMappingToRegistryVar = true;
                               }
                               break;
                           }

                       case (XmlNodeType.Text):
                           {
                               if (IsReadName)
                               {
                                   getName = xmlReader.Value;
								   IsReadName = false;
                               }
                               else if (IsReadinputstorage)
                               {
                                   getInputstorage = xmlReader.Value;
								   IsReadinputstorage = false;
                               }
                               else if (IsReadRegistryVar)
                               {
                                   getRegName = xmlReader.Value;
								   IsReadRegistryVar = false;
                               }
                               else if (IsReadMappingToRegistryVar)
                               {
                                   getIsUsed = xmlReader.Value;
								   IsReadMappingToRegistryVar = false;
                               }
                               break;
                           }
							case (XmlNodeType.EndElement):
                            {
								// The collected texts are evaluated only when the closing INPUT
								// tag is reached, after all four have had a chance to be read.
								if(MMICommon.Tools.Str.Equ(xmlReader.Name,"INPUT"))
								{
								  try
								  {
                                     if (getName.Length > 0 && getInputstorage.Length > 0 && getRegName.Length > 0 && getIsUsed == "1")
                                     {
                                        mappingItem = new MappingRtoL(getName, getInputstorage, getRegName);
                                        mappingList.Add(mappingItem);
										// Count - 1 is the mapping just added. If the register
										// copy fails, the error is ignored and the mapping stays
										// in the list. If creating or adding the mapping fails,
										// the outer catch ignores it and nothing is added.
										try
                                        {
                                            int i = mappingList.Count - 1;
                                            Calleno.OpenCNC.Cnc.PLC.RRegister[mappingList[i].RRegister] = Calleno.OpenCNC.Cnc.RegistryVar[mappingList[i].LRegisry];
                                        }
										catch (Exception) { }
                                     }
								     }
										catch(Exception)
										{ }
						        }
                                break;
                            }
                   }
               }
			}
		}
        #endregion
        
        /// <summary>
        /// Set by LoadPage_OB_Extension. The public paging, coordinate type and visibility methods
        /// do nothing while it is false.
        /// </summary>
        bool m_bDotNetExtension = false;
		/// <summary>
		/// Path of the last file passed in. ShowScreen loads the rebuilt markup together with this
		/// path when the file still exists.
		/// </summary>
		string m_szFileName="";
        /// <summary>
        /// Markup of every top-level node other than CoordBox, each followed by CRLF, in document
        /// order.
        /// </summary>
        string m_szNormalNodeData = "";
        string m_szNodeDataForShow;
        /// <summary>
        /// Filled in document order; only the first m_nNodeCounter entries are read.
        /// </summary>
        List<CoordBoxNode> m_CoordBoxNodeList = new List<CoordBoxNode>();
        Timer m_tmr50ms;
        Timer m_tmr300ms;
        /// <summary>
        /// Scratch cursor that is set before each use; no method reads a value left by an earlier
        /// call.
        /// </summary>
        CoordBoxNode m_ReadCoordBoxNode;
        int m_nNodeCounter = 0;
        /// <summary>
        /// One row per displayed axis slot, with five columns taken from CurrentDisplayAxis. Column
        /// 0 is the axis ID, column 1 the component whose ForeColor the 300 ms timer sets, and
        /// columns 2 to 4 the colours it chooses between.
        /// </summary>
        string[,] m_szAxisChangeInfo;
        /// <summary>
        /// Sum of PageSize over all CoordBoxes. It is both the row count of m_szAxisChangeInfo and
        /// the row limit of the 300 ms timer.
        /// </summary>
        int m_nShowDispNum = 0;
        int m_nAxisCount = 0;
        /// <summary>
        /// Last extension file parsed. Parsing the same file again stops at SCREEN and reuses the
        /// node lists already built.
        /// </summary>
        string m_szPreFilename = "";
        /// <summary>
        /// True when any CoordBox asked for timer updates. UpdateCoordData starts the 50 ms timer
        /// only while this is set.
        /// </summary>
        bool m_bTmr50msEnabled_ = false;
        /// <summary>
        /// Language the CoordBox titles were last built for; CoodTitleChange compares the current
        /// language against it.
        /// </summary>
        int m_nLocaleID = OpenCNC.ResMap.Locale;

        private const uint OCBRNM_REQUESTEDIT = 0xFFFFF7CC; 
        private const uint OCBRNM_VALUECHANGED = 0xFFFFF7C7; 
        private const uint OCBRNM_DOACTION = 0xFFFFF7C2;
        private const uint OCBRNM_LBUTTONDOWN = 0xFFFFF7C1;
        private const uint OCBRNM_LBUTTONUP = 0xFFFFF7C0; 
        private const uint OCBRNM_LBUTTONDRAG = 0xFFFFF7BF; 

        /// <summary>
        /// Mappings collected from INPUT nodes, searched by component name when a value change
        /// arrives.
        /// </summary>
        MappingList m_MappingList = new MappingList();
        /// <summary>
        /// Caches, per upper-cased path, whether the file is a DotNetExtension screen, so the line
        /// scan runs once per file.
        /// </summary>
        Hashtable m_isFileExtension = new Hashtable();

		/// <summary>
		/// Returns false for a missing or non-extension file, and true after an extension screen
		/// has been rebuilt and shown. bShow reaches base.LoadPage only on the cached and line-scan
		/// paths.
		/// </summary>
		public bool LoadPage_OB_Extension(string szFilename,bool bShow) 
		{       
            if(!File.Exists(szFilename))
            {
                return false;
            }
            
            m_szFileName = szFilename;

            string szXMLData = "";
            string szNodeName;
            string szScreenPath;

            int nSlashPos = 0;

            for (int i = 0; i < szFilename.Length; i++)
            {
                if (szFilename.Substring(i, 1) == "\\")
                    nSlashPos = i;
            }

            szScreenPath = szFilename.Substring(0, nSlashPos + 1);

            //如果文件內容曾經判斷過就直接執行
            if (m_isFileExtension.ContainsKey(szFilename.ToUpper()))
            {
                // A cached result skips both scans and the rebuild: the file goes straight to
                // base.LoadPage and the cached flag is returned.
                this.m_bDotNetExtension = (bool)m_isFileExtension[szFilename.ToUpper()];
                base.LoadPage(szFilename, bShow);
                return m_bDotNetExtension;
            }

            // 確認是否為dotnet extension
			StreamReader reader1 = Utility.StreamReader(szFilename,"1ADKWUHG6SLM");
            // The first line containing SCREEN, in any case, decides. If that line also holds
            // DOTNETEXTENSION, the result is cached as true and the XML pass follows. Otherwise it
            // is cached as false and the file is loaded unchanged. If no line contains SCREEN,
            // nothing is cached and the XML pass decides.
            while(!reader1.EndOfStream)
            {
                string szTemp = reader1.ReadLine();
                if (szTemp.ToUpper().IndexOf("SCREEN") >= 0)
                {
                    if (szTemp.ToUpper().IndexOf("DOTNETEXTENSION") >= 0)
                    {
                        this.m_isFileExtension.Add(szFilename.ToUpper(), true);
                        this.m_bDotNetExtension = true;
                        break;
                    }
                    else
                    {
                        this.m_isFileExtension.Add(szFilename.ToUpper(), false);
                        this.m_bDotNetExtension = false;
                        base.LoadPage(szFilename, bShow);
                        return false;
                    }
                }
            }

            // The file is opened a second time through Utility.StreamReader with the same second
            // argument. XmlResolver is cleared so no external resources are resolved.
            XmlTextReader xmlReader = new XmlTextReader(Utility.StreamReader(szFilename, "1ADKWUHG6SLM"));
            xmlReader.XmlResolver = null;

            // Depth counter: SCREEN brings it to 0, its direct children are level 1 and deeper
            // nodes are level 2 or more. Only level-1 end tags finish a block.
            int nLevel = -1;
            bool isPicturePath=false;
            
            while (xmlReader.Read()) 
            {
                // 確認是否為Screen
                if (xmlReader.NodeType == XmlNodeType.Element && 
                    MMICommon.Tools.Str.Equ(xmlReader.Name,"SCREEN"))
                {
                    // 檢查tag名稱不是DotNetExtension，先跳離
                    xmlReader.MoveToNextAttribute();
                    // The reader now sits on SCREEN's first attribute, whose value must be
                    // DotNetExtension. Because NodeType is then Attribute, the switch below takes
                    // the Attribute case, which is why SCREEN's level is raised here and not in
                    // the Element case.
                    if (MMICommon.Tools.Str.NotEqu(xmlReader.Value, "DotNetExtension"))
                    {
                        m_bDotNetExtension = false;
                        base.LoadPage(szFilename, true);
                        return false;
                    }
                    // When the file equals the one parsed last, parsing stops here and ShowScreen
                    // runs with the existing CoordBox list and normal markup.
                    if (m_szPreFilename != szFilename)
                    {
                        m_szPreFilename = szFilename;
                        m_CoordBoxNodeList.Clear();
                        m_nNodeCounter = 0;
                        m_szNormalNodeData = "";
                        m_bDotNetExtension = true;
                        nLevel++;
                    }
                    else
                    {
                        break;
                    }
                }

                switch (xmlReader.NodeType)
                {
                    // 是節點開頭
                    case (XmlNodeType.Element):
                        {
                            nLevel++;
                            // Read while the reader is still on the element, before the attribute
                            // loop moves it onto attribute nodes.
                            bool bEmptyElement = xmlReader.IsEmptyElement;
                            // Elements at level 0 are not written; every deeper element is rebuilt
                            // as a start tag with its attributes.
                            if (nLevel > 0)
                            {
                                szNodeName = xmlReader.Name;
                                // 若為PictureXmlTag 表示此node有檔案或圖片參照
                                // 需取得目錄並接著
                                if (MMICommon.Tools.Str.Equ(szNodeName, "Picture") || 
                                    MMICommon.Tools.Str.Equ(szNodeName, "HintPicture"))
                                {
                                    isPicturePath = true;
                                }
                                else
                                {
                                    isPicturePath = false;
                                }
                                // 讀取property
                                int i;
                                for (i = 0; i < xmlReader.AttributeCount; i++)
                                {
                                    xmlReader.MoveToNextAttribute();
                                    // Attribute values come back unescaped, so &, <, > and the
                                    // double quote are escaped again before the value is put
                                    // between quotes.
                                    string szAttrValue = xmlReader.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
                                    szNodeName = szNodeName + " " + xmlReader.Name + "=\"" + szAttrValue + "\"";
                                }
                                szNodeName = "<" + szNodeName + ">";
                                szXMLData += szNodeName;

                            }
                            // An empty element has no EndElement node of its own. After
                            // MoveToElement restores its Name, control jumps to the EndElement
                            // case, which writes a closing tag and applies the same level-1
                            // handling. For example, <Lab/> at level 1 becomes <Lab></Lab> and
                            // finishes a block.
                            if (bEmptyElement)
                            {
                                xmlReader.MoveToElement();
                                if (nLevel > 0)
                                {
                                    goto case XmlNodeType.EndElement;
                                }
                                // A level-0 empty element only undoes its own increment.
                                nLevel--;
                            }
                            break;
                        }
                    // 是檔案內容
                    case (XmlNodeType.Text):
                        {
                            string szTemp;
                            // 寫入顯示資料
                            if (!isPicturePath)
                            {
                                szTemp = xmlReader.Value;
                                // The reader returns text unescaped and the node is re-emitted as
                                // XML, so the three characters are escaped again. & must go first,
                                // or "&lt;" would turn into "&amp;lt;". For example "a<b" becomes
                                // "a&lt;b".
                                szTemp = szTemp.Replace("&", "&amp;");
                                szTemp = szTemp.Replace("<", "&lt;");
                                szTemp = szTemp.Replace(">", "&gt;");

                                szXMLData += szTemp;
                            }
                            else
                            {
                                // Picture and HintPicture text is written without escaping. A
                                // value starting with a backslash is kept as it is; anything else
                                // gets the screen folder in front, e.g. img\a.bmp becomes
                                // C:\Scr\img\a.bmp.
                                if (xmlReader.Value[0] == '\\')
                                {
                                    szXMLData += xmlReader.Value;
                                }
                                else
                                {
                                    szXMLData += szScreenPath + xmlReader.Value;
                                }
                            }
                                break;
                        }
                    // 結尾
                    case (XmlNodeType.EndElement):
                        {

                            szXMLData = szXMLData + "</" + xmlReader.Name + ">" + "\r\n";

                            // End of a top-level node, so szXMLData now holds exactly that node's
                            // markup.
                            if (nLevel == 1)
                            {
                                if (MMICommon.Tools.Str.Equ(xmlReader.Name, "INPUT"))
                                {
                                    // INPUT markup is passed with its line breaks removed. The
                                    // InputNode constructor fills m_MappingList and sets the
                                    // register, and the same markup is also kept with the normal
                                    // nodes below.
                                    InputNode input = new InputNode(szXMLData.Replace("\r\n", ""),m_MappingList);
                                }
                                // Unlike the other name checks, this is an exact, case-sensitive
                                // == comparison.
                                if (xmlReader.Name == "CoordBox")
                                {
                                    // The Insert index reads the counter before the increment and
                                    // the CoordBoxNode argument reads it after. So the first
                                    // CoordBox is stored at index 0 with number 1, the same
                                    // 1-based numbering CoordBoxPageChanged uses as j + 1 in
                                    // component names.
                                    m_CoordBoxNodeList.Insert(m_nNodeCounter++, new CoordBoxNode(szXMLData, m_nNodeCounter));
                                }
                                else
                                {
                                    m_szNormalNodeData = m_szNormalNodeData + szXMLData + "\r\n";
                                }
                                szXMLData = "";
                            }
                            nLevel--;
                            break;
                        }
                    case (XmlNodeType.Attribute):
                        { break; }
                }
            }
            xmlReader.Close();
            ShowScreen();
            return true;
		}

        /// <summary>
        /// Builds the page from an XML declaration, a Screen root holding the normal markup, each
        /// CoordBox's GetXmlData output and the closing tag. The result goes to LoadXML, together
        /// with the file path when that file still exists.
        /// </summary>
        private void ShowScreen()
        {
            m_bTmr50msEnabled_=false;
            m_szNodeDataForShow = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Screen>\r\n";
            m_szNodeDataForShow = m_szNodeDataForShow + m_szNormalNodeData + "\r\n";
            // m_bTmr50msEnabled_ ends true if any CoordBox has bUpdateAxisValueOnTimer.
            // m_nAxisCount keeps the TotalShowAxis of the last CoordBox.
            for (int i = 0; i < m_nNodeCounter; i++)
            {
                m_ReadCoordBoxNode = m_CoordBoxNodeList[i];
                m_nAxisCount = m_ReadCoordBoxNode.TotalShowAxis;
                m_szNodeDataForShow += m_ReadCoordBoxNode.GetXmlData(); 
				if(m_ReadCoordBoxNode.bUpdateAxisValueOnTimer)
                {
					m_bTmr50msEnabled_ = true;
                }
            }
            m_szNodeDataForShow += "</Screen>";

            if (File.Exists(m_szFileName))
            {
                LoadXML(m_szFileName, m_szNodeDataForShow);
            }
            else
            {
                LoadXML(m_szNodeDataForShow);
            }


            if (m_nNodeCounter > 0)
            {
                // 計算這個畫面所有顯示出的CoordBox軸數(不管是否可視)
                m_nShowDispNum = 0;
                for (int j = 0; j < m_nNodeCounter; j++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[j];
                    m_nShowDispNum += m_ReadCoordBoxNode.PageSize;
                }
                // Rows are sized for a full page of every CoordBox; two boxes with PageSize 4 give
                // 8 rows.
                m_szAxisChangeInfo = new String[m_nShowDispNum, 5];
                // 讀取目前有顯示的軸數
                string[] szTmpSplit;
                int nLocation = 0;
                for (int j = 0; j < m_nNodeCounter; j++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[j];
                    // Each axis has five fields, and the trailing ';' gives one extra empty item
                    // that Length / 5 drops: ten fields split into 11 items and make 2 rows.
                    szTmpSplit = m_ReadCoordBoxNode.CurrentDisplayAxis().Split(';');
                    //最後一個是空值;
                    for (int i = 0; i < szTmpSplit.Length / 5; i++)
                    {
                        m_szAxisChangeInfo[nLocation, 0] = szTmpSplit[i * 5];
                        m_szAxisChangeInfo[nLocation, 1] = szTmpSplit[i * 5 + 1];
                        m_szAxisChangeInfo[nLocation, 2] = szTmpSplit[i * 5 + 2];
                        m_szAxisChangeInfo[nLocation, 3] = szTmpSplit[i * 5 + 3];
                        m_szAxisChangeInfo[nLocation, 4] = szTmpSplit[i * 5 + 4];
                        nLocation++;
                    }
                    // 將使用者關閉的Coordbox隱藏
                    if (!m_ReadCoordBoxNode.bVisible)
                    {
                        // A CoordBox with bVisible false is hidden right after the page is loaded.
                        CoordVisibleChange(m_ReadCoordBoxNode, false);
                    }
                }
            }
        }

        /// <summary>
        /// Both timers start disabled, and only UpdateCoordData enables them. Windows Forms timers
        /// tick on the UI thread, so ticks run between UI messages.
        /// </summary>
        private void InitializeComponent()
        {
            m_tmr300ms = new System.Windows.Forms.Timer();
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            m_tmr50ms = new System.Windows.Forms.Timer();
            m_tmr50ms.Enabled = false;
            m_tmr50ms.Interval = 50;
            m_tmr50ms.Tick += new EventHandler(m_tmr50ms_Tick);
        }



        /// <summary>
        /// Refreshes the position caption of every axis on the current page of each CoordBox. The
        /// null check keeps it idle until ShowScreen has built the table.
        /// </summary>
        private void m_tmr50ms_Tick(object sender, EventArgs e)
        {
            if (m_szAxisChangeInfo == null)
            {
                return;
            }

            // 確認是否主軸顯示與否
            // Check if x,y,z,a axis has spindle display, if yes, 
            // change spindle lstatus even if position is shared
            // (Update position not update status, update status not update position)
            Machine.Spindle.Off_StatusUpdate();

            for (int i = 0; i < m_nNodeCounter; i++)
            {
                CoordBoxNode CoordBox = m_CoordBoxNodeList[i];
                // Start_Show_Index is inclusive and End_Show_Index exclusive. In szAxisInfo,
                // column 0 holds the axis ID, column 3 the caption component and column 4 the data
                // address.
                for (int j = CoordBox.Start_Show_Index; j < CoordBox.End_Show_Index; j++)
                {
                    // The value polled at 260 plus the axis ID is used as the number of decimals;
                    // 3 gives the format 0.000.
                    string szDec = "0.";
                    int nAxisID = Utility.FastIntParse(CoordBox.szAxisInfo[j, 0]);
                    for (int k = 0; k < OpenCNC.Cnc.State.Polling(260 + nAxisID); k++)
                    {
                        szDec += "0";
                    }

                    if (Machine.Axis.isSpindleAxis(nAxisID) &&
                        !Machine.Param.isSpindlePosDisplay &&
                        !Machine.Spindle.Off_StatusInAxisID[nAxisID])
                    {
                        // When spindle positions are hidden and a spindle axis is not flagged in
                        // the spindle status, zero is shown in the same format.
                        ComponentProperty[CoordBox.szAxisInfo[j, 3] + ".Caption"] = 0.0.ToString(szDec);
                        continue;
                    }

                    int nDecimal = OpenCNC.Cnc.State.Polling(260 + nAxisID);

                    string szDesAddress = CoordBox.szAxisInfo[j, 4];
                    int nDesAddress;
                    int nPosValue;
                    try
                    {
                        // The address's first character is dropped and the rest is polled. An
                        // unparsable address or a failing poll shows 0.
                        nDesAddress = Convert.ToInt32(szDesAddress.Substring(1));

                        nPosValue = OpenCNC.Cnc.State.Polling(nDesAddress);
                    }
                    catch
                    {
                        nPosValue = 0;
                    }

                    // Example: raw 12345 with 3 decimals becomes 12.345, and -500 with 2 decimals
                    // shows as -5.00.
                    double nPosition = nPosValue / Math.Pow(10, nDecimal);
                    ComponentProperty[CoordBox.szAxisInfo[j, 3] + ".Caption"] = nPosition.ToString(szDec);
                }
            }
        }

		/// <summary>
		/// Moves every CoordBox one page up or down together. It then rebuilds m_szAxisChangeInfo
		/// for the new pages, using the row count ShowScreen allocated. Finally it hides the
		/// previous page's label and display components and shows the current page's.
		/// </summary>
		public void CoordBoxPageChanged(bool bPageup)
		{
            if (m_bDotNetExtension && m_nNodeCounter > 0)
            {
                int i;
                for (i = 0; i < m_nNodeCounter; i++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[i];
                    if (bPageup)
                    {
                        m_ReadCoordBoxNode.PageUp();
                    }
                    else
                    {
                        m_ReadCoordBoxNode.PageDown();
                    }
                }

                string[] szTmpSplit;
                int nLocation = 0;
                m_szAxisChangeInfo = new String[m_nShowDispNum, 5];
                for (int j = 0; j < m_nNodeCounter; j++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[j];
                    szTmpSplit = m_ReadCoordBoxNode.CurrentDisplayAxis().Split(';');
                    //最後一個是空值;
                    for (int k = 0; k < szTmpSplit.Length / 5; k++)
                    {
                        m_szAxisChangeInfo[nLocation, 0] = szTmpSplit[k * 5];
                        m_szAxisChangeInfo[nLocation, 1] = szTmpSplit[k * 5 + 1];
                        m_szAxisChangeInfo[nLocation, 2] = szTmpSplit[k * 5 + 2];
                        m_szAxisChangeInfo[nLocation, 3] = szTmpSplit[k * 5 + 3];
                        m_szAxisChangeInfo[nLocation, 4] = szTmpSplit[k * 5 + 4];
                        nLocation++;
                    }
                }

                for (int j = 0; j < m_nNodeCounter; j++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[j];
                    // 將之前CoordBox 隱藏
                    int nShowBeginNodeNo = (m_ReadCoordBoxNode.Pre_Page - 1) * m_ReadCoordBoxNode.PageSize + 1;
                    int nShowEndNodeNo = nShowBeginNodeNo + m_ReadCoordBoxNode.PageSize;
                    for (int k = nShowBeginNodeNo; k < System.Math.Min(nShowEndNodeNo,
                        m_ReadCoordBoxNode.TotalShowAxis + 1); k++)
                    {
                        // Component names combine the axis ID with the box number; axis 3 in the
                        // first box gives Lab_3Axis_Cord1 and Dsp_3Axis_Cord1.
                        ComponentProperty["Lab_" + m_ReadCoordBoxNode.szAxisInfo[k - 1, 0] +
                            "Axis_Cord" + (j + 1).ToString() + ".visible"] = "false";
                        //Axis名稱可能為空值，不見得永遠空在前面
                        ComponentProperty["Dsp_" + m_ReadCoordBoxNode.szAxisInfo[k - 1, 0] +
                            "Axis_Cord" + (j + 1).ToString() + ".visible"] = "false";
                    }
                    // 將目前分頁的顯示出來
                    nShowBeginNodeNo = (m_ReadCoordBoxNode.Current_Page - 1) * m_ReadCoordBoxNode.PageSize + 1;
                    nShowEndNodeNo = nShowBeginNodeNo + m_ReadCoordBoxNode.PageSize;
                    // Showing runs after hiding, so an axis whose components appear on both pages
                    // ends up visible.
                    for (int k = nShowBeginNodeNo; k < System.Math.Min(nShowEndNodeNo,
                        m_ReadCoordBoxNode.TotalShowAxis + 1); k++)
                    {
                        ComponentProperty["Lab_" + m_ReadCoordBoxNode.szAxisInfo[k - 1, 0] +
                            "Axis_Cord" + (j + 1).ToString() + ".visible"] = "true";
                        ComponentProperty["Dsp_" + m_ReadCoordBoxNode.szAxisInfo[k - 1, 0] +
                            "Axis_Cord" + (j + 1).ToString() + ".visible"] = "true";
                    }
                }
            }
		}

        /// <summary>
        /// Sets Visible on the components in szAxisInfo columns 2 and 3 for every axis, and on the
        /// title component. bool.ToString gives "True" or "False".
        /// </summary>
        private void CoordVisibleChange(CoordBoxNode CoordBox, bool bVisible)
        {
            for (int i = 0; i < CoordBox.TotalShowAxis; i++)
            {
                ComponentProperty[CoordBox.szAxisInfo[i, 2] + ".Visible"] = bVisible.ToString();
                ComponentProperty[CoordBox.szAxisInfo[i, 3] + ".Visible"] = bVisible.ToString();
            }
            ComponentProperty[CoordBox.TitleComponentName + ".Visible"] = bVisible.ToString();
        }

		public void CoordBoxPageUp()
		{
            CoordBoxPageChanged(true);
		}

		public void CoordBoxPageDown()
		{
            CoordBoxPageChanged(false);
		}

        /// <summary>
        /// Applies a new coordinate type to the CoordBox with the given Name; nothing happens when
        /// no box matches. CoordBoxNode.CoordTypeChange returns colon-separated pairs: the first is
        /// the title component and its caption, the rest are components and their DisplaySource.
        /// </summary>
        public void CoordTypeChange(string szCoordBoxName, int nCoordType)
        {
            if (m_bDotNetExtension && m_nNodeCounter > 0)
            {
                string szTmpStr = "";
                int i, j;

                for (i = 0; i < m_nNodeCounter; i++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[i];
                    if (m_ReadCoordBoxNode.Name == szCoordBoxName)
                    {
                        szTmpStr = m_ReadCoordBoxNode.CoordTypeChange(nCoordType.ToString());
                        break;
                    }
                }

                if (i < m_nNodeCounter)
                {
                    string[] szSplit = szTmpStr.Split(':');
                    // Example: T:Mach:A:s1:B:s2: splits into 7 items, so nLength is 3. Mach
                    // becomes the caption of T, and j = 1 and 2 set A to s1 and B to s2. An empty
                    // caption leaves the title unchanged.
                    int nLength = (szSplit.Length - 1) / 2;
                    if (szSplit[1].Length != 0)
                    {
                        ComponentProperty[szSplit[0] + ".Caption"] = szSplit[1];
                    }
                    for (j = 1; j < nLength; j++)
                    {
                        ComponentProperty[szSplit[j * 2] + ".DisplaySource"] = szSplit[j * 2 + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides only the first CoordBox whose Name matches; the other boxes keep their
        /// state.
        /// </summary>
        public void CoordVisibleChange(string szCoordBoxName, bool bVisible)
        {
            if (m_bDotNetExtension && m_nNodeCounter > 0)
            {
                for (int i = 0; i < m_nNodeCounter; i++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[i];
                    if (m_ReadCoordBoxNode.Name == szCoordBoxName)
                    {
                        CoordVisibleChange(m_ReadCoordBoxNode, bVisible);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For OCBRNM_VALUECHANGED, Param points to the UTF-16 name of the changed component. If an
        /// INPUT mapping exists for that name, the R register value is copied into the registry
        /// variable, the reverse of the copy done at load, and a failed copy is ignored. Every
        /// event still reaches base.OnWindowEvent.
        /// </summary>
        protected override void OnWindowEvent(uint nId, IntPtr Param)
        {
            switch (nId)
            {
                case OCBRNM_VALUECHANGED:
                    {
                        string szCompName = Marshal.PtrToStringUni(Param);
                        int nIndex = m_MappingList.SearchName(szCompName);
                        if (nIndex >= 0)
                        {
                            try
                            {
                                Calleno.OpenCNC.Cnc.RegistryVar[m_MappingList[nIndex].LRegisry] = Calleno.OpenCNC.Cnc.PLC.RRegister[m_MappingList[nIndex].RRegister];
                            }
                            catch (Exception ) 
                            { }
                        }
                        break;
                    }
            }
            base.OnWindowEvent(nId, Param);
        }

        /// <summary>
        /// Writes supplied positions into the current page of the first CoordBox whose Type equals
        /// szDefineType. Row 0 of the display info holds axis IDs and row 1 the caption components.
        /// nDefineCoord is indexed by ID - 1, so axis 1 reads element 0. Any exception is
        /// swallowed, and captions not yet written keep their old text.
        /// </summary>
        public void UpdateDefineCoordValue(string szDefineType, int[] nDefineCoord)
        {
            try
            {
                int nIndex;
                string[,] szDisplayInfo=null;
                for (nIndex = 0; nIndex < m_nNodeCounter; nIndex++)
                {
                    m_ReadCoordBoxNode = m_CoordBoxNodeList[nIndex];
                    if (m_ReadCoordBoxNode.Type == szDefineType)
                    {
                        szDisplayInfo = m_ReadCoordBoxNode.GetCurrentPageDisplayInfo();
                        break;
                    }
                }
                if (szDisplayInfo != null)
                {
                    double nOutput = 0;

                    // Check if x,y,z,a axis has spindle display, if yes, 
                    // change spindle lstatus even if position is shared
                    // (Update position not update status, update status not update position)
                    Machine.Spindle.Off_StatusUpdate();

                    for (nIndex = 0; nIndex < szDisplayInfo.Length; nIndex++)
                    {
                        int nID = Utility.FastIntParse(szDisplayInfo[0, nIndex]);
                        int nDecimal = OpenCNC.Cnc.State[260 + nID];

                        // A spindle axis shows zero when spindle position display is off and the
                        // axis is not flagged in the spindle status.
                        if (Machine.Axis.isSpindleAxis(nID) &&
                            !Machine.Spindle.Off_StatusInAxisID[nID] &&
                            !Machine.Param.isSpindlePosDisplay)
                        {
                            nOutput = 0;
                        }
                        else
                        {
                            nOutput = nDefineCoord[nID - 1] / Math.Pow(10, nDecimal);
                        }

                        // Only 2 to 5 decimals produce a caption; 123456 with 3 decimals shows
                        // 123.456. Any other count leaves the caption unchanged.
                        if (nDecimal == 2)
                        {
                            ComponentProperty[szDisplayInfo[1, nIndex] + ".Caption"] = nOutput.ToString("0.00");
                        }
                        if (nDecimal == 3)
                        {
                            ComponentProperty[szDisplayInfo[1, nIndex] + ".Caption"] = nOutput.ToString("0.000");
                        }
                        if (nDecimal == 4)
                        {
                            ComponentProperty[szDisplayInfo[1, nIndex] + ".Caption"] = nOutput.ToString("0.0000");
                        }
                        if (nDecimal == 5)
                        {
                            ComponentProperty[szDisplayInfo[1, nIndex] + ".Caption"] = nOutput.ToString("0.00000");
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Starts or stops the 300 ms colour refresh. The 50 ms position refresh starts only when
        /// ShowScreen found a CoordBox asking for timer updates, so this must be called after a
        /// page is loaded.
        /// </summary>
        public void UpdateCoordData(bool bUpdate)
        {
            m_tmr300ms.Enabled = bUpdate;
            m_tmr50ms.Enabled = bUpdate && m_bTmr50msEnabled_;
        }

        /// <summary>
        /// Returns the axis IDs on the current page of the CoordBox at nNodeIndex, taking the first
        /// of each five fields. The array is sized End_Show_Index - Start_Show_Index, and (Length -
        /// 1) / 5 skips the empty item after the last ';'. An index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int[] GetDisplayAxisID(int nNodeIndex)
        {
            m_ReadCoordBoxNode = m_CoordBoxNodeList[nNodeIndex];

            string[] szTmpSplit;
            int nTmpSplitCount = m_ReadCoordBoxNode.End_Show_Index - m_ReadCoordBoxNode.Start_Show_Index;
            int[] nAxisID = new int[nTmpSplitCount];
            int nSplitLength = 5;
            szTmpSplit = m_ReadCoordBoxNode.CurrentDisplayAxis().Split(';');

            for (int i = 0; i < (szTmpSplit.Length - 1) / nSplitLength; i++)
            {
                nAxisID[i] = int.Parse(szTmpSplit[i * nSplitLength]);
            }

            return nAxisID;
        }

        /// <summary>
        /// Picks a ForeColor for each table row from PLC bit dumps. CoordBoxNode.CbitArray and
        /// SbitArray map the axis ID to a byte index. A C-bit byte of 0xFF selects column 4;
        /// otherwise an S-bit byte of 0xFF selects column 2; otherwise column 3 is used.
        /// </summary>
        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            byte[] CommDisplaySbitData = OpenCNC.Cnc.PLC.CBit.Dump(0, 227);
            byte[] ch4MeasureData = OpenCNC.Cnc.PLC.SBit.Dump(0, 152);

            for (int i = 0; i < m_nShowDispNum; i++)
            {
                // The first row whose axis ID parses below 1 ends the tick, so no rows after it
                // are updated this time.
                if (Utility.FastIntParse(m_szAxisChangeInfo[i, 0]) < 1)
                {
                    return;
                }
                if (CommDisplaySbitData[CoordBoxNode.CbitArray[Utility.FastIntParse(m_szAxisChangeInfo[i, 0])]] == 0xFF)
                {
                    ComponentProperty[m_szAxisChangeInfo[i, 1] + ".ForeColor"] = m_szAxisChangeInfo[i, 4];
                }
                else if (ch4MeasureData[CoordBoxNode.SbitArray[Utility.FastIntParse(m_szAxisChangeInfo[i, 0])]] == 0xFF)
                {
                    ComponentProperty[m_szAxisChangeInfo[i, 1] + ".ForeColor"] = m_szAxisChangeInfo[i, 2];
                }
                else
                {
                    ComponentProperty[m_szAxisChangeInfo[i, 1] + ".ForeColor"] = m_szAxisChangeInfo[i, 3];
                }
            }
        }
         
        /// <summary>
        /// Handles DoLanguageChange. When the language differs from the one last applied, each
        /// CoordBox rebuilds its strings for its current Type, and only the title caption from the
        /// first pair is applied. The new language is stored only after the update has run, so with
        /// no CoordBoxes loaded the next event tries again.
        /// </summary>
        private void CoodTitleChange()
        {
            if (!m_bDotNetExtension || m_nNodeCounter <= 0)
            {
                return;
            }

            if (m_nLocaleID == MMICommon.Machine.Param.Language)
            {
                return;
            }

            string szTmpStr = "";
            string[] szSplit;
            int i;

            for (i = 0; i < m_nNodeCounter; i++)
            {
                m_ReadCoordBoxNode = m_CoordBoxNodeList[i];
                szTmpStr = m_ReadCoordBoxNode.CoordTypeChange(m_ReadCoordBoxNode.Type);
                szSplit = szTmpStr.Split(':');
                if (szSplit[1].Length != 0)
                {
                    ComponentProperty[szSplit[0] + ".Caption"] = szSplit[1];
                }
            }

            m_nLocaleID = MMICommon.Machine.Param.Language;
        }
    }
}
