using BeldaRen.Controller;
using BeldaRen.Model.BS6.LiveParameter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Languages;
using BeldaRen.View.BS4;
using BeldaRen.View.BS6;
using BeldaRen.View.BS6.DPD8A;

namespace BeldaRen.View.BS6.LiveParameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterListPage : BeldaRen.Views.BasePage
    {
        /// <summary>
        /// Builds the row template for the parameter list. Each row is a three-column grid: code,
        /// short name and selection checkbox. Bindings go to "code", "short_name" and "IsSelected"
        /// on the item.
        /// </summary>
        private DataTemplate CreateParameterItemTemplate()
        {
            // The factory runs once per realised cell, so every row gets its own controls and
            // bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 2,
                    Margin = new Thickness(0, 8, 0, 8)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = IdiomWidth(70, 65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = IdiomWidth(35, 30) });

                // The code label sits in its own nested grid in column 0.
                var codeGrid = new Grid();
                Grid.SetColumn(codeGrid, 0);
                var codeLabel = new Label();
                codeLabel.SetBinding(Label.TextProperty, "code");
                codeLabel.Style = FindStyle("labelStyleHS");
                codeGrid.Children.Add(codeLabel);
                grid.Children.Add(codeGrid);

                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "short_name");
                nameLabel.Style = FindStyle("labelStyleHS");
                grid.Children.Add(nameLabel);

                var selectBox = new CheckBox();
                Grid.SetColumn(selectBox, 2);
                selectBox.Style = FindStyle("CheckBoxStyle");
                selectBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                grid.Children.Add(selectBox);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Gives a fixed width per idiom; any other idiom, such as desktop or TV, falls back to a
        /// star width.
        /// </summary>
        private static GridLength IdiomWidth(double tablet, double phone)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    return new GridLength(tablet);
                case TargetIdiom.Phone:
                    return new GridLength(phone);
                default:
                    return GridLength.Star;
            }
        }

        /// <summary>
        /// A key in the page's own resources shadows the application-level one. The cast throws if
        /// the value under the key is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Style)value;
            // The indexer throws when the key is absent from application resources too.
            return (Style)Application.Current.Resources[key];
        }
    }
}
