/*
 * Holds a four-part version number and builds its display text once, in the constructor; the
 * properties only return the stored values.
 */
using System;

namespace Calleno.MMICommon.NKVersionClass
{
    public class NKVersion
    {
        private Int32 m_nMajorVer = 0;
        private Int32 m_nMinorVer = 0;
        private Int32 m_nRelVer = 0;
        private Int32 m_nTestVer = 0;
        private String m_szVersion = null;

        //建構式
        public NKVersion(Int32 nMajorVer, Int32 nMinorVer, Int32 nRelVer, Int32 nTestVer)
        {
            m_nMajorVer = nMajorVer;
            m_nMinorVer = nMinorVer;
            m_nRelVer = nRelVer;
            m_nTestVer = nTestVer;
            // Convert.ToBoolean treats any nonzero number as true, so a test or release number of
            // 0 leaves that part out of the text.
            Boolean bBeta = Convert.ToBoolean(m_nTestVer);
            Boolean bRelease = Convert.ToBoolean(m_nRelVer);
            // Offsets from character code 65, so release 1 gives 'A', 2 gives 'B' and so on.
            Char cRelease = (Char)(m_nRelVer - 1 + 65);

            String szMajorVer = m_nMajorVer.ToString();
            String szMinorVer = m_nMinorVer.ToString();
            String szRelVer = bRelease ? cRelease.ToString() : "";
            String szTestVer = bBeta ? ("(Beta" + m_nTestVer.ToString() + ")") : "";
            // Example: (3, 1, 2, 4) gives "3.1B (Beta4)", while (3, 1, 0, 0) gives "3.1 ", keeping
            // the space even when no beta part follows.
            m_szVersion = szMajorVer + "." + szMinorVer + szRelVer + " " + szTestVer;
        }
        #region --- Properties ---
        public Int32 Major
        {
            get { return m_nMajorVer; }
        }
        public Int32 Minor
        {
            get { return m_nMinorVer; }
        }
        public Int32 Release
        {
            get { return m_nRelVer; }
        }
        public Int32 Test
        {
            get { return m_nTestVer; }
        }
        public String Text
        {
            get { return m_szVersion; }
        }
        #endregion
    }
}
