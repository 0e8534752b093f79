/*
 * Builds in code the cell template for each fault entry in a list. Each cell is a shadowed frame
 * around a four-row grid: the fault name with status and lamp text on top, then a table of
 * occurrence headings and values, then a thin separator, then the description beside a
 * Troubleshoot button. Every value label is bound by path to the cell's binding context, so one
 * template serves any item that exposes Identifier and FaultStatus members. CreateFaultItemCell
 * calls CreateOccurenceLabel six times to fill the occurrence table.
 */
using BeldaRen.Services;
using BeldaRen.Views;
using Newtonsoft.Json;
using BeldaRen.template;
using BeldaRen.Converters;
using BeldaRen.Controls;
using PCLStorage;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        private static readonly Color TroubleshootColor = Color.FromHex("#083A81");

        private ViewCell CreateFaultItemCell()
        {
            var failureNameLabel = new Label
            {
                TextColor = FaultTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            failureNameLabel.SetBinding(Label.TextProperty, "Identifier.FailureName");
            // Column 0 of headerGrid; statusStack takes column 1.
            Grid.SetColumn(failureNameLabel, 0);

            var statusLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            // The string format appends " :" after the status, so it reads as a prefix to the lamp
            // text placed to its right.
            statusLabel.SetBinding(Label.TextProperty, new Binding("FaultStatus.Status", stringFormat: "{0:N} :"));
            statusLabel.SetBinding(Label.TextColorProperty, "FaultStatus.StatusColor");

            var lampLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            lampLabel.SetBinding(Label.TextProperty, "FaultStatus.LampStatus");
            lampLabel.SetBinding(Label.TextColorProperty, "FaultStatus.LampColor");

            // EndAndExpand pushes the status and lamp pair to the right edge of its column.
            var statusStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(statusStack, 1);
            statusStack.Children.Add(statusLabel);
            statusStack.Children.Add(lampLabel);

            // Both columns use the default star width, so the name and status stack each get half
            // the row.
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                }
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.Children.Add(failureNameLabel);
            headerGrid.Children.Add(statusStack);

            // Values sit in columns 0, 2 and 4, and columns 1 and 3 are fixed 10-unit gaps. The
            // auto columns size to the wider of each heading and its value.
            var occurenceGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition()
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(occurenceGrid, 1);
            // Row 0 holds fixed heading text with no binding.
            occurenceGrid.Children.Add(CreateOccurenceLabel(0, 0, "First Occurence", null, "labelStyleHS"));
            occurenceGrid.Children.Add(CreateOccurenceLabel(0, 2, "Last Occurence", null, "labelStyleHC"));
            occurenceGrid.Children.Add(CreateOccurenceLabel(0, 4, "Occurence Count", null, "labelStyleHE"));
            // Row 1 holds the bound values, in the same columns as their headings.
            occurenceGrid.Children.Add(CreateOccurenceLabel(1, 0, null, "Identifier.FirstOccurence", "labelStyleHC"));
            occurenceGrid.Children.Add(CreateOccurenceLabel(1, 2, null, "Identifier.LastOccurence", "labelStyleHC"));
            occurenceGrid.Children.Add(CreateOccurenceLabel(1, 4, null, "Identifier.OccurenceCount", "labelStyleHC"));

            var separator = new BoxView
            {
                BackgroundColor = SeparatorColor
            };
            // Row 2 of contentGrid is 1 unit high, so this BoxView draws as a thin horizontal
            // line.
            Grid.SetRow(separator, 2);

            var descriptionLabel = new Label
            {
                FontSize = 13,
                TextColor = FaultTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The path must match the bound item's property name exactly. An unmatched path leaves
            // the label empty rather than throwing.
            descriptionLabel.SetBinding(Label.TextProperty, "Identifier.Discription");
            Grid.SetColumn(descriptionLabel, 0);

            var troubleshootButton = new ButtonText
            {
                Text = "Troubleshoot",
                BackgroundColor = TroubleshootColor,
                CornerRadius = 20,
                TextColor = Color.White,
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 4),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45
            };
            // Each cell the list creates attaches the same page handler. The button's binding
            // context is the cell's item, which lets the handler tell which fault was tapped.
            troubleshootButton.Clicked += GdClicked;
            Grid.SetColumn(troubleshootButton, 1);

            // The star column gives the description all width left after the button's fixed 112
            // units and the 2-unit spacing, so long text wraps instead of overlapping the button.
            var descriptionGrid = new Grid
            {
                ColumnSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(112) }
                }
            };
            Grid.SetRow(descriptionGrid, 3);
            descriptionGrid.Children.Add(descriptionLabel);
            descriptionGrid.Children.Add(troubleshootButton);

            // The four row heights line up with the Grid.SetRow values 0 to 3 set on the children.
            // Only the description row is auto, so cell height grows with the description alone.
            var contentGrid = new Grid
            {
                RowSpacing = 2,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(50) },
                    new RowDefinition { Height = new GridLength(1) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            contentGrid.Children.Add(headerGrid);
            contentGrid.Children.Add(occurenceGrid);
            contentGrid.Children.Add(separator);
            contentGrid.Children.Add(descriptionGrid);

            var frame = new Frame
            {
                HasShadow = true,
                CornerRadius = 3f,
                Padding = new Thickness(5, 2, 5, 2),
                Margin = new Thickness(1),
                Content = contentGrid
            };

            // The 5-unit top and bottom margin spaces adjacent cells apart, while the frame's
            // 1-unit margin keeps its shadow from being clipped.
            var rootGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 5)
            };
            rootGrid.Children.Add(frame);

            return new ViewCell { View = rootGrid };
        }

        /// <summary>
        /// Places a label at the given cell of the occurrence grid and gives it either a binding or
        /// fixed text. When bindingPath is not null the binding is used and text is ignored. For
        /// example, row 1, column 2 with path "Identifier.LastOccurence" shows the item's last
        /// occurrence.
        /// </summary>
        private Label CreateOccurenceLabel(int row, int column, string text, string bindingPath, string styleKey)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            if (bindingPath != null)
                label.SetBinding(Label.TextProperty, bindingPath);
            else
                label.Text = text;
            // The style is looked up by key through FindStyle. LineBreakMode is set after the
            // style, so any line break mode in the style is overridden by word wrap.
            label.Style = FindStyle(styleKey);
            label.LineBreakMode = LineBreakMode.WordWrap;
            return label;
        }
    }
}
