/*
 * Shows a modal progress window over the main window and closes it later, with optional cancel and
 * secondary buttons that close the window and then run their callbacks. ShowBar and HideBar queue
 * their work on the UI dispatcher, so either can be called from any thread, and they share the
 * static currentBar, the one window HideBar closes. The main window fades in when a bar opens and
 * back out when it closes or is hidden.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for CustomProgressBar.xaml
    /// </summary>
    public partial class CustomProgressBar : Window
    {
        /// <summary>
        /// Set by each ShowBar, so a second ShowBar before HideBar replaces it and HideBar closes
        /// only the newer bar.
        /// </summary>
        static CustomProgressBar currentBar;
        Action cancelAction;
        Action secondaryAction;

        public CustomProgressBar()
        {
            InitializeComponent();
        }

        public CustomProgressBar(string text, Action cancel, Action secondary, string secondaryText)
        {
            InitializeComponent();
            cancelAction = cancel;
            secondaryAction = secondary;
            this.text.Text = text;
            // Each button is shown only when its callback is given.
            CancelBtn.Visibility = cancel != null ? Visibility.Visible : Visibility.Collapsed;
            SecondaryBtn.Visibility = secondary != null ? Visibility.Visible : Visibility.Collapsed;

            SecondaryBtn.Content = secondaryText;
        }

        public static void ShowBar(string text, Action cancel = null, Action secondary=null, string secondaryText = "")
        {
            Debug.WriteLine("Showing progressbar " + text);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.Instance.Fade(true);
                CustomProgressBar bar = new CustomProgressBar(text, cancel, secondary, secondaryText);
                bar.Owner = MainWindow.Instance;
                currentBar = bar;
                // ShowDialog blocks inside this dispatcher callback until the bar closes.
                bar.ShowDialog();
            }));
        }

        public static void HideBar()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.Instance.Fade(false);
                if (currentBar != null)
                {
                    Debug.WriteLine("Closing progressbar");
                    currentBar.Close();
                    currentBar = null;
                }
            }));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing first runs Window_Closing, which undoes the fade, before the callback runs.
            Close();
            cancelAction?.Invoke();
        }

        private void Secondary_Click(object sender, RoutedEventArgs e)
        {
            Close();
            secondaryAction?.Invoke();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Debug.WriteLine("Progressbar closing");
            // Runs on every close, from HideBar or either button, so the fade is undone whichever
            // path closes the bar.
            MainWindow.Instance.Fade(false);
        }
    }
}
