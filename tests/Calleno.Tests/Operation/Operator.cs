using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>
    /// CncMon's main window as FrmBackgnd.CreateScreen builds it, for the screens one test needs:
    /// the Backgnd page (hint and input line), the function-key bar on CncFenu.xml, and a
    /// ScreenManager on the Pan_BackBone rectangle, wired as FrmBackgnd wires it. Actions go the
    /// way Fbr_FunctionKey_DoAction sends them. Keys reach a control as the operator's keyboard
    /// sends them; a modal box that opens is answered and its text kept in Messages.
    /// </summary>
    internal sealed class Shell : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly OCBrowser Backgnd = new OCBrowser();
        public readonly OCFenuBar Fenubar = new OCFenuBar();
        public readonly ScreenManager Manager;
        public readonly List<string> Messages = new List<string>();
        /// <summary>Answers a modal form that opens, each 50 ms until it closes; the default is OK.</summary>
        public Action<Form> Answer = Ok;
        public ScreenBase Active;
        private readonly Timer m_tmrDialogs = new Timer();
        private readonly List<Form> m_Seen = new List<Form>();
        private static bool m_bEvents;

        public Shell()
        {
            UnsubscribeGone();
            if (!m_bEvents)
            {
                // Init.MMI_Phase1 and MMI_Phase4: the kernel's events reach the screens on the UI thread.
                CncEvent.Init();
                CncEvent.Enable();
                m_bEvents = true;
            }
            string szBackgnd = Paths.Res.RePath(@"\Common\AppData\Backgnd.xml");
            Form.FormBorderStyle = FormBorderStyle.None;
            Form.ClientSize = new Size(800, 600);
            Backgnd.Size = new Size(800, 550);
            Form.Controls.Add(Backgnd);
            Backgnd.DoAction += delegate(object s, ActionEventArgs e) { Do(e.Action); };
            Backgnd.LoadPage(szBackgnd, true);
            CustomApi.OCB_Backgnd = Backgnd;

            CustomApi.PanelRectangle rect = CustomApi.GetPanelRectangle(szBackgnd, "Pan_FenuBar");
            Fenubar.Location = new Point(rect.Left, rect.Top);
            Fenubar.Size = new Size(rect.Width, rect.Height);
            Fenubar.NumOfButton = 8;
            Fenubar.FenuXML = Paths.Res.RePath(@"\Common\CncFenu.xml");
            Fenubar.DoAction += delegate(object s, ActionEventArgs e) { Do(e.Action); };
            Form.Controls.Add(Fenubar);
            CustomApi.Fbr_FunctionKey = Fenubar;

            rect = CustomApi.GetPanelRectangle(szBackgnd, "Pan_BackBone");
            Panel backbone = new Panel();
            backbone.Location = new Point(rect.Left, rect.Top);
            backbone.Size = new Size(rect.Width, rect.Height);
            Manager = new ScreenManager(backbone);
            Manager.DoPutHint += delegate(object s, ScreenBase.HintEventArgs e) { Backgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint; };
            Manager.DoReadInput += delegate(object s, ScreenManager m) { m.SetInputLine(ReadInputLine()); };
            Manager.DoChangeFenu += delegate(object s, ScreenBase.HintEventArgs e) { Fenubar.LinkTo(e.Hint); };
            Manager.DoBrowserAction += delegate(object s, ActionEventArgs e) { Do(e.Action); };
            Manager.ActiveScreenChanged += delegate(ScreenBase scr) { if (scr != null) Active = scr; };
            Manager.SendKeyBoardValueToInputLine += delegate(string v) { Backgnd.ComponentProperty["Inl_Inputbox.Value"] = v; };
            Form.Show();

            m_tmrDialogs.Interval = 50;
            m_tmrDialogs.Tick += AnswerDialogs;
            m_tmrDialogs.Enabled = true;
        }

        public void Add(ScreenBase screen)
        {
            Manager.AddScreen(screen, Form);
        }

        public void AddPopup(ScreenBase screen, Point location, Size size)
        {
            Manager.AddPopupScreen(screen, Form, location, size);
        }

        /// <summary>FrmBackgnd.Fbr_FunctionKey_DoAction: each action of a ";" list by its key.</summary>
        public void Do(string szActions)
        {
            foreach (string s in szActions.Split(';'))
            {
                if (s.Length == 0 || !AuthoManager.CheckActionValid(s))
                    continue;
                ActionEventArgs e = new ActionEventArgs(s);
                int i = s.IndexOf("_");
                string key = i == -1 ? s : s.ToUpper().Substring(0, i);
                if (key == "FENULINKTO")
                    Fenubar.LinkTo(s.Substring(11));
                else if (!Manager.ProcessAction(this, e, key) && Active != null)
                    Active.ProcessAction(this, e);
            }
            Wait(0);
        }

        /// <summary>The operator presses a function key: the bar runs the button at that place.</summary>
        public void Press(Keys fkey)
        {
            Fenubar.SendKeyDown(fkey);
            Fenubar.SendKeyUp(fkey);
            Wait(0);
        }

        /// <summary>Types a value into the input line, as the keyboard does there.</summary>
        public void Input(string szValue)
        {
            Backgnd.ComponentProperty["Inl_Inputbox.Value"] = szValue;
        }

        private string ReadInputLine()
        {
            string szResult = Backgnd.ComponentProperty["Inl_Inputbox.Value"].Trim();
            Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            return szResult;
        }

        /// <summary>The control of type T on the screen nearest to it (a page, a text box, a sub-screen).</summary>
        public static T Find<T>(Control parent) where T : Control
        {
            Queue<Control> queue = new Queue<Control>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
                foreach (Control c in queue.Dequeue().Controls)
                {
                    if (c is T)
                        return (T)c;
                    queue.Enqueue(c);
                }
            return null;
        }

        /// <summary>
        /// A key pressed while the control has the focus: the window sees it first (KeyPreview), and
        /// FrmBackgnd hands it to the active screen's On_KeyDown; then the control takes it.
        /// </summary>
        public void Key(Control c, Keys key)
        {
            KeyEventArgs e = new KeyEventArgs(key);
            if (Active != null)
                Active.On_KeyDown(Form, e);
            if (!e.Handled)
                Invoke(c, "OnKeyDown", e);
            Invoke(c, "OnKeyUp", new KeyEventArgs(key));
            Wait(0);
        }

        /// <summary>Text typed while the control has the focus (each character's key, then the character), then the keys after it.</summary>
        public void Type(Control c, string szText, params Keys[] then)
        {
            foreach (char ch in szText)
            {
                KeyEventArgs e = new KeyEventArgs(ch == '.' ? Keys.OemPeriod : ch == '-' ? Keys.OemMinus : (Keys)char.ToUpperInvariant(ch));
                if (Active != null)
                    Active.On_KeyDown(Form, e);
                Invoke(c, "OnKeyPress", new KeyPressEventArgs(ch));
            }
            foreach (Keys k in then)
                Key(c, k);
        }

        /// <summary>Moves the focus of a page to a component as the arrow keys do.</summary>
        public void FocusTo(OCBrowser page, string szName)
        {
            for (int i = 0; i < 100 && page.FocusName != szName; i++)
                Key(page, Keys.Down);
            Assert.AreEqual(szName, page.FocusName);
        }

        private static void Invoke(Control c, string szMethod, EventArgs e)
        {
            typeof(Control).GetMethod(szMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        /// <summary>Lets the window's timers run for a while.</summary>
        public static void Wait(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        /// <summary>
        /// The modal form opened last is answered, after this tick (a box that its answer opens is
        /// answered on a later tick).
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x != Form && x.Modal);
            if (f == null)
                return;
            if (!m_Seen.Contains(f))
            {
                m_Seen.Add(f);
                Messages.Add(Texts(f));
            }
            Form.BeginInvoke(new Action<Form>(Answer), f);
        }

        /// <summary>OK: a message box's OK, a file dialog's OK key (F1) on the name it shows.</summary>
        public static void Ok(Form f)
        {
            if (f is Calleno.MMICommon.Dialog.Frm_FileDialog)
                KeyOn(f, Keys.F1);
            else
                f.DialogResult = DialogResult.OK;
        }

        /// <summary>A key pressed and let go on a dialog.</summary>
        public static void KeyOn(Form f, Keys key)
        {
            Invoke(f, "OnKeyDown", new KeyEventArgs(key));
            Invoke(f, "OnKeyUp", new KeyEventArgs(key));
        }

        private static string Texts(Control c)
        {
            string s = c.Text;
            foreach (Control child in c.Controls)
                s += "|" + Texts(child);
            return s;
        }

        public void Dispose()
        {
            m_tmrDialogs.Enabled = false;
            if (Active != null)
                Active.setScreenHide(Active);
            Form.Dispose();
            UnsubscribeGone();
        }

        /// <summary>
        /// The screens gone with a window leave the library's static events, as the program's end
        /// would: no closed window of this or another test hears the kernel any more.
        /// </summary>
        public static void UnsubscribeGone()
        {
            foreach (Type t in new Type[] { typeof(CncEvent), typeof(Calleno.MMICommon.Event.MMIEvent), typeof(MMIApi), typeof(Machine.Param) })
                foreach (FieldInfo field in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Delegate d = field.GetValue(null) as Delegate;
                    if (d == null)
                        continue;
                    foreach (Delegate one in d.GetInvocationList())
                        if (one.Target is Control && ((Control)one.Target).IsDisposed)
                            d = Delegate.Remove(d, one);
                    field.SetValue(null, d);
                }
        }
    }

    /// <summary>
    /// CncMon's own main window (FrmBackgnd) as Main starts it, for the jobs that its timers run;
    /// message boxes are answered OK and their texts kept in Messages.
    /// </summary>
    internal sealed class CncMonWindow : IDisposable
    {
        public readonly global::CncMon.FrmBackgnd Form;
        public readonly List<string> Messages = new List<string>();
        private readonly Timer m_tmrDialogs = new Timer();

        public CncMonWindow()
        {
            Calleno.MMICommon.Install_Backup.SB.InitMsgQueue();
            m_tmrDialogs.Interval = 50;
            m_tmrDialogs.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is Frm_MMIMessageBox)
                    {
                        Messages.Add(f.Text);
                        f.DialogResult = DialogResult.OK;
                    }
            };
            m_tmrDialogs.Enabled = true;
            Form = new global::CncMon.FrmBackgnd();
            Form.Show();
            Shell.Wait(0);
        }

        /// <summary>
        /// The window's timer (m_tmrTime: 1 s, m_tmr300ms) ticks n times, as time passing does; from
        /// then on the test, not the clock, moves that timer.
        /// </summary>
        public void Tick(string szTimer, int n)
        {
            Timer t = (Timer)typeof(global::CncMon.FrmBackgnd).GetField(szTimer, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
            MethodInfo onTick = typeof(Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic);
            t.Enabled = false;
            for (int i = 0; i < n; i++)
                onTick.Invoke(t, new object[] { EventArgs.Empty });
            Shell.Wait(0);
        }

        public void Dispose()
        {
            m_tmrDialogs.Enabled = false;
            Form.Dispose();
            Shell.UnsubscribeGone();
        }
    }

    /// <summary>
    /// The machine as the tests' power-on leaves it (three axes X, Y, Z in group 1), with what the
    /// operation screens read besides: three decimals on each axis, spindle 1 on group 1 (R791), and
    /// the USB disk as external device (P3213), which CncMon reads on the parameter change.
    /// </summary>
    [SetUpFixture]
    public class OperationSetUp
    {
        [OneTimeSetUp]
        public void OperationMachine()
        {
            for (int i = 0; i < 3; i++)
                Calleno.OpenCNC.Cnc.State[261 + i] = 3;
            Calleno.OpenCNC.Cnc.PLC.RRegister[791] = 1;
            Calleno.OpenCNC.Cnc.Param[3213] = 1;
            Calleno.MMICommon.Machine.Refresh();
        }
    }
}
