/*
 * Shows one labelled color row. Setting the bindable hex string routes through its changed
 * callback into SetColor, which fills a main swatch, a lightened swatch, the hex text and the
 * nearest palette name. The bindable label is copied straight into the row's label text.
 */
using SydeLio.Models.ColorPalette;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayColorContentView : ContentView
    {
        
        /// <summary>
        /// The changed callback runs only when the value changes, so the "#000000" default alone
        /// leaves the swatches and texts unfilled until a value is assigned.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(
                propertyName: "SelectedColor",
                returnType: typeof(string),
                declaringType: typeof(DisplayColorContentView),
                defaultValue: "#000000",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSelectedColorChanged
                );

        public string SelectedColor
        {
            get => (string)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        /// <summary>
        /// Both colors are written only by SetColor and are not bindable, so they mirror the last
        /// hex string applied.
        /// </summary>
        public Color MainColor { get; private set; }
        public Color LightColor { get; private set; }

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
                propertyName: "Label",
                returnType: typeof(string),
                declaringType: typeof(DisplayColorContentView),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnLabelChanged
                );

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        private static void OnLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DisplayColorContentView)bindable;
            view.RowLabel.Text = (string)newValue;
        }

        private static void OnSelectedColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DisplayColorContentView)bindable;
            view.SetColor((string)newValue);
        }

        private void SetColor(string newColor)
        {
            this.MainColor = Color.FromHex(newColor);
            // Luminosity lies between 0 and 1, so this moves halfway toward white: a luminosity of
            // 0.2 gives 0.8 here and 0.6 after adding 0.4, and black becomes 0.5.
            var inc = (1 - this.MainColor.Luminosity);
            this.LightColor = this.MainColor.AddLuminosity(inc / 2);
            this.MainColorFrame.BackgroundColor = this.MainColor;
            this.LightColorFrame.BackgroundColor = this.LightColor;
            this.ColorHex.Text = newColor;
            // The shown name comes from Palette.ClosestColor for the raw hex string.
            this.ColorName.Text = Palette.ClosestColor(newColor).Name;
        }

        public DisplayColorContentView()
        {
            InitializeComponent();
        }
    }
}
