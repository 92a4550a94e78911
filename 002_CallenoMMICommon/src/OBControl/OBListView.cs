/*
 * Owner-drawn list control that lays items out in a grid of m_nCols columns and shows m_nRows rows
 * starting at m_nTopRow, so an item's index is row * m_nCols + col. RenderType 1 draws one
 * full-width row per item, with tab-separated fields placed in the columns given to AddColumn;
 * RenderType 2 draws an icon grid with captions. Keys, clicks and the scroll bar change m_nIndex,
 * and IndexControl then clamps it, scrolls the view and redraws only what changed, using the
 * m_nPre* fields as the last drawn cursor. ChangeLayout computes the grid on resize.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
	/// <summary>
	/// Summary description for OBListView.
	/// </summary>
	public class OBListView : OBGraphBase
	{
		public event DoItemSelectEventHandler DoItemSelect;
		public event CursorChangeEventHandler CursorChange;

		public class SelectEventArgs : EventArgs
		{
			/// <summary>
			/// Index of the item acted on, or -1 when Back or Escape was pressed.
			/// </summary>
			public int m_SelectItem;
			public SelectEventArgs(int SelectItem)
			{
				m_SelectItem = SelectItem;
			}
		}
		public delegate void DoItemSelectEventHandler (object sender, SelectEventArgs e);     
		public delegate void CursorChangeEventHandler (object sender, SelectEventArgs e);
		public class OBListViewItem
		{
			public string ItemText;
			public int Index;
			public int ImageIndex;
			public bool Selected;
			public OBListViewItem(){}
			public OBListViewItem(string DataText)
			{
				ItemText = DataText;
			}
		}
		public enum EAlignment{Left, Right, Center}
		public class ViewColumnSet
		{
			public string Name;
			public int Width;
			public EAlignment Alignment;
			public string Caption;
			public ViewColumnSet(){}
		}
		VScrollBar m_VSBar;
		int m_nFontHeight;
		/// <summary>
		/// Cursor index into m_RenderData. After a key press or click it can be out of range until
		/// IndexControl clamps it.
		/// </summary>
		int m_nIndex;
		int m_nTotalRows;
		/// <summary>
		/// Cursor cell within the visible page and the first visible row. The m_nPre* fields hold
		/// the same values as last drawn, and a -1 in m_nPreTopRow forces a full repaint.
		/// </summary>
		int m_nRow, m_nCol, m_nTopRow;
		int m_nPreRow, m_nPreCol, m_nPreTopRow;
		int m_nRows, m_nCols;
		List<OBListViewItem> m_RenderData = new List<OBListViewItem> ();
		List<ViewColumnSet> m_ColumnDatas = new List<ViewColumnSet> ();
		/// <summary>
		/// Set by a key-down with Control held. m_bControlCancel is set by a key-up without
		/// Control, and together the two flags let IndexControl end a multi-selection.
		/// </summary>
		bool m_bControlPress;
		bool m_bControlCancel;
		/// <summary>
		/// 1 is a text list and 2 is an icon grid. ChangeLayout and DrawItem both read this value,
		/// so set it before the control is sized.
		/// </summary>
		int m_nRenderType;
		int m_nRowHeight;
		int m_nColWidth;
		bool m_bShowHeadColumn;
		bool m_bMultiSelected;
		Color m_SelForeColor;
		Color m_SelBackColor;
		public Color SelForeColor
		{
			get{return (m_SelForeColor);}
			set{m_SelForeColor = value;}
		}
		public Color SelBackColor
		{
			get{return (m_SelBackColor);}
			set{m_SelBackColor = value;}
		}
		public bool MultiSelected
		{
			get{return(m_bMultiSelected);}
			set{m_bMultiSelected = value;}
		}
		public int RenderType
		{
			get{return(m_nRenderType);}
			set{m_nRenderType = value;}
		}
		/// <summary>
		/// In list mode ChangeLayout overwrites ColWidth with the control width and RowHeight with
		/// the font height.
		/// </summary>
		public int ColWidth
		{
			get{return(m_nColWidth);}
			set{m_nColWidth = value;}
		}
		public int RowHeight
		{
			get{return(m_nRowHeight);}
			set{m_nRowHeight = value;}
		}
		public bool SetHeadColumn
		{
			get{return (m_bShowHeadColumn);}
			set{m_bShowHeadColumn = value;}
		}
		public OBListView()
		{
			m_VSBar = new VScrollBar();
			m_VSBar.ValueChanged += new EventHandler(m_VSBar_ValueChanged);
			m_VSBar.Visible=false;
			this.Controls.Add (m_VSBar);
			m_SelForeColor = Color.White;
			m_SelBackColor = Color.Blue;
			m_nColWidth = 120;
			m_nRowHeight = 50;
			m_nCols = 1;
			m_nRenderType = 2; //Render as IconView
		}
		/// <summary>
		/// Moves the cursor to the first item, draws, and reports index 0 to CursorChange listeners.
		/// </summary>
		public override void Refresh()
		{
			m_nIndex = 0;
			m_nRow = 0;
			m_nCol = 0;
			m_nTopRow = 0;
			m_VSBar.Value = 0;
			m_nPreRow = 0;
			m_nPreCol = 0;
			m_nPreTopRow = 0;
			DrawScreen();
			if (CursorChange != null)
				CursorChange (this, new SelectEventArgs(m_nIndex));
			base.Refresh();
		}
		/// <summary>
		/// Removes all items and resets the cursor and the view. Column definitions from AddColumn
		/// are kept.
		/// </summary>
		public void Clear ()
		{
			m_RenderData.Clear();
			m_RenderData.TrimExcess();
			m_nTotalRows = 0;
			m_nTopRow = 0;
			m_nRow = 0;
			m_nCol = 0;
			m_nPreRow = 0;
			m_nPreCol = 0;
			m_nPreTopRow = 0;
			m_VSBar.Visible = false;
			Refresh();
		}
		/// <summary>
		/// Columns are used only by list rendering, where each tab-separated field of an item's
		/// text goes into the next column, in the order the columns were added.
		/// </summary>
		public void AddColumn (string Col_Name, int Width, EAlignment Align, string Caption)
		{
			ViewColumnSet NewColumn = new ViewColumnSet();
			NewColumn.Name = Col_Name;
			NewColumn.Width = Width;
			NewColumn.Alignment = Align;
			NewColumn.Caption = Caption;
			m_ColumnDatas.Add(NewColumn);
		}

		/// <summary>
		/// Repaints the whole visible page: first every visible cell unhighlighted, then the cursor
		/// cell highlighted. With no items it stops after the background fill.
		/// </summary>
		public void DrawScreen()
		{
			if (gxOff==null) return;
			if (m_BackBrush != null)
				m_BackBrush.Color = BackColor;
			Rectangle rcBackgnd = new Rectangle(0, 0, Width, Height);
			this.gxOff.FillRectangle(m_BackBrush, rcBackgnd);
			if (this.m_RenderData.Count <= 0) return;
			for (int nRow=0; nRow<m_nRows; nRow++)
			{
				if (m_nTopRow+nRow >= m_nTotalRows)
					break;
				for (int nCol=0; nCol<m_nCols; nCol++)
				{
					if ((m_nTopRow+nRow)*m_nCols+nCol>=m_RenderData.Count) 
						break;
					DrawItem ((m_nTopRow+nRow)*m_nCols+nCol, nRow, nCol, 0);
				}
			}
			// If the cursor row now lies past the last row, the cursor moves up to the last row.
			// For example, 4 total rows with top row 2 put m_nRow at 1.
			if (m_nTopRow+m_nRow >= m_nTotalRows)
				m_nRow = m_nTotalRows-m_nTopRow-1;
			DrawItem ((m_nTopRow+m_nRow)*m_nCols+m_nCol, m_nRow, m_nCol, 1);
			m_bDrawBackgnd = true;
			Invalidate();
		}
		/// <summary>
		/// Brings the view in line with m_nIndex. It clamps the index to the item range, scrolls so
		/// the index's row is visible, and fires CursorChange when the cursor cell or the view
		/// moved. It then redraws either the whole page or only the old and new cursor cells.
		/// </summary>
		public void IndexControl()
		{
			//if Key/mouse CTRL event cancel -> m_nControlCancel = false
			if (m_bControlCancel && m_bMultiSelected)
			{
				m_bControlCancel = false;
				if (m_bControlPress)
				{
					m_bControlPress = false;
					for (int i=0;i<m_RenderData.Count;i++)
					{
						OBListViewItem Temp = m_RenderData[i];
						Temp.Selected = false;
						m_RenderData[i]=Temp;
						m_nPreTopRow = -1;
					}
				}
			}

			//Right Basic Selected Index & Top to Bottom: Col, Row, TopRow Index
			if (m_nIndex < 0)
			{
				m_nIndex = 0;
			}
			// With no items the index is left at 0 and nothing is drawn.
			if (m_RenderData.Count <=0) return;
			if (m_nIndex >= this.m_RenderData.Count)
			{
				m_nIndex = this.m_RenderData.Count-1;
			}

			// Move To Boundry
			int SelectedRow = (int)Math.Floor((double)m_nIndex / (double)this.m_nCols);
			if (SelectedRow >= m_nTotalRows)
			{
				SelectedRow = m_nTotalRows-1;
			}
			
			//Right Basic Move Row & Col
			if (SelectedRow>=this.m_nTopRow && SelectedRow<(this.m_nTopRow + this.m_nRows))
			{
				m_nRow = SelectedRow - this.m_nTopRow;
				m_nCol = m_nIndex - SelectedRow*m_nCols;
			}
			if (SelectedRow < this.m_nTopRow)
			{
				// Moving one row above the view scrolls by one row. A larger jump scrolls up a
				// full page, stopping at 0 and at the selected row.
				if (m_nTopRow-SelectedRow==1)
				{
					this.m_nTopRow --;
				}
				else
				{
					// For example, with top row 10 and 6 visible rows, selecting row 5 sets the
					// top row to 4 (cursor row 1). Selecting row 2 first gives 4 and is then
					// limited to 2.
					this.m_nTopRow -= this.m_nRows;
					if (this.m_nTopRow<0)
						this.m_nTopRow = 0;
					if (this.m_nTopRow>SelectedRow)
						this.m_nTopRow = SelectedRow;
				}
				m_nRow = SelectedRow - this.m_nTopRow;
				m_nCol = m_nIndex - SelectedRow*m_nCols;
			}
			// Moving to the row just below the page while on the bottom row scrolls by one row;
			// any other move below scrolls a full page. For example, with top 0 and 6 rows, row 6
			// from m_nRow 5 gives top 1, and row 8 gives top 6 with m_nRow 2.
			if (SelectedRow>= (this.m_nTopRow + this.m_nRows))
			{
				if (SelectedRow==this.m_nTopRow + this.m_nRows && m_nRow==this.m_nRows-1)
				{
					this.m_nTopRow ++;
				}
				else
					this.m_nTopRow += this.m_nRows;
				m_nRow = SelectedRow - this.m_nTopRow;
				m_nCol = m_nIndex - SelectedRow*m_nCols;
			}

			// Fire Event
			if (m_nPreCol!=m_nCol || m_nPreRow!=m_nRow || m_nPreTopRow!=m_nTopRow)
			{
				if (CursorChange != null)
					CursorChange (this, new SelectEventArgs(m_nIndex));
			}
			// Refresh Screen/Index
			if (m_nTopRow != m_nPreTopRow)
			{
				// When the value actually changes, setting it raises m_VSBar_ValueChanged, which
				// also draws and syncs the m_nPre* fields.
				m_VSBar.Value = m_nTopRow;
				DrawScreen();
			}
			else
			{
				if (m_nRow !=m_nPreRow)
				{
					DrawItem((m_nTopRow+m_nPreRow)*m_nCols+m_nPreCol, m_nPreRow, m_nPreCol, 0);
					DrawItem((m_nTopRow+m_nRow)*m_nCols+m_nCol, m_nRow, m_nCol, 1);
				}
				else
				{
					if (m_nCol!=m_nPreCol)
					{
						DrawItem((m_nTopRow+m_nPreRow)*m_nCols+m_nPreCol, m_nPreRow, m_nPreCol, 0);
						DrawItem((m_nTopRow+m_nRow)*m_nCols+m_nCol, m_nRow, m_nCol, 1);
					}
				}
			}

			// End 
			m_nPreCol = m_nCol;
			m_nPreRow = m_nRow;
			m_nPreTopRow = m_nTopRow;
			Invalidate();
		}

		/// <summary>
		/// Appends an item, sets its Index to its position in the list and recomputes the row
		/// count; for example, 10 items in 3 columns give 4 rows. The scroll bar appears once there
		/// are more rows than fit, and only Clear hides it again.
		/// </summary>
		public void AddItem(OBListViewItem AddData)
		{
			AddData.Index = m_RenderData.Count;
			m_RenderData.Add (AddData);
			m_nTotalRows = (int)Math.Ceiling ((double)m_RenderData.Count/(double)m_nCols);
			//Setup Scroll bar
			m_VSBar.Maximum = m_nTotalRows;
			m_VSBar.Minimum = 0;
			m_VSBar.LargeChange = m_nRows;
			if (m_nRows < m_nTotalRows)
				m_VSBar.Visible=true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Computes the grid from the current size. List mode uses one full-width column of
		/// font-height rows, and icon mode fits as many ColWidth columns as the width allows. For
		/// example, 400 x 300 pixels with 120 x 50 cells give 3 columns and 6 rows. When zero
		/// columns fit, the row count and the scroll bar are left unchanged.
		/// </summary>
		protected override void ChangeLayout()
		{
			base.ChangeLayout ();
			m_VSBar.Size = new Size (15, Height);
			m_VSBar.Location = new Point (Width-15, 0);
			SizeF LocalSize = new SizeF();
			LocalSize = this.gxOff.MeasureString("Object", Font);
			m_nFontHeight = (int)LocalSize.Height;
			if (m_nRenderType==1)
			{
				m_nRowHeight = m_nFontHeight;
				m_nColWidth = Width;
				m_nCols = 1;
			}
			if (m_nRenderType==2)
			{
				m_nCols = (int)Math.Floor((double)Width/(double)m_nColWidth);
			}
			m_nRows = Height / m_nRowHeight;
			if (m_nCols > 0)
			{
				m_nTotalRows = (int)Math.Ceiling ((double)m_RenderData.Count/(double)m_nCols);
				m_VSBar.Maximum = m_nTotalRows;
				m_VSBar.LargeChange = m_nRows;
				if (m_nRows < m_nTotalRows)
					m_VSBar.Visible=true;
			}
		}
		
		/// <summary>
		/// Layout runs first and Refresh second, so every resize returns the cursor to the first
		/// item.
		/// </summary>
		protected override void OnResize (EventArgs e)
		{
			ChangeLayout();
			Refresh ();
			base.OnResize (e);
		}
		protected override void OnParentChanged(EventArgs e)
		{
		}

		protected override void OnMouseDown (MouseEventArgs e)
		{
			// Maps the click to a cell and an index. For example, a click at (250, 120) with 120 x
			// 50 cells, top row 1 and 3 columns gives col 2, row 2 and index 11.
			int ClickCol = e.X/this.m_nColWidth;
			int ClickRow = e.Y/this.m_nRowHeight;
			m_nIndex = (this.m_nTopRow+ClickRow)*m_nCols+ClickCol;
			// Control Down == Add new selected Item
			if (m_bControlPress && m_bMultiSelected && m_nIndex >= 0 && m_nIndex < m_RenderData.Count)
			{
				OBListViewItem Temp = m_RenderData[m_nIndex];
				Temp.Selected = true;
				m_RenderData[m_nIndex] = Temp;
			}
			IndexControl();
			Focus();
			base.OnMouseDown (e);
		}

		protected override void OnDoubleClick (EventArgs e)
		{
			// Reports the index set by the mouse-down that came before the double-click.
			if (DoItemSelect != null)
				DoItemSelect (this, new SelectEventArgs (m_nIndex));
			base.OnDoubleClick (e);
		}

		protected override void OnKeyUp (KeyEventArgs e)
		{
			if (!e.Control)
				m_bControlCancel = true;
			base.OnKeyUp (e);
		}

		/// <summary>
		/// The arrow keys move the cursor (OnKeyDown), not the focus to the next control.
		/// </summary>
		protected override bool IsInputKey (Keys keyData)
		{
			return ((keyData & Keys.KeyCode) >= Keys.Left && (keyData & Keys.KeyCode) <= Keys.Down) || base.IsInputKey (keyData);
		}

		protected override void OnKeyDown (KeyEventArgs e)
		{
			// Control held on a key-down starts a multi-selection. A later key-up without Control
			// ends it at the next IndexControl.
			if (e.Control) 
				m_bControlPress = true;


			switch (e.KeyCode)
			{
				case Keys.Home:
					m_nIndex = 0;
					break;
				// Up and Down move by one row of m_nCols items. PageUp and PageDown move by a full
				// page of m_nRows rows.
				case Keys.Up:
					m_nIndex -= m_nCols;
					break;
				case Keys.Down:
					m_nIndex += m_nCols;
					break;
				case Keys.Left:
					m_nIndex--;
					break;
				case Keys.Right:
					m_nIndex++;
					break;
				case Keys.PageUp:
					m_nIndex -= m_nRows*m_nCols;
					break;
				case Keys.PageDown:
					m_nIndex += m_nRows*m_nCols;
					break;
				case Keys.Enter:
					// list view/Icon View select event
					if (this.DoItemSelect != null)
						this.DoItemSelect(this, new SelectEventArgs(m_nIndex));
					break;
				case Keys.Back:
				case Keys.Escape:
					// unselect() == return -1 to event
					if (this.DoItemSelect != null)
						this.DoItemSelect(this, new SelectEventArgs(-1));
					break;
				case Keys.IMEConvert:
					
					break;
				case Keys.IMENonconvert:
					break;
				case Keys.IMEAccept:
					break;
				case Keys.IMEModeChange:
					break;
				case Keys.Space:
					break;
				case Keys.End:
					break;
			}
			// Runs for every key, including Enter and Escape, so the cursor is re-clamped and
			// redrawn after each press.
			IndexControl();			
			base.OnKeyDown (e);	
		}


		
		/// <summary>
		/// Draws the item at nIndex into cell (nRow, nCol) of the visible page. nSelect 1 draws it
		/// highlighted, and an item with Selected set is always highlighted. nIndex must lie within
		/// m_RenderData.
		/// </summary>
		void DrawItem(int nIndex, int nRow, int nCol, int nSelect)
		{
			OBListViewItem Item = m_RenderData[nIndex];
			if (m_SelPen != null)
				m_SelPen.Color = SelBackColor;
			if (m_BackBrush != null)
				m_BackBrush.Color = BackColor;
			if (m_ForeBrush != null)
				this.m_ForeBrush.Color = ForeColor;
			if (m_SelBackBrush != null)
				this.m_SelBackBrush.Color = SelBackColor;
			if (m_SelForeBrush != null)
				m_SelForeBrush.Color = SelForeColor;
			if (Item.Selected)
				nSelect = 1;

			Rectangle CellRect;
			Rectangle rcImage;
			Rectangle rcBmp;
			// Icon cells leave 20 pixels on the right undrawn, while list cells use nearly the
			// full width.
			if (this.m_nRenderType == 1)
				CellRect = new Rectangle(2+m_nColWidth*nCol, 2+m_nRowHeight*nRow, m_nColWidth-2, m_nRowHeight);
			else
				CellRect = new Rectangle(2+m_nColWidth*nCol, 2+m_nRowHeight*nRow, m_nColWidth-20, m_nRowHeight);
			if (nSelect==0)
			{
				this.gxOff.FillRectangle(this.m_BackBrush, CellRect);
				if (this.m_nRenderType == 1)
				{
					DrawLineText (0, 2+m_nRowHeight*nRow, Item.ItemText);
				}
				if (this.m_nRenderType == 2)
				{
					this.gxOff.DrawString(Item.ItemText, this.Font, this.m_ForeBrush, 
						CellRect.X, CellRect.Y + CellRect.Height - this.m_nFontHeight);
					// The image is scaled into the cell inset by 4 pixels, above a caption line
					// one font height tall. An ImageIndex outside DataPool.ImagePool leaves the
					// image out.
					rcImage = new Rectangle(CellRect.X+4, CellRect.Y+4, 
						CellRect.Width-8, CellRect.Height-8-this.m_nFontHeight);
					if (Item.ImageIndex >= 0 && Item.ImageIndex < DataPool.ImagePool.m_ImageList.Count)
					{
						Bitmap BmpTemp = DataPool.ImagePool.m_ImageList[Item.ImageIndex];
						rcBmp = new Rectangle (0,0, BmpTemp.Width, BmpTemp.Height);
						gxOff.DrawImage (DataPool.ImagePool.m_ImageList[Item.ImageIndex], rcImage, 
							rcBmp, GraphicsUnit.Pixel);
						BmpTemp = null;
					}
				}
			}
			else
			{
				if (this.m_nRenderType == 1)
				{
					this.gxOff.FillRectangle(this.m_SelBackBrush, CellRect);
					DrawLineText (1, 2+m_nRowHeight*nRow, Item.ItemText);
				}
				if (this.m_nRenderType == 2)
				{
					this.gxOff.FillRectangle(this.m_BackBrush, CellRect);
					rcImage = new Rectangle(CellRect.X+4, CellRect.Y+4, 
						CellRect.Width-8, CellRect.Height-8-this.m_nFontHeight);
					if (Item.ImageIndex >= 0 && Item.ImageIndex < DataPool.ImagePool.m_ImageList.Count)
					{
						Bitmap BmpTemp = DataPool.ImagePool.m_ImageList[Item.ImageIndex];
						rcBmp = new Rectangle (0,0, BmpTemp.Width, BmpTemp.Height);
						gxOff.DrawImage (DataPool.ImagePool.m_ImageList[Item.ImageIndex], rcImage, 
							rcBmp, GraphicsUnit.Pixel);
						BmpTemp = null;
					}
					// A highlighted icon gets a frame in SelBackColor around the image area and a
					// filled caption bar with text in SelForeColor.
					gxOff.DrawRectangle (m_SelPen, CellRect.X, CellRect.Y, CellRect.Width-2, CellRect.Height-this.m_nFontHeight);
					this.gxOff.FillRectangle(this.m_SelBackBrush, CellRect.X, CellRect.Y + CellRect.Height - this.m_nFontHeight, 
						CellRect.Width, this.m_nFontHeight);
					//stirng left
					this.gxOff.DrawString(Item.ItemText, this.Font, this.m_SelForeBrush, 
						CellRect.X, CellRect.Y + CellRect.Height - this.m_nFontHeight);
				}
			}
		}
	
		#region String Processing
		/// <summary>
		/// Returns the x offset of text within a column. It is 2 by default, and the text is
		/// centred or right-aligned only when it fits in width - 4. For example, a column 100 wide
		/// and text 40 wide give 28 centred and 58 right-aligned.
		/// </summary>
		int StringLocate (string szDisplay, int nColumnWidth, EAlignment Align)
		{
			SizeF LocalSize = new SizeF();
			int nLocate = 2;
			LocalSize = this.gxOff.MeasureString (szDisplay, Font);
			if (Align == EAlignment.Center)
			{
				if (LocalSize.Width <= (nColumnWidth-4))
					nLocate = (nColumnWidth-4-(int)LocalSize.Width)/2;
			}
			if (Align == EAlignment.Right)
			{
				if (LocalSize.Width <= (nColumnWidth-4))
					nLocate = nColumnWidth-2-(int)LocalSize.Width;
			}
			return nLocate;
		}
		void DrawStringToGraph (string szDisplay, int nSelect, RectangleF StringRect)
		{
			if (nSelect==0)
			{
				gxOff.DrawString (szDisplay, Font, this.m_ForeBrush, StringRect);
			}
			else
			{
				gxOff.DrawString (szDisplay, Font, this.m_SelForeBrush, StringRect);
			}
		}
		/// <summary>
		/// Splits the text on tabs and draws one field per defined column, moving right by each
		/// column's width. The last column reached gets the rest of the text, and fields beyond the
		/// defined columns are not drawn.
		/// </summary>
		void DrawLineText (int nSelect, float PosY, string szDrawText)
		{
			RectangleF DrawRect;
			ViewColumnSet Temp;
			String szDrawing;
			String szRemain = szDrawText;
			int nIndex;
			int nLocate=0;
			int nLinePos = 0;
			for (int i=0; i<m_ColumnDatas.Count; i++)
			{
				Temp = m_ColumnDatas[i];
				if (szRemain != null)
					nIndex = szRemain.IndexOf ("\t");
				else
					nIndex = 0;
				// A tab at position 0 counts as no tab, so the whole remainder is drawn in this
				// column and drawing stops.
				if (nIndex > 0)
				{
					// column not end yet
					szDrawing = szRemain.Substring (0, nIndex);
					szRemain = szRemain.Substring (nIndex+1, szRemain.Length-nIndex-1);
					nLocate = StringLocate(szDrawing, Temp.Width, Temp.Alignment);
					DrawRect = new RectangleF((float)(nLinePos+nLocate), PosY,
						(float)(Temp.Width-4), (float)m_nRowHeight);
					DrawStringToGraph(szDrawing, nSelect, DrawRect);
				}
				else
				{
					//end or undefined column structure
					nLocate = StringLocate(szRemain, Temp.Width, Temp.Alignment);
					DrawRect = new RectangleF((float)(nLinePos+nLocate), PosY,
						(float)(Temp.Width-4), (float)m_nRowHeight);
					DrawStringToGraph(szRemain, nSelect, DrawRect);
					break;
				}
				nLinePos += Temp.Width;
			}
			//default column undefinition == Pure single column List view
			if (m_ColumnDatas.Count <= 0)
			{
				if (m_nRenderType == 2)
					nLocate = StringLocate(szRemain, Width, EAlignment.Center);
				else
				{
					nLocate = StringLocate(szRemain, Width, EAlignment.Left);
				}
				DrawRect = new RectangleF((float)(nLinePos+nLocate), PosY,
					(float)(Width-4), (float)m_nRowHeight);
				DrawStringToGraph(szRemain, nSelect, DrawRect);

			}
		}
		#endregion
		
		
		private void m_VSBar_ValueChanged (object sender, EventArgs e)
		{
			// Scrolling with the bar moves the view, and the selected index follows the highlighted
			// cell. m_nPreTopRow is synced so that IndexControl does not redraw again.
			int nOldIndex = m_nIndex;
			m_nTopRow = m_VSBar.Value;
			this.DrawScreen();
			// For example, top row 4 and cursor cell (1, 2) with 3 columns give index 17.
			m_nIndex = (m_nTopRow+m_nRow)*m_nCols+m_nCol;
			m_nPreTopRow = m_nTopRow;
			m_nPreRow = m_nRow;
			m_nPreCol = m_nCol;
			if (m_nIndex != nOldIndex && CursorChange != null)
				CursorChange (this, new SelectEventArgs(m_nIndex));
			this.Invalidate();
		}
	}	

	
}
