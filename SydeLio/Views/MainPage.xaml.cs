using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using SydeLio.Utils.Texts;
using SydeLio.Messages;
using SydeLio.Utils;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Utils.DBCaches;

namespace SydeLio.Views
{
    public partial class MainPage : FlyoutPage
    {
        private static string TAG = "MainPage";
        private bool dashboardBeingPushed;
        private Guid TAG_ID = Guid.NewGuid();

        public MainPage()
        {
            Log.Debug($"{TAG} start {TAG_ID}");
            InitializeComponent();
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            if (BuildConfig.Flags.ShowLog || App.isDebugMode)
            {
                AddPage(12);
            }

            MenuPages.Add(0, (NavigationPage)Detail);

            if (!StoredSettings.AlreadyLoaded || !StoredSettings.TutorialCompleted)
            {
                Log.Debug($"Opening onboarding: never loaded this version {!StoredSettings.AlreadyLoaded}, or user never completed it {!StoredSettings.TutorialCompleted}");
                Navigation.PushModalAsync(new OnboardingPage());
            }

            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            Log.Debug($"{TAG} created {TAG_ID}");
        }


        private void Dashboard_Clicked(object sender, EventArgs e)
        {
            Log.Debug($"{TAG} Dashboard_Clicked {TAG_ID}");
            bool isTorquePage = ((NavigationPage)Detail).CurrentPage.Title == LocalizationResourceManager.Instance["BAFANG_TORQUE_TITLE"];
            PushDashboardPage(isTorquePage);
        }

        private async Task PushDashboardPage(bool isTorquePage)
        {
            if (dashboardBeingPushed || Navigation.ModalStack.Count > 0)
            {
                Log.Debug($"{TAG} Dashboard already spawned: {dashboardBeingPushed} - {Navigation.ModalStack.Count} {TAG_ID}");
                return;
            }
            dashboardBeingPushed = true;

            Device.BeginInvokeOnMainThread(async () => {
                Page page = isTorquePage ? new DashboardTorquePage() : Util.GetDashboard();
                Log.Debug($"{TAG} PushModalAsync dashboard {page.Title} {TAG_ID}");
                await Navigation.PushModalAsync(page);
                dashboardBeingPushed = false;
            });
        }

        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        readonly object pagesLock = new object();

        public async Task NavigateFromMenu(int id)
        {
            AddPage(id);

            var newPage = MenuPages[id];
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;
                await Task.Delay(100);
                IsPresented = false;
            }
        }

