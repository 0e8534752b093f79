/*
 * Builds the list cell for one bound item, showing it as three labels in a row: a description in a
 * column that takes the remaining width, then a value column 100 units wide and a unit column 55
 * units wide. Each label binds to a property of the cell's binding context and gets its style from
 * FindStyle. FindStyle searches the resources of the parentValues elements first, then the
 * application's resources, and throws if no style is found under the key.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    public partial class ServiceTripPage : BeldaRen.Views.BasePage
    {
        private sealed partial class ValueRowTemplate
        {
            /// <summary>
            /// Searched in array order for style resources, and the first element holding the key
            /// wins. Entries that are not a VisualElement are skipped, and if the array is null
            /// only application resources are used.
            /// </summary>
            internal object[] parentValues;
            internal ServiceTripPage root;

            // Row template: description, value and unit of one fuel consumption parameter.
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                cell.Height = 55d;

                var rootgrid = new Grid();
                rootgrid.VerticalOptions = LayoutOptions.CenterAndExpand;
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var grid = new Grid();
                grid.RowSpacing = 2d;
                Grid.SetRow(grid, 0);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Fixed widths keep the value and unit columns aligned from row to row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                grid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindStyle("labelStyleHC");
                grid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindStyle("labelStyleHE");
                grid.Children.Add(unitLabel);

                rootgrid.Children.Add(grid);
                cell.View = rootgrid;
                return cell;
            }

            private Style FindStyle(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The cast throws InvalidCastException if the resource under this key is
                        // not a Style.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return (Style)value;
                    }
                }

                // Fallback used when no parent element holds the key.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return (Style)appValue;

                // A missing key stops the whole cell from being built rather than leaving a label
                // unstyled.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
