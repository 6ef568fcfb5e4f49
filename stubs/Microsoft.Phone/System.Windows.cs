// Stand-in for the phone SDK: the System.Windows (Silverlight) types that the project uses.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Imitates the Silverlight core types with plain properties. Events are raised only through
    /// internal Raise and Perform methods, DataContext is inherited through Parent, and one shared
    /// Dispatcher queue holds work until RunNext takes it.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct FontStyle
    {
        internal string Name;

        public override string ToString()
        {
            return Name;
        }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle { Name = "Normal" }; } }
        public static FontStyle Italic { get { return new FontStyle { Name = "Italic" }; } }
    }

    public sealed class TextDecorationCollection
    {
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }

    /// <summary>
    /// Resources by key, for Application.Resources and an element's own resources.
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public object this[object key]
        {
            get { return _items[key]; }
            set { _items[key] = value; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }
    }

    /// <summary>
    /// Made by the XAML loader; each LoadContent builds the template's elements anew.
    /// </summary>
    public class DataTemplate
    {
        internal Func<FrameworkElement> Factory;

        public DependencyObject LoadContent()
        {
            return Factory();
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;

        /// <summary>
        /// The elements shown inside this one, for the screen and for finding names.
        /// </summary>
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[0]; }
        }

        /// <summary>
        /// A finger down and up on the element.
        /// </summary>
        internal virtual void PerformTap()
        {
            if (MouseLeftButtonDown != null)
                MouseLeftButtonDown(this, new MouseButtonEventArgs());
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, new MouseButtonEventArgs());
            if (Tap != null)
                Tap(this, new System.Windows.Input.GestureEventArgs());
        }

        internal void RaiseMouseLeave()
        {
            if (MouseLeave != null)
                MouseLeave(this, new MouseEventArgs());
        }

        internal void RaiseKeyUp(Key key)
        {
            if (KeyUp != null)
                KeyUp(this, new KeyEventArgs { Key = key });
        }

        internal void RaiseGotFocus()
        {
            if (GotFocus != null)
                GotFocus(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private bool _hasDataContext;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public object Tag { get; set; }
        public DependencyObject Parent { get; internal set; }

        /// <summary>
        /// Inherited from the parent unless set here; setting it updates the bindings of the
        /// nearest XAML root at or above this element.
        /// </summary>
        public object DataContext
        {
            get
            {
                if (_hasDataContext)
                    return _dataContext;
                FrameworkElement parent = Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            set
            {
                _dataContext = value;
                _hasDataContext = true;
                for (FrameworkElement element = this; element != null; element = element.Parent as FrameworkElement)
                {
                    if (element.BindingUpdates != null)
                    {
                        foreach (Action update in element.BindingUpdates.ToArray())
                            update();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Names and bindings of the XAML whose root this element is.
        /// </summary>
        internal Dictionary<string, object> NameScope;
        internal List<Action> BindingUpdates;

        /// <summary>
        /// The element's own resources (UserControl.Resources and the like).
        /// </summary>
        internal ResourceDictionary ElementResources;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent as FrameworkElement)
            {
                if (element.NameScope != null)
                {
                    object found;
                    return element.NameScope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null)
                Unloaded(this, new RoutedEventArgs());
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null)
                LayoutUpdated(this, EventArgs.Empty);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class SilverlightHost
    {
        private readonly Settings _settings = new Settings();

        public Settings Settings
        {
            get { return _settings; }
        }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class Application
    {
        private readonly ResourceDictionary _resources = new ResourceDictionary();
        private readonly List<object> _applicationLifetimeObjects = new List<object>();
        private readonly SilverlightHost _host = new SilverlightHost();

        /// <summary>
        /// Resources starts with only this one theme entry. On the phone, the theme supplies many
        /// resources, such as brushes and font sizes.
        /// </summary>
        public Application()
        {
            Current = this;
            // The phone's dark theme.
            _resources.Add("PhoneBackgroundColor", Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources
        {
            get { return _resources; }
        }

        public IList ApplicationLifetimeObjects
        {
            get { return _applicationLifetimeObjects; }
        }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Fills the component with the XAML embedded at "/Assembly;component/Path.xaml".
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Returns true when the app handled the exception and may go on.
        /// </summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// One thread-safe queue of work that the phone runs on its UI thread.
    /// </summary>
    public class Dispatcher
    {
        private readonly Queue<Action> _queue = new Queue<Action>();

        /// <summary>
        /// This returns nothing, while Silverlight's BeginInvoke returns a DispatcherOperation.
        /// Queued work runs only when RunNext is called, not on a UI thread of its own.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
                System.Threading.Monitor.PulseAll(_queue);
            }
        }

        /// <summary>
        /// Runs the next piece of work, waiting for one at most the given time; false if none came.
        /// </summary>
        internal bool RunNext(int millisecondsToWait)
        {
            Action next;
            lock (_queue)
            {
                if (_queue.Count == 0 && millisecondsToWait > 0)
                    System.Threading.Monitor.Wait(_queue, millisecondsToWait);
                if (_queue.Count == 0)
                    return false;
                next = _queue.Dequeue();
            }
            next();
            return true;
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's child elements fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        /// <summary>
        /// A colour named in XAML or by a converter, such as "White".
        /// </summary>
        internal static SolidColorBrush FromName(string name)
        {
            System.Drawing.Color known = System.Drawing.Color.FromName(name);
            return new SolidColorBrush(Color.FromArgb(known.A, known.R, known.G, known.B)) { Name = name };
        }

        internal string Name;

        public override string ToString()
        {
            return Name ?? Color.ToString();
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// This has only these four members. Silverlight's Key has many more, so the numbers behind
    /// these names need not match it.
    /// </summary>
    public enum Key
    {
        None,
        Back,
        Enter,
        Unknown
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public class GestureEventArgs : RoutedEventArgs
    {
    }
}
