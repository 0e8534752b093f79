/*
 * Builds the row template for a vehicle-life list: each row is a 55-unit-high cell whose grid
 * shows an item's Description, Values and Unit side by side. Each label binds by property name to
 * the row's item and takes its look from a named style looked up through FindStyle.
 */
using BeldaRen.Views;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
    public partial class LifeOfVehicle_OBDII_Page : BasePage
    {
        private DataTemplate CreateVehicleLifeItemTemplate()
        {
            // DataTemplate calls this factory for each cell it creates, so every row gets its own
            // grid and labels.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell
                {
                    Height = 55d
                };

                var outerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // A single auto-height row, centred by CenterAndExpand, keeps the text vertically
                // centred in the fixed-height cell.
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var rowGrid = new Grid
                {
                    RowSpacing = 2d
                };
                Grid.SetRow(rowGrid, 0);
                // The description takes whatever width is left after the fixed 100 and 55 columns;
                // on a 360-wide row it gets 205, before column spacing.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                // String bindings resolve against each item at run time, so a misspelt property
                // name leaves the label empty without an error.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                rowGrid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindStyle("labelStyleHC");
                rowGrid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindStyle("labelStyleHE");
                rowGrid.Children.Add(unitLabel);

                outerGrid.Children.Add(rowGrid);
                cell.View = outerGrid;
                return cell;
            });
        }

    }
}
