/*
 * Drives the Diagnostic ladder screen through its view, monitor and edit modes on a small ladder
 * file. The tests check cursor rows, hint text, PLC bits and registers, messages, and the file
 * written when the ladder is stored. The tests run in a fixed Order because the screen reads the
 * ladder once per process and tests 3 and 4 change it. Build writes cnc.lad only while no
 * cnc_bak.lad exists, which is until the first store. Close releases held bits and zeroes I5 and
 * R10 after each test, so monitor state does not carry over.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>The PLC ladder (Scr_Ladder) on the kernel's ladder file \DiskC\OpenCNC\Ladder\cnc.lad.</summary>
    [TestFixture]
    public class LadderTest
    {
        private const string LADDER = "/DiskC/OpenCNC/Ladder/";
        private const string CNC_LAD = ";Spindle\n@I005 Start button\nC0N01:I005|-|C1N05:O010\nC0N03:I006|-|C1N05:O011\n";
        /// <summary>
        /// This is found again in each Build from the active window.
        /// </summary>
        private OCLadder m_Ladder;

        [SetUp]
        public void Build()
        {
            // the ladder is read when the screen is first shown (once a process): the tests that change it come last
            Directory.CreateDirectory(LADDER);
            if (!File.Exists(LADDER + "cnc_bak.lad"))
                File.WriteAllText(LADDER + "cnc.lad", CNC_LAD);
            Op.Start();
            MainWindow.Press("Diagnostic", "Ladder");
            Assert.AreEqual("DiagnosticLadderMode", MainWindow.Bar.ActiveFenu);
            m_Ladder = MainWindow.Find<OCLadder>(MainWindow.Active);
        }

        [TearDown]
        public void Close()
        {
            Cnc.PLC.ReleaseHoldBits();
            Cnc.PLC.IBit[5] = 0;
            Cnc.PLC.RRegister[10] = 0;
        }

        [Test, Order(1)]
        public void View_ShowsTheLadderAndFindsADevice_NotOneItDoesNotHold()
        {
            // One Down puts the cursor on a cell holding I005, so the hint shows its note.
            MainWindow.Key(m_Ladder, Keys.Down);
            Assert.AreEqual("Start button", CustomApi.OCB_Backgnd.ComponentProperty["Lab_Hint.Caption"]);
            Assert.AreEqual(3, m_Ladder.GetTotalRows());

            // Find takes its address from the queued answer. O011, the coil of the last rung, is
            // found at row 2, column 2.
            MainWindow.Answers.Enqueue("O011");
            MainWindow.Press("Find");
            Assert.AreEqual(2, m_Ladder.GetCurrentRow());
            Assert.AreEqual(2, m_Ladder.GetCurrentCol());

            // An address the ladder lacks gives AddressNotFound, prefixed with the address, and
            // leaves the cursor on row 2.
            MainWindow.Answers.Enqueue("O099");
            MainWindow.Press("Find");
            Op.WaitMessages(1);
            StringAssert.Contains("O099 CncLadder::Hint::AddressNotFound", MainWindow.Messages[0]);
            Assert.AreEqual(2, m_Ladder.GetCurrentRow());
        }

        [Test, Order(2)]
        public void Monitor_HoldsAnInputOnAndWatchesARegister_NoOneShotOnAHeldBit()
        {
            // R10 is set before Watch so its value 1234 shows in the watch list.
            Cnc.PLC.RRegister[10] = 1234;
            Top();
            MainWindow.Key(m_Ladder, Keys.Down);
            Assert.AreEqual("Start button", CustomApi.OCB_Backgnd.ComponentProperty["Lab_Hint.Caption"]);
            // HoldOn on I005 forces the whole of IBit[5] to 0xFF and puts 5 in the hold array.
            MainWindow.Press("Debug", "HoldOn");

            Assert.AreEqual(0xFF, Cnc.PLC.IBit[5]);
            CollectionAssert.AreEqual(new int[] { 5 }, Cnc.PLC.IBit.GetHoldArray(512));
            ListView[] lists = Lists();
            Assert.AreEqual("I005", lists[0].Items[0].Text);
            Assert.AreEqual("0xFF", lists[0].Items[0].SubItems[1].Text);

            // OneShotOn on a held bit is refused with a message to release the hold first.
            MainWindow.Press("OneShotOn");
            Op.WaitMessages(1);
            StringAssert.Contains("CncLadder::Hint::ReleaseHoldStateFirst", MainWindow.Messages[0]);

            // Watch accepts "r10" in lower case and lists it as R00010.
            MainWindow.Answers.Enqueue("r10");
            MainWindow.Press("Watch");
            Assert.AreEqual("R00010", lists[1].Items[0].Text);
            Assert.AreEqual("1234", lists[1].Items[0].SubItems[1].Text);

            // the lists' keys: the held bits cleared from their list are let go
            MainWindow.Press("List", "DeleteAll");
            Assert.AreEqual(0, lists[0].Items.Count);
            CollectionAssert.IsEmpty(Cnc.PLC.IBit.GetHoldArray(512));
            MainWindow.Press("Back");

            // leaving the monitor asks first (Yes)
            MainWindow.Press("Exit");
            Assert.AreEqual("DiagnosticLadderMode", MainWindow.Bar.ActiveFenu);
            Assert.IsFalse(Cnc.PLC.bForceIOEnable);
        }

        [Test, Order(3)]
        public void EditAndStore_AddsARowOfAContactAndACoil_NotAnIllegalDevice()
        {
            MainWindow.Press("Edit");
            Assert.AreEqual("LadderEdit", MainWindow.Bar.ActiveFenu);
            Top();
            MainWindow.Key(m_Ladder, Keys.Down);
            MainWindow.Key(m_Ladder, Keys.Down);
            // Two handlers are queued for one OpenContact press: X7 is rejected with
            // AddressExpressionIllegal, and the second box takes I007.
            MainWindow.Press("EmptyLine");
            Op.OnNextWindow(Op.Typed("X7"));
            Op.OnNextWindow(Op.Typed("I007"));
            MainWindow.Press("OpenContact");
            MainWindow.Key(m_Ladder, Keys.Right);
            Op.OnNextWindow(Op.Typed("O012"));
            // The store writes the @I005 note first and the ;Spindle comment second, then the new
            // row without "-" between the two old rungs.
            MainWindow.Press("Coil", "Store");

            Op.WaitMessages(2);
            StringAssert.Contains("X7 CncLadder::AddressExpressionIllegal", MainWindow.Messages[0]);
            StringAssert.Contains("CncLadder::Hint::StoreOrNot", MainWindow.Messages[1]);
            CollectionAssert.AreEqual(new string[] { "@I005 Start button", ";Spindle", "C0N01:I005|-|C1N05:O010",
                "C0N01:I007|C1N05:O012", "C0N03:I006|-|C1N05:O011" }, File.ReadAllLines(LADDER + "cnc.lad"));
            // The backup holds the text from before the store, and its presence also stops Build
            // from rewriting cnc.lad.
            Assert.AreEqual(CNC_LAD, File.ReadAllText(LADDER + "cnc_bak.lad"));
            MainWindow.Press("Exit");
            Assert.AreEqual("DiagnosticLadderMode", MainWindow.Bar.ActiveFenu);
        }

        [Test, Order(4)]
        public void EditMode_AsksBeforeLeaving_AfterAnEditFollowedByACancelledOne()
        {
            MainWindow.Press("Edit");
            Top();
            MainWindow.Key(m_Ladder, Keys.Down);
            // The first EditCell changes a cell to I008, and the second box is escaped. Exit still
            // asks CheckExitEditMode because of the first edit.
            Op.OnNextWindow(Op.Typed("I008"));
            MainWindow.Press("EditCell");
            MainWindow.Key(m_Ladder, Keys.Down);
            Op.OnNextWindow(delegate(Form f)
            {
                System.Threading.Thread.Sleep(550);
                MainWindow.Key(MainWindow.Find<TextBox>(f), Keys.Escape);
            });
            MainWindow.Press("EditCell", "Exit");

            Op.WaitMessages(1);
            StringAssert.Contains("CncLadder::Hint::CheckExitEditMode", MainWindow.Messages[0]);
            Assert.AreEqual("DiagnosticLadderMode", MainWindow.Bar.ActiveFenu);
        }

        /// <summary>The ladder's first cell (the keys up and to the left).</summary>
        private void Top()
        {
            // Four Up and four Left presses are enough to reach the first cell from anywhere in
            // this small ladder.
            for (int i = 0; i < 4; i++)
                MainWindow.Key(m_Ladder, Keys.Up);
            for (int i = 0; i < 4; i++)
                MainWindow.Key(m_Ladder, Keys.Left);
        }

        /// <summary>The held bits' list and the watch list.</summary>
        private ListView[] Lists()
        {
            // Exactly two ListViews are expected among the ladder's siblings, in Controls order:
            // the held bits first, then the watch list. A third would overflow the array.
            ListView[] lists = new ListView[2];
            int i = 0;
            foreach (Control c in m_Ladder.Parent.Controls)
                if (c is ListView)
                    lists[i++] = (ListView)c;
            return lists;
        }
    }
}
