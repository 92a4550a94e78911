using System;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// 記錄Syntec檔案資訊的class，CF介面會需要使用。
    /// </summary>
    public class ICallenoFileInfo
    {
        /// <summary>
        /// 定義檔案的資訊種類，0:Name, 1:FileSize, 2:LastModifyDate, 3:MultiMark
        /// </summary>
        public enum ESynteFileInfo : int
        {
            /// <summary>
            /// 檔名
            /// </summary>
            Name = 0,
            /// <summary>
            /// 檔案大小
            /// </summary>
            FileSize = 1,
            /// <summary>
            /// 最後修改時間
            /// </summary>
            LastModifyDate = 2,
            /// <summary>
            /// 多重標記
            /// </summary>
            MultiMark = 3,
            /// <summary>
            /// 檔案資訊總數
            /// </summary>
            TotalCount = 4
        }
        /// <summary>
        /// 檔名
        /// </summary>
        public String Name;
        /// <summary>
        /// 檔案大小
        /// </summary>
        public Int32 FileSize;
        /// <summary>
        /// 最後修改時間
        /// </summary>
        public DateTime LastModifyDate;
        /// <summary>
        /// 多重標記
        /// </summary>
        public String MultiMark;
        /// <summary>
        /// 檔案註解
        /// </summary>
        public String Comment;

    }
    /// <summary>
    /// 實作ICallenoFileInfo的class，帶入檔名，檔案大小，檔案最後修改時間，初始化時用
    /// </summary>
    public class CallenoFileInfo : ICallenoFileInfo
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="szName">檔名</param>
        /// <param name="nFileSize">檔案大小</param>
        /// <param name="Date">檔案最後修改時間</param>
        /// <param name="szMultiMark">多重標記</param>
        /// <param name="szComment">檔案註解</param>
        public CallenoFileInfo(string szName, int nFileSize, DateTime Date, string szMultiMark , string szComment)
        {
            // Values are stored as passed, without null or range checks, so a null name or a
            // negative size is kept.
            Name = szName;
            FileSize = nFileSize;
            LastModifyDate = Date;
            MultiMark = szMultiMark;
            // Comment is the only field with no ESynteFileInfo entry, and TotalCount counts just
            // the other four.
            Comment = szComment;
        }
    }
}
