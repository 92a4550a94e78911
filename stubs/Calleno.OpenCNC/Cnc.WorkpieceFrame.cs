// Stand-in: the kernel's workpiece frames (Cnc.WorkpieceFrame[no]) and precision records
// (Cnc.PrecisionRecord[no], QuickLV1, QuickLV9), kept in memory; reading gives a copy.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public class TWorkpieceFrame
    {
        public const int AXES = 16;
        public double[] Origin = new double[AXES];

        internal TWorkpieceFrame Copy()
        {
            TWorkpieceFrame frame = new TWorkpieceFrame();
            frame.Origin = (double[])Origin.Clone();
            return frame;
        }
    }

    public struct TPrecisionRecord
    {
        public int CuttingTOL;
        public int CuttingTA;
        public int BellShapeTA;
        public int PostTA;
        public int CornerFeedrate;
        public int ArcRefFeedrate;
        public int RadialCmpsEnable;
    }

    public static partial class Cnc
    {
        public static readonly WorkpieceFrameTable WorkpieceFrame = new WorkpieceFrameTable();
        public static readonly PrecisionRecordTable PrecisionRecord = new PrecisionRecordTable();

        public sealed class WorkpieceFrameTable
        {
            private readonly Dictionary<int, TWorkpieceFrame> m_Frames = new Dictionary<int, TWorkpieceFrame>();

            public TWorkpieceFrame this[int no]
            {
                get { lock (m_Frames) { TWorkpieceFrame frame; return m_Frames.TryGetValue(no, out frame) ? frame.Copy() : new TWorkpieceFrame(); } }
                set { lock (m_Frames) { m_Frames[no] = value.Copy(); } }
            }
        }

        public sealed class PrecisionRecordTable
        {
            private readonly Dictionary<int, TPrecisionRecord> m_Records = new Dictionary<int, TPrecisionRecord>();
            private TPrecisionRecord m_QuickLV1;
            private TPrecisionRecord m_QuickLV9;

            public TPrecisionRecord this[int no]
            {
                get { lock (m_Records) { TPrecisionRecord record; m_Records.TryGetValue(no, out record); return record; } }
                set { lock (m_Records) { m_Records[no] = value; } }
            }

            public TPrecisionRecord QuickLV1
            {
                get { return m_QuickLV1; }
                set { m_QuickLV1 = value; }
            }

            public TPrecisionRecord QuickLV9
            {
                get { return m_QuickLV9; }
                set { m_QuickLV9 = value; }
            }

            internal void ClearRecords()
            {
                lock (m_Records) { m_Records.Clear(); }
            }

            internal void ClearQuick()
            {
                m_QuickLV1 = new TPrecisionRecord();
                m_QuickLV9 = new TPrecisionRecord();
            }
        }

        /// <summary>Puts the precision records back to their defaults (all 0).</summary>
        public static void RestorePrecisionParamDefault()
        {
            PrecisionRecord.ClearRecords();
        }

        /// <summary>Puts the quick levels back to their defaults (all 0).</summary>
        public static void RestoreQuickParamDefault()
        {
            PrecisionRecord.ClearQuick();
        }
    }
}
