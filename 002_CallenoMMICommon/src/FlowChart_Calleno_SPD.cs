namespace Calleno.MMICommon
{
    /// <summary>
    /// Spindle tuning on the Calleno drives: pick the axis, choose what to tune and start (under
    /// speed control, with no travel to capture), then show the results; the advanced step is the
    /// feed flow's.
    /// </summary>
    class FlowChart_Calleno_SPD : FlowChart_Calleno
    {
        public FlowChart_Calleno_SPD()
            : base(true)
        {
        }
    }
}
