using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Viewmodel for the details present in a list item of the TripList.
    /// </summary>
    public class TripListLabelsViewModel : SimpleBaseViewModel
    {
        public TripListDB Trip { get; set; }

        /// <summary>
        /// Structures all the labels for displaying in the trips overview list.
        /// </summary>
        /// <param name="_trip"></param>
        public TripListLabelsViewModel(TripListDB _trip)
        {
            Trip = _trip;
            // The time unit is chosen from this trip's own duration, so different rows can show
            // different units. The lambda is evaluated again whenever the language changes.
            TimeLabel = new LocalizedString(() => AppResources.Time + " (" + UnitsModel.GetElapsedTimeUnit(TimeSpan.FromMilliseconds(Trip.Time)) + ")");
            DistanceLabel = new LocalizedString(() => AppResources.Distance + " (" + UnitsModel.Distance + ")");
            EfficiencyLabel = new LocalizedString(() => AppResources.Efficiency + " (" + UnitsModel.Efficiency + ")");
        }

        /// <summary>
        /// Every item starts with the unselected colour. TripListViewModel swaps it when the item
        /// is selected.
        /// </summary>
        private string _tripBackgroundColor = Util.GetResourceColor("TripListItemColorLight");

        /// <summary>
        /// The distance of the trip in the users unit
        /// </summary>
        public string DistanceValue => $"{UnitsModel.GetDistance(Trip.Distance):F1}";
        /// <summary>
        /// The Efficiency of the trip in the users unit
        /// </summary>
        public string EfficiencyValue => $"{UnitsModel.GetEfficiency(Trip.AvgEfficiency):F1}";

        /// <summary>
        /// The duration of the trip in a smart format
        /// </summary>
        public string TimeValue => TimeSpan.FromMilliseconds(Trip.Time).ToPrettyFormat3();

        public LocalizedString TimeLabel { get; }
        public LocalizedString DistanceLabel { get; }
        public LocalizedString EfficiencyLabel { get; }

        /// <summary>
        /// The Date and time of the trip.
        /// </summary>
        public string DateTimeTrip => Trip.DateTime.ToSmartShortDate();

        /// <summary>
        /// The trip background color that highlights the origin of the trip.
        /// </summary>
        public ListItemTypeColor TypeColor => Defs.TripTypeColor.GetValueOrDefault(Trip.TripType);

        /// <summary>
        /// Force sets the name of the trip.
        /// </summary>
        /// <param name="name"></param>
        public void SetTripName(string name)
        {
            // Changing Name alone raises no notification. Raising it for the whole Trip makes
            // bindings on any of its fields refresh.
            Trip.Name = name;
            // trigger OnPropertyChanged to update databinding
            OnPropertyChanged(nameof(Trip));
        }

        /// <summary>
        /// The background color of the list item.
        /// </summary>
        public string TripBackgroundColor { 
            get => _tripBackgroundColor;
            set => SetProperty(ref _tripBackgroundColor, value);
        }
    }
}
