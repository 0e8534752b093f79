/*
 * Builds the row template for a list that compares part numbers side by side, with the central
 * entry on the left half and the vehicle entry on the right half. Every label is bound to the
 * row's item, and its style is looked up first in the page's resources and then in the
 * application's resources.
 */
namespace BeldaRen.View.Node {
	using System.Diagnostics.CodeAnalysis;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Xamarin.Forms.Internals;
	
	public partial class ReadDataFromVehiclePage : global::BeldaRen.Views.BasePage {

		/// <summary>
		/// Each time the list needs a cell, the factory lambda builds a new set of views. Bindings
		/// resolve against that cell's item, which must expose RepresentName, CentralPartNumber,
		/// CentralTextColor, VehiclePartNumber and VehicleTextColor.
		/// </summary>
		private DataTemplate CreatePartNumberItemTemplate() {
			return new DataTemplate(() => {
				var rowGrid = new Grid {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(10, 0, 10, 0),
					HeightRequest = 40
				};
				Grid.SetRow(rowGrid, 0);
				// Two default star columns, so the row splits into two equal halves.
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition());
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition());

				var centralGrid = new Grid {
					ColumnSpacing = 5,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetColumn(centralGrid, 0);
				// A fixed 48-unit name column comes before the part-number column. The vehicle
				// grid reverses this order, so the names sit at the outer edges and the part
				// numbers meet in the middle.
				centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
				centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var centralNameLabel = new Label();
				Grid.SetColumn(centralNameLabel, 0);
				centralNameLabel.SetBinding(Label.TextProperty, "RepresentName");
				centralNameLabel.Style = FindStyle("labelStyleHS");
				// A locally set binding takes precedence over any TextColor setter in the style,
				// whichever is applied first.
				centralNameLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
				centralGrid.Children.Add(centralNameLabel);

				var centralPartNumberLabel = new Label();
				Grid.SetColumn(centralPartNumberLabel, 1);
				centralPartNumberLabel.SetBinding(Label.TextProperty, "CentralPartNumber");
				centralPartNumberLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
				centralPartNumberLabel.Style = FindStyle("labelStyleHC");
				centralGrid.Children.Add(centralPartNumberLabel);

				rowGrid.Children.Add(centralGrid);

				var vehicleGrid = new Grid {
					ColumnSpacing = 5,
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				Grid.SetColumn(vehicleGrid, 1);
				vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

				var vehiclePartNumberLabel = new Label();
				Grid.SetColumn(vehiclePartNumberLabel, 0);
				vehiclePartNumberLabel.SetBinding(Label.TextProperty, "VehiclePartNumber");
				vehiclePartNumberLabel.Style = FindStyle("labelStyleHE");
				vehiclePartNumberLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
				vehicleGrid.Children.Add(vehiclePartNumberLabel);

				var vehicleNameLabel = new Label();
				Grid.SetColumn(vehicleNameLabel, 1);
				vehicleNameLabel.SetBinding(Label.TextProperty, "RepresentName");
				vehicleNameLabel.Style = FindStyle("labelStyleHE");
				vehicleNameLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
				vehicleGrid.Children.Add(vehicleNameLabel);

				rowGrid.Children.Add(vehicleGrid);

				return new ViewCell { View = rowGrid };
			});
		}

		/// <summary>
		/// A missing key in both dictionaries makes the indexer throw KeyNotFoundException. A
		/// resource that is not a Style throws InvalidCastException.
		/// </summary>
		private Style FindStyle(string key) {
			if (Resources != null && Resources.TryGetValue(key, out var value)) {
				return (Style)value;
			}
			return (Style)Application.Current.Resources[key];
		}
	}
}
