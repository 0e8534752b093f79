/*
 * Builds a four-tab selector at runtime under a header laid out in markup, and switches which of
 * four panels in the bottom row is shown. The constructor loads the markup first. It then creates
 * one tap handler shared by all tabs and adds the EMS, IECU, ACM and TGW2 tabs in that order, each
 * into a new equal-width column of grd_tab. A tap reads the tapped tab's ClassId, dims every tab
 * and hides every panel, then brightens and shows only the matching pair. Tapping the back arrow
 * pops this page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BeldaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPage : ContentPage
    {
        /// <summary>
        /// One recognizer instance is attached to all four tab grids, and the handler tells them
        /// apart by the sender's ClassId.
        /// </summary>
        TapGestureRecognizer tab_gesture;
        /// <summary>
        /// Kept as fields so the tap handler can reset every tab's opacity, not just the one
        /// tapped.
        /// </summary>
        Grid ems_grid, iecu_grid, acm_grid, tgw2_grid;
        public NewPage()
        {
            try
            {
                // Must run before the tab builders, because they add to grd_tab, which exists only
                // after the markup is loaded.
                InitializeComponent();
                // Created before the tabs because each builder attaches this same instance.
                tab_gesture = new TapGestureRecognizer();
                tab_gesture.Tapped += Tab_gesture_Tapped;
                // Call order sets column order: EMS lands in column 0, IECU in 1, ACM in 2 and
                // TGW2 in 3.
                create_ems_tab();
                create_iecu_tab();
                create_acm_tab();
                create_tgw2_tab();
            }
            catch (Exception)
            {
            }
        }

        private void Tab_gesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                Grid grd = sender as Grid;
                // Only the tab grids carry this recognizer, so any other sender returns with the
                // screen unchanged.
                if (grd == null)
                    return;
                // Resetting all four first leaves exactly one tab bright and one panel visible for
                // a known ClassId. For example, tapping ACM leaves EMS, IECU and TGW2 at 0.5 and
                // shows only AcmView.
                ems_grid.Opacity = 0.5;
                iecu_grid.Opacity = 0.5;
                acm_grid.Opacity = 0.5;
                tgw2_grid.Opacity = 0.5;
                EmsView.IsVisible = false;
                IecuView.IsVisible = false;
                AcmView.IsVisible = false;
                Tgw2View.IsVisible = false;
                switch (grd.ClassId)
                {
                    case "EMS":
                        ems_grid.Opacity = 1;
                        EmsView.IsVisible = true;
                        break;
                    case "IECU":
                        iecu_grid.Opacity = 1;
                        IecuView.IsVisible = true;
                        break;
                    case "ACM":
                        acm_grid.Opacity = 1;
                        AcmView.IsVisible = true;
                        break;
                    case "TGW2":
                        tgw2_grid.Opacity = 1;
                        Tgw2View.IsVisible = true;
                        break;
                    // An unknown ClassId leaves every tab dimmed and every panel hidden.
                    default:

                        break;
                }
                
            }
            catch (Exception)
            {
            }
        }

        public void create_ems_tab()
        {
            try
            {

                // Each tab gets a 1-star column, so the four tabs share the row width equally, a
                // quarter each.
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                Label lbl = new Label() { Text = "EMS", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#FFF"), FontAttributes = FontAttributes.Bold, FontSize = 20 };
                // EMS starts at full opacity while the other three start at 0.5. The switch in
                // Tab_gesture_Tapped matches this grid's ClassId, not its label text.
                ems_grid = new Grid()
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = 1,
                    ClassId = "EMS"
                };
                ems_grid.Children.Add(lbl);
                // The column just added is always the last. For EMS, Count is 1 after the add, so
                // the grid goes to column 0, row 0.
                var cnt = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(ems_grid, cnt, 0);
                ems_grid.GestureRecognizers.Add(tab_gesture);
            }
            catch (Exception)
            {
            }
        }

        public void create_iecu_tab()
        {
            try
            {
               
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // The label reads "iecu" in lower case while the ClassId is "IECU". Only the
                // ClassId drives the tab switch.
                Label lbl = new Label() { Text = "iecu", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#FFF"), FontAttributes = FontAttributes.Bold, FontSize = 20 };
                iecu_grid = new Grid()
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = 0.5,
                    ClassId = "IECU"
                };
                iecu_grid.Children.Add(lbl);
                // With EMS built first, Count is 2 after the add here, so this tab takes column 1.
                var cnt = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(iecu_grid, cnt, 0);
                iecu_grid.GestureRecognizers.Add(tab_gesture);
            }
            catch (Exception)
            {
            }
        }

        public void create_acm_tab()
        {
            try
            {
                
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                Label lbl = new Label() { Text = "ACM", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#FFF"), FontAttributes = FontAttributes.Bold, FontSize = 20 };
                acm_grid = new Grid()
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = 0.5,
                    ClassId = "ACM"
                };
                acm_grid.Children.Add(lbl);
                var cnt = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(acm_grid, cnt, 0);
                acm_grid.GestureRecognizers.Add(tab_gesture);
            }
            catch (Exception)
            {
            }
        }

        public void create_tgw2_tab()
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                Label lbl = new Label() { Text = "TGW2", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#FFF"), FontAttributes = FontAttributes.Bold, FontSize = 20 };
                tgw2_grid = new Grid()
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = 0.5,
                    ClassId = "TGW2"
                };
                tgw2_grid.Children.Add(lbl);
                var cnt = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(tgw2_grid, cnt, 0);
                // A tap on this tab reaches Tab_gesture_Tapped with tgw2_grid as the sender.
                tgw2_grid.GestureRecognizers.Add(tab_gesture);
            }
            catch (Exception)
            {
            }
        }

        void BackClicked(object sender, EventArgs e)
        {

            // Wired from the back-arrow grid in the markup, this removes the page from the
            // navigation stack so the previous screen shows.
            Navigation.PopAsync();
        }
    }
}
