/*
 * Edits the list of USB input components held by the USBManager singleton, which is this control's
 * DataContext. Button handlers add, clone, delete and save components, and open the condition,
 * math and input viewer windows. Rows can be reordered by dragging: Row_PreviewMouseMove starts a
 * drag that carries the row's component under the "Source" key, and Row_Drop moves that component
 * to the position of the row it lands on. Changing a component's input selection recomputes the
 * Constant flag of every component.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using ValraRa.Extra;
using ValraRa.Windows;
using ValraRa.Base;
using ValraRa.Enums;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for USBPanel.xaml
    /// </summary>
    public partial class USBPanel : UserControl, INotifyPropertyChanged
    {
        public USBPanel()
        {
            InitializeComponent();
            DataContext = USBManager.Instance;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The new component is appended, so it shows as the last row.
        /// </summary>
        private void AddNewComponent_Click(object sender, RoutedEventArgs e)
        {
            // Create new USBComponent with default values
            USBComponent newComp = new USBComponent(0, 0, 1.0f, 1.0f, -0.5f, false, false, -1, 1);

            // Add new USBComponent to USBManager instance
            USBManager.Instance.Components.Add(newComp);
        }

        private void Slider_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking a slider copies the positive multiplier into the negative one, so
            // both directions match.
            var comp = (sender as Slider).DataContext as YawGEAPI.Profile_Component;
            comp.MultiplierNeg = comp.MultiplierPos;
            OnPropertyChanged(string.Empty);
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button has that row's component as DataContext, which is how the handler
            // knows what to remove.
            USBComponent comp = (sender as Button).DataContext as USBComponent;

            USBManager.Instance.Components.RemoveAt(USBManager.Instance.Components.IndexOfRow(comp));
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            USBComponent comp = (sender as Button).DataContext as USBComponent;

            // The clone goes right after the original; if the original is not found, IndexOfRow gives
            // -1 and the clone goes first.
            int index = USBManager.Instance.Components.IndexOfRow(comp) + 1;

            var newComp = (USBComponent)comp.Clone();

            // Add new USBComponent to USBManager instance
            USBManager.Instance.Components.Insert(index, newComp);
        }

        private void Row_Drop(object sender, DragEventArgs e)
        {
            // Reads the object stored under "Source" by Row_PreviewMouseMove; the as-cast gives
            // null for anything that is not a USBComponent, and then only a debug line is written.
            var droppedData = e.Data.GetData("Source") as USBComponent;
            // Make sure there is data to handle
            if (droppedData != null)
            {
                // The target index is taken before the removal. In [A,B,C,D], dropping A on C
                // gives target 2, removal leaves [B,C,D], and the insert gives [B,C,A,D]; dropping
                // D on B gives [A,D,B,C].
                int target = USBManager.Instance.Components.IndexOfRow((sender as FrameworkElement).DataContext);
                var parent = itemsControl.ItemsSource as ObservableCollection<USBComponent>;

                int sourceIndex = parent.IndexOfRow(droppedData);
                parent.RemoveAt(sourceIndex);
                parent.Insert(target, droppedData);
            }
            else
            {
                Debug.WriteLine("Source is null!");
            }
        }

        private void Row_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The drag is queued through a task and the dispatcher, so the button state is checked
            // again when the queued action runs, and nothing starts if it was released.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {

                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            DataObject data = new DataObject();
                            // Used for drag / drop feature
                            var parent = sender as FrameworkElement;
                            data.SetData("Source", parent.DataContext as YawGEAPI.Profile_Component);

                            (parent.Parent as Grid).Background = new SolidColorBrush(Color.FromArgb(100, 100, 100, 150));

                            // DoDragDrop returns only when the drag ends, so the row's parent Grid
                            // stays highlighted for the whole drag and is set back to transparent
                            // afterwards.
                            DragDrop.DoDragDrop(sender as DependencyObject, data, DragDropEffects.Move);

                            (parent.Parent as Grid).Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));


                            e.Handled = true;

                            return;
                        }
                    }));
                }, CancellationToken.None);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the panel's background moves focus to the panel.
            this.Focus();
        }

        private void limitChk_Unchecked(object sender, RoutedEventArgs e)
        {
            var comp = (sender as FrameworkElement).DataContext as YawGEAPI.Profile_Component;
            // Unchecking the limit box sets Limit to -1.0 for the component in that row.
            comp.Limit = -1.0f;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            USBManager.Instance.Save();
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void InputViewer_Click(object sender, RoutedEventArgs e)
        {
            // The viewer opens as a separate window without blocking the panel.
            new USBViewer().Show();
        }

        private void Condition_Click(object sender, RoutedEventArgs e)
        {
            USBComponent component = (sender as FrameworkElement).DataContext as USBComponent;
            // The window gets the component's Condition and the manager's InputNames.
            ProfileConditionWindow window =
                new ProfileConditionWindow(ComponentSource.USBSYS,
                component.Condition, USBManager.Instance.InputNames);

            // The main window is dimmed while the modal dialog is open; ShowDialog blocks, so
            // Fade(false) runs only after the dialog closes.
            MainWindow.Instance.Fade(true);
            window.Owner = MainWindow.Instance;
            window.ShowDialog();
            MainWindow.Instance.Fade(false);
        }

        private void Math_Click(object sender, RoutedEventArgs e)
        {
            USBComponent component = (sender as FrameworkElement).DataContext as USBComponent;
            // Set up the same way as the condition window, with the component's Math object
            // instead.
            ProfileMathWindow window =
                new ProfileMathWindow(component.Math, USBManager.Instance.InputNames, ComponentSource.USBSYS);

            MainWindow.Instance.Fade(true);
            window.Owner = MainWindow.Instance;
            window.ShowDialog();
            MainWindow.Instance.Fade(false);
        }

        private void Input_Changed(object sender, SelectionChangedEventArgs e)
        {


            // Every component is rechecked, not just the one changed. Constant becomes true when
            // Input_index points at the last entry of InputNames or beyond: with 5 names, index 4
            // gives true and index 3 gives false.
            foreach (USBComponent comp in USBManager.Instance.Components)
                comp.Constant = comp.Input_index >= USBManager.Instance.InputNames.Length - 1;
        }

        private void InstallVirtualHere(object sender, RoutedEventArgs e)
        {
            // Passes the installation on to VirtualHereManager.
            VirtualHereManager.InstallVirtualHere();
        }
    }
}
