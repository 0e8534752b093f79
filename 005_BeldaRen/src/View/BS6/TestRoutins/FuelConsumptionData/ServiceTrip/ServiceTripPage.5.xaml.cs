using System.ComponentModel;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTripPage : BasePage
    {
        public ServiceTripPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateValueItemTemplate()
        {
            // The factory runs once per created cell, so each row gets its own grid and labels.
            return new DataTemplate(() =>
            {
                var valueGrid = new Grid { RowSpacing = 2d };
                Grid.SetRow(valueGrid, 0);
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Fixed widths of 100 and 55 keep the value and unit columns aligned across rows,
                // and the description takes the remaining width.
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                // Binding paths are resolved against each row's item, so the row type needs
                // Description, Values and Unit properties.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                valueGrid.Children.Add(descriptionLabel);

                var valuesLabel = new Label();
                Grid.SetColumn(valuesLabel, 1);
                valuesLabel.SetBinding(Label.TextProperty, "Values");
                valuesLabel.Style = FindStyle("labelStyleHC");
                valueGrid.Children.Add(valuesLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindStyle("labelStyleHE");
                valueGrid.Children.Add(unitLabel);

                var rowGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rowGrid.Children.Add(valueGrid);

                // A fixed height of 55 only takes effect when the list does not use uneven row
                // heights.
                return new ViewCell
                {
                    Height = 55d,
                    View = rowGrid
                };
            });
        }

        /// <summary>
        /// Looks in the page's own resources first, so a page-level style with the same key takes
        /// precedence over the application-wide one.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }
            // The indexer throws KeyNotFoundException if the key is absent from the application
            // resources too, and the cast throws if the resource is not a Style.
            return (Style)Application.Current.Resources[key];
        }
    }
}
