// Stand-in for Microcharts (not served here): chart models that hold their entries and draw
// themselves with SkiaSharp (bars or a line, value labels above, entry labels below).
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation
    {
        Horizontal,
        Vertical,
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor? ValueLabelColor { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();
        public Orientation LabelOrientation { get; set; } = Orientation.Horizontal;
        public Orientation ValueLabelOrientation { get; set; } = Orientation.Horizontal;
        public float LabelTextSize { get; set; } = 16;
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        protected const float Margin = 20;
        private static readonly SKColor LabelColor = SKColors.Gray;

        /// <summary>Draws the whole chart into the rectangle (0, 0, width, height).</summary>
        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            var entries = (Entries ?? Enumerable.Empty<ChartEntry>()).ToList();
            if (entries.Count == 0)
            {
                return;
            }
            float min = Math.Min(0, entries.Min(e => e.Value));
            float max = Math.Max(0, entries.Max(e => e.Value));
            float range = max - min > 0 ? max - min : 1;
            // room for the labels: one line of text when horizontal, the longest text when vertical
            float labelSpace = LabelSpace(entries.Select(e => e.Label), LabelOrientation);
            float valueSpace = LabelSpace(entries.Select(e => e.ValueLabel), ValueLabelOrientation);
            var area = new SKRect(Margin, Margin + valueSpace, width - Margin, height - Margin - labelSpace);
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }
            float step = area.Width / entries.Count;
            var points = entries.Select((e, i) => new SKPoint(area.Left + step * (i + 0.5f), area.Bottom - (e.Value - min) / range * area.Height)).ToArray();
            float zeroY = area.Bottom - (0 - min) / range * area.Height;
            DrawContent(canvas, area, entries, points, step, zeroY);
            for (int i = 0; i < entries.Count; i++)
            {
                DrawText(canvas, entries[i].ValueLabel, entries[i].ValueLabelColor ?? entries[i].Color, points[i].X, Math.Min(points[i].Y, zeroY) - Margin / 2, ValueLabelOrientation, true);
                DrawText(canvas, entries[i].Label, LabelColor, points[i].X, area.Bottom + Margin / 2, LabelOrientation, false);
            }
        }

        protected abstract void DrawContent(SKCanvas canvas, SKRect area, IList<ChartEntry> entries, SKPoint[] points, float step, float zeroY);

        private float LabelSpace(IEnumerable<string> texts, Orientation orientation)
        {
            using (var font = new SKFont(SKTypeface.Default, LabelTextSize))
            {
                var list = texts.Where(t => !string.IsNullOrEmpty(t)).ToList();
                if (list.Count == 0)
                {
                    return 0;
                }
                return orientation == Orientation.Horizontal ? LabelTextSize + Margin / 2 : list.Max(t => font.MeasureText(t)) + Margin / 2;
            }
        }

        private void DrawText(SKCanvas canvas, string text, SKColor color, float x, float y, Orientation orientation, bool above)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (var font = new SKFont(SKTypeface.Default, LabelTextSize))
            using (var paint = new SKPaint { Color = color, IsAntialias = true })
            {
                if (orientation == Orientation.Horizontal)
                {
                    canvas.DrawText(text, x, above ? y : y + LabelTextSize, SKTextAlign.Center, font, paint);
                    return;
                }
                // vertical text reads bottom to top and starts at the anchor, away from the chart
                canvas.Save();
                canvas.Translate(x + LabelTextSize / 3, y);
                canvas.RotateDegrees(-90);
                canvas.DrawText(text, 0, 0, above ? SKTextAlign.Left : SKTextAlign.Right, font, paint);
                canvas.Restore();
            }
        }
    }

    public class BarChart : Chart
    {
        protected override void DrawContent(SKCanvas canvas, SKRect area, IList<ChartEntry> entries, SKPoint[] points, float step, float zeroY)
        {
            float barWidth = Math.Max(1, step * 0.7f);
            for (int i = 0; i < entries.Count; i++)
            {
                using (var paint = new SKPaint { Color = entries[i].Color, Style = SKPaintStyle.Fill, IsAntialias = true })
                {
                    canvas.DrawRect(SKRect.Create(points[i].X - barWidth / 2, Math.Min(points[i].Y, zeroY), barWidth, Math.Abs(zeroY - points[i].Y)), paint);
                }
            }
        }
    }

    public class LineChart : Chart
    {
        private const float LineSize = 3;
        private const float PointSize = 14;

        protected override void DrawContent(SKCanvas canvas, SKRect area, IList<ChartEntry> entries, SKPoint[] points, float step, float zeroY)
        {
            for (int i = 1; i < points.Length; i++)
            {
                using (var paint = new SKPaint { Color = entries[i].Color, Style = SKPaintStyle.Stroke, StrokeWidth = LineSize, IsAntialias = true })
                {
                    canvas.DrawLine(points[i - 1], points[i], paint);
                }
            }
            for (int i = 0; i < points.Length; i++)
            {
                using (var paint = new SKPaint { Color = entries[i].Color, Style = SKPaintStyle.Fill, IsAntialias = true })
                {
                    canvas.DrawCircle(points[i], PointSize / 2, paint);
                }
            }
        }
    }
}
