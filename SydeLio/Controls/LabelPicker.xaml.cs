/*
 * Wraps a label and a picker in a grid so a page can bind a caption, a list of strings and the
 * chosen string as one control. Bindable property changes are copied onto the inner label, picker
 * and grid in OnPropertyChanged. A change of the picker's index writes the matching string back to
 * SelectedItem. A change on the shared localization manager rebuilds the picker rows and keeps the
 * selected index.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Models;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Helpers;

namespace SydeLio.Controls
{
    [ContentProperty("ItemsSource")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelPicker : Grid
    {
        /// <summary>
        /// Read once from the application resources when the type is first used, so
        /// Application.Current and its ShortLabelColumns entry must exist by then; the same
        /// instance is also the ColDef default.
        /// </summary>
        internal static ColumnDefinitionCollection DefaultColDef = (ColumnDefinitionCollection)Application.Current.Resources["ShortLabelColumns"];
        public static readonly BindableProperty ColDefProperty =
            BindableProperty.Create(nameof(ColDef), typeof(ColumnDefinitionCollection), typeof(LabelPicker), DefaultColDef, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(List<string>), typeof(LabelPicker), null, BindingMode.TwoWay);
        /// <summary>
        /// OneWayToSource: the control pushes the chosen string out to the binding source and does
        /// not take the source's value in.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(string), typeof(LabelPicker), null, BindingMode.OneWayToSource);
        
        /// <summary>
        /// At construction the bindable properties still hold their defaults, so these lines apply
        /// the starting state; values set later arrive through OnPropertyChanged.
        /// </summary>
        public LabelPicker()
        {
            InitializeComponent();
            grid.ColumnDefinitions = DefaultColDef;
            label.Text = Label;
            picker.Title = Label;
            picker.ItemsSource = ItemsSource;
            picker.SelectedItem = SelectedItem;
            Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.PropertyChanged += Language_Changed;
            picker.SelectedIndexChanged += OnSelectedChanged;

        }
        
        /// <summary>
        /// Each matched property change is mirrored onto its named inner element; other property
        /// names only reach the base call.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == LabelProperty.PropertyName)
            {
                label.Text = Label;
                picker.Title = Label;
            }
            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                picker.ItemsSource = ItemsSource;
            }
            if (propertyName == SelectedItemProperty.PropertyName)
            {
                picker.SelectedItem = SelectedItem;
            }
            if (propertyName == ColDefProperty.PropertyName)
            {
                grid.ColumnDefinitions = ColDef;
            }
        }

        /// <summary>
        /// Clearing and resetting ItemsSource makes the picker rebuild its rows, and that reset
        /// drops the selection, so the index saved first is put back; for example index 2 is
        /// selected again.
        /// </summary>
        private void Language_Changed(object sender, PropertyChangedEventArgs e)
        {
            int temp = picker.SelectedIndex;
            picker.ItemsSource = null;
            picker.ItemsSource = ItemsSource;
            picker.SelectedIndex = temp;
        }
        /// <summary>
        /// Only an index inside the list writes back: with 3 items, index 2 sets SelectedItem to
        /// ItemsSource[2], while -1 (nothing chosen) or 3 leaves it as it was.
        /// </summary>
        private void OnSelectedChanged(object sender, EventArgs e)
        {
            if (ItemsSource != null && picker.SelectedIndex < ItemsSource.Count && picker.SelectedIndex >= 0)
            { 
                SelectedItem = ItemsSource[picker.SelectedIndex];
            }
        }
        public ColumnDefinitionCollection ColDef
        {
            get => (ColumnDefinitionCollection)GetValue(ColDefProperty);
            set => SetValue(ColDefProperty, value);
        }
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
        public List<string> ItemsSource
        {
            get => (List<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public string SelectedItem
        {
            get => (string)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
    }
}
