using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>
    /// CncMon's main window as FrmBackgnd.CreateScreen builds it (back-bone panel, function-key bar,
    /// background page with the input line, ScreenManager and the action dispatcher of
    /// Fbr_FunctionKey_DoAction) for the screens a test adds; with the operator's keys and the
    /// answers to the dialogs the screens open.
    /// </summary>
    internal sealed class Backgnd : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly Panel BackBone = new Panel();
        public readonly OCFenuBar Fenu = new OCFenuBar();
        public readonly OCBrowser Page = new OCBrowser();
        public readonly ScreenManager Manager;
        public ScreenBase Active;

        public Backgnd()
        {
            Device.Lay();
            Dialogs.Clear();
            Form.Size = new Size(800, 600);
            BackBone.Location = new Point(1, 21);
            BackBone.Size = new Size(798, 478);
            Form.Controls.Add(BackBone);
            Page.LoadPage(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), true);
            Fenu.NumOfButton = 8;
            Fenu.FenuXML = Paths.Res.RePath(@"\Common\CncFenu.xml");
            Fenu.DoAction += delegate(object s, ActionEventArgs e) { Do(e.Action); };
            CustomApi.Fbr_FunctionKey = Fenu;
            CustomApi.OCB_Backgnd = Page;
            Manager = new ScreenManager(BackBone);
            Manager.DoPutHint += delegate(object s, ScreenBase.HintEventArgs e) { Page.ComponentProperty["Lab_Hint.Caption"] = e.Hint; };
            Manager.DoReadInput += delegate(object s, ScreenManager e) { e.SetInputLine(ReadInputLine()); };
            Manager.DoChangeFenu += delegate(object s, ScreenBase.HintEventArgs e) { Fenu.LinkTo(e.Hint); };
            Manager.DoChangeFenuButton += delegate(object s, ScreenBase.FenuEventArgs e)
            {
                Fenu.Button[e.FenuName.Length == 0 ? e.ButtonName : e.FenuName + "." + e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            };
            Manager.DoBrowserAction += delegate(object s, ActionEventArgs e) { Do(e.Action); };
            Manager.ActiveScreenChanged += delegate(ScreenBase screen) { if (screen != null) Active = screen; };
            Form.Show();
        }

        public T Add<T>(T screen) where T : ScreenBase
        {
            Manager.AddScreen(screen, Form);
            return screen;
        }

        public T AddPopup<T>(T screen, int nWidth, int nHeight) where T : ScreenBase
        {
            Manager.AddPopupScreen(screen, Form, new Point(230, 150), new Size(nWidth, nHeight));
            return screen;
        }

        /// <summary>An action as the fenu, a page or a screen raises it (FrmBackgnd.Fbr_FunctionKey_DoAction).</summary>
        public void Do(string szActions)
        {
            if (szActions.Length == 0)
                return;
            foreach (string s in szActions.Split(';'))
                if (!AuthoManager.CheckActionValid(s))
                    return;
            foreach (string s in szActions.Split(';'))
            {
                int i = s.IndexOf("_");
                string key = i != -1 ? s.ToUpper().Substring(0, i) : s;
                if (Manager.ProcessAction(this, new ActionEventArgs(s), key) || Active == null)
                    continue;
                if (key == "DLL")
                {
                    // FrmBackgnd.DLL: the method runs on the innermost panel of the active screen
                    ScreenBase screen = Active;
                    while (screen.ActivePanel != null)
                        screen = screen.ActivePanel;
                    screen.DoDllAction(s.Substring(4));
                }
                else
                    Active.ProcessAction(this, new ActionEventArgs(s));
            }
            Application.DoEvents();
        }

        /// <summary>The text typed on the input line, read (and cleared) when a screen asks for it.</summary>
        public string Input
        {
            set { Page.ComponentProperty["Inl_Inputbox.Value"] = value; }
        }

        private string ReadInputLine()
        {
            string s = Page.ComponentProperty["Inl_Inputbox.Value"].Trim();
            Page.ComponentProperty["Inl_Inputbox.Value"] = "";
            return s;
        }

        public void Dispose()
        {
            if (TestContext.CurrentContext.Result.Outcome.Status == NUnit.Framework.Interfaces.TestStatus.Failed)
                TestContext.WriteLine("Dialogs:\n" + string.Join("\n", Dialogs.Seen.ToArray()));
            Form.Dispose();
        }

        /// <summary>
        /// A value entered into a page's input as the operator does: typed on the input line, then Enter on
        /// the field; the field takes the line's text unless the screen took it when the edit was asked for.
        /// </summary>
        public void Edit(OCBrowser page, string szComponent, string szValue)
        {
            page.SetFocusTo(szComponent);
            Input = szValue;
            Key(page, Keys.Enter);
            if (Page.ComponentProperty["Inl_Inputbox.Value"] == szValue)
            {
                Input = "";
                Type(page, szValue);
            }
            Key(page, Keys.Enter);
            Application.DoEvents();
        }

        /// <summary>A key pressed on a control (a page, a text, a list).</summary>
        public static void Key(Control c, Keys key)
        {
            KeyEventArgs e = new KeyEventArgs(key);
            Invoke(c, "OnKeyDown", e);
            Invoke(c, "OnKeyUp", e);
        }

        /// <summary>Text typed on a control.</summary>
        public static void Type(Control c, string szText)
        {
            foreach (char ch in szText)
                Invoke(c, "OnKeyPress", new KeyPressEventArgs(ch));
        }

        private static void Invoke(Control c, string szMethod, EventArgs e)
        {
            typeof(Control).GetMethod(szMethod, BindingFlags.Instance | BindingFlags.NonPublic, null,
                new Type[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>The first control of type T on a control, searched depth first.</summary>
        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    return (T)c;
                T t = Find<T>(c);
                if (t != null)
                    return t;
            }
            return null;
        }
    }

    /// <summary>The operator's answers to the modal dialogs, given in order while each one is open.</summary>
    internal static class Dialogs
    {
        private static readonly Queue<Action<Form>> m_Answers = new Queue<Action<Form>>();
        private static readonly List<string> m_Seen = new List<string>();
        private static readonly Timer m_Timer = NewTimer();
        private static int m_nWaited;

        private static Timer NewTimer()
        {
            Timer t = new Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                Form top = Form.ActiveForm;
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.Visible)
                        top = f;
                if (top == null || !top.Modal)
                {
                    m_nWaited = 0;
                    return;
                }
                // a dialog that no answer waits for is closed after two seconds, and noted
                if (m_Answers.Count == 0 && ++m_nWaited < 40)
                    return;
                m_nWaited = 0;
                m_Seen.Add((m_Answers.Count == 0 ? "Unanswered " : "") + top.GetType().Name + ": " + Texts(top));
                if (m_Answers.Count == 0)
                    top.DialogResult = DialogResult.Cancel;
                else
                    m_Answers.Dequeue()(top);
            };
            return t;
        }

        /// <summary>Answers the next dialog.</summary>
        public static void Answer(Action<Form> answer)
        {
            m_Answers.Enqueue(answer);
            m_Timer.Enabled = true;
        }

        public static void Answer(DialogResult result)
        {
            Answer(delegate(Form f) { f.DialogResult = result; });
        }

        /// <summary>Answers the next dialog with texts typed into its boxes, in their order, and OK.</summary>
        public static void AnswerText(params string[] texts)
        {
            Answer(delegate(Form f)
            {
                List<TextBox> boxes = new List<TextBox>();
                Collect(f, boxes);
                for (int i = 0; i < texts.Length && i < boxes.Count; i++)
                    boxes[i].Text = texts[i];
                f.DialogResult = DialogResult.OK;
            });
        }

        private static void Collect(Control c, List<TextBox> boxes)
        {
            foreach (Control child in c.Controls)
            {
                if (child is TextBox)
                    boxes.Add((TextBox)child);
                Collect(child, boxes);
            }
        }

        /// <summary>Answers the next dialog with a click on its button of that field name (a file dialog's Btn_Ok).</summary>
        public static void AnswerClick(string szButton)
        {
            Answer(delegate(Form f) { Field<Button>(f, szButton).PerformClick(); });
        }

        /// <summary>A control of a dialog by its field's name.</summary>
        public static T Field<T>(Form f, string szField) where T : Control
        {
            for (Type t = f.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(szField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(f);
            }
            return null;
        }

        /// <summary>Text typed into the dialog's box of that field name (a file dialog's TxtFileName), then its Enter.</summary>
        public static void Type(Form f, string szBox, string szText)
        {
            TextBox box = Field<TextBox>(f, szBox);
            box.Text = szText;
            Backgnd.Key(box, Keys.Return);
        }

        /// <summary>The dialogs answered so far: type and texts.</summary>
        public static List<string> Seen
        {
            get { return m_Seen; }
        }

        public static int Pending
        {
            get { return m_Answers.Count; }
        }

        public static void Clear()
        {
            m_Answers.Clear();
            m_Seen.Clear();
            m_Timer.Enabled = true;
        }

        private static string Texts(Control c)
        {
            string s = c.Text;
            foreach (Control child in c.Controls)
                s += " | " + Texts(child);
            return s;
        }
    }

    /// <summary>The program's data files laid on the device's disks, as they ship (001_Calleno/res).</summary>
    internal static class Device
    {
        private static bool m_bLaid;

        public static void Lay()
        {
            if (m_bLaid)
                return;
            m_bLaid = true;
            string res = Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res");
            foreach (string disk in Directory.GetDirectories(res))
                Copy(disk, "/" + Path.GetFileName(disk));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(from))
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}

/// <summary>Before any test of the assembly reads a resource (Paths.Res finds its folders once): the data files laid.</summary>
[SetUpFixture]
public class CncMonDeviceLayout
{
    [OneTimeSetUp]
    public void Lay()
    {
        Calleno.Tests.CncMonSystem.Device.Lay();
    }
}
