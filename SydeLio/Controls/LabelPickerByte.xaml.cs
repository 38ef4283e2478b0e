/*
 * Wraps a label and a picker of PickerByte items in a grid. Bound values are copied onto the inner
 * label, picker and grid, and a picker choice is written back to SelectedItem as the PickerByte at
 * that index. Because SelectedItem is TwoWay, a value set by the owner flows into
 * picker.SelectedItem and a user choice flows out again. On a localization change the picker rows
 * are rebuilt with the selected index restored.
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
    public partial class LabelPickerByte : Grid
    {
        /// <summary>
        /// Loaded from the application resources on first use of the type, so the ShortLabelColumns
        /// resource must be present and be a ColumnDefinitionCollection by then.
        /// </summary>
        internal static ColumnDefinitionCollection DefaultColDef = (ColumnDefinitionCollection)Application.Current.Resources["ShortLabelColumns"];
        public static readonly BindableProperty ColDefProperty =
            BindableProperty.Create(nameof(ColDef), typeof(ColumnDefinitionCollection), typeof(LabelPickerByte), DefaultColDef, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(LabelPickerByte), null, BindingMode.TwoWay);
        /// <summary>
        /// The list is handed to the picker as is, so picker indexes match this list's positions,
        /// which OnSelectedChanged relies on.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(List<PickerByte>), typeof(LabelPickerByte), null, BindingMode.TwoWay);
        /// <summary>
        /// TwoWay: the owner's current PickerByte is shown and the chosen one goes back out (with
        /// OneWayToSource the unset null was pushed to the owner as soon as a binding applied); the
        /// picker's rows show each item's Name through the XAML display binding.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(PickerByte), typeof(LabelPickerByte), null, BindingMode.TwoWay);
        
        /// <summary>
        /// Properties still hold their defaults here, so the grid gets DefaultColDef directly and
        /// later bound values arrive through OnPropertyChanged.
        /// </summary>
        public LabelPickerByte()
        {
            InitializeComponent();
            grid.ColumnDefinitions = DefaultColDef;
            label.Text = Label;
            picker.Title = Label;
            picker.ItemsSource = ItemsSource;
            picker.SelectedItem = SelectedItem;
            // Wired after the initial SelectedItem assignment above, so that assignment does not
            // run OnSelectedChanged.
            picker.SelectedIndexChanged += OnSelectedChanged;
            Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.PropertyChanged += Language_Changed;

        }
        /// <summary>
        /// Setting ItemsSource to null and back forces the picker to rebuild its rows; that loses
        /// the selection, so the index read first is restored, for example index 1 is selected
        /// again.
        /// </summary>
        private void Language_Changed(object sender, PropertyChangedEventArgs e)
        {
            int temp = picker.SelectedIndex;
            picker.ItemsSource = null;
            picker.ItemsSource = ItemsSource;
            picker.SelectedIndex = temp;
        }
        /// <summary>
        /// Writes back only for an index inside the list: with 2 items, index 0 picks
        /// ItemsSource[0], while -1 (no choice) or 2 leaves SelectedItem unchanged.
        /// </summary>
        private void OnSelectedChanged(object sender, EventArgs e)
        {
            if (ItemsSource != null && picker.SelectedIndex < ItemsSource.Count && picker.SelectedIndex >= 0)
            { 
                SelectedItem = ItemsSource[picker.SelectedIndex];
            }
        }
        /// <summary>
        /// Copying SelectedItem into picker.SelectedItem can raise SelectedIndexChanged, which
        /// writes the same item back through OnSelectedChanged; setting an equal value raises no
        /// further change, so the round trip ends there.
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
        public List<PickerByte> ItemsSource
        {
            get => (List<PickerByte>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public PickerByte SelectedItem
        {
            get => (PickerByte)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
    }
}
