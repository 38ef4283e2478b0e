/*
 * Renders a gauge dashboard with SkiaSharp: two large arcs filled in proportion to the model's
 * PowerLeft and PowerRight, a centered speed and level readout, two small arcs for battery and
 * temperature, plus SVG icons and a logo. OnPaintSurface moves the origin to the screen center and
 * scales it, so every draw method works in fixed units around (0,0). It then calls the draw
 * methods in a set order. The gauge methods store their arc paths in properties, and later steps
 * read those paths to place icons, indicator lines and gradients, so the paths must be rebuilt
 * earlier in the same pass. Setting GaugeModel schedules a repaint.
 */
using System.IO;
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using SydeLio.Models;
using SKSvg = SkiaSharp.Extended.Svg.SKSvg;

namespace SydeLio.Controls
{
    /// <summary>
    /// All drawing happens in OnPaintSurface. The public properties below only hold what the most
    /// recent paint pass produced.
    /// </summary>
    public class GaugeView : SKCanvasView
    {
        public GaugeView()
        {
            // Display density is read once, at construction. OnPaintSurface divides the canvas
            // pixel width by it to get a density-independent width for scaling.
            Ratio = (float)DeviceDisplay.MainDisplayInfo.Density;
        }

        SKTypeface TypefaceLight => GetTypeface("DINNextLTPro-LightCondensed.ttf");
        /// <summary>
        /// Shared stroke for every small indicator polyline: white at alpha 100 of 255, 2 units
        /// wide.
        /// </summary>
        SKPaint GrayLinePaint { get; set; } = new SKPaint
        {
            IsAntialias = true,
            Color = new SKColor(255, 255, 255, 100),
            StrokeWidth = 2,
            Style = SKPaintStyle.Stroke
        };

        /// <summary>
        /// The default GaugeModel instance is created once, when this static field is initialised,
        /// so every view that never sets the property shares that same object.
        /// </summary>
        public static readonly BindableProperty GaugeModelProperty = BindableProperty.Create("GaugeModel", typeof(GaugeModel), typeof(GaugeView), new GaugeModel(), BindingMode.OneWay);
        public GaugeModel GaugeModel
        {
            get => (GaugeModel)GetValue(GaugeModelProperty);
            set => SetValue(GaugeModelProperty, value);
        }

        /// <summary>
        /// Assigned at the start of each paint. DrawLeftGaugeColor and DrawRightGaugeColor draw
        /// through this property rather than a parameter, so they only work during a paint pass.
        /// </summary>
        public SKCanvas Canvas
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt by DrawLeftGauge on each pass that draws the main gauges. DrawIcons uses its
        /// bounds to place the icon above the arc, and DrawLeftGaugeColor uses them for its
        /// gradient.
        /// </summary>
        public SKPath LeftGaugePath
        {
            get;
            private set;
        }

        /// <summary>
        /// The square, in scaled units around the origin, that holds both main arcs and their
        /// colored fills.
        /// </summary>
        public SKRect MainRect
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt by DrawRightGauge. DrawIcons and DrawRightGaugeColor read its bounds in the same
        /// pass.
        /// </summary>
        public SKPath RightGaugePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt by DrawTempGauge. Its bounds anchor the temperature icon and text, and the icon
        /// DrawIcons places above the left gauge.
        /// </summary>
        public SKPath TempPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt by DrawBatteryGauge. Its right edge sets the x position of both the battery icon
        /// and the icon above the right gauge.
        /// </summary>
        public SKPath BatteryPath
        {
            get;
            private set;
        }

        public float Ratio
        {
            get;
            private set;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            // Canvas is stored before any helper runs, because the fill methods draw through the
            // property.
            Canvas = e.Surface.Canvas;
            int width = e.Info.Width;
            int height = e.Info.Height;
            Canvas.Clear();

            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.Transparent,
            };

            // Rescale Density for particular size of screen
            float displayWidth = (float)DeviceDisplay.MainDisplayInfo.Width;
            float displayHeight = (float)DeviceDisplay.MainDisplayInfo.Height;
            // Example: width 1080 px, display width 1080 and Ratio 3. Then density = 360 and scale
            // = 1 × 3 × 1.14 × (360 / 375) ≈ 3.28, so one drawing unit covers about 3.28 pixels.
            float density = width / Ratio;
            float scale = width / displayWidth * 1.0f * Ratio * 1.14f * (density / 375f);

