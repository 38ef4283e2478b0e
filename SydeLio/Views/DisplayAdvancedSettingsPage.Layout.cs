/*
 * Builds the advanced display settings page in code. It registers a local label style and a
 * two-column set, then stacks submenu buttons and grids of switches, sliders, entries and buttons,
 * all bound to the binding context. Helpers create headers, grids, labels and buttons, resolving
 * styles and column sets through FindResource.
 */
using System.Diagnostics;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.ViewModels;
using SydeLio.Controls;
using SydeLio.Helpers;
using System.Globalization;

namespace SydeLio.Views
{
    public partial class DisplayAdvancedSettingsPage : ContentPage
    {
        private ScrollView MainScrollView;

        /// <summary>
        /// Resources must be assigned before any CreateGrid or FindResource call, or the two local
        /// keys would not be found.
        /// </summary>
        private void InitializeComponent()
        {
            var entryLabelLong = new Style(typeof(Label));
            entryLabelLong.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            entryLabelLong.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });

            var twoColumnsShortLong = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(45) },
                new ColumnDefinition { Width = GridLength.Star }
            };

            Resources = new ResourceDictionary();
            Resources.Add("EntryLabelLong", entryLabelLong);
            Resources.Add("TwoColumnsShortLong", twoColumnsShortLong);

            SetBinding(TitleProperty, Translate("DisplayAdvancedSettings"));

            var outerLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            MainScrollView = new ScrollView();
            var stack = new StackLayout { Orientation = StackOrientation.Vertical };

            // Sub pages
            var voltageCalibrationButton = new SubMenuButton { Icon = "\uDB81\uDCC5", Title = Translate("VoltageCalibration") };
            voltageCalibrationButton.SetBinding(SubMenuButton.ChildPageProperty, "VoltageCalibrationChildPage");
            voltageCalibrationButton.IsVisible = true;
            stack.Children.Add(voltageCalibrationButton);

            var unlockPasswordButton = new SubMenuButton { Icon = "\uDB80\uDF3E", Title = Translate("UnlockPassword") };
            unlockPasswordButton.SetBinding(SubMenuButton.ChildPageProperty, "UnlockPasswordChildPage");
            unlockPasswordButton.SetBinding(VisualElement.IsVisibleProperty, "IsPasswordChangeVisible");
            stack.Children.Add(unlockPasswordButton);

            var dataSourcesButton = new SubMenuButton { Icon = "\uDB82\uDD5D", Title = Translate("DataSources") };
            dataSourcesButton.SetBinding(SubMenuButton.ChildPageProperty, "DataSourcesChildPage");
            stack.Children.Add(dataSourcesButton);

            var displayColorsButton = new SubMenuButton();
            displayColorsButton.SetBinding(VisualElement.IsVisibleProperty, "IsDisplayColorsSubmenuVisible");
            displayColorsButton.Icon = "\uDB80\uDFD8";
            displayColorsButton.Title = Translate("DisplayColors");
            displayColorsButton.SetBinding(SubMenuButton.ChildPageProperty, "DisplayColorSelectionChildPage");
            stack.Children.Add(displayColorsButton);

            // Battery statistics
            stack.Children.Add(CreateHeader("ResetBatteryStats"));
            var batteryGrid = CreateGrid("ThreeEvenColumns");
            for (int battery = 0; battery < 3; battery++)
            {
                var batteryButton = CreateButton("Battery" + (battery + 1), battery);
                batteryButton.SetBinding(Button.CommandProperty, "ResetBatteryCommand");
                batteryButton.CommandParameter = battery.ToString(CultureInfo.InvariantCulture);
                batteryGrid.Children.Add(batteryButton);
            }
            stack.Children.Add(batteryGrid);

            // Battery charging
            stack.Children.Add(CreateHeader("BatteryCharging"));
            var monitorChargingGrid = CreateGrid("TwoColumnsStarAuto");
            var monitorChargingLabel = CreateLabel(0);
            monitorChargingLabel.SetBinding(Label.TextProperty, Translate("MonitorChargingWhileLocked"));
            monitorChargingGrid.Children.Add(monitorChargingLabel);
            var monitorChargingSwitch = new Xamarin.Forms.Switch();
            monitorChargingSwitch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "MonitorCharging");
            Grid.SetColumn(monitorChargingSwitch, 1);
            monitorChargingSwitch.HorizontalOptions = LayoutOptions.End;
            monitorChargingGrid.Children.Add(monitorChargingSwitch);
            stack.Children.Add(monitorChargingGrid);

            var chargingVoltageGrid = CreateGrid("TwoColumnsShortLong");
            var chargingVoltageLabel = new Label();
            chargingVoltageLabel.SetBinding(Label.TextProperty, "ChargingVoltage", stringFormat: "{0:N1} V");
            chargingVoltageLabel.Style = (Style)FindResource("EntryLabelLong");
            Grid.SetColumn(chargingVoltageLabel, 0);
            chargingVoltageGrid.Children.Add(chargingVoltageLabel);
            var chargingVoltageSlider = new Slider();
            chargingVoltageSlider.SetBinding(Slider.ValueProperty, "ChargingVoltage");
            chargingVoltageSlider.Maximum = 60d;
            chargingVoltageSlider.Minimum = 20d;
            Grid.SetColumn(chargingVoltageSlider, 1);
            chargingVoltageGrid.Children.Add(chargingVoltageSlider);
            stack.Children.Add(chargingVoltageGrid);

            // Current calibration
            stack.Children.Add(CreateHeader("CurrentCalibration"));
            var currentCalibrationGrid = CreateGrid("ThreeEvenColumns");
            var currentRatioTitle = CreateLabel(0);
            currentRatioTitle.SetBinding(Label.TextProperty, Translate("CurrentRatio"));
            currentCalibrationGrid.Children.Add(currentRatioTitle);
            var currentReadButton = CreateButton("Read", 1);
            currentReadButton.Pressed += Button_Current_Calibration_Read_Pressed;
            currentCalibrationGrid.Children.Add(currentReadButton);
            var currentWriteButton = CreateButton("Calibrate", 2);
            currentWriteButton.Pressed += Button_Current_Calibration_Write_Pressed;
            currentCalibrationGrid.Children.Add(currentWriteButton);
            stack.Children.Add(currentCalibrationGrid);

            var currentRatioGrid = CreateGrid("TwoColumnsShortLong");
            var currentRatioLabel = new Label();
            currentRatioLabel.SetBinding(Label.TextProperty, "CurrentRatio", stringFormat: "{0:N2} x");
            currentRatioLabel.Style = (Style)FindResource("EntryLabelLong");
            Grid.SetColumn(currentRatioLabel, 0);
            currentRatioGrid.Children.Add(currentRatioLabel);
            var currentRatioSlider = new Slider();
            currentRatioSlider.SetBinding(Slider.ValueProperty, "CurrentRatio");
            currentRatioSlider.Maximum = 5.1;
            currentRatioSlider.Minimum = 0.02;
            Grid.SetColumn(currentRatioSlider, 1);
            currentRatioSlider.ValueChanged += CurrentRatio_ValueChanged;
            currentRatioGrid.Children.Add(currentRatioSlider);
            stack.Children.Add(currentRatioGrid);

            // ODO reset
            stack.Children.Add(CreateHeader("ODOReset"));
            var odoResetGrid = CreateGrid("ThreeEvenColumns");
            var odoResetButton = CreateButton("ResetODO", 0);
            odoResetButton.SetBinding(Button.CommandProperty, "OdoResetCommand");
            odoResetGrid.Children.Add(odoResetButton);
            stack.Children.Add(odoResetGrid);

            // ODO offset
            stack.Children.Add(CreateHeader("ODOOffset"));
            var odoOffsetGrid = CreateGrid("ThreeEvenColumns");
            var odoOffsetEntry = new Entry();
            odoOffsetEntry.SetBinding(Entry.TextProperty, "OdoOffsetEntry", BindingMode.TwoWay);
            Grid.SetColumn(odoOffsetEntry, 0);
            odoOffsetGrid.Children.Add(odoOffsetEntry);
            var odoOffsetReadButton = CreateButton("Read", 1);
            odoOffsetReadButton.SetBinding(Button.CommandProperty, "OdoOffsetReadCommand");
            odoOffsetGrid.Children.Add(odoOffsetReadButton);
            var odoOffsetWriteButton = CreateButton("Write", 2);
            odoOffsetWriteButton.SetBinding(Button.CommandProperty, "OdoOffsetWriteCommand");
            odoOffsetGrid.Children.Add(odoOffsetWriteButton);
            stack.Children.Add(odoOffsetGrid);

            // Controller password
            stack.Children.Add(CreateHeader("ASIPassword"));
            var asiPasswordGrid = CreateGrid("ThreeEvenColumns");
            var asiPasswordEntry = new Entry();
            asiPasswordEntry.SetBinding(Entry.TextProperty, "AssiPasswordEntry", BindingMode.TwoWay);
            Grid.SetColumn(asiPasswordEntry, 0);
            asiPasswordGrid.Children.Add(asiPasswordEntry);
            var asiPasswordReadButton = CreateButton("Read", 1);
            asiPasswordReadButton.SetBinding(Button.CommandProperty, "AsiPasswordRead");
            asiPasswordGrid.Children.Add(asiPasswordReadButton);
            var asiPasswordWriteButton = CreateButton("Write", 2);
            asiPasswordWriteButton.SetBinding(Button.CommandProperty, "AsiPasswordWrite");
            asiPasswordGrid.Children.Add(asiPasswordWriteButton);
            stack.Children.Add(asiPasswordGrid);

            MainScrollView.Content = stack;
            outerLayout.Children.Add(MainScrollView);
            Content = outerLayout;
        }

        BindingBase Translate(string key)
        {
            var extension = new TranslateExtension { Text = key };
            // Calls the markup extension outside XAML, with no service provider, to get a binding
            // for the key.
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
        }

        object FindResource(string key)
        {
            // Page resources win; other keys such as ButtonStyle and ThreeEvenColumns fall through
            // to the application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        HeaderSection CreateHeader(string titleKey)
        {
            var header = new HeaderSection();
            header.SetBinding(HeaderSection.TitleProperty, Translate(titleKey));
            return header;
        }

        Grid CreateGrid(string columnsKey)
        {
            // Thickness(13, 0) gives 13 left and right and no vertical margin.
            return new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)FindResource(columnsKey),
                Margin = new Thickness(13d, 0d)
            };
        }

        Label CreateLabel(int column)
        {
            var label = new Label { Style = (Style)FindResource("EntryLabelLong") };
            Grid.SetColumn(label, column);
            return label;
        }

        Button CreateButton(string textKey, int column)
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, Translate(textKey));
            button.Style = (Style)FindResource("ButtonStyle");
            Grid.SetColumn(button, column);
            return button;
        }
    }
}
