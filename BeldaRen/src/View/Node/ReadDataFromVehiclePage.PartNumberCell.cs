/*
 * Builds the row template for a list that shows central and vehicle part numbers side by side. The
 * left half holds the central name and part number; the right half mirrors it with the vehicle
 * part number and name. All label text and colours come from bindings on the row's binding
 * context, and every label style is looked up by key through GetStyle.
 */
using Xamarin.Forms;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage
    {
        /// <summary>
        /// Each call returns a new cell. The bindings name no source, so they resolve against
        /// whatever BindingContext the list gives each row.
        /// </summary>
        private ViewCell LoadPartNumberCell()
        {
            var rowGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10d, 0d, 10d, 0d),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40d
            };
            Grid.SetRow(rowGrid, 0);
            // Two default columns are both star-sized, so the central and vehicle halves split the
            // row width equally.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition());
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var centralGrid = new Grid
            {
                ColumnSpacing = 5d,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(centralGrid, 0);
            // The fixed 48-unit column holds the name and the star column takes the part number.
            // The vehicle grid reverses this order, so the names sit at the outer edges of the
            // row.
            centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48d) });
            centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var centralNameLabel = new Label();
            Grid.SetColumn(centralNameLabel, 0);
            centralNameLabel.SetBinding(Label.TextProperty, new Binding("RepresentName"));
            centralNameLabel.Style = GetStyle("labelStyleHS");
            // Each half binds its own colour property, so the two halves can be coloured
            // independently.
            centralNameLabel.SetBinding(Label.TextColorProperty, new Binding("CentralTextColor"));
            centralGrid.Children.Add(centralNameLabel);

            var centralPartNumberLabel = new Label();
            Grid.SetColumn(centralPartNumberLabel, 1);
            centralPartNumberLabel.SetBinding(Label.TextProperty, new Binding("CentralPartNumber"));
            centralPartNumberLabel.Style = GetStyle("labelStyleHC");
            centralPartNumberLabel.SetBinding(Label.TextColorProperty, new Binding("CentralTextColor"));
            centralGrid.Children.Add(centralPartNumberLabel);

            rowGrid.Children.Add(centralGrid);

            var vehicleGrid = new Grid
            {
                ColumnSpacing = 5d,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(vehicleGrid, 1);
            vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The vehicle side mirrors the central one: part number first, then the fixed-width
            // name column.
            vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48d) });

            var vehiclePartNumberLabel = new Label();
            Grid.SetColumn(vehiclePartNumberLabel, 0);
            vehiclePartNumberLabel.SetBinding(Label.TextProperty, new Binding("VehiclePartNumber"));
            vehiclePartNumberLabel.Style = GetStyle("labelStyleHE");
            vehiclePartNumberLabel.SetBinding(Label.TextColorProperty, new Binding("VehicleTextColor"));
            vehicleGrid.Children.Add(vehiclePartNumberLabel);

            var vehicleNameLabel = new Label();
            Grid.SetColumn(vehicleNameLabel, 1);
            vehicleNameLabel.SetBinding(Label.TextProperty, new Binding("RepresentName"));
            vehicleNameLabel.Style = GetStyle("labelStyleHE");
            vehicleNameLabel.SetBinding(Label.TextColorProperty, new Binding("VehicleTextColor"));
            vehicleGrid.Children.Add(vehicleNameLabel);

            rowGrid.Children.Add(vehicleGrid);

            return new ViewCell { View = rowGrid };
        }

        private Style GetStyle(string key)
        {
            // The page's own resources win over application-wide ones. If the key is in neither,
            // the application indexer throws, and a non-Style value fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }
            return (Style)Application.Current.Resources[key];
        }
    }
}
