/*
 * Shows live profile values in two grids and a scrolling line chart, and starts or stops telemetry
 * recording. Outside the designer, a DispatcherTimer ticks 20 times per second and reads
 * ProfileManager. It copies outputs and inputs by index into DashboardRow items, whose change
 * notifications refresh the bound cells. It also drives the attitude indicator and, while in game,
 * pushes the selected signal into a fixed-length OxyPlot series. ResetGrid rebuilds the rows and
 * chart choices from the plugin input names and the OutputType enum, so the indexes the timer
 * writes to line up with ProfileManager's.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using YawGEAPI;
using ValraRa.Enums;

namespace ValraRa.Controls

{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl, INotifyPropertyChanged
    {
        private enum DashboardType
        {
            INPUTS, OUTPUTS
        }
        /// <summary>
        /// One key/value row. Both setters raise PropertyChanged with the caller's property name,
        /// so a bound cell updates every time timer_Tick writes Value, even if the value is
        /// unchanged.
        /// </summary>
        public class DashboardRow : INotifyPropertyChanged
        {
            string _key;
            float _value;
            public string Key
            {
                get => _key;
                set { _key = value; OnPropertyChanged(); }
            }
            public float Value
            {
                get => _value;
                set { _value = value; OnPropertyChanged(); }
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string? name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// ResetGrid clears these seven rows and adds one unnamed-value row per plugin input name,
        /// so row i is the one that timer_Tick fills from GetInput(i).
        /// </summary>
        public ObservableCollection<DashboardRow> InputGridData { get; private set; } = new ObservableCollection<DashboardRow>() { 
                new DashboardRow() { Key="Pitch", Value=243.0f },
                new DashboardRow() { Key="Yaw", Value=233.0f },
                new DashboardRow() { Key="Speed", Value=2233.0f },
                new DashboardRow() { Key="Roll", Value=22.433f },
                new DashboardRow() { Key="Input12", Value=2.344f },
                new DashboardRow() { Key="Input13", Value=3.423f },
                new DashboardRow() { Key="Input14", Value=2f },
        };
        /// <summary>
        /// ResetGrid refills this with one row per OutputType name, and timer_Tick writes
        /// GetOutput(i) into row i.
        /// </summary>
        public ObservableCollection<DashboardRow> OutputGridData { get; private set; } = new ObservableCollection<DashboardRow>() {
                new DashboardRow() { Key="Pitch", Value=243.0f },
                new DashboardRow() { Key="Yaw", Value=233.0f },
                new DashboardRow() { Key="Speed", Value=2233.0f },
                new DashboardRow() { Key="Roll", Value=22.433f },
                new DashboardRow() { Key="Input12", Value=2.344f },
                new DashboardRow() { Key="Input13", Value=3.423f },
                new DashboardRow() { Key="Input14", Value=2f },
        };
        /// <summary>
        /// ChangeInputs resets this instance through a null-conditional call, so nothing happens
        /// while it is unset.
        /// </summary>
        public static Dashboard WINDOW { get; internal set; }
        /// <summary>
        /// The chart's only line. The constructor seeds it with 100 points, and each in-game tick
        /// adds one and removes one, so it keeps 100 samples, which is 5 seconds at 20 ticks per
        /// second.
        /// </summary>
        LineSeries series;
        public PlotModel Model { get; private set; }
        PlotModel plot;

        /// <summary>
        /// The first three entries map to outputs 0–2 and the rest to plugin inputs. timer_Tick
        /// uses index i &lt; 3 as GetOutput(i), otherwise GetInput(i - 3). ResetGrid replaces the
        /// whole list and raises the notice by name, because this setter does not notify.
        /// </summary>
        public List<string> ChartCombo { get; set; } = new List<string>();
        private bool _telemetry;

        /// <summary>
        /// True while a telemetry file is open. Telemetry_Click sets it and StopTelemetry clears
        /// it.
        /// </summary>
        public bool Telemetry { get => _telemetry;
            set { 
                _telemetry = value; OnPropertyChanged();
            } }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Dashboard()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties: the grid
            // collections, Model, ChartCombo and Telemetry.
            this.DataContext = this;
            //If designer not loaded timer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            { 
                var timer = new DispatcherTimer();
                // 0.05 s gives 20 ticks per second. The chart's x value sampleIndex/20.0 relies on
                // this rate to count seconds.
                timer.Interval = TimeSpan.FromSeconds(0.05);
                timer.Tick += timer_Tick;
                timer.Start();
            }
            

            plot = new PlotModel { Title = "Pitch" };
            series = new LineSeries
            {
                Title = "Pitch",
                MarkerType = MarkerType.None,
                Color = OxyColor.Parse("#37E5DB"),
            };
            // The 100 seed points at (0,0) give the first RemoveAt(0) in timer_Tick a point to
            // drop and fix the window length from the start.
            for (int i = 0; i < 100; i++) series.Points.Add(new DataPoint(0, 0));
            plot.Series.Add(series);

            // Bottom axis for time in seconds, with a gridline every second. It cannot be zoomed,
            // so the mouse wheel only zooms the left axis.
            plot.Axes.Add(new LinearAxis()
            {
                MinorStep = 0.1,
                IsAxisVisible = true,
                AxislineColor = OxyColors.White,
                TicklineColor = OxyColors.White,
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.DarkGray,
                MajorStep = 1,
                IsZoomEnabled = false,
            });
            // Value axis, starting at ±30 with major lines every 10. It can be zoomed with the
            // mouse wheel bound below.
            plot.Axes.Add(new LinearAxis()
            {
                IsAxisVisible = true,
                AxislineColor = OxyColors.White,
                Position = OxyPlot.Axes.AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.DarkGray,
                Minimum = -30,
                IsZoomEnabled = true,
                Maximum = 30,
                MinorStep = 5,
                MajorStep = 10,
            });

            // Attach the controller to the plot view

            var controller = new PlotController();
            plotView.Controller = controller;


            controller.BindMouseWheel(OxyPlot.PlotCommands.ZoomWheel);

            this.Model = plot;
            plot.PlotAreaBorderColor = OxyColors.White;
            plot.SubtitleColor = OxyColors.White;
            plot.TextColor = OxyColors.White;
        }
        /// <summary>
        /// Sample counter for the chart's x value. It only advances while in game.
        /// </summary>
        int sampleIndex = 0;
        /// <summary>
        /// Refreshes both grids every tick but extends the chart only in game. It returns at once
        /// while the control is hidden, so no row or chart work happens off screen.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            //Prevent lag if not visible
            if (!IsVisible) return;

            // Uses outputs 1 and 2, which ChartCombo labels Output_Pitch and Output_Roll. Both are
            // truncated to int, and the second is negated before it is passed on.
            indicator.SetAttitude((int)ProfileManager.Instance.GetOutput(1), (int)-ProfileManager.Instance.GetOutput(2));
            for (int i = 0; i < ProfileManager.Instance.GetOutputLength(); i++)
            {
                OutputGridData[i].Value = ProfileManager.Instance.GetOutput(i); 
            }
            for(int i=0;i<ProfileManager.Instance.GetInputLength();i++)
            {
                // Inputs beyond the rows built by ResetGrid are skipped by the Count check.
                if(i< InputGridData.Count) InputGridData[i].Value = ProfileManager.Instance.GetInput(i);
            }
            // Out of game, both the series and sampleIndex stay frozen, so the x values continue
            // from where they stopped.
            if (MainWindow.Instance.InGame)
            {
                float val = 0;
                // With nothing selected, val stays 0 and the chart draws a flat zero line.
                if (chartInput.SelectedIndex != -1)
                {
                    // Example: with two plugin inputs, ChartCombo has five entries; index 4 reads
                    // GetInput(1).
                    if (chartInput.SelectedIndex < 3)
                    {
                        val = ProfileManager.Instance.GetOutput(chartInput.SelectedIndex);
                    }
                    else
                    {
                        val = ProfileManager.Instance.GetInput(chartInput.SelectedIndex - 3);
                    }
                }


                // At sampleIndex = 100 the new point sits at x = 5.0 s. Values are rounded to 3
                // decimals.
                series.Points.Add(new DataPoint(sampleIndex/20.0, MathF.Round(val,3)));
                series.Points.RemoveAt(0);
                sampleIndex++;
                plot.Axes[0].Minimum = plot.Axes[0].Maximum - 5;
                // Passing true makes OxyPlot re-read the changed Points before redrawing.
                plot.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// Rebuilds the rows here and on the static WINDOW instance, so both dashboards follow a
        /// change of inputs.
        /// </summary>
        public void ChangeInputs()
        {
            ResetGrid();
            WINDOW?.ResetGrid();
        }

        public void StopTelemetry()
        {
            Telemetry = false;
            YawController.Instance.SetTelemetryStream(null);
        }

        /// <summary>
        /// Both collections are emptied first. If the plugin returns null names, the input grid
        /// stays empty and ChartCombo keeps its previous list. Example: two names give two input
        /// rows and five chart entries.
        /// </summary>
        public void ResetGrid()
        {
            Debug.WriteLine("Update dashboard");
            InputGridData.Clear();
            OutputGridData.Clear();
            string[] inNames = ProfileManager.Instance.GetPluginInputNames();
            if(inNames!=null)
            {
                ChartCombo = new List<string>();
                ChartCombo.AddRange(new string[] { "Output_Yaw", "Output_Pitch", "Output_Roll" });
                ChartCombo.AddRange(inNames);
                OnPropertyChanged("ChartCombo");
                for (int i = 0; i < inNames.Length; i++)
                {
                    InputGridData.Add(new DashboardRow()
                    {
                        Key = inNames[i],
                    });
                }

            }
            // Enum.GetNames returns the names ordered by underlying value, and that order decides
            // which output index each row shows.
            for (int i = 0; i < Enum.GetNames(typeof(OutputType)).Length; i++)
            {
                OutputGridData.Add(new DashboardRow()
                {
                    Key = Enum.GetNames(typeof(OutputType))[i]
                });
            }
        }

        /// <summary>
        /// Toggles recording based on YawController's shouldWriteTelemetry flag rather than on the
        /// Telemetry property. Starting requires being in game; otherwise a warning is shown and
        /// nothing changes. A cancelled save dialog leaves Telemetry false.
        /// </summary>
        private void Telemetry_Click(object sender, RoutedEventArgs e)
        {
            if(!YawController.Instance.shouldWriteTelemetry)
            {
                if (!MainWindow.Instance.InGame)
                {
                    MainWindow.ShowNotification(NotificationType.Warning, LanguageDatabase.GetString("notingame"));
                    return;
                }
                using var dialog = new System.Windows.Forms.SaveFileDialog();
                // The current local date and time is run through Helpers.StringToFilename before
                // it is used as the suggested file name.
                dialog.FileName = Helpers.StringToFilename("YawGETelemetry_" + DateTime.Now.ToString() + ".csv");
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Telemetry = true;
                    YawController.Instance.SetTelemetryStream(dialog.OpenFile());

                }
            } else StopTelemetry();
        }
    }
}
