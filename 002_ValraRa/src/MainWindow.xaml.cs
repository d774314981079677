using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraRa.Base;
using ValraRa.Controls;
using ValraRa.Model;
using YawGEAPI;

namespace ValraRa
{
    /// <summary>
    /// The start of the app. It creates the app's parts in the order their constructors need,
    /// hosts every control, and runs the selected game.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The UDP port the seat sends its orientation to, told to it on check-in.
        /// </summary>
        private const int TrackerPort = 28067;

        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// A plain property, because the send thread reads it.
        /// </summary>
        public bool InGame { get; private set; }

        public string SelectedName { get; private set; }

        public Game SelectedGame { get; private set; }

        /// <summary>
        /// True while the device list is searching, so a second disconnect does not bind the
        /// discovery port twice.
        /// </summary>
        private bool discovering;

        public MainWindow()
        {
            Instance = this;
            // The hosted controls read these in their constructors.
            Settings.Load();
            Settings.Instance.SetLanguageDictionary(string.IsNullOrEmpty(Settings.Instance.Language) ? "en" : Settings.Instance.Language);
            new ProfileManager(new YawController());
            new ArcadeButtonManager();
            new USBManager();
            UDPListener.Start(TrackerPort);
            new PluginLoader();
            new LEDEffects();

            InitializeComponent();

            YawController.Instance.PropertyChanged += (o, e) => Dispatcher.BeginInvoke(() =>
                statusBar.DeviceEdition = YawController.Instance.SelectedDevice.Edition.ToString());

            library.RecalculateRecent();

            // A profile file opened with the app is imported for its game.
            string profileFile = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => a.EndsWith(".yawgeprofile", StringComparison.OrdinalIgnoreCase));
            if (profileFile != null) ProfileManager.Instance.ImportProfile(File.ReadAllText(profileFile));
        }

        /// <summary>
        /// Shows the message on the notification line. Safe to call from any thread.
        /// </summary>
        public static void ShowNotification(NotificationType type, string text)
        {
            Instance.Dispatcher.BeginInvoke(() =>
            {
                Instance.notification.Foreground = type == NotificationType.ERROR ? Brushes.OrangeRed
                    : type == NotificationType.Warning ? Brushes.Orange
                    : type == NotificationType.SUCCESS ? Brushes.LightGreen : Brushes.White;
                Instance.notification.Text = text;
            });
        }

        /// <summary>
        /// The first search runs once the window is shown, since its port dialog is owned by it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SearchDevices();
        }

        /// <summary>
        /// Selecting the Devices tab leaves the seat and searches again.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == tabs && devicesTab.IsSelected && IsLoaded) SearchDevices();
        }

        /// <summary>
        /// Stops the game, disconnects and searches for seats, unless a search already runs.
        /// </summary>
        private void SearchDevices()
        {
            if (discovering) return;
            discovering = true;
            if (InGame) StopGame();
            deviceSelect.TabSelected();
            statusBar.DeviceName = "None";
            statusBar.DeviceIP = string.Empty;
            statusBar.DeviceEdition = string.Empty;
        }

        public void Fade(bool on)
        {
            fade.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SelectDevice(YawDevice device)
        {
            YawController.Instance.SelectDevice(device);
            DeviceSelect.Disable();
            discovering = false;
            YawController.Instance.Connect(device.Ip, device.Name, TrackerPort);
            statusBar.DeviceName = device.Name;
            statusBar.DeviceIP = device.Ip;
            statusBar.DeviceEdition = device.Edition.ToString();
            tabs.SelectedItem = libraryTab;
        }

        /// <summary>
        /// The seat is gone: the game stops and the device list searches again. Called from
        /// socket threads too.
        /// </summary>
        public void Disconnected()
        {
            Dispatcher.Invoke(() =>
            {
                if (discovering) return;
                SearchDevices();
                tabs.SelectedItem = devicesTab;
            });
        }

        /// <summary>
        /// Selects a game by its plug-in name, finding the plug-in when none is given.
        /// </summary>
        public void SelectGame(string name, Game game = null)
        {
            game ??= PluginLoader.Instance.Plugins.FirstOrDefault(p => p.Metadata.Name.ToLower() == name.ToLower())?.Value;
            if (game == null) return;
            if (InGame) StopGame();

            SelectedName = name;
            SelectedGame = game;
            ProfileManager.Instance.PluginSelected(game, name);
            description.SetValues(name, game.Description, null, game.PatchAble);
            description.Visibility = Visibility.Visible;
            axis.Refresh();
            RefreshProfiles();
            dashboard.ChangeInputs();
            library.RecalculateRecent();
            statusBar.GameName = name;
            profileTab.IsEnabled = ledTab.IsEnabled = dashboardTab.IsEnabled = startBtn.IsEnabled = true;
        }

        /// <summary>
        /// Selects and starts the favourite game, which Settings keeps lower-cased.
        /// </summary>
        public void StartFavorite()
        {
            var favorite = PluginLoader.Instance.Plugins.FirstOrDefault(p => p.Metadata.Name.ToLower() == Settings.Instance.FavoriteGame);
            if (favorite == null) return;
            SelectGame(favorite.Metadata.Name, favorite.Value);
            StartGame();
        }

        /// <summary>
        /// Led shows, and in game the seat plays, the effect of the newly selected profile.
        /// </summary>
        public void RefreshProfiles()
        {
            led.SetViewModelData(SelectedGame.GetInputData(), ProfileManager.Instance.GetEffect());
            if (InGame) LEDEffects.Instance.Start(ProfileManager.Instance.GetEffect());
        }

        /// <summary>
        /// The plug-in feeds its inputs through the profile manager, and motion streams while
        /// InGame is on.
        /// </summary>
        private void StartGame()
        {
            if (InGame) return;
            SelectedGame.SetReferences(ProfileManager.Instance);
            SelectedGame.Init();
            InGame = true;
            statusBar.ResetTimer();
            LEDEffects.Instance.Start(ProfileManager.Instance.GetEffect());
            startBtn.IsEnabled = false;
            stopBtn.IsEnabled = true;
        }

        private void StopGame()
        {
            SelectedGame.Exit();
            InGame = false;
            LEDEffects.Instance.Stop();
            ProfileManager.Instance.ResetOutputs();
            startBtn.IsEnabled = true;
            stopBtn.IsEnabled = false;
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            StartGame();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            StopGame();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The socket closed on exit (App) reports a disconnect, which must not start discovery again.
            discovering = true;
            if (InGame) StopGame();
            dashboard.StopTelemetry();
            DeviceSelect.Disable();
        }
    }
}
