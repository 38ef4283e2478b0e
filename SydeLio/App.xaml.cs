/*
 * Acts as the application entry point and holds the app-wide state in static fields. The
 * constructor sets up localization and the light theme, loads stored settings, sets up Bluetooth
 * LE and message subscriptions, and shows the main page. It then starts InitAsync without waiting
 * for it, to load secure settings and check the login. Bluetooth state and adapter connection
 * events update IsConnected and broadcast plain string messages through WeakReferenceMessenger.
 * The databases open only when a PermissionStorageGranted message arrives, which runs SetupDb
 * under a lock and then loads the cached settings.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Essentials;

using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.SimpleAudioPlayer;

using SydeLio.Views;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using SydeLio.State;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.IPermissions;
using SydeLio.Languages;
using SQLitePCL;

namespace SydeLio
{
	public partial class App : Application
	{
		private const string TAG = "App";
		/// <summary>
		/// A new Guid for each App instance, added to log lines so that output from separate
		/// instances can be told apart.
		/// </summary>
		private readonly Guid TAG_ID = Guid.NewGuid();

		public static bool isDebugMode = false;
		public static IBluetoothLE Ble;
		public static IAdapter Adapter;
		public static bool IsConnected = false;
		public static bool OffRoadMode = false;
		public static bool PermissionBluetoothGranted = false;
		/// <summary>
		/// Static, so database setup is serialized across App instances; only LockSetupDB takes it.
		/// </summary>
		private static readonly Object _lockObject = new Object();

		/// <summary>
		/// Null until SetupDb runs, so readers such as LoadDbSettings use null-conditional access.
		/// </summary>
		public static DBServiceTrips DB_Trips { get; set; } 
		public static DBServiceSettings DB_Settings { get; set; }


		private void Localization_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Log.Debug("Localization_PropertyChanged", "", "", 0);
        	// Keeps the generated AppResources strings in step with the culture chosen through the
        	// toolkit's resource manager.
        	AppResources.Culture = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture;
        }

		public App()
		{
			
			Log.Debug("App start", "", "", 0);
			Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.PropertyChanged += Localization_PropertyChanged;
            Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            Application.Current.UserAppTheme = OSAppTheme.Light;
            InitializeComponent();
			Log.Debug($"{TAG} Starting {TAG_ID}", "", "", 0);
			SelreVioApi.Init();
			Util.sendInfoLogMessage($"{TAG} IsDebugMode: {isDebugMode}");
			StoredSettings.Load();
			// Runs after StoredSettings.Load so that the saved language is the one applied.
			LocalizationResourceManager.Instance.SetCulture(MySettings.Default.Language);
			SetupBluetooth();
			MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
			MySettings.Default.DisplaySettings = new DisplaySettingsModel(Utils.Definitions.Defs.DisplaySettingsDefault);

			MainPage = new MainPage();
		
			// The constructor returns without waiting, so the main page is already showing while
			// secure settings and the login check are still running.
			Task.Run(async () => await InitAsync());
			Log.Debug("App finish", "", "", 0);
			
		}
		 // Async initialization separated from App class constructor
        private async Task InitAsync()
        {
			Log.Debug($"{TAG} InitAsync {TAG_ID}");
            await SecureSettings.Load();
            Log.Debug($"{TAG} After SecureSettings load {TAG_ID}");
			// CurrentUser is read only after the login check has completed, because the
			// testing-page permission depends on it.
			await LoginService.CheckLogin();
            Log.Debug($"{TAG} After LoginService.CheckLogin {TAG_ID}");

            // This way if someone has the page open it'll take effect after closing/reopening it
            if (AppState.Instance.CurrentUser.CanSeeDisplayTestingPage)
            {
                FactoryTestingParameters parameters = await SelreVioApi.GetFactoryTestingParameters();
                FactoryTestingParameters.Instance = parameters;
                // The BLE logger's timers take their values from the fetched factory parameters.
                MessageService.BLELogger.SetTimers(parameters);
            }
            Log.Debug($"{TAG} InitAsync finised {TAG_ID}");
        }

		private void SetupBluetooth()
		{
			Ble = CrossBluetoothLE.Current;
			Util.sendInfoLogMessage($"SetupBLE: {Ble.State}");
			// Removing the handler before adding it keeps a single subscription when
			// SetupBluetooth runs again after the Bluetooth permission message.
			Ble.StateChanged -= OnBleStateChanged;
			Ble.StateChanged += OnBleStateChanged;
			SetupBleAdapter();
		}

		private void SetupBleAdapter()
		{
			// The adapter is taken only while Bluetooth is On; if it is off, OnBleStateChanged
			// calls this again once the state becomes On.
			if (Ble.State == Plugin.BLE.Abstractions.Contracts.BluetoothState.On) { 
				Adapter = CrossBluetoothLE.Current.Adapter; 
				Util.sendInfoLogMessage($"BLE listeners added: {Ble.State}");
				// Removing the handlers before adding them avoids duplicate connection callbacks
				// when this runs more than once on the same adapter.
				CleanBleAdapterEvents();
				SetBleAdapterEvents();
			}
		}
	
		private void SetBleAdapterEvents()
		{
			Log.Debug($"SetBleAdapterEvents Adapter {Adapter != null}");
			if (Adapter != null)
			{
				Adapter.DeviceConnectionLost += OnDeviceConnectionLost;
				Adapter.DeviceDisconnected += OnDeviceDisconnected;
				Adapter.DeviceConnected += OnDeviceConnected;
			}
		}
		
		private void CleanBleAdapterEvents()
		{
			Log.Debug($"CleanBleAdapterEvents Adapter {Adapter != null}");
			if (Adapter != null)
			{
				Adapter.DeviceConnectionLost -= OnDeviceConnectionLost;
				Adapter.DeviceDisconnected -= OnDeviceDisconnected;
				Adapter.DeviceConnected -= OnDeviceConnected;
			}
		}

		private void OnBleStateChanged(object sender, BluetoothStateChangedArgs e)
		{
			// For (Android, iOS)
			// NOTE: Need to reconnect after Bluetooth restart
			Util.sendInfoLogMessage($"The bluetooth state changed to {e.NewState}");

			if (e.NewState == BluetoothState.On)
			{
				// Re-fetches the adapter and reattaches its handlers, since the handlers were
				// removed when Bluetooth turned off.
				SetupBleAdapter();
				WeakReferenceMessenger.Default.Send("BluetoothOn");
				Util.Toast("Bluetooth activated, please refresh page", 2500, false);
            }
			else if (e.NewState == BluetoothState.Off)
			{
				// Only the handlers are detached here; the Adapter reference itself is kept.
				CleanBleAdapterEvents();
				WeakReferenceMessenger.Default.Send("BluetoothOff");
				Util.Toast("Bluetooth turned off", 2500, false);
			}
		}

		void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			// For (Android, iOS)
			Util.sendInfoLogMessage($"Alert, Device Connection LOST {e.Device.Name}, Err={e.ErrorMessage}");
			IsConnected = false;

			// Propagate the change
			WeakReferenceMessenger.Default.Send("BleConnectionLost");
			// A lost connection and a normal disconnect both stop location tracking, in addition
			// to sending their own message.
			WeakReferenceMessenger.Default.Send("StopLocationTracking");
			Util.Toast(AppResources.ToastConnectionLost, 2500, true);
			
		}

		void OnDeviceDisconnected(object sender, DeviceEventArgs e)
		{
			// For (Android, iOS)
			string message = "Disconnected from " + e.Device.Name;
			Util.sendInfoLogMessage($"{message}");
			IsConnected = false;
			WeakReferenceMessenger.Default.Send("BleDisconnected");
			WeakReferenceMessenger.Default.Send("StopLocationTracking");
			
			Util.Toast(message, 2500, true);
			
		}
		void OnDeviceConnected(object sender, DeviceEventArgs e)
		{
            Util.sendInfoLogMessage($"Connected to {e.Device.Name} {TAG_ID}");
			IsConnected = true;
            // Dismisses any loading dialog that is open once the link is up.
            UserDialogs.Instance.HideLoading();
            WeakReferenceMessenger.Default.Send("DeviceConnected");
		}

		public string OvverideDebugDBpath(string dbPath){
			Log.Debug($"OS version {DeviceInfo.VersionString},  Major={DeviceInfo.Version.Major}");
			// The path passed in is returned unchanged unless external DB writes are allowed, in
			// which case the platform IDirDB directory replaces it.
			if (Permission.CanWriteExternalDB) {
				dbPath = DependencyService.Get<IDirDB>().GetDirDB();
			}
			return dbPath;
		}

		// This function should be called after the storage permission has been received, since DBService requires the permission to proceed with some operations
		public void SetupDb()
		{
			Util.sendInfoLogMessage($"{TAG} SetupDBs {TAG_ID}");
			string dbPath = Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments);
			
			string dirPath = dbPath = Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments);
			
			dbPath = OvverideDebugDBpath(dbPath);
	
			// Only the trips database can move to the overridden directory; the settings database
			// always stays in MyDocuments through dirPath.
			string sourceTrips = System.IO.Path.Combine(dbPath, MySettings.DB_FILE_NAME_TRIPS);
			string sourceSettings = System.IO.Path.Combine(dirPath, MySettings.DB_FILE_NAME_MACS);
			// Initializes the SQLite provider, so it must run before either DB service is
			// constructed.
			// sqlite-net's SQLiteConnection sets its own plain provider when first touched; the cipher provider has to come after it
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SQLite.SQLiteConnection).TypeHandle);
			Batteries_V2.Init();
			// Each service is built only when it is missing or reports IsDB false, so repeated
			// calls keep databases that are already open.
			if (DB_Settings == null || !DB_Settings.IsDB) { DB_Settings = new DBServiceSettings(sourceSettings, MySettings.DB_KEY_MACS, true); }
			if (DB_Trips == null || !DB_Trips.IsDB) { DB_Trips = new DBServiceTrips(sourceTrips, MySettings.DB_KEY_TRIPS, true); }
			Util.sendInfoLogMessage($"{TAG} {"DBInitialized"} {TAG_ID}");
			LoadDbSettings();
		}
		internal void LoadDbSettings()
		{
			Util.sendInfoLogMessage($"LoadDbSettings");
			// Stays null when the settings database was never created.
			MySettings.Default.DevicesName = DB_Settings?.GetDevicesNames();
			if (isDebugMode)
			{
                // Loading every setting happens only in debug mode; the caches below load every
                // time.
                Utils.DBCaches.DBCache.LoadAllSettings();
			}
            Utils.DBCaches.DBCache.LoadDisplaySettings();
            Util.LoadBafangSettingsModes(new string[] { Utils.Texts.Text.ROAD, Utils.Texts.Text.OFFROAD, Utils.Texts.Text.EPAC});
			Utils.DBCaches.DBCache.LoadBafangExtra();
			Utils.DBCaches.DBCache.LoadLishuiSettings();
			Utils.DBCaches.DBCache.LoadKuntengSettings();
			Utils.DBCaches.DBCache.LoadAsiSettings();
			Utils.DBCaches.DBCache.LoadLunaAsiSettings();

 			Util.sendInfoLogMessage($"Sending AddPagesWithSettings");
			// Sent last, so receivers see every cache already loaded.
			WeakReferenceMessenger.Default.Send("AddPagesWithSettings");
		}
		private void LockSetupDB()
		 {
		 	lock (_lockObject)
		 	{
		 	// The check and SetupDb share one lock, so a second storage-permission message waits
		 	// and then re-checks instead of building the services at the same time.
		 	bool areDBsNotLoaded = (DB_Settings == null || !DB_Settings.IsDB || DB_Trips == null || !DB_Trips.IsDB);
			Log.Debug($"{TAG_ID} App permissions event received PermissionStorageGranted, areDBsNotLoaded={areDBsNotLoaded}");
		 	if (areDBsNotLoaded)
		 	{
		 	    SetupDb();
		 	}
		 	}
		 }
	    private void SubscribeToMessages()
		{
			Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");
			// Registers this App as recipient of string messages; one switch dispatches the
			// permission and background messages.
			WeakReferenceMessenger.Default.Register<string>(this, (r, e) =>
			{
				 if (e == "PermissionStorageGranted" || e == "PermissionBluetoothGranted" || e == "UnsubscribeInBackground")	Log.Debug($"{TAG} Received {e} message {TAG_ID}");
				switch (e)
				{
					case "PermissionStorageGranted":
						 LockSetupDB();
						break;
					case "PermissionBluetoothGranted":
						// The flag is static, so repeated Bluetooth permission messages run the
						// setup only once per process.
						if (!PermissionBluetoothGranted) {
							PermissionBluetoothGranted = true;
							SetupBluetooth();
						}
						break;
					case "UnsubscribeInBackground":	
						UnsubscribeToMessages();
						break;
				}
			});

			WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, m) =>
			{
			    if(m.Event == "VoltageRatioWrite")
				{
					Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
					// Treats a first payload byte of 0 as success; an empty payload would throw on
					// the index.
					Util.ToastResult(AppResources.VoltageCalibrationConfirmation, (m.ReadBytes[0] == 0), 2500);	
					Util.sendInfoLogMessage("VoltageCalibration response: " + Util.BytesToHexString(m.ReadBytes));
				}
			});

		}
		 private void UnsubscribeToMessages()
		 {
		 	// Need to clean events to avoid null pointer errors if the next time the app starts the BTE adapter is not an object
		 	CleanBleAdapterEvents();
		 	IsConnected = false;
		 	MessagingCenterHelper.Unsubscribe(TAG, this);
			Log.Debug($"{TAG} UnsubscribeToMessages {TAG_ID}");
		 }


        protected override void OnStart()
		{
			base.OnStart();
			Log.Debug($"{TAG} OnStart {TAG_ID}");

			// Records the current app version so that Xamarin.Essentials can report first launches
			// and version history.
			VersionTracking.Track();

		}
	}
}
