/*
 * Scales design-time coordinates and sizes to the current screen by multiplying them by horizontal
 * and vertical stretch factors and truncating to int. ScreenStretchType picks the factors: any
 * nonzero value uses the layout factors, and zero uses the screen factors.
 */
using System;
using System.Windows;


namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// 因應各專案重新調整 LAYOUT用
    /// </summary>
    public class ReLayout
    {
        public static System.Drawing.Point Point
            (
            int x,
            int y
            )
        {
            // Results are truncated, not rounded: x 101 with an HStretch of 1.25 gives 126.
            return new System.Drawing.Point((int)(x * HStretch),
                                            (int)(y * VStretch));
        }

        public static System.Drawing.Size Size
            (
            int w,
            int h
            )
        {
            return new System.Drawing.Size((int)(w * HStretch),
                                            (int)(h * VStretch));
        }

        /// <summary>
        /// Both factors are read from MMIConfig on every call, so a change there applies to the
        /// next Point or Size call.
        /// </summary>
        public static Double HStretch
        {
            get
            {
                if (MMIConfig.ScreenStretchType != 0)
                {
                    return MMIConfig.LayoutHStretch;
                }
                else
                {
                    return MMIConfig.ScreenHStretch;
                }
            }
        }

        public static Double VStretch
        {
            get
            {
                if (MMIConfig.ScreenStretchType != 0)
                {
                    return MMIConfig.LayoutVStretch;
                }
                else
                {
                    return MMIConfig.ScreenVStretch;
                }
            }
        }
    }
}
