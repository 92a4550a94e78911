using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The parameter screen (Scr_Param) by group: the list shown, the value edited within its range and
    /// the user's rights, the jump to a number, the R-bit page and the pitch error table.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class SystemParamTest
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

        /// <summary>The grid row (from 1) that shows parameter no.</summary>
        private int RowOf(int no)
        {
            for (int r = 1; r <= 16; r++)
                if (m_Shell.Page.ComponentProperty["ParamGrid.Lab_ParamNo[" + r + "].Caption"] == no.ToString())
                    return r;
            return -1;
        }

        [Test]
        public void EndUserGroup_ShowsItsParameters_AndStoresAValueInRange()
        {
            Cnc.Param.Define(3231, 0, 100, "Backup days");
            Cnc.Param.Define(3233, 0, 9999, "Counter");
            Cnc.Param[3233] = 5;
            m_Shell.Add(new Scr_Param());

            m_Shell.Press("main", "Parameter");

            int row = RowOf(3233);
            Assert.Greater(row, RowOf(3231));
            Assert.AreEqual("5", m_Shell.Page.ComponentProperty["ParamGrid.Inp_Param[" + row + "].Value"]);
            m_Shell.FocusTo("ParamGrid.Inp_Param[" + row + "]");
            m_Shell.Key(Keys.Enter);
            m_Shell.Type("42");
            m_Shell.Key(Keys.Enter);
            Assert.AreEqual(42, Cnc.Param[3233]);

            m_Shell.Key(Keys.Enter);
            m_Shell.Type("10000");
            m_Shell.Key(Keys.Enter);
            Assert.AreEqual(42, Cnc.Param[3233]);
            StringAssert.Contains("ErrInvalidRange", m_Shell.Dialogs[0]);
            Cnc.Param[3233] = 0;
        }
        [Test]
        public void MakerGroup_RefusesTheEdit_ToAUserWithoutTheRight()
        {
            string szAutho = Paths.Dir.Param + "\\Autho.xml";
            Directory.CreateDirectory(Paths.Dir.Param);
            File.WriteAllText(szAutho, "<Autho><User Group=\"Default\" Name=\"DEFAULT\" Password=\"\">"
                + "<Right Action=\"EditMakerParam\" Value=\"false\"/></User></Autho>");
            AuthoManager.Init();
            Cnc.Param.Define(3270, 0, 1000, "Maker's");
            Cnc.Param[3270] = 3;
            try
            {
                m_Shell.Add(new Scr_Param());
                m_Shell.Press("main", "Parameter");
                m_Shell.Press("ParameterNext2", "Maker");

                m_Shell.FocusTo("ParamGrid.Inp_Param[" + RowOf(3270) + "]");
                m_Shell.Key(Keys.Enter);
                m_Shell.Type("9");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(3, Cnc.Param[3270]);
            }
            finally
            {
                File.Delete(szAutho);
                AuthoManager.Init();
                Cnc.Param[3270] = 0;
            }
        }

        [Test]
        public void GoToNumber_ShowsThePageOfItsGroup_AndAnUnknownNumberIsReported()
        {
            for (int no = 3261; no <= 3300; no++)
                Cnc.Param.Define(no, 0, 10, "");
            m_Shell.Add(new Scr_Param());
            m_Shell.Press("main", "Parameter");

            m_Shell.Answers.Enqueue("3290");
            m_Shell.Press("ParameterNext2", "GotoParameter");

            string szFocus = m_Shell.Page.FocusName;
            StringAssert.StartsWith("ParamGrid.Inp_Param[", szFocus);
            Assert.AreEqual("3290", m_Shell.Page.ComponentProperty[szFocus.Replace("Inp_Param", "Lab_ParamNo") + ".Caption"]);
            Assert.AreEqual("2", m_Shell.Page.ComponentProperty["Inp_ParamPageNo.Value"]);

            m_Shell.Answers.Enqueue("77777");
            m_Shell.Press("ParameterNext2", "GotoParameter");
            StringAssert.Contains("No.NotExist", m_Shell.Dialogs[m_Shell.Dialogs.Count - 1]);
        }

        [Test]
        public void RBits_SetABitFromTheInputLine_AndRefuseAValueOtherThan0Or1()
        {
            Cnc.Param.Define(3401, 0, 65535, "");
            Cnc.Param[3401] = 0x0005;
            try
            {
                m_Shell.Add(new Scr_Param());
                m_Shell.Press("Parameter", "RBit");
                int row = RowOf(3401);
                Assert.AreEqual("0x0005", m_Shell.Page.ComponentProperty["ParamGrid.Lab_ParamVal[" + row + "].Caption"]);
                Assert.AreEqual("1", m_Shell.Page.ComponentProperty["ParamGrid.Inp_Param[" + row + "][14].Value"]);

                m_Shell.FocusTo("ParamGrid.Inp_Param[" + row + "][1]");
                m_Shell.Input("1");
                m_Shell.Key(Keys.Enter);
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(0x8005, Cnc.Param[3401]);
                Assert.AreEqual("0x8005", m_Shell.Page.ComponentProperty["ParamGrid.Lab_ParamVal[" + row + "].Caption"]);

                m_Shell.FocusTo("ParamGrid.Inp_Param[" + row + "][2]");
                m_Shell.Input("2");
                m_Shell.Key(Keys.Enter);
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(0x8005, Cnc.Param[3401]);
                StringAssert.Contains("ErrInvalidRange", m_Shell.Dialogs[0]);
            }
            finally
            {
                Cnc.Param[3401] = 0;
            }
        }
        [Test]
        public void PitchErrorTable_ShowsThePointsOfTheAxes_AndStoresAPointsError()
        {
            for (int no = 8001; no <= 8600; no++)
                Cnc.Param.Define(no, -999, 999, "");
            Cnc.Param[8002] = 5;
            try
            {
                m_Shell.Add(new Scr_Param());
                m_Shell.Press("main", "Parameter");
                m_Shell.Press("ParameterNext2", "PitchTable");
                Assert.AreEqual("X", m_Shell.Page.ComponentProperty["Lab_Axis1.Caption"]);
                Assert.AreEqual("Z", m_Shell.Page.ComponentProperty["Lab_Axis3.Caption"]);
                Assert.AreEqual("2", m_Shell.Page.ComponentProperty["LabNoGrid_Axis1.Lab[2][1].Caption"]);
                Assert.AreEqual("5", m_Shell.Page.ComponentProperty["InpParamGrid_Axis1.Inp[2][1].Value"]);

                m_Shell.FocusTo("InpParamGrid_Axis1.Inp[3][1]", Keys.Right);
                m_Shell.Key(Keys.Enter);
                m_Shell.Type("12");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(12, Cnc.Param[8003]);

                m_Shell.Key(Keys.Enter);
                m_Shell.Type("5000");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(12, Cnc.Param[8003]);
                StringAssert.Contains("ErrInvalidRange", m_Shell.Dialogs[0]);
            }
            finally
            {
                Cnc.Param[8002] = 0;
                Cnc.Param[8003] = 0;
            }
        }
    }
}
