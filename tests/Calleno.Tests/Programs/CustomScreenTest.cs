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
    /// popup panels) and the cycle-table editor with its .cyc files.
    /// </summary>
    [TestFixture]
    public class CustomScreenTest
    {
        /// <summary>The maker's pages (the screens' actions name them in capitals).</summary>
        private const string PAGES = "/DiskC/OCRes/Common/AppData/";

        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
            Shell.EmptyUsbDisk();
            Directory.CreateDirectory(PAGES);
        }

        [OneTimeTearDown]
        public void RemovePages()
        {
            foreach (string szPage in new[] { "JOBS9PAGE.XML", "JOBS9POP.XML", "JOBS9PAN.XML", "DrillTable.xml" })
                File.Delete(PAGES + szPage);
        }

        private static T Window<T>(string szName) where T : Control
        {
            return (T)ExtCompManager.FindCompInfo(szName).obj;
        }

        [Test]
        public void CustomPage_ShowsTheProgramNamedByItsRegister_AndItsListPicksAFile()
        {
            File.WriteAllText(PAGES + "JOBS9PAGE.XML",
                "<Screen Name=\"Jobs9Page\">" +
                "<Label><Name>Lab_Part</Name><Caption>none</Caption></Label>" +
                "<OCText><Name>Jobs9Text</Name><Left>0</Left><Top>30</Top><Width>300</Width><Height>200</Height><Mode>1</Mode><FileSource>L3990</FileSource></OCText>" +
                "<OCSimu><Name>Jobs9Simu</Name><Left>300</Left><Top>30</Top><Width>300</Width><Height>200</Height><SimuMode>0</SimuMode><FileSource>L3990</FileSource></OCSimu>" +
                "<FileList><Name>Jobs9List</Name><Left>0</Left><Top>240</Top><Width>600</Width><Height>150</Height><Directory>\\USBDisk\\Jobs9Parts</Directory><Filter>*.*</Filter>" +
                "<SelectedStorage>L3991</SelectedStorage><SelectedActions>CUSTOMATTR_Lab_Part.Caption=picked</SelectedActions></FileList>" +
                "</Screen>");
            File.WriteAllText("/DiskC/OpenCNC/NcFiles/O9501", "G0 X0 Y0\r\nG1 X20 Y10\r\nM30\r\n");
            Directory.CreateDirectory("/USBDisk/Jobs9Parts");
            File.WriteAllText("/USBDisk/Jobs9Parts/A1", "");
            File.WriteAllText("/USBDisk/Jobs9Parts/A2", "");
            Cnc.RegistryVar.PutString(3990, "O9501");

            Shell.Do("CUSTOMXML_JOBS9PAGE.XML");
            Scr_CustomXml screen = Shell.Screen<Scr_CustomXml>();
            Assert.AreEqual("G0 X0 Y0\r\nG1 X20 Y10\r\nM30", Window<OCText>("Jobs9Text").Text);
            OCSimuView simu = Window<OCSimuView>("Jobs9Simu");
            Assert.AreEqual(3, simu.LineNo);
            Assert.AreEqual(20, simu.ObjectMargin.Xmax);

            OBFileList list = Window<OBFileList>("Jobs9List");
            ListView files = Shell.Find<ListView>(list);
            files.Focus();
            Shell.Select(files, "A2");
            Shell.Key(files, Keys.Enter);
            Assert.AreEqual("A2", Cnc.RegistryVar.GetString(3991));
            OCBrowser page = Shell.Find<OCBrowser>(screen);
            Assert.AreEqual("picked", page.ComponentProperty["Lab_Part.Caption"]);

            // the program the register names is not there
            Shell.Messages.Clear();
            Cnc.RegistryVar.PutString(3990, "O9599");
            Shell.Do("CUSTOMXML_JOBS9PAGE.XML");
            Assert.AreEqual("MMI::Setup::Msg_FileNotFound", Shell.Messages[0]);
        }

        [Test]
        public void PopupPage_AndPopupPanel_OpenAndClose()
        {
            File.WriteAllText(PAGES + "JOBS9POP.XML", "<Screen Name=\"Jobs9Pop\"><Label><Name>Lab_Msg</Name><Caption>Tool change</Caption></Label></Screen>");
            File.WriteAllText(PAGES + "JOBS9PAN.XML", "<Screen Name=\"Jobs9Pan\"><Label><Name>Lab_Pan</Name><Caption>Panel</Caption></Label></Screen>");
            Shell.Do("CUSTOMXML_JOBS9POP.XML");
            Scr_CustomXml main = Shell.Screen<Scr_CustomXml>();

            Shell.Do("POPUPXML_JOBS9POP.XML_W=300_H=200_X=100_Y=50");
            Scr_CustomXml popup = Shell.Screen<Scr_CustomXml>();
            Assert.AreNotSame(main, popup);
            Assert.AreSame(ScreenManager.Screen_PopupCustomXML, popup);
            Assert.AreEqual("Tool change", Shell.Find<OCBrowser>(popup).ComponentProperty["Lab_Msg.Caption"]);
            Assert.AreEqual(Calleno.MMICommon.Tools.ReLayout.Size(300, 200), popup.Size);
            Shell.Do("DOEXITPOPUP");
            Assert.AreSame(main, ScreenManager.ActiveScreen);

            Shell.Do("POPUPPAN_JOBS9PAN.XML");
            Scr_PopupCustomPanel panel = Shell.Find<Scr_PopupCustomPanel>(main);
            Assert.IsTrue(panel.Visible);
            Assert.AreEqual("Panel", Shell.Find<OCBrowser>(panel).ComponentProperty["Lab_Pan.Caption"]);
            Shell.Do("DOCLOSEPOPUP");
            Assert.IsFalse(panel.Visible);
        }

        [Test]
        public void CycleTable_IsMadeEditedSavedAndLoaded_AsACycFile()
        {
            File.WriteAllText(PAGES + "DrillTable.xml",
                "<Screen Name=\"DrillTable\"><INPUT><Name>Inp_Depth</Name><Field>Depth</Field><Value></Value></INPUT>" +
                "<INPUT><Name>Inp_Feed</Name><Field>Feed</Field><Value></Value></INPUT></Screen>");
            string szFile = CustomApi.m_XMLDB_DataBaseDir.Replace('\\', '/') + "/Part9.cyc";
            File.Delete(szFile);

            Shell.Answers.Enqueue("Part9");
            Shell.Do("CUSTOMTABLE_NEWFILE=DrillTable");
            Assert.IsTrue(File.Exists(szFile));
            OCCycleEdit table = CustomApi.OCC_Custom;
            Assert.AreEqual(1, table.Length);

            // line 1: depth 5, feed 100; a line appended: depth 8
            table.SetFocusTo("Inp_Depth");
            Shell.Key(table, Keys.Enter);
            Shell.Type(table, "5");
            Shell.Key(table, Keys.Enter);
            table.SetFocusTo("Inp_Feed");
            Shell.Key(table, Keys.Enter);
            Shell.Type(table, "100");
            Shell.Key(table, Keys.Enter);
            Shell.Do("CUSTOMTABLE_APPENDLINE");
            Shell.Key(table, Keys.PageDown);
            Assert.AreEqual("", table.ComponentProperty["Inp_Depth.Value"]);
            table.SetFocusTo("Inp_Depth");
            Shell.Key(table, Keys.Enter);
            Shell.Type(table, "8");
            Shell.Key(table, Keys.Enter);
            Shell.Do("CUSTOMTABLE_SAVEFILE");

            // the open table is not made anew over itself, even when the operator agrees to overwrite it
            Shell.Messages.Clear();
            Shell.Answers.Enqueue("Part9");
            Shell.Answers.Enqueue("Yes");
            Shell.Do("CUSTOMTABLE_NEWFILE=DrillTable");
            Assert.AreEqual("Part9MMI::Program::OverWrite", Shell.Messages[0]);
            Assert.AreEqual(2, table.Length);

            // loaded again from the list of .cyc files
            Shell.Do("CUSTOMTABLE_DELETELINE");
            Assert.AreEqual(1, table.Length);
            Shell.Do("CUSTOMXML_CUSTOMFILESYSTEM");
            ListView files = Shell.Find<ListView>(Shell.Find<OBFileList>(Shell.Screen<Scr_CustomXml>()));
            Shell.Select(files, "Part9");
            Shell.Do("CUSTOMTABLE_LOADFILE");
            Assert.AreEqual(2, table.Length);
            StringAssert.Contains("Depth=\"5\" Feed=\"100\"", table.LineXml[0]);
            StringAssert.Contains("Depth=\"8\"", table.LineXml[1]);
            Assert.AreEqual("5", table.ComponentProperty["Inp_Depth.Value"]);
        }
    }
}
