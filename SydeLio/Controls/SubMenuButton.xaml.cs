/*
 * Builds a tappable menu row from XAML-defined labels and a grid, showing an icon string and a
 * title. When tapped, it pushes an optional child page onto the navigation stack. The Icon and
 * Title change callbacks copy new values straight into the inner labels, and Title may carry plain
 * text or a binding that is forwarded to the title label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubMenuButton : ContentView
    {
        /// <summary>
        /// The property is registered under the name "Icon", which matches the Icon wrapper rather
        /// than the field name, so bindings refer to it as Icon.
        /// </summary>
        public static readonly BindableProperty IconLabelProperty = BindableProperty.Create(
           propertyName: "Icon",
           returnType: typeof(string),
           declaringType: typeof(SubMenuButton),
           defaultValue: default(string),
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: OnIconLabelChanged);

        public static readonly BindableProperty TitleLabelProperty = BindableProperty.Create(
           propertyName: "Title",
           returnType: typeof(object),
           declaringType: typeof(SubMenuButton),
           defaultValue: default(object),
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: OnTitleLabelChanged);

        public static readonly BindableProperty ChildPageProperty = BindableProperty.Create(
           propertyName: "ChildPage",
           returnType: typeof(ContentPage),
           declaringType: typeof(SubMenuButton),
           defaultValue: null,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: null);

        static void OnTitleLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A BindingBase value is attached to the label's Text instead of being stored as text.
            // For example, setting Title to a Binding makes the label follow that binding's
            // source. Any value other than a binding or a string, including null, leaves the label
            // unchanged.
            if (newValue is BindingBase bindinBase)
                ((SubMenuButton)bindable).TitleLabel.SetBinding(Label.TextProperty, bindinBase);
            else if (newValue is string text)
                ((SubMenuButton)bindable).TitleLabel.Text = text;
        }

        static void OnIconLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SubMenuButton)bindable)
                .IconLabel
                .Text = (string)newValue;
        }

        public string Icon
        {
            get { return (string)GetValue(IconLabelProperty); }
            set { SetValue(IconLabelProperty, value); }
        }

        public object Title
        {
            get { return GetValue(TitleLabelProperty); }
            set { SetValue(TitleLabelProperty, value); }
        }

        public ContentPage ChildPage
        {
            get { return (ContentPage)GetValue(ChildPageProperty); }
            set { SetValue(ChildPageProperty, value); }
        }

        async void OpenSubMenu()
        {
            MainGrid.BackgroundColor = Color.LightGray;
            
            // The grid stays light gray until the push completes. With no ChildPage, the color is
            // set and cleared at once, so no highlight remains.
            if (ChildPage != null)
                await this.Navigation.PushAsync(ChildPage);
            MainGrid.BackgroundColor = Color.Transparent;
        }

        public SubMenuButton()
        {
            InitializeComponent();
            MainGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(OpenSubMenu)
            });
        }
    }
}
