using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValraRa.Enums;
using ValraRa.Model;
using YawGEAPI;

namespace ValraRa.Controls
{
    /// <summary>
    /// Edits the maps from the seat's arcade button events to system features. Every change is
    /// saved to settings.dat at once.
    /// </summary>
    public partial class ArcadeButtons : UserControl
    {
        public ObservableCollection<EventFeatureMap> Maps => Settings.Instance.ButtonSystemSettings;
        public Array FeatureTypes { get; } = Enum.GetValues(typeof(SYSTEM_FEATURE_TYPE));

        public ArcadeButtons()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Maps.Add(new EventFeatureMap { Feature = new SystemFeature() });
            Settings.Instance.Save();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Maps.Remove((EventFeatureMap)((FrameworkElement)sender).DataContext);
            Settings.Instance.Save();
        }

        private void Changed(object sender, DataTransferEventArgs e)
        {
            Settings.Instance.Save();
        }
    }

    /// <summary>
    /// Shows an event id as its number. ARCADE_EVENT_TYPE has no named values, so the enum's own
    /// converter cannot turn it into text. A typed number from 0 to 255 is saved back.
    /// </summary>
    public class EventIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((byte)(ARCADE_EVENT_TYPE)value).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return byte.TryParse((string)value, NumberStyles.Integer, culture, out byte id) ? (ARCADE_EVENT_TYPE)id : DependencyProperty.UnsetValue;
        }
    }
}
