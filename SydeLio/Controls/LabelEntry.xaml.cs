using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelEntry : Grid
    {
        internal static ColumnDefinitionCollection DefaultColDef = (ColumnDefinitionCollection)Application.Current.Resources["ShortLabelColumns"];
        public static readonly BindableProperty ColDefProperty =
            BindableProperty.Create(nameof(ColDef), typeof(ColumnDefinitionCollection), typeof(LabelEntry), DefaultColDef);
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelEntry), null);
        public static readonly BindableProperty InputProperty =
            BindableProperty.Create(nameof(Input), typeof(string), typeof(LabelEntry), null, BindingMode.TwoWay);
        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(LabelEntry), Keyboard.Numeric);
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(LabelEntry), null);
        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(LabelEntry), false);

        public ColumnDefinitionCollection ColDef { get => (ColumnDefinitionCollection)GetValue(ColDefProperty); set => SetValue(ColDefProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Input { get => (string)GetValue(InputProperty); set => SetValue(InputProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

        public LabelEntry()
        {
            InitializeComponent();
            grid.ColumnDefinitions = ColDef;
            entry.Keyboard = Keyboard;
            entry.TextChanged += (s, e) => Input = e.NewTextValue;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == LabelProperty.PropertyName) label.Text = Label;
            else if (propertyName == InputProperty.PropertyName) entry.Text = Input;
            else if (propertyName == ColDefProperty.PropertyName) grid.ColumnDefinitions = ColDef;
            else if (propertyName == KeyboardProperty.PropertyName) entry.Keyboard = Keyboard;
            else if (propertyName == PlaceholderProperty.PropertyName) entry.Placeholder = Placeholder;
            else if (propertyName == IsPasswordProperty.PropertyName) entry.IsPassword = IsPassword;
        }
    }
}
