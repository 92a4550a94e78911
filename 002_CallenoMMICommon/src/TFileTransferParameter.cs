/*
 * Holds two strings: a local file name and a destination file name.
 */
namespace Calleno.MMICommon
{
    public struct TFileTransferParameter
    {
        public string LocalFileName;
        public string DestFileName;
    }
}
