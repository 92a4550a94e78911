// Stand-in: the kernel's soft input panel control. No input-method window exists here: the panel's
// place, whether it is shown and whether the controller's own input method is the current one are kept.
namespace Calleno.OpenCNC
{
    public static class CallenoSIP
    {
        private static int m_nLeft;
        private static int m_nTop;
        private static bool m_bShown;
        private static bool m_bCallenoIM;

        public static void SetIMPos(int nLeft, int nTop)
        {
            m_nLeft = nLeft;
            m_nTop = nTop;
        }

        public static void ShowIM(bool bShow)
        {
            m_bShown = bShow;
        }

        /// <summary>Shows the panel if it is hidden and hides it if it is shown.</summary>
        public static void SwitchIM()
        {
            m_bShown = !m_bShown;
        }

        public static void SetCurrentIMToCalleno()
        {
            m_bCallenoIM = true;
        }
    }
}
