// Stand-in for the LiveCharts.Wpf library, written for this project (not the library itself).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// One chart axis. It is a FrameworkElement so that bindings on it see the chart's
    /// DataContext (the chart makes it a logical child).
    /// </summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            nameof(Labels), typeof(IList<string>), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null));

        /// <summary>Text for each position along the axis.</summary>
        public IList<string> Labels
        {
            get => (IList<string>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        /// <summary>Turns a value into the text shown for it.</summary>
        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }
    }

    /// <summary>The axes of one direction of a chart.</summary>
    public class AxesCollection : ObservableCollection<Axis>
    {
    }
}
