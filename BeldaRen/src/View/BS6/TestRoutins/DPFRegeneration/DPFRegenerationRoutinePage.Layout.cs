/*
 * Builds the page's visual tree in code rather than from XAML. InitializeComponent sets the page
 * properties, registers the "inverter" converter in the page resources, and then stacks a header
 * row made by CreateHeader over a body row made by CreateBody. Both builders look up colors and
 * styles through GetStaticResource, which checks the page's own Resources before the
 * application's. CreateBody puts together the Purpose, Description, Note and Caution sections from
 * CreateSectionTitle and CreateBulletGrid. Button clicks are wired to handler methods of the
 * partial class, and the controls kept in fields stay null until InitializeComponent has run.
 */
using System;
using BeldaRen.Converters;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.DPFRegeneration
{
    /// <summary>
    /// DPF Regeneration Routine Page.
    /// </summary>
    public partial class DPFRegenerationRoutinePage : BasePage
    {
        /// <summary>
        /// These fields are assigned only inside CreateHeader and CreateBody. routineLabel gets a
        /// style here but no text.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Label routineLabel;
        private Label parameterMonitoringLabel;
        private Entry scalarValueEntry;
        private Button startRoutineButton;

        /// <summary>
        /// Adds "inverter" to Resources before CreateBody runs, because the entry binding in
        /// CreateBody fetches that key when it is built. If the key were added later, the lookup
        /// would return null and the binding would have no converter. The header row is 57 units
        /// tall on phones and 64 on tablets, and the body takes the remaining star row.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)GetStaticResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "DPF Regeneration Test";
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57d, Tablet = 64d } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            rootGrid.Children.Add(CreateHeader());
            rootGrid.Children.Add(CreateBody());

            Content = rootGrid;
        }

        /// <summary>
        /// Six columns left to right: back button (45), title (star), home (40), exit (40),
        /// user/chassis info (Auto) and a 10-unit right margin.
        /// </summary>
        private Grid CreateHeader()
        {
            // The cast unboxes to a Color struct, so a missing "RedColor" key makes
            // GetStaticResource return null and this cast throws.
            var redColor = (Color)GetStaticResource("RedColor");

            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = redColor
            };
            // Sets the row in rootGrid; InitializeComponent adds the header without setting a row
            // itself.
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
            backButton.Clicked += BackClicked;
            // No column is set, so the button lands in column 0, the 45-unit back-button slot.
            Grid.SetRow(backButton, 0);
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "DPF Regeneration Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16d, Tablet = 18d }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
            };
            btn_home.Clicked += BtnHomeClicked;
            Grid.SetColumn(btn_home, 2);
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = redColor
            };
            btn_exit.Clicked += BtnExitClicked;
            Grid.SetColumn(btn_exit, 3);
            headerGrid.Children.Add(btn_exit);

            // Two equal star rows. The user label aligns to the bottom of the top row and the
            // chassis label to the top of the bottom row, so the two lines meet at the middle of
            // the header.
            var infoGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(infoGrid, 4);
            infoGrid.RowDefinitions.Add(new RowDefinition());
            infoGrid.RowDefinitions.Add(new RowDefinition());

            var userLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12d, Tablet = 14d }
            };
            // Binding paths match property names exactly against the BindingContext inherited from
            // the page, so "UserId" and "ChessisId" must keep the source properties' spelling or
            // the labels stay empty.
            userLabel.SetBinding(Label.TextProperty, "UserId");
            Grid.SetRow(userLabel, 0);
            infoGrid.Children.Add(userLabel);

            var chassisLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12d, Tablet = 14d }
            };
            chassisLabel.SetBinding(Label.TextProperty, "ChessisId");
            Grid.SetRow(chassisLabel, 1);
            infoGrid.Children.Add(chassisLabel);

            headerGrid.Children.Add(infoGrid);

            return headerGrid;
        }

        /// <summary>
        /// A star row holds the scrollable content and a fixed row (45 on phones, 55 on tablets)
        /// keeps the Next button visible below it.
        /// </summary>
        private Grid CreateBody()
        {
            var bodyGrid = new Grid { Padding = new Thickness(10, 10, 10, 5) };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45d, Tablet = 55d } });

            // Row 0 (45 units) holds the routine label, rows 1 to 4 hold the Purpose, Description,
            // Note and Caution sections, and row 5 holds the entry.
            var contentGrid = new Grid { RowSpacing = 13 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            routineLabel = new Label
            {
                Style = (Style)GetStaticResource("labelStyleHS"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            Grid.SetRow(routineLabel, 0);
            contentGrid.Children.Add(routineLabel);

            // Purpose
            var purposeGrid = new Grid { RowSpacing = 0 };
            // Each section grid has a fixed title row at index 0, which is where
            // CreateSectionTitle places its label, followed by Auto rows that take bullets by the
            // index passed to CreateBulletGrid.
            Grid.SetRow(purposeGrid, 1);
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            purposeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            purposeGrid.Children.Add(CreateSectionTitle("Purpose"));
            parameterMonitoringLabel = new Label { Text = "Perform a service regeneration (SCR catalyst)" };
            purposeGrid.Children.Add(CreateBulletGrid(1, parameterMonitoringLabel));
            contentGrid.Children.Add(purposeGrid);

            // Description
            var descriptionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(descriptionGrid, 2);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            descriptionGrid.Children.Add(CreateSectionTitle("Description"));
            descriptionGrid.Children.Add(CreateBulletGrid(1, new Label
            {
                Text = "Under certain circumstances, the SCR catalyst may become loaded with AdBlue crystals. These deposits develop when the AdBlue is injected in cold duty cycles in which the SCR catalyst does not reach the proper temperature needed for chemical reaction."
            }));
            // The spaces around the bold span supply the word breaks, so the label reads
            // "approximately 30 - 90 minutes." with only the range in bold.
            var durationText = new FormattedString();
            durationText.Spans.Add(new Span { Text = "The regeneration will last for approximately" });
            durationText.Spans.Add(new Span { Text = " 30 - 90 ", FontAttributes = FontAttributes.Bold });
            durationText.Spans.Add(new Span { Text = "minutes." });
            descriptionGrid.Children.Add(CreateBulletGrid(2, new Label { FormattedText = durationText }));
            contentGrid.Children.Add(descriptionGrid);

            // Note
            var noteGrid = new Grid { RowSpacing = 3 };
            // The Note title row is 30 units high instead of 25, and it holds a nested grid with a
            // 20-unit icon column beside the title.
            Grid.SetRow(noteGrid, 3);
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            noteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var noteTitleGrid = new Grid();
            noteTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            noteTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var noteImage = new Image { Source = "ic_important" };
            Grid.SetColumn(noteImage, 0);
            noteTitleGrid.Children.Add(noteImage);
            var noteTitle = CreateSectionTitle("Note");
            // CreateSectionTitle sets only the row, so the column here places the title next to
            // the icon.
            Grid.SetColumn(noteTitle, 1);
            noteTitleGrid.Children.Add(noteTitle);
            noteGrid.Children.Add(noteTitleGrid);
            noteGrid.Children.Add(CreateBulletGrid(1, new Label
            {
                Text = "This operation should only be used when referred by service information, Guided Diagnostics or Technical Support."
            }));
            contentGrid.Children.Add(noteGrid);

            // Caution
            var cautionGrid = new Grid { RowSpacing = 3 };
            Grid.SetRow(cautionGrid, 4);
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cautionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cautionGrid.Children.Add(CreateSectionTitle("Caution"));
            cautionGrid.Children.Add(CreateBulletGrid(1, new Label
            {
                Text = "Ensure that the vehicle is in a suitable place outdoors. The exhaust outlet must not be directed towards anything that could be damaged by high temperature."
            }));
            cautionGrid.Children.Add(CreateBulletGrid(2, new Label
            {
                Text = "The process can be stopped at any point by selecting the stop button."
            }));
            contentGrid.Children.Add(cautionGrid);

            // The entry starts hidden. Its IsEnabled follows the "Working" property of the
            // BindingContext after passing through the "inverter" converter.
            scalarValueEntry = new Entry
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };
            scalarValueEntry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("Working", converter: (IValueConverter)GetStaticResource("inverter")));
            Grid.SetRow(scalarValueEntry, 5);
            contentGrid.Children.Add(scalarValueEntry);

            // The sections can be taller than the star row, so they scroll while the button row
            // stays fixed below.
            var scrollView = new ScrollView { Content = contentGrid };
            Grid.SetRow(scrollView, 0);
            bodyGrid.Children.Add(scrollView);

            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 1);
            startRoutineButton = new Button
            {
                Text = "Next",
                Style = (Style)GetStaticResource("BlueBtnStyle")
            };
            startRoutineButton.Clicked += startRoutineButton_Clicked;
            buttonGrid.Children.Add(startRoutineButton);
            bodyGrid.Children.Add(buttonGrid);

            return bodyGrid;
        }

        /// <summary>
        /// Puts the label at row 0 of whatever grid it is added to and applies the shared
        /// "labelStyleHS" style at size 16, bold.
        /// </summary>
        private Label CreateSectionTitle(string text)
        {
            var label = new Label
            {
                Text = text,
                Style = (Style)GetStaticResource("labelStyleHS"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(label, 0);
            return label;
        }

        /// <summary>
        /// The row argument is the index in the parent section grid, and row 0 is left for the
        /// title. The dash sits in a 10-unit column with 5 units of spacing before the text. Any
        /// Style the caller set on textLabel is replaced with "labelStyleHS", while its Text or
        /// FormattedText is kept.
        /// </summary>
        private Grid CreateBulletGrid(int row, Label textLabel)
        {
            var grid = new Grid { ColumnSpacing = 5 };
            Grid.SetRow(grid, row);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dashLabel = new Label
            {
                Text = " - ",
                Style = (Style)GetStaticResource("labelStyleHS"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(dashLabel, 0);
            grid.Children.Add(dashLabel);

            textLabel.Style = (Style)GetStaticResource("labelStyleHS");
            Grid.SetColumn(textLabel, 1);
            grid.Children.Add(textLabel);

            return grid;
        }

        /// <summary>
        /// The page dictionary wins over the application dictionary when both have the key. The
        /// method returns null when neither has it, which is harmless for Style casts but throws
        /// when the caller unboxes a Color.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            object appValue = null;
            // When there is no current application or it has no resource dictionary, the call is
            // skipped and appValue stays null.
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }
    }
}
