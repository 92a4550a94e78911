/*
 * Turns the machine's current axis positions into NC program lines and inserts them into a program
 * editor, so a program can be taught by jogging the axes. GetTeachAction is meant to be polled. It
 * reads a PLC R register and acts only when the register value changes: bits 7–9 pick the
 * G17/G18/G19 arc plane, and bits 0–3 request a rapid, linear, arc or point line through PutRapid,
 * PutLine, PutArc and PutPoint. Straight moves are built by GetCoordinateValue, which writes only
 * the axes whose position differs from the last value GetPreCoordValue finds above the cursor. An
 * arc takes two PutArc presses: the first stores a middle point, and the second takes the end
 * point, uses the previous end point as the start, and has GetArcMacro fit a circle and emit a
 * G02/G03 line with centre offsets. SetScreenComponent and SetUseRegister must be called before
 * any teach method, because every insertion goes through InsertTeachString into the editor and the
 * arc labels are written on the browser.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    ///  DESCRIPTION : 示教功能(放置於common因為MMI和Standard皆需使用)
    /// </summary>
    public class TeachFunc
    {
        /// <summary>
        /// Editor that receives the taught lines and is scanned backward for previous axis values.
        /// It is null until SetScreenComponent sets it.
        /// </summary>
        OCText m_octProgEditor;
        /// <summary>
        /// Screen whose labels show the stored arc middle point and the axis names of the current
        /// plane.
        /// </summary>
        OCBrowser m_ocbTeachCoord;

        /// <summary>
        /// Arc plane as a G-code number: 17, 18 or 19. Any other value sends PutArc into its XY
        /// default branch and makes GetArcMacro leave out the plane word.
        /// </summary>
        private int m_nArcPlane = 17;
        /// <summary>
        /// True from the first PutArc press, which stores the middle point, until the arc is
        /// finished or cancelled.
        /// </summary>
        private bool m_bInArc = false;
        /// <summary>
        /// Last taught end point for X, Y and Z, used as the start point of the next arc. It is set
        /// by GetCoordinateValue for each of these axes it writes and after each finished arc, and
        /// starts at 0.
        /// </summary>
        private double m_dEndX;
        private double m_dEndY;
        private double m_dEndZ;
        /// <summary>
        /// Middle point of the arc in progress, in the first and second axis of the plane, stored
        /// at the first PutArc press.
        /// </summary>
        private double m_nArc_Mid_1;
        private double m_nArc_Mid_2;
        /// <summary>
        /// Register value seen at the previous poll. GetTeachAction acts only when the new value
        /// differs, so a bit held high triggers once; starting at 0 means the first non-zero poll
        /// acts.
        /// </summary>
        private long m_nPreRegvalue = 0;
        /// <summary>
        /// R register read by GetTeachAction and InsertTeachString. It stays 0 until SetUseRegister
        /// is called.
        /// </summary>
        private int m_nRegisterNo;

        /// <summary>
        ///  設定示教平面
        /// </summary>
        public int ArcPlane
        {
            // Stored without any check; GetTeachAction also overwrites it from the register's
            // plane bits.
            set
            {
                this.m_nArcPlane = value;
            }
        }
        /// <summary>
        /// 圓弧中心點輸入介面
        /// </summary>
        public bool ArcInputMode
        {
            // True while PutArc is waiting for the end point after storing the middle point.
            get
            {
                return this.m_bInArc;
            }
        }
        /// <summary>
        ///  於MessageBridge設定Register編號
        /// </summary>
        public void SetUseRegister(int reg_no)
        {
            this.m_nRegisterNo = reg_no;
        }

        /// <summary>
        ///  設定使用之界面物件
        /// </summary>
        public void SetScreenComponent(OCText txtEditor, OCBrowser ScreenBrowser)
        {
            // Both objects must be set before any teach method runs, since insertion and the arc
            // display call members on them.
            m_octProgEditor = txtEditor;
            m_ocbTeachCoord = ScreenBrowser;
        }

        /// <summary>
        /// 示教按鍵PutData功能
        /// </summary>
        public void PutData(string data)
        {
            // An empty string inserts nothing. Non-empty text goes through the same busy check and
            // line placement as taught moves.
            if (data.Length != 0)
            {
                this.InsertTeachString(data);
            }
        }

        /// <summary>
        /// 示教按鍵PutRapid功能
        /// </summary>
        public void PutRapid(object sender, EventArgs e)
        {
            // An arc in progress must first be cancelled by the operator; if the operator refuses
            // in the dialog, this move is dropped.
            if ((m_bInArc) && !CancelArcMiddle())
            {
                return;
            }

            string pushstring = "G00 ";
            string tmpString = this.GetCoordinateValue();
            pushstring += tmpString;

            // An empty coordinate string means every axis already matches the program's previous
            // value, so a bare "G00 " is discarded instead of inserted.
            if (tmpString.Length != 0)
            {
                InsertTeachString(pushstring);
            }
        }

        /// <summary>
        /// 示教按鍵PutLine功能
        /// </summary>
        public void PutLine(object sender, EventArgs e)
        {
            if ((m_bInArc) && !CancelArcMiddle())
            {
                return;
            }

            string pushstring = "G01 ";
            string tmpString = this.GetCoordinateValue();
            pushstring += tmpString;

            if (tmpString.Length != 0)
            {
                InsertTeachString(pushstring);
            }
        }

        /// <summary>
        /// 示教按鍵PutPoint功能
        /// </summary>
        public void PutPoint(object sender, EventArgs e)
        {
            if ((m_bInArc) && !CancelArcMiddle())
            {
                return;
            }

            // A point line has no G code: it is four spaces followed by only the changed
            // coordinates.
            string pushstring = "    ";
            string tmpString = this.GetCoordinateValue();
            pushstring += tmpString;

            if (tmpString.Length != 0)
            {
                InsertTeachString(pushstring);
            }
        }

        /// <summary>
        /// 示教按鍵PutArc功能
        /// </summary>
        public void PutArc(object sender, EventArgs e)
        {
            string strfx, strsx;
            double fx, sx, rex, rey;
            int fx_flag, sx_flag;

            // Picks the two 1-based axis IDs for GetABSCoordValue (1 X, 2 Y, 3 Z) and takes the
            // start point from the last end point: XY for 17, XZ for 18, YZ for 19.
            switch (m_nArcPlane)
            {
                case 17:
                    // If an axis of the plane is unmapped or PLC-controlled, the arc is refused
                    // with a message; the default branch returns without a message.
                    if (ArcHasPLCAxis(17) == true)
                    {
                        ShowMessageBox.Show("XY" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"), ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    fx_flag = 1;
                    sx_flag = 2;
                    rex = m_dEndX;
                    rey = m_dEndY;
                    break;
                case 18:
                    if (ArcHasPLCAxis(18) == true)
                    {
                        ShowMessageBox.Show("YZ" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"), ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    fx_flag = 1;
                    sx_flag = 3;
                    rex = m_dEndX;
                    rey = m_dEndZ;
                    break;
                case 19:
                    if (ArcHasPLCAxis(19) == true)
                    {
                        ShowMessageBox.Show("ZX" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"), ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    fx_flag = 2;
                    sx_flag = 3;
                    rex = m_dEndY;
                    rey = m_dEndZ;
                    break;
                default:
                    if (ArcHasPLCAxis(0) == true)
                    {
                        return;
                    }
                    fx_flag = 1;
                    sx_flag = 2;
                    rex = m_dEndX;
                    rey = m_dEndY;
                    break;
            }
            // First press: the current position in the plane becomes the middle point and is shown
            // on screen.
            if (m_bInArc == false)
            {
                m_bInArc = true;
                strfx = GetABSCoordValue(fx_flag);
                m_nArc_Mid_1 = Convert.ToDouble(strfx);
                m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = strfx;
                strsx = GetABSCoordValue(sx_flag);
                m_nArc_Mid_2 = Convert.ToDouble(strsx);
                m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = strsx;
            }
            else
            {
                // Second press: the current position is the end point, (rex, rey) is the start and
                // the stored middle point lies between them.
                strfx = GetABSCoordValue(fx_flag);
                fx = Convert.ToDouble(strfx);
                strsx = GetABSCoordValue(sx_flag);
                sx = Convert.ToDouble(strsx);

                // An empty result means two points coincide or the three are nearly collinear. The
                // arc stays in progress, so the operator can move to another end point and press
                // again.
                if (GetArcMacro(m_nArcPlane, rex, rey, m_nArc_Mid_1, m_nArc_Mid_2, fx, sx) != "")
                {
                    string strmacro;
                    strmacro = GetArcMacro(m_nArcPlane, rex, rey, m_nArc_Mid_1, m_nArc_Mid_2, fx, sx);
                    InsertTeachString(strmacro);

                    // Stores the new absolute X, Y and Z as the end point, so the next arc starts
                    // where this one ended.
                    strfx = GetABSCoordValue(1);
                    m_dEndX = Convert.ToDouble(strfx);
                    strsx = GetABSCoordValue(2);
                    m_dEndY = Convert.ToDouble(strsx);
                    strfx = GetABSCoordValue(3);
                    m_dEndZ = Convert.ToDouble(strfx);

                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = "";
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = "";
                    m_bInArc = false;
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::TeachArc::Parallel"), ResMap.Lookup("MMI::TeachArc::Title"));
                }
            }
            // The cancel key is enabled only while a middle point is stored.
            CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_bInArc;
        }

        /// <summary>
        /// 示教按鍵PutRadius功能
        /// </summary>
        public void PutRadius()
        {
        }

        /// <summary>
        /// 每單位時間去檢察座標軸位置, 做示教
        /// </summary>
        public void GetTeachAction()
        {
            long tmp;
            // Bits used from this register: 0 rapid, 1 line, 2 arc, 3 point, and 7/8/9 for planes
            // 17/18/19. Bit 15 is read in InsertTeachString.
            long regvalue = Cnc.PLC.RRegister.Polling(this.m_nRegisterNo);

            // An unchanged value means nothing to do, so a request bit must fall and rise again to
            // repeat its action.
            if (regvalue == this.m_nPreRegvalue)
            {
                this.m_nPreRegvalue = regvalue;
                return;
            }
            this.m_nPreRegvalue = regvalue;

            if (this.m_nArcPlane != 0)
            {

                tmp = 1;
                long XYbit;
                if ((tmp << 7) == (0))
                {
                    XYbit = 0;
                }
                else
                {
                    XYbit = 1;
                }

                tmp = 1;
                long YZbit;
                if ((tmp << 8) == (0))
                {
                    YZbit = 0;
                }
                else
                {
                    YZbit = 1;
                }

                tmp = 1;
                long ZXbit;
                if ((tmp << 9) == (0))
                {
                    ZXbit = 0;
                }
                else
                {
                    ZXbit = 1;
                }


                if (XYbit == 0 && YZbit == 0 && ZXbit == 0)
                {
                    if (this.m_bInArc == true)
                    {
                        this.m_bInArc = false;
                    }
                    this.m_nArcPlane = 0;
                    this.m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    this.m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                }
            }

            // Plane bits are checked in the order 17, 18, 19, so if several are set the last one
            // wins. Switching plane drops an arc in progress without the confirmation dialog.
            tmp = 1;
            tmp <<= 7;
            if (((tmp & regvalue) == tmp) && this.m_nArcPlane != 17)
            {
                if (this.m_bInArc == true)
                {
                    this.m_bInArc = false;
                }
                this.m_nArcPlane = 17;
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
            }


            tmp = 1;
            tmp <<= 8;
            if (((tmp & regvalue) == tmp) && this.m_nArcPlane != 18)
            {
                if (this.m_bInArc == true)
                {
                    this.m_bInArc = false;
                }
                this.m_nArcPlane = 18;
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
            }

            tmp = 1;
            tmp <<= 9;
            if (((tmp & regvalue) == tmp) && this.m_nArcPlane != 19)
            {
                if (this.m_bInArc == true)
                {
                    this.m_bInArc = false;
                }
                this.m_nArcPlane = 19;
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YXAxis");
                this.m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
            }

            //point record from axes position
            tmp = 1;
            tmp <<= 0;
            // Rapid request. If an arc is in progress, the move is taught only when the operator
            // confirms the cancel, and either way the method returns, so lower bits are ignored
            // for this change. With no arc in progress, several request bits set together each
            // insert a line.
            if ((tmp & regvalue) == tmp)
            {
                if (this.m_bInArc == true)
                {
                    if (CancelArcMiddle())
                    {
                        PutRapid(this, new EventArgs());
                    }
                    return;
                }
                PutRapid(this, new EventArgs());
            }

            //point record from axes position
            tmp = 1;
            tmp <<= 1;
            // Line request, handled the same way as the rapid request.
            if ((tmp & regvalue) == tmp)
            {
                if (this.m_bInArc == true)
                {
                    if (CancelArcMiddle())
                    {
                        PutLine(this, new EventArgs());
                    }
                    return;
                }
                PutLine(this, new EventArgs());
            }

            tmp = 1;
            tmp <<= 2;
            // Arc request. Each rising edge is one PutArc press: the first stores the middle point
            // and the second the end point. No cancel dialog is shown here.
            if ((tmp & regvalue) == tmp)
            {
                PutArc(this, new EventArgs());
            }

            tmp = 1;
            tmp <<= 3;
            // Point request, handled the same way as the rapid request.
            if ((tmp & regvalue) == tmp)
            {
                if (this.m_bInArc == true)
                {
                    if (CancelArcMiddle())
                    {
                        PutPoint(this, new EventArgs());
                    }
                    return;
                }
                PutPoint(this, new EventArgs());
            }
        }

        /// <summary>
        /// 中斷正在示教的圓弧
        /// </summary>
        public bool CancelArcMiddle()
        {
            // Returns true only when an arc was in progress and the operator answered Yes; in that
            // case it first clears the middle point display and disables the cancel key. It
            // returns false when no arc is in progress, which is why callers test m_bInArc first.
            if (m_bInArc)
            {
                Frm_MMIMessageBox.InputButton eInputBtn = Frm_MMIMessageBox.InputButton.YesNo;

                if (ShowMessageBox.Show(ResMap.Lookup("MMI::Teach::CancelArc"), ResMap.Lookup("MMI::Teach::Title"), eInputBtn) == DialogResult.Yes)
                {
                    m_bInArc = false;
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = "";
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = "";
                    CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_bInArc;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取得軸名稱
        /// </summary>
        /// <param name="szLineText">某行指令</param>
        /// <returns>szLineText</returns>
        private string GetValue(string szLineText)
        {
            // Keeps the text before the first uppercase letter, space or semicolon, e.g. "12.5Y3"
            // gives "12.5". Split always returns at least one element, and a leading separator
            // makes that first token empty.
            string[] values = szLineText.Split("ABCDEFGHIJKLMNOPQRSTUVWXYZ ;".ToCharArray());
            if (values.Length > 0)
            {
                return values[0];
            }
            return "0";
        }

        /// <summary>
        /// 往前取得座標軸
        /// </summary>
        /// <param name="szAxisTeachName">軸名稱</param>
        /// <returns>正確座標軸, 失敗則 -9.999999999e+09</returns>
        private double GetPreCoordValue(string szAxisTeachName)
        {
            int nLineIndex = m_octProgEditor.LineNo;
            bool bGotPreAxisTeachName = false;
            bool bGotG0oG01Code = false;

            string szValue = "";
            string szLineText;
            while (nLineIndex >= 0)
            {
                // Spaces are removed so that "G01 X 5" reads the same as "G01X5".
                szLineText = m_octProgEditor.LineText[nLineIndex].Replace(" ", "");
                szLineText.Trim();
                if (szLineText.Length > 0)
                {
                    if (szLineText.StartsWith("G"))
                    {
                        // Extracts the number after the G: "G01X5.0" gives "01X5.0", then "01",
                        // then 1.
                        string szGNum = szLineText.Substring(1, szLineText.Length - 1);
                        int nGNum = Utility.FastIntParse(GetValue(szGNum));
                        if ((nGNum >= 0) && (nGNum <= 3))
                        {
                            bGotG0oG01Code = true;
                        }
                        else
                        {
                            return -9.999999999e+09;
                        }
                    }
                    if (bGotPreAxisTeachName == false)
                    {
                        // Names longer than one character are written as NAME=value, so only that
                        // form is searched for.
                        if (szAxisTeachName.Length > 1)
                        {
                            int nIndex = szLineText.IndexOf(szAxisTeachName + "=");

                            if (nIndex >= 0)
                            {
                                szValue = GetValue(szLineText.Substring(nIndex + szAxisTeachName.Length + 1));
                                bGotPreAxisTeachName = true;
                            }
                        }
                        else
                        {
                            // A single-letter name may be followed directly by its value or by
                            // "=".
                            int nIndex = szLineText.IndexOf(szAxisTeachName);

                            while (nIndex >= 0 && !bGotPreAxisTeachName)
                            {
                                string szFirstValue = GetValue(szLineText.Substring(nIndex + 1));
                                int nEqualIndex = szFirstValue.IndexOf("=");
                                // An "=" right after the letter: "X=5" gives "5".
                                if (nEqualIndex == 0)
                                {
                                    szValue = GetValue(szFirstValue.Substring(1));
                                    bGotPreAxisTeachName = true;
                                }
                                else if (nEqualIndex > 0)
                                {
                                    // An "=" later in the token means the letter starts a longer
                                    // name such as "X1=…", so the letter is searched for again
                                    // further along the line.
                                    nIndex = szLineText.Substring(nIndex + 1).IndexOf(szAxisTeachName);
                                }
                                else
                                {
                                    // The value follows the letter directly: "X12.5Y3" gives
                                    // "12.5".
                                    szValue = GetValue(szFirstValue);
                                    bGotPreAxisTeachName = true;
                                }
                            }
                        }
                    }
                    if (bGotPreAxisTeachName)
                    {
                        if (bGotG0oG01Code)
                        {
                            // A value that does not parse is ignored and the scan moves on upward.
                            try
                            {
                                return Convert.ToDouble(szValue);
                            }
                            catch
                            {
                            }
                        }
                    }
                    nLineIndex--;

                    if (nLineIndex < 0)
                    {
                        return -9.999999999e+09;
                    }
                }
                else
                {
                    // A blank line at the top means no value was found.
                    if (nLineIndex == 0)
                    {
                        return -9.999999999e+09;
                    }
                    nLineIndex--;
                }
            }

            // Reached only when the editor's line index starts below 0.
            return 0.0;
        }

        /// <summary>
        /// 判斷是否為PLC軸
        /// </summary>
        /// <param name="nAxisID">軸號, 從0開始</param>
        /// <returns>1, PLC軸; 0, 非PLC軸</returns>
        private int IsPLCAxis(int nAxisID)
        {
            // Converts the 0-based ID to 1-based. The PLC C bits are grouped as follows: X–Z at
            // 66–68, axis 6 at 69, axes 4–5 at 260–261, and axes 7–16 at 262–271; a value of 255
            // marks a PLC axis. For example, ID 3 becomes 4 and reads CBit[260].
            nAxisID++;

            // X, Y, Z
            if (nAxisID >= 1 && nAxisID <= 3
                && Cnc.PLC.CBit[66 + nAxisID - 1] == 255)
            {
                return 1;
            }
            if (nAxisID == 6
                && Cnc.PLC.CBit[69] == 255)
            {
                return 1;
            }
            if (nAxisID >= 4 && nAxisID <= 5
                && Cnc.PLC.CBit[260 + nAxisID - 4] == 255)
            {
                return 1;
            }
            if (nAxisID >= 7 && nAxisID <= 16
                && Cnc.PLC.CBit[262 + nAxisID - 7] == 255)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// 取得座標格式
        /// </summary>
        /// <param name="nAxisID">軸號</param>
        /// <returns>座標格式</returns>
        private string GetCoordFormat(int nAxisID)
        {
            // Builds a .NET custom format with as many decimals as Cnc.State[260 + nAxisID] holds,
            // e.g. 3 gives "0.000". Callers pass 1-based IDs, so it reads the same decimal slot as
            // GetABSCoordValue.
            string strFormat = "0.";

            for (int j = 0; j < Cnc.State[260 + nAxisID]; j++)
            {
                strFormat += "0";
            }
            return strFormat;
        }

        /// <summary>
        /// 取得座標點
        /// </summary>
        /// <returns>座標點</returns>
        private string GetCoordinateValue()
        {
            double dPos;
            string szAxisName, szCoordInfo, szCoordFormat;
            string szCurMacro = "";

            // Goes over nine axes, skipping unmapped axes (AxisCorrespond 0) and PLC axes.
            for (int nAxis = 0; nAxis < 9; nAxis++)
            {
                int nAxisNUM = Machine.Param.AxisCorrespond[nAxis];
                if (nAxisNUM != 0)
                {
                    if (IsPLCAxis(nAxis) == 0)
                    {
                        // Scales the raw integer position by a power of ten, e.g. raw 12345 with 3
                        // decimals is 12.345. These are the same state slots GetABSCoordValue
                        // reads for axis nAxis + 1.
                        dPos = (Cnc.State[181 + nAxis] / Math.Pow(10, Cnc.State[261 + nAxis]));
                        szAxisName = Machine.Axis.GetName(nAxis);
                        szCoordFormat = this.GetCoordFormat(nAxis + 1);

                        switch (nAxis)
                        {
                            case 0:
                                // The axis is written only if its position differs from the last
                                // value for that name above the cursor, so unchanged axes stay out
                                // of the line.
                                if (this.GetPreCoordValue(szAxisName) != dPos)
                                {
                                    szCoordInfo = szAxisName;
                                    if (szCoordInfo.Length != 0)
                                    {
                                        // Multi-character names need "=" so the value can be
                                        // separated from the name: "X1=12.345" versus "X12.345".
                                        if (szAxisName.Length > 1)
                                        {
                                            szCoordInfo = szAxisName + "=" + dPos.ToString(szCoordFormat);
                                        }
                                        else
                                        {
                                            szCoordInfo = szAxisName + dPos.ToString(szCoordFormat);
                                        }
                                    }
                                    szCurMacro = szCurMacro + szCoordInfo + " ";
                                    // X, Y and Z record their written position as the last end
                                    // point, which PutArc uses as the next arc's start; other axes
                                    // only add text.
                                    m_dEndX = dPos;
                                    break;
                                }
                                break;
                            case 1:
                                if (this.GetPreCoordValue(szAxisName) != dPos)
                                {
                                    szCoordInfo = szAxisName;
                                    if (szCoordInfo.Length != 0)
                                    {
                                        if (szAxisName.Length > 1)
                                        {
                                            szCoordInfo = szAxisName + "=" + dPos.ToString(szCoordFormat);
                                        }
                                        else
                                        {
                                            szCoordInfo = szAxisName + dPos.ToString(szCoordFormat);
                                        }
                                    }
                                    szCurMacro = szCurMacro + szCoordInfo + " ";
                                    m_dEndY = dPos;
                                    break;
                                }
                                break;
                            case 2:
                                if (this.GetPreCoordValue(szAxisName) != dPos)
                                {
                                    szCoordInfo = szAxisName;
                                    if (szCoordInfo.Length != 0)
                                    {
                                        if (szAxisName.Length > 1)
                                        {
                                            szCoordInfo = szAxisName + "=" + dPos.ToString(szCoordFormat);
                                        }
                                        else
                                        {
                                            szCoordInfo = szAxisName + dPos.ToString(szCoordFormat);
                                        }
                                    }
                                    szCurMacro = szCurMacro + szCoordInfo + " ";
                                    m_dEndZ = dPos;
                                    break;
                                }
                                break;
                            default:
                                if (this.GetPreCoordValue(szAxisName) != dPos)
                                {
                                    szCoordInfo = szAxisName;
                                    if (szCoordInfo.Length != 0)
                                    {
                                        if (szAxisName.Length > 1)
                                        {
                                            szCoordInfo = szAxisName + "=" + dPos.ToString(szCoordFormat);
                                        }
                                        else
                                        {
                                            szCoordInfo = szAxisName + dPos.ToString(szCoordFormat);
                                        }
                                    }
                                    szCurMacro = szCurMacro + szCoordInfo + " ";
                                    break;
                                }
                                break;
                        }
                    }
                }
            }
            return szCurMacro;
        }


        /// <summary>
        /// 插入示教字串
        /// </summary>
        /// <param name="szLineData">要插入的程式行</param>
        private void InsertTeachString(string szLineData)
        {
            // Refuses to edit while the machine is busy running the same program that is open in
            // the editor.
            if ((Machine.Status.isBusy == true) && (Calleno.OpenCNC.Cnc.EditProgramName == Cnc.State.CurrentExeProgram(1)))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::EditProhibit"), ResMap.Lookup("MMI::Program::Title"));
                m_octProgEditor.Focus();
                return;
            }

            try
            {
                // At column 0, the new line goes above the current line; otherwise it is placed
                // after the end of the current line.
                if (m_octProgEditor.Col == 0)
                {
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col;
                    m_octProgEditor.SelectionText = szLineData + "\r";
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col - m_octProgEditor.LineText[m_octProgEditor.LineNo].Length;
                }
                else
                {
                    // Moves the caret to the end of the current line and inserts a line break
                    // before the text, so the taught line becomes a new line below.
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col + m_octProgEditor.LineText[m_octProgEditor.LineNo].Length;
                    m_octProgEditor.SelectionText = "\r" + szLineData;
                }

                long tmp = 1;

                tmp <<= 15;

                long regvalue = Cnc.PLC.RRegister.Polling(this.m_nRegisterNo);

                // When bit 15 of the register is set, the 256 characters ending at the start of
                // the caret's line are deleted.
                if ((tmp & regvalue) == tmp)
                {
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col - 256;
                    m_octProgEditor.SelectionLength = 256;
                    m_octProgEditor.SelectionText = "";
                }

                m_octProgEditor.Focus();
            }
            catch (System.Exception e)
            {
                // Editor errors are shown to the operator, not rethrown.
                ShowMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 圓弧平面的軸是否為PLC軸, 若是不可以直接顯示
        /// </summary>
        /// <param name="nArcPlane">圓弧平面</param>
        /// <returns>平面上有軸未啟用或為PLC軸時為true</returns>
        private bool ArcHasPLCAxis(int nArcPlane)
        {
            // Planes 0 and 17 check X and Y, 18 checks X and Z, and 19 checks Y and Z. An axis
            // counts if it is unmapped (AxisCorrespond 0) or its C bit (66 X, 67 Y, 68 Z) is 255.
            // Any other plane value returns false.
            switch (nArcPlane)
            {
                case 0:
                case 17:
                    if ((Machine.Param.AxisCorrespond[0] == 0)
                    || (Machine.Param.AxisCorrespond[1] == 0))
                    {
                        return true;
                    }
                    if ((Cnc.PLC.CBit[66] == 255)
                     || (Cnc.PLC.CBit[67] == 255))
                    {
                        return true;
                    }
                    break;
                case 18:
                    if ((Machine.Param.AxisCorrespond[0] == 0)
                    || (Machine.Param.AxisCorrespond[2] == 0))
                    {
                        return true;
                    }
                    if ((Cnc.PLC.CBit[66] == 255)
                     || (Cnc.PLC.CBit[68] == 255))
                    {
                        return true;
                    }
                    break;
                case 19:
                    if ((Machine.Param.AxisCorrespond[1] == 0)
                    || (Machine.Param.AxisCorrespond[2] == 0))
                    {
                        return true;
                    }
                    if ((Cnc.PLC.CBit[67] == 255)
                     || (Cnc.PLC.CBit[68] == 255))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// 取得絕對座標值
        /// </summary>
        /// <param name="nAxisID">軸號, 從1開始</param>
        /// <returns>絕對座標值</returns>
        private string GetABSCoordValue(int nAxisID)
        {
            // Takes a 1-based axis ID: Cnc.State[260 + ID] holds the decimal count and
            // Cnc.State[180 + ID] the raw position. For example, raw -2500 with 2 decimals gives
            // "-25.00".
            int nMetricDecimalPart = Cnc.State[260 + nAxisID];
            double dMetricPosition = (Cnc.State[180 + nAxisID] / Math.Pow(10, nMetricDecimalPart));
            string szCoordString = "0";

            // With zero decimals the format stays "0", which prints an integer.
            if (nMetricDecimalPart > 0)
            {
                szCoordString = "0.";
                for (int nCnt = 0; nCnt < nMetricDecimalPart; nCnt++)
                {
                    szCoordString += "0";
                }
            }
            return dMetricPosition.ToString(szCoordString);
        }

        /// <summary>
        /// 插入空白換行
        /// </summary>
        private void InsertLine()
        {
            // Inserting an empty string adds a blank line, still subject to the busy check.
            InsertTeachString("");
        }

        /// <summary>
        /// 取圓心, 返回-1代表三點重合或近乎共線, 1代表正確
        /// </summary>
        private double dArcCenterX = 0.0, dArcCenterY = 0.0;
        /// <summary>
        /// Finds the centre of the circle through the three points and stores it in dArcCenterX and
        /// dArcCenterY, which GetArcMacro reads straight after. Returns -1 if P1 or P3 equals P2,
        /// or if the angle at P2 is under 1° or over 179°; otherwise returns 1.
        /// </summary>
        private int GetCircleCenter(double dX1, double dY1, double dX2, double dY2, double dX3, double dY3)
        {
            double m1 = 0.0, m2 = 0.0, n1 = 0.0, n2 = 0.0;
            double a = dX1 - dX2, b = dY1 - dY2, c = dX3 - dX2, d = dY3 - dY2;
            double a1, ac = a * c + b * d;
            double dLength = Math.Sqrt(a * a + b * b) * Math.Sqrt(c * c + d * d);
            if (dLength == 0.0)
            {
                return -1;
            }
            // Angle at the middle point between the directions to the other two points. Near 0° or
            // 180° means the points lie almost on one line, which gives no usable circle.
            a1 = Math.Acos(ac / dLength);
            a1 = a1 * 180.0 / 3.1415926;
            if (a1 < 1.0 || a1 > 179.0)
            {
                return -1;
            }
            // Perpendicular bisector of P1P2: the vertical line x = midpoint when the chord is
            // horizontal, otherwise y = m1·x + n1 with slope -(dx/dy).
            if (dY1 == dY2)
            {
                dArcCenterX = (dX1 + dX2) / 2.0;
            }
            else
            {
                m1 = (dX1 - dX2) / -(dY1 - dY2);
                n1 = (dY1 + dY2) / 2.0 - m1 * ((dX1 + dX2) / 2.0);
            }

            if (dY2 == dY3)
            {
                dArcCenterX = (dX2 + dX3) / 2.0;
            }
            else
            {
                m2 = (dX2 - dX3) / -(dY2 - dY3);
                n2 = (dY2 + dY3) / 2.0 - m2 * ((dX2 + dX3) / 2.0);
            }

            // Intersects the two bisectors. For example, with P1 (1,0), P2 (0,1), P3 (-1,0): m1 =
            // 1, n1 = 0, m2 = -1, n2 = 0, so the centre is x = 0/2 = 0, y = 0.
            if (dY1 == dY2 && dY2 != dY3)
            {
                dArcCenterY = m2 * dArcCenterX + n2;
            }
            if (dY1 != dY2 && dY2 == dY3)
            {
                dArcCenterY = m1 * dArcCenterX + n1;
            }

            if (dY1 != dY2 && dY2 != dY3)
            {
                dArcCenterX = (n2 - n1) / (m1 - m2);
                dArcCenterY = m1 * dArcCenterX + n1;
            }


            if (dY1 == dY2 && dY2 == dY3)
            {
                dArcCenterX = (dX1 + dX3) / 2.0;
                dArcCenterY = dY1;
            }

            return 1;
        }

        /// <summary>
        /// 向量外積
        /// </summary>
        private int VectorCross(double dPx1, double dPy1, double dPx3, double dPy3, double dOx1, double dOy1)
        {
            // Sign of the z component of (P1−O)×(P3−O): 1 when the turn from P1 to P3 around O is
            // counterclockwise or zero, -1 when clockwise. For P1 (1,0), P3 (0,1), O (0,0): 1·1 −
            // 0·0 = 1.
            double dS = (dPx1 - dOx1) * (dPy3 - dOy1) - (dPx3 - dOx1) * (dPy1 - dOy1);
            if (dS >= 0)
            {
                return 1;
            }
            return -1;
        }


        /// <summary>
        /// 判斷兩點是否位於直線同側, 同側返回1, 異側返回-1
        /// </summary>
        /// <param name="dLx1">直線起始點座標</param>
        /// <param name="dLy1">直線起始點座標</param>
        /// <param name="dLx3">直線終點座標</param>
        /// <param name="dLy3">直線終點座標</param>
        /// <param name="dPx1">第一點座標</param>
        /// <param name="dPy1">第一點座標</param>
        /// <param name="dPx2">第二點座標</param>
        /// <param name="dPy2">第二點座標</param>
        private int IsArcLarge_180(double dLx1, double dLy1,
                                   double dLx3, double dLy3,
                                   double dPx1, double dPy1,
                                   double dPx2, double dPy2)
        {
            // Tests which side of the chord line each point lies on. A product ≥ 0 means the same
            // side, and a point on the line counts as the same side. GetArcMacro passes the middle
            // point and the circle centre, so "same side" means the arc through the middle point
            // spans more than half the circle.
            double k, yIntercept, D1, D2;
            // A horizontal chord compares y offsets and a vertical chord compares x offsets;
            // otherwise the sign of k·x − y + intercept is compared. Only the sign of the product
            // matters.
            if (dLy1 == dLy3)
            {
                D1 = dPy1 - dLy1;
                D2 = dPy2 - dLy1;
            }
            else if (dLx1 == dLx3)
            {
                D1 = dPx1 - dLx1;
                D2 = dPx2 - dLx1;
            }
            else
            {
                k = (dLy1 - dLy3) / (dLx1 - dLx3);
                yIntercept = dLy1 - k * dLx1;
                //x1*a+b-y1
                D1 = dPx1 * k - dPy1 + yIntercept;
                D2 = dPx2 * k - dPy2 + yIntercept;
            }
            if (D1 * D2 >= 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// 建構圓弧語法
        /// </summary>
        private string GetArcMacro(int nArcPlane,
                                    double dX1, double dY1,
                                    double dX2, double dY2,
                                    double dX3, double dY3)
        {
            // For G18 the plane's axes run Z then X, so each point's pair is swapped and the
            // direction test works in (Z, X) order.
            double old;
            if (nArcPlane == 18)
            {
                old = dX1;
                dX1 = dY1;
                dY1 = old;

                old = dX2;
                dX2 = dY2;
                dY2 = old;

                old = dX3;
                dX3 = dY3;
                dY3 = old;
            }

            if (GetCircleCenter(dX1, dY1, dX2, dY2, dX3, dY3) == -1)
            {
                return "";
            }

            double ax, ay;
            // A short arc turns in the cross-product sense and a long arc the opposite way; a
            // positive product gives G02, a negative one G03. For start (1,0), end (0,1), centre
            // (0,0): the cross product is 1; a middle point (-1,0) on the centre's side gives
            // flag2 = 1 and G02, while (0.8,0.6) on the far side gives G03.
            int flag1 = VectorCross(dX1, dY1, dX3, dY3, dArcCenterX, dArcCenterY);
            int flag2 = IsArcLarge_180(dX1, dY1, dX3, dY3, dX2, dY2, dArcCenterX, dArcCenterY);
            // The centre offsets are the centre minus the start point, e.g. centre (0,0) and start
            // (1,0) give I -1, J 0.
            ax = dArcCenterX - dX1;
            ay = dArcCenterY - dY1;
            string strTmp = "";
            string g_code;
            if ((flag1 * flag2) > 0)
            {
                g_code = "G02 ";
            }
            else
            {
                g_code = "G03 ";
            }
            string szTmp;

            string szCoordFormatX = this.GetCoordFormat(1);
            string szCoordFormatY = this.GetCoordFormat(2);
            string szCoordFormatZ = this.GetCoordFormat(3);

            switch (nArcPlane)
            {
                case 17:
                    strTmp = "G17 ";
                    strTmp += g_code;
                    // Example output with three decimals: "G17 G02 X0.000 Y1.000 I-1.000 J0.000".
                    szTmp = "X" + dX3.ToString(szCoordFormatX) + " Y" + dY3.ToString(szCoordFormatY) + " I" + ax.ToString(szCoordFormatX) + " J" + ay.ToString(szCoordFormatY);
                    break;
                case 18:
                    strTmp = "G18 ";
                    strTmp += g_code;
                    // After the swap, dY3 and ay belong to X, and dX3 and ax to Z, so the swap is
                    // undone when writing the words.
                    szTmp = "X" + dY3.ToString(szCoordFormatX) + " Z" + dX3.ToString(szCoordFormatZ) + " I" + ay.ToString(szCoordFormatX) + " K" + ax.ToString(szCoordFormatZ);
                    break;
                case 19:
                    strTmp = "G19 ";
                    strTmp += g_code;
                    szTmp = "Y" + dX3.ToString(szCoordFormatY) + " Z" + dY3.ToString(szCoordFormatZ) + " J" + ax.ToString(szCoordFormatY) + " K" + ay.ToString(szCoordFormatZ);
                    break;
                // Any other plane value writes XY words without a plane code.
                default:
                    strTmp += g_code;
                    szTmp = "X" + dX3.ToString(szCoordFormatX) + " Y" + dY3.ToString(szCoordFormatY) + " I" + ax.ToString(szCoordFormatX) + " J" + ay.ToString(szCoordFormatY);
                    break;
            }

            strTmp += szTmp;
            return strTmp;
        }

    }
}
