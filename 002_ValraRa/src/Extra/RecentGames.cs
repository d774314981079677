using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace ValraRa.Extra
{
    /// <summary>
    /// The dictionary is static and shared by all instances. Each constructor reloads it from the
    /// file, replacing the contents every other instance sees.
    /// </summary>
    [Serializable]
    public class RecentGames : INotifyPropertyChanged
    {
        private static Dictionary<string, DateTime> _recentGames = new Dictionary<string, DateTime>();

        /// <summary>
        /// Dictionary which stores recently played games and their activity dates.
        /// </summary>
        public Dictionary<string, DateTime> Games
        {
            get { return _recentGames; }
            set
            {
                _recentGames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PropertyChanged event used in WPF data bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call this method to trigger the PropertyChanged event.
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The constructor which initialize the recently played game and loads it from the file.
        /// </summary>
        public RecentGames()
        {
            Load();
        }

        #region Public Methods

        /// <summary>
        /// Sets the last activity date of a profile by its name or adds it to the recently played list if it doesn't exist.
        /// </summary>
        /// <param name="name"></param>
        public void SetDate(string name)
        {
            // Keyed by name, so playing again overwrites the date rather than adding an entry. A
            // null name throws.
            if (Games.ContainsKey(name))
                Games[name] = DateTime.Now;
            else
                Games.Add(name, DateTime.Now);

            //save it to file
            using (StreamWriter sw = new StreamWriter(Program.APPDATA_PATH + "/RecentGames"))
            {
                // The whole dictionary is rewritten to the file as one JSON line on every call.
                // Load reads only the first line, so the file must stay single-line.
                sw.WriteLine(JsonConvert.SerializeObject(Games));
                sw.Close();
            }
        }

        /// <summary>
        /// Loads the recent game list from the file.
        /// </summary>
        public void Load()
        {
            string path = Program.APPDATA_PATH + "/RecentGames";
            // A missing file leaves the dictionary unchanged, which is empty on first run.
            // Unparsable content is logged and also leaves it unchanged.
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    try
                    {
                        Games = JsonConvert.DeserializeObject <Dictionary< string, DateTime >> (sr.ReadLine());
                    }
                    catch(Exception e)
                    {
                        Debug.WriteLine($"RecentGames: {e}");
                    }
                    
                    sr.Close();
                }
            }
        }

        #endregion
    }
}
