// Stand-in: the kernel's line graph. Draw() plots the added curves (x right, y up) scaled to the control,
// with a grid and the axis labels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCGraph : Control
    {
        private readonly List<OCCurve> m_Curves = new List<OCCurve>();
        public string XLabel = "";
        public string YLabel = "";
        public Color GraphBackColor = Color.Black;
        public Color GridLineColor = Color.White;

        public OCGraph(int nWidth, int nHeight)
        {
            Size = new Size(nWidth, nHeight);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public void AddCurve(OCCurve curve)
        {
            m_Curves.Add(curve);
        }

        public void Clear()
        {
            m_Curves.Clear();
            Invalidate();
        }

        public void Draw()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(GraphBackColor);
            Rectangle area = new Rectangle(30, 4, Math.Max(Width - 34, 1), Math.Max(Height - 24, 1));
            using (Pen grid = new Pen(GridLineColor))
            {
                for (int i = 0; i <= 4; i++)
                {
                    g.DrawLine(grid, area.Left, area.Top + area.Height * i / 4, area.Right, area.Top + area.Height * i / 4);
                    g.DrawLine(grid, area.Left + area.Width * i / 4, area.Top, area.Left + area.Width * i / 4, area.Bottom);
                }
                TextRenderer.DrawText(g, XLabel, Font, new Point(area.Right - 80, area.Bottom + 2), GridLineColor);
                TextRenderer.DrawText(g, YLabel, Font, new Point(0, 0), GridLineColor);
            }
            int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
            foreach (OCCurve c in m_Curves)
                foreach (Point p in c.DataPoints)
                {
                    minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                }
            if (minX > maxX)
                return;
            double sx = area.Width / (double)Math.Max(maxX - minX, 1);
            double sy = area.Height / (double)Math.Max(maxY - minY, 1);
            foreach (OCCurve c in m_Curves)
            {
                if (c.DataPoints.Count < 2)
                    continue;
                Point[] pts = new Point[c.DataPoints.Count];
                for (int i = 0; i < pts.Length; i++)
                    pts[i] = new Point(area.Left + (int)((c.DataPoints[i].X - minX) * sx), area.Bottom - (int)((c.DataPoints[i].Y - minY) * sy));
                using (Pen pen = new Pen(c.LineColor, c.LineWidth))
                    g.DrawLines(pen, pts);
            }
        }
    }
}