            // In landscape the height drives the scale instead, with a larger 2.2 factor, so the
            // dial fits the shorter side.
            if (width > height)
            {
                density = height / Ratio;
                scale = height / displayHeight * 1.0f * Ratio * 2.2f * (density / 375f);
            }

            var rect = new SKRect(0, 0, width, height);
            Canvas.DrawRect(rect, paint);
            Canvas.Save();
            // The origin moves to the canvas center, raised by 0.14 × density pixels (about 50 px
            // at density 360). All coordinates below are relative to this point.
            Canvas.Translate(width / 2, height / 2 - 0.14f * density);
            Canvas.Scale(scale);

            // Both rectangles are in the scaled unit space centered on the origin.
            MainRect = new SKRect(-130, -130, 130, 130);
            SKRect smallGaugeRect = new SKRect(-185, -145, 185, 185);
            MainRect.Inflate(-10, -10);
            // smallGaugeRect becomes (-175, -135, 175, 175). It is wider than tall and its center
            // sits at y = 20, so the small arcs are elliptical segments below the main dial.
            smallGaugeRect.Inflate(-10, -10);

            // When DrawMainGauges is false, LeftGaugePath and RightGaugePath are not rebuilt in
            // this pass. DrawIcons and the fill step skip them under the same flag.
            if (GaugeModel.DrawMainGauges)
            {
                DrawLeftGauge(Canvas, MainRect);
                DrawRightGauge(Canvas, MainRect);
            }

            DrawSpeedText(Canvas, MainRect);

            // Both small gauges must run before DrawIcons, which reads TempPath and BatteryPath
            // for positioning.
            DrawTempGauge(Canvas, smallGaugeRect);

            DrawBatteryGauge(Canvas, smallGaugeRect);

            DrawIcons(Canvas);

            // Fills are drawn last, so they sit on top of the gray tracks, text and icons. They
            // also need the paths built earlier in this pass for their gradient endpoints.
            if (GaugeModel.DrawMainGauges)
            {
                DrawLeftGaugeColor(GaugeModel.PowerLeft);
                DrawRightGaugeColor(GaugeModel.PowerRight);
            }
        }

