// Stand-in for Xamarin.Forms' Android platform host: one UI thread, the text screen (the device's screen and touch), FormsAppCompatActivity.
//
// Host API (for the start program and for tests), class Xamarin.Forms.TextScreen:
//   static void   Start(Func<Application> createApp)   create the app on the UI thread, show MainPage, call OnStart
//   static void   Start(Action launch)                  run any launch code on the UI thread (e.g. an activity's OnCreate -> LoadApplication)
//   static string Run(string command)                   run one command (tap/type/pick/answer/back/refresh/map/show) on the UI thread,
//                                                       wait until the UI queue has settled, return the screen text (or "error: ...")
//   static string Show()                                the screen text now
//   static bool   WaitUntil(Func<bool> condition, TimeSpan timeout)   poll condition (evaluated on the UI thread) until true or timeout
//   static T      OnUi<T>(Func<T> f)                    evaluate f on the UI thread
//   static Page   CurrentPage                           the page on top (popup, modal, or the navigation's current page)
//   static IReadOnlyList<string> PendingAlert           [title, message, buttons...] of the alert/action sheet waiting for an answer, or null
//   static IReadOnlyList<Exception> Errors              exceptions the app's UI code threw (printed as "[crash]")
//   static void   RunConsole(TextReader input, TextWriter output)      the interactive loop (prints the screen after each command)
// Commands: tap NAME|TEXT|#ID, type NAME text, pick NAME index, answer BUTTON, back, refresh NAME (pull-to-refresh),
//           map NAME lat,lng (tap a map), show, quit.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Plugins")]

namespace Xamarin.Forms
{
    internal static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread ui;
        static int running;
        internal static readonly List<Exception> errors = new List<Exception>();
        internal static readonly List<Page> popups = new List<Page>();
        internal static readonly List<(string title, string message, string[] buttons, TaskCompletionSource<string> tcs)> alerts = new List<(string, string, string[], TaskCompletionSource<string>)>();
        public static bool OnUiThread => ui == null || Thread.CurrentThread == ui;

