/*
 * Runs a searchable list of settings profiles fetched from a remote API. ExecuteLoadItemsCommand
 * asks for consent once, clears LoadedItems, and has AddSettingsProfile refill them before raising
 * a change on FilteredItems. Every read of FilteredItems rebuilds it through GetFilteredItems.
 * That method applies the search text from SetQuery and, when FilterByProtocol is on, the protocol
 * taken from the cached display settings. The commands built in the navigation constructor push
 * the detail or new-profile page, or prompt for a specific profile id that is stored and then used
 * by the next load.
 */
using Acr.UserDialogs;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using DBKey = SydeLio.Utils.Texts.DBKey;
using DisplaySettingsExtractor = SydeLio.MessageExtractors.DisplaySettingsExtractor;
using DBCache = SydeLio.Utils.DBCaches.DBCache;
using MessageCache = SydeLio.Utils.StoredSettings;

namespace SydeLio.ViewModels
{
    public class SettingsProfileListViewModel : SimpleBaseViewModel
    {
        SettingProfileListModel _selectedItem;
        private bool isRefreshing;
        private bool _hasGivenConsentToApplyProfiles = false;
        /// <summary>
        /// Stops loads from overlapping: it is set before the first await and cleared on every exit
        /// path of ExecuteLoadItemsCommand.
        /// </summary>
        private volatile bool isBusy = false;

        /// <summary>
        /// Rebuilt on each read, so bindings only see new results when
        /// OnPropertyChanged("FilteredItems") is raised.
        /// </summary>
        public ObservableCollection<SettingProfileListModel> FilteredItems => GetFilteredItems();
        public Command NewProfileCommand { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command NavigateToDetailPageCommand { get; set; }
        public Command GetSpecificProfileCommand { get; set; }
        public Command TapInstructionsCommand { get => RefreshItemsCommand; }
        /// <summary>
        /// Each get returns a new Command, and TapInstructionsCommand returns that same getter's
        /// result.
        /// </summary>
        public Command RefreshItemsCommand { get => new Command(async () => { await ExecuteLoadItemsCommand(); }); }
        INavigation Navigation { get; set; }


        public bool HaveValidComms
        {
            get
            {
                //Note: This seems wrong, but we get 255 when the bike is connected but we are not getting data.
                return (AppState.Instance.LastLiveMessage?.Data?.ErrorCode ?? 255) != 255;
            }
        }
        public string ProtocolString
        {
            get
            {
                string protocolToReturn = AppResources.Unknown;
                // When no display settings are cached, modelData is null and Unknown is returned;
                // a null protocol name gives an empty string.
                var modelData = new DisplaySettingsExtractor(Utils.DBCaches.DBCache.Get(DBKey.DISPLAY_SETTINGS), 2)?.DisplaySettings;

                if (modelData != null)
                    protocolToReturn = modelData.ProtocolType.GetProtocolName() ?? "";
                return protocolToReturn;
            }
        }

        private bool filterByProtocol = true;
        public bool FilterByProtocol
        {
            get { return filterByProtocol; }
            set
            {
                filterByProtocol = value;
                // ProtocolString is raised as well, so the protocol label refreshes together with
                // the list.
                OnPropertyChanged("FilteredItems");
                OnPropertyChanged("ProtocolString");
            }
        }
        public ObservableCollection<SettingProfileListModel> GetFilteredItems()
        {
            var modelData = new DisplaySettingsExtractor(Utils.DBCaches.DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings;
            var filter = new ObservableCollection<SettingProfileListModel>();
            // An empty query matches every item; otherwise the match is a case-insensitive
            // substring test on Name or Description, so the query "Eco" matches the name "eco
            // mode".
            var list = LoadedItems?.Where(i => _searchQuery == "" || i.Name.ToLower().Contains(_searchQuery.ToLower()) || i.Description.ToLower().Contains(_searchQuery.ToLower()));
            foreach (SettingProfileListModel item in list)
            {
                //If we are not filtering, or no data yet , then add them all
                if (!FilterByProtocol || modelData == null)
                {
                    filter.Add(item);
                    continue;
                }
                // Items that do not list the current protocol are dropped. While connected,
                // matching items also need HaveValidComms, so a connection that yields no valid
                // data shows none of them.
                if (item.SupportedProtocols.Contains((BikeProtocol)modelData.ProtocolType))
                {
                    if (!Util.IsConnected || HaveValidComms)
                        filter.Add(item);
                }
            }
            return filter;
        }

        private string _searchQuery = "";
        public void SetQuery(string query)
        {
            // A null query becomes empty so the filter's empty-string shortcut applies.
            if (query == null)
                query = "";
            _searchQuery = query;
            OnPropertyChanged("FilteredItems");
        }

        public SettingProfileListModel SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                    return;
                SetProperty(ref isRefreshing, value);
            }
        }


