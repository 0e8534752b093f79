/*
 * Builds the trip-data page in code instead of XAML. It makes every named control, registers each
 * in the page's name scope, and then nests them: a red header bar sits above a scrolling body with
 * collapsible Time, Fuel and Distance sections, followed by a Reset and Continue button row. Each
 * section is a header from CreateSectionHeader, then a ListView bound through ConfigureList to a
 * collection on the page's BindingContext. Rows are drawn by ListItemTemplate. Colours and styles
 * come from FindStaticResource, so those keys must exist in page or application resources.
 */
using System;
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.ServiceTrip_OBDII {

    public partial class ServiceTrip_OBDII_Page : BasePage {
        /// <summary>
        /// The G1, G2 and G3 Add, Minus and MainGrid fields belong to the Time, Fuel and Distance
        /// sections, in that order.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_home;
        private ImageButton btn_exit;
        private Grid EmsView;
        private Image G1Add;
        private Image G1Minus;
        private Grid G1MainGrid;
        private ListView Time_List;
        private Image G2Add;
        private Image G2Minus;
        private Grid G2MainGrid;
        private ListView Fuel_List;
        private Image G3Add;
        private Image G3Minus;
        private Grid G3MainGrid;
        private ListView Distance_List;
        private ButtonText btnReset;
        private ButtonText BtnContinue;

        /// <summary>
        /// Controls are created and registered before any layout, so the name scope already holds
        /// every field when handlers run. EmsView uses rows 0, 3 and 6 for 30-high headers, rows 1,
        /// 4 and 7 for auto-height lists, and rows 2 and 5 as 20-high gaps.
        /// </summary>
        private void InitializeComponent() {
            txtTitle = new Label();
            btn_home = new ImageButton();
            btn_exit = new ImageButton();
            EmsView = new Grid();
            G1Add = new Image();
            G1Minus = new Image();
            G1MainGrid = new Grid();
            Time_List = new ListView();
            G2Add = new Image();
            G2Minus = new Image();
            G2MainGrid = new Grid();
            Fuel_List = new ListView();
            G3Add = new Image();
            G3Minus = new Image();
            G3MainGrid = new Grid();
            Distance_List = new ListView();
            btnReset = new ButtonText();
            BtnContinue = new ButtonText();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "txtTitle", txtTitle);
            RegisterElementName(nameScope, "btn_home", btn_home);
            RegisterElementName(nameScope, "btn_exit", btn_exit);
            RegisterElementName(nameScope, "EmsView", EmsView);
            RegisterElementName(nameScope, "G1Add", G1Add);
            RegisterElementName(nameScope, "G1Minus", G1Minus);
            RegisterElementName(nameScope, "G1MainGrid", G1MainGrid);
            RegisterElementName(nameScope, "Time_List", Time_List);
            RegisterElementName(nameScope, "G2Add", G2Add);
            RegisterElementName(nameScope, "G2Minus", G2Minus);
            RegisterElementName(nameScope, "G2MainGrid", G2MainGrid);
            RegisterElementName(nameScope, "Fuel_List", Fuel_List);
            RegisterElementName(nameScope, "G3Add", G3Add);
            RegisterElementName(nameScope, "G3Minus", G3Minus);
            RegisterElementName(nameScope, "G3MainGrid", G3MainGrid);
            RegisterElementName(nameScope, "Distance_List", Distance_List);
            RegisterElementName(nameScope, "btnReset", btnReset);
            RegisterElementName(nameScope, "BtnContinue", BtnContinue);

            BackgroundColor = (Color)FindStaticResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = (ControlTemplate)FindStaticResource("TestLoader");
            Title = "Life Of Vehicle";
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = ForIdiom<GridLength>(57, 64) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid { ColumnSpacing = 3 };
            Grid.SetRow(headerGrid, 0);
            headerGrid.BackgroundColor = (Color)FindStaticResource("RedColor");
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton();
            Grid.SetRow(backButton, 0);
            backButton.Source = "ic_back_arrow.png";
            backButton.Clicked += BtnBackClicked;
            backButton.Padding = new Thickness(10);
            backButton.BackgroundColor = (Color)FindStaticResource("RedColor");
            headerGrid.Children.Add(backButton);

            Grid.SetColumn(txtTitle, 1);
            txtTitle.TextColor = Color.White;
            txtTitle.VerticalTextAlignment = TextAlignment.Center;
            txtTitle.Text = "Trip Data";
            txtTitle.FontAttributes = FontAttributes.Bold;
            txtTitle.FontSize = ForIdiom(16d, 18d);
            headerGrid.Children.Add(txtTitle);

            Grid.SetColumn(btn_home, 2);
            btn_home.Source = "ic_home.png";
            btn_home.Padding = new Thickness(6);
            btn_home.Clicked += BtnHomeClicked;
            btn_home.BackgroundColor = (Color)FindStaticResource("RedColor");
            headerGrid.Children.Add(btn_home);

            Grid.SetColumn(btn_exit, 3);
            btn_exit.Source = "ic_exit.png";
            btn_exit.Padding = new Thickness(6);
            btn_exit.Clicked += BtnExitClicked;
            btn_exit.BackgroundColor = (Color)FindStaticResource("RedColor");
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 4);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label();
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.TextColor = Color.White;
            userIdLabel.VerticalTextAlignment = TextAlignment.End;
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userIdLabel.FontAttributes = FontAttributes.Bold;
            userIdLabel.LineBreakMode = LineBreakMode.TailTruncation;
            userIdLabel.FontSize = ForIdiom(12d, 14d);
            userGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label();
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.TextColor = Color.White;
            chassisIdLabel.VerticalTextAlignment = TextAlignment.Start;
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            chassisIdLabel.FontAttributes = FontAttributes.Bold;
            chassisIdLabel.LineBreakMode = LineBreakMode.TailTruncation;
            chassisIdLabel.FontSize = ForIdiom(12d, 14d);
            userGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Page body
            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            contentGrid.Padding = new Thickness(10);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = ForIdiom<GridLength>(48, 58) });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);
            scrollView.InputTransparent = false;
            scrollView.VerticalOptions = LayoutOptions.Fill;

            Grid.SetRow(EmsView, 1);
            EmsView.IsVisible = true;
            EmsView.RowSpacing = 0;
            EmsView.Padding = new Thickness(2, 15, 10, 0);
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 20 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = 30 });
            EmsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Time section
            EmsView.Children.Add(CreateSectionHeader(0, G1Add, G1Minus, G1Icon_Tapped, "Time"));

            var timeListGrid = CreateSectionListGrid(1);
            ConfigureList(Time_List, "TimeList", TimeList_ItemTapped);
            var timeTemplate = new DataTemplate();
            var timeTemplateLoader = new ListItemTemplate {
                parentValues = new object[] { timeTemplate, Time_List, G1MainGrid, timeListGrid, EmsView, scrollView, contentGrid, rootGrid, this },
                root = this
            };
            ((IDataTemplate)timeTemplate).LoadTemplate = timeTemplateLoader.LoadDataTemplate;
            Time_List.ItemTemplate = timeTemplate;
            G1MainGrid.Children.Add(Time_List);
            timeListGrid.Children.Add(G1MainGrid);
            EmsView.Children.Add(timeListGrid);

            // Fuel section
            EmsView.Children.Add(CreateSectionHeader(3, G2Add, G2Minus, G2Icon_Tapped, "Fuel"));

            var fuelListGrid = CreateSectionListGrid(4);
            G2MainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            ConfigureList(Fuel_List, "FuelList", FuelList_ItemTapped);
            var fuelTemplate = new DataTemplate();
            var fuelTemplateLoader = new ListItemTemplate {
                parentValues = new object[] { fuelTemplate, Fuel_List, G2MainGrid, fuelListGrid, EmsView, scrollView, contentGrid, rootGrid, this },
                root = this
            };
            ((IDataTemplate)fuelTemplate).LoadTemplate = fuelTemplateLoader.LoadDataTemplate;
            Fuel_List.ItemTemplate = fuelTemplate;
            G2MainGrid.Children.Add(Fuel_List);
            fuelListGrid.Children.Add(G2MainGrid);
            EmsView.Children.Add(fuelListGrid);

            // Distance section
            EmsView.Children.Add(CreateSectionHeader(6, G3Add, G3Minus, G3Icon_Tapped, "Distance"));

            var distanceListGrid = CreateSectionListGrid(7);
            G3MainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            ConfigureList(Distance_List, "DistanceList", DistanceList_ItemTapped);
            var distanceTemplate = new DataTemplate();
            var distanceTemplateLoader = new ListItemTemplate {
                parentValues = new object[] { distanceTemplate, Distance_List, G3MainGrid, distanceListGrid, EmsView, scrollView, contentGrid, rootGrid, this },
                root = this
            };
            ((IDataTemplate)distanceTemplate).LoadTemplate = distanceTemplateLoader.LoadDataTemplate;
            Distance_List.ItemTemplate = distanceTemplate;
            G3MainGrid.Children.Add(Distance_List);
            distanceListGrid.Children.Add(G3MainGrid);
            EmsView.Children.Add(distanceListGrid);

            scrollView.Content = EmsView;
            contentGrid.Children.Add(scrollView);

            // Bottom buttons
            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 1);
            buttonGrid.Padding = new Thickness(10, 0, 10, 5);
            buttonGrid.BackgroundColor = Color.White;
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());

            Grid.SetColumn(btnReset, 0);
            btnReset.Text = "Reset";
            btnReset.Clicked += btnReset_Clicked;
            btnReset.IsEnabled = true;
            btnReset.Style = (Style)FindStaticResource("BlueBtnStyle");
            buttonGrid.Children.Add(btnReset);

            Grid.SetColumn(BtnContinue, 1);
            BtnContinue.Text = "Continue";
            BtnContinue.Clicked += BtnContinue_Clicked;
            BtnContinue.Style = (Style)FindStaticResource("BlueBtnStyle");
            BtnContinue.VerticalOptions = LayoutOptions.End;
            buttonGrid.Children.Add(BtnContinue);

            contentGrid.Children.Add(buttonGrid);
            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// The tap handler sits on the icon cell's grid rather than on either image. A tap on
        /// whichever icon is showing therefore reaches it. The cell is 35 wide on phones and 45 on
        /// tablets.
        /// </summary>
        private Grid CreateSectionHeader(int row, Image addIcon, Image minusIcon, EventHandler iconTapped, string title) {
            var sectionGrid = new Grid();
            Grid.SetRow(sectionGrid, row);
            sectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = ForIdiom<GridLength>(35, 45) });
            sectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconGrid = new Grid();
            Grid.SetColumn(iconGrid, 0);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += iconTapped;
            iconGrid.GestureRecognizers.Add(tapGesture);

            // Each section starts collapsed, showing plus and hiding minus. Both images share one
            // cell, so the tap handler must keep exactly one of them visible.
            addIcon.Source = "ic_plus";
            addIcon.IsVisible = true;
            iconGrid.Children.Add(addIcon);

            minusIcon.Source = "ic_minus";
            minusIcon.IsVisible = false;
            iconGrid.Children.Add(minusIcon);

            sectionGrid.Children.Add(iconGrid);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Text = title;
            titleLabel.Style = (Style)FindStaticResource("labelStyleHS");
            titleLabel.FontAttributes = FontAttributes.Bold;
            sectionGrid.Children.Add(titleLabel);

            return sectionGrid;
        }

        /// <summary>
        /// The 25-unit left padding indents each list past the header's icon column.
        /// </summary>
        private static Grid CreateSectionListGrid(int row) {
            var listGrid = new Grid();
            Grid.SetRow(listGrid, row);
            listGrid.Padding = new Thickness(25, 0, 10, 0);
            return listGrid;
        }

        /// <summary>
        /// Each call adds another ItemTapped subscription. Configuring the same list twice would
        /// make the handler run twice per tap.
        /// </summary>
        private static void ConfigureList(ListView list, string itemsSourcePath, EventHandler<ItemTappedEventArgs> itemTapped) {
            // The binding path is resolved against the page's BindingContext, so it must match a
            // property name there.
            list.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            list.HasUnevenRows = true;
            list.SeparatorVisibility = SeparatorVisibility.Default;
            list.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            // Taps never reach the list, so the ItemTapped handler gets no touch input while this
            // stays set.
            list.InputTransparent = true;
            list.VerticalOptions = LayoutOptions.FillAndExpand;
            list.SeparatorColor = Color.FromRgb(125, 124, 124);
            list.ItemTapped += itemTapped;
        }

        /// <summary>
        /// Relies on the implicit conversion from OnIdiom&lt;T&gt; to T, which picks the tablet
        /// value on tablets and the phone value on every other idiom, such as desktop.
        /// </summary>
        private static T ForIdiom<T>(T phone, T tablet) {
            // For example, ForIdiom<GridLength>(57, 64) makes the header row 57 high on a phone
            // and 64 high on a tablet.
            return new OnIdiom<T> { Phone = phone, Tablet = tablet };
        }

        /// <summary>
        /// Page resources take priority over application resources. A key found in neither throws
        /// KeyNotFoundException from the application dictionary.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return value;
            }
            // Application.Current must already exist when the page is built, or this lookup cannot
            // run.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Keeps an existing StyleId and only fills it with the registered name when none is set.
        /// Registering the same name twice in one scope throws.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Loads the row template of the time, fuel and distance lists for a DataTemplate.
        /// </summary>
        private sealed class ListItemTemplate {
            internal object[] parentValues;
            internal ServiceTrip_OBDII_Page root;

            /// <summary>
            /// The DataTemplate calls this each time it needs a row view. Every row therefore gets
            /// fresh content from the page's CreateParameterItemTemplate.
            /// </summary>
            internal object LoadDataTemplate() {
                return root.CreateParameterItemTemplate().CreateContent();
            }
        }
    }
}
