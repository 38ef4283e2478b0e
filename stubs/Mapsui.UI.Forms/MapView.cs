// Stand-in for Mapsui.UI.Forms (not served here): MapView as a plain Xamarin.Forms View holding a
// Mapsui Map, its pins and the user's location. Its size is handed to the map's navigator;
// Refresh announces the map again (PropertyChanged "Map") to whatever shows the screen.
using System.Collections.ObjectModel;
using Mapsui.Projections;
using Xamarin.Forms;

namespace Mapsui.UI.Forms
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class MyLocationLayer
    {
        private readonly MapView mapView;

        public MyLocationLayer(MapView mapView)
        {
            this.mapView = mapView;
        }

        public Position MyLocation { get; private set; }

        /// <summary>Moves the location mark; while the view follows the location, the map centres on it.</summary>
        public void UpdateMyLocation(Position newLocation, bool animated = true)
        {
            MyLocation = newLocation;
            if (mapView.MyLocationEnabled && mapView.MyLocationFollow && mapView.Map != null)
            {
                var (x, y) = SphericalMercator.FromLonLat(newLocation.Longitude, newLocation.Latitude);
                mapView.Map.Navigator.CenterOn(x, y);
            }
        }
    }

    public class MapView : View
    {
        private Map map;

        public MapView()
        {
            MyLocationLayer = new MyLocationLayer(this);
        }

        public Map Map
        {
            get => map;
            set
            {
                map = value;
                map?.Navigator.SetSize(Width > 0 ? Width : 0, Height > 0 ? Height : 0);
                OnPropertyChanged();
            }
        }

        public bool MyLocationEnabled { get; set; }
        public bool MyLocationFollow { get; set; }
        public MyLocationLayer MyLocationLayer { get; }
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public void Refresh() => OnPropertyChanged(nameof(Map));

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            map?.Navigator.SetSize(width, height);
        }
    }
}
