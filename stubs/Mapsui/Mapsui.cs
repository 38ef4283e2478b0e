// Stand-in for Mapsui 4 core (not served here): the map model the app builds (map, layers,
// features, styles, widgets, navigator/viewport, MRect, spherical-mercator projection).
// Geometry is the served NetTopologySuite. Nothing is drawn and no tile is fetched.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Mapsui.Animations;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace Mapsui
{
    public class MRect
    {
        public MRect(double minX, double minY, double maxX, double maxY)
        {
            MinX = Math.Min(minX, maxX);
            MinY = Math.Min(minY, maxY);
            MaxX = Math.Max(minX, maxX);
            MaxY = Math.Max(minY, maxY);
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
        public double CenterX => (MinX + MaxX) / 2;
        public double CenterY => (MinY + MaxY) / 2;

        public MRect Join(MRect other) =>
            other == null ? this : new MRect(Math.Min(MinX, other.MinX), Math.Min(MinY, other.MinY), Math.Max(MaxX, other.MaxX), Math.Max(MaxY, other.MaxY));

        public MRect Grow(double amount) => new MRect(MinX - amount, MinY - amount, MaxX + amount, MaxY + amount);

        public override string ToString() => $"[{MinX}, {MinY}, {MaxX}, {MaxY}]";
    }

    public interface IFeature
    {
        ICollection<IStyle> Styles { get; }
    }

    /// <summary>The visible part of the map: centre and resolution (map units per pixel) over a size in pixels.</summary>
    public record Viewport(double CenterX, double CenterY, double Resolution, double Width, double Height);

    public class Navigator
    {
        public Viewport Viewport { get; private set; } = new Viewport(0, 0, 78271.51696402048, 0, 0);

        public event EventHandler ViewportChanged;

        public void SetSize(double width, double height) => Set(Viewport with { Width = width, Height = height });

        // Animations are not played: every change takes effect at once.
        public void ZoomTo(double resolution, long duration = -1, Easing easing = null) => Set(Viewport with { Resolution = resolution });

        public void CenterOn(double x, double y, long duration = -1, Easing easing = null) => Set(Viewport with { CenterX = x, CenterY = y });

        public void ZoomToBox(MRect box, long duration = -1, Easing easing = null)
        {
            if (box == null)
            {
                return;
            }
            double resolution = Math.Max(box.Width / Math.Max(1, Viewport.Width), box.Height / Math.Max(1, Viewport.Height));
            Set(Viewport with { CenterX = box.CenterX, CenterY = box.CenterY, Resolution = resolution > 0 ? resolution : Viewport.Resolution });
        }

        private void Set(Viewport viewport)
        {
            Viewport = viewport;
            ViewportChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Map
    {
        public string CRS { get; set; }
        public IList<ILayer> Layers { get; } = new List<ILayer>();
        public ConcurrentQueue<IWidget> Widgets { get; } = new ConcurrentQueue<IWidget>();
        public Navigator Navigator { get; } = new Navigator();
    }
}

namespace Mapsui.Projections
{
    public static class SphericalMercator
    {
        private const double Radius = 6378137;

        public static (double x, double y) FromLonLat(double lon, double lat)
        {
            double x = Radius * lon * Math.PI / 180;
            double y = Radius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360));
            return (x, y);
        }
    }
}

namespace Mapsui.Animations
{
    public class Easing
    {
        private readonly Func<double, double> function;

        public Easing(Func<double, double> function)
        {
            this.function = function;
        }

        public static Easing CubicIn { get; } = new Easing(t => t * t * t);

        public double Ease(double t) => function(t);
    }
}

namespace Mapsui.Layers
{
    public interface ILayer
    {
        string Name { get; set; }
    }

    public class MemoryLayer : ILayer
    {
        public string Name { get; set; } = nameof(MemoryLayer);
        public IEnumerable<IFeature> Features { get; set; } = new List<IFeature>();
    }
}

namespace Mapsui.Styles
{
    public interface IStyle { }

    public class Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }

        public static Color Blue => new Color(0, 0, 255);
        public static Color Red => new Color(255, 0, 0);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public enum PenStyle
    {
        Solid,
        Dash,
        Dot,
    }

    public enum PenStrokeCap
    {
        Butt,
        Round,
        Square,
    }

    public class Pen
    {
        public Color Color { get; set; } = new Color(0, 0, 0);
        public double Width { get; set; } = 1;
        public PenStyle PenStyle { get; set; }
        public PenStrokeCap PenStrokeCap { get; set; }
    }

    public class VectorStyle : IStyle
    {
        public Pen Line { get; set; } = new Pen();
    }
}

namespace Mapsui.Widgets
{
    public interface IWidget
    {
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
    }

    public enum Alignment
    {
        Left,
        Center,
        Right,
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }
}

namespace Mapsui.Widgets.ScaleBar
{
    /// <summary>Shows how long a stretch of the screen is on the ground, for its map.</summary>
    public class ScaleBarWidget : IWidget
    {
        public ScaleBarWidget(Map map)
        {
            Map = map;
        }

        public Map Map { get; }
        public Alignment TextAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}

namespace Mapsui.Nts
{
    public class GeometryFeature : IFeature
    {
        public NetTopologySuite.Geometries.Geometry Geometry { get; set; }
        public ICollection<IStyle> Styles { get; } = new List<IStyle>();
    }
}

namespace Mapsui.Tiling
{
    public static class OpenStreetMap
    {
        /// <summary>A tile layer for the OpenStreetMap tiles; this stand-in never fetches any.</summary>
        public static Mapsui.Tiling.Layers.TileLayer CreateTileLayer(string userAgent = null) =>
            new Mapsui.Tiling.Layers.TileLayer { Name = "OpenStreetMap", UserAgent = userAgent };
    }
}

namespace Mapsui.Tiling.Layers
{
    public class TileLayer : ILayer
    {
        public string Name { get; set; }
        public string UserAgent { get; set; }
    }
}

// The app imports these namespaces without using anything from them.
namespace Mapsui.Nts.Extensions { internal static class NamespaceMarker { } }
namespace Mapsui.Rendering.Skia.SkiaStyles { internal static class NamespaceMarker { } }
namespace Mapsui.Utilities { internal static class NamespaceMarker { } }
