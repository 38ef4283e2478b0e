using System.Buffers.Binary;
using System.Globalization;
using Android.App;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.ViewModels;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>A ride's error log opened from its summary; navigating to a place as the display is told of it.</summary>
    [Collection("App")]
    public class RidesAndDirectionsTests
    {
        readonly AppFixture app;
        public RidesAndDirectionsTests(AppFixture app) => this.app = app;

        [Fact]
        public void ARidesErrorLogOpensFromItsSummaryAndACancelledRenameKeepsTheName()
        {
            // an exported ride whose error codes 0,5,5,7,0,5 make three periods
            var csv = Path.Combine(app.DataDir, "errors-ride.csv");
            File.WriteAllLines(csv, new[] { TripDetailsDB.TripCSVVersions.First(v => v.Value == 2).Key }.Concat(new[] { 0, 5, 5, 7, 0, 5 }
                .Select((code, i) => $"10:04:0{i}.000;20.0;48.0;5.0;0.0{i + 1};50.0;2024-05-01;;;;;80;0;2;0;{code};30;40;")));
            app.SignIn();
            app.Open("Rides");
            var last = App.DB_Trips.GetAllTrips().Max(t => t.KeyId) ?? 0;
            app.Do("tap Import Ride");
            app.Do("answer " + csv);
            Assert.True(app.WaitFor(() => App.DB_Trips.GetAllTrips().FirstOrDefault(t => t.KeyId > last) is TripListDB t && App.DB_Trips.GetAllTripDetails(t.KeyId).Count == 6), "the ride was not imported");
            var ride = App.DB_Trips.GetAllTrips().First(t => t.KeyId > last);
            app.Do("refresh");
            app.Do("show");
            var row = app.Row(r => (r as TripListLabelsViewModel)?.Trip.KeyId == ride.KeyId);

            app.Do($"tap {app.Phone.Targets.First(t => t.Number > row && t.Text == "Rename").Number}");
            app.Do("answer");
            Assert.Equal("errors-ride.csv", App.DB_Trips.GetAllTrips().First(t => t.KeyId == ride.KeyId).Name);

            app.Do($"tap {row}");
            var screen = app.Do("tap Error log").Replace("\r", "");
            Assert.Contains("== Trip Error Log ==", screen);
            Assert.Matches(@"\(tap\) 5 \(0x05\) \| 2 \|[^\n]*\n(.*\n)*.*\(tap\) 7 \(0x07\) \| 1 \|[^\n]*\n(.*\n)*.*\(tap\) 5 \(0x05\) \| 1 \|", screen);
            app.Home();
        }

        [Fact]
        public void NavigatingToAPlaceTellsTheDisplayTheTurnTheTimeLeftAndTheArrival()
        {
            // the phone waits where the route starts, steps 50 m aside, then walks 250 m north to the castle and stays there
            double lat = 38.711652, lon = -9.1334;
            var fixes = Enumerable.Repeat((lat, lon), 12).Concat(Enumerable.Repeat((lat, lon + 0.000576), 5))
                .Concat(Enumerable.Range(0, 5).Select(k => (lat + k * 0.00044966, lon))).Concat(Enumerable.Repeat((38.7139, -9.1334), 5));
            var track = Path.Combine(app.DataDir, "to-castle.csv");
            File.WriteAllLines(track, fixes.Select(f => string.Format(CultureInfo.InvariantCulture, "{0},{1},20", f.Item1, f.Item2)));
            Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", track);
            var lastRide = MySettings.Default.LastTripListAdded;
            try
            {
                app.SignIn();
                app.ConnectDisplay();
                // stopped first, so that the GPS starts again on this track
                app.UseGps(false);
                app.UseGps(true);
                app.Open("Directions");
                Assert.True(app.WaitFor(() => LocationService.Instance.Position?.Latitude == lat), "no position");
                app.Do($"type {app.Num("Search for a place", "entry")} Castelo");
                app.DoUntil("show", "(row) Castelo de Sao Jorge");
                app.Do("tap Castelo de Sao Jorge");
                app.DoUntil("tap Directions", "Navigate");
                var route = ActivityThread.RunOnMainThread(() => ((DirectionsViewModel)AppFixture.TopPage.BindingContext).Track.CurrentPath.TotalDistance);
                // the last ride: 1 km in 200 s, 5 m/s
                MySettings.Default.LastTripListAdded = new TripListDB { Distance = 1, Time = 200_000 };
                using var log = app.RecordFrames();
                app.Do("tap Navigate");
                // sign, distance to it (m) and seconds left of each navigation frame
                List<(byte Sign, int Distance, int Seconds)> Sent() => log.Frames.Where(f => f.Request[0] == 0x2E && f.Request[1] == 0x51)
                    .Select(f => (f.Request[2], BinaryPrimitives.ReadInt32BigEndian(f.Request.AsSpan(3)), BinaryPrimitives.ReadInt32BigEndian(f.Request.AsSpan(7)))).ToList();
                Assert.True(app.WaitFor(() => Sent().Contains(((byte)4, 0, 0)), 40), "no arrival was sent: " + string.Join(" ", Sent()));
                Assert.Contains("You have arrived at the destination!", app.Do("show"));
                // aside, the next instruction is the route's start, 50 m away on the ground: all of its own leg is still to ride
                var aside = Sent().First(f => f.Sign == 0);
                Assert.Equal(50, aside.Distance);
                Assert.Equal((int)((aside.Distance + route) / 5), aside.Seconds);
                app.Do("tap Quit");
            }
            finally
            {
                MySettings.Default.LastTripListAdded = lastRide;
                app.UseGps(false);
                Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", null);
            }
        }
    }
}
