// Stand-in for the phone SDK: the XAML loader behind Application.LoadComponent.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Reads the XAML embedded in an assembly and fills an object with it: elements by their
    /// xmlns, content and property elements, attached properties, names, resources, events wired
    /// to the root's methods, plain values, StaticResource, Binding and DataTemplate. Attributes
    /// and property elements that the stand-in types have no member for are passed over.
    /// </summary>
    internal sealed class XamlLoader
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationClrNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows" };

        private readonly object _root;
        private readonly Assembly _assembly;
        private readonly List<ResourceDictionary> _scopes;
        private readonly List<Action> _bindingUpdates = new List<Action>();
        private readonly Dictionary<string, object> _names;

        private XamlLoader(object root, Assembly assembly, IEnumerable<ResourceDictionary> scopes, Dictionary<string, object> names)
        {
            _root = root;
            _assembly = assembly;
            _scopes = new List<ResourceDictionary>(scopes);
            _names = names;
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new string[] { ";component/" }, 2, StringSplitOptions.None);
            Assembly assembly = FindAssembly(parts[0]);
            XElement element = ReadXaml(assembly, parts[1]);
            if (element == null)
                throw new IOException("No XAML at " + resourceLocator.OriginalString);

            Dictionary<string, object> names = new Dictionary<string, object>();
            XamlLoader loader = new XamlLoader(component, assembly, new ResourceDictionary[0], names);
            FrameworkElement root = component as FrameworkElement;
            if (root != null)
            {
                root.NameScope = names;
                root.BindingUpdates = loader._bindingUpdates;
            }
            loader.Apply(component, element);
            loader.UpdateBindings();
        }

        /// <summary>
        /// The x:Class of the XAML at this path in the assembly, or null when there is none.
        /// </summary>
        internal static string ReadClassName(Assembly assembly, string path)
        {
            XElement element = ReadXaml(assembly, path);
            return element != null ? (string)element.Attribute(XName.Get("Class", XamlNamespace)) : null;
        }

        private static XElement ReadXaml(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                return stream != null ? XElement.Load(stream) : null;
            }
        }

        private static Assembly FindAssembly(string name)
        {
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly);
            foreach (Assembly assembly in context.Assemblies)
            {
                if (assembly.GetName().Name == name)
                    return assembly;
            }
            return context.LoadFromAssemblyName(new AssemblyName(name));
        }

        private void UpdateBindings()
        {
            foreach (Action update in _bindingUpdates.ToArray())
                update();
        }

        #region Elements

        private Type ResolveType(XName name, bool required)
        {
            string ns = name.NamespaceName;
            Type type = null;
            if (ns == PresentationNamespace)
            {
                foreach (string clrNamespace in PresentationClrNamespaces)
                {
                    type = typeof(XamlLoader).Assembly.GetType(clrNamespace + "." + name.LocalName);
                    if (type != null)
                        break;
                }
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                Assembly assembly = parts.Length > 1 ? FindAssembly(parts[1].Substring("assembly=".Length)) : _assembly;
                type = assembly.GetType(parts[0] + "." + name.LocalName);
            }
            if (type == null && required)
                throw new InvalidOperationException("Unknown XAML element " + name);
            return type;
        }

        private object Create(XElement element)
        {
            Type type = ResolveType(element.Name, true);
            if (type == typeof(DataTemplate))
                return CreateTemplate(element.Elements().First());

            object instance;
            try
            {
                instance = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            Apply(instance, element);
            return instance;
        }

        /// <summary>
        /// Every LoadContent builds the template's element anew, with its own bindings; its events
        /// go to the root that declared the template.
        /// </summary>
        private DataTemplate CreateTemplate(XElement content)
        {
            List<ResourceDictionary> scopes = new List<ResourceDictionary>(_scopes);
            DataTemplate template = new DataTemplate();
            template.Factory = () =>
            {
                XamlLoader loader = new XamlLoader(_root, _assembly, scopes, null);
                FrameworkElement element = (FrameworkElement)loader.Create(content);
                element.BindingUpdates = loader._bindingUpdates;
                return element;
            };
            return template;
        }

        private void Apply(object instance, XElement element)
        {
            Type type = instance.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                    continue;
                string localName = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace || (localName == "Name" && attribute.Name.NamespaceName.Length == 0))
                {
                    if (localName == "Name")
                        SetName(instance, attribute.Value);
                    continue;
                }

                int dot = localName.IndexOf('.');
                if (dot > 0)
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.Name.Namespace : attribute.Name.Namespace;
                    SetAttached(instance, ns + localName.Substring(0, dot), localName.Substring(dot + 1), attribute.Value);
                    continue;
                }

                EventInfo eventInfo = type.GetEvent(localName);
                if (eventInfo != null)
                {
                    WireEvent(instance, eventInfo, attribute.Value);
                    continue;
                }

                PropertyInfo property = type.GetProperty(localName);
                // An attribute with no matching event or property is skipped without error, where
                // Silverlight's XAML parser throws a XamlParseException for it.
                if (property != null)
                    SetValue(instance, property, attribute.Value);
            }

            foreach (XElement child in element.Elements())
            {
                string localName = child.Name.LocalName;
                int dot = localName.IndexOf('.');
                if (dot < 0)
                {
                    ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
                    if (content == null)
                        throw new InvalidOperationException(type.Name + " takes no content in XAML");
                    Fill(instance, type.GetProperty(content.Name), new XElement[] { child });
                    continue;
                }

                string propertyName = localName.Substring(dot + 1);
                FrameworkElement frameworkElement = instance as FrameworkElement;
                if (propertyName == "Resources" && frameworkElement != null)
                {
                    frameworkElement.ElementResources = new ResourceDictionary();
                    FillResources(frameworkElement.ElementResources, child.Elements());
                    _scopes.Add(frameworkElement.ElementResources);
                    continue;
                }

                PropertyInfo property = type.GetProperty(propertyName);
                if (property != null)
                {
                    Fill(instance, property, child.Elements());
                    continue;
                }

                Type owner = ResolveType(child.Name.Namespace + localName.Substring(0, dot), false);
                MethodInfo setter = owner != null ? owner.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static) : null;
                if (setter != null)
                    setter.Invoke(null, new object[] { instance, Create(child.Elements().First()) });
            }
        }

        /// <summary>
        /// Adds the elements to a collection or dictionary property, or sets the property to the
        /// one element.
        /// </summary>
        private void Fill(object instance, PropertyInfo property, IEnumerable<XElement> elements)
        {
            object current = property.GetValue(instance, null);
            ResourceDictionary dictionary = current as ResourceDictionary;
            if (dictionary != null)
            {
                _scopes.Add(dictionary);
                FillResources(dictionary, elements);
                return;
            }

            IList list = current as IList;
            foreach (XElement element in elements)
            {
                object value = Create(element);
                if (list != null)
                    list.Add(value);
                else
                    property.SetValue(instance, value, null);
            }
        }

        private void FillResources(ResourceDictionary dictionary, IEnumerable<XElement> elements)
        {
            foreach (XElement element in elements)
                dictionary.Add((string)element.Attribute(XName.Get("Key", XamlNamespace)), Create(element));
        }

        private void SetName(object instance, string name)
        {
            FrameworkElement element = instance as FrameworkElement;
            if (element != null)
                element.Name = name;
            if (_names != null)
                _names[name] = instance;
        }

        private void SetAttached(object instance, XName ownerName, string propertyName, string value)
        {
            Type owner = ResolveType(ownerName, false);
            MethodInfo setter = owner != null ? owner.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static) : null;
            if (setter != null)
                setter.Invoke(null, new object[] { instance, ConvertText(value, setter.GetParameters()[1].ParameterType) });
        }

        private void WireEvent(object instance, EventInfo eventInfo, string handlerName)
        {
            MethodInfo handler = _root.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (handler == null)
                throw new InvalidOperationException(string.Format("{0} has no handler {1} for {2}", _root.GetType().Name, handlerName, eventInfo.Name));
            eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, _root, handler));
        }

        #endregion

        #region Values

        private void SetValue(object instance, PropertyInfo property, string text)
        {
            if (!text.StartsWith("{"))
            {
                property.SetValue(instance, ConvertText(text, property.PropertyType), null);
                return;
            }

            string positional;
            Dictionary<string, string> named;
            string kind = ParseMarkup(text, out positional, out named);
            // Only StaticResource and Binding are understood here, and Evaluate takes only
            // StaticResource. Silverlight also accepts extensions such as x:Null and
            // TemplateBinding, which throw here.
            if (kind == "StaticResource")
            {
                Assign(instance, property, FindResource(positional));
            }
            else if (kind == "Binding")
            {
                string path = positional;
                string sourceText;
                string converterText;
                // Of the named arguments only Path, Source and Converter are read. Mode,
                // ElementName, ConverterParameter and any others are dropped, so a TwoWay binding
                // never writes back from this code as it would in Silverlight, and the converter
                // always gets a null parameter.
                named.TryGetValue("Path", out path);
                path = path ?? positional;
                object source = named.TryGetValue("Source", out sourceText) ? Evaluate(sourceText) : null;
                IValueConverter converter = named.TryGetValue("Converter", out converterText) ? (IValueConverter)Evaluate(converterText) : null;
                _bindingUpdates.Add(() =>
                {
                    object value = source ?? DataContextOf(instance);
                    if (value != null && !string.IsNullOrEmpty(path))
                    {
                        foreach (string part in path.Split('.'))
                            value = value != null ? value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(value, null) : null;
                    }
                    if (converter != null)
                        value = converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
                    Assign(instance, property, value);
                });
            }
            else
            {
                throw new InvalidOperationException("Unknown markup extension " + text);
            }
        }

        private object DataContextOf(object instance)
        {
            FrameworkElement element = instance as FrameworkElement ?? _root as FrameworkElement;
            return element != null ? element.DataContext : null;
        }

        private object Evaluate(string text)
        {
            string positional;
            Dictionary<string, string> named;
            if (ParseMarkup(text, out positional, out named) != "StaticResource")
                throw new InvalidOperationException("Unsupported markup extension " + text);
            return FindResource(positional);
        }

        private object FindResource(string key)
        {
            for (int i = _scopes.Count - 1; i >= 0; i--)
            {
                if (_scopes[i].Contains(key))
                    return _scopes[i][key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key))
                return Application.Current.Resources[key];
            throw new InvalidOperationException("Cannot find resource " + key);
        }

        /// <summary>
        /// "{Kind positional, Name=value, ...}", where a value may itself be a markup extension.
        /// </summary>
        private static string ParseMarkup(string text, out string positional, out Dictionary<string, string> named)
        {
            string body = text.Trim().Substring(1, text.Trim().Length - 2).Trim();
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            positional = null;
            named = new Dictionary<string, string>();

            List<string> arguments = new List<string>();
            int depth = 0;
            int start = kind.Length;
            for (int i = start; i <= body.Length; i++)
            {
                if (i == body.Length || (body[i] == ',' && depth == 0))
                {
                    string argument = body.Substring(start, i - start).Trim();
                    if (argument.Length > 0)
                        arguments.Add(argument);
                    start = i + 1;
                }
                else if (body[i] == '{')
                {
                    depth++;
                }
                else if (body[i] == '}')
                {
                    depth--;
                }
            }

            foreach (string argument in arguments)
            {
                int equals = argument.IndexOf('=');
                if (equals < 0 || argument.StartsWith("{"))
                    positional = argument;
                else
                    named[argument.Substring(0, equals).Trim()] = argument.Substring(equals + 1).Trim();
            }
            return kind;
        }

        private static void Assign(object instance, PropertyInfo property, object value)
        {
            Type type = property.PropertyType;
            if (value == null)
            {
                if (!type.IsValueType)
                    property.SetValue(instance, null, null);
                return;
            }
            if (!type.IsInstanceOfType(value))
                value = type == typeof(string) ? value.ToString() : ConvertText(value.ToString(), type);
            property.SetValue(instance, value, null);
        }

        private static object ConvertText(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Brush))
                return SolidColorBrush.FromName(text);
            // Any type without a case above goes through Convert.ChangeType, which throws
            // InvalidCastException for types that are not IConvertible. Silverlight turns such
            // text into values like Thickness or Color with its type converters.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
