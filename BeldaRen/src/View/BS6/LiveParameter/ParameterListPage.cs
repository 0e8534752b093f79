/*
 * Loads the page's XAML and binds it to a new ParameterListViewModel. It can also build a list row
 * template: each row is a three-column grid with the item's code, its short name and a selection
 * checkbox. Column widths depend on the device idiom, and styles are looked up by key in the
 * page's resources, then in the application's.
 */
using Acr.UserDialogs;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class ParameterListPage : BasePage
    {
        #region Constructors

        public ParameterListPage()
        {
            this.InitializeComponent();
            // Assigned after InitializeComponent, so it replaces any binding context the XAML may
            // have set.
            this.BindingContext=new ParameterListViewModel(this.ServiceFactory);
        }
        #endregion

        #region Item Template

        private DataTemplate CreateParameterItemTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own controls
            // and repeats the style lookups.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    RowSpacing = 2,
                    Margin = new Thickness(0, 8, 0, 8)
                };
                // Code and checkbox columns are fixed and the star column takes the rest; on a
                // phone the widths are 65 and 30.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetIdiomWidth(70, 65) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetIdiomWidth(35, 30) });

                var codeGrid = new Grid();
                Grid.SetColumn(codeGrid, 0);
                var codeLabel = new Label();
                // Binding paths name item properties; a path that doesn't match leaves the label
                // empty and doesn't throw.
                codeLabel.SetBinding(Label.TextProperty, "code");
                // If FindStyle returns null, the label keeps its default look.
                codeLabel.Style = this.FindStyle("labelStyleHS");
                codeGrid.Children.Add(codeLabel);
                itemGrid.Children.Add(codeGrid);

                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "short_name");
                nameLabel.Style = this.FindStyle("labelStyleHS");
                itemGrid.Children.Add(nameLabel);

                var selectionCheckBox = new CheckBox();
                Grid.SetColumn(selectionCheckBox, 2);
                selectionCheckBox.Style = this.FindStyle("CheckBoxStyle");
                // IsChecked binds two-way by default, so ticking the box writes back to the item's
                // IsSelected.
                selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                itemGrid.Children.Add(selectionCheckBox);

                return new ViewCell { View = itemGrid };
            });
        }

        /// <summary>
        /// Idioms other than tablet and phone get Star, so on a desktop all three columns share the
        /// width equally.
        /// </summary>
        private static GridLength GetIdiomWidth(double tabletWidth, double phoneWidth)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    return new GridLength(tabletWidth);
                case TargetIdiom.Phone:
                    return new GridLength(phoneWidth);
                default:
                    return GridLength.Star;
            }
        }

        private Style FindStyle(string key)
        {
            object value;
            // Page resources win over application ones. A value under the key that isn't a Style
            // gives null here and doesn't fall through to the application dictionary.
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            return null;
        }
        #endregion
    }
}
