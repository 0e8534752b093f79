/*
 * Builds the page that lists dongles, one card per item, each showing its name, serial number and
 * IP address above a red status line and a Connect button. The constructor loads the XAML layout
 * and captures a culture tag once. CreateDongleItemTemplate returns a factory that builds a fresh
 * card for every list cell. Each card binds to its own item's properties, and every card's button
 * routes clicks to ConnectClick.
 */
using BeldaRen.Controls;
using BeldaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.ConnectDongle
{
    public partial class ConnectDonglePage : Views.BasePage
    {
        /// <summary>
        /// Captured only once, when the page is constructed, so a later change to the thread
        /// culture isn't reflected. For example, a current culture of de-DE has the parent de,
        /// which gives "de".
        /// </summary>
        private string currentCulture;

        public ConnectDonglePage()
        {
            // Must run first so the controls declared in XAML exist before the page uses them.
            InitializeComponent();
            currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
        }

        private DataTemplate CreateDongleItemTemplate()
        {
            // The lambda runs once for each cell the list creates, so no controls or click
            // subscriptions are shared between cells. Each binding path resolves against that
            // cell's own item.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "DongleName");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");

                var serialLabel = new Label();
                Grid.SetColumn(serialLabel, 1);
                serialLabel.SetBinding(Label.TextProperty, "SerialNumber");
                serialLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");

                var ipLabel = new Label();
                Grid.SetColumn(ipLabel, 2);
                ipLabel.SetBinding(Label.TextProperty, "IpAddress");
                ipLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");

                // The three columns have no width set, so they split the row's width equally.
                var infoGrid = new Grid();
                Grid.SetRow(infoGrid, 0);
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
                infoGrid.Children.Add(nameLabel);
                infoGrid.Children.Add(serialLabel);
                infoGrid.Children.Add(ipLabel);

                var statusLabel = new Label();
                Grid.SetColumn(statusLabel, 0);
                statusLabel.SetBinding(Label.TextProperty, "DeviceStatus");
                statusLabel.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");
                // This local value overrides any text colour that labelStyleHS sets.
                statusLabel.TextColor = Color.Red;

                var connectButton = new ButtonText();
                Grid.SetColumn(connectButton, 1);
                connectButton.Text = "Connect";
                connectButton.VerticalOptions = LayoutOptions.FillAndExpand;
                connectButton.SetDynamicResource(VisualElement.StyleProperty, "BlueBtnStyle");
                connectButton.Margin = new Thickness(1);
                // Every cell's button raises the same ConnectClick handler.
                connectButton.Clicked += ConnectClick;
                // The button stays disabled while the item's Enable value is false.
                connectButton.SetBinding(VisualElement.IsEnabledProperty, "Enable");

                var actionGrid = new Grid();
                Grid.SetRow(actionGrid, 1);
                // The star column takes whatever width the fixed Connect column leaves over.
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = GridLength.Star, Tablet = GridLength.Star } });
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new OnIdiom<GridLength> { Phone = 100, Tablet = 130 } });
                actionGrid.Children.Add(statusLabel);
                actionGrid.Children.Add(connectButton);

                var cellGrid = new Grid { RowSpacing = 2 };
                // The rows have fixed heights. On a phone that is 25 + 2 spacing + 40 = 67 units
                // of content, before the frame's padding of 2 top and 2 bottom and its margin of 5
                // top and 5 bottom are added.
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 25, Tablet = 30 } });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 40, Tablet = 46 } });
                cellGrid.Children.Add(infoGrid);
                cellGrid.Children.Add(actionGrid);

                var frame = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 3f,
                    Padding = new Thickness(5, 2, 5, 2),
                    Margin = new Thickness(1, 5, 1, 5),
                    Content = cellGrid
                };

                // The frame must be wrapped in a ViewCell because the list expects each template
                // to produce a cell.
                return new ViewCell { View = frame };
            });
        }
    }
}
