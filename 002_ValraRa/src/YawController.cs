/*
 * Drives a motion device over two links: a TCP command channel whose replies update
 * SelectedDevice, and UDP packets that carry orientation, vibration, plug and LED frames to the
 * device's address. Connect opens TCP, starts a chain of receives and a one-second status timer,
 * sizes the LED frame for the device type, and starts a thread. About every 20 ms that thread asks
 * ProfileManager for output and sends the values last stored by SetOrientation, SetBuzzer and
 * SetPlug, optionally logging CSV rows to a stream. A second thread, started by the constructor,
 * writes tracker and rotation-center data into a named memory-mapped file until Destroy stops it.
 * The setter commands mark Dirty_Save, so the next timer tick also sends a save byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using YawGEAPI;
using ValraRa.Base;
using ValraRa.Extra;
using ValraRa.Enums;
using ValraRa.Controls;
using ValraRa.Model;
using System.ComponentModel;
using System.IO.MemoryMappedFiles;

namespace ValraRa
{
    /// <summary>
    /// Keeps one connection and one set of pending output values, and raises PropertyChanged as
    /// "SelectedDevice" whenever the selected device reports a change.
    /// </summary>
    public class YawController : INotifyPropertyChanged
    {
        #region INotify Methods
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Variables
        /// <summary>
        /// One UDP client is shared by the send loop, the LED methods and SendVibrationData, so
        /// several threads can send through it.
        /// </summary>
        private UdpClient udpClient = new UdpClient();
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed controller.
        /// </summary>
        public static YawController Instance { get; private set; }

        /// <summary>
        /// Written by SetOrientation and read by SendData and WriteTelemetry on the sending thread,
        /// without a lock.
        /// </summary>
        private double gameYaw;
        private double gamePitch;
        private double gameRoll;
        /// <summary>
        /// Set by SetBuzzer, which copies one amplitude into all three fields, and sent only when
        /// Settings.Instance.Buzzer is on.
        /// </summary>
        private byte amp0;
        private byte amp1;
        private byte amp2;
        private byte hz;
        /// <summary>
        /// Sent twice inside the F[...] field when Settings.Instance.Smartplug is on.
        /// </summary>
        private byte smartplug;

        /// <summary>
        /// Replaced by each TCP Connect; null until the first TCP connect, which Connected()
        /// reports as not connected.
        /// </summary>
        private TcpClient tcpClient;

        //Initial port number
        private int listenPort = 28067;


        private bool shouldSendTelemetry = false;
        private IPEndPoint endPoint;

        /// <summary>
        /// Checked on every pass of the send loop; Disconnect and Destroy set it, and Connect
        /// clears it before starting a new thread.
        /// </summary>
        private bool stopSending = false;
        private Thread sendThread;
        private Thread mmfWriteThread;
        private MemoryMappedFile mmf;
        /// <summary>
        /// The single receive buffer. Each completed receive is parsed from index 0 as one message
        /// before the next receive is started.
        /// </summary>
        private byte[] tcpBuffer = new byte[1024];
        /// <summary>
        /// Allocated by Connect according to device type; the LED methods write into it in place,
        /// so they depend on Connect having run.
        /// </summary>
        private byte[] ledFrame;
        private bool mmfWriting = false;

        /// <summary>
        /// Gates the CSV logging in the send loop; SetTelemetryStream sets it only after the header
        /// is written.
        /// </summary>
        public bool shouldWriteTelemetry = false;

        /// <summary>
        /// Goes into bytes 1 and 2 of YAW1 frames; as a ushort it wraps from 65535 back to 0.
        /// </summary>
        private ushort ledCounter = 0;
        System.Timers.Timer requestTimer;
        /// <summary>
        /// Setting this also makes ProfileManager reset its outputs, even if the value is
        /// unchanged.
        /// </summary>
        public bool ShouldSendTelemetry
        {
            get
            {
                return shouldSendTelemetry;
            }
            set
            {
                shouldSendTelemetry = value;
                // Update Profile Manager
                ProfileManager.Instance.ResetOutputs();
            }
        }
        /// <summary>
        /// Set by every setter command except RegisterDebug; SendStateRequest clears it and sends
        /// the save byte.
        /// </summary>
        public bool Dirty_Save { get; private set; }
        /// <summary>
        /// Counts the rows written since the current stream was set; the first column of each row
        /// is this value divided by 50.
        /// </summary>
        private int telemetryCounter = 0;
        /// <summary>
        /// Starts as a YAW1 device at the loopback address until SelectDevice replaces it.
        /// </summary>
        public YawDevice SelectedDevice { get; private set; } = new YawDevice(Enums.DeviceType.YAW1, "asdasd", "127.0.0.1");

        private Stream telemetryStream;
        /// <summary>
        /// Guards writing to and closing telemetryStream, which happen on different threads.
        /// </summary>
        private readonly object telemetryLock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// The timer is only created here; Connect enables it. The memory-mapped file writer starts
        /// at once and runs for the life of the object, whether or not a device is connected.
        /// </summary>
        public YawController()
        {
            Instance = this;
            // Request a state every second
            requestTimer = new System.Timers.Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so state requests run in
            // parallel with the send loop and the receive callbacks.
            requestTimer.Elapsed += (a, b) => {
                SendStateRequest();
            };
            requestTimer.Interval = 1000;

            // MMF init
            mmfWriting = true;
            mmfWriteThread = new Thread(MMFWrite);
            mmfWriteThread.Name = "MMF writer";
            mmfWriteThread.Start();
        }

        #endregion


        /// <summary>
        /// Replaces the current device and re-raises each of its property changes as
        /// "SelectedDevice". The handler attached here stays on the device object after another
        /// device is selected.
        /// </summary>
        public void SelectDevice(YawDevice device)
        {
 
            SelectedDevice = device;
            MainWindow.Instance.devManager.SetDataContext();
            SelectedDevice.PropertyChanged += (o, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedDevice"));
            // The LED config array must exist before a full parameter reply arrives, because
            // TCPMessageReceived copies into it by index. A YAW2 reply fills 37 bytes of its 38,
            // and a YAW1 reply fills 34 of its 36.
            switch(SelectedDevice.Type)
            {
                case Enums.DeviceType.YAW1:
                    SelectedDevice.DeviceParams.LedConfig = new byte[36];
                    break;

                case Enums.DeviceType.YAW2:
                    SelectedDevice.DeviceParams.LedConfig = new byte[38];
                    break;
            }
        }

        /// <summary>
        /// Body of the send thread. It resets the yaw offset once, then runs until stopSending is
        /// set, sleeping 20 ms between passes, which gives at most about 50 packets per second.
        /// </summary>
        private void SendingData()
        {
            Debug.WriteLine("SENDING THREAD STARTED");
            ProfileManager.Instance.ResetYawOffset();
            while (!stopSending)
            {
                // Output is computed and sent only while a game is running or ShouldSendTelemetry
                // is on; otherwise the loop just sleeps.
                if (MainWindow.Instance.InGame || ShouldSendTelemetry)
                {
                    ProfileManager.Instance.CalculateOutput();
                    SendData();
                    if (shouldWriteTelemetry) WriteTelemetry();
                }
                Thread.Sleep(20);
            }
            Debug.WriteLine("SENDING THREAD TERMINATED");
        }
        /// <summary>
        /// Builds one ASCII text packet and sends it by UDP. Nothing is sent before Connect sets
        /// endPoint, and socket errors are dropped.
        /// </summary>
        public void SendData()
        {
            // Each angle uses the invariant culture with at least three integer digits and three
            // decimals. For example, yaw 12.5, pitch -3.2 and roll 0 give
            // Y[012.500]P[-003.200]R[000.000].
            string sendData = $"Y[{gameYaw.ToString("000.000", CultureInfo.InvariantCulture)}]P[{gamePitch.ToString("000.000", CultureInfo.InvariantCulture)}]R[{gameRoll.ToString("000.000", CultureInfo.InvariantCulture)}]";



            // With the buzzer on, the packet then ends, for example, as V[40,40,40,30], with three
            // amplitudes and then hz.
            if (Settings.Instance.Buzzer)
            {
                string vib = $"V[{amp0.ToString(CultureInfo.InvariantCulture)},{amp1.ToString(CultureInfo.InvariantCulture)},{amp2.ToString(CultureInfo.InvariantCulture)},{hz.ToString(CultureInfo.InvariantCulture)}]";
                sendData += vib;
            }
            if (Settings.Instance.Smartplug)
            {
                string plug = $"F[{smartplug.ToString(CultureInfo.InvariantCulture)},{smartplug.ToString(CultureInfo.InvariantCulture)}]";
                sendData += plug;
            }

            byte[] data = Encoding.ASCII.GetBytes(sendData);
            try
            {
                if (endPoint != null) udpClient.Send(data, data.Length, endPoint);
            }
            catch (SocketException)
            {
            }
        }
        /// <summary>
        /// Appends one semicolon-separated row: the time column, every ProfileManager input, the
        /// game yaw, pitch and roll, then the tracker yaw, pitch and roll, with two decimals each.
        /// </summary>
        private void WriteTelemetry()
        {
            // Get tracker
            TrackerData td = UDPListener.TrackerData;
            string inputs = "";
            for(int i = 0; i < ProfileManager.Instance.GetInputLength(); i++){
                inputs += ProfileManager.Instance.GetInput(i).ToString() + ";";
            }
            // The send loop calls this about 50 times per second, so counter 125 gives 2.5 in the
            // first column.
            byte[] data = Encoding.ASCII.GetBytes($"{telemetryCounter / 50f};" + inputs + $"{gameYaw:0.00};{gamePitch:0.00};{gameRoll:0.00};{td.yaw:0.00};{td.pitch:0.00};{td.roll:0.00}\n");
            // The flag is checked again under the lock, so a stream being closed is not written.
            lock (telemetryLock) if (shouldWriteTelemetry) telemetryStream.Write(data,0,data.Length);
            telemetryCounter++;
        }

        /// <summary>
        /// Passing null stops logging and closes the current stream. Passing a stream resets the
        /// counter, writes the header row and then enables logging.
        /// </summary>
        public void SetTelemetryStream(Stream stream)
        {

            // A null stream clears the flag before closing, so the send loop stops writing first;
            // a row already being written finishes before the close. A new stream is set up,
            // header first, before the flag lets rows in.
            if (stream == null)
            {
                shouldWriteTelemetry = false;
                lock (telemetryLock) if (telemetryStream != null) telemetryStream.Close();
            }
            else
            {
                telemetryCounter = 0;
                telemetryStream = stream;
                // Write top header
                string inputNames = "";
                foreach (var name in ProfileManager.Instance.GetPluginInputNames())
                {
                    inputNames += $"{name};";
                }
                // The header order matches the rows that WriteTelemetry writes: C, one column per
                // plugin input name, then the game and tracker angles.
                byte[] data = Encoding.ASCII.GetBytes("C;" + inputNames + "GY;GP;GR;SY;SP;SR\n");
                telemetryStream.Write(data,0,data.Length);
                shouldWriteTelemetry = true;
            }

        }

        #region TCP Commands
        /// <summary>
        /// Each setter sends one command built by Commands and marks Dirty_Save, so a save follows
        /// within about a second. If the link is down, the command is silently not sent, but the
        /// flag is still set.
        /// </summary>
        public void SetPower(int power)
        {
            SendTCPMessage(Commands.SET_MAX_POWER(power));
            Dirty_Save = true;
        }
        public void SetTiltLimits(int pitchF, int pitchB, int roll)
        {
            SendTCPMessage(Commands.SET_TILT_LIMITS(pitchF, pitchB, roll));
            Dirty_Save = true;
        }
        public void SetYawLimit(int limit)
        {
            SendTCPMessage(Commands.SET_YAW_LIMIT(limit));
            Dirty_Save = true;
        }
        public void SetYawReturn(float ret)
        {
            SendTCPMessage(Commands.SET_YAW_RETURN_LIMIT(ret));
            Dirty_Save = true;
        }
        public void SetHasYawLimit(bool hasYawLimit)
        {
            SendTCPMessage(Commands.SET_HAS_YAW_LIMIT(hasYawLimit));
            Dirty_Save = true;
        }

        public void SetHasVibration(bool hasVibration, byte limit = 0)
        { SendTCPMessage(Commands.SET_HAS_VIBRATION(hasVibration,limit)); Dirty_Save = true; }

        /// <summary>
        /// Only sends the command and does not mark Dirty_Save.
        /// </summary>
        public void RegisterDebug(bool register)
        { SendTCPMessage(Commands.DEBUG_REGISTER(register,false)); }

        #endregion

        #region Commands

        // Connecting, Setup
        internal async void Connect(string ip, string gameName, int port, bool sendGameData = true, bool noTCP = false)
        {
            // With TCP, this connects to port 50020, starts receiving, checks in and requests
            // system info and parameters. In every case it then sizes the LED frame, points UDP at
            // port 50010 and creates the send thread. The thread is started only when sendGameData
            // is true.
            try
            {
                // dont send tcp for serial version
                if (!noTCP)
                {
                    CustomProgressBar.ShowBar("Connecting..");
                    tcpClient = new TcpClient();
                    listenPort = port;
                    await tcpClient.ConnectAsync(ip, 50020);
                    Debug.WriteLine("Connected!");
                    // The receive chain is started before CHECK_IN, so the replies to the requests
                    // that follow are not missed.
                    WaitForTCPMessages();
                    SendTCPMessage(Commands.CHECK_IN(port, gameName));
                    GetSystemInfo();
                    // From here the timer requests state and temperatures every second.
                    requestTimer.Enabled = true;
                    // The parameter request is sent half a second after the other requests.
                    await Task.Delay(500);
                    GetSimulatorParams();
                    CustomProgressBar.HideBar();
                }

                switch (SelectedDevice.Type)
                {
                    case Enums.DeviceType.YAW1:
                        // The LED methods fill triples from index 3, so 390 bytes hold 129 LEDs
                        // and 603 bytes hold 200.
                        ledFrame = new byte[390];
                        break;
                    case Enums.DeviceType.YAW2:
                        ledFrame = new byte[603];
                        break;
                }
                Debug.WriteLine("Starting sending thread");

                stopSending = false;

                endPoint = new IPEndPoint(IPAddress.Parse(ip), 50010);

                sendThread = new Thread(SendingData);

                sendThread.Name = "Sending thread";

                // With sendGameData false, the thread object exists but is never started, so
                // nothing is sent by the loop.
                if (sendGameData) sendThread.Start();

            }
            catch (SocketException)
            {
                Debug.WriteLine("Socket exception when connecting");
                // Only socket errors are handled here; the progress bar is hidden so it does not
                // stay on screen.
                tcpClient?.Close();
                CustomProgressBar.HideBar();
            }
        }

        /// <summary>
        /// Stops LED effects and the send loop. If connected, it then sends EXIT and closes the
        /// socket. Every exception is swallowed, so calling this twice or while disconnected does
        /// nothing visible.
        /// </summary>
        internal void Disconnect()
        {
            // Stop LEDs
            LEDEffects.Instance.Stop();
            stopSending = true;
            try
            {
                if (Connected())
                {
                    CustomProgressBar.ShowBar("Disconnecting..");
                    // The send loop sleeps 20 ms between passes, so this pause gives it time to
                    // see stopSending before the exit command goes out.
                    Thread.Sleep(100);
                    requestTimer.Enabled = false;
                    
                    SendTCPMessage(Commands.EXIT);
                    tcpClient.Close();
                    CustomProgressBar.HideBar();
                    // Set cetain settings to false
                    VirtualHereManager.ResetSettings();
                }
                // A link that has dropped still has its polling stopped and its client closed.
                else { requestTimer.Enabled = false; tcpClient?.Close(); }
            }
            catch
            {
                // Ignore
            }
        }

        internal void StopDevice(bool park = false)
        {
            SendTCPMessage(Commands.STOP(park));
        }

        /// <summary>
        /// Sends the data with a leading 0xD2 straight through the socket. It does not check
        /// Connected() and does not catch errors, as SendTCPMessage does, so a missing or closed
        /// client throws to the caller.
        /// </summary>
        public void SendLED(byte[] data)
        {
            var message = new List<byte>();
            message.Add(0xD2);
            message.AddRange(data);
            tcpClient.Client.Send(message.ToArray());

        }
        // Returns true if sent
        private bool SendTCPMessage(byte[] bytes)
        {
            // Returns false when the link is down or the send fails with a socket error. Other
            // exceptions reach the caller.
            try
            {
                if (Connected())
                {
                    tcpClient.Client.Send(bytes);

                    return true;
                }
                else return false;
            }
            catch (SocketException)
            {
                return false;
            }
        }
        internal void StartDevice()
        {
            System.Diagnostics.Debug.WriteLine("START DEVICE");
            SendTCPMessage(Commands.START);
        }

        /// <summary>
        /// Sends two bytes: a fixed leading byte, then the allAxis flag as 1 or 0.
        /// </summary>
        public void CalibrateDevice(bool allAxis)
        {
            SendTCPMessage(new byte[] { 0x55, (byte)(allAxis ? 1 : 0)});
        }

        public void GetOrSetSimOffset(bool set, float yaw, float pitch, float roll)
        {
            SendTCPMessage(Commands.GET_SIM_OFFSET(set, yaw, pitch, roll));
        }


        public void GetSystemInfo()
        {
            SendTCPMessage(new byte[] { 0xD4 });
        }

        /// <summary>
        /// Unlike GetSystemInfo, this checks Connected() first; SendTCPMessage checks it again.
        /// </summary>
        public void GetSimulatorParams()
        {
            if (Connected()) SendTCPMessage(new byte[] { 0xF6 });
        }

        /// <summary>
        /// TcpClient.Connected reflects the last socket operation, so a link that dropped silently
        /// can still report true until a send or receive fails.
        /// </summary>
        public bool Connected()
        {
            try
            {
                if (tcpClient == null || tcpClient.Client == null) return false;
                return tcpClient.Connected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The one amplitude is copied to all three vibration channels; the next SendData pass
        /// sends it.
        /// </summary>
        public void SetBuzzer(byte amp0, byte hz)
        {
            this.amp0 = amp0;
            this.amp1 = amp0;
            this.amp2 = amp0;
            this.hz = hz;
        }

        public void SetPlug(byte b)
        {
            smartplug = b;
        }

        /// <summary>
        /// Values stored here go out on the next send-loop pass; nothing is sent at once.
        /// </summary>
        public void SetOrientation(double yaw, double pitch, double roll)
        {
            gameYaw = yaw;
            gamePitch = pitch;
            gameRoll = roll;
        }

        /// <summary>
        /// Setting stopSending again covers the case where Disconnect threw before reaching it.
        /// Clearing mmfWriting ends the MMF loop after its current sleep.
        /// </summary>
        public void Destroy()
        {
            Disconnect();

            stopSending = true;

            mmfWriting = false;
        }
        #endregion

        #region LED
        /// <summary>
        /// Fills every triple of the frame with one color in G, R, B order and sends it by UDP.
        /// Unlike SendColors, it does not advance ledCounter.
        /// </summary>
        public void SendAllColor(YawColor color)
        {
            ledFrame[0] = 0xB2;
            Helpers.FromShort(ledCounter, out ledFrame[1], out ledFrame[2]);
            for (int i = 3; i < ledFrame.Length; i += 3)
            {
                ledFrame[i] = color.G;
                ledFrame[i + 1] = color.R;
                ledFrame[i + 2] = color.B;
            }
            udpClient.Send(ledFrame, ledFrame.Length, endPoint);
        }

        /// <summary>
        /// Wraps the array as a one-strip jagged array. The YAW2 path reads strip 1, which this
        /// wrapper never supplies.
        /// </summary>
        public void SendColors(YawColor[] color)
        {
            SendColors(new YawColor[][] { color });
        }

        /// <summary>
        /// Serializes colors into ledFrame by device type and sends it by UDP. A
        /// NullReferenceException inside the try, such as from a null strip, abandons the frame
        /// without sending it.
        /// </summary>
        public void SendColors(YawColor[][] color)
        {
            ledFrame[0] = 0xB2;
            try
            {
                switch (SelectedDevice.Type)
                {
                    case Enums.DeviceType.YAW1:
                        Helpers.FromShort(ledCounter, out ledFrame[1], out ledFrame[2]);
                        int index = 3;
                        // Strips are laid out one after another. For example, two strips of 10
                        // LEDs fill bytes 3 to 62; the rest of the frame keeps its earlier
                        // contents.
                        for (int strip = 0; strip < color.Length; strip++)
                        {
                            for (int led = 0; led < color[strip].Length; led++)
                            {
                                // A null color still advances the index, so that LED keeps the
                                // value from the previous frame.
                                if (color[strip][led] != null)
                                {
                                    ledFrame[index] = color[strip][led].G;
                                    ledFrame[index + 1] = color[strip][led].R;
                                    ledFrame[index + 2] = color[strip][led].B;
                                }
                                index += 3;
                            }
                        }
                        udpClient.Send(ledFrame, ledFrame.Length, endPoint);
                        // Incremented only after a YAW1 frame is sent.
                        ledCounter++;
                        break;

                    case Enums.DeviceType.YAW2:
                        // YAW2 frames put fixed values in bytes 1 and 2 instead of the counter,
                        // and take their LEDs only from strip 1.
                        ledFrame[1] = 1;
                        ledFrame[2] = 1;
                        int offset = 3;
                        for (int led = 0; led < color[1].Length; led++)
                        {
                            if (color[1][led] != null)
                            {
                                ledFrame[offset] = color[1][led].G;
                                ledFrame[offset + 1] = color[1][led].R;
                                ledFrame[offset + 2] = color[1][led].B;
                            }
                            offset += 3;
                        }
                        udpClient.Send(ledFrame, ledFrame.Length, endPoint);
                        break;
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// The caller chooses bytes 1 and 2 directly. Colors may not be null, and only as many
        /// triples as given are overwritten.
        /// </summary>
        public void SendColors(byte uid, byte sid, YawColor[] colors)
        {
            ledFrame[0] = 0xB2;
            ledFrame[1] = uid;
            ledFrame[2] = sid;
            int index = 3;
            for (int i = 0; i < colors.Length; i++)
            {
                ledFrame[index] = colors[i].G;
                ledFrame[index + 1] = colors[i].R;
                ledFrame[index + 2] = colors[i].B;
                index += 3;
            }
            udpClient.Send(ledFrame, ledFrame.Length, endPoint);
        }

        /// <summary>
        /// Sends a vibration-only packet using the same V[...] layout as SendData.
        /// </summary>
        public void SendVibrationData(byte amp, byte hz)
        {
            string vib = $"V[{amp},{amp},{amp},{hz}]";
            byte[] data = Encoding.ASCII.GetBytes(vib);
            if (endPoint != null) udpClient.Send(data, data.Length, endPoint);
        }
        #endregion

        #region TCP
        /// <summary>
        /// Timer callback: it requests status and temperatures, then saves if a setting changed.
        /// Every exception is ignored, so a failed tick just waits for the next one.
        /// </summary>
        private void SendStateRequest()
        {
            try
            {
                // Request state
                SendTCPMessage(new byte[] { 0xE5 });
                // Request temps
                SendTCPMessage(new byte[] { 0xE4 });
                
                if (Dirty_Save)
                {
                    // Cleared before the save goes out, so a change made meanwhile asks again.
                    Dirty_Save = false;
                    // Short pause between the two status requests and the save command.
                    Thread.Sleep(10);
                    SendTCPMessage(new byte[] { 0xB0 });
                    Debug.WriteLine("Sending save");
                }
                
            
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// Starts one asynchronous receive into tcpBuffer. Each completion calls this again, which
        /// keeps the chain going; if the start fails, the main window is told the link is gone.
        /// </summary>
        private void WaitForTCPMessages()
        {
            try
            {
                if(tcpClient.Client != null)
                    tcpClient.Client.BeginReceive(tcpBuffer, 0, tcpBuffer.Length, SocketFlags.None, TCPMessageReceived,null);
            }
            catch
            {
                MainWindow.Instance.Disconnected();
               
            }
        }
        /// <summary>
        /// The first byte of each completed receive selects how the rest is parsed. The fields are
        /// written straight into SelectedDevice and its DeviceParams, which are wrapped in SetByVM
        /// = true and then false.
        /// </summary>
        private void TCPMessageReceived(IAsyncResult ar)
        {
            try
            {
                if (tcpClient.Client != null)
                {
                    int length = tcpClient.Client.EndReceive(ar);
                    // A receive of zero bytes means the remote side closed the connection, so the
                    // chain stops and the window is told.
                    if (length > 0)
                    {
                        switch (tcpBuffer[0])
                        {
                            // Device param request
                            case 0x32:
                                
                                // Device params are coming from the device
                                SelectedDevice.DeviceParams.SetByVM = true;
                                // A length from 66 to 74 counts as the full parameter block; any
                                // other length updates only Power from byte 4.
                                if (length > 65 && length < 75)
                                {
                                    Debug.WriteLine("GETALL_PARAMS response " + length);
                                    // All the params are coming
                                    SelectedDevice.DeviceParams.Power = tcpBuffer[4];
                                    SelectedDevice.DeviceParams.PitchLimitF = tcpBuffer[13];
                                    SelectedDevice.DeviceParams.PitchLimitB = tcpBuffer[9];
                                    SelectedDevice.DeviceParams.RollLimit = tcpBuffer[17];
                                    // The yaw limit is a multi-byte value read from offset 19,
                                    // while the other limits are single bytes.
                                    SelectedDevice.DeviceParams.YawLimit = Helpers.ReadInt(tcpBuffer,19);
                                    SelectedDevice.DeviceParams.HasYawLimit = tcpBuffer[24] == 1;

                                    SelectedDevice.DeviceParams.HasVibration = tcpBuffer[31] == 1;
                                    
                                    // Check if it's a Yaw 2
                                    if(SelectedDevice.Type == DeviceType.YAW2)
                                    {
                                        SelectedDevice.DeviceParams.YawReturn = Helpers.ReadSingle(tcpBuffer, 26);
                                        // Bytes 34 to 70 go to LedConfig indexes 0 to 36; byte 69
                                        // is also read as the LED count.
                                        for (int i = 34; i < 71; i++)
                                        {
                                            SelectedDevice.DeviceParams.LedConfig[i - 34] = tcpBuffer[i];
                                        }
                                        SelectedDevice.DeviceParams.LedNum = tcpBuffer[69];
                                        SelectedDevice.DeviceParams.VibrationLimit = tcpBuffer[32];
                                    }
                                    else
                                    {
                                        for (int i = 34; i < 68; i++)
                                        {
                                            SelectedDevice.DeviceParams.LedConfig[i - 34] = tcpBuffer[i];

                                        }
                                    }

                                    // An empty property name signals that every property of the
                                    // params object may have changed.
                                    SelectedDevice.DeviceParams.OnPropertyChanged(string.Empty);

                                }
                                else
                                {
                                    SelectedDevice.DeviceParams.Power = tcpBuffer[4];
                                }
                                SelectedDevice.DeviceParams.SetByVM = false;
                                break;
                            // System state
                            case 0xE5:
                                // System state
                                string status = Encoding.ASCII.GetString(tcpBuffer, 2, Math.Max(length - 2, 0)).Trim();
                                // The text after the first two bytes is split on ';'. For example,
                                // "simulation mode;a;b;1;0" gives STARTED, occupied true and
                                // calibration flag false.
                                var split = status.Split(';');

                                // Occupation
                                if(split.Length >= 4)
                                {
                                    SelectedDevice.Occupied = split[3] != "0";
                                }

                                // Calibration
                                if(split.Length >= 5)
                                {
                                    SelectedDevice.CalibrationFlag = split[4] != "0";
                                }

                                // State text that is not matched leaves the previous State
                                // unchanged.
                                switch (split[0])
                                {
                                    case "disabled":
                                        SelectedDevice.State = Enums.DeviceState.STOPPED;
                                        break;
                                    case "simulation mode":
                                        SelectedDevice.State = Enums.DeviceState.STARTED;
                                        break;
                                    case "emergency mode":
                                        SelectedDevice.State = Enums.DeviceState.NOTRACKER;
                                        break;
                                    case "parking":
                                        SelectedDevice.State = Enums.DeviceState.PARKING;
                                        break;
                                    case "emergency switch":
                                        SelectedDevice.State = Enums.DeviceState.EMERGENCYSWITCH;
                                        break;

                                }
                                break;
                            // Temp
                            case 0xE4:
                                // Three temperature values, one byte each, from bytes 1 to 3.
                                SelectedDevice.temps[0] = tcpBuffer[1];
                                SelectedDevice.temps[1] = tcpBuffer[2];
                                SelectedDevice.temps[2] = tcpBuffer[3];
                                break;
                            // SIM offset
                            case 0xE7:
                                // Three floats at offsets 1, 5 and 9, four bytes each.
                                SelectedDevice.sim_offsets[0] = Helpers.ByteArrayToFloat(tcpBuffer, 1);
                                SelectedDevice.sim_offsets[1] = Helpers.ByteArrayToFloat(tcpBuffer, 5);
                                SelectedDevice.sim_offsets[2] = Helpers.ByteArrayToFloat(tcpBuffer, 9);
                                break;
                            // Set yaw limit
                            case 0x70:
                                // Exactly 5 bytes: the leading byte plus one 4-byte value. Replies
                                // of any other length are ignored.
                                if (length == 5)
                                {
                                    int value = Helpers.ByteArrayToInt(tcpBuffer, 1);
                                    SelectedDevice.DeviceParams.SetByVM = true;
                                    SelectedDevice.DeviceParams.YawLimit = (uint)value;
                                    SelectedDevice.DeviceParams.SetByVM = false;
                                }
                                break;
                            // Set yaw return limit
                            case 0x64:
                                if( length == 5)
                                {
                                    float value = Helpers.ByteArrayToFloat(tcpBuffer, 1);
                                    SelectedDevice.DeviceParams.SetByVM = true;
                                    SelectedDevice.DeviceParams.YawReturn = value;
                                    SelectedDevice.DeviceParams.SetByVM = false;
                                }
                                break;
                            // Set tilt limits
                            case 0x40:
                                // Exactly 13 bytes: the leading byte plus three 4-byte ints. The
                                // back limit comes first, at offset 1, then front at 5 and roll at
                                // 9, each cut to a byte.
                                if (length == 13)
                                {
                                    SelectedDevice.DeviceParams.SetByVM = true;
                                    int frontLimit = Helpers.ByteArrayToInt(tcpBuffer, 5);
                                    int backLimit = Helpers.ByteArrayToInt(tcpBuffer, 1);
                                    int rollLimit = Helpers.ByteArrayToInt(tcpBuffer, 9);
                                    SelectedDevice.DeviceParams.PitchLimitF = (byte)frontLimit;
                                    SelectedDevice.DeviceParams.PitchLimitB = (byte)backLimit;
                                    SelectedDevice.DeviceParams.RollLimit = (byte)rollLimit;
                                    SelectedDevice.DeviceParams.SetByVM = false;
                                }
                                break;
                            // Set hasYawLimit
                            case 0x62:
                                // Exactly 2 bytes: the leading byte plus one flag byte.
                                if(length == 2)
                                {
                                    bool value = Helpers.ByteArrayToBool(tcpBuffer, 1);
                                    SelectedDevice.DeviceParams.SetByVM = true;
                                    SelectedDevice.DeviceParams.HasYawLimit = value;
                                    SelectedDevice.DeviceParams.SetByVM = false;
                                }
                                break;
                            // Set hasVibration
                            case 0x61:
                                // At least 2 bytes. For YAW2, byte 2 is read as the vibration
                                // limit even when the reply is only 2 bytes long.
                                if(!(length < 2))
                                {
                                    SelectedDevice.DeviceParams.SetByVM = true;
                                    bool value = Helpers.ByteArrayToBool(tcpBuffer, 1);
                                    SelectedDevice.DeviceParams.HasVibration = value;
                                    if (SelectedDevice.Type == Enums.DeviceType.YAW2)
                                    {
                                        SelectedDevice.DeviceParams.VibrationLimit = tcpBuffer[2];
                                    }
                                    SelectedDevice.DeviceParams.SetByVM = false;
                                }
                                break;
                            // Arcade event
                            case 0xF9:
                                // Byte 1 is cast straight to the event type and passed to the
                                // arcade button manager.
                                ArcadeButtonManager.Instance.EventFired((ARCADE_EVENT_TYPE)tcpBuffer[1]);
                                break;

                            case 0x31:
                                // System info
                                var systemInfo = Encoding.ASCII.GetString(tcpBuffer, 1, length - 1);
                                // The third ';' field names the edition. Trailing NUL characters
                                // are removed before parsing, and a name that Enum.TryParse does
                                // not match falls back to STANDARD.
                                var fields = systemInfo.Split(';');

                                if (fields.Length >= 3)
                                {
                                    ValraRa.Enums.DeviceEdition edition;
                                    if (!Enum.TryParse(fields[2].TrimEnd('\0'), out edition))
                                    {
                                        edition = ValraRa.Enums.DeviceEdition.STANDARD;
                                    }
                                    SelectedDevice.Edition = edition;
                                }

                                break;
                            // Get system info
                            case 0xD4:
                                {
                                    var str = Encoding.ASCII.GetString(tcpBuffer, 1, length - 1);
                                    Debug.WriteLine("Got system info " + str);
                                    // The captured text after the prefix must equal "active"
                                    // exactly. When it does, the USB manager is told it is needed
                                    // and the device's address and name are passed on.
                                    Match m = Regex.Match(str, "VirtualHere:(.*)");
                                    if (m.Success) {
                                        if (m.Groups.Count > 1)
                                        {
                                            var active = m.Groups[1].Value == "active";
                                            SelectedDevice.VirtualUsb = active;
                                            USBManager.Instance.VirtualHereNeeded = active;
                                            if(active)
                                                VirtualHereManager.UseYawDevice(SelectedDevice.Ip, SelectedDevice.Name);
                                        }
                                        
                                    }
                                }
                                break;
                        }
                        // The next receive is started only after this message has been fully
                        // handled, so messages are processed one at a time.
                        WaitForTCPMessages();
                    }
                    else
                    {
                        Debug.WriteLine("TCP Socket closing");
                        MainWindow.ShowNotification(NotificationType.Error, "TCP socket disconnected");
                        MainWindow.Instance.Disconnected();
                    }
                }
            }
            catch (SocketException)
            {
                // A failed receive and a disposed socket end the chain the same way, with a
                // notification and the disconnected handler.
                MainWindow.ShowNotification(NotificationType.Error, "TCP socket disconnected");
               
                MainWindow.Instance.Disconnected();
            }
            catch (ObjectDisposedException)
            {
                MainWindow.ShowNotification(NotificationType.Error, "TCP socket disconnected");
                MainWindow.Instance.Disconnected();
            }
        }
        #endregion

        #region MMF

        /// <summary>
        /// Thread body. It opens a 1024-byte named shared mapping and repeatedly writes one
        /// MMFFormat struct at offset 0 until mmfWriting is cleared.
        /// </summary>
        private void MMFWrite()
        {
            Debug.WriteLine("Started writing MMF");
            if (mmf == null) mmf = MemoryMappedFile.CreateOrOpen("YawVRGEFile", 1024, MemoryMappedFileAccess.ReadWrite);
            using (var accessor = mmf.CreateViewAccessor())
            {
                MMFFormat data = new MMFFormat();
                data.controlFlag = true;
                Settings settings = Settings.Instance;
                bool mutexCreated = false;
                // The named mutex is created already owned; mutexCreated tells whether this
                // process made it.
                Mutex mutex = new Mutex(true, "YawVRGEMutex", out mutexCreated);
                while (mmfWriting)
                {
                    if (settings == null) settings = Settings.Instance;
                    // ProfileManager is made after this thread starts.
                    if (settings != null && ProfileManager.Instance != null)
                    {
                        // GAMEDATA takes yaw, pitch and roll from ProfileManager outputs 0 to 2,
                        // with pitch and roll zeroed unless all axes are chosen. SIMDATA copies
                        // the tracker data as received.
                        if (Settings.Instance.MotionComp.MMFType == Enums.MMFType.GAMEDATA)
                        {

                            data.tracker.yaw = ProfileManager.Instance.GetOutput(0);
                            if (Settings.Instance.MotionComp.MMFAxes == Enums.MMFAXES.ALL)
                            {
                                data.tracker.pitch = ProfileManager.Instance.GetOutput(1);
                                data.tracker.roll = ProfileManager.Instance.GetOutput(2);
                            }
                            else
                            {
                                data.tracker.pitch = 0;
                                data.tracker.roll = 0;
                            }
                        }
                        else if (settings.MotionComp.MMFType == Enums.MMFType.SIMDATA)
                        {
                            data.tracker = UDPListener.TrackerData;
                        }

                        // With the tracker file option off, all three angles are written as zero,
                        // whatever the source.
                        if (!Settings.Instance.MotionComp.TrackerMemoryFile)
                        {
                            data.tracker.pitch = 0;
                            data.tracker.roll = 0;
                            data.tracker.yaw = 0;
                        }
                        // Set new menu coordinates
                        data.sixDof = Settings.Instance.MotionComp.MMFDof == Enums.MMFDOF.DOF6;
                        // The rotation-center and DOF fields are refreshed on every pass, so
                        // changes in settings reach the shared memory on the next write.
                        data.rotationHeight = Settings.Instance.MotionComp.RotCenter.Height;
                        data.rotationForwardHead = Settings.Instance.MotionComp.RotCenter.HeadDistance;
                        data.autoX = Settings.Instance.MotionComp.AutoRotCenter.X;
                        data.autoY = Settings.Instance.MotionComp.AutoRotCenter.Y;
                        data.controlFlag = true;
                        // The whole struct is rewritten each pass, with controlFlag always true.
                        accessor.Write(0, ref data);
                    }
                    // The pass rate comes from the settings; for example, 50 Hz gives 1000 / 50 =
                    // 20 ms. Before Settings exists, the loop polls every 10 ms.
                    int sleepTime = Settings.Instance == null ? 10 : (1000 / Settings.Instance.MotionComp.MMFFrequency);
                    Thread.Sleep(sleepTime);
                }

                // Only a mutex this thread created is owned by it.
                if (mutexCreated) mutex.ReleaseMutex();
            }
        }
        #endregion
    }
    #region extension-methods
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns true if a value of from can be assigned to to. Otherwise it returns true if from
        /// declares a public static op_Implicit or op_Explicit that returns to.
        /// </summary>
        public static bool IsCastableTo(this Type from, Type to)
        {
            if (to.IsAssignableFrom(from))
            {
                return true;
            }
            // Only operators declared on from are checked, and their parameter type is not. For
            // example, decimal to int is true through decimal's explicit operator, while int to
            // long is false, because int declares no operator methods.
            return from.GetMethods(BindingFlags.Static | BindingFlags.Public)
                        .Any(
                            m => m.ReturnType == to &&
                            (m.Name == "op_Implicit" ||
                            m.Name == "op_Explicit")
                        );
        }
    }
    #endregion
}
