using System.Windows;

namespace ValraRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The seat is left once the windows are closed, so its progress bar is never queued for
        /// a closed owner.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            YawController.Instance?.Destroy();
        }
    }
}
