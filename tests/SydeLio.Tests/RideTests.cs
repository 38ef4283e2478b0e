using System.Globalization;
using SydeLio.Utils;
using SydeLio.ViewModels;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>Rides: recorded from the live data (with the phone's positions), listed, opened; the display's own statistics.</summary>
    [Collection("App")]
    public class RideTests
    {
        readonly AppFixture app;
        public RideTests(AppFixture app) => this.app = app;

        [Fact]
        public void ARideIsRecordedWithItsPositionsListedAndItsSummaryOpens()
        {
            var track = Path.Combine(app.DataDir, "ride.csv");
            File.WriteAllLines(track, Enumerable.Range(0, 30).Select(i => string.Format(CultureInfo.InvariantCulture, "46.{0},6.6,400", 5000 + 2 * i)));
            Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", track);
            try
            {
                // stopped first, so that the geolocator starts again on this track
                app.UseGps(false);
                app.UseGps(true);
                app.ConnectDisplay();
                var display = app.Display.Display;
                if (!display.Riding)
                    display.StartRide();
                app.Do("tap Dashboard");
                // a new ride from now on, with the GPS listening
                var last = App.DB_Trips.GetAllTrips().Max(t => t.KeyId) ?? 0;
                app.Do("tap \"Running time\"");
                Assert.True(app.WaitFor(() => App.DB_Trips.GetAllTrips().Any(t => t.KeyId > last)), "no ride was started");
                var ride = App.DB_Trips.GetAllTrips().First(t => t.KeyId > last);
                Assert.True(app.WaitFor(() => App.DB_Trips.GetAllTripDetails(ride.KeyId).Any(d => d.Latitude > 46.4), 10), "no position was recorded");
                // live replies with a broken CRC are counted, not recorded
                var wrong = App.DB_Trips.GetAllTripDetails(ride.KeyId).Last().WrongCRCs;
                app.Display.CorruptNextReplies(3);
                Assert.True(app.WaitFor(() => App.DB_Trips.GetAllTripDetails(ride.KeyId).Last().WrongCRCs == wrong + 3), "wrong CRCs were not counted");
                // ends this ride
                app.Do("tap \"Running time\"");
                app.Home();

                var details = App.DB_Trips.GetAllTripDetails(ride.KeyId);
                Assert.Equal(22, details.Last().Speed, 1);
                var summary = App.DB_Trips.GetTripSummary(ride.KeyId);
                Assert.Equal(22, summary.MaxSpeed, 1);
                Assert.True(summary.Distance > 0, "no distance");

                app.Open("Rides");
                app.Do("refresh");
                app.Do("show");
                var screen = app.Do($"tap {app.Row(r => (r as TripListLabelsViewModel)?.Trip.KeyId == ride.KeyId)}");
                Assert.Contains("Export to CSV", screen);
                Assert.Contains("] 22.0\n", screen);
            }
            finally
            {
                app.UseGps(false);
                Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", null);
                app.Home();
            }
        }

        [Fact]
        public void TheDisplaysStatisticsAreStoredAsARideAndShown()
        {
            app.ConnectDisplay();
            var stats = new byte[50];
            stats[6] = 0xD2; // odometer 1234 km
            stats[7] = 0x04;
            stats[16] = 31; // trip max speed
            app.Display.Display.SetRegister(0x0B, stats);
            app.Open("Rides");
            var last = App.DB_Trips.GetAllTrips().Max(t => t.KeyId) ?? 0;
            app.Do("tap Get display stats");
            Assert.True(app.WaitFor(() => App.DB_Trips.GetAllTrips().Any(t => t.KeyId > last)), "no ride was stored");
            var ride = App.DB_Trips.GetAllTrips().First(t => t.KeyId > last);
            Assert.Equal("Display M", ride.TripType);
            var stored = App.DB_Trips.GetTripDisplayStats(ride.KeyId);
            Assert.Equal(1234, stored.ODODistance);
            Assert.Equal(31, stored.TripMaxSpeed);
            var screen = app.Do($"tap {app.Row(r => (r as TripListLabelsViewModel)?.Trip.KeyId == ride.KeyId)}");
            Assert.Contains("== Display stats ==", screen);
            Assert.Contains("] 1234\n", screen);
            Assert.Contains("] 31.0\n", screen);
            app.Home();
        }
    }
}
