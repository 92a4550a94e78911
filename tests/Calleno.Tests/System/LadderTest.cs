using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>The PLC ladder (Scr_Ladder) on the kernel's ladder file \DiskC\OpenCNC\Ladder\cnc.lad.</summary>
    [TestFixture]
    public class LadderTest
    {
        private const string LADDER = "/DiskC/OpenCNC/Ladder/";
        private const string CNC_LAD = ";Spindle\n@I005 Start button\nC0N01:I005|-|C1N05:O010\nC0N03:I006|-|C1N05:O011\n";
        private Backgnd m_Backgnd;
        private OCLadder m_Ladder;

        [SetUp]
        public void Build()
        {
            Directory.CreateDirectory(LADDER);
            File.WriteAllText(LADDER + "cnc.lad", CNC_LAD);
            File.Delete(LADDER + "cnc_bak.lad");
            m_Backgnd = new Backgnd();
            Scr_Ladder screen = m_Backgnd.Add(new Scr_Ladder());
            m_Backgnd.Do("DoShowLadder");
            m_Ladder = Backgnd.Find<OCLadder>(screen);
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
            Cnc.PLC.ReleaseHoldBits();
            Cnc.PLC.IBit[5] = 0;
            Cnc.PLC.RRegister[10] = 0;
        }

        [Test]
        public void View_ShowsTheLadderAndFindsADevice_NotOneItDoesNotHold()
        {
            Backgnd.Key(m_Ladder, Keys.Down);
            Assert.AreEqual("Start button", m_Backgnd.Page.ComponentProperty["Lab_Hint.Caption"]);
            Assert.AreEqual(3, m_Ladder.GetTotalRows());

            Dialogs.AnswerText("O011");
            m_Backgnd.Do("DoLadderFind");
            Assert.AreEqual(2, m_Ladder.GetCurrentRow());
            Assert.AreEqual(2, m_Ladder.GetCurrentCol());

            Dialogs.AnswerText("O099");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoLadderFind");
            StringAssert.Contains("O099 CncLadder::Hint::AddressNotFound", Dialogs.Seen[2]);
            Assert.AreEqual(2, m_Ladder.GetCurrentRow());
        }

        [Test]
        public void Monitor_HoldsAnInputOnAndWatchesARegister_NoOneShotOnAHeldBit()
        {
            Cnc.PLC.RRegister[10] = 1234;
            Backgnd.Key(m_Ladder, Keys.Down);
            m_Backgnd.Do("DoSwitchLadderDebugMode");
            m_Backgnd.Do("DoHoldForceOn");

            Assert.AreEqual(0xFF, Cnc.PLC.IBit[5]);
            CollectionAssert.AreEqual(new int[] { 5 }, Cnc.PLC.IBit.GetHoldArray(512));
            ListView[] lists = Lists();
            Assert.AreEqual("I005", lists[0].Items[0].Text);
            Assert.AreEqual("0xFF", lists[0].Items[0].SubItems[1].Text);

            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoOneShotForceOn");
            StringAssert.Contains("CncLadder::Hint::ReleaseHoldStateFirst", Dialogs.Seen[0]);

            Dialogs.AnswerText("r10");
            m_Backgnd.Do("DoLadderAddWatch");
            Assert.AreEqual("R00010", lists[1].Items[0].Text);
            Assert.AreEqual("1234", lists[1].Items[0].SubItems[1].Text);
        }

        [Test]
        public void EditAndStore_AddsARowOfAContactAndACoil_NotAnIllegalDevice()
        {
            m_Backgnd.Do("DoSwitchLadderEditMode");
            Backgnd.Key(m_Ladder, Keys.Down);
            Backgnd.Key(m_Ladder, Keys.Down);
            m_Backgnd.Do("FireInsrtEmptyLine");
            Dialogs.AnswerText("X7");
            Dialogs.Answer(DialogResult.OK);
            Dialogs.AnswerText("I007");
            m_Backgnd.Do("FireInsrtNormOpenContact");
            Backgnd.Key(m_Ladder, Keys.Right);
            Dialogs.AnswerText("O012");
            m_Backgnd.Do("FireInsrtNormOpenCoil");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("FireStoreLadderFile");

            StringAssert.Contains("X7 CncLadder::AddressExpressionIllegal", Dialogs.Seen[1]);
            StringAssert.Contains("CncLadder::Hint::StoreOrNot", Dialogs.Seen[4]);
            CollectionAssert.AreEqual(new string[] { "@I005 Start button", ";Spindle", "C0N01:I005|-|C1N05:O010",
                "C0N01:I007|C1N05:O012", "C0N03:I006|-|C1N05:O011" }, File.ReadAllLines(LADDER + "cnc.lad"));
            Assert.AreEqual(CNC_LAD, File.ReadAllText(LADDER + "cnc_bak.lad"));
        }

        /// <summary>The held bits' list and the watch list.</summary>
        private ListView[] Lists()
        {
            ListView[] lists = new ListView[2];
            int i = 0;
            foreach (Control c in m_Ladder.Parent.Controls)
                if (c is ListView)
                    lists[i++] = (ListView)c;
            return lists;
        }
    }
}
