/*
 * Builds in code a page that explains a pressure release valve reset to the technician and lets
 * them start it. InitializeComponent lays out a red header with back, home and exit buttons and
 * bound user and chassis labels. Below it is a scrollable body of purpose, component, note and
 * warning sections made by the static label and bullet helpers. Pressing Next opens the shared
 * start popup with the "pressurerelief" key, and a message under that key from the popup type
 * makes the page push the precondition page with the objects it received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BeldaRen.Converters;
using BeldaRen.Factory;
using BeldaRen.Models;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.BS6.TestRoutins.BtnPressureRelieveVolveReset
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    public partial class BtnPressureRelieveVolveReset : BeldaRen.Views.BasePage
    {
        /// <summary>
        /// All control fields are assigned while InitializeComponent builds the tree, so they are
        /// null before it runs.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Label routineLabel;
        private Label parameterMonitoringLabel;
        private Entry scalarValueEntry;
        private Button startRoutineButton;

        /// <summary>
        /// These are kept only to hand on to the precondition page when the popup message arrives.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        private readonly Routine routine;
        private readonly Node node;
        private readonly List<Parameter> _products_list;

        public BtnPressureRelieveVolveReset(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user, List<Parameter> products_list, string ecuName)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // InitializeComponent builds the whole view tree in code, so the named controls exist
            // only after this call.
            InitializeComponent();
            activityScheduler = _activityScheduler;
            routine = _routine;
            node = _node;
            _products_list = products_list;
            // The start popup answers with its routine key once the technician starts the reset.
            MessagingCenter.Subscribe<EOL.StartEOL.ffStartEOLPopUp>(this, "pressurerelief", async sender =>
                await Navigation.PushAsync(new PressureReleaseVolvePreCondition(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, _products_list)));

            // The navigation bar and title settings repeat what InitializeComponent already
            // applied.
            NavigationPage.SetHasNavigationBar(this, false);

            Title = "Pressure Release Valve Reset";
            // The indexer replaces the converter that InitializeComponent added under the same
            // key. The Entry's binding already captured the earlier instance, so the replacement
            // does not affect it.
            this.Resources["inverter"] = new NegateBooleanConverter();
        }

        /// <summary>
        /// Looked up on every access, so "labelStyleHS" must exist in the application resources
        /// before any label is built.
        /// </summary>
        private static Style LabelStyle => (Style)Application.Current.Resources["labelStyleHS"];

        /// <summary>
        /// Root grid row 0 is the header, 64 units tall on tablets and 57 otherwise. Row 1 holds
        /// the scrolling content above a fixed Next button row. UserId, ChessisId and Working bind
        /// against the page's BindingContext. The hidden Entry is enabled only while Working is
        /// false, through the negating converter.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)Application.Current.Resources["BgColor"];
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "Pressure Release Valve Reset";
            Resources.Add("inverter", new NegateBooleanConverter());

            var redColor = (Color)Application.Current.Resources["RedColor"];
            bool isTablet = Device.Idiom == TargetIdiom.Tablet;

            var rootGrid = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = isTablet ? 64 : 57 });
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

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = redColor
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Pressure Release Valve Reset",
                FontAttributes = FontAttributes.Bold,
                FontSize = isTablet ? 18 : 16
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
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
                FontSize = isTablet ? 14 : 12
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(userIdLabel);

            var chassisLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = isTablet ? 14 : 12
            };
            Grid.SetRow(chassisLabel, 1);
            chassisLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Body
            var bodyGrid = new Grid { Padding = new Thickness(10, 10, 10, 5) };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = isTablet ? 55 : 45 });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);

            var contentGrid = new Grid { RowSpacing = 13 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            routineLabel = new Label
            {
                Style = LabelStyle,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            Grid.SetRow(routineLabel, 0);
            contentGrid.Children.Add(routineLabel);

            // Purpose
            var purposeGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(purposeGrid, 1);
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            purposeGrid.Children.Add(CreateHeadingLabel("Purpose"));
            parameterMonitoringLabel = CreateTextLabel("Only perform the reset function after below components are replaced or serviced.");
            purposeGrid.Children.Add(CreateBulletGrid(1, parameterMonitoringLabel));
            contentGrid.Children.Add(purposeGrid);

            // Components
            var componentGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(componentGrid, 2);
            componentGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            componentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            componentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            componentGrid.Children.Add(CreateHeadingLabel("Component"));
            componentGrid.Children.Add(CreateBulletGrid(1, CreateTextLabel("Rail pressure sensor")));
            componentGrid.Children.Add(CreateBulletGrid(2, CreateTextLabel("Pressure release valve")));
            contentGrid.Children.Add(componentGrid);

            // Note
            var noteGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(noteGrid, 3);
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noteGrid.Children.Add(CreateHeadingLabel("Note"));
            noteGrid.Children.Add(CreateBulletGrid(1, CreateTextLabel("The reset is irreversible and incorrect use of this function may affect on component performance.")));
            contentGrid.Children.Add(noteGrid);

            // Warning
            var warningGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(warningGrid, 4);
            warningGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            warningGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var warningHeaderGrid = new Grid();
            warningHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            warningHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var warningImage = new Image { Source = "ic_important" };
            Grid.SetColumn(warningImage, 0);
            warningHeaderGrid.Children.Add(warningImage);
            var warningLabel = CreateHeadingLabel("Warning");
            Grid.SetColumn(warningLabel, 1);
            warningHeaderGrid.Children.Add(warningLabel);
            warningGrid.Children.Add(warningHeaderGrid);

            warningGrid.Children.Add(CreateBulletGrid(1, CreateTextLabel("Risk of component damage. Instruction must be followed in order to avoid damage.")));
            contentGrid.Children.Add(warningGrid);

            scalarValueEntry = new Entry
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(scalarValueEntry, 5);
            scalarValueEntry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("Working", converter: (IValueConverter)Resources["inverter"]));
            contentGrid.Children.Add(scalarValueEntry);

            scrollView.Content = contentGrid;
            bodyGrid.Children.Add(scrollView);

            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 1);
            startRoutineButton = new Button
            {
                Text = "Next",
                Style = (Style)Application.Current.Resources["BlueBtnStyle"]
            };
            startRoutineButton.Clicked += startRoutineButton_Clicked;
            buttonGrid.Children.Add(startRoutineButton);
            bodyGrid.Children.Add(buttonGrid);

            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        private static Label CreateHeadingLabel(string text)
        {
            var label = new Label
            {
                Text = text,
                Style = LabelStyle,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            // Headings always take row 0, which each section grid sizes at a fixed 25 or 30 units.
            Grid.SetRow(label, 0);
            return label;
        }

        private static Label CreateTextLabel(string text)
        {
            return new Label { Text = text, Style = LabelStyle };
        }

        /// <summary>
        /// The fixed 10-unit dash column leaves the star column to take the remaining width, so
        /// long text wraps inside it.
        /// </summary>
        private static Grid CreateBulletGrid(int row, Label textLabel)
        {
            var grid = new Grid { ColumnSpacing = 5 };
            // The row must already be defined by the caller's grid; bullets start at 1, below the
            // heading.
            Grid.SetRow(grid, row);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Start alignment keeps the dash level with the first line when the text wraps.
            var dashLabel = new Label
            {
                Text = " - ",
                Style = LabelStyle,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(dashLabel, 0);
            grid.Children.Add(dashLabel);

            Grid.SetColumn(textLabel, 1);
            grid.Children.Add(textLabel);
            return grid;
        }

        private async Task LoadRoutineDetails()
        {
            routineLabel.Style = (Style)Application.Current.Resources["labelStyleHS"];
            routineLabel.FontAttributes = FontAttributes.Bold;
            // This copies the style's own FontSize setter onto the label, replacing the 18 set
            // during the build. First throws when the style has no FontSize setter, and the cast
            // requires that setter's value to be a double.
            routineLabel.FontSize = (double)routineLabel.Style.Setters.First(setter => setter.Property == Label.FontSizeProperty).Value;

            parameterMonitoringLabel.Style = (Style)Application.Current.Resources["labelStyleHS"];
            scalarValueEntry.Style= (Style)Application.Current.Resources["labelStyleHS"];
        }

        /// <summary>
        /// Any exception from showing the popup is swallowed, so a failure leaves this page as it
        /// is with no message.
        /// </summary>
        async void startRoutineButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The "pressurerelief" key tells the shared popup which routine to run.
                await PopupNavigation.PushAsync(new EOL.StartEOL.ffStartEOLPopUp("pressurerelief"));
            }
            catch(Exception)
            {
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            // Back and exit both pop only this page.
            Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once (i = 1) and removes the page just beneath this one. With a
            // stack of A, B and this page, B is removed, and PopAsync then lands on A.
            for (int i = 1; i < 2; i++)
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.PopAsync();
        }

        async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
