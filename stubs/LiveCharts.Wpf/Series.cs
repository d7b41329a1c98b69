// Stand-in for the LiveCharts.Wpf library, written for this project (not the library itself).
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>A series drawn as a line through its values.</summary>
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        /// <summary>Shape drawn at each point; null draws no points.</summary>
        public Geometry PointGeometry { get; set; }
    }

    /// <summary>Ready-made point shapes.</summary>
    public static class DefaultGeometries
    {
        /// <summary>A circle of radius 1 around (0,0), scaled when drawn.</summary>
        public static Geometry Circle { get; } = Freeze(new EllipseGeometry(new Point(0, 0), 1, 1));

        private static Geometry Freeze(Geometry geometry)
        {
            geometry.Freeze();
            return geometry;
        }
    }

    /// <summary>Where the chart puts its legend.</summary>
    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
    }
}
