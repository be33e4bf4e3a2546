// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: the screen. Where Android's renderers draw the pages, the phone writes the page on top (a dialog,
// a popup, a modal page, or the main page) as text: titles, visible labels, entries, buttons, switches,
// pickers, images, list items made from their templates, and numbers every element a finger can act on.

#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;

#endregion

namespace GaltaDor.Host
{
    /// <summary>One element of the screen that can be acted on, with its number.</summary>
    public sealed class PhoneAction
    {
        public int Number { get; internal set; }

        /// <summary>The line of the screen that shows it.</summary>
        public string Text { get; internal set; }

        public Element Element { get; internal set; }

        public Action Tap { get; internal set; }

        public Action LongPress { get; internal set; }

        public Action<string> Type { get; internal set; }

        public Action Enter { get; internal set; }

        public Action<string> Pick { get; internal set; }

        public Action Refresh { get; internal set; }

        /// <summary>The name a `tab` command selects it by (shell, tabbed page or tab view tabs).</summary>
        public string TabName { get; internal set; }
    }

    /// <summary>The screen as text, with its numbered elements.</summary>
    public sealed class PhoneScreen
    {
        public string Text { get; internal set; }

        public IReadOnlyList<PhoneAction> Actions { get; internal set; }

        /// <summary>The page the user sees (the top modal or popup page, or the current page of the main page).</summary>
        public Page Page { get; internal set; }

        public override string ToString() => Text;
    }

    /// <summary>Draws the screen as text.</summary>
    internal sealed class PhoneScreenRenderer
    {
        #region Fields

        // The views made from the item templates of the lists, kept per list and item (as a recycler keeps them)
        // so that the view acted on is the view shown.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        // The items of the lists whose changes are followed.
        private static readonly ConditionalWeakTable<INotifyCollectionChanged, ItemsView> _watchedSources =
            new ConditionalWeakTable<INotifyCollectionChanged, ItemsView>();

        // The views made from the header, footer, empty-view and group templates of the lists.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _supplementaryViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private readonly PhoneHost _host;
        private readonly List<string> _lines = new List<string>();
        private readonly List<PhoneAction> _actions = new List<PhoneAction>();

        #endregion

        #region Constructors

        public PhoneScreenRenderer(PhoneHost host)
        {
            _host = host;
        }

        #endregion

        #region Screen

        public PhoneScreen Render()
        {
            var application = Application.Current;
            Page page = null;

            var dialog = _host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                RenderDialog(dialog);
            }

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var modal = application?.MainPage?.Navigation.ModalStack.LastOrDefault();

            if (popup != null)
            {
                page = PhoneHost.VisiblePage(popup);
                RenderPage(popup, dialog != null ? "popup (under the dialog)" : "popup", dialog == null);
                Line(0, "(over: " + Describe(PhoneHost.VisiblePage(modal ?? application.MainPage)) + ")");
            }
            else if (modal != null)
            {
                page = PhoneHost.VisiblePage(modal);
                RenderPage(modal, dialog != null ? "modal page (under the dialog)" : "modal page", dialog == null);
            }
            else if (application?.MainPage != null)
            {
                page = PhoneHost.VisiblePage(application.MainPage);
                RenderPage(application.MainPage, dialog != null ? "page (under the dialog)" : null, dialog == null);
            }
            else
            {
                Line(0, "(no page)");
            }

            if (UserDialogs.Instance is UserDialogsImpl userDialogs && userDialogs.IsLoading)
            {
                Line(0, "(loading" + (string.IsNullOrEmpty(userDialogs.LoadingTitle) ? "" : ": " + userDialogs.LoadingTitle) + ")");
            }
            foreach (var toast in _host.Toasts)
            {
                Line(0, "(toast: " + toast + ")");
            }

            return new PhoneScreen
            {
                Text = string.Join(Environment.NewLine, _lines),
                Actions = _actions.ToList(),
                Page = page,
            };
        }

