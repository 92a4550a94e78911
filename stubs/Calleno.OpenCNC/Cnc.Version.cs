// Stand-in: the kernel's module versions (Cnc.Version[i]); entry 0 is the kernel, here this stand-in's own assembly.
using System.Reflection;

// The stand-in is the kernel release that this MMI is built for (the client's CNCVersion 1011602420: 10.116.24, branch 20).
[assembly: AssemblyVersion("10.116.24.20")]

namespace Calleno.OpenCNC
{
    public struct TVersionInfo
    {
        public string strModuleName;
        public int nFileMajorPart;
        public int nFileMinorPart;
        public int nFileBuildPart;
        public int nFilePrivatePart;
    }

    public static partial class Cnc
    {
        public static readonly TVersionInfo[] Version = new TVersionInfo[] { ModuleVersion(typeof(Cnc).Assembly) };

        private static TVersionInfo ModuleVersion(Assembly module)
        {
            AssemblyName name = module.GetName();
            TVersionInfo info = new TVersionInfo();
            info.strModuleName = name.Name;
            info.nFileMajorPart = name.Version.Major;
            info.nFileMinorPart = name.Version.Minor;
            info.nFileBuildPart = name.Version.Build;
            info.nFilePrivatePart = name.Version.Revision;
            return info;
        }
    }
}
