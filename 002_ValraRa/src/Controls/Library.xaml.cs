/*
 * Game library view over the loaded plugins. A filtered view shows plugins whose name contains the
 * search text and that are not hidden, unless ShowHidden is on. A recent list holds up to five
 * plugins, ordered by their RecentGames values. Clicking a game records it in RecentGames and
 * selects it in the main window, and context menu items toggle a plugin's hidden state or mark it
 * as favorite. Plugin names are compared and stored lowercased, and the filter re-runs only when a
 * handler calls View.Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using YawGEAPI;

namespace ValraRa.Controls {
    /// <summary>
    /// Interaction logic for Library.xaml
    /// </summary>
    public partial class Library : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        private CollectionViewSource _filtered;
        public CollectionViewSource FilteredOptions {
            get { return _filtered; }
            private set { _filtered = value; 
                OnPropertyChanged(nameof(FilteredOptions));
            }
        }
        private ObservableCollection<Lazy<Game, GameMetaData>> recent = new ObservableCollection<Lazy<Game, GameMetaData>>();
        public ObservableCollection<Lazy<Game, GameMetaData>> Recent {
            get { return recent; }
            private set { 
                recent = value;
                OnPropertyChanged(nameof(Recent));
            }
        }
        private string _searchText = "";
        public string SearchText {
            get { return _searchText; }
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); }
        }
        private bool _showHidden = false;

        public bool ShowHidden {
            get { return _showHidden; }
            set { 
                _showHidden = value;
                OnPropertyChanged(nameof(ShowHidden));
            }
        }
        
        private ObservableCollection<string> _hiddenPlugins = new ObservableCollection<string>();

        public ObservableCollection<string> HiddenPlugins {
            get { return _hiddenPlugins; }
            set { 
                _hiddenPlugins = value;
                OnPropertyChanged(nameof(HiddenPlugins));
            }
        }

        public Extra.RecentGames RecentGames { get; set; } = new Extra.RecentGames();
        public Library() {
            this.InitializeComponent();
            // When settings hold a list, the control uses that same collection, so toggling a
            // plugin's hidden state edits the settings' list directly.
            if (Settings.Instance.HiddenPlugins != null)
                this.HiddenPlugins = Settings.Instance.HiddenPlugins;
            this.DataContext = this;
            this.FilteredOptions = new CollectionViewSource();
            this.FilteredOptions.Source = PluginLoader.Instance.Plugins;
            this.FilteredOptions.Filter += (s, e) => {
                Lazy<Game, GameMetaData> plugin = e.Item as Lazy<Game, GameMetaData>;
                // Case-insensitive substring match, e.g. search "ra" accepts "Racer"; a hidden
                // plugin passes only while ShowHidden is true.
                e.Accepted = plugin.Metadata.Name.ToLower().Contains(SearchText.ToLower()) && (!HiddenPlugins.Contains(plugin.Metadata.Name.ToLower()) || ShowHidden);
            };
        }
        public void RecalculateRecent() {
            Recent.Clear();
            int i = 0;
            foreach(var r in RecentGames.Games.OrderByDescending(x => x.Value).ToList()) {
                try {
                    // First throws when no loaded plugin has that name; the empty catch skips the
                    // entry without counting it.
                    this.Recent.Add(PluginLoader.Instance.Plugins.Where(x => x.Metadata.Name.ToLower() == r.Key.ToLower()).First());
                    i++;
                    // i reaches 5 after the fifth added plugin, so at most five are listed; e.g.
                    // with seven entries of which one has no plugin, the top five entries that do
                    // match are kept.
                    if(i > 4) {
                        break;
                    }
                } catch{ }
            }
            foreach(var r in Recent) {
                Debug.WriteLine(r.Metadata.Name ?? "");
            }
            // Raises a change for every property so bindings re-read Recent.
            OnPropertyChanged(string.Empty);
        }
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Marks the event handled so the mouse-down does not bubble up to parent elements.
            e.Handled = true;
            Lazy<Game, GameMetaData> plugin = (Lazy<Game, GameMetaData>)((FrameworkElement)sender).DataContext;
            this.RecentGames.SetDate(plugin.Metadata.Name.ToLower());
            // Reading plugin.Value creates the game instance on first access, as Lazy does.
            MainWindow.Instance.SelectGame(plugin.Metadata.Name, plugin.Value);
        }

        private void searchBox_TextChanged(object sender, TextChangedEventArgs e) {
            this.FilteredOptions.View.Refresh();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            FilteredOptions.View.Refresh();
        }

        private void MenuItem_Clicked(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            Lazy<Game, GameMetaData> plugin = (Lazy<Game, GameMetaData>)menuItem.DataContext;
            string name = plugin.Metadata.Name.ToLower();
            // Toggles the plugin: an unhidden name is added and a hidden one removed, always in
            // lowercase to match the filter's lowercased lookup.
            if(!HiddenPlugins.Contains(name))
                HiddenPlugins.Add(name);
            else
                HiddenPlugins.Remove(name.ToLower());
            FilteredOptions.View.Refresh();
            // Assigned back before saving so settings hold this list even when it was not taken
            // from them at construction.
            Settings.Instance.HiddenPlugins = HiddenPlugins;
            Settings.Instance.Save();
        }

        private void Favorite_Click(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            Lazy<Game, GameMetaData> plugin = (Lazy<Game, GameMetaData>)menuItem.DataContext;
            string name = plugin.Metadata.Name.ToLower();
            Settings.Instance.FavoriteGame = name;
            FilteredOptions.View.Refresh();
        }
    }
}
