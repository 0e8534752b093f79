using BeldaRen.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineProtectionDataTestPage : Views.BasePage
    {
        private DataTemplate CreateEngineProtectionDataTemplate()
        {
            // The factory runs once per cell the list creates, so each row gets its own grid and
            // labels; sharing views across rows would move one view between cells.
            return new DataTemplate(() =>
            {
                var valuesGrid = new Grid { RowSpacing = 2 };
                Grid.SetRow(valuesGrid, 0);
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Fixed widths of 100 and 55 keep the value and unit columns aligned across rows,
                // while the description takes the remaining width.
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                valuesGrid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.Style = FindStyle("labelStyleHC");
                valuesGrid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.Style = FindStyle("labelStyleHE");
                valuesGrid.Children.Add(unitLabel);

                var outerGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                outerGrid.Children.Add(valuesGrid);

                // Height is set on the cell because list rows do not size to their content unless
                // uneven row heights are enabled.
                return new ViewCell { Height = 55, View = outerGrid };
            });
        }

        /// <summary>
        /// Page resources are searched before application resources, so a page-level style
        /// overrides an app-wide one of the same key. Returns null when the key is missing or the
        /// entry is not a Style, leaving the label unstyled.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
