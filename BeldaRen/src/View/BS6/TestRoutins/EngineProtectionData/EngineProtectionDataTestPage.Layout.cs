/*
 * Builds the engine protection test page in code: a header with back button, title and two bound
 * labels, a scrolling grid of three collapsible parameter groups, and Ok and Not Ok buttons. Each
 * group's list binds its items by property name and uses the shared row template. The tap,
 * item-tap and button handlers are defined in the class's other parts.
 */
using Xamarin.Forms.Xaml;
using BeldaRen.Models;
using Xamarin.Forms;
using BeldaRen.Views;
using BeldaRen.Controls;
using BeldaRen.Converters;
using Torronix.Apis.VciService;

namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    public partial class EngineProtectionDataTestPage : BasePage
    {
        /// <summary>
        /// Fields are assigned in InitializeComponent; the G1/G2/G3 Add and Minus images swap
        /// visibility to show whether each group is expanded.
        /// </summary>
        private Label txtTitle;
        private Grid EmsView;
        private Image G1Add;
        private Image G1Minus;
        private Grid G1MainGrid;
        private ListView CoolantTempList;
        private Image G2Add;
        private Image G2Minus;
        private Grid G2MainGrid;
        private ListView OilPressList;
        /// <summary>
        /// This is the oil temperature group's header row, a Grid rather than a Button, and holds
        /// the G3 icons and the title.
        /// </summary>
        private Grid OilTempratureButton;
        private Image G3Add;
        private Image G3Minus;
        private Grid OilTempratureGrid;
        private Grid G3MainGrid;
        private ListView OilTempList;
        private ButtonText btnOk;
        private ButtonText btnNotOk;

        /// <summary>
        /// EmsView rows alternate header, Auto-height list and spacer; the oil temperature header
        /// and list start hidden, so only two groups show until made visible.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)Application.Current.Resources["BgColor"];
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "Engine Protection Data Test";
            ControlTemplate = (ControlTemplate)Application.Current.Resources["TestLoader"];
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 64, Phone = 57 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 58, Phone = 48 } });

            // Header bar
            var headerGrid = new Grid { ColumnSpacing = 3, BackgroundColor = (Color)Application.Current.Resources["RedColor"] };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton { Source = "ic_back_arrow.png", Padding = new Thickness(10) };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            backButton.BackgroundColor = (Color)Application.Current.Resources["RedColor"];
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Pre-Condition",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            var infoGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(infoGrid, 2);
            infoGrid.RowDefinitions.Add(new RowDefinition());
            infoGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 11, Tablet = 12 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            infoGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 11, Tablet = 12 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            infoGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(infoGrid);
            rootGrid.Children.Add(headerGrid);

            // Test groups
            var scrollView = new ScrollView { InputTransparent = false, VerticalOptions = LayoutOptions.Fill };
            Grid.SetRow(scrollView, 1);

            EmsView = new Grid { IsVisible = true, RowSpacing = 0, Padding = new Thickness(2, 15, 10, 0) };
            Grid.SetRow(EmsView, 1);
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Coolant temperature group
            var coolantHeaderGrid = new Grid();
            Grid.SetRow(coolantHeaderGrid, 0);
            coolantHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Tablet = 45, Phone = 35 } });
            coolantHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var coolantIconGrid = new Grid();
            Grid.SetColumn(coolantIconGrid, 0);
            var coolantTap = new TapGestureRecognizer();
            coolantTap.Tapped += G1Icon_Tapped;
            coolantIconGrid.GestureRecognizers.Add(coolantTap);
            G1Add = new Image { Source = "ic_plus", IsVisible = true };
            coolantIconGrid.Children.Add(G1Add);
            G1Minus = new Image { Source = "ic_minus", IsVisible = false };
            coolantIconGrid.Children.Add(G1Minus);
            coolantHeaderGrid.Children.Add(coolantIconGrid);

            var coolantTitle = new Label { Text = "Coolant Temperature Group" };
            Grid.SetColumn(coolantTitle, 1);
            coolantTitle.Style = (Style)Application.Current.Resources["labelStyleHS"];
            coolantTitle.FontAttributes = FontAttributes.Bold;
            coolantHeaderGrid.Children.Add(coolantTitle);
            EmsView.Children.Add(coolantHeaderGrid);

            var coolantListGrid = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(coolantListGrid, 1);
            G1MainGrid = new Grid();
            CoolantTempList = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(0x7D, 0x7C, 0x7C)
            };
            CoolantTempList.SetBinding(ListView.ItemsSourceProperty, "CoolantTemperatureParameter");
            CoolantTempList.ItemTapped += CoolantTempList_ItemTapped;
            CoolantTempList.ItemTemplate = CreateEngineProtectionDataTemplate();
            G1MainGrid.Children.Add(CoolantTempList);
            coolantListGrid.Children.Add(G1MainGrid);
            EmsView.Children.Add(coolantListGrid);

            // Oil pressure group
            var oilPressHeaderGrid = new Grid();
            Grid.SetRow(oilPressHeaderGrid, 3);
            oilPressHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Tablet = 45, Phone = 35 } });
            oilPressHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var oilPressIconGrid = new Grid();
            Grid.SetColumn(oilPressIconGrid, 0);
            var oilPressTap = new TapGestureRecognizer();
            oilPressTap.Tapped += G2Icon_Tapped;
            oilPressIconGrid.GestureRecognizers.Add(oilPressTap);
            G2Add = new Image { Source = "ic_plus", IsVisible = true };
            oilPressIconGrid.Children.Add(G2Add);
            G2Minus = new Image { Source = "ic_minus", IsVisible = false };
            oilPressIconGrid.Children.Add(G2Minus);
            oilPressHeaderGrid.Children.Add(oilPressIconGrid);

            var oilPressTitle = new Label { Text = "Oil Pressure Group" };
            Grid.SetColumn(oilPressTitle, 1);
            oilPressTitle.Style = (Style)Application.Current.Resources["labelStyleHS"];
            oilPressTitle.FontAttributes = FontAttributes.Bold;
            oilPressHeaderGrid.Children.Add(oilPressTitle);
            EmsView.Children.Add(oilPressHeaderGrid);

            var oilPressListGrid = new Grid { Padding = new Thickness(25, 0, 10, 0) };
            Grid.SetRow(oilPressListGrid, 4);
            G2MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            OilPressList = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(0x7D, 0x7C, 0x7C)
            };
            OilPressList.SetBinding(ListView.ItemsSourceProperty, "OilPressureParameter");
            OilPressList.ItemTapped += OilPressList_ItemTapped;
            OilPressList.ItemTemplate = CreateEngineProtectionDataTemplate();
            G2MainGrid.Children.Add(OilPressList);
            oilPressListGrid.Children.Add(G2MainGrid);
            EmsView.Children.Add(oilPressListGrid);

            // Oil temperature group
            OilTempratureButton = new Grid { IsVisible = false };
            Grid.SetRow(OilTempratureButton, 6);
            OilTempratureButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Tablet = 45, Phone = 35 } });
            OilTempratureButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var oilTempIconGrid = new Grid();
            Grid.SetColumn(oilTempIconGrid, 0);
            var oilTempTap = new TapGestureRecognizer();
            oilTempTap.Tapped += G3Icon_Tapped;
            oilTempIconGrid.GestureRecognizers.Add(oilTempTap);
            G3Add = new Image { Source = "ic_plus", IsVisible = true };
            oilTempIconGrid.Children.Add(G3Add);
            G3Minus = new Image { Source = "ic_minus", IsVisible = false };
            oilTempIconGrid.Children.Add(G3Minus);
            OilTempratureButton.Children.Add(oilTempIconGrid);

            var oilTempTitle = new Label { Text = "Oil Temperature Group" };
            Grid.SetColumn(oilTempTitle, 1);
            oilTempTitle.Style = (Style)Application.Current.Resources["labelStyleHS"];
            oilTempTitle.FontAttributes = FontAttributes.Bold;
            OilTempratureButton.Children.Add(oilTempTitle);
            EmsView.Children.Add(OilTempratureButton);

            OilTempratureGrid = new Grid { Padding = new Thickness(25, 0, 10, 0), IsVisible = false };
            Grid.SetRow(OilTempratureGrid, 7);
            G3MainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            OilTempList = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(0x7D, 0x7C, 0x7C)
            };
            OilTempList.SetBinding(ListView.ItemsSourceProperty, "OilTemperatureParameter");
            OilTempList.ItemTapped += OilTempList_ItemTapped;
            OilTempList.ItemTemplate = CreateEngineProtectionDataTemplate();
            G3MainGrid.Children.Add(OilTempList);
            OilTempratureGrid.Children.Add(G3MainGrid);
            EmsView.Children.Add(OilTempratureGrid);

            scrollView.Content = EmsView;
            rootGrid.Children.Add(scrollView);

            // Result buttons
            var buttonGrid = new Grid { Padding = new Thickness(10, 0, 10, 5), BackgroundColor = Color.White };
            Grid.SetRow(buttonGrid, 2);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());

            btnOk = new ButtonText { Text = "Ok", Margin = new Thickness(0) };
            Grid.SetColumn(btnOk, 0);
            btnOk.Clicked += btnOk_Clicked;
            btnOk.IsEnabled = true;
            btnOk.Style = (Style)Application.Current.Resources["BlueBtnStyle"];
            buttonGrid.Children.Add(btnOk);

            btnNotOk = new ButtonText { Text = "Not Ok", Margin = new Thickness(0) };
            Grid.SetColumn(btnNotOk, 1);
            btnNotOk.Clicked += btnNotOk_Clicked;
            btnNotOk.IsEnabled = true;
            btnNotOk.Style = (Style)Application.Current.Resources["BlueBtnStyle"];
            buttonGrid.Children.Add(btnNotOk);

            rootGrid.Children.Add(buttonGrid);

            Content = rootGrid;
        }
    }
}
