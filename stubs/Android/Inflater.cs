// Stand-in for the platform's XML inflation: view trees from the app's layout files, menu items from its menu files.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>
    /// Short element names are Android.Widget or Android.Views classes; qualified ones are found by full type
    /// name (case-insensitive, "com." dropped) or by [Register] name in the loaded assemblies. Views are made
    /// with their (Context, IAttributeSet) constructor.
    /// </summary>
    internal static class ViewInflater
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly Dictionary<string, XDocument> Documents = new();
        private static Dictionary<string, Type> viewTypes;

        public static View Inflate(LayoutInflater inflater, int resource, ViewGroup root, bool attachToRoot)
        {
            View view;
            if (resource is Android.Resource.Layout.SelectDialogItem or Android.Resource.Layout.SimpleListItem1)
                view = new TextView(inflater.Context) { Id = Android.Resource.Id.Text1 };
            else
            {
                var element = Load(ResourceTable.File("layout", resource)).Root;
                if (element.Name.LocalName == "merge")
                {
                    if (root == null || !attachToRoot)
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    InflateChildren(inflater, element, root);
                    return root;
                }
                view = CreateView(inflater, element);
                InflateChildren(inflater, element, view);
            }
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        public static void InflateMenu(int menuRes, IMenu menu)
        {
            // Every item element, nested ones included, is added flat to the given menu with group
            // and order 0. Only id, title, icon, visible and enabled are read, while Android
            // builds submenus and honours groups, order, checkable and showAsAction.
            foreach (var item in Load(ResourceTable.File("menu", menuRes)).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string Attr(string name) => item.Attribute(XName.Get(name, AndroidNs))?.Value;
                var menuItem = menu.Add(0, ResourceTable.Resolve(Attr("id")), 0, ResourceTable.Text(Attr("title")));
                if (Attr("icon") is { } icon)
                    menuItem.SetIcon(ResourceTable.Resolve(icon));
                if (Attr("visible") == "false")
                    menuItem.SetVisible(false);
                if (Attr("enabled") == "false")
                    menuItem.SetEnabled(false);
            }
        }

        private static XDocument Load(string path)
        {
            lock (Documents)
            {
                if (!Documents.TryGetValue(path, out var document))
                    Documents[path] = document = XDocument.Load(path);
                return document;
            }
        }

        private static void InflateChildren(LayoutInflater inflater, XElement element, View parent)
        {
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                // Skipped here, while Android requests focus for the parent view.
                if (name == "requestFocus")
                    continue;
                if (parent is not ViewGroup group)
                    throw new InflateException($"Binary XML: <{element.Name.LocalName}> is no view group and cannot hold <{name}>");
                if (name == "include")
                {
                    // Only the layout attribute of include is used; Android also applies an id or
                    // layout_ attributes set on include to the included root.
                    Inflate(inflater, ResourceTable.Resolve(child.Attribute("layout")?.Value), group, true);
                    continue;
                }
                var view = CreateView(inflater, child);
                InflateChildren(inflater, child, view);
                group.AddView(view);
            }
        }

        private static View CreateView(LayoutInflater inflater, XElement element)
        {
            var name = element.Name.LocalName == "view" ? element.Attribute("class")?.Value : element.Name.LocalName;
            var type = FindType(name) ?? throw new InflateException($"Binary XML: Error inflating class {name}");
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException($"Binary XML: {type.FullName} has no (Context, IAttributeSet) constructor");
            var attrs = new XmlAttributeSet(element);
            View view;
            try
            {
                view = (View)constructor.Invoke(new object[] { inflater.Context, attrs });
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"Binary XML: Error inflating class {name}", e.InnerException);
            }
            Apply(view, element);
            inflater.ViewCreated?.Invoke(view, attrs);
            return view;
        }

        private static void Apply(View view, XElement element)
        {
            int? width = null, height = null;
            foreach (var attribute in element.Attributes().Where(a => a.Name.NamespaceName == AndroidNs))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        var id = ResourceTable.Resolve(value);
                        if (id != 0)
                            view.Id = id;
                        break;
                    case "visibility":
                        view.Visibility = value switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "clickable":
                        view.Clickable = value == "true";
                        break;
                    case "contentDescription":
                        view.ContentDescription = ResourceTable.Text(value);
                        break;
                    case "text" when view is TextView text:
                        text.Text = ResourceTable.Text(value);
                        break;
                    case "hint" when view is TextView text:
                        text.Hint = ResourceTable.Text(value);
                        break;
                    case "src" when view is ImageView image:
                        image.SetImageResource(ResourceTable.Resolve(value));
                        break;
                    case "orientation" when view is LinearLayout linear:
                        linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "layout_width":
                        width = Size(value);
                        break;
                    case "layout_height":
                        height = Size(value);
                        break;
                }
            }
            // Set even on the top view when no root is given, while Android drops the top
            // element's layout_ attributes then.
            if (width != null || height != null)
                view.LayoutParameters = new ViewGroup.LayoutParams(width ?? ViewGroup.LayoutParams.WrapContent, height ?? ViewGroup.LayoutParams.WrapContent);
        }

        private static int Size(string value) => value switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => (int)(ResourceTable.Dimension(value) + 0.5f)
        };

        private static Type FindType(string name)
        {
            if (name == null)
                return null;
            // A short name is sought only in Android.Widget and Android.Views, while Android also
            // tries android.webkit and android.app. Lookup ignores case here, while Android class
            // names are case-sensitive.
            var candidates = name.Contains('.')
                ? new[] { name, name.StartsWith("com.", StringComparison.OrdinalIgnoreCase) ? name[4..] : name }
                : new[] { "Android.Widget." + name, "Android.Views." + name };
            lock (Documents)
            {
                for (var pass = 0; pass < 2; pass++)
                {
                    if (viewTypes == null || pass == 1)
                        viewTypes = IndexViewTypes(loadReferences: pass == 1);
                    foreach (var candidate in candidates)
                        if (viewTypes.TryGetValue(candidate, out var type))
                            return type;
                }
            }
            return null;
        }

        private static Dictionary<string, Type> IndexViewTypes(bool loadReferences)
        {
            var platform = typeof(View).Assembly;
            bool UsesPlatform(Assembly a) => a == platform || a.GetReferencedAssemblies().Any(r => r.Name == platform.GetName().Name);
            if (loadReferences)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(UsesPlatform).ToList())
                    foreach (var reference in assembly.GetReferencedAssemblies())
                    {
                        try { Assembly.Load(reference); }
                        catch (Exception) { }
                    }
            var index = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(UsesPlatform))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => !t.IsAbstract && typeof(View).IsAssignableFrom(t)))
                {
                    index.TryAdd(type.FullName.Replace('+', '.'), type);
                    if (type.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false)?.Name is { } javaName)
                        index.TryAdd(javaName.Replace('/', '.'), type);
                }
            }
            return index;
        }
    }

    /// <summary>
    /// The attributes of one layout element (namespace declarations left out).
    /// </summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly XAttribute[] attributes;

        public XmlAttributeSet(XElement element) => attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();

        public string GetAttributeValue(string namespaceUri, string name)
            => attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }
}