        private void AddPage(int id)
        {
            lock (pagesLock)
            {
                if (!MenuPages.ContainsKey(id))
                {
                    switch (id)
                    {
                        case 0:
                            Log.Debug("Add search devicepage");
                            MenuPages.TryAdd(id, new NavigationPage(new SearchDevicePage()));
                            break;
                        case 1:
                            MenuPages.TryAdd(id, new NavigationPage(new TripListPage()));
                            break;
                        case 2:
                            MenuPages.TryAdd(id, new NavigationPage(new DisplaySettingsPage()));
                            break;
                        case 3:
                            MenuPages.TryAdd(id, new NavigationPage(new AppSettingsPage()));
                            break;
                        case 4:
                            MenuPages.TryAdd(id, new NavigationPage(new AboutPage()));
                            break;
                        case 12:
                            MenuPages.TryAdd(id, new NavigationPage(new LogPage()));
                            break;
                        case 5:
                            MenuPages.TryAdd(id, new NavigationPage(new BafangMotorBasicPage()));
                            break;
                        case 6:
                            MenuPages.TryAdd(id, new NavigationPage(new BafangMotorPedalPage()));
                            break;
                        case 7:
                            MenuPages.TryAdd(id, new NavigationPage(new BafangMotorThrottlePage()));
                            break;
                        case 8:
                            MenuPages.TryAdd(id, new NavigationPage(new BafangMotorTorquePage()));
                            break;
                        case 11:
                            MenuPages.TryAdd(id, new NavigationPage(new KuntengSettingsSmartPage()));
                            break;
                        case 9:
                            MenuPages.TryAdd(id, new NavigationPage(new LishuiSettingsPage()));
                            break;
                        case 13:
                            MenuPages.TryAdd(id, new NavigationPage(new DisplayAdvancedSettingsPage()));
                            break;
                        case 10:
                            MenuPages.TryAdd(id, new NavigationPage(new LishuiAdvancedSettingsPage()));
                            break;
                        case 14:
                            MenuPages.TryAdd(id, new NavigationPage(new AsiSettingsPage()));
                            break;
                        case 15:
                            MenuPages.TryAdd(id, new NavigationPage(new ContactMWPage()));
                            break;
                        case 16:
                            MenuPages.TryAdd(id, new NavigationPage(new CustomerSupportPage()));
                            break;
                        case 17:
                            MenuPages.TryAdd(id, new NavigationPage(new DocumentationPage()));
                            break;
                        case 18:
                            MenuPages.TryAdd(id, new NavigationPage(new DealerBafangMotorBasicPage()));
                            break;
                        case 19:
                            MenuPages.TryAdd(id, new NavigationPage(new DealerBafangMotorPedalPage()));
                            break;
                        case 20:
                            MenuPages.TryAdd(id, new NavigationPage(new DealerBafangMotorThrottlePage()));
                            break;
                        case 21:
                            MenuPages.TryAdd(id, new NavigationPage(new SettingProfilesListPage()));
                            break;
                        case 23:
                            MenuPages.TryAdd(id, new NavigationPage(new AsiParamtersListPage()));
                            break;
                        case 25:
                            MenuPages.TryAdd(id, new NavigationPage(new AsiLunaSettingsPage()));
                            break;
                        case 26:
                            MenuPages.TryAdd(id, new NavigationPage(new AssistLevelsMapPage()));
                            break;
                        case 27:
                            MenuPages.TryAdd(id, new NavigationPage(new FirmwareReleaseListPage()));
                            break;
                        case 28:
                            MenuPages.TryAdd(id, new NavigationPage(new FactoryTestingPage(false)));
                            break;
                        case 30:
                            MenuPages.TryAdd(id, new NavigationPage(new EggProtocolSettingsPage()));
                            break;
                        case 31:
                            MenuPages.TryAdd(id, new NavigationPage(new CANBafangMotorBasicPage()));
                            break;
                        case 32:
                            MenuPages.TryAdd(id, new NavigationPage(new UserProfilePage()));
                            break;
                        case 33:
                            MenuPages.TryAdd(id, new NavigationPage(new DirectionsPage()));
                            break;
                        case 34:
                            MenuPages.TryAdd(id, new NavigationPage(new Li2SettingsPage()));
                            break;
                        case 35:
                            MenuPages.TryAdd(id, new NavigationPage(new LevcanSettingsPage()));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        internal void AddExtraPages(byte protocolType)
        {
            switch (protocolType)
            {
                case 0:
                    break;
                case 1:
                case 4:
                    Util.LoadBafangSettingsModes(new string[] { Text.ROAD, Text.OFFROAD, Text.EPAC });
                    AddPage(5);
                    AddPage(6);
                    AddPage(7);
                    break;
                case 2:
                case 5:
                    DBCache.LoadLishuiSettings();
                    AddPage(26);
                    AddPage(9);
                    break;
                case 3:
                case 6:
                    DBCache.LoadKuntengSettings();
                    AddPage(11);
                    break;
                case 9:
                case 10:
                    DBCache.LoadAsiSettings();
                    AddPage(26);
                    AddPage(14);
                    break;
                case 11:
                    DBCache.LoadLunaAsiSettings();
                    AddPage(26);
                    AddPage(25);
                    break;
                case 17:
                    DBCache.LoadCANBafangSettings();
                    AddPage(31);
                    break;
                case 7:
                case 8:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                    break;
                case 18:
                case 19:
                    DBCache.LoadLi2Settings();
                    AddPage(34);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///  subscribe to messages from spawned pages.
        /// </summary>
        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                if (m == "AddPagesWithSettings" || m == "ProtocolTypeChanged" || m == "PushDashboardView") Log.Debug($"{TAG} Received {m} message {TAG_ID}");
                switch (m)
                {
                    case "AddPagesWithSettings":
                        AddPage(2);
                        AddPage(3);
                        AddPage(4);
                        AddExtraPages(MySettings.Default.MotorProtocol);
                        break;
                    case "ProtocolTypeChanged":
                        AddExtraPages(MySettings.Default.MotorProtocol);
                        break;
                    case "PushDashboardView":
                        await PushDashboardPage(false);
                        break;
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                    default:
                        break;
                }
            });

            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                if (message.Event == "BafangDisplaySettingsWrite" || message.Event == "BafangDisplayEPACWrite") Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                switch (message.Event)
                {
                    case "BafangDisplaySettingsWrite":
                        Util.ToastResult(LocalizationResourceManager.Instance["BafangModesWriteToast"], message.ReadBytes[0] == 0, 2500);
                        Util.sendInfoLogMessage("BafangDisplaySettingsWrite response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                    case "BafangDisplayEPACWrite":
                        Util.ToastResult(LocalizationResourceManager.Instance["BafangEpacWriteToast"], message.ReadBytes[0] == 0, 2500);
                        Util.sendInfoLogMessage("BafangDisplayEPACWrite response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                    default:
                        break;
                }
            });
        }


        /// <summary>
        /// Unsubscribes to various messages our spawned pages might make
        /// </summary>
        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
