/*
 * Checks the maker's custom screens and the cycle-table editor by writing page XML into the pages
 * folder, pressing keys through MainWindow and asserting on the controls the screens build, string
 * registers 3990 and 3991, the message log and the saved files. Each test writes its own pages
 * before pressing CusF3, and the teardown deletes them once after all tests. Window<T> reaches a
 * control a custom page registered by its component name. Dialog prompts are answered from
 * MainWindow.Answers, queued before the key that raises them.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// The maker's custom screens (Scr_CustomXml with its text, simulation and file-list windows, popups and
    /// popup panels) and the cycle-table editor with its .cyc files, through the maker's keys (ProgramsSetUp).
    /// </summary>
    [TestFixture]
    public class CustomScreenTest : ProgramJob
    {
        /// <summary>The maker's pages (the screens' actions name them in capitals).</summary>
        private const string PAGES = "/DiskC/OCRes/Common/AppData/";


        /// <summary>
        /// Runs once after every test of the fixture; File.Delete does nothing for an absent file,
        /// so teardown still passes when a test failed before writing its page.
        /// </summary>
        [OneTimeTearDown]
        public void RemovePages()
        {
            foreach (string szPage in new[] { "JOBS9PAGE.XML", "JOBS9POP.XML", "JOBS9PAN.XML", "DrillTable.xml" })
                File.Delete(PAGES + szPage);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the name belongs to a control of another type.
        /// </summary>
        private static T Window<T>(string szName) where T : Control
        {
            return (T)ExtCompManager.FindCompInfo(szName).obj;
        }

        [Test]
        public void CustomPage_ShowsTheProgramNamedByItsRegister_AndItsListPicksAFile()
        {
            // The text and simulation windows both load the program named by register 3990; the
            // file list stores the picked name in register 3991 and its SelectedActions set the
            // captions of both labels.
            File.WriteAllText(PAGES + "JOBS9PAGE.XML",
                "<Screen Name=\"Jobs9Page\">" +
                "<Label><Name>Lab_Part</Name><Caption>none</Caption></Label><Label><Name>Lab_Size</Name><Left>300</Left><Top>0</Top><Width>80</Width><Height>26</Height><Caption>none</Caption></Label>" +
                "<OCText><Name>Jobs9Text</Name><Left>0</Left><Top>30</Top><Width>300</Width><Height>200</Height><Mode>1</Mode><FileSource>L3990</FileSource></OCText>" +
                "<OCSimu><Name>Jobs9Simu</Name><Left>300</Left><Top>30</Top><Width>300</Width><Height>200</Height><SimuMode>0</SimuMode><FileSource>L3990</FileSource></OCSimu>" +
                "<FileList><Name>Jobs9List</Name><Left>0</Left><Top>240</Top><Width>600</Width><Height>150</Height><Directory>\\USBDisk\\Jobs9Parts</Directory><Filter>*.*</Filter>" +
                "<SelectedStorage>L3991</SelectedStorage><SelectedActions>CUSTOMATTR_Lab_Part.Caption=picked;CUSTOMATTR_Lab_Size.Caption=12.5</SelectedActions></FileList>" +
                "</Screen>");
            // Three blocks reaching X20: the simulation below is expected to count 3 lines and a
            // maximum X of 20.
            File.WriteAllText(Operator.NC + "O9501", "G0 X0 Y0\r\nG1 X20 Y10\r\nM30\r\n");
            Directory.CreateDirectory("/USBDisk/Jobs9Parts");
            File.WriteAllText("/USBDisk/Jobs9Parts/A1", "");
            File.WriteAllText("/USBDisk/Jobs9Parts/A2", "");
            Cnc.RegistryVar.PutString(3990, "O9501");

            MainWindow.Press("CusF3", "Page");
            Scr_CustomXml screen = (Scr_CustomXml)MainWindow.Active;
            // The text window shows the program without its final line break.
            Assert.AreEqual("G0 X0 Y0\r\nG1 X20 Y10\r\nM30", Window<OCText>("Jobs9Text").Text);
            OCSimuView simu = Window<OCSimuView>("Jobs9Simu");
            Assert.AreEqual(3, simu.LineNo);
            Assert.AreEqual(20, simu.ObjectMargin.Xmax);

            ListView files = MainWindow.Find<ListView>(Window<OBFileList>("Jobs9List"));
            Operator.Select(files, "A2");
            // Enter on the list item stores the pick in 3991 and runs the actions.
            MainWindow.Key(files, Keys.Enter);
            Assert.AreEqual("A2", Cnc.RegistryVar.GetString(3991));
            Assert.AreEqual("picked", MainWindow.Find<OCBrowser>(screen).ComponentProperty["Lab_Part.Caption"]);
            Assert.AreEqual("12.5", MainWindow.Find<OCBrowser>(screen).ComponentProperty["Lab_Size.Caption"]);

            // the program the register names is not there
            Cnc.RegistryVar.PutString(3990, "O9599");
            // Page reloads the screen, which reads register 3990 again; Messages[0] assumes no
            // earlier box in this test, since Home clears the log.
            MainWindow.Press("Page");
            Assert.AreEqual("MMI::Setup::Msg_FileNotFound", MainWindow.Messages[0]);
        }

        [Test]
        public void PopupPage_AndPopupPanel_OpenAndClose()
        {
            File.WriteAllText(PAGES + "JOBS9POP.XML", "<Screen Name=\"Jobs9Pop\"><Label><Name>Lab_Msg</Name><Caption>Tool change</Caption></Label></Screen>");
            File.WriteAllText(PAGES + "JOBS9PAN.XML", "<Screen Name=\"Jobs9Pan\"><Label><Name>Lab_Pan</Name><Caption>Panel</Caption></Label></Screen>");
            MainWindow.Press("CusF3", "Page");
            Scr_CustomXml main = (Scr_CustomXml)MainWindow.Active;

            MainWindow.Press("Pop");
            Scr_CustomXml popup = (Scr_CustomXml)MainWindow.Active;
            Assert.AreSame(ScreenManager.Screen_PopupCustomXML, popup);
            Assert.AreEqual("Tool change", MainWindow.Find<OCBrowser>(popup).ComponentProperty["Lab_Msg.Caption"]);
            // The popup's 300x200 goes through ReLayout.Size, so the expectation follows the
            // display's scaling.
            Assert.AreEqual(Calleno.MMICommon.Tools.ReLayout.Size(300, 200), popup.Size);
            Assert.AreEqual("ExitPopup", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Exit");
            Assert.AreSame(main, MainWindow.Active);
            Assert.AreEqual("Jobs9", MainWindow.Bar.ActiveFenu);

            MainWindow.Press("Panel");
            // The panel is found as a child of the main screen; unlike the popup, it does not
            // become the active screen.
            Scr_PopupCustomPanel panel = MainWindow.Find<Scr_PopupCustomPanel>(main);
            Assert.IsTrue(panel.Visible);
            Assert.AreEqual("Panel", MainWindow.Find<OCBrowser>(panel).ComponentProperty["Lab_Pan.Caption"]);
            MainWindow.Press("ClosePanel");
            Assert.IsFalse(panel.Visible);
        }

        [Test]
        public void CycleTable_IsMadeEditedSavedAndLoaded_AsACycFile()
        {
            File.WriteAllText(PAGES + "DrillTable.xml",
                "<Screen Name=\"DrillTable\"><INPUT><Name>Inp_Depth</Name><Field>Depth</Field><Value></Value></INPUT>" +
                "<INPUT><Name>Inp_Feed</Name><Field>Feed</Field><Value></Value></INPUT></Screen>");
            // The database directory with backslashes turned into slashes; the file is removed
            // first so File.Exists after New proves New wrote it.
            string szFile = CustomApi.m_XMLDB_DataBaseDir.Replace('\\', '/') + "/Part9.cyc";
            File.Delete(szFile);

            // The name New asks for; answers are taken in the order the dialogs appear.
            MainWindow.Answers.Enqueue("Part9");
            MainWindow.Press("CusF3", "New");
            Assert.IsTrue(File.Exists(szFile));
            OCCycleEdit table = CustomApi.OCC_Custom;
            Assert.AreEqual(1, table.Length);

            // line 1: depth 5, feed 100; a line appended: depth 8
            foreach (string[] field in new[] { new[] { "Inp_Depth", "5" }, new[] { "Inp_Feed", "100" } })
            {
                // Each field is entered as an operator does: focus, Enter to open its editor, the
                // value, Enter to commit.
                table.SetFocusTo(field[0]);
                MainWindow.Key(table, Keys.Enter);
                MainWindow.Type(table, field[1]);
                MainWindow.Key(table, Keys.Enter);
            }
            MainWindow.Press("Append");
            // PageDown moves to the appended line, whose depth starts empty.
            MainWindow.Key(table, Keys.PageDown);
            Assert.AreEqual("", table.ComponentProperty["Inp_Depth.Value"]);
            table.SetFocusTo("Inp_Depth");
            MainWindow.Key(table, Keys.Enter);
            MainWindow.Type(table, "8");
            MainWindow.Key(table, Keys.Enter);
            MainWindow.Press("Save");

            // the open table is not made anew over itself, even when the operator agrees to overwrite it
            MainWindow.Answers.Enqueue("Part9");
            // First the name, then Yes to the overwrite prompt; the message is the name followed
            // by the prompt's key, and the table still has its 2 lines, so it was not rebuilt.
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("New");
            Assert.AreEqual("Part9MMI::Program::OverWrite", MainWindow.Messages[0]);
            Assert.AreEqual(2, table.Length);

            // loaded again from the list of .cyc files
            MainWindow.Press("Delete");
            // Delete drops a line only from the open table; Load restoring 2 lines shows Save
            // wrote both.
            Assert.AreEqual(1, table.Length);
            MainWindow.Press("Files");
            ListView files = MainWindow.Find<ListView>(MainWindow.Find<OBFileList>(MainWindow.Active));
            Operator.Select(files, "Part9");
            MainWindow.Press("Load");
            Assert.AreEqual(2, table.Length);
            StringAssert.Contains("Depth=\"5\" Feed=\"100\"", table.LineXml[0]);
            StringAssert.Contains("Depth=\"8\"", table.LineXml[1]);
            Assert.AreEqual("5", table.ComponentProperty["Inp_Depth.Value"]);
        }
    }
}
