/*
 * Builds the cell for one row of the list: a 55-unit-high ViewCell holding a grid of three styled
 * labels that show the row item's Description, Values and Unit side by side.
 */
using BeldaRen.Views;
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
	public partial class LifeOfVehicle_OBDII_Page : BasePage
	{
		private sealed partial class ValueRowTemplate
		{
			internal LifeOfVehicle_OBDII_Page root;

			/// <summary>
			/// Loads the data template.
			/// </summary>
			/// <returns>The cell shown for one row.</returns>
			internal object LoadDataTemplate()
			{
				var dataCell = new ViewCell { Height = 55 };

				var dataGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
				// One auto-sized row lets the outer grid take its content's height, while
				// CenterAndExpand centres it vertically in the fixed-height cell.
				dataGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
				var grid = new Grid { RowSpacing = 2, Children = { } };
				// The star column gets whatever width is left after the fixed 100 and 55 columns
				// and the column spacing.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("100") });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("55") });
				// The resource indexer throws if the key is missing, and the cast throws if the
				// resource is not a Style.
				var labelStyleDD = (Style)Application.Current.Resources["labelStyleHS"];
				var lblDescription = new Label
				{
					Style = labelStyleDD
				};
				// The path is resolved against each row's binding context, so it must match a
				// property name on the item.
				lblDescription.SetBinding(Label.TextProperty, new Binding("Description"));

				var labelStyleDV = (Style)Application.Current.Resources["labelStyleHC"];
				var lblvalue = new Label
				{
					Style = labelStyleDV
				};
				lblvalue.SetBinding(Label.TextProperty, new Binding("Values"));

				var lblUnitstyle = (Style)Application.Current.Resources["labelStyleHE"];
				var lblUnit = new Label
				{
					Style = lblUnitstyle
				};
				lblUnit.SetBinding(Label.TextProperty, new Binding("Unit"));

				grid.Children.Add(lblDescription, 0, 0);
				grid.Children.Add(lblvalue, 1, 0);
				grid.Children.Add(lblUnit, 2, 0);
				dataGrid.Children.Add(grid, 0, 0);

				dataCell.View = dataGrid;
				return dataCell;
			}
		}
	}
}
