using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle
{
    public partial class LifeOfVehiclePage : global::BeldaRen.Views.BasePage
    {
        internal object LoadDataTemplate()
        {
            var viewCell = new ViewCell();
            viewCell.Height = 55;

            var outerGrid = new Grid();
            outerGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var grid = new Grid();
            grid.RowSpacing = 2;
            Grid.SetRow(grid, 0);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });

            var descriptionLabel = new Label();
            Grid.SetColumn(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.Style = FindStyle("labelStyleHS");
            grid.Children.Add(descriptionLabel);

            var valuesLabel = new Label();
            Grid.SetColumn(valuesLabel, 1);
            valuesLabel.SetBinding(Label.TextProperty, "Values");
            valuesLabel.Style = FindStyle("labelStyleHC");
            grid.Children.Add(valuesLabel);

            var unitLabel = new Label();
            Grid.SetColumn(unitLabel, 2);
            unitLabel.SetBinding(Label.TextProperty, "Unit");
            unitLabel.Style = FindStyle("labelStyleHE");
            grid.Children.Add(unitLabel);

            outerGrid.Children.Add(grid);
            viewCell.View = outerGrid;
            return viewCell;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }
            return (Style)Application.Current.Resources[key];
        }
    }
}
