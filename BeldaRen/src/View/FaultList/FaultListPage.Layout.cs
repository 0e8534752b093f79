/*
 * Builds the fault list page's layout in code: a header with back, home and exit buttons and bound
 * user and chassis labels, a bar bound to InternetMode, a tab strip, four overlapping per-unit
 * fault views and a Fault Report button. Helper methods assemble each unit view from a bound
 * ListView, a "No DTC found" grid, a white cover grid and a Refresh and Clear row. OnAppearing
 * watches the progress bar's visibility and then calls Init on the binding context. That call
 * throws if the context is not a FaultListViewModel. Colors and styles come from GetResource.
 */
using BeldaRen.Controls;
using BeldaRen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BeldaRen.Views.BasePage
    {
        Label txtTitle;
        ImageButton btn_home;
        ImageButton btn_exit;
        Grid grd_tab;
        Grid EmsView;
        Grid grdEmsList;
        ListView EmsfaultList;
        Grid grdEmsSms;
        Grid grdEmsWhiteSpace;
        Grid IecuView;
        Grid grdIecuList;
        ListView IecufaultList;
        Grid IecuFaultSms;
        Grid grdIECUWhiteSpace;
        Grid AcmView;
        Grid grdAcmList;
        ListView AcmfaultList;
        Grid grdACMSms;
        Grid grdACMWhiteSpace;
        Grid Tgw2View;
        Grid grdTgw2List;
        ListView Tgw2faultList;
        Grid grdTgw2Sms;
        Grid grdTGW2WhiteSpace;
        ProgressBar pbConfig;
        Button BtnFault;
        Button btnDatalogging;

        protected override void OnAppearing()
        {
            // Removing the handler before adding it keeps exactly one subscription, even though
            // OnAppearing runs each time the page comes back into view.
            pbConfig.PropertyChanged -= PbConfig_PropertyChanged;
            pbConfig.PropertyChanged += PbConfig_PropertyChanged;
            if (pbConfig.IsVisible)
            {
                // If the bar is already visible when the page appears, no IsVisible change event
                // will fire, so the method is called directly here.
                ShowAnimationCompleted();
            }
            (BindingContext as FaultListViewModel).Init();
            base.OnAppearing();
        }

        void PbConfig_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to IsVisible matter here. All other property changes on pbConfig are
            // ignored.
            if (e.PropertyName == "IsVisible")
            {
                ShowAnimationCompleted();
            }
        }
        void ShowAnimationCompleted()
        {
           
        }

		void BtnExitClicked(object sender, System.EventArgs e)
        {
            try
            {
                Application.Current.Quit();

            }
            catch (Exception ex)
            {
                // A failed quit is only written to the console, and the page stays open.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Root rows are 0 for the header (57 on phones, 64 on tablets), 1 for the internet bar
        /// (auto), 2 for the tab strip (57 or 64), 3 for the overlapping unit views (star) and 4
        /// for the Fault Report button (auto, added last). Header columns are back (45), title
        /// (star), home (40), exit (40), user info (auto) and a 10-unit spacer. The back button
        /// sets no column, so it takes column 0.
        /// </summary>
        void InitializeComponent()
        {
            BackgroundColor = GetResource<Color>("BgColor");
            ControlTemplate = GetResource<ControlTemplate>("TestLoader");
            Title = "DTC's List";
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid { ColumnSpacing = 3, BackgroundColor = GetResource<Color>("RedColor") };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = GetResource<Color>("RedColor")
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "DTC's List",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_home = new ImageButton
            {
                Source = "ic_home.png",
                Padding = new Thickness(6),
                BackgroundColor = GetResource<Color>("RedColor")
            };
            Grid.SetColumn(btn_home, 2);
            btn_home.Clicked += BtnHomeClicked;
            headerGrid.Children.Add(btn_home);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = GetResource<Color>("RedColor")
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
                FontSize = new OnIdiom<double> { Phone = 11, Tablet = 12 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 11, Tablet = 12 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            var internetGrid = new Grid { BackgroundColor = Color.FromHex("#777777") };
            Grid.SetRow(internetGrid, 1);
            internetGrid.SetBinding(IsVisibleProperty, "InternetMode");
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
            rootGrid.Children.Add(internetGrid);

            grd_tab = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                ColumnSpacing = 2
            };
            Grid.SetRow(grd_tab, 2);
            rootGrid.Children.Add(grd_tab);

            EmsfaultList = CreateFaultList("EmsFaultList", new DataTemplate(LoadFaultItemTemplate));
            grdEmsSms = CreateNoFaultGrid();
            grdEmsWhiteSpace = CreateWhiteSpaceGrid();
            grdEmsList = CreateFaultListGrid(EmsfaultList, grdEmsSms, grdEmsWhiteSpace);
            grdEmsList.RowSpacing = 2;
            EmsView = CreateFaultView(grdEmsList);
            EmsView.RowSpacing = 2;
            rootGrid.Children.Add(EmsView);

            IecufaultList = CreateFaultList("IecuFaultList", new DataTemplate(LoadFaultItemTemplate));
            IecuFaultSms = CreateNoFaultGrid();
            grdIECUWhiteSpace = CreateWhiteSpaceGrid();
            grdIecuList = CreateFaultListGrid(IecufaultList, IecuFaultSms, grdIECUWhiteSpace);
            IecuView = CreateFaultView(grdIecuList);
            IecuView.RowSpacing = 2;
            rootGrid.Children.Add(IecuView);

            AcmfaultList = CreateFaultList("AcmFaultList", new DataTemplate(LoadFaultItemTemplate));
            grdACMSms = CreateNoFaultGrid();
            grdACMWhiteSpace = CreateWhiteSpaceGrid();
            grdAcmList = CreateFaultListGrid(AcmfaultList, grdACMSms, grdACMWhiteSpace);
            AcmView = CreateFaultView(grdAcmList);
            AcmView.RowSpacing = 2;
            rootGrid.Children.Add(AcmView);

            Tgw2faultList = CreateFaultList("Tgw2FaultList", new DataTemplate(LoadFaultItemTemplate));
            grdTgw2Sms = CreateNoFaultGrid();
            grdTGW2WhiteSpace = CreateWhiteSpaceGrid();
            grdTgw2List = CreateFaultListGrid(Tgw2faultList, grdTgw2Sms, grdTGW2WhiteSpace);
            Tgw2View = CreateFaultView(grdTgw2List);
            rootGrid.Children.Add(Tgw2View);

            pbConfig = new ProgressBar { IsVisible = false };
            // The fault report (GdClicked) of the vehicle, below the lists.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BtnFault = new Button { Text = "Fault Report", Style = GetResource<Style>("BlueBtnStyle"), Margin = new Thickness(10, 0, 10, 5) };
            Grid.SetRow(BtnFault, 4);
            BtnFault.Clicked += GdClicked;
            rootGrid.Children.Add(BtnFault);
            btnDatalogging = new Button();

            Content = rootGrid;
        }

        Grid CreateFaultView(Grid faultListGrid)
        {
            var grid = new Grid
            {
                Margin = new Thickness(10, 2, 10, 5),
                IsVisible = false
            };
            // All four unit views share row 3 and start hidden, so they overlap in the same space.
            // Which control unit is shown depends only on which view is made visible.
            Grid.SetRow(grid, 3);
            // The view holds only this one grid, so toggling the view's IsVisible shows or hides
            // the whole unit, its buttons included.
            grid.Children.Add(faultListGrid);
            return grid;
        }

        Grid CreateFaultListGrid(ListView faultList, Grid noFaultGrid, Grid whiteSpaceGrid)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The button row keeps a fixed height (45 on phones, 55 on tablets). The list row
            // takes all remaining space.
            grid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
            // The list, the "No DTC found" grid and the white-space grid all go in row 0 and stack
            // in the order added. The two grids start visible on top of the hidden list, so the
            // list is seen only once they are hidden.
            grid.Children.Add(faultList);
            grid.Children.Add(noFaultGrid);
            grid.Children.Add(whiteSpaceGrid);
            // The button grid sets its own row 1 inside CreateFaultButtons, so it is never covered
            // by the list and cover grids in row 0.
            grid.Children.Add(CreateFaultButtons());
            return grid;
        }

        ListView CreateFaultList(string itemsSourcePath, DataTemplate itemTemplate)
        {
            var list = new ListView
            {
                IsVisible = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(list, 0);
            // The path must match a view-model property name, for example "EmsFaultList", or the
            // list stays empty without any error.
            list.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            // Each unit passes its own DataTemplate, but all of them are built from
            // LoadFaultItemTemplate, so items look the same in every unit.
            list.ItemTemplate = itemTemplate;
            return list;
        }

        Grid CreateNoFaultGrid()
        {
            var grid = new Grid { IsVisible = true };
            grid.Children.Add(new Label
            {
                Text = "No DTC found",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            return grid;
        }

        Grid CreateWhiteSpaceGrid()
        {
            // This grid is added after the "No DTC found" grid, so while both are visible it draws
            // on top and hides the message. The message shows only once this grid is hidden.
            return new Grid { IsVisible = true, BackgroundColor = Color.White };
        }

        /// <summary>
        /// Each call builds its own Refresh and Clear pair, so every unit view has separate
        /// buttons. They all share the same two click handlers.
        /// </summary>
        Grid CreateFaultButtons()
        {
            var grid = new Grid { ColumnSpacing = 15 };
            Grid.SetRow(grid, 1);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var refreshButton = new ButtonText
            {
                Text = "Refresh",
                Style = GetResource<Style>("BlueBtnStyle")
            };
            Grid.SetColumn(refreshButton, 0);
            // The same two handlers serve all four units, so within a handler the sender button is
            // the only per-unit value the click provides.
            refreshButton.Clicked += RefreshClicked;
            grid.Children.Add(refreshButton);

            var clearButton = new ButtonText
            {
                Text = "Clear",
                Style = GetResource<Style>("BlueBtnStyle")
            };
            Grid.SetColumn(clearButton, 1);
            clearButton.Clicked += ClearFaultClicked;
            grid.Children.Add(clearButton);

            return grid;
        }

        /// <summary>
        /// Page resources take precedence over application resources. The final cast throws if the
        /// key resolves to a value of another type.
        /// </summary>
        T GetResource<T>(string key)
        {
            // A page with no resource dictionary, or without the key, falls through to the
            // application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }
            // A key found in neither dictionary makes the indexer throw here.
            return (T)Application.Current.Resources[key];
        }
    }
}
