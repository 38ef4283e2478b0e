/*
 * Builds the navigation menu's list of pages and turns a selection into navigation on the root
 * page. LoadMenu rebuilds the whole list from scratch, adding entries from the shared defaults
 * table according to debug mode, build flags, the current user's permissions and the motor
 * protocol. The list is rebuilt when the app state changes and when a "ProtocolTypeChanged"
 * message arrives. Both rebuilds run on the main thread because they reset the ListView's source.
 * "UnsubscribeInBackground" detaches this page from the helper and from app-state events.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Helpers;
using SydeLio.Models;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Rebuilt by every LoadMenu call, so entries the user may no longer see simply disappear;
        /// also serves as the ListView source.
        /// </summary>
        List<HomeMenuItem> menuItems;
        static string TAG = "MenuPage";
        MainPage RootPage => Application.Current.MainPage as MainPage;
        MenuPageViewModel _viewModel { get; set; }

        /// <summary>
        /// Per-instance id written into log lines, so output from separate MenuPage instances can
        /// be told apart.
        /// </summary>
        readonly Guid TAG_ID = Guid.NewGuid();

        public MenuPage()
        {
            Log.Debug ($"{TAG} start {TAG_ID}");
            InitializeComponent();
            _viewModel = new MenuPageViewModel();
            BindingContext = _viewModel;
            LoadMenu("MenuPageInit");
            // LoadMenu always adds Search first to a fresh list, so index 0 is Search. The
            // selection is set before the handler is attached, so this initial selection does not
            // trigger navigation.
            ListViewMenu.SelectedItem = menuItems [0];
            ListViewMenu.ItemSelected += SelectedItemChange ();
            AppState.Instance.OnAppStateChanged += Instance_OnAppStateChanged;
            MessagingCenterHelper.Subscribe (TAG, SubscribeToMessages);
            Log.Debug ($"{TAG} created {TAG_ID}");
        }


        private void Instance_OnAppStateChanged(object sender, EventArgs e)
        {
            Log.Debug ("Events.SecureSettingsLoaded");
            // The rebuild resets the ListView's ItemsSource, so it is queued onto the UI thread
            // whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadMenu("Instance_OnAppStateChanged");
            });
        }

        EventHandler<SelectedItemChangedEventArgs> SelectedItemChange()
        {
            // The handler is async, so navigation completes after ItemSelected returns.
            return async (sender, e) =>
            {
                // Selection can change to null, for example when it is cleared; there is nothing
                // to navigate to then.
                if (e.SelectedItem == null)
                    return;

                // The menu item's enum id is passed to the root page as an int.
                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }



        void AddMenuItem(MenuItemType menuItemType)
        {
            // Duplicate adds are ignored, so callers can request the same page from several
            // branches. For example, AssistLevelsMap is requested both directly and by protocols
            // 2, 9 and 11, yet it appears once.
            if (menuItems.Exists(x => x.Id == menuItemType))
                return;
            menuItems.Add(Utils.Defaults.Default.HomeMenuItems [menuItemType]);
            // List<T> raises no change notifications, so the source is cleared and reassigned to
            // make the ListView redraw with the new entry.
            ListViewMenu.ItemsSource = null;
            ListViewMenu.ItemsSource = menuItems;
        }


        void RemoveMenuItem (MenuItemType menuItemType)
        {
            Log.Debug ($"RemoveMenuItem {menuItemType}");
            // List.Remove does nothing if the entry is absent.
            menuItems.Remove (Utils.Defaults.Default.HomeMenuItems [menuItemType]);
            ListViewMenu.ItemsSource = null;
            ListViewMenu.ItemsSource = menuItems;
        }

        void LoadMenu(string logMessage)
        {
            Log.Debug("LoadMenu start " + logMessage);
            // Items are appended in call order, so the order of the calls below is the order shown
            // in the menu.
            menuItems = new List<HomeMenuItem>();
            AddMenuItem(MenuItemType.Search);

            // Debug mode shows every permission-gated page regardless of the current user.
            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeNavigation)
            {
                AddMenuItem(MenuItemType.Directions);
            }
            
            AddMenuItem(MenuItemType.Rides);

            if (!Util.IsBMS)
                AddMenuItem(MenuItemType.SettingsDisplay);

            AddMenuItem(MenuItemType.SettingsApp);

            if (App.isDebugMode || AppState.Instance.CurrentUser.IsLoggedIn) {
                AddMenuItem(MenuItemType.UserProfile);
            }
            AddMenuItem(MenuItemType.SettingsProfilesList);


            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeCustomerSupportPage)
                AddMenuItem(MenuItemType.CustomerSupport);

            AddMenuItem(MenuItemType.About);

            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeDisplayTestingPage)
                AddMenuItem(MenuItemType.DisplayTesting);

            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeLogPage )
            {
                AddMenuItem(MenuItemType.Log);
            }

            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeFirmwareVersionsPage)
            {
                AddMenuItem(MenuItemType.FirmwareVersions);
            }

            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeAsiParametersListPage )
            {
                AddMenuItem(MenuItemType.AsiParametersList);
            }

            // Offers the pages for many protocol codes at once. Code 12 comes first so its page
            // precedes AssistLevelsMap. Later codes that also request AssistLevelsMap are
            // deduplicated by AddMenuItem.
            if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeAllProtocolPages) {
                AddExtraPages (12);
                AddMenuItem (MenuItemType.AssistLevelsMap);
                AddExtraPages (1);
                AddExtraPages (2);
                AddExtraPages (3);
                AddExtraPages (9);
                AddExtraPages (240);
                AddExtraPages (11);
                AddExtraPages (17);
                AddExtraPages (18);
                AddExtraPages (20);
            }

            else
            {
                // Otherwise, only the pages for the motor protocol currently stored in settings
                // are added.
                AddExtraPages (MySettings.Default.MotorProtocol);
            }
            Log.Debug("LoadMenu finish " + logMessage);
        }

        void SubscribeToMessages ()
        {
            WeakReferenceMessenger.Default.Register<string> (this,
                async (r, m) =>
                {
                    // Any other string message is ignored.
                    if (m == "ProtocolTypeChanged" || m == "UnsubscribeInBackground")
                    {
                        Log.Debug ($"{TAG} Received {m} message {TAG_ID}");
                    }
                    switch (m)
                    {
                        case "ProtocolTypeChanged":
                            Util.sendInfoLogMessage ($"{TAG} received Events.ProtocolTypeChanged {TAG_ID}");
                            // Reached from a messenger callback, so the ListView update is queued
                            // onto the main thread.
                            Device.BeginInvokeOnMainThread (() =>
                            {
                                LoadMenu ("ProtocolTypeChanged");
                            });
                            break;
                        case "UnsubscribeInBackground":
                            UnsubscribeToMessages ();
                            break;
                    }
                });
        }

        void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            AppState.Instance.OnAppStateChanged -= Instance_OnAppStateChanged;
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }


        internal void AddExtraPages (byte protocolType)
        {
            // For this build, extra pages are skipped unless the user is a dealer or has the
            // dealer-page permission. This check does not consult debug mode.
            if (BuildDef.IsRalteVan && !StoredSettings.IsMwDealer && !AppState.Instance.CurrentUser.CanSeeBafangDealerPages)
                return;
            
            if (BuildDef.IsGarvevo)
                return;

            // Maps a protocol code to its settings pages. Codes sharing a case get the same pages,
            // and codes not listed (0, 7, 8, 16 and above 20) add nothing. For example, 9, 10, 14
            // and 15 each add AssistLevelsMap and AsiSettings.
            switch (protocolType) {
            case 0:
                break;

            case 1:
            case 4:
                AddMenuItem (MenuItemType.Basic);
                AddMenuItem (MenuItemType.Pedal);
                AddMenuItem (MenuItemType.Throttle);
                AddMenuItem (MenuItemType.Torque);

                if (App.isDebugMode || StoredSettings.IsMwDealer || AppState.Instance.CurrentUser.CanSeeBafangDealerPages) {
                    AddMenuItem (MenuItemType.DealerBasic);
                    AddMenuItem (MenuItemType.DealerPedal);
                    AddMenuItem (MenuItemType.DealerThrottle);
                }
                break;

            case 2:
            case 5:
                AddMenuItem (MenuItemType.AssistLevelsMap);
                AddMenuItem (MenuItemType.Lishui);
                break;

            case 3:
            case 6:
                AddMenuItem (MenuItemType.Kunteng);
                break;
            
                case 9:
            case 10:
            case 14:
            case 15:

                AddMenuItem (MenuItemType.AssistLevelsMap);
                AddMenuItem (MenuItemType.AsiSettings);
                break;


            case 11:
                // SettingsProfilesList is already added by LoadMenu, so in practice this adds
                // nothing new.
                AddMenuItem (MenuItemType.SettingsProfilesList);
                AddMenuItem (MenuItemType.AsiLunaSettings);
                AddMenuItem (MenuItemType.AssistLevelsMap);
                break;

            case 12:
            case 13:

                // Unlike the other cases, this page also depends on a permission, not just the
                // protocol.
                if (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeSydeLioProtocolSettingsPage) {
                    AddMenuItem (MenuItemType.EggProtocolSettings);
                }
                break;

            case 17:
                AddMenuItem (MenuItemType.CANBafangSettings);
                break;
            case 18:
            case 19:
                AddMenuItem (MenuItemType.Li2Settings);
                break;
            case 20:
                AddMenuItem (MenuItemType.LevcanSettings);
                break;
            default:
                break;
            }

        }
    }
}
