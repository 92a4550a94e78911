using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The machine these jobs run on, laid before the library first reads it (it reads the machine
    /// once, at power-on: Machine's and Machine.Param's static constructors): serial servos
    /// (SoftMotion) whose drives answer on ports 1..4: X and Y on drives of vendor 2000, Z on vendor
    /// 1000, spindle S1 (axis 4) on vendor 2000; the spindle and ball-bar parameters of the adjust
    /// tests (AdjustParam.Xml) defined; a remote I/O COM1 that is on with station 1 set to two modules
    /// (one reading R100..103, one writing R200..203); the MMI settings read as the start reads them.
    /// The other jobs' machine has no serial servos, so these run in a process of their own (.ci/run);
    /// in a process whose library has read that other machine already, they are ignored.
    /// </summary>
    [SetUpFixture]
    public class SerialMachine
    {
        private static readonly int[] s_Params = { 9, 21, 22, 23, 24, 321, 322, 323, 324, 1621, 1791 };
        private readonly Dictionary<int, int> m_Saved = new Dictionary<int, int>();

        [OneTimeSetUp]
        public void PowerOn()
        {
            foreach (int no in s_Params)
                m_Saved[no] = Cnc.Param[no];
            Cnc.Param[9] = 102;
            int[] names = { 100, 200, 300, 1000 };
            int[] vendors = { 2000, 2000, 1000, 2000 };
            for (int i = 0; i < 4; i++)
            {
                Cnc.Param[21 + i] = i + 1;
                Cnc.Param[321 + i] = names[i];
                Cnc.ServoNet.WriteData(i + 1, 4120, 1, vendors[i]);
            }
            Cnc.Param[1621] = 4;
            Cnc.Param[1791] = 1;
            if (!Machine.isSerialServo)
            {
                PowerOff();
                Assert.Ignore("the library of this process read a machine without serial servos: these jobs run in a process of their own (.ci/run)");
            }
            for (int no = 1701; no <= 1736; no++)
                Cnc.Param.Define(no, 0, 99999, "");
            for (int no = 2501; no <= 2512; no++)
                Cnc.Param.Define(no, 0, 99999, "");
            CallenoRemoteInterfaceStruct.TComPortConfig com1 = new CallenoRemoteInterfaceStruct.TComPortConfig();
            com1.bEnabled = true;
            com1.ProtocolType = 1;
            com1.BaudrateType = 3;
            com1.nScanTime = 10;
            com1.nTimeout = 100;
            CallenoRemoteInterfaceAPI.WriteComPortConfig(1, com1);
            CallenoRemoteInterfaceStruct.TStationInfo station = new CallenoRemoteInterfaceStruct.TStationInfo();
            station.nID = 1;
            station.nModuleCount = 2;
            station.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[16];
            station.moduleInfoArray[0].nModuleID = 1;
            station.moduleInfoArray[0].szDeviceType = "DI16";
            station.moduleInfoArray[0].nRValue_Read = 100;
            station.moduleInfoArray[0].nRValue_ReadSize = 4;
            station.moduleInfoArray[1].nModuleID = 2;
            station.moduleInfoArray[1].szDeviceType = "DO16";
            station.moduleInfoArray[1].nRValue_Write = 200;
            station.moduleInfoArray[1].nRValue_WriteSize = 4;
            CallenoRemoteInterfaceAPI.WriteStationInfo(1, 1, station);
            MMIConfig.Init();
        }

        [OneTimeTearDown]
        public void PowerOff()
        {
            foreach (KeyValuePair<int, int> p in m_Saved)
                Cnc.Param[p.Key] = p.Value;
            for (int i = 0; i < 4; i++)
                Cnc.ServoNet.WriteData(i + 1, 4120, 1, 0);
            CallenoRemoteInterfaceAPI.WriteComPortConfig(1, new CallenoRemoteInterfaceStruct.TComPortConfig());
            CallenoRemoteInterfaceStruct.TStationInfo station = new CallenoRemoteInterfaceStruct.TStationInfo();
            station.moduleInfoArray = new CallenoRemoteInterfaceStruct.TModuleInfo[16];
            CallenoRemoteInterfaceAPI.WriteStationInfo(1, 1, station);
        }
    }

    /// <summary>
    /// CncMon's main window as FrmBackgnd.CreateScreen builds it: the Backgnd page (input line, hint),
    /// the back-bone panel the screens fill, the function-key bar with CncFenu.xml, and a ScreenManager
    /// wired as FrmBackgnd wires it. Actions are dispatched as Fbr_FunctionKey_DoAction does; keys go
    /// to the active screen first (KeyPreview), then to its focused page. Message and input boxes are
    /// answered as they open: their texts are kept in Dialogs.
    /// </summary>
    public sealed class CncMonShell : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly OCBrowser Backgnd = new OCBrowser();
        public readonly Panel BackBone = new Panel();
        public readonly OCFenuBar Fenu = new OCFenuBar();
        public readonly ScreenManager Manager;
        public ScreenBase Active;
        public readonly List<string> Dialogs = new List<string>();
        public readonly Queue<string> Answers = new Queue<string>();
        /// <summary>The serial drive writes that Machine reports (port, index, subindex, value), as FrmBackgnd hears them.</summary>
        public readonly List<string> DriveWrites = new List<string>();
        private readonly Timer m_Answerer = new Timer();

        public CncMonShell()
        {
            Form.Size = new System.Drawing.Size(800, 600);
            Form.KeyPreview = true;
            Backgnd.Size = new System.Drawing.Size(800, 550);
            Backgnd.Parent = Form;
            Backgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), true);
            CustomApi.OCB_Backgnd = Backgnd;
            BackBone.SetBounds(1, 21, 798, 478);
            BackBone.Parent = Form;
            Fenu.SetBounds(0, 550, 800, 50);
            Fenu.Parent = Form;
            Fenu.FenuXML = Paths.Res.RePath(@"\Common\CncFenu.xml");
            Fenu.DoAction += delegate (object s, ActionEventArgs e) { Do(e.Action); };
            CustomApi.Fbr_FunctionKey = Fenu;

            Manager = new ScreenManager(BackBone);
            Manager.DoPutHint += delegate (object s, ScreenBase.HintEventArgs e) { Backgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint; };
            Manager.DoReadInput += delegate (object s, ScreenManager e) { e.SetInputLine(ReadInputLine()); };
            Manager.DoChangeFenu += delegate (object s, ScreenBase.HintEventArgs e) { Fenu.LinkTo(e.Hint); };
            Manager.DoBrowserAction += delegate (object s, ActionEventArgs e) { Do(e.Action); };
            Manager.ActiveScreenChanged += delegate (ScreenBase screen) { if (screen != null) Active = screen; };
            Manager.SendKeyBoardValueToInputLine += delegate (string v) { Backgnd.ComponentProperty["Inl_Inputbox.Value"] = v; };

            Machine.SerialParamChange += DriveWritten;

            m_Answerer.Interval = 50;
            m_Answerer.Tick += AnswerDialogs;
            m_Answerer.Enabled = true;
            Form.Show();
        }

        public T Add<T>(T screen) where T : ScreenBase
        {
            Manager.AddScreen(screen, Form);
            return screen;
        }

        /// <summary>Runs an action list as Fbr_FunctionKey_DoAction does.</summary>
        public void Do(string szActions)
        {
            if (szActions.Length == 0)
                return;
            foreach (string s in szActions.Split(';'))
                if (!AuthoManager.CheckActionValid(s))
                    return;
            foreach (string s in szActions.Split(';'))
            {
                ActionEventArgs each = new ActionEventArgs(s);
                int i = s.IndexOf("_");
                string key = i != -1 ? s.ToUpper().Substring(0, i) : s;
                if (!Manager.ProcessAction(this, each, key) && Active != null)
                    Active.ProcessAction(this, each);
            }
        }

        /// <summary>Presses the function key of a button of a fenu (CncFenu.xml).</summary>
        public void Press(string szFenu, string szButton)
        {
            Fenu.LinkTo(szFenu);
            OCFenuBar.FenuButton b = Fenu.Button[szFenu + "." + szButton];
            Assert.IsTrue(b.Position > 0, szFenu + "." + szButton);
            Fenu.SendKeyDown(Keys.F1 + b.Position - 1);
            Fenu.SendKeyUp(Keys.F1 + b.Position - 1);
        }

        /// <summary>Types text into the input line.</summary>
        public void Input(string szText)
        {
            Backgnd.ComponentProperty["Inl_Inputbox.Value"] = szText;
        }

        public string Hint
        {
            get { return Backgnd.ComponentProperty["Lab_Hint.Caption"]; }
        }

        /// <summary>The page of the active screen (or of the panel open on it) that has the focus.</summary>
        public OCBrowser Page
        {
            get
            {
                ScreenBase s = Active.ActivePanel != null ? Active.ActivePanel : Active;
                if (s.ActiveBrowserOrCycleEdit.Type == ScreenBase.BrowserType.OCBrowser)
                    return s.ActiveBrowserOrCycleEdit.Browser;
                return Find<OCBrowser>(s);
            }
        }

        /// <summary>Lets the program run (timers, background loads) until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, string szWhat)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.Less(DateTime.Now, end, "waiting for " + szWhat);
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>A key: the active screen sees it first (KeyPreview), then the focused page.</summary>
        public void Key(Keys key)
        {
            KeyEventArgs e = new KeyEventArgs(key);
            Active.On_KeyDown(Form, e);
            if (!e.Handled)
                Call(Page, "OnKeyDown", e);
        }

        /// <summary>Types characters into the focused page's editor.</summary>
        public void Type(string szText)
        {
            foreach (char ch in szText)
                Call(Page, "OnKeyPress", new KeyPressEventArgs(ch));
        }

        /// <summary>Moves the focus of the page down to a component.</summary>
        public void FocusTo(string szName)
        {
            FocusTo(szName, Keys.Down);
        }

        /// <summary>Moves the focus of the page to a component with a key.</summary>
        public void FocusTo(string szName, Keys key)
        {
            for (int i = 0; i < 400 && Page.FocusName != szName; i++)
                Key(key);
            Assert.AreEqual(szName, Page.FocusName);
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T && c.Visible)
                    return (T)c;
                T inner = Find<T>(c);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        private string ReadInputLine()
        {
            string s = Backgnd.ComponentProperty["Inl_Inputbox.Value"].Trim();
            Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            return s;
        }

        private static void Call(Control c, string szMethod, EventArgs e)
        {
            typeof(Control).GetMethod(szMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Answers the modal boxes that are open: an input box gets the next answer typed in and OK
        /// (Cancel for "Cancel"); a message box gets its Yes or OK button pressed, or the button the
        /// next answer names ("No", "Cancel").
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form f in new List<Form>(OpenForms()))
            {
                if (f == Form || !f.Visible || !f.Modal)
                    continue;
                string szText = f.Text.Trim();
                foreach (Control c in f.Controls)
                    if (c is Label)
                        szText += "|" + c.Text;
                Dialogs.Add(szText);
                string szAnswer = Answers.Count > 0 ? Answers.Dequeue() : "";
                Button b = null;
                if (f is Frm_MMIInput)
                    ((Frm_MMIInput)f).InputValue = szAnswer;
                else if (szAnswer == "No" || szAnswer == "Cancel")
                    b = FindButton(f, szAnswer);
                else
                    b = FindButton(f, "Yes") ?? FindButton(f, "OK");
                if (b != null)
                    b.PerformClick();
                else
                    f.DialogResult = szAnswer == "Cancel" ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        private static Button FindButton(Control parent, string szName)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Text == ResMap.Lookup("MMI::Common::Btn" + szName))
                    return (Button)c;
                Button inner = FindButton(c, szName);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form f in Application.OpenForms)
                yield return f;
        }

        private void DriveWritten(int nPortID, int nIndex, int nSubIndex, int nValue)
        {
            DriveWrites.Add(nPortID + ":" + nIndex + ":" + nSubIndex + "=" + nValue);
        }

        public void Dispose()
        {
            Machine.SerialParamChange -= DriveWritten;
            m_Answerer.Enabled = false;
            m_Answerer.Dispose();
            Form.Dispose();
        }
    }
}
