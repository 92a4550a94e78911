// Stand-in for the controller kernel (Calleno.OpenCNC.Cnc): the kernel's state is kept in memory,
// so that what the code writes reads back. Each part of the kernel sits in its own file as a part of this class.
// Kernel events are raised by the kernel alone; a test raises one through Cnc.Simulate (Cnc.Events.cs).
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
    }
}
