/*
 * Builds a read-only page showing the debug data stored in a settings profile. The constructor
 * looks up named entries in the profile's settings_bytes, stacks one view per entry into the
 * Container layout, appends a view listing every entry, and then decodes the AppVersion entry. The
 * page is its own binding context, so XAML bindings read AppVersion directly. Its
 * IDisplayWriteModelGenerator members return empty collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydeLio.Controls;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Utils.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    public partial class DisplayDebugDataPage : ContentPage, IDisplayWriteModelGenerator
    {

        private Guid TAG_ID = Guid.NewGuid();
        
        private static string TAG = "DisplayDebugDataPage";

        private string appVersion;
        public string AppVersion
        {
            get => appVersion;
            set => appVersion = value;
        }
        
        public DisplayDebugDataPage(SettingProfileListModel profile)
        {
            InitializeComponent();

            this.BindingContext = this;

            ((StackLayout) Container).Children.Add(new DisplayIdentityView(profile.settings_bytes.Find(s => s.name == "LastDisplayIdentity")));
            ((StackLayout) Container).Children.Add(new DebugDataView(profile.settings_bytes.Find(s => s.name == "DisplayDebugData")));
            ((StackLayout) Container).Children.Add(new PersistentSettingsView(profile.settings_bytes.Find(s => s.name == "DisplayPersistentSettings")));
            ((StackLayout) Container).Children.Add(new DataSourcesView(profile.settings_bytes.Find(s => s.name == "DisplayDataSources")));
            ((StackLayout) Container).Children.Add(new BafangMotorVersionView(profile.settings_bytes.Find(s => s.name == "BafangMotorVersion")));
            ((StackLayout) Container).Children.Add(new AsiDataView(profile));
            // Vehicle status views are added only when their entry exists, so either, both or
            // neither may appear, in this order.
            if (profile.settings_bytes.Find(s => s.name == "LastDisplayVehicleStatus") != null) ((StackLayout) Container).Children.Add(new DisplayVehicleStatusView(profile.settings_bytes.Find(s => s.name == "LastDisplayVehicleStatus")));
            if (profile.settings_bytes.Find(s => s.name == "LastDisplayVehicleStatusV04") != null) ((StackLayout) Container).Children.Add(new DisplayVehicleStatusView(profile.settings_bytes.Find(s => s.name == "LastDisplayVehicleStatusV04")));
            
            ((StackLayout) Container).Children.Add(new SettingBytesView(profile));
            ((StackLayout) Container).VerticalOptions = LayoutOptions.FillAndExpand;

            // A missing AppVersion entry falls back to an empty byte array and so to an empty
            // string; otherwise the bytes from HexBytes are read as ASCII.
            this.AppVersion = Encoding.ASCII.GetString(profile.settings_bytes.FirstOrDefault(s => s.name == "AppVersion")?.value.HexBytes() ?? new byte[]{} );
            // The setter raises no change notification, so this call is what lets the binding pick
            // up a value set after the binding context.
            OnPropertyChanged("AppVersion");
        }
        
        /// <summary>
        /// Returns an empty array, so this page adds no write requests.
        /// </summary>
        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] {};
        }

        /// <summary>
        /// Likewise empty: there are no expected response frames.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]> { };
        }
    }
}
