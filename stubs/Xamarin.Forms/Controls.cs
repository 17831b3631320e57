// Stand-in for Xamarin.Forms: views, lists, templates and the value types they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; isSet = true; }
        readonly bool isSet;
        public double R { get; } public double G { get; } public double B { get; } public double A { get; }
        /// <summary>
        /// Color.Default here is the zero struct, so R, G, B and A all read 0, unlike
        /// Xamarin.Forms, where each component of Color.Default reads -1.
        /// </summary>
        public static Color Default => default;
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        /// <summary>
        /// Malformed input, such as an empty string or a lone '#', throws from uint.Parse here.
        /// Forms returns Color.Default for unsupported lengths instead. Lengths of 5 or 7 digits
        /// are not rejected here and are read as RGB.
        /// </summary>
        public static Color FromHex(string hex)
        {
            var h = hex.TrimStart('#');
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            uint v = uint.Parse(h, NumberStyles.HexNumber);
            return h.Length == 8 ? FromRgba((int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255), (int)(v >> 24))
                : FromRgb((int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255));
        }
        public string ToHex() => $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        /// <summary>
        /// Gives "#AARRGGBB" or "Default", unlike Forms, whose Color.ToString returns a bracketed
        /// list of the component values.
        /// </summary>
        public override string ToString() => isSet ? ToHex() : "Default";
        public static readonly Color Transparent = new Color(1, 1, 1, 0), White = FromHex("FFFFFF"), Black = FromHex("000000"),
            Blue = FromHex("0000FF"), Red = FromHex("FF0000"), Green = FromHex("008000"), Gray = FromHex("808080"), LightGray = FromHex("D3D3D3"),
            DarkRed = FromHex("8B0000"), Orange = FromHex("FFA500"), SkyBlue = FromHex("87CEEB"), Yellow = FromHex("FFFF00"), DarkGray = FromHex("A9A9A9");
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; } public double Top { get; set; } public double Right { get; set; } public double Bottom { get; set; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; } public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true), CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true),
            EndAndExpand = new LayoutOptions(LayoutAlignment.End, true), FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }
    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// No argument check here. Forms throws ArgumentException for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; } public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }
    public enum SelectionMode { None, Single, Multiple }

    public class Keyboard
    {
        readonly string name; Keyboard(string n) { name = n; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public override string ToString() => name;
    }

    // ---------------------------------------------------------------- images
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = t => Task.FromResult(stream()) };
        /// <summary>
        /// Only schemes starting with "http" become a UriImageSource here. Forms turns any absolute
        /// URI whose scheme is not "file" into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http") ? FromUri(u) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }
    public sealed class FileImageSource : ImageSource
    {
        public string File { get => Get<string>(); set => Set(value); }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => File ?? "";
    }
    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource));
        public Uri Uri { get => Get<Uri>(); set => Set(value); }
        public TimeSpan CacheValidity { get => Get(TimeSpan.FromDays(1)); set => Set(value); }
        public bool CachingEnabled { get => Get(true); set => Set(value); }
        public override string ToString() => Uri?.ToString() ?? "";
    }
    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get => Get<Func<CancellationToken, Task<Stream>>>(); set => Set(value); }
        public override string ToString() => "(stream)";
    }

    // ---------------------------------------------------------------- simple views
    public class Span : GestureElement
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
        public Style Style { get => Get<Style>(); set { Set(value); value?.ApplyTo(this); } }
    }
    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
        public IList<Span> Spans { get; }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public interface ITextElement { }
    [ContentProperty("Text")]
    public class Label : View, ITextElement
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label));
        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        /// <summary>
        /// The font size default is fixed at 14 here and in the other views of this stub. In Forms
        /// it comes from the platform's default named size.
        /// </summary>
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public int MaxLines { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public double BorderWidth { get => Get(-1.0); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler Clicked, Pressed, Released;
        /// <summary>
        /// Pressed, the command, Clicked and Released all fire from this one call here. In Forms,
        /// SendClicked runs only the command and Clicked, while Pressed and Released are raised by
        /// their own SendPressed and SendReleased calls.
        /// </summary>
        public void SendClicked()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
        }
    }
    public class ImageButton : View
    {
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton));
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler Clicked;
        public void SendClicked()
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
    }
    public class BoxView : View
    {
        public Color Color { get => Get(Color.Default); set => Set(value); }
        public float CornerRadius { get => Get(0f); set => Set(value); }
    }
    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get(Color.Default); set => Set(value); }
    }
    public class ProgressBar : View
    {
        /// <summary>
        /// Values are stored as given here. Forms coerces Progress into the range 0 to 1.
        /// </summary>
        public double Progress { get => Get(0.0); set => Set(value); }
        public Color ProgressColor { get => Get(Color.Default); set => Set(value); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; } public string NewTextValue { get; }
    }
    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay);
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color PlaceholderColor { get => Get(Color.Default); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        internal override void OnStored(string name, object old, object value)
        {
            if (name == nameof(Text)) TextChanged?.Invoke(this, new TextChangedEventArgs((string)old, (string)value));
        }
    }
    public class Entry : InputView
    {
        public bool IsPassword { get => Get<bool>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public ReturnType ReturnType { get => Get<ReturnType>(); set => Set(value); }
        public ICommand ReturnCommand { get => Get<ICommand>(); set => Set(value); }
        public event EventHandler Completed;
        /// <summary>
        /// The command runs before Completed and gets null as its parameter here. Forms raises
        /// Completed first and passes ReturnCommandParameter, which this stub lacks.
        /// </summary>
        public void SendCompleted() { if (ReturnCommand?.CanExecute(null) == true) ReturnCommand.Execute(null); Completed?.Invoke(this, EventArgs.Empty); }
    }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get => Get<EditorAutoSizeOption>(); set => Set(value); }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class CheckedChangedEventArgs : EventArgs { public CheckedChangedEventArgs(bool value) { Value = value; } public bool Value { get; } }
    public class ToggledEventArgs : EventArgs { public ToggledEventArgs(bool value) { Value = value; } public bool Value { get; } }
    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get(Color.Default); set => Set(value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
        internal override void OnStored(string name, object old, object value) { if (name == nameof(IsChecked)) CheckedChanged?.Invoke(this, new CheckedChangedEventArgs((bool)value)); }
    }
    public class Switch : View
    {
        public bool IsToggled { get => Get<bool>(); set => Set(value); }
        public event EventHandler<ToggledEventArgs> Toggled;
        internal override void OnStored(string name, object old, object value) { if (name == nameof(IsToggled)) Toggled?.Invoke(this, new ToggledEventArgs((bool)value)); }
    }
    [ContentProperty("Content")]
    public class RadioButton : View
    {
        public object Content { get => Get<object>(); set => Set(value); }
        public object Value { get => Get<object>(); set => Set(value); }
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
        public string GroupName { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
        internal override void OnStored(string name, object old, object value)
        {
            if (name != nameof(IsChecked)) return;
            if ((bool)value)
            {
                // One checked per group: same GroupName under the same page, or same parent when there is no group name.
                Element scope = GroupName != null ? (Element)ParentPage ?? Parent : Parent;
                foreach (var r in All(scope).Where(r => r != this && r.GroupName == GroupName && (GroupName != null || r.Parent == Parent)).ToList())
                    r.IsChecked = false;
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs((bool)value));
        }
        static IEnumerable<RadioButton> All(Element e)
        {
            if (e == null) yield break;
            if (e is RadioButton r) yield return r;
            foreach (var k in e.kids.ToList()) foreach (var x in All(k)) yield return x;
        }
    }

    public class Picker : View
    {
        public Picker() { }
        public string Title { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public IList<string> Items { get; } = new List<string>();
        public IList ItemsSource { get => Get<IList>(); set => Set(value); }
        /// <summary>
        /// An out-of-range index is stored unchanged here, and SelectedItem becomes null. Forms
        /// coerces SelectedIndex into the range -1 to Items.Count - 1.
        /// </summary>
        public int SelectedIndex { get => Get(-1); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;
        internal IList<string> Shown => ItemsSource == null ? Items : ItemsSource.Cast<object>().Select(DisplayOf).ToList();
        string DisplayOf(object o) => ItemDisplayBinding is Binding b ? BindingExpressionHelper.Eval(o, b)?.ToString() : o?.ToString();
        internal override void OnStored(string name, object old, object value)
        {
            var src = ItemsSource ?? (IList)Items;
            if (name == nameof(SelectedIndex))
            {
                int i = (int)value;
                SelectedItem = i >= 0 && i < src.Count ? src[i] : null;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (name == nameof(SelectedItem)) SelectedIndex = value == null ? -1 : src.IndexOf(value);
            else if (name == nameof(ItemsSource)) SelectedIndex = -1;
        }
    }
    internal static class BindingExpressionHelper
    {
        public static object Eval(object src, Binding b)
        {
            object o = src;
            foreach (var part in (b.Path ?? ".").Split('.'))
                if (part != "" && o != null) o = BindingExpression.Member(o, part);
            if (b.Converter != null) o = b.Converter.Convert(o, typeof(object), b.ConverterParameter, CultureInfo.CurrentUICulture);
            return b.StringFormat != null && o != null ? string.Format(b.StringFormat, o) : o;
        }
    }

    // ---------------------------------------------------------------- templates
    public class DataTemplate
    {
        readonly Func<object> factory;
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { factory = loadTemplate; }
        public DataTemplate(Type type) { factory = () => Activator.CreateInstance(type); }
        internal Func<object> LoadTemplate;
        /// <summary>
        /// With no factory and no LoadTemplate this returns null. Forms throws
        /// InvalidOperationException in that case, and also when CreateContent is called directly
        /// on a DataTemplateSelector.
        /// </summary>
        public object CreateContent() => (LoadTemplate ?? factory)?.Invoke();
        internal Element Realize(object item, Element parent)
        {
            var t = this is DataTemplateSelector sel ? sel.SelectTemplate(item, parent) : this;
            var c = t.CreateContent() as Element;
            if (c == null) return null;
            c.BindingContext = item;
            c.Parent = parent;
            return c;
        }
    }
    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// The result is passed through unchecked here. Forms throws if OnSelectTemplate returns
        /// another DataTemplateSelector.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public IList<MenuItem> ContextActions { get; }
        protected Cell() { ContextActions = new ElementCollection<MenuItem>(this); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public double Height { get => Get(-1.0); set => Set(value); }
        public event EventHandler Tapped, Appearing, Disappearing;
        internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }
    [ContentProperty("View")]
    public class ViewCell : Cell { public View View { get => Get<View>(); set => Set(value); } }
    public class TextCell : Cell
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public string Detail { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
    }
    public class ImageCell : TextCell { public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); } }

    // Items realised through a template, kept per item (by reference) until the source changes.
    public abstract class ItemsHost : View
    {
        readonly Dictionary<object, Element> cells = new Dictionary<object, Element>(ReferenceEqualityComparer.Instance);
        INotifyCollectionChanged watched;
        public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
        public object Header { get => Get<object>(); set => Set(value); }
        public object Footer { get => Get<object>(); set => Set(value); }
        internal abstract DataTemplate Template { get; }
        internal abstract DataTemplate GroupTemplate { get; }
        internal abstract bool Grouped { get; }
        internal override void OnStored(string name, object old, object value)
        {
            if (name != nameof(ItemsSource)) return;
            if (watched != null) watched.CollectionChanged -= Reset;
            watched = value as INotifyCollectionChanged;
            if (watched != null) watched.CollectionChanged += Reset;
            Reset(null, null);
        }
        void Reset(object s, NotifyCollectionChangedEventArgs e) { foreach (var c in cells.Values) if (c.Parent == this) c.Parent = null; cells.Clear(); Host.Changed(); }
        internal Element Cell(object item, DataTemplate t)
        {
            if (item == null) return null;
            if (!cells.TryGetValue(item, out var c) && t != null) cells[item] = c = t.Realize(item, this);
            return c;
        }
        // (group, item, isGroupHeader) in display order.
        internal IEnumerable<(object group, object item, bool header)> Rows()
        {
            if (ItemsSource == null) yield break;
            foreach (var o in ItemsSource.Cast<object>().ToList())
            {
                if (!Grouped) { yield return (null, o, false); continue; }
                yield return (o, o, true);
                if (o is IEnumerable g) foreach (var i in g.Cast<object>().ToList()) yield return (o, i, false);
            }
        }
        internal List<object> Items => Rows().Where(r => !r.header).Select(r => r.item).ToList();
        internal object ScrolledTo;   // the row the list was last scrolled to (the text screen marks it)
        protected void Scrolled(object item) => ScrolledTo = item;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; } public object Item { get; } public int ItemIndex { get; }
    }
    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; } public int SelectedItemIndex { get; }
    }

    public class ListView : ItemsHost
    {
        public ListView() { }
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public DataTemplate GroupHeaderTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public DataTemplate HeaderTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public bool IsGroupingEnabled { get => Get<bool>(); set => Set(value); }
        public bool HasUnevenRows { get => Get<bool>(); set => Set(value); }
        public int RowHeight { get => Get(-1); set => Set(value); }
        public SeparatorVisibility SeparatorVisibility { get => Get<SeparatorVisibility>(); set => Set(value); }
        public Color SeparatorColor { get => Get(Color.Default); set => Set(value); }
        public Color RefreshControlColor { get => Get(Color.Default); set => Set(value); }
        public bool IsPullToRefreshEnabled { get => Get<bool>(); set => Set(value); }
        public bool IsRefreshing { get => Get<bool>(); set => Set(value); }
        public ICommand RefreshCommand { get => Get<ICommand>(); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public ListViewSelectionMode SelectionMode { get => Get(ListViewSelectionMode.Single); set => Set(value); }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        internal override DataTemplate Template => ItemTemplate;
        internal override DataTemplate GroupTemplate => GroupHeaderTemplate;
        internal override bool Grouped => IsGroupingEnabled;
        internal override void OnStored(string name, object old, object value)
        {
            base.OnStored(name, old, value);
            if (name == nameof(SelectedItem)) ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, value == null ? -1 : Items.IndexOf(value)));
        }
        internal void SendRefreshing()
        {
            IsRefreshing = true;
            if (RefreshCommand?.CanExecute(null) == true) RefreshCommand.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
        internal void Tap(object group, object item)
        {
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            var rows = Rows().Where(r => !r.header && (group == null || r.group == group)).ToList();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, rows.FindIndex(r => ReferenceEquals(r.item, item))));
        }
        /// <summary>
        /// Both overloads only record the item in ScrolledTo. Position and animated are ignored,
        /// and so is group in the second overload.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) => Scrolled(item);
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) => Scrolled(item);
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) { PreviousSelection = previousSelection; CurrentSelection = currentSelection; }
        public IReadOnlyList<object> PreviousSelection { get; } public IReadOnlyList<object> CurrentSelection { get; }
    }
    public class ItemsLayout { }
    public class LinearItemsLayout : ItemsLayout
    {
        /// <summary>
        /// Vertical and Horizontal carry no orientation and cannot be told apart except by
        /// reference. Forms' LinearItemsLayout has an Orientation property.
        /// </summary>
        public static readonly LinearItemsLayout Vertical = new LinearItemsLayout(), Horizontal = new LinearItemsLayout();
    }
    /// <summary>
    /// Span defaults to 0 here with no coercion, and there is no orientation. In Forms,
    /// GridItemsLayout is built with an orientation and its Span defaults to 1, with smaller values
    /// rejected.
    /// </summary>
    public class GridItemsLayout : ItemsLayout { public int Span { get; set; } }

    public class ItemsView : ItemsHost
    {
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public DataTemplate HeaderTemplate { get => Get<DataTemplate>(); set => Set(value); }
        internal override DataTemplate Template => ItemTemplate;
        internal override DataTemplate GroupTemplate => null;
        internal override bool Grouped => false;
        /// <summary>
        /// Position, animate and group are ignored in both overloads. The index overload records
        /// the boxed int itself as ScrolledTo, not the item at that index.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) => Scrolled(item);
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) => Scrolled(index);
    }
    public class SelectableItemsView : ItemsView
    {
        public SelectionMode SelectionMode { get => Get<SelectionMode>(); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public IList<object> SelectedItems { get => Get<IList<object>>() ?? (SelectedItems = new SelectionList(this)); set => Set(value); }
        public ICommand SelectionChangedCommand { get => Get<ICommand>(); set => Set(value); }
        public object SelectionChangedCommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        // As Forms' SelectionList: adding to or removing from SelectedItems raises SelectionChanged.
        class SelectionList : System.Collections.ObjectModel.Collection<object>
        {
            readonly SelectableItemsView owner;
            public SelectionList(SelectableItemsView owner) { this.owner = owner; }
            protected override void InsertItem(int index, object item) { var prev = this.ToList(); base.InsertItem(index, item); owner.Changed(prev, this.ToList()); }
            protected override void RemoveItem(int index) { var prev = this.ToList(); base.RemoveItem(index); owner.Changed(prev, this.ToList()); }
        }
        internal override void OnStored(string name, object old, object value)
        {
            base.OnStored(name, old, value);
            if (name == nameof(SelectedItem) && SelectionMode != SelectionMode.Multiple)
                Changed(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value });
        }
        internal void Changed(IReadOnlyList<object> prev, IReadOnlyList<object> cur)
        {
            if (SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) == true) SelectionChangedCommand.Execute(SelectionChangedCommandParameter);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, cur));
        }
        internal void Pick(object item)
        {
            if (SelectionMode == SelectionMode.Single) SelectedItem = item;
            else if (SelectionMode == SelectionMode.Multiple)
            {
                var prev = SelectedItems.ToList();
                if (SelectedItems.Contains(item)) SelectedItems.Remove(item); else SelectedItems.Add(item);
                if (!(SelectedItems is SelectionList)) Changed(prev, SelectedItems.ToList());
            }
        }
    }
    public class GroupableItemsView : SelectableItemsView
    {
        public bool IsGrouped { get => Get<bool>(); set => Set(value); }
        public DataTemplate GroupHeaderTemplate { get => Get<DataTemplate>(); set => Set(value); }
        internal override DataTemplate GroupTemplate => GroupHeaderTemplate;
        internal override bool Grouped => IsGrouped;
    }
    public class StructuredItemsView : GroupableItemsView { public IItemsLayoutHolder Dummy => null; public object ItemsLayout { get => Get<object>(); set => Set(value); } }
    public interface IItemsLayoutHolder { }
    public class CollectionView : StructuredItemsView { }
    public class CarouselView : ItemsView
    {
        public int Position { get => Get<int>(); set => Set(value); }
        public object CurrentItem { get => Get<object>(); set => Set(value); }
        public IndicatorView IndicatorView { get => Get<IndicatorView>(); set => Set(value); }
        public object ItemsLayout { get => Get<object>(); set => Set(value); }
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        internal override void OnStored(string name, object old, object value)
        {
            base.OnStored(name, old, value);
            var items = Items;
            if (name == nameof(Position)) { CurrentItem = (int)value >= 0 && (int)value < items.Count ? items[(int)value] : null; PositionChanged?.Invoke(this, new PositionChangedEventArgs((int)old, (int)value)); }
            if (name == nameof(CurrentItem)) { Position = Math.Max(0, items.IndexOf(value)); CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(old, value)); }
        }
    }
    public class CurrentItemChangedEventArgs : EventArgs { public CurrentItemChangedEventArgs(object p, object c) { PreviousItem = p; CurrentItem = c; } public object PreviousItem { get; } public object CurrentItem { get; } }
    public class PositionChangedEventArgs : EventArgs { public PositionChangedEventArgs(int p, int c) { PreviousPosition = p; CurrentPosition = c; } public int PreviousPosition { get; } public int CurrentPosition { get; } }
    public class IndicatorView : View
    {
        public Color IndicatorColor { get => Get(Color.Default); set => Set(value); }
        public Color SelectedIndicatorColor { get => Get(Color.Default); set => Set(value); }
        public double IndicatorSize { get => Get(6.0); set => Set(value); }
        public int Count { get => Get<int>(); set => Set(value); }
        public int Position { get => Get<int>(); set => Set(value); }
    }

    public static class BindableLayout
    {
        public static void SetItemsSource(BindableObject b, IEnumerable value)
        {
            if (b.values.TryGetValue("BindableLayout.ItemsSource", out var o) && o is INotifyCollectionChanged oc) oc.CollectionChanged -= Watch((Layout<View>)b);
            b.values["BindableLayout.ItemsSource"] = value;
            if (value is INotifyCollectionChanged nc) nc.CollectionChanged += Watch((Layout<View>)b);
            Rebuild((Layout<View>)b);
        }
        public static IEnumerable GetItemsSource(BindableObject b) => b.values.TryGetValue("BindableLayout.ItemsSource", out var v) ? (IEnumerable)v : null;
        public static void SetItemTemplate(BindableObject b, DataTemplate value) { b.values["BindableLayout.ItemTemplate"] = value; Rebuild((Layout<View>)b); }
        public static DataTemplate GetItemTemplate(BindableObject b) => b.values.TryGetValue("BindableLayout.ItemTemplate", out var v) ? (DataTemplate)v : null;
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Layout<View>, NotifyCollectionChangedEventHandler> handlers = new System.Runtime.CompilerServices.ConditionalWeakTable<Layout<View>, NotifyCollectionChangedEventHandler>();
        static NotifyCollectionChangedEventHandler Watch(Layout<View> l) => handlers.GetValue(l, x => (s, e) => Host.Post(() => Rebuild(x)));
        static void Rebuild(Layout<View> layout)
        {
            var src = GetItemsSource(layout); var t = GetItemTemplate(layout);
            // Nothing is built unless both a source and a template are set. In Forms, a missing
            // template makes each item show as a label of its text.
            if (src == null || t == null) return;
            layout.Children.Clear();
            foreach (var item in src.Cast<object>().ToList()) if (t.Realize(item, layout) is View v) layout.Children.Add(v);
        }
    }
}
