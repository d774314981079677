/*
 * Finds devices on the local network over UDP. TabSelected binds a client to port 50050 and starts
 * a thread that broadcasts the ping text to port 50010 every 500 ms. Replies arrive through a
 * chain of BeginReceive callbacks and become DeviceButton entries keyed by sender endpoint. Adds
 * and stale-entry removal both run on the UI thread. Disable ends the ping loop and closes the
 * socket, which ends the receive chain. Clicking an entry hands a YawDevice to
 * MainWindow.SelectDevice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using YawGEAPI;
using ValraRa.Enums;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for DeviceSelect.xaml
    /// </summary>
    public partial class DeviceSelect : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Computed from the count. The setter ignores its value, so the change notice is raised by
        /// hand after each add or remove.
        /// </summary>
        public bool ShowNotFound
        {
            get
            {
                return FoundDevices.Count < 1;
            }
            private set { }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// IPEndPoint compares address and port by value, so repeated replies from one sender
        /// update a single entry.
        /// </summary>
        public ObservableDictionary<IPEndPoint, DeviceButton> FoundDevices { get; set; } = new ObservableDictionary<IPEndPoint, DeviceButton>();

        private IPEndPoint broadcast = new IPEndPoint(IPAddress.Broadcast, 50010);
        private IAsyncResult? pendingReceive = null;
        /// <summary>
        /// Static and shared with the ping thread; TabSelected replaces it with a client bound to
        /// 50050.
        /// </summary>
        private static UdpClient udpClient = new UdpClient();

        private static Thread? sendThread;
        private byte[] pingBytes;
        /// <summary>
        /// Checked once per loop by the ping thread. After Disable clears it, the loop ends after
        /// its current sleep.
        /// </summary>
        private static bool sendThreadRunning = false;


        public DeviceSelect()
        {
            this.InitializeComponent();
            this.DataContext = this;
            pingBytes = System.Text.Encoding.ASCII.GetBytes("YAW_CALLING");
        }

        /// <summary>
        /// Disconnects the controller before discovery starts. If port 50050 cannot be bound, the
        /// SocketException leads to a dialog and the process exits with code 1.
        /// </summary>
        public void TabSelected()
        {
            try
            {
                YawController.Instance.Disconnect();
                udpClient = new UdpClient(50050);
                sendThreadRunning = true;
                sendThread = new Thread(SendPing);
                sendThread.Name = "DiscoveryThread";
                sendThread.Start();
                pendingReceive = udpClient.BeginReceive(Receive, new object());
            }
            catch (SocketException)
            {
                Dialog.Show("Cant bind socket to port 50050(UDP)", DIALOG_TYPE.FULL);
                Environment.Exit(1);
            }
        }
        public static void Disable()
        {
            sendThreadRunning = false;
            if (udpClient != null) udpClient.Close();
        }
            
        /// <summary>
        /// Runs as a socket callback off the UI thread; EndReceive fills ip with the sender.
        /// Messages containing the ping text are skipped, as are those with fewer than five ';'
        /// fields. Example: "YAWDEVICE2;a;Seat;b;RESERVED" yields YAW2, name Seat, inGame true; any
        /// other first field gives YAW1.
        /// </summary>
        private void Receive(IAsyncResult ar)
        {
            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 50050);
                byte[] bytes = udpClient.EndReceive(ar, ref ip);
                string message = Encoding.ASCII.GetString(bytes);
                string[] fields = message.Split(';');
                if (!message.Contains("YAW_CALLING") && fields.Length > 4)
                {
                    string name = fields[2];
                    bool inGame = fields[4] == "RESERVED";
                    DeviceType deviceType = fields[0] == "YAWDEVICE2" ? DeviceType.YAW2 : DeviceType.YAW1;

                    if (!FoundDevices.ContainsKey(ip))
                    {
                        DeviceButton devBtn = new DeviceButton(ip, inGame, name, deviceType);
                        // The dictionary is bound to the UI, so the add and its notice go through
                        // Dispatcher.Invoke.
                        Application.Current.Dispatcher.Invoke(() => {
                            FoundDevices.Add(ip, devBtn);
                            OnPropertyChanged("ShowNotFound");
                        });
                    }
                    else
                    {
                        // A known sender only refreshes its state and restarts its stopwatch,
                        // which keeps CheckButtons from dropping it.
                        FoundDevices[ip].Notify(inGame, name);
                    }
                }
                // Re-arms for the next datagram; skipped messages also reach this line, so the
                // chain continues.
                pendingReceive = udpClient.BeginReceive(Receive, new object());
            }
            catch (ObjectDisposedException)
            {
            }
        }
        private void SendPing()
        {
            while (sendThreadRunning)
            {
                try
                {
                    // A failed send is only logged; the loop keeps pinging.
                    udpClient.Send(pingBytes, pingBytes.Length, broadcast);
                }
                catch(SocketException e){ Debug.WriteLine("Device broadcast: "+e); }
                // The dictionary is changed on the UI thread, so it is also walked there.
                Application.Current.Dispatcher.Invoke(CheckButtons);
                Thread.Sleep(500);
                
            }
            Debug.WriteLine("Stopped sending pings..");
        }
        /// <summary>
        /// Drops a device that has not replied for over 2000 ms, about four ping periods. Only the
        /// first stale device is removed per call. It runs on the UI thread, which owns the list.
        /// </summary>
        private void CheckButtons()
        {
            IPEndPoint? toDelete = null;
            foreach(KeyValuePair<IPEndPoint, DeviceButton> entry in FoundDevices)
            {
                if (entry.Value.GetElapsed() > 2000)
                {
                    toDelete = entry.Key;
                    break;
                }
            }
            if (toDelete != null)
            {
                FoundDevices.Remove(toDelete);
                OnPropertyChanged("ShowNotFound");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Selects a YAW1 device named NO DEVICE at the loopback address, without any discovery
        /// reply.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.SelectDevice(new YawDevice(DeviceType.YAW1, "NO DEVICE", "127.0.0.1"));
        }

        /// <summary>
        /// Marking the preview handled also marks the following bubbling MouseDown as handled, so
        /// ordinary MouseDown handlers such as Grid_MouseDown do not run for this click.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Each item's DataContext is a dictionary entry; the cast throws if it is anything
            // else.
            KeyValuePair<IPEndPoint, DeviceButton> kv = (KeyValuePair < IPEndPoint, DeviceButton>) ((Grid)sender).DataContext;
            DeviceButton device = kv.Value;
            MainWindow.Instance.SelectDevice(new YawDevice(device.DeviceType, device.DevName, device.Ip.Address.ToString()));
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.SelectDevice(new YawDevice(DeviceType.YAW1, "NO DEVICE", "127.0.0.1"));
        }
    }

    /// <summary>
    /// One discovered device. Its stopwatch measures the time since creation or the last reply.
    /// </summary>
    public class DeviceButton : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public IPEndPoint Ip { get; private set; }
        public bool InGame { get; private set; }
        public string DevName { get; set; }
        public DeviceType DeviceType { get; private set; }
        private Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Leaves Ip and DevName null.
        /// </summary>
        public DeviceButton()
        {
        }

        public DeviceButton(IPEndPoint ip, bool inGame, string devName, DeviceType deviceType)
        {
            Ip = ip;
            InGame = inGame;
            DevName = devName;
            DeviceType = deviceType;
            stopwatch.Start();
        }

        /// <summary>
        /// Raises a notice only for a value that actually changed, but restarts the stopwatch on
        /// every reply.
        /// </summary>
        internal void Notify(bool ingame, string name)
        {
            if(this.InGame!=ingame)
            {
                this.InGame = ingame;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InGame"));
            }
            if(this.DevName!=name)
            {
                this.DevName = name;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevName"));
            }
            stopwatch.Restart();
        }

        /// <summary>
        /// CheckButtons removes the entry once this exceeds 2000 ms.
        /// </summary>
        internal long GetElapsed()
        {
            return stopwatch.ElapsedMilliseconds;
        }
    }
}
