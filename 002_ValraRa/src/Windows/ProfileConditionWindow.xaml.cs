using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ValraRa.Base;
using ValraRa.Enums;
using ValraRa.Extra;
using YawGEAPI;

namespace ValraRa.Windows
{
    /// <summary>
    /// Edits a component's conditions in place: the rows are the given collection, so changes
    /// apply as they are made and Close only closes.
    /// </summary>
    public partial class ProfileConditionWindow : Window
    {
        private readonly ComponentSource source;

        public ObservableCollection<ProfileCondition> Conditions { get; }
        public string[] InputNames { get; }
        public Array Operators { get; } = Enum.GetValues(typeof(ConditionOperator));

        /// <summary>
        /// USB conditions read an input of a chosen controller, so only they show the controller
        /// column.
        /// </summary>
        public bool IsUsb => source == ComponentSource.USBSYS;
        public Dictionary<Guid, JoystickView> Controllers => IsUsb ? USBManager.Instance.Controllers : null;

        public ProfileConditionWindow(ComponentSource source, ObservableCollection<ProfileCondition> conditions, string[] inputNames)
        {
            this.source = source;
            Conditions = conditions;
            InputNames = inputNames;
            InitializeComponent();
            DataContext = this;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Conditions.Add(IsUsb ? new USBComponentCondition() : new ProfileCondition());
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Conditions.RemoveAt(Conditions.IndexOfRow(((FrameworkElement)sender).DataContext));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
