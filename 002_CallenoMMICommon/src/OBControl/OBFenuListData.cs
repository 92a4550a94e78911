/*
 * Loads fenu definitions from XML files into a name-sorted list, then turns one fenu's stored XML
 * into a list of button records when asked. AddFenuListData reads each file and keeps every <fenu>
 * element's outer XML, with the name taken from its name attribute. It folds a repeated
 * CanCycleMain into the first one and sorts the list at </root>. ReadFenu needs that sort because
 * it finds names by binary search with the same comparer. BuildButtonArray and SetMenuFile then
 * fill the shared m_ActiveFenu list that ReadFenu hands back.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.MMICommon.OBControl
{
    public class OBFenuListData
    {
        #region Private Definition
        /// <summary>
        /// One loaded fenu: its name and the whole &lt;fenu&gt; element as XML text, which is
        /// parsed again each time ReadFenu asks for it.
        /// </summary>
        public class FenuType
        {
            public string szFenuName;
            public string szXmlData;
        }
        /// <summary>
        /// Raw text copied from one &lt;button&gt; element; a field stays null when its attribute
        /// or child element is absent.
        /// </summary>
        public class ButtonType
        {
            public string szBtnName;
            public string szPosition;
            public string szAction;
            public string szTitle;
            public string szPicture;
            public string szLink;
            public string szHint;
            public string szState;
            public string szVisible;
            public string szMenuFile;
        }
        #endregion
        #region Private Member
        private string m_szFileName = "";
        private int[] m_nStepArray = new int[100];
        private List<FenuType> m_FenuArray = new List<FenuType>();
        /// <summary>
        /// Buttons returned by ReadFenu. The same list instance comes back on every call and is not
        /// emptied between calls, so buttons from earlier reads stay unless a new button with the
        /// same name replaces them.
        /// </summary>
        private List<ButtonType> m_ActiveFenu = new List<ButtonType>();
        #endregion
        #region Constructor
        public OBFenuListData()
        {
        }
        /// <summary>
        /// Loads the file at once; a file that does not exist leaves the list empty.
        /// </summary>
        public OBFenuListData(string szXmlPath)
        {
            m_szFileName = szXmlPath;
            AddFenuListData(szXmlPath);
        }
        #endregion
        #region Public Function

        /// <summary>
        /// Indexes the name-sorted list; an index outside 0..Length()-1 makes the List indexer
        /// throw.
        /// </summary>
        public string GetFenuName(int nIndex)
        {
            FenuType fenu = m_FenuArray[nIndex];
            return (fenu.szFenuName);
        }
        public int Length()
        {
            return (m_FenuArray.Count);
        }
        /// <summary>
        /// Empties only the fenu entries; m_ActiveFenu keeps its buttons.
        /// </summary>
        public void Clear()
        {
            m_FenuArray.Clear();
        }
        /// <summary>
        /// Finds the name by binary search over the sorted list, so entries are only found once
        /// AddFenuListData has sorted them. On a hit, the fenu's XML is parsed into m_ActiveFenu
        /// and that list is returned. On a miss, null is returned and m_ActiveFenu is untouched.
        /// When two entries share a name, which one is found is not fixed.
        /// </summary>
        public List<ButtonType> ReadFenu(string szFenuName)
        {
            int nIndex;
            FenuType fenu = new FenuType();
            FenuType finedFenu;
            myNameCompare nameComparer = new myNameCompare();

            fenu.szFenuName = szFenuName;
            nIndex = m_FenuArray.BinarySearch(0, m_FenuArray.Count, fenu, nameComparer);
            if (nIndex >= 0)
            {
                finedFenu = m_FenuArray[nIndex];
                BuildButtonArray(finedFenu.szXmlData);
                return (m_ActiveFenu);
            }

            return (null);
        }
        /// <summary>
        /// Does nothing for a missing file. The file is opened through Utility.StreamReader with a
        /// key string and read as XML. Any exception closes the reader and shows its message in a
        /// box, and fenus added before the failure are kept.
        /// </summary>
        public void AddFenuListData(string szXmlPath)
        {
            if (File.Exists(szXmlPath) == false)
                return;

            FenuType fenu;
            string szFenuXml;
            XmlTextReader myXmlReader = new XmlTextReader(Utility.StreamReader(szXmlPath, "YOUR_FENU_FILE_KEY"));
            try
            {
                while (myXmlReader.Read())
                {
                    XmlNodeType nt = myXmlReader.NodeType;
                    switch (nt)
                    {
                        case XmlNodeType.Element:
                            if (myXmlReader.Name == "fenu")
                            {
                                fenu = new FenuType();
                                // ReadOuterXml moves the reader past the whole element, so fenu
                                // elements nested inside it are not visited on their own.
                                szFenuXml = myXmlReader.ReadOuterXml();
                                fenu.szFenuName = ReadFenuName(szFenuXml);
                                fenu.szXmlData = szFenuXml;

                                // A second CanCycleMain merges its buttons into the one already
                                // loaded, and the break leaves the switch before the Add. If no
                                // earlier CanCycleMain exists, the merge returns false and this
                                // one is added as a new entry.
                                if (fenu.szFenuName == "CanCycleMain")
                                {
                                    bool bMergeSuccess = MergeFenu("CanCycleMain", fenu);
                                    if (bMergeSuccess)
                                        break;
                                }
                                m_FenuArray.Add(fenu);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Sorting here is what ReadFenu's binary search needs; each file that
                            // reaches </root> sorts the whole list again, entries from earlier
                            // files included. Closing the reader makes the next Read return false
                            // and ends the loop.
                            if (myXmlReader.Name == "root")
                            {
                                OBFenuListData.myNameCompare nameCmp = new OBFenuListData.myNameCompare();
                                m_FenuArray.Sort(nameCmp);
                                myXmlReader.Close();
                            }
                            break;
                        default:
                            break;
                    } // end switch

                } // end while
            }
            catch (Exception ex)
            {
                if (myXmlReader != null)
                    myXmlReader.Close();
                ShowMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Finds the existing entry with the same name by linear search, because the list may not
        /// be sorted yet while a file is loading. Each &lt;button&gt; of the new fenu is copied as
        /// a fresh element that holds only its name attribute and inner XML, then appended under
        /// the existing fenu. The existing entry's XML is then replaced with the result. Returns
        /// false with nothing changed when no entry has the name.
        /// </summary>
        private bool MergeFenu(string szFenuname, FenuType fenuAppend)
        {
            myNameCompare nameComparer = new myNameCompare();

            int nIndex = m_FenuArray.FindIndex(delegate(FenuType f) { return nameComparer.Compare(f, fenuAppend) == 0; });
            if (nIndex < 0)
                return (false);

            XmlDocument miniXML = new XmlDocument();
            miniXML.LoadXml(fenuAppend.szXmlData);

            XmlElement miniRoot = miniXML.DocumentElement;
            XmlNodeList miniTitles = miniRoot.SelectNodes("button");

            XmlDocument myXML = new XmlDocument();
            myXML.LoadXml(m_FenuArray[nIndex].szXmlData);

            // The stored text starts with the <fenu> element itself, so FirstChild is that
            // element.
            XmlNode root = myXML.FirstChild;

            for (int i = 0; i < miniTitles.Count; i++)
            {
                //新增一個node 
                XmlElement newNode = myXML.CreateElement("button");
                //讀取node Attribute
                XmlAttribute node = miniTitles[i].Attributes["name"];

                //加入root
                if (node != null)
                {
                    newNode.SetAttribute("name", node.Value);
                }
                newNode.InnerXml = miniTitles[i].InnerXml;

                root.AppendChild(newNode);
            }

            m_FenuArray[nIndex].szXmlData = myXML.OuterXml;

            return (true);
        }

        /// <summary>
        /// Parses the fragment and returns the name attribute of a fenu element, the last one seen
        /// if there are several, or null when none is found. A parse error stops reading and
        /// returns whatever was found up to that point.
        /// </summary>
        private string ReadFenuName(string szXmlData)
        {
            string szRetFenuName = null;
            StringReader strReader = new StringReader(szXmlData);
            XmlTextReader myXmlReader = new XmlTextReader(strReader);
            try
            {
                while (myXmlReader.Read())
                {
                    XmlNodeType nt = myXmlReader.NodeType;
                    if (nt == XmlNodeType.Element)
                        if (myXmlReader.Name == "fenu")
                        {
                            while (myXmlReader.MoveToNextAttribute())
                            {
                                if (myXmlReader.Name == "name")
                                    szRetFenuName = myXmlReader.Value;
                            }
                        }
                }
                myXmlReader.Close();
                return (szRetFenuName);
            }
            catch
            {
                if (myXmlReader != null)
                    myXmlReader.Close();
                return (szRetFenuName);
            }
        }
        /// <summary>
        /// For each direct &lt;button&gt; child of the root, builds a ButtonType from its name
        /// attribute and from the text of its position, action, title, state, link, picture and
        /// hint children, then sets the menu file. A named button replaces an earlier entry of the
        /// same name and goes to the end; unnamed buttons are always appended.
        /// </summary>
        private void BuildButtonArray(string szXmlData)
        {
            XmlDocument myXML = new XmlDocument();

            myXML.LoadXml(szXmlData);
            XmlNode root = myXML.DocumentElement;

            XmlNodeList buttons = root.SelectNodes("button");
            for (int i = 0; i < buttons.Count; i++)
            {
                ButtonType btn = new ButtonType();
                XmlNode data;
                XmlAttribute node = buttons[i].Attributes["name"];

                //按鈕Atrribute
                if (node != null)
                    btn.szBtnName = buttons[i].Attributes["name"].Value;

                //讀取Button位置資訊
                data = buttons[i].SelectSingleNode("position");
                if (data != null)
                    btn.szPosition = data.InnerText;
                //讀取Action
                data = buttons[i].SelectSingleNode("action");
                if (data != null)
                    btn.szAction = data.InnerText;

                //讀取Button顯示字串
                data = buttons[i].SelectSingleNode("title");
                if (data != null)
                    btn.szTitle = data.InnerText;
                //讀取Button狀態(Active/InActive)
                data = buttons[i].SelectSingleNode("state");
                if (data != null)
                    btn.szState = data.InnerText;
                //讀取Link
                data = buttons[i].SelectSingleNode("link");
                if (data != null)
                    btn.szLink = data.InnerText;
                //讀取Picture
                data = buttons[i].SelectSingleNode("picture");
                if (data != null)
                    btn.szPicture = data.InnerText;
                //讀取Hint
                data = buttons[i].SelectSingleNode("hint");
                if (data != null)
                    btn.szHint = data.InnerText;

                //讀取MenuFile
                SetMenuFile(btn, buttons[i]);

                //若已存在同名按鈕：則先刪除舊按鈕，以新按鈕取代
                if (btn.szBtnName != null)
                {
                    int nIndex = m_ActiveFenu.FindIndex(delegate(ButtonType b) { return new btnCompare().Compare(b, btn) == 0; });
                    if (nIndex >= 0)
                    {
                        m_ActiveFenu.RemoveAt(nIndex);
                    }
                }

                m_ActiveFenu.Add(btn);
            }
        }

        /// <summary>
        /// Takes szMenuFile from &lt;menufile&gt; first. If both storage/type and storage/index
        /// exist, CustomApi.GetDevValue is called with their texts, and the first filelist/menufile
        /// whose value attribute parses to the result wins. For example, a result of 2 picks
        /// &lt;menufile value="2"&gt;b.xml&lt;/menufile&gt;. With no match, the plain value (or
        /// null) stays.
        /// </summary>
        private void SetMenuFile(ButtonType btn, XmlNode nodeBtn)
        {
            XmlNode nodeMenufile = nodeBtn.SelectSingleNode("menufile");
            if (nodeMenufile != null)
            {
                btn.szMenuFile = nodeMenufile.InnerText;
            }

            XmlNode nodeStorageType = nodeBtn.SelectSingleNode("storage/type");
            if (nodeStorageType == null)
                return;
            string szDeviceType = nodeStorageType.InnerText;

            XmlNode nodeStorageIndex = nodeBtn.SelectSingleNode("storage/index");
            if (nodeStorageIndex == null)
                return;
            string szDeviceIndex = nodeStorageIndex.InnerText;

            int nCurrentDevice = CustomApi.GetDevValue(szDeviceType, szDeviceIndex);

            XmlNodeList deviceList = nodeBtn.SelectNodes("filelist/menufile");
            for (int i = 0; i < deviceList.Count; i++)
            {
                XmlAttribute attrValue = deviceList[i].Attributes["value"];
                if (attrValue != null)
                {
                    int nValue = Utility.FastIntParse(attrValue.Value);
                    if (nCurrentDevice == nValue)
                    {
                        btn.szMenuFile = deviceList[i].InnerText;
                        return;
                    }
                }
            }

        }

        #endregion
        #region Private Class
        /// <summary>
        /// Orders fenus with String.Compare, which is culture-sensitive and case-sensitive, and
        /// puts null names before any string. The sort and the binary search must keep using this
        /// same comparer.
        /// </summary>
        public class myNameCompare : IComparer<FenuType>
        {
            public int Compare(FenuType x, FenuType y)
            {
                return (String.Compare(x.szFenuName, y.szFenuName));
            }
        }
        /// <summary>
        /// BuildButtonArray uses only a zero result from this comparer, to find a button to
        /// replace.
        /// </summary>
        public class btnCompare : IComparer<ButtonType>
        {
            public int Compare(ButtonType x, ButtonType y)
            {
                return (String.Compare(x.szBtnName, y.szBtnName));
            }
        }
        #endregion
    }
}
