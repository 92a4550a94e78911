// Stand-in: the kernel's NC-program text view/editor; so far only its operating mode. The editing members
// the screens call (LoadFile, SaveFile, LineNo, LineText, Col, Selection*, Find, ...) are not written yet.
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCText : Control
    {
        public enum EOpMode
        {
            Read = 0,
            Broswer = 1,
            OP_BROWSEMODE = 1,
            EDIT = 2,
            OP_EDITMODE = 2,
            AlwaysEdit = 3,
            SEL = 4,
            Follow = 5,
            Cursor_Locked = 6,
        }

        public EOpMode OpMode = EOpMode.Read;
    }
}
