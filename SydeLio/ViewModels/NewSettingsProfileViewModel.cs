/*
 * Drives the page that creates a new settings profile. The constructor builds a displayable list
 * from all setting bytes in the definitions cache and gives NewProfile its own list of the same
 * items. A display read, which runs only while connected, rebuilds both lists through
 * LoadSettings. The select and deselect commands toggle Applied on the items shown for a new
 * profile. Saving sends the name, the description and the selected settings to the API; on success
 * it pops the page and then reloads and refreshes the parent list.
 */
using SydeLio.Controls;
using SydeLio.ModelsApi;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class NewSettingsProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// The parent list view model is reloaded after a successful save so that the new profile
        /// appears in it.
        /// </summary>
        SettingsProfileListViewModel _parentVM;
        INavigation Navigation;

        /// <summary>
        /// Holds the raw setting bytes that AvailableSettings is built from. It is replaced on
        /// every display read.
        /// </summary>
        List<SettingBytes> _all_bytes;
        public String ProfileName { get; set; }
        public String ProfileDescription { get; set; }
        public SettingProfileListModel NewProfile { get; set; }

        public Command NavigateToDetailPageCommand
        {
            // A new Command is built on each get. The tapped item comes in as the parameter, and
            // NewProfile is passed along as the profile to show.
            get { return new Command<DisplayedSettingBytes>(async (s) => await NavigateToDetailPage(s, NewProfile)); }
        }
        public Command SendCommandReadDisplay
        {
            get
            {
                return new Command(() =>
                {
                    // Without a connection the command does nothing. When one exists, LoadSettings
                    // is handed over as the callback for when the display data has been collected.
                    if (App.IsConnected)
                        ProfileDataDefinitions.CollectDisplayData(LoadSettings);
                });
            }
        }
        public Command SendCommandSaveProfile
        {
            get
            {
                return new Command(async () =>
                {
                    // Sends id 0 for the new profile. The settings sent are whatever
                    // GenerateListOfNewProfileSelectedSettings returns from AvailableSettings, so
                    // they reflect the Applied flags set by the select and deselect commands.
                    if (await SelreVioApi.CreateProfile(new SettingsProfile
                    {
                        id = 0, name = ProfileName, description = ProfileDescription, settings_bytes = AvailableSettings.GenerateListOfNewProfileSelectedSettings()
                    }))
                    {
                        // The page is popped first and the parent reloaded after. If CreateProfile
                        // returns false, the page stays open and nothing is reloaded.
                        await Navigation.PopAsync();
                        await _parentVM.ExecuteLoadItemsCommand();
                        _parentVM.Refresh();
                    }

                });
            }
        }
        public DisplayedSettingBytesList AvailableSettings { get; set; }
        public NewSettingsProfileViewModel(INavigation _navigation, SettingsProfileListViewModel settingsProfileListViewModel)
        {
            _parentVM = settingsProfileListViewModel;
            Navigation = _navigation;
            _all_bytes = ProfileDataDefinitions.GetSettingsBytesData();
            AvailableSettings = DisplayedSettingBytesList.GenerateViewableList(_all_bytes, true);
            // The new List copies the item references, so Applied changes on an item show through
            // both lists, while adding or removing items in one list does not affect the other.
            NewProfile = new SettingProfileListModel()
            {
                settings_bytes = new List<SettingBytes>(AvailableSettings)
            };
        }
        async Task NavigateToDetailPage(DisplayedSettingBytes item, SettingProfileListModel profile)
        {
            // A null item is logged with an empty name and then ignored.
            Log.Debug("navigating to " + item?.name); if (item == null)
                return;

            ContentPage nextPage = item.GetNavPage(profile, SettingControlButtonPanel.SettingControlType.ViewOnly);
            // GetNavPage may return null; in that case no page is pushed.
            if (nextPage != null)
                await Navigation.PushAsync(nextPage);
        }

        /// <summary>
        /// Rebuilds the list from the bytes just read into the cache after a display read, then
        /// re-copies it into NewProfile so both stay aligned.
        /// </summary>
        void LoadSettings()
        {
            _all_bytes = ProfileDataDefinitions.GetSettingsBytesData();
            AvailableSettings = DisplayedSettingBytesList.GenerateViewableList(_all_bytes, true);
            NewProfile.settings_bytes = new List<SettingBytes>(AvailableSettings);
            // Only AvailableSettings raises a change here. The reassigned NewProfile list is not
            // announced by this method.
            OnPropertyChanged(nameof(AvailableSettings));
        }
        public Command SelectAllSettingsCommand
        {
            get { return new Command(SelectAllSettings); }
        }
        void SelectAllSettings()
        {
            // Items not shown for a new profile keep their Applied state. Only the filtered items
            // are changed.
            foreach (var item in AvailableSettings.Where(s => s.IsDisplayedInNewProfile == true))
            {
                item.Applied = true;
            }
        }
        public Command DeselectAllSettingsCommand
        {
            get { return new Command(DeselectAllSettings); }
        }
        void DeselectAllSettings()
        {
            foreach (var item in AvailableSettings.Where(s => s.IsDisplayedInNewProfile == true))
            {
                item.Applied = false;
            }
        }
    }
}
