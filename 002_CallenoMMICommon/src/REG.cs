namespace Calleno.MMICommon
{
    /// <summary>
    /// These are compile-time constants. Changing a number changes which entry every user of it
    /// addresses.
    /// </summary>
    struct REG
    {
        /// <summary>
        /// 機械坐標
        /// </summary>
        public const int K_MAC_COORD = 101;

        /// <summary>
        /// 語言小數點位數
        /// </summary>
        public const int K_DECIMAL = 261;

        public const int DbVar_INDEXCOUNTER = 304;

    }
}
