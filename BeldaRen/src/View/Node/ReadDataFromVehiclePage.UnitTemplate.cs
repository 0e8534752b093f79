/*
 * Builds the row template for a list that compares a central unit entry with the matching entry
 * read from a vehicle. Each row is a ViewCell holding a two-column grid. The left half shows the
 * central name and part number. The right half mirrors it with the vehicle part number and name,
 * so the names sit at the outer edges. Every label binds by property name to the row's item, and
 * text colors come from separate central and vehicle color properties.
 */
using Xamarin.Forms;
using BeldaRen.Views;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {
        /// <summary>
        /// The factory lambda runs each time the list creates a cell, so every cell gets its own
        /// labels and grids rather than shared instances.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Indexing application resources throws if a key is absent, so each style key used
                // here must be registered before the list renders its first row.
                var centralNameLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHS"]
                };
                // RepresentName is bound in both halves, so the same name shows on each side,
                // colored by that side's color property.
                centralNameLabel.SetBinding(Label.TextProperty, "RepresentName");
                centralNameLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
                Grid.SetColumn(centralNameLabel, 0);

                var centralPartNumberLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHC"]
                };
                centralPartNumberLabel.SetBinding(Label.TextProperty, "CentralPartNumber");
                centralPartNumberLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
                Grid.SetColumn(centralPartNumberLabel, 1);

                // The name gets a fixed 48-unit column and the part number takes the rest of the
                // left half through the star column.
                var centralGrid = new Grid
                {
                    ColumnDefinitions = {
                        new ColumnDefinition
                        {
                            Width = new GridLength(48, GridUnitType.Absolute)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    ColumnSpacing = 5.0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = {
                        centralNameLabel,
                        centralPartNumberLabel
                    }
                };
                Grid.SetColumn(centralGrid, 0);

                var vehiclePartNumberLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHE"]
                };
                vehiclePartNumberLabel.SetBinding(Label.TextProperty, "VehiclePartNumber");
                vehiclePartNumberLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
                Grid.SetColumn(vehiclePartNumberLabel, 0);

                var vehicleNameLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHE"]
                };
                vehicleNameLabel.SetBinding(Label.TextProperty, "RepresentName");
                vehicleNameLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
                Grid.SetColumn(vehicleNameLabel, 1);

                // The column order mirrors the central grid: the star part-number column comes
                // first, then the 48-unit name column, which puts the vehicle name at the far
                // right.
                var vehicleGrid = new Grid
                {
                    ColumnDefinitions = {
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(48, GridUnitType.Absolute)
                        }
                    },
                    ColumnSpacing = 5.0,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Children = {
                        vehiclePartNumberLabel,
                        vehicleNameLabel
                    }
                };
                Grid.SetColumn(vehicleGrid, 1);

                // Two default star columns split the row width equally between the central and
                // vehicle halves, and every row gets the same 40-unit height request and 10-unit
                // side margins.
                var rowGrid = new Grid
                {
                    ColumnDefinitions = {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                    Children = {
                        centralGrid,
                        vehicleGrid
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10.0, 0.0, 10.0, 0.0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 40.0
                };
                Grid.SetRow(rowGrid, 0);

                return new ViewCell
                {
                    View = rowGrid
                };
            });
        }
    }
}
