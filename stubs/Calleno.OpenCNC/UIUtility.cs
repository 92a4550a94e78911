// Stand-in: the kernel's UI helpers: fonts scaled to the screen against an 800x600 design.
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC
{
    /// <summary>
    /// Scales two Arial fonts by the smaller of screen width/800 and height/600, capped at 1;
    /// 640x480 gives 0.8.
    /// </summary>
    public class UIUtility
    {
        public class _Font
        {
            private static float FontScale
            {
                get
                {
                    float fH = Screen.PrimaryScreen.Bounds.Width <= 800 ? Screen.PrimaryScreen.Bounds.Width / 800.0f : 1.0f;
                    float fV = Screen.PrimaryScreen.Bounds.Height <= 600 ? Screen.PrimaryScreen.Bounds.Height / 600.0f : 1.0f;
                    return fH < fV ? fH : fV;
                }
            }

            public static readonly Font Arial_12 = new Font("Arial", FontScale * 12f, FontStyle.Regular);
            public static readonly Font Arial_14 = new Font("Arial", FontScale * 14f, FontStyle.Regular);
        }
    }
}
