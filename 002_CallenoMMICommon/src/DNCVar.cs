namespace Calleno.MMICommon
{
    /// <summary>
    /// The DNC drip feed's shared state: the file that feeds the program "NETDNC", and the request to
    /// go on feeding it from a file position that a break-point search found.
    /// </summary>
    public class DNCVar
    {
        public delegate void DoDNCBreakPointSearchEventHandler(object sender, int SearchDataPos);

        public static event DoDNCBreakPointSearchEventHandler DoDNCBreakPointSearch;

        public static string DNC_FileName = "";

        public static void RaiseDoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            DoDNCBreakPointSearchEventHandler handler = DoDNCBreakPointSearch;
            if (handler != null)
                handler(sender, SearchDataPos);
        }
    }
}
