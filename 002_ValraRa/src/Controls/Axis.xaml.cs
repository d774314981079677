/*
 * Edits the selected profile's component list for the current game and keeps it in step with the
 * shared ProfileManager and with a copy of the profile fetched over HTTP. SetViewModelData
 * rebuilds the bound state from cloned components and appends a "Constant" entry to the input
 * names. It then starts CheckOnlineProfile, which compares the local list with the downloaded one.
 * Edits touch only the clones in Components until Save_Click normalizes constants, writes fresh
 * clones back to ProfileManager and saves. The shouldCallChanged flag keeps the profile combo box
 * from reselecting while the view is being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using YawGEAPI;
using ValraRa.Enums;
using ValraRa.Windows;



namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for Axis.xaml
    /// </summary>
    public partial class Axis : UserControl, INotifyPropertyChanged
    {
        string _onlineDate;

        public string[] ProfileNames { get; set; }
        /// <summary>
        /// Input names of the current game followed by a trailing "Constant" entry, so the last
        /// index means the component uses a constant instead of an input.
        /// </summary>
        public string[] InputNames { get; set; }

        /// <summary>
        /// Filled once, in the constructor, from the OutputType enum names.
        /// </summary>
        public string[] OutputNames { get; set; }

        /// <summary>
        /// Raises no change notification itself; SetViewModelData refreshes every binding at once
        /// with an empty property name.
        /// </summary>
        public int SelectedProfileIndex { get; set; }
        public string OnlineDate { get => _onlineDate; set { _onlineDate = value; OnPropertyChanged("OnlineDate"); } }

        OnlineProfileState _onlineState = OnlineProfileState.UNKNOWN;
        /// <summary>
        /// Online Profile status. 0 - UNKNOWN, 1 - UPDATED, 2 - OUTDATED
        /// </summary>
        public OnlineProfileState OnlineState { get => _onlineState; set { _onlineState = value; OnPropertyChanged("OnlineState"); } }
        /// <summary>
        /// Working copies of the profile's components, replaced wholesale by SetViewModelData, so
        /// bindings see the new instance only through that empty-name notification.
        /// </summary>
        public ObservableCollection<Profile_Component> Components { get; set; } = new ObservableCollection<Profile_Component>();

        /// <summary>
        /// Cleared while the view model is rebuilt or a selection is applied, so
        /// ComboBox_SelectionChanged ignores the selection changes raised by the rebound combo box
        /// instead of selecting and refreshing again.
        /// </summary>
        private bool shouldCallChanged = true;

        public Axis()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;
            OutputNames = Enum.GetNames(typeof(OutputType));
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        public void SetViewModelData(string[] profileNames, string[] inputnames, int selectedProfileIndex)
        {
            // Copies the names so adding "Constant" leaves the caller's array untouched; with
            // inputs A and B the list becomes A, B, Constant, and index 2 stands for a constant.
            List<string> inputs = inputnames.ToList();
            inputs.Add("Constant");

            shouldCallChanged = false;
            ProfileNames = profileNames;
            InputNames = inputs.ToArray();
            SelectedProfileIndex = selectedProfileIndex;
            Debug.WriteLine($"Selected index: {SelectedProfileIndex}");
            // Each stored component is cloned so edits stay local until Save_Click writes them
            // back.
            Components = new ObservableCollection<Profile_Component>(ProfileManager.Instance.GetProfile().components.ConvertAll(x => (Profile_Component)x.Clone()));
            foreach (var c in Components)
            {
                // Stored constants carry Input_index 0 (see CheckConstants), so they are pointed
                // at the trailing Constant entry for the input selector.
                if (c.Constant) c.Input_index = InputNames.Length - 1;
                Debug.WriteLine($"{c.Constant} {c.Input_index}");
            }
            OnlineState = OnlineProfileState.UNKNOWN;
            OnlineDate = string.Empty;
            // An empty property name tells WPF that every property changed, which refreshes
            // bindings to the properties whose setters do not notify.
            OnPropertyChanged(string.Empty);
            shouldCallChanged = true;
            // Not awaited; the online result arrives later through the OnlineState and OnlineDate
            // setters.
            CheckOnlineProfile();
        }

        /// <summary>
        /// Being async void, no caller can observe its failures, so HTTP errors and bad JSON must
        /// be caught here and reset the state to UNKNOWN.
        /// </summary>
        async void CheckOnlineProfile()
        {
            try
            {
                var online = await GetOnlineProfile();
                // The state changes only when a profile came back and otherwise stays at the
                // UNKNOWN set by SetViewModelData; SequenceEqual depends on both the components'
                // equality and their order.
                if (online.Item2 != null) OnlineState = Components.ToList().SequenceEqual(online.Item2.components) ? OnlineProfileState.UPDATED : OnlineProfileState.OUTDATED;
                OnlineDate = online.Item1;
            }
            catch (System.Exception)
            {
                OnlineState = OnlineProfileState.UNKNOWN;
                OnlineDate = string.Empty;
            }
        }

        /// <summary>
        /// Get update date and profile of current selected profile in store
        /// </summary>
        /// <returns>Date, Profile</returns>
        async Task<(string, Profile)> GetOnlineProfile()
        {
            HttpClient client = new HttpClient();
            // The query uses MainWindow.Instance.SelectedName, URL-escaped, with null sent as an
            // empty name.
            var response = await client.GetAsync("https://profiles.example/gameengine/profile.php?name=" + Uri.EscapeDataString(MainWindow.Instance.SelectedName ?? string.Empty));
            // Non-success status codes throw HttpRequestException.
            response.EnsureSuccessStatusCode();

            string responseBody = await response.Content.ReadAsStringAsync();
            // Only the first two pipe-separated fields are used, as date and profile JSON; with
            // fewer, for example an empty body, the method returns (empty, null) to signal no
            // profile.
            string[] data = responseBody.Split('|');
            if(data.Length >= 2)
            {
                Profile p = ProfileManager.CreateProfileFromJSON(data[1]);
                return (data[0], p);
            }
            return (string.Empty, null);
        }


        public void Refresh()
        {
            // Reloads from ProfileManager's current state: all profile names, the current game's
            // input names and the selected profile index.
            SetViewModelData(ProfileManager.Instance?.GetProfiles()?.profiles.Select(p => p.Name).ToArray(), MainWindow.Instance?.SelectedGame.GetInputData(), ProfileManager.Instance.GetProfiles().selectedIndex);
        }

        //Right click copies the positive multiplier to the negative one
        private void Slider_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each slider row's DataContext is its component.
            var comp = (Profile_Component)(((Slider)sender).DataContext);
            
            comp.MultiplierNeg = comp.MultiplierPos;
            // Raised with an empty name so bindings to the negative multiplier reread the copied
            // value.
            OnPropertyChanged(string.Empty);
        }


        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            var comp = (Profile_Component)(((Button)sender).DataContext);
            // Removes the row only from the local list; the stored profile changes on Save_Click.
            Components.RemoveAt(Components.IndexOfRow(comp));
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            var comp = (Profile_Component)(((Button)sender).DataContext);

            // The clone goes directly below the original.
            Components.Insert(Components.IndexOfRow(comp)+1, (Profile_Component)comp.Clone());
        }

        private void Row_Drop(object sender, DragEventArgs e)
        {
            // Set by Row_PreviewMouseMove to the dragged row's component.
            Profile_Component source = e.Data.GetData("Source") as Profile_Component;

            if (source != null)
            {
                // The target index is read before the removal: dragging A onto C in A, B, C gives
                // index 2, and after removing A the insert yields B, C, A; dragging C onto A gives
                // C, A, B.
                int index = Components.IndexOfRow((sender as FrameworkElement).DataContext);

                //get underlying control Collection
                var target = itemsControl.ItemsSource as ObservableCollection<Profile_Component>;

                //remove and insert into new place
                target.RemoveAt(target.IndexOfRow(source));
                target.Insert(index, source);
            }
            else
            {
                Debug.WriteLine("Source is null!");
            }
        }

        private void Row_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                // The drag is queued to the UI dispatcher through a task, so it starts after the
                // current mouse event finishes; the button state is checked again when the queued
                // action runs.
                _ = Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            DataObject dragData = new DataObject();
                            FrameworkElement fe = sender as FrameworkElement;
                            dragData.SetData("Source", fe.DataContext as Profile_Component);

                            ((Grid)fe.Parent).Background = new SolidColorBrush(Color.FromArgb(100, 100, 100, 150));

                            // DoDragDrop blocks until the drag ends, so the tint set on the parent
                            // Grid just before is cleared right after.
                            DragDrop.DoDragDrop(sender as DependencyObject, dragData, DragDropEffects.Move);

                            ((Grid)fe.Parent).Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                            e.Handled = true;
                        }
                    }));
                }, System.Threading.CancellationToken.None);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marked handled so the selection change does not bubble to parent elements.
            e.Handled = true;
            if (shouldCallChanged)
            {
                // Cleared so the Refresh below, which rebinds the combo box, cannot re-enter this
                // handler.
                shouldCallChanged = false;
                ComboBox comboBox = sender as ComboBox;
                ProfileManager.Instance.GetProfiles().Select(comboBox.SelectedIndex);

                Refresh();
                MainWindow.Instance.RefreshProfiles();
                shouldCallChanged = true;
                CheckOnlineProfile();
            }
        }

        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            ProfileManager.Instance.AddNewProfile(null);
            // Saved before Refresh so the rebuilt list includes the new profile.
            ProfileManager.Instance.SaveProfile();
            Refresh();
            MainWindow.Instance.RefreshProfiles();
        }

        private void AddNewComponent_Click(object sender, RoutedEventArgs e)
        {
            // Input index InputNames.Length - 1 is the trailing Constant entry, so a new row
            // starts as a constant; the scroll brings it into view.
            Components.Add(new Profile_Component(InputNames.Length-1,0,1));
            scroller.ScrollToBottom();
        }

        private void Online_Click(object sender, RoutedEventArgs e)
        {
            Dialog.Show(LanguageDatabase.GetString("onlineprofile") + "?", DIALOG_TYPE.YESNO,(a)=>{
                Debug.WriteLine("Download online profile");
                // The download runs on a pool thread once the user confirms the dialog.
                Task.Run(async () =>
                {
                    var profile = await GetOnlineProfile();
                    // The server may have no profile for this game.
                    if (profile.Item2 == null) { MainWindow.ShowNotification(YawGEAPI.NotificationType.ERROR, LanguageDatabase.GetString("errorloadingprofile")); return; }
                    // Replaces the stored components with the downloaded ones and reloads the view
                    // before saving.
                    ProfileManager.Instance.SetProfile(profile.Item2.components);
                    Refresh();
                    ProfileManager.Instance.SaveProfile();
                });
            });
        }

        private void ResetDefault_Click(object sender, RoutedEventArgs e)
        {
            Dialog.Show(LanguageDatabase.GetString("resetprof"), DIALOG_TYPE.YESNO, (a) => {
                ProfileManager.Instance.ResetProfile();
                Refresh();
                MainWindow.Instance.RefreshProfiles();
            });
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Removes the profile at the combo box's index, saves, and then rebuilds both this
            // view and the main window's list.
            ProfileManager.Instance.GetProfiles().Remove(comboBox.SelectedIndex);
            ProfileManager.Instance.SaveProfile();
            Refresh();
            MainWindow.Instance.RefreshProfiles();
        }

        public void Save_Click(object sender, RoutedEventArgs e)
        {
            // Constant flags are normalized before cloning so the stored copy carries them.
            CheckConstants();
            // Cloned again so later edits in the list do not alter the stored profile.
            ProfileManager.Instance.SetProfile(Components.ToList().ConvertAll(x => (Profile_Component)x.Clone()));
            ProfileManager.Instance.SaveProfile();
            MainWindow.ShowNotification(YawGEAPI.NotificationType.SUCCESS, LanguageDatabase.GetString("saved"));
            // The check compares the just-saved Components; the following Refresh starts another
            // check on the reloaded list.
            CheckOnlineProfile();
            Refresh();
        }

        public void Rename_Click(object sender, RoutedEventArgs e)
        {
            string newName = Microsoft.VisualBasic.Interaction.InputBox(LanguageDatabase.GetString("entername"), "Rename profile", string.Empty);
            // InputBox returns an empty string on cancel, so cancelling or entering nothing leaves
            // the name unchanged.
            if (string.IsNullOrEmpty(newName)) return;

            ProfileManager.Instance.GetProfiles().SetProfileName(newName);
            ProfileManager.Instance.SaveProfile();
            Refresh();
        }

        public void Export_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            ProfileManager pm = ProfileManager.Instance; 
            fileDialog.Title = LanguageDatabase.GetString("exportsfd");
            // For game "X" and profile "Default" the suggested name is "X_Default.yawgeprofile".
            fileDialog.FileName = string.Format("{0}_{1}.yawgeprofile", MainWindow.Instance.SelectedName, pm.GetProfile().Name);
            fileDialog.OverwritePrompt = true;
            if (fileDialog.ShowDialog() != true) return;
            var fStream = (System.IO.FileStream)fileDialog.OpenFile();
            Profile p = pm.GetProfile();
            // The current game name is set on the profile returned by GetProfile before
            // serializing, so the file records which game it belongs to.
            p.GameName = pm.CurrentGameName;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ProfileManager.ToJSON(p));
            fStream.Write(bytes, 0, bytes.Length);
            fStream.Close();
        }

        public void Import_Click(object sender, RoutedEventArgs e)
        {
            //Catchin errors and informing user of incorrect profile file
            try
            {
                var pm = ProfileManager.Instance;
                var fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.Title = string.Format(LanguageDatabase.GetString("importsfd"), MainWindow.Instance.SelectedName);
                if (fileDialog.ShowDialog().Value)
                {
                    var fStream = (System.IO.FileStream)fileDialog.OpenFile();
                    // Reads the whole file into a buffer sized by its length and decodes it as
                    // UTF-8, the encoding Export_Click writes.
                    byte[] fileBytes = new byte[fStream.Length];
                    fStream.Read(fileBytes, 0, fileBytes.Length);
                    string jsonString = System.Text.Encoding.UTF8.GetString(fileBytes);
                    fStream.Close();

                    // Parse failures fall into the catch below and show a load-error notification.
                    Profile p = ProfileManager.CreateProfileFromJSON(jsonString);

                    //Validate profile
                    if (pm.ValidateGameProfile(p.components))
                    {
                        // Reached only when the components pass ValidateGameProfile for the
                        // current game; the views refresh and the list is then saved.
                        pm.GetProfiles().Add(p, true);
                        Refresh();
                        MainWindow.Instance.RefreshProfiles();
                        pm.SaveProfile();
                        MainWindow.ShowNotification(YawGEAPI.NotificationType.SUCCESS, string.Format(LanguageDatabase.GetString("addedprofile"), p.Name, MainWindow.Instance.SelectedName));
                    }
                    else
                    {
                        Dialog.Show(LanguageDatabase.GetString("profilenotvalid"), DIALOG_TYPE.OKONLY);
                    }
                }
            }catch(Exception)
            {
                MainWindow.ShowNotification(YawGEAPI.NotificationType.ERROR, LanguageDatabase.GetString("errorloadingprofile"));
            }
        }

        /// <summary>
        /// Switchs to constant if input index is outside of legal range.
        ///Set type to constant
        ///Input index = 0
        /// </summary>
        void CheckConstants()
        {
            // With inputs A, B plus Constant, any Input_index of 2 or more becomes Constant true
            // with Input_index 0, and lower indices clear the flag; SetViewModelData reverses this
            // mapping on load.
            foreach(var c in Components)
            {
                if(c.Input_index >= InputNames.Length - 1)
                {
                    Debug.WriteLine("Found constant");
                    c.Constant = true;
                    c.Input_index = 0;
                }
                else
                {
                    c.Constant = false;
                }
            }
        }

        private void Condition_Click(object sender, RoutedEventArgs e)
        {
            var c = (Profile_Component)(((FrameworkElement)sender).DataContext);
            // The trailing Constant entry is dropped from the names passed, leaving only real
            // inputs; the main window is faded while the modal window is open.
            ProfileConditionWindow conditionWindow = new ProfileConditionWindow(ComponentSource.PLUGINSYS, c.Condition, InputNames.SubArray(0, InputNames.Length - 1));
            MainWindow.Instance.Fade(true);
            conditionWindow.Owner = MainWindow.Instance;
            conditionWindow.ShowDialog();
            MainWindow.Instance.Fade(false);
        }

        private void Math_Click(object sender, RoutedEventArgs e)
        {
            var c = (Profile_Component)(((FrameworkElement)sender).DataContext);
            // As in Condition_Click, only real inputs are passed, and the fade wraps the modal
            // ShowDialog call.
            ProfileMathWindow profileMathWindow = new ProfileMathWindow(c.Math, InputNames.SubArray(0,InputNames.Length-1));
            MainWindow.Instance.Fade(true);
            profileMathWindow.Owner = MainWindow.Instance;
            profileMathWindow.ShowDialog();
            MainWindow.Instance.Fade(false);
        }


        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click that reaches the control moves keyboard focus to the control itself.
            Focus();
        }

        //Remove limit from component
        private void limitChk_Unchecked(object sender, RoutedEventArgs e)
        {
            var comp = (Profile_Component)(((FrameworkElement)sender).DataContext);
            // Unchecking stores -1 in Limit.
            comp.Limit = -1;
        }
    }
}
