/*
 * Wraps one firmware release record for the list. It copies version, build type, formatted date,
 * notes and stability, and derives a Stable/Beta label, a colour and a display name. Only
 * TripBackgroundColor raises change notifications; the list view model switches it to highlight
 * the selected row.
 */
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using SydeLio.Languages;
using SydeLio.Utils;
using SydeLio.ModelsApi;
using SydeLio.Utils.Definitions;
using SydeLio.Models;
using SydeLio.Utils.Extensions;

namespace SydeLio.ViewModels
{
    public class FirmwareListLabelsViewModel : SimpleBaseViewModel
    {
        string _tripBackgroundColor = Util.GetResourceColor("TripListItemColorLight");

        public FirmwareListLabelsViewModel(FirmwareReleaseApiModel data)
        {
            Version = data.version;
            BuildType = data.build_type;
            Date = data.date.ToMMMDDYYYY();
            ReleaseNotes = data.notes;
            IsStable = data.is_stable;
            // Built from a lambda so the Stable/Beta text is resolved again when the app language
            // changes.
            Type = new LocalizedString(() => data.is_stable ? AppResources.Stable : AppResources.Beta);
            ApiModel = data;
        }


        public string Version { get; set; }
        public string BuildType { get; set; }
        public string Date { get; set; }
        public LocalizedString Type { get; }
        public string ReleaseNotes { get; set; }
        public bool IsStable { get; }
        /// <summary>
        /// The colour is chosen by stability, with the dictionary default used when no entry
        /// matches.
        /// </summary>
        public ListItemTypeColor TypeColor => Defs.FirmwareReleaseTypeColor.GetValueOrDefault(IsStable);
        public FirmwareReleaseApiModel ApiModel { get; set; }

        public string Name => $"{Version} {Type.Localized}";

        public string TripBackgroundColor { get => this._tripBackgroundColor; set => SetProperty(ref this._tripBackgroundColor, value); }
    }
}
