// Stand-in: the kernel's tool tables (Cnc.ToolTable.Mill[no], Lathe[no]), kept in memory. Reading a
// tool gives a copy; writing it (indexer, PutMillTool, PutLatheTool) stores every field.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public enum ToolCompenstation
        {
            LENGTH_GEO = 0,
            LENGTH_WEAR = 1,
            RADIUS_GEO = 2,
            RADIUS_WEAR = 3,
            G43H = 4,
            G44H = 5,
            Dimension_10 = 10,
            Dimension_12 = 12,
            Dimension_13 = 13,
            Dimension_14 = 14,
            Dimension_15 = 15
        }

        public class TMillTool
        {
            public double LengthGeometry;
            public double LengthWear;
            public double RadiusGeometry;
            public double RadiusWear;

            internal TMillTool Copy()
            {
                return (TMillTool)MemberwiseClone();
            }
        }

        public class TLatheTool
        {
            public const int AXES = 3;
            public double[] LengthGeometry = new double[AXES];
            public double[] LengthWear = new double[AXES];
            public double RadiusGeometry;
            public double RadiusWear;
            public int ToolNose;

            internal TLatheTool Copy()
            {
                TLatheTool tool = (TLatheTool)MemberwiseClone();
                tool.LengthGeometry = (double[])LengthGeometry.Clone();
                tool.LengthWear = (double[])LengthWear.Clone();
                return tool;
            }
        }

        public static class ToolTable
        {
            public static readonly MillToolTable Mill = new MillToolTable();
            public static readonly LatheToolTable Lathe = new LatheToolTable();
        }

        public sealed class MillToolTable
        {
            private readonly Dictionary<int, TMillTool> m_Tools = new Dictionary<int, TMillTool>();

            public TMillTool this[int no]
            {
                get { lock (m_Tools) { return Get(no).Copy(); } }
                set { lock (m_Tools) { m_Tools[no] = value.Copy(); } }
            }

            /// <summary>Stores the tool; eField names the offset the operator changed.</summary>
            public void PutMillTool(TMillTool tool, int no, ToolCompenstation eField)
            {
                this[no] = tool;
            }

            private TMillTool Get(int no)
            {
                TMillTool tool;
                if (!m_Tools.TryGetValue(no, out tool)) { tool = new TMillTool(); m_Tools[no] = tool; }
                return tool;
            }
        }

        public sealed class LatheToolTable
        {
            private readonly Dictionary<int, TLatheTool> m_Tools = new Dictionary<int, TLatheTool>();

            public TLatheTool this[int no]
            {
                get { lock (m_Tools) { return Get(no).Copy(); } }
                set { lock (m_Tools) { m_Tools[no] = value.Copy(); } }
            }

            /// <summary>Stores the tool; eField names the offset the operator changed (10 the tool nose,
            /// 12 the radius, 13 the radius wear, 14 the length of axis nAxis, 15 its length wear).</summary>
            public void PutLatheTool(TLatheTool tool, int no, int nAxis, ToolCompenstation eField)
            {
                this[no] = tool;
            }

            private TLatheTool Get(int no)
            {
                TLatheTool tool;
                if (!m_Tools.TryGetValue(no, out tool)) { tool = new TLatheTool(); m_Tools[no] = tool; }
                return tool;
            }
        }
    }
}
