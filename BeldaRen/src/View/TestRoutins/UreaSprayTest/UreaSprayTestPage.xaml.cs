/*
 * Builds the SCR system test page in code: a red header with back, home and exit buttons and
 * labels bound to UserId and ChessisId, then a scrollable body of bullet-point sections above a
 * Next button.
 */
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Views;
using Xamarin.Forms;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    public partial class UreaSprayTestPage : BasePage
    {
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Label routineLabel;
        private Label parameterMonitoringLabel;
        private Entry scalarValueEntry;
        private ButtonText startRoutineButton;

        /// <summary>
        /// The "inverter" resource is added first because the entry's Working binding looks it up
        /// later in Resources.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)App.Current.Resources["BgColor"];
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "SCR System Test";
            this.Resources.Add("inverter", new NegateBooleanConverter());

            Color redColor = (Color)Application.Current.Resources["RedColor"];
            Style labelStyle = (Style)Application.Current.Resources["labelStyleHS"];
            GridLength headerHeight = new OnIdiom<GridLength> { Phone = new GridLength(57), Tablet = new GridLength(64) };

            Grid columnGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            columnGrid.RowDefinitions.Add(new RowDefinition { Height = headerHeight });
            columnGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //creating first row containing headers
            Grid headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = redColor
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Absolute) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) });

            var backBtn = new ImageButton()
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = redColor
            };
            Grid.SetRow(backBtn, 0);
            backBtn.Clicked += BackClicked;
            headerGrid.Children.Add(backBtn);

            txtTitle = new Label()
            {
                TextColor = new Color(1, 1, 1, 1),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "SCR System Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton()
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton()
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
            };
            Grid.SetColumn(btn_exit, 3);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            // user and chassis information
            Grid infoGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(infoGrid, 4);
            infoGrid.RowDefinitions.Add(new RowDefinition());
            infoGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label
            {
                TextColor = new Color(1, 1, 1, 1),
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            infoGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label
            {
                TextColor = new Color(1, 1, 1, 1),
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            infoGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(infoGrid);
            columnGrid.Children.Add(headerGrid);

            //creating second row containing the routine description and the button
            Grid bodyGrid = new Grid { RowSpacing = 2 };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = headerHeight });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Absolute) });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);

            var routinesGrid = new Grid
            {
                RowSpacing = 13,
                Padding = new Thickness(10)
            };
            routinesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            routinesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            routinesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            routinesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            routinesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            routineLabel = new Label()
            {
                Style = labelStyle,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            Grid.SetRow(routineLabel, 0);
            routinesGrid.Children.Add(routineLabel);

            // purpose section
            Grid purposeGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(purposeGrid, 1);
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var purposeLabel = new Label
            {
                Text = "Purpose",
                Style = labelStyle,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(purposeLabel, 0);
            purposeGrid.Children.Add(purposeLabel);

            parameterMonitoringLabel = AddBulletRow(purposeGrid, 1, "Check that newly installed, repaired, overhold or replaced SCR system works correctly.", labelStyle);
            routinesGrid.Children.Add(purposeGrid);

            // description section
            Grid descriptionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(descriptionGrid, 2);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var descriptionLabel = new Label
            {
                Text = "Description",
                Style = labelStyle,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(descriptionLabel, 0);
            descriptionGrid.Children.Add(descriptionLabel);

            AddBulletRow(descriptionGrid, 1, "System pressure build up", labelStyle);
            AddBulletRow(descriptionGrid, 2, "Dosing test", labelStyle);
            AddBulletRow(descriptionGrid, 3, "Perform the dosing test after the dosing valve has been replaced in order to exit inducement and clear DTC P207F.", labelStyle);
            routinesGrid.Children.Add(descriptionGrid);

            // important message section
            Grid imgMessageGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(imgMessageGrid, 3);
            imgMessageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
            imgMessageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            imgMessageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            imgMessageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            imgMessageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            Grid messageTitleGrid = new Grid();
            messageTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
            messageTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Image image = new Image { Source = "ic_important" };
            Grid.SetColumn(image, 0);
            messageTitleGrid.Children.Add(image);

            var lbl_msg = new Label()
            {
                Text = "Important message",
                Style = labelStyle,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(lbl_msg, 1);
            messageTitleGrid.Children.Add(lbl_msg);
            imgMessageGrid.Children.Add(messageTitleGrid);

            AddBulletRow(imgMessageGrid, 1, "Make your that all connecters are connected and protected from splash of AdBlue and from AdBlue that is dosed out of the dosing valve", labelStyle);
            var spillLabel = AddBulletRow(imgMessageGrid, 2, "Do not spill on to exposed connectes when you disconnec hoses and components.", labelStyle);
            spillLabel.VerticalTextAlignment = TextAlignment.Start;
            AddBulletRow(imgMessageGrid, 3, "Do not try to clean AdBlue off of the connectes with watar or compressed air.", labelStyle);
            AddBulletRow(imgMessageGrid, 4, "To prevent serious damage of the catalytic converter the dosing valve must be removed before starting the test.", labelStyle);
            routinesGrid.Children.Add(imgMessageGrid);

            scalarValueEntry = new Entry
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(scalarValueEntry, 4);
            scalarValueEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Working", converter: this.Resources["inverter"] as IValueConverter));
            routinesGrid.Children.Add(scalarValueEntry);

            scrollView.Content = routinesGrid;
            bodyGrid.Children.Add(scrollView);

            var buttonGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(buttonGrid, 1);

            startRoutineButton = new ButtonText
            {
                Text = "Next",
                Style = (Style)Application.Current.Resources["BlueBtnStyle"],
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            startRoutineButton.Clicked += startRoutineButton_Clicked;
            buttonGrid.Children.Add(startRoutineButton);

            bodyGrid.Children.Add(buttonGrid);
            columnGrid.Children.Add(bodyGrid);
            this.Content = columnGrid;
        }

        /// <summary>
        /// Puts a dash column of fixed width 20 and a star-width text column into the given parent
        /// row, and returns the text label so callers can adjust it.
        /// </summary>
        private static Label AddBulletRow(Grid parent, int row, string text, Style style)
        {
            Grid rowGrid = new Grid();
            Grid.SetRow(rowGrid, row);
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var routineLabelCount = new Label
            {
                Text = " - ",
                Style = style,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(routineLabelCount, 0);
            rowGrid.Children.Add(routineLabelCount);

            var routineLabelValue = new Label
            {
                Text = text,
                Style = style
            };
            Grid.SetColumn(routineLabelValue, 1);
            rowGrid.Children.Add(routineLabelValue);

            parent.Children.Add(rowGrid);
            return routineLabelValue;
        }
    }
}
