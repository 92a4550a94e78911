// Stand-in: the kernel's parts that the program and file jobs reach (issue 9).
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        /// <summary>The registry variable whose string is the name of the program open in the editor (a page's FileSource L4060).</summary>
        internal const int EditProgramNameNo = 4060;
    }
}
