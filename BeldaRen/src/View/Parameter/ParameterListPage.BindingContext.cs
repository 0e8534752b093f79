/*
 * When the page's binding context changes, the handler rebuilds the list's row template, resets
 * view-model state and subscribes the page to the "HideAlert" message. Each row is a shadowed
 * frame around a two-row grid: a header with the item's code, description and a check box, and
 * below it a picker offering "True" or "False". The view model is read from BindingContext on
 * every access, so the reset and the subscription are skipped whenever the context is not a
 * ParameterListViewModel.
 */
using System;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Parameter
{
    public partial class ParameterListPage : BasePage
    {
        /// <summary>
        /// Replacing ItemTemplate makes the list build its rows from the new factory, whatever the
        /// context type.
        /// </summary>
        private void ParameterListPage_BindingContextChanged(object sender, EventArgs e)
        {
            // The factory runs for each cell the list creates, so every row gets its own controls,
            // and the bindings resolve against that row's item.
            ParameterlistView.ItemTemplate = new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 3,
                    Padding = new Thickness(5),
                    Margin = new Thickness(1, 5, 1, 5),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var grid = new Grid
                {
                    RowSpacing = 5
                };
                // Row 0 sizes to the header, and row 1 stays 40 units high for the picker.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                var headerGrid = new Grid
                {
                    ColumnSpacing = 3
                };
                headerGrid.SetValue(Grid.RowProperty, 0);
                // The code gets 60 units and the check box 35, and the star column gives the
                // description whatever width remains.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                var lblParameterCode = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHS"]
                };

                lblParameterCode.SetValue(Grid.ColumnProperty, 0);
                lblParameterCode.SetBinding(Label.TextProperty, "Code");
                // Converting the invariant string "Bold" gives FontAttributes.Bold.
                lblParameterCode.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                // NodeId goes into ClassId, which holds the value on the label without showing it.
                lblParameterCode.SetBinding(Label.ClassIdProperty, "NodeId");
                headerGrid.Children.Add(lblParameterCode);

                var lblParameterDescription = new Label
                {
                    Style = (Style)Application.Current.Resources["labelStyleHS"],
                };

                lblParameterDescription.SetValue(Grid.ColumnProperty, 1);
                lblParameterDescription.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                lblParameterDescription.SetBinding(Label.TextProperty, "Description");
                headerGrid.Children.Add(lblParameterDescription);

                var ckbParameter = new CheckBox
                {
                    Style = (Style)Application.Current.Resources["CheckBoxStyle"]
                };

                ckbParameter.SetValue(Grid.ColumnProperty, 2);
                // CheckedChanged fires on any change to IsChecked, so the handler also runs when
                // the binding sets ValueChanged, not only when the technician taps.
                ckbParameter.CheckedChanged += EMS_CheckBox_CheckedChanged;
                ckbParameter.SetBinding(CheckBox.IsCheckedProperty, "ValueChanged");
                headerGrid.Children.Add(ckbParameter);

                grid.Children.Add(headerGrid);

                //for Picker
                var badgeGrid = new Grid { };

                // The picker selects an entry only when CurrentValue equals one of these two
                // strings.
                Picker disParameter = new Picker()
                {
                    ItemsSource = new string[]
                    {
                        "True",
                        "False"
                    }
                };

                disParameter.SetBinding(Picker.SelectedItemProperty, "CurrentValue");
                badgeGrid.Children.Add(disParameter);
                // The picker's container sits in the fixed-height second row.
                badgeGrid.SetValue(Grid.RowProperty, 1);
                grid.Children.Add(badgeGrid);
                frame.Content = grid;
                return new ViewCell { View = frame };
            });

            if (parameterListViewModel != null)
            {
                // The warning popup is closed before the selections are cleared.
                parameterListViewModel.CloseWarningPopup();
                parameterListViewModel.ClearParameterSelections();
            }
            AttachPopupEvents();
        }

        /// <summary>
        /// The list whose rows the template builds: the EMS parameters.
        /// </summary>
        private ListView ParameterlistView => ems_List;

        /// <summary>
        /// The view model when the binding context is one; the page binds to itself otherwise.
        /// </summary>
        private ParameterListViewModel parameterListViewModel => BindingContext as ParameterListViewModel;

        /// <summary>
        /// Closes the view model's warning popup when the technician dismisses a popup of the page.
        /// </summary>
        private void AttachPopupEvents()
        {
            if (parameterListViewModel != null)
            {
                // Unsubscribing first keeps repeated context changes from adding a second handler
                // for this page.
                MessagingCenter.Unsubscribe<App>(this, "HideAlert");
                // The handler reads the view model again when the message arrives, so it acts on
                // the current context and does nothing if that context is no longer a
                // ParameterListViewModel.
                MessagingCenter.Subscribe<App>(this, "HideAlert", sender => parameterListViewModel?.CloseWarningPopup());
            }
        }
    }
}
