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
    public class HelpTest
    {
        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
        }

        /// <summary>F9 on the screen shown; the help window's title, read before Esc closes it.</summary>
        private static string Help(Control screen)
        {
            string szTitle = null;
            Shell.Operator.Enqueue(delegate(Form help)
            {
                szTitle = help.Text;
                Shell.Key(Shell.Find<WebBrowser>(help), Keys.Escape);
            });
            Shell.Key(screen, Keys.F9);
            return szTitle;
        }

        [Test]
        public void F9_OpensTheScreensHelpPage_AndEscClosesIt()
        {
            Shell.Do("ShowProgramFileMang");
            string szTitle = Help(Shell.Find<ListView>(Shell.Screen<Scr_FileMgr>()));
            StringAssert.EndsWith("\\Common\\Help\\HelpFileMgr.htm", szTitle);
            Assert.IsInstanceOf<Scr_FileMgr>(ScreenManager.ActiveScreen);
            Assert.AreEqual("Empty", Shell.Fenu.ActiveFenu);

            // a screen whose page is not there: the window names none
            Shell.Do("ShowMenuSimulation");
            Assert.AreEqual("Cnc Help ", Help(ScreenManager.ActiveScreen));
        }
    }
}
