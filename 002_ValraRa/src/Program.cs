using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace ValraRa
{
    /// <summary>
    /// Holds the data folder and the restart. There is no Main here: App.xaml generates it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Settings, recent games and profiles are stored under this folder. It defaults to the
        /// user's application-data folder plus "/DalvoLio Game Engine", which is created on first
        /// use. A test may point it elsewhere.
        /// </summary>
        public static string APPDATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/DalvoLio Game Engine";

        static Program()
        {
            Directory.CreateDirectory(APPDATA_PATH);
        }

        /// <summary>
        /// Starts the program again, elevated through the "runas" verb when asAdmin is set, and
        /// shuts this instance down. When the start is refused (the elevation prompt declined),
        /// this instance keeps running.
        /// </summary>
        public static void RestartApp(bool asAdmin)
        {
            var info = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true };
            if (asAdmin) info.Verb = "runas";
            try
            {
                Process.Start(info);
            }
            catch (Win32Exception)
            {
                return;
            }
            Application.Current.Shutdown();
        }
    }
}
