// Stand-in for the LiveCharts.Wpf library, written for this project (not the library itself).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The values of one series.</summary>
    public interface IChartValues : IList
    {
    }

    /// <summary>A list of values for a series; it tells the chart when it changes.</summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }

        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    /// <summary>What every series has: a title and its values.</summary>
    public interface ISeriesView
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
    }

    /// <summary>The series a chart shows.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}
