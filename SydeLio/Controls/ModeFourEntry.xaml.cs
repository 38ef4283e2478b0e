/*
 * A composite grid control that keeps one caption label and four text entries in step with five
 * bindable string properties, so a page can bind to them. The constructor copies the current
 * property values into the child views and subscribes to each entry's TextChanged. Typing goes
 * from the handlers into the bindable properties and, through two-way bindings, to the bound
 * source. Values arriving from a binding go the other way, through OnPropertyChanged into the
 * matching view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModeFourEntry : Grid
    {
        /// <summary>
        /// One-way by default: the caption only flows from the binding source into the label and
        /// never back.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(ModeFourEntry), null, BindingMode.OneWay);

        /// <summary>
        /// Two-way by default, so text typed into the entry is written back to the bound source
        /// without a per-binding mode.
        /// </summary>
        public static readonly BindableProperty Road1Property =
            BindableProperty.Create(nameof(Road1), typeof(string), typeof(ModeFourEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty OffRoad1Property =
            BindableProperty.Create(nameof(OffRoad1), typeof(string), typeof(ModeFourEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty Road2Property =
            BindableProperty.Create(nameof(Road2), typeof(string), typeof(ModeFourEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty OffRoad2Property =
            BindableProperty.Create(nameof(OffRoad2), typeof(string), typeof(ModeFourEntry), null, BindingMode.TwoWay);



        public ModeFourEntry()
        {
            // Must run first, because it creates the named child views that the following lines
            // use.
            InitializeComponent();
            label.Text = Label;
            entryRoad1.Text = Road1;
            // Text is assigned before subscribing, so the initial copy does not run the handler
            // and write the value straight back.
            entryRoad1.TextChanged += OnTextChangedRoad1;
            entryRoad2.Text = Road2;
            entryRoad2.TextChanged += OnTextChangedRoad2;
            entryOffRoad1.Text = OffRoad1;
            entryOffRoad1.TextChanged += OnTextChangedOffRoad1;
            entryOffRoad2.Text = OffRoad2;
            entryOffRoad2.TextChanged += OnTextChangedOffRoad2;
        }

        void OnTextChangedRoad1(object sender, TextChangedEventArgs e)
        {
            // This raises OnPropertyChanged, which puts the same text back into the entry. An
            // equal value causes no further TextChanged, so the update does not loop.
            Road1 = e.NewTextValue;
        }

        void OnTextChangedRoad2(object sender, TextChangedEventArgs e)
        {
            Road2 = e.NewTextValue;
        }

        void OnTextChangedOffRoad1(object sender, TextChangedEventArgs e)
        {
            OffRoad1 = e.NewTextValue;
        }

        void OnTextChangedOffRoad2(object sender, TextChangedEventArgs e)
        {
            OffRoad2 = e.NewTextValue;
        }


        public string Label
        {
            set { SetValue(LabelProperty, value); }
            get { return (string)GetValue(LabelProperty); }
        }

        public string Road1
        {
            set { SetValue(Road1Property, value); }
            get { return (string)GetValue(Road1Property); }
        }

        public string OffRoad1
        {
            set { SetValue(OffRoad1Property, value); }
            get { return (string)GetValue(OffRoad1Property); }
        }

        public string Road2
        {
            set { SetValue(Road2Property, value); }
            get { return (string)GetValue(Road2Property); }
        }

        public string OffRoad2
        {
            set { SetValue(OffRoad2Property, value); }
            get { return (string)GetValue(OffRoad2Property); }
        }

        /// <summary>
        /// Any other property name, such as the grid's own layout properties, matches no branch and
        /// only gets the base handling.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call still raises PropertyChanged, which bindings on this control rely on.
            base.OnPropertyChanged(propertyName);

            if (propertyName == LabelProperty.PropertyName)
                label.Text = Label;

            if (propertyName == Road1Property.PropertyName)
                entryRoad1.Text = Road1;

            if (propertyName == OffRoad1Property.PropertyName)
                entryOffRoad1.Text = OffRoad1;

            if (propertyName == Road2Property.PropertyName)
                entryRoad2.Text = Road2;

            if (propertyName == OffRoad2Property.PropertyName)
                entryOffRoad2.Text = OffRoad2;

        }
    }
}
