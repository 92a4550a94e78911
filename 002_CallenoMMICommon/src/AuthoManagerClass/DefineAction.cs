/*
 * Holds one user-defined action as three strings (name, index and children), all set by the
 * constructor and empty by default.
 */
using System;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;


namespace Calleno.MMICommon.AuthoManagerClass
{
    /// <summary>
    /// 自定义动作资料
    /// </summary>
    public class DefineAction
    {
        public string Name = "";
        public string Index = "";
        public string Children = "";

        public DefineAction(string name, string index, string children)
        {
            Name = name;
            Index = index;
            Children = children;
        }
    }
}
