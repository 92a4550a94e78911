// Stand-in: the kernel's ladder (PLC program) editor; so far only its focus event. The ladder members the
// screens call (PutLadderXml, GetCurrentRow/Col, cell editing, ...) are not written yet.
using System;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCLadder : Control
    {
        public class OnFocusChangedEventArgs : EventArgs
        {
            public string FocusCellName;

            public OnFocusChangedEventArgs(string szFocusCellName)
            {
                FocusCellName = szFocusCellName;
            }
        }

        public delegate void OnFocusChangedEventHandler(object sender, OnFocusChangedEventArgs e);

        public event OnFocusChangedEventHandler OnFocusChanged;
    }
}
