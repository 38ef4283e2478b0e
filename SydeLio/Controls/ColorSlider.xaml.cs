/*
 * Builds a color-picker slider: the slider's track colors are made transparent, so the Frame's
 * gradient background shows through as the track. Its thumb is a circle bitmap drawn with
 * SkiaSharp. The ColorType string picks which gradient SetBackgroundColor paints: hue, saturation
 * or brightness. Callers pass the currently selected color to RefreshColors to redraw both thumb
 * and track. Value changes are relayed through SliderValueChanged without arguments, so listeners
 * read the new value through GetSliderValue.
 */
using System;
using System.IO;

using SkiaSharp;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorSlider : Frame
    {
        /// <summary>
        /// Defaults to null, which matches no case in SetBackgroundColor and so selects the pink
        /// fallback.
        /// </summary>
        public static readonly BindableProperty ColorTypeProperty = BindableProperty.Create(
            propertyName: nameof(ColorType),
            returnType: typeof(string),
            declaringType: typeof(ColorSlider),
            defaultValue: default(string));

        public string ColorType
        {
            get => (string)GetValue(ColorTypeProperty);
            set => SetValue(ColorTypeProperty, value);
        }

        /// <summary>
        /// Carries no value; handlers call GetSliderValue to read the position.
        /// </summary>
        public event Action SliderValueChanged;

        public ColorSlider()
        {
            InitializeComponent();

            // Hiding both track halves lets the Frame's gradient act as the visible track.
            innerSlider.MaximumTrackColor = Color.Transparent;
            innerSlider.MinimumTrackColor = Color.Transparent;
            innerSlider.ThumbImageSource = CreateThumbImage(Color.White);

            innerSlider.ValueChanged += (t, e) =>
            {
                SliderValueChanged?.Invoke();
            };

            // A ColorType assigned after construction is not yet present here, so this usually
            // paints the pink fallback; a later SetBackgroundColor or RefreshColors applies the
            // real gradient.
            SetBackgroundColor(Color.White);
        }

        public double GetSliderValue()
        {
            return innerSlider.Value;
        }

        public void SetSliderValue(double v)
        {
            innerSlider.Value = v;
        }

        private LinearGradientBrush MakeHueBrush()
        {
            return new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop { Color = Color.Red, Offset = 0.0f },
                    new GradientStop { Color = Color.Yellow, Offset = 0.17f },
                    new GradientStop { Color = Color.Lime, Offset = 0.33f },
                    new GradientStop { Color = Color.Cyan, Offset = 0.5f },
                    new GradientStop { Color = Color.Blue, Offset = 0.66f },
                    new GradientStop { Color = Color.Magenta, Offset = 0.83f },
                    new GradientStop { Color = Color.Red, Offset = 1.0f },
                }
            };
        }

        private LinearGradientBrush MakeSaturationBrush(Color selectedSliderColor)
        {
            // The track runs from the gray at the selected luminosity to the same hue at full
            // saturation. For example, a color with hue 0.5 and luminosity 0.4 gives a gray at 0.4
            // on the left and a fully saturated cyan at 0.4 on the right.
            Color endC = Color.FromHsla(selectedSliderColor.Hue, 1.0, selectedSliderColor.Luminosity);
            Color startC = Color.FromHsla(0, 0.0, selectedSliderColor.Luminosity);

            return new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop { Color = startC, Offset = 0.0f },
                    new GradientStop { Color = endC, Offset = 1.0f },
                }
            };
        }

        private LinearGradientBrush MakeBrightnessBrush(Color selectedSliderColor)
        {
            // The brightness track passes through the selected hue and saturation at luminosity
            // 0.5 in its middle, between black and white at the ends.
            Color middleC = Color.FromHsla(selectedSliderColor.Hue, selectedSliderColor.Saturation, 0.5);

            return new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop { Color = Color.Black, Offset = 0.0f },
                    new GradientStop { Color = middleC, Offset = 0.5f },
                    new GradientStop { Color = Color.White, Offset = 1.0f },
                }
            };
        }

        public ImageSource CreateThumbImage(Color innerColor)
        {
            // A 120-pixel square gives an outer circle of radius 60 and an inner circle of radius
            // 57, leaving a 3-pixel ring.
            int thumbSize = 120;

            // Create bitmap surface
            SKBitmap bitmap = new SKBitmap(thumbSize, thumbSize);
            SKCanvas canvas = new SKCanvas(bitmap);

            canvas.Clear(SKColors.Transparent);

            // Outer circle
            using (var bgPaint = new SKPaint
            {
                Color = innerColor.Luminosity > 0.2 ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                // The ring is black unless the fill's luminosity is 0.2 or lower, where it turns
                // white so it stays visible against dark fills.
                canvas.DrawCircle(thumbSize / 2, thumbSize / 2, thumbSize / 2, bgPaint);
            }

            // Inner circle
            using (var circlePaint = new SKPaint
            {
                Color = SKColor.FromHsl((float)innerColor.Hue * 360f, (float)innerColor.Saturation * 100f, (float)innerColor.Luminosity * 100f),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                // SKColor.FromHsl expects hue in degrees and saturation and lightness from 0 to
                // 100, so the 0–1 components of the Xamarin color are scaled; for example, hue 0.5
                // becomes 180.
                canvas.DrawCircle(thumbSize / 2, thumbSize / 2, thumbSize / 2 - 3, circlePaint);
            }

            // Convert SKBitmap to Xamarin ImageSource
            var image = SKImage.FromBitmap(bitmap);
            // Encode with no arguments produces PNG, which keeps the transparent corners around
            // the circle.
            var encoded = image.Encode();

            var stream = new MemoryStream();
            encoded.SaveTo(stream);
            stream.Position = 0;

            // Each call to the factory wraps a fresh array copy of the encoded bytes, so the image
            // source can be read more than once.
            return ImageSource.FromStream(() => new MemoryStream(stream.ToArray()));
        }

        public void SetBackgroundColor(Color selectedSliderColor)
        {
            // The match is on exact, case-sensitive strings.
            switch (ColorType)
            {
                case "Hue":
                    Background = MakeHueBrush();
                    break;
                case "Saturation":
                    Background = MakeSaturationBrush(selectedSliderColor);
                    break;
                case "Brightness":
                    Background = MakeBrightnessBrush(selectedSliderColor);
                    break;
                default:
                    Background = new SolidColorBrush(Color.Pink);
                    break;
            }
        }

        public void RefreshColors(Color selectedSliderColor)
        {
            innerSlider.ThumbImageSource = CreateThumbImage(selectedSliderColor);
            SetBackgroundColor(selectedSliderColor);
        }
    }
}
