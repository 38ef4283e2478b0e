/*
 * Holds one telemetry sample of a trip as a SQLite row. A sample can be built in two ways: from
 * the live dashboard and GPS position, or by parsing a semicolon-separated CSV line. ExportLine
 * writes the current format, and TripCSVVersions maps each known header line to a version number.
 * The CSV constructor expects the caller to have matched the header against that table and to pass
 * a map from column name to column index; it then dispatches to the parser for that version.
 * Properties marked Ignore are computed on read and are not stored as columns.
 */
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.Models
{
    public class TripDetailsDB
    {
        /// <summary>
        /// Marked AutoIncrement, so the database assigns it on insert; neither constructor sets it.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int? KeyId { get; set; }

        /// <summary>
        /// Links the sample to its trip; both constructors copy it from their id argument.
        /// </summary>
        public int? TripId { get; set; }

        public double Speed { get; set; }

        public double Voltage { get; set; }

        public double Current { get; set; }

        public double Distance { get; set; }

        public double Altitude { get; set; }

        public DateTime DateTime { get; set; }

        /// <summary>
        /// Kept in the unit that UnitsModel.MpsToKph converts from: ExportLine and SpeedGpsByUnit
        /// multiply by that factor, and ParseVersion6 divides by it when reading back.
        /// </summary>
        public double SpeedGPS { get; set; }

        /// <summary>
        /// Nullable, as are Longitude and AccuracyPosition, so "no fix" can be stored: they stay
        /// null when the live Position is null or when the CSV cell is empty.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? AccuracyPosition { get; set; }

        public int BatteryPercentage { get; set; }

        /// <summary>
        /// Count supplied by the caller of the live constructor; the class does not compute it.
        /// </summary>
        public int WrongCRCs { get; set; }

        public int AssistLevel { get; set; }

        public int OffRoadMode { get; set; }

        public byte ErrorCode { get; set; }

        public int DisplayTemp { get; set; }

        public int MotorTemp { get; set; }

        /// <summary>
        /// Stored as a double, while the other temperatures are ints, and parsed as a double in
        /// every version that has it.
        /// </summary>
        public double BatteryTemp { get; set; }

        public int ControllerTemp { get; set; }

        public int PedalCadence { get; set; }

        public int HumanTorque { get; set; }

        public int HeartRate { get; set; }

        /// <summary>
        /// Not persisted; derived from the stored voltage and current, e.g. 48 V and 10 A give 480.
        /// </summary>
        [Ignore]
        public double Power => Voltage * Current;

        /// <summary>
        /// Power divided by speed, e.g. 480 / 24 = 20. Any speed whose magnitude is below
        /// Constants.EPSILON returns 0 instead of dividing by a near-zero value.
        /// </summary>
        [Ignore]
        public double Efficiency
        {
            get
            {
                double speed = Speed;
                double power = Power;

                if (Math.Abs(speed) < Constants.EPSILON)
                {
                    return 0;
                }

                return power / speed;
            }
        }
        /// <summary>
        /// The ByUnit properties pass raw stored values through UnitsModel for display and are
        /// never written to the table.
        /// </summary>
        [Ignore]
        public double DistanceByUnit => UnitsModel.GetDistance(Distance);
        [Ignore]
        public double SpeedByUnit => UnitsModel.GetSpeed(Speed);
        /// <summary>
        /// Scales by MpsToKph first because GetSpeed is given values in the same unit as Speed.
        /// </summary>
        [Ignore]
        public double SpeedGpsByUnit => UnitsModel.GetSpeed(SpeedGPS * UnitsModel.MpsToKph);
        [Ignore]
        public double AltitudeByUnit => UnitsModel.GetAltitude(Altitude);
        [Ignore]
        public double DisplayTempByUnit => UnitsModel.GetTemperature(DisplayTemp);
        [Ignore]
        public double MotorTempByUnit => UnitsModel.GetTemperature(MotorTemp);
        [Ignore]
        public double BatteryTempByUnit => UnitsModel.GetTemperature(BatteryTemp);

        /// <summary>
        /// Parameterless constructor that lets the SQLite library create instances when it reads
        /// rows.
        /// </summary>
        public TripDetailsDB()
        {
        }

        /// <summary>
        /// Snapshots the dashboard at DateTime.Now. The dashboard's _speed and _distance fields are
        /// read directly. If Location is null, altitude and GPS speed become 0.0 and the
        /// coordinates stay null.
        /// </summary>
        public TripDetailsDB(int? id, DashboardModel dashboard, Position Location, int wrongCRCs)
        {
            this.TripId = id;
            this.Speed = dashboard._speed;
            this.Voltage = dashboard.Voltage;
            this.Current = dashboard.Current;
            this.Distance = dashboard._distance;
            this.DateTime = DateTime.Now;
            this.Altitude = Location?.Altitude ?? 0.0;
            this.SpeedGPS = Location?.Speed ?? 0.0;
            this.Latitude = Location?.Latitude;
            this.Longitude = Location?.Longitude;
            this.AccuracyPosition = Location?.Accuracy;
            this.BatteryPercentage = dashboard.BatteryPercentage;
            this.WrongCRCs = wrongCRCs;
            this.AssistLevel = dashboard.AssistLevel;
            this.OffRoadMode = dashboard.OffRoadMode;
            this.ErrorCode = dashboard.ErrorCode;
            this.DisplayTemp = dashboard.DisplayTemp;
            this.MotorTemp = dashboard.MotorTemp;
            this.BatteryTemp = dashboard.BatteryTemp;
            this.ControllerTemp = dashboard.ControllerTemp;
            this.PedalCadence = dashboard.PedalCadence;
            this.HumanTorque = dashboard.HumanTorque;
            this.HeartRate = dashboard.HeartRate;
        }

        /// <summary>
        /// Key is the exact header line and value is its version. A header must match its key
        /// character for character, including whether it ends with ';' (keys 4 and 5 do not).
        /// Versions 1 to 5 use plain column names; version 6 adds unit suffixes and has the same 24
        /// columns in the same order as ExportLine. A new dictionary is built on every access.
        /// </summary>
        public static Dictionary<string, int> TripCSVVersions
        {
            get
            {
                return new Dictionary<string, int>
                {
                    {
                        "Speed;" +
                        "Voltage;" +
                        "Current;" +
                        "Distance;" +
                        "Altitude;" +
                        "DateTime;" +
                        "SpeedGPS;" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition;" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp;" +
                        "MotorTemp;", 1
                    },
                    {
                        "Time;" +
                        "Speed;" +
                        "Voltage;" +
                        "Current;" +
                        "Distance;" +
                        "Altitude;" +
                        "Date;" +
                        "SpeedGPS;" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition;" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp;" +
                        "MotorTemp;", 2
                    },
                    {
                        "Time;" +
                        "Speed;" +
                        "Voltage;" +
                        "Current;" +
                        "Distance;" +
                        "Altitude;" +
                        "Date;" +
                        "SpeedGPS;" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition;" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp;" +
                        "MotorTemp;" +
                        "BatteryTemp;" +
                        "ControllerTemp;", 3
                    },
                    {
                        "Time;" +
                        "Speed;" +
                        "Voltage;" +
                        "Current;" +
                        "Distance;" +
                        "Altitude;" +
                        "Date;" +
                        "SpeedGPS;" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition;" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp;" +
                        "MotorTemp;" +
                        "BatteryTemp;" +
                        "ControllerTemp;" +
                        "MotorPower", 4
                    },
                    {
                        "Time;" +
                        "Speed;" +
                        "Voltage;" +
                        "Current;" +
                        "Distance;" +
                        "Altitude;" +
                        "Date;" +
                        "SpeedGPS;" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition;" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp;" +
                        "MotorTemp;" +
                        "BatteryTemp;" +
                        "ControllerTemp;" +
                        "MotorPower;" +
                        "PedalCadence;" +
                        "HumanTorque;" +
                        "HeartRate", 5
                    },
                    {
                        "Time(HH:mm:ss.fff);" +
                        "Speed(km/h);" +
                        "Voltage(V);" +
                        "Current(A);" +
                        "Distance(km);" +
                        "Altitude(m);" +
                        "Date;" +
                        "SpeedGPS(km/h);" +
                        "Latitude;" +
                        "Longitude;" +
                        "AccuracyPosition(m);" +
                        "BatteryPercentage;" +
                        "WrongCRCs;" +
                        "AssistLevel;" +
                        "OffRoadMode;" +
                        "ErrorCode;" +
                        "DisplayTemp(C);" +
                        "MotorTemp(C);" +
                        "BatteryTemp(C);" +
                        "ControllerTemp(C);" +
                        "MotorPower(W);" +
                        "PedalCadence(rpm);" +
                        "HumanTorque(Nm);" +
                        "HeartRate(bpm)", 6
                    }
                };
            }
        }   // key = header, value = version

        /// <summary>
        /// Formats with en-US culture so decimals always use '.'. The timestamp is split into a
        /// time column (HH:mm:ss.fff) and a date column (yyyy-MM-dd), which the parsers join again
        /// with 'T'. Latitude and Longitude are unformatted, so null becomes an empty cell that the
        /// parsers skip. Power, a derived value, is rounded with F0, e.g. 480.4 becomes "480". The
        /// line ends with '\n'.
        /// </summary>
        public string ExportLine => ((FormattableString)$"{this.DateTime:HH:mm:ss.fff};{this.Speed:F2};{this.Voltage:F2};{this.Current:F2};{this.Distance:F2};{this.Altitude:F2};{this.DateTime:yyyy-MM-dd};{this.SpeedGPS * UnitsModel.MpsToKph:F2};{this.Latitude};{this.Longitude};{this.AccuracyPosition:F2};{this.BatteryPercentage};{this.WrongCRCs};{this.AssistLevel};{this.OffRoadMode};{this.ErrorCode};{this.DisplayTemp};{this.MotorTemp};{this.BatteryTemp};{this.ControllerTemp};{this.Power:F0};{this.PedalCadence:F0};{this.HumanTorque:F0};{this.HeartRate:F0}\n")
                                        .ToString(new CultureInfo("en-US"));

        /// <summary>
        /// Shared by versions 1 to 5, which all use column names without unit suffixes. Every value
        /// is looked up by name, so column order does not matter, but a missing name throws and the
        /// constructor catches it. Empty GPS cells leave their property at its default (0 or null).
        /// The timestamp is left to each version, because version 1 stores it in a single column.
        /// </summary>
        private void ParsePreUnitCommonFields(Dictionary<string, int> headers_dict, String line)
        {
            String[] data = line.Split(";");

            this.Speed = double.Parse(data[headers_dict["Speed"]], CultureInfo.InvariantCulture);
            this.Voltage = double.Parse(data[headers_dict["Voltage"]], CultureInfo.InvariantCulture);
            this.Current = double.Parse(data[headers_dict["Current"]], CultureInfo.InvariantCulture);
            this.Distance = double.Parse(data[headers_dict["Distance"]], CultureInfo.InvariantCulture);
            this.Altitude = double.Parse(data[headers_dict["Altitude"]], CultureInfo.InvariantCulture);
            if (data[headers_dict["SpeedGPS"]] != "")
            {
                this.SpeedGPS = double.Parse(data[headers_dict["SpeedGPS"]], CultureInfo.InvariantCulture);
            }
            if (data[headers_dict["Latitude"]] != "")
            {
                this.Latitude = double.Parse(data[headers_dict["Latitude"]], CultureInfo.InvariantCulture);
            }
            if (data[headers_dict["Longitude"]] != "")
            {
                this.Longitude = double.Parse(data[headers_dict["Longitude"]], CultureInfo.InvariantCulture);
            }
            if (data[headers_dict["AccuracyPosition"]] != "")
            {
                this.AccuracyPosition = double.Parse(data[headers_dict["AccuracyPosition"]], CultureInfo.InvariantCulture);
            }
            this.BatteryPercentage = int.Parse(data[headers_dict["BatteryPercentage"]]);
            this.WrongCRCs = int.Parse(data[headers_dict["WrongCRCs"]]);
            this.AssistLevel = int.Parse(data[headers_dict["AssistLevel"]]);
            this.OffRoadMode = int.Parse(data[headers_dict["OffRoadMode"]]);
            this.ErrorCode = byte.Parse(data[headers_dict["ErrorCode"]]);
            this.DisplayTemp = int.Parse(data[headers_dict["DisplayTemp"]]);
            this.MotorTemp = int.Parse(data[headers_dict["MotorTemp"]]);
        }

        /// <summary>
        /// Version 1 stores the whole timestamp in one DateTime column in yyyy-MM-ddTHH:mm:ss.fff
        /// form.
        /// </summary>
        private void ParseVersion1(Dictionary<string, int> headers_dict, String line)
        {
            ParsePreUnitCommonFields(headers_dict, line);
            String[] data = line.Split(";");
            string temp = data[headers_dict["DateTime"]];
            this.DateTime = DateTime.ParseExact(temp, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the Date and Time cells with 'T' so the same exact format used by version 1 can
        /// parse them.
        /// </summary>
        private void ParseVersion2(Dictionary<string, int> headers_dict, String line)
        {
            ParsePreUnitCommonFields(headers_dict, line);

            String[] data = line.Split(";");
            string temp = data[headers_dict["Date"]] + "T" + data[headers_dict["Time"]];
            this.DateTime = DateTime.ParseExact(temp, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Versions 3 and 4 differ only by the MotorPower column, which is derived from voltage and
        /// current, so both read the same fields: version 2 plus the battery and controller
        /// temperatures.
        /// </summary>
        private void ParseVersion3_4(Dictionary<string, int> headers_dict, String line)
        {
            this.ParseVersion2(headers_dict, line);
            String[] data = line.Split(";");
            this.BatteryTemp = double.Parse(data[headers_dict["BatteryTemp"]], CultureInfo.InvariantCulture);
            this.ControllerTemp = int.Parse(data[headers_dict["ControllerTemp"]]);
        }

        /// <summary>
        /// Builds on the version 3 and 4 parser and adds cadence, torque and heart rate.
        /// </summary>
        private void ParseVersion5(Dictionary<string, int> headers_dict, String line)
        {
            this.ParseVersion3_4(headers_dict, line);
            String[] data = line.Split(";");
            this.PedalCadence = int.Parse(data[headers_dict["PedalCadence"]]);
            this.HumanTorque = int.Parse(data[headers_dict["HumanTorque"]]);
            this.HeartRate = int.Parse(data[headers_dict["HeartRate"]]);
        }

        /// <summary>
        /// Parses the current export format, whose column names carry unit suffixes, so it cannot
        /// reuse the plain-name helper. SpeedGPS is divided by MpsToKph to undo the scaling applied
        /// in ExportLine. The Power column is not read because Power is computed.
        /// </summary>
        private void ParseVersion6(Dictionary<string, int> headers_dict, String line)
        {
            String[] data = line.Split(";");
            this.Speed = double.Parse(data[headers_dict["Speed(km/h)"]], CultureInfo.InvariantCulture);
            this.Voltage = double.Parse(data[headers_dict["Voltage(V)"]], CultureInfo.InvariantCulture);
            this.Current = double.Parse(data[headers_dict["Current(A)"]], CultureInfo.InvariantCulture);
            this.Distance = double.Parse(data[headers_dict["Distance(km)"]], CultureInfo.InvariantCulture);
            this.Altitude = double.Parse(data[headers_dict["Altitude(m)"]], CultureInfo.InvariantCulture);
            string temp = data[headers_dict["Date"]] + "T" + data[headers_dict["Time(HH:mm:ss.fff)"]];
            this.DateTime = DateTime.ParseExact(temp, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (data[headers_dict["SpeedGPS(km/h)"]] != "")
            {
                this.SpeedGPS = double.Parse(data[headers_dict["SpeedGPS(km/h)"]], CultureInfo.InvariantCulture) / UnitsModel.MpsToKph;
            }
            if (data[headers_dict["Latitude"]] != "")
            {
                this.Latitude = double.Parse(data[headers_dict["Latitude"]], CultureInfo.InvariantCulture);
            }
            if (data[headers_dict["Longitude"]] != "")
            {
                this.Longitude = double.Parse(data[headers_dict["Longitude"]], CultureInfo.InvariantCulture);
            }
            if (data[headers_dict["AccuracyPosition(m)"]] != "")
            {
                this.AccuracyPosition = double.Parse(data[headers_dict["AccuracyPosition(m)"]], CultureInfo.InvariantCulture);
            }
            this.BatteryPercentage = int.Parse(data[headers_dict["BatteryPercentage"]]);
            this.WrongCRCs = int.Parse(data[headers_dict["WrongCRCs"]]);
            this.AssistLevel = int.Parse(data[headers_dict["AssistLevel"]]);
            this.OffRoadMode = int.Parse(data[headers_dict["OffRoadMode"]]);
            this.ErrorCode = byte.Parse(data[headers_dict["ErrorCode"]]);
            this.DisplayTemp = int.Parse(data[headers_dict["DisplayTemp(C)"]]);
            this.MotorTemp = int.Parse(data[headers_dict["MotorTemp(C)"]]);
            this.BatteryTemp = double.Parse(data[headers_dict["BatteryTemp(C)"]], CultureInfo.InvariantCulture);
            this.ControllerTemp = int.Parse(data[headers_dict["ControllerTemp(C)"]]);
            this.PedalCadence = int.Parse(data[headers_dict["PedalCadence(rpm)"]]);
            this.HumanTorque = int.Parse(data[headers_dict["HumanTorque(Nm)"]]);
            this.HeartRate = int.Parse(data[headers_dict["HeartRate(bpm)"]]);
        }

        /// <summary>
        /// Replaces every ',' with '.' before anything else, so values saved with a decimal comma
        /// parse under the invariant culture. Fields are separated by ';', so this replacement does
        /// not change the column split. Any failure, including an unknown version, a missing column
        /// or a bad number, is logged and swallowed. The object then keeps TripId, whatever fields
        /// were set before the failure, and defaults for the rest.
        /// </summary>
        public TripDetailsDB(int? id, Dictionary<string, int> headers_dict, String line, int version)
        {
            line = line.Replace(",", ".");
            this.TripId = id;

            try
            {
                switch (version)
                {
                    case 1:
                        this.ParseVersion1(headers_dict, line);
                        break;
 

                    case 2:
                        this.ParseVersion2(headers_dict, line);
                        break;
                    case 3:
                    case 4:
                        this.ParseVersion3_4(headers_dict, line);
                        break;

                    case 5:
                        this.ParseVersion5(headers_dict, line);
                        break;

                    case 6:
                        this.ParseVersion6(headers_dict, line);
                        break;

                    default:
                        // An unknown version jumps straight to the catch below, leaving only
                        // TripId set.
                        throw new System.Exception();
                }
            }
            catch (System.Exception e)
            {
                Log.Debug("Error parsing line " + e.Message, "", "", 0);
            }
        }
    }
}
