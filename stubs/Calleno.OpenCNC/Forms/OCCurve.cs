// Stand-in: one curve of the kernel's graph controls (OCGraph, OCBallBar): colour, title, line width, points.
using System.Collections.Generic;
using System.Drawing;

namespace Calleno.OpenCNC.Forms
{
    public class OCCurve
    {
        public readonly Color LineColor;
        public readonly string Title;
        public readonly float LineWidth;
        public List<Point> DataPoints = new List<Point>();

        public OCCurve(Color lineColor, string szTitle, float fLineWidth)
        {
            LineColor = lineColor;
            Title = szTitle;
            LineWidth = fLineWidth;
        }
    }
}
