/*
 * Builds, in code, one list row that sets a serial number expected centrally beside the one read
 * from the vehicle. LoadDataTemplate creates a two-column grid: the left half shows the name and
 * the central serial, and the right half mirrors it with the vehicle serial and then the name. All
 * labels are bound to properties of the cell's binding context. Each label's style is found by key
 * through FindStyle, which searches the given elements, then parentValues, then the application
 * resources; parentValues is read during LoadDataTemplate, so it must be set before that call.
 */
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Torronix.Apis.Security;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {
        private sealed partial class SerialNumberRowTemplate
        {
            /// <summary>
            /// Extra objects searched for styles after the row's own elements; when null, that step
            /// is skipped.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds a new cell and element tree on every call, so rows share no views; bindings
            /// resolve against the BindingContext each cell receives.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var rootGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 0, 10, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 40
                };
                Grid.SetRow(rootGrid, 0);
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition());

                // Expected (central) values
                var centralGrid = new Grid
                {
                    ColumnSpacing = 5,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(centralGrid, 0);
                // A fixed 48-unit name column with a star column taking the remaining width; the
                // vehicle side reverses this order so both names sit at the outer edges.
                centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                centralGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var centralNameLabel = new Label();
                Grid.SetColumn(centralNameLabel, 0);
                centralNameLabel.SetBinding(Label.TextProperty, "RepresentName");
                // Style candidates are passed nearest-first (label, its grid, the root, the cell),
                // so a style defined closer to the label wins.
                centralNameLabel.Style = FindStyle("labelStyleHS", centralNameLabel, centralGrid, rootGrid, cell);
                centralNameLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
                centralGrid.Children.Add(centralNameLabel);

                var centralSerialLabel = new Label();
                Grid.SetColumn(centralSerialLabel, 1);
                centralSerialLabel.SetBinding(Label.TextProperty, "CentralSerialNumber");
                centralSerialLabel.Style = FindStyle("labelStyleHC", centralSerialLabel, centralGrid, rootGrid, cell);
                centralSerialLabel.SetBinding(Label.TextColorProperty, "CentralTextColor");
                centralGrid.Children.Add(centralSerialLabel);

                rootGrid.Children.Add(centralGrid);

                // Values read from the vehicle
                var vehicleGrid = new Grid
                {
                    ColumnSpacing = 5,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(vehicleGrid, 1);
                vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                vehicleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

                var vehicleSerialLabel = new Label();
                Grid.SetColumn(vehicleSerialLabel, 0);
                vehicleSerialLabel.SetBinding(Label.TextProperty, "VehicleSerialNumber");
                // Both vehicle-side labels share one style key, while the central side uses two
                // different keys.
                vehicleSerialLabel.Style = FindStyle("labelStyleHE", vehicleSerialLabel, vehicleGrid, rootGrid, cell);
                vehicleSerialLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
                vehicleGrid.Children.Add(vehicleSerialLabel);

                var vehicleNameLabel = new Label();
                Grid.SetColumn(vehicleNameLabel, 1);
                vehicleNameLabel.SetBinding(Label.TextProperty, "RepresentName");
                vehicleNameLabel.Style = FindStyle("labelStyleHE", vehicleNameLabel, vehicleGrid, rootGrid, cell);
                vehicleNameLabel.SetBinding(Label.TextColorProperty, "VehicleTextColor");
                vehicleGrid.Children.Add(vehicleNameLabel);

                rootGrid.Children.Add(vehicleGrid);

                cell.View = rootGrid;
                return cell;
            }

            /// <summary>
            /// The first match wins, with the order of parents, then parentValues, then
            /// Application.Current.Resources.
            /// </summary>
            private Style FindStyle(string key, params object[] parents)
            {
                foreach (var parent in parents)
                {
                    if (TryGetStyle(parent, key, out var style))
                        return style;
                }
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (TryGetStyle(parent, key, out var style))
                            return style;
                    }
                }
                // Last resort; the cast fails if the application resource under this key is not a
                // Style.
                return (Style)Application.Current.Resources[key];
            }

            private static bool TryGetStyle(object parent, string key, out Style style)
            {
                style = null;
                // Objects that are not VisualElements, or have no Resources, are skipped rather
                // than failing.
                if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                {
                    // A hard cast, so a non-Style value stored under the key throws instead of
                    // being skipped.
                    style = (Style)value;
                    return true;
                }
                return false;
            }
        }
    }
}
