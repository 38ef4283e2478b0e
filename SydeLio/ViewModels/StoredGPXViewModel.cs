/*
 * Lists the stored trips whose type is "GPX" so the user can pick one for a DirectionsViewModel or
 * delete one. The constructor loads the list from App.DB_Trips. Choosing an item hands it on and
 * leaves the page. Deleting an item re-reads the database.
 */
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using SydeLio.Models;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// ViewModel for the StoredGPXPage.
    /// </summary>
    public class StoredGPXViewModel : BaseViewModel
    {
        private List<TripListDB> availableGPX;
        public List<TripListDB> AvailableGPX
        {
            get => availableGPX;
            set => SetProperty(ref availableGPX, value);
        }

        private TripListDB _selected;
        public TripListDB SelectedGPX { get => _selected;
            set {
                // The selection is passed straight to the directions view model and the page is
                // closed; PopAsync is not awaited, so the setter returns before navigation ends.
                _directions.SelectGPX(value);
                _navigation.PopAsync();
            }
        }

        private Xamarin.Forms.INavigation _navigation;
        private DirectionsViewModel _directions;

        public StoredGPXViewModel(Xamarin.Forms.INavigation navigation, DirectionsViewModel directionsVM)
        {
            _navigation = navigation;
            _directions = directionsVM;

            var allTrips = App.DB_Trips.GetAllTrips();
            AvailableGPX = allTrips.Where(t => t.TripType == "GPX").ToList();

            DeleteGPXCommand = new Command<TripListDB>((TripListDB gpx) =>
            {
                ExecuteDeleteGPXCommand(gpx);
            });
        }

        public Command<TripListDB> DeleteGPXCommand { get; set; }

        public void ExecuteDeleteGPXCommand(TripListDB gpx)
        {
            App.DB_Trips.DeleteTrip(gpx);
            // Rather than removing one entry, the whole GPX list is read again and reassigned, so
            // SetProperty can notify the view of the new list.
            AvailableGPX = App.DB_Trips.GetAllTrips().Where(t => t.TripType == "GPX").ToList();
        }
    }
}
