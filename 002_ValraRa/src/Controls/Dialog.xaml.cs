/*
 * Shows a modal message box over the main window from any thread. Show marshals onto the UI
 * dispatcher, flashes and dims the main window, and sets up a new Dialog either as an information
 * message with one close button or as a yes/no question. It then blocks in ShowDialog until the
 * dialog closes. The yes and no handlers reach the button clicks through static fields, and each
 * handler receives the checkbox state.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using YawGEAPI;

namespace ValraRa.Controls {
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : Window {
        /// <summary>
        /// Static, so each Show call replaces the callbacks stored by any earlier call; the click
        /// handlers of whichever dialog is open use whatever was stored last.
        /// </summary>
        private static Action<bool>? yes, no;

        public Dialog() {
            this.InitializeComponent();
        }
        private void yesBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
            yes?.Invoke(chkBox.IsChecked.Value);
        }

        private void noBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
            no?.Invoke(chkBox.IsChecked.Value);
        }

        /// <summary>
        /// Closes without calling either callback, so an information dialog reports nothing back.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        public static void Show(string message, DIALOG_TYPE type, Action<bool>? onYes = null, Action<bool>? onNo = null, bool showChkBox = false, bool chkBoxDefault = false, string chkText = "") {
            Debug.WriteLine("Showing dialog " + message);
            Application.Current.Dispatcher.Invoke(() => {
                FlashWindow.Start(MainWindow.Instance);
                MainWindow.Instance.Fade(true);
                MainWindow.Instance.Activate();

                yes = onYes;
                no = onNo;
                var dialog = new Dialog();
                dialog.text.Text = message;
                dialog.chkBox.Content = chkText;
                dialog.chkBox.Visibility = showChkBox ? Visibility.Visible : Visibility.Collapsed;
                dialog.chkBox.IsChecked = chkBoxDefault;
                // INFO gets only the close button; every other type gets the yes and no buttons
                // instead.
                if(type == DIALOG_TYPE.INFO) {
                    dialog.yesBtn.Visibility = Visibility.Collapsed;
                    dialog.noBtn.Visibility = Visibility.Collapsed;
                    dialog.closeBtn.Visibility = Visibility.Visible;
                } else {
                    dialog.yesBtn.Visibility = Visibility.Visible;
                    dialog.noBtn.Visibility = Visibility.Visible;
                    dialog.closeBtn.Visibility = Visibility.Collapsed;
                }
                dialog.Topmost = true;
                dialog.Owner = MainWindow.Instance;
                dialog.ShowDialog();
                MainWindow.Instance.Fade(false);
                FlashWindow.Stop(MainWindow.Instance);
            });
        }
        
    }
}
