// Stand-in: the kernel's M-code group table, kept in memory: 10 groups of up to 10 M codes, empty at
// start. GetMCodeGroupTable gives a copy; SetMCodeGroupTable keeps a copy of a table whose counts fit
// and whose codes are 0..9999 or -1 (blank), and refuses any other.
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        private const int MCODE_GROUPS = 10;
        private const int MCODES_PER_GROUP = 10;

        private static TMCodeGroupTable m_MCodeGroupTable = new TMCodeGroupTable();

        public struct TMCodeGroup
        {
            public int nNum;
            public int[] nMCode;
        }

        public struct TMCodeGroups
        {
            public TMCodeGroup[] MCodeGroup;
        }

        public class TMCodeGroupTable
        {
            /// <summary>The number of groups in use.</summary>
            public int nNum;
            public TMCodeGroups Table;

            public TMCodeGroupTable()
            {
                Table.MCodeGroup = new TMCodeGroup[MCODE_GROUPS];
                for (int i = 0; i < MCODE_GROUPS; i++) Table.MCodeGroup[i].nMCode = new int[MCODES_PER_GROUP];
            }

            internal TMCodeGroupTable Copy()
            {
                TMCodeGroupTable copy = new TMCodeGroupTable();
                copy.nNum = nNum;
                for (int i = 0; i < MCODE_GROUPS; i++)
                {
                    copy.Table.MCodeGroup[i].nNum = Table.MCodeGroup[i].nNum;
                    Table.MCodeGroup[i].nMCode.CopyTo(copy.Table.MCodeGroup[i].nMCode, 0);
                }
                return copy;
            }

            internal bool IsValid()
            {
                if (nNum < 0 || nNum > MCODE_GROUPS || Table.MCodeGroup == null || Table.MCodeGroup.Length != MCODE_GROUPS) return false;
                foreach (TMCodeGroup group in Table.MCodeGroup)
                {
                    if (group.nNum < 0 || group.nNum > MCODES_PER_GROUP || group.nMCode == null || group.nMCode.Length != MCODES_PER_GROUP) return false;
                    foreach (int nCode in group.nMCode)
                        if (nCode < -1 || nCode > 9999) return false;
                }
                return true;
            }
        }

        public class TMCodeGroupTableZone
        {
            public int nGroupCount
            {
                get { return MCODE_GROUPS; }
            }

            public int nMCodeCount
            {
                get { return MCODES_PER_GROUP; }
            }

            public TMCodeGroupTable GetMCodeGroupTable()
            {
                lock (typeof(TMCodeGroupTableZone)) { return m_MCodeGroupTable.Copy(); }
            }

            public bool SetMCodeGroupTable(TMCodeGroupTable table)
            {
                if (table == null || !table.IsValid()) return false;
                lock (typeof(TMCodeGroupTableZone)) { m_MCodeGroupTable = table.Copy(); }
                return true;
            }
        }
    }
}
