/*
 * Full-screen black borderless form that shows one message on a grey band framed by a pale yellow
 * line. The label text is copied from m_szMessage during InitializeComponent, so the constructor
 * taking a message must assign it first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class frmReboot : Form
    {
        private Label m_Lab_Message;
        private String m_szMessage = ResMap.Lookup("MMI::Setup::ImgUpgrade::ShutDownRestart");

        public frmReboot()
        {
            InitializeComponent();
        }

        public frmReboot(String szDialogMessage)
        {
            m_szMessage = szDialogMessage;
            InitializeComponent();
        }

        /// <summary>
        /// The border sits one pixel outside the band. On an 800 by 600 screen at 0,0, the band is
        /// 701 by 151 at (49, 266), and the label at y 315 falls inside it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            //background
            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(128, 128, 128)),
                                        Location.X + 50 - 1,
                                        (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height - 50) / 2 - 9,
                                        Screen.PrimaryScreen.Bounds.Width - 100 + 1,
                                        151);

            //border
            e.Graphics.DrawRectangle(new Pen(Color.FromArgb(255, 255, 180)),
                                        Location.X + 50 - 2,
                                        (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height - 50) / 2 - 10,
                                        Screen.PrimaryScreen.Bounds.Width - 100 + 2,
                                        152);
        }

        private void InitializeComponent()
        {
            StartPosition = FormStartPosition.Manual;
            Location = new Point(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y);
            Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            BackColor = Color.FromArgb(0, 0, 0);
            FormBorderStyle = FormBorderStyle.None;
            Visible = false;
            KeyPreview = true;

            m_Lab_Message = new Label();
            m_Lab_Message.Text = m_szMessage;
            m_Lab_Message.Location = new Point(Location.X + 100,
                                                (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height + 30) / 2);
            m_Lab_Message.Size = new Size(Screen.PrimaryScreen.Bounds.Width - 200, 50);
            m_Lab_Message.TextAlign = ContentAlignment.TopLeft;
            m_Lab_Message.BackColor = Color.FromArgb(128, 128, 128);
            m_Lab_Message.Font = new Font("Arial", 16 * MMIConfig.FontStretch, FontStyle.Regular);
            m_Lab_Message.ForeColor = Color.FromArgb(255, 255, 180);
            m_Lab_Message.Visible = true;
            Controls.Add(m_Lab_Message);
        }
    }
}
