/*
 * Builds, entirely in code, the list cell for one parameter: a shadowed frame around a two-row
 * grid. The top row shows the item's code, description and a value-changed check box, and the
 * bottom row shows the minimum value, an editable current value, the maximum value and the data
 * type. Each control binds by property path to the cell's binding context, so any item exposing
 * Code, NodeId, Description, ValueChanged, CurrentValue and the MetaData members fills the row.
 * Check box changes go to the page's EMS_CheckBox_CheckedChanged handler, and styles are looked up
 * by key in the application resources.
 */
namespace BeldaRen.View.Parameter
{
    using System.Runtime.CompilerServices;
    using BeldaRen.Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// ParameterListPage to show all group list
    /// </summary>
    public partial class ParameterListPage : BasePage
    {
        /// <summary>
        /// Load data template
        /// </summary>
        /// <returns>Returns data template</returns>
        object LoadDataTemplate() {
            // The resource indexer throws if the "labelStyleHS" key is missing, so the application
            // resources must be loaded before this method runs; the same holds for "CheckBoxStyle"
            // below.
            var codeLabel = new Label
            {
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold,
            };
            codeLabel.SetBinding(Label.TextProperty, "Code");
            // ClassId is bound to NodeId, so the item's id is attached to the label itself rather
            // than shown as text.
            codeLabel.SetBinding(Element.ClassIdProperty, "NodeId");

            var descriptionLabel = new Label
            {
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold,
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var valueChangedCheckBox = new CheckBox
            {
                Style = (Style)Application.Current.Resources["CheckBoxStyle"],
            };
            // IsChecked binds two-way by default, so a tap writes the new state back to the item's
            // ValueChanged property.
            valueChangedCheckBox.SetBinding(CheckBox.IsCheckedProperty, "ValueChanged");
            // CheckedChanged fires on any change of IsChecked, including one made by the binding
            // when a cell gets its item, so the handler also runs for changes that no user made.
            valueChangedCheckBox.CheckedChanged += new System.EventHandler<CheckedChangedEventArgs>(this.EMS_CheckBox_CheckedChanged);

            var minValueLabel = new Label
            {
                Style = (Style)Application.Current.Resources["labelStyleHS"],
            };
            // A nested path: the label reads MinValue from the item's MetaData object, and it
            // stays blank while MetaData is null.
            minValueLabel.SetBinding(Label.TextProperty, "MetaData.MinValue");

            // The entry uses no resource style, and its fixed 60-unit width keeps the value field
            // the same size in every row.
            var currentValueEntry = new Entry()
            {
                FontSize = 14
                        ,HorizontalOptions= LayoutOptions.CenterAndExpand
                        ,WidthRequest=60
            };
            // Entry text also binds two-way by default, so typed text is pushed back to
            // CurrentValue and converted if that property is not a string.
            currentValueEntry.SetBinding(Entry.TextProperty, "CurrentValue");

            var maxValueLabel = new Label
            {
                Style = (Style)Application.Current.Resources["labelStyleHS"],
            };
            maxValueLabel.SetBinding(Label.TextProperty, "MetaData.MaxValue");

            var dataTypeLabel = new Label
            {
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold
            };
            dataTypeLabel.SetBinding(Label.TextProperty, "MetaData.DataType");

            // The outer grid has an auto-height first row sized to the code and description, and a
            // fixed 40-unit second row for the value controls.
            var grp = new Frame
            {
                HasShadow = true,
                CornerRadius = 3,
                Padding = 5,
                Margin = new Thickness(1, 5, 1, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new Grid
                {
                    RowSpacing = 5,
                    RowDefinitions =
                   {
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition() { Height = new GridLength(40) }
                   },
                    Children =
                    {
                        //ContentsCheckboxDesign
                        {
                            new Grid()
                            {
                                // Code and check box get fixed widths of 60 and 35, and the
                                // description takes all the width left over.
                                ColumnSpacing = 3,
                                ColumnDefinitions = {
                                    new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute)},
                                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition() { Width = new GridLength(35, GridUnitType.Absolute)},
                                },
                                Children = {
                                    { codeLabel, 0, 0 },
                                    { descriptionLabel, 1, 0 },
                                    { valueChangedCheckBox, 2, 0 },
                                },
                            },
                            0, 0
                        },
                        {
                            new Grid
                            {
                                // Star weights 30, 25, 30 and 15 add up to 100, so they act as
                                // percentages of the width left after spacing. For example, 300
                                // units minus 3 gaps of 3 leaves 291, split as about 87.3, 72.75,
                                // 87.3 and 43.65.
                                ColumnSpacing = 3,
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star) },
                                    new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star)},
                                    new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star) },
                                    new ColumnDefinition() { Width = new GridLength(15, GridUnitType.Star) },
                                },
                                Children =
                                {
                                    //Min
                                    {
                                        new StackLayout {
                                            // The fixed caption and the bound minimum are laid out
                                            // side by side, 3 units apart.
                                            Orientation = StackOrientation.Horizontal,Spacing = 3,
                                            Children =
                                            {
                                                new Label { Text = "Min. :", Style = (Style)Application.Current.Resources["labelStyleHS"], FontAttributes =FontAttributes.Bold},
                                                minValueLabel
                                            }
                                        },
                                        0, 0
                                    },
                                    //Value View
                                    { currentValueEntry, 1, 0 },
                                    //Max
                                    {
                                        new StackLayout {
                                            // This mirrors the minimum block, pairing the fixed
                                            // caption with the bound maximum.
                                            Orientation = StackOrientation.Horizontal,Spacing = 3,
                                            Children =
                                            {
                                                new Label { Text = "Max. :", Style = (Style)Application.Current.Resources["labelStyleHS"], FontAttributes =FontAttributes.Bold },
                                                maxValueLabel
                                            }
                                        },
                                        2, 0
                                    },

                                    //Data Type
                                    { dataTypeLabel, 3, 0 }
                                }
                            },
                            0, 1
                        }
                    }
                }
            };

            // The frame is wrapped in a ViewCell because list rows must be cells. Each call builds
            // new controls, so no two rows share a control or an event subscription.
            var viewCell = new ViewCell { View = grp };
            return viewCell;
        }
    }
}
