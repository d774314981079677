/*
 * Sets up motion compensation. It checks whether the motion compensation program is registered as
 * installed and whether a tracker driver folder exists in SteamVR's drivers directory, and offers
 * to install both. Install_Click settles on a drivers path, either confirmed by the user or picked
 * in a folder browser. InstallDrivers then, on a worker thread, downloads and runs the newest
 * installer, unpacks a driver archive into that path, and re-checks both installs at the end. The
 * control's DataContext is the global settings object, not the control itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using YawGEAPI;

namespace ValraRa.Controls {
    /// <summary>
    /// Interaction logic for Motioncomp.xaml
    /// </summary>
    public partial class Motioncomp : System.Windows.Controls.UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private const string MC_LINK = "https://binaries.example/binary/";
        private const string YAW_OPENVRDRIVER_URL ="http://downloads.example/gameengine/dalvoLioTracker.zip";
        private const string trackerHTML = "http://downloads.example/gameengine/tracker.html";
       

        /// <summary>
        /// Built by CheckInstalls from Steam's install path in the user registry.
        /// </summary>
        private string _steamVrPath;
        public string SteamVRPath {
            get { return _steamVrPath; }
            set { _steamVrPath = value; OnPropertyChanged(nameof(SteamVRPath)); }
        }

        private bool _mcInstalled = false;

        public bool MCInstalled {
            get { return _mcInstalled; }
            set { _mcInstalled = value; OnPropertyChanged(nameof(MCInstalled)); }
        }

        private bool _trackerInstalled = false;
        public bool TrackerInstalled {
            get { return _trackerInstalled; }
            set { _trackerInstalled = value; OnPropertyChanged(nameof(TrackerInstalled)); }
        }


        public Motioncomp() {
            this.InitializeComponent();
            this.DataContext = Settings.Instance;
            try {
                // Downloaded synchronously while the control is constructed and shown as white
                // text; any failure leaves the text as it was.
                this.browser.Text = string.Format("<font color=white>{0}</font>", new WebClient().DownloadString(trackerHTML));
            } catch { }
            this.CheckInstalls();
        }
        private void CheckInstalls(){
            // Installed means the uninstall registry entry has a display name value.
            this.MCInstalled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\OpenVRMotionCompensation", "DisplayName", null) != null;
            object steamInstallStr = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Valve\\Steam", "SteamPath", null);
                // If Steam's path is absent, the null concatenates as empty, leaving only the
                // relative suffix as the path.
                this.SteamVRPath = steamInstallStr + "/steamapps/common/SteamVR/drivers";
            this.TrackerInstalled = Directory.Exists(SteamVRPath+ "/dalvoLioTracker/");
        }
        private void Install_Click(object sender, RoutedEventArgs e) {
            object steamInstallStr = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Valve\\Steam", "SteamPath", null);

            var steamPath = string.Format("{0}\\steamapps\\common\\SteamVR\\drivers", steamInstallStr);
            DialogResult pathRes = DialogResult.OK;
            
            // With a known Steam path the user confirms it; answering no falls back to the folder
            // browser, and the install runs only when the browser returns OK.
            if(steamInstallStr != null) {
                Controls.Dialog.Show($"Is this the right SteamVR drivers path? \n {steamPath}", DIALOG_TYPE.YES_NO, onYes: (a) => {
                    InstallDrivers(steamPath);
                }, onNo: (a) => {
                        using (var fbd = new FolderBrowserDialog()) {
                            fbd.Description = "Please select SteamVR drivers Path (Steam/steamapps/common/steamVR/drivers)";
                            fbd.ShowNewFolderButton = false;
                            pathRes = fbd.ShowDialog();
                            steamPath = fbd.SelectedPath;
                            if (pathRes == DialogResult.OK)
                                InstallDrivers(steamPath);
                        }
                        });
                } else {
                // Without a Steam registry value, the user must pick the drivers folder.
                using (var fbd = new FolderBrowserDialog()) {
                    fbd.Description = "Could not find Steam.Please select SteamVR drivers Path (Steam/steamapps/common/steamVR/drivers)";
                    fbd.ShowNewFolderButton = false;
                    pathRes = fbd.ShowDialog();
                    steamPath = fbd.SelectedPath;
                    if (pathRes == DialogResult.OK)
                        InstallDrivers(steamPath);
                }
            }
        }
        private void InstallDrivers(string steamPath) {
            CustomProgressBar.ShowBar("Installing drivers..");
            // Downloads, the installer wait and extraction all run on a separate thread; the
            // finally block hides the progress bar and refreshes the install flags whether the
            // install succeeded or failed.
            Thread t = new Thread(() => {
                try {
                    try {
                        Debug.WriteLine("Steam installpath is " + steamPath);
                        var wc = new WebClient();
                        // Download driver

                        var result = wc.DownloadString(MC_LINK);

                        // Group 1 is the installer file name and group 2 its version part, written
                        // with underscores.
                        var regex = new Regex("<a href=\"(OpenVR-MotionCompensation_(.*)\\.exe)\">");
                        var matches = regex.Matches(result);

                        List<Version> versions = new List<Version>();
                        foreach (Match m in matches) {
                            // Underscores become dots so Version can parse them; Version compares
                            // numerically, so 1_10 ranks above 1_9 where a string comparison would
                            // not. A version part Version cannot parse throws and ends the
                            // install.
                            versions.Add(new Version(m.Groups[2].Value.Replace('_', '.')));
                        }
                        // The highest version listed; MC_LINK already ends with '/'.
                        var driverLink = MC_LINK + string.Format("OpenVR-MotionCompensation_{0}.exe", versions.Max().ToString().Replace(".", "_"));

                        Debug.WriteLine("Latest version link of MC: " + driverLink);

                        // GetTempFileName creates an empty .tmp file; swapping the extension gives
                        // an .exe path for the installer so the shell can run it.
                        var tempPath = Path.GetTempFileName().Replace(".tmp", ".exe");

                        Debug.WriteLine(string.Format("Downloading {0} to {1}", driverLink, tempPath));

                        wc.DownloadFile(driverLink, tempPath);

                        // The runas verb asks Windows for elevation; declining the prompt raises
                        // Win32Exception, which is caught below so the driver download still
                        // proceeds.
                        var startInfo = new ProcessStartInfo {
                            FileName = tempPath,
                            UseShellExecute = true,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Normal
                        };
                        try {
                            using (Process proc = Process.Start(startInfo)) {
                                // Blocks the worker thread until the installer exits, so the file
                                // is not deleted while in use.
                                proc.WaitForExit();
                            }
                        } catch (Win32Exception) {
                            // Don't do anything lol
                        }
                        // The installer has exited; it and the empty .tmp file that named it go.
                        File.Delete(tempPath);
                        File.Delete(Path.ChangeExtension(tempPath, ".tmp"));
                        // A fresh temp file receives the driver archive, which is unpacked into
                        // the chosen drivers path and then deleted.
                        tempPath = Path.GetTempFileName();
                        wc.DownloadFile(YAW_OPENVRDRIVER_URL, tempPath);
                        // location
                        Helpers.ExtractToDirectory(tempPath, steamPath, true);
                        File.Delete(tempPath);
                    } catch (UnauthorizedAccessException) {
                        // Permission failures lead to an offer to restart the app through
                        // Program.RestartApp(true) instead of an error notification; this handler
                        // must come before the general one to be reached.
                        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                            Controls.Dialog.Show("No permission to install drivers. Restart with admin privileges?", DIALOG_TYPE.YES_NO, onYes: (a) => {
                                Program.RestartApp(true);
                            });
                        }));
                    } catch (Exception ex) {
                        // A failed download, or a listing without driver links, ends the install.
                        MainWindow.ShowNotification(NotificationType.ERROR, ex.Message);
                    }
                } finally {
                    CustomProgressBar.HideBar();
                    // Runs after success or any failure, so the flags reflect what actually got
                    // installed.
                    CheckInstalls();
                }
            });
            t.Start();
        }
        

        private void Button_Click(object sender, RoutedEventArgs e) {
            // The main window stays dimmed while the OpenVR window is open modally and is restored
            // once it closes.
            MainWindow.Instance.Fade(true);
            var openvrdialog = new ValraRa.Windows.OpenVRWindow();
            openvrdialog.Owner = MainWindow.Instance;
            openvrdialog.ShowDialog();
            MainWindow.Instance.Fade(false);
        }
    }
}
