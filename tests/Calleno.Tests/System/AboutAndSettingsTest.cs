using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>CncMon's About, system information, date/time/unit and network screens.</summary>
    [TestFixture]
    public class AboutAndSettingsTest
    {
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            m_Backgnd = new Backgnd();
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
        }

        [Test]
        public void About_ShowsTheVersionsAndTheSerialNumber()
        {
            Scr_About about = m_Backgnd.Add(new Scr_About());

            m_Backgnd.Do("DoAbout");

            Assert.AreSame(about, m_Backgnd.Active);
            OCBrowser page = Backgnd.Find<OCBrowser>(about);
            Assert.AreEqual(Ver.Client(), page.ComponentProperty["Lab_MMIVerValue.Caption"]);
            Assert.AreEqual(Ver.Kernel(), page.ComponentProperty["Lab_KernelVerValue.Caption"]);
            Assert.AreEqual("00000000", page.ComponentProperty["Lab_CNCSerialNoInfo.Caption"]);
        }
    }
}
