// Stand-in for the phone's screen (the renderers of Xamarin.Forms' Android platform): draws the page on top as text,
// numbering what can be read or touched, and does what a touch on each would do. Runs on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace SydeLio.Launcher
{
    /// <summary>Something on screen that has a number.</summary>
    public class Target
    {
        public int Number { get; internal set; }
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public Element Element { get; internal set; }
        internal Action Tap;
        internal object Item;
        internal ItemsView ItemsView;
    }

    public class Screen
    {
        readonly Dictionary<ItemsView, (object Source, Dictionary<object, View> Views)> itemViews = new Dictionary<ItemsView, (object, Dictionary<object, View>)>();
        List<Target> targets = new List<Target>();
        List<Func<string>> lines;
        int depth;

        public IReadOnlyList<Target> Targets => targets;

        /// <summary>What pulling the list down does (the first refreshable list on screen), or null.</summary>
        public Action Refresh { get; private set; }

        public string Render(Platform platform)
        {
            targets = new List<Target>();
            lines = new List<Func<string>>();
            Refresh = null;
            var page = platform?.CurrentPage;
            if (page == null)
                return "(no page)\n";
            var shown = platform.ShownPages;
            var navigation = shown.OfType<NavigationPage>().LastOrDefault();
            var flyout = shown.OfType<FlyoutPage>().LastOrDefault();
            var modal = Application.Current?.NavigationProxy.ModalStack.Count > 0;
            var bar = new List<string>();
            if (flyout != null && flyout.IsPresented)
                bar.Add("menu open");
            else if ((navigation != null && navigation.StackDepth > 1) || modal)
                bar.Add("< back");
            else if (flyout != null)
                bar.Add("= menu");
            if (platform.BusyCount > 0)
                bar.Add("busy");
            Line($"== {page.Title ?? navigation?.Title ?? page.GetType().Name} ==" + (bar.Count > 0 ? $"  [{string.Join("] [", bar)}]" : ""));
            foreach (var tabs in shown.OfType<MultiPage<Page>>())
                foreach (var tab in tabs.Children)
                    Add("tab", tab.Title + (tab == tabs.CurrentPage ? " *" : ""), tab, () => tabs.CurrentPage = tab);
            var toolbar = (flyout != null && flyout.IsPresented ? new[] { page } : shown).SelectMany(p => p.ToolbarItems).Distinct().ToList();
            foreach (var item in toolbar)
                Add("toolbar", string.IsNullOrEmpty(item.Text) ? Describe(item.IconImageSource) : item.Text, item, () => ((IMenuItemController)item).Activate(), !item.IsEnabled);
            if (page is ContentPage content)
                Visit(content.Content, null);
            return string.Concat(lines.Select(l => l() + "\n"));
        }

        void Line(string line)
        {
            var indent = new string(' ', 2 * depth);
            lines.Add(() => indent + line);
        }

        Target Add(string kind, string label, Element element, Action tap, bool disabled = false, string value = null)
        {
            var target = new Target { Number = targets.Count + 1, Kind = kind, Text = label?.Trim() ?? "", Element = element, Tap = disabled ? null : tap };
            targets.Add(target);
            var indent = new string(' ', 2 * depth);
            lines.Add(() => indent + (kind == "label" ? $"[{target.Number}] {target.Text}" : $"[{target.Number}] ({kind}) {target.Text}".TrimEnd())
                + (value == null ? "" : $" = {value}") + (target.Tap == null && disabled ? " (disabled)" : ""));
            return target;
        }

        static string LabelText(Label label) =>
            Printable(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        // Icon-font glyphs (private-use characters) by the names the app's FontAwesome and Material Design classes give them.
        static readonly Lazy<Dictionary<string, string>> glyphs = new Lazy<Dictionary<string, string>>(() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => t.Namespace == "FontAwesome" || t.Name == "DefsMaterialDesign")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(string)))
                .GroupBy(f => (string)f.GetRawConstantValue()).ToDictionary(g => g.Key, g => g.First().Name));

        // A finger on a button: down (Pressed), up (Released), then Clicked, as the Android renderer reports them.
        static void Press(IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        static string Printable(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (glyphs.Value.TryGetValue(s.Trim(), out var name))
                return $"<{name}>";
            var text = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                int code = s[i];
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                    code = char.ConvertToUtf32(s[i], s[++i]);
                if (!(code >= 0xE000 && code <= 0xF8FF || code >= 0xF0000))
                    text.Append(char.ConvertFromUtf32(code));
            }
            return text.ToString();
        }

        void Visit(Element element, Target row)
        {
            if (element == null || element is VisualElement v && !v.IsVisible)
                return;
            bool disabled = element is VisualElement ve && !ve.IsEnabled;
            switch (element)
            {
                case Label label:
                    var labelText = LabelText(label);
                    if (string.IsNullOrWhiteSpace(labelText))
                        break;
                    if (row != null && FindTap(label, row) == null)
                    {
                        row.Text = string.IsNullOrEmpty(row.Text) ? labelText.Trim() : row.Text + " | " + labelText.Trim();
                        break;
                    }
                    Add("label", labelText, label, Touch(label, row));
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        Add("link", Printable(span.Text), span, () => span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label));
                    break;
                case Button button:
                    Add("button", Printable(button.Text), button, () => Press(button), disabled);
                    break;
                case ImageButton imageButton:
                    Add("button", Describe(imageButton.Source), imageButton, () => Press(imageButton), disabled);
                    break;
                case Entry entry:
                    Add("entry", entry.Placeholder, entry, null, disabled, Quote(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text));
                    break;
                case Editor editor:
                    Add("editor", editor.Placeholder, editor, null, disabled, Quote(editor.Text));
                    break;
                case SearchBar search:
                    Add("search", search.Placeholder, search, null, disabled, Quote(search.Text));
                    break;
                case Switch toggle:
                    Add("switch", "", toggle, () => toggle.IsToggled = !toggle.IsToggled, disabled, toggle.IsToggled ? "on" : "off");
                    break;
                case CheckBox check:
                    Add("checkbox", "", check, () => check.IsChecked = !check.IsChecked, disabled, check.IsChecked ? "[x]" : "[ ]");
                    break;
                case RadioButton radio:
                    Add("radio", radio.Content?.ToString(), radio, () => radio.IsChecked = true, disabled, radio.IsChecked ? "(o)" : "( )");
                    break;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                    Add("picker", picker.Title, picker, null, disabled, Quote(selected) + $"  {{{string.Join(" | ", picker.Items)}}}");
                    break;
                case DatePicker date:
                    Add("date", "", date, null, disabled, date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    break;
                case TimePicker time:
                    Add("time", "", time, null, disabled, time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
                    break;
                case Slider slider:
                    Add("slider", $"{slider.Minimum}..{slider.Maximum}", slider, null, disabled, slider.Value.ToString(CultureInfo.InvariantCulture));
                    break;
                case Stepper stepper:
                    Add("stepper", $"{stepper.Minimum}..{stepper.Maximum}", stepper, null, disabled, stepper.Value.ToString(CultureInfo.InvariantCulture));
                    break;
                case ProgressBar progress:
                    Line($"(progress {progress.Progress:P0})");
                    break;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        Line("(working...)");
                    break;
                case ListView list:
                    VisitList(list);
                    break;
                case ItemsView items:
                    VisitItems(items);
                    break;
                case RefreshView refresh:
                    if (refresh.IsRefreshing)
                        Line("(refreshing...)");
                    else if (refresh.IsEnabled)
                        Refresh ??= () => ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true); // as the pull does: keeps the page's binding
                    Visit(refresh.Content, row);
                    break;
                case SwipeView swipe:
                    Visit(swipe.Content, row);
                    foreach (var item in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(i => i != null).SelectMany(i => i).OfType<SwipeItem>().Where(i => i.IsVisible))
                        Add("swipe", item.Text, item, () => item.OnInvoked(), !item.IsEnabled);
                    break;
                case ContentView contentView:
                    Group(contentView, row, () => Visit(contentView.Content, row));
                    break;
                case ScrollView scroll:
                    Visit(scroll.Content, row);
                    break;
                case Layout layout:
                    Group(layout, row, () =>
                    {
                        foreach (var child in layout.Children)
                            Visit(child, row);
                    });
                    break;
                case Image _:
                case BoxView _:
                case Xamarin.Forms.Shapes.Shape _:
                    if (Gesture(element) != null)
                        Add("image", element is Image image ? Describe(image.Source) : element.GetType().Name, element, Touch(element, row));
                    break;
                case dotMorten.Xamarin.Forms.AutoSuggestBox suggest:
                    Add("suggest", suggest.PlaceholderText, suggest, null, disabled, Quote(suggest.Text)
                        + (suggest.ItemsSource?.Count > 0 ? $"  {{{string.Join(" | ", suggest.ItemsSource.Cast<object>())}}}" : ""));
                    break;
                case View view:
                    // Views drawn by other packages (maps, charts): their kind, and what is in them.
                    if (!view.GetType().Name.Contains("Image"))
                        Line($"({view.GetType().Name})");
                    foreach (var child in ((IElementController)view).LogicalChildren)
                        Visit(child, row);
                    break;
            }
        }

        // A container someone can tap (a tap gesture on a frame or layout) gets a number; what is in it is indented.
        void Group(View view, Target row, Action children)
        {
            if (Gesture(view) == null)
            {
                children();
                return;
            }
            var area = Add("tap", "", view, Touch(view, row));
            var first = targets.Count;
            depth++;
            children();
            depth--;
            // What the tappable area says, on its own line.
            area.Text = string.Join(" | ", targets.Skip(first).Where(t => t.Kind == "label").Select(t => t.Text));
        }

        static TapGestureRecognizer Gesture(Element element) =>
            (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        // The nearest tap gesture at or above the element, not past the list row it is in.
        static (TapGestureRecognizer gesture, View view)? FindTap(Element element, Target row)
        {
            for (var e = element; e != null && !(e is Page) && !(e is ItemsView) && !(e is ListView); e = e.Parent)
            {
                var gesture = Gesture(e);
                if (gesture != null)
                    return (gesture, (View)e);
                if (row != null && e == row.Element)
                    break;
            }
            return null;
        }

        static Action Touch(Element element, Target row) => () =>
        {
            var tap = FindTap(element, row);
            if (tap != null)
                tap.Value.gesture.SendTapped(tap.Value.view);
            else
                row?.Tap?.Invoke();
        };

        void VisitList(ListView list)
        {
            Visit(list.HeaderElement, null);
            if (list.IsRefreshing)
                Line("(refreshing...)");
            else if (list.IsPullToRefreshEnabled && list.RefreshAllowed)
                Refresh ??= list.BeginRefresh;
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var groups = list.IsGroupingEnabled ? Enumerable.Range(0, templated.Count).Select(g => (g, templated.GetGroup(g))).ToList() : new List<(int, ITemplatedItemsList<Cell>)> { (-1, templated) };
            int rows = 0;
            foreach (var (index, group) in groups)
            {
                if (index >= 0)
                    Line($"-- {CellText(group.HeaderContent) ?? list.GetDisplayTextFromGroup(group.BindingContext)} --");
                for (int i = 0; i < group.Count; i++, rows++)
                {
                    var cell = group[i];
                    int g = index, n = i;
                    VisitCell(cell, () => { if (g >= 0) list.NotifyRowTapped(g, n, cell); else list.NotifyRowTapped(n, cell); });
                }
            }
            if (rows == 0)
                Line("(empty list)");
            Visit(list.FooterElement, null);
        }

        static string CellText(Cell cell) => cell switch
        {
            TextCell t => string.Join(" | ", new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s))),
            SwitchCell s => s.Text,
            EntryCell e => e.Label,
            _ => null
        };

        void VisitCell(Cell cell, Action tap)
        {
            var row = Add("row", CellText(cell), cell, tap, !cell.IsEnabled);
            depth++;
            switch (cell)
            {
                case SwitchCell s:
                    Add("switch", s.Text, s, () => s.On = !s.On, !s.IsEnabled, s.On ? "on" : "off");
                    break;
                case EntryCell e:
                    Add("entry", e.Label, e, null, !e.IsEnabled, Quote(e.Text));
                    break;
                case ViewCell viewCell:
                    row.Element = viewCell.View;
                    Visit(viewCell.View, row);
                    break;
            }
            foreach (var action in cell.ContextActions)
                Add("action", action.Text, action, () => ((IMenuItemController)action).Activate(), !action.IsEnabled);
            depth--;
        }

        void VisitItems(ItemsView items)
        {
            if (items is StructuredItemsView structured)
                Visit(ItemView(items, structured.Header, structured.HeaderTemplate, "header"), null);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var grouped = items is GroupableItemsView g && g.IsGrouped;
            int count = 0;
            foreach (var entry in source)
            {
                if (grouped && entry is IEnumerable group)
                {
                    var header = ItemView(items, entry, ((GroupableItemsView)items).GroupHeaderTemplate, "group");
                    if (header != null)
                        Visit(header, null);
                    else
                        Line($"-- {entry} --");
                    foreach (var item in group)
                    {
                        VisitItem(items, item);
                        count++;
                    }
                }
                else
                {
                    VisitItem(items, entry);
                    count++;
                }
            }
            if (count == 0)
            {
                if (items.EmptyView is string empty)
                    Line(empty);
                else
                    Visit(ItemView(items, items.EmptyView, items.EmptyViewTemplate, "empty"), null);
            }
            if (items is StructuredItemsView footer)
                Visit(ItemView(items, footer.Footer, footer.FooterTemplate, "footer"), null);
        }

        void VisitItem(ItemsView items, object item)
        {
            var view = ItemView(items, item, items.ItemTemplate, item);
            var selectable = items as SelectableItemsView;
            var selected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true);
            var row = Add("row", view == null ? item?.ToString() : "", view, null);
            row.Item = item;
            row.ItemsView = items;
            row.Tap = () =>
            {
                if (selectable != null && selectable.SelectionMode == SelectionMode.Single)
                    selectable.SelectedItem = item;
                else if (selectable != null && selectable.SelectionMode == SelectionMode.Multiple)
                {
                    var list = selectable.SelectedItems.ToList();
                    if (!list.Remove(item))
                        list.Add(item);
                    selectable.UpdateSelectedItems(list);
                }
                else if (view != null)
                {
                    var inner = Descendants(view).Select(Gesture).FirstOrDefault(t => t != null);
                    inner?.SendTapped((View)Descendants(view).First(e => Gesture(e) == inner));
                }
            };
            depth++;
            Visit(view, row);
            depth--;
            if (selected)
                row.Text += " *";
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        // The view an items view shows for an item, made from its template once and kept, as a renderer keeps its cells.
        View ItemView(ItemsView items, object item, DataTemplate template, object key)
        {
            if (item == null)
                return null;
            if (item is View ready)
                return ready;
            // a new ItemsSource gets new views, as the renderer makes a new adapter for it
            if (!itemViews.TryGetValue(items, out var cached) || cached.Source != items.ItemsSource)
            {
                foreach (var old in cached.Views?.Values ?? Enumerable.Empty<View>())
                    items.RemoveLogicalChild(old);
                itemViews[items] = cached = (items.ItemsSource, new Dictionary<object, View>());
            }
            var views = cached.Views;
            if (views.TryGetValue(key, out var view))
                return view;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            if (template == null)
                return null;
            var content = template.CreateContent();
            view = content is ViewCell cell ? cell.View : content as View;
            if (view == null)
                return null;
            view.BindingContext = item;
            items.AddLogicalChild(view);
            views[key] = view;
            return view;
        }

        static string Quote(string s) => s == null ? "\"\"" : $"\"{s}\"";

        static string Describe(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            FontImageSource f => Printable(f.Glyph),
            UriImageSource u => u.Uri?.ToString(),
            null => "",
            _ => source.GetType().Name
        };
    }
}
