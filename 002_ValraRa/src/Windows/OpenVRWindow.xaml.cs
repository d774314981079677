using System.ComponentModel;
using System.Windows;
using ValraRa.Extra;

namespace ValraRa.Windows
{
    /// <summary>
    /// Shows the headset pose while open, and edits the OpenVR motion compensation settings.
    /// </summary>
    public partial class OpenVRWindow : Window
    {
        private readonly OpenVRAdapter adapter = new OpenVRAdapter();

        public OpenVRWindow()
        {
            InitializeComponent();
            // The pose bindings resolve against the adapter; its reading thread raises
            // PropertyChanged, which WPF marshals for these scalar bindings.
            DataContext = adapter;
            if (!adapter.Init())
            {
                notRunning.Visibility = Visibility.Visible;
                resetBtn.IsEnabled = false;
                storeBtn.IsEnabled = false;
            }
        }

        private void ResetView_Click(object sender, RoutedEventArgs e)
        {
            adapter.ResetView();
        }

        private void StoreCenter_Click(object sender, RoutedEventArgs e)
        {
            Vector3 pos = adapter.Position;
            Settings.Instance.MotionComp.AutoRotCenter = new Settings.AutoRotationCenter((float)pos.X, (float)pos.Y, (float)pos.Z);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (adapter.Reading)
                adapter.StopReading();
        }
    }
}
