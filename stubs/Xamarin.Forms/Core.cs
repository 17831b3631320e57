// Stand-in for Xamarin.Forms (core): bindable objects, bindings, elements, application, pages and navigation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    /// <summary>
    /// BindableProperty.Create keeps only the name, types, default value, default binding mode and
    /// propertyChanged callback; validateValue, propertyChanging, coerceValue and
    /// defaultValueCreator are accepted but ignored, whereas Xamarin.Forms validates, coerces and
    /// creates defaults with them and calls propertyChanging before a change.
    /// </summary>
    public sealed class BindableProperty
    {
        static readonly Dictionary<string, BindableProperty> all = new Dictionary<string, BindableProperty>();
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, Changed = propertyChanged };
            lock (all) all[declaringType.FullName + "." + propertyName] = p;
            return p;
        }
        internal static BindableProperty Find(Type t, string name)
        {
            lock (all)
                for (; t != null; t = t.BaseType)
                    if (all.TryGetValue(t.FullName + "." + name, out var p)) return p;
            return null;
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly Dictionary<string, BindingExpression> bindings = new Dictionary<string, BindingExpression>();
        object context;
        internal bool contextSet;
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => context;
            set { contextSet = true; SetContext(value, true); }
        }
        internal void SetContext(object value, bool force)
        {
            if (!force && ReferenceEquals(context, value)) return;
            context = value;
            foreach (var b in bindings.Values.ToList()) b.Apply();
            OnBindingContextChanged();
            PropagateContext();
            OnPropertyChanged(nameof(BindingContext));
        }
        internal virtual void PropagateContext() { }
        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected T Get<T>(T def = default, [CallerMemberName] string name = null) =>
            values.TryGetValue(name, out var v) ? (T)v : def;
        protected void Set<T>(T value, [CallerMemberName] string name = null) => Store(name, value);
        internal bool Store(string name, object value)
        {
            values.TryGetValue(name, out var old);
            if (values.ContainsKey(name) && Equals(old, value)) return false;
            values[name] = value;
            if (this is Element me)
            {
                if (old is Element oe && oe.Parent == me && name != "Parent") oe.Parent = null;
                if (value is Element ne && ne.Parent == null && ne != me && name != "Parent") ne.Parent = me;
            }
            BindableProperty.Find(GetType(), name)?.Changed?.Invoke(this, old, value);
            OnStored(name, old, value);
            OnPropertyChanged(name);
            if (bindings.TryGetValue(name, out var b)) b.PushBack(value);
            return true;
        }
        internal virtual void OnStored(string name, object old, object value) { }

        public object GetValue(BindableProperty property) =>
            values.TryGetValue(property.PropertyName, out var v) ? v : property.DefaultValue;
        /// <summary>
        /// SetValue only converts the value to the property's return type; nothing validates or
        /// coerces it, unlike Xamarin.Forms, which rejects a value that fails the property's
        /// validateValue callback.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => Store(property.PropertyName, Conv.To(value, property.ReturnType));
        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty.PropertyName, binding);
        internal void SetBinding(string key, BindingBase binding)
        {
            if (bindings.TryGetValue(key, out var old)) old.Detach();
            var e = new BindingExpression(this, key, binding);
            bindings[key] = e;
            e.Apply();
        }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Dispatcher
    {
        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    // A live binding: re-evaluated when the context or any object on its path raises PropertyChanged.
    internal class BindingExpression
    {
        readonly BindableObject target; readonly string key; readonly BindingBase binding;
        readonly List<Action> unsubscribe = new List<Action>();
        bool busy;
        public BindingExpression(BindableObject target, string key, BindingBase binding) { this.target = target; this.key = key; this.binding = binding; }
        public void Detach() { foreach (var u in unsubscribe) u(); unsubscribe.Clear(); }
        object SourceOf(Binding b)
        {
            var s = b.Source ?? target.BindingContext;
            return s;
        }
        /// <summary>
        /// Apply subscribes to PropertyChanged along the path in every mode except OneWayToSource,
        /// so a OneTime binding is re-applied here whenever a source property changes, unlike
        /// Xamarin.Forms, where OneTime ignores source property changes.
        /// </summary>
        public void Apply()
        {
            Detach();
            object value;
            if (binding is MultiBinding mb)
            {
                var vals = new object[mb.Bindings.Count];
                for (int i = 0; i < vals.Length; i++)
                {
                    var b = (Binding)mb.Bindings[i];
                    var src = SourceOf(b);
                    if (src == null) return;
                    vals[i] = Format(b, Walk(src, b.Path, true, out _, out _));
                }
                value = mb.Converter != null ? mb.Converter.Convert(vals, typeof(object), mb.ConverterParameter, CultureInfo.CurrentUICulture)
                    : mb.StringFormat != null ? string.Format(mb.StringFormat, vals) : string.Join(" ", vals);
            }
            else
            {
                var b = (Binding)binding;
                var src = SourceOf(b);
                // With no source this stub leaves the target property as it is, while
                // Xamarin.Forms puts the FallbackValue or the property's default value on the
                // target.
                if (src == null) return;
                if (Mode == BindingMode.OneWayToSource) return;
                value = Format(b, Walk(src, b.Path, true, out _, out _));
            }
            busy = true;
            try { Props.Set(target, key, value); }
            finally { busy = false; }
        }
        object Format(Binding b, object v)
        {
            if (b.Converter != null) v = b.Converter.Convert(v, Props.TypeOf(target, key) ?? typeof(object), b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (v == null && b.TargetNullValue != null) v = b.TargetNullValue;
            if (b.StringFormat != null && v != null) v = string.Format(b.StringFormat, v);
            return v;
        }
        BindingMode Mode
        {
            get
            {
                if (binding.Mode != BindingMode.Default) return binding.Mode;
                var bp = BindableProperty.Find(target.GetType(), key);
                if (bp != null && bp.DefaultBindingMode != BindingMode.Default) return bp.DefaultBindingMode;
                return target is InputView && key == "Text" || Array.IndexOf(TwoWayNames, key) >= 0 ? BindingMode.TwoWay : BindingMode.OneWay;
            }
        }
        static readonly string[] TwoWayNames = { "IsToggled", "IsChecked", "SelectedItem", "SelectedIndex", "IsRefreshing", "IsPresented", "Position", "CurrentItem" };

        public void PushBack(object value)
        {
            if (busy || !(binding is Binding b)) return;
            var m = Mode;
            if (m != BindingMode.TwoWay && m != BindingMode.OneWayToSource) return;
            var src = SourceOf(b);
            if (src == null) return;
            Walk(src, b.Path, false, out var owner, out var last);
            if (owner == null || last == null) return;
            if (b.Converter != null) value = b.Converter.ConvertBack(value, typeof(object), b.ConverterParameter, CultureInfo.CurrentUICulture);
            var p = owner.GetType().GetProperty(last);
            if (p != null && p.CanWrite)
            {
                var v = Conv.To(value, p.PropertyType);
                if (!Equals(p.GetValue(owner), v)) p.SetValue(owner, v);
            }
        }

        static List<string> Tokens(string path)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") return list;
            foreach (var part in path.Trim().Split('.'))
            {
                var s = part.Trim();
                int i = s.IndexOf('[');
                if (i < 0) { list.Add(s); continue; }
                if (i > 0) list.Add(s.Substring(0, i));
                foreach (var ix in s.Substring(i).Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries)) list.Add("[" + ix);
            }
            return list;
        }

        object Walk(object obj, string path, bool subscribe, out object owner, out string last)
        {
            owner = null; last = null;
            var tokens = Tokens(path);
            for (int i = 0; i < tokens.Count && obj != null; i++)
            {
                var t = tokens[i];
                if (subscribe && obj is INotifyPropertyChanged npc)
                {
                    string name = t.StartsWith("[") ? "Item" : t;
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName.StartsWith("Item[")) { if (Host.OnUiThread) Apply(); else Host.Post(Apply); } // as Forms: at once on the UI thread
                    };
                    npc.PropertyChanged += h;
                    unsubscribe.Add(() => npc.PropertyChanged -= h);
                }
                owner = obj; last = t;
                obj = Member(obj, t);
            }
            return obj;
        }

        internal static object Member(object obj, string t)
        {
            if (t.StartsWith("["))
            {
                var ix = t.Substring(1);
                if (obj is IList list && int.TryParse(ix, out var n)) return n < list.Count ? list[n] : null;
                if (obj is IDictionary d) return d.Contains(ix) ? d[ix] : null;
                var ip = obj.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
                if (ip == null) return null;
                try { return ip.GetValue(obj, new[] { Conv.To(ix, ip.GetIndexParameters()[0].ParameterType) }); } catch { return null; }
            }
            var pi = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == t && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();
            if (pi != null) return pi.GetValue(obj);
            var fi = obj.GetType().GetField(t, BindingFlags.Public | BindingFlags.Instance);
            return fi?.GetValue(obj);
        }
        static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        /// <summary>
        /// FallbackValue is stored but never read by this stub's binding code; in Xamarin.Forms it
        /// is used when the path cannot be resolved.
        /// </summary>
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        { Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source; }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    [ContentProperty("Bindings")]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();
        public IMultiValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    // Children lists that set their items' Parent.
    public class ElementCollection<T> : Collection<T> where T : class
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); if (item is Element e) e.Parent = owner; owner.ChildrenChanged(); }
        protected override void SetItem(int index, T item) { Detach(this[index]); base.SetItem(index, item); if (item is Element e) e.Parent = owner; owner.ChildrenChanged(); }
        protected override void RemoveItem(int index) { Detach(this[index]); base.RemoveItem(index); owner.ChildrenChanged(); }
        protected override void ClearItems() { foreach (var i in this) Detach(i); base.ClearItems(); owner.ChildrenChanged(); }
        void Detach(T item) { if (item is Element e && e.Parent == owner) e.Parent = null; }
    }

    public class Element : BindableObject
    {
        Element parent;
        internal readonly List<Element> kids = new List<Element>();
        internal string XName;
        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent?.kids.Remove(this);
                parent = value;
                value?.kids.Add(this);
                if (!contextSet) SetContext(value?.BindingContext, false);
                OnParentSet();
            }
        }
        protected virtual void OnParentSet() { }
        internal virtual void ChildrenChanged() { }
        internal override void PropagateContext()
        {
            foreach (var k in kids.ToList()) if (!k.contextSet) k.SetContext(BindingContext, false);
        }
        public string StyleId { get => Get<string>(); set => Set(value); }
        public string AutomationId { get => Get<string>(); set => Set(value); }
        public string ClassId { get => Get<string>(); set => Set(value); }
        public object FindByName(string name)
        {
            if (XName == name) return this;
            foreach (var k in kids) { var r = k.FindByName(name); if (r != null) return r; }
            return null;
        }
        /// <summary>
        /// The key is looked up once, walking Parent elements and then Application.Current's
        /// resources, and the value is copied in; Xamarin.Forms keeps the property linked to the
        /// key so later changes to the resource reach it.
        /// </summary>
        public void SetDynamicResource(BindableProperty property, string key)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e is VisualElement ve && ve.Resources.TryGetValue(key, out var v)) { Props.Set(this, property.PropertyName, v); return; }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var av)) Props.Set(this, property.PropertyName, av);
        }
        internal Page ParentPage { get { for (var e = Parent; e != null; e = e.Parent) if (e is Page p) return p; return null; } }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public void Add(Style style) => this[style.TargetType.FullName] = style;
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        public new bool TryGetValue(string key, out object value)
        {
            if (base.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries) if (m.TryGetValue(key, out value)) return true;
            return false;
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public Style BasedOn { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal void ApplyTo(BindableObject target)
        {
            BasedOn?.ApplyTo(target);
            foreach (var s in Setters)
                if (s.Value is BindingBase b) target.SetBinding(s.Property.PropertyName, b);
                else Props.Set(target, s.Property.PropertyName, s.Value);
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public abstract class TriggerBase : BindableObject
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger() { }
        public DataTrigger(Type targetType) { TargetType = targetType; }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
    }
    [ContentProperty("Setters")]
    public sealed class Trigger : TriggerBase
    {
        public Trigger() { }
        public Trigger(Type targetType) { TargetType = targetType; }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class VisualStateGroupList : List<VisualStateGroup> { }
    [ContentProperty("States")]
    public sealed class VisualStateGroup { public string Name { get; set; } public IList<VisualState> States { get; } = new List<VisualState>(); }
    [ContentProperty("Setters")]
    public sealed class VisualState { public string Name { get; set; } public IList<Setter> Setters { get; } = new List<Setter>(); public Type TargetType { get; set; } }
    public static class VisualStateManager
    {
        public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value) => visualElement.values["VisualStateManager.VisualStateGroups"] = value;
        public static VisualStateGroupList GetVisualStateGroups(VisualElement visualElement) =>
            visualElement.values.TryGetValue("VisualStateManager.VisualStateGroups", out var v) ? (VisualStateGroupList)v : null;
    }

    public class Command : ICommand
    {
        readonly Action<object> execute; readonly Func<object, bool> canExecute;
        public Command(Action execute) : this(o => execute()) { }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }
        public Command(Action<object> execute, Func<object, bool> canExecute = null) { this.execute = execute; this.canExecute = canExecute; }
        /// <summary>
        /// CanExecuteChanged is never raised, and this stub has no ChangeCanExecute method, which
        /// in Xamarin.Forms is how a command raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
    }
    public sealed class Command<T> : Command
    {
        /// <summary>
        /// The parameter is cast to T unchecked, so a parameter of another type throws here;
        /// Xamarin.Forms' Command&lt;T&gt; checks the parameter type first and does not run the
        /// action for an unsuitable parameter.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o)) { }
    }

    public static class MessagingCenter
    {
        class Sub { public WeakReference Subscriber; public string Message; public Type SenderType, ArgsType; public object Source; public Action<object, object> Callback; }
        static readonly List<Sub> subs = new List<Sub>();
        static void Add(object subscriber, string message, Type st, Type at, object source, Action<object, object> cb)
        { lock (subs) subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, SenderType = st, ArgsType = at, Source = source, Callback = cb }); }
        static void Remove(object subscriber, string message, Type st, Type at)
        { lock (subs) subs.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.SenderType == st && s.ArgsType == at); }
        static void Raise(object sender, string message, Type st, Type at, object args)
        {
            List<Sub> list;
            lock (subs) { subs.RemoveAll(s => !s.Subscriber.IsAlive); list = subs.Where(s => s.Message == message && s.SenderType == st && s.ArgsType == at && (s.Source == null || s.Source == sender)).ToList(); }
            foreach (var s in list) s.Callback(sender, args);
        }
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Raise(sender, message, typeof(TSender), null, null);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Raise(sender, message, typeof(TSender), typeof(TArgs), args);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    public static class DependencyService
    {
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        public static void Register<T>() where T : class => Register<T, T>();
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (types) if (!types.Contains(typeof(TImpl))) types.Add(typeof(TImpl)); }
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (types)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out var o)) return (T)o;
                var impl = types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t)) ?? AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>()).Select(d => d.Implementor).FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                var inst = (T)Activator.CreateInstance(impl, true);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) instances[typeof(T)] = inst;
                return inst;
            }
        }
    }

    public static class Device
    {
        public const string Android = "Android", iOS = "iOS", UWP = "UWP";
        /// <summary>
        /// SetFlags ignores its flags in this stub, while Xamarin.Forms stores them in Device.Flags
        /// for later checks.
        /// </summary>
        public static void SetFlags(IReadOnlyList<string> flags) { }
        public static void BeginInvokeOnMainThread(Action action) => Host.Post(action);
        /// <summary>
        /// Named sizes come from a fixed table and the target type or element is ignored, unlike
        /// Xamarin.Forms, which asks the platform for a size fitting the target.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) => Conv.NamedSizes[(int)size];
        public static double GetNamedSize(NamedSize size, Element targetElement) => Conv.NamedSizes[(int)size];
    }

    public class Application : Element
    {
        static Application current;
        public static Application Current { get => current; set => current = value; }
        public Application() { current = this; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        internal readonly List<Page> modals = new List<Page>();
        internal bool started;
        public Page MainPage
        {
            get => Get<Page>();
            set
            {
                var old = MainPage;
                if (old == value) return;
                if (started) Host.Hide(modals.Count > 0 ? modals.Last() : old);
                modals.Clear(); // a new main page takes the whole window, modals shown over the old one included
                Set(value);
                // as on a phone, the new page appears once the code that set it has run on
                if (started) { Host.Post(() => { if (MainPage == value) value.SendAppearing(); }); Host.Changed(); }
            }
        }
        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        internal void SendStart() { started = true; OnStart(); }
        internal void SendSleep() => OnSleep();
    }
}
