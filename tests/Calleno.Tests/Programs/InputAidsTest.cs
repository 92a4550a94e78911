using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// The input aids on a touch panel: the on-screen keyboard (Scr_KeyBoard) that a page's key opens, and the
    /// value popup (Scr_PopupInput) on the maker's keys (ProgramsSetUp).
    /// </summary>
    [TestFixture]
    public class InputAidsTest : ProgramJob
    {
        private const string PAGES = "/DiskC/OCRes/Common/AppData/";
        private bool m_bTouch;

        [OneTimeSetUp]
        public void Page()
        {
            File.WriteAllText(PAGES + "JOBS9INPUT.XML",
                "<Screen Name=\"Jobs9Input\">" +
                "<INPUT><Name>Inp_Len</Name><Value>10</Value><InputRange>0~100</InputRange><Left>10</Left><Top>10</Top></INPUT>" +
                "<Button><Name>Btn_Kbd</Name><Caption>Keyboard</Caption><Action>CustomKeyBoard</Action><Left>10</Left><Top>40</Top></Button>" +
                "</Screen>");
            // a touch panel (the MMI reads it from P3251 at its start)
            m_bTouch = Machine.Param.isTouchEnable;
            Machine.Param.isTouchEnable = true;
        }

        [OneTimeTearDown]
        public void Restore()
        {
            Machine.Param.isTouchEnable = m_bTouch;
            File.Delete(PAGES + "JOBS9INPUT.XML");
        }


        /// <summary>The maker's page with an input of 10 and a keyboard button.</summary>
        private static OCBrowser Input()
        {
            MainWindow.Press("CusF3", "Input");
            return MainWindow.Find<OCBrowser>(MainWindow.Active);
        }

        /// <summary>A key of a page pressed with a touch: the key focused, Enter.</summary>
        private static void Touch(OCBrowser page, string szKey)
        {
            page.SetFocusTo(szKey);
            MainWindow.Key(page, Keys.Enter);
        }

        [Test]
        public void OnScreenKeyboard_TypesIntoTheInputLine_AndItsBackspaceMendsATypo()
        {
            OCBrowser page = Input();
            MainWindow.InputLine = "";
            Touch(page, "Btn_Kbd");
            Assert.IsInstanceOf<Scr_KeyBoard>(MainWindow.Active);
            OCBrowser keyboard = MainWindow.Find<OCBrowser>(MainWindow.Active);
            foreach (string szKey in new[] { "Key_1", "Key_2", "Key_5", "Key_Backspace", "Key_4", "Key_Enter" })
                Touch(keyboard, szKey);
            Assert.AreEqual("124", MainWindow.InputLine);
            Assert.IsInstanceOf<Scr_CustomXml>(MainWindow.Active);
        }

        [Test]
        public void ValuePopup_SetsAndAddsToTheFocusedValue_ButNotText()
        {
            OCBrowser page = Input();
            foreach (string[] step in new[] { new[] { "Inc", "2.5", "12.5" }, new[] { "Abs", "abc", "12.5" }, new[] { "Abs", "40", "40" } })
            {
                page.SetFocusTo("Inp_Len");
                MainWindow.Press(step[0]);
                Assert.IsInstanceOf<Scr_PopupInput>(MainWindow.Active);
                TextBox box = MainWindow.Find<TextBox>(MainWindow.Active);
                MainWindow.Type(box, step[1]);
                MainWindow.Key(box, Keys.Enter);
                Assert.AreEqual(step[2], page.ComponentProperty["Inp_Len.Value"]);
            }
        }
    }
}
