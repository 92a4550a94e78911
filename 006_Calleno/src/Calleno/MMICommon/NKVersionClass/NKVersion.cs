/*
 * Holds a four-part version number and builds its display text once in the constructor; the
 * properties return the stored values unchanged.
 */
using System;

namespace Calleno.MMICommon.NKVersionClass
{
    public class NKVersion
    {
        private int m_nMajorVer;
        private int m_nMinorVer;
        private int m_nRelVer;
        private int m_nTestVer;
        private string m_szVersion;

        public NKVersion(int nMajorVer, int nMinorVer, int nRelVer, int nTestVer)
        {
            m_nMajorVer = nMajorVer;
            m_nMinorVer = nMinorVer;
            m_nRelVer = nRelVer;
            m_nTestVer = nTestVer;

            bool bTest = Convert.ToBoolean(m_nTestVer);
            bool bRelease = Convert.ToBoolean(m_nRelVer);
            // A nonzero release becomes a letter counted from A, so 1 gives "A" and 2 gives "B";
            // zero adds no letter, because Convert.ToBoolean is false only for 0.
            char cRelease = (char)('A' + m_nRelVer - 1);

            string szRelease = bRelease ? cRelease.ToString() : "";
            string szTest = bTest ? "(Beta" + m_nTestVer.ToString() + ")" : "";

            // For 3, 2, 1, 4 the text is "3.2A (Beta4)"; with a test value of 0 it is "3.2A ",
            // which keeps the trailing space.
            m_szVersion = m_nMajorVer.ToString() + "." + m_nMinorVer.ToString() + szRelease + " " + szTest;
        }

        public int Major
        {
            get
            {
                return m_nMajorVer;
            }
        }

        public int Minor
        {
            get
            {
                return m_nMinorVer;
            }
        }

        public int Release
        {
            get
            {
                return m_nRelVer;
            }
        }

        public int Test
        {
            get
            {
                return m_nTestVer;
            }
        }

        public string Text
        {
            get
            {
                return m_szVersion;
            }
        }
    }
}
