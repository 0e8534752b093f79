/*
 * Builds the Life of Vehicle page's visual tree in code rather than from markup. The root has a
 * red header row (back, home and exit buttons, a title, and two labels bound to UserId and
 * ChessisId) and a body with a scrolling area above a Continue button. The scrolling area holds
 * three groups, Time, Fuel and Distance. Each group pairs a header from CreateGroupHeader, with
 * overlapping plus and minus icons and a tap handler, with a ListView from CreateList wrapped by
 * CreateListHolder, and every list renders rows through ValueRowTemplate. Colors, styles and the
 * control template come from application resources through StaticResource, so those keys must
 * exist before the page is constructed.
 */
using BeldaRen.ViewModels;
using BeldaRen.ViewModels.BS6.TestRoutinesData_OBDII.LifeOfVehicle_OBDII;
using BeldaRen.Views;
using System;
using System.Reactive.Linq;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
    public partial class LifeOfVehicle_OBDII_Page : BasePage
    {
        /// <summary>
        /// These fields are assigned only inside InitializeComponent, so they are null until it
        /// runs.
        /// </summary>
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
        private Controls.ButtonText BtnContinue;

        public LifeOfVehicle_OBDII_Page()
        {
            InitializeComponent();
            // Set after the tree is built, so every binding path set there ("UserId", "ChessisId",
            // the list paths) resolves against this view model through inherited context.
            BindingContext = new LifeOfVehicle_OBDII_ViewModel();
        }

        private static object StaticResource(string key)
        {
            // Throws if the key is missing from the application resources. Application.Current
            // must already be set.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// EmsView has eight rows: 30-unit header rows at 0, 3 and 6, Auto-height list rows at 1, 4
        /// and 7, and 20-unit spacers at 2 and 5. The row numbers passed to CreateGroupHeader and
        /// CreateListHolder must match this layout, or a header and its list will overlap.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)StaticResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = (ControlTemplate)StaticResource("TestLoader");
            Title = "Life Of Vehicle";
            Resources.Add("inverter", new Converters.NegateBooleanConverter());

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)StaticResource("RedColor")
            };
            Grid.SetRow(headerGrid, 0);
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
                BackgroundColor = (Color)StaticResource("RedColor")
            };
            Grid.SetRow(btnBack, 0);
            btnBack.Clicked += BtnBackClicked;
            headerGrid.Children.Add(btnBack);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Life of Vehicle",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)StaticResource("RedColor")
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)StaticResource("RedColor")
            };
            Grid.SetColumn(btn_exit, 3);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 4);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var lblUser = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(lblUser, 0);
            lblUser.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(lblUser);

            var lblChassis = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(lblChassis, 1);
            lblChassis.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(lblChassis);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Body
            var bodyGrid = new Grid { Padding = new Thickness(10) };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 48, Tablet = 58 } });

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

            // Time group
            G1Add = new Image { Source = "ic_plus", IsVisible = true };
            G1Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateGroupHeader(0, "Time", G1Add, G1Minus, G1Icon_Tapped));

            Time_List = CreateList("TimeList");
            Time_List.ItemTapped += TimeList_ItemTapped;
            Time_List.ItemTemplate = new DataTemplate(new ValueRowTemplate { root = this }.LoadDataTemplate);
            G1MainGrid = new Grid();
            G1MainGrid.Children.Add(Time_List);
            EmsView.Children.Add(CreateListHolder(1, G1MainGrid));

            // Fuel group
            G2Add = new Image { Source = "ic_plus", IsVisible = true };
            G2Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateGroupHeader(3, "Fuel", G2Add, G2Minus, G2Icon_Tapped));

            Fuel_List = CreateList("FuelList");
            Fuel_List.ItemTapped += FuelList_ItemTapped;
            Fuel_List.ItemTemplate = new DataTemplate(new ValueRowTemplate { root = this }.LoadDataTemplate);
            G2MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            G2MainGrid.Children.Add(Fuel_List);
            EmsView.Children.Add(CreateListHolder(4, G2MainGrid));

            // Distance group
            G3Add = new Image { Source = "ic_plus", IsVisible = true };
            G3Minus = new Image { Source = "ic_minus", IsVisible = false };
            EmsView.Children.Add(CreateGroupHeader(6, "Distance", G3Add, G3Minus, G3Icon_Tapped));

            Distance_List = CreateList("DistanceList");
            Distance_List.ItemTapped += DistanceList_ItemTapped;
            Distance_List.ItemTemplate = new DataTemplate(new ValueRowTemplate { root = this }.LoadDataTemplate);
            G3MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            G3MainGrid.Children.Add(Distance_List);
            EmsView.Children.Add(CreateListHolder(7, G3MainGrid));

            scrollView.Content = EmsView;
            bodyGrid.Children.Add(scrollView);

            BtnContinue = new Controls.ButtonText
            {
                Text = "Continue",
                Style = (Style)StaticResource("BlueBtnStyle"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(BtnContinue, 1);
            BtnContinue.Clicked += BtnContinue_Clicked;
            bodyGrid.Children.Add(BtnContinue);

            rootGrid.Children.Add(bodyGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// The plus and minus icons share one cell and overlap, so exactly one should be visible at
        /// a time. Only the icon cell takes the tap, not the label. Headers go in rows 0, 3 and 6,
        /// with 20-unit spacer rows between groups.
        /// </summary>
        private static Grid CreateGroupHeader(int row, string text, Image addIcon, Image minusIcon, EventHandler tapped)
        {
            var header = new Grid();
            Grid.SetRow(header, row);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 35, Tablet = 45 } });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconGrid = new Grid();
            Grid.SetColumn(iconGrid, 0);
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            iconGrid.GestureRecognizers.Add(tap);
            iconGrid.Children.Add(addIcon);
            iconGrid.Children.Add(minusIcon);
            header.Children.Add(iconGrid);

            // The group label gets no tap recognizer of its own, so tapping the text does not
            // expand or collapse the group.
            var label = new Label
            {
                Text = text,
                Style = (Style)StaticResource("labelStyleHS"),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(label, 1);
            header.Children.Add(label);

            return header;
        }

        private static Grid CreateListHolder(int row, Grid mainGrid)
        {
            // Left padding 25 indents the list under its header's icon column.
            var holder = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(holder, row);
            holder.Children.Add(mainGrid);
            return holder;
        }

        private static ListView CreateList(string itemsPath)
        {
            // Row height comes from each template's ViewCell Height of 55, which HasUnevenRows
            // lets the list honor.
            var list = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromHex("#7D7C7C")
            };
            // The path is resolved against the inherited page view model, not set here.
            list.SetBinding(ListView.ItemsSourceProperty, itemsPath);
            return list;
        }
    }

}
