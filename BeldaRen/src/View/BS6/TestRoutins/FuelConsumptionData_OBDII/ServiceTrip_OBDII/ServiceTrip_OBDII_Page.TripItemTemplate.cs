/*
 * Builds the row template for this page's service trip list: each row is a cell holding a
 * three-column grid whose labels bind to an item's Description, Values and Unit properties. Label
 * styles are looked up by key, first in the page's resources and then in the application's, so a
 * page-level style wins over an app-wide one.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using BeldaRen.Model;
using Acr.UserDialogs;
using log4net;
using Torronix.Apis.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    public partial class ServiceTrip_OBDII_Page : BasePage
    {
        private DataTemplate CreateServiceTripItemTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // grids and labels instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid { RowSpacing = 2 };
                Grid.SetRow(itemGrid, 0);
                // Description takes whatever width remains after the fixed value and unit columns,
                // so a 400-wide row leaves 245 for it.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindItemLabelStyle("labelStyleHS");
                itemGrid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindItemLabelStyle("labelStyleHC");
                itemGrid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindItemLabelStyle("labelStyleHE");
                itemGrid.Children.Add(unitLabel);

                var rootGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.Children.Add(itemGrid);

                return new ViewCell
                {
                    Height = 55d,
                    View = rootGrid
                };
            });
        }

        private Style FindItemLabelStyle(string key)
        {
            object value;
            // When the key exists but holds something other than a Style, the cast yields null and
            // the application resources are not consulted.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            // A null style leaves the label with its default appearance.
            return null;
        }
    }
}
