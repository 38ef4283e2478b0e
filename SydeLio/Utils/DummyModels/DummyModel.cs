/*
 * Sample data for previews and tests: a fresh set of bar-chart entries per call, plus one shared
 * instance each of a settings record, a device, three trip-list view models and a trip summary.
 * The static fields are built once, when the class is first used, and every caller then gets the
 * same objects. So a change made through one reference is seen by every other user.
 */
using SydeLio.Models;
using SydeLio.ViewModels;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;

namespace SydeLio.Utils.DummyModels
{
    public static class DummyModel
    {
        /// <summary>
        /// Builds a new collection on each call, so callers may add or remove entries without
        /// affecting other callers. It holds nine entries whose labels count down by three from 24
        /// to 0.
        /// </summary>
        public static ObservableCollection<ChartEntry> MicroChartEntries()
        {
            return new ObservableCollection<ChartEntry>
            {
                new ChartEntry(200)
                {
                    // The constructor argument is the plotted value, and ValueLabel is separate
                    // display text that is not derived from it. The first bar is drawn at height
                    // 200 but reads "21.4", and most later bars read "32.5" whatever their height.
                    Label = "24",
                    ValueLabel = "21.4",
                    Color = SKColor.Parse("#266489")
                },
                new ChartEntry(400)
                {
                    Label = "21",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#68B9C0")
                },
                new ChartEntry(100)
                {
                    Label = "18",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#90D585")
                },
                new ChartEntry(200)
                {
                    Label = "15",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#90D585")
                },
                new ChartEntry(300)
                {
                    Label = "12",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#90D585")
                },
                new ChartEntry(250)
                {
                    Label = "9",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#90D585")
                },
                new ChartEntry(130)
                {
                    Label = "6",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#90D585")
                },
                new ChartEntry(400)
                {
                    Label = "3",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#68B9C0")
                },
                new ChartEntry(400)
                {
                    Label = "0",
                    ValueLabel = "32.5",
                    Color = SKColor.Parse("#68B9C0")
                }
            };
        }

        /// <summary>
        /// A single shared instance: any code that edits its properties changes the sample for
        /// every later reader.
        /// </summary>
        public static SettingsListDB SettingsListItem = new SettingsListDB()
        {
            KeyId = 1,
            Protocol = 1,
            Name = "BBSHD EU/MaxPower",
            Description = "Bafang Road EU limits and OffRoad Max Power bdsaldaldalsdas dadsa daskdjadkjhdj dasdadajhd dsdasdasjhjhkdhsadkasjh djashdjashd ajhdkhdksah jashkjasahk dasjhk",
            Voltage = "48v",
            Author = "SampleAuthor"
        };

        public static DeviceDB SydeLioV2Device = new DeviceDB()
        {
            DeviceName = "SydeLio V2",
            DeviceId = "00000000-0000-0000-0000-fdab30fda598"
        };

        /// <summary>
        /// DateTime.Now is read once, when the type is initialised, so this trip's timestamp stays
        /// fixed for the life of the process rather than tracking the clock.
        /// </summary>
        public static TripListLabelsViewModel TripList = new TripListLabelsViewModel(new TripListDB()
        {
            KeyId = 1,
            DateTime = DateTime.Now,
            Distance = 20,
            Name = "Bla bla",
            TripType = "App",
            Time = 123124,
            AvgEfficiency = 25.3
        });

        /// <summary>
        /// AvgEfficiency is not set here, unlike TripList, so it keeps whatever default TripListDB
        /// gives it. KeyId repeats the value 1 used by the other two trips.
        /// </summary>
        public static TripListLabelsViewModel TripList2 = new TripListLabelsViewModel(new TripListDB()
        {
            KeyId = 1,
            DateTime = DateTime.Now,
            Distance = 20,
            Name = "Muhahah",
            TripType = "Display M",
            Time = 123124
        });

        public static TripListLabelsViewModel TripList3 = new TripListLabelsViewModel(new TripListDB()
        {
            KeyId = 1,
            DateTime = DateTime.Now,
            Distance = 20,
            Name = "Boh dsa",
            TripType = "Display A",
            Time = 123124
        });

        /// <summary>
        /// One shared summary with fixed figures. Its DateTime, like the trips' timestamps, is
        /// captured once at type initialisation.
        /// </summary>
        public static TripSummaryDB TripSummary = new TripSummaryDB()
        {
            KeyId = 1,
            DateTime = DateTime.Now,
            TotalTime = 123143432,
            RunningTime = 321312,
            ElapsedTicks = 32132131,
            Energy = 32.53,
            Distance = 123.4,
            MaxSpeed = 123.53,
            MaxWatts = 32141.4312,
            AvgEfficiency = 213.23,
            AvgSpeed = 23.53,
            AvgRunningSpeed = 321.89,
            MaxAcceleration25Km = 23.23,
            MaxAcceleration50Km = 123.52,
            MaxAccelerationMaxSpeed = 12.53,
            ElevationGain = 792.9
        };

    }
}
