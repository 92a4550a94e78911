/*
 * Checks that a version string of three dotted numbers, "10.117.22", parses into main 10, sub 117
 * and fix 22, with the branch left at -1.
 */
using NUnit.Framework;

namespace MMICommon32.UnitTest
{
    [TestFixture]
    public class Test_CNCVersion
    {
        private Calleno.MMICommon.CNCVersionClass.CNCVersion m_pVer;

        [SetUp]
        public void Init()
        {
            m_pVer = new Calleno.MMICommon.CNCVersionClass.CNCVersion("10.117.22");
        }

        [Test]
        public void TestVersion()
        {
            Assert.AreEqual(m_pVer.MainVersion, 10);
            Assert.AreEqual(m_pVer.SubVersion, 117);
            Assert.AreEqual(m_pVer.FixVersion, 22);
            Assert.AreEqual(m_pVer.BranchVersion, -1);
        }
    }
}
