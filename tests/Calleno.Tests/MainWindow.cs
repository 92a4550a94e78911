using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;
using Timer = System.Windows.Forms.Timer;

namespace Calleno.Tests
{
    /// <summary>
    /// CncMon's main window, FrmBackgnd, as Main builds and shows it (one for a test process), and an
    /// operator at it: function keys and other keys go to the window's focused control as the keyboard
    /// sends them (the window sees them first, KeyPreview), values are typed on the input line, and the
    /// modal dialogs that open are answered. The use-time lock stays in force in the program (the
    /// start test shows it); these tests begin behind it: the password screen's once-a-second check
    /// is stopped before its first tick.
    /// </summary>
    internal static class MainWindow
    {
        public static global::CncMon.FrmBackgnd Form;
        /// <summary>The prompts of the message boxes shown, in order.</summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Answers for the next modal dialogs: text for an input box (OK), "Cancel" cancels it; "Yes",
        /// "No", "OK" press that button of a message box (F1 on a box with no buttons). A message box
        /// with no answer queued gets Yes (or OK), or is closed; an input box with none is cancelled.
        /// </summary>
        public static readonly Queue<string> Answers = new Queue<string>();
        /// <summary>What the operator does on the next other modal windows (file dialogs, forms), in order.</summary>
        public static readonly Queue<Action<Form>> Operator = new Queue<Action<Form>>();
        private static Timer s_Answerer;
        private static Form s_Answering;
        private static readonly HashSet<Form> s_Dialogs = new HashSet<Form>();

        public static OCFenuBar Bar
        {
            get { return CustomApi.Fbr_FunctionKey; }
        }

        public static ScreenBase Active
        {
            get { return ScreenManager.ActiveScreen; }
        }

        /// <summary>The window built and shown once; later calls bring the bar back to the main menu.</summary>
        public static void Start()
        {
            if (Form == null)
            {
                SB.InitMsgQueue();
                s_Answerer = new Timer();
                s_Answerer.Interval = 50;
                s_Answerer.Tick += AnswerDialogs;
                s_Answerer.Start();
                Form = new global::CncMon.FrmBackgnd();
                Scr_PassAP lockScreen = Find<Scr_PassAP>(Form);
                ((Timer)typeof(Scr_PassAP).GetField("m_tmrTime", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lockScreen)).Enabled = false;
                Form.Show();
                Form.Activate();
                Pump(300);
            }
            Home();
        }

        /// <summary>The window closed at the end of the test process's namespace, with the forms left open.</summary>
        public static void Close()
        {
            if (s_Answerer != null)
            {
                s_Answerer.Stop();
                s_Answerer.Dispose();
                s_Answerer = null;
            }
            Answers.Clear();
            Operator.Clear();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                if (f != Form && f.Modal && f.Visible && !f.IsDisposed)
                    f.Close();
            if (Form != null)
            {
                Form.Dispose();
                Form = null;
            }
            Application.DoEvents();
        }

        /// <summary>Esc until the bar shows the main menu.</summary>
        public static void Home()
        {
            for (int i = 0; i < 12 && Bar.ActiveFenu != "main"; i++)
                Key(Keys.Escape);
            Assert.AreEqual("main", Bar.ActiveFenu, "Esc does not lead back to the main menu");
        }

        /// <summary>
        /// The function keys of the named buttons, one after the other. A button that the bar does not
        /// show is looked for on the pages after it (its "Next" key), as the operator pages through.
        /// </summary>
        public static void Press(params string[] buttons)
        {
            foreach (string szName in buttons)
            {
                OCFenuBar.FenuButton b = Shown(szName);
                for (int i = 0; b == null && i < 6; i++)
                {
                    OCFenuBar.FenuButton next = Shown("Next");
                    if (next == null || !next.Enabled)
                        break;
                    Key(Keys.F1 + next.Position - 1);
                    b = Shown(szName);
                }
                Assert.IsNotNull(b, "no key " + szName + " on the menu " + Bar.ActiveFenu + " or its next pages");
                Assert.IsTrue(b.Enabled, "the key " + szName + " of " + Bar.ActiveFenu + " is disabled");
                Key(Keys.F1 + b.Position - 1);
            }
        }

        private static OCFenuBar.FenuButton Shown(string szName)
        {
            OCFenuBar.FenuButton b = Bar.Button[Bar.ActiveFenu + "." + szName];
            return b.Position > 0 && b.Visible ? b : null;
        }

        /// <summary>A value typed on the input line, then the keys of the named buttons.</summary>
        public static void Enter(string szValue, params string[] buttons)
        {
            InputLine = szValue;
            Press(buttons);
        }

