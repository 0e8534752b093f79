// Stands in for Xamarin.Forms.Platform.Android's renderers: the page tree is shown as text instead of being drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace BeldaRen.Host.Screen
{
    using View = Xamarin.Forms.View;

    /// <summary>
    /// Writes what the phone would show: the page's title and toolbar, its texts, entries,
    /// buttons, switches and list rows, the open popup, the open alert. Only the topmost layer
    /// (alert, else popup, else page) can be used.
    /// </summary>
    public class ScreenBuilder
    {
        /// <summary>
        /// Added after a list's own indent, so each row sits one level under its "[list]" line.
        /// </summary>
        const string Indent = "    ";

        /// <summary>
        /// Keeps, for each ItemsView, the view made for each item, stored by position. The table
        /// holds its keys weakly, so an entry goes away once its ItemsView is collected. Entries
        /// last across Build calls, so a view keeps its state (typed text, switches) between
        /// snapshots. It is replaced only when the item at its position changes.
        /// </summary>
        static readonly ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>> RealizedItems =
            new ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>>();

        readonly Application application;
        readonly Dialogs dialogs;
        /// <summary>
        /// Compares by reference, so every element gets its own entry even if it overrides Equals.
        /// MapNames fills it as the pages of a chain are visited, and Build clears it on each call.
        /// </summary>
        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// The result being filled by the current Build call. Every Show method writes into it, so
        /// they may only be called from Build.
        /// </summary>
        Snapshot snapshot;
        /// <summary>
        /// Whether the layer now being written can be used. While it is false, lines are still
        /// written but no Taps, Entries or Items targets are added. Build sets it before each
        /// layer.
        /// </summary>
        bool interactive;

        /// <summary>
        /// Build reads the application's modal stack and main page on each call, so later
        /// navigation is always seen.
        /// </summary>
        public ScreenBuilder(Application application, Dialogs dialogs)
        {
            this.application = application;
            this.dialogs = dialogs;
        }

        /// <summary>
        /// Looks at the screen. Runs on the UI thread.
        /// </summary>
        public Snapshot Build()
        {
            // A fresh snapshot and name map on each call, so no lines or names from an earlier
            // screen carry over.
            snapshot = new Snapshot();
            names.Clear();
            // The modal stack is read on each call, so a popup pushed since the last snapshot
            // shows up here.
            var modals = application.NavigationProxy.ModalStack;
            var dialog = dialogs.Top;
            // The last modal that is not a popup covers everything under it, so it becomes the
            // base page. Example: for the stack [A, P1, B, P2], where P1 and P2 are popups, the
            // base is B and the popups are [P2]; A and P1 lie hidden under B.
            var fullScreenModal = modals.LastOrDefault(m => !(m is PopupPage));
            var basePage = fullScreenModal ?? application.MainPage;
            // With no full-screen modal, every modal is a popup drawn over MainPage, and none is
            // skipped.
            var popups = modals.Skip(fullScreenModal == null ? 0 : modals.ToList().IndexOf(fullScreenModal) + 1).ToList();

            // The base page can be used only when neither a dialog nor a popup lies over it.
            interactive = dialog == null && popups.Count == 0;
            ShowPageChain(basePage);
            foreach (var popup in popups)
            {
                // Only the last popup, and only when no dialog is open, gets targets. Popups under
                // it are written but cannot be used.
                interactive = dialog == null && popup == popups.Last();
                snapshot.Lines.Add(string.Empty);
                snapshot.Lines.Add("--- popup ---");
                ShowPageChain(popup);
            }

            // The dialog is written last because it is on top. Its buttons get taps whatever the
            // value of interactive.
            if (dialog != null)
            {
                ShowDialog(dialog);
            }

            return snapshot;
        }

        void ShowDialog(Dialogs.Dialog dialog)
        {
            snapshot.Lines.Add(string.Empty);
            // Example: "*** alert: Delete? ***". The ": title" part is left out when the title is
            // empty.
            snapshot.Lines.Add("*** " + dialog.Kind + (string.IsNullOrEmpty(dialog.Title) ? string.Empty : ": " + dialog.Title) + " ***");
            if (!string.IsNullOrEmpty(dialog.Message))
            {
                // Carriage returns are dropped before splitting, so "a\r\nb" becomes the two lines
                // "a" and "b".
                snapshot.Lines.AddRange(dialog.Message.Replace("\r", string.Empty).Split('\n'));
            }

            // All buttons on one line, for example "[Yes] [No]".
            snapshot.Lines.Add(string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            // Read once, because Buttons builds a new list on each read.
            var buttons = dialog.Buttons;
            foreach (var button in buttons)
            {
                // On an alert "OK" is its first button (accept, or the only one) and "Cancel" its
                // last when it has two.
                var aliases = new List<string> { button };
                // Strings are compared by value here. The aliases only widen how a tap is found;
                // Dialogs.Press still decides which button was meant.
                if (dialog.Kind == "alert" && button == buttons.First())
                {
                    aliases.Add("OK");
                }

                if (dialog.Kind == "alert" && buttons.Count > 1 && button == buttons.Last())
                {
                    aliases.Add("Cancel");
                }

                // Each button captures its own text. Dialogs.Press answers the dialog on top and
                // removes it.
                snapshot.Taps.Add(new Target(button, aliases, () => dialogs.Press(button)));
            }
        }

        void ShowPageChain(Page root)
        {
            // Follows the pages actually shown, from the root down: a navigation page to its
            // current page, a flyout to its flyout or detail page, a tabbed or carousel page to
            // its current page. The walk stops at the first page of any other type. Example: a
            // closed FlyoutPage whose Detail is a NavigationPage on a ContentPage gives three
            // pages, and the ContentPage is the leaf.
            var chain = new List<Page>();
            for (var page = root; page != null;)
            {
                chain.Add(page);
                // Names are mapped for every page in the chain, so x:Name fields of container
                // pages are known as well as the leaf's.
                MapNames(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    case CarouselPage carousel:
                        page = carousel.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }

            var leaf = chain.Last();
            // The back arrow "<- " is shown when some navigation page in the chain holds more than
            // one page and its current page has a back button.
            var hasBack = chain.OfType<NavigationPage>().Any(n => n.StackDepth > 1 && NavigationPage.GetHasBackButton(n.CurrentPage));
            snapshot.Lines.Add("=== " + (hasBack ? "<- " : string.Empty) + Heading(leaf) + " ===");
            // Busy when any page in the chain has sent the busy signal with true.
            if (chain.Any(dialogs.IsBusy))
            {
                snapshot.Lines.Add("(busy)");
                snapshot.Busy = true;
            }

            // Bars come before the content: the menu button, the tabs, then the toolbar items.
            ShowBars(chain);
            // Only the leaf page's content is walked; other tabs and a closed flyout are not
            // shown.
            Walk(leaf, string.Empty);
        }

        static string Heading(Page page)
        {
            // Example: "Settings (ContentPage)", or "(ContentPage)" when there is no title.
            var title = string.IsNullOrEmpty(page.Title) ? string.Empty : page.Title + " ";
            return title + "(" + page.GetType().Name + ")";
        }

        /// <summary>
        /// The menu button of a master-detail page, tabs and toolbar items of the pages shown.
        /// </summary>
        void ShowBars(List<Page> chain)
        {
            foreach (var page in chain)
            {
                // The menu button appears only while the flyout is closed. Tapping it sets
                // IsPresented, so the next Build follows the chain into the flyout page. It can be
                // named "menu" or by the flyout's title.
                if (page is FlyoutPage flyout && !flyout.IsPresented && flyout.Flyout != null)
                {
                    AddLineAndTap("[menu]", new[] { "menu", flyout.Flyout.Title }, () => flyout.IsPresented = true, true);
                }

                if (page is TabbedPage tabbed)
                {
                    foreach (var tab in tabbed.Children)
                    {
                        // Tabs are always enabled. Tapping one sets CurrentPage, which moves the
                        // chain on the next Build.
                        var selected = tab == tabbed.CurrentPage;
                        AddLineAndTap("[tab" + (selected ? ", selected" : string.Empty) + "] " + tab.Title, new[] { tab.Title }, () => tabbed.CurrentPage = tab, true);
                    }
                }
            }

            // Toolbar items of every page in the chain, in chain order, so a container's items
            // come before the leaf page's.
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
            {
                // The item's text, x:Name and image file. Describe drops the null and blank ones.
                var itemNames = new[] { item.Text, NameOf(item), ImageName(item.IconImageSource) };
                AddLineAndTap("[toolbar] " + Describe(itemNames), itemNames, () => ((IMenuItemController)item).Activate(), item.IsEnabled);
            }
        }

        void Walk(Element element, string indent)
        {
            // Hidden elements are skipped together with everything under them.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            // A view with a tap gesture, other than a button (handled below), becomes a [tap]
            // target. Two cases follow: an area with no controls inside it, and one whose controls
            // are shown one by one.
            if (element is View view && !(view is Button) && !(view is ImageButton) && TapOf(view) is TapGestureRecognizer tap)
            {
                var texts = new List<string>();
                var ownNames = new List<string> { NameOf(view), NameOf(tap) };
                // An area with no controls inside: its texts are both its line and its names, and
                // the walk ends here so its labels are not written a second time.
                if (!HasControls(view))
                {
                    CollectTexts(view, texts, true);
                    ownNames.AddRange(texts);
                    // An area with no text of its own (an icon) is also named by the captions beside it in its parent.
                    var beside = (view.Parent as Layout)?.LogicalChildren.Where(c => c != view).ToList();
                    // Applies only when the area holds no Label and every other child of its
                    // parent is a Label. Example: a tappable icon beside a Label "Delete" can be
                    // tapped as "Delete".
                    if (!Descendants(view).OfType<Label>().Any() && beside != null && beside.All(c => c is Label))
                    {
                        ownNames.AddRange(beside.Cast<Label>().Select(LabelText));
                    }
                    // The line shows the texts and then the view's x:Name, or, when the view has
                    // none, the gesture's x:Name.
                    AddLineAndTap(indent + "[tap] " + Describe(texts.Concat(new[] { NameOf(view) ?? NameOf(tap) }).ToList()), ownNames, () => tap.SendTapped(view), view.IsEnabled);
                    return;
                }

                // An area with no name of its own over an entry (a read-only field that opens a choice) is named by that entry.
                if (ownNames.All(n => n == null))
                {
                    // Here ownNames holds just the view's and the gesture's names. The area is not
                    // returned from, so the switch and the child walk below still list its
                    // controls under the [tap] line.
                    ownNames.AddRange(Descendants(view).OfType<InputView>().SelectMany(InputNames));
                }

                AddLineAndTap(indent + "[tap] " + Describe(ownNames), ownNames, () => tap.SendTapped(view), view.IsEnabled);
            }

            // Each control kind writes one line, or none, and returns, so its children are not
            // walked.
            switch (element)
            {
                case Label label:
                    // Whitespace-only labels write no line.
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        snapshot.Lines.Add(indent + text);
                    }

                    return;
                case Button button:
                    var buttonNames = new[] { button.Text, NameOf(button), ImageName(button.ImageSource) };
                    // Names are text, x:Name and image file. A tap raises Clicked, so any command
                    // bound to the button runs.
                    AddLineAndTap(indent + "[button] " + Describe(buttonNames), buttonNames, button.SendClicked, button.IsEnabled);
                    return;
                case ImageButton imageButton:
                    var imageButtonNames = new[] { NameOf(imageButton), ImageName(imageButton.Source) };
                    AddLineAndTap(indent + "[button] " + Describe(imageButtonNames), imageButtonNames, imageButton.SendClicked, imageButton.IsEnabled);
                    return;
                case InputView input:
                    ShowInput(input, indent);
                    return;
                case Switch toggle:
                    var switchNames = new[] { NameOf(toggle) };
                    // Each tap flips the switch. The line shows its state before the tap.
                    AddLineAndTap(indent + "[switch] " + Describe(switchNames) + ": " + (toggle.IsToggled ? "on" : "off"), switchNames, () => toggle.IsToggled = !toggle.IsToggled, toggle.IsEnabled);
                    return;
                case CheckBox checkBox:
                    var checkBoxNames = new[] { NameOf(checkBox) };
                    AddLineAndTap(indent + "[checkbox] " + Describe(checkBoxNames) + ": " + (checkBox.IsChecked ? "checked" : "not checked"), checkBoxNames, () => checkBox.IsChecked = !checkBox.IsChecked, checkBox.IsEnabled);
                    return;
                case RadioButton radio:
                    var radioNames = new[] { radio.Content as string, NameOf(radio) };
                    // Only string content names a radio button. Tapping selects it and never
                    // clears it, as on a phone.
                    AddLineAndTap(indent + "[radio] " + Describe(radioNames) + ": " + (radio.IsChecked ? "selected" : "not selected"), radioNames, () => radio.IsChecked = true, radio.IsEnabled);
                    return;
                case Picker picker:
                    // Pickers, dates, times, sliders and steppers add lines only, with no target,
                    // so taps cannot change them.
                    snapshot.Lines.Add(indent + "[picker] " + Describe(new[] { NameOf(picker), picker.Title }) + ": " + picker.SelectedItem);
                    return;
                case DatePicker datePicker:
                    snapshot.Lines.Add(indent + "[date] " + Describe(new[] { NameOf(datePicker) }) + ": " + datePicker.Date.ToString(datePicker.Format));
                    return;
                case TimePicker timePicker:
                    // The TimeSpan is added to today's date so the page's Format string can format
                    // it. Example: 14:30 with Format "HH:mm" gives "14:30".
                    snapshot.Lines.Add(indent + "[time] " + Describe(new[] { NameOf(timePicker) }) + ": " + DateTime.Today.Add(timePicker.Time).ToString(timePicker.Format));
                    return;
                case Slider slider:
                    snapshot.Lines.Add(indent + "[slider] " + Describe(new[] { NameOf(slider) }) + ": " + slider.Value);
                    return;
                case Stepper stepper:
                    snapshot.Lines.Add(indent + "[stepper] " + Describe(new[] { NameOf(stepper) }) + ": " + stepper.Value);
                    return;
                case ProgressBar progressBar:
                    // Progress from 0 to 1 is shown as a whole percent: 0.456 gives "46%".
                    snapshot.Lines.Add(indent + "[progress] " + Math.Round(progressBar.Progress * 100) + "%");
                    return;
                case ActivityIndicator indicator:
                    // A running indicator marks the snapshot busy, like a busy page. A stopped one
                    // writes nothing.
                    if (indicator.IsRunning)
                    {
                        snapshot.Lines.Add(indent + "(working)");
                        snapshot.Busy = true;
                    }

                    return;
                case WebView web:
                    // Only a URL source shows its address. Any other source writes just "[web] ".
                    snapshot.Lines.Add(indent + "[web] " + (web.Source as UrlWebViewSource)?.Url);
                    return;
                case ListView list:
                    ShowListView(list, indent);
                    return;
                case ItemsView items:
                    ShowItemsView(items, indent);
                    return;
                // A layout filled from BindableLayout's ItemsSource is shown as a list, with one
                // row per child.
                case Layout layout when BindableLayout.GetItemsSource(layout) != null:
                    ShowBindableLayout(layout, indent);
                    return;
                // Images and boxes write nothing by themselves. Tappable ones have already been
                // handled above.
                case Image _:
                case BoxView _:
                    return;
            }

            var children = element.LogicalChildren;
            // A view of a type from outside the Xamarin.Forms assembly with no logical children is
            // written as its type name, so it still shows on screen.
            if (children.Count == 0 && element is View && element.GetType().Assembly != typeof(View).Assembly)
            {
                snapshot.Lines.Add(indent + "(" + element.GetType().Name + ")");
            }

            // Layouts and other containers add no indent, so their children line up with them.
            foreach (var child in children)
            {
                Walk(child, indent);
            }
        }

        void ShowInput(InputView input, string indent)
        {
            // Passwords show one star per character: "abc" gives "***".
            var isPassword = input is Entry secret && secret.IsPassword;
            var shown = isPassword ? new string('*', (input.Text ?? string.Empty).Length) : input.Text;
            var inputNames = InputNames(input);
            // Disabled wins over read-only when both apply.
            var state = !input.IsEnabled ? " (disabled)" : input.IsReadOnly ? " (read-only)" : string.Empty;
            snapshot.Lines.Add(indent + "[entry] " + Describe(inputNames) + state + ": " + shown);
            // An entry target has no action. It carries the InputView so text can be typed into
            // it, and it is enabled only when the input is editable.
            if (interactive)
            {
                snapshot.Entries.Add(new Target(Describe(inputNames), inputNames, null, input.IsEnabled && !input.IsReadOnly) { Input = input });
            }
        }

        /// <summary>
        /// An entry's x:Name and placeholder; one with neither is named by the text of the label
        /// nearest before it in its layout.
        /// </summary>
        string[] InputNames(InputView input)
        {
            // Entry, Editor and SearchBar have placeholders; other kinds of InputView get null.
            var placeholder = input is Entry entry ? entry.Placeholder : input is Editor editor ? editor.Placeholder : input is SearchBar search ? search.Placeholder : null;
            // Either value may still be null here.
            if (NameOf(input) != null || !string.IsNullOrWhiteSpace(placeholder))
            {
                return new[] { NameOf(input), placeholder };
            }

            // Otherwise, the last visible, non-blank Label text before the input among its
            // parent's children names it. Example: [Label "Email", Entry] gives "Email". The name
            // is null when the parent is not a Layout or no such label comes before the input.
            var beside = (input.Parent as Layout)?.LogicalChildren.TakeWhile(c => c != input).OfType<Label>().Where(l => l.IsVisible).Select(LabelText);
            return new[] { beside?.LastOrDefault(t => !string.IsNullOrWhiteSpace(t)) };
        }

        void ShowListView(ListView list, string indent)
        {
            // Each row is a text and an action. A null action marks a row that is shown but is
            // neither counted nor tapped.
            var rows = new List<KeyValuePair<string, Action>>();
            // The cells the ListView has made for its items, in order.
            ITemplatedItemsList<Cell> templated = list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (var i = 0; i < templated.Count; i++)
                {
                    // Copied so each closure captures its own index and not the loop variable.
                    var index = i;
                    var cell = templated[i];
                    // A row's check box is ticked or its switch turned; as on an item, a row without a tap gesture
                    // whose view holds a button is pressed on that button; else the row is tapped.
                    var cellView = (cell as ViewCell)?.View;
                    // A row's tap is tried in this order: check box, switch, button (only when the
                    // row has no tap gesture), then NotifyRowTapped.
                    var box = cellView == null ? null : Descendants(cellView).OfType<CheckBox>().FirstOrDefault();
                    var toggle = cellView == null ? null : Descendants(cellView).OfType<Switch>().FirstOrDefault();
                    // When the row holds a tap gesture, the button is ignored and the row is
                    // tapped through NotifyRowTapped.
                    var cellButton = cellView == null || FirstTappable(cellView) != null ? null : Descendants(cellView).OfType<Button>().FirstOrDefault(b => b.IsVisible);
                    rows.Add(new KeyValuePair<string, Action>(CellText(cell), box != null ? () => box.IsChecked = !box.IsChecked
                        : toggle != null ? () => toggle.IsToggled = !toggle.IsToggled
                        : cellButton != null ? (Action)cellButton.SendClicked : () => list.NotifyRowTapped(index, cell)));
                    // A row's entry is typed into under the row's first text.
                    var rowEntry = cellView == null ? null : Descendants(cellView).OfType<InputView>().FirstOrDefault();
                    // A row gets an entry target only when it holds an input and some non-blank
                    // label text to name it.
                    var rowName = rowEntry == null ? null : Descendants(cellView).OfType<Label>().Select(LabelText).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
                    if (interactive && rowName != null)
                    {
                        snapshot.Entries.Add(new Target(rowName, new[] { rowName }, null, rowEntry.IsEnabled && !rowEntry.IsReadOnly) { Input = rowEntry });
                    }
                }
            }
            else
            {
                // With grouping on, Count counts groups. Each header is a row with no action.
                // Cells are tapped only through NotifyRowTapped with their group and index,
                // without the check box, switch or button handling of plain rows.
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    // The header cell's text when the group has one, else the list's display text
                    // for the group.
                    var header = group.HeaderContent != null ? CellText(group.HeaderContent) : list.GetDisplayTextFromGroup(group.BindingContext);
                    rows.Add(new KeyValuePair<string, Action>("# " + header, null));
                    for (var i = 0; i < group.Count; i++)
                    {
                        var groupIndex = g;
                        var index = i;
                        var cell = group[i];
                        rows.Add(new KeyValuePair<string, Action>(CellText(cell), () => list.NotifyRowTapped(groupIndex, index, cell)));
                    }
                }
            }

            ShowRows("list", list, rows, indent, list.IsEnabled);
        }

        void ShowItemsView(ItemsView itemsView, string indent)
        {
            // The first call for a view creates its empty list.
            var realized = RealizedItems.GetValue(itemsView, _ => new List<KeyValuePair<object, View>>());
            // A null ItemsSource counts as no items.
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var rows = new List<KeyValuePair<string, Action>>();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // A view is made only when the position is new or holds a different item. Example:
                // going from [a, x] to [a, b, c] keeps a's view, replaces x's with b's, and adds
                // c's.
                if (i >= realized.Count || !Equals(realized[i].Key, item))
                {
                    var view = Realize(itemsView, item);
                    if (i < realized.Count)
                    {
                        realized[i] = new KeyValuePair<object, View>(item, view);
                    }
                    else
                    {
                        realized.Add(new KeyValuePair<object, View>(item, view));
                    }
                }

                // May be null when no template made a view; the item's ToString is then shown.
                var itemView = realized[i].Value;
                var text = itemView != null ? ViewText(itemView) : item?.ToString();
                // The item and its view are locals of this pass, so each row's action picks its
                // own item.
                rows.Add(new KeyValuePair<string, Action>(text, () => PickItem(itemsView, item, itemView)));
            }

            // Drops the views left over when the list shrinks: 5 stored and 3 items removes 2.
            if (realized.Count > items.Count)
            {
                realized.RemoveRange(items.Count, realized.Count - items.Count);
            }

            // Only a string EmptyView is shown. Its row has no action, so the count stays at 0.
            if (items.Count == 0 && itemsView.EmptyView is string empty)
            {
                rows.Add(new KeyValuePair<string, Action>(empty, null));
            }

            ShowRows("list", itemsView, rows, indent, itemsView.IsEnabled);
        }

        static View Realize(ItemsView itemsView, object item)
        {
            var template = itemsView.ItemTemplate;
            // A selector chooses the template item by item.
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, itemsView);
            }

            // Gives null when there is no template or it does not make a View.
            if (!(template?.CreateContent() is View view))
            {
                return null;
            }

            // The binding context lets the template's bindings read the item. The parent places
            // the view under the items view in the logical tree.
            view.BindingContext = item;
            view.Parent = itemsView;
            return view;
        }

        /// <summary>
        /// A tap on an item uses the tap gesture inside its template, else its first button; else it selects the item.
        /// </summary>
        static void PickItem(ItemsView itemsView, object item, View view)
        {
            // Order: a tap gesture inside the template, then the first visible button or image
            // button, then selection.
            var tapped = view == null ? null : FirstTappable(view);
            var button = view == null ? null : Descendants(view).OfType<View>().FirstOrDefault(v => v.IsVisible && (v is Button || v is ImageButton));
            if (tapped != null)
            {
                TapOf(tapped).SendTapped(tapped);
            }
            else if (button is Button b)
            {
                b.SendClicked();
            }
            else if (button is ImageButton ib)
            {
                ib.SendClicked();
            }
            else if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                selectable.SelectedItem = item;
            }
        }

        void ShowBindableLayout(Layout layout, string indent)
        {
            var rows = new List<KeyValuePair<string, Action>>();
            // One row per visible child. When the child holds no tap gesture and no button, its
            // action is null, so it is shown but neither counted nor tapped.
            foreach (var child in layout.LogicalChildren.OfType<View>().Where(v => v.IsVisible))
            {
                var tapped = FirstTappable(child);
                var button = Descendants(child).OfType<Button>().FirstOrDefault(b => b.IsVisible);
                Action pick = tapped != null ? () => TapOf(tapped).SendTapped(tapped) : button != null ? (Action)button.SendClicked : null;
                rows.Add(new KeyValuePair<string, Action>(ViewText(child), pick));
            }

            ShowRows("list", layout, rows, indent, layout.IsEnabled);
        }

        void ShowRows(string kind, Element owner, List<KeyValuePair<string, Action>> rows, string indent, bool enabled)
        {
            var name = NameOf(owner);
            // Counts only rows with an action: a group header plus three cells gives "3 item(s)".
            snapshot.Lines.Add(indent + "[" + kind + (name == null ? string.Empty : " " + name) + "] " + rows.Count(r => r.Value != null) + " item(s)");
            foreach (var row in rows)
            {
                snapshot.Lines.Add(indent + Indent + "- " + row.Key);
                // An item target is named only by its row text.
                if (interactive && row.Value != null)
                {
                    snapshot.Items.Add(new Target(row.Key, new[] { row.Key }, row.Value, enabled));
                }
            }
        }

        string CellText(Cell cell)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    // A ViewCell without a view has empty text.
                    return viewCell.View == null ? string.Empty : ViewText(viewCell.View);
                case SwitchCell switchCell:
                    return switchCell.Text + ": " + (switchCell.On ? "on" : "off");
                case EntryCell entryCell:
                    return entryCell.Label + ": " + entryCell.Text;
                case TextCell textCell:
                    // Example: "Alice | Admin". Empty parts are dropped.
                    return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                default:
                    return cell.ToString();
            }
        }

        /// <summary>
        /// The texts of a list row on one line, with the state of its switches and boxes.
        /// </summary>
        string ViewText(View view)
        {
            var texts = new List<string>();
            // Images are left out here unless they carry their own tap gesture.
            CollectTexts(view, texts);
            return string.Join(" | ", texts);
        }

        /// <summary>
        /// The texts inside an element; images count only where they are what a finger taps.
        /// </summary>
        void CollectTexts(Element element, List<string> texts, bool images = false)
        {
            // Hidden elements and their contents add no text.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        texts.Add(text.Trim());
                    }

                    return;
                case Button button:
                    // Controls appear in brackets, for example "[Save]", "[on]", "[x]".
                    texts.Add("[" + button.Text + "]");
                    return;
                case InputView input:
                    texts.Add("[" + input.Text + "]");
                    return;
                case Switch toggle:
                    texts.Add("[" + (toggle.IsToggled ? "on" : "off") + "]");
                    return;
                case CheckBox checkBox:
                    texts.Add(checkBox.IsChecked ? "[x]" : "[ ]");
                    return;
                case Image image:
                    // An image is named by its file or URI, either when the caller asks for images
                    // or when the image itself has a tap gesture.
                    if (images || TapOf(image) != null)
                    {
                        texts.Add(ImageName(image.Source));
                    }

                    return;
                case ImageButton imageButton:
                    texts.Add("[" + ImageName(imageButton.Source) + "]");
                    return;
            }

            // Containers add the texts of their children in order.
            foreach (var child in element.LogicalChildren)
            {
                CollectTexts(child, texts, images);
            }
        }

        static string LabelText(Label label)
        {
            // Spans are joined with no separator.
            if (label.FormattedText != null)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }

            return label.Text;
        }

        /// <summary>
        /// True when a tappable area holds controls of its own (buttons, entries, lists...), which
        /// are then shown and used one by one.
        /// </summary>
        static bool HasControls(View view)
        {
            // Skip(1) leaves out the view itself, whose own gesture does not count. A tap gesture
            // deeper inside does count.
            return Descendants(view).Skip(1).Any(e => e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox
                || e is ListView || e is ItemsView || (e is View v && TapOf(v) != null));
        }

        /// <summary>
        /// Depth-first, with the element itself first and then its logical children in order.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in element.LogicalChildren)
            {
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        static View FirstTappable(View view)
        {
            // Can return the view itself when that view has a tap gesture.
            return Descendants(view).OfType<View>().FirstOrDefault(v => v.IsVisible && TapOf(v) != null);
        }

        static TapGestureRecognizer TapOf(View view)
        {
            // Only a view's first tap gesture is used.
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        }

        /// <summary>
        /// Only file and URI sources have a name; any other source gives null.
        /// </summary>
        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return null;
            }
        }

        void AddLineAndTap(string line, IEnumerable<string> targetNames, Action act, bool enabled)
        {
            // A disabled target still gets a line, marked " (disabled)".
            snapshot.Lines.Add(line + (enabled ? string.Empty : " (disabled)"));
            if (interactive)
            {
                var all = targetNames.ToList();
                // Each name with a dot is also usable without its last part: "delete.png" adds
                // "delete", and "a.b.c" adds "a.b". The target itself is named by the trimmed
                // line.
                all.AddRange(all.Where(n => n != null && n.Contains(".")).Select(n => n.Substring(0, n.LastIndexOf('.'))).ToList());
                snapshot.Taps.Add(new Target(line.Trim(), all, act, enabled));
            }
        }

        static string Describe(IEnumerable<string> parts)
        {
            // Drops blank parts and repeats. Example: ["Save", "saveButton", null] gives "Save
            // (saveButton)". All blank gives "(no text)".
            var list = parts.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToList();
            if (list.Count == 0)
            {
                return "(no text)";
            }

            return list.Count == 1 ? list[0] : list[0] + " (" + string.Join(", ", list.Skip(1)) + ")";
        }

        string NameOf(object element)
        {
            // Null when the element is null or has no x:Name.
            return element != null && names.TryGetValue(element, out var name) ? name : null;
        }

        /// <summary>
        /// The x:Name of each named element of the page: the fields the XAML compiler made for them.
        /// </summary>
        void MapNames(Page page)
        {
            // Goes from the page's own type up through its base types and stops at Xamarin.Forms'
            // own types. DeclaredOnly reads each field once, on the type that declares it.
            for (var type = page.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // Only fields that hold elements or gesture recognizers are read.
                    if (typeof(Element).IsAssignableFrom(field.FieldType) || typeof(GestureRecognizer).IsAssignableFrom(field.FieldType))
                    {
                        var value = field.GetValue(page);
                        // Skips null fields and the page itself. The first name found is kept, so
                        // a subclass's field wins over a base one, and an earlier page in the
                        // chain wins over a later one.
                        if (value != null && value != page && !names.ContainsKey(value))
                        {
                            names[value] = field.Name;
                        }
                    }
                }
            }
        }
    }
}
