namespace Calleno.MMICommon.Tools.DiskEnum
{
    /// <summary>
    /// Copy file
    /// </summary>
    public enum EFileOP
    {
        /// <summary>
        /// Choice for file copies: replace an existing file or keep it.
        /// </summary>
        OverWrite = 0,              // Copy & Overwrite the file
        NonOverWrite,               // Do Not Overwrite the file
    };
}
