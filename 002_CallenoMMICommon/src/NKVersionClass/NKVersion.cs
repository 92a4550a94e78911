/*
 * Holds a four-part version and builds its display text once in the constructor. The release
 * number becomes a letter suffix and a nonzero test number adds a beta tag.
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

            // `Convert.ToBoolean` on an int is true for any nonzero value, so zero means "not a
            // beta" here and "no release letter" below.
            Boolean bIsBeta = Convert.ToBoolean(m_nTestVer);
            Boolean bIsRelease = Convert.ToBoolean(m_nRelVer);
            // Maps release 1 to 'A', 2 to 'B' and so on, since 65 is the character code of 'A'.
            Char cRelIdx = (char)(m_nRelVer - 1 + 65);

            String szMajorVer = m_nMajorVer.ToString();
            String szMinorVer = m_nMinorVer.ToString();
            String szRelVer = bIsRelease ? cRelIdx.ToString() : "";
            String szTestVer = bIsBeta ? "(Beta" + m_nTestVer.ToString() + ")" : "";

            // For example, (3,2,1,0) gives "3.2A " with a trailing space, and (3,2,0,2) gives "3.2
            // (Beta2)".
            m_szVersion = szMajorVer + "." + szMinorVer + szRelVer + " " + szTestVer;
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
            get {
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

        public String Text
        {
            get
            {
                return m_szVersion;
            }
        }
    }
}
