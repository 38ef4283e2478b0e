using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using SydeLio.Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydeLio.Tests
{
    /// <summary>
    /// One phone for the whole run: a fresh data folder, the server replacement on a free loopback port, the display stand-in in radio range, and the
    /// app started by the launcher as the start command does; the onboarding is skipped. The app's state is
    /// process-wide, so every test that drives the app sits in the "App" collection.
    /// </summary>
    public sealed partial class AppFixture : IDisposable
    {
        public static readonly string RepoRoot = FindRoot();
        public readonly string DataDir = Directory.CreateTempSubdirectory("sydelio-phone-").FullName;
        public readonly string ServerDataDir = Directory.CreateTempSubdirectory("sydelio-server-").FullName;
        public readonly string ServerUrl;
        public readonly CommandInterpreter Phone;
        public readonly BikeDisplay.BikeDisplayStandIn Display;
        readonly Process server;

        public AppFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServerUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            Environment.SetEnvironmentVariable("SYDELIO_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("SYDELIO_API_URL", ServerUrl);
            Environment.SetEnvironmentVariable("SYDELIO_GRAPHHOPPER_URL", ServerUrl);
            Display = BikeDisplay.BikeDisplayStandIn.Register();
            AddServerUser(Tester, TesterPassword, AllPermissions);
            server = StartServer(ServerUrl, ServerDataDir);
            Phone = CommandInterpreter.Start();
            Do("tap Skip");
        }

        /// <summary>A user of the server's data with every permission the app checks but can_skip_activation.</summary>
        public const string Tester = "tester", TesterPassword = "tester-pass-1";
        public static readonly string[] AllPermissions =
        {
            "sydelio_api.add_settingsprofile", "sydelio_api.change_settingbytes", "sydelio_app.can_do_unlimited_support_reports",
            "sydelio_app.can_do_unlimited_testing_ble_stats_models", "sydelio_app.can_import_ride", "sydelio_app.can_see_all_devices",
            "sydelio_app.can_see_all_firmware_releases", "sydelio_app.can_see_all_protocol_pages", "sydelio_app.can_see_asi_advanced_btn",
            "sydelio_app.can_see_asi_autotune", "sydelio_app.can_see_asi_parameters_list_page", "sydelio_app.can_see_bafang_dealer_pages",
            "sydelio_app.can_see_customer_support_display_testing_btn", "sydelio_app.can_see_customer_support_page",
            "sydelio_app.can_see_display_testing_page", "sydelio_app.can_see_firmware_versions_page", "sydelio_app.can_see_lock_password",
            "sydelio_app.can_see_log_page", "sydelio_app.can_see_navigation", "sydelio_app.can_see_permissions_list",
            "sydelio_app.can_see_profiles_debug_pages", "sydelio_app.can_see_saved_devices", "sydelio_app.can_see_sydelio_protocol_settings_page",
        };

        /// <summary>Adds a user record to the server's data (before it starts; the seed fills in the rest).</summary>
        void AddServerUser(string name, string password, string[] permissions)
        {
            var file = Path.Combine(ServerDataDir, "users.json");
            if (!File.Exists(file))
                File.Copy(Path.Combine(RepoRoot, "stubs", "SydeLioServer", "seed", "users.json"), file);
            var users = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file),
                documentOptions: new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip }).AsArray();
            var salt = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
            var hash = Convert.ToHexString(System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromHexString(salt), 100_000,
                System.Security.Cryptography.HashAlgorithmName.SHA256, 32));
            users.Add(new System.Text.Json.Nodes.JsonObject
            {
                ["username"] = name, ["email"] = name + "@example.com", ["salt"] = salt, ["hash"] = hash,
                ["permissions"] = new System.Text.Json.Nodes.JsonArray(permissions.Select(p => (System.Text.Json.Nodes.JsonNode)p).ToArray()),
            });
            File.WriteAllText(file, users.ToJsonString());
        }

        /// <summary>Runs one launcher command and returns what the screen shows then.</summary>
        public string Do(string command) => Phone.Execute(command);

        /// <summary>Goes back to the flyout's pages and opens the device search (its first page).</summary>
        public string Home()
        {
            string screen = Do("show");
            for (int i = 0; i < 10 && !screen.Contains("[= menu]"); i++)
                screen = Do("back");
            if (!screen.Contains("== Search device =="))
                screen = Do("menu Search");
            // choosing the page already shown leaves the menu open
            return screen.Contains("[menu open]") ? Do("back") : screen;
        }

        static Process StartServer(string url, string data)
        {
            // beside the tests in an --artifacts-path build (bin/<project>/<pivot>), else in the server's own bin/<Configuration>/net10.0
            var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(here.Parent.Parent.FullName, "SydeLioServer", here.Name, "SydeLioServer.dll");
            if (!File.Exists(dll))
                dll = Path.Combine(RepoRoot, "stubs", "SydeLioServer", "bin", here.Parent.Name, "net10.0", "SydeLioServer.dll");
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url} --data \"{data}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var http = new HttpClient();
            for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; Thread.Sleep(200))
            {
                try { http.GetAsync(url + "/api/1/geocode?q=x").Wait(); return process; }
                catch (AggregateException) { if (process.HasExited) break; }
            }
            throw new InvalidOperationException("the server replacement did not start: " + dll);
        }

        static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "SydeLio.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..")); // an --artifacts-path build
        }

        public void Dispose()
        {
            if (!Phone.Closed)
                Phone.Execute("quit");
            try { server.Kill(true); server.WaitForExit(5000); } catch (InvalidOperationException) { }
            foreach (var dir in new[] { DataDir, ServerDataDir })
                try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
