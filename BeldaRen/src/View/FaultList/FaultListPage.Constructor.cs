/*
 * Builds the fault list page's behaviour in code and reacts to messages sent by
 * FaultListPopUpPage. The constructor subscribes to two messages. "FaultObject" opens the mail app
 * with a subject made from the page title and SelectedPopUpType, and a body holding two file paths
 * under MyDocuments, then pops the top popup. "FaultPopupCompleted" removes the first page on the
 * popup stack. The nested FaultCardTemplate builds each list cell by hand: a four-row card bound
 * to a fault item, with a Troubleshoot button wired to the page, and styles looked up first in the
 * page's resources, then in the application's.
 */
using System;
using BeldaRen.Controls;
using BeldaRen.Model;
using BeldaRen.Services;
using BeldaRen.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        #region Constructor
        /// <summary>
        /// FaultCodeList
        /// </summary>
        public FaultListPage()
        {
            InitializeComponent();

            // Removes any subscription this instance already holds for the message before adding
            // it, so this page runs the handler once per message.
            MessagingCenter.Unsubscribe<FaultListPopUpPage, FaultObject>(this, "FaultObject");
            MessagingCenter.Subscribe<FaultListPopUpPage, FaultObject>(this, "FaultObject", (sender, obj) =>
            {
                try
                {
                    // The subject is the title, " - " and the popup type name: a title "Faults"
                    // and a type "X" give "Faults - X". Any exception thrown while building the
                    // paths or starting the launch is shown in an alert titled Email instead of
                    // leaving the messaging callback.
                    SendEmailFromMyApp(obj, Title + " - " + SelectedPopUpType.ToString(), GetEmailFaultPath(), GetEmailRemarkPath());
                    // Closes the topmost popup right after the mail launch is started; the launch
                    // is not awaited, so the popup can close before the mail app appears.
                    PopupNavigation.Instance.PopAsync();
                }
                catch (Exception eX)
                {
                    DisplayAlert("Email", eX.Message, "OK");
                }
            });

            MessagingCenter.Unsubscribe<FaultListPopUpPage, FaultObject>(this, "FaultPopupCompleted");
            MessagingCenter.Subscribe<FaultListPopUpPage, FaultObject>(this, "FaultPopupCompleted", (sender, obj) =>
            {
                try
                {
                    // The count check keeps an empty stack from being indexed; index 0 is the
                    // first entry of the popup stack, not necessarily the one that sent the
                    // message.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack[0]);
                }
                catch (Exception eX)
                {
                }
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// The new modifier hides an inherited member of the same name. The handler expects sender
        /// to be a Switch whose BindingContext is a FaultDetail, and it passes the switch's new on
        /// or off value to that item.
        /// </summary>
        new public void Handle_ToggleChecked(object sender, ToggledEventArgs e)
        {
            var switchCell = sender as Switch;
            var cell = switchCell.BindingContext as FaultDetail;
            SetAdditionalInfo(cell, e.Value);
        }

        /// <summary>
        /// Which popup the page opened last; its name ends the subject of a mailed fault.
        /// </summary>
        private string SelectedPopUpType = string.Empty;

        /// <summary>
        /// Opens the mail app with the subject, naming the stored fault read and remark files in
        /// the body.
        /// </summary>
        private void SendEmailFromMyApp(FaultObject faultObject, string subject, string faultPath, string remarkPath)
        {
            // The mailto URI has no recipient, so the user picks one in the mail app.
            // EscapeDataString percent-encodes both parts, so a subject "Faults - X" becomes
            // "Faults%20-%20X" and the newline between the two paths becomes %0A. The two paths
            // then appear on separate lines of the body.
            Launcher.OpenAsync(new Uri("mailto:?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(faultPath + "\n" + remarkPath)));
        }

        /// <summary>
        /// The local copy of the faults read in this session (IGdLocalFile key "LocalDtcRead").
        /// </summary>
        private string GetEmailFaultPath()
        {
            // Only the path is built here; whether the file exists is not checked. If MyDocuments
            // resolves to "/data/docs", the result is "/data/docs/LocalDtcRead".
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "LocalDtcRead");
        }

        /// <summary>
        /// The local copy of the fault clearings of this session (IGdLocalFile key "LocalDtcClear").
        /// </summary>
        private string GetEmailRemarkPath()
        {
            // Built the same way as the fault path, from the same folder, ending in
            // "LocalDtcClear".
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "LocalDtcClear");
        }

        private void SetAdditionalInfo(FaultDetail faultDetail, bool show)
        {
            faultDetail.ShowAdditionalInfo = show;
        }

        #endregion

        #region Fault item template

        private sealed partial class FaultCardTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because both the style lookup and the
            /// button's click wiring go through it.
            /// </summary>
            internal FaultListPage root;

            /// <summary>
            /// Each call builds a new, independent cell tree, and the return type object matches
            /// the Func&lt;object&gt; a Xamarin.Forms DataTemplate takes. Bindings use relative
            /// paths, so every label resolves against the fault item that the list assigns as the
            /// cell's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The fault name and the description share this colour; the status and lamp labels
                // take their colours from bindings instead.
                var greyText = Color.FromHex("#6E6E6E");

                // Header row: fault name, status and lamp
                var headerGrid = new Grid();
                // Row 0 of the card is 30 units high. The two columns have default star width, so
                // the name and the status block each get half the width.
                Grid.SetRow(headerGrid, 0);
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

                var failureNameLabel = new Label
                {
                    TextColor = greyText,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                Grid.SetColumn(failureNameLabel, 0);
                failureNameLabel.SetBinding(Label.TextProperty, new Binding("Identifier.FailureName"));
                headerGrid.Children.Add(failureNameLabel);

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
                // The format puts " :" after the bound value, so the status reads as a prefix to
                // the lamp text placed next to it in the same horizontal stack.
                statusLabel.SetBinding(Label.TextProperty, new Binding("FaultStatus.Status", stringFormat: "{0:N} :"));
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("FaultStatus.StatusColor"));
                statusStack.Children.Add(statusLabel);

                var lampLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                lampLabel.SetBinding(Label.TextProperty, new Binding("FaultStatus.LampStatus"));
                lampLabel.SetBinding(Label.TextColorProperty, new Binding("FaultStatus.LampColor"));
                statusStack.Children.Add(lampLabel);

                headerGrid.Children.Add(statusStack);

                // Occurrence row
                var occurrenceGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(occurrenceGrid, 1);
                occurrenceGrid.RowDefinitions.Add(new RowDefinition());
                occurrenceGrid.RowDefinitions.Add(new RowDefinition());
                // There are five columns: three Auto columns for content with 10-unit spacer
                // columns between them, which is why the headers and values use columns 0, 2 and
                // 4. Row 0 holds the headers and row 1 the bound values.
                occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                occurrenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var firstOccurenceHeader = new Label
                {
                    Text = "First Occurence",
                    Style = GetStyle("labelStyleHS"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(firstOccurenceHeader, 0);
                Grid.SetColumn(firstOccurenceHeader, 0);
                occurrenceGrid.Children.Add(firstOccurenceHeader);

                var lastOccurenceHeader = new Label
                {
                    Text = "Last Occurence",
                    Style = GetStyle("labelStyleHC"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(lastOccurenceHeader, 0);
                Grid.SetColumn(lastOccurenceHeader, 2);
                occurrenceGrid.Children.Add(lastOccurenceHeader);

                var occurenceCountHeader = new Label
                {
                    Text = "Occurence Count",
                    Style = GetStyle("labelStyleHE"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(occurenceCountHeader, 0);
                Grid.SetColumn(occurenceCountHeader, 4);
                occurrenceGrid.Children.Add(occurenceCountHeader);

                var firstOccurenceLabel = new Label
                {
                    Style = GetStyle("labelStyleHC"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(firstOccurenceLabel, 1);
                Grid.SetColumn(firstOccurenceLabel, 0);
                // Binding paths must match the model's property names exactly, spelling included,
                // or the label stays empty.
                firstOccurenceLabel.SetBinding(Label.TextProperty, new Binding("Identifier.FirstOccurence"));
                occurrenceGrid.Children.Add(firstOccurenceLabel);

                var lastOccurenceLabel = new Label
                {
                    Style = GetStyle("labelStyleHC"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(lastOccurenceLabel, 1);
                Grid.SetColumn(lastOccurenceLabel, 2);
                lastOccurenceLabel.SetBinding(Label.TextProperty, new Binding("Identifier.LastOccurence"));
                occurrenceGrid.Children.Add(lastOccurenceLabel);

                var occurenceCountLabel = new Label
                {
                    Style = GetStyle("labelStyleHC"),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(occurenceCountLabel, 1);
                Grid.SetColumn(occurenceCountLabel, 4);
                occurenceCountLabel.SetBinding(Label.TextProperty, new Binding("Identifier.OccurenceCount"));
                occurrenceGrid.Children.Add(occurenceCountLabel);

                // Separator
                var separator = new BoxView { BackgroundColor = Color.FromHex("#B2B2B2") };
                // Row 2 of the card is 1 unit high, so the box shows as a thin horizontal rule
                // between the occurrence table and the description.
                Grid.SetRow(separator, 2);

                // Description and troubleshoot row
                var descriptionGrid = new Grid { ColumnSpacing = 2 };
                Grid.SetRow(descriptionGrid, 3);
                // The description takes whatever width is left after the fixed 112-unit button
                // column and 2 units of spacing. CharacterWrap lets long codes break in the middle
                // of a word instead of overflowing.
                descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(112) });

                var descriptionLabel = new Label
                {
                    FontSize = 13,
                    TextColor = greyText,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Identifier.Discription"));
                descriptionGrid.Children.Add(descriptionLabel);

                var troubleshootButton = new ButtonText
                {
                    Text = "Troubleshoot",
                    BackgroundColor = Color.FromHex("#083A81"),
                    CornerRadius = 20,
                    TextColor = Color.White,
                    FontSize = 11,
                    Margin = new Thickness(0, 4, 0, 4),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 45
                };
                Grid.SetColumn(troubleshootButton, 1);
                // The page's handler is attached once to every cell that is built, so every card's
                // button reports to the same page.
                troubleshootButton.Clicked += root.GdClicked;
                descriptionGrid.Children.Add(troubleshootButton);

                // Card
                var cardGrid = new Grid { RowSpacing = 2 };
                // The row heights 30, 50, 1 and Auto line up with the rows 0 to 3 given to the
                // header, the occurrence table, the separator and the description by Grid.SetRow.
                // The description row grows with wrapped text.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cardGrid.Children.Add(headerGrid);
                cardGrid.Children.Add(occurrenceGrid);
                cardGrid.Children.Add(separator);
                cardGrid.Children.Add(descriptionGrid);

                var cardFrame = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 3f,
                    Padding = new Thickness(5, 2, 5, 2),
                    Margin = new Thickness(1),
                    Content = cardGrid
                };

                // The vertical margin of 5 on the outer grid puts 10 units between neighbouring
                // cards.
                var outerGrid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
                outerGrid.Children.Add(cardFrame);

                // Wrapping the layout in a ViewCell makes the result usable as a ListView cell.
                return new ViewCell { View = outerGrid };
            }

            /// <summary>
            /// Resolves a style by key, trying the page's resources first so that a page-level
            /// entry overrides an application-level one. A resource that exists but is not a Style
            /// yields null through the as cast, and a missing key in both places also returns null.
            /// </summary>
            private Style GetStyle(string key)
            {
                object resource;
                if (root.Resources != null && root.Resources.TryGetValue(key, out resource))
                    return resource as Style;
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out resource))
                    return resource as Style;
                return null;
            }
        }

        #endregion
    }
}
