/*
 * Walks the parameter screens through their soft keys. It checks that edits made on screen reach
 * the Cnc, Rot and MMIConfig stores, that out-of-range or non-numeric entries are refused with a
 * message, and that the default and clear keys take values back. Every test starts at the home
 * screen through the SetUp method and seeds a store directly before it opens that store's screen.
 * It restores the store in a finally block, so even a failed assert leaves the shared state as the
 * later tests expect it.
 */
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
    /// (Scr_MMIConfig), each through its show key and its own menu.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class MachineSettingsTest
    {
        [SetUp]
        public void Home()
        {
            // Runs before every test, so each test presses its keys starting from the home screen.
            Screen.Home();
        }

        [Test]
        public void HSHPSets_ShowTheSecondPage_StoreAValueInTheSchemaRange_AndTakeTheDefaultsBack()
        {
            TPrecisionRecord record = new TPrecisionRecord();
            record.CuttingTA = 100;
            // On the second page, Inp_Param1 shows record 4 and Inp_Param2 shows record 5:
            // CuttingTA's 100 appears at Inp_Param1[1], and row 3 of Inp_Param2 is record 5's
            // PostTA.
            Cnc.PrecisionRecord[4] = record;
            try
            {
                MainWindow.Press("Parameter", "HSHP", "NextPage");
                Assert.AreEqual("HSHPParam", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual("P2Q1", Screen.Caption("Lab_PQ1"));
                Assert.AreEqual("100", Screen.Value("ParamGrid.Inp_Param1[1]"));

                Screen.Edit("ParamGrid.Inp_Param2[3]", "30");
                Assert.AreEqual(30, Cnc.PrecisionRecord[5].PostTA);
                // 999 is outside the field's range, so the edit is refused with ErrInvalidRange
                // and PostTA keeps 30.
                Screen.Edit("ParamGrid.Inp_Param2[3]", "999");
                Assert.AreEqual(30, Cnc.PrecisionRecord[5].PostTA);
                StringAssert.Contains("ErrInvalidRange", Screen.LastMessage);

                // Default reloads the record and the grid shows the reloaded value, so the screen
                // and the store agree afterwards.
                MainWindow.Press("Default");
                Assert.AreNotEqual(30, Cnc.PrecisionRecord[5].PostTA);
                Assert.AreEqual(Cnc.PrecisionRecord[5].PostTA.ToString(), Screen.Value("ParamGrid.Inp_Param2[3]"));

                // NextPage runs through three pages and wraps around: page 2, then page 3, then
                // back to page 1.
                MainWindow.Press("NextPage");
                Assert.AreEqual("P3Q1", Screen.Caption("Lab_PQ1"));
                MainWindow.Press("NextPage");
                Assert.AreEqual("P1Q1", Screen.Caption("Lab_PQ1"));
            }
            finally
            {
                // Runs even when an assert fails, because the other tests read the same records.
                Cnc.RestorePrecisionParamDefault();
            }
        }

        [Test]
        public void QuickHSHP_StoresLevel1_RefusesALevel1AboveLevel9_AndTakesTheDefaultsBack()
        {
            TPrecisionRecord lv9 = new TPrecisionRecord();
            lv9.PostTA = 50;
            // Level 9's PostTA of 50 is the ceiling for level 1: 40 is stored, but 60 is above 50,
            // so it is refused with the Lv1.gt.lv9 message and 40 stays.
            Cnc.PrecisionRecord.QuickLV9 = lv9;
            try
            {
                MainWindow.Press("Parameter", "QuickHSHP");
                Assert.AreEqual("QuickHSHPParam", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual("50", Screen.Value("SpeedParamGrid.Inp_ParamLv9[2]"));

                Screen.Edit("SpeedParamGrid.Inp_ParamLv1[2]", "40");
                Assert.AreEqual(40, Cnc.PrecisionRecord.QuickLV1.PostTA);
                Screen.Edit("SpeedParamGrid.Inp_ParamLv1[2]", "60");
                Assert.AreEqual(40, Cnc.PrecisionRecord.QuickLV1.PostTA);
                StringAssert.Contains("404Lv1.gt.lv9", Screen.LastMessage);

                MainWindow.Press("Default");
                Assert.AreNotEqual(40, Cnc.PrecisionRecord.QuickLV1.PostTA);
            }
            finally
            {
                Cnc.RestoreQuickParamDefault();
            }
        }

        [Test]
        public void MCodeGroups_SaveAGroupEnteredFromTheInputLine_RefuseText_AndClearAGroupOrAll()
        {
            // Seeds one group holding two codes, 21 and 22; the grid shows the group's second code
            // at Inp_MCodeNo_2[1].
            Cnc.TMCodeGroupTableZone zone = new Cnc.TMCodeGroupTableZone();
            Cnc.TMCodeGroupTable table = zone.GetMCodeGroupTable();
            table.nNum = 1;
            table.Table.MCodeGroup[0].nNum = 2;
            table.Table.MCodeGroup[0].nMCode[0] = 21;
            table.Table.MCodeGroup[0].nMCode[1] = 22;
            zone.SetMCodeGroupTable(table);
            try
            {
                MainWindow.Press("Diagnostic", "MCodeGroup");
                Assert.AreEqual("MCodeGroup", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual("22", Screen.Value("MCodeGroup.Inp_MCodeNo_2[1]"));

                Screen.FocusTo("MCodeGroup.Inp_MCodeNo_3[2]");
                // 45 goes into the third code of group 2. "M8" is then refused with ErrNumberOnly
                // and nothing is written for it.
                MainWindow.InputLine = "45";
                MainWindow.Key(Screen.Page, Keys.Enter);
                // The input line is set before the focus moves, and Enter then applies it to the
                // field that just took the focus.
                MainWindow.InputLine = "M8";
                Screen.FocusTo("MCodeGroup.Inp_MCodeNo_4[2]");
                MainWindow.Key(Screen.Page, Keys.Enter);
                StringAssert.Contains("ErrNumberOnly", Screen.LastMessage);
                MainWindow.Press("Save");
                StringAssert.Contains("SaveSuccess", Screen.LastMessage);

                // Save writes both groups. Group 2 counts three codes: its two empty slots before
                // 45 are saved as -1 and the slot after it as 0. Group 1's 22 is unchanged.
                Cnc.TMCodeGroupTable saved = zone.GetMCodeGroupTable();
                Assert.AreEqual(2, saved.nNum);
                Assert.AreEqual(3, saved.Table.MCodeGroup[1].nNum);
                CollectionAssert.AreEqual(new int[] { -1, -1, 45, 0 }, new int[] { saved.Table.MCodeGroup[1].nMCode[0],
                    saved.Table.MCodeGroup[1].nMCode[1], saved.Table.MCodeGroup[1].nMCode[2], saved.Table.MCodeGroup[1].nMCode[3] });
                Assert.AreEqual(22, saved.Table.MCodeGroup[0].nMCode[1]);

                Screen.FocusTo("MCodeGroup.Inp_MCodeNo_1[1]", Keys.Up);
                // The "No" answer turns down the first ClearGroup, so group 1 keeps 22. The second
                // press clears group 1 only, and group 2's 45 stays.
                MainWindow.Answers.Enqueue("No");
                MainWindow.Press("ClearGroup");
                Assert.AreEqual("22", Screen.Value("MCodeGroup.Inp_MCodeNo_2[1]"));
                MainWindow.Press("ClearGroup");
                Assert.AreEqual("", Screen.Value("MCodeGroup.Inp_MCodeNo_2[1]"));
                Assert.AreEqual("45", Screen.Value("MCodeGroup.Inp_MCodeNo_3[2]"));
                // ClearAll empties every field, and Save then stores a table with no groups.
                MainWindow.Press("ClearAll", "Save");
                Assert.AreEqual("", Screen.Value("MCodeGroup.Inp_MCodeNo_3[2]"));
                Assert.AreEqual("", Screen.Value("MCodeGroup.Inp_MCodeNo_2[1]"));
                Assert.AreEqual(0, zone.GetMCodeGroupTable().nNum);
            }
            finally
            {
                // An empty table is written back, whatever state the test left.
                zone.SetMCodeGroupTable(new Cnc.TMCodeGroupTable());
            }
        }

        [Test]
        public void RotaryTurret_ShowsItsParameters_AndStoresTheInputLineValue()
        {
            Rot.Param[5] = 12;
            try
            {
                MainWindow.Press("Parameter", "RotParameter");
                Assert.IsInstanceOf<Scr_RotParam>(MainWindow.Active);
                // Rot.Param[5] is shown in row 2 of the first axis column.
                Assert.AreEqual("12", Screen.Value("ParamGrid.Inp_AxisParam_1[2]"));
                Assert.AreEqual("Browser::RotParam::AxisTitle::1", Screen.Caption("Lab_AxisHead_1"));

                Screen.FocusTo("ParamGrid.Inp_AxisParam_1[2]");
                // Enter with an empty input line leaves the value at 12; with "77" on the line,
                // Enter stores 77.
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual(12, Rot.Param[5]);
                MainWindow.InputLine = "77";
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual(77, Rot.Param[5]);
            }
            finally
            {
                Rot.Param[5] = 0;
            }
        }

        [Test]
        public void MMISettings_WriteTheCustomerFile_TheMakersDefaultTakesTheSettingBack_AndExitLeaves()
        {
            // The path of the customer settings file, kept so the file can be deleted at the end.
            string szCustomer = MMIConfig.m_szCustomCfgFile;
            Directory.CreateDirectory(Paths.Res.Maker.Common);
            MainWindow.Press("Parameter", "MMIConfig");
            Assert.AreEqual("MMIConfig", MainWindow.Bar.ActiveFenu);
            Screen.FocusTo("MMIGrid.Inp_Value[2]");
            // The old value is kept to check that the default keys bring it back.
            string szOld = Screen.Value("MMIGrid.Inp_Value[2]");
            try
            {
                Assert.AreEqual("STR::Common/PopupScreenPosType", Screen.Caption("MMIGrid.Lab_Item[2]"));
                // The queued answer is the value Modify asks for. The file keeps it as typed,
                // while the grid shows it in capitals.
                MainWindow.Answers.Enqueue("RefBackBone");
                MainWindow.Press("Modify");
                StringAssert.Contains("RefBackBone", File.ReadAllText(szCustomer));
                Assert.AreEqual("REFBACKBONE", Screen.Value("MMIGrid.Inp_Value[2]"));

                // MakerDefault takes this setting back to the maker's value and removes it from
                // the customer file; MakerDefaultAll does the same after a fresh Modify.
                MainWindow.Press("MakerDefault");
                StringAssert.DoesNotContain("RefBackBone", File.ReadAllText(szCustomer));
                Assert.AreEqual(szOld, Screen.Value("MMIGrid.Inp_Value[2]"));
                MainWindow.Answers.Enqueue("RefBackBone");
                MainWindow.Press("Modify", "MakerDefaultAll");
                StringAssert.DoesNotContain("RefBackBone", File.ReadAllText(szCustomer));
                Assert.AreEqual(szOld, Screen.Value("MMIGrid.Inp_Value[2]"));

                // Exit hides the settings screen and returns to a menu whose name begins with
                // Parameter.
                MainWindow.Press("Exit");
                Assert.IsFalse(MainWindow.Active.Visible);
                StringAssert.StartsWith("Parameter", MainWindow.Bar.ActiveFenu);
            }
            finally
            {
                // Deleting the customer file and calling Init again reloads the settings without
                // the test's change.
                File.Delete(szCustomer);
                MMIConfig.Init();
            }
        }
    }
}
