// Stand-in for SkiaSharp.Views.Forms (not served here): SKCanvasView as a plain Xamarin.Forms View.
// InvalidateSurface paints onto a real SkiaSharp raster surface of the view's size (its laid-out
// size, else its size request, in device pixels) and raises PaintSurface; the last painted picture
// stays in Snapshot.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The image of the last paint, for whatever shows the screen.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            // The surface has device pixels, as on a phone: the view's size times the screen's scaling factor.
            double scale = PixelScale();
            int width = (int)Math.Round((Width > 0 ? Width : WidthRequest) * scale);
            int height = (int)Math.Round((Height > 0 ? Height : HeightRequest) * scale);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                var old = Snapshot;
                Snapshot = surface.Snapshot();
                old?.Dispose();
            }
        }

        private static double PixelScale()
        {
            try
            {
                return Device.Info.ScalingFactor > 0 ? Device.Info.ScalingFactor : 1;
            }
            catch (InvalidOperationException)
            {
                // Forms.Init has not run (no screen): one pixel per unit.
                return 1;
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
