// Stand-in: the kernel's action event arguments; the action string of a function-key or page button.
using System;

namespace Calleno.OpenCNC.Forms
{
    public class ActionEventArgs : EventArgs
    {
        private readonly string m_szAction;

        public ActionEventArgs(string szAction)
        {
            m_szAction = szAction;
        }

        public string Action
        {
            get { return m_szAction; }
        }
    }
}
