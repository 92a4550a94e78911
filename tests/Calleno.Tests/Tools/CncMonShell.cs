using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    /// <summary>
    /// CncMon's main window as FrmBackgnd puts it together for its screens: the backbone panel the
    /// ScreenManager lays them on, the function-key bar, the input line (read once, then cleared),
    /// the dispatch of an action (split on ';', keyed by the upper-cased text before the first '_',
    /// then the screens' table, last the active screen) and its keys (the active screen's On_KeyDown,
    /// then the focused control). Message boxes that a job raises are answered (Yes or OK while Accept
    /// holds, else No or Cancel) and their prompts kept in Boxes.
    /// </summary>
    internal sealed class CncMonShell : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly Panel BackBone = new Panel();
        public readonly OCFenuBar Fenu = new OCFenuBar();
        public readonly ScreenManager Manager;
        public ScreenBase Active;
        public string InputLine = "";
        public bool Accept = true;
        public readonly List<string> Boxes = new List<string>();
        private readonly Timer m_BoxWatch = new Timer();
        private readonly List<Action> m_Restore = new List<Action>();
        private readonly List<ScreenBase> m_Screens = new List<ScreenBase>();

        /// <summary>CncMon's window over an idle controller; its status and mode are put back when it closes.</summary>
        public CncMonShell()
        {
            Cnc.ECncStatus status = Cnc.State.CncStatus;
            Cnc.ECncMode mode = Cnc.State.CncMode;
            m_Restore.Add(delegate { Cnc.State.CncStatus = status; Cnc.State.CncMode = mode; });
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            // the state the jobs rely on, set here rather than left by another fixture: X, Y, Z homed
            // (S16..S18), AUTO mode; all put back when the shell closes
            Cnc.State.CncMode = Cnc.ECncMode.Auto;
            for (int no = 16; no <= 18; no++)
                S(no, 0xFF);
            Form.Size = new System.Drawing.Size(800, 600);
            BackBone.Location = new System.Drawing.Point(1, 21);
            BackBone.Size = new System.Drawing.Size(798, 478);
            Fenu.NumOfButton = 5;
            Fenu.FenuXML = Paths.Res.RePath(@"\Common\CncFenu5.xml");
            Fenu.Parent = Form;
            Fenu.DoAction += delegate(object sender, ActionEventArgs e) { Do(sender, e.Action); };
            CustomApi.Fbr_FunctionKey = Fenu;

            Manager = new ScreenManager(BackBone);
            Manager.DoReadInput += delegate(object sender, ScreenManager e) { e.SetInputLine(ReadInputLine()); };
            Manager.DoBrowserAction += delegate(object sender, ActionEventArgs e) { Do(sender, e.Action); };
            Manager.ActiveScreenChanged += delegate(ScreenBase screen) { if (screen != null) Active = screen; };
            Manager.SendKeyBoardValueToInputLine += delegate(string value) { InputLine = value; };

            m_BoxWatch.Interval = 50;
            m_BoxWatch.Tick += AnswerBoxes;
            m_BoxWatch.Enabled = true;
            Form.Show();
        }

        public T Add<T>(T screen) where T : ScreenBase
        {
            Manager.AddScreen(screen, Form);
            m_Screens.Add(screen);
            return screen;
        }

        public T AddPopup<T>(T screen, int x, int y, int width, int height) where T : ScreenBase
        {
            Manager.AddPopupScreen(screen, Form, new System.Drawing.Point(x, y), new System.Drawing.Size(width, height));
            m_Screens.Add(screen);
            return screen;
        }

        /// <summary>An action as a function key, a page button or a screen raises it.</summary>
        public void Do(string action)
        {
            Do(this, action);
        }

        private void Do(object sender, string action)
        {
            if (action.Length == 0)
                return;
            foreach (string s in action.Split(';'))
                if (!AuthoManager.CheckActionValid(s))
                    return;
            foreach (string s in action.Split(';'))
            {
                int i = s.IndexOf("_");
                string key = i != -1 ? s.ToUpper().Substring(0, i) : s;
                ActionEventArgs e = new ActionEventArgs(s);
                if (!Manager.ProcessAction(sender, e, key) && Active != null)
                    Active.ProcessAction(sender, e);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Types a line into the input line, moves to the field and presses Enter on it; when the page
        /// opens its own editor for the field instead, the line is keyed into that and Enter closes it.
        /// </summary>
        public void Enter(OCBrowser page, string field, string line)
        {
            page.SetFocusTo(field);
            InputLine = line;
            Key(page, Keys.Enter);
            if (typeof(OCBrowser).GetField("m_szEditText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page) != null)
            {
                InputLine = "";
                Type(page, line);
                Key(page, Keys.Enter);
            }
        }

        /// <summary>A key pressed on the main window: the active screen sees it, then the focused control.</summary>
        public void Key(Control focused, Keys key)
        {
            KeyEventArgs e = new KeyEventArgs(key);
            if (Active != null)
                Active.On_KeyDown(Form, e);
            Invoke(focused, "OnKeyDown", e);
            Application.DoEvents();
        }

        /// <summary>Characters typed into the focused control.</summary>
        public void Type(Control focused, string text)
        {
            foreach (char c in text)
                Invoke(focused, "OnKeyPress", new KeyPressEventArgs(c));
        }

        /// <summary>Lets the screens' timers run for the time given.</summary>
        public void Wait(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A kernel parameter changed, as FrmBackgnd takes the kernel's parameter-changed event: the
        /// machine's settings are read again and a tool-manager switch is passed on.
        /// </summary>
        public void Param(int no, int value)
        {
            int old = Cnc.Param[no];
            m_Restore.Add(delegate { ChangeParam(no, old); });
            ChangeParam(no, value);
        }

        private void ChangeParam(int no, int value)
        {
            Cnc.Param[no] = value;
            Machine.Refresh();
            if (Machine.Param.ToolMgr_isChange())
                Do("P3228Change");
        }

        /// <summary>Kernel values the job reads; each is put back when the shell closes.</summary>
        public void State(int no, int value)
        {
            int old = Cnc.State[no];
            m_Restore.Add(delegate { Cnc.State[no] = old; });
            Cnc.State[no] = value;
        }

        public void Registry(int no, int value)
        {
            int old = Cnc.RegistryVar[no];
            m_Restore.Add(delegate { Cnc.RegistryVar[no] = old; });
            Cnc.RegistryVar[no] = value;
        }

        public void R(int no, int value)
        {
            int old = Cnc.PLC.RRegister[no];
            m_Restore.Add(delegate { Cnc.PLC.RRegister[no] = old; });
            Cnc.PLC.RRegister[no] = value;
        }

        public void S(int no, byte value)
        {
            byte old = Cnc.PLC.SBit[no];
            m_Restore.Add(delegate { Cnc.PLC.SBit[no] = old; });
            Cnc.PLC.SBit[no] = value;
        }

        /// <summary>Runs when the shell closes, its screens hidden: puts back what the job wrote.</summary>
        public void OnClose(Action undo)
        {
            m_Restore.Add(undo);
        }

        /// <summary>A control of a screen, as the screen keeps it.</summary>
        public static T Part<T>(object screen, string field)
        {
            return (T)screen.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        private static void Invoke(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        private string ReadInputLine()
        {
            string line = InputLine.Trim();
            InputLine = "";
            return line;
        }

        private void AnswerBoxes(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms)
            {
                Frm_MMIMessageBox box = f as Frm_MMIMessageBox;
                if (box == null || !box.Visible)
                    continue;
                Button answer = null;
                foreach (Control c in box.Controls)
                {
                    if (c is Label)
                        Boxes.Add(c.Text);
                    string[] keys = Accept ? new string[] { "MMI::Common::BtnYes", "MMI::Common::BtnOK" } : new string[] { "MMI::Common::BtnNo", "MMI::Common::BtnCancel" };
                    if (c is Button && (c.Text == ResMap.Lookup(keys[0]) || c.Text == ResMap.Lookup(keys[1])))
                        answer = (Button)c;
                }
                if (answer != null)
                    answer.PerformClick();
                else
                    box.Close();
                return;
            }
        }

        public void Dispose()
        {
            m_BoxWatch.Enabled = false;
            m_BoxWatch.Tick -= AnswerBoxes;
            m_BoxWatch.Dispose();
            foreach (ScreenBase screen in m_Screens)
                if (screen.Visible)
                    screen.setScreenHide(screen);
            for (int i = m_Restore.Count - 1; i >= 0; i--)
                m_Restore[i]();
            Form.Dispose();
        }
    }

    /// <summary>The input limits that CncMon's start takes from the machine.</summary>
    [SetUpFixture]
    public class CncMonStart
    {
        [OneTimeSetUp]
        public void Start()
        {
            Assert.AreEqual(2, Machine.Param.CtrlPrecision, "the kernel's parameters were read before they were set");
            Machine.Limit.GetLimitValue();
        }
    }
}

namespace Calleno.Tests
{
    /// <summary>
    /// The kernel at power-on, before any program reads it: the parameters of a three-axis machine (X, Y,
    /// Z on drives 1 to 3, in axis group 1, with absolute encoders) at 0.001 mm, in metric mode (G71).
    /// </summary>
    [SetUpFixture]
    public class DevicePowerOn
    {
        [OneTimeSetUp]
        public void PowerOn()
        {
            Cnc.Param[17] = 2;
            for (int i = 0; i < 3; i++)
            {
                Cnc.Param[21 + i] = i + 1;
                Cnc.Param[321 + i] = (i + 1) * 100;
                Cnc.Param[701 + i] = 1;
                Cnc.Param[201 + i] = 3;
            }
            Cnc.State[76] = 71;
            // CALLENO_FENU=8: the controller with eight function keys (CncFenu.xml), as CI's second pass runs CncMon's jobs
            if (Environment.GetEnvironmentVariable("CALLENO_FENU") == "8")
                Cnc.Param[3205] = 1;
        }
    }
}
