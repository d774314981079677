// Stand-in for the OxyPlot.Wpf library (not served by NuGet here): PlotView only holds
// the PlotModel and controller it is given; it draws nothing. Series and axes come from OxyPlot.Core.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf {
    /// <summary>
    /// Control that shows a PlotModel (here it only keeps it).
    /// </summary>
    public class PlotView : Control {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        /// <summary>
        /// The plot shown.
        /// </summary>
        public PlotModel Model {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// The mouse and key bindings of the plot.
        /// </summary>
        public IPlotController Controller { get; set; }
    }
}
