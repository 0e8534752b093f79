using BeldaRen.Controls;
using BeldaRen.Helper;
using BeldaRen.Models;
using BeldaRen.Utils;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTrip_OBDII_Page : BeldaRen.Views.BasePage
    {
        public ServiceTrip_OBDII_Page() : base()
        {
            InitializeComponent();
        }

        private DataTemplate CreateParameterItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // labels and grids.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell { Height = 55d };

                var outerGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var innerGrid = new Grid { RowSpacing = 2d };
                Grid.SetRow(innerGrid, 0);
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Fixed widths of 100 for the value and 55 for the unit keep those columns aligned
                // from row to row, and the description takes whatever width is left.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                innerGrid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                // The bound property name is "Values", plural, so each row item must expose a
                // property with exactly that name.
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindStyle("labelStyleHC");
                innerGrid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindStyle("labelStyleHE");
                innerGrid.Children.Add(unitLabel);

                outerGrid.Children.Add(innerGrid);
                cell.View = outerGrid;
                return cell;
            });
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's, so a
        /// page-level style overrides an app-wide one with the same key. Returns null when neither
        /// has it, which leaves the label with its default style. A resource under the key that is
        /// not a Style throws an InvalidCastException.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            return null;
        }
	}
}
