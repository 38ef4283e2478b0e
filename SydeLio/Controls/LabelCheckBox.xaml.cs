using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelCheckBox : Grid
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelCheckBox), null);
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(LabelCheckBox), false, BindingMode.TwoWay);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public LabelCheckBox()
        {
            InitializeComponent();
            checkBox.CheckedChanged += (s, e) => IsChecked = e.Value;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == LabelProperty.PropertyName) label.Text = Label;
            else if (propertyName == IsCheckedProperty.PropertyName) checkBox.IsChecked = IsChecked;
        }
    }
}
