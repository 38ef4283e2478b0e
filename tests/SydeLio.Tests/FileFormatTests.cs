using System.Text;
using SydeLio.Models;
using SydeLio.Parsers;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The files the jobs exchange: a ride's CSV export read back by the ride import, and an ASI parameter XML.</summary>
    public class FileFormatTests
    {
        // what the ride import does with a header line and a data line
        static TripDetailsDB Import(string header, string line)
        {
            var headers = new Dictionary<string, int>();
            var names = header.Split(";");
            for (var j = 0; j < names.Length; j++)
                headers.Add(names[j], j);
            return new TripDetailsDB(7, headers, line, TripDetailsDB.TripCSVVersions[header]);
        }

        [Fact]
        public void AnExportedRideLineIsImportedBackAndOlderExportsStillRead()
        {
            var sample = new TripDetailsDB
            {
                DateTime = new DateTime(2024, 5, 1, 10, 4, 5, 250), Speed = 23.45, Voltage = 48.2, Current = 6.5, Distance = 12.34, Altitude = 81.5,
                SpeedGPS = 6.5, Latitude = 38.71234, Longitude = -9.14321, AccuracyPosition = 4.5, BatteryPercentage = 77, WrongCRCs = 2, AssistLevel = 3,
                OffRoadMode = 1, ErrorCode = 21, DisplayTemp = 31, MotorTemp = 55, BatteryTemp = 29.5, ControllerTemp = 40, PedalCadence = 70, HumanTorque = 25, HeartRate = 120,
            };
            var latest = TripDetailsDB.TripCSVVersions.First(v => v.Value == TripDetailsDB.TripCSVVersions.Values.Max()).Key;
            var back = Import(latest, sample.ExportLine.TrimEnd('\n'));
            Assert.Equal(7, back.TripId);
            Assert.Equal(sample.DateTime, back.DateTime);
            Assert.Equal((sample.Speed, sample.Voltage, sample.Current, sample.Distance, sample.Altitude), (back.Speed, back.Voltage, back.Current, back.Distance, back.Altitude));
            Assert.Equal(sample.SpeedGPS, back.SpeedGPS, 2);
            Assert.Equal((sample.Latitude, sample.Longitude, sample.AccuracyPosition), (back.Latitude, back.Longitude, back.AccuracyPosition));
            Assert.Equal((77, 2, 3, 1, (byte)21, 31, 55, 29.5, 40, 70, 25, 120), (back.BatteryPercentage, back.WrongCRCs, back.AssistLevel, back.OffRoadMode, back.ErrorCode,
                back.DisplayTemp, back.MotorTemp, back.BatteryTemp, back.ControllerTemp, back.PedalCadence, back.HumanTorque, back.HeartRate));

            // a version 2 export from a comma-decimal phone, without a position
            var v2 = TripDetailsDB.TripCSVVersions.First(v => v.Value == 2).Key;
            back = Import(v2, "10:04:05.250;23,45;48,2;6,5;12,34;81,5;2024-05-01;;;;;77;2;3;1;21;31;55;");
            Assert.Equal((sample.DateTime, 23.45, 12.34, 77, 55), (back.DateTime, back.Speed, back.Distance, back.BatteryPercentage, back.MotorTemp));
            Assert.Null(back.Latitude);
        }

        static IList<AsiParameterModel> Parse(string parameters) => AsiSettingsXmlParser.GetSettings(new MemoryStream(Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\"?><ArrayOfSerializableParameter>" + parameters + "</ArrayOfSerializableParameter>")));

        static string Parameter(int address, int value) => $"<SerializableParameter><Address>{address}</Address><Value>{value}</Value></SerializableParameter>";

        [Fact]
        public void AnAsiParameterFileGivesOneSettingPerEntryOrNothingWhenAnEntryIsBad()
        {
            var settings = Parse(Parameter(12, -300) + Parameter(4095, 32767));
            Assert.Equal(new[] { (12, -300), (4095, 32767) }, settings.Select(s => ((int)s.Address, (int)s.Value)));
            Assert.Null(Parse(Parameter(12, 1) + Parameter(13, 40000)));
            Assert.Null(AsiSettingsXmlParser.GetSettings(new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Other/>"))));
        }
    }
}
