/*
 * Checks the phone's GPS position against a path of longitude/latitude pairs and turns that into
 * turn-by-turn data. UpdateLocationOnPath projects the position and path points to spherical
 * Mercator and finds the first segment within 20 projected units. It records the time the phone
 * was last on track and its ground distance to the path's last point. IsOffTrack,
 * IsDestinationReached and GetNavigationData read that stored state, so they reflect the latest
 * update, which needs CurrentPath to be set first.
 */
using SydeLio.Models;
using SydeLio.ModelsGraphHopper;
using SydeLio.Services;
using SydeLio.Utils;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Numerics;
using Mapsui.Projections;

namespace SydeLio.ViewModels
{
    public class DirectionsTrackViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays at DateTime.MinValue until the phone is first matched to a segment, so IsOffTrack
        /// is true until then.
        /// </summary>
        private DateTime _lastTimeOnTrack;
        /// <summary>
        /// Index of the matched segment (segment i runs from point i to point i+1), or -1 when no
        /// segment matched.
        /// </summary>
        private int _currentSegment = 0;
        private int _lastDistance;

        public ICoordinatePath CurrentPath { get; set; } = null;

        // returns true if the last track segment and the phone is at a distance closer than 20 meters from the path's last point,
        // which is pretty close
        public bool IsDestinationReached => CurrentPath != null
                                            && _currentSegment == CurrentPath.Coordinates.Length - 2
                                            && _lastDistance < 20;
        /// <summary>
        /// Off track once no segment has matched for more than 10 seconds.
        /// </summary>
        public bool IsOffTrack => DateTime.Now - _lastTimeOnTrack > TimeSpan.FromSeconds(10);

        private float DistanceFromSegment(Vector2 posv, Vector2 av, Vector2 bv)
        {
            float l2 = Vector2.DistanceSquared(av, bv);
            // A zero-length segment falls back to the distance from its single point.
            if (l2 == 0) return Vector2.Distance(posv, av);

            // Clamps the projection parameter to the segment, e.g. a=(0,0), b=(10,0), pos=(15,3)
            // gives 150/100=1.5, clamped to 1, so the distance is to b: sqrt(25+9)≈5.83.
            float t = Math.Max(0, Math.Min(1, Vector2.Dot(posv - av, bv - av) / l2));

            Vector2 projection = av + t * (bv - av);  // Projection falls on the segment

            return Vector2.Distance(posv, projection);
        }

        // a spherical Mercator length is the ground length divided by cos(latitude)
        private float GroundScale(Position gpsLoc) => (float)Math.Cos(gpsLoc.Latitude * Math.PI / 180);

        /// <summary>
        /// Converts the projected coordinates to float, which is what Vector2 holds.
        /// </summary>
        private Vector2 FromSphMerc(Tuple<double, double> t)
        {
            return new Vector2((float)t.Item1, (float)t.Item2);
        }

        private int SegmentOnTrack()
        {
            Position gpsLoc = LocationService.Instance.Position;
            Vector2 posv = FromSphMerc(SphericalMercator.FromLonLat(gpsLoc.Longitude, gpsLoc.Latitude).ToTuple());

            Vector2 av = Vector2.Zero;
            Vector2 bv = Vector2.Zero;

            // we keep an array of lon, lat coordinates
            for (int i = 0; i < CurrentPath.Coordinates.Length - 1; i++)
            {
                // Reuses the previous segment's end point as this segment's start, so each point
                // is projected once; only the first pass, while bv is still zero, projects point
                // i.
                av = (bv == Vector2.Zero) ? FromSphMerc(SphericalMercator.FromLonLat(CurrentPath.Coordinates[i][0], CurrentPath.Coordinates[i][1]).ToTuple()) : bv;
                bv = FromSphMerc(SphericalMercator.FromLonLat(CurrentPath.Coordinates[i + 1][0], CurrentPath.Coordinates[i + 1][1]).ToTuple());

                Vector2 v1_aux = av - posv;
                Vector2 v2_aux = bv - posv;

                // optimization: too far from segments
                if (Vector2.DistanceSquared(posv, av) > 10000
                    && Vector2.DistanceSquared(posv, bv) > 10000
                    && Vector2.Dot(v1_aux, v2_aux) > 0)
                {
                    continue;
                }

                // but a track segment might be very long, like 100 km or more, so check the distance from it
                if (DistanceFromSegment(posv, av, bv) < 20)
                {
                    Log.Debug($"Segment {i} is close enough");
                    return i;
                }
            }

            return -1;
        }

