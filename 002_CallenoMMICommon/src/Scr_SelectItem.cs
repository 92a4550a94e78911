/*
 * Drives a backup-and-restore screen that lets the operator tick which data groups to back up or
 * restore, then walks through choosing a location, a file name, a comment and a final
 * confirmation. ProcessAction receives named actions and calls DoShowSelectItem, which moves to
 * one step and calls the matching Open or Close method to show or hide labels and text boxes on
 * the OCBrowser page. Tick states live both in the check boxes and in the static m_bCheckList.
 * Btn_OK_Click copies boxes into the array, and InitialItemStatus copies the array back after
 * deciding which items are available. Static helpers read a zip's comment or folder list so that
 * other code can prefill restore choices before the screen is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	/**
	 * <summary>
	 * <para>Title: 選取備份項目的screen</para>
	 * <para>Remarks: </para>
	 * <para>Version: v2.0.0</para>
	 * <para>Date: 2008/12/2.</para>
	 * </summary>
	 * <remarks>
	 * <para>Modify history:</para>
	 * 02/18 : ButtonOK_Click在離開Screen時，需判斷抓取每個項目的勾選(如:Registry的)
	 * 02/23 : 防呆SelectAllItemByZip, 如果ZIP檔內容無資料不允許進入選擇還原項目
	 * 03/20 : 修改resource.xml中進度條式文字說明
	 * 05/14 : 客戶要求再新增兩個選項SRI參數&Serial PLC Data選項，
	 *         備份中 j--> ParameterExt, k--> SRIParameter
	 * 07/21 : 加入機械相關的備份與設定選項： SPLCA Data, Rot Data, ECam Data
	 * 08/15 : 加入操作者權限資料備份功能並且修改完成後的回顧畫面顯示。
	 * </remarks>
	 */
	public class Scr_SelectItem : ScreenBase
	{
		/// <summary>
		/// Chooses whether the screen is in backup or restore mode. The mode selects which
		/// availability rules, size source, title and hint texts are used.
		/// </summary>
		private enum EShowType
		{
			SysBack			= 0,
			SysRestr		= 1,
		}

		/// <summary>
		/// The numeric value of each item is its index into m_checkBoxList, m_bCheckList and
		/// m_nFolderSize, and into every item switch below. Reordering or inserting values shifts
		/// all of them. MAX_SELECTITEM sets the array lengths and the loop bounds. Indices 0 and 1
		/// are treated specially: CheckedItem makes index 0 exclusive and uses index 1 as the
		/// toggle for indices 2 and up.
		/// </summary>
		public enum SelectItem
		{
			// 項目固定
			OBMETEC	= 0,
			ALLSELECT		= 1,
			PLC				= 2,
			PARAMETER		= 3,
			PARAMETEREXT	= 4,
			MACRO			= 5,
			REGISTRY		= 6,
			OCRES			= 7,
			HISTORYALARM	= 8,
			OPLOG			= 9,
			DRIVERPARAM 	= 10,
			DATALOG			= 11,
			// 資料備份新增項目
			AUTHODATA		= 12,
			SPLCADATA		= 13,
			ECAMDATA		= 14,
			SRI_PARAMETER 	= 15,
			ROTDATA			= 16,
			// 項目最大值
			MAX_SELECTITEM	= 17,
		}

		// 選擇步驟進度
		private enum SelectStep
		{
			/// <summary>
			/// The step passed to DoShowSelectItem, which maps each value to exactly one Open or
			/// Close method. The BACK values revisit a step without resetting the text the user
			/// already typed.
			/// </summary>
			SELECTITEM			= 0,
			FILENAME			= 1,
			FILECOMMENT			= 2,
			QUERY				= 3,
			INTERNALSBQUERY		= 4,
			FILEANDITEM			= 5,
			BACKFILENAME		= 6,
			BACKFILECOMMENT		= 7,
			BACKSELECTITEM		= 8,
			BACKFILEANDITEM		= 9,
		}

		/// <summary>
		/// The zip path recorded by SelectAllItemByZip. InitialRestoreStatus and OpenFileInfo read
		/// it later, so it must be set before the restore steps are shown.
		/// </summary>
		private static string m_szZipName = "";
		/// <summary>
		/// Static, so it is shared by every instance and by the static helpers. It is allocated in
		/// On_Init, so SelectAllItemByZip and GetRestoreItemDirList need On_Init to have run first.
		/// One flag per SelectItem index.
		/// </summary>
		private static bool[] m_bCheckList = null;
		/// <summary>
		/// Per-item byte sizes filled by GetFolderRecordByZip. CalculateTotalTime uses them instead
		/// of live disk sizes when in restore mode.
		/// </summary>
		private static long[] m_nFolderSize = null;

		/// <summary>
		/// Index of the check box that last received focus. F2 cycling, SetChildFocus and the
		/// browser focus wrap start from it.
		/// </summary>
		private int m_nCurrCus = 0;
		/// <summary>
		/// True while the check boxes are the active input. On_KeyDown ignores all keys when it is
		/// false, as it is during file-name, comment and query steps.
		/// </summary>
		private bool m_bSelectMode = true;
		/// <summary>
		/// Set by ProcessAction before each step is shown. It is read by On_Show,
		/// InitialItemStatus, CalculateTotalTime, the focus hint and the query caption.
		/// </summary>
		private EShowType m_Type = EShowType.SysBack;
		/// <summary>
		/// Loads the page layout from XML and exposes its labels and panels through
		/// ComponentProperty. Every Visible, Caption and ForeColor change on this screen goes
		/// through it.
		/// </summary>
		private OCBrowser m_ocbSelectItem = null;
		/// <summary>
		/// One check box per SelectItem value, in enum order, created in On_Init.
		/// </summary>
		private List<CheckBox> m_checkBoxList = new List<CheckBox>();
		/// <summary>
		/// The box that currently has focus. CheckedItem acts on this box, not on the event sender.
		/// </summary>
		private CheckBox m_activeBox = null;
		private TextBox m_TextFileComment = new TextBox();
		private TextBox m_TextFileName = new TextBox();

		/// <summary>
		/// CreateScreen sets ScreenName before LoadScreen runs. The controls themselves are built
		/// later, in On_Init.
		/// </summary>
		public Scr_SelectItem()
		{
			CreateScreen();
			LoadScreen();
		}

		/// <summary>
		/// ScreenBase.On_Init
		/// </summary>
		public override void On_Init()
		{
			// Guards against building the controls twice, because every pass through the loop
			// below adds new check boxes and text boxes.
			if (isLoaded)
				return;

			SuspendLayout();
			// new layout
			ClientSize = ReLayout.Size(800, 470);
			// the position value base calculated from screen size
			// the resource position values base on the screen size is (800 * 600)
			// calculation formula : resource position * ( screen size value / 600 )                                  
			int nItemPerCol = (this.ClientSize.Height - (int)(300 * ReLayout.VStretch)) / (int)(30 * ReLayout.VStretch);
			// The layout works like this: if ClientSize.Height is 470 and VStretch is 1, then
			// nItemPerCol is (470 - 300) / 30 = 5, and each column holds nItemPerCol + 1 = 6
			// boxes.
			int nColCount = 0;
            for (int i = 0; i < (int) SelectItem.MAX_SELECTITEM; ++i)
			{
				CheckBox oneCheckBox = new CheckBox();
				// Uses the localized caption. Only when that lookup gives an empty string does it
				// fall back to the fixed English name from GetItemString. A null result is kept as
				// is.
				string szItem = GetItemResmap(i);
				if (szItem != null && szItem.Length == 0)
				{
					szItem = GetItemString(i, "");
				}
				oneCheckBox.Text = szItem;

                // Indices 0 and 1 each get their own row above the grid. Every other item is
                // placed by nColCount, which counts only the grid items.
                if ((SelectItem)i == SelectItem.OBMETEC)
                    oneCheckBox.Location = ReLayout.Point(10, 60);
                else if ((SelectItem)i == SelectItem.ALLSELECT)
                    oneCheckBox.Location = ReLayout.Point(10, 100);
				else
                {
                    // With 6 boxes per column, the grid item with nColCount 7 lands at column 7 /
                    // 6 = 1 and row 7 % 6 = 1. Before scaling, that is point (170, 150). The 15
                    // grid items fill columns of 6, 6 and 3.
                    oneCheckBox.Location = ReLayout.Point(
                        10 + 160 * (nColCount / (nItemPerCol + 1)),
                        125 + 25 * (nColCount % (nItemPerCol + 1)));
                    ++nColCount;
                }
				oneCheckBox.Size = ReLayout.Size(160, 25);
				// This font is replaced by the 12-point assignment a few lines below, so the
				// 12-point font is the one that stays on the box.
				oneCheckBox.Font = new Font(MMIConfig.DefAppFontType,
									14*(float)MMIConfig.ScreenStretch,
                                    FontStyle.Regular);
				oneCheckBox.Enabled = true;
				oneCheckBox.TabStop = false;
				// Focus events drive the gold highlight and the hint text. Click keeps the group
				// rules and m_bCheckList in step with mouse use.
				oneCheckBox.GotFocus += new EventHandler(CheckBox_GotFocus);
				oneCheckBox.LostFocus += new EventHandler(CheckBox_LostFocus);
				oneCheckBox.Click += new EventHandler(CheckBox_Click);
				m_checkBoxList.Add(oneCheckBox);
				// Boxes are added in index order, so m_checkBoxList[i] is always the box created
				// in this pass of the loop.
				Controls.Add(m_checkBoxList[i]);
				m_checkBoxList[i].Font = new Font(MMIConfig.DefAppFontType, (int)(12 * MMIConfig.ScreenStretch),
                                                    FontStyle.Regular);
			}

			// FileName Text
			m_TextFileName.Font = new Font(MMIConfig.DefAppFontType, 12*(float)MMIConfig.ScreenStretch,
                                            FontStyle.Regular);
			m_TextFileName.Size = ReLayout.Size(247, 25);
			m_TextFileName.Location = ReLayout.Point(533, 69);
			m_TextFileName.Text = "";
			m_TextFileName.Visible = false;
			// The handler is attached to KeyDown despite its name. Enter moves from the file-name
			// step to the comment step.
			m_TextFileName.KeyDown += new KeyEventHandler(FileName_KeyUp);
			Controls.Add(m_TextFileName);

			// FileComment Text
			m_TextFileComment.Font = new Font(MMIConfig.DefAppFontType, 12*(float)MMIConfig.ScreenStretch,
                                                FontStyle.Regular);
			m_TextFileComment.Size = ReLayout.Size(247, 25);
			m_TextFileComment.Location = ReLayout.Point(533, ClientSize.Height - 214);
			m_TextFileComment.Text = "";
			m_TextFileComment.Visible = false;
			// The user comment is capped at 30 characters. The same comment text is later read
			// back from the part of the zip comment before the first '#'.
			m_TextFileComment.MaxLength = 30;
			m_TextFileComment.KeyDown += new KeyEventHandler(FileComment_KeyUp);
			Controls.Add(m_TextFileComment);

			// The browser page covers the whole screen and is added after the check boxes and text
			// boxes. When it receives focus, OCB_SelectItem_GotFocus sends focus back to a check
			// box.
			m_ocbSelectItem = new OCBrowser();
			m_ocbSelectItem.HStretch = ReLayout.HStretch;
			m_ocbSelectItem.VStretch = ReLayout.VStretch;
			m_ocbSelectItem.Location = new Point(0, 0);
			m_ocbSelectItem.Size = new Size(Width, Height);
			m_ocbSelectItem.BorderStyle = BorderStyle.None;
			m_ocbSelectItem.GotFocus += new EventHandler(OCB_SelectItem_GotFocus);
			m_ocbSelectItem.RefreshEnabled = false;
			Controls.Add(m_ocbSelectItem);
			ResumeLayout(false);
			// Resource for SelectItem.
			m_ocbSelectItem.LoadPage(Paths.Res.RePath(@"\Common\AppData\BK_RT_Conclusion.xml"), true);


			// Both static arrays are rebuilt here. Every item starts as ticked with size 0, and
			// InitialItemStatus then clears items that are unavailable.
			int nArrayLen = (int) SelectItem.MAX_SELECTITEM;
			m_nFolderSize = new long[nArrayLen];
			m_bCheckList = new bool[nArrayLen];
			
			for (int i = 0; i < nArrayLen; ++i)
			{
				m_nFolderSize[i] = 0;
				m_bCheckList[i] = true;
			}

			// FileName position setting
			if (m_TextFileName != null)
			{
				// The label geometry in the loaded page replaces the ReLayout position and size
				// set earlier, so the XML decides where the text box sits.
				string szTop = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Top"];
				string szLeft = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Left"];
				string szWidth = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Width"];
				string szHeight = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Height"];
				int nTop = 0;
				int nLeft = 0;
				int nWidth = 0;
				int nHeight = 0;
				// A property that comes back empty leaves its value at 0. For example, if the page
				// gives no width, the text box becomes zero wide.
				if (szTop.Length != 0)		nTop	= Utility.FastIntParse(szTop);
				if (szLeft.Length != 0)		nLeft	= Utility.FastIntParse(szLeft);
				if (szWidth.Length != 0)	nWidth	= Utility.FastIntParse(szWidth);
				if (szHeight.Length != 0)	nHeight	= Utility.FastIntParse(szHeight);
				m_TextFileName.Location = new Point(nLeft, nTop);
				m_TextFileName.Size = new Size(nWidth, nHeight);
			}

			// FileComment position setting
			if (m_TextFileComment != null)
			{
				string szTop = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Top"];
				string szLeft = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Left"];
				string szWidth = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Width"];
				string szHeight = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Height"];
				int nTop = 0; int nLeft = 0; int nWidth = 0; int nHeight = 0;
				if (szTop.Length != 0)		nTop	= Utility.FastIntParse(szTop);
				if (szLeft.Length != 0)		nLeft	= Utility.FastIntParse(szLeft);
				if (szWidth.Length != 0)	nWidth	= Utility.FastIntParse(szWidth);
				if (szHeight.Length != 0)	nHeight	= Utility.FastIntParse(szHeight);
				m_TextFileComment.Location = new Point(nLeft, nTop);
				m_TextFileComment.Size = new Size(nWidth, nHeight);
			}


			// Applies the availability rules for the current mode, which is backup by default. It
			// must run after the arrays above exist.
			InitialItemStatus();
			return;
		}

		/// <summary>
		/// On_Show.
		/// </summary>
		public override void On_Show()
		{
			// The title is chosen from m_Type, so ProcessAction has to set the mode before the
			// screen is shown for the title to match.
			if (m_Type == EShowType.SysBack)
			{
                m_ocbSelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Backup::BackupTitle");
			}
			else
			{
                m_ocbSelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Restore::RestoreTitle");
			}
			return;
		}		

		/// <summary>
		/// On_KeyDown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void On_KeyDown(object sender, KeyEventArgs e)
		{
			// The outer check already requires select mode, so no keys are handled while a name or
			// comment is being edited.
			if (m_bSelectMode)
			{
				switch(e.KeyCode)
				{
					case Keys.F2:
						// Moves focus to the next enabled box after m_nCurrCus and wraps past the
						// end. For example, with m_nCurrCus 15, the candidates are 16 first and
						// then 0. If no box is enabled, focus stays where it is.
						for (int i = 0; i < (int) SelectItem.MAX_SELECTITEM; ++i)
						{
							int j = i + m_nCurrCus + 1;
							if (j >= (int) SelectItem.MAX_SELECTITEM)
								j = i + m_nCurrCus + 1 - (int) SelectItem.MAX_SELECTITEM;
							if (m_checkBoxList[j].Enabled == true)
							{
								m_checkBoxList[j].Focus();
								return;
							}
						}
						return;

					// Enter, Space and F3 all change the focused item through CheckedItem. Only
					// Enter is flipped inside CheckedItem; Space is treated there as a flip about
					// to happen.
					case Keys.Return:	// Enter
					case Keys.Space:	// Space
					case Keys.F3:
						if (!m_bSelectMode)
							break;
						CheckedItem(e.KeyCode, false);
						break;

					// F1 saves the current tick states into m_bCheckList without leaving the
					// screen.
					case Keys.F1:
						Btn_OK_Click();
						break;
				}
            }
            return;
        }

		/// <summary>
		/// SetChildFocus.
		/// </summary>
		public override void SetChildFocus()
		{
			// Focuses the lowest-index enabled box. When every box is disabled, GetFirstItem gives
			// -1 and nothing is focused.
			m_nCurrCus = GetFirstItem();
			if (m_nCurrCus > -1)
				m_checkBoxList[m_nCurrCus].Focus();
			return;
		}

		/// <summary>
		/// ProcessAction.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void ProcessAction(object sender, ActionEventArgs e)
		{
			// Dispatches on the action name. Each case sets the mode if needed, moves to a step
			// and, for steps that show check boxes, restores focus to the first enabled item.
			if (e == null)
				return;
            DialogResult dlrRet = DialogResult.OK;

			switch(e.Action)
			{
				// A new backup starts with SELECTITEM. That step reaches CloseFileInfo(false),
				// which resets the ticks to all items except index 0.
				case "DoShowSelectItem":
					m_Type = EShowType.SysBack;
					DoShowSelectItem(SelectStep.SELECTITEM);
					SetChildFocus();
					break;

				case "DoShowBackSelectItem":
					m_Type = EShowType.SysBack;
					DoShowSelectItem(SelectStep.BACKSELECTITEM);
					SetChildFocus();
					break;

				// Shows the restore file-and-item step directly, with the default file-name and
				// comment reset, and without the confirmation step.
				case "DoRestoreFileLoc":
					// 顯示Restore 並且到達SelectFileAndItem , but don't show Are you sure? 
                    // Restore，選檔的部分
          			m_Type = EShowType.SysRestr;
					DoShowSelectItem(SelectStep.FILEANDITEM);
					SetChildFocus();
					break;


				case "DoSelectBackupLoc":

					// Checks the saved array, not the boxes. Box changes reach the array through
					// CheckBox_Click, SelectAllAndSave or F1.
					if (!CheckExistItem())
					{
						ShowMessageBox.Show(
							ResMap.Lookup("MMI::Backup::EmptyItem"),
							ResMap.Lookup("MMI::Backup::MsgTitle")
							);
					}
					else
					{
                        m_bSelectMode = false;
						// The handler is added each time this branch runs and is not removed in
						// this method.
						FileDialogBox.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
						dlrRet = FileDialogBox.ShowBackup(
							ResMap.Lookup("MMI::Backup::MsgTitle"),
							MMIApi.GetParamExternalDevice(),
							"", "");
						if (dlrRet == DialogResult.OK)
						{
                            // The internal-disk case skips the file-name and comment steps and
                            // goes straight to the fixed-name confirmation in OpenSBQueryInfo.
                            if (SB.bInternalDisk)
                            {
                                CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_InsternalSB");
                                DoShowSelectItem(SelectStep.INTERNALSBQUERY);
                            }
							else
                            {
                                CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_FileName");
							    DoShowSelectItem(SelectStep.FILENAME);
                            }
                        }
						else
							m_bSelectMode = true;

						SetChildFocus();
					}
					break;

                // Revisits the name step with bBack set, so the text the user typed is kept
                // instead of being replaced by the default.
                case "DoEditFileName":
                    {
                        DoShowSelectItem(SelectStep.BACKFILENAME);
                        break;
                    }

                case "DoEditFileCommit":
					{
						DoShowSelectItem(SelectStep.FILECOMMENT);
						break;
					}

                case "DoBackEditFileCommit":
					{
						DoShowSelectItem(SelectStep.BACKFILECOMMENT);
						break;
					}

                case "DoExitEditFileName":
                    {
                        DoShowSelectItem(SelectStep.BACKSELECTITEM);
                        SetChildFocus();
                        break;
                    }

				// In restore mode, an empty selection keeps the user on the restore item step
				// instead of reaching the confirmation. Backup mode has no such check here.
				case "DoQueryTips":
					if (m_Type == EShowType.SysRestr)
					{
						if (!CheckExistItem())
						{
							ShowMessageBox.Show(
								ResMap.Lookup("MMI::Restore::EmptyItem"),
								ResMap.Lookup("MMI::Restore::MsgTitle")
								);
                            CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_Restore");
							break;
						}
					}
					DoShowSelectItem(SelectStep.QUERY);
					break;

                // Returns to the restore item list while keeping the file name and comment already
                // shown.
                case "DoBackRestoreSelect":
                    DoShowSelectItem(SelectStep.BACKFILEANDITEM);
                    SetChildFocus();
                    break;
			}
			return;
		}

		/// <summary>
		/// 取得FileName
		/// </summary>
		public string FileName
		{
			// Holds only the editable part of the name. The extension is read separately through
			// FileNameExt.
			get { return m_TextFileName.Text; }
		}

		/// <summary>
		/// 取得FileNameExt
		/// </summary>
		public string FileNameExt
		{
			// Either "_SB_CRC.zip" or "_MB_CRC.zip" as set by OpenFileNameInfo, or the suffix
			// split from the chosen file in OpenFileInfo.
			get { return m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"]; }
		}

		/// <summary>
		/// 取得FileComment
		/// </summary>
		public string FileComment
		{
			// The text typed in the comment step, or the part of the zip comment before the first
			// '#' when restoring.
			get { return m_TextFileComment.Text; }
			set { m_TextFileComment.Text = value; }
		}
		
		/// <summary>
		/// 取得估計執行時間
		/// </summary>
		public string TotalTime
		{
			// Holds meaningful text only after CalculateTotalTime has run, which happens in the
			// query steps.
			get { return m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"]; }
		}

		/// <summary>
		/// 以檔名抓內容，設定check是否能做
		/// </summary>
		/// <param name="szZipName"></param>
		/// <returns></returns>
		public static bool SelectAllItemByZip(string szZipName)
		{
			// A name without "SB_" has its contents read to preset which items can be restored.
			// Any name containing "SB_" presets only index 0. The method returns false when the
			// zip can't be read or lists no known item, and the caller is expected to stop in that
			// case.
			if (szZipName.IndexOf("SB_") == -1)
			{
				// A path whose extension is not .zip gives an all-false array, so it fails the
				// existence check below and the method returns false.
				bool[] bRecorder = GetFolderRecordByZip(szZipName);
				if (bRecorder == null)
					return false;

				bool bExist = false;
				for (int i = 0; i < bRecorder.Length; ++i)
				{
					if (bRecorder[i])
					{
						bExist = true;
						break;
					}
				}
				// A readable zip that records no items is refused.
				if (!bExist)
					return false;

				// initial for restore select
				for (int i = 0; i < (int) SelectItem.MAX_SELECTITEM; ++i)
				{
					// Every index from 0 to 16 has a name in GetItemString, so this condition
					// holds for all items.
					string szItem = GetItemString(i, "");
					if (szItem.Length != 0)	// no the item
					{
						// Items missing from the zip are cleared. Index 1 stays ticked regardless,
						// so the toggle-all box starts in its on state.
						if (bRecorder[i] == false && i != (int) SelectItem.ALLSELECT)
							m_bCheckList[i] = false;
						else
							m_bCheckList[i] = true;
					}
				}
				m_szZipName = szZipName;
			}
			else // SB
			{
				// Only index 0 is preselected. InitialRestoreStatus later decides which boxes may
				// still be changed.
				m_bCheckList[0] = true;
				for (int i = 1; i < (int) SelectItem.MAX_SELECTITEM; ++i)
				{
					m_bCheckList[i] = false;
				}
				m_szZipName = szZipName;
			}
			return true;
		}

		/// <summary>
		/// CalculateTotalTime
		/// </summary>
		public void CalculateTotalTime()
		{
			// Sums the sizes of ticked items and turns the total into per-device time estimates in
			// whole units. Each estimate is shown with the localized Spend and Minute words.
			string szFlashTime = "";
			string szCFIIITime = "";
			string szCFIITime = "";

			Int64 nTotalSize = 0;
			Int64 nCFIIITime = 0;
			Int64 nCFIITime = 0;
			Int64 nFlashTime = 0;
			for (int i = 0; i < (int) SelectItem.MAX_SELECTITEM; ++i)
			{
				if (m_checkBoxList[i].Checked)
				{
					// Restore mode uses the sizes recorded from the zip. Backup mode measures the
					// current files and folders through GetItemnNeedSize.
					if (m_Type == EShowType.SysRestr)
						nTotalSize += (Int64)m_nFolderSize[i];
					else
						nTotalSize += (Int64)GetItemnNeedSize(i);
				}
			}
			// For example, a total of 32 MiB gives Flash 32 / 16 = 2, CF III 32 / 12 = 2 and CF II
			// 32 / 1 = 32. Each line first checks a threshold (4, 2 and 1 MiB) and shows "< 1"
			// below it.
			if (nTotalSize / (4 * 1024 * 1024) < 1)
				szFlashTime = "< 1";
			else
			{
				nFlashTime = nTotalSize / (16 * 1024 * 1024);
				szFlashTime = nFlashTime.ToString();
			}
			if (nTotalSize / (2 * 1024 * 1024) < 1)
				szCFIIITime = "< 1";
			else
			{
				nCFIIITime = nTotalSize / (12 * 1024 * 1024);
				szCFIIITime = nCFIIITime.ToString();
			}
			if (nTotalSize / (1 * 1024 * 1024) < 1)
				szCFIITime = "< 1";
			else
			{
				nCFIITime = nTotalSize / (1 * 1024 * 1024);
				szCFIITime = nCFIITime.ToString();
			}
			// The text is written to the hint label and also becomes the value returned by the
			// TotalTime property.
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"] =
					  "Flash " + ResMap.Lookup("MMI::Common::Spend")
					+ szFlashTime + ResMap.Lookup("MMI::Common::Minute")
					+ "\n"
													
					+ "CF III " + ResMap.Lookup("MMI::Common::Spend")
					+ szCFIIITime + ResMap.Lookup("MMI::Common::Minute")
					+ "\n"
													
					+ "CF II " + ResMap.Lookup("MMI::Common::Spend")
					+ szCFIITime + ResMap.Lookup("MMI::Common::Minute")
					+ "\n";
		}

		/// <summary>
		/// 全選備份
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SelectAllAndSave(object sender, EventArgs e)
		{
            // Clears index 0 and ticks everything else. InitialItemStatus then drops unavailable
            // items, and Btn_OK_Click copies the boxes back, so items that are unavailable end up
            // false in the saved array.
            m_bCheckList[0] = false;
            for (int i = 1; i < m_checkBoxList.Count; ++i)
			{
				m_bCheckList[i] = true;
			}
			InitialItemStatus();
			Btn_OK_Click();
		}

		/// <summary>
		/// 取得備份清單陣列
		/// </summary>
		/// <returns></returns>
		public static bool[] GetSelectItemList()
		{
            // Returns the shared static array itself, so a caller that writes into it changes this
            // screen's selection.
            return m_bCheckList;
        }
        /// <summary>
        /// Builds the list of folder names for ticked items from index 2 upward. For example, ticks
        /// on 3 and 5 give "Parameter", "Macro", "Plugin".
        /// </summary>
        public static string[] GetRestoreItemDirList()
        {
            List< string > lsFoder = new List<string>();
            for (int i = 2; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                string szFolder = GetItemFolder(i, "");
                if (m_bCheckList[i])
                    lsFoder.Add(szFolder);
            }
            // "Plugin" is always appended, whatever is ticked. GetItemIndex maps this same name to
            // the OCRes index.
            lsFoder.Add("Plugin");
            return lsFoder.ToArray();
		}

		/// <summary>
		/// OnResize.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			// Resets the grey background on every resize before the base class handles the rest.
			BackColor = Color.FromArgb(192, 192, 192);
			base.OnResize(e);
			return;
		}

		/// <summary>
		/// Each item is enabled only if its source data exists or its machine feature is on.
		/// Disabled items are also unticked. Enabled items take their tick from m_bCheckList, so
		/// earlier choices survive a redraw.
		/// </summary>
		private void InitialBackupStatus(bool isTCPMode)
		{
			for (int i = 0; i < m_checkBoxList.Count; ++i)
			{
				// Matches on the English names from GetItemString, so renaming an item there
				// silently turns off its checks here.
				string szItem = GetItemString(i, "None");
				bool bAvaible = true;
				if (szItem == "OpLog File")
				{
                    // The operation log is flushed before the existence test, so a log that has
                    // only just been created counts as present. In TCP mode the file is checked
                    // through OcApiTCP rather than on the local disk.
                    Cnc.OPLogFlush();
                    if (isTCPMode)
                    {
                        if (!OcApiTCP.TCPFileExists(Paths.Dir.User + "\\OPLog.0"))
                            bAvaible = false;                     
                    }
                    else
                    {
                        if (!System.IO.File.Exists(Paths.Dir.User + "\\OPLog.0"))
						    bAvaible = false;
                    }
				}
				// Driver parameters can be backed up only while the serial servo link reports a
				// connection.
				if ((szItem == "Driver Parameter") && !Machine.SerialServo.isConnect)
				{
					bAvaible = false;
				}
				if (szItem == "DataLog File")
				{
					if (!System.IO.File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
						bAvaible = false;
				}
				// For SPLCA Data
				if (szItem == "SPLCA Data")
				{
					// Needs the serial PLC axis feature to be on and one parameter file for every
					// axis from 1 to NumOfAxis. The first missing file disables the item and stops
					// the scan.
					if (!Machine.isEnableSerialPLCAxis)
					{
						bAvaible = false;
					}

					for (int nAxisIndex = 1;
						nAxisIndex <= SerialPLCAxis.NumOfAxis;
						nAxisIndex++)
					{
						string szSerialPLCParam
							= Paths.CncDir.Param + "\\SerialPLC\\Param\\"
							+ "SerialPLCParam" + nAxisIndex.ToString() + ".dat";
						if (!System.IO.File.Exists(szSerialPLCParam))
						{
							bAvaible = false;
							break;
						}
					}
					
				}
				// For ECam Data
				if (szItem == "ECam Data")
				{
					if (!Machine.isEnableECam)
					{
						bAvaible = false;
					}
					else
					{
						if (!System.IO.File.Exists(Paths.Dir.Param + "\\ECam.xml"))
						{
							bAvaible = false;
						}
					}
				}
				// For Rot Data
				if (szItem == "Rot Data")
				{
					if (!Machine.isEnableRotTurrent)
					{
						bAvaible = false;
					}
					else
					{
						if (!System.IO.File.Exists(Paths.Dir.Param + "\\RotParam.dat"))
						{
							bAvaible = false;
						}
					}
				}
                // For OCRes
                if (szItem == "OCRes")
                {
                    // A maker resource folder with zero size disables OCRes.
                    if (Calleno.MMICommon.Tools.Disk.Dir.GetSize(Paths.Res.Maker.Root) < 1)
                    {
                        bAvaible = false;
                    }
                }
				// Disabled boxes are always unticked, which keeps them out of m_bCheckList the
				// next time Btn_OK_Click runs.
				if (bAvaible == false)
				{
					m_checkBoxList[i].Enabled = false;
					m_checkBoxList[i].Checked = false;
				}
				else
				{
					m_checkBoxList[i].Enabled = true;
					m_checkBoxList[i].Checked = m_bCheckList[i];
				}
			}
		}

		/// <summary>
		/// Enables only items found in the zip and never enables log, alarm or index 0 items.
		/// Machine-feature gates are then applied, and index 1 is always left enabled at the end.
		/// When SB.Type is SB_Install, every box is disabled and shows the preset ticks instead.
		/// </summary>
		private void InitialRestoreStatus(bool isTCPMode)
		{
            if (SB.Type != SB.SBType.SB_Install)
            {
                // If the zip can't be read, the method returns early and leaves every box exactly
                // as it was.
                bool[] bRecorder = GetFolderRecordByZip(m_szZipName);
                if (bRecorder == null)
                    return;

                // initial for restore select
                for (int i = 0; i < m_checkBoxList.Count; ++i)
                {
                    string szItem = GetItemString(i, "None");
                    // These four items are never offered for restore, whatever the zip contains.
                    if (szItem != "OpLog File" 
                        && szItem != "History Alarm"
                        && szItem != "ObmeTec" 
                        && szItem != "DataLog File")
                    {
                        m_checkBoxList[i].Enabled = bRecorder[i];
                        m_checkBoxList[i].Checked = m_bCheckList[i];
                    }
                    else
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }

					// 如果不能連線驅動器，就不要允許其Restore驅動器參數，因為沒有Connect的時候的是無效的
					// 特別是在驅動器Firmware升級回傳參數以後，會導致錯誤的Restore
					if ((szItem == "Driver Parameter") && !Machine.SerialServo.isConnect)
					{
						m_checkBoxList[i].Checked = false;
						m_checkBoxList[i].Enabled = false;
					}

                    // set and disable restore SPLCA Data
                    if (szItem == "SPLCA Data" &&
						!Machine.isEnableSerialPLCAxis
						)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }
                    // set and disable restore ECam Data
                    if (szItem == "ECam Data" &&
						!Machine.isEnableECam
						)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }

					// set and disable restore Rot Data
                    if (szItem == "Rot Data" &&
						!Machine.isEnableRotTurrent
						)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }
                }
                // module of software should be restore exclusively
                m_checkBoxList[1].Enabled = true;
            }
            else
            {
                // All boxes are locked, so the preset from SelectAllItemByZip is shown but can't
                // be changed.
                for (int i = 0; i < m_checkBoxList.Count; ++i)
                {
                    m_checkBoxList[i].Enabled = false;
                    m_checkBoxList[i].Checked = m_bCheckList[i];
                }
            }
		}

		#region private method

		private void CreateScreen()
		{
			// The name is set before LoadScreen, which the constructor calls next.
			ScreenName = "Scr_SelectItem";
			return;
		}

		/// <summary>
		/// Hides any other active panel and brings this screen forward, then runs the one handler
		/// that matches the step.
		/// </summary>
		private void DoShowSelectItem(SelectStep stepInfo)
		{
			if (ActivePanel != null)
			{
				setScreenHide(ActivePanel);
				setScreenFront(this);
				ActivePanel = null;
			}

			DoShow(this);	// show Scr_SelectItem

			// show FileName
			if (stepInfo == SelectStep.FILENAME)	OpenFileNameInfo(false);
			// show FileComment
			if (stepInfo == SelectStep.FILECOMMENT)	OpenFileCommentInfo(false);
			// show Complete
			if (stepInfo == SelectStep.QUERY)		OpenQueryInfo();
			// show Complete
			if (stepInfo == SelectStep.INTERNALSBQUERY)	OpenSBQueryInfo();
			// select item for restore
			if (stepInfo == SelectStep.FILEANDITEM)	OpenFileInfo(false);
			// back select item
			if (stepInfo == SelectStep.BACKSELECTITEM) CloseFileInfo(true);
            // back fileName
            if (stepInfo == SelectStep.BACKFILENAME) OpenFileNameInfo(true);
            // back fileComment
            if (stepInfo == SelectStep.BACKFILECOMMENT) OpenFileCommentInfo(true);
            // back to select item for restore
			if (stepInfo == SelectStep.BACKFILEANDITEM) OpenFileInfo(true);

			// The plain SELECTITEM step resets the ticks, while BACKSELECTITEM keeps the user's
			// earlier choices.
			if (stepInfo == SelectStep.SELECTITEM) 	CloseFileInfo(false);
		}

		/// <summary>
		/// True if any entry, including index 0 or 1, is ticked in the saved array. The check boxes
		/// themselves are not consulted.
		/// </summary>
		private bool CheckExistItem()
		{
			for (int i = 0; i < m_bCheckList.Length; ++i)
			{
				bool bCheck = m_bCheckList[i];
				if (bCheck)
					return true;
			}
			return false;
		}

		/// <summary>
		/// 取得ZIP檔中的每個資料來源大小
		/// 取得ZIP檔中是否有該資料,並設定可選擇Restore項目，卻制備份的資料不一定每個選項都有
		/// </summary>
		/// <param name="szZipName"></param>
		/// <returns></returns>
		private static bool[] GetFolderRecordByZip(string szZipName)
		{
			// Returns one flag per item, marking the items the zip holds, and stores their sizes
			// in m_nFolderSize. The zip comment is read first; without a '#' in it, the zip's
			// folder list is read instead. Returns null when the folder list is empty or anything
			// throws.
			const int nFolderNum = (int) SelectItem.MAX_SELECTITEM;
			bool[] bFolderList = new bool[nFolderNum];
			string[] szFolderList = null;
			for (int i = 0; i < nFolderNum; ++i)
			{
				bFolderList[i] = false;
			}
			// A path with any other extension skips all reading and returns an all-false array.
			if (Disk.File.ExtEqu(szZipName, ".zip"))
			{
				try
				{
					// The comment holds the user text, then "#Name=Size" entries. For example,
					// "Daily#Parameter=2048#Macro=512" marks index 3 with 2048 bytes and index 5
					// with 512.
					string szCommit = ZipFunc.GetComment(szZipName);
					if (szCommit.ToUpper().IndexOf("#") > -1)
					{
						szCommit = szCommit.Substring(szCommit.ToUpper().IndexOf("#"));
						// Splitting from the first '#' yields an empty leading piece, which the
						// length test skips.
						foreach (string szResult in szCommit.Split(new char[] {'#'}))
						{
							if (szResult.Length != 0)
							{
								// A name unknown to GetItemIndex maps to index 0. An entry without
								// '=' makes Substring throw, and the catch below turns that into
								// null.
								int nIndex = GetItemIndex(szResult.Substring(0, szResult.IndexOf("=")));
								m_nFolderSize[nIndex] = Convert.ToInt64(szResult.Substring(szResult.IndexOf("=") + 1));
								bFolderList[nIndex] = true;
							}
						}
					}
					else
					{
                        // Used for zips whose comment has no '#' entries. Each folder name found
                        // in the archive is mapped to its item.
                        if (Disk.File.ExtEqu(szZipName, ".zip"))
                        {
                            int nCRCIndex = 0;
                            List<ZipBox.FolderSizeInfo> folderSizeInfoList = null;

                            folderSizeInfoList = ZipBox.fetchZipDirList(szZipName);
                            if (folderSizeInfoList != null)
                            {
                                if (folderSizeInfoList.Count > 0)
                                {
                                    szFolderList = new string[folderSizeInfoList.Count];
                                    foreach (ZipBox.FolderSizeInfo folderInfo in folderSizeInfoList)
                                    {
                                        szFolderList[nCRCIndex] = folderInfo.Name;
                                        m_nFolderSize[nCRCIndex] = folderInfo.FolderSize;
                                        ++nCRCIndex;
                                    }
                                }
                            }
                        }

						// No folder list means the zip content can't be identified, so null is
						// returned and callers treat the zip as unusable.
						if (szFolderList == null)
							return null;

						for (int i = 0; i < nFolderNum; ++i)
						{
							bFolderList[i] = false;
						}
						// As with the comment entries, a folder name that GetItemIndex does not
						// know marks index 0.
						for (int i = 0; i < szFolderList.Length; ++i)
						{
							string szItem = szFolderList[i];
							int nIndex = GetItemIndex(szItem);
							bFolderList[nIndex] = true;
						}
					}
				}
				catch (Exception )
				{
					// Any failure while reading the zip, parsing a size or indexing the arrays
					// yields null.
					return null;
				}
			}

			return bFolderList;
		}

		/// <summary>
		/// Enter moves to the comment step and switches the function-key bar to match.
		/// </summary>
		private void FileName_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				RaiseBrowserAction(this, new ActionEventArgs("DoEditFileCommit"));
				CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_FileComment");
			}
		}

		/// <summary>
		/// Enter in the comment box moves to the confirmation step.
		/// </summary>
		private void FileComment_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				RaiseBrowserAction(this, new ActionEventArgs("DoQueryTips"));
                CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_BackupCompelete");
			}
		}

		/// <summary>
		/// Copies every box's Checked value into m_bCheckList. This is the only place the array is
		/// filled from the user's ticks.
		/// </summary>
		private void Btn_OK_Click()
		{
            for (int i = 0; i < m_checkBoxList.Count; ++i)
            {
                m_bCheckList[i] = m_checkBoxList[i].Checked;
            }
            return;
        }

		/// <summary>
		/// A mouse click has already flipped the box, so CheckedItem is told not to flip it again.
		/// The result is then saved to the array at once.
		/// </summary>
		private void CheckBox_Click(object sender, EventArgs e)
		{
			CheckedItem(Keys.Space, true);
			Btn_OK_Click();
			return;
		}

		/// <summary>
		/// Only CheckBox senders are handled. The box is highlighted, its index is recorded in
		/// m_nCurrCus, and the hint label is filled with the backup or restore hint for that item.
		/// </summary>
		private void CheckBox_GotFocus(object sender, EventArgs e)
		{
			if (sender.GetType().Name != "CheckBox")
				return;
			m_activeBox = ((CheckBox) sender);
			m_activeBox.BackColor = Color.Gold;

			for (int i = 0; i < m_checkBoxList.Count; ++i)
			{
				if (m_activeBox == m_checkBoxList[i])
				{
					m_nCurrCus = i;
					break;
				}
			}
            // Items with no hint in the restore table get an empty hint.
            if (m_Type == EShowType.SysBack)
                m_ocbSelectItem.ComponentProperty["Lab_ItemHint.Caption"] =
                    GetItemHintBackupResmap(m_nCurrCus);
            else
                m_ocbSelectItem.ComponentProperty["Lab_ItemHint.Caption"] =
                    GetItemHintRestoreResmap(m_nCurrCus);


			return;
		}

		/// <summary>
		/// Restores the form's background so that only the focused box stays gold.
		/// </summary>
		private void CheckBox_LostFocus(object sender, EventArgs e)
		{
			if (sender.GetType().Name != "CheckBox")
				return;

			((CheckBox) sender).BackColor = BackColor;
			return;
		}

		/// <summary>
		/// When focus lands on the full-screen browser, it is sent back to a box. From the last
		/// enabled box it goes to the first, and from the first it goes to the last; otherwise it
		/// returns to the current box.
		/// </summary>
		private void OCB_SelectItem_GotFocus(object sender, EventArgs e)
		{
			if (m_nCurrCus == GetLastItem())
				m_nCurrCus = GetFirstItem();
			else if (m_nCurrCus == GetFirstItem())
				m_nCurrCus = GetLastItem();
			
			if (m_nCurrCus > -1)
				m_checkBoxList[m_nCurrCus].Focus();
			return;
		}

		/// <summary>
		/// Returns the lowest enabled index, or -1 when every box is disabled.
		/// </summary>
		private int GetFirstItem()
		{
			for (int i = 0; i < (int) SelectItem.MAX_SELECTITEM; ++i)
			{
				if (m_checkBoxList[i].Enabled == true)
					return i;
			}
			return -1;		// can't find first item
		}

		/// <summary>
		/// Returns the highest enabled index, or -1 when every box is disabled.
		/// </summary>
		private int GetLastItem()
		{
			for (int i = (int) SelectItem.MAX_SELECTITEM - 1; i >= 0; --i)
			{
				if (m_checkBoxList[i].Enabled == true)
					return i;
			}
			return -1;		// can't find last item
		}

		// 主要是用來配合CheckBox同步, 與 All select 同步
		private void CheckedItem(Keys enterKeys, bool isMouseClick)
		{
			// Keeps the group rules consistent after the focused box changes. Index 0 is
			// exclusive, index 1 sets or clears indices 2 and up, and index 1 mirrors whether all
			// enabled items from 2 up are ticked. Enter is flipped here, a mouse click has already
			// flipped the box, and Space is handled as a flip still to come.
			bool bIsAllChecked = true;
			bool bIsOtherChecked = false;
		
			// Note that m_activeBox must already be set by a focus event before this method can
			// run.
			if (m_activeBox.GetType().Name != "CheckBox")
				return;

			// press enter key is status change
			// press space key or mouse click must first process
			// enter key > 0, mouse and space = 0
			if ((enterKeys != Keys.Space) && (!isMouseClick))
				m_activeBox.Checked = !m_activeBox.Checked;

			// All select check
            if (m_activeBox == m_checkBoxList[0])
			{
				// This is the state the box will have once the pending Space flip happens.
				bool bActiveBox = m_activeBox.Checked;
				// press space key is status change
				if (enterKeys == Keys.Space && !isMouseClick)
					bActiveBox = !bActiveBox;

				// Ticking index 0 clears every other enabled item. The method then returns without
				// updating index 1.
				if (bActiveBox)
				{
					for (int i = 1; i < m_checkBoxList.Count; ++i)
					{
						if (m_checkBoxList[i].Enabled)
							m_checkBoxList[i].Checked = false;
					}
				}

				return;
			}

			// restore software
			if (m_activeBox == m_checkBoxList[1])
			{
				// Uses the state index 1 is about to have, so the items below follow it after a
				// Space press.
				bool bActiveBox = m_checkBoxList[1].Checked;
				// press space key is status change
				if (enterKeys == Keys.Space && !isMouseClick)
					bActiveBox = !bActiveBox;

				// Disabled items are left alone, so ticking index 1 never selects an unavailable
				// item.
				for (int i = 2; i < m_checkBoxList.Count; ++i)
				{
					if (m_checkBoxList[i].Enabled)
						m_checkBoxList[i].Checked = bActiveBox;
				}
				// Ticking index 1 also clears the exclusive index 0.
				if (bActiveBox)
					m_checkBoxList[0].Checked = false;
			}

			// build list check
            for (int i = 2; i < (int)SelectItem.MAX_SELECTITEM; ++i)
			{
				if (m_checkBoxList[i].Enabled)
				{

					// For the focused box, the state is adjusted for a Space flip that has not
					// happened yet, so the totals reflect the result of the key press.
					bool bActiveBox = m_checkBoxList[i].Checked;
					// press space key is status change
					if (m_activeBox == m_checkBoxList[i] && enterKeys == Keys.Space && !isMouseClick)
						bActiveBox = !bActiveBox;

					// For example, with 14 of 15 items ticked, pressing Space on the last unticked
					// item makes every state true. Index 1 then becomes ticked and index 0 is
					// cleared.
					if (!bActiveBox)
						bIsAllChecked = false;
					else if (!bIsOtherChecked)
						bIsOtherChecked = true;
				}
			}

			// Index 1 is left as the user set it when it is the box being changed. When no item
			// from 2 up is enabled, bIsAllChecked stays true and index 1 is ticked.
			if (m_activeBox != m_checkBoxList[1])
				m_checkBoxList[1].Checked = bIsAllChecked;
			// Any ticked regular item clears the exclusive index 0.
			if (bIsOtherChecked)
				m_checkBoxList[0].Checked = false;
			
			return;
		}

		// for select item
		private void OpenFileNameInfo(bool bBack)
		{
			// The name step locks every box and shows the path and name labels and the name box.
			// It proposes a default name unless the step is being revisited.
			m_bSelectMode = false;

			for (int i = 0; i < m_checkBoxList.Count; ++i)
			{
				m_checkBoxList[i].Enabled = false;
			}

            // These panel and label switches define which parts of the page belong to this step.
            // Each Open method sets the full group so that the step shown before it does not leave
            // labels behind.
            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
			// Shows the directory chosen in the file dialog.
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"]
						= FileDialogBox.SelectedDirPath;
			m_TextFileName.Visible = true;
			m_TextFileName.Enabled = true;
			m_TextFileComment.Visible = false;
			m_TextFileComment.Enabled = false;

            // save file name.zip
            int nIndex = 0;
            DateTime today = DateTime.Now;
            // The default name is the controller serial number, an underscore, a four-digit year,
            // a two-digit month and a two-digit day.
            string szDate = Cnc.OptionProtect.SerialNo
                + "_" + string.Format("{0:0000}", today.Year)
					+ string.Format("{0:00}", today.Month)
					+ string.Format("{0:00}", today.Day);

            // Index 0 decides the extension. "_SB_CRC.zip" is used when it is ticked, otherwise
            // "_MB_CRC.zip".
            if (m_checkBoxList[nIndex].Checked)
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_SB_CRC.zip";
            else
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_MB_CRC.zip";

            // Default for restore and Back
			if (!bBack)
			    m_TextFileName.Text = szDate;
            // Selecting all the text lets the user overwrite the proposed name by typing straight
            // away.
            m_TextFileName.BringToFront();
            m_TextFileName.Focus();
            m_TextFileName.SelectAll();

			return;
		}

		private void OpenFileInfo(bool bBack)
		{
			// The restore item step applies the restore availability rules, then shows the chosen
			// file split into a name and a suffix, with the user part of the zip comment as
			// read-only text.
			m_bSelectMode = true;

			InitialItemStatus();

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"]
						= FileDialogBox.SelectedDirPath;
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"]
						= ResMap.Lookup("MMI::Setup::Caption::SelectItem::Restore::FileComment");
			m_TextFileName.Visible = true;
			m_TextFileName.Enabled = false;
			m_TextFileComment.Visible = true;
			m_TextFileComment.Enabled = false;

            // Default for restore and Back
            if (!bBack)
            {
			    // Clears leftovers from an earlier pass unless the step is being revisited.
			    m_TextFileComment.Text = "";
			    m_TextFileName.Text = "";
            }
			// The split below assumes the name has a recognizable marker. With no "_" after the
			// first character, the name box keeps its old text.
			string szFileName = Disk.File.NameAndExt(FileDialogBox.SelectedFileName);
			int nIndex = 0;
			// For example, "M01_MB_CRC.zip" shows "M01" as the name and "_MB_CRC.zip" as the
			// suffix.
			if ((nIndex = szFileName.IndexOf("_MB_")) > -1)
			{
				m_TextFileName.Text = szFileName.Substring(0, nIndex);
				m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = szFileName.Substring(nIndex);
			}
			else if ((nIndex = szFileName.IndexOf("_SB_")) > -1)
			{
				m_TextFileName.Text = szFileName.Substring(0, nIndex);
				m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = szFileName.Substring(nIndex);
			}
			else
			{
				// With neither marker, the split is at the last underscore, so "Line_A.zip"
				// becomes "Line" and "_A.zip". An underscore at position 0 is not used.
				nIndex = szFileName.LastIndexOf("_");
				if (nIndex > 0)
				{
					m_TextFileName.Text = szFileName.Substring(0, nIndex);
					m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = szFileName.Substring(nIndex);
				}
			}
			m_TextFileName.BringToFront();
			m_TextFileComment.BringToFront();

			try
			{
				// The comment is read from m_szZipName, not from the dialog's file name. Any read
				// error is swallowed, leaving the comment as it was.
				string szCommit = ZipFunc.GetComment(m_szZipName);
				if (szCommit.ToUpper().IndexOf("#") > -1)
				{
					m_TextFileComment.Text = szCommit.Substring(0, szCommit.ToUpper().IndexOf("#"));
				}
				else
				{
					m_TextFileComment.Text = szCommit;
				}
			}
            catch (System.Exception)
            {               
            }            
			return;
		}

		private void OpenFileCommentInfo(bool bBack)
		{
			// The comment step keeps the name read-only and makes the comment box editable and
			// focused. It clears the comment unless the step is being revisited.
			m_bSelectMode = false;

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"]
						= FileDialogBox.SelectedDirPath;
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"]
						= ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");
			m_TextFileName.Visible = true;
			m_TextFileName.Enabled = false;
			m_TextFileComment.Visible = true;
			m_TextFileComment.Enabled = true;
            // Default for restore and Back
            if (!bBack)
            {
                // Revisiting this step keeps the comment already typed.
                m_TextFileComment.Text = "";
            }
            m_TextFileComment.BringToFront();
            m_TextFileComment.Focus();
            return;
		}

		private void OpenQueryInfo()
		{
			// The confirmation step locks all input, shows the conclusion and time labels with a
			// caption for the current mode, and fills in the time estimate.
			m_bSelectMode = false;

			for (int i = 0; i < m_checkBoxList.Count; ++i)
			{
				m_checkBoxList[i].Enabled = false;
			}

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";

			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

			m_TextFileName.Visible = true;
			m_TextFileName.Enabled = false;
			m_TextFileComment.Visible = true;
			m_TextFileComment.Enabled = false;

			// The caption follows m_Type, so the same step serves both backup and restore.
			if (m_Type == EShowType.SysBack)
				m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"]
							= ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
			else
				m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"]
							= ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
			// The estimate is computed here from the boxes that are ticked when the step is shown.
			CalculateTotalTime();

			return;
		}

		private void OpenSBQueryInfo()
		{
			// Confirmation for the SB case. The name extension label is hidden, and the comment is
			// always cleared.
			m_bSelectMode = false;

			for (int i = 0; i < m_checkBoxList.Count; ++i)
			{
				m_checkBoxList[i].Enabled = false;
			}

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
			m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";

			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"]
						= FileDialogBox.SelectedDirPath;
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"]
						= ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");
			m_TextFileName.Visible = true;
			m_TextFileName.Enabled = false;
			m_TextFileComment.Visible = true;
			m_TextFileComment.Enabled = false;

            // When SB.bInternalDisk is set, the name shown is always "SB_CRC.zip", whatever the
            // user typed earlier.
            if (SB.bInternalDisk)
            {
                m_TextFileName.Text = "SB_CRC.zip";
            }
			m_TextFileComment.Text = "";

			if (m_Type == EShowType.SysBack)
				m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
			else
				m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
			CalculateTotalTime();

			return;
		}
		private void CloseFileInfo(bool bBack)
		{
			// A fresh entry resets the ticks to every item except index 0. A revisit keeps the
			// saved ticks, and availability is then reapplied in both cases.
			if (!bBack)
			{
				for (int i = 1; i < m_checkBoxList.Count; ++i)
				{
					m_bCheckList[i] = true;
				}
				m_bCheckList[0] = false;
			}
			// This runs before the labels are hidden, so boxes that were locked by a name, comment
			// or query step are enabled again where available.
			InitialItemStatus();

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
			m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";
			// remove text box
			m_TextFileName.Visible = false;
			m_TextFileComment.Visible = false;

			// Hands key control back to the check boxes.
			m_bSelectMode = true;
			
			return;
		}

		private void InitialItemStatus()
		{
            // Decides TCP mode once and passes it on, so every availability test in one pass uses
            // the same file source.
            bool isTCPMode = false;
            if (OcApiTCP.IsTCPMode())
            {
                isTCPMode = true;
            }
			if (m_Type == EShowType.SysBack)
			{
				InitialBackupStatus(isTCPMode);
			}
			else if (m_Type == EShowType.SysRestr)
			{
				InitialRestoreStatus(isTCPMode);
			}
			
			return;
		}

		private static string GetItemString(int nIndex, string szDefault)
		{
			// These English names double as match keys in InitialBackupStatus and
			// InitialRestoreStatus and as the fallback captions. Any index outside the enum gets
			// szDefault.
			switch((SelectItem) nIndex)
			{
				case SelectItem.PLC:				return "PLC Ladder";
				case SelectItem.PARAMETER:			return "Parameter";
				case SelectItem.PARAMETEREXT:		return "ParameterExt";
				case SelectItem.MACRO:				return "Macro";
				case SelectItem.REGISTRY:			return "Registry Data";
				case SelectItem.OCRES:				return "OCRes";
				case SelectItem.HISTORYALARM:		return "History Alarm";
				case SelectItem.OPLOG:				return "OpLog File";
				case SelectItem.DRIVERPARAM:		return "Driver Parameter";
				case SelectItem.DATALOG:			return "DataLog File";
				case SelectItem.ALLSELECT:			return "Select All";
				case SelectItem.OBMETEC:		return "ObmeTec";
				case SelectItem.AUTHODATA:			return "Authority Data";
				case SelectItem.SPLCADATA:			return "SPLCA Data";
				case SelectItem.ECAMDATA:			return "ECam Data";
				case SelectItem.SRI_PARAMETER:		return "SRI Parameter";
				case SelectItem.ROTDATA:			return "Rot Data";
				default:							return szDefault;
			}
		}

		private static string GetItemFolder(int nIndex, string szDefault)
		{
			// Folder names used by GetRestoreItemDirList. Indices 0 and 1 have no folder and get
			// szDefault.
			switch((SelectItem) nIndex)
			{
				case SelectItem.PLC:				return "Ladder";
				case SelectItem.PARAMETER:			return "Parameter";
				case SelectItem.PARAMETEREXT:		return "ParameterExt";
				case SelectItem.MACRO:				return "Macro";
				case SelectItem.REGISTRY:			return "Registry";
				case SelectItem.OCRES:				return "OCRes";
				case SelectItem.HISTORYALARM:		return "HistoryAlarm";
				case SelectItem.OPLOG:				return "OpLog";
				case SelectItem.DRIVERPARAM:		return "DriverParameter";
				case SelectItem.DATALOG:			return "DataLog";
				case SelectItem.AUTHODATA:			return "AuthoData";
				case SelectItem.SPLCADATA:			return "SPLCAData";
				case SelectItem.ECAMDATA:			return "ECamData";
				case SelectItem.SRI_PARAMETER:		return "SriParameter";
                case SelectItem.ROTDATA:            return "RotData";
				default:							return szDefault;
			}
		}

		private static string GetItemResmap(int nIndex)
		{
			// Localized captions for the boxes. An index outside the enum gives an empty string,
			// which makes On_Init fall back to GetItemString.
			switch((SelectItem) nIndex)
			{
				case SelectItem.PLC:				return ResMap.Lookup("MMI::Common::PLC");
				case SelectItem.PARAMETER:			return ResMap.Lookup("MMI::Common::Parameter");
				case SelectItem.PARAMETEREXT:		return ResMap.Lookup("MMI::Common::ParameterExt");
				case SelectItem.MACRO:				return ResMap.Lookup("MMI::Common::Macro");
				case SelectItem.REGISTRY:			return ResMap.Lookup("MMI::Common::Registry");
				case SelectItem.OCRES:				return ResMap.Lookup("MMI::Common::OCRes");
				case SelectItem.HISTORYALARM:		return ResMap.Lookup("MMI::Common::HistoryAlarm");
				case SelectItem.OPLOG:				return ResMap.Lookup("MMI::Common::OpLogFile");
				case SelectItem.DRIVERPARAM:		return ResMap.Lookup("MMI::Common::DriverParameter");
				case SelectItem.DATALOG:			return ResMap.Lookup("MMI::Common::DataLogFile");
				case SelectItem.ALLSELECT:			return ResMap.Lookup("MMI::Common::SelectAll");
				case SelectItem.OBMETEC:		return ResMap.Lookup("MMI::Common::ObmeTec");
				case SelectItem.AUTHODATA:			return ResMap.Lookup("MMI::Common::AuthorityData");
				case SelectItem.SPLCADATA:			return ResMap.Lookup("MMI::Common::SerialPLCAxisParam");
				case SelectItem.ECAMDATA:			return ResMap.Lookup("MMI::Common::ECamData");
				case SelectItem.SRI_PARAMETER:		return ResMap.Lookup("MMI::Common::SriParameter");
                case SelectItem.ROTDATA:            return ResMap.Lookup("MMI::Common::RotParam");
				default:							return "";
			}
		}

        private static string GetItemHintBackupResmap(int nIndex)
        {
            string szRes = "";
            // Hint text shown for the focused box in backup mode. Any other index gives an empty
            // hint.
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AllSelect"); break;
                case SelectItem.PLC: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::PLC"); break;
                case SelectItem.PARAMETER: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Parameter"); break;
                case SelectItem.PARAMETEREXT: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ParameterExt"); break;
                case SelectItem.MACRO: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Macro"); break;
                case SelectItem.REGISTRY: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Registry"); break;
                case SelectItem.OCRES: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OCRes"); break;
                case SelectItem.HISTORYALARM: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::HistoryAlarm"); break;
                case SelectItem.OPLOG: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OpLogFile"); break;
                case SelectItem.DRIVERPARAM: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DriverParameter"); break;
                case SelectItem.DATALOG: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DataLogFile"); break;
                case SelectItem.OBMETEC: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SB"); break;
                case SelectItem.AUTHODATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AuthoData"); break;
                case SelectItem.SPLCADATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SerialPLCAxisParam"); break;
                case SelectItem.ECAMDATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ECamData"); break;
                case SelectItem.SRI_PARAMETER: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SriParameter"); break;
                case SelectItem.ROTDATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::RotParam"); break;
                default: szRes = ""; break;
            }
            return szRes;
        }

        private static string GetItemHintRestoreResmap(int nIndex)
        {
            string szRes = "";
            // Restore hints cover only items that InitialRestoreStatus can enable. History alarm,
            // operation log and data log get an empty hint.
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AllSelect"); break;
                case SelectItem.PLC: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::PLC"); break;
                case SelectItem.PARAMETER: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Parameter"); break;
                case SelectItem.PARAMETEREXT: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ParameterExt"); break;
                case SelectItem.MACRO: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Macro"); break;
                case SelectItem.REGISTRY: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Registry"); break;
                case SelectItem.OCRES: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::OCRes"); break;
                case SelectItem.DRIVERPARAM: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::DriverParameter"); break;
                case SelectItem.OBMETEC: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SB"); break;
                case SelectItem.AUTHODATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AuthoData"); break;
                case SelectItem.SPLCADATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SerialPLCAxisParam"); break;
                case SelectItem.ECAMDATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ECamData"); break;
                case SelectItem.SRI_PARAMETER: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SriParameter"); break;
                case SelectItem.ROTDATA: szRes = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::RotParam"); break;
                default: szRes = ""; break;
            }
            return szRes;
        }

		private static UInt64 GetItemnNeedSize(int nIndex)
		{
			// Gives the current on-disk bytes an item would add to a backup. Optional files are
			// counted only if they exist, and items with no case contribute 0.
			UInt64 nFileSize = 0;
			switch((SelectItem) nIndex)
			{
				case SelectItem.OBMETEC:
                    nFileSize = Disk.Dir.GetSize(Paths.Res.Maker.Root);
                    nFileSize += Disk.Dir.GetSize(Paths.Res.RootDir);
					nFileSize += Disk.Dir.GetSize(Paths.Dir.Sys);
					break;
				
				case SelectItem.PLC:
					nFileSize = Disk.File.GetSize(Paths.Dir.Ladder + "\\cnc.lad");
					break;

				case SelectItem.PARAMETER:
					nFileSize = Disk.File.GetSize(Paths.Dir.Param + "\\param.dat");
					break;

				case SelectItem.PARAMETEREXT:
					if (System.IO.File.Exists(Paths.Dir.SysRes + @"\paramext.pxt"))
					nFileSize = Disk.File.GetSize(Paths.Dir.SysRes + @"\paramext.pxt");
					break;

				case SelectItem.MACRO:
					nFileSize = Disk.Dir.GetSize(Paths.Dir.Macro);
					break;

				case SelectItem.REGISTRY:
					nFileSize = Disk.File.GetSize(Paths.Dir.User + "\\Registry.dat");
					nFileSize += Disk.Dir.GetSize(Paths.Dir.User + "\\ScanTable.dat");
					break;

				case SelectItem.OCRES:
					nFileSize = Disk.Dir.GetSize(Paths.Res.Maker.Root);
					break;

				case SelectItem.OPLOG:
					if (System.IO.File.Exists(Paths.Dir.User + "\\OPLog.0"))
						nFileSize = Disk.File.GetSize(Paths.Dir.User + "\\OPLog.0");
					break;

				case SelectItem.DRIVERPARAM:
					if (System.IO.File.Exists(Paths.Dir.User + "\\TunningParam.dat"))
						nFileSize = Disk.File.GetSize(Paths.Dir.User + "\\TunningParam.dat");
					if (System.IO.File.Exists(Paths.Dir.User + "\\AxesLayout.xml"))
						nFileSize += Disk.File.GetSize(Paths.Dir.User + "\\AxesLayout.xml");
                    // Spindle XML Layout
                    for(int iIndex=0; iIndex < 6; iIndex++){
                        // Counts spindle layout files S1 to S6. Missing ones are skipped.
                        if(System.IO.File.Exists(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", iIndex+1))){
                            nFileSize += Disk.File.GetSize(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", iIndex+1));
                        }
                    }
					break;

				case SelectItem.DATALOG:
					if (System.IO.File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
						nFileSize = Disk.File.GetSize(Paths.Dir.User + "\\DataLog0.dat");
					if (System.IO.File.Exists(Paths.Dir.User + "\\DataLog1.dat"))
						nFileSize += Disk.File.GetSize(Paths.Dir.User + "\\DataLog1.dat");
					break;

				// 查驅動器站號  存取檔儲存頁號動態檔路徑
				// 備份與回復每一站各自的Serial PLC資料
				case SelectItem.SPLCADATA:
					// Adds one parameter file per serial PLC axis, from 1 to NumOfAxis, skipping
					// any that are absent.
					for (int i = 1;
						i <= SerialPLCAxis.NumOfAxis;
						i++)
					{
						string szSerialPLCParam
							= Paths.Dir.Param + "\\SerialPLC\\Param\\"
							+ "SerialPLCParam" + i.ToString() + ".dat";
						if (System.IO.File.Exists(szSerialPLCParam))
							nFileSize += Disk.File.GetSize(szSerialPLCParam);
					}
					break;

				case SelectItem.ECAMDATA:
					if (System.IO.File.Exists(Paths.Dir.Param + "\\ECam.xml"))
						nFileSize = Disk.File.GetSize(Paths.Dir.Param + "\\ECam.xml");
					break;

				case SelectItem.ROTDATA:
					if (System.IO.File.Exists(Paths.Dir.Param + "\\RotParam.dat"))
						nFileSize = Disk.File.GetSize(Paths.Dir.Param + "\\RotParam.dat");
					break;

                // History alarms contribute no size to the estimate.
                case SelectItem.HISTORYALARM:
                    break;

				default:
					nFileSize = 0;
					break;
			}
			return nFileSize;
		}

		private static int GetItemIndex(string szItem)
		{
			// Maps a name from a zip comment or folder list to an item index, ignoring case. Both
			// the display form and the folder form are accepted, and "PLUGIN" maps to the OCRes
			// index 7.
			switch(szItem.ToUpper())
			{
				case "PLC LADDER":			case "LADDER":				return 2;
				case "PARAMETER":													return 3;
				case "PARAMETEREXT":												return 4;
				case "MACRO": case "ALARMMACRO":							return 5;
				case "REGISTRY DATA": case "REGISTRY":					return 6;
                case "OCRES": case "PLUGIN":                            return 7;
				case "HISTORY ALARM": case "HISTORYALARM":			return 8;
				case "OPLOG FILE": case "OPLOG":								return 9;
				case "DRIVERPARAMETER":												return 10;
				case "DATALOG":																return 11;
				case "OBMETEC":													return 0;
				case "AUTHODATA":														return 12;
				case "SPLCADATA":														return 13;
				case "ECAMDATA":														return 14;
				case "SRIPARAMETER":													return 15;
				case "ROTDATA":															return 16;
				// Any unknown name maps to index 0, the same index as OBMETEC.
				default:																		return 0;
			}
		}
		#endregion
    }
}
