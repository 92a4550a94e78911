namespace Calleno.MMICommon
{
    /// <summary>
    /// Values are fixed explicitly at 0 to 3. Renumbering changes what any passed or stored number
    /// means.
    /// </summary>
    public enum CopyFileCallbackAction
    {
        /// <summary>
        /// Continue the current copy operation.
        /// </summary>
        Continue = 0,
        /// <summary>
        /// Cancel the current file transfer.
        /// Files copied to the destination already will not be removed.
        /// </summary>
        Cancel = 1,
        /// <summary>
        /// Stop copying any more files. Files copied to
        /// the destination already will not be removed.
        /// </summary>
        Stop = 2,
        /// <summary>
        /// Quietly copy the remainder of this file sans progress notification.
        /// </summary>
        Quiet = 3
    }
}
