/*
 * Binds function key action names to handlers and implements them: the program menu, cycle insert
 * and edit, find and replace, line and block editing, Ctrl-key editing, teach mode, split or full
 * view, main program assignment and saving. Several handlers open a popup with SwitchScreen and
 * make it ActivePanel, and the matching exit handlers hide it again and put the focus back on a
 * pane. Edit actions first pass ProgEditable, and the block actions share the selection state that
 * the 100 ms timer also extends. Saving writes one pane, or both panes of a multi-group file, to
 * the same program file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public partial class Scr_TxtEditor : ScreenBase_Ex
    {
        /// <summary>
        /// Called from the constructor; several names share a handler, such as ShowMenuEdit,
        /// ShowBlockMenu and ShowCopyPasteMenu, and the teach put actions call m_TeachUtil
        /// directly.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuProgram", new ScreenBase.DoActionHandler(DoShowMenuProgram));
            AddAction("BackMenuProgram", new ScreenBase.DoActionHandler(DoShowMenuProgram));
            AddAction("DoInsertCycle", new ScreenBase.DoActionHandler(DoInsertCycle));
            AddAction("DoDeleteLine", new ScreenBase.DoActionHandler(DoDeleteLine));
            AddAction("DoEditCycle", new ScreenBase.DoActionHandler(DoEditCycle));
            AddAction("ShowMenuEdit", new ScreenBase.DoActionHandler(ShowBlockMenu));
            AddAction("ExitBlockEdit", new ScreenBase.DoActionHandler(ExitBlockEdit));
            AddAction("ShowMenuFind", new ScreenBase.DoActionHandler(ShowMenuFind));
            AddAction("ExitProgramFind", new ScreenBase.DoActionHandler(DoCancelFind));
            AddAction("DoFindNext", new ScreenBase.DoActionHandler(DoFindNext));
            AddAction("DoCancelFind", new ScreenBase.DoActionHandler(DoCancelFind));

            AddAction("ShowMenuReplace", new ScreenBase.DoActionHandler(ShowMenuReplace));
            AddAction("DoReplaceFindNext", new ScreenBase.DoActionHandler(DoReplaceFindNext));
            AddAction("DoReplace", new ScreenBase.DoActionHandler(DoReplace));
            AddAction("DoReplaceAll", new ScreenBase.DoActionHandler(DoReplaceAll));
            AddAction("DoCancelReplace", new ScreenBase.DoActionHandler(DoCancelReplace));

            AddAction("DoGotoLine", new ScreenBase.DoActionHandler(DoGotoLine));
            AddAction("DoCopy", new ScreenBase.DoActionHandler(DoCopy));
            AddAction("DoInsertLine", new ScreenBase.DoActionHandler(DoInsertLine));

            AddAction("ShowBlockMenu", new ScreenBase.DoActionHandler(ShowBlockMenu));
            AddAction("DoBlockStart", new ScreenBase.DoActionHandler(DoBlockStart));
            AddAction("DoBlockEnd", new ScreenBase.DoActionHandler(DoBlockEnd));
            AddAction("DoBlockCut", new ScreenBase.DoActionHandler(DoBlockCut));
            AddAction("DoBlockCopy", new ScreenBase.DoActionHandler(DoBlockCopy));
            AddAction("DoBlockPaste", new ScreenBase.DoActionHandler(DoBlockPaste));
            AddAction("ShowCopyPasteMenu", new ScreenBase.DoActionHandler(ShowBlockMenu));
            AddAction("DoKCut", new ScreenBase.DoActionHandler(DoKCut));
            AddAction("DoKCopy", new ScreenBase.DoActionHandler(DoKCopy));
            AddAction("DoKPaste", new ScreenBase.DoActionHandler(DoKPaste));
            AddAction("DoKUndo", new ScreenBase.DoActionHandler(DoKUndo));
            AddAction("DoKSelAll", new ScreenBase.DoActionHandler(DoKSelAll));

            AddAction("ShowMenuTeach", new ScreenBase.DoActionHandler(ShowMenuTeach));
            AddAction("ExitProgramTeach", new ScreenBase.DoActionHandler(ExitProgramTeach));
            AddAction("DoRapidTeach", new ScreenBase.DoActionHandler(m_TeachUtil.PutRapid));
            AddAction("DoLineCutTeach", new ScreenBase.DoActionHandler(m_TeachUtil.PutLine));
            AddAction("DoArcCutTeach", new ScreenBase.DoActionHandler(m_TeachUtil.PutArc));
            AddAction("DoArcCancel", new ScreenBase.DoActionHandler(DoArcCancel));
            AddAction("DoCoordSwitch", new ScreenBase.DoActionHandler(OCB_TeachCoord_CoordBoxPageDown));
            AddAction("DoPointTeach", new ScreenBase.DoActionHandler(m_TeachUtil.PutPoint));
            AddAction("DoTeachDeleteLine", new ScreenBase.DoActionHandler(DoDeleteLine));

            AddAction("ChangeMenuProgram", new ScreenBase.DoActionHandler(ChangeMenuProgram));
            AddAction("ChangeProgramScreen", new ScreenBase.DoActionHandler(ChangeProgramScreen));
            AddAction("ScrCanCycleDoInputOk", new ScreenBase.DoActionHandler(DoInputOk));
            AddAction("ExitCycleInput", new ScreenBase.DoActionHandler(ExitCycleInput));
            AddAction("ExitFenuSpace", new ScreenBase.DoActionHandler(ExitFenuSpace));
            AddAction("ExitCycleEdit", new ScreenBase.DoActionHandler(ExitCycleEdit));

            AddAction("AssignEditFileToMainProg", new ScreenBase.DoActionHandler(AssignEditFileToMainProg));
            AddAction("AssignMainProgToEditFile", new ScreenBase.DoActionHandler(AssignMainProgToEditFile));
            AddAction("BackMenuProgramNext", new ScreenBase.DoActionHandler(BackMenuProgramNext));

            AddAction("DoSaveFile", new ScreenBase.DoActionHandler(DoSaveFile));
        }

        /// <summary>
        /// After the program view is restored, the function keys are reset to the program set for
        /// single or multi files.
        /// </summary>
        private void DoShowMenuProgram(object sender, EventArgs e)
        {
            ShowMenuProgram(sender, e);
            if (!m_isValidMultiFile)
            {
                CustomApi.ChangeFenuDependOnType("Program", 0);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }
        }

        /// <summary>
        /// Same as DoShowMenuProgram, but the function keys go to the "Next" page of the program
        /// set.
        /// </summary>
        private void BackMenuProgramNext(object sender, EventArgs e)
        {
            ShowMenuProgram(sender, e);

            if (!m_isValidMultiFile)
            {
                CustomApi.ChangeFenuDependOnType("ProgramNext", 0);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MultiProgramNext", 0);
            }
        }

        private void ShowMenuProgram(object sender, EventArgs e)
        {
            // Closes any open popup and lays out the panes again for the current file.
            RaiseSwitchScreen();
            try
            {
                setActivePanelHide();
                if (File.Exists(Paths.CncDir.NC + "\\" + Cnc.EditProgramName))
                {
                    // The first pane goes into edit mode but stays read-only until a key press
                    // passes the checks in On_KeyDown.
                    m_octProgEditor.OpMode = OCText.EOpMode.OP_EDITMODE;
                    m_octProgEditor.isEditable = false;
                    m_octProgEditor2.OpMode = OCText.EOpMode.OP_BROWSEMODE;

                    // In split view with R21 at 2, the second pane is also locked.
                    if (m_bSeperated && Cnc.PLC.RRegister[21] == 2)
                    {
                        m_octProgEditor2.isEditable = false;
                    }
                }
                RelayoutText();

                // The saved load error is shown only while the flag is set and the check on the
                // running program returns 0.
                if (m_bFileLoadErr && (int)NcFile.CheckNCFileValid(Cnc.State.CurrentExeProgram(1)) == 0)
                {
                    ShowMessageBox.Show(m_szLoadErr, ResMap.Lookup("MMI::Program::Title"));
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }
            // Runs even after an exception, so the user is always returned to a pane.
            FocusToOCText();
        }

        private void DoInsertCycle(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            // The function keys go to the empty set, and in insert mode the cycle menu opens at
            // its "CanCycleMain" root; the root is set only if the menu is already loaded.
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");
            m_nInsertMode = (int)CycleInputType.Insert;

            if (m_scrMenu.isLoaded)
            {
                m_scrMenu.SetRootFenu("CanCycleMain");
            }

            SwitchScreen(m_scrMenu, false);
        }

        private void DoDeleteLine(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            // Asks Yes/No first, and the line is deleted only on Yes; the focus goes back to the
            // pane either way.
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelLine"), ResMap.Lookup("MMI::Program::Title"), m_buttons) == DialogResult.Yes)
            {
                DeleteLine();
            }
            FocusToOCText();
        }

        private void DoEditCycle(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            // Modify mode makes the cycle result replace the line it was read from.
            m_nInsertMode = (int)CycleInputType.Modify;
            EditCycle();
        }

        private void ShowBlockMenu(object sender, EventArgs e)
        {
            // Only marks the block submenu as open; the buttons themselves come from the function
            // key definition.
            m_nInEditSubMenu = 1;
            FocusToOCText();
        }

        private void ExitBlockEdit(object sender, EventArgs e)
        {
            // Uses the silent check, so leaving block edit on a running program just returns
            // without a message.
            if (!ProgEditable(false))
                return;
            if (m_octCurrentFocus == null)
                return;
            m_nInEditSubMenu = 0;
            m_nInBlockEdit = 0;

            // With an empty clip every block button is disabled and paste mode reset; otherwise
            // Paste stays enabled so the clip can be used later.
            if (m_szClipText.Length == 0)
            {
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
                m_nPasteMode = 0;
            }
            else
            {
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
            }

            try
            {
                // Saving goes through the registered components' save actions; a multi-group file
                // saves both panes and updates the $2 start line of the automatic program.
                if (Cnc.EditProgramName.Length != 0 && File.Exists(Paths.CncDir.NC + "\\" + Cnc.EditProgramName))
                {
                    if (m_isValidMultiFile)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_" + m_szOCT1_NAME));
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_" + m_szOCT2_NAME));
                        Machine.AxesGroup.AutoProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(
                            Paths.CncDir.NC + "\\" + Cnc.EditProgramName, "$2");
                    }
                    else
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_" + m_szOCT1_NAME));
                    }
                    m_LastWriteTime = File.GetLastWriteTime(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
                m_octCurrentFocus.Focus();
            }
            // Clears any remaining block selection after the save attempt.
            m_octCurrentFocus.SelectionLength = 0;
        }


        private void ShowMenuFind(object sender, EventArgs e)
        {
            // The box is placed before it is shown, depending on the layout and on which pane has
            // focus.
            SetReplaceBoxPosition();
            m_ReplaceBox.ShowFindBox();
            ActivePanel = m_ReplaceBox;

            if (m_octCurrentFocus == null)
            {
                return;
            }
        }

        private void DoCancelFind(object sender, EventArgs e)
        {
            m_ReplaceBox.Visible = false;
            m_ReplaceBox.SendToBack();
            ActivePanel = null;
            SIPKeyBoard.Hide();
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Moves the caret past the selected match and clears the selection, so the caret stays
            // where the search ended.
            m_octCurrentFocus.SelectionStart += m_octCurrentFocus.SelectionLength;
            m_octCurrentFocus.SelectionLength = 0;
            m_octCurrentFocus.Focus();
        }

        private void DoFindNext(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Reads the search text from the box, trimmed, each time; if the current selection is
            // a match, the caret first moves past it, so a match selected at 100 for "G01"
            // continues from 103.
            m_szFind = m_ReplaceBox.FindInput.Trim();
            m_octCurrentFocus.Focus();
            if (m_octCurrentFocus.SelectionText.Length != 0)
            {
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart + m_szFind.Length;
            }
            if (m_szFind.Length != 0)
            {
                // When nothing more is found, Yes restarts from the top through a recursive call;
                // No moves the caret to the end and returns without reselecting the box.
                if (TextSearch(m_szFind) == -1)
                {
                    if (ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::Research"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"),
                        Frm_MMIMessageBox.InputButton.YesNo)
                            == DialogResult.Yes)
                    {
                        m_octCurrentFocus.SelectionStart = 0;
                        m_octCurrentFocus.SelectionLength = 0;
                        DoFindNext(this, e);
                    }
                    else
                    {
                        RaiseChangeFenu(this, new HintEventArgs(".."));
                        m_octCurrentFocus.SelectionStart = int.MaxValue;
                        m_octCurrentFocus.SelectionLength = 0;
                        return;
                    }
                }
            }
            else
            {
                // An empty search text is reported as not found.
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Program::SearchNotFound"),
                    ResMap.Lookup("MMI::Program::Title"));
            }
            // Puts the input focus back in the find field of the box.
            m_ReplaceBox.SetFindBoxSelected();
            return;
        }

        private void ShowMenuReplace(object sender, EventArgs e)
        {
            SetReplaceBoxPosition();
            m_ReplaceBox.ShowReplaceBox();
            ActivePanel = m_ReplaceBox;

            if (m_octCurrentFocus == null)
            {
                return;
            }
        }

        private void DoReplaceFindNext(object sender, EventArgs e)
        {
            // Same search as DoFindNext, using the text in the shared box.
            DoFindNext(sender, e);
        }

        private void DoReplace(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            // Replaces the current selection, if any, then searches for the next match.
            m_szReplace = m_ReplaceBox.ReplaceInput.Trim();

            TextReplace(m_szReplace);
            DoFindNext(sender, e);
        }

        private void DoReplaceAll(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            if (m_octCurrentFocus == null)
            {
                return;
            }

            m_szFind = m_ReplaceBox.FindInput.Trim();
            m_szReplace = m_ReplaceBox.ReplaceInput.Trim();
            m_octCurrentFocus.Focus();
            // Starts at the top; each loop finds and selects a match, replaces it, and moves past
            // it by the length of the search text when text is still selected.
            m_octCurrentFocus.SelectionStart = 0;
            if (m_szFind.Length != 0)
            {
                bool bFound = false;
                while (TextSearch(m_szFind) != -1)
                {
                    bFound = true;
                    TextReplace(m_szReplace);
                    if (m_octCurrentFocus.SelectionText.Length != 0)
                    {
                        m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart + m_szFind.Length;
                    }
                }

                // One message reports whether at least one replacement happened.
                if (bFound)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::ReplaceOk"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::SearchNotFound"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
            }
            else
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Program::SearchNotFound"),
                    ResMap.Lookup("MMI::Program::SearchTitle1"));
            }
            m_ReplaceBox.SetFindBoxSelected();
        }

        private void DoCancelReplace(object sender, EventArgs e)
        {
            // Closes the box the same way as the find cancel; the extra keyboard hide repeats one
            // done there.
            DoCancelFind(sender, e);
            SIPKeyBoard.Hide();
        }

        private void DoGotoLine(object sender, EventArgs e)
        {
            int nLineNo = 0;

            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Asks for a line number; an invalid entry shows a message and asks again through a
            // recursive call until the user enters a valid number or cancels.
            if (InputBox.Show(ResMap.Lookup("MMI::Program::SearchLine"), ResMap.Lookup("MMI::Program::Title"), "") == DialogResult.OK)
            {
                if (Utility.isPositiveInt(InputBox.InputValue))
                {
                    nLineNo = Utility.IntParse(InputBox.InputValue);
                    // The entry is 1-based, so "25" moves to LineNo 24.
                    GotoLine(nLineNo);
                }
                else
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::LineIncorrect"),
                        ResMap.Lookup("MMI::Program::Title"));
                    DoGotoLine(this, e);
                    return;
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoCopy(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Inserts a copy of the cursor line directly below it.
            InsertLine("\r" + m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo]);
        }

        private void DoInsertLine(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            // Inserts an empty line below the cursor line.
            InsertLine("\r");
        }

        private void DoBlockStart(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Marks the cursor line as the start; the 100 ms tick then grows the selection as the
            // cursor moves, until DoBlockEnd fixes it.
            m_nInBlockEdit = 1;
            m_nBlockStartPos = m_octCurrentFocus.LineNo;
            RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "true"));
            m_octCurrentFocus.Focus();
        }

        private void DoBlockEnd(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            if (m_nInBlockEdit == 1)
            {
                // Fixes the block from start to cursor line; start 3 and end 7 give SelectionStart
                // 768 and SelectionLength 1024, and only Cut, Copy and Delete stay enabled.
                m_nBlockEndPos = m_octCurrentFocus.LineNo;
                m_octCurrentFocus.SelectionStart = m_nBlockStartPos * 256;
                m_octCurrentFocus.SelectionLength = (m_nBlockEndPos - m_nBlockStartPos) * 256;
                m_nInBlockEdit = 2;

                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "true"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "true"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "true"));
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockCut(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // A selection of more than 32767 positions is refused with a message; otherwise the
            // text moves to the clip and is pasted once.
            if (m_octCurrentFocus.SelectionLength > 0)
            {
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::BlockCutSizeError"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    m_szClipText = m_octCurrentFocus.SelectionText;
                    m_octCurrentFocus.SelectionText = "";
                    m_nInBlockEdit = 0;
                    m_nPasteMode = 1;

                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockCopy(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Copies up to 32767 positions into the clip, and the clip can then be pasted any
            // number of times.
            if (m_octCurrentFocus.SelectionLength > 0)
            {
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::BlockCopySizeError"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    m_szClipText = m_octCurrentFocus.SelectionText;
                    m_nPasteMode = 2;

                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockPaste(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Pastes only when a cut or copy filled the clip, replacing the current selection;
            // after a cut paste the clip is emptied and Paste disabled.
            if (m_nPasteMode > 0)
            {
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Program::BlockPasteSizeError"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    m_octCurrentFocus.SelectionText = m_szClipText;
                    if (m_nPasteMode == 1)
                    {
                        m_szClipText = "";
                        RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                    }
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoKCut(object sender, EventArgs e)
        {
            // Each Ctrl-key action sends its key combination through SendEditorHotKey.
            SendEditorHotKey(Keys.X);
        }

        private void DoKCopy(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.C);
        }

        private void DoKPaste(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.V);
        }

        private void DoKUndo(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.Z);
        }

        private void DoKSelAll(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.A);
        }

        private void SendEditorHotKey(Keys key)
        {
            // Presses Control (virtual key 17), presses and releases the key, then releases
            // Control; flag 1 marks a key down and flag 3 a key up in these calls.
            WinApi.keybd_event(17, 69, 1, 0);
            WinApi.keybd_event((int)key, 69, 1, 0);
            WinApi.keybd_event((int)key, 69, 3, 0);
            WinApi.keybd_event(17, 69, 3, 0);
            // Focus is set back to a pane after the keys are sent.
            FocusToOCText();
        }

        private void ShowMenuTeach(object sender, EventArgs e)
        {
            // Arc Cancel is enabled only during arc input, and Coord Switch only with more than 5
            // supported axes.
            ShowTeachInfoPanel();

            CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_TeachUtil.ArcInputMode ? true : false;
            if (Machine.Axis.SupportAxesID.Count > 5)
            {
                CustomApi.Fbr_FunctionKey.Button["TeachCoordSwitch"].Enabled = true;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["TeachCoordSwitch"].Enabled = false;
            }
        }

        private void ExitProgramTeach(object sender, EventArgs e)
        {
            // Only hides the panel; coordinate updates stop when the screen is hidden.
            m_obeTeachCoord.Visible = false;
            m_obeTeachCoord.SendToBack();
        }

        private void DoArcCancel(object sender, EventArgs e)
        {
            m_TeachUtil.CancelArcMiddle();
        }

        private void OCB_TeachCoord_CoordBoxPageDown(object sender, EventArgs e)
        {
            if (m_obeTeachCoord != null)
            {
                m_obeTeachCoord.CoordBoxPageDown();
            }
        }

        private void ChangeMenuProgram(object sender, EventArgs e)
        {
            // Moves edit focus to the other pane, which happens only when both are visible.
            SwitchOCTextFocus();
        }

        private void ChangeProgramScreen(object sender, EventArgs e)
        {
            // The view can only be switched when both panes were found registered rather than
            // created here.
            if (m_bNeverShown_OCT1 || m_bNeverShown_OCT2)
            {
                return;
            }
            // Leaving split view shows the pane that has focus at full size; if neither has focus,
            // the layout is left as it is.
            if (m_bSeperated)
            {
                RaiseBrowserAction(this, new ActionEventArgs(
                    "FENUBTNATTR_ScreenController.Caption=" + ResMap.Lookup("STR::Fenu::MultiProgram::FullScreen")));
                m_ScreenCondition = EScreenCondition.FullScreen;

                if (m_octProgEditor2.Focused)
                {
                    SetSingleOCTextFull(2);
                }
                else if (m_octProgEditor.Focused)
                {
                    SetSingleOCTextFull(1);
                }
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs(
                    "FENUBTNATTR_ScreenController.Caption=" + ResMap.Lookup("STR::Fenu::MultiProgram::MultiScreen")));
                m_ScreenCondition = EScreenCondition.SeperateScreen;
                SetSplitOCText();
            }

            // The flag is flipped after the layout change; the button caption is then set both
            // through the browser action and directly on the function bar.
            m_bSeperated = !m_bSeperated;
            FocusToOCText();

            if (m_bSeperated)
            {
                CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
            }
        }

        private void DoInputOk(object sender, EventArgs e)
        {
            // The function keys go back to the program set, and the open form handles the
            // confirmation itself before being hidden.
            if (!m_isValidMultiFile)
            {
                CustomApi.ChangeFenuDependOnType("Program", 0);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }

            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(this, new ActionEventArgs("ScrCanCycleDoInputOk"));
            }

            setActivePanelHide();
        }

        private void DoSaveFile(object sender, EventArgs e)
        {
            // Saves only when at least one pane has unsaved changes, and never asks the user.
            if (!m_octProgEditor.Modified && !m_octProgEditor2.Modified)
                return;
            OCTextSaveFile();
        }

        private void EnabledFunctionButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("", "InsertCycle", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "DeleteLine", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "EditCycle", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuEdit", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuTeach", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuSimulation", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ProgramFileManager", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "SelectProgram", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ScreenController", "true"));
        }

        private void DisableFunctionButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("", "InsertCycle", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "DeleteLine", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "EditCycle", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuEdit", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuTeach", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuSimulation", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ProgramFileManager", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "SelectProgram", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ScreenController", "false"));

            // When editing is locked while a popup or the block submenu is open, the screen goes
            // back to the program menu and program function keys.
            if (ActivePanel != null || m_nInEditSubMenu == 1)
            {
                ProcessAction(this, new ActionEventArgs("BackMenuProgram"));
                if (!m_isValidMultiFile)
                {
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                }
                else
                {
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                }
            }
        }

        #region Cycle

        private void ExitCycleInput(object sender, EventArgs e)
        {
            // Leaving the cycle form goes back to the cycle menu, hiding the form.
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");

            SwitchScreen(m_scrMenu, true);
        }

        private void ExitCycleEdit(object sender, EventArgs e)
        {
            // Brings the panes back above the popups, closes the popup and returns focus.
            m_octProgEditor.BringToFront();
            if (m_bSeperated)
            {
                m_octProgEditor2.BringToFront();
            }
            setActivePanelHide();

            FocusToOCText();
            return;
        }

        private void ExitFenuSpace(object sender, EventArgs e)
        {
            // At the menu's first level, exit closes the menu and returns to the panes; deeper
            // levels only relink the empty function key set. The program keys are restored only
            // when Machine.isNewMMI is false.
            if (m_scrMenu.FenuStep == 0)
            {
                if (!Machine.isNewMMI)
                {
                    if (!m_isValidMultiFile)
                    {
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    }
                    else
                    {
                        CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                    }
                }
                m_octProgEditor.BringToFront();
                if (m_bSeperated)
                {
                    m_octProgEditor2.BringToFront();
                }
                setActivePanelHide();
                FocusToOCText();
                return;
            }
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");
        }



        #endregion

        #region Show Program

        private void AssignEditFileToMainProg(object sender, EventArgs e)
        {
            // Checks the file fit again only when it was saved just now; otherwise the earlier
            // result is used.
            if (SaveFileResult())
            {
                m_isValidFile = NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
            }

            if (!m_isValidFile)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return;
            }

            // Selects the edited file as the main program; DNC data is reset for any file other
            // than "NETDNC", and the screen then switches to the run menu.
            MMIApi.SelectMainProgram(Cnc.EditProgramName);
            if (Cnc.EditProgramName != "NETDNC")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }
            RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
        }

        private void AssignMainProgToEditFile(object sender, EventArgs e)
        {
            try
            {
                // When the running program is "NETDNC", the edited file is not changed.
                if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                {
                    return;
                }
                Cnc.EditProgramName = Cnc.State.CurrentExeProgram(1);
            }
            catch (Exception exception)
            {
                // The error text is kept and shown by ShowMenuProgram instead of here.
                m_bFileLoadErr = true;
                m_szLoadErr = exception.Message;
            }
        }

        private void SwitchOCTextFocus()
        {
            // Switching needs both panes visible; the newly focused pane goes into edit mode and
            // the other into browse mode.
            if (!m_octProgEditor.Visible || !m_octProgEditor2.Visible)
                return;

            if (m_octCurrentFocus == m_octProgEditor)
            {
                m_octProgEditor2.Focus();
                m_octCurrentFocus = m_octProgEditor2;

                m_octProgEditor.OpMode = OCText.EOpMode.OP_BROWSEMODE;
                m_octProgEditor2.OpMode = OCText.EOpMode.OP_EDITMODE;
            }
            else if (m_octCurrentFocus == m_octProgEditor2)
            {
                m_octProgEditor.Focus();
                m_octCurrentFocus = m_octProgEditor;

                m_octProgEditor.OpMode = OCText.EOpMode.OP_EDITMODE;
                m_octProgEditor2.OpMode = OCText.EOpMode.OP_BROWSEMODE;
            }
        }

        private void FocusToOCText()
        {
            // Neither pane has been shown, so there is nothing to focus.
            if (m_bNeverShown_OCT1 && m_bNeverShown_OCT2)
            {
                m_octCurrentFocus = null;
                return;
            }
            else if (m_octProgEditor2.Visible && !m_octProgEditor.Visible)
            {
                m_octCurrentFocus = m_octProgEditor2;
            }
            else if (m_octProgEditor.Visible && !m_octProgEditor2.Visible)
            {
                m_octCurrentFocus = m_octProgEditor;
            }

            if (m_octCurrentFocus == null)
            {
                m_octCurrentFocus = m_octProgEditor;
            }

            // Only the focused pane is in edit mode; the other is in browse mode.
            if (m_octCurrentFocus == m_octProgEditor)
            {
                m_octProgEditor.OpMode = OCText.EOpMode.OP_EDITMODE;
                m_octProgEditor2.OpMode = OCText.EOpMode.OP_BROWSEMODE;
            }
            else
            {
                m_octProgEditor.OpMode = OCText.EOpMode.OP_BROWSEMODE;
                m_octProgEditor2.OpMode = OCText.EOpMode.OP_EDITMODE;
            }

            m_octCurrentFocus.Focus();
        }

        #endregion

        #region Other

        private void SetReplaceBoxPosition()
        {
            // In full view, and for the first pane, the box sits 25 pixels inside the right edge
            // of the background panel; for the second pane it sits 25 pixels left of that pane.
            if (m_ScreenCondition == EScreenCondition.FullScreen)
            {
                m_ReplaceBox.Location = ReLayout.Point(
                    m_PanBackRect.Left + (m_PanBackRect.Width - m_ReplaceBox.Width) - 25, m_PanBackRect.Top + 10);
                return;
            }
            if (m_octProgEditor2.Focused)
            {
                m_ReplaceBox.Location = ReLayout.Point(
                    m_octProgEditor2.Left - m_ReplaceBox.Width - 25, m_PanBackRect.Top + 10);
                return;
            }
            if (m_octProgEditor.Focused)
            {
                m_ReplaceBox.Location = ReLayout.Point(
                    m_PanBackRect.Left + (m_PanBackRect.Width - m_ReplaceBox.Width) - 25, m_PanBackRect.Top + 10);
            }
        }

        private void setActivePanelHide()
        {
            // Hides the open popup and clears ActivePanel, so keys and focus go back to the panes.
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
        }

        private void SwitchScreen(ScreenBase TargetScreen, bool bCurrentScreenHide)
        {
            // Does nothing if the target is already active; otherwise it hides either the current
            // popup or, when there is none, this screen, depending on the flag, and then shows and
            // activates the target.
            if (ActivePanel == TargetScreen)
            {
                return;
            }
            if (bCurrentScreenHide)
            {
                if (ActivePanel != null)
                {
                    setScreenHide(ActivePanel);
                }
                else
                {
                    DoHide(this);
                }
            }
            setScreenFront(TargetScreen);
            DoShow(TargetScreen);
            ActivePanel = TargetScreen;
        }

        private bool ProgEditable()
        {
            // The default form shows a message when editing is refused.
            return ProgEditable(true);
        }

        private bool ProgEditable(bool isPopupWarningRequired)
        {
            // While the machine is busy, the running program is refused, and another program
            // still needs the EditProgram permission. When idle, the EditProgram permission
            // decides, without a message.
            if (Machine.Status.isBusy)
            {
                if (Cnc.EditProgramName == Cnc.State.CurrentExeProgram(1))
                {
                    if (isPopupWarningRequired)
                    {
                        ShowMessageBox.Show(
                            ResMap.Lookup("MMI::Program::EditProhibit"),
                            ResMap.Lookup("MMI::Program::Title"));
                    }
                    FocusToOCText();
                    return false;
                }
                return AuthoManager.CheckActionValid("EditProgram");
            }
            if (!AuthoManager.CheckActionValid("EditProgram"))
            {
                return false;
            }
            return true;
        }

        private bool SaveFileResult()
        {
            // Returns true only when a save was done; with nothing modified it returns false and
            // nothing is reloaded.
            if (!m_octProgEditor.Modified && !m_octProgEditor2.Modified)
            {
                return false;
            }
            if (!MMIConfig.ScrTxtEditor_AutoSave)
            {
                string szMessage = ResMap.Lookup("MMI::Program::SaveFileInquiry");
                string szTitle = ResMap.Lookup("MMI::Program::Title");
                DialogResult result = ShowMessageBox.Show(szMessage, szTitle, Frm_MMIMessageBox.InputButton.YesNo, true);
                // Any answer other than Yes throws away the edits: the first pane reloads its file
                // and, for multi-group files, the second pane reloads the part from "$2" to "EOF".
                if (result != DialogResult.Yes)
                {
                    m_octProgEditor.ReloadFile();
                    if (m_isValidMultiFile)
                    {
                        m_octProgEditor2.LoadFile(Paths.CncDir.NC + "\\" + Cnc.EditProgramName, "$2", "EOF");
                    }
                    return false;
                }
            }
            OCTextSaveFile();
            return true;
        }

        private void OCTextSaveFile()
        {
            try
            {
                string szFilePath = Paths.CncDir.NC + "\\" + Cnc.EditProgramName;
                if (File.Exists(szFilePath))
                {
                    // Both panes write into the same file, first then second; the stored $2 start
                    // line is updated when the file is the main or MDI program.
                    if (m_isValidMultiFile)
                    {
                        m_octProgEditor.SaveFile(szFilePath);
                        m_octProgEditor2.SaveFile(szFilePath);
                        if (Cnc.EditProgramName == Cnc.State.MainProgram(1))
                        {
                            Machine.AxesGroup.AutoProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(szFilePath, "$2");
                        }
                        if (Cnc.EditProgramName == "MDIBLOCK")
                        {
                            Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(szFilePath, "$2");
                        }
                        // Saving the system main program assigns it again so that the new content
                        // is used.
                        if (Cnc.EditProgramName == Cnc.State.SysMainProgram(1))
                        {
                            MMIApi.AssignMainProgram(Cnc.State.SysMainProgram(1));
                        }
                    }
                    else
                    {
                        m_octProgEditor.SaveFile(szFilePath);
                    }
                    // An exception during saving is shown in a message box and the write time is
                    // not updated.
                    m_LastWriteTime = File.GetLastWriteTime(szFilePath);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }
        }

        private void ChangeSeperatedStateByR21()
        {
            // Acts only when R21 changes: 0 turns split mode on, 1 and 2 turn it off and set the
            // caption, and then the panes are laid out again.
            int nR21 = Cnc.PLC.RRegister.Polling(21);
            if (nR21 == m_nPreR21)
            {
                return;
            }
            switch (nR21)
            {
                case 0:
                    m_bSeperated = true;
                    CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
                    RelayoutText();
                    break;
                case 1:
                case 2:
                    m_bSeperated = false;
                    CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
                    RelayoutText();
                    break;
            }
            // Any change, including to a value outside 0..2, refocuses a pane and is recorded so
            // it is not handled again.
            FocusToOCText();
            m_nPreR21 = nR21;
        }

        private void UpdateProgramTitle()
        {
            // Lines are shown 1-based, so LineNo 0 appears as "Line： 1"; a "*" after the title
            // means either pane has unsaved changes.
            int nLine1 = m_octProgEditor.LineNo + 1;
            int nLine2 = m_octProgEditor2.LineNo + 1;
            string szFileName1 = Disk.File.NameAndExt(m_octProgEditor.FileName);
            string szFileName2 = Disk.File.NameAndExt(m_octProgEditor2.FileName);
            string szTitle = ResMap.Lookup("MMI::Program::EditName");
            if (m_octProgEditor.Modified || m_octProgEditor2.Modified)
            {
                szTitle += "*";
            }
            // Multi-group files get a title per pane with ",$1" or ",$2"; single files only update
            // the first label.
            if (m_isValidMultiFile)
            {
                m_ocbProgram.ComponentProperty["lbl_Text1.Caption"] = szTitle + szFileName1 + ",$1      Line： "
                    + nLine1.ToString() + "      Column： " + m_octProgEditor.Col.ToString();
                m_ocbProgram.ComponentProperty["lbl_Text2.Caption"] = szTitle + szFileName2 + ",$2      Line： "
                    + nLine2.ToString() + "      Column： " + m_octProgEditor2.Col.ToString();
                return;
            }
            m_ocbProgram.ComponentProperty["lbl_Text1.Caption"] = szTitle + szFileName1 + "      Line： "
                + nLine1.ToString() + "      Column： " + m_octProgEditor.Col.ToString();
        }

        private void ShowTeachInfoPanel()
        {
            if (m_obeTeachCoord == null)
            {
                return;
            }
            m_obeTeachCoord.Visible = true;
            m_obeTeachCoord.BringToFront();
            m_obeTeachCoord.UpdateCoordData(true);
            m_obeTeachCoord.RefreshEnabled = true;

            Rectangle clientRect = GetClientRect();
            // Takes the right third of the client area, widened by 50 pixels scaled by
            // ScreenStretch; at width 800 and stretch 1 the panel starts at x 483 and is 316
            // pixels wide.
            m_obeTeachCoord.Location = new Point(
                clientRect.Width * 2 / 3 - (int)(50d * MMIConfig.ScreenStretch), clientRect.Y);
            m_obeTeachCoord.Size = new Size(
                clientRect.Width / 3 + (int)(50d * MMIConfig.ScreenStretch), clientRect.Height);
            m_obeTeachCoord.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\TeachCoord.xml"), true);

            // CNC state 72 selects the arc plane labels: 18 gives X/Z, 19 gives Y/Z, and any other
            // value gives X/Y with plane 17.
            switch (Cnc.State[72])
            {
                case 18:
                    m_obeTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    m_obeTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                    m_TeachUtil.ArcPlane = 18;
                    break;
                case 19:
                    m_obeTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                    m_obeTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                    m_TeachUtil.ArcPlane = 19;
                    break;
                default:
                    m_obeTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    m_obeTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                    m_TeachUtil.ArcPlane = 17;
                    break;
            }

            m_obeTeachCoord.Update();
            // Teach output always goes to the first pane, together with the coordinate panel.
            m_TeachUtil.SetScreenComponent(m_octProgEditor, m_obeTeachCoord);
        }

        #endregion
    }
}
