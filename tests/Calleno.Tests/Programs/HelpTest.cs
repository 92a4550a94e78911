using System.Windows.Forms;
using Calleno.MMICommon;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// A screen's help page (F9: HelpBox and Frm_Help). Under Mono the help window's WebBrowser has no engine to
    /// draw with: its area stays blank, whatever it is given to show.
    /// </summary>
    [TestFixture]
    public class HelpTest : ProgramJob
    {
        /// <summary>F9 on the control; the help window's title, read before Esc closes it.</summary>
        private static string Help(Control at)
        {
            string szTitle = null;
            MainWindow.Operator.Enqueue(delegate(Form help)
            {
                szTitle = help.Text;
                MainWindow.Key(MainWindow.Find<WebBrowser>(help), Keys.Escape);
            });
            MainWindow.Key(at, Keys.F9);
            return szTitle;
        }

        [Test]
        public void F9_OpensTheScreensHelpPage_AndEscClosesIt()
        {
            ListView files = Operator.Files();
            StringAssert.EndsWith("\\Common\\Help\\HelpFileMgr.htm", Help(files));
            Assert.IsInstanceOf<Scr_FileMgr>(MainWindow.Active);
            Assert.AreEqual("Empty", MainWindow.Bar.ActiveFenu);

            // a screen whose page is not there: the window names none
            MainWindow.Home();
            MainWindow.Press("Machine", "Simulation");
            Assert.AreEqual("Cnc Help ", Help(MainWindow.Find<Calleno.OpenCNC.Forms.OCSimuView>(MainWindow.Active)));
        }
    }
}
