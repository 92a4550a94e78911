// Stand-in: the kernel's page control (OCBrowser). It draws the components of a page and raises their
// events from the keyboard; the screens read and write the components through ComponentProperty.
//
// Page file (LoadPage reads it; LoadXML takes the same text), plain XML, names compared ignoring case:
//   <Screen Name="PageName">                       (root element of any name; Name defaults to the file's name)
//     <Label>                                     (the element name is the component's type)
//       <Name>Lab_Title</Name>
//       <Caption>Tool length</Caption>
//       <Left>10</Left><Top>10</Top><Width>200</Width><Height>24</Height>
//       <ForeColor>0,0,0</ForeColor><BackColor>255,255,255</BackColor><BorderStyle>1</BorderStyle>
//       <Visible>True</Visible>
//     </Label>
//     <INPUT><Name>Inp_Length</Name><Value>12.5</Value><InputRange>0~100</InputRange><Hint>mm</Hint>...</INPUT>
//     <Button><Name>Btn_Ok</Name><Caption>OK</Caption><Action>DoOk</Action>...</Button>
//   </Screen>
// Every child element of a component is one of its properties: ComponentProperty["Inp_Length.Value"].
// Setting a component's Name property renames it.
// A component that the page does not hold is made (as a Label) when the code first names it; one with no
// Left/Top is placed below the others. Label/Display/Panel show Caption, others show Value (or Caption); a CheckBox or
// RadioButton shows its box, marked while its Select is True.
// A Display whose DisplaySource is "K<n>" shows the kernel's state value n (Cnc.State[n]) as its Value, in the
// DisplayFormat: "Coordinate" a position in the axis's decimals (K101.., K141.., K181.., K221..: axis 1 on,
// decimals Cnc.State[261..]), "Long:3F" three decimals; refreshed while RefreshEnabled is true. An input bound to
// a kernel store (InputStorage R<no> or @<no>, or its RegistryVar L<no>: ComponentProperties.cs) reads the store
// when it is drawn; the same refresh draws it again when the store's value changed.
// INPUT components and Buttons take the focus, in page order. Component["Marq_Alarm"].AddItem(i, "Caption", text)
// gives a component items (a marquee's lines), shown one after another; ClearItems drops them.
//
// Keys: Up/Left/Shift+Tab and Down/Right/Tab move the focus (OnFocusChanged, OnHintChanged). Enter on a
// Button raises DoAction with its Action. Enter on an INPUT raises OnRequestEdit; unless the handler sets
// bHandled the editor opens (with REMODE_NUMORLETTERORSTAR a digit, letter or '*' opens it too, starting
// with that key); typed keys build the text, Back deletes, Enter stores it as Value (OnValueChanged, or
// OnErrorMessage when it is outside InputRange "min~max"; nothing when it is empty and the component's
// EmptyVal is "ignor"), Escape drops it; both close the editor
// (OnEditorClose).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public partial class OCBrowser : Control
    {
        #region Types
        public enum Parm_RequestEditMode
        {
            REMODE_ENTER = 0,
            REMODE_NUMORLETTERORSTAR = 1,
        }

        public class BrowserEventArgs : EventArgs
        {
            private readonly string m_szComponentName;
            private readonly string m_szPageName;

            public BrowserEventArgs(string szComponentName, string szPageName)
            {
                m_szComponentName = szComponentName;
                m_szPageName = szPageName;
            }

            public string ComponentName
            {
                get { return m_szComponentName; }
            }

            public string PageName
            {
                get { return m_szPageName; }
            }
        }

        public class RequestEditEventArgs : EventArgs
        {
            public string ComponentName;
            public bool bHandled;

            public RequestEditEventArgs(string szComponentName)
            {
                ComponentName = szComponentName;
            }
        }

        public class EditorCloseEventArgs : EventArgs
        {
            public string ComponentName;
            public bool bHandled;

            public EditorCloseEventArgs(string szComponentName)
            {
                ComponentName = szComponentName;
            }
        }

        public class HintChangedEventArgs : EventArgs
        {
            public string ComponentName;

            public HintChangedEventArgs(string szComponentName)
            {
                ComponentName = szComponentName;
            }
        }

        public class ErrorMessageEventArgs : EventArgs
        {
            public string ComponentName;
            /// <summary>The resource key of the message (e.g. "OCBrowser::ErrInvalidRange").</summary>
            public string ErrorMessageID;
            public bool bHandled;

            public ErrorMessageEventArgs(string szComponentName, string szErrorMessageID)
            {
                ComponentName = szComponentName;
                ErrorMessageID = szErrorMessageID;
            }
        }

        public class PageLoadEventArgs : EventArgs
        {
            public string PageName;

            public PageLoadEventArgs(string szPageName)
            {
                PageName = szPageName;
            }
        }

        public delegate void BrowserEventHandler(object sender, BrowserEventArgs e);
        public delegate void RequestEditEventHandler(object sender, RequestEditEventArgs e);
        public delegate void EditorCloseEventHandler(object sender, EditorCloseEventArgs e);
        public delegate void HintChangedEventHandler(object sender, HintChangedEventArgs e);
        public delegate void ErrorMessageEventHandler(object sender, ErrorMessageEventArgs e);
        public delegate void PageLoadEventHandler(object sender, PageLoadEventArgs e);
        public delegate void DoActionEventHandler(object sender, ActionEventArgs e);
        public delegate void PageSecurityErr_MachineTypeEventHandler(object sender, EventArgs e);
        public delegate void PageSecurityErr_MakerIDEventHandler(object sender, EventArgs e);
        public delegate void PageSecurityErr_ModelInfoEventHandler(object sender, EventArgs e);
        public delegate void PageSecurityErr_SerialNoEventHandler(object sender, EventArgs e);

        /// <summary>One component of the page: its type and its properties by name (case ignored).</summary>
        public class PageComponent
        {
            public string Name;
            public string Type;
            public readonly Hashtable Property = new ComponentProperties();
            public object Value;
            /// <summary>The value of its kernel store that the refresh last drew (null when not bound).</summary>
            internal string Drawn;

            public PageComponent(string szName, string szType)
            {
                Name = szName;
                Type = szType;
            }

            public string Get(string szProp)
            {
                object o = Property[szProp];
                return o == null ? "" : (string)o;
            }

            public bool Flag(string szProp, bool bDefault)
            {
                string s = Get(szProp);
                if (s.Length == 0)
                    return bDefault;
                return s == "1" || string.Compare(s, "True", StringComparison.OrdinalIgnoreCase) == 0;
            }

            public int Number(string szProp)
            {
                int n;
                int.TryParse(Get(szProp), NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
                return n;
            }

            public bool IsInput
            {
                get { return Is("INPUT") || Is("Edit") || Flag("Inputable", false); }
            }

            public bool IsButton
            {
                get { return Is("Button") || ((Is("RadioButton") || Is("CheckBox")) && Get("Action").Length != 0); }
            }

            public bool ShowsCaption
            {
                get { return Is("Label") || Is("Display") || Is("Panel") || Is("Button"); }
            }

            public bool Is(string szType)
            {
                return string.Compare(Type, szType, StringComparison.OrdinalIgnoreCase) == 0;
            }

            /// <summary>The component's items (a marquee's or a list's lines): their properties by index.</summary>
            public readonly List<Hashtable> Items = new List<Hashtable>();
            internal OCBrowser Owner;

            public void ClearItems()
            {
                Items.Clear();
                if (Owner != null) Owner.Invalidate();
            }

            /// <summary>Sets a property of the item at nIndex, adding items up to it.</summary>
            public void AddItem(int nIndex, string szProp, string szValue)
            {
                while (Items.Count <= nIndex)
                    Items.Add(new Hashtable(StringComparer.OrdinalIgnoreCase));
                Items[nIndex][szProp] = szValue == null ? "" : szValue;
                if (Owner != null) Owner.Invalidate();
            }
        }

        /// <summary>Component["Name"]: a component of the page, made when the code first names it.</summary>
        public class ComponentBag
        {
            private readonly OCBrowser m_Owner;

            internal ComponentBag(OCBrowser owner)
            {
                m_Owner = owner;
            }

            public PageComponent this[string szName]
            {
                get
                {
                    PageComponent c = m_Owner.GetComponent(szName);
                    c.Owner = m_Owner;
                    return c;
                }
            }
        }

        /// <summary>ComponentProperty["Name.Prop"]: a property's text; "" when not set.</summary>
        public class ComponentPropertyBag
        {
            private readonly OCBrowser m_Owner;

            internal ComponentPropertyBag(OCBrowser owner)
            {
                m_Owner = owner;
            }

            public string this[string szKey]
            {
                get
                {
                    int nDot = szKey.LastIndexOf('.');
                    if (nDot < 0)
                        return "";
                    PageComponent c = m_Owner.GetComponent(szKey.Substring(0, nDot));
                    string szProp = szKey.Substring(nDot + 1);
                    if (string.Compare(szProp, "Name", StringComparison.OrdinalIgnoreCase) == 0)
                        return c.Name;
                    return c.Get(szProp);
                }
                set
                {
                    int nDot = szKey.LastIndexOf('.');
                    if (nDot < 0)
                        return;
                    PageComponent c = m_Owner.GetComponent(szKey.Substring(0, nDot));
                    string szProp = szKey.Substring(nDot + 1);
                    if (string.Compare(szProp, "Name", StringComparison.OrdinalIgnoreCase) == 0)
                        m_Owner.Rename(c, value);
                    c.Property[szProp] = value == null ? "" : value;
                    m_Owner.Selected(c, szProp);
                    if (szProp.StartsWith("Display", StringComparison.OrdinalIgnoreCase))
                        m_Owner.RefreshDisplay(c);
                    if (string.Compare(szProp, "Value", StringComparison.OrdinalIgnoreCase) == 0)
                        c.Value = null;
                    m_Owner.Invalidate();
                }
            }
        }

        /// <summary>ComponentValue["Name"]: the component's value as an object (int, double or text; Vacant when it has none).</summary>
        public class ComponentValueBag
        {
            private readonly OCBrowser m_Owner;

            internal ComponentValueBag(OCBrowser owner)
            {
                m_Owner = owner;
            }

            public object this[string szName]
            {
                get
                {
                    PageComponent c = m_Owner.GetComponent(szName);
                    if (c.Value != null)
                        return c.Value;
                    string s = c.Get("Value");
                    int n;
                    double d;
                    if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                        return n;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return d;
                    return c.Property["Value"] == null ? (object)new Vacant() : s;
                }
                set
                {
                    PageComponent c = m_Owner.GetComponent(szName);
                    c.Value = value;
                    c.Property["Value"] = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                    m_Owner.Invalidate();
                }
            }
        }
        #endregion

        #region Window notifications (as the kernel's control sends them; Param points to a UTF-16 string)
        protected const uint OCBRNM_REQUESTEDIT = 0xFFFFF7CC;
        protected const uint OCBRNM_VALUECHANGED = 0xFFFFF7C7;
        protected const uint OCBRNM_DOACTION = 0xFFFFF7C2;
        #endregion

        private readonly List<PageComponent> m_Components = new List<PageComponent>();
        private readonly Dictionary<string, PageComponent> m_ByName = new Dictionary<string, PageComponent>(StringComparer.OrdinalIgnoreCase);
        private readonly ComponentPropertyBag m_PropertyBag;
        private readonly ComponentValueBag m_ValueBag;
        private string m_szPageName = "";
        private string m_szFocusName = "";
        private string m_szFakeFocusName = "";
        private string m_szEditText = null;
        private bool m_bRequestHandled;
        private BorderStyle m_BorderStyle = BorderStyle.None;
        private double m_dHStretch = 1.0;
        private double m_dVStretch = 1.0;
        private bool m_bRefreshEnabled = true;
        private Parm_RequestEditMode m_RequestEditMode = Parm_RequestEditMode.REMODE_ENTER;
        private readonly Timer m_tmrRefresh = new Timer();

        public event BrowserEventHandler OnFocusChanged;
        public event BrowserEventHandler OnValueChanged;
        public event RequestEditEventHandler OnRequestEdit;
        public event EditorCloseEventHandler OnEditorClose;
        public event HintChangedEventHandler OnHintChanged;
        public event ErrorMessageEventHandler OnErrorMessage;
        public event PageLoadEventHandler OnPageLoad;
        public event DoActionEventHandler DoAction;
        // Raised by the kernel when a page is locked to another machine; this stand-in locks no page.
        public event PageSecurityErr_MachineTypeEventHandler OnPageSecurityErr_MachineType;
        public event PageSecurityErr_MakerIDEventHandler OnPageSecurityErr_MakerID;
        public event PageSecurityErr_ModelInfoEventHandler OnPageSecurityErr_ModelInfo;
        public event PageSecurityErr_SerialNoEventHandler OnPageSecurityErr_SerialNo;

        public OCBrowser()
        {
            m_PropertyBag = new ComponentPropertyBag(this);
            m_ValueBag = new ComponentValueBag(this);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            TabStop = true;
            m_tmrRefresh.Interval = 200;
            m_tmrRefresh.Tick += delegate
            {
                if (Visible)
                    foreach (PageComponent c in m_Components)
                        RefreshDisplay(c);
            };
            m_tmrRefresh.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_tmrRefresh.Dispose();
            base.Dispose(disposing);
        }

        #region Properties
        public ComponentPropertyBag ComponentProperty
        {
            get { return m_PropertyBag; }
        }

        public ComponentBag Component
        {
            get { return new ComponentBag(this); }
        }

        public ComponentValueBag ComponentValue
        {
            get { return m_ValueBag; }
        }

        public string PageName
        {
            get { return m_szPageName; }
        }

        /// <summary>The focused component's name ("" when none).</summary>
        public string FocusName
        {
            get { return m_szFocusName; }
        }

        /// <summary>The focused component's hint (its Hint property, else HintLabel).</summary>
        public string HintLine
        {
            get
            {
                if (m_szFocusName.Length == 0)
                    return "";
                PageComponent c = GetComponent(m_szFocusName);
                string s = c.Get("Hint");
                return s.Length != 0 ? s : c.Get("HintLabel");
            }
        }

        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; Invalidate(); }
        }

        public double HStretch
        {
            get { return m_dHStretch; }
            set { m_dHStretch = value; Invalidate(); }
        }

        public double VStretch
        {
            get { return m_dVStretch; }
            set { m_dVStretch = value; Invalidate(); }
        }

        /// <summary>While false the values bound to the kernel (a Display's DisplaySource, an input's InputStorage) are not refreshed; the page is drawn.</summary>
        public bool RefreshEnabled
        {
            get { return m_bRefreshEnabled; }
            set
            {
                m_bRefreshEnabled = value;
                m_tmrRefresh.Enabled = value;
                Invalidate();
            }
        }

        public Parm_RequestEditMode RequestEditMode
        {
            get { return m_RequestEditMode; }
            set { m_RequestEditMode = value; }
        }

        /// <summary>The page's extent: the right and bottom edges of its farthest components.</summary>
        public int PageWidth
        {
            get
            {
                int n = 0;
                foreach (PageComponent c in m_Components)
                    n = Math.Max(n, c.Number("Left") + c.Number("Width"));
                return (int)(n * m_dHStretch);
            }
        }

        public int PageHeight
        {
            get
            {
                int n = 0;
                foreach (PageComponent c in m_Components)
                    n = Math.Max(n, c.Number("Top") + c.Number("Height"));
                return (int)(n * m_dVStretch);
            }
        }

        protected IList<PageComponent> Components
        {
            get { return m_Components; }
        }
        #endregion

        #region Page loading
        /// <summary>Loads a page file; a missing or unreadable file leaves an empty page.</summary>
        public virtual void LoadPage(string szFileName, bool bShow)
        {
            string szXml = null;
            try
            {
                if (File.Exists(szFileName))
                    szXml = File.ReadAllText(szFileName);
            }
            catch (IOException)
            {
            }
            LoadXML(szFileName, szXml == null ? "" : szXml);
            if (bShow)
                Visible = true;
        }

        public void LoadXML(string szXml)
        {
            LoadXML("", szXml);
        }

        /// <summary>Loads a page from its text; szFileName names the page when the root has no Name.</summary>
        public void LoadXML(string szFileName, string szXml)
        {
            m_Components.Clear();
            m_ByName.Clear();
            m_szFocusName = "";
            m_szFakeFocusName = "";
            m_szEditText = null;
            m_szPageName = szFileName.Length != 0 ? Path.GetFileNameWithoutExtension(szFileName.Replace('\\', '/')) : "";
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(szXml);
            }
            catch (XmlException)
            {
                doc = null;
            }
            if (doc != null && doc.DocumentElement != null)
            {
                foreach (XmlAttribute a in doc.DocumentElement.Attributes)
                    if (string.Compare(a.Name, "Name", StringComparison.OrdinalIgnoreCase) == 0)
                        m_szPageName = a.Value;
                foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                {
                    if (n.NodeType != XmlNodeType.Element || ExpandGrid(n))
                        continue;
                    XmlNode nameNode = FindChild(n, "Name");
                    PageComponent c = new PageComponent(nameNode != null ? nameNode.InnerText.Trim() : "", n.Name);
                    foreach (XmlNode p in n.ChildNodes)
                        if (p.NodeType == XmlNodeType.Element)
                            c.Property[p.Name] = p.InnerText;
                    AddComponent(c);
                    RefreshDisplay(c);
                }
            }
            SetFocusFirst();
            if (OnPageLoad != null)
                OnPageLoad(this, new PageLoadEventArgs(m_szPageName));
            Invalidate();
        }

        private static XmlNode FindChild(XmlNode n, string szName)
        {
            foreach (XmlNode p in n.ChildNodes)
                if (p.NodeType == XmlNodeType.Element && string.Compare(p.Name, szName, StringComparison.OrdinalIgnoreCase) == 0)
                    return p;
            return null;
        }

        private void AddComponent(PageComponent c)
        {
            if (c.Get("Top").Length == 0)
            {
                int nBottom = 0;
                foreach (PageComponent o in m_Components)
                    nBottom = Math.Max(nBottom, o.Number("Top") + Math.Max(o.Number("Height"), 0));
                c.Property["Left"] = c.Get("Left").Length == 0 ? "4" : c.Get("Left");
                c.Property["Top"] = (nBottom + 4).ToString();
            }
            if (c.Get("Width").Length == 0)
                c.Property["Width"] = "200";
            if (c.Get("Height").Length == 0)
                c.Property["Height"] = "24";
            m_Components.Add(c);
            if (c.Name.Length != 0 && !m_ByName.ContainsKey(c.Name))
                m_ByName.Add(c.Name, c);
        }

        /// <summary>Setting a component's Name: the page and its focus know it by the new name.</summary>
        private void Rename(PageComponent c, string szName)
        {
            m_ByName.Remove(c.Name);
            if (string.Compare(m_szFocusName, c.Name, StringComparison.OrdinalIgnoreCase) == 0)
                m_szFocusName = szName;
            c.Name = szName;
            m_ByName[szName] = c;
        }

        /// <summary>The named component; made (as a Label) when the page does not hold it.</summary>
        protected PageComponent GetComponent(string szName)
        {
            PageComponent c;
            if (!m_ByName.TryGetValue(szName, out c))
            {
                c = new PageComponent(szName, "Label");
                c.Property["Name"] = szName;
                AddComponent(c);
            }
            return c;
        }

        // The kernel refreshes the page's bound values while it is registered; this stand-in reads the
        // inputs bound to a kernel store (InputStorage, OCBrowser.Grid.cs) when the page registers.
        public void RegisterPageUpdateInfo()
        {
            LoadStorage();
        }

        public void UnRegisterPageUpdateInfo()
        {
        }

        /// <summary>
        /// A Display bound to a kernel state value (DisplaySource "K<n>") gets the value as its text; an input
        /// bound to a kernel store (InputStorage) is drawn again when the store's value changed.
        /// </summary>
        private void RefreshDisplay(PageComponent c)
        {
            string szStored = c.Get("InputStorage").Length == 0 ? null : c.Get("Value");
            if (szStored != c.Drawn)
            {
                c.Drawn = szStored;
                Invalidate(Bounds(c));
            }
            string szSource = c.Get("DisplaySource");
            int no, nDecimals;
            if (szSource.Length < 2 || char.ToUpper(szSource[0]) != 'K'
                || !int.TryParse(szSource.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out no))
                return;
            string szFormat = c.Get("DisplayFormat");
            if (string.Compare(szFormat, "Coordinate", StringComparison.OrdinalIgnoreCase) == 0)
                nDecimals = no > 100 && no <= 260 ? Cnc.State[261 + (no - 101) % 40] : 0;
            else if (!szFormat.StartsWith("Long:", StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(szFormat.Substring(5).TrimEnd('F', 'f'), NumberStyles.None, CultureInfo.InvariantCulture, out nDecimals))
                return;
            string szText = (Cnc.State[no] / Math.Pow(10, nDecimals)).ToString("F" + nDecimals, CultureInfo.InvariantCulture);
            if (szText == c.Get("Value"))
                return;
            c.Property["Value"] = szText;
            c.Value = null;
            Invalidate();
        }
        #endregion

        #region Focus
        private bool CanFocus(PageComponent c)
        {
            return c.Name.Length != 0 && (c.IsInput || c.IsButton) && c.Flag("Visible", true) && c.Flag("Enabled", true);
        }

        public void SetFocusFirst()
        {
            foreach (PageComponent c in m_Components)
                if (CanFocus(c))
                {
                    SetFocusTo(c.Name);
                    return;
                }
        }

        public void SetFocusTo(string szName)
        {
            if (m_szEditText != null)
                CloseEditor(false);
            m_szFocusName = szName;
            Invalidate();
            if (OnFocusChanged != null)
                OnFocusChanged(this, new BrowserEventArgs(szName, m_szPageName));
            if (OnHintChanged != null)
                OnHintChanged(this, new HintChangedEventArgs(szName));
        }

        /// <summary>Marks a component as if focused (nShow 1) or clears the mark (0).</summary>
        public void SetFakeFocus(string szName, int nShow)
        {
            m_szFakeFocusName = nShow != 0 && szName != null ? szName : "";
            Invalidate();
        }

        private void MoveFocus(int nStep)
        {
            List<PageComponent> list = new List<PageComponent>();
            foreach (PageComponent c in m_Components)
                if (CanFocus(c))
                    list.Add(c);
            if (list.Count == 0)
                return;
            int nAt = -1;
            for (int i = 0; i < list.Count; i++)
                if (string.Compare(list[i].Name, m_szFocusName, StringComparison.OrdinalIgnoreCase) == 0)
                    nAt = i;
            nAt = nAt < 0 ? 0 : (nAt + nStep + list.Count) % list.Count;
            SetFocusTo(list[nAt].Name);
        }
        #endregion

        #region Editing
        /// <summary>Stores the text typed so far (or the focused component's Value set by a keyboard) and closes the editor.</summary>
        public void ProcessKeyInFinish()
        {
            if (m_szFocusName.Length == 0)
                return;
            if (m_szEditText == null)
                m_szEditText = GetComponent(m_szFocusName).Get("Value");
            CloseEditor(true);
        }

        private bool RequestEdit()
        {
            IntPtr p = Marshal.StringToHGlobalUni(m_szFocusName);
            try
            {
                m_bRequestHandled = false;
                OnWindowEvent(OCBRNM_REQUESTEDIT, p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return m_bRequestHandled;
        }

        private void CloseEditor(bool bStore)
        {
            string szText = m_szEditText;
            m_szEditText = null;
            string szName = m_szFocusName;
            if (bStore)
            {
                PageComponent c = GetComponent(szName);
                if (!InRange(szText, c.Get("InputRange")))
                {
                    ErrorMessageEventArgs err = new ErrorMessageEventArgs(szName, "OCBrowser::ErrInvalidRange");
                    if (OnErrorMessage != null)
                        OnErrorMessage(this, err);
                }
                else if (szText.Length == 0 && string.Compare(c.Get("EmptyVal"), "ignor", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // EmptyVal "ignor": an empty entry leaves the value as it is
                }
                else
                {
                    c.Property["Value"] = szText;
                    c.Value = null;
                    Store(c);
                    IntPtr p = Marshal.StringToHGlobalUni(szName);
                    try
                    {
                        OnWindowEvent(OCBRNM_VALUECHANGED, p);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(p);
                    }
                }
            }
            Invalidate();
            if (OnEditorClose != null)
                OnEditorClose(this, new EditorCloseEventArgs(szName));
        }

        /// <summary>InputRange "min~max": a number inside it, or any text when the range is empty or not numeric.</summary>
        private static bool InRange(string szText, string szRange)
        {
            string[] parts = szRange.Split('~');
            double dMin, dMax, d;
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dMin)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dMax))
                return true;
            return double.TryParse(szText, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= dMin && d <= dMax;
        }

        /// <summary>The kernel control's notifications; a derived page may watch them and must call this.</summary>
        protected virtual void OnWindowEvent(uint nId, IntPtr Param)
        {
            string szText = Marshal.PtrToStringUni(Param);
            switch (nId)
            {
                case OCBRNM_REQUESTEDIT:
                    if (OnRequestEdit != null)
                    {
                        RequestEditEventArgs e = new RequestEditEventArgs(szText);
                        OnRequestEdit(this, e);
                        m_bRequestHandled = e.bHandled;
                    }
                    break;
                case OCBRNM_VALUECHANGED:
                    if (OnValueChanged != null)
                        OnValueChanged(this, new BrowserEventArgs(szText, m_szPageName));
                    break;
                case OCBRNM_DOACTION:
                    if (DoAction != null)
                        DoAction(this, new ActionEventArgs(szText));
                    break;
            }
        }
        #endregion

        #region Keys
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Left:
                    if (m_szEditText == null)
                        MoveFocus(-1);
                    break;
                case Keys.Down:
                case Keys.Right:
                    if (m_szEditText == null)
                        MoveFocus(1);
                    break;
                case Keys.Tab:
                    MoveFocus(e.Shift ? -1 : 1);
                    break;
                case Keys.Enter:
                    PressEnter();
                    break;
                case Keys.Escape:
                    if (m_szEditText != null)
                        CloseEditor(false);
                    break;
                case Keys.Back:
                    if (m_szEditText != null && m_szEditText.Length != 0)
                    {
                        m_szEditText = m_szEditText.Substring(0, m_szEditText.Length - 1);
                        Invalidate();
                    }
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void PressEnter()
        {
            if (m_szEditText != null)
            {
                CloseEditor(true);
                return;
            }
            if (m_szFocusName.Length == 0)
                return;
            PageComponent c = GetComponent(m_szFocusName);
            if (c.IsButton)
            {
                IntPtr p = Marshal.StringToHGlobalUni(c.Get("Action"));
                try
                {
                    OnWindowEvent(OCBRNM_DOACTION, p);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
            else if (c.IsInput && !RequestEdit())
            {
                m_szEditText = "";
                Invalidate();
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            char ch = e.KeyChar;
            if (e.Handled || char.IsControl(ch))
                return;
            if (m_szEditText == null)
            {
                if (m_RequestEditMode != Parm_RequestEditMode.REMODE_NUMORLETTERORSTAR || m_szFocusName.Length == 0
                    || !(char.IsLetterOrDigit(ch) || ch == '*') || !GetComponent(m_szFocusName).IsInput || RequestEdit())
                    return;
                m_szEditText = "";
            }
            m_szEditText += ch;
            e.Handled = true;
            Invalidate();
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            foreach (PageComponent c in m_Components)
            {
                if (!c.Flag("Visible", true))
                    continue;
                Rectangle r = Bounds(c);
                bool bFocus = string.Compare(c.Name, m_szFocusName, StringComparison.OrdinalIgnoreCase) == 0 && c.Name.Length != 0;
                bool bFake = string.Compare(c.Name, m_szFakeFocusName, StringComparison.OrdinalIgnoreCase) == 0 && c.Name.Length != 0;
                Color back = ParseColor(c.Get("BackColor"), Color.Empty);
                Color fore = ParseColor(c.Get("ForeColor"), ForeColor);
                if (!c.Flag("Enabled", true))
                    fore = SystemColors.GrayText;
                if (bFocus && Focused)
                {
                    back = SystemColors.Highlight;
                    fore = SystemColors.HighlightText;
                }
                if (back != Color.Empty)
                    using (SolidBrush b = new SolidBrush(back))
                        g.FillRectangle(b, r);
                if (c.IsInput || c.IsButton || c.Number("BorderStyle") != 0)
                    g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                if (bFocus || bFake)
                    using (Pen p = new Pen(fore))
                    {
                        p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        g.DrawRectangle(p, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
                    }
                if (c.Is("CheckBox") || c.Is("RadioButton"))
                {
                    // its box, marked while Select is True; the caption beside it
                    Rectangle box = new Rectangle(r.X + 3, r.Y + (r.Height - 13) / 2, 13, 13);
                    ButtonState state = (c.Flag("Select", false) ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat
                        | (c.Flag("Enabled", true) ? ButtonState.Normal : ButtonState.Inactive);
                    if (c.Is("CheckBox"))
                        ControlPaint.DrawCheckBox(g, box, state);
                    else
                        ControlPaint.DrawRadioButton(g, box, state);
                    r = new Rectangle(r.X + 19, r.Y, Math.Max(r.Width - 19, 0), r.Height);
                }
                string szText;
                if (bFocus && m_szEditText != null)
                    szText = m_szEditText + "_";
                else if (c.Items.Count > 0)
                {
                    string[] lines = new string[c.Items.Count];
                    for (int i = 0; i < lines.Length; i++)
                        lines[i] = c.Items[i]["Caption"] as string;
                    szText = string.Join("   ", lines);
                }
                else if ((c.ShowsCaption && c.Get("DisplaySource").Length == 0) || c.Get("Value").Length == 0)
                    szText = c.Get("Caption");
                else
                    szText = c.Get("Value");
                TextFormatFlags align = TextFormatFlags.Left;
                string szAlign = c.Get("Alignment");
                if (szAlign == "1")
                    align = TextFormatFlags.HorizontalCenter;
                else if (szAlign == "2")
                    align = TextFormatFlags.Right;
                TextRenderer.DrawText(g, szText, Font, r, fore, align | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
            if (m_BorderStyle != BorderStyle.None)
                ControlPaint.DrawBorder3D(g, ClientRectangle, m_BorderStyle == BorderStyle.Fixed3D ? Border3DStyle.Sunken : Border3DStyle.Flat);
        }

        /// <summary>The component's area on the page, stretched.</summary>
        private Rectangle Bounds(PageComponent c)
        {
            return new Rectangle((int)(c.Number("Left") * m_dHStretch), (int)(c.Number("Top") * m_dVStretch),
                (int)(c.Number("Width") * m_dHStretch), (int)(c.Number("Height") * m_dVStretch));
        }

        /// <summary>"r,g,b" or a colour name.</summary>
        protected static Color ParseColor(string s, Color def)
        {
            if (s.Length == 0)
                return def;
            string[] rgb = s.Split(',');
            int r, g, b;
            if (rgb.Length == 3 && int.TryParse(rgb[0].Trim(), out r) && int.TryParse(rgb[1].Trim(), out g) && int.TryParse(rgb[2].Trim(), out b))
                return Color.FromArgb(r & 255, g & 255, b & 255);
            Color c = Color.FromName(s.Trim());
            return c.IsKnownColor ? c : def;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }
        #endregion
    }
}
