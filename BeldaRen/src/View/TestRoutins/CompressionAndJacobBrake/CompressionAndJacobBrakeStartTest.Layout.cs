/*
 * Builds the start-test page in code. The layout has a red header with back, title, exit and two
 * bound user labels, and a scrollable white body with Info and Action instruction sections and
 * three action buttons. InitializeComponent creates the fields and wires the click handlers, so it
 * must run before the constructor sets txtTitle. The helper factories place each element by
 * setting its grid row or column. Sizes come from ByIdiom, and colours and styles come from
 * application resources.
 */
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Views;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Style = Xamarin.Forms.Style;

namespace BeldaRen.View.TestRoutins.CompressionAndJacobBrake
{
    public partial class CompressionAndJacobBrakeStartTest : BasePage
    {
        /// <summary>
        /// These fields are assigned only in InitializeComponent, so they stay null until it has
        /// run.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_exit;
        private ButtonText BtnTestDrive;
        private ButtonText BtnStationaryTestBPD;
        private ButtonText BtnBigDosingTestCB;

        public CompressionAndJacobBrakeStartTest()
        {
          
            InitializeComponent();
            txtTitle.Text = "Compression/Jacob Brake Test";
        }

        /// <summary>
        /// Resources.Add throws on a duplicate key, so this can run only once per page instance.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = GetResource<Color>("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Resources.Add("inverter", new NegateBooleanConverter());

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ByIdiom(57, 64)) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid { ColumnSpacing = 3, BackgroundColor = GetResource<Color>("RedColor") };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var btnBack = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = GetResource<Color>("RedColor")
            };
            Grid.SetRow(btnBack, 0);
            btnBack.Clicked += BtnBackClicked;
            headerGrid.Children.Add(btnBack);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Compression/Jacob Brake Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = ByIdiom(16, 18)
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = GetResource<Color>("RedColor")
            };
            Grid.SetColumn(btn_exit, 2);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0, Margin = new Thickness(0, 0, 5, 0) };
            Grid.SetColumn(userGrid, 3);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.Children.Add(CreateUserLabel(0, TextAlignment.End, "UserId"));
            userGrid.Children.Add(CreateUserLabel(1, TextAlignment.Start, "ChessisId"));
            headerGrid.Children.Add(userGrid);

            mainGrid.Children.Add(headerGrid);

            var contentGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 15,
                Padding = new Thickness(15)
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ByIdiom(45, 55)) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ByIdiom(45, 55)) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ByIdiom(45, 55)) });

            var infoGrid = CreateSectionGrid(0, 3);
            infoGrid.Children.Add(CreateHeading("Info"));
            infoGrid.Children.Add(CreateStep(1, "Start the test."));
            infoGrid.Children.Add(CreateStep(2, "Wait until test has completed (Engine at idle rpm)."));
            contentGrid.Children.Add(infoGrid);

            var actionGrid = CreateSectionGrid(1, 6);
            actionGrid.Children.Add(CreateHeading("Action"));
            var lblPerform = new Label
            {
                Text = "Perform the following during the test drive :",
                Style = GetResource<Style>("labelStyleHS"),
                FontSize = 18
            };
            Grid.SetRow(lblPerform, 1);
            actionGrid.Children.Add(lblPerform);
            actionGrid.Children.Add(CreateStep(2, "Put the retarder stalk in the position for the wanted braking power."));
            actionGrid.Children.Add(CreateStep(3, "Increase engine & vehicle speed as needed."));
            actionGrid.Children.Add(CreateStep(4, "Ensure the conditions for the engine oil temperature  and the air pressure are fulfilled."));
            actionGrid.Children.Add(CreateStep(5, "Release the Accelerator pedal."));
            contentGrid.Children.Add(actionGrid);

            BtnTestDrive = CreateActionButton(2, "Test drive");
            BtnTestDrive.Clicked += BtnTestDrive_Clicked;
            contentGrid.Children.Add(BtnTestDrive);

            BtnStationaryTestBPD = CreateActionButton(3, "Stationary Test – Back Pressure device (Engine not running)");
            BtnStationaryTestBPD.Clicked += BtnStationaryTestBPD_Clicked;
            contentGrid.Children.Add(BtnStationaryTestBPD);

            BtnBigDosingTestCB = CreateActionButton(4, "Stationary Test – Compression Brake (Engine Running)");
            BtnBigDosingTestCB.Clicked += BtnBigDosingTestCB_Clicked;
            contentGrid.Children.Add(BtnBigDosingTestCB);

            var scroll = new ScrollView { Content = contentGrid };
            Grid.SetRow(scroll, 1);
            mainGrid.Children.Add(scroll);

            Content = mainGrid;
        }

        /// <summary>
        /// The path binds against the page's BindingContext; until one is set, the label stays
        /// empty.
        /// </summary>
        private static Label CreateUserLabel(int row, TextAlignment alignment, string path)
        {
            // The alignment is vertical. UserId gets End in row 0 and ChessisId gets Start in row
            // 1, so the two lines sit together near the middle of the header.
            var label = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = alignment,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = ByIdiom(12, 14)
            };
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, row);
            return label;
        }

        /// <summary>
        /// rowCount must cover the highest row used by the children, e.g. the Action section uses
        /// rows 0 to 5, so it passes 6.
        /// </summary>
        private static Grid CreateSectionGrid(int row, int rowCount)
        {
            var grid = new Grid { RowSpacing = 7 };
            Grid.SetRow(grid, row);
            for (int i = 0; i < rowCount; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            return grid;
        }

        /// <summary>
        /// Always row 0, so callers start their steps at row 1 or later.
        /// </summary>
        private static Label CreateHeading(string text)
        {
            var label = new Label
            {
                Text = text,
                Style = GetResource<Style>("labelStyleHS"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(label, 0);
            return label;
        }

        /// <summary>
        /// Each step is a three-column grid: an indent, a dash, and star-width text that takes the
        /// remaining width.
        /// </summary>
        private static Grid CreateStep(int row, string text)
        {
            var grid = new Grid { ColumnSpacing = 2 };
            Grid.SetRow(grid, row);
            // Column 0 holds nothing and only indents the dash by 10 units.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            // The dash column has a fixed width, so every step's text starts at the same x
            // position.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Start alignment keeps the dash beside the first line when a long description wraps
            // onto several lines.
            var dash = new Label
            {
                Text = "-",
                Style = GetResource<Style>("labelStyleHS"),
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(dash, 1);
            grid.Children.Add(dash);

            var description = new Label
            {
                Text = text,
                Style = GetResource<Style>("labelStyleHS")
            };
            Grid.SetColumn(description, 2);
            grid.Children.Add(description);

            return grid;
        }

        /// <summary>
        /// Row indexes 2 to 4 map to the three fixed-height rows of the content grid.
        /// </summary>
        private static ButtonText CreateActionButton(int row, string text)
        {
            var button = new ButtonText
            {
                Text = text,
                Style = GetResource<Style>("BlueBtnStyle")
            };
            Grid.SetRow(button, row);
            return button;
        }

        /// <summary>
        /// Unset idioms such as Desktop fall back to the OnIdiom default, so they get 0 here, which
        /// would collapse rows sized with this.
        /// </summary>
        private static double ByIdiom(double phone, double tablet)
        {
            // The implicit conversion from OnIdiom<double> picks the value for the current
            // Device.Idiom. For example, ByIdiom(57, 64) gives 57 on a phone and 64 on a tablet.
            return new OnIdiom<double> { Phone = phone, Tablet = tablet };
        }

        /// <summary>
        /// Needs Application.Current to be set; a missing key or a resource of another type throws
        /// instead of returning a default.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