        public void UpdateLocationOnPath()
        {
            _currentSegment = SegmentOnTrack();
            if (_currentSegment >= 0)
            {
                _lastTimeOnTrack = DateTime.Now;
            }
            // distance from the phone to the path's last point, for the destination check
            Position gpsLoc = LocationService.Instance.Position;
            double[] last = CurrentPath.Coordinates[CurrentPath.Coordinates.Length - 1];
            // Scales the projected distance to metres, e.g. 100 units at 60° latitude times cos
            // 60° = 0.5 gives 50.
            _lastDistance = (int)(Vector2.Distance(FromSphMerc(SphericalMercator.FromLonLat(gpsLoc.Longitude, gpsLoc.Latitude).ToTuple()),
                FromSphMerc(SphericalMercator.FromLonLat(last[0], last[1]).ToTuple())) * GroundScale(gpsLoc));
        }

        public void SetFromGraphHopper(GraphHopperPath graphHopperPath)
        {
            CurrentPath = graphHopperPath;
        }

        private int DistancetoInstruction(GraphHopperPath ghp, GraphHopperInstruction ghi)
        {
            Position gpsLoc = LocationService.Instance.Position;
            var posv = SphericalMercator.FromLonLat(gpsLoc.Longitude, gpsLoc.Latitude);
            var insv = SphericalMercator.FromLonLat(ghp.Coordinates[ghi.Interval[0]][0], ghp.Coordinates[ghi.Interval[0]][1]);
            var distance = Vector2.Distance(
                    new Vector2((float)posv.Item1, (float)posv.Item2),
                    new Vector2((float)insv.Item1, (float)insv.Item2)) * GroundScale(gpsLoc);
            // Rounds to the nearest 50 above 100 m, e.g. 137 becomes 50*(162/50)=150, and to the
            // nearest 10 otherwise, e.g. 63 becomes 60.
            if (distance > 100)
            {
                // 50 meter rounding
                return 50 * (((int)distance + 25) / 50);
            }
            else
            {
                // 10 meter rounding
                return 10 * (((int)distance + 5) / 10);
            }
        }


        public NavigationDataModel GetNavigationData()
        {
            // Returns null unless the path came from GraphHopper, because only that path type
            // carries instructions.
            if (CurrentPath == null || CurrentPath.Source != ICoordinatePath.PathSource.GraphHopper) return null;
            var gp = CurrentPath as GraphHopperPath;
            // Picks the first instruction starting after the matched segment; with segment -1 that
            // is the first instruction at index 0 or later.
            var currentInstruction = gp.Instructions.FirstOrDefault(i => i.Interval[0] > _currentSegment);

            int distanceToNext = DistancetoInstruction(gp, currentInstruction);

            // Remaining distance is the rounded distance to the next instruction plus the
            // distances of that instruction and all later ones.
            double remanining = distanceToNext + gp.Instructions.Where(i => i.Interval[0] >= currentInstruction.Interval[0]).Select(i => i.Distance).Sum();
            return new NavigationDataModel
            {
                Sign = IsDestinationReached ? (byte)DirectionSign.Destination : (byte)currentInstruction.Sign,
                DistanceToNext = distanceToNext,
                RemainingDistance = remanining,
                StreetName = currentInstruction.StreetName,
                Text = currentInstruction.Text,
                Instructions = gp.Instructions
            };
        }

        public void ClearPath()
        {
            CurrentPath = null;
        }
    }
}
