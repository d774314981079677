using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ValraRa.Base;
using ValraRa.Enums;
using ValraRa.Extra;
using YawGEAPI;

namespace ValraRa.Windows
{
    /// <summary>
    /// Edits a component's math steps in place: the rows are the given collection, so changes
    /// apply as they are made and Close only closes.
    /// </summary>
    public partial class ProfileMathWindow : Window
    {
        private readonly ComponentSource source;

        public ObservableCollection<ProfileMath> Math { get; }
        public string[] InputNames { get; }
        public Array MathTypes { get; } = Enum.GetValues(typeof(MathType));

        /// <summary>
        /// USB math steps read their other input from a chosen controller, so only they show the
        /// controller column.
        /// </summary>
        public bool IsUsb => source == ComponentSource.USBSYS;
        public Dictionary<Guid, JoystickView> Controllers => IsUsb ? USBManager.Instance.Controllers : null;

        public ProfileMathWindow(ObservableCollection<ProfileMath> math, string[] inputNames, ComponentSource source = ComponentSource.PLUGINSYS)
        {
            this.source = source;
            Math = math;
            InputNames = inputNames;
            InitializeComponent();
            DataContext = this;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Math.Add(IsUsb ? new USBComponentMath() : new ProfileMath());
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Math.RemoveAt(Math.IndexOfRow(((FrameworkElement)sender).DataContext));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Shows the other-input column only for math types that read a second input; the column
    /// keeps its space otherwise so the rows stay aligned.
    /// </summary>
    public class OtherInputVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is MathType type && ProfileManager.OtherInputNeeded(type) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
