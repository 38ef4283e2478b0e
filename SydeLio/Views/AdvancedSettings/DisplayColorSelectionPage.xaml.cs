/*
 * Lets the user edit two display colors, a road color in row 0 and a second color in row 1, and
 * read or write them on a connected device. Colors arrive from the parent view model, from a
 * device read, from the factory defaults, from a typed hex string or palette search, or from the
 * hue, saturation and brightness sliders. Each path stores the hex into Color1 or Color2 by the
 * selected row and then calls SelectRow to sync the sliders. Two flags keep the slider and text
 * handlers from feeding back into each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Services;
using SydeLio.Utils;

using SydeLio.Utils.Requests;
using System.Windows.Input;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayColorSelectionPage : ContentPage
    {
        private static string TAG = nameof(DisplayColorSelectionPage);
        private DisplayAdvancedSettingsViewModel _parentVM;
        private static string DM02_DEFAULT_COLOR_1 = "#2B78B4";
        private static string DM02_DEFAULT_COLOR_2 = "#B93A2E";

        private string _chosenColor1;
        private string _chosenColor2;
        private int _selectedColorRow;

        /// <summary>
        /// Each get of these command properties builds a new Command instance.
        /// </summary>
        public Command ReadColorsCommand => new Command(ExecuteReadColors);

        public Command WriteColorsCommand => new Command(ExecuteWriteColors);

        public Command RevertColorsCommand => new Command(ExecuteRevertColors);

        private string colorText;
        private bool areColorSearchResultsVisible;
        private bool _settingColorFromPreset;
        private bool _preventTriggeringTextChanged;

        public string Color1
        {
            get => _chosenColor1;
            set
            {
                _chosenColor1 = value;
                OnPropertyChanged(nameof(Color1));
            }
        }

        public string Color2
        {
            get => _chosenColor2;
            set
            {
                _chosenColor2 = value;
                OnPropertyChanged(nameof(Color2));
            }
        }

        public string ColorText
        {
            get => colorText;
            set
            {
                colorText = value;
                OnPropertyChanged(nameof(ColorText));
            }
        }

        private bool NameMatchesColorText(ColorData c)
        {
            return c.Name.ToLower().Contains(ColorText.ToLower());
        }

        public bool AreColorSearchResultsVisible
        {
            get => areColorSearchResultsVisible;
            set
            {
                areColorSearchResultsVisible = value;
                OnPropertyChanged(nameof(AreColorSearchResultsVisible));
            }
        }

        /// <summary>
        /// Per-instance identifier appended to log lines so messages from different page instances
        /// can be told apart.
        /// </summary>
        private Guid TAG_ID = System.Guid.NewGuid();


        public DisplayColorSelectionPage(DisplayAdvancedSettingsViewModel vm, string color)
        {
            InitializeComponent();
            _parentVM = vm;
            Color1 = vm.Color1;
            Color2 = vm.Color2;
            // Any value other than "RoadColor" selects row 1.
            SelectRow(color == "RoadColor" ? 0 : 1);
            this.BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);

            if (!FirmwareVersionUtils.IsFeatureCompatible("DisplayColors"))
            {
                var message = string.Format("This feature requires minimum firmware version {0}", FirmwareVersionUtils.GetMinimumVersion("DisplayColors"));
                DisplayAlert(AppResources.PopupAlertTitle, message, AppResources.PopupOkAction); 
                return;
            }

            if (App.IsConnected)
            {
                ExecuteReadColors();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        public void SelectRow(int selectedRow)
        {
            _selectedColorRow = selectedRow;
            // Starts from Color1 and is replaced by Color2 only for row 1.
            var color = Xamarin.Forms.Color.FromHex(Color1);
            if (selectedRow == 0)
            {
                Color1Row.BackgroundColor = Xamarin.Forms.Color.LightGray;
                Color2Row.BackgroundColor = Xamarin.Forms.Color.White;
            }
            else
            {
                Color1Row.BackgroundColor = Xamarin.Forms.Color.White;
                Color2Row.BackgroundColor = Xamarin.Forms.Color.LightGray;
                color = Xamarin.Forms.Color.FromHex(Color2);
            }

            // While this flag is set, OnColorSliderValueChanged returns at once, so moving the
            // sliders here does not write the slider color back into Color1 or Color2.
            _settingColorFromPreset = true;
            HueSlider.SetSliderValue(color.Hue);
            SaturationSlider.SetSliderValue(color.Saturation);
            // Brightness is fed from Luminosity, matching SelectedSliderColor, which passes the
            // brightness value to FromHsla as luminosity.
            BrightnessSlider.SetSliderValue(color.Luminosity);
            HueSlider.RefreshColors(color);
            SaturationSlider.RefreshColors(color);
            BrightnessSlider.RefreshColors(color);
            _settingColorFromPreset = false;
        }

        // Revert to factory default colors
        private void ExecuteRevertColors()
        {
            Color1 = DM02_DEFAULT_COLOR_1;
            Color2 = DM02_DEFAULT_COLOR_2;
            // Re-selecting the current row moves the sliders to the default just assigned to that
            // row.
            SelectRow(_selectedColorRow);
        }

        // Prepare the BinaryFrame to be sent to the device
        private void ExecuteWriteColors()
        {
            // The parent view model is updated before the frame is sent, so it keeps the chosen
            // colors whether or not the device confirms.
            _parentVM.Color1 = Color1;
            _parentVM.Color2 = Color2;
            // Each main color is paired with its row's LightColor converted to an RGB hex string.
            var model = new DisplayColorsModel(Color1, Color1Row.LightColor.ToHexRgbString(), Color2, Color2Row.LightColor.ToHexRgbString());
            Util.SendRequestOnce(Request.DisplayColorsWrite, model.ToBinaryFrame());
        }

        private void ExecuteReadColors()
        {
            MessageService.SendOnce(Request.DisplayColorsRead);
        }

        private void TapColor1_Tapped(object sender, EventArgs e)
        {
            SelectRow(0);
        }

        private void TapColor2_Tapped(object sender, EventArgs e)
        {
            SelectRow(1);
        }

        public ICommand SelectColorByNameCommand => new Command<string>(SelectColorByName);

        private void SelectColorByName(string hex)
        {
            ColorText = hex;
            // Runs the same handler as a typed edit; the handler never reads its event args, so
            // null is accepted.
            Entry_TextChanged(this, null);
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Set while OnColorSliderValueChanged writes ColorText, so slider-driven text does not
            // re-apply the color.
            if (_preventTriggeringTextChanged) return;
            // Any text holding six hex digits in a row, with or without a leading '#', is treated
            // as a color; shorter text falls through to the name search.
            if (Regex.Match(ColorText, "#?[0-9a-fA-F]{6}").Success)
            {
                // If the parse yields Color.Default, neither row is changed.
                if (Xamarin.Forms.Color.FromHex(ColorText) == Xamarin.Forms.Color.Default) return;
                if (_selectedColorRow == 0)
                {
                    Color1 = ColorText;
                }
                else
                {
                    Color2 = ColorText;
                }
                SelectRow(_selectedColorRow);
                AreColorSearchResultsVisible = false;
            }
            else if (ColorText.Length >= 3)
            {
                // Case-insensitive substring match on palette names, so "blu" matches any name
                // containing "Blue".
                List<ColorData> colors = Models.ColorPalette.Palette.Colors.FindAll(NameMatchesColorText);
                AreColorSearchResultsVisible = true;
                colorResults.Children.Clear();
                // Caps the swatches at eight: 12 matches show 8 frames, 3 matches show 3.
                var visibleColors = Math.Min(colors.Count, 8);
                for (int i = 0; i < visibleColors; i++)
                {
                    var frame = new Frame();
                    frame.BackgroundColor = Xamarin.Forms.Color.FromHex(colors[i].Hex);
                    // Tapping a swatch sends its hex through SelectColorByName, which takes the
                    // hex branch above and hides the results.
                    frame.GestureRecognizers.Add(new TapGestureRecognizer { Command = SelectColorByNameCommand, CommandParameter = colors[i].Hex });
                    colorResults.Children.Add(frame);
                }

            }
        }

        // Subscribe to the specific events that will be published via message
        private void SubscribeToMessages()
        {
            // Registered when the page appears via the TAG subscription and removed when it
            // disappears.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                switch (message.Event)
                {
                    case "DisplayColorsRead":
                    case "DisplayColorsWrite":
                        Log.Debug($"{TAG} Received {message.Event} message with payload {message.ReadBytes.BytesToHexString()} {TAG_ID}", "", "", 0);
                        // Both read and write replies show a 2.5 second toast.
                        Util.ToastResult(message.Event, true, 2500);
                        break;
                    default:
                        break;
                }

                if (message.Event == "DisplayColorsRead")
                {
                    var model = new DisplayColorsModel();
                    // The first two bytes of the reply are dropped before the rest is parsed as
                    // the colors frame.
                    model.FromBinaryFrame(message.ReadBytes.Skip(2).ToArray());
                    Color1 = model.RoadMain.ToHexRgbString();
                    Color2 = model.OffRoadMain.ToHexRgbString();
                    // Keeps the current row and moves the sliders to the color just read for it.
                    SelectRow(_selectedColorRow);
                }
            });
        }

        private void OnColorSliderValueChanged()
        {
            // Ignores slider changes made by SelectRow.
            if (_settingColorFromPreset) return;
            var selectedColor = SelectedSliderColor;
            HueSlider.RefreshColors(selectedColor);
            SaturationSlider.RefreshColors(selectedColor);
            BrightnessSlider.RefreshColors(selectedColor);

            // The guard keeps the new ColorText from re-running Entry_TextChanged's color logic.
            _preventTriggeringTextChanged = true;
            ColorText = selectedColor.ToHexRgbString();
            _preventTriggeringTextChanged = false;
            if (_selectedColorRow == 0)
            {
                // Writes the slider color, as an RGB hex string, into the selected row's color.
                Color1 = ColorText;
            }
            else
            {
                Color2 = ColorText;
            }

        }

        public Xamarin.Forms.Color SelectedSliderColor
        {
            // Rebuilt from the three slider values on every read, so it always reflects their
            // current positions.
            get => Xamarin.Forms.Color.FromHsla(HueSlider.GetSliderValue(), SaturationSlider.GetSliderValue(), BrightnessSlider.GetSliderValue());
        }

    }
}
