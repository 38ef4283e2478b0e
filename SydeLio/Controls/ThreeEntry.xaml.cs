/*
 * A grid control showing a title and three text entries, each tied to a bindable string property.
 * Typing in an entry writes its text to the matching property through the TextChanged handlers.
 * Setting a property, directly or through a binding, reaches the child control through
 * OnPropertyChanged. The constructor copies the current values into the children before it hooks
 * up the handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThreeEntry : Grid
	{
		private void OnTextChanged1(object sender, TextChangedEventArgs e)
		{
			// Writing the property also fires OnPropertyChanged, which sets entry1 back to the
			// same text.
			Text1 = e.NewTextValue;
		}
		private void OnTextChanged2(object sender, TextChangedEventArgs e)
		{
			Text2 = e.NewTextValue;
		}
		private void OnTextChanged3(object sender, TextChangedEventArgs e)
		{
			Text3 = e.NewTextValue;
		}

		public ThreeEntry()
		{
			// The named children title and entry1 to entry3 exist only after this call.
			InitializeComponent();
			this.title.Text = this.Title;
			// Each entry's text is assigned before its handler is attached, so this first copy
			// does not write back into the property.
			this.entry1.Text = this.Text1;
			this.entry1.TextChanged += OnTextChanged1;
			this.entry2.Text = this.Text2;
			this.entry2.TextChanged += OnTextChanged2;
			this.entry3.Text = this.Text3;
			this.entry3.TextChanged += OnTextChanged3;
		}

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof(string), typeof(ThreeEntry), null);
		public static readonly BindableProperty Text1Property =
			BindableProperty.Create("Text1", typeof(string), typeof(ThreeEntry), defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty Text2Property =
			BindableProperty.Create("Text2", typeof(string), typeof(ThreeEntry), defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty Text3Property =
			BindableProperty.Create("Text3", typeof(string), typeof(ThreeEntry), defaultBindingMode: BindingMode.TwoWay);

		public string Title
		{
			set { SetValue(TitleProperty, value); }
			get { return (string)GetValue(TitleProperty); }
		}
		public string Text1
		{
			set { SetValue(Text1Property, value); }
			get { return (string)GetValue(Text1Property); }
		}
		public string Text2
		{
			set { SetValue(Text2Property, value); }
			get { return (string)GetValue(Text2Property); }
		}
		public string Text3
		{
			set { SetValue(Text3Property, value); }
			get { return (string)GetValue(Text3Property); }
		}
		/// <summary>
		/// Runs for every property change, so each check matches one property name and updates only
		/// its own child control.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == TitleProperty.PropertyName)
				this.title.Text = this.Title;
			if (propertyName == Text1Property.PropertyName)
				this.entry1.Text = this.Text1;
			if (propertyName == Text2Property.PropertyName)
				this.entry2.Text = this.Text2;
			if (propertyName == Text3Property.PropertyName)
				this.entry3.Text = this.Text3;
		}

	}
}
