// Stand-in for Xamarin.Forms: visual elements, pages, navigation and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement));
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool IsFocused { get => Get<bool>(); private set => Set(value); }
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        /// <summary>
        /// Height and Width only echo the requested sizes, which are -1 when unset. In
        /// Xamarin.Forms they are read-only values set by the layout pass, and they stay -1 until
        /// the element has been laid out.
        /// </summary>
        public double Height => HeightRequest;
        public double Width => WidthRequest;
        public double Opacity { get => Get(1.0); set => Set(value); }
        public double ScaleX { get => Get(1.0); set => Set(value); }
        public double ScaleY { get => Get(1.0); set => Set(value); }
        public Style Style { get => Get<Style>(); set { Set(value); value?.ApplyTo(this); } }
        public ResourceDictionary Resources { get => Get<ResourceDictionary>() ?? (Resources = new ResourceDictionary()); set => Set(value); }
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        static VisualElement focused; // one element has the focus at a time, as on a phone: focusing one unfocuses the other
        /// <summary>
        /// Focus always reports true and never asks a platform view. In Xamarin.Forms the result
        /// says whether the native view actually took the focus.
        /// </summary>
        public bool Focus() { if (!IsFocused) { var old = focused; focused = this; old?.Unfocus(); IsFocused = true; Focused?.Invoke(this, new FocusEventArgs(this, true)); } return true; }
        public void Unfocus() { if (IsFocused) { if (focused == this) focused = null; IsFocused = false; Unfocused?.Invoke(this, new FocusEventArgs(this, false)); } }
    }
    public class Easing
    {
        /// <summary>
        /// Each easing here is a bare object with no curve and no Ease method. In Xamarin.Forms
        /// each one wraps a function that maps animation progress to an eased value.
        /// </summary>
        public static readonly Easing Linear = new Easing(), SinIn = new Easing(), SinOut = new Easing(), SinInOut = new Easing(),
            CubicIn = new Easing(), CubicOut = new Easing(), CubicInOut = new Easing(), BounceIn = new Easing(), BounceOut = new Easing(), SpringIn = new Easing(), SpringOut = new Easing();
    }

    public interface IGestureRecognizer { }
    public class GestureElement : Element
    {
        public IList<IGestureRecognizer> GestureRecognizers { get; }
        public GestureElement() { GestureRecognizers = new ElementCollection<IGestureRecognizer>(this); }
    }

    public class View : VisualElement
    {
        public View() { GestureRecognizers = new ElementCollection<IGestureRecognizer>(this); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler Tapped;
        internal void SendTapped(Element sender)
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }
    public class TappedEventArgs : EventArgs { public TappedEventArgs(object parameter) { Parameter = parameter; } public object Parameter { get; } }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementCollection<T>(this); }
        public new IList<T> Children { get; }
        internal override IEnumerable<View> Items => Children;
    }
    public abstract class Layout : View
    {
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        internal virtual IEnumerable<View> Items => Enumerable.Empty<View>();
        public IReadOnlyList<Element> Children => Items.Cast<Element>().ToList();
        /// <summary>
        /// Empty here, and no layout in this stub overrides it, so no child is ever measured or
        /// placed. In Xamarin.Forms, Layout.LayoutChildren is abstract and each layout type
        /// positions its children.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
    }

    public enum StackOrientation { Vertical, Horizontal }
    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
        public double Spacing { get => Get(6.0); set => Set(value); }
    }
    public class AbsoluteLayout : Layout<View> { }
    public class FlexLayout : Layout<View> { }

    public sealed class RowDefinition : BindableObject { public GridLength Height { get => Get(GridLength.Star); set => Set(value); } }
    public sealed class ColumnDefinition : BindableObject { public GridLength Width { get => Get(GridLength.Star); set => Set(value); } }
    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public RowDefinitionCollection RowDefinitions { get => Get(Init(new RowDefinitionCollection())); set => Set(value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => Get(Init(new ColumnDefinitionCollection())); set => Set(value); }
        T Init<T>(T v, [System.Runtime.CompilerServices.CallerMemberName] string n = null) { if (!values.ContainsKey(n)) values[n] = v; return (T)values[n]; }
        public double RowSpacing { get => Get(6.0); set => Set(value); }
        public double ColumnSpacing { get => Get(6.0); set => Set(value); }
        static int G(BindableObject b, string k) => b.values.TryGetValue(k, out var v) ? (int)v : 0;
        public static int GetRow(BindableObject bindable) => G(bindable, "Grid.Row");
        public static void SetRow(BindableObject bindable, int value) => bindable.values["Grid.Row"] = value;
        public static int GetColumn(BindableObject bindable) => G(bindable, "Grid.Column");
        public static void SetColumn(BindableObject bindable, int value) => bindable.values["Grid.Column"] = value;
        public static int GetRowSpan(BindableObject bindable) => Math.Max(1, G(bindable, "Grid.RowSpan"));
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.values["Grid.RowSpan"] = value;
        public static int GetColumnSpan(BindableObject bindable) => Math.Max(1, G(bindable, "Grid.ColumnSpan"));
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.values["Grid.ColumnSpan"] = value;
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public View Content { get => Get<View>(); set => Set(value); }
        internal override IEnumerable<View> Items => Content == null ? Enumerable.Empty<View>() : new[] { Content };
    }
    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public View Content { get => Get<View>(); set => Set(value); }
        public ScrollOrientation Orientation { get => Get<ScrollOrientation>(); set => Set(value); }
        internal override IEnumerable<View> Items => Content == null ? Enumerable.Empty<View>() : new[] { Content };
    }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public class Frame : ContentView
    {
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
    }

    // ---------------------------------------------------------------- pages
    public class Page : VisualElement
    {
        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
            Navigation = new NavigationProxy(this);
        }
        public string Title { get => Get<string>(); set => Set(value); }
        public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
        public FileImageSource Icon { get => Get<FileImageSource>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool IsBusy { get => Get<bool>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation { get; internal set; }
        public event EventHandler Appearing, Disappearing;
        internal bool appeared;
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        public bool SendBackButtonPressed() => OnBackButtonPressed();
        /// <summary>
        /// Does nothing in this stub. Xamarin.Forms' Page.LayoutChildren places the page's children
        /// inside the area left after padding.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        internal virtual IEnumerable<Page> Shown => Enumerable.Empty<Page>();
        internal void SendAppearing()
        {
            if (appeared) return;
            appeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var p in Shown.ToList()) p.SendAppearing();
        }
        internal void SendDisappearing()
        {
            if (!appeared) return;
            appeared = false;
            foreach (var p in Shown.ToList()) p.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }
        public Task DisplayAlert(string title, string message, string cancel) => Host.Alert(title, message, new[] { cancel }, null);
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Host.Alert(title, message, new[] { accept, cancel }, null) == accept;
    }
    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get => Get<View>(); set => Set(value); }
    }
    public class TemplatedPage : Page { }

    public class NavigationEventArgs : EventArgs { public NavigationEventArgs(Page page) { Page = page; } public Page Page { get; } }

    public class NavigationPage : Page
    {
        internal readonly List<Page> stack = new List<Page>();
        public NavigationPage() { Navigation = new NavigationProxy(this); }
        public NavigationPage(Page root) : this() { Push(root); }
        public Page CurrentPage => stack.LastOrDefault();
        public Color BarBackgroundColor { get => Get(Color.Default); set => Set(value); }
        public Color BarTextColor { get => Get(Color.Default); set => Set(value); }
        public event EventHandler<NavigationEventArgs> Pushed, Popped, PoppedToRoot;
        internal override IEnumerable<Page> Shown => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };
        void Push(Page p) { stack.Add(p); p.Parent = this; }
        internal Task PushAsync(Page page)
        {
            CurrentPage?.SendDisappearing();
            Push(page);
            if (appeared) page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            Host.Changed();
            return Task.CompletedTask;
        }
        internal Task<Page> PopAsync()
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var p = stack.Last();
            p.SendDisappearing();
            stack.Remove(p); p.Parent = null;
            if (appeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(p));
            Host.Changed();
            return Task.FromResult(p);
        }
        internal Task PopToRootAsync()
        {
            if (stack.Count <= 1) return Task.CompletedTask;
            CurrentPage.SendDisappearing();
            foreach (var p in stack.Skip(1).ToList()) { stack.Remove(p); p.Parent = null; }
            if (appeared) CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(CurrentPage));
            Host.Changed();
            return Task.CompletedTask;
        }
        internal void Insert(Page page, Page before)
        {
            int i = stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the navigation stack");
            stack.Insert(i, page); page.Parent = this;
        }
        internal void Remove(Page page) { if (page == CurrentPage) { PopAsync(); return; } stack.Remove(page); page.Parent = null; }
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.values["NavigationPage.HasNavigationBar"] = value;
        public static bool GetHasNavigationBar(BindableObject page) => !page.values.TryGetValue("NavigationPage.HasNavigationBar", out var v) || (bool)v;
        public static void SetTitleView(BindableObject element, View value) { element.values["NavigationPage.TitleView"] = value; if (element is Element e) value.Parent = e; }
        public static View GetTitleView(BindableObject element) => element.values.TryGetValue("NavigationPage.TitleView", out var v) ? (View)v : null;
    }

    public class MasterDetailPage : Page
    {
        public Page Master { get => Get<Page>(); set => Set(value); }
        public Page Detail
        {
            get => Get<Page>();
            set
            {
                var old = Detail;
                if (old == value) return;
                if (appeared) old?.SendDisappearing();
                Set(value);
                if (appeared) value?.SendAppearing();
                Host.Changed();
            }
        }
        public bool IsPresented { get => Get<bool>(); set { Set(value); Host.Changed(); } }
        public event EventHandler IsPresentedChanged;
        internal override void OnStored(string name, object old, object value) { if (name == nameof(IsPresented)) IsPresentedChanged?.Invoke(this, EventArgs.Empty); }
        internal override IEnumerable<Page> Shown => new[] { Master, Detail }.Where(p => p != null);
    }
    public class FlyoutPage : MasterDetailPage { }

    public class TabbedPage : Page
    {
        public TabbedPage() { Children = new ElementCollection<Page>(this); }
        public IList<Page> Children { get; }
        public Page CurrentPage { get => Get<Page>() ?? Children.FirstOrDefault(); set { CurrentPage?.SendDisappearing(); Set(value); if (appeared) value?.SendAppearing(); Host.Changed(); } }
        internal override IEnumerable<Page> Shown => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    // A page's Navigation: the NavigationPage it stands in (if any) and the application's modal stack.
    internal class NavigationProxy : INavigation
    {
        readonly Page page;
        public NavigationProxy(Page page) { this.page = page; }
        NavigationPage Nav
        {
            get
            {
                for (Element e = page; e != null; e = e.Parent)
                {
                    if (e is NavigationPage np) return np;
                    if (e is MasterDetailPage md && md.Detail is NavigationPage dn) return dn;
                }
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
        }
        public IReadOnlyList<Page> NavigationStack { get { try { return Nav.stack.ToList(); } catch (InvalidOperationException) { return new List<Page> { page }; } } }
        public IReadOnlyList<Page> ModalStack => Application.Current.modals.ToList();
        public Task PushAsync(Page p) => Host.OnUi(() => Nav.PushAsync(p));
        /// <summary>
        /// The animated flag is dropped here and in the other overloads that take it, so no
        /// transition is ever played. Xamarin.Forms animates the change when the flag is true.
        /// </summary>
        public Task PushAsync(Page p, bool animated) => PushAsync(p);
        // A page already taken off its stack pops nothing (as Xamarin's proxy with no inner navigation).
        public Task<Page> PopAsync() => Host.OnUi(() => page.Parent == null && page != Application.Current?.MainPage ? Task.FromResult<Page>(null) : Nav.PopAsync());
        public Task<Page> PopAsync(bool animated) => PopAsync();
        public Task PopToRootAsync() => Host.OnUi(() => Nav.PopToRootAsync());
        public Task PopToRootAsync(bool animated) => PopToRootAsync();
        public Task PushModalAsync(Page p) => Host.OnUi(() => { Host.TopPage()?.SendDisappearing(); var app = Application.Current; app.modals.Add(p); p.Parent = app; p.SendAppearing(); Host.Changed(); return Task.CompletedTask; });
        public Task PushModalAsync(Page p, bool animated) => PushModalAsync(p);
        public Task<Page> PopModalAsync() => Host.OnUi(() =>
        {
            var app = Application.Current;
            if (app.modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var p = app.modals.Last(); p.SendDisappearing(); app.modals.Remove(p); p.Parent = null;
            Host.TopPage()?.SendAppearing(); Host.Changed();
            return Task.FromResult(p);
        });
        public Task<Page> PopModalAsync(bool animated) => PopModalAsync();
        public void InsertPageBefore(Page p, Page before) { Nav.Insert(p, before); Host.Changed(); }
        public void RemovePage(Page p) { Nav.Remove(p); Host.Changed(); }
    }

    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public class MenuItem : Element
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler Clicked;
        internal void Activate()
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        { Text = name; if (icon != null) IconImageSource = icon; if (activated != null) Clicked += (s, e) => activated(); Order = order; Priority = priority; }
        public ToolbarItemOrder Order { get => Get<ToolbarItemOrder>(); set => Set(value); }
        public int Priority { get => Get<int>(); set => Set(value); }
        public string Name { get => Text; set => Text = value; }
        public FileImageSource Icon { get => Get<FileImageSource>(); set => Set(value); }
    }
}
