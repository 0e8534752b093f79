/*
 * Builds the desulpherization routine page in code: a red header bar with back, home and exit
 * buttons beside user and chassis labels bound to UserId and ChessisId, a scrolling body of fixed
 * Purpose, Description, Important message and Caution texts, a hidden scalar entry and a Next
 * button. The constructor sets the user code, the shared manager and the title, then builds the
 * layout. The buttons are wired to handlers in the page's other partial part, whose constructor
 * fills the routine label and scalar entry after layout. Colours and styles come from page
 * resources first, then application resources.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Model;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.Desulpherization
{
    public partial class DesulpherizationRoutinePage : BasePage
    {
        /// <summary>
        /// Null when the page is created through the parameterless constructor.
        /// </summary>
        private DcTestRoutineSession currentSession;
        private Protocol currentProtocol;
        private TestRoutineManager checkpointManager = null;

        private string userName;

        /// <summary>
        /// These fields are assigned only inside InitializeComponent, so any code that touches
        /// them, such as setting routineLabel.Text, must run after it.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Label routineLabel;
        private Label parameterMonitoringLabel;
        private Entry scalarValueEntry;
        private ButtonText startRoutineButton;

        /// <summary>
        /// Chains to the main constructor with a null session and a null user code.
        /// </summary>
        public DesulpherizationRoutinePage() : this(null, null)
        {

        }

        /// <summary>
        /// Instantiate the page & component
        /// </summary>
        /// <param name="session">DcTestRoutineSession object </param>
        /// <param name="userCode">Login user code</param>
		public DesulpherizationRoutinePage(DcTestRoutineSession session, string userCode)
        {
            userName = userCode;
            // Takes the single shared instance, so every page holds the same manager.
            checkpointManager = TestRoutineManager.Instance;

            // InitializeComponent later assigns a fixed Title, so this key stays the title only
            // until layout runs.
            SetTitle("led_Routines");

            // userName and checkpointManager are set before layout is built; the session is only
            // stored after.
            InitializeComponent();

            currentSession = session;

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Sets the page title to the given text key
        /// </summary>
        /// <param name="key">Text key of the title</param>
        private void SetTitle(string key)
        {
            // The key is stored as the title text as it is, with no lookup.
            Title = key;
        }

        #region Layout

        /// <summary>
        /// Builds the page layout
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = GetPageResource<Color>("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "De-Sulpherization Test";
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = ByIdiom(57, 64) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            //Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = GetPageResource<Color>("RedColor")
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = GetPageResource<Color>("RedColor")
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Pre-Condition",
                FontAttributes = FontAttributes.Bold,
                FontSize = ByIdiom(16, 18)
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = GetPageResource<Color>("RedColor")
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = GetPageResource<Color>("RedColor")
            };
            Grid.SetColumn(btn_exit, 3);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(userGrid, 4);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var userLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = ByIdiom(12, 14)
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
                FontSize = ByIdiom(12, 14)
            };
            Grid.SetRow(chassisLabel, 1);
            chassisLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            //Body
            var bodyGrid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5)
            };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = ByIdiom(45, 55) });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);

            var contentGrid = new Grid { RowSpacing = 13 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            routineLabel = CreateHsLabel(null);
            Grid.SetRow(routineLabel, 0);
            routineLabel.FontAttributes = FontAttributes.Bold;
            routineLabel.FontSize = 18;
            contentGrid.Children.Add(routineLabel);

            //Purpose
            var purposeGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(purposeGrid, 1);
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            purposeGrid.Children.Add(CreateSectionHeader("Purpose"));
            parameterMonitoringLabel = CreateHsLabel("Perform a service regeneration (SCR catalyst)");
            purposeGrid.Children.Add(CreateBulletLine(1, parameterMonitoringLabel));
            contentGrid.Children.Add(purposeGrid);

            //Description
            var descriptionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(descriptionGrid, 2);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.Children.Add(CreateSectionHeader("Description"));
            descriptionGrid.Children.Add(CreateBulletLine(1, CreateHsLabel("Under certain circumstances, the SCR catalyst may become loaded with AdBlue crystals. These deposits develop when the AdBlue is injected in cold duty cycles in which the SCR catalyst does not reach the proper temperature needed for chemical reaction.")));

            var durationText = new FormattedString();
            durationText.Spans.Add(new Span { Text = "The regeneration will last for approximately" });
            durationText.Spans.Add(new Span { Text = " 30 - 90 ", FontAttributes = FontAttributes.Bold });
            durationText.Spans.Add(new Span { Text = "minutes." });
            var durationLabel = CreateHsLabel(null);
            durationLabel.FormattedText = durationText;
            descriptionGrid.Children.Add(CreateBulletLine(2, durationLabel));
            contentGrid.Children.Add(descriptionGrid);

            //Important message
            var importantGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(importantGrid, 3);
            importantGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            importantGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var importantHeaderGrid = new Grid();
            importantHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            importantHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var importantImage = new Image { Source = "ic_important" };
            Grid.SetColumn(importantImage, 0);
            importantHeaderGrid.Children.Add(importantImage);
            var importantLabel = CreateSectionHeader("Important message");
            Grid.SetColumn(importantLabel, 1);
            importantHeaderGrid.Children.Add(importantLabel);
            importantGrid.Children.Add(importantHeaderGrid);

            importantGrid.Children.Add(CreateBulletLine(1, CreateHsLabel("This operation should only be used when referred by service information, Guided Diagnostics or Technical Support.")));
            contentGrid.Children.Add(importantGrid);

            //Caution
            var cautionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(cautionGrid, 4);
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cautionGrid.Children.Add(CreateSectionHeader("Caution"));
            cautionGrid.Children.Add(CreateBulletLine(1, CreateHsLabel("Ensure that the vehicle is in a suitable place outdoors. The exhaust outlet must not be directed towards anything that could be damaged by high temperature.")));
            cautionGrid.Children.Add(CreateBulletLine(2, CreateHsLabel("The process can be stopped at any point by selecting the stop button.")));
            contentGrid.Children.Add(cautionGrid);

            scalarValueEntry = new Entry
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(scalarValueEntry, 5);
            scalarValueEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Working", converter: (IValueConverter)Resources["inverter"]));
            contentGrid.Children.Add(scalarValueEntry);

            scrollView.Content = contentGrid;
            bodyGrid.Children.Add(scrollView);

            //Button bar
            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 1);
            startRoutineButton = new ButtonText
            {
                Text = "Next",
                Style = GetPageResource<Style>("BlueBtnStyle")
            };
            startRoutineButton.Clicked += startRoutineButton_Clicked;
            buttonGrid.Children.Add(startRoutineButton);
            bodyGrid.Children.Add(buttonGrid);

            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Creates a label with the common HS label style
        /// </summary>
        /// <param name="text">Label text, null for none</param>
        private Label CreateHsLabel(string text)
        {
            var label = new Label
            {
                Style = GetPageResource<Style>("labelStyleHS")
            };
            // Null leaves the text unset so the style, or FormattedText assigned afterwards,
            // decides what is shown.
            if (text != null)
            {
                label.Text = text;
            }
            return label;
        }

        /// <summary>
        /// Creates a bold section heading
        /// </summary>
        /// <param name="text">Heading text</param>
        private Label CreateSectionHeader(string text)
        {
            var label = CreateHsLabel(text);
            // Headers always sit in row 0 of their section grid; bullet lines are placed from row
            // 1 upward.
            Grid.SetRow(label, 0);
            // These override the size and weight of the shared HS style, so headings at 16 sit
            // below the routine label at 18.
            label.FontSize = 16;
            label.FontAttributes = FontAttributes.Bold;
            return label;
        }

        /// <summary>
        /// Creates a bulleted line holding the given label
        /// </summary>
        /// <param name="row">Row in the section grid</param>
        /// <param name="textLabel">Label shown beside the bullet</param>
        private Grid CreateBulletLine(int row, Label textLabel)
        {
            // Column 0 is a fixed 10-unit slot for the dash and column 1 takes the remaining
            // width, so long text wraps inside column 1.
            var lineGrid = new Grid { ColumnSpacing = 5 };
            // The row is set on the line grid itself, so for example row 2 places this bullet
            // under the first bullet, below the header in row 0.
            Grid.SetRow(lineGrid, row);
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var bulletLabel = CreateHsLabel(" - ");
            Grid.SetColumn(bulletLabel, 0);
            // Keeps the dash beside the first line when the text wraps over several lines.
            bulletLabel.VerticalOptions = LayoutOptions.Start;
            lineGrid.Children.Add(bulletLabel);

            // The given label's column is overwritten, so callers need not set it.
            Grid.SetColumn(textLabel, 1);
            lineGrid.Children.Add(textLabel);

            return lineGrid;
        }

        /// <summary>
        /// Looks up a resource in the page and then in the application
        /// </summary>
        /// <param name="key">Resource key</param>
        private T GetPageResource<T>(string key)
        {
            // Page resources take precedence over application resources with the same key; a key
            // found in neither throws from the application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                // Keys added to the page's own Resources, such as inverter, are found here; the
                // cast throws if the value is not a T.
                return (T)value;
            }
            // The cast throws if the stored resource is not of type T.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Picks the value for the current device idiom
        /// </summary>
        private static double ByIdiom(double phone, double tablet)
        {
            // Any idiom other than Tablet, including desktop and TV, gets the phone value.
            return Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet ? tablet : phone;
        }

        #endregion

        #region Event Handlers


        #endregion
    }

}
