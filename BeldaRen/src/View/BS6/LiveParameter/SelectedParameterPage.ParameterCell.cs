/*
 * Builds the row view for one selected parameter as a three-row grid: a title row bound to the
 * item's code and short name, a fixed caption row for Array, DTC + FTB, Numerator and Denominator,
 * and a stack that renders the item's Sublist entries. Each label's style comes from
 * GetResourceStyle, which looks in the page's resources before the application's. All bindings
 * resolve against whatever BindingContext the cell is given.
 */
using System;
using BeldaRen.Model;
using BeldaRen.Views;
using Microcharts;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : BasePage
    {
        /// <summary>
        /// Each call builds a new cell with its own view tree. All three rows are Auto, so the
        /// row's height follows its content.
        /// </summary>
        private ViewCell CreateParameterCell()
        {
            var cell = new ViewCell();

            var rootGrid = new Grid
            {
                RowSpacing = 6,
                Margin = new Thickness(0, 8, 0, 8)
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleGrid = new Grid { RowSpacing = 2 };
            Grid.SetRow(titleGrid, 0);
            // The fixed 68-unit column keeps codes aligned from row to row, and the short name
            // takes the remaining width.
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(68) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var codeLabel = new Label();
            // Binding paths are plain property names on the bound item. If a name doesn't match,
            // the label stays empty instead of raising an error.
            codeLabel.SetBinding(Label.TextProperty, "code");
            codeLabel.Style = GetResourceStyle("labelStyleHS");
            Grid.SetColumn(codeLabel, 0);
            titleGrid.Children.Add(codeLabel);

            var shortNameLabel = new Label();
            Grid.SetColumn(shortNameLabel, 1);
            shortNameLabel.SetBinding(Label.TextProperty, "short_name");
            shortNameLabel.Style = GetResourceStyle("labelStyleHS");
            titleGrid.Children.Add(shortNameLabel);

            rootGrid.Children.Add(titleGrid);

            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 1);
            // The header uses a fixed 60-unit Array column, and the other three captions share the
            // remaining width equally.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var arrayLabel = new Label { Text = "Array", Style = GetResourceStyle("labelStyleHS") };
            Grid.SetColumn(arrayLabel, 0);
            headerGrid.Children.Add(arrayLabel);

            var dtcLabel = new Label { Text = "DTC + FTB", Style = GetResourceStyle("labelStyleHS") };
            Grid.SetColumn(dtcLabel, 1);
            headerGrid.Children.Add(dtcLabel);

            var numeratorLabel = new Label { Text = "Numerator", Style = GetResourceStyle("labelStyleHS") };
            Grid.SetColumn(numeratorLabel, 2);
            headerGrid.Children.Add(numeratorLabel);

            var denominatorLabel = new Label { Text = "Denominator", Style = GetResourceStyle("labelStyleHS") };
            Grid.SetColumn(denominatorLabel, 3);
            headerGrid.Children.Add(denominatorLabel);

            rootGrid.Children.Add(headerGrid);

            var sublistLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetRow(sublistLayout, 2);
            // Each sub-entry is rendered by LoadSubListItemTemplate through BindableLayout, so the
            // whole sublist is laid out inside the cell rather than in a nested list. Long
            // sublists make the row tall.
            sublistLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Sublist", BindingMode.TwoWay));
            BindableLayout.SetItemTemplate(sublistLayout, new DataTemplate(LoadSubListItemTemplate));
            rootGrid.Children.Add(sublistLayout);

            cell.View = rootGrid;
            return cell;
        }

        /// <summary>
        /// The page's resources are checked first, so a page-level style overrides an
        /// application-wide one with the same key. The method returns null when neither dictionary
        /// has the key or the value found is not a Style, and callers assign that null as it is.
        /// </summary>
        private Style GetResourceStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
