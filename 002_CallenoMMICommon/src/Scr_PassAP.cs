/*
 * Runs a use-time password screen for the CNC controller. It shows the time-limit status, the
 * serial and check values and four password boxes, hands the typed key to Cnc.UseTime.putPassKey,
 * and on success swaps to a result panel with the start and end dates. A one-second timer polls
 * Cnc.UseTime.Status while the machine is not busy. For listed statuses it assigns a main program
 * and forces this screen up locked, setting m_bOutOfUseTime so the exit actions refuse to leave
 * until a key is accepted. Actions registered in the constructor reach their handlers through
 * ProcessAction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{ 
	public class Scr_PassAP : ScreenBase
	{
        private System.Windows.Forms.Panel m_panPass;
        private System.Windows.Forms.TextBox m_txtPass1;
        private System.Windows.Forms.TextBox m_txtPass2;
        private System.Windows.Forms.TextBox m_txtPass3;
        private System.Windows.Forms.TextBox m_txtPass4;
        /// <summary>
        /// Holds six entries so neighbours wrap: index 0 is box 4, indexes 1–4 are boxes 1–4, and
        /// index 5 is box 1 again. The key handlers pass 1–4, so moving up from box 1 lands on box
        /// 4 and moving down from box 4 lands on box 1.
        /// </summary>
        private TextBox[] m_txtCollection;
        private Label m_lblTitleCncSer;
        private Label m_lblValCncSer;
        private Label m_lblTitleCncSerCheck;
        private Label m_lblValCncSerCheck;
        private Label m_lblTitlePassword;
        private Label m_lblSerialValue;
        private Label m_lblTitleSerial;
        private Label m_lblPassStatus;
        private System.Windows.Forms.Panel m_panResult;
        private Label m_lblTitleSuccess;
        private Label m_lblStartTitle;
        private Label m_lblStartValue;
        private Label m_lblEndTitle;
        private Label m_lblEndValue;
        private Timer m_tmrTime;
        /// <summary>
        /// Set by ShowUseTimeDialog and cleared by PasswordRightProcess. While it is true,
        /// DeadLineCheck returns at once and PassBoxHide keeps the screen up.
        /// </summary>
        bool m_bOutOfUseTime;

        public Scr_PassAP()
        {
            InitializeComponent();

            // Each action name maps to one handler; the OK and both exit actions share
            // PassBoxHide, so they all obey the m_bOutOfUseTime lock.
            AddAction("DoSetUseTime", new DoActionHandler(DoSetUseTime));
            AddAction("DoUseTimeInput", new DoActionHandler(InputProcess));
            AddAction("DoInputOk", new DoActionHandler(PassBoxHide));
            AddAction("ExitInputOk", new DoActionHandler(PassBoxHide));
            AddAction("ExitUseTimeSet", new DoActionHandler(PassBoxHide));
        }

        #region 继承自ScreenBase的函数

        public override void On_Show()
        {
            // Places the on-screen keyboard directly under the bottom edge of this screen.
            SIPKeyBoard.Show(this.Left, this.Top + this.Height);

            base.On_Show();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            SIPKeyBoard.Hide();

            base.On_Hide(sender, e);
        }

        public override void SetChildFocus()
        {
            m_txtPass1.Focus();
        }

        public override void ProcessAction(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            try
            {
                // Any exception ends in the "UseTimePassword" hint, whether it is a missing
                // dictionary key for an unregistered action name or a failure inside the handler.
                ActionsDictionary[e.Action](sender, e);
            }
            catch
            {
                RaiseChangeFenu(this, new HintEventArgs("UseTimePassword"));
            }
        }

        #endregion

        #region 设置显示页面

        public void SetLayout()
        {
            try
            {
                PutTitleString(ResMap.Lookup("MMI::Password::Title"));
                m_txtPass1.Text = "";
                m_txtPass2.Text = "";
                m_txtPass3.Text = "";
                m_txtPass4.Text = "";

                string time_status = "";

                // A TimeSet of 0, -1 or 268435455 (0x0FFFFFFF) shows the "Always" text with the
                // kernel version and computes no end date; PasswordRightProcess applies the same
                // three-way test.
                if ((Cnc.UseTime.TimeSet == 0) || (Cnc.UseTime.TimeSet == -1) || (Cnc.UseTime.TimeSet == 268435455))
                {
                    time_status = ResMap.Lookup("MMI::Password::Always") + "        V" + Ver.Kernel();
                }
                else
                {
                    int start_time = Cnc.UseTime.TimeStart;

                    // TimeStart packs the start date as bits 24–31 year offset from 1900, bits
                    // 20–23 a zero-based month, bits 15–19 the day and bits 0–14 a day count. For
                    // example 0x7C3A8000 gives 124, 3, 21, 0, which is 2024/4/21.
                    int start_year = (int)((start_time & (0xff000000L)) >> 24);
                    int start_month = (int)((start_time & (0x00f00000)) >> 20);
                    int start_day = (int)((start_time & (0x000f8000)) >> 15);
                    int start_days = (int)(start_time & (0x00007fff));
                    
                    string sTimeStatuspart;
                    // Picks the suffix shown after the end date; statuses of 1000 and up and
                    // status 10 replace the kernel version with a text.
                    if (Cnc.UseTime.Status >= 1000)
                    {
                        sTimeStatuspart = ResMap.Lookup("MMI::Password::HarewareNotMatch"); // 硬件不匹配
                    }
                    else if (Cnc.UseTime.Status == 10)
                    {
                        sTimeStatuspart = ResMap.Lookup("MMI::Password::InvalidUpgrade"); // 失效升级
                    }
                    else
                    {
                        sTimeStatuspart = "V" + Ver.Kernel();
                    }

                    try
                    {
                        // Building the DateTime checks that the unpacked fields form a real date.
                        // If they do not, for example day 0 or month field 12 or more, it throws
                        // and the status falls back to the current date and time.
                        DateTime endDay = new DateTime(start_year + 1900, start_month + 1, start_day);

                        time_status = UseTimeEndDay(start_year, start_month, start_day, start_days, Cnc.UseTime.TimeSet) + "        " + sTimeStatuspart;
                    }
                    catch
                    {
                        time_status = DateTime.Now.ToString() + "        " + sTimeStatuspart;
                    }

                }


                // The screen height is scaled by the vertical stretch factor, like the layout
                // values produced by ReLayout.
                this.Height = (int)(160 * ReLayout.VStretch);
                Text = ResMap.Lookup("MMI::Password::Title");
                m_lblPassStatus.Text = ResMap.Lookup("MMI::Password::EndTime") + time_status;
                m_lblTitleSerial.Text = ResMap.Lookup("MMI::Password::CheckNo");
                m_lblTitlePassword.Text = ResMap.Lookup("MMI::Password::PassNo");

                m_lblTitleCncSer.Text = ResMap.Lookup("MMI::Password::CncSerial");
                m_lblTitleCncSerCheck.Text = ResMap.Lookup("MMI::Password::CncSerialCheck");

                m_lblTitleSuccess.Text = ResMap.Lookup("MMI::Password::InputOk");
                m_lblStartTitle.Text = ResMap.Lookup("MMI::Password::StartTime");
                m_lblEndTitle.Text = ResMap.Lookup("MMI::Password::EndTime");


                m_lblSerialValue.Text = MMIApi.UseTimeSeedMaskMaker();

                m_lblValCncSer.Text = Cnc.OptionProtect.SerialNo;

                string szTemp = "";
                // Only a seed longer than nine characters supplies a last character to test; a
                // shorter seed leaves szTemp empty and takes the plain branch.
                if (Cnc.UseTime.PassSeed.Length > 9)
                { szTemp = Cnc.UseTime.PassSeed.Substring(Cnc.UseTime.PassSeed.Length - 1, 1); }

                if ((szTemp == "7")||(szTemp == "8"))
                {
                    // When the seed ends in '7' or '8', the label holds the check digit, then the
                    // seed's second character, then "V3".
                    m_lblValCncSerCheck.Text = CalculateCncCheckNo(Cnc.OptionProtect.SerialNo, Cnc.UseTime.PassSeed) +
                        Cnc.UseTime.PassSeed.Substring(1, 1) + "V3";
                }
                else
                {
                    m_lblValCncSerCheck.Text = CalculateCncCheckNo(Cnc.OptionProtect.SerialNo, Cnc.UseTime.PassSeed);
                }

                // Both panels share the same origin and size, so bringing the password panel
                // forward is what hides the result panel from a previous success.
                m_panPass.BringToFront();
                m_txtPass1.Focus();

            }
            catch (Exception Ex)
            {
                ShowMessageBox.Show(Ex.Message);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle client_area = GetClientRect();

            // The null checks cover resize events raised before InitializeComponent has created
            // the panels.
            if (m_panPass != null)
            {
                m_panPass.Location = new System.Drawing.Point(client_area.X, client_area.Y);
                m_panPass.Size = new System.Drawing.Size(client_area.Width, client_area.Height);
            }

            if (m_panResult != null)
            {
                m_panResult.Location = new System.Drawing.Point(client_area.X, client_area.Y);
                // Both panels are stretched over the whole client area; only z-order decides which
                // one is visible.
                m_panResult.Size = new System.Drawing.Size(client_area.Width, client_area.Height);
            }

            base.OnResize(e);
        }

        #endregion
        #region InitializeComponent

        /// <summary>
        /// Builds two overlapping panels. The first three password boxes take up to 6 characters
        /// and the fourth up to 3. The timer is enabled here, so deadline polling starts as soon as
        /// the screen is constructed.
        /// </summary>
        private void InitializeComponent()
        {
            this.LockScreenPriority = ScreenPriority.UserTime;

            m_panPass = new System.Windows.Forms.Panel();
            this.m_txtPass4 = new System.Windows.Forms.TextBox();
            this.m_txtPass3 = new System.Windows.Forms.TextBox();
            this.m_txtPass2 = new System.Windows.Forms.TextBox();
            this.m_txtPass1 = new System.Windows.Forms.TextBox();

            this.m_lblTitleCncSer = new System.Windows.Forms.Label();
            this.m_lblValCncSer = new System.Windows.Forms.Label();
            this.m_lblTitleCncSerCheck = new System.Windows.Forms.Label();
            this.m_lblValCncSerCheck = new System.Windows.Forms.Label();
            this.m_lblTitlePassword = new System.Windows.Forms.Label();
            this.m_lblSerialValue = new System.Windows.Forms.Label();
            this.m_lblTitleSerial = new System.Windows.Forms.Label();
            this.m_lblPassStatus = new System.Windows.Forms.Label();

            this.m_panResult = new System.Windows.Forms.Panel();
            this.m_lblTitleSuccess = new System.Windows.Forms.Label();
            this.m_lblStartTitle = new System.Windows.Forms.Label();
            this.m_lblStartValue = new System.Windows.Forms.Label();
            this.m_lblEndTitle = new System.Windows.Forms.Label();
            this.m_lblEndValue = new System.Windows.Forms.Label();

            #region Pass Panel

            //
            // panPass
            //
            m_panPass.Controls.Add(this.m_lblPassStatus);
            m_panPass.Controls.Add(this.m_lblTitleCncSer);
            m_panPass.Controls.Add(this.m_lblValCncSer);
            m_panPass.Controls.Add(this.m_lblTitleCncSerCheck);
            m_panPass.Controls.Add(this.m_lblValCncSerCheck);
            m_panPass.Controls.Add(this.m_lblTitleSerial);
            m_panPass.Controls.Add(this.m_lblSerialValue);
            m_panPass.Controls.Add(this.m_lblTitlePassword);
            m_panPass.Controls.Add(this.m_txtPass4);
            m_panPass.Controls.Add(this.m_txtPass3);
            m_panPass.Controls.Add(this.m_txtPass2);
            m_panPass.Controls.Add(this.m_txtPass1);
            m_panPass.Location = ReLayout.Point(0, 0);
            m_panPass.Size = ReLayout.Size(340, 136);
            // 
            // txt_Pass4
            //
            this.m_txtPass4.Font = new System.Drawing.Font(MMIConfig.DefAppFontType,12.0f*MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_txtPass4.Location = ReLayout.Point(292, 101);
            this.m_txtPass4.MaxLength = 3;
            this.m_txtPass4.Size = ReLayout.Size(24, 26);
            this.m_txtPass4.Text = "";
            this.m_txtPass4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_Pass4_KeyDown);
            // 
            // txt_Pass3
            //
            this.m_txtPass3.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_txtPass3.Location = ReLayout.Point(224, 101);
            this.m_txtPass3.MaxLength = 6;
            this.m_txtPass3.Size = ReLayout.Size(64, 26);
            this.m_txtPass3.Text = "";
            this.m_txtPass3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_Pass3_KeyDown);
            this.m_txtPass3.TextChanged += new EventHandler(this.txt_Pass3_TextChanged);
            // 
            // txt_Pass2
            //
            this.m_txtPass2.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_txtPass2.Location = ReLayout.Point(156, 101);
            this.m_txtPass2.MaxLength = 6;
            this.m_txtPass2.Size = ReLayout.Size(64, 26);
            this.m_txtPass2.Text = "";
            this.m_txtPass2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_Pass2_KeyDown);
            this.m_txtPass2.TextChanged += new EventHandler(this.txt_Pass2_TextChanged);
            // 
            // txt_Pass1
            //
            this.m_txtPass1.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular); 
            this.m_txtPass1.Location = ReLayout.Point(88, 101);
            this.m_txtPass1.MaxLength = 6;
            this.m_txtPass1.Size = ReLayout.Size(64, 26);
            this.m_txtPass1.Text = "";
            this.m_txtPass1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_Pass1_KeyDown);
            this.m_txtPass1.TextChanged += new EventHandler(this.txt_Pass1_TextChanged);


            // 
            // lblTitlePassword
            //
            this.m_lblTitlePassword.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblTitlePassword.Location = ReLayout.Point(8, 101);
            this.m_lblTitlePassword.Size = ReLayout.Size(80, 24);
            this.m_lblTitlePassword.Text = "Password";
            // 
            // lblSerialValue
            //
            this.m_lblSerialValue.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblSerialValue.Location = ReLayout.Point(88, 69);
            this.m_lblSerialValue.Size = ReLayout.Size(300, 24);
            this.m_lblSerialValue.Text = "1234";
            // 
            // lblTitleSerial
            //
            this.m_lblTitleSerial.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblTitleSerial.Location = ReLayout.Point(8, 69);
            this.m_lblTitleSerial.Size = ReLayout.Size(80, 24);
            this.m_lblTitleSerial.Text = "Serial:";
            // 
            // lblPassStatus
            //
            this.m_lblPassStatus.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblPassStatus.Location = ReLayout.Point(8, 7);
            this.m_lblPassStatus.Size = ReLayout.Size(312, 24);
            this.m_lblPassStatus.Text = "label1";
            // 
            // lblTitleCncSer
            //
            this.m_lblTitleCncSer.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblTitleCncSer.Location = ReLayout.Point(8, 37);
            this.m_lblTitleCncSer.Size = ReLayout.Size(80, 24);
            this.m_lblTitleCncSer.Text = "CNC Ser";
            // 
            // lblValCncSer
            //
            this.m_lblValCncSer.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblValCncSer.Location = ReLayout.Point(88, 37);
            this.m_lblValCncSer.Size = ReLayout.Size(124, 24);
            this.m_lblValCncSer.Text = "CNC Ser";
            // 
            // lblTitleCncSerCheck
            //
            this.m_lblTitleCncSerCheck.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblTitleCncSerCheck.Location = ReLayout.Point(220, 37);
            this.m_lblTitleCncSerCheck.Size = ReLayout.Size(60, 24);
            this.m_lblTitleCncSerCheck.Text = "C";
            // 
            // lblValCncSerCheck
            //
            this.m_lblValCncSerCheck.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblValCncSerCheck.Location = ReLayout.Point(280, 37);
            this.m_lblValCncSerCheck.Size = ReLayout.Size(44, 24);
            this.m_lblValCncSerCheck.Text = "CNC Ser";
            #endregion

            #region Result Panel

            //
            // panResult
            //
            m_panResult.Controls.Add(this.m_lblEndValue);
            m_panResult.Controls.Add(this.m_lblEndTitle);
            m_panResult.Controls.Add(this.m_lblStartValue);
            m_panResult.Controls.Add(this.m_lblStartTitle);
            m_panResult.Controls.Add(this.m_lblTitleSuccess);
            m_panResult.Location = ReLayout.Point(0, 0);
            m_panResult.Size = ReLayout.Size(340, 136);
            // 
            // lblTitleSuccess
            //
            this.m_lblTitleSuccess.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblTitleSuccess.Location = ReLayout.Point(8, 7);
            this.m_lblTitleSuccess.Size = ReLayout.Size(320, 24);
            this.m_lblTitleSuccess.Text = "label1";
            // 
            // lblStartTitle
            //
            this.m_lblStartTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblStartTitle.Location = ReLayout.Point(8, 39);
            this.m_lblStartTitle.Size = ReLayout.Size(150, 24);
            this.m_lblStartTitle.Text = "Start";
            // 
            // lblStartValue
            //
            this.m_lblStartValue.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblStartValue.Location = ReLayout.Point(158, 39);
            this.m_lblStartValue.Size = ReLayout.Size(170, 24);
            this.m_lblStartValue.Text = "label3";
            // 
            // lblEndTitle
            //
            this.m_lblEndTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblEndTitle.Location = ReLayout.Point(8, 71);
            this.m_lblEndTitle.Size = ReLayout.Size(150, 24);
            this.m_lblEndTitle.Text = "End";
            // 
            // lblEndValue
            //
            this.m_lblEndValue.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblEndValue.Location = ReLayout.Point(158, 71);
            this.m_lblEndValue.Size = ReLayout.Size(170, 24);
            this.m_lblEndValue.Text = "label5";
            #endregion

            m_txtCollection = new System.Windows.Forms.TextBox[] { m_txtPass4, m_txtPass1, m_txtPass2, m_txtPass3, m_txtPass4, m_txtPass1 };

            // 
            // Scr_PassAP
            //
            this.ClientSize = ReLayout.Size(332, 133);
            this.Controls.Add(m_panPass);
            this.Controls.Add(m_panResult);
            this.Text = "Form1";

            m_tmrTime = new System.Windows.Forms.Timer();
            m_tmrTime.Enabled = true;
            m_tmrTime.Interval = 1000;
            m_tmrTime.Tick += new EventHandler(tmr_Time_Tick);
        }

        #endregion

        #region CNC加密计算
        /// <summary>
        /// 计算产生安全验证码
        /// </summary>
        /// <param name="szSerialNo">产品序列号</param>
        /// <param name="szRandomNo">随机码</param>
        /// <returns>一位数字字符</returns>
        private string CalculateCncCheckNo(string szSerialNo, string szRandomNo)
        {
            try
            {
                // An empty serial or seed yields an empty check value instead of a digit.
                if ((szSerialNo.Length == 0) || (szRandomNo.Length == 0)) { return ""; }

                string szSeed = "";

                // A 4-character seed is used whole, a 10-character seed contributes its characters
                // 5–8, and any other length over 4 its first four. A seed under 4 characters
                // leaves szSeed empty, so the modulo below divides by zero and the catch returns
                // "".
                switch (szRandomNo.Length)
                {
                    case 4:
                        szSeed = szRandomNo;
                        break;
                    case 10:
                        szSeed = szRandomNo.Substring(5, 4);
                        break;
                    default:
                        if (szRandomNo.Length > 4) { szSeed = szRandomNo.Substring(0, 4); }
                        break;
                }



                int nSum = 0;
                for (int nCount = 0; nCount < szSerialNo.Length; nCount++)
                {
                    // Multiplies each parsed serial character by a seed character, cycling through
                    // the seed. If the parsed values are 1, 2, 3 against a seed of 2s, the sum is
                    // 2+4+6 = 12.
                    nSum += Utility.IntParse(szSerialNo[nCount]) * Utility.IntParse(szSeed[nCount % szSeed.Length]);
                }

                // Keeps the last decimal digit and adds 48 to make its ASCII character, so the sum
                // of 12 becomes '2'.
                nSum = (nSum % 10) + 48;

                return Convert.ToChar(nSum).ToString();
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// 格式化工厂日期（MMDD）
        /// </summary>
        /// <param name="szInDate">日期（YYYYMMDD）</param>
        /// <returns>格式化后日期</returns>
        private string FormatFactoryDate(string szInDate)
        {
            string szResult = "";

            try
            {
                int nMonth = 0;
                int nDay = 0;

                if (szInDate.Length >= 2)
                {
                    // Takes the first two characters modulo 10 as one decimal digit.
                    nMonth = Utility.FastIntParse(szInDate.Substring(0, 2)) % 10;
                    szResult += nMonth.ToString("D1");
                }

                if (szInDate.Length >= 4)
                {
                    // Takes the next two characters modulo 13 as one hex digit. For example, input
                    // starting "1225" gives 12%10 = 2 and 25%13 = 12, so the result is "2C".
                    nDay = Utility.FastIntParse(szInDate.Substring(2, 2)) % 13;
                    szResult += nDay.ToString("X1");
                }

                return szResult;
            }
            catch
            {
                return szResult;
            }
        }

        #endregion

        #region UseTime日期格式转换
        /// <summary>
        /// 从使用起始时间开始计算结束日期
        /// </summary>
        /// <param name="nY">起始年</param>
        /// <param name="nM">起始月</param>
        /// <param name="nD">起始日</param>
        /// <param name="nYd">0A2D中第十至十二位的值，在使用时间起始年月确定的情况下，该变量才有具体数值，否则为0</param>
        /// <param name="nDeadLineTime">使用期限（小时）</param>
        /// <returns>被限制的日期</returns>
        private string UseTimeEndDay(int nY, int nM, int nD, int nYd, int nDeadLineTime)
        {
            // Month lengths indexed 0–11 with February at 28; the extra leap day is handled inside
            // the loop.
            int[] nMaxDay = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            // Converts the limit in hours to whole days, removes the nYd offset and nY*366, and
            // adds the remainder to the start day. For example, nY=124, nM=3, nD=21, nYd=0 and a
            // limit of 1089936 hours give nC=30 and nD=51.
            int nC = nDeadLineTime / 24;    //以天为单位
            nC = nC - nYd - nY * 366;       //换算成0A2D中第一至九位的值，确定起始时间的具体日
            nD += nC;

            try
            {
                // Walks forward month by month, subtracting each month's length until the day
                // fits. In the example, 51 minus April's 30 leaves 21 in month index 4, which
                // fits, so the result is 2024/5/21. A day that starts at zero or below skips the
                // loop.
                while (nD > 0)
                {
                    // On reaching month index 12, more than one remaining day moves to the next
                    // year at index 0 and removes one day; otherwise it steps back to the last day
                    // of December.
                    if (nM >= 12)
                    {
                        if (nD > 1) { nY++; nM -= 12; nD--; }
                        else { nM--; nD = nMaxDay[nM]; }
                    }

                    // The loop ends once the remaining day count fits inside the current month.
                    if (nD <= nMaxDay[nM]) { break; }

                    nD -= nMaxDay[nM];

                    // In February of a year offset divisible by 4, one further day is taken before
                    // moving on, but only when more than one day remains.
                    if ((nM == 1) && ((nY % 4) == 0))
                    {
                        if (nD > 1) { nD--; nM++; }
                    }
                    else
                    {
                        nM++;
                    }
                }

                // Repeats the year-wrap step in case the loop ended with the month index at 12.
                if (nM >= 12) { if (nD > 1) { nY++; nM -= 12; nD--; } else { nM--; nD = nMaxDay[nM]; } }

                // Converts back to a calendar year and a one-based month for the "Y/M/D" text.
                nY += 1900;
                nM++;

                return nY.ToString() + "/" + nM.ToString() + "/" + nD.ToString();
            }
            catch
            {
                // Any failure, such as an out-of-range month index, yields an empty string.
                return "";
            }

        }

        /// <summary>
        /// 把uint转化为string date
        /// </summary>
        /// <param name="nStartTime">nStartTime</param>
        /// <returns>string date</returns>
        private string GetLongToDate(uint nStartTime)
        {
            // Uses the same bit layout as SetLayout but unsigned.
            uint uiYear = (uint)((nStartTime & (0xff000000)) >> 24);
            uint uiMonth = (uint)((nStartTime & (0x00f00000)) >> 20);
            uint uiday = (uint)((nStartTime & (0x000f8000)) >> 15);
            uint Days = (uint)(nStartTime & (0x00007fff));
            // Joins the four fields with no separators, so 124, 3, 21, 0 becomes "1243210".
            return uiYear.ToString() + uiMonth.ToString() + uiday.ToString() + Days.ToString();
        }

        #endregion

        #region 密码输入框自动跳转处理
        /// <summary>
        /// nIndex is 1–4, and the wrap entries in m_txtCollection keep nIndex-1 and nIndex+1 inside
        /// the array.
        /// </summary>
        private void ProcessKeys(int nIndex, Keys keyCode)
        {
            switch (keyCode)
            {
                // Down always moves to the next box with the caret at its end; Right moves, caret
                // at start, only when the caret already sits at the end.
                case Keys.Down:
                    m_txtCollection[nIndex + 1].SelectionStart = m_txtCollection[nIndex + 1].TextLength;
                    m_txtCollection[nIndex + 1].Focus();
                    break;
                case Keys.Right:
                    if (m_txtCollection[nIndex].SelectionStart >= m_txtCollection[nIndex].TextLength)
                    {
                        m_txtCollection[nIndex + 1].SelectionStart = 0;
                        m_txtCollection[nIndex + 1].Focus();
                    }
                    break;
                case Keys.Up:
                    m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                    m_txtCollection[nIndex - 1].Focus();
                    break;
                // Left moves back only when the caret is at the start of the box; Up moves back
                // unconditionally.
                case Keys.Left:
                    if (m_txtCollection[nIndex].SelectionStart <= 0)
                    {
                        m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                        m_txtCollection[nIndex - 1].Focus();
                    }
                    break;
                case Keys.Back:
                    // Backspace at the start of boxes 2–4 deletes the last character of the
                    // previous box and continues there. Box 1 is excluded, so it never reaches box
                    // 4 through the wrap entry.
                    if ((nIndex != 1) && (m_txtCollection[nIndex].SelectionStart == 0))
                    {
                        if (m_txtCollection[nIndex - 1].TextLength > 0)
                        {
                            m_txtCollection[nIndex - 1].Text = m_txtCollection[nIndex - 1].Text.Remove(m_txtCollection[nIndex - 1].TextLength - 1, 1);
                        }
                        m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                        m_txtCollection[nIndex - 1].Focus();
                    }
                    break;
            }
        }

        private void txt_Pass1_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(1, e.KeyCode);
        }

        private void txt_Pass2_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(2, e.KeyCode);
        }
        private void txt_Pass3_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(3, e.KeyCode);
        }
        private void txt_Pass4_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(4, e.KeyCode);
        }
        
        private void ProcessTextChanged(int nIndex)
        {
            // Advances once a box holds more than three characters, so the fourth character typed
            // into box 1 moves focus to box 2. Text containing '^' stays put, and box 4 has no
            // TextChanged handler.
            if ((m_txtCollection[nIndex].Text.IndexOf('^') == -1) && (m_txtCollection[nIndex].Text.Length > 3))
            {
                m_txtCollection[nIndex + 1].Focus();
                m_txtCollection[nIndex + 1].SelectionStart = 0;
            }
        }
        private void txt_Pass1_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(1);
        }
        private void txt_Pass2_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(2);
        }
        private void txt_Pass3_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(3);
        }
        #endregion

        #region 处理Cnc通过密码解锁机台
        private void PasswordRightProcess()
        {
            try
            {
                // Swaps the result panel in front of the password panel before filling its labels.
                m_panPass.SendToBack();
                m_panResult.BringToFront();
                Height = 160;

                int start_time = Cnc.UseTime.TimeStart;
                int start_year = (int)((start_time & (0xff000000L)) >> 24);
                int start_month = (int)((start_time & (0x00f00000)) >> 20);
                int start_day = (int)((start_time & (0x000f8000)) >> 15);
                int start_days = (int)(start_time & (0x00007fff));

                DateTime sTime;

                try
                {
                    // Falls back to today when the unpacked start fields do not form a valid date.
                    sTime = new DateTime(start_year + 1900, start_month + 1, start_day);
                }
                catch
                {
                    sTime = DateTime.Now;
                }

                m_lblStartValue.Text = sTime.Year.ToString() + "/" + sTime.Month.ToString() + "/" + sTime.Day.ToString();

                if ((Cnc.UseTime.TimeSet == 0) || (Cnc.UseTime.TimeSet == -1) || (Cnc.UseTime.TimeSet == 268435455))
                {
                    m_lblEndValue.Text = ResMap.Lookup("MMI::Password::Always");
                }
                else
                {
                    m_lblEndValue.Text = UseTimeEndDay(start_year, start_month, start_day, start_days, Cnc.UseTime.TimeSet);
                }

                // The lock is cleared before the screen is unlocked. The screen is then locked
                // again after the "UseTimeInputOk" hint so the result panel stays up.
                m_bOutOfUseTime = false;
                RaiseUnLockScreen(this, null);
                RaiseChangeFenu(this, new HintEventArgs("UseTimeInputOk"));
                RaiseLockScreen(this, null);
            }
            catch
            {
            }
        }
        #endregion

        #region tmr_Time
        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            // Deadline checks run only while the machine reports it is not busy.
            if (Machine.Status.isNotBusy)
            {
                DeadLineCheck();
            }
        }


        private int DeadLineCheck()
        {
            // Once a blocking status has been shown, later ticks do nothing until
            // PasswordRightProcess clears the flag.
            if (m_bOutOfUseTime) { return 0; }

            int nStatus = Cnc.UseTime.Status;

            // Returns the handled status, with 1000 standing for any of 1000–1003. Statuses with
            // no case, and an already-raised lock, return 0 and change nothing.
            switch (nStatus)
            {
                case 1000:
                case 1001:
                case 1002:
                case 1003:
                    //硬件不匹配
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::HarewareNotMatch"));
                    return 1000;
                case 1:
                    //未初始化
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::NotInitial"));
                    return 1;
                case 2:
                    //系统时间被修改
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeModify"));
                    return 2;
                case 3:
                    //超时
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeOut"));
                    return 3;
                case 10:
                    //失效升级
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::InvalidUpgrade"));
                    return 10;
                default:
                    break;
            }

            return 0;
        }

        private void InputProcess(object sender, System.EventArgs e)
        {
            string szPass = "";

            // The key is the four boxes joined in order and upper-cased.
            szPass = (m_txtPass1.Text + m_txtPass2.Text + m_txtPass3.Text + m_txtPass4.Text);
            // Result 1 accepts the key, 2 reports a user ID error, and 0 or any other value
            // reports an input error.
            switch (Cnc.UseTime.putPassKey(szPass.ToUpper()))
            {
                case 1:
                    PasswordRightProcess();
                    break;
                case 2:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::UserIDError"), ResMap.Lookup("MMI::Password::Title"));
                    break;

	            case 0:
	            default:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputError"), ResMap.Lookup("MMI::Password::Title"));
                    break;
            }
        }

        #endregion

        #region 动作函

        /// <summary>
        /// 初始化时间更新
        /// </summary>
        private void DoSetUseTime(object sender, EventArgs e)
        {
            // The warnings are modal message boxes shown before the layout is rebuilt and the
            // screen is switched in.
            if (Cnc.UseTime.Status > 1000)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::HarewareNotMatch"), ResMap.Lookup("MMI::Password::Title"));
            }
            else if (Cnc.UseTime.Status == 10)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InvalidUpgrade"), ResMap.Lookup("MMI::Password::Title"));
            }

            SetLayout();

            RaiseSwitchScreen();

            SetChildFocus();
        }

        private void PassBoxHide(object sender, EventArgs e)
        {
            // While the use-time lock is set, every exit or OK action only re-raises the password
            // hint and stays on this screen.
            if (m_bOutOfUseTime)
            {
                RaiseChangeFenu(this, new HintEventArgs("UseTimePassword"));
                return;
            }

            RaiseBackPreScreen();
            SIPKeyBoard.Hide();
        }
        #endregion

        private void ShowUseTimeDialog(string szUseTimeStatus)
        {
            // Rebuilds the labels first, then sets the flag that stops further deadline checks.
            // Next it unlocks, shows the hint and the modal message, and finally switches back to
            // this screen with a lock.
            SetLayout();

            m_bOutOfUseTime = true;

            RaiseUnLockScreen(this, null);
            RaiseChangeFenu(this, new HintEventArgs("UseTimePassword"));
            ShowMessageBox.Show(szUseTimeStatus, ResMap.Lookup("MMI::Password::Title"));

            RaiseSwitchScreenAndLock();
            SetChildFocus();
        }

    }

}
