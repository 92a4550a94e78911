using System;

namespace Calleno.MMICommon.CNCVersionClass
{
    /// <summary>
    /// A controller version: main.sub.fix and an optional branch shown as a letter (1 = 'A').
    /// BranchVersion is -1 when the version has no branch part.
    /// </summary>
    public class CNCVersion
    {
        public int MainVersion;
        public int SubVersion;
        public int FixVersion;
        public int BranchVersion;

        /// <summary>
        /// Ten digits read as 2+3+3+2, e.g. 1011602420 gives 10.116.24 branch 20.
        /// </summary>
        public CNCVersion(int nVersion)
        {
            string szVersion = nVersion.ToString().PadLeft(10, '0');
            MainVersion = Convert.ToInt32(szVersion.Substring(0, 2));
            SubVersion = Convert.ToInt32(szVersion.Substring(2, 3));
            FixVersion = Convert.ToInt32(szVersion.Substring(5, 3));
            BranchVersion = Convert.ToInt32(szVersion.Substring(8, 2));
        }

        /// <summary>
        /// "main.sub.fix" or "main.sub.fix.branch".
        /// </summary>
        public CNCVersion(string szVersion)
            : this(new Version(szVersion))
        {
        }

        public CNCVersion(Version version)
        {
            MainVersion = version.Major;
            SubVersion = version.Minor;
            FixVersion = version.Build;
            BranchVersion = version.Revision;
        }

        public override string ToString()
        {
            string szVersion = MainVersion.ToString() + "." + SubVersion.ToString() + "." + FixVersion.ToString();
            if (BranchVersion > 0)
                szVersion += ((char)('A' + BranchVersion - 1)).ToString();
            return szVersion;
        }
    }
}
