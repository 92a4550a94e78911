using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The adjust and tuning menu (Scr_AdjustTuningMenu) and the spindle's acceleration/deceleration
    /// test (Scr_AdjustApplication, SpindleAccDecAdjustDisplay/API, RecordPool, AdjustTemplate.xml): the
    /// test's program, run by the kernel, whose records the kernel's listener catches. The kernel's
    /// events reach the screens through CncEvent, as CncMon's start hooks them.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class AdjustTest
    {
        private CncMonShell m_Shell;

        [OneTimeSetUp]
        public void HookTheKernelsEvents()
        {
            CncEvent.Init();
            CncEvent.Enable();
        }

        [SetUp]
        public void Open()
        {
            m_Shell = new CncMonShell();
        }

        [TearDown]
        public void Close()
        {
            m_Shell.Dispose();
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
        }

        [Test]
        public void Menu_OffersNeitherTuningNorAdjustOnAnM2Network()
        {
            m_Shell.Add(new Scr_AdjustTuningMenu());
            m_Shell.Press("ParameterNext", "AdjustTuningApplication");

            Assert.AreEqual("AdjustTuningMenu", m_Shell.Page.PageName);
            Assert.AreEqual("AdjustTuningMenu", m_Shell.Fenu.ActiveFenu);
            Assert.IsFalse(m_Shell.Fenu.Button["AdjustTuningMenu.AutoTuning"].Enabled);
            Assert.IsFalse(m_Shell.Fenu.Button["AdjustTuningMenu.AdjustApplication"].Enabled);
        }

        private static void Catch(ushort nEvent, uint nDataType, ushort nDataArg, ulong nTime, int nData)
        {
            EventTriggerStruct.DataRecord record = new EventTriggerStruct.DataRecord();
            record.tType.EventID = nEvent;
            record.tType.DataType = nDataType;
            record.tType.DataArg = nDataArg;
            record.tNode.nTimeStamp = nTime;
            record.tNode.nData = nData;
            Cnc.Simulate.Catch(record);
        }

        [Test]
        public void SpindleAccDec_RunsItsProgram_AndShowsTheTimesFromTheKernelsRecords()
        {
            Scr_AdjustApplication adjust = m_Shell.Add(new Scr_AdjustApplication());
            Cnc.Param[1701] = 250;
            Cnc.State.CncMode = Cnc.ECncMode.MDI;
            m_Shell.Press("Adjust", "AccDecleration");
            StringAssert.Contains("ModeNotSupport", m_Shell.Dialogs[0]);
            Assert.AreNotSame(adjust, m_Shell.Active);

            Cnc.State.CncMode = Cnc.ECncMode.MachineAdjust;
            m_Shell.Press("Adjust", "AccDecleration");
            Assert.AreSame(adjust, m_Shell.Active);
            Assert.AreEqual("250", m_Shell.Page.ComponentProperty["Inp_Section2_1.Value"]);
            m_Shell.FocusTo("Inp_Section3_2");
            m_Shell.Key(Keys.Enter);
            m_Shell.Type("3000");
            m_Shell.Key(Keys.Enter);
            m_Shell.Press("AdjustNext", "AdjustGenCode");
            m_Shell.Press("AdjustNext", "Execute");
            string[] blocks = Cnc.ExecutedBlocks;
            StringAssert.Contains("S3000 M03\r\nG04 X3\r\nM05", blocks[blocks.Length - 1]);

            Catch(4, 22, 1, 0, 0);
            Catch(4, 23, 1, 0, 0);
            Catch(4, 22, 1, 500000, 3000);
            Catch(4, 23, 1, 500000, 2900);
            Catch(4, 22, 1, 1000000, 3060);
            Catch(4, 23, 1, 1000000, 3000);
            Catch(14, 6, 0, 800000, 1);
            Catch(13, 6, 0, 3000000, 1);
            Catch(4, 22, 1, 4000000, 0);
            Catch(4, 23, 1, 4000000, 0);
            Catch(45, 6, 0, 4000000, 1);
            Cnc.Simulate.CncStatusChanged();
            CncMonShell.WaitFor(delegate { return m_Shell.Page.ComponentProperty["Lab_Debug_3.Caption"].Length > 0; }, "the test's results");

            Assert.AreEqual("0.8", m_Shell.Page.ComponentProperty["Lab_Debug_1.Caption"]);
            Assert.AreEqual("1", m_Shell.Page.ComponentProperty["Lab_Debug_2.Caption"]);
            Assert.AreEqual("2", m_Shell.Page.ComponentProperty["Lab_Debug_3.Caption"]);
            Cnc.Param[1701] = 0;
        }
    }
}
