using System.Diagnostics;
using Xunit;

namespace SydeLio.Tests
{
    public sealed partial class AppFixture
    {
        /// <summary>Opens the page of a menu item (choosing the page already shown leaves the menu open: back closes it); returns the screen.</summary>
        public string Open(string item)
        {
            Home();
            var screen = Do($"menu {item}");
            return screen.Contains("[menu open]") ? Do("back") : screen;
        }

        /// <summary>Turns "Use GPS data" on the App settings page on or off (answering the permission question).</summary>
        public void UseGps(bool on)
        {
            Open("App settings");
            if (SydeLio.Utils.MySettings.Default.LocationTracking != on && Do($"toggle {this.Num("Use GPS data", "checkbox")}").Contains("answer"))
                Do("answer OK");
            Assert.Equal(on, SydeLio.Utils.MySettings.Default.LocationTracking);
        }

        /// <summary>
        /// Runs the built start command as a phone of its own (its data folder, no display in range, this run's server), types the
        /// commands on its console and returns all it printed once it ended by itself.
        /// </summary>
        public static string RunLauncher(string dataDir, params string[] commands)
        {
            // beside the tests in an --artifacts-path build (bin/<project>/<pivot>), else in the launcher's own bin/<Configuration>/net10.0
            var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(here.Parent.Parent.FullName, "Launcher", here.Name, "SydeLio.Launcher.dll");
            if (!File.Exists(dll))
                dll = Path.Combine(RepoRoot, "stubs", "Android", "Launcher", "bin", here.Parent.Name, "net10.0", "SydeLio.Launcher.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["SYDELIO_DATA_DIR"] = dataDir;
            start.Environment["SYDELIO_DISPLAY"] = "off";
            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            var ended = process.WaitForExit(60_000);
            if (!ended)
                process.Kill(true);
            Assert.True(ended, "the launcher did not end: " + output.Result);
            Assert.Equal(0, process.ExitCode);
            return output.Result + errors.Result;
        }
    }
}
