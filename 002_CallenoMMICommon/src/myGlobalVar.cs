namespace Calleno.MMICommon
{
    /// <summary>
    /// The global variables (Cnc.GlobalVar) the run screen keeps its program source in: whether a
    /// single program or the worklist runs, and the worklist's program names, 10 slots per record.
    /// </summary>
    public enum myGlobalVar
    {
        RunScr_Program_State = 911,
        WorklistSelectProgram = 1000
    }
}
