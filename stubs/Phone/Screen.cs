// What the phone shows: the visible views of a page in order, as text, and what a tap on each does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lk.Phone
{
    /// <summary>One shown view: its text as matched by commands, and as printed.</summary>
    public sealed class Node
    {
        public Element Element;
        public string Text;
        public string Shown;
        public int Row = -1;
    }

    internal sealed class Screen
    {
        private static readonly MethodInfo nameOf = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, Xamarin.Forms.View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, Xamarin.Forms.View>>();

        public readonly List<Node> Nodes = new List<Node>();
        public readonly List<Node> Bar = new List<Node>();
        /// <summary>The items an open SwipeView shows (PhoneHost sets them when it opens or closes).</summary>
        public static readonly ConditionalWeakTable<SwipeView, SwipeItems> Revealed = new ConditionalWeakTable<SwipeView, SwipeItems>();

        private readonly Dictionary<Element, Action> rowTaps = new Dictionary<Element, Action>();
        private int rows, row = -1;

        /// <summary>The x:Name an element was given in its XAML, else its AutomationId.</summary>
        public static string Name(Element e)
        {
            for (var p = e; p != null; p = p.Parent)
                if (NameScope.GetNameScope(p) is NameScope scope && nameOf.Invoke(scope, new object[] { e }) is string name)
                    return name;
            return e.AutomationId;
        }

        public Screen(Page page, IList<Page> chain, bool popup)
        {
            var leaf = chain.LastOrDefault() ?? page;
            // The navigation bar shows the page on the navigation stack (a TabbedPage, not its tab).
            var top = chain.LastOrDefault(p => p.Parent is NavigationPage) ?? leaf;
            Title = popup ? "popup (" + page.GetType().Name + ")" : (top.Title + " (" + leaf.GetType().Name + ")").TrimStart();
            if (popup) chain = new[] { page };
            foreach (var tabbed in chain.OfType<TabbedPage>())
                foreach (var tab in tabbed.Children)
                    Bar.Add(new Node { Element = tab, Text = tab.Title, Shown = tab == tabbed.CurrentPage ? "[*" + tab.Title + "*]" : "[" + tab.Title + "]" });
            foreach (var p in chain.Append(page).Distinct())
                foreach (var item in p.ToolbarItems)
                {
                    var caption = string.IsNullOrEmpty(item.Text) && item.IconImageSource != null ? SourceName(item.IconImageSource) : item.Text;
                    Bar.Add(new Node { Element = item, Text = caption, Shown = "[" + caption + "]" });
                }
            if (!popup && NavigationPage.GetTitleView(top) is Xamarin.Forms.View titleView)
                Walk(titleView);
            Walk(popup ? page : leaf);
        }

        public string Title { get; }

        public override string ToString()
        {
            var lines = new List<string> { "== " + Title };
            if (Bar.Count > 0) lines.Add("bar: " + string.Join(" ", Bar.Select(n => n.Shown)));
            for (var i = 0; i < Nodes.Count; i++)
            {
                var first = i;
                while (Nodes[first].Row >= 0 && i + 1 < Nodes.Count && Nodes[i + 1].Row == Nodes[first].Row) i++;
                var shown = Nodes.Skip(first).Take(i - first + 1).Select(n => n.Shown);
                lines.Add(Nodes[first].Row < 0 ? Nodes[first].Shown : "- " + string.Join(" | ", shown));
            }
            return string.Join("\n", lines);
        }

        /// <summary>What tapping this node does on a phone: the topmost that takes the tap, i.e. the
        /// outermost view laid over it or one of its containers later in the same grid cell (a
        /// transparent button over a label or a card), else the nearest button, tap gesture or list row.
        /// A disabled container takes the taps of what is inside it.</summary>
        public Action TapOf(Node node)
        {
            if (node.Element is ToolbarItem item) return () => ((IMenuItemController)item).Activate();
            if (node.Element is Page tab && tab.Parent is TabbedPage tabbed) return () => tabbed.CurrentPage = tab;
            Action tap = null;
            var found = false;
            for (var e = node.Element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement v && !v.IsEnabled) (tap, found) = (null, true);
                else if (!found && (Own(e) ?? rowTaps.GetValueOrDefault(e)) is Action own) (tap, found) = (own, true);
                if (Over(e, node.Element) is Action over) (tap, found) = (over, true);
            }
            return tap;
        }

        private static Action Own(Element e)
        {
            if (e is VisualElement v && (!v.IsVisible || !v.IsEnabled)) return null;
            if (e is Button b) return b.SendClicked;
            if (e is ImageButton ib) return ib.SendClicked;
            if (e is ISwipeItem swipeItem) return () =>
            {
                swipeItem.OnInvoked();
                if (e.Parent is SwipeItems items && items.SwipeBehaviorOnInvoked != SwipeBehaviorOnInvoked.RemainOpen) (items.Parent as SwipeView)?.Close();
            };
            if (e is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                return () => tap.SendTapped(view);
            return null;
        }

        /// <summary>Where laid out, only a view that covers the tapped view's centre (to a point: views
        /// measure their text as nothing here) is over it: a button at the foot of a cell is not over a
        /// list higher in that cell.</summary>
        private static Action Over(Element e, Element tapped)
        {
            if (!(e is Xamarin.Forms.View v) || !(v.Parent is Grid grid)) return null;
            bool Meet(int a, int an, int b, int bn) => a < b + Math.Max(bn, 1) && b < a + Math.Max(an, 1);
            var at = Centre(tapped, grid);
            return grid.Children.SkipWhile(c => c != v).Skip(1)
                .Where(c => Meet(Grid.GetRow(v), Grid.GetRowSpan(v), Grid.GetRow(c), Grid.GetRowSpan(c))
                    && Meet(Grid.GetColumn(v), Grid.GetColumnSpan(v), Grid.GetColumn(c), Grid.GetColumnSpan(c))
                    && (at == null || c.Width < 0 || c.Bounds.Inflate(1, 1).Contains(at.Value)))
                .Select(Own).LastOrDefault(a => a != null);
        }

        /// <summary>The centre of a view (of its nearest laid-out container: list items are not) in the grid's space.</summary>
        private static Point? Centre(Element e, Grid grid)
        {
            while (e is VisualElement u && u.Width < 0) e = e.Parent;
            if (!(e is VisualElement view)) return null;
            var at = view.Bounds.Center;
            for (var up = view.Parent as VisualElement; up != grid; up = up.Parent as VisualElement)
            {
                if (up == null || up.Width < 0) return null;
                at = at.Offset(up.X - ((up as ScrollView)?.ScrollX ?? 0), up.Y - ((up as ScrollView)?.ScrollY ?? 0));
            }
            return at;
        }

        private void Add(Element e, string text, string shown = null)
        {
            if (!string.IsNullOrWhiteSpace(text) || shown != null)
                Nodes.Add(new Node { Element = e, Text = text ?? "", Shown = shown ?? text, Row = row });
        }

        private void Field(Element e, string text, string placeholder, string suffix = "")
        {
            var label = Name(e) ?? placeholder ?? e.GetType().Name.ToLowerInvariant();
            Add(e, label, label + ": " + (string.IsNullOrEmpty(text) ? "_" : text) + suffix);
        }

        private void Walk(Element e)
        {
            if (e is VisualElement visual && !visual.IsVisible) return;
            switch (e)
            {
                case Label l: Add(l, l.Text ?? l.FormattedText?.ToString()); return;
                case Button b:
                    var caption = string.IsNullOrEmpty(b.Text) ? (b.ImageSource == null ? null : SourceName(b.ImageSource)) : b.Text;
                    if (caption != null) Add(b, caption, "[" + caption + "]");
                    return;
                case ImageButton ib: Add(ib, SourceName(ib.Source), "[" + SourceName(ib.Source) + "]"); return;
                case Entry en: Field(en, en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text, en.Placeholder); return;
                case Editor ed: Field(ed, ed.Text, ed.Placeholder); return;
                case SearchBar sb: Field(sb, sb.Text, sb.Placeholder); return;
                case Picker p: Field(p, p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null, p.Title, " (" + string.Join(" / ", p.Items) + ")"); return;
                case DatePicker dp: Field(dp, dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format), null); return;
                case TimePicker tp: Field(tp, DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format), null); return;
                case Switch sw: Field(sw, sw.IsToggled ? "on" : "off", null); return;
                case CheckBox cb: Field(cb, cb.IsChecked ? "[x]" : "[ ]", null); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add(ai, "(busy)"); return;
                case Image img: if (TapOf(new Node { Element = img }) != null) Add(img, SourceName(img.Source), "(" + SourceName(img.Source) + ")"); return;
                case WebView web: WebText(web); return;
                case FormsWebView fw: Add(fw, fw.Source, "(web " + fw.Source + ")"); return;
                case ListView list: List(list); return;
                case ItemsView items: Items(items); return;
                case SwipeItem si: if (si.IsVisible) Add(si, si.Text, "[" + si.Text + "]"); return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Walk(child);
            if (e is SwipeView swipe && Revealed.TryGetValue(swipe, out var revealed) && revealed != null)
                foreach (var item in revealed.OfType<Element>())
                    Walk(item);
        }

        private static string SourceName(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            _ => "image",
        };

        private void WebText(WebView web)
        {
            if (web.Source is UrlWebViewSource url) { Add(web, url.Url, "(web " + url.Url + ")"); return; }
            var html = (web.Source as HtmlWebViewSource)?.Html ?? "";
            // Unlike a real WebView, which renders the page, HTML content is only turned into text
            // lines here: script and style blocks are dropped, line breaks and closing block tags
            // start a new line, closing table cells become spaces, other tags are stripped,
            // entities are decoded and runs of whitespace collapse to one space.
            html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</(p|div|tr|li|h\d|table)>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</t[dh]>", " ", RegexOptions.IgnoreCase);
            foreach (var line in WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Split('\n'))
                Add(web, Regex.Replace(line, @"\s+", " ").Trim());
        }

        private void InRow(Element root, Action tap, Action walk)
        {
            var outer = row;
            row = ++rows;
            if (root != null) rowTaps[root] = tap;
            walk();
            row = outer;
        }

        private void List(ListView list)
        {
            if (list.HeaderElement != null) Walk(list.HeaderElement);
            var items = list.TemplatedItems;
            if (list.IsGroupingEnabled)
                for (var g = 0; g < items.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
                    if (group.HeaderContent != null) InRow(null, null, () => Cell(group.HeaderContent));
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (gi, ii, cell) = (g, i, group[i]);
                        InRow(cell, () => list.NotifyRowTapped(gi, ii, cell), () => Cell(cell));
                    }
                }
            else
                for (var i = 0; i < items.Count; i++)
                {
                    var (ii, cell) = (i, items[i]);
                    InRow(cell, () => list.NotifyRowTapped(ii, cell), () => Cell(cell));
                }
            if (list.FooterElement != null) Walk(list.FooterElement);
        }

        private void Cell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell vc: if (vc.View != null) Walk(vc.View); break;
                case TextCell tc: Add(tc, tc.Text); Add(tc, tc.Detail); break;
                case SwitchCell sc: Add(sc, sc.Text, sc.Text + ": " + (sc.On ? "on" : "off")); break;
                case EntryCell ec: Add(ec, ec.Label, ec.Label + ": " + ec.Text); break;
            }
        }

        private void Items(ItemsView items)
        {
            if (items is StructuredItemsView s) HeaderOrFooter(items, s.Header);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var views = itemViews.GetOrCreateValue(items);
            var shown = new Dictionary<object, Xamarin.Forms.View>(ReferenceEqualityComparer.Instance);
            Xamarin.Forms.View ViewOf(object item, DataTemplate template)
            {
                if (!views.TryGetValue(item, out var view))
                {
                    if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, items);
                    var content = template?.CreateContent();
                    view = content as Xamarin.Forms.View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                }
                return shown[item] = view;
            }
            if (source.Count == 0 && items.EmptyView != null)
                HeaderOrFooter(items, items.EmptyView);
            var grouped = items is GroupableItemsView g && g.IsGrouped;
            foreach (var item in source)
                if (grouped)
                {
                    if (((GroupableItemsView)items).GroupHeaderTemplate is DataTemplate header)
                        InRow(null, null, () => Walk(ViewOf(item, header)));
                    foreach (var inner in ((System.Collections.IEnumerable)item).Cast<object>())
                        InRow(ViewOf(inner, items.ItemTemplate), () => Select(items, inner), () => Walk(shown[inner]));
                }
                else
                {
                    var view = ViewOf(item, items.ItemTemplate);
                    InRow(view, () => Select(items, item), () => Walk(view));
                }
            foreach (var old in views.Where(kv => !shown.ContainsKey(kv.Key)).ToList())
                items.RemoveLogicalChild(old.Value);
            views.Clear();
            foreach (var kv in shown) views[kv.Key] = kv.Value;
            if (items is StructuredItemsView f) HeaderOrFooter(items, f.Footer);
        }

        private void HeaderOrFooter(ItemsView items, object content)
        {
            if (content is Xamarin.Forms.View view)
            {
                if (view.Parent == null) items.AddLogicalChild(view);
                Walk(view);
            }
            else if (content != null) Add(items, content.ToString());
        }

        /// <summary>A tap on a collection item selects it, as on a phone (nothing when selection is off).</summary>
        private static void Select(ItemsView items, object item)
        {
            if (!(items is SelectableItemsView s)) return;
            if (s.SelectionMode == SelectionMode.Single) s.SelectedItem = item;
            else if (s.SelectionMode == SelectionMode.Multiple)
            {
                if (!s.SelectedItems.Remove(item)) s.SelectedItems.Add(item);
            }
        }
    }
}
