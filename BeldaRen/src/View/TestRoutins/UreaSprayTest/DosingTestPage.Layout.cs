// ****************************************************************
//  Description :class used for showing the Dosing Test page with the SCR system tests
// ****************************************************************
namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    #region USING DIRECTIVES
    using BeldaRen.Controls;
    using BeldaRen.ViewModels;
    using BeldaRen.Views;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Reactive;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity;
    #endregion
    public partial class DosingTestPage : BasePage
    {
        private Label txtTitle;
        private ImageButton btn_exit;
        /// <summary>
        /// Sits under the "Spray Test" heading and starts the "Small" routine.
        /// </summary>
        private ButtonText BtnSCRPressureBuildUp;
        /// <summary>
        /// Sits under the "Small Dosing Test" heading and starts the "Large" routine, which
        /// ResultPage limits to 49–60 ml.
        /// </summary>
        private ButtonText BtnSmallDosingTest;
        /// <summary>
        /// Sits under the "Big Dosing Test" heading and starts the "Big" routine, which ResultPage
        /// limits to 198–242 ml.
        /// </summary>
        private ButtonText BtnLargeDosingTest;
        private ButtonText BtnExitInducementModeTest;

        #region CONSTRUCTOR
        /// <summary>
        /// Only builds the layout; the constructor that takes a scheduler, routine and node also
        /// sets those fields and subscribes to "StopRoutine".
        /// </summary>
        public DosingTestPage()
        {
            // Builds the whole page in code. The header labels bind to UserId and ChessisId, so
            // the BindingContext must expose those names or the labels stay empty.
            InitializeComponent();
        }
        #endregion
        #region INITIALIZE COMPONENT
        /// <summary>
        /// Builds the page: header bar with user and chassis details and the four SCR system tests
        /// </summary>
        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            Label SectionTitle(string text) => new Label
            {
                Text = text,
                Style = Resource<Style>("labelStyleHS"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };

            Grid BulletLine(string text, double? columnSpacing = null)
            {
                var line = new Grid();
                if (columnSpacing.HasValue)
                {
                    line.ColumnSpacing = columnSpacing.Value;
                }
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7) });
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                line.Children.Add(new Label { Text = "-", Style = Resource<Style>("labelStyleHS"), VerticalTextAlignment = TextAlignment.Start }, 0, 0);
                line.Children.Add(new Label { Text = text, Style = Resource<Style>("labelStyleHS") }, 1, 0);
                return line;
            }

            Grid Section(int autoRows)
            {
                var section = new Grid { RowSpacing = 7 };
                for (int row = 0; row < autoRows; row++)
                {
                    section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                section.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
                return section;
            }

            ButtonText StartButton(string text, EventHandler clicked)
            {
                var button = new ButtonText { Text = text };
                button.Clicked += clicked;
                button.Style = Resource<Style>("BlueBtnStyle");
                return button;
            }

            BackgroundColor = Resource<Color>("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "SCR System Test";
            ControlTemplate = Resource<ControlTemplate>("DosingLoader");

            // Header bar
            var header = new Grid { ColumnSpacing = 3, BackgroundColor = Resource<Color>("RedColor") };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var backButton = new ImageButton { Source = "ic_back_arrow.png", Padding = new Thickness(10) };
            backButton.Clicked += BackClicked;
            backButton.BackgroundColor = Resource<Color>("RedColor");
            header.Children.Add(backButton, 0, 0);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "SCR System Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            header.Children.Add(txtTitle, 1, 0);

            btn_exit = new ImageButton { Source = "ic_exit.png", Padding = new Thickness(6) };
            btn_exit.Clicked += BtnExitClicked;
            btn_exit.BackgroundColor = Resource<Color>("RedColor");
            header.Children.Add(btn_exit, 2, 0);

            var userDetails = new Grid { RowSpacing = 0, Margin = new Thickness(0, 0, 5, 0) };
            userDetails.RowDefinitions.Add(new RowDefinition());
            userDetails.RowDefinitions.Add(new RowDefinition());
            var userIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userDetails.Children.Add(userIdLabel, 0, 0);
            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userDetails.Children.Add(chassisIdLabel, 0, 1);
            header.Children.Add(userDetails, 3, 0);

            // 1. SCR pressure build up test
            var pressureSection = Section(2);
            pressureSection.Children.Add(SectionTitle("1.  SCR Pressure Build Up Test."), 0, 0);
            var pressureLines = new Grid { RowSpacing = 7 };
            pressureLines.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pressureLines.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pressureLines.Children.Add(BulletLine("Purpose of the test to start up / build up the pressure without starting the engine"), 0, 0);
            pressureLines.Children.Add(BulletLine("Before starting the test monitor the pressure and make sure AdBlue pressure is near 0 kPa. The pressure should build up to approx. 900 kPa(130 psi)."), 0, 1);
            pressureSection.Children.Add(pressureLines, 0, 1);
            BtnSCRPressureBuildUp = StartButton("Start Test", BtnSCRPressureBuildUp_Clicked);
            pressureSection.Children.Add(BtnSCRPressureBuildUp, 0, 2);

            // 2. Spray test
            var spraySection = Section(2);
            spraySection.Children.Add(SectionTitle("2.  Spray Test."), 0, 0);
            spraySection.Children.Add(BulletLine("The Purpose of the test is to fill the lines with AdBlue solution and to activate the Dosing valve for a short period od time.", 2), 0, 1);
            BtnSmallDosingTest = StartButton("Start Test", BtnSmallDosingTest_Clicked);
            spraySection.Children.Add(BtnSmallDosingTest, 0, 2);

            // 3. Small dosing test
            var smallDosingSection = Section(3);
            smallDosingSection.Children.Add(SectionTitle("3. Small Dosing Test."), 0, 0);
            smallDosingSection.Children.Add(BulletLine("Start the test with container correctly positioned.", 2), 0, 1);
            smallDosingSection.Children.Add(BulletLine("Empty the container before the next test is performed", 2), 0, 2);
            BtnLargeDosingTest = StartButton("Start Test", BtnLargeDosingTest_Clicked);
            smallDosingSection.Children.Add(BtnLargeDosingTest, 0, 3);

            // 4. Big dosing test
            var bigDosingSection = Section(3);
            bigDosingSection.Children.Add(SectionTitle("4.  Big Dosing Test."), 0, 0);
            bigDosingSection.Children.Add(BulletLine("Start the test with container correctly positioned.", 2), 0, 1);
            bigDosingSection.Children.Add(BulletLine("Empty the container before the next test is performed", 2), 0, 2);
            BtnExitInducementModeTest = StartButton("Start test", BtnExitInducementModeTest_Clicked);
            bigDosingSection.Children.Add(BtnExitInducementModeTest, 0, 3);

            var tests = new Grid { RowSpacing = 30 };
            for (int row = 0; row < 4; row++)
            {
                tests.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            tests.Children.Add(pressureSection, 0, 0);
            tests.Children.Add(spraySection, 0, 1);
            tests.Children.Add(smallDosingSection, 0, 2);
            tests.Children.Add(bigDosingSection, 0, 3);

            var scroll = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Padding = new Thickness(10),
                Content = tests
            };

            var layout = new Grid { RowSpacing = 0 };
            layout.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layout.Children.Add(header, 0, 0);
            layout.Children.Add(scroll, 0, 1);

            Content = layout;
        }
        #endregion
        #region EVENT HANDLER
        #endregion
        #region BUTTON CLICK EVENT
        #endregion
    }
}
