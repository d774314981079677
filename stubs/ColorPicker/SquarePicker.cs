// Stand-in for the ColorPicker library (not served by NuGet here): SquarePicker is a small
// working picker made of R, G and B sliders and a swatch, not the real colour square.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPicker {
    /// <summary>
    /// Picks a colour with three sliders (R, G, B) and shows it in a swatch.
    /// </summary>
    public class SquarePicker : UserControl {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(SquarePicker),
                new FrameworkPropertyMetadata(Colors.Black, (d, e) => ((SquarePicker)d).OnSelectedColorChanged()));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ColorChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SquarePicker));

        private readonly Slider[] sliders = new Slider[3];
        private readonly Rectangle swatch = new Rectangle { Fill = new SolidColorBrush(Colors.Black) };
        private bool updating;

        public SquarePicker() {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < 3; i++) {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, ToolTip = "RGB".Substring(i, 1) };
                sliders[i].ValueChanged += Slider_ValueChanged;
                Grid.SetRow(sliders[i], i + 1);
                grid.Children.Add(sliders[i]);
            }
            grid.Children.Add(swatch);
            Content = grid;
        }

        /// <summary>
        /// The colour picked; setting it moves the sliders.
        /// </summary>
        public Color SelectedColor {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Raised when SelectedColor changes.
        /// </summary>
        public event RoutedEventHandler ColorChanged {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (!updating)
                SelectedColor = Color.FromRgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value);
        }

        private void OnSelectedColorChanged() {
            Color c = SelectedColor;
            updating = true;
            sliders[0].Value = c.R;
            sliders[1].Value = c.G;
            sliders[2].Value = c.B;
            updating = false;
            swatch.Fill = new SolidColorBrush(c);
            RaiseEvent(new RoutedEventArgs(ColorChangedEvent, this));
        }
    }
}
