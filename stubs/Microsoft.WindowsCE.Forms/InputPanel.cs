// Stand-in: the Compact Framework's soft input panel (SIP). The device's one panel is shared by every
// InputPanel object; it holds one input method, the system's "Keyboard" (no SIP DLL is installed here).
// Only the members that the callers use.
using System;
using System.Collections;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : IDisposable
    {
        private static readonly InputMethodCollection s_Methods = new InputMethodCollection();
        private static InputMethod s_Current;

        static InputPanel()
        {
            s_Current = new InputMethod("Keyboard");
            s_Methods.Add(s_Current);
        }

        public InputPanel()
        {
        }

        public InputMethodCollection InputMethods
        {
            get { return s_Methods; }
        }

        public InputMethod CurrentInputMethod
        {
            get { return s_Current; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                s_Current = value;
            }
        }

        public void Dispose()
        {
        }
    }

    public class InputMethod
    {
        private readonly string m_Name;

        internal InputMethod(string name)
        {
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public override string ToString()
        {
            return m_Name;
        }
    }

    public class InputMethodCollection : IEnumerable
    {
        private readonly ArrayList m_List = new ArrayList();

        internal void Add(InputMethod im)
        {
            m_List.Add(im);
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        public InputMethod this[int index]
        {
            get { return (InputMethod)m_List[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
    }
}
