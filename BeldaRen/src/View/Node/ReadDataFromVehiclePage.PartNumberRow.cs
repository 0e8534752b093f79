/*
 * Builds the ViewCell for one row of a two-sided part number list: the left half shows a central
 * name and part number, the right half shows the vehicle part number and name, each bound to
 * properties of the row's binding context. Label styles come from FindStyle, which searches the
 * elements in parentValues before the application resources, so parentValues should be set before
 * LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using BeldaRen.Views;

namespace BeldaRen.View.Node
{
	public partial class ReadDataFromVehiclePage : BasePage
	{
		private sealed partial class PartNumberRowTemplate
		{
			/// <summary>
			/// Elements whose Resources are searched in order for styles; when null, only
			/// application resources are searched.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Bindings resolve against the cell's BindingContext, so each item needs
			/// RepresentName, CentralPartNumber, CentralTextColor, VehiclePartNumber and
			/// VehicleTextColor.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var centralNameLabel = new Label();
				Grid.SetColumn(centralNameLabel, 0);
				centralNameLabel.SetBinding(Label.TextProperty, new Binding("RepresentName"));
				centralNameLabel.SetBinding(Label.TextColorProperty, new Binding("CentralTextColor"));
				centralNameLabel.Style = FindStyle("labelStyleHS");

				var centralPartNumberLabel = new Label();
				Grid.SetColumn(centralPartNumberLabel, 1);
				centralPartNumberLabel.SetBinding(Label.TextProperty, new Binding("CentralPartNumber"));
				centralPartNumberLabel.SetBinding(Label.TextColorProperty, new Binding("CentralTextColor"));
				centralPartNumberLabel.Style = FindStyle("labelStyleHC");

				// The name takes a fixed 48-unit column and the part number takes the remaining
				// width.
				var centralGrid = new Grid{
					ColumnSpacing=5,
					HorizontalOptions=LayoutOptions.StartAndExpand,
					ColumnDefinitions={
						new ColumnDefinition(){Width=new GridLength(48)},
						new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)}
					},
					Children={
						centralNameLabel,
						centralPartNumberLabel
					}
				};
				Grid.SetColumn(centralGrid, 0);

				var vehiclePartNumberLabel = new Label();
				Grid.SetColumn(vehiclePartNumberLabel, 0);
				vehiclePartNumberLabel.SetBinding(Label.TextProperty, new Binding("VehiclePartNumber"));
				vehiclePartNumberLabel.Style = FindStyle("labelStyleHE");
				vehiclePartNumberLabel.SetBinding(Label.TextColorProperty, new Binding("VehicleTextColor"));

				var vehicleNameLabel = new Label();
				Grid.SetColumn(vehicleNameLabel, 1);
				vehicleNameLabel.SetBinding(Label.TextProperty, new Binding("RepresentName"));
				vehicleNameLabel.Style = FindStyle("labelStyleHE");
				vehicleNameLabel.SetBinding(Label.TextColorProperty, new Binding("VehicleTextColor"));

				// Mirrors the central grid, with the part number first and the name in a fixed
				// 48-unit column at the far right, so the two names sit at the outer edges.
				var vehicleGrid = new Grid{
					ColumnSpacing=5,
					HorizontalOptions=LayoutOptions.EndAndExpand,
					ColumnDefinitions={
						new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
						new ColumnDefinition(){Width=new GridLength(48)}
					},
					Children={
						vehiclePartNumberLabel,
						vehicleNameLabel
					}
				};
				Grid.SetColumn(vehicleGrid, 1);

				// Two default star columns split the row into equal halves.
				var rowGrid = new Grid{
					HorizontalOptions=LayoutOptions.FillAndExpand,
					Margin=new Thickness(10,0,10,0),
					VerticalOptions=LayoutOptions.FillAndExpand,
					HeightRequest=40,
					ColumnDefinitions={
						new ColumnDefinition(),
						new ColumnDefinition()
					},
					Children={
						centralGrid,
						vehicleGrid
					}
				};
				Grid.SetRow(rowGrid, 0);

				var current = new ViewCell{View=rowGrid};
				return current;
			}

			/// <summary>
			/// The first match wins, so a parent resource hides an application resource with the
			/// same key; a non-Style value makes the cast throw.
			/// </summary>
			private Style FindStyle(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						// Entries that are not VisualElements are skipped.
						var element = parent as VisualElement;
						object value;
						if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
							return (Style)value;
					}
				}

				object applicationValue;
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out applicationValue))
					return (Style)applicationValue;

				// Reached only when no searched dictionary has the key.
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
	}
}
