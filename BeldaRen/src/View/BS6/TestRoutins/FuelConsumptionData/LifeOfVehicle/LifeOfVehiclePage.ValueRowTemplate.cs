/*
 * Builds the data template for the value rows of LifeOfVehiclePage, where each cell is a
 * three-column grid of labels bound to Description, Values and Unit. Each label's style comes from
 * GetStyle, which checks the page's resources before the application's.
 */
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle
{
    public partial class LifeOfVehiclePage : BasePage
    {

        private DataTemplate CreateValueRowTemplate()
        {
            // The lambda runs for every cell the list creates, so each row gets its own labels,
            // and style lookups happen then rather than when the template is built.
            return new DataTemplate(() =>
            {
                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = GetStyle("labelStyleHS");

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = GetStyle("labelStyleHC");

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = GetStyle("labelStyleHE");

                // The star column takes whatever width the fixed 100 and 55 columns leave, so a
                // 320-wide row gives the description 165.
                var valuesGrid = new Grid
                {
                    RowSpacing = 2,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(55) }
                    }
                };
                Grid.SetRow(valuesGrid, 0);
                valuesGrid.Children.Add(descriptionLabel);
                valuesGrid.Children.Add(valueLabel);
                valuesGrid.Children.Add(unitLabel);

                var rowGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                rowGrid.Children.Add(valuesGrid);

                return new ViewCell
                {
                    Height = 55,
                    View = rowGrid
                };
            });
        }

        private Style GetStyle(string key)
        {
            object value;
            // A key found on the page is final: if that entry is not a Style the result is null,
            // and application resources are never checked.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            // Null leaves the label with its default look rather than throwing.
            return null;
        }
    }
}
