using System;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>The main window closed at the end of the System area's test process.</summary>
    [SetUpFixture]
    public class SystemWindow
    {
        [OneTimeTearDown]
        public void Close()
        {
            MainWindow.Close();
        }
    }

    /// <summary>What the operator does on the System area's pages, through the main window's keys.</summary>
    internal static class Op
    {
        public const string AUTHO = "/DiskC/OpenCNC/Data/Autho.xml";

        /// <summary>
        /// The users: the maker M (password "mk"), the machine's administrator U, nobody logged in (DEFAULT),
        /// one end user OP1 (password "op"); DEFAULT may not edit the rights. (The rights screen reads the
        /// actions once a process: every test that shows it writes these.)
        /// </summary>
        public static void WriteUsers()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AUTHO));
            System.IO.File.WriteAllText(AUTHO, "<Autho>"
                + "<Action Name=\"EditAuthority\" Index=\"1\" Children=\"\"/>"
                + "<Action Name=\"EditSystemSet\" Index=\"2\" Children=\"\"/>"
                + "<Action Name=\"EditNetworkSet\" Index=\"3\" Children=\"\"/>"
                + "<User Group=\"Calleno\" Name=\"CALLENO\" Password=\"\"/>"
                + "<User Group=\"Maker\" Name=\"M\" Password=\"mk\"/>"
                + "<User Group=\"Admin\" Name=\"U\" Password=\"\"/>"
                + "<User Group=\"Default\" Name=\"DEFAULT\" Password=\"\"><Right Action=\"EditAuthority\" Value=\"false\"/></User>"
                + "<User Group=\"EndUser\" Name=\"OP1\" Password=\"op\"><Right Action=\"EditAuthority\" Value=\"false\"/></User>"
                + "</Autho>");
            AuthoManager.Init();
        }

        /// <summary>The main window at its main menu, with the System key on (parameter 3223, the maker's).</summary>
        public static void Start()
        {
            MainWindow.Start();
            if (Cnc.Param[3223] != 1)
            {
                Cnc.Param[3223] = 1;
                Cnc.Simulate.ParamChanged();
                Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Bar.Button["SystemManager"].Enabled; }, 3000));
            }
            MainWindow.Messages.Clear();
            MainWindow.Answers.Clear();
            MainWindow.Operator.Clear();
            // the install keys that an install or a restore turns off until the restart, on as at power-on
            foreach (string szKey in new string[] { "DisagnosticSysAdmin.InstallSoftware", "DisagnosticSysAdmin.InstallImage",
                "DisagnosticSysAdmin.RestoreSys", "SysFileManager.importSysFile", "DeviceManager.DeviceInstall" })
                MainWindow.Bar.Button[szKey].Enabled = true;
        }

        /// <summary>The first page of the active screen (or of the control given).</summary>
        public static OCBrowser Page(Control c = null)
        {
            return MainWindow.Find<OCBrowser>(c ?? MainWindow.Active);
        }

        /// <summary>
        /// A value entered into a page's input: the field focused, the value typed on the input line and
        /// Enter on the field; a field that opens its own editor takes the value typed into it.
        /// </summary>
        public static void Edit(OCBrowser page, string szComponent, string szValue)
        {
            page.SetFocusTo(szComponent);
            MainWindow.InputLine = szValue;
            MainWindow.Key(page, Keys.Enter);
            if (MainWindow.InputLine == szValue)
            {
                MainWindow.InputLine = "";
                MainWindow.Type(page, szValue);
            }
            MainWindow.Key(page, Keys.Enter);
        }

        /// <summary>What the operator does on the next modal window (a file dialog, a form).</summary>
        public static void OnNextWindow(Action<Form> step)
        {
            MainWindow.Operator.Enqueue(step);
        }

        /// <summary>A control of a window by its field's name.</summary>
        public static T Field<T>(Form f, string szField)
        {
            for (Type t = f.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo field = t.GetField(szField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(f);
            }
            return default(T);
        }

        /// <summary>A file named in a file dialog, then its Enter.</summary>
        public static void Open(Form f, string szName)
        {
            TextBox box = Field<TextBox>(f, "TxtFileName");
            box.Text = szName;
            MainWindow.Key(box, Keys.Return);
        }

        /// <summary>A value typed into the first box of a dialog (a multiple input), then its OK key (F1).</summary>
        public static Action<Form> Typed(string szValue)
        {
            return delegate(Form f)
            {
                System.Threading.Thread.Sleep(550);     // the dialog takes no key in its first half second
                TextBox box = MainWindow.Find<TextBox>(f);
                box.Text = szValue;
                MainWindow.Key(box, Keys.F1);
            };
        }

        /// <summary>A dialog's OK button (a file dialog's Btn_Ok) clicked.</summary>
        public static void Ok(Form f)
        {
            Field<Button>(f, "Btn_Ok").PerformClick();
        }

        /// <summary>Pumps until the message boxes seen number n (the dialogs are answered from the loop).</summary>
        public static void WaitMessages(int n)
        {
            MainWindow.PumpUntil(delegate { return MainWindow.Messages.Count >= n; }, 3000);
        }
    }
}
