/*
 * Builds the row template for the parameter list: each cell is a framed two-row grid with a header
 * of code, description and a "changed" check box, above an entry for the current value. All
 * controls are bound by property name to the item in the cell's binding context. Styles are looked
 * up by key at template time, first in the page's resources and then in the application's.
 */
using System.ComponentModel;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BeldaRen.View.Parameter
{
    public partial class ParameterListPage : Views.BasePage
    {
        private DataTemplate CreateParameterItemTemplate()
        {
            // The factory runs once per created cell, so each cell gets its own controls and its
            // own CheckedChanged subscription.
            return new DataTemplate(() =>
            {
                var headerGrid = new Grid { ColumnSpacing = 3 };
                Grid.SetRow(headerGrid, 0);
                // Code is fixed at 60 units, the check box at 35, and the description takes the
                // remaining width.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 35 });

                var codeLabel = new Label();
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "Code");
                codeLabel.Style = FindStyle("labelStyleHS");
                codeLabel.FontAttributes = FontAttributes.Bold;
                // The item's NodeId is stored in the label's ClassId, so the parameter can be
                // identified from the element tree.
                codeLabel.SetBinding(Element.ClassIdProperty, "NodeId");
                headerGrid.Children.Add(codeLabel);

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.Style = FindStyle("labelStyleHS");
                descriptionLabel.FontAttributes = FontAttributes.Bold;
                headerGrid.Children.Add(descriptionLabel);

                var changedCheckBox = new CheckBox();
                Grid.SetColumn(changedCheckBox, 2);
                changedCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ValueChanged");
                // CheckedChanged can also fire when a binding context sets IsChecked, for example
                // on bind or recycle, not only on user taps.
                changedCheckBox.CheckedChanged += EMS_CheckBox_CheckedChanged;
                changedCheckBox.Style = FindStyle("CheckBoxStyle");
                headerGrid.Children.Add(changedCheckBox);

                var valueGrid = new Grid();
                Grid.SetRow(valueGrid, 1);

                var valueEntry = new Entry
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // Entry.Text binds two-way by default, so edits write back to CurrentValue.
                valueEntry.SetBinding(Entry.TextProperty, "CurrentValue");
                valueGrid.Children.Add(valueEntry);

                var contentGrid = new Grid { RowSpacing = 5 };
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The value row is fixed at 40 units high, while the header row sizes to its
                // content.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                contentGrid.Children.Add(headerGrid);
                contentGrid.Children.Add(valueGrid);

                var frame = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 3f,
                    Padding = new Thickness(5),
                    Margin = new Thickness(1, 5, 1, 5),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = contentGrid
                };

                return new ViewCell { View = frame };
            });
        }

        /// <summary>
        /// Page resources win over application resources with the same key. The result is null when
        /// the key is absent or its value is not a Style, which leaves the control's default style.
        /// </summary>
        private Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
