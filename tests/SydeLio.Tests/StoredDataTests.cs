using System.Text;
using SydeLio.Models;
using SydeLio.ModelsDB;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using Xunit;
using static SydeLio.Utils.Enums;

namespace SydeLio.Tests
{
    /// <summary>The settings and trips databases: encryption, what the jobs store and read back, and the rules they keep.</summary>
    [Collection("App")]
    public class StoredDataTests
    {
        readonly AppFixture app;
        public StoredDataTests(AppFixture app) => this.app = app;

        string NewDbFile() => Path.Combine(app.DataDir, Guid.NewGuid() + ".db3");

        [Fact]
        public void TheAppsDatabasesAreEncryptedAndOpenOnlyWithTheirKeys()
        {
            foreach (var (db, key) in new (DBServiceBase, string)[] { (App.DB_Settings, MySettings.DB_KEY_MACS), (App.DB_Trips, MySettings.DB_KEY_TRIPS) })
            {
                var copy = NewDbFile();
                File.Copy(db.DBFile, copy);
                Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(copy), 0, 15));
                Assert.False(new DBServiceBase(copy, key + "-other").IsDB);
                var reopened = new DBServiceBase(copy, key);
                Assert.True(reopened.IsDB);
                reopened.StopService();
            }
        }

        [Fact]
        public void DeviceNamesTrialsAndCachedFramesAreReadBackAfterReopening()
        {
            var file = NewDbFile();
            var db = new DBServiceSettings(file, MySettings.DB_KEY_MACS);
            var bike = new DeviceDB { DeviceId = Guid.NewGuid().ToString(), DeviceName = "SydeLio V2", Mac = new byte[] { 1, 2, 3, 4, 5, 6 }, FwVersion = 20781 };
            var named = new DeviceDB { DeviceId = Guid.NewGuid().ToString(), DeviceName = "SydeLio V2", GivenName = "Spare" };
            // a name alone is neither a licence nor a trial; renaming a display in trial keeps its trial
            db.SetDeviceName(named);
            db.AuthenticateDevice(bike, isTrial: true);
            var trialStart = db.GetDevicesNames()[bike.DeviceId].TrialInsertion;
            Assert.NotNull(trialStart);
            bike.GivenName = "Tourer";
            db.SetDeviceName(bike);
            var frame = new byte[] { 0x00, 0x29, 0x10, 0x20, 0xC8, 0xC0 };
            db.SaveSettingBytes(new SettingsBytesDB { Id = DBKey.LAST_DISPLAY_IDENTITY, Value = frame });
            db.StopService();

            db = new DBServiceSettings(file, MySettings.DB_KEY_MACS);
            var row = db.GetDevicesNames()[bike.DeviceId];
            Assert.Equal("Tourer", row.GivenName);
            Assert.Equal(bike.MacStr, row.MacStr);
            Assert.Equal(trialStart, row.TrialInsertion);
            Assert.False(row.IsAuthenticated);
            Assert.Equal(Authentication.Trial, db.IsAuthenticatedDevice(bike));
            Assert.Equal("Spare", db.GetDevicesNames()[named.DeviceId].GivenName);
            Assert.Equal(Authentication.None, db.IsAuthenticatedDevice(named));
            Assert.Equal(frame, db.GetSettingBytes(DBKey.LAST_DISPLAY_IDENTITY).Value);
            Assert.Null(db.GetSettingBytes("never stored"));
            db.StopService();
        }

        [Fact]
        public void DisplayStatsAreStoredOnceAndRangeStatsAddUpPerDisplay()
        {
            var db = new DBServiceTrips(NewDbFile(), MySettings.DB_KEY_TRIPS);
            var ride = db.InsertTripDisplayStats(new TripDisplayStatsDetailsDB { DateTime = DateTime.Now, ODODistance = 1234, TripDistance = 150, TripEnergy = 40, TripTime = 30 }, Constants.TYPE_TRIP_DISPLAY_A);
            Assert.Equal(150, db.GetTripDisplayStats(ride.KeyId).TripDistance);
            // the same odometer reading again is the same ride
            Assert.Null(db.InsertTripDisplayStats(new TripDisplayStatsDetailsDB { DateTime = DateTime.Now, ODODistance = 1234, TripDistance = 150 }, Constants.TYPE_TRIP_DISPLAY_A));
            Assert.Equal(Constants.TYPE_TRIP_DISPLAY_A, Assert.Single(db.GetAllTrips()).TripType);
            // the last stats are the most recent ones, not the last stored
            db.InsertTripDisplayStats(new TripDisplayStatsDetailsDB { DateTime = DateTime.Now.AddDays(-1), ODODistance = 1000 }, Constants.TYPE_TRIP_DISPLAY_A);
            Assert.Equal(1234, db.GetLastDisplayStats().ODODistance);

            db.UpdateRangeStat(new RangeStatsDB { Mac = "AA", Mode = 0, AssistLevel = 2, DistanceKm = 1.5, Energy = 20 });
            db.UpdateRangeStat(new RangeStatsDB { Mac = "AA", Mode = 0, AssistLevel = 2, DistanceKm = 2.5, Energy = 30 });
            db.UpdateRangeStat(new RangeStatsDB { Mac = "AA", Mode = 1, AssistLevel = 2, DistanceKm = 1, Energy = 9 });
            db.UpdateRangeStat(new RangeStatsDB { Mac = "BB", Mode = 0, AssistLevel = 2, DistanceKm = 7, Energy = 70 });
            var level = db.GetRangeStats("AA").Single(r => r.Mode == 0);
            Assert.Equal((4.0, 50.0), (level.DistanceKm, level.Energy));
            Assert.Equal(3, db.GetRangeStats().Count);
            db.ResetRangeStats("AA");
            Assert.Empty(db.GetRangeStats("AA"));
            Assert.Equal("BB", Assert.Single(db.GetRangeStats()).Mac);
            db.StopService();
        }

        [Fact]
        public void DeleteEmptyRidesRemovesRidesUnderATenthOfAKilometreWithTheirData()
        {
            // rides as the recording stores them
            static TripListDB AddAppRide(string name, params double[] distances)
            {
                var (ride, summary) = App.DB_Trips.InitialiseTripSummary(name);
                foreach (var d in distances)
                    App.DB_Trips.InsertTripDetailLock(new TripDetailsDB { TripId = summary.KeyId, Distance = d, DateTime = DateTime.Now });
                ride.Distance = summary.Distance = distances.Last();
                App.DB_Trips.UpdateTripSummary(ride, summary);
                return ride;
            }
            var shortRide = AddAppRide("t5 short", 0.01, 0.05);
            var longRide = AddAppRide("t5 long", 0.5, 8.4);
            var displayRide = App.DB_Trips.InsertTripDisplayStats(new TripDisplayStatsDetailsDB { DateTime = DateTime.Now, ODODistance = 60001 }, Constants.TYPE_TRIP_DISPLAY_A);
            try
            {
                app.Home();
                app.Do("menu Rides");
                app.Do("refresh");
                Assert.Contains("t5 long", app.DoUntil("show", "t5 short"));
                Assert.Contains("answer", app.Do("tap Delete empty rides"));
                app.Do("answer 1");
                Assert.True(AppFixture.WaitFor(() => App.DB_Trips.GetTripDisplayStats(displayRide.KeyId) == null), "the empty display ride was kept");
                Assert.Null(App.DB_Trips.GetTripSummary(shortRide.KeyId));
                Assert.Empty(App.DB_Trips.GetAllTripDetails(shortRide.KeyId));
                Assert.DoesNotContain(App.DB_Trips.GetAllTrips(), t => t.KeyId == shortRide.KeyId || t.KeyId == displayRide.KeyId);
                Assert.Equal(2, App.DB_Trips.GetAllTripDetails(longRide.KeyId).Count);
                var screen = app.Do("show");
                Assert.Contains("t5 long", screen);
                Assert.DoesNotContain("t5 short", screen);
            }
            finally
            {
                App.DB_Trips.DeleteTrip(longRide);
                app.Home();
            }
        }

        [Fact]
        public void ImportedGpxIsStoredOnceAsAGpxRideWithItsPointsAndLength()
        {
            // the second point has no time
            var gpx = Path.Combine(app.DataDir, "t5-loop.gpx");
            File.WriteAllText(gpx, "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><name>t5 loop</name><trkseg>"
                + "<trkpt lat=\"38.7000\" lon=\"-9.1500\"><ele>10</ele><time>2024-05-01T10:00:00Z</time></trkpt>"
                + "<trkpt lat=\"38.7100\" lon=\"-9.1500\"><ele>30</ele></trkpt>"
                + "<trkpt lat=\"38.7100\" lon=\"-9.1400\"><ele>20</ele><time>2024-05-01T10:07:00Z</time></trkpt></trkseg></trk></gpx>");
            app.SignIn();
            try
            {
                app.Home();
                app.Do("menu Directions");
                for (int i = 0; i < 2; i++)
                {
                    // the page puts two toolbar items named so: the stored tracks first, then the import
                    var import = app.Phone.Targets.Where(t => t.Kind == "toolbar" && t.Text == "Import GPX").ElementAt(1).Number;
                    Assert.Contains("(a dialog waits for your answer)", app.Do("tap " + import));
                    app.Do("answer " + gpx);
                    Assert.True(AppFixture.WaitFor(() => App.DB_Trips.GetAllTrips().Any(t => t.Name == "t5 loop" && t.TripType == "GPX")), "no GPX ride stored");
                }
                var ride = Assert.Single(App.DB_Trips.GetAllTrips(), t => t.Name == "t5 loop");
                Assert.Equal(new[] { 10.0, 30, 20 }, App.DB_Trips.GetAllTripDetails(ride.KeyId).Select(d => d.Altitude));
                // 0.01 degree north, then 0.01 degree east at 38.71 degrees north: 1112 m + 868 m
                Assert.InRange(new GenericCoordinatePath(ride.KeyId).TotalDistance, 1970, 1990);

                // the stored tracks page lists it and deletes it with its points
                var stored = app.Phone.Targets.First(t => t.Kind == "toolbar" && t.Text == "Import GPX").Number;
                Assert.Contains("t5 loop", app.Do("tap " + stored));
                app.Do("tap " + app.Phone.Targets.First(t => t.Kind == "button" && t.Text == LocalizationResourceManager.Instance["DeleteRide"]).Number);
                Assert.DoesNotContain(App.DB_Trips.GetAllTrips(), t => t.Name == "t5 loop");
                Assert.Null(App.DB_Trips.GetTripSummary(ride.KeyId));
                Assert.Empty(App.DB_Trips.GetAllTripDetails(ride.KeyId));
            }
            finally
            {
                foreach (var ride in App.DB_Trips.GetAllTrips().Where(t => t.Name == "t5 loop"))
                    App.DB_Trips.DeleteTrip(ride);
                app.Home();
            }
        }
    }
}
