namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// Touch panel types, the values of parameter 3251 (Machine.Param.TouchType). ARM boards
    /// drive types 1 and 2, x86 boards 1 to 4; 9 is the 17-inch panel, whose cursor stays shown.
    /// </summary>
    public class TouchDef
    {
        public class ENUM
        {
            public const int PMXXXX = 1;
            public const int TouchKit = 2;
            public const int IntelliSys = 3;
            public const int PMXXXX_240 = 4;
            public const int Inch17 = 9;
        }
    }
}
