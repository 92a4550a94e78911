// Stand-in: the kernel's label; a Windows Forms Label draws its text, border and alignment.
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCLabel : Label
    {
    }
}
