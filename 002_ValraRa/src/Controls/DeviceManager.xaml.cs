/*
 * Shows the tracker attitude read from UDPListener.TrackerData and forwards start, stop, park,
 * calibrate and analyze actions to YawController. A 20 Hz DispatcherTimer copies yaw, pitch and
 * roll into notifying properties and the attitude indicator while the control is visible.
 * SetDataContext points bindings at the selected device.
 */
using SharpDX.DirectInput;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ValraRa.Enums;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for DeviceManager.xaml
    /// </summary>
    public partial class DeviceManager : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private float yaw, pitch, roll;
        /// <summary>
        /// Each set raises PropertyChanged, so bound text refreshes on every tick whether or not
        /// the value changed.
        /// </summary>
        public float Yaw { get => yaw; set { yaw = value; OnPropertyChanged(); } }
        public float Pitch { get => pitch; set { pitch = value; OnPropertyChanged(); } }
        public float Roll { get => roll; set { roll = value; OnPropertyChanged(); } }

        private void Analyze_Click(object sender, RoutedEventArgs e)
        {
            new Analyze();
            // Analyze closes itself, clearing Instance, when the seat can't be reached.
            Analyze.Instance?.ShowDialog();
        }

        public DeviceManager()
        {
            InitializeComponent();

            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.05);
            timer.Tick += (object? o, EventArgs e) => {
                // Hidden controls skip the read and all binding updates.
                if (!IsVisible) return;
                TrackerData td = UDPListener.TrackerData;
                // The indicator receives pitch and negated roll; yaw is shown only through the Yaw
                // property.
                SimAttitude.SetAttitude(td.pitch, -td.roll);
                Yaw = td.yaw;
                Pitch = td.pitch;
                Roll = td.roll;
            };

            timer.Start();
        }
        /// <summary>
        /// Replaces the DataContext with the currently selected device, so bindings resolve against
        /// it rather than against this control.
        /// </summary>
        public void SetDataContext()
        {
            this.DataContext = YawController.Instance.SelectedDevice;
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            YawController.Instance.StartDevice();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            YawController.Instance.StopDevice();
        }

        private void Park_Click(object sender, RoutedEventArgs e)
        {
            // Same call as Stop, but passes true.
            YawController.Instance.StopDevice(true);
        }

        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            YawController.Instance.CalibrateDevice(true);
        }
    }
}
