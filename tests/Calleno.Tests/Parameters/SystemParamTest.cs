using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The parameter screen (Scr_Param) by group: the list shown, the value edited within its range and
    /// the user's rights, the jump to a number, and the R-bit page.
    /// </summary>
    [TestFixture]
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
        }
    }
}
