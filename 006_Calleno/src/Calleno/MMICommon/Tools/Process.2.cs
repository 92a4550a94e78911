using System;

namespace Calleno.MMICommon.Tools
{
	/// <summary>
	/// Matches the parameter list of CopyProgress.Routine and CopyProgress.CallbackHandler.
	/// </summary>
	public delegate int CopyProgressRoutine(
		long totalFileSize,
		long totalBytesTransferred,
		long streamSize,
		long streamBytesTransferred,
		int streamNumber,
		int callbackReason,
		IntPtr sourceFile,
		IntPtr destinationFile,
		IntPtr data);
}
