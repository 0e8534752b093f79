/*
 * Builds the row template for the list of readings on the engine protection data test page. Each
 * row is a cell holding a three-column grid that shows an item's Description, Values and Unit
 * bindings. Label styles are looked up by key through GetStyle, which searches the page's
 * resources before the application's.
 */
using BeldaRen.Views;
using Xamarin.Forms;


namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    /// <summary>
    /// This ecu test page is to demonstrate the engine protection data test,
    /// where the test engineer checks the Coolant temperature, Oil pressure and Oil Temperature data.
    /// </summary>
    public partial class EngineProtectionDataTestPage : BasePage
    {
        private DataTemplate CreateReadingItemTemplate()
        {
            // The factory runs for every cell the list creates, so each row gets its own grid and
            // labels rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var rowGrid = new Grid
                {
                    RowSpacing = 2
                };
                // Places the row grid in row 0 of the outer grid, whose only row is auto-sized.
                Grid.SetRow(rowGrid, 0);
                // The description column takes the width left after the fixed 100 and 55 columns
                // for value and unit; for example, a 400-wide row leaves 245 for the description.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label
                {
                    Style = GetStyle("labelStyleHS")
                };
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                rowGrid.Children.Add(descriptionLabel);

                var valuesLabel = new Label
                {
                    Style = GetStyle("labelStyleHC")
                };
                Grid.SetColumn(valuesLabel, 1);
                valuesLabel.SetBinding(Label.TextProperty, "Values");
                rowGrid.Children.Add(valuesLabel);

                var unitLabel = new Label
                {
                    Style = GetStyle("labelStyleHE")
                };
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                rowGrid.Children.Add(unitLabel);

                var outerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                outerGrid.Children.Add(rowGrid);

                var cell = new ViewCell
                {
                    Height = 55d
                };
                cell.View = outerGrid;
                return cell;
            });
        }

        private Style GetStyle(string key)
        {
            // Page resources win over application resources with the same key; a key mapped to
            // something other than a Style yields null through the as cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            // Reached when neither dictionary holds the key, so the label is given a null Style.
            return null;
        }
    }
}
