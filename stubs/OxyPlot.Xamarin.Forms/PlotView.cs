// Stand-in for OxyPlot.Xamarin.Forms (not served here): PlotView, a Xamarin.Forms view that shows
// an OxyPlot.Core PlotModel. It draws the model with the served OxyPlot.SkiaSharp onto the SkiaSharp
// surface of the SKCanvasView stand-in, and takes touch input through the model's controller.
using OxyPlot;
using OxyPlot.SkiaSharp;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : SKCanvasView, IPlotView
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView),
            propertyChanged: (b, o, n) => ((PlotView)b).OnModelChanged((PlotModel)o, (PlotModel)n));

        private IController controller;

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => controller ??= new PlotController();

        public OxyRect ClientArea => new OxyRect(0, 0, Width > 0 ? Width : WidthRequest, Height > 0 ? Height : HeightRequest);

        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model;
            if (model != null)
            {
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(updateData);
                }
            }
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var model = Model;
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.Transparent);
            if (model == null)
            {
                return;
            }
            // The plot is laid out in view units (as ClientArea and touches are), drawn in device pixels.
            OxyRect area = ClientArea;
            float scale = area.Width > 0 ? (float)(e.Info.Width / area.Width) : 1;
            canvas.Scale(scale);
            using (var context = new SkiaRenderContext { SkCanvas = canvas, RenderTarget = RenderTarget.Screen })
            {
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Render(context, new OxyRect(0, 0, e.Info.Width / scale, e.Info.Height / scale));
                }
            }
        }

        private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            if (oldModel != null && oldModel.PlotView == this)
            {
                ((IPlotModel)oldModel).AttachPlotView(null);
            }
            // A model shown by another view as well is drawn here too, but stays attached to the first.
            if (newModel != null && newModel.PlotView == null)
            {
                ((IPlotModel)newModel).AttachPlotView(this);
            }
            InvalidatePlot(true);
        }

        // The tracker, zoom rectangle, cursor and clipboard belong to a pointer screen that is not here.
        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetCursorType(CursorType cursorType) { }
        public void SetClipboardText(string text) { }
    }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}
