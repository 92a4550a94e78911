using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;
using Timer = System.Windows.Forms.Timer;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// CncMon's main window as FrmBackgnd.CreateScreen joins it, for the screens of the program and file
    /// jobs: the backgnd page with its input line, the function-key bar, the ScreenManager with the
    /// window's handlers, the screens added in CreateScreen's order, and FrmBackgnd's action dispatch
    /// (high-priority keys aside: the ScreenManager's table, then the active screen). The use-time
    /// password popup is not added, so the jobs behind its lock can be reached. Modal dialogs are
    /// answered as an operator would, from a queue of answers; the prompts of message boxes are kept.
    /// The machine's external device is the USB disk.
    /// </summary>
    /// <summary>The program screens' window closed when the namespace's tests end.</summary>
    [SetUpFixture]
    public class ProgramsTearDown
    {
        [OneTimeTearDown]
        public void CloseShell()
        {
            Shell.Close();
        }
    }

    internal static class Shell
    {
        private static Form s_Form;
        private static ScreenManager s_Manager;
        private static Timer s_Answerer;
        private static Form s_Answering;

        private static OCBrowser Backgnd;
        public static OCFenuBar Fenu;
        /// <summary>The prompts of the message boxes shown, in order.</summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Answers for the next modal dialogs: text for an input box (OK), "Cancel" cancels it; "Yes",
        /// "No", "OK" press that button of a message box. A message box with no answer queued gets Yes
        /// (or OK); an input box with none is cancelled.
        /// </summary>
        public static readonly Queue<string> Answers = new Queue<string>();
        /// <summary>What the operator does on the next other modal windows (file dialogs, forms), in order.</summary>
        public static readonly Queue<Action<Form>> Operator = new Queue<Action<Form>>();

        /// <summary>A USB disk with nothing left on it by earlier tests, as the file lists of a test expect.</summary>
        public static void EmptyUsbDisk()
        {
            foreach (string d in System.IO.Directory.GetDirectories("/USBDisk"))
                System.IO.Directory.Delete(d, true);
            foreach (string f in System.IO.Directory.GetFiles("/USBDisk"))
                System.IO.File.Delete(f);
        }

        public static void Build()
        {
            // the copy box that the program's start makes (DiskUI), made again if an earlier test disposed it
            if (DiskUI.m_FileCopyBox.IsDisposed)
                typeof(DiskUI).TypeInitializer.Invoke(null, null);
            if (s_Form != null)
                return;
            // a machine whose external device is the USB disk (P3213 1), its parameters read again as on a change
            Cnc.Param[3213] = 1;
            if (Init.m_CanCycle == null)
                Init.MMI_Phase1();
            Machine.Refresh();

            s_Form = new Form();
            s_Form.ClientSize = new Size(Machine.Param.ScrResolutionWidth, Machine.Param.ScrResolutionHeight);
            Backgnd = new OCBrowser();
            Backgnd.Location = new Point(0, 0);
            Backgnd.Size = new Size(800, 550);
            s_Form.Controls.Add(Backgnd);
            CustomApi.OCB_Backgnd = Backgnd;
            Panel backBone = new Panel();
            backBone.Location = new Point(1, 21);
            backBone.Size = new Size(798, 478);
            Fenu = new OCFenuBar();
            Fenu.Location = new Point(0, 550);
            Fenu.Size = new Size(800, 45);
            Fenu.NumOfButton = 8;
            Fenu.FenuXML = Paths.Res.RePath(@"\Common\CncFenu.xml");
            Fenu.DoAction += delegate(object sender, ActionEventArgs e) { Do(sender, e.Action); };
            s_Form.Controls.Add(Fenu);
            CustomApi.Fbr_FunctionKey = Fenu;

            s_Manager = new ScreenManager(backBone);
            s_Manager.DoPutHint += delegate(object sender, ScreenBase.HintEventArgs e) { Backgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint; };
            s_Manager.DoReadInput += delegate(object sender, ScreenManager e) { e.SetInputLine(ReadInputLine()); };
            s_Manager.DoChangeFenu += delegate(object sender, ScreenBase.HintEventArgs e) { Fenu.LinkTo(e.Hint); };
            s_Manager.DoShowHelp += delegate(object sender, ScreenBase.CncHelpEventArgs e) { Fenu.LinkTo("Empty"); HelpBox.Show(e); };
            s_Manager.DoBrowserAction += delegate(object sender, ActionEventArgs e) { Do(sender, e.Action); };
            s_Manager.SendKeyBoardValueToInputLine += delegate(string value) { InputLine = value; };

            s_Manager.AddScreen(new Scr_TxtEditor(), s_Form);
            s_Manager.AddScreen(new Scr_FileMgr(), s_Form);
            s_Manager.AddScreen(new Scr_Simu(), s_Form);
            s_Manager.AddScreen(new Scr_MacroMgr(), s_Form);
            s_Manager.AddScrCustomXML(new Scr_CustomXml(), s_Form);
            s_Manager.AddScrPopupCustomXML(new Scr_CustomXml(true), s_Form);
            s_Manager.AddPopupScreen(new Scr_FileSel(), s_Form, ReLayout.Point(50, 5), ReLayout.Size(700, 455));
            s_Manager.AddPopupScreen(new Scr_SimuParam(), s_Form, ReLayout.Point(80, 55), ReLayout.Size(640, 450));
            s_Manager.AddPopupScreen(new Scr_KeyBoard(), s_Form, new Point(0, 0), new Size(0, 0));
            s_Manager.AddPopupScreen(new Scr_PopupInput(), s_Form, new Point(0, 0), new Size(0, 0));
            s_Manager.AddPopupScreen(new Scr_CallenoFileSystem(), s_Form, ReLayout.Point(50, 15), ReLayout.Size(700, 455));

            // the window's keys: the function keys to the bar, then the active screen (FrmBackgnd's KeyPreview)
            s_Form.KeyPreview = true;
            s_Form.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
                    Fenu.SendKeyDown(e.KeyCode);
                ScreenManager.ActiveScreen.On_KeyDown(sender, e);
            };
            s_Form.KeyUp += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
                    Fenu.SendKeyUp(e.KeyCode);
            };

            // the kernel's events, and the parameters read again when they change (Load, Cnc_OnParamChanged)
            CncEvent.CncParamChanged += delegate(object sender, EventArgs e) { Machine.Refresh(); };
            CncEvent.Enable();

            s_Answerer = new Timer();
            s_Answerer.Interval = 50;
            s_Answerer.Tick += AnswerDialogs;
            s_Answerer.Start();
            s_Form.Show();
            Pump(100);
        }

        /// <summary>
        /// The window closed at the end of the namespace: the answering timer stopped and disposed (so it
        /// does not answer the next namespace's boxes), the window and any form left open by these tests gone.
        /// </summary>
        public static void Close()
        {
            if (s_Answerer != null)
            {
                s_Answerer.Stop();
                s_Answerer.Tick -= AnswerDialogs;
                s_Answerer.Dispose();
                s_Answerer = null;
            }
            s_Answering = null;
            Answers.Clear();
            Operator.Clear();
            foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                if (f != s_Form && f.Modal && f.Visible && !f.IsDisposed)
                    f.Close();
            if (s_Form != null)
            {
                s_Form.Dispose();
                s_Form = null;
            }
            Application.DoEvents();
        }

        /// <summary>The text on the input line, as the operator keys it in (the screens read and clear it).</summary>
        public static string InputLine
        {
            get { return Backgnd.ComponentProperty["Inl_Inputbox.Value"]; }
            set { Backgnd.ComponentProperty["Inl_Inputbox.Value"] = value; }
        }

        private static string ReadInputLine()
        {
            string szResult = InputLine.Trim();
            InputLine = "";
            return szResult;
        }

        /// <summary>FrmBackgnd's dispatch of an action string, as the function keys raise it.</summary>
        public static void Do(string szActions)
        {
            Build();
            Do(Fenu, szActions);
        }

        /// <summary>FrmBackgnd's dispatch of an action string raised by sender (a screen, a page, the function keys).</summary>
        private static void Do(object sender, string szActions)
        {
            foreach (string s in szActions.Split(';'))
            {
                ActionEventArgs each = new ActionEventArgs(s);
                int i = s.IndexOf("_");
                string key = i != -1 ? s.ToUpper().Substring(0, i) : s;
                if (!s_Manager.ProcessAction(sender, each, key) && ScreenManager.ActiveScreen != null)
                    ScreenManager.ActiveScreen.ProcessAction(sender, each);
            }
            Pump(20);
        }

        public static T Screen<T>() where T : ScreenBase
        {
            return (T)ScreenManager.ActiveScreen;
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

        /// <summary>A key pressed and released on a control, as the message loop hands the keyboard's messages on.</summary>
        public static void Key(Control c, Keys key)
        {
            if (!c.Focused)
                c.Focus();
            Send(c, 0x100, (int)key);
            Send(c, 0x101, (int)key);
        }

        /// <summary>Characters typed on a control: each key's down, its character and its up.</summary>
        public static void Type(Control c, string szText)
        {
            foreach (char ch in szText)
            {
                int nKey = char.IsLetterOrDigit(ch) || ch == ' ' ? char.ToUpper(ch) : ch == '.' ? (int)Keys.OemPeriod : ch == '-' ? (int)Keys.OemMinus : 0;
                if (nKey != 0)
                    Send(c, 0x100, nKey);
                Send(c, 0x102, ch);
                if (nKey != 0)
                    Send(c, 0x101, nKey);
            }
        }

        private static void Send(Control c, int nMsg, int nParam)
        {
            Message m = Message.Create(c.Handle, nMsg, (IntPtr)nParam, IntPtr.Zero);
            if (!c.PreProcessMessage(ref m))
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
        }

        /// <summary>Moves a list's cursor to the named row with the arrow keys, as the operator does.</summary>
        public static void Select(ListView list, string szName)
        {
            // the list has the focus, as the operator's cursor is on it (a form left from earlier does not)
            Form owner = list.FindForm();
            if (owner != null)
                owner.Activate();
            list.Focus();
            // the list fills from the message loop: its rows are waited for
            for (int n = 0; n < 100 && list.Items.Count == 0; n++)
                Pump(20);
            Pump(20);
            Key(list, Keys.Home);
            Pump(10);
            for (int i = 0; i < list.Items.Count && (list.FocusedItem == null || list.FocusedItem.Text != szName); i++)
            {
                // the next row, or in an icon view laid out across, the next column
                ListViewItem at = list.FocusedItem;
                Key(list, Keys.Down);
                Pump(10);
                if (list.FocusedItem == at)
                {
                    Key(list, Keys.Right);
                    Pump(10);
                }
            }
            Assert.IsNotNull(list.FocusedItem, "no row " + szName);
            Assert.AreEqual(szName, list.FocusedItem.Text);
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
                    if (!Press(box, szAnswer == "Yes" || szAnswer == "No" || szAnswer == "OK" ? szAnswer : "Yes") && !Press(box, "OK"))
                        box.Close();
                };
            }
            else if (box is Frm_MMIInput)
            {
                if (szAnswer == null || szAnswer == "Cancel")
                {
                    if (szAnswer != null)
                        Answers.Dequeue();
                    act = delegate { Press(box, "Cancel"); };
                }
                else
                {
                    string szValue = Answers.Dequeue();
                    act = delegate
                    {
                        ((Frm_MMIInput)box).InputValue = szValue;
                        Press(box, "OK");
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
            else if (((Stopwatch)box.Tag).ElapsedMilliseconds > 3000)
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

        /// <summary>Clicks the button whose caption is the resource text of that answer.</summary>
        private static bool Press(Form box, string szAnswer)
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
