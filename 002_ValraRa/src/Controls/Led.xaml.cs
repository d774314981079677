/*
 * Edits one LED effect. SetViewModelData loads the input names, global settings and effect.
 * Clicking a color swatch puts one entry of the effect's color list into the color picker, and
 * picker changes are written back into that entry. Bindings resolve against the control itself,
 * and edits stay in memory until Save stores the effect in the current profile.
 */
using ColorPicker;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using YawGEAPI;

namespace ValraRa.Controls {
    /// <summary>
    /// Interaction logic for Led.xaml
    /// </summary>
    public partial class Led : UserControl, INotifyPropertyChanged {
        private LedEffect _ledEffect;
        private string[] _inputNames;
        public string[] InputNames {
            get { return _inputNames;  }
            set { _inputNames = value; 
                OnPropertyChanged(nameof(InputNames));
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public LedEffect LedEffect { 
            get { return _ledEffect; }
            set { 
                _ledEffect = value;
                OnPropertyChanged(nameof(LedEffect));
            } }
        public Settings Settings { get; set; }
        /// <summary>
        /// Index into LedEffect.Colors of the swatch being edited; stays -1 until a swatch is
        /// clicked, and picker changes are ignored until then.
        /// </summary>
        public int SelectedColorIndex { get; set; } = -1;
        public Led() {
            this.InitializeComponent();
            this.DataContext = this;
        }

        public void SetViewModelData(string[] inputnames, LedEffect effect) {
            this.InputNames = inputnames;
            this.Settings = Settings.Instance;
            this.LedEffect = effect;
            // An empty property name tells bindings that every property changed, which also
            // refreshes bindings on Settings, a property that raises no notification of its own.
            OnPropertyChanged(string.Empty);
        }

        private void ledEnabled_Checked(object sender, RoutedEventArgs e) {
            Settings.Instance.Save();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            ProfileManager.Instance.SetLEDEffect(LedEffect);
            ProfileManager.Instance.SaveProfile();
        }

        private void Color_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Clears the highlight on every swatch by realizing each item's template and finding
            // its border, so only the clicked swatch keeps a border afterwards.
            foreach(var i in ItemsControl.Items) {
                ContentPresenter cp = ItemsControl.ItemContainerGenerator.ContainerFromItem(i) as ContentPresenter;
                cp.ApplyTemplate();
                Border colorbtn = cp.ContentTemplate.FindName("colorBtn", cp) as Border;
                colorbtn.BorderThickness = new Thickness(0);
            }
            (sender as Border).BorderThickness = new Thickness(1.5);
            // The swatch's Tag holds its position in the color list, e.g. Tag 2 selects
            // LedEffect.Colors[2].
            int frame = (int)(sender as Border).Tag;
            YawColor color = LedEffect.Colors[frame];
            SelectedColorIndex = frame;
            colorCanvas.SelectedColor = System.Windows.Media.Color.FromArgb(255,color.R, color.G, color.B);
            colorCanvas.DataContext = LedEffect.Colors[frame];
        }

        private void colorCanvas_ColorChanged(object sender, RoutedEventArgs e) {
            if (SelectedColorIndex < 0)
                return;
            // Only red, green and blue are kept; the picker's alpha is dropped.
            LedEffect.Colors[SelectedColorIndex] = new YawColor(colorCanvas.SelectedColor.R, colorCanvas.SelectedColor.G, colorCanvas.SelectedColor.B);
        }

        private void AudioButton_Click(object sender, RoutedEventArgs e) {
            AudioLED audioLed = new AudioLED();
            audioLed.Show();
        }
    }
}
