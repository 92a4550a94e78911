using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The high-speed high-precision sets (Scr_HSHPParam, Scr_HSHPQuickParam), the M-code groups
    /// (Scr_MCodeGroupTable), the rotary turret's parameters (Scr_RotParam) and the MMI settings
    /// (Scr_MMIConfig).
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class MachineSettingsTest
    {
        private CncMonShell m_Shell;

        [SetUp]
        public void Open()
        {
            m_Shell = new CncMonShell();
        }

        [TearDown]
        public void Close()
        {
            m_Shell.Dispose();
        }

        private void Edit(string szComponent, string szValue)
        {
            m_Shell.FocusTo(szComponent);
            m_Shell.Key(Keys.Enter);
            m_Shell.Type(szValue);
            m_Shell.Key(Keys.Enter);
        }

        [Test]
        public void HSHPSets_ShowTheSecondPage_AndStoreAValueInTheSchemaRange()
        {
            Cnc.Param.Define(404, 0, 500, "");
            TPrecisionRecord record = new TPrecisionRecord();
            record.CuttingTA = 100;
            Cnc.PrecisionRecord[4] = record;
            try
            {
                m_Shell.Add(new Scr_HSHPParam());
                m_Shell.Press("Parameter", "HSHP");
                m_Shell.Do("DoLoadHSHPDataNext");
                Assert.AreEqual("P2Q1", m_Shell.Page.ComponentProperty["Lab_PQ1.Caption"]);
                Assert.AreEqual("100", m_Shell.Page.ComponentProperty["ParamGrid.Inp_Param1[1].Value"]);

                Edit("ParamGrid.Inp_Param2[3]", "30");
                Assert.AreEqual(30, Cnc.PrecisionRecord[5].PostTA);

                Edit("ParamGrid.Inp_Param2[3]", "999");
                Assert.AreEqual(30, Cnc.PrecisionRecord[5].PostTA);
                StringAssert.Contains("ErrInvalidRange", m_Shell.Dialogs[0]);
            }
            finally
            {
                Cnc.RestorePrecisionParamDefault();
            }
        }

        [Test]
        public void QuickHSHP_StoresLevel1_AndRefusesALevel1AboveLevel9()
        {
            TPrecisionRecord lv9 = new TPrecisionRecord();
            lv9.PostTA = 50;
            Cnc.PrecisionRecord.QuickLV9 = lv9;
            try
            {
                m_Shell.Add(new Scr_HSHPQuickParam());
                m_Shell.Press("Parameter", "QuickHSHP");
                Assert.AreEqual("50", m_Shell.Page.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].Value"]);

                Edit("SpeedParamGrid.Inp_ParamLv1[2]", "40");
                Assert.AreEqual(40, Cnc.PrecisionRecord.QuickLV1.PostTA);

                Edit("SpeedParamGrid.Inp_ParamLv1[2]", "60");
                Assert.AreEqual(40, Cnc.PrecisionRecord.QuickLV1.PostTA);
                StringAssert.Contains("404Lv1.gt.lv9", m_Shell.Dialogs[0]);
            }
            finally
            {
                Cnc.RestoreQuickParamDefault();
            }
        }

        [Test]
        public void MCodeGroups_SaveAGroupEnteredFromTheInputLine_AndRefuseText()
        {
            Cnc.TMCodeGroupTableZone zone = new Cnc.TMCodeGroupTableZone();
            Cnc.TMCodeGroupTable table = zone.GetMCodeGroupTable();
            table.nNum = 1;
            table.Table.MCodeGroup[0].nNum = 2;
            table.Table.MCodeGroup[0].nMCode[0] = 21;
            table.Table.MCodeGroup[0].nMCode[1] = 22;
            zone.SetMCodeGroupTable(table);
            try
            {
                m_Shell.Add(new Scr_MCodeGroupTable());
                m_Shell.Press("DiagnosticNext", "MCodeGroup");
                Assert.AreEqual("22", m_Shell.Page.ComponentProperty["MCodeGroup.Inp_MCodeNo_2[1].Value"]);

                m_Shell.FocusTo("MCodeGroup.Inp_MCodeNo_3[2]");
                m_Shell.Input("45");
                m_Shell.Key(Keys.Enter);
                m_Shell.Input("M8");
                m_Shell.FocusTo("MCodeGroup.Inp_MCodeNo_4[2]");
                m_Shell.Key(Keys.Enter);
                m_Shell.Do("DoSaveMCodeGroupTable");

                Cnc.TMCodeGroupTable saved = zone.GetMCodeGroupTable();
                Assert.AreEqual(2, saved.nNum);
                Assert.AreEqual(3, saved.Table.MCodeGroup[1].nNum);
                CollectionAssert.AreEqual(new int[] { -1, -1, 45, 0 }, new int[] { saved.Table.MCodeGroup[1].nMCode[0],
                    saved.Table.MCodeGroup[1].nMCode[1], saved.Table.MCodeGroup[1].nMCode[2], saved.Table.MCodeGroup[1].nMCode[3] });
                Assert.AreEqual(22, saved.Table.MCodeGroup[0].nMCode[1]);
                StringAssert.Contains("ErrNumberOnly", m_Shell.Dialogs[0]);
                StringAssert.Contains("SaveSuccess", m_Shell.Dialogs[1]);
            }
            finally
            {
                zone.SetMCodeGroupTable(new Cnc.TMCodeGroupTable());
            }
        }

        [Test]
        public void RotaryTurret_ShowsItsParameters_AndStoresTheInputLineValue()
        {
            Cnc.Simulate.ConnectRotAxes(1);
            for (int no = 1; no <= 17; no += 4)
                Rot.Param.Define(no, 0, 1000, "");
            Rot.Param[5] = 12;
            try
            {
                m_Shell.Add(new Scr_RotParam());
                m_Shell.Press("ParameterNext", "RotParameter");
                Assert.AreEqual("12", m_Shell.Page.ComponentProperty["ParamGrid.Inp_AxisParam_1[2].Value"]);
                Assert.AreEqual("Browser::RotParam::AxisTitle::1", m_Shell.Page.ComponentProperty["Lab_AxisHead_1.Caption"]);

                m_Shell.FocusTo("ParamGrid.Inp_AxisParam_1[2]");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(12, Rot.Param[5]);
                m_Shell.Input("77");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(77, Rot.Param[5]);
            }
            finally
            {
                Rot.Param[5] = 0;
                Cnc.Simulate.ConnectRotAxes(0);
            }
        }

        [Test]
        public void MMISettings_WriteTheCustomerFile_AndTheMakersDefaultTakesTheSettingBack()
        {
            string szCustomer = MMIConfig.m_szCustomCfgFile;
            Directory.CreateDirectory(Paths.Res.Maker.Common);
            m_Shell.Add(new Scr_MMIConfig());
            m_Shell.Press("Parameter", "MMIConfig");
            string szItem = m_Shell.Page.ComponentProperty["MMIGrid.Lab_Item[2].Caption"];
            string szOld = m_Shell.Page.ComponentProperty["MMIGrid.Inp_Value[2].Value"];
            try
            {
                Edit("MMIGrid.Inp_Value[2]", "RefBackBone");
                StringAssert.Contains("RefBackBone", File.ReadAllText(szCustomer));
                Assert.AreEqual("REFBACKBONE", m_Shell.Page.ComponentProperty["MMIGrid.Inp_Value[2].Value"]);

                m_Shell.Do("DoSetMakerDefault");
                StringAssert.DoesNotContain("RefBackBone", File.ReadAllText(szCustomer));
                Assert.AreEqual(szOld, m_Shell.Page.ComponentProperty["MMIGrid.Inp_Value[2].Value"]);
                Assert.AreEqual("STR::Common/PopupScreenPosType", szItem);
            }
            finally
            {
                File.Delete(szCustomer);
                MMIConfig.Init();
            }
        }
    }
}
