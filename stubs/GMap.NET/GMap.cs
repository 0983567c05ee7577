// Stand-in for the GMap.NET map control (assembly GMap.NET.WindowsPresentation), which no package
// registry reachable here serves. It loads no map tiles: the control is a plain canvas that places
// each marker's shape, and draws each route, by a Web Mercator projection around its centre.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            this.Lat = lat;
            this.Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public struct RectLatLng
    {
        public RectLatLng(PointLatLng locationMiddle)
        {
            this.LocationMiddle = locationMiddle;
        }

        public PointLatLng LocationMiddle { get; }
    }

    public enum AccessMode
    {
        ServerAndCache
    }

    public class GMaps
    {
        public static GMaps Instance { get; } = new GMaps();

        /// <summary>
        /// Stored but unused in this stub; in the library it decides whether tiles come from the
        /// server, the cache or both.
        /// </summary>
        public AccessMode Mode { get; set; }
    }
}

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
    }

    public class BingMapProvider : GMapProvider
    {
        public static BingMapProvider Instance { get; } = new BingMapProvider();
    }
}

namespace GMap.NET.WindowsPresentation
{
    using GMap.NET.MapProviders;

    public class GMapControl : Canvas
    {
        private PointLatLng position;
        private double zoom = 2;

        public GMapControl()
        {
            this.ClipToBounds = true;
            this.Background = Brushes.LightSteelBlue;
            this.Markers.CollectionChanged += this.Markers_CollectionChanged;
            this.SizeChanged += (s, e) => this.Arrange();
        }

        public GMapProvider MapProvider { get; set; }

        /// <summary>
        /// Ignored in this stub; in the library, true lets the wheel zoom the map even when the
        /// pointer is over a marker.
        /// </summary>
        public bool IgnoreMarkerOnMouseWheel { get; set; }

        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        public PointLatLng Position
        {
            get { return this.position; }
            set { this.position = value; this.Arrange(); }
        }

        public PointLatLng CenterPosition
        {
            get { return this.Position; }
            set { this.Position = value; }
        }

        public double Zoom
        {
            get { return this.zoom; }
            set { this.zoom = System.Math.Max(2, System.Math.Min(20, value)); this.Arrange(); }
        }

        /// <summary>
        /// Only the middle, equal to Position, is set here; the library's rectangle also gives the
        /// visible area's corner and size.
        /// </summary>
        public RectLatLng ViewArea => new RectLatLng(this.position);

        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            this.Zoom += e.Delta > 0 ? 1 : -1;
            e.Handled = true;
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Children.Clear();
            }
            foreach (GMapMarker marker in e.OldItems?.Cast<GMapMarker>() ?? Enumerable.Empty<GMapMarker>())
            {
                marker.Map = null;
                this.Children.Remove(marker.Shape);
            }
            foreach (GMapMarker marker in e.NewItems?.Cast<GMapMarker>() ?? Enumerable.Empty<GMapMarker>())
            {
                marker.Map = this;
                if (marker.Shape != null && !this.Children.Contains(marker.Shape))
                {
                    this.Children.Add(marker.Shape);
                }
                this.Place(marker);
            }
        }

        private void Arrange()
        {
            foreach (GMapMarker marker in this.Markers)
            {
                this.Place(marker);
            }
        }

        internal void Place(GMapMarker marker)
        {
            if (marker.Shape == null)
            {
                return;
            }
            if (marker is GMapRoute route && marker.Shape is Path path)
            {
                var figure = new PathFigure { IsFilled = false, StartPoint = this.ToScreen(route.Points.FirstOrDefault()) };
                foreach (PointLatLng point in route.Points.Skip(1))
                {
                    figure.Segments.Add(new LineSegment(this.ToScreen(point), true));
                }
                path.Data = new PathGeometry(new[] { figure });
                return;
            }
            Point screen = this.ToScreen(marker.Position);
            SetLeft(marker.Shape, screen.X);
            SetTop(marker.Shape, screen.Y);
        }

        private Point ToScreen(PointLatLng point)
        {
            double scale = 256 * System.Math.Pow(2, this.zoom);
            Point centre = Project(this.position, scale);
            Point projected = Project(point, scale);
            return new Point(projected.X - centre.X + this.ActualWidth / 2, projected.Y - centre.Y + this.ActualHeight / 2);
        }

        private static Point Project(PointLatLng point, double scale)
        {
            double lat = System.Math.Max(-85, System.Math.Min(85, point.Lat)) * System.Math.PI / 180;
            double x = (point.Lng + 180) / 360 * scale;
            double y = (1 - System.Math.Log(System.Math.Tan(lat) + 1 / System.Math.Cos(lat)) / System.Math.PI) / 2 * scale;
            return new Point(x, y);
        }
    }

    public class GMapMarker
    {
        private PointLatLng position;

        public GMapMarker(PointLatLng pos)
        {
            this.position = pos;
        }

        internal GMapControl Map { get; set; }

        public UIElement Shape { get; set; }

        public PointLatLng Position
        {
            get { return this.position; }
            set { this.position = value; this.Map?.Place(this); }
        }
    }

    public class GMapRoute : GMapMarker
    {
        public GMapRoute(IEnumerable<PointLatLng> points)
            : base(points.FirstOrDefault())
        {
            this.Points = points.ToList();
            this.Shape = new Path { Stroke = Brushes.Blue, StrokeThickness = 2 };
        }

        public List<PointLatLng> Points { get; }
    }
}
