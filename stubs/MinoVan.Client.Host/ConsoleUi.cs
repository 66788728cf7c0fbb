// Stand-in for the UWP renderers (Xamarin.Forms.Platform.UWP, Syncfusion's and 002's CustomRenderers):
// instead of drawing, it prints the visible elements of the current page as text, carries out typed
// actions on them, shows DisplayAlert/DisplayActionSheet/DisplayPromptAsync and takes their answers,
// and raises Appearing/Disappearing as pages come and go, as the UWP platform does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.Host
{
    sealed class ActionError : Exception { public ActionError(string message) : base(message) { } }

    public sealed class ConsoleUi
    {
        readonly UiLoop _loop;
        readonly TextWriter _out;
        readonly Queue<object> _dialogs = new Queue<object>();
        readonly Dictionary<string, object> _handles = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Action> _rowTaps = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        readonly ConditionalWeakTable<Element, object> _attached = new ConditionalWeakTable<Element, object>();
        List<Page> _shown = new List<Page>();
        VisualElement _focused;
        Application _app;

        /// <summary>Renderers: Attach runs once for each element of the type (see TryAttach), Describe gives its line.</summary>
        public readonly Dictionary<Type, Action<Element>> Attach = new Dictionary<Type, Action<Element>>();
        public readonly Dictionary<Type, Func<Element, string>> Describe = new Dictionary<Type, Func<Element, string>>();
        /// <summary>What "pick" does on a custom element.</summary>
        public readonly Dictionary<Type, Action<Element, string>> Picks = new Dictionary<Type, Action<Element, string>>();

        public ConsoleUi(UiLoop loop, TextWriter output)
        {
            _loop = loop;
            _out = output;
            loop.Idle = Sync;
            loop.Waiting = () => _dialogs.Count > 0;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => _dialogs.Enqueue(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => _dialogs.Enqueue(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => _dialogs.Enqueue(a));
            // ScrollToAsync completes when the renderer reports the scroll finished.
            Attach[typeof(ScrollView)] = e => ((ScrollView)e).ScrollToRequested += (sender, a) =>
            {
                var scroll = (IScrollViewController)sender;
                var to = a.Mode == ScrollToMode.Element ? scroll.GetScrollPositionForElement((VisualElement)a.Element, a.Position) : new Point(a.ScrollX, a.ScrollY);
                // In this stub, ShouldAnimate is ignored and the offset is set in one step, while
                // the UWP renderer animates the scroll when asked. The finish is still reported on
                // a later main-thread turn.
                Device.BeginInvokeOnMainThread(() => { scroll.SetScrolledPosition(to.X, to.Y); scroll.SendScrollFinished(); });
            };
        }

        /// <summary>A renderer is made for an element as it joins the app's tree, or when first shown.</summary>
        bool TryAttach(Element element)
        {
            var attached = false;
            foreach (var kv in Attach)
                if (kv.Key.IsInstanceOfType(element) && !_attached.TryGetValue(element, out _)) { _attached.Add(element, null); kv.Value(element); attached = true; }
            return attached;
        }

        public object PendingDialog => _dialogs.Count > 0 ? _dialogs.Peek() : null;

        /// <summary>The page shown now: the top modal page, else the main page followed down to its current page.</summary>
        public Page CurrentPage => _shown.LastOrDefault();

        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>The renderer's turn on an idle UI thread: pages get their platform, custom renderers attach, Appearing/Disappearing are sent.</summary>
        bool Sync()
        {
            if (_app != Application.Current && (_app = Application.Current) != null)
            {
                _app.DescendantAdded += (s, e) => TryAttach(e.Element);
                // As on UWP, a new main page gets its renderers when it is set, before the app goes on.
                _app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage) && ((Application)s).MainPage is Page page) foreach (var element in Walk(page, false).ToList()) TryAttach(element); };
            }
            var main = _app?.MainPage;
            if (main == null) return false;
            var changed = false;
            var chain = Chain(main.Navigation.ModalStack.LastOrDefault() ?? main);
            foreach (var page in chain) page.IsPlatformEnabled = true;
            foreach (var element in chain.Where(p => p is TemplatedPage).SelectMany(p => Walk(p, false)).ToList())
                changed |= TryAttach(element);
            var old = _shown;
            _shown = chain;
            foreach (var page in Enumerable.Reverse(old)) if (!chain.Contains(page)) { page.SendDisappearing(); changed = true; }
            foreach (var page in chain) if (!old.Contains(page)) { page.SendAppearing(); changed = true; }
            return changed;
        }

        static IEnumerable<Element> Walk(Element element, bool visibleOnly = true)
        {
            yield return element;
            if (element is ListView) yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (!visibleOnly || !(child is VisualElement v) || v.IsVisible)
                    foreach (var e in Walk(child, visibleOnly)) yield return e;
        }

        // ---- printing ----

        public void Print()
        {
            _handles.Clear();
            _rowTaps.Clear();
            if (PendingDialog != null) { PrintDialog(PendingDialog); return; }
            var page = CurrentPage;
            if (page == null) { _out.WriteLine("== (no page) =="); return; }
            _out.WriteLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)} ==");
            foreach (var item in _shown.SelectMany(p => p.ToolbarItems).Distinct())
                Line(1, "Toolbar", item, item.Text, item.Text);
            foreach (var p in _shown.Where(p => p is TemplatedPage))
                PrintElement(p, 1, "");
            _out.WriteLine();
        }

        void PrintDialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments a:
                    _out.WriteLine($"== Alert: {a.Title} ==\n  {a.Message}\n  answer: {string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(s => s != null))}");
                    break;
                case ActionSheetArguments s:
                    _out.WriteLine($"== Action sheet: {s.Title} ==\n  answer: {string.Join(" | ", new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Concat(new[] { s.Cancel }).Where(b => b != null))}");
                    break;
                case PromptArguments p:
                    _out.WriteLine($"== Prompt: {p.Title} ==\n  {p.Message}\n  answer: text (initial \"{p.InitialValue}\"), empty line = {p.Cancel}");
                    break;
            }
            _out.WriteLine();
        }

        string Handle(Element element, string text, string prefix)
        {
            var name = string.IsNullOrEmpty(element.StyleId) ? element.AutomationId : element.StyleId;
            text = Shown(text);
            if (string.IsNullOrEmpty(name)) name = string.IsNullOrWhiteSpace(text) || text.StartsWith("(icon") ? element.GetType().Name : Regex.Replace(text.Trim(), @"\s+", "_");
            name = prefix + name;
            var handle = name;
            for (int i = 2; _handles.ContainsKey(handle); i++) handle = name + "#" + i;
            _handles[handle] = element;
            return handle;
        }

        void Line(int depth, string kind, Element element, string handleText, string text, string prefix = "") =>
            _out.WriteLine($"{new string(' ', depth * 2)}{kind} {Handle(element, handleText, prefix)}: {Shown(text)}");

        // On one line; icon-font glyphs (private use characters) show as their code.
        static string Shown(string text) => text != null && text.Length > 0 && text.EnumerateRunes().All(r => r.Value >= 0xE000 && r.Value <= 0xF8FF || r.Value >= 0xF0000)
            ? $"(icon {string.Join(" ", text.EnumerateRunes().Select(r => $"U+{r.Value:X4}"))})" : text == null ? null : Regex.Replace(text, @"\s*[\r\n]+\s*", " ");

        static string LabelText(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static bool IsButtonLike(Element element) => element.GetType().GetProperty("Command")?.PropertyType == typeof(ICommand) && element.GetType().GetProperty("Text") != null;

        void PrintElement(Element element, int depth, string prefix)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            var rows = Lists.FirstOrDefault(kv => kv.Key.IsInstanceOfType(element)).Value;
            if (rows != null) { PrintList(element, rows(element), depth, prefix); return; }
            var custom = Describe.FirstOrDefault(kv => kv.Key.IsInstanceOfType(element)).Value;
            if (custom != null) { Line(depth, element.GetType().Name, element, null, custom(element), prefix); return; }
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (Tappable(label) || label.StyleId != null) Line(depth, "Label", label, text, text, prefix);
                    else if (!string.IsNullOrWhiteSpace(text)) _out.WriteLine($"{new string(' ', depth * 2)}Label: {Shown(text)}");
                    return;
                case Entry entry:
                    Line(depth, "Entry", entry, entry.Placeholder, $"\"{(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}\" ({entry.Placeholder})", prefix); return;
                case Editor editor: Line(depth, "Editor", editor, editor.Placeholder, $"\"{editor.Text}\" ({editor.Placeholder})", prefix); return;
                case SearchBar search: Line(depth, "SearchBar", search, search.Placeholder, $"\"{search.Text}\" ({search.Placeholder})", prefix); return;
                case Button button: Line(depth, "Button", button, button.Text, button.Text + (button.IsEnabled ? "" : " (disabled)"), prefix); return;
                case Switch sw: Line(depth, "Switch", sw, null, sw.IsToggled ? "on" : "off", prefix); return;
                case Picker picker: Line(depth, "Picker", picker, picker.Title, $"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")} [{string.Join("|", picker.Items)}]", prefix); return;
                case ActivityIndicator busy: if (busy.IsRunning) _out.WriteLine($"{new string(' ', depth * 2)}(busy)"); return;
                case ListView list: PrintList(list, ListViewRows(list), depth, prefix); return;
            }
            if (IsButtonLike(element))
            {
                var text = element.GetType().GetProperty("Text").GetValue(element) as string;
                if (string.IsNullOrEmpty(text)) text = RowText(element);
                Line(depth, element.GetType().Name, element, text, Shown(text) + (((VisualElement)element).IsEnabled ? "" : " (disabled)"), prefix);
                return;
            }
            if (element is View view && Tappable(view))
            {
                // A tappable area prints as its texts; what else in it takes input is listed under it.
                var text = RowText(view);
                Line(depth, "Tap", view, text.Split(" | ")[0], text, prefix);
                foreach (var child in ((IElementController)element).LogicalChildren) PrintRowControls(child, depth + 1, prefix);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                PrintElement(child, depth, prefix);
        }

        /// <summary>A list's rows: the row's element, what a tap on the item does (null for a header), whether it is selected.</summary>
        public readonly Dictionary<Type, Func<Element, IEnumerable<(Element row, Action tap, bool selected)>>> Lists =
            new Dictionary<Type, Func<Element, IEnumerable<(Element row, Action tap, bool selected)>>>();

        static IEnumerable<(Element, Action, bool)> ListViewRows(ListView list)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < (list.IsGroupingEnabled ? templated.Count : 1); g++)
            {
                var group = list.IsGroupingEnabled ? templated.GetGroup(g) : templated;
                if (list.IsGroupingEnabled) yield return (templated[g], null, false);
                for (int i = 0; i < group.Count; i++)
                {
                    var (gi, ii, cell) = (g, i, group[i]);
                    yield return (cell is ViewCell vc ? vc.View : cell, () => list.NotifyRowTapped(gi, ii, cell), cell.BindingContext != null && Equals(cell.BindingContext, list.SelectedItem));
                }
            }
        }

        void PrintList(Element list, IEnumerable<(Element row, Action tap, bool selected)> rows, int depth, string prefix)
        {
            var handle = Handle(list, "List", prefix);
            var all = rows.ToList();
            _out.WriteLine($"{new string(' ', depth * 2)}List {handle}: {all.Count(r => r.tap != null)} rows");
            var n = 0;
            foreach (var (row, tap, selected) in all)
            {
                if (tap == null) { _out.WriteLine($"{new string(' ', depth * 2 + 2)}-- {RowText(row)}"); PrintRowControls(row, depth + 2, handle + "."); continue; }
                _rowTaps[$"{handle} {n}"] = tap;
                _out.WriteLine($"{new string(' ', depth * 2 + 2)}[{n}]{(selected ? "*" : "")} {RowText(row)}");
                // Interactive elements of the row are listed under it with handles "list[n].name".
                PrintRowControls(row, depth + 2, $"{handle}[{n++}].");
            }
        }

        // The row's texts (icons left out).
        static string RowText(Element row) => string.Join(" | ", Walk(row).Where(e => !(e is VisualElement v) || v.IsVisible).OfType<Label>().Select(LabelText)
            .Concat(row is TextCell tc ? new[] { tc.Text, tc.Detail } : new string[0]).Select(Shown).Where(t => !string.IsNullOrWhiteSpace(t) && !t.StartsWith("(icon")));

        void PrintRowControls(Element element, int depth, string prefix)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            if (element is Label || element is ListView || Lists.Keys.Any(t => t.IsInstanceOfType(element))) { if (!(element is Label l) || Tappable(l)) PrintElement(element, depth, prefix); return; }
            if (element is InputView || element is Button || element is Switch || element is Picker || IsButtonLike(element)
                || (element is View v && Tappable(v))) { PrintElement(element, depth, prefix); return; }
            foreach (var child in ((IElementController)element).LogicalChildren) PrintRowControls(child, depth, prefix);
        }

        // ---- actions ----

        /// <summary>Carries out one typed line (or answers the open dialog), lets the UI settle and prints. False on quit.</summary>
        public bool Do(string line)
        {
            line = line.Trim();
            try
            {
                if (PendingDialog != null) _loop.Run(() => Answer(line));
                else
                {
                    var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "show";
                    var rest = parts.Length > 1 ? parts[1].Trim() : "";
                    if (verb == "quit" || verb == "exit") return false;
                    var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    string arg0 = args.Length > 0 ? args[0] : "", arg1 = args.Length > 1 ? args[1] : "";
                    Action action = verb switch
                    {
                        "show" => () => { },
                        "tap" => () => Tap(Find(rest)),
                        "type" => () => Type(Find(arg0), arg1),
                        "pick" => () => Pick(Find(arg0), arg1),
                        "item" => () => (_rowTaps.TryGetValue($"{arg0} {arg1}", out var tap) ? tap : throw new ActionError($"no row {arg1} in list {arg0}"))(),
                        "back" => Back,
                        // A protocol activation, as 002's EventBus hands it to the app.
                        "link" => () => ((MinoVan.Client.App.App)Application.Current).HandleAppLinkRequestReceived(new Uri(rest)),
                        _ => throw new ActionError("actions: show | tap <handle> | type <handle> <text> | pick <handle> <item> | item <list> <n> | link <url> | back | quit"),
                    };
                    // A mistyped action is reported; what the app's handlers throw goes to the loop's Errors.
                    if (!_loop.Run(() => { try { action(); } catch (ActionError ex) { _out.WriteLine($"error: {ex.Message}"); } })) _out.WriteLine("(still busy after 30 s)");
                }
            }
            catch (ActionError ex) { _out.WriteLine($"error: {ex.Message}"); }
            Print();
            return true;
        }

        object Find(string handle) =>
            _handles.TryGetValue(handle, out var element) ? element : throw new ActionError($"no element \"{handle}\" on this page");

        void Answer(string answer)
        {
            var dialog = _dialogs.Dequeue();
            switch (dialog)
            {
                case AlertArguments a:
                    a.SetResult(a.Accept != null && (string.Equals(answer, a.Accept, StringComparison.OrdinalIgnoreCase) || answer == "1" || answer.ToLowerInvariant() is "y" or "yes" or "ok"));
                    break;
                case ActionSheetArguments s:
                    var buttons = new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Where(b => b != null).ToList();
                    s.SetResult(buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase))
                        ?? (int.TryParse(answer, out var n) && n >= 1 && n <= buttons.Count ? buttons[n - 1] : s.Cancel));
                    break;
                case PromptArguments p:
                    p.SetResult(answer.Length == 0 ? null : answer);
                    break;
            }
        }

        void Focus(VisualElement element)
        {
            if (_focused == element) return;
            _focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = element;
            element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        void Tap(object target)
        {
            Focus(null);
            // Like a pointer press, a tap goes to the element, or else to the nearest ancestor that takes taps.
            for (var element = target as Element; element != null; element = element.Parent)
            {
                if (element is VisualElement ve && !ve.IsEnabled) throw new ActionError("disabled");
                if (element is Cell || element is ListView) break;
                switch (element)
                {
                    case MenuItem item: ((IMenuItemController)item).Activate(); return;
                    case IButtonController button: button.SendClicked(); return;
                    case Switch sw: sw.IsToggled = !sw.IsToggled; return;
                }
                // SfButton and SfSwitch (stubs) take taps this way too.
                if (element is View view && Tappable(view))
                {
                    // In this stub, every tap recognizer fires once whatever its
                    // NumberOfTapsRequired, while on a device a recognizer that needs two taps
                    // fires only on a double tap.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    return;
                }
            }
            throw new ActionError("nothing there takes a tap");
        }

        void Type(object target, string text)
        {
            Focus(target as VisualElement);
            switch (target)
            {
                // In this stub, Text is set in one step, so TextChanged is raised once rather than
                // per keystroke. Completed, or the search button for a SearchBar, always follows
                // at once, whereas on UWP an Entry raises Completed only when the user presses
                // Enter.
                case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                case Editor editor: editor.Text = text; editor.SendCompleted(); break;
                case SearchBar search: search.Text = text; ((ISearchBarController)search).OnSearchButtonPressed(); break;
                default: throw new ActionError("not a text field");
            }
        }

        void Pick(object target, string choice)
        {
            Focus(null);
            switch (target)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
                    picker.SelectedIndex = index >= 0 ? index : int.TryParse(choice, out var n) ? n : throw new ActionError($"no item \"{choice}\"");
                    break;
                default:
                    var pick = Picks.FirstOrDefault(kv => kv.Key.IsInstanceOfType(target)).Value ?? throw new ActionError("not a picker");
                    pick((Element)target, choice);
                    break;
            }
        }

        /// <summary>The back button as the UWP platform handles it: the top modal page first, then the main page.</summary>
        void Back()
        {
            Focus(null);
            var main = Application.Current?.MainPage ?? throw new ActionError("no page");
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null) { if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync(); }
            else main.SendBackButtonPressed();
        }
    }
}
