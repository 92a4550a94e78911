/*
 * Wraps a details-mode ListView in a Control that shows the rows of an OBFileListDataBase as Name,
 * optional MultiPath, Size, Date and Comment columns. Row i of the view is taken to match entry i
 * of the data object. The first SubDirsListCount rows are treated as folders: they cannot be
 * checked and are reported as folders when activated. Font, colors and enablement set on the
 * wrapper are pushed to the inner list, column widths follow the control's size, and column titles
 * are reloaded when the machine language changes. Selection changes raise CursorChange and the
 * static MouseHandlerProc; a two-click activation raises OnFileSelected.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    public class OBFileListViewBase : Control
    {
        #region Function with interrupt
        /// <summary>
        /// Static, so one handler is shared by every instance and is called after CursorChange on
        /// each selection change.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc = null;
        #endregion
        public override System.Drawing.Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                // Forwarded so the inner list, which draws the rows, uses the same font.
                this.m_FileListView.Font = value;
            }
        }

        public override bool Focused
        {
            // Reports focus when either the wrapper or the inner list has it, since SetFocus and
            // OnKeyDown move focus to the inner list.
            get { return this.m_FileListView.Focused || base.Focused; }
        }

        protected bool    m_bShowItemImage = true;
        protected bool    m_bSelected = true;
        /// <summary>
        /// When false the inner list is disabled and both SetFocus overloads return without doing
        /// anything.
        /// </summary>
        public bool Selected
        {
            get { return this.m_bSelected; }
            set 
            {
                this.m_bSelected = value;
                if(this.m_bSelected)
                    this.m_FileListView.Enabled = true;
                else
                    this.m_FileListView.Enabled = false;
            }
        }
        protected bool    m_bMultiSelected;
        protected BorderStyle     m_BorderStyle;
        protected Color   m_SelForeColor;
        protected Color   m_SelBackColor;
        protected ListView m_FileListView = new ListView();
        private OBFileListDataBase m_FileListData;

        public BorderStyle BorderStyle
        {
            get { return this.m_BorderStyle; }
            set { this.m_BorderStyle = value; }
        }

        public Color SelForeColor
        {
            get { return this.m_SelForeColor; }
            set { this.m_SelForeColor = value; }
        }

        public Color SelBackColor
        {
            get { return this.m_SelBackColor; }
            set { this.m_SelBackColor = value; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                this.m_FileListView.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                this.m_FileListView.ForeColor = value;
            }
        }        
        /// <summary>
        /// Multi-selection is shown with check boxes; GetSelectedFiles reads the checked rows, not
        /// the highlighted ones.
        /// </summary>
        public bool MultiSelected
        {
            get { return m_bMultiSelected; }
            set 
            { 
                 m_bMultiSelected = value;
                 if (m_bMultiSelected)
                     m_FileListView.CheckBoxes = true;
                 else
                     m_FileListView.CheckBoxes = false;
            }
        }
        /// <summary>
        /// Last index in the selected-index collection, or -1 when nothing is selected.
        /// </summary>
        public int FocusIndex
        {
            get
            {
                ListView.SelectedIndexCollection selected;
                selected = m_FileListView.SelectedIndices;
                int nFocus = -1;
                if (selected.Count > 0)
                {
                    nFocus = selected[selected.Count - 1];
                }
                return nFocus;
            }
        }

        /// <summary>
        /// Widths are applied in column order, so nMultiMarkLength is used only when the MultiPath
        /// column exists; otherwise it is ignored and the next width goes to Size.
        /// </summary>
        public void SetLayout(int nNameLength, int nMultiMarkLength, int nSizeLength, int nDateLength , int nCommentLength)
        {
                int j = 0; 
                this.m_FileListView.Columns[j++].Width = nNameLength;
                if (m_FileListData.isMultiMarkEnable)
                {
                    this.m_FileListView.Columns[j++].Width = nMultiMarkLength;
                }
                this.m_FileListView.Columns[j++].Width = nSizeLength;
                this.m_FileListView.Columns[j++].Width = nDateLength;
                this.m_FileListView.Columns[j++].Width = nCommentLength;
        }

        public bool ShowItemImage
        {
            get { return m_bShowItemImage; }
            set {  m_bShowItemImage = value; }
        }

        public event CursorChangeEventHandler CursorChange;
        public delegate void CursorChangeEventHandler(object sender);

        public event OnFileSelectedEventHandler OnFileSelected;
        public delegate void OnFileSelectedEventHandler(object sender, SelectEventArgs Args);

        public enum EItemType { Folder, File };
        public class SelectEventArgs
        {            
            public string Name;
            public EItemType Type;
            public SelectEventArgs(string szName, EItemType type)
            {
                Name = szName;
                Type = type;
            }
        }

        /// <summary>
        /// The data object must be set before SetColumnFormat runs, because the column set depends
        /// on its isMultiMarkEnable flag.
        /// </summary>
        public OBFileListViewBase(OBFileListDataBase ListData)
        {
            this.m_FileListData = ListData;
            this.m_FileListView.ItemActivate += new EventHandler(m_FileListView_ItemActivate);
            this.m_FileListView.SelectedIndexChanged += new EventHandler(m_FileListView_SelectedIndexChanged);
            this.m_FileListView.ItemCheck += new ItemCheckEventHandler(m_FileListView_ItemCheck);

            this.m_FileListView.View = View.Details;
            this.m_FileListView.CheckBoxes = false;
            this.m_FileListView.FullRowSelect = true;

            this.m_FileListView.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch , FontStyle.Regular);

            // Images are added only when both bitmaps exist; the folder image is added first, so
            // it is index 0 and the file image is index 1.
            if(File.Exists(Paths.Res.RePath("\\Common\\Image\\Folder.bmp"))&&
                File.Exists(Paths.Res.RePath("\\Common\\Image\\File.bmp")))
            {
                this.m_FileListView.SmallImageList = new ImageList();
                this.m_FileListView.SmallImageList.ImageSize = new Size(20, 20);                
                this.m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath("\\Common\\Image\\folder.bmp")));
                this.m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath("\\Common\\Image\\File.bmp")));
            }

            // Items activate on two clicks, and that activation is what raises OnFileSelected.
            this.m_FileListView.Activation = ItemActivation.TwoClick;

            this.m_SelForeColor = Color.White;
            this.m_SelBackColor = Color.Blue;

            this.Controls.Add(this.m_FileListView);
            this.SetColumnFormat();
            // Unsubscribed in Dispose so the shared language event does not keep calling into a
            // disposed control.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        public void SelectFile()
        {
            // Toggles the check of the focused row only in multi-select mode, and only when the
            // list has rows and a focused item.
            if (!m_bMultiSelected || this.m_FileListView.Items.Count == 0)
                return;
            ListViewItem item = this.m_FileListView.FocusedItem;
            if (item == null)
                return;
            item.Checked = !item.Checked;
            this.m_FileListView.Focus();
        }

        public void SelectAllFile(bool bSelect)
        {
            if (!m_bMultiSelected )
                return;
            for (int i = 0; i < m_FileListView.Items.Count; i++)
            {
                OBFileListDataBase.EDataType dataType = m_FileListData.GetDataType(i);
                // Only rows whose type is known and not a folder are checked or unchecked, so
                // folders and Unknow entries keep their state.
                if(dataType!=OBFileListDataBase.EDataType.Unknow && dataType != OBFileListDataBase.EDataType.Folder)
                {
                    ListViewItem item = this.m_FileListView.Items[i];
                    item.Checked = bSelect;
                }
            }
            m_FileListView.Focus();
        }

        /// <summary>
        /// Names come from the data object by row index, so the view must have been filled by
        /// RefreshFileList from the same data.
        /// </summary>
        public List<string> GetSelectedFiles()
        {
            List<string> files = new List<string>();
            files.Clear();
            for (int i = 0; i < m_FileListView.Items.Count; i++)
            {
                ListViewItem item = this.m_FileListView.Items[i];
                if(item.Checked)
                {
                    files.Add(m_FileListData.GetName(i));
                }
            }
            return files;
        }

        public virtual void RefreshFileList()
        {
            // Rebuilds every row from the data object, which keeps row indexes aligned with data
            // indexes; previous checks and selection are lost.
            m_FileListView.Items.Clear();
            for (int i = 0; i < m_FileListData.Count; i++)
            {
                m_FileListView.Items.Add(m_FileListData.GetItem(i));                                
            }
        }

        public virtual void SetFocus()
        {
            if (!this.m_bSelected)
                return;
            this.Focus();            
            this.m_FileListView.Focus();

            // With nothing selected the method only moves focus to the list; otherwise it
            // re-focuses, re-selects and scrolls to the last selected row.
            if (this.m_FileListView.Items.Count > 0)
            {
                ListView.SelectedIndexCollection selected;
                selected = this.m_FileListView.SelectedIndices;
                int nFocus = -1;
                if (selected.Count > 0)
                {
                    nFocus = this.FocusIndex;
                }
                if (nFocus < 0)
                    return;
                
                this.m_FileListView.Items[nFocus].Focused = true;
                this.m_FileListView.Items[nFocus].Selected = true;                
                this.m_FileListView.EnsureVisible(nFocus);
                this.m_FileListView.Update();
            }
        }
        public virtual void SetFocus(string szItemName)
        {
            if (!this.m_bSelected)
                return;
            this.Focus();
            this.m_FileListView.Focus();

            if (this.m_FileListView.Items.Count > 0)
            {
                int nFocus = this.FocusIndex;
                if (nFocus >= 0)
                {
                    this.m_FileListView.Items[nFocus].Focused = false;
                    this.m_FileListView.Items[nFocus].Selected = false;
                }
                // Matches the first column's text exactly; when no row matches, row 0 is focused.
                int nItemNO = 0;
                int nItemsCount= m_FileListView.Items.Count;
                for (int i = 0; i < nItemsCount; i++)
                {
                    if (m_FileListView.Items[i].SubItems[0].Text == szItemName)
                    {
                        nItemNO = i;
                        break;
                    }
                }
                this.m_FileListView.Items[nItemNO].Focused = true;
                this.m_FileListView.Items[nItemNO].Selected = true;
                this.m_FileListView.EnsureVisible(nItemNO);
                this.m_FileListView.Update();
            }
        }
        protected void SetColumnFormat()
        {
            // All columns start at width 0 and get real widths from ResizeColumsWidth or
            // SetLayout. The order here must match SetLayout, ResizeColumsWidth and
            // Param_DoLanguageChange.
            this.m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Name"), 0, HorizontalAlignment.Left);
            if(m_FileListData.isMultiMarkEnable)
                this.m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::MultiPath"), 0, HorizontalAlignment.Left);
            this.m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Size"), 0, HorizontalAlignment.Left);
            this.m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Date"), 0, HorizontalAlignment.Left);           
            this.m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Comment"), 0, HorizontalAlignment.Left);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Machine.Param.DoLanguageChange -= new Machine.Param.LanguageChange(Param_DoLanguageChange);
            base.Dispose(disposing);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Moves focus to the inner list when the wrapper receives a key, so later keys go to
            // the list.
            this.m_FileListView.Focus();
            base.OnKeyDown(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The inner list fills the whole control, and colors are copied again so it matches
            // the wrapper after a resize.
            this.m_FileListView.Location = new Point(0, 0);
            this.m_FileListView.Size = new Size(this.Width, this.Height);
            this.m_FileListView.ForeColor = this.ForeColor;
            this.m_FileListView.BackColor = this.BackColor;

            ResizeColumsWidth();
            base.OnResize(e);
        }

        private void ResizeColumsWidth()
        {
            // 21 pixels and both borders are taken off before the columns are fitted; if that
            // leaves a negative width, the columns are left as they are.
            int iListWidth = m_FileListView.Width - 21;
            Size iBorder = System.Windows.Forms.SystemInformation.BorderSize;
            int iMaxWidth = iListWidth - (iBorder.Width*2);
            if (iMaxWidth < 0)
                return;
            // Configured widths in column order; the MultiPath width is inserted at index 1 only
            // when that column exists, so this list has one entry per column.
            List<int> ColumWidths = new List<int>(new int[] { 
                MMIConfig.FileListLength_Name, MMIConfig.FileListLength_Size, 
                MMIConfig.FileListLength_Time, MMIConfig.FileListLength_Comment });
            if(m_FileListData.isMultiMarkEnable)
                ColumWidths.Insert(1, MMIConfig.FileListLength_Multi);
            int iTotalWidth = 0;
            int iColumCount = m_FileListView.Columns.Count;

            // Columns keep their configured widths while the running total stays below the limit.
            // The first column that reaches the limit is cut to the remaining space, and all later
            // columns are hidden with width 0. Example: limit 477 and widths 200, 100, 150, 200
            // give totals 200, 300, 450, 650, so the last column gets 200 - 173 = 27.
            for(int i=0; i<iColumCount;i++)
            {
                iTotalWidth += ColumWidths[i];
                if (iTotalWidth < iMaxWidth)
                    m_FileListView.Columns[i].Width = ColumWidths[i];
                else
                {
                    m_FileListView.Columns[i].Width = ColumWidths[i] -(iTotalWidth - iMaxWidth);
                    for (int j = i + 1; j < iColumCount; j++)
                    {
                        m_FileListView.Columns[j].Width = 0;
                    }
                    break;
                }
            }
        }

        private void m_FileListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Rows below SubDirsListCount are folders; their new check state is forced to
            // Unchecked, so folders can never be checked.
            if (e.Index < m_FileListData.SubDirsListCount)
                e.NewValue = CheckState.Unchecked;
        }

        private void m_FileListView_ItemActivate(object sender, EventArgs e)
        {
            int nFocus = FocusIndex;
            if (nFocus == -1) //if focus is -1 (invalid item) then return
                return;
            if (OnFileSelected != null)
            {
                // The name comes from the row's displayed text, and the row index decides the
                // type: below SubDirsListCount it is a folder, otherwise a file.
                string szName = this.m_FileListView.Items[nFocus].Text;
                EItemType type = EItemType.File;
                if (nFocus < m_FileListData.SubDirsListCount)
                    type = EItemType.Folder;
                SelectEventArgs oSelectEventArgs = new SelectEventArgs(szName, type);
                OnFileSelected(this, oSelectEventArgs);
            }
        }

        private void m_FileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // CursorChange is raised before the static handler, on every change of the selected
            // rows.
            if (CursorChange != null)
                CursorChange(this);

            if (MouseHandlerProc != null)
                MouseHandlerProc();
        }
        private void Param_DoLanguageChange()
        {
                int j = 0;
                // Titles are reloaded in the same order as SetColumnFormat, skipping MultiPath
                // when it was not created, so each text lands on the right column.
                this.m_FileListView.Columns[j++].Text = ResMap.Lookup("MMI::FileMgr::Name");
                if (m_FileListData.isMultiMarkEnable)
                    this.m_FileListView.Columns[j++].Text = ResMap.Lookup("MMI::FileMgr::MultiPath");
                this.m_FileListView.Columns[j++].Text = ResMap.Lookup("MMI::FileMgr::Size");
                this.m_FileListView.Columns[j++].Text = ResMap.Lookup("MMI::FileMgr::Date");
                this.m_FileListView.Columns[j++].Text = ResMap.Lookup("MMI::FileMgr::Comment");
        }
    }
}
