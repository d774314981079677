using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ValraRa.Base;

namespace ValraRa.Windows
{
    /// <summary>
    /// Shows the live input values of every attached controller, by USBManager's input names.
    /// </summary>
    public partial class USBViewer : Window
    {
        public USBViewer()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Pairs a controller's values with USBManager.InputNames. Zip stops at the values, so the
    /// last name, "Constant", which has no value, is left out.
    /// </summary>
    public class InputValuesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return USBManager.Instance.InputNames.Zip((float[])value, (n, v) => new KeyValuePair<string, float>(n, v)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
