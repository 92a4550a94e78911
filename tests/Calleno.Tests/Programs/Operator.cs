using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>
    /// A machine maker's menus (its Cus file of either key count, read when the window is built): the maker's key
    /// F3 on the main menu opens the maker's screens and tables. CncMon's main window closed when the namespace's
    /// tests end.
    /// </summary>
    [SetUpFixture]
    public class ProgramsSetUp
    {
        private const string MAKER = "/DiskC/OCRes/Common/";

        [OneTimeSetUp]
        public void MakersMenus()
        {
            Directory.CreateDirectory(MAKER + "AppData");
            string szMenus = "<CncFenu>" +
                "<fenu name=\"main\">" + Key("CusF3", 3, "Maker", "", "Jobs9") + "</fenu>" +
                "<fenu name=\"Jobs9\">" + Key("Page", 1, "Page", "CUSTOMXML_JOBS9PAGE.XML", "") +
                Key("Pop", 2, "Popup", "POPUPXML_JOBS9POP.XML_W=300_H=200_X=100_Y=50", "ExitPopup") +
                Key("Panel", 3, "Panel", "POPUPPAN_JOBS9PAN.XML", "") + Key("ClosePanel", 4, "Close", "DOCLOSEPOPUP", "") +
                Key("Next", 5, "Next", "", "Jobs9Table") + "</fenu>" +
                "<fenu name=\"Jobs9Table\">" + Key("New", 1, "New", "CUSTOMTABLE_NEWFILE=DrillTable", "") +
                Key("Append", 2, "Append", "CUSTOMTABLE_APPENDLINE", "") + Key("Delete", 3, "Delete", "CUSTOMTABLE_DELETELINE", "") +
                Key("Save", 4, "Save", "CUSTOMTABLE_SAVEFILE", "") + Key("Next", 5, "Next", "", "Jobs9Table2") + "</fenu>" +
                "<fenu name=\"Jobs9Table2\">" + Key("Files", 1, "Files", "CUSTOMXML_CUSTOMFILESYSTEM", "") +
                Key("Load", 2, "Load", "CUSTOMTABLE_LOADFILE", "") + Key("Input", 3, "Input", "CUSTOMXML_JOBS9INPUT.XML", "") +
                Key("Inc", 4, "Add", "DoIncrementalModifyValue", "") + Key("Abs", 5, "Set", "DoAbsoluteModifyValue", "") + "</fenu>" +
                "</CncFenu>";
            File.WriteAllText(MAKER + "CusCncFenu.xml", szMenus);
            File.WriteAllText(MAKER + "CusCncFenu5.xml", szMenus);
        }

        private static string Key(string szName, int nPos, string szTitle, string szAction, string szLink)
        {
            return "<button name=\"" + szName + "\"><position>" + nPos + "</position><title>" + szTitle + "</title><action>" +
                szAction + "</action><link>" + szLink + "</link></button>";
        }

        [OneTimeTearDown]
        public void CloseTheWindow()
        {
            MainWindow.Close();
            File.Delete(MAKER + "CusCncFenu.xml");
            File.Delete(MAKER + "CusCncFenu5.xml");
        }
    }

    /// <summary>A fixture of program jobs: each test starts on the main menu and ends back there, no program open in the editor.</summary>
    public abstract class ProgramJob
    {
        [SetUp]
        public void Start()
        {
            Operator.Start();
        }

        [TearDown]
        public void CloseThePrograms()
        {
            MainWindow.Home();
            Cnc.EditProgramName = "";
        }
    }

    /// <summary>What the program jobs' operator does besides the function keys: the cursor on a list, a program opened.</summary>
    internal static class Operator
    {
        public const string NC = "/DiskC/OpenCNC/NcFiles/";

        /// <summary>
        /// The main window, on a machine whose external device is the USB disk (P3213 1), whose system menu is
        /// shown (P3223 1; both set as the parameter screen does, the kernel telling of the change), with
        /// nothing left on that disk.
        /// </summary>
        public static void Start()
        {
            MainWindow.Start();
            if (Cnc.Param[3213] != 1 || Cnc.Param[3223] != 1)
            {
                Cnc.Param[3213] = 1;
                Cnc.Param[3223] = 1;
                Cnc.Simulate.ParamChanged();
            }
            foreach (string d in Directory.GetDirectories("/USBDisk"))
                Directory.Delete(d, true);
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
            // a box that the screen left shown opens (the Run screen: its program not found) is answered first
            MainWindow.Pump(200);
            Answered();
            MainWindow.Home();
            MainWindow.Messages.Clear();
        }

        /// <summary>Waits until no modal box is open (the ones opened are answered).</summary>
        public static void Answered()
        {
            MainWindow.PumpUntil(delegate { return !System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<Form>(Application.OpenForms), delegate(Form f) { return f.Modal && f.Visible; }); }, 4000);
        }

        /// <summary>Esc until the bar shows the named menu (from a later page of it, or a menu under it).</summary>
        public static void EscTo(string szFenu)
        {
            for (int i = 0; i < 4 && MainWindow.Bar.ActiveFenu != szFenu; i++)
                MainWindow.Key(Keys.Escape);
            Assert.AreEqual(szFenu, MainWindow.Bar.ActiveFenu);
        }

        /// <summary>Moves a list's cursor to the named row with the arrow keys.</summary>
        public static void Select(ListView list, string szName)
        {
            MainWindow.PumpUntil(delegate { return list.Items.Count > 0; }, 2000);
            MainWindow.Key(list, Keys.Home);
            for (int i = 0; i < list.Items.Count && (list.FocusedItem == null || list.FocusedItem.Text != szName); i++)
            {
                ListViewItem at = list.FocusedItem;
                MainWindow.Key(list, Keys.Down);
                if (list.FocusedItem == at)
                    MainWindow.Key(list, Keys.Right);
            }
            Assert.IsNotNull(list.FocusedItem, "no row " + szName);
            Assert.AreEqual(szName, list.FocusedItem.Text);
        }

        /// <summary>The program manager's list, from the main menu: Program, Files (the editor's box for no program dropped).</summary>
        public static ListView Files()
        {
            MainWindow.Press("Program", "ProgramFileManager");
            MainWindow.Messages.Clear();
            return MainWindow.Find<ListView>(MainWindow.Active);
        }

        /// <summary>A program written to the NC folder and opened from the program manager (cursor on it, Open); the editor's first pane.</summary>
        public static OCText Open(string szName, string szText)
        {
            File.WriteAllText(NC + szName, szText);
            Select(Files(), szName);
            MainWindow.Press("Open");
            Assert.IsInstanceOf<Scr_TxtEditor>(MainWindow.Active);
            return CustomApi.OCT_TxtEditor_First;
        }
    }
}
