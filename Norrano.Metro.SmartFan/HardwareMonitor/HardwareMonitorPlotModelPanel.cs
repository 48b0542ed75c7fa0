/*
 * Plots sensor readings as lines on WPF canvases. Add records one timestamp per call and sends
 * each reading through FindSeries, which creates a line and legend entry the first time it sees a
 * Type/Title key, and a chart the first time it sees a unit. Add then trims every line to the
 * shared sample window and calls Redraw. Redraw maps points onto each canvas: the x axis spans the
 * first to last shared timestamp, and the y axis is scaled to that chart's own highest value.
 * Redraw also runs whenever a canvas is resized, and all these methods touch WPF elements, so they
 * must run on the control's dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace Norrano.Metro.SmartFan.HardwareMonitor
{
    /// <summary>
    /// Line chart of sensor readings over time: one line per sensor, one chart per unit (RPM,
    /// degrees), each scaled to its own highest reading. It keeps the last VAL_MAX_SAMPLES
    /// samples.
    /// </summary>
    public class HardwareMonitorPlotModelPanel : UserControl
    {
        #region Fields
        /// <summary>
        /// The window is counted in accepted Add calls, not in time: with 120, the 121st call that
        /// carries data drops the oldest timestamp.
        /// </summary>
        private const int VAL_MAX_SAMPLES = 120;

        /// <summary>
        /// A new line takes its colour from the number of lines already created, so the ninth line
        /// reuses the first colour whatever its sensor is.
        /// </summary>
        private static readonly Brush[] m_lineBrushes = new Brush[]
        {
            Brushes.DodgerBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.Goldenrod,
            Brushes.MediumPurple, Brushes.Crimson, Brushes.Teal, Brushes.SaddleBrown
        };

        private readonly WrapPanel m_legendPanel;
        private readonly UniformGrid m_chartPanel;
        /// <summary>
        /// Keyed by "Type/Title"; each entry owns its polyline inside one chart's canvas and its
        /// text block in the legend.
        /// </summary>
        private readonly Dictionary<string, PlotSeries> m_series;
        /// <summary>
        /// Keyed by unit, with a null unit stored as the empty string, so all sensors without a
        /// unit share one chart.
        /// </summary>
        private readonly Dictionary<string, PlotChart> m_charts;
        /// <summary>
        /// One timestamp per accepted Add, oldest first; the first and last entries fix the x range
        /// of every chart.
        /// </summary>
        private readonly List<DateTime> m_sampleTimes;
        #endregion

        #region Constructors
        public HardwareMonitorPlotModelPanel()
        {
            DockPanel rootPanel = new DockPanel();

            m_legendPanel = new WrapPanel();
            // A single column stacks the charts vertically and gives each an equal share of the
            // height.
            m_chartPanel = new UniformGrid() { Columns = 1 };
            m_series = new Dictionary<string, PlotSeries>();
            m_charts = new Dictionary<string, PlotChart>();
            m_sampleTimes = new List<DateTime>();

            // The legend docks at the top; the chart grid is added last, so it fills the rest
            // because a DockPanel's last child fills by default.
            DockPanel.SetDock(m_legendPanel, Dock.Top);
            rootPanel.Children.Add(m_legendPanel);
            rootPanel.Children.Add(m_chartPanel);
            Content = rootPanel;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes every line and sample.
        /// </summary>
        public void Reset()
        {
            // Clearing m_series also makes colours start again from the first brush, and the next
            // Add rebuilds every chart.
            m_legendPanel.Children.Clear();
            m_chartPanel.Children.Clear();
            m_series.Clear();
            m_charts.Clear();
            m_sampleTimes.Clear();
        }

        /// <summary>
        /// Makes the lines of these sensors and plots their first sample.
        /// </summary>
        public bool Initialize(List<HardwareMonitoredData> newDatas, DateTime detectionTime)
        {
            // Initialize does not call Reset, so lines already present are kept and this sample is
            // simply appended.
            return Add(newDatas, detectionTime);
        }

        /// <summary>
        /// Adds one sample per sensor; a sensor not seen before gets a new line.
        /// </summary>
        public bool Add(List<HardwareMonitoredData> newDatas, DateTime detectionTime)
        {
            bool bRet = false;

            do
            {
                // An empty or null list returns false and records no timestamp, so it neither
                // advances nor shortens the window.
                if ((newDatas == null) || (newDatas.Count == 0))
                {
                    break;
                }

                // The timestamp is recorded once per call whatever the number of readings, and
                // equal timestamps from separate calls are both kept.
                m_sampleTimes.Add(detectionTime);
                foreach (HardwareMonitoredData newData in newDatas)
                {
                    PlotSeries series = FindSeries(newData);

                    // If one list holds the same key twice, both values get the same time, and the
                    // legend shows the later one.
                    series.Values.Add(new KeyValuePair<DateTime, float>(detectionTime, newData.Value));
                    // {1:0} rounds to whole units: a value of 45.6 with unit "RPM" shows as
                    // "<title>: 46 RPM".
                    series.Legend.Text = string.Format("{0}: {1:0} {2}", newData.Title, newData.Value, newData.Unit);
                }

                // Samples older than the window are dropped from every line.
                if (m_sampleTimes.Count > VAL_MAX_SAMPLES)
                {
                    // Drops exactly the surplus from the front: with 121 timestamps, one is
                    // removed and 120 remain.
                    m_sampleTimes.RemoveRange(0, m_sampleTimes.Count - VAL_MAX_SAMPLES);
                    foreach (PlotSeries series in m_series.Values)
                    {
                        // Points are trimmed by time, not by count, so a line that missed calls
                        // keeps only values at or after the new oldest time. A line whose values
                        // all fall before it stays in its chart, empty.
                        series.Values.RemoveAll(value => value.Key < m_sampleTimes[0]);
                    }
                }

                // Every chart is rebuilt on each call, not only the charts that received new
                // values.
                Redraw();
                bRet = true;
            } while (false);

            return bRet;
        }

        private PlotSeries FindSeries(HardwareMonitoredData newData)
        {
            PlotSeries series = null;
            PlotChart chart = null;
            // DeviceUUID is not in the key, so two devices reporting the same type and title share
            // one line, while one title under two types gives two lines.
            string seriesKey = newData.Type + "/" + newData.Title;
            string unit = newData.Unit ?? string.Empty;
            // The brush is picked before the lookup but used only for a new series, whose position
            // equals the current count.
            Brush lineBrush = m_lineBrushes[m_series.Count % m_lineBrushes.Length];

            if (m_series.TryGetValue(seriesKey, out series))
            {
                return series;
            }

            if (!m_charts.TryGetValue(unit, out chart))
            {
                // ClipToBounds keeps any point drawn outside the canvas from spilling over the
                // border or the other charts.
                chart = new PlotChart() { Unit = unit, Area = new Canvas() { ClipToBounds = true }, Header = new TextBlock() };

                DockPanel chartDock = new DockPanel() { Margin = new Thickness(4) };
                DockPanel.SetDock(chart.Header, Dock.Top);
                chartDock.Children.Add(chart.Header);
                chartDock.Children.Add(new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = chart.Area });
                // ActualWidth and ActualHeight are zero until layout has run, so the first Redraw
                // after a chart is created collapses its points. This handler redraws once the
                // real size is known.
                chart.Area.SizeChanged += (sender, e) => Redraw();

                m_charts.Add(unit, chart);
                // Charts appear in the grid in the order their units were first seen.
                m_chartPanel.Children.Add(chartDock);
            }

            series = new PlotSeries()
            {
                Chart = chart,
                Values = new List<KeyValuePair<DateTime, float>>(),
                Line = new Polyline() { Stroke = lineBrush, StrokeThickness = 2 },
                Legend = new TextBlock() { Foreground = lineBrush, Margin = new Thickness(4, 0, 12, 0) }
            };

            chart.Area.Children.Add(series.Line);
            m_legendPanel.Children.Add(series.Legend);
            m_series.Add(seriesKey, series);

            return series;
        }

        private void Redraw()
        {
            // Without this guard, a resize after Reset would index an empty timestamp list.
            if (m_sampleTimes.Count == 0)
            {
                return;
            }

            // The span is floored at one second to avoid dividing by zero when there is a single
            // sample or all timestamps are equal; a lone sample then plots at x = 0.
            double timeSpan = Math.Max((m_sampleTimes[m_sampleTimes.Count - 1] - m_sampleTimes[0]).TotalSeconds, 1);

            foreach (PlotChart chart in m_charts.Values)
            {
                List<PlotSeries> chartSeries = m_series.Values.Where(series => series.Chart == chart).ToList();
                // DefaultIfEmpty(0) stops Max from throwing when every value of a chart has been
                // trimmed away.
                float maxValue = chartSeries.SelectMany(series => series.Values).Select(value => value.Value).DefaultIfEmpty(0).Max();
                // This adds 10% headroom: a maximum of 2000 gives a range of 2200. A maximum of
                // zero or less gives a range of 1, so negative readings fall below the canvas and
                // are clipped.
                double valueRange = (maxValue > 0) ? maxValue * 1.1 : 1;
                double width = chart.Area.ActualWidth;
                double height = chart.Area.ActualHeight;

                // For example, "RPM (0 - 2200)"; the header shows the range after headroom, not
                // the raw maximum.
                chart.Header.Text = string.Format("{0} (0 - {1:0})", chart.Unit, valueRange);
                foreach (PlotSeries series in chartSeries)
                {
                    PointCollection linePoints = new PointCollection();

                    foreach (KeyValuePair<DateTime, float> value in series.Values)
                    {
                        // The y value is inverted because canvas y grows downward. Example: width
                        // 300 and a span of 60 s put a sample at 30 s on x = 150; a value of 1100
                        // in a range of 2200 at height 200 lands on y = 100.
                        linePoints.Add(new Point((value.Key - m_sampleTimes[0]).TotalSeconds / timeSpan * width,
                                                 height - (value.Value / valueRange * height)));
                    }

                    // A new PointCollection is assigned on each redraw rather than changing the
                    // old one.
                    series.Line.Points = linePoints;
                }
            }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// The chart of one unit.
        /// </summary>
        private class PlotChart
        {
            public string Unit;
            public Canvas Area;
            public TextBlock Header;
        }

        /// <summary>
        /// The line of one sensor.
        /// </summary>
        private class PlotSeries
        {
            /// <summary>
            /// Redraw groups lines into charts by comparing this reference.
            /// </summary>
            public PlotChart Chart;
            public List<KeyValuePair<DateTime, float>> Values;
            public Polyline Line;
            public TextBlock Legend;
        }
        #endregion
    }
}
