/*
 * Drives a map screen where the user searches for an address, routes to it, and views GPX tracks.
 * The constructor builds an OpenStreetMap map with a route layer and a GPX layer, then redraws
 * those layers whenever the view model reports CurrentPath or GPXPath changes. Typing in
 * AddressEntry is debounced for 800 ms before geocoding fills AddressList. Picking a hit pins it
 * and moves the view model to the Destination state, and the Directions button then requests a
 * route. Position updates from LocationService move the location marker and are passed on to the
 * view model.
 */
using Acr.UserDialogs;
using Mapsui.Layers;
using Mapsui.Nts;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SydeLio.ModelsGraphHopper;
using SydeLio.Services;
using SydeLio.Models;
using CommunityToolkit.Mvvm.Messaging;
using System.Net.Http;
using System.Collections.Concurrent;
using Mapsui;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using Mapsui.UI.Forms;
using Color = Mapsui.Styles.Color;
using Mapsui.Widgets.ScaleBar;
using NetTopologySuite.Geometries;
using Mapsui.Projections;
using Mapsui.Utilities;
using Map = Mapsui.Map;
using Position = Mapsui.UI.Forms.Position;
using Mapsui.Nts.Extensions;
using Mapsui.Rendering.Skia.SkiaStyles;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared with StoredGPXPage, so GPX choices made there
        /// reach this page.
        /// </summary>
        DirectionsViewModel _viewModel;
        MemoryLayer _pathLayer;
        MemoryLayer _gpxLayer;
        /// <summary>
        /// True from picking a list hit until the next text edit; that edit clears the pin and
        /// returns to Map state.
        /// </summary>
        bool _isDestinationSelected = false;
        /// <summary>
        /// Time of the last keystroke, polled by TypingTimer to decide when typing has paused.
        /// </summary>
        DateTime _lastLocationSearchChanged;
        /// <summary>
        /// Non-null while a debounce loop is running, so that rapid keystrokes share one geocode
        /// request.
        /// </summary>
        Task _endOfTypingTimer;
        /// <summary>
        /// Tracks whether AddressList is expanded, so each keystroke does not restart the layout
        /// animation.
        /// </summary>
        bool addressListEnlarged;
        public DirectionsPage()
        {
            InitializeComponent();

            // The view model receives the map view so it can move the map itself, for example in
            // ZoomToPath.
            BindingContext = _viewModel = new DirectionsViewModel(OpenMapView);

            //GPX Button
            this.ToolbarItems.Insert(0, new ToolbarItem()
            {
                Text = "Import GPX",
                Command = _viewModel.ImportGPXCommand,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialDesignIcons",
                    Glyph = "\udb82\ude4e",
                    Size = (double)Application.Current.Resources["SizeToolbarMaterialIcons"]
                },
            });

            //GPX Button
            this.ToolbarItems.Insert(0, new ToolbarItem()
            {
                Text = "Import GPX",
                Command = new Command(() => ExecuteOpenGPXCommand()),
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialDesignIcons",
                    Glyph = "\udb80\udcba",
                    Size = (double)Application.Current.Resources["SizeToolbarMaterialIcons"]
                },
            });

            //Track Location
            LocationService.Instance.OnPositionUpdated += Location_OnPositionUpdated;

            //Open Map
            Mapsui.Map map = new Map() { CRS = "EPSG:3857" };
            map.Layers.Add(OpenStreetMap.CreateTileLayer("user-agent-of-sydelio"));
            map.Widgets.Enqueue(new ScaleBarWidget(map)
            {
                TextAlignment = Mapsui.Widgets.Alignment.Center,
                HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Left,
                VerticalAlignment = Mapsui.Widgets.VerticalAlignment.Bottom
            });
            OpenMapView.Map = map;

            // The layers are added in the order tiles, route, GPX, so both lines are drawn over
            // the base map.
            _pathLayer = new MemoryLayer();
            OpenMapView.Map.Layers.Add(_pathLayer);
            _gpxLayer = new MemoryLayer();
            OpenMapView.Map.Layers.Add(_gpxLayer);

            OpenMapView.MyLocationEnabled = true;
            OpenMapView.MyLocationFollow = true;
            // Calls ZoomTo(10) once a second and keeps the timer running until the viewport
            // resolution actually equals 10.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                OpenMapView.Map.Navigator.ZoomTo(10);
                return OpenMapView.Map.Navigator.Viewport.Resolution != 10;
            });

            WeakReferenceMessenger.Default.Send("StartLocationTracking");

            // Redraws a line only for CurrentPath and GPXPath; other property names are ignored.
            _viewModel.PropertyChanged += OnPropertyChanged;

            //Set widths
            AddressEntry.WidthRequest = Convert.ToInt32(Math.Round(DeviceDisplay.MainDisplayInfo.Width/DeviceDisplay.MainDisplayInfo.Density*0.78));

            AddressList.ItemSelected += AddressList_ItemSelected;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPath":
                    // The null-conditional chain passes null when there is no path, which clears
                    // the route layer. Each coordinate is ordered longitude, latitude and is
                    // projected to EPSG:3857 to match the map.
                    UpdatePathLine(_pathLayer, _viewModel.Track.CurrentPath?.Coordinates?
                        .Select(coord =>
                        {
                            var (x, y) = SphericalMercator.FromLonLat(coord[0], coord[1]);
                            return new Coordinate(x, y);
                        })
                        .ToArray(), Color.Blue);
                    break;
                case "GPXPath":
                    // A cleared GPX track empties _gpxLayer and returns here.
                    if (_viewModel.GPXPath == null)
                    {
                        UpdatePathLine(_gpxLayer, null, Color.Red);
                        return;
                    }
                    UpdatePathLine(_gpxLayer, _viewModel.GPXPath.Coordinates
                        .Select(p =>
                        {
                            var (x, y) = SphericalMercator.FromLonLat(p[0], p[1]);
                            return new Coordinate(x, y);
                        })
                        .ToArray(), Color.Red);
                    // Fits the view to the imported track so the whole track is visible right
                    // after loading.
                    OpenMapView.Map.Navigator.ZoomToBox(_viewModel.GPXPath.GetBoundingBox());
                    break;
            }
        }


        /// <summary>
        /// Replaces the layer's features with a single styled line, so every call discards the
        /// previous one. A null array clears the layer instead.
        /// </summary>
        private void UpdatePathLine(MemoryLayer layer, Coordinate[] coords, Color color)
        {
            if (coords == null)
            {
                layer.Features = new List<IFeature>();
                OpenMapView.Refresh();
                return;
            }

            LineString ls = new LineString(coords);
            var lineFeature = new GeometryFeature()
                {
                    Geometry = ls,
                };
            var lineStyle = new VectorStyle()
            {
                Line =
                {
                    Color = color,
                    Width = 8,
                    PenStyle = PenStyle.Solid,
                    PenStrokeCap = PenStrokeCap.Round
                }
            };

            lineFeature.Styles.Add(lineStyle);
            layer.Features = new List<IFeature>() { lineFeature };
            OpenMapView.Refresh();
        }

        private void Location_OnPositionUpdated(object sender, Plugin.Geolocator.Abstractions.Position e)
        {
            // The event argument is ignored, and the position is read from the service singleton.
            Plugin.Geolocator.Abstractions.Position pos = LocationService.Instance.Position;
            OpenMapView.MyLocationLayer.UpdateMyLocation(new Mapsui.UI.Forms.Position(pos.Latitude, pos.Longitude), false);
            _viewModel.UpdateLocation();
            OpenMapView.Refresh();
        }

        private void AddressList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection can arrive when the list is reset; in that case there is nothing to
            // pin.
            if (e.SelectedItem == null)
                return;

            // Set after AddressEntry.Text is changed. Otherwise the TextChanged handler would
            // reset the selection it is about to make.
            var addr = AddressList.SelectedItem as GraphHopperLocation;
            AddressEntry.Text = addr.FullAddress;
            _isDestinationSelected = true;
            _viewModel.SetNavigationState(DirectionsViewModel.NavigationState.Destination);
            ShrinkLocationList();

            //Set map position
            var (x, y) = SphericalMercator.FromLonLat(addr.Point.Longitude, addr.Point.Latitude);
            var pin = new Pin()
            {
                Label = addr.FullAddress,
                Position = new Position(addr.Point.Latitude, addr.Point.Longitude),
            };
            OpenMapView.Pins.Add(pin);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Animates the move over 500 ms on the UI thread.
                OpenMapView.Map.Navigator.CenterOn(x, y, 500, Mapsui.Animations.Easing.CubicIn);
            });
        }

        private void NavigateButton_Clicked(object sender, EventArgs e)
        {
            _viewModel.SetNavigationState(DirectionsViewModel.NavigationState.NavigationActive);
        }

        private void GPXCloseButton_Clicked(object sender, EventArgs e)
        {
            _viewModel.ClearGPX();
        }

        private void GPXDirectionsButton_Clicked(object sender, EventArgs e)
        {
            _viewModel.SetGPXToNavigation();
        }

        private void ExecuteOpenGPXCommand()
        {
            // Passes this page's view model so the stored-GPX page acts on the same state.
            Navigation.PushAsync(new StoredGPXPage(_viewModel));
        }

        private void EnlargeLocationList()
        {
            addressListEnlarged = true;
            // Pixels are divided by density to get layout units, for example 1080 px at density 3
            // gives 360 wide, so the list covers the full screen.
            AddressList.LayoutTo(new Rectangle(0, 0, DeviceDisplay.MainDisplayInfo.Width/ DeviceDisplay.MainDisplayInfo.Density, DeviceDisplay.MainDisplayInfo.Height/ DeviceDisplay.MainDisplayInfo.Density), 250);
        }

        private void ShrinkLocationList()
        {
            addressListEnlarged = false;
            // A height of 0 hides the list but keeps its width.
            AddressList.LayoutTo(new Rectangle(0, 0, DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density, 0), 250);
        }

        #region Directions
        /// <summary>
        /// Any edit cancels a chosen destination, then records the time for debouncing and grows or
        /// shrinks the list.
        /// </summary>
        private void AddressEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isDestinationSelected)
            {
                _isDestinationSelected = false;
                _viewModel.SetNavigationState(DirectionsViewModel.NavigationState.Map);
                OpenMapView.Pins.Clear();
            }

            // Only the first keystroke of a burst starts TypingTimer; later keystrokes just push
            // the timestamp forward.
            _lastLocationSearchChanged = DateTime.Now;
            if (_endOfTypingTimer == null)
                _endOfTypingTimer = Task.Run(TypingTimer);

            // The list expands when text first appears and collapses when the entry is emptied.
            if (!addressListEnlarged && AddressEntry.Text.Length > 0)
                EnlargeLocationList();
            else if (addressListEnlarged && AddressEntry.Text.Length == 0)
                ShrinkLocationList();
        }

        /// <summary>
        /// Runs on a thread-pool thread and polls every 50 ms until 800 ms pass with no edit. For
        /// keystrokes at t=0 and t=500 ms, the geocode starts at about t=1300 ms.
        /// </summary>
        private async void TypingTimer()
        {
            while (DateTime.Now - _lastLocationSearchChanged < TimeSpan.FromMilliseconds(800))
                await Task.Delay(50);

            // Cleared before the request so that typing during the request starts a fresh
            // debounce.
            _endOfTypingTimer = null;
            //Only run this task once the user has delayed typing
            var geocode = await DirectionsApi.Geocode(AddressEntry.Text);

            // The ItemsSource must be updated on the main thread because this code runs in the
            // background.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateGeocodeList(geocode);
            });
        }

        /// <summary>
        /// Update AddressList with geocode data
        /// </summary>
        /// <param name="geocode"></param>
        private void UpdateGeocodeList(GraphHopperGeocode geocode)
        {
            // A null geocode result empties the list.
            AddressList.ItemsSource = geocode?.Hits;
        }

        private void DirectionsButton_Clicked(object sender, EventArgs e)
        {
            // Routes in the background to the hit still selected in AddressList. The state changes
            // to NavigationReady and the map zooms only after RouteTo completes.
            Task.Run(async () =>
            {
                await _viewModel.RouteTo(AddressList.SelectedItem as GraphHopperLocation);
                _viewModel.SetNavigationState(DirectionsViewModel.NavigationState.NavigationReady);
                _viewModel.ZoomToPath();
            });
        }

        private void QuitButton_Clicked(object sender, EventArgs e)
        {
            // If the entry held text, this fires AddressEntry_TextChanged, which shrinks the list
            // and resets any selected destination before the state is set here.
            AddressEntry.Text = "";
            OpenMapView.Pins.Clear();
            _viewModel.SetNavigationState(DirectionsViewModel.NavigationState.Map);
            _viewModel.Track.ClearPath();
        }
        #endregion
    }
}
