namespace System.MessagingCE
{
    /// <summary>Indicates the result of a read or write operation.</summary>
    public enum ReadWriteResult
    {
        /// <summary>The operation succeeded.</summary>
        OK,
        /// <summary>The operation timed out.</summary>
        Timeout,
        /// <summary>The queue was disconnected unexpectedly during the operation.</summary>
        Disconnected,
        /// <summary>The queue buffer was too small for the operation.</summary>
        BufferFail,
        /// <summary>There was not enough memory to finish the operation.</summary>
        OutOfMemory,
        /// <summary>
        /// Declaration order fixes the numbers: OK is 0 and this member is 5. Add new members after
        /// it so existing values keep their meaning.
        /// </summary>
        InvalidHandle,
    }
}
