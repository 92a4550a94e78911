namespace Calleno.MMICommon.Tools.DiskEnum
{
    /// <summary>
    /// Quiet keeps copying but suppresses further callbacks. Stop differs from Cancel because a
    /// stopped copy can be restarted later.
    /// </summary>
    public enum CopyFileCallbackAction
    {
        Continue, // Continue the copy operation.
        Cancel,   // Cancel the copy operation.
        Stop,     // Stop the copy operation. It can be restarted at a later time.
        Quiet     // Continue the copy operation, but stop invoking CopyFileCallback to provide progress notification.
    };
}