        /// <summary>The text on the input line (the screens read and clear it).</summary>
        public static string InputLine
        {
            get { return CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"]; }
            set { CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = value; }
        }

        /// <summary>A key pressed and released on the control that has the focus (the window if none).</summary>
        public static void Key(Keys key)
        {
            Control c = Form;
            while (!c.Focused)
            {
                Control inner = c.Controls.Cast<Control>().FirstOrDefault(delegate(Control x) { return x.ContainsFocus; });
                if (inner == null)
                    break;
                c = inner;
            }
            Stroke(c, key);
        }

        /// <summary>A key pressed and released on a control, which takes the focus first.</summary>
        public static void Key(Control c, Keys key)
        {
            if (!c.Focused)
                c.Focus();
            Stroke(c, key);
        }

        private static void Stroke(Control c, Keys key)
        {
            Send(c, 0x100, (int)key);
            Send(c, 0x101, (int)key);
            Pump(30);
        }

        /// <summary>Characters typed on a control: each key's down, its character and its up.</summary>
        public static void Type(Control c, string szText)
        {
            if (!c.Focused)
                c.Focus();
            foreach (char ch in szText)
            {
                int nKey = char.IsLetterOrDigit(ch) || ch == ' ' ? char.ToUpper(ch) : ch == '.' ? (int)Keys.OemPeriod : ch == '-' ? (int)Keys.OemMinus : 0;
                if (nKey != 0)
                    Send(c, 0x100, nKey);
                Send(c, 0x102, ch);
                if (nKey != 0)
                    Send(c, 0x101, nKey);
            }
            Pump(30);
        }

        private static void Send(Control c, int nMsg, int nParam)
        {
            Message m = Message.Create(c.Handle, nMsg, (IntPtr)nParam, IntPtr.Zero);
            if (!c.PreProcessMessage(ref m))
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
        }

        /// <summary>Runs the message loop for nMilliseconds.</summary>
        public static void Pump(int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < nMilliseconds);
        }

        /// <summary>Runs the message loop until done() holds, at most nMilliseconds; whether it holds.</summary>
        public static bool PumpUntil(Func<bool> done, int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < nMilliseconds)
                Pump(10);
            return done();
        }

        /// <summary>The first control of type T inside c (depth first).</summary>
        public static T Find<T>(Control c) where T : Control
        {
            foreach (Control child in c.Controls)
            {
                if (child is T)
                    return (T)child;
                T inner = Find<T>(child);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        /// <summary>
        /// Answers the top modal window: a message box, an input box, or another as the operator queue says.
        /// The answer runs from the message loop (not inside the timer's tick), so a window it opens is answered too.
        /// </summary>
        private static void AnswerDialogs(object sender, EventArgs e)
        {
            Form box = null;
            foreach (Form f in Application.OpenForms)
                if (f.Modal && f.Visible)
                    box = f;
            if (box == null || box == s_Answering)
                return;
            if (s_Dialogs.Add(box))
                box.FormClosed += GiveFocusBack;
            MethodInvoker act = null;
            string szAnswer = Answers.Count > 0 ? Answers.Peek() : null;
            if (box is Frm_MMIMessageBox)
            {
                Label prompt = Find<Label>(box);
                Messages.Add(prompt != null ? prompt.Text : "");
                if (szAnswer == "Yes" || szAnswer == "No" || szAnswer == "OK")
                    Answers.Dequeue();
                act = delegate
                {
                    if (!Click(box, szAnswer == "Yes" || szAnswer == "No" || szAnswer == "OK" ? szAnswer : "Yes") && !Click(box, "OK"))
                    {
                        // a box with no buttons: F1 (the bar's OK) when the answer asks for it
                        if (szAnswer == "OK" || szAnswer == "Yes")
                            Key(box, Keys.F1);
                        else
                            box.Close();
                    }
                };
            }
            else if (box is Frm_MMIInput)
            {
                if (szAnswer == null || szAnswer == "Cancel")
                {
                    if (szAnswer != null)
                        Answers.Dequeue();
                    act = delegate { Click(box, "Cancel"); };
                }
                else
                {
                    string szValue = Answers.Dequeue();
                    act = delegate
                    {
                        ((Frm_MMIInput)box).InputValue = szValue;
                        Click(box, "OK");
                    };
                }
            }
            else if (Operator.Count > 0)
            {
                Action<Form> step = Operator.Dequeue();
                act = delegate { step(box); };
            }
            else if (box.Tag == null)
                box.Tag = Stopwatch.StartNew();
            else if (box.Tag is Stopwatch && ((Stopwatch)box.Tag).ElapsedMilliseconds > 3000)
            {
                // nothing left to do on it: the test failed to act, the window goes
                Messages.Add("unanswered " + box.GetType().Name);
                act = delegate { box.Close(); };
            }
            if (act == null)
                return;
            s_Answering = box;
            box.BeginInvoke((MethodInvoker)delegate
            {
                s_Answering = null;
                try
                {
                    act();
                }
                catch (Exception ex)
                {
                    Messages.Add("operator failed: " + ex.Message);
                    box.Close();
                }
            });
        }

        /// <summary>
        /// The window under a dialog gets the keyboard back when the dialog closes, as the device's window
        /// manager gives it (none runs here): the active screen takes the focus once the dialog is gone.
        /// </summary>
        private static void GiveFocusBack(object sender, FormClosedEventArgs e)
        {
            s_Dialogs.Remove((Form)sender);
            if (Form != null)
                Form.BeginInvoke((MethodInvoker)delegate
                {
                    if (!Form.ContainsFocus && Active != null)
                        Active.Focus();
                });
        }

        /// <summary>Clicks the button whose caption is the resource text of that answer.</summary>
        private static bool Click(Form box, string szAnswer)
        {
            string szCaption = ResMap.Lookup("MMI::Common::Btn" + szAnswer);
            foreach (Control c in box.Controls)
                if (c is Button && c.Text == szCaption && c.Visible)
                {
                    ((Button)c).PerformClick();
                    return true;
                }
            return false;
        }
    }
}
