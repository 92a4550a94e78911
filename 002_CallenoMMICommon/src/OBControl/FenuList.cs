/*
 * Shows a multi-level soft-key menu inside an OBListView that fills the control. Menu data comes
 * from schema files read by OBFenuListData; LoadCycleMenu loads them, marks the data ready and
 * renders the root menu. Choosing an item that links to another menu renders that menu and pushes
 * its name on m_szFenuStep, a negative index steps back one level, and an item without a link
 * raises DoItemSelected. Cursor moves raise CursorChange. Both events find the button data in
 * m_ActiveData by the list view index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Drawing;

using Calleno.MMICommon.OBControl.FenuListClass;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    ///FenuList
    ///    一個包含Fenulist控制項
    ///FenuView
    ///    一個OBListView格式的Fenu
    ///DoItemSelected
    ///    當子功能表被按下時發生的事件
    ///CursorChange
    ///    當子功能表之間切換時發生的事件
    /// 
    public class FenuList : Control
    {

        #region Class Define property
        //Main Class Object-OBListView
        private OBListView m_FenuView = new OBListView();

        //Define private val
        private OBFenuListData m_FenuData;
        /// <summary>
        /// Buttons of the menu now shown, after hidden and unavailable ones are removed; entry i is
        /// list view item i, because every remaining entry has a title and is added.
        /// </summary>
        private List<OBFenuListData.ButtonType> m_ActiveData;

        /// <summary>
        /// False until LoadCycleMenu runs; until then ResetFenuRoot renders nothing.
        /// </summary>
        private Boolean FenuDataOk;
        private string m_szRootName = "main";
        /// <summary>
        /// Menu names from the root to the current menu, the last being current; empty after Esc at
        /// the top level.
        /// </summary>
        private List<string> m_szFenuStep = new List<string>();

        /// <summary>
        /// Copied to the list view only in OnParentChanged, so a later change takes effect at the
        /// next parent change.
        /// </summary>
        private  int  m_nRowHeight;
        private  int  m_nColWidth;

        /// <summary>
        /// Depth of the menu path, 1 at the root.
        /// </summary>
        public int nFenuStepCount
        {
            get { return m_szFenuStep.Count; }
        }

        #endregion

        #region Class Define event

        public delegate void DoItemSelectedEventHandler(object sender, SelectFenuArgs e);
        public event DoItemSelectedEventHandler DoItemSelected;

        /// <summary>
        /// Define Event for FenuList
        /// </summary>
        public delegate void CursorChangeEventHandler(object sender, SelectFenuArgs e);
        public event CursorChangeEventHandler CursorChange;
        #endregion
        #region Property

        //Set ActiveChild
        public void SetChildFocus()
        {
            m_FenuView.Focus();
        }

        //ClassProper
        private BorderStyle m_BorderStyle;
        public BorderStyle BorderStyle
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                m_BorderStyle = value;
                // Forwarded to the inner view at once, as are the outline and colour setters
                // below.
                m_FenuView.BorderStyle = m_BorderStyle;
            }
        }
        //OutLine Proper
        private int m_nOutline = 0;
        public int nOutline
        {
            get
            {
                return m_nOutline;
            }
            set
            {
                m_nOutline = value;
                m_FenuView.RenderType = m_nOutline;
            }
        }
        //Root Proper
        public string szRootName
        {
            get
            {
                return m_szRootName;
            }
            set
            {
                m_szRootName = value;
                // Renders the new root and resets the path, once menu data is loaded.
                ResetFenuRoot();
            }
        }
        //SelectItemBackGroundColor
        private Color m_SelBackColor;
        public Color SelBackColor
        {
            get { return m_SelBackColor; }
            set
            {
                m_SelBackColor = value;
                m_FenuView.SelBackColor = m_SelBackColor;
            }
        }
        //SelectItemForeGroundColor
        private Color m_SelForeColor;
        public Color SelForeColor
        {
            get { return m_SelForeColor; }
            set
            {
                m_SelForeColor = value;
                m_FenuView.SelForeColor = m_SelForeColor;
            }
        }
        //Property For One Item Width
        public int nColWidth
        {
            get
            {
                return m_nColWidth;
            }
            set      
            {
                m_nColWidth = value;
            }
        }
        //Property For  One Item Height
        public int nRowHeight
        {
            get
            {
                return m_nRowHeight;
            }
            set
            {
                m_nRowHeight = value;
            }
        }
        #endregion
        #region Public Method
        //Class's Creator
        public FenuList()
        {
            FenuDataOk = false;
            m_nRowHeight = 50;
            m_nColWidth = 120;
        }

        //方法：SetMenuButtonFocus
        //以參數設定當前功能表的焦點
        //
        public void SetMenuButtonFocus()
        {
            // Focuses this control, then the inner view that takes the keys.
            this.Focus();
            m_FenuView.Focus();
        }

        /// <summary>
        /// 方法：LoadCycleMenu
        /// 以參數欲讀入的功能表檔案
        /// 
        /// 2009/09/11 加入讀入多個Schema 檔的功能
        /// 2009/09/11 加入讀入Active Cycle 的機制
        /// </summary>
        public void LoadCycleMenu(string szSchemaPath)
        {
            //1.讀入功能表
            if (m_FenuData == null)
                m_FenuData = new OBFenuListData(szSchemaPath);
            else
                m_FenuData.AddFenuListData(szSchemaPath);

            // After the first call, which creates the menu data, each call appends another schema.
            FenuDataOk = true;
            // Renders the root before the cycle files below are added, so m_ActiveData holds the
            // root buttons and already lacks those whose CanCycle menu file is missing.
            ResetFenuRoot();

            // Each root button with a menu file adds that file to Init.m_CanCycle and to the menu
            // data, which needs MMI_Phase1 to have created m_CanCycle.
            for (int i = 0; m_ActiveData != null && i < m_ActiveData.Count; i++)
            {
                if (m_ActiveData[i].szMenuFile == null) continue;
                //2.1.讀取功能表迴路緩衝 Build Xml Access
                Init.m_CanCycle.BuildCanCycleList(Paths.Res.RePath(@"Common\CanCycle\" + m_ActiveData[i].szMenuFile));
                m_FenuData.AddFenuListData(Paths.Res.RePath(@"Common\CanCycle\" + m_ActiveData[i].szMenuFile));
            }
        }
        #endregion

        #region My Control

        //Rewrite for add my own control
        protected override void OnResize(EventArgs e)
        {
            m_FenuView.Location = new Point(0, 0);
            // The inner view always covers the whole control.
            m_FenuView.Size = new Size(this.Width, this.Height);
            base.OnResize(e);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            m_FenuView.Location = new Point(0, 0);
            m_FenuView.Size = new Size(this.Width, this.Height);
            // Handlers are removed before being added, so repeated parent changes leave each
            // attached once; removing an absent handler does nothing.
            m_FenuView.DoItemSelect -= new OBListView.DoItemSelectEventHandler(m_FenuView_DoItemSelect);
            m_FenuView.CursorChange -= new OBListView.CursorChangeEventHandler(m_FenuView_CursorChange);
            m_FenuView.DoItemSelect += new OBListView.DoItemSelectEventHandler(m_FenuView_DoItemSelect);
            m_FenuView.CursorChange += new OBListView.CursorChangeEventHandler(m_FenuView_CursorChange);
            m_FenuView.RenderType = m_nOutline;
            m_FenuView.ColWidth = m_nColWidth;
            m_FenuView.RowHeight = m_nRowHeight;
            this.Controls.Add(m_FenuView);

            ResetFenuRoot();
            base.OnParentChanged(e);
        }

        //Event for when someone want to see change of menu button
        public void m_FenuView_CursorChange(object sender, OBListView.SelectEventArgs e)
        {
            // Does nothing without a subscriber or without buttons.
            if (this.CursorChange != null && m_ActiveData != null)
            {
                if (m_ActiveData.Count <= 0) 
                    return;

                SelectFenuArgs evResult = new SelectFenuArgs(e.m_SelectItem);
                // The list view index is used directly as the m_ActiveData index.
                OBFenuListData.ButtonType ActiveButtonData = m_ActiveData[e.m_SelectItem];
                evResult.szFenuTitle = ActiveButtonData.szTitle;
                evResult.szFenuAction = ActiveButtonData.szAction;

                CursorChange(this, evResult);
            }
        }

        /// <summary>
        /// FenuList On DoItemSelect Events
        /// 
        /// 1.Empty%:回上一層
        /// 
        /// handled by keydown in genu list view
        /// 
        /// 2009/11/28 fix tool selceted move from "cycle menu" to "readys as blank" go back to top level
        /// 
        /// </summary>     
        public void m_FenuView_DoItemSelect(object sender, OBListView.SelectEventArgs e)
        {
            OBFenuListData.ButtonType ActiveButtonData;
            string szNewFenu = null;
            // Three cases: a valid index follows the button's link; a negative index (Esc) with a
            // path of main, tools, drill renders tools and drops drill; at the top level the path
            // is cleared and the screen stays as it is.
            if (e.m_SelectItem >= 0)
            {
                ActiveButtonData = m_ActiveData[e.m_SelectItem];
                szNewFenu = ActiveButtonData.szLink;
            }
            //Using for Esc key back
            else if (m_szFenuStep.Count > 1)
            {
                szNewFenu = m_szFenuStep[m_szFenuStep.Count - 2];
                //Don't add last item in list
                m_szFenuStep.RemoveAt(m_szFenuStep.Count - 1);
                m_szFenuStep.TrimExcess();
            }
            else//top level
            {
                m_szFenuStep.Clear();
                return;
            }

            //Sub Fenu View
            if (szNewFenu != null)
            {
                if(e.m_SelectItem >= 0)
                {
                    // After a top-level Esc the path is empty, so the root goes in first to let a
                    // later Esc return to it; an Esc step is not pushed again.
                    if (m_szFenuStep.Count == 0) m_szFenuStep.Add(m_szRootName);
                    m_szFenuStep.Add(szNewFenu);
                }
                RenderFenuData(szNewFenu);
            }

            else
                //Event for when someone wants to do something when fenu was clicked
                if (DoItemSelected != null)
                {
                    SelectFenuArgs evResult = new SelectFenuArgs(e.m_SelectItem);
                    ActiveButtonData = m_ActiveData[e.m_SelectItem];
                    evResult.szFenuTitle = ActiveButtonData.szTitle;
                    evResult.szFenuAction = ActiveButtonData.szAction;
                    DoItemSelected(this, evResult);
                }
        }

        #endregion
        #region My utility
        //Fenu data waiting for read
        private void ResetFenuRoot()
        {
            // The path restarts with the root alone.
            if (m_szRootName != null && FenuDataOk == true)
            {
                this.RenderFenuData(m_szRootName);
                m_szFenuStep.Clear();
                m_szFenuStep.Add(m_szRootName);
            }

        }

        //Using to render data from FenuData
        private void RenderFenuData(String FenuName)
        {
            if (m_ActiveData != null)
            {
                // The previous button list is emptied before the new one is read.
                m_ActiveData.Clear();
                m_ActiveData.TrimExcess();
            }

            m_FenuView.Clear();
            //Get Schema Data
            m_ActiveData = m_FenuData.ReadFenu(FenuName);

            if (m_ActiveData == null) return;

            //Active file not exists or invisible
            for (int j = m_ActiveData.Count - 1; j >= 0; j--)
            {
                OBFenuListData.ButtonType ActiveButtonData = m_ActiveData[j];
                if (ActiveButtonData.szMenuFile != null)
                    if (File.Exists(Paths.Res.RePath(@"Common\CanCycle\" + ActiveButtonData.szMenuFile)) == false)
                    {
                        m_ActiveData.RemoveAt(j);
                        continue;
                    }

                //Active menu visible
                if (ActiveButtonData.szVisible == "false" || ActiveButtonData.szTitle == null)
                    m_ActiveData.RemoveAt(j);
            }

            // Pictures enter the image pool before items are built, so ImageIndex can find them.
            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                OBFenuListData.ButtonType ActiveButtonData = m_ActiveData[i];
                //Add image
                if (ActiveButtonData.szPicture != null)
                    DataPool.ImagePool.AddImageItem(ActiveButtonData.szPicture);
            }

            //Loop for add items 
            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                //Get button data
                OBFenuListData.ButtonType ActiveButtonData = m_ActiveData[i];
                string szCaptionName = ActiveButtonData.szTitle;
                if (szCaptionName != null)
                {
                    szCaptionName = szCaptionName.Trim();
                    // A title longer than five characters that starts with STR:: is a resource
                    // key, e.g. STR::Drill shows ResMap.Lookup("Drill"); a bare STR:: is shown as
                    // written.
                    if (szCaptionName.Length > 5)
                    {
                        string szResKey = szCaptionName.Substring(0, 5);
                        string szSubKey = szCaptionName.Substring(5, szCaptionName.Length - 5);
                        if (Str.Equ(szResKey, "STR::"))
                            szCaptionName = ResMap.Lookup(szSubKey);
                    }
                    //Create item for listview
                    OBListView.OBListViewItem Item = new OBListView.OBListViewItem(szCaptionName);

                    Item.ImageIndex = DataPool.ImagePool.ImageIndex(ActiveButtonData.szPicture);

                    m_FenuView.AddItem(Item);
                }
            }
            m_FenuView.Refresh();
        }
        #endregion
    }
}
