/*
 * Builds the display settings page in code. It registers page-level styles and column sets, then
 * stacks pickers, entries and grids inside a scroll view, each bound by property path to the
 * page's binding context. Labels and titles are translation bindings. The helper factories look up
 * named resources on the page first and then on the application. Several rows bind IsVisible to
 * context flags, so they appear only when those flags are true.
 */
using SydeLio.Controls;
using SydeLio.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplaySettingsPage : ContentPage, Models.IDisplayWriteModelGenerator, ISettingActionButtons
    {
        /// <summary>
        /// Holds the root stack layout that InitializeComponent assigns as the page content.
        /// </summary>
        private StackLayout Container;

        /// <summary>
        /// Resources must be assigned before the first FindStaticResource call, because the rows
        /// below look up GridLineLayout, FourColumns and OneColumn in that page dictionary.
        /// </summary>
        private void InitializeComponent()
        {
            var pageResources = new ResourceDictionary();

            var gridLineLayout = new Style(typeof(Grid));
            gridLineLayout.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(13d, 0d) });
            pageResources.Add("GridLineLayout", gridLineLayout);

            var oneColumn = new ColumnDefinitionCollection();
            oneColumn.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pageResources.Add("OneColumn", oneColumn);

            var fourColumns = new ColumnDefinitionCollection();
            fourColumns.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            fourColumns.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            fourColumns.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            fourColumns.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            pageResources.Add("FourColumns", fourColumns);

            Resources = pageResources;
            SetBinding(Page.TitleProperty, Translate("DisplaySettings"));

            var container = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Container = container;

            var scrollView = new ScrollView();
            var content = new StackLayout { Orientation = StackOrientation.Vertical };

            content.Children.Add(CreateHeader("BasicSettings"));
            content.Children.Add(CreateLabelPicker(Translate("PreferredUnits"), "PreferredUnitsList", "SelectedPreferredUnits"));
            content.Children.Add(CreateLabelPicker(Translate("SecondaryUnit"), "SecondaryUnitList", "SelectedSecondaryUnit"));
            content.Children.Add(CreateLabelPicker(Translate("Protocol"), "ProtocolTypeList", "SelectedProtocolType"));
            content.Children.Add(CreateLabelPicker(Translate("ResetTrip"), "ResetTripList", "SelectedResetTrip"));
            content.Children.Add(CreateLabelPicker(Translate("Immobilizer"), "ImmobilizerList", "SelectedImmobilizer"));
            content.Children.Add(CreateLabelPicker(Translate("RoadRestrict"), "RoadRestrictList", "SelectedRoadRestrict"));
            content.Children.Add(CreateLabelPicker(Translate("StartupWithRoadMode"), "StartupWithRoadModeList", "SelectedStartupWithRoadMode"));
            content.Children.Add(CreateLabelPicker(Translate("PowerOff"), "PowerOffList", "SelectedPowerOff"));
            content.Children.Add(CreateLabelPicker(Translate("ModeLabels"), "ModeLabelsList", "SelectedModeLabels"));
            content.Children.Add(CreateLabelPicker(Translate("AssistLevels"), "AssistLevelsList", "SelectedAssistLevels", BindingMode.TwoWay));

            var mainScreenLayoutPicker = CreateLabelPicker(Translate("DisplayMainScreenLayout"), "DisplayMainScreenLayoutList", "SelectedDisplayMainScreenLayout");
            mainScreenLayoutPicker.ColDef = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns");
            mainScreenLayoutPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisplayMainScreenLayoutVisibile"));
            content.Children.Add(mainScreenLayoutPicker);

            var startupHeadlightPicker = CreateLabelPicker(Translate("KeepHeadlightAtStartup"), "StartupKeepLightOnList", "SelectedStartupKeepLightOn");
            startupHeadlightPicker.ColDef = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns");
            startupHeadlightPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStartupHeadlightVisible"));
            content.Children.Add(startupHeadlightPicker);

            var modeButtonPicker = CreateLabelPicker(Translate("ModeButtonPressFunction"), "ModeBtnPressFunctionList", "SelectedModeBtnPressFunction");
            modeButtonPicker.ColDef = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns");
            content.Children.Add(modeButtonPicker);

            var modeSwitchPicker = CreateLabelPicker(new Binding("BafangModeSwitchText"), "BafangModeSwitchList", "SelectedBafangModeSwitch");
            modeSwitchPicker.ColDef = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns");
            modeSwitchPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBafangSwitchModeVisibile"));
            content.Children.Add(modeSwitchPicker);

            var maxSpeedRoadEntry = CreateLabelEntry("MaxSpeedRoadKmh", "MaxSpeedRoad");
            maxSpeedRoadEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHMISpeedLimitVisible"));
            content.Children.Add(maxSpeedRoadEntry);

            var maxSpeedOffRoadEntry = CreateLabelEntry("MaxSpeedOffRoadKmh", "MaxSpeedOffRoad");
            maxSpeedOffRoadEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHMISpeedLimitVisible"));
            content.Children.Add(maxSpeedOffRoadEntry);

            var wheelSizeGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns"),
                Style = (Style)FindStaticResource("GridLineLayout")
            };
            var wheelSizeLabel = CreateLabel("WheelSize", 0);
            wheelSizeGrid.Children.Add(wheelSizeLabel);
            var wheelSizePicker = new Picker();
            wheelSizePicker.SetBinding(Picker.TitleProperty, Translate("WheelSize"));
            wheelSizePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("WheelSizeList"));
            wheelSizePicker.ItemDisplayBinding = new Binding("Name");
            wheelSizePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedWheelSize"));
            Grid.SetColumn(wheelSizePicker, 1);
            wheelSizeGrid.Children.Add(wheelSizePicker);
            content.Children.Add(wheelSizeGrid);

            content.Children.Add(CreateLabelEntry("WheelCircumferenceMm", "WheelCircumference"));

            content.Children.Add(CreateHeader("BatterySettings"));
            content.Children.Add(CreateLabelPicker(Translate("BatteryUsed"), "BatteryUsedList", "SelectedBatteryUsed"));

            var batteryHeaderGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)FindStaticResource("FourColumns"),
                Style = (Style)FindStaticResource("GridLineLayout"),
                Padding = new Thickness(13d, 15d, 13d, 0d)
            };
            batteryHeaderGrid.Children.Add(CreateLabel("First", 1));
            batteryHeaderGrid.Children.Add(CreateLabel("Second", 2));
            batteryHeaderGrid.Children.Add(CreateLabel("Third", 3));
            content.Children.Add(batteryHeaderGrid);

            var batteryVoltageGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)FindStaticResource("FourColumns"),
                Style = (Style)FindStaticResource("GridLineLayout")
            };
            batteryVoltageGrid.Children.Add(CreateLabel("BatteryVoltage", 0));
            batteryVoltageGrid.Children.Add(CreateVoltagePicker("FirstBatteryVoltage", "SelectedVoltageBattery1", 1));
            batteryVoltageGrid.Children.Add(CreateVoltagePicker("SecondBatteryVoltage", "SelectedVoltageBattery2", 2));
            batteryVoltageGrid.Children.Add(CreateVoltagePicker("ThirdBatteryVoltage", "SelectedVoltageBattery3", 3));
            content.Children.Add(batteryVoltageGrid);

            content.Children.Add(CreateThreeEntry("Voltage0Symbols", "LowLevelBattery1", "LowLevelBattery2", "LowLevelBattery3"));
            content.Children.Add(CreateThreeEntry("Voltage100Symbols", "HighLevelBattery1", "HighLevelBattery2", "HighLevelBattery3"));
            content.Children.Add(CreateThreeEntry("CapacitySymbols", "CapacityBattery1", "CapacityBattery2", "CapacityBattery3"));

            var actionsHeader = CreateHeader("Actions");
            actionsHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
            content.Children.Add(actionsHeader);

            var actionsGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)FindStaticResource("OneColumn"),
                Style = (Style)FindStaticResource("GridLineLayout"),
                MinimumHeightRequest = 60d
            };
            actionsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
            var advancedButton = new Button();
            advancedButton.SetBinding(Button.TextProperty, Translate("Advanced"));
            advancedButton.SetBinding(Button.CommandProperty, new Binding("AdvancedBtnCommand"));
            advancedButton.Style = (Style)FindStaticResource("ButtonStyle");
            Grid.SetColumn(advancedButton, 0);
            actionsGrid.Children.Add(advancedButton);
            content.Children.Add(actionsGrid);

            scrollView.Content = content;
            container.Children.Add(scrollView);
            Content = container;
        }

        /// <summary>
        /// Gives code the same binding the XAML TranslateExtension would produce, calling
        /// ProvideValue with no service provider.
        /// </summary>
        private static BindingBase Translate(string text)
        {
            var extension = new TranslateExtension { Text = text };
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
        }

        /// <summary>
        /// A key on the page takes precedence over the same key on the application. The method
        /// returns null when neither has it, and callers cast that null straight to a style or
        /// column collection.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            return null;
        }

        private static HeaderSection CreateHeader(string titleKey)
        {
            var header = new HeaderSection();
            header.SetBinding(HeaderSection.TitleProperty, Translate(titleKey));
            return header;
        }

        /// <summary>
        /// With the default selectedMode, the control's own default mode for SelectedItem applies
        /// unless a caller passes one, as the assist-levels row passes TwoWay.
        /// </summary>
        private static LabelPickerByte CreateLabelPicker(BindingBase label, string itemsPath, string selectedPath, BindingMode selectedMode = BindingMode.Default)
        {
            var picker = new LabelPickerByte();
            picker.SetBinding(LabelPickerByte.LabelProperty, label);
            picker.SetBinding(LabelPickerByte.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(LabelPickerByte.SelectedItemProperty, new Binding(selectedPath, selectedMode));
            return picker;
        }

        /// <summary>
        /// Input is bound two-way so typed text is written back to the context property named by
        /// inputPath.
        /// </summary>
        private LabelEntry CreateLabelEntry(string labelKey, string inputPath)
        {
            var entry = new LabelEntry();
            entry.SetBinding(LabelEntry.LabelProperty, Translate(labelKey));
            entry.ColDef = (ColumnDefinitionCollection)FindStaticResource("LongLabelColumns");
            entry.SetBinding(LabelEntry.InputProperty, new Binding(inputPath, BindingMode.TwoWay));
            return entry;
        }

        private Label CreateLabel(string textKey, int column)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, Translate(textKey));
            label.Style = (Style)FindStaticResource("LabelStyle");
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// The three voltage pickers share BatteryVoltageList and show each item's Name. Only the
        /// selected-item path and the grid column differ between them.
        /// </summary>
        private Picker CreateVoltagePicker(string titleKey, string selectedPath, int column)
        {
            var picker = new Picker();
            picker.SetBinding(Picker.TitleProperty, Translate(titleKey));
            picker.Style = (Style)FindStaticResource("PickerStyle");
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("BatteryVoltageList"));
            picker.ItemDisplayBinding = new Binding("Name");
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            Grid.SetColumn(picker, column);
            return picker;
        }

        /// <summary>
        /// Binds one row's three text fields, one per battery column, each with the default binding
        /// mode.
        /// </summary>
        private static ThreeEntry CreateThreeEntry(string titleKey, string text1Path, string text2Path, string text3Path)
        {
            var entry = new ThreeEntry();
            entry.SetBinding(ThreeEntry.TitleProperty, Translate(titleKey));
            entry.SetBinding(ThreeEntry.Text1Property, new Binding(text1Path));
            entry.SetBinding(ThreeEntry.Text2Property, new Binding(text2Path));
            entry.SetBinding(ThreeEntry.Text3Property, new Binding(text3Path));
            return entry;
        }
    }
}
