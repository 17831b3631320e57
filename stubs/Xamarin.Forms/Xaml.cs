// Stand-in for Xamarin.Forms.Xaml: the run-time XAML loader, markup extensions and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public PreserveAttribute() { }
        public PreserveAttribute(bool allMembers, bool conditional) { AllMembers = allMembers; Conditional = conditional; }
        public bool AllMembers; public bool Conditional;
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1, Compile = 2 }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }
    public interface IProvideValueTarget { object TargetObject { get; } object TargetProperty { get; } }
    class Services : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject { get; set; } public object TargetProperty { get; set; }
        /// <summary>
        /// Only IProvideValueTarget is offered, and any other service asked for gives null. The
        /// Xamarin.Forms XAML service provider also supplies services such as IXamlTypeResolver and
        /// IRootObjectProvider, so a markup extension that relies on them gets null here.
        /// </summary>
        public object GetService(Type t) => t == typeof(IProvideValueTarget) ? this : null;
    }
    public class XamlParseException : Exception { public XamlParseException(string message, Exception inner = null) : base(message, inner) { } }

    public static class Extensions
    {
        static Dictionary<string, (Assembly asm, string res)> index;
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            lock (typeof(Extensions))
                if (index == null || !index.ContainsKey(callingType.FullName))
                {
                    index = index ?? new Dictionary<string, (Assembly, string)>();
                    foreach (var r in callingType.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
                        using (var s = callingType.Assembly.GetManifestResourceStream(r))
                        {
                            var cls = (string)XDocument.Load(s).Root.Attribute(Loader.X + "Class");
                            if (cls != null) index[cls] = (callingType.Assembly, r);
                        }
                }
            if (!index.TryGetValue(callingType.FullName, out var e)) throw new XamlParseException("No embedded XAML for " + callingType.FullName);
            using (var s = e.asm.GetManifestResourceStream(e.res)) Load(view, XDocument.Load(s, LoadOptions.SetLineInfo));
            return view;
        }
        /// <summary>Loads a XAML document into an existing root object (used by InitializeComponent; handy for checks).</summary>
        public static void Load(object root, XDocument doc) => new Loader(root).Root(doc.Root);
    }

    internal class DeferException : Exception { }

    internal class Loader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        readonly object root;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<object> stack = new List<object>();
        readonly List<Action> deferred = new List<Action>();
        readonly bool inTemplate;
        public Loader(object root, bool inTemplate = false, List<object> outer = null) { this.root = root; this.inTemplate = inTemplate; if (outer != null) stack.AddRange(outer); }

        public void Root(XElement e)
        {
            Fill(root, e);
            foreach (var d in deferred) try { d(); } catch (DeferException) { throw new XamlParseException("x:Reference to a name that does not exist"); }
        }

        public static Type Resolve(XNamespace ns, string name, XElement ctx)
        {
            string n = ns.NamespaceName;
            if (n == X.NamespaceName)
            {
                var t = Type.GetType("System." + name);
                if (t != null) return t;
            }
            var spaces = n == Forms ? new[] { "Xamarin.Forms", "Xamarin.Forms.Maps" }
                : n.StartsWith("clr-namespace:") ? new[] { n.Substring(14).Split(';')[0] } : new string[0];
            foreach (var s in spaces)
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var t = a.GetType(s + "." + name) ?? a.GetType(s + "." + name + "Extension");
                    if (t != null) return t;
                }
            throw new XamlParseException($"Type {name} not found in xmlns {n}");
        }
        Type TypeOf(XElement e) => Resolve(e.Name.Namespace, e.Name.LocalName, e);

        object Create(XElement e)
        {
            var type = TypeOf(e);
            if (type == typeof(DataTemplate) || type.IsSubclassOf(typeof(DataTemplate)) && type.GetConstructor(Type.EmptyTypes) != null && e.Elements().Any() && !e.Elements().First().Name.LocalName.Contains("."))
            {
                var t = (DataTemplate)Activator.CreateInstance(type);
                var content = e.Elements().FirstOrDefault();
                var outer = stack.ToList(); var r = root;
                if (content != null) t.LoadTemplate = () => { var l = new Loader(r, true, outer); var o = l.Create(content); foreach (var d in l.deferred) d(); return o; };
                return t;
            }
            var text = e.Nodes().OfType<XText>().Select(x => x.Value).FirstOrDefault()?.Trim();
            if (!e.Elements().Any() && !string.IsNullOrEmpty(text) && (type.IsValueType || type == typeof(string) || type == typeof(Color)))
                return Conv.To(text, type);
            object obj;
            var args = e.Element(X + "Arguments");
            if (args != null)
            {
                var vals = args.Elements().Select(Create).ToArray();
                obj = Activator.CreateInstance(type, vals);
            }
            else obj = type == typeof(string) ? text ?? "" : Activator.CreateInstance(type);
            Fill(obj, e);
            return obj;
        }

        void Fill(object obj, XElement e)
        {
            stack.Add(obj);
            try
            {
                var type = obj.GetType();
                var name = (string)e.Attribute(X + "Name");
                if (name != null)
                {
                    names[name] = obj;
                    if (obj is Element el) el.XName = name;
                    if (!inTemplate)
                    {
                        var f = root.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        f?.SetValue(root, obj);
                    }
                }
                if (obj is VisualElement ve0 && ve0.Style == null && (string)e.Attribute("Style") == null && Lookup(type.FullName, false) == null)
                    for (var t = type.BaseType; t != null && t != typeof(object); t = t.BaseType)
                        if (Lookup(t.FullName, false) is Style s && s.ApplyToDerivedTypes) { s.ApplyTo(obj as BindableObject); break; }
                if (obj is VisualElement ve1 && Lookup(type.FullName, false) is Style own && (string)e.Attribute("Style") == null) own.ApplyTo(ve1);
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration || a.Name.Namespace == X) continue;
                    var ns = a.Name.NamespaceName;
                    if (ns != "" && ns != Forms) continue;      // d:, mc:, ios:, android: and other design/platform attributes
                    if (a.Name.LocalName == "Ignorable") continue;
                    var local = a.Name.LocalName; var value = a.Value;
                    if (obj is TriggerBase && local == "TargetType") { ((TriggerBase)obj).TargetType = Resolve(Forms, value, e); continue; }
                    if (obj is Style st && local == "TargetType") { st.TargetType = Resolve(Forms, value, e); continue; }
                    if (obj is Setter setter && local == "Property")
                    {
                        var tt = e.Parent?.Parent is XElement sp ? (stack.Count > 1 ? (stack[stack.Count - 2] as Style)?.TargetType ?? (stack[stack.Count - 2] as TriggerBase)?.TargetType : null) : null;
                        setter.Property = BindableProperty.Find(tt ?? typeof(object), value) ?? BindableProperty.Create(value, typeof(object), tt ?? typeof(object));
                        continue;
                    }
                    Action set = () => SetAttribute(obj, local, value, e);
                    try { set(); }
                    catch (DeferException) { deferred.Add(set); }
                    catch (Exception ex) when (!(ex is XamlParseException)) { throw new XamlParseException($"line {((System.Xml.IXmlLineInfo)a).LineNumber}: {e.Name.LocalName} {local}=\"{value}\": {(ex.InnerException ?? ex).Message}", ex); }
                }
                foreach (var c in e.Elements())
                {
                    if (c.Name == X + "Arguments") continue;
                    var ln = c.Name.LocalName;
                    int dot = ln.IndexOf('.');
                    if (dot > 0) PropertyElement(obj, c, Resolve(c.Name.Namespace, ln.Substring(0, dot), c), ln.Substring(dot + 1));
                    else AddContent(obj, c);
                }
                if (!e.Elements().Any() && e.Nodes().OfType<XText>().FirstOrDefault() is XText txt && !string.IsNullOrWhiteSpace(txt.Value))
                {
                    var cp = ContentProp(type);
                    if (cp != null) Props.Set(obj, cp, txt.Value.Trim());
                }
            }
            finally { stack.RemoveAt(stack.Count - 1); }
        }

        static string ContentProp(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == "ContentPropertyAttribute");
                if (a != null) return (string)a.GetType().GetProperty("Name").GetValue(a);
            }
            return null;
        }

        void AddContent(object obj, XElement c)
        {
            if (obj is ResourceDictionary rd)
            {
                var v = Create(c);
                var key = (string)c.Attribute(X + "Key");
                if (key != null) rd[key] = v;
                else if (v is Style s) rd.Add(s);
                else if (v is ResourceDictionary m) rd.MergedDictionaries.Add(m);
                return;
            }
            if (obj is IList list && !(obj is Element)) { list.Add(Create(c)); return; }
            var cp = ContentProp(obj.GetType()) ?? throw new XamlParseException($"{obj.GetType().Name} has no content property for <{c.Name.LocalName}>");
            SetOrAdd(obj, cp, c.Parent.Elements().Where(x => !x.Name.LocalName.Contains(".") && x.Name != X + "Arguments").Count() > 1 ? new[] { c } : new[] { c }, null);
        }

        void PropertyElement(object obj, XElement pe, Type owner, string prop)
        {
            if (!owner.IsInstanceOfType(obj) && owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static) is MethodInfo setter)
            {
                var v = Create(pe.Elements().First());
                setter.Invoke(null, new[] { obj, Conv.To(v, setter.GetParameters()[1].ParameterType) });
                return;
            }
            SetOrAdd(obj, prop, pe.Elements().ToArray(), pe);
        }

        void SetOrAdd(object obj, string prop, XElement[] children, XElement pe)
        {
            var pi = Props.Prop(obj.GetType(), prop) ?? throw new XamlParseException($"{obj.GetType().Name}.{prop} not found");
            var current = pi.GetValue(obj);
            bool collection = current is IList && !(current is ResourceDictionary) && !(typeof(Element).IsAssignableFrom(pi.PropertyType)) && pi.PropertyType != typeof(object) && pi.PropertyType != typeof(IEnumerable);
            if (current is ResourceDictionary rd)
            {
                foreach (var c in children.Length == 1 && children[0].Name.LocalName == "ResourceDictionary" ? children[0].Elements() : children) AddContent(rd, c);
                return;
            }
            if (collection)
            {
                foreach (var c in children) ((IList)current).Add(Create(c));
                return;
            }
            var v = Create(children[0]);
            if (v is BindingBase b && !typeof(BindingBase).IsAssignableFrom(pi.PropertyType) && obj is BindableObject bo) bo.SetBinding(prop, b);
            else if (v is IMarkupExtension me) Props.Set(obj, prop, me.ProvideValue(new Services { TargetObject = obj, TargetProperty = prop }));
            else Props.Set(obj, prop, v);
        }

        void SetAttribute(object obj, string local, string value, XElement e)
        {
            int dot = local.IndexOf('.');
            if (dot < 0)
            {
                var ev = obj.GetType().GetEvent(local);
                if (ev != null)
                {
                    var m = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new XamlParseException($"Handler {value} not found on {root.GetType().Name}");
                    ev.AddEventHandler(obj, m.CreateDelegate(ev.EventHandlerType, m.IsStatic ? null : root));
                    return;
                }
            }
            else
            {
                var owner = Resolve(Forms, local.Substring(0, dot), e);
                if (owner.GetMethod("Set" + local.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static) == null) return; // platform-specific or unknown attached property
            }
            object v = value;
            if (value.StartsWith("{}")) v = value.Substring(2);
            else if (value.StartsWith("{")) v = Markup(value, e, obj, local);
            else if (typeof(View).IsAssignableFrom(Props.TypeOf(obj, local) ?? typeof(object)))
                v = names.TryGetValue(value, out var r) ? r : throw new DeferException();   // reference by name, as XF's ReferenceTypeConverter
            if (v is BindingBase b && obj is BindableObject bo && !typeof(BindingBase).IsAssignableFrom(Props.TypeOf(obj, local) ?? typeof(object)))
                bo.SetBinding(local, b);
            else Props.Set(obj, local, v);
        }

        // ---- markup extensions: {Name positional, Key=Value, Key={Nested}}
        object Markup(string text, XElement e, object target, string prop)
        {
            var body = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            int sp = 0; while (sp < body.Length && !char.IsWhiteSpace(body[sp]) && body[sp] != ',') sp++;
            var tname = body.Substring(0, sp);
            var parts = Split(body.Substring(sp));
            string positional = null; var named = new List<(string k, string v)>();
            foreach (var p in parts)
            {
                int eq = IndexOfTop(p, '=');
                if (eq < 0) positional = Unquote(p.Trim()); else named.Add((p.Substring(0, eq).Trim(), Unquote(p.Substring(eq + 1).Trim())));
            }
            object Val(string v) => v != null && v.StartsWith("{") && !v.StartsWith("{}") && !v.StartsWith("{0") && !char.IsDigit(v.ElementAtOrDefault(1)) ? Markup(v, e, target, prop) : v?.StartsWith("{}") == true ? v.Substring(2) : v;
            int colon = tname.IndexOf(':');
            string prefix = colon > 0 ? tname.Substring(0, colon) : "", local = colon > 0 ? tname.Substring(colon + 1) : tname;
            var ns = prefix == "" ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(prefix);
            if (ns == X)
            {
                switch (local)
                {
                    case "Static": return Static(positional ?? named.First(n => n.k == "Member").v, e);
                    case "Reference": var rn = positional ?? named.First(n => n.k == "Name").v; return names.TryGetValue(rn, out var r) ? r : throw new DeferException();
                    case "Type": var tn = positional ?? named.First(n => n.k == "TypeName").v; int c2 = tn.IndexOf(':');
                        return c2 > 0 ? Resolve(e.GetNamespaceOfPrefix(tn.Substring(0, c2)), tn.Substring(c2 + 1), e) : Resolve(e.GetDefaultNamespace(), tn, e);
                    case "Null": return null;
                }
            }
            switch (tname)
            {
                case "Binding":
                    var b = new Binding { Path = positional ?? "." };
                    foreach (var (k, v) in named)
                        switch (k)
                        {
                            case "Path": b.Path = v; break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), v); break;
                            case "StringFormat": b.StringFormat = (string)Val(v); break;
                            case "Converter": b.Converter = (IValueConverter)Val(v); break;
                            case "ConverterParameter": b.ConverterParameter = Val(v); break;
                            case "Source": b.Source = Val(v); break;
                            case "TargetNullValue": b.TargetNullValue = Val(v); break;
                            case "FallbackValue": b.FallbackValue = Val(v); break;
                        }
                    return b;
                case "StaticResource":
                case "DynamicResource":
                    var key = positional ?? named.First(n => n.k == "Key").v;
                    // DynamicResource is resolved once, just like StaticResource, so later changes
                    // to the resource never reach the property. Xamarin.Forms keeps a dynamic
                    // resource updated.
                    return Lookup(key, tname == "StaticResource" && !inTemplate);
                case "TemplateBinding":
                    // TemplateBinding becomes an ordinary Binding on the given path, so it
                    // resolves against the binding context. In Xamarin.Forms it resolves against
                    // the templated parent.
                    return new Binding(positional ?? named.First(n => n.k == "Path").v);
            }
            var type = Resolve(ns, local, e);
            var ext = Activator.CreateInstance(type);
            if (positional != null) Props.Set(ext, ContentProp(type) ?? type.GetProperties().First(p => p.CanWrite).Name, Val(positional));
            foreach (var (k, v) in named) Props.Set(ext, k, Val(v));
            return ext is IMarkupExtension me ? me.ProvideValue(new Services { TargetObject = target, TargetProperty = prop }) : ext;
        }

        object Static(string member, XElement e)
        {
            int c = member.IndexOf(':');
            var ns = c > 0 ? e.GetNamespaceOfPrefix(member.Substring(0, c)) : e.GetDefaultNamespace();
            var rest = c > 0 ? member.Substring(c + 1) : member;
            int d = rest.LastIndexOf('.');
            var t = Resolve(ns, rest.Substring(0, d), e);
            var name = rest.Substring(d + 1);
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var p = t.GetProperty(name, f); if (p != null) return p.GetValue(null);
            var fi = t.GetField(name, f); if (fi != null) return fi.GetValue(null);
            throw new XamlParseException($"x:Static {member} not found");
        }

        object Lookup(string key, bool required)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
                if (stack[i] is VisualElement ve && ve.values.TryGetValue("Resources", out var r) && ((ResourceDictionary)r).TryGetValue(key, out var v)) return v;
                else if (stack[i] is ResourceDictionary rd && rd.TryGetValue(key, out var v2)) return v2;
                else if (stack[i] is Application a && a.Resources.TryGetValue(key, out var v3)) return v3;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var av)) return av;
            // A missing StaticResource only logs to standard error and yields null, where
            // Xamarin.Forms throws a XamlParseException.
            if (required) Console.Error.WriteLine($"[xaml] {root.GetType().Name}: StaticResource not found for key {key}");
            return null;
        }

        static List<string> Split(string s)
        {
            var list = new List<string>(); int depth = 0; bool q = false; var cur = new System.Text.StringBuilder();
            foreach (var ch in s)
            {
                if (ch == '\'') q = !q;
                if (!q && ch == '{') depth++;
                if (!q && ch == '}') depth--;
                if (ch == ',' && depth == 0 && !q) { list.Add(cur.ToString()); cur.Clear(); } else cur.Append(ch);
            }
            if (cur.ToString().Trim() != "") list.Add(cur.ToString());
            return list.Where(x => x.Trim() != "").ToList();
        }
        static int IndexOfTop(string s, char c) { int depth = 0; for (int i = 0; i < s.Length; i++) { if (s[i] == '{') depth++; else if (s[i] == '}') depth--; else if (s[i] == c && depth == 0) return i; } return -1; }
        static string Unquote(string s) => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;
    }

    /// <summary>Property access by name (C# property, BindableProperty or attached "Owner.Prop"), with conversion.</summary>
    internal static class Props
    {
        public static PropertyInfo Prop(Type t, string name) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
             .OrderBy(p => p.DeclaringType == t ? 0 : p.DeclaringType.IsAssignableFrom(t) ? Depth(t) - Depth(p.DeclaringType) : 99).FirstOrDefault();
        static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }
        static MethodInfo Attached(string key, string verb)
        {
            int dot = key.IndexOf('.');
            var owner = Loader.Resolve("http://xamarin.com/schemas/2014/forms", key.Substring(0, dot), null);
            return owner.GetMethod(verb + key.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
        }
        public static Type TypeOf(object target, string key)
        {
            if (key.Contains(".")) return Attached(key, "Set")?.GetParameters()[1].ParameterType;
            return Prop(target.GetType(), key)?.PropertyType ?? (target is BindableObject ? BindableProperty.Find(target.GetType(), key)?.ReturnType : null);
        }
        public static void Set(object target, string key, object value)
        {
            if (key.Contains("."))
            {
                var m = Attached(key, "Set") ?? throw new XamlParseException("No attached property " + key);
                m.Invoke(null, new[] { target, Conv.To(value, m.GetParameters()[1].ParameterType) });
                return;
            }
            var p = Prop(target.GetType(), key);
            if (p != null && p.CanWrite) { p.SetValue(target, Conv.To(value, p.PropertyType)); return; }
            if (target is BindableObject bo && BindableProperty.Find(target.GetType(), key) is BindableProperty bp) { bo.SetValue(bp, value); return; }
            throw new XamlParseException($"Property {key} not found or read-only on {target.GetType().Name}");
        }
        public static object Get(object target, string key) => key.Contains(".") ? Attached(key, "Get")?.Invoke(null, new[] { target }) : Prop(target.GetType(), key)?.GetValue(target);
    }

    /// <summary>String-to-value conversion as XAML's type converters do it.</summary>
    internal static class Conv
    {
        /// <summary>
        /// Named font sizes map to fixed values from this table, indexed by the NamedSize value.
        /// Xamarin.Forms instead asks Device.GetNamedSize for a size that depends on the platform
        /// and the element.
        /// </summary>
        public static readonly double[] NamedSizes = { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 };
        public static object To(object value, Type t)
        {
            if (t == null || t == typeof(object)) return value;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (value == null) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            if (u.IsInstanceOfType(value)) return value;
            if (t == typeof(string)) return value is IFormattable fm ? fm.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
            var op = u.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == u && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null) return op.Invoke(null, new[] { value });
            if (!(value is string s))
            {
                if (u.IsEnum) return Enum.ToObject(u, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return System.Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
                return value;
            }
            s = s.Trim();
            if (u.IsEnum) return Enum.Parse(u, s.Replace(" ", "").Replace('|', ','), true);
            if (u == typeof(double) && Enum.TryParse<NamedSize>(s, true, out var ns) && !char.IsDigit(s[0])) return NamedSizes[(int)ns];
            if (u == typeof(bool)) return bool.Parse(s);
            if (u == typeof(Color)) return s.StartsWith("#") ? Color.FromHex(s) : (Color)typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null);
            if (u == typeof(Thickness))
            {
                var n = s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (u == typeof(LayoutOptions)) return typeof(LayoutOptions).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
            if (u == typeof(GridLength)) return GridLen(s);
            if (u == typeof(RowDefinitionCollection)) { var c = new RowDefinitionCollection(); foreach (var x in s.Split(',')) c.Add(new RowDefinition { Height = GridLen(x.Trim()) }); return c; }
            if (u == typeof(ColumnDefinitionCollection)) { var c = new ColumnDefinitionCollection(); foreach (var x in s.Split(',')) c.Add(new ColumnDefinition { Width = GridLen(x.Trim()) }); return c; }
            if (u == typeof(Keyboard)) return typeof(Keyboard).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
            if (u == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (u == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (u == typeof(Type)) return Loader.Resolve("http://xamarin.com/schemas/2014/forms", s, null);
            if (u == typeof(Easing)) return typeof(Easing).GetField(s).GetValue(null);
            if (typeof(ItemsLayout).IsAssignableFrom(u) || u == typeof(object)) return s;
            if (typeof(IConvertible).IsAssignableFrom(u)) return System.Convert.ChangeType(s, u, CultureInfo.InvariantCulture);
            throw new XamlParseException($"Cannot convert '{s}' to {u.Name}");
        }
        static GridLength GridLen(string s)
        {
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }
}
