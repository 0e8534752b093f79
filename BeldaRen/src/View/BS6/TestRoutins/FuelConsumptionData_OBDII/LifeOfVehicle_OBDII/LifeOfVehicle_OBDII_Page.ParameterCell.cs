/*
 * Builds the row template for this page's parameter lists: CreateParameterCell lays out three
 * labels from CreateBoundLabel, each bound to a row-item property and styled via FindStyle, which
 * searches page resources before application resources.
 */
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
    public partial class LifeOfVehicle_OBDII_Page : Views.BasePage
    {
        // Row template for the parameter lists: description, value and unit side by side.
        private ViewCell CreateParameterCell()
        {
            var rowGrid = new Grid
            {
                RowSpacing = 2
            };
            Grid.SetRow(rowGrid, 0);
            // The star column gives the description all the width left after the fixed 100-unit
            // value column and 55-unit unit column.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            rowGrid.Children.Add(CreateBoundLabel("Description", "labelStyleHS", 0));
            rowGrid.Children.Add(CreateBoundLabel("Values", "labelStyleHC", 1));
            rowGrid.Children.Add(CreateBoundLabel("Unit", "labelStyleHE", 2));

            var cellGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cellGrid.Children.Add(rowGrid);

            return new ViewCell
            {
                Height = 55,
                View = cellGrid
            };
        }

        private Label CreateBoundLabel(string path, string styleKey, int column)
        {
            var label = new Label();
            Grid.SetColumn(label, column);
            // The path is resolved against the cell's binding context, so each row shows the
            // matching property of its list item.
            label.SetBinding(Label.TextProperty, path);
            label.Style = FindStyle(styleKey);
            return label;
        }

        private Style FindStyle(string key)
        {
            // Page resources win over application ones for the same key; a resource that is not a
            // Style gives null rather than an exception.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            // With no match the label keeps its default appearance.
            return null;
        }
    }
}
