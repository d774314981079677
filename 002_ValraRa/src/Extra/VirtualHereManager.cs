using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ValraRa.Base;
using YawGEAPI;

namespace ValraRa.Extra
{
    /// <summary>
    /// Drives the VirtualHere USB client, an outside program, through its command line:
    /// "vhui64.exe -t "command"" hands the command to the running client. The seat's hub listens on
    /// port 7575. The client is looked for beside the program, then in the VirtualHere folder under
    /// APPDATA_PATH, where InstallVirtualHere puts it; without it every call only logs.
    /// </summary>
    public static class VirtualHereManager
    {
        private const string CLIENT = "vhui64.exe";
        private const string DOWNLOAD_URL = "https://www.virtualhere.com/sites/default/files/usbclient/vhui64.exe";

        private static string Folder => Path.Combine(Program.APPDATA_PATH, "VirtualHere");

        /// <summary>
        /// Adds the seat's hub and uses all its devices. Runs in the background, and starts the
        /// client first when it is not running.
        /// </summary>
        public static void UseYawDevice(string ip, string name)
        {
            Task.Run(() =>
            {
                string path = ClientPath();
                if (path != null && Process.GetProcessesByName("vhui64").Length == 0)
                {
                    Process.Start(path);
                    // Give the client time to start before commands are handed to it.
                    Thread.Sleep(3000);
                }
                Debug.WriteLine($"VirtualHere: using the hub of {name} at {ip}");
                Run($"MANUAL HUB ADD,{ip}:7575");
                Run("AUTO USE ALL");
                // Give Windows time to attach the hub's devices, then look for controllers again.
                Thread.Sleep(3000);
                USBManager.Instance.VirtualHereNeeded = true;
            });
        }

        /// <summary>
        /// Removes the added hubs and the auto-use setting.
        /// </summary>
        public static void ResetSettings()
        {
            Run("MANUAL HUB REMOVE ALL");
            Run("AUTO USE CLEAR ALL");
        }

        /// <summary>
        /// Downloads the Windows client into the VirtualHere folder in the background and reports
        /// the result as a notification.
        /// </summary>
        public static void InstallVirtualHere()
        {
            Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(Folder);
                    using (var client = new HttpClient())
                        File.WriteAllBytes(Path.Combine(Folder, CLIENT), await client.GetByteArrayAsync(DOWNLOAD_URL));
                    MainWindow.ShowNotification(NotificationType.SUCCESS, "VirtualHere installed");
                }
                catch (Exception e)
                {
                    Debug.WriteLine($"VirtualHere: {e}");
                    MainWindow.ShowNotification(NotificationType.ERROR, "VirtualHere could not be installed");
                }
            });
        }

        private static string ClientPath()
        {
            string path = Path.Combine(AppContext.BaseDirectory, CLIENT);
            if (File.Exists(path)) return path;
            path = Path.Combine(Folder, CLIENT);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// Hands one command to the client and waits up to 5 s for it.
        /// </summary>
        private static void Run(string command)
        {
            string path = ClientPath();
            if (path == null)
            {
                Debug.WriteLine($"VirtualHere is not installed, skipped: {command}");
                return;
            }
            using (Process p = Process.Start(new ProcessStartInfo(path, $"-t \"{command}\"") { UseShellExecute = false, CreateNoWindow = true }))
                p.WaitForExit(5000);
        }
    }
}
