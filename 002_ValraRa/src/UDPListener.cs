using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ValraRa
{
    /// <summary>
    /// The seat's orientation as it last reported it: yaw, pitch and roll in degrees and the
    /// battery in volts. Blittable, because it sits inside MMFFormat.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TrackerData
    {
        public float yaw;
        public float pitch;
        public float roll;
        public float battery;
    }

    /// <summary>
    /// Receives the seat's orientation datagrams on the UDP port given at check-in. A datagram is
    /// ASCII text in the same packet form YawController.SendData writes, with invariant culture
    /// numbers: "Y[yaw]P[pitch]R[roll]", optionally followed by "B[battery volts]", for example
    /// "Y[012.500]P[-003.250]R[000.000]B[3.95]". Other bracketed fields are skipped. A datagram
    /// without parsable Y, P and R is ignored; one without B keeps the last battery value.
    /// </summary>
    public static class UDPListener
    {
        public static TrackerData TrackerData;

        private static readonly Regex field = new Regex(@"([A-Z])\[([^\]]*)\]");

        private static UdpClient udpClient;

        /// <summary>
        /// Binds the port and receives on a background thread, so it never keeps the app alive.
        /// </summary>
        public static void Start(int port)
        {
            udpClient = new UdpClient(port);
            Thread thread = new Thread(Receive);
            thread.Name = "UDP listener";
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Receive()
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    byte[] data = udpClient.Receive(ref remote);
                    Parse(Encoding.ASCII.GetString(data));
                }
                catch (SocketException)
                {
                    // A reset reported for an earlier datagram; keep listening.
                }
            }
        }

        private static void Parse(string text)
        {
            TrackerData td = TrackerData;
            bool y = false, p = false, r = false;
            foreach (Match m in field.Matches(text))
            {
                if (!float.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) continue;
                switch (m.Groups[1].Value)
                {
                    case "Y": td.yaw = value; y = true; break;
                    case "P": td.pitch = value; p = true; break;
                    case "R": td.roll = value; r = true; break;
                    case "B": td.battery = value; break;
                }
            }
            if (y && p && r) TrackerData = td;
        }
    }
}
