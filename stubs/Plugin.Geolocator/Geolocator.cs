// Stand-in for Xam.Plugin.Geolocator (not served here): the phone's GPS is a device, so while listening
// it replays the track file named by SYDELIO_TRACK_FILE (GPX trkpt/rtept, or "lat,lon[,alt]" CSV lines),
// one position per interval. With no file set, no position comes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public enum ActivityType { Other, Fitness }

    public enum GeolocationError { PositionUnavailable }

    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        /// <summary>Metres per second.</summary>
        public double Speed { get; set; }
        /// <summary>Metres.</summary>
        public double Accuracy { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationEnabled { get; }
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new TrackGeolocator();
    }

    class TrackGeolocator : IGeolocator
    {
        const double EarthRadius = 6371000;
        // The accuracy the replayed fixes claim, in metres.
        const double FixAccuracy = 5;
        CancellationTokenSource listening;

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening => listening != null;
        public bool IsGeolocationEnabled => true;
        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            if (minimumTime < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(minimumTime));
            if (IsListening)
                throw new InvalidOperationException("Already listening");
            listening = new CancellationTokenSource();
            // Positions are raised where listening started (the main thread when started from there).
            Replay(minimumTime, minimumDistance, SynchronizationContext.Current, listening.Token);
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            listening?.Cancel();
            listening = null;
            return Task.FromResult(true);
        }

        async void Replay(TimeSpan interval, double minimumDistance, SynchronizationContext context, CancellationToken token)
        {
            var file = Environment.GetEnvironmentVariable("SYDELIO_TRACK_FILE");
            if (string.IsNullOrEmpty(file))
                return;
            List<Position> track;
            try
            {
                track = Read(file);
            }
            catch (Exception)
            {
                Raise(context, () => PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable)));
                return;
            }
            var seconds = Math.Max(interval.TotalSeconds, 0.1);
            Position last = null;
            var steps = 0;
            foreach (var point in track)
            {
                await Task.Delay(TimeSpan.FromSeconds(seconds), token).ContinueWith(t => { });
                if (token.IsCancellationRequested)
                    return;
                steps++;
                var distance = last == null ? 0 : Distance(last, point);
                if (last != null && distance < minimumDistance)
                    continue;
                var position = new Position(point.Latitude, point.Longitude)
                {
                    Altitude = point.Altitude,
                    Speed = distance / (seconds * steps),
                    Accuracy = FixAccuracy
                };
                last = position;
                steps = 0;
                Raise(context, () => PositionChanged?.Invoke(this, new PositionEventArgs(position)));
            }
        }

        static void Raise(SynchronizationContext context, Action raise)
        {
            if (context != null)
                context.Post(_ => raise(), null);
            else
                raise();
        }

        static double Distance(Position a, Position b)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(Rad(b.Longitude - a.Longitude) / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Sqrt(h));
        }

        static List<Position> Read(string file)
        {
            var text = File.ReadAllText(file);
            if (text.TrimStart().StartsWith("<"))
            {
                return XDocument.Parse(text).Descendants()
                    .Where(e => e.Name.LocalName == "trkpt" || e.Name.LocalName == "rtept")
                    .Select(e => new Position(Number((string)e.Attribute("lat")), Number((string)e.Attribute("lon")))
                    {
                        Altitude = e.Elements().Where(c => c.Name.LocalName == "ele").Select(c => Number(c.Value)).FirstOrDefault()
                    }).ToList();
            }
            var track = new List<Position>();
            foreach (var line in text.Split('\n'))
            {
                var cells = line.Split(',');
                // Lines that are not numbers (a header, a comment) are skipped.
                if (cells.Length >= 2 && double.TryParse(cells[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    && double.TryParse(cells[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                {
                    double alt = 0;
                    if (cells.Length >= 3)
                        double.TryParse(cells[2], NumberStyles.Float, CultureInfo.InvariantCulture, out alt);
                    track.Add(new Position(lat, lon) { Altitude = alt });
                }
            }
            return track;
        }

        static double Number(string value) => double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
