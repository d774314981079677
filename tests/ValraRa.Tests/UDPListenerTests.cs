/*
 * Sends ASCII orientation datagrams to one UDPListener started on a free loopback port, then polls
 * TrackerData until the expected yaw appears. The static field runs StartListener once for the
 * class, so both tests share the listener and whatever TrackerData the other test left behind.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ValraRa.Tests
{
    /// <summary>
    /// The seat's orientation datagrams reach UDPListener.TrackerData. All tests share the one
    /// listener started here.
    /// </summary>
    public class UDPListenerTests
    {
        private static readonly int port = StartListener();

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port; the probe is disposed to release it
        /// before the listener takes that number.
        /// </summary>
        private static int StartListener()
        {
            int free;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                free = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            UDPListener.Start(free);
            return free;
        }

        private static void Send(string text)
        {
            using (var client = new UdpClient())
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                client.Send(data, data.Length, "127.0.0.1", port);
            }
        }

        /// <summary>
        /// The listener fills TrackerData on its own, so this polls every 10 ms for up to two
        /// seconds; exact float equality works for the yaws used here (10.5, 1, 4), which are
        /// exactly representable.
        /// </summary>
        private static bool WaitForYaw(float yaw)
        {
            var watch = Stopwatch.StartNew();
            while (UDPListener.TrackerData.yaw != yaw && watch.ElapsedMilliseconds < 2000) Thread.Sleep(10);
            return UDPListener.TrackerData.yaw == yaw;
        }

        [Fact]
        public void DatagramShowsUpInTrackerData()
        {
            Send("Y[10.5]P[-3.25]R[2]B[3.8]");

            Assert.True(WaitForYaw(10.5f));
            TrackerData td = UDPListener.TrackerData;
            Assert.Equal(-3.25f, td.pitch);
            Assert.Equal(2f, td.roll);
            Assert.Equal(3.8f, td.battery);
        }

        [Fact]
        public void IncompleteDatagramIsIgnoredAndMissingBatteryKeepsTheLast()
        {
            Send("Y[1]P[1]R[1]B[3.5]");
            Assert.True(WaitForYaw(1));

            // Without a Y value this datagram is expected to be dropped; if it were applied,
            // battery would become 1 instead of staying 3.5.
            Send("P[7]R[8]B[1]");
            // This one has no B value, so battery is expected to keep the 3.5 from the first
            // datagram.
            Send("Y[4]P[5]R[6]");

            Assert.True(WaitForYaw(4));
            TrackerData td = UDPListener.TrackerData;
            Assert.Equal(5f, td.pitch);
            Assert.Equal(3.5f, td.battery);
        }
    }
}
