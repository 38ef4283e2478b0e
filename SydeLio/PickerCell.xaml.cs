/*
 * Code-behind for a XAML cell that exposes a bindable Label text and an Items list of strings. It
 * makes itself its own BindingContext, so the cell's markup binds to those two properties.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SydeLio.Helpers;

namespace SydeLio
{
    public partial class PickerCell
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            "Label",
            typeof(string),
            typeof(PickerCell)
        );

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// The default collection is created once, when the property is registered. Every cell that
        /// never assigns Items therefore shares that same instance.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            "Items",
            typeof(ObservableCollection<string>),
            typeof(PickerCell),
            new ObservableCollection<string>()
        );

        public ObservableCollection<string> Items
        {
            get { return (ObservableCollection<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public PickerCell()
        {
            InitializeComponent();
            BindingContext = this;
        }
    }
}
