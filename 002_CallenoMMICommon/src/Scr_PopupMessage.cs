/*
 * Shows a single text message in a white popup without a close button; callers change the text
 * through UpdateMessage.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Calleno.MMICommon
{
    /// <summary>
    /// MMI 畫面
    /// </summary>
    public class Scr_PopupMessage : ScreenBase
    {
        Label Lab_Message;

        //===============================================================
        /// <summary>
        /// 建構子
        /// </summary>
        public Scr_PopupMessage()
        {
            CreateScreen();
        }

        public void UpdateMessage(string szMessage)
        {
            Lab_Message.Text = szMessage;
            // Update paints the new text at once, so it appears even if the caller keeps the UI
            // thread busy afterwards.
            this.Update();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();

            // A resize can arrive before CreateScreen has created the label, hence the null check.
            if (Lab_Message != null)
            {
                // Example: with ScreenStretch 1.0 and a client rectangle at 0,0 of 600 by 194, the
                // label goes to (10, 77) with a size of 590 by 204.
                Lab_Message.Location = new Point(
                    ClientRect.X + (int)(10 * MMIConfig.ScreenStretch),
                    ClientRect.Y + ClientRect.Height / 2 - (int)(20 * MMIConfig.ScreenStretch));
                Lab_Message.Size = new Size(ClientRect.Width - (int)(10 * MMIConfig.ScreenStretch),
                    ClientRect.Height + (int)(10 * MMIConfig.ScreenStretch));
            }

            base.OnResize(e);
        }

        private void CreateScreen()
        {
            CloseButtonVisible = false;
            SetPopupbase(true);

            Lab_Message = new Label();
            Lab_Message.Location = Tools.ReLayout.Point(0, 0);
            Lab_Message.Size = Tools.ReLayout.Size(600, 216);
            Lab_Message.BackColor = Color.White;
            Lab_Message.ForeColor = Color.Black;
            Lab_Message.Font = new Font(MMIConfig.DefAppFontType,
                12.0f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            this.BackColor = Color.White;
            this.ClientSize = Tools.ReLayout.Size(600, 194);
            this.Controls.Add(Lab_Message);
        }
    }
}
