/*
 * Builds in code the ViewCell for one fault row: a shadowed frame around a four-row grid holding a
 * header with fault name and status, a block of occurrence captions over bound values, a thin
 * separator, and a description beside a troubleshoot button. Apart from the fixed captions and
 * button text, every label's text and the status colours come from bindings on paths under
 * Identifier and FaultStatus of the cell's binding context. The occurrence labels come from
 * CreateOccurrenceLabel, which gets its style through FindStyle. LoadFaultItemTemplate returns the
 * cell as object, the shape of the Func<object> a DataTemplate constructor takes.
 */
using BeldaRen.Controls;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.View.FaultList;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Static, so every cell built by the template shares these colours, and each is created
        /// once instead of once per row.
        /// </summary>
        private static readonly Color FaultTextColor = Color.FromRgb(110, 110, 110);
        private static readonly Color SeparatorColor = Color.FromRgb(178, 178, 178);
        private static readonly Color TroubleshootButtonColor = Color.FromRgb(8, 58, 129);

        private object LoadFaultItemTemplate()
        {
            var cell = new ViewCell();

            var outerGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 5)
            };

            var frame = new Frame
            {
                HasShadow = true,
                CornerRadius = 3f,
                Padding = new Thickness(5, 2, 5, 2),
                Margin = new Thickness(1)
            };

            var contentGrid = new Grid
            {
                RowSpacing = 2
            };
            // Row heights are 30 header, 50 occurrences, 1 separator and auto for the description;
            // the 1-unit row is what makes the BoxView in row 2 a thin line, since it fills its
            // cell.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header: fault name and status
            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            // Two default (star) columns split the header width equally between the name and the
            // status stack.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var failureNameLabel = new Label
            {
                TextColor = FaultTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            Grid.SetColumn(failureNameLabel, 0);
            failureNameLabel.SetBinding(Label.TextProperty, "Identifier.FailureName");
            headerGrid.Children.Add(failureNameLabel);

            // EndAndExpand pushes the status stack to the right edge of column 1.
            var statusStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(statusStack, 1);

            var statusLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            // The format appends " :" so the two labels read as "status : lamp status"; the N
            // specifier only changes numeric values.
            statusLabel.SetBinding(Label.TextProperty, new Binding("FaultStatus.Status", stringFormat: "{0:N} :"));
            statusLabel.SetBinding(Label.TextColorProperty, "FaultStatus.StatusColor");
            statusStack.Children.Add(statusLabel);

            var lampStatusLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            lampStatusLabel.SetBinding(Label.TextProperty, "FaultStatus.LampStatus");
            lampStatusLabel.SetBinding(Label.TextColorProperty, "FaultStatus.LampColor");
            statusStack.Children.Add(lampStatusLabel);

            headerGrid.Children.Add(statusStack);
            contentGrid.Children.Add(headerGrid);

            // Occurrence details
            var occurrenceGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(occurrenceGrid, 1);
            occurrenceGrid.RowDefinitions.Add(new RowDefinition());
            occurrenceGrid.RowDefinitions.Add(new RowDefinition());
            // Three auto columns at 0, 2 and 4 hold the labels, with fixed 10-unit gap columns
            // between them.
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Row 0 gets fixed captions, with text given and no binding path; row 1 below gets the
            // bound values in the same columns.
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(0, 0, "labelStyleHS", "First Occurence", null));
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(0, 2, "labelStyleHC", "Last Occurence", null));
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(0, 4, "labelStyleHE", "Occurence Count", null));
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(1, 0, "labelStyleHC", null, "Identifier.FirstOccurence"));
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(1, 2, "labelStyleHC", null, "Identifier.LastOccurence"));
            occurrenceGrid.Children.Add(CreateOccurrenceLabel(1, 4, "labelStyleHC", null, "Identifier.OccurenceCount"));

            contentGrid.Children.Add(occurrenceGrid);

            // Separator
            var separator = new BoxView
            {
                BackgroundColor = SeparatorColor
            };
            Grid.SetRow(separator, 2);
            contentGrid.Children.Add(separator);

            // Description and troubleshoot button
            var descriptionGrid = new Grid
            {
                ColumnSpacing = 2
            };
            Grid.SetRow(descriptionGrid, 3);
            descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The button column is fixed at 112 units and the star column gives the description
            // whatever width remains.
            descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(112) });

            var descriptionLabel = new Label
            {
                FontSize = 13,
                TextColor = FaultTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, "Identifier.Discription");
            descriptionGrid.Children.Add(descriptionLabel);

            var troubleshootButton = new ButtonText
            {
                Text = "Troubleshoot",
                BackgroundColor = TroubleshootButtonColor,
                CornerRadius = 20,
                TextColor = Color.White,
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 4),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45
            };
            Grid.SetColumn(troubleshootButton, 1);
            // Each cell the template produces gets its own button wired to the page's handler; the
            // button inherits the cell's binding context, so its BindingContext is that row's
            // item.
            troubleshootButton.Clicked += GdBtn_Clicked;
            descriptionGrid.Children.Add(troubleshootButton);

            contentGrid.Children.Add(descriptionGrid);

            frame.Content = contentGrid;
            outerGrid.Children.Add(frame);
            // The outer grid's 5-unit top and bottom margin spaces the cards apart, and the
            // frame's 1-unit margin leaves room for its shadow.
            cell.View = outerGrid;
            return cell;
        }

        /// <summary>
        /// Makes a label placed at the given grid cell; a non-null bindingPath wins and text is
        /// ignored, so (1, 2, "labelStyleHC", null, "Identifier.LastOccurence") yields a bound
        /// label in row 1, column 2, while a null path shows text as fixed.
        /// </summary>
        private Label CreateOccurrenceLabel(int row, int column, string styleKey, string text, string bindingPath)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            if (bindingPath != null)
            {
                label.SetBinding(Label.TextProperty, bindingPath);
            }
            else
            {
                label.Text = text;
            }
            // If FindStyle finds no style the label gets a null style and keeps default looks;
            // word wrap is set after the style, so it takes effect over any LineBreakMode the
            // style sets.
            label.Style = FindStyle(styleKey);
            label.LineBreakMode = LineBreakMode.WordWrap;
            return label;
        }

        /// <summary>
        /// Searches the page's resources first, then the application's, returning null if neither
        /// has the key. A value found on the page that is not a Style yields null without checking
        /// the application resources, and a missing Application.Current is handled by the
        /// null-conditional.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            return null;
        }
    }
}
