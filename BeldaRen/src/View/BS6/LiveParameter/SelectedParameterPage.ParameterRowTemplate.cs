/*
 * Builds the cell for one row of a parameter list: a ViewCell around a two-row grid, with the
 * parameter's code and short name on the first row and its bold value and unit on the second.
 * Labels bind by property name to whatever object becomes the cell's binding context. Styles are
 * looked up by key through the elements in parentValues, in array order, and then in the
 * application's resources. So parentValues must be set before LoadDataTemplate runs for its
 * resources to be used.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : Views.BasePage
    {
        private sealed partial class ParameterRowTemplate
        {
            internal object LoadDataTemplate()
            {
                var heightRowDefinition = new RowDefinition();
                // "Auto" sizes each of the two outer rows to the height of its content.
                heightRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
                var pidnumberRowDefinition = new RowDefinition();
                pidnumberRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
                var parametercolumnDefinition =new ColumnDefinition();
                // First row columns: the code gets a fixed 68 units, the short name takes the rest
                // of the width, and a 10-unit column at the right edge stays empty.
                parametercolumnDefinition.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("68");
                var parameterColumnDefinition1 = new ColumnDefinition();
                parameterColumnDefinition1.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                var parameterColumnDefinition2 = new ColumnDefinition();
                parameterColumnDefinition2.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10");
                var unitColumnDefinition = new ColumnDefinition();
                // The second row swaps the first two widths. The value takes the star column and
                // the unit gets 68 units, so the two rows do not line up column for column.
                unitColumnDefinition.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                var unitColumnDefinition1 = new ColumnDefinition();
                unitColumnDefinition1.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("68");
                var unitColumnDefinition2 = new ColumnDefinition();
                unitColumnDefinition2.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10");
                var codelabel = new Label();
                // Binding paths are case-sensitive property names on the row's data object.
                // "code", "short_name", "Values" and "unit" must match it exactly, or the label
                // shows nothing.
                codelabel.SetBinding(Label.TextProperty, new Binding("code"));
                codelabel.Style = FindStyle("labelStyleHS");
                codelabel.SetValue(Grid.ColumnProperty, 0);
                var lablecenter = new Label();
                lablecenter.SetBinding(Label.TextProperty, new Binding("short_name"));
                lablecenter.Style = FindStyle("labelStyleHS");
                lablecenter.SetValue(Grid.ColumnProperty, 1);
                var parameterlabel = new Label();
                parameterlabel.SetBinding(Label.TextProperty, new Binding("Values"));
                parameterlabel.Style = FindStyle("labelStyleHS");
                parameterlabel.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                // Column indices count within the inner grid a label is added to, so 0 here is the
                // value column of the second row, not the code column.
                parameterlabel.SetValue(Grid.ColumnProperty, 0);
                var lables = new Label();
                lables.SetBinding(Label.TextProperty, new Binding("unit"));
                lables.Style = FindStyle("labelStyleHS");
                lables.SetValue(Grid.ColumnProperty, 1);

                var paramterGrid = new Grid();
                paramterGrid.ColumnDefinitions.Add(parametercolumnDefinition);
                paramterGrid.ColumnDefinitions.Add(parameterColumnDefinition1);
                paramterGrid.ColumnDefinitions.Add(parameterColumnDefinition2);
                paramterGrid.RowSpacing = 2;
                // Row 0 refers to the outer item grid, since this grid is added to it as a child.
                paramterGrid.SetValue(Grid.RowProperty, 0);
                paramterGrid.Children.Add(codelabel);
                paramterGrid.Children.Add(lablecenter);
                
                var parameterunitgrid = new Grid();
                parameterunitgrid.ColumnDefinitions.Add(unitColumnDefinition);
                parameterunitgrid.ColumnDefinitions.Add(unitColumnDefinition1);
                parameterunitgrid.ColumnDefinitions.Add(unitColumnDefinition2);
                parameterunitgrid.RowSpacing = 2;
                parameterunitgrid.SetValue(Grid.RowProperty, 1);
                parameterunitgrid.Children.Add(parameterlabel);
                parameterunitgrid.Children.Add(lables);

                var itemgrid = new Grid();
                itemgrid.RowDefinitions.Add(heightRowDefinition);
                itemgrid.RowDefinitions.Add(pidnumberRowDefinition);
                itemgrid.RowSpacing = 6;
                itemgrid.Margin = new Thickness(0, 8, 0, 8);
                itemgrid.Children.Add(paramterGrid);
                itemgrid.Children.Add(parameterunitgrid);
       
                var viewitem = new ViewCell();
                // Each cell gets its own name scope, so cells created from this template do not
                // share one.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewitem, nameScope);
                viewitem.View = itemgrid;
                return viewitem;
            }

            /// <summary>
            /// The first matching key in a VisualElement's resources wins, and entries that are not
            /// VisualElements are skipped. A key missing everywhere ends in an exception from the
            /// application dictionary lookup, and a non-Style value fails the cast.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return (Style)value;
                        }
                    }
                }
                return (Style)Application.Current.Resources[key];
            }
        }

        private sealed partial class ParameterRowTemplate
        {
            /// <summary>
            /// Elements whose resources FindStyle searches before the application's, with earlier
            /// entries taking precedence. When null, only application resources are used.
            /// </summary>
            internal object[] parentValues;

            internal SelectedParameterPage root;
        }
    }
}
