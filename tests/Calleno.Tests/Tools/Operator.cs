using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    /// <summary>The work-frame and tool jobs at CncMon's main window, on a controller its maker programmed as a Mill: closed when the namespace ends.</summary>
    [SetUpFixture]
    public class ToolsMainWindow
    {
        [OneTimeSetUp]
        public void ProgramMill()
        {
            Cnc.Simulate.ProgramMachine("Mill", "");
        }

        [OneTimeTearDown]
        public void Close()
        {
            MainWindow.Close();
        }
    }

    /// <summary>The operator's steps that the jobs of these tests share.</summary>
    internal static class At
    {
        /// <summary>The main window at its main menu over an idle machine in AUTO, X, Y and Z homed.</summary>
        public static void Start()
        {
            // each message box leaves the bar's way back longer by its own menu and the one it came from
            for (int i = 0; MainWindow.Form != null && i < 40 && MainWindow.Bar.ActiveFenu != "main"; i++)
                MainWindow.Key(Keys.Escape);
            MainWindow.Start();
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            Cnc.State.CncMode = Cnc.ECncMode.Auto;
            for (int no = 16; no <= 18; no++)
                Cnc.PLC.SBit[no] = 0xFF;
            MainWindow.Messages.Clear();
            MainWindow.Answers.Clear();
        }

        private static readonly List<System.Type> s_Built = new List<System.Type>();

        /// <summary>
        /// A screen that CncMon builds only on another machine, built as FrmBackgnd builds it there (once):
        /// the tests begin behind the check that hides it, and say which.
        /// </summary>
        public static void Build(ScreenBase screen)
        {
            if (s_Built.Contains(screen.GetType()))
                return;
            s_Built.Add(screen.GetType());
            Part<ScreenManager>(MainWindow.Form, "m_screenManager").AddScreen(screen, MainWindow.Form);
        }

        /// <summary>The page of the active screen.</summary>
        public static T Page<T>() where T : OCBrowser
        {
            return MainWindow.Find<T>(MainWindow.Active);
        }

        /// <summary>
        /// The cursor on a field, a value typed on the input line and Enter; when the page opens its own
        /// editor for the field instead, the value is keyed into that and Enter closes it.
        /// </summary>
        public static void Enter(OCBrowser page, string field, string value)
        {
            page.SetFocusTo(field);
            MainWindow.InputLine = value;
            MainWindow.Key(page, Keys.Enter);
            if (typeof(OCBrowser).GetField("m_szEditText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page) != null)
            {
                MainWindow.InputLine = "";
                MainWindow.Type(page, value);
                MainWindow.Key(page, Keys.Enter);
            }
        }

        /// <summary>A control of a screen, as the screen keeps it.</summary>
        public static T Part<T>(object screen, string field)
        {
            return (T)screen.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>The bar shows that menu.</summary>
        public static void Menu(string fenu)
        {
            Assert.AreEqual(fenu, MainWindow.Bar.ActiveFenu);
        }
    }
}
