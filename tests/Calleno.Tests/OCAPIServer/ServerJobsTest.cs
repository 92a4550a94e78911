/*
 * Starts the OCAPI server once for the whole fixture, in a fresh working directory, and checks it
 * over loopback sockets: the server log, the Dipole frames on port 5566, the kernel events pushed
 * on port 5568 and the UDP AutoConnect reply on port 8000. All tests share the one running server,
 * so each test opens its own connection and closes it with using. The helpers build byte frames
 * (Bytes, Concat, Sub), retry connects until a listener is up, and read exact byte counts, failing
 * if the connection closes early.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Calleno.OpenCNC;
using NUnit.Framework;
using OCAPIServer;

namespace Calleno.Tests.OCAPIServerJobs
{
    // The server's jobs as the program joins them: the log of a start, TCP 5566 (Dipole), TCP 5568 (Alarm), UDP 8000 (AutoConnect).
    [TestFixture]
    public class ServerJobsTest
    {
        /// <summary>
        /// Raises a kernel event directly through the OCAPI library, so the Alarm service has
        /// something to push to its client.
        /// </summary>
        [DllImport("OCAPI.dll", EntryPoint = "NcFireEvent")]
        private static extern void NcFireEvent(int nEventID, int nParam);

        private string m_OldDir;
        private TCPServer m_TCPServer;

        [OneTimeSetUp]
        public void StartServer()
        {
            m_OldDir = Environment.CurrentDirectory;
            // Each run works in its own uniquely named temp directory, which is deleted with all
            // its contents at teardown.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ocapi" + Guid.NewGuid().ToString("N"))).FullName;
            m_TCPServer = new TCPServer();
            m_TCPServer.Start();
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            m_TCPServer.Stop();
            Thread.Sleep(500); // the stopped listeners and services log their end
            string dir = Environment.CurrentDirectory;
            // The former directory is restored before the delete, so the process is no longer
            // working inside the directory being removed.
            Environment.CurrentDirectory = m_OldDir;
            Directory.Delete(dir, true);
        }

        [Test]
        public void Start_RotatesTheLogs_AndLogsToWindowAndFile()
        {
            File.WriteAllText("/DiskC/ServLOG.txt", "run 2");
            File.WriteAllText("/DiskC/ServLOG_1.txt", "run 1");
            // LogFileInit shifts each earlier log down one place: ServLOG.txt becomes
            // ServLOG_1.txt and ServLOG_1.txt becomes ServLOG_2.txt, so "run 1" ends up in _2 and
            // "run 2" in _1.
            ServerLog.LogFileInit();
            Assert.AreEqual("run 1", File.ReadAllText("/DiskC/ServLOG_2.txt"));
            Assert.AreEqual("run 2", File.ReadAllText("/DiskC/ServLOG_1.txt"));

            string shown = null;
            ServerLog.UILogCallBack ui = delegate(string s) { shown = s; };
            ServerLog.UILogEvent += ui;
            ServerLog.LogMsg("Server start");
            ServerLog.UILogEvent -= ui;
            StringAssert.EndsWith("] Server start", shown);
            // After this, the file holds exactly the one shown line plus a newline. So the
            // rotation leaves ServLOG.txt empty, and the window and the file get the same
            // timestamped text.
            Assert.AreEqual(shown + Environment.NewLine, File.ReadAllText("/DiskC/ServLOG.txt"));
        }

        [Test]
        public void ClosedWindow_TakesNoMoreLogs()
        {
            // The main window is disposed before logging from another thread, and that logging
            // must not throw. The exception is caught on that thread and handed back, because an
            // exception there would not fail the test by itself.
            new Frm_Main().Dispose();
            Exception error = null;
            Thread other = new Thread(delegate() { try { ServerLog.LogMsg("connection closed"); } catch (Exception ex) { error = ex; } });
            other.Start();
            other.Join();
            Assert.IsNull(error);
        }

        [Test]
        public void Dipole_PassesTheRequestToTheKernel_AndReturnsItsOutput()
        {
            using (Socket s = Connect(5566))
            {
                // The payload is two ushorts (7, 0), two ints (5, 16) and "hello": 2+2+4+4+5 = 17
                // bytes.
                byte[] payload = Concat(Bytes((ushort)7, (ushort)0, 5, 16), Encoding.ASCII.GetBytes("hello"));
                // The header is the payload length (17) as an int, then the ushorts 7 and 0, then
                // the int 42: 12 bytes in all, followed by the payload.
                s.Send(Concat(Bytes(payload.Length, (ushort)7, (ushort)0, 42), payload));
                // The reply is a 12-byte header that repeats 7, 0 and 42 with length 16, then 16
                // bytes: the ints 7 and 0 (8 bytes), the five ASCII bytes and three zero bytes.
                byte[] reply = Receive(s, 12 + 16);
                CollectionAssert.AreEqual(Bytes(16, (ushort)7, (ushort)0, 42), Sub(reply, 0, 12));
                CollectionAssert.AreEqual(Concat(Bytes(7, 0), Encoding.ASCII.GetBytes("hello"), new byte[3]), Sub(reply, 12, 16));
            }
        }

        [Test]
        public void Frame_LongerThanTwoMegabytes_ClosesTheConnection()
        {
            using (Socket s = Connect(5566))
            {
                // Sends only a header whose length is 2097153, one byte over 2 × 1024 × 1024. The
                // server must close the socket without receiving any payload.
                s.Send(Bytes(2097153, 0, 0));
                s.ReceiveTimeout = 5000;
                // A Receive that returns 0 means the server closed the connection. The 5-second
                // timeout turns a connection that stays open into a SocketException instead of a
                // hang.
                Assert.AreEqual(0, s.Receive(new byte[16]));
            }
        }

        [Test]
        public void Alarm_PushesKernelEventsToTheClient()
        {
            using (Socket s = Connect(5568))
            {
                // Poll waits up to 100 ms (100000 µs) for readable data. The event is therefore
                // fired up to 50 times, about 5 seconds in all, until the service thread is
                // running and the first push arrives.
                for (int i = 0; i < 50 && !s.Poll(100000, SelectMode.SelectRead); i++)
                {
                    NcFireEvent(1001, 7); // the service advises the kernel once its thread runs
                }
                // The expected push is a 12-byte header (length 12, ushorts 1 and 0, int 0) and a
                // 12-byte body of the ints 1, 1001 and 7. The last two are the ID and parameter
                // passed to NcFireEvent.
                CollectionAssert.AreEqual(Bytes(12, (ushort)1, (ushort)0, 0, 1, 1001, 7), Receive(s, 24));
            }
        }

        [Test]
        public void AutoConnect_SendsTheSerialNumberToTheAddressInTheDatagram()
        {
            UDPServer udpServer = new UDPServer();
            udpServer.Start();
            TcpListener client = new TcpListener(IPAddress.Loopback, 0);
            client.Start();
            ManualResetEvent ended = new ManualResetEvent(false);
            ServerLog.UILogCallBack ui = delegate(string s) { if (s.EndsWith("UDP listen routine exception")) ended.Set(); };
            ServerLog.UILogEvent += ui;
            try
            {
                Assert.AreEqual(Cnc.OptionProtect.SerialNo, AskSerialNo(client, "127.0.0.1:" + ((IPEndPoint)client.LocalEndpoint).Port));
            }
            finally
            {
                // Stop aborts the listening thread, which may be writing the log then: end the routine first
                // (a datagram without ':' does) and wait until its last line is in the file and the log is free.
                Send("no address");
                ended.WaitOne(5000);
                ServerLog.UILogEvent -= ui;
                for (int i = 0; i < 50 && !File.ReadAllText("/DiskC/ServLOG.txt").Contains("UDP listen routine exception"); i++)
                    Thread.Sleep(100);
                Thread.Sleep(200);
                client.Stop();
                udpServer.Stop();
            }
        }

        /// <summary>
        /// Sends the address datagram until the server has connected back. Then it reads everything
        /// the server writes until the server closes the connection, and returns it as ASCII text.
        /// </summary>
        private static string AskSerialNo(TcpListener client, string text)
        {
            // Up to 50 datagrams are sent, 100 ms apart, because any datagram that arrives before
            // the UDP listener is bound is lost.
            for (int i = 0; i < 50 && !client.Pending(); i++)
            {
                Send(text); // until the server listens
                Thread.Sleep(100);
            }
            using (Socket back = client.AcceptSocket())
            {
                back.ReceiveTimeout = 5000;
                MemoryStream got = new MemoryStream();
                byte[] buf = new byte[64];
                int n;
                while ((n = back.Receive(buf)) > 0) got.Write(buf, 0, n);
                return Encoding.ASCII.GetString(got.ToArray());
            }
        }

        private static void Send(string datagram)
        {
            using (UdpClient udp = new UdpClient())
            {
                // The byte count passed is the string length, which equals the encoded length only
                // for the ASCII texts sent here.
                udp.Send(Encoding.UTF8.GetBytes(datagram), datagram.Length, new IPEndPoint(IPAddress.Loopback, 8000));
            }
        }

        private static Socket Connect(int port)
        {
            // Retries a refused connect every 100 ms, 51 attempts in all, and rethrows the last
            // SocketException after that. Each failed socket is closed before the next try.
            for (int i = 0; ; i++)
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try { s.Connect(IPAddress.Loopback, port); return s; }
                catch (SocketException) { s.Close(); if (i == 50) throw; Thread.Sleep(100); }
            }
        }

        private static byte[] Receive(Socket s, int size)
        {
            byte[] buf = new byte[size];
            s.ReceiveTimeout = 5000;
            // Socket.Receive may return fewer bytes than asked for, so the loop keeps filling the
            // rest of the buffer until size bytes have arrived. A silent server makes Receive
            // throw after the 5-second timeout.
            for (int got = 0, n; got < size; got += n)
            {
                n = s.Receive(buf, got, size - got, SocketFlags.None);
                if (n == 0) Assert.Fail("connection closed after " + got + " bytes");
            }
            return buf;
        }

        // little-endian fields: int -> 4 bytes, ushort -> 2 bytes
        private static byte[] Bytes(params object[] fields)
        {
            MemoryStream ms = new MemoryStream();
            foreach (object f in fields)
            {
                // The (int) unboxing means every field other than a ushort must be a boxed int; a
                // long or a byte would throw InvalidCastException. BitConverter writes the bytes
                // in the machine's order.
                byte[] b = f is ushort ? BitConverter.GetBytes((ushort)f) : BitConverter.GetBytes((int)f);
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Copies count bytes starting at offset. Array.Copy throws if the range runs past the end
        /// of a.
        /// </summary>
        private static byte[] Sub(byte[] a, int offset, int count)
        {
            byte[] r = new byte[count];
            Array.Copy(a, offset, r, 0, count);
            return r;
        }
    }
}
