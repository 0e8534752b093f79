/*
 * InitializeComponent assembles the page in code. It calls AddEntryCell twenty times for the form
 * and CreateHeaderInfoLabel twice for the header. FindStaticResource supplies every color, style
 * and control template from the application's resources. The entry fields it assigns are the state
 * later read by the handlers, and the back and continue buttons are wired to BackClicked and
 * btnContinue_Clicked before Content is set.
 */
using BeldaRen.Controls;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class AddParameterPage : BasePage
    {
        private const string CodePlaceholder = "Ex : P1E1L";
        private const string DescriptionPlaceholder = "ex : Engine speed";

        private Label txtTitle;
        /// <summary>
        /// Row N-1 of the form holds pid_N in column 0 and desc_N in column 1; for example, pid_3
        /// and desc_3 share grid row 2.
        /// </summary>
        private CustomEntry pid_1;
        private CustomEntry desc_1;
        private CustomEntry pid_2;
        private CustomEntry desc_2;
        private CustomEntry pid_3;
        private CustomEntry desc_3;
        private CustomEntry pid_4;
        private CustomEntry desc_4;
        private CustomEntry pid_5;
        private CustomEntry desc_5;
        private CustomEntry pid_6;
        private CustomEntry desc_6;
        private CustomEntry pid_7;
        private CustomEntry desc_7;
        private CustomEntry pid_8;
        private CustomEntry desc_8;
        private CustomEntry pid_9;
        private CustomEntry desc_9;
        private CustomEntry pid_10;
        private CustomEntry desc_10;
        private ButtonText btnContinue;

        /// <summary>
        /// Builds the page in code: header row, scrollable form of ten code/description rows, and a
        /// continue button. The pid_N and desc_N fields must be assigned here before any handler
        /// reads them.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)FindStaticResource("BgColor");
            ControlTemplate = (ControlTemplate)FindStaticResource("TestLoader");
            Title = "Write Patameter";
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 5)
            };
            root.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });

            // Header bar
            var header = new Grid { BackgroundColor = (Color)FindStaticResource("RedColor") };
            Grid.SetRow(header, 0);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)FindStaticResource("RedColor")
            };
            backButton.Clicked += BackClicked;
            header.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Add Parameter",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            header.Children.Add(txtTitle);

            var userInfo = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userInfo, 2);
            userInfo.RowDefinitions.Add(new RowDefinition());
            userInfo.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = CreateHeaderInfoLabel(TextAlignment.End, "UserId");
            Grid.SetRow(userIdLabel, 0);
            userInfo.Children.Add(userIdLabel);

            var chassisLabel = CreateHeaderInfoLabel(TextAlignment.Start, "ChessisId");
            Grid.SetRow(chassisLabel, 1);
            userInfo.Children.Add(chassisLabel);

            header.Children.Add(userInfo);
            root.Children.Add(header);

            // Parameter entry form
            var scroll = new ScrollView();
            Grid.SetRow(scroll, 1);

            var form = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            for (int row = 0; row < 10; row++)
            {
                form.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
            }
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 90, Tablet = 90 } });
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            pid_1 = AddEntryCell(form, 0, 0, CodePlaceholder);
            desc_1 = AddEntryCell(form, 0, 1, DescriptionPlaceholder);
            pid_2 = AddEntryCell(form, 1, 0, CodePlaceholder);
            desc_2 = AddEntryCell(form, 1, 1, DescriptionPlaceholder);
            pid_3 = AddEntryCell(form, 2, 0, CodePlaceholder);
            desc_3 = AddEntryCell(form, 2, 1, DescriptionPlaceholder);
            pid_4 = AddEntryCell(form, 3, 0, CodePlaceholder);
            desc_4 = AddEntryCell(form, 3, 1, DescriptionPlaceholder);
            pid_5 = AddEntryCell(form, 4, 0, CodePlaceholder);
            desc_5 = AddEntryCell(form, 4, 1, DescriptionPlaceholder);
            pid_6 = AddEntryCell(form, 5, 0, CodePlaceholder);
            desc_6 = AddEntryCell(form, 5, 1, DescriptionPlaceholder);
            pid_7 = AddEntryCell(form, 6, 0, CodePlaceholder);
            desc_7 = AddEntryCell(form, 6, 1, DescriptionPlaceholder);
            pid_8 = AddEntryCell(form, 7, 0, CodePlaceholder);
            desc_8 = AddEntryCell(form, 7, 1, DescriptionPlaceholder);
            pid_9 = AddEntryCell(form, 8, 0, CodePlaceholder);
            desc_9 = AddEntryCell(form, 8, 1, DescriptionPlaceholder);
            pid_10 = AddEntryCell(form, 9, 0, CodePlaceholder);
            desc_10 = AddEntryCell(form, 9, 1, DescriptionPlaceholder);

            scroll.Content = form;
            root.Children.Add(scroll);

            // Continue button
            btnContinue = new ButtonText { Text = "Continue" };
            Grid.SetRow(btnContinue, 2);
            btnContinue.Clicked += btnContinue_Clicked;
            btnContinue.Style = (Style)FindStaticResource("BlueBtnStyle");
            btnContinue.Margin = new Thickness(10, 0, 10, 0);
            root.Children.Add(btnContinue);

            Content = root;
        }

        /// <summary>
        /// In the header's two-row info grid, the upper label is aligned to the end and the lower
        /// to the start, so the two lines meet at the middle of the bar.
        /// </summary>
        private static Label CreateHeaderInfoLabel(TextAlignment verticalAlignment, string bindingPath)
        {
            var label = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = verticalAlignment,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 11, Tablet = 12 }
            };
            // Binds to the page's BindingContext, so the text stays empty until a context exposing
            // this path is set.
            label.SetBinding(Label.TextProperty, bindingPath);
            return label;
        }

        /// <summary>
        /// Wraps one entry in its own grid cell at the given row and column, adds that cell to
        /// form, and returns the entry so the caller can keep it in a field.
        /// </summary>
        private static CustomEntry AddEntryCell(Grid form, int row, int column, string placeholder)
        {
            // The red cell shows through the entry's 1-unit margin as a border.
            var cell = new Grid { BackgroundColor = Color.Red };
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);

            var entry = new CustomEntry
            {
                Placeholder = placeholder,
                Style = (Style)FindStaticResource("entryStyle"),
                Margin = new Thickness(1)
            };
            cell.Children.Add(entry);
            form.Children.Add(cell);
            return entry;
        }

        /// <summary>
        /// Static so the static helpers can use it too. Callers cast the result, so a resource of
        /// another type fails at the cast with InvalidCastException.
        /// </summary>
        private static object FindStaticResource(string key)
        {
            // Throws KeyNotFoundException if the key is missing from application resources.
            return Application.Current.Resources[key];
        }
    }
}
