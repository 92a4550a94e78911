/*
 * Drives the parameter screens through the Parameter menu keys, as an operator would, and checks
 * both the grid and the values that reach Cnc.Param. Every test starts from the home screen and
 * presets the parameters it reads. Prompts are answered through MainWindow.Answers, filled before
 * the key that asks. Each test puts the parameters it changed back to 0. Rows are found by reading
 * the grid's number labels, because a parameter's row depends on its group and page.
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
    /// The parameter screen (Scr_Param) by group, through the Parameter menus' keys: the list shown,
    /// the value edited within its range and the user's rights, the jump to a number, the R-bit page,
    /// the pitch error table and its keys, the error compensation page's per-axis values.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class SystemParamTest
    {
        /// <summary>
        /// Runs before each test, so every key path starts from the top menu and not from where the
        /// last test left off.
        /// </summary>
        [SetUp]
        public void Home()
        {
            Screen.Home();
        }

        /// <summary>The grid row (from 1) that shows parameter no.</summary>
        private static int RowOf(int no)
        {
            // Checks the 16 number labels of the page shown and returns the first row whose
            // caption is the number as text. It returns -1 when the parameter is not on that page.
            for (int r = 1; r <= 16; r++)
                if (Screen.Caption("ParamGrid.Lab_ParamNo[" + r + "]") == no.ToString())
                    return r;
            return -1;
        }

        [Test]
        public void EndUserGroup_ShowsItsParameters_AndStoresAValueInRange()
        {
            // Preset so that the field can be checked for a known value before it is edited.
            Cnc.Param[3233] = 5;
            MainWindow.Press("Parameter", "EndUser");
            Assert.IsInstanceOf<Scr_Param>(MainWindow.Active);
            Assert.AreEqual(1, RowOf(3201));
            // Queued before the key, because GotoParameter takes its number from the queue when it
            // prompts.
            MainWindow.Answers.Enqueue("3233");
            MainWindow.Press("GotoParameter");

            int row = RowOf(3233);
            Assert.AreEqual("ParamGrid.Inp_Param[" + row + "]", Screen.Page.FocusName);
            Assert.AreEqual("5", Screen.Value("ParamGrid.Inp_Param[" + row + "]"));
            Screen.Edit("ParamGrid.Inp_Param[" + row + "]", "42");
            Assert.AreEqual(42, Cnc.Param[3233]);

            // Naming no field, this checks that 3233 refuses 10000: 42 is kept and the range error
            // is shown.
            Screen.Edit(null, "10000");
            Assert.AreEqual(42, Cnc.Param[3233]);
            StringAssert.Contains("ErrInvalidRange", Screen.LastMessage);
            Cnc.Param[3233] = 0;
        }

        [Test]
        public void MakerGroup_RefusesTheEdit_ToAUserWithoutTheRight()
        {
            string szAutho = Paths.Dir.Param + "\\Autho.xml";
            Directory.CreateDirectory(Paths.Dir.Param);
            // The file denies EditMakerParam to the default user, and Init reads it again so that
            // this test runs under that right.
            File.WriteAllText(szAutho, "<Autho><User Group=\"Default\" Name=\"DEFAULT\" Password=\"\">"
                + "<Right Action=\"EditMakerParam\" Value=\"false\"/></User></Autho>");
            AuthoManager.Init();
            // 9 lies between the 0 and 1000 passed to Define, so only the missing right can keep
            // the value at 3.
            Cnc.Param.Define(3270, 0, 1000, "Maker's");
            Cnc.Param[3270] = 3;
            try
            {
                MainWindow.Press("Parameter", "Maker");
                Screen.Edit("ParamGrid.Inp_Param[" + RowOf(3270) + "]", "9");
                Assert.AreEqual(3, Cnc.Param[3270]);
            }
            finally
            {
                // Removed and read again so that later tests keep the rights they had before this
                // file was written.
                File.Delete(szAutho);
                AuthoManager.Init();
                Cnc.Param[3270] = 0;
            }
        }

        [Test]
        public void GoToNumber_ShowsThePageOfItsGroup_AndAnUnknownNumberIsReported()
        {
            MainWindow.Answers.Enqueue("3290");
            MainWindow.Press("Parameter", "GotoParameter");

            string szFocus = Screen.Page.FocusName;
            StringAssert.StartsWith("ParamGrid.Inp_Param[", szFocus);
            // Putting Lab_ParamNo in place of Inp_Param in the focused name reads the number on
            // the same row.
            Assert.AreEqual("3290", Screen.Caption(szFocus.Replace("Inp_Param", "Lab_ParamNo")));
            Assert.AreEqual("2", Screen.Value("Inp_ParamPageNo"));

            MainWindow.Answers.Enqueue("77777");
            MainWindow.Press("GotoParameter");
            StringAssert.Contains("No.NotExist", Screen.LastMessage);
        }

        [Test]
        public void RBits_SetABitFromTheInputLine_AndRefuseAValueOtherThan0Or1()
        {
            Cnc.Param[3401] = 0x0005;
            try
            {
                MainWindow.Press("Parameter", "RBit");
                int row = RowOf(3401);
                // The label shows the whole word in hex, and each column shows one bit. 0x0005 has
                // bit 2 set, and column 14 shows it, so column c stands for bit 16 − c.
                Assert.AreEqual("0x0005", Screen.Caption("ParamGrid.Lab_ParamVal[" + row + "]"));
                Assert.AreEqual("1", Screen.Value("ParamGrid.Inp_Param[" + row + "][14]"));

                // Column 1 is bit 15, so a 1 here gives 0x0005 | 0x8000 = 0x8005.
                Screen.FocusTo("ParamGrid.Inp_Param[" + row + "][1]");
                MainWindow.InputLine = "1";
                MainWindow.Key(Screen.Page, Keys.Enter);
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual(0x8005, Cnc.Param[3401]);
                Assert.AreEqual("0x8005", Screen.Caption("ParamGrid.Lab_ParamVal[" + row + "]"));

                Screen.FocusTo("ParamGrid.Inp_Param[" + row + "][2]");
                MainWindow.InputLine = "2";
                MainWindow.Key(Screen.Page, Keys.Enter);
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual(0x8005, Cnc.Param[3401]);
                StringAssert.Contains("ErrInvalidRange", Screen.LastMessage);
            }
            finally
            {
                Cnc.Param[3401] = 0;
            }
        }

        [Test]
        public void PitchErrorTable_ShowsThePointsOfTheAxes_StoresAPointsError_AndPagesByTen()
        {
            Cnc.Param[8002] = 5;
            try
            {
                MainWindow.Press("Parameter", "PitchTable");
                Assert.AreEqual("PitchTable", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual("X", Screen.Caption("Lab_Axis1"));
                Assert.AreEqual("Z", Screen.Caption("Lab_Axis3"));
                // Row 2 of the first axis shows point 2, whose value is parameter 8002 (5 above),
                // so row 3 holds 8003.
                Assert.AreEqual("2", Screen.Caption("LabNoGrid_Axis1.Lab[2][1]"));
                Assert.AreEqual("5", Screen.Value("InpParamGrid_Axis1.Inp[2][1]"));

                Screen.FocusTo("InpParamGrid_Axis1.Inp[3][1]", Keys.Right);
                Screen.Edit(null, "12");
                Assert.AreEqual(12, Cnc.Param[8003]);
                Screen.Edit(null, "5000");
                Assert.AreEqual(12, Cnc.Param[8003]);
                StringAssert.Contains("ErrInvalidRange", Screen.LastMessage);

                // Pages move by ten points, so row 2 shows point 12, then point 2 again.
                MainWindow.Press("Next10");
                Assert.AreEqual("12", Screen.Caption("LabNoGrid_Axis1.Lab[2][1]"));
                MainWindow.Press("Prev10");
                Assert.AreEqual("2", Screen.Caption("LabNoGrid_Axis1.Lab[2][1]"));
            }
            finally
            {
                Cnc.Param[8002] = 0;
                Cnc.Param[8003] = 0;
            }
        }

        [Test]
        public void ErrorCompensation_StoresTheValueTypedForAnAxis_AndTheDriveGroupHasItsKey()
        {
            // The focus starts on the first axis field, so Enter stores the input line's value in
            // 1321.
            MainWindow.Press("Parameter", "ErrorCompensation");
            Assert.AreEqual("ErrorCompensation", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("ParamGrid.Inp_AxisParam_1[1]", Screen.Page.FocusName);   // 1321, axis X
            MainWindow.InputLine = "12";
            MainWindow.Key(Screen.Page, Keys.Enter);
            Assert.AreEqual(12, Cnc.Param[1321]);
            Cnc.Param[1321] = 0;
            MainWindow.Press("Exit");
            Assert.AreEqual("Parameter", MainWindow.Bar.ActiveFenu);
            // Back in the Parameter menu, this key opens another group on a Scr_Param screen.
            MainWindow.Press("Electronic");
            Assert.IsInstanceOf<Scr_Param>(MainWindow.Active);
        }
    }
}
