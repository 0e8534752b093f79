/*
 * Builds the service trip page's named controls from its XAML and supplies a list-row template for
 * its value lists. __InitComponentRuntime loads the XAML and then binds each named element, such
 * as the three lists, their add/minus images and the reset and continue buttons, to its field.
 * CreateValueItemTemplate returns a template whose cells show a description, a value and a unit in
 * fixed columns. Each cell label gets its style through FindLabelStyle, which checks the page's
 * own resources before the application's.
 */
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip {
    public partial class ServiceTripPage : BeldaRen.Views.BasePage {
        /// <summary>
        /// The XAML must be loaded before any FindByName call, because the lookups search the
        /// element tree and name scope that LoadFromXaml creates.
        /// </summary>
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ServiceTripPage));
            txtTitle = this.FindByName<Xamarin.Forms.Label>("txtTitle");
            btn_home = this.FindByName<Xamarin.Forms.ImageButton>("btn_home");
            btn_exit = this.FindByName<Xamarin.Forms.ImageButton>("btn_exit");
            EmsView = this.FindByName<Xamarin.Forms.Grid>("EmsView");
            G1Add = this.FindByName<Xamarin.Forms.Image>("G1Add");
            G1Minus = this.FindByName<Xamarin.Forms.Image>("G1Minus");
            G1MainGrid = this.FindByName<Xamarin.Forms.Grid>("G1MainGrid");
            Time_List = this.FindByName<Xamarin.Forms.ListView>("Time_List");
            G2Add = this.FindByName<Xamarin.Forms.Image>("G2Add");
            G2Minus = this.FindByName<Xamarin.Forms.Image>("G2Minus");
            G2MainGrid = this.FindByName<Xamarin.Forms.Grid>("G2MainGrid");
            Fuel_List = this.FindByName<Xamarin.Forms.ListView>("Fuel_List");
            G3Add = this.FindByName<Xamarin.Forms.Image>("G3Add");
            G3Minus = this.FindByName<Xamarin.Forms.Image>("G3Minus");
            G3MainGrid = this.FindByName<Xamarin.Forms.Grid>("G3MainGrid");
            Distance_List = this.FindByName<Xamarin.Forms.ListView>("Distance_List");
            btnReset = this.FindByName<BeldaRen.Controls.ButtonText>("btnReset");
            BtnContinue = this.FindByName<BeldaRen.Controls.ButtonText>("BtnContinue");
        }

        /// <summary>
        /// The lambda runs each time the list creates a cell, not when this method is called, so
        /// style lookups happen then and use whatever resources exist at that moment.
        /// </summary>
        private Xamarin.Forms.DataTemplate CreateValueItemTemplate() {
            return new Xamarin.Forms.DataTemplate(() => {
                var descriptionLabel = new Xamarin.Forms.Label { Style = FindLabelStyle("labelStyleHS") };
                Xamarin.Forms.Grid.SetColumn(descriptionLabel, 0);
                // The three bindings resolve against each item's Description, Values and Unit
                // properties.
                descriptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Description");

                var valueLabel = new Xamarin.Forms.Label { Style = FindLabelStyle("labelStyleHC") };
                Xamarin.Forms.Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Values");

                var unitLabel = new Xamarin.Forms.Label { Style = FindLabelStyle("labelStyleHE") };
                Xamarin.Forms.Grid.SetColumn(unitLabel, 2);
                unitLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Unit");

                var rowGrid = new Xamarin.Forms.Grid { RowSpacing = 2d };
                Xamarin.Forms.Grid.SetRow(rowGrid, 0);
                // The description column takes whatever width the fixed 100 and 55 columns leave;
                // for example, a 400-wide row gives it 400 - 155 = 245.
                rowGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = Xamarin.Forms.GridLength.Star });
                rowGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(100) });
                rowGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(55) });
                rowGrid.Children.Add(descriptionLabel);
                rowGrid.Children.Add(valueLabel);
                rowGrid.Children.Add(unitLabel);

                var outerGrid = new Xamarin.Forms.Grid { VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand };
                outerGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
                outerGrid.Children.Add(rowGrid);

                // A fixed cell height of 55 keeps every row the same size regardless of its label
                // text.
                return new Xamarin.Forms.ViewCell { Height = 55d, View = outerGrid };
            });
        }

        /// <summary>
        /// Returns the page-level style when the key exists there, so it overrides an
        /// application-level style of the same key.
        /// </summary>
        private Xamarin.Forms.Style FindLabelStyle(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return (Xamarin.Forms.Style)value;
            }
            // If the key is absent from the application resources as well, the indexer throws
            // rather than returning null.
            return (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
