// Stand-in for the LiveCharts.Wpf library, written for this project (not the library itself).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A plain line chart: each series is drawn as a polyline scaled to the control, with the
    /// series titles as a legend. It redraws when the series or their values change.
    /// </summary>
    public class CartesianChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnSeriesChanged((SeriesCollection)e.OldValue, (SeriesCollection)e.NewValue)));

        /// <summary>
        /// AxisX is never read when drawing, so an X axis's title and labels have no effect here,
        /// unlike in LiveCharts, which shows them.
        /// </summary>
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(
            nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnAxesChanged((AxesCollection)e.OldValue, (AxesCollection)e.NewValue)));

        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(
            nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnAxesChanged((AxesCollection)e.OldValue, (AxesCollection)e.NewValue)));

        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(
            nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart),
            new FrameworkPropertyMetadata(LegendLocation.None, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange, Brushes.MediumPurple };

        // The value lists currently watched for changes.
        private readonly List<INotifyCollectionChanged> watchedValues = new List<INotifyCollectionChanged>();

        public CartesianChart()
        {
            // Each chart gets its own axis lists, so XAML can add axes to them.
            SetValue(AxisXProperty, new AxesCollection());
            SetValue(AxisYProperty, new AxesCollection());
        }

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX
        {
            get => (AxesCollection)GetValue(AxisXProperty);
            set => SetValue(AxisXProperty, value);
        }

        public AxesCollection AxisY
        {
            get => (AxesCollection)GetValue(AxisYProperty);
            set => SetValue(AxisYProperty, value);
        }

        public LegendLocation LegendLocation
        {
            get => (LegendLocation)GetValue(LegendLocationProperty);
            set => SetValue(LegendLocationProperty, value);
        }

        // The axes are logical children, so their bindings use this chart's DataContext.
        protected override IEnumerator LogicalChildren =>
            (AxisX ?? Enumerable.Empty<Axis>()).Concat(AxisY ?? Enumerable.Empty<Axis>()).ToList().GetEnumerator();

        private void OnAxesChanged(AxesCollection oldAxes, AxesCollection newAxes)
        {
            if (oldAxes != null)
            {
                oldAxes.CollectionChanged -= OnAxesCollectionChanged;
                foreach (Axis axis in oldAxes) RemoveLogicalChild(axis);
            }
            if (newAxes != null)
            {
                newAxes.CollectionChanged += OnAxesCollectionChanged;
                foreach (Axis axis in newAxes) AddLogicalChild(axis);
            }
        }

        private void OnAxesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (Axis axis in e.OldItems) RemoveLogicalChild(axis);
            if (e.NewItems != null) foreach (Axis axis in e.NewItems) AddLogicalChild(axis);
            InvalidateVisual();
        }

        private void OnSeriesChanged(SeriesCollection oldSeries, SeriesCollection newSeries)
        {
            if (oldSeries != null) oldSeries.CollectionChanged -= OnSeriesCollectionChanged;
            if (newSeries != null) newSeries.CollectionChanged += OnSeriesCollectionChanged;
            OnSeriesCollectionChanged(null, null);
        }

        // Re-watches the values of every series and redraws.
        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var values in watchedValues) values.CollectionChanged -= OnValuesChanged;
            watchedValues.Clear();
            foreach (var values in (Series ?? new SeriesCollection()).Select(s => s?.Values).OfType<INotifyCollectionChanged>())
            {
                values.CollectionChanged += OnValuesChanged;
                watchedValues.Add(values);
            }
            InvalidateVisual();
        }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

        /// <summary>
        /// Only the two axis lines, one label for the largest value, plain polylines and a text
        /// legend are drawn. LiveCharts also draws axis separators and labels along both axes,
        /// shows tooltips on hover and animates changes, and this stub does none of these.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var series = (Series ?? new SeriesCollection()).Where(s => s?.Values != null).ToList();
            var lines = series.Select(s => s.Values.Cast<object>().Select(ToDouble).ToList()).ToList();
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double legendHeight = LegendLocation == LegendLocation.None || series.Count == 0 ? 0 : 20;
            double top = LegendLocation == LegendLocation.Top ? legendHeight : 0;
            double width = ActualWidth - 40, height = ActualHeight - legendHeight - 20;
            if (width <= 0 || height <= 0) return;
            var plot = new Rect(30, top + 10, width, height);

            // Axis lines; the largest value is labeled with the Y axis formatter.
            var axisPen = new Pen(Brushes.Gray, 1);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
            var all = lines.SelectMany(v => v).ToList();
            double min = all.Count > 0 ? System.Math.Min(0, all.Min()) : 0;
            double max = all.Count > 0 ? all.Max() : 1;
            if (max <= min) max = min + 1;
            // Of the Y axes, only the first one's LabelFormatter is used, and only for the label
            // of the largest value. The axis's title and any set range are ignored.
            var formatter = AxisY?.FirstOrDefault()?.LabelFormatter;
            dc.DrawText(MakeText(formatter != null ? formatter(max) : max.ToString("N0", CultureInfo.CurrentCulture), Brushes.Gray, pixelsPerDip),
                new Point(plot.Left + 4, plot.Top - 10));

            for (int i = 0; i < lines.Count; i++)
            {
                var values = lines[i];
                var brush = Palette[i % Palette.Length];
                var pen = new Pen(brush, 2);
                Point? previous = null;
                for (int j = 0; j < values.Count; j++)
                {
                    double x = values.Count == 1 ? plot.Left : plot.Left + plot.Width * j / (values.Count - 1);
                    double y = plot.Bottom - plot.Height * (values[j] - min) / (max - min);
                    var point = new Point(x, y);
                    if (previous.HasValue) dc.DrawLine(pen, previous.Value, point);
                    if (series[i] is LineSeries line && line.PointGeometry != null)
                    {
                        dc.PushTransform(new MatrixTransform(3, 0, 0, 3, x, y));
                        dc.DrawGeometry(Brushes.White, new Pen(brush, 0.5), line.PointGeometry);
                        dc.Pop();
                    }
                    previous = point;
                }
            }

            if (legendHeight > 0)
            {
                // The legend is only each series title written in its palette colour. LiveCharts'
                // default legend draws a marker shape beside each title.
                double legendY = LegendLocation == LegendLocation.Top ? 2 : ActualHeight - legendHeight + 2;
                double legendX = plot.Left;
                for (int i = 0; i < series.Count; i++)
                {
                    var text = MakeText(series[i].Title ?? string.Empty, Palette[i % Palette.Length], pixelsPerDip);
                    dc.DrawText(text, new Point(legendX, legendY));
                    legendX += text.Width + 16;
                }
            }
        }

        private static double ToDouble(object value)
        {
            try { return System.Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch (System.Exception e) when (e is System.FormatException || e is System.InvalidCastException || e is System.OverflowException) { return 0; }
        }

        private FormattedText MakeText(string text, Brush brush, double pixelsPerDip) =>
            new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, brush, pixelsPerDip);
    }
}
