/*
 * Builds a view that displays five values read from a settings profile. Each value is looked up by
 * name in the profile's settings_bytes, converted with HexBytes, and passed with 0 to
 * AsiOneParameterExtractor, whose matching property supplies the string shown.
 */
using System.Linq;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsiDataView : ContentView
    {
        public string AsiFwVersion { get; set; }
        public string AsiMaxCurrent { get; set; }
        public string AsiMaxVoltage { get; set; }
        public string AsiRatedVoltage { get; set; }
        public string AsiRatedRPM { get; set; }
        public AsiDataView(SettingProfileListModel profile)
        {
            // A missing entry yields an empty array instead of null, so the extractor is still
            // constructed; what it returns for no bytes depends on that class.
            AsiFwVersion = new AsiOneParameterExtractor(profile.settings_bytes.FirstOrDefault(s => s.name == "AsiFirmwareVersion")?.value.HexBytes() ?? new byte[0], 0).ExtractVersion;
            AsiMaxCurrent = new AsiOneParameterExtractor(profile.settings_bytes.FirstOrDefault(s => s.name == "AsiMaxCurrent")?.value.HexBytes() ?? new byte[0], 0).ExtractMaxCurrent;
            AsiMaxVoltage = new AsiOneParameterExtractor(profile.settings_bytes.FirstOrDefault(s => s.name == "AsiMaxVoltage")?.value.HexBytes() ?? new byte[0], 0).ExtractMaxVoltage;
            AsiRatedVoltage = new AsiOneParameterExtractor(profile.settings_bytes.FirstOrDefault(s => s.name == "AsiRatedVoltage")?.value.HexBytes() ?? new byte[0], 0).ExtractRatedSystemVoltage;
            AsiRatedRPM = new AsiOneParameterExtractor(profile.settings_bytes.FirstOrDefault(s => s.name == "AsiRatedRPM")?.value.HexBytes() ?? new byte[0], 0).ExtractRatedRpm;
            // These properties raise no change notification, so they must be assigned before
            // binding; later assignments would not refresh the view.
            BindingContext = this;
            // Only the firmware version entry controls visibility; without it the whole view is
            // hidden even if other entries exist.
            if (profile.settings_bytes.FirstOrDefault(s => s.name == "AsiFirmwareVersion") == null)
            {
                IsVisible = false;
            }
            InitializeComponent();
        }
    }
}
