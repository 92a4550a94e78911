// Stand-in: the parts of the kernel's page control (OCBrowser) that the tool, offset and measuring
// screens use.
//
// InputStorage "R<no>": a page input bound to PLC register R<no> (<InputStorage>R103</InputStorage>, or
// set by the screen) shows the register as its Value, and a Value put in it (by the screen or the
// page's editor) is written to the register.
using System;
using System.Collections;
using System.Globalization;

namespace Calleno.OpenCNC.Forms
{
    /// <summary>The properties of a page component, by name (case ignored).</summary>
    internal sealed class ComponentProperties : Hashtable
    {
        public ComponentProperties()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public override object this[object key]
        {
            get
            {
                int no = Register(key);
                return no < 0 ? base[key] : Cnc.PLC.RRegister[no].ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                base[key] = value;
                int no = Register(key);
                double d;
                if (no >= 0 && double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    Cnc.PLC.RRegister[no] = (int)d;
            }
        }

        /// <summary>The register that holds the Value ("R103" gives 103); -1 for other properties or none.</summary>
        private int Register(object key)
        {
            string s = base["InputStorage"] as string;
            int no;
            if (string.Compare(key as string, "Value", StringComparison.OrdinalIgnoreCase) != 0 || s == null || s.Length < 2
                || char.ToUpper(s[0]) != 'R' || !int.TryParse(s.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out no))
                return -1;
            return no;
        }
    }
}
