/*
 * A Xamarin.Forms grid control showing a caption and two text entries kept in step with three
 * bindable string properties. Typing in either entry writes its text to Road or OffRoad, which
 * bind two-way by default. Any property change, from code or a binding, is pushed back into its
 * matching view through OnPropertyChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    public partial class ModeTwoEntry : Grid
    {
        public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(ModeTwoEntry), null, BindingMode.OneWay);

        public static readonly BindableProperty RoadProperty =
        BindableProperty.Create(nameof(Road), typeof(string), typeof(ModeTwoEntry), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty OffRoadProperty =
        BindableProperty.Create(nameof(OffRoad), typeof(string), typeof(ModeTwoEntry), default(string), BindingMode.TwoWay);

        public ModeTwoEntry()
        {
            InitializeComponent();

            // This copies the values present at construction; values set later arrive through
            // OnPropertyChanged.
            label.Text = Label;
            entryRoad.Text = Road;
            entryOffRoad.Text = OffRoad;

            // The handlers are attached after the initial copy, so filling the entries above does
            // not write back into the properties.
            entryRoad.TextChanged += OnTextChanged1;
            entryOffRoad.TextChanged += OnTextChanged2;
        }

        void OnTextChanged1(object sender, TextChangedEventArgs e)
        {
            Road = e.NewTextValue;
        }

        void OnTextChanged2(object sender, TextChangedEventArgs e)
        {
            OffRoad = e.NewTextValue;
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

		public string Road
		{
			get => (string)GetValue(RoadProperty);
			set => SetValue(RoadProperty, value);
		}

		public string OffRoad
		{
			get => (string)GetValue(OffRoadProperty);
			set => SetValue(OffRoadProperty, value);
		}

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Text that came from an entry returns here as an equal value.
            if (propertyName == LabelProperty.PropertyName)
                label.Text = Label;
            else if (propertyName == RoadProperty.PropertyName)
				entryRoad.Text = Road;
            else if (propertyName == OffRoadProperty.PropertyName)
				entryOffRoad.Text = OffRoad;

		}
    }
}
