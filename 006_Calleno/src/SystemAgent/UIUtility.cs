/*
 * Scales layout and fonts from an 800 by 600 design size to the primary screen, and holds the
 * shared fonts and colors. The scale factors only ever shrink: in any direction where the screen
 * exceeds the design size, the factor stays 1. The pages take their fonts from _Font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SystemAgent
{
    class UIUtility
    {
        public UIUtility()
        { }

        public class _Screen
        {
            public static float HScale
            {
                get
                {
                    // E.g. a width of 640 gives 0.8, so on a 640 by 480 screen AutoSize(100, 50)
                    // returns 80 by 40; the int casts drop any fraction.
                    if (Screen.PrimaryScreen.Bounds.Width <= 800)
                    {
                        return (Screen.PrimaryScreen.Bounds.Width / 800.0f);
                    }
                    else
                    {
                        return 1.0f;
                    }
                }
            }

            public static float VScale
            {
                get
                {
                    if (Screen.PrimaryScreen.Bounds.Height <= 600)
                    {
                        return (Screen.PrimaryScreen.Bounds.Height / 600.0f);
                    }
                    else
                    {
                        return 1.0f;
                    }
                }
            }

            public static Size AutoSize(int nWidth, int nHeight)
            {
                nWidth = (int)(nWidth * HScale);
                nHeight = (int)(nHeight * VScale);

                Size rSize = new Size(nWidth, nHeight);
                return rSize;
            }

            public static Point AutoLocation(int nLocationX, int nLocationY)
            {
                nLocationX = (int)(nLocationX * HScale);
                nLocationY = (int)(nLocationY * VScale);

                Point rPt = new Point(nLocationX, nLocationY);
                return rPt;
            }
        }

        public class _Font
        {
            public static float FontScale
            {
                get
                {
                    // Takes the smaller of the two factors so text fits in both directions; a 640
                    // by 600 screen gives 0.8.
                    return ((_Screen.HScale < _Screen.VScale) ? _Screen.HScale : _Screen.VScale);
                }
            }

            /// <summary>
            /// These are built once, when _Font is first used, so they keep the scale of the screen
            /// at that moment.
            /// </summary>
            public static readonly Font Arial_11 = new Font("Arial", FontScale * 11f, FontStyle.Regular);
            public static readonly Font Arial_12 = new Font("Arial", FontScale * 12f, FontStyle.Regular);
            public static readonly Font Arial_12B = new Font("Arial", FontScale * 12f, FontStyle.Bold);
            public static readonly Font Arial_14 = new Font("Arial", FontScale * 14f, FontStyle.Regular);
            public static readonly Font Arial_18 = new Font("Arial", FontScale * 18f, FontStyle.Bold);
        }

        public class _Color
        {
            public static readonly Color Back = System.Drawing.Color.FromArgb(0, 0, 110);
            public static readonly Color PageBack = System.Drawing.Color.WhiteSmoke;
            public static readonly Color ButtonBack = System.Drawing.Color.FromArgb(150, 150, 170);
            public static readonly Color CheckBoxFocus = System.Drawing.Color.Gold;
        }
    }
}
