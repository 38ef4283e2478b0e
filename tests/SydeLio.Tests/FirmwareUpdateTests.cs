using System.IO.Compression;
using Android.App;
using SydeLio.DFU;
using SydeLio.Languages;
using SydeLio.Utils.FileHandlers;
using SydeLio.ViewModels;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class FirmwareUpdateTests
    {
        readonly AppFixture app;
        public FirmwareUpdateTests(AppFixture app) => this.app = app;

        /// <summary>Update from the search page: the display restarts into its bootloader and the chosen release is sent to it.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AReleaseIsInstalledOnTheDisplayAndACorruptedTransferIsReported(bool corrupted)
        {
            app.ConnectDisplay();
            app.Display.CorruptFirmwareData = corrupted;
            var updates = app.Display.FirmwareUpdates;
            try
            {
                app.Open("Search");
                app.Do("tap Update");
                app.DoUntil("show", "(row) 1.0.0");
                var url = ActivityThread.RunOnMainThread(() =>
                    ((FirmwareListViewModel)AppFixture.TopPage.BindingContext).Items.First(r => r.Version == "1.0.0").ApiModel.file.file);
                app.Do("tap 1.0.0");
                var success = AppResources.SW102DFUSuccess.Substring(0, AppResources.SW102DFUSuccess.IndexOf('{'));
                var screen = app.Do("answer Yes");
                for (var until = DateTime.UtcNow.AddSeconds(40); !screen.Contains(corrupted ? AppResources.ToastFirmwareUpdateError : success) && DateTime.UtcNow < until; )
                    screen += app.Do("wait 1");
                // the package was unpacked and its init packet sent to the bootloader
                Assert.Contains("Sending init...", screen);
                if (corrupted)
                {
                    Assert.Contains(AppResources.ToastFirmwareUpdateError, screen);
                    Assert.Equal(updates, app.Display.FirmwareUpdates);
                    return;
                }
                Assert.Contains(success, screen);
                Assert.True(app.WaitFor(() => app.Display.FirmwareUpdates == updates + 1), "the display did not start the new firmware");
                using var package = ZipFile.OpenRead(FileHandler.GetFullFilePath(url));
                using var image = new MemoryStream();
                package.Entries.First(e => e.FullName.EndsWith(".bin")).Open().CopyTo(image);
                Assert.Equal(image.ToArray(), app.Display.LastFirmware);
                // no firmware list keeps its success handler after the update
                Assert.True(app.WaitFor(() => DFUEvents.OnSuccess.GetInvocationList().All(h => h.Target is not FirmwareListViewModel)), "a firmware list still listens for success");
            }
            finally
            {
                app.Display.CorruptFirmwareData = false;
                // the display is listed again (the app's own rescan may still show the updater)
                app.ListDisplay();
            }
        }
    }
}
