/*
 * Opens a diagnostics window for the selected device and shows its health. The constructor
 * connects over TCP, sends the check-in and debug commands with the local UDP port, and starts a
 * background thread that receives UDP snapshots. Each snapshot replaces the shared jsonObj. A UI
 * timer re-reads jsonObj every half second and updates the bound rows. Closing the window stops
 * the loop and releases both sockets.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using YawGEAPI;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace ValraRa.Controls
{
    public partial class Analyze : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Local UDP port that receives the device's snapshots. It is passed to the device in the
        /// check-in command.
        /// </summary>
        private const int Port = 50015;

        private TcpClient? tcpClient;
        private UdpClient udpClient;
        private Thread? thread;
        private bool running = false;
        private JObject? jsonObj;
        /// <summary>
        /// Raw text of the latest received message, kept for copying to the clipboard.
        /// </summary>
        private string lastSnapshot = string.Empty;
        private string ip;

        public static Analyze Instance { get; private set; }

        public bool ThreeDOF { get; set; }

        public ObservableCollection<AnalyzeData> Properties2D { get; set; } = new ObservableCollection<AnalyzeData>();
        public ObservableCollection<AnalyzeData> Properties3D { get; set; } = new ObservableCollection<AnalyzeData>();

        public Analyze()
        {
            try
            {
                // Set before anything can fail, so other code can reach the window while it is
                // open; Window_Closing clears it.
                Instance = this;
                InitializeComponent();

                ip = YawController.Instance.SelectedDevice.Ip;
                MainWindow.Instance.Disconnected();
                DataContext = this;

                tcpClient = new TcpClient();
                udpClient = new UdpClient(Port);
                // The one-second timeout lets a blocked Receive return through a SocketException,
                // so the Read loop checks running at least once a second.
                udpClient.Client.ReceiveTimeout = 1000;
                tcpClient.Connect(ip, 50020);
                tcpClient.Client.Send(Commands.CHECKIN_APP(Port));
                tcpClient.Client.Send(Commands.DEBUG_REGISTER(true, false));

                // Set before the thread starts so the first loop check passes.
                running = true;
                thread = new Thread(new ThreadStart(Read));
                thread.Start();

                // GoodVal is the expected reading. A row counts as Ok when its value is within 25
                // percent of that reading.
                Properties2D.Add(new AnalyzeData { Name = "Pitch sensor",   Path = new string[] { "UNIBOARDS", "0", "Sensors", "0", "Sensor OK" }, GoodVal = 1 });
                Properties2D.Add(new AnalyzeData { Name = "Roll sensor",    Path = new string[] { "UNIBOARDS", "0", "Sensors", "1", "Sensor OK" }, GoodVal = 1 });
                Properties2D.Add(new AnalyzeData { Name = "Sensor V",       Path = new string[] { "UNIBOARDS", "0", "Sensor voltage" }, GoodVal = 5 });
                Properties2D.Add(new AnalyzeData { Name = "Motor V",        Path = new string[] { "UNIBOARDS", "0", "Motor voltage" }, GoodVal = 24 });

                Properties3D.Add(new AnalyzeData { Name = "Yaw sensor",   Path = new string[] { "UNIBOARDS", "1", "Sensors", "0", "Sensor OK" }, GoodVal = 1 });
                Properties3D.Add(new AnalyzeData { Name = "Sensor V",       Path = new string[] { "UNIBOARDS", "1", "Sensor voltage" }, GoodVal = 5 });
                Properties3D.Add(new AnalyzeData { Name = "Motor V",        Path = new string[] { "UNIBOARDS", "1", "Motor voltage" }, GoodVal = 24 });

                //Loop
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Interval = TimeSpan.FromSeconds(0.5);
                // Runs on the UI thread and reads the reference to jsonObj that the Read thread
                // last stored. Before the first snapshot, GetValue yields 0 for every row.
                dispatcherTimer.Tick += (a, b) =>
                {
                    foreach (var property in Properties2D)
                    {
                        property.Value = GetValue(jsonObj, property.Path);
                        property.Ok = GetDifferencePercentage(property.Value, property.GoodVal) < 25;
                        // An empty property name tells WPF bindings that every property of the row
                        // has changed.
                        property.OnPropertyChanged(string.Empty);
                    }

                    foreach (var property in Properties3D)
                    {
                        property.Value = GetValue(jsonObj, property.Path);
                        property.Ok = GetDifferencePercentage(property.Value, property.GoodVal) < 25;
                        property.OnPropertyChanged(string.Empty);
                    }

                    if (jsonObj != null)
                        ThreeDOF = jsonObj["RPI"]["Inf. mode"].ToString().Equals("3D");
                    OnPropertyChanged(nameof(ThreeDOF));
                };
                dispatcherTimer.Start();
                Closed += (a, b) => dispatcherTimer.Stop();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                MainWindow.ShowNotification(NotificationType.ERROR, ex.Message);
                Close();
            }
        }

        /// <summary>
        /// Returns the gap between a and b as a percentage of b. For a = 22 and b = 24 this gives 2
        /// / 24 * 100, about 8.3, so the row is Ok. If b is 0 and a is not, the result is infinity,
        /// so the row is never Ok.
        /// </summary>
        private float GetDifferencePercentage(float a, float b)
        {
            if (a == b)
            {
                return 0;
            }
            else if (b == 0)
            {
                return Single.PositiveInfinity;
            }
            else
            {
                return Math.Abs(a - b) / b * 100;
            }
        }

        private void Read()
        {
            // Receive fills this in with the sender of each datagram.
            IPEndPoint remoteIpEndPoint = null;
            // Window_Closing clears the field, so the loop keeps its own reference; a closed
            // socket then ends it through ObjectDisposedException.
            UdpClient client = udpClient;
            try
            {
                while (running)
                {
                    try
                    {
                        byte[] receivedBytes = client.Receive(ref remoteIpEndPoint);
                        // Each datagram is ASCII text split on semicolons, and only the second
                        // part is parsed as JSON. For "X;{...}" that is "{...}". Datagrams with no
                        // semicolon are ignored.
                        string[] parts = SharpDX.Text.Encoding.ASCII.GetString(receivedBytes).Split(";");
                        if (parts.Length > 1)
                            ParseMessage(parts[1]);
                    }
                    catch (SocketException) { }
                    // A message that is not valid JSON is skipped.
                    catch (JsonException) { }
                }
            }
            catch (ObjectDisposedException) { }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops the loop, and closing the socket ends any Receive that is still waiting.
            running = false;
            // The socket is missing when it could not be bound.
            udpClient?.Close();
            tcpClient?.Close();
            udpClient = null;
            Instance = null;
        }

        internal void ParseMessage(string json)
        {
            // Stored before parsing, so the clipboard gets the raw text even when the JSON is
            // invalid and the JsonException reaches Read.
            lastSnapshot = json;
            jsonObj = JsonConvert.DeserializeObject<JObject>(json);
        }

        /// <summary>
        /// Walks the JSON along path, one segment per call. Numeric segments such as "0" index
        /// arrays and all others are object keys. A null or missing step throws a binder exception
        /// and yields 0.
        /// </summary>
        private dynamic GetValue(dynamic obj, string[] path, int index = 0)
        {
            try
            {
                if (index == path.Length)
                {
                    return obj;
                }
                if (int.TryParse(path[index], out int intValue))
                {
                    // A numeric segment indexes by integer, so "0" reads element zero of an array.
                    return GetValue(obj[intValue], path, ++index);
                }
                return GetValue(obj[path[index]], path, ++index);
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException) { return 0; }
        }

        private void ClipboardDebug_Click(object sender, RoutedEventArgs e)
        {
            // Copies the latest raw message, or an empty string if none has arrived yet.
            Clipboard.SetText(lastSnapshot);
            MainWindow.ShowNotification(NotificationType.SUCCESS, "OK");
        }

        private void Webinterface_Click(object sender, RoutedEventArgs e)
        {
            // Opens the device's web page on port 8080 in the default handler. UseShellExecute is
            // required for a URL to be launched this way.
            Process.Start(new ProcessStartInfo
            {
                FileName = "http://" + ip + ":8080/",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// One row of the health display. Its properties raise no change events by themselves, so
        /// the timer raises one for the whole row after each update.
        /// </summary>
        public class AnalyzeData : INotifyPropertyChanged
        {
            public string Name { get; set; }
            public float Value { get; set; }
            public float GoodVal { get; set; }
            public bool Ok { get; set; }
            /// <summary>
            /// Sequence of keys and indices that GetValue follows in the snapshot.
            /// </summary>
            public string[] Path;

            public event PropertyChangedEventHandler? PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string? name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
