/*
 * Builds the detail panel for one parameter, bound through an AsiParameterSingleViewModel that
 * wraps the model and the list view model. The outer grid stacks the name, an inner two-column
 * label/value grid and, on the plain numeric path only, a description. The model's flags choose
 * one layout: a 16-bit checkbox list for bit fields, a picker for enumerations, or editable raw
 * and scaled entries with an optional unit line. Text edits are passed to the view model when an
 * entry loses focus.
 */
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views.SettingProfiles
{
	public class AsiParameterSingleView : Grid
	{
		/// <summary>
		/// Kept alongside BindingContext so the Unfocused handlers can call the view model
		/// directly.
		/// </summary>
		private AsiParameterSingleViewModel _vm;

		public AsiParameterSingleView(AsiParameterModel model, AsiParametersListViewModel listVM) {
			// Every binding path below, including the nested ones in the bit grid, is resolved
			// against this view model through the inherited BindingContext.
			BindingContext = _vm = new AsiParameterSingleViewModel(model, listVM);
			Padding = new Thickness(13, 3);
			var brand = 18d;
			Style Value = new Style(typeof(Label));
			Value.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15 });
			Value.Setters.Add(new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center });
			Value.Setters.Add(new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.End });
			
			// Two equal star columns, so each caption gets half the inner grid's width and each
			// value gets the other half.
			var cd = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Star },
			};
			// Four auto rows cover the deepest stack, the bit field case: name, inner grid twice,
			// then the bit list.
			RowDefinitions = new RowDefinitionCollection {
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto },
			};
			// Next free row of the outer grid, advanced after each child is placed.
			int i = 0;
			var Name = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 22,
				Margin = new Thickness(0, 5, 0, 15)
			};
			Name.SetBinding(Label.TextProperty, "Name");
			Children.Add(Name, 0, i++);

			var main = new Grid() { ColumnDefinitions = cd };
			main.VerticalOptions = LayoutOptions.Center;
			main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			
			main.Children.Add(new Label() { Text = Languages.AppResources.Address, FontSize = brand }, 0, 0);
			var Address = new Label
			{
				FontSize = brand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.Start,
				WidthRequest = 120
			};
			Address.SetBinding(Label.TextProperty, "Address");
			main.Children.Add(Address, 1, 0);

			Children.Add(main, 0, i++);
			


			// Next free row of the inner grid; row 0 already holds the address.
			int j = 1;
			
			// The bit field and enum branches return early, so the Description label at the end is
			// only added for plain numeric parameters.
			if (model.HasBitField) {
				main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				main.Children.Add(new Label() {
					Text = Languages.AppResources.RegisterValue,
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
				}, 0, 1);
				var value = new Label
				{
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					HorizontalTextAlignment = TextAlignment.Start,
					WidthRequest = 120
				};
				value.SetBinding(Label.TextProperty, "ValueBitField");
				main.Children.Add(value, 1, 1);
				Children.Add(main, 0, i++);

				main.Children.Add(new Label()
				{
					Text = Languages.AppResources.BitwiseValue,
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
				}, 0, 2);
				var value2 = new Label
				{
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
				};
				value2.SetBinding(Label.TextProperty, "ValueBitFieldBinary");
				main.Children.Add(value2, 1, 2);

				// With i at 3 here, the scrollable bit list goes into the last of the four outer
				// rows.
				Children.Add(MakeBitfieldGrid(), 0, i++);
				return;
			}
			else if (model.IsEnum) {
				main.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

				main.Children.Add(new Label() {
					Text = Languages.AppResources.RegisterValue,
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
				}, 0, 1);
				var value1 = new Label
				{
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					HorizontalTextAlignment = TextAlignment.Start,
					WidthRequest = 120
				};
				// In the enum case the raw value is read-only; edits go through the picker's
				// SelectedEnum binding instead.
				value1.SetBinding(Label.TextProperty, "RawValue");
				main.Children.Add(value1, 1, 1);

				main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				main.Children.Add(new Label()
				{
					Text = Languages.AppResources.SelectOption,
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
				}, 0, 2);
				
				var enums = new Picker() { HorizontalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start};
				enums.SetBinding(Picker.ItemsSourceProperty, "Enums");
				enums.SetBinding(Picker.SelectedItemProperty, "SelectedEnum");

				main.Children.Add(enums, 1, 2);
				return;
			}
			else
			{
				// The unit line spans both columns and takes row 1, pushing the register value
				// down one row.
				if (model.HasUnit)
				{
					main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					var unit = new Label
					{
						FontSize = brand,
						VerticalOptions = LayoutOptions.Center,
					};
					unit.SetBinding(Label.TextProperty, "UnitString");
					main.Children.Add(unit, 0, j++);
					// For example, with a unit and scaling, the unit is in row 1, the raw value in
					// row 2 and the scaled value in row 3.
					Grid.SetColumnSpan(unit, 2);
				}
				main.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

				main.Children.Add(new Label()
				{
					Text = Languages.AppResources.RegisterValue,
					FontSize = brand,
					VerticalOptions = LayoutOptions.Center,
				}, 0, j);
				
				var value = new Entry
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					FontSize=brand,
					WidthRequest=120,
					Keyboard=Keyboard.Numeric,
				};
				// The binding alone does not cover the edit; UpdateRawValue is also called on the
				// view model once the user leaves the field.
				value.Unfocused += ValueEntry_Unfocused;
				value.SetBinding(Entry.TextProperty, "RawValue");
				main.Children.Add(value, 1, j);
				j++;
			
				if (model.IsScaled) {
					main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

					main.Children.Add(new Label()
					{
						Text = Languages.AppResources.ScaledValue,
						FontSize = brand,
						VerticalOptions = LayoutOptions.Center,
					}, 0, j);
					var scaled = new Entry()
					{
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center,
						FontSize = brand,
						WidthRequest = 120,
						Keyboard = Keyboard.Numeric,
					};
					scaled.SetBinding(Entry.TextProperty, "ScaledValue");
					// Same pattern as the raw entry: the scaled text is passed on through
					// UpdateScaledValue when focus leaves.
					scaled.Unfocused += ScaledValueEntry_Unfocused;
					main.Children.Add(scaled, 1, j);
					j++;
				}
			}
			var Description = new Label {
				FontSize = brand,
			};
			Description.SetBinding(Label.TextProperty, "Description");
			Children.Add(Description, 0, i++);
		}
		void ValueEntry_Unfocused(object sender, FocusEventArgs e) {
			_vm.UpdateRawValue();
		}
		void ScaledValueEntry_Unfocused(object sender, FocusEventArgs e) {
			_vm.UpdateScaledValue();
		}

		/// <summary>
		/// Lays out 16 rows, one per bit, with the bit's label text on the left and a checkbox on
		/// the right, wrapped in a ScrollView with a small top margin.
		/// </summary>
		ScrollView MakeBitfieldGrid() {
			var scrollview = new ScrollView { Margin = new Thickness(0, 10, 0, 0) };
			var grid = new Grid { ColumnDefinitions = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
			} };
			grid.RowDefinitions = new RowDefinitionCollection();
			for (var i = 0; i < 16; i++) {
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				var label = new Label();
				// The index in the path picks entry i of the model's BitField collection.
				label.SetBinding(Label.TextProperty, $"Model.BitField[{i}]");
				grid.Children.Add(label, 0, i);
				var cb = new CheckBox { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
				// Each checkbox can be turned off per bit through IsBitEnabled[i].
				cb.SetBinding(CheckBox.IsEnabledProperty, $"BitFieldVM.IsBitEnabled[{i}]");
				// Checked state binds to a separate property per bit, Bit0 through Bit15, built
				// from the loop index, not to an indexer.
				cb.SetBinding(CheckBox.IsCheckedProperty, $"BitFieldVM.Bit{i}");
				grid.Children.Add(cb, 1, i);
			}
			scrollview.Content = grid;
			return scrollview;
		}
	}
}
