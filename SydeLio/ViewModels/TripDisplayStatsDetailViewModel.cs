/*
 * Holds display values for one display statistics record. Unit strings come from UnitsModel and
 * brand visibility from BuildDef, while the record passed to the constructor drives the odometer
 * offset flag.
 */
using Xamarin.Forms;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Languages;
using Xamarin.Essentials;
using SydeLio.Views;
using Microcharts;
using SkiaSharp;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using SydeLio.Utils.Extensions;

namespace SydeLio.ViewModels
{
    internal class TripDisplayStatsDetailViewModel : SimpleBaseViewModel
    {
        public string BrandName { get; set; } = LocalizationResourceManager.Instance["BrandName"];
        public string DistanceUnit { get => UnitsModel.Distance;}
        public string SpeedUnit { get => UnitsModel.Speed;}
        public string EfficiencyUnit { get => UnitsModel.Efficiency;}
        /// <summary>
        /// Shown only when the stored offset is above zero; a zero or negative offset hides it.
        /// </summary>
        public bool OdoDistanceOffsetVisibility => TripSummary.OdoDistanceOffset > 0;
        private TripDisplayStatsDetailsDB TripSummary { get; set; }

        public bool IsBrandTextVisible { get; set; } = BuildDef.IsBrandTextVisible;

        private string _brandImgSoruce = "";
        /// <summary>
        /// The image and the brand text are mutually exclusive, so exactly one of the two is
        /// visible.
        /// </summary>
        public bool IsBrandImgVisible => !IsBrandTextVisible;
        public string BrandImgSource
        {
            get => _brandImgSoruce;
            set => SetProperty(ref _brandImgSoruce, value);
        }

        public TripDisplayStatsDetailViewModel(TripDisplayStatsDetailsDB tripSummary)
        {
            TripSummary = tripSummary;
            // The black brand image is set once at construction through SetProperty.
            BrandImgSource = BuildDef.BrandImgBlackSource;
        }
    }
}
