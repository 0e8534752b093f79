/*
 * Builds the Life of Vehicle page in code. A red header holds back, home and exit buttons and
 * labels bound to UserId and ChessisId. Below it, a scrolling body stacks three sections (time,
 * fuel and distance), each a plus/minus header above a list bound to a view model property, then a
 * Continue button. Taps on the icons, list rows and buttons go to handlers on the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Essentials;
using BeldaRen.Views;
using BeldaRen.Converters;
using BeldaRen.Controls;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle
{
    public partial class LifeOfVehiclePage : BasePage
    {
        private double gridHeight;

        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Grid EmsView;
        private Image G1Add;
        private Image G1Minus;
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
        private ButtonText BtnContinue;

        public LifeOfVehiclePage()
        {
            InitializeComponent();
            // Section height follows screen width, not height: on a 400-unit-wide display an
            // expanded list gets 0.85 * 400 = 340 units.
            gridHeight = 0.85 * DeviceDisplay.MainDisplayInfo.Width;
        }

        /// <summary>
        /// Creates every control the fields above refer to, so it must run before they are used.
        /// BgColor, RedColor, TestLoader, BlueBtnStyle and labelStyleHS must exist in the
        /// application resources, or the dictionary indexer throws.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = Xamarin.Forms.Application.Current.Resources;

            BackgroundColor = (Color)resources["BgColor"];
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = (ControlTemplate)resources["TestLoader"];
            Title = "Life Of Vehicle";
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(new OnIdiom<double> { Phone = 57, Tablet = 64 }) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)resources["RedColor"]
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var btnBack = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)resources["RedColor"]
            };
            btnBack.Clicked += BtnBackClicked;
            headerGrid.Children.Add(btnBack, 0, 0);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Life of Vehicle",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            headerGrid.Children.Add(txtTitle, 1, 0);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)resources["RedColor"]
            };
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home, 2, 0);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)resources["RedColor"]
            };
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit, 3, 0);

            var userGrid = new Grid { RowSpacing = 0 };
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
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(userIdLabel, 0, 0);

            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisIdLabel, 0, 1);

            headerGrid.Children.Add(userGrid, 4, 0);
            rootGrid.Children.Add(headerGrid, 0, 0);

            // Body
            var bodyGrid = new Grid { Padding = new Thickness(10) };
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(new OnIdiom<double> { Phone = 48, Tablet = 58 }) });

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
            G1Add = new Image { Source = "ic_plus", IsVisible = true };
            G1Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateSectionHeader("Time", G1Icon_Tapped, G1Add, G1Minus, resources), 0, 0);

            Time_List = CreateSectionList("TimeList", CreateValueRowTemplate().CreateContent);
            Time_List.ItemTapped += TimeList_ItemTapped;
            G1MainGrid = new Grid();
            G1MainGrid.Children.Add(Time_List);
            var timeContainer = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            timeContainer.Children.Add(G1MainGrid);
            EmsView.Children.Add(timeContainer, 0, 1);

            // Fuel section
            G2Add = new Image { Source = "ic_plus", IsVisible = true };
            G2Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateSectionHeader("Fuel", G2Icon_Tapped, G2Add, G2Minus, resources), 0, 3);

            Fuel_List = CreateSectionList("FuelList", CreateValueRowTemplate().CreateContent);
            Fuel_List.ItemTapped += FuelList_ItemTapped;
            G2MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            G2MainGrid.Children.Add(Fuel_List);
            var fuelContainer = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            fuelContainer.Children.Add(G2MainGrid);
            EmsView.Children.Add(fuelContainer, 0, 4);

            // Distance section
            G3Add = new Image { Source = "ic_plus", IsVisible = true };
            G3Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateSectionHeader("Distance", G3Icon_Tapped, G3Add, G3Minus, resources), 0, 6);

            Distance_List = CreateSectionList("DistanceList", CreateValueRowTemplate().CreateContent);
            Distance_List.ItemTapped += DistanceList_ItemTapped;
            G3MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            G3MainGrid.Children.Add(Distance_List);
            var distanceContainer = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            distanceContainer.Children.Add(G3MainGrid);
            EmsView.Children.Add(distanceContainer, 0, 7);

            var scrollView = new ScrollView
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.Fill,
                Content = EmsView
            };
            bodyGrid.Children.Add(scrollView, 0, 0);

            BtnContinue = new ButtonText
            {
                Text = "Continue",
                Style = (Style)resources["BlueBtnStyle"],
                VerticalOptions = LayoutOptions.End
            };
            BtnContinue.Clicked += BtnContinue_Clicked;
            bodyGrid.Children.Add(BtnContinue, 0, 1);

            rootGrid.Children.Add(bodyGrid, 0, 1);

            Content = rootGrid;
        }

        /// <summary>
        /// Builds a section header whose first column holds the plus and minus icons stacked in one
        /// cell; the caller toggles which one is visible.
        /// </summary>
        private Grid CreateSectionHeader(string title, EventHandler iconTapped, Image addIcon, Image minusIcon, ResourceDictionary resources)
        {
            // The icon column is 35 wide on phones and 45 on tablets; the title gets the rest.
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(new OnIdiom<double> { Phone = 35, Tablet = 45 }) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconGrid = new Grid();
            var tapGesture = new TapGestureRecognizer();
            // The gesture sits on the icon grid only, so tapping the title does not toggle the
            // section.
            tapGesture.Tapped += iconTapped;
            iconGrid.GestureRecognizers.Add(tapGesture);
            // Both icons share one cell and overlap, so their IsVisible flags decide which one
            // shows.
            iconGrid.Children.Add(addIcon);
            iconGrid.Children.Add(minusIcon);
            header.Children.Add(iconGrid, 0, 0);

            var titleLabel = new Label
            {
                Text = title,
                Style = (Style)resources["labelStyleHS"],
                FontAttributes = FontAttributes.Bold
            };
            header.Children.Add(titleLabel, 1, 0);

            return header;
        }

        /// <summary>
        /// The path names a view model property bound as the list's items; each row comes from the
        /// given template factory.
        /// </summary>
        private ListView CreateSectionList(string itemsSourcePath, Func<object> loadTemplate)
        {
            // The scroll bar is hidden and input passes through, so the outer ScrollView scrolls
            // all three sections as one.
            var list = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(125, 124, 124),
                ItemTemplate = new DataTemplate(loadTemplate)
            };
            // The path is resolved against the page's binding context, so the list stays empty
            // until that property exists there.
            list.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            return list;
        }

    }
}
