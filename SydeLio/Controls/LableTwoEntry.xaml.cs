/*
 * A Grid-based control that shows one label and two text entries, kept in step with four bindable
 * properties. The constructor copies the current property values into the named child views from
 * the XAML. OnPropertyChanged pushes later property changes into those views. The TextChanged
 * handlers write typed text back into Input1 and Input2.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelTwoEntry : Grid
    {
        /// <summary>
        /// Read once, when the type is first used, so Application.Current and a "ThreeEvenColumns"
        /// resource must already exist by then. Every instance that never sets ColDef shares this
        /// one collection as its default.
        /// </summary>
        internal static ColumnDefinitionCollection DefaultColDef = (ColumnDefinitionCollection)Application.Current.Resources["ThreeEvenColumns"];

        public static readonly BindableProperty ColDefProperty =
            BindableProperty.Create(propertyName: "ColDef",
                returnType: typeof(ColumnDefinitionCollection),
                declaringType: typeof(LabelTwoEntry),
                defaultValue: DefaultColDef,
                defaultBindingMode: BindingMode.TwoWay);
        public ColumnDefinitionCollection ColDef
        {
            get { return (ColumnDefinitionCollection)GetValue(ColDefProperty); }
            set { SetValue(ColDefProperty, value); }
        }
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(propertyName: "Label",
                returnType: typeof(string),
                declaringType: typeof(LabelTwoEntry),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay);
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// TwoWay by default, so typed text goes back to the bound source through OnTextChanged1
        /// and OnTextChanged2.
        /// </summary>
        public static readonly BindableProperty Input1Property =
       BindableProperty.Create(propertyName: "Input1",
           returnType: typeof(string),
           declaringType: typeof(LabelTwoEntry),
           defaultValue: default(string),
           propertyChanged: null,
           defaultBindingMode: BindingMode.TwoWay);
        public string Input1
        {
            get { return (string)GetValue(Input1Property); }
            set { SetValue(Input1Property, value); }
        }

        public static readonly BindableProperty Input2Property =
          BindableProperty.Create(propertyName: "Input2",
              returnType: typeof(string),
              declaringType: typeof(LabelTwoEntry),
              defaultValue: default(string),
              propertyChanged: null,
              defaultBindingMode: BindingMode.TwoWay);
        public string Input2
        {
            get { return (string)GetValue(Input2Property); }
            set { SetValue(Input2Property, value); }
        }

        public LabelTwoEntry()
        {
            InitializeComponent();
            // The named views only exist after InitializeComponent, so values set before that
            // point are applied here rather than through OnPropertyChanged.
            grid.ColumnDefinitions = ColDef;
            label.Text = Label;
            entry1.Text = Input1;
            entry1.TextChanged += OnTextChanged1;
            entry2.Text = Input2;
            entry2.TextChanged += OnTextChanged2;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only these four property names update a view. Any other property change just falls
            // through after the base call.
            if (propertyName == LabelProperty.PropertyName) label.Text = Label;
            else
            if (propertyName == Input1Property.PropertyName) entry1.Text = Input1;
            else
            if (propertyName == Input2Property.PropertyName) entry2.Text = Input2;

            else if (propertyName == ColDefProperty.PropertyName)
                grid.ColumnDefinitions = ColDef;
        }

        private void OnTextChanged1(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Setting Input1 here re-enters OnPropertyChanged. That call writes back the same text
            // entry1 already holds, and the TwoWay default then carries the new text to the bound
            // source.
            Input1 = e.NewTextValue;
        }

        private void OnTextChanged2(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Works like OnTextChanged1, but for entry2 and Input2.
            Input2 = e.NewTextValue;
        }
    }
}
