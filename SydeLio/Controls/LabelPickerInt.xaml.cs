/*
 * A grid control that pairs a text label with a picker of PickerInt items and exposes bindable
 * properties that it copies onto those child views. The constructor shows the initial property
 * values and wires two event paths. Picker selection changes flow back into SelectedItem, and
 * localization changes rebuild the picker's items. Later property changes reach the children
 * through OnPropertyChanged.
 */
using SydeLio.Models;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SydeLio.Controls
{
    public partial class LabelPickerInt : Grid
    {
        /// <summary>
        /// This is read from application resources once, on first use of the type, so the
        /// "ShortLabelColumns" resource must be loaded before any instance is created. It is also
        /// ColDef's default.
        /// </summary>
        internal static ColumnDefinitionCollection DefaultColDef = (ColumnDefinitionCollection)Application.Current.Resources["ShortLabelColumns"];


        public static readonly BindableProperty ColDefProperty =
            BindableProperty.Create(nameof(ColDef), typeof(ColumnDefinitionCollection), typeof(LabelPickerInt), DefaultColDef, BindingMode.OneWay);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelPickerInt), null, BindingMode.OneWay);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.Generic.List<PickerInt>), typeof(LabelPickerInt), null, BindingMode.OneWay);

        /// <summary>
        /// TwoWay so that a choice made in the picker, copied here by OnSelectedChanged, reaches
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem),typeof(PickerInt), typeof(LabelPickerInt), null, BindingMode.TwoWay);

        public ColumnDefinitionCollection ColDef
        {
            get { return (ColumnDefinitionCollection)base.GetValue(ColDefProperty); }
            set { this.SetValue(ColDefProperty, value); }
        }

        public string Label
        {
            get { return (string)base.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public System.Collections.Generic.List<PickerInt> ItemsSource
        {
            get { return (System.Collections.Generic.List<PickerInt> )base.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public PickerInt SelectedItem
        {
            get { return (PickerInt)base.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public LabelPickerInt()
        {
            InitializeComponent();

            // During construction the bindable properties still hold their defaults, so these
            // lines show defaults. Values from bindings arrive afterwards through
            // OnPropertyChanged.
            grid.ColumnDefinitions = DefaultColDef;
            label.Text = Label;
            picker.Title = Label;
            picker.ItemsSource = ItemsSource;
            picker.SelectedItem = SelectedItem;

            picker.SelectedIndexChanged += OnSelectedChanged;

            // Every instance subscribes to the shared localization manager, so each language
            // change triggers Language_Changed here.
            Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.PropertyChanged += Language_Changed;
        }

        private void Language_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Setting the source to null and back makes the picker re-read each item's display
            // text in the new language. The index is saved first because replacing the source
            // clears the selection.
            int lastSelectedIndex = picker.SelectedIndex;
            picker.ItemsSource = null;
            picker.ItemsSource = ItemsSource;
            picker.SelectedIndex = lastSelectedIndex;
        }

        private void OnSelectedChanged(object sender, System.EventArgs e)
        {
            // An index of -1, meaning no selection, or one past the list end leaves SelectedItem
            // unchanged. For example, with 3 items, index 3 is ignored.
            if(ItemsSource != null && picker.SelectedIndex < ItemsSource.Count && picker.SelectedIndex >= 0)
            {
                SelectedItem = ItemsSource[picker.SelectedIndex];
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == LabelProperty.PropertyName)
            {
                label.Text = Label;
                picker.Title = Label;
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                picker.ItemsSource = ItemsSource;
            }
            else if (propertyName == SelectedItemProperty.PropertyName)
            {
                // Setting the picker's selection raises SelectedIndexChanged, which assigns the
                // same item back to SelectedItem. An unchanged value raises no further change, so
                // this does not loop.
                picker.SelectedItem = SelectedItem;
            }
            else if (propertyName == ColDefProperty.PropertyName)
            {
                grid.ColumnDefinitions = ColDef;
            }
        }

    }
}
