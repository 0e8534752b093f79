/*
 * Builds the row template for a parameter list: each row is a three-column grid showing an item's
 * description, value and unit, styled through dynamic resources and wrapped in a cell of height
 * 55. The constructor only loads the XAML layout, while CreateParameterItemTemplate returns a
 * factory that builds fresh controls for every row.
 */
using BeldaRen.Views;
using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Services;
using PCLStorage;
using BeldaRen.Models;
using Newtonsoft.Json;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Pdf;
using MigraDocCore.Rendering;
using Acr.UserDialogs;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII
{
    public partial class ServiceTrip_OBDII_Page : BasePage
    {
        public ServiceTrip_OBDII_Page()
        {
            InitializeComponent();
        }

        private Xamarin.Forms.DataTemplate CreateParameterItemTemplate()
        {
            // The lambda runs once per row the list creates, so no controls are shared between
            // items, and each row's bindings resolve against that row's own BindingContext.
            return new Xamarin.Forms.DataTemplate(() =>
            {
                var rowGrid = new Grid
                {
                    RowSpacing = 2
                };
                Grid.SetRow(rowGrid, 0);
                // The description column takes all remaining width, while value and unit keep
                // fixed widths of 100 and 55.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                // Binding paths are plain strings, so if the item has no property with this name
                // the label shows empty text and no error is raised.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // A dynamic resource stays linked to the resource dictionary, so replacing
                // "labelStyleHS" later restyles rows that already exist.
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");
                rowGrid.Children.Add(descriptionLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Values");
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHC");
                rowGrid.Children.Add(valueLabel);

                var unitLabel = new Label();
                Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                unitLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHE");
                rowGrid.Children.Add(unitLabel);

                // The outer grid centers the row grid vertically inside the cell's fixed height.
                var outerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                outerGrid.Children.Add(rowGrid);

                return new ViewCell
                {
                    Height = 55,
                    View = outerGrid
                };
            });
        }
    }
}
