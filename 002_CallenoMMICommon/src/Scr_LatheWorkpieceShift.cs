/*
 * Edits the lathe workpiece shift for one X and one Z axis, stored in CNC system variables at
 * SV_G_SHIFT plus the 1-based axis ID. On each show, ConstructLenAxDB collects enabled, visible,
 * linear axes among the first six. On_Show then picks, from those in axes group bit 0, the X and Z
 * axis with the smallest AxisName code, and hides an input that has no axis. An edit request reads
 * the input line and asks for confirmation. "X=v", "Xv", "Z=v" or "Zv" then sets the shift from
 * the current absolute position, while a bare number adds to the focused field. On_Show registers
 * coordinate updates and enables refresh; On_Hide undoes both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using static Calleno.MMICommon.Machine;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_LatheWorkpieceShift : ScreenBase
    {
        #region Constants
        /// <summary>
        /// Only axis IDs up to this count are scanned, and it also sizes the two parallel axis
        /// arrays.
        /// </summary>
        private const int MAX_SCREEN_AXIS = 6;
        private const int MAX_CNC_AXIS = 16;
        /// <summary>
        /// Base system-variable index; the shift of axis ID n lives at SV_G_SHIFT + n.
        /// </summary>
        private const int SV_G_SHIFT = 1900;
        /// <summary>
        /// STATE_ABS_POS and STATE_PULSEK are base indexes into Cnc.State, offset by the 1-based
        /// axis ID to get the raw position and its decimal-digit count.
        /// </summary>
        private const int STATE_ABS_POS = 180;
        private const int STATE_PULSEK = 260;
        #endregion

        #region Private Member
        private OB_Extension m_obeWorkpieceShift;
        /// <summary>
        /// Selected 1-based axis IDs; 0 means no X or Z axis was found, and the edit code then
        /// refuses writes.
        /// </summary>
        private int m_nX_ID = 0;
        private int m_nZ_ID = 0;
        /// <summary>
        /// Filled in order by ConstructLenAxDB: slot j holds the axis ID and its display name.
        /// Unused slots keep ID 0 and a null name.
        /// </summary>
        private int[] m_s_AxID = new int[6];
        private string[] m_sz_s_AxName = new string[6];
        #endregion

        #region Override Function
        public Scr_LatheWorkpieceShift()
        {
            ScreenName = "Scr_LatheWorkpieceShift";
            ClientSize = ReLayout.Size(724, 410);

            InitFenuActionDic();
        }
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_obeWorkpieceShift      = new OB_Extension();

            this.AddBrowserControlIntoScreen(m_obeWorkpieceShift);

            m_obeWorkpieceShift.HStretch = ReLayout.HStretch;
            m_obeWorkpieceShift.VStretch = ReLayout.VStretch;

            m_obeWorkpieceShift.Location   = new Point(0, 0);
            m_obeWorkpieceShift.Size       = new Size(Width, Height);
            m_obeWorkpieceShift.BorderStyle              = System.Windows.Forms.BorderStyle.None;
            m_obeWorkpieceShift.OnRequestEdit += m_obeWorkpieceShift_OnRequestEdit;
            m_obeWorkpieceShift.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\WorkPieceLathe.xml"), true);
            m_obeWorkpieceShift.RefreshEnabled = false;

        }
        public override void On_Show()
        {
            int nCompareValueX = 0;
            int nCompareValueZ = 0;
            ConstructLenAxDB();
            for (int i = 0; i < MAX_SCREEN_AXIS; i++)
            {

                // ID 0 marks an unused slot, so the name is read only for filled slots. The axis
                // must also have bit 0 set in its axes-group mask.
                if ((m_s_AxID[i] > 0) && ((Machine.Param.AxesGroupOfAxis[m_s_AxID[i] - 1] & 0x1) == 0x1))
                {
                    if (m_sz_s_AxName[i][0] == 'X')
                    {
                        // The smallest AxisName code wins. For example, codes 102 ("X2") and 100
                        // ("X") select the axis coded 100.
                        if ((m_nX_ID == 0) || (nCompareValueX > Machine.Param.AxisName[m_s_AxID[i] - 1]))
                        {
                            m_nX_ID = m_s_AxID[i];
                            nCompareValueX = Machine.Param.AxisName[m_nX_ID - 1];
                        }
                    }

                    if (m_sz_s_AxName[i][0] == 'Z')
                    {
                        if ((m_nZ_ID == 0) || (nCompareValueZ > Machine.Param.AxisName[m_s_AxID[i] - 1]))
                        {
                            m_nZ_ID = m_s_AxID[i];
                            nCompareValueZ = Machine.Param.AxisName[m_s_AxID[i] - 1];
                        }
                    }
                }
            }
            // An input with no axis is hidden, so RefreshScreen's value for ID 0 is not seen.
            if (m_nX_ID == 0)
                m_obeWorkpieceShift.ComponentProperty["Input_X.Visible"] = "false";
            if (m_nZ_ID == 0)
                m_obeWorkpieceShift.ComponentProperty["Input_Z.Visible"] = "false";
            // Values are loaded before focus is set, update info is registered and refresh is
            // enabled; On_Hide reverses the last three steps.
            RefreshScreen();
            m_obeWorkpieceShift.Focus();
            m_obeWorkpieceShift.RegisterPageUpdateInfo();
            m_obeWorkpieceShift.UpdateCoordData(true);
            m_obeWorkpieceShift.RefreshEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Closes any open panel first, so it does not stay up over the next screen.
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            m_obeWorkpieceShift.UnRegisterPageUpdateInfo();
            m_obeWorkpieceShift.UpdateCoordData(false);
            m_obeWorkpieceShift.RefreshEnabled = false;
        }
        public override void SetChildFocus()
        {
            m_obeWorkpieceShift.Focus();
        }
        protected override void OnResize(EventArgs e)
        {
            Rectangle r = GetClientRect();
            if (m_obeWorkpieceShift != null)
            {
                m_obeWorkpieceShift.Location = new Point(r.X, r.Y);
                m_obeWorkpieceShift.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region FenuAction
        private void InitFenuActionDic()
        {
            AddAction("DoSetWorkShift", new DoActionHandler(DoSetWorkShift));
        }
        private void DoSetWorkShift(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
        #endregion

        #region Private Function
        private void m_obeWorkpieceShift_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            string InputOP = "";
            string InputValue = "";
            int nEqualSignIndex = -1;
            // Marks the request handled on every path, including refusals and cancellations.
            e.bHandled = true;

            // Without EditWorkShift authority, the input line is still read, which consumes it,
            // but nothing is written.
            if (!AuthoManager.CheckActionValid("EditWorkShift"))
            {
                RaiseReadInputLine(this, this);
                return;
            }

            // RaiseReadInputLine fills the inherited InputLineValue; it is upper-cased, so "x=1"
            // is treated as "X=1".
            RaiseReadInputLine(this, this);
            InputLineValue = InputLineValue.ToUpper();

            Frm_MMIMessageBox.InputButton nInputBtn = Frm_MMIMessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::WorkPieceLathe::ConfirmShift"),
                ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"), nInputBtn) == DialogResult.Yes)
            {
                // On an empty line InputOP stays "" and the index stays -1, so control reaches
                // IncUpdateInputValue. There the empty string fails to parse, an error is shown
                // and 0 is added.
                if (InputLineValue.Length > 0)
                {
                    nEqualSignIndex = InputLineValue.IndexOf("=");
                    InputOP = InputLineValue.Substring(0, 1).ToUpper();
                }

                // An '=' after the first character selects the absolute form; "X=12.5" gives index
                // 1, InputOP "X" and InputValue "12.5".
                if (nEqualSignIndex > 0)
                {
                    InputValue = InputLineValue.Substring(nEqualSignIndex + 1, InputLineValue.Length - nEqualSignIndex - 1);

                    AbsUpdateInputValue(InputOP, InputValue);
                }
                else
                {
                    // Without '=', a leading X or Z still means absolute; "Z3.2" passes "3.2".
                    if ((InputOP == "X") || (InputOP == "Z"))
                    {
                        InputValue = InputLineValue.Substring(1, InputLineValue.Length - 1);
                        AbsUpdateInputValue(InputOP, InputValue);
                    }
                    else
                    {
                        // Anything else, such as "1.5", is an increment for the field that has
                        // focus.
                        IncUpdateInputValue(InputOP, InputValue);
                    }
                }
                // Re-reads both shifts so the page shows what was written.
                RefreshScreen();
            }
        }
        private void RefreshScreen()
        {
            // Displays the stored shifts, always using first index 1 of Cnc.SystemVar.
            m_obeWorkpieceShift.ComponentValue["Input_X"] = Cnc.SystemVar[1, SV_G_SHIFT + m_nX_ID];
            m_obeWorkpieceShift.ComponentValue["Input_Z"] = Cnc.SystemVar[1, SV_G_SHIFT + m_nZ_ID];
        }
        private void ConstructLenAxDB()
        {
            // Indexed by AxisName / 100; index 0 is a blank name.
            string[] axesName = new String[] { " ", "X", "Y", "Z", "A", "B", "C", "U", "V", "W" };

            string axName;
            int axNameComponent0;
            int axNameComponent1;

            int j = 0;
            // i is the 1-based axis ID, while the Machine.Axis checks take the 0-based index i -
            // 1.
            for (int i = 1; i <= MAX_SCREEN_AXIS && i <= MAX_CNC_AXIS; ++i)
            {
                if (Machine.Axis.isEnable(i - 1) && Machine.Axis.isVisible(i - 1) && Machine.Axis.isLinear(i - 1))
                {
                    axNameComponent1 = Machine.Param.AxisName[i - 1];
                    // The hundreds part picks the letter and a non-zero remainder is appended. For
                    // example, 302 gives "Z2" and 100 gives "X".
                    axName = axesName[axNameComponent1 / 100];
                    axNameComponent0 = axNameComponent1 % 100;
                    if (axNameComponent0 != 0)
                    {
                        m_sz_s_AxName[j] = axName + axNameComponent0.ToString();
                    }
                    else
                    {
                        m_sz_s_AxName[j] = axName;
                    }

                    // j counts only accepted axes, so the arrays are packed from slot 0 with no
                    // gaps.
                    m_s_AxID[j] = i;
                    j++;
                }
            }

        }
        private void AbsUpdateInputValue(string szInputOP, string szInputValue)
        {
            double dbValue = 0.0;
            try
            {
                // A parse failure shows the number-only error and writes nothing.
                dbValue = Convert.ToDouble(szInputValue);
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                return;
            }

            if (szInputOP == "X")
            {
                // With no X axis selected, the same error is shown and no variable is written; the
                // Z branch behaves the same way.
                if (m_nX_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }

                // New shift = old shift - entered value + raw position / 10^digits. For example,
                // old 5.0, entry 10 and raw position 12345 with 3 digits give 5 - 10 + 12.345 =
                // 7.345.
                Cnc.SystemVar[1, SV_G_SHIFT + m_nX_ID] =
                        Convert.ToDouble(Cnc.SystemVar[1, SV_G_SHIFT + m_nX_ID]) - dbValue +
                        Cnc.State[STATE_ABS_POS + m_nX_ID] /
                        Math.Pow(10, Convert.ToDouble(Cnc.State[STATE_PULSEK + m_nX_ID]));
            }
            else if (szInputOP == "Z")
            {
                if (m_nZ_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }

                Cnc.SystemVar[1, SV_G_SHIFT + m_nZ_ID] =
                        Convert.ToDouble(Cnc.SystemVar[1, SV_G_SHIFT + m_nZ_ID]) - dbValue +
                        Cnc.State[STATE_ABS_POS + m_nZ_ID] /
                        Math.Pow(10, Convert.ToDouble(Cnc.State[STATE_PULSEK + m_nZ_ID]));
            }
        }
        /// <summary>
        /// Parses the whole input line, not the split operator and value, and adds it to the shift
        /// of the focused input.
        /// </summary>
        private void IncUpdateInputValue(string szInputOP, string szInputValue)
        {
            double dbValue = 0.0;

            try
            {
                // On failure the error is shown but execution continues with 0, so the write below
                // adds nothing.
                dbValue = Convert.ToDouble(InputLineValue);
            }
            catch
            {
                dbValue = 0.0;
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
            }

            // The target follows m_szFocusComponent; if neither input has focus, or its axis ID is
            // 0, nothing is written.
            if ((m_szFocusComponent == "Input_X") && (m_nX_ID != 0))
            {
                Cnc.SystemVar[1, SV_G_SHIFT + m_nX_ID] = (double)Cnc.SystemVar[1, SV_G_SHIFT + m_nX_ID] + dbValue;
            }
            else if ((m_szFocusComponent == "Input_Z") && (m_nZ_ID != 0))
            {
                Cnc.SystemVar[1, SV_G_SHIFT + m_nZ_ID] = (double)Cnc.SystemVar[1, SV_G_SHIFT + m_nZ_ID] + dbValue;
            }
        }
        #endregion
    }
}
