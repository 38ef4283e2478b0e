/*
 * A Grid control that lets the user pick two values, Road and OffRoad, from one shared list of
 * PickerByte items, each through its own picker. The state lives in bindable properties. The
 * constructor copies their current values into the label and both pickers, and OnPropertyChanged
 * pushes later changes into those child views. In the other direction, each picker's
 * SelectedIndexChanged handler looks up the item at the chosen index in ItemsSource and writes it
 * back to Road or OffRoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Models;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModeTwoPickerByte : Grid
    {
        /// <summary>
        /// The one label string serves as the visible label text and as the title of both pickers.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
                BindableProperty.Create("Label",
                                        typeof(string),
                                        typeof(ModeTwoPickerByte),
                                        defaultValue: default(string),
                                        defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ItemsSourceProperty =
                BindableProperty.Create("ItemsSource",
                                        typeof(List<PickerByte>),
                                        typeof(ModeTwoPickerByte),
                                        defaultValue: default(List<PickerByte>),
                                        defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Road and OffRoad default to two-way binding, so a binding gets the user's pick back
        /// without declaring a mode.
        /// </summary>
        public static readonly BindableProperty RoadProperty =
                BindableProperty.Create("Road",
                                        typeof(PickerByte),
                                        typeof(ModeTwoPickerByte),
                                        defaultValue: default(PickerByte),
                                        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty OffRoadProperty =
                BindableProperty.Create("OffRoad",
                                        typeof(PickerByte),
                                        typeof(ModeTwoPickerByte),
                                        defaultValue: default(PickerByte),
                                        defaultBindingMode: BindingMode.TwoWay);

        public ModeTwoPickerByte()
        {
            // Values assigned after construction, for example from XAML or bindings, reach the
            // child views through OnPropertyChanged rather than through these lines.
            InitializeComponent();

            label.Text = Label;

            pickerRoad.Title = Label;
            pickerRoad.ItemsSource = ItemsSource;
            pickerRoad.SelectedItem = Road;

            // The handler is attached only after the initial SelectedItem is set, so that first
            // assignment does not write back into Road through this handler.
            pickerRoad.SelectedIndexChanged += OnRoadSelectedChanged;

            pickerOffRoad.Title = Label;
            pickerOffRoad.ItemsSource = ItemsSource;
            pickerOffRoad.SelectedItem = OffRoad;

            pickerOffRoad.SelectedIndexChanged += OnOffRoadSelectedChanged;
        }

        /// <summary>
        /// Maps the picker's index onto ItemsSource, so both the picker and this control must hold
        /// the same list for the index to name the right item.
        /// </summary>
        private void OnRoadSelectedChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected. With a three-item list, an index of 3 or
            // more is out of range. In either case Road keeps its old value instead of throwing or
            // being cleared.
            if (ItemsSource == null || pickerRoad.SelectedIndex < 0 || pickerRoad.SelectedIndex >= ItemsSource.Count)
                return;
            // Setting Road raises OnPropertyChanged, which sets the picker's SelectedItem to the
            // item just chosen.
            Road = ItemsSource[pickerRoad.SelectedIndex];
        }

        private void OnOffRoadSelectedChanged(object sender, EventArgs e)
        {
            if (ItemsSource == null || pickerOffRoad.SelectedIndex < 0 || pickerOffRoad.SelectedIndex >= ItemsSource.Count)
                return;
            OffRoad = ItemsSource[pickerOffRoad.SelectedIndex];
        }

        public string Label
        {
            set { SetValue(LabelProperty, value); }
            get { return (string)GetValue(LabelProperty); }
        }

        public List<PickerByte> ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (List<PickerByte>)GetValue(ItemsSourceProperty); }
        }

        public PickerByte Road
        {
            set { SetValue(RoadProperty, value); }
            get { return (PickerByte)GetValue(RoadProperty); }
        }

        public PickerByte OffRoad
        {
            set { SetValue(OffRoadProperty, value); }
            get { return (PickerByte)GetValue(OffRoadProperty); }
        }

        /// <summary>
        /// Dispatches on the changed property's name. Each branch updates only the child views that
        /// depend on that property.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == LabelProperty.PropertyName)
            {
                label.Text = Label;
                pickerRoad.Title = Label;
                pickerOffRoad.Title = Label;
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                // Replacing the lists can clear or move each picker's selection, so the bound
                // selections are taken first and applied again once the new list is in place.
                var road = Road;
                var offRoad = OffRoad;
                pickerRoad.ItemsSource = ItemsSource;
                pickerOffRoad.ItemsSource = ItemsSource;
                // Restoring the selection can raise SelectedIndexChanged, which reads the index
                // against the new list and writes the found item back to Road.
                pickerRoad.SelectedItem = road;
                pickerOffRoad.SelectedItem = offRoad;
            }
            else if (propertyName == RoadProperty.PropertyName)
            {
                pickerRoad.SelectedItem = Road;
            }
            else if (propertyName == OffRoadProperty.PropertyName)
            {
                pickerOffRoad.SelectedItem = OffRoad;
            }
        }
    }
}
