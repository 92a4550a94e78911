// Stand-in: the kernel's ball-bar (circularity) graph. The curve's points are positions around the centre
// (0,0): AverageRadius is their mean distance from it, RoundNess the spread (largest less smallest) and
// Resolution the radial deviation that one grid ring stands for (ZoomIn halves it, ZoomOut doubles it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCBallBar : Control
    {
        private readonly List<OCCurve> m_Curves = new List<OCCurve>();
        private double m_dResolution = 1.0;
        public string XLineTitle = "";
        public string YLineTitle = "";
        public Color GraphBackColor = Color.Black;
        public Color GridLineColor = Color.White;
        public Color CircleColor = Color.White;

        public OCBallBar(int nWidth, int nHeight)
        {
            Size = new Size(nWidth, nHeight);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public double Resolution
        {
            get { return m_dResolution; }
        }

        public double AverageRadius
        {
            get
            {
                double sum = 0;
                int n = 0;
                foreach (OCCurve c in m_Curves)
                    foreach (Point p in c.DataPoints)
                    {
                        sum += Radius(p);
                        n++;
                    }
                return n == 0 ? 0 : sum / n;
            }
        }

        public double RoundNess
        {
            get
            {
                double min = double.MaxValue, max = double.MinValue;
                foreach (OCCurve c in m_Curves)
                    foreach (Point p in c.DataPoints)
                    {
                        min = Math.Min(min, Radius(p));
                        max = Math.Max(max, Radius(p));
                    }
                return min > max ? 0 : max - min;
            }
        }

        private static double Radius(Point p)
        {
            return Math.Sqrt((double)p.X * p.X + (double)p.Y * p.Y);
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

        public void ZoomIn()
        {
            m_dResolution /= 2;
            Invalidate();
        }

        public void ZoomOut()
        {
            m_dResolution *= 2;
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
            int cx = Width / 2, cy = Height / 2, r = Math.Min(cx, cy) - 20;
            using (Pen grid = new Pen(GridLineColor))
            using (Pen circle = new Pen(CircleColor))
            {
                g.DrawLine(grid, 0, cy, Width, cy);
                g.DrawLine(grid, cx, 0, cx, Height);
                for (int i = 1; i <= 4; i++)
                    g.DrawEllipse(i == 2 ? circle : grid, cx - r * i / 4, cy - r * i / 4, r * i / 2, r * i / 2);
                TextRenderer.DrawText(g, XLineTitle, Font, new Point(Width - 30, cy + 2), GridLineColor);
                TextRenderer.DrawText(g, YLineTitle, Font, new Point(cx + 2, 2), GridLineColor);
            }
            // The average radius sits on the middle ring; each ring out or in is one Resolution of deviation.
            double avg = AverageRadius;
            foreach (OCCurve c in m_Curves)
            {
                if (c.DataPoints.Count < 2)
                    continue;
                Point[] pts = new Point[c.DataPoints.Count];
                for (int i = 0; i < pts.Length; i++)
                {
                    Point p = c.DataPoints[i];
                    double rad = Radius(p);
                    double shown = r / 2.0 + (rad - avg) / m_dResolution * r / 4.0;
                    double k = rad == 0 ? 0 : shown / rad;
                    pts[i] = new Point(cx + (int)(p.X * k), cy - (int)(p.Y * k));
                }
                using (Pen pen = new Pen(c.LineColor, c.LineWidth))
                    g.DrawLines(pen, pts);
            }
        }
    }
}
