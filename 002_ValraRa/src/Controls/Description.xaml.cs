/*
 * Shows the selected game's name, HTML description and image, and offers a patch button. The
 * properties have private setters that do not notify, so SetValues assigns all three and then
 * raises the change notices by name. The patch button runs the selected game's PatchGame on a
 * worker thread behind a progress bar.
 */
using SharpDX.DirectInput;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using YawGEAPI;
using ValraRa.Enums;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for Description.xaml
    /// </summary>
    public partial class Description : UserControl, INotifyPropertyChanged
    {
        public Description()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public System.Drawing.Image Image { get; private set; }
        public string GameName { get; private set; } = "Game Name";
        /// <summary>
        /// Default text shown until the first SetValues call.
        /// </summary>
        public string DescriptionHtml { get; private set; } = "This is a <b>description</b> for a <font color=red>plugin</font>";
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The name is uppercased and the description is wrapped in a white font tag. When
        /// patchAble is false the button is Collapsed, so it takes no layout space.
        /// </summary>
        public void SetValues(string name, string description, System.Drawing.Image img, bool patchAble)
        {
            patchBtn.Visibility = patchAble ? Visibility.Visible : Visibility.Collapsed;
            GameName = name.ToUpper();
            DescriptionHtml = String.Format("<font color=white>{0}</font>", description);
            Image = img;
            OnPropertyChanged("GameName");
            OnPropertyChanged("DescriptionHtml");
            OnPropertyChanged("Image");
        }

        /// <summary>
        /// An async void handler: exceptions from PatchGame are caught here, so none reach the
        /// dispatcher.
        /// </summary>
        private async void patchBtn_Click(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("Trying to patch " + MainWindow.Instance.SelectedName);
            CustomProgressBar.ShowBar("Patching..");
            // PatchGame runs on a thread-pool thread, so the progress bar stays responsive. The
            // notification and HideBar wait until it returns; a failed patch is reported.
            try
            {
                await Task.Run(() => MainWindow.Instance.SelectedGame.PatchGame());
                MainWindow.ShowNotification(NotificationType.Info, "OK");
            }
            catch (Exception ex)
            {
                MainWindow.ShowNotification(NotificationType.ERROR, ex.Message);
            }
            // Runs after both a success and a caught failure, so the bar is removed either way.
            CustomProgressBar.HideBar();
        }
    }
}
