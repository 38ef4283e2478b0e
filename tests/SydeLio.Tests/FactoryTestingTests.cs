using System.Text.Json.Nodes;
using SydeLio.Services;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class FactoryTestingTests
    {
        readonly AppFixture app;
        public FactoryTestingTests(AppFixture app) => this.app = app;

        [Fact]
        public void TestedDisplayIsReportedAndThePassedPageShown()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.Open("Display testing");
            // (the page shows live link statistics, so each command here waits the launcher's longest settle)
            app.Do($"tap {app.Num("Status", "button")}"); // reads the flash modules' status
            var shown = app.Phone.Targets[app.Num("Voltage", "label", 1) - 1].Text; // what the display reports, as the source's meter would
            using (var log = app.RecordFrames())
            {
                // a source too far from the display's reading sends nothing
                app.Do($"type {app.Num("Voltage (V)", "entry")} {double.Parse(shown) * 10}");
                app.Do("tap Calibrate");
                app.Do($"type {app.Num("Voltage (V)", "entry")} {shown}");
                Assert.Contains("Voltage calibration successfully", app.DoUntil("tap Calibrate", "Voltage calibration"));
                Assert.Single(log.Requests, "2E0F");
            }
            app.Do($"tap {app.Num("Connector", "row")}");
            app.Do($"pick {app.Num("Display model", "picker")} SW102");
            // sending waits for enough link statistics (messages or connection time, the server's thresholds)
            var stats = MessageService.BLELogger;
            Assert.True(app.WaitFor(() => stats.RttHistory.Count >= stats.TestingParameters.BleStatsMinModelsCount
                || stats.ConnectionTimeS >= stats.TestingParameters.BleConnectionTimeS, 60), "the link statistics did not fill up");
            var serial = "TEST-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Do($"type {app.Num("Serial number", "entry")} {serial}");

            var screen = app.DoUntil("tap Send", "== FactoryResultPage ==");
            Assert.Contains("Send data successfully", screen);
            Assert.Contains("PASSED", screen.Substring(screen.IndexOf("== FactoryResultPage ==")));
            var report = JsonNode.Parse(File.ReadAllText(Path.Combine(app.ServerDataDir, "factory_devices.json"))).AsArray()
                .Single(d => (string)d["report"]["hw_serial_number"] == serial);
            Assert.Equal("SW102", (string)report["report"]["hw_model"]);
            Assert.Empty(report["failed"].AsArray());
            Assert.Contains("== Display testing ==", app.Do("tap Close"));
        }
    }
}
