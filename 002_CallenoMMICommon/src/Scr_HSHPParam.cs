/*
 * Shows the controller's precision parameter sets (parameters 401, 402, 404, 406, 408 and, when
 * option 39 is enabled, 3808) in a browser grid and writes edits back to Cnc.PrecisionRecord.
 * Record 0 fills a read-only reference column, while records 1 to 9 are paged three at a time into
 * editable input columns, where record = NUM_Column * (page - 1) + column. On_Init builds the
 * browser, loads the XML layout and sets input ranges from the parameter schema. On_Show fills the
 * grid. Focus-change events remember which cell is active, and editor-close events parse the typed
 * value into the matching record field. m_bIgnoreErrMsg silences browser errors raised while the
 * code itself fills the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon
{
	/// <name>Scr_HSHPParam</name>
	public class Scr_HSHPParam : ScreenBase
	{
		
		#region Member
		
		/// <summary>
		/// Editable input columns per page; each column holds one precision record.
		/// </summary>
		private const	int								NUM_Column						= 3;
		/// <summary>
		/// Page count; with three columns this reaches records 1 to 9.
		/// </summary>
		private const	int								NUM_TotalPage					= 3;
		
		/// <summary>
		/// Created in On_Init, so it stays null until then; OnResize checks for this.
		/// </summary>
		private OCBrowser	  					m_ocbHSHPParam      			= null;	
		/// <summary>
		/// Full component name of the focused cell, such as "ParamGrid.Inp_Param2[3]", set by the
		/// focus handler and read when editing starts and ends.
		/// </summary>
		private string							m_szFocusField;        
		/// <summary>
		/// Row text taken from inside the brackets of the focused name; it picks the record field
		/// to write.
		/// </summary>
		private string							m_szRowField;
		/// <summary>
		/// Column text between "Inp_Param" and the bracket; it picks the record on the current
		/// page.
		/// </summary>
		private string							m_szColField;
		/// <summary>
		/// Cell value captured when editing starts, put back if the editor returns the vacant
		/// token.
		/// </summary>
		private string							m_szOldValue;
		/// <summary>
		/// "LBound~UBound" text from the schema, used as the InputRange of row 1; the other range
		/// fields feed rows 2 to 6 in the same way.
		/// </summary>
		private string							m_szRange401					= "";		
		private string							m_szRange402					= "";
		private string							m_szRange404					= "";
		private string							m_szRange406					= "";
		private string							m_szRange408					= "";
		private string							m_szRange3808					= "";
        /// <summary>
        /// True while UpdateScreen fills the grid, so error events from those writes are not shown;
        /// a permitted edit request sets it back to false.
        /// </summary>
        private bool                             m_bIgnoreErrMsg                 = false;
        /// <summary>
        /// One-based current page, cycled 1 to NUM_TotalPage by DoLoadHSHPDataNext.
        /// </summary>
        private int                            m_nCurremtPage = 1;
		#endregion
		
		
		
		#region Constructor
		public Scr_HSHPParam()
		{
			// Sizes the screen before the action names are registered; the browser control itself
			// is not built until On_Init.
			CreateScreen();
			InitFenuActionDic();
		}
		#endregion
	
	
	
		#region Method
		
		public override void On_Init()
		{
			// Runs only once; later calls return at once so the browser is not added a second
			// time.
			if(isLoaded)
			{
				return;
			}
			
			m_ocbHSHPParam = new OCBrowser();
			AddBrowserControlIntoScreen(m_ocbHSHPParam);
			m_ocbHSHPParam.HStretch			=	ReLayout.HStretch;
			m_ocbHSHPParam.VStretch			=	ReLayout.VStretch;
			m_ocbHSHPParam.Location			= 	new Point(0, 0);
			m_ocbHSHPParam.Size				= 	new Size(this.Width, this.Height);
			m_ocbHSHPParam.BorderStyle		= 	BorderStyle.None;
			m_ocbHSHPParam.OnFocusChanged 	+= 	new OCBrowser.BrowserEventHandler(OCB_HSHP_Parameter_OnFocusChanged);
			m_ocbHSHPParam.OnHintChanged	+= 	new OCBrowser.HintChangedEventHandler(OCB_HSHP_Parameter_OnHintChanged);
			m_ocbHSHPParam.OnRequestEdit	+= 	new OCBrowser.RequestEditEventHandler(OCB_HSHP_Parameter_OnRequestEdit);
			m_ocbHSHPParam.OnEditorClose	+= 	new OCBrowser.EditorCloseEventHandler(OCB_HSHP_Parameter_OnEditorClose);
			m_ocbHSHPParam.OnErrorMessage 	+= 	new OCBrowser.ErrorMessageEventHandler(OCB_HSHP_Parameter_OnErrorMessage);
			// Refresh stays off until On_Show has filled the grid.
			m_ocbHSHPParam.RefreshEnabled	= 	false;
			
            // Builds a "LBound~UBound" range text for each parameter this screen edits.
            TParamSpec[] specs = Cnc.Param.GetSchema();
            for (int i = 0; i < specs.Length; i++)
            {
                if (specs[i].No == 401)
                    m_szRange401 = specs[i].LBound + "~" + specs[i].UBound;

                if (specs[i].No == 402)
                    m_szRange402 = specs[i].LBound + "~" + specs[i].UBound;

                if (specs[i].No == 404)
                    m_szRange404 = specs[i].LBound + "~" + specs[i].UBound;

                if (specs[i].No == 406)
                    m_szRange406 = specs[i].LBound + "~" + specs[i].UBound;

                if (specs[i].No == 408)
                    m_szRange408 = specs[i].LBound + "~" + specs[i].UBound;

                if (specs[i].No == 3808)
                    m_szRange3808 = specs[i].LBound + "~" + specs[i].UBound;

                // Stops scanning once an entry numbered 3808 or higher is reached, so schema
                // entries after that point are never examined.
                if (specs[i].No >= 3808)
                    break;
            }
            
            // The layout must be loaded before any ParamGrid component property can be set below.
            m_ocbHSHPParam.LoadPage(Paths.Res.RePath(@"\Common\AppData\HSHPParam.xml"), true);

            // When option 39 returns 0, the label cells of row 6 (parameter 3808) are hidden.
            if (Cnc.OptionProtect.isFunctionEnabled(39) == 0)
            {
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[6].Visible"] = "False";
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[6].Visible"] = "False";
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Visible"] = "False";
            }
            // Gives each row of every input column the range of its parameter, so the browser can
            // check typed values against it.
            for (int i = 1; i <= NUM_Column; i++)
            {
                string szIndex = i.ToString();

                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[1].InputRange"] = m_szRange401;
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[2].InputRange"] = m_szRange402; 
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[3].InputRange"] = m_szRange404;
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[4].InputRange"] = m_szRange406;
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[5].InputRange"] = m_szRange408;
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[6].InputRange"] = m_szRange3808;

                // The input cells of row 6 are hidden and disabled when option 39 returns zero or
                // less.
                if (Cnc.OptionProtect.isFunctionEnabled(39) <= 0)
                {
                    m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[6].Visible"] = "False";
                    m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + szIndex + "[6].Enabled"] = "False";
                }
            }
		}
		
		
		
	   	public override void On_Show()
		{
            // Record 0 fills the Lab_Param0 reference column with labels only, so it is never
            // edited here.
            TPrecisionRecord record = Cnc.PrecisionRecord[0];

            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"] = "401";
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[1].Caption"] = record.CuttingTA.ToString();

            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[2].Caption"] = "402";
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param402");
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[2].Caption"] = record.BellShapeTA.ToString();

            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[3].Caption"] = "404";
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param404");
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[3].Caption"] = record.PostTA.ToString();

            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[4].Caption"] = "406";
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[4].Caption"] = ResMap.Lookup("Param406");
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[4].Caption"] = record.CornerFeedrate.ToString();

            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[5].Caption"] = "408";
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[5].Caption"] = ResMap.Lookup("Param408");
            m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[5].Caption"] = record.ArcRefFeedrate.ToString();

            // Row 6 is filled only when option 39 returns a positive value.
            if (Cnc.OptionProtect.isFunctionEnabled(39) > 0)
            {
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[6].Caption"] = "3808";
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Caption"] = ResMap.Lookup("Param3808");
                m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[6].Caption"] = record.RadialCmpsEnable.ToString();
            }

            // Fills the input columns for the current page after the reference column is written.
            UpdateScreen();

			m_ocbHSHPParam.Focus();

			// Registers for page updates and turns refresh on only after the grid holds current
			// values; On_Hide undoes both.
			m_ocbHSHPParam.RegisterPageUpdateInfo();
			
			m_ocbHSHPParam.RefreshEnabled	= 	true;
		}
		
		
		
		public override  void On_Hide(object sender, ActionEventArgs e)
		{
			m_ocbHSHPParam.UnRegisterPageUpdateInfo();
			
			m_ocbHSHPParam.RefreshEnabled	= 	false;
		}
		
		
		
	   	public override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	   	{
		   	// An open panel takes all keys, so F9 help is offered only when no panel is active.
		   	if(ActivePanel !=  null)
		   	{
			   	ActivePanel.On_KeyDown(sender, e);
				return;
		   	}
		   	
			switch (e.KeyData)
		   	{
				case Keys.F9:
					 RaiseShowHelp(this, new CncHelpEventArgs("HelpHSHPParam.htm", ""));
				break;
				
				default:
				break;
			}
		}
		
		
		
		/// <summary>
		/// Passes focus to the active panel if there is one, otherwise to the grid.
		/// </summary>
		public override  void SetChildFocus()
		{
			if(ActivePanel !=  null)
			{
				ActivePanel.SetChildFocus();
				return;
			}
			
			m_ocbHSHPParam.Focus();
		}
		#endregion
	
	
		
		#region Event
		/// <summary>
		/// When screen resize, to set member control's location and size.
		/// </summary>
		/// <param name="e">The e.</param>
		protected override void OnResize(EventArgs e)
		{
			// Resize can happen before On_Init creates the browser, hence the null check below.
			Rectangle	rect	= GetClientRect();
			
			if(m_ocbHSHPParam != null)
			{
				m_ocbHSHPParam.Location 	= new Point(rect.X, rect.Y);
				m_ocbHSHPParam.Size 		= new Size(rect.Width, rect.Height);
			}
			
			base.OnResize(e);
		}
		#endregion
		
		
		
		#region Private Method
		/// <summary>
		/// Links action names to their handlers so the screen's action dispatch can call them by
		/// name.
		/// </summary>
		private void InitFenuActionDic()
		{
			AddAction("DoLoadHSHPData", new DoActionHandler(DoLoadHSHPData));
			AddAction("DoLoadHSHPDataNext", new DoActionHandler(DoLoadHSHPDataNext));
			AddAction("RestoreHSHPDefault", new DoActionHandler(RestoreHSHPDefault));
		}
		
		/// <summary>
		/// Resets the controller's precision parameters to their defaults, then reloads the three
		/// input columns of the current page. The reference column and description labels are not
		/// touched here. Any exception shows a generic error box.
		/// </summary>
		private void RestoreHSHPDefault(object sender, EventArgs e)
		{
				try
				{
					Cnc.RestorePrecisionParamDefault();

					for (int nColIndex = 1; nColIndex <= NUM_Column; nColIndex++)
					{
						string szIndex = nColIndex.ToString();

                        // Example: page 2, column 1 gives 3 * (2 - 1) + 1 = record 4.
                        int nIndex = NUM_Column * (m_nCurremtPage - 1) + nColIndex;

                        TPrecisionRecord record = Cnc.PrecisionRecord[nIndex];

                        m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[1]"] = record.CuttingTA.ToString();
                        m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[2]"] = record.BellShapeTA.ToString();
                        m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[3]"] = record.PostTA.ToString();
                        m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[4]"] = record.CornerFeedrate.ToString();
                        m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[5]"] = record.ArcRefFeedrate.ToString();
                        if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
                        {
                            m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[6]"] = record.RadialCmpsEnable.ToString();
                        }
					}
				}
				catch
				{
					ShowMessageBox.Show("Error: ScrParam => RestoreHSHPDefault");
				}
		}

        /// <summary>
        /// Moves to the next page and wraps after the last one. For example, from page 3 the
        /// counter becomes 4, which is more than 3, and 4 % 3 gives page 1.
        /// </summary>
        private void DoLoadHSHPDataNext(object sender, EventArgs e)
        {
            m_nCurremtPage++;
            if (m_nCurremtPage > NUM_TotalPage)
            {
                m_nCurremtPage = m_nCurremtPage % NUM_TotalPage;
            }
            UpdateScreen();
        }
		
		
		
		/// <summary>
		/// Hands control back through RaiseSwitchScreen; it reads or writes no record data.
		/// </summary>
		private void DoLoadHSHPData(object sender, EventArgs e)
		{
                RaiseSwitchScreen();
		}
	
	
		
		private void CreateScreen()
		{
			ClientSize = ReLayout.Size(724,410);
			ScreenName = "Scr_HSHPParameter";
		}
		
		
		
		/// <summary>
		/// Clears the page, then writes, for each column, the P/Q heading, the record values and
		/// three description captions looked up by record number. Error messages are turned off
		/// first, because these writes can raise browser errors that the user did not cause.
		/// </summary>
		private void UpdateScreen()
		{
			m_bIgnoreErrMsg = true;
			ClearPreviousValue();

			for(int nIndex = 1; nIndex <= NUM_Column; nIndex++)
			{
				string szIndex 	= 	nIndex.ToString();
                // Record number of this column on the current page, such as page 3, column 2
                // giving 3 * 2 + 2 = 8.
                int nIndexTmp = NUM_Column * (m_nCurremtPage - 1) + nIndex;
                // Set on each pass with the same value; it shows the page as "( n / 3 )".
                m_ocbHSHPParam.ComponentProperty["Lab_PageNo.Caption"] = "( " + m_nCurremtPage.ToString() + " / " + NUM_TotalPage.ToString() + " )";
                m_ocbHSHPParam.ComponentProperty["Lab_PQ" + szIndex + ".Caption"] = "P" + m_nCurremtPage.ToString() + "Q" + szIndex;

				TPrecisionRecord record = Cnc.PrecisionRecord[nIndexTmp];

                m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[1]"] = record.CuttingTA.ToString();
                m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[2]"] = record.BellShapeTA.ToString();
                m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[3]"] = record.PostTA.ToString();
                m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[4]"] = record.CornerFeedrate.ToString();
                m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[5]"] = record.ArcRefFeedrate.ToString();
                if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
                {
                    m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[6]"] = record.RadialCmpsEnable.ToString();
                }
				
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.DescriptLabel[" + szIndex + "].Caption"] = 	ResMap.Lookup("Browser::HSHPParamData::Caption::DescriptLabel::P" + nIndexTmp.ToString());
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.WorkTypeLabel["  + szIndex + "].Caption"] = 	ResMap.Lookup("Browser::HSHPParamData::Caption::WorkTypeLabel::P" + nIndexTmp.ToString());
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.CharLabel["  	+ szIndex + "].Caption"] = 		ResMap.Lookup("Browser::HSHPParamData::Caption::CharLabel::P" + nIndexTmp.ToString());
			}
		}
		
		
		
		/// <summary>
		/// Blanks the inputs and description captions, so a value that fails to load does not leave
		/// old text in place. Row 6 is blanked only when option 39 is on, the same test used when
		/// the row is filled.
		/// </summary>
		private void ClearPreviousValue()
		{
			for(int nIndex = 1; nIndex <= NUM_Column; nIndex++)
			{
				string szIndex 	= 	nIndex.ToString();
				
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[1]"] 		= "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[2]"] 		= "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[3]"] 		= "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[4]"] 		= "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[5]"] 		= "";
                if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
                {
                    m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + szIndex + "[6]"] = "";
                }

				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.DescriptLabel[" + szIndex + "].Caption"] = 		"";
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.WorkTypeLabel["  + szIndex + "].Caption"] = 	"";
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.CharLabel["  	+ szIndex + "].Caption"] = 		"";
			}	
		}
		#endregion
		
		
		
		#region OCB_HSHP_Parameter_Event
		/// <summary>
		/// Passes the browser's current hint line on to the screen's hint area.
		/// </summary>
		private void OCB_HSHP_Parameter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
		{
			RaisePutHint(this, new HintEventArgs(m_ocbHSHPParam.HintLine));
		}
		
		
		
		/// <summary>
		/// Splits a name such as "ParamGrid.Inp_Param2[3]" into column "2" and row "3". The offset
		/// of 9 is the length of "Inp_Param". A name that cannot be split throws, the exception is
		/// swallowed, and the earlier column and row stay in place.
		/// </summary>
		private void OCB_HSHP_Parameter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
		{
			try
			{
				m_szFocusField = e.ComponentName;
				
				int nPosOfPara = m_szFocusField.IndexOf("Inp_Param");
				int nPosOfOpenBracket = m_szFocusField.IndexOf("[");
				int nPosOfCloseBracket = m_szFocusField.IndexOf("]");
			
				m_szColField = m_szFocusField.Substring(nPosOfPara + 9, nPosOfOpenBracket - nPosOfPara - 9);
				m_szRowField = m_szFocusField.Substring(nPosOfOpenBracket + 1, nPosOfCloseBracket - nPosOfOpenBracket - 1);
			}
			catch
			{}
		}
		
		
		
		/// <summary>
		/// Without the "EditHSHPParam" right, the request is marked handled after input-line
		/// handling is raised, and no old value is stored.
		/// </summary>
		private void OCB_HSHP_Parameter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
		{
			if (AuthoManager.CheckActionValid("EditHSHPParam") == false)
			{
                RaiseReadInputLine(this, this);
				e.bHandled = true;
				return;
			}
			
			// Errors caused by user input are shown from now on, until the next UpdateScreen.
			m_bIgnoreErrMsg		= false;
			m_szOldValue		= m_ocbHSHPParam.ComponentValue[m_szFocusField].ToString();
		
		}
		
		
		
		/// <summary>
		/// Writes the edited cell back to the controller. The record number comes from the page and
		/// the stored column, and the field comes from the stored row. Any parse or index exception
		/// is swallowed, and focus goes back to the grid.
		/// </summary>
		private void OCB_HSHP_Parameter_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
		{
	
			try
			{
				string szInput	= m_ocbHSHPParam.ComponentValue[m_szFocusField].ToString();
				szInput = szInput.Trim();
				
				// When the editor returns this vacant token, the value saved at edit start is put
				// back and nothing is written.
				if (Str.Equ(szInput, "Calleno.OpenCNC.Vacant"))
				{
                    m_ocbHSHPParam.ComponentValue[m_szFocusField] = m_szOldValue;
					return;
				}
				
				// Example: page 1, focus "Inp_Param3[2]" gives record 3 and row 2, so BellShapeTA
				// is set.
				int nCurIndex		= NUM_Column * (m_nCurremtPage - 1) + Utility.FastIntParse(m_szColField);
				int nCurRow			= Utility.FastIntParse(m_szRowField);
                TPrecisionRecord record = Cnc.PrecisionRecord[nCurIndex];
                switch (nCurRow)
                {
                    case 1: record.CuttingTA = Utility.IntParse(szInput); break;
                    case 2: record.BellShapeTA = Utility.IntParse(szInput); break;
                    case 3: record.PostTA = Utility.IntParse(szInput); break;
                    case 4: record.CornerFeedrate = Utility.IntParse(szInput); break;
                    case 5: record.ArcRefFeedrate = Utility.IntParse(szInput); break;
                    case 6: record.RadialCmpsEnable = Utility.IntParse(szInput); break;
                    default: break;
                }
                // Stores the changed record through the indexer so the new value reaches the
                // controller.
                Cnc.PrecisionRecord[nCurIndex] = record;
			}
			catch{}

			m_ocbHSHPParam.Focus();
		}
		
		
		
		/// <summary>
		/// Marks every browser error as handled, so none goes past this screen. The message box
		/// appears only when the error did not come from the code's own grid refresh.
		/// </summary>
		private void OCB_HSHP_Parameter_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
		{
			e.bHandled = true;

			if(m_bIgnoreErrMsg == false)
			{
				ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
			}
			
			m_ocbHSHPParam.Focus();

		}
		#endregion
	}
}
