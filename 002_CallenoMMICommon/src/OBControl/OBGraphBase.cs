/*
 * Draws a control through an off-screen bitmap. Subclasses render into gxOff, and OnPaint adds the
 * chosen border on top, then copies the bitmap to the screen in one DrawImage call. ChangeLayout
 * creates the bitmap and its Graphics, and rebuilds them when the control size changes, so it must
 * run before the first paint. The background is erased only on the first paint unless
 * m_bDrawBackgnd is set again.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    public class OBGraphBase : Control
    {
        /// <summary>
        /// Drawing surface over m_bmpOff. It stays null until ChangeLayout runs.
        /// </summary>
        protected Graphics gxOff;

        #region Variables Definition
        private Bitmap m_bmpOff;
        private int m_nWidth;
        private int m_nHeight;
        private BorderStyle m_BorderStyle;
        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; Refresh(); }
        }

        protected Pen m_SelPen = new Pen(Color.Blue);
        protected SolidBrush m_ForeBrush = new SolidBrush(Color.Black);
        protected SolidBrush m_SelForeBrush = new SolidBrush(Color.White);
        protected SolidBrush m_SelBackBrush = new SolidBrush(Color.Blue);
        protected SolidBrush m_BackBrush = new SolidBrush(Color.White);

        protected bool m_bDrawBackgnd = true;
        #endregion
        #region Public Functions
        /// <summary>
        /// Records the starting size so that ChangeLayout can tell later whether the control has
        /// been resized.
        /// </summary>
        public OBGraphBase()
        {
            m_nWidth = Width;
            m_nHeight = Height;
        }
        /// <summary>
        /// Invalidating first marks the whole client area dirty, so base.Refresh repaints it right
        /// away rather than only the regions already invalid.
        /// </summary>
        public override void Refresh()
        {
            Invalidate();
            base.Refresh();
        }
        #endregion
        #region Protected Functions
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            Refresh();
            base.OnParentChanged(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // After the first erase the flag is cleared, so later paints leave the background
            // alone and the blitted bitmap covers it. A subclass sets the flag to true to force
            // one more erase.
            if (m_bDrawBackgnd)
            {
                base.OnPaintBackground(e);
                m_bDrawBackgnd = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Each paint resets the pen to ForeColor, because the Fixed3D branch leaves it set to
            // BackColor.
            if (m_SelPen != null)
            {
                m_SelPen.Color = ForeColor;
            }

            Rectangle rct = new Rectangle(0, 0, Width, Height);

            #region Fixed Border
            if (m_BorderStyle == BorderStyle.FixedSingle)
            {
                m_SelPen.Color = Color.Black;
                gxOff.DrawRectangle(m_SelPen, rct.X, rct.Y, rct.Width - 1, rct.Height - 1);
                m_SelPen.Color = ForeColor;
            }
            #endregion

            #region Fixed 3D
            // Three outlines are drawn in turn: white, then black at the full rectangle, then gray
            // inset by one pixel.
            if (m_BorderStyle == BorderStyle.Fixed3D)
            {
                m_SelPen.Color = Color.White;
                gxOff.DrawRectangle(m_SelPen, rct.X, rct.Y, rct.Width - 1, rct.Height - 1);
                m_SelPen.Color = Color.Black;
                gxOff.DrawRectangle(m_SelPen, rct);
                m_SelPen.Color = Color.Gray;
                gxOff.DrawRectangle(m_SelPen, rct.X + 1, rct.Y + 1, rct.Width - 3, rct.Height - 3);
                m_SelPen.Color = BackColor;
            }
            #endregion

            // Source and destination are the same full-size rectangle, so the bitmap is copied
            // one-to-one at pixel scale.
            e.Graphics.DrawImage(m_bmpOff, rct, rct, GraphicsUnit.Pixel);
            base.OnPaint(e);
        }

        protected virtual void ChangeLayout()
        {
            // Nothing is done only when the size is unchanged and a bitmap already exists. The
            // first call still builds the bitmap, because m_bmpOff starts null.
            if (m_nWidth == Width && m_nHeight == Height)
            {
                if (m_bmpOff != null)
                    return;
            }
            else
            {
                m_nWidth = Width;
                m_nHeight = Height;
            }

            // Disposes the old bitmap before replacing it, so a resize does not leave it holding
            // its image memory.
            if (m_bmpOff != null)
            {
                m_bmpOff.Dispose();
                m_bmpOff = null;
            }

            m_bmpOff = new Bitmap(Width, Height);
            gxOff = Graphics.FromImage(m_bmpOff);
        }
        #endregion
    }
}