        class Ctx : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) { if (Thread.CurrentThread == ui) d(state); else Invoke(() => { d(state); return 0; }); }
            public override SynchronizationContext CreateCopy() => this;
        }
        static void Enqueue(Action a) { Interlocked.Increment(ref running); queue.Add(a); }

        public static void StartThread()
        {
            if (ui != null) return;
            var ready = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Ctx());
                ready.Set();
                foreach (var a in queue.GetConsumingEnumerable())
                {
                    try { a(); }
                    catch (Exception e) { lock (errors) errors.Add(e); Console.Error.WriteLine("[crash] " + e); }
                    finally { Interlocked.Decrement(ref running); }
                }
            }) { IsBackground = true, Name = "UI" };
            ui.Start();
            ready.Wait();
        }
        public static void Post(Action a) { if (ui == null) a(); else Enqueue(a); }
        public static T Invoke<T>(Func<T> f)
        {
            if (OnUiThread) return f();
            var tcs = new TaskCompletionSource<T>();
            Enqueue(() => { try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task.GetAwaiter().GetResult();
        }
        public static Task OnUi(Func<Task> f) => OnUiThread ? f() : Invoke(f);
        public static Task<T> OnUi<T>(Func<Task<T>> f) => OnUiThread ? f() : Invoke(f);
        public static bool Idle => Volatile.Read(ref running) == 0;
        public static void Settle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max; var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (!Idle) quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince >= quiet) return;
                Thread.Sleep(10);
            }
        }
        public static void Changed() { }
        public static void Hide(Page p) => p?.SendDisappearing();

        public static Task<string> Alert(string title, string message, string[] buttons, string cancel)
        {
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (alerts) alerts.Add((title, message, buttons, tcs));
            return tcs.Task;
        }

        public static Page TopPage()
        {
            var app = Application.Current;
            if (app == null) return null;
            return Current(app.modals.Count > 0 ? app.modals.Last() : app.MainPage);
        }
        static Page Current(Page p) =>
            p is NavigationPage np ? Current(np.CurrentPage) : p is MasterDetailPage md ? Current(md.Detail) : p is TabbedPage tp ? Current(tp.CurrentPage) : p;
    }

    public static class TextScreen
    {
        public static void Start(Func<Application> createApp) => Start(() => Platform.Android.FormsAppCompatActivity.Show(createApp()));
        public static void Start(Action launch)
        {
            Host.StartThread();
            Host.Invoke(() => { launch(); return 0; });
            Host.Settle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));
        }
        public static IReadOnlyList<Exception> Errors { get { lock (Host.errors) return Host.errors.ToList(); } }
        public static T OnUi<T>(Func<T> f) => Host.Invoke(f);
        public static Page CurrentPage => Host.Invoke(() => Host.popups.LastOrDefault() ?? Host.TopPage());
        public static IReadOnlyList<string> PendingAlert
        {
            get { lock (Host.alerts) { if (Host.alerts.Count == 0) return null; var a = Host.alerts.Last(); return new[] { a.title, a.message }.Concat(a.buttons).ToList(); } }
        }
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                bool ok;
                try { ok = Host.Invoke(condition); } catch { ok = false; }
                if (ok) return true;
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
        }
        public static string Show() => Host.Invoke(() => Render().text);

        public static string Run(string command)
        {
            string result = null;
            try { result = Host.Invoke(() => Execute(command.Trim())); }
            catch (Exception e) { return "error: " + (e.InnerException ?? e).Message; }
            Host.Settle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));
            return result ?? Show();
        }

        public static void RunConsole(TextReader input, TextWriter output)
        {
            output.WriteLine(Show());
            output.Write("> ");
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit" || line == "exit") break;
                if (line != "") output.WriteLine(Run(line));
                output.Write("> ");
            }
        }

        // ------------------------------------------------------------ commands
        static string Execute(string cmd)
        {
            int sp = cmd.IndexOf(' ');
            string verb = sp < 0 ? cmd : cmd.Substring(0, sp), arg = sp < 0 ? "" : cmd.Substring(sp + 1).Trim();
            var items = Render().items;
            switch (verb)
            {
                case "show": return null;
                case "answer":
                    lock (Host.alerts)
                    {
                        if (Host.alerts.Count == 0) return "error: no alert is open";
                        var a = Host.alerts.Last();
                        var b = a.buttons.FirstOrDefault(x => string.Equals(x, arg, StringComparison.OrdinalIgnoreCase));
                        if (b == null) return "error: the alert has no button \"" + arg + "\"";
                        Host.alerts.Remove(a);
                        a.tcs.SetResult(b);
                    }
                    return null;
            }
            lock (Host.alerts) if (Host.alerts.Count > 0) return "error: an alert is open; answer it first";
            switch (verb)
            {
                case "tap": Tap(Find(items, arg)); return null;
                case "type":
                    {
                        int s2 = arg.IndexOf(' ');
                        var name = s2 < 0 ? arg : arg.Substring(0, s2);
                        var text = s2 < 0 ? "" : arg.Substring(s2 + 1);
                        if (!(Find(items, name).el is InputView iv)) throw new InvalidOperationException(name + " is not a text field");
                        if (!iv.IsEnabled || iv.IsReadOnly) throw new InvalidOperationException(name + " is read-only");
                        iv.Focus();
                        iv.Text = text;
                        if (iv is Entry en) en.SendCompleted(); else if (iv is Editor ed) ed.SendCompleted();
                        return null;
                    }
                case "pick":
                    {
                        int s2 = arg.LastIndexOf(' ');
                        if (s2 < 0) throw new InvalidOperationException("usage: pick NAME index");
                        var el = Find(items, arg.Substring(0, s2)).el;
                        int i = int.Parse(arg.Substring(s2 + 1));
                        if (el is Picker pk) { if (i < 0 || i >= pk.Shown.Count) throw new InvalidOperationException("no item " + i); pk.SelectedIndex = i; return null; }
                        if (!(el is ItemsHost ih)) throw new InvalidOperationException("not a list");
                        var rows = ih.Rows().Where(r => !r.header).ToList();
                        if (i < 0 || i >= rows.Count) throw new InvalidOperationException("no item " + i);
                        PickItem(ih, rows[i]);
                        return null;
                    }
                case "refresh":
                    if (Find(items, arg).el is ListView lv && lv.IsPullToRefreshEnabled) { lv.SendRefreshing(); return null; }
                    throw new InvalidOperationException(arg + " cannot be pulled to refresh");
                case "map":
                    {
                        int s2 = arg.LastIndexOf(' ');
                        var m = Find(items, arg.Substring(0, s2)).el as Map ?? throw new InvalidOperationException("not a map");
                        var ll = arg.Substring(s2 + 1).Split(',');
                        m.SendMapClicked(new Position(double.Parse(ll[0], CultureInfo.InvariantCulture), double.Parse(ll[1], CultureInfo.InvariantCulture)));
                        return null;
                    }
                case "back": Back(); return null;
            }
            return "error: unknown command (tap, type, pick, answer, back, refresh, map, show, quit)";
        }

        static void Back()
        {
            var app = Application.Current;
            if (Host.popups.Count > 0) { var p = Host.popups.Last(); if (!p.SendBackButtonPressed()) Rg.PopTop(); return; }
            var top = Host.TopPage();
            if (top != null && top.SendBackButtonPressed()) return;
            if (app.modals.Count > 0) { top.Navigation.PopModalAsync(); return; }
            if (top?.Parent is NavigationPage np && np.stack.Count > 1) { np.PopAsync(); return; }
            for (Element e = top; e != null; e = e.Parent) if (e is MasterDetailPage md && md.IsPresented) { md.IsPresented = false; return; }
            throw new InvalidOperationException("nothing to go back to (the app would close)");
        }

        internal static class Rg { internal static Action PopTopAction; internal static void PopTop() => PopTopAction?.Invoke(); }

        class Item { public object el; public object row; public ItemsHost list; public string text; }
        [ThreadStatic] static Item rowCtx;
        static Item Find(List<Item> items, string key)
        {
            if (key.StartsWith("#") && int.TryParse(key.Substring(1), out var n) && n >= 0 && n < items.Count) return items[n];
            return items.FirstOrDefault(i => i.el is Element e && e.XName == key)
                ?? items.FirstOrDefault(i => string.Equals(TextOf(i.el), key, StringComparison.OrdinalIgnoreCase))
                ?? items.FirstOrDefault(i => i.row != null && i.text != null && i.text.Split('\n').Any(t => string.Equals(t, key, StringComparison.OrdinalIgnoreCase)))
                ?? items.FirstOrDefault(i => TextOf(i.el)?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? items.FirstOrDefault(i => i.row != null && i.text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new InvalidOperationException("nothing named or labelled \"" + key + "\" on the screen");
        }
        static string TextOf(object o) => o switch
        {
            Button b => b.Text, MenuItem m => m.Text, Label l => l.FormattedText?.ToString() ?? l.Text, Span s => s.Text,
            RadioButton r => r.Content?.ToString(), _ => null,
        };

        static void Tap(Item it)
        {
            if (it.row is ValueTuple<object, object, bool> r) { PickItem(it.list, r); return; }
            var el = it.el;
            if (el is VisualElement ve && !ve.IsEnabled || el is MenuItem mi0 && !mi0.IsEnabled) throw new InvalidOperationException("it is disabled");
            switch (el)
            {
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
                case MenuItem mi: mi.Activate(); return;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return;
                case RadioButton rb: rb.IsChecked = true; return;
                case Pin pin: pin.SendClicked(); return;
            }
            var taps = (el as View)?.GestureRecognizers ?? (el as GestureElement)?.GestureRecognizers;
            var tgs = taps?.OfType<TapGestureRecognizer>().ToList();
            if (tgs == null || tgs.Count == 0) throw new InvalidOperationException("nothing happens when it is tapped");
            foreach (var t in tgs) t.SendTapped((Element)el);
        }
        static void PickItem(ItemsHost list, (object group, object item, bool header) r)
        {
            if (list is ListView lv) { (lv.ItemTemplate != null ? list.Cell(r.item, lv.ItemTemplate) as Cell : null)?.SendTapped(); lv.Tap(r.group, r.item); }
            else if (list is CarouselView cv) cv.Position = cv.Items.IndexOf(r.item);
            else if (list is SelectableItemsView sv) sv.Pick(r.item);
        }

        // ------------------------------------------------------------ rendering
        static (string text, List<Item> items) Render()
        {
            var sb = new StringBuilder(); var items = new List<Item>();
            var app = Application.Current;
            if (app == null) return ("(no application)", items);
            var popup = Host.popups.LastOrDefault();
            var page = Host.TopPage();
            if (popup != null)
            {
                sb.AppendLine($"=== popup {popup.GetType().Name} (over {page?.Title ?? page?.GetType().Name}) ===");
                RenderPage(popup, sb, items);
            }
            else if (page != null)
            {
                RenderPage(page, sb, items);
                for (Element e = page; e != null; e = e.Parent)
                    if (e is MasterDetailPage md && md.Master != null && app.modals.Count == 0)
                    {
                        sb.AppendLine("--- side menu" + (md.IsPresented ? " (open)" : "") + " ---");
                        Render(md.Master is ContentPage mc ? mc.Content : null, 1, sb, items);
                    }
            }
            lock (Host.alerts)
                if (Host.alerts.Count > 0)
                {
                    var a = Host.alerts.Last();
                    sb.AppendLine($"*** {a.title}{(string.IsNullOrEmpty(a.message) ? "" : ": " + a.message)}");
                    sb.AppendLine("*** answer: " + string.Join(" | ", a.buttons.Select(b => "[" + b + "]")));
                }
            return (sb.ToString().TrimEnd(), items);
        }

        static void RenderPage(Page page, StringBuilder sb, List<Item> items)
        {
            var nav = page.Parent as NavigationPage;
            sb.AppendLine($"=== {page.Title ?? ""} [{page.GetType().Name}]{(nav != null && nav.stack.Count > 1 ? " (back)" : "")} ===");
            if (page.IsBusy) sb.AppendLine("(busy)");
            foreach (var t in page.ToolbarItems) Line(sb, items, new Item { el = t }, 0, $"toolbar \"{t.Text}\"");
            if (NavigationPage.GetTitleView(page) is View tv) Render(tv, 0, sb, items);
            if (page is ContentPage cp) Render(cp.Content, 0, sb, items);
        }

        static void Line(StringBuilder sb, List<Item> items, Item it, int depth, string text)
        {
            var id = it == null ? "    " : $"#{items.Count,-3}";
            if (it != null) items.Add(it);
            var name = it?.row == null ? (it?.el as Element)?.XName : null;
            if (rowCtx != null && it == null && text.StartsWith("Label \"")) rowCtx.text += "\n" + text.Substring(7).TrimEnd('"');
            sb.Append(new string(' ', depth * 2)).Append(id).Append(' ').Append(text);
            if (name != null) sb.Append("  <").Append(name).Append('>');
            sb.AppendLine();
        }

        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        static string Dis(VisualElement v) => v.IsEnabled ? "" : " (disabled)";

        static void Render(object o, int d, StringBuilder sb, List<Item> items)
        {
            if (o == null) return;
            if (o is string s) { Line(sb, items, null, d, s); return; }
            if (!(o is View v)) { if (o is Element) return; Line(sb, items, null, d, o.ToString()); return; }
            if (!v.IsVisible) return;
            var mine = Tappable(v) ? new Item { el = v } : null;
            switch (v)
            {
                case Label l:
                    {
                        var text = l.FormattedText?.ToString() ?? l.Text;
                        if (string.IsNullOrEmpty(text) && l.XName == null && mine == null) return;
                        Line(sb, items, mine ?? (l.XName != null ? new Item { el = l } : null), d, (mine != null ? "[tap] " : "") + "Label \"" + text + "\"");
                        foreach (var sp in l.FormattedText?.Spans ?? new List<Span>())
                            if (sp.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) Line(sb, items, new Item { el = sp }, d + 1, "[tap] Span \"" + sp.Text + "\"");
                        return;
                    }
                case Button b: Line(sb, items, new Item { el = b }, d, $"Button \"{b.Text}\"{Dis(b)}"); return;
                case ImageButton ib: Line(sb, items, new Item { el = ib }, d, $"ImageButton ({ib.Source}){Dis(ib)}"); return;
                case Entry en: Line(sb, items, new Item { el = en }, d, $"Entry [{en.Placeholder}] = \"{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}\"{Dis(en)}{(en.IsReadOnly ? " (read-only)" : "")}"); return;
                case Editor ed: Line(sb, items, new Item { el = ed }, d, $"Editor [{ed.Placeholder}] = \"{ed.Text}\"{Dis(ed)}"); return;
                case CheckBox cb: Line(sb, items, new Item { el = cb }, d, $"CheckBox [{(cb.IsChecked ? "x" : " ")}]{Dis(cb)}"); return;
                case Switch sw: Line(sb, items, new Item { el = sw }, d, $"Switch [{(sw.IsToggled ? "on" : "off")}]{Dis(sw)}"); return;
                case RadioButton rb: Line(sb, items, new Item { el = rb }, d, $"RadioButton ({(rb.IsChecked ? "o" : " ")}) \"{rb.Content}\"{Dis(rb)}"); return;
                case Picker pk:
                    Line(sb, items, new Item { el = pk }, d, $"Picker \"{pk.Title}\" = {(pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Shown.Count ? "\"" + pk.Shown[pk.SelectedIndex] + "\"" : "(none)")}{Dis(pk)}");
                    Line(sb, items, null, d + 1, "items: " + string.Join(" | ", pk.Shown.Select((x, i) => i + ":" + x)));
                    return;
                case ActivityIndicator ai: if (ai.IsRunning) Line(sb, items, null, d, "(loading...)"); return;
                case ProgressBar pb: Line(sb, items, null, d, $"ProgressBar {pb.Progress:P0}"); return;
                case Image im: if (im.XName != null || mine != null) Line(sb, items, mine, d, $"{(mine != null ? "[tap] " : "")}Image ({im.Source})"); return;
                case Map m:
                    Line(sb, items, new Item { el = m }, d, $"Map{(m.VisibleRegion != null ? " at " + m.VisibleRegion.Center + " radius " + m.VisibleRegion.Radius.Kilometers.ToString("0.#", CultureInfo.InvariantCulture) + " km" : "")}{(m.MapElements.Count > 0 ? ", " + m.MapElements.Count + " shape(s)" : "")}");
                    foreach (var p in m.Pins) Line(sb, items, new Item { el = p }, d + 1, $"Pin \"{p.Label}\" {p.Address} @ {p.Position}");
                    return;
                case ItemsHost ih: RenderList(ih, d, sb, items); return;
                case Layout lay:
                    if (mine != null) Line(sb, items, mine, d, "[tap] " + lay.GetType().Name);
                    foreach (var c in lay.Items.ToList()) Render(c, mine != null ? d + 1 : d, sb, items);
                    return;
            }
            if (mine != null || v.XName != null) Line(sb, items, mine, d, v.GetType().Name);
        }

        static void RenderList(ItemsHost ih, int d, StringBuilder sb, List<Item> items)
        {
            var lv = ih as ListView;
            var rows = ih.Rows().ToList();
            Line(sb, items, new Item { el = ih }, d, $"{ih.GetType().Name} ({rows.Count(r => !r.header)} items){(lv != null && lv.IsRefreshing ? " (refreshing)" : "")}");
            RenderHeader(ih.Header, d + 1, sb, items);
            int index = 0;
            foreach (var r in rows)
            {
                if (r.header)
                {
                    var gt = ih.GroupTemplate;
                    if (gt != null) { Line(sb, items, null, d + 1, "group:"); Render(ViewOf(ih.Cell(r.group, gt)), d + 2, sb, items); }
                    else Line(sb, items, null, d + 1, "group: " + (lv?.GroupDisplayBinding is Binding gb ? BindingExpressionHelper.Eval(r.group, gb) : r.group));
                    continue;
                }
                var cell = ih.Template != null ? ih.Cell(r.item, ih.Template) : null;
                bool selected = lv != null ? ReferenceEquals(lv.SelectedItem, r.item) : ih is SelectableItemsView sv && (ReferenceEquals(sv.SelectedItem, r.item) || sv.SelectedItems.Contains(r.item));
                if (ih is CarouselView cv && cv.Position == index) selected = true;
                var rowItem = new Item { el = ih, row = r, list = ih, text = "" };
                Line(sb, items, rowItem, d + 1, $"[{index++}]{(selected ? " (selected)" : "")}{(ReferenceEquals(ih.ScrolledTo, r.item) ? " (scrolled to)" : "")}" + (cell == null ? " " + r.item : ""));
                var outer = rowCtx; rowCtx = rowItem;
                try { if (cell != null) Render(ViewOf(cell), d + 2, sb, items); } finally { rowCtx = outer; }
                if (cell is Cell c) foreach (var m in c.ContextActions) Line(sb, items, new Item { el = m }, d + 2, $"menu \"{m.Text}\"");
            }
            RenderHeader(ih.Footer, d + 1, sb, items);
        }
        static void RenderHeader(object h, int d, StringBuilder sb, List<Item> items)
        {
            if (h is View hv) Render(hv, d, sb, items);
            else if (h is string hs && hs != "") Line(sb, items, null, d, hs);
        }
        static object ViewOf(Element cell) => cell is ViewCell vc ? vc.View : cell is TextCell tc ? (object)(tc.Text + (tc.Detail != null ? " / " + tc.Detail : "")) : cell;
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Sets only IsInitialized and the default culture; the real Forms.Init also sets up
        /// Device, the platform services and the renderers, and none of that happens here.
        /// </summary>
        public static void Init(Platform.Android.FormsAppCompatActivity activity, Android.OS.Bundle bundle) { IsInitialized = true; DeviceFormat(); }
        /// <summary>The phone's regional format (money, numbers): the machine's, or en-US when the machine has none (a phone always has one).</summary>
        static void DeviceFormat() { if (CultureInfo.CurrentCulture.Name == "") CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US"); }
        /// <summary>
        /// Like the other Init but leaves the culture alone, and it too only sets the flag.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { IsInitialized = true; }
        /// <summary>
        /// Empty body, so the flags are ignored; the real SetFlags records them to switch on the
        /// experimental features they name.
        /// </summary>
        public static void SetFlags(params string[] flags) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The Android activity that hosts a Forms application; here it shows it on the text screen.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Hands the app straight to the text screen: it clears popups and alerts, sets
        /// Application.Current, sends Start and MainPage's Appearing, and builds no native views as
        /// the real activity does.
        /// </summary>
        protected void LoadApplication(Application application) => Show(application);
        internal static void Show(Application application)
        {
            Host.popups.Clear();
            lock (Host.alerts) Host.alerts.Clear();
            Application.Current = application;
            application.SendStart();
            application.MainPage?.SendAppearing();
        }
        /// <summary>Creates the activity on the UI thread and calls its OnCreate (as Android does when the app is launched).</summary>
        public static void Launch<TActivity>() where TActivity : FormsAppCompatActivity, new() =>
            TextScreen.Start(() => { Thread.CurrentThread.CurrentUICulture = DeviceLanguage(); FormsAppCompatActivity a = new TActivity(); a.OnCreate(null); });
        /// <summary>The phone's language at each launch (a new process): the machine's, or English when the machine has none (a phone always has one).</summary>
        static CultureInfo DeviceLanguage() => CultureInfo.InstalledUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.InstalledUICulture;
        /// <summary>Launch, then let a person use the text screen on the console until "quit".</summary>
        public static void Run<TActivity>() where TActivity : FormsAppCompatActivity, new()
        {
            Launch<TActivity>();
            TextScreen.RunConsole(Console.In, Console.Out);
        }
        /// <summary>
        /// Empty body here; the text screen's back command handles navigation instead, whereas the
        /// real activity passes the press on to the Forms pages.
        /// </summary>
        public override void OnBackPressed() { }
    }
    /// <summary>
    /// Derives from FormsAppCompatActivity here and adds nothing; in Xamarin.Forms the two are
    /// separate activity classes.
    /// </summary>
    public class FormsApplicationActivity : FormsAppCompatActivity { }
}
