/*
 * NUnit test checking that `Utility.IntParse` turns the character '0' into 0.
 */
using NUnit.Framework;

namespace MMICommon32.UnitTest
{
    [TestFixture]
    public class Test_Utility
    {
        [Test] public void TestIntParse()
        {
            Assert.AreEqual(Calleno.MMICommon.Utility.IntParse('0'), 0);
        }
    }
}
