/*
 * Builds the trip data page in code: a red header with back, home and exit buttons and bound user
 * and chassis labels, then a scroll view of Time, Fuel and Distance lists, then Reset and Continue
 * buttons. Each list's row template receives its containers up to the page.
 */
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Model;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.ServiceTrip
{
    public partial class ServiceTripPage : BasePage
    {
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Grid EmsView;
        /// <summary>
        /// G1Add starts visible and G1Minus hidden; one tap handler serves both.
        /// </summary>
        private Image G1Add;
        private Image G1Minus;
        /// <summary>
        /// Holds Time_List and is handed to its row template among its ancestors.
        /// </summary>
        private Grid G1MainGrid;
        private ListView Time_List;
        private Image G2Add;
        private Image G2Minus;
        private Grid G2MainGrid;
        private ListView Fuel_List;
        private Image G3Add;
        private Image G3Minus;
        private Grid G3MainGrid;
        private ListView Distance_List;
        private ButtonText btnReset;
        private ButtonText BtnContinue;

        /// <summary>
        /// Builds the page in code; each list template gets its ancestor chain so it can resize
        /// those containers when rows change.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)Application.Current.Resources["BgColor"];
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = (ControlTemplate)Application.Current.Resources["TestLoader"];
            Title = "Life Of Vehicle";
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)Application.Current.Resources["RedColor"]
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = 10,
                BackgroundColor = (Color)Application.Current.Resources["RedColor"]
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BtnBackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Trip Data",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = 6,
                BackgroundColor = (Color)Application.Current.Resources["RedColor"]
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = 6,
                BackgroundColor = (Color)Application.Current.Resources["RedColor"]
            };
            Grid.SetColumn(btn_exit, 3);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 4);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Content
            var contentGrid = new Grid { Padding = 10 };
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 48, Tablet = 58 } });

            var scrollView = new ScrollView
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(scrollView, 0);

            EmsView = new Grid
            {
                IsVisible = true,
                RowSpacing = 0,
                Padding = new Thickness(2, 15, 10, 0)
            };
            Grid.SetRow(EmsView, 1);
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Time section
            var timeHeaderGrid = new Grid();
            Grid.SetRow(timeHeaderGrid, 0);
            timeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 35, Tablet = 45 } });
            timeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var timeIconGrid = new Grid();
            Grid.SetColumn(timeIconGrid, 0);
            var timeIconTap = new TapGestureRecognizer();
            timeIconTap.Tapped += G1Icon_Tapped;
            timeIconGrid.GestureRecognizers.Add(timeIconTap);
            G1Add = new Image { Source = "ic_plus", IsVisible = true };
            timeIconGrid.Children.Add(G1Add);
            G1Minus = new Image { Source = "ic_minus", IsVisible = false };
            timeIconGrid.Children.Add(G1Minus);
            timeHeaderGrid.Children.Add(timeIconGrid);

            var timeLabel = new Label
            {
                Text = "Time",
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(timeLabel, 1);
            timeHeaderGrid.Children.Add(timeLabel);
            EmsView.Children.Add(timeHeaderGrid);

            var timeListGrid = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(timeListGrid, 1);
            G1MainGrid = new Grid();
            Time_List = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(125, 124, 124)
            };
            Time_List.SetBinding(ListView.ItemsSourceProperty, "TimeList");
            Time_List.ItemTapped += TimeList_ItemTapped;
            var timeTemplateLoader = new ValueRowTemplate { root = this };
            var timeTemplate = new DataTemplate(timeTemplateLoader.LoadDataTemplate);
            timeTemplateLoader.parentValues = new object[] { timeTemplate, Time_List, G1MainGrid, timeListGrid, EmsView, scrollView, contentGrid, rootGrid, this };
            Time_List.ItemTemplate = timeTemplate;
            G1MainGrid.Children.Add(Time_List);
            timeListGrid.Children.Add(G1MainGrid);
            EmsView.Children.Add(timeListGrid);

            // Fuel section
            var fuelHeaderGrid = new Grid();
            Grid.SetRow(fuelHeaderGrid, 3);
            fuelHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 35, Tablet = 45 } });
            fuelHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var fuelIconGrid = new Grid();
            Grid.SetColumn(fuelIconGrid, 0);
            var fuelIconTap = new TapGestureRecognizer();
            fuelIconTap.Tapped += G2Icon_Tapped;
            fuelIconGrid.GestureRecognizers.Add(fuelIconTap);
            G2Add = new Image { Source = "ic_plus", IsVisible = true };
            fuelIconGrid.Children.Add(G2Add);
            G2Minus = new Image { Source = "ic_minus", IsVisible = false };
            fuelIconGrid.Children.Add(G2Minus);
            fuelHeaderGrid.Children.Add(fuelIconGrid);

            var fuelLabel = new Label
            {
                Text = "Fuel",
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(fuelLabel, 1);
            fuelHeaderGrid.Children.Add(fuelLabel);
            EmsView.Children.Add(fuelHeaderGrid);

            var fuelListGrid = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(fuelListGrid, 4);
            G2MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            Fuel_List = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(125, 124, 124)
            };
            Fuel_List.SetBinding(ListView.ItemsSourceProperty, "FuelList");
            Fuel_List.ItemTapped += FuelList_ItemTapped;
            var fuelTemplateLoader = new ValueRowTemplate { root = this };
            var fuelTemplate = new DataTemplate(fuelTemplateLoader.LoadDataTemplate);
            fuelTemplateLoader.parentValues = new object[] { fuelTemplate, Fuel_List, G2MainGrid, fuelListGrid, EmsView, scrollView, contentGrid, rootGrid, this };
            Fuel_List.ItemTemplate = fuelTemplate;
            G2MainGrid.Children.Add(Fuel_List);
            fuelListGrid.Children.Add(G2MainGrid);
            EmsView.Children.Add(fuelListGrid);

            // Distance section
            var distanceHeaderGrid = new Grid();
            Grid.SetRow(distanceHeaderGrid, 6);
            distanceHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 35, Tablet = 45 } });
            distanceHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var distanceIconGrid = new Grid();
            Grid.SetColumn(distanceIconGrid, 0);
            var distanceIconTap = new TapGestureRecognizer();
            distanceIconTap.Tapped += G3Icon_Tapped;
            distanceIconGrid.GestureRecognizers.Add(distanceIconTap);
            G3Add = new Image { Source = "ic_plus", IsVisible = true };
            distanceIconGrid.Children.Add(G3Add);
            G3Minus = new Image { Source = "ic_minus", IsVisible = false };
            distanceIconGrid.Children.Add(G3Minus);
            distanceHeaderGrid.Children.Add(distanceIconGrid);

            var distanceLabel = new Label
            {
                Text = "Distance",
                Style = (Style)Application.Current.Resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(distanceLabel, 1);
            distanceHeaderGrid.Children.Add(distanceLabel);
            EmsView.Children.Add(distanceHeaderGrid);

            var distanceListGrid = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(distanceListGrid, 7);
            G3MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            Distance_List = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(125, 124, 124)
            };
            Distance_List.SetBinding(ListView.ItemsSourceProperty, "DistanceList");
            Distance_List.ItemTapped += DistanceList_ItemTapped;
            var distanceTemplateLoader = new ValueRowTemplate { root = this };
            var distanceTemplate = new DataTemplate(distanceTemplateLoader.LoadDataTemplate);
            distanceTemplateLoader.parentValues = new object[] { distanceTemplate, Distance_List, G3MainGrid, distanceListGrid, EmsView, scrollView, contentGrid, rootGrid, this };
            Distance_List.ItemTemplate = distanceTemplate;
            G3MainGrid.Children.Add(Distance_List);
            distanceListGrid.Children.Add(G3MainGrid);
            EmsView.Children.Add(distanceListGrid);

            scrollView.Content = EmsView;
            contentGrid.Children.Add(scrollView);

            // Buttons
            var buttonGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 5),
                BackgroundColor = Color.White
            };
            Grid.SetRow(buttonGrid, 1);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());

            btnReset = new ButtonText
            {
                Text = "Reset",
                IsEnabled = true,
                Style = (Style)Application.Current.Resources["BlueBtnStyle"]
            };
            Grid.SetColumn(btnReset, 0);
            btnReset.Clicked += btnReset_Clicked;
            buttonGrid.Children.Add(btnReset);

            BtnContinue = new ButtonText
            {
                Text = "Continue",
                Style = (Style)Application.Current.Resources["BlueBtnStyle"],
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(BtnContinue, 1);
            BtnContinue.Clicked += BtnContinue_Clicked;
            buttonGrid.Children.Add(BtnContinue);

            contentGrid.Children.Add(buttonGrid);
            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }
    }
}
