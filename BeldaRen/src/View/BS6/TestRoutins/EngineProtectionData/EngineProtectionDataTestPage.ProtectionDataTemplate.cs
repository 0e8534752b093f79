/*
 * Builds the row template for the engine protection data list. Each row is a ViewCell holding a
 * three-column grid whose labels bind the item's Description, Values and Unit. Each label's style
 * is looked up by key, first in the page's resources and then in the application's.
 */
namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    using BeldaRen.Model;
    using BeldaRen.Views;
    using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
    using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
    using Torronix.Apis.ProductHistory;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class EngineProtectionDataTestPage : BasePage
    {
        private DataTemplate CreateEngineProtectionDataTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own labels
            // and grids. The labels pick up the row item through the inherited binding context.
            return new DataTemplate(() =>
            {
                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // If no style has this key, FindResourceStyle returns null and the label keeps its
                // default look.
                descriptionLabel.Style = FindResourceStyle("labelStyleHS");

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindResourceStyle("labelStyleHC");

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindResourceStyle("labelStyleHE");

                // The description column gets whatever width is left after the fixed 100 and 55
                // unit columns and the grid's column spacing.
                var rowGrid = new Grid
                {
                    RowSpacing = 2d,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(55) }
                    }
                };
                Grid.SetRow(rowGrid, 0);
                rowGrid.Children.Add(descriptionLabel);
                rowGrid.Children.Add(valueLabel);
                rowGrid.Children.Add(unitLabel);

                var outerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                outerGrid.Children.Add(rowGrid);

                // Every row is given the same height of 55.
                return new ViewCell
                {
                    Height = 55d,
                    View = outerGrid
                };
            });
        }

        private Style FindResourceStyle(string key)
        {
            object value;
            // Page resources are checked first, so a page style overrides an application style
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                // If the entry exists but is not a Style, the result is null and the application
                // resources are not searched.
                return value as Style;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            // Neither dictionary holds the key.
            return null;
        }
    }
}
