// Stand-in for the Android renderer packages' start-up calls (OxyPlot.Xamarin.Forms.Platform.Android and
// FFImageLoading.Forms.Platform): on a phone Init links their native renderers in; the text screen draws the views.
namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public class PlotViewRenderer
    {
        public static void Init() { }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}