        private void RenderDialog(PhoneDialog dialog)
        {
            Line(0, "=== " + dialog.Kind + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title) + " ===");
            if (!string.IsNullOrEmpty(dialog.Message))
            {
                Line(1, dialog.Message);
            }
            if (dialog.Placeholder != null || dialog.InitialValue != null)
            {
                Line(1, "____ " + (string.IsNullOrEmpty(dialog.Placeholder) ? "" : "(" + dialog.Placeholder + ") ") + (dialog.InitialValue ?? ""));
            }
            if (dialog.Kind == "Question")
            {
                Line(1, "(type the answer; back answers nothing)");
                Line(0, "");
                return;
            }
            Line(1, "buttons: " + string.Join(" | ", dialog.Buttons.Select(b => "[" + b + "]")) + "   (answer <button>" + (dialog.Kind == "Prompt" ? " or answer <text>" : "") + ", back = dismiss)");
            Line(0, "");
        }

        private void RenderPage(Page root, string layer, bool actionable)
        {
            int actionsBefore = _actions.Count;
            int linesBefore = _lines.Count;

            if (root is PopupPage)
            {
                Line(0, "=== " + (layer ?? "popup") + ": " + Describe(root) + " ===");
                RenderPageContent(root, 1);
            }
            else if (root is Shell shell)
            {
                RenderShell(shell, layer);
            }
            else
            {
                RenderContainer(root, layer, 0);
            }

            if (!actionable)
            {
                // What lies under a dialog cannot be touched: no numbers.
                foreach (var action in _actions.Skip(actionsBefore).ToList())
                {
                    _actions.Remove(action);
                }
                for (int i = linesBefore; i < _lines.Count; i++)
                {
                    _lines[i] = System.Text.RegularExpressions.Regex.Replace(_lines[i], @"\[\d+\] ", "");
                }
            }
        }

        private void RenderContainer(Page page, string layer, int indent)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    var current = navigationPage.CurrentPage;
                    var header = "=== " + (layer != null ? layer + ": " : "") + Describe(current) + " ===";
                    if (navigationPage.StackDepth > 1 && NavigationPage.GetHasBackButton(current) && NavigationPage.GetHasNavigationBar(current))
                    {
                        header += "   (<- back)";
                    }
                    Line(indent, header);
                    RenderToolbar(current, indent);
                    RenderContainer(current, null, indent);
                    break;

                case TabbedPage tabbedPage:
                    if (!(page.Parent is NavigationPage))
                    {
                        Line(indent, "=== " + (layer != null ? layer + ": " : "") + Describe(tabbedPage.CurrentPage) + " ===");
                    }
                    var tabs = tabbedPage.Children.Select(child => (Title: child.Title, Select: (Action)(() => tabbedPage.CurrentPage = child), Selected: child == tabbedPage.CurrentPage));
                    RenderTabs(tabs, indent);
                    if (tabbedPage.CurrentPage != null)
                    {
                        RenderContainer(tabbedPage.CurrentPage, null, indent);
                    }
                    break;

                case FlyoutPage flyoutPage:
                    if (!(page.Parent is NavigationPage))
                    {
                        Line(indent, "=== " + (layer != null ? layer + ": " : "") + Describe(flyoutPage.Detail) + " ===");
                    }
                    if (flyoutPage.IsPresented)
                    {
                        Line(indent, "(menu open)");
                        RenderContainer(flyoutPage.Flyout, null, indent + 1);
                    }
                    else
                    {
                        AddAction(indent, "(menu)", flyoutPage, tap: () => flyoutPage.IsPresented = true);
                        RenderContainer(flyoutPage.Detail, null, indent);
                    }
                    break;

                default:
                    if (!(page.Parent is NavigationPage) && !(page.Parent is MultiPage<Page>) && !(page.Parent is FlyoutPage))
                    {
                        Line(indent, "=== " + (layer != null ? layer + ": " : "") + Describe(page) + " ===");
                        RenderToolbar(page, indent);
                    }
                    RenderPageContent(page, indent + 1);
                    break;
            }
        }

        private void RenderShell(Shell shell, string layer)
        {
            var item = shell.CurrentItem;
            var section = item?.CurrentItem;
            var page = PhoneHost.VisiblePage(shell);

            var header = "=== " + (layer != null ? layer + ": " : "") + Describe(page) + " ===";
            if (section != null && section.Stack.Count > 1)
            {
                header += "   (<- back)";
            }
            Line(0, header);

            if (shell.FlyoutBehavior == FlyoutBehavior.Flyout)
            {
                var flyoutItems = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(group => group).ToList();
                if (flyoutItems.Count > 0)
                {
                    if (shell.FlyoutIsPresented)
                    {
                        Line(0, "(menu open)");
                        foreach (var element in flyoutItems)
                        {
                            var title = (element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text ?? element.ToString();
                            AddAction(1, "= " + title, element, tap: () => ((IShellController)shell).OnFlyoutItemSelected(element));
                        }
                    }
                    else
                    {
                        AddAction(0, "(menu)", shell, tap: () => shell.FlyoutIsPresented = true);
                    }
                }
            }

            if (page != null)
            {
                RenderToolbar(page, 0);
            }

            if (section != null)
            {
                var topTabs = ((IShellSectionController)section).GetItems();
                if (topTabs.Count > 1 && section.Stack.Count <= 1)
                {
                    RenderTabs(topTabs.Select(content => (content.Title, (Action)(() => section.CurrentItem = content), content == section.CurrentItem)), 0);
                }
            }

            if (page != null)
            {
                RenderPageContent(page, 1);
            }
            else
            {
                Line(1, "(empty)");
            }

            if (item != null && section != null && section.Stack.Count <= 1 && (page == null || Shell.GetTabBarIsVisible(page)))
            {
                var bottomTabs = ((IShellItemController)item).GetItems();
                if (bottomTabs.Count > 1)
                {
                    RenderTabs(bottomTabs.Select(tab => (tab.Title, (Action)(() => PhoneHost.SelectShellTab(shell, tab)), tab == section)), 0);
                }
            }
        }

        private void RenderTabs(IEnumerable<(string Title, Action Select, bool Selected)> tabs, int indent)
        {
            var parts = new List<string>();
            foreach (var tab in tabs)
            {
                var action = NewAction(null, tab.Select);
                action.TabName = tab.Title;
                parts.Add("[" + action.Number + "] " + (tab.Selected ? "*" + tab.Title + "*" : tab.Title));
                action.Text = parts.Last();
            }
            Line(indent, "tabs: " + string.Join("  ", parts));
        }

        private void RenderToolbar(Page page, int indent)
        {
            // Only enabled items are listed, and each is offered as a direct action. On Android,
            // items whose Order is Secondary sit in the overflow menu and can be reached only
            // after that menu is opened.
            foreach (var item in page.ToolbarItems.Where(i => ((IMenuItemController)i).IsEnabled))
            {
                AddAction(indent, "(toolbar) " + (item.Text ?? ImageText(item.IconImageSource)), item,
                    tap: () => ((IMenuItemController)item).Activate());
            }
        }

        private void RenderPageContent(Page page, int indent)
        {
            if (page.IsBusy)
            {
                Line(indent, "(busy)");
            }

            if (page is ContentPage contentPage)
            {
                if (contentPage.Content != null)
                {
                    Walk(contentPage.Content, indent);
                }
            }
            else
            {
                foreach (var child in ((IElementController)page).LogicalChildren)
                {
                    Walk(child, indent);
                }
            }
        }

        #endregion

        #region Views

        private void Walk(Element element, int indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    {
                        var text = LabelText(label);
                        // A label of only an icon glyph (e.g. a contact's not-synced mark) is named by its code point.
                        RenderLeaf(label, string.IsNullOrEmpty(text) && (TapOf(label) != null || !string.IsNullOrWhiteSpace(label.Text)) ? IconText(label.Text) : text, indent);
                        return;
                    }

                case Button button:
                    {
                        var text = Clean(TransformText(button.Text, button.TextTransform));
                        if (string.IsNullOrEmpty(text))
                        {
                            text = button.ImageSource == null ? "(button)" : ImageText(button.ImageSource);
                        }
                        AddAction(indent, "[ " + text + " ]" + Disabled(button), button,
                            tap: () => Enabled(button, () => { button.SendPressed(); button.SendReleased(); button.SendClicked(); }),
                            longPress: TouchLongPress(button));
                        return;
                    }

                case ImageButton imageButton:
                    AddAction(indent, "[ " + (imageButton.Source == null ? "(button)" : ImageText(imageButton.Source)) + " ]" + Disabled(imageButton), imageButton,
                        tap: () => Enabled(imageButton, () => { imageButton.SendPressed(); imageButton.SendReleased(); imageButton.SendClicked(); }),
                        longPress: TouchLongPress(imageButton));
                    return;

                case SearchBar searchBar:
                    AddAction(indent, "search " + Placeholder(searchBar.Placeholder) + ": " + searchBar.Text + Disabled(searchBar), searchBar,
                        type: text => Enabled(searchBar, () => _host.TypeInto(searchBar, text)),
                        enter: () => Enabled(searchBar, () => ((ISearchBarController)searchBar).OnSearchButtonPressed()));
                    return;

                case Entry entry:
                    AddAction(indent, "____ " + Placeholder(entry.Placeholder) + ": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text)
                        + (entry.IsReadOnly ? " (read-only)" : "") + (entry.IsFocused ? " (focused)" : "") + Disabled(entry), entry,
                        type: text => Enabled(entry, () => _host.TypeInto(entry, text)),
                        enter: () => Enabled(entry, () => entry.SendCompleted()),
                        tap: () => Enabled(entry, () => _host.FocusOn(entry)));
                    return;

                case Editor editor:
                    AddAction(indent, "____ (multi-line) " + Placeholder(editor.Placeholder) + ": " + editor.Text + Disabled(editor), editor,
                        type: text => Enabled(editor, () => _host.TypeInto(editor, text)),
                        tap: () => Enabled(editor, () => _host.FocusOn(editor)));
                    return;

                case Picker picker:
                    {
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                        AddAction(indent, "picker " + Placeholder(picker.Title) + ": " + selected + Disabled(picker)
                            + "   {" + string.Join(" | ", picker.Items) + "}", picker,
                            pick: text => Enabled(picker, () => _host.PickIn(picker, text)));
                        return;
                    }

                case DatePicker datePicker:
                    AddAction(indent, "date: " + datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "d" : datePicker.Format) + Disabled(datePicker), datePicker,
                        pick: text => Enabled(datePicker, () => datePicker.Date = DateTime.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                    return;

                case TimePicker timePicker:
                    AddAction(indent, "time: " + timePicker.Time + Disabled(timePicker), timePicker,
                        pick: text => Enabled(timePicker, () => timePicker.Time = TimeSpan.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                    return;

                case Switch @switch:
                    AddAction(indent, "switch: " + (@switch.IsToggled ? "on" : "off") + Disabled(@switch), @switch,
                        tap: () => Enabled(@switch, () => @switch.IsToggled = !@switch.IsToggled));
                    return;

                case CheckBox checkBox:
                    AddAction(indent, "checkbox: " + (checkBox.IsChecked ? "[x]" : "[ ]") + Disabled(checkBox), checkBox,
                        tap: () => Enabled(checkBox, () => checkBox.IsChecked = !checkBox.IsChecked));
                    return;

                case Slider slider:
                    AddAction(indent, "slider: " + slider.Value + " (" + slider.Minimum + ".." + slider.Maximum + ")" + Disabled(slider), slider,
                        pick: text => Enabled(slider, () => slider.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture)));
                    return;

                case Stepper stepper:
                    // A real stepper moves only by its Increment, through its two buttons. Here
                    // any number can be picked, and only the control's own minimum and maximum
                    // limit it.
                    AddAction(indent, "stepper: " + stepper.Value + Disabled(stepper), stepper,
                        pick: text => Enabled(stepper, () => stepper.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture)));
                    return;

                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(indent, "(working...)");
                    }
                    return;

                case ProgressBar progressBar:
                    Line(indent, "progress: " + Math.Round(progressBar.Progress * 100) + "%");
                    return;

                case ZXingBarcodeImageView barcode:
                    RenderLeaf(barcode, "barcode " + barcode.BarcodeFormat + ": " + barcode.BarcodeValue, indent);
                    return;

                case ZXingScannerView scanner:
                    AddAction(indent, "camera: barcode scanner" + (scanner.IsScanning ? " (scanning)" : " (off)") + "   (type " + "N <image file> shows it a picture)", scanner,
                        type: path => _host.ShowPictureToScanner(scanner, path));
                    return;

                case Image image:
                    RenderLeaf(image, image.Source == null ? "" : "image: " + ImageText(image.Source), indent);
                    return;

                case GoogleMap map:
                    RenderMap(map, indent);
                    return;

                case WebView webView:
                    // Only the address is written. The page is not loaded or drawn, so nothing
                    // inside it can be read or acted on, unlike on a phone.
                    Line(indent, "web page: " + ((webView.Source as UrlWebViewSource)?.Url ?? "(html)"));
                    return;

                case BoxView _:
                    return;

                case Xamarin.Forms.Shapes.Ellipse dot:
                    // A filled circle marks something (an unread alert).
                    RenderLeaf(dot, "(dot)", indent);
                    return;

                case ListView listView:
                    RenderListView(listView, indent);
                    return;

                case ItemsView itemsView:
                    RenderItemsView(itemsView, indent);
                    return;

                case TableView tableView:
                    RenderTableView(tableView, indent);
                    return;

                case RefreshView refreshView:
                    if (refreshView.IsRefreshing)
                    {
                        Line(indent, "(refreshing...)");
                    }
                    else if (refreshView.IsEnabled)
                    {
                        AddAction(indent, "(pull to refresh)", refreshView,
                            refresh: () => refreshView.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true));
                    }
                    if (refreshView.Content != null)
                    {
                        Walk(refreshView.Content, indent);
                    }
                    return;

                case View view:
                    RenderContainer(view, indent);
                    return;

                default:
                    foreach (var child in ((IElementController)element).LogicalChildren)
                    {
                        Walk(child, indent);
                    }
                    return;
            }
        }

        /// <summary>A layout or content view: its children, as one numbered block when the view itself is tappable.</summary>
        private void RenderContainer(View view, int indent)
        {
            var tap = TapOf(view);
            var longPress = TouchLongPress(view);
            var children = Children(view);

            if (tap == null && longPress == null)
            {
                foreach (var child in children)
                {
                    Walk(child, indent);
                }
                return;
            }

            var action = NewAction(view, tap, longPress: longPress);
            int start = _lines.Count;
            int firstAction = _actions.Count;
            foreach (var child in children)
            {
                Walk(child, indent + 1);
            }
            Block(action, start, firstAction, indent, Disabled(view));
        }

        /// <summary>Heads the lines from <paramref name="start"/> with the action's number; a lone plain line takes the number itself.</summary>
        private void Block(PhoneAction action, int start, int firstAction, int indent, string suffix)
        {
            var prefix = "[" + action.Number + "] ";
            if (_lines.Count == start)
            {
                action.Text = prefix + "(tap area)" + suffix;
                _lines.Add(Indent(indent) + action.Text);
            }
            else if (_actions.Count == firstAction)
            {
                // Plain text only: one line, the parts joined.
                action.Text = prefix + string.Join(" | ", _lines.Skip(start).Select(line => line.Trim())) + suffix;
                _lines.RemoveRange(start, _lines.Count - start);
                _lines.Add(Indent(indent) + action.Text);
            }
            else
            {
                action.Text = prefix + ">" + suffix;
                _lines.Insert(start, Indent(indent) + action.Text);
            }
        }

        private void RenderLeaf(View view, string text, int indent)
        {
            var tap = TapOf(view);
            var longPress = TouchLongPress(view);
            if (tap == null && longPress == null)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    Line(indent, text);
                }
                return;
            }
            AddAction(indent, (string.IsNullOrEmpty(text) ? "(icon)" : text) + Disabled(view), view, tap: tap, longPress: longPress);
        }

        private void RenderMap(GoogleMap map, int indent)
        {
            Line(indent, "map " + map.MapType + " at " + map.CameraPosition?.Target + " zoom " + map.CameraPosition?.Zoom);
            foreach (var pin in map.Pins)
            {
                var localPin = pin;
                AddAction(indent + 1, "pin: " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : ", " + pin.Address) + (map.SelectedPin == pin ? " (selected)" : ""), map,
                    tap: () =>
                    {
                        // On a phone, tapping the selected pin's info window raises
                        // InfoWindowClicked. Here a second tap on the pin that is already selected
                        // stands in for that.
                        if (map.SelectedPin == localPin)
                        {
                            map.SendInfoWindowClicked(localPin);
                        }
                        else
                        {
                            map.SelectedPin = localPin;
                        }
                    });
            }
        }

        #endregion

        #region Lists

        private void RenderItemsView(ItemsView itemsView, int indent)
        {
            if (itemsView is StructuredItemsView structured)
            {
                RenderSupplementary(itemsView, structured.Header, structured.HeaderTemplate, indent);
            }

            // Every item of the source is drawn and gets a view. Android's RecyclerView makes
            // views only for the rows on screen and a few around them.
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var views = _itemViews.GetOrCreateValue(itemsView);
            var shown = new HashSet<object>();

            // As Android's list binds a removed or replaced row afresh, the view of an item that leaves the items goes.
            if (itemsView.ItemsSource is INotifyCollectionChanged changing && !_watchedSources.TryGetValue(changing, out _))
            {
                _watchedSources.Add(changing, itemsView);
                changing.CollectionChanged += (sender, e) =>
                {
                    foreach (var old in e.OldItems?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        if (old != null && views.TryGetValue(old, out var oldView))
                        {
                            itemsView.RemoveLogicalChild(oldView);
                            views.Remove(old);
                        }
                    }
                };
            }

            if (items.Count == 0)
            {
                RenderSupplementary(itemsView, itemsView.EmptyView, itemsView.EmptyViewTemplate, indent);
            }
            else if (itemsView is GroupableItemsView groupable && groupable.IsGrouped)
            {
                foreach (var group in items)
                {
                    RenderSupplementary(itemsView, group, groupable.GroupHeaderTemplate, indent, group);
                    foreach (var item in (group as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        RenderItem(itemsView, views, item, indent + 1);
                        shown.Add(item);
                    }
                    RenderSupplementary(itemsView, null, groupable.GroupFooterTemplate, indent, group);
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (itemsView is CarouselView carousel && carousel.Position != i)
                    {
                        continue;
                    }
                    RenderItem(itemsView, views, items[i], indent);
                    shown.Add(items[i]);
                }
                if (itemsView is CarouselView carouselView && items.Count > 1)
                {
                    // On a phone a swipe moves the carousel one item at a time. This pick sets
                    // Position to any number at once.
                    AddAction(indent, "(item " + (carouselView.Position + 1) + " of " + items.Count + "; pick N <number> swipes)", carouselView,
                        pick: text => carouselView.Position = int.Parse(text) - 1);
                }
            }

            // Scrolling to the end of a list that loads more: its renderer reports the remaining-items threshold.
            if (itemsView.RemainingItemsThreshold >= 0 && items.Count > 0)
            {
                // On a phone the view raises this by itself, once scrolling brings the last
                // RemainingItemsThreshold items into view. Here it is raised only when this action
                // is tapped, whatever the threshold's size.
                AddAction(indent, "(end of the list: tap to scroll on)", itemsView, tap: itemsView.SendRemainingItemsThresholdReached);
            }

            // Views of items that left the list are recycled.
            foreach (var gone in views.Keys.Where(key => !shown.Contains(key)).ToList())
            {
                itemsView.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }

            if (itemsView.RemainingItemsThreshold >= 0 && items.Count > 0)
            {
                // The user scrolls to the end: the view is within its threshold of the last item and asks for more.
                AddAction(indent, "(scroll to the end)", itemsView, tap: itemsView.SendRemainingItemsThresholdReached);
            }

            if (itemsView is StructuredItemsView structuredFooter)
            {
                RenderSupplementary(itemsView, structuredFooter.Footer, structuredFooter.FooterTemplate, indent);
            }
        }

        private void RenderItem(ItemsView itemsView, Dictionary<object, View> views, object item, int indent)
        {
            if (item == null)
            {
                return;
            }

            if (!views.TryGetValue(item, out var view))
            {
                var template = itemsView.ItemTemplate?.SelectDataTemplate(item, itemsView);
                if (template != null)
                {
                    var content = template.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View;
                    if (view != null)
                    {
                        view.BindingContext = item;
                        itemsView.AddLogicalChild(view);
                    }
                }
                views[item] = view;
            }

            var selectable = itemsView as SelectableItemsView;
            var selectMode = selectable?.SelectionMode ?? SelectionMode.None;
            var isSelected = selectable != null && (selectMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item) : selectable.SelectedItems?.Contains(item) == true);
            var mark = isSelected ? " (selected)" : "";

            if (selectMode == SelectionMode.None)
            {
                if (view != null)
                {
                    Walk(view, indent);
                }
                else
                {
                    Line(indent, "- " + item);
                }
                return;
            }

            var action = NewAction(view ?? (Element)itemsView, () => _host.SelectItem(selectable, item));
            int start = _lines.Count;
            int firstAction = _actions.Count;
            if (view != null && view.IsVisible && TapOf(view) == null && !(view is Label) && !(view is Image))
            {
                // The item's own long press belongs to the item.
                action.LongPress = TouchLongPress(view);
                foreach (var child in Children(view))
                {
                    Walk(child, indent + 1);
                }
            }
            else if (view != null)
            {
                Walk(view, indent + 1);
            }
            else
            {
                Line(indent + 1, item.ToString());
            }
            Block(action, start, firstAction, indent, mark);
        }

        private void RenderSupplementary(ItemsView itemsView, object content, DataTemplate template, int indent, object bindingContext = null)
        {
            if (content is View view)
            {
                Walk(view, indent);
                return;
            }
            if (template != null)
            {
                var views = _supplementaryViews.GetOrCreateValue(itemsView);
                var key = new SupplementaryKey(template, bindingContext ?? content);
                if (!views.TryGetValue(key, out var made))
                {
                    made = template.SelectDataTemplate(bindingContext ?? content, itemsView)?.CreateContent() as View;
                    if (made != null)
                    {
                        made.BindingContext = bindingContext ?? content;
                        itemsView.AddLogicalChild(made);
                    }
                    views[key] = made;
                }
                if (made != null)
                {
                    Walk(made, indent);
                }
                return;
            }
            if (content != null && bindingContext == null)
            {
                Line(indent, content.ToString());
            }
        }

        private void RenderListView(ListView listView, int indent)
        {
            if (listView.Header is View header)
            {
                Walk(header, indent);
            }
            else if (listView.Header != null)
            {
                Line(indent, listView.Header.ToString());
            }

            if (listView.IsRefreshing)
            {
                Line(indent, "(refreshing...)");
            }
            else if (listView.IsPullToRefreshEnabled && listView.IsEnabled)
            {
                AddAction(indent, "(pull to refresh)", listView, refresh: () =>
                {
                    listView.SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                    ((IListViewController)listView).SendRefreshing();
                });
            }

            // All cells are drawn at once, though Android's list makes rows only as they scroll
            // into view.
            var templatedItems = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (listView.IsGroupingEnabled)
            {
                for (int g = 0; g < templatedItems.Count; g++)
                {
                    var group = templatedItems.GetGroup(g);
                    if (group.HeaderContent != null)
                    {
                        RenderCell(group.HeaderContent, indent, null);
                    }
                    for (int i = 0; i < group.Count; i++)
                    {
                        var groupIndex = g;
                        var index = i;
                        var cell = group[i];
                        RenderCell(cell, indent + 1, () => listView.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < templatedItems.Count; i++)
                {
                    var index = i;
                    var cell = templatedItems[i];
                    RenderCell(cell, indent, () => listView.NotifyRowTapped(index, cell));
                }
            }

            if (listView.Footer is View footer)
            {
                Walk(footer, indent);
            }
            else if (listView.Footer != null)
            {
                Line(indent, listView.Footer.ToString());
            }
        }

        private void RenderTableView(TableView tableView, int indent)
        {
            if (!string.IsNullOrEmpty(tableView.Root?.Title))
            {
                Line(indent, tableView.Root.Title);
            }
            var model = ((ITableViewController)tableView).Model;
            int sectionIndex = 0;
            foreach (var section in tableView.Root ?? new TableRoot())
            {
                if (!string.IsNullOrEmpty(section.Title))
                {
                    Line(indent, "-- " + section.Title + " --");
                }
                int rowIndex = 0;
                foreach (var cell in section)
                {
                    var s = sectionIndex;
                    var r = rowIndex;
                    RenderCell(cell, indent + 1, () => model.RowSelected(s, r));
                    rowIndex++;
                }
                sectionIndex++;
            }
        }

        /// <summary>A cell: tapping it runs <paramref name="tapped"/> (the list's or table's row selection).</summary>
        private void RenderCell(Cell cell, int indent, Action tapped)
        {
            if (!cell.IsEnabled)
            {
                tapped = null;
            }

            switch (cell)
            {
                case SwitchCell switchCell:
                    AddAction(indent, switchCell.Text + " switch: " + (switchCell.On ? "on" : "off"), switchCell,
                        tap: () => switchCell.On = !switchCell.On);
                    break;

                case EntryCell entryCell:
                    AddAction(indent, entryCell.Label + " ____ " + Placeholder(entryCell.Placeholder) + ": " + entryCell.Text, entryCell,
                        type: text => entryCell.Text = text,
                        enter: () => ((IEntryCellController)entryCell).SendCompleted());
                    break;

                default:
                    var action = tapped != null ? NewAction(cell, tapped) : null;
                    int start = _lines.Count;
                    int firstAction = _actions.Count;
                    int inner = action != null ? indent + 1 : indent;
                    switch (cell)
                    {
                        case ViewCell viewCell when viewCell.View != null:
                            Walk(viewCell.View, inner);
                            break;
                        case ImageCell imageCell:
                            Line(inner, "image: " + ImageText(imageCell.ImageSource) + " " + imageCell.Text + (string.IsNullOrEmpty(imageCell.Detail) ? "" : " / " + imageCell.Detail));
                            break;
                        case TextCell textCell:
                            Line(inner, textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail));
                            break;
                    }
                    if (action != null)
                    {
                        Block(action, start, firstAction, indent, "");
                    }
                    break;
            }

            // On a phone these items appear only after a long press on the cell. Here each one is
            // listed and can be tapped straight away.
            foreach (var menuItem in cell.ContextActions)
            {
                var item = menuItem;
                AddAction(indent + 1, "(long-press menu) " + item.Text, item, tap: () => ((IMenuItemController)item).Activate());
            }
        }

        #endregion

        #region Helpers

        private static IEnumerable<Element> Children(View view)
        {
            switch (view)
            {
                case ScrollView scrollView:
                    // Everything inside the scroll view is listed, whatever the scroll position. A
                    // phone shows only the part that fits on the screen.
                    return scrollView.Content != null ? new Element[] { scrollView.Content } : new Element[0];
                case Grid grid:
                    // Reading order: row by row, then column by column.
                    return grid.Children.Select((child, index) => (child, index))
                        .OrderBy(c => Grid.GetRow(c.child)).ThenBy(c => Grid.GetColumn(c.child)).ThenBy(c => c.index)
                        .Select(c => (Element)c.child).ToList();
                default:
                    return ((IElementController)view).LogicalChildren.ToList();
            }
        }

        /// <summary>What a tap on the view runs on a phone: its TouchEffect command, then its tap gestures.</summary>
        private Action TapOf(View view)
        {
            var command = TouchEffect.GetCommand(view);
            // Every tap recognizer fires on one tap here, whatever its NumberOfTapsRequired; on a
            // phone, a recognizer that needs two taps ignores a single one. InputTransparent is
            // not checked either, while a phone delivers no touch to such a view.
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (command == null && taps.Count == 0)
            {
                return null;
            }
            return () => Enabled(view, () =>
            {
                if (command != null)
                {
                    var parameter = TouchEffect.GetCommandParameter(view);
                    if (command.CanExecute(parameter))
                    {
                        command.Execute(parameter);
                    }
                }
                foreach (var tap in taps)
                {
                    tap.SendTapped(view);
                }
            });
        }

        private Action TouchLongPress(View view)
        {
            var command = TouchEffect.GetLongPressCommand(view);
            if (command == null)
            {
                return null;
            }
            return () => Enabled(view, () =>
            {
                var parameter = TouchEffect.GetLongPressCommandParameter(view);
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            });
        }

        private void Enabled(VisualElement element, Action action)
        {
            if (!element.IsEnabled)
            {
                // A phone gives no feedback when a disabled control is touched. Here nothing runs
                // either, but the output says so.
                _host.Say("(that element is disabled)");
                return;
            }
            action();
        }

        private static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        private static string Placeholder(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : "(" + placeholder + ")";

        private static string LabelText(Label label)
        {
            string text;
            if (label.FormattedText != null)
            {
                text = string.Concat(label.FormattedText.Spans.Select(span => TransformText(span.Text, span.TextTransform)));
            }
            else
            {
                text = label.Text;
            }
            return Clean(TransformText(text, label.TextTransform));
        }

        private static string TransformText(string text, TextTransform transform)
        {
            if (text == null)
            {
                return null;
            }
            switch (transform)
            {
                case TextTransform.Uppercase:
                    return text.ToUpperInvariant();
                case TextTransform.Lowercase:
                    return text.ToLowerInvariant();
                default:
                    return text;
            }
        }

        /// <summary>Drops icon-font glyphs (private use characters) and keeps multi-line text on one line.</summary>
        private static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var builder = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length)
                {
                    int codePoint = char.ConvertToUtf32(c, text[i + 1]);
                    i++;
                    // Code points from U+F0000 up, the supplementary private use planes, are
                    // dropped like those of U+E000 to U+F8FF, though a phone draws them with the
                    // app's icon font.
                    if (codePoint < 0xF0000)
                    {
                        builder.Append(char.ConvertFromUtf32(codePoint));
                    }
                    continue;
                }
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    continue;
                }
                builder.Append(c == '\r' ? ' ' : c == '\n' ? '/' : c);
            }
            return builder.ToString().Trim();
        }

        /// <summary>An icon-font glyph, named by its code point (the phone has no font to draw it).</summary>
        private static string IconText(string glyph)
        {
            if (string.IsNullOrEmpty(glyph))
            {
                return "(icon)";
            }
            // The first code point is written as hex, at least four digits, in place of the glyph
            // a phone would draw from the icon font.
            return "(icon " + char.ConvertToUtf32(glyph, 0).ToString("X4") + ")";
        }

        private static string ImageText(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return "(no image)";
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return IconText(font.Glyph);
                case StreamImageSource _:
                    return "(picture)";
                default:
                    return source.ToString();
            }
        }

        internal static string Describe(Page page)
        {
            if (page == null)
            {
                return "(none)";
            }
            var title = page.Title;
            if (string.IsNullOrEmpty(title) && page.Parent is ShellContent content)
            {
                title = content.Title;
            }
            return (string.IsNullOrEmpty(title) ? "" : "\"" + title + "\" ") + "(" + page.GetType().Name + ")";
        }

        private static string Indent(int indent) => new string(' ', indent * 2);

        private void Line(int indent, string text) => _lines.Add(Indent(indent) + text);

        private PhoneAction NewAction(Element element, Action tap, Action longPress = null, Action<string> type = null,
            Action enter = null, Action<string> pick = null, Action refresh = null)
        {
            var action = new PhoneAction
            {
                Number = _actions.Count + 1,
                Element = element,
                Tap = tap,
                LongPress = longPress,
                Type = type,
                Enter = enter,
                Pick = pick,
                Refresh = refresh,
            };
            _actions.Add(action);
            return action;
        }

        private void AddAction(int indent, string text, Element element, Action tap = null, Action longPress = null,
            Action<string> type = null, Action enter = null, Action<string> pick = null, Action refresh = null)
        {
            var action = NewAction(element, tap, longPress, type, enter, pick, refresh);
            action.Text = "[" + action.Number + "] " + text;
            Line(indent, action.Text);
        }

        #endregion

        private sealed class SupplementaryKey
        {
            private readonly DataTemplate _template;
            private readonly object _context;

            public SupplementaryKey(DataTemplate template, object context)
            {
                _template = template;
                _context = context;
            }

            public override bool Equals(object obj) => obj is SupplementaryKey other && other._template == _template && Equals(other._context, _context);

            public override int GetHashCode() => (_template?.GetHashCode() ?? 0) ^ (_context?.GetHashCode() ?? 0);
        }
    }
}