        /// <summary>
        /// Icon positions come from the gauge paths' bounds. The icon above the right gauge reuses
        /// the battery icon's x, and the icon above the left gauge reuses the temperature text's
        /// left edge.
        /// </summary>
        void DrawIcons(SKCanvas canvas)
        {
            if (GaugeModel.DrawMainGauges)
            {
                SKSvg elecSvg = LoadSvg("ep_icon.svg");
                using (SKPaint paint = new SKPaint())
                {
                    // SrcIn with a white color at alpha 50 replaces every color in the SVG while
                    // keeping its coverage, so the icon renders as a faint white silhouette.
                    paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor(255, 255, 255, 50), SKBlendMode.SrcIn);
                    canvas.DrawPicture(
                        elecSvg.Picture, 
                        new SKPoint(
                            BatteryPath.Bounds.Right - 30, 
                            RightGaugePath.Bounds.Top - 5),
                        paint);
                }

                SKSvg hpSvg = LoadSvg("hp_icon.svg");
                using (SKPaint paint = new SKPaint())
                {
                    paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor(255, 255, 255, 50), SKBlendMode.SrcIn);
                    canvas.DrawPicture(
                        hpSvg.Picture, 
                        new SKPoint(
                            TempPath.Bounds.Left, 
                            LeftGaugePath.Bounds.Top - 5),
                        paint);
                }
            }

            // SKRect.Empty has MidX and MidY of 0, so the 50-unit logo's top-left lands at (-25,
            // -165). That centers it horizontally above the main arcs.
            var center = SKRect.Empty;
            SKSvg logoSvg = LoadSvg("garvevo_logo.svg", 50);
            using (SKPaint paint = new SKPaint())
            {
                canvas.DrawPicture(
                    logoSvg.Picture,
                    new SKPoint(
                        center.MidX - 25,
                        center.MidY - 165),
                    paint);
            }
        }

        /// <summary>
        /// The speed, the "km/h" label and the level value are each centered horizontally on x = 0,
        /// using the text bounds measured just before each is drawn.
        /// </summary>
        void DrawSpeedText(SKCanvas canvas, SKRect rect)
        {
            var typefaceBold = GetTypeface("DINNextLTPro-BoldCondensed.ttf");
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                Typeface = typefaceBold
            };

            var center = SKRect.Empty;
            paint.TextSize = 160;
            // MeasureText writes the text's bounds into center, relative to a baseline at the
            // origin. Negating MidX shifts the start so the text's middle falls on x = 0.
            paint.MeasureText(GaugeModel.Speed.ToString(), ref center);
            var textX = -1 * center.MidX;
            // The baseline is MidY + 100. For a glyph box from y = -110 to 0, MidY is -55, so the
            // baseline is at 45.
            var textY = center.MidY + 100;
            canvas.DrawText(GaugeModel.Speed.ToString(), textX, textY, paint);

            SKPaint paintKmH = new SKPaint
            {
                IsAntialias = true,
                Color = new SKColor(255, 255, 255, 40),
                Typeface = TypefaceLight
            };
            paintKmH.TextSize = 30;
            // The same rect is reused: each MeasureText call overwrites it with the bounds of the
            // new string.
            paintKmH.MeasureText("km/h", ref center);
            var KmX = -1 * center.MidX;
            // Subtracting MidY puts the label's vertical center at y = 85. The level value below
            // uses the same rule with 200.
            var KmY = 85 - center.MidY;
            canvas.DrawText("km/h", KmX, KmY, paintKmH);

            paint.TextSize = 44;
            paint.MeasureText(GaugeModel.Level.ToString(), ref center);
            var levelX = -1 * center.MidX;
            var levelY = 200 - center.MidY;
            canvas.DrawText(GaugeModel.Level.ToString(), levelX, levelY, paint);
        }

        /// <summary>
        /// Skia measures angles clockwise from the positive x axis. Starting at 70° and sweeping
        /// -35° gives a track from 70° back to 35° in the lower right.
        /// </summary>
        void DrawBatteryGauge(SKCanvas canvas, SKRect smallGaugeRect)
        {
            SKPaint paintGray = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(255, 255, 255, 50),
                StrokeWidth = 6
            };

            int startAngle = 70;
            float sweepAngle = -35;
            BatteryPath = new SKPath();
            BatteryPath.AddArc(smallGaugeRect, startAngle, sweepAngle);
            canvas.DrawPath(BatteryPath, paintGray);

            SKPaint paintRed = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#99C965"),
                StrokeWidth = 6
            };

            startAngle = 70;
            // Battery maps 0–100 onto the 35° track. Example: Battery 40 gives -14°, an arc from
            // 70° to 56°. The value isn't clamped, so the fill matches the track only for 0–100.
            float sweepAngle2 = -1 * ((GaugeModel.Battery * 35) / 100f);
            using (SKPath path = new SKPath())
            {
                path.AddArc(smallGaugeRect, startAngle, sweepAngle2);
                canvas.DrawPath(path, paintRed);
            }

            //draw right percent indicator
            SKPath pathPercentAngle = new SKPath();
            // The polyline starts 20 units right of and 32 below the battery arc's bounds, then
            // bends through two fixed points back toward the dial.
            pathPercentAngle.MoveTo(new SKPoint(
                BatteryPath.Bounds.Right + 20, 
                BatteryPath.Bounds.Bottom + 32));
            pathPercentAngle.LineTo(72f, 198);
            pathPercentAngle.LineTo(63f, 172);
            canvas.DrawPath(pathPercentAngle, GrayLinePaint);

            //draw icon
            SKSvg batSvg = LoadSvg("bat_icon.svg");
            using (SKPaint paint = new SKPaint())
            {
                paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor(255, 255, 255, 50), SKBlendMode.SrcIn);
                canvas.DrawPicture(
                    batSvg.Picture, 
                    new SKPoint(
                        BatteryPath.Bounds.Right - 30, 
                        BatteryPath.Bounds.Bottom - 25),
                    paint);
            }

            //draw text
            SKPaint paintBatText = new SKPaint
            {
                IsAntialias = true,
                Color = SKColor.Parse("#8CC63F"),
                Typeface = TypefaceLight
            };

            paintBatText.TextSize = 28;
            // MeasureText overwrites this method's copy of smallGaugeRect with the text's bounds.
            // SKRect is a struct passed by value, so the caller's rectangle is unchanged.
            paintBatText.MeasureText($"{GaugeModel.Battery}%", ref smallGaugeRect);

            // The measured bounds shift the text's x left of the battery arc's right edge, so
            // longer percentages start further left.
            float textLeftBat = BatteryPath.Bounds.Right - smallGaugeRect.Left - smallGaugeRect.Right;
            float textTopBat = BatteryPath.Bounds.Bottom + 25;
            canvas.DrawText($"{GaugeModel.Battery}%", textLeftBat, textTopBat, paintBatText);
        }

        /// <summary>
        /// This mirrors the battery gauge on the left side: the track runs clockwise from 110° to
        /// 145° in the lower left.
        /// </summary>
        void DrawTempGauge(SKCanvas canvas, SKRect smallGaugeRect)
        {
            SKPaint paintGrayTemp = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(255, 255, 255, 50),
                StrokeWidth = 6
            };

            int startAngleTemp = 110;
            float sweepAngleTemp = 35;
            TempPath = new SKPath();
            TempPath.AddArc(smallGaugeRect, startAngleTemp, sweepAngleTemp);
            canvas.DrawPath(TempPath, paintGrayTemp);

            SKPaint paintGreenTemp = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("3CBB89"),
                StrokeWidth = 6
            };

            int startAngleTemp2 = 110;
            // Temperature maps 0–100 onto the 35° track with a positive sweep. Example: 60 gives
            // 21°, an arc from 110° to 131°.
            float sweepAngleTemp2 = GaugeModel.Temperature * 35 / 100f;
            using (SKPath path = new SKPath())
            {
                path.AddArc(smallGaugeRect, startAngleTemp2, sweepAngleTemp2);
                canvas.DrawPath(path, paintGreenTemp);
            }

            SKPath pathPercentAngleTemp = new SKPath();
            pathPercentAngleTemp.MoveTo(new SKPoint(
                TempPath.Bounds.Left - 20, 
                TempPath.Bounds.Bottom + 32));
            pathPercentAngleTemp.LineTo(-72, 198);
            pathPercentAngleTemp.LineTo(-63, 172);
            canvas.DrawPath(pathPercentAngleTemp, GrayLinePaint);

            //draw icon
            SKSvg tempSvg = LoadSvg("temp_icon.svg");
            using (SKPaint paint = new SKPaint())
            {
                paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor(255, 255, 255, 50), SKBlendMode.SrcIn);
                canvas.DrawPicture(
                    tempSvg.Picture, 
                    new SKPoint(
                        TempPath.Bounds.Left, 
                        TempPath.Bounds.Bottom - 25),
                    paint);
            }

            //draw text
            SKPaint paintTemp = new SKPaint
            {
                IsAntialias = true,
                Color = SKColor.Parse("#8CC63F"),
                Typeface = TypefaceLight
            };

            paintTemp.TextSize = 28;
            paintTemp.MeasureText($"{GaugeModel.Temperature}°", ref smallGaugeRect);

            // Unlike the battery text, the temperature text starts at the arc's left edge, so it
            // grows to the right.
            float textLeftTemp = TempPath.Bounds.Left;
            float textTopTemp = TempPath.Bounds.Bottom + 25;
            canvas.DrawText($"{GaugeModel.Temperature}°", textLeftTemp, textTopTemp, paintTemp);
        }

        /// <summary>
        /// The gray track sweeps counter-clockwise from 70° to -60°, passing 3 o'clock and ending
        /// in the upper right.
        /// </summary>
        void DrawRightGauge(SKCanvas canvas, SKRect rect)
        {
            SKPaint paintGray = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(255, 255, 255, 50),
                StrokeWidth = 15
            };

            float startAngle = 70;
            float sweepAngle = -130;
            RightGaugePath = new SKPath();
            RightGaugePath.AddArc(rect, startAngle, sweepAngle);
            canvas.DrawPath(RightGaugePath, paintGray);

            //draw right percent indicator
            SKPath pathPercentAngle = new SKPath();
            // The indicator starts 19 units above the arc's top-right bounds corner and bends
            // through two fixed points.
            pathPercentAngle.MoveTo(new SKPoint(
                RightGaugePath.Bounds.Right, 
                RightGaugePath.Bounds.Top - 19));
            pathPercentAngle.LineTo( 78, -132);
            pathPercentAngle.LineTo( 72, -121);
            canvas.DrawPath(pathPercentAngle, GrayLinePaint);


            //draw text
            SKPaint paintExPower = new SKPaint
            {
                IsAntialias = true,
                Color = SKColor.Parse("#99C965"),
                Typeface = TypefaceLight
            };

            paintExPower.TextSize = 28;
            // MeasureText replaces the local copy of rect with the text's bounds. The next line
            // uses those bounds to move the start left as the watt value gets wider.
            paintExPower.MeasureText($"{GaugeModel.PowerRightValue}W", ref rect);

            float textLeft = pathPercentAngle.Bounds.Right - 25 - rect.Left - rect.Right;
            float textTop = pathPercentAngle.Bounds.Top - 5;
            canvas.DrawText($"{GaugeModel.PowerRightValue}W", textLeft, textTop, paintExPower);
        }

        /// <summary>
        /// The gray track sweeps clockwise from 110° to 240°, through 9 o'clock into the upper
        /// left. This mirrors the right gauge.
        /// </summary>
        void DrawLeftGauge(SKCanvas canvas, SKRect rect)
        {
            SKPaint paintGray = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(255, 255, 255, 50),
                StrokeWidth = 15
            };

            int startAngle = 110;
            float sweepAngle = 130;
            LeftGaugePath = new SKPath();
            LeftGaugePath.AddArc(rect, startAngle, sweepAngle);
            canvas.DrawPath(LeftGaugePath, paintGray);

            //draw left percent indicator
            SKPath pathPercentAngle = new SKPath();
            pathPercentAngle.MoveTo(new SKPoint(
                LeftGaugePath.Bounds.Left, 
                LeftGaugePath.Bounds.Top - 19));
            pathPercentAngle.LineTo(-78, -132);
            pathPercentAngle.LineTo(-72, -121);
            canvas.DrawPath(pathPercentAngle, GrayLinePaint);


            //draw text
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColor.Parse("#3CBB89"),
                Typeface = TypefaceLight
            };

            var str = $"{GaugeModel.PowerLeftValue}wh/km";
            paint.TextSize = 28;
            // This measurement overwrites rect, but the x below depends only on the indicator's
            // bounds: the text starts 25 units right of its left edge.
            paint.MeasureText(str, ref rect);

            float textLeft = pathPercentAngle.Bounds.Left + 25;
            float textTop = pathPercentAngle.Bounds.Top - 5;
            canvas.DrawText(str, textLeft, textTop, paint);

        }

        /// <summary>
        /// The percentage maps onto the 130° track. Example: value 50 gives a 65° sweep, from 110°
        /// to 175°.
        /// </summary>
        void DrawLeftGaugeColor(int value)
        {
            SKPaint paintRed = new SKPaint();
            // The gradient runs from the arc's top-right to 30 units below its bottom-left. The
            // first quarter stays solid in the first color, and from there it blends into the
            // second.
            paintRed.Shader = SKShader.CreateLinearGradient(
                new SKPoint(LeftGaugePath.Bounds.Right, LeftGaugePath.Bounds.Top),
                new SKPoint(LeftGaugePath.Bounds.Left, LeftGaugePath.Bounds.Bottom + 30),
                new[] { SKColor.Parse("00FFFF"), SKColor.Parse("212B1E") },
                new float[] { 0.25f, 1 },
                SKShaderTileMode.Repeat);
            paintRed.StrokeWidth = 15;
            paintRed.Style = SKPaintStyle.Stroke;
            paintRed.IsAntialias = true;

            int startAngle = 110;
            float sweepAngle = value * 130f / 100f;
            using (SKPath path = new SKPath())
            {
                path.AddArc(MainRect, startAngle, sweepAngle);
                Canvas.DrawPath(path, paintRed);
            }
        }

        /// <summary>
        /// The same mapping as the left fill, but with a negative sweep so it grows
        /// counter-clockwise from 70°. Example: 100 gives -130°, which fills the whole track.
        /// </summary>
        void DrawRightGaugeColor(int value)
        {
            SKPaint paintBlue = new SKPaint();
            paintBlue.Shader = SKShader.CreateLinearGradient(
                new SKPoint(RightGaugePath.Bounds.Left, RightGaugePath.Bounds.Top),
                new SKPoint(RightGaugePath.Bounds.Right, RightGaugePath.Bounds.Bottom + 30),
                new[] { SKColor.Parse("29ABE2"), SKColor.Parse("212B1E") },
                new float[] { 0.25f, 1 },
                SKShaderTileMode.Repeat);
            paintBlue.StrokeWidth = 15;
            paintBlue.Style = SKPaintStyle.Stroke;
            paintBlue.IsAntialias = true;

            int startAngle = 70;
            float sweepAngle = -1 * (value * 130f / 100f);
            using (SKPath path = new SKPath())
            {
                path.AddArc(MainRect, startAngle, sweepAngle);
                Canvas.DrawPath(path, paintBlue);
            }
        }

        void DrawRightGaugeMaxColor(int powerRightMax)
        {
            SKPaint paintBlue = new SKPaint();
            paintBlue.Color = SKColor.Parse("#29ABE2");
            paintBlue.StrokeWidth = 15;
            paintBlue.Style = SKPaintStyle.Stroke;
            paintBlue.IsAntialias = true;

            float startAngle = -1 * (powerRightMax * 60 / 100f);
            int sweepAngle = 2;

            using (SKPath path = new SKPath())
            {
                path.AddArc(MainRect, startAngle, sweepAngle);
                Canvas.DrawPath(path, paintBlue);
            }
        }

        void DrawLeftGaugeMaxColor(int powerLeftMax)
        {
            SKPaint paintRed = new SKPaint();
            paintRed.Color = SKColor.Parse("#00FFFF");
            paintRed.StrokeWidth = 15;
            paintRed.Style = SKPaintStyle.Stroke;
            paintRed.IsAntialias = true;

            int startAngle = powerLeftMax * 130 / 100 > 70
                ? -1 * (180 - (powerLeftMax - 70))
                : 180 - powerLeftMax;

            int sweepAngle = 2;

            using (SKPath path = new SKPath())
            {
                path.AddArc(MainRect, startAngle, sweepAngle);
                Canvas.DrawPath(path, paintRed);
            }
        }

        /// <summary>
        /// A repaint is scheduled only when the GaugeModel property itself is set. Changing other
        /// properties doesn't redraw through this override.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == Controls.GaugeView.GaugeModelProperty.PropertyName)
            {
                InvalidateSurface();
            }
        }

        /// <summary>
        /// The file name is combined with the assembly's resource prefix, so fonts must be embedded
        /// resources in SydeLio.Resources. Each call reads the stream again, and the TypefaceLight
        /// property calls it on every access.
        /// </summary>
        private SKTypeface GetTypeface(string font)
        {
            string fontName = "SydeLio.Resources." + font;
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fontName);
            if (stream == null)
            {
                return null;
            }
            return SKTypeface.FromStream(stream);
        }

        /// <summary>
        /// The resource name uses the same prefix as GetTypeface. The SVG is loaded into a square
        /// canvas of the given size: 24 units by default, 50 for the logo. A missing resource
        /// returns null.
        /// </summary>
        private SKSvg LoadSvg(string svg, int size = 24)
        {
            string fontName = "SydeLio.Resources." + svg;
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fontName);

            if (stream == null)
            {
                return null;
            }
            SKSvg skSvg = new SKSvg(new SKSize(size, size));
            skSvg.Load(stream);
            return skSvg;
        }
    }
}
