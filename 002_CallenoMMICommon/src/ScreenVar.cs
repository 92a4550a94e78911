/*
 * Holds one public static integer, ScrTxEditorFocus, shared across the program and starting at 1.
 */
namespace Calleno.MMICommon
{
    public class ScreenVar
    {
        public static int ScrTxEditorFocus = 1;
    }
}
