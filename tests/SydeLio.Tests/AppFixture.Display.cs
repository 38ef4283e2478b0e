using Android.App;
using Xamarin.Forms;

namespace SydeLio.Tests
{
    public sealed partial class AppFixture
    {
        /// <summary>Starts recording the frames the display handles (request and reply, null when it sent none).</summary>
        public FrameLog RecordFrames() => new FrameLog(Display.Display);

        /// <summary>The page on top of the flyout's detail (a page pushed from the menu page, or that page).</summary>
        public static Page TopPage => ActivityThread.RunOnMainThread(() => ((NavigationPage)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage);

        /// <summary>Number of the list row showing that item of the page's view model.</summary>
        public int Row(Func<object, bool> item) => Phone.Targets.First(t => t.Kind == "row" && item(ActivityThread.RunOnMainThread(() => t.Element.BindingContext))).Number;

        public sealed class FrameLog : IDisposable
        {
            readonly BikeDisplay.DisplaySimulator display;
            readonly List<(byte[] Request, byte[] Reply)> frames = new List<(byte[], byte[])>();

            public FrameLog(BikeDisplay.DisplaySimulator display)
            {
                this.display = display;
                display.FrameHandled += Add;
            }

            void Add(byte[] request, byte[] reply)
            {
                lock (frames)
                    frames.Add((request, reply));
            }

            public List<(byte[] Request, byte[] Reply)> Frames { get { lock (frames) return frames.ToList(); } }

            /// <summary>Command and id of each request, e.g. "2E18", "223A".</summary>
            public List<string> Requests => Frames.Select(f => Convert.ToHexString(f.Request, 0, 2)).ToList();

            public void Dispose() => display.FrameHandled -= Add;
        }
    }
}
