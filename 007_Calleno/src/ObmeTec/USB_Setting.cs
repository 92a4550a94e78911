/*
 * Groups four string fields into one value type; each copy is independent, and each field is null
 * until set.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.WinApiStruct;
using Enum = Calleno.MMICommon.Tools.DiskEnum;
using Enum_Plat = Calleno.MMICommon.PlatformApiEnum;

namespace ObmeTec
{
    public struct USB_Setting
    {
        public string szAction;
        public string szParam;
        public string szExt;
        public string szOption;
    }
}
