namespace Calleno.MMICommon.Tools.DiskEnum
{
    /// <summary>
    /// Copy file
    /// </summary>
    public enum EDirectoryOP
    {
        /// <summary>
        /// Choice for directory copies: replace existing files or keep them.
        /// </summary>
        OverWrite = 0,              // Copy & Overwrite the file
        NonOverWrite,               // Do Not Overwrite the file
    };
}
