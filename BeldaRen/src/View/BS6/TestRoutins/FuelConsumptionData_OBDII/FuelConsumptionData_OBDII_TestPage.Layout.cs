/*
 * Builds a fuel consumption test page entirely in code. It has a red header with back, home and
 * exit buttons and labels bound to UserId and ChessisId, a scrolling body of headed text sections,
 * and a Next button below that body. The constructor runs InitializeComponent, which creates every
 * control and assigns every field, and then disables Next. Colors and styles come from
 * FindResource, which checks page resources before application resources.
 */
using System;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using BeldaRen.Views;
using BeldaRen.Controls;
using BeldaRen.Converters;
using Acr.UserDialogs;
using BeldaRen.Models;
using System.Net.Http;
using SQLite;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII
{
    public partial class FuelConsumptionData_OBDII_TestPage : BasePage
    {
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Label routineLabel;
        private Label parameterMonitoringLabel;
        /// <summary>
        /// Starts hidden, and its IsEnabled binds to the negation of Working, so it is enabled only
        /// while Working is false.
        /// </summary>
        private Entry scalarValueEntry;
        private ButtonText btnNext;

        public FuelConsumptionData_OBDII_TestPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Runs after InitializeComponent, because btnNext is only created there and would be
            // null before that call.
            btnNext.IsEnabled = false;
        }

        /// <summary>
        /// The inverter converter must be added to Resources before the scalarValueEntry binding
        /// reads Resources["inverter"], because that indexer throws on a missing key.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = FindResource<Color>("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Resources.Add("inverter", new NegateBooleanConverter());

            var redColor = FindResource<Color>("RedColor");
            var labelStyle = FindResource<Style>("labelStyleHS");

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = (double)new OnIdiom<double> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid { ColumnSpacing = 3, BackgroundColor = redColor };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton { Source = "ic_back_arrow.png", Padding = 10, BackgroundColor = redColor };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BtnBackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Fuel Consumption Data",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton { Source = "ic_home.png", Padding = 6, BackgroundColor = redColor };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton { Source = "ic_exit.png", Padding = 6, BackgroundColor = redColor };
            Grid.SetColumn(btn_exit, 3);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 4);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var userLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(userLabel, 0);
            userLabel.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(userLabel);

            var chassisLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(chassisLabel, 1);
            chassisLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Body
            var bodyGrid = new Grid
            {
                Margin = new OnIdiom<Thickness> { Tablet = new Thickness(17, 10, 17, 5), Phone = new Thickness(12, 10, 12, 5) }
            };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = (double)new OnIdiom<double> { Phone = 45, Tablet = 55 } });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);

            var contentGrid = new Grid { RowSpacing = 13 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            routineLabel = new Label { Style = labelStyle, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            Grid.SetRow(routineLabel, 0);
            contentGrid.Children.Add(routineLabel);

            // Purpose
            var purposeGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(purposeGrid, 1);
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            purposeGrid.Children.Add(CreateHeading("Purpose", labelStyle));
            parameterMonitoringLabel = new Label { Text = "Read out the fuel consumption values saved in the Engine Control Module.", Style = labelStyle };
            purposeGrid.Children.Add(CreateLine(1, parameterMonitoringLabel, true, labelStyle));
            contentGrid.Children.Add(purposeGrid);

            // Description
            var descriptionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(descriptionGrid, 2);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.Children.Add(CreateHeading("Description", labelStyle));
            descriptionGrid.Children.Add(CreateLine(1, new Label { Text = "These values should be compared with the customer's fuel journals for evaluating any fuel consumption complaints.", Style = labelStyle }, true, labelStyle));
            descriptionGrid.Children.Add(CreateLine(2, new Label { Text = "The total values represent the recorded values during the engine's lifetime.", Style = labelStyle }, true, labelStyle));
            contentGrid.Children.Add(descriptionGrid);

            // Information
            var informationGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(informationGrid, 3);
            informationGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            for (int row = 0; row < 7; row++)
            {
                informationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            informationGrid.Children.Add(CreateHeading("Information", labelStyle));
            informationGrid.Children.Add(CreateLine(1, new Label { Text = "During the test the fuel injection is inhibited to prevent engine from starting.", Style = labelStyle }, true, labelStyle));
            informationGrid.Children.Add(CreateLine(2, CreateItem("1.  Drive mode: Vehicle in motion", labelStyle), false, labelStyle));
            informationGrid.Children.Add(CreateLine(3, CreateItem("2.  Cruise control: Cruise Control function activated", labelStyle), false, labelStyle));
            informationGrid.Children.Add(CreateLine(4, CreateItem("3.  Idle: Engine running and vehicle stationary", labelStyle), false, labelStyle));
            informationGrid.Children.Add(CreateLine(5, CreateItem("4.  Power take off: Power take-off activated", labelStyle), false, labelStyle));
            informationGrid.Children.Add(CreateLine(6, CreateItem("5.  Highest gear: Vehicle driven in highest gear", labelStyle), false, labelStyle));
            informationGrid.Children.Add(CreateLine(7, CreateItem("6. Total: Overall values", labelStyle), false, labelStyle));
            contentGrid.Children.Add(informationGrid);

            scalarValueEntry = new Entry { IsVisible = false, HorizontalTextAlignment = TextAlignment.Center };
            Grid.SetRow(scalarValueEntry, 4);
            scalarValueEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Working", converter: (IValueConverter)Resources["inverter"]));
            contentGrid.Children.Add(scalarValueEntry);

            scrollView.Content = contentGrid;
            bodyGrid.Children.Add(scrollView);

            btnNext = new ButtonText { Text = "Next", Style = FindResource<Style>("BlueBtnStyle") };
            Grid.SetRow(btnNext, 1);
            btnNext.Clicked += btnNext_Clicked;
            bodyGrid.Children.Add(btnNext);

            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Headings always go in row 0, which every section grid sizes at a fixed 25.
        /// </summary>
        private Label CreateHeading(string text, Style labelStyle)
        {
            var heading = new Label { Text = text, Style = labelStyle, FontSize = 16, FontAttributes = FontAttributes.Bold };
            Grid.SetRow(heading, 0);
            return heading;
        }

        private Label CreateItem(string text, Style labelStyle)
        {
            // Numbered items are left-aligned and are passed to CreateLine without a dash.
            return new Label { Text = text, Style = labelStyle, HorizontalTextAlignment = TextAlignment.Start };
        }

        /// <summary>
        /// Column 0 keeps its 10 width even without a dash, so numbered items line up with dashed
        /// lines.
        /// </summary>
        private Grid CreateLine(int row, Label textLabel, bool withDash, Style labelStyle)
        {
            // The row index comes from the caller and matches the section grid's definitions. For
            // example, informationGrid defines one 25 row plus seven Auto rows for indexes 0 to 7.
            var lineGrid = new Grid { ColumnSpacing = 5 };
            Grid.SetRow(lineGrid, row);
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            if (withDash)
            {
                var dash = new Label { Text = " - ", Style = labelStyle, VerticalOptions = LayoutOptions.Start };
                Grid.SetColumn(dash, 0);
                lineGrid.Children.Add(dash);
            }

            Grid.SetColumn(textLabel, 1);
            lineGrid.Children.Add(textLabel);
            return lineGrid;
        }

        private T FindResource<T>(string key)
        {
            object value;
            // Page resources win over application resources with the same key. A key found in
            // neither returns default(T), such as null for Style. A value of another type makes
            // the cast throw.
            if (Resources.TryGetValue(key, out value) || Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
