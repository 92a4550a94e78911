/*
 * Shows an image in a fixed 482 by 316 picture box, placed over a browser control that fills the
 * screen and shows an XML page whose query caption comes from the resource map. The constructor
 * loads the screen, and On_Init builds the two controls. On_Show and SetPicturePath assume On_Init
 * has already run. OnResize keeps the browser sized to the client area.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_PreviewPic : ScreenBase
    {
        Calleno.OpenCNC.Forms.OCBrowser m_ocbMsg;
        private PictureBox m_PreviewPic;

        public Scr_PreviewPic()
        {
            ScreenName = "Scr_PreviewPic";
            LoadScreen();

        }
        //--------------------------------------------------
        // Methods
        //--------------------------------------------------
        public override void On_Init()
        {
            // Once the screen counts as loaded, the controls are not built and added a second
            // time.
            if (isLoaded)
            {
                return;
            }
            m_ocbMsg = new Calleno.MMICommon.OBControl.OB_Extension();
            m_PreviewPic = new PictureBox();
            {
                m_PreviewPic.Left = 150;
                m_PreviewPic.Top = 105;
                m_PreviewPic.Width = 482;
                m_PreviewPic.Height = 316;
            }
            // WinForms draws lower Controls indexes in front, so adding the picture box first
            // keeps it above the full-size browser added next.
            this.Controls.Add(m_PreviewPic);
            this.Controls.Add(m_ocbMsg);

            m_ocbMsg.HStretch = ReLayout.HStretch;
            m_ocbMsg.VStretch = ReLayout.VStretch;
            m_ocbMsg.Location = new Point(0, 0);
            // This size is taken before ClientSize changes on the next lines. That change raises
            // OnResize, which fits the browser to the client rectangle now that m_ocbMsg is set.
            m_ocbMsg.Size = new Size(this.Width, this.Height);
            m_ocbMsg.BorderStyle = BorderStyle.None;
            this.ClientSize = ReLayout.Size(800, 470);
            m_ocbMsg.LoadPage(Paths.Res.RePath("\\Common\\AppData\\CheckBootPicSuccess.xml"), true);
            // This is written after LoadPage so that it reaches the page just loaded.
            m_ocbMsg.ComponentProperty["Lab_QueryMsg.Caption"] = Calleno.OpenCNC.ResMap.Lookup("MMI::UpdateBootPic::QueryUpdateBootPic");



        }
        public override void On_Show()
        {
            m_ocbMsg.Focus();
        }
        public void SetPicturePath(string szPathName)
        {
            // Call this only after On_Init has created the picture box. The path must name a
            // readable image file, or the Bitmap constructor throws.
            // The native image loader takes the path with the system's separator.
            Bitmap m_Bmp = new Bitmap(szPathName.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            m_PreviewPic.Image = m_Bmp;
            // StretchImage scales the bitmap to the box's size whatever its aspect ratio.
            m_PreviewPic.SizeMode = PictureBoxSizeMode.StretchImage;
        }
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            // OnResize can run before On_Init has created the browser, so a null field is skipped.
            if (m_ocbMsg != null)
            {
                m_ocbMsg.Location = new Point(rect.X, rect.Y);
                m_ocbMsg.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }
    }
}
