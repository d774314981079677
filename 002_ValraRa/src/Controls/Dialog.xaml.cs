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

        private void closeBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        public static void Show(string _string, DIALOG_TYPE type, Action<bool>? _yes = null, Action<bool>? _no = null, bool showChkBox = false, bool chkBoxDefault = false, string chkText = "") {
            Debug.WriteLine("Showing dialog " + _string);
            Application.Current.Dispatcher.Invoke(() => {
                FlashWindow.Start(MainWindow.Instance);
                MainWindow.Instance.Fade(true);
                MainWindow.Instance.Activate();

                yes = _yes;
                no = _no;
                var dia = new ValraRa.Controls.Dialog();
                dia.text.Text = _string;
                dia.chkBox.Content = chkText;
                dia.chkBox.Visibility = showChkBox ? Visibility.Visible : Visibility.Collapsed;
                dia.chkBox.IsChecked = chkBoxDefault;
                if(type == DIALOG_TYPE.INFO) {
                    dia.yesBtn.Visibility = Visibility.Collapsed;
                    dia.noBtn.Visibility = Visibility.Collapsed;
                    dia.closeBtn.Visibility = Visibility.Visible;
                } else {
                    dia.yesBtn.Visibility = Visibility.Visible;
                    dia.noBtn.Visibility = Visibility.Visible;
                    dia.closeBtn.Visibility = Visibility.Collapsed;
                }
                dia.Topmost = true;
                dia.Owner = MainWindow.Instance;
                dia.ShowDialog();
                MainWindow.Instance.Fade(false);
                FlashWindow.Stop(MainWindow.Instance);
            });
        }
        
    }
}
