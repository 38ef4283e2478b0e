// Stand-in for SkiaSharp.Extended.Svg's SKSvg (package SkiaSharp.Svg, not served here): hands the
// parsing and drawing on to the served Svg.Skia, and scales the picture to the canvas size given.
using System.IO;
using SkiaSharp;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private readonly SKSize canvasSize;

        public SKSvg(SKSize canvasSize)
        {
            this.canvasSize = canvasSize;
        }

        public SKPicture Picture { get; private set; }

        public SKPicture Load(Stream stream)
        {
            var svg = new global::Svg.Skia.SKSvg();
            SKPicture loaded = svg.Load(stream);
            if (loaded == null)
            {
                return Picture = null;
            }
            SKRect bounds = loaded.CullRect;
            using (var recorder = new SKPictureRecorder())
            {
                SKCanvas canvas = recorder.BeginRecording(new SKRect(0, 0, canvasSize.Width, canvasSize.Height));
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    canvas.Scale(canvasSize.Width / bounds.Width, canvasSize.Height / bounds.Height);
                    canvas.Translate(-bounds.Left, -bounds.Top);
                }
                canvas.DrawPicture(loaded);
                Picture = recorder.EndRecording();
            }
            svg.Dispose();
            return Picture;
        }
    }
}
