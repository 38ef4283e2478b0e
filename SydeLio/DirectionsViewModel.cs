/*
 * Drives route navigation and GPX import for a map page. RouteTo asks DirectionsApi for a route,
 * loads its first path into Track, rebuilds the slope-coloured altitude plot and raises change
 * notices for the computed panel strings. Each UpdateLocation call while navigation is active
 * moves Track along the path. It re-routes once when the rider goes off a GraphHopper path, and
 * when connected it sends a packed status message, at most every three seconds. GPX import stores
 * the picked file's points as a trip and exposes them as GPXPath. NavigationState decides which
 * panels the bound visibility flags show.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.ModelsGraphHopper;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using Mapsui.Projections;
using Mapsui.UI.Forms;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio
{
    public class DirectionsViewModel : BaseViewModel
    {
        private GPXModel _gpxModel;
        public Command ImportGPXCommand { get; set; }
        public GPXModel GpxModel
        {
            get => _gpxModel;
            set => SetProperty(ref _gpxModel, value);
        }


        private ICoordinatePath _gPXPath;
        public ICoordinatePath GPXPath
        {
            get => _gPXPath;
            set => SetProperty(ref _gPXPath, value);
        }
        /// <summary>
        /// Read once when the view model is built. If App.DB_Trips is null this stays null, and
        /// TimeToArrival and ArrivalTime then show placeholders.
        /// </summary>
        private TripDisplayStatsDetailsDB _odo = App.DB_Trips?.GetLastDisplayStats();


        private PlotModel _altitudeModel;
        private GraphHopperLocation _currentDestination;
        private NavigationState _navigationState = NavigationState.Map;
        private MapView _openMapView;
        private bool _wasOffTrack;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first SendNavigationDataToDisplay call always passes
        /// the three-second gate.
        /// </summary>
        private DateTime _lastNavigationSend;
        
        public PlotModel AltitudeModel
        {
            get => _altitudeModel;
            set => SetProperty(ref _altitudeModel, value);
        }
        
        
        /// <summary>
        /// Checked in order: no path yet, then arrival, then the current instruction. The last text
        /// appears only when GetNavigationData returns null for a live path.
        /// </summary>
        public string DirectionText => Track.CurrentPath == null ?
        "Press Navigate button to go!" :
        Track.IsDestinationReached ?
        $"You have arrived at the destination!" :
        Track.GetNavigationData() is NavigationDataModel nav ?
        $"In {nav.DistanceToNext}m, {nav.Text}" :
        "No current instruction";

        public string DistanceToDestinationString
        {
            get
            {
                if(Track?.GetNavigationData()?.RemainingDistance is double d)
                {
                    if(MySettings.Default.IsMiles)
                    {
                        // d is in metres, so it is converted to kilometres before the mile factor
                        // is applied.
                        double miles = d / 1000 * MySettings.KM_TO_MILES;
                        if (miles >= 0.1) return $"{miles:F1} mi";

                        // Under 0.1 mi the value switches to feet, rounded down to a multiple of
                        // ten by integer division. For example, 0.05 mi gives 264 ft, which shows
                        // as "260 ft".
                        int feet = (int)(miles * 5280);
                        return $"{feet / 10 * 10} ft";
                    } else
                    {
                        // Exactly 1000 m still shows as metres, while 1500 m shows "1.5 km". The
                        // metre value is not rounded.
                        if (d > 1000) return $"{d / 1000.0:F1} km";
                        return $"{d} m";
                    }
                }
                return "";
            }
        }

        public DirectionsTrackViewModel Track { get; set; } = new DirectionsTrackViewModel();

        public string TimeToArrival
        {
            get
            {
                if (_odo == null) return "---";

                double? distKm = Track?.GetNavigationData()?.RemainingDistance / 1000;
                if (!distKm.HasValue) return "";

                // Falls back to 15 when the stored average is zero or negative, so the division
                // below never uses zero.
                double avgSpeed = _odo.ODOAvgSpeed > 0 ? _odo.ODOAvgSpeed : 15.0;
                double? hours = distKm / avgSpeed;
                // The fractional hour becomes minutes. For example, 5 km at 20 km/h gives 0.25 h,
                // which shows "15m", and 30 km at 15 km/h gives 2 h, which shows "2h 0m".
                double? minutes = hours % 1 * 60;

                return hours >= 1 
                    ? $"{(int)hours.Value}h {(int)minutes.Value}m"
                    : $"{(int)minutes.Value}m";
            }
        }

        public string ArrivalTime
        {
            get
            {
                if (_odo == null) return "--:--";

                double? distKm = Track?.GetNavigationData()?.RemainingDistance / 1000;
                if (!distKm.HasValue) return "";

                double avgSpeed = _odo.ODOAvgSpeed > 0 ? _odo.ODOAvgSpeed : 15.0;
                double hours = distKm.Value / avgSpeed;

                // Uses local time, with the same speed fallback as TimeToArrival.
                var arrival = DateTime.Now.AddHours(hours);
                return arrival.ToString("HH:mm");
            }
        }


        /// <summary>
        /// The stored range is printed with no decimals. Only the unit label follows IsMiles, and
        /// the number is not converted here.
        /// </summary>
        public string EstimatedRange => string.Format("{0:F0}{1}", 
            MySettings.Default.LatestRange,
            MySettings.Default.IsMiles ? "mi" : "km");


        private void SendNavigationDataToDisplay()
        {
            // Only send once every three seconds
            if (TimeSpan.Compare(DateTime.Now - _lastNavigationSend, TimeSpan.FromSeconds(3)) < 0)
                return;

            _lastNavigationSend = DateTime.Now;

            NavigationDataModel nav = Track.GetNavigationData();
            if (nav == null)
                return;

            // Layout: byte 0 holds the turn sign, offset 1 holds DistanceToNext, offset 5 holds
            // the remaining seconds, and offset 9 onward holds the street name. Bytes that are not
            // written stay zero.
            byte[] messageData = new byte[40];
            messageData[0] = nav.Sign;
            // BitConverter bytes are reversed, which makes them big-endian on little-endian
            // platforms.
            messageData.PutBytes(BitConverter.GetBytes(nav.DistanceToNext).Reverse().ToArray(), pos: 1);
            TripListDB lastTrip = MySettings.Default.LastTripListAdded;
            // Trip distance (km) over trip time (ms), in metres per second. A 0/0 trip gives NaN, which
            // the check below replaces; a non-zero distance over zero time gives infinity and is not replaced.
            double averageSpeed = lastTrip != null
                ? lastTrip.Distance * 1000 / (lastTrip.Time / 1000.0)
                : 20.0;

            if (double.IsNaN(averageSpeed))
                averageSpeed = 5.555555555555555;

            // Metres divided by metres per second gives seconds to arrival, truncated to an int.
            // For example, 2000 m at 5 m/s gives 400.
            messageData.PutBytes(BitConverter.GetBytes((int)(nav.RemainingDistance / averageSpeed)).Reverse().ToArray(), pos: 5);
            string streetName = nav.StreetName;

            // The name is cut to 31 characters so that offset 9 plus 31 bytes ends exactly at the
            // 40-byte buffer.
            if (streetName.Length > 31)
                streetName = streetName.Substring(0, 31);

            // Encoding.ASCII replaces any non-ASCII character with '?', one byte per character.
            messageData.PutBytes(Encoding.ASCII.GetBytes(streetName), pos: 9);
            Util.SendRequestOnce(Request.DirectionsInfoV1, messageData);
        }

        private void RefreshNavigationPanel()
        {
            // These properties are computed with no backing field, so bindings only update when
            // these notices are raised by hand.
            OnPropertyChanged(nameof(DistanceToDestinationString));
            OnPropertyChanged(nameof(TimeToArrival));
            OnPropertyChanged(nameof(ArrivalTime));
            OnPropertyChanged(nameof(DirectionText));
        }

        /// <summary>
        /// coords[0] is longitude and coords[1] is latitude, passed in that order to
        /// SphericalMercator.
        /// </summary>
        private System.Numerics.Vector2 FromCoords(double[] coords)
        {
            // note, order switched here
            var (x, y) = SphericalMercator.FromLonLat(coords[0], coords[1]);
            return new System.Numerics.Vector2((float)x, (float)y);
        }

        /// <summary>
        /// A higher rise over run gets a darker blue. For example, 0.08 falls in the third band.
        /// Any descent or flat segment falls to the lightest colour, and so does NaN, because every
        /// comparison with NaN is false.
        /// </summary>
        private OxyColor SteepnessColor(double steepness)
        {
            // in cm / cm
            if (steepness > 0.15)
            {
                return OxyColor.FromRgb(0, 0x44, 0x66);
            } else if (steepness > 0.1)
            {
                return OxyColor.FromRgb(0, 0x66, 0x99);
            } else if (steepness > 0.05)
            {
                return OxyColor.FromRgb(0, 0x88, 0xcc);
            } else if (steepness > 0.01)
            {
                return OxyColor.FromRgb(26, 178, 255);
            } else
            {
                return OxyColor.FromRgb(102, 204, 255);
            }
        }

        private OxyColor FadedColor(OxyColor original)
        {
            // Keeps the hue and sets alpha to 0xB4, so the area fill is partly transparent under
            // its solid outline.
            return OxyColor.FromArgb(0xB4, original.R, original.G, original.B);
        }

        private ICoordinatePath _currentAltitudePath;
        /// <summary>
        /// Needs at least one coordinate carrying an elevation at index 2, because the min and max
        /// start from the first point. Also stores the path for GetEndpointNodes and ZoomToPath.
        /// </summary>
        private void ShowAltitudeGraph(ICoordinatePath path)
        {
            _currentAltitudePath = path;
            var model = new PlotModel();
            var whiteColor = OxyColor.FromRgb(255, 255, 255);
            model.Background = OxyColor.FromRgb(0, 0, 0);
            model.Title = "Altitude";
            model.TitleColor = whiteColor;
            model.TextColor = whiteColor;

            double[] lastCoords = null;
            double distance = 0;

            double minElevation = path.Coordinates[0][2];
            double maxElevation = path.Coordinates[0][2];
            OxyColor currentSteepness = SteepnessColor(0);
            var series = new AreaSeries
            {
                Color = currentSteepness,
                Fill = FadedColor(currentSteepness)
            };

            model.Series.Add(series);
            
            foreach (var coords in path.Coordinates)
            {
                if (coords[2] > maxElevation)
                    maxElevation = coords[2];
                if (coords[2] < minElevation)
                    minElevation = coords[2];

                var point = FromCoords(coords);

                // The first point has no predecessor, so its gain is 0, which matches the starting
                // colour and creates no new series.
                double elevationGain = 0;
                if (lastCoords != null)
                {
                    double currentDistance = Util.DistanceBetweenLonLatPoints(
                        new System.Numerics.Vector2((float)lastCoords[0], (float)lastCoords[1]),
                        new System.Numerics.Vector2((float)coords[0], (float)coords[1]));
                    distance += currentDistance;
                    // Elevation change over segment length. Two points at the same position give a
                    // zero length, which yields infinity or NaN here.
                    elevationGain = (coords[2] - lastCoords[2]) / currentDistance;
                }

                lastCoords = coords;
                var steepness = SteepnessColor(elevationGain);
                if (steepness != currentSteepness)
                {
                    // Create a new slope segment
                    currentSteepness = steepness;
                    // The new series begins with the previous series' last point so that adjacent
                    // coloured areas join without a gap. The first point never changes colour, so
                    // the previous series is never empty at this point.
                    var lastPlotPoint = series.Points.LastOrDefault();
                    series = new AreaSeries
                    {
                        Color = steepness,
                        Fill = FadedColor(steepness)
                    };
                    series.Points.Add(lastPlotPoint);
                    model.Series.Add(series);
                }
                // X is in kilometres because the summed segment lengths are divided by 1000.
                series.Points.Add(new DataPoint(distance / 1000, coords[2]));
            }

            // Set up the x axis to match distance traveled elsewhere in the app, not to be painfully long
            double scaleFactor = path.TotalDistance / distance;

            // Each series is copied into a new one with scaled X values and the same colours, and
            // the model's list is then replaced.
            var newModelSeries = new List<Series>();
            foreach(var modelSeries in model.Series)
            {
                var oldSeries = modelSeries as AreaSeries;
                var newSeries = new AreaSeries
                {
                    Color = oldSeries.Color,
                    Fill = oldSeries.Fill
                };
                foreach(var dataPoint in oldSeries.Points)
                {
                    newSeries.Points.Add(new DataPoint(dataPoint.X * scaleFactor, dataPoint.Y));
                }
                newModelSeries.Add(newSeries);
            }
            model.Series.Clear();
            foreach(var newSeries in newModelSeries)
            {
                model.Series.Add(newSeries);
            }

            // Pads the elevation range by 100 on each side and keeps the top at 500 or more, so
            // flat routes do not fill the whole plot height.
            model.Axes.Add(new LinearAxis { 
                Minimum = minElevation - 100, 
                Maximum = Math.Max(500, maxElevation + 100), 
                AxislineColor = whiteColor, 
                IsZoomEnabled = false, 
                IsPanEnabled = false 
            });
            AltitudeModel = model;
            // Every rebuild attaches the handler to the new model, so touching the plot zooms the
            // map to the section currently shown.
            AltitudeModel.TouchDelta += Model_TouchDelta;
        }


        private void Model_TouchDelta(object sender, OxyTouchEventArgs e)
        {
            var (start, end) = GetEndpointNodes();
            ZoomToPath(start, end);
        }

        /// <summary>
        /// Turns the visible range of Axes[1], read as kilometres, into coordinate indices by
        /// walking cumulative segment lengths. For example, with cumulative lengths 0, 400, 900 and
        /// 1500 and a view of 0.5 to 1.0 km, start becomes 1, where 900 first exceeds 500, and end
        /// becomes 3, where 1500 first reaches 1000.
        /// </summary>
        private (int start, int end) GetEndpointNodes()
        {
            // Kilometres are converted to metres and clamped to the range from 0 to the path's
            // TotalDistance.
            double min = Math.Max(0, AltitudeModel.Axes[1].ActualMinimum * 1000);
            double max = Math.Min(_currentAltitudePath.TotalDistance, AltitudeModel.Axes[1].ActualMaximum * 1000);

            int startIndex = -1, endIndex = -1;
            double distance = 0;
            for(int i = 1; i < _currentAltitudePath.Coordinates.Length; i++)
            {
                distance += Util.DistanceBetweenLonLatPoints(
                    new Vector2((float)_currentAltitudePath.Coordinates[i - 1][0], (float)_currentAltitudePath.Coordinates[i - 1][1]),
                    new Vector2((float)_currentAltitudePath.Coordinates[i][0], (float)_currentAltitudePath.Coordinates[i][1]));

                if(startIndex < 0 && min < distance)
                {
                    startIndex = i - 1;
                }
                if(endIndex < 0 && max <= distance)
                {
                    endIndex = i;
                }
            }

            // When no point lies beyond min, the start falls back to the point before end.
            if (startIndex < 0) startIndex = endIndex - 1;

            return (startIndex, endIndex);
        }

        public async Task RouteTo(GraphHopperLocation destination)
        {
            // A null destination is ignored and the current route stays in place.
            if (destination == null) return;

            // Kept so that UpdateLocation can re-route to the same place after going off track.
            _currentDestination = destination;

            GraphHopperResponse directions = await DirectionsApi.Route(destination);
            Track.SetFromGraphHopper(directions.Paths.FirstOrDefault());

            // Raises the notice as "CurrentPath" on this view model, because nameof uses only the
            // final member name.
            OnPropertyChanged(nameof(Track.CurrentPath));
            ShowAltitudeGraph(Track.CurrentPath);
            RefreshNavigationPanel();
        }
        
        /// <summary>
        /// The map view is held so that ZoomToPath can move its navigator.
        /// </summary>
        public DirectionsViewModel(MapView openMapView)
        {
            _openMapView = openMapView;
            ImportGPXCommand = new Command(async () => await ExecuteImportGPXCommand());
        }

        async Task ExecuteImportGPXCommand()
        {
            FileResult fileResult = null;

            try
            {
                // A picker exception is logged and treated the same as a cancel: fileResult stays
                // null.
                fileResult = await FilePicker.PickAsync(new PickOptions { PickerTitle = "Select a GPX file" });
            }
            catch (Exception e)
            {
                Log.Debug("Exception picking file " + e.Message);
            }

            Log.Debug("file pick " + fileResult?.FullPath);
            if (fileResult == null)
                return;

            // The extension check uses the default culture-sensitive EndsWith, and case must
            // match.
            if (!fileResult.FileName.EndsWith(".gpx"))
            {
                Util.ToastAlert("Choose a .gpx file to import");
                return;
            }


            // Cleared first, so bindings see no model while the new file is parsed.
            GpxModel = null;
            // The whole file is read into memory before parsing.
            using (var stream = new MemoryStream(await System.IO.File.ReadAllBytesAsync(fileResult.FullPath)))
            {
                GpxModel = GPXModel.FromStream(stream);
            }

            if (GpxModel == null)
            {
                Log.Debug("GPX import failed!");
                Util.ToastAlert("GPX import failed!");
                return;
            }

            Log.Debug($"GPX import success");

            OnPropertyChanged(nameof(IsGPXPanelVisible));

            var existingTrips = App.DB_Trips.GetAllTrips();
            // Only the first track is used. A trip with the same name is reused instead of storing
            // the points a second time.
            if (existingTrips.Any(trip => trip.Name == GpxModel.Tracks[0].Name))
            {
                int? keyId = existingTrips.First(trip => trip.Name == GpxModel.Tracks[0].Name).KeyId;
                Log.Debug("Trip " + GpxModel.Tracks[0].Name + " already exists in DB");
                GPXPath = new GenericCoordinatePath(keyId);
                OnPropertyChanged(nameof(IsGPXPanelVisible));
                return;
            }

            (TripListDB TripListItem, TripSummaryDB TripSummary) = App.DB_Trips.InitialiseTripSummary(GpxModel.Tracks[0].Name, "GPX");
            var startDateTime = DateTime.UtcNow;

            // Track points
            List<double[]> coords = new();
            // Inserts points off the UI thread while a progress dialog is shown. A point whose
            // time is missing or cannot be parsed is stored with the default time.
            await Task.Run(() =>
            {
                var totalPts = GpxModel.Tracks[0].Segments.Sum(s => s.Points.Length);
                Log.Debug($"Total pts to store: {totalPts}");
                int storedPts = 0;
                using (var progress = Acr.UserDialogs.UserDialogs.Instance.Progress("Importing file...\n\n"))
                {
                    foreach (var segment in GpxModel.Tracks[0].Segments)
                    {
                        foreach (var point in segment.Points)
                        {
                            var tripDetailsItem = new TripDetailsDB()
                            {
                                TripId = TripSummary.KeyId,
                                Longitude = point.Longitude,
                                Latitude = point.Latitude,
                                Altitude = point.Elevation,
                                DateTime = DateTime.TryParse(point.DateTime, out var pointTime) ? pointTime : default,
                            };

                            App.DB_Trips.InsertTripDetailLock(tripDetailsItem);

                            coords.Add(new double[] { point.Longitude, point.Latitude });

                            storedPts++;
                            // Integer division truncates. For example, 3 of 8 points stored shows
                            // 37 percent.
                            progress.PercentComplete = 100 * storedPts / totalPts;
                        }
                    }

                    // The summary is saved only after every point is inserted.
                    App.DB_Trips.UpdateTripSummary(TripListItem, TripSummary);
                }
            });

            GPXPath = new GenericCoordinatePath(TripSummary.KeyId);
            OnPropertyChanged(nameof(IsGPXPanelVisible));
        }

        public void SetNavigationState(NavigationState newState)
        {
            // All visibility flags derive from this one field, so each is re-raised together.
            _navigationState = newState;
            RefreshStatusBools();
        }

        /// <summary>
        /// The map-only state is the only one that hides the destination panel.
        /// </summary>
        public bool IsDestinationPanelVisible =>
            _navigationState != NavigationState.Map;

        public bool IsDestinationSelected =>
            _navigationState == NavigationState.Destination;

        public bool IsNavigationReady =>
            _navigationState == NavigationState.NavigationReady;

        public bool IsNavigationActive =>
            _navigationState == NavigationState.NavigationActive;

        public bool ShowNavigationPanel =>
            IsNavigationActive || IsNavigationReady;
        public bool IsGPXPanelVisible =>
            GPXPath != null;

        private void RefreshStatusBools()
        {
            OnPropertyChanged(nameof(IsDestinationPanelVisible));
            OnPropertyChanged(nameof(IsDestinationSelected));
            OnPropertyChanged(nameof(IsNavigationReady));
            OnPropertyChanged(nameof(IsNavigationActive));
            OnPropertyChanged(nameof(ShowNavigationPanel));
            OnPropertyChanged(nameof(IsGPXPanelVisible));
        }

        /// <summary>
        /// Marshals to the main thread because the map is a UI object. This uses the last path
        /// given to ShowAltitudeGraph.
        /// </summary>
        public void ZoomToPath(int start = -1, int end = -1)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _openMapView.Map.Navigator.ZoomToBox(_currentAltitudePath.GetBoundingBox(start, end));
            });
        }

        public void ClearGPX()
        {
            GPXPath = null;
            OnPropertyChanged(nameof(IsGPXPanelVisible));
        }

        public void UpdateLocation()
        {
            // Location updates are ignored unless navigation is active.
            if (!IsNavigationActive) return;

            Track.UpdateLocationOnPath();

            // _wasOffTrack detects the change to off-track, so a single excursion triggers one
            // re-route. GPX paths are never re-routed here.
            if (!_wasOffTrack && Track.IsOffTrack && Track.CurrentPath.Source == ICoordinatePath.PathSource.GraphHopper)
            {
                _wasOffTrack = true;
                Util.ToastAlert("Recalculating...");

                // The re-route runs in the background and is not awaited, so this update carries
                // on with the old path.
                Task.Run(async () => 
                {
                    await RouteTo(_currentDestination);
                });
            }
            // Updated on every call, so leaving and re-entering the track can trigger another
            // re-route.
            _wasOffTrack = Track.IsOffTrack;

            if (Util.IsConnected)
                SendNavigationDataToDisplay();
            RefreshNavigationPanel();
        }

        public async void SetGPXToNavigation()
        {
            // Routes to the first GPX coordinate, so the rider is guided to the track's start.
            await RouteTo(new GraphHopperLocation
            {
                Point = new GraphHopperPoint
                {
                    Longitude = GPXPath.Coordinates[0][0],
                    Latitude = GPXPath.Coordinates[0][1],
                }
            });

            SetNavigationState(NavigationState.NavigationActive);
        }

        /// <summary>
        /// Builds a GpxModel holding only the trip name, so the panel can show it without
        /// re-parsing a file. The altitude graph comes from the stored points.
        /// </summary>
        public void SelectGPX(TripListDB trip)
        {
            GPXPath = new GenericCoordinatePath(trip.KeyId);
            GpxModel = new GPXModel
            {
                Tracks = new GPXTrack[]
                {
                    new GPXTrack
                    {
                        Name = trip.Name
                    }
                }
            };

            ShowAltitudeGraph(GPXPath);
            OnPropertyChanged(nameof(IsGPXPanelVisible));
        }

        /// <summary>
        /// The order matches the flow from browsing the map to choosing a destination, being ready
        /// and then navigating.
        /// </summary>
        public enum NavigationState
        {
            Map,
            Destination,
            NavigationReady,
            NavigationActive
        }

        public string GasIcon => FontAwesomeIcon.GasPump;
    }
}
