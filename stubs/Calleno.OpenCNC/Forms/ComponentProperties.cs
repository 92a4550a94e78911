// Stand-in: the properties of a page component of the kernel's page control (OCBrowser), by name.
// InputStorage "R<no>": a page input bound to PLC register R<no> (<InputStorage>R103</InputStorage>, or
// set by the screen) shows the register as its Value, and a Value put in it (by the screen or the
// page's editor) is written to the register. "@<no>" binds global variable no the same way, shown as
// its InputFormat says ("Long" a whole number, "Double:5F" five decimals). A register input with
// <MappingToRegistry>1</MappingToRegistry> and <RegistryVar>L<no></RegistryVar> is kept in that registry
// variable, which the kernel maps it to: it shows the variable, and a Value put in it goes to both.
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
                if (no >= 0 && IsVariable())
                    return base["InputFormat"] as string == "Long" ? ((long)Cnc.GlobalVar[no]).ToString(CultureInfo.InvariantCulture)
                        : Cnc.GlobalVar[no].ToString("F" + Decimals(), CultureInfo.InvariantCulture);
                int l = Mapped();
                return no < 0 ? base[key] : (l < 0 ? Cnc.PLC.RRegister[no] : Cnc.RegistryVar[l]).ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                base[key] = value;
                int no = Register(key);
                double d;
                if (no >= 0 && double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    if (IsVariable())
                        Cnc.GlobalVar[no] = base["InputFormat"] as string == "Long" ? Math.Round(d) : d;
                    else
                    {
                        Cnc.PLC.RRegister[no] = (int)d;
                        if (Mapped() >= 0)
                            Cnc.RegistryVar[Mapped()] = (int)d;
                    }
                }
            }
        }

        /// <summary>The register or variable that holds the Value ("R103" or "@103" gives 103); -1 for other properties or none.</summary>
        private int Register(object key)
        {
            string s = base["InputStorage"] as string;
            int no;
            if (string.Compare(key as string, "Value", StringComparison.OrdinalIgnoreCase) != 0 || s == null || s.Length < 2
                || (char.ToUpper(s[0]) != 'R' && s[0] != '@') || !int.TryParse(s.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out no))
                return -1;
            return no;
        }

        /// <summary>The registry variable that a register's Value is kept in (MappingToRegistry 1, RegistryVar "L4024" gives 4024); -1 for none.</summary>
        private int Mapped()
        {
            string s = base["RegistryVar"] as string;
            int no;
            if (base["MappingToRegistry"] as string != "1" || s == null || s.Length < 2 || char.ToUpper(s[0]) != 'L'
                || !int.TryParse(s.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out no))
                return -1;
            return no;
        }

        private bool IsVariable()
        {
            return ((string)base["InputStorage"])[0] == '@';
        }

        /// <summary>The decimals of an InputFormat "Double:5F" (5); 3 when it gives none.</summary>
        private string Decimals()
        {
            string s = base["InputFormat"] as string;
            int nColon = s == null ? -1 : s.IndexOf(':');
            return nColon < 0 ? "3" : s.Substring(nColon + 1).TrimEnd('F', 'f');
        }
    }
}
