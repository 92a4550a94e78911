/*
 * Checks SB's message path end to end: a P2PMessageQueue opened by the name "SB" as a reader
 * receives what SB.WriteMsg sends, with its progress value and ASCII text. It also checks that
 * closing the reader ends a Receive that is waiting. Each test opens its own reader and closes it
 * at the end.
 */
using System.MessagingCE;
using System.Text;
using System.Threading;
using Calleno.MMICommon.Install_Backup;
using NUnit.Framework;

namespace Calleno.Tests.Library
{
    /// <summary>
    /// The start-up progress that CncMon writes through SB to the queue "SB", read as SB.exe's
    /// form reads it: a reading end opened by name.
    /// </summary>
    [TestFixture]
    public class SBMessageQueueTests
    {
        [Test]
        public void WriteMsg_ReachesTheReaderOfQueueSB_WithProgressAndText()
        {
            P2PMessageQueue reader = new P2PMessageQueue(true, "SB");
            try
            {
                SB.InitMsgQueue();
                SB.WriteMsg(40, "MMI: {0}", "FrmBackgnd()");
                SB.WriteMsg("*");
                // The queue is closed on the writing side before anything is read. The messages
                // already written are still expected to reach the reader.
                SB.DeinitMsgQueue();

                Message msg = new Message();
                Assert.AreEqual(ReadWriteResult.OK, reader.Receive(msg, 2000));
                Assert.AreEqual(40, msg.ProgressVal);
                Assert.AreEqual("MMI: FrmBackgnd()", Encoding.ASCII.GetString(msg.MsgContent));
                Assert.AreEqual(ReadWriteResult.OK, reader.Receive(msg, 2000));
                // A WriteMsg without a progress value arrives with 255.
                Assert.AreEqual(255, msg.ProgressVal);
                Assert.AreEqual("*", Encoding.ASCII.GetString(msg.MsgContent));
                // A third Receive must time out, which proves exactly two messages were sent.
                Assert.AreEqual(ReadWriteResult.Timeout, reader.Receive(msg, 100));
            }
            finally
            {
                reader.Close();
            }
        }

        [Test]
        public void Close_EndsAWaitingReceiveWithInvalidHandle()
        {
            P2PMessageQueue reader = new P2PMessageQueue(true, "SB");
            ReadWriteResult result = ReadWriteResult.OK;
            // A timeout of −1 waits with no limit. result starts as OK, so the final assert only
            // passes if Receive actually returned InvalidHandle.
            Thread receiver = new Thread(delegate() { result = reader.Receive(new Message(), -1); });
            receiver.Start();
            // The pause gives the thread time to enter Receive before Close is called.
            Thread.Sleep(200);
            reader.Close();

            // Join with a limit keeps the test from hanging if Receive never returns.
            Assert.IsTrue(receiver.Join(5000));
            Assert.AreEqual(ReadWriteResult.InvalidHandle, result);
        }
    }
}