        public List<SettingProfileListModel> LoadedItems { get; set; } = new();

        /// <summary>
        /// Leaves Navigation and all commands null.
        /// </summary>
        public SettingsProfileListViewModel() { } // this is here for the properties

        public SettingsProfileListViewModel(INavigation _navigation)
        {
            Navigation = _navigation;
            OnPropertyChanged("FilteredItems");

            // PushAsync is not awaited, and the page receives this view model.
            NewProfileCommand = new Command((() => { Navigation.PushAsync(new NewSettingProfilePage(this)); }));
            LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
            NavigateToDetailPageCommand = new Command<SettingProfileListModel>(async (SettingProfileListModel s) => { await NavigateToDetailPage(s); });
            // The command parameter is ignored.
            GetSpecificProfileCommand = new Command(async (item) => { await ExecuteGetSpecificProfileCommand(); });

            Log.Debug("initialize item view");

        }

        public SerchInstructionModel InstructionsItem
        {
            get
            {
                SerchInstructionModel m = new SerchInstructionModel();
                m.Text = "ProfilesAreCurrentlyDisabledText";
                m.Description = "ProfilesAreCurrentlyDisabledDescription";
                m.Color = Defs.RedPermisionsColor;
                return m;
            }
        }

        private async Task NavigateToDetailPage(SettingProfileListModel item)
        {
            Log.Debug("navigating to " + item?.Name);
            if (item == null)
                return;
            var page = new SettingProfileDetailPage(item);
            try
            {
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                Log.Debug("Exception: " + ex.Message);
            }
        }



        private async Task ExecuteGetSpecificProfileCommand()
        {
            PromptConfig prompt = new PromptConfig
            {
                Title = AppResources.GetHiddenProfilePromptTitle,
                Message = AppResources.GetHiddenProfilePromptMessage,
                MaxLength = 50,
                InputType = InputType.Default,
                CancelText = AppResources.PopupCancelAction,
                OkText = AppResources.PopupOkAction

            };
            var text = await UserDialogs.Instance.PromptAsync(prompt);
            // On cancel or null text the stored id is left unchanged. Otherwise the id is saved
            // first, so the reload sends it to the API.
            if (text.Ok && text.Text != null)
            {
                StoredSettings.SpecificProfileId = text.Text;
                StoredSettings.Save();
                await ExecuteLoadItemsCommand();
            }
        }

        public bool IsRedBandVisible
        {
            get
            {
                // True until consent is given in this instance; the flag is an instance field and
                // is not stored.
                return !_hasGivenConsentToApplyProfiles;
            }
        }


        public async Task ExecuteLoadItemsCommand()
        {
            // This is set before the busy check, so a call made during a load returns with
            // IsRefreshing still true until the running load clears it in finally.
            IsRefreshing = true;


            if (isBusy)
                return;

            isBusy = true;

            // Consent is asked once per instance. Declining resets both flags and returns before
            // LoadedItems is touched.
            if (_hasGivenConsentToApplyProfiles == false)
            {
                bool agreedToDialog = await UserDialogs.Instance.ConfirmAsync(AppResources.PopupCustomProfileSettingsDangerText, AppResources.Warning, AppResources.IAgree, AppResources.Cancel);
                if (agreedToDialog == false)
                {
                    isBusy = false;
                    IsRefreshing = false;
                    return;
                }
                _hasGivenConsentToApplyProfiles = true;
                Log.Debug("agreedToDialog");
                OnPropertyChanged("IsRedBandVisible");
            }

            try
            {
                // Cleared before the fetch, so a failed fetch leaves the list empty; the exception
                // is logged through Util.sendInfoLogMessage and not rethrown.
                LoadedItems.Clear();

                await AddSettingsProfile();
            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage(ex.ToString());
            }
            finally
            {
                isBusy = false;
                IsRefreshing = false;
            }

        }

        async Task AddSettingsProfile()
        {

            // Sends the shop name and the stored specific profile id under the keys shop and id.
            var profilesList = await SelreVioApi.GetSettingsProfiles(
            new Dictionary<string, string>
            {
                        { "shop", BuildDef.ShopName },
                        { "id", StoredSettings.SpecificProfileId }
            });
            // A null result leaves LoadedItems as cleared by the caller and raises no change.
            if (profilesList == null)
                return;
            foreach (var tmp in profilesList)
            {
                // Each API entry is wrapped in a SettingProfileListModel, in the order returned.
                LoadedItems.Add(new SettingProfileListModel(tmp));
            }
            OnPropertyChanged("FilteredItems"); // You have to call this since we are adding and removing items the list doesn't know we changed.
        }
        public void Refresh()
        {
            // Only ProtocolString is raised here; the list itself is not re-filtered.
            OnPropertyChanged("ProtocolString");
        }
    }
}
