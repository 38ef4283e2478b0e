/*
 * A grid control that shows two titled text entries and keeps each entry's text in step with a
 * bindable string property. Typing in an entry raises TextChanged, and the handler writes the new
 * text into Text1 or Text2, which carries it back to the bound source. Going the other way,
 * setting any of the four properties raises OnPropertyChanged, which copies the value into the
 * matching label or entry. The named children come from the XAML and must exist before either path
 * runs.
 */
using Xamarin.Forms;

namespace SydeLio.Controls
{
    public partial class TwoEntry : Grid
    {
        /// <summary>
        /// Title and Text properties default to two-way binding, so typed text goes back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty Title1Property =
            BindableProperty.Create("Title1", typeof(string), typeof(TwoEntry), default(string), BindingMode.TwoWay, null, null, null, null);

        public static readonly BindableProperty Text1Property =
            BindableProperty.Create("Text1", typeof(string), typeof(TwoEntry), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty Title2Property =
            BindableProperty.Create("Title2", typeof(string), typeof(TwoEntry), default(string), BindingMode.TwoWay, null, null, null, null);

        public static readonly BindableProperty Text2Property =
            BindableProperty.Create("Text2", typeof(string), typeof(TwoEntry), default(string), BindingMode.TwoWay);

        public TwoEntry()
        {
            // InitializeComponent creates title1, entry1, title2 and entry2, so it must run before
            // they are touched; at this point the properties still hold their null defaults until
            // bindings apply.
            InitializeComponent();

            title1.Text = Title1;
            entry1.Text = Text1;
            // The handler is attached after the initial copy, so filling entry1 here does not
            // write back into Text1.
            entry1.TextChanged += OnTextChanged1;
            title2.Text = Title2;
            entry2.Text = Text2;
            entry2.TextChanged += OnTextChanged2;
        }

        void OnTextChanged1(object sender, TextChangedEventArgs e)
        {
            // OnPropertyChanged then sets entry1.Text to this same value, which changes nothing,
            // so the round trip stops after one pass.
            Text1 = e.NewTextValue;
        }

        void OnTextChanged2(object sender, TextChangedEventArgs e)
        {
            Text2 = e.NewTextValue;
        }

        public string Title1
        {
            get { return (string)GetValue(Title1Property); }
            set { SetValue(Title1Property, value); }
        }

        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set { SetValue(Text1Property, value); }
        }

        public string Title2
        {
            get { return (string)GetValue(Title2Property); }
            set { SetValue(Title2Property, value); }
        }

        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Each check matches the registered property name, so names that belong to none of the
            // four properties reach only the base class.
            if (propertyName == Title1Property.PropertyName)
            {
                title1.Text = Title1;
            }
            if (propertyName == Text1Property.PropertyName)
            {
                entry1.Text = Text1;
            }
            if (propertyName == Title2Property.PropertyName)
            {
                title2.Text = Title2;
            }
            if (propertyName == Text2Property.PropertyName)
            {
                entry2.Text = Text2;
            }
        }
    }
}
