/*
 * NUnit tests for the FMD counter calls on DiskC. The fixture's Ignore attribute skips all four.
 * Each test builds its own FMD and requires Init to return true before it touches a counter. It
 * then checks only that reading or clearing the read or write counter returns FMD_STATUS.S_OK.
 */
using System;
using NUnit.Framework;
using Calleno.MMICommon.Api.FMD;
using Calleno.MMICommon.Api;
using FMD_Enum = Calleno.MMICommon.Api.FMD_Enum;

namespace MMICommon.UnitTest
{
    [TestFixture]
    [Ignore("Ignore WinCE Sample Code")]
    public class Test_FMD
    {
        [Test]
        public void TestGetReadCounter()
        {
            UInt32 u32Counter = 0;
            FMD fmd = new FMD(FMD_Enum.FMD_DISK.DiskC);
            bool bRes = fmd.Init();
            Assert.AreEqual(bRes, true);

            // Only the returned status is asserted. The counter value written back through the ref
            // argument is never checked, so any count passes.
            FMD_Enum.FMD_STATUS eStatus = fmd.GetReadCounter(ref u32Counter);
            Assert.AreEqual(eStatus, FMD_Enum.FMD_STATUS.S_OK);
        }

        [Test]
        public void TestGetWriteCounter()
        {
            UInt32 u32Counter = 0;
            FMD fmd = new FMD(FMD_Enum.FMD_DISK.DiskC);
            bool bRes = fmd.Init();
            Assert.AreEqual(bRes, true);

            FMD_Enum.FMD_STATUS eStatus = fmd.GetWriteCounter(ref u32Counter);
            Assert.AreEqual(eStatus, FMD_Enum.FMD_STATUS.S_OK);
        }

        [Test]
        public void TestClrReadCounter()
        {
            FMD fmd = new FMD(FMD_Enum.FMD_DISK.DiskC);
            bool bRes = fmd.Init();
            Assert.AreEqual(bRes, true);

            // Clearing runs on a fresh instance rather than after a read, so no test depends on
            // another having run first.
            FMD_Enum.FMD_STATUS eStatus = fmd.ClearReadCounter();
            Assert.AreEqual(eStatus, FMD_Enum.FMD_STATUS.S_OK);
        }

        [Test]
        public void TestClrWriteCounter()
        {
            FMD fmd = new FMD(FMD_Enum.FMD_DISK.DiskC);
            bool bRes = fmd.Init();
            Assert.AreEqual(bRes, true);

            FMD_Enum.FMD_STATUS eStatus = fmd.ClearWriteCounter();
            Assert.AreEqual(eStatus, FMD_Enum.FMD_STATUS.S_OK);
        }
    }
}
