/*
 * A header made of a title shown in two labels and a colored line. Setting Title or VerticalOption
 * raises OnPropertyChanged, which copies the new value onto the inner XAML elements. Those
 * elements exist only after InitializeComponent, which the constructor runs first.
 */
using SydeLio.Utils.Definitions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderSection : StackLayout
    {
        public HeaderSection()
        {
            InitializeComponent();

            // This is read once, at construction, so the resource holds the default End. Later
            // changes reach the layout only through OnPropertyChanged.
            this.Resources["verticalOption"] = VerticalOption;

            // The colors are hex strings from build definitions, parsed by Color.FromHex.
            this.title_android.TextColor = Color.FromHex(BuildDef.HeaderSection_title_android_TextColor);

            this.line_android.BackgroundColor = Color.FromHex(BuildDef.HeaderSection_line_android_BackgroundColor);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public LayoutOptions VerticalOption
        {
            get => (LayoutOptions)GetValue(VerticalOptionProperty);
            set => SetValue(VerticalOptionProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TitleProperty.PropertyName)
            {
                // The null-conditional call sets a null title on both labels instead of throwing.
                this.title_ios.Text = this.Title?.ToUpper();
                this.title_android.Text = this.Title;
            }

            if (propertyName == VerticalOptionProperty.PropertyName)
            {
                this.layout.VerticalOptions = VerticalOption;
            }
        }

        /// <summary>
        /// TwoWay by default, so a bound source also receives values set on the control.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: nameof(Title),
            returnType: typeof(string),
            declaringType: typeof(HeaderSection),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty VerticalOptionProperty = BindableProperty.Create(
            propertyName: nameof(VerticalOption),
            returnType: typeof(LayoutOptions),
            declaringType: typeof(HeaderSection),
            defaultValue: LayoutOptions.End,
            defaultBindingMode: BindingMode.TwoWay);
    }
}
