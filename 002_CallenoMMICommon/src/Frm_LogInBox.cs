/*
 * Modal login dialog with a user-name drop-down and a password box, built in code and driven
 * mainly from the keyboard. InitAndShowDialog fills the name list, switches the function key bar
 * to OK/Cancel while the dialog is open, and returns how the dialog closed; UserName and UserPwd
 * are read afterwards. Keys are handled in two layers. Form-level handlers see every key first and
 * pass it on to MMIApi and the static hooks. The input controls act on key release, moving focus,
 * opening the list or closing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using SYMERIX.OpenInstaller.Utility;

namespace Calleno.MMICommon
{
   public class Frm_LogInBox : System.Windows.Forms.Form
    {

        /// <summary>
        /// Static hooks shared by every instance, invoked on each mouse move or key press when they
        /// are set.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc = null;
        public static CustomApi.KeyHandler KeyHandlerProc = null;
        /// <summary>
        /// Used to inject a key press through the Windows CE core library, here F4 to open the name
        /// list.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);


        System.Windows.Forms.Label m_lblPrompt;

        System.Windows.Forms.Label m_lblName;
        System.Windows.Forms.Label m_lblPassword;

        System.Windows.Forms.ComboBox m_cbxNameList;
        System.Windows.Forms.TextBox m_txtPassword;

        System.Windows.Forms.Button m_btnOk;

        /// <summary>
        /// Records whether Return has opened the name list; each Return toggles it, and
        /// InitAndShowDialog resets it.
        /// </summary>
        private bool m_bCombBoxDropped;
        /// <summary>
        /// Set when either input receives a key press and cleared by their key-up handlers, so a
        /// release whose press those inputs did not see, such as a key still held when the dialog
        /// opens, is ignored.
        /// </summary>
        private bool m_iskeyDownOnly= false;


        public Frm_LogInBox()
        {

            this.KeyPreview = true; //驅動Key_Down與Key_Up事件
            // Because KeyPreview is on, these form handlers run before the focused control's own
            // handlers.
            this.MouseMove += new MouseEventHandler(SpecialLogInBox_MouseMove);
            this.KeyDown += new KeyEventHandler(SpecialLogInBox_KeyDown);
            this.KeyUp += new KeyEventHandler(SpecialLogInBox_KeyUp);

            //  Label :"請輸入使用者名稱及密碼" 

            this.m_lblPrompt = new System.Windows.Forms.Label();

            // Positions and sizes are given in base coordinates and passed through ReLayout, while
            // fonts scale with ScreenStretch; for example, 12 pt at a stretch of 1.5 becomes 18
            // pt.
            this.m_lblPrompt.Location = Calleno.MMICommon.Tools.ReLayout.Point(30, 20);

            this.m_lblPrompt.Size = Calleno.MMICommon.Tools.ReLayout.Size(270, 28);

            this.m_lblPrompt.Font = new Font(MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);

            this.m_lblPrompt.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::PromptChooseNamePwd");
            this.Controls.Add(this.m_lblPrompt);

            // Label : "名稱"
            this.m_lblName = new System.Windows.Forms.Label();
            this.m_lblName.Location = Calleno.MMICommon.Tools.ReLayout.Point(35, 62);

            this.m_lblName.Size = Calleno.MMICommon.Tools.ReLayout.Size(60, 28);

            this.m_lblName.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_lblName.Font = new Font(MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);
            this.m_lblName.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Name");
            this.Controls.Add(this.m_lblName);

            // Label : "密碼"
            this.m_lblPassword = new System.Windows.Forms.Label();
            this.m_lblPassword.Location = Calleno.MMICommon.Tools.ReLayout.Point(35, 102);

            this.m_lblPassword.Size = Calleno.MMICommon.Tools.ReLayout.Size(60, 28);

            this.m_lblPassword.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_lblPassword.Font = new Font(MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);
            this.m_lblPassword.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Password");

            this.Controls.Add(this.m_lblPassword);

            // Password Edit Box
            this.m_txtPassword = new System.Windows.Forms.TextBox();
            this.m_txtPassword.Location = Calleno.MMICommon.Tools.ReLayout.Point(100, 100);

            this.m_txtPassword.Size = Calleno.MMICommon.Tools.ReLayout.Size(190, 28);

            this.m_txtPassword.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.m_txtPassword.Font = new Font( MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            // The password box and the combo share Input_KeyDown for arming, and each has its own
            // key-up handler.
            this.m_txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Input_KeyDown);
            this.m_txtPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_tbx_Password_KeyUp);
            this.m_txtPassword.PasswordChar = '*';
            this.Controls.Add(this.m_txtPassword);


            // Combobox : 使用者名稱
            this.m_cbxNameList = new System.Windows.Forms.ComboBox();
            this.m_cbxNameList.Location = Calleno.MMICommon.Tools.ReLayout.Point(100, 60);

            this.m_cbxNameList.Size = Calleno.MMICommon.Tools.ReLayout.Size(190, 28);

            this.m_cbxNameList.TabIndex = 1;
            this.m_cbxNameList.Font = new Font(MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);
            this.m_cbxNameList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Input_KeyDown);
            this.m_cbxNameList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_cbx_NameList_KeyUp);

            // DropDownList allows only listed entries, so UserName is the text of the selected
            // item.
            this.m_cbxNameList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Controls.Add(this.m_cbxNameList);

            // Button : 確定
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_btnOk.Location = Calleno.MMICommon.Tools.ReLayout.Point(220, 140);

            this.m_btnOk.Size = Calleno.MMICommon.Tools.ReLayout.Size(70, 25);

            this.m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
            this.m_btnOk.Font = new Font(MMIConfig.ProgFontType, 10f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);
            // Left out of the Tab order; it is used by clicking, while Return or F1 give the same
            // result from the keyboard.
            this.m_btnOk.TabStop = false;
            this.m_btnOk.Click += new System.EventHandler(this.m_btn_Ok_Click);
            this.Controls.Add(this.m_btnOk);

            this.Location = Calleno.MMICommon.Tools.ReLayout.Point(230, 150);
            this.Size = Calleno.MMICommon.Tools.ReLayout.Size(320, 200);
            this.Font = new Font(MMIConfig.ProgFontType, 12f * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);

            this.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::TitleLogIn");

            this.MinimizeBox = false;
            this.MaximizeBox = false;


        }

        /// <summary>
        /// Read after the dialog closes; the password is returned exactly as typed.
        /// </summary>
        public String UserName { get { return this.m_cbxNameList.Text; } }
        public String UserPwd { get { return this.m_txtPassword.Text; } }

        public DialogResult InitAndShowDialog()
        {
            this.m_bCombBoxDropped = false;
            // Clears the previous password and names so each showing starts fresh.
            this.m_txtPassword.Text = "";
            this.m_cbxNameList.Items.Clear();
            this.m_cbxNameList.Items.Add("U"); // 儲存Key值提示

            List<string> szList = AuthoManager.GetEndUserNameList();
            for (int i = 0; i < szList.Count; i++)
            {
                // Names containing "SAMPLE", matched case-sensitively, are not offered.
                if (szList[i].IndexOf("SAMPLE") < 0)
                    this.m_cbxNameList.Items.Add(szList[i]);
            }
            // Index 0 is the fixed first item, so that item is preselected rather than a user
            // name.
            this.m_cbxNameList.SelectedIndex = 0;
            this.m_txtPassword.Focus();
            // If present, the function key bar shows the OK/Cancel set only while the modal dialog
            // runs and is switched to ".." afterwards.
            if (CustomApi.Fbr_FunctionKey != null)
                CustomApi.Fbr_FunctionKey.LinkTo("OkCancel");
            DialogResult Result = this.ShowDialog();

            if (CustomApi.Fbr_FunctionKey != null)
                CustomApi.Fbr_FunctionKey.LinkTo("..");

            return Result;
        }

        void Input_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking Down as handled keeps the combo from changing its selection by itself, so
            // m_cbx_NameList_KeyUp alone decides whether Down moves focus or advances the list.
            if (e.KeyCode == System.Windows.Forms.Keys.Down)
                e.Handled = true;
            this.m_iskeyDownOnly = true;
        }

        private void m_cbx_NameList_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.m_iskeyDownOnly == true)
            {
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Return:
                        if (this.m_bCombBoxDropped == false)
                        {
                            this.m_bCombBoxDropped = true;
                            // The injected F4 opens the focused combo's drop-down; the next Return
                            // only clears the flag.
                            keybd_event((byte)CustomApi.VK.VK_F4, (byte)0, 0, 0);
                        }
                        else
                            this.m_bCombBoxDropped = false;

                        break;
                    case System.Windows.Forms.Keys.Escape:
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;

                    case Keys.Down:	//VK_KEY_SDOWN
                        if (m_bCombBoxDropped == false)
                            this.m_txtPassword.Focus();
                        else
                        {
                            // Stops at the last item instead of wrapping around.
                            if (this.m_cbxNameList.SelectedIndex + 1 < this.m_cbxNameList.Items.Count)
                                this.m_cbxNameList.SelectedIndex++;
                        }
                        break;
                    case Keys.F1:	//VK_KEY_F1: // 取代FBR軟體確認鍵 (功能同Ok)
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                    case Keys.F2:	//VK_KEY_F2: // 取代FBR軟體取消鍵 (功能同Cancel)
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;
                    default:
                        break;
                }
                this.m_iskeyDownOnly = false;
            }
        }

        /// <summary>
        /// Return and F1 accept, F2 and Escape cancel, and Up moves focus back to the name list.
        /// </summary>
        private void m_tbx_Password_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.m_iskeyDownOnly == true)
            {
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Return:
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                    case Keys.F1:	//VK_KEY_F1: // 取代FBR軟體確認鍵 (功能同Ok)
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                    case Keys.F2:	//VK_KEY_F2: // 取代FBR軟體取消鍵 (功能同Cancel)
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;
                    case System.Windows.Forms.Keys.Up:
                        this.m_cbxNameList.Focus();
                        break;		//VK_KEY_SUP
                    case System.Windows.Forms.Keys.Escape:
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;
                    default:
                        break;
                }
                this.m_iskeyDownOnly = false;
            }
        }

        /// <summary>
        /// Mouse equivalent of Return or F1.
        /// </summary>
        private void m_btn_Ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        void SpecialLogInBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseHandlerProc != null)
                MouseHandlerProc.Invoke();
        }

        void SpecialLogInBox_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyCode excludes modifier bits, so a letter or digit typed with Shift, Ctrl or Alt
            // also sets the flag.
            if ((int)e.KeyCode >= (int)Keys.A && (int)e.KeyCode <= (int)Keys.Z ||
                (int)e.KeyCode >= (int)Keys.D0 && (int)e.KeyCode <= (int)Keys.D9 ||
                (int)e.KeyCode >= (int)Keys.NumPad0 && (int)e.KeyCode <= (int)Keys.NumPad9)
            {
                // Records in MMIApi that a letter or digit was typed; the flag is not cleared
                // anywhere in this form.
                MMIApi.bProtectOPLogPostKeydown = true;
            }

            // The key code compared here, built from two Keys values, resets the CNC directly from
            // within the dialog, before MMIApi sees the key.
            if ((Keys)e.KeyCode == (Keys.NumPad9 | Keys.F17))
            {
                Calleno.OpenCNC.Cnc.ResetCNC();
            }

            // Every key press, after the checks above, goes to the common capture and then to the
            // static hook.
            MMIApi.CaptureForm_KeyDown(sender, e);

            if (KeyHandlerProc != null)
                KeyHandlerProc.Invoke();
        }

        void SpecialLogInBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Releases are forwarded too, so MMIApi receives both the press and the release of
            // each key.
            MMIApi.CaptureForm_KeyUp(sender, e);
        }
    }
}
