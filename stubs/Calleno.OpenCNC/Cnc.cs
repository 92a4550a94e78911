// Stand-in for the controller kernel (Calleno.OpenCNC.Cnc): the kernel's state is kept in memory,
// so that what the code writes reads back. Each part of the kernel sits in its own file as a part of this class.
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
    }
}
