/*
 * Builds the live parameter list page in code instead of XAML: a title bar with back, search and
 * exit controls, a connection-status row bound to InternetMode, an empty tab row, four hidden list
 * sections and a bottom bar. CreateListSection gives each list a header row and binds the list to
 * its own items path. Each list's row template calls back into the page's
 * CreateParameterItemTemplate. Continue is enabled only while Working is false, through the
 * negating converter.
 */
using BeldaRen.Controls;
using BeldaRen.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class ParameterListPage : BeldaRen.Views.BasePage
    {
        /// <summary>
        /// Assigned only inside InitializeComponent, so they stay null until it has run.
        /// </summary>
        private CustomEntry txtSearch;
        private Image imgClose;
        private ImageButton btn_exit;
        private Grid grd_tab;
        private Grid EmsView;
        private ListView ems_List;
        private Grid IecuView;
        private ListView iecu_List;
        private Grid AcmView;
        private ListView acm_List;
        private Grid TgwView;
        private ListView tgw_List;
        private ButtonText btnContinue;

        /// <summary>
        /// Builds the page in code; all four parameter sections start hidden, so one must be shown
        /// elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            var inverter = new NegateBooleanConverter();

            BackgroundColor = Resource<Color>("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = Resource<ControlTemplate>("TestLoader");
            Resources.Add("inverter", inverter);

            var mainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });

            // Title bar
            var titleBar = new Grid { BackgroundColor = Resource<Color>("RedColor") };
            Grid.SetRow(titleBar, 0);
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = Resource<Color>("RedColor")
            };
            backButton.Clicked += BackClicked;
            titleBar.Children.Add(backButton);

            var searchFrame = new Frame
            {
                CornerRadius = 24f,
                Padding = new Thickness(15, 0, 5, 0),
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(2), Tablet = new Thickness(7) }
            };
            Grid.SetColumn(searchFrame, 1);

            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            txtSearch = new CustomEntry
            {
                Placeholder = "Search",
                Style = Resource<Style>("entryStyle")
            };
            Grid.SetColumn(txtSearch, 0);
            txtSearch.TextChanged += txtSearch_TextChanged;
            searchGrid.Children.Add(txtSearch);

            imgClose = new Image
            {
                Source = "ic_close.png",
                Margin = new Thickness(9),
                IsVisible = false
            };
            Grid.SetColumn(imgClose, 1);
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += CloseClick;
            imgClose.GestureRecognizers.Add(closeTap);
            searchGrid.Children.Add(imgClose);

            searchFrame.Content = searchGrid;
            titleBar.Children.Add(searchFrame);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = Resource<Color>("RedColor")
            };
            Grid.SetColumn(btn_exit, 2);
            btn_exit.Clicked += BtnExitClicked;
            titleBar.Children.Add(btn_exit);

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

            titleBar.Children.Add(userGrid);
            mainGrid.Children.Add(titleBar);

            // Connection state
            var internetGrid = new Grid { BackgroundColor = Color.FromHex("#777777") };
            Grid.SetRow(internetGrid, 1);
            internetGrid.SetBinding(VisualElement.IsVisibleProperty, "InternetMode");

            var internetLabel = new Label
            {
                Margin = new Thickness(5),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };
            internetLabel.SetBinding(Label.TextProperty, "InternetStatus");
            internetGrid.Children.Add(internetLabel);
            mainGrid.Children.Add(internetGrid);

            // Tabs
            grd_tab = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                ColumnSpacing = 2
            };
            Grid.SetRow(grd_tab, 2);
            mainGrid.Children.Add(grd_tab);

            Grid CreateListSection(ListView list, string itemsSourcePath)
            {
                var section = new Grid { IsVisible = false, RowSpacing = 0 };
                Grid.SetRow(section, 3);
                section.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
                section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var header = new Grid
                {
                    BackgroundColor = Color.FromHex("#F1F1F1"),
                    Padding = new Thickness(10, 0, 10, 0)
                };
                Grid.SetRow(header, 0);
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 65, Tablet = 70 } });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 30, Tablet = 35 } });

                var idLabel = new Label
                {
                    Text = "ID",
                    Style = Resource<Style>("labelStyleHS"),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(idLabel, 0);
                header.Children.Add(idLabel);

                var descriptionLabel = new Label
                {
                    Text = "Description",
                    Style = Resource<Style>("labelStyleHS"),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(descriptionLabel, 1);
                header.Children.Add(descriptionLabel);

                var selection = new CheckBox
                {
                    Style = Resource<Style>("CheckBoxStyle"),
                    IsChecked = false
                };
                Grid.SetColumn(selection, 2);
                selection.CheckedChanged += Selection_CheckedChanged;
                header.Children.Add(selection);

                section.Children.Add(header);

                Grid.SetRow(list, 1);
                list.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
                list.HasUnevenRows = true;
                list.SeparatorVisibility = SeparatorVisibility.Default;
                list.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
                list.VerticalOptions = LayoutOptions.FillAndExpand;
                list.SeparatorColor = Color.FromHex("#7D7C7C");
                list.Margin = new Thickness(10, 0, 10, 0);

                return section;
            }

            // Engine parameters
            ems_List = new ListView();
            EmsView = CreateListSection(ems_List, "EMSList");
            var emsItemTemplate = new EmsItemTemplate { root = this };
            ems_List.ItemTemplate = new DataTemplate(emsItemTemplate.LoadDataTemplate);
            emsItemTemplate.parentValues = new object[] { ems_List.ItemTemplate, ems_List, EmsView, mainGrid, this };
            EmsView.Children.Add(ems_List);
            mainGrid.Children.Add(EmsView);

            // Instrument cluster parameters
            iecu_List = new ListView();
            IecuView = CreateListSection(iecu_List, "IecuList");
            var iecuItemTemplate = new IecuItemTemplate { root = this };
            iecu_List.ItemTemplate = new DataTemplate(iecuItemTemplate.LoadDataTemplate);
            iecuItemTemplate.parentValues = new object[] { iecu_List.ItemTemplate, iecu_List, IecuView, mainGrid, this };
            IecuView.Children.Add(iecu_List);
            mainGrid.Children.Add(IecuView);

            // Aftertreatment parameters
            acm_List = new ListView();
            AcmView = CreateListSection(acm_List, "ACMList");
            var acmItemTemplate = new AcmItemTemplate { root = this };
            acm_List.ItemTemplate = new DataTemplate(acmItemTemplate.LoadDataTemplate);
            acmItemTemplate.parentValues = new object[] { acm_List.ItemTemplate, acm_List, AcmView, mainGrid, this };
            AcmView.Children.Add(acm_List);
            mainGrid.Children.Add(AcmView);

            // Transmission parameters
            tgw_List = new ListView();
            TgwView = CreateListSection(tgw_List, "TGW2List");
            TgwView.HorizontalOptions = LayoutOptions.FillAndExpand;
            var tgwItemTemplate = new TgwItemTemplate { root = this };
            tgw_List.ItemTemplate = new DataTemplate(tgwItemTemplate.LoadDataTemplate);
            tgwItemTemplate.parentValues = new object[] { tgw_List.ItemTemplate, tgw_List, TgwView, mainGrid, this };
            TgwView.Children.Add(tgw_List);
            mainGrid.Children.Add(TgwView);

            // Bottom bar
            var bottomBar = new Grid
            {
                Padding = new Thickness(10, 2, 10, 0),
                BackgroundColor = Color.White
            };
            Grid.SetRow(bottomBar, 4);
            bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            btnContinue = new ButtonText
            {
                Text = "Continue",
                Margin = new Thickness(0),
                Style = Resource<Style>("BlueBtnStyle")
            };
            Grid.SetColumn(btnContinue, 0);
            btnContinue.Clicked += BtnContinue_Clicked;
            btnContinue.SetBinding(VisualElement.IsEnabledProperty, new Binding("Working", converter: inverter));
            bottomBar.Children.Add(btnContinue);

            var addImage = new Image
            {
                Source = "ic_add",
                Margin = new Thickness(-5)
            };
            Grid.SetColumn(addImage, 1);
            var addTap = new TapGestureRecognizer();
            addTap.Tapped += AddParameterClicked;
            addImage.GestureRecognizers.Add(addTap);
            bottomBar.Children.Add(addImage);

            mainGrid.Children.Add(bottomBar);

            Content = mainGrid;
        }

        /// <summary>
        /// Row template of the engine (EMS) list: one parameter row, as
        /// CreateParameterItemTemplate builds it.
        /// </summary>
        private sealed class EmsItemTemplate
        {
            /// <summary>
            /// Set after the DataTemplate exists, holding the template, list, section, main grid
            /// and page; LoadDataTemplate does not read it.
            /// </summary>
            internal object[] parentValues;

            internal ParameterListPage root;

            internal object LoadDataTemplate()
            {
                // A new template is built on every call, so each row gets its own views.
                return root.CreateParameterItemTemplate().CreateContent();
            }
        }

        /// <summary>
        /// Row template of the instrument cluster (IECU) list: one parameter row, as
        /// CreateParameterItemTemplate builds it.
        /// </summary>
        private sealed class IecuItemTemplate
        {
            internal object[] parentValues;

            internal ParameterListPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateParameterItemTemplate().CreateContent();
            }
        }

        /// <summary>
        /// Row template of the aftertreatment (ACM) list: one parameter row, as
        /// CreateParameterItemTemplate builds it.
        /// </summary>
        private sealed class AcmItemTemplate
        {
            internal object[] parentValues;

            internal ParameterListPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateParameterItemTemplate().CreateContent();
            }
        }

        /// <summary>
        /// Row template of the transmission (TGW2) list: one parameter row, as
        /// CreateParameterItemTemplate builds it.
        /// </summary>
        private sealed class TgwItemTemplate
        {
            /// <summary>
            /// Same layout as the other three row templates; only the list it serves differs.
            /// </summary>
            internal object[] parentValues;

            internal ParameterListPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateParameterItemTemplate().CreateContent();
            }
        }
    }
}
