using System;

/*             * 
* WinCE Api 為 類別 Compact Framework Managed Api.dll 無法操作動態記憶體
* C#有許多static Api函式都呼叫此類別並不合理，故新定義類別來呼叫Api de動態記憶體 (非wince下程式未檢驗correct)
* WinAP: http://msdn.microsoft.com/zh-tw/library/aa448676.aspx
*/

namespace Calleno.MMICommon
{
    /// <summary>
    /// Local-heap helpers over LocalAlloc, LocalFree and LocalReAlloc for code that needs unmanaged
    /// memory on CE.
    /// </summary>
    public class JMarshal
    {
        /// <summary>
        /// 配置local 記體體
        /// </summary>
        /// <param name="uBytes">需用大小-byte</param>
        /// <returns>配置的記憶體, 失敗時丟出OutOfMemoryException</returns>
        public static IntPtr AllocHGlobal(int uBytes)
        {
            // The block is zero-filled. A null handle becomes OutOfMemoryException, so this method
            // never returns IntPtr.Zero.
            IntPtr p = WinApi.LocalAlloc((uint)WinApi.GMEM.LMEM_ZEROINIT, uBytes);

            if (p.Equals(IntPtr.Zero))
                throw new OutOfMemoryException();

            return p;
        }
        /// <summary>
        /// 釋放local 記憶體
        /// </summary>
        /// <param name="hLocal"></param>
        public static void FreeHGlobal(IntPtr hLocal)
        {
            WinApi.LocalFree(hLocal);
        }

        /// <summary>
        /// 再分配local記憶體
        /// </summary>
        /// <param name="hLocal">先前使用local alloc配置的IntPtr</param>
        /// <param name="uBytes">需求的大小</param>
        /// <returns>配置失敗為IntPtr.Zero</returns>
        public static IntPtr ReAllocHGlobal(IntPtr hLocal, int uBytes)
        {
            // LMEM_MOVEABLE lets the block move, so only the returned pointer may be used
            // afterwards. On IntPtr.Zero the old block is still allocated.
            return WinApi.LocalReAlloc(
                hLocal,
                uBytes,
                (uint)WinApi.GMEM.LMEM_MOVEABLE);
        }

    }
}
