/*
 * Builds the row template for a fault list: a card with a header holding the fault name, status
 * and lamp state, a row of first, last and count occurrence values, a thin separator, and a
 * description beside a Troubleshoot button. Every binding is set without a source, so all values
 * resolve against the BindingContext the ViewCell is given, through paths under Identifier and
 * FaultStatus. The occurrence labels take named styles that FindResourceStyle looks up, first in
 * the page's resources and then in the application's. Every button's Clicked event goes to the
 * page's GdBtn_Clicked handler.
 */
using Xamarin.Forms;

namespace BeldaRen.View.FaultList {
    public partial class FaultListPage : global::BeldaRen.Views.BasePage {

        /// <summary>
        /// Each call builds a new, independent view tree, so no controls are shared between cells.
        /// </summary>
        private ViewCell CreateFaultCell() {
            // The top and bottom margins of 5 give a vertical gap of 10 between adjacent cards.
            var outerGrid = new Grid { Margin = new Thickness(0d, 5d, 0d, 5d) };

            var frame = new Frame {
                HasShadow = true,
                CornerRadius = 3f,
                Padding = new Thickness(5d, 2d, 5d, 2d),
                Margin = new Thickness(1d)
            };

            // The rows are a 30-unit header, 50 units of occurrence data, a 1-unit row for the
            // separator line, and a description row sized to its content.
            var cardGrid = new Grid { RowSpacing = 2d };
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30d) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Two default columns split the header width equally, giving the name and the status
            // block half each.
            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var failureNameLabel = new Label {
                TextColor = new Color(0.4313725531101227, 0.4313725531101227, 0.4313725531101227, 1d),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15d
            };
            Grid.SetColumn(failureNameLabel, 0);
            failureNameLabel.SetBinding(Label.TextProperty, "Identifier.FailureName");
            headerGrid.Children.Add(failureNameLabel);

            // EndAndExpand pushes the status and lamp labels to the right edge of the second
            // header column.
            var statusLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(statusLayout, 1);

            var statusLabel = new Label {
                FontSize = 15d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            // If the bound value is a string, the N specifier has no effect and only " :" is
            // appended, so "X" shows as "X :". A numeric value would be formatted as a number
            // first, for example 3 as "3.00 :" under the current culture.
            statusLabel.SetBinding(Label.TextProperty, "FaultStatus.Status", stringFormat: "{0:N} :");
            statusLabel.SetBinding(Label.TextColorProperty, "FaultStatus.StatusColor");
            statusLayout.Children.Add(statusLabel);

            var lampLabel = new Label {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15d
            };
            lampLabel.SetBinding(Label.TextProperty, "FaultStatus.LampStatus");
            lampLabel.SetBinding(Label.TextColorProperty, "FaultStatus.LampColor");
            statusLayout.Children.Add(lampLabel);

            headerGrid.Children.Add(statusLayout);
            cardGrid.Children.Add(headerGrid);

            // The spacer columns at 1 and 3 have a fixed width of 10. Labels sit only in columns
            // 0, 2 and 4, so each auto column is as wide as its widest label.
            var occurrenceGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(occurrenceGrid, 1);
            occurrenceGrid.RowDefinitions.Add(new RowDefinition());
            occurrenceGrid.RowDefinitions.Add(new RowDefinition());
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d) });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d) });
            occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Row 0 holds fixed header text and row 1 holds the bound values, in the same three
            // columns.
            var firstOccurrenceHeader = CreateOccurrenceLabel(0, 0, "labelStyleHS");
            firstOccurrenceHeader.Text = "First Occurence";
            occurrenceGrid.Children.Add(firstOccurrenceHeader);

            var lastOccurrenceHeader = CreateOccurrenceLabel(0, 2, "labelStyleHC");
            lastOccurrenceHeader.Text = "Last Occurence";
            occurrenceGrid.Children.Add(lastOccurrenceHeader);

            var occurrenceCountHeader = CreateOccurrenceLabel(0, 4, "labelStyleHE");
            occurrenceCountHeader.Text = "Occurence Count";
            occurrenceGrid.Children.Add(occurrenceCountHeader);

            var firstOccurrenceLabel = CreateOccurrenceLabel(1, 0, "labelStyleHC");
            firstOccurrenceLabel.SetBinding(Label.TextProperty, "Identifier.FirstOccurence");
            occurrenceGrid.Children.Add(firstOccurrenceLabel);

            var lastOccurrenceLabel = CreateOccurrenceLabel(1, 2, "labelStyleHC");
            lastOccurrenceLabel.SetBinding(Label.TextProperty, "Identifier.LastOccurence");
            occurrenceGrid.Children.Add(lastOccurrenceLabel);

            var occurrenceCountLabel = CreateOccurrenceLabel(1, 4, "labelStyleHC");
            occurrenceCountLabel.SetBinding(Label.TextProperty, "Identifier.OccurenceCount");
            occurrenceGrid.Children.Add(occurrenceCountLabel);

            cardGrid.Children.Add(occurrenceGrid);

            var separator = new BoxView {
                BackgroundColor = new Color(0.6980392336845398, 0.6980392336845398, 0.6980392336845398, 1d)
            };
            // Because row 2 is exactly 1 unit high, this BoxView draws as a horizontal line.
            Grid.SetRow(separator, 2);
            cardGrid.Children.Add(separator);

            // The star column gives the description all the width left after the 112-unit button
            // column.
            var descriptionGrid = new Grid { ColumnSpacing = 2d };
            Grid.SetRow(descriptionGrid, 3);
            descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(112d) });

            // CharacterWrap lets long descriptions break mid-word, so a single long token still
            // fits the star column.
            var descriptionLabel = new Label {
                FontSize = 13d,
                TextColor = new Color(0.4313725531101227, 0.4313725531101227, 0.4313725531101227, 1d),
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, "Identifier.Discription");
            descriptionGrid.Children.Add(descriptionLabel);

            var troubleshootButton = new global::BeldaRen.Controls.ButtonText {
                Text = "Troubleshoot",
                BackgroundColor = new Color(0.0313725508749485, 0.22745098173618317, 0.5058823823928833, 1d),
                CornerRadius = 20,
                TextColor = Color.White,
                FontSize = 11d,
                Margin = new Thickness(0d, 4d, 0d, 4d),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45d
            };
            Grid.SetColumn(troubleshootButton, 1);
            // Every cell's button is wired to the same handler, so the handler has to use the
            // sender or its BindingContext to tell which fault was tapped.
            troubleshootButton.Clicked += GdBtn_Clicked;
            descriptionGrid.Children.Add(troubleshootButton);

            cardGrid.Children.Add(descriptionGrid);

            frame.Content = cardGrid;
            outerGrid.Children.Add(frame);

            return new ViewCell { View = outerGrid };
        }

        /// <summary>
        /// Places a styled label at the given row and column of the grid it is added to.
        /// </summary>
        private Label CreateOccurrenceLabel(int row, int column, string styleKey) {
            var label = new Label { Style = FindResourceStyle(styleKey) };
            // This local value takes precedence over any LineBreakMode set by the style.
            label.LineBreakMode = LineBreakMode.WordWrap;
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Page-level resources override application-level ones that share a key. If the key is
        /// missing from both, the application dictionary's indexer throws. A non-Style value makes
        /// the cast throw.
        /// </summary>
        private Style FindResourceStyle(string key) {
            // The null check lets the lookup fall through to the application resources when the
            // page has no dictionary.
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return (Style)value;
            }
            return (Style)Application.Current.Resources[key];
        }
    }
}
