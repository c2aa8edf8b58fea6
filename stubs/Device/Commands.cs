// Stand-in for the phone's screen and touch: reads the Forms element tree of the page on screen as text, and
// acts on it as a finger would (tap, type, list rows, alerts, back, web links), plus what the phone itself
// does (boot broadcast, camera, gallery). All of it runs on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Content;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    static class Commands
    {
        public static readonly string Help =
            "show | tap <x:Name or text> [n] | type <x:Name or placeholder> <text> | enter <x:Name> | row <x:Name> <index> | scroll <x:Name> <index or y> | alert <button>"
            + " | back | wait [seconds] | boot | launch | link <url> | photo <file> | scan <text> | push <MsgType> [MsgValue]";

        public static string Run(string verb, string rest)
        {
            switch (verb)
            {
                case "show": return Show();
                case "tap": return Tap(rest);
                case "type": return Type(rest);
                case "enter": return Enter(rest);
                case "row": return Row(rest);
                case "scroll": return Scroll(rest);
                case "alert": return Answer(rest);
                case "back": return Back();
                case "boot": Host.SendBroadcast(new Intent(Intent.ActionBootCompleted)); return "";
                case "launch": Host.Launch(); return "";
                case "push": return Push(rest);
                case "link": return Link(rest);
                case "photo": Plugin.Media.Gallery.NextPick = System.IO.Path.GetFullPath(rest); return "";
                case "scan": ZXing.Mobile.MobileBarcodeScanner.NextCode = rest; return "";
                case "help": return Help;
                default: throw new CommandException("unknown command '" + verb + "'; commands: " + Help);
            }
        }

        // ---- the screen as text ----

        static string Show()
        {
            var text = new StringBuilder();
            Page page = FormsScreen.CurrentPage;
            if (page == null) text.AppendLine("(home screen: the app is not on screen)");
            else
            {
                text.AppendLine("page " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                foreach (var item in Walk(page))
                {
                    if (item.Row >= 0) continue;
                    if (item.Element is ListView || item.Element is ItemsView)
                    {
                        var rows = Rows(item.Element).ToList();
                        text.AppendLine("  " + Kind(item.Element) + Name(item.Element) + " (" + rows.Count + " rows)");
                        for (int i = 0; i < rows.Count; i++)
                            text.AppendLine("    [" + i + "] " + string.Join(", ", Walk(rows[i]).Select(r => RowText(r.Element)).Where(s => s != null)));
                        continue;
                    }
                    string line = Describe(item.Element);
                    if (line != null) text.AppendLine("  " + line);
                }
            }
            Android.App.Activity top = Host.TopActivity;
            if (top != null && !(top is FormsApplicationActivity)) text.AppendLine("activity: " + top.GetType().Name);
            Alert alert = Host.Screen.TopAlert;
            if (alert != null)
                text.AppendLine("alert: " + alert.Title + (string.IsNullOrEmpty(alert.Message) ? "" : " | " + alert.Message)
                    + " " + string.Join(" ", alert.Buttons.Select(b => "[" + b + "]")));
            foreach (string hud in Host.Screen.Dialogs) text.AppendLine("hud: " + hud);
            foreach (string toast in Host.Screen.TakeToasts()) text.AppendLine("toast: " + toast);
            foreach (string intent in Host.Screen.TakeExternals()) text.AppendLine("opened: " + intent);
            return text.ToString();
        }

        struct Item
        {
            public Element Element;
            public int Row;          // index of the list row it is in, -1 outside lists
            public Element List;
        }

        /// <summary>The visible elements under root in tree order; list rows follow their list.</summary>
        static IEnumerable<Item> Walk(Element root, int row = -1, Element list = null)
        {
            if (root is VisualElement v && !v.IsVisible) yield break;
            yield return new Item { Element = root, Row = row, List = list };
            if (root is ListView || root is ItemsView)
            {
                int i = 0;
                foreach (Element cell in Rows(root))
                {
                    foreach (var item in Walk(cell, i, root)) yield return item;
                    i++;
                }
                yield break;
            }
            foreach (Element child in root.LogicalChildren.ToList())
                foreach (var item in Walk(child, row, list)) yield return item;
        }

        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>The rows of a ListView (its cells) or of an ItemsView (a view made from its template for each item).</summary>
        static IEnumerable<Element> Rows(Element list)
        {
            if (list is ListView listView)
            {
                var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                for (int i = 0; i < cells.Count; i++) yield return cells[i];
            }
            else if (list is ItemsView items && items.ItemsSource != null)
            {
                // Every item in ItemsSource gets a view, made once per item and kept for that
                // ItemsView; a CollectionView on a phone makes views only for the items scrolled
                // into view and recycles them.
                var made = itemViews.GetOrCreateValue(items);
                foreach (object item in items.ItemsSource)
                {
                    if (!made.TryGetValue(item, out View view))
                    {
                        DataTemplate template = items.ItemTemplate is DataTemplateSelector selector
                            ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                        view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                        view.BindingContext = item;
                        view.Parent = items;
                        made[item] = view;
                    }
                    yield return view;
                }
            }
        }

        static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : " " + e.StyleId;

        static string Kind(Element e) => e.GetType().Name;

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        static bool Tappable(Element e) => e is View view && view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer);

        /// <summary>What the element shows: its text, placeholder, image or state; null if it shows nothing of its own.</summary>
        static string Content(Element e)
        {
            switch (e)
            {
                case Label l: return Quote(LabelText(l));
                case Button b: return Quote(b.Text) + (b.IsEnabled ? "" : " disabled");
                case Entry en: return Quote(en.Text) + (string.IsNullOrEmpty(en.Placeholder) ? "" : " (" + en.Placeholder + ")") + (en.IsPassword ? " password" : "");
                case Editor ed: return Quote(ed.Text) + (string.IsNullOrEmpty(ed.Placeholder) ? "" : " (" + ed.Placeholder + ")");
                case SearchBar sb: return Quote(sb.Text) + (string.IsNullOrEmpty(sb.Placeholder) ? "" : " (" + sb.Placeholder + ")");
                case Image i: return Source(i.Source);
                case ImageButton ib: return Source(ib.Source);
                case Switch sw: return sw.IsToggled ? "on" : "off";
                case CheckBox cb: return cb.IsChecked ? "checked" : "unchecked";
                case Picker p: return Quote(p.SelectedItem?.ToString()) + (string.IsNullOrEmpty(p.Title) ? "" : " (" + p.Title + ")");
                case WebView w: return (w.Source as UrlWebViewSource)?.Url ?? (w.Source is HtmlWebViewSource ? "(html)" : "");
                case TextCell tc: return Quote(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " " + Quote(tc.Detail));
                case ActivityIndicator ai: return ai.IsRunning ? "running" : null;
                default: return null;
            }
        }

        static string LabelText(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource _: return "(image)";
                case null: return "(no image)";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        /// <summary>One line for a view: kind, x:Name, what it shows, * if it answers taps; null for unnamed views that show nothing.</summary>
        static string Describe(Element e)
        {
            string content = Content(e);
            bool tappable = Tappable(e);
            if (content == null && string.IsNullOrEmpty(e.StyleId) && !tappable) return null;
            if (e is Page) return null;
            return Kind(e) + Name(e) + (content == null ? "" : " " + content) + (tappable ? " *" : "");
        }

        /// <summary>A view inside a list row, shortly: x:Name and what it shows.</summary>
        static string RowText(Element e)
        {
            string content = Content(e);
            if (content == null) return null;
            return (string.IsNullOrEmpty(e.StyleId) ? "" : e.StyleId + " ") + content;
        }

        // ---- finding and touching views ----

        static Page CurrentPage => FormsScreen.CurrentPage ?? throw new CommandException("the app is not on screen");

        static void CheckTouchable()
        {
            Alert alert = Host.Screen.TopAlert;
            if (alert != null) throw new CommandException("an alert is open: " + alert.Title + " (answer it with alert <button>)");
            string hud = Host.Screen.Dialogs.LastOrDefault();
            if (hud != null) throw new CommandException("a progress dialog covers the screen: " + hud);
        }

        static string TextOf(Element e) => e switch
        {
            Label l => LabelText(l),
            Button b => b.Text,
            TextCell c => c.Text,
            Image i => Source(i.Source),
            InputView v => v.Placeholder,
            _ => null,
        };

        /// <summary>The n-th visible element named target (x:Name), else the n-th whose text (picture, or a text field's placeholder) is target.</summary>
        static Item Find(string target, int n = 0)
        {
            var all = Walk(CurrentPage).ToList();
            var named = all.Where(i => i.Element.StyleId == target).ToList();
            var found = named.Count > 0 ? named : all.Where(i => TextOf(i.Element) == target).ToList();
            if (found.Count <= n) throw new CommandException("no visible view named or showing '" + target + "'" + (n > 0 ? " #" + n : ""));
            return found[n];
        }

        /// <summary>Splits "name n" into name and n when the whole text names nothing.</summary>
        static Item FindWithIndex(string rest)
        {
            int space = rest.LastIndexOf(' ');
            if (space > 0 && int.TryParse(rest.Substring(space + 1), out int n))
            {
                try { return Find(rest); }
                catch (CommandException) { return Find(rest.Substring(0, space), n); }
            }
            return Find(rest);
        }

        static string Tap(string rest)
        {
            CheckTouchable();
            Item item = FindWithIndex(rest);
            Element e = item.Element;
            if (e is VisualElement ve && !ve.IsEnabled) throw new CommandException(Kind(e) + Name(e) + " is disabled");
            switch (e)
            {
                case Button b: b.SendPressed(); b.SendReleased(); b.SendClicked(); return "";
                case ImageButton ib: ib.SendPressed(); ib.SendReleased(); ib.SendClicked(); return "";
                case Switch sw: sw.IsToggled = !sw.IsToggled; return "";
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return "";
            }
            // The touch goes to the innermost view under the finger that has a tap recognizer.
            for (Element at = e; at != null && at != item.List; at = at.Parent)
            {
                // InputTransparent is not looked at, and a covering view must sit in the same row
                // and column, with spans ignored; on a phone, touches pass through
                // InputTransparent views, and a view spanning onto this cell covers it too.
                if (at is View view)
                {
                    // A view added after it into the same grid cell lies over it and takes the touch in its place.
                    if (view.Parent is Grid grid)
                        view = grid.Children.SkipWhile(c => c != view).Skip(1).LastOrDefault(c => c.IsVisible
                            && Grid.GetRow(c) == Grid.GetRow(view) && Grid.GetColumn(c) == Grid.GetColumn(view)
                            && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? view;
                    var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (recognizers.Count > 0)
                    {
                        // Every tap recognizer fires on this one tap, whatever its
                        // NumberOfTapsRequired; on a phone, a recognizer that needs two taps
                        // ignores a single one.
                        foreach (var tap in recognizers) tap.SendTapped(view);
                        return "";
                    }
                    var clicks = view.GestureRecognizers.OfType<ClickGestureRecognizer>().ToList();
                    if (clicks.Count > 0)
                    {
                        foreach (var click in clicks) click.SendClicked(view, ButtonsMask.Primary);
                        return "";
                    }
                }
            }
            if (item.List != null) return TapRow(item.List, item.Row);
            // Text fields and other views with no recognizer end here; tapping an Entry on a phone
            // would focus it and open the keyboard, which here only type does.
            throw new CommandException(Kind(e) + Name(e) + " does not answer taps");
        }

        static string TapRow(Element list, int index)
        {
            if (list is ListView listView)
            {
                listView.NotifyRowTapped(index, (Cell)Rows(listView).ElementAt(index));
                return "";
            }
            // The item is selected whatever the SelectionMode; on a phone, a CollectionView with
            // SelectionMode None ignores the tap and keeps SelectedItem unchanged.
            var items = (SelectableItemsView)list;
            items.SelectedItem = ((View)Rows(list).ElementAt(index)).BindingContext;
            return "";
        }

        static string Row(string rest)
        {
            CheckTouchable();
            int space = rest.LastIndexOf(' ');
            if (space < 0 || !int.TryParse(rest.Substring(space + 1), out int index)) throw new CommandException("row <x:Name of list> <index>");
            Element list = Find(rest.Substring(0, space)).Element;
            if (!(list is ListView || list is SelectableItemsView)) throw new CommandException(rest.Substring(0, space) + " is not a list");
            int count = Rows(list).Count();
            if (index < 0 || index >= count) throw new CommandException("the list has " + count + " rows");
            return TapRow(list, index);
        }

        /// <summary>The user scrolls a list down to a row: the rows from the top down to it come into view (ItemAppearing).</summary>
        static string Scroll(string rest)
        {
            CheckTouchable();
            int space = rest.LastIndexOf(' ');
            if (space < 0 || !int.TryParse(rest.Substring(space + 1), out int index)) throw new CommandException("scroll <x:Name of list> <index>");
            Element target = Find(rest.Substring(0, space)).Element;
            // A scroll view is moved to the position index (its content is not laid out here, so no end is known).
            if (target is ScrollView scrollView)
            {
                ((IScrollViewController)scrollView).SetScrolledPosition(scrollView.ScrollX, index);
                return "";
            }
            // Only a ListView scrolls by rows; a CollectionView, which a phone scrolls too, is
            // refused here.
            var list = target as ListView ?? throw new CommandException(rest.Substring(0, space) + " is not a list view");
            var rows = Rows(list).ToList();
            if (index < 0 || index >= rows.Count) throw new CommandException("the list has " + rows.Count + " rows");
            // Rows up to the target appear, but none disappear; a phone's ListView raises
            // ItemDisappearing as rows scroll off the top, which this never sends.
            for (int i = 0; i <= index; i++) list.SendCellAppearing((Cell)rows[i]);
            return "";
        }

        static InputView Input(string name)
        {
            Element e = Find(name).Element;
            return e as InputView ?? throw new CommandException(name + " is a " + Kind(e) + ", not a text field");
        }

        static VisualElement focused;

        static void Focus(VisualElement view)
        {
            if (focused == view) return;
            if (focused != null) ((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = view;
            ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        static string Type(string rest)
        {
            CheckTouchable();
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            InputView input = Input(name);
            if (!input.IsEnabled || input.IsReadOnly) throw new CommandException(name + " does not take text");
            Focus(input);
            string text = space < 0 ? "" : rest.Substring(space + 1);
            if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
            // The field's old text is replaced in one step, so TextChanged fires once; typing on a
            // phone's keyboard adds to the text at the cursor and fires it per character.
            input.Text = text;
            return "";
        }

        static string Enter(string name)
        {
            CheckTouchable();
            switch (Input(name))
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                // A phone's search view submits no blank query.
                case SearchBar bar: if (!string.IsNullOrWhiteSpace(bar.Text)) bar.OnSearchButtonPressed(); break;
            }
            return "";
        }

        static string Answer(string button)
        {
            Alert alert = Host.Screen.TopAlert ?? throw new CommandException("no alert is open");
            if (!alert.Buttons.Contains(button))
                throw new CommandException("the alert has " + string.Join(" ", alert.Buttons.Select(b => "[" + b + "]")));
            alert.Answer(button);
            return "";
        }

        static string Back()
        {
            // A dialog on top takes the back key first: an alert stays, a progress dialog is cancelled.
            if (Host.Screen.TopAlert != null) throw new CommandException("an alert is open: answer it with alert <button>");
            if (Host.Screen.Dialogs.Count > 0)
            {
                Host.Screen.DismissTop();
                return "";
            }
            Host.Back();
            return "";
        }

        /// <summary>
        /// The user opens a push notification: JPush broadcasts "notification opened" with the message's extras
        /// {"MsgType": ..., "MsgValue": ...}, as the shop's push server sends them.
        /// </summary>
        static string Push(string rest)
        {
            int space = rest.IndexOf(' ');
            string type = space < 0 ? rest : rest.Substring(0, space);
            if (type.Length == 0) throw new CommandException("push <MsgType> [MsgValue]");
            var extras = new Newtonsoft.Json.Linq.JObject { ["MsgType"] = type, ["MsgValue"] = space < 0 ? "" : rest.Substring(space + 1) };
            var intent = new Intent(CN.Jpush.Android.Api.JPushInterface.ActionNotificationOpened);
            intent.PutExtra(CN.Jpush.Android.Api.JPushInterface.ExtraNotificationTitle, "商城");
            intent.PutExtra(CN.Jpush.Android.Api.JPushInterface.ExtraAlert, type);
            intent.PutExtra(CN.Jpush.Android.Api.JPushInterface.ExtraExtra, extras.ToString(Newtonsoft.Json.Formatting.None));
            Host.SendBroadcast(intent);
            return "";
        }

        // ---- web views ----

        static readonly ConditionalWeakTable<WebView, string> loaded = new ConditionalWeakTable<WebView, string>();

        /// <summary>The current page's web view follows a link: Navigating (which may cancel it), then Navigated.</summary>
        static string Link(string url)
        {
            CheckTouchable();
            WebView web = Walk(CurrentPage).Select(i => i.Element).OfType<WebView>().FirstOrDefault()
                ?? throw new CommandException("no web view on screen");
            Navigate(web, url);
            return "";
        }

        static void Navigate(WebView web, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel) return;
            // Navigated always reports Success here; a phone's web view reports a failure or
            // timeout when the page cannot be loaded.
            loaded.AddOrUpdate(web, url);
            ((IWebViewController)web).SetValueFromRenderer(WebView.SourceProperty, source);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }

        /// <summary>Web views on screen load the address they were given, as their renderer would; true if any did.</summary>
        public static bool LoadWebViews()
        {
            // Web views load only when this is called, as Phone does after the app goes idle, not
            // as soon as their Source is set, as a renderer does.
            Page page = FormsScreen.CurrentPage;
            if (page == null) return false;
            bool any = false;
            foreach (WebView web in Walk(page).Select(i => i.Element).OfType<WebView>().ToList())
            {
                string url = (web.Source as UrlWebViewSource)?.Url;
                if (string.IsNullOrEmpty(url) || (loaded.TryGetValue(web, out string done) && done == url)) continue;
                loaded.AddOrUpdate(web, url);
                Navigate(web, url);
                any = true;
            }
            return any;
        }
    }
}
