/*
 * Shows the selected device's name, edition, IP, state, battery, hottest temperature and the
 * game's run time, with bindings reading these properties because the control is its own
 * DataContext. Setters and timer_Tick raise PropertyChanged so the bound fields refresh. At run
 * time a half-second DispatcherTimer polls the YawController singleton while it is connected, and
 * advances the in-game timer while MainWindow.Instance reports a game running. ResetTimer puts
 * that count back to zero.
 */
using System;
using System.ComponentModel;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ValraRa.Enums;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged, which is how WPF bindings on this control learn that a
        /// value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Taken from YawController.Instance in the constructor and read on every tick.
        /// </summary>
        YawController yawController;

        string _deviceName = string.Empty;
        public string DeviceName 
        {
            get => _deviceName;
            set 
            {
                // Stored upper-cased, so the "None" set in the constructor is shown as "NONE".
                _deviceName = value.ToUpper();
                OnPropertyChanged();
            }
        }

        string _edition = string.Empty;
        public string DeviceEdition
        {
            get => _edition;
            set 
            {
                _edition = value.ToUpper();
                OnPropertyChanged();
            }
        }

        string _ip = string.Empty;
        public string DeviceIP
        {
            get => _ip;
            set
            {
                // Unlike the other text properties, the IP is kept exactly as given.
                _ip = value;
                OnPropertyChanged();
            }
        }

        string _gameName = string.Empty;
        public string GameName
        {
            get => _gameName;
            set
            {
                _gameName = value.ToUpper();
                OnPropertyChanged();
            }
        }

        public StatusBar()
        {
            InitializeComponent();

            // Set default values //
            DeviceName = "None";

            // Binding paths in the XAML resolve against this control's own properties.
            this.DataContext = this;

            yawController = YawController.Instance;

            // The timer starts only at run time, so the designer never runs timer_Tick against the
            // controller.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DispatcherTimer timer = new DispatcherTimer();
                // Matches the 0.5 added to InGameTimer on each tick, so the count is in seconds.
                timer.Interval = TimeSpan.FromSeconds(0.5);
                timer.Tick += timer_Tick;
                timer.Start();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name; the properties with private
        /// setters pass their names explicitly instead.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        float _batteryPercent = 0f;
        public float BatteryPercent
        {
            get => _batteryPercent;
            set
            {
                _batteryPercent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DeviceState, InGameTimer and Temperature use plain private setters, so timer_Tick and
        /// ResetTimer raise their change events by name.
        /// </summary>
        public DeviceState DeviceState { get; private set; } = DeviceState.STOPPED;

        /// <summary>
        /// Seconds the game has been running, in half-second steps: ten ticks while in game give 5.
        /// </summary>
        public float InGameTimer { get; private set; }

        Visibility _batteryVisibility = Visibility.Hidden;
        public Visibility BatteryVisibility
        {
            get => _batteryVisibility;

            set
            {
                _batteryVisibility = value;
                OnPropertyChanged();
            }
        }

        public string Temperature { get; private set; } = "?";

        void timer_Tick(object sender, EventArgs e)
        {
            // Update status bar based on current game and device //
            if (yawController.Connected())
            {
                // The event is raised only when the state differs, so bindings are not refreshed
                // on every tick.
                if (DeviceState != yawController.SelectedDevice.State)
                {
                    DeviceState = yawController.SelectedDevice.State;
                    OnPropertyChanged("DeviceState");
                }

                // Battery is shown only for DALVOLIO_MOTION devices. Next, 3.55 V gives (0.55 /
                // 1.10) * 100 = 50%; readings outside 3.0 to 4.1 V clamp to 0 or 100, and
                // fractions are truncated.
                BatteryVisibility = yawController.SelectedDevice.Type == DeviceType.DALVOLIO_MOTION ? Visibility.Visible : Visibility.Hidden;

                // Assume 3.0 V is empty and 4.1 V is full or 100%
                BatteryPercent = (int)Helpers.ClampBetween((float)((UDPListener.TrackerData.battery - 3.00f) / 1.10) * 100f, 0f, 100f);

                // Shows the highest value in the device's temps, followed by a degree sign.
                Temperature = $"{yawController.SelectedDevice.temps.Max()}°";
                OnPropertyChanged("Temperature");
            }

            // Update Timer to show how long game has been running
            if (MainWindow.Instance.InGame)
            {
                // Not cleared when the game stops; it goes on from the same value until ResetTimer
                // runs.
                InGameTimer += 0.5f;
                OnPropertyChanged("InGameTimer");
            }
        }

        public void ResetTimer()
        {
            // Zeroes the count and notifies bindings at once, without waiting for the next tick.
            InGameTimer = 0;
            OnPropertyChanged("InGameTimer");
        }
    }
}
