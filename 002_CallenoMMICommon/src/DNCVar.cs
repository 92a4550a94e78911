namespace Calleno.MMICommon
{
    /// <summary>
    /// What the DNC drip feed shares between the main window and the screens: the file fed under the
    /// main program "NETDNC", and the breakpoint search that tells the feed where in it to go on.
    /// </summary>
    public class DNCVar
    {
        public delegate void DoDNCBreakPointSearchEventHandler(object sender, int SearchDataPos);

        /// <summary>Raised when a breakpoint search has found the file position to feed from.</summary>
        public static event DoDNCBreakPointSearchEventHandler DoDNCBreakPointSearch;

        /// <summary>The full path of the DNC file; "" while none is chosen.</summary>
        public static string DNC_FileName = "";

        public static void RaiseDoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            if (DoDNCBreakPointSearch != null)
            {
                DoDNCBreakPointSearch(sender, SearchDataPos);
            }
        }
    }
}
