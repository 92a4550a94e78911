using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// The input aids on a touch panel: the on-screen keyboard (Scr_KeyBoard), the value popup (Scr_PopupInput),
    /// the multi-value box (Frm_MMIMultiInput) and the soft input panel's size (SIPKeyBoard, CALLENO_SIP.XML).
    /// </summary>
    [TestFixture]
    public class InputAidsTest
    {
        private const string PAGES = "/DiskC/OCRes/Common/AppData/";
        private bool m_bTouch;

        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
            Directory.CreateDirectory(PAGES);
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

        /// <summary>A custom page with an input of 10 and a keyboard button.</summary>
        private static OCBrowser Page()
        {
            Shell.Do("CUSTOMXML_JOBS9INPUT.XML");
            return Shell.Find<OCBrowser>(Shell.Screen<Scr_CustomXml>());
        }

        /// <summary>A key of a page pressed with a touch: the key focused, Enter.</summary>
        private static void Touch(OCBrowser page, string szKey)
        {
            page.SetFocusTo(szKey);
            Shell.Key(page, Keys.Enter);
        }

        [Test]
        public void OnScreenKeyboard_TypesIntoTheInputLine_AndItsBackspaceMendsATypo()
        {
            OCBrowser page = Page();
            Shell.InputLine = "";
            Touch(page, "Btn_Kbd");
            Assert.IsInstanceOf<Scr_KeyBoard>(ScreenManager.ActiveScreen);
            OCBrowser keyboard = Shell.Find<OCBrowser>(ScreenManager.ActiveScreen);
            foreach (string szKey in new[] { "Key_1", "Key_2", "Key_5", "Key_Backspace", "Key_4", "Key_Enter" })
                Touch(keyboard, szKey);
            Assert.AreEqual("124", Shell.InputLine);
            Assert.IsInstanceOf<Scr_CustomXml>(ScreenManager.ActiveScreen);
        }

        [Test]
        public void ValuePopup_SetsAndAddsToTheFocusedValue_ButNotText()
        {
            OCBrowser page = Page();
            page.SetFocusTo("Inp_Len");
            foreach (string[] step in new[] { new[] { "DoIncrementalModifyValue", "2.5", "12.5" },
                                              new[] { "DoAbsoluteModifyValue", "abc", "12.5" },
                                              new[] { "DoAbsoluteModifyValue", "40", "40" } })
            {
                Shell.Do(step[0]);
                Assert.IsInstanceOf<Scr_PopupInput>(ScreenManager.ActiveScreen);
                TextBox box = Shell.Find<TextBox>(ScreenManager.ActiveScreen);
                Shell.Type(box, step[1]);
                Shell.Key(box, Keys.Enter);
                Assert.AreEqual(step[2], page.ComponentProperty["Inp_Len.Value"]);
            }
        }

        [Test]
        public void MultiValueBox_ReturnsEachValueTyped_AndTheSoftPanelHasItsSize()
        {
            Shell.Operator.Enqueue(delegate(Form box)
            {
                List<TextBox> fields = new List<TextBox>();
                foreach (Control c in box.Controls)
                    if (c is TextBox)
                        fields.Add((TextBox)c);
                fields[0].Text = "";
                Shell.Type(fields[0], "3");
                fields[1].Text = "";
                Shell.Type(fields[1], "-1.5");
                foreach (Control c in box.Controls)
                    if (c is Button && c.Text == "MMI::Common::BtnOK")
                        ((Button)c).PerformClick();
            });
            DialogResult result = MultiInputBox.Show("Arguments", "", 2, new List<string> { "P1", "P2" }, new List<string> { "0", "0" });
            Assert.AreEqual(DialogResult.OK, result);
            CollectionAssert.AreEqual(new[] { "3", "-1.5" }, MultiInputBox.InputValueList);

            Assert.AreEqual(new System.Drawing.Size(480, 160), SIPKeyBoard.GetKeyBoardSize());
        }
    }
}
