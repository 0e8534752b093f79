/*
 * Builds the fan speed test page's whole layout in code: a red header bar, three fixed text
 * sections (Information, Description, Note) and a result area whose five value labels, status
 * message and Stop button TaskForKeepReading later fills in. The constructor runs
 * InitializeComponent, which assigns every control field, so those fields stay null until
 * construction finishes. Small helpers build the section grids, headers, bullet rows and value
 * labels, and the ones that set styles resolve resource keys through FindResource.
 */
using BeldaRen.Views;
using Torronix.Apis.VciService;
using BeldaRen.Services;
using BeldaRen.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    public partial class FanSpeedTestStart_OBDII_Page : BasePage
    {
        /// <summary>
        /// These control fields are assigned only in InitializeComponent. TaskForKeepReading writes
        /// the five value labels and txtMessage, and enables btnStop once a response arrives.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_exit;
        private Label txtEngineRPM;
        private Label txtCoolantTemprature;
        private Label txtFanGearRatio;
        private Label txtFanSpeed;
        private Label txtPWMSignalFanClutch;
        private Label txtMessage;
        private ButtonText btnStop;

        public FanSpeedTestStart_OBDII_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page is built in code, registering each named control in the page's name scope in
        /// the way compiled XAML would.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            BackgroundColor = (Color)FindResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "Fan Speed test routine (OBDII)";
            ControlTemplate = (ControlTemplate)FindResource("TestLoader");

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(new OnIdiom<double> { Tablet = 64, Phone = 57 }) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)FindResource("RedColor")
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)FindResource("RedColor")
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Fan Speed test routine (OBDII)",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            RegisterName(nameScope, "txtTitle", txtTitle);
            headerGrid.Children.Add(txtTitle);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)FindResource("RedColor")
            };
            Grid.SetColumn(btn_exit, 2);
            btn_exit.Clicked += BtnExitClicked;
            RegisterName(nameScope, "btn_exit", btn_exit);
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 3);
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
            userLabel.SetBinding(Label.TextProperty, new Binding("UserId"));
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
            chassisLabel.SetBinding(Label.TextProperty, new Binding("ChessisId"));
            userGrid.Children.Add(chassisLabel);

            headerGrid.Children.Add(userGrid);
            mainGrid.Children.Add(headerGrid);

            // Information section
            var informationGrid = CreateSectionGrid(1, 3);
            informationGrid.Children.Add(CreateSectionHeader("Information"));
            informationGrid.Children.Add(CreateBulletGrid(1, "Clutch Signal: 100% = Fan disengaged."));
            informationGrid.Children.Add(CreateBulletGrid(2, "Clutch Signal: 0% = Fan engaged."));
            mainGrid.Children.Add(informationGrid);

            // Description section
            var descriptionGrid = CreateSectionGrid(2, 2);
            descriptionGrid.Children.Add(CreateSectionHeader("Description"));
            descriptionGrid.Children.Add(CreateBulletGrid(1, "The test will run twice using different engine speeds."));
            mainGrid.Children.Add(descriptionGrid);

            // Note section
            var noteGrid = CreateSectionGrid(3, 2);
            noteGrid.Children.Add(CreateSectionHeader("Note"));
            noteGrid.Children.Add(CreateBulletGrid(1, "The test takes approximately 5-10 minutes."));
            mainGrid.Children.Add(noteGrid);

            // Live values and controls
            var resultGrid = new Grid
            {
                RowSpacing = 15,
                Margin = new OnIdiom<Thickness> { Tablet = new Thickness(17, 10, 17, 5), Phone = new Thickness(12, 10, 12, 5) }
            };
            Grid.SetRow(resultGrid, 5);
            for (int row = 0; row < 5; row++)
            {
                resultGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            resultGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            txtEngineRPM = CreateValueLabel(0);
            RegisterName(nameScope, "txtEngineRPM", txtEngineRPM);
            resultGrid.Children.Add(txtEngineRPM);

            txtCoolantTemprature = CreateValueLabel(1);
            RegisterName(nameScope, "txtCoolantTemprature", txtCoolantTemprature);
            resultGrid.Children.Add(txtCoolantTemprature);

            txtFanGearRatio = CreateValueLabel(2);
            RegisterName(nameScope, "txtFanGearRatio", txtFanGearRatio);
            resultGrid.Children.Add(txtFanGearRatio);

            txtFanSpeed = CreateValueLabel(3);
            RegisterName(nameScope, "txtFanSpeed", txtFanSpeed);
            resultGrid.Children.Add(txtFanSpeed);

            txtPWMSignalFanClutch = CreateValueLabel(4);
            RegisterName(nameScope, "txtPWMSignalFanClutch", txtPWMSignalFanClutch);
            resultGrid.Children.Add(txtPWMSignalFanClutch);

            txtMessage = new Label
            {
                Text = "Test Running",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Grid.SetRow(txtMessage, 5);
            RegisterName(nameScope, "txtMessage", txtMessage);
            resultGrid.Children.Add(txtMessage);

            btnStop = new ButtonText
            {
                Text = "Stop",
                Style = (Style)FindResource("BlueBtnStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsEnabled = false
            };
            Grid.SetRow(btnStop, 6);
            btnStop.Clicked += BtnStop_Clicked;
            RegisterName(nameScope, "btnStop", btnStop);
            resultGrid.Children.Add(btnStop);

            mainGrid.Children.Add(resultGrid);

            Content = mainGrid;
        }

        private object FindResource(string key)
        {
            // Page-level resources win over application resources; a key found in neither yields
            // null, so the casts at the call sites then fail for Color (a value type) and pass
            // null for Style or ControlTemplate.
            if (Resources.TryGetValue(key, out var value))
                return value;
            // Application.Current is checked first, so a page built with no running application
            // gets null back instead of an exception.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // StyleId is filled only when empty, so the registered name also serves as the
            // element's StyleId without overwriting one already set.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        private static Grid CreateSectionGrid(int row, int contentRows)
        {
            // The margin matches the result grid's margin, so section text and live values line up
            // on the same left edge.
            var grid = new Grid
            {
                RowSpacing = 3,
                Margin = new OnIdiom<Thickness> { Tablet = new Thickness(17, 10, 17, 5), Phone = new Thickness(12, 10, 12, 5) }
            };
            // The caller's row places the whole section in the main grid: rows 1 to 3 are the Auto
            // rows between the header bar and the fixed 50-unit spacer row.
            Grid.SetRow(grid, row);
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            // Row 0 is the fixed 25-unit header row, so contentRows counts it: a value of 3 gives
            // one header row plus two Auto rows for bullets at rows 1 and 2.
            for (int i = 1; i < contentRows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            return grid;
        }

        private Label CreateSectionHeader(string text)
        {
            var label = new Label
            {
                Text = text,
                Style = (Style)FindResource("labelStyleHS"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            // The header always takes row 0, the fixed 25-unit row that CreateSectionGrid adds
            // first.
            Grid.SetRow(label, 0);
            return label;
        }

        private Grid CreateBulletGrid(int row, string text)
        {
            var grid = new Grid { ColumnSpacing = 5 };
            // Callers pass rows from 1 upward, because row 0 of each section grid holds the
            // section header.
            Grid.SetRow(grid, row);
            // The fixed 10-unit first column holds the dash so wrapped bullet text stays aligned
            // in the star column.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var bullet = new Label
            {
                Text = " - ",
                Style = (Style)FindResource("labelStyleHS"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(bullet, 0);
            grid.Children.Add(bullet);

            var textLabel = new Label
            {
                Text = text,
                Style = (Style)FindResource("labelStyleHS")
            };
            Grid.SetColumn(textLabel, 1);
            grid.Children.Add(textLabel);

            return grid;
        }

        private static Label CreateValueLabel(int row)
        {
            // Each value label only takes its row here; the caller adds it to the grid.
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            // Rows 0 to 4 are the result grid's five Auto rows. Rows 5 and 6 use star height and
            // hold txtMessage and btnStop.
            Grid.SetRow(label, row);
            return label;
        }
    }
}
